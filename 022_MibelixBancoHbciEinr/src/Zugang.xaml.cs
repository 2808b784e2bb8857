/*
 * Wizard page that collects the HBCI user ID, the customer ID and, where offered, a security mode,
 * and stores them in Global before running Global.HbciFirstInit. OnLoad fills the labels and
 * fields from Global according to the medium, and starts a one-shot timer that moves keyboard
 * focus to the user field. Plausi checks and trims the input, writes it to Global and runs the
 * first initialisation. If that fails, the element type it reports decides which field gets focus
 * again.
 */
using Mibelix.Banco.Crypt;
using Mibelix.Banco.Option;
using Mibelix.Banco.Wizard;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Mibelix.Banco.Hbci.Einr
    {
    /// <summary>
    /// Interaktionslogik für Zugang.xaml
    /// </summary>
    public partial class Zugang : MibelixWizardPage
        {
        public static Procs.HbSecModus Modus;
        /// <summary>
        /// Created in OnLoad and set back to null after its first tick.
        /// </summary>
        private System.Timers.Timer mTimer;
        private frmWizard mWiz;

        #region "allgemeine Routinen"

        public Zugang(frmWizard wiz) 
            {
            InitializeComponent();
            mWiz = wiz;
            }

        public Grid GetGrid()
            {
            return grd;
            }

        /// <summary>
        /// A user ID shorter than two characters after trimming is rejected with a message box,
        /// e.g. " a " becomes "a" with length 1 and the page stays open.
        /// </summary>
        public override bool Plausi()
            {
            HbElementTyp FalschesElement = HbElementTyp.Inhalt;

            // Benutzer-Kennung
            //-----------------
            txtBenutzer.Text = txtBenutzer.Text.Trim();
            if(txtBenutzer.Text.Length < 2) 
                {
                BralaLia.MsgBox("Bitte geben Sie eine gültige Benutzerkennung ein.");
                txtBenutzer.Focus();
                return false;
                }
            Global.Benutzer = txtBenutzer.Text;

            // Kunden-Id
            //----------
            txtKundenId.Text = txtKundenId.Text.Trim();
            // After the whitespace trim, NUL characters are also stripped, so a field holding only
            // NULs counts as empty.
            txtKundenId.Text = txtKundenId.Text.Trim(new char[] { '\0' });
            // A blank customer ID falls back to the user ID, e.g. user "ab12" with an empty field
            // gives KundenId "ab12".
            if(txtKundenId.Text == "")
                {
                Global.KundenId = Global.Benutzer;
                }
            else
                {
                Global.KundenId = txtKundenId.Text;
                }

            // Sicherheitsmodus
            //-----------------
            if(cboSicherheit.Visibility == Visibility.Visible && cboSicherheit.Items.Count > 0)
                {
                // Global.Modus keeps its previous value unless the combo is visible, has items and
                // its selection is a SicherheitsModus.
                SicherheitsModus itm = cboSicherheit.SelectedItem as SicherheitsModus;
                if(itm != null) Global.Modus = itm.Modus;
                }

            // Zugangsdaten sichern wenn alles erledigt ist
            //---------------------------------------------
            mWiz.EnableButton(1, false); // damit wird verhindert dass von zwei Threads gleichzeitig gespeichert wird

            // Button 1 stays disabled while HbciFirstInit runs and is enabled again on both the
            // success and the failure path.
            if(Global.HbciFirstInit(out FalschesElement))
                {
                Global.Result = true;
                mWiz.EnableButton(1, true);
                return true;
                }
            else
                {
                FalscheDaten(FalschesElement);
                mWiz.EnableButton(1, true);
                return false;
                }
            }

        public override bool OnLoad()
            {
            zeigeBenutzerDaten();

            // den Fokus auf die Benutzer-Kennung setzen
            mTimer = new System.Timers.Timer(100);
            // System.Timers.Timer raises Elapsed on a thread-pool thread, so the handler has to
            // marshal the focus call to the UI thread.
            mTimer.Elapsed += Timer_Elapsed;
            mTimer.Start();

            // IniBrief ausdrucken-Button
            if(Global.Modus == Procs.HbSecModus.DDV || Global.Modus == Procs.HbSecModus.Gesichert)
                spChip.Visibility = Visibility.Hidden;
            else
                spChip.Visibility = Visibility.Visible;

            // bei RDH ist der Schlüssel geheim
            if(Global.Medium == Procs.HbMedium.RDH)
                tbSicherheit.Text = "Verfahren:";
            else
                tbSicherheit.Text = "Schlüssel-Länge:";

            return true;
            }

        private void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
            {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                txtBenutzer.Focus();
            }));
            // Stopping after the first tick means focus is set only once, about 100 ms after the
            // page loads.
            mTimer.Stop();
            mTimer = null;
            }

        private void zeigeBenutzerDaten()
            {
            // Labelbeschriftungen richtigstellen

            tbBenutzer.Text = Global.LabelBenKennung;
            tbKundenId.Text = Global.LabelKundenId;

            // Both start hidden. zeigeComboBoxSicherheit may then change the combo's visibility,
            // and the label copies that state at the end of this method.
            tbSicherheit.Visibility = Visibility.Hidden;
            cboSicherheit.Visibility = Visibility.Hidden;

            Global.zeigeComboBoxSicherheit(cboSicherheit);

            if(Global.Medium == Procs.HbMedium.Chip || Global.Medium == Procs.HbMedium.Diskette)
                {
                // If the text box no longer matches the stored user ID, the customer ID is cleared
                // so a stale value isn't kept for a different user.
                if(txtBenutzer.Text != Global.Benutzer) txtKundenId.Text = ""; // manuell geänderte Benutzer-Kennung
                if(Global.Verfahren == Global.einrTyp.NeueDatei)
                    {
                    // Benutzer-ID soll neu angegeben werden, vorbelegt mit vorhandener ID
                    #region neuer Datenträger

                    #endregion
                    }
                else
                    {
                    // keine Benutzer-ID-Eingabe erforderlich, ID ist vorgegeben
                    #region bestehender Datenträger oder Anonymus

                    txtBenutzer.Text = Global.Benutzer;

                    #endregion
                    }
                }
            else if(Global.Medium == Procs.HbMedium.RDH)
                {
                // überschriebene Werte wieder richtigstellen
                txtBenutzer.Text = Global.Benutzer;
                txtKundenId.Text = Global.KundenId;

                // When called from OnLoad, this text is replaced afterwards by the RDH label set
                // there.
                tbSicherheit.Text = "Sicherheitsverfahren";
                }
            else // neues Medium
                {
                // Any medium other than Chip, Diskette or RDH only changes the title and leaves
                // the fields as they are.
                tbTitel.Text = "Bitte überprüfen Sie die Benutzerkennung und geben Sie bei Bedarf noch die Kunden-ID ein.";
                }

            // tbSicherheit wie cboSicherheit anzeigen
            tbSicherheit.Visibility = cboSicherheit.Visibility;
            }

        /// <summary>
        /// Only Login and LoginSig move focus. Any other element type leaves focus where it is.
        /// </summary>
        private void FalscheDaten(HbElementTyp FalschElement)
            {
            // den Eingabe-Fokus setzen

            switch (FalschElement)
                {
                case HbElementTyp.Login:
                    txtBenutzer.Focus();
                    break;
                case HbElementTyp.LoginSig:
                    txtKundenId.Focus();
                    break;
                }
            }

        #endregion

        #region "Button Ereignisse"

        /// <summary>
        /// The panel holding this button is hidden in DDV and Gesichert modes, so the click can
        /// only happen in other modes.
        /// </summary>
        private void btnIniBrief_Click(object sender, RoutedEventArgs e)
            {
            Global.ChipPrintIniBrief();
            }

        #endregion
        }
    }
