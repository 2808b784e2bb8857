/*
 * Backs a wizard page that gathers the settings for a collective run and then starts it. Plausi
 * checks that a file path was entered, copies the overwrite, export and file name choices into
 * shared Global fields, asks before replacing an existing file, and returns the result of
 * clsLauf.DoSammellauf. The export and online radio buttons switch the file fields on or off and
 * set Global.IsOnline, so their state feeds Plausi. FillTyp, FillKonten and SetFilename fill the
 * type list, account list and default path when called.
 */
using System;
using Mibelix.Banco.Wizard;
using System.Windows.Controls;
using System.Windows;
using System.IO;
using Mibelix.Banco.Controls;
using Mibelix.Banco.Utility;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Option;

namespace Mibelix.Banco.Sammellauf
{
    /// <summary>
    /// Interaction logic for Option.xaml
    /// </summary>
    public partial class Option : MibelixWizardPage
    {
        public Option()
        {
            InitializeComponent();
        }
        public Grid GetGrid()
        {
            return grd;
        }

        public override bool OnLoad()
        {
            return true;
        }

        public override bool Plausi()
        {
            if (txtDatei.Text.Trim() == "")
            {
                MessageBox.Show("Bitte geben Sie ein wo die XML Datei gespeichert werden soll!", "Sammelauftrag erstellen", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }
            // The overwrite flag counts only when the checkbox is both ticked and visible; a
            // ticked but hidden box leaves it false.
            Global.bOverwrite = (bool)chkOverwrite.IsChecked && chkOverwrite.Visibility == Visibility.Visible;
            Global.bSaveXML = rbExport.IsChecked.Value;
            if ((bool)rbExport.IsChecked)
            {
                Global.gXMLName = txtDatei.Text;
                // Without overwrite, an existing file needs a Yes in FileExists; No or Cancel
                // makes Plausi return false before the run starts.
                if (!Global.bOverwrite) if (!FileExists()) return false;
            }
            // The run starts in both modes; gXMLName is updated only when exporting.
            return clsLauf.DoSammellauf();
        }
        public void SetFilename()
        {
            // The default path appends \Sammellauf.xml to the folder stored in the GutLas_Path
            // setting.
            txtDatei.Text = BralaLia.GetSetting(BralaLia.mibelixSettings.GutLas_Path) + @"\Sammellauf.xml";
        }
        public void FillTyp()
        {
            // Only when gGutLas is 2 are the three SEPA types offered, tagged 0 to 2 in list order
            // with the first preselected; otherwise the list and its heading are hidden.
            if (Global.gGutLas == 2)
            {
                ComboBoxItem cbi = new ComboBoxItem();
                cbi.Tag = 0;
                cbi.Content = "SEPA-Basis Sammellastschrift";
                cboTyp.Items.Add(cbi);
                cbi = new ComboBoxItem();
                cbi.Tag = 1;
                cbi.Content = "SEPA-Firmen Sammellastschrift";
                cboTyp.Items.Add(cbi);
                cbi = new ComboBoxItem();
                cbi.Tag = 2;
                cbi.Content = "SEPA-COR1 Sammellastschrift";
                cboTyp.Items.Add(cbi);
                cboTyp.SelectedIndex = 0;
            }
            else
            {
                cboTyp.Visibility = Visibility.Hidden;
                lblHead.Visibility = Visibility.Hidden;
            }
        }
        private bool FileExists()
        {
            if (File.Exists(txtDatei.Text))
            {
                if (MessageBox.Show("Die Datei " + txtDatei.Text + " existiert bereits!" + Environment.NewLine + "Soll Sie überschrieben werden?", "Daten archivieren", MessageBoxButton.YesNoCancel, MessageBoxImage.Question) != MessageBoxResult.Yes) return false;
            }
            return true;
        }

        private void rbExport_Checked(object sender, RoutedEventArgs e)
        {
            EnableFields(true);
        }

        private void rbOnline_Checked(object sender, RoutedEventArgs e)
        {
            EnableFields(false);
        }
        private void EnableFields(bool b)
        {
            // Checked can be raised while the XAML is still loading, before later controls exist,
            // so each one is tested for null.
            if (txtDatei != null) txtDatei.IsEnabled = b;
            if (btnFind != null) btnFind.IsEnabled = b;
            if (chkOverwrite != null) chkOverwrite.IsEnabled = b;
            if (Global.gfrm != null) Global.gfrm.v.SetOptions((bool)rbOnline.IsChecked);
            Global.IsOnline = !b;
        }

        public void FillKonten()
        {
            mibelixKontoTyp kt = mibelixKontoTyp.mibelixKT_ALL;
            kt = mibelixKontoTyp.mibelixKT_Sammel | mibelixKontoTyp.mibelixKT_Bank;
            Global.gKonten.Anzeige(cboKonto, false, kt, BralaLia.mibelixRights.mibelixR_ReadWrite);
        }

        private void btnFind_Click(object sender, RoutedEventArgs e)
        {
            string tmp = "";
            // tmp receives the chosen path; the text box changes only when the dialog reports
            // success.
            if (MibelixFileDialog.SaveFileDialog(txtDatei.Text, "Export.", ".xml", "SEPA-Dateien (*.xml)|*.xml|Alle Dateien (*.*)|*.*", Global.gsPathAppData, ref tmp, false, true)) txtDatei.Text = tmp;

        }

        private void chkAuftrag_Click(object sender, RoutedEventArgs e)
        {
            Global.bAuftragsliste = (bool)chkAuftrag.IsChecked;
        }

    }
}
