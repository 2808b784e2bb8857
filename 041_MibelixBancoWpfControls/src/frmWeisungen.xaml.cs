/*
 * Lets the user pick instruction codes and extra text for a foreign transfer, using the shared
 * Global.AuslandWeisung array and Global.AuslandZusatz as both input and output. On load, each
 * stored two-character code checks its matching box, and the Checked handlers keep incompatible
 * codes apart. OK rebuilds slots 1 to 7 of the array, and Cancel leaves the shared state
 * untouched.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Mibelix.Banco.WpfControls
{
    /// <summary>
    /// Interaktionslogik für frmWeisungen.xaml
    /// </summary>
    public partial class frmWeisungen : Window
    {
        public frmWeisungen()
        {
            InitializeComponent();
        }

        #region Event-Handler

        /// <summary>
        /// Slot 0 is never written here. Example: with chk10, chk01 and chk04 checked (captions
        /// starting "01" and "04"), slots 1 to 7 become 10, 00, 00, 01, 04, 00, 00.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Fuelle das Weisungsfeld
            if ((bool)chk10.IsChecked)
                Global.AuslandWeisung[1] = "10";
            else
                Global.AuslandWeisung[1] = "00";
            if ((bool)chk11.IsChecked)
                Global.AuslandWeisung[2] = "11";
            else
                Global.AuslandWeisung[2] = "00";
            if ((bool)chk12.IsChecked)
                Global.AuslandWeisung[3] = "12";
            else
                Global.AuslandWeisung[3] = "00";
            // Slots 4 to 7 form a compact list: each checked box below takes the next free slot in
            // this order, so a slot's position does not identify its code.
            int i = 4; // Zaehler 
            CheckWeisung(chk01, ref i);
            CheckWeisung(chk02, ref i);
            CheckWeisung(chk04, ref i);
            CheckWeisung(chk06, ref i);
            CheckWeisung(chk07, ref i);
            CheckWeisung(chk09, ref i);
            // Pads the unused tail so that codes from an earlier OK do not survive.
            while (i < 8)
                Global.AuslandWeisung[i++] = "00";
            
            // Zusatzinformationen
            Global.AuslandZusatz = txtZusatz.Text;
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        #endregion

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Any exception, such as from a null array, is shown in a message box, and the dialog
            // stays open with whatever was loaded up to that point.
            try
            {
                // Checkboxes laden
                foreach (string s in Global.AuslandWeisung)
                {
                    // Setting IsChecked fires the Checked handlers, so the exclusions below
                    // already apply while loading, in array order.
                    SelectWeisung(s);
                }
                // Zusatzinformationen
                txtZusatz.Text = Global.AuslandZusatz;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "Window_Loaded");
            }
        }

        #region Checkboxlogik
        /// <summary>
        /// Code 02 excludes every other code except 01; the boxes are unchecked as well as
        /// disabled, so OK cannot write them.
        /// </summary>
        private void chk02_Checked(object sender, RoutedEventArgs e)
        {
            // Alle uebrigen Weisungen deaktivieren
            chk04.IsEnabled = false;
            chk04.IsChecked = false;
            chk06.IsEnabled = false;
            chk06.IsChecked = false;
            chk07.IsEnabled = false;
            chk07.IsChecked = false;
            chk09.IsEnabled = false;
            chk09.IsChecked = false;
            chk10.IsEnabled = false;
            chk10.IsChecked = false;
            chk11.IsEnabled = false;
            chk11.IsChecked = false;
            chk12.IsEnabled = false;
            chk12.IsChecked = false;
        }
        /// <summary>
        /// Only re-enables the boxes; those cleared by chk02_Checked stay unchecked.
        /// </summary>
        private void chk02_Unchecked(object sender, RoutedEventArgs e)
        {
            // Alle Weisungen wieder aktivieren
            chk04.IsEnabled = true;
            chk06.IsEnabled = true;
            chk07.IsEnabled = true;
            chk09.IsEnabled = true;
            chk10.IsEnabled = true;
            chk11.IsEnabled = true;
            chk12.IsEnabled = true;
        }
        /// <summary>
        /// 06 and 07 exclude each other, as do 09 and 10 below.
        /// </summary>
        private void chk06_Checked(object sender, RoutedEventArgs e)
        {
            chk07.IsChecked = false;
        }
        private void chk07_Checked(object sender, RoutedEventArgs e)
        {
            chk06.IsChecked = false;
        }
        private void chk09_Checked(object sender, RoutedEventArgs e)
        {
            chk10.IsChecked = false;
        }
        private void chk10_Checked(object sender, RoutedEventArgs e)
        {
            chk09.IsChecked = false;
        }

        /// <summary>
        /// Ignores strings that are not exactly two characters and codes without a box, such as the
        /// "00" padding.
        /// </summary>
        private void SelectWeisung(string w)
        {
            if (w.Length != 2)
                return;
            if (w == "01") chk01.IsChecked = true;
            else if (w == "02") chk02.IsChecked = true;
            else if (w == "04") chk04.IsChecked = true;
            else if (w == "06") chk06.IsChecked = true;
            else if (w == "07") chk07.IsChecked = true;
            else if (w == "09") chk09.IsChecked = true;
            else if (w == "10") chk10.IsChecked = true;
            else if (w == "11") chk11.IsChecked = true;
            else if (w == "12") chk12.IsChecked = true;
        }
        /// <summary>
        /// Writes the first two characters of the caption, so each caption has to begin with its
        /// code; nr advances only on a write and stops after slot 7, so any further checked codes
        /// are dropped.
        /// </summary>
        private void CheckWeisung(CheckBox chk, ref int nr)
        {
            if ((bool)chk.IsChecked && nr < 8)
            {
                Global.AuslandWeisung[nr] = chk.Content.ToString().Substring(0, 2);
                nr++;
            }
        }
        #endregion

    }
}
