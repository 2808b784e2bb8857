/*
 * Creates a radio button with font, foreground, border and centered content from AldaTraSettings
 * and a white background. Its style is based on the RadioButtonStyle resource when one is found,
 * and errors are swallowed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Mibelix.Banco.WpfControls;

namespace Mibelix.Banco.Controls
{
    public class MibelixRadioButton : System.Windows.Controls.RadioButton
    {

        public MibelixRadioButton()
        {
            try
            {
                this.FontSize = AldaTraSettings.FONT_SIZE;
                this.FontFamily = AldaTraSettings.FONT_FAMILY;
                this.IsTabStop = true;
                VerticalContentAlignment = VerticalAlignment.Center;
                HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left;
                Foreground = AldaTraSettings.Foreground;
                Background = Brushes.White;
                BorderBrush = AldaTraSettings.Foreground;

                // The property values set above are local values, which WPF ranks above setters in
                // RadioButtonStyle.
                Style myStyle = new System.Windows.Style();
                myStyle.TargetType = typeof(System.Windows.Controls.RadioButton);
                myStyle.BasedOn = this.TryFindResource("RadioButtonStyle") as System.Windows.Style;
                Style = myStyle;
            }
            catch { }
        }
    }
}
