/*
 * Dialog that picks the range for the EBICS protocol. The range is either the current protocol,
 * returned as empty VonDatum and BisDatum, or an explicit von-bis period. Result becomes true only
 * when the dialog closes with a valid choice. Changing either date selects the range option, and
 * each picker limits the calendar of the other. Pressing Enter runs the same check as the Ok
 * button.
 */
using Mibelix.Banco;
using Mibelix.Banco.Db;
using Mibelix.Banco.Exe.Forms;
using Mibelix.Banco.Procs;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;

namespace Mibelix.Banco.Exe.Forms
{
    public partial class frmEbicsProtokoll : MibelixFormBase
    {
        /// <summary>
        /// Stays false when the dialog is cancelled or closed in any other way.
        /// </summary>
        public bool Result;
        public string VonDatum;
        public string BisDatum;

        public frmEbicsProtokoll()
        {
            InitializeComponent();
            tbUnten.Add("_Ok", "ok");
            tbUnten.Add("_Abbrechen", "cancel");
        }

        private void tbUnten_Click(string key)
        {
            switch (key)
            {
                case "ok":
                    Ok();
                    break;
                case "cancel":
                    this.Result = false;
                    this.Close();
                    break;
            }
        }

        private void MibelixFormBase_Loaded(object sender, RoutedEventArgs e)
        {
            // Defaults to the last 14 days, with the current-protocol option selected.
            dtpVon.SelectedDate = DateTime.Today.AddDays(-14);
            dtpBis.SelectedDate = DateTime.Today;
            optAktual.IsChecked = true;
        }

        void Ok()
        {
            if (this.optAktual.IsChecked.Value)
            {
                // Empty strings tell the caller that no explicit range was chosen.
                this.VonDatum = "";
                this.BisDatum = "";
                this.Result = true;
                this.Close();
            }
            else
            {
                // An empty picker yields DateTime.MinValue, which fails the two-year check below.
                DateTime vonDatum = dtpVon.SelectedDate.GetValueOrDefault();
                DateTime bisDatum = dtpBis.SelectedDate.GetValueOrDefault();
                // The range must lie between two years ago and today, with von not after bis. For
                // example, a von date 25 months back is rejected. The message leaves the dialog
                // open.
                if (vonDatum > bisDatum || vonDatum < DateTime.Today.AddYears(-2) || bisDatum > DateTime.Today)
                    System.Windows.MessageBox.Show("Bitte wählen Sie ein gültiges Von- und Bis-Datum", "Datum wählen");
                else
                {
                    this.VonDatum = MibelixProcs.ConvDate2Hbci(vonDatum);
                    this.BisDatum = MibelixProcs.ConvDate2Hbci(bisDatum);
                    this.Result = true;
                    this.Close();
                }
            }
        }

        private void opt_Click(object sender, RoutedEventArgs e)
        {
            // The date pickers are enabled only while the range option is checked.
            if (this.optVonBis.IsChecked.Value)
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
            // The Bis calendar cannot display dates before the chosen Von date.
            dtpBis.DisplayDateStart = dtpVon.SelectedDate;
            // Picking a date implies the user wants an explicit range.
            this.optVonBis.IsChecked = true;
        }

        private void dtpBis_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            dtpVon.DisplayDateEnd = dtpBis.SelectedDate;
            this.optVonBis.IsChecked = true;
        }

        private void MibelixFormBase_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter || e.Key == Key.Return)
            {
                // Marking the key handled stops Enter from also reaching the focused control.
                e.Handled = true;
                Ok();
            }
        }
    }
}
