/*
 * Talks to the administration side of the ZV service. The constructor reads the service base URL
 * from the subject of the JWT API token and sends that token as bearer authentication.
 * GetAccessToken POSTs OAuth token fields as a query to base/oauth/token.
 * MakePasswordTokenParameter builds the password-grant fields that ServiceEndpoints reuses for
 * each token request.
 */
using System;
using System.Collections.Generic;
using Galvira.Interweb;
using Galvira.Json;

namespace Galvira.EBICS.ZV
   {

   public class AdminEndpoints : Endpoints
   {
   public AdminEndpoints(string sApiToken)
   : base(ExtractBaseUri(JsonJwt.ParseToken(sApiToken)), sApiToken)
      {
      }

   // ---------


   public HttpJsonResponse GetAccessToken(string sUserName, string sPassword, IDictionary<string, string> vAdditional = null)
      {
      var vParameter = MakePasswordTokenParameter(sUserName, sPassword, vAdditional);
      return GetAccessToken(vParameter);
      }

   public HttpJsonResponse GetAccessToken(IDictionary<string, string> vParameter = null)
      {
      UrlQueryParams aQueryParams = CreateQueryParams(vParameter);

      var aUri = MakeUri("oauth", "token");
      return HttpPostQuery(aUri, aQueryParams);
      }

    // ########


    public static Uri ExtractBaseUri(JsonJwt apiToken)
        {
        if (apiToken == null)
            { throw new ArgumentNullException(nameof(apiToken)); }

        if (!Uri.TryCreate(apiToken.Subject, UriKind.Absolute, out Uri aServiceBaseUri))
            { throw new JsonJwtException("Invalid URL in JWT subject!"); }

        return aServiceBaseUri;
        }

        // ########

        public static Dictionary<string, string> MakePasswordTokenParameter(string sUserName, string sPassword, IDictionary<string, string> vAdditional = null)
        {
        // Copies vAdditional so the caller's dictionary is left unchanged. The three fixed keys
        // are written after the copy, so they replace any same-named entries from vAdditional.
        var vParameter = (vAdditional != null) ? new Dictionary<string, string>(vAdditional) : new Dictionary<string, string>(3);

        vParameter["grant_type"] = "password";
        vParameter["username"] = sUserName;
        vParameter["password"] = sPassword;

        return vParameter;
        }

   }

   }
