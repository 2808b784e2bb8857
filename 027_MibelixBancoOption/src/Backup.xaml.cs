/*
 * Option page for automatic and manual data backup. It loads the backup path, the auto-backup
 * flag, the number of kept backups and the manual-backup warning interval into controls, checks
 * them in Plausi and writes them back in SaveOptions. ShowOptions moves both panels from the page
 * grid into optBackup and fills the controls. It runs on construction and again when Expert
 * changes, which shows or collapses the count selector. On SQL Server the path row is hidden and
 * the path is not validated.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Wizard;

namespace Mibelix.Banco.Option
{
	public partial class Backup : MibelixWizardPage
	{
		private bool mExpert = false; 
		private bool mIsSQLServer = false; 

		public Backup( bool Expert, bool isSQLServer )
		{
			InitializeComponent();
			mExpert = Expert;
			mIsSQLServer = isSQLServer;
			ShowOptions(true);
		}

		public Grid GetGrid()
		{
			return grd;
		}

		public override bool OnLoad()
		{
			return (true);
		}

		public override bool Plausi()
		{
			// The path is validated only when auto backup is on and the database is not SQL
			// Server. For example, "Backup" has no folder part, so its directory name is empty and
			// it is rejected, while "C:\Backup" passes if it exists.
			if (chkAutoBackup.IsChecked.Value && !mIsSQLServer)
            {
	            if (txtAutoBackupPfad.Text.Length < 2 ||
		            Path.GetDirectoryName(txtAutoBackupPfad.Text) == "" ||
		            !Directory.Exists(txtAutoBackupPfad.Text))

	            {
		            MessageBox.Show("Bitte wählen Sie für die automatische Datensicherung ein gültiges und existierendes Verzeichnis.", "Datensicherung");
		            txtAutoBackupPfad.Focus();
		            return (false);
	            }
            }
			return (true);
		}

		public bool Expert
		{
			set
			{
				mExpert = value;
				ShowOptions ( false ) ;
			}
		}

		public void SaveOptions()
		{
			// The path is stored relative and turned back into a full path in ShowOptions.
			BralaLia.SetSetting(BralaLia.mibelixSettings.PathBackup, BralaLia.GetRelativePath(txtAutoBackupPfad.Text));
			BralaLia.SetFlag(BralaLia.mibelixFlags.BackupAuto, chkAutoBackup.IsChecked.Value);
			// The count comes from the selected item's visible text. Text that cannot be parsed
			// leaves 0, and 0 or any value above 10 falls back to 10.
			string sText = (cboAutoBackupAnz.SelectedItem as ComboBoxItem).Content.ToString();
			int iVal = 10;
			int.TryParse(sText, out iVal);
			if (iVal < 1 || iVal > 10)
				iVal = 10;

			BralaLia.SetSetting(BralaLia.mibelixSettings.BackupAnz, iVal.ToString());

			// The combo index maps to warning days 0, 7, 14, 21, 30 and 60. Index 2 and any other
			// index store 14, matching the reverse mapping in ShowOptions.
			int i = cboManBackup.SelectedIndex;
			string tStr = "14";
			if (i == 0)
				tStr = "0";
			else if (i == 1)
				tStr = "7";
			else if (i == 3)
				tStr = "21";
			else if (i == 4)
				tStr = "30";
			else if (i == 5)
				tStr = "60";

			BralaLia.SetSetting(BralaLia.mibelixSettings.BackupWarn, tStr);
		}

		private void ShowOptions(bool Init)
		{
			optBackup.Clear();
			optBackup.AddHeader("Automatische Datensicherung");
			grd.Children.Remove ( spBackup ) ;
			optBackup.AddContainer ( spBackup ) ;

			optBackup.AddHeader("Manuelle Datensicherung");
			grd.Children.Remove ( spManBackup ) ;
			optBackup.AddContainer ( spManBackup ) ;

			txtAutoBackupPfad.Text = BralaLia.GetFullPath(BralaLia.GetSetting(BralaLia.mibelixSettings.PathBackup));
			chkAutoBackup.IsChecked = BralaLia.GetFlag(BralaLia.mibelixFlags.BackupAuto);
			int iVal = 10;
			try
			{
				iVal = int.Parse(BralaLia.GetSetting(BralaLia.mibelixSettings.BackupAnz));
			}
			catch
			{

			}
			if (iVal < 1 || iVal > 10)
				iVal = 10;
			// This selects the item whose text equals the count. If nothing matches, index 4 is
			// used afterwards.
			for (int i = 0; i < cboAutoBackupAnz.Items.Count; i++)
			{
				if ((cboAutoBackupAnz.Items[i] as ComboBoxItem).Content.ToString() == iVal.ToString())
					cboAutoBackupAnz.SelectedIndex = i;
			}

			if (cboAutoBackupAnz.SelectedIndex < 0)
				cboAutoBackupAnz.SelectedIndex = 4;

			if (mIsSQLServer)
			{
				lblAutoBackupAnz.Content = "letzte Stände der Datenbank werden automatisch auf den SQL-Server gesichert.";
				// The path controls are set to Hidden rather than Collapsed, so they keep their
				// layout space.
				spBackupPfad.Visibility = Visibility.Hidden;
				lblPfad.Visibility = Visibility.Hidden;
			}

			if (mExpert)
			{
				spAutoBackupAnz.Visibility = Visibility.Visible;
			}
			else
			{
				spAutoBackupAnz.Visibility = Visibility.Collapsed;
			}

			string Warnung = BralaLia.GetSetting(BralaLia.mibelixSettings.BackupWarn);

			// Unknown or missing values select index 2, which SaveOptions writes back as 14.
			if (Warnung == "0")
				cboManBackup.SelectedIndex = 0;
			else if (Warnung == "7")
				cboManBackup.SelectedIndex = 1;
			else if (Warnung == "21")
				cboManBackup.SelectedIndex = 3;
			else if (Warnung == "30")
				cboManBackup.SelectedIndex = 4;
			else if (Warnung == "60")
				cboManBackup.SelectedIndex = 5;
			else
				cboManBackup.SelectedIndex = 2;
		}

		private void cmdAutoBackupPfad_Click(object sender, RoutedEventArgs e)
		{
			System.Windows.Forms.FolderBrowserDialog fbd = new System.Windows.Forms.FolderBrowserDialog();
			fbd.Description = "Bitte wählen Sie den gewünschten Pfad für die automatische Datensicherung";

			// The dialog starts in the user data folder when no path is set, otherwise in the
			// parent of the current path. Cancelling leaves the text box unchanged.
			if (string.IsNullOrWhiteSpace(txtAutoBackupPfad.Text))
				fbd.SelectedPath = BralaLia.GetSetting(BralaLia.mibelixSettings.PathUserData);
			else
				fbd.SelectedPath = Path.GetDirectoryName(txtAutoBackupPfad.Text);

			if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.Cancel)
				return;

			txtAutoBackupPfad.Text = fbd.SelectedPath;
		}

	}
}
