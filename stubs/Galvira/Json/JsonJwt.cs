// Ersatz (Stub) für Galvira.Json.JsonJwt und JsonJwtException aus dem nicht erhältlichen Galvira-Kern;
// nur die von 055_GalviraEBICS aufgerufenen Member. Liest den Payload eines JWT (Header.Payload.Signatur,
// je base64url) als JSON; die Signatur wird nicht geprüft (der Aufrufer braucht nur das Subject).
using System;
using System.Text;

namespace Galvira.Json
   {

   public class JsonJwtException : Exception
   {
   public JsonJwtException(string sMessage)
   : base(sMessage)
      {
      }
   }

   public class JsonJwt
   {
   readonly JsonObject _jsonPayload;

   JsonJwt(JsonObject jsonPayload)
      {
      _jsonPayload = jsonPayload;
      }

   /// <summary>Der Claim "sub" (null, wenn er fehlt).</summary>
   public string Subject { get { return _jsonPayload.GetIfNotEmpty("sub"); } }

   /// <exception cref="JsonJwtException">Wenn der Token kein JWT mit JSON-Objekt als Payload ist.</exception>
   public static JsonJwt ParseToken(string sToken)
      {
      if (sToken == null)
         { throw new ArgumentNullException(nameof(sToken)); }

      string[] vsParts = sToken.Split('.');
      if (vsParts.Length != 3)
         { throw new JsonJwtException("Invalid JWT (expected three parts)!"); }

      JsonObject jsonPayload;
      try
         {
         string sPayload = Encoding.UTF8.GetString(_DecodeBase64Url(vsParts[1]));
         jsonPayload = JsonValue.Parse(sPayload) as JsonObject;
         }
      catch (Exception ex)
         { throw new JsonJwtException("Invalid JWT payload! " + ex.Message); }

      if (jsonPayload == null)
         { throw new JsonJwtException("Invalid JWT payload (not a JSON object)!"); }

      return new JsonJwt(jsonPayload);
      }

   static byte[] _DecodeBase64Url(string sBase64Url)
      {
      string sBase64 = sBase64Url.Replace('-', '+').Replace('_', '/');
      switch (sBase64.Length % 4)
         {
         case 2: sBase64 += "=="; break;
         case 3: sBase64 += "="; break;
         }

      return Convert.FromBase64String(sBase64);
      }
   }

   }
