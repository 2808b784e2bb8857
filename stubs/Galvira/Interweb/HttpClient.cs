// Ersatz (Stub) für Galvira.Interweb.HttpClient aus dem nicht erhältlichen Galvira-Kern;
// nur die von 055_GalviraEBICS aufgerufenen Member. Echte HTTP-Anfragen über System.Net.HttpWebRequest.
using System;
using System.IO;
using System.Net;
using System.Text;
using Galvira.Json;

namespace Galvira.Interweb
   {

   public class HttpClient
   {
   string _sAuthorization;

   /// <summary>Weiterleitungen folgen (Standard: ja).</summary>
   public bool AllowRedirects { get; set; } = true;

   /// <summary>Bei einem Status außerhalb 200–299 eine WebException werfen (Standard: ja).</summary>
   public bool ThrowOnHttpError { get; set; } = true;

   /// <summary>Zeitlimit je Anfrage in Millisekunden.</summary>
   public int Timeout { get; set; } = 100000;

   /// <summary>Kodierung der gesendeten und empfangenen Texte.</summary>
   public Encoding ContentEncoding { get; } = new UTF8Encoding(false);

   /// <summary>Der HTTP-Status der letzten Anfrage dieses Clients.</summary>
   public int LastHttpStatus { get; private set; }

   /// <summary>Jede folgende Anfrage trägt "Authorization: Bearer {token}".</summary>
   public void SetBearerAuthentication(string sAccessToken)
      {
      _sAuthorization = "Bearer " + sAccessToken;
      }

   #region Anfragen

   public HttpRequest CreateRequest(string sUrl, string sMethod)
      {
      return new HttpRequest(sUrl, sMethod);
      }

   public void HttpSendRequest(HttpRequest aRequest, bool bThrowOnHttpError)
      {
      if (aRequest == null)
         { throw new ArgumentNullException(nameof(aRequest)); }

      var aWebRequest = (HttpWebRequest)WebRequest.Create(aRequest.Url);
      aWebRequest.Method = aRequest.Method;
      aWebRequest.AllowAutoRedirect = AllowRedirects;
      aWebRequest.Timeout = Timeout;
      aWebRequest.ReadWriteTimeout = Timeout;
      if (_sAuthorization != null)
         { aWebRequest.Headers[HttpRequestHeader.Authorization] = _sAuthorization; }

      if (aRequest.PostData != null)
         {
         aWebRequest.ContentType = aRequest.ContentType;
         aWebRequest.ContentLength = aRequest.PostData.Length;
         using (Stream aStream = aWebRequest.GetRequestStream())
            { aStream.Write(aRequest.PostData, 0, aRequest.PostData.Length); }
         }

      HttpWebResponse aResponse;
      try
         { aResponse = (HttpWebResponse)aWebRequest.GetResponse(); }
      catch (WebException ex) when (ex.Response is HttpWebResponse)
         {
         aResponse = (HttpWebResponse)ex.Response;
         }

      using (aResponse)
         {
         aRequest.HttpStatus = (int)aResponse.StatusCode;
         using (Stream aStream = aResponse.GetResponseStream())
         using (var aBuffer = new MemoryStream())
            {
            aStream.CopyTo(aBuffer);
            aRequest.ResponseData = aBuffer.ToArray();
            }
         }

      LastHttpStatus = aRequest.HttpStatus;

      if (bThrowOnHttpError && (aRequest.HttpStatus < 200 || aRequest.HttpStatus >= 300))
         { throw new WebException("HTTP error " + aRequest.HttpStatus + " for " + aRequest.Url, WebExceptionStatus.ProtocolError); }
      }

   /// <summary>POST der Parameter als Formulardaten; gibt den Antwortrumpf als Text.</summary>
   public string HttpPostQuery(string sUrl, UrlQueryParams aQueryParams)
      {
      string sQuery = (aQueryParams != null) ? aQueryParams.ToString() : "";

      var aRequest = CreateRequest(sUrl, "POST");
      aRequest.SetPostData(ContentEncoding.GetBytes(sQuery), "application/x-www-form-urlencoded");
      HttpSendRequest(aRequest, ThrowOnHttpError);

      return _GetText(aRequest);
      }

   /// <summary>POST von JSON; gibt die Antwort als JSON (null bei leerem Rumpf).</summary>
   public JsonValue HttpPostJson(string sUrl, JsonValue jsonPostData)
      {
      string sJson = (jsonPostData ?? JsonValue.Null).ToString();

      var aRequest = CreateRequest(sUrl, "POST");
      aRequest.SetPostData(ContentEncoding.GetBytes(sJson), "application/json");
      HttpSendRequest(aRequest, ThrowOnHttpError);

      string sReply = _GetText(aRequest);
      return String.IsNullOrEmpty(sReply) ? null : JsonValue.Parse(sReply);
      }

   string _GetText(HttpRequest aRequest)
      {
      return (aRequest.ResponseData != null) ? ContentEncoding.GetString(aRequest.ResponseData) : null;
      }

   #endregion
   }

   }
