/*
 * Runs the evaluation page: tab 0 of tcAusw lists the saved evaluations read from the Auswertungen
 * table, and each further tab holds one open MibelixAuswPage. The open evaluations live in the
 * shared clsAuswertung.gListAusw list. List entry i-1 is kept paired with tab i and with the
 * button at index i in spTB, whose first and last children are not evaluation buttons.
 * clsAuswertung.gAktAusw holds the current tab index. Creating, loading and editing go through
 * BraneRel, after which AddAuswertung adds list entry, button and tab, and DeleteAuswertung
 * removes all three at the same index. Saving writes through BraneRel, stores the splitter height
 * and reloads the saved grid; records with Typ 1 form the last session, which the Loaded handler
 * reopens when the session flag is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

using Mibelix.Banco.Auswertung;
using Mibelix.Banco.Controls;
using Mibelix.Banco.Db;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using static Mibelix.Banco.Grids.Global;


namespace Mibelix.Banco.Exe.Pages
{
    public partial class pageAuswertung : MibelixPageBase
    {

        /// <summary>
        /// Captured in Init from grdCustom.Hintergrund; SetButtonColor paints every evaluation
        /// button that is not the current one with it.
        /// </summary>
        Brush brushSB;      // Hintergrundfarbe Sprungbutton
        /// <summary>
        /// The saved-evaluations button's own background as read in Init, restored by
        /// SetButtonColor whenever an open evaluation is selected instead.
        /// </summary>
        Brush brushGesp;    // Hintergrundfarbe Gespeicherte Auswertungen

        /// <summary>
        /// Chart of the evaluation most recently created, loaded or edited;
        /// AddAuswertungToTabControl hands it to the new page and SaveAuswertung passes it to
        /// BraneRel.
        /// </summary>
        private MibelixChart mChart = null;
        /// <summary>
        /// Data of the current open evaluation, set by the selection, add and delete paths from
        /// gListAusw[gAktAusw - 1]; null after Clear.
        /// </summary>
        private AuswData mAktAuswData = null;
        /// <summary>
        /// Grid row painted light grey by DetailsGridLoaded when it is zero or more; -1 means no
        /// row is marked.
        /// </summary>
        private int mStartAuswertungRow = -1;
        /// <summary>
        /// True only while DeleteAuswertung asks about and performs a save, so that SaveAuswertung
        /// does not relabel a button that is about to be removed.
        /// </summary>
        private Boolean mbDelete = false;
        /// <summary>
        /// Name of the open evaluation before EditAuswertung() ran; SaveLoadedAuswertung falls back
        /// to it to find the stored record when the current name is not in the table, and clears it
        /// afterwards.
        /// </summary>
        private String mName = "";
        /// <summary>
        /// Set after the first Loaded event so the last session is reopened only once; Clear sets
        /// it back to false.
        /// </summary>
        private bool mSitzungLoaded = false;
        /// <summary>
        /// Splitter height applied to the next page built by AddAuswertungToTabControl; 0 leaves
        /// the page's own default. Neu resets it, load and edit read it from the stored record.
        /// </summary>
        private double mSplitterPos = 0;
        /// <summary>
        /// Set while an image cell action runs, so a double click arriving in that time does not
        /// open the evaluation a second time.
        /// </summary>
        private bool mBusy = false;
        /// <summary>
        /// Record ID of the row last clicked in the saved grid; grdAfterEdit prefers it over the
        /// edited row's data when it is positive.
        /// </summary>
        private int mID = 0;

        public pageAuswertung()
        {
            // The shared list is empty only when no evaluation is open yet, so this instance sets
            // up the shared lists, the grid and toolbar, and registers itself as the global page.
            if (clsAuswertung.gListAusw.Count == 0)
            {
                InitializeComponent();
                Init();
                // Other code reaches the page through this global; SaveSitzung sets it back to
                // null.
                Mibelix.Banco.Exe.Global.pageAusw = this;
            } else
            {
                // Only the first page instance runs Init; later ones build their controls, reuse
                // the open evaluations and just select the current tab. Calls below that touch named
                // elements rely on InitializeComponent having run in this instance.
                InitializeComponent();
                // gAktAusw is a tab index, 0 meaning the saved list.
                tcAusw.SelectedIndex = clsAuswertung.gAktAusw;
            }

            // The plus image is looked up by name in the shared toolbar image set; this and the
            // two lines after run in both branches.
            imgPlus.Source = Mibelix.Banco.Exe.Global.Images.ToolbarByName("neu_auftrag").Image;
            lnTB.Stroke = grdCustom.ZeileMarkiert;
            // The header starts on the saved-list title; the selection handlers replace it with
            // the current evaluation's variant text.
            auswertung.ItemByKey("header").Title = "Gespeicherte Auswertungen";
        }

        #region MibelixPage Overrides

        /// <summary>
        /// Points every evaluation page at the current user database; tab 0 holds no
        /// MibelixAuswPage, so the as-cast yields null there and it is skipped.
        /// </summary>
        public override void Aktualisiere()
        {
            foreach (TabItem t in tcAusw.Items)
            {
                MibelixAuswPage pg = t.Content as MibelixAuswPage;
                if (null != pg) pg.DB = User.Db;
            }
        }

        /// <summary>
        /// Prints whatever tab is shown: the saved grid on tab 0, otherwise the current evaluation
        /// either as an image or as grid rows.
        /// </summary>
        public override void Drucken()
        {
            if (tcAusw.SelectedIndex == 0)  // Gespeicherte Auswertungen
            {
                // The user chooses the range of rows first; nothing is printed when the choice is
                // cancelled (Result false).
                DruckOptionen dopt = clsDruck.WähleDruckBereich(DruckModus.Zeilen, grdGespAusw);
                if (dopt.Result)
                {
                    String[] fFooter = clsDruck.GetFooter();
                    grdGespAusw.Druck(dopt, new String[] { "Gespeicherte Auswertungen" }, null, fFooter, null);
                }
            }
            else
            {
                // gAktAusw is the tab index, so the current evaluation page is read from the tab
                // itself rather than from gListAusw.
                TabItem ti = (TabItem)tcAusw.Items[clsAuswertung.gAktAusw];
                MibelixAuswPage pg = (MibelixAuswPage)ti.Content;
                // Image evaluations are printed directly under the header title without a range
                // dialog.
                if (pg.IsImage()) pg.DruckImage(auswertung.ItemByKey("header").Title);
                else
                {
                    DruckOptionen dopt = null;
                    // With details shown the range refers to the details grid; otherwise only
                    // Kriterien and Konten variants offer their category grid, and other variants
                    // get the dialog with no grid.
                    if (pg.Details)
                    {
                        dopt = clsDruck.WähleDruckBereich(DruckModus.Zeilen, pg.DetailsGrid);
                    }
                    else
                    {
                        if ((mAktAuswData.Variante == Mibelix.Banco.Auswertung.Global.eVariante.Kriterien) || (mAktAuswData.Variante == Mibelix.Banco.Auswertung.Global.eVariante.Konten))
                            dopt = clsDruck.WähleDruckBereich(DruckModus.Zeilen, pg.KatGrid);
                        else
                            dopt = clsDruck.WähleDruckBereich(DruckModus.Zeilen, (MibelixGridBase)null);
                    }
                    if (dopt.Result)
                    {
                        pg.Drucken(dopt, clsDruck.GetFooter());
                    }
                }
            }
        }

        public override void KontoChanged()
        {
        }

        public override bool PageClosing()
        {
            return true;
        }

        /// <summary>
        /// Repaints the lower toolbar with the page background and refreshes the saved grid and
        /// each evaluation page; the loop starts at 1 because tab 0 is the saved list.
        /// </summary>
        public override void RefreshLayout()
        {
            tbUnten.Background = Background;
            grdGespAusw.Refresh();

            for (int i = 1; i < tcAusw.Items.Count; i++)
            {
                TabItem ti = (TabItem)tcAusw.Items[i];
                MibelixAuswPage pg = (MibelixAuswPage)ti.Content;

                pg.Refresh();
            }
        }

        #endregion

        #region public-Methoden

        /// <summary>
        /// Closes every open evaluation without asking or saving and returns to the saved list; any
        /// exception is swallowed, leaving whatever was removed so far.
        /// </summary>
        public void Clear()
        {
            try
            {
                clsAuswertung.gListAusw = new List<AuswData>();
                clsAuswertung.gAktAusw = 0;

                // Only children between the first and last are evaluation buttons, so the loop
                // walks from Count - 2 down to 1. Example: Count 5 removes indexes 3, 2 and 1 and
                // keeps 0 and 4.
                if (spTB.Children.Count > 2)
                {
                    for (int i = spTB.Children.Count - 2; i > 0; i--)
                    {
                        spTB.Children.RemoveAt(i);
                    }
                }

                // -1 marks that no evaluation is current until a tab is selected again.
                clsAuswertung.gAktAusw = -1;
                mAktAuswData = null;
                clsAuswertung.gListAusw.Clear();
                // Tabs are removed from the end down to 1 so the indexes of those still to remove
                // stay valid and tab 0 is kept.
                for (int i = tcAusw.Items.Count - 1; i > 0; i--)
                {
                    tcAusw.Items.RemoveAt(i);
                }

                // Rebuilds the saved grid from the table so it matches the database after the
                // reset.
                ZeigeGespAuswertungen();

                mSitzungLoaded = false;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Called from the constructor of the first instance; it needs the named controls from
        /// InitializeComponent and sets the shared column and name lists to new empty lists.
        /// </summary>
        public void Init()
        {
            // Hintergrundfarbe Button
            btnGespAusw.Foreground = grdCustom.TextFarbe;
            brushSB = grdCustom.Hintergrund;
            brushGesp = btnGespAusw.Background;

            clsAuswertung.gAusCol = new List<String>();
            clsAuswertung.gAusName = new List<String>();
            clsAuswertung.gGeladeneAusw = new List<String>();

            // GridLoaded re-applies the grey start-row marker after each grid load, GridAfterEdit
            // persists an in-place rename.
            grdGespAusw.GridLoaded += DetailsGridLoaded;
            grdGespAusw.GridAfterEdit += grdAfterEdit;

            // The menu header control is bound to the panel sp before the toolbar and grid are
            // built.
            auswertung.Init(sp);
            FillToolBar();

            // Saving has no target on the saved list, which is the tab shown first.
            tbUnten.Button("save").IsEnabled = false;
            ZeigeGespAuswertungen();
            // Tag 0 highlights the saved-evaluations button.
            SetButtonColor(0);
        }

        /// <summary>
        /// Called when the session ends. With the session flag set the open evaluations are stored
        /// for the next start; otherwise every Typ 1 record is reset to 0 and the stored tab index
        /// set to -1, so the Loaded handler has nothing to reopen. In both cases the shared list is
        /// replaced by an empty one and the global page reference released.
        /// </summary>
        public void SaveSitzung()
        {
            if (BralaLia.Flag.AuswSitzungSave)
            {
                SaveAuswertungenThisSitzung();
            }
            else
            {
                User.Db.Execute("Update Auswertungen set Typ = 0 where Typ = " + 1.ToString());
                BralaLia.Setting.AuswertungIndex = -1;
            }
            clsAuswertung.gListAusw = new List<AuswData>();

            Mibelix.Banco.Exe.Global.pageAusw = null;
        }

        /// <summary>
        /// Rebinds each open page to User.Db, list entry i sitting on tab i + 1.
        /// </summary>
        public void ReloadDatabase()
        {
            for (int i = 0; i < clsAuswertung.gListAusw.Count; i++)
            {
                TabItem ti = (TabItem)tcAusw.Items[i + 1];
                MibelixAuswPage pg = (MibelixAuswPage)ti.Content;
                if (pg != null)
                {
                    pg.DB = User.Db;
                }
            }
        }

        #endregion

        #region Gespeicherte Auswertungen
        //////////////////////////////////////////////////////////////////
        //--------------------------------------------------------------//
        // gespeicherte Auswertungen (Grids) ...
        //--------------------------------------------------------------//
        private void grdGespAusw_GridClicked(int Row, int ID)
        {
            // Remembered for grdAfterEdit, which may run right after a click on the same row.
            mID = ID;
            // Row data holds the record ID, read by absolute value in most handlers; zero means
            // the row has no record, so change and delete stay disabled.
            Boolean bOn = (Math.Abs(ID) > 0);

            Log.Add("Auswertung : Click: " + grdGespAusw.GridKey);
            tbUnten.Button("change").IsEnabled = bOn;
            tbUnten.Button("delete").IsEnabled = bOn;
        }

        private void grdGespAusw_GridDblClicked(int Row, int ID)
        {
            Log.Add("Auswertung : DoppelClick: " + grdGespAusw.GridKey);
            Log.Add("Auswertung : DoppelClick: " + grdGespAusw.LocalModus);
            // An image click action may still be running; ignoring the double click then keeps the
            // evaluation from opening twice. Only positive IDs are opened here.
            if (mBusy) return;
            if (ID > 0)
                LoadAuswertung(ID);
        }

        private void grdGespAusw_Popup(String key, MibelixContextMenu.PopupClickEvent clickEvent)
        {
            ShowPopup(key, clickEvent);
        }

        private void grdGespAusw_ImageClicked(int row, int col, int ID, string action)
        {
            // mBusy stays true for the whole load or edit, including its modal dialogs, and blocks
            // grdGespAusw_GridDblClicked meanwhile.
            mBusy = true;
            Log.Add("Auswertung : Image_Click: " + grdGespAusw.GridKey);
            Log.Add("Auswertung : Image_Click: " + grdGespAusw.LocalModus);
            switch (action)
            {
                case "Öffnen":
                    // Action names come from the grid image cells; IDs are used by absolute value,
                    // as in the other handlers.
                    LoadAuswertung(Math.Abs(ID));
                    break;
                case "Ändern":
                    EditAuswertung(Math.Abs(ID));
                    break;
            }
            mBusy = false;
        }

        /// <summary>
        /// Persists a name typed into column 0 of the saved grid. Empty names are rejected, a name
        /// any record already carries puts the stored title back into the cell, and otherwise the
        /// name is written both to Titel and to field 0 of the NUL-separated Daten string.
        /// </summary>
        private void grdAfterEdit(int row, int col, string sNewName)
        {
            sNewName = sNewName.Trim();
            String sOldName = "";
            if (String.IsNullOrEmpty(sNewName))
            {
                MessageBox.Show("Der Name ist leer!\r\nBitte geben Sie einen gültigen Namen ein.", "Gespeicherte Auswertung umbenennen");
                return;
            }
            Boolean bError = false;
            // Quotes in the name are doubled so the value stays a single SQL string literal; Miete
            // 'A' is sent as 'Miete ''A'''.
            using (RecordSet rs = new RecordSet("Select * from Auswertungen where Titel = '" + sNewName.Replace("'", "''") + "'", User.Db))
            {
                rs.MoveFirst();
                if (!rs.EOF)
                {
                    MessageBox.Show("Eine Auswertung mit dem Namen '" + sNewName + "' existiert bereits. ", 
                        "Auswertung umbenennen", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    bError = true;
                }
            }

            // mID comes from the last click; when it is not positive the edited row's own data is
            // used.
            int ID = mID > 0 ? mID : grdGespAusw.GetRowData(row);
            using (RecordSet rs = new RecordSet("Select * from Auswertungen where ID = " + ID.ToString(), User.Db))
            {
                rs.MoveFirst();
                if (!rs.EOF)
                {
                    if (bError)
                    {
                        // Restores the stored title so the grid does not keep a name that was not
                        // saved.
                        grdGespAusw.SetText(row, 0, rs.GetValue("Titel"));
                        return;
                    }
                    String sData = rs.GetValue("Daten");
                    if (!String.IsNullOrEmpty(sData))
                    {
                        // Daten holds the evaluation's fields separated by NUL characters, field 0
                        // being its name; only that field is replaced and the rest joined back
                        // unchanged.
                        String[] sA = sData.Split((char)0x00);
                        Boolean bAktuell = (sA[0] != sNewName);
                        sOldName = sA[0];
                        sA[0] = sNewName;
                        rs.SetValue("Daten", String.Join("\x00", sA));
                        rs.SetValue("Titel", sNewName);
                        rs.Update();

                        // Column 8 is the Grafik flag; when it is set, or when the name changed,
                        // the Aktuell page is refreshed.
                        bAktuell = bAktuell || grdGespAusw.GetBool(row, 8);
                        if (bAktuell)
                            clsPages.Refresh(BralaLia.mibelixPages.ptAktuell);

                        // evtl. Buttons aktualisieren
                        for (int i = 1; i < spTB.Children.Count - 1; i++)
                        {
                            // Buttons of open evaluations still showing the old name take the new
                            // one; matching is by caption text only, over the children between the
                            // first and last of spTB.
                            MibelixButton b = spTB.Children[i] as MibelixButton;
                            if (b.Content.ToString() == sOldName)
                                b.Content = sNewName;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A click on the saved-list image acts like a click on its button.
        /// </summary>
        private void imgGesp_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            btnGespAusw_Click(btnGespAusw, null);
        }

        /// <summary>
        /// Shared by the saved-list button and every evaluation button; the Tag holds the tab
        /// index, and a null sender or a Tag that does not parse to 1 or more selects tab 0.
        /// Example: a button tagged 2 shows tab 2 and list entry 1.
        /// </summary>
        private void btnGespAusw_Click(object sender, RoutedEventArgs e)
        {
            short iIndex = 0;
            if (sender != null)
            {
                Button b = (Button)sender;
                if (b == null) return;
                // Tags are ints when first added and strings after RetagButtons; ToString lets
                // both parse.
                short.TryParse(b.Tag.ToString(), out iIndex);
            }

            if (iIndex < 1)
            {
                tcAusw.SelectedIndex = 0;
                auswertung.ItemByKey("header").Title = "Gespeicherte Auswertungen";
                tbUnten.Button("delete").Visibility = Visibility.Visible;
                tbUnten.Button("cancel").Visibility = Visibility.Collapsed;
                btnGespAusw.Foreground = grdCustom.TextFarbeMarkiert;
                tbUnten.Button("save").IsEnabled = false;
                // Re-runs the click handler for the current grid row so the change and delete
                // buttons match that row again.
                grdGespAusw_GridClicked(grdGespAusw.Row, grdGespAusw.GetRowData(grdGespAusw.Row));
            }
            else
            {
                btnGespAusw.Foreground = grdCustom.TextFarbe;
                clsAuswertung.gAktAusw = iIndex;
                tcAusw.SelectedIndex = iIndex;
                // The header shows the button's tooltip, which holds the evaluation's variant
                // string.
                auswertung.ItemByKey("header").Title = ((Mibelix.Banco.Controls.MibelixButton)spTB.Children[iIndex]).ToolTip.ToString();
                // gListAusw is zero-based while evaluation tabs start at 1, hence the - 1.
                mAktAuswData = clsAuswertung.gListAusw[clsAuswertung.gAktAusw - 1];
                TabItem ti = (TabItem)tcAusw.Items[clsAuswertung.gAktAusw];
                MibelixAuswPage pg = (MibelixAuswPage)ti.Content;
                if (pg != null)
                {
                    // The page's options are checked again each time its tab is selected.
                    pg.CheckOptionen();
                }
                tbUnten.Button("delete").Visibility = Visibility.Collapsed;
                tbUnten.Button("cancel").Visibility = Visibility.Visible;
                tbUnten.Button("save").IsEnabled = true;
                tbUnten.Button("change").IsEnabled = true;
                tbUnten.Button("delete").IsEnabled = true;
            }

            // Highlights the button of the chosen tab, 0 meaning the saved list.
            SetButtonColor(iIndex);
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            Neu();
        }
        #endregion

        #region Untere Schaltflächen und Popup
        //////////////////////////////////////////////////////////////////
        //--------------------------------------------------------------//
        // untere Schaltflächen ...
        //--------------------------------------------------------------//

        private void tbUnten_Click(String key)
        {
            // "change" stops clsTimer for the length of the edit dialog and starts it again
            // afterwards.
            switch (key)
            {
                case "neu":
                    Neu();
                    break;
                case "change":        // Auswertung ändern
                    clsTimer.Stop();
                    if (tcAusw.SelectedIndex == 0)
                    {
                        // On the saved list the selected row's record is edited; on an evaluation
                        // tab the open evaluation is.
                        int ID = Math.Abs(grdGespAusw.GetRowData(grdGespAusw.Row));
                        EditAuswertung(ID);
                    }
                    else EditAuswertung();
                    clsTimer.Start();
                    break;
                case "save":        // Auswertung speichern
                    Save();
                    break;
                case "delete":      // Auswertung löschen
                    Delete();
                    break;
                case "cancel":      // Auswertung schließen
                    // "cancel" closes the open evaluation; the true flag changes the dialog title
                    // and skips the confirmation for unchanged evaluations that were not loaded.
                    Delete(true);
                    break;
                case "zusatz":      // Popupfenster anzeigen
                    break;
            }
        }

        /// <summary>
        /// Builds the context menu either for the saved grid (bGesp) or for an evaluation. bGrid
        /// decides whether the menu goes to the grid or page, or to the lower toolbar's popup;
        /// Details adds the turnover items regardless of variant.
        /// </summary>
        private void ShowPopup(String key, MibelixContextMenu.PopupClickEvent clickEvent, Boolean bGrid = true, Boolean bGesp = true, Boolean Details = false)
        {
            MibelixContextMenu m = new MibelixContextMenu(clickEvent);
            Boolean bNoÖffnen = !CanBeStartAuswertung(bGesp);

            if (bGesp)
            {
                // Open and rename act on one row only, so they are disabled when more than one row
                // is selected; delete handles all of them.
                Boolean bMulti = grdGespAusw.SelectedRows.Count > 1;
                m.AddMenu("Öffnen", "load", !bMulti);
                m.AddMenu("Löschen", "delete");
                m.AddMenu("Umbenennen", "rename", !bMulti);

                if (bGrid) grdGespAusw.CtxMenu = m.GetContextMenu;
                else tbUnten.SetContextMenu(m.GetContextMenu);
            }
            else
            {
                m.AddMenu("Neue Auswertung", "new");
                if (clsAuswertung.gListAusw.Count > 0) m.AddMenu("Auswertung speichern", "save");
                if (tcAusw.SelectedIndex == 0) m.AddMenu("Auswertung laden", "load2");
                // More than two children means at least one evaluation button exists, and a close
                // submenu gets one entry per button. Each key carries the button index, e.g.
                // "close_2" for the second evaluation, which PopupClick turns back into a tab
                // index.
                if (spTB.Children.Count > 2)
                {
                    m.AddSeparator();
                    MenuItem mnuClose = m.AddMenu("Auswertung schließen", "close");
                    for (int i = 1; i < spTB.Children.Count - 1; i++)
                    {
                        MibelixButton bt = (MibelixButton)spTB.Children[i];
                        m.AddMenu(mnuClose, bt.Content.ToString(), "close_" + i.ToString());
                    }
                }
                m.AddSeparator();
                if (Details)
                {
                    m.AddMenu("Umsatz-Details", "details");
                    m.AddSeparator();
                    m.AddMenu("Umsatz verschieben", "verschieben");
                    m.AddSeparator();
                }
                else 
                    if (!bGesp)
                {
                    // Without details, the turnover items exist only for Kriterien, Konten and
                    // Sankey variants.
                    if ((mAktAuswData.Variante == Mibelix.Banco.Auswertung.Global.eVariante.Kriterien) ||
                        (mAktAuswData.Variante == Mibelix.Banco.Auswertung.Global.eVariante.Konten) ||
                        (mAktAuswData.Variante == Mibelix.Banco.Auswertung.Global.eVariante.Sankey))
                    {
                        m.AddMenu("Umsatz-Details", "details");
                        m.AddSeparator();
                        m.AddMenu("Umsatz verschieben", "verschieben");
                        m.AddSeparator();
                    }
                }
                m.AddMenu("Tabelle als csv exportieren", "csv");
                m.AddSeparator();
                // The colour item appears only when BralaLia.IsAllowed grants fnAuswCol.
                if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.fnAuswCol, false))
                {
                    m.AddMenu("Grafikfarbe zuordnen", "farbe");
                    m.AddSeparator();
                }
                m.AddMenu("Drucken", "druck");
                // The cast fails when gAktAusw does not point at an evaluation tab; the empty
                // catch then leaves the menu unattached.
                try
                {
                    if (bGrid)
                    {
                        TabItem ti = (TabItem)tcAusw.Items[clsAuswertung.gAktAusw];
                        MibelixAuswPage pg = (MibelixAuswPage)ti.Content;
                        Boolean bImage = pg.IsImage();
                        pg.ShowPopup(m.GetContextMenu);
                     }
                    else tbUnten.SetContextMenu(m.GetContextMenu);
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Dispatches menu keys from the saved grid, the toolbar popup and the evaluation pages.
        /// "saveStart" calls Save(false), which reaches the save methods as bStart true;
        /// "saveStandard" and "save" save normally.
        /// </summary>
        private void PopupClick(String key)
        {
            switch (key)
            {
                case "load":
                    LoadAuswertung(Math.Abs(grdGespAusw.GetRowData(grdGespAusw.Row)));
                    break;
                case "delete":
                    Delete();
                    break;
                case "rename":
                    Rename();
                    break;
                case "saveStart":
                    Save(false);
                    break;
                case "saveStandard":
                    Save();
                    break;

                case "new":
                    Neu();
                    break;
                case "save":
                    Save();
                    break;
                case "load2":
                    Reload();
                    break;
                case "druck":
                    Drucken();
                    break;
                case "csv":
                    ExportCSV();
                    break;
                case "farbe":
                    ShowColors();
                    break;
                case "details":
                    ShowUmsDetails();
                    break;
                case "verschieben":
                    Verschieben();
                    break;
                default:
                    // Close keys from the submenu: the text after the six characters of "close_"
                    // is the tab index, so "close_3" closes tab 3; a suffix that is not a number
                    // does nothing.
                    if (key.IndexOf("close_") > -1)
                    {
                        int i = 0;
                        if (int.TryParse(key.Substring(6), out i))
                        {
                            DeleteAuswertung(i);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Stores the new splitter height of the current evaluation in its Splitter column, only
        /// when the evaluation has a database record (ID above 0).
        /// </summary>
        private void SplitterDragCompleted(double dH)
        {
            if (clsAuswertung.gListAusw.Count < 1) return;
            AuswData aus = clsAuswertung.gListAusw[clsAuswertung.gAktAusw - 1];
            if (aus.ID > 0)
            {
                TabItem ti = (TabItem)tcAusw.Items[clsAuswertung.gAktAusw];
                MibelixAuswPage pg = (MibelixAuswPage)ti.Content;
                if (pg != null)
                {
                    // Convert.ToInt32 rounds to the nearest whole number, halves to even: 250.5
                    // becomes 250, 251.5 becomes 252.
                    Int32 i = Convert.ToInt32(dH);
                    User.Db.Execute("update Auswertungen set Splitter = " + i.ToString() + " where ID = " + aus.ID.ToString());
                }
            }
        }
        #endregion

        #region Umschalter der Page
        /// <summary>
        /// The saved grid's menu is built when tab 0 is selected, the evaluation menu otherwise;
        /// false sends it to the toolbar popup.
        /// </summary>
        private void tbUnten_Popup(String key, MibelixContextMenu.PopupClickEvent clickEvent)
        {
            ShowPopup(key, clickEvent, false, tcAusw.SelectedIndex == 0);
        }

        private void DetailsGridLoaded()
        {
            if (mStartAuswertungRow > -1) grdGespAusw.SetRowBackgroundColor(mStartAuswertungRow, Brushes.LightGray);
        }
        #endregion

        #region Toolbar (unten)
        //////////////////////////////////////////////////////////////////
        //--------------------------------------------------------------//
        // Toolbar unten ...
        //--------------------------------------------------------------//

        private void FillToolBar()
        {
            // Each entry pairs a caption, the key passed to tbUnten_Click and, for three of them,
            // an image name; "cancel" starts hidden and replaces "delete" while an evaluation tab
            // is shown.
            tbUnten.Add("_Neu", "neu", "neu_auftrag");
            tbUnten.Add("_Ändern", "change", "Edit");
            tbUnten.Add("_Speichern", "save", "speichern");
            tbUnten.Add("_Löschen", "delete");
            tbUnten.Add("Schließen", "cancel");

            tbUnten.AddPopup("_Mehr ...", "zusatz");

            tbUnten.Button("cancel").Visibility = Visibility.Collapsed;
        }
        #endregion

        #region Auswertung grafisch ...
        /// <summary>
        /// Rebuilds the saved grid from every record, ordered by Typ then title. Records with empty
        /// Daten or fewer than 11 NUL-separated fields are left out, so grid rows and records need
        /// not line up; each row's data is the record ID, which the handlers read back.
        /// </summary>
        private void ZeigeGespAuswertungen()
        {
            try
            {
                int zei = 0;
                String str = "";
                String strU = "";
                String[] aus;
                String[] auU;
                Boolean bNew = true;
                Boolean bFlag = false;

                grdGespAusw.Images = Mibelix.Banco.Exe.Global.Images;
                grdGespAusw.Init(MibelixGridBase.eModus.Popup);
                String sql = "SELECT * FROM Auswertungen order by Typ, Titel";
                using (RecordSet rs = new RecordSet(sql, User.Db))
                {
                    rs.MoveFirst();
                    while (!rs.EOF)
                    {
                        str = rs.GetValue("Daten");
                        strU = str.ToUpper();
                        if (!String.IsNullOrEmpty(str))
                        {
                            aus = str.Split((char)0x00);
                            auU = strU.Split((char)0x00);
                            if (aus.Length > 10)
                            {
                                if (bNew)
                                {
                                    // The grid grows one row per accepted record, so zei is the
                                    // index of the row being filled.
                                    grdGespAusw.Rows = zei + 1;
                                }
                                grdGespAusw.SetText(zei, 0, aus[0]);    // Name der Auwertung
                                grdGespAusw.SetText(zei, 1, "0");    // Zeige Image
                                grdGespAusw.SetText(zei, 2, "1");    // ZeileNr
                                // Fields 10, 2, 3 and 9, 4, 5 of Daten are turned into display
                                // texts by clsAuswertung for account, variant, summary and period.
                                grdGespAusw.SetText(zei, 3, clsAuswertung.GetKonto(aus[10]));    // Konto
                                grdGespAusw.SetText(zei, 4, clsAuswertung.GetVariant(aus[2]));   // Variante
                                grdGespAusw.SetText(zei, 5, clsAuswertung.GetZusammenfassung(aus[3]));
                                grdGespAusw.SetText(zei, 6, clsAuswertung.GetZeitraum(aus[9], aus[4], aus[5]));  //Zeitraum
                                grdGespAusw.SetText(zei, 7, "0");   // Zeige Image
                                grdGespAusw.SetRowData(zei, rs.GetLong("ID"));
                                // Column 8 is checked when the record's Grafik value is 1.
                                grdGespAusw.SetBool(zei, 8, rs.GetLong("Grafik") == 1);
                                zei++;
                            }
                        }
                        rs.MoveNext();
                    }
                }
                grdGespAusw.SetItemSource(bFlag);
                // Row 0 is selected after filling; any exception is swallowed, leaving the rows
                // added so far.
                grdGespAusw.Row = 0;
            }
            catch
            {
            }
        }
        #endregion

        #region Vorgänge für Auswertungen

        /// <summary>
        /// Runs the BraneRel dialog for a new evaluation and opens its result. If the evaluation's
        /// name does not contain "Neue Auswertung", it is stored at once without a splitter
        /// position.
        /// </summary>
        private void Neu()
        {
            try
            {
                clsTimer.Stop();
                BraneRel mibelixAus = new BraneRel(User.Db, User.Konten);
                mibelixAus.ShowDialog();

                Boolean b = mibelixAus.Result;
                if (b)
                {
                    mSplitterPos = 0;
                    AddAuswertung(mibelixAus);
                    tbUnten.Button("delete").Visibility = Visibility.Collapsed;
                    tbUnten.Button("cancel").Visibility = Visibility.Visible;
                }
                // Globals are closed and the dialog closed whether or not it succeeded.
                mibelixAus.CloseGlobals();
                mibelixAus.Close();
                // AddAuswertung set mAktAuswData, so it refers to the new or matching open
                // evaluation; the check on b keeps the name test from running after a cancel.
                if (b && (mAktAuswData.Name.IndexOf("Neue Auswertung") < 0))
                {
                    SaveAuswertung(false, mAktAuswData.Name, false);
                }
            }
            catch
            {
            }
            // The timer restarts even when an exception was swallowed above.
            clsTimer.Start();
        }

        /// <summary>
        /// Makes the dialog's evaluation current: either an already open tab with the same
        /// selection or a new list entry, button and tab; then selects that tab and enables saving.
        /// </summary>
        private void AddAuswertung(BraneRel ausw)
        {
            mChart = ausw.GetChart();

            mAktAuswData = ausw.AuswertungData;
            if (String.IsNullOrEmpty(mAktAuswData.VariantenString)) mAktAuswData.VariantenString = ausw.AuswertungData.VariantenString;
            clsAuswertung.gAktAusw = AddAuswertungToList(ausw);
            // Re-read from the list because an already open matching evaluation is returned in
            // place of the new data.
            mAktAuswData = clsAuswertung.gListAusw[clsAuswertung.gAktAusw - 1];

            tcAusw.SelectedIndex = clsAuswertung.gAktAusw;
            auswertung.ItemByKey("header").Title = ausw.AuswertungData.VariantenString;

            tbUnten.Button("save").IsEnabled = true;
        }

        /// <summary>
        /// Returns the tab index of the evaluation, reusing an open one when it matches. Example
        /// with two open evaluations and no match: i ends at 3, an empty name becomes "Neue
        /// Auswertung 3", and the button and tab are inserted at index 3.
        /// </summary>
        private int AddAuswertungToList(BraneRel ausw)
        {
            // Wir überprüfen erstmal, ob die Auswertung bereits geöffnet ist.
            int i = 0;
            // An evaluation counts as already open when its variant string matches and its
            // AuswahlIDs match the new selection. A null AuswahlIDs matches on the
            // variant alone.
            foreach (AuswData a in clsAuswertung.gListAusw)
            {
                i++;
                if (a.VariantenString == ausw.AuswertungData.VariantenString)
                {
                    if (null != a.AuswahlIDs)
                    {
                        // Example: {1, 2} against {2, 1} gives an intersection of 2 and both
                        // counts 2, a match; {1, 2} against {1, 2, 3} gives 2 against 3, no match.
                        var diff = a.AuswahlIDs.Intersect(ausw.AuswertungData.AuswahlIDs);
                        // Both selections must contain the same IDs to count as a match.
                        if ((a.AuswahlIDs.Count == diff.Count()) && (ausw.AuswertungData.AuswahlIDs.Count == diff.Count()))
                        {
                            // The header is taken from the matching button; i is 1-based, which
                            // equals its spTB index.
                            auswertung.ItemByKey("header").Title = ((Mibelix.Banco.Controls.MibelixButton)spTB.Children[i]).ToolTip.ToString();
                            return i;
                        }
                    }
                    else
                    {
                        auswertung.ItemByKey("header").Title = ((Mibelix.Banco.Controls.MibelixButton)spTB.Children[i]).ToolTip.ToString();
                        return i;
                    }
                }
            }
            i++;

            // Only blank names get a default, numbered with the tab index it will occupy.
            if (String.IsNullOrEmpty(ausw.AuswertungData.Name.Trim()))
            {
                ausw.AuswertungData.Name = "Neue Auswertung " + i.ToString();
            }
            mChart = ausw.GetChart();
            clsAuswertung.gListAusw.Add(ausw.AuswertungData);
            AddAuswertungToToolBar(ausw, i);
            return i;
        }

        /// <summary>
        /// Buttons are inserted at the tab index so spTB child i and tab i stay paired; the Tag
        /// keeps that index for btnGespAusw_Click.
        /// </summary>
        private void AddAuswertungToToolBar(BraneRel ausw, int Index)
        {
            // Fügen wir der Buttonleiste unseren Button als MibelixButton hinzu
            MibelixButton ab = new MibelixButton();
            ab.Content = ausw.AuswertungData.Name;
            ab.ToolTip = ausw.AuswertungData.VariantenString;
            ab.Margin = new Thickness(1 ,0, 0, 0);
            ab.BorderThickness = new Thickness(0, 0, 0, 0);
            ab.Height = 30;
            ab.Width = 160;
            ab.Tag = Index;
            ab.Style = (Style)FindResource("ButtonMouseOverStyle");
            ab.Template = (ControlTemplate)TryFindResource("NoMouseOverMibelixButtonTemplate");
            ab.Click += btnGespAusw_Click;
            ab.Foreground = grdCustom.TextFarbe;
            spTB.Children.Insert(Index, ab);

            // Widths are adjusted before the tab is added; then the tab is built and the new
            // button highlighted.
            ResizeButtons();
            AddAuswertungToTabControl(ausw, Index);
            SetButtonColor(Index);
        }

        /// <summary>
        /// Builds the evaluation page from the dialog's data and wires its events back to this
        /// page, so popups, details, splitter drags and tooltip changes reach the handlers here.
        /// </summary>
        private void AddAuswertungToTabControl(BraneRel ausw, int Index)
        {
            TabItem ab = new TabItem();
            MibelixAuswPage page = new MibelixAuswPage(mChart, ausw.Data, ausw.AuswertungData, Index, User.Konten,
                                    User.Kategorien, ausw.GetChartData);
 
            page.DB = User.Db;
            page.ShowDetailsTopCell();
            page.AuswertungChanged += AuswertungChanged;
            page.ShowUmsDetails += ShowUmsDetails;
            page.Popup += ShowAuswertungPopup;
            page.PopupClick += PopupClick;
            page.SplitterDragCompleted += SplitterDragCompleted;
            page.Chart.ChartPopup += ShowAuswertungPopup;
            page.Chart.ChartPopupClick += PopupClick;
            
            // mSplitterPos comes from the stored record when loading or editing and is 0 for new
            // evaluations.
            if (mSplitterPos > 0) page.SplitterPos = mSplitterPos;
            ab.Content = page;
            tcAusw.Items.Insert(Index, ab);
        }

        /// <summary>
        /// Highlights the button of tab tag with the selected-row colours and gives every other
        /// evaluation button the stored plain brush; tag 0 highlights the saved-list button and its
        /// grid instead.
        /// </summary>
        private void SetButtonColor(int tag)
        {
            for (int i = 1; i < spTB.Children.Count - 1; i++)
            {
                MibelixButton b = spTB.Children[i] as MibelixButton;
                if (null != b)
                {
                    if (i == tag)
                    {
                        b.Background = grdCustom.ZeileMarkiert;
                        b.Foreground = grdCustom.TextFarbeMarkiert;
                    }
                    else
                    {
                        b.Background = brushSB;
                        b.Foreground = grdCustom.TextFarbe;
                    }
                }
            }
            if (tag == 0)
            {
                grdGesp.Background = grdCustom.ZeileMarkiert;
                btnGespAusw.Background = grdCustom.ZeileMarkiert;
            }
            else
            {
                grdGesp.Background = brushGesp;
                btnGespAusw.Background = brushGesp;
            }
        }

        /// <summary>
        /// Shrinks evaluation buttons when they no longer fit at 160 pixels. 190 pixels of the
        /// panel width are kept free and the rest divided by the tab count, tab 0 included.
        /// Example: width 800 and 4 tabs give 610 / 4 = 152.5, so each button becomes 152.5 wide;
        /// with 3 tabs 203.3 is above 160 and widths stay.
        /// </summary>
        private void ResizeButtons()
        {
            double dWidth = sp.ActualWidth - 190;
            int i = tcAusw.Items.Count;
            if ((dWidth / i) < 160)
            {
                double dNew = dWidth / i;
                for (int k = 1; k < spTB.Children.Count - 1; k++)
                {
                    MibelixButton b = spTB.Children[k] as MibelixButton;
                    b.Width = dNew;
                }
            }
        }

        /// <summary>
        /// An evaluation page reports its index and new description; the button at that index takes
        /// it as tooltip, which the header uses on the next selection.
        /// </summary>
        private void AuswertungChanged(int Index, String ToolTip)
        {
            Button b = (Button)spTB.Children[Index];
            b.ToolTip = ToolTip;
        }


        /// <summary>
        /// Forwards to the current page to move its selected turnover.
        /// </summary>
        private void Verschieben()
        {
            TabItem ti = (TabItem)tcAusw.Items[clsAuswertung.gAktAusw];
            MibelixAuswPage pg = (MibelixAuswPage)ti.Content;
            pg.VerschiebenUms();
        }
        #endregion

        #region weitere Aktionen für gespeicherte und aktuelle Auswertungen

        /// <summary>
        /// Opens the details form for the selected row of the current evaluation; MoveDetails lets
        /// the form step through rows.
        /// </summary>
        private void ShowUmsDetails()
        {
            TabItem ti = (TabItem)tcAusw.Items[clsAuswertung.gAktAusw];
            MibelixAuswPage pg = (MibelixAuswPage)ti.Content;
            int iRow = pg.Row;
            int ID = pg.ID;
            int iRows = pg.Rows;
            ShowUmsDetails(iRow, iRows, ID);
        }

        private void ShowUmsDetails(int Row, int Rows, int ID)
        {
            clsForms.ShowUmsDetails(new Mibelix.Banco.Exe.Forms.frmUmsDetails.DelegateMove(MoveDetails), ID, Row, Rows);
        }

        private void ShowAuswertungPopup(MibelixContextMenu.PopupClickEvent clickEvent, Boolean Details)
        {
            ShowPopup("", clickEvent, true, false, Details);
        }

        /// <summary>
        /// Callback from the details form: asks the current page for the next or previous turnover,
        /// returns its row and hands back the sheet position through pos.
        /// </summary>
        private int MoveDetails(Boolean up, out int pos)
        {
            int row = 0;
            int nextSheetPos = 0;
            TabItem ti = (TabItem)tcAusw.Items[clsAuswertung.gAktAusw];
            MibelixAuswPage pg = (MibelixAuswPage)ti.Content;
            pg.SelectUms(up, ref nextSheetPos, ref row);
            pos = nextSheetPos;
            return row;
        }

        /// <summary>
        /// Starts in-place editing of the name cell; grdAfterEdit stores the result.
        /// </summary>
        private void Rename()
        {
            grdGespAusw.BeginEdit(grdGespAusw.Row, 0);
        }

        /// <summary>
        /// On tab 0 the selected saved records are deleted; otherwise the current evaluation is
        /// closed.
        /// </summary>
        private void Delete(Boolean bClose = false)
        {
            if (tcAusw.SelectedIndex == 0)
            {
                // gespeicherte Auswertungen ...
                DeleteGespAuswertung();
            }
            else
            {
                DeleteAuswertung(0, bClose);
            }
        }

        private void DeleteGespAuswertung()
        {
            // Every selected row's record is deleted; the confirmation shows their titles.
            // SelectedRows holds the record IDs, SelectedRowNumbers the grid positions.
            List<Int32> rows = grdGespAusw.SelectedRows;
            if (rows.Count < 1) return;
            List<Int32> rowNrs = grdGespAusw.SelectedRowNumbers;

            String sTitel = String.Join("', '", rowNrs.Select(r => grdGespAusw.GetText(r, 0)));
            // If any deleted row had its Grafik flag set, the Aktuell page is refreshed
            // afterwards.
            Boolean bFlag = rowNrs.Any(r => grdGespAusw.GetBool(r, 8));
            if (MessageBox.Show("Möchten Sie die Auswertung mit Name '" + sTitel + "' wirklich löschen?",
                "Gespeicherte Auswertung löschen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                // dann diese auch löschen
                foreach (int r in rows)
                {
                    // Selected row IDs are used by absolute value, like in the other handlers.
                    int ID = Math.Abs(r);
                    User.Db.Execute("Delete from Auswertungen where ID = " + ID.ToString());
                }
                // The grid is rebuilt so the deleted rows disappear.
                ZeigeGespAuswertungen();
                if (bFlag)
                    clsPages.Refresh(BralaLia.mibelixPages.ptAktuell);
            }
        }

        /// <summary>
        /// ID here is a tab index, as passed by the close submenu; 0 means the selected tab.
        /// Changed evaluations offer a save first; loaded unchanged ones close without asking;
        /// other unchanged ones ask for confirmation unless bClose is set.
        /// </summary>
        private void DeleteAuswertung(int ID = 0, Boolean bClose = false)
        {
            int iIndex = tcAusw.SelectedIndex;
            Boolean bOk = false;
            if (ID > 0) iIndex = ID;

            // List entry iIndex - 1 belongs to tab iIndex.
            mAktAuswData = clsAuswertung.gListAusw[iIndex - 1];
            if (mAktAuswData.IsDirty)
            {
                mbDelete = true;
                String sTitel = bClose ? "Auswertung schließen" : "Auswertung löschen";
                if (MessageBox.Show("Ihre Änderungen gehen verloren. Möchten Sie die Auswertung zunächst speichern?"
                    , sTitel, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    // Save reads the tab given by gAktAusw, so it points at this evaluation while saving.
                    int iAkt = clsAuswertung.gAktAusw;
                    clsAuswertung.gAktAusw = iIndex;
                    bOk = Save();
                    // When saving fails or is cancelled gAktAusw goes back and bOk stays false, so
                    // the evaluation stays open.
                    if (!bOk) clsAuswertung.gAktAusw = iAkt;
                }
                else bOk = true;    // Auswertung ohne speichern löschen
            }
            else
                if (mAktAuswData.IsLoaded) bOk = true;
            else if (!bClose)
            {
                MibelixButton ab = (MibelixButton)spTB.Children[iIndex];
                String sName = ab.Content.ToString();
                if (MessageBox.Show("Möchten Sie die Auswertung '" +
                    sName + "' wirklich löschen?", "Auswertung löschen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    bOk = true;
            }
            else if (bClose) bOk = true;

            mbDelete = false;
            if (bOk)
            {
                // Button, list entry and tab are removed at matching indexes so the pairing of the
                // remaining ones is kept.
                spTB.Children.RemoveAt(iIndex);
                clsAuswertung.gListAusw.RemoveAt(iIndex - 1);
                tcAusw.Items.RemoveAt(iIndex);

                // With evaluations left the first one is selected, tags renumbered to their new
                // positions, and the click handler sets gAktAusw from the tag; otherwise the saved
                // list is shown.
                if (tcAusw.Items.Count > 1)
                {
                    // wir setzen einfach gListAus.Index auf 0, nur damit wir sicher gehen dass
                    // die Auswertungensliste nicht falsch gebaut wird.
                    clsAuswertung.gAktAusw = 0;
                    tcAusw.SelectedIndex = 1;
                    RetagButtons();
                    Button button = spTB.Children[1] as Button;
                    btnGespAusw_Click(button, null);
                }
                else
                {
                    btnGespAusw_Click(null, null);
                    tbUnten.Button("delete").Visibility = Visibility.Visible;
                    tbUnten.Button("cancel").Visibility = Visibility.Collapsed;
                    auswertung.ItemByKey("header").Title = "";
                }
            }
        }

        /// <summary>
        /// Sets each evaluation button's Tag to its current index after a removal shifted them, so
        /// btnGespAusw_Click selects the right tab.
        /// </summary>
        private void RetagButtons()
        {
            for (int i = 1; i < spTB.Children.Count - 1; i++)
            {
                MibelixButton bt = (MibelixButton)spTB.Children[i];
                bt.Tag = i.ToString();
            }
        }
        #endregion

        #region weitere Aktionen für aktuelle Auswertungen
        /// <summary>
        /// Forwards to the current page to reload its evaluation.
        /// </summary>
        private void Reload()
        {
            TabItem ti = (TabItem)tcAusw.Items[clsAuswertung.gAktAusw];
            MibelixAuswPage pg = (MibelixAuswPage)ti.Content;
            pg.ReloadAuswertung();
        }
        #endregion

        /// <summary>
        /// Exports the saved grid on tab 0, otherwise the current page's table.
        /// </summary>
        private void ExportCSV()
        {
            if (tcAusw.SelectedIndex == 0)
                grdGespAusw.ExportCSV();
            else
            {
                TabItem ti = (TabItem)tcAusw.Items[clsAuswertung.gAktAusw];
                MibelixAuswPage pg = (MibelixAuswPage)ti.Content;
                pg.ExportCSV();
            }
        }

        private void ShowColors()
        {
            TabItem ti = (TabItem)tcAusw.Items[clsAuswertung.gAktAusw];
            MibelixAuswPage pg = (MibelixAuswPage)ti.Content;
            pg.ShowColors();
        }

        /// <summary>
        /// Stores the chart appearance of the current page in GraphSettings as nine
        /// semicolon-separated values: fixed 0 and 1, chart type, 0 for black and white or 1 for
        /// colour, legend, labels, fixed 0, NurSumme and NoSaldo. Example: type 3, colour, legend
        /// on, labels off, NurSumme set, NoSaldo not gives "0;1;3;1;1;0;0;1;0".
        /// </summary>
        private void GetChartLookAndFeel()
        {
            TabItem ti = (TabItem)tcAusw.Items[clsAuswertung.gAktAusw];
            MibelixAuswPage pg = (MibelixAuswPage)ti.Content;
            MibelixChart chart = pg.Chart;
            // mAktAuswData is replaced by the page's own data before the string is built.
            mAktAuswData = pg.AuswertungData;
            mAktAuswData.GraphSettings = "0;1;" +
                chart.ChartTypeAsInt.ToString() + ";" +
                (chart.BlackAndWhite ? "0;" : "1;") +
                (chart.ShowLegend ? "1;" : "0;") +
                (chart.ShowLabels ? "1;" : "0;") + 
                "0;" +
                (mAktAuswData.NurSumme ? "1" : "0") + ";" + (mAktAuswData.NoSaldo ? "1" : "0");
        }

        #region Auswertungen speichern

        /// <summary>
        /// bStandard false stores the evaluation as start evaluation: each save method receives it
        /// inverted as bStart. Returns whether the evaluation was saved, which DeleteAuswertung
        /// uses to decide about closing.
        /// </summary>
        private Boolean Save(Boolean bStandard = true)
        {
            // Runs first so GraphSettings holds the chart's current look when the data is written.
            GetChartLookAndFeel();
            if (tcAusw.SelectedIndex == 0)
            {
                ChangeStartAuswertungFlag();
                SaveStartAuswertung(!bStandard);
                return true;
            }

            // Loaded evaluations go through the overwrite-or-new dialog; new ones are named first.
            if (mAktAuswData.IsLoaded)
                return SaveLoadedAuswertung(!bStandard);
            else
            {
                // A cancelled new save returns false, so DeleteAuswertung keeps the evaluation open.
                if (!SaveNewAuswertung(!bStandard)) return false;
                mAktAuswData.IsDirty = false;
                return true;
            }
        }

        /// <summary>
        /// Returns false when the selected saved row's name contains one of the words Kategorien,
        /// Buchungen, Empfänger or Umsätze; with bGesp false the name is empty and the result is
        /// true.
        /// </summary>
        private Boolean CanBeStartAuswertung(Boolean bGesp)
        {
            String sElement2 = "";
            if (bGesp)
            {
                int i = grdGespAusw.Row;
                sElement2 = grdGespAusw.GetText(i, 0);
            }
            else
            {

            }
            if (sElement2.IndexOf("Kategorien") > -1) return false;
            if (sElement2.IndexOf("Buchungen") > -1) return false;
            if (sElement2.IndexOf("Empfänger") > -1) return false;
            if (sElement2.IndexOf("Umsätze") > -1) return false;
            return true;
        }

        private void SaveStartAuswertung(Boolean bStart)
        {
        }

        /// <summary>
        /// Finds the stored record by the current name, else by the name before an edit, asks
        /// whether to overwrite it or save under a new name, and saves. Returns false on cancel.
        /// </summary>
        private Boolean SaveLoadedAuswertung(Boolean bStart)
        {
            int iExists = AuswertungExists(mAktAuswData.Name, bStart, false);
            if ((iExists < 1) && (mAktAuswData.ID < 1))
            {
                if (!String.IsNullOrEmpty(mName))
                    iExists = AuswertungExists(mName, bStart, false);
                if (iExists < 0)
                {
                    MessageBox.Show("Konnte die gespeicherte Auswertung nicht ermitteln!", "Auswertung speichern",
                        MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return false;
                }
            }
            // mName is used for this one lookup and cleared.
            mName = "";
            // A found ID is only taken when the data carries none yet.
            if (mAktAuswData.ID < 1) mAktAuswData.ID = iExists;
            Forms.frmAuswSave f = new Forms.frmAuswSave();
            f.ShowDialog();
            if (!f.DialogResult == true) return false;
            // Option 0 of the dialog overwrites under the current name; any other option asks for
            // a new name, which may itself overwrite another record after confirmation.
            Boolean bOverwrite = f.Option == 0;
            String sName = "";
            if (bOverwrite)
            {
                sName = mAktAuswData.Name;
            }
            else
            {
                sName = GetAuswertungName(ref bOverwrite);
                if (String.IsNullOrEmpty(sName)) return false;
            }
            return SaveAuswertung(bStart, sName);
        }

        /// <summary>
        /// For an evaluation not yet loaded, a start save looks up a record of the same name, while
        /// a normal save asks for a name first; loaded ones keep their name.
        /// </summary>
        private Boolean SaveNewAuswertung(Boolean bStart)
        {
            // Wir prüfen auch, ob bereits eine Auswertung mit gleichen Namen existert ...
            Boolean bOverwrite = false;
            String sName = mAktAuswData.Name;
            if (!mAktAuswData.IsLoaded)
            {
                if (bStart)
                {
                    int iID = AuswertungExists(mAktAuswData.Name, true, true);
                    bOverwrite = iID > 0;
                }
                else
                {
                    sName = GetAuswertungName(ref bOverwrite);
                    if (String.IsNullOrEmpty(sName)) return false;
                }
            }

            return SaveAuswertung(bStart, sName);
        }

        private void ChangeStartAuswertungFlag()
        {
        }

        /// <summary>
        /// BraneRel performs the save in its constructor and reports success in Result. On success
        /// the splitter height is stored when bSplitterPos is set, the Aktuell page is refreshed
        /// when Grafik is above 0, the saved grid is reloaded and the current button takes the
        /// saved name.
        /// </summary>
        private Boolean SaveAuswertung(Boolean bStart, String sName, Boolean bSplitterPos = true)
        {
            // Save Auswertung
            Mibelix.Banco.Auswertung.BraneRel mibelixAus = new Mibelix.Banco.Auswertung.BraneRel(mAktAuswData, bStart, sName, mChart);

            Boolean b = mibelixAus.Result;
            if (b)
            {
                // ID ermitteln
                int ID = mibelixAus.Auswertung.ID;
                if (ID > 0)
                {
                    TabItem ti = (TabItem)tcAusw.Items[clsAuswertung.gAktAusw];
                    MibelixAuswPage pg = (MibelixAuswPage)ti.Content;
                    if (bSplitterPos)
                    {
                        if (pg != null)
                        {
                            Int32 i = Convert.ToInt32(pg.SplitterPos);
                            if (ID > 0)
                            {
                                User.Db.Execute("update Auswertungen set Splitter = " + i.ToString() + " where ID = " + ID.ToString());
                                User.DataChanged = true;
                            }
                        }
                    }
                }
                if (mibelixAus.Auswertung.Grafik > 0)
                    clsPages.Refresh(BralaLia.mibelixPages.ptAktuell);
                auswertung.ItemByKey("header").Title = mibelixAus.AuswertungData.VariantenString;
                mibelixAus.CloseGlobals();
                mibelixAus.Close();
                ZeigeGespAuswertungen();
                // During a delete the button is about to be removed, so it is left as is and
                // IsDirty is not reset here.
                if (!mbDelete)
                {
                    ((Mibelix.Banco.Controls.MibelixButton)spTB.Children[clsAuswertung.gAktAusw]).Content = sName;
                    mAktAuswData.IsDirty = false;
                }
            }

            return b;
        }

        /// <summary>
        /// Asks for a name, defaulting to the current one. A blank answer or a refused overwrite
        /// returns an empty string, which callers treat as cancel; otherwise the data's ID is set
        /// to the existing record's ID, or 0 for a new name.
        /// </summary>
        private String GetAuswertungName(ref Boolean bOverwrite)
        {
            String sName = BralaLia.InputBox("Auswertung speichern", "Wie möchten Sie diese Auswertung nennen?",
                mAktAuswData.Name);
            if (String.IsNullOrEmpty(sName)) return String.Empty;

            int iID = AuswertungExists(sName, false, false);
            if (iID > 0)
            {
                MessageBoxResult m = MessageBox.Show("Eine Auswertung mit dem Namen " +
                                sName + " existiert bereits.\r\nMöchten Sie diese überschreiben? ", "Auswertung speichern",
                                MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (m != MessageBoxResult.Yes) return String.Empty;
            }
            bOverwrite = true;
            this.mAktAuswData.ID = iID;
            return sName;
        }

        /// <summary>
        /// Returns the ID of the first record whose title equals sName, or 0 when none does; a null
        /// name is searched as an empty title.
        /// </summary>
        private int AuswertungExists(String sName, Boolean bStart, Boolean bCheckStart)
        {
            StringBuilder sb = new StringBuilder("Select * from Auswertungen where Titel = '" + (sName ?? "").Replace("'", "''") + "'");
            int i = 0;
            using (RecordSet rsA = new RecordSet(sb.ToString(), User.Db))
            {
                rsA.MoveFirst();
                if (!rsA.EOF) i = rsA.GetLong("ID");
            }
            return i;
        }
        #endregion

        #region Auswertungen laden
        /// <summary>
        /// Opens a stored evaluation in a new tab, or selects the open one with the same selection.
        /// verbose false suppresses the no-turnover message, as used when reopening the last
        /// session; errors are shown with their full exception text.
        /// </summary>
        private void LoadAuswertung(int ID, Boolean verbose = true)
        {
            try
            {
                BraneRel mibelixAus = new BraneRel(User.Db, ID);

                Boolean b = mibelixAus.Result;
                if (b) // es gibt Umsätze für diesen Zeitraum
                {
                    // Read before AddAuswertung because the tab is built there and takes
                    // mSplitterPos.
                    mSplitterPos = clsAuswertung.GetSplitterPos(ID);
                    // A freshly loaded evaluation counts as unchanged and stored, so closing it
                    // later asks nothing.
                    mibelixAus.AuswertungData.IsDirty = false;
                    mibelixAus.AuswertungData.IsLoaded = true;
                    AddAuswertung(mibelixAus);
                    tbUnten.Button("delete").Visibility = Visibility.Collapsed;
                    tbUnten.Button("cancel").Visibility = Visibility.Visible;
                    SetButtonColor(clsAuswertung.gAktAusw);
                }
                else if (verbose) MessageBox.Show("In diesem Zeitraum gibt es keine Umsätze!", "Lade Auswertung",
                    MessageBoxButton.OK, MessageBoxImage.Exclamation);
                mibelixAus.CloseGlobals();
                mibelixAus.Close();

            }
            catch (Exception ex)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + ex.ToString(), "LoadAuswertung", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        #endregion

        #region Auswertungen ändern
        /// <summary>
        /// Opens the edit dialog for a stored evaluation, renames its record when the name changed
        /// and opens the result as a changed tab.
        /// </summary>
        private void EditAuswertung(int ID)
        {
            String sName = "";
            try
            {
                String sql = "Select * from Auswertungen where ID = " + ID.ToString();
                using (RecordSet rs = new RecordSet(sql, User.Db))
                {
                    rs.MoveFirst();
                    if (!rs.EOF) // hier überprüfen wir ob wir schon zu Ende sind.
                    {
                        String str = rs.GetValue("Daten");
                        String[] aus = str.Split((char)0x00);
                        sName = aus[0];
                        BraneRel mibelixAus = new BraneRel(User.Db, str, ID);

                        mibelixAus.ShowDialog();

                        Boolean b = mibelixAus.Result;
                        if (b)
                        {
                            mSplitterPos = clsAuswertung.GetSplitterPos(ID);
                            // Marked changed so closing the tab offers to save the edits.
                            mibelixAus.AuswertungData.IsDirty = true;
                            mibelixAus.AuswertungData.IsLoaded = true;
                            // ChangeAndSaveName reads the old name from the selected grid row, so
                            // this row must still show it at this point; the grid cell is set
                            // again right after.
                            ChangeAndSaveName(mibelixAus.AuswertungData.Name);
                            grdGespAusw.SetText(grdGespAusw.Row, 0, mibelixAus.AuswertungData.Name);
                            AddAuswertung(mibelixAus);
                            tbUnten.Button("delete").Visibility = Visibility.Collapsed;
                            tbUnten.Button("cancel").Visibility = Visibility.Visible;
                            mibelixAus.DoClose();
                            // A Grafik value of 1 on the record refreshes the Aktuell page.
                            if (rs.GetLong("Grafik") == 1)
                                clsPages.Refresh(BralaLia.mibelixPages.ptAktuell);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + ex.ToString(), "ChangeAuswertung", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Edits the current open evaluation in place: the dialog works on its data, and on OK the
        /// page is updated with the new chart and data and the button relabelled.
        /// </summary>
        private void EditAuswertung()
        {
            if (null == mAktAuswData) return;
            {
                // Kept so SaveLoadedAuswertung can still find the stored record if the edit
                // changed the name.
                mName = mAktAuswData.Name;
                BraneRel mibelixAus = new BraneRel(mAktAuswData, User.Db);

                mibelixAus.ShowDialog();

                Boolean b = mibelixAus.Result;
                if (b)
                {
                    mibelixAus.AuswertungData.IsDirty = true;
                    mAktAuswData = mibelixAus.AuswertungData;
                    mChart = mibelixAus.GetChart();
                    TabItem ti = (TabItem)tcAusw.Items[clsAuswertung.gAktAusw];
                    MibelixAuswPage aap = (MibelixAuswPage)ti.Content;
                    aap.UpdateAuswertung(mAktAuswData, mibelixAus.GetChart(), mibelixAus.Data);

                    mibelixAus.CloseGlobals();
                    mibelixAus.Close();
                    ((Mibelix.Banco.Controls.MibelixButton)spTB.Children[clsAuswertung.gAktAusw]).Content = mAktAuswData.Name;
                }
            }
        }

        /// <summary>
        /// Renames in grid, record and buttons. The record is found by the grid row's previous
        /// title; if no record has it, only the grid cell changes.
        /// </summary>
        private void ChangeAndSaveName(String sName)
        {
            String sOldName = grdGespAusw.GetText(grdGespAusw.Row, 0);
            grdGespAusw.SetText(grdGespAusw.Row, 0, sName);
            int iID = AuswertungExists(sOldName, false, false);
            if (iID > 0)
            {
                using (RecordSet rs = new RecordSet("Select * from Auswertungen where ID = " + iID.ToString(), User.Db))
                {
                    rs.MoveFirst();
                    if (!rs.EOF)
                    {
                        String sData = rs.GetValue("Daten");
                        if (!String.IsNullOrEmpty(sData))
                        {
                            String[] sA = sData.Split((char)0x00);
                            Boolean bAktuell = (sA[0] != sName);
                            sA[0] = sName;
                            rs.SetValue("Daten", String.Join("\x00", sA));
                            rs.SetValue("Titel", sName);
                            rs.Update();

                            bAktuell = bAktuell || grdGespAusw.GetBool(grdGespAusw.Row, 8);
                            if (bAktuell)
                                clsPages.Refresh(BralaLia.mibelixPages.ptAktuell);

                            // evtl. Buttons aktualisieren
                            for (int i = 1; i < spTB.Children.Count - 1; i++)
                            {
                                MibelixButton b = spTB.Children[i] as MibelixButton;
                                if (b.Content.ToString() == sOldName)
                                    b.Content = sName;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Marks the open evaluations as this session's set: Typ 1 is first reset to 0 for all
        /// records, each evaluation is passed to BraneRel, and records with an ID get the splitter
        /// height of tab i, which starts at 1 and advances for each such record. The selected tab
        /// index is stored for the next start.
        /// </summary>
        private void SaveAuswertungenThisSitzung()
        {
            User.Db.Execute("Update Auswertungen set Typ = 0 where Typ = " + 1.ToString());

            int i = 1;          // ab 1, da Index für die Gespeicherten Ausw
            foreach (AuswData aus in clsAuswertung.gListAusw)
            {
                BraneRel mibelixAus = new BraneRel(aus);
                int ID = aus.ID;
                if (ID > 0)
                {
                    TabItem ti = (TabItem)tcAusw.Items[i];
                    MibelixAuswPage pg = (MibelixAuswPage)ti.Content;
                    if (pg != null)
                    {
                        Int32 iSplitterPosLocal = Convert.ToInt32(pg.SplitterPos);
                        if (ID > 0)
                        {
                            User.Db.Execute("update Auswertungen set Splitter = " + iSplitterPosLocal.ToString() + " where ID = " + ID.ToString());
                        }
                    }

                    i++;
                }
            }
            BralaLia.Setting.AuswertungIndex = tcAusw.SelectedIndex;
        }

        /// <summary>
        /// Reopens every record with Typ 1, without messages for empty periods.
        /// </summary>
        private void LoadAuswertungLastSitzung()
        {
            using (RecordSet rs = new RecordSet("select * from Auswertungen where Typ = " + 1.ToString(), User.Db))
            {
                rs.MoveFirst();
                while (!rs.EOF)
                {
                    LoadAuswertung(rs.GetLong("ID"), false);
                    rs.MoveNext();
                }
            }
        }

        #endregion

        #region Event-Handler
        private void MibelixPageBase_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// On first load, with the session flag set, reopens the last session and selects the
        /// stored tab, falling back to 0 when it is out of range; errors there are swallowed. On
        /// every load, a dirty graphic on the overview page reloads the saved grid and the open
        /// evaluations with Grafik set.
        /// </summary>
        private void MibelixPageBase_Loaded(object sender, RoutedEventArgs e)
        {
            lnTB.X2 = ActualWidth;

            grdGesp.Background = btnGespAusw.Background;
            if (!mSitzungLoaded)
            {
                if (BralaLia.Flag.AuswSitzungSave)
                {
                    LoadAuswertungLastSitzung();
                    try
                    {
                        int ii = BralaLia.Setting.AuswertungIndex;
                        if (ii > -1)
                        {
                            if (ii >= tcAusw.Items.Count) ii = 0;
                            tcAusw.SelectedIndex = ii;
                            // The button at the tab index is passed to the click handler, which
                            // reads the index back from its Tag.
                            Button button = spTB.Children[tcAusw.SelectedIndex] as Button;
                            btnGespAusw_Click(button, null);
                        }
                    }
                    catch
                    {

                    }
                }
                mSitzungLoaded = true;
            }
            if (clsPages.pgUebersicht != null)
            {
                if (clsPages.pgUebersicht.uGrafik.IsDirty)
                {
                    ZeigeGespAuswertungen();
                    // Walks the list from the end; when a page reloads, its list entry is replaced
                    // at the same position with the page's data, marked as loaded.
                    for (int i = clsAuswertung.gListAusw.Count; i > 0; i--)
                    {
                        AuswData aus= clsAuswertung.gListAusw[i - 1];
                        if (aus.Grafik > 0)
                        {
                            TabItem ti = (TabItem)tcAusw.Items[i];
                            MibelixAuswPage pg = (MibelixAuswPage)ti.Content;
                            if (pg.ReloadAfterChange())
                            {
                                clsAuswertung.gListAusw.RemoveAt(i - 1);
                                AuswData a = pg.AuswertungData;
                                a.IsLoaded = true;
                                if (clsAuswertung.gAktAusw == i - 1) mAktAuswData.IsLoaded = true;
                                clsAuswertung.gListAusw.Insert(i - 1, pg.AuswertungData);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// On tab 0 the header menu acts on the saved grid; on evaluation tabs the key is handed to
        /// the current page.
        /// </summary>
        private void auswertung_MenuClick(String ItemKey, String MenuKey)
        {
            if (tcAusw.SelectedIndex == 0)
            {
                if (MenuKey == "tabanpassen")
                    grdGespAusw.ZeigeOptions();
                else if (MenuKey == "tabsuche")
                    grdGespAusw.Search();
                else if (MenuKey == "tabexport")
                    grdGespAusw.ExportCSV();
            }
            else
            {
                TabItem ti = (TabItem)tcAusw.Items[clsAuswertung.gAktAusw];
                MibelixAuswPage pg = (MibelixAuswPage)ti.Content;
                pg.TabAnpassen(MenuKey);
            }
        }

        /// <summary>
        /// Adjusts the header menu on evaluation tabs: variants other than Kriterien and Konten
        /// lose one table entry, and an item to move the options panel is appended, labelled after
        /// the current AuswShowOptionsTop flag.
        /// </summary>
        private void auswertung_MenuOpen(String key, ref ContextMenu conMenu)
        {
            if (tcAusw.SelectedIndex > 0)
            {
                if (null != mAktAuswData)
                {
                    if ((mAktAuswData.Variante != Mibelix.Banco.Auswertung.Global.eVariante.Kriterien) &&
                        (mAktAuswData.Variante != Mibelix.Banco.Auswertung.Global.eVariante.Konten))
                    {
                        // Scans from the end and hides only the first of the two table entries it
                        // finds, then stops.
                        for (int i = conMenu.Items.Count -1; i > -1; i--)
                        {
                            MenuItem mnu = conMenu.Items[i] as MenuItem;
                            if (mnu != null)
                            {
                                if (mnu.Header.ToString() == "Tabelle anpassen ...")
                                {
                                    mnu.Visibility = Visibility.Collapsed;
                                    break;
                                }
                                if (mnu.Header.ToString() ==
                                    "Tabelle in CSV.Format exportieren ...")
                                {
                                    mnu.Visibility = Visibility.Collapsed;
                                    break;
                                }
                            }
                        }
                    }
                    conMenu.Items.Add(new Separator());
                    MenuItem mnu5 = new MenuItem();
                    mnu5.Header = (BralaLia.Serializer.CurUser.Option.Flag.AuswShowOptionsTop ?
                        "Optionen links anzeigen" : "Optionen oben anzeigen");
                    mnu5.Click += menuOptionSchalten_Click;
                    conMenu.Items.Add(mnu5);
                }
            }
        }

        /// <summary>
        /// Switches where the current page shows its options.
        /// </summary>
        private void menuOptionSchalten_Click(object sender, RoutedEventArgs e)
        {
            TabItem ti = (TabItem)tcAusw.Items[clsAuswertung.gAktAusw];
            MibelixAuswPage pg = (MibelixAuswPage)ti.Content;
            if (null != pg)
            {
                pg.OptionenUmschalten();
            }
        }

        /// <summary>
        /// Stores the check box as Grafik 1 or 0, then stamps the record's Flags with one more than
        /// User.Db.GetMax returns for that column, e.g. 8 after 7, and refreshes the Aktuell page.
        /// </summary>
        private void grdGespAusw_GridChecked(int row, int col, int ID, bool isChecked)
        {
            string sql = "Update Auswertungen set Grafik = ";
            if (isChecked)
                sql += "1"; 
            else
                sql += "0";
            sql = sql + " where ID = " + ID.ToString();
            User.Db.Execute(sql);
            int iSchalt = User.Db.GetMax("Flags", "Auswertungen") + 1;
            User.Db.Execute("Update Auswertungen set Flags = " + iSchalt.ToString() + " where ID = " + ID.ToString());
            clsPages.Refresh(BralaLia.mibelixPages.ptAktuell);
        }
        #endregion
    }
}
