/*
 * A dialog reports that the watched directory passed to the constructor is missing and lets the
 * user choose a response. Checking rbDelete sets Option to 1. Otherwise the user must enter an
 * existing directory, Option becomes 0, and the caller reads the new path from Verzeichnis. OK
 * closes with DialogResult true only after Plausi passes; Abbrechen just closes.
 */
using Mibelix.Banco.Option;
using Mibelix.Banco.Serialize;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.IO;
using Mibelix.Banco.Db;

namespace Mibelix.Banco.Import
{
    /// <summary>
    /// Interaktionslogik für frmAutoImport.xaml
    /// </summary>
    public partial class frmAutoImport : Window
    {
        /// <summary>
        /// Result code for the caller: 1 for the rbDelete choice, 0 for a new directory; stays 1
        /// until Plausi succeeds.
        /// </summary>
        private int mOption = 1;
        public frmAutoImport(string Verzeichnis)
        {
            InitializeComponent();

            MibelixSerializer ser = BralaLia.Serializer; var col = ser.Colors;
            this.Background = col.Farben.GetColor(BanCoColors.eColors.controls);
            tbUnten.Background = this.Background;

            // The missing path is shown in the message and also prefilled as the editable new
            // path.
            lbl.Content = "Das zu überwachende Verzeichnis für den automatischen Import:\r\n" + Verzeichnis + "\r\nexistiert nicht!\r\n\r\nWas möchten Sie tun?";
            txtPath.Text = Verzeichnis;

            // The key strings passed here are the ones tbUnten_Click switches on.
            tbUnten.Add("OK", "ok");
            tbUnten.Add("Abbrechen", "cancel");
            return;
        }

        public int Option
        {
            get { return this.mOption; }
            set { this.mOption = value; }
        }
        public string Verzeichnis
        {
            // Read by the caller after the dialog returns; surrounding whitespace is removed.
            get { return this.txtPath.Text.Trim(); }
        }
        private void tbUnten_Click(string key)
        {
            switch (key)
            {
                case "ok":
                    // Setting DialogResult closes a dialog shown with ShowDialog; on failed
                    // validation the dialog stays open.
                    if (Plausi())
                        DialogResult = true;
                    break;

                case "cancel":
                    // Closing without setting DialogResult makes ShowDialog return false.
                    this.Close();
                    break;
            }
        }

        /// <summary>
        /// With rbDelete checked no path is validated; otherwise the path must be non-empty and
        /// exist before Option becomes 0.
        /// </summary>
        private bool Plausi()
        {
            if (rbDelete.IsChecked.Value)
            {
                mOption = 1;
                return true;
            }

            // Neues Verzeichnis
            // Pfad ist noch nicht angegeben
            if (string.IsNullOrEmpty(txtPath.Text))
            {
                MessageBox.Show("Bitte das zu überwachende Verzeichnis auswählen!", "", MessageBoxButton.OK, MessageBoxImage.Warning);
                this.txtPath.Focus();
                return false;
            }

            // Pfad angegeben, ist aber ungültig
            if (!Directory.Exists(txtPath.Text))
            {
                MessageBox.Show("Das zu überwachende Verzeichnis existiert nicht!", "", MessageBoxButton.OK, MessageBoxImage.Warning);
                this.txtPath.Focus();
                return false;
            }

            mOption = 0;
            return true;
        }

        private void btnFind_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();
            // The dialog starts at the parent of the entered path; for a path ending in a
            // backslash that is the folder itself.
            if (!string.IsNullOrEmpty(txtPath.Text))
                dlg.SelectedPath = System.IO.Path.GetDirectoryName(txtPath.Text);
            else
                dlg.SelectedPath = Global.gsPathAppData;

            System.Windows.Forms.DialogResult result = dlg.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                string ver = dlg.SelectedPath;
                this.txtPath.Text = ver + "\\";
            }
        }
    }
}
