/*
 * Shows the booked transactions of the active account (or of all accounts) in a grid, with a
 * second dock panel listing a preview of open and planned entries, a bottom toolbar, a search
 * combo and a period combo. The constructor builds the toolbar. Loaded restores the search
 * history, does a first grid refresh and then calls KontoChanged, which pushes the account's
 * stored period into cboZeitraum. cboZeitraum_SelectionChanged either opens the filter or
 * redisplays through zeigeDaten, and zeigeDaten fills both grids and the income, expense and
 * balance labels. The flags mbLoaded, mbSetBereich and mDoZeitraum gate these handlers while
 * values are being set from code. Most actions read the first selected transaction by its ID with
 * sucheUmsatzSel, work on that RecordSet and then refresh either one row or the whole page.
 */
using Mibelix.Banco.Comm;
using Mibelix.Banco.Db;
using Mibelix.Banco.Exe;
using Mibelix.Banco.Exe.Forms;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Procs;
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;

using Mibelix.Banco.DockControls;
using Mibelix.Banco.Option;
using System.Windows;
using Mibelix.Banco.Export;
using Mibelix.Banco.Controls;

namespace Mibelix.Banco.Exe.Pages
{
    /// <summary>
    /// Interaction logic for pageUmsaetze.xaml
    /// </summary>
    public partial class pageUmsaetze : MibelixPageBase
    {
        /// <summary>
        /// True only while KontoChanged writes the stored period into cboZeitraum.
        /// cboZeitraum_SelectionChanged checks it, so a stored custom range (number 99) is shown
        /// without being taken as a user request to open the filter dialog.
        /// </summary>
        private bool mbSetBereich { get; set; } = false;
        #region Globals

        /// <summary>
        /// Period number of the transaction view for the active account. KontoChanged loads it from
        /// UmsZeitraum, period changes and filters update it, and SetZeitraum writes it back to the
        /// account object and the database.
        /// </summary>
        int mZeitraum;
        /// <summary>
        /// Preview span read from the UmsVorZeitraum setting. UmsVorZeigeTitel maps it to an index
        /// of cboUmsVorZeitraum, and Loaded resets any value outside 1..24 to 1.
        /// </summary>
        int mVorZeitraum;
        /// <summary>
        /// zeigeDaten does nothing while this is false, and cboUmsVorZeitraum_SelectionChanged
        /// ignores changes. It is cleared at the start of Loaded and on Unloaded, and set only
        /// after the first grid refresh in Loaded.
        /// </summary>
        bool mbLoaded;
        /// <summary>
        /// Holds the search text after quote removal, set by SucheText; zeigeDaten clears it on
        /// every redisplay.
        /// </summary>
        string mLastSuchText;
        /// <summary>
        /// True when the active account is of the offline type; set in zeigeDaten. It turns the
        /// fetch button into a booking button, makes Loesche recompute the balance and makes delete
        /// refresh the grid.
        /// </summary>
        bool mbOfflineKto;
        /// <summary>
        /// Set only by CheckIfShowUmsVor; zeigeUmsVorschau fills the preview grid only while it is
        /// true.
        /// </summary>
        bool mbShowVorschau;

        #endregion

        #region Init/Shutdown

        /// <summary>
        /// Constructor
        /// </summary>
        public pageUmsaetze()
        {
            // Set first so that the coming Loaded takes the full path: restoring the search
            // history and calling KontoChanged. zeigeDaten and grdUms_RefreshUnread clear it
            // again.
            clsPages.RefreshUmsaetze = true;

            // Must run before the following lines, which all use controls declared in the markup.
            InitializeComponent();

            //init_dockControl
            dock.Init(spDock, spHeader);
            // The four search and filter icons are taken by name from the shared image set.
            imgSuche.Source = Global.Images.IconByName("suchen").Image;
            imgSucheClear.Source = Global.Images.IconByName("close").Image;
            imgFilter.Source = Global.Images.IconByName("filter").Image;
            imgFilterList.Source = Global.Images.IconByName("filterlist").Image;

            // Runs after dock.Init because it looks up the "umsvorschau" dock item, which would
            // otherwise not be found.
            CheckIfShowUmsVor();

            // In archive mode the first button is labelled only as a details view; otherwise it
            // also offers changing and splitting. Both use the key "details", so tbUnten_Click and
            // the enabling code treat them alike.
            if (User.Archiv)
            {
                tbUnten.Add("_Details", "details", "edit", "Details anzeigen");
            }else{
                tbUnten.Add("_Ändern", "details", "edit", "Details anzeigen, Buchung ändern oder splitten");
            }
            
            // Added in both modes. zeigeDaten, Loesche and grdUms_GridClicked enable or disable it
            // by its key "delete".
            tbUnten.Add("_Löschen", "delete", "delete", "Markierte Buchungen löschen");

            // The categories and fetch buttons exist only outside archive mode. zeigeDaten touches
            // the "holen" button only when User.Archiv is false, so it never looks up a button
            // that was not added.
            if (!User.Archiv)
            {
                tbUnten.Add("_Kategorien", "kat", "kategorien", "Kategorien neu anlegen, bearbeiten, löschen (öffnet neues Fenster)");
                tbUnten.Add("A_bruf", "holen", "abruf", "Umsätze online abrufen (öffnet neues Fenster)");
            }

            // The "zusatz" key makes tbUnten_Click build the grid's context menu and attach it to
            // the toolbar.
            tbUnten.Add("_Mehr ...", "zusatz", "zusatz", "Klicken Sie hier für weitere Funktionen...");

            // The grid receives the account list and colours here, before its first fill in
            // Loaded.
            grdUms.Konten = User.Konten;
            grdUms.Farben = BralaLia.Farben;
        }

        #endregion

        #region Events

        /// <summary>
        /// Runs each time the page is shown. It validates the preview span, restores search history
        /// when a refresh is pending, refreshes the grid and only then allows zeigeDaten to work.
        /// </summary>
        private void MibelixPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Cleared so that the preview combo index set by UmsVorZeigeTitel below does not count
            // as a user change, and so that zeigeDaten stays inert until the grid has been
            // refreshed.
            mbLoaded = false;
            // Every load starts on the single active account; zeigeDaten passes account 0 to the
            // grid only while AlleKonten is true.
            User.AlleKonten = false;

            // The setting is stored as a string. For example "36" gives 36, which is above 24, so
            // both the field and the setting become 1.
            mVorZeitraum = MibelixProcs.StringToInt(BralaLia.Setting.UmsVorZeitraum);

            if (mVorZeitraum < 1 | mVorZeitraum > 24)
            {
                mVorZeitraum = 1;
                BralaLia.Setting.UmsVorZeitraum = "1";
            }
            // Sets cboUmsVorZeitraum to the index for the validated span.
            UmsVorZeigeTitel();

            // History is restored only while a refresh is pending, which is set by the constructor
            // and cleared by zeigeDaten. Each entry of clsUms.LastSuche is added unless the combo
            // already holds the same string. For example, LastSuche of Miete, Strom, Miete added
            // to an empty combo yields Miete, Strom.
            if (clsPages.RefreshUmsaetze)
            {
                if (clsUms.LastSuche.Count > 0)
                {
                    for (int i = 0; i < clsUms.LastSuche.Count; i++)
                    {
                        bool bex = false;
                        //doppelte nicht übernehmen!!!
                        for (int j = 0; j < cboSuche.Items.Count; j++)
                        {
                            // Combo items are compared as strings; only strings are added here and
                            // in pAddSuchText.
                            if ((string)cboSuche.Items[j] == clsUms.LastSuche[i])
                            {
                                bex = true;
                                break;
                            }
                        }
                        if (!bex)
                        {
                            cboSuche.Items.Add(clsUms.LastSuche[i]);
                        }
                    }

                }
                
            }
            

            //erste Anzeige Umsätze
            grdUms.RefreshGrid();
            // Set after RefreshGrid, so the zeigeDaten calls caused by KontoChanged actually fill
            // the grid.
            mbLoaded = true;

            // KontoChanged clears the search and sets the period combo from the account's stored
            // values.
            if (clsPages.RefreshUmsaetze) KontoChanged();

            // The saved-filter list icon stays hidden while the grid has no filter template;
            // Filter shows it again once one exists.
            if (!(grdUms.VorlageExists))
            {
                imgFilterList.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Ends any cell edit in progress before saving the grid, so typed text is included. It
        /// always allows the page to close.
        /// </summary>
        public override bool PageClosing()
        {
            grdUms.FinishEditing();
            grdUms.Save();
            return true;
        }

        /// <summary>
        /// Keeps the toolbar background equal to the page background after a layout change.
        /// </summary>
        public override void RefreshLayout()
        {
            tbUnten.Background = Background;
        }
        
        /// <summary>
        /// Re-evaluates the preview visibility before the redisplay, so zeigeUmsVorschau inside
        /// zeigeDaten sees the current mbShowVorschau.
        /// </summary>
        public override void Aktualisiere()
        {
            CheckIfShowUmsVor();
            zeigeDaten();
        }

        /// <summary>
        /// Does nothing without an active account. Otherwise it loads the account's period, dates
        /// and an empty search into the controls.
        /// </summary>
        public override void KontoChanged()
        {
            if (User.AktivKonto != null)
            {
                mZeitraum = User.AktivKonto.UmsZeitraum;
                cboSuche.Text = "";         //setzt Suche zurück wenn Konto gewechselt wird
                // mbSetBereich brackets the three assignments, so a stored custom range (99) does
                // not open the filter dialog. The dates are set before BereichNumber, so the range
                // is already in place when the number is applied.
                mbSetBereich = true;
                cboZeitraum.UmsDatumVon = User.AktivKonto.UmsDatumVon;
                cboZeitraum.UmsDatumBis = User.AktivKonto.UmsDatumBis;
                cboZeitraum.BereichNumber = mZeitraum;
                mbSetBereich = false;
            }
        }

        /// <summary>
        /// Dispatches bottom toolbar clicks by the key given when each button was added in the
        /// constructor; unknown keys are ignored.
        /// </summary>
        private void tbUnten_Click(string key)
        {
            switch (key)
            {
                case "details":
                    zeigeDetails();
                    break;
                case "kat":
                    clsForms.ShowKatWindow();
                    break;
                case "holen":
                    Abruf();
                    break;
                case "delete":
                    // The grid's own Loesche runs first, then the page's Loesche updates the
                    // totals and button states. For offline accounts the grid is refreshed after
                    // that, because Loesche recalculated the balances.
                    grdUms.Loesche();
                    Loesche();
                    if (mbOfflineKto) grdUms.Refresh();
                    break;
                case "zusatz":
                    // ShowContextMenu builds the grid's menu; it is attached to the toolbar only
                    // when a menu was actually created.
                    grdUms.ShowContextMenu();
                    if (grdUms.CtxMenu != null) tbUnten.SetContextMenu(grdUms.CtxMenu);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Reacts to a period change. Custom range 99 chosen by the user goes to the filter dialog;
        /// any other choice redisplays the data and persists the new period.
        /// </summary>
        private void cboZeitraum_SelectionChanged()
        {
            // mDoZeitraum is false while PopupClickEvent applies a saved filter, so the period it
            // sets does not trigger a second load.
            if (!mDoZeitraum) return;

            // The filter dialog is opened only for 99 and only when the change does not come from
            // KontoChanged. Filter then takes the period from the grid's result.
            if ((cboZeitraum.BereichNumber == 99) && !mbSetBereich)
            {
                Filter();
            }
            else
            {
                // Unless the UmsDoFilter flag is set, a period change also clears the search text
                // before the redisplay.
                if (!(BralaLia.Flag.UmsDoFilter)) cboSuche.Text = "";    //wir machen noch einen Filter, der sich aber nicht ändert.
                zeigeDaten();
                // mZeitraum is taken from the combo after zeigeDaten, then SetZeitraum stores it
                // on the account and in its database row.
                mZeitraum = cboZeitraum.BereichNumber;
                SetZeitraum();
            }
        }

        /// <summary>
        /// Runs when the grid reports changed read states. It updates the count of new
        /// transactions, the account list and the navigation page, clears the pending-refresh flag
        /// and redraws the totals.
        /// </summary>
        private void grdUms_RefreshUnread()
        {
            clsAnzeige.ZeigeAnzahlNeueUmsätze();
            User.RefreshKontoListe(false);
            clsPages.Refresh(BralaLia.mibelixPages.pgNavigation);
            clsPages.RefreshUmsaetze = false;
            ZeigeEinAusSaldo();
        }
       
        //Menü im Dock
        private void dock_MenuClick(string ItemKey, string MenuKey)
        {
            //Spaltenbreite anpassen
            if (ItemKey == "ums")
            {
                // The options panel gets the dock item's height minus a fixed 55; for example, an
                // item 455 high gives 400.
                if (MenuKey == "tabanpassen")
                {
                    double h = dock.ItemByKey("ums").ActualHeight - 55;
                    grdUms.ZeigeOptions(h);
                }
                else if (MenuKey == "tabsuche")
                {
                    grdUms.SearchUms();
                }
                else if (MenuKey == "tabexport")
                {
                    Export(false);
                }
                else if (MenuKey == "opt")             //Optionen
                {
                    // The preview visibility and the data are reapplied only when the options
                    // dialog returns true.
                    if (BralaLia.ShowOptions("Umsätze"))
                    {
                        CheckIfShowUmsVor();
                        zeigeDaten();
                    }
                }
            }
            else        //dock Umsatz-Vorschau
            {
                // This branch handles every ItemKey other than "ums", which here is the preview
                // dock item.
                if (MenuKey == "tabanpassen")
                {
                    double h = dock.ItemByKey("umsvorschau").ActualHeight - 55;
                    // Same height calculation as for the main grid, taken from the preview item,
                    // with true as the first argument.
                    grdUmsVor.ZeigeOptions(true, h);
                }
                else if (MenuKey == "tabsuche")
                {
                    grdUmsVor.Search();
                }
                else if (MenuKey == "tabexport")
                {
                    grdUmsVor.ExportCSV(false);
                }
            }
        }

        /// <summary>
        /// Searches the active account with the current combo text.
        /// </summary>
        private void cboSuche_Click()
        {
            SucheText(cboSuche.Text, User.AktivKontoId);
        }

        /// <summary>
        /// Makes zeigeDaten inert until the next Loaded.
        /// </summary>
        private void MibelixPageBase_Unloaded(object sender, RoutedEventArgs e)
        {
            mbLoaded = false;
        }

        /// <summary>
        /// Double-clicking a row behaves like the details button.
        /// </summary>
        private void grdUms_GridDblClicked(int Row, int ID)
        {
            zeigeDetails();
        }

        /// <summary>
        /// Reads the first selected grid entry, whose value is used as the transaction ID, from the
        /// Umsätze table into rs. It returns false when nothing is selected or no row matches. Only
        /// the first selection counts, even with several selected. Callers close rs themselves.
        /// </summary>
        public bool sucheUmsatzSel(RecordSet rs)
        {
            if (grdUms.SelectedRows.Count < 1)
            {
                return false;
            }
            else
            {
                int rowID = grdUms.SelectedRows[0];
                rs.Open("select * from Umsätze where ID = " + rowID.ToString(), User.Db);
                return !rs.EOF;
            }
        }

        /// <summary>
        /// Same lookup for a given ID. It returns whether a row was found, and the caller owns rs
        /// afterwards.
        /// </summary>
        public bool sucheUmsatzById(RecordSet rs, int ID)
        {
            rs.Open("select * from Umsätze where ID = " + ID.ToString(), User.Db);
            return !rs.EOF;
        }

        #endregion

        #region Daten anzeigen

        /// <summary>
        /// Central refresh. It checks the viewing right, fills the grid for the active account or
        /// all accounts over the chosen period, and then updates the dock title, the preview, the
        /// totals and the fetch button.
        /// </summary>
        private void zeigeDaten()
        {
            KontoDaten kto;
            // Becomes false only when there is no active account, which later disables the fetch
            // button.
            bool bEnd = true;

            // Skipped until Loaded has finished its first grid refresh.
            if (mbLoaded)
            {
                kto = User.AktivKonto;
                // Without the viewing right a message is shown and nothing is filled, but the
                // fetch button update and the clearing of the refresh flag below still run.
                if (BralaLia.Rechte.HasRight(BralaLia.mibelixRights.tnUmsaetze, User.AktivKontoId))
                {
                    if (User.Konten.Count > 0)
                    {
                        // The offline flag is derived from the active account's type whenever any
                        // accounts exist.
                        mbOfflineKto = kto.KontoTyp == mibelixKontoTyp.mibelixTypeOffline;
                    }

                    if (kto != null)
                    {
                        // True when the archive function is allowed or demo data is loaded; the
                        // grid's Fill receives the negation.
                        bool bArchiv = BralaLia.IsAllowed(BralaLia.mibelixFunctions.fcArchiv) || User.IsDemoDaten;
                        grdUms.MibelixKonten = User.Konten;

                        int konto = User.AktivKontoId;

                        // Account ID 0 is passed to the grid when all accounts are to be shown.
                        if (User.AlleKonten) konto = 0;
                        // The grid offers the direct-debit objection by the account's bank parameters.
                        Mibelix.Banco.Grids.Global.BPD.Load(kto.BLZ_Bank, kto.HBCIVersion, Global.PathAppData, false, true);
                        // The grid reads the period straight from cboZeitraum, together with the
                        // database connection and the category list.
                        grdUms.Fill(konto, cboZeitraum, User.Db, !bArchiv, User.Kategorien);

                        // The balance appears in the dock title only for a single account; for all
                        // accounts the title is cleared.
                        if (User.AlleKonten)
                        {
                            dock.Items[0].TitleRight = "";
                        }
                        else { dock.Items[0].TitleRight = User.SaldoString; }
                    }
                    else
                    {
                        // With no account the title says so and the delete, details and fetch
                        // buttons are disabled.
                        dock.Items[0].Title = "Es sind keine Konten vorhanden";
                        tbUnten.EnableButton("delete", false);
                        tbUnten.EnableButton("details", false);
                        tbUnten.EnableButton("holen", false);
                        bEnd = false;
                    }
                    
                    // Runs in both branches: the preview is refilled, the stored search text is
                    // cleared and the totals are redrawn from the new grid contents.
                    zeigeUmsVorschau();
                    mLastSuchText = "";
                    ZeigeEinAusSaldo(kto);
                }
                else
                {
                    MessageBox.Show("Sie haben nicht das Recht, für dieses Konto Umsätze zu sehen. Bitte wählen Sie ein anderes Konto.", "Umsätze");
                }

                // The "holen" button exists only outside archive mode. It turns into a booking
                // button for offline accounts and stays the fetch button otherwise.
                if (!User.Archiv)
                {
                    if (mbOfflineKto)
                    {
                        tbUnten.Button("holen").Icon = "neu_auftrag";
                        tbUnten.Button("holen").Text = "_Buchen       ";
                        tbUnten.Button("holen").ToolTip = "Eine Buchung auf dem Offline-Konto durchführen";
                    }
                    else
                    {
                        tbUnten.Button("holen").Icon = "abruf";
                        tbUnten.Button("holen").Text = "A_bruf       ";
                        tbUnten.Button("holen").ToolTip = "Umsätze online abrufen (öffnet neues Fenster)";
                        // Enabled only in the online branch; the offline branch leaves IsEnabled
                        // unchanged. Inside this block the archive term is always true, so with no
                        // accounts (bEnd false) the button becomes disabled.
                        tbUnten.Button("holen").IsEnabled = (!User.Archiv) & bEnd;
                    }
                }

                // Cleared so that a later Loaded skips the history restore and KontoChanged.
                clsPages.RefreshUmsaetze = false;
            }
        }

        #endregion

        #region dock

        /// <summary>
        /// The preview is shown only when the UmsShowOffen flag is set and online banking is
        /// allowed. A hidden preview is activated at half the height of the transaction item; for
        /// example, 600 gives 300. Otherwise the preview is hidden. Nothing happens when the dock
        /// has no "umsvorschau" item.
        /// </summary>
        private void CheckIfShowUmsVor()
        {
            MibelixDockItem item;
            mbShowVorschau = false;

            item = dock.ItemByKey("umsvorschau");
            if (item != null)
            {
                if (BralaLia.Flag.UmsShowOffen && BralaLia.IsAllowed(BralaLia.mibelixFunctions.fcOnlineBanking))
                {
                    mbShowVorschau = true;
                    if (item.State == DockState.dtsHide)            //wenn passiv, dann aktivieren und auf 50% Höhe setzen
                    {
                        MibelixDockItem umsItem = dock.ItemByKey("ums");
                        if (umsItem != null)
                        {
                            item.ElementHeight = umsItem.ElementHeight / 2;
                        }

                        item.State = DockState.dtsActive;
                    }
                }
                else
                {
                    // The state is set only when it differs, which avoids a needless state change.
                    if (!(item.State == DockState.dtsHide))
                    {
                        item.State = DockState.dtsHide;
                    }
                }
            }

        }

        #endregion

        #region Umsatz Vorschau

        /// <summary>
        /// Fills the preview grid for the active account or for all accounts, then syncs the span
        /// combo. It does nothing while the preview is off.
        /// </summary>
        private void zeigeUmsVorschau()
        {
            if (mbShowVorschau)
            {
                clsUmsVorschau.GridFillUmsVor(grdUmsVor,false,User.AlleKonten);
                UmsVorZeigeTitel();
            }
        }
                
        /// <summary>
        /// The context menu for the preview is built by pageUmsatzvorschau; the result tells
        /// whether the menu should be attached.
        /// </summary>
        private bool zeigePopupVor(MibelixContextMenu menu)
        {
            return pageUmsatzvorschau.zeigePopup(grdUmsVor, menu, true);
        }
        
        /// <summary>
        /// Dispatches keys from the transaction grid's context menu. ID holds the IDs passed by the
        /// grid; only the rule assistant cases read it.
        /// </summary>
        public void PopupClick(string Key, List<int> ID)
        {
            switch (Key)
            {
                case "clipboard":
                    Export(true);
                    break;
                case "Details":
                    zeigeDetails();
                    break;
                case "dateizu":
                    DateiZuordnen();
                    break;
                case "Drucken":
                    Drucken();
                    break;
                case "Empf":
                    EmpfUebernehmen();
                    break;
                case "export":
                    Export(false);
                    break;
                case "farben":
                    clsForms.ShowFarbenWindow();
                    break;
                case "Holen":
                    frmBestandHolen.HoleUmsätze(false);
                    break;
                case "hklsw":
                // Both keys lead to the same objection flow in pLastschriftWiderspruch.
                case "hkdsw":
                    pLastschriftWiderspruch();
                    break;
                case "Kategorien":
                    clsForms.ShowKatWindow();
                    break;
                case "kostenstelle":
                    clsForms.ShowKostenWindow();
                    // After the cost centre window closes, the grid reloads its cost centre list
                    // so the changes show.
                    grdUms.FillKostenstellen();
                    break;
                case "Löschen":
                    Loesche();
                    break;
                case "regel_ass_notiz":
                    // With an empty list nothing happens; only the first ID is passed, and the
                    // notes are reloaded only when the rule dialog asks for a refresh.
                    if (ID.Count > 0)
                    {
                        if (RegelAssNotiz(ID[0]))
                        {
                            grdUms.RefreshNotizen();
                        }
                    }
                    break;
                case "legitim":
                    // Creates a payment from the selected transaction with neither planning nor
                    // edit, turnus 0 and the fourth flag set.
                    ZahlungErstellen(false, false, 0, true);
                    break;
                case "plan_edit":
                    ZahlungErstellen(true, true);
                    break;
                case "saldo":
                    ChangeSaldo();
                    break;
                case "sammelsplit":
                    SammelSplit();
                    break;
                case "split":
                    SplitEdit();
                    break;
                case "splitVorlage":
                    SplitVorlage();
                    break;
                case "showumb":
                    ShowUmbuchung();
                    break;
                case "delumb":
                    // After deleting a transfer, the accounts are reloaded and the main window's
                    // account list is refreshed.
                    User.FillKonten();
                    Global.MainWin.RefreshKonten(true);
                    break;
                case "zahlung":
                    ZahlungErstellen(false, true);
                    break;
                case "sammelzahlung":
                    clsSammel.Ums2Sammel(ID);
                    break;
                case "regel_ass":
                    if(ID.Count > 0)
                    {
                        if(RegelAss(ID[0]))
                        {
                            grdUms.RefreshKategorien();
                        }
                    }
                    break;
                default:
                    // Prefixed keys carry a number. "umb:17" transfers to account 17. A key
                    // starting with "plan" skips five characters, so "plan:12" gives turnus 12.
                    // "plan_edit" never gets here because it has its own case.
                    if (Key.StartsWith("umb:"))
                    {
                        Umbuchung(MibelixProcs.StringToInt(Key.Substring(4)));
                        grdUms.RefreshRow();
                    }
                    else if (Key.StartsWith("plan")) ZahlungErstellen(true, false, MibelixProcs.StringToInt(Key.Substring(5)));
                    else if (Key.StartsWith("schnellsuche")) 
                    {
                        // "schnellsuche" has 12 characters, so Substring(13) also drops one
                        // separator; "schnellsuche:Miete" searches for Miete.
                        cboSuche.Text = Key.Substring(13);          //hier wäre auch direkt der Tag verwendebar
                        SucheText(cboSuche.Text, User.AktivKontoId);
                    }
                        break;
            }
        }

        /// <summary>
        /// Opens the rule editor in mode 5 for one transaction and passes the grid's automatic rule
        /// setting. The return value tells whether the caller should reload the notes.
        /// </summary>
        private bool RegelAssNotiz(int ID)
        {
            frmRegelEdit frm = new frmRegelEdit(5, ID);
            frm.AutoRegel = grdUms.AutoRegel;
            frm.ShowDialog();
            return frm.RefreshUmsaetze;
        }

        /// <summary>
        /// Dispatches keys from the preview grid's context menu; unknown keys without a known
        /// prefix are ignored.
        /// </summary>
        public void UmsVorPopupClick(string Key)
        {
            switch (Key)
            {
                case "clipboard":
                    Export(true);
                    break;
                case "Details":
                    zeigeDetails();
                    break;
                case "vorDel":
                    UmsVorLoesche();
                    break;
                case "vorDetails":
                    UmsVorZeigeDetails();
                    break;
                case "vorEdit":
                    UmsVorEdit();
                    break;
                case "vorExport":
                    UmsVorExport();
                    break;
                case "vorDruck":
                    UmsVorDrucken();
                    break;
                case "vorUms":
                    UmsZuordnen();
                    break;
                case "vorNext":
                    UmsVorNext();
                    break;
                case "vorZahlung":
                    UmsVorZahlung();
                    break;
                default:
                    // "vor:6" sets a span of 6. Only values from 0 to 12 are stored and redrawn;
                    // other values still stay in mVorZeitraum. A key starting with "delListe"
                    // carries the entry ID after its eight characters.
                    if (Key.StartsWith("vor:"))
                    {
                        mVorZeitraum = MibelixProcs.StringToInt(Key.Substring(4));
                        if (mVorZeitraum >= 0 && mVorZeitraum <= 12)
                        {
                            BralaLia.Setting.UmsVorZeitraum = mVorZeitraum.ToString();
                            clsUmsVorschau.GridFillUmsVor(grdUmsVor,false,User.AlleKonten);
                            UmsVorZeigeTitel();
                        }
                    }
                    else if (Key.StartsWith("delListe")) LoescheListe(MibelixProcs.StringToInt(Key.Substring(8)));
                    break;
            }
        }
        #endregion

        #region Details

        /// <summary>
        /// Works only with exactly one selected row. The row is marked read, and the details dialog
        /// receives MoveDetails for stepping. A true result triggers a full redisplay; otherwise
        /// only the current row is refreshed.
        /// </summary>
        private void zeigeDetails()
        {
            if (grdUms.SelectedRows.Count == 1)
            {
                int rowID = grdUms.SelectedRows[0];

                grdUms.SetRead(true);
                if (clsForms.ShowUmsDetails(MoveDetails, rowID, grdUms.Row, grdUms.Rows))
                {
                    zeigeDaten();
                }
                else
                {
                    grdUms.RefreshRow();
                }
            }
        }

        /// <summary>
        /// Step callback for the details dialog. It refreshes the row being left, moves one row up
        /// or down but not past either end, marks the new row read and returns its row data. For
        /// example, with 10 rows and Row 9, stepping down keeps position 9.
        /// </summary>
        private int MoveDetails(bool up, out int pos)
        {
            grdUms.RefreshRow();

            if (up)
            {
                if (grdUms.Row > 0) grdUms.Row -= 1;
            }
            else
            {
                if (grdUms.Row < (grdUms.Rows - 1)) grdUms.Row += 1;
            }
            pos = grdUms.Row;
            grdUms.SetRead(true);
            return grdUms.GetRowData(pos);
        }

        /// <summary>
        /// The preview's details view is delegated to pageUmsatzvorschau with the preview grid.
        /// </summary>
        private void UmsVorZeigeDetails()
        {
            pageUmsatzvorschau.zeigeDetails(grdUmsVor);
        }

        #endregion

        #region Umsatz-Vorschau Funktionen

        /// <summary>
        /// Maps the span to the combo index: 1 to 6 give indices 0 to 5, 18 gives 7, 24 gives 8,
        /// and every other value from 7 upward gives 6. For example, 3 gives index 2 and 12 gives
        /// index 6.
        /// </summary>
        private void UmsVorZeigeTitel()
        {
            switch (mVorZeitraum)
            {
                case 18:
                    cboUmsVorZeitraum.SelectedIndex = 7;
                    break;
                case 24:
                    cboUmsVorZeitraum.SelectedIndex = 8;
                    break;
                default:
                    if (mVorZeitraum < 7)
                    {
                        cboUmsVorZeitraum.SelectedIndex = mVorZeitraum - 1;
                    }
                    else
                    {
                        cboUmsVorZeitraum.SelectedIndex = 6;
                    }
                    break;
            }
        }

        /// <summary>
        /// Bestand rows with Typ 32 or higher open the planning editor, all others the payment
        /// editor; nothing happens when no row is found.
        /// </summary>
        private void EditBestand(int ID)
        {
            RecordSet rs = new RecordSet();

            if (clsDb.sucheBestand(ID, rs))
            {
                if (rs.GetLong("Typ") >= 32) clsPages.PlanungEdit(User.AktivKontoId, ID);
                else clsPages.ZahlungEdit(User.AktivKontoId, ID);
            }
        }

        /// <summary>
        /// Shows the details of an open transaction by its ID.
        /// </summary>
        private void ZeigeDetailsUmsOffen(int ID)
        {
            clsForms.ShowUmsOffenDetails(ID);
        }

        #endregion

        #region Drucken

        /// <summary>
        /// Prints transactions. The print options dialog receives the period number, whether
        /// several rows are selected and the grid. A cancelled dialog ends here. The header follows
        /// the chosen range, and the balance printout bypasses every list format.
        /// </summary>
        public override void Drucken()           //druckt Umsätze
        {
            bool mult;
            DruckOptionen opt;
            string[] sSpalten = new string[] { "Umsätze" };
            string[] sHeader;

            if (grdUms.SelectedRows.Count > 1) mult = true;
            else mult = false;

            opt = clsDruck.WähleDruckBereich(cboZeitraum.BereichNumber, mult, grdUms);
            if(!opt.Result)
            {
                return;
            }
            
            // A new period takes its header from the dialog's range, a selection uses a fixed
            // caption, and anything else uses the period currently in cboZeitraum.
            if (opt.Bereich == DruckBereich.ZeitraumNeu)
            {
                sHeader = clsDruck.GetHeaderUms(opt.Zeitraum.Bereich, opt.Zeitraum.DatumVon, opt.Zeitraum.DatumBis);
            }
            else if (opt.Bereich == DruckBereich.Markierung)
            {
                sHeader = clsDruck.GetHeaderUms("Markierte Umsätze");
            }
            else
            {
                sHeader = clsDruck.GetHeaderUms(cboZeitraum.Bereich, cboZeitraum.DatumVon, cboZeitraum.DatumBis);
            }
            string[] sFooter = clsDruck.GetFooter();
            string[] sInfoFooter = new string[0];

            //kontostand drucken?
            if (opt.Bereich == DruckBereich.Kontostand)
            {
                clsDruck.DruckKontoStand(User.AktivKontoId, opt.Von);
            }
            else
            {
                switch (opt.Darstellung)
                {
                    case DruckDarstellung.Liste:
                        // A single-line list is printed by the grid alone. A multi-line list first
                        // prints through the grid only for a new period or a selection, and then
                        // always goes through PrintUmsList.
                        if (opt.Einzeilig)
                        {
                            grdUms.Druck(opt, sHeader, sSpalten, sFooter, sInfoFooter);                            
                        }
                        else
                        {
                            if(opt.Bereich == DruckBereich.ZeitraumNeu || opt.Bereich == DruckBereich.Markierung)
                            {
                                grdUms.Druck(opt, sHeader, sSpalten, sFooter, sInfoFooter);
                            }

                            clsDruck.PrintUmsList(grdUms, opt);
                        }
                        break;
                    case DruckDarstellung.Details:
                        // For a new period the grid is printed in multi-line form before the
                        // detail printout.
                        if(opt.Bereich == DruckBereich.ZeitraumNeu)
                        {
                            opt.Einzeilig = false;
                            grdUms.Druck(opt, sHeader, sSpalten, sFooter, sInfoFooter);
                        }

                        clsDruck.PrintUmsDetails(grdUms, opt);
                        break;
                    case DruckDarstellung.KontoAuszug:
                        // The statement layout always forces multi-line, prints the grid and then
                        // the statement.
                        opt.Einzeilig = false;
                        grdUms.Druck(opt, sHeader, sSpalten, sFooter, sInfoFooter);

                        clsDruck.PrintUmsKontoAuszug(grdUms, opt);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Prints the preview grid with the generic header and footer, unless the options dialog is
        /// cancelled.
        /// </summary>
        private void UmsVorDrucken()
        {
            DruckOptionen opt;
            string[] sSpalten = new string[] { "Umsatzvorschau" };
            
            opt = clsDruck.WähleDruckBereich(DruckModus.Vorschau,grdUmsVor, null);
            if (opt.Result)
            {
                string[] sHeader = clsDruck.GetHeader();
                string[] sFooter = clsDruck.GetFooter();
                string[] sInfoFooter = new string[0];
                grdUmsVor.Druck(opt, sHeader, sSpalten, sFooter, sInfoFooter);
            }
        }

        #endregion

        #region Anzeige Sonstige

        /// <summary>
        /// Uses the active account; without one the labels keep their old values.
        /// </summary>
        private void ZeigeEinAusSaldo()
        {
            var kto = User.AktivKonto;
            if (kto != null)
            {
                ZeigeEinAusSaldo(kto);
            }
        }

        /// <summary>
        /// Shows the balance only with the right to see account balances: depots take the account's
        /// own balance, other accounts the grid's end balance. When income and expenses are both
        /// zero, the labels show zero amounts and an empty balance.
        /// </summary>
        private void ZeigeEinAusSaldo(KontoDaten kto)
        {
            if (grdUms.Einnahmen > 0.0 || grdUms.Ausgaben > 0.0)
            {
                string sSaldo = "";

                if (BralaLia.Rechte.HasRight(BralaLia.mibelixRights.tnKontoStaende, kto.KontoID))
                {
                    if (kto.KontoTyp == mibelixKontoTyp.mibelixTypeDepot) sSaldo = MibelixProcs.FormatBetragOut(kto.Saldo);
                    else
                    {
                        sSaldo = MibelixProcs.FormatBetragOut(grdUms.EndSaldo);
                    }
                }

                ZeigeEinAusSaldo(grdUms.Einnahmen, grdUms.Ausgaben, sSaldo);
            }
            else
            {
                ZeigeEinAusSaldo(0.0, 0.0, "");
                this.lblEndSaldo.Text = "";
            }
        }

        /// <summary>
        /// Formats both amounts for display; the balance string is shown as given, so an empty
        /// string clears it.
        /// </summary>
        private void ZeigeEinAusSaldo(double Ein, double Aus, string Saldo)
        {
            lblEinnahmen.Text = MibelixProcs.FormatBetragOut(Ein);
            lblAusgaben.Text = MibelixProcs.FormatBetragOut(Aus);
            lblEndSaldo.Text = Saldo;
        }

        #endregion
        
        #region Aktionen

        /// <summary>
        /// Runs after a delete. For offline accounts the balances are recomputed and the account
        /// data and titles are reloaded. Delete and details are enabled only while rows remain and
        /// at least one is selected; for example, an emptied grid disables both.
        /// </summary>
        private void Loesche()
        {

            if (mbOfflineKto)
            {
                MibelixProcs.UmsBerechneSaldoAb(User.AktivKontoId, User.Db, "");
                User.FillKonten();
                dock.Items[0].TitleRight = User.SaldoString;
                User.RefreshKontoListeSaldo();
            }
            ZeigeEinAusSaldo();

            bool disable = false;

            if (grdUms.Rows > 0)
            {
                if (grdUms.SelectedRows.Count > 0)
                {
                    disable = true;
                }
            }
            tbUnten.Button("delete").IsEnabled = disable;
            tbUnten.Button("details").IsEnabled = disable;
           
            clsPages.Refresh(BralaLia.mibelixPages.pgNavigation);
        }

        /// <summary>
        /// Deletes the selected preview entries after one confirmation. The question names the
        /// count, for example "die 3 markierten Einträge", and adds a single warning once a manual
        /// order (Status 8) is found. Each entry is deleted according to its type, and Bestand
        /// deletions that return true are counted for the closing message.
        /// </summary>
        private void UmsVorLoesche()
        {
            String s;
            int cntBestand = 0;

            if (grdUmsVor.SelectedRows.Count > 0)
            {
                s = "Möchten Sie ";

                if (grdUmsVor.SelectedRows.Count == 1) s += "den markierten Eintrag";
                else s += "die " + grdUmsVor.SelectedRows.Count.ToString() + " markierten Einträge";
                s += " der Umsatz-Vorschau löschen?";

                for (int i = 0; i < grdUmsVor.SelectedRows.Count; i++)
                {
                    int rowID = grdUmsVor.SelectedRows[i];
                    UmsVorData data = grdUmsVor.GetRowDataAsObject(rowID) as UmsVorData;
                    if (data.Typ == UmsVorData.etyp.Bestand)
                    {
                        RecordSet rs = new RecordSet();

                        if (clsDb.sucheBestand(rowID, rs))
                        {
                            if (rs.GetLong("Status") == 8)
                            {
                                s += "\r\nAchtung: Manuelle Aufträge werden komplett gelöscht!";
                                break;
                            }
                        }
                        rs.Close();
                        rs = null;
                    }
                }

                if (BralaLia.MsgBox(s, "Löschen", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    for (int j = 0; j < grdUmsVor.SelectedRows.Count; j++)
                    {
                        int rowID = grdUmsVor.SelectedRows[j];
                        UmsVorData data = grdUmsVor.GetRowDataAsObject(rowID) as UmsVorData;

                        switch (data.Typ)
                        {
                            case UmsVorData.etyp.Bestand:
                                // LoescheBestand returns true only through the online branch, so
                                // cntBestand counts only the entries the closing message calls
                                // deletion orders.
                                if (LoescheBestand(data.ID)) cntBestand++;
                                break;
                            case UmsVorData.etyp.Auftrag:
                                LoescheAuftrag(data.ID);
                                break;
                            case UmsVorData.etyp.Sent:
                            case UmsVorData.etyp.MT942:
                                LoescheOffenUms(data.ID);       //OffenerUmsatz
                                break;
                            default:
                                break;
                        }
                    }
                    // The preview is refilled once after all deletions, whether or not the user
                    // confirmed any.
                    zeigeUmsVorschau();

                    if (cntBestand == 1) BralaLia.MsgBox("Es wurde ein Auftrag zum Löschen in der Auftragsliste erzeugt.");
                    else if (cntBestand > 1) BralaLia.MsgBox("Es wurden " + Convert.ToString(cntBestand) + " Aufträge zum Löschen in der Auftragsliste erzeugt.");
                }
            }
        }

        /// <summary>
        /// Bestand rows with Status 8 or a Typ of 13 or more are deleted directly, and the method
        /// returns false. Any other row goes to clsGVs.LoescheOnlineBestand, whose result is
        /// returned. When no row is found, the result is false.
        /// </summary>
        private bool LoescheBestand(int ID)        //Bestand
        {
            bool bRes = false;
            RecordSet bestand = new RecordSet();
            
            if (clsDb.sucheBestand(ID, bestand))
            {
                if (bestand.GetLong("Status") == 8 || bestand.GetLong("Typ") >= 13)
                {
                    bestand.Delete();
                }
                else
                {
                    bRes = clsGVs.LoescheOnlineBestand(bestand);
                }

                bestand.Close();
                bestand = null;
            }

            return bRes;
        }

        /// <summary>
        /// Deletes the order row by ID straight in the database; the preview is refreshed by the
        /// caller.
        /// </summary>
        private void LoescheAuftrag(int ID)        //Auftrag
        {
            User.Db.Execute("DELETE FROM Aufträge WHERE ID = " + ID.ToString());
        }

        /// <summary>
        /// Deletes the open transaction row by ID straight in the database.
        /// </summary>
        private void LoescheOffenUms(int ID)        //OffenerUmsatz
        {
            User.Db.Execute("DELETE FROM OffeneUmsätze WHERE ID = " + ID.ToString());
        }

        /// <summary>
        /// Opens the grid's filter, which may change the search text. Only when the filter returns
        /// true are the text, totals and period combo updated without events. For custom range 99
        /// the range text is copied too. The period is then stored, and the saved-filter icon
        /// follows whether a template now exists.
        /// </summary>
        private void Filter()
        {
            string text;

            text = cboSuche.Text;
            if (grdUms.Filter(ref text))           //suchtext wird ggf geändert
            {
                cboSuche.Text = text;
                ZeigeEinAusSaldo();
                cboZeitraum.BereichNumberNoEvents = grdUms.BereichNummer;
                mZeitraum = grdUms.BereichNummer;

                if (grdUms.BereichNummer == 99)
                {
                    cboZeitraum.BereichNoEvents = grdUms.BereichAsString;
                }

                SetZeitraum();

                if (grdUms.VorlageExists)
                {
                    imgFilterList.Visibility = Visibility.Visible;
                }
                else
                {
                    imgFilterList.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Needs the viewing right for the given account (third argument true). Single quotes are
        /// removed, so "O'Neil" becomes "ONeil". The grid search and the dock item 1 title are set,
        /// and the totals are shown first without a balance. After the history update, the
        /// parameterless overload redraws them with the balance where allowed.
        /// </summary>
        private void SucheText(string SuchText, int KontoID)
        {
            if (BralaLia.Rechte.HasRight(BralaLia.mibelixRights.tnUmsaetze, KontoID, true))
            {
                if(SuchText.Contains("'"))
                {
                    SuchText = SuchText.Replace("'", "");
                }
                grdUms.Suche = SuchText;
                dock.Items[1].Title = grdUms.SuchHeader;
                ZeigeEinAusSaldo(grdUms.Einnahmen, grdUms.Ausgaben, "");
                pAddSuchText();
                ZeigeEinAusSaldo();
                mLastSuchText = SuchText;
            }
        }

        /// <summary>
        /// Redraws only the current grid row.
        /// </summary>
        public void AktualisiereMarkierung()
        {
            grdUms.RefreshRow();
        }

        /// <summary>
        /// Copies payees from the selected transactions into the payee list after a confirmation.
        /// The payee table is opened before the question and closed whatever the answer. Each found
        /// transaction adds ScanForEmpf's count, and the count is compared with the selection: for
        /// example, 5 selected and 3 taken gives "nur 3".
        /// </summary>
        private void EmpfUebernehmen()
        {
            String s;
            int cnt = 0;
            RecordSet mibelix;
            RecordSet bestand;

            if (grdUms.SelectedRows.Count > 0)
            {
                if (grdUms.SelectedRows.Count == 1) s = "den einen";
                else s = "die " + grdUms.SelectedRows.Count.ToString();

                mibelix = new RecordSet("SELECT * FROM Empfänger", User.Db);

                if (BralaLia.MsgBox("Möchten Sie " + s + " markierten Empfänger in die Empfängerliste übernehmen?", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    bestand = new RecordSet();
                    for (int i = 0; i < grdUms.SelectedRows.Count; i++)
                    {
                        if (sucheUmsatzById(bestand, (int)grdUms.SelectedRows[i]))
                        {
                            cnt += clsDb.ScanForEmpf(bestand, mibelix,false,false);
                            bestand.Close();
                        }
                    }

                    if (cnt == grdUms.SelectedRows.Count) BralaLia.MsgBox("Es wurden alle markierten Empfänger übernommen");
                    else
                    {
                        if (cnt == 0) s = "keine";
                        else s = "nur " + Convert.ToString(cnt);

                        BralaLia.MsgBox("Es wurden " + s + " Empfänger übernommen.\r\nDie nicht übernommenen Empfänger haben entweder keine Kontonummer/BLZ oder waren in der Empfängerliste bereits vorhanden.");
                    }
                }
                mibelix.Close();
            }
        }

        /// <summary>
        /// With accounts present: an offline account opens the offline order page, a building
        /// savings account opens its own fetch dialog, and any other account starts the normal
        /// transaction fetch.
        /// </summary>
        private void Abruf()
        {
            if (User.Konten.Count > 0)
            {
                if (mbOfflineKto)
                {
                    clsPages.NavigateToPage(BralaLia.mibelixPages.pgOfflineAuftrag);
                }
                else
                {
                    if (User.AktivKonto.KontoTyp == mibelixKontoTyp.mibelixTypeBausparen)
                    {
                        frmBausparAbruf frm = new frmBausparAbruf();
                        frm.ShowDialog();
                    }
                    else
                    {
                        frmBestandHolen.HoleUmsätze(false);
                    }
                }
            }
            else BralaLia.MsgBox("Es sind keine Konten vorhanden");
        }

        /// <summary>
        /// Needs a selection. The first selected transaction becomes a payment or plan. A true
        /// result redisplays everything; otherwise, when not editing, only the preview is refilled.
        /// The navigation page is refreshed in both cases.
        /// </summary>
        private void ZahlungErstellen(bool bPlanung, bool bEdit, int Turnus = 0, bool bLegitim = false)
        {
            if (grdUms.SelectedRows.Count < 1)
            {
                return;
            }

            RecordSet rs = new RecordSet();

            if (sucheUmsatzSel(rs))
            {
                if (clsUms.UmsZahlungErstellen(rs, bPlanung, bEdit, Turnus, bLegitim))
                {
                    zeigeDaten();
                }
                else if(!bEdit)
                {
                    zeigeUmsVorschau();
                }
                rs.Close();

                clsPages.Refresh(BralaLia.mibelixPages.pgNavigation);
            }
        }

        /// <summary>
        /// Transfers the first selected transaction to the given account, or reports that the
        /// transaction was not found.
        /// </summary>
        private void Umbuchung(int KontoID)
        {
            RecordSet rs = new RecordSet();

            if (sucheUmsatzSel(rs))
            {
                clsUms.DoUmbuchung(KontoID, rs);
                rs.Close();
            }
            else BralaLia.MsgBox("Umbuchung: Umsatz nicht gefunden");
        }

        /// <summary>
        /// Export is refused in the work and expired licence states and for more than 253 selected
        /// rows. Otherwise it needs the right to see account balances; without it nothing happens.
        /// </summary>
        private void Export(bool bClipboard)
        {
            string s = "";
            bool bRecht;

            if (Global.Comm.User.State == mibelixCommState.mibelixWorkState || Global.Comm.User.State == mibelixCommState.mibelixExpiredState)
            {
                BralaLia.MsgBox("Um Daten zu exportieren müssen Sie Ihre BanCo-Version zuerst freischalten!");
            }
            else
            {
                if (grdUms.SelectedRows.Count > 253)
                {
                    MessageBox.Show("Sie können maximal 253 Umsätze gleichzeitig auf diese Weise exportieren. Diese Beschränkung kommt von der Datenbank und kann nicht umgangen werden.\r\nSie haben " + grdUms.SelectedRows.Count.ToString() + " Umsätze markiert.\r\n\r\nSie können beliebig viele Umsätze über den Menüpunkt 'Datei > Export' exportieren.",
                                    "Export",
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Asterisk);
                }
                else
                {

                    bRecht = BralaLia.Rechte.HasRight(BralaLia.mibelixRights.tnKontoStaende, User.AktivKontoId);

                    if (bRecht)
                    {
                        if (grdUms.SelectedRows.Count > 0)
                        {
                            for (int i = 0; i < grdUms.SelectedRows.Count; i++)
                            {
                                // Selected IDs are joined with a trailing colon each; for example,
                                // 12, 15 and 20 give "12:15:20:". No selection gives an empty
                                // list.
                                s += grdUms.SelectedRows[i].ToString() + ":";
                            }
                        }
                        eExportParams mode = eExportParams.exUmsSelect;
                        if (bClipboard) mode = eExportParams.exUmsClipboard;

                        MibelixExport frm = new MibelixExport(mode, User.Db, s, User.AktivKontoId);

                        // Only the file export shows the dialog; for the clipboard the export
                        // object is only constructed.
                        if (!bClipboard)
                        {
                            // KategorieSplitten is set only when the communication user's e-mail
                            // equals one fixed value.
                            if(Global.Comm.User.EMail == "kategorie-split@mail.example")
                            {
                                frm.KategorieSplitten = true;
                            }
                            else
                            {
                                frm.KategorieSplitten = false;
                            }
                            frm.ShowDialog();
                        }                        
                    }                   
                }
            }
        }


        /// <summary>
        /// Objects to the selected direct debit. The transaction's account must exist in the
        /// account list. If the HKDSB transaction is allowed, the objection goes through the
        /// Bestand list of the account's bank. Otherwise, after a confirmation, an HKDSW order is
        /// added and, when new orders are found, the order window is opened. Each step is logged,
        /// and any exception is shown in full in a message box.
        /// </summary>
        private void pLastschriftWiderspruch()
        {
            try
            {
                Log.Add("Lastschrift-Widerspruch");

                RecordSet rs = new RecordSet();

                Log.Add("Lastschrift-Widerspruch: Suche Umsatz");
                if (sucheUmsatzSel(rs))
                {
                    int kontoId = rs.GetLong("KontoID");
                    Log.Add("Lastschrift-Widerspruch: KontoID = " + kontoId.ToString());
                    KontoDaten kt = User.Konten.ItemByID(kontoId);
                    if (kt == null)
                    {
                        MessageBox.Show("Konto nicht gefunden", "Lastschrift widersprechen");
                        return;
                    }

                    if (clsGVs.HbGVErlaubt("HKDSB",false))
                    {
                        Log.Add("Lastschrift-Widerspruch: Bestand");
                        clsHbciAdmin.LastschriftWiderspruchBestand(kt.BankID, kt.KontoID);
                    }
                    else
                    {
                        if (BralaLia.MsgBox("Möchten Sie dieser Lastschrift online widersprechen, falls dies von Ihrem Institut unterstützt wird?",
                                                "Lastschrift widersprechen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                        {
                            clsGVs.AddGV_HKDSW(rs);
                            Log.Add("Lastschrift-Widerspruch: Check neue Aufträge");
                            if (clsGVs.CheckNeueAuftraege(false,false))
                            {
                                Log.Add("Lastschrift-Widerspruch: Auftrag Neu");
                                clsGVs.HbAuftragNeu();
                            }
                            
                            rs.Close();
                        }
                    }
                }
                else
                {
                    BralaLia.MsgBox("Umsatz nicht gefunden", "Lastschrift-Widerspruch");
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString(), "Lastschrift Widerspruch");
            }
        }

        #endregion

        #region Umsatz-Vorschau-Funktionen

        /// <summary>
        /// Assigns only the first selected preview entry to the first selected transaction, after a
        /// confirmation. Orders cannot be assigned, and the page is redisplayed afterwards in every
        /// case.
        /// </summary>
        private void UmsZuordnen()           //Bestand
        {

            if (grdUmsVor.SelectedRows.Count > 0)
            {
                string s;

                s = "Möchten Sie den markierten Eintrag in der Umsatz-Vorschau dem markierten Umsatz zuordnen?";
                if (BralaLia.MsgBox(s, "Zuordnen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    //erster Eintrag (nur der erste wird zugeordnet)
                    int rowID = grdUmsVor.SelectedRows[0];
                    UmsVorData data = grdUmsVor.GetRowDataAsObject(rowID) as UmsVorData;
                    switch (data.Typ)
                    {
                        case UmsVorData.etyp.Bestand:
                            UmsZuordBestand(data.ID);
                            break;
                        case UmsVorData.etyp.Auftrag:
                            BralaLia.MsgBox("Umsätze können offenen Aufträgen nicht zugeordnet werden.");
                            break;
                        case UmsVorData.etyp.Sent:
                        case UmsVorData.etyp.MT942:
                            //wenn OU, dann Bezeichnung und ggf Kategorie übernehmen
                            UmsZuordOffen(data.ID);
                            break;
                        default:
                            break;
                    }

                    zeigeDaten();

                }
            }
        }

        /// <summary>
        /// The open transaction must load (State 1) and exist. Its category is copied when it is
        /// positive, and its name only when the transaction has none. The transaction is updated,
        /// the open entry deleted, and the page redisplayed.
        /// </summary>
        private void UmsZuordOffen(int ID)
        {
            RecordSet ou = new RecordSet("SELECT * FROM OffeneUmsätze WHERE ID = " + ID.ToString(), User.Db);

            if (ou.State() == 1)
            {
                if (!ou.EOF)
                {
                    RecordSet umsatz = new RecordSet();

                    if (sucheUmsatzSel(umsatz))
                    {
                        if (ou.GetLong("Kategorie") > 0) umsatz.SetLong("Kategorie", ou.GetLong("Kategorie"));
                        if (umsatz.GetValue("Name") == "") umsatz.SetValue("Name", ou.GetValue("Name"));
                        umsatz.Update();
                        ou.Delete();
                        zeigeDaten();
                    }
                    else BralaLia.MsgBox("Umsatz nicht gefunden");
                }
            }
            else BralaLia.MsgBox("Offenen Umsatz nicht gefunden");
        }

        /// <summary>
        /// Copies data from a Bestand row to the selected transaction according to the row's Typ.
        /// </summary>
        private void UmsZuordBestand(int ID)
        {
            RecordSet bestand = new RecordSet();

            if (clsDb.sucheBestand(ID, bestand))
            {
                RecordSet rs = new RecordSet();

                if (sucheUmsatzSel(rs))
                {
                    int typ = bestand.GetLong("Typ");
                    switch (typ)
                    {
                        case 1:     //ES
                        case 2:
                        case 8:     //Purpose
                        case 9:     //manuell
                        case 16:    //ZV_Free
                        case 17:    //manueller Auftrag
                            // Listed types copy a positive category and redisplay; for the manual
                            // types 9 and 17 the user may also delete the Bestand row.
                            if (bestand.GetLong("Kategorie") > 0)
                            {
                                rs.SetLong("Kategorie", bestand.GetLong("Kategorie"));
                                rs.Update();
                                zeigeDaten();
                            }

                            if (typ == 17 || typ == 9)
                            {
                                if (BralaLia.MsgBox("Möchten Sie den manuellen Auftrag löschen?") == MessageBoxResult.Yes)
                                {
                                    bestand.Delete();
                                    zeigeDaten();
                                }
                            }
                            break;
                        default:
                            // Other types also reset a Flags value of 1 to 0 when copying the
                            // category. A row with Turnus 0 is deleted; otherwise PlanNextTermin
                            // moves it on, so a Typ 35 row with Turnus 0 disappears.
                            if (bestand.GetLong("Kategorie") > 0)
                            {
                                if (rs.GetLong("Flags") == 1) rs.SetLong("Flags",0);
                                rs.SetLong("Kategorie", bestand.GetLong("Kategorie"));
                                rs.Update();
                            }

                            if (bestand.GetLong("Turnus") == 0)
                            {
                                bestand.Delete();
                                zeigeDaten();
                            }
                            else clsUms.PlanNextTermin(bestand);
                            break;
                    }

                    bestand.Close();
                }
                else BralaLia.MsgBox("Umsatz nicht gefunden");
            }
            else BralaLia.MsgBox("Bestand nicht gefunden");
        }

        /// <summary>
        /// For each selected Bestand entry with a Typ from 32 to 41, PlanNextTermin moves the plan
        /// on. Other types are skipped, and the page is redisplayed once at the end.
        /// </summary>
        private void UmsVorNext()
        {
            if (grdUmsVor.SelectedRows.Count > 0)
            {
                for (int i = 0; i < grdUmsVor.SelectedRows.Count; i++)
                {
                    int rowID = grdUmsVor.SelectedRows[i];
                    UmsVorData data = grdUmsVor.GetRowDataAsObject(rowID) as UmsVorData;
                    switch (data.Typ)
                    {
                        case UmsVorData.etyp.Bestand:
                            RecordSet bestand = new RecordSet();

                            if (clsDb.sucheBestand(data.ID, bestand))
                            {
                                if (bestand.GetLong("Typ") >= 32 && bestand.GetLong("Typ") <= 41)
                                {
                                    clsUms.PlanNextTermin(bestand);
                                }
                                bestand.Close();
                            }
                            break;

                        default:
                            break;
                    }
                }
                zeigeDaten();
            }
        }

        /// <summary>
        /// Works only with exactly one selected entry. A Bestand entry with Typ below 32 opens the
        /// payment editor and 32 or more the planning editor; an order opens the payment editor
        /// with the ID as its third argument.
        /// </summary>
        private void UmsVorEdit()
        {
            if (grdUmsVor.SelectedRows.Count == 1)
            {
                int rowID  = grdUmsVor.SelectedRows[0];
                UmsVorData data = grdUmsVor.GetRowDataAsObject(rowID) as UmsVorData;
                switch (data.Typ)
                {
                    case UmsVorData.etyp.Bestand:
                        RecordSet bestand = new RecordSet();

                        if (clsDb.sucheBestand(rowID, bestand))
                        {
                            if (bestand.GetLong("Typ") < 32) clsPages.ZahlungEdit(User.AktivKontoId, rowID); else clsPages.PlanungEdit(User.AktivKontoId, rowID);
                            bestand.Close();
                        }
                        break;
                    case UmsVorData.etyp.Auftrag:
                        clsPages.ZahlungEdit(User.AktivKontoId, 0, rowID);
                        break;
                    default:
                        break;
                }
            }
        }

        #endregion

        #region Split

        /// <summary>
        /// Opens the split editor for the first selected transaction and redraws only that row when
        /// something changed.
        /// </summary>
        private void SplitEdit()
        {
            RecordSet rs = new RecordSet();

            if (sucheUmsatzSel(rs))
            {
                if (clsUms.UmsSplitEdit(rs))
                {
                    grdUms.RefreshRow();
                }
                rs.Close();
            }
        }

        /// <summary>
        /// Attaches a file to the first selected transaction, redrawing the row on success.
        /// </summary>
        private void DateiZuordnen()
        {
            RecordSet rs = new RecordSet();

            if (sucheUmsatzSel(rs))
            {
                if (clsUms.UmsDateiZuordnen(rs))
                {
                    grdUms.RefreshRow();
                }
                rs.Close();
            }
        }

        /// <summary>
        /// Creates a split rule from the first selected transaction; success triggers a full
        /// redisplay rather than a row refresh.
        /// </summary>
        private void SplitVorlage()
        {
            RecordSet rs = new RecordSet();

            if (sucheUmsatzSel(rs))
            {
                if (clsUms.UmsSplitRegel(rs))
                {
                    zeigeDaten();
                }
                rs.Close();
            }
            
        }

        /// <summary>
        /// Splits the transaction into a collective booking using its account, booking ID, date and
        /// amount. On success, bit 2 is set in EditStatus, so 1 becomes 3 and 2 stays 2.
        /// </summary>
        private void SammelSplit()
        {
            RecordSet rs = new RecordSet();

            if (sucheUmsatzSel(rs))
            {
                if(clsSammel.SammelUmsSplitten(rs.GetLong("KontoID"),rs.GetValue("BuchungsID"),
                                                MibelixProcs.ConvHbci2Date(rs.GetValue("Buchungsdatum")),
                                                MibelixProcs.BetragWert(rs.GetValue("Betrag"))))
                {
                    rs.SetLong("EditStatus", rs.GetLong("EditStatus") | 2);
                    rs.Update();

                    zeigeDaten();
                }

                rs.Close();
            }
        }

        #endregion

        #region Umbuchung

        /// <summary>
        /// When the first selected transaction has a counterpart (UmbID not 0), its details are
        /// shown without a step callback, as position 0 of 1.
        /// </summary>
        private void ShowUmbuchung()
        {
            RecordSet rs = new RecordSet();

            if (sucheUmsatzSel(rs))
            {
                if (rs.GetLong("UmbID") != 0)
                {
                    clsForms.ShowUmsDetails(null, rs.GetLong("UmbID"), 0, 1);
                    rs.Close();
                }
            }
        }

        #endregion

        #region Löschungen '(Report-Einträge)

        /// <summary>
        /// Deletes one Bestand row by ID after a confirmation and redisplays the page.
        /// </summary>
        private void LoescheListe(int ID)
        {
            if (BralaLia.MsgBox("Möchten Sie diesen Eintrag aus der Liste löschen?", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                User.Db.Execute("DELETE FROM Bestand WHERE ID = " + ID.ToString());
                zeigeDaten();
            }
        }

        #endregion

        #region neue Aktionen

        /// <summary>
        /// Exports the preview grid to CSV.
        /// </summary>
        private void UmsVorExport()
        {
            grdUmsVor.ExportCSV(false);
        }

        /// <summary>
        /// Works only with exactly one selected Bestand entry. Its payee account, bank code, name,
        /// amount, purpose and category prefill a new payment for the active account.
        /// </summary>
        private void UmsVorZahlung()
        {
            if (grdUmsVor.SelectedRows.Count == 1)
            {
                string s, b, r, v,n;
                RecordSet bestand;

                int rowID = grdUmsVor.SelectedRows[0];
                UmsVorData data = grdUmsVor.GetRowDataAsObject(rowID) as UmsVorData;
                switch (data.Typ)
                {
                    case UmsVorData.etyp.Bestand:
                        bestand = new RecordSet();

                        if (clsDb.sucheBestand(data.ID, bestand))
                        {
                            s = bestand.GetValue("EmpfKonto");
                            b = bestand.GetValue("EmpfBLZ");
                            n = bestand.GetValue("Name");
                            r = bestand.GetValue("Betrag");
                            v = bestand.GetValue("Vwz");

                            clsPages.ZahlungAusDaten(User.AktivKontoId, s, b, n, r, v, bestand.GetLong("Kategorie"));
                            bestand.Close();
                        }                        

                        break;
                    default:
                        break;

                }

            }
        }

        #endregion

        #region Suche zur History hinzufügen

        /// <summary>
        /// Adds the current combo text to the search history unless it is empty or already listed.
        /// It is inserted at the top of the combo but appended to clsUms.LastSuche, which Loaded
        /// restores in list order.
        /// </summary>
        private void pAddSuchText()
        {
            bool bex = false;

            if (cboSuche.Text != "")
            {
                for (int j = 0; j < cboSuche.Items.Count; j++)
                {
                    if ((string)cboSuche.Items[j] == cboSuche.Text)
                    {
                        bex = true;
                        break;
                    }
                }

                if (!bex)
                {
                    cboSuche.Items.Insert(0, cboSuche.Text);
                    clsUms.LastSuche.Add(cboSuche.Text);
                }
            }
        }

        #endregion

        #region Saldo ändern

        /// <summary>
        /// After a successful change of the offline balance the page is refreshed and the dock
        /// title shows the new balance.
        /// </summary>
        private void ChangeSaldo()
        {
            if (clsUms.UmsOfflineSaldo(User.AktivKontoId, false))
            {
                Aktualisiere();
                dock.Items[0].TitleRight = User.SaldoString;
            }
        }

        #endregion
        
        #region Regelassistent

        /// <summary>
        /// Same as RegelAssNotiz but opens the rule editor in mode 0; a true result makes the
        /// caller reload the categories.
        /// </summary>
        private bool RegelAss(int ID)
        {
            frmRegelEdit frm = new frmRegelEdit(0, ID);
            frm.AutoRegel = grdUms.AutoRegel;
            frm.ShowDialog();
            return frm.RefreshUmsaetze;
        }

        #endregion

        #region Control-Funktionen (z.B. set Focus)

        public void SetFocus()
        {
        }

        #endregion

        /// <summary>
        /// Stores mZeitraum on the active account object and in its database row. Dates are written
        /// only for the custom date range. When the row is not found, only the object is updated.
        /// </summary>
        private void SetZeitraum()
        {
            // Without an active account there is no period to store.
            if (User.AktivKonto == null) return;
            User.AktivKonto.UmsZeitraum = mZeitraum;
            RecordSet rs = new RecordSet();
            if (clsDb.SucheKontoByID(User.AktivKontoId, rs))
            {
                rs.SetLong("UmsZeitraum", mZeitraum);
                if (cboZeitraum.BereichAsEnum == MibelixBereich.eBereich.Zeitraum)
                {
                    rs.SetValue("UmsDatumVon", cboZeitraum.UmsDatumVon);
                    rs.SetValue("UmsDatumBis", cboZeitraum.UmsDatumBis);
                    User.AktivKonto.UmsDatumVon = cboZeitraum.UmsDatumVon;
                    User.AktivKonto.UmsDatumBis = cboZeitraum.UmsDatumBis;
                }
                rs.Update();
                rs.Close();
            }
        }

        #region Events

        /// <summary>
        /// Clears the search box and the grid's search, ending any cell edit first, and redraws the
        /// totals.
        /// </summary>
        private void imgSucheClear_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (cboSuche.Text != "")
            {
                cboSuche.Text = "";
            }
            grdUms.FinishEditing();
            grdUms.Suche = "";
            ZeigeEinAusSaldo();
        }

        /// <summary>
        /// The search icon opens the filter when the text is empty and searches otherwise.
        /// </summary>
        private void imgSuche_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (cboSuche.Text == "")
            {
                Filter();
            }
            else
            {
                SucheText(cboSuche.Text, User.AktivKontoId);
            }
        }

        /// <summary>
        /// Opens the grid's filter dialog via Filter.
        /// </summary>
        private void imgFilter_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Filter();
        }

        /// <summary>
        /// Forwards the grid's context menu clicks with the IDs it passes.
        /// </summary>
        private void grdUms_PopupClicked(string key, List<int> ID)
        {
            PopupClick(key,ID);
        }

        /// <summary>
        /// Builds the preview context menu and attaches it only when zeigePopupVor returns true.
        /// </summary>
        private void grdUmsVor_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent)
        {
            MibelixContextMenu menu = new MibelixContextMenu(clickEvent);
            if (zeigePopupVor(menu))
            {
                grdUmsVor.CtxMenu = menu.GetContextMenu;
            }
        }

        private void grdUmsVor_PopupClick(string key)
        {
            UmsVorPopupClick(key);
        }

        /// <summary>
        /// Any click enables delete; details stays enabled only with exactly one selected row.
        /// </summary>
        private void grdUms_GridClicked(int Row, int ID)
        {
            tbUnten.Button("delete").IsEnabled = true;

            if(grdUms.SelectedRows.Count == 1)
            {
                tbUnten.Button("details").IsEnabled = true;
            }
            else
            {
                tbUnten.Button("details").IsEnabled = false;
            }
        }

        /// <summary>
        /// Adds an options entry to the transaction dock's menu; its Tag "opt" matches the key
        /// dock_MenuClick handles.
        /// </summary>
        private void dock_MenuOpen(string key, ref ContextMenu conMenu)
        {
            if(key == "ums")
            {
                conMenu.Items.Add(new Separator());
                
                MenuItem item;
                
                item = new MenuItem
                {
                    Header = "Umsatz-Optionen",
                    Tag = "opt"
                };
                conMenu.Items.Add(item);
            }
        }

        /// <summary>
        /// Parses the first two characters of the chosen item's text, so an item starting with 12
        /// gives 12. Item text shorter than two characters would make Substring throw. Only 1 to 24
        /// are stored and redrawn.
        /// </summary>
        private void cboUmsVorZeitraum_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!mbLoaded) return;

            ComboBoxItem kindOfBuchung = cboUmsVorZeitraum.SelectedItem as ComboBoxItem;
            if (kindOfBuchung != null)
            {
                mVorZeitraum = MibelixProcs.StringToInt((kindOfBuchung.Content.ToString()).Substring(0, 2));

                if (mVorZeitraum > 0 & mVorZeitraum <= 24)
                {
                    BralaLia.Setting.UmsVorZeitraum = mVorZeitraum.ToString();
                    zeigeUmsVorschau();
                }
            }
        }

        /// <summary>
        /// Return runs the search and marks the event handled. The whole text in the combo's
        /// editable text box is then selected, so the next typing replaces it.
        /// </summary>
        private void CboSuche_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                SucheText(cboSuche.Text, User.AktivKontoId);
                e.Handled = true;

                //Alle Text wird von Combo markiert
                TextBox tb = (TextBox)cboSuche.Template.FindName("PART_EditableTextBox", cboSuche);
                if (tb != null)
                {
                    tb.SelectionStart = 0;
                    tb.SelectionLength = tb.Text.Length;
                }
            }
        }

        /// <summary>
        /// Hiding the preview clears UmsShowOffen, so the next CheckIfShowUmsVor keeps it hidden.
        /// </summary>
        private void Dock_Change(string Key, string Changed)
        {
            if(Key == "umsvorschau")
            {
                if(Changed == "hide")
                {
                    BralaLia.Flag.UmsShowOffen = false;        //wird im Hintergrund ausgeblendet
                }

            }
        }

        /// <summary>
        /// Reloads categories from the database and hands the new list to the grid.
        /// </summary>
        private void grdUms_RefreshKats()
        {
            User.Kategorien.Fill(User.Db);
            grdUms.Kategorien = User.Kategorien;
        }

        /// <summary>
        /// The preview is refilled only when the options dialog reports a result.
        /// </summary>
        private void UmsVorWeitereOptionen_Click(object sender, RoutedEventArgs e)
        {
            frmUmsVorOptionen frm = new frmUmsVorOptionen();
            frm.ShowDialog();
            if(frm.Result)
            {
                zeigeUmsVorschau();
            }
        }

        #endregion

        /// <summary>
        /// Points the grid at the current database connection.
        /// </summary>
        public void ReloadDatabase()
        {
            grdUms.SQLConnection = User.Db;
        }

        /// <summary>
        /// Lists the grid's saved filter templates, each with its text as caption and its Tag as
        /// key, and opens the menu at once; a pick goes to PopupClickEvent.
        /// </summary>
        private void imgFilterList_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MibelixContextMenu ctx = new MibelixContextMenu(PopupClickEvent);
            ctx.AddHeader("Gespeicherte Filter");
            foreach(ComboBoxItem kat in grdUms.Vorlagen)
            {
                ctx.AddMenu(kat.Content.ToString(), kat.Tag.ToString());
            }
            imgFilterList.ContextMenu = ctx.GetContextMenu;

            imgFilterList.ContextMenu.IsOpen = true;
        }
        /// <summary>
        /// While false, cboZeitraum_SelectionChanged returns at once; PopupClickEvent clears it
        /// around its period changes.
        /// </summary>
        bool mDoZeitraum = true;
        /// <summary>
        /// Loads a saved filter by ID, copies its search text back to the combo and redraws the
        /// totals. SetZeitraum then stores the current mZeitraum. The period combo is set last, and
        /// mDoZeitraum is restored afterwards.
        /// </summary>
        private void PopupClickEvent(string key)
        {
            mDoZeitraum = false;
            grdUms.VorlageLaden(MibelixProcs.StringToInt(key));
            cboSuche.Text = grdUms.Suche;
            ZeigeEinAusSaldo();
            SetZeitraum();

            // Range 99 gets its text without events; any other number goes through BereichNumber,
            // whose handler exits early while mDoZeitraum is false.
            if (grdUms.BereichNummer == 99) cboZeitraum.BereichNoEvents = grdUms.BereichAsString;
            else cboZeitraum.BereichNumber = grdUms.BereichNummer;
            mDoZeitraum = true;
        }

        /// <summary>
        /// Stores edited preview text as the note of the matching row: Bestand, order or open
        /// transaction according to the entry type. When the lookup fails, nothing is written.
        /// </summary>
        private void grdUmsVor_GridAfterEdit(int row, int col, string NewText)
        {
            RecordSet rs = new RecordSet();
            UmsVorData data = grdUmsVor.GetRowDataAsObject(row) as UmsVorData;
            switch (data.Typ)
            {
                case UmsVorData.etyp.Bestand:
                    if (!clsDb.sucheBestand(data.ID, rs)) return;
                    break;
                case UmsVorData.etyp.Auftrag:
                    if (!clsDb.sucheAuftrag(data.ID, rs)) return;
                    break;
                case UmsVorData.etyp.Sent:
                case UmsVorData.etyp.MT942:
                    if (!clsDb.SucheOffenenUms(data.ID, rs)) return;
                    break;
                default:
                    break;
            }

            if(rs != null)
            {
                if(!rs.EOF)
                {
                    rs.SetValue("Notiz", NewText);
                    rs.Update();
                    rs.Close();
                }
            }
        }
    }
}
