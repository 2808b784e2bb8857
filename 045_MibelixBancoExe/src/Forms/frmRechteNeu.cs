/*
 * Edits a user record: name, password, note and the local-login flag. The caller passes the
 * initial values and a mode to the constructor. The Loaded handler copies those values into the
 * controls and hides or locks parts of the form by mode. On Ok, the form checks that the name and
 * password are filled in, then copies the control values back into the public fields and closes.
 * After Cancel, BenName is empty, which tells the caller that nothing was confirmed.
 */
using Mibelix.Banco.Controls;
using Mibelix.Banco.Db;
using System;
using System.Windows;
using System.Windows.Input;
using Mibelix.Banco.Option;

namespace Mibelix.Banco.Exe.Forms
{
    public partial class frmRechteNeu : MibelixFormBase
    {
        public string BenName;
        public string BenPwd;
        public string Notiz;
        public bool IsLocal;

        /// <summary>
        /// Set in the constructor and read only in the Loaded handler, which uses it to choose the
        /// title and which controls stay editable.
        /// </summary>
        private formModus mModus = formModus.Neu;
        public enum formModus { Neu, Edit, EditByUser }
        public frmRechteNeu(formModus modus, string benName, string pwd, string notiz, bool local)
        {
            InitializeComponent();
            mModus = modus;
            BenName = benName;
            BenPwd = pwd;
            Notiz = notiz;
            IsLocal = local;
            tbUnten.Add("_Ok", "ok");
            tbUnten.Add("_Abbrechen", "cancel");
        }

        /// <summary>
        /// Only a successful check or Cancel closes the form; a failed check keeps it open with
        /// focus on the empty field.
        /// </summary>
        private void tbUnten_Click(string key)
        {
            switch (key)
            {
                case "ok":
                    if (CheckDaten())
                    {
                        BenName = txtName.Text;
                        BenPwd = txtPwd.Password;
                        // IsChecked is nullable and .Value assumes it holds true or false, which
                        // holds once the Loaded handler has assigned IsLocal.
                        IsLocal = chkLogin.IsChecked.Value;
                        Notiz = txtNotiz.Text;
                        Close();
                    }
                    break;
                case "cancel":
                    // Only the name is cleared; the password, note and flag keep their previous
                    // values, so callers must test BenName.
                    BenName = "";
                    Close();
                    break;
            }
        }

        /// <summary>
        /// Only blank entries are rejected; the name is checked first, so an empty name and
        /// password reports only the name.
        /// </summary>
        private bool CheckDaten()
        {
            if (txtName.Text == "")
            {
                BralaLia.MsgBox("Bitte geben Sie einen Namen ein");
                txtName.Focus();
                return false;

            }
            if (txtPwd.Password == "")
            {
                BralaLia.MsgBox("Bitte geben Sie ein Passwort ein");
                txtPwd.Focus();
                return false;
            }
            return true;
        }

        private void MibelixFormBase_Loaded(object sender, RoutedEventArgs e)
        {
            // The constructor arguments reach the controls only here, so every field must be set
            // before the window loads.
            txtName.Text = BenName;
            txtPwd.Password = BenPwd;
            txtNotiz.Text = Notiz;
            chkLogin.IsChecked = IsLocal;
            if (mModus == formModus.Neu)
            {
                Title = "Neuer Benutzer";
            }
            else
            {
                Title = "Benutzer bearbeiten";
                // In EditByUser mode only the password stays editable. The hidden checkbox still
                // holds the incoming IsLocal value, so Ok returns it unchanged.
                if (mModus == formModus.EditByUser)
                {
                    spLokal.Visibility = Visibility.Hidden;
                    txtName.IsEnabled = false;
                    txtNotiz.IsEnabled = false;
                    tbInfo.Text = "Sie können hier für Ihren eigenen Benutzer mit eingeschränkten Rechten das Passwort ändern.";
                }
                else if (User.IsDBOpenAllUser)
                {
                    // Visibility.Hidden, unlike Collapsed, keeps the panel's layout space, so the
                    // form does not shift.
                    spLokal.Visibility = Visibility.Hidden;
                    tbInfo.Text = "Dieser Benutzer wird direkt aus der Datenbank gelesen und wird im Anmeldefenster auf diesem PC immer angezeigt.";
                }
            }
        }

        /// <summary>
        /// Clicking the info image explains the local-user option in a plain message box.
        /// </summary>
        private void Image_MouseDown(object sender, MouseButtonEventArgs e)
        {
            MessageBox.Show("Ist diese Option aktiviert, wird der Benutzer auf diesem PC im Anmelde-Fenster in der Liste der Benutzer angezeigt und kann auf diesem PC verwendet werden" + System.Environment.NewLine +
                "Soll die Nutzung auf einem anderen PC erfolgen, fügen Sie bitte den neuen Benutzer auf dem gewünschten PC im Anmeldefenster hinzu (über 'Neuer Benutzer') oder aktivieren Sie an diesem PC in der Rechte-Verwaltung die Option 'Lokaler Benutzer'.", "Lokaler Benutzer");
        }
    }
}
