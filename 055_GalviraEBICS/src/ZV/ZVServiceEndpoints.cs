/*
 * Maps the contact service onto REST calls under the base URL. GET contacts lists the contacts,
 * PUT contacts stores one contact as an XML document, and DELETE contacts/hostID/partnerID removes
 * one. When built from admin endpoints, each call first fetches a token as set up by
 * ServiceEndpoints.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Galvira.Interweb;
using Galvira.Json;

namespace Galvira.EBICS.ZV
   {

   public class ZVServiceEndpoints : ServiceEndpoints
   {
   public ZVServiceEndpoints(Uri aBaseUri)
   : base(aBaseUri)
      {
      }

   public ZVServiceEndpoints(AdminEndpoints aAdminEndpoints, IDictionary<string, string> aTokenRequestParameter)
   : base(aAdminEndpoints, aTokenRequestParameter)
      {
      }

   ////////

   #region EBICSContactService

   public HttpJsonResponse GetContacts()
      {
      Uri aUri = MakeUri("contacts");
      return HttpGet(aUri);
      }

   public HttpJsonResponse StoreContact(XmlDocument xmlContact)
      {
      Uri aUri = MakeUri("contacts");
      return HttpPut(aUri, xmlContact);
      }

   public HttpJsonResponse DeleteContact(string sHostID, string sPartnerID)
      {
      Uri aUri = MakeUri("contacts", sHostID, sPartnerID);
      return HttpDelete(aUri);
      }

   #endregion

   }

   }
