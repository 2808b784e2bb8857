/*
 * Defines a WPF button that applies the shared font and sizes when it is built. It merges the
 * style dictionary into its own Resources so that the "MyButton" key can be resolved from the
 * button itself.
 */
using System.Windows.Controls;

namespace Mibelix.Banco.Controls
{
    /// <summary>
    /// Button with the shared font and size plus the style "MyButton" from the AldaTra resource
    /// dictionary.
    /// </summary>
    public class MibelixButton : Button
    {
        /// <summary>
        /// Zusätzlicher Schlüssel
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// Button
        /// </summary>
        public MibelixButton()
        {
            // Any exception, such as a dictionary URI that cannot be resolved, is swallowed. The
            // button then keeps whatever was set before the failure.
            try
            {

                FontSize = AldaTraSettings.FONT_SIZE;
                FontFamily = AldaTraSettings.FONT_FAMILY;
                Height = AldaTraSettings.BUTTON_HEIGHT;
                Width = AldaTraSettings.BUTTON_WIDTH;
                IsTabStop = true;

                System.Windows.ResourceDictionary ButtonStyle = new System.Windows.ResourceDictionary();
                ButtonStyle.Source = new System.Uri("/MIBELIXBanCo10;component/Resources/MibelixBanCoStyles.xaml", System.UriKind.Relative);
                // Each button loads and merges its own copy of the dictionary.
                Resources.MergedDictionaries.Add(ButtonStyle);

                // This is a dynamic reference: the style follows later changes to the resource,
                // and a missing key leaves the style unset without an error.
                SetResourceReference(StyleProperty, "MyButton");

            }
            catch
            {
            }
        }

        /// <summary>
        /// Merges the dictionary again on every call and sets this button's Style through
        /// FindResource, which throws if the key is missing. It returns a separate new Style
        /// targeting Button, not the one it applied.
        /// </summary>
        public System.Windows.Style ButtonStyle()
        {
            System.Windows.ResourceDictionary ButtonStyle = new System.Windows.ResourceDictionary();
            ButtonStyle.Source = new System.Uri("/MIBELIXBanCo10;component/Resources/MibelixBanCoStyles.xaml", System.UriKind.Relative);
            Resources.MergedDictionaries.Add(ButtonStyle);

            System.Windows.Style bs = new System.Windows.Style();
            bs.TargetType = typeof(Button);
            Style = this.FindResource("MyButton") as System.Windows.Style;
            return bs;
        }


    }
}
