/*
 * Shows a Windows Forms DataVisualization chart named WinformsChart inside a WPF user control and
 * keeps its colors, data, X zoom and hover labels in step with its properties. The constructor
 * runs init, which creates a ChartHelper, the legend and the print handler. It then runs
 * FillChart, which styles the chart from the serializer's color scheme and adds a sample series.
 * showData fills the series through FillHandler, picks the visible X range and keeps the container
 * in _lastDc. Setters such as ChartTypeAsInt, ShowLabels, ShowPercent and BlackAndWhite use
 * _lastDc to refill and restyle, while mouse handlers show hover labels.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Controls.Charts;
using Mibelix.Banco.Controls.Charts.Enums;
using Mibelix.Banco.Option;
using Mibelix.Banco.Serialize;
using System.IO;
using System.Windows.Media;
using Mibelix.Banco.Procs;
using System.Collections.Generic;
using System.Drawing;


namespace Mibelix.Banco.Controls
{
    /// <summary>
    /// Interaktionslogik für WPFChartControl.xaml
    /// </summary>
    public partial class MibelixChart : UserControl
    {
        /// <summary>
        /// Signature of ChartPopup. Within this control the event is raised only from
        /// WinformsChart_MouseDown, with a null click event and Details set to false.
        /// </summary>
        public delegate void ChartPopupDel(MibelixContextMenu.PopupClickEvent clickEvent, bool Details);
        public delegate void ChartPopupClickEvent(string key);
        public event ChartPopupDel ChartPopup;
        public event ChartPopupClickEvent ChartPopupClick;
        /// <summary>
        /// The three Auswertung events carry no arguments and are raised only by the matching
        /// hyperlink click handlers near the end of the class.
        /// </summary>
        public delegate void AuswertungChangeEventHandler();
        public delegate void AuswertungRemoveEventHandler();
        public delegate void AuswertungDeleteEventHandler();
        public event AuswertungChangeEventHandler AuswertungChange;
        public event AuswertungRemoveEventHandler AuswertungRemove;
        public event AuswertungDeleteEventHandler AuswertungDelete;
        /// <summary>
        /// Area background. initChartAppearance replaces the white default with the scheme's
        /// Background color, and BackgroundColorAreaAsRgb can override it. Legends and hover
        /// callouts take it as their back color.
        /// </summary>
        private System.Drawing.Color _colorAreaBackground = System.Drawing.Color.White;
        /// <summary>
        /// Every assignment to _colorAreaBackground is followed by a copy into this field, so
        /// BlackAndWhite switches the area to the same color it already had.
        /// </summary>
        private System.Drawing.Color _colorBWAreaBackground = System.Drawing.Color.White;
        /// <summary>
        /// Text color for axis labels, legend text and callouts. initChartAppearance sets it from
        /// the scheme's LightTextColorOnDarkBackground, and it is handed to the helper whenever
        /// labels are refreshed.
        /// </summary>
        private System.Drawing.Color _colorAreaForeground = System.Drawing.Color.Black;
        /// <summary>
        /// Grid line and legend border color. As an OLE value from ColorAreaLinesAsRgb the default
        /// is 227 + 216*256 + 192*65536 = 12638435.
        /// </summary>
        private System.Drawing.Color _colorAreaLines = System.Drawing.Color.FromArgb(227, 216, 192);
        /// <summary>
        /// Color of both axis lines. Black replaces it in black-and-white mode, and it is also
        /// passed to the helper's doPrint.
        /// </summary>
        private System.Drawing.Color _colorAxisLines = System.Drawing.Color.FromArgb(125, 94, 31);
        /// <summary>
        /// Current style. It is read and written as a number through ChartTypeAsInt, and several
        /// branches treat TorteExplodierenderKreis (pie) differently from every other style.
        /// </summary>
        private EnumChartStyles _chartStyle = EnumChartStyles.Balken2D;
        /// <summary>
        /// Created in init around mChart. It can be replaced through Helper and is re-pointed by
        /// SetChild and at the end of showData.
        /// </summary>
        private ChartHelper _hlp = null;

        private bool _showLegend = true;
        /// <summary>
        /// When true, value labels stay on every point and the hover labels for non-pie styles are
        /// skipped. MouseMove and MouseLeave re-apply it through the ShowLabels setter.
        /// </summary>
        private bool _showLabels = true;
        /// <summary>
        /// Copied to FillHandler.percent before each fill. For pie charts it switches the slice
        /// labels to shares of the total.
        /// </summary>
        private bool _showPercent = false;
        /// <summary>
        /// Mirrored into FillHandler and used to paint pie slices light gray and axes and legend
        /// borders black.
        /// </summary>
        private bool _blackAndWhite = false;
        /// <summary>
        /// Created once in initChart. ShowLegend adds this same instance back after a Clear, so its
        /// settings survive hiding and showing.
        /// </summary>
        private System.Windows.Forms.DataVisualization.Charting.Legend _legend = null;
        /// <summary>
        /// Drives the Y axis label format in initChartAppearance and in the AxisYFormat and
        /// Currency setters.
        /// </summary>
        private EnumAxisYFormat _axisYFormat = EnumAxisYFormat.Currency;
        private int _axisXInterval = 1;
        /// <summary>
        /// When non-empty it becomes the X axis title and the per-point X labels are switched off.
        /// </summary>
        private string _axisXCustomLabel = null;
        /// <summary>
        /// Fills the chart series from a DataContainerBanco. Its blackAndWhite, Currency and
        /// percent fields are kept in step with this control's properties.
        /// </summary>
        private FillHandler _fHdl = new FillHandler();
        /// <summary>
        /// Last container handed to showData. It is stored only after a fill without exception.
        /// DoScaleX reads it without a null check, so ScaleChartX(…, true) needs at least one
        /// successful showData before it.
        /// </summary>
        private DataContainerBanco _lastDc = null;
        /// <summary>
        /// True only while the ChartWidth setter assigns mChart.Width.
        /// </summary>
        private bool _cameFromSetChartWidth = false;

        // Print
        System.Windows.Forms.DataVisualization.Charting.Chart chartPrint = new System.Windows.Forms.DataVisualization.Charting.Chart();

        /// <summary>
        /// Currency text appended to hover labels, callouts and the Y axis format. It stays null
        /// until Currency is set.
        /// </summary>
        private string _currency = null;

        /// <summary>
        /// init copies this panel's width and height onto the chart.
        /// </summary>
        System.Windows.Forms.FlowLayoutPanel flowPanel = new System.Windows.Forms.FlowLayoutPanel();
        /// <summary>
        /// Replaced by the XAML's WinformsChart in the constructor and FillChart, and by another
        /// control's chart in SetChild.
        /// </summary>
        System.Windows.Forms.DataVisualization.Charting.Chart mChart = new System.Windows.Forms.DataVisualization.Charting.Chart();

        // ZoomX
        private bool _XZoomed = false;
        /// <summary>
        /// Selects which of two zoom branches showData takes. ScaleChartX overwrites it with its
        /// bScale argument.
        /// </summary>
        private bool _ZoomX = true;
        /// <summary>
        /// Chart width used to work out how many X points fit. Both showData and DoScaleX allow one
        /// point per 50 units of it, and 0 means unknown.
        /// </summary>
        private double _ChartWidth = 0;
        /// <summary>
        /// When set, showData sizes the X view to the point count of the first series and skips
        /// both zoom branches.
        /// </summary>
        private bool _IsStartAuswertung = false;
        // Label wurden von Hand eingeblendet
        private bool _LabelShown = false;

        // für die Onmousemovenduraufrüfe
        private System.Nullable<System.Drawing.Point> prevPosition = null;
        /// <summary>
        /// Only RemoveAll is called on it, each time the pie hover handler sees a new mouse
        /// position.
        /// </summary>
        private System.Windows.Forms.ToolTip tooltip = new System.Windows.Forms.ToolTip();

        // Sonderlocke für Depot Washboard Chart horizontal
        // um die WKN als Information im Balken-Chart anzuzeigen
        // Wenn DepotChart true dann
        // ToolTip "WKN: 123456, 1000 EUR" anzeigen
        // sonst "1000 EUR"
        private bool _DepotChart = false;

        /// <summary>
        /// Target height for DoAnimation, set by both Animate overloads that take a height.
        /// </summary>
        double AnimateHeight = 0;

        private List<System.Drawing.PointF> data = new List<System.Drawing.PointF>();
        private List<System.Windows.Forms.DataVisualization.Charting.Series> _series = new List<System.Windows.Forms.DataVisualization.Charting.Series>();

        /// <summary>
        /// Any exception during construction is shown in a message box instead of being thrown to
        /// the XAML loader.
        /// </summary>
        public MibelixChart()
        {
            try
            {
                // InitializeComponent has to run first, because FindName can only return
                // WinformsChart once the XAML tree exists.
                InitializeComponent();
                // init builds the helper around mChart, so mChart has to point at the XAML chart
                // before init runs.
                mChart = (System.Windows.Forms.DataVisualization.Charting.Chart)this.FindName("WinformsChart");
                init();
                // init and FillChart both work on the chart from the XAML, so mChart and _hlp
                // refer to the same chart.
                FillChart();
            }
            catch (Exception ex)
            {
                // The title names the constructor so the message box tells where the failure
                // happened.
                System.Windows.MessageBox.Show("Ein Fehler ist aufgetreten:\r\n" + ex.ToString(), "MibelixChart()", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
        /// <summary>
        /// The getter looks the XAML chart up by name on every call. The setter swaps only the
        /// host's child and leaves mChart and the helper unchanged.
        /// </summary>
        public System.Windows.Forms.DataVisualization.Charting.Chart Child
        {
            get
            {
                return (System.Windows.Forms.DataVisualization.Charting.Chart)this.FindName("WinformsChart");
            }
            set
            {
                host.Child = value;
            }
        }

        /// <summary>
        /// After this call the property setters, showData and the mouse handlers of this control
        /// all act on the other control's chart object.
        /// </summary>
        public void SetChild(MibelixChart chart)
        {
            // The host, mChart and the helper are pointed to the other control's chart, so they
            // must stay the same.
            this.host.Child = chart.Child as System.Windows.Forms.DataVisualization.Charting.Chart;
            this.mChart = chart.Child;
            this._hlp.SetChart = chart.Child as System.Windows.Forms.DataVisualization.Charting.Chart;
        }

        /// <summary>
        /// Replacing the helper does not re-point it at mChart until the next showData or SetChild.
        /// </summary>
        public ChartHelper Helper
        {
            get { return _hlp; }
            set { _hlp = value; }
        }

        /// <summary>
        /// Scroll of the Chart
        /// </summary>
        public double Scroll
        {
            // Reads and writes the visible size of the first area's X scale view, the same value
            // that showData and DoScaleX set when they zoom.
            get
            {
                return this.mChart.ChartAreas[0].AxisX.ScaleView.Size;
            }
            set
            {
                this.mChart.ChartAreas[0].AxisX.ScaleView.Size = value;
            }
        }

        /// <summary>
        /// Write-only flag that showData reads when it chooses the X view size.
        /// </summary>
        public bool IsStartAuswertung
        {
            set
            {
                _IsStartAuswertung = value;
            }
        }
        public bool ZoomX
        {
            get
            {
                return _ZoomX;
            }
            set
            {
                _ZoomX = value;
            }
        }
        /// <summary>
        /// True after showData or DoScaleX limited the X view, and false after they reset it.
        /// </summary>
        public bool ZoomedX
        {
            get
            {
                return _XZoomed;
            }
        }

        /// <summary>
        /// Fixes the Y axis maximum of the first chart area and does not read it back.
        /// </summary>
        public double Maximum
        {
            set
            {
                this.mChart.ChartAreas[0].AxisY.Maximum = value;
            }
        }

        /// <summary>
        /// When true, bar hover labels start with "WKN:" and the series name before the amount.
        /// </summary>
        public bool DepotChart
        {
            set
            {
                _DepotChart = value;
            }
        }


        /// <summary>
        /// spLeer and the host are always in opposite states, so ShowChart = true gives the same
        /// result as HideChart = false.
        /// </summary>
        public bool ShowChart
        {
            set
            {
                spLeer.Visibility = value ? Visibility.Hidden : Visibility.Visible;
                host.Visibility = value ? Visibility.Visible : Visibility.Hidden;
            }
        }

        /// <summary>
        /// Mirror of ShowChart: true hides the host and shows spLeer.
        /// </summary>
        public bool HideChart
        {
            set
            {
                spLeer.Visibility = value ? Visibility.Hidden : Visibility.Visible;
                host.Visibility = value ? Visibility.Hidden : Visibility.Visible;
            }
        }

        /// <summary>
        /// Scalieren des AXIS
        /// 
        /// aus Performance Gründen
        /// Scalieren von Grafik
        /// aufsplitten in die Funktion ScaleChart und ScaleChartX
        /// Jede Funktion wr4d einzeln nur aufgerufe wenn das Diagramm gewählt wird
        /// 
        /// ScaleChart, skaliert die Y-Achse
        /// ScaleChartX, skaliert die X-Achse wird von ZoomX angesteuert
        /// 
        /// Zoom Y 
        /// </summary>
        /// <param name="AxisYZoomStart"></param>
        /// <param name="AxisYZoomEnd"></param>
        /// <param name="bScale"></param>
        public void ScaleChart(double AxisYZoomStart, double AxisYZoomEnd, bool bScale = false)
        {
            // Without bScale the start and end are ignored and the Y zoom is reset. With bScale,
            // for example ScaleChart(0, 10000, true), the Y view shows 0 to 10000 and its scroll
            // bar is turned off.
            if (!bScale)
                mChart.ChartAreas["ChartArea1"].AxisY.ScaleView.ZoomReset();
            else
            {
                mChart.ChartAreas["ChartArea1"].AxisY.ScaleView.Zoom(AxisYZoomStart, AxisYZoomEnd);
                mChart.ChartAreas["ChartArea1"].AxisY.ScrollBar.Enabled = false;
            }
        }
        /// <summary>
        /// Zoom X wird von MainCharts aufgerufen nachdem die Zahlen vorhanden sind 
        /// </summary>
        /// <param name="dWidth"></param>
        /// <param name="bScale"></param>
        public void ScaleChartX(double dWidth, bool bScale = false)
        {
            // The mode is stored so that later showData calls keep using the same zoom branch.
            _ZoomX = bScale;
            if (!bScale)
            {
                mChart.ChartAreas["ChartArea1"].AxisX.ScaleView.ZoomReset();
                _XZoomed = false;
            }
            else
                DoScaleX(dWidth);
        }
        /// <summary>
        /// Limits the X view when series × points exceeds 50. Example: 3 series of 20 points give
        /// 60. A width of 820 gives (int)820/50 = 16, which is below 20, so the view shows 16.4
        /// points and _XZoomed is true. At 1200 the result is 24 ≥ 20, so the zoom is reset. Two
        /// series of 20 points give 40 ≤ 50, so the view size becomes 20.
        /// </summary>
        private void DoScaleX(double dwidth)
        {
            // Throws when _lastDc is still null, so showData must have run first.
            int countser = _lastDc.Serias.Count;
            int countpoints = 0;

            if (countser > 0)
            {
                _ChartWidth = dwidth;
                // Only the first series is counted, so all series are expected to have the same
                // number of points.
                countpoints = _lastDc.Serias[0].DataPoints.Count;
                int i = countser * countpoints;
                if (i > 50)
                {
                    // The integer cast truncates for the comparison, while the view size below
                    // keeps the fractional value.
                    int width = ((int)dwidth / 50);
                    if (width < countpoints)
                    {
                        mChart.ChartAreas[0].AxisX.ScaleView.Size = (dwidth / 50);
                        _XZoomed = true;
                    }
                    else
                    {
                        mChart.ChartAreas["ChartArea1"].AxisX.ScaleView.ZoomReset();
                        _XZoomed = false;
                    }
                }
                else
                {
                    // Small data sets get a view as wide as the point count, and an earlier zoom
                    // is then reset.
                    mChart.ChartAreas[0].AxisX.ScaleView.Size = countpoints;
                    if (_XZoomed)
                    {
                        mChart.ChartAreas["ChartArea1"].AxisX.ScaleView.ZoomReset();
                        _XZoomed = false;
                    }
                }
            }
        }
        /// <summary>
        /// Re-fetches the XAML chart and applies the scheme colors. It then adds the sample "Series
        /// 1" with five points, a title, a column style, hidden value labels and an EUR Y axis
        /// format. The constructor runs it right after init.
        /// </summary>
        public void FillChart()
        {
            mChart = (System.Windows.Forms.DataVisualization.Charting.Chart)this.FindName("WinformsChart");

            this.initChartAppearance();

            // Fill series with data.
            mChart.Series.Add(new System.Windows.Forms.DataVisualization.Charting.Series("Series 1"));
            mChart.Series["Series 1"].Points.AddXY("1", "5000");
            mChart.Series["Series 1"].Points.AddXY("2", "8000");
            mChart.Series["Series 1"].Points.AddXY("3", "7000");
            mChart.Series["Series 1"].Points.AddXY("4", "6000");
            mChart.Series["Series 1"].Points.AddXY("5", "8500");

            // Give the chart a title.
            mChart.Titles.Add("Series 1 Chart");

            // Set drawing style to Column.
            mChart.Series[0].ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.Column;

            // Hide value labels.
            mChart.Series[0].IsValueShownAsLabel = false;
            // Fixed EUR suffix. The AxisYFormat and Currency setters later replace it with the
            // chosen currency or a percent format.
            mChart.ChartAreas[0].AxisY.LabelStyle.Format = "{0:###,###,##0.00}  EUR";

            // This annotation holds index 0 of Annotations. The pie hover handler overwrites
            // Annotations[0] instead of adding, so only one callout exists at a time.
            System.Windows.Forms.DataVisualization.Charting.CalloutAnnotation myCalloutAnnotation = new System.Windows.Forms.DataVisualization.Charting.CalloutAnnotation();
            mChart.Annotations.Add(myCalloutAnnotation);



        }

        /// <summary>
        /// Sets Handled so the dispatcher keeps running after the message box has shown the
        /// exception text.
        /// </summary>
        void OnDispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            string strMessage = "Ein Fehler ist aufgetreten:\n" + e.Exception.ToString();
            System.Windows.MessageBox.Show(strMessage, "MibelixChart: Fehler", MessageBoxButton.OK, MessageBoxImage.Hand);
            e.Handled = true;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }


        /// <summary>
        /// On a data point or legend item, a pie chart is passed to the pie handler. Other styles
        /// label only the hovered point when permanent labels are off. On other elements the label
        /// state is restored, pie callouts are hidden and hover labels are cleared.
        /// </summary>
        private void WinformsChart_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Hit test in chart pixel coordinates of the mouse event.
            System.Windows.Forms.DataVisualization.Charting.HitTestResult result = mChart.HitTest(e.X, e.Y);
            if (result.ChartElementType == System.Windows.Forms.DataVisualization.Charting.ChartElementType.DataPoint || result.ChartElementType == System.Windows.Forms.DataVisualization.Charting.ChartElementType.LegendItem)
            {
                // Pie charts use callout annotations instead of point labels, so their handling is
                // separate.
                if (ChartTypeAsInt == (int)EnumChartStyles.TorteExplodierenderKreis)
                {
                    WinformsPieChart_MouseMove(sender, e);
                }
                else
                {
                    // ist nur für den Pie chart
                    if (_showLabels) return;

                    // Clearing every label first leaves the hovered point as the only labelled
                    // one.
                    foreach (System.Windows.Forms.DataVisualization.Charting.Series serity in mChart.Series)
                    {
                        foreach (System.Windows.Forms.DataVisualization.Charting.DataPoint datpunkt in serity.Points)
                        {
                            datpunkt.Label = "";
                        }
                    }

                    // Pie darft LegendItem haben
                    if (result.ChartElementType == System.Windows.Forms.DataVisualization.Charting.ChartElementType.LegendItem) return;


                    // A negative index means the series was hit but not a single point. The series
                    // is then looked up by name and its first point is labelled.
                    if (result.PointIndex < 0)
                    {
                        // Counts series up to the one with this name. lcount only reaches the
                        // series count when no series carries the name, and that case returns.
                        var serityname = result.Series.Name;
                        var lcount = 0;
                        foreach (System.Windows.Forms.DataVisualization.Charting.Series serity in mChart.Series)
                        {
                            if (serity.Name == serityname)
                            {
                                break;
                            }
                            lcount = lcount + 1;
                        }

                        if (lcount >= mChart.Series.Count) return;

                        // Example: for a first point of 5000 the label is FormatBetragOut(5000)
                        // followed by a space and the currency text.
                        System.Windows.Forms.DataVisualization.Charting.DataPoint daten = mChart.Series[serityname].Points[0];
                        daten.Label = MibelixProcs.FormatBetragOut(daten.YValues[0]) + " " + _currency;
                    }
                    else
                    {
                        // daty is found by series name and index and receives the label. datx
                        // comes from the hit-test object and supplies the value, and nothing is
                        // labelled when datx is null.
                        System.Windows.Forms.DataVisualization.Charting.DataPoint daty = mChart.Series[result.Series.Name].Points[result.PointIndex];
                        System.Windows.Forms.DataVisualization.Charting.DataPoint datx = result.Object as System.Windows.Forms.DataVisualization.Charting.DataPoint;
                        if (datx != null)
                        {
                            // In depot charts the series name stands for the WKN.
                            if (_DepotChart)
                                daty.Label = "WKN:" + result.Series.Name + ", " + MibelixProcs.FormatBetragOut(datx.YValues[0]) + " " + _currency;
                            else
                                daty.Label = MibelixProcs.FormatBetragOut(datx.YValues[0]) + " " + _currency;
                        }
                    }
                }
                // Remembers that hover labels were set, so leaving the point clears them once
                // instead of on every move.
                _LabelShown = true;
            }
            else
            {
                // Moving over a callout keeps the current labels and callouts visible.
                if (result.ChartElementType == System.Windows.Forms.DataVisualization.Charting.ChartElementType.Annotation)
                    return;
                // Assigning the current value reruns the setter. It refreshes labels through the
                // helper, refills a pie chart from _lastDc and reformats non-pie labels.
                ShowLabels = _showLabels;

                // das muß für alle Charttypen gemacht werden
                if (ChartTypeAsInt == (int)EnumChartStyles.TorteExplodierenderKreis)
                {
                    // Outside the data points no pie callout stays visible.
                    foreach (System.Windows.Forms.DataVisualization.Charting.CalloutAnnotation ca in mChart.Annotations)
                    {
                        ca.Visible = false;
                    }
                }
                else
                {
                    // Labels are cleared only once after a hover label was shown, not on every
                    // mouse move.
                    if (_LabelShown)
                    {
                        foreach (System.Windows.Forms.DataVisualization.Charting.Series serity in mChart.Series)
                        {
                            foreach (System.Windows.Forms.DataVisualization.Charting.DataPoint datpunkt in serity.Points)
                            {
                                datpunkt.Label = "";
                            }
                        }
                        _LabelShown = false;
                    }
                }
            }
        }

        /// <summary>
        /// wird nur aufgrufen wenn der Typ Torte ist
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WinformsPieChart_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Errors in this handler are swallowed, and the outer catch also covers a missing
            // Annotations[0].
            try
            {
                var pos = e.Location;
                // Mouse events at the same position as the last one are ignored. This stops the
                // callout from being rebuilt without movement.
                if (prevPosition.HasValue && pos == prevPosition.Value)
                    return;
                tooltip.RemoveAll();
                prevPosition = pos;
                var result = mChart.HitTest(e.X, e.Y);
                System.Drawing.PointF value;
                // The point lookup also acts as a guard. When the hit test gives no valid index,
                // for example -1 outside the slices, indexing throws and the catch hides every
                // callout.
                try
                {
                    if (result.Series != null)
                        value = new System.Drawing.PointF((float)mChart.Series[result.Series.Name].Points[result.PointIndex].XValue, (float)mChart.Series[result.Series.Name].Points[result.PointIndex].YValues[0]);
                    else
                        value = new System.Drawing.PointF((float)mChart.Series[0].Points[result.PointIndex].XValue, (float)mChart.Series[0].Points[result.PointIndex].YValues[0]);
                }
                catch (Exception)
                {
                    // Mouseclick-Event wenn mouse außerhalb der Data liegt (Werte Maus außerhalb Chart)
                    foreach (System.Windows.Forms.DataVisualization.Charting.CalloutAnnotation ca in mChart.Annotations)
                    {
                        ca.Visible = false;
                    }
                    return;
                }

                // Only a hit on a data point builds a callout, and any other element hides them.
                if (result.ChartElementType == System.Windows.Forms.DataVisualization.Charting.ChartElementType.DataPoint)
                {
                    System.Windows.Forms.DataVisualization.Charting.DataPoint obj = result.Object as System.Windows.Forms.DataVisualization.Charting.DataPoint;

                    if (obj != null)
                    {
                        // A fresh callout is built on each hover and replaces the one at index 0.
                        System.Windows.Forms.DataVisualization.Charting.CalloutAnnotation calloutAnnotation5 = new System.Windows.Forms.DataVisualization.Charting.CalloutAnnotation();
                        if (ChartTypeAsInt == (int)EnumChartStyles.TorteExplodierenderKreis)
                        {
                            calloutAnnotation5.AnchorDataPoint = mChart.Series[result.Series.Name].Points[result.PointIndex];
                            // In percent mode the point label already holds the name and share
                            // from showData. It becomes the callout text only while labels are
                            // hidden, and otherwise the handler returns because the label is
                            // already visible.
                            if (_showPercent)
                            {
                                if (!_showLabels)
                                    calloutAnnotation5.Text = obj.Label;
                                else
                                    return; // im pie chart wird dasMouseMove nicht benötigt ur wenn das label angezeigt wird
                            }
                            else
                            {
                                // Pie statt Balken
                                if (_showLabels)
                                    calloutAnnotation5.Text = MibelixProcs.FormatBetragOut(obj.YValues[0]) + " " + _currency;
                                else
                                    calloutAnnotation5.Text = obj.AxisLabel + " " + MibelixProcs.FormatBetragOut(obj.YValues[0]) + " " + _currency;
                            }
                        }
                        else
                        {
                            // Anchors the callout at the hovered point and places it at the
                            // point's X and first Y value.
                            calloutAnnotation5.AnchorDataPoint = mChart.Series[result.Series.Name].Points[result.PointIndex];

                            calloutAnnotation5.X = calloutAnnotation5.AnchorDataPoint.XValue;
                            calloutAnnotation5.Y = calloutAnnotation5.AnchorDataPoint.YValues[0];

                            // The amount gets a " %" suffix in percent mode and the currency text
                            // otherwise.
                            calloutAnnotation5.Text = MibelixProcs.FormatBetragOut(obj.YValues[0]);
                            if (_showPercent)
                                calloutAnnotation5.Text = calloutAnnotation5.Text + " %";
                            else
                                calloutAnnotation5.Text = calloutAnnotation5.Text + " " + _currency;
                        }

                        // No outline. Text and fill follow the area colors so the callout blends
                        // into the chart.
                        calloutAnnotation5.LineColor = System.Drawing.Color.Transparent;
                        calloutAnnotation5.BackColor = _colorAreaBackground;
                        calloutAnnotation5.ForeColor = _colorAreaForeground;

                        // Redraws the chart at once so the new callout appears without waiting for
                        // another paint.
                        mChart.Annotations[0] = calloutAnnotation5;
                        mChart.Invalidate();
                    }
                }
                else
                {
                    // Any hit other than a data point hides every callout.
                    foreach (System.Windows.Forms.DataVisualization.Charting.CalloutAnnotation ca in mChart.Annotations)
                    {
                        ca.Visible = false;
                    }
                }
            }
            catch
            {
            }
        }

        #region Properies under which the chart is visible
        /// <summary>
        /// Works with OLE color values. For plain RGB colors this is R + G*256 + B*65536, so pure
        /// red is 255 and white is 16777215.
        /// </summary>
        public int BackgroundColorAreaAsRgb
        {
            get { return System.Drawing.ColorTranslator.ToOle(_colorAreaBackground); }
            set
            {
                // Keeps the black-and-white background the same as the normal one.
                _colorAreaBackground = System.Drawing.ColorTranslator.FromOle(value);
                _colorBWAreaBackground = _colorAreaBackground;
                // Only the chart area changes here. The outer chart back color set in
                // initChartAppearance keeps its value.
                mChart.ChartAreas[0].BackColor = _colorAreaBackground;
                // Als Farbumschlag für Pie Explode
                foreach (System.Windows.Forms.DataVisualization.Charting.Legend lege in mChart.Legends)
                {
                    // The legend takes the area color so the pie legend matches the background.
                    lege.BackColor = _colorAreaBackground;
                }
            }
        }
        /// <summary>
        /// Write-only and passed straight to the Windows Forms chart.
        /// </summary>
        public System.Drawing.Color ForeColorAsColor
        {
            set { mChart.ForeColor = value; }
        }

        /// <summary>
        /// Sets the Y grid color and every legend border. The X grid color stays as
        /// initChartAppearance left it.
        /// </summary>
        public int ColorAreaLinesAsRgb
        {
            get { return System.Drawing.ColorTranslator.ToOle(_colorAreaLines); }
            set
            {
                _colorAreaLines = System.Drawing.ColorTranslator.FromOle(value);
                mChart.ChartAreas[0].AxisY.MajorGrid.LineColor = _colorAreaLines;
                // Als Farbumschlag für Pie Explode
                foreach (System.Windows.Forms.DataVisualization.Charting.Legend lege in mChart.Legends)
                {
                    lege.BorderColor = _colorAreaLines;
                }
            }
        }

        /// <summary>
        /// Applies the decoded color to both axis lines at once.
        /// </summary>
        public int ColorAxisLinesAsRgb
        {
            get { return System.Drawing.ColorTranslator.ToOle(_colorAxisLines); }
            set
            {
                _colorAxisLines = System.Drawing.ColorTranslator.FromOle(value);
                mChart.ChartAreas[0].AxisY.LineColor = _colorAxisLines;
                mChart.ChartAreas[0].AxisX.LineColor = _colorAxisLines;
            }
        }

        /// <summary>
        /// The getter casts the stored style to int, and the setter casts any int back without a
        /// range check. For the pie style the setter may refuse the change, refill from _lastDc and
        /// strip gradients before the helper applies the type.
        /// </summary>
        public int ChartTypeAsInt
        {
            get
            {
                return (int)_chartStyle;
            }
            set
            {
                // Keeps the previous style so a refused pie switch can restore it.
                EnumChartStyles alterStil = _chartStyle;
                _chartStyle = (EnumChartStyles)value;
                // Switching to the pie style is refused when more than one series is loaded. The
                // message box returns before the helper changes the chart type, and _chartStyle
                // is set back to the previous style.
                if (_chartStyle == EnumChartStyles.TorteExplodierenderKreis)
                {
                    if (mChart.Series.Count > 1)
                    {
                        System.Windows.MessageBox.Show("Beim gewähltem Chartstyle darf nur eine DataSeria übergeben werden.", "Chart Typ", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        _chartStyle = alterStil;
                        return;
                    }
                    // Gradients are removed so pie slices are drawn in flat colors.
                    if (mChart.Series.Count > 0)
                    {
                        foreach (System.Windows.Forms.DataVisualization.Charting.Series seria in mChart.Series)
                        {
                            seria.BackGradientStyle = System.Windows.Forms.DataVisualization.Charting.GradientStyle.None;
                        }
                    }
                    // _chartStyle is already the pie style at this point, so showData takes its
                    // pie branch and builds the slice labels.
                    if (_lastDc != null) this.showData(_lastDc);

                }

                // The helper switches the actual chart type. This also runs after a pie refill, so
                // the refilled series take the new type.
                _hlp.setChartType(_chartStyle, EnumDiagrammType.Banco);
            }
        }
        /// <summary>
        /// Showing re-adds the stored legend only when no legend exists and gives it the foreground
        /// color. Hiding removes every legend.
        /// </summary>
        public bool ShowLegend
        {
            get { return _showLegend; }
            set
            {
                _showLegend = value;
                if (_showLegend)
                {
                    if (mChart.Legends.Count <= 0)
                    {
                        mChart.Legends.Add(_legend);
                        mChart.Legends[0].BorderColor = _colorAreaForeground;
                        mChart.Legends[0].ForeColor = _colorAreaForeground;
                    }
                }
                else
                {
                    mChart.Legends.Clear();
                }
            }
        }
        /// <summary>
        /// Refreshes labels through the helper, refills a pie chart and sets its PieLabelStyle to
        /// Outside or Disabled. Currency formatting runs last, and it returns at once for pie
        /// charts.
        /// </summary>
        public bool ShowLabels
        {
            get { return _showLabels; }
            set
            {
                _showLabels = value;
                _hlp.refreshLabels(_showLabels, _colorAreaForeground);
                if (_chartStyle == EnumChartStyles.TorteExplodierenderKreis)
                {
                    // Without stored data there is nothing to refill, and only the helper refresh
                    // takes effect.
                    if (_lastDc != null)
                    {
                        this.showData(_lastDc);
                        _hlp.setChartType(_chartStyle, EnumDiagrammType.Banco);

                        /* jetzt ist der Fer der Farben falsch
                           jetzt müssen 
                           Pie.SameColorAsSeries true weil 
                           Explode wird in showdata gemacht daher (Chartprocket.cs) funktioniert PieLableStyle nicht
                           im XAML kann als Style gechandelt werden
                         
                         */
                        if (mChart.Series.Count > 0) mChart.Series[0]["PieLabelStyle"] = _showLabels ? "Outside" : "Disabled";
                    }
                }
                // For non-pie styles every point label becomes the formatted Y value or empty,
                // whatever refreshLabels put there.
                doFormatDataPointLabelsAsCurrency();
            }
        }
        /// <summary>
        /// Only a pie chart is refilled at once. For other styles the flag takes effect at the next
        /// showData through FillHandler.percent and the percent tooltips.
        /// </summary>
        public bool ShowPercent
        {
            get { return _showPercent; }
            set
            {
                _showPercent = value;
                if (_chartStyle == EnumChartStyles.TorteExplodierenderKreis)
                {
                    if (_lastDc != null)
                    {
                        this.showData(_lastDc);
                        _hlp.setChartType(_chartStyle, EnumDiagrammType.Banco);
                    }
                }
            }
        }

        /// <summary>
        /// An unchanged value returns early and avoids a full refill. Otherwise it recolors the
        /// area, legend and axes, then refills from _lastDc and reapplies the chart type.
        /// </summary>
        public bool BlackAndWhite
        {
            get { return _blackAndWhite; }
            set
            {
                if (_blackAndWhite == value)
                    return;
                _blackAndWhite = value;
                // FillHandler must know the mode before the refill further down, because it colors
                // the series during fillAsBanco.
                _fHdl.blackAndWhite = _blackAndWhite;
                mChart.ChartAreas[0].BackColor = _blackAndWhite ? _colorBWAreaBackground : _colorAreaBackground;
                foreach (System.Windows.Forms.DataVisualization.Charting.Legend lege in mChart.Legends)
                {
                    // Legend borders turn black in black-and-white mode and go back to the grid
                    // line color otherwise.
                    lege.BorderColor = _blackAndWhite ? System.Drawing.Color.Black : _colorAreaLines;
                }
                mChart.ChartAreas[0].AxisY.LineColor = _blackAndWhite ? System.Drawing.Color.Black : _colorAxisLines;
                mChart.ChartAreas[0].AxisX.LineColor = _blackAndWhite ? System.Drawing.Color.Black : _colorAxisLines;
                if (mChart.Legends.Count > 0)
                {
                    mChart.Legends[0].BackColor = _blackAndWhite ? _colorBWAreaBackground : _colorAreaBackground;
                }
                // The refill applies the gray pie slices and the new series colors.
                if (_lastDc != null)
                {
                    this.showData(_lastDc);
                    _hlp.setChartType(_chartStyle, EnumDiagrammType.Banco);
                }
            }
        }


        /// <summary>
        /// Both grid properties read and write the first chart area's major grid directly.
        /// </summary>
        public bool GridLinesX
        {
            get { return mChart.ChartAreas[0].AxisX.MajorGrid.Enabled; }
            set { mChart.ChartAreas[0].AxisX.MajorGrid.Enabled = value; }
        }
        public bool GridLinesY
        {
            get { return mChart.ChartAreas[0].AxisY.MajorGrid.Enabled; }
            set { mChart.ChartAreas[0].AxisY.MajorGrid.Enabled = value; }
        }

        /// <summary>
        /// Passes the currency to FillHandler. While the Y axis uses the currency format,
        /// re-assigning AxisYFormat rebuilds the axis format with the new suffix.
        /// </summary>
        public string Currency
        {
            get { return _currency; }
            set
            {
                _currency = value;
                if (_fHdl != null)
                {
                    _fHdl.Currency = _currency;
                }
                if (_axisYFormat == EnumAxisYFormat.Currency)
                {
                    AxisYFormat = EnumAxisYFormat.Currency;
                }
            }
        }

        /// <summary>
        /// Writes "C0" or "P" first and then overwrites it. A set currency gives
        /// "{0:###,###,##0.00} " plus the currency, for example 1234.5 as 1.234,50 CHF under a
        /// German culture. The percent format always gets the custom " %" pattern. "C0" stays only
        /// when the currency is empty.
        /// </summary>
        public EnumAxisYFormat AxisYFormat
        {
            get { return _axisYFormat; }
            set
            {
                _axisYFormat = value;
                mChart.ChartAreas[0].AxisY.LabelStyle.Format = _axisYFormat == EnumAxisYFormat.Currency ? "C0" : "P";
                if (_axisYFormat == EnumAxisYFormat.Currency)
                {
                    if (!string.IsNullOrEmpty(Currency))
                    {
                        mChart.ChartAreas[0].AxisY.LabelStyle.Format = "{0:###,###,##0.00} " + _currency;
                    }
                }
                else
                {
                    mChart.ChartAreas[0].AxisY.LabelStyle.Format = "{0:###,###,##0.00} %";
                }
            }
        }
        /// <summary>
        /// Writes the interval into the first area's X label style, so a value of 2 labels every
        /// second X position.
        /// </summary>
        public int AxisXInterval
        {
            get { return _axisXInterval; }
            set
            {
                _axisXInterval = value;
                mChart.ChartAreas[0].AxisX.LabelStyle.Interval = _axisXInterval;
            }
        }
        /// <summary>
        /// An empty text brings back the X point labels and removes the title. A non-empty text
        /// becomes the title and hides the labels.
        /// </summary>
        public string AxisXCustomLabel
        {
            get { return _axisXCustomLabel; }
            set
            {
                _axisXCustomLabel = value;
                if (string.IsNullOrEmpty(_axisXCustomLabel))
                {
                    mChart.ChartAreas[0].AxisX.Title = "";
                    mChart.ChartAreas[0].AxisX.LabelStyle.Enabled = true;
                }
                else
                {
                    mChart.ChartAreas[0].AxisX.Title = _axisXCustomLabel;
                    mChart.ChartAreas[0].AxisX.LabelStyle.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Passed to doPrint as the title of the printed chart.
        /// </summary>
        public string ChartTitle4Print { get; set; }
        /// <summary>
        /// When set, the icon associated with this file path is used for the print preview window.
        /// </summary>
        public string PrintPreviewIconFromFile { get; set; }

        /// <summary>
        /// Returns the Windows Forms width. Setting it also updates _ChartWidth, which showData
        /// divides by 50 to get the number of visible points.
        /// </summary>
        public int ChartWidth
        {
            get { return mChart.Width; }
            set
            {
                _cameFromSetChartWidth = true;
                mChart.Width = value;
                _ChartWidth = value;
                
                _cameFromSetChartWidth = false;
            }
        }
        /// <summary>
        /// ohne Gradient wird beim Printen und Exprortieren verwendet
        /// </summary>
        public bool WithoutGradient
        {
            // The assigned value is not read, so assigning true or false both remove the chart's
            // background gradient.
            set
            {
                mChart.BackGradientStyle = System.Windows.Forms.DataVisualization.Charting.GradientStyle.None;
            }
        }
        #endregion

        #region public methods
        /// <summary>
        /// Returns "name|value" pairs for the chart style menu, for example Balken2D followed by |
        /// and its number, and leaves out the values 23 and 26.
        /// </summary>
        public string[] getAvailableChartTypes()
        {
            // Enum.GetNames and Enum.GetValues both come back sorted by value, so the same index
            // pairs a name with its number.
            string[] namen = Enum.GetNames(typeof(EnumChartStyles));
            int[] werte = (int[])Enum.GetValues(typeof(EnumChartStyles));
            List<string> liste = new List<string>();
            for (int index = 0; index < namen.Length; index++)
            {
                // The comment beside this check names them as the bubble and funnel styles.
                if (werte[index] == 23 || werte[index] == 26)
                // wenn BubbleChart, Funnel
                {
                    continue;
                }
                liste.Add(namen[index] + "|" + (werte[index]).ToString());
            }

            return liste.ToArray();
        }

        /// <summary>
        /// Fills the chart from the container, then styles pie slices or picks the X zoom, adds
        /// percent tooltips, refreshes the labels and stores the container. Any exception goes to
        /// ErrorHandler, and _lastDc then keeps the previous container.
        /// </summary>
        public void showData(DataContainerBanco dc)
        {
            try
            {
                // FillHandler reads the flag during the fill, so it must be set first.
                _fHdl.percent = _showPercent;
                _fHdl.fillAsBanco(mChart, dc);

                if (_chartStyle == EnumChartStyles.TorteExplodierenderKreis)
                {
                    // Pie slices get no gradient and a transparent border. In black-and-white mode
                    // every slice is light gray.
                    foreach (System.Windows.Forms.DataVisualization.Charting.Series seria in mChart.Series)
                    {
                        seria.BackGradientStyle = System.Windows.Forms.DataVisualization.Charting.GradientStyle.None;
                        seria.BorderColor = System.Drawing.Color.Transparent;
                        if (_blackAndWhite)
                        {
                            foreach (System.Windows.Forms.DataVisualization.Charting.DataPoint punkt in seria.Points)
                            {
                                punkt.Color = System.Drawing.Color.LightGray;
                            }
                        }
                        // Example: slices of 1 and 2 sum to 3 and get 33.33% and 66.67%, shown as
                        // "A (33.33%)". A total of 0 or less labels every slice with 0%.
                        if (_showPercent)
                        {
                            var wert = 0d;
                            foreach (System.Windows.Forms.DataVisualization.Charting.DataPoint punkt in seria.Points)
                            {
                                wert = wert + (punkt.YValues[0]);
                            }
                            foreach (System.Windows.Forms.DataVisualization.Charting.DataPoint punkt in seria.Points)
                            {
                                var xxx = wert > 0 ? System.Math.Round((punkt.YValues[0] * 100) / wert, 2) : 0;
                                punkt.Label = punkt.AxisLabel + " (" + xxx.ToString() + "%)";
                            }
                        }
                        else
                        {
                            foreach (System.Windows.Forms.DataVisualization.Charting.DataPoint punkt in seria.Points)
                            {
                                punkt.Label = punkt.AxisLabel;
                            }
                        }
                        // Re-applied on each pass. Only single-series pie charts pass
                        // ChartTypeAsInt, so this is the one series being styled.
                        if (mChart.Series.Count > 0)
                            mChart.Series[0]["PieLabelStyle"] = _showLabels ? "Outside" : "Disabled";
                    }
                }
                else
                {
                    //für die neue Grafikanzeige des EXE speicheen die Anzahl der Serien
                    int irow = dc.Serias.Count;
                    // Non-pie styles choose the visible X range from series count × points per
                    // series. For example 4 series × 15 points = 60 exceeds the threshold of 50.
                    int jrow = 0;
                    if (irow > 0)
                    {
                        jrow = dc.Serias[0].DataPoints.Count;
                        int x = irow * jrow;
                        // The start evaluation always sizes the view to the full point count of
                        // the first series.
                        if (_IsStartAuswertung)
                        {
                            mChart.ChartAreas[0].AxisX.ScaleView.Size = jrow;
                        }
                        else
                        {
                            // With ZoomX off, more than 50 values mark the chart zoomed and size
                            // the view to the point count. Otherwise the zoom is reset.
                            if (!_ZoomX)
                            {
                                if (x > 50)
                                    _XZoomed = true;
                                else
                                    _XZoomed = false;
                                if (_XZoomed)
                                    mChart.ChartAreas[0].AxisX.ScaleView.Size = jrow;
                                else
                                    mChart.ChartAreas["ChartArea1"].AxisX.ScaleView.ZoomReset();
                            }
                            else
                            {
                                // With ZoomX on and more than 50 values, one point per 50 units of
                                // width is shown. For example 600/50 = 12 points when the series
                                // has more than 12, and the zoom is reset otherwise.
                                if (x > 50)
                                {
                                    if (_ChartWidth > 0)
                                    {
                                        int width = ((int)_ChartWidth / 50);
                                        if (width < jrow)
                                            mChart.ChartAreas[0].AxisX.ScaleView.Size = (_ChartWidth / 50);
                                        else
                                            mChart.ChartAreas["ChartArea1"].AxisX.ScaleView.ZoomReset();
                                    }
                                    else
                                        mChart.ChartAreas[0].AxisX.ScaleView.Size = 12;
                                    // Set for every large data set, including the case where the
                                    // zoom was just reset.
                                    _XZoomed = true;
                                }
                                else
                                {
                                    // Small data sets show all points, and an earlier zoom is
                                    // reset once.
                                    mChart.ChartAreas[0].AxisX.ScaleView.Size = jrow;
                                    if (_XZoomed)
                                    {
                                        mChart.ChartAreas["ChartArea1"].AxisX.ScaleView.ZoomReset();
                                        _XZoomed = false;
                                    }
                                }
                            }
                        }
                    }
                }

                if (_showPercent)
                {
                    foreach (System.Windows.Forms.DataVisualization.Charting.Series seria in mChart.Series)
                    {
                        // Chart keyword that makes each tooltip show the Y value in percent
                        // format.
                        seria.ToolTip = "#VAL{P}";
                    }
                }

                // Re-points the helper at the chart that was just filled, in case SetChild or
                // Helper changed either one.
                _hlp.SetChart = mChart;
                _hlp.refreshLabels(_showLabels, _colorAreaForeground);
                // Runs after the helper refresh, so non-pie labels end up as formatted amounts or
                // empty.
                doFormatDataPointLabelsAsCurrency();
                // Stored last, so a failed fill keeps the earlier container for later refills.
                _lastDc = dc;
            }
            catch (Exception ex)
            {
                new ErrorHandler(ex);
            }
        }
        /// <summary>
        /// Rolls the hosted chart in over 500 ms through Util.Animate. Errors are ignored.
        /// </summary>
        public void Animate()
        {
            try
            {
                Util.Animate(WinformsChart, Util.Effect.Roll, 500, 270);
            }
            catch { }
        }
        /// <summary>
        /// Opens both popups, whose grids get the scheme background in initChartAppearance. Errors
        /// are ignored.
        /// </summary>
        public void FadeOut(int ms = 500)
        {
            try
            {

                popupFadeOut.IsOpen = true;
                popupFadeIn.IsOpen = true;
            }
            catch { }
        }
        /// <summary>
        /// Grows the control from 0 to the given height over the default 500 ms.
        /// </summary>
        public void Animate(double height)
        {
            this.AnimateHeight = height;
            this.DoAnimation();
        }
        public void Animate(double height, int ms)
        {
            this.AnimateHeight = height;
            this.DoAnimation(ms);
        }

        /// <summary>
        /// Animates the control's Height from 0 to AnimateHeight over ms milliseconds. While the
        /// animation holds the property, it overrides any value set locally.
        /// </summary>
        private void DoAnimation(int ms = 500)
        {
            try
            {
                TimeSpan _animationTime = new System.TimeSpan(0, 0, 0, 0, ms);
                // The cast truncates, so 250.7 becomes 250.
                int Height = (int)this.AnimateHeight;
                var _animation = new System.Windows.Media.Animation.DoubleAnimation(0, Height, _animationTime);
                _animation.From = 0;
                _animation.To = Height;
                this.BeginAnimation(UserControl.HeightProperty, _animation);
            }
            catch { }
        }
        /// <summary>
        /// Gives both popups the size of the chart. Each is shifted up by half the height, for
        /// example -150 for a height of 300.
        /// </summary>
        public void Resize(double w, double h)
        {
            popupFadeOut.Width = w;
            popupFadeOut.Height = h;
            popupFadeOut.VerticalOffset = -(h / 2);
            popupFadeIn.Width = w;
            popupFadeIn.Height = h;
            popupFadeIn.VerticalOffset = -(h / 2);
        }
        /// <summary>
        /// Renders the chart as PNG into memory, wraps it in a Bitmap and puts that Bitmap on the
        /// clipboard. Errors go to ErrorHandler.
        /// </summary>
        public void saveToClipboard()
        {
            try
            {
                mChart.Serializer.Content = System.Windows.Forms.DataVisualization.Charting.SerializationContents.All;
                var memStream = new System.IO.MemoryStream();
                mChart.SaveImage(memStream, System.Windows.Forms.DataVisualization.Charting.ChartImageFormat.Png);
                var image = new System.Drawing.Bitmap(memStream);
                System.Windows.Clipboard.SetDataObject(image);
            }
            catch (Exception ex)
            {
                new ErrorHandler(ex);
            }
        }

        /// <summary>
        /// Hands the separate chartPrint instance to the helper without a preview dialog. Its
        /// PrintPage handler draws that chart into the page margins.
        /// </summary>
        public void printDirect()
        {
            try
            {
                bool previewDialog = false;
                _hlp.doPrint(chartPrint, _colorAxisLines, previewDialog, ChartTitle4Print);
            }
            catch (Exception ex)
            {
                new ErrorHandler(ex);
            }
        }
        /// <summary>
        /// Same as printDirect, but with a preview dialog and an optional icon from
        /// PrintPreviewIconFromFile.
        /// </summary>
        public void printWithPreview()
        {
            try
            {
                if (!string.IsNullOrEmpty(PrintPreviewIconFromFile))
                {
                    // ExtractAssociatedIcon throws for a missing file, and the catch below passes
                    // that to ErrorHandler.
                    _hlp.PrintPreviewIcon = System.Drawing.Icon.ExtractAssociatedIcon(PrintPreviewIconFromFile);
                }
                bool previewDialog = true;
                _hlp.doPrint(chartPrint, _colorAxisLines, previewDialog, ChartTitle4Print);
            }
            catch (Exception ex)
            {
                new ErrorHandler(ex);
            }
        }
        #endregion

        #region helper methods
        /// <summary>
        /// The helper has to exist before initChart, because initChart asks it for the legend. The
        /// print handler is wired once here.
        /// </summary>
        private void init()
        {
            _hlp = new ChartHelper(mChart);
            initChart();
            addEventHandler();

            // Takes its size from flowPanel and redraws.
            mChart.Width = flowPanel.Width;
            mChart.Height = flowPanel.Height;
            mChart.Invalidate();
        }
        /// <summary>
        /// Clears the legends, makes sure an area exists and applies the scheme. It then adds the
        /// helper's legend and resets every existing series to plain columns with border width 1.
        /// </summary>
        private void initChart()
        {
            try
            {
                mChart.Legends.Clear();
                // An unnamed chart area is added only when the chart has none, so index 0 stays
                // ChartArea1 from the XAML.
                if (mChart.ChartAreas.Count == 0)
                    mChart.ChartAreas.Add(new System.Windows.Forms.DataVisualization.Charting.ChartArea());
                // The appearance code indexes ChartAreas[0], so the area check above must come
                // first.
                this.initChartAppearance();
                _legend = _hlp.initLegend("Legend1");
                mChart.Legends.Add(_legend);
                string neu = "";
                foreach (System.Windows.Forms.DataVisualization.Charting.Series seria in mChart.Series)
                {
                    seria.ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.Column;
                    seria.BorderWidth = 1;
                    // An empty string removes every custom property of the series, such as
                    // PieLabelStyle.
                    seria.CustomProperties = neu;
                }
            }
            catch (Exception ex)
            {
                new ErrorHandler(ex);
            }
        }

        /// <summary>
        /// Reads the colors from BralaLia.Serializer and sets the first area's grids, axis colors,
        /// label formats, X title, scroll bar and zoom settings.
        /// </summary>
        private void initChartAppearance()
        {
            MibelixSerializer serializer = BralaLia.Serializer;

            // The cast requires the scheme's background entry to be a SolidColorBrush, and any
            // other brush type throws InvalidCastException.
            SolidColorBrush brush = (SolidColorBrush)serializer.Colors.Farben.GetColor(BanCoColors.eColors.Background);
            // Converts the WPF color to System.Drawing by copying alpha, red, green and blue.
            _colorAreaBackground = System.Drawing.Color.FromArgb(brush.Color.A, brush.Color.R, brush.Color.G, brush.Color.B);
            _colorBWAreaBackground = _colorAreaBackground;
            mChart.BackColor = _colorAreaBackground; 
            mChart.ChartAreas[0].BackColor = _colorAreaBackground;
            // für die Umschaltung 
            grdFadeIn.Background = serializer.Colors.Farben.GetColor(BanCoColors.eColors.Background);
            grdFadeOut.Background = serializer.Colors.Farben.GetColor(BanCoColors.eColors.Background);

            // The light text color becomes the foreground for the axis labels set just below.
            brush = (SolidColorBrush)serializer.Colors.Farben.GetColor(BanCoColors.eColors.LightTextColorOnDarkBackground);
            _colorAreaForeground = System.Drawing.Color.FromArgb(brush.Color.A, brush.Color.R, brush.Color.G, brush.Color.B);

            mChart.ChartAreas[0].AxisX.MajorGrid.Enabled = false;
            mChart.ChartAreas[0].AxisY.MajorGrid.Enabled = true;
            mChart.ChartAreas[0].AxisY.LineColor = _colorAxisLines;
            mChart.ChartAreas[0].AxisX.MajorGrid.LineColor = _colorAreaLines;
            mChart.ChartAreas[0].AxisY.MajorGrid.LineColor = _colorAreaLines;
            // Writes "C0" or "P" first. The currency branch below may replace it with a custom
            // pattern.
            mChart.ChartAreas[0].AxisY.LabelStyle.Format = _axisYFormat == EnumAxisYFormat.Currency ? "C0" : "P";
            mChart.ChartAreas[0].AxisX.LabelStyle.ForeColor = _colorAreaForeground;
            mChart.ChartAreas[0].AxisY.LabelStyle.ForeColor = _colorAreaForeground;
            if (_axisYFormat == EnumAxisYFormat.Currency)
            {
                if (!string.IsNullOrEmpty(Currency))
                {
                    // EUR in any casing keeps "C0". Other currencies get the custom pattern with
                    // the currency text as given, so "usd" matches nothing and yields the suffix
                    // "usd".
                    if (!_currency.ToUpper().Equals("EUR"))
                    {
                        mChart.ChartAreas[0].AxisY.LabelStyle.Format = "{0:###,###,##0.00} " + _currency;
                    }
                }
            }
            // Repeats the interval and custom label handling of the property setters, so the
            // stored values survive a rebuild of the appearance.
            mChart.ChartAreas[0].AxisX.LabelStyle.Interval = _axisXInterval;
            if (string.IsNullOrEmpty(_axisXCustomLabel))
            {
                mChart.ChartAreas[0].AxisX.Title = "";
                mChart.ChartAreas[0].AxisX.LabelStyle.Enabled = true;
            }
            else
            {
                mChart.ChartAreas[0].AxisX.Title = _axisXCustomLabel;
                mChart.ChartAreas[0].AxisX.LabelStyle.Enabled = false;
            }
            // Scrollbars
            mChart.ChartAreas[0].AxisX.ScrollBar.Enabled = true;
            mChart.ChartAreas[0].AxisX.ScrollBar.ButtonStyle = System.Windows.Forms.DataVisualization.Charting.ScrollBarButtonStyles.SmallScroll;
            // The user cannot zoom with the mouse, but the code can still set ScaleView.Size.
            mChart.ChartAreas[0].AxisX.ScaleView.Zoomable = false;
            mChart.ChartAreas[0].AxisY.ScaleView.Zoomable = false;
        }

        /// <summary>
        /// Gives chartPrint its own PrintDocument and hooks its PrintPage event.
        /// </summary>
        private void addEventHandler()
        {
            // A new PrintDocument is created before the handler is attached, so the handler
            // belongs to this document.
            chartPrint.Printing.PrintDocument = new System.Drawing.Printing.PrintDocument();
            chartPrint.Printing.PrintDocument.PrintPage += new System.Drawing.Printing.PrintPageEventHandler(PrintDocument_PrintPage);
        }

        /// <summary>
        /// For every style except pie, writes each point's Y value with the pattern ###,###,##0.00
        /// as its label, or an empty label when labels are off. For example 8500 becomes 8,500.00
        /// under an English culture and 0 becomes 0.00.
        /// </summary>
        private void doFormatDataPointLabelsAsCurrency()
        {
            // Pie labels are built in showData and would be overwritten here.
            if (_chartStyle == EnumChartStyles.TorteExplodierenderKreis)
                return;
            foreach (System.Windows.Forms.DataVisualization.Charting.Series seria in mChart.Series)
            {
                foreach (System.Windows.Forms.DataVisualization.Charting.DataPoint punkt in seria.Points)
                {
                    punkt.Label = ShowLabels ? String.Format("{0:###,###,##0.00}", punkt.YValues[0]) : "";
                }
            }
        }

        /// <summary>
        /// Draws chartPrint into the page's margin rectangle, so the printed chart fills the
        /// printable area.
        /// </summary>
        private void PrintDocument_PrintPage(object sender, System.Drawing.Printing.PrintPageEventArgs e)
        {
            // Margin bounds
            System.Drawing.Rectangle marginBounds = e.MarginBounds;
            // Draw chart on print graphics
            chartPrint.Printing.PrintPaint(e.Graphics, marginBounds);
        }

        /// <summary>
        /// Kontextmenü-Steuerung
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WinformsChart_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Only the right button raises ChartPopup, with no click event and without details.
            if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                if (ChartPopup != null)
                    ChartPopup(null,false);
            }
        }

        /// <summary>
        /// Re-assigns the current label setting. This clears hover labels and, for pie charts,
        /// refills from _lastDc.
        /// </summary>
        private void WinformsChart_MouseLeave(object sender, EventArgs e)
        {
            ShowLabels = _showLabels;
        }
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
           
        }
        #endregion

        /// <summary>
        /// Raises AuswertungChange when a handler is attached.
        /// </summary>
        private void lblChange_Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            if (AuswertungChange != null)
            {
                AuswertungChange();
            }
        }

        /// <summary>
        /// Raises AuswertungRemove when a handler is attached.
        /// </summary>
        private void lblRemove_Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            if (AuswertungRemove != null)
            {
                AuswertungRemove();
            }
        }

        /// <summary>
        /// Raises AuswertungDelete when a handler is attached.
        /// </summary>
        private void lblDelete_Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            if (AuswertungDelete != null)
            {
                AuswertungDelete();
            }
        }

        private void WinformsChart_AxisScrollBarClicked(object sender, System.Windows.Forms.DataVisualization.Charting.ScrollBarEventArgs e)
        {
           
        }
    }
}
