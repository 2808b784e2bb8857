/*
 * Wizard page for attaching an existing database and settings file to a new user. Init stores the
 * wizard and may preset the database path in backup mode, and OnLoad then locks the path fields.
 * Plausi runs CheckDb, which validates the chosen path, checks SQL Server targets and hands over
 * to the wizard or to user creation.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using System.IO;
using Mibelix.Banco.Secure;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using static Mibelix.Banco.Option.BralaLia;


namespace Mibelix.Banco.Login
{
    public partial class Pfade : Banco.Wizard.MibelixWizardPage
    {
     

        public Pfade() {
            
            InitializeComponent();

        }

        public System.Windows.Controls.Grid GetGrid()
        {
            return grd;
        }

        /// <summary>
        /// Set by Init, which must run before Plausi because CheckDb calls Wiz.
        /// </summary>
        public Wizard Wiz { get; set; }

        /// <summary>
        /// When true, the database path came from Init and OnLoad disables editing it.
        /// </summary>
        private bool mBackupMode = false;


        public void Init(Wizard wiz) {
            Wiz = wiz;
            mBackupMode = false;
        }

        public void Init(Wizard wiz, bool BackupMode, string DbFile) {
            Wiz = wiz;
            mBackupMode = BackupMode;
            txtDb.Text = DbFile;

            // Shown only in backup mode, where the database path is already filled in and just the
            // settings file remains to be chosen.
            lblTitel.Content = "Bitte wählen Sie ggf. noch die Einstellungs-Datei und klicken Sie dann 'Weiter'";
        }

        public override bool OnLoad() {
            // Name Einstellungs-Datei für NEUEN Nutzer bestimmen
            int mUserID = UserList.MaxID + 1;

            // Proposes the next free settings-file name from UserList; the user may still change
            // it with cmdIni.
            txtIni.Text = UserList.NextIniName;

            // Wenn Backup übergeben wurde sind Datenbank-Pfade bereits vorgegeben
            if (mBackupMode) {
                txtDb.IsEnabled = false;
                cmdDb.IsEnabled = false;
            }

            return true;
        }

        public override bool Plausi() {
            return CheckDb();
        }

        private void cmdDb_Click(object sender, RoutedEventArgs e) {
            try {
                Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();

                dlg.DefaultExt = ".alfdb10";
                // Versions 10 down to 7 are offered, and each filter accepts both the .alfdbN and
                // the .alfsqlN extension.
                dlg.Filter = "MIBELIX-BanCo 10 Datenbank (.alfdb10)|*.alfdb10;*.alfsql10|MIBELIX-BanCo 9 Datenbank (.alfdb9)|*.alfdb9;*.alfsql9|MIBELIX-BanCo 8 Datenbank (.alfdb8)|*.alfdb8;*.alfsql8|MIBELIX-BanCo 7 Datenbank (.alfdb7)|*.alfdb7;*.alfsql7";

                string p = null;
                try {
                    // GetDirectoryName throws on invalid path characters and returns null or empty
                    // for an empty box, so p stays blank and the UserDir setting is used instead.
                    p = Path.GetDirectoryName(txtDb.Text);
                }
                catch {

                }
                if (string.IsNullOrWhiteSpace(p))
                    p = BralaLia.GetSetting(BralaLia.mibelixSettings.UserDir);

                dlg.InitialDirectory = p;




                Nullable<bool> result = dlg.ShowDialog();

                if (result == true) {
                    string filename = dlg.FileName;
                    txtDb.Text = filename;
                }
            }
            catch (Exception ex) {
                MessageBox.Show(ex.Message, "DbEdit_Click");
            }

        }

        private void cmdIni_Click(object sender, RoutedEventArgs e) {
            try {
                Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();

                dlg.DefaultExt = ".aop10";
                dlg.Filter = "MIBELIX-BanCo 10 Optionendatei (.aop10)|*.aop10";

                string p = null;
                try {
                    // Same directory fallback as cmdDb_Click, applied to the settings-file box.
                    p = Path.GetDirectoryName(txtIni.Text);
                }
                catch {

                }
                if (string.IsNullOrWhiteSpace(p))
                    p = BralaLia.GetSetting(BralaLia.mibelixSettings.UserDir);

                dlg.InitialDirectory = p;



                Nullable<bool> result = dlg.ShowDialog();

                if (result == true) {
                    string filename = dlg.FileName;
                    txtIni.Text = filename;
                }
            }
            catch (Exception ex) {
                MessageBox.Show(ex.Message, "IniEdit_Click");
            }
        }

        private bool CheckDb() {
            UserData tmpUser = new UserData();

            string path = txtDb.Text;
            // CheckIsOldDb may replace path through ref, and tmpUser.DbPath receives that result.
            // If it returns false, the page is not left.
            if (!Procs.CheckIsOldDb(ref path, 0))
                return false;

            tmpUser.DbPath = path;
            tmpUser.IniFile = txtIni.Text;

            // The existence, SQL Server and user checks below read txtDb.Text, not the adjusted
            // path.
            if (File.Exists(txtDb.Text))
            {
                // For a SQL Server target the selected file only points to the database, so the
                // server database itself must also be found.
                if (Procs.IsSQLServer(txtDb.Text)) {
                    Connection dbConnection = new Connection();
                    if (!dbConnection.CheckSQLServerDBExists(txtDb.Text)) {
                        MessageBox.Show("Die Datenbank auf dem SQL-Server, die in der Steuerdatei hinterlegt ist, wurde nicht gefunden.", "SQL-Server", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return false;
                    }
                }

                // A database that already has users continues in the wizard's follow-up tabs;
                // otherwise CheckPwdAndAddUser decides whether the page can be left.
                if (HasUsers(tmpUser)) {
                    Wiz.ShowTabsAlteDaten2(tmpUser);
                    return true;
                }
                else {
                    return Procs.CheckPwdAndAddUser(ref tmpUser);
                }
            }
            else {
                MessageBox.Show("Bitte wählen Sie eine vorhandene MIBELIX-BanCo Datenbank aus.");
                return false;
            }

        }

        /// <summary>
        /// Returns false for anything that is not a BanCo database, so such files go straight to
        /// CheckPwdAndAddUser.
        /// </summary>
        private bool HasUsers(UserData usr) {
            bool isBancoDb = Procs.IsBancoDB(usr.DbPath);

            if (isBancoDb) {
                return Procs.SQLHasUser(usr);
            }
            else {
                return false;
            }
        }

    }
}
