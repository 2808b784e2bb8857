/*
 * Restores backup data in one of three ways. A single SQLite database is restored by copying the
 * backup file over the live file. A SQL Server database is restored by running a RESTORE statement
 * from tempdb. A full multi-user backup folder is restored by copying the general, current-user
 * and per-user folders into the restore targets, registering each user in the user database and
 * then deleting the backup folder. RestoreAllUsers opens the log writer sw, which WriteProgress
 * and both copy helpers share. GetAllUsers fills listBen before the per-user loop, and mAKt/mGanz
 * drive the progress bar. clsSQLServer chooses its SQL text by the major-version prefix of the
 * open SQL Server connection and supplies the backup path, backup command, device list and
 * open-connection check.
 */
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Secure;
using Mibelix.Banco.Serialize;
using System;
using System.IO;
using System.Windows;
using System.Collections.Generic;

namespace Mibelix.Banco.Backup
{
    /// <summary>
    /// Restoring Data 
    /// </summary>
    public static class Restore
    {
        /// <summary>
        /// Log writer for restore_info.txt, opened only by RestoreAllUsers; WriteProgress and the
        /// copy helpers write to it only while it is not null.
        /// </summary>
        private static StreamWriter sw;
        /// <summary>
        /// Reader for a user's AuszugPaths.txt, opened and closed inside the per-user loop.
        /// </summary>
        private static StreamReader srAuszug;

        /// <summary>
        /// Current progress step; WriteProgress uses it and then increments it each time it is
        /// called with bPrg true.
        /// </summary>
        private static int mAKt = 0;
        /// <summary>
        /// Total progress steps, used as the divisor in WriteProgress; RestoreAllUsers sets it
        /// before the first counted step.
        /// </summary>
        private static int mGanz = 0;

        /// <summary>
        /// User list read by GetAllUsers from the backup's user database; if no user database file
        /// is found, GetAllUsers returns without touching it, so the list keeps its earlier
        /// contents.
        /// </summary>
        public static List<clsBenutzer> listBen = new List<clsBenutzer>();

        /// <summary>
        /// Ein Datenbank wiederherstellen
        /// </summary>
        public static bool RestoreSingleDB()
        {
            // SQL Server installations take the RESTORE DATABASE path; the file-copy path below is
            // for SQLite.
            if (Global.gbIsSQLite == false)
                return RestoreSingleSQLServer();

            try
            {
                // Stops before any file is touched if the running banking application cannot be
                // closed.
                if (Global.CloseHomebanking() == false) return false;
                // After a successful RestoreAllUsers the writer is closed but still referenced, so
                // clearing it keeps WriteProgress from writing to a closed stream.
                sw = null;
                //wenn Option gesetzt, alte DB sichern
                if (Global.gOption1)
                {
                    WriteProgress("Sicherungskopie " + Path.GetFileName(Global.gDBName) + ".bak' erstellen", false);
                    // The backup name is the full database name plus ".bak", e.g. C:\Data\banco.db
                    // becomes C:\Data\banco.db.bak, overwriting an older copy.
                    File.Copy(Global.gDBName, Global.gDBName + ".bak", true);
                }
                //Sicherung wiederherstellen

                WriteProgress("Sicherungskopie " + Global.gDateiname + " wiederherstellen", false);
                if (Global.gbIsSQLite)
                {
                    // Overwrites the live database file with the chosen backup file.
                    File.Copy(Global.gDateiname, Global.gDBName, true);
                    // The password change acts on the file just copied, so it must follow the
                    // copy.
                    if (Global.gOldPassword) Global.ChangeDBPassword(Global.gDBName);
                }
                else
                {
                    WriteProgress("Sicherungskopie ADO " + Global.gDBName, false);
                    // Builds a .dat name in the same folder, e.g. C:\Data\banco.db gives
                    // C:\Data\banco.dat.
                    string sPathDB = Path.GetDirectoryName(Global.gDBName) + "\\" + Path.GetFileNameWithoutExtension(Global.gDBName) + ".dat";
                    WriteProgress("Datenbankname " + sPathDB, false);
                    //mibelix10025: change SQLite DB to ADO
                    //use the .dat filename for saving paths and connectionstring
                    File.Copy(Global.gDateiname, sPathDB, true);
                    // Later steps and the backup form work with the .dat path from here on.
                    Global.gDBName = sPathDB;
                    Global.gfrmBackup.ChangePath(sPathDB);
                }

                WriteProgress("Die Daten wurden erfolgreich wiederhergestellt.", false);
                WriteProgress("Fertig", false);
                // Result code 1 marks a successful single-database restore; RestoreAllUsers sets 2
                // instead.
                Global.gResult = 1;
				//mibelix11929: save name of the backupfile
                BralaLia.SetSetting(BralaLia.mibelixSettings.PathSicherungRes, Global.gDateiname);
                return true;
            }
            catch (Exception ex)
            {
                // Any failure is reported through the progress display, and gResult keeps its
                // previous value.
                WriteProgress(ex.ToString(), false);
                return false;
            }
        }

        /// <summary>
        /// Einen SQLServer wiederherstellen, löst alle Verbindungen zu der Datenbank
        /// </summary>
        public static bool RestoreSingleSQLServer()
        {
            try
            {
                // Aborts if the banking application cannot be closed, before the server connection
                // is touched.
                if (Global.CloseHomebanking() == false) return false;

                // The old connection is closed so that it no longer holds the database while the
                // new one is built.
                if (Global.gDBSQLServer != null)
                    Global.gDBSQLServer.Close();

                //SQLServer schließen und neu verbinden
                Global.gDBSQLServer = new Connection();

                // With FireInfoMessageEventOnUserErrors set, SqlClient raises user-level server
                // errors as InfoMessage events instead of exceptions on this connection.
                Global.gDBSQLServer = new Connection(Global.gDBName, "");
                Global.gDBSQLServer.conserver.FireInfoMessageEventOnUserErrors = true;

                //Achtung!!: Systemsprache muss auf Englisch sein, sonst Fehlercode!
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

                //prüfen, ob noch offene Verbindungen zu der Datenbank bestehen
                if (Global.gModus != eModus.Backup_Auto && Global.gModus != eModus.Restore_Decrypt) 
                    WriteProgress("Prüfe offene Verbindungen zu Datenbank", false);
                // If other sessions still use the database, the restore is refused: the cursor is
                // reset, the connection closed and the user told to close other instances.
                if (clsSQLServer.CheckOpenConnections() == true)
                {
                    System.Windows.Input.Mouse.OverrideCursor = null;
                    Global.gDBSQLServer.Close();
                    WriteProgress("Die Datenwiederherstellung kann nicht durgeführt werden, da anderer offene Verbindungen zu der Datenbank bestehen.", false);
                    System.Windows.MessageBox.Show("Die Datenwiederherstellung kann nicht durgeführt werden, da anderer offene Verbindungen zu der Datenbank bestehen.\r\n\r\n" +
                        "Bitte Schließen Sie alle MIBELIX-BanCo Instanten und versuchen Sie die Datenwiederherstellung erneut.",
                        "Daten wiederherstellen", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                    return false;

                }

                // Returns the server's backup folder with a trailing backslash, or empty when none
                // could be found.
                string sPath = clsSQLServer.GetBackupPath();
                // Inside a bracketed name a ']' is escaped as ']]', e.g. a file a]b becomes
                // [a]]b]; WITH REPLACE lets the restore overwrite the existing database.
                string sSql = "RESTORE DATABASE [" + Global.gDBSQLServer.SQLDBName() +
                "] FROM [" + Global.gDateiname.Replace("]", "]]") + "] WITH REPLACE";

                // When no backup folder is known, the statement is rebuilt in the FROM DISK form
                // from the backup file name.
                if (string.IsNullOrEmpty(sPath))
                {
                    string sPathSave = Global.gDateiname.Replace(":\\", "'") ;
                    sSql = "RESTORE DATABASE [" + Global.gDBSQLServer.SQLDBName() +
                    "] FROM DISK " + sPathSave + "' WITH REPLACE";
                }

                //MIBELIX-BanCo DB schließen, da sonst die DB nicht ersetzt werden kann
                //temporäre Datenbank aktivieren

                //mibelix10939: Achtung !!! 
                //  DB umschalten und dann Restore erstellen schlägt fehl
                //  am besten den String für SQL erstellen, dann                 
                //  DB Umschalten und dann den SQL-String ausführen
                WriteProgress("Wiederherstellen SQL-Server: " + sSql, false);
                if (Global.gModus != eModus.Backup_Auto && Global.gModus != eModus.Restore_Decrypt) 
                    WriteProgress("Datenbank wechseln", false);
                // RESTORE needs exclusive access to the target database, so this session moves to
                // tempdb before the statement runs.
                Global.gDBSQLServer.ChangeDatabase("tempdb");

                //Datensicherung wiederherstellen
                if (Global.gModus != eModus.Backup_Auto && Global.gModus != eModus.Restore_Decrypt) 
                    WriteProgress("Datensicherung " + Global.gDateiname + " wiederherstellen", false);
                // Runs the restore; an exception here is caught below, which resets the cursor and
                // closes the connection.
                Global.gDBSQLServer.Execute(sSql);


                //MIBELIX-BanCo DB aktivieren
                if (Global.gModus != eModus.Backup_Auto && Global.gModus != eModus.Restore_Decrypt) 
                    WriteProgress("Zu MIBELIX-BanCo Datenbank zurückwechseln", false);
                // Reconnects the session to the restored database, reading its name again from the
                // connection.
                Global.gDBSQLServer.ChangeDatabase(Global.gDBSQLServer.SQLDBName());

                if (Global.gModus != eModus.Backup_Auto && Global.gModus != eModus.Restore_Decrypt) 
                    WriteProgress("Wiederherstellung erfolgreich", false);

                // Success path: the wait cursor is cleared and the connection closed before
                // returning result 1.
                System.Windows.Input.Mouse.OverrideCursor = null;
                Global.gDBSQLServer.Close();
                Global.gResult = 1;
                return true;
            }
            catch (Exception ex)
            {
                // The catch mirrors the success cleanup so the cursor never stays on wait after a
                // failure.
                System.Windows.Input.Mouse.OverrideCursor = null;
                Global.gDBSQLServer.Close();
                WriteProgress(ex.ToString(), false);
                return false;
            }
        }

        /// <summary>
        /// Wiederherstellen aller Benutzer
        /// </summary>
        public static bool RestoreAllUsers()
        {
            // Breadcrumb of the last completed stage; the catch writes it to the log and the
            // progress display.
            string errptint = "Start";
            try
            {
                //mibelix10939: Allgemeine Pfade sind in der Paths.ini
                        //Sicherung des Benutzers befindet sich in: Pfad Sicherung\Datum\AllgemeinPfad\AllgemeinPfad\Benutzernname --> Ende Benutzerpfad nach der letzen Verzeichnisebene
                string sBackupSearchPath = "", sBackupSearchFile = "";
                // Counts users whose loop pass finished.
                int NoOfUsers = 0;

                List<string> listPath= new List<string>();
                List<string> listErrors = new List<string >();

                //aus der Benutzerdatenbank alle Benutzer lesen
                GetAllUsers();
                // From here on, listBen holds the users from the backup's user database.
                errptint = "Got Users";
                //die Daten sind bereits im richtigen Verzeichnis
                //Ausnahme: Wechsel zwischen Windows- und Netware-Systemen!
                if (Global.gsPathAppData_Restore == "") Global.gsPathAppData_Restore = Global.gsPathAppData;
                if (Global.gsPathCommonData_Restore == "") Global.gsPathCommonData_Restore = Global.gsPathCommonData;
                // The database target is the folder of gDBName with a trailing backslash, e.g.
                // C:\Data\banco.db gives C:\Data\, because file names are appended directly.
                if (Global.gsPathDB_Restore == "" && Global.gDBName != "") Global.gsPathDB_Restore = Path.GetDirectoryName(Global.gDBName) + "\\";

                sw = null;
                // StreamWriter on a path overwrites any existing restore_info.txt; it is opened
                // before any copy so every later step can log.
                sw = new StreamWriter(Global.gsPathCommonData_Restore + "restore_info.txt");
                // Text gathered earlier in Global.RestoreInfo is written at the top of the log.
                if (!string.IsNullOrEmpty(Global.RestoreInfo))
                {
                    //write all info, not only gesperrt
                    sw.Write(Global.RestoreInfo);
                }
                errptint = "Restore Info: " + Global.gsPathCommonData_Restore + "restore_info.txt"; 

                //progress-bar
                Global.gProgress = new MibelixProgress("Datenwiederherstellung", "Fortschritt");
                Global.gProgress.MinWidth = Global.gfrmBackup.Width - 200;
                Global.gProgress.Show();

                // Steps start at 1, so the first counted call already shows a share above zero.
                mAKt = 1;
                // With n users there are 2 + 2n counted steps (general, current user, then user
                // and database per user); for 3 users mGanz is 8 and the bar shows 12, 25, 37 …
                // 100 percent. mGanz is never zero.
                if (Global.gSaveAllUsers == false && Global.gSaveAllData)
                    //no subdata and user, only general data restored --> 4 = general data + DB
                    mGanz = 4;
                else
                    //subdata and user restored --> all files are restored
                    mGanz = listBen.Count * 2 + 2;

                //--------mibelix10939-------
                //        Sicherung in folgender Hierarchie
                //Pfad Sicherung\Datum\AllgemeinPfad\AllgemeinPfad\Benutzernname --> Ende Benutzerpfad nach der letzen Verzeichnisebene
                //Kopiere allgemeine Einstellung und den letzen Pfad aus PathNameAllgemein (letzen Pfad inkl des '\')
                //        immer!!! alle Übernommen, Dateien und Verzeichnisse
                WriteProgress("Allgemeine Einstellungen wiederherstellen", true);
                //zuerst alle loggedín Einstellungen wiederherstellen, damit bei SaveBenutzerOption o9.dat nicht überschrieben wird
                sw.WriteLine("CopyDirectoryFiles: " + Global.gsBackupPfad + "Allgemein\\" + " to " + Global.gsPathCommonData_Restore);
                // Copies the general folder except Paths.ini and restore_info.txt, so the current
                // paths file and the new log are not overwritten.
                CopyDirectoryFilesAllUsers(Global.gsBackupPfad + "Allgemein\\", Global.gsPathCommonData_Restore);

                //mibelix12169 wegen Problemen mit Prüflisten wieder an Anfang, weil in SaveBenutzerOption o9.dat überschrieben wird
                WriteProgress("Einstellungen des aktuellen Windows Benutzers wiederherstellen", true);

                //mibelix11013 : Neue mibelix-banco10-user-Datenbank nicht verwenden, wenn schon mibelix-banco9-Varsionen vorhanden
                if (Global.gbNeueUserDatDB)
                {
                    // GetAllUsers has already read the users from this file; removing it from the
                    // backup keeps the copy below from replacing the existing user database.
                    // File.Delete does not fail if the file is missing.
                    sw.WriteLine("Delete File: " + Global.gsBackupPfad + "Aktuell\\Userdat10.udb");
                    System.IO.File.Delete(Global.gsBackupPfad + "Aktuell\\Userdat10.udb");
                }

                sw.WriteLine("CopyDirectoryFiles: " + Global.gsBackupPfad + "Aktuell\\" + " to " + Global.gsPathAppData_Restore);
                // Copies the current Windows user's files into the application-data restore path.
                CopyDirectoryFiles(Global.gsBackupPfad + "Aktuell\\", Global.gsPathAppData_Restore, "*.*");

                foreach (clsBenutzer Ben in listBen)
                {
                    // Counted step for the user; the database step below is the user's second.
                    WriteProgress("Daten der Benutzer " + Ben.Benutzer + " werden wiederhergestellt.", true);
                    // User folders in the backup use '~' for spaces, e.g. "Max Muster" is read
                    // from Max~Muster\; UpdateUserDB turns '~' back into spaces.
                    sBackupSearchPath = Global.gsBackupPfad + Ben.Benutzer.Replace(" ", "~") + "\\";
                    // Statement paths are collected fresh for each user.
                    listPath = new List<string>();
                    //mibelix11925:
                    sw.WriteLine("CopyDirectoryFiles (Optionendatei): " + sBackupSearchPath + "Option\\" + " to " + Global.gsPathCommonData_Restore);
                    // The option files must be in place before LoginUser reads the user's INI file
                    // below.
                    CopyDirectoryFiles(sBackupSearchPath + "Option\\", Global.gsPathCommonData_Restore);

                    string sINI = Path.GetDirectoryName(
                        Global.gsPathCommonData_Restore) + "\\" + Path.GetFileName(Ben.INIFile);
                    // Loads the restored user's options; CurUser is used below for the backup path
                    // and the PDF folder.
                    MibelixSerializer myserializer = new MibelixSerializer();
                        myserializer.LoginUser(sINI, "", "");

                    // Because gsPathsINI is cleared after saving, Paths.ini is written only once,
                    // during the first user's pass.
                    if (!string.IsNullOrEmpty(Global.gsPathsINI))
                    {
                        //zuerst nach Common, damit alte o8.ini nicht eingelesen wird
                        if (Global.gModus == eModus.Restore_Start || Global.gModus == eModus.Umzug_Restore)     //mibelix11928
                        {
                            //mibelix11363: allgemeine Variablen in Paths.ini schreiben                            
                            Global.SavePathsINI();
                            Global.gsPathsINI = "";
                        }
                    }
                 

                    //mibelix10025 Pfad zur Sicherung bei anderem User
                    myserializer.CurUser.Option.Setting.PathBackupMan = Global.gsPathCommonData_Restore;
                    // Both stored settings point to the common restore folder, matching the option
                    // value set just above.
                    BralaLia.SetSetting(BralaLia.mibelixSettings.PathBackupMan, Global.gsPathCommonData_Restore);
                    BralaLia.SetSetting(BralaLia.mibelixSettings.PathSicherungRes, Global.gsPathCommonData_Restore);

                    // Second counted step for this user.
                    WriteProgress(" - Die Datenbank nach " + Global.gsPathDB_Restore + " wiederherstellen", true); 
                    // Es muss getestet werden, ob die User-Datenbank noch die alten Pfade hat (aus dem anderen Betriebssystem

                    // - check, ob target path exists
                    if (Global.gsPathDB_Restore == "")
                    {
                        // Reached only when no database target is set yet: the user's stored
                        // database folder is used if it exists, otherwise the common folder; once
                        // set, the target applies to all later users.
                        if (Directory.Exists(Path.GetDirectoryName(Ben.Path)))
                            Global.gsPathDB_Restore = Path.GetDirectoryName(Ben.Path) + "\\";
                        else
                            Global.gsPathDB_Restore = Global.gsPathCommonData_Restore;
                    }

                    // Copies the user's database files before UpdateUserDB, which checks the
                    // copied file at its new path.
                    sw.WriteLine("CopyDirectoryFiles (DB) " + sBackupSearchPath + "DB\\" + " to " + Global.gsPathDB_Restore);
                    CopyDirectoryFiles(sBackupSearchPath + "DB\\", Global.gsPathDB_Restore, "*.*");

                    // Registers the user under the new paths in the restored user database.
                    UpdateUserDB(Ben);
                    // Statement (Auszug) data is restored only when the backup has that folder;
                    // otherwise the log notes its absence.
                    if (Directory.Exists(sBackupSearchPath + "Auszug\\"))
                    {
                        //Verzeichnis mit den Auszugsdaten herausfinden
                        string sPathPathFile = sBackupSearchPath + "Auszug\\AuszugPaths.txt";
                        if (File.Exists(sPathPathFile))
                        {
                            // Reads one directory per line and stops at the first empty line or at
                            // end of file.
                            srAuszug = new StreamReader(sPathPathFile);
                            string s = srAuszug.ReadLine();
                            while (!string.IsNullOrEmpty(s))
                            {
                                listPath.Add(s);
                                s = srAuszug.ReadLine();
                            }
                            srAuszug.Close();
                            foreach (string st in listPath)
                            {
                                try
                                {
                                    // Each listed statement directory is created if missing; a
                                    // failed creation is caught, so one bad path does not stop the
                                    // restore.
                                    if (!Directory.Exists(st))
                                        Directory.CreateDirectory(st);
                                    if (Directory.Exists(st))
                                        listErrors.Add(st);
                                    else
                                        listErrors.Add(Global.gsBackupPfad + "Aktuell\\");
                                }
                                catch
                                {
                                    listErrors.Add(Global.gsBackupPfad + "Aktuell\\");
                                }
                            }
                        }

                        //get AuszugRoot out of the User-DB
                        string sPath = Path.GetDirectoryName(Global.gsPathDB_Restore) + "\\" + Path.GetFileName(Ben.Path);
                        // Opens the user's restored database at the path UpdateUserDB wrote and
                        // reads the statement root from it.
                        if (System.IO.File.Exists(sPath))
                        {                            
                            Global.Db = clsSecure.OpenConnection(sPath);
                            Global.AuszugRootLesen();
                        }

                        // PDF target: the stored PdfPath if it exists, otherwise the common
                        // restore folder.
                        string sPathPDF;
                        //check, if PdfPath exists
                        sPathPDF = myserializer.CurUser.Option.Setting.PdfPath;
                        if (sPathPDF != "")
                        {
                            if (!Directory.Exists(sPathPDF))
                                sPathPDF = Global.gsPathCommonData_Restore;
                        }
                        else
                            sPathPDF = Global.gsPathCommonData_Restore;

                        sw.WriteLine("CopyDirectoryFiles (Auszüge): " + sBackupSearchPath + "Auszug\\" + " to " + sPathPDF);
                        // A separator is appended because CopyDirectoryFiles joins target and file
                        // name directly.
                        CopyDirectoryFiles(sBackupSearchPath + "Auszug\\", sPathPDF + "\\", "*.*");
                    }
                    else sw.WriteLine("Auszugsverzechnis existiert nicht: " + sBackupSearchPath + "Auszug\\");

                    // Archive files always go to the common restore folder when present.
                    if (Directory.Exists(sBackupSearchPath + "Archiv\\"))
                    {
                        //        immer zurückspielen 
                        sw.WriteLine("CopyDirectoryFiles (Archiv): " + sBackupSearchPath + "Archiv\\" + " to " + Global.gsPathCommonData_Restore);
                        CopyDirectoryFiles(sBackupSearchPath + "Archiv\\", Global.gsPathCommonData_Restore, "*.*");
                    } 
                    else sw.WriteLine("Archivverzechnis existiert nicht: " + sBackupSearchPath + "Archiv\\");

                    // Saved data backups also go to the common restore folder when present.
                    if (Directory.Exists(sBackupSearchPath + "DatenSich\\"))
                    {
                        //        immer zurückspielen           
                        sw.WriteLine("CopyDirectoryFiles (Datensicherungen): " + sBackupSearchPath + "DatenSich\\" + " to " + Global.gsPathCommonData_Restore);
                        CopyDirectoryFiles(sBackupSearchPath + "DatenSich\\", Global.gsPathCommonData_Restore, "*.*");
                   }
                    else sw.WriteLine("Datensicherungenverzechnis existiert nicht: " + sBackupSearchPath + "DatenSich\\");

                    // Counted only after all of the user's steps succeeded; any exception leaves
                    // the loop for the catch.
                    NoOfUsers++;
                }

                // The backup working folder is deleted recursively only after every copy
                // succeeded, since the copy helpers rethrow errors for existing sources.
                sw.WriteLine("Delete Verzeichnis: " + Global.gsBackupPfad);
                Directory.Delete(Global.gsBackupPfad, true);

                //save path MIBELIX-BanCo9
                if (!File.Exists(Global.gsPathAppData + "BanCo9.dat"))
                {
                    // An older BanCo8.dat is renamed to BanCo9.dat only when no BanCo9.dat exists
                    // yet.
                    if (File.Exists(Global.gsPathAppData + "BanCo8.dat"))
                    {
                        System.IO.File.Move(Global.gsPathAppData + "BanCo8.dat", Global.gsPathAppData + "BanCo9.dat");
                        System.IO.File.Delete(Global.gsPathAppData + "BanCo8.dat");
                    }
                }

                // The progress window is closed and released before the result message is shown.
                Global.gProgress.Close();
                Global.gProgress = null;

                // NoOfUsers equals the number of loop passes; with an empty user list the error
                // message is shown.
                if (NoOfUsers > 0)
                    System.Windows.MessageBox.Show("Die Daten für " + Convert.ToString(NoOfUsers) + " Benutzer wurden erfolgreich wiederhergestellt",
                    "Daten wiederherstellen", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                else if (NoOfUsers != listBen.Count)
                    System.Windows.MessageBox.Show("Es konnt nur die Daten für " + Convert.ToString(NoOfUsers) + " Benutzer erfolgreich wiederhergestellt werden",
                    "Daten wiederherstellen", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                else
                    System.Windows.MessageBox.Show("Die Benutzerdaten konnten nicht wiederhergestellt werden", "Daten wiederherstellen", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);

                // Result code 2 marks a multi-user restore.
                Global.gResult = 2;
                // The writer is closed but stays referenced; RestoreSingleDB clears it before use.
                sw.Close();
                return true;
            }
            catch (Exception e)
            {
                // The breadcrumb and exception go to the log before it is closed, showing the last
                // stage reached.
                if (sw != null) sw.WriteLine(errptint);
                if (sw != null) sw.WriteLine(e.ToString());
                // The progress window is closed on failure too, so it does not stay open.
                if (Global.gProgress != null) Global.gProgress.Close();
                Global.gProgress = null;
                WriteProgress(errptint + Environment.NewLine + e.ToString(), false);
                if (sw != null) sw.Close();
                // Clearing the writer stops later WriteProgress calls from using the closed
                // stream.
                sw = null;
                return false;

            }

        }

        /// <summary>
        /// alle Dateien von einem Verzeichnis in ein anderes kopieren, außer Paths.ini und restore_info.txt
        /// </summary>
        /// <param name="sFrom"></param>
        /// <param name="sTo"></param>
        /// <returns></returns>
        private static int CopyDirectoryFilesAllUsers(string sFrom, string sTo)
        {
            try
            {
                // Number of files copied; stays 0 when the source folder is empty.
                int NoOfFiles = default;
                // Creates the target folder; if it still does not exist afterwards, the user is
                // told and nothing is copied.
                if (Directory.Exists(sTo) == false)
                    Directory.CreateDirectory(sTo);

                if (Directory.Exists(sTo) == false)
                {
                    System.Windows.MessageBox.Show("Das Verzeichnis >" + sTo + "< konnte nicht erstellt werden!");
                    return 0;
                }
                string sName = "";
                //mibelix10939

                foreach (string sFromFileName in Directory.GetFiles(sFrom))
                {
                    sName = Path.GetFileName(sFromFileName);
                    // Comparison is exact and case-sensitive, so only these two spellings are
                    // skipped.
                    if (sName == "Paths.ini") { continue; }     //not copy Paths.ini
                    if (sName == "restore_info.txt") { continue; }     //not copy restore_info.txt
                    // sFrom and sTo must end in a backslash, because names are joined by plain
                    // concatenation; existing files are overwritten.
                    File.Copy(sFrom + sName, sTo + sName, true);
                    WriteProgress(" - " + sFromFileName + " nach " + sTo + " wiederhergestellt", false);
                    NoOfFiles++;
                }

                // Logs the last file name handled, or an empty name when there were no files.
                if (sw != null) sw.WriteLine("Last file: " + sName);

                return NoOfFiles;
            }
            catch (Exception ex)
            {
                if (sw != null) sw.WriteLine("CopyDirectoryFilesAllUsers Catch: " + ex.ToString());
                // A copy error is logged and passed on, so the restore stops before the backup
                // folder is deleted; a missing source folder returns 0.
                if (Directory.Exists(sFrom)) throw;
                return 0;
            }
        }

        /// <summary>
        /// alle Dateien von einem Verzeichnis in ein anderes kopieren, gleichzeitig Fortschrittsbalken füllen
        /// </summary>
        /// <param name="sFrom"></param>
        /// <param name="sTo"></param>
        /// <returns></returns>
        private static int CopyDirectoryFiles(string sFrom, string sTo, string sPatten = "*.*")
        {
            try
            {
                // Number of files copied; stays 0 when nothing matches the pattern.
                int NoOfFiles = default;
                // The target folder is created if missing.
                if (Directory.Exists(sTo) == false) Directory.CreateDirectory(sTo);

                string sName = "";
                // Only the top level of sFrom is copied; subfolders are not walked.
                foreach (string sFromFileName in Directory.GetFiles(sFrom, sPatten))
                {
                    sName = Path.GetFileName(sFromFileName);

                    // As in CopyDirectoryFilesAllUsers, both paths need a trailing backslash and
                    // targets are overwritten.
                    File.Copy(sFrom + sName, sTo + sName, true);
                    WriteProgress(" - " + sFromFileName + " nach " + sTo + " wiederhergestellt", false);
                    NoOfFiles++;
                }

                // Logs the last file name handled.
                if (sw != null) sw.WriteLine("Last file: " + sName);

                return NoOfFiles;
            }
            catch (Exception ex)
            {
                if (sw != null) sw.WriteLine("Catch: " + ex.ToString());
                // A missing source folder yields 0 so optional folders can be skipped; any other
                // failure is rethrown to the restore.
                if (Directory.Exists(sFrom)) throw;
                return 0;
            }
        }

        /// <summary>
        /// Alle Benutzer aus Userdat10.udb lesen (für Sicherung)
        /// </summary>
        private static void GetAllUsers()
        {
            string errpoint = "Start";
            try
            {
                //Datenbank der Benutzer öffnen
                string sPath = Global.gsBackupPfad + "Aktuell\\Userdat10.udb";
                // Falls back to the older user database name; if neither file exists, listBen is
                // left as it was.
                if (File.Exists(sPath) == false)
                {
                    sPath = Global.gsBackupPfad + "Aktuell\\Userdat8.udb";
                    if (File.Exists(sPath) == false) return;
                }
                // OpenUserDB sets Global.gUserDB; a null result leaves listBen unchanged.
                Global.OpenUserDB(sPath);
                errpoint = "User DB open";
                if (Global.gUserDB != null)
                {
                    errpoint = "User DB != null";
                    // Users are read in UserId order, which is the order they are restored.
                    RecordSet rs = new RecordSet("SELECT * FROM UserDaten ORDER BY UserId", Global.gUserDB);
                    errpoint = "RS";
                    rs.MoveFirst();

                    //liste der wiederherzustellenden Benutzer
                    listBen = new List<clsBenutzer>();
                    errpoint = "New List";
                    listBen.Clear();
                    errpoint = "New List Clear";
                    //Benutzerdaten in Liste aufnehmen
                    while (rs.EOF == false)
                    {
                        errpoint = "Add User";
                        clsBenutzer ben = new clsBenutzer();
                        // Only ID, name, database path and INI file are kept; the restore uses the
                        // file names of the paths.
                        ben.ID = rs.GetLong("UserID");
                        ben.Benutzer = rs.GetValue("Name");
                        ben.Path = rs.GetValue("Pfad");
                        ben.INIFile = rs.GetValue("INIDatei");

                        listBen.Add(ben);
                        rs.MoveNext();
                        errpoint = "Added User: " + ben.Benutzer;
                    }
                    errpoint = "Added all Users";
                    rs.Close();
                    errpoint = "RS closed";
                    // The user database is closed and released so UpdateUserDB can open the
                    // restored one later.
                    Global.gUserDB.Close();
                    Global.gUserDB = null;
                }

            }
            catch (Exception ex)
            {
                // Errors are shown with the breadcrumb but not rethrown, so the restore goes on
                // with whatever listBen holds.
                System.Windows.MessageBox.Show(errpoint + Environment.NewLine + ex.ToString(), "GetAllUsers", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }

        }


        /// <summary>
        /// Benutzer in der Benutzerdatenbank aktualisieren oder hinzufügen
        /// </summary>
        /// <param name="b"></param>
        private static void UpdateUserDB(clsBenutzer b)
        {

            //UserDB öffnen
            if (sw != null) sw.WriteLine("UpdateUserDB: " + Global.gsPathAppData_Restore + "Userdat10.udb");
            // Opens the user database in the application-data restore path, the one copied from
            // the backup's Aktuell folder.
            Global.OpenUserDB(Global.gsPathAppData_Restore + "Userdat10.udb");

            //mibelix10939: replace ~ with SPace
            string sUserName = b.Benutzer.Replace("~", " ");

            if (Global.gUserDB != null)
            {
                if (sw != null) sw.WriteLine("UpdateUserDB: Not null");

                // Users are matched by name; a quote is doubled for SQL, e.g. O'Neil becomes
                // 'O''Neil'.
                RecordSet rs = new RecordSet("SELECT * FROM UserDaten where Name = '" + sUserName.Replace("'", "''") + "' ORDER BY UserId", Global.gUserDB);
                rs.MoveFirst();
                //Update
                if (!rs.EOF)   //mibelix10939 (Name)
                {
                    if (sw != null) sw.WriteLine("UpdateUserDB: Update UserDaten");

                    rs.SetValue("Pfad", Path.GetDirectoryName(Global.gsPathDB_Restore) + "\\" + Path.GetFileName(b.Path));
                    rs.SetValue("INIDatei", Path.GetDirectoryName(Global.gsPathCommonData_Restore) + "\\" + Path.GetFileName(b.INIFile));
                 }
                //Insert
                else
                {
                    if (sw != null) sw.WriteLine("UpdateUserDB: Add UserDaten");

                    rs.AddNew();
                    // New users get the highest UserID plus one, e.g. 7 gives 8.
                    rs.SetLong("UserID", GetMax("UserID", "UserDaten", true));
                    rs.SetValue("Name", b.Benutzer);

                    rs.SetValue("Pfad", Path.GetDirectoryName(Global.gsPathDB_Restore) + "\\" + Path.GetFileName(b.Path));
                    rs.SetValue("INIDatei", Path.GetDirectoryName(Global.gsPathCommonData_Restore) + "\\" + Path.GetFileName(b.INIFile));
                }
                // Saves either the updated or the inserted row, then closes the recordset and
                // database; the password check that follows runs only if the database file exists
                // at its new path.
                rs.Update();
                rs.Close();
                Global.gUserDB.Close();

                // Database of user changes password, from work to home, from OLEDB to SQLite
                if (sw != null) sw.WriteLine("UpdateUserDB: DBPath = " + 
                    Path.GetDirectoryName(Global.gsPathDB_Restore) + "\\" + Path.GetFileName(b.Path));
                //check, if DB exists: it doesn't, if OLEDB
                if (File.Exists(Path.GetDirectoryName(Global.gsPathDB_Restore) + "\\" + Path.GetFileName(b.Path)))
                    Global.CheckAndChangeDBPassword(
                        Path.GetDirectoryName(Global.gsPathDB_Restore) + "\\" + Path.GetFileName(b.Path));
            }
        }

        /// <summary>
        /// Meldung in Fortschrittsleise wiedergeben
        /// </summary>
        /// <param name="stext"></param>
        private static void WriteProgress(string stext, bool bPrg, bool bStream = true) //mibelix12169 default= true
        {
            // The log gets the text only when bStream is true and a writer is open; the form
            // always shows it. With bPrg true the bar is set to mAKt*100/mGanz in integer
            // arithmetic, after which mAKt is incremented, e.g. step 3 of 8 shows 37.
            if (bStream && sw != null) sw.WriteLine(stext);
            Global.gfrmBackup.f.ShowProgress(stext);

            //Berechnen
            if (bPrg && Global.gProgress != null) Global.SetProgress(mAKt++ * 100 / mGanz, "Fortschritt: ");
        }

        /// <summary>
        /// Den höchsten Wert in Tabelle abfragen
        /// </summary>
        /// <param name="sKey">Id-Feld auf das getestet wird</param>
        /// <param name="sTabelle">Tabelle, auf die getestet wird </param>
        /// <param name="bPlus"> Soll die gefunde ID um eins hochzëhlen (= als Tabellen-Durchnummerrierung) </param>
        private static int GetMax(string sKey, string sTabelle, bool bPlus)
        {
            // Asks the recordset helper for the highest value of sKey in the user database; with
            // bPlus the next free number is returned, e.g. 12 becomes 13.
            RecordSet rs = new RecordSet();
            int tabid = rs.GetMax(sKey, sTabelle, Global.gUserDB);
            if (bPlus) tabid += 1;
            return tabid;

        }

     }

    #region "Backup-routines auf dem SQL-Server anlegen"

    /// <summary>
    /// SQL-Server beackupen --> einige Befehle sind von SQL-Server Version zu Version anders
    /// </summary>
    public static class clsSQLServer
    {
        /// <summary>
        /// Each version check reads ServerVersion again and tests its major-version prefix, e.g.
        /// "15.00.2000" matches only the "15" check; versions outside the listed prefixes match
        /// none.
        /// </summary>
        private static bool isMSSql2000()
        {
            return getServerData().StartsWith("8");
        }

        private static bool isMsSql2005()
        {
            return getServerData().StartsWith("9");
        }

        private static bool isMsSql2008()
        {
            //10.0
            return getServerData().StartsWith("10");
        }

        private static bool isMsSql2012()
        {
            return getServerData().StartsWith("11");
        }

        private static bool isMsSql2014()
        {
            return getServerData().StartsWith("12");
        }

        private static bool isMsSql2016()
        {
            return getServerData().StartsWith("13");
        }

        private static bool isMsSql2017()
        {
            return getServerData().StartsWith("14");
        }
        private static bool isMsSql2019()
        {
            return getServerData().StartsWith("15");
        }

        private static bool isMsSql2022()
        {
            return getServerData().StartsWith("16");
        }

        private static bool isMsSql2025()
        {
            return getServerData().StartsWith("17");
        }

        /// <summary>
        /// ServerVersion aus dem SeverCon-ConnectionString = mibelix9939.
        /// </summary>
        /// <returns></returns>
        private static string getServerData()
        {
            // SqlConnection.ServerVersion requires an open connection, so every caller depends on
            // gDBSQLServer being connected.
            string s = Global.gDBSQLServer.conserver.ServerVersion;

            //Version von verbundenen SQL-Server zürckgeben
            return s;
        }

        /// <summary>
        /// Prüfen, ob der Dateiname schon für eine Sicherung verwendet wird.
        /// </summary>
        public static bool BackupAlreadyExists(string backupname)
        {
            RecordSet rs = new RecordSet();
            string sSql = "";
            try
            {
                // Newer servers list backup devices in sys.backup_devices, the oldest in
                // master.dbo.sysdevices; an unknown version reports no existing device.
                if (isMsSql2005() || isMsSql2008() || isMsSql2012() || isMsSql2014() || isMsSql2016() || isMsSql2017() || isMsSql2019() || isMsSql2022() || isMsSql2025())
                    sSql = "SELECT [name] FROM sys.backup_devices WHERE [name] = '" + backupname.Replace("'", "''") + "'";
                else if (isMSSql2000())
                    sSql = "SELECT [name] FROM master.dbo.sysdevices WHERE [name] = '" + backupname.Replace("'", "''") + "'";
                else
                    return false;
                rs = new RecordSet(sSql, Global.gDBSQLServer);
                rs.MoveFirst();
                // Any matching row means the device name is taken; errors are swallowed and
                // reported as false.
                if (rs.EOF == false) return true;
            }
            catch
            {
            }
            rs.Close();
            return false;
        }

        /// <summary>
        /// Pfad für Sicherung der Datenbank ermitteln.
        /// </summary>
        public static string GetBackupPath()
        {
            RecordSet rs = new RecordSet();
            string sSql = "";
            string path = "";
            string sPath = "";

            //mibelix10939: server settings first
            path = Global.gDBSQLServer.GetBackupDirectory();
            if (!string.IsNullOrEmpty(path))
            {
                return path + "\\";
            }

            //mibelix9939 else from database server path
            try
            {
                // Otherwise the folder is derived from the database's data file location, using
                // the catalog that fits the server version.
                if (isMsSql2005() || isMsSql2008() || isMsSql2012() || isMsSql2014() || isMsSql2016() || isMsSql2017() || isMsSql2019() || isMsSql2022() || isMsSql2025())
                    sSql = "SELECT physical_name FROM sys.database_files";
                else if (isMSSql2000())
                    sSql = "SELECT filename FROM dbo.sysfiles";
                else return "";

                rs = new RecordSet(sSql, Global.gDBSQLServer);
                rs.MoveFirst();
                // Only the first data file row is used; no row gives an empty path.
                if (rs.EOF) return "";

                if (isMSSql2000())
                    sPath = rs.GetValue("filename");
                else
                    sPath = rs.GetValue("physical_name");

                string[] s = sPath.Split(new string[] { "\\" }, StringSplitOptions.RemoveEmptyEntries);
                // Example: C:\SQL\MSSQL\DATA\db.mdf gives C:\SQL\MSSQL\DATA, and cutting at the
                // last backslash gives C:\SQL\MSSQL.
                sPath = Path.GetDirectoryName(sPath);

                //den letzten Ordner abschneiden (ab letzen '\')
                int iPos = sPath.LastIndexOf("\\");
                sPath = sPath.Substring(0, iPos);

                //foldername backup maybe in upper directory than physical path
                if (isMSSql2000())
                    sSql = "EXEC master.dbo.xp_dirtree '" + sPath.Replace("'", "''") + "'";
                else
                    sSql = "EXEC xp_subdirs '" + sPath.Replace("'", "''") + "'";

                rs.Close();

                // Lists that folder's subdirectories and takes the first one named "backup" in any
                // case, e.g. C:\SQL\MSSQL\Backup\.
                rs = new RecordSet(sSql, Global.gDBSQLServer);
                rs.MoveFirst();

                while (rs.EOF == false)
                {
                    if (rs.GetValue("subdirectory").ToLower() == "backup")
                    {
                        path = sPath + "\\" + rs.GetValue("subdirectory") + "\\";
                        break;
                    }
                    rs.MoveNext();
                }
            }
            catch
            {
            }
            rs.Close();
            // Empty when no backup subfolder was found or a query failed, since errors are
            // swallowed.
            return path;
        }

        /// <summary>
        /// Backup-Befehl abhängig von der SQL-Serverversion zurückgeben.
        /// </summary>
        public static string GetBackupCommand(string sDBName, string sDBSichern)
        {
            String sSql;
            try
            {
                // The server version is shown before the command is chosen.
                Global.gfrmBackup.f.ShowProgress("SQL-Server: " + getServerData());

                if (isMsSql2005() || isMsSql2008() || isMsSql2012() || isMsSql2014() || isMsSql2016() || isMsSql2017() || isMsSql2019() || isMsSql2022() || isMsSql2025())
                {
                    // WITH INIT overwrites existing backup sets on the device, and stats = 10
                    // reports progress in steps of 10 percent.
                    sSql = "BACKUP DATABASE [" + sDBName + "] TO [" + sDBSichern + "] WITH INIT, stats = 10";
                    return sSql;
                }
                else if (isMSSql2000())
                {
                    // For the oldest version the backup set is also named after the device.
                    sSql = "BACKUP DATABASE [" + sDBName + "] TO [" + sDBSichern + "] WITH INIT, NAME = [" + sDBSichern + "]";
                    return sSql;
                }
                else
                {
                    // An unknown server version gives an empty command.
                    Global.gfrmBackup.f.ShowProgress("SQL-Server: unbekannt");
                    return "";
                }
            }
            catch
            {
            }
            return "";
        }

        /// <summary>
        /// Vorhandene MIBELIX-BanCo-SQL-Server-BackUps finden.
        /// </summary>
        public static List<string> GetSQLServerBackups(string sPrefix)
        {
            RecordSet rs = new RecordSet();
            List<string> SQLBackups = new List<string>();
            string sSql = "";
            try
            {
                string sPath = GetBackupPath();

                // Lists devices whose names start with sPrefix, newest name first in descending
                // order; the quote is doubled for SQL.
                if (isMsSql2005() || isMsSql2008() || isMsSql2012() || isMsSql2014() || isMsSql2016() || isMsSql2017() || isMsSql2019() || isMsSql2022() || isMsSql2025())
                    sSql = "SELECT * FROM sys.backup_devices WHERE [name] LIKE '" + sPrefix.Replace("'", "''") + "%' ORDER BY [name] DESC";
                else if (isMSSql2000())
                    sSql = "SELECT [name] FROM master.dbo.sysdevices WHERE [name] LIKE '" + sPrefix.Replace("'", "''") + "%' ORDER BY [name] DESC";
                else
                    return SQLBackups;

                rs = new RecordSet(sSql, Global.gDBSQLServer);
                rs.MoveFirst();
                // Collects each device name; a query error leaves the list as filled so far.
                while (rs.EOF == false)
                {
                    SQLBackups.Add(rs.GetValue("name"));
                    rs.MoveNext();
                }
            }
            catch
            {
            }
            rs.Close();
            return SQLBackups;
        }

        /// <summary>
        /// MIBELIX-BanCo-SQL-Server-BackUp löschen.
        /// </summary>
        public static bool DeleteSQLServerBackup(string sFile)
        {
            try
            {
                // sp_dropdevice with 'delfile' removes both the device entry and its file on the
                // server.
                String sSql = "EXEC sp_dropdevice '" + sFile.Replace("'", "''") + "', 'delfile'";
                Global.gDBSQLServer.Execute(sSql);
            }
            catch
            {
                // Any failure is reported as false, with no detail.
                return false;
            }
            return true;
        }

        public static bool CheckOpenConnections()
        {
            // Without a server connection, no open connections are assumed.
            if (Global.gDBSQLServer == null) return false;
 
                // The check runs only when the database path contains ".alfsql10" after its first
                // character; otherwise it reports no open connections.
                if (Global.gDBSQLServer.DBPath().IndexOf(".alfsql10") > 0)
            {
                //only, if SQL10 database is selected!!!!!
                string sSql = "SELECT DB_NAME(dbid) as DBName, COUNT(dbid) as NoOfConnections, loginame as LoginName FROM sys.sysprocesses WHERE dbid > 0 GROUP BY dbid, loginame";

                // Counts sessions per database and login from sys.sysprocesses.
                RecordSet rs = new RecordSet(sSql, Global.gDBSQLServer);
                string sDB = Path.GetFileNameWithoutExtension(Global.gDBSQLServer.DBPath());
                rs.MoveFirst();
                // Only the first row whose database name equals the file name without extension is
                // checked; more than one connection there counts as other open connections.
                while (!rs.EOF)
                {
                    if (rs.GetValue("DBName") == sDB)
                    {
                        if (rs.GetLong("NoOfConnections") > 1) return true;
                        else return false;
                    }
                    rs.MoveNext();
                }
            }
            return false;

        }
    }

    #endregion
}
