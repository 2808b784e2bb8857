/*
 * Two one-way WPF value converters for grid cells: one turns a category number into its name, and
 * the other picks a text brush for an amount by its sign.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Mibelix.Banco.Grids;


namespace Mibelix.Banco.Parser {
    public class KategorieConverter : IValueConverter {

        public object Convert( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture ) {
            short kat = 0;
            // A value that does not parse as Int16, such as text or 40000, passes through
            // unchanged. A value of 0 shows as empty, while 12 shows clsGlobal.mKat.NameByID(12),
            // or empty while mKat is null.
            if ( Int16.TryParse( value.ToString(), out kat ) ) {
                switch ( kat ) {
                    case 0:
                        return "";
                    default:
                        return clsGlobal.mKat != null ? clsGlobal.mKat.NameByID( Int32.Parse( kat.ToString() ) ) : "";
                }
            }
            else {
                return value;
            }
        }

        public object ConvertBack( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture ) {
            return value;
        }
    }


    public class BetragColorConverter : IValueConverter {
        public object Convert( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture ) {
            if ( value == null ) return Brushes.Black;
            // Check auf Textblock
            try {
                // A TextBlock is replaced by its Text; any other type makes the cast throw, the
                // exception is swallowed, and the value stays as it was.
                TextBlock t = (TextBlock)value;
                value = t.Text;
            } catch { }
            // A minus sign anywhere marks the amount as negative: "-12,50" gets NegativerBetrag
            // and "12,50" gets TextFarbe, both read from the shared clsGlobal.grdCustom.
            if ( value.ToString().IndexOf( "-" ) < 0 ) {
                return clsGlobal.grdCustom.TextFarbe;
            }
            else {
                return clsGlobal.grdCustom.NegativerBetrag;
            }
        }

        public object ConvertBack( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture ) {
            return value;
        }
    }

}
