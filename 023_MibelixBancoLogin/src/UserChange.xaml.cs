/*
 * Window for switching to another stored user or, when built with deleteUser, for removing one.
 * The constructor fills the combo box, from all users when coming from the demo or otherwise from
 * the switch list, and preselects the active user. Every selection change runs ShowSelectedUser,
 * which decides which password, note and user labels show and records on the chosen UserData
 * whether a password exists. OK then either logs in or deletes, both gated by CheckPassword, which
 * only checks when the password field is visible. The caller reads User afterwards; it stays null
 * on cancel or when the window is closed without OK.
 */
using System;

using Mibelix.Banco;
using Mibelix.Banco.Db;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using Mibelix.Banco.Controls;

namespace Mibelix.Banco.Login
{
    /// <summary>
    /// Interaction logic for frmUserChange.xaml
    /// </summary>
    public partial class UserChange : System.Windows.Window
    {
        /// <summary>
        /// Set once in the constructor; switches OK from login to delete and lets a missing
        /// database still be selected for deletion.
        /// </summary>
        private bool DeleteUser;

        public UserChange(bool fromDemo, bool deleteUser)
        {
            InitializeComponent();
            Owner = Mibelix.Banco.Login.Global.Owner;
            ShowUsers(fromDemo);
            // CommRegState runs first so CommRegDaten is ready for the header.
            Procs.CommRegState();
            lblHeader.Content = Procs.CommRegDaten;
            DeleteUser = deleteUser;
            if (deleteUser)
            {
                Title = "Benutzer löschen";
                myTitel.Text = "Bitte wählen Sie den Benutzer, der gelöscht werden soll.\nDer aktuelle Benutzer kann nicht gelöscht werden.";
            }
        }

        public UserData User { get; set; }

        private void ShowUsers(bool fromDemo)
        {
            
            try
            {
                UserData currentUser = null;
                // The switch list is refilled every time, even when the demo path shows
                // UserList.Items instead.
                UserList.FillWechselList();
                cboUser.ItemsSource = null;
                if (fromDemo) cboUser.ItemsSource = Mibelix.Banco.Login.UserList.Items;
                else cboUser.ItemsSource = Mibelix.Banco.Login.UserList.WechselList;
                // If several users are flagged active the last one wins; with none, the first
                // entry is selected. Setting the selection raises SelectionChanged and so runs
                // ShowSelectedUser.
                foreach (UserData usr in cboUser.ItemsSource)
                {
                    if (usr.Aktiv)
                    {
                        currentUser = usr;
                    }
                }
                if (currentUser != null) cboUser.SelectedItem = currentUser;
                else cboUser.SelectedIndex = 0;
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message, "MibelixLogin.ShowUser");
            }
        }

        private void cboUser_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            ShowSelectedUser();
            // Clearing here means a password typed for one user is never checked against another.
            txtPwd.Password = "";
        }

        private void cmdOk_Click(object sender, RoutedEventArgs e)
        {
            if (DeleteUser)
            {
                Delete();
                return;
            }
            Login();
        }

        private void cmdCancel_Click(object sender, RoutedEventArgs e)
        {
            User = null;
            Close();
        }

        /// <summary>
        /// Shows the password field only when the user's database has a password, and stores that
        /// answer in usr.HasPassword.
        /// </summary>
        private void PasswordExists(UserData usr, bool ADO)
        {
            bool passwordExists = Procs.PasswordExists(usr);

            if (passwordExists)
            {
                lblPwd.Visibility = Visibility.Visible;
                txtPwd.Visibility = Visibility.Visible;
                txtPwd.IsEnabled = true;
                usr.HasPassword = true;
            }
            else
            {
                lblPwd.Visibility = Visibility.Collapsed;
                txtPwd.Visibility = Visibility.Collapsed;
                usr.HasPassword = false;
            }
        }

        private void ShowSelectedUser()
        {
            UserData usr = (UserData)cboUser.SelectedItem;

            if (usr == null) return;

            // Re-enabled on each change because a previous selection with a missing file may have
            // disabled it.
            cmdOk.IsEnabled = true;

            if (File.Exists(usr.DbPath))
            {
                lblHinweis.Visibility = Visibility.Collapsed;
                if (Procs.IsBancoDB(usr.DbPath))
                {
                    PasswordExists(usr, false);
                }
                else
                {
                    PasswordExists(usr, true);
                }

                if (usr.Eingeschr)
                {
                    // An unrestricted active user deleting a restricted entry on the same database
                    // gets an explanatory note and no password field, so CheckPassword passes
                    // without input.
                    if (DeleteUser && (Mibelix.Banco.Login.UserList.ActiveUser != null) && !Mibelix.Banco.Login.UserList.ActiveUser.Eingeschr && usr.DbPath == Mibelix.Banco.Login.UserList.ActiveUser.DbPath)
                    {
                        lblHinweis.Visibility = Visibility.Visible;
                        lblHinweis.Text = "Hiermit wird der Eintrag für diesen Benutzer im Anmelde-Fenster durch diesen Administrator gelöscht. Der Benutzer wird dadurch nicht in der Rechte-Verwaltung gelöscht.";
                        lblPwd.Visibility = Visibility.Collapsed;
                        txtPwd.Visibility = Visibility.Collapsed;
                    }
                    lblUser.Visibility = Visibility.Visible;

                }
                else lblUser.Visibility = Visibility.Collapsed;
            }
            else
            {
                // A missing database blocks login but not deletion; hiding the password field lets
                // CheckPassword succeed so the stale entry can still be removed.
                if (!DeleteUser) cmdOk.IsEnabled = false;
                lblPwd.Visibility = Visibility.Collapsed;
                txtPwd.Visibility = Visibility.Collapsed;
                lblHinweis.Visibility = Visibility.Visible;
                lblHinweis.Text = "Datenbank nicht gefunden:\n" + usr.DbPath;
                lblUser.Visibility = Visibility.Collapsed;
            }
        }

        private void Login()
        {
            if (CheckPassword())
            {
                User = (UserData)cboUser.SelectedItem;
                // SetAktiv is called only when the chosen user isn't already the active one.
                if (!User.Aktiv) Mibelix.Banco.Login.UserList.SetAktiv(User);
                Close();
            }
        }

        private bool CheckPassword()
        {
            UserData currentUser = (UserData)cboUser.SelectedItem;
            // Visibility, set by ShowSelectedUser, is the sole switch: a hidden field means no
            // password check at all.
            if (txtPwd.Visibility == Visibility.Visible)
            {
                if (txtPwd.Password.Length == 0)
                {
                    MessageBox.Show("Bitte geben Sie das Passwort ein", Title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtPwd.Focus();
                    return false;
                }

                // currentUser goes by reference to Procs.CheckPassword; only the bool result is
                // used here, and a wrong password clears the box.
                if (!Procs.CheckPassword(ref currentUser, txtPwd.Password))
                {
                    MessageBox.Show("Das eingegebene Passwort ist falsch", Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                    txtPwd.Password = "";
                    txtPwd.Focus();
                    return false;
                }
            }
            return true;
        }

        private void Delete()
        {
            UserData currentUser = (UserData)cboUser.SelectedItem;

            // The active user is refused before any password check.
            if (currentUser.Aktiv)
            {
                MessageBox.Show("Der aktuelle Benutzer kann hier nicht gelöscht werden.\nUm diesen zu löschen beenden Sie MIBELIX-BanCo und starten Sie es neu. Wählen Sie dann im Anmelde-Fenster ...");
            }
            else
            {
                if (CheckPassword())
                {
                    User = (UserData)cboUser.SelectedItem;

                    if (MessageBox.Show("Möchten Sie den Benutzer " + currentUser.UserName + " wirklich löschen?",
                                        "Benutzer löschen", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                    {
                        // The list entry is removed first; deleting the database file is then
                        // offered only for unrestricted users whose file exists, so a restricted
                        // user's database is never offered.
                        UserList.Delete(User.UserID);

                        if (!User.Eingeschr && File.Exists(User.DbPath))
                        {
                            // For an SQL Server entry the local path is a control file, so
                            // deleting it leaves the server database in place, as the prompt says.
                            if (Procs.IsSQLServer(User.DbPath))
                            {
                                if (MessageBox.Show("Möchten Sie auch die zugehörige SQL-Server-Steuerdatei löschen?\n\n"
                                                    + User.DbPath + "\n\nDie Datenbank auf dem SQL-Server wird dadurch nicht gelöscht.", "Benutzer löschen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                                {
                                    File.Delete(User.DbPath);
                                }
                            }
                            else
                            {
                                if (MessageBox.Show("Möchten Sie auch die zugehörige Datenbank\n" + User.DbPath +
                                                    "\nmit allen Daten (Konten, Umsätze) dieses Benutzers löschen?", "Benutzer löschen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                                {
                                    File.Delete(User.DbPath);
                                }
                            }
                        }
                        // Closes whatever the file questions were answered; declining the first
                        // question keeps the window open with User already set.
                        Close();
                    }
                }
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Focus starts on the password box even when it is hidden.
            txtPwd.SetFocus();
        }
    }
}
