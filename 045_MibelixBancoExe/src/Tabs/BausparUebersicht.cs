using Mibelix.Banco.Wizard;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Exe.Forms;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Exe.Tabs
{
    /// <summary>
    /// Überblick Bauspardarlehen anzeigen
    /// </summary>
    public partial class BausparUebersicht : MibelixWizardPage
    {
        /// <summary>
        /// Konstruktor der Klasse
        /// </summary>
        public BausparUebersicht()
        {
            InitializeComponent();
            // The rows are filled once, from the account that is active when the page is built. A
            // later change of account is not reflected here.
            zeigeUebersicht();
        }

        /// <summary>
        /// Set by the owner after construction. While it is null, the refresh link does nothing.
        /// </summary>
        public frmKontoBauspar BausparForm;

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
        /// die Grunddaten anzeigen
        /// </summary>
        private void zeigeUebersicht()
        {
            KontoDaten Konto = User.AktivKonto;

            // The grid is set up and emptied before any rows are added.
            this.grdDaten.Init(Grids.MibelixGridBase.eModus.Details);
            grdDaten.Clear();

            // With no active account the grid is still bound, just without rows.
            if (Konto != null)
            {
                clsGrid.AddGridRow(grdDaten, "Vertragsnummer", Konto.KontoNummer);
                clsGrid.AddGridRow(grdDaten, "Kontoname", Konto.KontoName);
                clsGrid.AddGridRow(grdDaten, "Konto-Inhaber", Konto.Inhaber);
            }

            grdDaten.SetItemSource(false);
        }
        #endregion

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            if (BausparForm != null)
            {
                // Refreshes the owning form. This page's own rows are only filled in the
                // constructor.
                BausparForm.Refresh();
            }
        }
    }
}
