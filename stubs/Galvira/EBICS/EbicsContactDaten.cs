// Ersatz (Stub) für die Kontaktdaten von Galvira.EBICS.EbicsContact aus dem nicht erhältlichen Galvira-Kern;
// nur die von 018 (MibelixNet) aufgerufenen Member: Zugangsdaten, Versionen, Bankschlüssel, Speichern in
// einen Puffer/eine Datei (eigenes XML-Format), Sicherheitsmedium erzeugen/übernehmen und Senden.
// Das Senden geht über EbicsTransaction an einen EbicsTransport; der EBICS-Bankserver ist hier nicht zu
// haben (siehe EbicsTransport.cs).
using System;
using System.IO;
using System.Xml;

namespace Galvira.EBICS
   {

   public partial class EbicsContact
   {
   const string XML_ROOT = "EbicsContactData";

   public string ContactName { get; set; }
   public string UserID { get; set; }
   public string HostURL { get; set; }
   public EbicsVersion Version { get; set; } = EbicsVersion.H005;
   public EbicsSecurityCode AuthenticationVersion { get; set; }
   public EbicsSecurityCode EncryptionVersion { get; set; }
   public EbicsSecurityCode SignatureVersion { get; set; }

   /// <summary>Datei-Pfad der Schlüsseldatei bzw. Kennung der Chipkarte.</summary>
   public string SecurityMediumID { get; set; }

   /// <summary>Voller Klassenname des Mediums, das CreateSecurityMedium erzeugen soll (leer: nach Typ).</summary>
   public string SecurityMediumClassName { get; set; }

   public EbicsPubKeyInfo BankAuthenticationPubKey { get; set; }
   public EbicsPubKeyInfo BankEncryptionPubKey { get; set; }

   /// <summary>Öffentlicher Signaturschlüssel des Teilnehmers, gesetzt durch AdoptSecurityMedium.</summary>
   public EbicsPubKeyInfo UserSignaturePubKey { get; private set; }

   #region Puffer und Datei

   public EbicsDataBuffer ToBuffer(EbicsVersion eVersion)
      {
      var xmlDocument = new XmlDocument();
      XmlElement xmlRoot = xmlDocument.CreateElement(XML_ROOT);
      xmlDocument.AppendChild(xmlRoot);
      xmlRoot.SetAttribute("Format", EbicsVersionConverter.ToString(eVersion));

      _AppendElement(xmlRoot, "ContactName", ContactName);
      _AppendElement(xmlRoot, "HostID", HostID);
      _AppendElement(xmlRoot, "HostURL", HostURL);
      _AppendElement(xmlRoot, "PartnerID", PartnerID);
      _AppendElement(xmlRoot, "UserID", UserID);
      _AppendElement(xmlRoot, "Version", Version.ToString());
      _AppendElement(xmlRoot, "AuthenticationVersion", ((int)AuthenticationVersion).ToString());
      _AppendElement(xmlRoot, "EncryptionVersion", ((int)EncryptionVersion).ToString());
      _AppendElement(xmlRoot, "SignatureVersion", ((int)SignatureVersion).ToString());
      _AppendElement(xmlRoot, "SecurityMediumType", SecurityMediumType.ToString());
      _AppendElement(xmlRoot, "SecurityMediumID", SecurityMediumID);
      _AppendElement(xmlRoot, "SecurityMediumClassName", SecurityMediumClassName);
      _AppendKey(xmlRoot, "BankAuthenticationPubKey", BankAuthenticationPubKey, eVersion);
      _AppendKey(xmlRoot, "BankEncryptionPubKey", BankEncryptionPubKey, eVersion);

      using (var aStream = new MemoryStream())
         {
         xmlDocument.Save(aStream);
         return new EbicsDataBuffer(aStream.ToArray());
         }
      }

   /// <exception cref="InvalidDataException">Kein Kontakt-Puffer oder ein anderes Format als eVersion.</exception>
   public void FromBuffer(EbicsDataBuffer aBuffer, EbicsVersion eVersion)
      {
      XmlElement xmlRoot = EbicsUtil.DataToXml(aBuffer).DocumentElement;
      if (xmlRoot.Name != XML_ROOT || xmlRoot.GetAttribute("Format") != EbicsVersionConverter.ToString(eVersion))
         { throw new InvalidDataException("EbicsContact::FromBuffer: kein Kontakt im Format " + eVersion); }

      ContactName = _GetElement(xmlRoot, "ContactName");
      HostID = _GetElement(xmlRoot, "HostID");
      HostURL = _GetElement(xmlRoot, "HostURL");
      PartnerID = _GetElement(xmlRoot, "PartnerID");
      UserID = _GetElement(xmlRoot, "UserID");
      Version = (EbicsVersion)Enum.Parse(typeof(EbicsVersion), _GetElement(xmlRoot, "Version"));
      AuthenticationVersion = (EbicsSecurityCode)int.Parse(_GetElement(xmlRoot, "AuthenticationVersion"));
      EncryptionVersion = (EbicsSecurityCode)int.Parse(_GetElement(xmlRoot, "EncryptionVersion"));
      SignatureVersion = (EbicsSecurityCode)int.Parse(_GetElement(xmlRoot, "SignatureVersion"));
      SecurityMediumType = (EbicsSecurityMediumType)Enum.Parse(typeof(EbicsSecurityMediumType), _GetElement(xmlRoot, "SecurityMediumType"));
      SecurityMediumID = _GetElement(xmlRoot, "SecurityMediumID");
      SecurityMediumClassName = _GetElement(xmlRoot, "SecurityMediumClassName");
      BankAuthenticationPubKey = _GetKey(xmlRoot, "BankAuthenticationPubKey");
      BankEncryptionPubKey = _GetKey(xmlRoot, "BankEncryptionPubKey");
      }

   public void Save(string sPath, EbicsVersion eVersion)
      {
      File.WriteAllBytes(sPath, ToBuffer(eVersion).Bytes);
      }

   public void Load(string sPath, EbicsVersion eVersion)
      {
      FromBuffer(new EbicsDataBuffer(File.ReadAllBytes(sPath)), eVersion);
      }

   static string _GetElement(XmlElement xmlRoot, string sName)
      {
      XmlNode xmlNode = xmlRoot.SelectSingleNode(sName);
      return xmlNode?.InnerText;
      }

   static void _AppendKey(XmlElement xmlRoot, string sName, EbicsPubKeyInfo aKey, EbicsVersion eVersion)
      {
      if (aKey == null)
         { return; }

      using (var aStream = new MemoryStream())
         {
         aKey.Save(aStream, eVersion);
         _AppendElement(xmlRoot, sName, Convert.ToBase64String(aStream.ToArray()));
         }
      }

   static EbicsPubKeyInfo _GetKey(XmlElement xmlRoot, string sName)
      {
      string sKey = _GetElement(xmlRoot, sName);
      if (string.IsNullOrEmpty(sKey))
         { return null; }

      var aKey = new EbicsPubKeyInfo();
      using (var aStream = new MemoryStream(Convert.FromBase64String(sKey)))
         { aKey.Load(aStream, EbicsVersion.H005); }

      return aKey;
      }

   #endregion

   #region Sicherheitsmedium

   /// <summary>Ein neues, noch nicht ausgewähltes Medium passend zu SecurityMediumType/SecurityMediumClassName.</summary>
   public IEbicsSecurityMedium CreateSecurityMedium()
      {
      if (SecurityMediumType == EbicsSecurityMediumType.File)
         {
         if (SecurityMediumClassName == typeof(EbicsSecurityMediumFileSMB).FullName)
            { return new EbicsSecurityMediumFileSMB(); }

         return new EbicsSecurityMediumFile();
         }

      return new EbicsSecurityMediumDevice(SecurityMediumType);
      }

   /// <summary>Übernimmt Art, Kennung und den öffentlichen Signaturschlüssel eines angemeldeten Mediums; ohne
   /// Medium (PIN abgebrochen oder falsch) bleibt der Kontakt, wie er ist.</summary>
   public void AdoptSecurityMedium(IEbicsSecurityMedium aMedium)
      {
      if (aMedium == null)
         { return; }

      SecurityMediumType = aMedium.SecurityMediumType;
      var aBase = aMedium as EbicsSecurityMediumBase;
      if (aBase != null)
         {
         if (aBase.MediumID != null)
            { SecurityMediumID = aBase.MediumID; }

         UserSignaturePubKey = aBase.GetPubKey(EbicsSecurityMediumBase.USAGE_SIGNATURE);
         }
      }

   #endregion

   #region Senden

   public EbicsErrorClass Send(EbicsOrder aOrder, IEbicsSecurityMedium aMedium, EbicsTransport aTransport)
      {
      if (aOrder == null)
         { throw new ArgumentNullException(nameof(aOrder)); }

      if (aMedium == null)
         { throw new ArgumentNullException(nameof(aMedium)); }

      var aTransaction = new EbicsTransaction(this, aOrder, aMedium.GetSecurityOperations(this));
      return aTransaction.Execute(aTransport);
      }

   /// <summary>Holt die öffentlichen Bankschlüssel (HPB); das Ergebnis steht im zurückgegebenen Auftrag.</summary>
   public EbicsOrderHPB DownloadBankKeys(IEbicsSecurityMedium aMedium, EbicsTransport aTransport)
      {
      var aOrder = new EbicsOrderHPB();
      Send(aOrder, aMedium, aTransport);
      return aOrder;
      }

   #endregion
   }

   }
