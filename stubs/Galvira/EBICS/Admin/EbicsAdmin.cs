// Ersatz (Stub) für Galvira.EBICS.Admin (EbicsWizard, EbicsAdmin, EbicsChangePasswordForm) aus dem nicht
// erhältlichen Galvira-Kern; nur die von 018 (MibelixNet) aufgerufenen Member. Der Besitzer der Dialoge
// (IWin32Window im Kern) ist hier object, die Aufrufer geben null.
// Einrichtungs-Assistent und PIN-Änderung sind ein schlichter Dialog (Windows Forms): der Assistent fragt
// Bank-URL, Host-ID, Kunden-ID, Teilnehmer-ID, Schlüsseldatei und Passwort ab, legt die Schlüsseldatei
// (EbicsSecurityMediumFile) und den Kontakt an und reicht INI und HIA über den Transport ein, der "nicht
// verfügbar" meldet (TraceText); die PIN-Änderung schreibt die Schlüsseldatei mit dem neuen Passwort.
// Schlüssel-Upgrade (HCS) geht über den Transport (siehe EbicsTransport.cs). Der INI-Brief wird wirklich
// erzeugt (Text-Datei neben dem Medium) und angezeigt.
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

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

   /// <summary>Neuer Zugang mit Schlüsseldatei; null bei Abbruch. Eine vorhandene Datei wird mit ihrem Passwort
   /// übernommen, sonst mit neuen Schlüsseln angelegt; danach gehen INI und HIA an den Transport.</summary>
   public EbicsContact NewContact(object aOwner, EbicsContact aTemplate, string sTitle)
      {
      string[] asWerte = Dialog(aOwner, sTitle, "Bank-URL", "Host-ID", "Kunden-ID (Partner-ID)", "Teilnehmer-ID (User-ID)",
         "Schlüsseldatei (leer: Eigene Dokumente)", "*Passwort der Schlüsseldatei");
      if (asWerte == null || asWerte.Take(4).Contains("") || asWerte[5] == "")
         {
         TraceText = sTitle + ": abgebrochen";
         return null;
         }

      string sDatei = Path.GetFullPath(asWerte[4] != "" ? asWerte[4]
         : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), asWerte[1] + "_" + asWerte[3] + ".key"));
      var aMedium = new EbicsSecurityMediumFile();
      if (!File.Exists(sDatei))
         { aMedium.Save(sDatei, asWerte[5]); }
      else if (!aMedium.Select(sDatei) || !aMedium.Authenticate(asWerte[5]))
         {
         TraceText = sTitle + ": " + EbicsSecurityMediumError.GetErrorText(EbicsSecurityMediumType.File, sDatei, aMedium.LastError);
         return null;
         }

      var aContact = new EbicsContact
         {
         ContactName = asWerte[1] + " " + asWerte[3], HostURL = asWerte[0], HostID = asWerte[1], PartnerID = asWerte[2], UserID = asWerte[3],
         AuthenticationVersion = EbicsSecurityCode.X509_X002, EncryptionVersion = EbicsSecurityCode.X509_E002, SignatureVersion = EbicsSecurityCode.X509_A006
         };
      aContact.AdoptSecurityMedium(aMedium);

      var sbTrace = new StringBuilder();
      foreach (string sOrderType in new[] { "INI", "HIA" })
         {
         var aOrder = new EbicsOrder { OrderType = sOrderType, Upload = true, OrderAttribute = "DZNNN", OrderData = new EbicsDataBuffer(new byte[0]) };
         new EbicsTransaction(aContact, aOrder, aMedium.GetSecurityOperations(aContact)).Execute(new EbicsTransport());
         sbTrace.Append(aOrder.TransactionTraceText);
         }

      _aContactFolder.Add(aContact);
      TraceText = sbTrace.ToString();
      return aContact;
      }

   /// <summary>Schlichter Eingabedialog: je Feld eine Zeile (ein "*" vor dem Text: verdeckte Eingabe); null bei Abbruch.</summary>
   internal static string[] Dialog(object aOwner, string sTitle, params string[] asFelder)
      {
      using (var aForm = new Form { Text = sTitle, FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterScreen,
         MaximizeBox = false, MinimizeBox = false, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink })
         {
         var aPanel = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Padding = new Padding(8) };
         TextBox[] aBoxes = asFelder.Select(sFeld => new TextBox { Width = 320, UseSystemPasswordChar = sFeld.StartsWith("*") }).ToArray();
         for (int i = 0; i < asFelder.Length; i++)
            {
            aPanel.Controls.Add(new Label { Text = asFelder[i].TrimStart('*'), AutoSize = true, Anchor = AnchorStyles.Left });
            aPanel.Controls.Add(aBoxes[i]);
            }

         var aOk = new Button { Text = "OK", DialogResult = DialogResult.OK };
         var aAbbrechen = new Button { Text = "Abbrechen", DialogResult = DialogResult.Cancel };
         aPanel.Controls.Add(aOk);
         aPanel.Controls.Add(aAbbrechen);
         aForm.Controls.Add(aPanel);
         aForm.AcceptButton = aOk;
         aForm.CancelButton = aAbbrechen;
         if (aForm.ShowDialog(aOwner as IWin32Window) != DialogResult.OK)
            { return null; }

         return aBoxes.Select(aBox => aBox.Text.Trim()).ToArray();
         }
      }
   }

   public static class EbicsChangePasswordForm
   {
   /// <summary>Passwort der Schlüsseldatei ändern: die Datei wird mit dem neuen Passwort neu geschrieben; false bei
   /// Abbruch, falschem altem Passwort, ungleicher Wiederholung oder einem Medium, das keine Datei ist.</summary>
   public static bool ChangePassword(object aOwner, string sTitle, EbicsContact aContact)
      {
      var aMedium = aContact?.CreateSecurityMedium() as EbicsSecurityMediumFile;
      if (aMedium == null)
         { return false; }

      string[] asWerte = EbicsWizard.Dialog(aOwner, sTitle, "*Bisheriges Passwort", "*Neues Passwort", "*Neues Passwort (Wiederholung)");
      if (asWerte == null || asWerte[1] == "" || asWerte[1] != asWerte[2]
         || !aMedium.Select(aContact.SecurityMediumID) || !aMedium.Authenticate(asWerte[0]))
         { return false; }

      aMedium.Save(aContact.SecurityMediumID, asWerte[1]);
      return true;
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
   /// neben das Medium (bzw. ins Temp-Verzeichnis), öffnet sie zum Drucken und gibt den Pfad zurück; null ohne
   /// übernommenes Medium.</summary>
   public static string GenerateUserKeysIniLetter(EbicsContact aContact)
      {
      if (aContact == null)
         { throw new ArgumentNullException(nameof(aContact)); }

      EbicsPubKeyInfo aKey = aContact.UserSignaturePubKey;
      if (aKey == null)
         { return null; }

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
      try
         { System.Diagnostics.Process.Start(sPath); }
      catch (Exception)
         { }
      return sPath;
      }
   }

   }
