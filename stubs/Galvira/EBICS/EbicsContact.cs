// Ersatz (Stub) für Galvira.EBICS.EbicsContact, EbicsSecurityMediumType und EbicsFileSpoolerCredentials
// aus dem nicht erhältlichen Galvira-Kern; nur die von 055_GalviraEBICS und 018 (MibelixNet) aufgerufenen Member
// (die Kontaktdaten für 018 stehen in EbicsContactDaten.cs).
// Ein Kontakt wird als XML gesendet (BuildXmlDocument) und als JSON empfangen (FromJson), beide mit den
// Namen HostID, PartnerID und SecurityMediumType.
using System;
using System.Xml;
using Galvira.Json;

namespace Galvira.EBICS
   {

   /// <summary>Art des Sicherheitsmediums; der Zahlwert steht in der Spalte BankDaten.Sicherheitsmedium
   /// (1 = Schlüsseldatei, alles andere gilt dort als Chipkarte).</summary>
   public enum EbicsSecurityMediumType
   {
   SmartCard = 0,
   File = 1,
   SettableFloppy = 2,
   NoSecurity = 3,
   SecureApplication = 4
   }

   public class EbicsFileSpoolerCredentials
   {
   public string UserName { get; set; }
   public string Password { get; set; }
   }

   public partial class EbicsContact
   {
   const string FIELD_HOSTID = "HostID";
   const string FIELD_PARTNERID = "PartnerID";
   const string FIELD_SECURITYMEDIUMTYPE = "SecurityMediumType";

   public string HostID { get; set; }
   public string PartnerID { get; set; }
   public EbicsSecurityMediumType SecurityMediumType { get; set; }

   /// <summary>Der Ordner, über den spätere Änderungen dieses Kontakts laufen.</summary>
   public EbicsContactFolderBase ContactFolder { get; set; }

   public XmlDocument BuildXmlDocument()
      {
      var xmlDocument = new XmlDocument();
      XmlElement xmlContact = xmlDocument.CreateElement("EbicsContact");
      xmlDocument.AppendChild(xmlContact);

      _AppendElement(xmlContact, FIELD_HOSTID, HostID);
      _AppendElement(xmlContact, FIELD_PARTNERID, PartnerID);
      _AppendElement(xmlContact, FIELD_SECURITYMEDIUMTYPE, SecurityMediumType.ToString());

      return xmlDocument;
      }

   public void FromJson(JsonObject jsonContact)
      {
      if (jsonContact == null)
         { throw new ArgumentNullException(nameof(jsonContact)); }

      HostID = jsonContact.GetIfNotEmpty(FIELD_HOSTID);
      PartnerID = jsonContact.GetIfNotEmpty(FIELD_PARTNERID);

      string sMediumType = jsonContact.GetIfNotEmpty(FIELD_SECURITYMEDIUMTYPE);
      if (sMediumType != null)
         { SecurityMediumType = (EbicsSecurityMediumType)Enum.Parse(typeof(EbicsSecurityMediumType), sMediumType); }
      }

   static void _AppendElement(XmlElement xmlParent, string sName, string sValue)
      {
      if (sValue != null)
         { xmlParent.AppendChild(xmlParent.OwnerDocument.CreateElement(sName)).InnerText = sValue; }
      }
   }

   }
