/*
 * Asks for the starting balance of an offline account. The caller sets Saldo, First and KontoName
 * before showing the form, and the Loaded handler copies them into the text box and the heading.
 * After the form closes, the caller reads Saldo back: it holds the entered text after Ok and an
 * empty string after Cancel.
 */
using System.Windows;

namespace Mibelix.Banco.Exe.Forms
{
    public partial class frmOfflineSaldo : MibelixFormBase
    {
        public string Saldo;
        public bool First;
        public string KontoName;
        public frmOfflineSaldo()
        {
            InitializeComponent();
            tbUnten.Add("_Ok", "ok");
            tbUnten.Add("_Abbrechen", "cancel");
        }

        /// <summary>
        /// Any key closes the form. An empty text box confirmed with Ok yields the same empty Saldo
        /// as Cancel, so the caller cannot tell the two apart from Saldo alone.
        /// </summary>
        private void tbUnten_Click(string key)
        {
            switch (key)
            {
                case "ok":
                    Saldo = txtSaldo.Text;
                    break;
                case "cancel":
                    Saldo = "";
                    break;
            }
            Close();
        }

        private void MibelixFormBase_Loaded(object sender, RoutedEventArgs e)
        {
            txtSaldo.Text = Saldo;
            // First switches the heading to the two-line wording for the first booking on the
            // account.
            if (First)
            {
                tbTitel.Text = "Dies ist die erste Buchung auf dem Offline-Konto " + KontoName + System.Environment.NewLine + "Bitte wählen Sie den Ausgangs-Saldo:";
            }
            else
            {
                tbTitel.Text = "Bitte wählen Sie den Ausgangssaldo für das Offline-Konto " + KontoName + ":";
            }
        }
    }
}
