using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Mibelix.Banco.Controls
{
    public class MibelixTabItem : System.Windows.Controls.TabItem
    {
        
        /// <summary>
        /// Applies the house font. Errors are swallowed, so missing settings leave the WPF
        /// defaults.
        /// </summary>
        public MibelixTabItem()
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
