/*
 * Collects the name and PayPal API credentials for a new PayPal account on a wizard page, then
 * writes them as one new row in the Konten table. OnLoad offers EUR as the only currency. Plausi
 * is the single entry point that both validates and saves: it checks each field in turn, focuses
 * the first bad one and returns false, and only when all pass does it insert the row and store the
 * outcome in the shared static Forms.frmKontoNeu.Result. Typed '@' characters are blocked in the
 * API identifier box as they are entered.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Mibelix.Banco.Option;

namespace Mibelix.Banco.Exe.Tabs
{
    /// <summary>
    /// Interaction logic for KontoNeuPayPal.xaml
    /// </summary>
    public partial class KontoNeuPayPal : Wizard.MibelixWizardPage
    {
        public KontoNeuPayPal()
        {
            InitializeComponent();
        }

        public Grid GetGrid()
        {
            return grd;
        }

        /// <summary>
        /// Clearing before adding keeps the list at exactly one entry on repeated loads, and
        /// selecting index 0 makes cboWaehrung.Text read "EUR" when the row is written.
        /// </summary>
        public override bool OnLoad()
        {
            cboWaehrung.Items.Clear();
            cboWaehrung.Items.Add("EUR");
            cboWaehrung.SelectedIndex = 0;
            return true;
        }

        /// <summary>
        /// Any exception, whether from the checks or from the database write, is shown in a message
        /// box and turns into false, so the wizard does not treat the page as done.
        /// </summary>
        public override bool Plausi()
        {
            try
            {
                // Minimum lengths are name 2, API identifier 6, password 8 and signature 8
                // characters; a name "ab" passes, "a" fails.
                if (txtKontoName.Text.Length < 2)
                {
                    BralaLia.MsgBox("Bitte geben Sie einen Konto-Namen ein.");
                    txtKontoName.Focus();
                    return false;
                }

                if (txtKontoName.Text.Contains("@"))
                {
                    BralaLia.MsgBox("Im Konto-Namen darf das Zeichen '@' nicht verwendet werden.");
                    txtKontoName.Focus();
                    return false;
                }

                if (txtBenutzer.Text.Length < 6)
                {
                    BralaLia.MsgBox("Bitte geben Sie eine gültige API-Kennung ein.");
                    txtBenutzer.Focus();
                    return false;
                }

                // Typed '@' is already blocked in txtBenutzer_PreviewTextInput; this check covers
                // the finished text however it got into the box.
                if (txtBenutzer.Text.Contains("@"))
                {
                    BralaLia.MsgBox("Die API-Kennung darf kein @-Zeichen enthalten. Bitte beachten Sie, dass Sie einen speziellen Api-Zugang mit gesonderten Zugangsdaten benötigen.");
                    txtBenutzer.Focus();
                    return false;
                }

                if (txtPasswort.Text.Length < 8)
                {
                    BralaLia.MsgBox("Bitte geben Sie ein gültiges API-Passwort ein.");
                    txtPasswort.Focus();
                    return false;
                }

                if (txtUnterschrift.Text.Length < 8)
                {
                    BralaLia.MsgBox("Bitte geben Sie eine gültige Unterschrift ein.");
                    txtUnterschrift.Focus();
                    return false;
                }

                Db.RecordSet rs = new Db.RecordSet("SELECT * FROM Konten", User.Db);
                rs.AddNew();

                // The ID is the highest existing ID plus one, while Nr comes separately from
                // DbGetNextNr.
                int id = clsDb.FindLastID("Konten") + 1;
                rs.SetLong("ID", id);
                rs.SetLong("Nr", clsDb.DbGetNextNr("Konten"));
                // The API identifier, password and signature are kept in the general-purpose
                // columns KontoNummer, UnterKonto and Medien.
                rs.SetValue("KontoNummer", txtBenutzer.Text);
                rs.SetValue("BLZ_Konto", "");
                rs.SetValue("KontoName", txtKontoName.Text);
                rs.SetValue("Name", "");
                rs.SetValue("UnterKonto", txtPasswort.Text);
                rs.SetValue("Medien", txtUnterschrift.Text);
                rs.SetValue("KontoWährung", cboWaehrung.Text);
                rs.SetLong("KontoTyp", (int)Procs.mibelixKontoTyp.PayPal);

                rs.SetValue("Kontoproduktbezeichnung", "PayPal -Konto");
                rs.SetValue("KundenID", "PayPal");

                rs.SetValue("Saldo", "");
                rs.SetLong("BankID", 0);
                rs.SetValue("Icon", "PayPal");
                // The flags are combined with bitwise OR so that both statement and transaction
                // retrieval are enabled for this account.
                rs.SetLong("Abruf", (int)(Konten.Abruf.Kontoauszug | Konten.Abruf.Umsaetze));

                rs.Update();
                rs.Close();

                BralaLia.MsgBox("Das PayPal-Konto wurde erstellt.");

                // Records in the static Result on frmKontoNeu that this page created a PayPal
                // account.
                Forms.frmKontoNeu.Result = Forms.frmKontoNeu.eResult.PayPal;
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "PayPal-Konto anlegen");
                return false;
            }
        }

        public void OnWizardBackClick()
        {
            // Nichts machen
        }

        public void OnWizardForwardClick()
        {
            // nichts machen
        }

        private void txtPayPalBenutzer_KeyPress(int KeyAscii)
        {
        }

        private void txtPayPalKontoName_KeyPress(int KeyAscii)
        {
            if (KeyAscii == 64)   // @
                KeyAscii = 0;
        }

        private void txtBenutzer_KeyDown(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// PreviewTextInput runs before the text reaches the box, so setting Handled keeps a typed
        /// '@' out of it.
        /// </summary>
        private void txtBenutzer_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (e.Text == "@")
            {
                BralaLia.MsgBox("Das @ Zeichen ist nicht zugelassen. Bitte beachten Sie, dass Sie einen speziellen Api-Zugang mit gesonderten Zugangsdaten benötigen.");
                e.Handled = true;
            }
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // If the link cannot be opened, the error is shown in a message box and not passed
                // on.
                System.Diagnostics.Process.Start("https://www.software-vendor.example/faq/konto-einrichtung/paypal-konto-einrichten/");
            }
            catch (Exception ex)
            {
                MessageBox.Show("Fehler beim Anzeigen der Internet-Seite\n" + ex.Message, "PayPal");
            }
        }

    }
}
