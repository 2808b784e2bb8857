using System.Linq;
using Mibelix.Banco.Wizard;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System;

namespace Mibelix.Banco.Exe.Tabs
{
    /// <summary>
    /// Girokonto bearbeiten
    /// </summary>
    public partial class KontoEditLimits : MibelixWizardPage
    {
        #region Variablen
        /// <summary>
        /// wird gesetzt, wenn eine Buchung eingegeben wird.
        /// dann darf der Auszug im Bauspardarlehen nicht überschrieben werden.
        /// </summary>
        public string AuszugDatum = "";
        /// <summary>
        /// wird gesetzt, wenn eine Buchung eingegeben wird.
        /// dann darf der Auszug im Bauspardarlehen nicht überschrieben werden.
        /// </summary>
        public string DatumAuszugNext = "";
        #endregion

        /// <summary>
        /// Konstruktor der Klasse
        /// </summary>
        public KontoEditLimits()
        {
            InitializeComponent();
        }

        /// <summary>
        /// das Grid zurückgeben, das als Container verwendet wird.
        /// </summary>
        /// <returns>MibelixGrid-Control</returns>
        public Grid GetGrid()
        {
            return grd;
        }

        /// <summary>
        /// Wird aufgerufen, wenn das TabSheet angezeigt wird.
        /// </summary>
        /// <returns>TRUE, wenn es angezeigt werden soll, sonst FALSE.</returns>
        public override bool OnLoad()
        {
            return true;
        }

        /// <summary>
        /// Plausibilitäten innerhalb der TabSheets durchführen.
        /// </summary>
        /// <returns>TRUE, wenn alle Plausibilitätsprüfungen erfolgreich verlaufen sind,
        /// ansonsten I'm Fehlerfall FALSE.</returns>
        public override bool Plausi()
        {
            return true;
        }

        #region private Methods
        /// <summary>
        /// Shared by txtMin and txtMax. It lets through digits, a single comma as decimal
        /// separator, and editing or navigation keys; every other key is swallowed.
        /// </summary>
        private void txtLimit_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            Controls.MibelixTextBox txt = sender as Controls.MibelixTextBox;
            if (txt == null)
                return;
            // Navigation and delete keys pass through unchanged.
            if (e.Key == Key.Tab || e.Key == Key.Delete || e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Back)
            {
            }
            else if (e.Key == Key.OemComma || e.Key == Key.Decimal)
            {
                // A second comma is rejected, so a value never holds more than one.
                if (txt.Text.Contains(","))
                    e.Handled = true;
            }
            else if (e.Key == Key.OemPeriod)
            {
                // A period becomes a comma at the caret. With "12" and the caret at the end, the
                // result is "12,". If a comma already exists, the period is simply dropped.
                if (!txt.Text.Contains(","))
                {
                    // Selected text is not replaced. The comma is only inserted at SelectionStart.
                    int selectionStart = txt.SelectionStart;
                    if (selectionStart == 0)
                        txt.Text = "," + txt.Text;
                    else if (selectionStart == txt.Text.Length)
                        txt.Text = txt.Text + ",";
                    else
                        txt.Text = txt.Text.Substring(0, selectionStart) + "," + txt.Text.Substring(selectionStart);
                    // Replacing Text moves the caret, so it is put back just after the inserted
                    // comma.
                    txt.SelectionStart = selectionStart + 1;
                }
                // Handled in every case, so the period itself is never typed.
                e.Handled = true;
            }
            else if ((e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9))
            {
            }
            else
            {
                // Everything else is blocked, including letters, space and the minus key, so a
                // negative value cannot be typed.
                e.Handled = true;
            }

        }
        #endregion
    }
}
