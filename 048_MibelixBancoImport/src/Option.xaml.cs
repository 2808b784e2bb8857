/*
 * Shows the import options that fit the current import type and, on confirmation, writes the
 * parsed data to the database. Write branches on Global.gImport. Transactions go through
 * MibelixWriteToDB, with optional rule matching. Payments are either handed back to the reading
 * page (XML pass-through), stored as recurring payments (Multipay) or added as orders to one of
 * three tables. For orders, WriteAuftraege fills the columns common to all rows and leaves the
 * table-specific ones to SetEinzel, SetBestand or SetSammelEinzel; SetSammelEinzel creates batch
 * headers on demand through NeuerSammel. Outcomes go to Global.gsInfo, Global.gResult and
 * Global.gsResult.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Parser;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Wizard;

namespace Mibelix.Banco.Import
{
    /// <summary>
    /// Optionen und Übernahme der gelesenen Umsätze (mit Regelabgleich) und Zahlungen (als
    /// Aufträge, sofort, terminiert oder mit dem Datum aus der Datei).
    /// </summary>
    public partial class Option : MibelixWizardPage
    {
        #region init
        public Option()
        {
            InitializeComponent();
        }

        public Grid GetGrid()
        {
            return grd;
        }

        public override bool OnLoad()
        {
            // ShowOptions also gives the date picker its default, so the page is ready whenever it
            // is loaded.
            ShowOptions();
            return true;
        }

        /// <summary>"Übernehmen": schreibt die Daten.</summary>
        public override bool Plausi()
        {
            // Passing true turns on the future-date check and the message boxes, and makes an
            // empty or failed transaction import return false.
            return Write(true);
        }
        #endregion

        #region Anzeige
        /// <summary>Zeigt nur die Optionen, die zur Importart gehören.</summary>
        public void ShowOptions()
        {
            // At most one of the two flags is true; for any other import type every option control
            // below is collapsed.
            bool bUms = (Global.gImport == Global.eImport.Umsätze);
            bool bZlg = (Global.gImport == Global.eImport.Zahlung);
            chkRegel.Visibility = bUms ? Visibility.Visible : Visibility.Collapsed;
            // Multipay files become recurring payments, and WriteMultipay never reads rbSammel or
            // rbBestand, so those choices are hidden for them.
            spSammelEinz.Visibility = (bZlg && !Global.gbMultiPay) ? Visibility.Visible : Visibility.Collapsed;
            spGutLast.Visibility = bZlg ? Visibility.Visible : Visibility.Collapsed;
            spTyp.Visibility = bZlg ? Visibility.Visible : Visibility.Collapsed;
            rbBestand.Visibility = (bZlg && !Global.gbMultiPay) ? Visibility.Visible : Visibility.Collapsed;
            spDate.Visibility = bZlg ? Visibility.Visible : Visibility.Collapsed;
            // Only an empty picker is filled, so a date chosen earlier survives later loads;
            // tomorrow is the default because Write rejects today or earlier for the date option.
            if (dtAm.SelectedDate == null) dtAm.SelectedDate = DateTime.Today.AddDays(1);
        }

        /// <summary>
        /// Zahlungen aus der Multipay-Datei (Seite Wiederkehrende Zahlungen): Felder der Multipay-Liste
        /// (dWKZ), Gut/Last-Auswahl anbieten.
        /// </summary>
        public void SetMultipay()
        {
            // Switches to the Multipay field set and enables the credit/debit choice before the
            // visibility is recomputed.
            Global.gDaten = Global.eDaten.dWKZ;
            Global.gOptions.GutLast = true;
            ShowOptions();
        }
        #endregion

        #region Schreiben
        /// <summary>
        /// Übernimmt die gelesenen Daten. bPlausi: mit Prüfung und Meldungen (Assistent); false beim
        /// gespeicherten Import ohne Dialog. Das Ergebnis steht in Global.gsInfo.
        /// </summary>
        public bool Write(bool bPlausi)
        {
            try
            {
                // Account from the account page with empty BIC and IBAN; only the transaction
                // branch uses it, while payments look up an account per order.
                int iKontoID = Global.gfrmImport.k.GetKontoID("", "");
                switch (Global.gImport)
                {
                    case Global.eImport.Umsätze:
                        // In the wizard an empty read returns false; in a saved import without
                        // dialog it returns true, so an empty file does not count as an error
                        // there.
                        if (Global.gUms == null || Global.gUms.Count == 0)
                        {
                            Global.gsInfo = "Es wurden keine Umsätze übernommen.";
                            return !bPlausi;
                        }
                        // The choices are also stored in Global, next to being passed to
                        // WriteToDatabase.
                        Global.gbRegelAbgleich = (chkRegel.IsChecked == true);
                        Global.gbNoDelUmsTag = (Global.gfrmImport.v.chkDelUmsTag.IsChecked == true);
                        MibelixWriteToDB wdb = new MibelixWriteToDB();
                        bool bOk = wdb.WriteToDatabase(iKontoID, Global.gUms, Global.gDB, Global.gbRegelAbgleich, true, Global.gbNoDelUmsTag);
                        Global.gResult = bOk ? 1 : 0;
                        Global.gsInfo = bOk ? Global.gUms.Count.ToString() + " Umsätze wurden verarbeitet." : "Die Umsätze konnten nicht übernommen werden.";
                        // A failed write stops only the wizard path; a saved import still returns
                        // true and reports the failure through gResult 0 and gsInfo.
                        return bOk || !bPlausi;

                    case Global.eImport.Zahlung:
                        // Checked only in the wizard. Example: if today is the 10th, picking the
                        // 10th is rejected and the 11th passes.
                        if (bPlausi && rbDate.IsChecked == true && (dtAm.SelectedDate == null || dtAm.SelectedDate.Value.Date <= DateTime.Today))
                        {
                            MessageBox.Show("Bitte wählen Sie ein Ausführungsdatum in der Zukunft.", Global.gName, MessageBoxButton.OK, MessageBoxImage.Warning);
                            return false;
                        }
                        // Pass-through hands writing to the reading page and returns at once,
                        // leaving gResult and gsInfo unchanged.
                        if (Global.gOptions.XMLPassThrough)
                        {
                            Global.gfrmImport.v.Write();
                            return true;
                        }
                        // Even zero written payments return true; gResult 0 is then the only sign.
                        int iAnz = Global.gbMultiPay ? WriteMultipay() : WriteAuftraege();
                        Global.gResult = iAnz > 0 ? 1 : 0;
                        Global.gsInfo = iAnz.ToString() + (Global.gbMultiPay ? " wiederkehrende Zahlungen wurden übernommen." : " Aufträge wurden in die Auftragsliste übernommen.");
                        return true;
                }
            }
            catch (Exception e)
            {
                // Appended rather than assigned, so several errors collect in gsResult; the dialog
                // appears only in the wizard.
                Global.gsResult += Environment.NewLine + "Option.Write: " + e.Message;
                if (bPlausi) MessageBox.Show("Beim Übernehmen ist ein Fehler aufgetreten:" + Environment.NewLine + e.Message, Global.gName, MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            // Reached for import types other than the two handled cases, which write nothing.
            return true;
        }

        /// <summary>
        /// Schreibt die gelesenen Zahlungen (Liste 0 Überweisungen, Liste 1 Lastschriften; mit
        /// "Lastschriften" gelten auch die Zahlungen der Liste 0 als Lastschriften). Mit
        /// "Sammelauftrag" als Sammelaufträge je Konto und Art (Lastschriften je Sequenz), mit
        /// "In den Auftragsbestand" als manuelle terminierte Aufträge bzw. Daueraufträge (Bestand),
        /// sonst als offene Einzelaufträge in Aufträge (HKCCS, terminiert HKCSE; HKDSE, Firmen
        /// HKBSE, mit Mandat, Datum und Sequenz). Das Konto kommt von der Kontoseite.
        /// </summary>
        private int WriteAuftraege()
        {
            if (Global.gAuftraege == null) return 0;
            bool bSammel = rbSammel.IsChecked == true;
            bool bBestand = rbBestand.IsChecked == true;
            // Comparing with false means only an explicitly unchecked credit option turns every
            // payment into a debit; a null state keeps list 0 as transfers.
            bool bAlleLast = rbGut.IsChecked == false;
            // If both options are checked, the batch choice wins over Bestand.
            string sTabelle = bSammel ? "SammelEinzel" : (bBestand ? "Bestand" : "Aufträge");
            int iAnz = 0;
            Dictionary<string, int> koepfe = new Dictionary<string, int>();
            // The query serves only as the insert target; rows are added to it and saved by the
            // single Update after the loop.
            RecordSet rs = new RecordSet("Select * from " + sTabelle + " where ID = 0", Global.gDB);
            // newID starts at the value GetMax returns and grows by one per row, so the IDs of one
            // run are consecutive.
            int newID = Global.GetMax("ID", sTabelle, true);
            // Only lists 0 (transfers) and 1 (debits) are read; any further lists are ignored.
            for (int k = 0; k < Global.gAuftraege.Length && k < 2; k++)
            {
                if (Global.gAuftraege[k] == null) continue;
                foreach (MibelixAuftrag auf in Global.gAuftraege[k])
                {
                    bool bLast = (k == 1) || bAlleLast;
                    // Each order's own BIC and IBAN select the account; missing values are passed
                    // as empty strings.
                    int iKontoID = Global.gfrmImport.k.GetKontoID(auf.Konto.BIC ?? "", auf.Konto.IBAN ?? "");
                    string sAusf = AusfDatum(auf);
                    rs.AddNew();
                    rs.SetLong("ID", newID++);
                    // Falls back from recipient to Name to an empty string.
                    rs.SetValue("Name", auf.Empfaenger ?? auf.Name ?? "");
                    rs.SetValue("Betrag", auf.Betrag != null ? MibelixProcs.FormatBetrag(auf.Betrag.Wert) : "");
                    // Currency defaults to EUR when the amount is missing or has no currency.
                    rs.SetValue("Währung", auf.Betrag != null && !string.IsNullOrEmpty(auf.Betrag.Waehrung) ? auf.Betrag.Waehrung : "EUR");
                    rs.SetValue("Vwz", auf.Verwendungszweck ?? "");
                    rs.SetValue("TextSchl", auf.TextSchl ?? "");
                    rs.SetValue("EndToEndId", auf.EndToEndID ?? "");
                    rs.SetValue("Notiz", auf.Notiz ?? "");
                    if (bSammel)
                        SetSammelEinzel(rs, auf, bLast, iKontoID, sAusf, koepfe);
                    else if (bBestand)
                        SetBestand(rs, auf, bLast, iKontoID, sAusf);
                    else
                        SetEinzel(rs, auf, bLast, iKontoID, sAusf);
                    iAnz++;
                }
            }
            // Update runs only after at least one row has been added.
            if (iAnz > 0) rs.Update();
            rs.Close();
            // Runs after the rows are saved and the recordset is closed, once per batch header
            // created in this run.
            foreach (int iSammel in koepfe.Values) Mibelix.Banco.Exe.clsSammel.UpdateSammelDetails(iSammel);
            return iAnz;
        }

        /// <summary>
        /// Multipay: je Zahlung ein Empfänger und eine wiederkehrende Zahlung (Zahlungen, Typ 1
        /// Gutschrift, 2 Lastschrift), wie pageWiederkehrend sie zeigt und anlegt.
        /// </summary>
        private int WriteMultipay()
        {
            if (Global.gAuftraege == null) return 0;
            int iAnz = 0;
            // The three counters come from separate GetMax calls and advance independently.
            int iEmpfID = Global.GetMax("ID", "Empfänger", true);
            int iZahlID = Global.GetMax("ID", "Zahlungen", true);
            int iNr = Global.GetMax("Nr", "Zahlungen", true);
            RecordSet rsE = new RecordSet("Select * from Empfänger where ID = 0", Global.gDB);
            RecordSet rsZ = new RecordSet("Select * from Zahlungen where ID = 0", Global.gDB);
            for (int k = 0; k < Global.gAuftraege.Length && k < 2; k++)
            {
                if (Global.gAuftraege[k] == null) continue;
                foreach (MibelixAuftrag auf in Global.gAuftraege[k])
                {
                    rsE.AddNew();
                    // The same iEmpfID is copied into EmpfID below before it is incremented, which
                    // links each payment to the recipient added just before it.
                    rsE.SetLong("ID", iEmpfID);
                    rsE.SetLong("Typ", BanCoKonstanten.EMP_TYP_INLAND_NEU);
                    rsE.SetValue("Name", auf.Empfaenger ?? "");
                    rsE.SetValue("KontoNummer", auf.GegenKonto != null ? auf.GegenKonto.IBAN ?? "" : "");
                    rsE.SetValue("Bankleitzahl", auf.GegenKonto != null ? auf.GegenKonto.BIC ?? "" : "");
                    rsE.SetLong("BankLand", 280);
                    rsE.SetValue("BankName", auf.EmpfBankName ?? "");
                    rsE.SetValue("BankOrt", auf.EmpfBankOrt ?? "");
                    rsE.SetValue("Datum", MibelixProcs.TodayHbci());
                    rsZ.AddNew();
                    rsZ.SetLong("ID", iZahlID++);
                    rsZ.SetLong("Nr", iNr++);
                    rsZ.SetLong("EmpfID", iEmpfID++);
                    rsZ.SetLong("KontoID", 0);
                    // List 1, or an unchecked credit option, gives the debit type; everything else
                    // is a credit.
                    rsZ.SetLong("Typ", (k == 1 || rbGut.IsChecked == false) ? BanCoKonstanten.ZAHL_TYP_LAS : BanCoKonstanten.ZAHL_TYP_GUT);
                    rsZ.SetLong("Flags", 0);
                    rsZ.SetValue("Betrag", auf.Betrag != null ? MibelixProcs.FormatBetrag(auf.Betrag.Wert) : "");
                    rsZ.SetValue("Währung", auf.Betrag != null && !string.IsNullOrEmpty(auf.Betrag.Waehrung) ? auf.Betrag.Waehrung : "EUR");
                    rsZ.SetValue("Vwz", auf.Verwendungszweck ?? "");
                    rsZ.SetValue("TextSchl", auf.TextSchl ?? "");
                    rsZ.SetValue("Erstmals", auf.ErstmalsAusf ?? "");
                    rsZ.SetValue("Letztmals", auf.LetztmalsAusf ?? "");
                    rsZ.SetLong("Turnus", MibelixProcs.StringToInt(auf.Turnus));
                    // Next due date uses Faellig, or else the first execution date.
                    rsZ.SetValue("NextTermin", string.IsNullOrEmpty(auf.Faellig) ? auf.ErstmalsAusf ?? "" : auf.Faellig);
                    rsZ.SetLong("Kategorie", auf.Kategorie);
                    iAnz++;
                }
            }
            // Recipients are saved before payments, and neither is saved when nothing was read.
            if (iAnz > 0) { rsE.Update(); rsZ.Update(); }
            rsE.Close();
            rsZ.Close();
            return iAnz;
        }

        /// <summary>Ausführungsdatum nach der Auswahl; heute oder früher: sofort ("").</summary>
        private string AusfDatum(MibelixAuftrag auf)
        {
            string sAusf = "";
            // The date option takes the picker's value and the file option takes the order's own
            // date; the immediate option leaves the string empty.
            if (rbDate.IsChecked == true && dtAm.SelectedDate != null) sAusf = MibelixProcs.ConvDate2Hbci(dtAm.SelectedDate.Value);
            else if (rbFile.IsChecked == true) sAusf = auf.AusfDatum ?? "";
            // Ordinal string comparison with today's date string: a file date equal to today, or
            // an empty value, yields "", meaning immediate execution.
            if (sAusf.CompareTo(MibelixProcs.TodayHbci()) <= 0) sAusf = "";
            return sAusf;
        }

        /// <summary>Mandat wie das Zahlungsformular es speichert: Referenz, Datum, Sequenz (Vorgabe RCUR).</summary>
        private static string Mandat(MibelixAuftrag auf, bool bSequenz)
        {
            // Fields are tab-separated, and missing parts stay empty so positions stay fixed.
            // Example: reference "M1", no date, sequence requested and none given gives
            // "M1\t\tRCUR".
            string s = (auf.Mandatsref ?? "") + "\t" + (auf.DtOfSgntr ?? "");
            if (bSequenz) s += "\t" + (string.IsNullOrEmpty(auf.SequenceTyp) ? "RCUR" : auf.SequenceTyp);
            return s;
        }

        private void SetEinzel(RecordSet rs, MibelixAuftrag auf, bool bLast, int iKontoID, string sAusf)
        {
            rs.SetLong("Typ", BanCoKonstanten.AUFT_TYP_OFFEN);       // offener Auftrag, sendebereit
            rs.SetLong("Status", 0);
            rs.SetLong("KontoID", iKontoID);
            // Debits use HKBSE when the second type entry is selected and HKDSE otherwise;
            // transfers use HKCCS when immediate and HKCSE when dated.
            if (bLast) rs.SetValue("Kennung", cbTyp.SelectedIndex == 1 ? "HKBSE" : "HKDSE");
            else rs.SetValue("Kennung", string.IsNullOrEmpty(sAusf) ? "HKCCS" : "HKCSE");
            // For immediate orders AusfDatum is left unset.
            if (!string.IsNullOrEmpty(sAusf)) rs.SetValue("AusfDatum", sAusf);
            rs.SetValue("EmpfKonto", auf.GegenKonto != null ? auf.GegenKonto.IBAN ?? "" : "");
            rs.SetValue("EmpfBLZ", auf.GegenKonto != null ? auf.GegenKonto.BIC ?? "" : "");
            if (bLast)
            {
                // Single debits store the sequence inside the mandate string, unlike batch
                // entries.
                rs.SetValue("MandatsRef", Mandat(auf, true));
                rs.SetValue("GläubigerID", auf.GläubigerID ?? "");
            }
            rs.SetValue("Datum", MibelixProcs.TodayHbci());
            rs.SetValue("Zeit", MibelixProcs.NowHbci());
        }

        /// <summary>
        /// Manueller Auftrag im Bestand wie 045 clsZahlung.ZahlManuellAuftrag (Status 8): mit
        /// Turnus der Datei Dauerauftrag (12) bzw. Dauerlastschrift (14), sonst terminiert (13/15).
        /// </summary>
        private void SetBestand(RecordSet rs, MibelixAuftrag auf, bool bLast, int iKontoID, string sAusf)
        {
            int iTurnus = MibelixProcs.StringToInt(auf.Turnus);
            // The first execution comes from the file; if it is missing, the date chosen by
            // AusfDatum is used.
            string sErst = !string.IsNullOrEmpty(auf.ErstmalsAusf) ? auf.ErstmalsAusf : sAusf;
            rs.SetLong("Status", BanCoKonstanten.BE_STATUS_MAN);
            rs.SetLong("KontoID", iKontoID);
            rs.SetValue("EmpfKonto", auf.GegenKonto != null ? auf.GegenKonto.IBAN ?? "" : "");
            rs.SetValue("EmpfBLZ", auf.GegenKonto != null ? auf.GegenKonto.BIC ?? "" : "");
            rs.SetLong("Kategorie", auf.Kategorie);
            if (bLast)
            {
                // Memo holds the creditor ID followed by the tab-separated mandate.
                rs.SetValue("Memo", (auf.GläubigerID ?? "") + "\t" + Mandat(auf, true));
                rs.SetValue("Kennung", cbTyp.SelectedIndex == 1 ? "HKBSE" : "HKDSE");
            }
            // Turnus 0 gives a one-off scheduled type; any other value gives a standing order or
            // standing debit.
            rs.SetLong("Typ", (int)(iTurnus == 0 ? (bLast ? MibelixProcs.BestandTyp.HKDSE : MibelixProcs.BestandTyp.HKCSE)
                                                 : (bLast ? MibelixProcs.BestandTyp.HKDDE : MibelixProcs.BestandTyp.HKCDE)));
            rs.SetValue("AusfDatum", iTurnus == 0 ? sAusf : sErst);
            rs.SetValue("Erstmals", iTurnus == 0 ? "" : sErst);
            rs.SetValue("Letztmals", iTurnus == 0 ? "" : auf.LetztmalsAusf ?? "");
            // The sign picks the unit and the absolute value is stored. Example: "-2" gives Turnus
            // 2 with ZeitEinheit "W", and "3" gives 3 with "M".
            rs.SetValue("ZeitEinheit", iTurnus == 0 ? "" : (iTurnus > 0 ? "M" : "W"));
            rs.SetLong("Turnus", Math.Abs(iTurnus));
        }

        /// <summary>
        /// Einzelauftrag eines Sammelauftrags; der Sammelauftrag (je Konto, Art und bei
        /// Lastschriften Sequenz) wird beim ersten Auftrag angelegt.
        /// </summary>
        private void SetSammelEinzel(RecordSet rs, MibelixAuftrag auf, bool bLast, int iKontoID, string sAusf, Dictionary<string, int> koepfe)
        {
            // The key groups orders by account, identifier and sequence. Example: account 5,
            // HKDME, RCUR gives "5\tHKDME\tRCUR"; transfers have an empty sequence, so all
            // transfers of one account share one header.
            string sKennung = bLast ? (cbTyp.SelectedIndex == 1 ? "HKBME" : "HKDME") : "HKCCM";
            string sSequenz = bLast ? (string.IsNullOrEmpty(auf.SequenceTyp) ? "RCUR" : auf.SequenceTyp) : "";
            string sKey = iKontoID.ToString() + "\t" + sKennung + "\t" + sSequenz;
            int iSammel;
            if (!koepfe.TryGetValue(sKey, out iSammel))
            {
                // The header takes its creditor ID and execution date from the first order of its
                // group; later orders with other values join it unchanged.
                iSammel = NeuerSammel(iKontoID, sKennung, sSequenz, bLast ? auf.GläubigerID ?? "" : "", sAusf);
                koepfe.Add(sKey, iSammel);
            }
            rs.SetLong("SammelID", iSammel);
            rs.SetValue("Kennung", sKennung);
            rs.SetValue("Konto_Empf", auf.GegenKonto != null ? auf.GegenKonto.IBAN ?? "" : "");
            rs.SetValue("BLZ_Empf", auf.GegenKonto != null ? auf.GegenKonto.BIC ?? "" : "");
            rs.SetLong("Kategorie", auf.Kategorie);
            // The mandate is stored without a sequence because the sequence lives on the header.
            if (bLast) rs.SetValue("Mandatsref", Mandat(auf, false));
        }

        private int NeuerSammel(int iKontoID, string sKennung, string sSequenz, string sGID, string sAusf)
        {
            int ID = Global.GetMax("ID", "Sammelaufträge", true);
            // Unlike the single orders, the header is saved at once through its own recordset,
            // with count and amount starting at zero.
            using (RecordSet rs = new RecordSet("Select * from Sammelaufträge where ID = 0", Global.gDB))
            {
                rs.AddNew();
                rs.SetLong("ID", ID);
                rs.SetLong("KontoID", iKontoID);
                rs.SetLong("Status", BanCoKonstanten.SAMMEL_STATUS_OFFEN);
                rs.SetLong("Typ", BanCoKonstanten.SAMMEL_TYP_SEPA);
                rs.SetValue("Kennung", sKennung);
                // Name is "Import" plus the file name without extension, plus the sequence for
                // debits.
                rs.SetValue("Name", "Import " + System.IO.Path.GetFileNameWithoutExtension(Global.gDateiname ?? "") + (sSequenz != "" ? " " + sSequenz : ""));
                rs.SetLong("Anzahl", 0);
                rs.SetValue("Betrag", "0,00");
                rs.SetValue("Währung", "EUR");
                rs.SetValue("AusfDatum", sAusf);
                rs.SetLong("Turnus", 0);
                rs.SetLong("Flags", 0);
                rs.SetValue("RefNr", "");
                rs.SetValue("GläubigerID", sGID);
                rs.SetValue("Sequenz", sSequenz);
                rs.SetValue("Datum", MibelixProcs.TodayHbci());
                rs.SetValue("Zeit", MibelixProcs.NowHbci());
                rs.Update();
            }
            return ID;
        }

        #endregion
    }
}
