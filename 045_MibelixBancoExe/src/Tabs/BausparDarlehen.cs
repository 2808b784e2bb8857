using Mibelix.Banco.Wizard;
using System.Windows;
using System.Windows.Controls;

namespace Mibelix.Banco.Exe.Tabs
{
    /// <summary>
    /// Grunddaten der Bauspardarlehen anzeigen
    /// </summary>
    public partial class BausparDarlehen : MibelixWizardPage
    {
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

        /// <summary>
        /// Konstruktor der Klasse
        /// </summary>
        public BausparDarlehen(clsBausparDaten daten)
        {
            // zeigeDetails fills grdDaten, so it must come after InitializeComponent. daten is
            // dereferenced directly and must not be null.
            InitializeComponent();

            daten.zeigeDetails(grdDaten);
        }

        /// <summary>
        /// das Grid zurückgeben, das als Container verwendet wird.
        /// </summary>
        /// <returns>MibelixGrid-Control</returns>
        public Grid GetGrid()
        {
            // Returns the outer container grd, not the data grid grdDaten.
            return grd;
        }

        /// <summary>
        /// Wird aufgerufen, wenn das TabSheet angezeigt wird.
        /// </summary>
        /// <returns>TRUE, wenn es angezeigt werden soll, sonst FALSE.</returns>
        public override bool OnLoad()
        {
            // The page only displays contract data, so it is always shown.
            return true;
        }

        /// <summary>
        /// Plausibilitäten innerhalb der TabSheets durchführen.
        /// </summary>
        /// <returns>TRUE, wenn alle Plausibilitätsprüfungen erfolgreich verlaufen sind,
        /// ansonsten I'm Fehlerfall FALSE.</returns>
        public override bool Plausi()
        {
            // The page takes no input, so the check never fails.
            return true;
        }
    }
}
