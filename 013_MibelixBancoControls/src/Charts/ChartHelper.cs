/*
 * Applies display settings to a WinForms chart held in _chart. setChartType maps one style to a
 * series chart type, drawing custom properties, 3D mode, gradient and line width, applies them to
 * every series, and then adjusts series opacity. Other methods build a legend, toggle value
 * labels, print a copy of the chart, and draw a vertical marker line during post-paint. The chart
 * must be set through the constructor or SetChart before any call. initLegend, doPrint,
 * removeAllZusatzInfos and doPostPaint read ChartAreas[0], so those calls need at least one chart
 * area. doPrint never prints _chart itself: it clones it into the chart it is given, and for
 * previews it starts _tim, whose tick handler styles the open preview dialog.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using System.Drawing;
using System.IO;
using System.Drawing.Printing;
using Mibelix.Banco.Controls.Charts.Enums;

namespace Mibelix.Banco.Controls.Charts
{
    public class ChartHelper
    {
       
        /// <summary>
        /// Icon that the timer tick puts on the print preview dialog; when null, the dialog keeps
        /// its default icon.
        /// </summary>
        public Icon PrintPreviewIcon { get; set; }

        /// <summary>
        /// Chart that the styling, label and post-paint methods act on; doPrint reads it as the
        /// source of the printed copy.
        /// </summary>
        private System.Windows.Forms.DataVisualization.Charting.Chart _chart = null;
        /// <summary>
        /// Created anew for each preview in doPrint and stopped by its own tick handler once the
        /// preview dialog has been found.
        /// </summary>
        private Timer _tim = null;

        /// <summary>
        /// Hidden so a helper cannot be created without a chart, which nearly every method
        /// dereferences.
        /// </summary>
        private ChartHelper() { }

        public ChartHelper(System.Windows.Forms.DataVisualization.Charting.Chart chart)
        {
            _chart = chart;
        }

		/// <summary>
		/// Write-only; points the helper at another chart for later calls without creating a new
		/// helper.
		/// </summary>
		public Chart SetChart 
        {
            set { _chart = value; }
        }

        /// <summary>
        /// Collects the settings in local variables first, then applies them to every series in one
        /// pass, so all series end up with the same type, width, custom properties and gradient. A
        /// style not listed in the switch keeps the defaults: 2D column, width 1, no custom
        /// properties. CustomProperties is assigned, not appended, so any custom properties a
        /// series already had are replaced.
        /// </summary>
        public void setChartType(EnumChartStyles chartStyle, EnumDiagrammType diaType) 
        {
			string customProperties = "";
			// Applied to every chart area through set3D, not per series.
			bool enable3D = false;
            // Only the four 3D column styles set this; the 3D bar, line and area styles stay
            // without a gradient.
            bool backGradient = false;
            // Only the 2D line styles use width 2; for line series this is the line thickness.
            int borderWidth = 1;

			SeriesChartType chartType = SeriesChartType.Column;

			switch (chartStyle)
			{
				case EnumChartStyles.Saeule2D:
					chartType = SeriesChartType.Column;
			    break;

				case EnumChartStyles.Saeule2DGestapelt:
					chartType = SeriesChartType.StackedColumn;
			    break;

				case EnumChartStyles.Saeule2DZylinder:
					chartType = SeriesChartType.Column;
					customProperties += "DrawingStyle=Cylinder";
			    break;

				case EnumChartStyles.Saeule2DZylinderGestapelt:
					chartType = SeriesChartType.StackedColumn;
					customProperties += "DrawingStyle=Cylinder";
			    break;

				case EnumChartStyles.Saeule3D:
					chartType = SeriesChartType.Column;
                    enable3D = true;
                    backGradient = true;
			    break;

				case EnumChartStyles.Saeule3DGestapelt:
					chartType = SeriesChartType.StackedColumn;
                    enable3D = true;
                    backGradient = true;
			    break;

				case EnumChartStyles.Saeule3DZylinder:
					chartType = SeriesChartType.Column;
					customProperties += "DrawingStyle=Cylinder";
					enable3D = true;
                    backGradient = true;
			    break;

				case EnumChartStyles.Saeule3DZylinderGestapelt:
					chartType = SeriesChartType.StackedColumn;
					customProperties += "DrawingStyle=Cylinder";
					enable3D = true;
                    backGradient = true;
			    break;

				// Unlike the other non-cylinder styles, this one writes DrawingStyle=Default
				// explicitly instead of leaving the string empty.
				case EnumChartStyles.Balken2D:
					customProperties += "DrawingStyle=Default";
					chartType = SeriesChartType.Bar;
			    break;

				case EnumChartStyles.Balken2DGestapelt:
					chartType = SeriesChartType.StackedBar;
			    break;

				case EnumChartStyles.Balken2DZylinder:
					chartType = SeriesChartType.Bar;
					customProperties += "DrawingStyle=Cylinder";
			    break;

				case EnumChartStyles.Balken2DZylinderGestapelt:
					chartType = SeriesChartType.StackedBar;
					customProperties += "DrawingStyle=Cylinder";
			    break;

				case EnumChartStyles.Balken3D:
					chartType = SeriesChartType.Bar;
					enable3D = true;
			    break;

				case EnumChartStyles.Balken3DGestapelt:
					chartType = SeriesChartType.StackedBar;
					enable3D = true;
			    break;

				case EnumChartStyles.Balken3DZylinder:
					chartType = SeriesChartType.Bar;
					customProperties += "DrawingStyle=Cylinder";
					enable3D = true;
			    break;

				case EnumChartStyles.Balken3DZylinderGestapelt:
					chartType = SeriesChartType.StackedBar;
					customProperties += "DrawingStyle=Cylinder";
					enable3D = true;
			    break;

				case EnumChartStyles.Linie2D:
					chartType = SeriesChartType.Line;
                    borderWidth = 2;
			    break;

				case EnumChartStyles.Linie2DWelle:
					chartType = SeriesChartType.Spline;
                    borderWidth = 2;
                break;

				case EnumChartStyles.Linie2DTreppe:
					chartType = SeriesChartType.StepLine;
                    borderWidth = 2;
                break;

				case EnumChartStyles.Linie3D:
					chartType = SeriesChartType.Line;
					enable3D = true;
			    break;

				case EnumChartStyles.Linie3DWelle:
					chartType = SeriesChartType.Spline;
					enable3D = true;
                break;

				case EnumChartStyles.Linie3DTreppe:
					chartType = SeriesChartType.StepLine;
					enable3D = true;
                break;

				case EnumChartStyles.Flaeche2D:
					chartType = SeriesChartType.Area;
			    break;

				case EnumChartStyles.Flaeche2DGestapelt:
					chartType = SeriesChartType.StackedArea;
			    break;

				case EnumChartStyles.Flaeche2DWelle:
					chartType = SeriesChartType.SplineArea;
			    break;

				case EnumChartStyles.Flaeche3D:
					chartType = SeriesChartType.Area;
					enable3D = true;
			    break;

				case EnumChartStyles.Flaeche3DGestapelt:
					chartType = SeriesChartType.StackedArea;
					enable3D = true;
			    break;

				case EnumChartStyles.Flaeche3DWelle:
					chartType = SeriesChartType.SplineArea;
					enable3D = true;
                break;

				// The three pie settings are joined into one comma-separated string, for example
				// "PieLabelStyle=Outside, PieDrawingStyle=SoftEdge, PieLineColor=Black".
				case EnumChartStyles.TorteExplodierenderKreis:
					chartType = SeriesChartType.Pie;
					customProperties += "PieLabelStyle=Outside";
					customProperties += ", PieDrawingStyle=SoftEdge";
					customProperties += ", PieLineColor=Black";
                break;
			}

			foreach (Series s in _chart.Series) 
			{
				s.ChartType = chartType;
                s.BorderWidth = borderWidth;
				s.CustomProperties = customProperties;
                // Every other style resets the gradient to None, so switching away from a 3D
                // column style removes an earlier gradient.
                if (!backGradient)
                {
                    s.BackGradientStyle = GradientStyle.None;
                }
                else
                {
                    s.BackGradientStyle = GradientStyle.LeftRight;
                }
			}

			set3D(enable3D);
			checkAlphaValue(chartStyle, diaType);
        }
		
		/// <summary>
		/// Public so callers can toggle 3D without changing the series type; it affects every chart
		/// area of _chart.
		/// </summary>
		public void  set3D(bool value) 
        {
            foreach (ChartArea ca in _chart.ChartAreas)
            {
                ca.Area3DStyle.Enable3D = value;
            }
		}

		/// <summary>
		/// Works in two steps. For every diagram type except ModulBVVBarwerte, each series color is
		/// first made fully opaque while its RGB is kept. Then, for the non-stacked area styles
		/// only, alpha is set to 100 of 255. Example: a series colored (255, 200, 0, 0) under
		/// Flaeche2D becomes (100, 200, 0, 0). For ModulBVVBarwerte the first step is skipped, so
		/// an existing alpha remains unless an area style overwrites it.
		/// </summary>
		private void  checkAlphaValue(EnumChartStyles chartStyle, EnumDiagrammType diaType) 
        {
            if (diaType != EnumDiagrammType.ModulBVVBarwerte)
            {
                foreach (Series s in _chart.Series)
                {
                    s.Color = Color.FromArgb(s.Color.R, s.Color.G, s.Color.B);
                }
            }

			//Alpha-Wert bei Serien, bei denen die Füllung nichts verdeckt nötig
			switch (chartStyle)
			{
				// The stacked area styles are not listed, so they keep the alpha left by the first
				// step.
				case EnumChartStyles.Flaeche2D:
				case EnumChartStyles.Flaeche2DWelle:
				case EnumChartStyles.Flaeche3D:
				case EnumChartStyles.Flaeche3DWelle:

                    foreach (Series s in _chart.Series)
                    {
                        s.Color = Color.FromArgb(100, s.Color.R, s.Color.G, s.Color.B);
                    }
			    break;
			}
		}

		/// <summary>
		/// Takes its border, back and fore colors from the first chart area, so the legend matches
		/// the grid, the plot background and the Y axis line; ChartAreas[0] must exist. The legend
		/// is only returned, not added to _chart, so the caller must add it to Legends.
		/// </summary>
		public Legend initLegend(string name) 
        {
			Legend l = new Legend(name);
            l.BorderColor = _chart.ChartAreas[0].AxisY.MajorGrid.LineColor;
            l.BackColor = _chart.ChartAreas[0].BackColor;
            l.ForeColor = _chart.ChartAreas[0].AxisY.LineColor;
            l.BorderWidth = 1;
            l.BorderDashStyle = ChartDashStyle.Solid;
            l.LegendStyle = LegendStyle.Table;
			l.Docking = Docking.Bottom;
			l.Alignment = StringAlignment.Center;

			return l;
		}

		/// <summary>
		/// "#VALY" is the chart keyword that shows each point's Y value as its label, and an empty
		/// string hides labels; tooltips are cleared either way. The point loop only colors the
		/// labels of points that already exist, so points added later do not get these colors.
		/// </summary>
		public void  refreshLabels(bool showLabels, Color color) 
        {
			foreach (Series s in _chart.Series) 
			{
				s.Label = showLabels ? "#VALY" : "";
                s.ToolTip = "";
				foreach (DataPoint dataPoint in s.Points) 
				{
                    dataPoint.LabelBorderColor = Color.Transparent;
                    dataPoint.LabelForeColor = color;
                }
            }
        }

        /// <summary>
        /// Copies _chart into chartPrint through the chart serializer, so the print copy can be
        /// resized and restyled without changing the screen chart. A non-empty title replaces all
        /// copied titles. Custom X labels are removed, the Y grid color comes from colorAxisLine,
        /// and the page is landscape with margins of 50 hundredths of an inch on each side. Without
        /// preview, Print(true) shows the print dialog first; with preview, a timer is started
        /// before the modal preview call.
        /// </summary>
        public void doPrint(Chart chartPrint, Color colorAxisLine, bool showPrintPreview = false, string chartTitle4Print = null)
        {
            
            // All content rather than only data, so colors, areas and styles also carry over to
            // the copy.
            this._chart.Serializer.Content = SerializationContents.All;
            MemoryStream ms = new MemoryStream();
            this._chart.Serializer.Save(ms);
            // Rewinds after Save; otherwise Load would begin reading at the end of the stream and
            // find nothing.
            ms.Seek(0, SeekOrigin.Begin);
            
            chartPrint.Serializer.Load(ms);

            ms.Close();
            ms.Dispose();
            ms = null;

            // Without a print title, the titles copied from the screen chart stay in place.
            if (!String.IsNullOrEmpty(chartTitle4Print))
            {
                chartPrint.Titles.Clear();
                Title t = new Title(chartTitle4Print);
                t.Font = new Font("Arial", 12);
                chartPrint.Titles.Add(t);
            }

            removeAllZusatzInfos(chartPrint);
            chartPrint.Size = new System.Drawing.Size(2970, 2100); 
            // After loading, chartPrint has an area only if _chart had one, and this line needs
            // it.
            chartPrint.ChartAreas[0].AxisY.MajorGrid.LineColor = colorAxisLine;
            chartPrint.Printing.PrintDocument.DefaultPageSettings.Landscape = true;
            chartPrint.Printing.PrintDocument.DocumentName = "Banco Grafik";
            chartPrint.Printing.PrintDocument.DefaultPageSettings.Margins = new System.Drawing.Printing.Margins(50, 50, 50, 50);

            // Select the printer resolution we want.
            foreach (System.Drawing.Printing.PrinterResolution resolution in this._chart.Printing.PrintDocument.PrinterSettings.PrinterResolutions)
            {
                if (resolution.Kind.ToString() == "HIGH")
                {
                    chartPrint.Printing.PrintDocument.DefaultPageSettings.PrinterResolution = resolution;
                }
            }

            if (!showPrintPreview)
            {
                chartPrint.Printing.Print(true);
            }
            else
            {
                //hack, um das print preview -Dialog mit einem Icon zu versehen: Timer starten, der beim ersten Durchlauf den Task sucht und das 
                //print preview dort mit einem Icon versieht
                _tim = new Timer();
                // Interval in milliseconds; the tick fires every half second until the dialog is
                // found.
                _tim.Interval = 500;
                _tim.Tick += new EventHandler(_tim_Tick);
                _tim.Start();
                // PrintPreview shows a modal dialog and returns only after it closes, which is why
                // the timer is started before this call; a Windows Forms timer keeps ticking on
                // the UI thread while the modal dialog is open.
                chartPrint.Printing.PrintPreview();
            }
        }

        /// <summary>
        /// Scans all open forms for the preview dialog. When it finds one, it sets the icon if one
        /// was given, maximizes the dialog, sets its window text and stops the timer, so the
        /// styling happens once per preview. If no preview dialog is open yet, the timer keeps
        /// ticking.
        /// </summary>
        void _tim_Tick(object sender, EventArgs e)
        {
            foreach (Form frm in Application.OpenForms)
            {
                if (frm is PrintPreviewDialog)
                {
                    if (PrintPreviewIcon != null)
                    {
                        frm.Icon = PrintPreviewIcon;
                    }
                    frm.WindowState = FormWindowState.Maximized;
                    frm.Text = "MIBELIX BANCO - Seitenansicht";
                    _tim.Stop();
                }
            }
        }

        /// <summary>
        /// Acts on the chart passed in, not on _chart; after the custom labels are cleared, the X
        /// axis falls back to the points' own axis labels. It needs at least one chart area.
        /// </summary>
        public void removeAllZusatzInfos(System.Windows.Forms.DataVisualization.Charting.Chart myChart)
        {
            myChart.ChartAreas[0].AxisX.CustomLabels.Clear();
        }

        /// <summary>
        /// Draws a vertical line at a month inside a year on the X axis, using the graphics of a
        /// chart paint event. The X position is the Series[0] point whose X value equals
        /// endeZibiJahr, shifted by endeZibiMonat twelfths of the spacing between the first two
        /// points. GetPositionFromAxis returns relative chart coordinates, which are converted to
        /// pixels before drawing. Any exception, including the case where no point matches the
        /// year, ends the method with nothing drawn.
        /// </summary>
        public void doPostPaint(int endeZibiJahr, int endeZibiMonat, ChartPaintEventArgs e, Pen pen)
        {
            try
            {
                // At least two points are needed to measure the spacing of one step on the X axis.
                if (_chart.Series[0].Points.Count <= 1)
                {
                    return;
                }

                ChartArea c = this._chart.ChartAreas[0];
                System.Drawing.Graphics g1 = e.ChartGraphics.Graphics;
            
                // find current year DataPoint
                DataPoint currentYearPoint = null;
                foreach (DataPoint dp in this._chart.Series[0].Points)
                {
                    if (dp.XValue == endeZibiJahr)
                    {
                        currentYearPoint = dp;
                        break;
                    }
                }

                float x = (float)e.ChartGraphics.GetPositionFromAxis(c.Name, AxisName.X, currentYearPoint.XValue);
            
                float y = (float)e.ChartGraphics.GetPositionFromAxis(c.Name, AxisName.Y, currentYearPoint.YValues[0]);
                float w = (float)e.ChartGraphics.GetPositionFromAxis(c.Name, AxisName.X, this._chart.Series[0].Points[1].XValue);
                w -= (float)e.ChartGraphics.GetPositionFromAxis(c.Name, AxisName.X, this._chart.Series[0].Points[0].XValue);
                // Example: the first two points at relative X 20 and 30 give w = 10 and a month
                // width of about 0.83; with endeZibiMonat 6, the line sits 5 units right of the
                // year's point, halfway to the next year.
                float width = w/12.0f;

                x += width * endeZibiMonat;

                // With a negative Y axis minimum, the line ends at zero rather than at the bottom
                // of the plot.
                PointF top = new PointF(x, (float)e.ChartGraphics.GetPositionFromAxis(c.Name, AxisName.Y, (float)this._chart.ChartAreas[0].AxisY.Maximum));
                PointF bottom = new PointF(x, (float)e.ChartGraphics.GetPositionFromAxis(c.Name, AxisName.Y, 0));

                // convert from the flawed "chart coordinates" system into actual pixels.
                top = e.ChartGraphics.GetAbsolutePoint(top);
                bottom = e.ChartGraphics.GetAbsolutePoint(bottom);

                // draw the vertical line from the Y axis maximum down to zero
                g1.DrawLine(pen, top, bottom);
            }
            catch (Exception)
            {
                
            }
        }
    }
}
