/*
 * Defines two TextBox variants configured from AldaTraSettings. MibelixTextBox sets colours, a
 * caret brush and a style built on the TextBoxStyle resource. MibelixGridTextBox uses the grid
 * font size and sets no colours or style. Both swallow constructor errors.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Mibelix.Banco.Controls
{
    public class MibelixTextBox : System.Windows.Controls.TextBox
    {
        public MibelixTextBox()
        {
            try
            {
                FontSize = AldaTraSettings.FONT_SIZE;
                FontFamily = AldaTraSettings.FONT_FAMILY;
                VerticalAlignment = VerticalAlignment.Center;
                VerticalContentAlignment = VerticalAlignment.Center;
                IsTabStop = true;

                // The new Style keeps TextBoxStyle's setters, and the colours set afterwards are
                // local values, which WPF ranks above them.
                Style myStyle = new System.Windows.Style();
                myStyle.TargetType = typeof(System.Windows.Controls.TextBox);
                myStyle.BasedOn = this.TryFindResource("TextBoxStyle") as System.Windows.Style;
                Style = myStyle;

                Foreground = AldaTraSettings.Foreground;
                Background = AldaTraSettings.Background;

                CaretBrush = AldaTraSettings.Foreground;
            }
            catch
            {
            }
        }
    }
    public class MibelixGridTextBox : System.Windows.Controls.TextBox
    {
        public MibelixGridTextBox()
        {
            try
            {
                FontSize = AldaTraSettings.FONT_SIZE_GRID;
                FontFamily = AldaTraSettings.FONT_FAMILY;
                VerticalAlignment = VerticalAlignment.Center;
                VerticalContentAlignment = VerticalAlignment.Center;
                IsTabStop = true;
            }
            catch
            { }

        }
    }
}
