using Mibelix.Banco.Controls;
using Mibelix.Banco.Option;
using Mibelix.Banco.Wizard;
using System.Windows;
using System.Windows.Controls;

namespace Mibelix.Banco.Exe.Tabs
{
    /// <summary>
    /// Willkommensseite beim Programmaufruf
    /// </summary>
    public partial class TabUebersicht : MibelixWizardPage
    {
        /// <summary>
        /// Konstruktor der Klasse
        /// </summary>
        public TabUebersicht()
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
            // The overview page is always shown.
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

        #region Events

        /// <summary>
        /// One signature serves both buttons: true for Ja, false for Nein.
        /// </summary>
        public delegate void DelButtonClick(bool ja);

        /// <summary>
        /// The page itself does nothing on Ja or Nein. The subscriber decides what follows.
        /// </summary>
        public event DelButtonClick ButtonClick;

        private void btnJa_Click(object sender, RoutedEventArgs e)
        {
            // Without a subscriber the click has no effect.
            if (ButtonClick != null)
            {
                ButtonClick(true);
            }
        }

        private void btnNein_Click(object sender, RoutedEventArgs e)
        {
            if (ButtonClick != null)
            {
                ButtonClick(false);
            }
        }


        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // Shows updates, whereas the other welcome pages link to Neuerungen.
            Global.ZeigeUpdates();
        }
        #endregion
    }
}
