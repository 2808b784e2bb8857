/*
 * Provides a wizard page where the user checks and changes registration data. OnLoad copies the
 * stored user into the fields. The change button validates them and refuses when nothing differs.
 * Otherwise it writes them into mComm.UserNeu and sends a ChangeUser request. Only after a
 * successful send does it copy them into the stored user, save the licence file and close the
 * wizard. Apostrophes and colons are blocked while typing and replaced by spaces when saving, and
 * choosing index 2 relabels the name fields for a company.
 */
using Mibelix.Banco.Comm;
using Mibelix.Banco.Controls;
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Input = System.Windows.Input;


namespace Mibelix.Banco.Comm 
{
    /// <summary>
    /// Interaktionslogik für pagePruefeDaten.xaml
    /// </summary>

    public partial class pagePruefeDaten : Mibelix.Banco.Wizard.MibelixWizardPage
    {
        public Mibelix.Banco.Comm.Wizard mWiz = null;
        private UserDaten mUser = null;
        public MibelixComm mComm = null;
        public pagePruefeDaten(Mibelix.Banco.Comm.Wizard wiz, UserDaten user, MibelixComm comm)
        {
            InitializeComponent();
            mWiz = wiz;
            mUser = user;

            mComm = comm;
        }

        public Grid GetGrid()
        {
            return grd;
        }


        public override bool OnLoad()
        {
            txtEMail.Text = mUser.EMail;
            txtVorname.Text = mUser.Vorname;
            txtNachname.Text = mUser.Nachname;
            txtStrasse.Text = mUser.Strasse;
            txtPlz.Text = mUser.PLZ;
            txtOrt.Text = mUser.Ort;

            // These indices assume the combo items are ordered Herr, Frau, Firma, Institut.
            // SetUserData reads cboAnrede.Text back, so the order must stay in sync, and an
            // unknown salutation leaves the selection as it is.
            if (mUser.Anrede == "Herr") cboAnrede.SelectedIndex = 0;
            else if (mUser.Anrede == "Frau") cboAnrede.SelectedIndex = 1;
            else if (mUser.Anrede == "Firma") cboAnrede.SelectedIndex = 2;
            else if (mUser.Anrede == "Institut") cboAnrede.SelectedIndex = 3;

            return true;
        }

        public override bool Plausi()
        {
            // Always passes, because validation only happens when the change button is pressed.
            return true;
        }

        /// <summary>
        /// Hides the base Close, so it runs only when called through this type, not through an
        /// MibelixWizardPage reference.
        /// </summary>
        public new void Close()
        {
            // The reference to the shared comm object is dropped before the base page closes.
            mComm = null;
            base.Close();
        }

        /// <summary>
        /// This getter has side effects: on the first failing check it shows a message, moves focus
        /// there and returns false. The checks run in order: first name, last name (skipped for a
        /// company), then mail.
        /// </summary>
        private bool UserDataValid
        {
            get
            {
                bool bAgency = (cboAnrede.SelectedIndex) == 2;
                // Fewer than three characters fail, so "Al" is rejected and "Ali" passes. For a
                // company, this field holds the company name.
                if (string.IsNullOrWhiteSpace(txtVorname.Text) || txtVorname.Text.Length < 3)
                {
                    if (bAgency) MessageBox.Show("Bitte geben Sie einen gültigen Firmennamen ein.", "Freischaltung");
                    else MessageBox.Show("Bitte geben Sie einen gültigen Vornamen ein.", "Freischaltung");
                    txtVorname.Focus();
                    return false;
                }
                if (!bAgency)
                {
                    if (string.IsNullOrWhiteSpace(txtNachname.Text) || txtNachname.Text.Length < 3)
                    {
                        MessageBox.Show("Bitte geben Sie einen gültigen Nachnamen ein.", "Freischaltung");
                        txtNachname.Focus();
                        return false;
                    }
                }
                if (!EMailValid(txtEMail.Text))
                {
                    MessageBox.Show("Bitte geben Sie eine gültige E-Mail-Adresse ein.", "Freischaltung");
                    txtEMail.Focus();
                    return false;
                    
                }

                return true;

            }
        }

        private bool EMailValid(string mail)
        {
            if (string.IsNullOrWhiteSpace(mail))
            {
                return false;
            }
            else if (!(mail.Length >= 5 && mail.IndexOf('@') >= 1) || mail.IndexOf('.') < 1) return false;

            return true;
        }

        private void btnChange_Click(object sender, RoutedEventArgs e)
        {
            if (UserDataValid)
            {
                // Anrede is not part of this comparison, so changing only the salutation is
                // reported as no change.
                if (txtEMail.Text == mUser.EMail && txtVorname.Text == mUser.Vorname && txtNachname.Text == mUser.Nachname && txtStrasse.Text == mUser.Strasse && txtPlz.Text == mUser.PLZ && txtOrt.Text == mUser.Ort)
                {
                    MessageBox.Show("Bitte ändern Sie die gewünschten Daten und klicken Sie dann auf 'Daten ändern'", "Daten ändern", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    ChangeUserData();
                }
            }

        }
        private void ChangeUserData()
        {
            // UserNeu is filled first so the request carries the new values. mUser is overwritten
            // only on success, so a failed send leaves the stored data unchanged, and this method
            // shows no message in that case.
            SetUserData(mComm.UserNeu);

            mComm.Modus = mibelixCommModus.ChangeUser;
            mComm.Send();
            if (mComm.Result == mibelixCommResult.Success)
            {
                SetUserData(mUser);
                mComm.mLicFile.SaveUser(true);
                MessageBox.Show("Ihre Daten wurden erfolgreich geändert.", "Freischaltung", MessageBoxButton.OK, MessageBoxImage.Information);
                mWiz.Close();
            }
        }

        private void SetUserData(UserDaten user)
        {
            user.Anrede = cboAnrede.Text;
            // The same pattern as the keystroke filter also cleans text that never passed through
            // PreviewTextInput, such as pasted text. Street, postcode and town are copied
            // unchanged.
            user.Vorname = Regex.Replace(txtVorname.Text, "([':])", " ");
            user.Nachname = Regex.Replace(txtNachname.Text, "([':])", " ");
            user.EMail = Regex.Replace(txtEMail.Text, "([':])", " ");
            user.Strasse = txtStrasse.Text;
            user.PLZ = txtPlz.Text;
            user.Ort = txtOrt.Text;
        }

        private void CboAnrede_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index 2 is a company: the second name field becomes an optional addition, which
            // matches UserDataValid skipping the last-name check.
            if (cboAnrede.SelectedIndex == 2)
            {
                tbVorname.Text = "Firmenname";
                tbNachname.Text = "Zusatz";
                tbPflicht.Visibility = Visibility.Hidden;
            }
            else
            {
                tbVorname.Text = "Vorname";
                tbNachname.Text = "Nachname";
                tbPflicht.Visibility = Visibility.Visible;
            }

        }

        private void txtVorname_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (sender is MibelixTextBox tb)
            {
                // Any input containing an apostrophe or colon is cancelled, and only when the
                // sender is a MibelixTextBox.
                if (Regex.IsMatch(e.Text, "([':])"))
                {
                    e.Handled = true;
                }
            }


        }

    }

}
