/*
 * Chooses the text brush for an account row in a grid from five boolean-like binding values,
 * returning one of four colors configured in Global.grdCustom. The marked flag selects the marked
 * or normal pair of colors, and a negative amount selects the negative color within that pair.
 * Conversion runs only one way.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Mibelix.Banco.Grids
{
    /// <summary>
    /// Für Kontozeilen
    /// </summary>
    public class KontoForegroundConverter : IMultiValueConverter
    {
        /// <summary>
        /// Für Grid Schriftfarbe nach Bedingungen
        /// </summary>
        /// <param name="values">Bedingungen</param>
        /// <param name="targetType">nicht benutzt</param>
        /// <param name="parameter">nicht benutzt</param>
        /// <param name="culture">nicht benutzt</param>
        /// <returns>Farbe</returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Each value counts as true only when its string form, uppercased, equals TRUE, so a
            // bool true or the text true both match; a null entry or fewer than five values
            // throws, since nothing here catches it.
            bool Manuell = values[0].ToString().ToUpper() == "TRUE";    // Manuell angelegt
            bool Minus   = values[1].ToString().ToUpper() == "TRUE";    // Negativer Betrag
            bool Sparl   = values[2].ToString().ToUpper() == "TRUE";    // Sparleistung
            bool Uber    = values[3].ToString().ToUpper() == "TRUE";    // Überweisung
            bool Mark    = values[4].ToString().ToUpper() == "TRUE";    // Markiert

            if (Manuell | Sparl | Uber)
            {
                // Marked rows take the marked colors, and within them the negative flag decides;
                // for example, Mark true and Minus true gives NegativerBetragMarkiert.
                if (Mark)
                {
                    if (Minus)
                        return Global.grdCustom.NegativerBetragMarkiert;
                    else
                        return Global.grdCustom.TextFarbeMarkiert;
                }
                else
                {
                    if (Minus)
                        return Global.grdCustom.NegativerBetrag;
                    else
                        return Global.grdCustom.TextFarbe;
                }
            }
            else
            {
                if (Mark)
                {
                    if (Minus)
                        return Global.grdCustom.NegativerBetragMarkiert;
                    else
                        return Global.grdCustom.TextFarbeMarkiert;
                }
                else
                {
                    if (Minus)
                        return Global.grdCustom.NegativerBetrag;
                    else
                        return Global.grdCustom.TextFarbe;
                }
            }
        }

        /// <summary>
        /// nicht benutzt
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetType, Object parameter, CultureInfo culture)
        {
            // Writing back is unsupported, so a two-way binding through this converter throws
            // here.
            throw new NotSupportedException();
        }

    }
}
