/*
 * Loads accounts from the Konten table, with bank details from BankDaten, into an active list and
 * an inactive list, and fills combo boxes from the active list. Fill reads rows in Nr order and
 * registers each account with BralaLia.Rechte. It copies details only for accounts the user may
 * view, and picks the bank access per user through pSetBankID. When the user may view all
 * accounts, it also renumbers Nr without gaps. The Anzeige methods and AnzeigeFreischaltung filter
 * the active accounts by type, rights and allowed business codes, and preselect AktivKontoID.
 * BankIconByBLZ and MapKontoIcons derive the icon names.
 */
namespace Mibelix.Banco.Procs
{
    using Mibelix.Banco.Db;
    using Mibelix.Banco.Option;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Controls;

    public class MibelixKonten
    {
        /// <summary>
        /// Accounts with a positive Nr. Those with Nr 0 or below go to mInaktiveKonten, and
        /// accounts without View right go into neither list.
        /// </summary>
        private List<KontoDaten> mKonten = new List<KontoDaten>();
        private List<KontoDaten> mInaktiveKonten = new List<KontoDaten>();

        public MibelixKonten()
        {
        }
        public MibelixKonten(Connection conn)
        {
            this.Fill(conn);
        }

        public MibelixKonten(Connection conn, mibelixKontoTyp onlyType)
        {
            this.Fill(conn, onlyType);
        }

        /// <summary>
        /// Anzeige and AnzeigeFreischaltung look for this ID to preselect its entry.
        /// </summary>
        public int AktivKontoID { get; set; }

        /// <summary>
        /// Empties both the active and the inactive list.
        /// </summary>
        private void Clear()
        {
            this.mKonten.Clear();
            this.mInaktiveKonten.Clear();
        }

        public int Count
        {
            get
            {
                return this.mKonten.Count;
            }
        }

        /// <summary>
        /// Looks only in the active list.
        /// </summary>
        public bool Exists(int KontoID)
        {
            return ItemByID(KontoID) != null;
        }

        public List<KontoDaten> Items
        {
            get
            {
                return this.mKonten;
            }
        }
        public List<KontoDaten> InaktiveKonten
        {
            get
            {
                return this.mInaktiveKonten;
            }
        }

        public KontoDaten ItemByID(int KontoID)
        {
            KontoDaten retVal = this.mKonten.Where(konto => konto.KontoID == KontoID).FirstOrDefault();
            return retVal;
        }
        public KontoDaten ItemInaktivByID(int KontoID)
        {
            KontoDaten retVal = this.mInaktiveKonten.Where(konto => konto.KontoID == KontoID).FirstOrDefault();
            return retVal;
        }

        /// <summary>
        /// Searches the active list first, then the inactive list, whose names carry the wrapping
        /// Fill gave them. Returns "" when neither list has the ID.
        /// </summary>
        public string KontoNameByID(int KontoID)
        {
            KontoDaten retVal = this.mKonten.Where(konto => konto.KontoID == KontoID).FirstOrDefault();
            if (retVal == null)
            {
                retVal = this.mInaktiveKonten.Where(konto => konto.KontoID == KontoID).FirstOrDefault();
            }
            if (retVal == null)
            {
                return "";
            }
            return retVal.KontoName;
        }

        /// <summary>
        /// Lists every account type and always puts the "(Alle Konten)" entry on top.
        /// </summary>
        public void AnzeigeAlle(ComboBox cboKonten, mibelixKontoTyp Typ)
        {
            this.Anzeige(cboKonten, true, mibelixKontoTyp.Alle, BralaLia.mibelixRights.None, true);
        }
        public void Anzeige(ComboBox cboKonten)
        {
            this.Anzeige(cboKonten, false, mibelixKontoTyp.Alle, BralaLia.mibelixRights.None);
        }

        public void Anzeige(ComboBox cboKonten, bool AlleSichtbar)
        {
            this.Anzeige(cboKonten, AlleSichtbar, mibelixKontoTyp.Alle, BralaLia.mibelixRights.None);
        }
        public void Anzeige(ComboBox cboKonten, bool AlleSichtbar, mibelixKontoTyp Typ)
        {
            this.Anzeige(cboKonten, AlleSichtbar, Typ, BralaLia.mibelixRights.None);
        }
        public void Anzeige(ComboBox cboKonten, bool AlleSichtbar, mibelixKontoTyp Typ, BralaLia.mibelixRights Recht)
        {
            this.Anzeige(cboKonten, AlleSichtbar, Typ, Recht, false);
        }
        /// <summary>
        /// With no active accounts, shows one disabled placeholder with ID 0. Otherwise it lists
        /// accounts whose type shares a flag bit with Typ and, when Recht is not None, whose Recht
        /// the user holds. Example: three accounts pass, AlleSichtbar is true and Recht is None, so
        /// "(Alle Konten)" with ID 0 is inserted and selected at index 0, and the accounts sit at 1
        /// to 3.
        /// </summary>
        public void Anzeige(ComboBox cboKonten, bool AlleSichtbar, mibelixKontoTyp Typ, BralaLia.mibelixRights Recht, bool AlleImmer)
        {
            bool blnExists = true;
            int selKontoIndex = -1;
            cboKonten.Items.Clear();
            if (this.mKonten.Count == 0)
            {
                KontoDaten dummy = new KontoDaten();
                dummy.KontoName = "Keine Konten vorhanden";
                dummy.KontoID = 0;
                cboKonten.Items.Add(dummy);
                cboKonten.SelectedIndex = 0;
                cboKonten.IsEnabled = false;
                return;
            }
            foreach (KontoDaten konto in this.mKonten)
            {
                if ((konto.KontoTyp & Typ) != 0)
                {
                    // Reset for each account so that a denied right on one account does not hide
                    // the next.
                    blnExists = true;
                    if (Recht != BralaLia.mibelixRights.None)
                    {
                        blnExists = BralaLia.Rechte.HasRight(Recht, konto.KontoID);
                    }
                    if (blnExists)
                    {
                        cboKonten.Items.Add(konto);
                        if (konto.KontoID == this.AktivKontoID)
                        {
                            // Index taken before any "(Alle Konten)" insertion; it is used only
                            // when that entry is not added.
                            selKontoIndex = cboKonten.Items.Count - 1;
                        }
                    }
                }
            }
            if (AlleImmer ||
                (AlleSichtbar && cboKonten.Items.Count > 1 && (Recht == BralaLia.mibelixRights.None || BralaLia.Rechte.HasRightAll(Recht))))
            {
                KontoDaten dummy = new KontoDaten();
                dummy.KontoName = "(Alle Konten)";
                dummy.KontoID = 0;
                cboKonten.Items.Insert(0, dummy);
                cboKonten.SelectedIndex = 0;
            }
            else
            {
                // Falls back to the first entry when AktivKontoID is not among the listed
                // accounts.
                if (selKontoIndex >= 0)
                {
                    cboKonten.SelectedIndex = selKontoIndex;
                }
                else
                {
                    cboKonten.SelectedIndex = 0;
                }
            }
        }

        /// <summary>
        /// filter ComboBox fill with Konten where banking payment available
        /// </summary>
        /// <param name="cboKonten"></param>
        public bool AnzeigeFreischaltung(ComboBox cboKonten)
        {
            // Lists active accounts of type Normal for which the user holds Pay and that allow
            // payment in one of two ways. One is the "HKCCS" business code on a bank code that
            // CanBeUsedForPayment accepts; the other is EBICS mode with order "CCT" allowed.
            // Returns whether any account was added, and returns false with a disabled placeholder
            // when there are no active accounts.
            bool blnExists = true;
            int selKontoIndex = -1;
            cboKonten.Items.Clear();
            if (mKonten.Count == 0)
            {
                KontoDaten dummy = new KontoDaten();
                dummy.KontoName = "Keine Konten vorhanden";
                dummy.KontoID = 0;
                cboKonten.Items.Add(dummy);
                cboKonten.SelectedIndex = 0;
                cboKonten.IsEnabled = false;
                return false;
            }
            foreach (KontoDaten konto in mKonten)
            {
                if ((konto.KontoTyp & mibelixKontoTyp.Normal) != 0)
                {
                    blnExists = BralaLia.Rechte.HasRight(BralaLia.mibelixRights.Pay, konto.KontoID);
                    if (blnExists)
                    {
                        if ((konto.GVErlaubt("HKCCS") && CanBeUsedForPayment(konto.BLZ_Bank)))
                        {
                            cboKonten.Items.Add(konto);
                            if (konto.KontoID == AktivKontoID)
                            {
                                selKontoIndex = cboKonten.Items.Count - 1;
                            }
                        }
                        else if (konto.SecModus == HbSecModus.EBICS && konto.EbicsOrderErlaubt("CCT"))
                        {
                            cboKonten.Items.Add(konto);
                            if (konto.KontoID == AktivKontoID)
                            {
                                selKontoIndex = cboKonten.Items.Count - 1;
                            }
                        }
                    }
                }
            }
            if (cboKonten.Items.Count > 0)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Returns false for an exact match with one of two fixed bank codes; any other value,
        /// including "", returns true.
        /// </summary>
        public bool CanBeUsedForPayment(string blz)
        {
            if (blz == "50010517" || blz == "50050222") // ING-DiBa || advanzia
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// None means no type filter, so every row is read.
        /// </summary>
        public void Fill(Connection conn)
        {
            this.Fill(conn, mibelixKontoTyp.None);
        }
        public void Fill(Connection conn, mibelixKontoTyp onlyType)
        {
            this.Fill(conn, onlyType, "");
        }
        public void Fill(Connection conn, mibelixKontoTyp onlyType, string User)
        {
            try
            {
                // Counts rows with Nr 0 or above in read order; its value at a row is that row's
                // gap-free number.
                int numKonten = 0;
                int kontoNr = 0;
                RecordSet rsKonten = null;
                bool blnChanged = false;
                // Evaluated once; stored numbers are rewritten only when the user has the View
                // right on all accounts.
                bool hasRightAll = BralaLia.Rechte.HasRightAll(BralaLia.mibelixRights.View);

                this.Clear();
                // aktive Konten vor inaktiven holen, damit aktive zuerst in ItemBykontoID gefunden werden
                if (onlyType == mibelixKontoTyp.None)
                {
                    rsKonten = new RecordSet("SELECT * FROM Konten ORDER BY Nr", conn);
                }
                else
                {
                    // Filters on equality with the integer type value, unlike the flag-bit test in
                    // Anzeige.
                    rsKonten = new RecordSet("SELECT * FROM Konten WHERE KontoTyp = " + ((int)onlyType).ToString() + " ORDER BY Nr", conn);
                }
                // Loaded once and searched with Find for each account.
                RecordSet rsBank = new RecordSet("SELECT * FROM BankDaten", conn);
                while (!rsKonten.EOF)
                {
                    kontoNr = rsKonten.GetLong("Nr");
                    if (kontoNr >= 0)
                    {
                        numKonten++;
                    }
                    KontoDaten konto = new KontoDaten();
                    konto.KontoID = rsKonten.GetLong("ID");
                    konto.Gruppe = rsKonten.GetLong("Gruppe");
                    konto.KontoNummer = rsKonten.GetValue("KontoNummer");
                    konto.BLZ_Konto = rsKonten.GetValue("BLZ_Konto");
                    konto.UnterKonto = rsKonten.GetValue("UnterKonto");
                    // Runs for every row, viewable or not; the last argument tells whether Nr is 0
                    // or above.
                    BralaLia.Rechte.SetKontoID(konto.KontoID, konto.BLZ_Konto, konto.KontoNummer, konto.UnterKonto, false, (kontoNr >= 0));
                    // Accounts without View right stay out of both lists, but numKonten has
                    // already counted them.
                    if (BralaLia.Rechte.HasRight(BralaLia.mibelixRights.View, konto.KontoID))
                    {
                        konto.IBAN = rsKonten.GetValue("IBAN");
                        konto.BIC = rsKonten.GetValue("BIC");
                        konto.KundenID = rsKonten.GetValue("KundenID");
                        konto.OnlineModus = rsKonten.GetLong("OnlineKonto");
                        konto.Medien = rsKonten.GetValue("Medien");
                        // Called after KundenID is read, so a user mapping in pSetBankID can
                        // replace it.
                        konto.BankID = pSetBankID(rsKonten, rsBank, User, konto);
                        konto.KontoName = rsKonten.GetValue("KontoName");
                        if (string.IsNullOrEmpty(konto.KontoName)) konto.KontoName = konto.KontoNummer;
                        konto.KontoWährung = rsKonten.GetValue("KontoWährung");
                        konto.Saldo = rsKonten.GetValue("Saldo");
                        konto.SaldoStand = rsKonten.GetValue("SaldoDatum");
                        konto.SaldoZeit = rsKonten.GetValue("SaldoZeit");
                        konto.SaldoAbruf = rsKonten.GetValue("SaldoAbruf");
                        konto.SaldoAbrufZeit = rsKonten.GetValue("SaldoStand");
                        konto.SaldoUms = rsKonten.GetValue("SaldoUms");
                        konto.UmsStand = rsKonten.GetValue("UmsStand");
                        konto.KontoMin = rsKonten.GetValue("KontoMin");
                        konto.KontoMax = rsKonten.GetValue("KontoMax");
                        konto.AnlageGrenze = rsKonten.GetValue("AnlageGrenze");
                        konto.KontoFlags = rsKonten.GetLong("Flags");
                        konto.Inhaber = rsKonten.GetValue("Name").Replace('\t',' ').Trim();
                        konto.Icon = this.MapKontoIcons(rsKonten.GetValue("Icon"));
                        konto.KontoTyp = (mibelixKontoTyp)rsKonten.GetLong("KontoTyp");
                        konto.Strasse = rsKonten.GetValue("Strasse");
                        konto.Ort = rsKonten.GetValue("Ort");
                        konto.HasRightUms = BralaLia.Rechte.HasRight(BralaLia.mibelixRights.Umsätze, konto.KontoID);
                        konto.UmsZeitraum = rsKonten.GetLong("UmsZeitraum");
                        konto.UmsDatumVon = rsKonten.GetValue("UmsDatumVon");
                        konto.UmsDatumBis = rsKonten.GetValue("UmsDatumBis");
                        konto.SammelEinzelPosten = rsKonten.GetLong("SammelEinzelposten");
                        konto.Gegenkonto = rsKonten.GetLong("Gegenkonto");
                        konto.GVs = rsKonten.GetValue("GVs");
                        konto.EbicsOrders = rsKonten.GetValue("EbicsOrders");
                        konto.NurErlaubteGVs = rsKonten.GetBool("NurErlaubteGVs");
                        // PayPal-type accounts take the bank name from KundenID, and OnlineModus
                        // 99 takes bank data from the account row itself. All others look up
                        // BankDaten by BankID, and only that path sets BankFlags, HBCIVersion and
                        // SecModus.
                        if (konto.KontoTyp == mibelixKontoTyp.PayPal)
                        {
                            konto.BankName = konto.KundenID;
                        }
                        else if (konto.OnlineModus == 99)
                        {
                            konto.BLZ_Bank = konto.BLZ_Konto;
                            konto.BankName = rsKonten.GetValue("KontoInfos");
                            konto.Benutzer = konto.KundenID;
                        }
                        else
                        {
                            rsBank.Find("ID", konto.BankID.ToString());
                            if (!rsBank.EOF)
                            {
                                konto.BankName = rsBank.GetValue("BankName");
                                konto.BLZ_Bank = rsBank.GetValue("Bankleitzahl");
                                konto.Benutzer = rsBank.GetValue("Benutzerkennung");
                                konto.BankFlags = rsBank.GetLong("Flags");
                                konto.HBCIVersion = rsBank.GetLong("HBCIVersion");
                                konto.SecModus = (HbSecModus)rsBank.GetLong("SicherheitsModus");
                                // With NurErlaubteGVs, the account's own GVs list is kept and the
                                // bank list only fills an empty one; without it, the bank list
                                // always replaces it.
                                if (konto.NurErlaubteGVs)
                                {
                                    if (konto.GVs == "")
                                    {
                                        konto.GVs = rsBank.GetValue("GVs");
                                    }
                                }
                                else konto.GVs = rsBank.GetValue("GVs");
                            }
                        }
                        // Used only when neither the stored icon nor MapKontoIcons produced a
                        // name.
                        if (konto.Icon == "") konto.Icon = this.BankIconByBLZ(konto.BLZ_Konto, konto.BLZ_Bank);
                        // Example: rows with Nr 1, 3 and 4 get numKonten 1, 2 and 3, so the last
                        // two are rewritten to 2 and 3. A row with Nr -1 is not counted and keeps
                        // its number.
                        if (hasRightAll)
                        {
                            if (kontoNr >= 0)
                            {
                                if (kontoNr != numKonten)
                                {
                                    rsKonten.SetLong("Nr", numKonten);
                                    blnChanged = true;
                                }
                            }
                        }   

                        // Active accounts get the gap-free number in memory even when the table is
                        // not rewritten. A row read with Nr 0 is counted above but still lands in
                        // the inactive list, since kontoNr keeps the value read.
                        if (kontoNr > 0)
                        {
                            konto.Nr = numKonten;
                            this.mKonten.Add(konto);
                        }
                        else
                        {
                            //keine Nr für inaktive Konten im Grid anzeigen
                            konto.KontoName = "(" + konto.KontoName + ", inaktiv)";  // wegen " inaktiv)" in the global search filter in Transactions
                            this.mInaktiveKonten.Add(konto);
                        }
                    }
                    rsKonten.MoveNext();
                }
                // All renumbering is posted in a single Update after the loop.
                if (blnChanged)
                {
                    rsKonten.Update();
                }
            }
            catch (Exception ex)
            {
                // On error the lists keep whatever was loaded before the failure.
                System.Windows.MessageBox.Show(ex.Message, "FillKonten");
            }
        }

        /// <summary>
        /// Selects the first KontoDaten with the ID and skips items of other types. The selection
        /// stays unchanged when nothing matches.
        /// </summary>
        public void Select(ComboBox cboKonten, int KontoID)
        {
            foreach (object item in cboKonten.Items)
            {
                KontoDaten konto = item as KontoDaten;
                if (konto != null)
                {
                    if (konto.KontoID == KontoID)
                    {
                        cboKonten.SelectedItem = konto;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Derives an icon name from bank codes. Codes shorter than eight characters give "", and
        /// one access code overrides everything. After that come exact codes, then a suffix rule,
        /// then the fourth character. Example: "11121075" matches no exact case or suffix; its
        /// fourth character is 2, characters four to six are "210" rather than "100", and its last
        /// two, "75", lie from "70" to "89", so it gets the same name as the access-code case.
        /// </summary>
        public string BankIconByBLZ(string KontoBLZ, string ZugangBLZ)
        {
            if (KontoBLZ.Length < 8) return "";
            if (ZugangBLZ == "70020270") return "Hypovereinsbank";
            switch (KontoBLZ)
            {
                case "10077777":
                    return "Norisbank";
                case "12030000":
                    return "DKB";
                case "20041111":
                case "20041133":
                case "20041144":
                case "20041155":
                    return "Comdirect";
                case "20090500":
                    return "Netbank";
                case "28020050":
                    return "OLB";
                case "30010400":
                    return "IKB";
                case "30060601":
                    return "Apobank";
                case "50010517":
                    return "Diba";
                case "50220500":
                    return "BankOfScotld";
                case "60090700":
                    return "Südwestbank";
                case "66090800":
                    return "BBBank";
                case "70120400":
                    return "DAB";
                case "76030080":
                    return "Consors";
                case "83094495":
                    return "EthikBank";
                // Sparda
                case "12096597":
                case "20690500":
                case "25090500":
                case "33060592":
                case "36060591":
                case "37060590":
                case "40060560":
                case "50090500":
                case "55090500":
                case "60090800":
                case "70090500":
                case "72090500":
                case "75090500":
                case "76090500":
                    return "Sparda";
            }
            // (advanzia)50050222 Black := 76021100 (advanzia); 50050222 White:= 76021200 (advanzia)
            if (KontoBLZ.EndsWith("10111"))
                return "SEB";
            // Safe to take after the length check above. A fourth character that matches no case,
            // such as 0, ends with "".
            string einsgroesser = KontoBLZ.Substring(3, 1);
            switch (einsgroesser)
            {
                case "1":
                case "2":
                case "3":
                    // Tested for fourth characters 1 to 3 before the range test, so it takes
                    // precedence.
                    if (KontoBLZ.Substring(3, 3) == "100")
                        return "Postbank";
                    if (einsgroesser == "2")
                    {
                        // String comparison of the last two characters: "70" up to and including
                        // "89" qualify.
                        if (string.Compare(KontoBLZ.Substring(6, 2), "70") >= 0 && string.Compare(KontoBLZ.Substring(6, 2), "90") < 0)
                            return "Hypovereinsbank";
                    }
                    else
                    {
                    }
                    break;
                case "4":
                    return "Commerzbank";
                case "5":
                    return "Sparkasse";
                case "6":
                case "9":
                    return "Volksbank";
                case "7":
                    return "Deutsche Bank";
                case "8":
                    return "Commerzbank";
            }
            return "";
        }
        /// <summary>
        /// Starts from the row's BankID. For a non-empty user, it scans the tab-separated
        /// BenutzerMedien entries of the form user:bankID. An entry for this user is taken when its
        /// ID is positive, equals the row's BankID or appears in the account's Medien list, and
        /// exists in BankDaten. The KundenID then comes from that bank row, and later matching
        /// entries override earlier ones. Example: user u1, entries "u1:7" and "u2:9", Medien "3"
        /// and "7", BankID 3 gives 7 if BankDaten has ID 7.
        /// </summary>
        private int pSetBankID(RecordSet rsKonten, RecordSet rsBank, string sUser, KontoDaten konto)
        {
            int bankID = rsKonten.GetLong("BankID");
            if (sUser != "")
            {
                // prüfen Benutzer-User-Mapping
                string[] medien = null;
                string usrmedien = rsKonten.GetValue("BenutzerMedien");
                if (usrmedien != "")
                {
                    medien = usrmedien.Split('\t');
                    for (int i = 0; i < medien.Length; i++)
                    {
                        // The entry is skipped when it has no colon or starts with one.
                        int p = medien[i].IndexOf(":");
                        if (p > 0)
                        {
                            if (medien[i].StartsWith(sUser + ":"))
                            {
                                int usrBankID = MibelixProcs.StringToInt(medien[i].Substring(p + 1));
                                if (usrBankID > 0)
                                {
                                    if (usrBankID == bankID || BankIDExistsInKonto(usrBankID, konto))
                                    {
                                        rsBank.Find("ID", usrBankID.ToString());
                                        if (!rsBank.EOF)
                                        {
                                            bankID = usrBankID;
                                            konto.KundenID = rsBank.GetValue("KundenID");
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return bankID;
        }
        /// <summary>
        /// Compares each tab-separated token with the decimal ID as exact strings, so tokens with
        /// extra spaces or leading zeros do not match.
        /// </summary>
        private bool BankIDExistsInKonto(int ID, KontoDaten konto)
        {
            string[] medien = konto.Medien.Split('\t');
            if (medien.Length > 0)
            {
                string sID = ID.ToString();
                foreach (string medium in medien)
                {
                    if (sID == medium) return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Renames three stored icon values; any other value, including "", comes back unchanged.
        /// </summary>
        public string MapKontoIcons(string icon)
        {
            switch(icon)
            {
                case "Deutsche Bk":
                    return "Deutsche Bank";
                case "Hypo":
                    return "Hypovereinsbank";
                case "Schwaebisch_hall":
                    return "Schwaebisch Hall";
                default:
                    return icon;
            }
        }
    }
}
