/*
 * Login helpers that check and change database passwords, read user rights, and keep the
 * registered databases in Userdat10.udb. Every routine opens its own connection through clsSecure,
 * closes it in finally, logs exceptions and turns them into false or empty results. The database
 * password is kept as one combined value in Optionen.Passwort, and restricted users keep password
 * and rights in Benutzer.Rechte. After a successful CheckPassword, CommRegDatum reads the rights
 * and syncs the registration date, mail address and database ID into the UserData. Static fields
 * hold only the registration state filled by CommRegState.
 */
namespace Mibelix.Banco.Login
{
    using System;
    using System.Collections;
    using System.IO;

    using Mibelix.Banco.Comm;
    using Mibelix.Banco.Db;
    using Mibelix.Banco.Option;
    using Mibelix.Banco.Secure;

    /// <summary>
    /// Gemeinsame Routinen der Anmeldung: Passwort der Datenbank (Optionen.Passwort, Passwort und
    /// Schlüssel kombiniert), Passwörter und Rechte der eingeschränkten Benutzer (Benutzer.Rechte =
    /// Passwort + "\0" + Rechte), Einträge in Userdat10.udb und Freischalt-Daten der Datenbank.
    /// </summary>
    internal static class Procs
    {
        /// <summary>
        /// Rights given to non-restricted users; ReadBenutzerRights sets it only when the user has
        /// no rights yet.
        /// </summary>
        public const string ADMIN_RECHTE = "Mibelix-BanCo-Rights:240@BanCoAdmin";

        #region Freischaltung
        /// <summary>
        /// Shared result of the last CommRegState call; both fields stay false and empty until it
        /// runs and go back to that after a failure.
        /// </summary>
        private static bool mCommRegOK = false;
        private static string mCommRegDaten = "";

        public static bool CommRegOK { get { return mCommRegOK; } }

        public static string CommRegDaten { get { return mCommRegDaten; } }

        /// <summary>
        /// Liest den Freischalt-Zustand aus der Lizenzdatei (für Überschrift und Passwort-Reset)
        /// </summary>
        public static void CommRegState()
        {
            try
            {
                MibelixComm cm = new MibelixComm();
                string datum = cm.Datum;        // lädt die Benutzerdaten der Lizenzdatei
                // Any state ranked at or above RegBasis counts as registered.
                mCommRegOK = cm.User.State >= mibelixCommState.RegBasis;
                mCommRegDaten = cm.User.StatusText;
            }
            catch (Exception ex)
            {
                Log.Add("CommRegState: " + ex.Message);
                mCommRegOK = false;
                mCommRegDaten = "";
            }
        }

        /// <summary>
        /// Gleicht das Freischalt-Datum zwischen Lizenzdatei und Datenbank ab, vergibt der
        /// Datenbank einmalig eine ID, merkt sich die Freischalt-E-Mail und liest die Rechte.
        /// </summary>
        public static void CommRegDatum(UserData usr)
        {
            // Runs before the checks below, so rights are read even for SQL Server paths or
            // missing files that return early.
            ReadBenutzerRights(usr);
            Connection conn = null;
            try
            {
                // Only local database files are synced; for SQL Server paths or missing files the
                // UserData keeps its previous DbId and DbMail.
                if (IsSQLServer(usr.DbPath) || !File.Exists(usr.DbPath)) return;
                conn = clsSecure.OpenConnection(usr.DbPath);
                if (conn == null) return;
                RecordSet rs = new RecordSet("SELECT * FROM Optionen", conn);
                if (rs.RecordCount > 0)
                {
                    MibelixComm cm = new MibelixComm();
                    // The date stored in the database is handed to the license object first; the
                    // value read back is what gets written to RegDatum.
                    string datum = rs.GetValue("RegDatum");
                    if (!string.IsNullOrEmpty(datum)) cm.Datum = datum;
                    datum = cm.Datum;       // leer, wenn die Lizenzdatei nicht gelesen wurde
                    if (datum != "") rs.SetValue("RegDatum", datum);
                    if (cm.User.State >= mibelixCommState.RegBasis && !string.IsNullOrEmpty(cm.User.EMail))
                        rs.SetValue("RegMail", cm.User.EMail);
                    // 0 marks a database without an ID. Next(1, int.MaxValue) gives 1 to
                    // int.MaxValue-1, so the new ID is never 0 and is not drawn again on the next
                    // login.
                    if (rs.GetLong("DbID") == 0)
                        rs.SetLong("DbID", new Random().Next(1, int.MaxValue));
                    rs.Update();
                    // Read back after Update, so the UserData gets the stored ID and mail, whether
                    // new or unchanged.
                    usr.DbId = rs.GetLong("DbID");
                    usr.DbMail = rs.GetValue("RegMail");
                }
                rs.Close();
            }
            catch (Exception ex)
            {
                Log.Add("CommRegDatum: " + ex.Message);
            }
            finally
            {
                if (conn != null) conn.Close();
            }
        }
        #endregion

        #region Passwort
        /// <summary>
        /// Kein Passwort: leer oder "HASH"; sonst entscheidet die Länge der Kombination
        /// </summary>
        public static bool IsPwdSet(string combined)
        {
            // "HASH" counts as no password, just like an empty value.
            if (string.IsNullOrEmpty(combined) || combined == "HASH") return false;
            return clsSecure.acPwdExists(combined);
        }

        /// <summary>
        /// Teilt Benutzer.Rechte in Passwort und Rechte
        /// </summary>
        public static string SplitPwdAndRechte(string value, out string pwd)
        {
            // Example: "geheim\0R1" gives pwd "geheim" and rights "R1". A value without separator
            // is taken entirely as rights with an empty password, and null or empty gives both
            // empty.
            pwd = "";
            if (string.IsNullOrEmpty(value)) return "";
            int pos = value.IndexOf('\0');
            if (pos < 0) return value;
            pwd = value.Substring(0, pos);
            return value.Substring(pos + 1);
        }

        public static bool PasswordExists(UserData usr)
        {
            bool bConnect, bUnknown;
            return PasswordExists(usr, false, out bConnect, out bUnknown);
        }

        /// <summary>
        /// bUnknown: Datenbank lässt sich nicht öffnen; bConnect: geöffnet, aber ohne Optionen (defekt).
        /// Liest nebenbei DbId, Freischalt-E-Mail und "Passwort zurücksetzen" der Datenbank.
        /// </summary>
        public static bool PasswordExists(UserData usr, bool fromBackup, out bool bConnect, out bool bUnknown)
        {
            // Both flags start false, so a caller that sees neither flag set knows the answer in
            // the return value is reliable.
            bConnect = false;
            bUnknown = false;
            bool ret = false;
            Connection conn = null;
            try
            {
                conn = clsSecure.OpenConnection(usr.DbPath);
                if (conn == null || conn.State() != Connection.dbResult.ok)
                {
                    Log.Add("PasswordExists: " + usr.DbPath + " " + clsSecure.LastError);
                    bUnknown = true;
                    return false;
                }
                RecordSet rs = new RecordSet("SELECT * FROM Optionen", conn);
                if (rs.RecordCount < 1)
                {
                    bConnect = true;
                }
                else
                {
                    usr.DbId = rs.GetLong("DbID");
                    usr.DbMail = rs.GetValue("RegMail");
                    usr.PwdResetAllowed = rs.GetBool("PwdReset");
                    // Restricted users count as having a password if their Benutzer entry has one;
                    // if the name is not found, pwd stays "" and the result is false.
                    if (usr.Eingeschr)
                    {
                        string pwd;
                        BenutzerRechte(conn, usr.UserName, out pwd);
                        ret = pwd != "";
                    }
                    else ret = IsPwdSet(rs.GetValue("Passwort"));
                }
                rs.Close();
            }
            catch (Exception ex)
            {
                Log.Add("PasswordExists: " + ex.Message);
                bUnknown = true;
            }
            finally
            {
                if (conn != null) conn.Close();
            }
            // Reached on every path except the early return for an unopenable database, so after
            // an exception HasPassword is set to false.
            usr.HasPassword = ret;
            return ret;
        }

        /// <summary>
        /// Prüft das Passwort der Datenbank (eingeschränkte Benutzer: ihr eigenes Passwort)
        /// </summary>
        public static bool CheckPassword(ref UserData usr, string Pwd)
        {
            // Restricted users are checked only against their own entry in Benutzer, not against
            // the database password.
            if (usr.Eingeschr)
            {
                if (!CheckBenutzerPwd(usr, Pwd)) return false;
                CommRegDatum(usr);
                return true;
            }
            bool ret = false;
            Connection conn = null;
            try
            {
                conn = clsSecure.OpenConnection(usr.DbPath);
                if (conn == null) return false;
                RecordSet rs = new RecordSet("SELECT * FROM Optionen", conn);
                string combined = rs.GetValue("Passwort");
                rs.Close();
                // Without a stored password only an empty input passes; null input is treated as
                // "".
                if (IsPwdSet(combined)) ret = clsSecure.acCheckPwd(Pwd ?? "", combined);
                else ret = string.IsNullOrEmpty(Pwd);
            }
            catch (Exception ex)
            {
                Log.Add("CheckPassword: " + ex.Message);
                ret = false;
            }
            finally
            {
                if (conn != null) conn.Close();
            }
            // Only a successful check refreshes rights, registration data and DbId.
            if (ret) CommRegDatum(usr);
            return ret;
        }

        /// <summary>
        /// Fragt das Passwort ab und prüft es; Pwd bekommt die Eingabe
        /// </summary>
        public static bool GetAndCheckPwd(ref UserData usr, ref string Pwd)
        {
            Pwd = BralaLia.InputBox("Bitte geben Sie das Passwort der Datenbank ein:", "Passwort", true);
            // Empty input returns false at once without opening the database.
            if (string.IsNullOrEmpty(Pwd)) return false;
            return CheckPassword(ref usr, Pwd);
        }

        /// <summary>
        /// Setzt das Passwort der Datenbank neu. Der Schlüssel der Datenbank bleibt erhalten, sonst
        /// wären verschlüsselte Felder nicht mehr lesbar. UserName setzt den primären Benutzer.
        /// </summary>
        public static bool ChangePassword(string DbPath, string Pwd, bool PwdReset, string UserName = null)
        {
            Connection conn = null;
            try
            {
                conn = clsSecure.OpenConnection(DbPath);
                if (conn == null) return false;
                RecordSet rs = new RecordSet("SELECT * FROM Optionen", conn);
                if (rs.RecordCount < 1)
                {
                    rs.Close();
                    return false;
                }
                // The key is taken from the old combination so that it survives the password
                // change; a new key is made only if none can be extracted, for example when the
                // old value was empty or "HASH".
                string old = rs.GetValue("Passwort");
                string key = "";
                if (!string.IsNullOrEmpty(old) && old != "HASH") key = clsSecure.acExtractKey(old);
                if (string.IsNullOrEmpty(key)) key = clsSecure.acGetUniqueKey();
                // An empty Pwd is still combined with the key; IsPwdSet then decides from the
                // combination whether a password counts as set.
                rs.SetValue("Passwort", clsSecure.acCombinePwdAndKey(Pwd ?? "", key));
                // A password reset can only stay on while a password is set.
                rs.SetBool("PwdReset", PwdReset && !string.IsNullOrEmpty(Pwd));
                if (!string.IsNullOrEmpty(UserName)) rs.SetValue("Benutzer", UserName.Trim());
                rs.Update();
                rs.Close();
                Log.Add("ChangePassword: " + DbPath);
                return true;
            }
            catch (Exception ex)
            {
                Log.Add("ChangePassword: " + ex.Message);
                return false;
            }
            finally
            {
                if (conn != null) conn.Close();
            }
        }
        #endregion

        #region eingeschränkte Benutzer
        /// <summary>
        /// Sucht den Benutzer in der Tabelle Benutzer; liefert seine Rechte (null: nicht gefunden)
        /// </summary>
        private static string BenutzerRechte(Connection conn, string Name, out string Pwd)
        {
            Pwd = "";
            RecordSet rs = new RecordSet("SELECT * FROM Benutzer", conn);
            rs.MoveFirst();
            while (!rs.EOF)
            {
                // Exact, case-sensitive name match; the first matching row wins.
                if (rs.GetValue("Name") == Name)
                {
                    string rechte = SplitPwdAndRechte(rs.GetValue("Rechte"), out Pwd);
                    rs.Close();
                    return rechte;
                }
                rs.MoveNext();
            }
            rs.Close();
            return null;
        }

        public static bool CheckBenutzerPwd(UserData User, string Pwd)
        {
            Connection conn = null;
            try
            {
                conn = clsSecure.OpenConnection(User.DbPath);
                if (conn == null) return false;
                string pwd;
                string rechte = BenutzerRechte(conn, User.UserName, out pwd);
                // A missing user (null rights) fails as well as a password mismatch. A null input
                // is treated as "", so it matches a user stored without a password.
                if (rechte == null || pwd != (Pwd ?? "")) return false;
                // Rights are stored on the UserData only after the password matched.
                User.Rechte = rechte;
                return true;
            }
            catch (Exception ex)
            {
                Log.Add("CheckBenutzerPwd: " + ex.Message);
                return false;
            }
            finally
            {
                if (conn != null) conn.Close();
            }
        }

        /// <summary>
        /// Rechte des Benutzers: Admin-Rechte, bei eingeschränkten Benutzern aus der Tabelle Benutzer
        /// </summary>
        public static void ReadBenutzerRights(UserData usr)
        {
            // Non-restricted users keep rights they already have and otherwise get ADMIN_RECHTE,
            // without opening the database.
            if (!usr.Eingeschr)
            {
                if (string.IsNullOrEmpty(usr.Rechte)) usr.Rechte = ADMIN_RECHTE;
                return;
            }
            Connection conn = null;
            try
            {
                conn = clsSecure.OpenConnection(usr.DbPath);
                if (conn == null) return;
                string pwd;
                string rechte = BenutzerRechte(conn, usr.UserName, out pwd);
                // If the name is not found or the database cannot be opened, the previous rights
                // stay in place.
                if (rechte != null) usr.Rechte = rechte;
            }
            catch (Exception ex)
            {
                Log.Add("ReadBenutzerRights: " + ex.Message);
            }
            finally
            {
                if (conn != null) conn.Close();
            }
        }

        public static void FillBenutzer(string DbPath, IList Items)
        {
            // Cleared before opening, so after a failure the list is empty rather than stale.
            Items.Clear();
            Connection conn = null;
            try
            {
                conn = clsSecure.OpenConnection(DbPath);
                if (conn == null) return;
                RecordSet rs = new RecordSet("SELECT * FROM Benutzer ORDER BY Name", conn);
                rs.MoveFirst();
                while (!rs.EOF)
                {
                    Items.Add(rs.GetValue("Name"));
                    rs.MoveNext();
                }
                rs.Close();
            }
            catch (Exception ex)
            {
                Log.Add("FillBenutzer: " + ex.Message);
            }
            finally
            {
                if (conn != null) conn.Close();
            }
        }

        public static bool SQLHasUser(UserData usr)
        {
            Connection conn = null;
            try
            {
                conn = clsSecure.OpenConnection(usr.DbPath);
                if (conn == null) return false;
                RecordSet rs = new RecordSet("SELECT * FROM Benutzer", conn);
                // Any row in Benutzer counts, whatever its content; open or read errors give
                // false.
                bool ret = rs.RecordCount > 0;
                rs.Close();
                return ret;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                if (conn != null) conn.Close();
            }
        }
        #endregion

        #region Datenbank
        public static bool IsSQLServer(string DbPath)
        {
            // Case-insensitive substring test anywhere in the path, so both ".alfsql" and
            // ".alfsql10" match.
            return !string.IsNullOrEmpty(DbPath) && DbPath.IndexOf(".alfsql", StringComparison.OrdinalIgnoreCase) > -1;
        }

        /// <summary>
        /// Eine MIBELIX-BanCo Datenbank lässt sich öffnen und hat die Tabelle Optionen
        /// </summary>
        public static bool IsBancoDB(string DbPath)
        {
            // Even a SQL Server path must exist as a file here before it is accepted without
            // opening.
            if (!File.Exists(DbPath)) return false;
            if (IsSQLServer(DbPath)) return true;
            Connection conn = null;
            try
            {
                conn = clsSecure.OpenConnection(DbPath);
                if (conn == null || conn.State() != Connection.dbResult.ok) return false;
                return conn.Tables().Exists(t => string.Equals(t, "Optionen", StringComparison.OrdinalIgnoreCase));
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                if (conn != null) conn.Close();
            }
        }

        /// <summary>
        /// Datenbank einer älteren Version (.alfdb7 - .alfdb9, .alfsql7 - .alfsql9): nach Rückfrage
        /// als Version 10 daneben kopieren; DbPath zeigt dann auf die Kopie. Mit UserID wird der
        /// Pfad auch in Userdat10.udb geändert.
        /// </summary>
        public static bool CheckIsOldDb(ref string DbPath, int UserID)
        {
            // A current extension or any non-database extension is accepted unchanged. Only other
            // ".alfdb"/".alfsql" forms lead to the copy prompt, for example ".alfdb9" becomes
            // ".alfdb10".
            string ext = Path.GetExtension(DbPath ?? "").ToLower();
            if (ext == ".alfdb10" || ext == ".alfsql10" || !(ext.StartsWith(".alfdb") || ext.StartsWith(".alfsql"))) return true;

            string newPath = Path.ChangeExtension(DbPath, ext.StartsWith(".alfsql") ? ".alfsql10" : ".alfdb10");
            if (System.Windows.MessageBox.Show("Die Datenbank\n" + DbPath + "\nstammt aus einer älteren Version von MIBELIX-BanCo.\n"
                + "Sie wird als\n" + newPath + "\nkopiert und beim Öffnen konvertiert. Die alte Datei bleibt unverändert.\n\nFortfahren?",
                "Datenbank einer älteren Version", System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Question) != System.Windows.MessageBoxResult.OK)
                return false;
            try
            {
                // An existing version-10 file next to the old one is reused and not overwritten.
                if (!File.Exists(newPath)) File.Copy(DbPath, newPath);
                DbPath = newPath;
                if (UserID != 0)
                {
                    Connection con = null;
                    // FindUser leaves con open only when it returns a record, so both are closed
                    // here; if it returns null it has already closed con itself.
                    RecordSet rs = FindUser(ref con, UserID);
                    if (rs != null)
                    {
                        // Stores the path relative to the root setting, in the same way InsertUser
                        // does.
                        rs.SetValue("Pfad", BralaLia.GetRelativePath(newPath, BralaLia.GetSetting(BralaLia.mibelixSettings.RootPath)));
                        rs.Update();
                        rs.Close();
                        con.Close();
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Log.Add("CheckIsOldDb: " + ex.Message);
                System.Windows.MessageBox.Show(ex.Message, "Datenbank kopieren");
                return false;
            }
        }
        #endregion

        #region Userdat10.udb
        private static string UserDbPath
        {
            // The file name is appended directly, so no separator is inserted between the setting
            // and "Userdat10.udb".
            get { return BralaLia.GetSetting(BralaLia.mibelixSettings.SettingPath) + "Userdat10.udb"; }
        }

        /// <summary>
        /// Öffnet Userdat10.udb (con) und steht auf dem Benutzer; null wenn nicht vorhanden
        /// </summary>
        public static RecordSet FindUser(ref Connection con, int UserID)
        {
            // On success the caller gets rs and con both open and must close them; UserIDs are
            // matched by the first equal row.
            con = clsSecure.OpenUserDb(UserDbPath);
            if (con == null) return null;
            RecordSet rs = new RecordSet("SELECT * FROM UserDaten", con);
            rs.MoveFirst();
            while (!rs.EOF)
            {
                if (rs.GetLong("UserID") == UserID) return rs;
                rs.MoveNext();
            }
            rs.Close();
            con.Close();
            return null;
        }

        /// <summary>
        /// Trägt den Benutzer in Userdat10.udb ein (Benutzertyp 0 Admin, 1 eingeschränkt, 2 alle
        /// Benutzer der Datenbank) und lädt die Liste neu. UserList.NewUser ist dann der neue Benutzer.
        /// </summary>
        private static bool InsertUser(int UserID, string Name, string DbPath, string IniFile, int Typ)
        {
            Connection con = null;
            try
            {
                con = clsSecure.OpenUserDb(UserDbPath);
                if (con == null)
                {
                    Log.Add("AddUser: " + clsSecure.LastError);
                    return false;
                }
                string root = BralaLia.GetSetting(BralaLia.mibelixSettings.RootPath);
                RecordSet rs = new RecordSet("SELECT * FROM UserDaten", con);
                // New entries start inactive; Name is trimmed and both paths are stored relative
                // to the root setting.
                rs.AddNew();
                rs.SetLong("UserID", UserID);
                rs.SetValue("Name", Name.Trim());
                rs.SetValue("Pfad", BralaLia.GetRelativePath(DbPath, root));
                rs.SetValue("IniDatei", BralaLia.GetRelativePath(IniFile, root));
                rs.SetLong("Benutzertyp", Typ);
                rs.SetBool("Aktiv", false);
                rs.Update();
                rs.Close();
                Log.Add("AddUser: " + UserID.ToString() + " " + Name + " Typ=" + Typ.ToString());
            }
            catch (Exception ex)
            {
                Log.Add("AddUser: " + ex.Message);
                return false;
            }
            finally
            {
                if (con != null) con.Close();
            }
            // The list is reloaded only after a successful insert and after the connection is
            // closed. NewUser is looked up by trimmed name, with the ID as fallback; if either
            // step fails, NewUser stays as it was.
            UserList.Fill();
            UserList.NewUser = UserList.UserByName(Name.Trim()) ?? UserList.UserById(UserID);
            return true;
        }

        public static bool AddUser(int UserID, string Name, string DbPath, string IniFile, bool Eingeschr = false)
        {
            return InsertUser(UserID, Name, DbPath, IniFile, Eingeschr ? 1 : 0);
        }

        public static bool AddDBUser(int UserID, string Name, string DbPath, string IniFile)
        {
            return InsertUser(UserID, Name, DbPath, IniFile, 2);
        }

        /// <summary>
        /// Prüft das Admin-Passwort der Datenbank (falls eines gesetzt ist) und trägt sie unter dem
        /// primären Benutzer der Datenbank ein
        /// </summary>
        public static bool CheckPwdAndAddUser(ref UserData user)
        {
            // Forced off so that PasswordExists and GetAndCheckPwd test the database's own
            // password instead of a Benutzer entry.
            user.Eingeschr = false;
            if (PasswordExists(user))
            {
                string pwd = "";
                // Any password failure, including empty input, shows the same "wrong password"
                // message.
                if (!GetAndCheckPwd(ref user, ref pwd))
                {
                    System.Windows.MessageBox.Show("Das eingegebene Passwort ist falsch.", "Passwort");
                    return false;
                }
            }
            // Name fallback chain: Optionen.Benutzer, then the database file name, for example
            // "Haus" for a file "Haus.alfdb10".
            if (string.IsNullOrWhiteSpace(user.UserName))
            {
                Connection conn = clsSecure.OpenConnection(user.DbPath);
                if (conn != null)
                {
                    RecordSet rs = new RecordSet("SELECT * FROM Optionen", conn);
                    user.UserName = rs.GetValue("Benutzer").Trim();
                    rs.Close();
                    conn.Close();
                }
                if (string.IsNullOrWhiteSpace(user.UserName)) user.UserName = Path.GetFileNameWithoutExtension(user.DbPath);
            }
            // A name already in the list is rejected before any ID is given out.
            if (UserList.Exists(user.UserName))
            {
                System.Windows.MessageBox.Show("Ein Benutzer mit dem Namen " + user.UserName + " existiert bereits.", "Benutzer");
                return false;
            }
            // The new ID is one more than the current highest, for example 8 when MaxID is 7.
            return AddUser(UserList.MaxID + 1, user.UserName, user.DbPath, user.IniFile);
        }
        #endregion

        #region Dialoge
        /// <summary>
        /// Öffnet das Fenster zum Ändern. NeedPwd: das Passwort ist noch nicht bestätigt und wird
        /// abgefragt; ohne richtiges Passwort werden die Daten nur angezeigt.
        /// </summary>
        public static bool EditUser(UserData usr, bool NeedPwd, ref string Pwd)
        {
            bool showOnly = false;
            if (NeedPwd)
            {
                // A wrong or empty password does not close the dialog; it only switches the window
                // to read-only.
                if (!GetAndCheckPwd(ref usr, ref Pwd)) showOnly = true;
            }
            EditWindow fm = new EditWindow();
            fm.Pwd = Pwd;
            fm.ShowOnly = showOnly;
            fm.User = usr;
            fm.ShowDialog();
            // The window may change the password, so the caller gets its value back through the
            // ref parameter.
            Pwd = fm.Pwd;
            // True only when the user was able to edit and did not delete the entry.
            return !showOnly && !fm.UserDeleted;
        }
        #endregion
    }
}
