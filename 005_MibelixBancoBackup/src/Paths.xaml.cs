/*
 * Sets the three directories a restore uses: shared data, current-user data and database. On the
 * first load after gbDoPaths is set, it takes them from the "Paths" section of an optional INI
 * file. If a drive or directory can't be used, it falls back to the stored settings, then shows
 * the three paths in text boxes. The user can change each one with a folder dialog. Plausi then
 * creates any missing directory and copies the three texts into the globals ending in _Restore.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Controls;
using Mibelix.Banco.Option;
using Mibelix.Banco.Wizard;
using System.Windows.Forms;

namespace Mibelix.Banco.Backup
{
    public partial class Paths : MibelixWizardPage
    {

        public Paths()
        {
            InitializeComponent();
        }

        public System.Windows.Controls.Grid GetGrid()
        {
            return grd;
        }

        public override bool OnLoad()
        {
            if (Global.gbDoPaths)
            {
                // save PageData
                string sPathCommonData = Global.gsPathCommonData;
                // Keeps the current values, so a partly read INI file can be undone.
                string sPathAppData = Global.gsPathAppData;

                // read PathData
                if (!string.IsNullOrEmpty(Global.gsPathsINI))
                {
                    System.Text.StringBuilder szReturn = new System.Text.StringBuilder(200);
                    int datasize = 200;

                    // Returns the number of characters copied. The current path is the default, so
                    // a missing key keeps it, and values longer than the 200-character buffer are
                    // truncated. A negative count clears gsPathsINI, so the file is not used
                    // again.
                    datasize = Global.GetPrivateProfileString("Paths", "AllUser", Global.gsPathCommonData, szReturn, datasize, Global.gsPathsINI);
                    if (datasize < 0)
                    {
                        Global.gsPathsINI = "";
                    }
                    else
                    {
                        Global.gsPathCommonData = szReturn.ToString();
                        datasize = Global.GetPrivateProfileString("Paths", "CurUser", Global.gsPathAppData, szReturn, 200, Global.gsPathsINI);
                        // A zero count means CurUser gave an empty string. In that case both paths
                        // go back to their saved values and the INI file is dropped, so the two
                        // paths never come from different sources.
                        if (datasize > 0) Global.gsPathAppData = szReturn.ToString();
                        else
                        {
                            // restore PageData
                            Global.gsPathCommonData = sPathCommonData;
                            Global.gsPathAppData = sPathAppData;
                            Global.gsPathsINI = "";
                        }
                    }
                }

                // Take default setting if not exist
                if (!CheckDriveAndPath(Global.gsPathCommonData, true)) Global.gsPathCommonData = Mibelix.Banco.Option.BralaLia.GetSetting(Mibelix.Banco.Option.BralaLia.mibelixSettings.MIBELIX_PATH_COMMON_DATA);
                // With creation allowed, a check fails only when the drive root is missing or a
                // directory could not be created. Each failure adds a line to RestoreInfo.
                if (!CheckDriveAndPath(Global.gsPathAppData, true)) Global.gsPathAppData = Mibelix.Banco.Option.BralaLia.GetSetting(Mibelix.Banco.Option.BralaLia.mibelixSettings.MIBELIX_PATH_APP_DATA);

                // Show in Grid
                txtAllUsers.Text = Global.gsPathCommonData;
                txtCurUser.Text = Global.gsPathAppData;
                // For example, a gDBName of C:\Data\banco.db gives C:\Data\, with a trailing
                // separator like the folder-dialog results.
                if (!string.IsNullOrEmpty(Global.gDBName)) txtDB.Text = System.IO.Path.GetDirectoryName(Global.gDBName) + "\\";
                else
                txtDB.Text = Global.gsPathAppData;
                //set back to False since values are set
                Global.gbDoPaths = false;
            }
            return true;
        }

        public override bool Plausi()
        {
            try
            {
                // Anlegen der angegebenen Verzeichnisse, falls sie nicht vorhanden sind.

                if (!System.IO.Directory.Exists(txtAllUsers.Text)) System.IO.Directory.CreateDirectory(txtAllUsers.Text);
                if (!System.IO.Directory.Exists(txtCurUser.Text)) System.IO.Directory.CreateDirectory(txtCurUser.Text);
                if (!System.IO.Directory.Exists(txtDB.Text)) System.IO.Directory.CreateDirectory(txtDB.Text);

                // Only after all three directories exist are the texts stored for the restore. Any
                // exception shows a message box and returns false.
                Global.gsPathAppData_Restore = txtCurUser.Text;
                Global.gsPathCommonData_Restore = txtAllUsers.Text;
                Global.gsPathDB_Restore = txtDB.Text;
                return true;
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show(ex.ToString(), "Pfade prüfen", MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }
        }


        private bool CheckDriveAndPath(string path, bool bAnlegen = true)
        {
            // For example, D:\Banco\ gives D:\. A relative path gives an empty root, which
            // Directory.Exists rejects, so such a path fails here.
            string drive = System.IO.Path.GetPathRoot(path);
            if (!System.IO.Directory.Exists(drive))
            {
                Global.RestoreInfo = Global.RestoreInfo + "Laufwerk >" + drive + "< konnte nicht gefunden werden\r\n";
                return false;
            }
            if (!Directory.Exists(path))
            {
                if (!bAnlegen)
                {
                    Global.RestoreInfo = Global.RestoreInfo + "Verzeichnis >" + path + "< konnte nicht gefunden werden: nicht anlegen\r\n";
                    return false;
                }
                Directory.CreateDirectory(path);
                if (!Directory.Exists(path))
                {
                    Global.RestoreInfo = Global.RestoreInfo + "Verzeichnis >" + path + "< konnte nicht gefunden werden\r\n";
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// ind values 1, 2 and 3 select the shared, current-user and database boxes. Any other
        /// value falls back to the shared box.
        /// </summary>
        private void ChoseDirectory(int ind)
        {
            System.Windows.Forms.FolderBrowserDialog directoryBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
            string txt = "";
            switch (ind)
            {
                case 1: txt = txtAllUsers.Text; break;
                case 2: txt = txtCurUser.Text; break;
                case 3: txt = txtDB.Text; break;
                default: txt = txtAllUsers.Text; break;
            }
            // GetDirectoryName of C:\Data\ is C:\Data, so the dialog opens on the folder in the
            // box. An empty box opens on gsBackupPfad instead.
            if (txt != "") directoryBrowserDialog1.SelectedPath = System.IO.Path.GetDirectoryName(txt);
            else directoryBrowserDialog1.SelectedPath = Global.gsBackupPfad;
            DialogResult dlgResult = directoryBrowserDialog1.ShowDialog();
            if (dlgResult == System.Windows.Forms.DialogResult.OK)
            {
                switch (ind)
                {
                    // A backslash is appended so every chosen path ends with a separator.
                    case 1: txtAllUsers.Text = directoryBrowserDialog1.SelectedPath + "\\"; break;
                    case 2: txtCurUser.Text = directoryBrowserDialog1.SelectedPath + "\\"; break;
                    case 3: txtDB.Text = directoryBrowserDialog1.SelectedPath + "\\"; break;
                    default: txtAllUsers.Text = directoryBrowserDialog1.SelectedPath + "\\"; break;
                }

            }

        }

        private void btnAllUsers_Click(object sender, RoutedEventArgs e)
        {
            ChoseDirectory(1);
        }


        private void btnCurUser_Click(object sender, RoutedEventArgs e)
        {
            ChoseDirectory(2);
        }


        private void btnDB_Click(object sender, RoutedEventArgs e)
        {
            ChoseDirectory(3);
        }

    }
}
