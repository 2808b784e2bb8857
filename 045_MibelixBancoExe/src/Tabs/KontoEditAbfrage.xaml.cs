/*
 * Shows and edits which data an account fetches automatically, configured by a
 * KontoEdit.clsZugangsDaten object. ZeigeKontoAbruf fills the tab from an account record and an
 * optional bank record. Bits of the Abruf field set the fetch checkboxes, and the security mode
 * and account type decide which controls stay visible. AuszugTurnus picks the statement schedule.
 * Choosing the schedule type rebuilds the interval list, and choosing an interval or clicking
 * chkAuszug recomputes the public DatumAuszugNext and the status text from the last fetch date.
 */
using System;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using System.Windows.Controls;
using System.Windows;

namespace Mibelix.Banco.Exe.Tabs
{
    /// <summary>
    /// Interaktionslogik für KontoEditAbfrage.xaml
    /// </summary>
    public partial class KontoEditAbfrage
    {
        /// <summary>
        /// Access data passed to the constructor; its SscKonto flag decides there whether the
        /// statement controls are shown at all.
        /// </summary>
        public KontoEdit.clsZugangsDaten Zugang;

        /// <summary>
        /// Last automatic statement fetch as an HBCI date string, empty when none is stored; set by
        /// ZeigeKontoAbruf and used as the base of the daily schedule.
        /// </summary>
        private string mAuszugDatum = "";
        /// <summary>
        /// Next statement fetch date in HBCI format; loaded from the record, then overwritten each
        /// time zeigeAuszugAbruf runs.
        /// </summary>
        public string DatumAuszugNext = "";
        /// <summary>
        /// Stored interval without its sign; used to reselect the matching entry whenever the
        /// interval list is rebuilt.
        /// </summary>
        private int mAuszugTurnus = 0;

        public KontoEditAbfrage(KontoEdit.clsZugangsDaten zugang)
        {
            InitializeComponent();
            Zugang = zugang;

            // Collapsed, unlike the Hidden used in ZeigeKontoAbruf, also frees the layout space of
            // these controls.
            if (Zugang.SscKonto)
            {
                chkAuszug.Visibility = Visibility.Collapsed;
                chkDauAbfrage.Visibility = Visibility.Collapsed;
                chkTerAbfrage.Visibility = Visibility.Collapsed;
                chkDepAbfrage.Visibility = Visibility.Collapsed;
                chkCamt.Visibility = Visibility.Collapsed;
                tbKontoAuszug.Visibility = Visibility.Collapsed;
                cboAuszugArt.Visibility = Visibility.Collapsed;
                cboAuszugTurnus.Visibility = Visibility.Collapsed;
            }
        }

        public Grid GetGrid()
        {
            return grd;
        }

        public override bool OnLoad()
        {
            return true;
        }

        public override bool Plausi()
        {
            return true;
        }

        private void cboAuszugArt_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Rebuilds the list for the chosen schedule type: index 0 lists day intervals, any
            // other index lists the days 1 to 28, which exist in every month.
            cboAuszugTurnus.Items.Clear();

            if (cboAuszugArt.SelectedIndex == 0) //Tag
            {
                cboAuszugTurnus.Items.Add("1 Tage");
                cboAuszugTurnus.Items.Add("7 Tage");
                cboAuszugTurnus.Items.Add("14 Tage");
                cboAuszugTurnus.Items.Add("28 Tage");
                cboAuszugTurnus.Items.Add("30 Tage");
            }
            else //Monat
            {
                for (int i = 1; i <= 28; i++)
                    cboAuszugTurnus.Items.Add($"{i}. des Monats");
            }

            // Reselects the stored interval by parsing the first two characters with dots removed,
            // e.g. "14 Tage" gives 14 and "5. des Monats" gives "5." and then 5; with no match the
            // first entry is selected.
            for (int i = 0; i < cboAuszugTurnus.Items.Count; i++)
            {
                if (cboAuszugTurnus.Items[i].ToString().Substring(0, 2).Replace(".", "").StringToInt() == mAuszugTurnus)
                {
                    cboAuszugTurnus.SelectedIndex = i;
                    break;
                }
            }
            if (cboAuszugTurnus.SelectedIndex < 0) cboAuszugTurnus.SelectedIndex = 0;
        }

        private void cboAuszugTurnus_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            zeigeAuszugAbruf();
        }

        private void zeigeAuszugAbruf()
        {
            if (cboAuszugTurnus.SelectedItem == null) return;

            DateTime dNow;
            // Same two-character parse as in cboAuszugArt_SelectionChanged; results below 1 are
            // raised to 1.
            int iTurnus = ((string)cboAuszugTurnus.SelectedItem).Substring(0, 2).Replace(".", "").StringToInt();
            if (iTurnus < 1) iTurnus = 1;

            string sAbruf = mAuszugDatum;
            if (sAbruf == "") dNow = DateTime.Today;
            else dNow = sAbruf.ConvHbci2Date();

            // Daily schedule: the interval is added to the last fetch date, or to today when none
            // is stored, e.g. a last fetch on the 3rd with "14 Tage" gives the 17th.
            if (cboAuszugArt.SelectedIndex == 0) //Tag
            {
                dNow = dNow.AddDays(iTurnus);
                DatumAuszugNext = dNow.ConvDate2Hbci();
            }
            else //Monat
            {
                // Monthly schedule ignores the last fetch date: it takes the chosen day in the
                // current month and moves to next month if that day is today or already past, e.g.
                // on the 15th, day 10 gives the 10th of next month and day 20 gives the 20th of
                // this month.
                int iDay = Math.Abs(iTurnus);
                dNow = new DateTime(DateTime.Today.Year, DateTime.Today.Month, iDay);
                if (iDay <= DateTime.Today.Day)
                {
                    dNow = dNow.AddMonths(1);
                }
                DatumAuszugNext = dNow.ConvDate2Hbci();
            }

            // From here sAbruf only serves as display text, with "-" when no fetch is stored.
            if (sAbruf == "") sAbruf = "-";
            else sAbruf = MibelixProcs.ConvHbci2DateString(sAbruf);

            if (chkAuszug.IsChecked.Value)
                tbKontoAuszug.Text = "letzter automatischer Abruf: " + sAbruf + " / nächster Abruf: "
                    + MibelixProcs.ConvHbci2DateString(DatumAuszugNext);
            else
                tbKontoAuszug.Text = "kein automatischer Abruf";
        }

        public void ZeigeKontoAbruf(RecordSet rsKonto, RecordSet rsBank, HbSecModus modus, mibelixKontoTyp kontoTyp)
        {
            // AuszugNext from the record is replaced whenever zeigeAuszugAbruf runs, including
            // after the combo selections below change.
            DatumAuszugNext = rsKonto.GetValue("AuszugNext");
            mAuszugDatum = rsKonto.GetValue("AuszugDatum");

            // Bits 0x0001 to 0x0020 of Abruf each set one checkbox, in the order Ums, Sdo, Dau,
            // Ter, Dep, Auszug; a set bit checks the box.
            int iAbruf = rsKonto.GetLong("Abruf");
            if ((iAbruf & 0x0001) == 0)
                chkUmsAbfrage.IsChecked = false;
            else
                chkUmsAbfrage.IsChecked = true;
            if ((iAbruf & 0x0002) == 0)
                chkSdoAbfrage.IsChecked = false;
            else
                chkSdoAbfrage.IsChecked = true;
            if ((iAbruf & 0x0004) == 0)
                chkDauAbfrage.IsChecked = false;
            else
                chkDauAbfrage.IsChecked = true;
            if ((iAbruf & 0x0008) == 0)
                chkTerAbfrage.IsChecked = false;
            else
                chkTerAbfrage.IsChecked = true;
            if ((iAbruf & 0x0010) == 0)
                chkDepAbfrage.IsChecked = false;
            else
                chkDepAbfrage.IsChecked = true;
            if ((iAbruf & 0x0020) == 0)
                chkAuszug.IsChecked = false;
            else
                chkAuszug.IsChecked = true;

            // EBICS keeps only chkUmsAbfrage of the fetch options, Giro accounts also keep
            // chkSdoAbfrage, and Spar accounts keep three relabelled boxes; Hidden keeps the
            // layout space.
            if (modus == HbSecModus.Ebics)
            {
                chkSdoAbfrage.Visibility = Visibility.Hidden;
                chkDauAbfrage.Visibility = Visibility.Hidden;
                chkTerAbfrage.Visibility = Visibility.Hidden;
                chkDepAbfrage.Visibility = Visibility.Hidden;
                chkAuszug.Visibility = Visibility.Hidden;
                cboAuszugArt.Visibility = Visibility.Hidden;
                cboAuszugTurnus.Visibility = Visibility.Hidden;
                tbKontoAuszug.Visibility = Visibility.Hidden;
            }
            else if (kontoTyp == mibelixKontoTyp.mibelixKontoTypGiro)
            {
                chkDauAbfrage.Visibility = Visibility.Hidden;
                chkTerAbfrage.Visibility = Visibility.Hidden;
                chkDepAbfrage.Visibility = Visibility.Hidden;
                chkAuszug.Visibility = Visibility.Hidden;
                cboAuszugArt.Visibility = Visibility.Hidden;
                cboAuszugTurnus.Visibility = Visibility.Hidden;
                tbKontoAuszug.Visibility = Visibility.Hidden;
            }
            else if (kontoTyp == mibelixKontoTyp.mibelixKontoTypSpar)
            {
                chkUmsAbfrage.Content = "Spar-Umsätze abrufen";
                chkSdoAbfrage.Content = "Kredit-Umsätze abrufen";
                chkDauAbfrage.Content = "Darlehens-Umsätze abrufen";
                chkTerAbfrage.Visibility = Visibility.Hidden;
                chkDepAbfrage.Visibility = Visibility.Hidden;
                chkAuszug.Visibility = Visibility.Hidden;
                cboAuszugArt.Visibility = Visibility.Hidden;
                cboAuszugTurnus.Visibility = Visibility.Hidden;
                tbKontoAuszug.Visibility = Visibility.Hidden;
            }

            // A negative AuszugTurnus marks a monthly schedule whose absolute value is the day,
            // e.g. -15 selects type 1 and day 15. The field is set before SelectedIndex so the
            // rebuilt list can select it.
            mAuszugTurnus = rsKonto.GetLong("AuszugTurnus");
            if (mAuszugTurnus < 0)
            {
                mAuszugTurnus = Math.Abs(mAuszugTurnus);
                cboAuszugArt.SelectedIndex = 1;
            }
            else
                cboAuszugArt.SelectedIndex = 0;

            // Akt. Buchungen prüfen
            if (BralaLia.GetFlag(BralaLia.mibelixFlags.UmsatzLastCheck))
            {
                // Bit 0x0008 of the account Flags works inverted: a clear bit checks chkLastCheck.
                int iFlags = rsKonto.GetLong("Flags");
                if ((iFlags & 0x0008) == 0)
                    chkLastCheck.IsChecked = true;
                else
                    chkLastCheck.IsChecked = false;
            }
            else
            {
                chkLastCheck.IsEnabled = false;
                chkLastCheck.Content = "Lastschrift-Check bei 'Extras > Optionen > Umsätze' deaktiviert";
            }

            // camt053-Format verwenden
            if (rsBank != null && rsBank.EOF == false)
            {
                // Bit 0x0010 of the bank Flags also works inverted for chkCamt; without a bank
                // record chkCamt keeps its current state.
                int iFlags = rsBank.GetLong("Flags");
                if ((iFlags & 0x0010) == 0)
                    chkCamt.IsChecked = true;
                else
                    chkCamt.IsChecked = false;
            }
        }

        /// <summary>
        /// Clicking chkAuszug switches the status text and recomputes DatumAuszugNext.
        /// </summary>
        private void chkAuszug_Click(object sender, RoutedEventArgs e)
        {
            zeigeAuszugAbruf();
        }
    }
}
