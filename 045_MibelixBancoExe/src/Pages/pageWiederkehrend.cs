/*
 * Backs a WPF page that lists recurring payments, either credit transfers or direct debits, from
 * the joined Empfänger and Zahlungen tables in grdDaten. It shows the selected payment in the
 * mibelixZahl form and its executed history in grdDetails, and writes edits, group changes and
 * status moves back to the database. The type, group and list-mode combos set bGutschrift, cboArt,
 * mFilter, mMandat and mError, and each of these feeds ZeigeDaten, which rebuilds the grid and
 * clsSammel.lstSammel row by row through ZeigeZahlungZeile. A single-row click caches the row's
 * grdMultiPayDaten in mData and sets mEdit, which FillZahlForm, ShowHistory, AskChange, Change and
 * UpdateRow rely on. Moving rows between the current, history and deleted lists rewrites
 * Zahlungen.Flags to 0, 2 or 3, and each confirmed move reloads the grid.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Controls;
using Mibelix.Banco.Db;
using Mibelix.Banco.DockControls;
using Mibelix.Banco.Exe.Forms;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Sammellauf;
using Mibelix.Banco.WpfControls;
using frmGruppen = Mibelix.Banco.Controls.frmGruppen;

namespace Mibelix.Banco.Exe.Pages
{
    public partial class pageWiederkehrend : MibelixPageBase
    {
        // column names
        #region "Spaltennamen"
        public const string COL_GRP = "Gruppe";
        /// <summary>
        /// Besides naming grid columns, COL_NAM, COL_BET, COL_LST, COL_TRN, COL_GRP and COL_VWZ are
        /// also passed as field names to RecordSet reads and writes. Changing one of these strings
        /// therefore changes a database field access as well as a grid column.
        /// </summary>
        public const string COL_NAM = "Name";
        public const string COL_BLZ = "BIC";
        public const string COL_KTO = "IBAN";
        public const string COL_BET = "Betrag";
        public const string COL_LNR = "LfdNr";
        public const string COL_NXT = "Nächste";
        public const string COL_LST = "Letztmals";
        public const string COL_TRN = "Turnus";
        public const string COL_VWZ = "VWZ";
        public const string COL_MND = "Mandatsreferenz";
        /// <summary>
        /// The COL_D_ names address the history grid grdDetails. COL_D_BLZ and COL_D_KTO hold the
        /// same text as COL_BLZ and COL_KTO, and ShowHistory writes those two cells through the
        /// latter constants.
        /// </summary>
        public const string COL_D_DAT = "Datum";
        public const string COL_D_BLZ = "BIC";
        public const string COL_D_KTO = "IBAN";
        public const string COL_D_VWZ = "Verwendungszweck";
        public const string COL_D_BET = "Betrag (Brutto)";
        public const string COL_D_MWST = "Mwst";
        public const string COL_D_GL = "Gut-Last";
        public const string COL_D_AUS = "Ausführung";
        #endregion "Spaltennamen"

        /// <summary>
        /// These are the two captions of the search button. SUCHE_WEITER is shown after a hit, so
        /// that the next click continues below it. SUCHE_SUCH returns after a miss or when the
        /// search box loses focus, and it also serves as the message box title.
        /// </summary>
        public const string SUCHE_SUCH = "Suchen";
        public const string SUCHE_WEITER = "weitersuchen";
        /// <summary>
        /// These are the columns cmdSuche_Click scans when cboFeld is on 'allen Feldern', that is,
        /// when mSuchColumn is empty.
        /// </summary>
        private string[] sColumns = new string[] { COL_NAM, COL_BLZ, COL_KTO, COL_BET, COL_LNR, COL_VWZ, COL_MND };
        /// <summary>
        /// Set at the end of the constructor. ZeigeDaten returns at once while it is false, so the
        /// selection events raised while Init fills the combos do not query the database.
        /// </summary>
        private bool mbLoaded = false;
        /// <summary>
        /// True only after a load has produced at least one row. grdDaten_GridClicked ignores
        /// clicks while it is false, and each reload clears it first.
        /// </summary>
        private bool mbDaten = false;
        /// <summary>
        /// An SQL fragment on Z.Flags that cboZahlungen_SelectionChanged chooses and that is
        /// appended to the list query. An empty value admits every flag value.
        /// </summary>
        private string mFilter = "";
        /// <summary>
        /// Set only in list mode 5. ZeigeDaten then hands over to ZeigeFehlerhafteZahlungen, which
        /// keeps only the rows whose grdMultiPayDaten.Error is set.
        /// </summary>
        private bool mError = false;
        /// <summary>
        /// Set only in list mode 4. ZeigeDaten then keeps only the rows whose MandatsRef is empty
        /// or whose part before the first tab is empty.
        /// </summary>
        private bool mMandat = false;
        /// <summary>
        /// True while cboTyp index 0 is selected. It selects Zahlungen.Typ 1 rather than 2 in
        /// queries, new records and the Sammellauf dialog, and its negation is stored as
        /// WiederkehrendLast when the page closes.
        /// </summary>
        private bool bGutschrift = true;
        private string mSuchColumn = "";
        /// <summary>
        /// The grid row where the next search starts. It is set one past the last hit so that
        /// repeated clicks walk down the grid, and it is reset to 0 after a miss or when the search
        /// box loses focus.
        /// </summary>
        private int mStartRowSuche;
        /// <summary>
        /// The selected cboFeld index, mirrored into the user setting MultiPaySuche so that Init
        /// can restore it.
        /// </summary>
        private int mMultiPaySuche = 0;
        /// <summary>
        /// Set by FillZahlForm after an existing payment has been loaded into the form, so that
        /// AskChange offers to overwrite it instead of inserting a new one. Leeren, AskChange and
        /// empty loads clear it.
        /// </summary>
        private bool mEdit = false;
        /// <summary>
        /// The interval as loaded into the form. Change compares it with the edited value to decide
        /// whether NextTermin is recomputed.
        /// </summary>
        private int mTurnus = 0;
        /// <summary>
        /// The first execution date as loaded into the form. Change compares it with the edited
        /// date to decide whether NextTermin is recomputed.
        /// </summary>
        private string mErstmals = "";
        /// <summary>
        /// The row object of the payment currently shown in the form. Its ID is the key that
        /// FillZahlForm, ShowHistory, Change and UpdateRow use in their Zahlungen queries, and
        /// MassenChange replaces it.
        /// </summary>
        private grdMultiPayDaten mData = new grdMultiPayDaten();
        /// <summary>
        /// Tells Drucken which grid to print. It is set by clicks or the context menu on grdDetails
        /// and cleared by clicks or the context menu on grdDaten.
        /// </summary>
        private bool bHistorie = false;
        /// <summary>
        /// The ID passed with the last grdDaten click. grdDaten_CBSelectionChanged prefers it and
        /// looks the row up in the grid only when it is below 1.
        /// </summary>
        private int mID = 0;
        /// <summary>
        /// Tracks whether a Shift key is held in the search box. txtSuchText_KeyDown sets it and
        /// txtSuchText_KeyUp clears it.
        /// </summary>
        private bool bShift = false;

        #region "Events"
        /// <summary>
        /// The order of steps matters here. The dock and the controls exist once
        /// InitializeComponent has run, Init then fills the combos, and mbLoaded is set last, so
        /// the SelectionChanged handlers that Init triggers skip loading; the first load happens in
        /// MibelixPage_Loaded.
        /// </summary>
        public pageWiederkehrend()
        {
            InitializeComponent();
            dock.Init(spDock, spHeader);
            Init();
            mbLoaded = true;
        }

        private void MibelixPage_Loaded(object sender, RoutedEventArgs e)
        {
            // This is the first real load, because ZeigeDaten refused to run before the
            // constructor finished.
            ZeigeDaten();
        }

        public override void Aktualisiere()
        {
        }

        /// <summary>
        /// Prints the grid that bHistorie points to. The history printout gets a two-line header
        /// made of a fixed title and the details pane title. The main grid printout uses the cboTyp
        /// caption as its header.
        /// </summary>
        public override void Drucken()
        {
            DruckOptionen d;
            if(bHistorie)
                d = clsDruck.WähleDruckBereich(DruckModus.grid, true, grdDetails, null);
            else
                d = clsDruck.WähleDruckBereich(DruckModus.grid, true, grdDaten, null);
            // A false Result means the print range dialog was cancelled, and nothing is printed.
            if(!d.Result)
                return;
            if(bHistorie)
            {
                string[] header = { "Wiederkehrende Zahlungen", dock.ItemByKey("details").Title };
                string[] fHeader = clsDruck.GetHeader();
                string[] fFooter = clsDruck.GetFooter();
                // The gross amount and VAT columns are passed as the columns to format in the
                // history printout.
                string[] formatrows = { COL_D_BET, COL_D_MWST };
                grdDetails.Druck(d, fHeader, header, fFooter, formatrows);
            }
            else
            {
                ComboBoxItem item = cboTyp.SelectedItem as ComboBoxItem;
                string[] header = { item.Content.ToString() };
                string[] fHeader = clsDruck.GetHeader();
                string[] fFooter = clsDruck.GetFooter();
                grdDaten.Druck(d, fHeader, header, fFooter, null);
            }
        }

        public override void KontoChanged()
        {
        }

        public override bool PageClosing()
        {
            // Stores true when debits were shown, so that Init reopens the page on cboTyp index 1.
            // Closing is always allowed.
            BralaLia.Serializer.CurUser.Option.Flag.WiederkehrendLast = !bGutschrift;
            return true;
        }

        public override void RefreshLayout()
        {
        }


        #endregion "Events"

        #region "Eigene Prozeduren"

        private void Init()
        {
            // Each of the three grids is given its own MultiPay mode before any rows are written
            // to it.
            grdDaten.Init(MibelixDataGrid.eModus.MultiPay);
            grdDetails.Init(MibelixDataGrid.eModus.MultiPay_Historie);
            grdSumme.Init(MibelixDataGrid.eModus.MultiPay_Summe);

            FillToolBar();

            // The group combo is filled before cboTyp is restored, so ZeigeZahlungZeile can map
            // group IDs to cboArt entries.
            clsSammel.FillGruppenCombo(cboArt, true);
            FillSucheCbo();

            // A stored true selects index 1 (debits), matching PageClosing, which stores
            // !bGutschrift.
            cboTyp.SelectedIndex = BralaLia.Serializer.CurUser.Option.Flag.WiederkehrendLast ? 1 : 0;
            mMultiPaySuche = BralaLia.Serializer.CurUser.Option.Setting.MultiPaySuche;
            // The restored index is mapped to a search column by cboFeld_SelectionChanged. Indices
            // 0 to 6 come from FillSucheCbo, and index 7 exists only while debits are selected.
            cboFeld.SelectedIndex = mMultiPaySuche;
            mibelixZahl.Init(User.Db, User.Kategorien, User.Konten, Global.Images);
            mibelixZahl.Background = AldaTraSettings.Background;
        }

        private void FillToolBar()
        {
            // These button keys are the ones tbUnten_Click switches on. The 'zusatz' popup gets
            // its menu from tbUnten_Popup.
            tbUnten.Add("_Löschen", "delete");
            tbUnten.Add("A_uftrag erstellen", "sammellauf", "senden");
            tbUnten.Add("_Gruppen", "gruppen", "kategorien");
            tbUnten.AddPopup("_Mehr ...", "zusatz");
        }

        private void FillSucheCbo()
        {
            // The item order must match the index switch in cboFeld_SelectionChanged. Index 0
            // searches every column in sColumns, and indices 1 to 6 search a single column; the
            // Verwendungszweck entry maps to COL_VWZ there.
            cboFeld.Items.Clear();
            cboFeld.Items.Add("allen Feldern");
            cboFeld.Items.Add(COL_NAM);
            cboFeld.Items.Add(COL_BLZ);
            cboFeld.Items.Add(COL_KTO);
            cboFeld.Items.Add(COL_BET);
            cboFeld.Items.Add(COL_LNR);
            cboFeld.Items.Add(COL_D_VWZ);
        }

        /// <summary>
        /// Dispatches the dock pane menus by pane key. The key 'daten' targets grdDaten, and any
        /// other key targets grdDetails.
        /// </summary>
        private void dock_MenuClick(string ItemKey, string MenuKey)
        {
            if (MenuKey == "tabanpassen")
            {
                if (ItemKey == "daten")
                {
                    // Options for the main grid get the combined height of both panes, and their
                    // flag is true when debits are shown.
                    double d = dock.ItemByKey("daten").ActualHeight + dock.ItemByKey("details").ActualHeight;
                    grdDaten.ZeigeOptions(!bGutschrift, d);
                }
                else
                {
                    var h = dock.ItemByKey("details").ActualHeight - 25;
                    grdDetails.ZeigeOptions(false, h);
                }
            }
            else if (MenuKey == "tabsuche")
            {
                if (ItemKey == "daten")
                    grdDaten.Search();
                else
                    grdDetails.Search();
            }
            else if (MenuKey == "tabexport")
            {
                if (ItemKey == "daten")
                    grdDaten.ExportCSV(false);
                else
                    grdDetails.ExportCSV(false);
            }
        }

        /// <summary>
        /// The key 'clear' resets the form, and 'save' goes through AskChange, which decides
        /// between updating and inserting. Other keys are ignored here, and Cancel is never
        /// changed.
        /// </summary>
        private void mibelixZahl_ButtonClick(string Key, int ID, ref bool Cancel)
        {
            switch (Key)
            {
                case "clear":
                    Leeren();
                    break;
                case "save":
                    AskChange();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Resets the form to empty and restores the pane title without the LfdNr suffix. It also
        /// clears the history and deselects grdDaten. Dropping mEdit makes the next save insert a
        /// new payment.
        /// </summary>
        private void Leeren()
        {
            mibelixZahl.Clear(true);
            ComboBoxItem item = cboTyp.SelectedItem as ComboBoxItem;
            dock.ItemByKey("zahl").Title = item.Content.ToString();
            mEdit = false;
            grdDetails.Clear();
            grdDaten.Row = -1;
        }

        /// <summary>
        /// Rebuilds grdDaten and clsSammel.lstSammel from scratch for the current type, group and
        /// list mode. Rows come in NextTermin, then Nr order and are appended one at a time, so
        /// grid rows and lstSammel entries start in the same order until grdDaten_GridSorted
        /// re-sorts the list.
        /// </summary>
        private void ZeigeDaten()
        {
            if(!mbLoaded)
            {
                return;
            }
            Log.Add("Wiederkehrende Zahlunhen: ZeigeDaten : Start");
            // mbDaten is dropped before loading, so clicks made during the reload are ignored.
            mbDaten = false;
            grdDaten.ShowCB(false);
            grdDetails.Clear();
            // Mode 5 works on the rows already in grdDaten, so it runs before that grid is cleared
            // below.
            if(mError)
            {
                ZeigeFehlerhafteZahlungen();
                return;
            }
            try
            {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                grdDaten.Clear();
                bool bMandat = false;
                string[] sMandat = new string[] { };
                int Count = 0;
                // The type condition is attached to the join's ON clause. bGutschrift selects Typ
                // 1, and otherwise Typ 2 is used.
                string sq =
                    "SELECT * FROM Empfänger E INNER JOIN Zahlungen Z ON Z.EmpfID = E.ID ";
                sq += bGutschrift ? "and Z.Typ = 1" :
                    "and Z.Typ = 2";
                // cboArt index 0 means no group restriction, and any other entry limits the query
                // to that group's ID.
                if (cboArt.SelectedIndex > 0)
                {
                    cboMultiPayGruppe gr = cboArt.SelectedItem as cboMultiPayGruppe;
                    sq += " and z.Gruppe = " + gr.ID.ToString();
                }
                // mFilter starts with ' and', so it also extends the ON clause. In list mode 1 it
                // is empty and every flag value is listed.
                sq += mFilter;
                sq += " order by Z.NextTermin, Z.Nr";
                using (RecordSet rs = new RecordSet(sq, User.Db))
                {
                    // lstSammel is replaced before the loop, so ZeigeZahlungZeile appends only
                    // this load's rows.
                    clsSammel.lstSammel = new List<SammelVergleich>();
                    rs.MoveFirst();
                    while (!rs.EOF)
                    {
                        bMandat = false;
                        // The mandate filter of list mode 4 keeps a row when MandatsRef is empty
                        // or its part before the first tab is empty. For example, a value starting
                        // with a tab is kept, while 'ABC' followed by a tab is skipped.
                        if (mMandat)
                        {
                            if (string.IsNullOrEmpty(rs.GetValue("MandatsRef")))
                                bMandat = true;
                            else
                            {
                                sMandat = rs.GetValue("MandatsRef").Split('\t');
                                bMandat = (sMandat[0] == "");
                            }
                        }
                        // A row passes when the mandate filter is off or when it matched the check
                        // above.
                        if (!mMandat || mMandat & bMandat)
                        {
                            // Rows grows by one before each row is filled, so Count is always the
                            // index of the row being written and ends as the number of rows shown.
                            grdDaten.Rows = Count + 1;
                            ZeigeZahlungZeile(rs, Count);
                            Count += 1;
                        }
                        rs.MoveNext();
                    }
                    // The item source is bound once, after all rows are set, and this also happens
                    // when nothing was found.
                    grdDaten.RowVirtualization = true;
                    grdDaten.SetItemSource();
                    if (Count > 0)
                    {
                        mbDaten = true;
                        tbUnten.Button("delete").IsEnabled = true;
                        dock.ItemByKey("daten").Title = "Daten: (" + Count.ToString() + " Einträge)";

                        // lstSammel is re-sorted to the grid's current sort column for list modes
                        // 0, 4 and 5. grdDaten_GridSorted runs PruefeEinzelAuftraege only in mode
                        // 0.
                        switch (cboZahlungen.SelectedIndex)
                        {
                            case 0:
                            case 4:
                            case 5:
                                grdDaten_GridSorted();
                                break;
                        }
                        // Leeren runs last, so a successful reload leaves the form empty and no
                        // row selected.
                        Leeren();
                    }
                    else
                    {
                        // With no rows the delete button is disabled. ShowPopup reads that state
                        // to disable most of its menu entries.
                        tbUnten.Button("delete").IsEnabled = false;
                        dock.ItemByKey("details").Title = "Historie";
                        mEdit = false;
                        dock.ItemByKey("daten").Title = "Daten";
                    }
                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                    Log.Add("Wiederkehrende Zahlunhen: ZeigeDaten : End");
                }

            }
            catch (Exception ex)
            {
                // On any failure the cursor is restored and the full exception text is shown. The
                // grid keeps the rows written up to that point.
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                MessageBox.Show(clsSammel.MB_FEHLER + ex.ToString(), "MultiPay: ZeigeDaten",
                              MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Narrows the list to rows flagged as erroneous. It collects their IDs from the
        /// grdMultiPayDaten objects still in grdDaten, clears the grid, and re-queries only those
        /// IDs with the same type, group and flag filter. If no row is flagged, the grid ends up
        /// empty.
        /// </summary>
        private void ZeigeFehlerhafteZahlungen()
        {
            string sIDs = "";
            int Count = 0;
            Count = 0;
            for (; Count < grdDaten.Rows; Count++)
            {
                var d = grdDaten.GetRowDataAsObject(Count) as grdMultiPayDaten;
                if (d.Error)
                {
                    // The IDs are joined with a trailing comma, for example '12,15,'. The last
                    // comma is trimmed below, which gives 'Z.ID in (12,15)'.
                    sIDs = sIDs + d.ID.ToString() + ",";
                }

            }
            grdDaten.Clear();
            if (sIDs != "")
            {
                Count = 0;
                string sq =
                    "SELECT * FROM Empfänger E INNER JOIN Zahlungen Z ON Z.EmpfID = E.ID ";
                sq += bGutschrift ? "and Z.Typ = 1" :
                    "and Z.Typ = 2";
                if (cboArt.SelectedIndex > 0)
                {
                    cboMultiPayGruppe gr = cboArt.SelectedItem as cboMultiPayGruppe;
                    sq += " and z.Gruppe = " + gr.ID.ToString();
                }
                sq += mFilter;
                sq += " and Z.ID in (" + sIDs.TrimEnd(',') + ")";
                sq += " order by Z.NextTermin, Z.Nr";
                clsSammel.lstSammel = new List<SammelVergleich>();
                using (RecordSet rs = new RecordSet(sq, User.Db))
                {
                    rs.MoveFirst();
                    while (!rs.EOF)
                    {
                        grdDaten.Rows = Count + 1;
                        ZeigeZahlungZeile(rs, Count);
                        Count += 1;
                        rs.MoveNext();
                    }
                    grdDaten.SetItemSource();
                    mbLoaded = true;
                    if (Count > 0)
                    {
                        mbDaten = true;
                        tbUnten.Button("delete").IsEnabled = true;
                        dock.ItemByKey("daten").Title = "Daten: (" + Count.ToString() + " Einträge)";
                        mibelixZahl.Clear(true);
                        // cboZahlungen is on index 5 in this mode, so grdDaten_GridSorted only
                        // re-sorts lstSammel and skips PruefeEinzelAuftraege.
                        grdDaten_GridSorted();
                    }
                    else
                    {
                        tbUnten.Button("delete").IsEnabled = false;
                        dock.ItemByKey("details").Title = "Historie";
                        dock.ItemByKey("daten").Title = "Daten";
                        mEdit = false;
                    }
                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                }
            }
            else
                grdDaten.SetItemSource();
        }

        /// <summary>
        /// Writes one recordset row into grid row Row and appends a matching SammelVergleich to
        /// clsSammel.lstSammel. It serves full loads and, through UpdateRow, single-row redraws.
        /// The row object keeps ID1 as the payment ID that later Zahlungen queries use.
        /// </summary>
        private void ZeigeZahlungZeile(RecordSet rs, int Row)
        {
            int Nr = 0;
            string[] sMandat = new string[] { };
            string BLZ = "";
            string KTO = "";
            string BET = "";
            string VWZ = "";
            string NAM = "";
            string MND = "";
            string NXT = "";
            string LST = "";
            int NR = 0;
            int TRN = 0;
            int gNr = rs.GetLong("Gruppe1");
            // The stored group ID is mapped to the Nr of its cboArt entry, which is what the group
            // combo cell and lstSammel receive. Nr stays 0 when no entry matches.
            foreach (cboMultiPayGruppe a in cboArt.Items)
                if (a.ID == gNr)
                {
                    Nr = a.Nr;
                    break;
                }
            KTO = rs.GetValue("KontoNummer");
            BLZ = rs.GetValue("Bankleitzahl");
            BET = rs.GetValue("Betrag1");
            // Newlines and tabs become spaces in the lstSammel copy, while the grid cell written
            // below replaces only tabs.
            VWZ = rs.GetValue("VWZ1").Replace("\n"," ").Replace("\t"," ");
            NAM = rs.GetValue(COL_NAM);
            NXT = rs.GetValue("NextTermin");
            LST = rs.GetValue(COL_LST);
            TRN = rs.GetLong(COL_TRN);
            NR = rs.GetLong("Nr");
            grdDaten.SetCBItems(Row, COL_GRP, clsSammel.mcbItems, Nr);
            grdDaten.SetText(Row, COL_NAM, NAM);
            grdDaten.SetText(Row, COL_BLZ, BLZ);
            grdDaten.SetText(Row, COL_KTO, KTO);
            // Only the part of MandatsRef before the first tab is shown and passed on. When the
            // field is empty, the cell is left unset.
            if (!string.IsNullOrEmpty(rs.GetValue("MandatsRef")))
            {
                sMandat = rs.GetValue("MandatsRef").Split('\t');
                MND = sMandat[0];
                grdDaten.SetText(Row, COL_MND, MND);
            }
            else
            {
                MND = "";
            }

            grdDaten.SetText(Row, COL_BET, BET);
            grdDaten.SetText(Row, COL_LNR, NR.ToString());
            grdDaten.SetText(Row, COL_NXT, NXT);
            // An empty Letztmals leaves the cell unset rather than writing an empty string.
            if (!string.IsNullOrEmpty(LST))
                grdDaten.SetText(Row, COL_LST, LST);
            grdDaten.SetText(Row, COL_TRN, TRN.ToString());
            grdDaten.SetText(Row, COL_VWZ, rs.GetValue("VWZ1").Replace('\t',' '));
            grdMultiPayDaten d = new grdMultiPayDaten();
            d.ID = rs.GetLong("ID1");
            d.EmpfID = rs.GetLong("EmpfID");
            d.Erstmals = MibelixProcs.ConvHbci2Date(rs.GetValue("Erstmals"));
            // The row data holds the payment ID that Delete, the moves and the group change read
            // back. The row number is set to the load position Row, which grdDaten_GridClicked and
            // grdDaten_CBSelectionChanged translate through GetRowNumber.
            grdDaten.SetRowData(Row, d.ID);
            grdDaten.SetRowNumber(Row, Row);
            // The row object carries ID, EmpfID and the first date; MassenChange and
            // ZeigeFehlerhafteZahlungen read it back.
            grdDaten.SetRowDataAsObject(Row, d);
            // The SammelVergleich receives the group Nr, the raw amount text, the mandate part and
            // the dates as strings, and grdDaten_GridSorted later orders on these values.
            clsSammel.lstSammel.Add(
                  new SammelVergleich(d.ID, Nr++, KTO, BLZ, BET, 0, VWZ, NAM, "", MND, NR, NXT, LST, TRN));
        }

        /// <summary>
        /// The 'zusatz' key does nothing on click, because its menu is built by tbUnten_Popup.
        /// </summary>
        private void tbUnten_Click(string key)
        {
            switch (key)
            {
                case "delete":
                    Delete();
                    break;
                case "sammellauf":
                    Sammellauf();
                    break;
                case "gruppen":
                    Gruppen();
                    break;
                case "zusatz":
                    break;
                default:
                    break;
            }
        }

        private void tbUnten_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent)
        {
            // bGrid false omits 'Auftrag erstellen' and 'Gruppen verwalten', which are also
            // toolbar buttons, and attaches the menu to tbUnten instead of grdDaten.
            ShowPopup(key, clickEvent, false);
        }

        private void grdDaten_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent)
        {
            ShowPopup(key, clickEvent);
        }

        /// <summary>
        /// bHistorie is set before the menu is built, so its 'Drucken' entry prints grdDetails. The
        /// keys csv_h and print_h are handled in PopupClick.
        /// </summary>
        private void grdDetails_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent)
        {
            bHistorie = true;
            MibelixContextMenu popup = new MibelixContextMenu(clickEvent);
            popup.AddMenu("Tabelle als csv exportieren", "csv_h");
            popup.AddSeparator();
            popup.AddMenu("Drucken", "print_h");
            grdDetails.CtxMenu = popup.GetContextMenu;
        }

        /// <summary>
        /// Builds the main context menu for the current list mode. In the deleted list (index 3)
        /// the entries delete for good or restore. Elsewhere an entry moves rows to the deleted
        /// list, plus a move to current for history (2) or to history for current (0).
        /// </summary>
        private void ShowPopup(string key, MibelixContextMenu.PopupClickEvent clickEvent, bool bGrid = true)
        {
            // Clearing bHistorie makes 'Drucken' from this menu print grdDaten.
            bHistorie = false;
            MibelixContextMenu popup = new MibelixContextMenu(clickEvent);
            // Most entries follow the delete button, which is enabled only while the last load
            // found rows.
            bool bEnabled = tbUnten.Button("delete").IsEnabled;
            if (cboZahlungen.SelectedIndex == 3)
            {
                popup.AddMenu("Löschen", "delete", bEnabled);
                popup.AddMenu("Zahlung zu aktuelle Zahlungen verschieben", "Verschieben", bEnabled);
                popup.AddMenu("Zahlung zu Historie verschieben", "HistVerschieben", bEnabled);
            }
            else
            {
                popup.AddMenu("Zu gelöschte Zahlungen verschieben", "löschen", bEnabled);
                if (cboZahlungen.SelectedIndex == 2)
                    popup.AddMenu("Zahlung zu aktuellen Zahlungen verschieben", "Verschieben", bEnabled);
                else if (cboZahlungen.SelectedIndex == 0)
                    popup.AddMenu("Zahlung zu Historie verschieben", "HistVerschieben", bEnabled);
            }
            if (bGrid)
                popup.AddMenu("Auftrag erstellen", "Sammellauf");
            popup.AddSeparator();
            popup.AddMenu("Wiederkehrende Zahlungen importieren", "SammelImport");
            popup.AddSeparator();
            popup.AddMenu("Massenänderungen", "Massen", bEnabled);
            popup.AddSeparator();
            popup.AddMenu("Zahlungen bereinigen", "Bereinigen", bEnabled);
            if (bGrid)
            {
                popup.AddSeparator();
                popup.AddMenu("Gruppen verwalten", "Gruppen");
            }
            popup.AddSeparator();
            popup.AddMenu("Tabelle als csv exportieren", "csv");
            popup.AddSeparator();
            popup.AddMenu("Drucken", "print", bEnabled);
            if (bGrid)
                grdDaten.CtxMenu = popup.GetContextMenu;
            else
                tbUnten.SetContextMenu(popup.GetContextMenu);
        }

        private void AddMandatsrefItems(MibelixContextMenu cxm, MenuItem mi, bool bAllowed)
        {
            cxm.AddMenu(COL_LNR, "MR_LfdNr");
            cxm.AddMenu("BLZ", "MR_BLZ");
            cxm.AddMenu(COL_NAM, "MR_Name");
        }

        /// <summary>
        /// Maps menu keys to actions. The key 'delete' removes records, while 'löschen' only moves
        /// them to the deleted list. Both 'print' and 'print_h' call Drucken, which picks its grid
        /// through bHistorie.
        /// </summary>
        private void PopupClick(string key)
        {
            switch (key)
            {
                case "delete":
                    EndgueltigEntfernen();
                    break;
                case "löschen":
                    Delete();
                    break;
                case "Verschieben":
                    ZahlungVerschieben();
                    break;
                case "HistVerschieben":
                    ZahlungZuHistorieVerschieben();
                    break;
                case "Sammellauf":
                    Sammellauf();
                    break;
                case "SammelImport":
                    Import();
                    break;
                case "Massen":
                    MassenChange();
                    break;
                case "Gruppen":
                    Gruppen();
                    break;
                case "Bereinigen":
                    BereinigeZahlungen();
                    break;
                case "csv":
                    grdDaten.ExportCSV(false);
                    break;
                case "print":
                    Drucken();
                    break;
                case "csv_h":
                    grdDetails.ExportCSV(false);
                    break;
                case "print_h":
                    Drucken();
                    break;
                default:
                    break;
            }
        }

        private void grdDaten_PopupClick(string key)
        {
            PopupClick(key);
        }

        private void cboTyp_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Switching between credits and debits updates bGutschrift, the form type and the pane
            // title. The Mandatsreferenz column and search entry exist only for debits.
            bGutschrift = cboTyp.SelectedIndex == 0;
            ComboBoxItem item = cboTyp.SelectedItem as ComboBoxItem;
            dock.ItemByKey("zahl").Title = item.Content.ToString();
            grdDaten.SetColumnVisibility(COL_MND, bGutschrift ? Visibility.Hidden : Visibility.Visible);
            // Add appends at the end, so after the seven entries from FillSucheCbo the
            // Mandatsreferenz entry sits at index 7, which cboFeld_SelectionChanged maps to
            // COL_MND.
            if (bGutschrift)
                cboFeld.Items.Remove(COL_MND);
            else
                cboFeld.Items.Add(COL_MND);
            mibelixZahl.Typ = bGutschrift ? MibelixZahlform.MibelixZahlTyp.eZAHLUNG : MibelixZahlform.MibelixZahlTyp.eEINZUG;
            // The reload is skipped during construction, while mbLoaded is still false.
            if (mbLoaded)
            {
                ZeigeDaten();
            }
        }

        /// <summary>
        /// Turns the list mode into mFilter and the two post-filters. Both flags are reset first,
        /// so at most one applies. Modes: 0 current (Flags not 2 or 3), 1 all, 2 history (Flags 2),
        /// 3 deleted (Flags 3), 4 current without a mandate reference, 5 current and flagged
        /// erroneous. Any other index keeps the previous mFilter.
        /// </summary>
        private void cboZahlungen_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            mMandat = false;
            mError = false;
            switch (cboZahlungen.SelectedIndex)
            {
                case 0:
                    mFilter = " and Z.Flags <> 2 and Z.Flags <> 3";
                    break;
                case 1:
                    mFilter = "";
                    break;
                case 2:
                    mFilter = " and Z.Flags = 2";
                    break;
                case 3:
                    mFilter = " and Z.Flags = 3";
                    break;
                case 4:
                    mFilter = " and Z.Flags <> 2 and Z.Flags <> 3";
                    mMandat = true;
                    break;
                case 5:
                    mFilter = " and Z.Flags <> 2 and Z.Flags <> 3";
                    mError = true;
                    break;
                default:
                    break;
            }
            ZeigeDaten();
        }

        private void cboArt_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Reloads for the chosen group. During construction this returns early inside
            // ZeigeDaten.
            ZeigeDaten();
        }

        private void grdDaten_GridLoaded()
        {
        }

        /// <summary>
        /// With several rows selected, the form is disabled and a summary replaces the history.
        /// With one row, the title shows its LfdNr, mData is fetched through GetRowNumber(Row), and
        /// the form and history are filled. cmdSuche_Click also calls this with ID 0 for a found
        /// row.
        /// </summary>
        private void grdDaten_GridClicked(int Row, int ID)
        {
            if (!mbDaten)
                return;
            // mID is 0 when the call comes from the search, so a later group change falls back to
            // looking up the grid row.
            mID = ID;
            bHistorie = false;
            if (grdDaten.SelectedRows.Count > 1)
            {
                mibelixZahl.Clear(false);
                mibelixZahl.IsEnabled = false;
                ShowSums();
                mEdit = false;
            }
            else
            {
                grdSumme.Visibility = Visibility.Collapsed;
                grdDetails.Visibility = Visibility.Visible;
                ComboBoxItem item = cboTyp.SelectedItem as ComboBoxItem;
                dock.ItemByKey("zahl").Title = item.Content.ToString() + "  LfdNr: " + grdDaten.GetText(Row, COL_LNR);
                mData = grdDaten.GetRowDataAsObject(grdDaten.GetRowNumber(Row)) as grdMultiPayDaten;
                FillZahlForm(Row);
                ShowHistory(Row);
            }
        }

        /// <summary>
        /// Shows the number of selected rows and the sum of their Betrag cells, read from the
        /// grid's DataRowView items by the column index of COL_BET. Cells are parsed with
        /// double.TryParse under the current culture and skipped if they fail. Under a German
        /// culture, for example, '10,50' and '4,50' give 15.
        /// </summary>
        private void ShowSums()
        {
            grdSumme.Visibility = Visibility.Visible;
            grdDetails.Visibility = Visibility.Collapsed;
            double d = 0.0;
            double c = 0.0;
            int Row = grdDaten.SelectedRows.Count;
            int col = grdDaten.GetColumnFromItems(COL_BET);
            var dataGidRows = grdDaten.Grid.SelectedItems;
            foreach (var row in dataGidRows)
            {
                var dr = row as DataRowView;
                if (double.TryParse(dr.Row.ItemArray[col].ToString(), out c))
                    d += c;
            }

            grdSumme.Rows = 1;
            grdSumme.SetText(0,0, Row.ToString());
            grdSumme.SetText(0, 1, d.ToString());
            grdSumme.SetItemSource();
            dock.ItemByKey("details").Title = "Zusammenfassung.";
        }

        /// <summary>
        /// Reloads the selected payment by mData.ID and copies it into mibelixZahl. On success it
        /// sets mEdit, so that the next save can update the record. mTurnus and mErstmals keep the
        /// loaded interval and first date for Change.
        /// </summary>
        private void FillZahlForm(int Row)
        {
            try
            {
                mibelixZahl.IsEnabled = true;
                mibelixZahl.Clear(false);
                string sMdt = "";

                using (RecordSet rs = new RecordSet(
                    "SELECT * FROM Empfänger E INNER JOIN Zahlungen Z ON Z.EmpfID = E.ID and Z.ID = " + mData.ID.ToString(), User.Db))
                {
                    rs.MoveFirst();
                    if (!rs.EOF)
                    {
                        mibelixZahl.EmpfID = mData.EmpfID;
                        mibelixZahl.EmpfName = rs.GetValue(COL_NAM);
                        mibelixZahl.EmpfBLZ = rs.GetValue("Bankleitzahl");
                        mibelixZahl.EmpfKontoNr = rs.GetValue("KontoNummer");
                        mibelixZahl.Betrag = rs.GetValue("Betrag1");
                        mibelixZahl.Währung = rs.GetValue("Währung");
                        mibelixZahl.Vwz = rs.GetValue("Vwz1");
                        mibelixZahl.Kategorie = rs.GetLong("Kategorie");
                        mibelixZahl.EndToEndId = rs.GetValue("EndToEndId");
                        mibelixZahl.MandatsRef = rs.GetValue("MandatsRef");
                        mibelixZahl.TextSchl = rs.GetValue("TextSchl");
                        mibelixZahl.Turnus = rs.GetLong(COL_TRN);
                        mTurnus = mibelixZahl.Turnus;
                        sMdt = rs.GetValue("Erstmals");
                        // A value of exactly eight characters is used as it stands. Any other
                        // length is converted with ConvDateString2Hbci.
                        if (sMdt.Length == 8)
                            mibelixZahl.AusfDatum = rs.GetValue("Erstmals");
                        else
                            mibelixZahl.AusfDatum = MibelixProcs.ConvDateString2Hbci(rs.GetValue("Erstmals"));
                        mErstmals = mibelixZahl.AusfDatum;
                        mibelixZahl.EndDatum = rs.GetValue(COL_LST);
                        mEdit = true;
                    }
                    else
                    {
                        // The inner join yields no row when either the payment or its recipient is
                        // missing. The form then takes its amount and text from the grid row and
                        // EmpfID 0, and mEdit stays false, so saving inserts a new payment.
                        MessageBox.Show(
                         "ACHTUNG: Die Zahlungsdaten konnten nicht gefunden werden.\r\n" +
                         "Das Zahlungsformular wird mit den Daten aus der Tabelle ergänzt. Bitte überprüfen Sie diese,",
                         "Zahlung laden", MessageBoxButton.OK, MessageBoxImage.Warning);
                        mibelixZahl.EmpfID = 0;
                        mibelixZahl.Betrag = grdDaten.GetText(Row, COL_BET);
                        mibelixZahl.Vwz = grdDaten.GetText(Row, COL_VWZ);
                        var s = rs.GetValue("Vwz1");
                        mibelixZahl.Kategorie = rs.GetLong("Kategorie");
                        mibelixZahl.EndToEndId = rs.GetValue("EndToEndId");
                        mibelixZahl.MandatsRef = rs.GetValue("MandatsRef");
                        mibelixZahl.TextSchl = rs.GetValue("TextSchl");
                        mibelixZahl.AusfDatum = MibelixProcs.ConvHbci2DateString(grdDaten.GetText(Row, COL_BET));
                        mibelixZahl.EndDatum = MibelixProcs.ConvHbci2DateString(grdDaten.GetText(Row, COL_BET));
                    }
                }

            }
            catch
            {
            }
        }

        /// <summary>
        /// Lists the single items of collective orders linked to this payment through
        /// SammelEinzel.ZahlID, limited to orders with Status 1 or 4. For each item it adds the VAT
        /// share, credit or debit direction, and the execution path.
        /// </summary>
        private void ShowHistory(int GridRow)
        {
            // Zeige Geleistete Zahlungen aus SammelEinzel un Sammelaufträge

            try
            {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                string s =
                "SELECT * FROM SammelAufträge S INNER JOIN SammelEinzel E ON E.SammelID = S.ID and E.ZahlID = " +
                mData.ID.ToString() + " and (S.Status = 1 or S.Status = 4)";
                int Count = 0;
                double betr = 0.0;
                string kz = "";
                string name = "";
                grdDetails.Clear();
                using (RecordSet rs = new RecordSet(s, User.Db))
                {
                    // mw is the gross factor from the global VAT setting. For a setting of 19, mw
                    // is 1.19, and an amount of 119.00 gives a VAT share of 119 - 119/1.19 =
                    // 19.00.
                    double mw = MibelixProcs.BetragWert(BralaLia.Serializer.AllUsers.Setting.MwSt) / 100 + 1;
                    rs.MoveFirst();
                    while (!rs.EOF)
                    {
                        grdDetails.Rows = Count + 1;
                        // The name is read from the selected main-grid row and only inside the
                        // loop, so with no history the title reads the name from GridRow instead.
                        name = grdDaten.GetText(grdDaten.Row, COL_NAM);
                        grdDetails.SetText(Count, COL_D_DAT, rs.GetValue(COL_D_DAT));
                        grdDetails.SetText(Count, COL_KTO, rs.GetValue("Konto_Empf"));
                        grdDetails.SetText(Count, COL_BLZ, rs.GetValue("BLZ_Empf"));
                        grdDetails.SetText(Count, COL_D_VWZ, rs.GetValue(COL_VWZ).Replace('\t', ' '));
                        betr = MibelixProcs.BetragWert(rs.GetValue("Betrag1"));
                        grdDetails.SetText(Count, COL_D_BET, rs.GetValue("Betrag1"));
                        grdDetails.SetText(Count, COL_D_MWST, (betr - betr / mw).ToString("0.00"));
                        kz = rs.GetValue("Kennung");
                        // These three Kennung codes are shown as credits. Any other value,
                        // including an empty one, is shown as a debit.
                        if (kz == "HKSUB" || kz == "HKCCS" || kz == "HKCSE")
                            grdDetails.SetText(Count, COL_D_GL, "Gutschrift");
                        else
                            grdDetails.SetText(Count, COL_D_GL, "Lastschrift");
                        // The query admits only Status 1 and 4. Status 4 is labelled DTAUS and
                        // Status 1 Online.
                        if (rs.GetLong("Status") == 4)
                            grdDetails.SetText(Count, COL_D_AUS, "DTAUS");
                        else
                            grdDetails.SetText(Count, COL_D_AUS, "Online");
                        grdDetails.SetRowData(Count, rs.GetLong("ID1"));
                        Count += 1;
                        rs.MoveNext();
                    }
                    grdDetails.SetItemSource();
                    if (Count == 0)
                    {
                        dock.ItemByKey("details").Title = "Es wurde keine geleistete Zahlungen für " + grdDaten.GetText(GridRow, COL_NAM) + " gefunden.";
                    }
                    else
                    {
                        dock.ItemByKey("details").Title = "Bereits geleistete Zahlungen für " + name;
                    }
                }
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            }
            catch (Exception ex)
            {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                MessageBox.Show(clsSammel.MB_FEHLER + ex.ToString(), "MultiPay: ShowHistory",
                              MessageBoxButton.OK, MessageBoxImage.Hand);
            }

        }

        /// <summary>
        /// Writes the chosen group ID to Zahlungen.Gruppe. The payment ID comes from mID after a
        /// click, otherwise from the grid row, translated through GetRowNumber when the grid is
        /// sorted by group. A group-sorted grid is reloaded and the payment reselected; otherwise
        /// only the combo cell is reset to the group's Nr.
        /// </summary>
        private void grdDaten_CBSelectionChanged(int row, int col, int ID)
        {
            int zID = mID;
            string sortName = grdDaten.GetSortColumn();
            if (zID < 1)
            {
                if (sortName == COL_GRP)
                    row = grdDaten.GetRowNumber(row);
                zID = grdDaten.GetRowData(row);
            }
            using (RecordSet rs = new RecordSet(
                    "select * from Zahlungen where ID = " + zID.ToString(),
                    User.Db))
            {
                rs.MoveFirst();
                if (!rs.EOF)
                {
                    rs.SetLong(COL_GRP, ID);
                    rs.Update();
                    int nGrp = 0;
                    foreach (cboMultiPayGruppe c in cboArt.Items)
                    {
                        if (c.ID == ID)
                        {
                            nGrp = c.Nr;
                            break;
                        }
                    }

                    if (sortName == COL_GRP)
                    {
                        ZeigeDaten();
                        grdDaten.SelectRowWithID(zID);
                    }
                    else
                        grdDaten.SetCBItems(row, COL_GRP, clsSammel.mcbItems, nGrp);
                }
            }
        }

        private void cboFeld_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The index is saved in the user settings and mapped to a search column. Index 0,
            // which leaves mSuchColumn empty, searches every column in sColumns, and an index
            // outside 0 to 7 keeps the previous column.
            mMultiPaySuche = cboFeld.SelectedIndex;
            BralaLia.Serializer.CurUser.Option.Setting.MultiPaySuche = mMultiPaySuche;
            switch (mMultiPaySuche)
            {
                case 0:
                    mSuchColumn = "";
                    break;
                case 1:
                    mSuchColumn = COL_NAM;
                    break;
                case 2:
                    mSuchColumn = COL_BLZ;
                    break;
                case 3:
                    mSuchColumn = COL_KTO;
                    break;
                case 4:
                    mSuchColumn = COL_BET;
                    break;
                case 5:
                    mSuchColumn = COL_LNR;
                    break;
                case 6:
                    mSuchColumn = COL_VWZ;
                    break;
                case 7:
                    mSuchColumn = COL_MND;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Runs a case-insensitive substring search over grdDaten from mStartRowSuche, after
        /// removing apostrophes from the text. For example, with a hit in row 4 the button shows
        /// 'weitersuchen' and the next search starts at row 5. If nothing further is found, a
        /// message appears and the search restarts at row 0.
        /// </summary>
        private void cmdSuche_Click(object sender, RoutedEventArgs e)
        {
            string stext = txtSuchText.Text.Trim().ToUpper();
            stext = stext.Replace("'", "");
            bool gefunden = false;
            int Count = 0;
            if (stext == "")
            {
                MessageBox.Show("Bitte geben Sie einen Suchtext ein.", SUCHE_SUCH, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            Count = mStartRowSuche;
            for (; Count < grdDaten.Rows; Count++)
            {
                if (mSuchColumn == "")
                {
                    for (int c = 0; c < sColumns.Length; c++)
                    {
                        if (grdDaten.GetText(Count, sColumns[c]).ToUpper().IndexOf(stext) > -1)
                        {
                            gefunden = true;
                            break;
                        }
                    }
                    // The inner break leaves only the column loop. This check ends the row loop,
                    // so Count keeps the row of the hit.
                    if (gefunden)
                    {
                        break;
                    }
                }
                else
                {
                    if (grdDaten.GetText(Count, mSuchColumn).ToUpper().IndexOf(stext) > -1)
                    {
                        gefunden = true;
                        break;
                    }
                }

            }
            if (gefunden)
            {
                cmdSuche.Content = SUCHE_WEITER;
                mStartRowSuche = Count + 1;
                grdDaten.Row = Count;
                // Selecting the hit through grdDaten_GridClicked also fills the form and history
                // for it.
                grdDaten_GridClicked(Count,0);
            }
            else
            {
                cmdSuche.Content = SUCHE_SUCH;
                mStartRowSuche = 0;
                MessageBox.Show("'" + stext + "' kann nicht gefunden werden.", SUCHE_SUCH,
                    MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private void txtSuchText_LostFocus(object sender, RoutedEventArgs e)
        {
            // Leaving the search box makes the next search start again at the top.
            cmdSuche.Content = SUCHE_SUCH;
            mStartRowSuche = 0;
        }

        private void Import()
        {
            Mibelix.Banco.Import.ElleRa frm = new Mibelix.Banco.Import.ElleRa(User.Db, "multipay");
            frm.ShowDialog();
            // The list is reloaded only when the import dialog reports Result 1.
            if (frm.Result == 1)
                ZeigeDaten();
        }

        /// <summary>
        /// In the deleted list (index 3) deletion is permanent and goes to EndgueltigEntfernen.
        /// Elsewhere the confirmed rows get Flags 3, which moves them to the deleted list. With no
        /// selection nothing happens.
        /// </summary>
        private void Delete()
        {
            if (cboZahlungen.SelectedIndex == 3)
            {
                EndgueltigEntfernen();
                return;
            }
            string MB = "Zahlung löschen";
            try
            {
                int n = grdDaten.SelectedRows.Count;
                string s = "";
                switch (n)
                {
                    case 0:
                        return;
                    case 1:
                        s = "Möchten Sie die markierte Zahlung wirklich zu den gelöschte Zahlungen verschieben?";
                        break;
                    default:
                        s = "Möchten Sie diese " + n.ToString() + " Zahlungen wirklich zu den gelöschte Zahlungen verschieben?";
                        MB = "Zahlungen löschen";
                        break;
                }
                if (MessageBox.Show(s
                    , MB, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    // Each value in SelectedRows is placed into the update as the Zahlungen ID.
                    foreach (int row in grdDaten.SelectedRows)
                    {
                        User.Db.Execute("Update Zahlungen set Flags = 3"
                            + " where ID = " + row.ToString());
                    }
                    ZeigeDaten();
                    // ZeigeDaten already ends in Leeren when rows remain. This call also resets
                    // the form when the reload found nothing.
                    Leeren();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + ex.ToString(), MB,
                              MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Follows the same confirmation pattern as Delete but removes the Zahlungen records. The
        /// dialog title switches to the plural for more than one row.
        /// </summary>
        private void EndgueltigEntfernen()
        {
            string MB = "Zahlung endgültig löschen";
            try
            {
                int n = grdDaten.SelectedRows.Count;
                string s = "";
                switch (n)
                {
                    case 0:
                        return;
                    case 1:
                        s = "Möchten Sie die markierte Zahlung wirklich endgültig entfernen?";
                        break;
                    default:
                        s = "Möchten Sie diese " + n.ToString() + " Zahlungen wirklich endgültig entfernen?";
                        MB = "Zahlungen endgültig löschen";
                        break;
                }
                if (MessageBox.Show(s
                    , MB, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    foreach (int row in grdDaten.SelectedRows)
                    {
                        User.Db.Execute("Delete from Zahlungen where ID = " + row.ToString());
                    }
                    ZeigeDaten();
                    Leeren();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + ex.ToString(), MB,
                              MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }


        /// <summary>
        /// Sets Flags back to 0, which puts the confirmed rows into the current list, since mode 0
        /// filters out only 2 and 3.
        /// </summary>
        private void ZahlungVerschieben()
        {
            string MB = "Zahlung verschieben";
            try
            {
                int n = grdDaten.SelectedRows.Count;
                string s = "";
                switch (n)
                {
                    case 0:
                        return;
                    case 1:
                        s = "Möchten Sie die markierte Zahlung wirklich zu den aktuellen Zahlungen verschieben?";
                        break;
                    default:
                        s = "Möchten Sie diese " + n.ToString() + " Zahlungen wirklich zu den aktuellen Zahlungen verschieben?";
                        MB = "Zahlungen verschieben";
                        break;
                }
                if (MessageBox.Show(s
                    , MB, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    foreach (int row in grdDaten.SelectedRows)
                    {
                        User.Db.Execute("Update Zahlungen set Flags = 0 where ID = " + row.ToString());
                    }
                    ZeigeDaten();
                    Leeren();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + ex.ToString(), MB,
                              MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Flags 2 moves the confirmed rows into the history list (cboZahlungen index 2), which is
        /// also where BereinigeZahlungen puts expired payments.
        /// </summary>
        private void ZahlungZuHistorieVerschieben()
        {
            string MB = "Zahlung zu Historie Verschieben";
            try
            {
                int n = grdDaten.SelectedRows.Count;
                string s = "";
                switch (n)
                {
                    case 0:
                        return;
                    case 1:
                        s = "Möchten Sie die markierte Zahlung wirklich zu der Historie verschieben?";
                        break;
                    default:
                        s = "Möchten Sie diese " + n.ToString() + " Zahlungen wirklich zu der Historie verschieben?";
                        MB = "Zahlungen zu Historie Verschieben";
                        break;
                }
                if (MessageBox.Show(s
                    , MB, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    foreach (int row in grdDaten.SelectedRows)
                    {
                        User.Db.Execute("Update Zahlungen set Flags = 2" +
                           " where ID = " + row.ToString());
                    }
                    ZeigeDaten();
                    Leeren();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + ex.ToString(), MB,
                              MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Opens the collective-order dialog for the current type (1 credits, 2 debits). On 'OK'
        /// its log is appended to Sammellauf.log under the configured log path. Then exactly one
        /// follow-up runs: with frm.Mandat set the list switches to index 0, with SaveXML set an
        /// XML file is written, otherwise ToAuftrag inserts the new SammelAufträge record as an
        /// order.
        /// </summary>
        private void Sammellauf()
        {
            int Typ = bGutschrift ? 1 : 2;
            MibelixSammellauf frm = new MibelixSammellauf(User.Db, Typ, 2);
            frm.ShowDialog();
            if (frm.Result == "OK")
            {
                //Log
                string s = frm.Log;
                bool bBegTxt, bBegXml;
                if(!string.IsNullOrEmpty(s))
                {
                    string sPath = BralaLia.GetSetting(BralaLia.mibelixSettings.LogPath);
                    StreamWriter rs = new StreamWriter(sPath + "Sammellauf.log",true);
                    rs.Write(s);
                    rs.Close();
                }
                bBegTxt = frm.Begleitzettel;
                bBegXml = frm.Overwrite;
                // Setting cboZahlungen raises its SelectionChanged handler, which reloads the
                // list, if the index actually changes.
                if (frm.Mandat)
                    cboZahlungen.SelectedIndex = 0;
                else if (frm.SaveXML)
                {
                    clsSammel.WriteXML(frm.SammelID, bGutschrift, frm.XMLName, false, bBegXml);
                }
                else
                {
                    if (frm.ToAuftrag)
                    {
                        using (RecordSet rs =
                            new RecordSet("SELECT * FROM SammelAufträge WHERE Id = " + frm.SammelID.ToString(), User.Db))
                        {
                            clsSammel.AuftragEinfügen(rs, 5);
                            clsAnzeige.ZeigeAnzahlAufträge();
                        }
                    }
            
                }
                 // Cover notes are printed whichever follow-up branch ran above.
                 if (bBegTxt)
                {
                    List<int> lSammel = new List<int> {frm.SammelID};
                    clsSammel.DruckBegleitzettel(lSammel);
                }
                // For cboTyp indices 0 and 1 this third argument equals Typ. Without order
                // management the page simply reloads.
                if (frm.SammelVerwaltung)
                    pageSammelauftraege.SammelEdit(frm.KontoID, frm.SammelID, cboTyp.SelectedIndex + 1);
                else
                    ZeigeDaten();
            }
        }

        private void Gruppen()
        {
            frmGruppen frm = new frmGruppen(-1, User.Db);

            frm.ShowDialog();
            // cboArt is refilled however the dialog was closed, so new or renamed groups appear.
            clsSammel.FillGruppenCombo(cboArt, true);
        }

        /// <summary>
        /// Collects payment and recipient IDs for the selected rows and for all grid rows. These go
        /// to the mass-edit dialog together with the first selected row's ID and first date. The
        /// list is reloaded only when the dialog returns true.
        /// </summary>
        private void MassenChange()
        {
            try
            {
                if (grdDaten.SelectedRows.Count < 1)
                    return;
                int Typ = bGutschrift ? 1 : 2;
                // mData is replaced by the first selected row, so a later Change acts on that
                // payment.
                mData = grdDaten.GetRowDataAsObject(grdDaten.SelectedRowNumbers[0]) as grdMultiPayDaten;
                List<int> lst = new List<int>();
                List<int> lAll = new List<int>();
                List<int> lempf = new List<int>();
                List<int> lallempf = new List<int>();
                grdMultiPayDaten d;
                foreach (int n in grdDaten.SelectedRowNumbers)
                {
                    d = grdDaten.GetRowDataAsObject(n) as grdMultiPayDaten;
                    lst.Add(d.ID);
                    lempf.Add(d.EmpfID);
                }
                for (int n = 0; n < grdDaten.Rows; n++)
                {
                    d = grdDaten.GetRowDataAsObject(n) as grdMultiPayDaten;
                    lAll.Add(d.ID);
                    lallempf.Add(d.EmpfID); 
                }

                frmSammelMassen frm = new frmSammelMassen(Typ, mData.ID, mData.Erstmals, lst, lAll, lempf, lallempf);
                frm.ShowDialog();
                if (frm.DialogResult.Value)
                {
                    ZeigeDaten();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + ex.ToString(), "Wiederkehrende Zahlungen: Massenänderungen",
                              MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Moves expired payments to history across every record whose Flags is neither 2 nor 3,
        /// regardless of type or group. One-off payments (Turnus 0) move when NextTermin lies
        /// before now, and recurring ones when Letztmals lies before now. A Letztmals that converts
        /// to DateTime.MinValue is kept.
        /// </summary>
        private void BereinigeZahlungen()
        {
            try
            {
                DateTime dtEmpf = DateTime.Now;
                DateTime dtHeute = DateTime.Now;
                int Count = 0;
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                using (RecordSet rs = new RecordSet("Select * from Zahlungen where Flags <> 2 and Flags <> 3", User.Db))
                {
                    rs.MoveFirst();
                    while (!rs.EOF)
                    {
                        if (rs.GetLong(COL_TRN) == 0)
                        {
                            dtEmpf = MibelixProcs.ConvHbci2Date(rs.GetValue("NextTermin"));
                            if (dtEmpf < dtHeute)
                            {
                                // Updating the current record of the open recordset writes Flags 2
                                // for that payment only.
                                rs.SetLong("Flags", 2);
                                rs.Update();
                                Count += 1;
                            }
                        }
                        else
                        {
                            dtEmpf = MibelixProcs.ConvHbci2Date(rs.GetValue(COL_LST));
                            if (dtEmpf < dtHeute && dtEmpf != DateTime.MinValue)
                            {
                                rs.SetLong("Flags", 2);
                                rs.Update();
                                Count += 1;
                            }
                        }
                        rs.MoveNext();
                    }

                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                    // The list is reloaded only when something was moved, and the message reports
                    // the count.
                    if(Count > 0)
                    {
                        MessageBox.Show("Es wurde " + Count.ToString() +  " Einträge zu die Historie verschoben.", 
                            "Zahlungen bereinigen", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        ZeigeDaten();
                    }
                    else
                        MessageBox.Show("Es wurde keine 'alte' Einträge gefunden.",
                            "Zahlungen bereinigen", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                MessageBox.Show(clsSammel.MB_FEHLER + ex.ToString(), "Zahlungen bereinigen",
                              MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Without a loaded payment (mEdit false) the form always inserts. With one the user
        /// chooses: Yes overwrites it, and No saves the form as a new payment. mEdit is cleared
        /// afterwards in every case.
        /// </summary>
        private void AskChange()
        {
            if (mEdit)
            {
                if (MessageBox.Show(
                    "Möchten Sie diese Zahlung ändern?\r\n" +
                    "Falls Sie 'Nein' wählen wird eine neue Zahlung angelegt.",
                    "Zahlung speichern", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    Change();
                else
                    Save();
            }
            else
                Save();
            mEdit = false;
        }

        /// <summary>
        /// Inserts a new Zahlungen record with an ID one above the highest existing ID and the next
        /// Nr from clsDb. The record gets KontoID 0 and the current type, and then the list is
        /// reloaded.
        /// </summary>
        private void Save()
        {
            try
            {
                int EmpfID = mibelixZahl.EmpfID;
                int NextID = clsDb.FindLastID("Zahlungen") + 1;
                int Nr = clsDb.DbGetNextNr("Zahlungen");
                using (RecordSet rs = new RecordSet("Select * from Zahlungen", User.Db))
                {
                    rs.AddNew();
                    rs.SetLong("ID", NextID);
                    rs.SetLong("Nr", Nr);
                    rs.SetLong("EmpfID", EmpfID);
                    rs.SetLong("KontoID", 0);
                    rs.SetLong("Typ", bGutschrift ? 1 : 2);
                    rs.SetValue(COL_BET, mibelixZahl.Betrag);
                    rs.SetValue("Währung", mibelixZahl.Währung);
                    rs.SetValue("Vwz", mibelixZahl.Vwz);
                    rs.SetValue("TextSchl", mibelixZahl.TextSchl);
                    rs.SetValue("Erstmals", mibelixZahl.AusfDatum);
                    rs.SetValue(COL_LST, mibelixZahl.EndDatum);
                    rs.SetLong(COL_TRN, mibelixZahl.Turnus);
                    // The form's date text is converted to HBCI form, then to a DateTime, and
                    // passed to GetNextTermin with the interval and now. The result is stored in
                    // HBCI form.
                    rs.SetValue("NextTermin",
                        MibelixProcs.ConvDate2Hbci(clsSammel.GetNextTermin(
                            MibelixProcs.ConvHbci2Date(MibelixProcs.ConvDateString2Hbci(mibelixZahl.AusfDatum)),
                            mibelixZahl.Turnus, DateTime.Now)));
                    rs.SetLong("Kategorie", mibelixZahl.Kategorie);
                    rs.SetValue("EndToEndId", mibelixZahl.EndToEndId);
                    rs.Update();
                }
                User.DataChanged = true;
                ZeigeDaten();
            }
            catch (Exception ex)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + ex.ToString(), "Zahlung speichern",
                              MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Overwrites the record of mData.ID with the form values, with both dates converted to
        /// HBCI form. Afterwards only the current grid row is redrawn through UpdateRow; the whole
        /// list is not reloaded.
        /// </summary>
        private void Change()
        {
            try
            {
                int EmpfID = mibelixZahl.EmpfID;
                int zID = grdDaten.GetRowData(grdDaten.Row);
                // ändere Zahlung
                using (RecordSet rs =
                    new RecordSet("Select * from Zahlungen where ID = " + mData.ID.ToString(), 
                        User.Db))
                {
                    rs.SetLong("EmpfID", EmpfID);
                    rs.SetLong("KontoID", 0);
                    rs.SetLong("Typ", bGutschrift ? 1 : 2);
                    rs.SetValue(COL_BET, mibelixZahl.Betrag);
                    rs.SetValue("Währung", mibelixZahl.Währung);
                    rs.SetValue("Vwz", mibelixZahl.Vwz);
                    rs.SetValue("TextSchl", mibelixZahl.TextSchl);
                    rs.SetValue("Erstmals", MibelixProcs.ConvDateString2Hbci(mibelixZahl.AusfDatum));
                    rs.SetValue(COL_LST, MibelixProcs.ConvDateString2Hbci(mibelixZahl.EndDatum));
                    rs.SetLong(COL_TRN, mibelixZahl.Turnus);
                    // NextTermin rules: a changed, non-zero interval restarts at the entered first
                    // date, interval 0 always recomputes, and an unchanged interval recomputes
                    // only if the first date changed. Otherwise the stored value is kept. For
                    // example, going from interval 1 to 3 sets NextTermin to the first date.
                    if (mTurnus != mibelixZahl.Turnus && mibelixZahl.Turnus != 0)
                    {
                        rs.SetValue("NextTermin", MibelixProcs.ConvDateString2Hbci(mibelixZahl.AusfDatum));
                    }
                    else if(mibelixZahl.Turnus == 0)
                    {
                        rs.SetValue("NextTermin",
                            MibelixProcs.ConvDate2Hbci(clsSammel.GetNextTermin(
                                MibelixProcs.ConvHbci2Date(MibelixProcs.ConvDateString2Hbci(mibelixZahl.AusfDatum)),
                                mibelixZahl.Turnus, DateTime.Now, false)));
                    }
                    else if(mErstmals != mibelixZahl.AusfDatum)
                        rs.SetValue("NextTermin",
                            MibelixProcs.ConvDate2Hbci(clsSammel.GetNextTermin(
                                MibelixProcs.ConvHbci2Date(MibelixProcs.ConvDateString2Hbci(mibelixZahl.AusfDatum)),
                                mibelixZahl.Turnus, DateTime.Now,false)));
                    rs.SetLong("Kategorie", mibelixZahl.Kategorie);
                    rs.SetValue("EndToEndId", mibelixZahl.EndToEndId);

                    rs.Update();
                }
                User.DataChanged = true;
                UpdateRow();
            }
            catch (Exception ex)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + ex.ToString(), "Zahlung bearbeiten",
                              MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Re-reads the joined row for mData.ID and redraws grid row grdDaten.Row in place. Each
        /// call through ZeigeZahlungZeile also appends an entry to clsSammel.lstSammel.
        /// </summary>
        private void UpdateRow()
        {
            using (RecordSet rs = new RecordSet(
                    "SELECT * FROM Empfänger E INNER JOIN Zahlungen Z ON Z.EmpfID = E.ID and Z.ID = " + mData.ID.ToString(), User.Db))
            {
                rs.MoveFirst();
                if (!rs.EOF)
                {
                    ZeigeZahlungZeile(rs, grdDaten.Row);
                }
            }
        }
        private void grdDetails_GridClicked(int Row, int ID)
        {
            // Marks the history grid as active, so that Drucken prints grdDetails.
            bHistorie = true;
        }


        #endregion eigene Prozeduren

        /// <summary>
        /// Marks the Oem2 key as handled while Shift is held, so that key combination does not
        /// reach the search box.
        /// </summary>
        private void txtSuchText_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Oem2 && bShift)
                e.Handled = true;
            if (e.Key == System.Windows.Input.Key.LeftShift || e.Key == System.Windows.Input.Key.RightShift)
            {
                bShift = true;
            }
        }

        private void txtSuchText_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.LeftShift || e.Key == System.Windows.Input.Key.RightShift)
            {
                bShift = false;
            }
        }

        #region Sorting
        /// <summary>
        /// Keeps clsSammel.lstSammel in the grid's order after a sort. It copies the sort column
        /// and direction into clsSammel and orders the list on the matching SammelVergleich
        /// property. Columns without a case, such as Gruppe, fall back to ordering by ID.
        /// </summary>
        private void grdDaten_GridSorted()
        {
            Log.Add("Wiederkehrende Zahlunhen: Sorting : Start");
            // lstSammel sortieren
            var sortSammel = new List<SammelVergleich>();
            clsSammel.SortColName = grdDaten.SortColumn;
            clsSammel.SortAscending = grdDaten.SortAscending;
            switch (clsSammel.SortColName)
            {
                case COL_BET:
                    if (clsSammel.SortAscending)
                        sortSammel = clsSammel.lstSammel.OrderBy(si => si.Betrag).ToList();
                    else
                        sortSammel = clsSammel.lstSammel.OrderByDescending(si => si.Betrag).ToList();
                    break;
                case COL_BLZ:
                    if (clsSammel.SortAscending)
                        sortSammel = clsSammel.lstSammel.OrderBy(si => si.BIC).ToList();
                    else
                        sortSammel = clsSammel.lstSammel.OrderByDescending(si => si.BIC).ToList();
                    break;
                case COL_KTO:
                    if (clsSammel.SortAscending)
                        sortSammel = clsSammel.lstSammel.OrderBy(si => si.IBAN).ToList();
                    else
                        sortSammel = clsSammel.lstSammel.OrderByDescending(si => si.IBAN).ToList();
                    break;
                case COL_VWZ:
                    if (clsSammel.SortAscending)
                        sortSammel = clsSammel.lstSammel.OrderBy(si => si.Verwendungszweck).ToList();
                    else
                        sortSammel = clsSammel.lstSammel.OrderByDescending(si => si.Verwendungszweck).ToList();
                    break;
                case COL_NAM:
                    if (clsSammel.SortAscending)
                        sortSammel = clsSammel.lstSammel.OrderBy(si => si.Name).ToList();
                    else
                        sortSammel = clsSammel.lstSammel.OrderByDescending(si => si.Name).ToList();
                    break;
                case COL_MND:
                    if (clsSammel.SortAscending)
                        sortSammel = clsSammel.lstSammel.OrderBy(si => si.Mandatsreferenz).ToList();
                    else
                        sortSammel = clsSammel.lstSammel.OrderByDescending(si => si.Mandatsreferenz).ToList();
                    break;
                case COL_LNR:
                    if (clsSammel.SortAscending)
                        sortSammel = clsSammel.lstSammel.OrderBy(si => si.LfdNr).ToList();
                    else
                        sortSammel = clsSammel.lstSammel.OrderByDescending(si => si.LfdNr).ToList();
                    break;
                case COL_NXT:
                    if (clsSammel.SortAscending)
                        sortSammel = clsSammel.lstSammel.OrderBy(si => si.Naechste).ToList();
                    else
                        sortSammel = clsSammel.lstSammel.OrderByDescending(si => si.Naechste).ToList();
                    break;
                case COL_LST:
                    if (clsSammel.SortAscending)
                        sortSammel = clsSammel.lstSammel.OrderBy(si => si.Letzte).ToList();
                    else
                        sortSammel = clsSammel.lstSammel.OrderByDescending(si => si.Letzte).ToList();
                    break;
                case COL_TRN:
                    if (clsSammel.SortAscending)
                        sortSammel = clsSammel.lstSammel.OrderBy(si => si.Turnus).ToList();
                    else
                        sortSammel = clsSammel.lstSammel.OrderByDescending(si => si.Turnus).ToList();
                    break;
                default:
                    if (clsSammel.SortAscending)
                        sortSammel = clsSammel.lstSammel.OrderBy(si => si.ID).ToList();
                    else
                        sortSammel = clsSammel.lstSammel.OrderByDescending(si => si.ID).ToList();
                    break;
            }
            // The sorted copy replaces lstSammel, so later checks see the grid's order.
            clsSammel.lstSammel = sortSammel;
            // The single-order check runs on the sorted list only in list mode 0, with
            // !bGutschrift passed as its debit flag.
            if(cboZahlungen.SelectedIndex == 0) // anhand lstSammel
                clsSammel.PruefeEinzelAuftraege(grdDaten, COL_NAM, COL_KTO, COL_BLZ, COL_MND, COL_BET, COL_VWZ
                        , !bGutschrift, false, false, false);
            Log.Add("Wiederkehrende Zahlunhen: Sorting : End");
        }



        #endregion
    }
}
