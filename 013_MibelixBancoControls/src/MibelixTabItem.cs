/*
 * Creates a tab item with font size and family from AldaTraSettings and tab stop enabled. Any
 * error while applying them is ignored.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Mibelix.Banco.Controls
{
    public class MibelixTabItem : System.Windows.Controls.TabItem
    {
        
        public MibelixTabItem()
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
