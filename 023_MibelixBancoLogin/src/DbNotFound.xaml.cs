/*
 * Dialog shown when a user's stored database path is missing or unusable, letting the person pick
 * another file, delete the user or cancel. The caller must set User before showing it, because
 * Window_Loaded builds the message from User.UserName and User.DbPath, and the constructor flag
 * picks the wording. Picking a file first checks its password if one exists, then runs the
 * old-database check, then writes the resulting path into User and into the stored user record
 * through SaveUser. Afterwards the caller reads Result, Deleted and User: cancel nulls User, a
 * delete sets Deleted, an accepted file sets Result.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;

namespace Mibelix.Banco.Login
{
    /// <summary>
    /// Interaction logic for frmDbNotFound.xaml
    /// </summary>
    public partial class DbNotFound : System.Windows.Window
    {
        /// <summary>
        /// Chooses between the "defective or invalid" and the "not found" wording in Window_Loaded.
        /// </summary>
        private bool mbDbDefekt = false;

        public DbNotFound(bool DbDefekt)
        {
            InitializeComponent();
            mbDbDefekt = DbDefekt;
        }

        /// <summary>
        /// Every handler and Window_Loaded dereference this, so it has to be set before the window
        /// loads.
        /// </summary>
        public UserData User { get; set; }
        public bool Deleted { get; set; }
        /// <summary>
        /// True only after a new path was accepted, false after a delete, and left at its default
        /// false on cancel.
        /// </summary>
        public bool Result { get; set; }

        private void cmdCancel_Click(object sender, RoutedEventArgs e)
        {
            User = null;
            Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (mbDbDefekt) tbTitel.Text = "Für den Benutzer \"" + User.UserName + "\" ist die Datenbank\n\n" + User.DbPath + "\n\ndefekt oder ungültig. Bitte wählen Sie, was Sie tun möchten:";
            else tbTitel.Text = "Für den Benutzer \"" + User.UserName + "\" wurde die Datenbank\n\n" + User.DbPath + "\n\nnicht gefunden. Bitte wählen Sie, was Sie tun möchten:";
        }

        private void cmdEdit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
                dlg.DefaultExt = ".alfdb10";
                dlg.Filter = "MIBELIX-BanCo 10 Datenbank (.alfdb10)|*.alfdb10;*.alfsql10|MIBELIX-BanCo 9 Datenbank (.alfdb9)|*.alfdb9;*.alfsql9|MIBELIX-BanCo 8 Datenbank (.alfdb8)|*.alfdb8;*.alfsql8|MIBELIX-BanCo 7 Datenbank (.alfdb7)|*.alfdb7;*.alfsql7";
                // The file dialog starts in the old database's folder only if that folder still
                // exists; otherwise the dialog's own default is used.
                if (Directory.Exists(Path.GetDirectoryName(User.DbPath))) dlg.InitialDirectory = Path.GetDirectoryName(User.DbPath);
                dlg.Title = "Datenbank wählen";

                if (dlg.ShowDialog() == true)
                {
                    // A separate UserData holding only the chosen path lets the password check run
                    // against the new file without touching User.
                    UserData check = new UserData();
                    check.DbPath = dlg.FileName;
                    if (Procs.PasswordExists(check))
                    {
                        string pwd =  "";
                        // Only a false result matters here: it shows an error and returns, so the
                        // window stays open and User is unchanged.
                        if (Procs.GetAndCheckPwd(ref check, ref pwd))
                        {
                        }
                        else
                        {
                            MessageBox.Show("Das eingegebene Passwort ist falsch.");
                            return;
                        }
                    }

                    string dbPath = dlg.FileName;
                    // dbPath goes by reference, so User receives whatever path CheckIsOldDb leaves
                    // in it, which need not equal the chosen file name; on false nothing is stored
                    // and the window stays open.
                    if (Procs.CheckIsOldDb(ref dbPath, 0))
                    {
                        User.DbPath = dbPath;
                        Result = true;
                        // The window closes with Result true whatever SaveUser returns.
                        SaveUser();
                        Close();
                    }
                    
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message, "DbEdit_Click");
            }
        }

        private void cmdDelete_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Möchten Sie diesen Benutzer wirklich löschen?", "Benutzer löschen", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
            {
                // The entry is removed by UserID; nothing in this handler touches the database
                // file.
                UserList.Delete(User.UserID);
                Deleted = true;
                Result = false;
                Close();
            }
        }

        /// <summary>
        /// Writes User.DbPath, made relative to the base path setting, into the Pfad column of the
        /// record found for User.UserID. Returns false when the file does not exist or an exception
        /// is caught; when no record is found it returns true without writing anything.
        /// </summary>
        private bool SaveUser()
        {
            try
            {
                if (!File.Exists(User.DbPath))
                {
                    MessageBox.Show("Datenbank-Datei existiert nicht");
                    return false;
                }
                string pathUserdat = Mibelix.Banco.Option.BralaLia.GetSetting(Mibelix.Banco.Option.BralaLia.mibelixSettings.SettingPath) + "Userdat10.udb";
                Mibelix.Banco.Db.Connection con = null;
                // FindUser hands back the record set and supplies the open connection through con,
                // which is closed after the update.
                Mibelix.Banco.Db.RecordSet rst = Procs.FindUser(ref con, User.UserID);
                string pathRelative = Mibelix.Banco.Option.BralaLia.GetSetting(Mibelix.Banco.Option.BralaLia.mibelixSettings.BasisPath);
                if (rst != null)
                {
                    rst.SetValue("Pfad", Mibelix.Banco.Option.BralaLia.GetRelativePath(User.DbPath, pathRelative));
                    rst.Update();
                    rst.Close();
                    con.Close();
                }


                return true;
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message, "DbNotFound.SaveUser");
                return false;
            }
        }



    }
}
