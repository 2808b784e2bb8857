/*
 * Lets the user pick the reporting period, either as a preset range from ctlBereich or as two date
 * pickers whose end can be fixed or "up to now", and stores the result in the shared Global.gAusw
 * object. The event handlers keep the radio buttons in step with user input, but only while
 * Global.gbLoad is true, so filling the controls in code does not trigger them. Plausi checks the
 * choice and commits it. SetDarstellung restores the controls from a stored gAusw.
 * SetAuswDataString flattens gAusw into the semicolon-separated text in Global.gAuswData.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Wizard;

namespace Mibelix.Banco.Auswertung
{
    /// <summary>
    /// This is the first page in the auswertung wizard
    /// there we choose the time period (from/to dates)
    /// </summary>
    public partial class Zeitraum : MibelixWizardPage
    {
        /// <summary>
        /// Handles ctlBereich.ButtonClick and ignores its three arguments. Picking a preset
        /// switches to range mode before the null check, so the radio button changes even without a
        /// gAusw. For "alle" the start date comes from the account's first date, otherwise from the
        /// control; the end date always comes from the control.
        /// </summary>
        void MenuClickHandler(string s, int i, string s2)
        {
            rbBereich.IsChecked = true;
            if (Global.gAusw == null) return;

            Global.gAusw.Bereich = ctlBereich.Bereich;
            if (Global.gAusw.Bereich == "alle")
                Global.gAusw.dVon = Global.GetFirstDateForKonto(Global.gAusw.KontoID);
            else
                Global.gAusw.dVon = ctlBereich.DatumVonAsDate;
            Global.gAusw.dBis = ctlBereich.DatumBisAsDate;
            Global.gAusw.Bereich = ctlBereich.Bereich;
        }

        public Zeitraum()
        {
            InitializeComponent();
            ctlBereich.ButtonClick += MenuClickHandler;
            ctlBereich.Bereich = "aktuelles Kalenderjahr";
        }

        // The class instance is embedded in the wizard.
        // To get the control's grid, we use a method instead of a property
        public Grid GetGrid()
        {
            return grd;
        }

        /// <summary>
        /// Needs no preparation, so it reports success at once.
        /// </summary>
        public override bool OnLoad()
        {
            return true;
        }

        /// <summary>
        /// BereichAuswerten runs first and fills dVon and dBis; its false result is ignored here.
        /// If the date check below then fails, gAusw still holds the values it wrote.
        /// </summary>
        public override bool Plausi()
        {
            BereichAuswerten();

            if (rbBereich.IsChecked.Value)
            {
                Global.gAusw.Bereich = ctlBereich.Bereich;
            }
            else
            {
                dtVon.DisplayDate = dtVon.SelectedDate.Value;
                dtBis.DisplayDate = dtBis.SelectedDate.Value;
                if (dtBis.SelectedDate < dtVon.SelectedDate)
                {
                    MessageBox.Show("Das Enddatum liegt vor dem Startdatum. Bitte den Zeitraum anpassen.",
                        "Auswertung", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    dtVon.Focus();
                    return false;
                }

                Global.gAusw.Bereich = "";
                Global.gAusw.dVon = dtVon.SelectedDate.Value;
                // "up to now" overrides the picker end date with today's date at midnight and
                // marks Bereich as "Today".
                if (rbToday.IsChecked.Value)
                {
                    Global.gAusw.dBis = DateTime.Now.Date;
                    Global.gAusw.Bereich = "Today";
                }
                else
                    Global.gAusw.dBis = dtBis.SelectedDate.Value;
            }

            Global.UpdateUmsZusatz();

            Global.gAusw.AktMonth = chkThisMonth.IsChecked.Value;
            // BisString records the end mode: the rbToday caption (for example "bis aktueller
            // Monat") for "up to now", "1" for a fixed end date, and empty for range mode.
            // SetDarstellung reads it back the same way.
            if (rbVon.IsChecked.Value)
            {
                Global.gAusw.BisString = rbToday.IsChecked.Value ? rbToday.Content.ToString() : "1";
            }
            else
                Global.gAusw.BisString = "";
            return true;
        }

        public void SetDarstellung()
        {
            chkThisMonth.IsChecked = Global.gAusw.AktMonth;
            // A non-empty BisString means the dates were chosen by hand, so the pickers are
            // filled; otherwise the preset range is restored.
            if ((Global.gAusw.BisString != "") && (Global.gAusw.BisString != null))
            {
                dtVon.DisplayDate = Global.gAusw.dVon;
                dtVon.SelectedDate = Global.gAusw.dVon;
                dtBis.DisplayDate = Global.gAusw.dBis;
                dtBis.SelectedDate = Global.gAusw.dBis;
                rbVon.IsChecked = true;
                if (Global.gAusw.BisString == "1")
                    rbBis.IsChecked = true;
                else
                {
                    rbToday.IsChecked = true;
                }
            }
            else
            {
                ctlBereich.Bereich = Global.gAusw.Bereich;
                rbBereich.IsChecked = true;
                // Setting IsChecked in code does not raise Click, so the handler is called
                // directly to pass the month flag to ctlBereich.
                if (chkThisMonth.IsChecked.Value)
                    chkThisMonth_Click(null, null);
            }

            // Decodes Darstellung: 365 day, 52 week, 1 month, 3 quarter, 12 year, and anything
            // else falls back to month. When gbLoad is set, the matching rb*_Checked handler
            // writes the same code back. For example, 3 checks rbQuart, which sets Darstellung to
            // 3 again and the caption to "bis aktuelles Quartal".
            switch (Global.gAusw.Darstellung)
            {
                case 365:
                    rbDay.IsChecked = true;
                    break;
                case 52:
                    rbWeek.IsChecked = true;
                    break;
                case 1:
                    rbMonth.IsChecked = true;
                    break;
                case 3:
                    rbQuart.IsChecked = true;
                    break;
                case 12:
                    rbYear.IsChecked = true;
                    break;
                default:
                    rbMonth.IsChecked = true;
                    break;
            }
        }

        #region Auswertung-Helferlein

        // Dieses Helferlein setzt aus dem Radiobutton rbBereich bzw. rbVon .. .rbBis
        // die beiden Felder dVon und dBis
        private bool BereichAuswerten()
        {
            // Returns false when "alle" finds no first or last account date (DateTime.MinValue),
            // or when the hand-picked start is after the end; otherwise true.
            if (rbBereich.IsChecked.Value)
            {
                Global.gAusw.Bereich = ctlBereich.Bereich;
                if (ctlBereich.Bereich == "alle")
                {
                    Global.gAusw.dVon = Global.GetFirstDateForKonto(Global.gAusw.KontoID);
                    Global.gAusw.dBis = Global.GetLastDateForKonto(Global.gAusw.KontoID);
                    if (Global.gAusw.dVon == DateTime.MinValue || Global.gAusw.dBis == DateTime.MinValue)
                        return false;
                }
                else
                {
                    Global.gAusw.dVon = ctlBereich.DatumVonAsDate;
                    Global.gAusw.dBis = ctlBereich.DatumBisAsDate;
                }
            }
            else
            {
                Global.gAusw.Bereich = "";
                Global.gAusw.dVon = dtVon.SelectedDate.Value;
                Global.gAusw.dBis = dtBis.SelectedDate.Value;
                if (Global.gAusw.dVon > Global.gAusw.dBis)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Field order: Name, Variante as int, Darstellung, -1 for date mode or 0, Bereich, dVon,
        /// dBis, KontoID, account list, five 1/0 flags, three selection lists, Kostenstelle, three
        /// more flags, graph settings, BisString. The dates use ToShortDateString, so their text
        /// follows the current culture.
        /// </summary>
        private void SetAuswDataString()
        {
            // Alle Globalen Daten in Feldern zusammensammeln.

            string s1 = "";

            Global.gAuswData = Global.gAusw.Name + ";";
            Global.gAuswData = Global.gAuswData + ((int)Global.gAusw.Variante) + ";";
            Global.gAuswData = Global.gAuswData + Global.gAusw.Darstellung + ";";
            Global.gAuswData += rbVon.IsChecked.Value ? "-1;" : "0;";
            Global.gAuswData = Global.gAuswData + Global.gAusw.Bereich + ";";
            Global.gAuswData = Global.gAuswData + Global.gAusw.dVon.ToShortDateString() + ";";
            Global.gAuswData = Global.gAuswData + Global.gAusw.dBis.ToShortDateString() + ";";
            Global.gAuswData = Global.gAuswData + Global.gAusw.KontoID + ";";
            foreach (clsKonto k1 in Global.gAusw.Konten)
            {
                // Each account id is followed by a colon, so accounts 4 and 7 give "4:7:" with a
                // trailing colon.
                s1 = s1 + k1.KontoID + ":";
            }
            Global.gAuswData = Global.gAuswData + s1 + ";";
            Global.gAuswData += Global.gAusw.Umbuchung ? "1;" : "0;";
            Global.gAuswData += Global.gAusw.NullAnzeigen ? "1;" : "0;";
            Global.gAuswData += Global.gAusw.EinzelKto ? "1;" : "0;";
            Global.gAuswData += Global.gAusw.HauptKatSumme ? "1;" : "0;";
            Global.gAuswData += Global.gAusw.Notizen ? "1;" : "0;";

            s1 = "";
            string s2 = "";
            string s3 = "";

            if (Global.gAusw.AuswahlIDs != null)
            {
                // The loop runs over the count of AuswahlIDs. Shorter AuswahlEmpf or OutlineLevel
                // lists are padded with "" or "0", and longer ones are cut to that count.
                for (int i1 = 0; i1 < Global.gAusw.AuswahlIDs.Count; i1++)
                {
                    s1 += Global.gAusw.AuswahlIDs.Count > i1 ? Global.gAusw.AuswahlIDs[i1] + "~" : "0~";
                    s2 += Global.gAusw.AuswahlEmpf.Count > i1 ? Global.gAusw.AuswahlEmpf[i1] + "~" : "~";
                    s3 += Global.gAusw.OutlineLevel.Count > i1 ? Global.gAusw.OutlineLevel[i1] + "~" : "0~";
                }
                // Removes the trailing '~', so IDs 5 and 9 become "5~9".
                if (s1.Length > 0)
                    s1 = s1.Substring(0, s1.Length - 1);
                if (s2.Length > 0)
                    s2 = s2.Substring(0, s2.Length - 1);
                if (s3.Length > 0)
                    s3 = s3.Substring(0, s3.Length - 1);
            }
            Global.gAuswData = Global.gAuswData + s1 + ";";
            Global.gAuswData = Global.gAuswData + s2 + ";";
            Global.gAuswData = Global.gAuswData + s3 + ";";
            Global.gAuswData = Global.gAuswData + Global.gAusw.Kostenstelle + ";";

            Global.gAuswData += Global.gAusw.AnzeigeUms ? "1;" : "0;";
            Global.gAuswData += Global.gAusw.AktMonth ? "1;" : "0;";
            Global.gAuswData += Global.gAusw.NoSaldo ? "1;" : "0;";
            // Called right before GraphSettings is read.
            Global.GetChartLookAndFeel();
            // Semicolons inside GraphSettings become '~' so they do not split the outer fields.
            Global.gAuswData += Global.gAusw.GraphSettings.Replace(";","~");
            Global.gAuswData = Global.gAuswData + ";" + Global.gAusw.BisString + ";";
        }
        #endregion

        #region EventHandling

        private void chkThisMonth_Click(object sender, RoutedEventArgs e)
        {
            // Only passes the "this month" flag to the range control after loading has finished.
            if (!Global.gbLoad) return;
            ctlBereich.CurrentMonth = chkThisMonth.IsChecked.Value;
        }

        /// <summary>
        /// This is the one display handler that checks gAusw for null; the others assume it exists.
        /// </summary>
        private void rbDay_Checked(object sender, RoutedEventArgs e)
        {
            if (!Global.gbLoad) return;
            rbToday.Content = "bis aktueller Tag";
            if (Global.gAusw != null) Global.gAusw.Darstellung = 365;
        }

        private void rbWeek_Checked(object sender, RoutedEventArgs e)
        {
            if (!Global.gbLoad) return;
            rbToday.Content = "bis aktuelle Woche";
            Global.gAusw.Darstellung = 52;
        }

        private void rbMonth_Checked(object sender, RoutedEventArgs e)
        {
            if (!Global.gbLoad) return;
            rbToday.Content = "bis aktueller Monat";
            Global.gAusw.Darstellung = 1;
        }

        private void rbQuart_Checked(object sender, RoutedEventArgs e)
        {
            if (!Global.gbLoad) return;
            rbToday.Content = "bis aktuelles Quartal";
            Global.gAusw.Darstellung = 3;
        }

        private void rbYear_Checked(object sender, RoutedEventArgs e)
        {
            if (!Global.gbLoad) return;
            rbToday.Content = "bis aktuelles Jahr";
            Global.gAusw.Darstellung = 12;
        }

        /// <summary>
        /// Sets the end picker to now and switches to date mode. Changing SelectedDate also raises
        /// dtBis_SelectedDateChanged.
        /// </summary>
        private void rbToday_Checked(object sender, RoutedEventArgs e)
        {
            if (!Global.gbLoad) return;
            dtBis.DisplayDate = DateTime.Now;
            dtBis.SelectedDate = DateTime.Now;
            rbVon.IsChecked = true;
        }

        /// <summary>
        /// Choosing a fixed end date implies date mode.
        /// </summary>
        private void rbBis_Checked(object sender, RoutedEventArgs e)
        {
            if (!Global.gbLoad) return;
            rbVon.IsChecked = true;
        }

        private void dtVon_LostFocus(object sender, RoutedEventArgs e
)
        {
        }

        private void dtBis_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Any new start date switches the page to date mode.
        /// </summary>
        private void dtVon_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!Global.gbLoad) return;
            rbVon.IsChecked = true;
        }

        private void dtBis_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!Global.gbLoad) return;
            // A selected DateTime.MinValue is replaced with the current date before switching to
            // date mode.
            if (dtBis.SelectedDate == DateTime.MinValue)
            {
                dtBis.DisplayDate = DateTime.Now;
                dtBis.SelectedDate = DateTime.Now;
            }
            rbVon.IsChecked = true;
        }
        #endregion
    }
}
