/*
 * Asks what to do about an export file that already exists and reports the answer through Option:
 * 0 for this file only, 1 for all, 2 for none and 3 for cancel.
 */
namespace Mibelix.Banco.Export
{
    using System.Windows;

    public partial class frmOverwrite : Window
    { 
        public frmOverwrite()
        {
            InitializeComponent();
        }

        public frmOverwrite(string sInfo)
        {
            InitializeComponent();
            this.Background = Mibelix.Banco.Option.BralaLia.Serializer.Colors.Farben.GetColor(Serialize.BanCoColors.eColors.clrEinstellungen);
            txtFile.Text = "Die Datei " + sInfo + " existiert bereits!" + System.Environment.NewLine + "Was möchten Sie tun?";
        }

        /// <summary>
        /// Starts at 0, so confirming without touching a radio button means this file only.
        /// </summary>
        private int mOption = 0;
        public int Option
        { get { return mOption; } set { mOption = value; } }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Closing forces cancel, so the caller sees 3 together with a false dialog result.
            Option = 3;
            this.DialogResult = false;
        }

        private void rbOne_Click(object sender, RoutedEventArgs e)
        { 
            mOption = 0;
        }

        private void rbAll_Click(object sender, RoutedEventArgs e)
        {
            mOption = 1;
        }

        private void rbNone_Click(object sender, RoutedEventArgs e)
        {
            mOption = 2;
        }

        private void rbCancel_Click(object sender, RoutedEventArgs e)
        {
            mOption = 3;
        }
    }
}
