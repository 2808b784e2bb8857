/*
 * A wizard page that collects a user ID, a customer ID and optionally a security mode, stores them
 * in Global and runs the first HBCI initialization when the page is validated. OnLoad fills the
 * fields from Global according to the medium, disables the keys button and starts a timer that
 * moves focus to the user field once. Plausi checks the input and writes Global.Benutzer, KundenId
 * and Modus before calling Global.HbciFirstInit. On failure it enables the keys button and focuses
 * the field reported as wrong.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Hbci.Chip;
using Mibelix.Banco.Misc;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Wizard;
using Mibelix.Banco.ChipcardVerwaltung;
using System.Timers;
using Mibelix.Banco.Option;


namespace Mibelix.Banco.Hbci.Chip
{
    /// <summary>
    /// Interaction logic for Zugang.xaml
    /// </summary>
    public partial class Zugang : MibelixWizardPage
    {
        public static HbSecModus Modus;
        /// <summary>
        /// Created in OnLoad and stopped and cleared by its own handler after the first tick.
        /// </summary>
        private Timer mTimer;

        public Zugang()
        {
            InitializeComponent();
            
        }

        public Grid GetGrid()
        {
            return grd;
        }

        public override bool Plausi()
        {
            // HbciFirstInit fills this with the rejected field, and FalscheDaten uses it to choose
            // focus.
            HbElementTyp FalschElement = new HbElementTyp();

            txtBenutzer.Text = txtBenutzer.Text.Trim();
            // The check runs on the trimmed text, so " a " is rejected as a single character.
            if (txtBenutzer.Text.Length < 2)
            {
                BralaLia.MsgBox("Bitte geben Sie eine gültige Benutzerkennung ein.");
                this.txtBenutzer.Focus();
                return false;
            }

            Global.Benutzer = txtBenutzer.Text;

            txtKundenId.Text = txtKundenId.Text.Trim();
            // Null characters at either end are removed as well as whitespace.
            txtKundenId.Text = txtKundenId.Text.Trim('\0');
            if (txtKundenId.Text == "")
            {
                Global.KundenId = Global.Benutzer;
            }
            else
            {
                Global.KundenId = txtKundenId.Text;
            }

            // If the combo is hidden, empty or holds no SicherheitsModus selection, Global.Modus
            // keeps its previous value.
            if (cboSicherheit.Visibility == Visibility.Visible && cboSicherheit.Items.Count > 0)
            {
                if (cboSicherheit.SelectedItem is SicherheitsModus)
                {
                    SicherheitsModus mod = (SicherheitsModus)cboSicherheit.SelectedItem;
                    Global.Modus = mod.Modus;
                }
            }

            // Global.Benutzer, KundenId and Modus must already be set here.
            if (Global.HbciFirstInit(ref FalschElement))
            {
                Global.Result = true;
                return true;
            }

            btnKeys.IsEnabled = true;
            FalscheDaten(FalschElement);
            return false;
        }

        public override bool OnLoad()
        {
            btnKeys.IsEnabled = false;
            zeigeBenutzerDaten();
            // Elapsed fires on a thread-pool thread, so the handler uses Dispatcher.BeginInvoke to
            // set focus on the UI thread about 100 ms after load.
            mTimer = new Timer(100);
            mTimer.Elapsed += Timer_Elapsed;
            mTimer.Start();
            return true;
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.txtBenutzer.Focus();
            }
            ));
            mTimer.Stop();
            mTimer = null;
        }

        private void zeigeBenutzerDaten()
        {
            tbBenutzer.Text = Global.LabelBenKennung;
            tbKundenId.Text = Global.LabelKundenId;
            // zeigeComboBoxSicherheit may show the combo, and its label then takes the same
            // visibility.
            tbSicherheit.Visibility = Visibility.Hidden;
            cboSicherheit.Visibility = Visibility.Hidden;

            Global.zeigeComboBoxSicherheit(cboSicherheit);

            if (Global.Medium == HbMedium.hbmPinTan || Global.Medium == HbMedium.hbmPinTan3)
            {
                // A different user in the text box makes the old customer ID invalid.
                if (txtBenutzer.Text != Global.Benutzer) txtKundenId.Text = "";

                // For a new file, the typed user ID is left unchanged.
                if (Global.Verfahren == Global.einrTyp.NeueDatei)
                {

                }
                else
                {
                    txtBenutzer.Text = Global.Benutzer;
                }
            }
            else
                if (Global.Medium == HbMedium.hbmChipcard)
            {
                txtBenutzer.Text = Global.Benutzer;
                txtKundenId.Text = Global.KundenId;
                tbSicherheit.Text = "Sicherheitsverfahren";
            }
            else
            {
                tbTitel.Text = "Bitte überprüfen Sie die Benutzerkennung und geben Sie bei Bedarf noch die Kunden-ID ein.";
            }

            tbSicherheit.Visibility = cboSicherheit.Visibility;
        }

        private void FalscheDaten(HbElementTyp FalschElement)
        {
            // Any other element type leaves focus where it is.
            switch (FalschElement)
            {
                case HbElementTyp.hbetKundenId:
                    this.txtKundenId.Focus();
                    return;
                case HbElementTyp.hbetBenutzer:
                    this.txtBenutzer.Focus();
                    return;
            }
        }

        private  void btnKeys_Click(object sender, RoutedEventArgs e)
        {
            // The card version from the reader's chip card is passed to the constructor with the
            // user and owner.
            eVersion isV11 = Global.mReader.Chipcard.GetCardVersionIntern();
            MibelixChipVerwaltung inst = new MibelixChipVerwaltung(Global.Benutzer, isV11, Global.Owner);
        }
    }
}
