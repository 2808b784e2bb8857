/*
 * Wizard page with one reset action. After a confirmation it deletes the current user's settings
 * file, tells the user to restart and raises CloseWizard so the host can close the wizard.
 */
namespace Mibelix.Banco.Option
{
    using System;
    using System.Windows;
    using Mibelix.Banco.Wizard;

    /// <summary>
    /// Interaction logic for reset.xaml
    /// </summary>
    public partial class Reset : MibelixWizardPage
    {
        #region closeWizardDele

        public delegate void CloseWizardDel();

        /// <summary>
        /// Raised only after a confirmed reset. The null check below makes it optional to
        /// subscribe.
        /// </summary>
        public event CloseWizardDel CloseWizard;

        #endregion
        public Reset()
        {
            InitializeComponent();
            ShowOptions();
        }

        public System.Windows.Controls.Grid GetGrid()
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

        /// <summary>
        /// Intentionally empty. The page needs no handling when the wizard moves back.
        /// </summary>
        public void OnWizardBackClick()
        {

        }

        public void OnWizardForwardClick()
        {

        }

        private void cmdReset_Click(object sender, RoutedEventArgs e)
        {
            // The default button is No, so pressing Enter does not reset.
            if (MessageBox.Show("Möchten Sie wirklich alle Einstellungen des aktuellen Benutzers zurücksetzen?", "Zurücksetzen",
                MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
            {
                try
                {
                    // Only the current user's file is deleted. Assigning the same name back makes
                    // BralaLia use that file again, since nothing was renamed.
                    string sFile = BralaLia.SettingsFile;
                    // File.Delete does not throw when the file is already gone, so a repeated
                    // reset goes straight to reassigning the name.
                    System.IO.File.Delete(sFile);
                    BralaLia.SettingsFile = sFile;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
                // This runs after the catch as well, so the restart notice and CloseWizard follow
                // even when the delete threw.
                MessageBox.Show("Die Einstellungen wurden zurückgesetzt. Sie müssen MIBELIX-BanCo neu starten, damit alle Änderungen wirksam werden.", "Einstellungen");

                if (CloseWizard != null)
                {
                    CloseWizard();
                }
            }
        }
        private void ShowOptions()
        {

            // The page only gets its header here. The reset button comes from the XAML.
            optReset.AddHeader("Einstellungen zurücksetzen");

        }
    }
}
