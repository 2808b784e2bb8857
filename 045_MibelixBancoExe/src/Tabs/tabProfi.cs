using Mibelix.Banco.Wizard;
using System.Windows;
using System.Windows.Controls;

namespace Mibelix.Banco.Exe.Tabs
{
    /// <summary>
    /// Seite mit starrten Daten zum unternehmen
    /// </summary>
    public partial class TabProfi : MibelixWizardPage
    {
        /// <summary>
        /// Konstruktor der Klasse
        /// </summary>
        public TabProfi()
        {
            InitializeComponent();
        }

        /// <summary>
        /// das Grid zurückgeben, das als Container verwendet wird.
        /// </summary>
        /// <returns>MibelixGrid-Control</returns>
        public Grid GetGrid()
        {
            // Returns the outer container grd.
            return grd;
        }

        /// <summary>
        /// Wird aufgerufen, wenn das TabSheet angezeigt wird.
        /// </summary>
        /// <returns>TRUE, wenn es angezeigt werden soll, sonst FALSE.</returns>
        public override bool OnLoad()
        {
            // A static information page, so it is always shown.
            return true;
        }

        /// <summary>
        /// Plausibilitäten innerhalb der TabSheets durchführen.
        /// </summary>
        /// <returns>TRUE, wenn alle Plausibilitätsprüfungen erfolgreich verlaufen sind,
        /// ansonsten I'm Fehlerfall FALSE.</returns>
        public override bool Plausi()
        {
            // The page has no input, so the check never fails.
            return true;
        }

        #region ditverse Methoden

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // Opens the Neuerungen view through Global. The page keeps no state of its own.
            Global.ZeigeNeuerungen();
        }
        #endregion
    }
}
