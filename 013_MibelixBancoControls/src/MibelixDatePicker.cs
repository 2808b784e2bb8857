using System.Windows;
using System.Windows.Controls;

namespace Mibelix.Banco.Controls
{
    /// <summary>
    /// Date picker with the shared font, 24 pixels high and vertically centred.
    /// </summary>
    public class MibelixDatePicker : DatePicker
    {
        public MibelixDatePicker()
        {
            try
            {

                FontSize = AldaTraettings.FONT_SIZE;
                FontFamily = AldaTraettings.FONT_FAMILY;
                Height = AldaTraettings.BUTTON_HEIGHT24;
                VerticalAlignment = VerticalAlignment.Center;
                VerticalContentAlignment = VerticalAlignment.Center;
                IsTabStop = true;
            }
            catch
            {

            }
        }

    }
}
