/*
 * Creates a tab control with font size and family from AldaTraSettings and tab stop enabled. Any
 * error during this setup is silently ignored.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Mibelix.Banco.Controls
{
    public class MibelixTabControl : System.Windows.Controls.TabControl
    {
        
        public MibelixTabControl()
        {
            try
            {
                this.FontSize = AldaTraSettings.FONT_SIZE;
                this.FontFamily = AldaTraSettings.FONT_FAMILY;
                this.IsTabStop = true;
            }
            catch
            { 
            }
        }

    }
}
