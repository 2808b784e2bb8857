/*
 * Wizard page that shows and edits an account's master data: number, name, holders, BLZ, IBAN,
 * BIC, currency, note, type, icon and sort position. ZeigeDetailsKonto fills the controls from an
 * account RecordSet and a bank RecordSet. It relabels or hides fields depending on whether the
 * account is offline, PayPal, EBICS or ordinary, and on Zugang.SscKonto. It also writes
 * Zugang.Medien into the clsZugangsDaten object shared with the caller. OnLoad fills the icon
 * list, and Plausi accepts every state.
 */
using System;
using Mibelix.Banco.Db;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Serialize;
using Mibelix.Banco.Option;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Mibelix.Banco.Wizard;
using Mibelix.Banco.Exe.Tabs.KontoEdit;

namespace Mibelix.Banco.Exe.Tabs {
    /// <summary>
    /// Interaction logic for KontoEditKontoDaten.xaml
    /// </summary>
    public partial class KontoEditKontoDaten : MibelixWizardPage {
        /// <summary>
        /// Shared with whoever created the page. This page reads SscKonto and writes Medien.
        /// </summary>
        public clsZugangsDaten Zugang;

        public KontoEditKontoDaten(clsZugangsDaten zugang) {
            InitializeComponent();
            this.Zugang = zugang;
        }

        public Grid GetGrid() {
            return grd;
        }

        #region Initialisierung
        public override bool OnLoad() {
            // Clearing first keeps repeated OnLoad calls from duplicating the icon entries.
            cboIcon.Items.Clear();
            foreach (ImageItem i in Global.Images.Konten) {
                cboIcon.Items.Add(i);
            }
            return true;
        }

        public override bool Plausi() {
            return true;
        }
        #endregion

        #region Events
        private void cboIcon_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            // SelectedItem becomes null when the items are cleared, so the guard skips the lookup
            // in that case.
            if (cboIcon.SelectedItem == null) return;
            string _icon = cboIcon.SelectedItem.ToString();
            // The item's ToString text is used as the key for KontoIconByName.
            imgIcon.Source = (ImageSource)Global.Images.KontoIconByName(_icon).Image;
        }
        #endregion

        #region Anzeige aktualisieren
        public void ZeigeDetailsKonto(RecordSet rsKonto, RecordSet rsBank, mibelixKontoTyp KontoTyp, bool sscKonto, bool offlineKonto) {
            // Hidden by default; only the EBICS branch below makes it visible again.
            chkEbicsSignatur.Visibility = System.Windows.Visibility.Hidden;

            Zugang.Medien = rsKonto.GetValue("Medien");

            HbSecModus secMode = (HbSecModus)rsBank.GetLong("SicherheitsModus");
           
            // PayPal accounts keep an API user name in the account-number box (relabelled further
            // down), so that case allows 100 characters instead of 32.
            if (KontoTyp == mibelixKontoTyp.MibelixKtPayPal)
                txtKontoNummer.MaxLength = 100;
            else
                txtKontoNummer.MaxLength = 32;

            txtKontoNummer.Text = rsKonto.GetValue("KontoNummer");            
            // The label is reset on every call because the PayPal branch overwrites it.
            tbKontoNummer.Text = "Konto-Nummer";                      

            txtKontoName.Text = rsKonto.GetValue("KontoName");
            txtKontoName.MaxLength = 99;


            // The single "Name" column holds both holder lines; DbSplitWert parts 1 and 2 fill the
            // two boxes.
            txtKontoInhaber1.Text = clsDb.DbSplitWert(rsKonto.GetValue("Name"), 1);
            txtKontoInhaber1.MaxLength = 40;
            txtKontoInhaber2.Text = clsDb.DbSplitWert(rsKonto.GetValue("Name"), 2);
            txtKontoInhaber2.MaxLength = 40;

            txtKontoBlz.Text = rsKonto.GetValue("BLZ_Konto");
            txtKontoBlz.MaxLength = 8;

            txtIban.Text = rsKonto.GetValue("IBAN");
            txtBic.Text = rsKonto.GetValue("BIC");
            txtWährung.Text = rsKonto.GetValue("KontoWährung");
            txtNotiz.Text = rsKonto.GetValue("Notiz");

            // Entries are rebuilt on each call. AddItem selects the entry whose type equals
            // KontoTyp, so a type missing from this list leaves nothing selected.
            cboKontoTyp.Items.Clear();
            AddItem(mibelixKontoTyp.MibelixKtNichts, "(bitte wählen)", KontoTyp);
            AddItem(mibelixKontoTyp.MibelixKtGiro   , "Online-Konto", KontoTyp);
            AddItem(mibelixKontoTyp.MibelixKtOffline_Giro, "Offline-Konto", KontoTyp);
            AddItem(mibelixKontoTyp.MibelixKtDepot  , "Wertpapierdepot", KontoTyp);
            AddItem(mibelixKontoTyp.MibelixKtGiroUndDepot, "Online- und Depot-Konto", KontoTyp);
            AddItem(mibelixKontoTyp.MibelixKtOffline_Depot, "Offline-Wertpapierdepot", KontoTyp);
            AddItem(mibelixKontoTyp.MibelixKtPayPal , "PayPal-Konto", KontoTyp);
            AddItem(mibelixKontoTyp.MibelixKtPostuebersicht0, "Rechnungs-Konto", KontoTyp);
            AddItem(mibelixKontoTyp.MibelixKtBauspar, "Bauspar-Konto", KontoTyp);

            // Icon fallback chain: first the mapped stored icon; if that is empty, the icon of the
            // loaded account with this ID; if that account is not loaded, the bank icon looked up
            // by BLZ.
            string iconWunsch = User.Konten.MapKontoIcons(rsKonto.GetValue("Icon"));
            if (iconWunsch == "") {
                KontoDaten k = User.Konten.ItemByID(rsKonto.GetLong("ID"));
                if (k == null) {
                    iconWunsch = User.Konten.BankIconByBLZ(rsKonto.GetValue("BLZ_Konto"), "");
                } else {
                    iconWunsch = k.Icon;
                }
            }
            Global.Images.ShowKontoIcons(cboIcon, iconWunsch);

            cboSort.Items.Clear();
            // "Nr" is the sort position, and -1 selects "(inaktiv)" below. Example: Count 3 and Nr
            // 2 give items 1, 2, 3, "(inaktiv)" with index 1 selected. Nr 5 would leave nothing
            // selected.
            int maxNr = rsKonto.GetLong("Nr");
            
            // With no accounts loaded, a single position 1 is offered.
            if (User.Konten.Count == 0) {
                cboSort.Items.Add(1);
            }
            else {
                for (int i = 1; i <= User.Konten.Count; i++) {
                    cboSort.Items.Add(i);
                    if (i == maxNr) cboSort.SelectedIndex = cboSort.Items.Count - 1;
                }
            }
            cboSort.Items.Add("(inaktiv)");
            if (maxNr == -1) cboSort.SelectedIndex = cboSort.Items.Count - 1;

            // The offline test comes first, so an offline account never takes the PayPal layout.
            if (offlineKonto) {
                tbKundenId.Text = "Bank-Name";
                txtKundenId.Text = rsKonto.GetValue("KundenID");
               
                tbUnterkonto.Visibility = System.Windows.Visibility.Hidden;
                txtUnterkonto.Visibility = System.Windows.Visibility.Hidden;
            }
            else if (KontoTyp == mibelixKontoTyp.MibelixKtPayPal) {
                tbKontoNummer.Text = "API-Benutzername";

                tbKundenId.Text = "Bank-Name";
                txtKundenId.Text = rsKonto.GetValue("KundenID");
                
                tbUnterkonto.Text = "API-Passwort";
                txtUnterkonto.MaxLength = 64;
                txtUnterkonto.Text = rsKonto.GetValue("UnterKonto");

                tbBlz.Text = "Unterschrift";
                txtKontoBlz.MaxLength = 64;
                txtKontoBlz.Text = rsKonto.GetValue("Medien");
            }
            else {
                if (secMode == HbSecModus.HsmEbics) {
                    tbKundenId.Text = "EBICS-AccountID";
                    chkEbicsSignatur.Visibility = System.Windows.Visibility.Visible;
                    // Bit 2048 of Flags drives the EBICS signature checkbox.
                    if ((rsKonto.GetLong("Flags") & 2048) == 0)
                        chkEbicsSignatur.IsChecked = false;
                    else
                        chkEbicsSignatur.IsChecked = true;
                }
                else
                    tbKundenId.Text = "Kunden-ID";

                tbKundenId.Visibility = System.Windows.Visibility.Visible;
                txtKundenId.Visibility = System.Windows.Visibility.Visible;
                txtKundenId.MaxLength = 40;
                txtKundenId.Text = rsKonto.GetValue("KundenID");

                // Account number and BLZ stay editable only if either function, AfNoSsc or
                // AfNoHBCI, is allowed.
                if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.AfNoSsc, false) || BralaLia.IsAllowed(BralaLia.mibelixFunctions.AfNoHBCI, false)) {
                    txtKontoNummer.IsEnabled = true;
                    txtKontoBlz.IsEnabled = true;

                }
                else {
                    txtKontoNummer.IsEnabled = false;
                    txtKontoBlz.IsEnabled = false;
                }
                
                tbUnterkonto.Text = "Unterkonto";
                txtUnterkonto.Text = rsKonto.GetValue("UnterKonto");
            }

            if (KontoTyp == mibelixKontoTyp.MibelixKtBauspar) {
                cmdBauspar.Visibility = System.Windows.Visibility.Visible;
            }
            else {
                cmdBauspar.Visibility = System.Windows.Visibility.Hidden;
            }

            // This runs last, so its "Anmeldename" label overrides the tbKundenId text set in
            // every branch above.
            if (Zugang.SscKonto) {
                txtFiliale.MaxLength = 40;
                txtFiliale.Text = rsKonto.GetValue("Medien");

                tbKundenId.Text = "Anmeldename";
            
                tbKontoBlz.Visibility = System.Windows.Visibility.Visible;
            }
            else {
                txtFiliale.Visibility = System.Windows.Visibility.Hidden;
                tbFiliale.Visibility = System.Windows.Visibility.Hidden;
                
                tbKontoBlz.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        private void AddItem(mibelixKontoTyp typ, string text, mibelixKontoTyp selTyp) {

            ComboBoxItem item = new ComboBoxItem();
            item.Content = text;
            // The enum is stored in Tag so the chosen type can be read back from the selected
            // item.
            item.Tag = typ;
            cboKontoTyp.Items.Add(item);

            if (selTyp == typ) cboKontoTyp.SelectedItem = item;
        }
        #endregion

        private void cmdBauspar_Click(object sender, System.Windows.RoutedEventArgs e) {
            Forms.frmKontoBauspar frm = new Forms.frmKontoBauspar();
            frm.ShowDialog();
        }

        private void txtBic_KeyDown(object sender, KeyEventArgs e) {
            // Handled true drops every key that clsSepa.IsKeyValidForIbanBic rejects.
            e.Handled = !clsSepa.IsKeyValidForIbanBic(e.Key);
        }

        private void txtIban_KeyDown(object sender, KeyEventArgs e) {
            e.Handled = !clsSepa.IsKeyValidForIbanBic(e.Key);
        }
    }
}
