/*
 * Runs one wizard page where the user enters or edits the data used to activate the program, and
 * then reports the outcome. OnLoad fills the fields from the user object and picks a layout based
 * on licence state and wizard mode. Plausi validates the input, copies it into the user object,
 * saves it through the comm object's licence file and sends a check request; the answer decides
 * which wizard tab opens next. Other handlers change the data online, request the activation data
 * by e-mail, or accept an offline code that is checked locally.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using Mibelix.Banco.Controls;
using Mibelix.Banco.Exe.Forms;
using Mibelix.Banco.Exe;
using Mibelix.Banco.Option;
using Mibelix.Banco.Secure;
using System.Diagnostics;
using System.Text.RegularExpressions;

namespace Mibelix.Banco.Comm
{
    /// <summary>
    /// Interaktionslogik für pageDaten.xaml
    /// </summary>
    public partial class pageDaten : Mibelix.Banco.Wizard.MibelixWizardPage
    {
        /// <summary>
        /// Wizard host, used to enable its button 1 and to jump to the last, free-version, licence
        /// or "Fertig" page.
        /// </summary>
        public Wizard mWiz = null;
        /// <summary>
        /// Local user record that the form reads in OnLoad and writes back through SetUserData
        /// before each save or send.
        /// </summary>
        private UserDaten mUser = null;
        /// <summary>
        /// Communication object: its Modus picks the request that Send performs, and Result, Error
        /// and User are read afterwards; it also owns the licence file that saves the user.
        /// </summary>
        public MibelixComm mComm = null;

        /// <summary>
        /// Only stores the three references; the controls stay empty until OnLoad copies the user
        /// data into them.
        /// </summary>
        public pageDaten(Wizard wiz, UserDaten user, MibelixComm comm)
        {
            InitializeComponent();
            mWiz = wiz;
            mUser = user;
            mComm = comm;
        }

        /// <summary>
        /// Grid zum Einlegen von Controls
        /// </summary>
        /// <returns></returns>
        public Grid GetGrid()
        {
            return grd;
        }

        /// <summary>
        /// wird beim Laden aufgerufen.
        /// </summary>
        /// <returns></returns>
        public override bool OnLoad()
        {
            // Both options are reset first so that setting one to true further down raises its
            // Checked handler again, even when the page is loaded a second time.
            optKunde.IsChecked = false;
            optNeuKunde.IsChecked = false;
            txtEMail.Text = mUser.EMail;
            txtVorname.Text = mUser.Vorname;
            txtNachname.Text = mUser.Nachname;
            txtStrasse.Text = mUser.Strasse;
            txtPlz.Text = mUser.PLZ;
            txtOrt.Text = mUser.Ort;
            // Maps the stored salutation to combo positions 0 to 3; any other text leaves the
            // current selection unchanged.
            if (mUser.Anrede == "Herr")
                cboAnrede.SelectedIndex = 0;
            else if (mUser.Anrede == "Frau")
                cboAnrede.SelectedIndex = 1;
            else if (mUser.Anrede == "Firma")
                cboAnrede.SelectedIndex = 2;
            else if (mUser.Anrede == "Institut")
                cboAnrede.SelectedIndex = 3;

            // Licensed users get a read-only layout with the change and upgrade groups; Gesperrt
            // mode hides every choice; every other case shows the customer/new-customer choice.
            if (mUser.State >= mibelixCommState.Lizenz)
            {   // vollständig freigeschaltet
                // Zero-height rows collapse the customer choice and the separator, and the bottom
                // row gets a fixed 210 units for the change and upgrade groups.
                rowKunde.Height = new GridLength(0);
                rowSepar.Height = new GridLength(0);
                rowBottom.Height = new GridLength(210);
                tbHeader.Text = "Ihre Freischalt-Daten:";
                chkDatenschutz.Visibility = Visibility.Hidden;
                spDatenschutz.Visibility = Visibility.Collapsed;
                grpChange.Visibility = Visibility.Visible;
                grpNeuKunde.Visibility = Visibility.Collapsed;
                grpKunde.Visibility = Visibility.Collapsed;
                // Only RegBasis in Standard mode, with a purchased version no higher than
                // RegBasis, hides the upgrade offer and disables the wizard's button 1; every
                // other licensed state enables it.
                if ((mUser.State == mibelixCommState.RegBasis) && (Global.Mode == WizMode.Standard) && (mUser.KaufVersion <= mibelixCommState.RegBasis))
                {   // nur Lokale Version gekauft
                    grpUpgrade.Visibility = Visibility.Hidden;
                    mWiz.wiz.EnableButton(1, false);
                }
                else
                {
                    grpUpgrade.Visibility = Visibility.Visible;
                    if (mUser.State == mibelixCommState.RegBusiness)
                    {
                        // A Module value above zero means the EBICS module is no longer offered,
                        // so the text mentions only extra workstations.
                        if (mUser.Module > 0)
                        {
                            tbUpgradeHeader.Text = "Weitere Arbeitsplätze";
                            tbUpgrade.Text = "Wenn Sie weitere Arbeitsplätze dazu kaufen möchten, klicken Sie bitte auf 'Weiter'.";
                        }
                        else
                        {
                            tbUpgradeHeader.Text = "Weitere Arbeitsplätze oder EBICS-Modul";
                            tbUpgrade.Text = "Wenn Sie weitere Arbeitsplätze oder das EBICS-Modul dazu kaufen möchten, klicken Sie bitte auf 'Weiter'.";
                        }
                    }
                    else if (mUser.State == mibelixCommState.RegProfi)
                    {
                        if (mUser.Module > 0)
                        {
                            // Only the body text changes here, so the header keeps the text it had
                            // from the XAML.
                            tbUpgrade.Text = "Wenn Sie von Ihrer Version auf die Business-Version umsteigen oder weitere Arbeitsplätze dazu kaufen möchten, klicken Sie bitte auf 'Weiter'.";
                        }
                        else
                        {
                            tbUpgradeHeader.Text = "Business-Version oder EBICS-Modul";
                            tbUpgrade.Text = "Wenn Sie auf die Business-Version umsteigen oder das EBICS-Modul dazu kaufen möchten, klicken Sie bitte auf 'Weiter'.";
                        }
                    }
                    else
                    {
                        tbUpgrade.Text = "Um von Ihrer Version auf eine höhere Version umzusteigen, klicken Sie bitte auf 'Weiter'." +
                            Environment.NewLine + "Dadurch werden weitere Funktionen freigeschaltet. Ihre Daten bleiben unverändert erhalten."; 
                    }   
                    mWiz.wiz.EnableButton(1, true);
                }
            }
            else if (Global.Mode == WizMode.Gesperrt)
            {
                spIsKunde.Visibility = Visibility.Hidden;
                grpChange.Visibility = Visibility.Collapsed;
                grpUpgrade.Visibility = Visibility.Collapsed;
                grpNeuKunde.Visibility = Visibility.Collapsed;
                grpKunde.Visibility = Visibility.Collapsed;
            }
            else
            {
                grpChange.Visibility = Visibility.Collapsed;
                grpUpgrade.Visibility = Visibility.Collapsed;
                grpNeuKunde.Visibility = Visibility.Collapsed;
                grpKunde.Visibility = Visibility.Collapsed;
                // The data group stays hidden until one of the two options becomes checked and its
                // Checked handler makes the group visible again.
                grpDaten.Visibility = Visibility.Hidden;
                optKunde.IsChecked = mUser.IsKunde;
                optNeuKunde.IsChecked = !mUser.IsKunde;
                // An earlier registration at RegBasis or above overrides the stored IsKunde flag
                // and forces the existing-customer option.
                if (mUser.PayData.OldRegVer >= mibelixCommState.RegBasis)
                {
                    optKunde.IsChecked = true;
                }
            }
            return true;
        }

        /// <summary>
        /// wird beim Klick auf Weiter aufgerufen.
        /// </summary>
        /// <returns></returns>
        public override bool Plausi()
        {
            // Returns false, and so keeps the wizard on this page, whenever validation fails, the
            // user cancels a change, or no outcome below applies.
            if (UserDataValid)
            {
                if (mUser.State >= mibelixCommState.Lizenz)
                {   // freigeschaltet
                    // Only e-mail and first and last name count as a change of the licensed
                    // identity here; street, postcode and city are saved without asking.
                    if ((txtEMail.Text != mUser.EMail) || (txtVorname.Text != mUser.Vorname) || (txtNachname.Text != mUser.Nachname))
                    {
                        if (MessageBox.Show("Sie haben Ihre Daten geändert. Möchten Sie diese Daten auch online auf dem Freischalt-Server ändern?",
                            "Daten ändern", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                        { // online ändern
                            ChangeUserData();
                        }
                        else if (MessageBox.Show("Möchten Sie Ihre Daten nur lokal auf diesem PC ändern?" + Environment.NewLine + Environment.NewLine +
                            "Falls die Daten dadurch nicht mit den Daten auf dem Freischalt-Server übereinstimmen kann es zu Problemen kommen.",
                            "Daten ändern", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                        {
                            return false;
                        }
                    }
                }
                SetUserData(mUser);
                mComm.mLicFile.SaveUser();
                // Snapshot taken before Send, so the check below can tell whether the server
                // raised the state or changed the module or workstation count. Example: Module 0
                // before and 1 after counts as a new licence.
                mibelixCommState oldState = mComm.User.State;
                int oldMod = mComm.User.Module;
                int oldAnzLiz = mComm.User.AnzLiz;
                mComm.Modus = mibelixCommModus.CheckUser;
                mComm.Send();
                if (mComm.User.State >= mibelixCommState.Lizenz && (mComm.User.State > oldState
                    || oldMod != mComm.User.Module || oldAnzLiz != mComm.User.AnzLiz))
                {   // neue Lizenz
                    mWiz.ShowLastTabNext();
                    return true;
                }
                // Reached only when no new licence was detected.
                if (mComm.User.VersionIsKostenlos)
                {   // demo
                    mWiz.ShowNextTabKostenlos();
                    return true;
                }
                // For a user who chose "new customer", not being found is expected, so the wizard
                // moves on.
                if (mComm.Error.Code == mibelixCommFehler.KundeNichtFreigeschaltet
                    || mComm.Error.Code == mibelixCommFehler.KundeNotFound)
                {
                    if (optKunde.IsChecked.Value)
                    {   // als Kunde gewählt wurden aber nicht gefunden
                        if (mComm.User.PayData.OldRegVer >= mibelixCommState.RegBasis)
                        {   // wurde aber schon mit Ziel freigeschaltet
                            return true;
                        }
                        BralaLia.MsgBox("Sie wurden als Kunde nicht gefunden. Bitte prüfen Sie Ihre Daten.");
                        return false;
                    }
                    return true;
                }
                // Any other result that is not Success, together with any error code not handled
                // above, ends in false at the bottom.
                if (mComm.Result == mibelixCommResult.Success)
                {
                    if (mUser.LizInfo.HasInfo)
                    {   // Info wegen Lizenz-Gültigkeit wird angezeigt
                        MessageBox.Show(mUser.LizInfo.StatusText(mUser.VersionName(mUser.LizInfo.RegVer)) +
                            Environment.NewLine + Environment.NewLine + mUser.LizInfo.PlaetzeText +
                            Environment.NewLine + Environment.NewLine + mUser.LizInfo.KaufenText,
                            "Lizenzen", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        // Switching the global mode before changing tabs lets later pages see that
                        // the licence-info path is active.
                        Global.Mode = WizMode.Lizenzen;
                        mWiz.ShowNextTabLizenzen();
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Form schließen
        /// </summary>
        public void Close()
        {
            // Drops the page's reference to the comm object before the base close runs, so any
            // later use of mComm on this page would fail.
            mComm = null;
            base.Close();
        }

        /// <summary>
        /// prüfe die Gültigkeit der Daten
        /// </summary>
        private bool UserDataValid
        {
            get
            {
                // Index 2 is the company entry, the same index CboAnrede_SelectionChanged uses to
                // relabel the name fields.
                bool IsCompany = cboAnrede.SelectedIndex == 2;

                // The consent box is required only while visible; the licensed layout hides it, so
                // it is skipped there.
                if ((chkDatenschutz.Visibility == Visibility.Visible) && !chkDatenschutz.IsChecked.Value)
                {
                    MessageBox.Show("Bitte stimmen Sie der Verwendung Ihrer Daten zu.", "Freischaltung");
                    return false;
                }
                // Checks run in order and stop at the first failure, which shows a message and
                // focuses that field. Each read of this property can therefore open a dialog.
                if (string.IsNullOrWhiteSpace(txtVorname.Text) || (txtVorname.Text.Length < 3))
                {
                    if (IsCompany)
                    {
                        MessageBox.Show("Bitte geben Sie einen gültigen Firmennamen ein.", "Freischaltung");
                    }
                    else
                    {
                        MessageBox.Show("Bitte geben Sie einen gültigen Vornamen ein.", "Freischaltung");
                    }
                    txtVorname.Focus();
                    return false;
                }
                // For a company the second name field is an optional suffix, so its length is not
                // checked.
                if (!IsCompany)
                {
                    if (string.IsNullOrWhiteSpace(txtNachname.Text) || (txtNachname.Text.Length < 3))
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
                return false;
            if ((mail.Length < 5) || (mail.IndexOf('@') < 1) || (mail.IndexOf('.') < 1))
                return false;
            return true;
        }

        /// <summary>
        /// Klick auf 'Daten ändern'
        /// </summary>
        private void btnChange_Click(object sender, RoutedEventArgs e)
        {
            if (UserDataValid)
            {   // ändere nur, wenn auch etwas geändert wurde
                // Only these five fields are compared, so a change to postcode or salutation alone
                // shows the prompt instead of sending.
                if ((txtEMail.Text == mUser.EMail) && (txtVorname.Text == mUser.Vorname)
                    && (txtNachname.Text == mUser.Nachname) && (txtStrasse.Text == mUser.Strasse)
                    && (txtOrt.Text == mUser.Ort))
                {
                    MessageBox.Show("Bitte ändern Sie die gewünschten Daten und klicken Sie dann auf 'Daten ändern'");
                }
                else
                {
                    ChangeUserData();
                }
            }
        }

        /// <summary>
        /// wenn Lizenzdaten gefragt werden.
        /// </summary>
        private void btnForgot_Click(object sender, RoutedEventArgs e)
        {
            // Only the e-mail is checked here, not the full form, because the request needs only
            // the address.
            if (EMailValid(txtEMail.Text))
            {
                // The address goes straight into the comm object's user, not into mUser, so the
                // local record stays unchanged.
                mComm.User.EMail = txtEMail.Text;
                mComm.Modus = mibelixCommModus.RegData;
                mComm.Send();
                if (mComm.Result == mibelixCommResult.Success)
                {
                    BralaLia.MsgBox("Sie erhalten eine E-Mail mit Ihren Freischalt-Daten an die angegebene E-Mail-Adresse.", "Freischaltung");
                }
            }
            else
            {
                MessageBox.Show("Bitte geben Sie eine gültige E-Mail-Adresse ein.");
                txtEMail.Focus();
            }
        }

        /// <summary>
        /// wenn auf 'offline.txt erstellen' geklickt wird.
        /// </summary>
        private void lnkOffline_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            if (UserDataValid)
            {   // speichern
                // Data is validated and saved before the dialog opens, since the offline form
                // receives mUser.
                SetUserData(mUser);
                mComm.mLicFile.SaveUser();
                frmOffline form = new frmOffline(mUser);
                form.ShowDialog();
                string code = form.Result.Trim();
                // Input of ten characters or fewer is treated as "no code entered" and ignored
                // silently; longer input must still pass the exact format check in
                // CheckOfflineCode.
                if (code.Length > 10)
                {   // Offline-Code wurde eingegeben
                    if (CheckOfflineCode(code))
                    {
                        // Also reached when a valid code was not applied because the current state
                        // is already equal or higher.
                        mWiz.wiz.ShowPage("Fertig");
                    }
                }
            }
        }

        #region online ändern
        /// <summary>
        /// Ändere freigeschaltete Daten online.
        /// </summary>
        private void ChangeUserData()
        {
            // The request is built from UserNeu, so mUser keeps its old values if the server
            // rejects the change.
            SetUserData(mComm.UserNeu);
            mComm.Modus = mibelixCommModus.ChangeUser;
            mComm.Send();
            if (mComm.Result == mibelixCommResult.Success)
            {
                // The local record is overwritten and saved only after a successful online change.
                SetUserData(mUser);
                mComm.mLicFile.SaveUser();
                BralaLia.MsgBox("Ihre Daten wurden erfolgreich geändert.", "Freischaltung");
            }
        }
        #endregion

        #region Offline-Freischaltung
        private bool CheckOfflineCode(string code)
        {
            try
            {
                // Requires exactly 16 characters with dashes at positions 2 and 5; the two
                // characters before the first dash must equal "10". Example: "10-05-ABCDEFGHIJ"
                // gives progId "10" and regVer "05".
                if ((code.Length != 16) || (code[2] != '-') || (code[5] != '-'))
                {
                    MessageBox.Show("Bitte geben Sie einen gültigen Offline-Code ein!");
                    return false;
                }
                string progId = code.Substring(0, 2);
                if (progId != 10.ToString())
                {
                    MessageBox.Show("Der Code ist nicht für " + BralaLia.GetSetting(BralaLia.mibelixSettings.ABProgName) + " gültig!");
                    return false;
                }
                string regVer = code.Substring(3, 2);
                // The code is checked as a whole by the licence file; regVer is used only after
                // that check succeeds.
                if (LicFile.OfflineCode(code))
                {
                    Log.Add("Freischaltung über Offline-Code: " + code);
                    mibelixCommState state = (mibelixCommState)LicFile.GetInt(regVer);
                    // The state is raised only, never lowered, and never to Kostenlos or below.
                    if (state > mibelixCommState.Kostenlos && state > mUser.State)
                    {
                        mUser.State = state;
                        mComm.mLicFile.SaveUser();
                        MessageBox.Show("Code gültig.\n" + mUser.StatusText, "Freischaltung");
                        return true;
                    }
                    MessageBox.Show("Code gültig, wird aber nicht angewendet, da Code gültig für "
                        + mUser.VersionName(state) + ", aber bereits " + mUser.StatusText, "Freischaltung");
                    // A valid but unused code still returns true, so the caller goes on to the
                    // final page.
                    return true;
                }
                Log.Add("Offline-Code ungültig: " + code);
                // The user record is saved even for an invalid code.
                mComm.mLicFile.SaveUser();
                MessageBox.Show("Code ungültig.", "Offline-Freischaltung", MessageBoxButton.OK, MessageBoxImage.Stop);
                return false;
            }
            catch (Exception ex)
            {
                // Any exception, for example from the licence-file calls, is shown with its full
                // text and counts as a rejected code.
                MessageBox.Show("Fehler:\n" + ex.ToString(), "CheckOfflineCode");
                return false;
            }
        }

        internal string GetHashOffline(string regVer)
        {
            // Builds the input from first name, the text "10", last name, regVer, e-mail and a
            // system checksum derived from the e-mail, so changing any of these changes the hash.
            string Wert = mUser.Vorname + 10.ToString() + mUser.Nachname + regVer + mUser.EMail + LicFile.GetSysCheckSum(mUser.EMail);
            string Hash = LicFile.GetHashSha1(Wert);
            // Keeps at most the first ten characters, then replaces '0' with 'H' and '1' with 'K'.
            // Example: "a01f" becomes "aHKf".
            if (Hash.Length > 9)
                Hash = Hash.Substring(0, 10);
            Hash = Hash.Replace('0', 'H');
            Hash = Hash.Replace('1', 'K');
            return Hash;
        }
        #endregion

        /// <summary>
        /// Öffne 'Infos zum Datenschutz'
        /// </summary>
        private void lnkDatenschutzInfo_Click(object sender, RoutedEventArgs e)
        {
            frmDatenschutz form = new frmDatenschutz();
            form.ShowDialog();
        }

        private void lnkDatenschutz_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {   // link im Text öffnen
            // Opens the link's absolute URI with the system's default handler instead of
            // navigating inside the WPF page.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            // Marks the event handled so WPF does not try to navigate to the link as well.
            e.Handled = true;
        }

        #region Methoden
        /// <summary>
        /// Neukunde wurde angeklickt
        /// </summary>
        private void optNeuKunde_Checked(object sender, RoutedEventArgs e)
        {
            grpNeuKunde.Visibility = Visibility.Visible;
            grpChange.Visibility = Visibility.Collapsed;
            grpKunde.Visibility = Visibility.Collapsed;
            grpDaten.Visibility = Visibility.Visible;
            tbHeader.Text = "Bitte geben Sie die Daten für Ihre Freischaltung ein.";
            // Star-sized rows bring back the street and city lines for new customers; the grid
            // grows to 170 to fit them.
            rowOrt.Height = new GridLength(1, GridUnitType.Star);
            rowStrasse.Height = new GridLength(1, GridUnitType.Star);
            grdDaten.Height = 170;
        }

        /// <summary>
        /// Kunde wurde angeklickt
        /// </summary>
        private void optKunde_Checked(object sender, RoutedEventArgs e)
        {
            grpKunde.Visibility = Visibility.Visible;
            grpNeuKunde.Visibility = Visibility.Collapsed;
            grpChange.Visibility = Visibility.Collapsed;
            grpDaten.Visibility = Visibility.Visible;
            tbHeader.Text = "Bitte geben Sie die Daten ein mit denen Sie für MIBELIX-BanCo bereits freigeschaltet sind.";
            // Existing customers are matched by name and e-mail only, so street and city rows
            // collapse to zero and the grid shrinks to 114.
            rowOrt.Height = new GridLength(0);
            rowStrasse.Height = new GridLength(0);
            grdDaten.Height = 114;
        }

        /// <summary>
        /// setze die Userdaten
        /// </summary>
        /// <param name="user"></param>
        private void SetUserData(UserDaten user)
        {
            // Stores the combo's display text, which OnLoad later compares with "Herr", "Frau",
            // "Firma" and "Institut".
            user.Anrede = cboAnrede.Text;
            // Apostrophes and colons become spaces and the result is trimmed. Example: "O'Neil "
            // becomes "O Neil". Street, postcode and city are copied without this cleanup.
            user.Vorname = Regex.Replace(txtVorname.Text, @"([':])", " ").Trim();
            user.Nachname = Regex.Replace(txtNachname.Text, @"([':])", " ").Trim();
            user.EMail = Regex.Replace(txtEMail.Text, @"([':])", " ").Trim();
            user.Strasse = txtStrasse.Text;
            user.PLZ = txtPlz.Text;
            user.Ort = txtOrt.Text;
        }

        /// <summary>
        /// Ändere Pflichtfelder, je nachdem ob Privatperson oder Firma aktiv ist
        /// </summary>
        private void CboAnrede_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Must stay in step with IsCompany in UserDataValid, which uses the same index 2 to
            // skip the last-name check.
            if (cboAnrede.SelectedIndex == 2)
            {   // Firma
                tbVorname.Text = "Firmenname";
                tbNachname.Text = "Zusatz";
                tbPflicht.Visibility = Visibility.Hidden;
            }
            else
            {   // Privatperson
                tbVorname.Text = "Vorname";
                tbNachname.Text = "Nachname";
                tbPflicht.Visibility = Visibility.Visible;
            }
        }

        private void txtVorname_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            MibelixTextBox txt = sender as MibelixTextBox;
            if (txt != null)
            {
                // Blocks typed apostrophes and colons, the same characters SetUserData replaces;
                // pasted text is not filtered here but is cleaned by SetUserData on save.
                if (Regex.IsMatch(e.Text, @"([':])"))
                {
                    e.Handled = true;
                }
            }
        }
        
        #endregion
    }
}
