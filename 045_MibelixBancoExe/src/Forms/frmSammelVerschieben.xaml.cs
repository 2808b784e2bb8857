/*
 * Lets the user mark orders and copy them into the current collective order. The mode passed to
 * the constructor picks the source: open single orders, recurring payments, or the orders of a
 * SEPA XML file. Init builds a grid whose columns depend on the kind of order, then fills it
 * through LadeAuftraege, LadeZahlungen or, once the window is shown, WaehleDatei. Each loader
 * writes rows through Zeile, stores a database ID or file index as row data, and finishes with
 * Fertig. Uebernehmen reads those values back from the selection and hands each one to AusAuftrag,
 * AusZahlung or AusDatei, which append rows to SammelEinzel with rising IDs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Windows;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Parser;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Serialize;

namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>
    /// Übernimmt Aufträge in den aktuellen Sammelauftrag (clsSammel.gAktSammelID), je nach Modus:
    /// Einzel - offene Einzelaufträge des Kontos aus der Auftragsliste (werden verschoben),
    /// Termin - wiederkehrende Zahlungen (bleiben stehen),
    /// Datei - Aufträge einer SEPA-XML-Datei.
    /// Es erscheinen nur Aufträge der Art des Sammelauftrags (Überweisung oder Lastschrift).
    /// DialogResult ist true, wenn etwas übernommen wurde.
    /// </summary>
    public partial class frmSammelVerschieben : MibelixFormBase
    {
        #region Felder
        /// <summary>
        /// The column names are also the keys that Zeile passes to SetText. The mandate column only
        /// exists for direct debits.
        /// </summary>
        private const string COL_NAM = "Name";
        private const string COL_KTO = "IBAN";
        private const string COL_BLZ = "BIC";
        private const string COL_BET = "Betrag";
        private const string COL_VWZ = "Verwendungszweck";
        private const string COL_MND = "Mandatsreferenz";
        private const string COL_DAT = "Datum";

        /// <summary>Kennungen der Einzelaufträge, die in eine Sammelüberweisung passen.</summary>
        private static readonly string[] KENNUNG_GUT = { "HKCCS", "HKCSE", "HKIPZ" };
        /// <summary>Kennungen der Einzelaufträge, die in eine Sammellastschrift passen.</summary>
        private static readonly string[] KENNUNG_LAS = { "HKDSE", "HKBSE", "HKDSC" };

        /// <summary>
        /// This default is always overwritten by the constructor. Init, Uebernehmen and the final
        /// refresh all branch on this field.
        /// </summary>
        private clsSammel.eSammelSentModus mModus = clsSammel.eSammelSentModus.Einzel;
        private int mKontoID = 0;
        private bool mbGutschrift = true;
        /// <summary>
        /// A snapshot of clsSammel.gAktSammelID taken at construction, so later changes to that
        /// global do not affect this window. Uebernehmen writes nothing while it is below 1.
        /// </summary>
        private int mSammelID = 0;
        /// <summary>Modus Datei: die Aufträge der gelesenen Datei; Zeilendaten ist der Index.</summary>
        private List<MibelixAuftrag> mDatei = new List<MibelixAuftrag>();
        #endregion

        #region Konstruktor
        public frmSammelVerschieben(clsSammel.eSammelSentModus Modus, int KontoID, bool bGutschrift)
        {
            InitializeComponent();
            mModus = Modus;
            mKontoID = KontoID;
            mbGutschrift = bGutschrift;
            // Must be set before the account lookup below, which reads the account of exactly this
            // collective order.
            mSammelID = clsSammel.gAktSammelID;
            // Ohne aktives Konto (alle Konten) gilt das Konto des Sammelauftrags.
            if (mKontoID < 1) int.TryParse(clsSammel.GetFieldValue("Sammelaufträge", "KontoID", "ID", mSammelID.ToString()), out mKontoID);
            // Init runs last because LadeAuftraege filters by mKontoID. If TryParse fails,
            // mKontoID ends up 0.
            Init();
        }

        private void Init()
        {
            Background = BralaLia.Serializer.Colors.Farben.GetColor(BanCoColors.eColors.MibelixGraue2);
            tbUnten.Background = Background;
            Owner = Global.MainWin;

            DataTable dt = new DataTable();
            dt.Columns.Add(COL_NAM);
            dt.Columns.Add(COL_KTO);
            dt.Columns.Add(COL_BLZ);
            dt.Columns.Add(COL_BET);
            dt.Columns.Add(COL_VWZ);
            // The mandate column is added only when mbGutschrift is false. Zeile checks the same
            // flag before writing COL_MND, so both places must stay in step.
            if (!mbGutschrift) dt.Columns.Add(COL_MND);
            dt.Columns.Add(COL_DAT);
            grdDaten.Init(dt, true);
            // Extended selection lets the user mark several rows with Shift or Ctrl; Uebernehmen
            // takes all marked rows.
            grdDaten.SelectionMode = System.Windows.Controls.DataGridSelectionMode.Extended;

            // The file button exists only in Datei mode. Its "datei" key opens the file dialog
            // again and replaces the loaded file.
            if (mModus == clsSammel.eSammelSentModus.Datei) tbUnten.Add("_Datei ...", "datei");
            tbUnten.Add("_Alle markieren", "all");
            tbUnten.Add("_Übernehmen", "ok");
            tbUnten.Add("Abbrechen", "cancel");

            switch (mModus)
            {
                case clsSammel.eSammelSentModus.Termin:
                    Title = "Wiederkehrende Zahlungen übernehmen";
                    LadeZahlungen();
                    break;
                case clsSammel.eSammelSentModus.Datei:
                    Title = "Aufträge aus Datei übernehmen";
                    head.Title = "Bitte wählen Sie eine SEPA-XML-Datei aus.";
                    // Stays disabled until a file has been read; Fertig enables it once there is
                    // at least one row.
                    tbUnten.Button("ok").IsEnabled = false;
                    // The file dialog opens only after the window has loaded, so it is shown with
                    // this window as owner (ShowDialog(this)).
                    Loaded += (s, e) => WaehleDatei();
                    break;
                default:
                    Title = "Einzelaufträge übernehmen";
                    LadeAuftraege();
                    break;
            }
        }
        #endregion

        #region Daten anzeigen
        /// <summary>Offene Einzelaufträge des Kontos (ohne Sammelauftrag) der passenden Art.</summary>
        private void LadeAuftraege()
        {
            grdDaten.Clear();
            int row = 0;
            // Only type and account are filtered in SQL. Collective membership and Kennung are
            // checked row by row in the loop below.
            string sql = "SELECT * FROM Aufträge WHERE Typ = " + BanCoKonstanten.AUFT_TYP_OFFEN.ToString() +
                         " AND KontoID = " + mKontoID.ToString() + " ORDER BY ID";
            using (RecordSet rs = new RecordSet(sql, User.Db))
            {
                rs.MoveFirst();
                while (!rs.EOF)
                {
                    // A row is kept only if it is not yet in a collective order (SammelID 0) and
                    // its Kennung is in the list for the kind. Example: HKCCS passes for a
                    // collective transfer, HKDSE for a collective debit. Array.IndexOf returns -1
                    // when there is no match.
                    if (rs.GetLong("SammelID") == 0 && Array.IndexOf(mbGutschrift ? KENNUNG_GUT : KENNUNG_LAS, rs.GetValue("Kennung")) >= 0)
                    {
                        // row only increments for kept rows, so grid rows stay contiguous. The row
                        // data is the Aufträge ID that AusAuftrag later reads and deletes.
                        Zeile(row++, rs.GetLong("ID"), rs.GetValue("Name"), rs.GetValue("EmpfKonto"), rs.GetValue("EmpfBLZ"),
                              rs.GetValue("Betrag"), rs.GetValue("Vwz"), rs.GetValue("MandatsRef"), rs.GetValue("AusfDatum"));
                    }
                    rs.MoveNext();
                }
            }
            Fertig(row, "offene Einzelaufträge");
        }

        /// <summary>Aktive wiederkehrende Zahlungen der passenden Art, nach dem nächsten Termin.</summary>
        private void LadeZahlungen()
        {
            grdDaten.Clear();
            int row = 0;
            int typ = mbGutschrift ? BanCoKonstanten.ZAHL_TYP_GUT : BanCoKonstanten.ZAHL_TYP_LAS;
            // Only payments with Flags = 0 of the matching type are listed, soonest NextTermin
            // first and ties by ID. The row data is the Zahlungen ID that AusZahlung queries
            // again.
            using (RecordSet rs = new RecordSet(SqlZahlung() + " WHERE Z.Typ = " + typ.ToString() + " AND Z.Flags = 0 ORDER BY Z.NextTermin, Z.ID", User.Db))
            {
                rs.MoveFirst();
                while (!rs.EOF)
                {
                    Zeile(row++, rs.GetLong("ID"), rs.GetValue("EName"), rs.GetValue("EKonto"), rs.GetValue("EBLZ"),
                          rs.GetValue("Betrag"), rs.GetValue("Vwz"), rs.GetValue("MandatsRef"), rs.GetValue("NextTermin"));
                    rs.MoveNext();
                }
            }
            Fertig(row, "wiederkehrende Zahlungen");
        }

        private static string SqlZahlung()
        {
            // The recipient columns are aliased (EName, EKonto, EBLZ) so they cannot collide with
            // columns of Z.*, which are read under their own names.
            return "SELECT Z.*, E.Name AS EName, E.KontoNummer AS EKonto, E.Bankleitzahl AS EBLZ FROM Zahlungen Z INNER JOIN Empfänger E ON E.ID = Z.EmpfID";
        }

        /// <summary>Liest eine SEPA-XML-Datei (pain.001 oder pain.008) und zeigt ihre Aufträge.</summary>
        private void WaehleDatei()
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Title = "SEPA-Datei öffnen";
            dlg.Filter = "SEPA-XML-Dateien (*.xml)|*.xml|Alle Dateien (*.*)|*.*";
            // On cancel nothing changes: the grid and mDatei keep their previous content.
            if (dlg.ShowDialog(this) != true) return;
            try
            {
                MibelixSepa sepa = new MibelixSepa(File.ReadAllText(dlg.FileName));
                // The file's orders are indexed by kind. andere holds the opposite kind and is
                // used only for the warning below.
                List<MibelixAuftrag> andere = sepa.Auftraege[mbGutschrift ? (int)mibelixGutLastKennung.mibelixParserLastschrift : (int)mibelixGutLastKennung.mibelixParserGutschrift];
                // mDatei is replaced before the grid is redrawn. Row data of earlier rows would
                // otherwise point into the new list, which is why the grid is cleared next.
                mDatei = sepa.Auftraege[mbGutschrift ? (int)mibelixGutLastKennung.mibelixParserGutschrift : (int)mibelixGutLastKennung.mibelixParserLastschrift];
                // The warning appears only when the file holds orders of the other kind only.
                // Example: a direct debit file with 3 orders, opened for a collective transfer,
                // gives mDatei 0 and andere 3. The message is shown, and Fertig then reports none.
                if (mDatei.Count == 0 && andere.Count > 0)
                    MessageBox.Show("Die Datei enthält " + (mbGutschrift ? "Lastschriften" : "Überweisungen") + ", der Sammelauftrag ist eine " +
                                    (mbGutschrift ? "Sammelüberweisung." : "Sammellastschrift."), Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                grdDaten.Clear();
                for (int i = 0; i < mDatei.Count; i++)
                {
                    MibelixAuftrag a = mDatei[i];
                    // Here the row data is the index i into mDatei, not a database ID. AusDatei
                    // uses it to look up the order.
                    Zeile(i, i, a.Empfaenger, a.GegenKonto.IBAN, a.GegenKonto.BIC, a.Betrag.Wert, a.Verwendungszweck,
                          Mandat(a), a.AusfDatum);
                }
                Fertig(mDatei.Count, "Aufträge in " + Path.GetFileName(dlg.FileName));
            }
            catch (Exception ex)
            {
                // Any exception from reading or parsing the file is shown with its full text, and
                // the dialog stays open.
                MessageBox.Show(clsSammel.MB_FEHLER + ex.ToString(), Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void Zeile(int row, int ID, string Name, string Konto, string BLZ, string Betrag, string Vwz, string Mandat, string Datum)
        {
            // The grid grows one row per call, so rows must be written in order starting at 0
            // after Clear.
            grdDaten.Rows = row + 1;
            grdDaten.SetText(row, COL_NAM, Name);
            grdDaten.SetText(row, COL_KTO, Konto);
            grdDaten.SetText(row, COL_BLZ, BLZ);
            grdDaten.SetText(row, COL_BET, MibelixProcs.FormatBetragOut(Betrag));
            // Line breaks and tabs are flattened so the purpose fits one grid line. Example:
            // "Rechnung\r\n123" is shown as "Rechnung 123".
            grdDaten.SetText(row, COL_VWZ, Vwz.Replace("\r", "").Replace("\n", " ").Replace("\t", " "));
            // The mandate value may hold reference, date and sequence separated by tabs (see
            // Mandat). Only the first part, the reference, is shown.
            if (!mbGutschrift) grdDaten.SetText(row, COL_MND, Mandat.Split('\t')[0]);
            // A value of exactly 8 characters is converted with ConvHbci2DateString; any other
            // length is shown unchanged.
            grdDaten.SetText(row, COL_DAT, Datum.Length == 8 ? MibelixProcs.ConvHbci2DateString(Datum) : Datum);
            // The value stored here is what SelectedRows returns in Uebernehmen.
            grdDaten.SetRowData(row, ID);
        }

        private void Fertig(int Anzahl, string Was)
        {
            // The grid is bound only once, after all rows are written.
            grdDaten.SetItemSource();
            head.Title = Anzahl > 0 ? Anzahl.ToString() + " " + Was + " - markieren Sie die Aufträge, die in den Sammelauftrag übernommen werden sollen."
                                    : "Es sind keine " + Was + " vorhanden.";
            // With no rows, both "Übernehmen" and "Alle markieren" are disabled.
            tbUnten.Button("ok").IsEnabled = Anzahl > 0;
            tbUnten.Button("all").IsEnabled = Anzahl > 0;
        }

        /// <summary>Mandatsreferenz wie in SammelEinzel: Referenz, Datum und Sequenz mit Tab getrennt.</summary>
        private static string Mandat(MibelixAuftrag a)
        {
            // With no reference the result is "" rather than two bare tabs, so empty mandates stay
            // empty in SammelEinzel.
            if (string.IsNullOrEmpty(a.Mandatsref)) return "";
            // Example: reference "M1" becomes "M1", a tab, DtOfSgntr, a tab, SequenceTyp. Zeile
            // shows only "M1".
            return a.Mandatsref + "\t" + a.DtOfSgntr + "\t" + a.SequenceTyp;
        }
        #endregion

        #region Übernehmen
        /// <summary>Schreibt die markierten Aufträge als Einzelaufträge in den Sammelauftrag.</summary>
        private bool Uebernehmen()
        {
            // These are the row data values, meaning database IDs in the Einzel and Termin modes
            // and mDatei indexes in the Datei mode.
            List<int> IDs = grdDaten.SelectedRows;
            if (IDs.Count == 0)
            {
                MessageBox.Show("Bitte markieren Sie die Aufträge, die übernommen werden sollen.", Title, MessageBoxButton.OK, MessageBoxImage.Information);
                return false;
            }
            // Without a current collective order nothing is written, and no message is shown.
            if (mSammelID < 1) return false;
            int anz = 0;
            try
            {
                // New rows are numbered from the highest existing ID upward. nextID advances only
                // when a row was written, so IDs have no gaps. Example: last ID 40 and three
                // marked orders of which one no longer exists gives new IDs 41 and 42.
                int nextID = clsDb.FindLastID("SammelEinzel");
                // ID = 0 yields an empty record set, used only to append rows through AddNew and
                // Update.
                using (RecordSet rsZ = new RecordSet("SELECT * FROM SammelEinzel WHERE ID = 0", User.Db))
                {
                    foreach (int ID in IDs)
                    {
                        bool ok;
                        switch (mModus)
                        {
                            case clsSammel.eSammelSentModus.Termin: ok = AusZahlung(rsZ, ID, nextID + 1); break;
                            case clsSammel.eSammelSentModus.Datei: ok = AusDatei(rsZ, ID, nextID + 1); break;
                            default: ok = AusAuftrag(rsZ, ID, nextID + 1); break;
                        }
                        if (ok)
                        {
                            nextID++;
                            anz++;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception ends the loop. Rows written before it stay in place and are counted
                // in anz, so the details below are still updated for them.
                MessageBox.Show(clsSammel.MB_FEHLER + ex.ToString(), Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            if (anz > 0)
            {
                // The collective order's details are recalculated after any success. Only Einzel
                // mode removes orders from the order list, so only then is the order count display
                // refreshed.
                clsSammel.UpdateSammelDetails(mSammelID);
                if (mModus == clsSammel.eSammelSentModus.Einzel) clsAnzeige.ZeigeAnzahlAufträge();
            }
            return anz > 0;
        }

        private void NeueZeile(RecordSet rsZ, int NewID)
        {
            // Must run before any field is set, because the SetValue calls below fill the row
            // added here.
            rsZ.AddNew();
            rsZ.SetLong("ID", NewID);
            rsZ.SetLong("SammelID", mSammelID);
        }

        /// <summary>Einzelauftrag der Auftragsliste in den Sammelauftrag verschieben.</summary>
        private bool AusAuftrag(RecordSet rsZ, int ID, int NewID)
        {
            using (RecordSet rs = new RecordSet("SELECT * FROM Aufträge WHERE ID = " + ID.ToString(), User.Db))
            {
                rs.MoveFirst();
                // Returns false when the order no longer exists, so no ID is used up.
                if (rs.EOF) return false;
                NeueZeile(rsZ, NewID);
                rsZ.SetValue("Kennung", rs.GetValue("Kennung"));
                rsZ.SetValue("Konto_Empf", rs.GetValue("EmpfKonto"));
                rsZ.SetValue("BLZ_Empf", rs.GetValue("EmpfBLZ"));
                rsZ.SetValue("Name", rs.GetValue("Name"));
                rsZ.SetValue("Betrag", rs.GetValue("Betrag"));
                rsZ.SetValue("Währung", rs.GetValue("Währung"));
                rsZ.SetValue("TextSchl", rs.GetValue("TextSchl"));
                rsZ.SetValue("Vwz", rs.GetValue("Vwz"));
                rsZ.SetValue("Mandatsref", rs.GetValue("MandatsRef"));
                rsZ.SetValue("EndToEndId", rs.GetValue("EndToEndId"));
                rsZ.SetValue("Notiz", rs.GetValue("Notiz"));
                // The source column is KategorieID; the target column is named Kategorie.
                rsZ.SetLong("Kategorie", rs.GetLong("KategorieID"));
                // The copy is saved before the delete below, so an exception from Update stops
                // before the source order is removed.
                rsZ.Update();
            }
            // This delete is what makes the order move into the collective order instead of being
            // copied.
            User.Db.Execute("DELETE FROM Aufträge WHERE ID = " + ID.ToString());
            return true;
        }

        /// <summary>Wiederkehrende Zahlung als Einzelauftrag übernehmen; die Zahlung bleibt.</summary>
        private bool AusZahlung(RecordSet rsZ, int ID, int NewID)
        {
            using (RecordSet rs = new RecordSet(SqlZahlung() + " WHERE Z.ID = " + ID.ToString(), User.Db))
            {
                rs.MoveFirst();
                if (rs.EOF) return false;
                NeueZeile(rsZ, NewID);
                // The Kennung comes from the kind of collective order, not from the payment.
                rsZ.SetValue("Kennung", clsSammel.GetSammelKennung(mbGutschrift, true));
                rsZ.SetValue("Konto_Empf", rs.GetValue("EKonto"));
                rsZ.SetValue("BLZ_Empf", rs.GetValue("EBLZ"));
                rsZ.SetValue("Name", rs.GetValue("EName"));
                rsZ.SetValue("Betrag", rs.GetValue("Betrag"));
                // An empty currency is stored as EUR.
                rsZ.SetValue("Währung", rs.GetValue("Währung") != "" ? rs.GetValue("Währung") : "EUR");
                rsZ.SetValue("TextSchl", rs.GetValue("TextSchl"));
                rsZ.SetValue("Vwz", rs.GetValue("Vwz"));
                rsZ.SetValue("Mandatsref", rs.GetValue("MandatsRef"));
                rsZ.SetValue("EndToEndId", rs.GetValue("EndToEndId"));
                rsZ.SetLong("Kategorie", rs.GetLong("Kategorie"));
                rsZ.Update();
            }
            // The recurring payment itself stays unchanged; only a copy is added.
            return true;
        }

        /// <summary>Auftrag der gelesenen Datei als Einzelauftrag übernehmen.</summary>
        private bool AusDatei(RecordSet rsZ, int Index, int NewID)
        {
            // An index outside mDatei returns false and uses no ID.
            if (Index < 0 || Index >= mDatei.Count) return false;
            MibelixAuftrag a = mDatei[Index];
            NeueZeile(rsZ, NewID);
            rsZ.SetValue("Kennung", clsSammel.GetSammelKennung(mbGutschrift, true));
            rsZ.SetValue("Konto_Empf", a.GegenKonto.IBAN);
            rsZ.SetValue("BLZ_Empf", a.GegenKonto.BIC);
            rsZ.SetValue("Name", a.Empfaenger);
            // The amount text from the file is parsed and written back in the program's standard
            // amount format.
            rsZ.SetValue("Betrag", MibelixProcs.Betrag2String(MibelixProcs.BetragWert(a.Betrag.Wert)));
            rsZ.SetValue("Währung", string.IsNullOrEmpty(a.Betrag.Waehrung) ? "EUR" : a.Betrag.Waehrung);
            rsZ.SetValue("Vwz", a.Verwendungszweck);
            // Stored tab-separated through Mandat, the same form Zeile splits for display.
            rsZ.SetValue("Mandatsref", Mandat(a));
            rsZ.SetValue("EndToEndId", a.EndToEndID);
            rsZ.Update();
            return true;
        }
        #endregion

        #region Ereignisse
        private void tbUnten_Click(string key)
        {
            switch (key)
            {
                case "datei":
                    WaehleDatei();
                    break;
                case "all":
                    grdDaten.SelectAll();
                    break;
                case "ok":
                    // The window closes only if something was taken over. Otherwise it stays open,
                    // for example after the "please mark" message.
                    if (Uebernehmen()) DialogResult = true;
                    break;
                case "cancel":
                    DialogResult = false;
                    break;
            }
        }

        /// <summary>Der Aufrufer liest DialogResult als bool: auch Schließen mit Esc ergibt false.</summary>
        private void MibelixFormBase_Closing(object sender, CancelEventArgs e)
        {
            // A dialog closed with Esc or the title bar still has DialogResult null. Values
            // already set by the buttons are left untouched.
            if (DialogResult == null) DialogResult = false;
        }
        #endregion
    }
}
