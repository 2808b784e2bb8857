/*
 * Date picker that takes the shared font and the 24-pixel height when built, and centres itself
 * and its content vertically. Any exception during setup is swallowed.
 */
using System.Windows;
using System.Windows.Controls;

namespace Mibelix.Banco.Controls
{
    public class MibelixDatePicker : DatePicker
    {
        public MibelixDatePicker()
        {
            try
            {

                FontSize = AldaTraSettings.FONT_SIZE;
                FontFamily = AldaTraSettings.FONT_FAMILY;
                Height = AldaTraSettings.BUTTON_HEIGHT24;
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
