/*
 * Shows and saves three folder settings: all-user settings, current-user settings and the folder
 * for new statement PDFs. The settings folders are chosen only through the browse buttons, which
 * set change flags. SaveOptions passes both settings folders on together only when a flag is set,
 * and then shows a restart notice. The PDF folder is written on every save. In the USB version,
 * both settings-folder buttons are disabled, and their handlers refuse the change as well.
 */
namespace Mibelix.Banco.Option
{
    using System.Windows;
    using Mibelix.Banco.Wizard;

    /// <summary>
    /// Interaction logic for pfade.xaml
    /// </summary>
    public partial class Pfade : MibelixWizardPage
    {
        /// <summary>
        /// Set only by the browse handlers after a folder passes the checks. Both flags start
        /// false, so saving without a browse leaves the settings paths untouched.
        /// </summary>
        private bool mAllUserChanged = false;
        private bool mCurUserChanged = false;

        /// <summary>
        /// Initializes a new instance of the <see cref="Pfade"/> class.
        /// </summary>
        public Pfade()
        {
            InitializeComponent();
            ShowOptions();
        }

        /// <summary>
        /// Gets the grid.
        /// </summary>
        /// <returns></returns>
        public System.Windows.Controls.Grid GetGrid()
        {
            return grd;
        }

        public override bool OnLoad()
        {
            return true;
        }

        public override bool Plausi()
        {
            return true;
        }

        public void SaveOptions()
        {
            if (mAllUserChanged || mCurUserChanged)
            {
                // Both text boxes are passed even if only one changed. The unchanged one still
                // holds the value loaded by ShowOptions.
                BralaLia.SetSettingPathsWithMove(txtAllUser.Text, txtCurUser.Text);
                MessageBox.Show("Die geänderten Einstellungs-Pfade werden erst nach einem Neustart wirksam.\nBitte kopieren Sie vorher bei Bedarf die alten Einstellungen in das neue Verzeichnis. Diese werden nicht automatisch verschoben.", 
                    "Pfade", 
                    MessageBoxButton.OK, 
                    MessageBoxImage.Information);
            }
            // Written on every save, whether or not the field changed.
            BralaLia.SetSetting(BralaLia.mibelixSettings.PdfPath, txtAuszug.Text);

        }
        private void ShowOptions()
        {

            optPfade.AddHeader("Pfad-Einstellungen");

            // The path grid is moved into the option list. It must leave its old parent first,
            // because a WPF element can have only one parent.
            grd.Children.Remove(grdPfade);
            optPfade.AddContainer(grdPfade);

            txtAllUser.Text = BralaLia.GetSetting(BralaLia.mibelixSettings.PathAllUser);
            // The current-user field shows the PathAppData setting, and SaveOptions passes it back
            // as the second path.
            txtCurUser.Text = BralaLia.GetSetting(BralaLia.mibelixSettings.PathAppData);
            txtAuszug.Text = BralaLia.GetSetting(BralaLia.mibelixSettings.PdfPath);

            if (BralaLia.IsUSBVersion)
            {
                lblPfade1.Content = "Bei der USB-Version können die Pfade nicht geändert werden.";
                lblPfade2.Content = "Die Einstellungen müssen immer auf dem USB-Stick liegen.";
                // Only the settings folders are locked. The statement PDF folder can still be
                // changed.
                cmdAllEdit.IsEnabled = false;
                cmdUserEdit.IsEnabled = false;
            }
        }

        private void cmdAllEdit_Click(object sender, RoutedEventArgs e)
        {
            // Second guard that repeats the USB check made in ShowOptions.
            if (BralaLia.IsUSBVersion)
            {
                MessageBox.Show("Bei der USB-Version kann der Einstellungs-Pfad nicht geändert werden. Die Einstellungen müssen immer auf dem USB-Stick liegen");
            }
            else
            {
                string path = BralaLia.BrowseFolder("Bitte wählen Sie den gewünschten Pfad für die allgemeinen Einstellungen", txtAllUser.Text);
                // A cancelled or blank choice is ignored, and a folder rejected by
                // PathIsNotProgramFiles is dropped. Only a folder that passes both checks updates
                // the field and the flag.
                if (!string.IsNullOrWhiteSpace(path)) if (BralaLia.PathIsNotProgramFiles(path))
                    {
                        txtAllUser.Text = path;
                        mAllUserChanged = true;
                    }
            }
        }

        /// <summary>
        /// No flag is needed here, because SaveOptions always writes the PDF folder.
        /// </summary>
        private void cmdAuszugEdit_Click(object sender, RoutedEventArgs e)
        {
            string path = BralaLia.BrowseFolder("Bitte wählen Sie den gewünschten Pfad für neue Kontoauszüge", txtAuszug.Text);
            if (!string.IsNullOrWhiteSpace(path)) if (BralaLia.PathIsNotProgramFiles(path))
                {
                    txtAuszug.Text = path;
                }
        }

        private void cmdAuszugOpen_Click(object sender, RoutedEventArgs e)
        {
            // Opens whatever the field currently holds, which may not be saved yet.
            BralaLia.OpenExplorer(txtAuszug.Text);
        }

        private void cmdUserEdit_Click(object sender, RoutedEventArgs e)
        {
            if (BralaLia.IsUSBVersion)
            {
                MessageBox.Show("Bei der USB-Version kann der Einstellungs-Pfad nicht geändert werden. Die Einstellungen müssen immer auf dem USB-Stick liegen");
            }
            else
            {
                string path = BralaLia.BrowseFolder("Bitte wählen Sie den gewünschten Pfad für die Benutzer-Einstellungen", txtCurUser.Text);
                if (!string.IsNullOrWhiteSpace(path)) if (BralaLia.PathIsNotProgramFiles(path))
                    {
                        txtCurUser.Text = path;
                        mCurUserChanged = true;
                    }
            }
        }

        private void cmdAllOpen_Click(object sender, RoutedEventArgs e)
        {
            BralaLia.OpenExplorer(txtAllUser.Text);
        }

        private void cmdUserOpen_Click(object sender, RoutedEventArgs e)
        {
            BralaLia.OpenExplorer(txtCurUser.Text);
        }
    }

}
