/*
 * Holds the wizard's shared state in static fields: the mode, the wizard form and progress window,
 * the database connections, file and path settings, and option flags. Static helpers around this
 * state close the program database, read the base path of the statements, carry the database
 * password across a restore, check backup names, read timestamps from file names and write the
 * restored paths to the INI file. All helpers read and write the same fields, so call order
 * matters. GetPassword must fill gPassword before ChangeDBPassword can write it into a restored
 * database. AuszugRootLesen needs Db set, or it falls back to the program path.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Secure;

namespace Mibelix.Banco.Backup
{
    /// <summary>
    /// Modus der Datensicherung; die klein geschriebenen Namen rufen die Anmeldung und das Programm.
    /// </summary>
    public enum eModus
    {
        None,
        Backup,
        Manuell,
        Backup_Auto,
        Backup_Decrypt,
        Restore,
        Restore_Start,
        Restore_Decrypt,
        Umzug_Backup,
        Umzug_Restore,
        backup = Umzug_Restore,           // Umzug: Daten vom alten PC übernehmen
        backup2Create = Restore_Start,    // neuer Benutzer aus einer Sicherung
        compressbackup = Backup_Auto,     // SQL-Server-Sicherung beim Beenden
        Sql = Backup_Auto                 // Sicherung vor dem Konvertieren
    }

    /// <summary>
    /// Gemeinsame Daten des Sicherungs-Assistenten; jeder Aufruf von MibelixBackup setzt sie neu.
    /// </summary>
    public static class Global
    {
        #region Variablen
        /// <summary>
        /// Starts as None. Start.SetTexts picks its heading from this value. The alias names share
        /// values with other members, so a switch cannot tell an alias from the member it equals.
        /// </summary>
        public static eModus gModus = eModus.None;
        /// <summary>
        /// May stay null. Start.Opt_Checked calls SetBackup on it only when it is set.
        /// </summary>
        public static MibelixBackup gfrmBackup = null;
        /// <summary>
        /// SetProgress does nothing while this is null, so the work can run without a progress
        /// window.
        /// </summary>
        public static MibelixProgress gProgress = null;

        /// <summary>
        /// Connection of the program's own database. CloseHomebanking closes it, and GetPassword
        /// and AuszugRootLesen read from it.
        /// </summary>
        public static Connection Db = null;
        public static Connection gDBSQLServer = null;
        /// <summary>
        /// Set by OpenUserDB, which leaves it null when the file does not exist.
        /// </summary>
        public static Connection gUserDB = null;

        /// <summary>
        /// Database file that GetPassword opens when Db is null.
        /// </summary>
        public static string gDBName = "";
        public static string gDateiname = "";
        public static string gUserName = "";
        public static int gUserID = 0;
        public static int gResult = 0;
        public static string gsInfo = "";
        public static string gPassword = "";
        /// <summary>
        /// Matches the file pattern in gFilter.
        /// </summary>
        public static string gDefaultExtension = ".ab10";
        public static string gFilter = "BanCo Sicherungen (*.ab10)|*.ab10|Alle Dateien (*.*)|*.*";

        public static string gsBackupPfad = "";
        public static string gsDatSichPfad = "";
        public static string gsLocalBackup = "";
        public static string gsPathAppData = "";
        public static string gsPathCommonData = "";
        public static string gsRootPath = "";
        /// <summary>
        /// Restore targets. SavePathsINI writes the two data paths into the program's INI file.
        /// </summary>
        public static string gsPathAppData_Restore = "";
        public static string gsPathCommonData_Restore = "";
        public static string gsPathDB_Restore = "";
        public static string gsPathsINI = "";
        public static string RestoreInfo = "";
        public static string AuszugPathInfo = "";
        public static string AuszugRootPath = "";

        public static bool gbIsSQLite = true;
        public static bool gMultiBenutzer = false;
        public static bool gRestoreOne = false;
        public static bool gSaveAllData = false;
        public static bool gSaveAllUsers = false;
        public static bool bOpenDB = false;
        public static bool gbCloseBanCo = false;
        public static bool gbDoPaths = false;
        public static bool gbNameDT = false;
        public static bool gbNeueUserDatDB = false;
        public static bool gOption1 = false;
        public static bool gOption2 = false;
        /// <summary>
        /// Only when this is true does CheckAndChangeDBPassword hand the restored database back its
        /// earlier password.
        /// </summary>
        public static bool gOldPassword = false;

        /// <summary>
        /// Typ der Zeile in Daten mit dem Basis-Pfad der Auszüge
        /// </summary>
        private const int DATEN_AUSZUGPATH = 11;
        #endregion

        #region Datenbank
        /// <summary>
        /// Schließt die Datenbank des Programms, damit sie ersetzt werden kann; beim Schließen des
        /// Assistenten wird sie wieder geöffnet (bOpenDB).
        /// </summary>
        public static bool CloseHomebanking()
        {
            // bOpenDB is set only after Close returns, so a throwing Close leaves it false. When
            // Db is null, the method returns true without setting it.
            try
            {
                if (Db != null)
                {
                    Db.Close();
                    bOpenDB = true;
                }
                return true;
            }
            catch (Exception ex)
            {
                // Returns false after the message so the caller can stop before the database is
                // replaced.
                System.Windows.MessageBox.Show(ex.Message, "Datenbank schließen");
                return false;
            }
        }

        public static void OpenUserDB(string sPath)
        {
            // The file check keeps clsSecure.OpenUserDb from running for a missing file; gUserDB
            // is then null.
            gUserDB = File.Exists(sPath) ? clsSecure.OpenUserDb(sPath) : null;
        }

        public static string GetFullPath(string sPath)
        {
            return BralaLia.GetFullPath(sPath);
        }

        /// <summary>
        /// Basis-Pfad der Auszüge aus Global.Db; leer oder "root": Programmverzeichnis
        /// </summary>
        public static void AuszugRootLesen()
        {
            // Cleared first, so a null Db or a missing row of type DATEN_AUSZUGPATH ends in the
            // program path branch.
            AuszugRootPath = "";
            if (Db != null)
            {
                RecordSet rs = new RecordSet("SELECT * FROM Daten WHERE Typ = " + DATEN_AUSZUGPATH.ToString(), Db);
                // Only the first matching row is used.
                if (!rs.EOF) AuszugRootPath = rs.GetValue("Daten");
                rs.Close();
            }
            // Example: a stored value of "" or "root" gives the program path itself. Any other
            // value, such as "Auszuege", goes to BralaLia.GetFullPath together with the program
            // path.
            if (string.IsNullOrWhiteSpace(AuszugRootPath) || AuszugRootPath == "root")
                AuszugRootPath = BralaLia.GetSetting(BralaLia.mibelixSettings.ProgramPath);
            else AuszugRootPath = BralaLia.GetFullPath(BralaLia.GetSetting(BralaLia.mibelixSettings.ProgramPath), AuszugRootPath);
        }
        #endregion

        #region Passwort
        /// <summary>
        /// Reads the Passwort column of the first row of Optionen. It returns an empty string when
        /// the table has no rows.
        /// </summary>
        private static string LesePasswort(Connection conn)
        {
            RecordSet rs = new RecordSet("SELECT * FROM Optionen", conn);
            string s = rs.EOF ? "" : rs.GetValue("Passwort");
            rs.Close();
            return s;
        }

        /// <summary>
        /// Passwort (mit Schlüssel kombiniert) der zu sichernden Datenbank nach gPassword
        /// </summary>
        public static void GetPassword()
        {
            // Cleared first, and cleared again on any exception. A failed read therefore leaves
            // gPassword empty, and ChangeDBPassword then does nothing.
            gPassword = "";
            try
            {
                // The open connection is preferred. The file named in gDBName is opened only when
                // Db is null and the file exists.
                if (Db != null) gPassword = LesePasswort(Db);
                else if (File.Exists(gDBName))
                {
                    Connection conn = clsSecure.OpenConnection(gDBName);
                    if (conn != null)
                    {
                        gPassword = LesePasswort(conn);
                        conn.Close();
                    }
                }
            }
            catch (Exception)
            {
                gPassword = "";
            }
        }

        /// <summary>
        /// Hat die Sicherung ein Passwort, muss es eingegeben werden
        /// </summary>
        public static bool CheckPassword(string sPW)
        {
            // No prompt is shown, and the result is true, when the stored value is empty, equals
            // the literal "HASH", or clsSecure.acPwdExists rejects it.
            if (string.IsNullOrEmpty(sPW) || sPW == "HASH" || !clsSecure.acPwdExists(sPW)) return true;
            string pwd = BralaLia.InputBox("Bitte geben Sie das Passwort der Datensicherung ein:", "Passwort", true);
            // An empty entry or a cancelled prompt returns false without a message.
            if (string.IsNullOrEmpty(pwd)) return false;
            if (clsSecure.acCheckPwd(pwd, sPW)) return true;
            // Each call allows one attempt. A wrong entry shows a message and returns false.
            System.Windows.MessageBox.Show("Das eingegebene Passwort ist falsch.", "Passwort");
            return false;
        }

        /// <summary>
        /// Die wiederhergestellte Datenbank bekommt wieder das bisherige Passwort (gPassword). Nur
        /// bei gleichem Schlüssel, sonst wären verschlüsselte Felder nicht mehr lesbar.
        /// </summary>
        public static void ChangeDBPassword(string sDBName)
        {
            // With no saved password there is nothing to restore.
            if (string.IsNullOrEmpty(gPassword)) return;
            Connection conn = null;
            try
            {
                conn = clsSecure.OpenConnection(sDBName);
                if (conn == null) return;
                RecordSet rs = new RecordSet("SELECT * FROM Optionen", conn);
                if (!rs.EOF)
                {
                    string sAlt = rs.GetValue("Passwort");
                    // The saved password is written only when it differs from the stored one and
                    // either the stored value is empty or "HASH", or both values give the same key
                    // from acExtractKey. With a different key, the stored password is kept.
                    if (sAlt != gPassword && (string.IsNullOrEmpty(sAlt) || sAlt == "HASH" || clsSecure.acExtractKey(sAlt) == clsSecure.acExtractKey(gPassword)))
                    {
                        rs.SetValue("Passwort", gPassword);
                        rs.Update();
                    }
                }
                // Exceptions are swallowed, so a failed update leaves the database unchanged. The
                // finally block closes the connection on every path.
                rs.Close();
            }
            catch (Exception)
            {
            }
            finally
            {
                if (conn != null) conn.Close();
            }
        }

        public static void CheckAndChangeDBPassword(string sDBName)
        {
            if (gOldPassword) ChangeDBPassword(sDBName);
        }
        #endregion

        #region Namen und Pfade
        /// <summary>
        /// Name einer Sicherung: nicht leer, keine für Dateinamen ungültigen Zeichen
        /// </summary>
        public static bool IsNameOK(string sName)
        {
            // Example: "Sicherung 1" passes. An empty name, blanks only, or "a/b" fails, because
            // '/' is among the invalid file-name characters.
            return !string.IsNullOrWhiteSpace(sName) && sName.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }

        /// <summary>
        /// SQL-Server-Sicherungsname: nur Buchstaben, Ziffern und '_'
        /// </summary>
        public static string CheckSQLServerBackupName(string sName)
        {
            // Each character maps to exactly one character, so the length is kept. Null gives "".
            // Example: "Meine Daten-1" becomes "Meine_Daten_1". char.IsLetterOrDigit also accepts
            // umlauts, so "Müller" is unchanged.
            StringBuilder sb = new StringBuilder();
            foreach (char c in sName ?? "")
                sb.Append(char.IsLetterOrDigit(c) || c == '_' ? c : '_');
            return sb.ToString();
        }

        /// <summary>
        /// Datum aus dem Namen ..._JJJJMMTT_HHMMSS[.ext]; MinValue, wenn nicht lesbar
        /// </summary>
        public static DateTime GetDateTimeFromName(string sName)
        {
            // Only the last extension is removed. The last two '_' parts are joined and must match
            // yyyyMMddHHmmss exactly: eight digits, then six digits. Fewer than two parts, or any
            // other tail, gives MinValue.
            string s = Path.GetFileNameWithoutExtension(sName ?? "");
            string[] teile = s.Split('_');
            DateTime dt;
            if (teile.Length >= 2 && DateTime.TryParseExact(teile[teile.Length - 2] + teile[teile.Length - 1], "yyyyMMddHHmmss",
                System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out dt))
                return dt;
            return DateTime.MinValue;
        }

        /// <summary>
        /// Win32 INI reader. It copies the value, or def when the key is missing, into retVal up to
        /// size characters and returns the number of characters copied.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        public static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        /// <summary>
        /// Die wiederhergestellten Pfade in die Paths.ini des Programms schreiben
        /// </summary>
        public static void SavePathsINI()
        {
            // Plain string concatenation, so the separator between the program path and the file
            // name must come from one of the two values.
            string ini = BralaLia.GetSetting(BralaLia.mibelixSettings.ProgramPath) + BanCoKonstanten.INI_PATHS;
            // Both keys are written even when the restored path is empty.
            clsINIFile.WriteIniValue(ini, "Paths", "AllUser", gsPathCommonData_Restore);
            clsINIFile.WriteIniValue(ini, "Paths", "CurUser", gsPathAppData_Restore);
        }
        #endregion

        public static void SetProgress(double iProzent, string sText)
        {
            if (gProgress == null) return;
            gProgress.Progress = iProzent;
            gProgress.Text = sText;
        }
    }
}
