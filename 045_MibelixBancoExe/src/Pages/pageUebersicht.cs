/*
 * Runs the start page that sums up all accounts: an accounts list, up to three switchable data
 * panels, a chart, a quick payment form and a list of limit hints, all placed in the dock
 * container start. zeigeDaten is the central entry point. It reads the clsPages refresh flags,
 * picks the archive view, the empty welcome view or the normal view, and in the normal view fills
 * the accounts, status line, payment form, panels and chart in that order. Each panel holds a type
 * number from 0 to 8, or 99 for due invoices; the number is kept in the settings and mirrored in
 * mGrid, and zeigeGrid and GetGrid turn it into a grid and a fill routine. Context menu keys such
 * as "umsRead:42" come back through PopupClick, which splits them into a command and an integer
 * parameter.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Mibelix.Banco.Option;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Db;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Controls;
using Mibelix.Banco.Exe.Forms;
using Mibelix.Banco.Comm;
using System.Windows.Markup;
using System.Windows.Threading;
using Mibelix.Banco.Exe.Classes;
using Mibelix.Banco.DockControls;
using Microsoft.Win32;
using Mibelix.Banco.Print;
using Mibelix.Banco.WpfControls;
using Mibelix.Banco.Export;

namespace Mibelix.Banco.Exe.Pages
{
	/// <summary>
	/// Interaktionslogik für pageUebersicht.xaml
	/// </summary>
	public partial class pageUebersicht : MibelixPageBase
	{
        /// <summary>
        /// Stays false while the Loaded handler runs zeigeDaten. KontoChanged passes it to
        /// SetzeKonto, so an account change during loading takes the branch that keeps the panel
        /// settings, and start_Resize ignores resizes until loading has finished.
        /// </summary>
        private bool mbLoaded;
        /// <summary>
        /// The account the panels were last synced to. zeigeDaten's light branch compares it with
        /// User.AktivKontoId. Starting at -1 makes the first comparison differ for any real account
        /// ID.
        /// </summary>
        private int mKontoID = -1;
        private const int mMaxGrid = 4;
        /// <summary>
        /// Indexed by panel number 1 to 3, which is why the array has four slots. It holds the type
        /// each panel currently shows, 0 to 8 or ShowRechnungen. Popup, double-click and dock menu
        /// handlers read it later.
        /// </summary>
        private int[] mGrid = new int[mMaxGrid];
        /// <summary>
        /// The chart's visibility as set in the markup, saved on Loaded before the chart is hidden.
        /// zeigeDaten's light branch restores it.
        /// </summary>
        private Visibility mGrafikVisibility;
        /// <summary>
        /// The grid the transaction details dialog steps through. GridDblClick sets it only around
        /// the dialog call, and MoveDetails reads it.
        /// </summary>
        private MibelixHierarchieGrid grdUmsDetails = null;
        /// <summary>
        /// Loaded can fire each time the page is shown again, so this flag limits the welcome check
        /// to the first time.
        /// </summary>
        bool willkommenShown = false;

		public pageUebersicht()
		{
			this.InitializeComponent();
            // The dock container is wired to its panel only after InitializeComponent, because the
            // named elements exist only from then on.
            start.Init(spDock);
        }

        public override void Aktualisiere()
        {
            // Setting RefreshUebersAlle makes zeigeDaten take the full rebuild branch, which also
            // clears the flag again at its end.
            clsPages.RefreshUebersAlle = true;
            zeigeDaten();
        }

        public void AktualisiereOhneChart()
        {
            // zeigeDaten only tests RefreshUebersAlle. Unless that flag is already set, this call
            // therefore takes the light branch: it restores the chart visibility and syncs the
            // panels only if the active account has changed.
            clsPages.RefreshUebersicht = true;
            zeigeDaten(false);
        }

        public override void RefreshLayout()
        {
            // Keeps the payment form's background equal to the page background, then redraws the
            // chart and the accounts list and the panel 1 and panel 2 data grids.
            mibelixZahl.Background = this.Background;
            grdKonten.SetColors();
            zeigeChart();
            grdKonten.Refresh();
            grdDaten1.Refresh();
            grdDaten2.Refresh();
        }

        public override void Drucken()
        {
            // Only the accounts list is printed. The user picks the range first, and a cancelled
            // choice prints nothing.
            DruckOptionen result = clsDruck.WähleDruckBereich(DruckModus.Grid, grdKonten);
            if (result.Result)
            {
               string[] titel = {"Kontenliste"};
               string[] header = clsDruck.GetHeaderNurTitel("Kontenliste");
               string[] footer = clsDruck.GetFooter();
               // The "Saldo" column gets a total line in the printout.
               string[] totalCols = {"Saldo"};
               grdKonten.Druck(result, header, titel, footer, totalCols);
            }
        }

        public override bool PageClosing()
        {
            // Saves the column layouts of the two grids in panels 1 and 2. Any exception is
            // swallowed, so closing the page is never blocked and the method always returns true.
            try
            {
                grdDaten1.SaveColumns();
                grdDaten2.SaveColumns();
                grdDatenHier1.SaveColumns();
                grdDatenHier2.SaveColumns();
            }
            catch (Exception) { }
            return true;
        }
        
        public override void KontoChanged()
        {
            // Selects the new account in the list, then moves the panels to it. While the page is
            // still loading, mbLoaded is false and SetzeKonto keeps the all-accounts mode.
            // mKontoID is stored last so zeigeDaten's light branch does not repeat this sync.
            grdKonten.SelectRowWithID(User.AktivKontoId);
            SetzeKonto(User.AktivKontoId, mbLoaded);
            RefreshGrid();
            mKontoID = User.AktivKontoId;
        }

        /// <summary>
        /// Dispatches clicks in the accounts list by key. ID is the clicked account's ID, or for
        /// the group keys the group's ID.
        /// </summary>
        private void grdKonten_GridClicked(string Key, int ID)
        {
            if (Key == "konto" || Key == "ums")
            {
                // Captured before SetzeKonto, because SetzeKonto already makes ID the active
                // account for any ID above 0.
                int oldKontoID = User.AktivKontoId;
                // SetzeKonto with true writes ID into the account settings of all three panels,
                // even when ID is 0 or less.
                SetzeKonto(ID, true);
                if (ID > 0)
                {
                    // Clicking the account that is already active only redraws the panels. A
                    // different account raises the page base's account-changed event instead.
                    if (oldKontoID == ID)
                    {
                        RefreshGrid();
                    }
                    else
                    {
                         RaiseKontoChangedEvent(ID);
                    }

                }
                else
                {
                   // For an ID of 0 or less the panels were just set to that value, so with 0 they
                   // are redrawn for all accounts.
                   RefreshGrid();
                }
            }
            else if (Key == "abruf")
            {
                if (ID > 0)
                    clsGVs.AktualisiereKontoById(ID, true);
            }
            else if (Key == "abrufalle")
            {
                // The "alle" variants pass -1 for the group. The group variants pass the clicked
                // group's ID.
                clsGVs.AlleAktualisieren(true, -1);
            }
            else if (Key == "abrufallemarkierte")
            {
                clsGVs.MarkierteKontenAktualisieren(true, -1);
            }
            else if (Key == "abrufgruppe")
            {
                clsGVs.AlleAktualisieren(false, ID);
            }
            else if (Key == "abrufgruppemarkierte")
            {
                clsGVs.MarkierteKontenAktualisieren(true, ID);
            }
            else if (Key == "verwalt")
            {
                clsPages.NavigateToPage(BralaLia.mibelixPages.KontoVerwaltung);
            }
            else if (Key == "export")
            {
                grdKonten.ExportCSV();
            }
            else if (Key == "abfrage")
            {
                clsForms.ShowKontoAbfrage(ID);
            }
            else if (Key == "umsanzeigen")
            {
                // The account is made active before the type check, so the page reached works on
                // it. Depot types go to the derivatives page, chip cards go to chip management,
                // and all other types, or an unknown ID, go to the transactions page.
                User.SetzeAktivesKonto(ID);
                if (User.AktivKonto != null)
                {
                    if (User.AktivKonto.KontoTyp == mibelixKontoTyp.aDepot || User.AktivKonto.KontoTyp == mibelixKontoTyp.urDepot)
                        clsPages.NavigateToPage(BralaLia.mibelixPages.aDerivate);
                    else if (User.AktivKonto.KontoTyp == mibelixKontoTyp.rChipcard)
                        clsPages.NavigateToPage(BralaLia.mibelixPages.ChipVerw);
                    else
                        clsPages.NavigateToPage(BralaLia.mibelixPages.Umsaetze);
                }
                else
                    clsPages.NavigateToPage(BralaLia.mibelixPages.Umsaetze);
            }
            else if (Key == "zahlung")
            {
                User.SetzeAktivesKonto(ID);
                clsPages.NavigateToPage(BralaLia.mibelixPages.cZahlung);
            }
            else if (Key == "Einz")
            {
                // Direct debit and payout open the payment page for the clicked account in the
                // matching mode.
                clsPages.NavigateToZahlPage(ID, MibelixZahlform.MibelixZahlModus.Einzug);
            }
            else if (Key == "Ausz")
            {
                clsPages.NavigateToZahlPage(ID, MibelixZahlform.MibelixZahlModus.Auszahl);
            }
        }

        private void grdKonten_GridDblClicked(string Key, int ID)
        {
            // Only real accounts react to a double click. Rows with ID 0 or less are ignored.
            if (ID > 0)
            {
                clsPages.NavigateToUms(ID);
            }
       }

        private void pageUebersicht_Loaded(object sender, RoutedEventArgs e)
        {
            // The chart stays hidden until GeneriereChart sizes and shows it, or until
            // zeigeDaten's light branch restores the visibility saved here.
            mGrafikVisibility = uGrafik.Visibility;
            uGrafik.Visibility = Visibility.Hidden;
            // The empty entries act as separator lines in the log around the loading steps.
            Log.Add("");
            Log.Add("pageUebersicht: Loaded Start");
            // While this is false, any account change caused by zeigeDaten keeps the panel
            // settings; see KontoChanged.
            mbLoaded = false;
            mibelixZahl.Background = this.Background;
            Log.Add("pageUebersicht: zeigeDaten");
            zeigeDaten();
            zeigeFreischaltung();
            mbLoaded = true;

            if (!willkommenShown)
            {
                // Set before the conversion check, so the welcome screen is offered at most once
                // per page instance, even when no conversion took place.
                willkommenShown = true;
                if (clsDbConvert.DidConvert == true)
                {
                    User.StartProgress(0);
                    Global.ZeigeWillkommen();
                }
            }
            Log.Add("pageUebersicht: Finished");
            Log.Add("");
        }

        private void zeigeFreischaltung()
        {
            // The activation link stays visible while the communication state lies below
            // Seriennummer in the enum's order.
            tbFreischalt.Text = Global.Comm.StatusText;
            if (Global.Comm.User.State < mibelixCommState.Seriennummer)
            {
                tbFreischaltLink.Visibility = Visibility.Visible;
            }
            else
                tbFreischaltLink.Visibility = Visibility.Collapsed;
        }

        private void grdDaten1_GridDblClicked(int Row, int ID)
        {
            // Each panel handler passes its hierarchy grid and its panel number, so GridDblClick
            // can read that panel's type from mGrid.
            GridDblClick(ID, Row, grdDatenHier1, 1);
        }

        private void grdDaten2_GridDblClicked(int Row, int ID)
        {
            GridDblClick(ID, Row, grdDatenHier2, 2);
        }

        private void grdDaten3_GridDblClicked(int Row, int ID)
        {
            GridDblClick(ID, Row, grdDatenHier3, 3);
        }

        /// <summary>
        /// Opens transaction details only for panels of type 0 (latest) or 5 (months), and only for
        /// a real row ID. With the all-accounts setting (account 0) the dialog gets no move
        /// delegate and a fixed position. Otherwise MoveDetails lets the dialog step through this
        /// grid, starting at Row of grid.Rows. A true result means data changed, so panels and
        /// balances are redrawn.
        /// </summary>
        private void GridDblClick(int ID, int Row, MibelixHierarchieGrid grid, int nr)
        {
            if (ID > 0 && (mGrid[nr] == 0 || mGrid[nr] == 5))
            {
                // MoveDetails reads this field while the dialog runs. It is cleared again once the
                // call returns.
                grdUmsDetails = grid;
                if (GetGridKonto(nr) == 0)
                {
                    if (clsForms.ShowUmsDetailsUebersicht(null, ID, 0, 1))
                    {
                        RefreshGrid();
                        zeigeKonten();
                    }
                }
                else
                {
                    if (clsForms.ShowUmsDetailsUebersicht(new Exe.Forms.frmUmsDetails.DelegateMove(MoveDetails), ID, Row, grid.Rows))
                    {
                        RefreshGrid();
                        zeigeKonten();
                    }
                }
                grdUmsDetails = null;
            }
        }

        /// <summary>
        /// Maps a panel number to its account setting. Any number that is not 1, 2 or 3 gives 0,
        /// which GridDblClick handles like the all-accounts case.
        /// </summary>
        private int GetGridKonto(int nr)
        {
            switch (nr)
            {
                case 1:
                    return BralaLia.Setting.StartKonto1;
                case 2:
                    return BralaLia.Setting.StartKonto2;
                case 3:
                    return BralaLia.Setting.StartKonto1;
            }
            return 0;
        }

        /// <summary>
        /// Callback for the details dialog. It moves the current row by one and clamps it to
        /// 0..Rows-1, so at the edges the row stays put and the same ID comes back. For example,
        /// with Rows 5 and Row 4, "down" leaves Row at 4. The new position goes out through pos,
        /// and the row's ID is returned.
        /// </summary>
        private int MoveDetails(bool up, out int pos)
        {
            if (up)
            {
                if (grdUmsDetails.Row > 0)
                    grdUmsDetails.Row--;
            }
            else
            {
                if (grdUmsDetails.Row < grdUmsDetails.Rows - 1)
                    grdUmsDetails.Row++;
            }
            pos = grdUmsDetails.Row;
            int ID = grdUmsDetails.GetRowData(pos);
            return ID;
        }
        
        private void lnkAnpassen_Click(object sender, RoutedEventArgs e)
        {
            StartAnpassen();
        }
        
        private void lnkFreischalt_Click(object sender, RoutedEventArgs e)
        {
            clsComm.StartWizard();
        }

        private void RefreshGrid()
        {
            // Cleared so that the first chip-card panel drawn in this pass can show due invoices
            // again.
            mRechnungenShown = false;
            // Only panels the user has placed in the dock are filled. Each uses its own stored
            // type, account and month count.
            if (start.ElementSichtbar("Daten1"))
                zeigeGrid("Daten1", BralaLia.Setting.StartGrid1, 1, BralaLia.Setting.StartKonto1, BralaLia.Setting.StartMonate1);
            if (start.ElementSichtbar("Daten2"))
                zeigeGrid("Daten2", BralaLia.Setting.StartGrid2, 2, BralaLia.Setting.StartKonto2, BralaLia.Setting.StartMonate2);
            if (start.ElementSichtbar("Daten3"))
                zeigeGrid("Daten3", BralaLia.Setting.StartGrid3, 3, BralaLia.Setting.StartKonto3, BralaLia.Setting.StartMonate3);
        }
        
        private void zeigeKonten()
        {
            // Rebuilds the list from the current User.Konten, so balances changed by a booking or
            // a fetch appear.
            grdKonten.Initialise(User.Konten.Items, Global.Images, User.Db);
            grdKonten.Fill();
            // With StartKonto1 at 0 the panels are in all-accounts mode, and row ID 0 is selected
            // to match. Otherwise the active account is selected.
            if (BralaLia.Setting.StartKonto1 == 0)
                grdKonten.SelectRowWithID(0);
            else
                grdKonten.SelectRowWithID(User.AktivKontoId);
        }

        private void zeigeGrid(string key, string typ, int GridNr, int KontoID, int Monate)
        {
            // The settings keep the panel type as a string (SetzeGrid writes typ.ToString()), so
            // it is converted back before dispatch.
            int iTyp = typ.StringToInt();
            zeigeGrid(key, iTyp, GridNr, KontoID, Monate);
        }

        /// <summary>
        /// A marker type for the due-invoices view. It has no case in zeigeGrid's switch, so no
        /// other fill replaces the invoices.
        /// </summary>
        private const int ShowRechnungen = 99;
        /// <summary>
        /// Makes sure due invoices appear in at most one panel per RefreshGrid pass.
        /// </summary>
        private bool mRechnungenShown = false;
        
        /// <summary>
        /// Fills one panel and sets its dock title. The title suffix is " für alle Konten" for
        /// account 0 or the account's name for a known account. An unknown account ID gives no
        /// suffix.
        /// </summary>
        private void zeigeGrid(string key, int typ, int GridNr, int KontoID, int Monate)
        {
            int ins, del, bu;
            string itemTitle = "";
            string title = "";
            MibelixHierarchieGrid grid;
            MibelixDataGrid gridDat;
            MibelixDockItem i;

            if (KontoID == 0)
                title = " für alle Konten";
            else
            {
                KontoDaten kd = User.Konten.ItemByID(KontoID);
                if (kd != null)
                    title = " des Kontos " + kd.KontoName;
                // For a chip-card account, the first panel drawn in a pass shows due invoices in
                // its hierarchy grid and its type becomes 99. For example, if panels 1 and 2 are
                // both type 0 on a chip card, panel 1 shows invoices and panel 2 shows the latest
                // transactions.
                if (!mRechnungenShown && kd != null && kd.KontoTyp == mibelixKontoTyp.rChipcard)
                {
                    // immer bei Chipkarten, nur einmalig anzeigen
                    grid = (MibelixHierarchieGrid)GetGrid(GridNr, 0);
                    clsRechnung.ZeigeDatenUebersicht(grid, KontoID);
                    mRechnungenShown = true;
                    itemTitle = "Fällige Rechnungen" + title;
                    typ = ShowRechnungen;

        }
            }
            // je nach Selektion
            mGrid[GridNr] = typ;
            // Types 2, 3, 6, 7 and 8 fill a MibelixDataGrid, and types 0, 1, 4 and 5 fill a
            // MibelixHierarchieGrid. The casts depend on GetGrid using the same split.
            switch (typ)
            {
                case 1:
                    itemTitle = "Ungelesene Umsätze" + title;
                    grid = (MibelixHierarchieGrid)GetGrid(GridNr, typ);
                    clsGrid.GridFillUmsNeu(grid, true, out ins, out del, out bu, KontoID);
                    break;
                case 2:
                    itemTitle = "Umsatzvorschau" + title;
                    gridDat = (MibelixDataGrid)GetGrid(GridNr, typ);
                    // The preview is filled only with an active account or in all-accounts mode.
                    // Otherwise the data grid is shown with whatever it held before.
                    if (User.AktivKonto != null || KontoID == 0)
                    {
                        bool bAll = false;
                        if (KontoID == 0)
                            bAll = true;
                        clsUmsVorschau.GridFillUmsVor(gridDat, true, bAll);
                    }
                    break;
                case 3:
                    itemTitle = "Offene Aufträge" + title;
                    gridDat = (MibelixDataGrid)GetGrid(GridNr, typ);
                    // Open orders (3) and sent orders (8) share one fill routine and differ only
                    // in its last argument. The first argument selects all accounts.
                    if (KontoID == 0)
                        clsGridAuftrag.GridFillAuftrStartSeite(gridDat, true, false);
                    else
                        clsGridAuftrag.GridFillAuftrStartSeite(gridDat, false, false);
                    break;
                case 4:
                    itemTitle = "Unbekannte Lastschriften" + title;
                    grid = (MibelixHierarchieGrid)GetGrid(GridNr, typ);
                    // The counts returned through the out parameters are not used on this page.
                    clsGrid.GridFillLasWarn(grid, false, out bu, KontoID, true);
                    break;
                case 5:
                    itemTitle = "Umsätze der letzten " + Monate.ToString() + " Monate" +title;
                    grid = (MibelixHierarchieGrid)GetGrid(GridNr, typ);
                    clsGrid.GridFillUmsMonate(grid, Monate, KontoID);
                    break;
                case 6:
                    itemTitle = "Daueraufträge" + title;
                    gridDat = (MibelixDataGrid)GetGrid(GridNr, typ);
                    // Standing orders (6) and scheduled transfers (7) share GridFillBestandStart
                    // and pass it different numeric codes.
                    clsGrid.GridFillBestandStart(gridDat, 6, KontoID);
                    break;
                case 7:
                    itemTitle = "Terminüberweisungen" + title;
                    gridDat = (MibelixDataGrid)GetGrid(GridNr, typ);
                    clsGrid.GridFillBestandStart(gridDat, 4, KontoID);
                    break;
                case 8:
                    itemTitle = "Gesendete Aufträge" + title;
                    gridDat = (MibelixDataGrid)GetGrid(GridNr, typ);
                    if (KontoID == 0)
                        clsGridAuftrag.GridFillAuftrStartSeite(gridDat, true, true);
                    else
                        clsGridAuftrag.GridFillAuftrStartSeite(gridDat, false, true);
                    break;
                case 0:
                    itemTitle = "Aktuellste Umsätze" + title;
                    grid = (MibelixHierarchieGrid)GetGrid(GridNr, typ);
                    clsGrid.GridFillUmsAkt(grid, KontoID);
                    break;
            }
            Log.Add("pageUebersicht: zeigeGrid: Nr=" + GridNr.ToString() + " " + itemTitle);
            // If the dock has no item with this key, the panel is filled but no title is set.
            i = start.ItemByKey(key);
            if (i != null)
                i.Title = itemTitle;
        }

        private void mibelixZahl_ButtonClick(string Key, int ID, ref bool cancel)
        {
            // Save and split both store the form through ZahlSave; split passes true. The cancel
            // flag is never set, so the form continues as normal.
            switch (Key)
            {
                case "save":
                    ZahlSave(false);
                    break;
                case "send":
                    ZahlSend();
                    break;
                case "split":
                    ZahlSave(true);
                    break;
            }
        }

        #region Popup
        /// <summary>
        /// Handles menu keys of the form "command:number". Text after the first colon becomes the
        /// integer pars, and a key without a colon leaves pars at 0. For example, "GridUmsMon:2"
        /// becomes cmd "GridUmsMon" with pars 2, which calls SetzeGrid(5, 2) and asks for a month
        /// count for panel 2.
        /// </summary>
        public void PopupClick(string Key)
        {
            int idx;
            int pars=0;
            string cmd = Key;

            idx = Key.IndexOf(":");
            // idx > 0 also means a key that starts with a colon is not split.
            if (idx > 0)
            {
                pars = Key.Substring(idx + 1).StringToInt();
                cmd = Key.Substring(0, idx);
            }
            switch (cmd)
            {
                case "aktual":
                    Aktualisiere();
                    break;
                case "copybic":
                    CopyBIC(pars);
                    break;
                case "copyiban":
                    CopyIBAN(pars);
                    break;
                case "standard":
                    break;
                case "edit":
                    ZeigeOptionen();
                    break;
                case "Konten":
                    clsPages.NavigateToPage(BralaLia.mibelixPages.KontoVerwaltung);
                    break;
                // The Grid commands map menu names to panel types: UmsAkt 0, UmsNeu 1, UmsVor 2,
                // Auft 3, Last 4, UmsMon 5, Dauer 6, Termin 7, Sent 8. pars is the panel number.
                case "GridUmsAkt":
                    SetzeGrid(0, pars);
                    break;
                case "GridAuft":
                    SetzeGrid(3, pars);
                    break;
                case "GridUmsNeu":
                    SetzeGrid(1, pars);
                    break;
                case "GridLast":
                    SetzeGrid(4, pars);
                    break;
                case "GridDauer":
                    SetzeGrid(6, pars);
                    break;
                case "GridTermin":
                    SetzeGrid(7, pars);
                    break;
                case "GridUmsVor":
                    SetzeGrid(2, pars);
                    break;
                case "GridUmsMon":
                    SetzeGrid(5, pars);
                    break;
                case "GridSent":
                    SetzeGrid(8, pars);
                    break;
                case "umsClipboard":
                    UmsExport(true, pars);
                    break;
                case "umsDetails":
                    if (clsForms.ShowUmsDetailsUebersicht(new Exe.Forms.frmUmsDetails.DelegateMove(MoveDetails), pars, 0, 0))
                    {
                        RefreshGrid();
                        clsPages.RefreshUmsaetze = true;
                    }
                    break;
                case "umsRead":
                    clsUms.MarkAsRead(pars);
                    // The panel number comes from mPopupGrid, because the menu click no longer
                    // knows which grid opened it. Type 0 picks the panel's hierarchy grid and also
                    // makes it visible.
                    MibelixGridBase grid = GetGrid(mPopupGrid, 0);
                    grid.SetBoldStart(pars, false);
                    // Ums-Seite updaten
                    clsPages.RefreshUmsaetze = true;
                    break;
                case "umsReadKonto":
                    clsUms.KontoAllRead(pars);
                    RefreshGrid();
                    // Ums-Seite updaten
                    clsPages.RefreshUmsaetze = true;
                    break;
                case "umsReadAll":
                    clsUms.AllRead();
                    // Unlike umsReadKonto, this command does not set RefreshUmsaetze.
                    RefreshGrid();
                    break;
                case "umsZahl":
                    UmsZahlung(pars);
                    break;
                case "umsVorDetails":
                    // pars is the panel number. 1 picks grdDaten1, and any other value picks
                    // grdDaten2. Details open only when exactly one row is selected.
                    MibelixDataGrid gridVor=null;
                    if (pars == 1)
                    {
                        gridVor = grdDaten1;
                    }
                    else
                    {
                        gridVor = grdDaten2;
                    }
                    if (gridVor != null && gridVor.SelectedRows.Count == 1)
                    {
                        pageUmsatzvorschau.zeigeDetails(gridVor);
                    }
                    break;
                case "GridSend":
                    clsSend.HbDoSend(false, false, true);
                    break;
                case "Aufträge":
                    clsPages.NavigateToPage(BralaLia.mibelixPages.Auftraege);
                    break;
                case "AuftrFrei":
                    // Status 0 releases the selected orders and status 1 locks them; the popup
                    // decides which one to offer from column 0.
                    GridSetAuftrStatus(0);
                    break;
                case "AuftrStop":
                    GridSetAuftrStatus(1);
                    break;
                case "Zahlung":
                    // The payment options dialog triggers a full refresh only when it reports a
                    // change.
                    if (BralaLia.ShowOptions("Zahlung"))
                        Aktualisiere();
                    break;
                case "export":
                    break;
                default:
                    // These keys put the account ID right after a four-character prefix, so
                    // Substring(4) of "Abf-17" is "17". "Zahlung" is matched by its own case
                    // above, before these prefix tests.
                    if (Key.StartsWith("Abf-"))
                    {
                        clsForms.ShowKontoAbfrage(Key.Substring(4).StringToInt());
                    }
                    else if (Key.StartsWith("Ums-"))
                    {
                        clsPages.NavigateToUms(Key.Substring(4).StringToInt());
                    }
                    else if (Key.StartsWith("Zahl"))
                    {
                        User.SetzeAktivesKonto(Key.Substring(4).StringToInt());
                        clsPages.NavigateToPage(BralaLia.mibelixPages.cZahlung);
                    }
                    else if (Key.StartsWith("Einz"))
                    {
                        clsPages.NavigateToPage(BralaLia.mibelixPages.cZahlung);
                    }
                    else if (Key.StartsWith("Ausz"))
                    {
                        clsPages.NavigateToPage(BralaLia.mibelixPages.cZahlung);
                    }
                    break;
            }
            
        }

        /// <summary>
        /// Panel number of the context menu opened last. zeigePopupGrid sets it, and umsRead and
        /// GridSetAuftrStatus read it.
        /// </summary>
        private int mPopupGrid = 0;

        private void grdDaten1_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent)
        {
            // The data-grid and hierarchy-grid handlers of one panel both pass the same panel
            // number, so the menu does not depend on which of the two grids is showing.
            GridPopup(grdDaten1, clickEvent, 1);
        }
        
        private void grdDaten2_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent)
        {
            GridPopup(grdDaten2, clickEvent, 2);
        }
        
        private void grdDaten3_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent)
        {
            GridPopup(grdDaten3, clickEvent, 3);
        }

        /// <summary>
        /// Builds the context menu for a panel from its current type. IDSelected is the first
        /// selected row's ID, or 0 when nothing is selected, and it is written into the keys that
        /// PopupClick parses later.
        /// </summary>
        private void zeigePopupGrid(int IDSelected, int Index, MibelixContextMenu menu)
        {
            string GridAnz = "GridAnz";
            // Stored so that commands arriving later through PopupClick act on this panel.
            mPopupGrid = Index;
            int gridtyp = mGrid[Index];
            int kontId;
            if (Index == 0)
                kontId = BralaLia.Setting.StartKonto1;
            else
                kontId = BralaLia.Setting.StartKonto2;
            switch (gridtyp)
            {
                case 0:
                    // Transaction actions appear only when a real row is selected.
                    if (IDSelected > 0)
                    {
                        menu.AddMenu("Details anzeigen", "umsDetails:" + IDSelected.ToString());
                        menu.AddMenu("Zahlung erstellen", "umsZahl:" + IDSelected.ToString());
                        menu.AddMenu("Umsatz in Zwischenablage kopieren", "umsClipboard:" + IDSelected.ToString());
                        menu.AddSeparator();
                        menu.AddMenu("Umsatz als gelesen markieren", "umsRead:" + IDSelected.ToString());
                        menu.AddSeparator();
                        if (kontId <= 0)
                        {
                            menu.AddMenu("Alle Umsätze aller Konten als gelesen markieren", "umsReadAll");
                        }
                        else
                        {
                            menu.AddMenu("Alle Umsätze des Kontos als gelesen markieren", "umsReadKonto:" + kontId.ToString());
                        }
                        menu.AddSeparator();
                    }
                    break;
                case 3:
                    menu.AddMenu("Offene Aufträge senden", "GridSend");
                    menu.AddMenu("Aufträge bearbeiten", "Aufträge");
                    MibelixGridBase grdg=GetGrid(Index, gridtyp);
                    if (grdg.SelectedRows.Count > 0)
                    {
                        // Column 0 holds the order status. A text of "0" means released, so
                        // locking is offered; any other value offers releasing. GridSetAuftrStatus
                        // writes the same column after a change.
                        if (grdg.GetText(grdg.SelectedRowNumbers[0], 0) == 0.ToString())
                        {
                            menu.AddMenu("Auftrag sperren", "AuftrStop");
                        }
                        else
                        {
                            menu.AddMenu("Auftrag freigeben", "AuftrFrei");
                        }
                    }
                    break;
                case 2:
                    if (IDSelected > 0)
                    {
                        menu.AddMenu("Details anzeigen", "umsVorDetails:" + Index.ToString());
                    }
                    break;
            }
            // The "Anzeigen" submenu lists every other panel type. The months view is always
            // listed, because choosing it asks for a new month count.
            MenuItem m = menu.AddMenu("Anzeigen", GridAnz);
            if (gridtyp != 0)
                menu.AddMenu(m, "Aktuellste Umsätze", "GridUmsAkt:" + Index.ToString());
            if (gridtyp != 3)
                menu.AddMenu(m, "Offene Aufträge", "GridAuft:" + Index.ToString());
            if (gridtyp != 1)
                menu.AddMenu(m, "Ungelesene Umsätze", "GridUmsNeu:" + Index.ToString());
            if (gridtyp != 4)
                menu.AddMenu(m, "Unbekannte Lastschriften", "GridLast:" + Index.ToString());
            if (gridtyp != 2)
                menu.AddMenu(m, "Umsatz-Vorschau", "GridUmsVor:" + Index.ToString());
            menu.AddMenu(m, "Umsätze der letzten x Monate ...", "GridUmsMon:" + Index.ToString());
            if (gridtyp != 6)
                menu.AddMenu(m, "Daueraufträge", "GridDauer:" + Index.ToString());
            if (gridtyp != 7)
                menu.AddMenu(m, "Terminüberweisungen", "GridTermin:" + Index.ToString());
            if (gridtyp != 8)
                menu.AddMenu(m, "Gesendete Aufträge", "GridSent:" + Index.ToString());
        }
        
        /// <summary>
        /// Works on the data grid of the panel whose menu was opened. Each selected order found in
        /// the database gets the new status, and the shared RecordSet is closed after each update.
        /// The grid text is always updated, so the next menu offers the opposite action.
        /// SelectedRows holds the order IDs and SelectedRowNumbers the row positions; the same
        /// index is used in both.
        /// </summary>
        private void GridSetAuftrStatus(int status)
        {
            MibelixGridBase grid = GetGrid(mPopupGrid, 3);
            if (grid != null)
            {
                if (grid.SelectedRows.Count > 0)
                {
                    RecordSet rs = new RecordSet();
                    for (int i = 0; i < grid.SelectedRows.Count; i++)
                    {
                        int id = grid.SelectedRows[i];
                        if (clsDb.sucheAuftrag(id, rs))
                        {
                            rs.SetLong("Status", status);
                            rs.Update();
                            rs.Close();
                        }
                        grid.SetText(grid.SelectedRowNumbers[i], 0, status.ToString());
                    }
                }
            }
        }
        #endregion

        private void GeneriereChart()
        {
            // With no accounts the chart stays as it is. Otherwise it takes the host grid's
            // current height, which means a real size only after layout.
            if (User.Konten.Count > 0)
            {
                uGrafik.Fill(User.Db, User.Konten, grdChart.ActualHeight);
                uGrafik.Visibility = Visibility.Visible;
                uGrafik.Height = grdChart.ActualHeight;
            }
        }

        /// <summary>
        /// The light branch (RefreshUebersAlle false) only restores the chart and resyncs the
        /// panels if the active account has changed. The full branch shows the archive view, the
        /// empty view or the normal dashboard. The refresh flags are cleared only at the end of the
        /// full branch.
        /// </summary>
        private void zeigeDaten(bool mitChart = true)
        {
           if (!clsPages.RefreshUebersAlle)
           {
               uGrafik.Visibility = mGrafikVisibility;
               if (mKontoID != User.AktivKontoId)
               {
                   KontoChanged();
               }
           }
           else
           {
               if (User.Archiv)
               {
                   zeigeArchiv();
               }
               else
               {
                   if (User.Konten.Count == 0)
                   {
                       Log.Add("pageUebersicht: zeigeDaten: keine Konten");
                       // With no accounts, any row in BankDaten means a bank access exists. That
                       // decides which welcome text zeigeStartLeer shows.
                       RecordSet rs = new RecordSet("SELECT * FROM BankDaten", User.Db);
                       rs.MoveFirst();
                       if (rs.EOF)
                           zeigeStartLeer(false);
                       else
                           zeigeStartLeer(true);
                       rs.Close();
                   }
                   else
                   {
                       start.Visibility = Visibility.Visible;
                       spLeer.Visibility = Visibility.Hidden;
                       Log.Add("pageUebersicht: zeigeDaten: zeigeKonten");
                       // Accounts are filled first, so the payment form and the panels find the
                       // current account list.
                       zeigeKonten();
                       Log.Add("pageUebersicht: zeigeDaten: zeigeStatus");
                       ZeigeStatus();
                       Log.Add("pageUebersicht: zeigeDaten: SetzeKonto");

                       if (start.ElementSichtbar("Zahlung"))
                       {
                           // The payment form is initialised once. Later calls only switch its
                           // account.
                           if (mibelixZahl.NeedInitialize)
                           {
                               mibelixZahl.Init(User.Db, User.Kategorien, User.Konten, Global.Images);
                           }
                           ZahlSetzeKonto(User.AktivKontoId);
                       }
                       // Outside all-accounts mode the three panels follow the active account
                       // before being redrawn.
                       if (BralaLia.Setting.StartKonto1 != 0)
                       {
                           SetzeGridKonto(User.AktivKontoId);
                       }
                       Log.Add("pageUebersicht: zeigeDaten: Refresh");
                       RefreshGrid();
                       if (mitChart)
                       {
                           zeigeChart();
                       }

                       if (start.ElementSichtbar("Hinweise"))
                       {
                           zeigeHinweise();
                       }
                   }
               }
               // Clearing all three flags stops other code from asking this page to refresh again
               // for the same change.
               clsPages.RefreshUebersicht = false;
               clsPages.RefreshUebersAlle = false;
               clsPages.RefreshUebersGrid = false;
           }
        }

        /// <summary>
        /// Hides the dashboard and the archive view. BankVorhanden picks between the "access exists
        /// but no account" text, which shows the access and new-account links, and the
        /// first-account link alone.
        /// </summary>
        private void zeigeStartLeer(bool BankVorhanden)
        {
            start.Visibility = Visibility.Hidden;
            spLeer.Visibility = Visibility.Visible;
            spArchiv.Visibility = Visibility.Hidden;

            hdrLeerTitel.Title = "Herzlich willkommen zu " + Global.ProgrammName;
            hdrLeerTitel.Background = BralaLia.GetPageColor(BralaLia.mibelixPages.aUebersicht);
            tbLeer.Text = "Mit " + Global.ProgrammName + " verwalten Sie Ihre Konten einfach, sicher und bequem.";

            if (BankVorhanden)
            {
                tbLeerZugang.Visibility = Visibility.Visible;
                tbLeerZugang.Text = "Sie haben bereits einen Online-Zugang eingerichtet. Zu diesem Zugang existiert aber noch kein Konto.";
                lblLeerZugang.Visibility = Visibility.Visible;
                lblLeerErstesKonto.Visibility = Visibility.Collapsed;
                lblLeerKonto.Visibility = Visibility.Visible;
            }
            else
            {
                tbLeerZugang.Visibility = Visibility.Collapsed;
                lblLeerZugang.Visibility = Visibility.Collapsed;
                lblLeerErstesKonto.Visibility = Visibility.Visible;
                lblLeerKonto.Visibility = Visibility.Collapsed;
            }
        }
        
        private void zeigeChart()
        {
            Log.Add("pageUebersicht: zeigeChart");
            // Draws the chart only if it is placed in the dock and the user has both rights for
            // all accounts.
            if (start.ElementSichtbar("Grafik"))
            {
                if (BralaLia.Rechte.HasRightAll(BralaLia.mibelixRights.UmsatzschauenAlle)
                    && BralaLia.Rechte.HasRightAll(BralaLia.mibelixRights.KonteninfosLesen))
                {
                    // Removing the handler before adding it keeps one subscription, however often
                    // this runs.
                    start.Resize -= new MibelixDockBase.ResizeEvent(start_Resize);
                    start.Resize += new MibelixDockBase.ResizeEvent(start_Resize);
                    GeneriereChart();
                }
                else
                {
                    // Without the rights the chart is not generated and stays hidden, as it was on
                    // Loaded. Only the title explains why.
                    start.ItemByKey("Grafik").Title = "Grafik: Sie besitzen nicht die nötigen Rechte";
                    Log.Add("pageUebersicht: zeigeChart: Rechte für Grafik nicht vorhanden");
                }
            }
        }

        /// <summary>
        /// Handles keys of the form "Type:AccountID". Without a colon, idx is -1 and Substring(0)
        /// is the whole key, so the whole key is parsed as the account number. Any parsed value
        /// above 0 becomes the active account before dispatch. For example, "KontoDaten:12"
        /// activates account 12 and then opens its edit dialog.
        /// </summary>
        private void ItemClick(string Key)
        {
            int idx = Key.IndexOf(":");
            int A;
            String Typ;

            if (idx < 0)
                Typ = Key;
            else
                Typ = Key.Substring(0, idx);
            A = Key.Substring(idx + 1).StringToInt();
            if (A > 0)
                    User.SetzeAktivesKonto(A);
            switch (Typ)
            {
                case "AlleSalden":
                    clsGVs.AlleAktualisieren(true, -1);
                    break;
                case "Archiv":
                    break;
                case "DemoDaten":
                    User.StartDemoDaten(Global.MainWin.ribbon, false);
                    break;
                case "DemoEnde":
                    break;
                case "Freischalt":
                    Global.Comm.ShowWizard(false);
                    break;
                case "Hilfe":
                    break;
                case "KontoAbfrage":
                    break;
                case "KontoDaten":
                    ShowKontoDaten(A);
                    break;
                case "NeuesKonto":
                    clsHbSubs.NeuesKontoNeueBank(0);
                    break;
                case "Support":
                    Global.ZeigeSupport();
                    break;
                case "UmsätzeHolen":
                    frmBestandHolen.HoleUmsätze(false, 0);
                    break;
                case "edit":
                    ZeigeOptionen();
                    break;
            }
        }

        private void ShowKontoDaten(int ID)
        {
           User.SetzeAktivesKonto(ID);
           // The dialog edits User.AktivKonto. If ID is not a known account, that is whatever
           // SetzeAktivesKonto leaves active.
           frmKontoEdit f = new frmKontoEdit(User.AktivKonto, 0);
            f.ShowDialog();
        }
        
        /// <summary>
        /// Switches panel Index to a new type, stores the choice in the settings and redraws the
        /// panel at once. Type 5 first asks for a month count, and 0 months cancels before anything
        /// is changed. Other types store 0 months. For example, type 5 for panel 2 with 6 months
        /// stores "5" and 6, then draws "Umsätze der letzten 6 Monate". Any Index other than 1 or 2
        /// acts on panel 3.
        /// </summary>
        private void SetzeGrid(int typ, int Index)
        {
            int monate=0;
            String sTyp;
            sTyp = typ.ToString();
            if (typ == 5)
            {
                frmUmsMonate f = new frmUmsMonate();
                f.Owner = Global.MainWin;
                f.ShowDialog();
                if (f.Monate == 0)
                    return;
                monate = f.Monate;
            }
            if (Index == 1)
            {
                BralaLia.Setting.StartGrid1 = sTyp;
                BralaLia.Setting.StartMonate1 = monate;
            }
            else if (Index == 2)
            {
                BralaLia.Setting.StartGrid2 = sTyp;
                BralaLia.Setting.StartMonate2 = monate;
            } else
            {
                BralaLia.Setting.StartGrid3 = sTyp;
                BralaLia.Setting.StartMonate3 = monate;
            }
            if (Index == 1)
                zeigeGrid("Daten1", typ, 1, BralaLia.Setting.StartKonto1, monate);
            else if (Index == 2)
                zeigeGrid("Daten2", typ, 2, BralaLia.Setting.StartKonto2, monate);
            else
                zeigeGrid("Daten3", typ, 3, BralaLia.Setting.StartKonto3, monate);
        }

        /// <summary>
        /// Shows the archive panel with its path and lists the Daten value of each archive settings
        /// row, one per line. If the query does not open or returns no rows, the previous text
        /// stays.
        /// </summary>
        private void zeigeArchiv()
        {
            start.Visibility = Visibility.Hidden;
            spLeer.Visibility = Visibility.Hidden;
            spArchiv.Visibility = Visibility.Visible;

            tbArchivName.Text = User.ArchivPfad;
            RecordSet rs = new RecordSet("select * from Daten where Typ = " + ((int)clsArchiv.GridTyp.ArchivEinstell).ToString(), User.Db);
            if (rs.State() == 1 && ! rs.EOF)
            {
                rs.MoveFirst();
                tbArchivInhalt.Text = "";
                while (!rs.EOF)
                {
                    tbArchivInhalt.Text += rs.GetValue("Daten") + System.Environment.NewLine;
                    rs.MoveNext();
                }
            }
            rs.Close();
            rs = null;
        }

        private void ZeigeOptionen()
        {
            if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.Einstellungen))
            {
            }
        }

        /// <summary>
        /// Lets other parts of the program ask whether a dock element is placed on this page.
        /// </summary>
        public bool ElementSichtbar(string Key)
        {
            return start.ElementSichtbar(Key);
        }

        /// <summary>
        /// With bSetKontoByKlick true, all three panels follow KontoID, 0 included. Otherwise (the
        /// refresh path), panels 1 and 2 move only when StartKonto1 is above 0 and KontoID is a
        /// known account, and panel 3 is left alone. For example, StartKonto1 0 and KontoID 7 keeps
        /// all-accounts mode, while StartKonto1 3 with known account 7 sets panels 1 and 2 to 7.
        /// </summary>
        public void SetzeKonto(int KontoID, bool bSetKontoByKlick)
        {
            if (bSetKontoByKlick)
            {
                SetzeGridKonto(KontoID);
            }
            else
            {
                // bei Neuabruf Konten zeigen
                int oldKonto = BralaLia.Setting.StartKonto1;
                int newKonto;
                if (oldKonto <= 0)
                    newKonto = -1;
                else
                {
                    newKonto = oldKonto;
                    if (User.Konten.ItemByID(KontoID) == null)
                        newKonto = -1;
                }

                if (newKonto > 0)
                {
                    BralaLia.Setting.StartKonto1 = KontoID;
                    BralaLia.Setting.StartKonto2 = KontoID;
                }
            }
            // Only a real account becomes active and is loaded into the payment form.
            if (KontoID > 0)
            {
                User.SetzeAktivesKonto(KontoID);
                ZahlSetzeKonto(KontoID);
            }
        }
        
        /// <summary>
        /// Writes one account into the settings of all three panels, so the next RefreshGrid shows
        /// that account everywhere. 0 means all accounts.
        /// </summary>
        private void SetzeGridKonto(int KontoID)
        {
            BralaLia.Setting.StartKonto1 = KontoID;
            BralaLia.Setting.StartKonto2 = KontoID;
            BralaLia.Setting.StartKonto3 = KontoID;
        }

        private void zeigeZahl()
        {
            // Unlike zeigeDaten, this initialises the payment form whether or not NeedInitialize
            // is set.
            mibelixZahl.Init(User.Db, User.Kategorien, User.Konten, Global.Images);
            ZahlSetzeKonto(User.AktivKontoId);
        }

        /// <summary>
        /// Sets the payment form up for the account's type. Offline accounts get a booking form.
        /// Bank accounts get a transfer form only if "HKCCS" is allowed for the account and clsGVs
        /// does not report the current account as no longer usable for payments. Every other case
        /// disables the form and says why in the title. An unknown ID changes nothing.
        /// </summary>
        private void ZahlSetzeKonto(int KontoID)
        {
            KontoDaten k;
            k = User.Konten.ItemByID(KontoID);
            if (k != null)
            {
                mibelixZahl.KontoId = KontoID;
                mibelixZahl.GVErlaubt = true;
                if (k.KontoTyp == mibelixKontoTyp.Offline)
                {
                    start.ItemByKey("Zahlung").Title = "Buchung für Offline-Konto " + k.KontoName;
                    start.ItemByKey("Zahlung").Icon = Global.Images.KontoIconByName(k.Icon).Image;
                    mibelixZahl.Modus = MibelixZahlform.MibelixZahlModus.OfflineBuch;
                }
                else if (k.KontoTyp == mibelixKontoTyp.aBank || k.KontoTyp == mibelixKontoTyp.urBank)
                {
                    bool b = clsGVs.HbGVErlaubt("HKCCS", false, KontoID);
                    if (b && clsGVs.IsAktuellesKontoNotForPayAnymore())
                        b = false;

                    if (b)
                    {
                        start.ItemByKey("Zahlung").Title = "Überweisung von Konto " + k.KontoName;
                        start.ItemByKey("Zahlung").Icon = Global.Images.KontoIconByName(k.Icon).Image;
                        mibelixZahl.Modus = MibelixZahlform.MibelixZahlModus.Auszahl;
                    }
                    else
                    {
                        start.ItemByKey("Zahlung").Title = "Überweisung von diesem Konto nicht möglich";
                        start.ItemByKey("Zahlung").Icon = null;
                        mibelixZahl.GVErlaubt = false;
                    }
                }
                else
                {
                    start.ItemByKey("Zahlung").Title = "Überweisung für dieses Konto nicht möglich";
                    start.ItemByKey("Zahlung").Icon = null;
                    mibelixZahl.GVErlaubt = false;
                }
                
                // The balance is shown only with the right to read this account's info. An empty
                // balance string shows "kein Saldo verfügbar".
                if (BralaLia.Rechte.HasRight(BralaLia.mibelixRights.KonteninfosLesen, KontoID))
                {
                    if (k.Saldo == "")
                        start.ItemByKey("Zahlung").TitleRight = "kein Saldo verfügbar"; 
                    else
                        start.ItemByKey("Zahlung").TitleRight = "Saldo " + k.Saldo + " EUR"; 
                }
                else
                    start.ItemByKey("Zahlung").TitleRight = "";
            }
        }

        /// <summary>
        /// Creates an online order from the form with true as its second argument. If clsGVs
        /// confirms a new payment, the form is cleared and sending starts at once. The order
        /// confirmation, the panel redraw and the order count update run whether or not a payment
        /// was confirmed.
        /// </summary>
        private void ZahlSend()
        {
            if (!ZahlCheckOk())
                return;
                clsZahlung.ZahlNeuOnlineAuftrag(mibelixZahl, true);
                if (clsGVs.CheckNeueZahlung())
                {
                    mibelixZahl.Clear(true);
                    if (!clsSend.HbDoSend(true, false, false))
                    {
                    }
                }
                clsGVs.NeueAuftraegeOK(false);
                RefreshGrid();
                clsAnzeige.ZeigeAnzahlAufträge();
        }
        
        /// <summary>
        /// Offline bookings are written directly for the active account and its balances are
        /// recalculated. Then panel 1 (type 0 or 5) and panel 2 (type 0) are redrawn as latest
        /// transactions, and the account lists are reloaded. Online orders are only created and
        /// queued (false), not sent. Both paths clear the form and count a different function key.
        /// </summary>
        private void ZahlSave(bool bSplit)
        {
            if (mibelixZahl.Modus == MibelixZahlform.MibelixZahlModus.OfflineBuch)
            {
              clsZahlung.ZahlNeuOfflineBuchung(mibelixZahl, User.AktivKontoId, bSplit);
              MibelixProcs.UmsBerechneSaldoAb(User.AktivKontoId, User.Db, "");
              if (mGrid[1] == 0 || mGrid[1] == 5)
                  zeigeGrid("Daten1", 0, 1, BralaLia.Setting.StartKonto1, BralaLia.Setting.StartMonate1);
              if (mGrid[2] == 0)
                  zeigeGrid("Daten2", 0, 2, BralaLia.Setting.StartKonto2, BralaLia.Setting.StartMonate2);
              User.FillKonten();
              Global.MainWin.RefreshKonten(true);
              zeigeKonten();
              mibelixZahl.Clear(true);
              clsCounter.AddFuncCount("UBO");
            }
            else
            {
                if (!ZahlCheckOk())
                    return;
                clsZahlung.ZahlNeuOnlineAuftrag(mibelixZahl, false);
                if (clsGVs.CheckNeueZahlung())
                {
                }
                clsGVs.NeueAuftraegeOK(false);
                RefreshGrid();
                clsAnzeige.ZeigeAnzahlAufträge();
                // Fenster leeren
                mibelixZahl.Clear(true);
                clsCounter.AddFuncCount("UBU");
            }
        }

        /// <summary>
        /// Fails with a message when there are no accounts. Then it checks IBAN and BIC for the
        /// active account and asks clsGVs whether the fixed "HKCCS" code is allowed, passing
        /// account 0.
        /// </summary>
        private bool ZahlCheckOk()
        {
            if (User.Konten.Count == 0)
            {
                BralaLia.MsgBox("Es sind keine aktiven Konten vorhanden!");
                return false;
            }
            clsDb.CheckAndGetIbanBic(User.AktivKontoId, true);
            String GV;
             // GV wählen
             GV = "HKCCS";

            if (GV != "")
            {
                if (!clsGVs.HbGVErlaubt(GV, true, 0))
                    return false;
            }
            return true;
        }
        
        /// <summary>
        /// Clears the form only if it is unchanged or the user agrees to lose the edits.
        /// </summary>
        private void ZahlLeeren()
        {
            if (ZahlCheckChanged())
            {
                mibelixZahl.Clear(true);
            }
        }

        /// <summary>
        /// Returns true to go on. An unchanged form goes on without asking, and a changed one goes
        /// on only after a Yes.
        /// </summary>
        private bool ZahlCheckChanged()
        {
            if (mibelixZahl.UserChanged)
            {
                if (BralaLia.MsgBox("Die Daten im Formular wurden geändert. Falls Sie fortfahren, gehen diese Änderungen verloren."  + System.Environment.NewLine
                          + "Möchten Sie fortfahren?", "Daten geändert", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    return true;
                else
                    return false;
            }
            else
                return true;
        }


        /// <summary>
        /// Each panel has a MibelixDataGrid and a MibelixHierarchieGrid on top of each other. This
        /// returns the one that fits the type and, as a side effect, shows it and hides the other,
        /// so even a popup lookup switches the visible grid. Types 2, 3, 6, 7 and 8 map to the data
        /// grid, all others (0, 1, 4, 5, 99) to the hierarchy grid. Any Index other than 1 or 2
        /// maps to panel 3.
        /// </summary>
        private MibelixGridBase GetGrid(int Index, int typ)
        {
            bool isDatagrid=false;
            if (typ == 3 || typ == 2 || typ == 6 || typ == 7 || typ == 8)
                isDatagrid = true;

            if (Index == 1)
            {
                if (isDatagrid)
                {
                    grdDaten1.Visibility = Visibility.Visible;
                    grdDatenHier1.Visibility = Visibility.Hidden;
                    return grdDaten1;
                }
                else
                {
                    grdDaten1.Visibility = Visibility.Hidden;
                    grdDatenHier1.Visibility = Visibility.Visible;
                    return grdDatenHier1;
                }
            } 
            else if (Index == 2)
            {
                if (isDatagrid)
                {
                    grdDaten2.Visibility = Visibility.Visible;
                    grdDatenHier2.Visibility = Visibility.Hidden;
                    return grdDaten2;
                }
                else
                {
                    grdDaten2.Visibility = Visibility.Hidden;
                    grdDatenHier2.Visibility = Visibility.Visible;
                    return grdDatenHier2;
                }
            }

            if (isDatagrid)
            {
                grdDaten3.Visibility = Visibility.Visible;
                grdDatenHier3.Visibility = Visibility.Hidden;
                return grdDaten3;
            }
            else
            {
                grdDaten3.Visibility = Visibility.Hidden;
                grdDatenHier3.Visibility = Visibility.Visible;
                return grdDatenHier3;
            }
        }

        private void UmsExport(bool bClipboard, int UmsID)
        {
            string FilterIndex = "";
            string Params = "";
            // Export is refused with a message while the program is blocked or locked.
            if (Global.Comm.User.State == mibelixCommState.Blockiert || Global.Comm.User.State == mibelixCommState.Gesperrt)
                BralaLia.MsgBox("Um Daten zu exportieren, müssen Sie Ihre BanCo-Version zuerst freischalten!");
            else
            {
                // Without both read rights for all accounts, nothing happens and no message is
                // shown.
                bool bZeigen = BralaLia.Rechte.HasRightAll(BralaLia.mibelixRights.UmsatzschauenAlle) & BralaLia.Rechte.HasRightAll(BralaLia.mibelixRights.KonteninfosLesen);

                if (bZeigen)
                {
                    if (!BralaLia.IsAllowed(BralaLia.mibelixFunctions.ExportAsChipXMLVorhanden, false))
                        Params = ((int)eSubModus.ChipXML).ToString();

                    if (bClipboard)
                        Params = Params + "\0clipboard";

                    // The filter carries the ID of the single transaction to export.
                    FilterIndex = UmsID.ToString();

                    eExportParams tabs = eExportParams.AlleKonten;
                    // For the clipboard the export object is created in Clipboard mode and no
                    // dialog is shown. Otherwise the export dialog opens.
                    if (bClipboard)
                        tabs = eExportParams.Clipboard;

                    MibelixExport f = new MibelixExport(tabs, User.Db, FilterIndex, User.AktivKontoId);//je nach Tab
                    if (!bClipboard)
                        f.ShowDialog();
                }
            }
        }

        private void UmsZahlung(int ID)
        {
            // Loads the transaction by ID and creates a payment from it. If the query does not
            // open or finds no row, nothing happens.
            RecordSet rs = new RecordSet("SELECT * FROM Umsätze WHERE ID = " + ID.ToString(), User.Db);
            if (rs.State() == 1)
            {
                if (! rs.EOF)
                    clsUms.UmsZahlungErstellen(rs, false, true, 0, false);
                rs.Close();
            }
        }

        private void CopyIBAN(int ID)
        {
            string ret;
            // Copies the IBAN of the account to the clipboard. An unknown ID copies nothing.
            KontoDaten k = User.Konten.ItemByID(ID);
            if (k != null)
            {
                ret = k.IBAN;
                MibelixProcs.SetClipboardText(ret);
            }
        }
        
        private void CopyBIC(int ID)
        {
            string ret;
            // Copies the BIC of the account to the clipboard. An unknown ID copies nothing.
            KontoDaten k = User.Konten.ItemByID(ID);
            if (k != null)
            {
                ret = k.BIC;
                MibelixProcs.SetClipboardText(ret);
            }
        }

        private void ZeigeStatus()
        {
            // Refreshes the last-online time and the activation status together.
            tbStatus.Text = "Zuletzt online: " + User.LetzterAbrufDatum;
            zeigeFreischaltung();
        }

        /// <summary>
        /// Warns about every account whose balance lies outside its own limits. Accounts with both
        /// limits blank are skipped. A blank limit is never checked, so a blank limit that parses
        /// to 0 does not cause a warning. For example, a minimum of "-500" with a balance of "-620"
        /// gives the "unterschritten" warning.
        /// </summary>
        private void zeigeHinweise()
        {
            lstHinweise.Items.Clear();
            if (User.IsDemoDaten)
            {
            }
            for (int i = 0; i < User.Konten.Count; i++)
            {
                KontoDaten k = User.Konten.Items[i];
                double MinLimit = MibelixProcs.BetragWert(k.KontoMin);
                double MaxLimit = MibelixProcs.BetragWert(k.KontoMax);
                if (MinLimit == 0 && MaxLimit == 0 && String.IsNullOrWhiteSpace(k.KontoMin) && String.IsNullOrWhiteSpace(k.KontoMax))
                    continue;       // Limits nicht besetzt
                if (!String.IsNullOrWhiteSpace(k.KontoMin))
                if (MinLimit > MibelixProcs.BetragWert(k.Saldo))
                    {
                        string s = "Das Kontolimit für das Konto " + k.KontoName + " wurde unterschritten!";
                        lstHinweise.Items.Add(s);
                    }
                if (!String.IsNullOrWhiteSpace(k.KontoMax))
                if (MaxLimit < MibelixProcs.BetragWert(k.Saldo))
                    {
                        string s = "Das Kontolimit für das Konto " + k.KontoName + " wurde überschritten!";
                        lstHinweise.Items.Add(s);
                    }
            }
            // With no warnings, two standard lines make clear the list is empty on purpose and
            // point to the limit settings.
            if (lstHinweise.Items.Count == 0)
            {
                lstHinweise.Items.Add("Keine aktuellen Hinweise.");
                lstHinweise.Items.Add("Sie können eigene Konto-Limits in der Kontenverwaltung einstellen.");
            }
        }

        #region Events
        #region Grids


        private void grdDatenHier1_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent)
        {
            GridPopup(grdDatenHier1, clickEvent, 1);
        }

        private void grdDatenHier2_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent)
        {
            GridPopup(grdDatenHier2, clickEvent, 2);
        }

        private void grdDatenHier3_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent)
        {
            GridPopup(grdDatenHier3, clickEvent, 3);
        }

        /// <summary>
        /// Builds a new context menu each time from the panel's current type and the first selected
        /// row's ID, or 0 when nothing is selected. The menu is then set on the grid that raised
        /// the request.
        /// </summary>
        private void GridPopup(MibelixGridBase grid, MibelixContextMenu.PopupClickEvent clickEvent, int nr)
        {
            MibelixContextMenu menu = new MibelixContextMenu(clickEvent);
            int row = 0;
            if (grid.SelectedRows.Count > 0)
            {
                row = grid.SelectedRows[0];
            }
            zeigePopupGrid(row, nr, menu);
            grid.CtxMenu = menu.GetContextMenu;
        }
        
        private void grdDaten_PopupClick(string key)
        {
            // Context menu clicks from all panels end up in the shared PopupClick.
            PopupClick(key);
        }
        #endregion

        private void lnkKonto_Click(object sender, RoutedEventArgs e)
        {
            clsHbSubs.NeuesKontoNeueBank(0);
        }

        private void lnkZugang_Click(object sender, RoutedEventArgs e)
        {
            clsPages.NavigateToPage(BralaLia.mibelixPages.Setup);
        }
        #region start

        private void start_MenuClick(string ItemKey, string MenuKey)
        {
            // "refresh" is handled the same way for every dock item.
            if (MenuKey == "refresh")
            {
                Aktualisiere();
            }
            else if (ItemKey == "Konten")
            {
                if (MenuKey == "tabanpassen")
                {
                    grdKonten.ZeigeOptions();
                }
                else if (MenuKey == "tabsuche")
                {
                    grdKonten.SearchKonten();
                }
                else if (MenuKey == "tabexport")
                {
                     grdKonten.ExportCSV();
                }
                else if (MenuKey == "Gruppieren")
                {
                    if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.KontenGruppieren, true))
                    {
                        grdKonten.KontenGruppieren();
                    }
                }
                else if (MenuKey == "Sichtbar")
                {
                    grdKonten.SetSichtbareKonten();
                }

            }
            else if (ItemKey.StartsWith("Daten"))
            {
                // "Daten2" yields 2 from the text after the five-letter prefix. A key that gives
                // no number above 0 is ignored.
                int nr = ItemKey.Substring(5).StringToInt();
                if (nr > 0)
                {
                    // Uses the panel's current type, so the grid made visible here is the one
                    // already showing.
                    MibelixGridBase grid = GetGrid(nr, mGrid[nr]);
                    if (grid != null)
                    {
                        if (MenuKey == "tabanpassen")
                        {
                            grid.ZeigeOptions();
                        }
                        else if (MenuKey == "tabsuche")
                        {
                            grid.Search();
                        }
                        else if (MenuKey == "tabexport")
                        {
                            grid.ExportCSV();
                        }
                        else
                            PopupClick(MenuKey);
                    }
                }
            }
            else if (ItemKey == "Grafik")
            {
                if (MenuKey == "Grafik")
                {
                    // Changing the chart needs the settings function and both read rights for all
                    // accounts. A missing right shows a message, while a missing function gives no
                    // message here.
                    if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.Einstellungen, true))
                    {
                        if (BralaLia.Rechte.HasRightAll(BralaLia.mibelixRights.UmsatzschauenAlle)
                            && BralaLia.Rechte.HasRightAll(BralaLia.mibelixRights.KonteninfosLesen))
                        {
                            uGrafik.GrafikAnpassen();
                        }
                        else
                        {
                            MessageBox.Show("Sie besitzen nicht die nötigen Rechte, um Auswertungen zu erstellen.", "Fehlende Rechte", MessageBoxButton.OK,MessageBoxImage.Exclamation);
                        }
                    }
                }
                else if (MenuKey == "grafikRemove")
                {
                    uGrafik.RemoveFromUebersicht();
                }
                else if (MenuKey == "grafikDelete")
                {
                    uGrafik.DeleteAuswertung();
                }
                else if (MenuKey == "grafikAdd")
                {
                    uGrafik.AddAuswertung();
                }
                else if (MenuKey == "grafikAddNew")
                {
                    uGrafik.NeueAuswertung();
                }
                else if (MenuKey == "grafikOptions")
                {
                    uGrafik.Options();
                }
            }
        }

        /// <summary>
        /// Adds page-specific entries to a dock item's menu. The Tag values are the keys
        /// start_MenuClick handles. Unlike zeigePopupGrid, the Anzeigen submenu here lists every
        /// type, including the one showing. Umsatzvorschau appears only if that function is
        /// allowed.
        /// </summary>
        private void start_MenuOpen(string key, ref ContextMenu conMenu)
        {

            if (key == "Daten1" || key == "Daten2" || key == "Daten3")
            {
                // "Daten3" yields 3 from the text after the five-letter prefix.
                int nr = key.Substring(5).StringToInt();
                conMenu.Items.Add(new Separator());
                MenuItem m1 = new MenuItem { Header = "Anzeigen" };
                conMenu.Items.Add(m1);
                MenuItem mitem = new MenuItem { Header = "Aktuellste Umsätze", Tag = "GridUmsAkt:" + nr.ToString() };
                m1.Items.Add(mitem);
                mitem = new MenuItem { Header = "Offene Aufträge", Tag = "GridAuft:" + nr.ToString() };
                m1.Items.Add(mitem);
                mitem = new MenuItem { Header = "Gesendete Aufträge", Tag = "GridSent:" + nr.ToString() };
                m1.Items.Add(mitem);
                mitem = new MenuItem { Header = "Ungelesene Umsätze", Tag = "GridUmsNeu:" + nr.ToString() };
                m1.Items.Add(mitem);
                mitem = new MenuItem { Header = "Unbekannte Lastschriften", Tag = "GridLast:" + nr.ToString() };
                m1.Items.Add(mitem);
                if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.AbfrageVorschau))
                {
                    mitem = new MenuItem { Header = "Umsatzvorschau", Tag = "GridUmsVor:" + nr.ToString() };
                    m1.Items.Add(mitem);
                }
                mitem = new MenuItem { Header = "Umsätze der letzten x Monate ...", Tag = "GridUmsMon:" + nr.ToString() };
                m1.Items.Add(mitem);
                mitem = new MenuItem { Header = "Daueraufträge", Tag = "GridDauer:" + nr.ToString() };
                m1.Items.Add(mitem);
                mitem = new MenuItem { Header = "Terminüberweisungen", Tag = "GridTermin:" + nr.ToString() };
                m1.Items.Add(mitem);
            }
            else if (key == "Grafik" )
            {
                conMenu.Items.Add(new Separator());

                MenuItem mitem = new MenuItem { Header = "Grafik oder Auswertung ändern", Tag = "Grafik" };
                conMenu.Items.Add(mitem);
                mitem = new MenuItem { Header = "Grafik von der Übersichtsseite entfernen", Tag = "grafikRemove" };
                conMenu.Items.Add(mitem);
                mitem = new MenuItem { Header = "Auswertung mit dieser Grafik löschen", Tag = "grafikDelete" };
                conMenu.Items.Add(mitem);
                conMenu.Items.Add(new Separator());
                mitem = new MenuItem { Header = "Grafik einer gespeicherten Auswertung hinzufügen", Tag = "grafikAdd" };
                conMenu.Items.Add(mitem);
                mitem = new MenuItem { Header = "Neue Grafik hinzufügen und in Auswertungen speichern", Tag = "grafikAddNew" };
                conMenu.Items.Add(mitem);
                conMenu.Items.Add(new Separator());
                mitem = new MenuItem { Header = "Anzeige-Optionen der Grafik ändern", Tag = "grafikOptions" };
                conMenu.Items.Add(mitem);
            }
            else if (key == "Konten")
            {
                conMenu.Items.Add(new Separator());
                MenuItem mitem = new MenuItem { Header = "Sichtbare Konten wählen", Tag = "Sichtbar" };
                conMenu.Items.Add(mitem);
                MenuItem mitem2 = new MenuItem { Header = "Konten gruppieren", Tag = "Gruppieren" };
                conMenu.Items.Add(mitem2);
                conMenu.Items.Add(new Separator());
                conMenu.Items.Add(new MenuItem { Header = "Anzeige aktualisieren", Tag = "refresh" });
            }
        }
        #endregion
        private void LnkArchivUms_Click(object sender, RoutedEventArgs e)
        {
            clsPages.NavigateToPage(BralaLia.mibelixPages.Umsaetze);
        }

        private void LnkArchivClose_Click(object sender, RoutedEventArgs e)
        {
            Global.MainWin.ArchivClose();
        }

        private void Start_Change(string Key, string Changed)
        {
            // When the chart element is shown again it is regenerated, because its height depends
            // on the current layout.
            if (Key == "Grafik")
                if (Changed == "show")
                {
                    GeneriereChart();
                }
        }

        private void GrdDatenHier1_GridHotKey(string Key)
        {
            // The "G" hot key marks the current row's transaction as read. GetRowData returns the
            // row's transaction ID, despite the variable name.
            if (Key == "G")
            {
                int row = grdDatenHier1.GetRowData(grdDatenHier1.Row);
                clsUms.MarkAsRead(row);
            }
        }

        private void GrdDatenHier2_GridHotKey(string Key)
        {
            if (Key == "G")
            {
                int row = grdDatenHier2.GetRowData(grdDatenHier2.Row);
                clsUms.MarkAsRead(row);
            }
        }

        private void GrdDatenHier3_GridHotKey(string Key)
        {
            if (Key == "G")
            {
                int row = grdDatenHier3.GetRowData(grdDatenHier3.Row);
                clsUms.MarkAsRead(row);
            }
        }

        private void lnkVorlageSpeichern_Click(object sender, RoutedEventArgs e)
        {
            start.SaveAsEigeneVorlage();
        }

        private void MibelixPageBase_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Link texts shrink with the page width: below 650 they are single words, below 900
            // the save link gets a medium text, and from 900 up it gets the full text. For
            // example, a width of 800 shows "Als Vorlage speichern".
            if (e.NewSize.Width < 650)
            {
                lnkAnpassen.Inlines.Clear();
                lnkAnpassen.Inlines.Add("Anpassen");
                lnkVorlageSpeichern.Inlines.Clear();
                lnkVorlageSpeichern.Inlines.Add("Speichern");
            }
            else if (e.NewSize.Width < 900)
            {
                lnkAnpassen.Inlines.Clear();
                lnkAnpassen.Inlines.Add("Übersichtsseite anpassen");
                lnkVorlageSpeichern.Inlines.Clear();
                lnkVorlageSpeichern.Inlines.Add("Als Vorlage speichern");
            }
            else
            {
                lnkAnpassen.Inlines.Clear();
                lnkAnpassen.Inlines.Add("Übersichtsseite anpassen");
                lnkVorlageSpeichern.Inlines.Clear();
                lnkVorlageSpeichern.Inlines.Add("Aktuelle Ansicht als eigene Vorlage speichern");
            }
        }

        public void StartAnpassen()
        { 
            Log.Add("pageUebersicht: StartAnpassen");
           // The page is rebuilt only if the customisation dialog reports a change. Setting Cursor
           // to null afterwards returns to the inherited cursor.
           if (start.Anpassen(User.Konten, User.Db))
            {
                this.Cursor = Cursors.Wait;
                clsPages.Refresh(BralaLia.mibelixPages.aUebersicht);
                zeigeDaten();
                this.Cursor = null;
            }
        }

        private void start_Resize(MibelixDockItem item)
        {
            // Resizes before loading has finished are ignored. The chart gets the dock item's
            // height minus 40.
            if (mbLoaded)
            {
                if (item.Key == "Grafik")
                {
                    double height = item.ActualHeight - 40;
                    uGrafik.SetHeight(height);
                }
            }
        }

        private void uGrafik_AuswertungChanged(string ToolTip)
        {
            // The chart item's title shows the text passed with each change of the chart's
            // analysis.
            start.ItemByKey("Grafik").Title = ToolTip;
        }
        #endregion
    }
}
