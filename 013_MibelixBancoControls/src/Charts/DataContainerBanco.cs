/*
 * Holds the series data for a chart of type Banco. Callers create series with createDataSeria or
 * createDataSeriaWithoutColor, fill them, and register them with addDataSeria, which keeps series
 * names distinct. FillHandler.fillAsBanco later walks Serias and calls addDataPoints2Series to
 * copy each series' points into a chart Series. The inherited year list is not touched by these
 * methods.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms.DataVisualization.Charting;
using System.Runtime.InteropServices;
using System.Drawing;
using Mibelix.Banco.Controls.Charts.Enums;

namespace Mibelix.Banco.Controls.Charts
{
    [ClassInterface(ClassInterfaceType.None)]
    public class DataContainerBanco : DataContainerBase, IDataContainerBanco
    {                           
        /// <summary>
        /// The order of this list is the order in which fillAsBanco adds the series to the chart.
        /// </summary>
        private List<DataItemBancoSeria> _lstSerias = new List<DataItemBancoSeria>();
        private string _chartTitle = "";

        // *** Properties ***

        public List<DataItemBancoSeria> Serias
        {
            // Returns the live list, so series added through it skip the name check in
            // addDataSeria.
            get { return this._lstSerias; }
        }

        /// <summary>
        /// The setter also writes the base chartTitle, which is the title FillHandler puts on the
        /// chart.
        /// </summary>
        public string ChartTitle
        {
            get { return this._chartTitle; }
            set
            {
                _chartTitle = value;
                this.setChartTitle(this._chartTitle);
            }
        }

        public DataContainerBanco() : base("", EnumDiagrammType.Banco)
        {
        }

        public DataContainerBanco(string chartTitle) : base(chartTitle, EnumDiagrammType.Banco)
        {
        }

        // *** Methods ***

        public DataItemBancoSeria createDataSeria(string name, int color)
        {
            // Only builds the object; it is not in Serias until it is passed to addDataSeria.
            DataItemBancoSeria newSeria = new DataItemBancoSeria();
            newSeria.SeriaName = name;
            newSeria.ColorAsRgb = color;

            return newSeria;
        }

        public DataItemBancoSeria createDataSeriaWithoutColor(string name)
        {
            DataItemBancoSeria newSeria = new DataItemBancoSeria();
            newSeria.SeriaName = name;

            newSeria.ColorAsRgb = int.MinValue;

            return newSeria;
        }

        /// <summary>
        /// Appends spaces to the name until no stored series has it, then adds the series, changing
        /// the passed object's name in place. Example: with "A" and "A " already stored, a new "A"
        /// is checked as "A", then "A ", and is stored as "A  ".
        /// </summary>
        public void addDataSeria(DataItemBancoSeria seria)
        {
            while (this.containsSeriaName(seria))
            {
                seria.SeriaName = seria.SeriaName + " ";
            }

            this._lstSerias.Add(seria);
        }

        /// <summary>
        /// Copies the points in stored order without sorting. A point keeps its own color only when
        /// one is set; otherwise it takes the series color.
        /// </summary>
        public void addDataPoints2Series(Series s, DataItemBancoSeria ds)
        {
            foreach (DataItemBancoSeria.BancoDataPoint dataPoint in ds.DataPoints)
            {
                DataPoint p = new DataPoint(dataPoint.xValue, dataPoint.yValue);
                p.AxisLabel = dataPoint.AxisLabel;
                
                if(!dataPoint.Color.Equals(System.Drawing.Color.Empty))
                {
                    p.Color = dataPoint.Color;
                }

                s.Points.Add(p);
            }
        }

        /// <summary>
        /// Uses an exact, case-sensitive comparison, so "a" and "A" count as different names.
        /// </summary>
        private bool containsSeriaName(DataItemBancoSeria seria)
        {
            foreach (DataItemBancoSeria serie in this._lstSerias)
            {
                if (serie.SeriaName.Equals(seria.SeriaName))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
