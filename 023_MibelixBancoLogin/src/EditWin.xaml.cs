/*
 * Shows one user entry (name, database path, options file, password-reset flag) in a WPF dialog
 * and lets it be viewed read-only, edited or deleted. Setting User fills the controls and disables
 * fields according to ShowOnly and the user's Eingeschr and IsAllDBUser flags. Because the setter
 * copies Pwd into both password boxes, Pwd and ShowOnly must be set before User. OK runs
 * CheckDaten, then EditUser, which writes the record and possibly changes the database password,
 * and only then copies the fields back into the UserData. Delete removes the entry from UserList,
 * can also delete the database file, and sets UserDeleted.
 */
using System;
using System.Windows;
using System.IO;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Microsoft.Win32;
using Mibelix.Banco;
using System.Windows.Input;
using System.Diagnostics;

namespace Mibelix.Banco.Login
{
    /// <summary>
    /// Interaction logic for EditWin.xaml
    /// </summary>
    public partial class EditWindow : Window
    {
        /// <summary>
        /// The User setter dereferences this field right away, so User must never be assigned null.
        /// </summary>
        private UserData mUser;

        public EditWindow()
        {
            InitializeComponent();
            this.Owner = Global.Owner;
        }

        public UserData User
        {
            get { return mUser; }
            set
            {
                // The setter reads ShowOnly and Pwd at this moment, so changing either afterwards
                // does not update the controls.
                mUser = value;
                txtUser.Text = mUser.UserName;
                txtDb.Text = mUser.DbPath;
                txtIni.Text = mUser.IniFile;
                chkPwdReset.IsChecked = mUser.PwdResetAllowed;

                txtPwd.Password = Pwd;
                txtPwd2.Password = Pwd;
                // ShowOnly disables every input and the OK button. Otherwise a user with Eingeschr
                // set only has the password boxes locked.
                if (ShowOnly)
                {
                    txtUser.IsEnabled = false;
                    txtPwd.IsEnabled = false;
                    txtPwd2.IsEnabled = false;
                    txtDb.IsEnabled = false;
                    cmdDbEdit.IsEnabled = false;
                    cmdIniEdit.IsEnabled = false;
                    chkPwdReset.IsEnabled = false;
                    cmdOk.IsEnabled = false;
                    txtIni.IsEnabled = false;
                }
                else
                    if (mUser.Eingeschr)
                {
                    txtPwd.IsEnabled = false;
                    txtPwd2.IsEnabled = false;
                }
                // This check runs whether or not ShowOnly is set, so a user with both flags always
                // has the options-file box and its browse button locked.
                if (mUser.IsAllDBUser&&mUser.Eingeschr)
                {
                    txtIni.IsEnabled = false;
                    cmdIniEdit.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Holds the password the dialog was opened with. EditUser compares it with the password
        /// box to detect a change and then overwrites it with the new value.
        /// </summary>
        public string Pwd { get; set; }

        public bool ShowOnly { get; set; }

        public bool UserDeleted { set; get; }

        private void cmdOk_Click(object sender, RoutedEventArgs e)
        {
            // The UserData object is updated only after validation and saving both succeed, so
            // Cancel or a failed save leaves it unchanged.
            if (CheckDaten())
            if (EditUser())
            {
                mUser.UserName = txtUser.Text;
                mUser.DbPath = txtDb.Text;
                mUser.IniFile = txtIni.Text;
                mUser.PwdResetAllowed = (bool)chkPwdReset.IsChecked;
                this.Close();
            }
        }

        private void cmdCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void cmdDbEdit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var dlg = new OpenFileDialog();
                dlg.DefaultExt = ".alfdb10";
                dlg.Filter = "MIBELIX-BanCo 10 Datenbank (.alfdb10)|*.alfdb10;*.alfsql10|MIBELIX-BanCo 9 Datenbank (.alfdb9)|*.alfdb9;*.alfsql9|MIBELIX-BanCo 8 Datenbank (.alfdb8)|*.alfdb8;*.alfsql8|MIBELIX-BanCo 7 Datenbank (.alfdb7)|*.alfdb7;*.alfsql7";
                // The browse dialog starts in the folder of the currently entered database.
                dlg.InitialDirectory = Path.GetDirectoryName(txtDb.Text);
                if (dlg.ShowDialog() == true)
                {
                    // A temporary UserData holding only the chosen path is used to test whether
                    // that database has a password before it is accepted.
                    UserData User = new UserData();
                    User.DbPath = dlg.FileName;
                    if (Procs.PasswordExists(User))
                    {
                        // This local Pwd hides the Pwd property. The else branch below clears the
                        // property, not the password boxes.
                        string Pwd = "";
                        // If the password prompt fails or is cancelled, the method returns before
                        // txtDb is changed, so the old path stays in place.
                        if (Procs.GetAndCheckPwd(ref User, ref Pwd))
                        {
                            txtPwd.Password = Pwd;
                            txtPwd2.Password = Pwd;
                        }
                        else return;
                    }
                    else this.Pwd = "";
                    string FileName = dlg.FileName;
                    txtDb.Text = FileName;
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message, "DbEdit_Click");
            }
        }


        private bool EditUser()
        {
            try
            {
                string path = txtDb.Text;
                if (!File.Exists(path))
                {
                    MessageBox.Show("Datenbank-Datei existiert nicht");
                    return false;
                }
                // CheckIsOldDb may replace the path through its ref argument. The result is
                // written back to the text box so the stored path matches it.
                if (!Procs.CheckIsOldDb(ref path, 0)) return false;
                txtDb.Text = path;
                string PathDB = BralaLia.GetSetting(BralaLia.mibelixSettings.AppDataPath) + "Userdat10.udb";
                Connection con = null;
                // FindUser supplies the connection through con. If no record is found, nothing is
                // written, but the password step below still runs.
                RecordSet rec = Procs.FindUser(ref con, mUser.UserID);
                string AppPath = Mibelix.Banco.Option.BralaLia.GetSetting(Option.BralaLia.mibelixSettings.ProgramPath);
                bool PwdReset = (bool)chkPwdReset.IsChecked;
                if (rec!=null)
                {
                    rec.SetValue("Name", txtUser.Text.Trim());
                    // Both paths are stored relative to the program path returned by GetSetting.
                    rec.SetValue("Pfad", Mibelix.Banco.Option.BralaLia.GetRelativePath(path, AppPath));
                    rec.SetValue("IniDatei", Mibelix.Banco.Option.BralaLia.GetRelativePath(txtIni.Text, AppPath));
                    rec.Update();
                    rec.Close();
                    con.Close();
                }
                if (!mUser.Eingeschr)
                    if (Procs.IsBancoDB(path))
                    {
                        // ChangePassword is called when either the password or the reset flag
                        // changed. For example, with Pwd "abc", the box still "abc" and only the
                        // checkbox toggled, it is called with "abc" and the new flag.
                        if ((Pwd!=txtPwd.Password)||(PwdReset!=mUser.PwdResetAllowed))
                        {
                            Pwd = txtPwd.Password;
                            Procs.ChangePassword(path, Pwd, PwdReset);
                            // HasPassword follows whether the new password is empty.
                            if (string.IsNullOrEmpty(Pwd)) mUser.HasPassword = false;
                            else mUser.HasPassword = true;
                        }
                    }
                return true;
            }
            catch (Exception exc)
            {
                // The log gets the full exception text, while the message box shows only the
                // message.
                Log.Add("EditWin.EditUser: " + exc.ToString());
                MessageBox.Show(exc.Message, "MibelixLogin.EditWindow.EditUser");
                return false;
            }
        }
        private void cmdIniEdit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                OpenFileDialog dlg = new OpenFileDialog();
                dlg.DefaultExt = ".aop10";
                dlg.Filter = "MIBELIX-BanCo 10 Optionendatei (.aop10)|*.aop10";
                dlg.InitialDirectory = Path.GetDirectoryName(txtIni.Text);
                // Show open file dialog box

                if (dlg.ShowDialog() == true)
                {
                    string FileName = dlg.FileName; // Name of Selected File
                    txtIni.Text = FileName;
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message, "IniEdit_Click");
            }

        }

        /// <summary>
        /// Checks run in this order: non-blank name, name uniqueness, matching password boxes,
        /// empty-password warning, existing database file. The first failure moves focus to the
        /// control at fault and returns false.
        /// </summary>
        private bool CheckDaten()
        {
            if (string.IsNullOrWhiteSpace(txtUser.Text))
            {
                MessageBox.Show("Bitte geben Sie einen Benutzernamen ein.", "Daten ändern");
                txtUser.Focus();
                return false;
            }
            else
            if (mUser.UserName!=txtUser.Text)
            {
                // Uniqueness is checked only when the name was changed, so keeping the user's own
                // name is not reported as a duplicate.
                if (UserList.Exists(txtUser.Text))
                {
                    MessageBox.Show("Ein Benutzer mit diesem Namen existiert bereits.", "Daten ändern");
                    txtUser.Focus();
                    return false;
                }
            }
            if (txtPwd.Password != txtPwd2.Password)
            {
                MessageBox.Show("Die eingegebenen Passwörter sind nicht identisch!", "Daten ändern");
                txtPwd.Focus();
                return false;
            }
            else
            {
                // Answering Yes returns to the password box so a password can be entered, while No
                // goes on without one.
                if (string.IsNullOrWhiteSpace(txtPwd.Password))
                {
                    if (MessageBox.Show("ACHTUNG: Wenn Sie kein Passwort für Ihre Datenbank vergeben, dann kann diese Datenbank von jedem geöffnet werden, der Zugriff auf Ihren PC hat!\n" +
                        "Außerdem können Sie zu Ihrer eigenen Sicherheit in einer Datenbank ohne Passwort keine PIN oder TANs speichern.\n" +
                        "Möchten Sie jetzt ein Passwort vergeben?", "Sicherheits-Warnung", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                    {
                        txtPwd.Focus();
                        return false;
                    }
                }
                if (!File.Exists(txtDb.Text))
                {
                    MessageBox.Show("Die Datenbank-Datei existiert nicht.", "Daten ändern");
                    txtDb.Focus();
                    return false;
                }
            }
            return true;
        }


        private void cmdDbOpen_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens the folder that contains the database in the shell. Any error, such as an
                // empty path, is silently ignored.
                Process.Start(Path.GetDirectoryName(txtDb.Text));
            }
            catch (Exception)
            {
            }
        }

        private void cmdIniOpen_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Works the same way for the options file's folder.
                Process.Start(Path.GetDirectoryName(txtIni.Text));
            }
            catch (Exception)
            {
            }
        }

        private void cmdDelete_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Möchten Sie diesen Benutzer wirklich löschen?", "Benutzer löschen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                // The list entry is removed before the question about the database file, so
                // answering No still deletes the user.
                UserList.Delete(User.UserID);
                // The database file is offered for deletion only to users without the Eingeschr
                // flag.
                if (!User.Eingeschr)
                {
                    if (MessageBox.Show("Möchten Sie auch die zugehörige Datenbank\n"+
                        User.DbPath+"\nmit allen Daten (Konten, Umsätze) dieses Benutzers löschen?", "Benutzer löschen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        File.Delete(User.DbPath);
                    }

                }
                // Marks the deletion so it can be read through UserDeleted after the window
                // closes.
                UserDeleted = true;
                Close();
            }
        }

        private void txtPwd_TextChanged()
        {
            // The password-reset option is shown only when a non-blank password is entered. Hidden
            // keeps its layout space.
            if (string.IsNullOrWhiteSpace(txtPwd.Password))
            {
                spPwdReset.Visibility = Visibility.Hidden;
            }
            else
            {
                spPwdReset.Visibility = Visibility.Visible;
            }
        }

        private void imgPwdReset_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Help text explaining what the password-reset option does and what happens without
            // it.
            MessageBox.Show("Ist diese Option aktiviert, sehen Sie beim Programmstart den Link „Passwort vergessen“.\n\n" +
                "Ein Klick auf diesen Link erstellt eine automatische E-Mail an die E-Mail-Adresse, mit der Sie sich für MIBELIX-BanCo freigeschaltet haben. " +
                "Darüber können Sie ein neues Passwort vergeben.\n\n" +
                "Ist diese Option nicht aktiviert, gibt es bei vergessenem Passwort keine Möglichkeit, die Datenbank zu lesen.\n" +
                "Sie müssen die Konten neu einrichten und die Daten bei der Bank abrufen. Daten, die Ihre Bank nicht gespeichert hat, können nicht wiederhergestellt werden" +
                " (z. B. Medien, Chipkarten, eigene Kategorien, Auswertungen…).","Passwort vergessen", MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }
}
