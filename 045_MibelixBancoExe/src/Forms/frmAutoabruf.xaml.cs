/*
 * Dialog for the automatic fetch settings: Window_Loaded reads two stored selection indices,
 * clamps them to the combo ranges and sets the "show" checkbox from its flag. Ok writes both combo
 * indices back as strings and sets Result. The button bar and the Return key both store the
 * checkbox flag and then close the window. Only "ok" and Return also save the combo selections.
 */
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using System;
using System.Windows;
using System.Windows.Input;

namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>
    /// Interaction logic for frmAutoabruf.xaml
    /// </summary>
    public partial class frmAutoAbruf : Window
    {
        /// <summary>
        /// Stays false unless Ok ran; Window_Loaded resets it, so the caller sees true only after a
        /// confirmed save.
        /// </summary>
        public bool Result = false;

        #region "Methoden"

        public frmAutoAbruf()
        {
            InitializeComponent();
            tbUnten.Add("Ok", "ok");
            tbUnten.Add("Abbrechen", "cancel");
        }

        /// <summary>
        /// Any key other than "ok", including "cancel", skips saving the combo indices, but the
        /// checkbox flag below is still stored before closing.
        /// </summary>
        private void tbUnten_Click(string key)
        {
            switch (key)
            {
                case "ok":
                    Ok();
                    break;
            }
            BralaLia.SetFlag(BralaLia.mibelixFlags.AutoAbrufAnzeigen, chkAutoAbrufShow.IsChecked.Value);
            Close();
        }

        private void Ok()
        {
            BralaLia.SetSetting(BralaLia.mibelixSettings.AUTOABRUF_ABRUFART, cboAbruf.SelectedIndex.ToString());
            BralaLia.SetSetting(BralaLia.mibelixSettings.AUTOABRUF_WANN, cboZeit.SelectedIndex.ToString());
            Result = true;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Background = BralaLia.Serializer.Colors.Farben.GetColor(Serialize.BanCoColors.eColors.Dialog);
                Result = false;
                int indexAbruf = MibelixProcs.StringToInt(BralaLia.GetSetting(BralaLia.mibelixSettings.AUTOABRUF_ABRUFART));
                // Out-of-range stored values fall back to the first entry, e.g. a stored "5"
                // selects index 0, because the fetch combo has indices 0 to 3.
                if (indexAbruf < 0 | indexAbruf > 3) indexAbruf = 0;
                cboAbruf.SelectedIndex = indexAbruf;

                int indexZeit = MibelixProcs.StringToInt(BralaLia.GetSetting(BralaLia.mibelixSettings.AUTOABRUF_WANN));
                if (indexZeit < 0 | indexZeit > 1) indexZeit = 0;
                cboZeit.SelectedIndex = indexZeit;
                // The checkbox is only ever set to true here; when the flag is off it keeps its
                // initial state from the markup.
                if (BralaLia.GetFlag(BralaLia.mibelixFlags.AutoAbrufAnzeigen)) chkAutoAbrufShow.IsChecked = true;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "frmAutoAbruf_Load");
            }
        }

        private void cboAbruf_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Index 0 hides the time combo; Hidden, unlike Collapsed, still reserves its layout
            // space.
            if (cboAbruf.SelectedIndex == 0)
                cboZeit.Visibility = Visibility.Hidden;
            else
                cboZeit.Visibility = Visibility.Visible;
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Return repeats the "ok" path of tbUnten_Click: save the selections, store the
            // checkbox flag, close.
            if (e.Key == Key.Return)
            {
                Ok();
                BralaLia.SetFlag(BralaLia.mibelixFlags.AutoAbrufAnzeigen, chkAutoAbrufShow.IsChecked.Value);
                Close();
            }
        }

        #endregion "Methoden"
    }
}
