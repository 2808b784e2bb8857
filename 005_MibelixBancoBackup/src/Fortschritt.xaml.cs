/*
 * Shows the progress of a backup or restore. When the page loads, it releases any open database
 * connection and then starts the backup or restore routine chosen by the global mode and save
 * flags. Those routines can report lines back through ShowProgress, which adds each line to the
 * list view on the UI thread and keeps the newest line scrolled into view.
 */
using System.Windows.Threading;
using Mibelix.Banco.Wizard;

namespace Mibelix.Banco.Backup
{
    /// <summary>
    /// A list entry whose displayed text is its Text property, because ToString returns it.
    /// </summary>
    public class ListRow
    {
        public string Text { get; set; }

        public override string ToString()
        {
            return Text;
        }
    }

	public partial class Fortschritt : MibelixWizardPage
    {

        public Fortschritt()
        {
            InitializeComponent();
        }

        public System.Windows.Controls.Grid GetGrid()
        {
            return grd;
        }

        public override bool Plausi()
        {
            return true;
        }

        public override bool OnLoad()
        {
            lv.Items.Clear();

            // Clears the shared result before any backup or restore routine runs.
            Global.gResult = 0;

            // Closes the database before files are copied. It first records whether the database
            // is SQLite and sets bOpenDB so the connection's former state is remembered.
            if (Global.Db != null)
            {
                Global.gbIsSQLite = Global.Db.IsSQLite();
                Global.Db.Close();
                Global.bOpenDB = true;
                Global.Db = null;
            }
            if ((Global.gModus == eModus.Backup) || (Global.gModus == eModus.Umzug_Backup))
            {      // backup, umzug_backup
                // Both flags together and gSaveAllData alone lead to BackupAllUsers. gSaveAllUsers
                // alone leads to BackupAllDBs, and neither flag leads to BackupSingleDB.
                if (Global.gSaveAllUsers && Global.gSaveAllData)
                    return Backup.BackupAllUsers();
                else if (Global.gSaveAllUsers)
                    return Backup.BackupAllDBs();
                else if (Global.gSaveAllData)
                    return Backup.BackupAllUsers();
                else
                    return Backup.BackupSingleDB();
            }
            else if (Global.gModus == eModus.Manuell)
            {
                return Backup.BackupSingleDB();
            }
            else if (Global.gModus == eModus.Restore || Global.gModus == eModus.Umzug_Restore || Global.gModus == eModus.Restore_Start)
            {
                if (Global.gSaveAllData)
                    return Restore.RestoreAllUsers();
                else
                    return Restore.RestoreSingleDB();

            }
            // Any other mode starts nothing and lets the wizard continue.
            return true;
        }

		public void ShowProgress(string sText)
        {
            try
            {
                // Invoke blocks until the UI thread has added the line at Render priority, so
                // workers on other threads can call this. Any exception is discarded, so reporting
                // progress never stops the caller.
                this.Dispatcher.Invoke(() =>
                {
                    lv.Items.Add(sText);
                    lv.SelectedIndex = lv.Items.Count - 1;
                    lv.ScrollIntoView(lv.SelectedItem);
                }, DispatcherPriority.Render);
            }
            catch
            {
            }
        }

    }
}
