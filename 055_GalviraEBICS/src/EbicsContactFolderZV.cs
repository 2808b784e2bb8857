/*
 * Keeps a folder of EBICS contacts in step with a remote ZV contact service. The base class's add,
 * remove, update and load hooks become calls on one ZVServiceEndpoints instance, which the
 * constructor builds from an API token and user credentials. Adds and updates PUT the contact as
 * an XML document, and removals DELETE it by host and partner ID. Loading reads a JSON array back
 * into contacts that point at this folder. Every response goes through _CheckOK, which throws on
 * any status outside 2xx.
 */
using System;
using System.Collections.Generic;
using Galvira.EBICS.ZV;
using Galvira.Json;

namespace Galvira.EBICS
   {
   public sealed class EbicsContactFolderZV : EbicsContactFolderBase
   {
   /// <summary>
   /// Shared by all four hooks. Because it is built from admin endpoints, it requests a fresh
   /// access token with the stored password fields before each request it sends.
   /// </summary>
   readonly ZVServiceEndpoints _aServiceEndpoints;

   // ctor

   /// <exception cref="ArgumentException">On invalid arguments.</exception>
   public EbicsContactFolderZV(string sApiToken, EbicsFileSpoolerCredentials aCredentials)
   : base(true)
      {
      if (sApiToken == null)
         { throw new ArgumentNullException(nameof(sApiToken)); }

      if (aCredentials == null)
         { throw new ArgumentNullException(nameof(aCredentials)); }

      // Null was already rejected above, so this catches only the empty token. A non-empty token
      // still goes to AdminEndpoints, which throws unless the JWT subject is an absolute URL.
      if (sApiToken.Length == 0)
         { throw new ArgumentException(string.Empty, nameof(sApiToken)); }

      // The user name and password become password-grant token fields. They are kept for the token
      // requests made before each later call, not sent now.
      var vTokenRequestParameter = AdminEndpoints.MakePasswordTokenParameter(aCredentials.UserName, aCredentials.Password);

      _aServiceEndpoints = new ZVServiceEndpoints(new AdminEndpoints(sApiToken), vTokenRequestParameter);
      }

   /////////////


   protected override void OnAdd(EbicsContact aContact)
      {
      // Only SecureApplication contacts can be added. Any other medium type throws
      // ArgumentException before any request is made.
      if (aContact.SecurityMediumType == EbicsSecurityMediumType.SecureApplication)
         {
         var aHttpJsonResponse = _StoreContact(aContact);
         _CheckOK(aHttpJsonResponse);
         return;
         }

      throw new ArgumentException("EbicsContactFolderZV::OnAdd: unexpected security medium type", nameof(aContact));
      }

   protected override void OnRemove(EbicsContact aContact)
      {
      string sHostID = aContact.HostID;
      string sPartnerID = aContact.PartnerID;

      var aHttpJsonResponse = _aServiceEndpoints.DeleteContact(sHostID, sPartnerID);
      _CheckOK(aHttpJsonResponse);
      }

   protected override void OnUpdate(EbicsContact aContact)
      {
      var aHttpJsonResponse = _StoreContact(aContact);
      _CheckOK(aHttpJsonResponse);
      }

   protected override EbicsContact[] OnLoadAllContacts()
      {
      var aHttpJsonResponse = _aServiceEndpoints.GetContacts();
      if (_CheckOK(aHttpJsonResponse))
         {
         // A successful body is cast to a JSON array. A missing body gives null, which _FromJson
         // turns into an empty list.
         return _FromJson((JsonArray)aHttpJsonResponse.JsonResponse).ToArray();
         }

      return null;
      }

   /////////////

   HttpJsonResponse _StoreContact(EbicsContact aContact)
      {
      var xmlDocument = aContact.BuildXmlDocument();
      return _aServiceEndpoints.StoreContact(xmlDocument);
      }

   List<EbicsContact> _FromJson(JsonArray jsonContacts)
      {
      List<EbicsContact> lstContacts = null;

      if (jsonContacts != null)
         {
         lstContacts = new List<EbicsContact>(jsonContacts.Count);

         foreach (JsonObject jsonContact in jsonContacts)
            {
            var aContact = new EbicsContact();
            aContact.FromJson(jsonContact);

            lstContacts.Add(aContact);

            aContact.ContactFolder = this;
            }
         }

      return lstContacts ?? new List<EbicsContact>();
      }

   /// <summary>
   /// Returns true for a 2xx status and otherwise throws. For example, a 404 with a JSON body gives
   /// the message "HttpError:404", then a new line, then "Details:" and the JSON text.
   /// </summary>
   bool _CheckOK(HttpJsonResponse aHttpJsonResponse)
      {
      bool bOK = aHttpJsonResponse.HttpSuccess;
      if (!bOK)
         {
         var sb = new System.Text.StringBuilder();
         sb.Append("HttpError:").Append(aHttpJsonResponse.HttpStatus);

         var jsonResponse = aHttpJsonResponse.JsonResponse;
         if (jsonResponse != null)
            {
            sb.AppendLine().Append("Details:").Append(jsonResponse.ToString());
            }

         throw new Exception(sb.ToString());
         }

      return bOK;
      }

   }

   }
