/*
 * Holds appearance settings for a grid as plain auto-properties with no logic or change
 * notification, so setting one here tells no listener about the change.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Mibelix.Banco.Grids
{
    public class clsCustomGrid
    {
        /// <summary>
        /// Brush properties start null until a caller assigns them.
        /// </summary>
        public System.Windows.Media.Brush TextFarbe { get; set; }
        public System.Windows.Media.Brush TextFarbeMarkiert { get; set; }
        public System.Windows.Media.Brush Hintergrund { get; set; }
        public System.Windows.Media.Brush ZeileGerade { get; set; }
        public System.Windows.Media.Brush ZeileUngerade { get; set; }
        public System.Windows.Media.Brush ZeileMarkiert { get; set; }
        public System.Windows.Media.Brush Details { get; set; }
        public System.Windows.Media.Brush Tabellenkopf { get; set; }
        public System.Windows.Media.Brush Tabellenkopflinie { get; set; }
        public System.Windows.Media.Brush TabellenkopfMarkiert { get; set; }
        public System.Windows.Media.Brush TabellenHorizontalLinie { get; set; }
        public System.Windows.Media.Brush TabellenVertikalLinie { get; set; }
        public System.Windows.Media.Brush ZeileUngelesen { get; set; }
        public System.Windows.Media.Brush NegativerBetrag { get; set; }
        public System.Windows.Media.Brush NegativerBetragMarkiert { get; set; }
        /// <summary>
        /// Starts at the enum's zero value unless set.
        /// </summary>
        public System.Windows.Controls.DataGridGridLinesVisibility GridLines { get; set; }
        /// <summary>
        /// An int, so fractional font sizes cannot be stored; it starts at 0.
        /// </summary>
        public int FontSize { get; set; }
        public bool ShowToolTip { get; set; }
        /// <summary>
        /// ZeilenHoehe and VWZWidth start at 0 unless set.
        /// </summary>
        public double ZeilenHoehe { get; set; }
        public double VWZWidth { get; set; }
        /// <summary>
        /// Thickness is a struct, so unset padding is zero on all four sides.
        /// </summary>
        public Thickness GridPadding { get; set; }
    }
}
