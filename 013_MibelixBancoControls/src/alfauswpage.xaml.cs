/*
 * Shows one saved evaluation (an AuswData with its computed cData) in one of three ways: as a
 * table in grdData, as a table in the hierarchical grdKats, or as a chart whose model _Chart is
 * hosted by the mChart control. A details grid lists the bookings behind the selected table cell.
 * The constructor picks the grid from the variant, then takes either the booking-list path through
 * ShowAuswertungUms or the normal path through FillGrid and the chart. When options change,
 * SetNewData copies the controls into mAuswData and RedoAuswertung has BraneRel recompute, then
 * refills grids and chart. The flag mbDoEvents mutes option handlers while code sets controls, and
 * mbLoaded keeps RefreshChart idle until the control has loaded.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using Mibelix.Banco.Auswertung;
using Mibelix.Banco.Controls.Charts;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Serialize;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using System.Collections.Generic;
using Mibelix.Banco.DockControls;

namespace Mibelix.Banco.Controls
{
  public partial class MibelixAuswPage : UserControl
  {
    #region Delegates
    /// <summary>
    /// Raised by KatsGridClicked and grdDetails_GridDblClicked with the clicked row, a row count
    /// each sender computes from its grid's row data, and the booking ID taken from the row data.
    /// </summary>
    public delegate void ShowUmsDetailsEventHandler(int Row, int Rows, int ID);
    /// <summary>
    /// Raised by RedoAuswertung after a successful recompute, with this page's mIndex and the new
    /// VariantenString.
    /// </summary>
    public delegate void AuswertungChangedEventHandler(int Index, string ToolTip);
    /// <summary>
    /// Raised through PopupShow; Details is true only when the details grid asked for the menu.
    /// </summary>
    public delegate void PopupDel(MibelixContextMenu.PopupClickEvent clickEvent, bool Details);
    public delegate void PopupClickEvent(string key);
    public event ShowUmsDetailsEventHandler ShowUmsDetails;
    public event AuswertungChangedEventHandler AuswertungChanged;
    public event PopupDel Popup;
    public event PopupClickEvent PopupClick;
    /// <summary>
    /// Raised from grdData_SizeChanged with the value of the SplitterPos getter.
    /// </summary>
    public event SplitterDragCompletedEventHandler SplitterDragCompleted;
    public delegate void SplitterDragCompletedEventHandler(double dH);
    #endregion
    #region private Members
    public object auswParent;
    /// <summary>
    /// Chart model; the mChart host shows it only after RefreshChart hands it over with SetChild,
    /// so each replacement of _Chart has to be followed by a refresh.
    /// </summary>
    MibelixChart _Chart = null;
    private Mibelix.Banco.Db.Connection mDB;
    /// <summary>
    /// Settings and computed data of the evaluation; row 0 of cData holds the column titles, so
    /// table row r maps to cData row r + 1.
    /// </summary>
    private AuswData mAuswData = null;
    private DataTable mDT = null;
    private MibelixKonten mKto;
    private MibelixKategorien mKategorien;
    /// <summary>
    /// Position of this page, passed back unchanged in AuswertungChanged.
    /// </summary>
    private int mIndex = 0;
    /// <summary>
    /// Details-grid rows (the empty separator and the Summe row) that DetailsGridLoaded paints;
    /// GridClicked rebuilds the list on each fill.
    /// </summary>
    private List<int> lBoldRows = new List<int>();
    /// <summary>
    /// While false, the chart and option handlers return at once; SetOptions and RedoAuswertung
    /// clear it while they set controls, so their combo selection changes do not rebuild the chart
    /// halfway.
    /// </summary>
    private bool mbDoEvents = true;
    /// <summary>
    /// True when the variant name contains "Umsätze" at a position above 0; the page then shows
    /// only grdKats, and chkMonth and Aktualisieren skip DoVergleichVerlauf.
    /// </summary>
    private bool _isUms = false;
    /// <summary>
    /// RefreshChart and bereich_SelectionChanged do nothing while this is false; UserControl_Loaded
    /// sets it, and ReloadAfterChange and chkMonth_Click clear it around a rebuild.
    /// </summary>
    private bool mbLoaded = false;
    /// <summary>
    /// Set true by a click or menu in the details grid, false by grdData and grdKats clicks or a
    /// grdData menu; Drucken, ExportCSV and ShowPopup use it to pick grdDetails.
    /// </summary>
    private bool _Details = false;
    private string _LastBereich = "";
    /// <summary>
    /// Range number of the last shown evaluation; btnAktualisieren_Click restores it into bereich
    /// when a recompute fails, then tries again.
    /// </summary>
    private int _LastBereichNumber = 0;
    /// <summary>
    /// Chart data returned by BraneRel after a recompute or a colour change.
    /// </summary>
    private DataContainerBanco mDC = null;
    /// <summary>
    /// Swapped onto imgOp by PositionOptions to show which options layout is active.
    /// </summary>
    private BitmapImage imgDown = new BitmapImage(new Uri("pack://application:,,,/MIBELIXBanCo10;component/Resources/down.png", UriKind.Absolute));
    private BitmapImage imgTop = new BitmapImage(new Uri("pack://application:,,,/MIBELIXBanCo10;component/Resources/right.png", UriKind.Absolute));
    #endregion

    #region Construction
    /// <summary>
    /// Designer constructor: Init runs with no AuswData, so ShowAuswertung returns at once and only
    /// layout, chart types and event hooks are set up.
    /// </summary>
    public MibelixAuswPage()
    {
      this.InitializeComponent();
      this.FillChartTypes();
      this.Init();
    }

    /// <summary>
    /// Main constructor: takes an already computed evaluation (chart, table and data) and shows it
    /// without recomputing.
    /// </summary>
    public MibelixAuswPage(MibelixChart Chart, DataTable dt, AuswData auswData, int Index, MibelixKonten Konten, MibelixKategorien Kategorien, DataContainerBanco dc)
    {
      this.InitializeComponent();
      this.InitLayout();

      grdData.RowVirtualization = false;
      grdKats.RowVirtualization = false;

      this._Chart = Chart;
      mDC = dc;
      this.mAuswData = auswData;
      this.mKto = Konten;
      this.mKategorien = Kategorien;
      // Bold rows can only be painted once the details grid has loaded, so DetailsGridLoaded
      // applies lBoldRows at that point.
      grdDetails.GridLoaded += DetailsGridLoaded;

      // The three depot and month-category variants show grdKats and hide grdData; every other
      // variant shows grdData and hides grdKats.
      if (mAuswData.Variante == Mibelix.Banco.Auswertung.Global.eVariante.DepotPositionen ||
          mAuswData.Variante == Mibelix.Banco.Auswertung.Global.eVariante.DepotPositionenMonAb ||
          mAuswData.Variante == Mibelix.Banco.Auswertung.Global.eVariante.KategorienMonAb)
        this.grdData.Visibility = Visibility.Hidden;
      else
        this.grdKats.Visibility = Visibility.Hidden;

      // Restores the saved column choices before SetColumns, which shows these two boxes only for
      // KategorienMonAb.
      chkColPcnt.IsChecked = auswData.colPcnt;
      chkColSumme.IsChecked = auswData.colSumme;
      SetColumns(mAuswData.Variante == Mibelix.Banco.Auswertung.Global.eVariante.KategorienMonAb);
      // IndexOf > 0 means "Umsätze" must appear after the first character of the variant name; a
      // name that starts with it takes the else branch.
      if (this.mAuswData.Variante.ToString().IndexOf("Umsätze") > 0)
      {
        this._isUms = true;
        // Only the booking-list path hooks double clicks on grdKats; Init is not called there, so
        // single clicks do not fill the details grid.
        this.grdKats.GridDblClicked += new Grids.MibelixHierarchieGrid.GridDoubleClickEventHandler(this.KatsGridClicked);
        this.ShowAuswertungUms();
        this.mIndex = Index;
      }
      else
      {
        this._isUms = false;
        this.mDT = dt;
        this.mIndex = Index;
        // Forces the table view before the data is filled, hiding the chart panel and its options.
        this.auswGrid_Checked("", true);
        // Fills the chart type combo before Init, because later code reads the Tag of its selected
        // item.
        this.FillChartTypes();
        this.Init();
        this.FillGrid(mDT, true);
        // mbLoaded is still false here, so this call returns; the first real chart refresh happens
        // in UserControl_Loaded.
        this.RefreshChart(true);
        // Column hiding matters only when the column checkboxes are shown (KategorienMonAb); each
        // handler hides its grdKats column while its box is checked.
        if (this.chkColSumme.Visibility == Visibility.Visible)
        {
          if (auswData.colPcnt)
          {
            this.chkColPcnt.IsChecked = true;
            chkColPcnt_Click(null, null);
          }
          if (auswData.colSumme)
          {
            this.chkColSumme.IsChecked = true;
            chkColSumme_Click(null, null);
          }
        }
      }
      // Toolbar initialisieren
      this.tbAusw.Add(" Aktualisieren", "OK");
      // The toolbar button added just above raises tbAusw_Click, which runs the same refresh as
      // Aktualisieren; the user flag then decides whether options sit on top.
      if (BralaLia.Serializer.CurUser.Option.Flag.AuswShowOptionsTop) PositionOptions(true);
    }

    /// <summary>
    /// Shows the full exception text and marks the exception handled, so the dispatcher keeps
    /// running instead of ending the application.
    /// </summary>
    private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
    {
      string Message = "Ein Fehler ist aufgetreten:\n" + e.Exception.ToString();
      MessageBox.Show(Message, "MibelixAuswPage", MessageBoxButton.OK, MessageBoxImage.Error);
      e.Handled = true;
    }


    #endregion
    #region Properties
    /// <summary>
    /// Return True if we are looking at a detail grid
    /// </summary>
    public bool Details
    {
      // Reflects the last grid the user clicked or opened a menu in, not which grid is visible.
      get { return _Details; }
    }
    /// <summary>
    /// Holt die AuswertungData für MibelixAuswPage
    /// </summary>
    public AuswData AuswertungData
    {
      get { return mAuswData; }
      set { mAuswData = value; }
    }
    /// <summary>
    /// Holt das Details-MibelixDataGrid für MibelixAuswPage
    /// </summary>
    public MibelixDataGrid DetailsGrid { get { return this.grdDetails; } }
    /// <summary>
    /// Holt das MibelixHierachieGrid für MibelixAuswPage
    /// </summary>
    public MibelixHierarchieGrid KatGrid { get { return grdKats; } }
    /// <summary>
    /// Holt oder setzt die DB-Konnection
    /// </summary>
    public Connection DB { get { return mDB; } set { mDB = value; } }
    /// <summary>
    /// Holt oder setzt den Chart
    /// </summary>
    public MibelixChart Chart { get { return _Chart; } set { _Chart = value; this.RefreshChart(true); } }
    #endregion

    /// <summary>
    /// Reapplies the themed chart background, then redraws grids and view buttons;
    /// SetChartBackground's refresh is a no-op before load.
    /// </summary>
    public void Refresh()
    {
      this.SetChartBackground();
      this.grdData.Refresh();
      this.grdDetails.Refresh();
      this.auswGraph.Refresh();
      this.auswGrid.Refresh();
    }

    #region Public
    /// <summary>
    /// Anpasssen in grdKat oder grdData deligieren
    /// </summary>
    public void TabAnpassen(string key)
    {

      // Routes toolbar keys to the visible table: grdKats handles tabanpassen, tabsuche and
      // tabexport, grdData only tabsuche and tabexport; other keys do nothing.
      if (grdKats.Visibility == Visibility.Visible)
      {
        if (key == "tabanpassen") grdKats.ZeigeOptions(true);
        else if (key == "tabsuche") this.grdKats.Search();
        else if (key == "tabexport") this.grdKats.ExportCSV(false);
      }
      else
      {
        if (key == "tabsuche") this.grdData.SearchAusw();
        else if (key == "tabexport") this.grdData.ExportCSV(false);
      }
    }
    public void OptionenUmschalten()
    {
      // Flips the saved top or left options position; CheckOptionen below reapplies the saved one
      // unchanged.
      this.PositionOptions(!BralaLia.Serializer.CurUser.Option.Flag.AuswShowOptionsTop);
    }
    public void CheckOptionen()
    {
      this.PositionOptions(BralaLia.Serializer.CurUser.Option.Flag.AuswShowOptionsTop);
    }
    /// <summary>
    /// Holt oder setzt die Position des Splitters
    /// </summary>
    public double SplitterPos
    {
      // Returns 0 when the splitter is hidden (the booking-list path collapses it); otherwise it
      // keeps the lower row at least its MinHeight, which gives this getter a side effect.
      get
      {
        if (split.Visibility == Visibility.Visible)
        {
          double grdHeight = this.ActualHeight;
          double spPos = grdGrid.RowDefinitions[0].ActualHeight;
          // A control shorter than the lower row's minimum returns that minimum instead of a row
          // height.
          if (grdHeight < grdGrid.RowDefinitions[2].MinHeight) return grdGrid.RowDefinitions[2].MinHeight;
          // Example: ActualHeight 500, MinHeight 150 and row 0 at 400 leave 100 below, so row 0 is
          // set to 350; ActualHeight reflects that only after the next layout pass.
          if (grdHeight - spPos < grdGrid.RowDefinitions[2].MinHeight)
          {
            grdGrid.RowDefinitions[0].Height = new GridLength(grdHeight - grdGrid.RowDefinitions[2].MinHeight, GridUnitType.Pixel);
          }
          return grdGrid.RowDefinitions[0].ActualHeight;
        }
        else
        {
          return 0;
        }
      }
      set
      {
        // GridLength(double) is a pixel height for the upper row.
        grdGrid.RowDefinitions[0].Height = new GridLength(value);
      }
    }
    #endregion

    #region Private
    private void SetChartBackground()
    {
      try
      {
        // Default white when no serializer exists; the hex text is parsed base 16 into the RGB
        // value the chart takes, e.g. "FFFFFF" gives 16777215.
        string HexFarbe = "FFFFFF";
        int SysFarbe = 0;
        MibelixSerializer sr = BralaLia.Serializer;
        if (sr != null)
        {
          HexFarbe = sr.Colors.Farben.GetColorAsHex(BanCoColors.eColors.grdBackground);
          SysFarbe = (int)Convert.ToUInt32(HexFarbe, 16);
        }
        else
        {
          SysFarbe = (int)Convert.ToUInt32(HexFarbe, 16);
        }
        // Any failure in colour lookup or parsing is swallowed, and the chart then keeps its old
        // background and is not refreshed.
        _Chart.BackgroundColorAreaAsRgb = SysFarbe;
        this.RefreshChart(false);
      }
      catch { }
    }
    private void RefreshChart(bool bAnimate = true)
    {
      // Before the Loaded event the host is not laid out, so nothing is pushed to it.
      if (!this.mbLoaded) return;
      // The X zoom checkbox is only usable when the chart model reports that it is zoomed in X.
      chkZoomX.IsEnabled = _Chart.ZoomedX;
      this.mChart.SetChild(_Chart);
      this.mChart.Helper = _Chart.Helper;
      if (bAnimate)
      {
        // A host still under 10 pixels high has not been sized, so it first takes the container
        // height and then animates to it.
        if (this.mChart.ActualHeight < 10) this.mChart.Height = this.grdChart.ActualHeight;
        this.mChart.Animate(this.grdChart.ActualHeight);
      }
    }
    /// <summary>
    /// Returns True if the chart is visible not the grid.
    /// </summary>
    /// <returns></returns>
    public bool IsImage()
    {
      // True when the chart panel is shown instead of the tables.
      return this.grdGraph.Visibility == Visibility.Visible;
    }
    /// <summary>
    /// Diskrutiert die angezeigte Auswertung.
    /// </summary>
    public void DruckImage(string Title = "")
    {
      // The title is used only for this print; printWithPreview opens the preview on the host.
      this.mChart.ChartTitle4Print = Title;
      this.mChart.printWithPreview();
    }

    public void Drucken(DruckOptionen opt, string[] Footer)
    {
      // The title is the details header while the details grid is active, otherwise the evaluation
      // name; the second entry stays empty.
      string[] headerTitle = _Details ? new string[] { DetailsHeader.Title, "" } : new string[] { mAuswData.Name, "" };
      // Account names are removed from the variant text and listed on their own line, followed by
      // the from–to dates.
      var sx = mAuswData.VariantenString.Replace(mAuswData.Kontonamen, "");
      string[] headerText = new[] { sx, "Konten: " + mAuswData.Kontonamen,
                                    mAuswData.dVon.ToShortDateString() + " bis " + mAuswData.dBis.ToShortDateString() };

      // The details grid prints when _Details is set; otherwise the visible table (grdData or
      // grdKats) prints the evaluation.
      if (this.grdData.Visibility == Visibility.Visible)
      {
        if (_Details) this.grdDetails.Druck(opt, headerText, headerTitle, Footer, null);
        else this.grdData.DruckAuswertung(opt, mAuswData, headerText, headerTitle, Footer, null);
      }
      else
      {
        if (_Details) this.grdDetails.Druck(opt, headerText, headerTitle, Footer, null);
        else this.grdKats.DruckAuswertung(opt, mAuswData, headerText, headerTitle, Footer, null);
      }
    }


    public void ExportCSV()
    {
      // Exports the details grid if it was last used, otherwise the visible table; when neither
      // table is visible nothing is exported.
      if (this.grdKats.Visibility == Visibility.Visible)
        if (_Details) this.grdDetails.ExportCSV(true);
        else this.grdKats.ExportCSV(true);
      else if (this.grdData.Visibility == Visibility.Visible)
        if (_Details) this.grdDetails.ExportCSV(true);
        else this.grdData.ExportCSV(true);
    }

    #region CaseColors-Werte
    public void ShowColors()
    {
      // BraneRel is opened in its "Farbe" mode for this evaluation; on a positive result its chart
      // data is taken and the chart is rebuilt in the current view mode.
      BraneRel frm = new BraneRel("Farbe", mAuswData);
      if (frm.Result)
      {
        mDC = frm.GetChartData;
        this.ReshowChart();
        this.DoVergleichVerlauf(rbVergleich.IsChecked.Value);
      }
    }
    #endregion

    /// <summary>
    /// Replaces evaluation, chart and table supplied by the host; the booking-list path rebuilds
    /// only grdKats.
    /// </summary>
    public void UpdateAuswertung(AuswData ausw, MibelixChart chart, DataTable dt)
    {
      this.mAuswData = ausw;
      grdData.AuswertungData = this.mAuswData;
      this._Chart = chart;
      this.mDT = dt;
      if (this.mAuswData.Variante.ToString().IndexOf("Umsätze") > 0)
      {
        this._isUms = true;
        this.ShowAuswertungUms();
      }
      else
      {
        this.ShowAuswertung();
        // Column boxes follow the new data, but their click handlers run only for checked boxes,
        // so only hiding is reapplied here.
        chkColPcnt.IsChecked = mAuswData.colPcnt;
        chkColSumme.IsChecked = mAuswData.colSumme;
        this.FillGrid(this.mDT);
        this.RefreshChart(true);
        if (chkColPcnt.IsChecked.Value) chkColPcnt_Click(null, null);
        if (chkColSumme.IsChecked.Value) chkColSumme_Click(null, null);
      }
    }

    public void ReloadAuswertung()
    {
      RedoAuswertung(true);
    }

    /// <summary>
    /// Reopens the evaluation by its ID through BraneRel and returns whether that worked; on
    /// success the page takes the new chart, data and table and marks the data clean.
    /// </summary>
    public bool ReloadAfterChange()
    {
      int ID = mAuswData.ID;
      BraneRel frm = new BraneRel(mDB, ID);
      bool b = frm.Result;
      if (b)
      {
        // With mbLoaded false every RefreshChart in the rebuild is skipped; it is set true again
        // at the end without a refresh of its own.
        mbLoaded = false;
        this._Chart = frm.GetChart();
        this.mAuswData = frm.AuswertungData;
        this.mAuswData.IsDirty = false;
        this.mDT = frm.Data;
        // ShowAuswertung(false) skips chart settings, so they are applied explicitly on the next
        // line.
        this.ShowAuswertung(false);
        this.SetChartSettings();
        FillGrid(this.mDT);
        this.grdDetails.Init(MibelixGridBase.eModus.Datei);
        // Selects the first data cell so the details grid shows that cell's bookings right away.
        this.ShowDetailsTopCell();
        mbLoaded = true;
      }
      return b;
    }
    #endregion

    private void FillGrid(DataTable dt, bool bLoad = false)
    {
      // Only the two MonAb variants fill grdKats; the boolean passed to Init is true just for
      // DepotPositionenMonAb.
      if (this.mAuswData.Variante == Mibelix.Banco.Auswertung.Global.eVariante.KategorienMonAb
        || this.mAuswData.Variante == Mibelix.Banco.Auswertung.Global.eVariante.DepotPositionenMonAb)
      {
        grdKats.AuswertungData = this.mAuswData;
        grdKats.BackgroundColor = (System.Windows.Media.SolidColorBrush)Mibelix.Banco.Grids.Global.grdCustom.Tabellenkopf;
        grdKats.SetItemContainerEvent(true);
        grdKats.Init(dt, (this.mAuswData.Variante == Mibelix.Banco.Auswertung.Global.eVariante.DepotPositionenMonAb) ? true : false);
        // Init rebuilds the columns, so the saved hiding of the percent and sum columns is applied
        // again.
        chkColPcnt_Click(null, null);
        chkColSumme_Click(null, null);

      }
      else
      {
        // All other variants fill the flat grid with the table and the evaluation settings.
        grdData.AuswertungData = this.mAuswData;
        grdData.BackgroundColor = (System.Windows.Media.SolidColorBrush)Mibelix.Banco.Grids.Global.grdCustom.Tabellenkopf;
        grdData.SetItemContainerEvent(true);
        grdData.Init(dt, false);
      }
    }

    public void ShowDetailsTopCell()
    {
      // Row 0, column 1 is the first value cell, since GridClicked rejects column 0, which holds
      // the row titles.
      if (this.mAuswData.Variante == Mibelix.Banco.Auswertung.Global.eVariante.KategorienMonAb
          || this.mAuswData.Variante == Mibelix.Banco.Auswertung.Global.eVariante.DepotPositionenMonAb)
      {
        this.grdKats.SelectCell(0, 1);
        this.GridClicked(0, 1);
      }
      else
      {
        this.grdData.SelectCell(0, 1);
        this.GridClicked(0, 1);
      }
    }

    private void InitLayout()
    {
      var cls = BralaLia.Serializer;
      // Page colours come from the user's colour scheme; the chart host uses the same background.
      this.Background = cls.Colors.Farben.GetColor(BanCoColors.eColors.grdBackground);
      this.Foreground = cls.Colors.Farben.GetColor(BanCoColors.eColors.grdFontColor);
      this.mChart.Background = this.Background;
    }

    private void Init()
    {
      try
      {
        this.InitLayout();
        // Both tables route clicks to GridClicked, which fills the details grid; the chart's menu
        // events are forwarded to the page's own Popup and PopupClick events.
        grdData.GridClicked += new MibelixAuswGrid.GridClickEventHandler(GridClicked);
        grdKats.GridClicked += new MibelixHierarchieGrid.GridClickEventHandler(GridClicked);

        this.mChart.ChartPopup += new MibelixChart.ChartPopupDel(PopupShow);
        this.mChart.ChartPopupClick += new MibelixChart.ChartPopupClickEvent(PopupClicked);

        // Resets the host's chart type before ShowAuswertung applies the saved settings.
        this.mChart.ChartTypeAsInt = 0;
        grdData.RowVirtualization = false;
        grdKats.RowVirtualization = false;
        this.ShowAuswertung();
      }
      catch (Exception ex)
      {
        // Any setup error is shown in a message box, and the page continues with whatever was set
        // up before it.
        MessageBox.Show("Ein Fehler ist aufgetreten:\r\n" + ex.ToString(), "BraneRel: Init()", MessageBoxButton.OK, MessageBoxImage.Error);
      }
    }

    private void KatsGridClicked(int row, int ID)
    {
      // Runs only when the host subscribed; the ID argument is replaced by the row data of the
      // clicked row.
      if (ShowUmsDetails != null)
      {
        int masterRows = 0;
        ID = grdKats.GetRowData(row);
        // Rows whose row data is below 1 are group rows; they are subtracted, e.g. 10 rows with 3
        // group rows report 7.
        for (int i = grdKats.Rows - 1; i > -1; i--)
        {
          if (grdKats.GetRowData(i) < 1)
            masterRows++;
        }
        ShowUmsDetails(row, grdKats.Rows - masterRows, ID);
      }
    }

    private void GridClicked(int row, int column)
    {
      try
      {
        // Grid row r is cData row r + 1, because cData row 0 holds column titles.
        AuswDataRow dr = mAuswData.cData.Data(row + 1);
        // Negative row keys, the title column and the trailing sum columns hide the details grid;
        // valid columns run 1 to Columns − SumColumns − 1, e.g. 1 to 11 for 14 columns with 2
        // sums.
        if (dr.RowKey < 0 || column == 0 || column > mAuswData.cData.Columns - mAuswData.cData.SumColumns - 1)
        {
          this.grdDetails.Visibility = Visibility.Hidden;
          DetailsHeader.Title = "Details: ";
          return;
        }

        AuswDataCell dc = dr.Data(column);
        string Sql = dc.SQL;
        string SqlZusatz = dc.SQLZusatz;
        string Filter = dc.Filter;
        // The header combines the row title (column 0 of the row) and the column title (from cData
        // row 0).
        DetailsHeader.Title = "Details: " + mAuswData.cData.Data(row + 1).Data(0).Data + " - " + mAuswData.cData.Data(0).Data(column).Data;
        // Clears the details grid before filling; depot rows return after this with an empty grid,
        // and the visibility line at the end is not reached.
        grdDetails.Init(MibelixGridBase.eModus.Datei);
        if (dr.IsDepotKonto)
        {
          return;
        }
        // Column list that replaces every "*" when the extra query is joined by UNION, so both
        // parts return the same columns.
        string sAuswSql = "ID, BuchungsID, KontoID, Betrag, Name, Vwz, Notiz, AuswDatum, Kategorie, Buchungsdatum, SaldoVor, SaldoNach";
        lBoldRows = new List<int>();

        // Cells without SQL return here; the details grid keeps its previous visibility.
        if (string.IsNullOrEmpty(Sql)) return;
        // The extra query is run first with the same filter; only if it keeps records are the two
        // joined.
        if (SqlZusatz != null)
        {
          //Check if SqlZusatz contains a record - add to Sql
          RecordSet rZus;
          rZus = new RecordSet(SqlZusatz, mDB);
          rZus.MoveFirst();
          rZus.Filter(Filter);
          if (rZus.RecordCount > 0)
          {
            // Cuts the main SQL just before "ORDER BY", dropping the space in front; if that text
            // is missing, IndexOf gives −1, lPos is −2 and nothing is cut.
            int lPos = Sql.IndexOf("ORDER BY") - 1;
            if (lPos > 0)
              Sql = Sql.Substring(0, lPos);

            // Main-table rows with EditStatus 2 are left out, and the extra query's rows are
            // appended through UNION.
            Sql += " and [EditStatus] <> 2 ";
            Sql = Sql + " UNION " + SqlZusatz;
            Sql = Sql.Replace("*", sAuswSql);
          }
          rZus.Close();
        }
        RecordSet r = new RecordSet(Sql, mDB);
        r.MoveFirst();
        // The filter is applied to the recordset after the query, and the grid is sized to the
        // filtered count before filling.
        r.Filter(Filter);
        grdDetails.Rows = r.RecordCount;
        int i = 0;
        double lSumme = 0.0;
        string sBetrag = "";
        bool bUmb = false;
        int ID = 0;
        clsAuswRowData rowData = new clsAuswRowData();
        while (!r.EOF)
        {
          // Prüfen ob es ein umbputsatz ist
          bUmb = (string.IsNullOrEmpty(r.GetValue("SaldoNach")) && string.IsNullOrEmpty(r.GetValue("SaldoVor")));
          grdDetails.SetText(i, 0, mKategorien.NameByID(r.GetLong("Kategorie")));
          // Accounts not found in the account list show "(inaktiv)" instead of a name.
          if (mKto.ItemByID(r.GetLong("KontoID")) != null) grdDetails.SetText(i, 1, mKto.ItemByID(r.GetLong("KontoID")).KontoName);
          else grdDetails.SetText(i, 1, "(inaktiv)");
          grdDetails.SetText(i, 2, r.GetValue("AuswDatum"));
          // Tabs in the text fields are turned into spaces, so each cell holds single-line text
          // without tabs.
          grdDetails.SetText(i, 3, r.GetValue("Name").Replace('\t', ' '));
          grdDetails.SetText(i, 4, r.GetValue("vwz").Replace('\t', ' '));
          grdDetails.SetText(i, 5, r.GetValue("Notiz").Replace('\t', ' '));

          sBetrag = r.GetValue("Betrag");
          // A row with both SaldoVor and SaldoNach empty counts as a rebooking: its booking ID is
          // looked up in Umsätze through account and BuchungsID, and its own ID is kept as ZusID
          // for VerschiebenUms.
          if (bUmb)
            ID = this.GetUmsID(r.GetLong("KontoID"), r.GetValue("BuchungsID"));
          else
            ID = r.GetLong("ID");
          rowData = new clsAuswRowData(ID, r.GetValue("BuchungsID"));
          if (bUmb) rowData.ZusID = r.GetLong("ID");
          grdDetails.SetRowDataAsObject(i, rowData);
          grdDetails.SetRowData(i, ID);
          // The running total is parsed from the same amount text that is shown formatted in
          // column 6.
          lSumme += MibelixProcs.BetragWert(sBetrag);
          grdDetails.SetText(i, 6, MibelixProcs.FormatBetrag(sBetrag));
          r.MoveNext();
          i++;
        }
        r.Close();
        // With at least one booking, two rows are added: an empty separator and the Summe row,
        // both painted later. E.g. 5 bookings use rows 0–4, row 5 is empty, row 6 holds the total,
        // and the grid has 7 rows.
        if (i > 0)
        {
          grdDetails.Rows += 2;
          grdDetails.InsertEmptyRow();
          lBoldRows.Add(i);
          i++;
          grdDetails.SetText(i, 0, "Summe");
          grdDetails.SetText(i, 1, "");
          grdDetails.SetText(i, 2, "");
          grdDetails.SetText(i, 3, "");
          grdDetails.SetText(i, 4, "");
          grdDetails.SetText(i, 5, "");
          grdDetails.SetText(i, 6, MibelixProcs.FormatBetragOut(lSumme));
          // The Summe row gets row data 0, so row counts and SelectUms, which look for row data
          // above 0, skip it.
          rowData = new clsAuswRowData(0, "Summe");
          grdDetails.SetRowDataAsObject(i, rowData);
          grdDetails.SetRowData(i, 0);
          lBoldRows.Add(i);
        }
        grdDetails.SetItemSource(false);
      }
      catch (Exception)
      {
      }
      // Also reached after an error in the fill, which is swallowed, so a partly filled grid is
      // shown.
      this.grdDetails.Visibility = Visibility.Visible;
    }

    private int GetUmsID(int KontoID, string BuchungsID)
    {
      int retVal = 0;
      // Single quotes in the booking ID are doubled inside the SQL literal; a null ID is treated
      // as empty. Returns 0 when no booking matches.
      using (RecordSet rs = new RecordSet("Select ID from Umsätze where KontoID = " + KontoID.ToString() + " and BuchungsID = '" + (BuchungsID ?? "").Replace("'", "''") + "'", mDB))
      {
        rs.MoveFirst();
        if (!rs.EOF) retVal = rs.GetLong("ID");
      }
      return retVal;
    }

    private void DetailsGridLoaded()
    {
      // Paints the separator and Summe rows with the page background.
      foreach (int i in lBoldRows)
      {
        grdDetails.SetRowBackgroundColor(i, this.Background, true, false);
      }
    }

    public void FillChartTypes()
    {
      // Selects the first type, because several methods cast the selected item's Tag to int and
      // need a selection.
      Mibelix.Banco.Auswertung.Chart.FillChartTypes(cboChartTyp);
      this.cboChartTyp.SelectedIndex = 0;
    }

    private void SetStyle()
    {
      // Cell style for the first details column: grey background with right and bottom border
      // lines.
      Style st = new Style();
      st.TargetType = typeof(System.Windows.Controls.DataGridCell);
      st.Setters.Add(new Setter(Control.BackgroundProperty, System.Windows.Media.Brushes.LightGray));
      st.Setters.Add(new Setter(Control.BorderBrushProperty, System.Windows.Media.Brushes.DarkGray));
      st.Setters.Add(new Setter(Control.BorderThicknessProperty, new Thickness(0, 0, 1, 1)));
      grdDetails.Column(0).CellStyle = st;
    }

    private void ShowAuswertung(bool bSet = true)
    {
      // Nothing to show without evaluation data.
      if (mAuswData == null) return;
      if (mDT != null) grdData.SetDataTable(mDT);
      // An open-ended range is shown up to today: e.g. "ABCDE bis aktuell" has the match at 6, pos
      // is 5, and the text becomes "ABCDE - " plus today's date.
      if (mAuswData.Bereich.IndexOf("bis aktuell") > -1)
      {
        int pos = mAuswData.Bereich.IndexOf("bis aktuell") - 1;
        string s = mAuswData.Bereich.Substring(0, pos) + " - " + MibelixProcs.ConvHbci2DateString(MibelixProcs.TodayHbci());
        this.bereich.Bereich = s;
      }
      else
      {
        this.bereich.Bereich = mAuswData.Bereich;
        // For these two cases the range control also receives the explicit from and to dates.
        if (mAuswData.BisString == "1")
        {
          this.bereich.AddBereich(mAuswData.dVon, mAuswData.dBis);
        }
        else if (mAuswData.BisString.IndexOf("bis") > -1 && mAuswData.Bereich == "Today")
        {
          this.bereich.AddBereich(mAuswData.dVon, mAuswData.dBis);
        }
      }
      // Remembered so btnAktualisieren_Click can fall back to this range.
      this._LastBereichNumber = this.bereich.BereichNumberNoEvents;
      chkMonth.IsChecked = mAuswData.AktMonth;
      // Maps the stored Darstellung value to a combo index (365→0, 52→1, 1→2, 3→3, 12→4); other
      // values leave the combo unchanged. SetNewData holds the reverse map, and both must stay in
      // step.
      switch (mAuswData.Darstellung)
      {
        case 365: cboDarstellung.SelectedIndex = 0; break;
        case 52: cboDarstellung.SelectedIndex = 1; break;
        case 1: cboDarstellung.SelectedIndex = 2; break;
        case 3: cboDarstellung.SelectedIndex = 3; break;
        case 12: cboDarstellung.SelectedIndex = 4; break;
      }
      // A full show applies chart settings and options; otherwise options are refreshed only in
      // compare mode.
      if (bSet)
      {
        this.SetChartSettings();
        this.SetOptions();
      }
      else if (rbVergleich.IsChecked.Value) this.SetOptions();
      // A stored Y zoom is applied again with the saved minimum and maximum.
      if (mAuswData.YZoomed) { chkScale.IsChecked = true; _Chart.ScaleChart(mAuswData.GrafikMin, mAuswData.GrafikMax, true); }
      this.RefreshChart(true);
    }

    private void ShowAuswertungUms()
    {
      // Shows the table only: the chart button, the details splitter and the display combo are
      // hidden.
      auswGraph.Visibility = Visibility.Collapsed;
      auswGrid_Checked("", true);
      grdUms.Visibility = Visibility.Collapsed;
      split.Visibility = Visibility.Collapsed;
      cboDarstellung.Visibility = Visibility.Collapsed;
      // Rows 1 and 2 are collapsed to zero height, and MinHeight is cleared so the lower row can
      // actually reach zero.
      grdGrid.RowDefinitions[1].Height = new GridLength(0);
      grdGrid.RowDefinitions[2].MinHeight = 0;
      grdGrid.RowDefinitions[2].Height = new GridLength(0);
      this.ShowAuswertung();
      grdKats.AuswertungData = this.mAuswData;
      grdKats.SetItemContainerEvent(true);
      // grdKats gets the first data block of cData in Haushalt mode instead of a DataTable.
      grdKats.Init(mAuswData.cData.GetData(1), MibelixGridBase.eModus.Haushalt);
    }

    private void SetChartSettings()
    {
      short iBereich = -1;
      // These three variants keep the current chart settings untouched.
      if (mAuswData.Variante == Mibelix.Banco.Auswertung.Global.eVariante.KategorienAbsolutUms ||
          mAuswData.Variante == Mibelix.Banco.Auswertung.Global.eVariante.DepotPositionenMonAb ||
          mAuswData.Variante == Mibelix.Banco.Auswertung.Global.eVariante.DepotPositionen)
        return;
      // GraphSettings is a ';'-separated list: field 0 "0" means progress unless field 11 is "1";
      // then 1 range, 2 chart type tag, 3 coloured, 4 legend, 5 labels, 10 grid lines.
      string[] strArr = mAuswData.GraphSettings.Split(';');
      chkMonth.IsChecked = mAuswData.AktMonth;
      // Without stored settings the page falls back to progress mode with the chart type currently
      // selected in the combo.
      if (strArr.Length < 2)
      {
        this.rbVerlauf.IsChecked = true;
        this.rbVerlauf_Click(null, null);
        ComboBoxItem cbi = (ComboBoxItem)cboChartTyp.SelectedItem;
        _Chart.ChartTypeAsInt = (int)cbi.Tag;
        chkSumme.IsChecked = mAuswData.NurSumme;
      }
      else
      {
        try
        {
          if (strArr[0] == "0")
          {
            // vergleichen?
            if (strArr.Length > 11)
            {
              // Field 11 picks compare mode; strings with 11 fields or fewer stay in progress
              // mode, which includes the nine-field strings SetNewData writes.
              if (strArr[11] == "1")
              {
                this.rbVergleich.IsChecked = true;
                this.rbVergleich_Click(null, null);
              }
              else
              {
                this.rbVerlauf.IsChecked = true;
                this.rbVerlauf_Click(null, null);
              }
            }
            else
            {
              this.rbVerlauf.IsChecked = true;
              this.rbVerlauf_Click(null, null);
            }
            // Compare mode sets its own chart type in rbVergleich_Click, so the combo's type is
            // applied only in progress mode.
            if (!rbVergleich.IsChecked.Value)
            {
              ComboBoxItem cbi = (ComboBoxItem)cboChartTyp.SelectedItem;
              _Chart.ChartTypeAsInt = (int)cbi.Tag;
            }
          }
          else
          {
            // A non-zero field 0 always leads to compare mode, after the range combo is adjusted.
            if (strArr[1] != "-1")
            {
              if (short.TryParse(strArr[1], out iBereich))
              {
                if (cboChartBereich.SelectedIndex != iBereich) cboChartBereich.SelectedIndex = 1;
              }
            }
            this.rbVergleich.IsChecked = true;
            this.rbVergleich_Click(null, null);
          }
          iBereich = -1;
          if (rbVerlauf.IsChecked.Value)
          {
            // In progress mode the combo item whose Tag text equals field 2 is selected, but only
            // when field 2 parses as a number.
            if (short.TryParse(strArr[2], out iBereich))
            {
              foreach (ComboBoxItem c in cboChartTyp.Items)
              {
                if (c.Tag.ToString() == strArr[2])
                {
                  cboChartTyp.SelectedItem = c;
                  break;
                }
              }
            }
          }
          // "1" means coloured, so BlackAndWhite is its inverse.
          chkFarbig.IsChecked = strArr[3] == "1" ? true : false;
          _Chart.BlackAndWhite = strArr[3] == "1" ? false : true;
          chkLegende.IsChecked = (strArr[4] == "1");
          // These handlers push the checkbox states into the chart, and they return at once while
          // mbDoEvents is false.
          chkLegende_Click(null, null);
          chkBeschriftung.IsChecked = strArr[5] == "1";
          chkBeschriftung_Click(null, null);
          // Strings with fewer than 11 fields fail when field 10 is read; the catch ends the parse
          // there, and chkSumme is still set below.
          chkGridLines.IsChecked = strArr[10] == "1";
          chkBeschriftung_Click(null, null);
        }
        catch { }
        chkSumme.IsChecked = mAuswData.NurSumme;
      }
    }

    private void SetOptions()
    {
      // Muted so that filling and selecting the range combo does not trigger chart rebuilds.
      mbDoEvents = false;
      switch (mAuswData.Variante)
      {
        case Mibelix.Banco.Auswertung.Global.eVariante.MonateAbsolut:
        case Mibelix.Banco.Auswertung.Global.eVariante.MonateRelativ:
        case Mibelix.Banco.Auswertung.Global.eVariante.JahreAbsolut:
        case Mibelix.Banco.Auswertung.Global.eVariante.JahreRelativ:
          auswGraph.Visibility = Visibility.Visible;
          chkHauptKat.Visibility = Visibility.Collapsed;
          chkEinKat.Visibility = Visibility.Collapsed;
          chkAusKat.Visibility = Visibility.Collapsed;
          chkSaldo.Visibility = Visibility.Collapsed;
          chkSumme.Visibility = Visibility.Visible;
          // Of these four variants only MonateAbsolut offers the Saldo option; all of them are
          // progress-only charts.
          chkSaldo.Visibility = mAuswData.Variante == Mibelix.Banco.Auswertung.Global.eVariante.MonateAbsolut ? Visibility.Visible : Visibility.Collapsed; 
          rbVerlauf.IsEnabled = true;
          rbVerlauf.IsChecked = true;
          rbVergleich.IsEnabled = false;
          // Reads the shared Global.gAusw, which the default branch of this method sets to the
          // page's data; in this branch it holds the last value assigned anywhere.
          chkSumme.IsEnabled = Mibelix.Banco.Auswertung.Global.gAusw.EinzelKto ||
                              Mibelix.Banco.Auswertung.Global.gAusw.Variante == Mibelix.Banco.Auswertung.Global.eVariante.MonateRelativ;
          chkPcnt.Visibility = Visibility.Collapsed;
          this.bereich.Visibility = Visibility.Visible;
          break;
        // Depot variants have no chart view; only the chart button is hidden.
        case Mibelix.Banco.Auswertung.Global.eVariante.DepotPositionenMonAb:
        case Mibelix.Banco.Auswertung.Global.eVariante.DepotPositionen:
          auswGraph.Visibility = Visibility.Hidden;
          break;
        default:
          // Makes this page's data the shared global evaluation before the range combo is filled
          // from it.
          Mibelix.Banco.Auswertung.Global.gAusw = mAuswData;
          Mibelix.Banco.Auswertung.Global.FillChartBereich(this.cboChartBereich);
          auswGraph.Visibility = Visibility.Visible;
          this.bereich.Visibility = Visibility.Visible;
          rbVerlauf.IsEnabled = true;
          rbVergleich.IsEnabled = true;
          chkSumme.IsEnabled = !Mibelix.Banco.Auswertung.Global.gAusw.EinzelKto;
          chkHauptKat.Visibility = Visibility.Visible;
          chkEinKat.Visibility = Visibility.Visible;
          chkAusKat.Visibility = Visibility.Visible;
          chkSumme.Visibility = Visibility.Collapsed;
          chkSaldo.Visibility = Visibility.Collapsed;
          chkHauptKat.IsChecked = mAuswData.NurHauptKat;
          chkEinKat.IsChecked = mAuswData.NurEinKat;
          chkAusKat.IsChecked = mAuswData.NurAusKat;
          break;
      }
      mbDoEvents = true;
    }
    /// <summary>
    /// AuswertungData, Chart und Grids aktualisieren
    /// </summary>
    /// <returns></returns>
    private bool RedoAuswertung(bool bShowAuswertung = true, bool Vergleich = false)
    {
      bool bResult = false;
      // Handlers stay muted during the whole recompute and are enabled again at the end, whether
      // or not it succeeds.
      this.mbDoEvents = false;
      this.mAuswData.AktMonth = chkMonth.IsChecked.Value;
      this.SetNewData();
      // The chart is built for the host's current width and the user's X zoom choice.
      this._Chart.ChartWidth = (int)this.mChart.ActualWidth;
      this._Chart.ZoomX = chkZoomX.IsChecked.Value;
      // BraneRel recomputes the evaluation from the updated settings; Vergleich requests compare
      // data.
      BraneRel frm = new BraneRel(this.mAuswData, _Chart, mDB, Vergleich);
      if (frm.Result)
      {
        bResult = true;
        this.mDC = frm.GetChartData;
        this.mAuswData.IsDirty = false;
        // Booking lists only rebuild grdKats; other variants take the new chart, data and table,
        // refill the grid and reset the details grid to the first cell.
        if (this.mAuswData.Variante.ToString().IndexOf("Umsätze") > 0)
        {
          this.ShowAuswertungUms();
        }
        else
        {
          this._Chart = frm.GetChart();
          this.mAuswData = frm.AuswertungData;
          this.mDT = frm.Data;
          this.ShowAuswertung(bShowAuswertung);
          FillGrid(this.mDT);
          this.grdDetails.Init(Mibelix.Banco.Grids.MibelixGridBase.eModus.Datei);
          this.ShowDetailsTopCell();

        }
        // Lets the host update the tab text for this page.
        if (AuswertungChanged != null)
        {
          AuswertungChanged(this.mIndex, this.mAuswData.VariantenString);
        }
      }
      // The form is closed on success and on failure alike.
      frm.Close();
      this.mbDoEvents = true;
      return bResult;
    }



    private void SetNewData()
    {
      // Copies range and dates from the range control into the data before the recompute.
      this.bereich.CurrentMonth = mAuswData.AktMonth;
      mAuswData.Bereich = this.bereich.Bereich;
      mAuswData.dVon = this.bereich.DatumVonAsDate;
      mAuswData.dBis = this.bereich.DatumBisAsDate;
      // For "alle" the dates become the first and last booking dates of the evaluation's account.
      if (this.bereich.Bereich == "alle")
      {
        mAuswData.dVon = GetFirstDateForKonto(mAuswData.KontoID);
        mAuswData.dBis = GetLastDateForKonto(mAuswData.KontoID);
      }
      // Reverse of the map in ShowAuswertung; an unselected combo (−1) leaves Darstellung as it
      // is.
      switch (cboDarstellung.SelectedIndex)
      {
        case 0: mAuswData.Darstellung = 365; break;
        case 1: mAuswData.Darstellung = 52; break;
        case 2: mAuswData.Darstellung = 1; break;
        case 3: mAuswData.Darstellung = 3; break;
        case 4: mAuswData.Darstellung = 12; break;
      }
      // Writes nine fields: "0", "1", chart type, colour ("0" black and white), legend, labels,
      // "0", sum-only and no-saldo. Field 0 is always "0", so SetChartSettings reads it as
      // progress mode.
      mAuswData.GraphSettings = "0" + ";" + "1" + ";" +
                               this.mChart.ChartTypeAsInt.ToString() + ";" +
                               (this.mChart.BlackAndWhite ? "0" : "1") + ";" +
                               (this.mChart.ShowLegend ? "1" : "0") + ";" +
                               (this.mChart.ShowLabels ? "1" : "0") + ";" +
                               "0;" + (mAuswData.NurSumme ? "1" : "0") + ";" +
                               (mAuswData.NoSaldo ? "1" : "0");
      mAuswData.NurSumme = chkSumme.IsChecked.Value;
    }

    private void ReshowChart()
    {
      // Uses chart type 0 when no type is selected; the range interval is passed only in compare
      // mode.
      int ArtID = 0;
      clsChartIntervals cInter;

      if (this.cboChartTyp.SelectedItem == null) ArtID = 0;
      else
      {
        ComboBoxItem c = (ComboBoxItem)this.cboChartTyp.SelectedItem;
        ArtID = (int)c.Tag;
      }
      if (rbVergleich.IsChecked.Value) cInter = (clsChartIntervals)this.cboChartBereich.SelectedItem; else cInter = null;
      // Rebuilds _Chart from the current filters in mAuswData, then shows it.
      Mibelix.Banco.Auswertung.Chart.ZeigeChart(mAuswData, true, false, 1, ArtID, rbVergleich.IsChecked.Value, cInter, this._Chart);
      RefreshChart(true);
    }
    #region Events
    #region -----  MibelixAuswButton----------
    private void auswGrid_Checked(string Key, bool Checked)
    {
      try
      {
        // Switches to the table view; errors are swallowed so an early call cannot stop
        // construction.
        auswGrid.IsChecked = true;
        auswGraph.IsChecked = false;
        grdGrid.Visibility = Visibility.Visible;
        grdGraph.Visibility = Visibility.Hidden;
        spGrapf.Visibility = Visibility.Collapsed;
        // Column checkboxes appear only for KategorienMonAb in table view.
        SetColumns(mAuswData.Variante == Mibelix.Banco.Auswertung.Global.eVariante.KategorienMonAb);
      }
      catch { }
    }

    private void auswGraph_Checked(string Key, bool Checked)
    {
      try
      {
        auswGrid.IsChecked = false;
        auswGraph.IsChecked = true;
        // Before the template parts exist, only the button states change; the column boxes are
        // always hidden in chart view.
        if (grdGraph != null)
        {
          grdGrid.Visibility = Visibility.Hidden;
          grdGraph.Visibility = Visibility.Visible;
          spGrapf.Visibility = Visibility.Visible;
          this.RefreshChart(true);
        }
        SetColumns(false);
      }
      catch { }
    }
    #endregion
    #region Controlbuttons-Events

    private void cboChartTyp_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // Also called directly with null arguments by other handlers to apply the combo's chart type
      // again after a rebuild.
      if (!mbDoEvents) return;
      if (_Chart == null) return;
      ComboBoxItem c = (ComboBoxItem)this.cboChartTyp.SelectedItem;
      _Chart.ChartTypeAsInt = (int)c.Tag;
      this.RefreshChart(true);
    }

    private void chkLegende_Click(object sender, RoutedEventArgs e)
    {
      if (!mbDoEvents) return;
      _Chart.ShowLegend = chkLegende.IsChecked.Value;
      _Chart.ShowLabels = chkBeschriftung.IsChecked.Value;
      this.RefreshChart(false);
      // Percent display needs legend or labels, so its box is enabled only when one of them is on.
      chkPcnt.IsEnabled = chkLegende.IsChecked.Value || chkBeschriftung.IsChecked.Value;
    }

    private void chkFarbig_Click(object sender, RoutedEventArgs e)
    {
      if (!mbDoEvents) return;
      // No refresh here; the change appears at the next chart refresh.
      _Chart.BlackAndWhite = !chkFarbig.IsChecked.Value;
    }

    private void chkBeschriftung_Click(object sender, RoutedEventArgs e)
    {
      if (!mbDoEvents) return;
      _Chart.ShowLabels = chkBeschriftung.IsChecked.Value;
      this.RefreshChart(false);
      chkPcnt.IsEnabled = chkLegende.IsChecked.Value || chkBeschriftung.IsChecked.Value;
    }

    private void cboChartBereich_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      if (!mbDoEvents) return;
      clsChartIntervals c = (clsChartIntervals)this.cboChartBereich.SelectedItem;
      // Rebuilds the compare chart for the chosen interval, so legend and labels are applied again
      // afterwards.
      Mibelix.Banco.Auswertung.Chart.ZeigeChartVergleich(c, this._Chart);
      _Chart.ShowLegend = chkLegende.IsChecked.Value;
      _Chart.ShowLabels = chkBeschriftung.IsChecked.Value;
      this.RefreshChart(true);
    }

    private void chkMonth_Click(object sender, RoutedEventArgs e)
    {
      if (!mbDoEvents) return;
      // With mbLoaded false the chart refreshes inside the rebuild are skipped; this handler does
      // not refresh after setting it back.
      mbLoaded = false;
      bool bVergleich = rbVergleich.IsChecked.Value;
      this.RedoAuswertung(false, bVergleich);
      if (!_isUms)
        this.DoVergleichVerlauf(bVergleich);
     mbLoaded = true;
    }

    private void btnAktualisieren_Click(object sender, RoutedEventArgs e)
    {
      if (!mbDoEvents) return;
      bool bVergleich = rbVergleich.IsChecked.Value;
      // Recomputes while keeping the current compare or progress mode.
      bool b = RedoAuswertung(false, bVergleich);
      // When the column boxes are shown, the saved percent and sum column hiding is applied again
      // to the rebuilt grdKats.
      if (chkColSumme.Visibility == Visibility.Visible)
      {
        int cols = grdKats.Columns;
        grdKats.Column(cols - 3).Visibility = mAuswData.colPcnt ? Visibility.Collapsed : Visibility.Visible;
        grdKats.Column(cols - 4).Visibility = mAuswData.colSumme ? Visibility.Collapsed : Visibility.Visible;
      }
      if (b)
      {
        _LastBereich = mAuswData.Bereich;
        if (!_isUms)
          this.DoVergleichVerlauf(bVergleich);
      }
      else
      {
        // On failure the range control goes back to the last shown range without raising events,
        // and the recompute is tried once more; a second failure is left as it is.
        this.bereich.BereichNumberNoEvents = _LastBereichNumber;
        b = RedoAuswertung(false, bVergleich);
        if (b)
          if (!_isUms)
            this.DoVergleichVerlauf(bVergleich);
      }
    }

    private void DoVergleichVerlauf(bool bVergleich)
    {
      // Restores the chart mode after a rebuild; in progress mode the combo's chart type is
      // reapplied, which needs a selected item.
      if (bVergleich)
      {
        this.rbVergleich.IsChecked = true;
        this.rbVergleich_Click(null, null);
      }
      else
      {
        this.rbVerlauf.IsChecked = true;
        this.rbVerlauf_Click(null, null);
        ComboBoxItem c = (ComboBoxItem)this.cboChartTyp.SelectedItem;
        _Chart.ChartTypeAsInt = (int)c.Tag;
      }
      _Chart.ShowLegend = chkLegende.IsChecked.Value;
      _Chart.ShowLabels = chkBeschriftung.IsChecked.Value;
      this.RefreshChart(true);
    }



    private void chkSumme_Click(object sender, RoutedEventArgs e)
    {
      // Sum-only and no-saldo exclude each other: each box disables the other while it is checked.
      mAuswData.NurSumme = chkSumme.IsChecked.Value;
      chkSaldo.IsEnabled = !mAuswData.NurSumme;
      this.ReshowChart();
      // ReshowChart builds with the type from the combo, and in progress mode the type is applied
      // once more through the combo handler.
      if (rbVerlauf.IsChecked.Value)
        cboChartTyp_SelectionChanged(null, null);
    }

    private void chkPcnt_Click(object sender, RoutedEventArgs e)
    {
      // Only the display changes, with no rebuild.
      _Chart.ShowPercent = chkPcnt.IsChecked.Value;
      _Chart.ShowLabels = chkBeschriftung.IsChecked.Value;
      this.RefreshChart(false);
    }

    private void chkHauptKat_Click(object sender, RoutedEventArgs e)
    {
      // The main-category filter is independent of the income and expense filters.
      mAuswData.NurHauptKat = chkHauptKat.IsChecked.Value;
      this.ReshowChart();
      _Chart.ShowLabels = chkBeschriftung.IsChecked.Value;
      if (this.rbVerlauf.IsChecked.Value) cboChartTyp_SelectionChanged(null, null);
      else this.RefreshChart(false);
    
    }

    private void chkEinKat_Click(object sender, RoutedEventArgs e)
    {
      // Income-only and expense-only exclude each other: checking one clears the other in both the
      // checkbox and the data.
      mAuswData.NurEinKat = chkEinKat.IsChecked.Value;
      chkAusKat.IsChecked = false;
      mAuswData.NurAusKat = false;
      this.ReshowChart();
      _Chart.ShowLabels = chkBeschriftung.IsChecked.Value;
      if (this.rbVerlauf.IsChecked.Value) cboChartTyp_SelectionChanged(null, null);
      else this.RefreshChart(false);
    }

    private void chkAusKat_Click(object sender, RoutedEventArgs e)
    {
      mAuswData.NurAusKat = chkAusKat.IsChecked.Value;
      chkEinKat.IsChecked = false;
      mAuswData.NurEinKat = false;
      this.ReshowChart();
      _Chart.ShowLabels = chkBeschriftung.IsChecked.Value;
      if (this.rbVerlauf.IsChecked.Value) cboChartTyp_SelectionChanged(null, null);
      else RefreshChart(false);
    }

    private void chkSaldo_Click(object sender, RoutedEventArgs e)
    {
      // Saldo hides the sum option while set, and the chart is rebuilt with the new flag.
      mAuswData.NoSaldo = chkSaldo.IsChecked.Value;
      chkSumme.IsEnabled = !mAuswData.NoSaldo;
      this.ReshowChart();
      cboChartTyp_SelectionChanged(null, null);
    }

    private void rbVerlauf_Click(object sender, RoutedEventArgs e)
    {
      // Progress mode shows the type combo and grid lines and hides percent and range choices.
      chkPcnt.Visibility = Visibility.Collapsed;
      cboChartBereich.Visibility = Visibility.Collapsed;
      cboChartTyp.Visibility = Visibility.Visible;
      chkGridLines.Visibility = Visibility.Visible;
      mAuswData.Vergleich = false;
      // Rebuilds with type 0 and no interval, then applies the combo's type, legend and X zoom.
      Mibelix.Banco.Auswertung.Chart.ZeigeChart(mAuswData, true, false, 1, 0, false, null, this._Chart);
      this.cboChartTyp_SelectionChanged(null, null);
      chkLegende_Click(sender, e);
      chkZoomX_Click(null, null);
      this.RefreshChart(true);
      chkZoomX.IsEnabled = true;
      chkScale.IsEnabled = true;
    }

    private void rbVergleich_Click(object sender, RoutedEventArgs e)
    {
      // Compare mode shows percent and range choices, and fills the range combo if it is still
      // empty.
      chkPcnt.Visibility = Visibility.Visible;
      cboChartBereich.Visibility = Visibility.Visible;
      cboChartTyp.Visibility = Visibility.Collapsed;
      chkGridLines.Visibility = Visibility.Collapsed;
      mAuswData.Vergleich = true;
      if (cboChartBereich.Items.Count < 1) Mibelix.Banco.Auswertung.Global.FillChartBereich(cboChartBereich);
      clsChartIntervals c = (clsChartIntervals)this.cboChartBereich.SelectedItem;
      // Builds the compare chart for the selected interval (null when none is selected), then sets
      // the fixed chart type number 28 used by this mode.
      Mibelix.Banco.Auswertung.Chart.ZeigeChart(mAuswData, true, false, 1, 0, true, c, this._Chart);
      _Chart.ChartTypeAsInt = 28;
      chkBeschriftung_Click(sender, e);
      chkLegende_Click(sender, e);
      this.RefreshChart(true);
    }

    public void ShowPopup(ContextMenu ctx)
    {
      // In chart view the menu is attached to the chart panel, each MenuItem's click is routed
      // through Popup_Clicked, and the menu opens at once.
      if (grdGraph.Visibility == Visibility.Visible)
      {
        grdChart.ContextMenu = ctx;
        ContextMenu men = mChart.ContextMenu;
        for (int i = 0; i < grdChart.ContextMenu.Items.Count; i++)
        {
          try
          {
            MenuItem itm = grdChart.ContextMenu.Items[i] as MenuItem;
            if (itm != null) itm.Click += Popup_Clicked;
          } catch { }
        }
        grdChart.ContextMenu.IsOpen = true;
        grdChart.ContextMenu.Visibility = Visibility.Visible;
      }
      else
      {
        // In table view the menu goes to the details grid if it was last used, else to the visible
        // table.
        if (_Details) grdDetails.CtxMenu = ctx;
        else if (grdKats.Visibility == Visibility.Visible) grdKats.CtxMenu = ctx;
        else grdData.CtxMenu = ctx;
      }
    }
    /// <summary>
    /// Verschiebt den Umsatz in einen anderen Monat
    /// </summary>
    public void VerschiebenUms()
    {
      // Moves a booking to another evaluation month by rewriting its AuswDatum in Umsätze or, for
      // rebookings, in umsZusatz.
      int ID = 0;
      string BuchungsID = "", AuswDatum = "";
      int konto = 0;
      bool bUmb = false;
      clsAuswRowData aRow = new clsAuswRowData();
      switch (mAuswData.Variante)
      {
        case Mibelix.Banco.Auswertung.Global.eVariante.DepotPositionenMonAb:
        case Mibelix.Banco.Auswertung.Global.eVariante.DepotPositionen:
        case Mibelix.Banco.Auswertung.Global.eVariante.KategorienAbsolutUms:
          // The kats-based variants take the row key of the selected grdKats row (shifted by the
          // header row); aRow stays a default object there.
          ID = mAuswData.cData.Rows[grdKats.Row + 1].RowKey;
          break;
        default:
          // Otherwise the booking ID and row object come from the selected details row.
          ID = grdDetails.GetRowData(grdDetails.Row);
          aRow = grdDetails.GetRowDataAsObject(grdDetails.Row) as clsAuswRowData;
          break;
      }
      using (RecordSet r = new RecordSet("Select * from Umsätze where ID = " + ID.ToString(), mDB))
      {
        r.MoveFirst();
        if (!r.EOF)
        {
          AuswDatum = r.GetValue("AuswDatum");
          // EditStatus with bit 2 set (e.g. 2 or 3, not 1) means the date lives in umsZusatz under
          // the row object's ZusID; if that row exists its date and ID replace the booking's.
          if ((r.GetLong("EditStatus") & 2) == 2)
          {
            BuchungsID = r.GetValue("BuchungsID");
            konto = r.GetLong("KontoID");
            r.Close();
            r.Open("Select * from umsZusatz where ID = " + aRow.ZusID.ToString(), mDB);
            r.MoveFirst();
            if (!r.EOF)
            {
              bUmb = true;
              AuswDatum = r.GetValue("AuswDatum");
              ID = r.GetLong("ID");
            }
          }
        }
        else
        {
          // IDs not found in Umsätze are looked up directly in umsZusatz.
          r.Close();
          r.Open("Select * from umsZusatz where ID = " + ID.ToString(), mDB);
          r.MoveFirst();
          if (!r.EOF)
          {
            AuswDatum = r.GetValue("AuswDatum");
          }
        }
        // No date found means no booking could be resolved; the user is told and nothing changes.
        if (AuswDatum == "")
        {
          System.Windows.MessageBox.Show("Konnte die Umsatz nicht ermitteln!", "Umsatz verschieben", MessageBoxButton.OK, MessageBoxImage.Exclamation);
          return;
        }
      }
      frmAuswVerschieben f = new frmAuswVerschieben(AuswDatum);
      f.ShowDialog();
      // On OK the new date is written to whichever table supplied the date, and the evaluation is
      // recomputed in progress mode only if the dialog asks for it.
      if (f.DialogResult.Value)
      {
        string s = bUmb ? "UmsZusatz" : "Umsätze";
        using (RecordSet r = new RecordSet("Select * from " + s + " where ID = " + ID.ToString(), mDB))
        {
          r.MoveFirst();
          if (!r.EOF)
          {
            r.SetValue("AuswDatum", f.AuswDatum);
            r.Update();
          }
        }
        if (f.Aktualisieren)
        {
          this.RedoAuswertung(false, false);
        }
      }
    }
    /// <summary>
    /// Select the next Transaction-Row from Details or Kats
    /// </summary>
    public void SelectUms(bool up, ref int pos, ref int RowData)
    {
      // Booking lists move in grdKats; otherwise the selection moves within the details grid. pos
      // and RowData return the new row and its booking ID.
      if (_isUms)
      {
        this.SelectUmsKats(up, ref pos, ref RowData);
      }
      else
      {
        int current = grdDetails.Row;
        if (up)
        {
          // Steps to the nearest row above with row data above 0; if none qualifies, current ends
          // on row 0 anyway.
          if (grdDetails.Row > 0)
          {
            for (int i = grdDetails.Row - 1; i > -1; i--)
            {
              if (grdDetails.GetRowData(i) > 0)
              {
                current = i;
                break;
              }
              current--;
            }
          }
        }
        else
        {
          // Steps down the same way; e.g. from the last booking (row 4 of 7), rows 5 and 6 have
          // data 0, so the Summe row is selected with RowData 0.
          if (grdDetails.Row < grdDetails.Rows - 1)
          {
            for (int i = grdDetails.Row + 1; i < grdDetails.Rows; i++)
            {
              if (grdDetails.GetRowData(i) > 0)
              {
                current = i;
                break;
              }
              current++;
            }
          }
        }
        grdDetails.Row = current;
        pos = grdDetails.Row;
        RowData = grdDetails.GetRowData(pos);
      }
    }
    /// <summary>
    /// Selects the next Transaction-Row from Katgorie
    /// </summary>
    public void SelectUmsKats(bool up, ref int pos, ref int RowData)
    {
      // Same search as in SelectUms, applied to grdKats; group rows have row data below 1 and are
      // skipped when a booking row exists in that direction.
      int current = grdKats.Row;
      if (up)
      {
        if (grdKats.Row > 0)
        {
          for (int i = grdKats.Row - 1; i > -1; i--)
          {
            if (grdKats.GetRowData(i) > 0)
            {
              current = i;
              break;
            }
            current--;
          }
        }
      }
      else
      {
        if (grdKats.Row < grdKats.Rows - 1)
        {
          for (int i = grdKats.Row + 1; i < grdKats.Rows; i++)
          {
            if (grdKats.GetRowData(i) > 0)
            {
              current = i;
              break;
            }
            current++;
          }
        }
      }
      grdKats.Row = current;
      pos = grdKats.Row;
      RowData = grdKats.GetRowData(pos);
    }
    #endregion
    #endregion

    #region Detail
    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
      // First point where the host is laid out, so the chart is drawn here for the first time.
      mbLoaded = true;
      this.RefreshChart(true);
    }

    private void grdDetails_GridDblClicked(int Row, int ID)
    {
      // The reported count is the number of rows with row data above 0, which excludes the
      // separator and Summe rows; e.g. 5 bookings report 5.
      if (ShowUmsDetails != null)
      {
        int masterRows = 0;
        if (ID < 1) ID = grdDetails.GetRowData(Row);
        for (int i = 0; i < grdDetails.Rows; i++)
        {
          if (grdDetails.GetRowData(i) > 0) masterRows++;
        }
        ShowUmsDetails(Row, masterRows, ID);
      }
    }
    /// <summary>
    /// Returns the currently selected row
    /// </summary>
    public int Row
    {
      get
      {
        // Booking lists select in grdKats, all others in the details grid.
        if (this.mAuswData.Variante.ToString().IndexOf("Umsätze") > 0) return grdKats.Row; else return grdDetails.Row;
      }
    }
    /// <summary>
    /// Returns the currently selected rows ID
    /// </summary>
    public int ID
    {
      get
      {
        if (this.mAuswData.Variante.ToString().IndexOf("Umsätze") > 0)
          return grdKats.GetRowData(grdKats.Row); else
          return grdDetails.GetRowData(grdDetails.Row);
      }
    }
    /// <summary>
    /// Returns the number of rows with data != grid
    /// </summary>
    public int Rows
    {
      // Counts rows with row data above 0, i.e. booking rows, leaving out group, separator and sum
      // rows.
      get
      {
        int result = 0;
        if (this.mAuswData.Variante.ToString().IndexOf("Umsätze") > 0)
        {
          for (int i = 0; i < grdKats.Rows; i++)
          {
            if (grdKats.GetRowData(i) > 0) result++;
          }
        }
        else
        {
          for (int i = 0; i < grdDetails.Rows; i++)
          {
            if (grdDetails.GetRowData(i) > 0) result++;
          }
        }
        return result;
      }
    }
    #endregion

    #region Popup-Events
    /// <summary>
    /// Menü-Ereignis Grid-Kategorien
    /// </summary>
    private void grdKats_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent)
    {
      // A grdKats menu leaves _Details as it was.
      this.PopupShow(clickEvent);
    }

    /// <summary>
    /// Menü-Ereignis Grid-Kategorien
    /// </summary>
    private void grdKats_PopupClick(string key)
    {
      this.PopupClicked(key);
    }
    /// <summary>
    /// Menü-Ereignis Grid-Umsätze
    /// </summary>
    private void grdData_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent)
    {
      // Marks the flat table as the active grid before asking the host for its menu.
      this._Details = false;
      this.PopupShow(clickEvent);
    }

    /// <summary>
    /// Menü-Ereignis Grid-Umsätze
    /// </summary>
    private void grdData_PopupClick(string key)
    {
      this.PopupClicked(key);
    }

    private void Popup_Clicked(object sender, RoutedEventArgs e)
    {
      // Menu items carry their key in Tag.
      MenuItem m = sender as MenuItem;
      this.PopupClicked(m.Tag.ToString());
    }

    private void PopupShow(MibelixContextMenu.PopupClickEvent clickEvent, bool Details = false)
    {
      if (Popup != null)
      {
        Popup(clickEvent, Details);
      }
    }

    private void PopupClicked(string key)
    {
      if (PopupClick != null)
      {
        PopupClick(key);
      }
    }

    #endregion

    #region Bereich-Combo

    /// <summary>
    /// Holt das frühste Datum aus der Umstab
    /// </summary>
    /// <param name="iKontoID"></param>
    /// <returns></returns>
    private DateTime GetFirstDateForKonto(int iKontoID)
    {
      // Runs the query from MakeMinString and converts the first field from its HBCI date form;
      // returns DateTime.MinValue when there is no row or the field is null.
      string sSql = Mibelix.Banco.Auswertung.SQL.MakeMinString(iKontoID);
      RecordSet rs = new RecordSet(sSql, mDB);
      rs.MoveFirst();
      if (!rs.EOF)
      {
        if (rs.GetField(0) != null)
          return Convert.ToDateTime(MibelixProcs.ConvHbci2Date(rs.GetField(0)));
      }
      return DateTime.MinValue;
    }
    /// <summary>
    /// Holt das späteste Datum aus der Umstab
    /// </summary>
    /// <param name="iKontoID"></param>
    /// <returns></returns>
    private DateTime GetLastDateForKonto(int iKontoID)
    {
      // Same as GetFirstDateForKonto, using the query from MakeMaxString.
      string sSql = Mibelix.Banco.Auswertung.SQL.MakeMaxString(iKontoID);
      RecordSet rs = new RecordSet(sSql, mDB);
      rs.MoveFirst();
      if (!rs.EOF)
      {
        if (rs.GetField(0) != null)
          return Convert.ToDateTime(MibelixProcs.ConvHbci2Date(rs.GetField(0)));
      }
      return DateTime.MinValue;
    }

    private void bereich_SelectionChanged()
    {
      // Ignored until loaded; the month checkbox is offered for ranges that contain "Monate" at a
      // position above 0 or "aktuelles Kalenderjahr".
      if (!mbLoaded) return;
      bool b = (bereich.Bereich.IndexOf("Monate") > 0 ||
                bereich.Bereich.IndexOf("aktuelles Kalenderjahr") > -1);
      chkMonth.Visibility = (b) ? Visibility.Visible : Visibility.Collapsed;
    }
    #endregion

    #region sonstiges
    private void cboDarstellung_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      if (!mbLoaded) { 
      }
    }

    #endregion
    #region Context-Menu - Detail
    /// <summary>
    /// DIe Tabelle
    /// </summary>
    private void mnuGrid_Click(object sender, RoutedEventArgs e)
    {
      // Opens the details grid's column options.
      this.grdDetails.ZeigeOptions(true);
    }

    private void grdDetails_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent)
    {
      // Marks the details grid as active and passes Details true with the menu request.
      this._Details = true;
      this.PopupShow(clickEvent, true);
    }

    private void grdDetails_PopupClick(string key)
    {
      this.PopupClicked(key);
    }
    #endregion

    #region Grid-Events
    private void grdDetails_GridClicked(int Row, int ID)
    {
      this._Details = true;
    }
    private void grdData_GridClicked(int Row, int ID)
    {
      this._Details = false;

    }

    private void grdData_GridLoaded()
    {
    }

    private void grdKats_GridClicked(int Row, int ID)
    {
      this._Details = false;
    }

    #endregion

    private void SetColumns(bool show)
    {
      // Shows or collapses the two column checkboxes together.
      if (show)
      {
        this.chkColPcnt.Visibility = Visibility.Visible;
        this.chkColSumme.Visibility = Visibility.Visible;
      }
      else
      {
        this.chkColPcnt.Visibility = Visibility.Collapsed;
        this.chkColSumme.Visibility = Visibility.Collapsed;
      }

    }

    private void chkColPcnt_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        // A checked box hides the third-last grdKats column, e.g. index 7 of 10; errors such as a
        // grid without columns are swallowed.
        int cols = grdKats.Columns;
        mAuswData.colPcnt = chkColPcnt.IsChecked.Value;
        grdKats.Column(cols - 3).Visibility = mAuswData.colPcnt ? Visibility.Collapsed : Visibility.Visible;

      }
      catch { }
    }

    private void chkColSumme_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        // A checked box hides the fourth-last column, e.g. index 6 of 10.
        int cols = grdKats.Columns;
        mAuswData.colSumme = chkColSumme.IsChecked.Value;
        grdKats.Column(cols - 4).Visibility = mAuswData.colSumme ? Visibility.Collapsed : Visibility.Visible;
      }
      catch { }
    }
    #region Chart
    private void chkZoomX_Click(object sender, RoutedEventArgs e)
    {
      // X scaling is computed from the host's current width.
      _Chart.ScaleChartX(this.mChart.ActualWidth, chkZoomX.IsChecked.Value);
      this.RefreshChart(false);
    }

    private void chkScale_Click(object sender, RoutedEventArgs e)
    {
      // Stores the Y zoom choice and scales with the saved minimum and maximum.
      mAuswData.YZoomed = chkScale.IsChecked.Value;
      _Chart.ScaleChart(mAuswData.GrafikMin, mAuswData.GrafikMax, mAuswData.YZoomed);
      this.RefreshChart(false);
    }

    private void chkGridLines_Click(object sender, RoutedEventArgs e)
    {
      // Stored in the data and set on the chart without a refresh.
      mAuswData.Gridlines = chkGridLines.IsChecked.Value;
      _Chart.GridLinesX = mAuswData.Gridlines;
    }
    #endregion

    private void img_MouseDown(object sender, MouseButtonEventArgs e)
    {
      img.ContextMenu.IsOpen = true;
    }

    private void grdChart_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      // Re-fits the chart to the new panel height.
      mChart.Animate(grdChart.ActualHeight, 0);
    }

    private void grdData_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      // Reports the splitter position through the getter, which may shrink the upper row to keep
      // the lower row's minimum.
      SplitterDragCompletedEventHandler s = SplitterDragCompleted;
      double pos2 = grdGrid.RowDefinitions[2].ActualHeight;
      if (s != null)
      {
        s(this.SplitterPos);
      }
    }
    private void grdData_CellChanged(int Row, int ID)
    {
      // The grid's second argument is used as the column index for GridClicked.
      this.GridClicked(Row, ID);
    }

    private void MibelixButton_Click(object sender, RoutedEventArgs e)
    {

    }

    private void tbAusw_Click(string key)
    {
      // Every toolbar key runs the Aktualisieren logic.
      btnAktualisieren_Click(null, null);
    }

    void PositionOptions(bool bTop = true)
    {
      // Moves the option panels between a horizontal strip on top and a column on the left, and
      // stores the choice in the user options; errors are swallowed.
      try
      {
        if (bTop)
        {
          BralaLia.Serializer.CurUser.Option.Flag.AuswShowOptionsTop = true;
          imgOp.Source = imgDown;
          this.btnOp.ToolTip = "Auswertung Optionen links anzeigen";

          // Top layout: the left columns collapse, and the options panel spans all three columns
          // horizontally.
          grd.ColumnDefinitions[0].Width = new GridLength(0);
          grd.ColumnDefinitions[1].Width = new GridLength(0);
          Grid.SetColumnSpan(spOptionen, 3);
          spOptionen.Orientation = Orientation.Horizontal;

          // The chart option panel moves from the options panel into the chart area at index 0,
          // with a fixed width of 225 that matches the chart margin set below.
          spOptionen.Children.Remove(spGrapf);
          grdGraph.Children.Insert(0, spGrapf);
          Grid.SetColumnSpan(spGrapf, 2);
          spGrapf.Width = 225;
          spGrapf.Margin = new Thickness(0, -5, 0, 0);
          spGrapf.VerticalAlignment = VerticalAlignment.Top;
          spGrapf.HorizontalAlignment = HorizontalAlignment.Left;

          spAusw.Orientation = Orientation.Horizontal;
          tbAusw.Margin = new Thickness(0, 10, 0, 0);
          tbAusw.Width = 195;
          gbBtn.Margin = new Thickness(0, 2, 0, 0);

          // The 60-pixel top margins leave room for the options strip above table and chart.
          grdGrid.Margin = new Thickness(0, 60, 0, 0);
          grdGraph.Margin = new Thickness(0, 60, 0, 0);

          gbDarstellung.Height = 50;
          gbDarstellung.Margin = new Thickness(0, 0, 0, 0);
          spDarstellung.Orientation = Orientation.Horizontal;
          cboDarstellung.Margin = new Thickness(5, 2, 0, 0);
          cboDarstellung.Width = 150;
          cboDarstellung.VerticalAlignment = VerticalAlignment.Center;
          chkColSumme.VerticalAlignment = VerticalAlignment.Center;
          chkColPcnt.VerticalAlignment = VerticalAlignment.Center;
          chkColSumme.Margin = new Thickness(10, 0, 0, 0);
          chkColPcnt.Margin = new Thickness(10, 0, 0, 0);
          chkMonth.Margin = new Thickness(5, 8, 0, 0);
          bereich.VerticalAlignment = VerticalAlignment.Center;
          grdChart.Margin = new Thickness(225, 0, 0, 0);
        }
        else
        {
          // Left layout first moves the chart option panel back to index 1 of the options panel;
          // if that fails, nothing else changes, including the stored flag.
          try
          {
            grdGraph.Children.Remove(spGrapf);
            spOptionen.Children.Insert(1, spGrapf);
          } catch { return; }
          BralaLia.Serializer.CurUser.Option.Flag.AuswShowOptionsTop = false;
          imgOp.Source = imgTop;
          this.btnOp.ToolTip = "Auswertung Optionen oben anzeigen";
          // Restores the 225-pixel options column and its 5-pixel gap, and resets sizes to
          // automatic (NaN) where the top layout fixed them.
          grd.ColumnDefinitions[0].Width = new GridLength(225);
          grd.ColumnDefinitions[1].Width = new GridLength(5);
          Grid.SetColumnSpan(spOptionen, 1);
          spOptionen.Orientation = Orientation.Vertical;

          Grid.SetColumnSpan(spGrapf, 1);
          spGrapf.Width = Double.NaN;
          spGrapf.Margin = new Thickness(0);
          spGrapf.VerticalAlignment = VerticalAlignment.Stretch;
          spGrapf.HorizontalAlignment = HorizontalAlignment.Stretch;

          spAusw.Orientation = Orientation.Vertical;
          tbAusw.Margin = new Thickness(0, 5, 0, 0);
          tbAusw.Width = 215;
          gbBtn.Margin = new Thickness(0);

          grdGrid.Margin = new Thickness(0, 10, 0, 0);
          grdGraph.Margin = new Thickness(0, 10, 0, 0);

          gbDarstellung.Height = Double.NaN;
          gbDarstellung.Margin = new Thickness(0, 5, 0, 0);
          spDarstellung.Orientation = Orientation.Vertical;
          cboDarstellung.Margin = new Thickness(0, 5, 0, 0);
          cboDarstellung.Width = Double.NaN;
          cboDarstellung.VerticalAlignment = VerticalAlignment.Top;
          chkColSumme.VerticalAlignment = VerticalAlignment.Top;
          chkColPcnt.VerticalAlignment = VerticalAlignment.Top;
          chkColSumme.Margin = new Thickness(0, 5, 0, 0);
          chkColPcnt.Margin = new Thickness(0, 5, 0, 0);
          chkMonth.Margin = new Thickness(0, 5, 0, 0);
          bereich.VerticalAlignment = VerticalAlignment.Top;
          grdChart.Margin = new Thickness(0, 0, 0, 0);
        }
      } catch { }
    }

    private void btnOp_MouseDown(object sender, MouseButtonEventArgs e)
    {
      PositionOptions(!BralaLia.Serializer.CurUser.Option.Flag.AuswShowOptionsTop);
    }

    private void btnOp_Click(object sender, RoutedEventArgs e)
    {

      PositionOptions(!BralaLia.Serializer.CurUser.Option.Flag.AuswShowOptionsTop);

    }
  }
}
