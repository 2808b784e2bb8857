/*
 * Holds the shared state of one HBCI setup run in static fields and performs its bank and database
 * steps. The MibelixHbciEinr entry points fill Db, Owner, the mode flags and the Old* values
 * before the wizard opens. HoleBPD fetches the bank parameters, and GetParameter turns them into
 * field captions and per-procedure flags. zeigeComboBoxSicherheit turns those flags into the
 * choices of the security combo. HbciFirstInit then stores the access in BankDaten and runs the
 * first initialisation. Afterwards, depending on the mode, it moves accounts to the new access,
 * attaches the access to an account, or appends it to an account's media list.
 */
using System;

using Mibelix.Banco.Db;
using Mibelix.Banco.Send;
using Mibelix.Banco.Procs;
using System.Windows;
using Mibelix.Banco.Option;
using System.Windows.Controls;
using Mibelix.Banco.Controls;
using Mibelix.Banco.Crypt;

namespace Mibelix.Banco.Hbci.Einr
{
    static class Global
    {

        /// <summary>
        /// Chosen setup path. NeueDatei is the only value for which HbciFirstInit requests key
        /// initialisation. NeueDatei, or a profile change, makes a key-file combo offer a choice
        /// list instead of one fixed key-length entry.
        /// </summary>
        public enum einrTyp { PinTan, Chipkarte, NeueDatei, AlteDatei };

        /// <summary>
        /// Set by MibelixHbciEinr.pInitGlobalVars before each wizard run and set back to null
        /// afterwards; the database methods here depend on it, so they only work while a run is
        /// active.
        /// </summary>
        public static Connection Db = null;
        public static MibelixSend Send = new MibelixSend();
        public static Window Owner = null;

        public static einrTyp Verfahren;

        public static string PathAllUser = "";
        public static string PathFixData = "";
        public static bool Result;
        public static bool ReaderHasPinPad = true;
        public static bool ChangeKeys;

        /// <summary>
        /// ID of the BankDaten row for the access being set up; BankDatenInTabelle sets it to the
        /// reused or newly added row, and MibelixHbciEinr.MediumAdd hands it back to its caller.
        /// </summary>
        public static int BankID;
        public static string BLZ;
        public static int HbciVersion;
        public static HbSecModus Modus;
        public static HbMedium Medium;
        public static int KeyLen;
        public static int Port;

        /// <summary>
        /// Profile-change mode: HoleBPD then sends an access record with default values instead of
        /// the fields below, and the key-file combo is always built as a choice list.
        /// </summary>
        public static bool Profil = false;
        public static bool ProfilAuto = false;
        public static string ProfilText;
        public static string ProfilCardNr;
        /// <summary>
        /// Procedures the bank supports, set by GetParameter and read when the security combo is
        /// built; RDH1/2/10 and RAH10 are used for key files, RDH5/7/9 and RAH7/9 for chip cards.
        /// </summary>
        public static bool bRDH1 = false;
        public static bool bRDH2 = false;
        public static bool bRDH5 = false;
        public static bool bRDH7 = false;
        public static bool bRDH9 = false;
        public static bool bRDH10 = false;
        public static bool bRAH7 = false;
        public static bool bRAH9 = false;
        public static bool bRAH10 = false;

        /// <summary>
        /// Set by the MibelixHbciEinr entry points. ChangeMedium moves a whole access to a new
        /// medium, and AddMedium adds a medium to one account. The Old* fields keep the previous
        /// access, account, mode and medium.
        /// </summary>
        public static bool ChangeMedium = false;
        public static bool AddMedium = false;
        public static int OldBankID;
        public static int OldKontoID;
        public static HbSecModus OldModus;
        public static HbMedium OldMedium;

        public static string BankName;
        /// <summary>
        /// Captions for the user ID and customer ID fields; GetParameter resets them to German
        /// defaults and may replace them from the bank's PIN/TAN parameters.
        /// </summary>
        public static string LabelBenKennung ="";
        public static string LabelKundenId = "";
        public static string Benutzer;
        public static string KundenId;
        public static string URL;
        public static string CardNr;
        public static string MediaFileName;

        /// <summary>
        /// When true, BankDatenInTabelle overwrites a matching row without asking; it starts as
        /// false.
        /// </summary>
        private static bool mbRetry = false;

        public static bool HoleBPD()
        {
 
           // The current directory of the whole process is switched to the binary data folder
           // before the send call.
           string path = BralaLia.GetSetting(BralaLia.mibelixSettings.DIR_BINDATA);
            System.IO.Directory.SetCurrentDirectory(path);

            bool ret = false;
            MibelixSend send = new MibelixSend();

            MibelixZugang zugang = new MibelixZugang();
            // In profile mode the access record is passed with its default values; otherwise it
            // carries the data entered for this run.
            if (!Profil)
            {
                zugang.BLZ = BLZ;
                zugang.BankName = BankName;
                zugang.HbciVersion = HbciVersion;
                zugang.URL = URL;
                zugang.Modus = Modus;
                zugang.Port = Port;
                zugang.Medium = Medium;
            }

            ret = send.HoleBPD(zugang, Owner);

            // The stored parameters are read again only after a successful fetch, so captions and
            // procedure flags reflect what was just received.
            if (ret) GetParameter();

            return ret;
        }

        public static bool GetParameter()
        {
            bool ret = false;
            MibelixBPD bpd = new MibelixBPD();
            // Only these four flags are cleared here; the chip card flags keep their values from
            // an earlier call unless the chip card branch below overwrites them.
            Global.bRDH1 = false;
            Global.bRDH2 = false;
            Global.bRDH10 = false;
            Global.bRAH10 = false;
            Global.LabelBenKennung = "Benutzerkennung:";
            Global.LabelKundenId = "Kunden-ID:";

            string sPath = BralaLia.GetSetting(BralaLia.mibelixSettings.DIR_USER);


            // A failed load keeps the default captions and returns false, but the procedure flags
            // below are still derived from the parameter object.
            if (bpd.Load(BLZ, HbciVersion,sPath,false,false))
            {
                ret = true;

                // Bezeichnungen auslesen
                if (Global.Modus == HbSecModus.HBCI_PINTAN)
                {
                    // The codes USERID and CUSTID are mapped to German captions, any other text is
                    // used as given, and an empty value keeps the default caption.
                    string s = bpd.GetValue("HIPINS", Elements.HHD, SubElements.bezeichnung_teilnehmer_id);

                    if (s == "USERID") s = "Anmeldename:";
                    if (s != "") Global.LabelBenKennung = s;

                    s = bpd.GetValue("HIPINS", Elements.HHD, SubElements.bezeichnung_benutzer_id);
                    if (s == "CUSTID") s = "Kunden-ID:";
                    if (s != "") Global.LabelKundenId = s;
                }
            }


            // Sicherheitsverfahren prüfen
            if (Medium == HbMedium.HMEDIUM_DIR && HbciVersion == 300
                && Modus != HbSecModus.HBCI_PINTAN)
            {
                // nur HBCI 3.0 wählen
                MibelixSicherheitsverfahren hs = bpd.SicherheitsVerfahren;

                // Key-file procedures are evaluated only for HBCI version 300; for other versions
                // the four flags stay false and the combo ends up hidden. When the parameters list
                // no procedures, all four are enabled. The combo then shows RAH-10, RDH-10 and
                // RDH-2, and RDH-1 is left out because more than one entry exists.
                if (hs.VerfahrenString == "")
                {
                    Global.bRDH1 = true;
                    Global.bRDH2 = true;
                    Global.bRDH10 = true;
                    Global.bRAH10 = true;
                }
                else
                {
                    Global.bRDH1 = hs.IsSupported(HbSecModus.HBCI_RDH1);
                    Global.bRDH2 = hs.IsSupported(HbSecModus.HBCI_RDH2);
                    Global.bRDH10 = hs.IsSupported(HbSecModus.HBCI_RDH10);
                    Global.bRAH10 = hs.IsSupported(HbSecModus.HBCI_RAH10);
                }
            }
            else if (Medium == HbMedium.HMEDIUM_CHIPCARD && Modus != HbSecModus.HBCI_PINTAN)
            {
                // alle HBCI-Versionen wählen
                MibelixSicherheitsverfahren hs = bpd.SicherheitsVerfahren;

                // For chip cards every HBCI version counts. When no procedures are listed, RDH-1,
                // RDH-7, RDH-9, RAH-7 and RAH-9 are enabled, while RDH-5 is enabled only when it
                // is listed explicitly.
                if (hs.VerfahrenString == "")
                {
                    Global.bRDH1 = true;
                    Global.bRDH7 = true;
                    Global.bRDH9 = true;
                    Global.bRAH7 = true;
                    Global.bRAH9 = true;
                }
                else
                {
                    Global.bRDH1 = hs.IsSupported(HbSecModus.HBCI_RDH1);
                    Global.bRDH5 = hs.IsSupported(HbSecModus.HBCI_RDH5);
                    Global.bRDH7 = hs.IsSupported(HbSecModus.HBCI_RDH7);
                    Global.bRDH9 = hs.IsSupported(HbSecModus.HBCI_RDH9);
                    Global.bRAH7 = hs.IsSupported(HbSecModus.HBCI_RAH7);
                    Global.bRAH9 = hs.IsSupported(HbSecModus.HBCI_RAH9);
                }
            }

            bpd = null;

            return ret;
        }

        /// <summary>
        /// Key file or SECCOS: a new file or profile change gets the choice list. An existing file
        /// with a known key length gets one fixed, disabled entry. With KeyLen 0 the combo is left
        /// untouched. Chip card: the chip card list. Other media leave the combo as it is.
        /// </summary>
        public static void zeigeComboBoxSicherheit(MibelixComboBox cboSicherheit)
        {
            if (Medium == HbMedium.HMEDIUM_DIR || Medium == HbMedium.HMEDIUM_SECCOS)
            {
                if (Verfahren == einrTyp.NeueDatei || Profil)
                {
                    zeigeSicherheitDatei(cboSicherheit);

                    SetComboSicherheit(cboSicherheit);
                }
                else
                {
                    if (KeyLen > 0)
                    {
                        cboSicherheit.Items.Clear();

                        // KeyLen 2048 with Modus RDH-10 gives "2048 Bit (RDH-10)", while other
                        // modes get no suffix. The entry is a plain string, so SetComboSicherheit
                        // would not match it.
                        string s = KeyLen.ToString() + " Bit";

                        if (Modus == HbSecModus.HBCI_RDH1) s = s + " (RDH-1)";
                        else if (Modus == HbSecModus.HBCI_RDH2) s = s + " (RDH-2)";
                        else if (Modus == HbSecModus.HBCI_RDH10) s = s + " (RDH-10)";
                        else if (Modus == HbSecModus.HBCI_RAH10) s = s + " (RAH-10)";
                        cboSicherheit.Items.Add(s);
                        cboSicherheit.SelectedIndex = 0;
                        cboSicherheit.IsEnabled = false;
                        cboSicherheit.Visibility = Visibility.Visible;
                    }
                }
            }
            else if (Medium == HbMedium.HMEDIUM_CHIPCARD)
            {
                zeigeSicherheitChipkarte(cboSicherheit);

                SetComboSicherheit(cboSicherheit);
            }
        }

        /// <summary>
        /// Offers key-file procedures strongest first: RAH-10, RDH-10, RDH-2. RDH-1 is added only
        /// when it is supported and RDH-2 is the sole entry so far. If none of RDH-2, RDH-10 or
        /// RAH-10 is supported, the list stays empty and the combo is hidden.
        /// </summary>
        private static void zeigeSicherheitDatei(MibelixComboBox cboSicherheit)
        {
            cboSicherheit.Items.Clear();
            if (bRDH2 | bRDH10 | bRAH10)
            {
                if (bRAH10)
                {
                    SicherheitsModus sm = new SicherheitsModus(HbSecModus.HBCI_RAH10, "bis 4096 Bit (RAH-10)");
                    cboSicherheit.Items.Add(sm);
                }
                if (bRDH10)
                {
                    SicherheitsModus sm = new SicherheitsModus(HbSecModus.HBCI_RDH10, "bis 4096 Bit (RDH-10)");
                    cboSicherheit.Items.Add(sm);
                }
                if (bRDH2)
                {
                    SicherheitsModus sm = new SicherheitsModus(HbSecModus.HBCI_RDH2, "bis 2048 Bit (RDH-2)");
                    cboSicherheit.Items.Add(sm);
                }
                if (bRDH1 && bRDH2 && cboSicherheit.Items.Count == 1)
                {
                    SicherheitsModus sm = new SicherheitsModus(HbSecModus.HBCI_RDH1, "RDH-1");
                    cboSicherheit.Items.Add(sm);
                }

            }
        }
 
        /// <summary>
        /// Builds the chip card list in the order RDH-5, RDH-7, RDH-9, RAH-7, RAH-9. When the
        /// current mode is RDH-1 and the bank supports it, the list stays empty, so the combo is
        /// hidden and Modus is left unchanged.
        /// </summary>
        private static void zeigeSicherheitChipkarte(MibelixComboBox cboSicherheit)
        {
            cboSicherheit.Items.Clear();
            if (Modus == HbSecModus.HBCI_RDH1 && bRDH1)
            {
            }
            else if (bRDH5 || bRDH7 || bRDH9 || bRAH7 || bRAH9)
            {
                if (bRDH5)
                {
                    SicherheitsModus sm = new SicherheitsModus(HbSecModus.HBCI_RDH5, "RDH-5");
                    cboSicherheit.Items.Add(sm);
                }
                if (bRDH7)
                {
                    SicherheitsModus sm = new SicherheitsModus(HbSecModus.HBCI_RDH7, "RDH-7");
                    cboSicherheit.Items.Add(sm);
                }
                if (bRDH9)
                {
                    SicherheitsModus sm = new SicherheitsModus(HbSecModus.HBCI_RDH9, "RDH-9");
                    cboSicherheit.Items.Add(sm);
                }
                if (bRAH7)
                {
                    SicherheitsModus sm = new SicherheitsModus(HbSecModus.HBCI_RAH7, "RAH-7");
                    cboSicherheit.Items.Add(sm);
                }
                if (bRAH9)
                {
                    SicherheitsModus sm = new SicherheitsModus(HbSecModus.HBCI_RAH9, "RAH-9");
                    cboSicherheit.Items.Add(sm);
                }
                SetComboSicherheit(cboSicherheit);

            }

        }

        /// <summary>
        /// Selects the entry whose SicherheitsModus equals Modus and falls back to the first entry
        /// when nothing is selected. Items that are not SicherheitsModus objects are skipped. The
        /// combo is enabled only with more than one choice and hidden when empty.
        /// </summary>
        private static void SetComboSicherheit(MibelixComboBox cboSicherheit)
        {
            if (cboSicherheit.Items.Count > 0)
            {
                for (int i = 0; i < cboSicherheit.Items.Count; i++)
                {
                    SicherheitsModus s = cboSicherheit.Items[i] as SicherheitsModus;
                    if (s != null)
                    {
                        if (Modus == s.Modus)
                        {
                            cboSicherheit.SelectedIndex = i;

                            break;
                        }
                    }
                }

                if (cboSicherheit.SelectedIndex < 0)
                {
                    cboSicherheit.SelectedIndex = 0;
                }

                if (cboSicherheit.Items.Count > 1)
                {
                    cboSicherheit.IsEnabled = true;
                }
                else
                    cboSicherheit.IsEnabled = false;

                cboSicherheit.Visibility = Visibility.Visible;
            }
            else
            {
                cboSicherheit.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Stores the access first and talks to the bank only if that succeeds. FalschElement is
        /// set to None up front, so it is defined even when the row is not stored. Returns false
        /// when the user declines overwriting or the init fails.
        /// </summary>
        public static bool HbciFirstInit(out HbElementTyp FalschElement)
        {
            FalschElement = HbElementTyp.None;

            MibelixSend send = new MibelixSend();

            bool ret = false;

            if (BankDatenInTabelle())
            {

                // Keys are initialised only when a new key file is being created.
                bool keyInit = (Verfahren == einrTyp.NeueDatei);
                ret = send.HbciFirstInit(Global.BankID, Db, Owner, keyInit, 
                    Global.ReaderHasPinPad, out FalschElement);

                send = null;

                if (ret)
                {
                    if (ChangeMedium)
                    {
                        ConvertKonten();
                    }
                    else if (AddMedium)
                    {
                        // An account that had no access so far simply gets the new BankID;
                        // otherwise the new access is added to the account's media list.
                        if (OldBankID == 0)
                        {
                            RecordSet rs = new RecordSet("SELECT * FROM Konten WHERE ID = " + OldKontoID.ToString(), Db);

                            if (!rs.EOF)
                            {
                                rs.SetLong("BankID", BankID);
                                rs.Update();
                            }

                            rs.Close();

                            BralaLia.MsgBox("Der Zugang wurde dem Konto hinzugefügt.");
                        }
                        else
                        {
                            MediumNeu();
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Scans every BankDaten row for a match on bank code and user ID, compared as strings. On
        /// true the recordset stays open on that row, which BankDatenInTabelle needs to read and
        /// update it. Errors are shown and count as no match.
        /// </summary>
        private static bool SucheBank(string Benutzer, string BLZ, RecordSet rsBank)
        {
            try
            {
                rsBank.Open("SELECT * FROM BankDaten", Db);

                rsBank.MoveFirst();

                while (!rsBank.EOF)
                {
                    if (rsBank.GetValue("Bankleitzahl") == BLZ 
                        && rsBank.GetValue("Benutzerkennung") == Benutzer)
                    {
                        return true;
                    }

                    rsBank.MoveNext();
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message, "SucheBank");
            }

            return false;
        }

        /// <summary>
        /// Opens the BankDaten row with the given ID into rsBank and leaves it open on that row;
        /// the caller reads from it and closes it.
        /// </summary>
        public static bool SucheBankByID(int BankId, RecordSet rsBank)
        {
            try
            {
                rsBank.Open("SELECT * FROM BankDaten WHERE ID = " + BankId.ToString(), Db);

                return (!rsBank.EOF);
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message, "SucheBank");
            }

            return false;
        }

        /// <summary>
        /// Returns the highest ID in the table; callers add 1 for the next free ID, e.g. highest 7
        /// gives BankID 8.
        /// </summary>
        private static int FindLastID(string sTable, Connection dB)
        {
            int i = 0;
            RecordSet rs = new RecordSet();

            i = rs.GetMax("ID", sTable, dB);

            rs = null;

            return i;
        }

        /// <summary>
        /// A new row is added when no row matches bank code and user ID. It is also added in
        /// ChangeMedium mode, because the old row must stay for ConvertKonten, and when the user
        /// wants an extra access with another procedure. Otherwise the matching row is overwritten
        /// after the user agrees; refusing returns false with nothing written.
        /// </summary>
        private static bool BankDatenInTabelle()
        {
            try
            {

                RecordSet rsBank = new RecordSet();

                if (SucheBank(Global.Benutzer, Global.BLZ, rsBank))
                {
                    // Reusing the row keeps its ID; the branches that add a row replace BankID
                    // with the next free ID.
                    BankID = rsBank.GetLong("ID");
                    if (mbRetry)
                    {
                    }
                    else
                    {
                        if (ChangeMedium)
                        {
                            rsBank.AddNew();
                            BankID = FindLastID("BankDaten", Db) + 1;
                            rsBank.SetLong("ID", BankID);
                        }
                        else
                        {
                            if ((int)Modus == rsBank.GetLong("Sicherheitsmodus"))
                            {
                                if (BralaLia.MsgBox("Ein Zugang mit diesen Daten ist bereits vorhanden:" + Environment.NewLine
                                    + "Bankleitzahl " + BLZ + Environment.NewLine
                                    + "Benutzerkennung " + Benutzer + Environment.NewLine + Environment.NewLine
                                    + "Möchten Sie diesen Zugang überschreiben?", "Einrichtung",
                                    MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                                    return false;
                            }
                            else
                            {
                                if (BralaLia.MsgBox("Ein Zugang mit diesen Daten aber einem anderen Sicherheitsverfahren ist bereits vorhanden:" + Environment.NewLine
                                    + "Bankleitzahl " + BLZ + Environment.NewLine
                                    + "Benutzerkennung " + Benutzer + Environment.NewLine + Environment.NewLine
                                    + "Möchten Sie diesen Zugang mit anderem Verfahren zusätzlich anlegen?", "Einrichtung",
                                    MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                                {
                                    // BankID vergeben
                                    rsBank.AddNew();
                                    BankID = FindLastID("BankDaten", Db) + 1;
                                    rsBank.SetLong("ID", BankID);
                                }
                                else if (BralaLia.MsgBox("Möchten Sie diesen vorhandenen Zugang überschreiben?", "Einrichtung",
                                    MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                                    return false;
                            }
                        }
                    }
                }
                else
                {
                    // BankID vergeben
                    rsBank.AddNew();
                    BankID = FindLastID("BankDaten", Db) + 1;
                    rsBank.SetLong("ID", BankID);
                }

                // Every field is written whether the row is new or overwritten, so an overwritten
                // row loses its previous PIN and TAN procedure values.
                rsBank.SetValue("Benutzerkennung", Benutzer);
                rsBank.SetValue("Bankleitzahl", BLZ);
                rsBank.SetLong("BankLand", 280);
                rsBank.SetValue("BankName", BankName);
                rsBank.SetValue("MediumName", BankName);
                rsBank.SetValue("Kommunikationsadresse", URL);
                rsBank.SetValue("KundenId", KundenId);
                rsBank.SetLong("Port", Port);
                rsBank.SetLong("Sicherheitsmedium", (int)Medium);
                rsBank.SetLong("HbciVersion", HbciVersion);
                rsBank.SetLong("Sicherheitsmodus", (int)Modus);

                // Key-file media store the file path in relative form, which pSetzeZugangsdaten
                // turns back into a full path; every other medium stores the card number in this
                // column.
                if (Medium == HbMedium.HMEDIUM_DIR)
                    rsBank.SetValue("SicherheitsDatei", BralaLia.GetRelativePath(MediaFileName));
                else
                    rsBank.SetValue("SicherheitsDatei", CardNr);

                rsBank.SetValue("TANVerfahren", "");
                rsBank.SetValue("PIN", "");
                rsBank.SetLong("KeyLen", KeyLen);

                // Flags is written only when adding a medium; otherwise the column is not touched
                // here.
                if (AddMedium)
                    rsBank.SetLong("Flags", 8);

                rsBank.Update();

                rsBank.Close();

                return true;
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message, "BankDatenInTabelle");

                return false;
            }
        }

        public static bool SendProfilwechsel()
        {
            return false;
        }

        /// <summary>
        /// Runs only when the new access has its own row and the user agrees. If the new access
        /// already holds an account with the same account number and bank code, that row's KundenId
        /// is kept and the duplicate row is deleted before the old account is moved. If the old
        /// access is not found, the count shown is 0 but deleting is still offered.
        /// </summary>
        private static void ConvertKonten()
        {
            int i = 0;
            string s, t;

            RecordSet rsBank = new RecordSet();

            if (OldBankID != BankID)
            {
                if (BralaLia.MsgBox("Der neue Zugang wurde erfolgreich angelegt."
                    + Environment.NewLine + "Möchten Sie nun die Konten des alten Zugangs auf den neuen Zugang übertragen?",
                    "Konten übertragen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {

                    if (SucheBankByID(OldBankID, rsBank))
                    {
                        // Old user ID, used to carry the user ID change over to accounts: with old
                        // ID A12 and new Benutzer B34, an account KundenId A12 becomes B34, and
                        // other IDs stay.
                        t = rsBank.GetValue("Benutzerkennung");
                        RecordSet rsKontenNeu = new RecordSet("SELECT * FROM Konten WHERE BankID = " + BankID.ToString(), Db);
                        RecordSet rsKonten = new RecordSet("SELECT * FROM Konten WHERE BankID = " + OldBankID.ToString(), Db);

                        rsKonten.MoveFirst();


                        while (!rsKonten.EOF)
                        {
                            s = rsKonten.GetValue("KundenId");

                            if (s == t) s = Benutzer;

                            // Accounts of the new access are compared only when that recordset is
                            // open.
                            if (rsKontenNeu.State() == (int)ADODB.ObjectStateEnum.adStateOpen)
                            {
                                rsKontenNeu.MoveFirst();
                                while (!rsKontenNeu.EOF)
                                {
                                    if (rsKontenNeu.GetValue("KontoNummer") == rsKonten.GetValue("KontoNummer")
                                        && rsKontenNeu.GetValue("BLZ_Konto") == rsKonten.GetValue("BLZ_Konto"))
                                    {
                                        s = rsKontenNeu.GetValue("KundenId");

                                        rsKontenNeu.Delete(true);

                                        break;
                                    }

                                    rsKontenNeu.MoveNext();
                                }
                            }

                            rsKonten.SetLong("BankID", BankID);
                            rsKonten.SetValue("KundenId", s);
                            i++;

                            rsKonten.MoveNext();
                        }

                        rsKonten.Update();

                        rsKontenNeu.Close();
                        rsKonten.Close();
                    }

                    if (BralaLia.MsgBox("Es wurden " + i.ToString() + " Konten auf den neuen Zugang übertragen"
                        + Environment.NewLine + "Möchten Sie den alten Zugang löschen?",
                        "Alten Zugang löschen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        Db.Execute("DELETE FROM BankDaten WHERE ID = " + OldBankID.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the tab-separated Medien list of BankIDs with the old ID first, the other IDs
        /// in their order, and the new ID last, dropping earlier copies of both. "5\t3\t9" with
        /// OldBankID 3 and BankID 9 gives "3\t5\t9", and an empty list gives "3\t9". Nothing
        /// happens when both IDs are equal.
        /// </summary>
        private static void MediumNeu()
        {
            if (OldBankID != BankID)
            {

                RecordSet rsKonto = new RecordSet("SELECT * FROM Konten WHERE ID = " + OldKontoID.ToString(), Db);

                rsKonto.MoveFirst();

                if (!rsKonto.EOF)
                {

                    string medien = rsKonto.GetValue("Medien");

                    if (medien == "")
                    {
                        medien = OldBankID.ToString() + "\t" + BankID.ToString();
                    }
                    else
                    {
                        string[] medium = medien.Split('\t');

                        medien = "";
                        for (int i = 0; i < medium.Length; i++)
                        {
                            if (!string.IsNullOrEmpty(medium[i]))
                            {
                                if (medium[i].StringToInt() != BankID && medium[i].StringToInt() != OldBankID)
                                {
                                    medien = medien + "\t" + medium[i];
                                }
                            }
                        }

                        medien = OldBankID.ToString() + medien + "\t" + BankID.ToString();
                    }

                    rsKonto.SetValue("Medien", medien);

                    rsKonto.Update();
                }

                rsKonto.Close();

                BralaLia.MsgBox("Das Medium wurde dem Konto hinzugefügt.");
            }
        }

        /// <summary>
        /// Presets an empty medium PIN and the current access data, logs in to the chip card and
        /// returns the result of IniBrief; a failed login shows the card error and returns false.
        /// </summary>
        public static bool ChipPrintIniBrief()
        {
            string pin = "";
            MibelixSend send = new MibelixSend();

            MibelixSecMed mibelixSec = new MibelixSecMed();
            mibelixSec.User.MediumPIN = pin;
            mibelixSec.User.HbciVersion = (int)Global.HbciVersion;
            mibelixSec.User.BLZ = Global.BLZ;
            mibelixSec.User.Benutzerkennung = Global.Benutzer;
            // The security version is derived from the chosen mode.
            mibelixSec.User.SecVersion = Mibelix.Banco.Misc.MibelixMisc.SecModus2EVersion(Global.Modus);

            if (mibelixSec.Chip.Login(true))
            {
                return mibelixSec.Chip.IniBrief();
            }
            else
            {
                MessageBox.Show("Fehler beim Lesen der Chipkarte:" + Environment.NewLine
                                + mibelixSec.Error.ErrorAsString, "Lesen der Chipkarte"
                                , MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }
        }
    }
}
