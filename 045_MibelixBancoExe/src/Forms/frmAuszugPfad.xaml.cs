/*
 * Lets the user choose the root for statement files: Global.PathBanCo as absolute, a relative
 * "root" marker, or a chosen directory. On load the saved User.AuszugRelativ and
 * User.AuszugRootPath settings select one of three option buttons. Ok validates the choice, writes
 * it back to User, saves it and closes the dialog. Callers can read Result after the dialog
 * closes.
 */
using Mibelix.Banco;
using Mibelix.Banco.Option;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;

namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>
    /// Interaktionslogik für frmAuszugPfad.xaml
    /// </summary>
    public partial class frmAuszugPfad : MibelixFormBase
    {
        /// <summary>
        /// Reset to false on load and set to true only when Ok accepts a choice, so Cancel or
        /// closing the window leaves it false.
        /// </summary>
        public bool Result;

        public frmAuszugPfad()
        {
            this.InitializeComponent();

            tbUnten.Add("_Ok", "ok");
            tbUnten.Add("_Abbrechen", "cancel");
        }
        private void tbUnten_Click(string key)
        {
            switch (key)
            {
                case "ok":
                    Ok();
                    break;
                case "cancel":
                    Close();
                    break;
            }
        }

        private void cmdOrdner_Click(object sender, RoutedEventArgs e)
        {
            FolderBrowserDialog dlg = new FolderBrowserDialog();
            dlg.Description = "Bitte wählen Sie den Pfad";
            dlg.SelectedPath = txtOrdner.Text;
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.Cancel) return;
            txtOrdner.Text = dlg.SelectedPath;
        }
        private void MibelixFormBase_Loaded(object sender, RoutedEventArgs e)
        {

            if (User.AuszugRelativ)
            {
                // A relative root equal to Global.PathBanCo shows as the root option, because Ok
                // swaps the "root" marker back to that path after saving.
                if (User.AuszugRootPath == Global.PathBanCo) optRelRoot.IsChecked = true; else optRelToPath.IsChecked = true;
            }
            else optAbsolut.IsChecked = true;

            txtOrdner.Text = User.AuszugRootPath;
            this.Result = false;
        }

        /// <summary>
        /// Reads optRelToPath instead of the sender, so the folder controls follow whichever button
        /// is now checked.
        /// </summary>
        private void opt_Checked(object sender, RoutedEventArgs e)
        {
            if (optRelToPath.IsChecked.Value)
            {
                txtOrdner.IsEnabled = true;
                cmdOrdner.IsEnabled = true;
            }
            else
            {
                txtOrdner.IsEnabled = false;
                cmdOrdner.IsEnabled = false;
            }

        }

        private void Ok()
        {
            if (optAbsolut.IsChecked.Value)
            {
                User.AuszugRootPath = Global.PathBanCo;
                User.AuszugRelativ = false;
            }
            else if (optRelRoot.IsChecked.Value)
            {
                User.AuszugRootPath = "root";
                User.AuszugRelativ = true;
            }
            else
            {
                // An empty or nonexistent path shows a message and keeps the dialog open.
                if (txtOrdner.Text == "" || !System.IO.Directory.Exists(txtOrdner.Text))
                {
                    BralaLia.MsgBox("Bitte wählen Sie ein gültiges Verzeichnis");
                    return;
                }
                User.AuszugRootPath = txtOrdner.Text;
                User.AuszugRelativ = true;
            }
            this.Result = true;
            // AuszugRootSave runs while the path may still be "root"; only afterwards is it
            // replaced by Global.PathBanCo.
            clsAuszug.AuszugRootSave();
            if (User.AuszugRootPath == "root") User.AuszugRootPath = Global.PathBanCo;
            Close();
        }
    }
}
