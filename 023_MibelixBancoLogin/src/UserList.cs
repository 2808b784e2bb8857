/*
 * Keeps a static, in-memory list of users read from the user database Userdat10.udb, along with
 * the active user and the highest user ID. Fill rebuilds the list through OpenUserDb, which copies
 * Userdat10.new into place if the database file is missing. Rows of Benutzertyp 2 are expanded by
 * ReadUsersFromDB and AddDBUser into one entry per user stored inside that row's own database;
 * every other row yields a single entry. SetAktiv writes the chosen user back as the only active
 * row, and FillWechselList derives the inactive users from the list. Lookups, the next file names
 * and the switch list only reflect the data after Fill has run.
 */
namespace Mibelix.Banco.Login
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Windows.Forms;

    using Mibelix.Banco.Db;
    using Mibelix.Banco.Option; 
    using Mibelix.Banco.Secure;

    using MessageBox = System.Windows.MessageBox;
    using MessageBoxButton = System.Windows.MessageBoxButton;
    using MessageBoxImage = System.Windows.MessageBoxImage;




    internal static class UserList
    {
        /// <summary>
        /// Items and WechselList hand out these list objects themselves, so callers holding a
        /// reference see every later Clear, Fill or FillWechselList.
        /// </summary>
        private static List<UserData> mList = new List<UserData>();
        private static List<UserData> mWechselList = new List<UserData>();

        public static UserData ActiveUser { get; set; }

        public static UserData NewUser { get; set; }

        public static int LastEingeschrUserID { get; set; }

        public static List<UserData> Items
        {
            get { return mList; }
        }

        public static List<UserData> WechselList
        {
            get { return mWechselList; }
        }

        public static string DbFileBackup { get; set; }

        /// <summary>
        /// Highest UserID seen during Fill; Clear resets it to 0.
        /// </summary>
        private static int mMaxID = 0;
        public static int MaxID
        {
            get { return mMaxID; }
        }

        public static string NextDbName
        {
            // Uses the next free ID, padded to three digits: with mMaxID 7 the name ends in
            // "HbDat008.alfdb10" and is appended to the DatenPath setting without adding a
            // separator.
            get { return BralaLia.GetSetting(BralaLia.mibelixSettings.DatenPath) + "HbDat" + (mMaxID + 1).ToString().PadLeft(3, '0') + ".alfdb10"; }
        }

        public static string NextIniName
        {
            get { return BralaLia.GetSetting(BralaLia.mibelixSettings.DatenPath) + "BanCoUser" + (mMaxID + 1).ToString().PadLeft(3, '0') + ".aop10"; }
        }

        /// <summary>
        /// WechselList is not touched here; it keeps its old entries until FillWechselList runs
        /// again.
        /// </summary>
        public static void Clear()
        {
            mMaxID = 0;
            mList.Clear();
            ActiveUser = null;
        }

        /// <summary>
        /// Removes every UserDaten row with this ID and then reloads the whole list, so ActiveUser
        /// and MaxID are recomputed. Errors are shown in a message box rather than thrown.
        /// </summary>
        public static void Delete(int UserId)
        {
            try
            {
                Connection conn = null;
                if (OpenUserDb(ref conn))
                {
                    conn.Execute("DELETE FROM UserDaten WHERE UserID = " + UserId.ToString());

                    conn.Close();
                    Fill();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Benutzer löschen");
            }
        }

        public static bool Exists(string Name)
        {
            // String equality is exact and case-sensitive.
            UserData user = mList.Where(u => u.UserName == Name).FirstOrDefault();
            if (user == null) return false; else return true;
        }

        public static void Fill()
        {
            try
            {
                Log.Add("Fill Userlist");
                bool HasAktiv = false;
                // Starts from an empty list with no active user, so repeated calls do not
                // duplicate entries.
                Clear();
                Connection conn = null;
                if (OpenUserDb(ref conn))
                {
                    // With permission the rows are read by name and all of them are processed;
                    // otherwise they are read by UserID, and the loop stops after the first row
                    // that is not of type 2.
                    bool AllDB = BralaLia.IsAllowed(BralaLia.mibelixFunctions.BenutzerDatenbankenAnzeige, false);  // false=Aktuelle
                    string root = BralaLia.GetSetting(BralaLia.mibelixSettings.RootPath);
                    RecordSet rs = null;
                    if (AllDB) rs = new RecordSet("SELECT * FROM UserDaten ORDER BY Name", conn);
                    else rs = new RecordSet("SELECT * FROM UserDaten ORDER BY UserID", conn);
                    rs.MoveFirst();
                    while (!rs.EOF)  // Benutzerliste, alle Benutzer?
                    {
                        if (rs.GetLong("Benutzertyp") == 2)  // Eingeschränkter Benutzer
                        {
                            ReadUsersFromDB(rs, root);
                            // A type-2 row may have set ActiveUser, and that must block any later
                            // row that is marked active.
                            if (ActiveUser != null) HasAktiv = true;
                        }
                        else
                        {
                            UserData user = new UserData();
                            user.UserID = (int)rs.GetLong("UserID");
                            user.UserName = rs.GetValue("Name").Trim();
                            user.DbPath = BralaLia.GetFullPath(root, rs.GetValue("Pfad"));
                            user.Aktiv = rs.GetBool("Aktiv");
                            if (user.Aktiv)   // Gerade aktiven User setzen
                            {
                                // Only the first active row wins. Later rows still flagged active
                                // are set to false in the database, so the next Fill finds at most
                                // one.
                                if (HasAktiv)    // Falsche Einträge in Userdat verhindern
                                {
                                    rs.SetBool("Aktiv", false);
                                    rs.Update();
                                    user.Aktiv = false;
                                }
                                else
                                {
                                    HasAktiv = true;
                                    if (ActiveUser == null)
                                    {
                                        ActiveUser = user;
                                    }
                                }
                            }
                            user.IniFile = BralaLia.GetFullPath(root, rs.GetValue("IniDatei"));
                            if (rs.GetLong("Benutzertyp") == 0)
                            {
                                user.Eingeschr = false;
                                // Type 0 gets a fixed rights string and is unrestricted. Type 1 is
                                // restricted. Any other type keeps the defaults: unrestricted,
                                // with no rights string.
                                user.Rechte = "Mibelix-BanCo-Rights:240@BanCoAdmin";
                            }
                            else if (rs.GetLong("Benutzertyp") == 1)
                            {
                                user.Eingeschr = true;
                             }
                            mList.Add(user);
                            // MaxID feeds NextDbName and NextIniName.
                            if (user.UserID > mMaxID) mMaxID = user.UserID;
                            Log.Add(" " + user.UserID.ToString().PadLeft(2) + " " + user.UserName + " " + user.DbPath + " Eing=" + user.Eingeschr.ToString());
                            user = null;
                            if (!AllDB) break;    // bei Aktuelle Benutzer-DB kein zusätzlicher Test nötig
                        }
                        rs.MoveNext();
                    }
                    rs.Close();
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "FillUser");
            }
        }

        // Liest die Benutzer aus den Benutzer-Datenbanken und Legt sie in der Userliste an //

        private static void ReadUsersFromDB(RecordSet rs, string root)
        {
            Log.Add("ReadUsersFromDB");

            // These values come from the UserDaten row; every entry this method adds shares its
            // UserID, DbPath and directory.
            int UserID = (int)rs.GetLong("UserID");
            string UserName = rs.GetValue("Name").Trim();
            string DbPath = BralaLia.GetFullPath(root, rs.GetValue("Pfad"));
            bool Aktiv = rs.GetBool("Aktiv");
            string iniFile = BralaLia.GetFullPath(root, rs.GetValue("IniDatei"));

            Connection conn = null;

            conn = clsSecure.OpenConnection(DbPath);
            // If the user's database cannot be opened, no entries are added for this row.
            if (conn != null)
            {
                RecordSet rsUser = new RecordSet("SELECT * FROM Optionen", conn);
                string optUser = rsUser.GetValue("Benutzer");          // Primärer Benutzer
                // Marking the entry active needs both the row's Aktiv flag and a stored Name equal
                // to the primary user's name. SetAktiv writes that name, so it picks which of the
                // entries sharing a UserID is active.
                bool bAktiv = Aktiv && (optUser == UserName);          // Zusätzliche absicherung ob Aktiv
                UserData user = AddDBUser(bAktiv, UserID, optUser, DbPath, iniFile, false);
                rsUser.Close();
                RecordSet rs2 = new RecordSet("SELECT * FROM Benutzer", conn);
                while (!rs2.EOF)
                {
                    string optUser2 = rs2.GetValue("Name");
                    // If the primary user also appears in Benutzer, the primary entry is renamed
                    // "Administrator" and is active only when the stored Name is "Administrator".
                    // The Benutzer row is still added as its own restricted entry.
                    if (user.UserName == optUser2)  // Test ob primärer Benutzer gleich dem ersten Benutzer ist
                    {
                        user.UserName = "Administrator";
                        if (ActiveUser == user) { user.Aktiv = false; ActiveUser = null; }
                        if (Aktiv && UserName == user.UserName && ActiveUser == null) { user.Aktiv = true; ActiveUser = user; }
                    }
                    bAktiv = Aktiv && (optUser2 == UserName);                             // Zusätzliche absicherung ob Aktiv          
                    // The ini file sits next to the row's ini file and is named after the user:
                    // for a user "Kasse" in "C:\D\", it becomes "C:\D\Kasse.aop10".
                    string iniFile2 = Path.GetDirectoryName(iniFile) + @"\" + optUser2 + ".aop10";
                    UserData user2 = AddDBUser(bAktiv, UserID, optUser2, DbPath, iniFile2, true);
                    rs2.MoveNext();
                }
                rs2.Close();
                conn.Close();
            }
        }

        /// <summary>
        /// Builds one entry for a user stored inside a per-user database. It becomes ActiveUser
        /// only when asked to and no user is active yet, so the first match wins.
        /// </summary>
        private static UserData AddDBUser(bool Aktiv, int UserID, string UserName, string DbPath, string iniFile, bool IsEingeschr)
        {
            UserData user = new UserData();
            if (Aktiv && ActiveUser == null)   // Bei mehreren Benutzern die Datenbank zusätzlich nach dem aktiven Benutzer durchsuchen
            {
                user.Aktiv = true;
                ActiveUser = user;
            }
            // Marks the entry as coming from a per-user database, so SetAktiv also writes its name
            // back.
            user.IsAllDBUser = true;
            user.UserID = UserID;
            user.UserName = UserName;
            user.DbPath = DbPath;
            user.IniFile = iniFile;
            user.Eingeschr = IsEingeschr;
            mList.Add(user);
            // Several entries share this UserID, so UserById returns the first of them, which is
            // the primary user.
            if (user.UserID > mMaxID) mMaxID = user.UserID;
            Log.Add(" " + user.UserID.ToString().PadLeft(2) + " " + user.UserName + " " + user.DbPath + " Eing=" + user.Eingeschr.ToString());
            return user;
        }

        public static void FillWechselList()
        {
            try
            {
                mWechselList.Clear();
                foreach (UserData user in mList)
                {
                    // Collects the users that are not currently active and can be switched to.
                    if (!user.Aktiv) mWechselList.Add(user);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "FillWechselList");
            }
        }

        public static void SetAktiv(UserData user)
        {
            try
            {
                // Opens Userdat10.udb directly, without the template copy done by OpenUserDb.
                string userDb = BralaLia.GetSetting(BralaLia.mibelixSettings.SettingPath) + "Userdat10.udb";
                Connection conn = clsSecure.OpenUserDb(userDb);
                RecordSet rs = new RecordSet("SELECT * FROM UserDaten", conn);
                rs.MoveFirst();
                while (!rs.EOF)
                {
                    // The matching row is set active. All other active rows are cleared, keeping
                    // at most one active row.
                    if (user.UserID == rs.GetLong("UserID"))
                    {
                        rs.SetBool("Aktiv", true);
                        if (user.IsAllDBUser)
                        {
                            // Stores which user of a shared UserID is active, which
                            // ReadUsersFromDB compares on the next Fill.
                            rs.SetValue("Name", user.UserName);
                        }
                    }
                    else if (rs.GetBool("Aktiv"))
                    {
                        rs.SetBool("Aktiv", false);
                    }
                    rs.MoveNext();
                }
                rs.Update();
                rs.Close();
                conn.Close();

                // The in-memory flags are updated only after the database write, so an exception
                // above leaves them unchanged.
                foreach (UserData usr in mList)
                    usr.Aktiv = false;
                if (ActiveUser != null) ActiveUser.Aktiv = false;
                user.Aktiv = true;
                ActiveUser = user;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "MibelixLogin.SetAktiv");
            }
        }

        public static UserData UserById(int UserId)
        {
            // Returns null when no entry has this ID.
            UserData user = mList.Where(u => u.UserID == UserId).FirstOrDefault();
            return user;
        }

        public static UserData UserByName(string Name)
        {
            // Returns null when no entry has this name; comparison is exact.
            UserData user = mList.Where(u => u.UserName == Name).FirstOrDefault();
            return user;
        }

        /// <summary>
        /// Verbindung öffnet zur Datenbank Userdat10.udb. 
        /// Existiert sie noch nicht, wird sie aus der Userdat10.new neu erzeigt
        /// </summary>
        private static bool OpenUserDb(ref Connection conn)
        {
            // Returns true only with an open connection in conn; every failure path shows a
            // message and returns false.
            try
            {
                // Benutzerdatenbank, Prüfen ob Datei existiert, wenn nicht aus Userdat10.new erstellen
                string userDb = BralaLia.GetSetting(BralaLia.mibelixSettings.SettingPath) + "Userdat10.udb";
                Log.Add("OpenUserDb: " + userDb);
                if (!File.Exists(userDb))
                {
                    string sUserdatNew = BralaLia.GetSetting(BralaLia.mibelixSettings.LoginPath) + "Userdat10.new";
                    Log.Add("CopyNewDb: " + sUserdatNew);
                    if (File.Exists(sUserdatNew))
                    {
                        // Reached only when the target does not exist, so the copy never needs to
                        // overwrite.
                        File.Copy(sUserdatNew, userDb);
                    }
                    else
                    {
                        Log.Add("### NewDB not found ###");
                        MessageBox.Show("Fehler: Datei " + sUserdatNew + " nicht gefunden.", "OpenUserDb");
                    }
                }
                if (File.Exists(userDb))
                {
                    // Use secure connection
                    conn = clsSecure.OpenUserDb(userDb);

                    if (conn == null)
                    {
                        Log.Add("clsSecure: "+clsSecure.LastError);
                        MessageBox.Show(clsSecure.LastError, "clsSecure.OpenUserDb", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    return conn != null;
                }
                else
                {
                    Log.Add("### UserDb not found ###");
                    MessageBox.Show("Fehler: Datei " + userDb + " nicht gefunden.", "OpenUserDb");
                    return false;
                }
            }
            catch (Exception Ex)
            {
                MessageBox.Show(Ex.ToString(), "OpenUserDb");
                return false;
            }
        }
    }

    /// <summary>
    /// One entry of the user list; ToString returns UserName, so list controls display the name.
    /// </summary>
    public class UserData
    {
        public override string ToString()
        {
            return UserName;
        }

        public int UserID { get; set; }
        public string UserName { get; set; }
        public string DbPath { get; set; }
        public string IniFile { get; set; }
        public bool IsAllDBUser { get; set; } = false;
        public bool Eingeschr { get; set; }
        public bool Aktiv { get; set; }
        public bool HasPassword { get; set; }
        internal bool PwdResetAllowed { get; set; }
        internal int DbId { get; set; }
        internal string DbMail { get; set; }
        internal string Rechte { get; set; }
        internal int EingeschrBenutzerId { get; set; }
    }
}
