/*
 * Fills a wizard page's list box with a preview of what a backup will save or what a restore will
 * bring back, choosing the variant from the mode and flags held on Global. OnLoad only sets the
 * header label, while ShowPreview clears the list and dispatches to one of four builders: record
 * counts from the current database, counts per user database named in the user registry, details
 * of a single restore file, or the info text or folder tree of an unpacked multi-user archive.
 * Plausi lets the wizard move on only when that list holds at least one line. The restore paths
 * also leave state on Global for later steps, rewriting gDateiname and setting gbIsSQLite,
 * gsBackupPfad and gsPathsINI.
 */
using System;
using System.Data;
using Mibelix.Banco.Backup;
using Mibelix.Banco.Controls;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Secure;
using Mibelix.Banco.Wizard;
using System.IO.Compression;
using System.IO;
using System.Windows;
using System.Windows.Input;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Backup
{
    /// <summary>
    /// Interaktionslogik fr Vorschau.xaml
    /// </summary>
    public partial class Vorschau : MibelixWizardPage
    {
        #region Public Procedures
        public Vorschau()
        {
            // InitializeComponent creates the XAML controls lst, lbl and grd, so it must run
            // before any other member touches them.
            InitializeComponent();
        }
        public System.Windows.Controls.Grid GetGrid()
        {
            // Hands out the page's root grid grd as it is, without copying it.
            return grd;
        }
        /// <summary>
        /// berprft alle notwendigen Eingabefelder
        /// </summary>
        public override bool Plausi()
        {
            // Error paths also add lines to lst, so a preview that failed with a message still
            // passes this check; only an empty list blocks, as after a rejected password in
            // ShowPreviewRestoreSingle.
            return (lst.Items.Count > 0);
        }
        /// <summary>
        /// wird beim Laden dieser Seite aufgerufen
        /// </summary>
        /// <returns></returns>
        public override bool OnLoad()
        {
            // Only the label is set here; ShowPreview must be called separately to fill the list,
            // otherwise Plausi stays false.
            ShowInfo();
            return true;
        }

        private void ShowInfo()
        {
            // In the restore modes the wording depends on gSaveAllUsers: with all users the list
            // shows the archive's content, otherwise a single database state.
            if ((Global.gModus == eModus.Restore) | (Global.gModus == eModus.Umzug_Restore) | (Global.gModus == eModus.Restore_Start))
            {
                if (Global.gSaveAllUsers)
                    lbl.Content = "Diese Sicherung enthält:" + Environment.NewLine + "Um diesen Sicherungsinhalt wiederherzustellen, klicken Sie auf 'Weiter'";
                else
                    lbl.Content = "Dieser Stand wird wiederhergestellt, sobald Sie 'Weiter' klicken!";
            }
            else if ((Global.gModus == eModus.Backup) & (Global.gSaveAllUsers == false) || (Global.gModus == eModus.Manuell))
            {
                // Because & binds tighter than ||, this branch covers Backup without all users, or
                // Manuell with any flags; Backup with gSaveAllUsers set and Umzug_Backup leave the
                // label text unchanged.
                lbl.Content = "Sobald Sie auf 'Sichern' klicken, werden u. a. folgende Daten gesichert:";
            }
        }
        /// <summary>
        /// fllt die Liste mit den Daten der Datensicherung
        /// </summary>
        /// <returns></returns>
        public bool ShowPreview()
        {
            // Clearing first keeps repeated calls from piling up entries.
            lst.Items.Clear();
            // This test must come first: Backup with all users and not all data would also match
            // the next condition, but belongs to the per-user listing; Umzug_Backup always lands
            // here.
            if (((Global.gModus == eModus.Backup) & Global.gSaveAllUsers & (Global.gSaveAllData == false)) || (Global.gModus == eModus.Umzug_Backup))
            {
                return ShowPreviewBackupAllDBs();
            }
            // Reached for Backup without all data and, because of the test above, without all
            // users, or for Manuell.
            if (((Global.gModus == eModus.Backup) & (Global.gSaveAllData == false)) || (Global.gModus == eModus.Manuell))
            {
                // The count column is read by name, and that name depends on the provider:
                // "Column1" under SQL Server (eDBType.SQLite), "count(*)" under SQLite.
                if (Global.Db.DBType == eDBType.SQLite)
                    return ShowPreviewBackupSingle("Column1");
                else
                    return ShowPreviewBackupSingle("count(*)");
            }
            // Restore modes: gSaveAllUsers picks the archive preview over the single-file preview.
            if ((Global.gModus == eModus.Restore) | (Global.gModus == eModus.Umzug_Restore) | (Global.gModus == eModus.Restore_Start))
            {
                if (Global.gSaveAllUsers)
                    return ShowPreviewRestoreAll();
                else
                {
                    return ShowPreviewRestoreSingle();
                }
            }
            // Any other combination, for example Backup with gSaveAllData set, leaves the list
            // empty, so Plausi then fails.
            return false;
        }
        #endregion Public Procedures

        #region Private Procedures
        /// <summary>
        /// Fllt die Liste beim SPEICHERN nach Aktueller MIBELIX-BanCo-Datenbank.
        /// Es werden bloss die Datenbanktabellen verwendet. Dateien wie 
        /// Fax, Email, Logo, HBCI-Protokoll, PIN-TAN-Verzeichnis, Transaktionsvorlagen usw.
        /// aus dem CommonData wird nicht angezeigt.
        /// </summary>
        /// <returns></returns>
        private bool ShowPreviewBackupSingle(String sColName)
        {
            // Each query runs on Global.Db and yields one row, whose count is read through the
            // column name passed in; an exception stops the remaining counts, but lines already
            // added stay.
            try
            {
                RecordSet recset = new RecordSet("select count(*) from konten", Global.Db);
                lst.Items.Add(recset.GetLong(sColName) + " Konten");
                recset = new RecordSet("select count(*) from Umsätze", Global.Db);
                lst.Items.Add(recset.GetLong(sColName) + " Umsätze");
                recset = new RecordSet("select count(*) from Aufträge", Global.Db);
                lst.Items.Add(recset.GetLong(sColName) + " Aufträge");
                recset = new RecordSet("select count(*) from Sammelaufträge", Global.Db);
                lst.Items.Add(recset.GetLong(sColName) + " Sammelaufträge");
                recset = new RecordSet("select count(*) from Empfänger", Global.Db);
                lst.Items.Add(recset.GetLong(sColName) + " Empfänger");

            }
            catch (Exception e)
            {
                // The database path and the message go into the list itself, which also makes it
                // non-empty, so Plausi passes.
                lst.Items.Add("Fehler beim Vorschau: Single");
                lst.Items.Add(Global.Db.DBPath());
                lst.Items.Add(e.Message);
            }
            // Returns true whether the counts succeeded or an error was listed.
            return true;
        }
        /// <summary>
        /// Es werden hier alle Datenbanken angezeigt, nicht bloss die aktuelle.
        /// Dateien wie Fax, Email, Logo, HBCI-Protokoll, PIN-TAN-Verzeichnis, Transaktionsvorlagen usw.
        /// aus dem CommonData wird nicht angezeigt.
        /// </summary>
        /// <returns></returns>
        private bool ShowPreviewBackupAllDBs()
        {
            try
            {
                // Opens the user registry Userdat10.udb under gsPathAppData into Global.gUserDB;
                // if that leaves gUserDB null, the method skips to return false.
                Global.OpenUserDB(Global.gsPathAppData + "Userdat10.udb");
                if (Global.gUserDB != null)
                {
                    String sDBFile = "";
                    String sUser = "";
                    Connection conn = null;
                    // Sorting by UserId lists users in id order; each row supplies the database
                    // file (Pfad) and the display name (Name).
                    RecordSet recset = new RecordSet("SELECT * FROM UserDaten ORDER BY UserId", Global.gUserDB);
                    recset.MoveFirst();
                    while (recset.EOF == false)
                    {
                        sDBFile = recset.GetValue("Pfad");
                        sUser = recset.GetValue("Name");
                        // A missing file gets a notice block instead of counts, and the loop goes
                        // on with the next user.
                        if (System.IO.File.Exists(sDBFile))
                        {
                            try
                            {
                                // Files with extension ".dat" are opened through the Connection
                                // constructor, all others through clsSecure.OpenConnection.
                                if (System.IO.Path.GetExtension(sDBFile) == ".dat")
                                    conn = new Connection(sDBFile, "DB_PASSWORD_PLACEHOLDER", false);
                                else
                                    conn = clsSecure.OpenConnection(sDBFile);
                                // Both branches run the same five counts and differ only in the
                                // column name passed to GetLong; each user block ends with an
                                // empty line as separator.
                                if (conn.DBType == eDBType.SQLite)
                                {
                                    lst.Items.Add("Benutzer: " + sUser);

                                    RecordSet recsetCount = new RecordSet("select count(*) from konten", conn);
                                    lst.Items.Add(recsetCount.GetLong("Column1") + " Konten");
                                    recsetCount.Close();

                                    recsetCount = new RecordSet("select count(*) from Umsätze", conn);
                                    lst.Items.Add(recsetCount.GetLong("Column1") + " Umsätze");
                                    recsetCount.Close();

                                    recsetCount = new RecordSet("select count(*) from Aufträge", conn);
                                    lst.Items.Add(recsetCount.GetLong("Column1") + " Aufträge");
                                    recsetCount.Close();

                                    recsetCount = new RecordSet("select count(*) from Sammelaufträge", conn);
                                    lst.Items.Add(recsetCount.GetLong("Column1") + " Sammelaufträge");
                                    recsetCount.Close();

                                    recsetCount = new RecordSet("select count(*) from Empfänger", conn);
                                    lst.Items.Add(recsetCount.GetLong("Column1") + " Empfänger");
                                    lst.Items.Add("");
                                    recsetCount.Close();
                                }
                                else
                                {
                                    lst.Items.Add("Benutzer: " + sUser);

                                    RecordSet recsetCount = new RecordSet("select count(*) from konten", conn);
                                    lst.Items.Add(recsetCount.GetLong("count(*)") + " Konten");
                                    recsetCount.Close();

                                    recsetCount = new RecordSet("select count(*) from Umsätze", conn);
                                    lst.Items.Add(recsetCount.GetLong("count(*)") + " Umsätze");
                                    recsetCount.Close();

                                    recsetCount = new RecordSet("select count(*) from Aufträge", conn);
                                    lst.Items.Add(recsetCount.GetLong("count(*)") + " Aufträge");
                                    recsetCount.Close();

                                    recsetCount = new RecordSet("select count(*) from Sammelaufträge", conn);
                                    lst.Items.Add(recsetCount.GetLong("count(*)") + " Sammelaufträge");
                                    recsetCount.Close();

                                    recsetCount = new RecordSet("select count(*) from Empfänger", conn);
                                    lst.Items.Add(recsetCount.GetLong("count(*)") + " Empfänger");
                                    lst.Items.Add("");
                                    recsetCount.Close();
                                }
                                conn.Close();
                            }
                            catch
                            {
                                // Any failure while opening or counting one user's database is
                                // reported here as an old-format file, and the loop continues;
                                // lines already added for that user stay in the list.
                                lst.Items.Add("Datenbankdatei '" + sDBFile + "' im alten Format. Wird trotzdem gesichert");
                                lst.Items.Add("");
                            }
                        }
                        else
                        {
                            lst.Items.Add("Benutzer: " + sUser);
                            lst.Items.Add("Konnte Datenbankdatei '" + sDBFile + "' nicht finden");
                            lst.Items.Add("");
                        }
                        recset.MoveNext();
                    }
                    // The registry is closed here, after the loop has run through all rows.
                    Global.gUserDB.Close();
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Both the registry path and the current database path are listed with the
                // message, and the method returns false.
                lst.Items.Add("Fehler beim Vorschau: Multi DB");
                lst.Items.Add(Global.gUserDB.DBPath());
                lst.Items.Add(Global.Db.DBPath());
                lst.Items.Add(ex.Message);
            }
            return false;
        }
        /// <summary>
        /// Es wird von der wiederherzustellenden Datenbank eine Vorschau erstellt
        /// </summary>
        /// <returns></returns>
        private bool ShowPreviewRestoreSingle()
        {
            // Hier muss man je nach SQLite oder Access unterscheiden
            String sCurr = "";
            // UnzipFile runs first because, for a .zip name, it unpacks beside the archive and
            // rewrites gDateiname, so the version test and the connection below work on the
            // unpacked file.
            try
            {
                if (UnzipFile() == false)
                    return false;
                Connection conn;
                // IsVersion10 falls back to IsVersion9, 8 and 7, so any of their extensions also
                // opens through clsSecure; for example ".ab8" fails the version-10 checks, then
                // IsVersion9 defers to IsVersion8, which returns true.
                if (IsVersion10())
                    conn = clsSecure.OpenConnection(Global.gDateiname);
                else
                    conn = new Mibelix.Banco.Db.Connection(Global.gDateiname, "DB_PASSWORD_PLACEHOLDER", false);
                // The type test holds whenever conn is not null; otherwise the method skips to
                // return false without listing anything.
                if (conn is Connection)
                {
                    // Stored globally for later steps; it also decides below whether account
                    // details and the latest transaction are listed.
                    Global.gbIsSQLite = conn.IsSQLite();
                    // Zuerst muss die Berechtigung geprft werden, bevor die einzelnen Datenstze verarbeitet werden mssen
                    String sPW;
                    // The password check comes before any data is shown; if it fails, the
                    // connection is closed and false is returned with the list still empty.
                    using (RecordSet recset = new RecordSet("select * from Optionen", conn))
                    {
                        sPW = "";
                        recset.MoveFirst();
                        if (recset.EOF == false)
                            sPW = recset.GetValue("passwort");
                        if (Global.CheckPassword(sPW) == false)
                        {
                            conn.Close();
                            return false;
                        }
                    }
                    using (RecordSet recset = new RecordSet("select * from konten", conn))
                    {
                        lst.Items.Add("Datensicherung: " + Global.gDateiname);
                        // More than one row gives the plural line with the count.
                        if (recset.RecordCount > 1)
                            lst.Items.Add(recset.RecordCount + " Konten");
                        else
                            lst.Items.Add("1 Konto");
                        // Only under SQLite are per-account lines and the latest transaction
                        // listed; otherwise only the counts that follow are shown.
                        if (Global.gbIsSQLite)
                        {
                            recset.MoveFirst();
                            while (recset.EOF == false)
                            {
                                // Each account line shows number, name and SaldoDatum, turned into
                                // a display date by ConvHbci2DateString.
                                sCurr = recset.GetValue("Kontonummer") + " / " + recset.GetValue("Kontoname") + " / Saldo vom " + MibelixProcs.ConvHbci2DateString(recset.GetValue("SaldoDatum"));
                                lst.Items.Add(sCurr);
                                recset.MoveNext();
                            }
                            using (RecordSet recset2 = new RecordSet("select * from Umsätze", conn))
                            {
                                // The line labelled as latest is the last row in the recordset's
                                // order, as the query has no ORDER BY.
                                recset2.MoveLast();
                                if (recset2.EOF == false)
                                {
                                    lst.Items.Add(recset2.RecordCount + " Umsätze");
                                    sCurr = "Aktuellster Umsatz vom " + MibelixProcs.ConvHbci2DateString(recset2.GetValue("Buchungsdatum")) + " : " + recset2.GetValue("Betrag") + " / " + recset2.GetValue("VWZ1");
                                    lst.Items.Add(sCurr);
                                }
                            }
                        }
                    }
                    // Same provider-dependent column name as in ShowPreview, picked once for all
                    // four counts.
                    String sCountCol = (conn.DBType == eDBType.SQLite) ? "Column1" : "count(*)";
                    String sql = "select count(*) from Aufträge where Typ = ";
                    int iTyp = 0;
                    // Typ 0 is counted as open and Typ 1 as sent; rows with other Typ values fall
                    // into neither count.
                    using (RecordSet recset3 = new RecordSet(sql + iTyp, conn))
                    {
                        lst.Items.Add(recset3.GetLong(sCountCol) + " offene Aufträge");
                    }
                    sql = "select count(*) from Aufträge where Typ = ";
                    iTyp = 1;
                    using (RecordSet recset = new RecordSet(sql + iTyp, conn))
                    {
                        lst.Items.Add(recset.GetLong(sCountCol) + " gesendete Aufträge");
                    }
                    using (RecordSet recset = new RecordSet("select count(*) from Sammelaufträge", conn))
                    {
                        lst.Items.Add(recset.GetLong(sCountCol) + " Sammelaufträge");
                    }
                    using (RecordSet recset = new RecordSet("select count(*) from Empfänger", conn))
                    {
                        lst.Items.Add(recset.GetLong(sCountCol) + " Empfänger");
                    }
                    conn.Close();
                    // Reached only after every count was listed and the connection closed.
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Any exception, including from the unpacking step or a count, shows the full
                // exception text and returns false.
                MessageBox.Show("Ein fehler ist aufgetreten: " + Environment.NewLine + ex.ToString(), "Backup wiederherstellen: ShowPreviewRestoreSingle", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            return false;
        }
        /// <summary>
        /// erstellt eine Vorschau der Sicherungsdatei:
        /// - entpackt die ZIP-Datei
        /// - sucht die Userdaten in der Info.txt
        /// - legt im Temp-Verzeichnis die entsprechenden Unterverzeichnisse an
        /// - holt die einzelnen Datenbank-Dateien vom entpackten Zip-Verzeichnis ins Temp/Sich(Umzug)/user(i)/* Verzeichnis
        /// - und extrahiert den Inhalt von der jeweiligen Datenbank ins Temp/Sich(Umzug)/user(i) Verzeichnis
        /// </summary>
        /// <returns></returns>
        private bool ShowPreviewRestoreAll()
        {
            try
            {
                // A wait cursor and a progress window are shown; each exit below closes the window
                // and resets the cursor: extraction failure, missing info, the catch and the
                // normal end.
                Mouse.OverrideCursor = Cursors.Wait;
                Global.gProgress = new MibelixProgress("Wiederherstellen: Vorschau", "Fortschritt");
                Global.gProgress.MinWidth = Global.gfrmBackup.Width - 200;
                Global.gProgress.Show();

                // 1. ZIP-Datei ins Verzeichnis WindowsUser\Temp entpacken
                Global.gsBackupPfad = Global.gsPathCommonData + @"Temp\";

                // These status lines are visible only until extraction succeeds, when the list is
                // cleared.
                lst.Items.Add("Die Sicherungsdatei wird zum Temp-Verzeichnis kopiert");
                Global.SetProgress(10, "Die Sicherungsdatei wird zum Temp-Verzeichnis kopiert");
                // alte Sicherung lschen, wenn noch vom Backup da
                if (Directory.Exists(Global.gsBackupPfad))
                    Directory.Delete(Global.gsBackupPfad, true);
                // Temp-Verzeichnis anlegen
                Directory.CreateDirectory(Global.gsBackupPfad);
                // The copy's name depends on the mode; gDateiname then points at the copy, so the
                // File.Delete after extraction removes only the copy, not the chosen backup file.
                if (Global.gModus == eModus.Umzug_Restore)
                {
                    // die Sicherung im Temp-Verzeichnis ablegen
                    File.Copy(Global.gDateiname, Global.gsBackupPfad + @"BanCoUmzug.zip", true);
                    // jetzt BanCo-Backup.zip im Temp-Verzeichnis entpacken
                    Global.gDateiname = Global.gsBackupPfad + @"BanCoUmzug.zip";
                }
                else
                {
                    // die Sicherung im Temp-Verzeichnis ablegen
                    File.Copy(Global.gDateiname, Global.gsBackupPfad + @"BanCoSicherung.zip", true);
                    // jetzt BanCo-Backup.zip im Temp-Verzeichnis entpacken
                    Global.gDateiname = Global.gsBackupPfad + @"BanCoSicherung.zip";
                }
                lst.Items.Add("Die Sicherungsdatei wird extrahiert und analysiert");
                Global.SetProgress(20, "Die Sicherungsdatei wird extrahiert und analysiert");
                // Unzip is tried first and Extract is the fallback, both into gsBackupPfad; the
                // method stops only when both fail.
                if (Zippen.Unzip(Global.gDateiname, Global.gsBackupPfad) == false)
                {
                    if (Zippen.Extract(Global.gDateiname, Global.gsBackupPfad) == false)
                    {
                        lst.Items.Add("konnte die Sicherungsdatei nicht extrahiert");
                        Global.gProgress.Close();
                        Mouse.OverrideCursor = null;
                        return false;
                    }
                }
                // The copied archive is deleted and the status lines cleared, so the list then
                // shows only the backup's content.
                File.Delete(Global.gDateiname);
                lst.Items.Clear();

                StreamReader streamFile;
                // Sich_Info.txt is preferred over Umzug_Info.txt; with neither, the extracted
                // folder tree is listed instead.
                if (File.Exists(Global.gsBackupPfad + "Sich_Info.txt"))
                    streamFile = new StreamReader(Global.gsBackupPfad + "Sich_Info.txt");
                else
                    if (File.Exists(Global.gsBackupPfad + "Umzug_Info.txt"))
                    streamFile = new StreamReader(Global.gsBackupPfad + "Umzug_Info.txt");
                else
                {
                    streamFile = null;
                    // A false result from the folder listing ends with a warning box and false.
                    if (ShowPreviewFromContent(Global.gsBackupPfad) == false)
                    {
                        if (Global.gProgress != null)
                            Global.gProgress.Close();
                        Mouse.OverrideCursor = null;
                        lst.Items.Add("Die Vorschaudatei konnte nicht gefunden werden.");
                        MessageBox.Show("Die Vorschaudatei konnte nicht gefunden werden." + Environment.NewLine + Global.gsBackupPfad, "Backup wiederherstellen: ShowPreviewRestoreAll", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return false;
                    }
                }
                if(streamFile != null)
                {
                    // The whole file is read once only to get its length in characters, iMax, as
                    // the progress total, then reopened for reading line by line.
                    int iMax = streamFile.ReadToEnd().Length;
                    int p = 0;
                    streamFile.Close();

                    // Liste mit den Daten der Datenbank fllen
                    string sCurr = "";
                    if (File.Exists(Global.gsBackupPfad + "Sich_Info.txt"))
                        streamFile = new StreamReader(Global.gsBackupPfad + "Sich_Info.txt");
                    else
                        streamFile = null;
                    // gsPathsINI points to the extracted Paths.ini, or is set empty when that file
                    // is absent.
                    Global.gsPathsINI = Global.gsBackupPfad + @"Paths.ini";
                    if(File.Exists(Global.gsPathsINI) == false)
                        Global.gsPathsINI = "";
                    if (streamFile == null)
                        streamFile = new StreamReader(Global.gsBackupPfad + "Umzug_Info.txt");
                    while (streamFile.EndOfStream == false)
                    {
                        sCurr = streamFile.ReadLine();
                        lst.Items.Add(sCurr);
                        // p adds line lengths without line breaks, so it stays below iMax: three
                        // 10-character lines with CRLF give iMax 36 and end at (30*100)/36 = 83.
                        // An empty file never enters the loop, so iMax 0 is never divided by.
                        p += sCurr.Length;
                        Global.SetProgress((p * 100) / iMax, "Fortschritt: ");
                    }
                    // Informationsdatei schlieen
                    streamFile.Close();
                }
                if (Global.gProgress != null)
                    Global.gProgress.Close();
            }
            catch (Exception ex)
            {
                if (Global.gProgress != null)
                    Global.gProgress.Close();
                Mouse.OverrideCursor = null;
                // Access-denied errors are recognised by the German text of the exception message
                // and get a hint about copying the backup; any other error shows the full
                // exception.
                if (ex.Message.IndexOf("Der Zugriff auf den Pfad") > -1)
                {
                    String sTextHelp = "Windows verweigert MIBELIX-BanCo den Zugriff auf die Datensicherung!\r\n" +
                                       "Bitte stellen Sie sicher, dass die Datensicherung >" + Global.gDateiname +
                                       "< existiert.\r\n";
                    sTextHelp += "Falls ja, kopieren Sie die Datensicherung bitte in ein Verzeichnis auf das der aktuelle Windows-Benutzer volle Zugriffsrechte hat. " +
                                 "Danach versuchen Sie die Datensicherung erneut wiederherzustellen.";
                    MessageBox.Show(sTextHelp, "Backup wiederherstellen: ShowPreviewRestoreAll", MessageBoxButton.OK,
                        MessageBoxImage.Warning);
                }
                else
                    MessageBox.Show("Ein fehler ist aufgetreten: " + Environment.NewLine + ex.ToString(), "Backup wiederherstellen: ShowPreviewRestoreAll", MessageBoxButton.OK, MessageBoxImage.Error);
                // All errors return false after the progress window and cursor have been reset.
                return false;
            }
            // Normal end: the progress window is already closed, so only the cursor remains to
            // reset.
            Mouse.OverrideCursor = null;
            return true;
        }
        private bool ShowPreviewFromContent(String sDir)
        {
            // bRet is never changed and the catch swallows errors, so this returns true in every
            // case.
            bool bRet = true;
            try
            {
                String[] sSubDirs = Directory.GetDirectories(sDir);
                // User-Verzeichnis
                int j;
                foreach (String sDirName in sSubDirs)
                {
                    // IndexOf must be above zero because the base folder path comes first; names
                    // with \Allgemein or \Aktuell get fixed headings, any other folder is taken as
                    // a user.
                    if (sDirName.IndexOf("\\Allgemein") > 0)
                    {
                        lst.Items.Add("Allgemeine Einstellungen");
                    }
                    else if (sDirName.IndexOf("\\Aktuell") > 0)
                    {
                        lst.Items.Add("Einstellungen des aktuellen Windows Benutzers");
                    }
                    else
                    {
                        // The user name is the last path segment: for "...\Temp\User1", j points
                        // past the last backslash and the heading names 'User1'.
                        j = sDirName.LastIndexOf('\\') + 1;
                        lst.Items.Add("Daten des Benutzers '" + sDirName.Substring(j) + "'");
                    }
                    // Files at every depth below the folder are listed after its heading.
                    ShowDirectoryContent(sDirName);
                }


            }
            catch
            { }
            return bRet;
        }
        private void ShowDirectoryContent(String sDir)
        {
            try
            {
                // Every file is listed by name only with a "  - " prefix, and subfolders get no
                // heading, so nested files appear flat under the top-level heading.
                String[] sSubDirs = Directory.GetFiles(sDir);
                foreach (String sDirName in sSubDirs)
                {
                    FileInfo fi = new FileInfo(sDirName);
                    lst.Items.Add("  - " + fi.Name);
                }

                sSubDirs = Directory.GetDirectories(sDir);
                foreach (String sDirName in sSubDirs)
                {
                    // Recursion runs to any depth; an exception ends the listing of that folder
                    // only, because the catch is inside each call and the caller's loop goes on.
                    ShowDirectoryContent(sDirName);
                }
            }
            catch
            { }
        }
        /// <summary>
        /// Ermittelt die MIBELIX-BanCo-Version der Sicherungsdatei.
        /// Dabei erfolgt die Versionserkennung anhand verschiedener
        /// Dateiendungen:
        /// *.ab7, *.aba7 oder *.alfdb7 => MIBELIX-BanCo-Version 7.xx
        /// </summary>
        /// <returns></returns>
        private Boolean IsVersion7()
        {
            // Extensions are compared as exact strings; the containment test also matches names
            // where ".alfdb7" is not the final extension, such as "x.alfdb7.bak".
            String sExt = System.IO.Path.GetExtension(Global.gDateiname);
            if (sExt == ".ab7" || sExt == ".aba7" || sExt == BanCoKonstanten.ARCHIV_BACKUP_EXTENSION)
                return true;
            if (sExt == ".alfdb7")
                return true;
            if (Global.gDateiname.IndexOf(".alfdb7") > -1)
                return true;
            return false;
        }
        private Boolean IsVersion8()
        {
            String sExt = System.IO.Path.GetExtension(Global.gDateiname);
            // IsVersion8 is true for its own names or, through the fallback, for any name
            // IsVersion7 accepts.
            if (sExt == ".ab8" || sExt == ".aba8" || sExt == BanCoKonstanten.ARCHIV_BACKUP_EXTENSION)
                return true;
            if (sExt == ".alfdb8")
                return true;
            if (Global.gDateiname.IndexOf(".alfdb8") > -1)
                return true;
            return IsVersion7();
        }
        private Boolean IsVersion9()
        {
            String sExt = System.IO.Path.GetExtension(Global.gDateiname);
            // Same pattern one level up: own names first, then the version-8 chain.
            if (sExt == ".ab9" || sExt == ".aba9" || sExt == BanCoKonstanten.ARCHIV_BACKUP_EXTENSION)
                return true;
            if (sExt == ".alfdb9")
                return true;
            if (Global.gDateiname.IndexOf(".alfdb9") > -1)
                return true;
            return IsVersion8();
        }
        private Boolean IsVersion10()
        {
            String sExt = System.IO.Path.GetExtension(Global.gDateiname);
            // BanCoKonstanten.ARCHIV_BACKUP_EXTENSION is not tested here but still returns true
            // through the fallback chain, so every name known to versions 7 to 10 counts as
            // version 10.
            if (sExt == ".ab10" || sExt == ".aba10")
                return true;
            if (sExt == ".alfdb10")
                return true;
            if (Global.gDateiname.IndexOf(".alfdb10") > -1)
                return true;
            return IsVersion9();
        }

        /// <summary>
        /// entpackt eine Sicherungsdatei im selben Verzeichnis
        /// gibt die neue(!) Dateiendung in der Globalen Variable gDateiname
        /// </summary>
        /// <returns></returns>
        private Boolean UnzipFile()
        {
            // Names without the .zip extension pass through unchanged and count as success.
            if (System.IO.Path.GetExtension(Global.gDateiname) != ".zip")
                return true;
            else
            {
                // The archive is unpacked into its own folder, trying Unzip first and Extract as
                // the fallback.
                String sDir = System.IO.Path.GetDirectoryName(Global.gDateiname);
                if (Zippen.Unzip(Global.gDateiname, sDir) == false)
                {
                    if (Zippen.Extract(Global.gDateiname, sDir) == false)
                    {
                        MessageBox.Show("Konnte die Sicherungsdatei nicht extrahiert", "Daten wiederherstellen", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                }
                // so kann man von den einzelnen tabs auf das entpackte Verzeichnis zugreifen.
                Global.gDateiname = sDir + "\\" + System.IO.Path.GetFileNameWithoutExtension(Global.gDateiname);
                // gDateiname now drops only the .zip suffix, for example D:\Sich\data.ab10.zip
                // becomes D:\Sich\data.ab10, the name the caller opens next.
                return true;
            }
        }
        #endregion Private Procedures
    }
}
