// Ersatz (Stub) für Galvira.EBICS.Admin (EbicsWizard, EbicsAdmin, EbicsChangePasswordForm) aus dem nicht
// erhältlichen Galvira-Kern; nur die von 018 (MibelixNet) aufgerufenen Member. Der Besitzer der Dialoge
// (IWin32Window im Kern) ist hier object, die Aufrufer geben null.
// Einrichtungs-Assistent und PIN-Änderung sind Dialoge des Kerns, die Schlüssel beim Bankserver einreichen
// bzw. das Medium neu verschlüsseln: sie sind hier nicht nachgebaut und melden "nicht verfügbar"
// (Assistent: kein Kontakt, TraceText sagt warum; PIN-Änderung: false). Schlüssel-Upgrade (HCS) geht über
// den Transport (siehe EbicsTransport.cs). Der INI-Brief wird wirklich erzeugt (Text-Datei neben dem Medium).
using System;
using System.IO;
using System.Text;

namespace Galvira.EBICS.Admin
   {

   public class EbicsWizard
   {
   readonly IEbicsContactFolder _aContactFolder;

   public EbicsWizard(IEbicsContactFolder aContactFolder, EbicsContact[] aContacts)
      {
      _aContactFolder = aContactFolder ?? throw new ArgumentNullException(nameof(aContactFolder));
      }

   public string TraceText { get; private set; } = "";

   /// <summary>Neuer Zugang; null bei Abbruch. Hier immer null, da der Assistent des Kerns fehlt.</summary>
   public EbicsContact NewContact(object aOwner, EbicsContact aTemplate, string sTitle)
      {
      TraceText = sTitle + ": EBICS-Einrichtungsassistent nicht verfügbar (Ersatz des Galvira-Kerns); " + EbicsTransport.NOT_AVAILABLE;
      return null;
      }
   }

   public static class EbicsChangePasswordForm
   {
   /// <summary>PIN des Mediums ändern; hier nicht verfügbar (false).</summary>
   public static bool ChangePassword(object aOwner, string sTitle, EbicsContact aContact)
      {
      return false;
      }
   }

   public static class EbicsAdmin
   {
   /// <summary>Übernimmt die (vom Anwender bestätigten) öffentlichen Bankschlüssel in den Kontakt.</summary>
   public static bool AcceptBankKeys(EbicsContact aContact, EbicsPubKeyInfo aAuthenticationKey, EbicsPubKeyInfo aEncryptionKey)
      {
      if (aContact == null || aAuthenticationKey == null || aEncryptionKey == null)
         { return false; }

      aContact.BankAuthenticationPubKey = aAuthenticationKey;
      aContact.BankEncryptionPubKey = aEncryptionKey;
      return true;
      }

   /// <summary>Schlüssel-Upgrade (HCS) über den Transport; der Auftrag trägt das Ergebnis.</summary>
   public static EbicsOrder UpgradeKeys(object aOwner, EbicsContact aContact)
      {
      if (aContact == null)
         { throw new ArgumentNullException(nameof(aContact)); }

      var aOrder = new EbicsOrder { OrderType = "HCS", Upload = true, OrderAttribute = "DZNNN", OrderData = new EbicsDataBuffer(new byte[0]) };
      var aTransaction = new EbicsTransaction(aContact, aOrder, new EbicsSecurityOperations(aContact, null));
      aTransaction.Execute(new EbicsTransport());
      return aOrder;
      }

   /// <summary>Schreibt den INI-Brief (Teilnehmer, Bank, Hashwert des Signaturschlüssels) als Text-Datei
   /// neben das Medium (bzw. ins Temp-Verzeichnis) und gibt den Pfad zurück.</summary>
   public static string GenerateUserKeysIniLetter(EbicsContact aContact)
      {
      if (aContact == null)
         { throw new ArgumentNullException(nameof(aContact)); }

      EbicsPubKeyInfo aKey = aContact.UserSignaturePubKey;
      if (aKey == null)
         { throw new InvalidOperationException("GenerateUserKeysIniLetter: kein Signaturschlüssel (Medium nicht übernommen)"); }

      var sbLetter = new StringBuilder();
      sbLetter.AppendLine("INI-Brief");
      sbLetter.AppendLine("Datum/Uhrzeit:   " + DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss"));
      sbLetter.AppendLine("Host-ID:         " + aContact.HostID);
      sbLetter.AppendLine("Teilnehmer-ID:   " + aContact.UserID);
      sbLetter.AppendLine("Kunden-ID:       " + aContact.PartnerID);
      sbLetter.AppendLine("Version:         " + aContact.SignatureVersion);
      sbLetter.AppendLine("Schlüssellänge:  " + aKey.ModulusBitLength);
      sbLetter.AppendLine("Hashwert (SHA-256):");
      sbLetter.AppendLine(BitConverter.ToString(aKey.GetHash()).Replace("-", " "));
      sbLetter.AppendLine();
      sbLetter.AppendLine("Ort/Datum: ____________________   Unterschrift: ____________________");

      string sPath = aContact.SecurityMediumType == EbicsSecurityMediumType.File && !string.IsNullOrEmpty(aContact.SecurityMediumID)
         ? aContact.SecurityMediumID + ".ini.txt"
         : Path.Combine(Path.GetTempPath(), "INI_" + aContact.UserID + ".txt");
      File.WriteAllText(sPath, sbLetter.ToString(), Encoding.UTF8);
      return sPath;
      }
   }

   }
