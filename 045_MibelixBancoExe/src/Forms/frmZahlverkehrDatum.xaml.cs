using System;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Db;
using Mibelix.Banco.Procs;
using Mibelix.Banco.DockControls;
using Mibelix.Banco.Option;
using Mibelix.Banco.Controls;


namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>
    /// Interaktionslogik für frmZahlverkehrDatum.xaml
    /// </summary>
    public partial class frmZahlverkehrDatum : MibelixFormBase
    {
        /// <summary>
        /// Result gibt als Ergebnis der Dialogs die Auswahl wieder, true=bestätigt
        /// </summary>
        public bool Result = false;
        /// <summary>
        /// DatumNeu wird bei Result=true ausgewertet und ist danach gesetzt, wenn das ursprüngliche Erfassungsdatum
        /// nicht mehr aktuell ist
        /// </summary>
        public string DatumNeu = "";
        /// <summary>
        /// Initialisierung des gewählten Dialogs
        /// </summary>
        /// <param name="Anzahl">Anzahl der Aufträge</param>
        /// <param name="Summe">Summe der Geldbeträge</param>
        /// <param name="Datum">vorhandenes Datum</param>
        /// <param name="delete">Dialog wird zum Löschen anstelle von Senden verwendet</param>
        /// <param name="CanNotChangeDatum">Datum kann nicht geändert werden</param>
        public frmZahlverkehrDatum(int Anzahl, double Summe, DateTime Datum, bool delete, bool CanNotChangeDatum)
        {
            // Result stays false unless Ok passes the date check, so closing the window any other
            // way counts as cancel.
            InitializeComponent();
            tbUnten.Add("_Ok", "ok");
            tbUnten.Add("_Abbrechen", "cancel");
            tbAnzahl.Text = Anzahl.ToString() + " Zahlungsverkehrsdateien";
            tbSumme.Text = "Gesamtsumme aller Zahlungsverkehrsdateien: " + MibelixProcs.FormatBetragOut(Summe);
            if (delete)
            {
                // Delete mode collapses the checkbox and date rows to zero height, so chkDatum
                // stays unchecked and DatumNeu stays empty.
                rowChkDatum.Height = new GridLength(0);
                rowDatum.Height = new GridLength(0);
                tbTitel.Text = "Bitte bestätigen Sie, dass Sie diese Aufträge löschen möchten:";
                this.Title = "Löschen";
            }
            else
            {
                this.Title = "Freigeben";
                if (CanNotChangeDatum == true)
                {
                    // Hidden rather than collapsed keeps the rows' space; chkDatum cannot be
                    // checked, so no new date is returned.
                    dtpDatum.Visibility = Visibility.Hidden;
                    chkDatum.Visibility = Visibility.Hidden;
                }
                else
                {
                    dtpDatum.SelectedDate = Datum;
                }
            }
        }

        private void tbUnten_Click(string key)
        {
            if (key == "ok")
            {
                // Reset on every Ok so a value from an earlier attempt is never returned alongside
                // an unchanged date.
                DatumNeu = "";
                if (chkDatum.IsChecked.Value)
                {
                    // Dates before today and a missing date are rejected; today itself is accepted. The dialog
                    // stays open so the user can correct the date.
                    if (dtpDatum.SelectedDate.GetValueOrDefault() < System.DateTime.Today)
                    {
                        System.Windows.MessageBox.Show("Das Datum liegt in der Vergangenheit.", "Datum");
                        dtpDatum.Focus();
                        return;
                    }
                    // DatumNeu is only set when the box is checked and the date passed the check;
                    // otherwise callers keep the original date.
                    DatumNeu = MibelixProcs.ConvDate2Hbci((DateTime)dtpDatum.SelectedDate);
                }
                Result = true;
            }
            this.Close();
        }

        private void ChkDatum_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            dtpDatum.IsEnabled = true;
        }

        private void ChkDatum_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            dtpDatum.IsEnabled = false;
        }
    }
}
