/*
 * Keeps the state of the one logged-in session in static fields: user id and name, database path
 * and open connection, accounts, active account, categories and the four-eyes flags. Init runs the
 * login dialog and then pInitUser, which opens the normal or archive database, checks its version,
 * loads accounts, categories and settings, runs startup cleanups and starts the timers. Change,
 * Add and StartDemoDaten first call Logout, which stops the timers, saves balances, categories and
 * options, closes the connection and may write a backup, then overwrite the session fields and run
 * pInitUser again. FillKontoListe and RefreshKontoListe build and update the account list in the
 * left dock for the current page, and UserCanEdit and UserCanSend apply the four-eyes rule to
 * orders. UserId must be set before IsDemoDaten is read, and Db must be open before any query
 * runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Mibelix.Banco.Auswertung;
using Mibelix.Banco.Backup;
using Mibelix.Banco.Comm;
using Mibelix.Banco.Controls;
using Mibelix.Banco.DockControls;
using Mibelix.Banco.Db;
using Mibelix.Banco.Exe.Classes;
using Mibelix.Banco.Exe.DemoDaten;
using Mibelix.Banco.Exe.Forms;
using Mibelix.Banco.Exe.Pages;
using Mibelix.Banco.Login;
using Mibelix.Banco.Option;
using static Mibelix.Banco.Option.BralaLia;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Secure;
using Mibelix.Banco.WpfControls;
using System.Windows.Controls;
namespace Mibelix.Banco.Exe
{
    /// <summary>
    /// Every member is static, so there is only one session at a time; each login path overwrites
    /// these fields instead of creating new state.
    /// </summary>
    static class User
    {
        /// <summary>
        /// A UserId equal to this value marks the demo session: IsDemoDaten compares against it,
        /// and Logout only asks about backups for ids above 0 and below it.
        /// </summary>
        const int USERID_DEMO = 999;

        /// <summary>
        /// Full path of the user database, filled by the login dialogs (by ref or by assignment) or
        /// by StartDemoDaten; IsSqlServer reads its extension, so it must be set before that
        /// property is used.
        /// </summary>
        public static string DbPath;
        /// <summary>
        /// Shared connection for every query in this class; pInitUser opens it, Logout closes it
        /// and resets it to null, and the account list methods do nothing while it is null.
        /// </summary>
        public static Connection Db = null;
        /// <summary>
        /// 0 means no user is logged in; Logout's backup question is skipped for 0 as well as for
        /// the demo id.
        /// </summary>
        public static int UserId { get; set; } = 0;
        public static string UserName { get; set; }
        /// <summary>
        /// When true, WriteUserNameToDb leaves the Benutzer column in Optionen alone; Init sets it
        /// to false for demo data.
        /// </summary>
        public static bool IsDBOpenAllUser { get; set; }
        /// <summary>
        /// Replaced and loaded from Db on every pInitUser run.
        /// </summary>
        public static clsGlaeubigerID GID = null;
        /// <summary>
        /// When true, pInitUser opens ArchivPfad instead of DbPath, Logout does not save the
        /// options, and the window title shows the archive text.
        /// </summary>
        public static bool Archiv = false;
        /// <summary>
        /// Voller Pfad + Dateiname zu Archiv Datenbank
        /// </summary>
        public static string ArchivPfad;

        /// <summary>
        /// Mibelix.Banco.Exe.User.Logout() prüft diesen Wert als einzige Aktion, ob eine DB-Änderung zu speichern ist.
        /// </summary>
        public static bool DataChanged = false;
        /// <summary>
        /// Set by LoadUserSaveFlags together with SaveSend; both are forced on while the four-eyes
        /// rule is active.
        /// </summary>
        public static bool SaveBuch = false;
        public static bool SaveSend = false;

        /// <summary>
        /// Backing field of Is4AugenPrinzip; LoadUserSaveFlags recomputes it from the Daten table
        /// on every init.
        /// </summary>
        static bool mIs4Augen = false;
        /// <summary>
        /// Rebuilt by LadeKategorien on each init and saved to Db by Logout when SaveSalden is
        /// true.
        /// </summary>
        public static MibelixKategorien Kategorien = null;
        public static MibelixKostenstellen Kostenstellen = null;
        public static string AuszugRootPath;
        public static bool AuszugRelativ = false;
        /// <summary>
        /// Kept in step with AktivKonto by SetzeAktivesKonto and FillKonten; FillKontoListe selects
        /// this id in the dock list.
        /// </summary>
        public static int AktivKontoId = 0;
        public static string OptPath { get; set; }
        /// <summary>
        /// True while "all accounts" is selected: set by SetzeAktivesKonto for ids of 0 or less and
        /// by FillKontoListe when it selects the all entry.
        /// </summary>
        public static bool AlleKonten { get; set; }
        public static KontoDaten AktivKonto = null;
        /// <summary>
        /// Created once and only refilled by FillKonten, so other code may keep references to this
        /// instance across user changes.
        /// </summary>
        public static MibelixKonten Konten = new MibelixKonten();

        public static string LetzterAbrufDatum;
        public static string LetzterAbrufText;
        public static DateTime LastUmsDatum = new DateTime();
        public static int LastUmsId = 0;
        /// <summary>
        /// While set, Change asks whether to switch back and skips Logout; a successful Change
        /// clears it.
        /// </summary>
        public static bool IsRechteTest = false;
        /// <summary>
        /// Shortcut for the four-argument Init with no dock, panel or width.
        /// </summary>
        public static bool Init(MibelixRibbon ribbon)
        {
            return Init(ribbon, null, null, 0);
        }

        /// <summary>
        /// Returns false when the login is cancelled, when the update check asks to stop, or when
        /// the following demo or user initialisation fails; any exception is shown in a message box
        /// and also gives false.
        /// </summary>
        public static bool Init(MibelixRibbon ribbon, MibelixDock mainDock, System.Windows.Controls.StackPanel spDock, int colLeftWidth)
        {
            try
            {
                MibelixLogin login = new MibelixLogin();
                int id = 0;
                string nam = "";
                
                Log.Add("User.Init.Login");
                // DbPath is passed by ref, so after a successful login it already holds the
                // database the user picked, including the demo database.
                if (login.Login(ref id, ref nam, ref DbPath))     //DbPath bekommt hier den Pfad der gestarteten Datenbank, z.B. Beispieldaten
                {
                    AldaTraSettings.SetColors();

                    // UserId must be assigned before the next line, since IsDemoDaten compares
                    // UserId with the demo id.
                    UserId = id;
                    // Demo sessions always get false here, whatever the login's user record says.
                    if (IsDemoDaten) IsDBOpenAllUser = false;
                    else IsDBOpenAllUser = login.ActiveUser.IsAllDBUser;
                    
                    StartProgress(10);

                    Log.Add("Login erfolgreich: " + nam);

                    // A true result from the update check ends startup here, before UserName, the
                    // dock or the database are set up.
                    if (clsUpdate.UpdateCheck(false))
                    {
                        Log.Add("User.Init: UpdateCheck - Return false");
                        return false;
                    }

                    UserName = nam;      //Benutzername setzen
               

                    Log.Add("Init Dock");
                    // The dock is initialised on the main window's own panel before the grid rows
                    // are sized.
                    Global.MainWin.mainDock.Init(Global.MainWin.spDock);
                    Log.Add("Set Grid Height");

                    Global.SetRowAutoHeight();
                    // Both hint rows start collapsed; pInitUser shows the demo row again only when
                    // demo data is created.
                    Global.MainWin.rowDemoDaten.Height = new System.Windows.GridLength(0);   //DemoDaten ausblenden
                    Global.MainWin.rowArchivClose.Height = new System.Windows.GridLength(0); 

                    StartProgress(20);
                    // The demo path passes byMenu false, so StartDemoDaten skips Logout and keeps
                    // the id and name from the login; normal users go to pInitUser with automatic
                    // retrieval switched on.
                    if (IsDemoDaten)
                    {
                       return StartDemoDaten(ribbon, false);
                    }
                    else
                    {
                        return pInitUser(ribbon, false, true);
                    }
                }
                else
                {
                    Log.Add("Login = false");
                    return false;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "User.Init");
                return false;
            }
        }

        /// <summary>
        /// Expects the caller to have set Archiv and ArchivPfad beforehand; the archive hint row
        /// gets height 30 only while Archiv is true, and pInitUser runs without automatic
        /// retrieval.
        /// </summary>
        public static bool InitArchiv(MibelixRibbon ribbon)
        {
            try
            {
                Global.MainWin.rowDemoDaten.Height = new System.Windows.GridLength(0);   //DemoDaten ausblenden
                Global.MainWin.rowArchivClose.Height = new System.Windows.GridLength(Archiv ? 30 : 0);   //Archiv-Hinweis ein-/ausblenden
                return pInitUser(ribbon, false, false);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "User.InitArchiv");
                return false;
            }
        }

        /// <summary>
        /// Switches to another user through the login's change dialog; returns true only after
        /// pInitUser succeeds for the new user, and false on a refused right, a cancelled dialog or
        /// a declined return from a rights test.
        /// </summary>
        public static bool Change(MibelixRibbon ribbon)
        {
            int Id = 0;
            string Nam = "";
            string dbNam = "";
            string setNam = "";
            // Starts from whether the current session is the demo session and is handed to
            // ChangeUser unchanged, except in the rights-test case below.
            bool isDemo = IsDemoDaten;
            MibelixLogin login = new MibelixLogin();

            if (IsRechteTest)
            {
                if (System.Windows.MessageBox.Show("Möchten Sie zu Ihrem bisherigen Benutzer zurückwechseln?", "Rechte getestet", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question)
                    == System.Windows.MessageBoxResult.Yes)
                {
                    // Answering Yes passes true to ChangeUser; answering No ends Change with the
                    // current session untouched.
                    isDemo = true;
                }
                else
                {
                    return false;
                }
            }

            bool isCancel = false;

            // Users without the FktUserChange function stop here before any dialog is shown.
            if (!BralaLia.IsAllowed(BralaLia.mibelixFunctions.FktUserChange, true))
            {
                return false;
            }
            
            // The loop repeats only when pInitUser failed for the chosen user, so the dialog is
            // shown again until an init succeeds or the user cancels.
            do
            {
                if (login.ChangeUser(ref Id, ref Nam, ref dbNam, ref setNam, isDemo))
                {
                    // Logout is skipped during a rights test and on every retry after a failed
                    // init, so the previous session is logged out at most once per Change call.
                    if (!IsRechteTest && !isCancel)
                    {
                        Logout();
                    }

                    UserId = Id;
                    UserName = Nam;
                    DbPath = dbNam;
                    // The settings file must be switched before pInitUser, which reads rights and
                    // settings through BralaLia right at its start.
                    BralaLia.SettingsFile = setNam;

                    // Stops the dock from saving its layout during re-initialisation; it is
                    // cleared again only on success, after the heights are reloaded.
                    Global.MainWin.mainDock.DoNotSave = true;
                    if (pInitUser(ribbon, false, true))
                    {
                        Global.MainWin.mainDock.ReLoadHeight();
                        Global.MainWin.mainDock.DoNotSave = false;
                        IsRechteTest = false;
                        StartProgress(0);
                        return true;
                    }
                    else
                    {
                        StartProgress(0);
                        // Marks the failed init so the loop shows the dialog again and does not
                        // call Logout a second time.
                        isCancel = true;
                    }
                }
                else
                {
                    // Cancelling after a failed init closes the main window without questions,
                    // because the old session is already logged out and the new one did not start.
                    if (isCancel)
                    {
                        Global.MainWin.CloseSilently = true;
                        Global.MainWin.Close();
                    }
                    return false;
                }
            } while (isCancel);
            
            return false;
        }

        /// <summary>
        /// Closes the connection but leaves Db assigned, unlike Logout, which also sets it to null.
        /// </summary>
        public static void CloseDb()
        {
            Db.Close();
        }

	    /// <summary>
	    /// Returns the result of the login's delete dialog and does not change the session fields.
	    /// </summary>
	    public static bool Delete()
        {
            MibelixLogin login = new MibelixLogin();

            if (login.DeleteUser())
            {
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Non-admin users edit their rights through frmRechte for the current UserName; admins use
        /// the login's edit dialog, which may change id, name and DbPath; both refresh the title on
        /// success.
        /// </summary>
        public static bool Edit()
        {
            if (IsEingeschr)   //Benutzer mit Rechten //Admin immer Adminmodus
            {
                frmRechte frm = new frmRechte();
                if (frm.EditUser(UserName))
                {
                    SetMainWinTitle();
                    return true;
                }
                else
                    return false;
            }
            else
            {
                MibelixLogin login = new MibelixLogin();
                int id = 0;
                string nam = "";
                // Only the fields are updated here; the connection in Db stays as it was opened.
                if (login.EditUser(ref id, ref nam, ref DbPath))
                {
                    UserId = id;
                    UserName = nam;
                    SetMainWinTitle();
                    return true;
                }
                else
                    return false;
            }
        }

        /// <summary>
        /// On success the current session is logged out, the new user and its settings file take
        /// over, and the new user is initialised with automatic retrieval; Add returns true once
        /// the user was created, whatever pInitUser returns.
        /// </summary>
        public static bool Add(MibelixRibbon ribbon)
        {
            MibelixLogin login = new MibelixLogin();
            int id = 0;
            string nam = "";
            string dbNam = "";
            Log.Add("Benutzer neu");
            if (login.AddUser(ref id, ref nam, ref dbNam))
            {
                Log.Add("Benutzer angelegt -> Benutzer wechseln");
                Log.Add(nam + " / " + dbNam);
                Logout();

                UserId = id;
                UserName = nam;
                DbPath = dbNam;
                // The settings file comes from the login's active user, which AddUser is expected
                // to have set to the new user.
                BralaLia.SettingsFile = login.ActiveUser.IniFile;

                pInitUser(ribbon, false, true);
                StartProgress(0);
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Reads the Passwort column of the first Optionen row; it counts as a password only when
        /// the value is non-empty and differs from the fixed marker value compared below. Requires
        /// Db to be open.
        /// </summary>
        public static bool HasPassword
        {
            get
            {
                RecordSet rs = new RecordSet("SELECT * FROM Optionen", User.Db);
                string s = rs.GetValue("Passwort");
                bool ret = false;
                if (!String.IsNullOrEmpty(s))
                {
                    if (s != "HASH")
                    {
                        ret = true;
                    }
                }
                rs.Close();
                rs = null;
                return ret;
            }
        }

        /// <summary>
        /// True for every user who is not an admin.
        /// </summary>
        public static bool IsEingeschr
        {
            get
            {
                return !BralaLia.Rechte.IsAdmin;
            }
        }

        /// <summary>
        /// True only while UserId holds the demo id, so it changes the moment UserId is reassigned.
        /// </summary>
        public static bool IsDemoDaten
        {
            get
            {
                return UserId == USERID_DEMO;
            }
        }

        /// <summary>
        /// Decided only by the extension of DbPath; EndsWith is case-sensitive here, so a path
        /// ending in ".ALFSQL10" gives false.
        /// </summary>
        public static bool IsSqlServer
        {
            get { 
                if (DbPath.EndsWith(".alfsql10")) return true;
                else return false;
                  }
        }

        /// <summary>
        /// The steps run in this order: timers stop first so nothing writes during shutdown,
        /// balances, evaluation session and categories are saved while Db is still open, then the
        /// connection closes, then the backup question and backup run, and the options are written
        /// last. Passing false skips every save except backup and options.
        /// </summary>
        public static void Logout(bool SaveSalden = true)
        {
            Log.Add("Logout: Start");
            clsTimer.Stop();
            clsAutoImport.Stop();

            // Balances and the evaluation session are never saved for demo data.
            if (SaveSalden && !IsDemoDaten)
            {
                Log.Add("Logout: SaveSalden");
                clsDepotSaldo.SaveSalden();
            }
           
            Log.Add("Logout: Auswertung.SaveSitung");
            if ((Global.pageAusw != null)  && !IsDemoDaten && SaveSalden)
                Global.pageAusw.SaveSitzung();
            Log.Add("Logout: Kategorien.Save");
            // Kategorien.Save receives Db, so it must run before the connection is closed below.
            if (SaveSalden)
            {
                Kategorien.Save(Db);
            }

            if (Db != null)
            {
                Log.Add("CloseDB");
                Db.Close();
                Db = null;
                Log.Add("Logout: DB Closed");
            }

            // Only real users (ids 1 up to one below the demo id) get the one-time backup
            // question.
            if ((UserId > 0) && (UserId < USERID_DEMO))
            {
                // The question is asked once: automatic backup is switched on, a missing or
                // invalid backup folder is replaced by a default one, and the ask flag is cleared
                // afterwards whatever the answer.
                if (BralaLia.Flag.BackupAutoAsk)
                {
                    BralaLia.Flag.BackupAuto = true;

                    if (String.IsNullOrEmpty(BralaLia.Setting.PathBackup) || (!Directory.Exists(BralaLia.Setting.PathBackup)))
                    {
                        // The folder name is appended directly to Paths.CurUser, so that path
                        // needs a trailing separator for the backup folder to land inside it.
                        BralaLia.Setting.PathBackup = BralaLia.Paths.CurUser + "Backup";

                        if (!Directory.Exists(BralaLia.Setting.PathBackup))
                        {
                            Directory.CreateDirectory(BralaLia.Setting.PathBackup);
                        }
                    }
                    Log.Add("Logout: Backup Show MsgBox");
                    if (BralaLia.MsgBox("Beim Beenden von MIBELIX-BanCo werden von Ihrer Datenbank automatische Datensicherungen erstellt, wenn sich Daten geändert haben.\n\nMöchten Sie die Einstellungen dieser Datensicherung jetzt ändern?\n\nSie können diese später über 'Extras > Optionen' in der Menüleiste bearbeiten.", "Automatische Datensicherung",
                        System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.Yes)
                    {
                        Log.Add("User.Logout ShowOptions Datensicherung");
                        BralaLia.ShowOptions("Datensicherung");
                    }
                    BralaLia.SetFlag(BralaLia.mibelixFlags.BackupAutoAsk, false);
                }
            }

            // DataChanged is reset at the end of every pInitUser, so only changes made during the
            // session lead to an automatic backup; demo data is never backed up.
            if (DataChanged && !IsDemoDaten)
            {
                if (BralaLia.GetFlag(BralaLia.mibelixFlags.BackupAuto))
                {
                    Log.Add("MakeBackup");
                    MakeBackup();
                }
            }

            // Archive sessions do not write options, so looking at an archive leaves the stored
            // settings, such as LastPage, untouched.
            if (!Archiv)
            {
                Log.Add("Logout: OptionenSave");
                SaveOptionen();
            }
        }

        /// <summary>
        /// SQL Server databases go to MakeSQLBackup; file databases get a rotating copy in the
        /// backup folder. BackupIndex cycles through 0 to BackupAnz - 1: with BackupAnz 3 and index
        /// 2, the setting becomes 0 while this copy still goes to slot 2. Any error closes the
        /// progress dialog and offers to open the backup options.
        /// </summary>
        private static void MakeBackup()
        {
            string fnQuelle = "";
            string fnDest = "";
            MibelixProgress prgDlg = new MibelixProgress();
            try
            {
                if(IsSqlServer)
                {
                    MakeSQLBackup();
                    return;
                }

                string bkPath = BralaLia.GetFullPath(BralaLia.GetSetting(BralaLia.mibelixSettings.PathBackup));
                int bkIndex = MibelixProcs.StringToInt(BralaLia.GetSetting(BralaLia.mibelixSettings.BackupIndex));
                int bkAnz = MibelixProcs.StringToInt(BralaLia.GetSetting(BralaLia.mibelixSettings.BackupAnz));
                Log.Add("MakeBackup: Pfad = " + bkPath);
                // The stored index is advanced before the copy but the copy uses the old value in
                // bkIndex; with BackupAnz 0 or 1 the setting stays at 0, so every backup reuses
                // slot 0.
                if (bkIndex < bkAnz-1)
                    BralaLia.SetSetting(BralaLia.mibelixSettings.BackupIndex, (bkIndex + 1).ToString());
                else
                    BralaLia.SetSetting(BralaLia.mibelixSettings.BackupIndex, "0");
                
                // An empty backup path skips the copy without a message, although the index was
                // already advanced.
                if (bkPath != "")
                {
                    // A missing folder is created only if the user agrees; No or a failed create
                    // ends the backup without a copy.
                    if (!Directory.Exists(bkPath))
                    {
                        Log.Add("MakeBackup: Pfad existiert nicht");
                        if (BralaLia.MsgBox("Der Pfad für die automatischen Datensicherungen existiert nicht:" + Environment.NewLine +
                            bkPath + Environment.NewLine + Environment.NewLine + "Soll dieses Verzeichnis angelegt werden?",
                        System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question)
                        == System.Windows.MessageBoxResult.Yes)
                        {
                            try
                            {
                                Log.Add("MakeBackup: CreateDirectory");
                                Directory.CreateDirectory(bkPath);
                            }
                            catch (Exception ex)
                            {
                                Log.Add("MakeBackup: Error = " + ex.Message);
                                BralaLia.MsgBox("Fehler beim Erstellen des Verzeichnisses\n" + bkPath + Environment.NewLine + Environment.NewLine + ex.Message + Environment.NewLine + "\n" + "Erstellen Sie dieses Verzeichnis bitte manuell.");
                                return;
                            }
                        }
                        else
                            return;
                    }

                    if (Directory.Exists(bkPath))
                    {
                        Log.Add("MakeBackup: Backup erstellen");
                        prgDlg.Show("Backup", "Backup wird erstellt...", false);

                        fnQuelle = clsDb.DatenbankName(UserId);
                        string fn = Path.GetFileName(fnQuelle);
                        // Example: a source file named name.alfdb10 with bkIndex 2 is copied to
                        // name.alfdb10.BK2 inside bkPath.
                        fnDest = Path.Combine(bkPath, fn + ".BK" + bkIndex);

                        // File.Copy without the overwrite argument throws when the target exists,
                        // so the old copy in this slot is deleted first.
                        if (File.Exists(fnDest))
                        {
                            Log.Add("MakeBackup: Backup-Datei existiert - löschen");
                            File.Delete(fnDest);
                        }
                        Log.Add("MakeBackup: Backup-Datei: " + fnDest);
                        File.Copy(fnQuelle, fnDest);

                        prgDlg.Close();
                    }
                }
                prgDlg = null;
            }
            catch (Exception ex)
            {
                if (prgDlg != null)
                {
                    prgDlg.Close();
                    prgDlg = null;
                }

                if (System.Windows.MessageBox.Show("Beim Versuch, eine Datensicherung zu erstellen, trat folgender Fehler auf:" + Environment.NewLine +
                    ex.Message + Environment.NewLine + Environment.NewLine + "Möchten Sie den Pfad für die Datensicherung prüfen?",
                    "Datensicherung erstellen",
                    System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.Yes)
                {
                    if (BralaLia.ShowOptions("Datensicherung"))
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Runs only when a backup path is set and the configured count is above 0; the backup is
        /// done by constructing MibelixBackup in compressbackup mode and closing it, with no
        /// rotation in this method.
        /// </summary>
        private static void MakeSQLBackup()
        {
            Log.Add("Make SQL Backup");
            string bkPath = BralaLia.Setting.PathBackup;
            int bkAnz = MibelixProcs.StringToInt(BralaLia.Setting.BackupAnz);
            if (bkPath != "" & bkAnz > 0)
            {
                var bk = new MibelixBackup(eModus.compressbackup);
                bk.Close();
            }
        }

        /// <summary>
        /// Assigns a new connection for DbPath without closing the one already in Db.
        /// </summary>
        public static void OpenDb()
        {
            Db = clsSecure.OpenConnection(DbPath);
        }

        /// <summary>
        /// From the menu (byMenu true) this returns false if demo data is already open, otherwise
        /// logs out and sets the demo id and name. Every call then replaces the demo database with
        /// a fresh copy of the empty template, drops the old demo settings file and runs pInitUser
        /// without automatic retrieval; pInitUser then generates the demo data because IsDemoDaten
        /// is true. Returns true whatever pInitUser returns.
        /// </summary>
        public static bool StartDemoDaten(MibelixRibbon ribbon, bool byMenu)
        {
            if (byMenu)
            {
                if (IsDemoDaten)
                {
                    return false;
                }
                else
                {
                    Logout();
                }
                Db = null;
                UserId = USERID_DEMO;
                UserName = "(Demo-Daten)";
            }

            // The old demo database is deleted first because File.Copy without overwrite throws on
            // an existing target; each demo start therefore begins from the empty template.
            if (File.Exists(Global.PathAppData + "HbDatDemo.alfdb10"))
            {
                Log.Add("Demo-Datenbank löschen");
                File.Delete(Global.PathAppData + "HbDatDemo.alfdb10");
            }
            Log.Add("Demo-Datenbank kopieren");
            File.Copy(Global.PathFixData + "HbLeer10.new", Global.PathAppData + "HbDatDemo.alfdb10");
            DbPath = Global.PathAppData + "HbDatDemo.alfdb10";
   
            string setFn =  Global.PathAppData + "DemoDaten.aop10";
            // Deleting the previous settings file means each demo start loads settings without
            // anything left from the last demo session.
            if (File.Exists(setFn))
            {
                Log.Add("DemoDaten Einstellungen löschen");
                File.Delete(setFn);
            }
            BralaLia.SettingsFile =setFn;
            BralaLia.Serializer.LoginUser(setFn, BralaLia.Paths.Layouts);

            pInitUser(ribbon, false, false);
            StartProgress(0);
            return true;
        }

        /// <summary>
        /// Stores the title of the current page as LastPage, if there is one, before writing all
        /// settings.
        /// </summary>
        private static void SaveOptionen()
        {
            if (Global.CurrentPage != null)
                BralaLia.SetSetting(BralaLia.mibelixSettings.LastPage, Global.CurrentPage.Title);

            BralaLia.Serializer.Write();
        }

        /// <summary>
        /// Öffnet die Datenbank für das eingeloggte Konto
        /// </summary>
        private static bool pInitUser(MibelixRibbon ribbon, bool bRestart, bool bAutoAbruf)
        {
            // Order matters here: settings, ribbon and timer are set up before the database opens,
            // the version check runs before any other query, accounts are loaded before categories
            // because LadeKategorien checks the account count, and the timers start last. Returns
            // false when the database does not open, conversion is cancelled, a newer database is
            // refused, the SQL Server function is not allowed, or an exception occurs; the
            // exception is logged in full and shown.
            try
            {
                Log.Add("pInitUser: Start");
                // Die Anmeldung gleicht das StartDatum der Datenbank in die Lizenzdatei ab
                // (Procs.CommRegDatum): Global.Comm und die Freischaltung lesen sie danach neu.
                string lizenz = Global.Comm.Datum;
                BralaLia.IsAllowed(BralaLia.mibelixFunctions.Null);
                // M11 of the device transform is the horizontal scale factor, for example 1.0 at
                // 96 DPI and 1.25 at 120 DPI; the main window must already be shown, or the lookup
                // fails and the catch below returns false.
                Mibelix.Banco.Grids.Global.dpi = System.Windows.PresentationSource.FromVisual(Global.MainWin).CompositionTarget.TransformToDevice.M11;
                AldaTraSettings.SetGridFontSize(BralaLia.Serializer.CurUser.Option.Setting.GridFontSize);
                Log.Add("Grid.dpi = " + Mibelix.Banco.Grids.Global.dpi.ToString());

                Log.Add("Ribbon LoadSettings");
                ribbon.LoadSettings();
                Global.MainWin.RefreshLayout(false);

                clsTimer.Init();

                StartProgress(30);

                SetMainWinTitle();

                Log.Add("InitUser: OpenDb");
                Log.Add("InitUser: Benutzer=" + UserName);

                // The transactions and overview pages are rebuilt for the new database: the
                // overview page is recreated, the transactions grid is told to reload its columns,
                // and the page reference is dropped.
                clsPages.Refresh(BralaLia.mibelixPages.PgUmsaetze);
                clsPages.pgUebersicht = null;
                clsPages.pgUebersicht = new pageUebersicht();

                if (clsPages.pgUmsaetze != null)
                {
                    if (clsPages.pgUmsaetze.grdUms != null)
                    {
                        clsPages.pgUmsaetze.grdUms.ReloadColumns = true;
                    }   
                }

                clsPages.pgUmsaetze = null;

                // The archive path opens ArchivPfad and skips CleanOptions, the user name write,
                // the version check and demo generation.
                if (Archiv)
                {
                    Log.Add("InitUser: Archiv=" + ArchivPfad);
                    Db = null;
                    Db = clsSecure.OpenConnection(ArchivPfad);
                    // A null connection or a state other than 1 ends the init with false; the log
                    // text for the same check below calls this "not open".
                    if (Db ==null || (Db.State() != 1))
                    {
                        return false;
                    }
                }
                else
                {
                    Log.Add("InitUser: CleanOptions");
                    clsSerialize.CleanOptions();
                    Global.MainWin.rowArchivClose.Height = new System.Windows.GridLength(0);
                    Log.Add("InitUser: DB=" + DbPath);
                    Db = null;
                    Db = clsSecure.OpenConnection(DbPath);
                    StartProgress(40);
                    if (Db ==null || (Db.State() !=1))
                    {
                        Log.Add("InitUser: Db == null or not open");
                        return false;
                    }

                    // Reads the version before anything else queries the tables and may also write
                    // the current user name into Optionen.
                    int curDBVers = WriteUserNameToDb();
                    Log.Add("InitUser: DBVersion=" + curDBVers.ToString());

                    // Versions below 1000 are converted first; a cancelled conversion returns
                    // false and, per the comment, the application closes.
                    if (curDBVers < 1000)
                    {
                        if (!clsDbConvert.Convert(curDBVers))
                        {
                            Log.Add("InitUser: Convert cancel");
                            return false;     //Anwendung wird geschlossen!!
                        }
                    }
                    else if (curDBVers > 1000)
                    {
                        Log.Add("DbVersoin aktueller als Programm");
                        string dbver = curDBVers.ToString();
                        // Formats the version for the message: 1012 has four digits and becomes
                        // "10.1.2"; values with more digits are shown unformatted.
                        if (dbver.Length == 3)
                        {
                          dbver = dbver.Substring(0, 1) + "." + dbver.Substring(1, 1) + "." + dbver.Substring(2, 1);
                        }
                        else if (dbver.Length == 4)
                        {
                            dbver = dbver.Substring(0, 2) + "." + dbver.Substring(2, 1) + "." + dbver.Substring(3, 1);
                        }
                        dbver = "Bitte aktualisieren Sie " + BralaLia.GetSetting(BralaLia.mibelixSettings.PrgName) + " auf Version " + dbver + " oder höher!";

                        // Answering No stops the start; Yes continues with the newer database.
                        if (System.Windows.MessageBox.Show("Die Datenbank-Version ist aktueller als Ihre Programm-Version. Dies kann zu Problemen führen." + Environment.NewLine + Environment.NewLine + dbver + Environment.NewLine + Environment.NewLine + "Möchten Sie das Programm trotzdem starten?", "Programm nicht aktuell", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Warning) == System.Windows.MessageBoxResult.No)
                        {
                            Log.Add("Start wegen DB-Version abbrechen");
                            return false;
                        }
                    }

                    // Demo data: categories are created, the standard rules imported, demo records
                    // generated and the four-eyes opt-out row written, so the demo starts without
                    // the four-eyes rule; the demo hint row is shown.
                    if (IsDemoDaten)
                    {
                        Log.Add("InitUser: Demo-Daten erzeugen");

                        Kategorien = new MibelixKategorien(User.Db);
                        clsRegeln.ImportRegelnStd(true);
                        DemoDaten.DemoDaten.ErzeugeDemoDaten();
                        FirstInit4Augen();
                        Global.MainWin.rowDemoDaten.Height = new System.Windows.GridLength(30);     //DemoDaten einblenden    
                    }
                    else
                    {
                        Global.MainWin.rowDemoDaten.Height = new System.Windows.GridLength(0);     //DemoDaten ausblenden    
                    }
                }

                // Runs for archive and normal databases alike, using the settings of the logged-in
                // user.
                CheckManualBackup();

                if (Global.pageAusw != null)
                {
                    Log.Add("InitUser: Auswertung.Clear");
                    Global.pageAusw.Clear();
                }

                Log.Add("InitUser: Lade Konten");
                StartProgress(50);
                // Loaded before LadeKategorien, which uses the account count to decide whether to
                // import the standard rules.
                FillKonten();

                Log.Add("InitUser: Anzahl Konten: " + User.Konten.Count.ToString());
                Log.Add("InitUser: Lade Kategorien");
                LadeKategorien();
                
                Log.Add("InitUser: LadeKostenstellen");
                frmKostenstellen.LadeKostenstellen();

                clsAuswertung.gListAusw = new List<AuswData>();

                // Restores the saved active account: a saved id of 0 or less selects all accounts,
                // an unknown id leaves the account FillKonten picked, and the first account is
                // used only if AktivKonto is still null.
                if (Konten.Count > 0)
                {
                    SetzeAktivesKonto(MibelixProcs.StringToInt(BralaLia.GetSetting(BralaLia.mibelixSettings.AktivKontoID)));
                    if (AktivKonto == null)
                    {
                        AktivKonto = Konten.Items[0];             //erstes Konto ausgewählt
                        AktivKontoId = AktivKonto.KontoID;
                    }
                }


                Log.Add("InitUser: Lade GID");
                GID = new clsGlaeubigerID();
                GID.Load(Db);

                Log.Add("InitUser: FarbenLesen");
                frmFarben.LeseFarben();

                Log.Add("InitUser: CommSaveMail");
                clsComm.SaveMail();

                StartProgress(60);

                Log.Add("InitUser: NeueAuftraegeOK");
                clsGVs.NeueAuftraegeOK(true);

                Log.Add("InitUser: DeleteOldAuftr");
                clsDb.DeleteOldAuftraege();
                clsDb.DeleteOldSEPATermin();

                Log.Add("InitUser: DeleteLeerSammelauftraege");
                clsSammel.DeleteLeerSammelauftraege();

                // Reset after the startup cleanups above, so only changes made later in the
                // session lead Logout to write an automatic backup.
                DataChanged = false;

                Log.Add("InitUser: DatenLetzterAbrufLoad");
                clsDb.DatenLetzterAbrufLoad();

                Log.Add("InitUser: LoadUserSaveFlags");
                // Needs the open Db and the communication state; it also sets the window title
                // again once the four-eyes flag is known.
                LoadUserSaveFlags();

                Log.Add("InitUser: UmsVorschau.LoadSettings");
                clsUmsVorschau.LoadSettings();

                Log.Add("InitUser: Zahlform.ClearOffene");
                clsOffeneZahlung.Clear();

                Log.Add("InitUser: UmsBelegRootLesen");
                clsUms.UmsBelegRootLesen();
                Log.Add("InitUser: AuszugRootLesen");
                clsAuszug.AuszugRootLesen();
                Log.Add("InitUser: RefreshMenu");
                Global.MainWin.mainMenu.RefreshMenu();

                StartProgress(70);

                Global.MainWin.FirstPage();
                Log.Add("InitUser: CheckKeinKonto");
                    
                // When the automatic setup for a database without accounts starts, the due-plan
                // check and the automatic retrieval are both skipped.
                if (clsHbSubs.CheckKeinKonto())
                {
                    Log.Add("InitUser: Automatische Einrichtung wurde gestartet");
                }
                else
                {
                    Log.Add("InitUser: CheckPlanFällig");
                    CheckPlanEingangFaellig();
                    if (bAutoAbruf)
                    {
                        Log.Add("InitUser: AutoAbruf");
                        clsSend.AutoAbruf();
                    }
                }
                Log.Add("InitUser: Check IsSQLServer");
                // On SQL Server databases a missing FktSQLServer function fails the whole init
                // after everything has loaded; the timers are then not started.
                ribbon.SetSQLServer(IsSqlServer);
                if (IsSqlServer)
                {
                    clsCounter.AddFuncCount("SQS");
                    if (!BralaLia.IsAllowed(BralaLia.mibelixFunctions.FktSQLServer, true))
                    {
                        System.Windows.MessageBox.Show("Sie können Ihre Datenbank über 'Verwalten > Benutzer > Ändern' bei Bedarf wieder auf eine Standard-Datenbank umstellen.");
                        return false;
                    }
                }

                Log.Add("InitUser: AktualisiereAnzeige");
                clsAnzeige.AktualisiereAnzeige(true);

                clsAutoImport.CheckAutoImportAtStart();

                // Started last; Logout stops it again before anything is saved.
                clsTimer.Start();

                Log.Add("InitUser: Finished");
                Log.Add("");

                return true;
            }
            catch (Exception ex)
            {
                Log.Add("pInitUser: Exception: " + ex.ToString());
                System.Windows.MessageBox.Show(ex.Message, "User.InitUser");
                return false;
            }
        }

        /// <summary>
        /// Two or fewer categories count as none; standard rules and the four-eyes opt-out row are
        /// added only when there are no accounts either, which marks a fresh database. The "last
        /// used" data is rebuilt for demo data and after a conversion from a version below 1000.
        /// </summary>
        private static void LadeKategorien()
        {
            Kategorien = new MibelixKategorien(User.Db);

            if (Kategorien.Items.Count <= 2)
            {
                Log.Add("InitUser: Keine Kategorien vorhanden");

                if (User.Konten.Count == 0)
                {
                    Log.Add("InitUser: Standard-Kategorien und Regeln einlesen");
                    clsRegeln.ImportRegelnStd(true);
                    FirstInit4Augen();
                }
            }

            //Zuletzt bestimmen während Datenbankkonvertierung vorher keine Datensätze definiert waren
            if (IsDemoDaten || (clsDbConvert.DidConvert && clsDbConvert.OldDbVersion < 1000))
            {
                Log.Add("LadeKategorien: Zuletzt bestimmen");

                clsDbConvert.KategorienZuletzt10();
                
                Log.Add("LadeKategorien: Zuletzt bestimmen fertig");

            }
        }

        /// <summary>
        /// Reads Version from the first Optionen row and returns it in every case. The Benutzer
        /// column is written only for admins on databases not opened for all users, and only when
        /// it differs, so an unchanged name causes no update.
        /// </summary>
        private static int WriteUserNameToDb()
        {
            RecordSet rs = new RecordSet("SELECT * FROM Optionen", User.Db);
            int curVers = rs.GetLong("Version");

            if (!IsDBOpenAllUser && !IsEingeschr)
            {
                //Benutzername hier setzen
                if (rs.GetValue("Benutzer") != UserName)
                {
                    rs.SetValue("Benutzer", UserName);
                    rs.Update();
                }
            }
            rs.Close();
            return curVers;
        }

        
        /// <summary>
        /// Skipped for demo data, without the FktAutoPlan function, or when the CheckPlanEingang
        /// flag is off. A planned income entry is due when its execution date is non-empty, lies
        /// before today and its status is not bstOK; the first due entry sets prfFaellich and ends
        /// the scan.
        /// </summary>
        private static void CheckPlanEingangFaellig()
        {
            bool prfFaellich = false;
            bool nurStorno = false;

            if (IsDemoDaten) return;
            if (!BralaLia.IsAllowed(BralaLia.mibelixFunctions.FktAutoPlan, false)) return;

            if (BralaLia.GetFlag(BralaLia.mibelixFlags.CheckPlanEingang))
            {
                RecordSet rsPlan = new RecordSet("SELECT * FROM Bestand WHERE Typ = " + (int)mibelixBestandTyp.ktoPlanEingang, User.Db);
                if (rsPlan.State() == 1)
                {
                    rsPlan.MoveFirst();
                    if (!rsPlan.EOF)
                    {
                        //prüfen, ob fällig ....
                        while (!rsPlan.EOF)
                        {
                            string ausfDatum = rsPlan.GetValue("AusfDatum"); 
                            DateTime dtAusfDat = MibelixProcs.ConvHbci2Date(ausfDatum);
                            if (dtAusfDat < DateTime.Today && ausfDatum != "" && rsPlan.GetLong("Status") != (int)mibelixBestStatus.bstOK)
                            {
                               if (nurStorno)
                                {
                                    if (rsPlan.GetLong("Flags") != (int)mibelixBestandFlag.NurStorno)
                                    {
                                        prfFaellich = true;
                                    }
                                }
                               else
                                {
                                    prfFaellich = true;
                                    // After the break rsPlan still points at the due entry, and
                                    // the form receives the record set in that position.
                                    break;
                                }
                            }
                            rsPlan.MoveNext();
                        }

                        if (prfFaellich)
                        {
                            // Loads income bookings dated after today minus 60 days, compared as
                            // strings in the format ConvDate2Hbci produces, sorted by account and
                            // booking id for the plan form.
                            RecordSet rsUms = new RecordSet("SELECT * FROM Umsätze WHERE Buchungsdatum > '" + MibelixProcs.ConvDate2Hbci(DateTime.Today.AddDays(-60)) +
                                //Nur Einnahmen:
                                "' AND Einnahme = 1 ORDER BY KontoID, BuchungsID", User.Db);
                            if (rsUms.State() == 1)
                            {
                                rsUms.MoveFirst();
                                frmPlanEingang frm = new frmPlanEingang();
                                frm.Owner = Global.MainWin;
                                frm.rsUms = rsUms;
                                frm.rsPlan = rsPlan;
                                frm.Faellig = true;
                                // The form is modal, so both record sets stay open until it closes
                                // and are closed here afterwards.
                                frm.ShowDialog();
                                frm.rsUms = null;
                                frm.rsPlan = null;
                            }
                            rsUms.Close();
                            rsUms = null;
                        }
                    }
                    rsPlan.Close();
                    rsPlan = null;
                }
            }
        }

        /// <summary>
        /// BackupWarn holds the warning interval in days; 0 disables the check. BackupManLast must
        /// have 8 characters, otherwise today's date is stored as the starting point, so the first
        /// warning can only come after the interval has passed.
        /// </summary>
        private static void CheckManualBackup()
        {
            Log.Add("CheckManualBackup: Start");
            string x = BralaLia.GetSetting(BralaLia.mibelixSettings.BackupWarn);
            Log.Add("CheckManualBackup: BackupWarn = " + x);
            int y = MibelixProcs.StringToInt(x);
            Log.Add("CheckManualBackup: x = " + y.ToString());
            if (y > 0)
            {
                x = BralaLia.GetSetting(BralaLia.mibelixSettings.BackupManLast);
                Log.Add("CheckManualBackup: BackupManLast = " + x);
                if (x.Length == 8)
                {
                    DateTime manLast = MibelixProcs.ConvHbci2Date(x);
                    // Turns the BackupWarn flag on whenever a valid last-backup date is present.
                    if (!BralaLia.Flag.BackupWarn)
                    {
                        BralaLia.Flag.BackupWarn = true;
                    }
                    // prüfen, wenn letzte Sicherung > x Tage ...
                    if ((DateTime.Today - manLast).Days > y)
                    {
                        Log.Add("CheckManualBackup: ShowMsg Tage " + y.ToString());
                        if (BralaLia.MsgBox("Sie haben für diese Datenbank seit über " + y.ToString() + " Tagen keine manuelle Datensicherung angelegt."
                            + Environment.NewLine + "Möchten Sie die manuelle Datensicherung jetzt starten?",
                            "Datensicherung", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question, BralaLia.mibelixFlags.BackupManualWarn) == System.Windows.MessageBoxResult.Yes)
                        {
                            Log.Add("CheckManualBackup: DoBackup");
                            Global.MainWin.DoBackup(eModus.Manuell);
                        }

                        // When the user switched the warning off through the message box, the
                        // interval is set to "0" so later starts skip the check, and a hint says
                        // where to switch it back on.
                        if (!BralaLia.GetFlag(BralaLia.mibelixFlags.BackupManualWarn))
                        {
                            Log.Add("CheckManualBackup: ClearFlag");
                            BralaLia.SetSetting(BralaLia.mibelixSettings.BackupWarn, "0");

                            BralaLia.MsgBox("Sie können diese Warnung über\n'Extras' > 'Optionen' > 'Datensicherung'\nwieder aktivieren." +
                                Environment.NewLine + "Dort können Sie auch die Anzahl der Tage einstellen, nach denen jeweils eine Warnung erfolgt.", "Datensicherung");
                        }
                    }
                }
                else
                {
                    x = MibelixProcs.TodayHbci();
                    Log.Add("CheckManualBackup: SetDate " + x);
                    BralaLia.SetSetting(BralaLia.mibelixSettings.BackupManLast, x);
                }
            }
        }

        /// <summary>
        /// An id of 0 or less selects all accounts and leaves AktivKonto and AktivKontoId as they
        /// are.
        /// </summary>
        public static void SetzeAktivesKonto(int KontoID)
        {
            if (KontoID <= 0)
            {
                AlleKonten = true;
            }
            else
            {
                KontoDaten kto = User.Konten.ItemByID(KontoID);
                SetzeAktivesKonto(kto);
            }
        }

        /// <summary>
        /// Clears AlleKonten even when kto is null; a real account is written to the session
        /// fields, to Konten and to the AktivKontoID setting that pInitUser restores on the next
        /// start.
        /// </summary>
        public static void SetzeAktivesKonto(KontoDaten kto)
        {
            AlleKonten = false;
            if (kto != null)
            {
                AktivKonto = kto;
                AktivKontoId = kto.KontoID;
                Konten.AktivKontoID = kto.KontoID;
                BralaLia.Setting.AktivKontoID = AktivKontoId.ToString();
            }
        }

        /// <summary>
        /// Selections that are not KontoDaten are ignored; valid ones go through the id overload.
        /// </summary>
        public static void SetzeAktivesKonto(Controls.MibelixComboBox cbo)
        {
            KontoDaten kto = cbo.SelectedItem as KontoDaten;
            if (kto != null)
            {
                SetzeAktivesKonto(kto.KontoID);
            }
        }



        /// <summary>
        /// "kein Saldo" when there is no active account or its balance is blank, an empty string
        /// when the user lacks AnzeigenSaldo for the account, otherwise currency and formatted
        /// amount, with the balance date added when SaldoStand is set.
        /// </summary>
        public static string SaldoString
        {
            get
            {
                if (AktivKonto == null || String.IsNullOrWhiteSpace(AktivKonto.Saldo))
                {
                    return "kein Saldo";
                }
                else if (BralaLia.Rechte.HasRight(BralaLia.mibelixRights.AnzeigenSaldo, AktivKontoId))
                {
                    if (String.IsNullOrWhiteSpace(AktivKonto.SaldoStand))
                    {
                        return "Saldo " + AktivKonto.KontoWährung + " " + MibelixProcs.FormatBetragOut(AktivKonto.Saldo);
                    }
                    else
                    {
                        return "Saldo vom " + MibelixProcs.ConvHbci2DateString(AktivKonto.SaldoStand) + " " +AktivKonto.KontoWährung + " " + MibelixProcs.FormatBetragOut(AktivKonto.Saldo);
                    }
                }
                else
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// With the FktAllUsers function every account type is loaded using UserName, otherwise the
        /// default fill runs. The current AktivKontoId is kept if it is still present; otherwise
        /// the first account becomes active, and an empty list leaves AktivKonto null.
        /// </summary>
        public static void FillKonten()
        {
            if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.FktAllUsers, false))
            {
                Konten.Fill(User.Db, mibelixKontoTyp.ktAlle, UserName);
            }
            else
            {
                Konten.Fill(User.Db);
            }

            AktivKonto = Konten.ItemByID(AktivKontoId);
            if (AktivKonto == null)
            {
                if (Konten.Count > 0)
                {
                    AktivKonto = Konten.Items[0];             //erstes Konto ausgewählt
                    AktivKontoId = AktivKonto.KontoID;
                }
            }

            clsPages.Refresh(BralaLia.mibelixPages.PgUmsaetze);
        }


        /// <summary>
        /// Erstellt Kontoliste auf Linken Dock mit ALLgemein oder Bankkonten und ALLE
        /// </summary>
        public static void FillKontoListe(MibelixKontoListe ktoListe, BralaLia.mibelixPages page, bool SelectAlleKonten)
        {
            // Each page chooses an account type mask, whether an "all accounts" entry is offered
            // (isAlle or isBankKonto), and optionally a query whose rows per account are counted
            // next to the account name.
            bool hasTxt = false;
            // Pages not listed in the switch keep this mask, which lets any type with a bit in the
            // low 24 bits pass the test below.
            mibelixKontoTyp showKontoTyp = (mibelixKontoTyp)0xFFFFFF;
            RecordSet rs = null;

            int cnt = 0;

            bool isAlle = false;
            bool isBankKonto = false;

           
            // Without an open database the list is left unchanged.
            if (Db==null)
            {
                return ;
            }
            else
            {
                bool isShowIcon = BralaLia.Flag.AnzKontenIcon;
                bool isShowSaldo= BralaLia.Flag.AnzKontenSaldo;

                ktoListe.Clear();

                switch (page)
                {
                    case BralaLia.mibelixPages.PgAufträge:
                    case BralaLia.mibelixPages.PgAuftrEinzel:
                    case BralaLia.mibelixPages.PgAuftrMehrfach:
                        isAlle = true;
                        rs = new RecordSet("SELECT Typ, KontoID FROM Aufträge where Typ = " + ((int)clsAuftrag.mibelixGVTyp.typAuftrag).ToString(), Db);
                        if (rs.RecordCount > 0) hasTxt = true;
                        break;
                    case BralaLia.mibelixPages.PgUmsaetze:
                        rs = new RecordSet("SELECT Lesestatus, KontoID FROM Umsätze where LeseStatus <> " + ((int)mibelixUmsLesen.none).ToString(), Db);
                        if (rs.RecordCount > 0)
                        {
                            hasTxt = true;
                        }
                        break;
                    case BralaLia.mibelixPages.PgUmsaetz7:
                    case BralaLia.mibelixPages.PgUmsDelegiert:
                        isBankKonto = true;
                        showKontoTyp = mibelixKontoTyp.ktKonto | mibelixKontoTyp.ktBank | mibelixKontoTyp.ktCredit | mibelixKontoTyp.ktBargeld;
                        rs = new RecordSet("SELECT Lesestatus, KontoID FROM Umsätze where LeseStatus <> " + ((int)mibelixUmsLesen.none).ToString(), Db);
                        if (rs.RecordCount > 0)
                        {
                            hasTxt = true;
                        }
                        break;
                    case BralaLia.mibelixPages.PgProtokoll:
                        if (clsUmsVorschau.Settings.AlleKontenStandard)
                        {   
                            isAlle = true;
                        }
                        else
                        {
                            isBankKonto = true;
                        }
                        break;

                    case BralaLia.mibelixPages.PgZahlungsform:
                        showKontoTyp = mibelixKontoTyp.ktKonto | mibelixKontoTyp.ktBank;
                        break;

                    case BralaLia.mibelixPages.PgAuszuege:
                        showKontoTyp = mibelixKontoTyp.ktKonto | mibelixKontoTyp.ktBank | mibelixKontoTyp.ktSparen;
                        rs = new RecordSet("SELECT Flags, KontoID FROM Auszüge where Flags = " + ((int)mibelixAuszugLoadFlag.Lesevorgang).ToString(), Db);
                        break;
                    case BralaLia.mibelixPages.PgTermEinzel:
                    case BralaLia.mibelixPages.PgTermMehrfach:
                    case BralaLia.mibelixPages.PgTermReiter:
                        showKontoTyp = mibelixKontoTyp.ktSparen | mibelixKontoTyp.ktFremd;
                        break;				
                    case BralaLia.mibelixPages.PgUmsSuche:
                        showKontoTyp = mibelixKontoTyp.ktKonto;
                        break;

                    case BralaLia.mibelixPages.PgBudgetlauf:
                        showKontoTyp = mibelixKontoTyp.ktKonto;
                        break;

                    case BralaLia.mibelixPages.PgVertraege:
                    case BralaLia.mibelixPages.PgVertrNeu:
                    case BralaLia.mibelixPages.PgVertrAend:
                        isBankKonto = true;
                        showKontoTyp = mibelixKontoTyp.ktKonto | mibelixKontoTyp.ktBank | mibelixKontoTyp.ktCredit;
                        break;	

                    case BralaLia.mibelixPages.PgBestand:
                        isAlle = true;
                        showKontoTyp = mibelixKontoTyp.ktDepot;
                        break;
                    case BralaLia.mibelixPages.PgKontoauszug:
                        isAlle = true;
                        showKontoTyp = mibelixKontoTyp.ktKonto | mibelixKontoTyp.ktBank;
                        rs = new RecordSet("SELECT Kennung, Turnus, KontoID FROM Sammelaufträge where (Kennung = 'HKSUB' OR Kennung = 'HKCCM' or Kennung = 'HKCME' or Kennung = 'HKSLA' OR Kennung = 'HKDME' or Kennung = 'HKBME'  OR Kennung = 'HKDMC') AND Status = " + ((int)clsSammel.eStatus.Fehler).ToString() + " AND Turnus = 0", Db);
                        break;

                    case BralaLia.mibelixPages.PgUmsaetzeMulti:
                        showKontoTyp = mibelixKontoTyp.ktSparen | mibelixKontoTyp.ktFremd;
                        isAlle = true;
                        break; 
                }

                if (rs != null)
                {
                    if (rs.RecordCount > 0) hasTxt = true;
                }
                // With exactly one account no "all accounts" entry is selected.
                if (Konten.Count == 1) isAlle = false;

                foreach (KontoDaten dt in Konten.Items)
                {
                    System.Windows.Media.ImageSource img = null;
                    if (isShowIcon)
                    {
                        // Accounts after the first 500 get no icon.
                        if (cnt < 500)    //maximal 500, sonst Speicherprobleme ...
                        {
                            img = Global.Images.KontoIconByName(dt.Icon).Image;
                        }
                    }
                    cnt++;

                     string saldoWährung = "";
                        if (isShowSaldo)
                        {
                            if (BralaLia.Rechte.HasRight(BralaLia.mibelixRights.AnzeigenSaldo, dt.KontoID))
                            {
                                if (!String.IsNullOrWhiteSpace(dt.Saldo))
                                {
                                    saldoWährung = MibelixProcs.FormatBetragOut(dt.Saldo) + " " + dt.KontoWährung;
                                }
                            }
                        }

                     bool isText = false;
                     string KontoN = dt.ToString();
                        if (hasTxt)
                        {
                            // The filter limits the record set to one account, so RecordCount is
                            // that account's count: three open rows for an account give "name (3)"
                            // and bold text.
                            rs.Filter("KontoID = " + dt.KontoID.ToString());
                            int anzByKonto = rs.RecordCount;
                            if (anzByKonto > 0)
                            {
                                KontoN = KontoN + " (" +  anzByKonto.ToString() + ")";
                                isText = true;
                            }
                        }



                        // Every account is passed to Add; isAdd carries whether it matches the
                        // page's type mask and, for some pages, the page-specific right.
                        bool isAdd = (dt.KontoTyp & showKontoTyp) != 0;
                        if (isAdd)
                        {
                            if (page == BralaLia.mibelixPages.PgZahlungsform)
                            {
                                // Payment-type page: bank accounts or payment accounts, and only
                                // with the VersendenAuftrag right.
                                isAdd = (dt.KontoTyp == mibelixKontoTyp.ktBank || dt.IsZahlKonto) &&
                                        BralaLia.Rechte.HasRight(BralaLia.mibelixRights.VersendenAuftrag, dt.KontoID);
                            }
                            else if (page == BralaLia.mibelixPages.PgKontoauszug)
                            {
                                // Statement page: collective-order accounts or bank accounts,
                                // again only with the VersendenAuftrag right.
                                isAdd = (dt.IsSammelKonto || dt.KontoTyp == mibelixKontoTyp.ktBank) &&
                                        BralaLia.Rechte.HasRight(BralaLia.mibelixRights.VersendenAuftrag, dt.KontoID);
                            }
                            else if (page == BralaLia.mibelixPages.PgUmsaetz7 ||
                                     page == BralaLia.mibelixPages.PgUmsDelegiert ||
                                     page == BralaLia.mibelixPages.PgProtokoll)
                            {
                                isAdd = (BralaLia.Rechte.HasRight(BralaLia.mibelixRights.ErledigteAuftraege, dt.KontoID));
                            }
                        }

                    ktoListe.Add(KontoN, saldoWährung, dt.KontoID, img, "", dt.IBAN, isText, isAdd);
                }

                // The "all accounts" entry with its icon is offered when the page set isAlle or
                // isBankKonto.
                ktoListe.Show(BralaLia.Flag.AnzKontenNeuLink, isAlle || isBankKonto, Global.Images.IconByName("alle_banken").Image);

                // "All accounts" is selected only when the page offers it and the caller asks;
                // otherwise the active account is selected.
                if (isAlle && SelectAlleKonten)
                {
                    ktoListe.KontoID = 0;
                    AlleKonten = true;
                }
                else
                {
                    ktoListe.KontoID = AktivKontoId;
                }
            }
        }

        /// <summary>
        /// Does nothing while the dock does not show balances.
        /// </summary>
        public static void RefreshKontoListeSaldo()
        {
            if (BralaLia.Flag.AnzKontenSaldo)
            {
                RefreshKontoListe(true);
            }
        }

        /// <summary>
        /// Updates the entries already in the dock list in place (name with count, bold state and,
        /// if asked, balance) with the same per-page queries as FillKontoListe, without rebuilding
        /// the list. Global.CurrentPage must be set, since it is read before the database check.
        /// </summary>
        public static void RefreshKontoListe(bool RefreshSaldo = false)
        {
            bool hasTxt = false;
            RecordSet rs = null;
            MibelixKontoListe ktoListe = Global.MainWin.ktoListe;
            BralaLia.mibelixPages page = Global.CurrentPage.Page;

            if (Db == null)
            {
            }
            else
            {


                switch (page)
                {
                    case BralaLia.mibelixPages.PgAufträge:
                    case BralaLia.mibelixPages.PgAuftrEinzel:
                    case BralaLia.mibelixPages.PgAuftrMehrfach:
                        rs = new RecordSet("SELECT Typ, KontoID FROM Aufträge where Typ = " + ((int)clsAuftrag.mibelixGVTyp.typAuftrag).ToString(), Db);
                        if (rs.RecordCount > 0) hasTxt = true;
                        break;
                    case BralaLia.mibelixPages.PgUmsaetze:
                        rs = new RecordSet("SELECT Lesestatus, KontoID FROM Umsätze where LeseStatus <> " + ((int)mibelixUmsLesen.none).ToString(), Db);
                        if (rs.RecordCount > 0) hasTxt = true;
                        break;
                    case BralaLia.mibelixPages.PgUmsaetz7:
                    case BralaLia.mibelixPages.PgUmsDelegiert:
                        rs = new RecordSet("SELECT Lesestatus, KontoID FROM Umsätze where LeseStatus <> " + ((int)mibelixUmsLesen.none).ToString(), Db);
                        if (rs.RecordCount > 0) hasTxt = true;
                        break;
                    case BralaLia.mibelixPages.PgProtokoll:
                        break;

                    case BralaLia.mibelixPages.PgZahlungsform:
                        break;

                    case BralaLia.mibelixPages.PgAuszuege:
                        rs = new RecordSet("SELECT Flags, KontoID FROM Auszüge where Flags = " + ((int)mibelixAuszugLoadFlag.Lesevorgang).ToString(), Db);
                        break;
                    case BralaLia.mibelixPages.PgTermEinzel:
                    case BralaLia.mibelixPages.PgTermMehrfach:
                    case BralaLia.mibelixPages.PgTermReiter:
                        break;				
                    case BralaLia.mibelixPages.PgUmsSuche:
                        break;

                    case BralaLia.mibelixPages.PgBudgetlauf:
                        break;

                    case BralaLia.mibelixPages.PgVertraege:
                    case BralaLia.mibelixPages.PgVertrNeu:
                    case BralaLia.mibelixPages.PgVertrAend:
                        break;	

                    case BralaLia.mibelixPages.PgBestand:
                        break;
                    case BralaLia.mibelixPages.PgKontoauszug:
                        rs = new RecordSet("SELECT Kennung, Turnus, KontoID FROM Sammelaufträge where (Kennung = 'HKSUB' OR Kennung = 'HKCCM' or Kennung = 'HKCME' or Kennung = 'HKSLA' OR Kennung = 'HKDME' or Kennung = 'HKBME'  OR Kennung = 'HKDMC') AND Status = " + ((int)clsSammel.eStatus.Fehler).ToString() + " AND Turnus = 0", Db);
                        break;

                    case BralaLia.mibelixPages.PgUmsaetzeMulti:
                        break;
                }

                if (rs != null)
                {
                    if (rs.RecordCount > 0) hasTxt = true;
                }

                foreach (MibelixKontoInfo item in ktoListe.Items)
                {
                    // Entries with id 0 or less, such as the "all accounts" entry, are left
                    // unchanged.
                    if (item.KontoId > 0)
                    {
                        // Relies on the list having been built from the current Konten, so each
                        // listed id is found there.
                        KontoDaten dt = Konten.ItemByID(item.KontoId);

                        bool isText = false;
                        string KontoN = dt.ToString();
                        if (hasTxt)
                        {
                            rs.Filter("KontoID = " + item.KontoId.ToString());
                            int anzByKonto = rs.RecordCount;
                            if (anzByKonto > 0)
                            {
                                isText = true;
                                KontoN = KontoN + " (" + anzByKonto.ToString() + ")";
                            }
                        }
                        item.IsBold = isText;
                        item.KontoName = KontoN;
                        // A balance is only written, never cleared, so an entry keeps its old text
                        // when the user lacks the right or the balance is blank.
                        if (RefreshSaldo && BralaLia.Flag.AnzKontenSaldo)
                        {
                            if (BralaLia.Rechte.HasRight(BralaLia.mibelixRights.AnzeigenSaldo, item.KontoId))
                            {
                                if (!String.IsNullOrWhiteSpace(dt.Saldo))
                                {
                                    item.Saldo = MibelixProcs.FormatBetragOut(dt.Saldo) + " " + dt.KontoWährung;
                                }
                            }
                        }
                    }
                }
            }
        }

       

        private static void LoadUserSaveFlags()
        {
            // Compares enum values by their numeric order: every state from OnlineReq upward
            // except IniReqTAN switches all three flags off without reading the database.
            if ((Global.Comm.User.State >= mibelixCommState.OnlineReq) && (Global.Comm.User.State != mibelixCommState.IniReqTAN))
            {
                SaveSend = false;
                SaveBuch = false;
                mIs4Augen = false;
            }
            else
            {
                // A missing Is4Augen row switches the four-eyes rule on, so the rule is opt-out.
                // Only the stored value SubEncrypt("KEIN4AUGEN") turns it off, and
                // FirstInit4Augen writes that value for new and demo databases.
                mIs4Augen = false;
                RecordSet rsDat = new RecordSet("SELECT * FROM Daten WHERE Typ = " + (int)bralaLiaenTyp.Is4Augen, Db);
                if (rsDat.EOF)
                {
                    mIs4Augen = true;       
                }
                else
                {
                    if (rsDat.GetValue("Daten") != clsSecure.SubEncrypt("KEIN4AUGEN"))
                    {
                        mIs4Augen = true;
                    }
                }
                rsDat.Close();
                // With four-eyes active, both save flags are forced on and the per-user
                // "UserBuch"/"UserSend" option row is ignored.
                if (mIs4Augen)
                {
                    SaveBuch = true;
                    SaveSend = true;
                }
                else
                {
                    rsDat = new RecordSet("SELECT * FROM Daten WHERE Typ = " + (int)bralaLiaenTyp.UserOption, Db);
                    SaveSend = false;
                    SaveBuch = false;
                    if (!rsDat.EOF)
                    {
                        // Plain substring tests: an option text containing both "UserBuch" and
                        // "UserSend" sets both flags, one without either leaves them false.
                        string line = rsDat.GetValue("Daten");
                        if (line.IndexOf("UserBuch") >= 0) SaveBuch = true;
                        if (line.IndexOf("UserSend") >= 0) SaveSend = true;
                    }
                    rsDat.Close();
                }
            }
            // pInitUser set the title before the flag was read: it shows the four-eyes suffix only while it is on
            SetMainWinTitle();
        }


        /// <summary>
        /// Archive sessions show only the archive text; otherwise the title holds program name,
        /// version, user name, a four-eyes note when active, and today's date in short format.
        /// </summary>
        public static void SetMainWinTitle()
        {
            string prgMain = BralaLia.GetSetting(BralaLia.mibelixSettings.PrgName) + " " + BralaLia.GetSetting(BralaLia.mibelixSettings.PrgVersion);

            if (Archiv)
            {
                Global.MainWin.Title = prgMain + " - ARCHIV ANZEIGEN";
            }
            else
            {
                if (Is4AugenPrinzip)
                { 
                    Global.MainWin.Title = prgMain + " - " + UserName + " mit 4 Augen-Prinzip -  " + DateTime.Today.ToShortDateString();
                }
                else
                {
                    Global.MainWin.Title = prgMain + " - " + UserName + "  -  " + DateTime.Today.ToShortDateString();
                }
            }
        }

        /// <summary>
        /// pInitUser reports steps from 10 to 70; Change and Add pass 0 once they are done.
        /// </summary>
        public static void StartProgress(int prozent)
        {
            Global.MainWin.Progress(prozent);
        }

        /// <summary>
        /// Can also be set directly, but LoadUserSaveFlags overwrites it on the next init.
        /// </summary>
        public static bool Is4AugenPrinzip
        {
            get
            {
                return mIs4Augen;
            }
            set
            {
                mIs4Augen = value;
            }
        }

        /// <summary>
        /// Under the four-eyes rule only the user who saved an order may edit it; with the rule
        /// off, or with no saving user recorded, editing is allowed.
        /// </summary>
        public static bool UserCanEdit(string SignaturAusDB, bool ShowMsg = false)
        {
            if (Is4AugenPrinzip)
            {
                string sUserSave, sUserSend;
                clsUserSave.AuftrGetSavedUser(SignaturAusDB, out sUserSave, out sUserSend);
                if (!String.IsNullOrEmpty(sUserSave))
                {
                    if (sUserSave != UserName)
                    {
                        if (ShowMsg)
                        {
                            System.Windows.MessageBox.Show("Dieser Auftrag wurde vom Benutzer " + sUserSave + " angelegt und darf nur von diesem bearbeitet werden.", 
                                "4 Augen Prinzip aktiviert", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Stop);
                        }
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// The opposite test to UserCanEdit: the user who saved an order may not send it, so under
        /// the four-eyes rule two different users are needed to create and send one order.
        /// </summary>
        public static bool UserCanSend(string SignaturAusDB, bool ShowMsg = false)
        {
            if (Is4AugenPrinzip)
            {
                string sUserSave, sUserSend;
                clsUserSave.AuftrGetSavedUser(SignaturAusDB, out sUserSave, out sUserSend);
                if (!String.IsNullOrEmpty(sUserSave))
                {
                    if (sUserSave == UserName)
                    {
                        if (ShowMsg)
                        {
                            System.Windows.MessageBox.Show("Dieser Auftrag wurde vom Benutzer " + sUserSave + " angelegt und darf von diesem nicht gesendet werden.",
                                "4 Augen Prinzip aktiviert", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Stop);
                        }
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Adds the opt-out row only when none exists, with an id one above the highest in Daten;
        /// an existing row is never overwritten, so a database that already has the row keeps its
        /// stored setting.
        /// </summary>
        private static void FirstInit4Augen()
        {
            RecordSet rsDat = new RecordSet("SELECT * FROM Daten WHERE Typ = " + (int)bralaLiaenTyp.Is4Augen, Db);
            if (rsDat.EOF)
            {
                rsDat.AddNew();
                rsDat.SetLong("ID", clsDb.FindLastID("Daten") + 1);
                rsDat.SetLong("Typ", (int)bralaLiaenTyp.Is4Augen);
                rsDat.SetValue("Daten", clsSecure.SubEncrypt("KEIN4AUGEN"));
                rsDat.Update();
            }
            rsDat.Close();
        }
    }
}
