using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Mibelix.Banco.Controls;

namespace Mibelix.Banco.DockControls
{
    /// <summary>
    /// Text box that filters keystrokes and typed text by Modus; rejected input is cancelled by
    /// setting e.Handled in the preview events, before the text changes.
    /// </summary>
    public class MibelixTextInput : MibelixTextBox
    {
        /**
 * <summary>
 * DP event: Modus<br/>
 * Stellt den Modus eines MibelixTextInput ein. Legt fest welche Eingaben akzeptiert 
 * werden können.
 * </summary>
 **/
        public static DependencyProperty ModusProperty =
            DependencyProperty.Register("Modus", typeof(MibelixTextInput.eModus), typeof(MibelixTextInput));

        /**
         * <value>
         * Setzt bzw. liest den Input-Modus für die Daten innerhalb einer MibelixGrid Zelle.
         * Zur Anzeige der Daten innerhalb des Grids sind MibelixConverter für die gewünschten
         * Datentypen verfügbar.
         * </value>
         **/
        public eModus Modus
        {
            get { return (MibelixTextInput.eModus)GetValue(ModusProperty); }
            set { SetValue(ModusProperty, value); }
        }

        public MibelixTextInput()
        {
            // The handlers hide the inherited event names, so base is needed to subscribe to the
            // routed events rather than to these methods.
            base.PreviewKeyDown += new KeyEventHandler(PreviewKeyDown);
            base.PreviewTextInput += new TextCompositionEventHandler(PreviewTextInput);
        }

        ~MibelixTextInput()
        {
            base.PreviewKeyDown -= new KeyEventHandler(PreviewKeyDown);
            base.PreviewTextInput -= new TextCompositionEventHandler(PreviewTextInput);
        }

        public enum eModus
        {
            /**<summary>Beliebige Eingaben</summary>**/
            Normal,

            /**<summary>Verwendungszweck-Feld: Beliebige Eingaben, zusätzlich ist das Zeilenende nicht erreichbar</summary>**/
            Vwz,

            /**<summary>Beträge (zB 261,23) werden akzeptiert</summary>**/
            Betrag,

            /**<summary>Beträge (zB 261,23) und mit Minus werden akzeptiert</summary>**/
            BetragMitMinus,

            /**<summary>Eingabe von Buchungsschlüssel</summary>**/
            TextSchl,

            /**<summary>Eingabe einer gültigen Bankleitzahl</summary>**/
            Blz,

            /**<summary>Eingabe einer gültigen BIC (Alt+Gr)</summary>**/
            Bic,

            /**<summary>Eingabe einer gültigen Referenz für den eigenen Verwendungszweck</summary>**/
            Referenz,

            /**<summary>Eingabe einer gültigen Kontonummer</summary>**/
            Konto,

            /**<summary>Eingabe einer gültigen Iban</summary>**/
            Iban,

            /**<summary>Beträge (zB 261,234) werden akzeptiert</summary>**/
            Nachkomma3,

            /**<summary>Beträge (zB 261,234567) werden akzeptiert</summary>**/
            Nachkomma6,
        }

        // Wenn Tastatur-Eingabe: - minus wird gemeldet o.ä.
        // Bei Betragsfeldern Eingabe von 12.34 wird , ersetzt 
        private void PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Nachkomma6 is not listed here, so in that mode the period is not turned into a comma
            // by this handler and is left to PreviewTextInput.
            if (this.Modus == eModus.Betrag || this.Modus == eModus.BetragMitMinus || this.Modus == eModus.Nachkomma3)
            {
                // Navigations- und Löschtasten überspringen
                if (e.Key == System.Windows.Input.Key.Tab ||
                    e.Key == System.Windows.Input.Key.Delete ||
                    e.Key == System.Windows.Input.Key.Left ||
                    e.Key == System.Windows.Input.Key.Right ||
                    e.Key == System.Windows.Input.Key.Back)
                {
                    return;                  // Nachfolgenden Code nicht ausführen
                }
                else
                {
                    // Only one comma is allowed: a second one is swallowed, while the first passes
                    // through as normal text input.
                    if (e.Key == System.Windows.Input.Key.OemComma || e.Key == System.Windows.Input.Key.Decimal)
                    {
                        if (this.Text.Contains(','))
                            e.Handled = true;
                        return;
                    }

                    // The period is always swallowed; if no comma exists yet, one is put at the
                    // caret instead, so "12." becomes "12,".
                    if (e.Key == System.Windows.Input.Key.OemPeriod)
                    {
                        if (!(this.Text.Contains(',')))
                        {
                            int i = this.SelectionStart;
                            if (i == 0)
                                this.Text = "," + this.Text;
                            else if (i == this.Text.Length)
                                this.Text = this.Text + ",";
                            else
                                this.Text = this.Text.Substring(0, i) + "," + this.Text.Substring(i);

                            // Assigning Text resets the caret, so it is put back just after the
                            // inserted comma.
                            this.SelectionStart = i + 1;
                        }

                        e.Handled = true;
                        return;
                    }

                    if (this.Modus == eModus.BetragMitMinus)
                    {
                        if (e.Key == System.Windows.Input.Key.OemMinus || e.Key == System.Windows.Input.Key.Subtract)
                        {
                            // The minus is always placed at the front, wherever the caret is, and
                            // a second minus is ignored.
                            if (!(this.Text.Contains('-')))
                            {
                                this.Text = '-' + this.Text;
                                // The minus was added before the caret, so the caret moves one to
                                // the right to stay on the same digit.
                                this.SelectionStart = this.SelectionStart + 1;
                            }

                            e.Handled = true;
                            return;
                        }
                    }


                }
            }
        }

        void PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            // A comma counts as numeric here, so it goes down the numeric branch and is blocked
            // only in the Konto, Blz, Iban and Bic modes.
            if (this.IsNumeric(e.Text))
            {
                if (this.Modus == eModus.Betrag || this.Modus == eModus.BetragMitMinus || this.Modus == eModus.Nachkomma3 || this.Modus == eModus.Nachkomma6)
                {
                    // Die Nachkommastellen dürfen nicht überschritten werden,
                    // wenn es zwei Ziffern hinter dem Beistrich schon gibt.
                    if (this.Text.Contains(','))
                    {
                        // Allowed decimals: 2 for Betrag and BetragMitMinus, 3 for Nachkomma3, 6
                        // for Nachkomma6.
                        int iNachkomma = 2;
                        if (this.Modus == eModus.Nachkomma3)
                            iNachkomma = 3;

                        if (this.Modus == eModus.Nachkomma6)
                            iNachkomma = 6;

                        int indx = this.Text.IndexOf(',');
                        // True once all decimal places are filled, for example "12,34" has the
                        // comma at 2 and 2 < 5 - 2. A further digit is then rejected after the
                        // comma but still allowed before it, or when it replaces a selection.
                        if (indx < this.Text.Length - iNachkomma)
                        {
                            // Und an einer Stelle für die Vorkommastellen einzufuegen
                            if (this.SelectionStart > indx && this.SelectionLength == 0)
                            {
                                e.Handled = true;
                                return;
                            }

                        }
                    }
                }
                else
                {
                    // Digits reach this branch in every mode other than the amount modes and are
                    // always accepted here; only the comma is rejected.
                    if (this.Modus == eModus.Konto || this.Modus == eModus.Blz || this.Modus == eModus.Iban || this.Modus == eModus.Bic)
                    {
                        if (e.Text == ",")
                            e.Handled = true;
                    }
                }
            }
            else
            {
                // Buchstaben bei Betrags-, Blz- und Kontofeldern nicht zulassen
                if (this.IsLetter(e.Text))
                {
                    // Letters pass in Bic, Iban, Referenz, Vwz, TextSchl and Normal.
                    if (this.Modus == eModus.Betrag || this.Modus == eModus.BetragMitMinus || this.Modus == eModus.Nachkomma3 || this.Modus == eModus.Nachkomma6 || this.Modus == eModus.Blz || this.Modus == eModus.Konto)
                        e.Handled = true;

                    return;
                }

                // Referenz accepts only the characters of IsReferenzValid, checked before the
                // period handling, so a period is kept as typed.
                if (this.Modus == eModus.Referenz)
                {
                    if (!this.IsReferenzValid(e.Text))
                    {
                        e.Handled = true;
                    }
                    return;
                }

                // Bei Betragsfeldern Eingabe von 12.34 wird , ersetzt 
                if (this.Modus == eModus.Betrag || this.Modus == eModus.BetragMitMinus || this.Modus == eModus.Nachkomma3 || this.Modus == eModus.Nachkomma6)
                    if (e.Text == ".")
                    {
                        // wenn noch kein Komma enthalten ist, Komma einfügen
                        if (!(this.Text.Contains(',')))
                        {
                            int i = this.SelectionStart;
                            if (i == 0)
                                this.Text = "," + this.Text;
                            else if (i == this.Text.Length)
                                this.Text = this.Text + ",";
                            else
                                this.Text = this.Text.Substring(0, i) + "," + this.Text.Substring(i);

                            this.SelectionStart = i + 1;
                        }

                        e.Handled = true;
                        return;
                    }

                // The allowed special characters are kept in the free-text modes but refused in
                // the amount and bank-code modes.
                if (IsSepaValid(e.Text))
                {
                    if (this.Modus == eModus.Betrag || this.Modus == eModus.BetragMitMinus ||
                            this.Modus == eModus.Nachkomma3 || this.Modus == eModus.Nachkomma6 ||
                            this.Modus == eModus.Blz || this.Modus == eModus.Bic || this.Modus == eModus.Konto ||
                            this.Modus == eModus.Iban)
                        e.Handled = true;

                    return;
                }

                // alle anderen Zeichen
                e.Handled = true;
            }
        }

        private bool IsNumeric(string s)
        {
            // Ordinal string comparison, not a digit test: any text sorting between "0" and "9"
            // passes, for example "10" or "5a".
            if (string.Compare(s, "0") >= 0 && string.Compare(s, "9") <= 0)
                return true;
            else if (s == ",")
                return true;
            else
                return false;
        }

        private bool IsLetter(string s)
        {
            // Only ASCII letters; umlauts and ß are treated by IsSepaValid instead.
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("^[a-zA-Z]+$");
            return regex.IsMatch(s);
        }

        /// <summary>
        /// Prüft auf Zeichen, die von der SEPA-Norm erlaubt sind. Siehe die entsprechende Official-Doc.
        /// Alle Zeichen, die besser nicht verwendet werden sollten, sind auch entfernt.
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        private bool IsSepaValid(string s)
        {
            // Matches if any character of the input is in the set, so text of several characters
            // needs only one of them.
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"[/?+\-\.():&*$%äÄöÖüÜß]");
            return regex.IsMatch(s);
        }

        private bool IsReferenzValid(string s)
        {
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"[/?+\-\.():]");
            return regex.IsMatch(s);
        }
    }   // Class
}   // Namespace
