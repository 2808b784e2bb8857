/*
 * Provides the wizard step that sets the period to scan, either as a preset range from ctlBereich
 * or as explicit from and to dates. Plausi writes the choice into Global.Bereich, Von, Bis and
 * Bereiche. It then starts the transaction scan through Global.frm.v.ParseUms, so the wizard only
 * moves on when contracts were found.
 */
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Mibelix.Banco.Vertraege
{
    /// <summary>
    /// Interaktionslogik für Zeitraum.xaml
    /// </summary>
    public partial class Zeitraum : Mibelix.Banco.Wizard.MibelixWizardPage
    {
        public Zeitraum()
        {
            InitializeComponent();
        }

        public System.Windows.Controls.Grid GetGrid()
        {
            return grd;
        }

        bool _skipPlausi = false;

        public override bool OnLoad()
        {
            return true;
        }

        public override bool Plausi()
        {
            if (_skipPlausi) return true;
            //Parameter
            bool bValid = false;
            if (rbBereich.IsChecked.Value)
            {
                // In range mode all dates come from ctlBereich, and a Bereich of "alle" makes
                // ParseUms drop its date filter.
                bValid = ctlBereich.Bereich == "alle";
                ctlBereich.CurrentMonth = chkThisMonth.IsChecked.Value;
                Global.Bereich = ctlBereich.Bereich;
                Global.Von = ctlBereich.DatumVonAsDate;
                Global.Bis = ctlBereich.DatumBisAsDate;
            }
            else
            {
                // Bereich is cleared so that ParseUms always applies the picked dates as a filter.
                Global.Bereich = "";
                if (!dtVon.SelectedDate.HasValue || !dtBis.SelectedDate.HasValue)
                {
                    MessageBox.Show("Ungültiger Zeitraum!\r\nBitte Von-Datum und Bis-Datum angeben.", "Verträge aus Umsätzen übernehmen",
                        MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return false;
                }
                Global.Von = dtVon.SelectedDate.Value;
                Global.Bis = dtBis.SelectedDate.Value;
            }

            // The number of calendar months touched, counting both ends; 15 January to 2 March
            // gives 2 + 1 = 3.
            Global.Bereiche = DateDiff("m", Global.Von, Global.Bis) + 1;

            if (Global.Von > Global.Bis)
            {
                MessageBox.Show("Ungültiger Zeitraum!\r\nDas Von-Datum ist nach dem Bis-Datum.", "Verträge aus Umsätzen übernehmen",
                    MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }

            return Global.frm.v.ParseUms();
        }

        /// <summary>
        /// "m" and "y" compare calendar fields only and ignore the days; "d" rounds the total days;
        /// any other unit returns 0.
        /// </summary>
        private int DateDiff(string Einheit, DateTime von, DateTime bis)
        {
            int i = 0;
            switch (Einheit)
            {
                case "m":
                    i = ((bis.Year - von.Year) * 12 + bis.Month - von.Month);
                    break;
                case "d":
                    i = Convert.ToInt32((bis - von).TotalDays);
                    break;
                case "y":
                    i = bis.Year - von.Year;
                    break;
            }

            return i;
        }

        private void dtVon_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        private void dtBis_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        private void dtVon_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            // Picking a date switches to explicit-date mode.
            rbVon.IsChecked = true;
        }

        private void dtBis_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            rbVon.IsChecked = true;
        }

        private void ctlBereich_SelectionChanged()
        {
            // Choosing a preset range switches back to range mode.
            rbBereich.IsChecked = true;
        }
    }
}
