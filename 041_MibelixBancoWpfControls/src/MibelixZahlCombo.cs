/*
 * Wraps a MibelixComboBox under a blank label in a two-row grid, passes its items and selection
 * through, and raises its selection changes again with the wrapper as sender.
 */
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Controls;

namespace Mibelix.Banco.WpfControls
{
    /// <summary>
    /// Auswahlfeld des Zahlformulars (online/manuell, Turnus): eine leere Titelzeile hält es auf
    /// einer Höhe mit den MibelixZahlDtp daneben.
    /// </summary>
    public class MibelixZahlCombo : UserControl
    {
        #region Felder
        /// <summary>
        /// The only inner control; Items, SelectedIndex and SelectedItem all read and write it
        /// directly.
        /// </summary>
        private readonly MibelixComboBox cboBox = new MibelixComboBox();
        #endregion

        /// <summary>
        /// Raised for every change of the inner combo box, with this control as sender.
        /// </summary>
        public event SelectionChangedEventHandler SelectionChanged;

        #region Konstruktor
        public MibelixZahlCombo()
        {
            // The single space gives the title row the height of one text line.
            Label lblTitel = new Label { Padding = new Thickness(2, 0, 2, 0), Content = " " };
            Grid grd = new Grid();
            grd.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // The star row gives the combo box the remaining height.
            grd.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            Grid.SetRow(lblTitel, 0);
            Grid.SetRow(cboBox, 1);
            grd.Children.Add(lblTitel);
            grd.Children.Add(cboBox);
            Content = grd;
            cboBox.SelectionChanged += (s, e) =>
            {
                // Marking the event handled stops the routed event from bubbling further, so
                // parents see it only through this control's own event.
                e.Handled = true;
                if (SelectionChanged != null) SelectionChanged(this, e);
            };
        }
        #endregion

        #region Eigenschaften
        public ItemCollection Items
        {
            get { return cboBox.Items; }
        }

        public int SelectedIndex
        {
            get { return cboBox.SelectedIndex; }
            set { cboBox.SelectedIndex = value; }
        }

        public object SelectedItem
        {
            get { return cboBox.SelectedItem; }
            set { cboBox.SelectedItem = value; }
        }
        #endregion
    }
}
