/*
 * Shows the saved Auswertungen rows flagged with Grafik = 1 as a strip of buttons in spTB, each
 * paired by position with a MibelixTabItem in tcAusw that holds a MibelixChart, and clicking a
 * button selects the matching tab. Charts load lazily: a button whose ToolTip is still null has
 * not been loaded, so btn_Click loads it through BraneRel and then stores its VariantenString as
 * the ToolTip. The shared state aktAusw (shown index), AnzAusw (count), btnTag (right-clicked
 * index or -1) and each button's Tag (its position) must stay in step with both collections, so
 * every insert, remove or move renumbers the Tags. Context menus from a chart or a button route
 * through Popup_Clicked into the change, remove, delete, add, options and move operations, which
 * write back to the Auswertungen table, whose Flags column holds the display order. Fill must run
 * first, since it supplies the connection and accounts and builds the strip.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml.Linq;
using Mibelix.Banco.Db;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Option;
using Mibelix.Banco.Auswertung;
using System.Data;
using System.Xml.Serialization;
using System.Linq;
using Mibelix.Banco.Controls.Charts;
using System.Windows.Media.Effects;
using Mibelix.Banco.Controls;
using Microsoft.Win32;
using System.Diagnostics.Eventing.Reader;

namespace Mibelix.Banco.Controls
{
    /// <summary>
    /// Interaction logic for MibelixUebersichtsgrafik.xaml
    /// </summary>
    public partial class MibelixUebersichtsgrafik : UserControl
    {
        /// <summary>
        /// Raised from btn_Click after a chart is shown, with that chart button's ToolTip text,
        /// which is the VariantenString of its Auswertung; it is skipped while the ToolTip is still
        /// null.
        /// </summary>
        public delegate void AuswertungChangedEventHandler( string ToolTip);
        public event AuswertungChangedEventHandler AuswertungChanged;

        /// <summary>
        /// Connection used for every Auswertungen query and update; it is null until Fill runs.
        /// </summary>
        Db.Connection mDB;
        /// <summary>
        /// Accounts passed on to each BraneRel that loads or creates a chart.
        /// </summary>
        Mibelix.Banco.Procs.MibelixKonten mKonten;
        /// <summary>
        /// Number of charts in the strip; the last child of spTB is not counted, so it normally
        /// equals spTB.Children.Count - 1 and tcAusw.Items.Count.
        /// </summary>
        private int AnzAusw = 0;
        /// <summary>
        /// Index of the chart being shown, used for both spTB.Children and tcAusw.Items.
        /// </summary>
        private int aktAusw = 0;
        /// <summary>
        /// Chart height, set to the height handed to Fill or SetHeight minus 42; btn_Click only
        /// resizes charts when it is above 0.
        /// </summary>
        private double mHeight = 0;
        /// <summary>
        /// Set whenever charts are added, changed, removed or their options saved; nothing in this
        /// class sets it back to false.
        /// </summary>
        private bool mDirty = false;
        /// <summary>
        /// Background brush taken from the grid settings in Fill and reused for the control, tabs
        /// and unselected buttons.
        /// </summary>
        private Brush brushSB;
        /// <summary>
        /// Guards btn_Click against re-entry; while true a further call returns at once, which
        /// matters because btn_Click is called from inside other operations.
        /// </summary>
        private bool mBusy = false;
        /// <summary>
        /// Pack URIs for the arrow images; DoButtons picks the normal or the _dis variant by
        /// enabled state.
        /// </summary>
        private string Img_Left = "pack://application:,,,/MIBELIXBanCo10;component/Resources/left.png";
        private string Img_Left_Dis = "pack://application:,,,/MIBELIXBanCo10;component/Resources/left_dis.png";
        private string Img_Right = "pack://application:,,,/MIBELIXBanCo10;component/Resources/right.png";
        private string Img_Right_Dis = "pack://application:,,,/MIBELIXBanCo10;component/Resources/right_dis.png";
        /// <summary>
        /// Position of the button that was right-clicked, or -1 when actions should apply to the
        /// shown chart at aktAusw; Popup_Clicked resets it after each action.
        /// </summary>
        private int btnTag = -1;
        /// <summary>
        /// Writer reopened by every WriteProtokoll call; being static it is shared by all instances
        /// of the control.
        /// </summary>
        static StreamWriter sr;
        /// <summary>
        /// Full path of the append-only log file, built in the constructor.
        /// </summary>
        private string mCurUserPath = "";

        public MibelixUebersichtsgrafik()
        {
            InitializeComponent();
            // The thin line under the strip uses the grid highlight colour.
            lnTB.Stroke = Mibelix.Banco.Grids.Global.grdCustom.ZeileMarkiert;
            // The setting value is concatenated directly with the file name, so it has to end with
            // a path separator for BanCo.log to land inside that folder.
            mCurUserPath = BralaLia.GetSetting(BralaLia.mibelixSettings.sCurUserPath) + @"BanCo.log";
        }

        /// <summary>
        /// Builds the strip from the database and shows one chart; it must run before any other
        /// member, since it sets mDB and mKonten. Example: with dHeight 400 each chart is drawn 358
        /// high.
        /// </summary>
        public void Fill(Db.Connection Db, Mibelix.Banco.Procs.MibelixKonten konten, double dHeight)
        {
            // Stretches the line under the strip to the current width.
            lnTB.X2 = this.ActualWidth;
            mDB = Db;
            mKonten = konten;
            // Reset before FillToolBar counts the rows again, so calling Fill twice does not
            // double the count.
            AnzAusw = 0;
            mHeight = dHeight - 42;

            brushSB = AldaTraSettings.grdCustom.Hintergrund;
            this.Background = brushSB;
            grdTop.Background = brushSB;
            tcAusw.Background = brushSB;

            // Fills spTB and tcAusw and sets AnzAusw; it may also hide the whole control when
            // nothing can be shown.
            FillToolBar();

            // With two or more charts the arrows appear; the first chart is shown at this point,
            // so left starts disabled and right enabled, and the strip moves 23 units right to
            // leave room for the left arrow.
            if (AnzAusw > 1)
            {
                DoButtons(false, true);
                btnLeft.Visibility = Visibility.Visible;
                btnRight.Visibility = Visibility.Visible;
                btnRight.Width = 22;
                grdTop.Margin = new Thickness(23, 0, 0, 0);
            }
            else
            {
                // A single chart button sits flush at margin -1, and the arrows are hidden and
                // take no width.
                MibelixButton btn1 = (MibelixButton)spTB.Children[0];
                btn1.Margin = new Thickness(-1, 0, 0, 0);
                btnLeft.Visibility = Visibility.Hidden;
                btnRight.Visibility = Visibility.Hidden;
                btnRight.Width = 0;
                grdTop.Margin = new Thickness(0, 0, 0, 0);
            }

            // Runs only when at least one chart button exists besides the last child of spTB.
            if (spTB.Children.Count > 1)
            {
                // Restores the last shown chart. Example: with three charts spTB has four
                // children, so a stored index of 3 or more falls back to 0.
                int i = Mibelix.Banco.Option.BralaLia.Setting.UebersichtGrafikIndex;
                if (i >= spTB.Children.Count-1)
                    i = 0;
                MibelixButton btn = (MibelixButton)spTB.Children[i];
                // btn_Click parses the Tag, so a missing Tag is replaced with 0 first.
                if (btn.Tag == null)
                    btn.Tag = 0;
                WriteProtokoll("Show Übersichtsgrafik: " + (i + 1).ToString());
                // A null event argument is accepted; btn_Click only uses the sender.
                btn_Click(btn, null);
            }
            WriteProtokoll("Übersichtsgrafik laden beendet");
        }

        /// <summary>
        /// Shows the full exception text and marks the exception handled, so WPF does not end the
        /// application for it.
        /// </summary>
        private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            string sMessage = "Ein Fehler ist aufgetreten:\n" + e.Exception.ToString();
            MessageBox.Show(sMessage, "MibelixUebersichtsgrafik", MessageBoxButton.OK, MessageBoxImage.Error);
            e.Handled = true;
        }

        /// <summary>
        /// True once the strip or a stored Auswertung was changed by this control.
        /// </summary>
        public bool IsDirty
        {
            get { return mDirty; }
        }

        /// <summary>
        /// No CheckRights call happens on this path, unlike the context menu entry and the add
        /// button.
        /// </summary>
        public void NeueAuswertung()
        {
            AddNewAuswertung();
        }
        /// <summary>
        /// Same as pressing the add button, including its rights check and chooser dialog.
        /// </summary>
        public void AddAuswertung()
        {
            btnAdd_Click(null, null);
        }
        /// <summary>
        /// Resets btnTag so Change edits the shown chart; GetChart also wires this method to each
        /// chart's AuswertungChange event.
        /// </summary>
        public void GrafikAnpassen()
        {
            btnTag = -1;
            Change();
        }
        /// <summary>
        /// Targets the shown chart; GetChart also wires this method to each chart's
        /// AuswertungDelete event.
        /// </summary>
        public void DeleteAuswertung()
        {
            btnTag = -1;
            Delete();
        }
        /// <summary>
        /// Targets the shown chart; GetChart also wires this method to each chart's
        /// AuswertungRemove event.
        /// </summary>
        public void RemoveFromUebersicht()
        {
            btnTag = -1;
            RemoveFromStart();
        }
        public void Options()
        {
            ShowOptions();
        }
        /// <summary>
        /// Caption of the button at aktAusw in spTB, which is the shown chart's title.
        /// </summary>
        public string Grafik
        {
            get
            {
                MibelixButton btn = (MibelixButton)spTB.Children[aktAusw];
                return btn.Content.ToString();
            }
        }
        /// <summary>
        /// True only with two or more charts when the shown one is not the first, the condition
        /// under which GrafikLeft has a place to move to. Example: AnzAusw 3 and aktAusw 0 gives
        /// false.
        /// </summary>
        public bool ShowGrafikLeft
        {
            get
            {
                if (AnzAusw > 1)
                {
                    if (aktAusw > 0)
                        return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Example: with AnzAusw 3, aktAusw 1 gives true and aktAusw 2 gives false.
        /// </summary>
        public bool ShowGrafikRight
        {
            get
            {
                if (AnzAusw > 1)
                {
                    if (aktAusw < AnzAusw - 1)
                        return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Requires ShowGrafikLeft to be true, since MoveGrafik itself checks no bounds.
        /// </summary>
        public void GrafikLeft()
        {
            MoveGrafik(true);
        }
        public void GrafikRight()
        {
            MoveGrafik(false);
        }
        /// <summary>
        /// Resizes every chart to the new control height; the 42 units taken off match Fill.
        /// </summary>
        public void SetHeight(double dHeight)
        {
            try
            {
                // Heights below 6 are ignored and leave mHeight unchanged.
                if (dHeight < 6)
                    return;

                mHeight = dHeight - 42;
                this.Height = dHeight;
                // Each tab and its chart get mHeight - 5; any exception, such as a tab whose
                // Content is not a MibelixChart, stops the loop and is swallowed by the empty
                // catch.
                foreach (MibelixTabItem ite in tcAusw.Items)
                {
                    ite.Height = mHeight-5;
                    MibelixChart chart = ite.Content as MibelixChart;
                    chart.Height = mHeight - 5;
                    chart.Animate(mHeight-5, 0);
                }
            }
            catch 
            {
            }
        }

        #region private
        /// <summary>
        /// Rebuilds spTB and tcAusw from the Auswertungen rows marked Grafik = 1, ordered by Flags,
        /// then Typ and Titel; with no such rows it builds a single start chart instead.
        /// </summary>
        private void FillToolBar()
        {
            string sSql = "SELECT * FROM Auswertungen WHERE Grafik = 1 order by Flags, Typ, Titel";

            // alle Items entfernen
            tcAusw.Items.Clear();
            // Removes every button except the last child of spTB, which stays in place behind the
            // chart buttons.
            if (spTB.Children.Count > 1)
                spTB.Children.RemoveRange(0, spTB.Children.Count - 1);

            using (RecordSet rs = new RecordSet(sSql, mDB))
            {
                rs.MoveFirst();
                // No stored chart: BraneRel in LoadStart mode with ID 0 builds a default chart; if
                // that fails the whole control is hidden and AnzAusw stays 0.
                if (rs.EOF)
                {
                    WriteProtokoll("keine gespeicherte Übersichtsgrafik");
                    btnLeft.Visibility = Visibility.Hidden;
                    btnRight.Visibility = Visibility.Hidden;
                    btnRight.Width = 0;
                    grdTop.Margin = new Thickness(0, 0, 0, 0);

                    MibelixChart chart = new MibelixChart();
                    BraneRel ausw = new BraneRel(mDB, "LoadStart", chart, 0, mKonten);
                    if (!ausw.Result)
                    {
                        ausw.Close();
                        this.Visibility = Visibility.Hidden;
                        return;
                    }
                    // The start chart's button gets ID 0 and Tag 0, and its ToolTip is set from
                    // the VariantenString, so btn_Click does not load it again from the database.
                    AddAuswertungToToolBar(ausw, 0, 0);
                    MibelixButton btn1 = (MibelixButton)spTB.Children[0];
                    btn1.Margin = new Thickness(-1, 0, 0, 0);
                    // Template without a hover effect for the single start button.
                    btn1.Template = (ControlTemplate)TryFindResource("NoMouseOverMibelixButtonTemplate"); ;
                    SetChart(chart, ausw);

                    MibelixTabItem ite = new MibelixTabItem();
                    ite.Background = brushSB;
                    ite.HorizontalAlignment = HorizontalAlignment.Stretch;
                    ite.VerticalAlignment = VerticalAlignment.Stretch;
                    // Unlike GetChart, this chart is visible at once and only wires the two popup
                    // events, not the change, remove and delete events.
                    chart.VerticalAlignment = VerticalAlignment.Bottom;
                    chart.HorizontalAlignment = HorizontalAlignment.Stretch;
                    chart.Margin = new Thickness(-2, -5, 0, 5);
                    chart.ChartPopup += new MibelixChart.ChartPopupDel(PopupShow);
                    chart.ChartPopupClick += new MibelixChart.ChartPopupClickEvent(Popup_Clicked);
                    ite.Content = chart;
                    tcAusw.Items.Add(ite);

                    ausw.Close();
                    AnzAusw = 1;
                    // The start chart counts as a change, so IsDirty is true right after such a
                    // Fill.
                    mDirty = true;
                }
                else
                {
                    // Stored charts: each row gets a button at the next index and an empty hidden
                    // chart; the charts are loaded later, on first click.
                    int iIndex = 0;
                    while (!rs.EOF)
                    {
                        int iID = rs.GetLong("ID");
                        string sTitel = rs.GetValue("Titel");
                        int flags = rs.GetLong("Flags");
                        WriteProtokoll("Add Übersichtsgrafik: " + sTitel + " (" + flags.ToString() + ")");
                        // AddToolBar inserts before the last child of spTB, so the buttons keep
                        // the row order.
                        AddToolBar(iIndex++, iID, sTitel);
                        rs.MoveNext();
                        AnzAusw++;
                    }
                    this.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Adds a button and a tab with an empty chart for a stored Auswertung. The button is
        /// inserted at Index while the tab is appended, so Index must equal the current number of
        /// chart buttons to keep both lists aligned. Example: with two chart buttons plus the last
        /// child, Index 2 places the new button third, just before that last child.
        /// </summary>
        private void AddToolBar(int Index, int ID, string Name, bool bNew = false)
        {
            string sName = "";
            // Untitled rows get a 1-based name: Index 0 becomes 'Auswertung 1'.
            if (string.IsNullOrEmpty(Name))
                sName = "Auswertung " + (Index + 1).ToString();
            else
                sName = Name;

            MibelixButton btn = GetBtn(sName, null, Index, ID, bNew);
            MibelixTabItem ite = new MibelixTabItem();
            ite.Background = brushSB;
            ite.Content = GetChart();
            ite.HorizontalAlignment = HorizontalAlignment.Stretch;
            ite.VerticalAlignment = VerticalAlignment.Stretch;
            tcAusw.Items.Add(ite);
            spTB.Children.Insert(Index, btn);
        }

        /// <summary>
        /// Adds only the button for an Auswertung that a BraneRel already holds; the caller adds
        /// the tab itself.
        /// </summary>
        private void AddAuswertungToToolBar(BraneRel ausw, int Index, int ID, bool bNew = false)
        {
            string sName = "";
            if (string.IsNullOrEmpty(ausw.AuswertungData.Name))
                sName = "Auswertung " + (Index + 1).ToString();
            else
                sName = ausw.AuswertungData.Name;

            // The ToolTip is passed along, but GetBtn drops it when bNew is true, so a new button
            // still counts as not loaded.
            MibelixButton btn = GetBtn(sName, ausw.AuswertungData.VariantenString, Index, ID, bNew);
            spTB.Children.Insert(Index, btn);
        }

        /// <summary>
        /// Creates a hidden chart and wires its popup, change, remove and delete events to this
        /// control, so actions raised from inside a chart reset btnTag and target the shown chart.
        /// </summary>
        private MibelixChart GetChart()
        {
            MibelixChart chart = new MibelixChart();
            chart.Visibility = Visibility.Hidden;
            chart.VerticalAlignment = VerticalAlignment.Bottom;
            chart.HorizontalAlignment = HorizontalAlignment.Stretch;
            chart.ChartPopup += new MibelixChart.ChartPopupDel(PopupShow);
            chart.ChartPopupClick += new MibelixChart.ChartPopupClickEvent(Popup_Clicked);
            chart.Margin = new Thickness(-2, 0, 0, 5);
            chart.AuswertungChange += new MibelixChart.AuswertungChangeEventHandler(GrafikAnpassen);
            chart.AuswertungRemove += new MibelixChart.AuswertungRemoveEventHandler(RemoveFromUebersicht);
            chart.AuswertungDelete += new MibelixChart.AuswertungDeleteEventHandler(DeleteAuswertung);
            return chart;
        }

        /// <summary>
        /// Builds a chart button whose Tag holds its position and whose ID holds the Auswertungen
        /// row; a null ToolTip marks the chart as not yet loaded. The width of 160 is the same step
        /// BringButtonIntoView uses.
        /// </summary>
        private MibelixButton GetBtn(string Name, string sToolTip, int Index, int ID, bool bNew = false)
        {
            MibelixButton btn = new MibelixButton();
            btn.Content = Name;
            if (!bNew)
                btn.ToolTip = sToolTip;
            btn.Margin = new Thickness(1, 0, 0, 0);
            btn.BorderThickness = new Thickness(0,0,0,0);
            btn.Height = 30;
            btn.Width = 160;
            btn.Tag = Index;
            btn.ID = ID;
            btn.Style = (Style)FindResource("AuswertungSelectedStyle");
            btn.Click += new RoutedEventHandler(btn_Click);
            // Both the press and the release of the right button go to Right_Down.
            btn.PreviewMouseRightButtonDown += new MouseButtonEventHandler(Right_Down);
            btn.PreviewMouseRightButtonUp += new MouseButtonEventHandler(Right_Down);
            btn.Foreground = AldaTraSettings.grdCustom.TextFarbe;
            btn.Background = brushSB;

            return btn;
        }

        /// <summary>
        /// Copies data, chart type, labels, legend and zoom from the chart a BraneRel holds onto
        /// the displayed chart; without a BraneRel it sets type 0, no labels, no legend and
        /// unzoomed scales.
        /// </summary>
        private void SetChart(MibelixChart chart, BraneRel ausw = null)
        {
            Controls.Charts.DataContainerBanco ds = null;
            int iTyp = 0;
            bool bLabels = false;
            bool bLegend = false;
            bool bZoomed = false;
            bool bYZoomed = false;
            AuswData auswData = null;
            if (ausw != null)
            {
                ds = ausw.GetChartData;
                MibelixChart ch = ausw.GetChart();
                iTyp = ch.ChartTypeAsInt;
                bLabels = ch.ShowLabels;
                bLegend = ch.ShowLegend;
                bZoomed = ch.ZoomedX;
                auswData = ausw.AuswertungData;
                bYZoomed = auswData.YZoomed;
            }

            if (ds != null)
                chart.showData(ds);

            chart.ChartTypeAsInt = iTyp;
            chart.ShowLabels = bLabels;
            chart.ShowLegend = bLegend;
            // X scaling uses the chart's current width; Y uses GrafikMin and GrafikMax only when
            // the Auswertung is Y-zoomed, otherwise ScaleChart(0, 0, false).
            chart.ScaleChartX(chart.ActualWidth, bZoomed);
            if (bYZoomed)
                chart.ScaleChart(auswData.GrafikMin, auswData.GrafikMax, true);
            else
                chart.ScaleChart(0, 0, false);
        }

        /// <summary>
        /// Shows the chart for the clicked button: it selects the tab at the button's Tag,
        /// highlights the button, loads the chart on first use, updates the arrows and scroll
        /// position, raises AuswertungChanged and stores the index as the startup setting. Many
        /// operations call it directly with a button and null arguments.
        /// </summary>
        private void btn_Click(object sender, RoutedEventArgs e)
        {
            // Re-entry guard: a nested call returns without doing anything.
            if (mBusy)
                return;
            mBusy = true;
            short sTag = 0;

            // With a null sender only the index is saved.
            if (sender != null)
            {
                MibelixButton btn = (MibelixButton)sender;
                if (btn == null)
                    return;

                short.TryParse( btn.Tag.ToString(), out sTag);
                tcAusw.SelectedIndex = sTag;
                SetButtonColor(sTag);

                // bUp tells BringButtonIntoView whether the selection moved to a higher index.
                // Example: going from aktAusw 1 to Tag 3 gives bUp true.
                bool bUp = aktAusw < sTag;
                aktAusw = sTag;

                // A null ToolTip means not loaded yet, so BraneRel in Load mode fills the chart
                // from the row with btn.ID.
                if (btn.ToolTip == null)
                {
                    MibelixTabItem ite = tcAusw.Items[sTag] as MibelixTabItem;
                    MibelixChart chart = ite.Content as MibelixChart;
                    BraneRel wiz = new BraneRel(mDB, "Load", chart, btn.ID, mKonten, true);
                    bool bRes = wiz.Result;
                    if (bRes)
                    {
                        // Setting the ToolTip marks the chart as loaded, so later clicks take the
                        // else branch.
                        btn.ToolTip = wiz.AuswertungData.VariantenString;
                        SetChart(chart, wiz);

                        if (mHeight > 0)
                        {
                            chart.Height = mHeight;
                            chart.Animate(mHeight);
                        }
                        chart.Visibility = Visibility.Visible;
                        chart.ShowChart = true;
                    }
                    else
                    {
                        // On failure the ToolTip stays null, so the next click tries loading
                        // again; a cancel hides the chart, and any other failure sets ShowChart to
                        // false.
                        chart.Visibility = Visibility.Visible;
                        if (!wiz.IsCanceled)
                            chart.ShowChart = false;
                        else
                            chart.HideChart = true;
                    }
                    wiz.Close();
                }
                else
                {
                    // Already loaded: only the height and size are refreshed.
                    MibelixTabItem ite = tcAusw.Items[sTag] as MibelixTabItem;
                    MibelixChart chart = ite.Content as MibelixChart;
                    if (mHeight > 0)
                    {
                        chart.Height = mHeight;
                        chart.Animate(mHeight);
                        chart.Resize(this.ActualWidth, mHeight);
                    }
                    chart.ShowChart = true;
                }

                // The arrows use tcAusw.Items.Count rather than AnzAusw, so they are right even
                // when the caller raises AnzAusw after this call, as the add methods do.
                if (AnzAusw > 0)
                {
                    DoButtons(sTag > 0, sTag < tcAusw.Items.Count - 1);
                    BringButtonIntoView(btn, bUp);
                    AuswertungChangedEventHandler handler = AuswertungChanged;
                    if (handler != null && btn.ToolTip != null)
                    {
                        handler(btn.ToolTip.ToString());
                    }
                }
            }
            // Read back in Fill to reopen the same chart.
            BralaLia.Setting.UebersichtGrafikIndex = aktAusw;
            mBusy = false;
        }

        /// <summary>
        /// Remembers the right-clicked button's position in btnTag and opens its context menu, so
        /// the menu actions target that button instead of the shown chart.
        /// </summary>
        private void Right_Down(object sender, RoutedEventArgs e)
        {
            MibelixButton btn = sender as MibelixButton;
            if (btn != null)
            {
                int.TryParse(btn.Tag.ToString(), out btnTag);
                ButtonPopupShow(null, false);
            }
        }
        /// <summary>
        /// Highlights the button at tag and resets all others; the last child of spTB is skipped.
        /// </summary>
        private void SetButtonColor(int tag)
        {
            for (int i = 0; i < spTB.Children.Count - 1; i++)
            {
                MibelixButton ctrl = spTB.Children[i] as MibelixButton;
                if (ctrl != null)
                {
                    if (i == tag)
                    {
                        ctrl.Background = AldaTraSettings.grdCustom.ZeileMarkiert;
                        ctrl.Foreground = AldaTraSettings.grdCustom.TextFarbeMarkiert;
                    }
                    else
                    {
                        ctrl.Background = brushSB;
                        ctrl.Foreground = AldaTraSettings.grdCustom.TextFarbe;
                    }
                }
            }
        }

        /// <summary>
        /// Shows the left neighbour; DoButtons disables this arrow at index 0.
        /// </summary>
        private void btnLeft_Click(object sender, RoutedEventArgs e)
        {
            MibelixButton btn = (MibelixButton)spTB.Children[aktAusw - 1];
            btn_Click(btn, null);
        }

        /// <summary>
        /// Shows the right neighbour; DoButtons disables this arrow at the last chart.
        /// </summary>
        private void btnRight_Click(object sender, RoutedEventArgs e)
        {
            MibelixButton btn = (MibelixButton)spTB.Children[aktAusw + 1];
            btn_Click(btn, null);
        }

        /// <summary>
        /// Scrolls the strip so the selected button is visible, taking each button as 160 wide plus
        /// 25 at the end; twTB is the visible width, twSP the strip width and ScMax how far the
        /// strip overflows.
        /// </summary>
        private void BringButtonIntoView(MibelixButton btn, bool bUp = false)
        {
            int Tag = 0;
            int.TryParse(btn.Tag.ToString(), out Tag);
            if (Tag > -1)
            {
                // Example: ActualWidth 650 and AnzAusw 5 give twTB 600, twSP 825 and ScMax 225.
                double twTB = this.ActualWidth - 50;
                double twSP = (AnzAusw * 160) + 25;
                double ScMax = twSP - twTB;
                double BtnMax = (aktAusw + 1) * 160;
                // The last button also includes the extra 25, so with aktAusw 4 of 5 BtnMax is 825
                // and BtnMin is 640.
                if (aktAusw == AnzAusw - 1)
                    BtnMax += 25;
                double BtnMin = (aktAusw) * 160;
                double aktxScroll = scr.HorizontalOffset;

                if (ScMax > 0)
                {
                    if (aktAusw == 0)
                        scr.ScrollToHorizontalOffset(0);
                    else if (bUp)
                    {
                        // Moving right scrolls only if the button's right edge lies past the
                        // visible width: from offset 0, BtnMax 825 and twTB 600 scroll to 225.
                        // Moving left puts the button's left edge at the start.
                        if (aktxScroll + BtnMax > twTB)
                            scr.ScrollToHorizontalOffset(BtnMax - twTB);
                    }
                    else
                    {
                        scr.ScrollToHorizontalOffset(BtnMin);
                    }
                }
                else
                {
                    // When everything fits, the strip goes back to the start.
                    scr.ScrollToHorizontalOffset(0);
                }
            }
        }

        /// <summary>
        /// Adds a chart after the rights check: the chooser's Option 0 picks a stored Auswertung by
        /// ID, and any other value starts the wizard for a new one.
        /// </summary>
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            if (!CheckRights())
                return;
            frmAuswUebersicht auswChooser = new frmAuswUebersicht(mDB);
            auswChooser.ShowDialog();

            if ((bool)auswChooser.DialogResult)
            {
                int opt = auswChooser.Option;
                if (opt == 0)
                {
                    int iID = auswChooser.ID;
                    AddGespAuswertung(iID);
                    // The stored Auswertung gets the highest Flags, so it stays last on the next
                    // Fill.
                    UpdateFlags(iID);
                }
                else
                {
                    AddNewAuswertung();
                }
                if (AnzAusw > 1)
                {
                    btnLeft.Visibility = Visibility.Visible;
                    btnRight.Visibility = Visibility.Visible;
                    btnRight.Width = 22;
                    grdTop.Margin = new Thickness(23, 0, 0, 0);
                }

                // The new chart is the last one and is shown, so there is nothing to its right.
                btnRight.IsEnabled = false;

                // Going from one chart to two, the first button loses the -1 margin it had as the
                // only one.
                if (AnzAusw == 2)
                {
                    MibelixButton btn1 = (MibelixButton)spTB.Children[0];
                    btn1.Margin = new Thickness(1, 0, 0, 0);
                }

            }
        }

        /// <summary>
        /// Appends a stored Auswertung at position AnzAusw, sets Grafik to 1 in the same row and
        /// shows it; an unknown ID adds nothing.
        /// </summary>
        private void AddGespAuswertung(int ID)
        {
            string sSql = "SELECT * FROM Auswertungen WHERE ID = " + ID.ToString();

            using (RecordSet rs = new RecordSet(sSql, mDB))
            {
                rs.MoveFirst();
                if (!rs.EOF)
                {
                    string sTitel = rs.GetValue("Titel");
                    AddToolBar(AnzAusw, ID, sTitel, true);
                    rs.SetLong("Grafik", 1);
                    rs.Update();
                    MibelixButton btn = (MibelixButton)spTB.Children[AnzAusw];
                    // btn_Click runs before AnzAusw is raised, and it loads the chart because bNew
                    // left the ToolTip null.
                    btn_Click(btn, null);
                    AnzAusw++;
                    // aktAusw is set again after the click so that it points at the new last
                    // chart.
                    aktAusw = AnzAusw - 1;
                    mDirty = true;
                }
            }
        }

        /// <summary>
        /// Runs the wizard for a new Auswertung, drawing into a chart in a tab added beforehand. On
        /// success the Auswertung is saved, put on the overview, appended in Flags order and shown;
        /// on cancel the tab is removed again.
        /// </summary>
        private void AddNewAuswertung()
        {
            MibelixTabItem ite = new MibelixTabItem();
            ite.Background = brushSB;
            MibelixChart chart = GetChart();
            chart.Visibility = Visibility.Hidden;
            ite.Content = chart;
            tcAusw.Items.Add(ite);

            // The tab is already in tcAusw here, at index AnzAusw, which is where the button will
            // be inserted.
            BraneRel wiz = new BraneRel(mDB, mKonten, chart, true);
            wiz.ShowDialog();
            bool bRes = wiz.Result;
            if (bRes)
            {
                // An unnamed Auswertung gets the first free 'Auswertung n' title from GetName.
                if (string.IsNullOrEmpty(wiz.AuswertungData.Name))
                    wiz.AuswertungData.Name = GetName();
                // A second BraneRel is built from the wizard's data and closed again before the ID
                // is read.
                BraneRel wiz2 = new BraneRel(wiz.AuswertungData, false, wiz.Name);
                bRes = wiz.Result;
                RecordSet rsResult = new RecordSet();
                // The new row's ID is taken as the highest ID in Auswertungen.
                int iID = rsResult.GetMax("ID", "Auswertungen", mDB);
                wiz2.Auswertung.ID = iID;
                wiz2.Close();
                mDB.Execute("Update Auswertungen set Grafik = 1 where ID = " + iID.ToString());
                UpdateFlags(iID);
                // bNew leaves the ToolTip null, so the btn_Click below loads the chart again by
                // iID.
                AddAuswertungToToolBar(wiz, AnzAusw, iID, true);
                SetChart(chart, wiz);
                MibelixButton btn = (MibelixButton)spTB.Children[AnzAusw];
                btn_Click(btn, null);
                AnzAusw++;
                aktAusw = AnzAusw - 1;
            }
            else
                tcAusw.Items.Remove(ite);

            // Set even when the wizard was cancelled.
            mDirty = true;
            wiz.Close();
        }

        /// <summary>
        /// Moves a row to the end of the display order by giving it the current maximum Flags plus
        /// one. Example: a highest Flags of 4 gives 5.
        /// </summary>
        private void UpdateFlags(int ID)
        {
            int flags = mDB.GetMax("Flags", "Auswertungen") + 1;
            mDB.Execute("Update Auswertungen set Flags = " + flags.ToString() + " where ID = " + ID.ToString());

        }

        /// <summary>
        /// Finds the first 'Auswertung n' title not used in Auswertungen, starting at AnzAusw + 1.
        /// Example: AnzAusw 2 with 'Auswertung 3' taken yields 'Auswertung 4'.
        /// </summary>
        private string GetName()
        {
            int no = AnzAusw + 1;
            string sName = "Auswertung " + no.ToString();
            while (AuswertungExists(sName) > 0)
                sName = "Auswertung " + (++no).ToString();

            return sName;
        }

        /// <summary>
        /// Returns the ID of a row with exactly this Titel, or 0 when there is none; a null name is
        /// searched as an empty title.
        /// </summary>
        private int AuswertungExists(string sName)
        {
            // Single quotes are doubled so the title stays one SQL string literal.
            string sSql = "Select * from Auswertungen where Titel = '" + (sName ?? "").Replace("'", "''") + "'";

            int iID = 0;
            using (RecordSet rs = new RecordSet(sSql.ToString(), mDB))
            {
                rs.MoveFirst();
                if (!rs.EOF)
                    iID = rs.GetLong("ID");
            }
            return iID;
        }

        /// <summary>
        /// Edits the Auswertung of the right-clicked button, or of the shown chart when btnTag is
        /// -1, in the wizard, saves it and redraws its chart; any exception is shown in a message
        /// box.
        /// </summary>
        private void Change()
        {
            if (!CheckRights())
                return;
            try
            {
                // btnTag2 is the index used for both the button and its tab.
                int btnTag2 = btnTag < 0 ? aktAusw : btnTag;
                MibelixButton btn = btnTag < 0 ? (MibelixButton)spTB.Children[aktAusw] : (MibelixButton)spTB.Children[btnTag];
                string sName = btn.Content.ToString();
                int iID = btn.ID;
                string sSql = "Select * from Auswertungen where ID = " + iID.ToString();

                using (var rs = new RecordSet(sSql, mDB))
                {

                    rs.MoveFirst();
                    if (!rs.EOF)
                    {
                        string sData = rs.GetValue("Daten");

                        // The wizard starts from the row's stored Daten.
                        BraneRel wiz = new BraneRel(mDB, sData, iID, true);
                        wiz.ShowDialog();
                        bool bRes = wiz.Result;
                        if (bRes)
                        {
                            BraneRel wiz2 = new BraneRel(wiz.AuswertungData, false, wiz.Name);
                            bRes = wiz.Result;
                            wiz2.Close();
                            MibelixTabItem ite = tcAusw.Items[btnTag2] as MibelixTabItem;
                            MibelixChart chart = ite.Content as MibelixChart;
                            if (string.IsNullOrEmpty(wiz.AuswertungData.Name))
                                btn.Content = "Auswertung " + (aktAusw).ToString();
                            else
                                btn.Content = wiz.AuswertungData.Name;
                            // Setting the ToolTip marks the chart as loaded, so the btn_Click
                            // below only shows it and does not reload it; that click also makes
                            // this chart the shown one.
                            btn.ToolTip = wiz.AuswertungData.VariantenString;
                            SetChart(chart, wiz);
                            chart.Visibility = Visibility.Visible;
                            btn_Click(btn, null);
                            mDirty = true;
                            wiz.DoClose();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Ein Fehler ist aufgetreten\r\n" + ex.ToString(), "Auswertung bearbeiten", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Takes a chart off the overview but keeps its row: Grafik and Flags become 0, so
        /// FillToolBar no longer picks it up. Refused while only one chart is on the overview.
        /// </summary>
        private void RemoveFromStart()
        {
            if (AnzAusw < 2)
            {
                MessageBox.Show("Dies ist die einzige Auswertung auf der Übersichtsseite. Deshalb kann diese nicht entfernt werden.", "Auswertung entfernen");
                return;
            }
            MibelixButton btn = btnTag < 0 ? (MibelixButton)spTB.Children[aktAusw] : (MibelixButton)spTB.Children[btnTag];
            string sName = btn.Content.ToString();
            int iID = btn.ID;
            if (MessageBox.Show("Möchten Sie die Auswertung '" + sName + "' nicht mehr auf der Übersichtsseite anzeigen?\r\n\r\nDie Auswertung bleibt gespeichert und kann bei Bedarf wieder hinzugefügt werden."
                , "Auswertung entfernen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                mDB.Execute("Update Auswertungen set Grafik = 0, Flags = 0 where ID = " + iID.ToString());
                Refresh();
            }
        }

        /// <summary>
        /// Deletes the target chart's row from Auswertungen after confirmation; refused while only
        /// one chart is on the overview.
        /// </summary>
        private void Delete()
        {
            if (AnzAusw < 2)
            {
                MessageBox.Show("Dies ist die einzige Auswertung auf der Übersichtsseite. Deshalb kann diese nicht entfernt werden.", "Auswertung entfernen");
                return;
            }
            MibelixButton btn = btnTag < 0 ? (MibelixButton)spTB.Children[aktAusw] : (MibelixButton)spTB.Children[btnTag];
            string sName = btn.Content.ToString();
            int iID = btn.ID;
            if (MessageBox.Show("Möchten Sie die Auswertung '" + sName + "' wirklich löschen?", "Auswertung löschen"
                , MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                mDB.Execute("Delete from Auswertungen where ID = " + iID.ToString());
                Refresh();
            }
        }

        /// <summary>
        /// Removes the button and tab at btnTag, or at aktAusw when btnTag is -1, renumbers the
        /// remaining Tags, shows the first chart and redoes the arrow layout.
        /// </summary>
        private void Refresh()
        {
            if (btnTag < 0)
            {
                spTB.Children.RemoveAt(aktAusw);
                tcAusw.Items.RemoveAt(aktAusw);
            }
            else
            {
                spTB.Children.RemoveAt(btnTag);
                tcAusw.Items.RemoveAt(btnTag);
            }

            // Tags must match positions again, since btn_Click and the move methods use them as
            // indices.
            for (int i = 0; i < spTB.Children.Count - 1; i++)
            {
                MibelixButton ctrl = spTB.Children[i] as MibelixButton;
                ctrl.Tag = i;
            }
            // Example: removing one of three charts leaves AnzAusw 2 and shows index 0.
            AnzAusw = tcAusw.Items.Count;
            if (tcAusw.Items.Count > 0)
            {
                aktAusw = 0;
                MibelixButton btn = (MibelixButton)spTB.Children[0];
                btn_Click(btn, null);
            }
            mDirty = true;
            if (AnzAusw > 1)
            {
                DoButtons(false, true);
                btnLeft.Visibility = Visibility.Visible;
                btnRight.Visibility = Visibility.Visible;
                btnRight.Width = 22;
                grdTop.Margin = new Thickness(23, 0, 0, 0);
            }
            else
            {
                btnLeft.Visibility = Visibility.Hidden;
                btnRight.Visibility = Visibility.Hidden;
                btnRight.Width = 0;
                grdTop.Margin = new Thickness(0, 0, 0, 0);
                MibelixButton btn = (MibelixButton)spTB.Children[0];
                btn.Margin = new Thickness(-1, 0, 0, 0);
            }
        }

        /// <summary>
        /// Enables or disables each arrow and swaps in the matching normal or greyed image.
        /// </summary>
        private void DoButtons(bool bLeft, bool bRight)
        {
            btnLeft.IsEnabled = bLeft;

            BitmapImage bi = new BitmapImage();
            if (bLeft)
            {
                bi = new BitmapImage(new Uri(Img_Left, UriKind.Absolute));
            }
            else
            {
                bi = new BitmapImage(new Uri(Img_Left_Dis, UriKind.Absolute));
            }
            imgLeft.Source = bi;

            btnRight.IsEnabled = bRight;

            if (bRight)
            {
                bi = new BitmapImage(new Uri(Img_Right, UriKind.Absolute));
            }
            else
            {
                bi = new BitmapImage(new Uri(Img_Right_Dis, UriKind.Absolute));
            }
            ImgRight.Source = bi;
        }

        /// <summary>
        /// True only when the Auswertung function is allowed and the user has both the
        /// ueberweisungen and the sammelueberweisungen rights; the missing-rights message appears
        /// only in the second case.
        /// </summary>
        private bool CheckRights()
        {
            if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.Auswertung, true))
            {
                if (BralaLia.Rechte.HasRightAll(BralaLia.mibelixRights.ueberweisungen) && BralaLia.Rechte.HasRightAll(BralaLia.mibelixRights.sammelueberweisungen))
                {
                    return true;
                }
                else
                {
                    MessageBox.Show("Sie besitzen nicht die nötigen Rechte, um Auswertungen zu erstellen.", "Fehlende Rechte");
                    return false;
                }
            }
            else
                return false;
        }

        /// <summary>
        /// Edits colour, legend, labels and grid lines of a chart, applies them to the chart and
        /// writes them into the row's Daten. The target is the tab at btnTag, else the selected
        /// tab; with no selected tab nothing happens.
        /// </summary>
        private void ShowOptions()
        {
            try
            {
                MibelixTabItem ite = tcAusw.SelectedItem as MibelixTabItem;
                if (ite == null)
                    return;
                if (btnTag >= 0)
                    ite = tcAusw.Items[btnTag] as MibelixTabItem;
                if (ite == null)
                    return;
                MibelixChart chart = ite.Content as MibelixChart;
                if (chart == null)
                    return;

                GrafikOptions opt = new GrafikOptions();
                opt.Farbig = !chart.BlackAndWhite;
                opt.Legend = chart.ShowLegend;
                opt.Label = chart.ShowLabels;
                opt.GridLines = chart.GridLinesX;

                frmAuswOptions anzOption = new frmAuswOptions(opt);
                anzOption.ShowDialog();

                if ((bool)anzOption.DialogResult)
                {
                    opt = anzOption.Options;
                    chart.BlackAndWhite = !opt.Farbig;
                    chart.ShowLegend = opt.Legend;
                    chart.ShowLabels = opt.Label;
                    chart.GridLinesX = opt.GridLines;

                    MibelixButton btn = btnTag < 0 ? (MibelixButton)spTB.Children[aktAusw] : (MibelixButton)spTB.Children[btnTag];
                    if (btn != null)
                    {
                        RecordSet rs = new RecordSet("Select * from Auswertungen where ID = " + btn.ID.ToString(), mDB);
                        try
                        {
                            rs.MoveFirst();
                            if (!rs.EOF)
                            {
                                string sData = rs.GetValue("Daten");
                                // Daten is a list of fields separated by NUL characters, and field
                                // 11 holds the display options as a semicolon list.
                                string[] sValues = sData.Split('\0');

                                string optStr = sValues.Length > 11 ? sValues[11] : "";
                                if (!string.IsNullOrEmpty(optStr))
                                {
                                    string[] optVals = optStr.Split(';');
                                    // Entries 3, 4 and 5 take colour, legend and labels as 1 or 0;
                                    // a list with fewer than six entries throws here and ends in
                                    // the outer message box.
                                    optVals[3] = opt.Farbig ? "1" : "0";
                                    optVals[4] = opt.Legend ? "1" : "0";
                                    optVals[5] = opt.Label ? "1" : "0";
                                    // Shorter lists are padded with '0' to eleven entries so entry
                                    // 10 can hold the grid lines. Example: a list of six entries
                                    // gains five '0' entries.
                                    if (optVals.Length < 11)
                                    {
                                        string[] dummy = new string[11];
                                        for (int i = 0; i < optVals.Length; i++)
                                        {
                                            dummy[i] = optVals[i];
                                        }
                                        for (int i = optVals.Length; i < 11; i++)
                                        {
                                            dummy[i] = "0";
                                        }
                                        optVals = dummy;
                                    }
                                    optVals[10] = opt.GridLines ? "1" : "0";

                                    optStr = string.Join(";", optVals);

                                    sValues[11] = optStr;
                                }
                                // When field 11 is missing or empty, the other fields are written
                                // back unchanged.
                                sData = string.Join("\0", sValues);

                                rs.SetValue("Daten", sData);
                                rs.Update();
                                mDirty = true;
                            }
                        }
                        finally
                        {
                            if (rs != null) rs.Dispose();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Ein Fehler ist aufgetreten:\r\n" + ex.ToString(), "Anzeige Optionen ändern");
            }
        }

        /// <summary>
        /// Moves the shown chart one place left or right in both the strip and the tab list,
        /// renumbers the Tags, rewrites Flags and shows the chart at its new place. It does no
        /// bounds check; the menus offer a move only where a neighbour exists.
        /// </summary>
        private void MoveGrafik(bool bLeft)
        {
            // Example: aktAusw 2 moving left gives newindex 1; the button is removed at 2 and
            // inserted at 1, and aktAusw ends as 1.
            int newindex = bLeft ? aktAusw - 1 : aktAusw + 1;

            MibelixButton btn = (MibelixButton)spTB.Children[aktAusw];
            spTB.Children.RemoveAt(aktAusw);
            spTB.Children.Insert(newindex, btn);

            for (int i = 0; i < spTB.Children.Count - 1; i++)
            {
                btn = (MibelixButton)spTB.Children[i];
                btn.Tag = i;
            }

            MibelixTabItem ite = tcAusw.Items[aktAusw] as MibelixTabItem;
            tcAusw.Items.Remove(ite);
            tcAusw.Items.Insert(newindex, ite);

            // Flags become 1, 2, 3 in the new button order, so FillToolBar restores this order;
            // the loop stops at the first button with ID 0.
            int j = 1;
            for (int i = 0; i < spTB.Children.Count; i++)
            {
                btn = (MibelixButton)spTB.Children[i];
                int iID = btn.ID;
                if (iID == 0)
                    break;
                mDB.Execute("Update Auswertungen set Flags = " + j.ToString() + " where ID = " + iID.ToString());
                j++;
            }

            // The net effect is a single step, so the shown chart follows the moved button.
            aktAusw = bLeft ? --aktAusw : ++aktAusw;

            btn = (MibelixButton)spTB.Children[aktAusw];
            // Showing it again updates the selection, highlight, arrows and the saved index.
            btn_Click(btn, null);
        }

        /// <summary>
        /// Moves the right-clicked chart at btnTag, when it is not the shown one, with the same
        /// list and Flags updates as MoveGrafik but without changing which chart is shown.
        /// </summary>
        private void ButtonMoveGrafik(bool bLeft)
        {
            int newindex = bLeft ? btnTag - 1 : btnTag + 1;

            MibelixButton btn = (MibelixButton)spTB.Children[btnTag];
            spTB.Children.RemoveAt(btnTag);
            spTB.Children.Insert(newindex, btn);

            for (int i = 0; i < spTB.Children.Count - 1; i++)
            {
                btn = (MibelixButton)spTB.Children[i];
                btn.Tag = i;
            }

            MibelixTabItem ite = tcAusw.Items[btnTag] as MibelixTabItem;
            tcAusw.Items.Remove(ite);
            tcAusw.Items.Insert(newindex, ite);

            int j = 1;
            for (int i = 0; i < spTB.Children.Count; i++)
            {
                btn = (MibelixButton)spTB.Children[i];
                int iID = btn.ID;
                if (iID == 0)
                    break;
                mDB.Execute("Update Auswertungen set Flags = " + j.ToString() + " where ID = " + iID.ToString());
                j++;
            }

            btnTag = bLeft ? --btnTag : ++btnTag;

            // If the moved chart lands on the shown chart's slot, the shown chart was pushed the
            // other way. Example: aktAusw 2 and btnTag 1 moved right make btnTag 2, so aktAusw
            // drops to 1.
            if (btnTag == aktAusw)
            {
                if (bLeft)
                    aktAusw++;
                else
                    aktAusw--;
            }

            // The arrows follow the position of the chart being shown, which may have moved too.
            DoButtons(aktAusw > 0, aktAusw < tcAusw.Items.Count - 1);
        }

        /// <summary>
        /// Opens the context menu for the shown chart, with btnTag reset so every action targets
        /// aktAusw. Remove and delete are offered only with two or more charts, and each move only
        /// where a neighbour exists.
        /// </summary>
        private void PopupShow(Mibelix.Banco.Procs.MibelixContextMenu.PopupClickEvent clickEvent, bool Details = false)
        {
            btnTag = -1;
            Mibelix.Banco.Procs.MibelixContextMenu me = new Mibelix.Banco.Procs.MibelixContextMenu(new Mibelix.Banco.Procs.MibelixContextMenu.PopupClickEvent(Popup_Clicked));
            MibelixButton btn = (MibelixButton)spTB.Children[aktAusw];
            string sCaption = "'" + btn.Content?.ToString() + "'";
            me.AddHeader("Optionen für " + sCaption);
            me.AddMenu("Grafik oder Auswertung ändern", "change");
            if (AnzAusw > 1)
                me.AddMenu("Grafik von der Übersichtsseite entfernen", "notstart");
            if (AnzAusw > 1)
                me.AddMenu("Auswertung mit dieser Grafik löschen", "delete");
            me.AddSeparator();
            me.AddMenu("Grafik einer gespeicherten Auswertung hinzufügen", "gesp");
            me.AddMenu("Neue Grafik hinzufügen und in Auswertungen speichern", "new");
            me.AddSeparator();
            me.AddMenu("Anzeige-Optionen der Grafik ändern", "option");
            me.AddSeparator();
            if (AnzAusw > 1)
            {
                if (aktAusw > 0)
                    me.AddMenu("Grafik nach links verschieben", "links");
                if (aktAusw < AnzAusw - 1)
                    me.AddMenu("Grafik nach rechts verschieben", "rechts");
            }

            // The menu is attached to the whole control and opened at once.
            this.ContextMenu = me.GetContextMenu;
            this.ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// Builds the same menu as PopupShow for the button at btnTag, which Right_Down sets
        /// beforehand; the move entries check btnTag's position.
        /// </summary>
        private void ButtonPopupShow(Mibelix.Banco.Procs.MibelixContextMenu.PopupClickEvent clickEvent, bool Details = false)
        {
            Mibelix.Banco.Procs.MibelixContextMenu me = new Mibelix.Banco.Procs.MibelixContextMenu(new Mibelix.Banco.Procs.MibelixContextMenu.PopupClickEvent(Popup_Clicked));
            MibelixButton btn = (MibelixButton)spTB.Children[btnTag];
            string sCaption = "'" + btn.Content?.ToString() + "'";

            me.AddHeader("Optionen für " + sCaption);
            me.AddMenu("Grafik oder Auswertung ändern", "change");
            if (AnzAusw > 1)
                me.AddMenu("Grafik von der Übersichtsseite entfernen", "notstart");
            if (AnzAusw > 1)
                me.AddMenu("Auswertung mit dieser Grafik löschen", "delete");
            me.AddSeparator();
            me.AddMenu("Grafik einer gespeicherten Auswertung hinzufügen", "gesp");
            me.AddMenu("Neue Grafik hinzufügen und in Auswertungen speichern", "new");
            me.AddSeparator();
            me.AddMenu("Anzeige-Optionen der Grafik ändern", "option");
            me.AddSeparator();
            if (AnzAusw > 1)
            {
                if (btnTag > 0)
                    me.AddMenu("Grafik nach links verschieben", "links");
                if (btnTag < AnzAusw - 1)
                    me.AddMenu("Grafik nach rechts verschieben", "rechts");
            }

            this.ContextMenu = me.GetContextMenu;
            this.ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// Dispatches a menu key to its action; an empty key returns before btnTag is reset, and an
        /// unknown key only resets it.
        /// </summary>
        private void Popup_Clicked(string key)
        {
            if (key == "")
                return;

            switch (key)
            {
                case "change":
                    Change();
                    break;
                case "notstart":
                    RemoveFromStart();
                    break;
                case "delete":
                    Delete();
                    break;
                case "gesp":
                    btnAdd_Click(null, null);
                    break;
                // The gesp entry gets its rights check inside btnAdd_Click, while AddNewAuswertung
                // has none, so this entry checks here.
                case "new":
                    if (CheckRights())
                        AddNewAuswertung();
                    break;
                case "option":
                    ShowOptions();
                    break;
                // The shown chart, or a right-clicked button that is the shown chart, moves with
                // MoveGrafik; any other button moves with ButtonMoveGrafik.
                case "links":
                    if (btnTag < 0 || btnTag == aktAusw)
                        MoveGrafik(true);
                    else
                        ButtonMoveGrafik(true);
                    break;
                case "rechts":
                    if (btnTag < 0 || btnTag == aktAusw)
                        MoveGrafik(false);
                    else
                        ButtonMoveGrafik(false);
                    break;

            }
            // Later calls target the shown chart again.
            btnTag = -1;
        }

        /// <summary>
        /// Appends one line with a timestamp to the log file; the file is opened and closed on each
        /// call, so nothing stays open between calls.
        /// </summary>
        public void WriteProtokoll(string sText)
        {
            sr = new StreamWriter(mCurUserPath, true);
            sr.WriteLine(DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss: ") + sText);
            sr.Close();
        }
        #endregion
    }
}
