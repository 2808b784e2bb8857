/*
 * List box with the shared font and colours, made a tab stop. Its style is a new Style based on
 * "ListBoxStyle" when that resource is found from the control.
 */
using System.Windows.Controls;

namespace Mibelix.Banco.Controls
{
    public class MibelixListBox : ListBox
    {
        public MibelixListBox()
        {
            try
            {
                FontSize = AldaTraSettings.FONT_SIZE;
                FontFamily = AldaTraSettings.FONT_FAMILY;
                IsTabStop = true;

                var lstStyle = new System.Windows.Style();
                lstStyle.TargetType = typeof(ListBox);
                lstStyle.BasedOn = this.TryFindResource("ListBoxStyle") as System.Windows.Style;
                Style = lstStyle;

                // Local values outrank style setters, so these colours win over any Foreground or
                // Background in ListBoxStyle.
                Foreground = AldaTraSettings.Foreground;
                Background = AldaTraSettings.Background;
            }
            catch
            {
            }
        }


    }

  
}
