/*
 * Fills a chart from a DataContainerBanco. fillAsBanco checks its inputs, suspends updates, sets
 * the title and clears the old series. It then builds one chart series per stored series through a
 * shared SeriesHandler, copies in the points, recalculates the axes and resumes updates. Currency
 * and percent are passed on to that handler, and blackAndWhite goes with each series it creates.
 */
using System;
using System.Windows.Forms.DataVisualization.Charting;
using System.Drawing;
using Mibelix.Banco.Controls.Charts.Enums;
using System.Windows.Forms;

namespace Mibelix.Banco.Controls.Charts
{
    public class FillHandler
    {
        private string _currency = null;
        
        /// <summary>
        /// Created once per FillHandler and reused for every series it creates.
        /// </summary>
        private SeriesHandler _seriesHdl = new SeriesHandler();
        /// <summary>
        /// One font instance shared by every title that setTitle creates.
        /// </summary>
        protected Font _fntChartTitle = new Font("Arial", 12);
        public bool blackAndWhite { get; set; }
        public bool percent { get; set; }
        /// <summary>
        /// Forwarded right away, so it applies to series created after it is set.
        /// </summary>
        public string Currency
        {
            get { return _currency; }
            set 
            { 
                _currency = value;
                if (_seriesHdl != null)
                {
                    _seriesHdl.Currency = _currency;
                }
            }
        }

        /// <summary>
        /// Reports a null chart or container in a warning box and returns without changes.
        /// Otherwise every earlier series is removed, so each call replaces the chart's content.
        /// </summary>
        public void  fillAsBanco(System.Windows.Forms.DataVisualization.Charting.Chart  chart, DataContainerBanco dc) 
        {
            if (chart == null)
            {
                MessageBox.Show("Das Chart ist null", "Fill", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            if (dc == null)
            {
                MessageBox.Show("Der DataContainerBanco ist null", "Fill", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            _seriesHdl.Percent = percent;

            suspend(chart, dc);

            int colorIndex = 0;
            foreach (DataItemBancoSeria bancoSeria in dc.Serias)
            {
                Series s = null;

                if (bancoSeria.Color.Equals(System.Drawing.Color.Empty))
                {
                    // Series without their own color get palette indices 0 to 6 in turn, wrapping
                    // after 6; series with a color do not advance the index. Example: colorless,
                    // colored, colorless gives 0, own color, 1, and eight colorless series use 0
                    // to 6 and then 0 again.
                    if (colorIndex > 6)
                    {
                        colorIndex = 0;
                    }
                    s = _seriesHdl.createSerie(bancoSeria.SeriaName, (EnumSeriesColors)colorIndex, this.blackAndWhite);
                    colorIndex++;
                }
                else
                {
                    s = _seriesHdl.createSerie(bancoSeria.SeriaName, bancoSeria.Color, this.blackAndWhite);
                }

                dc.addDataPoints2Series(s, bancoSeria);

                chart.Series.Add(s);
            }

            // Adds one annotation with default settings on each call.
            chart.Annotations.Add(new CalloutAnnotation());

            resume(chart);
        }

        /// <summary>
        /// Suspends updates before clearing, so the chart is not redrawn after every change. The
        /// title is replaced only when the container's title is not null; otherwise the existing
        /// titles stay.
        /// </summary>
        private void  suspend(Chart chart, DataContainerBase dc)
        {
            if (chart != null)
            {
                if (chart.Series != null)
                {
                    chart.Series.SuspendUpdates();
                }

                if (dc != null)
                {
                    if (dc.chartTitle != null)
                    {
                        setTitle(chart, dc.chartTitle);
                    }
                }

                if (chart != null)
                {
                    chart.Series.Clear();
                }
            }
        }

        /// <summary>
        /// Rescales the axes to the new points before updates resume; this needs at least one chart
        /// area.
        /// </summary>
        private void  resume(Chart chart)
        {
            chart.ChartAreas[0].RecalculateAxesScale();

            chart.Series.ResumeUpdates();
        }

        // *** Methods ***

        public void  setTitle(Chart chart, string title)
        {
            // Clears first, so repeated calls leave a single title.
            chart.Titles.Clear();
            Title t = new Title(title);
            t.Font = this._fntChartTitle;
            chart.Titles.Add(t);
        }


        /// <summary>
        /// Falls gewünscht wird die Serie am Anfang an verkürzt, falls der Beginn nicht rund ist
        /// </summary>        
        private void checkFirstYear(Series s, bool withoutFirstYear)
        {
            if (withoutFirstYear)
            {
                if (s.Points.Count > 0)
                {
                    s.Points.RemoveAt(0);
                }
            }
        }
    }
}
