using Mibelix.Banco.Wizard;
using System.Windows.Controls;

namespace Mibelix.Banco.Exe.Tabs
{
    /// <summary>
    /// Willkommensseite beim Programmaufruf
    /// </summary>
    public partial class TabWillkommen : MibelixWizardPage
    {
        /// <summary>
        /// Konstruktor der Klasse
        /// </summary>
        public TabWillkommen()
        {
            InitializeComponent();
            // The title is built once at construction, so Global.ProgrammName must already be set.
            // A name "X" gives "Herzlich Willkommen zu X".
            this.header.Title = "Herzlich Willkommen zu " + Global.ProgrammName;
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
            // The welcome page is always shown.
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
    }
}
