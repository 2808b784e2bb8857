using Mibelix.Banco.Wizard;
using System.Windows;
using System.Windows.Controls;

namespace Mibelix.Banco.Exe.Tabs
{
    /// <summary>
    /// Grunddaten des Bauspardarlehen anzeigen
    /// </summary>
    public partial class BausparKredit : MibelixWizardPage
    {
        /// <summary>
        /// Konstruktor der Klasse
        /// </summary>
        public BausparKredit(clsBausparDaten daten)
        {
            // grdDaten must exist before zeigeDetails fills it. daten must not be null.
            InitializeComponent();

            daten.zeigeDetails(grdDaten);
        }

        /// <summary>
        /// das Grid zurückgeben, das als Container verwendet wird.
        /// </summary>
        /// <returns>MibelixGrid-Control</returns>
        public Grid GetGrid()
        {
            // Returns the outer container grd, not grdDaten.
            return grd;
        }

        /// <summary>
        /// Wird aufgerufen, wenn das TabSheet angezeigt wird.
        /// </summary>
        /// <returns>TRUE, wenn es angezeigt werden soll, sonst FALSE.</returns>
        public override bool OnLoad()
        {
            // A display-only page, so it is always shown.
            return true;
        }

        /// <summary>
        /// Plausibilitäten innerhalb der TabSheets durchführen.
        /// </summary>
        /// <returns>TRUE, wenn alle Plausibilitätsprüfungen erfolgreich verlaufen sind,
        /// ansonsten I'm Fehlerfall FALSE.</returns>
        public override bool Plausi()
        {
            // There is nothing to validate, so this never fails.
            return true;
        }
    }
}
