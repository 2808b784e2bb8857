/*
 * Sets up and runs a reporting wizard window, or runs a report without showing the wizard,
 * depending on which constructor is called. Every constructor writes into static fields of Global,
 * such as gAusw, gChart, gDB, gKonten, gModus and gResult, and the public properties below only
 * read those fields back. Because of this, any two instances share one report state, and the last
 * constructor to run decides it. Connection-based constructors go through DoAuswertung, which
 * picks a load, start, change or new path from sParam and then usually calls Init. Init fills the
 * page objects and registers this window as Global.gfrmAusw. Later, SetAuswertung adds the wizard
 * pages for the chosen variant, and Window_Closed resets the shared state.
 */
using System;
using System.Configuration.Assemblies;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using Mibelix.Banco.Controls;
using Mibelix.Banco.Db;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Wizard;

namespace Mibelix.Banco.Auswertung
{
    /// <summary>
    /// Interaction logic for BraneRel.xaml
    /// </summary>
    public partial class BraneRel : Window, IDisposable
    {
        /// <summary>
        /// The seven page fields are created together by InitialiseTabItems, added to wiz as pages
        /// by SetAuswertung and closed one by one in Window_Closed. Some constructors create only a
        /// few of them.
        /// </summary>
        public Auswahl a;
        public Konto k;
        public Optionen o;
        public Spalte s;
        public Variante v;
        public Vorschau vo;
        public Zeitraum z;
        /// <summary>
        /// Report id passed in by the id-taking constructors; DoAuswertung copies it into the new
        /// Global.gAusw.ID, and the load and start paths use it. It stays 0 for constructors that
        /// take no id.
        /// </summary>
        private int mAuswID = 0;

        public BraneRel() { }

        /// <summary>
        /// Shows the wizard for an existing report. A non-empty Name replaces the report's name,
        /// and bStart chooses Start or Load mode before SaveAuswertung(true) runs.
        /// </summary>
        public BraneRel(AuswData ausw, bool bStart, string Name)
        {
            InitializeComponent();
            Global.gAusw = ausw;
            if (!string.IsNullOrEmpty(Name))
                Global.gAusw.Name = Name;
            Global.gModus = bStart ? Global.eModus.Start : Global.eModus.Load;
            Global.gResult = false;

            Global.SaveAuswertung(true);
        }

        /// <summary>
        /// Same as the previous constructor, but also makes the passed chart the shared
        /// Global.gChart.
        /// </summary>
        public BraneRel(AuswData ausw, bool bStart, string Name, MibelixChart chart)
        {
            InitializeComponent();
            Global.gAusw = ausw;
            Global.gChart = chart;
            if (!string.IsNullOrEmpty(Name))
                Global.gAusw.Name = Name;
            Global.gModus = bStart ? Global.eModus.Start : Global.eModus.Load;
            Global.gResult = false;

            Global.SaveAuswertung(true);
        }

        /// <summary>
        /// Runs SaveAuswertung(false) in SaveSitzung mode and then closes the window at once, so
        /// the wizard is never shown for this call.
        /// </summary>
        public BraneRel(AuswData ausw)
        {
            InitializeComponent();
            Global.gAusw = ausw;
            Global.gModus = Global.eModus.SaveSitzung;
            Global.gResult = false;

            Global.SaveAuswertung(false);
            Close();
        }

        /// <summary>
        /// Opens a new report with a fresh chart. bInitChart is true, so once Init has built the
        /// preview page, that page's chart replaces this fresh one in Global.gChart.
        /// </summary>
        public BraneRel(Connection db)
        {
            Global.gChart = new MibelixChart();
            Global.gChart.ChartTypeAsInt = 0;
            Global.gbLoad = true;
            Global.gResult = false;
            DoAuswertung(db, "", Global.gChart, true);
        }

        /// <summary>
        /// With bInitChart true and sParam empty, the trace is as follows. Init keeps the passed
        /// konten because Global.gKonten is not null, so the accounts are not loaded again. The
        /// mode ends as Normal, and then gChart is switched from the passed chart to vo.aChart.
        /// </summary>
        public BraneRel(Connection db, MibelixKonten konten, MibelixChart chart,
            bool bStart = false)
        {
            Global.gChart = chart;
            Global.gChart.ChartTypeAsInt = 0;
            Global.gKonten = konten;
            Global.gbLoad = true;
            Global.gResult = false;
            DoAuswertung(db, "", Global.gChart, true, bStart, konten);
        }

        public BraneRel(Connection db, MibelixKonten konten)
        {
            Global.gChart = new MibelixChart();
            Global.gChart.ChartTypeAsInt = 0;
            Global.gKonten = konten;
            Global.gbLoad = true;
            Global.gResult = false;
            DoAuswertung(db, "", Global.gChart, true, false, konten);
        }

        /// <summary>
        /// A non-empty sParam other than the fixed keywords is treated as a saved parameter string,
        /// and the wizard opens in Change mode.
        /// </summary>
        public BraneRel(Connection db, string sParam, int ID)
        {
            Global.gbLoad = true;
            Global.gChart = new MibelixChart();
            Global.gChart.ChartTypeAsInt = 0;
            mAuswID = ID;
            Global.gResult = false;
            DoAuswertung(db, sParam, Global.gChart, true);
        }

        public BraneRel(Connection db, string sParam, int ID, bool bStart)
        {
            Global.gbLoad = true;
            Global.gChart = new MibelixChart();
            Global.gChart.ChartTypeAsInt = 0;
            mAuswID = ID;
            Global.gResult = false;
            DoAuswertung(db, sParam, Global.gChart, true, bStart);
        }

        /// <summary>
        /// Loads report ID without the full wizard. Only the a, z and vo pages are created before
        /// the "Load" path runs, and then the window is closed.
        /// </summary>
        public BraneRel(Connection db, int ID)
        {
            Global.gbLoad = true;
            Global.gChart = new MibelixChart();
            Global.gChart.ChartTypeAsInt = 0;
            mAuswID = ID;
            Global.gResult = false;
            Global.gfrmAusw = this;
            a = new Auswahl();
            z = new Zeitraum();
            vo = new Vorschau();

            DoAuswertung(db, "Load", Global.gChart);
            Close();
        }

        /// <summary>
        /// The pages are created before DoAuswertung calls InitializeComponent, so
        /// InitialiseTabItems may find wiz still null and skip copying its Owner.
        /// </summary>
        public BraneRel(Connection db, string sParam, MibelixChart mChart, int ID)
        {
            Global.gbLoad = true;
            InitialiseTabItems();
            mAuswID = ID;
            Global.gResult = false;
            DoAuswertung(db, sParam, mChart);
        }

        /// <summary>
        /// Passes the caller's account list through, so Init does not reload the accounts from the
        /// database.
        /// </summary>
        public BraneRel(Connection db, string sParam, MibelixChart mChart, int ID, MibelixKonten konten)
        {
            Global.gbLoad = true;
            InitialiseTabItems();
            mAuswID = ID;
            Global.gKonten = konten;
            Global.gResult = false;
            DoAuswertung(db, sParam, mChart, false, false, konten);
        }

        /// <summary>
        /// Always runs DoAuswertung with bStart true.
        /// </summary>
        public BraneRel(Connection db, string sParam, MibelixChart mChart, int ID, MibelixKonten konten, bool Start)
        {
            Global.gbLoad = true;
            InitialiseTabItems();
            mAuswID = ID;
            Global.gKonten = konten;
            Global.gResult = false;
            DoAuswertung(db, sParam, mChart, false, true, konten);
        }

        /// <summary>
        /// Opens an existing report for editing. The pages are created first so that the preview
        /// page's chart can become Global.gChart. Change mode together with bOK true makes Init
        /// take its restore branch. Init(false) is used so the pages created here are not replaced.
        /// </summary>
        public BraneRel(AuswData ausw, Connection db)
        {
            Global.gbLoad = false;
            Global.gResult = false;
            InitializeComponent();
            InitialiseTabItems();
            Global.gAusw = ausw;
            Global.gDB = db;
            Global.gChart = vo.aChart;
            Global.gChart.ChartTypeAsInt = 0;
            Global.gChart.WithoutGradient = true;
            Global.gModus = Global.eModus.Change;
            Global.bOK = true;
            Global.gbLoad = true;
            Init(false);
        }

        /// <summary>
        /// Budget load with no wizard. gbBudget is set to true, gResult holds the return value of
        /// clsLoad.LoadAuswertung(data), and the window closes.
        /// </summary>
        public BraneRel(string data, bool bBudget, Connection db, MibelixKonten konten)
        {
            Global.gbLoad = true;
            Global.gDB = db;
            Global.gAusw = new AuswData();
            Global.gKonten = konten;
            SetParameters();
            Global.gbBudget = true;
            Global.sCurUserPath = BralaLia.GetSetting(BralaLia.mibelixSettings.MibelixBmpPath) + "BanCo.log";
            Global.gResult = clsLoad.LoadAuswertung(data);
            Close();
        }

        /// <summary>
        /// Only the "Farbe" value opens the colour dialog. Any other value just closes the window,
        /// with Result still false.
        /// </summary>
        public BraneRel(string farbe, AuswData data)
        {
            Global.gResult = false;
            if (farbe == "Farbe")
            {
                InitializeComponent();
                Global.gfrmAusw = this;
                Global.gAusw = data;
                var frm = new Farbe();
                frm.SetWizard = Global.gfrmAusw.wiz;
                frm.ShowDialog();
                // Colours are read again from Global.gDB only when the dialog returns true, and
                // only then is the result reported as true. Cancelling or closing the dialog
                // leaves both unchanged.
                if (frm.DialogResult.HasValue && frm.DialogResult.Value)
                {
                    BralaLia.Farben.LeseFarben(Global.gDB);
                    Global.gResult = true;
                }
            }

            Close();
        }

        /// <summary>
        /// Calculates and shows the chart directly, with no pages. ZeigeChart's second argument is
        /// true only when the current mode is Start.
        /// </summary>
        public BraneRel(AuswData data, MibelixChart mChart)
        {
            Global.gbLoad = true;
            Global.gAusw = data;
            Global.gChart = mChart;
            SetParameters();
            if (Berechnung.DoAuswertung(false))
            {
                Chart.ZeigeChart(true, Global.gModus == Global.eModus.Start, 1, 0, false, null, Global.gChart);
                Global.gResult = true;
            }
            else
                Global.gResult = false;
        }

        public BraneRel(AuswData data, MibelixChart mChart, Connection Db)
        {
            Global.gbLoad = true;
            Global.gAusw = data;
            Global.gChart = mChart;
            Global.gDB = Db;
            Global.gbBudget = false;
            SetParameters();
            // Global.gfrmAusw points to this window only while a temporary Auswahl page runs
            // GetAll(false). The page is then closed and the reference cleared before the
            // calculation starts.
            Global.gfrmAusw = this;
            a = new Auswahl();
            a.GetAll(false);
            a.Close();
            Global.gfrmAusw = null;
            if (Berechnung.DoAuswertung(false))
            {
                Chart.ZeigeChart(true, Global.gModus == Global.eModus.Start, 1, 0, false, null, Global.gChart);
                Global.gResult = true;
            }
            else
                Global.gResult = false;
        }

        /// <summary>
        /// Comparison variant: true is passed to Berechnung.DoAuswertung, and Vergleich is passed
        /// on to ZeigeChart.
        /// </summary>
        public BraneRel(AuswData data, MibelixChart mChart, Connection Db, bool Vergleich)
        {
            Global.gbLoad = true;
            Global.gAusw = data;
            Global.gChart = mChart;
            Global.gDB = Db;
            Global.gbBudget = false;
            SetParameters();
            Global.gfrmAusw = this;
            a = new Auswahl();
            a.GetAll(false);
            a.Close();
            Global.gfrmAusw = null;
            if (Berechnung.DoAuswertung(true))
            {
                Chart.ZeigeChart(true, Global.gModus == Global.eModus.Start, 1, 0, Vergleich, null, Global.gChart);
                Global.gResult = true;
            }
            else
                Global.gResult = false;
        }

        /// <summary>
        /// async void, so callers cannot await it or catch its exceptions. The call after the setup
        /// runs on a thread-pool thread through Task.Run.
        /// </summary>
        public async void DoWork(Connection db, string sParam, MibelixChart mChart, int ID)
        {
            Global.gbLoad = true;
            InitialiseTabItems();
            mAuswID = ID;
            Global.gResult = false;
            await Task.Run(() => DoAuswertungAsync(db, sParam, mChart));
        }

        /// <summary>
        /// Forces a full garbage collection and blocks until pending finalizers have run; it clears
        /// no field itself.
        /// </summary>
        public void Dispose()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// Reads and writes the shared Global.gbBudget flag, not a per-window value.
        /// </summary>
        public bool Budget
        {
            get => Global.gbBudget;
            set => Global.gbBudget = value;
        }

        public Controls.Charts.DataContainerBanco GetChartData
        {
            get => Global.gDC;
        }


        /// <summary>
        /// Shared body of the connection-based constructors. It always starts from a new AuswData
        /// carrying mAuswID and sets gKonten to the account list passed by the constructor, or
        /// clears it when none was passed so Init fills it from the database.
        /// </summary>
        private void DoAuswertung(Connection db, string sParam, MibelixChart mChart, bool bInitChart = false,
            bool bStart = false, MibelixKonten konten = null)
        {
            InitializeComponent();

            Global.Cancel = false;

            Global.gDB = db;

            Global.gAusw = new AuswData();
            Global.gKonten = konten;
            Global.gAusw.ID = mAuswID;

            Global.gbBudget = false;
            SetParameters();
            Global.sCurUserPath = BralaLia.GetSetting(BralaLia.mibelixSettings.MibelixBmpPath) + "BanCo.log";
            if (mChart != null)
                Global.gChart = mChart;
            else
            {
                Global.gChart = new MibelixChart();
                Global.gChart.ChartTypeAsInt = 0;
            }

            if (sParam == "LoadStart")
            {
                Global.gChart = mChart;
                Global.gChart.WithoutGradient = true;
                if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.currEinstChart))
                    BralaLia.Farben.LeseFarben(Global.gDB);
                Global.Busy = true;
                bool bLoad = StartAuswertung.ShowStartAuswertung(0, Global.gChart);
                Global.Busy = false;
                Global.WriteProtokoll("StartAuswertung Laden: " + (bLoad == true ? "erfolgreich" : "nicht erfolgreich"));
            }
            else if (sParam == "ChangeStart")
            {
                Global.gChart.ChartTypeAsInt = 0;
                Global.gChart.WithoutGradient = true;
                StartAuswertung.ChangeStartAuswertung();
                Global.gKonten = null;
                Init();
                Global.gfrmAusw.vo.GetLookAndFeel();
            }
            else if (sParam == "Load")
            {
                bInitChart = false;
                Global.gChart = mChart;
                Global.gChart.WithoutGradient = true;
                if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.currEinstChart))
                    BralaLia.Farben.LeseFarben(Global.gDB);
                if (bStart)
                {
                    Global.gModus = Global.eModus.Start;
                    StartAuswertung.ShowStartAuswertung(mAuswID, Global.gChart);
                }
                else
                {
                    Global.gModus = Global.eModus.Load;
                    clsLoad.LoadAuswertung(mAuswID, Global.gChart);
                }
            }
            else if (sParam == "")
            {
                Init();
                if (bStart)
                {
                    v.rbEmpfBuch.IsEnabled = false;
                    v.rbKatBuch.IsEnabled = false;
                }
            }
            else
            {
                Global.gfrmAusw = this;
                Global.gChart.ChartTypeAsInt = 0;
                Global.gChart.WithoutGradient = true;
                Global.FillParameters(sParam);
                if (bStart)
                    Global.gModus = Global.eModus.ChangeStart;
                else
                    Global.gModus = Global.eModus.Change;
                Global.bOK = true;
                Init();
                Global.gfrmAusw.vo.GetLookAndFeel();
            }

            if (bInitChart)
            {
                Global.gChart = vo.aChart;
            }
        }

        private void DoAuswertungAsync(Connection db, string sParam, MibelixChart mChart, bool bInitChart = false) { }


        private void GoBack()
        {
        }

        /// <summary>
        /// Returns the Source table of the shared report's cData, so gAusw must be set when this is
        /// read.
        /// </summary>
        public DataTable Data
        {
            get => Global.gAusw.cData.GetData(DataTableType.Source);
        }

        public AuswData AuswertungData
        {
            get => Global.gAusw;
            set => Global.gAusw = value;
        }

        /// <summary>
        /// Returns Global.gAuswData, which is separate from the AuswData object exposed by
        /// AuswertungData.
        /// </summary>
        public string AuswData
        {
            get => Global.gAuswData;
        }

        /// <summary>
        /// True only after Finish, a successful load or calculation, or a confirmed colour dialog;
        /// Close and cancel paths leave it false.
        /// </summary>
        public bool Result
        {
            get => Global.gResult;
        }

        public bool IsCanceled
        {
            get => Global.Cancel;
        }

        public string Titel
        {
            get => Global.gAusw.Titel;
        }

        public AuswData Auswertung
        {
            get => Global.gAusw;
        }

        public AuswDataTable DataTbl
        {
            get => Global.gAusw.cData;
        }

        #region GetChart/SetChart

        public MibelixChart GetChart()
        {
            return Global.gChart;
        }

        public void SetChart(MibelixChart c)
        {
            Global.gChart = c;
        }

        #endregion

        /// <summary>
        /// Clears only the shared report; chart, accounts and form references stay set.
        /// </summary>
        public void CloseGlobals()
        {
            Global.gAusw = null;
        }

        /// <summary>
        /// gbLoad is false while the pages are constructed and set back to true afterwards, so it
        /// marks the construction phase for any code that reads it.
        /// </summary>
        private void InitialiseTabItems()
        {
            Global.gbLoad = false;
            a = new Auswahl();
            k = new Konto();
            o = new Optionen();
            s = new Spalte();
            v = new Variante();
            vo = new Vorschau();
            z = new Zeitraum();
            // Row virtualization is turned off for the preview grid.
            vo.grdAusw.RowVirtualization = false;
            Global.gbLoad = true;
            if (wiz != null)
                Owner = wiz.Owner;
        }

        /// <summary>
        /// Needs wiz, gAusw and gDB to be set and the page objects to exist, either created here or
        /// by the caller when InitItems is false.
        /// </summary>
        private void Init(bool InitItems = true)
        {
            if (InitItems)
                InitialiseTabItems();

            // Selected rows use the wizard's marked-row colour, both while the grid has focus and
            // after it loses focus.
            Resources[SystemColors.HighlightBrushKey] = wiz.GridColors.ZeileMarkiert;
            Resources[SystemColors.InactiveSelectionHighlightBrushKey] = wiz.GridColors.ZeileMarkiert;

            MaxWidth = wiz.MaxWidth;
            MaxHeight = wiz.MaxHeight;
            k.grdKonten.DataContext = wiz.GridColors;
            wiz.SetGridColors(k.grdKonten);
            k.grdKonten.RowHeight = wiz.RowHeight();
            k.grdKonten.CanUserResizeColumns = false;
            vo.SetChart();
            a.FillKostenstelle();


            // Each call adds another subscription to the Close and Finish handlers.
            wiz.BtnCloseClicked += OnWizardCloseClick;
            wiz.BtnFinishClicked += OnWizardFinishClick;

            a.tvKat.Background = AldaTraSettings.Background;
            a.tvKat.BorderBrush = AldaTraSettings.Foreground;





            Global.gbBudget = false;
            // This window becomes the shared form reference that other code reads through
            // Global.gfrmAusw, and a new record set replaces Global.rsUms.
            Global.gfrmAusw = this;
            Global.rsUms = new RecordSet();
            if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.currEinstChart)) BralaLia.Farben.LeseFarben(Global.gDB);
            // The collapse state read here from the user settings is written back in
            // OnWizardFinishClick.
            Global.bAufgeklappt = BralaLia.Serializer.CurUser.Option.Setting.AuswKatZuklappen;

            // Only the Variante page is added here. SetAuswertung keeps this first page and adds
            // the other pages to suit the chosen variant.
            wiz.AddPage("Variante", v, "");

            // Accounts are loaded from the database only when no constructor has supplied them.
            if (Global.gKonten == null)
            {
                Global.gKonten = new MibelixKonten();
                Global.gKonten.Fill(Global.gDB);
            }

            k.FillKontoGrid();

            // Outside the two change modes, KontoID is reset to -1 before the earliest selectable
            // date is looked up for it.
            if (Global.gModus == Global.eModus.ChangeStart || Global.gModus == Global.eModus.Change)
            {
            }
            else
            {
                Global.gAusw.KontoID = -1;
            }

            z.dtVon.DisplayDateStart = Global.GetFirstDateForKonto(Global.gAusw.KontoID);
            z.dtBis.DisplayDateStart = z.dtVon.DisplayDateStart;
            // Both minimum dates come from the Von picker, and DisplayDateStart must hold a value
            // here.
            Global.gMinDateVon = z.dtVon.DisplayDateStart.Value;
            Global.gMinDateBis = z.dtVon.DisplayDateStart.Value;

            o.chkSaldo.IsChecked = BralaLia.Flag.AuswBuchDetailSaldo;
            a.chkUnterkat.IsChecked = BralaLia.Flag.AuswParentKat;

            // Restore branch: bOK and a change mode were set by the editing paths, so the saved
            // variant, name, dates, options, accounts and selection are copied into the pages.
            if (Global.bOK && (Global.gModus == Global.eModus.ChangeStart || Global.gModus == Global.eModus.Change))
            {
                v.SelectVariante(Global.gAusw.Variante);

                vo.txtAuswName.Text = Global.gAusw.Name != null ? Global.gAusw.Name : "";
                z.dtBis.DisplayDate = Global.gAusw.dBis;
                z.dtBis.SelectedDate = Global.gAusw.dBis;
                z.dtVon.DisplayDate = Global.gAusw.dVon;
                z.dtVon.SelectedDate = Global.gAusw.dVon;
                z.SetDarstellung();
                o.SetOptions();

                k.SetKonten2();
                // Category variants restore the category selection and recipient variants restore
                // the recipient selection, each only when one was saved. Other variants restore
                // nothing here.
                switch (Global.gAusw.Variante)
                {
                    case Global.eVariante.KategorieVergleich:
                    case Global.eVariante.KategorieUmsätze:
                    case Global.eVariante.KategorieEmpfänger:
                        if (Global.gAusw.AuswahlIDs != null)
                            a.SetAuswahl();
                        break;
                    case Global.eVariante.EmpfängerVergleich:
                    case Global.eVariante.EmpfängerUmsätze:
                    case Global.eVariante.EmpfängerKategorie:
                        if (Global.gAusw.AuswahlEmpf != null)
                            a.SetEmpfAuswahl();
                        break;
                }

                Global.SetChartLookAndFeel();
                Global.gfrmAusw.vo.chkColPcnt.IsChecked = Global.gAusw.colPcnt;
                Global.gfrmAusw.vo.chkColSumme.IsChecked = Global.gAusw.colSumme;
            }
            else
            {
                Global.gModus = Global.eModus.Normal;
                Global.gAusw.dVon = z.ctlBereich.DatumVonAsDate;
                Global.gAusw.dBis = z.ctlBereich.DatumBisAsDate;
                v.SetVariante(Global.eVariante.EinAus);
                z.rbMonth.IsChecked = true;
                z.dtBis.DisplayDate = DateTime.Now;
                z.dtBis.SelectedDate = DateTime.Now;
                z.dtVon.DisplayDate = DateTime.Now;
                z.dtVon.SelectedDate = DateTime.Now;
                z.rbBereich.IsChecked = true;
                Global.gfrmAusw.vo.chkColPcnt.IsChecked = BralaLia.Flag.AuswHidePcntCol;
                Global.gfrmAusw.vo.chkColSumme.IsChecked = BralaLia.Flag.AuswHideSummeCol;
            }

            // Appends the mode suffix to the title, for example ": Ändern" in Change mode; in
            // Normal mode nothing is appended.
            Title +=  GetModusAsString();
        }

        /// <summary>
        /// Load, Normal and any other mode not listed get an empty suffix.
        /// </summary>
        private string GetModusAsString()
        {
            switch (Global.gModus)
            {
                case Global.eModus.Start:
                    return ": Start";
                case Global.eModus.Change:
                    return ": Ändern";
                case Global.eModus.ChangeStart:
                    return ": Start anpassen";
                case Global.eModus.Auswahl:
                    return ": Auswahl";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Assumes Global.gAusw is already assigned, which each caller does first.
        /// </summary>
        private void SetParameters()
        {
            Global.gAusw.NullAnzeigen = false;
        }

        private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            string msg = "Ein Fehler ist aufgetreten:\n" + e.Exception.ToString();
            MessageBox.Show(msg, "Auswertung-Assistent", MessageBoxButton.OK, MessageBoxImage.Error);
            // Marking the exception as handled lets the dispatcher keep running after the message
            // box.
            e.Handled = true;
        }

        #region Wizard

        /// <summary>
        /// Clears chart and report, then runs the close cleanup directly without closing the
        /// window.
        /// </summary>
        public void DoClose()
        {
            Global.gChart = null;
            Global.gAusw = null;
            Window_Closed(null, null);
        }

        private void OnWizardCloseClick(object sender, EventArgs e)
        {
            Global.gResult = false;
            Close();
        }

        /// <summary>
        /// Serializes the current parameters into the report's Einstellung before closing, so that
        /// callers reading Result true also get the settings.
        /// </summary>
        private void OnWizardFinishClick(object sender, EventArgs e)
        {
            Global.gResult = true;
            Global.gAusw.Einstellung = Global.GetDataFromParameters(true);
            BralaLia.Serializer.CurUser.Option.Setting.AuswKatZuklappen = Global.bAufgeklappt;

            Close();
        }

        #endregion

        /// <summary>
        /// Removing all but the first page keeps the Variante page. For example, KategorieUmsätze
        /// gives Variante, Konto, Auswahl, Zeitraum, Optionen and Vorschau with the Darstellung
        /// panel hidden, while Kontostand gives the same list without Auswahl.
        /// </summary>
        public void SetAuswertung()
        {
            wiz.RemoveAllButFirstPage();
            switch (Global.gAusw.Variante)
            {
                case Global.eVariante.EinAus:
                case Global.eVariante.Kontostand:
                case Global.eVariante.Ein:
                case Global.eVariante.Aus:
                    wiz.AddPage("Konto", k, "");
                    wiz.AddPage("Zeitraum", z, "");
                    wiz.AddPage("Optionen", o, "");
                    wiz.AddPage("Vorschau", vo, "");
                    z.spDarstellung.Visibility = Visibility.Visible;
                    break;
                case Global.eVariante.KategorieUmsätze:
                case Global.eVariante.EmpfängerUmsätze:
                case Global.eVariante.Umsätze:

                    wiz.AddPage("Konto", k, "");
                    wiz.AddPage("Auswahl", a, "");
                    wiz.AddPage("Zeitraum", z, "");
                    wiz.AddPage("Optionen", o, "");
                    wiz.AddPage("Vorschau", vo, "");
                    // The selection grid is filled only for variants that show the Auswahl page.
                    a.FillGrid();
                    z.spDarstellung.Visibility = Visibility.Hidden;
                    break;
                default:
                    wiz.AddPage("Konto", k, "");
                    wiz.AddPage("Auswahl", a, "");
                    wiz.AddPage("Zeitraum", z, "");
                    wiz.AddPage("Optionen", o, "");
                    wiz.AddPage("Vorschau", vo, "");
                    a.FillGrid();
                    z.spDarstellung.Visibility = Visibility.Visible;
                    break;
            }

            SetOptions();
        }

        /// <summary>
        /// Kontostand hides the single-account option. Variants outside the four account-based ones
        /// hide both checkboxes and the column panel, and nothing here makes that panel visible
        /// again.
        /// </summary>
        private void SetOptions()
        {
            switch (Global.gAusw.Variante)
            {
                case Global.eVariante.EinAus:
                    o.chkUmbuch.Visibility = Visibility.Visible;
                    o.chkEinzelKto.Visibility = Visibility.Visible;
                    break;
                case Global.eVariante.Kontostand:
                    o.chkUmbuch.Visibility = Visibility.Visible;
                    o.chkEinzelKto.Visibility = Visibility.Collapsed;
                    break;
                case Global.eVariante.Ein:
                case Global.eVariante.Aus:
                    o.chkUmbuch.Visibility = Visibility.Visible;
                    o.chkEinzelKto.Visibility = Visibility.Visible;
                    break;
                default:
                    o.chkUmbuch.Visibility = Visibility.Collapsed;
                    o.chkEinzelKto.Visibility = Visibility.Collapsed;
                    o.spSpalten.Visibility = Visibility.Collapsed;
                    break;
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // An exception from closing any page is swallowed, so the mode, record sets and form
            // reference below are still reset.
            try
            {
                a.Close();
                z.Close();
                vo.Close();
                k.Close();
                o.Close();
                s.Close();
                v.Close();
            }
            catch { }

            Global.gModus = Global.eModus.Normal;
            // Record sets are closed only when they exist and report a state above zero.
            if (Global.rsUms != null && Global.rsUms.State() > 0)
                Global.rsUms.Close();
            if (Global.rsZus != null && Global.rsZus.State() > 0)
                Global.rsZus.Close();
            Global.gfrmAusw = null;
        }
    }
}
