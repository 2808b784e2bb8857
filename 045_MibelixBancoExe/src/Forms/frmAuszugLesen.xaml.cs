/*
 * A dialog that gathers the options for reading statement files from a folder and shows a live
 * count of the matching files. The caller reads the public fields after the dialog closes. Result
 * tells it whether the user confirmed. bSaveInDb, bOverwrite and sAuszDir hold the checkbox states
 * and folder from Ok. sAnfang and sFormat form the file pattern: an optional account-number prefix
 * plus an extension mask set by the format options. Every change to the folder, the prefix
 * checkbox or the format recounts the files through zeigeAnzahl.
 */
namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>
    /// Interaction Logic for frmAuszugLesen.xaml
    /// </summary>
    public partial class frmAuszugLesen
    {

        public bool bSaveInDb;
        public string sAnfang;
        public string sFormat;
        public string sAuszDir;

        public bool Result;

        public bool bOverwrite;


        public frmAuszugLesen()
        {
            InitializeComponent();
            tbUnten.Add("_Ok", "ok");
            tbUnten.Add("_Abbrechen", "cancel");

        }

        /// <summary>
        /// Keys other than "ok" and "cancel" leave the dialog open.
        /// </summary>
        private void tbUnten_Click( string key )
        {

            switch ( key ) {
                case "cancel":
                    Result = false;
                    Close();
                    break;
                case "ok":
                    Result = true;
                    bSaveInDb = chkInDb.IsChecked.Value;
                    bOverwrite = chkOverwriteOld.IsChecked.Value;
                    sAuszDir = txtOrdner.Text;

                    // When statements are not stored in the database, frmAuszugPfad asks for a
                    // storage location. Its Result replaces this dialog's Result, so cancelling
                    // there returns false even though Ok was pressed.
                    if ( !bSaveInDb ) {
                        // wo sollen Auszüge abgelegt werden ????
                        var dlg = new frmAuszugPfad();
                        dlg.ShowDialog();
                        Result = dlg.Result;
                    }

                    Close();
                    break;
            }
        }

        private void chkKonto_Click( object sender, System.Windows.RoutedEventArgs e )
        {

            zeigeAnzahl();
        }

        private void cmdOrdner_Click( object sender, System.Windows.RoutedEventArgs e )
        {

            var fb = new System.Windows.Forms.FolderBrowserDialog();
            fb.Description = "Bitte wählen Sie den Ordner mit den einzulesenden Auszügen";

            // With an empty box, the browser starts at the stored statement directory. Otherwise
            // it starts at the parent of the current text, so "C:\A\B" opens at "C:\A".
            if (string.IsNullOrWhiteSpace(txtOrdner.Text))
                fb.SelectedPath = Option.BralaLia.GetSetting(Option.BralaLia.mibelixSettings.setAuszDir);
            else
                fb.SelectedPath = System.IO.Path.GetDirectoryName(txtOrdner.Text);

            if ( fb.ShowDialog() == System.Windows.Forms.DialogResult.Cancel )
                return;

            txtOrdner.Text = fb.SelectedPath;

            zeigeAnzahl();
        }

        private void MibelixFormBase_Loaded( object sender, System.Windows.RoutedEventArgs e )
        {

            txtOrdner.Text = Option.BralaLia.Setting.PdfPath;
            txtKonto.Text = User.AktivKonto.KontoNummer;
            chkInDb.IsChecked = Option.BralaLia.Flag.AuszugInDB;

            // Checking the PDF option runs optPdf_Checked, which sets sFormat to "*.pdf" as the
            // default pattern.
            optPdf.IsChecked = true;
        }

        private void zeigeAnzahl()
        {

            // With no folder, no count is made, and tbAnzahl keeps its previous text.
            if ( txtOrdner.Text != "" ) {

                if ( chkKonto.IsChecked.Value )
                    sAnfang = txtKonto.Text;
                else
                    sAnfang = "";

                // With the account checkbox set and account "123", the pattern is "123*.pdf".
                // Without it, the pattern is "*.pdf".
                long l = Pages.pageKontoauszuege.CountFiles(txtOrdner.Text, sAnfang + sFormat);
                if ( l == 0 )
                    tbAnzahl.Text = "Keine Auszüge in diesem Ordner gefunden";
                else if ( l == 1 )
                    tbAnzahl.Text = "Ein Auszug gefunden";
                else
                    tbAnzahl.Text = l.ToString() + " Auszüge gefunden";
            }
        }

        private void optPdf_Checked( object sender, System.Windows.RoutedEventArgs e )
        {

            sFormat = "*.pdf";
            zeigeAnzahl();
        }

        private void optSta_Checked( object sender, System.Windows.RoutedEventArgs e )
        {

            sFormat = "*.sta";
            zeigeAnzahl();
        }
    }
}
