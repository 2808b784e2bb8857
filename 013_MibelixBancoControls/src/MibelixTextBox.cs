using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Mibelix.Banco.Controls
{
    public class MibelixTextBox : System.Windows.Controls.TextBox
    {
        /// <summary>
        /// The style based on "TextBoxStyle" is set before the colours, so these local values
        /// override the style. The caret takes the foreground colour so it stays visible on the
        /// house background.
        /// </summary>
        public MibelixTextBox()
        {
            try
            {
                FontSize = AldaTraettings.FONT_SIZE;
                FontFamily = AldaTraettings.FONT_FAMILY;
                VerticalAlignment = VerticalAlignment.Center;
                VerticalContentAlignment = VerticalAlignment.Center;
                IsTabStop = true;

                Style myStyle = new System.Windows.Style();
                myStyle.TargetType = typeof(System.Windows.Controls.TextBox);
                myStyle.BasedOn = this.TryFindResource("TextBoxStyle") as System.Windows.Style;
                Style = myStyle;

                Foreground = AldaTraettings.Foreground;
                Background = AldaTraettings.Background;

                CaretBrush = AldaTraettings.Foreground;
            }
            catch
            {
            }
        }
    }
    public class MibelixGridTextBox : System.Windows.Controls.TextBox
    {
        /// <summary>
        /// Grid variant: the grid font size and no house colours or style, so cell templates decide
        /// the look.
        /// </summary>
        public MibelixGridTextBox()
        {
            try
            {
                FontSize = AldaTraettings.FONT_SIZE_GRID;
                FontFamily = AldaTraettings.FONT_FAMILY;
                VerticalAlignment = VerticalAlignment.Center;
                VerticalContentAlignment = VerticalAlignment.Center;
                IsTabStop = true;
            }
            catch
            { }

        }
    }
}
