/*
 * Derives a combo box whose look comes from a named style in a merged resource dictionary, with a
 * code-built style for the items. The constructor loads that dictionary before it looks up the
 * style, and then overrides the selection brushes. Two helpers set the selection by matching
 * either an account ID or the text of an item.
 */
using Mibelix.Banco.Procs;
using System.Windows;
using System.Windows.Controls;

namespace Mibelix.Banco.Controls
{
    public class MibelixComboBox : ComboBox
    {
        #region Instance Management
        /// <summary>
        /// Construct the object.
        /// </summary>
        public MibelixComboBox()
        {
            try {
                FontSize       = AldaTraSettings.FONT_SIZE;
                FontFamily     = AldaTraSettings.FONT_FAMILY;
                Height         = 22;
                VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
                IsTabStop      = true;

                // The dictionary must be merged into this control's own resources before
                // FindResource runs, or the template key cannot be found.
                ResourceDictionary Dict = new ResourceDictionary();
                Dict.Source = new System.Uri("/MIBELIXBanCo10;component/Resources/MibelixBanCoStyles.xaml", System.UriKind.Relative);
                this.Resources.MergedDictionaries.Add(Dict);
                // FindResource throws when the key is missing, so control jumps to the catch and
                // the item style and brushes below stay unset. The null fallback runs only when
                // the resource exists but is not a Style.
                Style = this.FindResource("MibelixComboBoxTemplate") as Style;
                if (Style == null) Style = ComboBoxStyle();
                ItemContainerStyle = ComboBoxItemStyle();
                // Overriding the system highlight keys locally makes the selected row use
                // ZeileMarkiert both while the list has focus and after it loses focus.
                Resources[SystemColors.HighlightBrushKey] = AldaTraSettings.grdCustom.ZeileMarkiert;
                Resources[SystemColors.InactiveSelectionHighlightBrushKey] = AldaTraSettings.grdCustom.ZeileMarkiert;
            }
            catch {}
        }
        #endregion //Instance Management

        #region Methods
        public Style ComboBoxStyle()
        {
            Style St = new Style();
            St.TargetType = typeof(ComboBox);
            return St;
        }

        /// <summary>
        /// Item style: the base setters give Foreground, Background and a border matching the
        /// background. Hover or selection replaces the background with Ungerade, because an active
        /// trigger wins over a style setter.
        /// </summary>
        public Style ComboBoxItemStyle()
        {
            Style St = new Style();
            St.TargetType = typeof(ComboBoxItem);
            Trigger T = new Trigger();
            T.Property = OverridesDefaultStyleProperty;
            T.Value = true;
            St.Triggers.Add(T);
            T = new Trigger();
            T.Property = IsMouseOverProperty;
            T.Value = true;
            T.Setters.Add(new Setter(BackgroundProperty, AldaTraSettings.Ungerade));
            St.Triggers.Add(T);
            T = new Trigger();
            T.Property = ListBoxItem.IsSelectedProperty;
            T.Value = true;
            T.Setters.Add(new Setter(BackgroundProperty, AldaTraSettings.Ungerade));
            St.Triggers.Add(T);

            St.Setters.Add(new Setter(ForegroundProperty, AldaTraSettings.Foreground));
            St.Setters.Add(new Setter(BackgroundProperty, AldaTraSettings.Background));
            St.Setters.Add(new Setter(BorderBrushProperty, AldaTraSettings.Background));
            return St;
        }

        /// <summary>
        /// Searches the items in order and selects the first whose KontoID equals ID. With no match
        /// the selection is left unchanged. If any item checked is not KontoDaten, the cast throws,
        /// the catch swallows it, and the selection also stays as it was.
        /// </summary>
        public void SelectKontoWithID(int ID)
        {
            try {
                foreach (KontoDaten Item in Items) {
                    if (Item.KontoID == ID) {
                        SelectedItem = Item;
                        return;
                    }
                }
            }
            catch {}
        }

        /// <summary>
        /// Compares each ComboBoxItem's Content text with sText, which is case-sensitive. An item
        /// that is not a ComboBoxItem, or has null Content, throws and ends the search silently.
        /// </summary>
        public void SelectItemWithText(string sText)
        {
            try {
                foreach (ComboBoxItem Item in Items) {
                    if (Item.Content.ToString() == sText) {
                        SelectedItem = Item;
                        return;
                    }
                }
            }
            catch {}
        }
        #endregion //Methods
    }
}
