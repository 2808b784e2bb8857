/*
 * Builds the payment options page: OptionControl rows in optZah, a check box and text pair for
 * each of UmsZahlVWZHinzu and UmsZahlBetragAb, and a combo for the direct-debit lead time in days.
 * ShowOptions fills all of these from BralaLia flags and Setting, and SaveOptions writes them
 * back, with optZah.Save handling the rows. Two preview handlers limit txtZahlBetrag to digits and
 * a single comma with at most two decimals, and they turn a typed period into a comma.
 */
using Mibelix.Banco.Controls;
using Mibelix.Banco.Wizard;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Mibelix.Banco.Option
{
    /// <summary>
    /// Interaction logic for zahlung.xaml
    /// </summary>
    public partial class Zahlung : MibelixWizardPage
    {
        private bool mExpert = false;

        public Zahlung(bool Expert)
        {
            InitializeComponent();
            mExpert = Expert;
            ShowOptions();
        }

        public bool Expert
        {
            // Each assignment rebuilds the whole page and reloads the check boxes, texts and combo
            // from the stored settings.
            set { mExpert = value; ShowOptions(); }
        }

        public Grid GetGrid()
        {
            return this.grd;
        }

        public override bool OnLoad()
        {
            return true;
        }

        public override bool Plausi()
        {
            return true;
        }

        public void SaveOptions()
        {
            optZah.Save();

            // Reads IsChecked.Value, so each check box is expected to be checked or unchecked
            // rather than null.
            BralaLia.SetFlag(BralaLia.mibelixFlags.UmsZahlVWZHinzu, this.chkZahlVwz.IsChecked.Value);
            BralaLia.SetFlag(BralaLia.mibelixFlags.UmsZahlBetragAb, this.chkZahlBetrag.IsChecked.Value);
            BralaLia.Setting.UmsZahlVWZHinzu = this.txtZahlVwz.Text;
            BralaLia.Setting.UmsZahlBetragAb = this.txtZahlBetrag.Text;

            // The combo lists the days 1 to 30 in order, so index 0 maps to 1 day and index 29
            // maps to 30 days.
            int Tage = this.cboLastTage.SelectedIndex + 1;
            BralaLia.Setting.LastschriftVorlaufzeit = Tage;
        }

        private void ShowOptions()
        {
            optZah.Clear();

            optZah.AddHeader("Allgemeine Zahlungs-Optionen");
            AddOption(BralaLia.mibelixFlags.ZahlUseDefaultKonto, "Bei neuem Einzelauftrag aktives Konto vorschlagen");
            AddOption(BralaLia.mibelixFlags.ZahlNeuStop, "Neue Zahlung mit Status 'gesperrt' anlegen", true);
            AddOption(BralaLia.mibelixFlags.ZahlAutoEPay, "E.Pay: Beim Aufruf von 'Einzelaufträge' prüfen, ob Kontodaten in der Zwischenablage");

            optZah.AddHeader("Anzeigen");
            AddOption(BralaLia.mibelixFlags.ZahlShowCtrlWin, "Kontrollfenster zur Bestätigung von Zahlungen anzeigen");
            AddOption(BralaLia.mibelixFlags.ZahlShowOfflineWin, "Bestätigungsfenster bei Offline-Zahlungen anzeigen", true);
            AddOption(BralaLia.mibelixFlags.ZahlCheckDoppelt, "Bei neuen Zahlungen prüfen, ob diese in den letzten 30 Tagen bereits existiert", true);

            optZah.AddHeader("Empfänger / Vorlagen");
            AddOption(BralaLia.mibelixFlags.ZahlAutoComplete, "Autovervollständigen bei Empfänger-Daten");
            AddOption(BralaLia.mibelixFlags.ZahlEmpfBetrag, "Bei Auswahl einer Vorlage oder über STRG+Z aus den Umsätzen Betrag verwenden");

            this.chkZahlVwz.IsChecked = BralaLia.GetFlag(BralaLia.mibelixFlags.UmsZahlVWZHinzu);
            this.chkZahlBetrag.IsChecked = BralaLia.GetFlag(BralaLia.mibelixFlags.UmsZahlBetragAb);
            this.txtZahlVwz.Text = BralaLia.Setting.UmsZahlVWZHinzu;
            this.txtZahlBetrag.Text = BralaLia.Setting.UmsZahlBetragAb;

            // The lead-time panel is taken out of grd so that it can be placed inside the option
            // list, because a WPF element can have only one parent at a time.
            grd.Children.Remove(this.spLastTage);
            optZah.AddContainer(this.spLastTage);

            // Both panels are shown only in expert mode, but SaveOptions still writes their values
            // in either mode.
            if (mExpert)
            {
                this.spZahlungErstellen.Visibility = System.Windows.Visibility.Visible;
                this.spLastTage.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                this.spZahlungErstellen.Visibility = System.Windows.Visibility.Collapsed;
                this.spLastTage.Visibility = System.Windows.Visibility.Collapsed;
            }

            // Clearing before refilling stops a rebuild from appending a second range of days.
            this.cboLastTage.Items.Clear();
            for (int i = 1; i < 31; i++)
            {
                this.cboLastTage.Items.Add(i);
            }
            int LastTage = BralaLia.Setting.LastschriftVorlaufzeit;
            // Values outside 1 to 30 fall back to 6 days. For example, a stored 0 or 45 selects
            // index 5, which shows as 6.
            if (LastTage < 1 || LastTage > 30) LastTage = 6;
            this.cboLastTage.SelectedIndex = LastTage - 1;
        }

        private void AddOption(BralaLia.mibelixFlags flag, string Text, bool OnlyExpert)
        {
            if (!OnlyExpert || mExpert)
            {
                OptionControl o = new OptionControl(flag, Text);
                this.optZah.Add(o);
            }
        }

        private void AddOption(BralaLia.mibelixFlags flag, string Text)
        {
            AddOption(flag, Text, false);
        }

        private void TxtZahlBetrag_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Navigation and deletion keys pass through unchanged.
            if (e.Key == Key.Tab || e.Key == Key.Delete || e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Back)
            {
            }
            else if (e.Key == Key.OemComma || e.Key == Key.Decimal)
            {
                // A second comma, from the main keyboard or the numeric keypad, is blocked so the
                // amount keeps a single decimal separator.
                if (this.txtZahlBetrag.Text.Contains(",")) e.Handled = true;
            }
            else if (e.Key == Key.OemPeriod)
            {
                // The period key inserts a comma at the caret instead. For example, '12' with the
                // caret at 2 becomes '12,' with the caret at 3. Replacing Text moves the caret, so
                // it is put back after the separator.
                if (!this.txtZahlBetrag.Text.Contains(","))
                {
                    int i = this.txtZahlBetrag.SelectionStart;
                    if (i == 0) this.txtZahlBetrag.Text = "," + this.txtZahlBetrag.Text;
                    else if (i == this.txtZahlBetrag.Text.Length) this.txtZahlBetrag.Text = this.txtZahlBetrag.Text + ",";
                    else this.txtZahlBetrag.Text = this.txtZahlBetrag.Text.Substring(0, i) + "," + this.txtZahlBetrag.Text.Substring(i);
                    this.txtZahlBetrag.SelectionStart = i + 1;
                }
                // Marked handled even when a comma already exists, so a period never enters the
                // text.
                e.Handled = true;
            }
        }

        private void TxtZahlBetrag_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Digits and the comma pass IsNumeric. A period is turned into a comma as in the key
            // handler, and any other text is rejected.
            if (IsNumeric(e.Text))
            {
                if (this.txtZahlBetrag.Text.Contains(","))
                {
                    // nur 2 Stellen nach dem Trennzeichen erlaubt
                    int i = txtZahlBetrag.Text.IndexOf(',');
                    // Applies once two or more characters follow the comma. For example, '12,34'
                    // has the comma at 2 and length 5, so 2 < 3 and a digit after the comma is
                    // blocked, while '12,3' still accepts one more.
                    if (i < txtZahlBetrag.Text.Length-2)
                    {
                        // Digits before the comma, and typing over a selection, are still allowed.
                        if (txtZahlBetrag.SelectionStart > i && txtZahlBetrag.SelectionLength == 0)
                        {
                            e.Handled = true;
                        }
                    }
                }
            }
            else if (e.Text == ".")
            {
                if (!this.txtZahlBetrag.Text.Contains(","))
                {
                    int i = this.txtZahlBetrag.SelectionStart;
                    if (i == 0) this.txtZahlBetrag.Text = "," + this.txtZahlBetrag.Text;
                    else if (i == this.txtZahlBetrag.Text.Length) this.txtZahlBetrag.Text = this.txtZahlBetrag.Text + ",";
                    else this.txtZahlBetrag.Text = this.txtZahlBetrag.Text.Substring(0, i) + "," + this.txtZahlBetrag.Text.Substring(i);
                    this.txtZahlBetrag.SelectionStart = i + 1;
                }
                e.Handled = true;
            }
            else
            {
                e.Handled = true;
            }
        }

        bool IsNumeric(string s)
        {
            // Uses string.Compare against '0' and '9', which accepts the single digits typed one
            // at a time. The comma is accepted as well, so the separator gets through the text
            // filter.
            if (string.Compare(s, "0") >= 0 && string.Compare(s, "9") <= 0)
                return true;
            if (s == ",") return true;
            return false;
        }
    }
}
