/*
 * Dialog that collects a date and a saldo. The caller sets Saldo, Datum, EditModus and Abschluss
 * before showing it. Loaded copies these into the controls and picks the hint text. Ok validates
 * the date and writes both values back, with Datum in the 8-character form from ConvDate2Hbci.
 * Cancel empties Saldo so the caller can tell the dialog was aborted.
 */
using Mibelix.Banco;
using Mibelix.Banco.Db;
using Mibelix.Banco.Exe.Forms;
using System;
using Mibelix.Banco.Procs;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace Mibelix.Banco.Exe.Forms
{
    public partial class frmDepotVerlaufSaldo : MibelixFormBase
    {
        public string Saldo;
        public string Datum;
        public bool EditModus = false;
        public bool Abschluss = false;

        public frmDepotVerlaufSaldo()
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
                    // An empty picker becomes MinValue, so it falls into the error branch.
                    DateTime dt = dtpDatum.SelectedDate ?? DateTime.MinValue;

                    // Accepts dates from year 2001 up to today. A date in the year 2000 fails
                    // because 2000 is not greater than 2000, and tomorrow also fails.
                    if (dt > DateTime.MinValue && dt <= DateTime.Today && dt.Year > 2000)
                    {
                        this.Saldo = txtSaldo.Text;
                        this.Datum = MibelixProcs.ConvDate2Hbci(dt);
                    }
                    else
                    {
                        System.Windows.MessageBox.Show("Bitte geben Sie ein gültiges Datum ein.", "Datum");
                        // Returning here skips Close, so the dialog stays open for correction.
                        return;
                    }
                    break;
                case "cancel":
                    // An empty Saldo marks a cancel. Datum keeps whatever the caller passed in.
                    this.Saldo = "";
                    break;
            }
            this.Close();
        }

        private void MibelixFormBase_Loaded(object sender, RoutedEventArgs e)
        {
            txtSaldo.Text = Saldo;
            // Only an 8-character value is converted. Anything else leaves the picker empty.
            if (Datum != null && Datum.Length == 8)
            {
                this.dtpDatum.SelectedDate = MibelixProcs.ConvHbci2Date(this.Datum);
            }
            // The close-out text takes precedence over the edit text when both flags are set.
            if (Abschluss)
            {
                this.tbTitel.Text = "Geben Sie für den Depot-Abschluss ein Datum und einen Saldo ein. Alle späteren Salden werden automatisch gelöscht.";
            }
            else if (EditModus)
            {
                this.tbTitel.Text = "Sie können hier diesen Wert bei Bedarf ändern.";
            }
        }
    }
}
