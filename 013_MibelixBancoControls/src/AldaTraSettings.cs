/*
 * Static sizes, font and brushes that the Mibelix controls read in their constructors. The brushes
 * are first taken from the colour tables of BralaLia.Serializer when the class is initialised.
 * SetColors later rebuilds a clsCustomGrid from the current serializer colours and user options,
 * then writes four of its brushes back into Foreground, Background, Ungerade and Selected. Call
 * SetColors before creating controls if they should pick up a changed colour scheme.
 */
namespace Mibelix.Banco.Controls
{
    using Mibelix.Banco.Option;
    using Mibelix.Banco.Grids;
    using Mibelix.Banco.Serialize;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    /// <summary>
    /// Shared sizes, font and colours for the Mibelix controls. Each control copies the values when
    /// it is constructed, so later changes only affect controls created afterwards.
    /// </summary>
    public static class AldaTraSettings
    {
        #region const

        /// <summary>
        /// MibelixButton uses this height. The 24 variant below is used by MibelixDatePicker.
        /// </summary>
        public const int BUTTON_HEIGHT = 22;      //Normal
        public const int BUTTON_HEIGHT24 = 24;      //Normal

        public const int BUTTON_WIDTH = 150;

        /// <summary>
        /// MibelixInfoButton uses this as both height and width, so the icon is 18 by 18.
        /// </summary>
        public const int BUTTON_HEIGHT_INFO = 18;      //Normal

        #endregion

        #region public property

        /// <summary>
        /// Static initialisers run in textual order, so Serialiser must stay above the brush fields
        /// that read its Colors. Placed after them, it would still be null when they are
        /// initialised.
        /// </summary>
        public static MibelixSerializer Serialiser = BralaLia.Serializer;
        /// <summary>
        /// SetColors replaces this with a new instance, so anyone holding an earlier reference
        /// keeps the old object.
        /// </summary>
        public static clsCustomGrid grdCustom = new clsCustomGrid();
        /// <summary>
        /// These defaults are read once when the class is initialised. Only SetColors or the
        /// property setters change them.
        /// </summary>
        public static System.Windows.Media.Brush _Background = Serialiser.Colors.Farben.GetColor(BanCoColors.eColors.Hintergrund);
        public static System.Windows.Media.Brush _Foreground = Serialiser.Colors.Farben.GetColor(BanCoColors.eColors.Schriftfarbe);
        public static System.Windows.Media.Brush _Ungerade = Serialiser.Colors.Tabellen.GetColor(GridColors.eGridColors.ClUngerade);
        public static Brush _Selected = Serialiser.Colors.Tabellen.GetColor(GridColors.eGridColors.ClMarkiert);

        public static System.Windows.Media.FontFamily FONT_FAMILY = new System.Windows.Media.FontFamily("arial");
        public static int FONT_SIZE = 12;         //Normal
        public static int FONT_SIZE_GRID = 12;         //Normal


        #endregion

        #region public methodes

        /// <summary>
        /// Stores the value without checking it, so zero or negative sizes are kept as given.
        /// </summary>
        public static void SetFontSize(int FontSize)
        {
            FONT_SIZE = FontSize;
        }

        /// <summary>
        /// MibelixGridLabel reads this value. SetColors does not touch it; it puts the user's
        /// GridFontSize into grdCustom.FontSize instead.
        /// </summary>
        public static void SetGridFontSize(int FontSize)
        {
            FONT_SIZE_GRID = FontSize;
        }

        /// <summary>
        /// The public fields and these properties share the same storage. The cast in the getter
        /// changes nothing, since the field is already a Brush.
        /// </summary>
        public static System.Windows.Media.Brush Foreground
        {
            set
            {
                _Foreground = value;
            }
            get
            {
                return (System.Windows.Media.Brush)_Foreground;
            }
        }

        public static System.Windows.Media.Brush Background
        {
            set
            {
                _Background = value;
            }
            get
            {
                return (System.Windows.Media.Brush)(_Background);
            }
        }

        public static System.Windows.Media.Brush Ungerade
        {
            set
            {
                _Ungerade = value;
            }
            get
            {
                return _Ungerade;
            }
        }

        public static System.Windows.Media.Brush Selected
        {
            set
            {
                _Selected = value;
            }
            get
            {
                return _Selected;
            }
        }

        /// <summary>
        /// Reads BralaLia.Serializer again, so a serializer instance that has been swapped since
        /// start-up is used. The colours come from its Tabellen and Farben tables and the flags
        /// from CurUser.Option.
        /// </summary>
        public static clsCustomGrid SetColors()
        {
            grdCustom = new clsCustomGrid();
            Serialiser = BralaLia.Serializer;
            grdCustom.Tabellenkopf = Serialiser.Colors.Tabellen.GetColor(GridColors.eGridColors.ClKlTabellenkopf);
            grdCustom.Tabellenkopflinie = Serialiser.Colors.Tabellen.GetColor(GridColors.eGridColors.ClKlTabellenkopflinie);
            grdCustom.TabellenkopfMarkiert = Serialiser.Colors.Tabellen.GetColor(GridColors.eGridColors.ClTabkopfMarkiert);
            grdCustom.TextFarbe = Serialiser.Colors.Tabellen.GetColor(GridColors.eGridColors.ClTabText);
            grdCustom.TextFarbeMarkiert = Serialiser.Colors.Tabellen.GetColor(GridColors.eGridColors.ClTabTextMarkiert);
            grdCustom.ZeileGerade = Serialiser.Colors.Tabellen.GetColor(GridColors.eGridColors.ClGerade);
            // Details and ZeileMarkiert both take the ClMarkiert colour.
            grdCustom.Details = Serialiser.Colors.Tabellen.GetColor(GridColors.eGridColors.ClMarkiert);
            grdCustom.ZeileUngerade = Serialiser.Colors.Tabellen.GetColor(GridColors.eGridColors.ClUngerade);
            grdCustom.ZeileMarkiert = Serialiser.Colors.Tabellen.GetColor(GridColors.eGridColors.ClMarkiert);
            grdCustom.Hintergrund = Serialiser.Colors.Farben.GetColor(BanCoColors.eColors.Hintergrund);
            grdCustom.ShowToolTip = Serialiser.CurUser.Option.Flag.UmsTooltip;
            grdCustom.TabellenHorizontalLinie = Serialiser.Colors.Tabellen.GetColor(GridColors.eGridColors.ClLinieText);
            grdCustom.TabellenVertikalLinie = Serialiser.Colors.Tabellen.GetColor(GridColors.eGridColors.ClLinieDetail);
            grdCustom.ZeileUngelesen = Serialiser.Colors.Tabellen.GetColor(GridColors.eGridColors.ClUngelesen);
            grdCustom.NegativerBetrag = Serialiser.Colors.Tabellen.GetColor(GridColors.eGridColors.ClNegativerBetrag);
            grdCustom.NegativerBetragMarkiert = Serialiser.Colors.Tabellen.GetColor(GridColors.eGridColors.ClNegativerBetragMarkiert);
            // The stored number is cast straight to the enum: 0 None, 1 Horizontal, 2 Vertical, 3
            // All. The cast does not check the range.
            grdCustom.GridLines = (DataGridGridLinesVisibility)(Serialiser.CurUser.Option.Setting.GridLines);
            var padding = Serialiser.CurUser.Option.Setting.GridPadding;
            // Padding applies only left and right. For example, a GridPadding of 4 gives
            // Thickness(4, 0, 4, 0).
            grdCustom.GridPadding = new Thickness(padding, 0, padding, 0);
            grdCustom.FontSize = Serialiser.CurUser.Option.Setting.GridFontSize;

            // Ungerade takes the colour of the odd rows.
            Ungerade = grdCustom.ZeileUngerade;
            Foreground = grdCustom.TextFarbe;
            Background = grdCustom.Hintergrund;
            Selected = grdCustom.ZeileMarkiert;

            // Returns the same object that grdCustom now holds.
            return grdCustom;
        }
        #endregion
    }
}
