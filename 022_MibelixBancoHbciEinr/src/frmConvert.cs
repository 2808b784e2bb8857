/*
 * Dialog that proposes a target key file name derived from a given file and lets the user change
 * it by hand or through a save dialog. On OK it reports the chosen name in DateiName with Result
 * true. Cancel closes with Result false and DateiName still holding the proposal.
 */
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using System;
using System.Windows;
using Microsoft.Win32;
using System.IO;
using Mibelix.Banco.Crypt;


namespace Mibelix.Banco.Hbci.Einr
{
    /// <summary>
    /// Interaktionslogik für frmConvert.xaml
    /// </summary>
    public partial class frmConvert : Window
    {
        public string DateiName = "";
        public bool Result = false;

        public frmConvert(string fileName)
        {
            InitializeComponent();

            DateiName = fileName;

            // An existing .key file gets an "_mibelix" suffix so the converted key never
            // overwrites its source; e.g. C:\k\bank.key becomes C:\k\bank_mibelix.key.
            if (Path.GetExtension(fileName).ToLower() == ".key")
            {
                DateiName = Path.GetDirectoryName(fileName) + "\\" + Path.GetFileNameWithoutExtension(fileName) + "_mibelix.key";
            }
            else
            {
                // Any other extension is replaced, e.g. C:\k\bank.rdh becomes C:\k\bank.key.
                DateiName = Path.ChangeExtension(fileName,".key");
            }

            txtDatei.Text = DateiName;
        }

        private void cmdCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void CmdDatei_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog oDlg = new SaveFileDialog();

            oDlg.Title = "Sicherheitsdatei";
            oDlg.DefaultExt = ".key";
            oDlg.Filter = "MIBELIX-BanCo-Sicherheitsdatei (*.key)|*.key|DataDesign-Datei (Wiso/Quicken) (*.rdh)|*.rdh|alle (*.*)|*.*";
            oDlg.FileName = txtDatei.Text;
            
            if (oDlg.ShowDialog().Value)
            {
                txtDatei.Text = oDlg.FileName;
            }
        }

        private void CmdOk_Click(object sender, RoutedEventArgs e)
        {
            // Text typed directly into the field is taken as well, not only a name picked in the
            // save dialog.
            DateiName = txtDatei.Text;

            Result = true;

            Close();
        }
    }
}
