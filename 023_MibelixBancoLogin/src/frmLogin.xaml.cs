/*
 * A WPF login dialog lists the known users and checks the selected user's database file and
 * password state. On success it stores that user in User and closes. Picking a user runs
 * ShowSelectedUser, which checks the file, and then PasswordExists, which shows either the
 * password box or the auto-login checkbox. Login is reached from the Ok button or from a
 * two-second timer tick when auto-login is checked. Callers read Cancel and User after the window
 * closes to tell a cancelled login from a completed one.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Mibelix.Banco.Option;

namespace Mibelix.Banco.Login
{
    /// <summary>
    /// Interaktionslogik für frmLogin.xaml
    /// </summary>
    public partial class LoginWindow : Window
    {
        /// <summary>
        /// One-shot delay for auto-login: Window_Loaded or a click on the checkbox starts it, and
        /// the first tick stops it, so Login runs at most once per start, two seconds later.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer mTimer = new System.Windows.Threading.DispatcherTimer();
        /// <summary>
        /// Set only while CheckCapsLock shows the warning, so that the next key press hides it
        /// exactly once.
        /// </summary>
        private bool mbCapsLockWarn = false;
        /// <summary>
        /// In backup mode Ok stays enabled for missing or damaged databases and the DbNotFound
        /// dialog is skipped; the flag is also passed to Procs.PasswordExists.
        /// </summary>
        private bool mbFromBackup = false;

        /// <summary>
        /// Becomes true only through the Cancel button, which also clears User.
        /// </summary>
        public bool Cancel;

        public LoginWindow(bool fromBackup, bool fromApi)
        {
            this.InitializeComponent();

            this.Owner = Global.Owner;
            this.mbFromBackup = fromBackup;

            // The list is filled before the timer is wired, so the selected user's controls are
            // set before Window_Loaded reads txtPwd visibility.
            this.ShowUsers();
            Procs.CommRegState();
            this.lblHeader.Content = Procs.CommRegDaten;
            this.Cancel = false;

            // Only wired and timed here; nothing starts the timer until Window_Loaded or
            // chkAutoLogin_Click.
            mTimer.Tick += new EventHandler(dispatcherTimer_Tick);
            mTimer.Interval = new TimeSpan(0, 0, 2);

            // Without images, or when opened from the API, the toolbar with New and Edit is hidden
            // entirely.
            if (fromApi)
            {
                this.toolBarTray.Visibility = Visibility.Hidden;
            }
            else
            {
                if (Global.Images == null)
                {
                    this.toolBarTray.Visibility = Visibility.Hidden;
                }
                else
                {
                    this.imgNeu.Source = Global.Images.ToolbarByName("benutzer+").Image;
                    this.imgEdit.Source = Global.Images.ToolbarByName("benutzer").Image;
                }
            }
        }

        /// <summary>
        /// Stays null until Login succeeds.
        /// </summary>
        public UserData User { get; set; }

        /// <summary>
        /// Rebinds the combo to UserList.Items and selects the last user whose Aktiv flag is set,
        /// because the loop does not stop at the first match. If no user is selected, the first
        /// entry is chosen. Errors are only shown in a message box.
        /// </summary>
        private void ShowUsers()
        {
            try
            {
                // Clearing ItemsSource first makes the combo reload its items even when
                // UserList.Items is the same collection instance as before.
                this.cboUser.ItemsSource = null;
                this.cboUser.ItemsSource = UserList.Items;

                UserData usr = null;
                foreach (UserData ur in UserList.Items)
                {
                    if (ur.Aktiv) { usr = ur; }
                }
                if (usr != null) this.cboUser.SelectedItem = usr;
                if (this.cboUser.SelectedIndex < 0) this.cboUser.SelectedIndex = 0;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "MibelixLogin.ShowUser");
            }
        }

        /// <summary>
        /// Runs after ShowSelectedUser has reset the controls. A typed password never carries over
        /// to another user. Setting IsChecked here does not raise chkAutoLogin_Click, so the stored
        /// flag is kept, but a pending tick will not log in.
        /// </summary>
        private void cboUser_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.ShowSelectedUser();
            this.txtPwd.Password = "";
            this.chkAutoLogin.IsChecked = false;
        }

        private void cmdOk_Click(object sender, RoutedEventArgs e)
        {
            Log.Add("Login: Ok clicked");

            this.Login();
        }

        private void cmdCancel_Click(object sender, RoutedEventArgs e)
        {
            Log.Add("Login: Cancel clicked");
            Cancel = true;
            User = null;
            this.Close();
        }

        /// <summary>
        /// Gives three outcomes. If the database state is unknown, all input is hidden and Ok is
        /// disabled. If a password exists, the password box and reset link are shown. Otherwise the
        /// password box is hidden and auto-login is offered, unless bConnect marks the database as
        /// damaged.
        /// </summary>
        private void PasswordExists(UserData usr, bool ADO)
        {
            bool bConnect;
            bool bUnknown = false;

            bool bExists = Procs.PasswordExists(usr, mbFromBackup, out bConnect, out bUnknown);

            if (bUnknown)
            {
                this.lblPwd.Visibility = Visibility.Hidden;
                this.txtPwd.Visibility = Visibility.Hidden;
                this.lblHinweis.Visibility = Visibility.Visible;
                this.lblHinweis.Text = "Fehler beim Öffnen der Datenbank";
                this.chkAutoLogin.Visibility = Visibility.Collapsed;
                this.tbUser.Visibility = Visibility.Collapsed;
                this.cmdOk.IsEnabled = false;
            }
            else if (bExists)
            {
                this.lblPwd.Visibility = Visibility.Visible;
                this.txtPwd.Visibility = Visibility.Visible;
                this.txtPwd.IsEnabled = true;

                // HasPassword is written back onto the UserData, so later code sees the checked
                // state.
                usr.HasPassword = true;

                this.lblPwdReset.Visibility = Visibility.Visible;
                this.chkAutoLogin.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.lblPwd.Visibility = Visibility.Collapsed;
                this.txtPwd.Visibility = Visibility.Collapsed;
                usr.HasPassword = false;

                this.lblPwdReset.Visibility = Visibility.Collapsed;
                this.chkAutoLogin.Visibility = Visibility.Visible;

                // No password together with bConnect is shown as a damaged database, not as a
                // password-free login.
                if (bConnect)
                {
                    this.lblHinweis.Visibility = Visibility.Visible;
                    this.lblHinweis.Text = "Datenbank defekt:\n" + usr.DbPath;
                    this.chkAutoLogin.Visibility = Visibility.Collapsed;
                    this.tbUser.Visibility = Visibility.Collapsed;
                    // Ok stays usable only in backup mode, matching the missing-file branch in
                    // ShowSelectedUser.
                    this.cmdOk.IsEnabled = mbFromBackup;

                    if (!mbFromBackup)
                    {
                        // The argument true marks the damaged-database case; ShowSelectedUser
                        // passes false for a missing file.
                        DbNotFound dbNotFound = new DbNotFound(true);
                        dbNotFound.User = usr;
                        dbNotFound.ShowDialog();

                        // A successful dialog re-runs the whole check, which may open the dialog
                        // again if the database is still unusable. A deleted user only needs the
                        // list rebound.
                        if (dbNotFound.Result)
                        {
                            this.ShowSelectedUser();
                        }
                        else if (dbNotFound.Deleted)
                        {
                            this.cboUser.ItemsSource = null;
                            this.cboUser.ItemsSource = UserList.Items;
                        }
                    }
                }
            }
        }

        private bool OpenDB(Db.Connection db, string path, string pwd1, string pwd2)
        {
            bool result = false;

            if (db != null) db.Close();

            db = new Mibelix.Banco.Db.Connection(path, pwd1);
            switch (db.State())
            {
                case Db.Connection.dbResult.noob:
                    return false;
                case Db.Connection.dbResult.ok:
                    return true;
                case Db.Connection.dbResult.password:
                    break;
                default:
                    return false;
            }

            return result;
        }

        /// <summary>
        /// Checks in order whether the file exists, whether Procs.IsBancoDB accepts it, and then
        /// the password state. Only a file that exists reaches the restricted-user label and the
        /// Caps Lock check; a missing file returns early.
        /// </summary>
        private void ShowSelectedUser()
        {
            UserData usr = (UserData)this.cboUser.SelectedItem;
            if (usr == null) return; 

            Log.Add("Select in Combobox : " + usr.UserName);
            if (System.IO.File.Exists(usr.DbPath))
            {
                // Ok is enabled and the hint hidden first, so the later branches only need to
                // disable or show what applies.
                this.cmdOk.IsEnabled = true;
                this.lblHinweis.Visibility = Visibility.Hidden;
                if (Procs.IsBancoDB(usr.DbPath))
                {
                    this.PasswordExists(usr, false);
                }
                else
                {
                    MessageBox.Show("Die Datei ist keine gültige Datenbank:" + Environment.NewLine + usr.DbPath, "Datenbank", MessageBoxButton.OK, MessageBoxImage.Warning);
                    this.lblPwd.Visibility = Visibility.Hidden;
                    this.txtPwd.Visibility = Visibility.Hidden;
                    this.lblHinweis.Visibility = Visibility.Visible;
                    this.lblHinweis.Text = "Die Datei ist keine gültige Datenbank:" + Environment.NewLine + usr.DbPath;
                    this.chkAutoLogin.Visibility = Visibility.Collapsed;
                    this.tbUser.Visibility = Visibility.Collapsed;
                    this.cmdOk.IsEnabled = false;
                }

            }
            else
            {
                this.cmdOk.IsEnabled = mbFromBackup;
                this.lblPwd.Visibility = Visibility.Hidden;
                this.txtPwd.Visibility = Visibility.Hidden;
                this.lblHinweis.Visibility = Visibility.Visible;
                this.lblHinweis.Text = "Datenbank nicht gefunden:\n" + usr.DbPath;
                this.chkAutoLogin.Visibility = Visibility.Collapsed;
                this.tbUser.Visibility = Visibility.Collapsed;

                if (!mbFromBackup)
                {
                    // The argument false marks a missing file, which distinguishes it from the
                    // damaged case in PasswordExists.
                    DbNotFound dbNotFound = new DbNotFound(false);
                    dbNotFound.User = usr;
                    dbNotFound.ShowDialog();

                    if (dbNotFound.Result)
                    {
                        // Re-reads the possibly changed DbPath, so a path chosen in the dialog is
                        // checked from the start again.
                        this.ShowSelectedUser();
                    }
                    else if (dbNotFound.Deleted)
                    {
                        this.cboUser.ItemsSource = null;
                        this.cboUser.ItemsSource = UserList.Items;
                    }
                }

                return;
            }
            // The tbUser label is shown only for users with Eingeschr set.
            if (usr.Eingeschr) this.tbUser.Visibility = Visibility.Visible;
            else this.tbUser.Visibility = Visibility.Hidden;

            this.CheckCapsLock();
        }
        
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // A stored UserLoginNoPopup flag pre-checks auto-login and starts the timer. The tick
            // still logs in only if the checkbox is visible, which means the selected user has no
            // password.
            if (global::Mibelix.Banco.Option.BralaLia.GetFlag(BralaLia.mibelixFlags.UserLoginNoPopup))
            {
                this.chkAutoLogin.IsChecked = true;
                mTimer.Start();
            }

            this.Title = "Benutzer-Anmeldung " + BralaLia.GetSetting(BralaLia.mibelixSettings.DatenPfad);

            if (this.txtPwd.Visibility == Visibility.Visible)
            {
                this.txtPwd.SetFocus();
            }
        }

        private void cmdNew_Click(object sender, RoutedEventArgs e)
        {
            // Unchecked first so a pending tick cannot log in while the wizard is open.
            this.chkAutoLogin.IsChecked = false;
            if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.UserLoginNew, true))
            {
                Wizard wiz = new Wizard();
                wiz.ShowDialog();
                // After a successful wizard the user list is reloaded from storage, and the last
                // active user is selected, with the first entry as a fallback.
                if (wiz.Result)
                {
                    UserList.Fill();
                    this.ShowUsers();

                    foreach (UserData usr in UserList.Items)
                    {
                        if (usr.Aktiv)
                        {
                            this.cboUser.SelectedItem = usr;
                        }
                    }
                    if (this.cboUser.SelectedIndex < 0) this.cboUser.SelectedIndex = 0;
                }
            }
        }

        private void lnkPassword_Click(object sender, RoutedEventArgs e)
        {
            UserData usr = (UserData)this.cboUser.SelectedItem;

            // Checks in order: reset allowed for the database, registration state, a known DbId,
            // and then confirmation for restricted users. Each failing check ends the method with
            // its own message. An unregistered installation still opens PwdReset, flagged
            // NotRegistered.
            if (!usr.PwdResetAllowed)
            {
                MessageBox.Show("Für diese Datenbank wurde das Zurücksetzen des Passworts deaktiviert.", "Passwort vergessen", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else if (!Procs.CommRegOK)
            {
                PwdReset pwd = new PwdReset();
                pwd.User = usr;
                pwd.NotRegistered = true;
                pwd.ShowDialog();
            }
            else if (usr.DbId == 0)
            {
                MessageBox.Show("Diese Datenbank muss mindestens einmal mit MIBELIX-BanCo " + 10.ToString() + " geöffnet werden, um das Passwort zurücksetzen zu können.");
            }
            else
            {
                // For a user with Eingeschr set, the dialog only proceeds if the notice is
                // confirmed with OK.
                if (usr.Eingeschr)
                {
                    if (MessageBox.Show("Mit dieser Funktion kann nur das Admin-Passwort zurückgesetzt werden." + Environment.NewLine + "Wenn Sie das Passwort dieses Benutzers mit eingeschränkten Rechten vergessen haben kann der Admin dieses zurücksetzen.", "Passwort vergessen", MessageBoxButton.OKCancel, MessageBoxImage.Asterisk) == MessageBoxResult.Cancel)
                    {
                        return;
                    }
                }

                PwdReset pwd = new PwdReset();
                pwd.User = usr;
                pwd.ShowDialog();
            }
        }
        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            // Stopping first makes the timer fire once, even if Login leaves the window open.
            mTimer.Stop();

            // Visibility is checked as well as IsChecked, because the checkbox is collapsed for
            // users with a password or a broken database.
            if (this.chkAutoLogin.Visibility == Visibility.Visible && this.chkAutoLogin.IsChecked.Value)
            {
                this.Login();
            }
        }

        private void Login()
        {

            // With the password box shown, an empty entry is rejected before Procs.CheckPassword
            // runs. A wrong password clears the box so the next try starts empty. Without a
            // password box, Procs.CommRegDatum runs instead.
            UserData usr = (UserData)this.cboUser.SelectedItem;
            if (this.txtPwd.Visibility == Visibility.Visible)
            {
                if (this.txtPwd.Password.Length == 0)
                {
                    Log.Add("Passwort leer");
                    MessageBox.Show("Bitte geben Sie das Passwort ein", "Passwort", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    this.txtPwd.SetFocus();
                    return;
                }

                // usr is passed by ref, so the object used below may be the one
                // Procs.CheckPassword returns.
                if (!Procs.CheckPassword(ref usr, this.txtPwd.Password))
                {
                    Log.Add("Passwort falsch");
                    MessageBox.Show("Das eingegebene Passwort ist falsch", "Passwort", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    this.txtPwd.Password = "";
                    this.txtPwd.SetFocus();
                    return;
                }
            }
            else
            {
                Procs.CommRegDatum(usr);
            }

            string dbPath = usr.DbPath;
            // The window closes only if Procs.CheckIsOldDb returns true. It may rewrite dbPath,
            // and the rewritten path is stored on the user. If it returns false, the dialog stays
            // open and User stays null.
            if (Procs.CheckIsOldDb(ref dbPath, usr.UserID))
            {
                usr.DbPath = dbPath;
                this.User = usr;
                // Makes the user who logged in the active user, so ShowUsers selects them on the
                // next start.
                if (!this.User.Aktiv) UserList.SetAktiv(this.User);
                this.Close();
            }
        }

        private void chkAutoLogin_Click(object sender, RoutedEventArgs e)
        {
            // Click fires only for user clicks, so the stored flag changes only here, never
            // through code that sets IsChecked.
            global::Mibelix.Banco.Option.BralaLia.SetFlag(BralaLia.mibelixFlags.UserLoginNoPopup, this.chkAutoLogin.IsChecked.Value);
            if (this.chkAutoLogin.IsChecked.Value)
            {
                mTimer.Start();
            }
            else
            {
                mTimer.Stop();
            }
        }

        private void cboUser_DropDownOpened(object sender, EventArgs e)
        {
            // Opening the list cancels auto-login, so the pending tick cannot log in the user
            // shown before the change.
            if (this.chkAutoLogin.Visibility == Visibility.Visible) this.chkAutoLogin.IsChecked = false;
        }

        private void CheckCapsLock()
        {
            // The warning is shown only when there is a password box to type into.
            this.tbCapsLock.Visibility = Visibility.Collapsed;
            if (this.txtPwd.Visibility == Visibility.Visible)
            {
                if (System.Windows.Input.Keyboard.IsKeyToggled(Key.CapsLock))
                {
                    this.tbCapsLock.Visibility = Visibility.Visible;
                    this.mbCapsLockWarn = true;
                }
            }
        }

        private void Window_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Any key hides a shown warning once; only the Caps Lock key re-checks the state.
            if (this.mbCapsLockWarn)
            {
                this.tbCapsLock.Visibility = Visibility.Collapsed;
                this.mbCapsLockWarn = false;
            }

            if (e.Key == Key.CapsLock)
            {
                this.CheckCapsLock();
            }
        }

        private void cmdEdit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // ok stays true only when the password box is visible and left blank. A correct
                // password, or a user with no password box, sets it to false. A wrong password
                // ends the method without editing.
                bool ok = true;
                this.chkAutoLogin.IsChecked = false;

                UserData usr = (UserData)this.cboUser.SelectedItem;
                if (this.txtPwd.IsVisible)
                {
                    if (!String.IsNullOrWhiteSpace(this.txtPwd.Password))
                    {
                        if (!Procs.CheckPassword(ref usr, this.txtPwd.Password))
                        {
                            MessageBox.Show("Das eingegebene Passwort war falsch.", "Daten ändern");
                            return;
                        }
                        ok = false;
                    }
                }
                else
                {
                    ok = false;
                    this.txtPwd.Password = "";
                }

                // The password is passed by ref. The value returned by Procs.EditUser is put back
                // into the box after the list has been rebound, and the selected user is then
                // checked again.
                string sPwd = this.txtPwd.Password;
                Procs.EditUser(usr, ok, ref sPwd);
                UserList.Fill();

                this.ShowUsers();
                this.txtPwd.Password = sPwd;
                this.ShowSelectedUser();
            }

            catch (Exception ex)
            {
                // Any failure while editing or reloading is shown in full in a message box, and
                // the dialog stays open.
                MessageBox.Show(ex.ToString(), "Daten ändern");
            }
        }
    }
}
