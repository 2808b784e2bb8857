/*
 * Wizard payment page. Each load logs in to the database and fills the transfer form mibelixZahl
 * with recipient, purpose and amount. It then either offers accounts for a direct transfer or
 * switches to manual payment, and Global.ManuellerKauf records which path Login chose. Plausi
 * follows that flag: for direct transfer it checks the account and amount and stores the account
 * ID; for manual payment it asks whether the money was sent. A failed login, or a user without
 * accounts, sends the wizard back one page.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

using Mibelix.Banco.Procs;
using Mibelix.Banco.Wizard;


namespace Mibelix.Banco.Comm
{
    public partial class pageZahlung : MibelixWizardPage
    {
        UserDaten mUser = null;
        /// <summary>
        /// Used to step back a page when login fails or no accounts exist.
        /// </summary>
        Mibelix.Banco.Wizard.MibelixWizard mWiz = null;

        public pageZahlung(UserDaten user, Mibelix.Banco.Wizard.MibelixWizard wiz)
        {
            InitializeComponent();
            mUser = user;
            mWiz = wiz;
        }

        /// <summary>
        /// Returns the grid of this page
        /// </summary>
        public Grid GetGrid()
        {
            return grd;
        }

        public override bool Plausi()
        {
            // Login sets ManuellerKauf, so this branch reflects the accounts found at the last
            // login.
            if (Global.ManuellerKauf)
            {
                var result = MessageBox.Show("Haben Sie den Kaufbetrag manuell überwiesen?" +
                    Environment.NewLine +
                    "Bei einem Kauf über unseren Shop warten Sie bitte auf die automatische E-Mail von unserem Shop-System und klicken Sie hier 'Abbrechen'",
                    "Manuelle Zahlung",
                    MessageBoxButton.YesNoCancel,
                    MessageBoxImage.Question);

                // Only Yes moves on; No and Cancel fall through to the final false and keep the
                // page open.
                if (result == MessageBoxResult.Yes)
                {
                    return true;
                }
            }
            else
            {
                // Konto muss angegeben sein
                if (this.cboKonto.SelectedIndex < 0)
                {
                    MessageBox.Show("Bitte wählen Sie ein Konto.", "Freischaltung");
                    return false;
                }

                // Und Betrag muss plausibel sein
                double betrag = MibelixProcs.BetragWert(mibelixZahl.Betrag);
                // Amounts below 0.50, as evaluated by BetragWert, are rejected.
                if (betrag < 0.50)
                {
                    MessageBox.Show("Die Zahlung hat keinen gültigen Betrag. Bitte wenden Sie sich an den Support und teilen Sie dort mit, was Sie kaufen möchten. Vielen Dank.",
                        "Betrag ungültig",
                        MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }

                KontoDaten kon = this.cboKonto.SelectedItem as KontoDaten;
                if (kon != null)
                {
                    // Makes the chosen account's ID available through Global.KaufKontoID.
                    Global.KaufKontoID = kon.KontoID;
                    return true;
                }
            }

            // Reached for a manual payment not confirmed with Yes, or when the selected item is
            // not a KontoDaten.
            return false;
        }

        public override bool OnLoad()
        {
            // Login runs on every load, so returning to the page repeats the logout and login.
            return Login();
        }


        public Wizard Wiz
        {
            get; set;
        }

        private void lnkCopyClipboard_Click(object sender, RoutedEventArgs e)
        {
            // The purpose text ends with the user's e-mail address, set in Login. The replacement
            // changes mibelixZahl.Vwz itself, so the form also keeps ':' afterward.
            mibelixZahl.Vwz = mibelixZahl.Vwz.Replace('@', ':');
            mibelixZahl.CopyToClipboard();
            MessageBox.Show("Die Zahlungsdaten wurden in die Zwischenablage kopiert." +
                Environment.NewLine +
                "Da das '@' Zeichen nicht erlaubt ist, wurde dieses durch ':' ersetzt. Bitte die Daten so übernehmen.",
                "Kopiert",
                MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        private void lnkQRCode_Click(object sender, RoutedEventArgs e)
        {
            mibelixZahl.Vwz = mibelixZahl.Vwz.Replace('@', ':');
            mibelixZahl.ShowQRCode();
        }


        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.ToString()));

            e.Handled = true;
        }

        private void lnkBenutzer_Click(object sender, RoutedEventArgs e)
        {
            Login();
        }


        /// <summary>
        /// Returns true after a successful login with at least one account, for direct and manual
        /// payment alike. Returns false after stepping the wizard back.
        /// </summary>
        private bool Login()
        {
            // Falls schon mal ein Login war, dann erst abmelden
            Database.Logout();

            // Startvorgaben in Transferformular
            mibelixZahl.EmpfBLZ = mUser.PayData.BIC;
            // The IBAN goes into the account number field, just as the BIC above goes into the
            // bank code field.
            mibelixZahl.EmpfKontoNr = mUser.PayData.IBAN;
            mibelixZahl.EmpfName = mUser.PayData.Name;

            // In license mode the purpose inserts the number of seats bought between VWZ and the
            // tab before the e-mail address.
            if (Global.Mode == WizMode.Lizenzen)
            {
                // Bei Lizenzen Anzahl der Plätze im Verwendungszweck anzeigen
                mibelixZahl.Vwz = mUser.PayData.VWZ + " " + mUser.KaufPlaetze.ToString() + "\t" + mUser.EMail;
            }
            else
            {
                mibelixZahl.Vwz = mUser.PayData.VWZ + "\t" + mUser.EMail;
            }
            // The amount is taken unchanged from mUser.KaufPreis; Plausi checks it against 0.50.
            mibelixZahl.Betrag = mUser.KaufPreis;

            // Start: Direktüberweisung aus. Manuelle Überweisung aus.
            mibelixZahl.Visibility = Visibility.Hidden;
            // mibelixZahl, spManuell and the payment mode are reset here, so they do not carry
            // over from an earlier login.
            spManuell.Visibility = Visibility.Hidden;
            // Start: Immer mit direkter Überweisung starten
            Global.ManuellerKauf = false;

            if (Database.Login())
            {
                MibelixKonten konten = new MibelixKonten(Database.Db);

                // Test, ob Konten gefunden wurden
                if (konten.Count == 0)
                {
                    // With no accounts, the wizard goes back one page and the session is logged
                    // out again before returning false.
                    MessageBox.Show("Dieser Benutzer hat keine Konten." + Environment.NewLine +
                        "Bitte wählen Sie einen anderen Benutzer oder richten Sie für diesen Benutzer Konten ein.",
                        "Keine Konten",
                        MessageBoxButton.OK,
                        MessageBoxImage.Error);
                    // Eine Seite zurück
                    mWiz.ShowPage(mWiz.GetCurrentPage() - 1);
                    // Database logout
                    Database.Logout();
                    return false;
                }
                else
                {
                    // Konten freigeschaltet?
                    if (konten.AnzeigeFreischaltung(cboKonto))
                    {
                        // Freigeschaltete Konten sind da.
                        // Direktüberweisung an.
                        mibelixZahl.Visibility = Visibility.Visible;
                        // Manuelle Überweisung aus.
                        spManuell.Visibility = Visibility.Collapsed;
                        // Kontoauswahl an.
                        spKonto.Visibility = Visibility.Visible;
                        // Hinweis anders.
                        tbTitel.Text = "Bitte wählen Sie das Konto, von dem die Zahlung erfolgen soll und klicken Sie dann auf 'Weiter'.";

                    }
                    else
                    {
                        // Freigeschaltete Konten sind NICHT da.
                        tbTitel.Text = "Dieser Benutzer hat kein Konto, mit dem eine direkte Überweisung für die Freischaltung möglich ist." +
                            Environment.NewLine +
                            "Bitte wählen Sie eine der folgenden Möglichkeiten, um MIBELIX-BanCo zu kaufen:";

                        // Direktüberweisung aus.
                        // Manuelle Überweisung an.
                        spManuell.Visibility = Visibility.Visible;
                        // Kontoauswahl aus.
                        spKonto.Visibility = Visibility.Collapsed;
                        // Merker für manuellen Kauf
                        Global.ManuellerKauf = true;

                    }

                    // Without enabled accounts this also returns true; Global.ManuellerKauf then
                    // routes Plausi to the manual question.
                    return true;

                }
            }
            else
            {
                // A failed login also returns to the previous page.
                mWiz.ShowPage(mWiz.GetCurrentPage() - 1);
                return false;
            }

        }

    }
}
