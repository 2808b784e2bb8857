/*
 * Base for chart data containers: stores per-year values in _lstYears, plus a diagram type and a
 * chart title. A year is made with createYear, filled through DataItemYear.add, stored with
 * addYear, and then turned into chart points by addDataPoints2Series, one value type at a time.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms.DataVisualization.Charting;
using Mibelix.Banco.Controls.Charts.Enums;

namespace Mibelix.Banco.Controls.Charts
{
    public abstract class DataContainerBase
    {
        /// <summary>
        /// Protected so subclasses can reach the years directly; it may hold the same year twice,
        /// since addYear does not check.
        /// </summary>
        protected List<DataItemYear> _lstYears = new List<DataItemYear>();

        
        /// <summary>
        /// Diagramm-Typ
        /// </summary>
        public EnumDiagrammType type { get; set; }
        public string chartTitle { get; set; }

        /// <summary>
		/// Default-Konstruktor
		/// </summary>
        public DataContainerBase()
        {
        }

        /// <summary>
		/// Konstruktor mit Titel und Diagramm-Typ
		/// </summary>
        public DataContainerBase(string chartTitle, EnumDiagrammType type)
        {
            this.chartTitle = chartTitle;
            this.type = type;
        }

        public List<DataItemYear> getList() 
        {
			return _lstYears;
		}

        /// <summary>
        /// Sorts the stored list in place by Year, so later getList calls also see it sorted. Each
        /// year becomes one point with X equal to the year and Y equal to its value for type,
        /// rounded to two decimals. A year without that value makes get throw, and the points added
        /// so far stay in s.
        /// </summary>
        public void addDataPoints2Series(Series s, EnumDataContainerValues type)
        {
            this._lstYears.Sort();
            
            for(int i=0; i<this._lstYears.Count; i++)
            {
                DataItemYear dataYear = this._lstYears[i];
                DataPoint p = new DataPoint(dataYear.Year, dataYear.get(type));
                p.AxisLabel = dataYear.Year+"";
                s.Points.Add(p);
            }
        }

		/// <summary>
		/// Does not store the year; call addYear afterwards.
		/// </summary>
		public DataItemYear createYear(int year) 
        {
			DataItemYear y = new DataItemYear();
			y.Year=(year);
			return y;
		}

		public void  addYear(DataItemYear year) 
        {
			_lstYears.Add(year);
		}

        protected void setChartTitle(string title)
        {
            this.chartTitle = title;
        }
    }
}
