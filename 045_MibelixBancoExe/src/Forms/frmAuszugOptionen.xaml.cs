/*
 * Lets the user choose whether account statements are kept in the database or in a folder, and
 * whether existing statements are moved to match. On load it fills the folder box and options from
 * stored settings. Ok validates the folder only when the folder option is chosen, writes the
 * setting and flags, closes the window, and then can move all statements into or out of the
 * database through pageKontoauszuege. Result is set true by ok and false by cancel.
 */
using System.Windows;


using Mibelix.Banco.Controls;
using System.Windows.Controls.Primitives;


using System.IO;
using Mibelix.Banco.Option;
using Mibelix.Banco.Import;
using Mibelix.Banco.Exe.Pages;
using Mibelix.Banco.Backup;
using System.Xml.Serialization;
using Mibelix.Banco.Login;
using Mibelix.Banco.Update;
using Mibelix.Banco.Serialize;
using Mibelix.Banco.Chipcard;
using Mibelix.Banco.Vertraege;


using Mibelix.Banco.Exe.Forms;
using Mibelix.Banco.Sammellauf;
using Mibelix.Banco.Hbci;

namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>
    /// Interaction logic for frmAuszugOptionen.xaml
    /// </summary>
    public partial class frmAuszugOptionen : MibelixFormBase
    {
        public string sAuszDir;
        public bool Result = false;

        public frmAuszugOptionen()
        {
            InitializeComponent();
            tbUnten.Add("_Ok", "ok");
            tbUnten.Add("_Abbrechen", "cancel");
        }

        #region toolbar unten

        private void tbUnten_Click(string key)
        {
            switch (key)
            {
                case "cancel":
                    Result = false;
                    Close();
                    break;
                case "ok":
                    Ok();
                    break;
            }
        }

        private void Ok()
        {
            Result = true;
            bool inDb;

            inDb = optInDb.IsChecked.Value;
            if (!inDb)
            {
                // A path is needed only for the folder option. An empty or nonexistent folder
                // shows a message and returns with the dialog still open and no setting or flag
                // written.
                if (string.IsNullOrEmpty(txtOrdner.Text) || !Directory.Exists(txtOrdner.Text))
                {
                    BralaLia.MsgBox("Ungültiger Pfad");
                    return;
                }
                BralaLia.Setting.PdfPath = txtOrdner.Text;
            }
            BralaLia.Flag.AuszugInDB = inDb;

            // chkInDb decides whether existing statements are moved at all; opt_Checked sets its
            // label.
            var inDir = chkInDb.IsChecked.Value;
            BralaLia.Flag.AuszgUseSubDir = chkSubDir.IsChecked.Value;
            Close();
            // The move runs after Close. With inDb true, existing statements are taken into the
            // database; with false, they are read from it and saved as files.
            if (inDir) pageKontoauszuege.MoveAllToFromDB(inDb);
        }
        #endregion
        private void cmdOrdner_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog FolderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
            FolderBrowserDialog1.Description = "Order für Auszüge wählen";

            FolderBrowserDialog1.SelectedPath = txtOrdner.Text;
            // Cancel leaves the folder box and options unchanged; any other result takes the
            // chosen path and switches to the folder option.
            if (FolderBrowserDialog1.ShowDialog() == System.Windows.Forms.DialogResult.Cancel) return;

            txtOrdner.Text = FolderBrowserDialog1.SelectedPath;
            optInPfad.IsChecked = true;
        }

        private void MibelixFormBase_Loaded(object sender, RoutedEventArgs e)
        {
            txtOrdner.Text = BralaLia.GetSetting(BralaLia.mibelixSettings.AuszugOrdner);
            if (BralaLia.Flag.AuszugInDB) optInDb.IsChecked = true;
            else optInPfad.IsChecked = true;

            chkSubDir.IsChecked = BralaLia.Flag.AuszgUseSubDir;

        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            frmAuszugPfad frm = new frmAuszugPfad();
            frm.ShowDialog();

        }        
      
        private void opt_Checked(object sender, RoutedEventArgs e)
        {
            // With the database option the label offers to take existing statements into the
            // database; otherwise it offers to read them from the database and save them as files.
            if (optInDb.IsChecked.Value) chkInDb.Content = "Vorhandene Auszüge des Kontos in Datenbank übernehmen";
            else chkInDb.Content = "Vorhandene Auszüge des Kontos aus Datenbank lesen und als Dateien speichern";
        }
    }
}
