/*
 * Wizard page that creates a new user together with a new, empty database. The constructor
 * reserves ID MaxID+1 and pre-fills the proposed database and settings paths from UserList. Plausi
 * validates the name, the passwords, the file name and the directories, and asks before
 * overwriting an existing file. NeueDatenbank then copies the template, sets the password and
 * registers the user. The page can be left only when mDbCreated ends up true.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Controls;
using static Mibelix.Banco.Option.BralaLia;
using static Mibelix.Banco.Wizard.MibelixWizardPage;
using Microsoft.Win32;

namespace Mibelix.Banco.Login
{
    public partial class UserDat : Banco.Wizard.MibelixWizardPage
    {
        /// <summary>
        /// Captured once in the constructor and reused when NeueDatenbank registers the user.
        /// </summary>
        int mUserID = 0;
        /// <summary>
        /// Success flag from NeueDatenbank; Plausi resets it before the call and returns it
        /// afterwards.
        /// </summary>
        bool mDbCreated = false;

        public UserDat()
        {
            InitializeComponent();
            mUserID = UserList.MaxID + 1;

            txtDb.Text = UserList.NextDbName;
            txtOpt.Text = UserList.NextIniName;
        }

        public System.Windows.Controls.Grid GetGrid()
        {
            return grd;
        }

        public override bool OnLoad() {
            return true;
        }

        public override bool Plausi() {

            if (string.IsNullOrWhiteSpace(txtUser.Text))
            {
                MessageBox.Show("Bitte geben Sie einen Benutzernamen ein.", "Neuer Benutzer");
                txtUser.Focus();                
                return false;
            }
            // Uniqueness is checked on the untrimmed text, while AddUser later stores the trimmed
            // name.
            if (UserList.Exists(txtUser.Text)) {
                MessageBox.Show("Ein Benutzer mit diesem Namen existiert bereits.", "Neuer Benutzer");
                txtUser.Focus();
                return false;
            }
            // Checked before the empty test, so two empty fields pass here and reach the warning
            // below.
            if (txtPwd.Password != txtPwd2.Password) {
                MessageBox.Show("Die eingegebenen Passwörter sind nicht identisch!", "Neuer Benutzer");
                txtPwd.Focus();
                return false;
            }

            if (string.IsNullOrWhiteSpace(txtPwd.Password)) {
                // Answering Yes returns to the password box; answering No continues and creates
                // the database without a password.
                if (MessageBox.Show(
                    "ACHTUNG: Wenn Sie kein Passwort für Ihre Datenbank vergeben, dann kann diese Datenbank von jedem geöffnet werden, der Zugriff auf Ihren PC hat!\n" 
                    + "Außerdem können Sie zu Ihrer eigenen Sicherheit in einer Datenbank ohne Passwort keine PIN oder TANs speichern." 
                    + "\nMöchten Sie jetzt ein Passwort vergeben?", "Sicherheits-Warnung"
                , MessageBoxButton.YesNo, MessageBoxImage.Warning) 
                        == MessageBoxResult.Yes) {

                    txtPwd.Focus();
                    return false;
                }
            }


            // EndsWith is case-sensitive here, so "HbDat001.alfdb10" passes but "HbDat001.ALFDB10"
            // is rejected.
            if (string.IsNullOrWhiteSpace(txtDb.Text) || txtDb.Text.Length < 6 || !txtDb.Text.EndsWith(".alfdb10")) {
                MessageBox.Show("Bitte wählen Sie einen gültigen Dateinamen - z.B. HbDat001.alfdb10", "Neuer Benutzer");
                txtDb.Focus();
                return false;
            }
            // A bare file name such as "HbDat001.alfdb10" gives an empty directory, which
            // Directory.Exists rejects, so a full path is required.
            string dbPath = System.IO.Path.GetDirectoryName(txtDb.Text);
            if (!System.IO.Directory.Exists(dbPath)) {
                MessageBox.Show("Das gewählte Verzeichnis für die Datenbank existiert nicht.", "Neuer Benutzer");
                txtDb.Focus();
                return false;
            }

            // Same rule for the settings file: its directory must already exist.
            string optPath = System.IO.Path.GetDirectoryName(txtOpt.Text);
            if (!System.IO.Directory.Exists(optPath)) {
                MessageBox.Show("Das gewählte Verzeichnis für die Einstellungen existiert nicht.", "Neuer Benutzer");
                txtOpt.Focus();
                return false;
            }


            // The existing file is deleted after confirmation because File.Copy in NeueDatenbank
            // does not overwrite and would throw.
            if (System.IO.File.Exists(txtDb.Text)) {
                
                if (MessageBox.Show("Diese Datenbank existiert bereits. Möchten Sie diese überschreiben?", "Neuer Benutzer", MessageBoxButton.YesNo, MessageBoxImage.Question)==MessageBoxResult.No) {
                    // Expands the path section so that the database field receiving focus is
                    // visible.
                    expPaths.IsExpanded = true;
                    txtDb.Focus();
                    return false;
                }
                System.IO.File.Delete(txtDb.Text);
            }



            // Returns false when NeueDatenbank stops early because the template is missing or
            // the password could not be set.
            mDbCreated = false;
            NeueDatenbank();

            return mDbCreated;
        }

        private void txtUserPwd_PasswordChanged() {
        }

        /// <summary>
        /// Creates the database by copying the empty template from FixData, then sets the
        /// password; the user is registered only if setting the password succeeds.
        /// </summary>
        private void NeueDatenbank() {
            string path = GetSetting(mibelixSettings.VorlagenPfad);
            // The template path setting is concatenated directly, so it has to end with a directory
            // separator.
            string empty = path + "HbLeer10.new";

            // If the template is missing, nothing is copied and mDbCreated stays false.
            if (!System.IO.File.Exists(empty)) {
                MessageBox.Show("Leere Datenbank-Datei existiert nicht. Bitte installieren Sie MIBELIX-BanCo neu.", "Neue Datenbank", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // An exception here is not caught and propagates out of Plausi.
            System.IO.File.Copy(empty, txtDb.Text);

            // If ChangePassword fails, the copied file stays on disk but no user is added and
            // mDbCreated remains false.
            if (Procs.ChangePassword(txtDb.Text, txtPwd.Password, chkPwdReset.IsChecked.Value, txtUser.Text)) {
                // The name is stored trimmed, together with the chosen database and settings
                // paths.
                Procs.AddUser(mUserID, txtUser.Text.Trim(), txtDb.Text, txtOpt.Text);
                mDbCreated = true;
            }
        }

        private void cmdDb_Click(object sender, RoutedEventArgs e) {
            try {
                Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();

                dlg.DefaultExt = ".alfdb10";
                dlg.Filter = "MIBELIX-BanCo 10 Datenbank (.alfdb10)|*.alfdb10";
                // The dialog opens at the currently entered path and file name, initially the
                // UserList proposal.
                dlg.InitialDirectory = System.IO.Path.GetDirectoryName(txtDb.Text);
                dlg.FileName = System.IO.Path.GetFileName(txtDb.Text);
                Nullable<bool> result = dlg.ShowDialog();

                if (result == true) {
                    string filename = dlg.FileName;
                    txtDb.Text = filename;
                }
            }
            catch (Exception ex) {
                MessageBox.Show(ex.Message, "Login.NeuUser.Db_Click");
            }

        }

        private void cmdOpt_Click(object sender, RoutedEventArgs e) {
            try {
                Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();

                dlg.DefaultExt = ".aop10";
                dlg.Filter = "MIBELIX-BanCo 10 Optionendatei (.aop10)|*.aop10";
                // Same pattern as cmdDb_Click, for the settings file.
                dlg.InitialDirectory = System.IO.Path.GetDirectoryName(txtOpt.Text);
                dlg.FileName = System.IO.Path.GetFileName(txtOpt.Text);
                Nullable<bool> result = dlg.ShowDialog();

                if (result.Value) {
                    string filename = dlg.FileName;
                    txtOpt.Text = filename;
                }
            }
            catch (Exception ex) {
                MessageBox.Show(ex.Message, "Login.NeuUser.IniEdit_Click");
            }
        }

        private void imgPwdReset_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            // Explains the password-reset checkbox that is passed to ChangePassword.
            MessageBox.Show("Ist diese Option aktiviert, sehen Sie beim Programmstart den Link „Passwort vergessen“." 
                + "\n\nEin Klick auf diesen Link erstellt eine automatische E-Mail an die E-Mail-Adresse, mit der Sie sich für MIBELIX-BanCo freigeschaltet haben. Darüber können Sie ein neues Passwort vergeben." 
                + "\n\nIst diese Option nicht aktiviert, gibt es bei vergessenem Passwort keine Möglichkeit, die Datenbank zu lesen.\nSie müssen die Konten neu einrichten und die Daten bei der Bank abrufen. Daten, die Ihre Bank nicht gespeichert hat, können nicht wiederhergestellt werden (z. B. Medien, Chipkarten, eigene Kategorien, Auswertungen…).", "Passwort vergessen", MessageBoxButton.OK, MessageBoxImage.Information);


        }
    }
}
