// Ersatz (Stub) für Galvira.Interweb.HttpRequest aus dem nicht erhältlichen Galvira-Kern;
// nur die von 055_GalviraEBICS aufgerufenen Member. Hält URL, Methode und Sendedaten einer Anfrage
// und nach HttpClient.HttpSendRequest den HTTP-Status und die Antwortdaten.
using System;

namespace Galvira.Interweb
   {

   public class HttpRequest
   {
   internal HttpRequest(string sUrl, string sMethod)
      {
      Url = sUrl ?? throw new ArgumentNullException(nameof(sUrl));
      Method = sMethod ?? throw new ArgumentNullException(nameof(sMethod));
      }

   internal string Url { get; }
   internal string Method { get; }
   internal byte[] PostData { get; private set; }
   internal string ContentType { get; private set; }

   public void SetPostData(byte[] baData, string sContentType)
      {
      PostData = baData;
      ContentType = sContentType;
      }

   /// <summary>0, solange keine Antwort kam.</summary>
   public int HttpStatus { get; internal set; }

   /// <summary>Der Antwortrumpf (auch bei Fehlerstatus); null ohne Antwort.</summary>
   public byte[] ResponseData { get; internal set; }
   }

   }
