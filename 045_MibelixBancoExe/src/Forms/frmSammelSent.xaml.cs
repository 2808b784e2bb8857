/*
 * Lists other batch orders (Sammelaufträge) in a combo box and their single orders (SammelEinzel)
 * in a grid, and lets the user move or copy marked single orders into the current batch, or copy
 * or delete sent batches. The constructor used sets mModus, mbAlle or mAnzeigeID, and Uebernahme
 * derives the window variant from these fields. Init builds the columns and toolbar buttons, fills
 * the combo box with FillSammel and only then sets mbLoaded and fills the grid with ZeigeEinzel.
 * Toolbar keys are dispatched in tbUnten_Click, and Changed reports to the caller whether anything
 * was written.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Serialize;

namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>
    /// Einzelaufträge anderer Sammelaufträge:
    /// Open/Sent (und ohne Modus: offene und gesendete) - markierte Einzelaufträge eines anderen
    /// Sammelauftrags in den aktuellen (clsSammel.gAktSammelID) übernehmen; aus einem offenen
    /// werden sie verschoben, aus einem gesendeten kopiert.
    /// Nothing - gesendete Sammelaufträge verwalten: als neuen offenen kopieren oder löschen.
    /// Mit einer SammelID nur die Einzelaufträge dieses (gesendeten) Sammelauftrags anzeigen.
    /// Changed ist true, wenn sich Sammelaufträge geändert haben.
    /// </summary>
    public partial class frmSammelSent : MibelixFormBase
    {
        #region Felder
        /// <summary>
        /// Column keys under which ZeigeEinzel addresses grid cells; Init adds them in this order,
        /// and COL_MND only for debit orders.
        /// </summary>
        private const string COL_NAM = "Name";
        private const string COL_KTO = "IBAN";
        private const string COL_BLZ = "BIC";
        private const string COL_BET = "Betrag";
        private const string COL_VWZ = "Verwendungszweck";
        private const string COL_MND = "Mandatsreferenz";

        /// <summary>
        /// Stays Nothing unless the first constructor sets it; with mbAlle false and mAnzeigeID 0,
        /// Nothing selects the management variant instead of the transfer.
        /// </summary>
        private clsSammel.eSammelSentModus mModus = clsSammel.eSammelSentModus.Nothing;
        /// <summary>Offene und gesendete Sammelaufträge zur Auswahl (Konstruktor nur mit bGutschrift).</summary>
        private bool mbAlle = false;
        /// <summary>
        /// Decides which batches appear (their Kennung must match credit or debit) and whether the
        /// mandate column exists.
        /// </summary>
        private bool mbGutschrift = true;
        /// <summary>Nur anzeigen: der Sammelauftrag aus der Auftragsliste.</summary>
        private int mAnzeigeID = 0;
        /// <summary>
        /// Target of Uebernehmen, read once from clsSammel.gAktSammelID in Init; FillSammel also
        /// leaves it out of the list, so it cannot be picked as its own source.
        /// </summary>
        private int mSammelID = 0;
        private bool mbChanged = false;
        /// <summary>
        /// Blocks cboSammel_SelectionChanged while FillSammel rebuilds the items, so the grid is
        /// filled once, explicitly, afterwards.
        /// </summary>
        private bool mbLoaded = false;
        #endregion

        #region Konstruktoren
        public frmSammelSent(clsSammel.eSammelSentModus Modus, bool bGutschrift)
        {
            InitializeComponent();
            mModus = Modus;
            mbGutschrift = bGutschrift;
            Init();
        }

        /// <summary>
        /// mModus stays Nothing, but mbAlle makes Uebernahme true and drops the status filter in
        /// FillSammel, so open and sent batches are both offered.
        /// </summary>
        public frmSammelSent(bool bGutschrift)
        {
            InitializeComponent();
            mbAlle = true;
            mbGutschrift = bGutschrift;
            Init();
        }

        /// <summary>
        /// Display-only variant; the credit or debit choice comes from the stored Kennung, so the
        /// columns match the shown batch.
        /// </summary>
        public frmSammelSent(int SammelID)
        {
            InitializeComponent();
            mAnzeigeID = SammelID;
            mbGutschrift = clsSammel.IsGutschriftKennung(clsSammel.GetSammelKennung(SammelID));
            Init();
        }

        /// <summary>true, wenn Einzelaufträge übernommen oder Sammelaufträge kopiert/gelöscht wurden.</summary>
        public bool Changed
        {
            get { return mbChanged; }
        }

        private bool Uebernahme
        {
            // Example: Modus Sent, mbAlle false, mAnzeigeID 0 gives true; Modus Nothing with the
            // same values gives false (management); any mAnzeigeID above 0 gives false.
            get { return mAnzeigeID == 0 && (mbAlle || mModus == clsSammel.eSammelSentModus.Open || mModus == clsSammel.eSammelSentModus.Sent); }
        }

        private void Init()
        {
            Background = BralaLia.Serializer.Colors.Farben.GetColor(BanCoColors.eColors.MibelixGraue2);
            tbUnten.Background = Background;
            Owner = Global.MainWin;
            mSammelID = clsSammel.gAktSammelID;

            DataTable dt = new DataTable();
            dt.Columns.Add(COL_NAM);
            dt.Columns.Add(COL_KTO);
            dt.Columns.Add(COL_BLZ);
            dt.Columns.Add(COL_BET);
            dt.Columns.Add(COL_VWZ);
            // Mandate references exist only for debits, so credit batches get five columns.
            if (!mbGutschrift) dt.Columns.Add(COL_MND);
            grdDaten.Init(dt, true);
            // Extended selection lets several rows be marked for Uebernehmen or selected at once
            // with "all".
            grdDaten.SelectionMode = DataGridSelectionMode.Extended;

            // Three variants: transfer, management of sent batches, and read-only display of one
            // batch; each adds only its own button keys.
            if (Uebernahme)
            {
                Title = "Einzelaufträge aus " + (mbAlle ? "anderen" : (mModus == clsSammel.eSammelSentModus.Open ? "offenen" : "gesendeten")) + " Sammelaufträgen übernehmen";
                tbUnten.Add("_Alle markieren", "all");
                tbUnten.Add("_Übernehmen", "ok");
                tbUnten.Add("Abbrechen", "cancel");
            }
            else if (mAnzeigeID == 0)
            {
                Title = "Gesendete Sammelaufträge verwalten";
                tbUnten.Add("_Kopieren", "copy");
                tbUnten.Add("_Löschen", "delete");
                tbUnten.Add("Schließen", "cancel");
            }
            else
            {
                Title = "Gesendeter Sammelauftrag";
                tbUnten.Add("Schließen", "cancel");
            }

            // FillSammel runs before mbLoaded is set, so selecting the first item does not yet
            // fill the grid; ZeigeEinzel then runs once.
            FillSammel();
            mbLoaded = true;
            ZeigeEinzel();
        }
        #endregion

        #region Daten
        /// <summary>Auswahl der Sammelaufträge; Tag ist die ID (int) wie bei clsSammel.FillSammelCbo.</summary>
        private void FillSammel()
        {
            cboSammel.Items.Clear();
            string sql = "SELECT * FROM Sammelaufträge WHERE ";
            if (mAnzeigeID > 0) sql += "ID = " + mAnzeigeID.ToString();
            else
            {
                // Batches of type SAMMEL_TYP_BESTAND and the current target batch are never
                // listed.
                sql += "Typ <> " + BanCoKonstanten.SAMMEL_TYP_BESTAND + " AND ID <> " + mSammelID.ToString();
                if (!mbAlle)
                    sql += " AND Status = " + ((int)(mModus == clsSammel.eSammelSentModus.Open ? clsSammel.eStatus.Offen : clsSammel.eStatus.Gesendet)).ToString();
                // The account filter applies only when a batch account is set and the user is not
                // viewing all accounts.
                if (clsSammel.gAktKontoID > 0 && !User.AlleKonten) sql += " AND KontoID = " + User.AktivKontoId.ToString();
            }
            // Sorted by status first, then newest date and highest ID, so the first item selected
            // below is the most recent of the lowest status.
            using (RecordSet rs = new RecordSet(sql + " ORDER BY Status, Datum DESC, ID DESC", User.Db))
            {
                rs.MoveFirst();
                while (!rs.EOF)
                {
                    // In list modes a batch must match the credit or debit kind and have a
                    // non-blank name; the display variant takes its single row as it is.
                    if (mAnzeigeID > 0 || (clsSammel.IsGutschriftKennung(rs.GetValue("Kennung")) == mbGutschrift && rs.GetValue("Name").Trim() != ""))
                    {
                        // The execution date is preferred over the creation date; only an
                        // eight-character value is converted and shown.
                        string dat = rs.GetValue("AusfDatum") != "" ? rs.GetValue("AusfDatum") : rs.GetValue("Datum");
                        ComboBoxItem cbi = new ComboBoxItem();
                        cbi.Content = rs.GetValue("Name") + "  (" + (rs.GetLong("Status") == (int)clsSammel.eStatus.Offen ? "offen" : "gesendet") +
                                      (dat.Length == 8 ? ", " + MibelixProcs.ConvHbci2DateString(dat) : "") + ", " + rs.GetLong("Anzahl").ToString() +
                                      " Aufträge, " + MibelixProcs.FormatBetragOut(rs.GetValue("Betrag").Replace(":", "")) + " " + rs.GetValue("Währung") + ")";
                        // AuswahlID reads the ID back from Tag.
                        cbi.Tag = rs.GetLong("ID");
                        cboSammel.Items.Add(cbi);
                    }
                    rs.MoveNext();
                }
            }
            // In the display variant the combo box stays disabled, because it holds just one
            // batch.
            cboSammel.IsEnabled = mAnzeigeID == 0 && cboSammel.Items.Count > 0;
            if (cboSammel.Items.Count > 0) cboSammel.SelectedIndex = 0;
            // Each button is checked for null because only some variants add it; without any batch
            // nothing can be marked, transferred, copied or deleted.
            if (tbUnten.Button("all") != null) tbUnten.Button("all").IsEnabled = cboSammel.Items.Count > 0;
            if (tbUnten.Button("ok") != null) tbUnten.Button("ok").IsEnabled = cboSammel.Items.Count > 0;
            if (tbUnten.Button("copy") != null) tbUnten.Button("copy").IsEnabled = cboSammel.Items.Count > 0;
            if (tbUnten.Button("delete") != null) tbUnten.Button("delete").IsEnabled = cboSammel.Items.Count > 0;
        }

        private int AuswahlID
        {
            get
            {
                ComboBoxItem cbi = cboSammel.SelectedItem as ComboBoxItem;
                // 0 means no selection; every caller treats a value below 1 as nothing to do.
                return cbi == null ? 0 : (int)cbi.Tag;
            }
        }

        private void ZeigeEinzel()
        {
            grdDaten.Clear();
            int ID = AuswahlID;
            int row = 0;
            if (ID > 0)
            {
                using (RecordSet rs = new RecordSet("SELECT * FROM SammelEinzel WHERE SammelID = " + ID.ToString() + " ORDER BY ID", User.Db))
                {
                    rs.MoveFirst();
                    while (!rs.EOF)
                    {
                        // The grid grows one row per record, so row ends as the count shown in the
                        // header.
                        grdDaten.Rows = row + 1;
                        grdDaten.SetText(row, COL_NAM, rs.GetValue("Name"));
                        grdDaten.SetText(row, COL_KTO, rs.GetValue("Konto_Empf"));
                        grdDaten.SetText(row, COL_BLZ, rs.GetValue("BLZ_Empf"));
                        grdDaten.SetText(row, COL_BET, MibelixProcs.FormatBetragOut(rs.GetValue("Betrag")));
                        // Line breaks and tabs are flattened so the purpose text fits in one grid
                        // line.
                        grdDaten.SetText(row, COL_VWZ, rs.GetValue("Vwz").Replace("\r", "").Replace("\n", " ").Replace("\t", " "));
                        // Only the part before the first tab is the reference shown.
                        if (!mbGutschrift) grdDaten.SetText(row, COL_MND, rs.GetValue("Mandatsref").Split('\t')[0]);
                        // The row data is the SammelEinzel ID that grdDaten.SelectedRows returns
                        // to Uebernehmen.
                        grdDaten.SetRowData(row, rs.GetLong("ID"));
                        row++;
                        rs.MoveNext();
                    }
                }
            }
            grdDaten.SetItemSource();
            if (cboSammel.Items.Count == 0)
                head.Title = "Es sind keine passenden Sammelaufträge vorhanden.";
            else if (Uebernahme)
                head.Title = row.ToString() + " Einzelaufträge - markieren Sie die Einzelaufträge, die in den aktuellen Sammelauftrag übernommen werden sollen.";
            else
                head.Title = row.ToString() + " Einzelaufträge";
        }
        #endregion

        #region Aktionen
        /// <summary>
        /// Markierte Einzelaufträge in den aktuellen Sammelauftrag; aus einem offenen Sammelauftrag
        /// verschoben, aus einem gesendeten kopiert.
        /// </summary>
        private void Uebernehmen()
        {
            int QuellID = AuswahlID;
            List<int> IDs = grdDaten.SelectedRows;
            // Without a source or target batch nothing is done, not even a message.
            if (QuellID < 1 || mSammelID < 1) return;
            if (IDs.Count == 0)
            {
                MessageBox.Show("Bitte markieren Sie die Einzelaufträge, die übernommen werden sollen.", Title, MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            try
            {
                // The source's current status in the database decides: open means move (delete
                // afterwards), sent means copy.
                bool bVerschieben = clsSammel.GetFieldValue("Sammelaufträge", "Status", "ID", QuellID.ToString()) == ((int)clsSammel.eStatus.Offen).ToString();
                // New IDs are counted up from the last existing one; example: last ID 120 and
                // three marked rows give 121, 122 and 123.
                int nextID = clsDb.FindLastID("SammelEinzel");
                // This record set only serves to append new rows with AddNew and Update.
                using (RecordSet rsZ = new RecordSet("SELECT * FROM SammelEinzel WHERE ID = 0", User.Db))
                {
                    foreach (int ID in IDs)
                    {
                        // The SammelID condition skips rows that do not belong to the source;
                        // continue then also skips the delete and mbChanged.
                        using (RecordSet rs = new RecordSet("SELECT * FROM SammelEinzel WHERE ID = " + ID.ToString() + " AND SammelID = " + QuellID.ToString(), User.Db))
                        {
                            rs.MoveFirst();
                            if (rs.EOF) continue;
                            rsZ.AddNew();
                            rsZ.SetLong("ID", ++nextID);
                            rsZ.SetLong("SammelID", mSammelID);
                            rsZ.SetValue("Kennung", rs.GetValue("Kennung"));
                            rsZ.SetValue("Konto_Empf", rs.GetValue("Konto_Empf"));
                            rsZ.SetValue("BLZ_Empf", rs.GetValue("BLZ_Empf"));
                            rsZ.SetValue("Name", rs.GetValue("Name"));
                            rsZ.SetValue("Betrag", rs.GetValue("Betrag"));
                            rsZ.SetValue("Währung", rs.GetValue("Währung"));
                            rsZ.SetValue("TextSchl", rs.GetValue("TextSchl"));
                            rsZ.SetValue("Vwz", rs.GetValue("Vwz"));
                            rsZ.SetValue("Mandatsref", rs.GetValue("Mandatsref"));
                            rsZ.SetValue("EndToEndId", rs.GetValue("EndToEndId"));
                            rsZ.SetValue("Notiz", rs.GetValue("Notiz"));
                            rsZ.SetLong("Kategorie", rs.GetLong("Kategorie"));
                            rsZ.Update();
                        }
                        // The source row is deleted only after its copy has been written.
                        if (bVerschieben) User.Db.Execute("DELETE FROM SammelEinzel WHERE ID = " + ID.ToString());
                        mbChanged = true;
                    }
                }
                // Totals are recomputed for the source only when rows left it, and always for the
                // target.
                if (bVerschieben) clsSammel.UpdateSammelDetails(QuellID);
                clsSammel.UpdateSammelDetails(mSammelID);
            }
            catch (Exception ex)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + ex.ToString(), Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            // The window closes after at least one row was transferred, also when a later row
            // failed.
            if (mbChanged) Close();
        }

        /// <summary>Gesendeten Sammelauftrag als neuen offenen Sammelauftrag kopieren.</summary>
        private void Kopieren()
        {
            int ID = AuswahlID;
            if (ID < 1) return;
            // A result below 1 means no copy was made, so Changed stays unchanged and no message
            // appears.
            int newID = clsSammel.CopySammel(ID, "", "");
            if (newID < 1) return;
            mbChanged = true;
            clsAnzeige.ZeigeAnzahlSammelAuftr();
            MessageBox.Show("Es wurde der offene Sammelauftrag '" + clsSammel.GetFieldValue("Sammelaufträge", "Name", "ID", newID.ToString()) + "' angelegt.",
                            Title, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>Gesendeten Sammelauftrag mit seinen Einzelaufträgen löschen.</summary>
        private void Loeschen()
        {
            int ID = AuswahlID;
            if (ID < 1) return;
            if (MessageBox.Show("Möchten Sie den gesendeten Sammelauftrag '" + clsSammel.GetFieldValue("Sammelaufträge", "Name", "ID", ID.ToString()) +
                                "' mit seinen Einzelaufträgen wirklich löschen?", Title, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) return;
            try
            {
                // The single orders are deleted before their batch, so none remain without a batch
                // when the second statement fails.
                User.Db.Execute("DELETE FROM SammelEinzel WHERE SammelID = " + ID.ToString());
                User.Db.Execute("DELETE FROM Sammelaufträge WHERE ID = " + ID.ToString());
                mbChanged = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + ex.ToString(), Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            // The list is rebuilt under the mbLoaded guard, so the grid is filled once, for the
            // new first item or empty.
            mbLoaded = false;
            FillSammel();
            mbLoaded = true;
            ZeigeEinzel();
        }
        #endregion

        #region Ereignisse
        private void cboSammel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!mbLoaded) return;
            ZeigeEinzel();
        }

        private void tbUnten_Click(string key)
        {
            // The keys are those Init passed to tbUnten.Add; keys of buttons not added in this
            // variant never arrive.
            switch (key)
            {
                case "all":
                    grdDaten.SelectAll();
                    break;
                case "ok":
                    Uebernehmen();
                    break;
                case "copy":
                    Kopieren();
                    break;
                case "delete":
                    Loeschen();
                    break;
                case "cancel":
                    Close();
                    break;
            }
        }
        #endregion
    }
}
