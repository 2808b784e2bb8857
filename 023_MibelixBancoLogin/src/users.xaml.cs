/*
 * Wizard page for joining an existing database that already contains users. The caller must set
 * User before OnLoad, which fills the user combo from User.DbPath. Plausi acts on the selected
 * option. Admin checks the password and adds a user. A restricted user must pass CheckBenutzerPwd.
 * The third option adds a database user with the next free ID.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using static Mibelix.Banco.Option.BralaLia;

namespace Mibelix.Banco.Login
{
    public partial class Users : Banco.Wizard.MibelixWizardPage
    {
        public UserData User { get; set; }

        public Users()
        {
            InitializeComponent();
            // The rights check only changes the prompt text; the options stay available either
            // way.
            bool isAllowed = BralaLia.IsAllowed(BralaLia.mibelixFunctions.UserRights, false);
            if (isAllowed)
                lblUser.Content = "Bitte wählen Sie:";
            else
                lblUser.Content = "Um Benutzer mit eingeschränkten Rechten zu verwenden benötigen Sie die Business-Version!";
        }

        public System.Windows.Controls.Grid GetGrid()
        {
            return grd;
        }


        public override bool OnLoad() {
            // fülle nun die Eingabe-Combobox
            Procs.FillBenutzer(User.DbPath, cboUser.Items);
            // The open-all option stays available only when the database lists at least one user,
            // and the first user is preselected.
            if (cboUser.Items.Count > 0) {
                cboUser.SelectedIndex = 0;
                optOpenAll.IsEnabled = true;
            }
            else {
                optOpenAll.IsEnabled = false;
            }



            return true;
        }

        public override bool Plausi()
        {
            if (optAdmin.IsChecked.Value) {
                // Copied to a local because a property cannot be passed by ref, so a reference
                // replaced by CheckPwdAndAddUser does not reach User.
                UserData user = User;
                if (Procs.CheckPwdAndAddUser(ref user)) {
                    return true;
                }
            }
            else if (optUser.IsChecked.Value) {
                // The name is set first because CheckBenutzerPwd receives the whole User object.
                User.UserName = cboUser.Text;
                if (Procs.CheckBenutzerPwd(User, txtUserPwd.Password)) {
                    // Registered with the next free ID and the extra true flag; a wrong password
                    // skips this and shows the message below.
                    Procs.AddUser(UserList.MaxID + 1, cboUser.Text, User.DbPath, User.IniFile, true);

                    return true;
                }
                MessageBox.Show("Das Passwort für diesen Benutzer mit eingeschränkten Rechten ist falsch!");
            }
            else {
                // Reached for the open-all option or when no option is checked.
                return Procs.AddDBUser(UserList.MaxID + 1, cboUser.Text, User.DbPath, User.IniFile);
            }
            return false;
        }

        private void optUser_Checked(object sender, RoutedEventArgs e) {
            spUser.IsEnabled = true;
        }

        private void optAdmin_Checked(object sender, RoutedEventArgs e) {
            try {
                // The null check covers Checked firing while InitializeComponent is still building
                // the page, before spUser is assigned.
                if (spUser!=null) spUser.IsEnabled = false;
            }
            catch (Exception) {
                
            }
        }

        private void optOpenAll_Checked(object sender, RoutedEventArgs e) {
            try {
                if (spUser != null) spUser.IsEnabled = false;
            }
            catch (Exception) {
                
            }
        }

    }
}
