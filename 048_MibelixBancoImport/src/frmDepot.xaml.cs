/*
 * A dialog shows a message set by the caller through Label and offers two choices as radio
 * buttons. Checking rbSave sets Option to 1 and checking rbDelSave sets it to 0. OK closes the
 * dialog with DialogResult true, and Abbrechen closes it without a result, so ShowDialog returns
 * false. The caller reads Option afterwards.
 */
using Mibelix.Banco.Option;
using Mibelix.Banco.Serialize;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Mibelix.Banco.Import
{
    /// <summary>
    /// Interaktionslogik für frmDepot.xaml
    /// </summary>
    public partial class frmDepot : Window
    {
        /// <summary>
        /// Starts at 1, so without a Checked event from either radio button the caller sees the
        /// rbSave value.
        /// </summary>
        private int mOption = 1;

        public frmDepot()
        {
            InitializeComponent();

            MibelixSerializer ser = BralaLia.Serializer; var col = ser.Colors;
            this.Background = col.Farben.GetColor(BanCoColors.eColors.controls);
            tbUnten.Background = this.Background;

            tbUnten.Add("OK", "ok");
            tbUnten.Add("Abbrechen", "cancel");
            return;
        }
        public string Label
        {
            // Write-only; the text goes straight into the label.
            set { lbl.Content = value; }
        }
        public int Option
        {
            get { return this.mOption; }
            set { this.mOption = value; }
        }
        private void tbUnten_Click(string key)
        {
            switch (key)
            {
                case "ok":
                    // No validation; any current Option is accepted.
                    DialogResult = true;
                    break;

                case "cancel":
                    this.Close();
                    break;
            }
        }

        private void rbSave_Checked(object sender, RoutedEventArgs e)
        {
            mOption = 1;
        }

        private void rbDelSave_Checked(object sender, RoutedEventArgs e)
        {
            mOption = 0;
        }
    }
}
