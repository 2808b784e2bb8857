/*
 * A wizard page that chooses the archive password mode through three radio buttons, stored in
 * Global.gUsePassword: 1 for no password, 2 for the old password and 3 for a new password. Only
 * mode 3 enables the input panel.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Wizard;

namespace Mibelix.Banco.Archiv {
    public partial class Passwort : MibelixWizardPage {
        public Passwort() {
            InitializeComponent();
        }

        public Grid GetGrid() {
            return grd;
        }

        public override Boolean OnLoad() {
            return true;
        }

        public override Boolean Plausi() {
            // Only a new password is validated: it must be non-empty and typed the same way twice.
            if (Global.gUsePassword > 2) { // neues Passwort eingeben
                if (Pass1.Password.Length < 1) {
                    MessageBox.Show("bitte geben Sie ein Passwort ein!", "Passwort", 
                        MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return false;
                }
                
                if (Pass1.Password != Pass2.Password) {
                    MessageBox.Show("Die beiden Passwörter stimmen nicht überein!", "Passwort", 
                        MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return false;
                }
            }
            // This runs in every mode, so whatever is in Pass1 is stored even while the panel is
            // disabled.
            Global.gPassword = Pass1.Password;
            return true;
        }

        public String GetPassword() {
            return Pass1.Password;
        }

        private void rbNoPassword_Checked(object sender, RoutedEventArgs e) {
            // While Global.gfrm is null, the handler changes neither the panel nor the mode.
            if (Global.gfrm == null)
                return;
            spPassword.IsEnabled = false;
            Global.gUsePassword = 1;
        }

        private void rbOldPassword_Checked(object sender, RoutedEventArgs e) {
            if (Global.gfrm == null)
                return;
            spPassword.IsEnabled = false;
            Global.gUsePassword = 2;
        }

        private void rbNewPassword_Checked(object sender, RoutedEventArgs e) {
            if (Global.gfrm == null)
                return;
            spPassword.IsEnabled = true;
            Global.gUsePassword = 3;
        }
    }
}
