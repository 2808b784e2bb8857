using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Mibelix.Banco.Controls
{
    public class MibelixTabControl : System.Windows.Controls.TabControl
    {
        
        /// <summary>
        /// Applies the house font. Errors are swallowed, so missing settings leave the WPF
        /// defaults.
        /// </summary>
        public MibelixTabControl()
        {
            try
            {
                this.FontSize = AldaTraettings.FONT_SIZE;
                this.FontFamily = AldaTraettings.FONT_FAMILY;
                this.IsTabStop = true;
            }
            catch
            { 
            }
        }

    }
}
