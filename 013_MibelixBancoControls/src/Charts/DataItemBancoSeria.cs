/*
 * Holds one chart series: a name, a series color and an ordered list of points, each with x and y
 * values, an axis label and an optional color of its own. Colors come in and go out as OLE color
 * integers through ColorTranslator. Callers fill the series with the add methods, and DataPoints
 * returns the list itself rather than a copy.
 */
using System.Collections.Generic;
using System.Drawing;
using Mibelix.Banco.Controls.Charts;

namespace Mibelix.Banco.Controls.Charts
{
    public class DataItemBancoSeria : IDataItemBancoSeria
    {
        private List<BancoDataPoint> _lst = new List<BancoDataPoint>();
        /// <summary>
        /// Color.Empty here means the series has no color of its own.
        /// </summary>
        private Color _color = Color.Empty;

        public List<BancoDataPoint> DataPoints
        {
            get { return _lst; }
        }

        public string SeriaName { get; set; }

        public int ColorAsRgb
        {
            get
            {
                return ColorTranslator.ToOle(_color);
            }
            set
            {
                // int.MinValue is the sentinel that clears the color; any other value is decoded
                // as an OLE color.
                if (value == int.MinValue)
                    _color = Color.Empty;
                else
                    _color = ColorTranslator.FromOle(value);
            }
        }

        public Color Color
        {
            get { return _color; }
        }

        public void addDataPoint(double xValue, double yValue, string AxisLabel)
        {
            _lst.Add(
                new BancoDataPoint()
                {
                    xValue = xValue,
                    yValue = yValue,
                    AxisLabel = AxisLabel
                });
        }

        /// <summary>
        /// Points added by addDataPoint keep the default Color.Empty, whereas this method decodes
        /// an OLE value, so 255 (0x0000FF) gives red because the low byte holds red.
        /// </summary>
        public void addDataPointWithColor(double xValue, double yValue, string AxisLabel, int colorAsRgb)
        {
            _lst.Add(
                new BancoDataPoint()
                {
                    xValue = xValue,
                    yValue = yValue,
                    AxisLabel = AxisLabel,
                    Color = ColorTranslator.FromOle(colorAsRgb)
                });
        }

        public class BancoDataPoint
        {
            public double xValue { get; set; }
            public double yValue { get; set; }
            public string AxisLabel { get; set; }
            public Color Color { get; set; }
        }
    }
}
