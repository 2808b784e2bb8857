/*
 * Lets the user choose a log period, either a preset current span or a custom from/to range, and
 * returns it through public fields. The caller reads Result after the window closes, and VonDatum
 * and BisDatum are set only when it is true. Ok runs from the OK button or the Return key, checks
 * the input and closes the window, while Cancel closes it with Result false.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Crypt;

namespace Mibelix.Banco.Send
{
	public partial class frmProtokollZeitraum : Window
	{
        /// <summary>
        /// True only when Ok accepted a period; cancel sets it false.
        /// </summary>
        public bool Result;
        public string VonDatum;
        public string BisDatum;

        public frmProtokollZeitraum()
		{
			this.InitializeComponent();
		}

        private void MibelixFormBase_Loaded(object sender, RoutedEventArgs e)
        {
            dtpVon.SelectedDate = DateTime.Today.AddDays(-2);
            dtpBis.SelectedDate = DateTime.Today;

            // Must come after setting the dates, because their change handlers select optVonBis.
            optAktual.IsChecked = true;
        }

        private void Ok()
        {
            if (optAktual.IsChecked.Value)
            {
                // The preset span ignores the pickers: if today is the 10th, it covers the 8th to
                // the 10th.
                VonDatum = MibelixProcs.ConvDate2Hbci(DateTime.Today.AddDays(-2));
                BisDatum = MibelixProcs.TodayHbci();
                Result = true;
                Close();
            }
            else
            {
                if (!dtpVon.SelectedDate.HasValue || !dtpBis.SelectedDate.HasValue)
                {
                    MessageBox.Show("Bitte wählen Sie ein gültiges Von- und Bis-Datum", "Datum wählen"); return;
                }

                DateTime dtVon = dtpVon.SelectedDate.Value;
                DateTime dtBis = dtpBis.SelectedDate.Value;

                // Accepts only von <= bis, von no earlier than two years back, and bis not after
                // today.
                if ((dtVon > dtBis) || (dtVon < DateTime.Today.AddYears(-2)) || (dtBis > DateTime.Today))
                {
                    MessageBox.Show("Bitte wählen Sie ein gültiges Von- und Bis-Datum", "Datum wählen"); return;
                }

                VonDatum = MibelixProcs.ConvDate2Hbci(dtVon);
                BisDatum = MibelixProcs.ConvDate2Hbci(dtBis);
                Result = true;
                Close();
            }
        }

        /// <summary>
        /// The pickers can be edited only while the custom range option is selected.
        /// </summary>
        private void opt_Click(object sender, RoutedEventArgs e)
        {
            if (optVonBis.IsChecked.Value)
            {
                dtpVon.IsEnabled = true;
                dtpBis.IsEnabled = true;
            }
            else
            {
                dtpVon.IsEnabled = false;
                dtpBis.IsEnabled = false;
            }
        }

        private void dtpVon_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            // Keeps the bis calendar from showing days before the chosen start; picking a date
            // also selects the custom range.
            dtpBis.DisplayDateStart = dtpVon.SelectedDate;
            optVonBis.IsChecked = true;
        }

        private void dtpBis_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            dtpVon.DisplayDateEnd = dtpBis.SelectedDate;
            optVonBis.IsChecked = true;
        }

        private void MibelixFormBase_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if ((e.Key == Key.Return)||(e.Key == Key.Return))
            {
                // Marked handled so the key does not also reach the focused control.
                e.Handled = true;
                Ok();
            }
        }

        private void cmdOk_Click(object sender, RoutedEventArgs e)
        {
            Ok();
        }

        private void cmdCancel_Click(object sender, RoutedEventArgs e)
        {
            Result = false;
            Close();
        }
    }
}
