/*
 * Turns a bound value into a WPF brush by reading the last six characters of its string form as
 * three hex pairs. The value is laid out as blue, green, red, with red last. Any value that cannot
 * be read this way gives a fully transparent brush instead of an error. ConvertBack is not
 * supported.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;
using System.Globalization;

namespace Mibelix.Banco.Auswertung
{
    public class CellColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo info)
        {
            try
            {
                Color resultColor = new Color();
                string result = value.ToString();
                int k = result.Length;

                // Folge der Farben:       ff     0000      00    0000       00     00      00   0000        ff     ff      ff
                // in der Reihenfolge A,Res, Blue, Reserved, Green, Reserved, Red, Reserved, Blue, Reserved, Green, Reserved, Red
                int r = int.Parse(result.Substring(k - 2), System.Globalization.NumberStyles.HexNumber);
                // Example: for "FF00A0B0", k is 8, so red is "B0", green is "A0" and blue is "00".
                // Characters before the last six, such as the alpha pair, are ignored.
                int g = int.Parse(result.Substring(k - 4, 2), System.Globalization.NumberStyles.HexNumber);
                int b = int.Parse(result.Substring(k - 6, 2), System.Globalization.NumberStyles.HexNumber);

                resultColor = Color.FromRgb((byte)r, (byte)g, (byte)b);

                return new SolidColorBrush(resultColor);
            }
            catch
            {
                // Reached when value is null (ToString throws), when the string is shorter than
                // six characters (Substring throws), or when a pair is not hex. Alpha 0 makes the
                // cell background invisible.
                return new SolidColorBrush(Color.FromArgb(0, 255, 255, 255));
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo info)
        {
            throw new NotSupportedException();
        }
    }
}
