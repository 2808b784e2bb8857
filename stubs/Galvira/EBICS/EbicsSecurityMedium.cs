// Ersatz (Stub) für die Sicherheitsmedien des nicht erhältlichen Galvira-Kerns: IEbicsSecurityMedium,
// IEbicsSecurityMediumClass2, EbicsSecurityMediumFile, EbicsSecurityMediumFileSMB, EbicsSecurityMediumError;
// nur die von 018 (MibelixNet) aufgerufenen Member.
// Schlüsseldatei (eigenes Format dieses Ersatzes, angelegt bzw. mit neuer PIN geschrieben von Save): XML mit Salt
// und je Schlüssel (Usage) einem RSA-Schlüssel,
// AES-256-CBC verschlüsselt mit einem aus der PIN abgeleiteten Schlüssel (PBKDF2, 10000 Runden); die
// Formate "Datei" und "SMB" unterscheiden sich im Wurzelelement. Chipkarten/Leser (EbicsSecurityMediumDevice)
// sind ein Gerät, das hier nicht zu haben ist: das Medium meldet "nicht verfügbar".
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace Galvira.EBICS
   {

   public interface IEbicsSecurityMedium
   {
   EbicsSecurityMediumType SecurityMediumType { get; }

   /// <summary>Fehlercode der letzten Operation (EbicsSecurityMediumError.*).</summary>
   int LastError { get; }

   bool Select(string sMediumID);
   bool Authenticate(string sPIN);
   EbicsSecurityOperations GetSecurityOperations(EbicsContact aContact);
   void Release();
   }

   /// <summary>Medium mit sicherer PIN-Eingabe am Leser (Klasse 2).</summary>
   public interface IEbicsSecurityMediumClass2 : IEbicsSecurityMedium
   {
   bool IsClass2 { get; }
   bool AuthenticateSecure();
   }

   /// <summary>Die Schlüsseloperationen eines angemeldeten Mediums für einen Kontakt (für EbicsTransaction).</summary>
   public sealed class EbicsSecurityOperations
   {
   internal EbicsSecurityOperations(EbicsContact aContact, IEbicsSecurityMedium aMedium)
      {
      Contact = aContact;
      Medium = aMedium;
      }

   internal EbicsContact Contact { get; }
   internal IEbicsSecurityMedium Medium { get; }
   }

   public static class EbicsSecurityMediumError
   {
   public const int None = 0;
   public const int NotSelected = 1;
   public const int NotFound = 2;
   public const int UnknownFormat = 3;
   public const int WrongPIN = 4;
   public const int NotAuthenticated = 5;
   public const int DeviceNotAvailable = 6;

   public static string GetErrorText(EbicsSecurityMediumType eType, string sMediumID, int nError)
      {
      string sMedium = (eType == EbicsSecurityMediumType.File ? "Schlüsseldatei " : "Sicherheitsmedium ") + sMediumID;
      switch (nError)
         {
         case None: return sMedium + ": kein Fehler";
         case NotSelected: return sMedium + ": nicht ausgewählt";
         case NotFound: return sMedium + ": nicht gefunden";
         case UnknownFormat: return sMedium + ": unbekanntes Format";
         case WrongPIN: return sMedium + ": PIN falsch";
         case NotAuthenticated: return sMedium + ": nicht angemeldet";
         case DeviceNotAvailable: return sMedium + ": Chipkarte/Leser nicht verfügbar";
         }
      return sMedium + ": Fehler " + nError;
      }
   }

   public abstract class EbicsSecurityMediumBase : IEbicsSecurityMedium
   {
   internal const string USAGE_SIGNATURE = "Signature";

   public abstract EbicsSecurityMediumType SecurityMediumType { get; }
   public int LastError { get; protected set; }
   internal string MediumID { get; set; }

   public abstract bool Select(string sMediumID);
   public abstract bool Authenticate(string sPIN);
   public abstract void Release();

   internal abstract EbicsPubKeyInfo GetPubKey(string sUsage);

   public EbicsSecurityOperations GetSecurityOperations(EbicsContact aContact)
      {
      return new EbicsSecurityOperations(aContact, this);
      }
   }

   public class EbicsSecurityMediumFile : EbicsSecurityMediumBase
   {
   const int ITERATIONS = 10000;

   XmlDocument _xmlFile;
   readonly Dictionary<string, RSAParameters> _dictKeys = new Dictionary<string, RSAParameters>();

   protected virtual string RootName => "EbicsKeyFile";

   public override EbicsSecurityMediumType SecurityMediumType => EbicsSecurityMediumType.File;

   public override bool Select(string sMediumID)
      {
      Release();
      MediumID = sMediumID;
      if (string.IsNullOrEmpty(sMediumID) || !File.Exists(sMediumID))
         {
         LastError = EbicsSecurityMediumError.NotFound;
         return false;
         }

      try
         {
         var xmlFile = new XmlDocument();
         xmlFile.Load(sMediumID);
         if (xmlFile.DocumentElement.Name != RootName || xmlFile.DocumentElement.SelectSingleNode("Salt") == null)
            {
            LastError = EbicsSecurityMediumError.UnknownFormat;
            return false;
            }

         _xmlFile = xmlFile;
         LastError = EbicsSecurityMediumError.None;
         return true;
         }
      catch (XmlException)
         {
         LastError = EbicsSecurityMediumError.UnknownFormat;
         return false;
         }
      }

   /// <summary>Entschlüsselt alle Schlüssel der Datei mit der PIN; bei falscher PIN bleibt das Medium abgemeldet.</summary>
   public override bool Authenticate(string sPIN)
      {
      if (_xmlFile == null)
         {
         LastError = EbicsSecurityMediumError.NotSelected;
         return false;
         }

      _dictKeys.Clear();
      try
         {
         byte[] abSalt = Convert.FromBase64String(_xmlFile.DocumentElement.SelectSingleNode("Salt").InnerText);
         byte[] abKey;
         using (var aDerive = new Rfc2898DeriveBytes(sPIN ?? "", abSalt, ITERATIONS))
            { abKey = aDerive.GetBytes(32); }

         foreach (XmlElement xmlKey in _xmlFile.DocumentElement.SelectNodes("Key"))
            {
            string sKeyXml = Encoding.UTF8.GetString(_Decrypt(abKey, Convert.FromBase64String(xmlKey.InnerText)));
            using (var aRsa = new RSACryptoServiceProvider())
               {
               aRsa.FromXmlString(sKeyXml);
               _dictKeys[xmlKey.GetAttribute("Usage")] = aRsa.ExportParameters(true);
               }
            }

         LastError = EbicsSecurityMediumError.None;
         return true;
         }
      catch (Exception ex) when (ex is CryptographicException || ex is XmlException || ex is FormatException || ex is DecoderFallbackException)
         {
         _dictKeys.Clear();
         LastError = EbicsSecurityMediumError.WrongPIN;
         return false;
         }
      }

   public override void Release()
      {
      _dictKeys.Clear();
      _xmlFile = null;
      }

   internal override EbicsPubKeyInfo GetPubKey(string sUsage)
      {
      RSAParameters aParameters;
      if (!_dictKeys.TryGetValue(sUsage, out aParameters))
         {
         LastError = EbicsSecurityMediumError.NotAuthenticated;
         return null;
         }

      return EbicsPubKeyInfo.FromParameters(aParameters);
      }

   /// <summary>Schreibt die Schlüssel des angemeldeten Mediums mit der PIN sPIN in die Datei sMediumID; ein Medium ohne
   /// Schlüssel bekommt neue (RSA 2048: Signatur, Authentifikation, Verschlüsselung). Danach ist es ausgewählt und angemeldet.</summary>
   internal void Save(string sMediumID, string sPIN)
      {
      if (_dictKeys.Count == 0)
         {
         foreach (string sUsage in new[] { USAGE_SIGNATURE, "Authentication", "Encryption" })
            {
            using (var aRsa = new RSACryptoServiceProvider(2048))
               { _dictKeys[sUsage] = aRsa.ExportParameters(true); }
            }
         }

      byte[] abSalt = new byte[16];
      using (var aRandom = RandomNumberGenerator.Create())
         { aRandom.GetBytes(abSalt); }

      byte[] abKey;
      using (var aDerive = new Rfc2898DeriveBytes(sPIN ?? "", abSalt, ITERATIONS))
         { abKey = aDerive.GetBytes(32); }

      var xmlFile = new XmlDocument();
      XmlNode xmlRoot = xmlFile.AppendChild(xmlFile.CreateElement(RootName));
      xmlRoot.AppendChild(xmlFile.CreateElement("Salt")).InnerText = Convert.ToBase64String(abSalt);
      foreach (KeyValuePair<string, RSAParameters> aPair in _dictKeys)
         {
         string sKeyXml;
         using (var aRsa = new RSACryptoServiceProvider())
            {
            aRsa.ImportParameters(aPair.Value);
            sKeyXml = aRsa.ToXmlString(true);
            }

         var xmlKey = (XmlElement)xmlRoot.AppendChild(xmlFile.CreateElement("Key"));
         xmlKey.SetAttribute("Usage", aPair.Key);
         xmlKey.InnerText = Convert.ToBase64String(_Encrypt(abKey, Encoding.UTF8.GetBytes(sKeyXml)));
         }

      xmlFile.Save(sMediumID);
      _xmlFile = xmlFile;
      MediumID = sMediumID;
      LastError = EbicsSecurityMediumError.None;
      }

   static byte[] _Encrypt(byte[] abKey, byte[] abData)
      {
      using (var aAes = Aes.Create())
         {
         aAes.Key = abKey;
         aAes.GenerateIV();
         using (ICryptoTransform aEncryptor = aAes.CreateEncryptor())
            {
            byte[] abCipher = aEncryptor.TransformFinalBlock(abData, 0, abData.Length);
            byte[] abResult = new byte[16 + abCipher.Length];
            aAes.IV.CopyTo(abResult, 0);
            abCipher.CopyTo(abResult, 16);
            return abResult;
            }
         }
      }

   /// <summary>Erste 16 Bytes: IV, danach AES-256-CBC (PKCS7).</summary>
   static byte[] _Decrypt(byte[] abKey, byte[] abData)
      {
      using (var aAes = Aes.Create())
         {
         aAes.Key = abKey;
         byte[] abIV = new byte[16];
         Array.Copy(abData, abIV, 16);
         aAes.IV = abIV;
         using (ICryptoTransform aDecryptor = aAes.CreateDecryptor())
            { return aDecryptor.TransformFinalBlock(abData, 16, abData.Length - 16); }
         }
      }
   }

   /// <summary>Schlüsseldatei im SMB-Format (.key).</summary>
   public class EbicsSecurityMediumFileSMB : EbicsSecurityMediumFile
   {
   protected override string RootName => "EbicsKeyFileSMB";
   }

   /// <summary>Chipkarte bzw. Gerät: ein Leser ist hier nicht zu haben, Auswahl und Anmeldung melden "nicht verfügbar".</summary>
   public class EbicsSecurityMediumDevice : EbicsSecurityMediumBase, IEbicsSecurityMediumClass2
   {
   readonly EbicsSecurityMediumType _eType;

   public EbicsSecurityMediumDevice(EbicsSecurityMediumType eType)
      {
      _eType = eType;
      }

   public override EbicsSecurityMediumType SecurityMediumType => _eType;

   public bool IsClass2 => false;

   public override bool Select(string sMediumID)
      {
      MediumID = sMediumID;
      LastError = EbicsSecurityMediumError.DeviceNotAvailable;
      return false;
      }

   public override bool Authenticate(string sPIN)
      {
      LastError = EbicsSecurityMediumError.DeviceNotAvailable;
      return false;
      }

   public bool AuthenticateSecure()
      {
      LastError = EbicsSecurityMediumError.DeviceNotAvailable;
      return false;
      }

   public override void Release()
      {
      }

   internal override EbicsPubKeyInfo GetPubKey(string sUsage)
      {
      LastError = EbicsSecurityMediumError.DeviceNotAvailable;
      return null;
      }
   }

   }
