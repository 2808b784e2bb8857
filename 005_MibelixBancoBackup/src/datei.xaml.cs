/*
 * Wizard page that gathers and checks where a backup, restore or move (Umzug) reads or writes its
 * data, and stores the result in shared Global state. OnLoad sets up the controls for the current
 * Global.gModus, through SetFilename for file databases or SetFilename_SQLServer for SQL Server.
 * Setting txtDatei.Text there fires txtDatei_TextChanged, which in the restore modes fills grdSich
 * and grdSichDB through LeseAutoRestoreDateien or LeseSQLDateien. Plausi checks the input,
 * classifies a chosen backup through GetBackupType, writes gDateiname, the option flags and the
 * matching BralaLia.Flag values, then asks the preview to refresh. The browse button opens a
 * folder, open or save dialog, depending on the mode, and writes the choice back into txtDatei.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using Mibelix.Banco.Procs;
using Mibelix.Banco.Db;
using Mibelix.Banco.Wizard;
using System.Windows.Input;
using Mibelix.Banco.Option;
using Microsoft.Win32;
using System.IO;

namespace Mibelix.Banco.Backup
{
    public partial class Datei : MibelixWizardPage
    {
        /// <summary>
        /// Set only in the SQL Server Restore branch of SetFilename_SQLServer: true when the server
        /// gave no backup path and the user browses a folder instead. Plausi_SQLServer reads it to
        /// decide whether the selected entry's File gets the label prefix and txtDatei text put in
        /// front of it.
        /// </summary>
        private bool mbBoBackupPath = false;

		public Datei()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Gives other code access to the page's root grid.
        /// </summary>
        public Grid GetGrid()
        {
            return grd;
        }

        /// <summary>
        /// Resets the layout to its defaults, then lets the mode-specific setup show, hide and fill
        /// controls. Always returns true, so loading never blocks the wizard.
        /// </summary>
        public override bool OnLoad()
        {
            // The help icon (see img_MouseUp) is only useful when choosing an existing backup, so
            // it appears only in the two restore modes.
            img.Visibility = Global.gModus == eModus.Restore || Global.gModus == eModus.Restore_Start ? Visibility.Visible : Visibility.Collapsed;
            
            // chkNameDT starts hidden; SetFilename shows it again only for a full-data Backup and
            // for Umzug_Backup.
            chkNameDT.Visibility = Visibility.Collapsed;
            chk1.Margin = new Thickness(0, 10, 0, 0);
            spGrid.Height = Height - 20;

            if (Global.Db != null)
            {
                // SQL Server lists its backups in grdSich only, so the database-file grid, its
                // info text and grid rows 2 and 3 are collapsed to zero height.
                if (Global.Db.DBType == eDBType.SqlServer)
                {
                    grdSich.Height = 295;
                    grdSichDB.Visibility = Visibility.Collapsed;
                    txtDBInfo.Visibility = Visibility.Collapsed;
                    ((Grid)spGrid).RowDefinitions[2].Height = new GridLength(0);
                    ((Grid)spGrid).RowDefinitions[3].Height = new GridLength(0);

                    // A null Global.Db is treated like a file database and gets the normal
                    // SetFilename setup.
                    SetFilename_SQLServer();
                }
                else
                    SetFilename();
            }
            else
                SetFilename();

            return true;
        }

        /// <summary>
        /// Runs when the user moves on. It returns false to keep the page open, with a warning in
        /// most cases. On success it leaves the chosen file or folder in Global.gDateiname and the
        /// checkbox choices in Global and BralaLia.Flag.
        /// </summary>
        public override bool Plausi()
        {
            // Set on every call, before any check, so it stays true even when validation fails.
            Global.gbDoPaths = true;

            if (Global.Db != null)
            {
                if (Global.Db.DBType == eDBType.SqlServer)
                {
                    // Takes the SQL Server path for Backup without gSaveAllData, for Restore, and
                    // for Manuell. Example: Backup with gSaveAllData true makes the inner part
                    // true, its negation false, and the normal file checks below run instead.
                    if (!((Global.gModus != eModus.Backup || Global.gSaveAllData) && Global.gModus != eModus.Restore) ||
                        Global.gModus == eModus.Manuell)                        
                        return Plausi_SQLServer();
                }
            }

            // An empty list leaves nothing to restore; returns false without a message, since
            // txtDatei_TextChanged has already put the "nothing found" text on the page.
            if ((Global.gModus == eModus.Restore || Global.gModus == eModus.Restore_Start) && grdSich.Items.Count == 0 && grdSichDB.Items.Count == 0)
                return false;

            // In restore modes the file comes from the grid selection, not from txtDatei, so only
            // the other modes require a typed name.
            if (Global.gModus == eModus.Restore || Global.gModus == eModus.Restore_Start)
                GetBackupType();
            else if (txtDatei.Text.Trim() == "")
            {
                MessageBox.Show("Bitte geben Sie einen Dateiname ein.", "Dateiname eingeben", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            // True for Backup without gSaveAllUsers and for Manuell. These write one named file,
            // so an existing file must be confirmed for overwrite and its folder must exist. A
            // Backup for all users writes into a folder, so only the folder is checked.
            if (!(Global.gModus != eModus.Backup || Global.gSaveAllUsers) || Global.gModus == eModus.Manuell)
            {
                if (!this.FileExists())
                    return false;
                if (!this.DirectoryExists())
                    return false;
            }
            else if (Global.gModus == eModus.Backup && Global.gSaveAllUsers)
            {
                 if (!this.DirectoryExists())
                    return false;
            }
            else if (Global.gModus == eModus.Umzug_Restore)
            {
                // For Umzug_Restore the text names the archive to read, so it must exist before
                // CheckUserDB asks about keeping the present users.
                if (!File.Exists(txtDatei.Text))
                {
                    MessageBox.Show("Die Sicherungsdatei existiert nicht", "Daten wiederherstellen", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }

                try
                {
                    // Any exception from CheckUserDB, including the one it rethrows after closing
                    // the user database, ends here as a read-error warning.
                    CheckUserDB();
                }
                catch
                {
                    MessageBox.Show("Die Benutzerdatenbank konnte nicht gelesen werden.", "Daten wiederherstellen", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }
            }

            // A checkbox counts only while visible, so options hidden by the mode setup never turn
            // on even if they stay checked from an earlier state.
            Global.gOption1 = chk1.IsChecked.Value && chk1.Visibility == Visibility.Visible;
            Global.gOption2 = chk2.IsChecked.Value && chk2.Visibility == Visibility.Visible;
            Global.gbNameDT = chkNameDT.IsChecked.Value && chkNameDT.Visibility == Visibility.Visible;

            // Mirrors the three choices into BralaLia.Flag, the same store SetFilename reads them
            // from as defaults next time.
            BralaLia.Flag.BackupZip = Global.gOption1;
            BralaLia.Flag.BackupUnzipDel = Global.gOption2;
            BralaLia.Flag.BackupNameDT = Global.gbNameDT;

            // In restore modes the preview's result decides whether the wizard advances. In the
            // other modes the typed name is stored first, and the page advances whatever the
            // preview returns.
            if (Global.gModus == eModus.Restore || Global.gModus == eModus.Restore_Start)
                return Global.gfrmBackup.v.ShowPreview();
            else
            {
                Global.gDateiname = txtDatei.Text;

                Global.gfrmBackup.v.ShowPreview();

                return true;
            }
        }

        /// <summary>
        /// Validates the SQL Server backup name or selection. The name is the fixed prefix shown in
        /// lblSQLServer plus the typed suffix. Example: prefix BANCO_BACKUP_MANUELL_Meier_ and
        /// suffix 20240101_120000 give BANCO_BACKUP_MANUELL_Meier_20240101_120000.
        /// </summary>
        private bool Plausi_SQLServer()
        {
            string sBackupName = lblSQLServer.Content?.ToString() + txtDatei.Text.Trim();

            if (Global.gModus == eModus.Backup || Global.gModus == eModus.Manuell)
            {
                // A new SQL Server backup targets the currently open database connection.
                Global.gDBSQLServer = Global.Db;

                if (sBackupName == "")
                {
                    MessageBox.Show("Bitte geben Sie einen Namen für die Sicherung ein.", "Dateiname eingeben", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }

                // clsSQLServer.BackupAlreadyExists is asked before anything else, so a duplicate
                // name is refused even if it would pass the later checks.
                if (clsSQLServer.BackupAlreadyExists(sBackupName))
                {
                    MessageBox.Show("Es besteht bereits eine Sicherung mit diesem Namen. Bitte wählen Sie einen anderen Namen.", "Dateiname eingeben", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }

                // The prefix test ignores case, e.g. banco_backup_auto_x is refused too, so no
                // manual backup can pass as an automatic one.
                if (sBackupName.ToLower().StartsWith("BANCO_BACKUP_AUTO_".ToLower()))
                {
                    MessageBox.Show("Der Name der Sicherung beginnt mit dem geschützen Prefix des Autobackups BANCO_BACKUP_AUTO_. Bitte wählen Sie einen anderen Namen.", "Dateiname eingeben", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }

                if (!Global.IsNameOK(sBackupName))
                {
                    MessageBox.Show("Der Name der Sicherung enthält ungültige Zeichen. Bitte wählen Sie einen anderen Namen.\r\n" + sBackupName, "Dateiname eingeben", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }

                // Only a name that passed every check is stored for the backup run.
                Global.gDateiname = sBackupName;

                Global.gfrmBackup.v.ShowPreview();
            }
            else if (Global.gModus == eModus.Restore)
            {
                // Both checks return false; only a missing selection shows a message.
                if (grdSich.Items.Count == 0)
                    return false;

                if (grdSich.SelectedIndex < 0)
                {
                    MessageBox.Show("Bitte wählen Sie einen Datensicherung aus.", "Daten wiederherstellen", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }

                // The items are AutoRestore objects put there by LeseSQLDateien.
                AutoRestore aResAkt = (AutoRestore)grdSich.SelectedItem;
                                
                if (mbBoBackupPath)
                    Global.gDateiname = sBackupName + aResAkt.File;
                else
                    Global.gDateiname = aResAkt.File;
            }

            return true;
        }

        /// <summary>
        /// Sets the label, checkbox texts and defaults and the suggested text in txtDatei for
        /// file-based work in each mode. Browsing stays available in every mode.
        /// </summary>
        private void SetFilename()
        {
            // Right margin 121 leaves room for btnFind; SetFilename_SQLServer moves the box
            // instead when it hides the button.
            txtDatei.Margin = new Thickness(0, -25, 121, 0);
            btnFind.Visibility = Visibility.Visible;

            string sDBName;

            switch (Global.gModus)
            {
                case eModus.Backup:
                    // A full-data backup goes into a folder, so txtDatei holds the backup folder
                    // and the checkboxes ask about including earlier backups and archive files.
                    if (Global.gSaveAllData)
                    {
                        chkNameDT.Visibility = Visibility.Visible;
                        chkNameDT.IsChecked = BralaLia.Flag.BackupNameDT;
                        chk1.Margin = new Thickness(0, 0, 0, 0);
                        lbl.Text = "Bitte wählen Sie das Verzeichnis, in das die Datensicherung erfolgt";
                        txtDatei.Text = Global.gsBackupPfad;
                        chk1.Content = "Datensicherungen mitsichern";
                        chk2.Content = "Archivdateien mitsichern";
                    }
                    else
                    {
                        lbl.Text = "Bitte wählen Sie den Namen der neuen Datei, in die die Datensicherung erfolgt";
                        // Suggests a new file named after the database and the current date and
                        // time. Example: gDBName C:\Data\HbDat001.alfdb10 and gsBackupPfad
                        // D:\Backup\ give D:\Backup\BanCo_Backup_HbDat001_ followed by TodayHbci,
                        // _, NowHbci and .ab10.
                        sDBName = Path.GetFileNameWithoutExtension(Global.gDBName);
                        txtDatei.Text = Global.gsBackupPfad + "BanCo_Backup_" + sDBName + "_" + MibelixProcs.TodayHbci() + "_" + MibelixProcs.NowHbci() + ".ab10";

                        // Extension and filter are kept in Global because the save and open
                        // dialogs in btnFind_Click and OpenDialog read them from there.
                        Global.gDefaultExtension = ".ab10";
                        Global.gFilter = "BanCo Sicherungen (*.ab10)|*.ab10|Alle Dateien (*.*)|*.*";

                        chk1.Content = "Backup komprimieren";
                        chk2.Content = "unkomprimiertes Backup entfernen";
                        // Compression options start from the stored BralaLia flags, so the
                        // previous choice comes back.
                        chk1.IsChecked = BralaLia.GetFlag(BralaLia.mibelixFlags.BackupZip);
                        chk2.IsChecked = BralaLia.GetFlag(BralaLia.mibelixFlags.BackupUnzipDel);
			                          
			            // GetPassword must run first because spInfo's visibility is decided from
			            // the gPassword value it leaves.
			            Global.GetPassword();
			            spInfo.Visibility = Global.gPassword == "" || Global.gPassword == "HASH" ? Visibility.Visible : Visibility.Collapsed;
                    }

                    // No backup list is needed when writing, so the grid area is collapsed.
                    spGrid.Visibility = Visibility.Collapsed;
                    break;

                case eModus.Manuell:
                    spGrid.Visibility = Visibility.Collapsed;

                    sDBName = Path.GetFileNameWithoutExtension(Global.gDBName);
                    txtDatei.Text = Global.gsBackupPfad + "BanCo_Backup_" + sDBName + "_" + MibelixProcs.TodayHbci() + "_" + MibelixProcs.NowHbci() + ".ab10";

                    // Manuell always starts with both options checked instead of the stored flags.
                    chk1.IsChecked = true;
                    chk2.IsChecked = true;

                    Global.GetPassword();

                    spInfo.Visibility = Global.gPassword == "" || Global.gPassword == "HASH" ? Visibility.Visible : Visibility.Collapsed;
                    break;

                // Both restore modes put the backup folder in txtDatei, which fires
                // txtDatei_TextChanged and fills the grids at once.
                case eModus.Restore:
                    spInfo.Visibility = Visibility.Collapsed;
                    chk1.Visibility = Visibility.Collapsed;
                    chk2.Visibility = Visibility.Collapsed;
                    lbl.Text = "Bitte wählen Sie das Verzeichnis, in dem die Sicherungen liegen";
                    txtDatei.Text = Global.gsBackupPfad;
                    break;

                case eModus.Restore_Start:
                    spInfo.Visibility = Visibility.Collapsed;
                    chk1.Visibility = Visibility.Collapsed;
                    chk2.Visibility = Visibility.Collapsed;
                    lbl.Text = "Bitte wählen Sie das Verzeichnis, in dem die Sicherungen liegen";
                    txtDatei.Text = Global.gsBackupPfad;
                    break;

                case eModus.Umzug_Backup:
                    chkNameDT.Visibility = Visibility.Visible;
                    chk1.Margin = new Thickness(0, 0, 0, 0);
                    lbl.Text = "Bitte wählen Sie das Verzeichnis, in das die Datensicherung erfolgt";
                    txtDatei.Text = Global.gsBackupPfad;

                    txtInfo1.Text = "Empfehlung";
                    txtInfo2.Text = "Sehr viel leichter ist der Rechnerumzug, wenn die Daten z. B. direkt auf einen USB-Stick gesichert werden." +
                                    "Dieser kann dann direkt am neuen Rechner eingesteckt werden. Sie sparen sich damit das Umkopieren " +
                                    "der Sicherungsdatei von Hand.";
                    // Hidden, unlike Collapsed, keeps the checkboxes' space in the layout while
                    // they are out of view.
                    chk1.Visibility = Visibility.Hidden;
                    chk2.Visibility = Visibility.Hidden;
                    spGrid.Visibility = Visibility.Collapsed;
                    break;

                case eModus.Umzug_Restore:
                    lbl.Text = "Bitte wählen Sie die Sicherungsdatei";

                    // Suggests the newest move archive by creation time among the files matching
                    // BanCoUmzug*.* in the backup folder. Example: two matches created on the 1st
                    // and the 5th lead to the 5th. With no folder or no match, the default name
                    // BanCoUmzug.zip is put in the backup folder.
                    if (Directory.Exists(Global.gsBackupPfad))
                    {
                        DirectoryInfo dir = new DirectoryInfo(Global.gsBackupPfad);
                        FileInfo[] files = dir.GetFiles("BanCoUmzug*.*");

                        if (files.Length < 1)
                            txtDatei.Text = Global.gsBackupPfad + "BanCoUmzug.zip";
                        else
                        {
                            DateTime dtMax = files[0].CreationTime;
                            string sFileNameMax = files[0].FullName;

                            foreach (FileInfo fi in files)
                            {
                                if (fi.CreationTime > dtMax)
                                {
                                    dtMax = fi.CreationTime;
                                    sFileNameMax = fi.FullName;
                                }
                            }

                            txtDatei.Text = sFileNameMax;
                        }
                    }
                    else
                        txtDatei.Text = Global.gsBackupPfad + "BanCoUmzug.zip";

                    spInfo.Visibility = Visibility.Collapsed;
                    chk1.Visibility = Visibility.Collapsed;
                    chk2.Visibility = Visibility.Collapsed;
                    spGrid.Visibility = Visibility.Collapsed;
                    break;
            }
        }

        /// <summary>
        /// SQL Server setup. Backups live on the server under a generated name, so txtDatei holds
        /// only a date/time suffix after the fixed prefix in lblSQLServer. Full-data backups and
        /// both Umzug modes are passed on to SetFilename.
        /// </summary>
        private void SetFilename_SQLServer()
        {
            switch (Global.gModus)
            {
                case eModus.Backup:
                    if (Global.gSaveAllData)
                    {
                        SetFilename();
                    }
                    else
                    {
                        lbl.Text = "Bitte geben Sie den Namen an, unter welchem die Datensicherung auf dem SQL-Server abgelegt nwerden soll. ";
                        lbl.Text += "Die Datensicherungen finden Sie im 'Server Manager > Verwaltung > Sicherung' bzw. 'Server Management Studio > Serverobjekte > Sicherungsmedien'";

                        // For a backup of all users the label shows a fixed text; otherwise the
                        // prefix is built from the user name with commas removed, passed through
                        // Global.CheckSQLServerBackupName and ended with an underscore.
                        if (Global.gSaveAllUsers)
                            lblSQLServer.Content = "BANCO_BACKUP_MANUELL_Benutzername_";
                        else
                            lblSQLServer.Content = Global.CheckSQLServerBackupName("BANCO_BACKUP_MANUELL_" + Global.gUserName.Replace(",", "")) + "_";

                        // The suffix is today's and the current time's text joined by an
                        // underscore. The left margin of 275 places the box after the prefix
                        // label, and the button is hidden because nothing is browsed.
                        txtDatei.Text = MibelixProcs.TodayHbci() + "_" + MibelixProcs.NowHbci();
                        txtDatei.Margin = new Thickness(275, -25, 121, 0);
                        chk1.Visibility = Visibility.Collapsed;
                        chk2.Visibility = Visibility.Collapsed;
                        btnFind.Visibility = Visibility.Collapsed;

                        Global.GetPassword();

                        spInfo.Visibility = Global.gPassword == "" || Global.gPassword == "HASH" ? Visibility.Visible : Visibility.Collapsed;
                    }

                    spInfo.Visibility = Visibility.Collapsed;
                    spGrid.Visibility = Visibility.Collapsed;
                    break;

                case eModus.Manuell:
                    lbl.Text = "Bitte geben Sie den Namen an, unter welchem die Datensicherung auf dem SQL-Server abgelegt \n" +
                               "werden soll. ";

                    lbl.Text += "Die Datensicherungen finden Sie im 'Server Manager > Verwaltung > Sicherung'\n" +
                                "bzw. 'Server Management Studio > Serverobjekte > Sicherungsmedien'";

                    if (Global.gSaveAllUsers)
                        lblSQLServer.Content = "BANCO_BACKUP_MANUELL_Benutzername_";
                    else
                        lblSQLServer.Content = Global.CheckSQLServerBackupName("BANCO_BACKUP_MANUELL_" + Global.gUserName) + "_";

                    txtDatei.Text = MibelixProcs.TodayHbci() + "_" + MibelixProcs.NowHbci();
                    txtDatei.Margin = new Thickness(275, -25, 121, 0);
                    spGrid.Visibility = Visibility.Collapsed;
                    chk1.Visibility = Visibility.Collapsed;
                    chk2.Visibility = Visibility.Collapsed;
                    btnFind.Visibility = Visibility.Collapsed;

                    Global.GetPassword();

                    spInfo.Visibility = Global.gPassword == "" || Global.gPassword == "HASH" ? Visibility.Visible : Visibility.Collapsed;

                    spInfo.Visibility = Visibility.Collapsed;
                    break;

                case eModus.Restore:
                    Global.gDBSQLServer = new Connection();
                    Global.gDBSQLServer = Global.Db;

                    // The backup path comes from clsSQLServer. Setting it fires
                    // txtDatei_TextChanged, which lists the server's backups in grdSich through
                    // LeseSQLDateien.
                    string sBackupPath = clsSQLServer.GetBackupPath();
                    txtDatei.Text = sBackupPath;

                    spInfo.Visibility = Visibility.Collapsed;
                    chk1.Visibility = Visibility.Collapsed;
                    chk2.Visibility = Visibility.Collapsed;

                    // With no server path the user must browse to the folder that holds the .bak
                    // files. With a path the box is locked and widened to fill the button's space.
                    if (string.IsNullOrEmpty(sBackupPath))
                    {
                        btnFind.Visibility = Visibility.Visible;
                        mbBoBackupPath = true;
                    }
                    else
                    {
                        mbBoBackupPath = false;
                        btnFind.Visibility = Visibility.Collapsed;
                        txtDatei.Margin = new Thickness(0, -25, 5, 0);
                        txtDatei.IsEnabled = false;
                    }

                    lbl.Text = "";
                    break;

                // Restore_Start uses the stored backup folder as in the file case, and its listing
                // goes through LeseSQLDateien.
                case eModus.Restore_Start:
                    spInfo.Visibility = Visibility.Collapsed;
                    chk1.Visibility = Visibility.Collapsed;
                    chk2.Visibility = Visibility.Collapsed;
                    lbl.Text = "Bitte wählen Sie das Verzeichnis, in dem die Sicherungen liegen";
                    txtDatei.Text = Global.gsBackupPfad;
                    break;

                case eModus.Umzug_Backup:
                    SetFilename();
                    break;

                case eModus.Umzug_Restore:
                    SetFilename();
                    break;
            }
        }

        /// <summary>
        /// True when the file does not exist or the user agrees to overwrite it; No and Cancel both
        /// return false.
        /// </summary>
        private bool FileExists()
        {
            if (File.Exists(txtDatei.Text))
            {
                if (MessageBox.Show("Die Datei " + txtDatei.Text + " existiert bereits!" + Environment.NewLine + "Soll Sie überschrieben werden?", "Export", MessageBoxButton.YesNoCancel, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    return true;
                else
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Checks the folder part of txtDatei. Example: D:\Backup\x.ab10 and D:\Backup\ both give
        /// D:\Backup. For a bare root such as C:\ GetDirectoryName returns null, so the root itself
        /// is checked.
        /// </summary>
        private bool DirectoryExists()
        {
            string sPath = Path.GetDirectoryName(txtDatei.Text);
            if (sPath == null)
            {
                sPath = Path.GetPathRoot(txtDatei.Text);
            }
            if (!Directory.Exists(sPath))
            {
                MessageBox.Show("Das Verzeichnis >" + sPath + "< existiert nicht!" + Environment.NewLine + "Bitte wählen Sie ein gültiges Verzeichnis.", "Daten sichern", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
            else
                return true;
        }

        /// <summary>
        /// Modes that need a folder get a folder picker. Umzug_Restore picks an existing archive,
        /// and the rest pick a file name to write.
        /// </summary>
        private void btnFind_Click(object sender, RoutedEventArgs e)
        {
            if ((Global.gModus == eModus.Backup && Global.gSaveAllData) ||
                Global.gModus == eModus.Restore || Global.gModus == eModus.Restore_Start || Global.gModus == eModus.Umzug_Backup)

                ChooseDirectory();
            else
            {
                if (Global.gModus == eModus.Umzug_Restore)
                {
                    OpenDialog();
                }
                else
                {
                    SaveFileDialog sfd = new SaveFileDialog();
                    sfd.DefaultExt = Global.gDefaultExtension;
                    sfd.Filter = Global.gFilter;
                    // Overwrite is confirmed later by FileExists during Plausi, so the dialog does
                    // not ask.
                    sfd.OverwritePrompt = false;

                    bool? result;

                    if (txtDatei.Text != "")
                    {
                        // If the drive in txtDatei does not exist, e.g. a removed USB stick, the
                        // dialog starts in gsPathAppData with a date-based default name. Otherwise
                        // it starts at the current folder and file.
                        String sRoot = Directory.GetDirectoryRoot(txtDatei.Text).TrimEnd('\\');
                        if (!Directory.Exists(sRoot))
                        {
                            sfd.InitialDirectory = Global.gsPathAppData;
                            sfd.FileName = "\\BanCo_Backup_" + MibelixProcs.ConvDateString2Hbci(DateTime.Now.ToShortDateString()) + ".ab10";
                        }
                        else
                        {
                            sfd.InitialDirectory = Path.GetDirectoryName(txtDatei.Text);
                            sfd.FileName = Path.GetFileName(txtDatei.Text);
                        }
                    }
                    else
                    {
                        sfd.InitialDirectory = Global.gsBackupPfad.TrimEnd('\\');
                        sfd.FileName = "\\BanCo_Backup_" + MibelixProcs.ConvDateString2Hbci(DateTime.Now.ToShortDateString()) + ".ab10";
                    }

                    // If showing the dialog throws, a second, plain dialog opens in the backup
                    // folder. If that also throws, a message appears and result is false, so
                    // txtDatei stays unchanged.
                    result = true;

                    try
                    {
                        result = sfd.ShowDialog();
                    }
                    catch
                    {
                        sfd = new SaveFileDialog();
                        sfd.DefaultExt = Global.gDefaultExtension;
                        sfd.Filter = Global.gFilter;
                        sfd.OverwritePrompt = false;

                        sfd.InitialDirectory = Global.gsBackupPfad.TrimEnd('\\');

                        try
                        {
                            result = sfd.ShowDialog();
                        }
                        catch
                        {
                            MessageBox.Show("Konnte Datei bzw. Pfad nicht finden", "Datei suchen", MessageBoxButton.OK, MessageBoxImage.Warning);
                            result = false;
                        }
                    }

                    if (result == true)
                    {
                        txtDatei.Text = sfd.FileName;
                    }
                }
            }
        }

        /// <summary>
        /// Works like the save branch of btnFind_Click but picks an existing file for
        /// Umzug_Restore. Text is changed only when the dialog returns true.
        /// </summary>
        private void OpenDialog()
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.DefaultExt = Global.gDefaultExtension;
            ofd.Filter = Global.gFilter;

            bool? result;

            if (txtDatei.Text != "")
            {
                String sRoot = Directory.GetDirectoryRoot(txtDatei.Text).TrimEnd('\\');
                if (!Directory.Exists(sRoot))
                {
                    ofd.InitialDirectory = Global.gsPathAppData;
                    ofd.FileName = "\\BanCo_Backup_" + MibelixProcs.ConvDateString2Hbci(DateTime.Now.ToShortDateString()) + ".ab10";
                }
                else
                {
                    ofd.InitialDirectory = Path.GetDirectoryName(txtDatei.Text);
                    ofd.FileName = Path.GetFileName(txtDatei.Text);
                }
            }
            else
            {
                ofd.InitialDirectory = Global.gsBackupPfad.TrimEnd('\\');
                ofd.FileName = "\\BanCo_Backup_" + MibelixProcs.ConvDateString2Hbci(DateTime.Now.ToShortDateString()) + ".ab10";
            }

            result = true;

            try
            {
                result = ofd.ShowDialog();
            }
            catch
            {
                ofd = new OpenFileDialog();
                ofd.DefaultExt = Global.gDefaultExtension;
                ofd.Filter = Global.gFilter;
                ofd.InitialDirectory = Global.gsBackupPfad.TrimEnd('\\');

                try
                {
                    result = ofd.ShowDialog();
                }
                catch
                {
                    MessageBox.Show("Konnte Datei bzw. Pfad nicht finden", "Datei suchen", MessageBoxButton.OK, MessageBoxImage.Warning);
                    result = false;
                }
            }

            if (result == true)
            {
                txtDatei.Text = ofd.FileName;
            }
        }

        /// <summary>
        /// Lets the user pick a folder and writes it to txtDatei ending in a backslash, the form
        /// LeseAutoRestoreDateien stores as gsBackupPfad.
        /// </summary>
        private void ChooseDirectory()
        {
            try
            {
                System.Windows.Forms.FolderBrowserDialog fbd = new System.Windows.Forms.FolderBrowserDialog();
                fbd.RootFolder = System.Environment.SpecialFolder.Desktop;

                if (txtDatei.Text != "")
                {
                    // Starts from the folder in txtDatei when its drive exists, otherwise from
                    // gsBackupPfad. An empty start path, as for a root like C:\, falls back to the
                    // root without its trailing backslash.
                    String sRoot = Directory.GetDirectoryRoot(txtDatei.Text).TrimEnd('\\');
                    if (!Directory.Exists(sRoot))
                        fbd.SelectedPath = Global.gsBackupPfad;
                    else
                        fbd.SelectedPath = Path.GetDirectoryName(txtDatei.Text);
                    
                    if (fbd.SelectedPath == "")
                        fbd.SelectedPath = sRoot;
                }
                else
                    fbd.SelectedPath = Global.gsBackupPfad;

                try
                {
		          // Only OK changes txtDatei; with Cancel the text and any list built from it stay
		          // as they were.
		          System.Windows.Forms.DialogResult dr = fbd.ShowDialog();

                    if (dr == System.Windows.Forms.DialogResult.OK)
                    {
                        //Verzeichnis gefunden
                        txtDatei.Text = fbd.SelectedPath + @"\";
                    }
		          }
		          catch
		          {
                        // If showing with the preset path throws, a fresh dialog with no preset
                        // path is tried.
                        fbd = new System.Windows.Forms.FolderBrowserDialog();
                        fbd.RootFolder = System.Environment.SpecialFolder.Desktop;
		              
                        System.Windows.Forms.DialogResult dr = fbd.ShowDialog();

                        if (dr == System.Windows.Forms.DialogResult.OK)
                        {
                            //Verzeichnis gefunden
                            txtDatei.Text = fbd.SelectedPath + @"\";
                        }
                }
		      }
		      catch
		      {
                // Last fallback when even building the dialog fails; the choice made in it is not
                // written to txtDatei.
                System.Windows.Forms.FolderBrowserDialog fbd = new System.Windows.Forms.FolderBrowserDialog();
		          fbd.ShowDialog();
		      }
		}

        /// <summary>
        /// Every text change in the restore modes rebuilds the backup lists and turns the wizard's
        /// Next button on or off by whether anything was found, so typing a folder path updates the
        /// page live.
        /// </summary>
        private void txtDatei_TextChanged(object sender, TextChangedEventArgs e)
        {
            if ((Global.gModus == eModus.Restore || Global.gModus == eModus.Restore_Start) && txtDatei.Text.Trim() != "")
            {
                if (Global.Db != null)
                {
                    if (Global.Db.DBType == eDBType.SqlServer)
                        LeseSQLDateien();
                    else
                        LeseAutoRestoreDateien();
                }
                else
                    LeseAutoRestoreDateien();

                // Either grid counts, e.g. only a .old copy beside the database in grdSichDB is
                // still enough to continue.
                if (grdSich.Items.Count > 0 || grdSichDB.Items.Count > 0)
                {
                    txtInfo.Text = "Es wurde folgende Datensicherungen gefunden. Bitte wählen Sie die gewünschten Sicherung aus und klicken Sie auf 'Weiter'.";
                    Global.gfrmBackup.wiz.EnableButton(MibelixWizardButton.NEXT, true);
                }
                else
                {
                    txtInfo.Text = "Im gewählten Verzeichnis konnten keine Datensicherungen gefunden werden.";
                    Global.gfrmBackup.wiz.EnableButton(MibelixWizardButton.NEXT, false);
                }
            }
        }

        /// <summary>
        /// Decides from the selected file's name whether it holds one database or complete data,
        /// sets gSaveAllData and gSaveAllUsers to match and stores the full path in gDateiname.
        /// With no selection in either grid nothing changes.
        /// </summary>
        private void GetBackupType()
        {
            AutoRestore aResAkt = (AutoRestore)grdSich.SelectedItem;
            if (aResAkt == null)
                aResAkt = (AutoRestore)grdSichDB.SelectedItem;

            if (aResAkt != null)
            {
                // Tests run in order and the first match wins. Example: BanCo_Backup_x.ab10.zip
                // contains .ab10 and counts as a single-database backup, though it also ends in
                // .zip.
                if (aResAkt.File.IndexOf(".ab10") > -1 ||
                    aResAkt.File.IndexOf(Banco.Option.BanCoKonstanten.ARCHIV_BACKUP_EXTENSION) > -1 ||
                    aResAkt.File.IndexOf(".aba10") > -1)
                {
                    // Datensicherung der DB und aller Archive (ab V.10)

                    Global.gSaveAllData = false;
                    Global.gSaveAllUsers = false;
                }
                else if (aResAkt.File.IndexOf(".ab8") > -1 ||
                         aResAkt.File.IndexOf(Banco.Option.BanCoKonstanten.ARCHIV_BACKUP_EXTENSION) > -1 ||
                         aResAkt.File.IndexOf(Banco.Option.BanCoKonstanten.ARCHIV_EXTENSION) > -1)
                {
                    Global.gSaveAllData = false;
                    Global.gSaveAllUsers = false;
                }
                else if (aResAkt.File.IndexOf(".ab9") > -1 ||
                         aResAkt.File.IndexOf(Banco.Option.BanCoKonstanten.ARCHIV_BACKUP_EXTENSION) > -1 ||
                         aResAkt.File.IndexOf(Banco.Option.BanCoKonstanten.ARCHIV_EXTENSION) > -1)
                {
                    Global.gSaveAllData = false;
                    Global.gSaveAllUsers = false;
                }
                else if (aResAkt.File.IndexOf(".alfdb10") > -1)
                {
                    Global.gSaveAllData = false;
                    Global.gSaveAllUsers = false;
                }
                else if (aResAkt.File.IndexOf(".alfdb9") > -1)
                {
                    Global.gSaveAllData = false;
                    Global.gSaveAllUsers = false;
                }
                else if (aResAkt.File.IndexOf(".alfdb8") > -1)
                {
                    Global.gSaveAllData = false;
                    Global.gSaveAllUsers = false;
                }
                else if (aResAkt.File.IndexOf(".dat") > -1)
                {
                    Global.gSaveAllData = false;
                    Global.gSaveAllUsers = false;
                }
                else if (aResAkt.File.IndexOf("BanCoUmzug.zip") > -1)
                {
                    // The move and complete archives hold all data and users, so both flags are
                    // set.
                    Global.gSaveAllData = true;
                    Global.gSaveAllUsers = true;
                }
                else if (aResAkt.File.IndexOf("BanCoSicherung.zip") > -1)
                {
                    Global.gSaveAllData = true;
                    Global.gSaveAllUsers = true;
                }
                else
                {
                    // Falls back to the name stems BanCoUmzug and BanCoSicherung without .zip, so
                    // variants like BanCoUmzug_2.zip also count as complete data. With no match
                    // the flags stay as they were.
                    string s = "BanCoUmzug.zip".Substring(0, 10);

                    if (aResAkt.File.IndexOf(s) > -1)
                    {
                        Global.gSaveAllData = true;
                        Global.gSaveAllUsers = true;
                    }
                    else
                    {
                        s = "BanCoSicherung.zip".Substring(0, 14);

                        if (aResAkt.File.IndexOf(s) > -1)
                        {
                            Global.gSaveAllData = true;
                            Global.gSaveAllUsers = true;
                        }
                    }
                }

                // Path from AddFiles is the folder, so folder and file name are joined with a
                // backslash.
                Global.gDateiname = aResAkt.Path + "\\" + aResAkt.File;
            }
        }

        /// <summary>
        /// Lists file backups found in the folder from txtDatei. Items go into grdSich (backup
        /// folder) or grdSichDB (copies beside the database). Any exception is swallowed, so a
        /// failure leaves whatever was added up to that point.
        /// </summary>
        private void LeseAutoRestoreDateien()
        {
            try
            {
                // Stores the folder in gsBackupPfad with exactly one trailing backslash added if
                // missing. The caller has already made sure the text is not blank.
                if (txtDatei.Text[txtDatei.Text.Length - 1] == '\\')
                    Global.gsBackupPfad = txtDatei.Text;
                else
                {
                    Global.gsBackupPfad = txtDatei.Text + "\\";
                }

                // Both grids are cleared because AddFiles skips entries already in either grid.
                grdSich.Items.Clear();
                grdSichDB.Items.Clear();

                string sDBName = "";

                if (Global.gDBName != "")
                {
                    sDBName = Path.GetFileNameWithoutExtension(Global.gDBName);
                    // Files in the backup folder whose names start with the database's file stem,
                    // e.g. HbDat001*.*.
                    AddFiles(0, Global.gsBackupPfad, sDBName + "*.*");

                    // Looks next to the database for its .old and .rep copies; iDB 1 lets these
                    // suffixes through AddFiles and sends them to grdSichDB.
                    AddFiles(1, Path.GetDirectoryName(Global.gDBName), Path.GetFileName(Global.gDBName + ".old"), "Datenbank");
                    AddFiles(1, Path.GetDirectoryName(Global.gDBName), Path.GetFileName(Global.gDBName + ".rep"), "Datenbank");
                    AddFiles(1, Path.GetDirectoryName(Global.gDBName), "*..ab10*", "Datenbank");
                }

                // General backup patterns are added even without a database name. Duplicates from
                // the earlier patterns are dropped in AddFiles.
                AddFiles(0, Global.gsBackupPfad, "*.ab10*", "Datenbank");
                AddFiles(0, Global.gsBackupPfad, "BanCo_Backup_*.*", "Datenbank");
                   
                string sFileName;
                // Move and complete archives are listed only when gRestoreOne is false.
                if (!Global.gRestoreOne)
                {
                    sFileName = "BanCoUmzug.zip".Substring(0, 10) + "*.zip";
                    AddFiles(0, Global.gsBackupPfad, sFileName, "Umzug");

                    sFileName = "BanCoSicherung.zip".Substring(0, 14) + "*.zip";
                    AddFiles(0, Global.gsBackupPfad, sFileName, "Komplett");
                }

                if (grdSich.Items.Count > 0)
                {
                    // DataGrid.PerformSort is not public, so it is called through reflection. Each
                    // call starts ascending and flips an ascending column to descending, so two
                    // calls leave column 1 sorted descending. The first row is then selected.
                    System.Reflection.MethodInfo method = typeof(DataGrid).GetMethod("PerformSort", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                    method.Invoke(grdSich, new DataGridColumn[] { grdSich.Columns[1] });
                    method.Invoke(grdSich, new DataGridColumn[] { grdSich.Columns[1] });

                    grdSich.SelectedIndex = 0;
                }
                else if (grdSichDB.Items.Count > 0)
                {
                    System.Reflection.MethodInfo method = typeof(DataGrid).GetMethod("PerformSort", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                    method.Invoke(grdSichDB, new DataGridColumn[] { grdSichDB.Columns[1] });
                    method.Invoke(grdSichDB, new DataGridColumn[] { grdSichDB.Columns[1] });

                    grdSichDB.SelectedIndex = 0;
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Lists SQL Server backups in grdSich. With a server backup path they come from
        /// clsSQLServer by name prefix; otherwise .bak files are searched in the folder from
        /// txtDatei. Exceptions are swallowed and leave a partial list.
        /// </summary>
        private void LeseSQLDateien()
        {
            try
            {
                // Only grdSich is cleared because nothing here fills grdSichDB.
                grdSich.Items.Clear();

                // Makes sure the SQL Server connection used by clsSQLServer is the open database.
                if (Global.gDBSQLServer == null)
                {
                    Global.gDBSQLServer = new Connection();
                    Global.gDBSQLServer = Global.Db;
                }

                string sBackupPath = clsSQLServer.GetBackupPath();

                Global.gfrmBackup.f.ShowProgress("LeseSQLDateien: Backuppfad: " + sBackupPath);

                // The path is used only to pick the source of the listing; its last character is
                // cut off before the server lists are read.
                if (!string.IsNullOrEmpty(sBackupPath))
                {
                    sBackupPath = sBackupPath.Substring(0, sBackupPath.Length - 1);

                    List<string> lstBackup;
                    // Manual, automatic and DECRYPT backups are read in that order; DECRYPT
                    // entries are labelled as automatic ones.
                    lstBackup = clsSQLServer.GetSQLServerBackups("BANCO_BACKUP_MANUELL_");

                    foreach (string s in lstBackup)
                    {
                        AutoRestore r = new AutoRestore();

                        // Unlike AddFiles, Path here holds the full server name and the date comes
                        // from the name through Global.GetDateTimeFromName, not from the file
                        // system.
                        r.File = Path.GetFileName(s);
                        r.FileDateTime = Global.GetDateTimeFromName(s);
                        r.Path = s;
                        r.Art = "Man. Sicherung";
                        grdSich.Items.Add(r);
                    }

                    lstBackup = clsSQLServer.GetSQLServerBackups("BANCO_BACKUP_AUTO_");

                    foreach (string s in lstBackup)
                    {
                        AutoRestore r = new AutoRestore();

                        r.File = Path.GetFileName(s);
                        r.FileDateTime = Global.GetDateTimeFromName(s);
                        r.Path = s;
                        r.Art = "Auto Sicherung";
                        grdSich.Items.Add(r);
                    }

                    lstBackup = clsSQLServer.GetSQLServerBackups("BANCO_BACKUP_DECRYPT_");

                    foreach (string s in lstBackup)
                    {
                        AutoRestore r = new AutoRestore();

                        r.File = Path.GetFileName(s);
                        r.FileDateTime = Global.GetDateTimeFromName(s);
                        r.Path = s;
                        r.Art = "Auto Sicherung";
                        grdSich.Items.Add(r);
                    }
                }
                else
                {
                    Global.gfrmBackup.f.ShowProgress("LeseSQLDateien: Backuppfad: Leer");

                    // Searches the typed folder for .bak files carrying the current user's name in
                    // each of the three prefixes.
                    sBackupPath = txtDatei.Text;

                    AddFiles(0, sBackupPath, "BANCO_BACKUP_MANUELL_" + Global.gUserName + "_*.bak", "Man. Sicherung"); 
                    AddFiles(0, sBackupPath, "BANCO_BACKUP_AUTO_" + Global.gUserName + "_*.bak", "Auto Sicherung");
                    AddFiles(0, sBackupPath, "BANCO_BACKUP_DECRYPT_" + Global.gUserName + "_*.bak", "Auto Sicherung");
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Adds each file in sPath matching sPattern to grdSich when iDB is 0, otherwise to
        /// grdSichDB. The entry shows the file name, last write time, folder and the category text
        /// sArt. A missing folder or other error adds nothing and is swallowed.
        /// </summary>
        private void AddFiles(int iDB, string sPath, string sPattern, string sArt = "Datenbank")
        {
            try
            {
                foreach (string sFile in Directory.GetFiles(sPath, sPattern))
                {
                    // File names containing -shm or -wal are never listed.
                    if (sFile.IndexOf("-shm") > 0)
                    {
                        continue;
                    }

                    if (sFile.IndexOf("-wal") > 0)
                    {
                        continue;
                    }
                    // .rep and .old files count only in the database grid (iDB 1), so the
                    // backup-folder scans skip them.
                    if (sFile.IndexOf(".rep") > 0 && iDB < 1)
                    {
                        continue;
                    }
                    if (sFile.IndexOf(".old") > 0 && iDB < 1)
                    {
                        continue;
                    }
                    // Keeps a file found by several patterns, e.g. by *.ab10* and
                    // BanCo_Backup_*.*, to a single row.
                    if (IsFileInGrid(sFile))
                    {
                        continue;
                    }

                    AutoRestore r = new AutoRestore();

                    r.File = Path.GetFileName(sFile);
                    // The shown date is the last write time, which is what the grid sort in
                    // LeseAutoRestoreDateien works on.
                    r.FileDateTime = File.GetLastWriteTime(sFile);
                    r.Path = sPath;
                    r.Art = sArt;
                    if (iDB == 0)
                        grdSich.Items.Add(r);
                    else
                        grdSichDB.Items.Add(r);
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Compares the joined Path and File of each entry in both grids with a full path from
        /// Directory.GetFiles. Example: Path D:\Backup\ plus File x.ab10 matches D:\Backup\x.ab10.
        /// </summary>
        private bool IsFileInGrid(string sFile)
        {
            foreach(AutoRestore r in grdSich.Items)
            {
                if (r.Path + r.File == sFile)
                    return true;
            }

            foreach (AutoRestore r in grdSichDB.Items)
            {
                if (r.Path + r.File == sFile)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Before a move restore, opens the user database under gsPathAppData and, if it already
        /// has users, asks whether to keep them. The answer goes into gbNeueUserDatDB. With no
        /// users the flag is left as it was.
        /// </summary>
        private void CheckUserDB()
        {
            try
            {
                // Global.OpenUserDB is expected to set gUserDB; if it stays null nothing is asked
                // and the restore paths below are not recorded.
                Global.OpenUserDB(Global.gsPathAppData + "Userdat10.udb");

                if (Global.gUserDB != null)
                {
                    RecordSet erg = new RecordSet("SELECT * FROM UserDaten ORDER BY UserId", Global.gUserDB);

                    if (erg.RecordCount > 0)
                    {
                        if (System.Windows.MessageBox.Show("Sie haben Benutzer in MIBELIX-BanCo bereits angelegt. Möchten Sie diese Benutzer behalten?",
                                                            "Sicherung wiederherstellen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                        {
                            // Yes keeps the present users, so no new user database is made; No
                            // asks for a new one.
                            Global.gbNeueUserDatDB = false;
                        }
                        else
                            Global.gbNeueUserDatDB = true;
                    }

                    erg.Close();

                    Global.gUserDB.Close();

                    // Records the current data folders and the database folder with a trailing
                    // backslash as the places the restore writes to. These are recorded only after
                    // the user database was read and closed.
                    Global.gsPathAppData_Restore = Global.gsPathAppData;
                    Global.gsPathCommonData_Restore = Global.gsPathCommonData;
                    Global.gsPathDB_Restore = System.IO.Path.GetDirectoryName(Global.gDBName) + "\\";
                }
            }
            catch
            {
                // If OpenUserDB threw before gUserDB was set, gUserDB can be null here, so it is
                // only closed when set; the error is passed on to Plausi.
                if (Global.gUserDB != null)
                    Global.gUserDB.Close();
                throw;
            }
        }

        /// <summary>
        /// Shows a help text listing the file name forms a database or backup can have, so the user
        /// can look for them by hand.
        /// </summary>
        private void img_MouseUp(object sender, MouseButtonEventArgs e)
        {
            string sHinweis = "Datenbanken oder Datensicherungen von MIBELIX-BanCo können folgende Namen haben:\r\n\r\n" +
                              "- HbDatXXX.alfdb10 (XXX = 001, 002, 003, ...)\r\n" +
                              "- HbDatXXX.alfdb10.old (XXX = 001, 002, 003, ...)\r\n" +
                              "- HbDatXXX.alfdb10.rep (XXX = 001, 002, 003, ...)\r\n" +
                              "- HbDatXXX.alfdb10.bk0, HbDatXXX.alfdb10.bk1, HbDatXXX.alfdb10.bk2,... HbDatXXX.alfdb10.bk9\r\n" +
                              "- BanCoSicherung.zip\r\n" +
                              "- BanCoUmzug.zip\r\n" +
                              "- BanCo_Backup_...ab10\r\n" +
                              "- BanCo_Backup_...ab10.zip\r\n\r\n" +
                              "Bitte überprüfen Sie, ob Sie eine dieser Dateien finden können.\r\n\r\n" +
                              "Falls ja, können Sie diese Sicherung oder Datenbank verwenden, um Ihre Daten wieder herzustellen.\r\n";

            MessageBox.Show(sHinweis, "Daten wiederherstellen", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Keeps at most one row selected across the two grids, so GetBackupType, which checks
        /// grdSich first, picks the row the user clicked last.
        /// </summary>
        private void grdSich_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (grdSich.SelectedItem != null)
                grdSichDB.SelectedItem = null;
        }

        /// <summary>
        /// Counterpart of grdSich_SelectionChanged: selecting a database-grid row clears the
        /// backup-grid selection.
        /// </summary>
        private void grdSichDB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (grdSichDB.SelectedItem != null)
                grdSich.SelectedItem = null;
        }
    }
}
