/*
 * A WPF dialog that edits a payment order handed in by the caller. On load it fills every field
 * with sample values and HBCI-formatted dates. The payment-type combo box decides which extra
 * group is shown: foreign details, direct-debit details, or neither. OK copies all fields into the
 * caller's Auftrag and sets Result to true; Cancel only sets Result to false. The caller must
 * assign Auftrag before the user can press OK, and reads Result after the window closes.
 */
using System;
using System.Windows;
using Mibelix.Banco.NetApi;

namespace MibelixNetApi_Demo
{
    /// <summary>
    /// Interaktionslogik für Zahlung.xaml
    /// </summary>
    public partial class Zahlung : Window
    {

        /// <summary>
        /// Must be set by the caller before OK is clicked, because btnOk_Click writes straight into
        /// its Daten and ZahlungsTyp.
        /// </summary>
        public clsAuftrag Auftrag;
        /// <summary>
        /// Stays false unless OK was pressed, so closing the window any other way counts as a
        /// cancel.
        /// </summary>
        public bool Result = false;

        public Zahlung()
        {
            InitializeComponent();
        }

        private void cboArt_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Index 5 shows only the foreign-payment group and gives it a 280-pixel row while
            // collapsing the debit row.
            if (cboArt.SelectedIndex == 5)  // Auslandszahlung
            {
                grpAusland.Visibility = System.Windows.Visibility.Visible;
                grpLastschrift.Visibility = System.Windows.Visibility.Hidden;
                rowAusland.Height = new GridLength(280);
                rowLastschrift.Height = new GridLength(0);
            }
            else
                if ((cboArt.SelectedIndex == 1) || (cboArt.SelectedIndex == 3) || (cboArt.SelectedIndex == 2))
                { //Lastschriften
                    grpAusland.Visibility = System.Windows.Visibility.Hidden;
                    grpLastschrift.Visibility = System.Windows.Visibility.Visible;
                    rowAusland.Height = new GridLength(0);
                    rowLastschrift.Height = new GridLength(150);
                }
                else
                { // Überweisung       
                    grpAusland.Visibility = System.Windows.Visibility.Hidden;
                    grpLastschrift.Visibility = System.Windows.Visibility.Hidden;
                    rowAusland.Height = new GridLength(50);
                    rowLastschrift.Height = new GridLength(50);
                }
        }
        
        private void btnCancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Result = false;
            Close();
        }

        private void btnOk_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Result = true;
            // The combo index is cast directly to eZahlTyp, so the item order in the combo box
            // must match the enum's value order.
            Auftrag.ZahlungsTyp = (eZahlTyp)cboArt.SelectedIndex;
            // Values are copied as raw text with no parsing or checks, so the amount keeps the
            // comma form shown, such as "0,00".
            Auftrag.Daten.Betrag.Wert = txtBetrag.Text;
            Auftrag.Daten.GegenKonto.IBAN = txtIban.Text;
            Auftrag.Daten.GegenKonto.BIC = txtBic.Text;
            Auftrag.Daten.Empfaenger.Name = txtName.Text;
            Auftrag.Daten.Verwendungszweck = txtVwz.Text;
            Auftrag.Daten.Mandatsref = txtMandatsRef.Text;
            Auftrag.Daten.GläubigerID = txtGlaeubigerID.Text;
            Auftrag.Daten.AusstellDatum = txtAusstellDatum.Text;
            Auftrag.Daten.Sequenz = cboSequenz.Text;
            Auftrag.Daten.AusfDatum = txtDatum.Text;
            Auftrag.Daten.Auftraggeber.Strasse = txtAufStrasse.Text;
            Auftrag.Daten.Auftraggeber.Ort = txtAufOrt.Text;
            Auftrag.Daten.Auftraggeber.Land = txtAufLand.Text;
            Auftrag.Daten.Empfaenger.Strasse = txtEmpfStrasse.Text;
            Auftrag.Daten.Empfaenger.Ort = txtEmpfOrt.Text;
            Auftrag.Daten.Empfaenger.Land = txtEmpfLand.Text;
            Auftrag.Daten.Bankdaten.Name = txtBankName.Text;
            Auftrag.Daten.Bankdaten.Strasse = txtBankStrasse.Text;
            Auftrag.Daten.Bankdaten.Ort= txtBankOrt.Text;
            Auftrag.Daten.Bankdaten.Land= txtBankLand.Text;
            // Both fields are always sent as the fixed code "00", whatever is typed in the dialog.
            Auftrag.Daten.Zahlungsart = "00";
            Auftrag.Daten.Entgeltregel = "00";
            Close(); 
        }

        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            txtBetrag.Text = "0,00";
            txtVwz.Text = "Verwendungszweck";
            txtName.Text = "Empfänger-Name";
            txtIban.Text = "DE10020030xxxxxxx";
            txtBic.Text = "BICxxxxxx";
            txtAufStrasse.Text = "AuftraggeberStrasse";
            txtAufOrt.Text = "Musterstadt";
            txtAufLand.Text = "DE";
            txtEmpfStrasse.Text = "EmpfaengerStrasse";
            txtEmpfOrt.Text = "EmpfaengerOrt";
            txtEmpfLand.Text = "US";
            txtBankName.Text = "NameDerBankDesEmpfaengers";
            txtBankStrasse.Text = "BankStrasse";
            txtBankOrt.Text = "BankOrt";
            txtBankLand.Text = "US";
            txtAusstellDatum.Text = MibelixApi.ConvDate2Hbci(DateTime.Today);
            // The execution date defaults to eight days after today, while the issue date defaults
            // to today.
            txtDatum.Text = MibelixApi.ConvDate2Hbci(DateTime.Today.AddDays(8));
            txtGlaeubigerID.Text = "GLAEUBIGER_ID";
            txtMandatsRef.Text = "MAND_REF_1";
            // Changing the index from its initial -1 raises SelectionChanged, which applies the
            // layout for index 0.
            cboArt.SelectedIndex = 0;
        }
    }
}
