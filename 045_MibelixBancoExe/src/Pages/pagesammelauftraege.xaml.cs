/*
 * Lists batch payment orders from the Sammelaufträge table in grdDaten and shows the single items
 * of the selected batch in grdDetails, filtered by the type combo, the open/sent combo and the
 * active account. zeigeDaten rebuilds the list by reopening rsSammel through OpenRSSammel, then
 * usually calls grdDaten_GridClicked, which stores the batch ID in the static
 * clsSammel.gAktSammelID and loads that batch's items. Most actions read that static ID and the
 * shared rsSammel, so a reload can move the current batch to row 0 unless the caller saves and
 * restores it. The mbloaded flag keeps combo handlers from reloading while code changes
 * selections. Toolbar keys, context-menu keys and the Delete key dispatch to actions that write to
 * Sammelaufträge, SammelEinzel and Aufträge and then refresh the grids and the order counters.
 */
using Mibelix.Banco.Db;
using Mibelix.Banco.DockControls;
using Mibelix.Banco.Exe.Forms;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Hbci;
using Mibelix.Banco.Option;
using Mibelix.Banco.Parser;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Sammellauf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Mibelix.Banco.Exe.Pages
{
    public partial class pageSammelauftraege : MibelixPageBase
    {
        #region Members
        /// <summary>
        /// Column headers used as keys for SetText and GetText in both grids and handed to
        /// clsSammel for the duplicate and item checks; grdDetails_GridSorted switches on these
        /// same strings, so changing a header text changes which sort branch a column uses.
        /// </summary>
        public const string COL_BLZ = "BIC";
        public const string COL_KTO = "IBAN";
        public const string COL_BET = "Betrag";
        public const string COL_MND = "Mandatsreferenz";
        public const string COL_VWZ = "Verwendungszweck";
        public const string COL_NAM = "Name";

        /// <summary>
        /// Gate for the combo handlers and zeigeDaten: while false, selection changes made by code
        /// do not reload the list or save the type filter. Init sets it true at its end, and code
        /// that sets cboTyp clears it around the assignment.
        /// </summary>
        bool mbloaded = false;
        /// <summary>
        /// Recordset behind grdDaten, replaced by OpenRSSammel on every reload. IsGutschrift,
        /// CheckSammelAufteilung, ConvertToEinzel, the batch-level DeleteEinzel and the print
        /// methods search it by batch ID, so it reflects the filter of the last reload.
        /// </summary>
        Db.RecordSet rsSammel = new Db.RecordSet();
        /// <summary>
        /// Whether sending and the item checks warn about duplicate items; read from the user's
        /// option flag in Init and flipped and saved back by ToggleDoppelAuftrag.
        /// </summary>
        bool mDouble = false;
        /// <summary>
        /// Set when a new empty batch was created for the current add action. DoChooseSammel then
        /// skips its target dialog, and apmButtons_Click calls UpdateNewSammel afterwards.
        /// apmButtons_Click clears it at the start of every click.
        /// </summary>
        bool mbNew = false;
        /// <summary>
        /// True until the first reload; KontoChanged skips its reload while it is set, and both
        /// KontoChanged and a completed zeigeDaten clear it.
        /// </summary>
        bool mbInit = true;
        /// <summary>
        /// Answer of the dialog shown for the first batch of a multi-batch Delete. The batch-level
        /// DeleteEinzel stores result, option and target batch here and reuses them for every later
        /// batch, so the dialog appears once per delete.
        /// </summary>
        bool mFirstDeleteDialogResult = true;
        int mFirstDeleteOption = 0;
        int mFirstDeleteSammelID = 0;
        /// <summary>
        /// Which grid was used last: a click in grdDaten sets it true and a click in grdDetails
        /// sets it false. Drucken, the Delete key and the toolbar popup choose batch or item
        /// behaviour from it.
        /// </summary>
        bool bSammelTable = true;
        /// <summary>
        /// True while cboOpen shows sent batches; the popup builders then use the reduced menus for
        /// sent entries.
        /// </summary>
        bool bSent = false;
        /// <summary>
        /// Init flag passed to ZeigeEinzelDaten. It is true at start and after a multi-batch
        /// summary, so the next single-batch display is built with it; each single-batch display
        /// then clears it.
        /// </summary>
        bool bInitDetails = true;
        /// <summary>
        /// Set by constructors that choose the type filter themselves, so that the Loaded handler
        /// keeps that choice instead of the saved default; Loaded clears it again.
        /// </summary>
        bool mbTypVorgabe = false;
        int mSammelVorgabe = 0;
        #endregion

        #region Constructors
        /// <summary>
        /// Plain constructor: Init selects the first account, and the Loaded handler later applies
        /// the saved type filter and loads the list.
        /// </summary>
        public pageSammelauftraege()
        {
            InitializeComponent();
            Init();
        }

        /// <summary>
        /// Opens the page on one kind of batch: true selects type index 1, the transfer codes in
        /// OpenRSSammel; false selects index 2.
        /// </summary>
        public pageSammelauftraege(bool Sammelüberweisung)
        {
            InitializeComponent();
            Init();

            // mbloaded is cleared so that setting cboTyp neither reloads nor overwrites the saved
            // default filter in cboTyp_SelectionChanged.
            mbloaded = false;
            cboTyp.SelectedIndex = Sammelüberweisung ? 1 : 2;
            mbTypVorgabe = true;
            mbloaded = true;
            // Keeps the first KontoChanged call from reloading before the Loaded handler has done
            // the initial load.
            mbInit = true;
        }

        /// <summary>
        /// Opens the page on a given batch of a given account with a given type index; SammelEdit
        /// uses it. The static current batch ID is set before Init so that lookups during setup
        /// already refer to that batch.
        /// </summary>
        public pageSammelauftraege(int KontoID, int SammelID, int Modus)
        {
            InitializeComponent();
            clsSammel.gAktSammelID = SammelID;
            // Loaded selects the requested batch again after its reload, if the list shows it.
            mSammelVorgabe = SammelID;
            // Init(false) leaves the account combo unselected; the loop below selects the matching
            // account itself.
            Init(false);

            // Only a matching account gets the type filter and the account selection. With no
            // match the page keeps the default type filter.
            foreach (KontoDaten kd in cboKonto.Items)
                if (kd.KontoID == KontoID)
                {
                    // The type index is set without reload; the account selection right after it
                    // then reloads once through cboKonto_SelectionChanged with this filter.
                    mbloaded = false;
                    cboTyp.SelectedIndex = Modus;
                    mbloaded = true;
                    cboKonto.SelectedItem = kd;
                    // Selects the batch in the freshly loaded list, if the filter shows it.
                    SelectSammelAuftrag(SammelID);
                    mbTypVorgabe = true;
                }
        }
        #endregion

        #region Private fuctions
        /// <summary>
        /// Shared setup for all constructors: it wires the dock panel, colours the hint label,
        /// prepares grdDaten and the toolbars, and reads the duplicate-check option. mbloaded is
        /// set only at the end, so selection changes made during setup do not reload the list.
        /// bKonto false skips selecting the first account.
        /// </summary>
        private void Init(bool bKonto = true)
        {
            sammel.Init(spDock, spHeader);
            sammel.MenuClick += MenuClick;
            if (bKonto) cboKonto.SelectedIndex = 0;
            lblDatenUebernehmen.Background = BralaLia.Serializer.Colors.Farben.GetColor(Serialize.BanCoColors.eColors.xferGrueni);
            lblDatenUebernehmen.Foreground = BralaLia.Serializer.Colors.Farben.GetColor(Serialize.BanCoColors.eColors.xferGrueniText);
            // grdDaten runs in the mode with its own tab; the row virtualization setting below is
            // switched off for the same grid.
            grdDaten.Init(MibelixGridBase.eModus.WithOwnTab);
            grdDaten.RowVirtualization = false;
            FillToolBar();

            // MultiPay is enabled only when IsAllowed grants the payment function;
            // RefreshCommandCaptions repeats this check after each single-batch click.
            apmButtons.ItemEnabled("MultiPay", BralaLia.IsAllowed(BralaLia.mibelixFunctions.zero1ZahlungDurchfuehren, false));

            mDouble = BralaLia.Serializer.CurUser.Option.Flag.SammelCheckDoppel;
            grdDaten.MibelixKonten = User.Konten;

            mbloaded = true;
        }

        /// <summary>
        /// Refresh entry of the page base; UpdateSammelData reloads without jumping to row 0, so
        /// the current batch stays selected.
        /// </summary>
        public override void Aktualisiere()
        {
            UpdateSammelData();
        }

        public override void Drucken()
        {
            // With more than one batch selected, printing uses the batch list even when grdDetails
            // was clicked last.
            if (grdDaten.SelectedRows.Count > 1)
                bSammelTable = true;

            // Without the print right nothing happens; IsAllowed is called here with its default
            // second argument.
            if (!BralaLia.IsAllowed(BralaLia.mibelixFunctions.TransferPrint))
                return;

            // Example: one batch selected and an item clicked last (bSammelTable false) gives
            // DruckModus.Einzel; a batch click gives DruckModus.SammelListe.
            DruckModus m = bSammelTable ? DruckModus.SammelListe : DruckModus.Einzel;
            DruckOptionen opt = null;
            opt = clsDruck.WähleDruckBereich(m, true, grdDaten, grdDetails);
            // The print dialog was cancelled, so nothing is printed.
            if (!opt.Result) return;
            if (!bSammelTable)
            {
                // Item printing always uses the table layout, whatever layout the dialog returned.
                opt.Darstellung = DruckDarstellung.Tabelle;
                DruckEinzel(opt);
            }
            else
                DruckSammel(opt);
        }

        /// <summary>
        /// Called when the active account changes elsewhere. The first call after construction only
        /// clears mbInit; later calls store the account in clsSammel and reload the list.
        /// </summary>
        public override void KontoChanged()
        {
            if (!mbInit)
            {
                clsSammel.gAktKontoID = User.AktivKontoId;
                zeigeDaten();
                // For a single account, Senden is disabled for login-type accounts; with all
                // accounts shown the button keeps the state zeigeDaten gave it.
                if (!User.AlleKonten)
                    tbUnten.Button("send").IsEnabled =
                        User.Konten.ItemByID(User.AktivKontoId).KontoTyp != mibelixKontoTyp.Login;
            }
            mbInit = false;
        }

        /// <summary>
        /// Before the page closes, clsSammel.DeleteSammelWithoutName runs; returning true lets the
        /// close go ahead.
        /// </summary>
        public override bool PageClosing()
        {
            clsSammel.DeleteSammelWithoutName();
            return true;
        }

        public override void RefreshLayout()
        {
            // Reapplies colours after a layout or theme change; the label colours are the same
            // ones Init sets.
            tbUnten.Background = base.Background;
            lblDatenUebernehmen.Background = BralaLia.Serializer.Colors.Farben.GetColor(Serialize.BanCoColors.eColors.xferGrueni);
            lblDatenUebernehmen.Foreground = BralaLia.Serializer.Colors.Farben.GetColor(Serialize.BanCoColors.eColors.xferGrueniText);

            grdDaten.Refresh();
            grdDetails.Refresh();
        }

        // load sammel auf start
        private void MibelixPageBase_Loaded(object sender, RoutedEventArgs e)
        {
            // The load runs only once Init has set mbloaded; the active account is copied into
            // clsSammel first because OpenRSSammel tests that value.
            if (mbloaded)
            {
                clsSammel.gAktKontoID = User.AktivKontoId;
                // Unless a constructor set the type filter, the saved default type filter is
                // applied without firing cboTyp_SelectionChanged.
                // That handler would write the same value back and reload a second time.
                mbloaded = false;
                if (!mbTypVorgabe) cboTyp.SelectedIndex = BralaLia.Serializer.CurUser.Option.Setting.SammelPageShow;
                mbTypVorgabe = false;
                mbloaded = true;

                // A reload with bSelect true selects row 0 and shows its items.
                zeigeDaten();
                // For a page opened on a batch, that batch is selected afterwards. Its items are
                // shown only if SelectRowWithID really selected it; when the filter hides it, row
                // 0 stays shown. The preset is cleared so a later Loaded event does not repeat
                // this.
                if (mSammelVorgabe > 0)
                {
                    SelectSammelAuftrag(mSammelVorgabe);
                    if (grdDaten.SelectedRows.Contains(mSammelVorgabe)) grdDaten_GridClicked(grdDaten.Row, mSammelVorgabe);
                    mSammelVorgabe = 0;
                }
            }

            // Same Senden rule as in KontoChanged: for a single account, login-type accounts
            // cannot send.
            if (!User.AlleKonten)
                tbUnten.Button("send").IsEnabled = 
                    User.Konten.ItemByID(User.AktivKontoId).KontoTyp != mibelixKontoTyp.Login;
        }

        /// <summary>
        /// Entry point for other pages: builds the page for the given account, batch and type index
        /// and navigates to it.
        /// </summary>
        public static void SammelEdit(int KontoID, int SammelID, int Modus)
        {
            pageSammelauftraege page = new pageSammelauftraege(KontoID, SammelID, Modus);
            clsPages.NavigateToPage(page);
        }
        #endregion

        #region Update grids functions
        /// <summary>
        /// Called after an item was added: it redisplays the items of the current batch with the
        /// init flag set and then updates count and sum of the batch row. Exceptions are caught and
        /// dropped, so the grids then stay as they were.
        /// </summary>
        public void AddEinzel(int ID, bool bUpdateSammel = true)
        {
            try
            {
                clsSammel.ZeigeEinzelDaten(grdDetails, clsSammel.gAktSammelID, IsGutschrift(), true);
                if (bUpdateSammel) UpdateSammelGrid();
            }
            catch { }
        }

        /// <summary>
        /// Refreshes count and amount of the selected batch row from the database instead of
        /// rebuilding the whole list.
        /// </summary>
        private void UpdateSammelGrid()
        {
            // A row height below 10 leads to a full reload instead of the single-row update.
            if (grdDaten.RowHeight < 10)
            {
                zeigeDaten();
                return;
            }

            // Uses the first selected row number, which is expected to show
            // clsSammel.gAktSammelID.
            int Row = grdDaten.SelectedRowNumbers[0];
            // rsSammel is reopened so that later lookups by ID see the new totals.
            OpenRSSammel();
            using (Db.RecordSet rs = new Db.RecordSet("Select * from SammelAufträge where ID = " + clsSammel.gAktSammelID.ToString(), User.Db))
            {
                rs.MoveFirst();
                if (!rs.EOF)
                {
                    // Only the count and amount columns change; the other columns keep their text.
                    grdDaten.SetText(Row, "Aufträge", rs.GetLong("Anzahl").ToString());
                    grdDaten.SetText(Row, COL_BET, rs.GetValue(COL_BET).ToString());
                    grdDaten.SetItemSource();
                }
            }
        }

        /// <summary>
        /// Reload without auto-select, then the items of the current batch are redisplayed; unlike
        /// UpdateSammelData the grid selection is not set again here.
        /// </summary>
        public void UpdateSammel()
        {
            zeigeDaten(false);
            clsSammel.ZeigeEinzelDaten(grdDetails, clsSammel.gAktSammelID, IsGutschrift(clsSammel.gAktSammelID));
        }

        /// <summary>
        /// After one item was edited, copies its fields from SammelEinzel into the focused detail
        /// row and then refreshes the batch totals. Errors are caught and dropped.
        /// </summary>
        public void UpdateEinzel(int ID)
        {
            try
            {
                Db.RecordSet rs = new Db.RecordSet("Select * from Sammeleinzel where ID = " + ID.ToString(), User.Db);
                rs.MoveFirst();
                int Row = grdDetails.Row;
                // No focused detail row: nothing is updated, not even the batch totals.
                if (Row < 0) return;

                if (!rs.EOF)
                {
                    grdDetails.SetText(Row, COL_NAM, rs.GetValue(COL_NAM));
                    // The grid's IBAN and BIC columns take the Konto_Empf and BLZ_Empf fields.
                    grdDetails.SetText(Row, COL_KTO, rs.GetValue("Konto_Empf"));
                    grdDetails.SetText(Row, COL_BLZ, rs.GetValue("BLZ_Empf"));
                    grdDetails.SetText(Row, "Kategorie", rs.GetValue("Kategorie"));
                    grdDetails.SetText(Row, COL_BET, rs.GetValue(COL_BET));
                    grdDetails.SetText(Row, "Notiz", rs.GetValue("Notiz"));
                    // Line breaks and tabs become spaces so the purpose shows on one line; for
                    // example "Rg 1\nRg 2" shows as "Rg 1 Rg 2".
                    grdDetails.SetText(Row, COL_VWZ, rs.GetValue("Vwz").Replace("\n", " ").Replace("\t", " "));

                    // Hands the edited record to clsSammel.UpdateSammelVergleich; lstSammel, which
                    // grdDetails_GridSorted sorts, holds SammelVergleich items.
                    clsSammel.UpdateSammelVergleich(rs);
                }

                UpdateSammelGrid();
            }
            catch { }
        }

        public void SelectEinzel(int ID)
        {
            grdDetails.SelectRowWithID(ID);
        }
        #endregion

        #region Toolbar befüllen und callbacks
        /// <summary>
        /// Fills the two toolbars: tbUnten serves open batches and tbUntenSent serves sent ones,
        /// and cboOpen_SelectionChanged shows one at a time. The keys given here are the ones the
        /// click handlers switch on and the ones zeigeDaten and the Loaded handler use to enable
        /// buttons.
        /// </summary>
        void FillToolBar()
        {
            tbUnten.Add("_Senden", "send", "senden");
            tbUnten.Add("_Neu", "neu", "new");
            tbUnten.Add("Ex_portieren", "export", "exportblau");
            tbUnten.Add("_Ändern", "change", "edit");
            tbUnten.Add("_Löschen", "delete");
            // The "zusatz" entry opens a popup; tbUnten_Click ignores this key, and tbUnten_Popup
            // builds the menu.
            tbUnten.AddPopup("_Mehr ...", "zusatz");

            // The copy entry uses the "zusatz" image; its key "copy" leads to CopySent.
            tbUntenSent.Add("als Vorlage verwenden", "copy", "zusatz");
            tbUntenSent.Add("Drucken", "druck", "druck", "Markierte Sammelaufträge Drucken");
            tbUntenSent.Add("Löschen", "delete", "delete", "Markierte Sammelaufträge entfernen");
        }

        void MenuClick(string Key, string Changed)
        {
        }

        /// <summary>
        /// Reloads without selecting row 0, selects the current batch again and redisplays its
        /// items, so the view stays on the same batch.
        /// </summary>
        void UpdateSammelData()
        {
            zeigeDaten(false);
            SelectSammelAuftrag(clsSammel.gAktSammelID);
            clsSammel.ZeigeEinzelDaten(grdDetails, clsSammel.gAktSammelID, IsGutschrift(clsSammel.gAktSammelID));
        }
        #endregion

        #region Show data function
        /// <summary>
        /// Rebuilds grdDaten from a fresh rsSammel. A row is added only for batches whose account
        /// grants the Sammel right, so grid row numbers and recordset positions differ once any
        /// batch is skipped. Each row stores the batch ID and a clsRowData holding ID, row and
        /// account for later lookups.
        /// </summary>
        private void zeigeDaten(bool bSelect = true)
        {
            int Row, cID;
            cID = 0;

            try
            {
                // These early returns leave mbloaded and mbInit unchanged, because the statements
                // after the try block are skipped.
                if (!mbloaded) return;
                if (grdDaten == null) return;

                OpenRSSammel();
                grdDaten.Clear();

                Row = 0;
                while (!rsSammel.EOF)
                {
                    cID = rsSammel.GetLong("KontoID");
                    if (BralaLia.Rechte.HasRight(BralaLia.mibelixRights.Sammel, cID))
                    {
                        // The row count grows one row at a time, so Row counts only the batches
                        // that are shown.
                        grdDaten.Rows = Row + 1;
                        // Shows the account name when the user knows the account, otherwise the
                        // account ID as text; MultiPay relies on this when it parses the Konto
                        // column.
                        if (User.Konten.ItemByID(cID) != null)
                            grdDaten.SetText(Row, "Konto", User.Konten.ItemByID(cID).KontoName);
                        else
                            grdDaten.SetText(Row, "Konto", cID.ToString());
                        grdDaten.SetText(Row, "Typ", rsSammel.GetValue("Kennung"));
                        grdDaten.SetText(Row, COL_NAM, rsSammel.GetValue(COL_NAM));
                        grdDaten.SetText(Row, "Aufträge", rsSammel.GetLong("Anzahl").ToString());
                        // Any ':' characters are removed from the stored amount text before it is
                        // shown.
                        grdDaten.SetText(Row, COL_BET, rsSammel.GetValue(COL_BET).Replace(":", ""));
                        // Open batches show the execution date as stored. Sent batches fall back
                        // to the Datum column when no execution date is set.
                        if (cboOpen.SelectedIndex == 0)
                        {
                            grdDaten.SetText(Row, "Ausführungs-Datum", rsSammel.GetValue("AusfDatum"));
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(rsSammel.GetValue("AusfDatum")))
                                grdDaten.SetText(Row, "Ausführungs-Datum", rsSammel.GetValue("AusfDatum"));
                            else
                                grdDaten.SetText(Row, "Ausführungs-Datum", rsSammel.GetValue("Datum"));
                        }

                        grdDaten.SetText(Row, "Turnus", rsSammel.GetLong("Turnus").ToString());
                        grdDaten.SetText(Row, "Gläubiger-ID", rsSammel.GetValue("GläubigerID"));
                        grdDaten.SetText(Row, "Sequenz", rsSammel.GetValue("Sequenz"));
                        // An Einzelposten value of 1 shows "Ja"; every other value shows "Nein".
                        if (rsSammel.GetLong("Einzelposten") == 1)
                            grdDaten.SetText(Row, "Einzelposten", "Ja");
                        else
                            grdDaten.SetText(Row, "Einzelposten", "Nein");

                        // SetRowData stores the batch ID that SelectedRows, GetRowData and
                        // SelectRowWithID work with; the clsRowData object adds the account, which
                        // the send check and splitting read.
                        grdDaten.SetRowData(Row, rsSammel.GetLong("ID"));
                        clsRowData rowData = new clsRowData();
                        rowData.ID = (int)rsSammel.GetLong("ID");
                        rowData.Row = Row;
                        rowData.KontoID = (int)cID;
                        grdDaten.SetRowDataAsObject(Row, rowData);

                        Row++;
                    }

                    rsSammel.MoveNext();
                }
                grdDaten.SetItemSource();
                // With bSelect, row 0 is selected and its items are loaded through the click
                // handler, which also overwrites clsSammel.gAktSammelID; callers that keep their
                // own selection pass false.
                if (bSelect)
                {
                    grdDaten.Row = 0;
                    grdDaten_GridClicked(0, grdDaten.GetRowData(0));
                }

                // No visible rows: the hint for creating a batch replaces the details grid and the
                // batch actions are disabled. Senden, apmButtons_Click and DoChooseSammel test the
                // hint's visibility to detect this empty state.
                if (Row == 0)
                {
                    this.txtNewSammel.Visibility = Visibility.Visible;
                    this.grdDetails.Visibility = Visibility.Hidden;
                    tbUnten.Button("send").IsEnabled = false;
                    tbUnten.Button("export").IsEnabled = false;
                    tbUnten.Button("change").IsEnabled = false;
                    tbUnten.Button("delete").IsEnabled = false;
                }
                else
                {
                    this.txtNewSammel.Visibility = Visibility.Hidden;
                    this.grdDetails.Visibility = Visibility.Visible;
                    tbUnten.Button("send").IsEnabled = true;
                    tbUnten.Button("export").IsEnabled = true;
                    tbUnten.Button("change").IsEnabled = true;
                    tbUnten.Button("delete").IsEnabled = true;
                }
            }
            catch
            { }

            // Reached after a full load or a caught error, but not after the early returns at the
            // top.
            mbloaded = true;
            mbInit = false;
        }

        /// <summary>
        /// Builds the filter SQL from the type combo, the account and the open/sent combo, then
        /// reopens rsSammel at its first record. Example: type index 2, single account 7 and the
        /// open list give "... where (Kennung = 'HKSLA' OR ...) and  KontoID = 7 and Typ &lt;&gt;
        /// 10 and Status = 0".
        /// </summary>
        private void OpenRSSammel()
        {
            string sql = "Select * from Sammelaufträge where ";
            switch (cboTyp.SelectedIndex)
            {
                case 1:
                    sql += "(Kennung = 'HKSUB' OR Kennung = 'HKTSE' OR Kennung = 'HKCME' OR Kennung = 'HKCCM' OR Kennung = 'HKIPM') ";
                    break;
                case 2:
                    sql += "(Kennung = 'HKSLA' OR Kennung = 'HKSLE' OR Kennung = 'HKDME' OR Kennung = 'HKBME' OR Kennung = 'HKDMC') ";
                    break;
            }

            // "and " is added only when a Kennung clause was written; with type index 0 the WHERE
            // starts directly with the account or Typ clause.
            sql += sql.IndexOf("Kennung") > 0 ? "and " : "";
            // The test reads clsSammel.gAktKontoID while the inserted value is User.AktivKontoId;
            // Loaded and KontoChanged set the first from the second. With all accounts shown there
            // is no account clause.
            if (clsSammel.gAktKontoID > 0 && !User.AlleKonten)
                sql = sql + " KontoID = " + User.AktivKontoId.ToString() + " and ";

            sql = sql + "Typ <> 10";
            // Index 0 of cboOpen lists open batches (Status 0); every other index lists sent ones
            // with Status 1 or 4.
            if (cboOpen.SelectedIndex == 0)
                sql += " and Status = 0";
            else
                sql += " and (Status = 1 or Status = 4)"; //Status 4 ==> "versendet" alte Sammelaufträge

            // The previous recordset is closed before it is replaced.
            rsSammel.Close();
            rsSammel = new Db.RecordSet(sql, User.Db);
            rsSammel.MoveFirst();
        }

        /// <summary>
        /// Enables the add-to-batch entries after a single batch is clicked; Rechnung and MultiPay
        /// also need the payment right.
        /// </summary>
        private void RefreshCommandCaptions(int Row)
        {
            apmButtons.ItemEnabled("Einzel", true);
            apmButtons.ItemEnabled("Zahlung", true);
            apmButtons.ItemEnabled("Import", true);
            apmButtons.ItemEnabled("Gesendet", true);
            apmButtons.ItemEnabled("Termin", true);
            apmButtons.ItemEnabled("Offen", true);
            apmButtons.ItemEnabled("Rechnung", BralaLia.IsAllowed(BralaLia.mibelixFunctions.zero1ZahlungDurchfuehren, false));
            apmButtons.ItemEnabled("MultiPay", BralaLia.IsAllowed(BralaLia.mibelixFunctions.zero1ZahlungDurchfuehren, false));
        }
        #endregion

        #region REGION: XXXXXXXXXX GUI Event functions

        #region REGION: XXXXXXXXXX AnzeigeOptionen

        /// <summary>
        /// Account selection reloads the list once Init has finished.
        /// </summary>
        private void cboKonto_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (mbloaded) zeigeDaten();
        }

        /// <summary>
        /// Switches between the open and the sent view. Toolbars and the add panel change only when
        /// mbloaded is true, but zeigeDaten is called in both cases and returns at once while
        /// mbloaded is false.
        /// </summary>
        private void cboOpen_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (mbloaded)
            {
                if (cboOpen.SelectedIndex < 1)
                {
                    bSent = false;
                    tbUnten.Visibility = Visibility.Visible;
                    tbUntenSent.Visibility = Visibility.Hidden;
                    apmButtons.IsEnabled = true;
                }
                else
                {
                    bSent = true;
                    tbUnten.Visibility = Visibility.Hidden;
                    tbUntenSent.Visibility = Visibility.Visible;
                    apmButtons.IsEnabled = false;
                }
            }
            zeigeDaten();
        }

        /// <summary>
        /// A user change of the type filter reloads the list and becomes the saved default that
        /// Loaded applies next time; code that sets the index with mbloaded false skips both.
        /// </summary>
        private void cboTyp_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (mbloaded)
            {
                zeigeDaten();
                BralaLia.Serializer.CurUser.Option.Setting.SammelPageShow = cboTyp.SelectedIndex;
            }
        }
        #endregion

        /// <summary>
        /// "send" calls Senden(true), which sends at once; the context-menu key "auftrag" calls
        /// Senden(false), which only queues the orders.
        /// </summary>
        void tbUnten_Click(string key)
        {
            switch (key)
            {
                case "send": Senden(true); break;
                case "neu": New(); break;
                case "export": ExportSammel(); break;
                case "change": Change(); break;
                case "delete": Delete(); break;
                case "zusatz": break;
            }
        }

        void tbUntenSent_Click(string key)
        {
            switch (key)
            {
                case "copy": CopySent(); break;
                case "druck": Drucken(); break;
                case "delete": Delete(); break;
            }
        }

        /// <summary>
        /// Creates a new batch in two dialogs: the first asks for transfer or direct debit, the
        /// second is the new-batch form. Option 2 of the first dialog means direct debit; every
        /// other option means transfer.
        /// </summary>
        void New()
        {
            bool bGutschrift = true;

            // ask for sammelueberweisung/sammellastschrift new or not
            frmSammelHinzufuegen frm = new frmSammelHinzufuegen();
            frm.ShowDialog();
            // A closed or cancelled dialog gives a null or false DialogResult and ends here.
            if (frm.DialogResult != null && (bool)frm.DialogResult)
            {
                bGutschrift = frm.Option != 2;
            }
            else return;

            frmSammelNeu f = new frmSammelNeu(bGutschrift);
            f.ShowDialog();

            if (f.DialogResult != null && (bool)f.DialogResult)
            {
                // After the form is saved, the list is reloaded and the ID then held in
                // clsSammel.gAktSammelID is selected, then the batch counter is refreshed.
                zeigeDaten();
                SelectSammelAuftrag(clsSammel.gAktSammelID);
                clsAnzeige.ZeigeAnzahlSammelAuftr();
                // mbloaded is cleared around RefreshKonten so that selection events fired
                // meanwhile skip their reload.
                mbloaded = false;
                Global.MainWin.RefreshKonten(false);
                mbloaded = true;
            }
        }

        /// <summary>
        /// Opens the edit form for the current batch. Under the four-eyes rule the user must be
        /// allowed to edit the batch's signature; otherwise nothing happens.
        /// </summary>
        void Change()
        {
            if (User.Is4AugenPrinzip)
            {
                string signatur = clsSammel.GetSignatur(clsSammel.gAktSammelID);
                if (!User.UserCanEdit(signatur, true))
                {
                    return;
                }
            }

            frmSammelNeu f = new frmSammelNeu(IsGutschrift(clsSammel.gAktSammelID), true, clsSammel.gAktSammelID);
            f.ShowDialog();

            // The ID is kept before reloading, because zeigeDaten selects row 0 and its click
            // handler overwrites clsSammel.gAktSammelID.
            int curSelectedSammelID = clsSammel.gAktSammelID;

            if (f.DialogResult != null && (bool)f.DialogResult)
            {
                zeigeDaten();
                SelectSammelAuftrag(curSelectedSammelID);
                clsAnzeige.ZeigeAnzahlSammelAuftr();
                Global.MainWin.RefreshKonten(false);
            }
        }

        void Delete()
        {
            // Every selected batch is checked against the four-eyes rule.
            if (User.Is4AugenPrinzip)
            {
                foreach (int sid in grdDaten.SelectedRows)
                {
                    string signatur = clsSammel.GetSignatur(sid);
                    if (!User.UserCanEdit(signatur, true))
                    {
                        return;
                    }
                }
            }

            // Count drives the confirmation text: one batch gives the singular question, three
            // give "diese 3 Sammelaufträge".
            int Count = grdDaten.SelectedRows.Count;
            string Msg = "";
            bool bFirst = true;

            if (Count < 1) return;

            if (Count == 1)
                Msg = "Möchten Sie den markierten Sammelauftrag wirklich löschen?";
            else
                Msg = "Möchten Sie diese " + Count.ToString() + " Sammelaufträge wirklich löschen?";

            if (MessageBox.Show(Msg, "Sammelauftrag löschen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                // Each batch first goes through the batch-level DeleteEinzel, whose dialog appears
                // only for the first batch (bFirst). A false result stops the loop at once:
                // batches deleted before it stay deleted, and the list is not reloaded.
                List<int> SelRows = grdDaten.SelectedRows;
                foreach (int i in SelRows)
                {
                    bool IsGut = IsGutschrift(i);
                    if (!DeleteEinzel(IsGut, i, bFirst)) return;
                    bFirst = false;
                    // After its items were handled, the batch row and every queued order carrying
                    // its SammelID are removed.
                    User.Db.Execute("DELETE FROM Sammelaufträge WHERE ID=" + i.ToString());
                    User.Db.Execute("DELETE FROM Aufträge WHERE SammelID=" + i.ToString());
                }
            }
            else return;

            // Reload, then the order counters and the account list are refreshed.
            zeigeDaten();
            clsAnzeige.ZeigeAnzahlAufträge();
            clsAnzeige.ZeigeAnzahlSammelAuftr();
            Global.MainWin.RefreshKonten(false);
        }

        /// <summary>
        /// Copies each selected sent batch through clsSammel.CopySammel with empty name and
        /// reference; a result above 0 counts as one copy. The singular text appears only for
        /// exactly one copy, so 0 copies gives "0 Sammelaufträge wurde kopiert ...". The list is
        /// not reloaded here.
        /// </summary>
        void CopySent()
        {
            List<int> SelRows = grdDaten.SelectedRows;
            if (SelRows.Count == 0) return;

            int newID = 0;
            int cnt = 0;
            string s;
            foreach (int i in SelRows)
            {
                newID = clsSammel.CopySammel(i, "", "");
                if (newID > 0)
                    cnt++;
            }

            s = cnt == 1 ? "Der Sammelauftrag wurde kopiert und zu den offenen Sammelaufträgen hinzugefügt." :
                cnt.ToString() + " Sammelaufträge wurde kopiert und zu den offenen Sammelaufträgen hinzugefügt.";
            MessageBox.Show(s, "Sammelauftrag kopieren", MessageBoxButton.OK, MessageBoxImage.Information);

        }

        /// <summary>
        /// Turns every item of each selected batch into a single order, using the batch's account
        /// and execution date, then deletes the batch's items, the batch and its queued orders. The
        /// four-eyes check covers every selected batch before anything changes.
        /// </summary>
        void ConvertToEinzel()
        {
            if (User.Is4AugenPrinzip)
            {
                foreach (int sid in grdDaten.SelectedRows)
                {
                    string signatur = clsSammel.GetSignatur(sid);
                    if (!User.UserCanEdit(signatur, true))
                    {
                        return;
                    }
                }
            }

            int Count = grdDaten.SelectedRows.Count;
            string Msg = "";
            int cnt = 0;

            if (Count < 1) return;

            if (Count == 1)
                Msg = "Möchten Sie alle Einzelposten des markierten Sammelauftrags wirklich in Einzelaufträge umwandeln?";
            else
                Msg = "Möchten Sie  alle Einzelposten dieser " + Count.ToString() + " Sammelaufträge wirklich in Einzelaufträge umwandeln?";

            if (MessageBox.Show(Msg, "Sammelauftrag umwandeln", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                List<int> SelRows = grdDaten.SelectedRows;
                foreach (int i in SelRows)
                {
                    // A batch without items is skipped and stays in place.
                    using (Db.RecordSet rsEinzel = new Db.RecordSet("Select * from SammelEinzel where SammelID = " + i.ToString(), User.Db))
                    {
                        rsEinzel.MoveFirst();
                        if (!rsEinzel.EOF)
                        {
                            // rsSammel is moved to its first record before it is searched for the
                            // batch ID.
                            rsSammel.MoveFirst();
                            rsSammel.Find("ID", i.ToString());
                            if (!rsSammel.EOF)
                            {
                                string AusfDate = rsSammel.GetValue("AusfDatum");
                                string _kid = rsSammel.GetValue("KontoID");
                                int KontoID = 0;
                                // A KontoID text that is not a number leaves KontoID at 0.
                                Int32.TryParse(_kid, out KontoID);

                                // Conversions and deletions of one batch run in one transaction,
                                // which is committed even when the batch was not found in
                                // rsSammel.
                                User.Db.BeginTrans();
                                while (!rsEinzel.EOF)
                                {
                                    clsSammel.Einzel2Auftrag(rsEinzel, KontoID, AusfDate, false);
                                    // cnt counts items over all batches; batches with 3 and 5
                                    // items give 8 in the closing message.
                                    cnt++;
                                    rsEinzel.MoveNext();
                                }

                                User.Db.Execute("DELETE FROM SammelEinzel WHERE SammelID=" + i.ToString());
                                User.Db.Execute("DELETE FROM Sammelaufträge WHERE ID=" + i.ToString());
                                User.Db.Execute("DELETE FROM Aufträge WHERE SammelID=" + i.ToString());
                            }
                            User.Db.CommitTrans();
                        }
                    }
                }

                if (SelRows.Count > 1)
                    Msg = "Es wurden " + cnt.ToString() + " Einzelposten von " + SelRows.Count.ToString() + " Sammelaufträgen in Einzelaufträge umgewandelt.";
                else
                    Msg = "Es wurden " + cnt.ToString() + " Einzelposten in Einzelaufträge umgewandelt.";
                MessageBox.Show(Msg, "Sammelauftrag umwandeln", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else return;

            zeigeDaten();
            clsAnzeige.ZeigeAnzahlAufträge();
            clsAnzeige.ZeigeAnzahlSammelAuftr();
            Global.MainWin.RefreshKonten(false);
        }

        /// <summary>
        /// Switches the current batch between direct debit and transfer by writing a new Kennung on
        /// the batch and a common Kennung on all its items. The initial values describe a debit
        /// becoming a transfer. For a transfer, the first debit code that clsGVs reports as allowed
        /// is taken: HKDMC, then HKBME, otherwise HKDME.
        /// </summary>
        private void ConvertGutToLastschrift()
        {
            try
            {
                string von = "Sammellastschrift";
                string Zu = "Sammelüberweisung";
                string newKennung = "HKCME";
                string originalKennung = "HKCSE";

                if (IsGutschrift(clsSammel.gAktSammelID))
                {
                    von = "Sammelüberweisung";
                    Zu = "Sammellastschrift";

                    if (clsGVs.HbGVErlaubt("HKDMC", false, 0)) newKennung = "HKDMC";
                    else if (clsGVs.HbGVErlaubt("HKBME", false, 0)) newKennung = "HKBME";
                    else newKennung = "HKDME";

                    originalKennung = clsSammel.GetSammelKennung(false, false);
                }

                // Only an explicit No cancels; Yes goes on.
                if (MessageBox.Show("Möchten Sie die markierte " + von + " wirklich in eine " + Zu + " umwandeln?", "Sammelauftrag konvertieren", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No) return;


                using (Db.RecordSet SammelAuftrag = new Db.RecordSet("SELECT * FROM SammelAufträge WHERE Id = " + clsSammel.gAktSammelID.ToString(), User.Db))
                {
                    SammelAuftrag.MoveFirst();
                    if (!SammelAuftrag.EOF)
                    {
                        SammelAuftrag.SetValue("Kennung", newKennung);
                        SammelAuftrag.Update();
                    }
                }

                // Every item of the batch gets originalKennung, the value chosen above.
                User.Db.Execute("Update Sammeleinzel set Kennung = '" + originalKennung + "' where SammelID = " + clsSammel.gAktSammelID.ToString());

                // Reload without selecting row 0; errors end in the message below.
                zeigeDaten(false);
            }
            catch (Exception e)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + e.ToString(), "Sammelauftrag konvertieren", MessageBoxButton.OK, MessageBoxImage.Stop);
            }
        }

        /// <summary>
        /// Works in two passes over the selected batches. The first runs every check and
        /// confirmation and returns at the first refusal, so no order is written unless all
        /// selected batches pass it. The second pass writes or updates the queued orders. bSend
        /// true then starts the transmission; false only refreshes the working page.
        /// </summary>
        void Senden(bool bSend)
        {
            // Nothing to send while the empty-list hint is shown.
            if (txtNewSammel.Visibility == Visibility.Visible) return;
            try
            {
                // The split check returns false when the user declines or after a split, which
                // ends the send so the split batches can be reviewed.
                if (!CheckSammelAufteilung()) return;

                List<int> SelRows = grdDaten.SelectedRows;
                string kennung = "";
                bool bGut = true;
                int dat = 0;
                // Today's HBCI date and each batch date are compared as integers, so a later date
                // gives a larger number.
                int tod = MibelixProcs.StringToInt(MibelixProcs.TodayHbci());
                int cnt = 0;
                string msg = "Bitte beachten Sie: der gewählte Sammelauftrag ist noch nicht fällig.\r\n";

                foreach (int i in SelRows)
                {
                    if (User.Is4AugenPrinzip)
                    {
                        string signatur = clsSammel.GetSignatur(i);
                        if (!User.UserCanSend(signatur, true))
                        {
                            return;
                        }
                    }

                    bGut = IsGutschrift(i);
                    cnt++;
                    // Direct debits need valid mandate dates, a creditor ID and an execution date;
                    // an execution date of 0 stops with a message.
                    if (!bGut)
                    {
                        if (clsSammel.CheckMandatDate(grdDetails, i) > 0) return;
                        if (!clsSammel.CheckGlaeubigerID(i)) return;
                        if (clsSammel.GetSammelDate(i) == 0)
                        {
                            MessageBox.Show("SEPA - Sammellastschriften müssen ein gültiges Einzugsdatum haben. Klicken Sie auf 'Ändern' und geben Sie das Einzugsdatum ein.",
                                            "Sammelauftrag senden", MessageBoxButton.OK, MessageBoxImage.Warning);
                            return;
                        }
                    }
                    else
                    {
                        kennung = clsSammel.GetSammelKennung(i);
                        // Transfers other than HKCME whose date lies after today get a warning
                        // that they run at once; with several batches the text names the position,
                        // for example "der 2. gewählte Sammelauftrag".
                        if (kennung != "HKCME")
                        {
                            dat = clsSammel.GetSammelDate(i);
                            if (dat > tod)
                            {
                                if (SelRows.Count > 1)
                                    msg = "Bitte beachten Sie: der " + cnt.ToString() + ". gewählte Sammelauftrag ist noch nicht fällig.\r\n";
                                msg += "Wenn Sie diesen Auftrag an die Bank senden wird er sofort ausgeführt.";
                                if (MessageBox.Show(msg, "Sammelauftrag senden", MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.Cancel) return;
                            }
                        }
                    }

                    //check for double
                    if (mDouble)
                    {
                        // The duplicate check reads the rows currently in grdDetails.
                        if (clsSammel.GetDoubleAuftraege(grdDetails, COL_KTO, COL_BLZ, COL_BET, COL_VWZ) > 0)
                            if (MessageBox.Show("Es sind doppelte Aufträge vorhanden. Möchten Sie den Sammelauftrag trotzdem senden?",
                                         "Prüfe doppelte Einzelaufträge", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No) return;
                    }

                }

                // Second pass: under the four-eyes rule UserCanSend is called again, this time
                // with false as its second argument.
                foreach (int i in SelRows)
                {
                    if (User.Is4AugenPrinzip)
                    {
                        string signatur = clsSammel.GetSignatur(i);
                        if (!User.UserCanSend(signatur, false))
                        {
                            return;
                        }
                    }

                    // A batch without a queued order gets one inserted; an existing order is
                    // updated instead.
                    if (!clsSammel.DoesAuftragExist(i))
                    {
                        bGut = IsGutschrift(i);
                        if (!bGut)
                        {
                            if (!clsSammel.CheckMandatsRef(i, true)) return;
                            if (!clsSammel.CheckSequenz(i, true)) return;
                        }
                        // A batch that fails CheckSammel is skipped while the others go on.
                        if (!clsSammel.CheckSammel(i, 0, ""))
                        {
                            continue;
                        }

                        using (Db.RecordSet rs = new Db.RecordSet("SELECT * FROM SammelAufträge WHERE Id = " + i.ToString(), User.Db))
                        {
                            // Only batches with at least one item are queued; the IBAN/BIC check
                            // of the account can still end the whole send.
                            if (rs.GetLong("Anzahl") > 0)
                            {
                                if (!clsDb.CheckAndGetIbanBic(rs.GetLong("KontoID"), true)) return;
                                // Status 1 holds the order and 5 marks it unprocessed; sending now
                                // always uses 5, queuing follows the user's ZahlNeuStop option.
                                int Status = BralaLia.Serializer.CurUser.Option.Flag.ZahlNeuStop ? 1 : 5; //1..stop status 5..unbearbeiet
                                if (bSend) Status = 5;
                                clsSammel.AuftragEinfügen(rs, Status);
                                // For a negative Turnus the batch's item count is set to 0 once
                                // the order is queued.
                                if (rs.GetLong("Turnus") < 0) { rs.SetLong("Anzahl", 0); rs.Update(); }
                            }
                        }
                    }
                    else
                    {
                        using (Db.RecordSet rs = new Db.RecordSet("Select * from Aufträge where SammelID = " + i.ToString(), User.Db))
                        {
                            rs.MoveFirst();
                            if (!rs.EOF)
                            {
                                using (Db.RecordSet rsSA = new Db.RecordSet("SELECT * FROM SammelAufträge WHERE Id = " + i.ToString(), User.Db))
                                {
                                    rsSA.MoveFirst();
                                    if (!rsSA.EOF)
                                    {
                                        // Runs GetSammelKennungWithDate on the existing order when
                                        // the batch record still exists.
                                        clsSammel.GetSammelKennungWithDate(i, rs); //wiederkehrende nach DME ändern
                                    }
                                }
                                int Status = rs.GetLong("Status");
                                // An existing order is set to unprocessed (5) only when sending
                                // now; Update runs in both cases.
                                if (bSend && Status != 5) //nicht bearbeitete
                                {
                                    rs.SetLong("Status", 5); //unbearbeitet
                                }
                                rs.Update();
                            }
                        }
                    }
                }

                clsAnzeige.ZeigeAnzahlSammelAuftr();
                clsAnzeige.ZeigeAnzahlAufträge();
                if (bSend)
                    SendOrGoto(true);
                else
                    clsPages.Refresh(BralaLia.mibelixPages.WorkingPage);
            }
            catch (Exception e)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + e.ToString(), "Sammelauftrag senden", MessageBoxButton.OK, MessageBoxImage.Stop);
            }
        }

        /// <summary>
        /// Starts transmission through clsSend.HbDoSend when bSendNow is true; its result does not
        /// change anything here.
        /// </summary>
        void SendOrGoto(bool bSendNow)
        {
            if (bSendNow)
            {
                if (!clsSend.HbDoSend(true, false, false))
                {
                }
            }
        }

        /// <summary>
        /// Marks the selected batches as sent without transmitting them: Status 1, an optional send
        /// date, each item's purpose passed through AutoText.Get, and the queued orders deleted. It
        /// needs the print right.
        /// </summary>
        void AsSent()
        {
            if (!BralaLia.IsAllowed(BralaLia.mibelixFunctions.TransferPrint)) return;

            List<int> SelRows = grdDaten.SelectedRows;
            if (SelRows.Count < 1) return;

            DateTime dt = DateTime.Now;
            bool bChangeDate = false;

            MessageBox.Show("Bitte beachten Sie:\r\n" +
                            "Wenn Sie den Sammelauftrag als gesendet markieren, wird dieser nicht gesendet!\r\n" +
                            "Er wird nicht ausgeführt.\r\n" +
                            "Er wird aber aus den offenen Aufträgen entfernt.", "Sammelauftrag als gesendet markieren",
                            MessageBoxButton.OK, MessageBoxImage.Information);

            // Yes asks for a date; cancelling that date dialog still marks the batches but keeps
            // their dates. No keeps the dates, and Cancel aborts before anything changes.
            MessageBoxResult res = MessageBox.Show("Möchten Sie das Sende-Datum setzen?", "Sammelauftrag als gesendet markieren", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
            switch (res)
            {
                case MessageBoxResult.Cancel: return;
                case MessageBoxResult.No: break;
                case MessageBoxResult.Yes:
                    frmSammelDate frm = new frmSammelDate();
                    frm.ShowDialog();
                    if (frm.DialogResult != null && (bool)frm.DialogResult)
                    {
                        dt = frm.Date;
                        bChangeDate = true;
                    }
                    break;
            }

            foreach (int i in SelRows)
            {
                using (Db.RecordSet rs = new Db.RecordSet("SELECT * FROM SammelAufträge WHERE Id = " + i.ToString(), User.Db))
                {
                    rs.MoveFirst();
                    if (!rs.EOF)
                    {
                        rs.SetLong("Status", 1);
                        if (bChangeDate)
                        {
                            // The chosen date goes into AusfDatum for HKCME batches when clsGVs
                            // allows HKCME, otherwise into Datum.
                            if (rs.GetValue("Kennung") == "HKCME" && clsGVs.HbGVErlaubt("HKCME", false, 0))
                                rs.SetValue("AusfDatum", MibelixProcs.ConvDate2Hbci(dt));
                            else
                                rs.SetValue("Datum", MibelixProcs.ConvDate2Hbci(dt));
                        }

                        rs.Update();

                        using (Db.RecordSet rsEinzel = new Db.RecordSet("Select * from SammelEinzel where SammelID = " + i.ToString(), User.Db))
                        {
                            rsEinzel.MoveFirst();
                            while (!rsEinzel.EOF)
                            {
                                rsEinzel.SetValue("VWZ", AutoText.Get(rsEinzel.GetValue("Vwz")));
                                rsEinzel.MoveNext();
                            }
                            // Update runs once, after the loop over the items.
                            rsEinzel.Update();
                        }

                        User.Db.Execute("DELETE FROM Aufträge WHERE SammelID=" + i.ToString());
                    }
                }
            }

            zeigeDaten();
            clsAnzeige.ZeigeAnzahlAufträge();
            clsAnzeige.ZeigeAnzahlSammelAuftr();
            Global.MainWin.RefreshKonten(false);
        }

        /// <summary>
        /// Compares the item count of each selected batch with the maximum in the bank's parameter
        /// data and offers to split larger batches. It returns true to go on sending and false when
        /// sending must stop: empty batch, split declined or split done. verbose is the manual
        /// split from the context menu; it skips the "send anyway" question and reports when no
        /// split is needed.
        /// </summary>
        bool CheckSammelAufteilung(bool verbose = false)
        {
            int maxAnzahl = 0;
            List<int> lstAufteilen = new List<int>();
            int anzAufteilen = 0;
            int AnzahlEinzel = 0;
            MibelixBPD BPD = new MibelixBPD();
            int KontoID = 0;
            // f records the last step reached; the catch shows it together with the exception and
            // then returns true.
            string f = "Start";

            try
            {
                clsRowData cRow = (clsRowData)grdDaten.GetRowDataAsObject(grdDaten.Row);
                // No row data or an account below 1: no check, and sending goes on.
                if (cRow == null) return true;
                if (cRow.KontoID < 1) return true;
                KontoID = cRow.KontoID;

                if (KontoID == 0) KontoID = User.AktivKontoId;
                f = "KontoID 2 = " + KontoID.ToString();

                KontoDaten kd = User.Konten.ItemByID(KontoID);
                if (kd == null) return true;
                // The parameter data is loaded for the account's bank code and HBCI version from
                // the application data path.
                BPD.Load(User.Konten.ItemByID(KontoID).BLZ_Bank, User.Konten.ItemByID(KontoID).HBCIVersion,
                         Global.PathAppData, false);
                f = "BPD";

                if (BPD != null)
                {
                    f = "BPD geladen";
                    // The limit is read from the HICCMS parameters; a value of 0 skips the whole
                    // check.
                    maxAnzahl = MibelixProcs.StringToInt(BPD.GetValue("HICCMS", Elements.ParameterSammelueberweisung, SubElements.MaxAnzahlEinzelauftraege));
                    f = "Max Anzahl gelesen: " + maxAnzahl.ToString();
                    if (maxAnzahl > 0)
                    {
                        // The count shown in the focused row is read first; a count below 1
                        // returns false, so an empty batch is not sent.
                        Int32.TryParse(grdDaten.GetText(grdDaten.Row, "Aufträge"), out AnzahlEinzel);
                        if (AnzahlEinzel < 1) return false;

                        List<int> SelRows = grdDaten.SelectedRows;
                        f = "Selected Sammelaufträge: " + SelRows.Count.ToString();
                        foreach (int i in SelRows)
                        {
                            // The item count of each selected batch is read and compared with the
                            // limit.
                            if (rsSammel.Find("ID", i.ToString())) AnzahlEinzel = rsSammel.GetLong("Anzahl");
                            // Example: with a limit of 1000, a batch with 2500 items is listed for
                            // splitting and one with 800 is not.
                            if (maxAnzahl < AnzahlEinzel)
                            {
                                anzAufteilen++;
                                lstAufteilen.Add(i);
                            }
                        }

                        if (anzAufteilen > 0)
                        {
                            string s = "";
                            MessageBoxResult dres = MessageBoxResult.Cancel;

                            // verbose presets the answer to No, so the split question follows at
                            // once.
                            if (verbose)
                            {
                                s = "Ihr Institut unterstützt maximal " + maxAnzahl.ToString() + " Einzelaufträge für diese Art von Sammelaufträgen.\r\n";
                                dres = MessageBoxResult.No;
                            }
                            else
                            {
                                if (SelRows.Count > 1)
                                {
                                    s = "Ihr Institut unterstützt maximal " + maxAnzahl.ToString() + " Einzelaufträge für diese Art von Sammelaufträgen.\r\n";
                                    s += anzAufteilen.ToString() + " von " + SelRows.Count.ToString() + " gewählte Sammelaträge haben mehr Einzelaufträge.\r\n";
                                    s += "Möchten Sie trotzdem versuchen diese Aufträge zu versenden?";
                                }
                                else
                                {
                                    s = "Ihr Institut unterstützt maximal " + maxAnzahl.ToString() + " Einzelaufträge für diese Art von Sammelaufträgen.\r\n";
                                    s += "Möchten Sie trotzdem versuchen diesen Auftrag zu versenden?";
                                }
                                dres = MessageBox.Show(s, "Sammelauftrag senden", MessageBoxButton.YesNo, MessageBoxImage.Question);
                            }

                            // No to "send anyway" leads to the split question; Yes falls through
                            // and returns true, so the batches are sent unsplit.
                            if (dres == MessageBoxResult.No)
                            {
                                if (verbose)
                                {
                                    dres = MessageBox.Show(s + "Möchten Sie diesen Auftrag in mehrere Sammelaufträge splitten?", "Sammelauftrag aufteilen",
                                                          MessageBoxButton.YesNo, MessageBoxImage.Question);
                                }
                                else
                                {
                                    dres = MessageBox.Show("Möchten Sie diesen Auftrag in mehrere Sammelaufträge splitten?", "Sammelauftrag senden",
                                                          MessageBoxButton.YesNo, MessageBoxImage.Question);
                                }

                                if (dres == MessageBoxResult.No) return false;

                                foreach (int i in lstAufteilen)
                                {
                                    f = "DoSammelAufteilen";
                                    // A failed split returns false; batches split earlier in the
                                    // loop stay split.
                                    if (!clsSammel.DoSammelAufteilen(maxAnzahl, i)) return false;
                                }

                                if (anzAufteilen == 1)
                                {
                                    if (verbose) 
                                        s = "der Sammelauftrag wurde aufgeteilt.\r\nBitte überprüfen sie diese.";
                                    else
                                        s = "der Sammelauftrag wurde aufgeteilt.\r\nBitte überprüfen sie diese und Senden Sie den Auftrag erneut.";
                                }
                                else
                                {
                                    s = "die Sammelaufträge wurde aufgeteilt.\r\nBitte überprüfen sie diese und Senden Sie die Aufträge erneut.";
                                }

                                f = "ZeigeDaten";
                                // After splitting, the list is reloaded and the current batch
                                // selected again. False is returned in both modes, so a split is
                                // never followed directly by a send.
                                zeigeDaten();
                                f = "Select Sammel";
                                grdDaten.SelectRowWithID(clsSammel.gAktSammelID);
                                MessageBox.Show(s, "Sammelaufträge aufteilen", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                return false;
                            }
                        }
                        else
                            if (verbose)
                            {
                                string msg = "Ihr Institut unterstützt " + maxAnzahl.ToString() + " Einzelaufträge für diese Art von Sammelaufträgen.\r\n" +
                                            "Es ist keine Aufteilung nötig.";
                                MessageBox.Show(msg, "Sammelauftrag aufteilen", MessageBoxButton.OK, MessageBoxImage.Information);
                            }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + f + "\r\n\r\n" + ex.ToString(), "CheckSammelAufteilung", MessageBoxButton.OK, MessageBoxImage.Stop);
            }
            return true;
        }

        /// <summary>
        /// Opens the export form for the selected batches; after OK it can also print cover sheets
        /// and payment slips for the same IDs.
        /// </summary>
        void ExportSammel()
        {
            List<int> SelRows = grdDaten.SelectedRows;
            if (SelRows.Count < 1) return;

            frmSammelExport f = new frmSammelExport(SelRows);
            f.ShowDialog();
            if (f.DialogResult != null && (bool)f.DialogResult)
            {
                if (f.DruckBegleitzettel) clsSammel.DruckBegleitzettel(SelRows);
                if (f.DruckZBeleg) clsSammel.SammelZahlungsbelegDruck(grdDetails, SelRows, User.AktivKontoId);
            }
        }

        void SelectSammelAuftrag(int ID)
        {
            grdDaten.SelectRowWithID(ID);
        }

        #region REGION: XXXXXXXXXX GridEvents

        /// <summary>
        /// Reacts to a batch row click and is also called by code after reloads. Several selected
        /// batches get a combined view. A single batch becomes clsSammel.gAktSammelID, its items
        /// are loaded and, below 1000 items, sorted and checked, and Senden is enabled by the
        /// account type. Errors are caught and dropped.
        /// </summary>
        void grdDaten_GridClicked(int Row, int ID)
        {
            bSammelTable = true;

            // Wait cursor for the load; it is reset after the try block, after errors too.
            System.Windows.Input.Mouse.OverrideCursor = Cursors.Wait;

            try
            {
                if (grdDaten.SelectedRows.Count > 1)
                {
                    clsSammel.ZeigeSammelDetails(grdDaten, grdDetails, true);
                    bInitDetails = true;
                }
                else
                {
                    clsSammel.gAktSammelID = ID;
                    // An ID of 0 or less, as with no row data, gives an empty details grid.
                    if (clsSammel.gAktSammelID > 0)
                    {
                        grdDetails.SetItemContainerEvent(true);
                        clsSammel.ZeigeEinzelDaten(grdDetails, clsSammel.gAktSammelID, IsGutschrift(), bInitDetails);
                        // From 1000 items up, the sorting and item checks in grdDetails_GridSorted
                        // are skipped.
                        if (clsSammel.lstSammel.Count < 1000) grdDetails_GridSorted();

                        // Later single clicks pass false to ZeigeEinzelDaten until a
                        // multi-selection sets the flag again.
                        bInitDetails = false;

                        clsRowData cRow = grdDaten.GetRowDataAsObject(Row) as clsRowData;
                        int KontoID = cRow.KontoID;
                        tbUnten.Button("send").IsEnabled = User.Konten.ItemByID(KontoID).KontoTyp != mibelixKontoTyp.Login;
                        RefreshCommandCaptions(Row);
                    }
                    else grdDetails.SetItemSource(true);
                }
            }
            catch { }

            System.Windows.Input.Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Double click opens the edit form for the clicked batch; a row height below 1 ignores it.
        /// </summary>
        void grdDaten_GridDblClicked(int Row, int ID)
        {
            if (grdDaten.RowHeight < 1) return;
            bSammelTable = true;
            clsSammel.gAktSammelID = ID;
            Change();
        }

        /// <summary>
        /// Adds items to a batch by the method the key names. Without a current batch a new one is
        /// created first, its type taken from the type filter or, when both types are listed, from
        /// a dialog. A new batch still empty afterwards goes to DeleteSammelWithoutName; otherwise
        /// the list is reloaded and the batch selected again.
        /// </summary>
        void apmButtons_Click(string key)
        {
            bool show = false;
            mbNew = false;
            bool bGut = true;

            // The empty-list hint means there is no batch to add to, so a new one is forced.
            if (txtNewSammel.Visibility == Visibility.Visible) clsSammel.gAktSammelID = 0;

            // With all accounts shown and no batch to add to, the user must first choose an
            // account.
            if (User.AlleKonten && (clsSammel.gAktSammelID == 0 || grdDaten.Rows == 0))
            {
                MessageBox.Show("Bitte wählen Sie ein Konto aus.", "Einzelauftrag hinzufügen", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // eventuell neuen Sammelauftrag anlegen
            if (clsSammel.gAktSammelID == 0 || grdDaten.Rows == 0)
            {
                // ask for sammelueberweisung/sammellastschrift
                switch (cboTyp.SelectedIndex)
                {
                    case 0: //beide modi
                        frmSammelHinzufuegen frm = new frmSammelHinzufuegen();
                        frm.ShowDialog();
                        if (frm.DialogResult != null && (bool)frm.DialogResult)
                        {
                            bGut = frm.Option != 2;
                        }
                        else return;
                        break;
                    case 1: bGut = true; break; //nur Sammelüberweisung
                    case 2: bGut = false; break; //nur Lastschrift
                }

                // SaveNewSammel creates the batch; if it fails, nothing is added.
                if (!clsSammel.SaveNewSammel(bGut)) return;
                mbNew = true;
            }
            else
            {
                if (User.Is4AugenPrinzip)
                {
                    // An existing batch must pass the four-eyes edit check; its type then comes
                    // from IsGutschrift.
                    if (!clsSammel.CanUserEdit(clsSammel.gAktSammelID)) return;
                }
                bGut = IsGutschrift();
            }

            switch (key)
            {
                case "Einzel": show = Verschieben(clsSammel.eSammelSentModus.Einzel, bGut); break;
                case "ZahlungNeu": show = ZahlungErfassen(bGut); break;
                // Due invoices can only be added to transfers.
                case "Rechnung":
                    if (!bGut)
                    {
                        MessageBox.Show("Bitte beachten Sie, dass fällige Rechnungen nur Sammelüberweisungen hinzugefügt werden können.", "Fällige Rechnungen hinzufügen");
                        return;
                    }
                    show = FaelligeRechnungen();
                    break;
                case "MultiPay": show = MultiPay(mbNew, bGut); break;
                case "Termin": show = Verschieben(clsSammel.eSammelSentModus.Termin, bGut); break;
                case "Sammel": show = VerschiebenSammel(bGut); break;
                case "Offen": show = VerschiebenSammel(clsSammel.eSammelSentModus.Open, bGut); break;
                case "Gesendet": show = VerschiebenSammel(clsSammel.eSammelSentModus.Sent, bGut); break;
                case "Import": show = Verschieben(clsSammel.eSammelSentModus.Datei, bGut); break;
            }

            // Clears the panel's selection so the same entry can be clicked again.
            apmButtons.Selected = "";

            if (show)
            {
                // No items after an action other than MultiPay: DeleteSammelWithoutName runs
                // instead of a reload.
                if (grdDetails.Rows == 0 && key != "MultiPay")
                {
                    clsSammel.DeleteSammelWithoutName();
                }
                else
                {
                    // A batch created by this click goes through UpdateNewSammel before the
                    // reload.
                    if (mbNew) clsSammel.UpdateNewSammel(bGut);

                    zeigeDaten(false);
                    SelectSammelAuftrag(clsSammel.gAktSammelID);
                    grdDaten_GridClicked(grdDaten.Row, clsSammel.gAktSammelID);
                }
            }
            else
            {
                // The action was cancelled: the same cleanup, then a reload and the current batch
                // selected again.
                clsSammel.DeleteSammelWithoutName();
                zeigeDaten(false);
                SelectSammelAuftrag(clsSammel.gAktSammelID);
            }
        }

        /// <summary>
        /// Builds the title of the items panel: a transfer named Miete with 3 items gives
        /// "Sammelüberweisung: 'Miete' 3 Einzelaufträge (&lt;amount&gt; &lt;currency&gt;)". Without
        /// a record the title is "Sammelaufträge".
        /// </summary>
        private void ShowSammelDataInDockBar()
        {
            using (Db.RecordSet rsSammel = new Db.RecordSet("SELECT * FROM SammelAufträge WHERE Id = " + clsSammel.gAktSammelID.ToString(), User.Db))
            {
                rsSammel.MoveFirst();
                string OrgTitel = "Sammelaufträge";
                if (!rsSammel.EOF)
                {
                    OrgTitel = IsGutschrift(clsSammel.gAktSammelID) ? "Sammelüberweisung: '" : "Sammellastschrift: '";
                    OrgTitel += rsSammel.GetValue(COL_NAM);
                    OrgTitel = OrgTitel + "' " + rsSammel.GetLong("Anzahl").ToString() + " Einzelaufträge (";
                    OrgTitel = OrgTitel + MibelixProcs.FormatBetrag(rsSammel.GetValue(COL_BET)) + " ";
                    OrgTitel = OrgTitel + rsSammel.GetValue("Währung") + ")";
                }
                sammel.ItemByKey("einzel").Title = OrgTitel;
            }
        }

        /// <summary>
        /// Entry form in mode 1 for transfers and mode 2 for direct debits, with item ID 0; returns
        /// whether the form changed anything.
        /// </summary>
        bool ZahlungErfassen(bool bGutschrift)
        {
            int Modus = bGutschrift ? 1 : 2;
            frmSammelZahlForm frm = new frmSammelZahlForm(Modus, clsSammel.gAktSammelID, 0, false);
            frm.ShowDialog();
            return frm.Changed;
        }
        #endregion

        #region REGION: XXXXXXXXXX grdDetails

        /// <summary>
        /// Marks the items grid as used last, which affects printing, the Delete key and the
        /// toolbar popup.
        /// </summary>
        void grdDetails_GridClicked(int Row, int ID)
        {
            bSammelTable = false;
        }

        void grdDetails_GridDblClicked(int Row, int ID)
        {
            ChangeOne(Row, ID);
        }

        /// <summary>
        /// Stores sort column and direction in clsSammel, where grdDetails_GridSorted reads them.
        /// </summary>
        void grdDetails_GridSorting(int col, string colName, bool Ascending)
        {
            clsSammel.SortAscending = Ascending;
            clsSammel.SortColName = colName;
            clsSammel.SortColIndex = col;
        }
        #endregion

        #region REGION: XXXXXXXXXX grdEinzel Functions

        /// <summary>
        /// Edits the focused item alone, or opens the mass change for all selected items.
        /// </summary>
        void ChangeEinzel(bool bSingle)
        {
            int Row = grdDetails.Row;
            int ID = grdDetails.GetRowData(Row);
            if (bSingle) ChangeOne(Row, ID);
            else ChangeAll(Row, ID);
        }

        /// <summary>
        /// Opens the item entry form for one item of the current batch, under the four-eyes edit
        /// check, and hands over clsSammel's list of item IDs for paging.
        /// </summary>
        void ChangeOne(int Row, int ID)
        {
            if (User.Is4AugenPrinzip)
            {
                string signatur = clsSammel.GetSignatur(clsSammel.gAktSammelID);
                if (!User.UserCanEdit(signatur, true))
                {
                    return;
                }
            }

            // A row height below 1 stops here, as in grdDaten_GridDblClicked.
            if (grdDetails.RowHeight < 1) return;
            bSammelTable = false;
            int Modus = IsGutschrift(clsSammel.gAktSammelID) ? 1 : 2;
            frmSammelZahlForm frm = new frmSammelZahlForm(Modus, clsSammel.gAktSammelID, ID, true);
            frm.EinzelIDs = clsSammel.EinzelIDs;
            frm.ShowDialog();
        }

        /// <summary>
        /// Mass change for the selected items of the current batch. After OK, the batch totals are
        /// recomputed, the list is reloaded and the batch selected and shown again.
        /// </summary>
        void ChangeAll(int Row, int ID)
        {
            if (User.Is4AugenPrinzip)
            {
                string signatur = clsSammel.GetSignatur(clsSammel.gAktSammelID);
                if (!User.UserCanEdit(signatur, true))
                {
                    return;
                }
            }

            bSammelTable = false;
            int Modus = IsGutschrift(clsSammel.gAktSammelID) ? 1 : 2;
            frmSammelMassen frm = new frmSammelMassen(Modus, clsSammel.gAktSammelID, ID, true, clsSammel.eSammelChangeModus.Sammel);
            List<int> SelRows = grdDetails.SelectedRows;
            frm.EinzelIDs = SelRows;
            frm.ShowDialog();
            if ((bool)frm.DialogResult)
            {
                clsSammel.UpdateSammelDetails(clsSammel.gAktSammelID);
                zeigeDaten(false);
                grdDaten.SelectRowWithID(clsSammel.gAktSammelID);
                grdDaten_GridClicked(grdDaten.Row, clsSammel.gAktSammelID);
            }
        }

        /// <summary>
        /// Deletes the selected items after a question, recomputes the batch and its queued order,
        /// then reloads with the batch selected and its items redisplayed.
        /// </summary>
        void DeleteSelectedEinzel()
        {
            if (MessageBox.Show("Möchten Sie die markierte Einzelaufträge aus dem Sammelauftrag wirklich löschen?",
                                                 "Einzelaufträge löschen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                DeleteEinzelAuftrag();
                clsSammel.UpdateSammelDetails(clsSammel.gAktSammelID);
                clsSammel.AuftragAktualisieren(clsSammel.gAktSammelID);
                zeigeDaten(false);
                grdDaten.SelectRowWithID(clsSammel.gAktSammelID);
                clsSammel.ZeigeEinzelDaten(grdDetails, clsSammel.gAktSammelID, IsGutschrift());
            }
        }

        /// <summary>
        /// Handles the move dialog for the selected items. Option 0 deletes them, 1 turns them into
        /// single orders, 2 and 3 move them to another batch, 4 turns them into single orders with
        /// Echtzeit set. Afterwards the source batch is recomputed; if that removed it
        /// (mSammelDeleted), its queued orders are deleted and row 0 is shown.
        /// </summary>
        void DeleteEinzel()
        {
            try
            {
                if (User.Is4AugenPrinzip)
                {
                    string signatur = clsSammel.GetSignatur(clsSammel.gAktSammelID);
                    if (!User.UserCanEdit(signatur, true))
                    {
                        return;
                    }
                }

                bool bGut = IsGutschrift();
                frmSammelEinzelDelete frm = new frmSammelEinzelDelete(bGut, grdDetails.SelectedRows.Count > 1);
                frm.ShowDialog();
                if (frm.DialogResult != null && (bool)frm.DialogResult)
                {
                    int Option = frm.Option;
                    int sID = frm.SammelID;
                    switch (Option)
                    {
                        case 0: DeleteEinzelAuftrag(); break;
                        case 1: Einzel2Auftrag(); break;
                        case 2: Einzel2Sammel(ref sID); break;
                        case 3: Einzel2Sammel(ref sID); break;
                        case 4: Einzel2Auftrag(true); break;
                    }

                    grdDetails.CollapseOptions();
                    // mSammelDeleted is cleared before UpdateSammelDetails, so only that call can
                    // set it.
                    clsSammel.mSammelDeleted = false;
                    clsSammel.UpdateSammelDetails(clsSammel.gAktSammelID);
                    if (!clsSammel.mSammelDeleted)
                        clsSammel.AuftragAktualisieren(clsSammel.gAktSammelID);
                    else
                        User.Db.Execute("Delete from Aufträge where SammelID = " + clsSammel.gAktSammelID.ToString());

                    // The target batch of a move is recomputed too, and its order refreshed when
                    // it differs from the source.
                    if (sID > 0) clsSammel.UpdateSammelDetails(sID);
                    if (sID != clsSammel.gAktSammelID) clsSammel.AuftragAktualisieren(sID);

                    zeigeDaten(false);
                    if (clsSammel.mSammelDeleted)
                    {
                        grdDaten.Row = 0;
                        grdDaten_GridClicked(0, grdDaten.GetRowData(0));
                    }
                    else
                        grdDaten.SelectRowWithID(clsSammel.gAktSammelID);

                    clsSammel.ZeigeEinzelDaten(grdDetails, clsSammel.gAktSammelID, IsGutschrift());
                }
                clsAnzeige.ZeigeAnzahlAufträge();
                clsAnzeige.ZeigeAnzahlSammelAuftr();
                Global.MainWin.RefreshKonten(false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + ex.ToString(), "DeleteEinzel", MessageBoxButton.OK, MessageBoxImage.Stop);
                // After the message the exception is thrown on to the caller.
                throw;
            }
            clsSammel.mSammelDeleted = false;
        }

        /// <summary>
        /// Handles the items of one batch that Delete is about to remove. With bFirst the dialog
        /// runs and its answer is stored in the mFirstDelete fields; later calls reuse it. Option 0
        /// deletes the items, 1 turns them into single orders in a transaction, 3 moves them to the
        /// chosen batch; other options leave them. False, on cancel or error, stops Delete.
        /// </summary>
        private bool DeleteEinzel(bool bGut, int ID, bool bFirst)
        {
            bool TransOffen = false;
            try
            {
                if (User.Is4AugenPrinzip)
                {
                    string signatur = clsSammel.GetSignatur(clsSammel.gAktSammelID);
                    if (!User.UserCanEdit(signatur, true))
                    {
                        return false;
                    }
                }

                if (bFirst)
                {
                    frmSammelEinzelDelete frm = new frmSammelEinzelDelete(bGut, ID);
                    frm.ShowDialog();
                    // The dialog's answer is kept as a bool, so a cancelled dialog stops this and
                    // every later batch.
                    mFirstDeleteDialogResult = (bool)frm.DialogResult;
                    mFirstDeleteOption = frm.Option;
                    mFirstDeleteSammelID = frm.SammelID;
                }

                if (mFirstDeleteDialogResult)
                {
                    switch (mFirstDeleteOption)
                    {
                        case 0: User.Db.Execute("DELETE FROM SammelEinzel WHERE SammelID=" + ID.ToString()); break;
                        case 1:
                            using (Db.RecordSet rsEinzel = new Db.RecordSet("Select * from SammelEinzel where SammelID = " + ID.ToString(), User.Db))
                            {
                                rsEinzel.MoveFirst();
                                if (!rsEinzel.EOF)
                                {
                                    rsSammel.MoveFirst();
                                    rsSammel.Find("ID", ID.ToString());
                                    if (!rsSammel.EOF)
                                    {
                                        string AusfDate = rsSammel.GetValue("AusfDatum");
                                        string _kid = rsSammel.GetValue("KontoID");
                                        int KontoID = 0;
                                        Int32.TryParse(_kid, out KontoID);

                                        // TransOffen records the open transaction so that the
                                        // catch can roll it back.
                                        TransOffen = User.Db.BeginTrans();
                                        while (!rsEinzel.EOF)
                                        {
                                            clsSammel.Einzel2Auftrag(rsEinzel, KontoID, AusfDate, false);
                                            rsEinzel.MoveNext();
                                        }
                                        User.Db.Execute("DELETE FROM SammelEinzel WHERE SammelID=" + ID.ToString());
                                    }
                                    User.Db.CommitTrans();
                                    TransOffen = false;
                                }
                            }
                            break;
                        case 3:
                            User.Db.Execute("Update SammelEinzel Set SammelID = " + mFirstDeleteSammelID.ToString() + " WHERE SammelID=" + ID.ToString());
                            clsSammel.UpdateSammelDetails(mFirstDeleteSammelID);
                            break;
                    }
                }
                else return false;
            }
            catch (Exception ex)
            {
                if (TransOffen)
                    User.Db.RollbackTrans();
                MessageBox.Show(clsSammel.MB_FEHLER + ex.ToString(), "DeleteEinzel", MessageBoxButton.OK, MessageBoxImage.Stop);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Deletes each selected item from the current batch's records; IDs not found are skipped.
        /// </summary>
        void DeleteEinzelAuftrag()
        {
            List<int> SelRows = grdDetails.SelectedRows;

            using (Db.RecordSet rs = new Db.RecordSet("Select * from SammelEinzel where SammelID = " + clsSammel.gAktSammelID.ToString(), User.Db))
            {
                rs.MoveFirst();
                foreach (int i in SelRows)
                {
                    rs.Find("ID", i.ToString());
                    if (!rs.EOF)
                        rs.Delete(true);
                }
            }
        }

        /// <summary>
        /// Turns the selected items into single orders, using the account and execution date of the
        /// focused batch row. An item is deleted only when its conversion succeeds, and Echtzeit is
        /// passed on.
        /// </summary>
        void Einzel2Auftrag(bool Echtzeit = false)
        {
            List<int> SelRows = grdDetails.SelectedRows;
            // ID is the focused grid row number here, not a batch ID.
            int ID = grdDaten.Row;
            string AusfDate = grdDaten.GetText(ID, "Ausführungs-Datum");
            string curKonto = grdDaten.GetText(ID, "Konto");
            clsRowData cRow = grdDaten.GetRowDataAsObject(ID) as clsRowData;
            int toKontoID = cRow.KontoID;

            using (Db.RecordSet rs = new Db.RecordSet("Select * from SammelEinzel where SammelID = " + clsSammel.gAktSammelID.ToString(), User.Db))
            {
                rs.MoveFirst();
                foreach (int i in SelRows)
                {
                    rs.Find("ID", i.ToString());
                    if (!rs.EOF)
                    {
                        if (clsSammel.Einzel2Auftrag(rs, toKontoID, AusfDate, Echtzeit)) rs.Delete(true);
                    }
                }
            }
        }

        /// <summary>
        /// Moves the selected items to batch sID. A negative sID first opens the new-batch form and
        /// then takes the ID found in clsSammel.gAktSammelID; cancelling moves nothing. bak keeps
        /// the source batch, which is restored as the current one at the end.
        /// </summary>
        void Einzel2Sammel(ref int sID)
        {
            // bNew is true when the target equals the source at entry; sID is then replaced by
            // clsSammel.gAktSammelID before bak is restored.
            bool bNew = sID == clsSammel.gAktSammelID;
            int bak = clsSammel.gAktSammelID;

            if (sID < 0)
            {
                bool bGut = IsGutschrift();
                frmSammelNeu f = new frmSammelNeu(bGut);
                f.ShowDialog();

                if (f.DialogResult != null && (bool)f.DialogResult)
                {
                    sID = clsSammel.gAktSammelID;
                }
                else return;
            }

            List<int> SelRows = grdDetails.SelectedRows;

            using (Db.RecordSet rs = new Db.RecordSet("Select * from SammelEinzel where SammelID = " + bak.ToString(), User.Db))
            {
                rs.MoveFirst();
                foreach (int i in SelRows)
                {
                    rs.Find("ID", i.ToString());
                    if (!rs.EOF)
                    {
                        rs.SetLong("SammelID", sID);
                        rs.Update();
                    }
                }
            }

            if (bNew) sID = clsSammel.gAktSammelID;
            clsSammel.gAktSammelID = bak;
        }

        /// <summary>
        /// Copies each selected batch with its name and reference number, then reloads and selects
        /// the last copy; lID stays 0 when no copy was made.
        /// </summary>
        void Copy()
        {
            List<int> SelRows = grdDaten.SelectedRows;
            string Name = "";
            string RefNr = "";
            int lID = 0;

            foreach (int i in SelRows)
            {
                using (Db.RecordSet rs = new Db.RecordSet("Select * from Sammelaufträge where ID = " + i.ToString(), User.Db))
                {
                    rs.MoveFirst();
                    if (!rs.EOF)
                    {
                        Name = rs.GetValue(COL_NAM);
                        RefNr = rs.GetValue("RefNr");

                        lID = clsSammel.CopySammel(i, Name, RefNr);
                    }
                }
            }
            zeigeDaten(false);
            grdDaten.SelectRowWithID(lID);

        }

        /// <summary>
        /// Manual split check from the context menu, run in verbose mode so it reports even when
        /// nothing needs splitting.
        /// </summary>
        void SammelAufteilen()
        {
            CheckSammelAufteilung(true);
        }

        /// <summary>
        /// Needs both address rights, checked with -1 as the account argument; then the current
        /// batch is written as XML to the clipboard.
        /// </summary>
        void SammelToClipboard()
        {
            if (BralaLia.Rechte.HasRight(BralaLia.mibelixRights.AdresseBearbeiten, -1) &&
                BralaLia.Rechte.HasRight(BralaLia.mibelixRights.AdresseExportieren, -1))
            {
                if (clsSammel.WriteXML(clsSammel.gAktSammelID, IsGutschrift(clsSammel.gAktSammelID), "", true, true))
                {
                    MessageBox.Show("Der Sammelaftrag wurde im XML Format in die Zwischenablage kopiert.", "Sammelauftrag in Zwischenablage kopieren",
                                     MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    MessageBox.Show("Der Sammelauftrag konnte nicht in die Zwischenablage kopiert werden!", "Sammelauftrag in Zwischenablage kopieren",
                                 MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            else
            {
                MessageBox.Show("Sie haben nicht die nötige Rechte diese auszuführen!", "Sammelauftrag in die Zwischenablage kopieren",
                                 MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Flips the duplicate warning, saves it as the user's option and runs the click handler
        /// again so the item checks use the new setting.
        /// </summary>
        void ToggleDoppelAuftrag()
        {
            mDouble = !mDouble;
            BralaLia.Serializer.CurUser.Option.Flag.SammelCheckDoppel = mDouble;
            grdDaten_GridClicked(grdDaten.Row, clsSammel.gAktSammelID);
        }

        bool FaelligeRechnungen()
        {
            frmSammelRechnung rn = new frmSammelRechnung(clsSammel.gAktSammelID, true);
            rn.ShowDialog();
            return (bool)rn.DialogResult;
        }

        /// <summary>
        /// Lets the user pick or create the target batch, then runs MibelixSammellauf with type 1
        /// or 2 and the batch name, empty for a new batch. The account is parsed from the row's
        /// Konto text, which zeigeDaten writes as a number only for accounts the user does not
        /// know; otherwise the active account is used.
        /// </summary>
        bool MultiPay(bool NewSammel, bool bGutschrift)
        {
            if (!DoChooseSammel(clsSammel.eSammelSentModus.MultiPay, ref bGutschrift)) return false;

            int Typ = bGutschrift ? 1 : 2;
            string SammelName = NewSammel ? "" : grdDaten.GetText(grdDaten.Row, COL_NAM);
            int KontoID = 0;
            if (!Int32.TryParse(grdDaten.GetText(grdDaten.Row, "Konto"), out KontoID)) KontoID = User.Konten.AktivKontoID;
            MibelixSammellauf frmMulti = new MibelixSammellauf(User.Db, Typ, 1, clsSammel.gAktSammelID, SammelName, KontoID);
            frmMulti.ShowDialog();
            // Only a result of "OK" recomputes the batch and refreshes the page, and it then
            // counts as a change.
            if (frmMulti.Result == "OK")
            {
                clsSammel.UpdateSammelDetails(clsSammel.gAktSammelID);
                Aktualisiere();
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Used for single orders, scheduled orders and file import: after the target batch is
        /// chosen, frmSammelVerschieben runs for the active account, and its dialog result is the
        /// return value.
        /// </summary>
        bool Verschieben(clsSammel.eSammelSentModus mod, bool bGutschrift)
        {
            if (!DoChooseSammel(mod, ref bGutschrift)) return false;

            frmSammelVerschieben frm = new frmSammelVerschieben(mod, User.AktivKontoId, bGutschrift);
            frm.ShowDialog();
            return (bool)frm.DialogResult;
        }

        bool VerschiebenSammel(clsSammel.eSammelSentModus mod, bool bGutschrift)
        {
            frmSammelSent frm = new frmSammelSent(mod, bGutschrift);
            frm.ShowDialog();
            return frm.Changed;
        }

        bool VerschiebenSammel(bool bGutschrift)
        {
            frmSammelSent frm = new frmSammelSent(bGutschrift);
            frm.ShowDialog();
            return frm.Changed;
        }

        /// <summary>
        /// Asks for the target batch only for file import and MultiPay on a batch that was not just
        /// created: keep the current one (0), create a transfer (1) or debit (2), or pick another
        /// (3). Creating or picking reloads without auto-select, puts gAktSammelID back, selects it
        /// and updates bGutschrift. Every other mode returns true at once.
        /// </summary>
        bool DoChooseSammel(clsSammel.eSammelSentModus mod, ref bool bGutschrift)
        {
            if ((mod == clsSammel.eSammelSentModus.Datei || mod == clsSammel.eSammelSentModus.MultiPay) && !mbNew)
            {
                int id = 0;
                // The second argument is false while the empty-list hint is shown.
                frmSammelHinzufuegen f = new frmSammelHinzufuegen(IsGutschrift(), txtNewSammel.Visibility != Visibility.Visible);
                f.ShowDialog();
                if (f.DialogResult != null && (bool)f.DialogResult)
                {
                    switch (f.Option)
                    {
                        case 0:
                            if (User.Is4AugenPrinzip)
                            {
                                if (!clsSammel.CanUserEdit(clsSammel.gAktSammelID)) return false;
                            }
                            return true;
                        case 1:
                            if (!clsSammel.SaveNewSammel(true)) return false;
                            mbNew = true;
                            id = clsSammel.gAktSammelID;
                            zeigeDaten(false);
                            clsSammel.gAktSammelID = id;
                            SelectSammelAuftrag(id);
                            bGutschrift = true;
                            break;
                        case 2:
                            if (!clsSammel.SaveNewSammel(false)) return false;
                            mbNew = true;
                            id = clsSammel.gAktSammelID;
                            zeigeDaten(false);
                            clsSammel.gAktSammelID = id;
                            SelectSammelAuftrag(id);
                            bGutschrift = false;
                            break;
                        case 3:
                            clsSammel.gAktSammelID = f.SammelID;
                            if (User.Is4AugenPrinzip)
                            {
                                if (!clsSammel.CanUserEdit(clsSammel.gAktSammelID)) return false;
                            }
                            id = clsSammel.gAktSammelID;
                            zeigeDaten(false);
                            clsSammel.gAktSammelID = id;
                            SelectSammelAuftrag(id);
                            bGutschrift = IsGutschrift(id);
                            break;
                        default:
                            return false;
                    }
                    return true;
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Tells whether a batch is a transfer (true) or a direct debit (false). A type filter of 1
        /// or 2 decides alone. Otherwise the Kennung is read from the focused row's Typ column for
        /// ID 0, or from rsSammel, and looked up in the same clause text OpenRSSammel uses for
        /// index 1. For example, "HKCME" occurs in it and gives true, "HKDME" does not and gives
        /// false. An ID not found in rsSammel gives true.
        /// </summary>
        private bool IsGutschrift(int ID = 0)
        {
            switch (cboTyp.SelectedIndex)
            {
                case 1: //sammelüberweisung
                    return true;
                case 2: //sammellastschrift
                    return false;
            }

            if (ID == 0)
            {
                string Kennung = grdDaten.GetText(grdDaten.Row, "Typ");
                return "(Kennung = 'HKSUB' OR Kennung = 'HKTSE' OR Kennung = 'HKCME' OR Kennung = 'HKCCM' OR Kennung = 'HKIPM') ".IndexOf(Kennung) > -1;
            }
            else
            {
                rsSammel.Find("ID", ID.ToString());
                if (!rsSammel.EOF)
                {
                    string Kennung = rsSammel.GetValue("Kennung");
                    return "(Kennung = 'HKSUB' OR Kennung = 'HKTSE' OR Kennung = 'HKCME' OR Kennung = 'HKCCM' OR Kennung = 'HKIPM') ".IndexOf(Kennung) > -1;
                }
                else
                    return true;
            }
        }

        /// <summary>
        /// Shows the form for scheduled orders; errors are shown as a message.
        /// </summary>
        void Sammelbestand()
        {
            try
            {
                frmSammelBestand frm = new frmSammelBestand();
                frm.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + ex.ToString(), "Sammelbestand anzeigen", MessageBoxButton.OK, MessageBoxImage.Stop);
            }
        }

        /// <summary>
        /// Static so that other code can open it; the form for returned debits opens only when
        /// IsAllowed grants the payment function.
        /// </summary>
        internal static void Ruecklastschriften()
        {
            try
            {
                if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.zero1ZahlungDurchfuehren, true))
                {
                    frmSammelRuecklastschrift frm = new frmSammelRuecklastschrift();
                    frm.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + ex.ToString(), "Rücklastschriften anzeigen", MessageBoxButton.OK, MessageBoxImage.Stop);
            }
        }
        #endregion

        #region Popup functions
        /// <summary>
        /// The "Mehr ..." popup shows the batch menu, or the item menu when items were used last
        /// and exactly one batch is selected.
        /// </summary>
        void tbUnten_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent)
        {
            if (bSammelTable)
                ShowPopupSammel(key, clickEvent, false);
            else
            {
                if (grdDaten.SelectedRows.Count == 1)
                    ShowPopupEinzel(key, clickEvent, false);
            }
        }

        void grdDaten_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent)
        {
            ShowPopupSammel(key, clickEvent);
        }

        /// <summary>
        /// The item menu is offered only while exactly one batch is selected.
        /// </summary>
        void grdDetails_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent)
        {
            if (grdDaten.SelectedRows.Count == 1)
                ShowPopupEinzel(key, clickEvent);
        }

        /// <summary>
        /// Builds the context menu for open batches. bActive follows the "change" button, which
        /// zeigeDaten disables for an empty list. Entries for a single batch, such as type
        /// conversion, splitting and clipboard, appear only when one batch is selected. The menu
        /// goes to grdDaten or, from the toolbar, to tbUnten.
        /// </summary>
        void ShowPopupSammel(string key, MibelixContextMenu.PopupClickEvent clickEvent, bool bGrid = true)
        {
            if (bSent)
            {
                ShowPopupSammelSent(key, clickEvent);
            }
            else
            {
                MibelixContextMenu menu = new MibelixContextMenu(clickEvent);
                bool bMulti = grdDaten.SelectedRows.Count > 1;
                string sMulti = bMulti ? "Sammelaufträge" : "Sammelauftrag";
                bool bActive = tbUnten.Button("change").IsEnabled;

                menu.AddMenu("Löschen", "delete", bActive);
                menu.AddMenu("Ändern", "change", bActive);
                menu.AddSeparator();
                menu.AddMenu(sMulti + " Einzelposten in Einzelaufträge umwandeln", "einzel", bActive);
                menu.AddMenu(sMulti + " zu Auftragsliste hinzufügen", "auftrag", bActive);
                if (!bMulti && bActive)
                {
                    if (IsGutschrift())
                    {
                        menu.AddMenu("Sammelüberweisung in eine Sammellastschrift umwandeln", "gutlas");
                    }
                    else
                        menu.AddMenu("Sammellastschrift in eine Sammelüberweisung umwandeln", "gutlas");
                    menu.AddSeparator();
                    menu.AddMenu("Sammelauftrag anhand Bankvorgaben in mehrere Sammelaufträge aufteilen", "aufteilen");
                }
                menu.AddSeparator();
                menu.AddMenu(sMulti + " als gesendet markieren", "send", bActive);
                menu.AddSeparator();
                menu.AddMenu("Gesendete Sammelaufträge verwalten", "sent");
                menu.AddSeparator();
                menu.AddMenu("Terminbestand online verwalten", "termin");
                menu.AddSeparator();
                menu.AddMenu("Rücklastschriften verwalten", "rueck");
                menu.AddSeparator();
                menu.AddMenu("Inhalt des aktuellen Felds kopieren", "strgc", "Strg+C");
                menu.AddSeparator();
                menu.AddMenu(sMulti + " kopieren", "copy", bActive);
                if (!bMulti)
                {
                    menu.AddMenu("Markierten Sammelauftrag in Zwischenablage kopieren", "clipboard", bActive);
                }
                menu.AddSeparator();
                menu.AddMenu(sMulti + " als csv exportieren", "csv", bActive);
                menu.AddMenu("Drucken", "print", bActive);
                menu.AddCheckBox("Warnen bei doppelten Einzelaufträgen", "doppel", mDouble);

                if (bGrid)
                    grdDaten.CtxMenu = menu.GetContextMenu;
                else
                    tbUnten.SetContextMenu(menu.GetContextMenu);
            }
        }

        /// <summary>
        /// Menu for the sent view; it is attached to grdDaten even when called from the toolbar.
        /// </summary>
        void ShowPopupSammelSent(string key, MibelixContextMenu.PopupClickEvent clickEvent)
        {
            MibelixContextMenu menu = new MibelixContextMenu(clickEvent);
            menu.AddMenu("SEPA(XML)-Datei erstellen", "xml");
            menu.AddSeparator();
            menu.AddMenu("Begleitzettel drucken", "zettel");
            menu.AddSeparator();
            menu.AddMenu("Zahlungsbelege drucken", "beleg");
            menu.AddSeparator();
            menu.AddMenu("Tabelle als csv exportieren", "csv");
            menu.AddSeparator();
            menu.AddMenu("Markierte Sammelaufträge entfernen", "delete");
            menu.AddSeparator();
            menu.AddMenu("Drucken", "print");

            grdDaten.CtxMenu = menu.GetContextMenu;
        }

        /// <summary>
        /// Item menu for open batches; in the sent view the reduced item menu is used instead.
        /// </summary>
        void ShowPopupEinzel(string key, MibelixContextMenu.PopupClickEvent clickEvent, bool bGrid = true)
        {
            if (bSent)
            {
                ShowPopupEinzelSent(key, clickEvent);
            }
            else
            {
                MibelixContextMenu menu = new MibelixContextMenu(clickEvent);
                menu.AddMenu("Markierte Einzelaufträge aus dem Sammelauftrag löschen", "del_einzel");
                menu.AddMenu("Verschieben", "delete_e");
                menu.AddSeparator();
                menu.AddMenu("Einzelne Aufträge ändern", "changeone");
                menu.AddMenu("Massenänderungen", "changeall");
                menu.AddSeparator();
                menu.AddMenu("Einzelaufträge als csv exportieren", "csv_e");
                menu.AddSeparator();
                menu.AddMenu("Einzelaufträge drucken", "print_e");

                if (bGrid)
                    grdDetails.CtxMenu = menu.GetContextMenu;
                else
                    tbUnten.SetContextMenu(menu.GetContextMenu);
            }
        }

        /// <summary>
        /// Reduced item menu for sent batches: CSV export and printing only.
        /// </summary>
        void ShowPopupEinzelSent(string key, MibelixContextMenu.PopupClickEvent clickEvent, bool bGrid = true)
        {
            MibelixContextMenu menu = new MibelixContextMenu(clickEvent);
            menu.AddMenu("Einzelaufträge als csv exportieren", "csv_e");
            menu.AddSeparator();
            menu.AddMenu("Einzelaufträge drucken", "print_e");

            if (bGrid)
                grdDetails.CtxMenu = menu.GetContextMenu;
            else
                tbUntenSent.SetContextMenu(menu.GetContextMenu);
        }

        /// <summary>
        /// Dispatches every context-menu key. "auftrag" queues without sending through
        /// Senden(false), and "print" and "print_e" set bSammelTable before Drucken to choose batch
        /// or item printing.
        /// </summary>
        void PopupClick(string key)
        {
            switch (key)
            {
                case "delete": Delete(); break;
                case "change": Change(); break;
                case "einzel": ConvertToEinzel(); break;
                case "auftrag": Senden(false); break;
                case "gutlas": ConvertGutToLastschrift(); break;
                case "send": AsSent(); break;
                // Opens the sent-batches form in Nothing mode; its result is not used.
                case "sent": VerschiebenSammel(clsSammel.eSammelSentModus.Nothing, IsGutschrift()); break;
                case "termin": Sammelbestand(); break;
                case "rueck": Ruecklastschriften(); break;
                case "copy": Copy(); break;
                case "clipboard": SammelToClipboard(); break;
                case "csv": grdDaten.ExportCSV(false); break;
                case "print": bSammelTable = true; Drucken(); break;
                case "doppel": ToggleDoppelAuftrag(); break;
                case "strgc": grdDaten.STRGC(""); break;
                case "aufteilen": SammelAufteilen(); break;
                case "delete_e": DeleteEinzel(); break;
                case "del_einzel": DeleteSelectedEinzel(); break;
                case "changeone": ChangeEinzel(true); break;
                case "changeall": ChangeEinzel(false); break;
                case "csv_e": grdDetails.ExportCSV(false); break;
                case "print_e": bSammelTable = false; Drucken(); break;
                case "copysent": CopySent(); break;
                case "xml": ScreibeXML(); break;
                case "zettel": DruckBegleitzettel(); break;
                case "beleg":
                    DruckZahlungsBeleg();
                    break;
            }
        }

        /// <summary>
        /// Writes the selected batches as SEPA XML through clsSammel, gated by the print right.
        /// </summary>
        void ScreibeXML()
        {
            if (!BralaLia.IsAllowed(BralaLia.mibelixFunctions.TransferPrint)) return;

            List<int> SelRows = grdDaten.SelectedRows;
            if (SelRows.Count > 0)
            {
                clsSammel.ExportXML(SelRows, true);
            }
        }

        /// <summary>
        /// Prints cover sheets for the selected batches, without a rights check.
        /// </summary>
        void DruckBegleitzettel()
        {
            List<int> SelRows = grdDaten.SelectedRows;
            clsSammel.DruckBegleitzettel(SelRows);
        }

        /// <summary>
        /// Prints payment slips for the selected batches and the active account, gated by the print
        /// right; errors are shown as a message.
        /// </summary>
        void DruckZahlungsBeleg()
        {
            try
            {
                if (!BralaLia.IsAllowed(BralaLia.mibelixFunctions.TransferPrint)) return;

                List<int> SelRows = grdDaten.SelectedRows;
                clsSammel.SammelZahlungsbelegDruck(grdDetails, SelRows, User.AktivKontoId);
            }
            catch (Exception ex)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + ex.ToString(), "DruckZahlungsBeleg", MessageBoxButton.OK, MessageBoxImage.Stop);
            }
        }
        #endregion

        private void grdDaten_GridAfterEdit(int row, int col, string NewText)
        {
            int r, c;
            r = row;
            c = col;
            string s = NewText;
        }

        /// <summary>
        /// Handles the dock panel menus for table options, search and CSV export, acting on
        /// grdDaten for item key "sammel" and on grdDetails otherwise.
        /// </summary>
        private void sammel_MenuClick(string ItemKey, string MenuKey)
        {
            if (MenuKey == "tabanpassen")
            {
                //Einstellungen der Tabelle anzeigen
                if (ItemKey == "sammel")
                {
                    // grdDaten's options get true when the current batch is not a transfer.
                    grdDaten.ZeigeOptions(!IsGutschrift());
                }
                else
                {
                    // The items table options get the panel height minus 55 as their space.
                    double h = sammel.ItemByKey("einzel").ActualHeight - 55;
                    grdDetails.ZeigeOptions(true, h);
                }
            }
            else if (MenuKey == "tabsuche")
            {
                if (ItemKey == "sammel")
                    grdDaten.Search();
                else
                    grdDetails.Search();
            }
            else if (MenuKey == "tabexport")
            {
                if (ItemKey == "sammel")
                    grdDaten.ExportCSV(false);
                else
                    grdDetails.ExportCSV(false);
            }
        }

        #region drucken
        /// <summary>
        /// Collects batch IDs, all rows or the selection, and prints either the item table layout
        /// or the batch list.
        /// </summary>
        void DruckSammel(DruckOptionen opt)
        {
            List<int> Reihen = new List<int>();
            if (opt.Bereich == DruckBereich.Alle)
            {
                for (int i = 0; i < grdDaten.Rows; i++)
                {
                    Reihen.Add(grdDaten.GetRowData(i));
                }
            }
            else
                Reihen = grdDaten.SelectedRows;

            if (opt.Darstellung == DruckDarstellung.Tabelle)
                clsSammel.DruckSammel(grdDetails, opt, rsSammel, Reihen);
            else
                clsSammel.DruckSammelListe(grdDaten, opt, rsSammel, Reihen);
        }

        /// <summary>
        /// Sets clsSammel.bGutschrift for the print, then prints all items or the selected item IDs
        /// of grdDetails.
        /// </summary>
        void DruckEinzel(DruckOptionen opt)
        {
            List<int> Reihen = new List<int>();
            clsSammel.bGutschrift = IsGutschrift(clsSammel.gAktSammelID);
            if (opt.Bereich == DruckBereich.Alle)
            {
                for (int i = 0; i < grdDetails.Rows; i++)
                {
                    Reihen.Add(grdDetails.GetRowData(i));
                }
            }
            else
                Reihen = grdDetails.SelectedRows;

            clsSammel.DruckEinzel(grdDetails, opt, Reihen);
        }

        /// <summary>
        /// Sorts clsSammel.lstSammel by the stored column and direction, then PruefeEinzelAuftraege
        /// shows and checks the items, with debit rules when the batch is not a transfer and
        /// duplicate warnings per mDouble. Columns without a case sort by item ID; "Kategorie"
        /// ascending, for example, sorts by ID.
        /// </summary>
        void grdDetails_GridSorted()
        {
            if (clsSammel.gAktSammelID > 0)
            {
                if (clsSammel.lstSammel.Count < 1) return;

                List<SammelVergleich> lst = new List<SammelVergleich>(); //hold the sorted list

                // Without a stored column, the grid's current sort column and direction are taken
                // over.
                if (string.IsNullOrEmpty(clsSammel.SortColName))
                {
                    clsSammel.SortColName = grdDetails.SortColumn;
                    clsSammel.SortAscending = grdDetails.SortAscending;
                }

                switch (clsSammel.SortColName)
                {
                    case COL_BET:
                        if (clsSammel.SortAscending)
                            lst = clsSammel.lstSammel.OrderBy(si => si.Betrag).ToList();
                        else
                            lst = clsSammel.lstSammel.OrderByDescending(si => si.Betrag).ToList();
                        break;
                    case COL_BLZ:
                        if (clsSammel.SortAscending)
                            lst = clsSammel.lstSammel.OrderBy(si => si.BIC).ToList();
                        else
                            lst = clsSammel.lstSammel.OrderByDescending(si => si.BIC).ToList();
                        break;
                    case COL_KTO:
                        if (clsSammel.SortAscending)
                            lst = clsSammel.lstSammel.OrderBy(si => si.IBAN).ToList();
                        else
                            lst = clsSammel.lstSammel.OrderByDescending(si => si.IBAN).ToList();
                        break;
                    case COL_VWZ:
                        if (clsSammel.SortAscending)
                            lst = clsSammel.lstSammel.OrderBy(si => si.Verwendungszweck).ToList();
                        else
                            lst = clsSammel.lstSammel.OrderByDescending(si => si.Verwendungszweck).ToList();
                        break;
                    case COL_NAM:
                        if (clsSammel.SortAscending)
                            lst = clsSammel.lstSammel.OrderBy(si => si.Name).ToList();
                        else
                            lst = clsSammel.lstSammel.OrderByDescending(si => si.Name).ToList();
                        break;
                    case COL_MND:
                        if (clsSammel.SortAscending)
                            lst = clsSammel.lstSammel.OrderBy(si => si.Mandatsreferenz).ToList();
                        else
                            lst = clsSammel.lstSammel.OrderByDescending(si => si.Mandatsreferenz).ToList();
                        break;
                    case "Notiz":
                        if (clsSammel.SortAscending)
                            lst = clsSammel.lstSammel.OrderBy(si => si.Notiz).ToList();
                        else
                            lst = clsSammel.lstSammel.OrderByDescending(si => si.Notiz).ToList();
                        break;
                    default:
                        if (clsSammel.SortAscending)
                            lst = clsSammel.lstSammel.OrderBy(si => si.ID).ToList();
                        else
                            lst = clsSammel.lstSammel.OrderByDescending(si => si.ID).ToList();
                        break;
                }

                // The sorted copy replaces the list held by clsSammel.
                clsSammel.lstSammel = lst;
                clsSammel.PruefeEinzelAuftraege(grdDetails, COL_NAM, COL_KTO, COL_BLZ, COL_MND, COL_BET, COL_VWZ, !IsGutschrift(), false, mDouble, true);
            }
            else grdDetails.SetItemSource(true);
        }

        /// <summary>
        /// The Delete key removes batches or opens the item move dialog, depending on the grid used
        /// last.
        /// </summary>
        private void MibelixPageBase_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                if (bSammelTable)
                    Delete();
                else
                    DeleteEinzel();
            }
        }

        private void grdDaten_AfterDragDrop(int from, int to, int ID)
        {
            int no_err = from;
        }
        #endregion
        #endregion
    }
}
