/*
 * A dialog where the user picks an existing folder for statements and chooses the subfolder
 * option; both are stored in the shared settings. On load, the folder box is filled from the
 * stored PDF path setting and the checkbox from the AuszgUseSubDir flag. The folder button and the
 * hyperlink only change the UI or open frmAuszugPfad. Ok is the one place where the settings are
 * written.
 */
namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>
    /// Interaction Logic for frmAuszugConvert.xaml
    /// </summary>
    public partial class frmAuszugConvert
    {

        public string sAuszDir;
        public bool Result;

        public frmAuszugConvert()
        {
            InitializeComponent();
            // Only this one key is registered, so tbUnten_Click runs Ok no matter which key it
            // gets.
            tbUnten.Add("_Ok", "ok");

        }

        private void tbUnten_Click( string key )
        {

            Ok();
        }

        private void Ok()
        {

            Result = true;

            // An empty box or a folder that does not exist keeps the dialog open, and nothing is
            // stored.
            if (string.IsNullOrEmpty(txtOrdner.Text) || !System.IO.Directory.Exists(txtOrdner.Text))
            {
                Option.BralaLia.MsgBox("Ungültiger Pfad");
            }
            else
            {

                Option.BralaLia.Setting.PdfPath = txtOrdner.Text;

                Option.BralaLia.Flag.AuszgUseSubDir = (bool)chkSubDir.IsChecked;

                // The dialog closes only after both settings are written.
                Close();
            }

        }

        private void cmdOrdner_Click( object sender, System.Windows.RoutedEventArgs e )
        {

            var fb = new System.Windows.Forms.FolderBrowserDialog();
            fb.Description = "Order für Auszüge wählen";
            fb.SelectedPath = txtOrdner.Text;

            // On cancel, the text box and the option buttons stay as they were.
            if ( fb.ShowDialog() == System.Windows.Forms.DialogResult.Cancel )
                return;

            txtOrdner.Text = fb.SelectedPath;
            // Picking a folder also selects the optInPfad option.
            optInPfad.IsChecked = true;
        }

        private void MibelixFormBase_Loaded( object sender, System.Windows.RoutedEventArgs e )
        {

            txtOrdner.Text = Option.BralaLia.GetSetting(Option.BralaLia.mibelixSettings.setPdfPath);
            chkSubDir.IsChecked = Option.BralaLia.Flag.AuszgUseSubDir;
        }

        private void Hyperlink_Click( object sender, System.Windows.RoutedEventArgs e )
        {

            var dlg = new frmAuszugPfad();
            dlg.ShowDialog();
        }
    }
}
