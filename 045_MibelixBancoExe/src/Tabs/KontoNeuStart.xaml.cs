/*
 * First wizard page for creating an account, where the user picks online or offline. Checking
 * either radio button removes every wizard page after the first and appends the page for that
 * choice. OnLoad checks rbOnline, so the online page is added as soon as the page loads. Plausi
 * lets the offline choice continue only when BralaLia.IsAllowed grants AfNoPlugIn.
 */
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Wizard;
using Mibelix.Banco.Option;

namespace Mibelix.Banco.Exe.Tabs {
    /// <summary>
    /// Interaction logic for KontoNeuStart.xaml
    /// </summary>
    public partial class KontoNeuStart : MibelixWizardPage {
        private Wizard.MibelixWizard Wizard;
        public KontoNeuStart(MibelixWizard wiz) {
            InitializeComponent();
            this.Wizard = wiz;
        }

        public Grid GetGrid() {
            return grd;
        }

        #region Initialisierung
        public override bool OnLoad() {
            rbOnline.IsChecked = true;
            return true;
        }

        public override bool Plausi() {
            // Online always passes; offline depends on the AfNoPlugIn check.
            if (rbOffline.IsChecked.Value)
                return BralaLia.IsAllowed(BralaLia.mibelixFunctions.AfNoPlugIn, true);
            else
                return true;
        }
        #endregion

        private void rbOffline_Checked(object sender, System.Windows.RoutedEventArgs e) {
            // Wizard is assigned only after InitializeComponent, so a Checked event raised during
            // it finds null and is ignored.
            if (this.Wizard != null) {
                this.Wizard.RemoveAllButFirstPage();
                this.Wizard.AddPage("Offline-Konto-Typ", Forms.frmKontoNeu.tabOfflineTyp,"");
            }
        }

        private void rbOnline_Checked(object sender, System.Windows.RoutedEventArgs e) {
            if (this.Wizard != null) {

                this.Wizard.RemoveAllButFirstPage();
                this.Wizard.AddPage("Online-Konto", Forms.frmKontoNeu.tabOnline,"");
            }
        }
    }
}
