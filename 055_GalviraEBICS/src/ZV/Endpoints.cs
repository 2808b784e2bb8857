/*
 * Wraps one Galvira.Interweb HttpClient bound to an https base URL. GET, POST, PUT and DELETE
 * calls each return an HttpJsonResponse holding the status and the parsed JSON body. Every verb
 * first calls GetHttpClient, which runs the overridable PrepareHttpClient hook. A non-null result
 * from that hook is returned instead of sending the request, which is how a subclass fetches an
 * access token first. Since ThrowOnHttpError is false, error statuses come back to the caller
 * rather than being thrown. MakeUri joins path segments under the base URL.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using Galvira.Interweb;
using Galvira.Json;

namespace Galvira.EBICS.ZV
   {

   public class Endpoints
   {
   /// <summary>
   /// Created once in the constructor and reused by every request method and by
   /// SetBearerAuthentication.
   /// </summary>
   readonly HttpClient _aHttpClient;

   public Endpoints(Uri aBaseUri)
      {
      if (aBaseUri == null)
         { throw new ArgumentNullException(nameof(aBaseUri)); }

      if (!aBaseUri.IsAbsoluteUri)
         { throw new ArgumentException("invalid URL (not an absolute URL)", nameof(aBaseUri)); }

      if (aBaseUri.Scheme != Uri.UriSchemeHttps)
         { throw new ArgumentException("invalid URL (not https)", nameof(aBaseUri)); }

      BaseUri = aBaseUri;

      _aHttpClient = new HttpClient();
      // Redirects are not followed and error statuses are not thrown, so the status is read
      // afterwards and placed in the HttpJsonResponse.
      _aHttpClient.AllowRedirects = false;
      _aHttpClient.ThrowOnHttpError = false;
      _aHttpClient.Timeout = 120000;
      }

   protected Endpoints(Uri aBaseUri, string sAccessToken)
   : this(aBaseUri)
      {
      SetBearerAuthentication(sAccessToken);
      }

   /////

   public Uri BaseUri { get; }

   public void SetBearerAuthentication(string sAccessToken)
      {
      _aHttpClient.SetBearerAuthentication(sAccessToken);
      }

   /////
   /////

   protected HttpClient HttpClient { get { return _aHttpClient; } }

   /// <summary>
   /// To be overridden in subclasses for specific access token requests!
   /// </summary>
   protected virtual HttpJsonResponse PrepareHttpClient(HttpClient aClient)
      {
      return null;
      }

   protected bool GetHttpClient(out HttpClient aHttpClient, out HttpJsonResponse aErrorResponse)
      {
      // A null result from the hook means the client is ready. Any other result is an error
      // response, which each verb returns as its own result without sending anything.
      aErrorResponse = PrepareHttpClient(_aHttpClient);

      bool bSuccess = (aErrorResponse == null);
      aHttpClient = bSuccess ? _aHttpClient : null;

      return bSuccess;
      }

   ////////

   public HttpJsonResponse HttpGet(Uri aUri)
      {
      return HttpGetQuery(aUri, null);
      }

   public HttpJsonResponse HttpGet(string sUrl)
      {
      return HttpGetQuery(sUrl, null);
      }

   public HttpJsonResponse HttpGetQuery(Uri aUri, UrlQueryParams aQueryParams=null)
      {
      if (aUri == null)
         { throw new ArgumentNullException(nameof(aUri)); }

      return HttpGetQuery(aUri.AbsoluteUri, aQueryParams);
      }

   public HttpJsonResponse HttpGetQuery(string sUrl, UrlQueryParams aQueryParams=null)
      {
      if (sUrl == null)
         { throw new ArgumentNullException(nameof(sUrl)); }

      if (!GetHttpClient(out var aHttpClient, out var aErrorResponse))
         { return aErrorResponse; }

      // The query string is added only when parameters exist, so an empty UrlQueryParams leaves
      // the URL unchanged.
      if (aQueryParams != null && aQueryParams.Count > 0)
         { sUrl += ("?" + aQueryParams.ToString()); }

      var aRequest = aHttpClient.CreateRequest(sUrl, "GET");
      aHttpClient.HttpSendRequest(aRequest, aHttpClient.ThrowOnHttpError);

      return _CreateHttpJsonResponse(aHttpClient, aRequest);
      }

   ////////

   public HttpJsonResponse HttpPostQuery(Uri aUri, UrlQueryParams aQueryParams)
      {
      if (aUri == null)
         { throw new ArgumentNullException(nameof(aUri)); }

      return HttpPostQuery(aUri.AbsoluteUri, aQueryParams);
      }

   public HttpJsonResponse HttpPostQuery(string sUrl, UrlQueryParams aQueryParams=null)
      {
      if (sUrl == null)
         { throw new ArgumentNullException(nameof(sUrl)); }

      if (!GetHttpClient(out var aHttpClient, out var aErrorResponse))
         { return aErrorResponse; }

      string sReply = aHttpClient.HttpPostQuery(sUrl, aQueryParams);

      // An empty or missing reply becomes JsonValue.Null without parsing. Unlike the GET, DELETE
      // and PUT paths, this parse is not wrapped in a try, so a parse failure propagates to the
      // caller.
      JsonValue jsonReply = String.IsNullOrEmpty(sReply) ?
                            JsonValue.Null :
                            JsonValue.Parse(sReply);

      return new HttpJsonResponse(aHttpClient.LastHttpStatus, jsonReply);
      }

   ////////

   public HttpJsonResponse HttpPostJson(Uri aUri, JsonValue jsonPostData)
      {
      if (aUri == null)
         { throw new ArgumentNullException(nameof(aUri)); }

      return HttpPostJson(aUri.AbsoluteUri, jsonPostData);
      }

   public HttpJsonResponse HttpPostJson(string sUrl, JsonValue jsonPostData)
      {
      if (sUrl == null)
         { throw new ArgumentNullException(nameof(sUrl)); }

      if (!GetHttpClient(out var aHttpClient, out var aErrorResponse))
         { return aErrorResponse; }

      JsonValue jsonReply = aHttpClient.HttpPostJson(sUrl, jsonPostData);
      return new HttpJsonResponse(aHttpClient.LastHttpStatus, jsonReply);
      }

   /////

   public HttpJsonResponse HttpDelete(Uri aUri)
      {
      if (aUri == null)
         { throw new ArgumentNullException(nameof(aUri)); }

      return HttpDelete(aUri.AbsoluteUri);
      }

   public HttpJsonResponse HttpDelete(string sUrl)
      {
      if (sUrl == null)
         { throw new ArgumentNullException(nameof(sUrl)); }

      if (!GetHttpClient(out var aHttpClient, out var aErrorResponse))
         { return aErrorResponse; }

      var aRequest = aHttpClient.CreateRequest(sUrl, "DELETE");
      aHttpClient.HttpSendRequest(aRequest, aHttpClient.ThrowOnHttpError);

      return _CreateHttpJsonResponse(aHttpClient, aRequest);
      }

   ///////////


    /// <summary>
    /// Generic HTTP PUT operation: uri and string.
    /// </summary>
    /// <param name="aUri">a Uri to use</param>
    /// <param name="xmlDocument">an XML document to PUT</param>
    public HttpJsonResponse HttpPut(Uri aUri, XmlDocument xmlDocument)
      {
      return HttpPut(aUri.ToString(), xmlDocument);
      }

   /// <summary>
   /// Generic HTTP PUT operation: url and string.
   /// </summary>
   /// <param name="sUrl">a URLto use</param>
   /// <param name="xmlDocument">an XML document to PUT</param>
   public HttpJsonResponse HttpPut(string sUrl, XmlDocument xmlDocument)
      {
      return HttpPut(sUrl, "application/xml", xmlDocument.OuterXml);
      }


   public HttpJsonResponse HttpPut(Uri aUri, string sMediaType, string sData)
      {
      return HttpPut(aUri.ToString(), sMediaType, sData);
      }

   public HttpJsonResponse HttpPut(string sUrl, string sMediaType, string sData)
      {
      if (!GetHttpClient(out var aHttpClient, out var aErrorResponse))
         { return aErrorResponse; }

      // for PUT, "the PUT verb requires that the same Content-Type be used for both the Request and the Response."
      Encoding encoding = aHttpClient.ContentEncoding;
      // The request body is encoded with the client's ContentEncoding, and the response below is
      // decoded with that same encoding.
      byte[] baPostData = encoding.GetBytes(sData);

      var aRequest = aHttpClient.CreateRequest(sUrl, "PUT");
      aRequest.SetPostData(baPostData, sMediaType);

      aHttpClient.HttpSendRequest(aRequest, aHttpClient.ThrowOnHttpError);

      byte[] baResponseData = aRequest.ResponseData;
      // A missing response body gives null, which then goes through the same tolerant parse that
      // GET and DELETE use.
      string sResponse = (baResponseData != null) ? encoding.GetString(baResponseData) : null;

      return _CreateHttpJsonResponse(aRequest.HttpStatus, sResponse);
      }

   ////////

   public Uri MakeUri(params string[] vsPath)
      {
      return MakeUri(BaseUri, vsPath);
      }

   public static Uri MakeUri(Uri aBaseUri, params string[] vsComponents)
      {
      string sAbsPath = aBaseUri.AbsolutePath ?? "";
      if (sAbsPath.EndsWith("/"))
         {
         sAbsPath = sAbsPath.Substring(0, sAbsPath.Length - 1);
         }

      var aPath = new StringBuilder(sAbsPath);
      foreach (string comp in vsComponents)
         {
         if (aPath.Length > 0)
            { aPath.Append('/'); }

         aPath.Append(comp);
         }

      string sPath = aPath.ToString();
      return new Uri(aBaseUri, sPath);
      }

   ////////

   public static UrlQueryParams CreateQueryParams(IEnumerable<KeyValuePair<string, string>> vParameter)
      {
      // Null input gives an empty parameter set. Otherwise the pairs are added in the order they
      // are enumerated.
      UrlQueryParams aQueryParams = new UrlQueryParams();
      if (vParameter != null)
         {
         foreach (var parameter in vParameter)
            {
            aQueryParams.Add(parameter.Key, parameter.Value);
            }
         }

      return aQueryParams;
      }

   ////////

   static HttpJsonResponse _CreateHttpJsonResponse(HttpClient aHttpClient, HttpRequest aRequest)
      {
      byte[] baData = aRequest.ResponseData;
      string sReply = (baData != null) ? aHttpClient.ContentEncoding.GetString(baData) : null;

      return _CreateHttpJsonResponse(aRequest.HttpStatus, sReply);
      }

   static HttpJsonResponse _CreateHttpJsonResponse(int nHttpStatus, string sResponse)
      {
      JsonValue jsonResponse = _TryCreateJsonResponse(sResponse);

      return new HttpJsonResponse(nHttpStatus, jsonResponse);
      }

   /// <summary>
   /// Any parse failure, such as a non-JSON body, is swallowed and yields null. The response then
   /// carries only its status.
   /// </summary>
   static JsonValue _TryCreateJsonResponse(string sResponse)
      {
      try
         { return JsonValue.Parse(sResponse); }
      catch
         {
         }

      return null;
      }

   }

   }
