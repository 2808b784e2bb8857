/*
 * Builds a titled date field: a horizontal row holding an optional check box and a label sits in
 * an auto-height grid row above a date picker that fills the remaining height. While MitCheckBox
 * is on, the check box gates the picker, so a date can be picked only when it is ticked; the
 * Checked and Unchecked handlers and the MitCheckBox setter keep this in step. Titel, IsChecked
 * and SelectedDate pass straight through to the inner controls.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Controls;

namespace Mibelix.Banco.WpfControls
{
    /// <summary>
    /// Datumsfeld des Zahlformulars: Titel über dem Datum wie bei MibelixText. Mit MitCheckBox steht
    /// vor dem Titel ein Häkchen (IsChecked), z.B. für "Letztmalig"; nur angehakt ist das Datum wählbar.
    /// </summary>
    public class MibelixZahlDtp : UserControl
    {
        #region Felder
        private readonly Label lblTitel = new Label { Padding = new Thickness(2, 0, 2, 0) };
        /// <summary>
        /// Starts collapsed, and MitCheckBox reads this Visibility, so the field counts as having
        /// no check box until MitCheckBox is set.
        /// </summary>
        private readonly CheckBox chkTitel = new CheckBox { VerticalAlignment = VerticalAlignment.Center, Visibility = Visibility.Collapsed };
        private readonly MibelixDatePicker dtpDatum = new MibelixDatePicker();
        #endregion

        #region Konstruktor
        public MibelixZahlDtp()
        {
            StackPanel spTitel = new StackPanel { Orientation = Orientation.Horizontal };
            spTitel.Children.Add(chkTitel);
            spTitel.Children.Add(lblTitel);
            Grid grd = new Grid();
            grd.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grd.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            Grid.SetRow(spTitel, 0);
            Grid.SetRow(dtpDatum, 1);
            grd.Children.Add(spTitel);
            grd.Children.Add(dtpDatum);
            Content = grd;
            chkTitel.Checked += (s, e) => dtpDatum.IsEnabled = true;
            // Unchecking disables the picker only while the box is shown; with MitCheckBox false,
            // IsChecked = false leaves the date selectable.
            chkTitel.Unchecked += (s, e) => dtpDatum.IsEnabled = !MitCheckBox;
        }
        #endregion

        #region Eigenschaften
        public string Titel
        {
            // Content that is not a string, or null, reads as "".
            get { return lblTitel.Content as string ?? ""; }
            set { lblTitel.Content = value; }
        }

        /// <summary>
        /// Zeigt das Häkchen vor dem Titel; ohne Häkchen ist das Datum dann gesperrt.
        /// </summary>
        public bool MitCheckBox
        {
            get { return chkTitel.Visibility == Visibility.Visible; }
            set
            {
                chkTitel.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                // Needed because Checked and Unchecked do not fire here. Example: MitCheckBox =
                // true with IsChecked false gives IsEnabled = false || false = false, so the date
                // locks at once.
                dtpDatum.IsEnabled = !value || IsChecked;
            }
        }

        public bool IsChecked
        {
            // An indeterminate (null) state counts as unchecked.
            get { return chkTitel.IsChecked == true; }
            set { chkTitel.IsChecked = value; }
        }

        public DateTime? SelectedDate
        {
            get { return dtpDatum.SelectedDate; }
            set { dtpDatum.SelectedDate = value; }
        }
        #endregion

        #region Methoden
        public void SetFocus()
        {
            dtpDatum.Focus();
        }
        #endregion
    }
}
