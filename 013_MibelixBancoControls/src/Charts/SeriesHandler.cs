/*
 * Builds chart Series objects with fixed colours, labels and tooltips. A caller sets Currency and,
 * for the Color overload, Percent, then calls createSerie. The enum overload maps its colour
 * through setColors to a colour and grayscale pair, and both overloads normally reach setColor.
 * setColor applies either the colour or the grayscale pair and derives a darker second gradient
 * colour by subtracting 57 from each channel. Currency and Percent are read at each createSerie
 * call, so changing them later does not alter series already created.
 */
using System.Windows.Forms.DataVisualization.Charting;
using System.Drawing;
using Mibelix.Banco.Controls.Charts.Enums;
using System;

namespace Mibelix.Banco.Controls.Charts
{

    /// <summary>
    /// Declared without an access modifier, so it is internal to this assembly, unlike the public
    /// COM interfaces.
    /// </summary>
    class SeriesHandler
    {
        public string Currency { get; set; }

        /// <summary>
        /// Base colours for colour mode. setColors pairs each one with the BW field of the same
        /// colour name.
        /// </summary>
        public Color _colorOrange = Color.FromArgb(236, 184, 83);
        public Color _colorGreen = Color.FromArgb(133, 220, 77);
        public Color _colorRed = Color.FromArgb(232, 115, 69);
        public Color _colorBlue = Color.FromArgb(65, 140, 240);
        public Color _colorPurple = Color.FromArgb(72, 0, 255);
        public Color _colorGray = Color.FromArgb(191, 191, 191);
        public Color _colorYellow = Color.FromArgb(255, 227, 130);
        public Color[] _colorAddOn = { Color.Goldenrod, Color.Beige, Color.PeachPuff, Color.BurlyWood, Color.Coral, Color.Crimson, Color.DarkOliveGreen, Color.DodgerBlue, Color.Honeydew, Color.MediumVioletRed };

        /// <summary>
        /// Grayscale fills for black-and-white mode. They step down by 30 from white (255) to 105,
        /// then jump to 45 for yellow.
        /// </summary>
        public Color _colorOrangeBW = Color.FromArgb(255, 255, 255);
        public Color _colorGreenBW = Color.FromArgb(225, 225, 225);
        public Color _colorRedBW = Color.FromArgb(195, 195, 195);
        public Color _colorBlueBW = Color.FromArgb(165, 165, 165);
        public Color _colorPurpleBW = Color.FromArgb(135, 135, 135);
        public Color _colorGrayBW = Color.FromArgb(105, 105, 105);
        public Color _colorYellowBW = Color.FromArgb(45, 45, 45);
        public Color[] _colorAddOnBW = { Color.Gray, Color.Gray, Color.Gray, Color.Gray, Color.Gray, Color.Gray, Color.Gray, Color.Gray, Color.Gray, Color.Gray };

        /// <summary>
        /// Amount subtracted from each RGB channel to get the gradient's second colour. The colour
        /// and grayscale paths use separate constants that currently hold the same value.
        /// </summary>
        const int _DIMOUT = 57;
        const int _DIMOUTBW = 57;
        const int _DIMOUT_BORDER = 10;
        public bool Percent { get; set; }


        public SeriesHandler()
        {           
            init();
        }

        private void init()
        { 
        }
        
        /// <summary>
        /// setColors turns on a LeftRight gradient, and the next line switches it off again. Series
        /// from this overload are therefore filled with the single base colour, even though
        /// BackSecondaryColor is set.
        /// </summary>
        public Series createSerie(string name, EnumSeriesColors seriesColor, bool blackAndWhite)
        {
            Series serie = new Series(name);
            setColors(serie, seriesColor, blackAndWhite);
            serie.BackGradientStyle = GradientStyle.None;
            serie.BorderDashStyle = ChartDashStyle.Solid;
            // Point labels show the Y value as currency with no decimals, formatted by the current
            // culture. The tooltips below use their own formats.
            serie.LabelFormat = "C0";
            serie.Label = "#VALY";

            // Null, empty or EUR in any letter case use the culture's currency format. Any other
            // code, such as CHF, shows 1234.5 as 1,234.50 CHF, using the culture's separators.
            if (String.IsNullOrEmpty(Currency) || Currency.ToUpper().Equals("EUR"))
            {
                serie.ToolTip = "#VAL{C}";
            }
            else
            {
                serie.ToolTip = "#VAL{###,###,##0.00} " + Currency;
            }

            return serie;
        }

        /// <summary>
        /// Color.Gray is passed as the grayscale colour, so every black-and-white series from this
        /// overload fills from (128,128,128) to (71,71,71), whatever colour was requested. The
        /// LeftRight gradient set in setColor stays on here.
        /// </summary>
        public Series createSerie(string name, Color color, bool blackAndWhite)
        {
            Series serie = new Series(name);
            setColor(serie, color, Color.Gray, blackAndWhite);
            serie.BorderWidth = 1;
            serie.BorderDashStyle = ChartDashStyle.Solid;
            serie.LabelFormat = "C0";
            serie.Label = "#VALY";
            

            // Percent is checked first, so when it is set Currency has no effect on the tooltip.
            // Labels still use the C0 currency format set above.
            if (Percent)
            {
                serie.ToolTip = "#VAL{###,###,##0.00} %";
            }
            else
            {
                if (String.IsNullOrEmpty(Currency) || Currency.ToUpper().Equals("EUR"))
                {
                    serie.ToolTip = "#VAL{C}";
                }
                else
                {
                    serie.ToolTip = "#VAL{###,###,##0.00} " + Currency;
                }
            }

            return serie;
        }

        private void setColors(Series s, EnumSeriesColors seriesColor, bool blackAndWhite)
        {
            // There is no default branch, so a value outside the seven members, such as
            // (EnumSeriesColors)7, leaves the series colours unset.
            switch (seriesColor)
            {
                case EnumSeriesColors.Orange:
                    this.setColor(s, _colorOrange, _colorOrangeBW, blackAndWhite);
                    break;
                case EnumSeriesColors.Green:
                    this.setColor(s, _colorGreen, _colorGreenBW, blackAndWhite);
                    break;
                case EnumSeriesColors.Red:
                    this.setColor(s, _colorRed, _colorRedBW, blackAndWhite);
                    break;
                case EnumSeriesColors.Blue:
                    this.setColor(s, _colorBlue, _colorBlueBW, blackAndWhite);
                    break;
                case EnumSeriesColors.Purple:
                    this.setColor(s, _colorPurple, _colorPurpleBW, blackAndWhite);
                    break;
                case EnumSeriesColors.Gray:
                    this.setColor(s, _colorGray, _colorGrayBW, blackAndWhite);
                    break;
                case EnumSeriesColors.Yellow:
                    this.setColor(s, _colorYellow, _colorYellowBW, blackAndWhite);
                    break;
            }
        }

        private void setColor(Series s, Color startColor, Color startColorBW, bool blackAndWhite)
        {            
            Color firstColor = startColor;
            Color secondColor = this.createSecondColor(firstColor);
            Color borderColorColor = Color.Transparent;

            Color firstColorBW = startColorBW;
            Color secondColorBW = this.createSecondColorBW(firstColorBW);
            Color borderColorColorBW = Color.Black;


            // Both colour sets are computed on every call, and blackAndWhite only chooses which
            // one is applied. Grayscale gets a black border, while colour mode gets a transparent
            // one.
            s.Color = (blackAndWhite ? firstColorBW : firstColor);
            s.BackSecondaryColor = (blackAndWhite ? secondColorBW : secondColor);

            s.BackGradientStyle = GradientStyle.LeftRight;
            s.BorderColor = (blackAndWhite ? borderColorColorBW : borderColorColor);
        }

        private Color createSecondColor(Color colorFirst)
        {
            // Each channel is clamped at 0 because Color.FromArgb throws on negative values.
            // Orange (236,184,83) becomes (179,127,26).
            return Color.FromArgb(Math.Max(colorFirst.R - _DIMOUT, 0), Math.Max(colorFirst.G - _DIMOUT, 0), Math.Max(colorFirst.B - _DIMOUT, 0));
        }

        private Color createSecondColorBW(Color colorFirstBW)
        {            
            // Same clamping for grayscale: yellow's (45,45,45) would go to -12 per channel and
            // becomes (0,0,0).
            return Color.FromArgb(Math.Max(colorFirstBW.R - _DIMOUTBW, 0), Math.Max(colorFirstBW.G - _DIMOUTBW, 0), Math.Max(colorFirstBW.B - _DIMOUTBW, 0));
        }
        
    }
}
