/*
 * First page of the export wizard. Its radio buttons choose what is exported. Each Checked handler
 * stores the export kind, data source and path setting in Global and, when Global.gfrmExport is
 * set, has that window update the path and rebuild its pages. EnableExports and EnableAutoExport
 * switch the buttons on or off through BralaLia.IsAllowed checks, and EnableAutoExport also
 * depends on whether a saved export exists.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Option;
using Mibelix.Banco.Wizard;

namespace Mibelix.Banco.Export
{
    /// <summary>
    /// Erste Seite des Export-Assistenten: Auswahl, was exportiert wird.
    /// </summary>
    public partial class Start : MibelixWizardPage
    {
        #region - init
        public Start()
        {
            InitializeComponent();
        }

        public Grid GetGrid()
        {
            return grd;
        }

        public override bool OnLoad()
        {
            return true;
        }

        public override bool Plausi()
        {
            return true;
        }
        #endregion

        #region - freischalten
        /// <summary>
        /// Schaltet die Exportarten nach der Lizenz frei.
        /// </summary>
        public void EnableExports()
        {
            // Each radio button follows one permission. The recipient export depends on ExportAll
            // rather than on a recipient-specific function.
            rbUms.IsEnabled = BralaLia.IsAllowed(BralaLia.mibelixFunctions.ExportUmsaetze, false);
            rbEmpf.IsEnabled = BralaLia.IsAllowed(BralaLia.mibelixFunctions.ExportAll, false);
            rbDepot.IsEnabled = BralaLia.IsAllowed(BralaLia.mibelixFunctions.DepotShow, false);
            rbKat.IsEnabled = BralaLia.IsAllowed(BralaLia.mibelixFunctions.Kategorien, false);
            rbAccess.IsEnabled = BralaLia.IsAllowed(BralaLia.mibelixFunctions.ExportADO, false);
        }

        /// <summary>
        /// Gespeicherte und automatische Exporte gibt es nur, wenn ein Export gespeichert ist.
        /// </summary>
        public void EnableAutoExport(bool b)
        {
            rbGesp.IsEnabled = b;
            // Automatic export needs both a saved export (b) and ExportAdvanced. The
            // non-short-circuit & evaluates IsAllowed even when b is false.
            rbAuto.IsEnabled = b & BralaLia.IsAllowed(BralaLia.mibelixFunctions.ExportAdvanced, false);
        }
        #endregion

        #region - aktualisieren
        /// <summary>
        /// Merkt die Exportart und baut die Seiten des Assistenten neu auf (erst wenn das Fenster steht).
        /// </summary>
        private void SetExport(Global.eExport eExp, Global.eDaten eDat, BralaLia.mibelixSettings ePfad)
        {
            // Global is written before the window is told, so SetExportPath and SetExport see the
            // new kind, data source and path flag.
            Global.gExport = eExp;
            Global.gDaten = eDat;
            Global.gBancoPathFlag = ePfad;
            if (Global.gfrmExport != null)
            {
                Global.gfrmExport.SetExportPath();
                Global.gfrmExport.SetExport();
            }
        }

        private void rbUms_Checked(object sender, RoutedEventArgs e)
        {
            SetExport(Global.eExport.Umsätze, Global.eDaten.dUMS, BralaLia.mibelixSettings.optExpPath);
        }

        private void rbEmpf_Checked(object sender, RoutedEventArgs e)
        {
            SetExport(Global.eExport.Empfänger, Global.eDaten.dEMP, BralaLia.mibelixSettings.optExpPath);
        }

        private void rbDepot_Checked(object sender, RoutedEventArgs e)
        {
            // The depot export uses the dUMS data source but its own depot path setting.
            SetExport(Global.eExport.Depot, Global.eDaten.dUMS, BralaLia.mibelixSettings.optDepotPath);
        }

        private void rbKat_Checked(object sender, RoutedEventArgs e)
        {
            SetExport(Global.eExport.Kategorien, Global.eDaten.dKAT, BralaLia.mibelixSettings.optExpPath);
        }

        private void rbAccess_Checked(object sender, RoutedEventArgs e)
        {
            // The Access export also uses the dUMS data source, paired with the ADO path setting.
            SetExport(Global.eExport.Access, Global.eDaten.dUMS, BralaLia.mibelixSettings.optADOPath);
        }

        private void rbGesp_Checked(object sender, RoutedEventArgs e)
        {
            // Saved and automatic exports change only the export kind and keep the current gDaten
            // and path flag, so both carry over whatever the previously chosen kind set.
            SetExport(Global.eExport.Gespeichert, Global.gDaten, Global.gBancoPathFlag);
        }

        private void rbAuto_Checked(object sender, RoutedEventArgs e)
        {
            SetExport(Global.eExport.Auto, Global.gDaten, Global.gBancoPathFlag);
        }
        #endregion
    }
}
