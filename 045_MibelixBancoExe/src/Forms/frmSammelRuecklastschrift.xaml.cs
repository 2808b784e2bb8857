/*
 * Shows an account's postings beside the account's collective direct-debit orders and their single
 * debits, so postings can be marked done or linked to one single debit. Choosing an account, a
 * posting type or a date range reloads the postings grid from Umsätze; choosing an account also
 * reloads the batch grid from SammelAufträge, and clicking a batch loads its SammelEinzel entries
 * into the third grid. Each posting's Ruecklastschrift value is mirrored as a row object keyed by
 * posting ID: zero means not done, -1 means done, and a positive value is the ID of the linked
 * single debit. The grid that has focus, kept in iFocus, decides which toolbar buttons, popup menu
 * and keyboard shortcuts apply. A stateful search walks batches and then their entries across
 * repeated presses.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data;
using Mibelix.Banco.Db;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Option;

namespace Mibelix.Banco.Exe.Forms
{
    public partial class frmSammelRuecklastschrift : Mibelix.Banco.Exe.Forms.MibelixFormBase
    {
        #region Spaltenbezeichnungen
        /// <summary>
        /// Grid column captions. COL_KAT, COL_NAM, COL_NTZ and COL_BET are also read as field names
        /// from the record sets, so renaming them changes the queried fields as well.
        /// </summary>
        private const string COL_ERL = "Erledigt";
        private const string COL_DAT = "Buchung";
        private const string COL_WRT = "Wert";
        private const string COL_KAT = "Kategorie";
        private const string COL_NAM = "Name";
        private const string COL_VWZ = "Verwendungszweck";
        private const string COL_NTZ = "Notiz";
        private const string COL_BET = "Betrag";
        private const string COL_SLD = "Saldo";
        #endregion
        #region Focuslevels
        /// <summary>
        /// Values for iFocus, naming the grid the user last clicked. tbUnten_Popup and ShowButtons
        /// compare against them.
        /// </summary>
        private const int F_UMS = 0;
        private const int F_SAM = 1;
        private const int F_EIN = 2;
        #endregion
        /// <summary>
        /// Starts at F_UMS, so before any click the postings popup menu is the one offered.
        /// </summary>
        private int iFocus = 0;
        /// <summary>
        /// The next five fields hold the search position between presses of btnSuche: batch row,
        /// current single-debit ID, current batch ID, whether the batch row itself is still to be
        /// checked, and the open single-debit record set. txtSuche_PreviewKeyDown resets them.
        /// </summary>
        private int mRowSammel = 0;
        private int mEinzelID = 0;
        private int mSammelID = 0;
        private Boolean mbSucheSammel = true;
        private RecordSet mRSSuche = null;
        private int mKontoID = 0;
        /// <summary>
        /// Stays false until the grids are initialised, so selection-change handlers that fire
        /// while the controls are being filled do not query the database.
        /// </summary>
        private Boolean mbloaded = false;

        #region Initialize

        public frmSammelRuecklastschrift()
        {
            InitializeComponent();
            Init();
        }

        /// <summary>
        /// Order matters here. The account combo is filled before mbloaded is set, so its selection
        /// event only sets mKontoID. Once the grids exist, the batches are loaded,
        /// bereich_SelectionChanged loads the postings, and grdUms_GridClicked switches the toolbar
        /// back to the postings set that ZeigeSammelAuftraege had replaced.
        /// </summary>
        private void Init(Boolean bKonto = true)
        {
            rueck.Init(spDock, spHeader);
            Owner = Global.MainWin;
            User.Konten.Anzeige(cboKonto, false, mibelixKontoTyp.alfgirokonto, BralaLia.mibelixRights.urlasttraegerbearbeiten);
            FillToolBar();
            grdUms.Init(MibelixGridBase.eModus.Rueck_SammelUms);
            grdSammel.Init(MibelixGridBase.eModus.Rueck_Sammel);
            grdEinzel.Init(MibelixGridBase.eModus.Rueck_SammelEinzel);
            grdSammel.SelectionMode = System.Windows.Controls.DataGridSelectionMode.Single;
            ShowButtons(true);
            // Restores the date range saved by bereich_SelectionChanged. It runs before mbloaded
            // is set, so no load is triggered yet.
            bereich.BereichNumber = Option.BralaLia.Setting.Rueck_Bereich;
            mbloaded = true;
            ZeigeSammelAuftraege();
            bereich_SelectionChanged();
            grdUms_GridClicked(0, 0);
        }

        private void FillToolBar()
        {
            tbUnten.Add("_Zuordnen", "zuord", "ok");
            tbUnten.Add("_Löschen", "delete", "delete");
            tbUnten.Add("_Erledigt", "erledigt", "ok");
            tbUnten.Add("_Nicht erledigt", "nerledigt", "cancel");
            tbUnten.Add("_Drucken", "print", "druck");
            tbUnten.AddPopup("_Mehr ...", "zusatz");
            tbUnten.Add("_Schließen",  "cancel");
        }
        #endregion

        #region Daten

        /// <summary>
        /// Rebuilds the postings grid for mKontoID and the chosen date range. Ordinary postings
        /// become outline level 1, and each split posting is followed by its UmsZusatz parts at
        /// level 2. Hidden postings become a single merged placeholder row at level 0.
        /// </summary>
        private void zeigeUmsaetze(Boolean bSelect = true)
        {
            int n = 0;
            // Both dates are converted to the HBCI string form so they can be compared as strings
            // with Buchungsdatum.
            string da1 = Mibelix.Banco.Procs.MibelixProcs.ConvDateString2Hbci(bereich.DatumVon);
            string da2 = Mibelix.Banco.Procs.MibelixProcs.ConvDateString2Hbci(bereich.DatumBis);
            string erw = "";
            Boolean HideBuchung = false;
            Boolean bvwz = BralaLia.Flag.UmsVwzKurz;
            Boolean bname = BralaLia.Flag.UmsNameKurz;
            string[] vwz;
            string[] NameSpl;
            // The balance column is filled only when the user holds the display right for this
            // account; otherwise the no-show placeholder is written.
            Boolean bshowSaldo = BralaLia.Rechte.HasRight(BralaLia.mibelixRights.urumsanzeige,mKontoID);

            grdUms.Clear();

            try
            {
                string sql = "SELECT * FROM Umsätze where " +
                           "[KontoID] = " + mKontoID.ToString() + " AND " +
                           "[Buchungsdatum] >= '" + da1 + "' AND [Buchungsdatum] <= '" + da2 + "'";
                // Index 0 shows all postings with the listed GV codes, index 1 only those among
                // them that are not yet done, and index 2 every posting already marked or linked,
                // whatever its code. Any other index adds no filter.
                switch (cboTyp.SelectedIndex)
                {
                    case 0:
                        sql += " AND ([GVCode] = '009' or [GVCode] = '109')";
                        break;
                    case 1:
                        sql += " AND [Ruecklastschrift] = 0 AND ([GVCode] = '009' or [GVCode] = '109')";
                        break;
                    case 2:
                        sql += " AND [Ruecklastschrift] <> 0";
                        break;
                }
                sql += " ORDER BY [BuchungsID]";

                using (RecordSet rs = new RecordSet(sql, User.Db))
                {
                    rs.MoveFirst();
                    while (!rs.EOF)
                    {
                        // When UmsDoHide reports the posting as hidden, only the placeholder row
                        // is written and the posting gets no row data.
                        HideBuchung = clsHbSubs.UmsDoHide(out erw);
                        grdUms.Rows = n + 1;

                        if (HideBuchung)
                        {
                            grdUms.MergeRow(n, Grids.Global.UMS_HIDE_TEXT);
                            grdUms.SetOutlineLevel(n, 0);
                            n++;
                        }
                        else
                        {
                            grdUms.SetBool(n, COL_ERL, rs.GetLong("Ruecklastschrift")!=0);

                            grdUms.SetText(n, COL_DAT, rs.GetValue("Buchungsdatum"));
                            grdUms.SetText(n, COL_WRT, rs.GetValue("Wertstellungsdatum"));
                            // Bit 2 of EditStatus marks a split posting. Its category reads
                            // "(Splitbuchung)", and its parts are added below it further down.
                            if ((rs.GetLong("EditStatus") & 2) == 2) grdUms.SetText(n, COL_KAT, "(Splitbuchung)");
                            else grdUms.SetText(n, COL_KAT, rs.GetValue(COL_KAT));
                            // Name and VWZ hold tab-separated segments. With the short-display
                            // flag only the first segment is shown, otherwise all are joined by
                            // spaces: "Meier\tGmbH" becomes "Meier" or "Meier GmbH".
                            NameSpl = rs.GetValue(COL_NAM).Split('\t');
                            if (bname)
                            {
                                if (NameSpl != null) grdUms.SetText(n, COL_NAM, NameSpl[0]);
                            }
                            else grdUms.SetText(n, COL_NAM, string.Join(" ", NameSpl));


                            vwz = rs.GetValue("VWZ").Split('\t');
                            if (bvwz)
                            {
                                grdUms.SetText(n, COL_VWZ, vwz[0]);
                            }
                            else grdUms.SetText(n, COL_VWZ, string.Join(" ", vwz));

                            grdUms.SetText(n, COL_NTZ, rs.GetValue(COL_NTZ));
                            grdUms.SetText(n, COL_BET, rs.GetValue(COL_BET).Trim());
                            if (bshowSaldo) grdUms.SetText(n, COL_SLD, rs.GetValue("SaldoNach"));
                            else grdUms.SetText(n, COL_SLD, Grids.Global.BETRAG_NO_SHOW);
                            grdUms.SetOutlineLevel(n, 1);
                            // The row data is the posting ID. The row object, keyed by that ID, is
                            // the Ruecklastschrift value that ShowPopupUms and ZeigeZuordnung read
                            // back.
                            grdUms.SetRowData(n, rs.GetLong("ID"));
                            grdUms.SetRowDataAsObject(rs.GetLong("ID"), rs.GetLong("Ruecklastschrift"));
                            n++;
                            if ((rs.GetLong("EditStatus") & 2) == 2)
                            {
                                // The BuchungsID ties split parts to their posting. Single quotes
                                // are doubled so the value stays a valid SQL string literal.
                                string blgid = rs.GetValue("BuchungsID");
                                using (RecordSet rsZ = new RecordSet("Select * from UmsZusatz where BuchungsID = '" + (blgid ?? "").Replace("'", "''") + "' and KontoID = " + mKontoID.ToString(), User.Db))
                                {
                                    rsZ.MoveFirst();
                                    while (!rsZ.EOF)
                                    {
                                        // Part rows get no row data or row object, and their done
                                        // flag is always shown as unchecked.
                                        grdUms.Rows = n + 1;
                                        grdUms.SetBool(n, COL_ERL, false );
                                        grdUms.SetText(n, COL_DAT, null);
                                        grdUms.SetText(n, COL_WRT, null);
                                        grdUms.SetText(n, COL_KAT, rsZ.GetValue(COL_KAT));
                                        grdUms.SetText(n, COL_NAM, rsZ.GetValue(COL_NAM));
                                        grdUms.SetText(n, COL_VWZ, rsZ.GetValue("VWZ"));
                                        grdUms.SetText(n, COL_BET, rsZ.GetValue(COL_BET));
                                        grdUms.SetText(n, COL_SLD, Grids.Global.BETRAG_NO_SHOW);
                                        grdUms.SetText(n, COL_NTZ, rsZ.GetValue(COL_NTZ));
                                        grdUms.SetOutlineLevel(n, 2);
                                        n++;
                                        rsZ.MoveNext();
                                    }
                                }
                            }
                        }
                        // naechste Zeile mit den Umsatzdaten holen
                        rs.MoveNext();
                    }
                    grdUms.SetItemSource();
                    // The done, not-done and "Mehr" buttons are enabled only when at least one row
                    // was written. The first row becomes current.
                    if (n > 0)
                    {
                        grdUms.Row = 0;
                        this.tbUnten.Button("erledigt").IsEnabled = true;
                        this.tbUnten.Button("nerledigt").IsEnabled = true;
                        this.tbUnten.Button("zusatz").IsEnabled = true;
                    }
                    else
                    {
                        this.tbUnten.Button("erledigt").IsEnabled = false;
                        this.tbUnten.Button("nerledigt").IsEnabled = false;
                        this.tbUnten.Button("zusatz").IsEnabled = false;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + ex.ToString(), "Rücklastschriften: zeigeDaten", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Lists this account's batches that have the listed Kennung values and status 1 or 4,
        /// skipping any account without the right to edit debit orders. The first batch is then
        /// selected and its single debits are loaded.
        /// </summary>
        private void ZeigeSammelAuftraege()
        {
            grdSammel.Clear();
            int n = 0;
            int KontoID = 0;

            string sSQL = "SELECT * FROM SammelAufträge WHERE (Kennung = 'HKSLA' OR Kennung = 'HKSLE' OR Kennung = 'HKDME' OR Kennung = 'HKBME' OR Kennung = 'HKDMC') AND (Status = 1 or status = 4)";
            sSQL += " AND KontoID = " + mKontoID.ToString();
            sSQL += " order by ID asc";

            using (RecordSet rs = new RecordSet(sSQL, User.Db))
            {
                rs.MoveFirst();
                while (!rs.EOF)
                {
                    KontoID = rs.GetLong("KontoID");

                    if (BralaLia.Rechte.HasRight(BralaLia.mibelixRights.urlasttraegerbearbeiten, KontoID))
                    {
                        grdSammel.Rows = n + 1;

                        grdSammel.SetText(n, "Konto", rs.GetLong("KontoID").ToString());
                        grdSammel.SetText(n, COL_NAM, rs.GetValue(COL_NAM));
                        grdSammel.SetText(n, "Aufträge", rs.GetLong("Anzahl").ToString());
                        grdSammel.SetText(n, COL_BET, rs.GetValue(COL_BET));
                        grdSammel.SetText(n, "Ausführungs-Datum", rs.GetValue("AusfDatum"));
                        grdSammel.SetText(n, "Turnus", rs.GetLong("Turnus").ToString());
                        grdSammel.SetText(n, "Gläubiger-ID", rs.GetValue("GläubigerID"));
                        grdSammel.SetText(n, "Sequenz", rs.GetValue("Sequenz"));
                        // The row data is the batch ID, which is passed to ZeigeEinzelDaten,
                        // UpdateSammelDetails and SelectRowWithID.
                        grdSammel.SetRowData(n, rs.GetLong("ID"));

                        n++;
                    }
                    rs.MoveNext();
                }
            }
            grdSammel.SetItemSource();
            if (n > 0)
            {
                grdSammel.Row = 0;
                string name = grdSammel.GetText(0, COL_NAM);
                // The caption of the single-debit panel names the batch whose entries are shown.
                rueck.ItemByKey("einzel").Title = "Im Sammelauftrag '" + name + "' enthaltene Einzelaufträge:";
                clsSammel.ZeigeEinzelDaten(grdEinzel, grdSammel.GetRowData(0), false, false, false);
                // Switches the toolbar to the batch and single-debit buttons, because that grid
                // now shows content.
                ShowButtons(false);
            }
        }
        #endregion

        #region Umsatzauswahl
        private void cboKonto_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // With no selected item, or one that is not a KontoDaten, k.KontoID throws and the
                // catch falls back to the user's active account.
                KontoDaten k = cboKonto.SelectedItem as KontoDaten;
                mKontoID = k.KontoID;
            }
            catch
            {
                mKontoID = User.AktivKontoId;
            }
            if (mbloaded)
            {
                zeigeUmsaetze();
                ZeigeSammelAuftraege();
            }
        }
        #endregion
        #region Fußzeile

        /// <summary>
        /// The "zusatz" key needs no action here because its menu is built by tbUnten_Popup.
        /// </summary>
        private void tbUnten_Click(string key)
        {
            switch (key)
            {
                case "zuord":
                    Zuordnen();
                    break;
                case "erledigt":
                    Erledigt(true);
                    break;
                case "nerledigt":
                    Erledigt(false);
                    break;
                case "delete":
                    DeleteEinzel();
                    break;
                case "print":
                    Drucken();
                    break;
                case "zusatz":
                    break;
                case "cancel":
                    Close();
                    break;
            }

        }

        /// <summary>
        /// Both F_SAM and F_EIN open the single-debit menu. With bGrid false it has no delete or
        /// match entries and is attached to the toolbar.
        /// </summary>
        private void tbUnten_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent)
        {
            switch(iFocus)
            {
                case F_UMS:
                    ShowPopupUms(key, clickEvent, false);
                    break;
                case F_EIN:
                    case F_SAM:
                    ShowPopupEinzel(key, clickEvent, false);
                    break;
            }

        }
        #endregion
        #region Kontext-Menu

        /// <summary>
        /// Builds the single-debit menu, worded in plural when more than one entry is selected. The
        /// grid variant also offers delete and "zuordnen".
        /// </summary>
        private void ShowPopupEinzel(string key, MibelixContextMenu.PopupClickEvent clickEvent, Boolean bGrid = true)
        {
            MibelixContextMenu MyContext = new MibelixContextMenu(clickEvent);

            if (grdEinzel.SelectedRows.Count > 1)
            {
                if (bGrid) 
                {
                    MyContext.AddMenu("Markierte Einzelaufträge aus dem Sammelauftrag löschen", "deleinzel");
                    MyContext.AddSeparator();
                }
                MyContext.AddMenu("Markierte Einzelaufträge als Einzellastschriften erstellen", "einzelauftrag");
                MyContext.AddSeparator();
                MyContext.AddMenu("Markierte Einzelaufträge einem anderen Sammelauftrag hinzufügen", "sammel");
            }
            else
            {
                if (bGrid) 
                {
                    MyContext.AddMenu("Markierten Einzelauftrag aus dem Sammelauftrag löschen", "deleinzel");
                    MyContext.AddSeparator();
                }
                MyContext.AddMenu("Markierten Einzelauftrag als Einzellastschrift erstellen", "einzelauftrag");
                MyContext.AddSeparator();
                MyContext.AddMenu("Markierten Einzelauftrag einem anderen Sammelauftrag hinzufügen", "sammel");
            }
            if (bGrid)
            {
                MyContext.AddSeparator();
                // Matching is enabled only when the current posting row carries a positive ID,
                // exactly one single debit is selected and exactly one posting is selected. This
                // matches the one-to-one link that Zuordnen writes.
                Boolean bok = (grdUms.GetRowData(grdUms.Row) > 0 && grdEinzel.SelectedRows.Count == 1 && grdUms.SelectedRows.Count==1);
                MyContext.AddMenu("Markierten Einzelauftrag der Rückzahlung zuordnen", "zuordnen",bok);
            }
            if (bGrid) grdEinzel.CtxMenu = MyContext.GetContextMenu;
            else tbUnten.SetContextMenu(MyContext.GetContextMenu);
        }

        private void ShowPopupUms(string key, MibelixContextMenu.PopupClickEvent clickEvent, Boolean bGrid = true)
        {
            MibelixContextMenu MyContext = new MibelixContextMenu(clickEvent);

            MyContext.AddMenu("Als 'Erledigt' markieren", "erledigt");
            MyContext.AddSeparator();
            MyContext.AddMenu("Als 'Nicht erledigt' markieren", "nerledigt");
            MyContext.AddSeparator();

            // Reads the current posting's Ruecklastschrift value from its row object. "Zuordnung
            // anzeigen" is enabled only for a positive, linked value: a posting marked done with
            // -1 has nothing to show.
            int rsID = MibelixProcs.StringToInt((grdUms.GetRowDataAsObject (grdUms.GetRowData(grdUms.Row))).ToString());
            Boolean bzuo = (grdUms.SelectedRows.Count == 1 && rsID > 0);
            MyContext.AddMenu("Zuordnung anzeigen", "zeigezuordnung", bzuo);
            MyContext.AddSeparator();
            MyContext.AddMenu("Umsätze als csv exportieren", "csv");
            MyContext.AddSeparator();
            MyContext.AddMenu("Drucken", "print");
            if (bGrid) grdUms.CtxMenu = MyContext.GetContextMenu;
            else tbUnten.SetContextMenu(MyContext.GetContextMenu);
            }

        /// <summary>
        /// Handles menu keys from both popup menus, so each key must be unique across them.
        /// </summary>
        private void PopupClick(string key)
        {
            switch (key)
            {
                case "erledigt":
                    Erledigt(true);
                    break;
                case"nerledigt":
                    Erledigt(false);
                    break;
                case "zeigezuordnung":
                    ZeigeZuordnung();
                    break;
                case "zuordnen":
                    Zuordnen();
                    break;
                case "csv":
                    grdUms.ExportCSV(false);
                    break;
                case "print":
                    Drucken();
                    break;
                  case "deleinzel":
                    DeleteEinzel();
                    break;
                case "einzelauftrag":
                    Einzel2Lastschrift();
                    break;
                case "sammel":
                    Einzel2Sammel();
                    break;
            }
        }
        #endregion
        #region Menufunktionen

        private void Drucken()
        {
            // Printing is skipped when the postings grid's RowHeight is below 10.
            if (grdUms.RowHeight < 10) return;
            DruckOptionen dop = new DruckOptionen();
            grdUms.Modus = Grids.MibelixGridBase.eModus.Rueck_SammelUms;

            dop.Querformat = true;
            dop.Bereich = DruckBereich.Alle;
            // The print range is chosen by the user in a dialog, and the returned options replace
            // the ones set above.
            dop = clsDruck.WähleDruckBereich( DruckModus.StandardListe, true, grdUms);
            
            string[] header = new string[5];
            header[0] = "Rücklastschriften:" + cboKonto.Text;
            header[1] = cboTyp.Text; header[2] = bereich.Bereich;
            header[3] = DateTime.Now.ToShortDateString();
            header[4] = DateTime.Now.ToShortTimeString();

            // COL_BET is passed to Druck as the last argument, a column list.
            grdUms.Druck(dop, header, null, clsDruck.GetFooter(), new string[] { COL_BET });
        }


        /// <summary>
        /// Writes -1 (done) or 0 (not done) into Ruecklastschrift for each selected posting, then
        /// updates the row's check state and cached row object. Marking a posting done this way
        /// replaces any single-debit link.
        /// </summary>
        private void Erledigt( Boolean erledigt)
        {
            try
            {
                int status = erledigt ? -1 : 0;
                int i = 0;
                foreach (int ID in grdUms.SelectedRows)
                {
                    User.Db.Execute("Update Umsätze set Ruecklastschrift = " + status.ToString() + " where ID = " + ID.ToString());
                    // The i-th selected ID is paired with the i-th selected row number to find the
                    // grid row to update.
                    int row = grdUms.SelectedRowNumbers[i++];
                    grdUms.SelectRow(row, erledigt);
                    grdUms.UpdateRowDataAsObject(ID, status);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + ex.ToString(), COL_ERL, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Follows the link stored on the current posting: the single-debit ID identifies the batch
        /// in SammelEinzel, then that batch and the entry are selected. Example: a value of 57
        /// selects batch SammelID of SammelEinzel row 57 and then entry 57.
        /// </summary>
        private void ZeigeZuordnung ()
        {
            try
            {
                int SammelID = 0;
                int EinzelID = MibelixProcs.StringToInt((grdUms.GetRowDataAsObject(grdUms.GetRowData(grdUms.Row))).ToString());
                using (RecordSet rs = new RecordSet("Select SammelID from SammelEinzel where ID = " + EinzelID.ToString(), User.Db))
                {
                    rs.MoveFirst(); if (rs.EOF) return;
                    SammelID = rs.GetLong("SammelID");
                }
                // A missing entry or a non-positive SammelID leaves both grids unchanged.
                if (SammelID < 1) return;

                grdSammel.SelectRowWithID(SammelID);
                clsSammel.ZeigeEinzelDaten(grdEinzel, SammelID, false, false, false);
                grdEinzel.SelectRowWithID(EinzelID);
            }
            catch (Exception ex)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + ex.ToString(), "ZeigeZuordnung", MessageBoxButton.OK, MessageBoxImage.Error);

            }
        }

        /// <summary>
        /// Links the current posting to the current single debit by storing the entry's ID in
        /// Ruecklastschrift, which also counts as done. The row object is updated so "Zuordnung
        /// anzeigen" works without a reload.
        /// </summary>
        private void Zuordnen()
        {
            try
            {
                using (RecordSet rs = new RecordSet("Select * from Umsätze where ID =" + grdUms.GetRowData(grdUms.Row).ToString(), User.Db))
                {
                    rs.MoveFirst(); if (rs.EOF) return;
                    rs.SetLong("Ruecklastschrift", grdEinzel.GetRowData(grdEinzel.Row));
                    rs.Update();
                    grdUms.UpdateRowDataAsObject(grdUms.GetRowData(grdUms.Row), grdEinzel.GetRowData(grdEinzel.Row));
                    grdUms.SelectRow(grdUms.Row, true);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + ex.ToString(), "Zuordnen", MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }   
        
        /// <summary>
        /// Deletes the selected entries after confirmation, then recalculates the current batch.
        /// The batch grid is reloaded and then reselected by ID, because reloading moves the
        /// selection back to row 0.
        /// </summary>
        private void DeleteEinzel()
        {
            try
            {
                int iRow = 0;
                string name = grdSammel.GetText(grdSammel.Row, COL_NAM);
                string s= "Möchten Sie den ausgewählten Einzeleintrag von Sammelauftrag '" + name + "' wirklich löschen?";
                if (grdEinzel.SelectedRows.Count > 1) s = "Möchten Sie die " + grdEinzel.SelectedRows.Count.ToString() + " ausgewählten Einzeleinträge des Sammelauftrags '" + name + "' wirklich löschen?";
                if (MessageBox.Show(s, "Auftrag löschen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    foreach (int ID in grdEinzel.SelectedRows)
                    {
                        User.Db.Execute("Delete from SammelEinzel where ID = " + ID.ToString());
                    }
                    iRow = grdSammel.GetRowData(grdSammel.Row);
                    // Recalculation reads the batch ID before the grid is rebuilt, while the row
                    // still points at the batch the entries came from.
                    clsSammel.UpdateSammelDetails(iRow);

                    if (iRow > 0)
                    {
                        ZeigeSammelAuftraege();
                        grdSammel.SelectRowWithID(iRow);
                        clsSammel.ZeigeEinzelDaten(grdEinzel, iRow, false, false, false);
                    }


                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + ex.ToString(), "DeletEinzel", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Converts each selected entry of the current batch into a single debit using the batch's
        /// execution date. Each entry that converts successfully is deleted from the batch.
        /// </summary>
        private void Einzel2Lastschrift()
        {
            try
            {
                int iOk = 0;

                int iALG = grdEinzel.SelectedRows.Count;
                int sammelId = grdSammel.GetRowData(grdSammel.Row);
                string AusfDatumString = grdSammel.GetText(grdSammel.Row, "Ausführungs-Datum");

                using (RecordSet rs = new RecordSet("Select * from SammelEinzel where SammelID = " + sammelId.ToString(), User.Db))
                {
                    rs.MoveFirst();

                    foreach (int row in grdEinzel.SelectedRows)
                    {
                        // One record set serves every selected ID, so it is rewound before each
                        // Find.
                        rs.MoveFirst();
                        rs.Find("ID", row.ToString());

                        if (!rs.EOF)
                        {
                            if (clsSammel.Einzel2Auftrag(rs,mKontoID, AusfDatumString))
                            {
                                iOk++;
                                rs.Delete(true);
                            }
                        }
                    }
                    // Counters and batch totals are refreshed only if at least one entry was
                    // converted.
                    if (iOk > 0)
                    {
                        clsAnzeige.ZeigeAnzahlAufträge();
                        clsSammel.UpdateSammelDetails(sammelId);
                        ZeigeSammelAuftraege();
                        grdSammel.SelectRowWithID(sammelId);
                        clsSammel.ZeigeEinzelDaten(grdEinzel, sammelId, false , false , false);
                    }

                    // Example: with three entries selected and two converted, the message reads
                    // "nur 2 von 3". With none selected, both counts are 0 and the success text is
                    // shown.
                    if (iOk == iALG) MessageBox.Show("Es wurde(n) " + iOk.ToString() + " Einzellastschrift(en) erstellt.", "Markierten Einzelauftrag als Einzellastschrift erstellen", MessageBoxButton.OK, MessageBoxImage.Information);
                    else MessageBox.Show("Es konnte(n) nur " + iOk.ToString() + " von " + iALG.ToString() + " Einzellastschrift(en) erstellt werden.", "Markierten Einzelauftrag als Einzellastschrift erstellen", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + ex.ToString(), "Einzel2Ueberweisung", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Moves the selected entries to another batch, or to a new one when the dialog's Option is
        /// 0. Both the target batch and the current batch are then recalculated.
        /// </summary>
        private void Einzel2Sammel()
        {
            try
            {
                int SammelID = 0;
                int opt = 0;
                string s = grdEinzel.SelectedRows.Count > 1 ? "Möchten Sie die markierte Einzellastschriften:" : "Möchten Sie den markierten Einzellastschrift:";

                frmSammelEinzelVerschieben f = new frmSammelEinzelVerschieben(s, false);

                f.ShowDialog();
                if (f.DialogResult.Value)
                {
                    opt = f.Option;
                    SammelID = f.SammelID;
                }
                else return;

                if (opt == 0)
                {
                    frmSammelNeu fs = new frmSammelNeu(false);

                    fs.ShowDialog();
                    // After frmSammelNeu succeeds, the new batch's ID is taken from
                    // clsSammel.gAktSammelID.
                    if (fs.DialogResult.Value) SammelID = clsSammel.gAktSammelID;
                    else return;
                }
                if (SammelID > 0)
                {
                    foreach (int id in grdEinzel.SelectedRows)
                    {
                        User.Db.Execute("Update Sammeleinzel set SammelID = " + SammelID.ToString() + " where ID = " + id.ToString());
                    }
                    clsSammel.UpdateSammelDetails(SammelID);
                    // The source batch is read from the grid before ZeigeSammelAuftraege rebuilds
                    // it, so its totals drop by the moved entries.
                    clsSammel.UpdateSammelDetails(grdSammel.GetRowData(grdSammel.Row));
                    ZeigeSammelAuftraege();
                    grdSammel.SelectRowWithID(SammelID);
                    clsAnzeige.ZeigeAnzahlSammelAuftr();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + ex.ToString(), "Einzel2Sammel", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        #endregion
        #region Events

        #region Grids

        /// <summary>
        /// Clicking the postings grid records the focus and shows the mark and print buttons. Init
        /// calls it with zeros for the same effect.
        /// </summary>
        private void grdUms_GridClicked(int Row, int ID)
        {
            iFocus = F_UMS;
            ShowButtons(true);
        }

        /// <summary>
        /// Unchecking a posting's done box resets Ruecklastschrift to 0 and clears any link.
        /// Checking it changes nothing in the database; marking done goes through Erledigt.
        /// </summary>
        private void grdUms_GridChecked(int row, int col, int ID, bool isChecked)
        {
            // zur Vorsicht nur wenn Haken aus gemacht werden
            if (!isChecked)
            {
                User.Db.Execute("Update Umsätze set Ruecklastschrift = 0 where id = " + ID.ToString());
                grdUms.UpdateRowDataAsObject(ID, 0);
            }                  

        }
        /// <summary>
        /// Setting the focus before the click lets the toolbar switch even if the click itself is
        /// cancelled.
        /// </summary>
        private void grdSammel_PreviewGridClicked(int Row, int ID, ref bool Cancel)
        {
            iFocus = F_SAM;
            ShowButtons(false);
        }
        /// <summary>
        /// Loads the clicked batch's entries into the single-debit grid. The row data passed in as
        /// ID is the batch ID.
        /// </summary>
        private void grdSammel_GridClicked(int Row, int ID) 
        {
            iFocus = F_SAM;
            ShowButtons(false);
            clsSammel.ZeigeEinzelDaten(grdEinzel, ID, false, false, false);
        }
        private void grdEinzel_GridClicked(int Row, int ID)
        {
            iFocus = F_EIN;
            ShowButtons(false);
        }
        #endregion
        private void ShowButtons(Boolean bUms)
        {
            // The toolbar shows one set of buttons at a time: mark and print for the postings
            // grid, match and delete for the batch and single-debit grids. The shortcuts in
            // MibelixFormBase_PreviewKeyDown check this visibility.
            tbUnten.Button("zuord").Visibility = (bUms)? Visibility.Collapsed:Visibility.Visible;
            tbUnten.Button("delete").Visibility = (bUms)? Visibility.Collapsed : Visibility.Visible;
            tbUnten.Button("erledigt").Visibility = (bUms) ? Visibility.Visible : Visibility.Collapsed;
            tbUnten.Button("nerledigt").Visibility = (bUms) ? Visibility.Visible : Visibility.Collapsed;
            tbUnten.Button("print").Visibility = (bUms) ? Visibility.Visible : Visibility.Collapsed;
            // "Mehr" is enabled only when the batch or single-debit grid has focus. zeigeUmsaetze
            // later sets it from its row count, so the last caller decides.
            tbUnten.Button("zusatz").IsEnabled = iFocus > 0;
            // Matching is disabled when several single debits are selected, since Zuordnen links
            // exactly one.
            if (!bUms && grdEinzel.SelectedRows.Count > 1)tbUnten.Button("zuord").IsEnabled = false;
            else tbUnten.Button("zuord").IsEnabled = true;
        }
        private void cboTyp_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mbloaded) zeigeUmsaetze(true);
        }
       
        /// <summary>
        /// Saves the chosen date range as a setting before reloading, so Init can restore it next
        /// time.
        /// </summary>
        private void bereich_SelectionChanged()
        {
            if (mbloaded)
            {
                BralaLia.Setting.Rueck_Bereich = bereich.BereichNumber;
                zeigeUmsaetze(true);
            }
        }

        private void grdUms_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent)
        {
            ShowPopupUms(key, clickEvent,true);
        }
        private void grdEinzel_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent)
        {
            ShowPopupEinzel(key, clickEvent,true);
        }

        /// <summary>
        /// Continues the search from the saved position. For each batch row the batch name and
        /// amount are checked first. The batch's entries are then read from SammelEinzel, and the
        /// walk resumes after the last hit, because a hit leaves mRSSuche open at that record.
        /// </summary>
        private void btnSuche_Click(object sender, RoutedEventArgs e)
        {
            // The text is upper-cased and its single quotes removed. Each field is also
            // upper-cased, so matching ignores case.
            string suchStr = txtSuche.Text.Trim().ToUpper();
            suchStr = suchStr.Replace("'", "");

            if (suchStr == "") 
            {
                MessageBox.Show("Bitte geben Sie einen Suchtext ein.", "Suchen", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            else
            {
                for (int i = mRowSammel; i < grdSammel.Rows; i++)
                {
                    mSammelID = grdSammel.GetRowData(i);
                    mRowSammel = i;

                    if (mbSucheSammel)
                    {
                        string name = grdSammel.GetText(i, COL_NAM).ToUpper();
                        string umsatz = grdSammel.GetText(i, COL_BET).ToUpper();

                        if (name.IndexOf(suchStr) > -1 || umsatz.IndexOf(suchStr) > -1)
                        {
                            grdSammel.Row = i;
                            // After a batch hit, the next press on the same row skips the batch
                            // check and goes straight to its entries.
                            mbSucheSammel = false;
                            grdSammel_GridClicked(i, mSammelID);
                            btnSuche.Content = "Weitersuchen";
                            return;
                        }
                    }
                    // A zero mEinzelID means this batch's entries have not been opened yet.
                    // Otherwise the saved record set steps past the previous hit.
                    if (mEinzelID == 0)
                    {
                        if (mRSSuche != null) mRSSuche.Close();
                        mRSSuche = new RecordSet("select * from Sammeleinzel where SammelID = " + mSammelID, User.Db);
                        mRSSuche.MoveFirst();
                    }
                    else mRSSuche.MoveNext();
                    while (!mRSSuche.EOF)
                    {
                        
                        string empfName = mRSSuche.GetValue("Konto_Empf").ToUpper();
                        string empfBLZ = mRSSuche.GetValue("BLZ_Empf").ToUpper();
                        string VWZ = mRSSuche.GetValue("Vwz").ToUpper();
                        string umsatz = mRSSuche.GetValue(COL_BET).ToUpper();
                        string empfID = mRSSuche.GetValue(COL_NAM).ToUpper();

                        if (empfName.IndexOf(suchStr) > -1 || empfBLZ.IndexOf(suchStr) > -1 || VWZ.IndexOf(suchStr) > -1 || umsatz.IndexOf(suchStr) > -1 || empfID.IndexOf(suchStr) > -1)
                        {
                            mEinzelID = mRSSuche.GetLong("ID");
                            // The batch is selected and its entries loaded only when the hit lies
                            // in a batch other than the current grid row.
                            if (grdSammel.Row != i)
                            {
                                grdSammel.SelectRowWithID(mSammelID);
                                clsSammel.ZeigeEinzelDaten(grdEinzel, mSammelID, false, false, false);
                            }

                            grdEinzel.SelectRowWithID(mEinzelID);
                            mbSucheSammel = false;
                            btnSuche.Content = "Weitersuchen";
                            return;
                        }
                        mRSSuche.MoveNext();
                    }
                    // With this batch exhausted, the state is reset so the next row starts with
                    // its own batch check.
                    mbSucheSammel = true;
                    mRowSammel++;
                    mEinzelID = 0;
                    mRSSuche.Close();
                }
                // Once every row has been searched, the state is reset through the key handler so
                // the next press starts again at the first batch.
                txtSuche_PreviewKeyDown(null, null);
                MessageBox.Show("'" + suchStr + "' kann nicht gefunden werden!", "Suchen", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        /// <summary>
        /// Closes a record set left open by a search that has not finished.
        /// </summary>
        private void MibelixFormBase_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (mRSSuche != null) mRSSuche.Close();
        }
        /// <summary>
        /// Any key in the search box restarts the search from the first batch and resets the button
        /// caption.
        /// </summary>
        private void txtSuche_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            mRowSammel = 0;
            mEinzelID = 0;
            mSammelID = 0;
            mbSucheSammel = true;
            btnSuche.Content = "Suchen";
        }


        #endregion

        /// <summary>
        /// Ctrl+Z, L, E, N and D act only when the matching toolbar button is visible and enabled,
        /// so they follow the focused grid. Ctrl+F and F3 continue the search, and Ctrl+S and
        /// Escape close the form.
        /// </summary>
        private void MibelixFormBase_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyboardDevice.IsKeyDown(Key.LeftCtrl) || e.KeyboardDevice.IsKeyDown(Key.RightCtrl))
            {
                switch (e.Key)
                {
                    case Key.S:
                        Close();
                        break;
                    case Key.Z:
                        if (tbUnten.Button("zuord").Visibility == Visibility.Visible && tbUnten.Button("zuord").IsEnabled) Zuordnen();
                        break;
                    case Key.L:
                        if (tbUnten.Button("delete").Visibility == Visibility.Visible && tbUnten.Button("delete").IsEnabled) DeleteEinzel();
                        break;
                   case Key.E:
                        if (tbUnten.Button("erledigt").Visibility == Visibility.Visible && tbUnten.Button("erledigt").IsEnabled) Erledigt(true);
                        break;
                    case Key.N:
                        if (tbUnten.Button("nerledigt").Visibility == Visibility.Visible && tbUnten.Button("nerledigt").IsEnabled) Erledigt(false);
                        break;
                    case Key.D:
                        if (tbUnten.Button("print").Visibility == Visibility.Visible && tbUnten.Button("print").IsEnabled) Drucken();
                        break;
                    case Key.F:
                        btnSuche_Click(null, null);
                        break;
                }
                }
            else if (e.Key == Key.F3)
            {
                btnSuche_Click(null, null);
            }
            else if  (e.Key == Key.Escape)
            {
                Close();
            }
        }

        /// <summary>
        /// Column options and search apply to the grid whose panel was clicked. Keys other than
        /// "sammel" and "einzel" fall to the postings grid, which uses a hierarchical search
        /// because of its outline levels.
        /// </summary>
        private void rueck_MenuClick(string ItemKey, string MenuKey)
        {
            if (MenuKey == "tabanpassen")
            {
                if (ItemKey == "sammel") grdSammel.ZeigeOptions();
                else if (ItemKey == "einzel") grdEinzel.ZeigeOptions();
                else grdUms.ZeigeOptions();
            }
            else if (MenuKey == "tabsuche")
            {
                if (ItemKey == "sammel") grdSammel.Search();
                else if (ItemKey == "einzel") grdEinzel.Search();
                else grdUms.SearchHierarchie(); 
            }
        }
    }
}
