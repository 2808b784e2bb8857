/*
 * Backs up banking databases, their option files, statement files, key files and earlier backups,
 * driven by the static Global state (mode, target name, option flags) and reporting each step
 * through WriteProgress. BackupSingleDB copies one database file and can compress it, or hands SQL
 * Server databases to BackupSQLServer, which registers a disk dump device and runs a BACKUP
 * command from clsSQLServer while OnInfoMessage turns server messages into progress. BackupAllDBs
 * copies every user's database listed in the user database; BackupAllUsers builds a folder tree
 * per user, logs to Sich_Info.txt, then zips and deletes that folder. The shared static counters
 * mAKt, mGanz and mAnz and the flag bIgnoreSubDirs tie the progress bar and the recursive copy
 * helpers together, so callers reset them before each counted step.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;

using System.Data.SqlClient;
using System.Windows;
using System.Windows.Input;

using Mibelix.Banco.Db;
using Mibelix.Banco.Serialize;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Secure;

using Windows = System.Windows;

namespace Mibelix.Banco.Backup
{
    public static class Backup
    {
        /// <summary>
        /// Log writer for Sich_Info.txt; it is only non-null inside BackupAllUsers, between its
        /// creation after the folder check and its close before zipping. WriteLog and the logging
        /// branch of WriteProgress do nothing while it is null, so log lines from the other public
        /// methods only reach the file when they run inside that window.
        /// </summary>
        private static System.IO.StreamWriter sw;
        /// <summary>
        /// Writer for a user's Auszug\AuszugPaths.txt; it is opened, written once and closed within
        /// one loop pass of BackupAllUsers.
        /// </summary>
        private static System.IO.StreamWriter swAuszug;
        /// <summary>
        /// mAKt is the current progress step and mGanz the total, combined in WriteProgress as mAKt
        /// * 100 / mGanz with integer division (step 4 of 12 gives 33). mAnz is a running count of
        /// copied files that both copy helpers increment and return, so it adds up across recursive
        /// calls and must be set to 0 before a count that is reported.
        /// </summary>
        private static int mAKt, mGanz, mAnz;
        /// <summary>
        /// When true, CopyDirectoryFiles copies only the top folder and does not descend into
        /// subfolders; BackupAllUsers sets it for the archive step and clears it again at the start
        /// of each user.
        /// </summary>
        private static bool bIgnoreSubDirs;

        /// <summary>
        /// Copies the file gDBName to gDateiname, overwriting it, and with gOption1 also compresses
        /// it to gDateiname plus ".zip"; with gOption2 the uncompressed copy is then removed.
        /// Settings are only updated when the copy reached the end of the try block. The method
        /// returns true after every path except the SQL Server hand-off, whose result it returns;
        /// failures show up only as progress text.
        /// </summary>
        public static bool BackupSingleDB()
        {
            bool b = false;

            // SQL Server databases in Backup or Manuell mode, when gSaveAllData is false, go
            // through the server's own backup instead of a file copy; SQLite files and the other
            // modes fall through to the copy below.
            if (Global.gbIsSQLite == false)
            {
                if (Global.gModus == eModus.Backup || Global.gModus == eModus.Manuell)
                {
                    if (Global.gSaveAllData == false)
                    {
                        return BackupSQLServer(Global.gDBName, Global.gDateiname, true);
                    }
                }
            }
            try
            {
                // bPrg is false, so these lines do not advance the progress step; bStream keeps
                // its default true, so they are also logged when sw is open.
                WriteProgress("Datenbank wird kopiert", false);
                WriteProgress("Kopieren " + Global.gDBName, false);
                WriteProgress("nach " + Global.gDateiname, false);

                if (Global.Db != null)
                {
                    // The open connection is closed so the file can be copied, and bOpenDB is set
                    // to true to mark that a database had been open.
                    Global.Db.Close();
                    Global.bOpenDB = true;
                    WriteProgress("BackupSingleDB: Datenbank schließen", false);
                }

                // The third argument true overwrites an existing file of the same name instead of
                // throwing.
                File.Copy(Global.gDBName, Global.gDateiname, true);
                if (Global.gOption1)
                {
                    WriteProgress("Datenbank wird komprimiert", false);
                    try
                    {
                        // Zip2 is tried first and writes next to the copy, e.g. D:\Sich\bank.ab10
                        // becomes D:\Sich\bank.ab10.zip; a false result or an exception falls back
                        // to CompressFile with the same names.
                        b = Zippen.Zip2(Global.gDateiname + ".zip", Global.gDateiname);
                        if (sw != null) WriteLog(Global.gsInfo);

                        if (b == false)
                        {
                            WriteProgress("Datenbank wird komprimiert (CompressFile)", false);
                            b = Zippen.CompressFile(Global.gDateiname + ".zip", Global.gDateiname);
                        }
                    }
                    catch (Exception e)
                    {
                        WriteProgress("Catch: Datenbank wird komprimiert (CompressFile)", false);
                        b = Zippen.CompressFile(Global.gDateiname + ".zip", Global.gDateiname);
                        // The error text is only shown when the CompressFile retry also fails; a
                        // successful retry hides the first exception.
                        if (b == false) WriteProgress("Ein Fehler ist aufgetreten" + Environment.NewLine + e.ToString(), false);
                    }
                    if (b)
                    {
                        // The third argument false keeps this line out of the log file while still
                        // showing it.
                        WriteProgress("Komprimieren erfolgreich", false, false);
                        if (Global.gOption2)
                        {
                            WriteProgress("Unkomprimiertes Backup entfernen", false);
                            try
                            {
                                // A failed delete is ignored; the zip and the uncompressed copy
                                // then both remain.
                                File.Delete(Global.gDateiname);
                            }
                            catch
                            {

                            }
                        }
                    }
                    else WriteProgress(Global.gsInfo, false);
                }
                WriteProgress("Fertig", false);
                // Records today's date from TodayHbci and the target path as the last manual
                // backup; an exception earlier in the block skips both.
                BralaLia.Setting.BackupManLast = MibelixProcs.TodayHbci();
                BralaLia.Setting.PathBackupMan = Global.gDateiname;
                BralaLia.GetSetting(BralaLia.mibelixSettings.optBackup);
                Global.gResult = 1;

            }
            catch (Exception e)
            {
                // A null InnerException concatenates as empty text, so the message then starts
                // with the newline and the full exception text.
                WriteProgress(e.InnerException + Environment.NewLine + e.ToString(), false);
            }

            return true;
        }

        /// <summary>
        /// Backup einer einzelnen SQL Datenbank
        /// </summary>
        public static bool BackupSQLServer(string sDBName, string sDBSichern, bool bClosePrg=true)
        {
            // Opens a new connection to sDBName, refuses to run while other connections to the
            // database exist, asks clsSQLServer for the server's backup folder, registers a disk
            // dump device named sDBSichern that points at that folder plus sDBSichern plus ".bak",
            // then executes the BACKUP command clsSQLServer builds. It returns false when other
            // connections are open, no backup folder is found or no command can be built, and true
            // otherwise, including after an exception handled in the catch block. bClosePrg
            // decides whether this method opens and closes its own progress window.
            try
            {
                // A connection left in gDBSQLServer by an earlier call is closed before the field
                // is replaced.
                if (Global.gDBSQLServer != null) Global.gDBSQLServer.Close();
                Global.gDBSQLServer = new Connection();
                Global.gDBSQLServer = new Connection(sDBName);

                // Register our event handler.
                Global.gDBSQLServer.conserver.FireInfoMessageEventOnUserErrors = true;
                // With FireInfoMessageEventOnUserErrors set, SqlClient reports errors of severity
                // 16 or lower through InfoMessage instead of throwing; OnInfoMessage then handles
                // only entries of class 10 or lower, which is where the server's progress messages
                // arrive while the backup command runs.
                Global.gDBSQLServer.conserver.InfoMessage += OnInfoMessage;
                // The wait cursor is cleared again before the message boxes, at the end of the try
                // block and in the catch block.
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                // Backup_Auto and Backup_Decrypt run without these step messages; the same mode
                // test guards each of the following step lines.
                if ((Global.gModus != eModus.Backup_Auto) && (Global.gModus != eModus.Backup_Decrypt))
                {
                    Backup.WriteProgress("Prüfe offene Verbindungen zu Datenbank", false);
                }
                // A true result means other connections to the database are open, so the backup is
                // abandoned with a message and the connection is closed.
                if (clsSQLServer.CheckOpenConnections())
                {
                    Mouse.OverrideCursor = null;
                    MessageBox.Show("Die Datensicherung kann nicht durgeführt werden, da andere offene Verbindungen zu der Datenbank bestehen.\r\n\r\nBitte schließen Sie alle MIBELIX-BanCo Instanzen und versuchen Sie die Datensicherung erneut.", 
                    "BackupSQLServer", MessageBoxButton.OK, MessageBoxImage.Information);
                    Global.gDBSQLServer.Close();
                    return false;
                }

                if ((Global.gModus != eModus.Backup_Auto) && (Global.gModus != eModus.Backup_Decrypt))
                {
                    Backup.WriteProgress("Ermitteln SQL-Server Datensicherungs-Verzeichnis", false);
                }

                string sBackupDir = clsSQLServer.GetBackupPath();
                // A null or empty folder ends the backup with false before any device is created.
                if (string.IsNullOrEmpty(sBackupDir))
                {
                    Backup.WriteProgress("Backup Verzeichnis: Konnte Verzeichnis nicht ermittel.", false);
                    return false;
                }
                else
                {
                    Backup.WriteProgress("Backup Verzeichnis: " + sBackupDir, false);
                }

                if ((Global.gModus != eModus.Backup_Auto) && (Global.gModus != eModus.Backup_Decrypt))
                {
                    Backup.WriteProgress("Device erstellen", false);
                }

                // Single quotes are doubled so the values fit inside SQL string literals, and a
                // null name becomes empty. With sDBSichern O'Neil and folder C:\Bak\ the statement
                // reads EXEC sp_addumpdevice 'disk', 'O''Neil', 'C:\Bak\O''Neil.bak'; the folder
                // is joined by plain concatenation, so it must end with a path separator.
                string sDBSichernSql = (sDBSichern ?? "").Replace("'", "''");
                string sSql = "EXEC sp_addumpdevice 'disk', '" + sDBSichernSql + "', '" + sBackupDir.Replace("'", "''") + sDBSichernSql + ".bak'";

                WriteProgress("Backup SQL: " + sSql, false);

                // The dump device is created before the backup command is requested; both use the
                // same sDBSichern.
                Global.gDBSQLServer.Execute(sSql);

                if ((Global.gModus != eModus.Backup_Auto) && (Global.gModus != eModus.Backup_Decrypt))
                {
                    WriteProgress("BACKUP Befehl ermitteln", false);
                }

                // Backup Befehle
                string sDatenbankName = Global.gDBSQLServer.SQLDBName();
                sSql = clsSQLServer.GetBackupCommand(sDatenbankName, sDBSichern);
                WriteProgress("Backup Befehl: " + sSql, false);
                if (Global.gModus != eModus.Backup_Auto)
                {
                    WriteProgress(sSql, false);
                }

                // An empty command means clsSQLServer could not build one; the user is told, the
                // connection closed and false returned.
                if (sSql == "")
                {
                    // Fehler
                    Mouse.OverrideCursor = null;
                    MessageBox.Show("Konnte 'BACKUP DATABASE' Befehl nicht erstellen.\r\nDB: " + sDatenbankName, "SQLServer Datenbank sichern",  MessageBoxButton.OK, MessageBoxImage.Information);
                    Global.gDBSQLServer.Close();
                    return false;
                }

                // Fortschrittfenster
                if (bClosePrg)
                {
                    Global.gProgress = new MibelixProgress("Datensicherung", "Fortschritt");
                    Global.gProgress.MinWidth = Global.gfrmBackup.Width - 200;
                    Global.gProgress.Show();
                }

                if ((Global.gModus != eModus.Backup_Auto) && (Global.gModus != eModus.Backup_Decrypt))
                {
                    Backup.WriteProgress("Datenbank sichern, bitte warten Sie.", false);
                }

                // Runs the actual backup; server messages raised during this call reach
                // OnInfoMessage and drive the progress display.
                Global.gDBSQLServer.Execute(sSql);
                if (bClosePrg)
                {
                    Global.gProgress.Close();
                    Global.gProgress = null;
                }

                if ((Global.gModus != eModus.Backup_Auto) && (Global.gModus != eModus.Backup_Decrypt))
                {
                    WriteProgress("Datenbank sichern erfolgreich", false);
                }

                Global.gfrmBackup.f.lv.ScrollIntoView(Global.gfrmBackup.f.lv.Items[Global.gfrmBackup.f.lv.Items.Count - 1]);

                Global.gDBSQLServer.Close();
                Mouse.OverrideCursor = null;
                Global.gResult = 1;
                // Only the date of the last manual backup is stored here; the backup path setting
                // is left unchanged.
                BralaLia.Setting.BackupManLast = MibelixProcs.TodayHbci();
            }
            catch (Exception e)
            {
                // Any exception closes the connection and clears the cursor. Interactive modes get
                // the error in the progress list; the automatic modes get a message box that names
                // missing server rights as the likely cause and describes granting the sysadmin
                // role. The method still returns true.
                Global.gDBSQLServer.Close();
                Mouse.OverrideCursor = null;
                if ((Global.gModus != eModus.Backup_Auto) && (Global.gModus != eModus.Backup_Decrypt))
                {
                    WriteProgress("Ein Fehler ist aufgetreten", false);
                    WriteProgress(e.InnerException + Environment.NewLine + e.ToString(), false);
                }
                else
                {
                    string s = "Es ist ein Fehler bei der automatischen Datensicherung der SQL-Server Datenbank aufgetreten!\r\n";
                    s += e.Message + "\r\n";
                    s += "Dies liegt eventuell an fehlenden Rechten.\r\n\r\n";
                    s += "Um Datensicherungen auf dem SQL-Server zu erstellen, müssen verschiedene SQL Befehle ausgeführt werden. Die Fehlermeldung bedeutet, dass einer dieser Befehle nicht ausgeführt werden konnte.\r\n\r\n";
                    s += "Der verwendete Benutzer hat vermutlich nicht die nötigen Rechte am SQL-Server um einen für die Datensicherung nötigen Befehl auszuführen.\r\n\r\n";
                    s += "Versuchen Sie bitte folgendes:\r\n";
                    s += "- starten Sie das SQL-Server Management-Studio\r\n";
                    s += "- bei 'Sicherheit > Anmeldungen' wählen Sie den für MIBELIX-BanCo eingerichteten Benutzer, klicken Sie die rechte Maus-Taste und wählen Sie 'Eigenschaften'\r\n'";
                    s += "- Im neuen Dialog bei 'Serverrollen' aktivieren Sie 'sysadmin' und speichern Sie die Änderung mit 'OK'.";
                    MessageBox.Show(s, "SQLServer Datenbank sichern", MessageBoxButton.OK, MessageBoxImage.Stop);
                }
            }

            return true;
        }

        /// <summary>
        /// Turns SQL Server info messages into progress. Entries with class above 10 are skipped,
        /// as are messages of three characters or fewer. The first three characters are parsed as a
        /// number; 10, 20 and so on up to 100 move the progress bar to that percentage, and any
        /// other text goes to ShowProgress unchanged. For example "10 percent processed." yields
        /// "10 ", which parses to 10 and sets the bar to 10, while "Processed 368 pages" fails to
        /// parse and is shown as text.
        /// </summary>
        private static void OnInfoMessage(object sender,
    SqlInfoMessageEventArgs e)
        {
            foreach (SqlError info in e.Errors)
            {
                if (info.Class > 10)
                {
                    continue;
                }
                if (info.Message.Length > 3)
                {
                    double iPrg = 0;
                    string sProgress = info.Message.Substring(0, 3);
                    // double.TryParse accepts the trailing space in "10 ", so a two-digit
                    // percentage followed by a space still counts as a number.
                    if (double.TryParse(sProgress, out iPrg))
                    {
                        switch (iPrg)
                        {
                            case 10:
                            case 20:
                            case 30:
                            case 40:
                            case 50:
                            case 60:
                            case 70:
                            case 80:
                            case 90:
                            case 100:
                                Global.SetProgress(iPrg, "Fortschritt: ");
                                break;
                            // A number that is not a multiple of ten in the listed range, such as
                            // "123", is shown as text rather than used as a percentage.
                            default:
                                Global.gfrmBackup.f.ShowProgress(info.Message);
                                break;
                        }
                    }
                    else Global.gfrmBackup.f.ShowProgress(info.Message);
                }
            }
        }

        /// <summary>
        /// Backup aller Datenbanken aller Benutzer
        /// </summary>
        public static bool BackupAllDBs()
        {
            // Opens Userdat10.udb from the application data folder and walks UserDaten in UserId
            // order. Each user's database file is copied next to gDateiname under a per-user name;
            // databases whose path contains ".alfsql" also get a SQL Server backup, the rest are
            // compressed when gOption1 is set. A failing user only sets bError and the loop
            // continues; users whose file is missing are reported but do not set bError. The
            // global last-backup settings are stored only when no user failed, and the method
            // returns true in all cases.
            try
            {
                bool b = false;
                Global.OpenUserDB(Global.gsPathAppData + "Userdat10.udb");
                bool bError = false;

                if (Global.gUserDB != null)
                {
                    string sDBPath, sName;
                    // Target prefix from gDateiname: D:\Sich\Backup.ab10 gives sDir
                    // D:\Sich\Backup_ and sZip .ab10, so user "Max Muster" ends up as
                    // D:\Sich\Backup_MaxMuster.ab10.
                    string sDir = Path.GetDirectoryName(Global.gDateiname) + "\\" + Path.GetFileNameWithoutExtension(Global.gDateiname) + "_";
                    string sZip = Path.GetExtension(Global.gDateiname);
                    string sFilename = "";

                    MibelixSerializer alfser = new MibelixSerializer();
                    Global.gProgress = new MibelixProgress("Datensicherung", "Fortschritt");
                    Global.gProgress.MinWidth = Global.gfrmBackup.Width - 200;
                    Global.gProgress.Show();

                    // mGanz becomes the row count; only the "Benutzer:" line for an existing file
                    // (and the outer error line) passes bPrg true, so the bar advances one step
                    // per user that is backed up.
                    Mibelix.Banco.Db.RecordSet rs = new Mibelix.Banco.Db.RecordSet("SELECT * FROM UserDaten ORDER BY UserId", Global.gUserDB);
                    rs.MoveFirst();

                    mAKt = 1;
                    mGanz = rs.RecordCount;

                    while (!rs.EOF)
                    {
                        sDBPath = Global.GetFullPath(rs.GetValue("Pfad"));
                        sName = rs.GetValue("Name");

                        if (File.Exists(sDBPath) == true)
                        {
                            try
                            {

                            // Loads the user's option file from the INIDatei column; the date of
                            // this backup is written back into it once the user's steps succeed.
                            alfser = new MibelixSerializer(rs.GetValue("INIDatei"), Mibelix.Banco.Serialize.eSerializeModus.file);
                            sFilename = sDir + sName.Replace(" ", "") + sZip;
                            WriteProgress("Benutzer: " + sName, true);
                            WriteProgress("Datenbank wird kopiert", false, false);
                            WriteProgress("Kopieren " + sDBPath, false, false);
                            WriteProgress("nach " + sFilename, false, false);
                            // The third argument false makes File.Copy throw when the target
                            // already exists; the per-user catch then sets bError and the user is
                            // skipped.
                            File.Copy(sDBPath, sFilename, false);
                            // SQL Datensicherung
                            if (sDBPath.IndexOf(".alfsql") > 0)
                            {
                                // The device name must not contain spaces or dots: "Dr. A Meier"
                                // becomes "Dr_A_Meier", giving BANCO_BACKUP_MANUELL_Dr_A_Meier_
                                // followed by date and time. bClosePrg is false because this
                                // method already shows its own progress window.
                                sName = sName.Replace(" ", "_");
                                sName = sName.Replace(".", "");
                                BackupSQLServer(sDBPath, "BANCO_BACKUP_MANUELL_"+ sName.Replace(" ", "_").Replace(".", "") + "_" + MibelixProcs.TodayHbci() + "_" + MibelixProcs.NowHbci(), false);
                            }
                            else
                            {
                                // normale Datensicherung
                                if (Global.gOption1)
                                {
                                    WriteProgress("Datenbank wird komprimiert", false, false);
                                    try
                                    {
                                        // Three methods are tried in turn: AddFileToZip, then Zip2
                                        // when it returns false, and CompressFile only when one of
                                        // them throws.
                                        b = Zippen.AddFileToZip(sFilename + ".zip", sFilename);

                                        if (b == false)
                                        {
                                            WriteProgress("Datenbank wird komprimiert 2", false, false);
                                            b = Zippen.Zip2(sFilename + ".zip", sFilename);
                                        }

                                    }
                                    catch
                                    {
                                        b = Zippen.CompressFile(sFilename + ".zip", sFilename);
                                    }

                                    if (b)
                                    {
                                        WriteProgress("Komprimieren erfolgreich", false, false);
                                        if (Global.gOption2)
                                        {
                                            WriteProgress("Unkomprimiertes Backup entfernen", false, false);
                                            // This delete has no local catch; a failure goes to
                                            // the per-user catch and marks the whole run as
                                            // failed.
                                            File.Delete(sFilename);
                                        }
                                    }
                                    else WriteProgress(Global.gsInfo, false, true);
                                }
                            }
                            WriteProgress("", false);
                            alfser.CurUser.Option.Setting.BackupManLast = MibelixProcs.TodayHbci();
                            alfser.Write();
                            }
                            catch (Exception e)
                            {
                                bError = true;
                                WriteProgress("Ein Fehler ist aufgetreten" + Environment.NewLine + e.ToString(), false);
                            }
                        }
                        else
                        {
                            WriteProgress("Benutzer: " + sName, false);
                            WriteProgress("Konnte Datenbankdatei '" + sDBPath + "' nicht finden", false);
                            WriteProgress("", false);

                        }
                        rs.MoveNext();

                    }
                    
                    // The user database is closed only in the branch that found it open.
                    Global.gUserDB.Close();
                }
 
                WriteProgress("Fertig", false);
                // bError is set by any per-user exception, so a single failing user leaves the
                // global last-backup date and path unchanged.
                if (bError == false)
                {
                    BralaLia.Setting.BackupManLast = MibelixProcs.TodayHbci();
                    BralaLia.Setting.PathBackupMan = Global.gDateiname;
                }
                Global.gResult = 1;

            }
            catch (Exception e)
            {
                WriteProgress(e.InnerException + Environment.NewLine + e.ToString(), true);
            }

            // The progress window is closed whether the run ended normally or in the catch block.
            if (Global.gProgress != null) Global.gProgress.Close();
            Global.gProgress = null;

            return true;
        }

        /// <summary>
        /// Backup aller Benutzer in Backup-Verzeichnis
        /// </summary>
        public static bool BackupAllUsers()
        {
            // Builds a backup folder below the directory named by gDateiname, called BanCoUmzug in
            // Umzug_Backup mode and BanCoSicherung otherwise, optionally with date and time
            // appended. It copies common and per-Windows-user settings, replaces the copied user
            // database with a blank template, then for each selected user adds a row there and
            // copies option file, statement files, database, key files, earlier backups and
            // archives into that user's subfolder. Finally it zips the folder, deletes it after a
            // successful zip and stores the parent directory as the backup path setting. It
            // returns false only when the folder check is cancelled or fails, or when zipping
            // fails in every attempt.
            string sFilename = "", sBackupDir = "";
            bIgnoreSubDirs = false;

            try
            {
                string sDirBanking, sOptionPath, sPdfPath;
                int iCopyAnz = 0;
                string sPath = "";
                string sPreSumB = "";

                // gDateiname is treated as a directory here and gets a trailing backslash: D:\Sich
                // becomes D:\Sich\, giving folder D:\Sich\BanCoSicherung\ and archive
                // D:\Sich\BanCoSicherung.zip.
                string sDirNow = Path.GetFullPath(Global.gDateiname);
                if (sDirNow.Substring(sDirNow.Length - 1) != "\\") sDirNow = sDirNow + "\\";

                MibelixSerializer alfser = new MibelixSerializer();

                if (Global.gModus == eModus.Umzug_Backup)
                {
                    sBackupDir = sDirNow + "BanCoUmzug\\";
                    sFilename = sDirNow + "BanCoUmzug.zip";
                    // sPreSumB ends up as the bare folder name without the backslash, so it can be
                    // replaced inside both the folder path and the zip name.
                    sPreSumB = "BanCoUmzug\\";
                    sPreSumB = sPreSumB.Replace("\\", "");
                }
                else
                {
                    sBackupDir = sDirNow + "BanCoSicherung\\";
                    sFilename = sDirNow + "BanCoSicherung.zip";
                    sPreSumB = "BanCoSicherung\\";
                    sPreSumB = sPreSumB.Replace("\\", "");
                }

                if (Global.gbNameDT == true)
                {
                    // Both paths receive the suffix: D:\Sich\BanCoSicherung\ becomes
                    // D:\Sich\BanCoSicherung_ plus date and time plus a backslash, and the zip
                    // name changes the same way.
                    string sNewName = sPreSumB + "_" + MibelixProcs.TodayHbci() + "_" + MibelixProcs.NowHbci();
                    sBackupDir = sBackupDir.Replace(sPreSumB, sNewName);
                    sFilename = sFilename.Replace(sPreSumB, sNewName);
                }

                // CheckBackupPath may rewrite sBackupDir when the user keeps an existing folder;
                // sFilename is not adjusted in that case. Cancelling ends the method with false
                // before any window is opened.
                if (CheckBackupPath(ref sBackupDir) == false) return false;

                // mGanz counts progress steps: 12 for a single-user backup, otherwise ten steps
                // per user in the grid plus two, so three users give 32.
                mAKt = 1;
                mGanz = 12;
                Global.gProgress = new MibelixProgress("Datensicherung", "Fortschritt");
                Global.gProgress.MinWidth = Global.gfrmBackup.Width - 200;
                Global.gProgress.Show();

                // Nur ausgewählte Benutzer
                if ((Global.gSaveAllUsers == false) && (Global.gSaveAllData == true)) mGanz = 12;
                else mGanz = Global.gfrmBackup.b.grdBenutzer.Items.Count * 10 + 2;

                // The log file lives inside the backup folder, so it ends up in the zip; it is
                // closed before zipping.
                sw = new System.IO.StreamWriter(sBackupDir + "Sich_Info.txt");
                WriteLog(DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss: ") + "Verzeichnis: " + sBackupDir);
                WriteLog(DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss: ") + "Sicherung Stand: " + string.Format("{0:dd.MM.yyyy hh:mm:ss}", DateTime.Now));


                WriteProgress("Allgemeine Einstellungen", true);

                // Allgemeine Einstellungen sichern
                CopyDirectoryFiles(Global.gsPathCommonData, sBackupDir + "Allgemein\\", "*.*", "exe|alfdb7|alfdb8|alfdb9|zip|sta|pdf|aba8|bk|png|jpg");
                WriteProgress("Einstellungen des aktuellen Windows Benutzers", true);
                // Einstellung des aktuellen Windows Benutzers (nichtbenötigte Dateien ignorieren)
                CopyDirectoryFiles(Global.gsPathAppData, sBackupDir + "Aktuell\\", "*.*", "exe|alfdb7|alfdb8|alfdb9|zip|sta|pdf|aba8|bk|png|jpg");

                // A Paths.ini at a fixed ProgramData location is copied into the backup root when
                // it exists.
                if (File.Exists("C:\\ProgramData\\MIBELIXBanCo9\\Paths.ini"))
                {
                    File.Copy("C:\\ProgramData\\MIBELIXBanCo9\\Paths.ini", sBackupDir + "Paths.ini", true);
                    WriteProgress(" - Paths.ini", false);

                }

                
                // Userdat10.udb löschen und die neue aus FixData kopieren
                File.Delete(sBackupDir + "Aktuell\\Userdat10.udb");
                // The template comes from gsRootPath\FixData; after OpenUserDB it becomes
                // Global.gUserDB, so InsertUserToUserDB below fills a user database that holds
                // only the users included in this backup.
                File.Copy(Global.gsRootPath + "FixData\\Userdat10.new", sBackupDir + "Aktuell\\Userdat10.udb", true);
                // neue UserDB öffnen
                Global.OpenUserDB(sBackupDir + "Aktuell\\Userdat10.udb");

                MibelixPaths AP = new MibelixPaths();

                foreach (clsBenutzer cls in Global.gfrmBackup.b.grdBenutzer.Items)
                {
                    // bei Einzelsicherung nur den aktuellen Benutzer sichern
                    if ((Global.gSaveAllUsers == false) && (Global.gSaveAllData == true))
                    {
                        // With gSaveAllUsers false and gSaveAllData true, every grid entry except
                        // the one whose ID equals gUserID is skipped.
                        if (cls.ID != Global.gUserID) continue;
                    }

                    // Each user starts with subfolder recursion enabled and an empty list of
                    // statement source folders.
                    bIgnoreSubDirs = false;
                    Global.AuszugPathInfo = "";
                    // Benutzer in neuer UserDB anlegen
                    InsertUserToUserDB(sBackupDir, cls);
                    cls.INIFile = Global.GetFullPath(cls.INIFile);
                    alfser = new MibelixSerializer(cls.INIFile, Mibelix.Banco.Serialize.eSerializeModus.file);

                    WriteProgress(Environment.NewLine + "Daten des Benutzers '" + cls.Benutzer + "'", true, true);

                    // Verzeichnis für Benutzerdaten
                    sDirBanking = sBackupDir + cls.Benutzer.Replace(" ", "~").Replace(":", "_") + "\\";
                    System.IO.Directory.CreateDirectory(sDirBanking);

                    // Optionspfad
                    sOptionPath = sDirBanking + "Option\\";
                    if (!System.IO.Directory.Exists(sOptionPath)) System.IO.Directory.CreateDirectory(sOptionPath);
                    if (File.Exists(cls.INIFile))
                    {
                        File.Copy(cls.INIFile, sOptionPath + Path.GetFileName(cls.INIFile), true);
                        WriteProgress(" - Die Optionendatei " + cls.INIFile, true, true);
                    }
                    else WriteLog("Die Datei >" + cls.INIFile + "< existiert nicht");

                    // Remembers whether any MT940 file was copied, so a folder holding only .sta
                    // files is still recorded in AuszugPathInfo.
                    bool bMT940Found = false;


                    // Pdf-Verzeichnis kopieren
                    sPdfPath = Global.GetFullPath(alfser.CurUser.Option.Setting.PdfPath);
                    if (!string.IsNullOrEmpty(sPdfPath))
                    {
                        // zuerst MT-940
                        sPath = sDirBanking + "Auszug\\";
                        if (!Directory.Exists(sPath)) Directory.CreateDirectory(sPath);
                        // mAnz is reset before each counted copy because CopyDirectoryFiles
                        // returns the running total; 4 .sta files followed by 6 .pdf files then
                        // report 4 and 6 instead of 4 and 10.
                        mAnz = 0;
                        iCopyAnz = CopyDirectoryFiles(sPdfPath, sPath, "*.sta");
                        WriteProgress(" - " + iCopyAnz.ToString() + " Kontoauszüge von '" + sPdfPath + "' im MT940 Format", true, true);

                        bMT940Found = iCopyAnz > 0;

                        // danach dann PDF
                        mAnz = 0;
                        iCopyAnz = CopyDirectoryFiles(sPdfPath, sPath, "*.pdf");

                        WriteProgress(" - " + iCopyAnz.ToString() + " Kontoauszüge von '" + sPdfPath + "' im PDF Format", true, true);

                        if (bMT940Found || iCopyAnz > 0)
                        {
                            Global.AuszugPathInfo = Global.AuszugPathInfo + sPdfPath + "\r\n";
                        }
                    }
                    else
                    {
                        sPath = sDirBanking + "Auszug\\";
                        WriteLog(DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss: ") + "Kein Auszugpfad gefunden");
                    }

                    cls.Path = Global.GetFullPath(cls.Path);
                    // Only files whose extension contains ".alfdb10" or ".alfsql10" are opened to
                    // find further statement folders; other formats still have their database file
                    // copied in the database step.
                    if ((Path.GetExtension(cls.Path).IndexOf(".alfdb10") < 0) && (Path.GetExtension(cls.Path).IndexOf(".alfsql10") < 0))
                        WriteProgress("Datenbank nicht im MIBELIX-BanCo 10 Format", true, true);
                    else
                    {
                        // The currently open database is closed, with bOpenDB marking that it was
                        // open, because Global.Db is reused for the user's database here.
                        if (Global.Db != null)
                        {
                            Global.Db.Close();
                            Global.bOpenDB = true;
                        }

                        if (File.Exists(cls.Path))
                        {
                            // Datenbank öffnen und Auszugverzeichnis holen
                            Global.Db = clsSecure.OpenConnection(cls.Path);
                            // After AuszugRootLesen, Global.AuszugRootPath is read as the
                            // statement folder stored in this user's database.
                            Global.AuszugRootLesen();
                            // A statement folder stored in the database that differs from the
                            // options' PdfPath is copied as well. bMT940Found is reset and set
                            // again from the MT940 copy count, so MT940 or PDF files decide
                            // whether the path is recorded.
                            if (Global.AuszugRootPath != sPdfPath)
                            {
                                bMT940Found = false;
                                mAnz = 0;

                                iCopyAnz = CopyDirectoryFiles(Global.AuszugRootPath, sPath, "*.sta");
                                bMT940Found = iCopyAnz > 0;
                                WriteProgress(" - " + iCopyAnz.ToString() + " weitere Kontoauszüge im MT940 Format", true, true);

                                mAnz = 0;
                                iCopyAnz = CopyDirectoryFiles(Global.AuszugRootPath, sPath, "*.pdf");
                                WriteProgress(" - " + iCopyAnz.ToString() + " weitere Kontoauszüge im PDF Format", true, true);

                                if (bMT940Found || iCopyAnz > 0)
                                {
                                    Global.AuszugPathInfo = Global.AuszugPathInfo + Global.AuszugRootPath + "\r\n";
                                }

                            }
                            // CopyAuszugFromDB adds statement folders referenced by rows of the
                            // Auszüge table; the database is closed and Global.Db cleared before
                            // the file copy below.
                            iCopyAnz = CopyAuszugFromDB(sPdfPath, sPath);
                            Global.Db.Close(); Global.Db = null;
                            WriteProgress(" - " + iCopyAnz.ToString() + " weitere Kontoauszüge", true, true);
                        }
                        else
                            WriteProgress(" - Kontoauszüge kopieren: " + cls.Path + " konnte nicht gefunden werden!", true, true);
                    }

                    try
                    {
                        // AuszugPaths.txt lists each source folder that contributed statement
                        // files, one per line, and is written only when at least one folder did.
                        if (!string.IsNullOrEmpty(Global.AuszugPathInfo))
                        {
                            sPath = sDirBanking + "Auszug\\";
                            if (!Directory.Exists(sPath)) Directory.CreateDirectory(sPath);
                            WriteProgress(" - Kontoauszüge kopieren: Schreibe AuszugPaths.txt", true, true);
                            swAuszug = new System.IO.StreamWriter(sDirBanking + "Auszug\\AuszugPaths.txt");
                            swAuszug.WriteLine(Global.AuszugPathInfo);
                            swAuszug.Close();
                        }
                    }
                    catch
                    {
                        WriteProgress(" - Catch: Kontoauszüge kopieren: Catch : Schreibe AuszugPaths.txt", true, true);
                    }

                    // Datenbank
                    sPath = sDirBanking + "DB\\";
                    if (!Directory.Exists(sPath)) Directory.CreateDirectory(sPath);
                    
                    if (File.Exists(cls.Path))
                    {
                        File.Copy(cls.Path, sPath + Path.GetFileName(cls.Path), true);
                        WriteProgress(" - Datenbank: " + sPath + Path.GetFileName(cls.Path), true, true);
                        sPath = sDirBanking + "Keys\\";
                        CheckKeyFiles(cls.Path, sPath);
                    }
                    else
                    {
                        WriteProgress(" - ACHTUNG: Die Datenbank " + cls.Path + " kann nicht gefunden werden!", true, true);
                    }

                    // Datensicherung
                    if (Global.gOption1)
                    {
                        // Automatic backups are found by the database file name: bank.alfdb10
                        // gives the pattern *bank.alfdb10.bk* in the PathBackup folder.
                        string sSearch = "*" + Path.GetFileName(cls.Path) + ".bk*";
                        sOptionPath = Global.GetFullPath(alfser.CurUser.Option.Setting.PathBackup);

                        WriteLog(DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss: ") + "Datensicherung sichern: " + sSearch + ", Backuppfad: " + sOptionPath);
                        if (!string.IsNullOrEmpty(sOptionPath))
                        {
                            sPath = sDirBanking + "DatenSich\\";
                            WriteLog(DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss: ") + "Datensicherung sichern: Create Directory" + sPath);
                            if (!Directory.Exists(sPath)) Directory.CreateDirectory(sPath);
                            mAnz = 0;
                            WriteLog(DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss: ") + "Datensicherung sichern: CopyDirectoryFiles");
                            iCopyAnz = CopyDirectoryFiles(sOptionPath, sPath, sSearch);
                            WriteProgress(" - " + iCopyAnz.ToString() + " automatische Datensicherung(en)", true, true);
                        }
                        else
                        {
                            WriteLog(DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss: ") + "Kein Datensicherungspfad gefunden");
                        }

                        // Manuelle Sicherung
                        sOptionPath = Global.GetFullPath(alfser.CurUser.Option.Setting.PathBackupMan);
                        WriteLog(DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss: ") + "Datensicherung sichern: Manuel " + sOptionPath);
                        if (!string.IsNullOrEmpty(sOptionPath))
                        {
                            sPath = sDirBanking + "DatenSich\\";
                            mAnz = 0;
                            WriteLog(DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss: ") + "Datensicherung sichern: Manuell " + sPath);
                            iCopyAnz = CopyDirectoryFiles(sOptionPath, sPath, "*.ab10");
                            WriteProgress(" - " + iCopyAnz.ToString() + " manuelle Datensicherung(en)", true, true);

                            // jetzt noch die zip dateien
                            sPath = sDirBanking + "DatenSich\\";
                            mAnz = 0;
                            WriteLog(DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss: ") + "Datensicherung sichern: Manuell 2 " + sPath);
                            iCopyAnz = CopyDirectoryFiles(sOptionPath, sPath, "**.ab10.zip");
                            WriteProgress(" - " + iCopyAnz.ToString() + " komprimierte manuelle Datensicherung(en)", true, true);
                        }
                        else
                        {
                            WriteLog(DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss: ") + "Kein manuelle Datensicherungspfad gefunden");
                        }
                    }
                    else mAKt += 3;

                    // Archiv
                    if (Global.gOption2)
                    {
                        // Archives are taken from the top folder only; the flag stays set for the
                        // rest of this user and is cleared at the start of the next one.
                        bIgnoreSubDirs = true;
                        sOptionPath = Global.GetFullPath(alfser.CurUser.Option.Setting.ExPathArchiv);
                        WriteLog(DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss: ") + "Archiv sichern: " + sOptionPath);
                        if (!string.IsNullOrEmpty(sOptionPath))
                        {
                            sPath = sDirBanking + "Archiv\\";
                            WriteLog(DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss: ") + "Archiv sichern: Create Directory" + sPath);
                            if (!Directory.Exists(sPath)) Directory.CreateDirectory(sPath);
                            mAnz = 0;
                            WriteLog(DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss: ") + "Archiv sichern: CopyDirectoryFiles");
                            // mAnz is not reset between the four archive patterns, so iCopyAnz
                            // after the last call is the total over all four.
                            iCopyAnz = CopyDirectoryFiles(sOptionPath, sPath, "*.aba");
                            iCopyAnz = CopyDirectoryFiles(sOptionPath, sPath, "*.aba7");
                            iCopyAnz = CopyDirectoryFiles(sOptionPath, sPath, "*.aba8");
                            iCopyAnz = CopyDirectoryFiles(sOptionPath, sPath, "*.aba9");
                            WriteProgress(" - " + iCopyAnz.ToString() + " Archiv(e)", true, true);
                        }
                        else
                        {
                            WriteLog(DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss: ") + "Keine Archivpfad gefunden");
                        }
                    }
                    else mAKt++;

                    // Each processed user's option file records today's date as its last manual
                    // backup.
                    alfser.CurUser.Option.Setting.BackupManLast = MibelixProcs.TodayHbci();
                    alfser.Write();
                }

                BralaLia.Setting.BackupManLast = MibelixProcs.TodayHbci();

                #region Prozedur beenden
                // Datenbank schliessen
                try
                {
                    // The backup's user database is closed so its file is no longer held open when
                    // the folder is zipped.
                    if (Global.gUserDB != null) Global.gUserDB.Close();
                    Global.gUserDB = null;
                    WriteLog(DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss: ") + "UserDB Closed");

                }
                catch
                {
                    WriteLog(DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss: ") + "Fehler beim Close UserDB");
                }

                WriteProgress(Environment.NewLine + "Datensicherung wird komprimiert.", false, false);
                Global.gProgress.Close();
                Global.gProgress = null;

                // Closing the log writer completes Sich_Info.txt before it is added to the zip; sw
                // is left null even if closing throws.
                try
                {
                    sw.Close();
                    sw = null;
                }
                catch { sw = null; }

                bool b = false;
                try
                {
                    // Jetzt zippen
                    b = Zippen.Zip(sFilename, sBackupDir, true);
                    if (b)
                    {
                        // Jetzt Backup Ordner löschen
                        Directory.Delete(sBackupDir, true);


                        WriteProgress(Environment.NewLine + "Datensicherung komprimiert.", false, true);
                        WriteProgress(Environment.NewLine + "Datensicherung fertig.", false, true);
                    }
                    else
                    {
                        b = Zippen.CompressDirectory(sFilename, sBackupDir);
                        if (b)
                        {
                            // Jetzt Backup Ordner löschen
                            Directory.Delete(sBackupDir, true);

                            WriteProgress(Environment.NewLine + "Datensicherung komprimiert.", false, true);
                            WriteProgress(Environment.NewLine + "Datensicherung fertig.", false, true);
                        }

                    }

                }
                catch (Exception e)
                {
                    if (b == false)
                    {
                        if (Zippen.CompressDirectory(sFilename, sBackupDir) == false)
                        {
                            MessageBox.Show("Ein Fehler ist aufgetreten (Zippen):" + Environment.NewLine + e.ToString(), "BackupAllUsers", MessageBoxButton.OK, MessageBoxImage.Stop);
                            return false;
                        }
                    }
                }

                #endregion

                // The parent directory, not the folder or zip name, is stored as the backup path
                // setting.
                BralaLia.SetSetting(BralaLia.mibelixSettings.optBackupSicherungsPfad, sDirNow);

                Global.gResult = 1;
            }
            catch (Exception e)
            {
                // Any other exception is shown in a message box and the progress window and user
                // database are closed; the method still returns true.
                MessageBox.Show("Ein Fehler ist aufgetreten:" + Environment.NewLine + e.ToString(), "BackupAllUsers", MessageBoxButton.OK, MessageBoxImage.Stop);
                if (Global.gProgress != null)
                {
                    Global.gProgress.Close();
                    Global.gProgress = null;
                }
                if (Global.gUserDB != null) Global.gUserDB.Close();
            }

            return true;
        }

        /// <summary>
        /// Deletes older SQL Server backups reported by clsSQLServer.GetSQLServerBackups for
        /// gDateiname, keeping the first iAnz entries of that list. iAnz is the optBackupAuto
        /// setting minus one: "5" gives 4, so with 7 backups the entries at positions 4, 5 and 6
        /// are deleted. A setting that fails to convert, such as an empty string, gives 9, and a
        /// null or "0" gives -1, which is replaced by 9. Errors are shown in the progress list, or
        /// in a message box in Backup_Auto mode, and the method always returns true.
        /// </summary>
        public static bool DeleteOldSQLServerAutoBackups(string sDBName)
        {
            try
            {
                Global.gDBSQLServer = new Connection();
                Global.gDBSQLServer = new Connection(sDBName);
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

                List<string> l = clsSQLServer.GetSQLServerBackups(Global.gDateiname);

                string sAnz = BralaLia.GetSetting(BralaLia.mibelixSettings.optBackupAuto);
                int iAnz = 9;
                try
                {
                    iAnz = Convert.ToInt16(sAnz) - 1;
                }
                catch { iAnz = 9; }
                if (iAnz < 0) iAnz = 9;

                if (l.Count > iAnz)
                {
                    for (int i = iAnz; i < l.Count; i++ )
                    {
                        // Datensicherung löschen
                        clsSQLServer.DeleteSQLServerBackup(l[i]);
                    }
                }

                Global.gDBSQLServer.Close();
                Mouse.OverrideCursor = null;
            }
            catch (Exception e)
            {
                Global.gDBSQLServer.Close();
                Mouse.OverrideCursor = null;

                if (Global.gModus != eModus.Backup_Auto)
                {
                    Backup.WriteProgress("Ein Fehler ist aufgetreten", false);
                    Backup.WriteProgress(e.ToString(), false);
                }
                else
                {
                    MessageBox.Show("Ein Fehler ist aufgetreten:\n" + e.ToString(), "SQLServer Datenbank sichern", MessageBoxButton.OK, MessageBoxImage.Stop);
                }
            }
            return true;
        }

        #region private method

        /// <summary>
        /// Makes sure sBackupDir exists and is fresh. A missing folder is created. For an existing
        /// one the user chooses: Yes deletes and recreates it, No keeps it and switches to a new
        /// name with a timestamp, Cancel returns false. For No, D:\Sich\BanCoSicherung\ loses its
        /// trailing backslash and becomes D:\Sich\BanCoSicherung followed by yyyyMMdd_hhmmss and a
        /// backslash; hh is the 12-hour clock. The caller sees the new name through the ref
        /// parameter. Any exception is reported both as progress text and in a message box and
        /// returns false.
        /// </summary>
        private static bool CheckBackupPath(ref string sBackupDir)
        {
            try
            {
                if (Directory.Exists(sBackupDir) == false) Directory.CreateDirectory(sBackupDir);
                else
                {
                    MessageBoxResult iResult = MessageBox.Show("Der Sicherungs-Pfad " + sBackupDir + " existiert bereits!" +
                                              System.Environment.NewLine +
                                              " Soll dieses Verzeichnis bereinigt werden?", "Daten sichern", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                    if (iResult == MessageBoxResult.Yes)
                    {
                        Directory.Delete(sBackupDir, true);
                        Directory.CreateDirectory(sBackupDir);
                    }
                    else if (iResult == MessageBoxResult.No)
                    {
                        sBackupDir = sBackupDir.Substring(0, sBackupDir.Length - 1);
                        sBackupDir = sBackupDir + string.Format("{0:yyyyMMdd_hhmmss}", System.DateTime.Now) + "\\";
                        Directory.CreateDirectory(sBackupDir);
                    }
                    else return false;
                }
            }
            catch (Exception e)
            {
                Backup.WriteProgress("CheckBackupPath: Ein Fehler ist aufgetreten:" + Environment.NewLine + e.ToString(), false);
                MessageBox.Show("Ein Fehler ist aufgetreten" + Environment.NewLine + e.ToString(), "CheckBackupPath", MessageBoxButton.OK, MessageBoxImage.Stop);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Copies files matching sPatten from sFrom to sTo and, unless bIgnoreSubDirs is set, does
        /// the same for each subfolder into a same-named subfolder of sTo. The target folder is
        /// created only once a matching file is found, so an empty source creates nothing, and a
        /// missing source returns 0. The return value is the shared mAnz, which includes files
        /// copied by the recursion and anything counted before the call; the recursive calls'
        /// results are discarded because mAnz already holds them.
        /// </summary>
        private static int CopyDirectoryFiles(string sFrom, string sTo, string sPatten = "*.*", string sPatternIgnore = "")
        {

            if (System.IO.Directory.Exists(sFrom) == false) return 0;
            string sFilename = "";
            List<string> lIgnore;
            // An empty sPatternIgnore yields an empty list, so no extension is skipped.
            if (sPatternIgnore == "") lIgnore = new List<string>();
            else lIgnore = sPatternIgnore.Split('|').ToList();

            // Alle gefundenen Dateien kopieren
            foreach (string sFile in Directory.GetFiles(sFrom, sPatten))
            {
                // Zielpfad erstellen
                try
                {
                    if (System.IO.Directory.Exists(sTo) == false) System.IO.Directory.CreateDirectory(sTo);
                }
                catch
                {
                    Backup.WriteProgress(" - CopyDirectoryFiles : Konnte Verzeichnis >" + sTo + "< nicht erstellen!", true, true);
                    // If the target folder cannot be created the method gives up on this folder
                    // and returns 0, not the running count.
                    return 0;
                }
                try
                {
                    // Files with "webview2" in their path after the first character are not
                    // copied.
                    if (sFile.IndexOf("webview2") > 0)
                    {
                        continue;
                    }

                    // The extension is compared without its dot: "Setup.exe" gives "exe", which is
                    // skipped when "exe" is in the ignore list.
                    sFilename = Path.GetExtension(sFile).Replace(".", "");
                    if (lIgnore.IndexOf(sFilename) > -1)
                    {
                        continue;
                    }

                    sFilename = System.IO.Path.GetFileName(sFile);
                    // The leading backslash joins the file name to both folder paths; it is
                    // trimmed again for the progress line. A file that fails to copy is reported
                    // and the loop continues with the next one.
                    sFilename = "\\" + sFilename;

                    System.IO.File.Copy(sFrom + sFilename, sTo + sFilename, true);

                    sFilename = sFilename.TrimStart('\\');
                    WriteProgress(" - " + sFilename, false, true);
                    mAnz += 1;
                }
                catch
                {
                    Backup.WriteProgress(" - Konnte >" + sFile + "< nicht sichern!", true, true);
                }
            }

            // jetzt das gleiche mit den Unterverzeichnissen machen
            if (!bIgnoreSubDirs)
            {
                foreach (string sDir in Directory.GetDirectories(sFrom))
                {
                    if (sDir.IndexOf("webview") > -1)
                    {
                        continue;
                    }

                    sFilename = sTo + System.IO.Path.GetFileName(sDir) + "\\";
                    // The Substring calls drop the trailing backslash, leaving "BanCoSicherung"
                    // and "BanCoUmzug", so backup folders created inside a source folder are never
                    // copied into the new backup.
                    if ((sDir.IndexOf(@"BanCoSicherung\".Substring(0, 14)) < 0) && (sDir.IndexOf(@"BanCoUmzug\".Substring(0, 10)) < 0)) CopyDirectoryFiles(sDir, sFilename, sPatten, sPatternIgnore);
                }
            }

            return mAnz;
        }

        /// <summary>
        /// Collects every subfolder below sFrom through GetSubDirs into a local list; the list is
        /// not returned.
        /// </summary>
        private static void GetAllDirs(string sFrom)
        {
            List<string> lDirs = new List<string>();
            GetSubDirs(sFrom, ref lDirs);
        }
        /// <summary>
        /// Depth-first walk: each folder is added before its own subfolders, so A with subfolders B
        /// (containing C) and D yields A\B, A\B\C, A\D when GetDirectories returns B before D.
        /// </summary>
        private static void GetSubDirs(string sFrom, ref List<string> lDirs)
        {
            // jetzt das gleiche mit den Unterverzeichnissen machen
           foreach (string sDir in Directory.GetDirectories(sFrom))
            {
                lDirs.Add(sDir);
                GetSubDirs(sDir, ref lDirs);
            }
        }

        /// <summary>
        /// Copies files matching sPatten from each folder in lDirs into the single folder sTo
        /// without keeping the folder structure, so a name found in two folders ends as the copy
        /// from the later one. sFrom is only checked for existence; its own files are scanned only
        /// when it appears in lDirs. Each file increments the shared mAnz, which is returned. A
        /// failing copy is not caught here and reaches the caller.
        /// </summary>
        private static int CopyDirectoryFilesFromDir(string sFrom, string sTo, List<string> lDirs, string sPatten = "*.*")
        {
            if (System.IO.Directory.Exists(sFrom) == false) return 0;

            // Zielpfad erstellen
            try
            {
                if (System.IO.Directory.Exists(sTo) == false) System.IO.Directory.CreateDirectory(sTo);
            }
            catch
            {
                Backup.WriteProgress(" - CopyDirectoryFilesFromDir : Konnte Verzeichnis >" + sTo + "< nicht erstellen!", true, true);
                return 0;
            }

            string sFilename = "";

            // Alle gefundenen Dateien kopieren
            foreach(string sDir in lDirs)
            {
                foreach (string sFile in Directory.GetFiles(sDir, sPatten))
                {
                    sFilename = sDir + "\\" + System.IO.Path.GetFileName(sFile);
                    System.IO.File.Copy(sFilename, sTo + System.IO.Path.GetFileName(sFile), true);
                    WriteProgress(" - " + sFilename, false, true);
                    mAnz += 1;
                }
            }

            return mAnz;

        }
        /// <summary>
        /// Adds a row to UserDaten in the current Global.gUserDB with the user's ID, name, database
        /// path and option file path. Nothing happens when gUserDB is null, and any error is only
        /// written to the log.
        /// </summary>
        private static void InsertUserToUserDB( string sBackupDir, clsBenutzer cls)
        {
            try
            {
                if (Global.gUserDB != null)
                {
                    Mibelix.Banco.Db.RecordSet rs = new Mibelix.Banco.Db.RecordSet("Select * from Userdaten", Global.gUserDB);
                    rs.AddNew();
                    rs.SetLong("UserID", cls.ID);
                    rs.SetValue("Name", cls.Benutzer);
                    rs.SetValue("Pfad", cls.Path);
                    rs.SetValue("INIDatei", cls.INIFile);
                    rs.Update();
                }
            }
            catch (Exception e)
            {
                if (sw != null) WriteLog("InsertUserToUserDB: " + e.ToString());
            }

        }

        /// <summary>
        /// Reads all rows of the Auszüge table in the open Global.Db, ordered by the Auszug column.
        /// For rows with a file name whose InDb is not 1, it resolves the folder of the Auszug path
        /// against AuszugRootPath and copies that folder's .sta and .pdf files into sTo. A folder
        /// equal to sPath, which the caller has already copied, is skipped, and a folder equal to
        /// the previous row's is not copied again. Folders that yield files are appended to
        /// AuszugPathInfo.
        /// </summary>
        private static int CopyAuszugFromDB(string sPath, string sTo)
        {
            try
            {
                int anzSum = 0;
                int anz = 0;
                string sDir = ""; string sDirOld="";
                string sFilename = "";
                Mibelix.Banco.Db.RecordSet rs = new Mibelix.Banco.Db.RecordSet("select * from Auszüge order by Auszug", Global.Db);
                rs.MoveFirst();
                mAnz = 0;
                while (!rs.EOF)
                {
                    sFilename = Path.GetFileName(rs.GetValue("Auszugname"));
                    if (!string.IsNullOrEmpty(sFilename))
                    {
                        if (rs.GetLong("InDb") != 1)
                        {
                            sDir = Path.GetDirectoryName(BralaLia.GetFullPath(Global.AuszugRootPath, rs.GetValue("Auszug")));
                            // sPath is the option PdfPath already copied by BackupAllUsers; the
                            // comparison is plain string equality.
                            if (sDir != sPath)
                            {
                                if (sDir != sDirOld)
                                {
                                    anz = 0;
                                    anz = CopyDirectoryFiles(sDir, sTo, "*.sta");
                                    anz += CopyDirectoryFiles(sDir, sTo, "*.pdf");
                                    anzSum += anz;
                                    sDirOld = sDir;

                                    if (anz > 0)
                                    {
                                        Global.AuszugPathInfo = Global.AuszugPathInfo + sDir + "\r\n";
                                    }
                                }
                            }
                        }
                    }
                    rs.MoveNext();
                }

                return anzSum;
            }
            catch (Exception e)
            {
                // On any error the log gets the exception and 0 is returned, even if some folders
                // were already copied.
                if (sw != null) WriteLog("CopyAuszugFromDB: " + e.ToString());
                return 0;
            }

        }

        /// <summary>
        /// Prüft, ob in der Datenbank ein Pfad für Sicherheitsverfahren hinterlegt ist.
        /// Falls vorhanden werden diese Pfade mit kopiert
        /// </summary>
        private static bool CheckKeyFiles(string DBPath, string sTo)
        {
            Backup.WriteProgress(" - CheckKeyFiles: " + DBPath, true);

            try
            {
                if (Global.Db != null) Global.Db.Close();
            }
            catch
            {
                WriteProgress(" - CheckKeyFiles: DB.Close" , true, true);
            }
            Global.Db = clsSecure.OpenConnection(DBPath);
            if (Global.Db == null)
            {
                WriteProgress(" - CheckKeyFiles: DB = NULL", true, true);
                return false;
            }

            bool rc = false;

            using (Mibelix.Banco.Db.RecordSet rs = new Mibelix.Banco.Db.RecordSet("Select * from BankDaten", Global.Db))
            {
                string s = "";
                rs.MoveFirst();
                while (!rs.EOF)
                {
                    HbSecModus iSecMod = (HbSecModus)rs.GetLong("SicherheitsModus");
                    HbMedium iSecMedium = (HbMedium)rs.GetLong("Sicherheitsmedium");

                    if ( iSecMod != HbSecModus.HbSecModusSoft)
                    {

                    if ((iSecMedium == HbMedium.Datei) || (iSecMod == HbSecModus.HBCI4Java))
                    {
                        if (!System.IO.Directory.Exists(sTo))
                        {
                        WriteProgress(" - CheckKeyFiles: CreateDirectory >" + sTo + "<", true, true);
                        Directory.CreateDirectory(sTo);
                    }
                    s = rs.GetValue("SicherheitsDatei");

                    s = BralaLia.GetFullPath(s);
                    WriteProgress(" - CheckKeyFiles: Sicherheitsdatei >" + s + "<", true, true);

                    if (File.Exists(s))
                    {
                        // bei einer Einzelsicherung den Key nur einmal sichern
                        if (!File.Exists(sTo + System.IO.Path.GetFileName(s)))
                        {
                            Backup.WriteProgress(" - Die Sicherheitsdatei " + s, true);
                            File.Copy(s, sTo + System.IO.Path.GetFileName(s), true);
                            rc = true;
                        }
                        else WriteLog("Die Sicherheitsdatei >" + s + "< wurde bereits gesichert");
                    }
                    else WriteLog("Die Sicherheitsdatei >" + s + "< existiert nicht");
                    }
                    }
                    rs.MoveNext();
                }
            }
            // Global.Db is left closed and null, so later code that needs a database has to open
            // one again.
            Global.Db.Close(); Global.Db = null;

            return rc;
        }

        /// <summary>
        /// Logs stext with a timestamp when bStream is true and sw is open, shows it through
        /// ShowProgress, and when a progress window exists updates the bar. With bPrg true the bar
        /// gets mAKt * 100 / mGanz and mAKt then advances, so mAKt 3 of 12 shows 25 and leaves mAKt
        /// at 4; with bPrg false the same percentage is shown without advancing. Any exception,
        /// such as a division by zero while mGanz is still 0, is swallowed.
        /// </summary>
        public static void WriteProgress(string stext, bool bPrg, bool bStream = true)
        {
            try
            {
                if (bStream == true)
                {
                    if (sw != null) Backup.WriteLog(DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss: ") + stext);
                }
                // Text in Dialog schreiben
                Global.gfrmBackup.f.ShowProgress(stext);

                if ((bPrg == true) && (Global.gProgress != null)) Global.SetProgress(mAKt++ * 100 / mGanz, stext);
                else if ((bPrg == false) && (Global.gProgress != null)) Global.SetProgress(mAKt * 100 / mGanz, stext);
            }
            catch {}

        }

        /// <summary>
        /// Writes one line to the log when sw is open; write errors are ignored, so logging never
        /// stops a backup.
        /// </summary>
        private static void WriteLog(string Text)
        {
            try
            {
                if (sw != null) sw.WriteLine(Text);
            }
            catch
            {

            }
        }

        #endregion

    }
}
