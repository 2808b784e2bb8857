/*
 * Print options dialog: the constructor hides or relabels control groups by DruckModus and
 * restores layout, orientation, range and presentation from stored settings. tbUnten_Click turns
 * the radio choices into the public DruckOptionen and writes them back as settings and flags. The
 * caller reads Options after the dialog closes, and Options.Result tells whether OK was pressed.
 * The two static dates are shared by all instances in the process, so a custom period chosen in
 * one print dialog is offered again the next time a period is restored.
 */
using Mibelix.Banco.Controls;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using System;
using System.Windows;

namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>
    /// Interaction logic for frmDruckbereich.xaml
    /// </summary>
    public partial class frmDruckBereich : Window
    {
        #region "Member"

        /// <summary>
        /// 1900 works as a "not set yet" marker: the constructor restores the last period only when
        /// the year is above 2000.
        /// </summary>
        static DateTime mLastVonDatum = new DateTime(1900, 1, 1);
        static DateTime mLastBisDatum = new DateTime(1900, 1, 1);

        /// <summary>
        /// Fixed at construction; the OK handler and the Checked handlers branch on it.
        /// </summary>
        private DruckModus mModus;
        private MibelixGridBase mGrid = null;
        private MibelixGridBase mDetailsGrid = null;
        public DruckOptionen Options;

        #endregion "Member"

        #region "Methoden"

        public frmDruckBereich(DruckModus modus, MibelixGridBase grid, bool bMarkierung, MibelixGridBase detailsGrid = null, int BereichNummer = -1)
        {
            InitializeComponent();
            this.Background = BralaLia.Serializer.Colors.Farben.GetColor(Serialize.BanCoColors.eColors.Dialog);

            this.Owner = (Window)Global.MainWin;

            mGrid = grid;
            mDetailsGrid = detailsGrid;
            tbUnten.Add("Ok", "ok");
            tbUnten.Add("Abbrechen", "cancel");

            Options = new DruckOptionen();
            // Options keeps the range combo itself, so the caller can read the chosen period from
            // it after the dialog closes.
            Options.Zeitraum = cboZeitraum;

            // A negative number keeps whatever range the combo starts with.
            if (BereichNummer >= 0)
            {
                cboZeitraum.BereichNumber = BereichNummer;
            }

            int layout = MibelixProcs.StringToInt(BralaLia.GetSetting(BralaLia.mibelixSettings.DRUCK_LAYOUT));
            // The stored layout is 1-based and the combo index 0-based: "3" selects index 2, and
            // anything outside 1 to 7 selects the first entry.
            if (layout < 1 || layout > 7) layout = 1;
            cboLayout.SelectedIndex = layout - 1;

            mModus = modus;
            if (modus == DruckModus.NurAusrichtung)
            {
                // nur Ausrichtung, keine Optionen
                grpBereich.Visibility = Visibility.Collapsed;
                grpDarstellung.Visibility = Visibility.Collapsed;
                grpListe.Visibility = Visibility.Collapsed;
                chkSaldo.Visibility = Visibility.Collapsed;
            }
            else if (modus == DruckModus.UmsatzDetails)
            {
                // wie Beleg, zusätzlich ohne Spaltenauswahl
                grpBereich.Visibility = Visibility.Collapsed;
                grpDarstellung.Visibility = Visibility.Collapsed;
                grpListe.Visibility = Visibility.Collapsed;
                btnSpalten.Visibility = Visibility.Collapsed;
                grpSpalten.Header = "";
                // The balance checkbox is shown only when the active account has the listen_saldo
                // right; its initial state comes from the saldokassenbuch flag.
                bool bMitSaldo = BralaLia.Rechte.HasRight(BralaLia.mibelixRights.listen_saldo, User.AktivKontoId);
                if (bMitSaldo)
                {
                    chkSaldo.IsChecked = BralaLia.GetFlag(BralaLia.mibelixFlags.saldokassenbuch);
                }
                else
                    chkSaldo.Visibility = Visibility.Collapsed;
            }
            else if (modus == DruckModus.StandardListe)
            {
                grpDarstellung.Visibility = Visibility.Collapsed;
                grpListe.Visibility = Visibility.Collapsed;
                chkSaldo.Visibility = Visibility.Collapsed;
                // Without a marking there is nothing to choose between, so the whole range group
                // is hidden.
                if (!bMarkierung) grpBereich.Visibility = Visibility.Collapsed;
            }
            else if (modus == DruckModus.Sammel)
            {
                // Darstellung - Als Liste / Detail

                grpDarstellung.Header = "Auswahl";
                optListe.Content = "Sammelaufträge";
                optDetails.Content = "Einzelaufträge";
            }
            else if (modus == DruckModus.Umsaetze)
            {
                // Bereich - Zeitraum (alle / nur Zeitraum)
                // Darstellung - Als Liste / Detail /Kontoauszug

                spZeitraum.Visibility = Visibility.Visible;

                bool bMitSaldo = BralaLia.Rechte.HasRight(BralaLia.mibelixRights.listen_saldo, User.AktivKontoId);
                if (bMitSaldo)
                {
                    chkSaldo.IsChecked = BralaLia.GetFlag(BralaLia.mibelixFlags.saldokassenbuch);
                }
                else
                    chkSaldo.Visibility = Visibility.Collapsed;

                // Without this function the statement option is disabled, and the restore below
                // then turns a stored presentation 2 into 0.
                if (!BralaLia.IsAllowed(BralaLia.mibelixFunctions.fkassenbuchkontoauszug))
                {
                    optAuszug.IsEnabled = false;
                    optAuszug.Content = "Kontoauszug (ab Profi-Version)";
                }

                // Modus Kontostand
                spKontostand.Visibility = Visibility.Visible;
                // The balance date starts at today; the OK handler refuses to continue if it has
                // been cleared.
                dtpKontostand.SelectedDate = DateTime.Today;
            }
            else
            { // Liste
                grpListe.Visibility = Visibility.Collapsed;
                if(modus != DruckModus.UmsatzDetails)
                    chkSaldo.Visibility = Visibility.Collapsed;
                // optMark can only be chosen when the caller passed a marking.
                optMark.IsEnabled = bMarkierung; // wichtig, wenn der Druckbereich vorgegeben wird
            }

            // The column group is hidden when there is no grid, except in Umsaetze and
            // UmsatzDetails, which keep it either way.
            if (mModus != DruckModus.Umsaetze && grid == null && mModus != DruckModus.UmsatzDetails)
            {
                grpSpalten.Visibility = Visibility.Collapsed;
            }

            optHoch.IsChecked = !BralaLia.Flag.DruckQuerformat;
            optQuer.IsChecked = BralaLia.Flag.DruckQuerformat;

            if (modus != DruckModus.NurAusrichtung)
            {
                // Stored range: 0 all, 1 marked, 2 period. Example: a stored "2" outside Umsaetze
                // becomes 0, and a stored "1" without a marking also becomes 0.
                int druckBereich = MibelixProcs.StringToInt(BralaLia.Setting.DruckBereich);
                if (druckBereich <0 || druckBereich > 2) druckBereich = 0;
                if (modus != DruckModus.Umsaetze && druckBereich == 2) druckBereich = 0;   // nur einzelauftrag und sammelauftrag kennt keinen Zeitraum
                if (modus != DruckModus.Umsaetze)
                {
                    if (!bMarkierung && druckBereich == 1) druckBereich = 0; // wenn keine Markierung vorhanden ist, dann gehe zu "ALLE"
                }
                if (druckBereich == 0)
                    optAlle.IsChecked = true;
                else if (druckBereich == 1)
                    optMark.IsChecked = true;
                else if (druckBereich == 2)
                {
                    optZeitraum.IsChecked = true;
                    // Restores the period chosen in an earlier dialog; while the static dates
                    // still hold the 1900 marker this is skipped. The combo is switched to
                    // BereichNumber 99 before the dates are added.
                    if (mLastVonDatum.Year > 2000)
                    {
                        cboZeitraum.BereichNumber = 99;
                        cboZeitraum.AddBereich(mLastVonDatum, mLastBisDatum);
                    }

                }

                // Runs after the stored range has been applied, so an existing marking selects
                // optMark whatever was stored.
                if (bMarkierung) optMark.IsChecked = true;
                // Stored presentation: 0 list, 1 details, 2 statement. Example: Umsaetze with the
                // statement function not allowed and a stored "2" falls back to 0, the list.
                int druckDarstellung = MibelixProcs.StringToInt(BralaLia.Setting.DruckDarstellung);
                if (druckDarstellung < 0 || druckDarstellung > 2) druckDarstellung = 0;
                if (modus != DruckModus.Umsaetze && druckDarstellung == 2) druckDarstellung = 0; // nur liste und detailliste ist erlaubt
                if (druckDarstellung == 2 && !optAuszug.IsEnabled) druckDarstellung = 0;
                if (druckDarstellung == 0) 
                    optListe.IsChecked = true;
                else if (druckDarstellung == 1) 
                    optDetails.IsChecked = true;
                else if (druckDarstellung == 2) 
                    optAuszug.IsChecked = true;

                // Single-line and multi-line are restored only for Umsaetze; in every other mode
                // the statement option is removed.
                if (modus == DruckModus.Umsaetze)
                {
                    optEinzeilig.IsChecked = BralaLia.Flag.DruckEinzeilig;
                    optMehrzeilig.IsChecked = !BralaLia.Flag.DruckEinzeilig;
                }
                else
                {
                    optAuszug.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Any key other than "ok" sets Options.Result to false and closes without saving anything.
        /// </summary>
        private void tbUnten_Click(string key)
        {
            if (key == "ok")
            {
                // A cleared balance date keeps the dialog open instead of failing below.
                if (mModus != DruckModus.NurAusrichtung && optKontostand.IsChecked.Value && !dtpKontostand.SelectedDate.HasValue)
                {
                    MessageBox.Show("Bitte geben Sie ein gültiges Datum ein.", "Datum");
                    return;
                }
                Options.Result = true;
                // Stored 1-based, the reverse of the constructor's index - 1.
                BralaLia.Setting.DruckLayout = (cboLayout.SelectedIndex + 1).ToString();
                Options.Querformat = optQuer.IsChecked.Value;
                BralaLia.Flag.DruckQuerformat = Options.Querformat;
                if (mModus != DruckModus.NurAusrichtung)
                {
                    // Stays 0 for "all" and also for a balance print, so the next dialog opens a
                    // Kontostand choice as "all".
                    int druckBereich = 0;
                    if (optAlle.IsChecked.Value)
                    {
                        Options.Bereich = DruckBereich.Alle;
                    }
                    else if (optMark.IsChecked.Value)
                    {
                        druckBereich = 1;
                        Options.Bereich = DruckBereich.Markierung;
                    }
                    else if (optZeitraum.IsChecked.Value)
                    {
                        druckBereich = 2;
                        Options.Bereich = DruckBereich.Bereich;
                        // Only a custom period (eBereich.Bereich) is remembered in the static
                        // dates; predefined periods leave them unchanged.
                        if (cboZeitraum.BereichAsEnum == MibelixBereich.eBereich.Bereich)
                        {
                            mLastVonDatum = cboZeitraum.DatumVonAsDate;
                            mLastBisDatum = cboZeitraum.DatumBisAsDate;
                        }

                    }
                    else if (optKontostand.IsChecked.Value)
                    {
                        Options.Bereich = DruckBereich.Kontostand;
                        // The balance date is passed to the caller in Options.Von, converted by
                        // ConvDate2Hbci; the check at the top ensures a date is set.
                        Options.Von = MibelixProcs.ConvDate2Hbci(dtpKontostand.SelectedDate.Value);
                    }

                    BralaLia.Setting.DruckBereich = druckBereich.ToString();
                    int druckDarstellung = 0;
                    if (optListe.IsChecked.Value)
                    {
                        Options.Darstellung = DruckDarstellung.Liste;
                    }
                    else if (optDetails.IsChecked.Value)
                    {
                        druckDarstellung = 1;
                        Options.Darstellung = DruckDarstellung.Details;
                    }
                    else if (optAuszug.IsChecked.Value)
                    {
                        druckDarstellung = 2;
                        Options.Darstellung = DruckDarstellung.Auszug;
                    }
                    BralaLia.Setting.DruckDarstellung = druckDarstellung.ToString();

                    if (mModus == DruckModus.Umsaetze)
                    {
                        BralaLia.Flag.DruckEinzeilig = optEinzeilig.IsChecked.Value;
                    }

                    if (mModus == DruckModus.Umsaetze || mModus == DruckModus.UmsatzDetails)
                    {
                        // Options.Saldo and the flag are written only when the checkbox is
                        // visible, so without the right the stored flag stays as it was.
                        if (chkSaldo.Visibility == Visibility.Visible)
                        {
                            Options.Saldo = chkSaldo.IsChecked.Value;
                            BralaLia.SetFlag(BralaLia.mibelixFlags.saldokassenbuch, chkSaldo.IsChecked.Value);
                        }
                    }

                    // Copied in every mode except NurAusrichtung, even where the constructor never
                    // set the line options from the stored flag.
                    Options.Einzeilig = optEinzeilig.IsChecked.Value;
                }
            }
            else Options.Result = false;
            // Reached on OK and on cancel; only the missing balance date returns early and keeps
            // the dialog open.
            Close();
        }

        private void optListe_Checked(object sender, RoutedEventArgs e)
        {
            // The list-format group belongs to the list presentation and appears only in Umsaetze;
            // the details and statement handlers hide it again.
            if (mModus == DruckModus.Umsaetze)
                grpListe.Visibility = Visibility.Visible;
        }

        private void OptDetails_Checked(object sender, RoutedEventArgs e)
        {
            if (mModus == DruckModus.Umsaetze)
                grpListe.Visibility = Visibility.Collapsed;
        }

        private void OptAuszug_Checked(object sender, RoutedEventArgs e)
        {
            if (mModus == DruckModus.Umsaetze)
                grpListe.Visibility = Visibility.Collapsed;
        }

        private void CboZeitraum_SelectionChanged()
        {
            // Choosing a period in the combo automatically switches the range to "period".
            optZeitraum.IsChecked = true;
        }

        private void OptKontostand_Checked(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Auswahl des Grids für die Spalten:
        /// Details-Grid, wenn vorhanden und Details ausgewählt
        /// </summary>
        private void btnSpalten_Click(object sender, RoutedEventArgs e)
        {
            MibelixGridBase grid = null;

            if (mDetailsGrid == null) {
                grid = mGrid;
            }

            // Falls die Darstellung sichtbar ist
            // UND Details ausgewählt ist: Spalten vom DetailsGrid auswählen
            else if (grpDarstellung.IsVisible && optDetails.IsChecked == true) {
                grid = mDetailsGrid;
            }
            else
            {
                grid = mGrid;
            }

            // With no grid and no details grid there are no columns to choose, so the click does
            // nothing.
            if (grid != null)
            {
                // The current orientation is passed by ref; after a confirmed change in the grid
                // dialog the radio buttons follow it.
                bool hoch = optHoch.IsChecked == true;
                if (grid.ZeigeDruckOptions(ref hoch))
                {
                    // wenn die Ausrichtung im Grid verändert wurde, dann auch RadioButton anpassen:
                    if (hoch && optQuer.IsChecked == true)
                    {
                        optHoch.IsChecked = true;
                    }
                    else if (!hoch && optHoch.IsChecked == true)
                    {
                        optQuer.IsChecked = true;
                    }
                }
            }
        }

        #endregion "Methoden"

    }
}
