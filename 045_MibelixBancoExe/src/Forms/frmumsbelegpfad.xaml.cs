/*
 * Dialog for picking, viewing or removing the document file linked to a selected transaction,
 * shown as either an absolute path or a path under a root folder. The public fields Result,
 * Relativ, RootPath and Pfad carry the outcome once the window closes. Ok validates the file text
 * and, in relative mode, the root folder before setting Result. Choosing a new root folder can
 * rebuild the shown path from the path as stored in the database. The relative/absolute choice
 * starts from BralaLia.Flag.UmsBelegRelativ and is written back to it only on a successful Ok.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using Mibelix.Banco.Option;
using MibelixCtlOp = Mibelix.Banco.Option.BralaLia;

namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>
    /// Interaction logic for frmUmsBelegPfad.xaml
    /// </summary>
    public partial class frmUmsBelegPfad : MibelixFormBase
    {
        /// <summary>
        /// Set to true only by a valid Ok or a confirmed delete, so closing any other way leaves it
        /// false.
        /// </summary>
        public bool Result = false;
        public bool Relativ = false;
        public string RootPath = "";
        public string Pfad = "";
        /// <summary>
        /// Path as stored in the database, which may be relative; cmdRootPfad_Click uses it to
        /// rebuild the full path under a new root.
        /// </summary>
        private string mDateiInDb = "";

        public frmUmsBelegPfad(bool editModus, string datei, string dateiInDb)
        {
            InitializeComponent();
            tbUnten.Add("_Ok", "ok");
            tbUnten.Add("_Abbrechen", "cancel");
            if (editModus)
            {
                tbTitel.Text = "Dem ausgewählten Umsatz ist folgendes Dokument zugeordnet";
            }
            else
            {
                tbTitel.Text = "Wählen Sie eine Datei, die dem ausgewählten Umsatz zugeordnet werden soll";
            }

            optRelativ.IsChecked = BralaLia.Flag.UmsBelegRelativ;
            optAbsolut.IsChecked = !BralaLia.Flag.UmsBelegRelativ;
            txtRootPfad.Text = clsUms.UmsRootPath;
            txtPfad.Text = datei;
            mDateiInDb = dateiInDb;
            Result = false;
        }
        /// <summary>
        /// Every key other than "ok", including "cancel", just closes the window and leaves Result
        /// false.
        /// </summary>
        private void tbUnten_Click(string key)
        {
            switch (key)
            {
                case "ok":
                    Ok();
                    break;
                default:
                    this.Close();
                    break;
            }

        }
        private void optAbsolut_Checked(object sender, RoutedEventArgs e)
        {
            txtRootPfad.IsEnabled = false;
            cmdRootPfad.IsEnabled = false;
        }
        private void optRelativ_Checked(object sender, RoutedEventArgs e)
        {
            txtRootPfad.IsEnabled = true;
            cmdRootPfad.IsEnabled = true;
        }
        private void Ok()
        {
            Pfad = txtPfad.Text;
            // Rejects empty or very short text such as "C:". Whether the file exists is not
            // checked here, unlike in cmdOpen_Click.
            if (Pfad.Length < 3)
            {
                BralaLia.MsgBox("Bitte wählen Sie eine gültige Datei aus");
                return;
            }
            else
            {
                if ((bool)optAbsolut.IsChecked)
                {
                    RootPath = "";
                    Relativ = false;
                }
                else
                {
                    // Needs more than 3 characters, so a bare drive root such as "C:\" (exactly 3)
                    // is refused even though it exists.
                    if (txtRootPfad.Text.Length > 3 && Directory.Exists(txtRootPfad.Text))
                    {
                        RootPath = txtRootPfad.Text;
                        Relativ = true;
                    }
                    else
                    {
                        BralaLia.MsgBox("Bitte wählen Sie ein gültiges Grund-Verzeichnis");
                        return;
                    }
                }
                Result = true;
                // The preference is saved only after validation passes, so cancelling keeps the
                // previous setting.
                BralaLia.Flag.UmsBelegRelativ = Relativ;
                this.Close();
            }


        }

        private void cmdPfad_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();
            dlg.FileName = txtPfad.Text;
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                txtPfad.Text = dlg.FileName;
            }
        }

        private void cmdOpen_Click(object sender, RoutedEventArgs e)
        {
            // Process.Start with a file path opens it in the program associated with its type.
            if (txtPfad.Text.Length > 3 && File.Exists(txtPfad.Text))
            {
                Process.Start(txtPfad.Text);
            }
            else
            {
                BralaLia.MsgBox("Bitte wählen Sie eine gültige Datei.");
                return;
            }
        }

        private void cmdRootPfad_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();
            dlg.SelectedPath = txtRootPfad.Text;
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Choosing the same folder again changes nothing and skips the confirmation.
                if (txtRootPfad.Text != dlg.SelectedPath)
                {
                    if (MessageBox.Show("Möchten Sie diesen Grund-Pfad für die Speicherung ändern, damit ändert sich dies für alle relativ gespeicherten Dokumente?", 
                        "Pfad ändern", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        txtRootPfad.Text = dlg.SelectedPath;
                        try
                        {
                            // Only a relative stored path is rebuilt. An absolute one stays as
                            // shown, and any exception from GetFullPath is swallowed, leaving the
                            // old text next to the new root.
                            if (!Path.IsPathRooted(mDateiInDb))
                            {
                                txtPfad.Text = MibelixCtlOp.GetFullPath(txtRootPfad.Text, mDateiInDb);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
        }

        private void CmdDelete_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Möchten Sie die Zuordnung löschen?", "Löschen", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                // An empty Pfad with Result true tells the reader of these fields to remove the
                // link. Relativ and RootPath keep their earlier values.
                Pfad = "";
                Result = true;
                this.Close();
            }
        }
    }
}
