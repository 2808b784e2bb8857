/*
 * Picks a background brush from two bound values, a found flag and a status number: status 0
 * returns the shared Global.scbRechte brush, otherwise found rows get light green and others light
 * red.
 */
using Mibelix.Banco.Procs;
using System;
using System.Windows.Data;

namespace Mibelix.Banco.Grids
{
    public class CheckMultiStateToColorConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                bool Gefunden = values[0].ToString().ToUpper() == "TRUE"; // Überweisung gefunden
                int x = MibelixProcs.StringToInt(values[1].ToString()); // Status

                // Status 0 is checked before the found flag and so outranks it.
                if (x == 0) return Global.scbRechte;  // Read only

                if (Gefunden)
                    return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 176, 255, 176));
                else
                    return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 176, 176));
            }
            catch
            {
                // A short values array or a null entry throws and ends here, so the binding
                // receives null instead of a brush.
                return null;
            }
        }

        public object[] ConvertBack(object value, System.Type[] targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            return new object[] { value.ToString() };
        }

    }

}
