/*
 * Defines four TextBlock variants that differ only in the settings their constructors apply, each
 * with a transparent background. MibelixTextBlock uses the normal font size and shared foreground,
 * and the grid and category variants use the grid font size. BraneRelTextBlock also takes a style
 * from the TextBlockStyle resource. Each constructor swallows exceptions, so a failure leaves the
 * later settings unapplied.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Mibelix.Banco.Controls
{
    public class MibelixTextBlock : System.Windows.Controls.TextBlock
    {
        
        public MibelixTextBlock()
        {
            try
            {
                FontSize = AldaTraSettings.FONT_SIZE;
                FontFamily = AldaTraSettings.FONT_FAMILY;
                Foreground = AldaTraSettings.Foreground;
                Background = Brushes.Transparent;
            }
            catch
            { }
        }



    }
    /// <summary>
    /// Sets exactly what MibelixKategorieTextBlock sets; only the type differs.
    /// </summary>
    public class MibelixGridTextBlock : System.Windows.Controls.TextBlock
    {

        public MibelixGridTextBlock()
        {
            try
            {
                FontSize = AldaTraSettings.FONT_SIZE_GRID;
                FontFamily = AldaTraSettings.FONT_FAMILY;
                Background = Brushes.Transparent;
            }
            catch
            { }

        }
    }
    public class MibelixKategorieTextBlock : System.Windows.Controls.TextBlock
    {

        public MibelixKategorieTextBlock()
        {
            try
            {
                FontSize = AldaTraSettings.FONT_SIZE_GRID;
                FontFamily = AldaTraSettings.FONT_FAMILY;
                Background = Brushes.Transparent;
            }
            catch
            { }
        }
    }
    public class BraneRelTextBlock : System.Windows.Controls.TextBlock
    {

        public BraneRelTextBlock()
        {
            try
            {
                FontSize = AldaTraSettings.FONT_SIZE;
                FontFamily = AldaTraSettings.FONT_FAMILY;
                // The new style inherits TextBlockStyle only when TryFindResource finds it during
                // construction; otherwise BasedOn is null.
                Style myStyle = new System.Windows.Style();
                myStyle.TargetType = typeof(System.Windows.Controls.TextBlock);
                myStyle.BasedOn = this.TryFindResource("TextBlockStyle") as System.Windows.Style;
                Style = myStyle;
                Background = Brushes.Transparent;
            }
            catch
            { }
        }
    }
}
