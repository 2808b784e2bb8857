/*
 * Filter dialog for the category list. The filter criteria live in static properties, so they
 * persist between instances: Loaded restores them into the controls, and Filter saves them back.
 * Result is true when at least one criterion is active. A separate button closes the dialog with
 * SucheKatInUms set and a month count taken from cboUmsSuche. The combo box item Tags hold numbers
 * that are parsed with StringToInt.
 */
using Mibelix.Banco;
using Mibelix.Banco.Db;
using Mibelix.Banco.Exe.Forms;
using Mibelix.Banco.Procs;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;

namespace Mibelix.Banco.Exe.Forms
{
    public partial class frmKategorieFilter : MibelixFormBase
    {
        public bool Result = false;
        /// <summary>
        /// Static properties are shared by all instances, so the last filter is pre-filled the next
        /// time the dialog opens.
        /// </summary>
        public static bool Aktiv { get; set; }
        public static string SuchText { get; set; }
        public static int EinAus { get; set; }
        public static int Zuletzt { get; set; }
        /// <summary>
        /// Per-instance value. Only the transaction-search button sets it, together with
        /// SucheKatInUms.
        /// </summary>
        public int SucheMonate { get; set; }
        public bool SucheKatInUms = false;

        public frmKategorieFilter()
        {
            InitializeComponent();
            tbUnten.Add("_Ok", "ok");
            tbUnten.Add("_Abbrechen", "cancel");
        }

        private void tbUnten_Click(string key)
        {
            switch (key)
            {
                case "ok":
                    Filter();
                    break;
                default:
                    this.Close();
                    break;
            }
        }

        private void MibelixFormBase_Loaded(object sender, RoutedEventArgs e)
        {
            // Zuletzt > 0 means the period filter is active. The loop selects the item whose Tag
            // equals it. If no Tag matches, the checkbox is checked but no period is selected.
            if (Zuletzt > 0)
            {
                chkZuletzt.IsChecked = true;
                foreach (ComboBoxItem item in cboZuletzt.Items)
                {
                    if (Zuletzt == MibelixProcs.StringToInt(item.Tag.ToString()))
                    {
                        cboZuletzt.SelectedItem = item;
                        break;
                    }
                }
            }
            // EinAus is used directly as the combo index. Index 0 counts as no restriction when
            // Result is computed.
            cboEinAus.SelectedIndex = EinAus;
            chkAktiv.IsChecked = Aktiv;
            txtSuchText.Text = SuchText;
            txtSuchText.Focus();
        }

        void Filter()
        {
            if (chkZuletzt.IsChecked.Value)
            {
                // A checked period filter without a selected period keeps the dialog open.
                if (cboZuletzt.SelectedIndex < 0)
                {
                    System.Windows.MessageBox.Show("Bitte wählen Sie den gewünschten Zeitraum", "Zeitraum", MessageBoxButton.OK, MessageBoxImage.Warning);
                    cboZuletzt.Focus();
                    return;
                }
                Zuletzt = MibelixProcs.StringToInt(((ComboBoxItem)cboZuletzt.SelectedItem).Tag.ToString());
            }
            else
                Zuletzt = 0;

            EinAus = cboEinAus.SelectedIndex;
            Aktiv = chkAktiv.IsChecked.Value;
            SuchText = txtSuchText.Text;
            // Any single criterion makes Result true. For example, empty text, index 0, Aktiv
            // unchecked and Zuletzt 0 give false, meaning no filter.
            if (SuchText.Length > 0 || EinAus > 0 || Aktiv || Zuletzt > 0)
                Result = true;
            else
                Result = false;
            this.Close();
        }

        private void btnUmsSuche_Click(object sender, RoutedEventArgs e)
        {
            this.SucheMonate = MibelixProcs.StringToInt(((ComboBoxItem)cboUmsSuche.SelectedItem).Tag.ToString());
            this.SucheKatInUms = true;
            this.Close();
        }

        private void cboZuletzt_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Choosing a period turns the period filter on automatically.
            chkZuletzt.IsChecked = true;
        }

        private void MibelixFormBase_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter || e.Key == Key.Return)
            {
                // Enter applies the filter, the same as Ok.
                Filter();
            }
        }
    }
}
