/*
 * Loads a bank's EBICS contact from the BankDaten table and prepares its security medium, then
 * stores accounts from an EBICS XML response in the Konten table. EbicsLeseKontakt builds the
 * contact in one of two ways: it parses a stored serialized buffer, or it assembles the contact
 * from single columns when that fails. On the way it also fills the passed clsBankDaten (name,
 * mode, medium, file, PIN). EbicsGetSecMedium takes such a contact and returns an opened,
 * authenticated security medium, or null. SaveKontenToDB, SetDateRange and IsUploadOrder are
 * independent helpers. Failures are logged, usually shown in a message box, and reported as null
 * or 0.
 */
using Mibelix.Banco;
using Mibelix.Banco.Db;
using Mibelix.Banco.NetClient;
using Mibelix.Banco.Procs;
using Galvira.EBICS;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Xml;

namespace Mibelix.Banco.NetClient
{
    //! @namespace NetClient::Ebics
    //! @brief Steuerung der EBICS-Bankkommunikation

    //! @class clsEbics::EbicsTools
    //! @brief Steuerung der EBICS-Bankkommunikation

    static class clsEbics
	{

        /// <summary>
        /// Static, so this one array is shared by every caller of the class for the lifetime of the
        /// process.
        /// </summary>
        public static EbicsOrderDetails[]   SignOrders { get; set; }

        /// <summary>
        /// Returns null in two cases: no BankDaten row matches Bank.BankID (no message is shown),
        /// or an exception escapes (it is logged and shown). Even when it returns a contact, Bank
        /// has been changed: Modus is set to EBICS, Medium and usually Datei depend on the security
        /// medium, PIN is copied, and BankName is filled if it was empty.
        /// </summary>
        public static EbicsContact EbicsLeseKontakt(clsBankDaten Bank)
		{
            try { 
                // Stays false unless the whole serialized-buffer path finishes. The
                // column-by-column fallback below runs exactly when this is false.
                bool            GVsRead = false;

                Log.ShowProgress("Zugangsdaten lesen");
                EbicsContact    contact = null;

                Log.Add("Lese Kontakt aus Datenbank");
          
                // Only RecordCount > 0 is checked. If there is no row, contact stays null and is
                // returned as-is.
                RecordSet rs = new RecordSet("SELECT * FROM BankDaten WHERE ID = " + Bank.BankID.ToString(),Global.DbConn);
                    if (rs.RecordCount>0)
                    { 
                        contact         = new EbicsContact();
                        // A name the caller already set is kept; the column value is used only
                        // when BankName is an empty string.
                        if (Bank.BankName == "") 
                            Bank.BankName = rs.GetValue("BankName");

                        Bank.Modus      = HbSecModus.EBICS;

                        try
                        {
                            // GVs holds the serialized contact. A null value, or one of 50
                            // characters or fewer, is not parsed, and the fallback path is used
                            // instead.
                            string gvs  = rs.GetValue("GVs");

                            if (gvs!=null && gvs.Length>50)
                            { 
                                Log.Add("  LoadContactFromGVs: GVs.Length = " + gvs.Length.ToString());

                                EbicsDataBuffer ResponseBuffer = new EbicsDataBuffer(gvs);
                                // The version passed to FromBuffer is the fixed H005, not the
                                // HBCIVersion column that the fallback path uses.
                                contact.FromBuffer(ResponseBuffer, EbicsVersion.H005);       // Parse = lies die Buffer-Daten in Ebics-Headers

                                Log.Add("  UserID       = " + contact.UserID);
                                Log.Add("  PartnerID    = " + contact.PartnerID);
                                Log.Add("  Version      = " + ((int)contact.Version).ToString());
                                Log.Add("  EBICS-Version= " + EbicsVersionConverter.GetVersionNumber(contact.Version));
                                Log.Add("  EBICS-Version= " + EbicsVersionConverter.ToString(contact.Version));
                                Log.Add("  AuthVersion  = " + contact.AuthenticationVersion.ToString());
                                Log.Add("  SignVersion  = " + contact.SignatureVersion.ToString());
                                Log.Add("  EncrVersion  = " + contact.EncryptionVersion.ToString());
                            
                                // The medium type read from the buffer decides how Bank.Medium is
                                // set. File goes through EbicsSetFileName, which also sets
                                // Bank.Datei. Any type not listed here leaves Bank.Medium
                                // unchanged.
                                if (contact.SecurityMediumType == EbicsSecurityMediumType.File)
                                {
                                    EbicsSetFileName(contact,rs,Bank);
                                }
                                else
                                if (contact.SecurityMediumType == EbicsSecurityMediumType.SmartCard)
                                {
                                    Log.Add("  Chipkarte    = " + contact.SecurityMediumID);
                                    Bank.Medium = clsBankDaten.eMedium.Chip;
                                }
                                else
                                if (contact.SecurityMediumType == EbicsSecurityMediumType.NoSecurity)
                                {
                                    Bank.Medium = clsBankDaten.eMedium.Intern;
                                }

                                // Set after parsing, so the Bankleitzahl and Kommunikationsadresse
                                // columns override any host ID and URL held in the buffer.
                                contact.HostID = rs.GetValue("Bankleitzahl");
                                contact.HostURL = rs.GetValue("Kommunikationsadresse");

                                Log.Add("  ContactName  = " + contact.ContactName);
                                Log.Add("  Auth-Version = " + contact.AuthenticationVersion.ToString());


                                // Only reached when nothing above threw. If parsing throws
                                // partway, the same contact object goes to the fallback, and any
                                // fields the buffer already set remain unless the fallback
                                // overwrites them.
                                GVsRead = true;
                            }
                        }
                        catch (Exception be)
                        {
                            Log.Add("  LoadContactFromGVs: " + be.ToString());
                        }

                        if (!GVsRead)
                        { 
                            Log.Add("  LoadContactFromDB einzeln");

                            contact.UserID      = rs.GetValue("Benutzerkennung");
                            contact.HostID      = rs.GetValue("Bankleitzahl");
                            contact.ContactName = rs.GetValue("BankName");

                            contact.PartnerID   = rs.GetValue("KundenID");
                            contact.HostURL     = rs.GetValue("Kommunikationsadresse");


                            // A value of 1 selects a key file. Every other value, including 0, is
                            // treated as a smart card.
                            if (rs.GetLong("Sicherheitsmedium")==1)
                            { 
                                contact.SecurityMediumType = EbicsSecurityMediumType.File;
                            }
                            else
                            { 
                                contact.SecurityMediumType = EbicsSecurityMediumType.SmartCard;
                            }

                            // The stored integer is cast directly to EbicsVersion. This version is
                            // also used below to load the bank keys.
                            contact.Version = (EbicsVersion)rs.GetLong("HBCIVersion");
                            Log.Add("  Version in DB= " + rs.GetLong("HBCIVersion").ToString());

                            Log.Add("  UserID       = " + contact.UserID);
                            Log.Add("  PartnerID    = " + contact.PartnerID);

                            // Port equal to 512 selects X002 authentication; any other value gives
                            // X001.
                            if (rs.GetLong("Port")==512)
                                contact.AuthenticationVersion = EbicsSecurityCode.X509_X002;
                            else
                                contact.AuthenticationVersion = EbicsSecurityCode.X509_X001;

                            // KeyLen equal to 131072 selects E002 encryption; any other value
                            // gives E001.
                            if (rs.GetLong("KeyLen") == 131072)
                                contact.EncryptionVersion = EbicsSecurityCode.X509_E002;
                            else
                                contact.EncryptionVersion = EbicsSecurityCode.X509_E001;

                            // BankLand 2 gives A005 and 4 gives A006. Anything else, for example 3
                            // or 0, falls through to A004.
                            if (rs.GetLong("BankLand") == 2)
                                contact.SignatureVersion = EbicsSecurityCode.X509_A005;
                            else
                            if (rs.GetLong("BankLand") == 4)
                                contact.SignatureVersion = EbicsSecurityCode.X509_A006;
                            else
                                contact.SignatureVersion = EbicsSecurityCode.X509_A004;

                            Log.Add("  Version      = " + ((int)contact.Version).ToString());
                            Log.Add("  EBICS-Version= " + EbicsVersionConverter.GetVersionNumber(contact.Version));
                            Log.Add("  EBICS-Version= " + EbicsVersionConverter.ToString(contact.Version));
                            Log.Add("  AuthVersion  = " + contact.AuthenticationVersion.ToString());
                            Log.Add("  SignVersion  = " + contact.SignatureVersion.ToString());
                            Log.Add("  EncrVersion  = " + contact.EncryptionVersion.ToString());

                            if (contact.SecurityMediumType== EbicsSecurityMediumType.File)
                            { 
                                EbicsSetFileName(contact, rs, Bank);
                            }
                            else
                            { 
                                // For a non-file medium, the SicherheitsDatei column is used as
                                // the card identifier, and the bank is marked as using a chip.
                                contact.SecurityMediumID = rs.GetValue("SicherheitsDatei");
                                Log.Add("  Chipkarte    = " + contact.SecurityMediumID);
                                Bank.Medium = clsBankDaten.eMedium.Chip;
                            }


                            Log.Add("  ContactName  = " + contact.ContactName);
                            Log.Add("  Auth-Version = " + contact.AuthenticationVersion.ToString());

                            string bk1 = rs.GetValue("BankKey1");
                            string bk2 = rs.GetValue("BankKey2");
                            // Both bank keys must be present. If either column is null or empty,
                            // neither key is assigned and the contact has no bank public keys.
                            if (!string.IsNullOrEmpty(bk1) && !string.IsNullOrEmpty(bk2))
                            {                           
                                // The key texts are turned into ASCII bytes and wrapped in
                                // streams, because EbicsPubKeyInfo.Load reads from a stream. Each
                                // is loaded for the contact's EBICS version.
                                byte[] sArray1 = System.Text.Encoding.ASCII.GetBytes(bk1);
                                byte[] sArray2 = System.Text.Encoding.ASCII.GetBytes(bk2);
                                MemoryStream keyStream1 = new MemoryStream(sArray1);
                                MemoryStream keyStream2 = new MemoryStream(sArray2);

                                EbicsPubKeyInfo key1 = new EbicsPubKeyInfo();
                                EbicsPubKeyInfo key2 = new EbicsPubKeyInfo();

                                keyStream1.Seek(0, SeekOrigin.Begin);
                                keyStream2.Seek(0, SeekOrigin.Begin);

                                key1.Load(keyStream1, contact.Version);
                                key2.Load(keyStream2, contact.Version);

                                // BankKey1 becomes the bank's authentication key and BankKey2 its
                                // encryption key; the order of the columns matters.
                                contact.BankAuthenticationPubKey    = key1;
                                contact.BankEncryptionPubKey        = key2;
                            }
                            else
                            {
                                Log.Add("  keine Bankschlüssel");
                            }
                        }

                        // Runs on both paths, so Bank.PIN always reflects the PIN column once a
                        // row was found.
                        string pin = rs.GetValue("PIN");
                        Bank.PIN = pin;
                    }

                return contact; 
            }
            catch(Exception e)
            {
                // Bank may already be partly updated when this catch runs. The caller receives
                // null.
                Log.Add("  FEHLER: " + e.ToString());
                System.Windows.Forms.MessageBox.Show("Fehler bei EbicsLeseKontakt:\n" + e.ToString());
                return null;
            }
		}



        //---------------------------------------------------------------------------------------------------------------

        private static void EbicsSetFileName(EbicsContact contact, RecordSet rs, clsBankDaten Bank)
        { 
            // Resolves the key file path and detects the file format. Its results go into
            // contact.SecurityMediumID, possibly contact.SecurityMediumClassName, Bank.Medium and
            // Bank.Datei. Exceptions are shown in a message box and are neither logged nor
            // rethrown.
            try
            { 
                String path        = rs.GetValue("Sicherheitsdatei");
                Log.Add("  Datei in DB = " + path);

  
                // A path stored in the column wins. When the column is empty or whitespace, the ID
                // already on the contact (for example one parsed from the GVs buffer) is kept.
                if (String.IsNullOrWhiteSpace(path))
                {
                    Log.Add("Pfad leer - verwende Pfad aus contact: " + contact.SecurityMediumID);
                }
                else
                { 
                    contact.SecurityMediumID = path;
                }
                    // A relative path is resolved by prefixing Global.PathBanCoRoot and
                    // normalizing with GetFullPath. For example, a root of "C:\BanCo\" and an ID
                    // of "keys\a.key" give "C:\BanCo\keys\a.key".
                    if (Global.IsRelativePath(contact.SecurityMediumID))
                    {
                        Log.Add("Pfad relativ zu " + Global.PathBanCoRoot);
                        contact.SecurityMediumID = System.IO.Path.GetFullPath(Global.PathBanCoRoot + contact.SecurityMediumID);
                    }
 
                Log.Add("  Datei       = " + contact.SecurityMediumID);

                // Probes the format: the plain file medium is tried first. If its Select fails,
                // the SMB medium is tried. Only a successful SMB probe stores its class name on
                // the contact; the older format leaves SecurityMediumClassName as it was.
                IEbicsSecurityMedium secMedium = new EbicsSecurityMediumFile();

                if (secMedium.Select(contact.SecurityMediumID))
                {
                    Log.Add("  Altes Format (.ses)");
                }
                else
                {
                    secMedium = new EbicsSecurityMediumFileSMB();
 
                    if (secMedium.Select(contact.SecurityMediumID))
                    {
                        Log.Add("  SMB-Format (.key)");
                        contact.SecurityMediumClassName = secMedium.GetType().FullName;
                    }
                    else
                    { 
                        Log.Add("  Unbekanntes Datei-Format!");
                    }
                }
                // The probe only detects the format. Authentication happens later in
                // EbicsGetSecMedium through a fresh medium.
                secMedium.Release();

                // Set whether or not a format was recognized. An unknown format is only visible in
                // the log.
                Bank.Medium = clsBankDaten.eMedium.Disk;
                Bank.Datei = contact.SecurityMediumID;
            }
            catch(Exception e)
            { 
                MessageBox.Show(e.ToString(), "EbicsSetFileName");
            }
        }

        //---------------------------------------------------------------------------------------------------------------

        public static IEbicsSecurityMedium EbicsGetSecMedium(EbicsContact contact, clsBankDaten Bank)
        {
            // On success, returns a selected and authenticated medium that the caller must
            // release. Each failure path returns null after logging and, in most cases, showing a
            // message.
            Log.ShowProgress("Sicherheitsmedium lesen");
            // prüfen ob die Datei existiert
            if (contact.SecurityMediumType == EbicsSecurityMediumType.File)
            { 
                // The existence check applies only to key files. Smart cards skip straight to
                // creating the medium.
                if (!System.IO.File.Exists(contact.SecurityMediumID))
                { 
                    Log.Add("  Datei nicht gefunden: "+ contact.SecurityMediumID);
                    MessageBox.Show("Sicherheitsdatei nicht gefunden:\r\n" + contact.SecurityMediumID, "MIBELIX-BanCo EBICS");
                    return null;
                }
                else
                {
                    Log.Add("  Datei existiert");
                }
            }

            Log.Add("  CreateSecurityMedium");
            // The concrete medium implementation is chosen by the contact itself, based on its
            // medium type and settings.
            IEbicsSecurityMedium smed = contact.CreateSecurityMedium();

            // GetErrorText turns the medium's LastError into readable text. That text goes to the
            // log only; the user sees just the medium ID.
            if (!smed.Select(contact.SecurityMediumID))
            {
                string errText = EbicsSecurityMediumError.GetErrorText(
                    contact.SecurityMediumType,
                    contact.SecurityMediumID,
                    smed.LastError);

                Log.Add("Fehler beim Lesen des Sicherheitsmediums: " + errText);
                MessageBox.Show("Fehler beim Lesen des Sicherheitsmediums:\r\n" + contact.SecurityMediumID,
                    "MIBELIX-BanCo EBICS");
                smed.Release();
                return null;
            }

            // isClass2 = Sichere PIN-Eingabe durchführen
            Log.Add("  SecurityMediumType = " + smed.SecurityMediumType.ToString());
            IEbicsSecurityMediumClass2 smed2 = null;
            // Only smart cards are tested for class 2 support. For key files, smed2 stays null, so
            // they always take the PIN branch below.
            if (smed.SecurityMediumType==EbicsSecurityMediumType.SmartCard)
            { 
                Log.Add("  SmartCard: prüfen ob Class2");
                smed2 = smed as IEbicsSecurityMediumClass2;
            }

            if (smed2 != null && smed2.IsClass2)
            {
                Log.Add("  SmartCard: Class2");
                // For a class 2 card reader, the PIN is entered on the reader itself, so no PIN
                // from Bank is used in this branch.
                if (smed2.AuthenticateSecure())
                {
                    Log.Add("AuthenticateSecure erfolgreich");
                }
                else
                {
                    string errText = EbicsSecurityMediumError.GetErrorText(
                        contact.SecurityMediumType,
                        contact.SecurityMediumID,
                        smed.LastError);

                    Log.Add("Authentifizierung fehlerhaft / abgebrochen: " + errText);
                    MessageBox.Show("Sichere PIN-Eingabe abgebrochen", "EBICS", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    smed.Release();
                    return null;
                }
            }
            else
            {
                Log.Add("GetPIN");
                // Global.GetPIN works on Bank, and its result is then read from Bank.PIN. A false
                // return is treated as cancellation.
                if (!Global.GetPIN(Bank))
                {
                    Log.Add("  PIN-Eingabe abgebrochen");
                    return null;
                }

                Log.Add("  Authenticate PIN");
                // A wrong PIN releases the medium and returns null. The user sees only a generic
                // "PIN falsch" message.
                if (!smed.Authenticate(Bank.PIN))
                {
                    string errText = EbicsSecurityMediumError.GetErrorText(
                        contact.SecurityMediumType,
                        contact.SecurityMediumID,
                        smed.LastError);

                   Log.Add("PIN-Fehler: " + errText);
                    MessageBox.Show("PIN falsch", "EBICS", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    smed.Release();
                    return null;
                }
            }

            return smed;
        }



        //---------------------------------------------------------------------------------------------------------------

        public static int SaveKontenToDB(XmlDocument myXML, int BankID, EbicsContact contact)
        {
            // Returns the number of AccountInfo elements processed, whether each was new or
            // existing. Returns 0 both when there are none and when any exception occurs; the
            // exception is only logged.
            try
            {
                Log.ShowProgress("Konten in Datenbank schreiben (ohne AccountID)");
                Log.Add("SaveKontenToDB BankID=" + BankID.ToString());
                int                 KontoCount  = 0;
                // The full Konten table is loaded once. The same recordset is searched for each
                // account and then written to, so the row that clsDb.SucheKontoMitWaehrung leaves
                // current is the one that gets updated.
                string              SQL         = "SELECT * FROM Konten ORDER BY[Nr]";
                RecordSet           rs          = new RecordSet(SQL, Global.DbConn);
                // The next ID and Nr are fetched once and then incremented locally. New accounts
                // in one response therefore get consecutive values: if GetNextID returns 7, two
                // new accounts get 7 and 8.
                int                 CountID     = clsDb.GetNextID("ID", "Konten",Global.DbConn);
                int                 CountNr     = clsDb.GetNextID("Nr", "Konten", Global.DbConn);
                string              RootName        =  myXML.DocumentElement.Name;
                string              sNamespaceURI   =  myXML.NamespaceURI;

                Log.Add("  NamespaceURI = " + sNamespaceURI);
                Log.Add("  DocumentNamespaceURI  = " + myXML.DocumentElement.NamespaceURI);
                Log.Add("  DocumentElement.Name  = " + RootName);
                Log.Add("  DocumentElement.First = " + myXML.DocumentElement.FirstChild.Name);

                // Replaces the document's namespace with the namespace for the contact's EBICS
                // version. All namespace-qualified lookups below use this value; the values logged
                // above are only diagnostics.
                sNamespaceURI = EbicsVersionConverter.GetEbicsNamespace(contact.Version);

                Log.Add("  EBICSNamespace = " + sNamespaceURI);

                // A prefixed root such as "h005:HTDResponseOrderData" keeps its first five
                // characters, "h005:". That prefix is used to look up "h005:UserInfo" by qualified
                // name. Any other root gives an empty prefix, so the lookup is for plain
                // "UserInfo".
                if (RootName.Substring(0,3)=="h00")
                {
                    RootName = RootName.Substring(0,5);
                }
                else
                RootName = "";

                Log.Add("  sH = " + RootName);

                string              AccountName     = "";
                // The Name child of the first AddressInfo becomes the default holder name for
                // every account.
                XmlNode             xnAddressInfo   = myXML.GetElementsByTagName("AddressInfo",   sNamespaceURI).Item(0);
                if (xnAddressInfo!=null)
                    Log.Add("  AddressInfo gefunden");


                foreach (XmlNode child in xnAddressInfo.ChildNodes)
                {
                    if (child.LocalName == "Name")
                    {
                        AccountName = child.InnerText.ToString();
                        Log.Add("  Konto-Inhaber = " + AccountName);
                        break;
                    }
                }

                XmlNode xnPartnerInfo = myXML.GetElementsByTagName("PartnerInfo", sNamespaceURI).Item(0);
                if (xnPartnerInfo == null)
                    Log.Add("Keine Partner-Informationen gefunden");

 
                // Unlike the other lookups, UserInfo is found by its qualified tag name rather
                // than by namespace, which is why the prefix computed above is needed.
                XmlNodeList xnUserInfo = myXML.GetElementsByTagName(RootName+"UserInfo");
                if (xnUserInfo==null)
                    Log.Add("Keine User-Informationen gefunden");
                else
                if (xnUserInfo.Count==0)
                    Log.Add("User-Infos leer");


                // Each AccountInfo element is one account. AccountName lives outside this loop, so
                // an account without its own AccountHolder gets the most recent name set before
                // it.
                foreach (XmlNode accountInfo in myXML.GetElementsByTagName("AccountInfo", sNamespaceURI))
                {
                    string              sAccountNumber  = "";
                    string              sBankCode       = "";
                    string              sIban           = "";
                    string              sBic            = "";
                    string              sAccountID      = "";
                    // Defaults to EUR when the element has no Currency attribute.
                    string              ktoCurrency     = "EUR";

                    foreach (XmlAttribute attr in accountInfo.Attributes)
                    { 
                        if (attr.Name == "ID")
                        {
                            sAccountID = attr.InnerText;
                            Log.Add("AccountID : " + sAccountID);
                        }
                        if (attr.Name == "Currency")
                        {
                            ktoCurrency = attr.InnerText;
                            Log.Add("KtoWährung: " + ktoCurrency);
                        }
                    }

                    Log.Add(" Unterknoten: " + accountInfo.ChildNodes.Count.ToString());

                    foreach (XmlNode cnt in accountInfo)
                    {
                        Log.Add("  " + cnt.LocalName + "  " + cnt.InnerText);
                        switch (cnt.LocalName)
                        {
                            case "AccountNumber":
                                // An international="true" attribute marks an IBAN, and any other
                                // value marks a national account number. Without that attribute,
                                // the element is ignored.
                                foreach (XmlAttribute attr in cnt.Attributes)
                                {
                                    if (attr.Name == "international")
                                    {
                                        if (attr.Value == "true")
                                        {
                                            sIban = cnt.InnerText;
                                        }
                                        else
                                        { 
                                            sAccountNumber = cnt.InnerText;
                                            Log.AddEbics("", "Konto: " + cnt.InnerText);
                                        }
                                    }
                                }
                                break;
                            case "BankCode":
                                // Same rule as for account numbers: international="true" means a
                                // BIC, and any other value means a national bank code.
                                foreach (XmlAttribute attr in cnt.Attributes)
                                {
                                    if (attr.Name == "international")
                                    {
                                        if (attr.Value == "true")
                                        {
                                            sBic = cnt.InnerText;
                                        }
                                        else
                                        {
                                            sBankCode = cnt.InnerText;
                                        }
                                    }
                                }
                                break;
                            case "AccountHolder":
                                // Only a non-empty holder replaces the current name.
                                if (cnt.InnerText.Length > 0)
                                    AccountName = cnt.InnerText;
                                break;
                            case "NationalAccountNumber":
                                // Dots are removed before storing, so "12.345.678" becomes
                                // "12345678". The log still shows the original text.
                                sAccountNumber = cnt.InnerText.Replace(".","");
                                Log.AddEbics("", "Konto: " + cnt.InnerText);
                                break;
                            case "NationalBankCode":
                                sBankCode = cnt.InnerText;
                                break;
                        }
                    }
                    // Accounts with only international identifiers are matched and stored using
                    // the BIC as the bank code and the IBAN as the account number.
                    if (string.IsNullOrEmpty(sBankCode) && !string.IsNullOrEmpty(sBic))
                    { 
                        sBankCode = sBic;
                        Log.Add("  BLZ = BIC = " + sBankCode);
                    }
                    if (string.IsNullOrEmpty(sAccountNumber) && !string.IsNullOrEmpty(sIban))
                    {
                        sAccountNumber = sIban;
                        Log.Add("  Konto = IBAN = " + sAccountNumber);
                    }


                    // The lookup uses account number, bank code and currency. The same account
                    // number in another currency is therefore treated as a separate row.
                    Log.Add("  Suche Konto " + sAccountNumber + " / " + sBankCode + " / " + sAccountID);
                    
                    // Konto in Datenbank suchen
                    if (clsDb.SucheKontoMitWaehrung(rs, sAccountNumber, sBankCode, ktoCurrency))
                    { 
                        Log.Add("Konto in Datenbank gefunden");
                        // An existing row keeps its ID, Nr and identifiers; only BankID and the
                        // shared fields below are rewritten.
                        rs.SetLong("BankID", BankID);
                        Log.ShowProgress("Vorhandenes Konto: " + sAccountNumber + " / " + sBankCode);
                    }
                    else
                    { 
                        Log.Add("Neues Konto");
                        Log.ShowProgress("Neues Konto: " + sAccountNumber + " / " + sBankCode);

                        Log.Add("  KontoNummer=" + sAccountNumber + " / BLZ=" + sBankCode);
                        

                        rs.AddNew();
                        // KundenID receives the AccountInfo ID attribute. It is empty if the
                        // attribute is missing.
                        rs.SetValue("KundenID", sAccountID); 


                        rs.SetLong("ID", CountID);
                        rs.SetLong("Nr", CountNr);
                        CountID++;
                        CountNr++;
                        rs.SetLong("BankID", BankID);
                        rs.SetValue("IBAN", sIban);
                        rs.SetValue("BIC", sBic);
                        rs.SetValue("BLZ_Konto", sBankCode);
                        rs.SetValue("Kontonummer", sAccountNumber);
                        rs.SetLong("Flags", 0);
                        rs.SetLong("UmsZeitraum", 0);
                        rs.SetValue("Kontoname", "");
                        rs.SetValue("KontoWährung", ktoCurrency);
                   }
                    // Name ändert sich eventuell bei übertragung der Orders,
                    // deswegen immer überschreiben

                    rs.SetValue("Name", AccountName);


                    rs.SetBool("OnlineKonto", true);
                    rs.SetValue("UnterKonto", "UnterKto");


                    // Built from every Permission under UserInfo, so each account in the response
                    // gets the same string. Spaces become '+' and each permission ends with '+'.
                    // For example, permissions "CCT AZV" and "STA" give "CCT+AZV+STA+". If there
                    // is no UserInfo, the result is empty.
                    String OrderTypes = "";

                    foreach (XmlNode subInfo in xnUserInfo)
                    {
                        foreach (XmlNode permission in subInfo.ChildNodes)
                        {
                            if (permission.LocalName == "Permission")
                            {
                                String type = "";
                                String amount = "";
                                String resource = "";

                                foreach (XmlNode limit in permission.ChildNodes)
                                 {
                                     if (limit.LocalName == "OrderTypes")
                                     {
                                         type = limit.InnerText.Replace(" ", "+");
                                     }
                                     if (limit.LocalName == "MaxAmount")
                                     {
                                         amount = limit.InnerText.ToString();
                                     }
                                }
                                if (sAccountID == resource || resource.Length == 0)
                                {
                                    if (type.Length != 0)
                                    {
                                        OrderTypes = OrderTypes + type + "+";
                                    }
                                }
                            }
                        }
                    }
                    Log.Add("  EbicsOrders=" + OrderTypes);

                    // These flags are written to new and existing rows alike.
                    rs.SetLong("KontoTyp", 1);
                    rs.SetLong("Abruf", 1);
                    // Written again here so that existing rows also get the currency from the
                    // response, not only newly added ones.
                    rs.SetValue("KontoWährung", ktoCurrency);
                    rs.SetValue("Kontoproduktbezeichnung", "");
                    rs.SetValue("EbicsOrders", OrderTypes);

                    rs.SetBool("NurErlaubteGVs", false);
                   
                    KontoCount++;
                }

                // Called once, after all accounts have been processed. An exception inside the
                // loop skips it and returns 0.
                rs.Update();

                Log.Add("  SavedKontenToDB : " + KontoCount.ToString());

                return KontoCount;
            }
            catch (Exception ex)
            {
                Log.Add("SaveKontoToDB: Fehler : " + ex.ToString());
                return 0;
            }
        }

       
        /// <summary>
        /// Erzeugt Zeitraum von-bis im im EBICS-Format
        /// </summary>
        /// <param name="Von">Datum JJJJMMTT</param>
        /// <param name="Bis">Datum JJJJMMTT</param>
        /// <returns>Zeitraum im  EBICS-Format</returns>
        public static EbicsDateRange SetDateRange(string Von, string Bis, out bool SaveSaldo)
        {
            // Assigned before the try because an out parameter must be set on every path,
            // including the catch that returns null.
            SaveSaldo = false;
            try
            {
                Log.Add("  SetDateRange: Start");

                DateTime tsStart;
                DateTime tsEnd;

                // Startdatum setzen
                if (Von.Length == 0)
                {
                    // With no start date, the range begins three years before today.
                    tsStart = DateTime.Today.AddYears(-3);
                }
                else
                {
                    // Expects yyyyMMdd: characters 0–3 are the year, 4–5 the month and 6–7 the
                    // day. A shorter string, non-digits or an invalid date throws, and the catch
                    // shows a message and returns null.
                    int  vJahr  = int.Parse(Von.Substring(0,4));
                    int  vMonat = int.Parse(Von.Substring(4,2));
                    int  vTag   = int.Parse(Von.Substring(6,2));
                    tsStart = new DateTime(vJahr,vMonat,vTag);
                    
                }

                // Endedatum setzen
                if (Bis.Length == 0)
                {
                    // With no end date, the range ends today, and SaveSaldo is set so the caller
                    // knows the range reaches the current day.
                    tsEnd = System.DateTime.Today;
                    SaveSaldo = true;
                }
                else
                {
                    int bJahr   = int.Parse(Bis.Substring(0,4));
                    int bMonat  = int.Parse(Bis.Substring(4,2));
                    int bTag    = int.Parse(Bis.Substring(6,2));
                    tsEnd       = new DateTime(bJahr,bMonat,bTag);
                    // An explicit end date equal to today also sets SaveSaldo. Any other end date
                    // leaves it false.
                    if (tsEnd == System.DateTime.Today)
                    {
                        SaveSaldo = true;
                    }
                }
        
                EbicsDateRange range = new EbicsDateRange( tsStart, tsEnd);
                Log.Add("  SetDateRange: EndDatum  = " + range.DateRangeEnd.ToString());
                Log.Add("  SetDateRange: SaveSaldo = " + SaveSaldo.ToString());
                return range;
            }
            catch(Exception ex)
            {
                Log.Add("FEHLER: " + ex.ToString());
                MessageBox.Show("Fehler:\n" + ex.ToString(), "SetDateRange");
                // SaveSaldo keeps whatever value was set before the exception occurred.
                return null;
            }
        }
        //-----------------------------------------------------------------------------------------------

        public static bool IsUploadOrder(string orderType)
        {
            // Matches exactly and is case-sensitive: only these five codes count as uploads. Any
            // other string, including null, falls to default and returns false.
            switch (orderType)
            { 
                case "CCT":
                case "AZV":
                case "CDB":
                case "CDD":
                case "CD1":                    
                    return true;
                default:
                    return false;
            }
        }
    }
}
