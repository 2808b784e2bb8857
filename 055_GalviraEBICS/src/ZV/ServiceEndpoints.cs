/*
 * Adds a token fetch to every request made through Endpoints. When built from AdminEndpoints and
 * token fields, it takes the admin base URL. Its PrepareHttpClient hook then asks the admin side
 * for an access token and sets it as the bearer token. A failed token response is returned in
 * place of the real request's result. When built from a plain URL, it has no admin endpoints and
 * falls back to the base hook, which does nothing.
 */
using System;
using System.Collections.Generic;
using Galvira.Interweb;
using Galvira.Json;

namespace Galvira.EBICS.ZV
   {

   public class ServiceEndpoints : Endpoints
   {
   readonly AdminEndpoints _aAdminEndpoints;
   readonly Dictionary<string, string> _aTokenRequestParameter;


   public ServiceEndpoints(Uri aBaseUri)
   : base(aBaseUri)
      {
      }

   public ServiceEndpoints(AdminEndpoints aAdminEndpoints, IDictionary<string, string> aTokenRequestParameter)
   : base(GetBaseUri(aAdminEndpoints))
      {
      _aAdminEndpoints = aAdminEndpoints;
      // Copied, so later changes to the caller's dictionary do not alter the token requests.
      _aTokenRequestParameter = new Dictionary<string, string>(aTokenRequestParameter);
      }

   //////

   protected override HttpJsonResponse PrepareHttpClient(HttpClient aClient)
      {
      if (_aAdminEndpoints != null)
         {
         // Get an Access Token (JWT) for the particular User and Scope that the Client needs.

         HttpJsonResponse aHttpResponse = _aAdminEndpoints.GetAccessToken(_aTokenRequestParameter);
         if (!aHttpResponse.HttpSuccess)
            { return aHttpResponse; }

         var jsonResponse = (JsonObject)aHttpResponse.JsonResponse;
         string sAccessToken = (string)jsonResponse["access_token"];
         SetBearerAuthentication(sAccessToken);

         return null;
         }

      return base.PrepareHttpClient(aClient);
      }

   /////

   private static Uri GetBaseUri(Endpoints aEndpoints)
      {
      if (aEndpoints == null)
         { throw new ArgumentNullException(nameof(aEndpoints)); }

      return aEndpoints.BaseUri;
      }

   }

   }
