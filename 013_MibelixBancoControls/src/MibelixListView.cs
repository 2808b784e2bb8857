/*
 * List view with the shared font, made a tab stop. Unlike MibelixListBox it sets no style or
 * colours.
 */
using System.Windows.Controls;

namespace Mibelix.Banco.Controls
{
    public class MibelixListView : ListView
    {
        public MibelixListView()
        {
            try
            {
                FontSize = AldaTraSettings.FONT_SIZE;
                FontFamily = AldaTraSettings.FONT_FAMILY;
                IsTabStop = true;
            }
            catch
            {
            }
        }

      
    }
}
