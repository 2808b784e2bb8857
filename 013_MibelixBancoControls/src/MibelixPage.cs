/*
 * Creates a WPF page that takes its font size and family from AldaTraSettings and ignores any
 * error while reading them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Mibelix.Banco.Controls
{
    public class MibelixPage : System.Windows.Controls.Page
    {
        
        public MibelixPage()
        {
            try
            {
                FontSize = AldaTraSettings.FONT_SIZE;
                FontFamily = AldaTraSettings.FONT_FAMILY;
            }
            catch { }
        }

    }
}
