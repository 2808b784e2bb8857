/*
 * Handles login and user management against the static UserList, whose Items, ActiveUser and
 * NewUser are shared by every instance. Where a user must be chosen or created, it shows the
 * LoginWindow, Wizard or UserChange dialog. Once a user is settled, most paths copy the user's ID,
 * name and database path back through ref parameters and pass the user's Rechte to
 * BralaLia.Rechte.ParseRights; several also set BralaLia.SettingsFile. Login and ChangeUser hand
 * their dialog flow to the private DoLogin and DoChangeUser. An already active user makes DoLogin
 * return at once, so later calls reuse the session.
 */
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using System;
using System.Linq;

namespace Mibelix.Banco.Login
{
    public class MibelixLogin
    {
        private enum PrgTypes
        {
            prgHomebanking,
            prgTicker
        }
        /// <summary>
        /// LoginX-Fehler
        /// </summary>
        public enum LoginXResult
        {
            Success = 0,
            NoPassword = 1,
            UserIdNotFound = 2,
            PasswordInvalid = 3,
            UserNameNotFound = 4,
            Cancel = 5,
            NoUsers = 6,
            /// <summary>
            /// The second group are aliases with the same numeric values as the first, so PwdFalsch
            /// equals PasswordInvalid (3) and OK equals Success (0).
            /// </summary>
            OK = Success,
            Abort = Cancel,
            PwdFalsch = PasswordInvalid,
            UserNotFound = UserNameNotFound,
            UserNotValid = UserIdNotFound
        };
        /// <summary>
        /// Modus für UserLocal
        /// </summary>
        public enum UserMode
        {
            add = 0,
            delete = 1,
            chkExist = 2,
            get = 3,
            changeUId = 4,
            /// <summary>
            /// These aliases share values with the first group: Current is add (0), Unknown is
            /// delete (1), List is get (3) and Demo is changeUId (4), so UserLocal treats them
            /// exactly like those modes.
            /// </summary>
            Current = add,
            Unknown = delete,
            List = get,
            Demo = changeUId
        }
        /// <summary>
        /// Konstruktor
        /// </summary>
        public MibelixLogin()
        {
            // Each new instance clears the log before recording its own creation.
            Log.ClearLog();
            Log.Add("Create DLL");
        }

        /// <summary>
        /// Reads straight through to the static UserList, so every instance sees the same user, and
        /// the value is null until someone is active.
        /// </summary>
        public UserData ActiveUser
        {
            get
            {
                return Mibelix.Banco.Login.UserList.ActiveUser;
            }
        }
        /// <summary>
        /// Neuanlage eines Users
        /// </summary>
        public bool AddUser(ref int UserID, ref string UserName, ref string DbPath)
        {
            Log.Add("AddUser");
            // When the rights check fails, the method returns false without showing the wizard.
            if (Mibelix.Banco.Option.BralaLia.IsAllowed(Mibelix.Banco.Option.BralaLia.mibelixFunctions.UserAddUser, true))
            {
                // NewUser is reset before the wizard runs, so the check after the dialog cannot
                // pick up a user left over from an earlier call.
                UserList.NewUser = null;
                Wizard w = new Wizard();
                w.ShowDialog();

                if (w.Result == true)
                {
                    if (UserList.NewUser != null)
                    {
                        // Even after a user is created, the method returns true only if the user
                        // agrees to switch; answering No leaves the current user active, returns
                        // false and leaves the ref parameters unchanged.
                        if (BralaLia.MsgBox("Der neue Benutzer " + UserList.NewUser.UserName + " wurde erfolgreich angelegt." + System.Environment.NewLine + "Möchten Sie jetzt zu diesem neuen Benutzer wechseln?", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Information) == System.Windows.MessageBoxResult.Yes)
                        {
                            UserList.SetAktiv(UserList.NewUser);
                            UserID = UserList.NewUser.UserID;
                            UserName = UserList.NewUser.UserName;
                            DbPath = UserList.NewUser.DbPath;
                            Procs.ReadBenutzerRights(UserList.NewUser);   // eingeschränkte Benutzer: Rechte aus ihrer Datenbank, wie beim Anmelden
                            // ParseRights consumes the Rechte that ReadBenutzerRights has just
                            // loaded, so the two calls must stay in this order.
                            BralaLia.Rechte.ParseRights(UserList.NewUser.Rechte);
                            return true;
                        }
                    }
                }
                return false;
            }
            else return false;
        }
        /// <summary>
        /// Benutzerdaten ändern
        /// </summary>
        public bool ChangeUser(ref int UserID, ref string UserName, ref string DbPath, ref string SettingsFile, bool fromDemo)
        {
            Log.Add("ChangeUser");
            // SettingsFile is an extra output here that Login does not provide; the choice between
            // the wizard and the user chooser is made in DoChangeUser.
            return DoChangeUser(ref UserID, ref UserName, ref DbPath, ref SettingsFile, fromDemo);
        }
        /// <summary>
        /// Returns the active user's password combined with a unique key. If a password exists and
        /// is entered wrongly, it returns an empty string; a user without a password contributes
        /// the empty initial pwd.
        /// </summary>
        public string ConvertToSQLServer()
        {
            Log.Add("ConvertToSQLServer");
            // The list is loaded only when it is empty or nobody is active, so an existing active
            // user is reused without reloading.
            if (UserList.Items.Count == 0 || UserList.ActiveUser == null)
            {
                UserList.Fill();
            }

            UserData usr;
            string pwd = "", key;

            usr = UserList.ActiveUser;

            // The user is prompted only when a password exists; GetAndCheckPwd fills pwd by
            // reference, and that value is what gets combined with the key below.
            if (Procs.PasswordExists(usr) == true)
            {
                if (Procs.GetAndCheckPwd(ref usr, ref pwd) == true)
                {
                    Log.Add("ConvertToSQLServer: Password korrekt");
                }
                else
                {
                    Log.Add("ConvertToSQLServer: Password falsch");
                    System.Windows.MessageBox.Show("Das eingegebene Passwort ist falsch", "SQL-Server-Umzug");
                    return "";
                }
            }
            else
            {
                Log.Add("ConvertToSQLServer: kein Password");
            }

            // On the no-password path, pwd is still the empty string when it is combined with the
            // key.
            key = Mibelix.Banco.Secure.clsSecure.acGetUniqueKey();
            pwd = Mibelix.Banco.Secure.clsSecure.acCombinePwdAndKey(pwd, key);

            return pwd;
        }

        /// <summary>
        /// Benutzer löschen
        /// </summary>
        public bool DeleteUser()
        {
            Log.Add("DeleteUser");
            // The dialog flow lives in DoDeleteUser, which refuses to proceed when fewer than two
            // users exist.
            return DoDeleteUser();
        }
    
        /// <summary>
        /// Benutzer editieren
        /// </summary>
        public bool EditUser(ref int UserID, ref string UserName, ref string DbPath)
        {
            Log.Add("EditUser");
            // The same lazy load as in ConvertToSQLServer: the list is filled only when it is
            // empty or nobody is active.
            if (Mibelix.Banco.Login.UserList.Items.Count == 0 || Mibelix.Banco.Login.UserList.ActiveUser == null)
            {
                Mibelix.Banco.Login.UserList.Fill();
            }

            UserData usr;
            string pwd = "";
            bool Res = false;
           
            usr = Mibelix.Banco.Login.UserList.ActiveUser;
            // Whether a password exists is determined first and passed in, and pwd receives
            // whatever Procs.EditUser writes by reference. Afterwards only the ID and the name are
            // copied back, both read from UserList.ActiveUser.
            Res = Procs.EditUser(usr, Procs.PasswordExists(usr), ref pwd);
            UserID = UserList.ActiveUser.UserID;
            UserName = UserList.ActiveUser.UserName;

            return Res;
        }
        /// <summary>
        /// Benutzer anmelden
        /// </summary>
        public bool Login(ref int UserID, ref string UserName, ref string DbPath)
        {
            // Any exception raised in the flow, including one from a dialog, is logged, shown in a
            // message box and turned into false.
            try
            {
                // DoLogin sets this flag only when the first-user wizard finished with demo data
                // instead of a real user.
                bool DemoDaten = false;

                Log.Add("Login Start");

                if (DoLogin(ref DemoDaten, UserID) == true)
                {
                    if (DemoDaten == true)
                    {
                        // Demo mode has no UserData behind it. The caller receives the fixed ID
                        // 999 and a placeholder name, DbPath stays as it was passed in, and a
                        // fixed rights string is parsed instead of a user's Rechte.
                        UserID = 999;
                        UserName = "(Demo-Daten)";
                        Log.Add("  Demo-Daten");
                        Mibelix.Banco.Option.BralaLia.Rechte.ParseRights("Mibelix-BanCo-Rights:240@BanCoAdmin");
                    }
                    else
                    {
                        // For a real user, the settings file is switched before that user's rights
                        // are parsed, and both are taken from UserList.ActiveUser as DoLogin left
                        // it.
                        UserID = UserList.ActiveUser.UserID;
                        UserName = UserList.ActiveUser.UserName;
                        DbPath = UserList.ActiveUser.DbPath;
                        Log.Add("  SettingsFile = " + UserList.ActiveUser.IniFile);
                        BralaLia.SettingsFile = UserList.ActiveUser.IniFile;
                        Log.Add("  ParseRights");
                        BralaLia.Rechte.ParseRights(UserList.ActiveUser.Rechte);
                        Log.Add("LoginUser: " + UserID.ToString() + " " + UserName);
                    }
                    return true;
                }
                else
                {
                    Log.Add("  Return false");
                    return false;
                }
            }
            catch (Exception ex)
            {
                Log.Add("Login: " + ex.ToString());
                System.Windows.MessageBox.Show(ex.Message, "MibelixLogin.Login");
                return false;
            }
        }
        /// <summary>
        /// Erweiterter Login mit Aditionals
        /// Bei Fehler kommt als Ergebnis eine Fehlermeldung
        /// </summary>
        public LoginXResult LoginX(ref int UserID, ref string UserName, ref string Password, ref string DbPath)
        {
            Log.Add("LoginX Start");

            UserData usr = null;

            // Unlike Login, this reloads the list on every call and ignores any user who is
            // already active. The caller selects a user by ID first, then by name, and a dialog
            // appears only when both are missing.
            UserList.Fill();

            if (UserList.Items.Count > 0)
            {
                // A nonzero UserID takes precedence, so any UserName passed in is ignored and then
                // overwritten with the found user's name.
                if (UserID != 0)//anhand der UserID den User holen
                {
                    usr = UserList.UserById(UserID);
                    if (usr == null) return LoginXResult.UserIdNotFound;
                    else
                    {
                        // An empty Password is accepted only for a user who has none; if one
                        // exists, the caller gets NoPassword instead of a prompt. For example,
                        // UserID 3 with Password "" for a protected user returns NoPassword (1).
                        if(string.IsNullOrEmpty(Password) == true)
                        {
                            // Noch kein Passwort im User hinterlegt, ist jetzt aber eines vorhanden?
                            bool isThere, isPrompt;
                            if(Procs.PasswordExists(usr, false,out isThere, out isPrompt) == true)
                            {
                                return LoginXResult.NoPassword;                            
                            }
                        }
                        else
                        {
                            // CheckPassword takes usr by reference, so the object that is
                            // activated and read below is whatever the call leaves in usr.
                            if (Procs.CheckPassword(ref usr, Password) == false)
                            {
                                return LoginXResult.PasswordInvalid;
                            }
                        }
                                                                            
                        // SetAktiv is called only when the user is not already marked active.
                        if (!usr.Aktiv) UserList.SetAktiv(usr);
                        UserName = usr.UserName;
                        DbPath = usr.DbPath;
                        BralaLia.SettingsFile = UserList.ActiveUser.IniFile;
                        BralaLia.Rechte.ParseRights(usr.Rechte);
                        return LoginXResult.Success;
                    }
                }
                else if (string.IsNullOrWhiteSpace(UserName) == false)
                {
                    // Name lookup is used only when UserID is 0; a name that is empty or only
                    // whitespace counts as missing and leads to the dialog instead.
                    usr = UserList.UserByName(UserName);
                    if (usr == null) return LoginXResult.UserNameNotFound;
                    else
                    {
                        if (string.IsNullOrEmpty(Password) == true)
                        {
                            // Noch kein Passwort im User hinterlegt, ist jetzt aber eines vorhanden?
                            bool isThere, isPrompt;
                            if (Procs.PasswordExists(usr, false, out isThere, out isPrompt) == true)
                            {
                                return LoginXResult.NoPassword;
                            }
                        }
                        else
                        {
                            if (Procs.CheckPassword(ref usr, Password) == false)
                            {
                                return LoginXResult.PasswordInvalid;
                            }
                        }
                        if (!usr.Aktiv) UserList.SetAktiv(usr);
                        UserID = usr.UserID;
                        DbPath = usr.DbPath;
                        BralaLia.SettingsFile = usr.IniFile;
                        BralaLia.Rechte.ParseRights(usr.Rechte);
                        return LoginXResult.Success;
                    }
                }
                else //LoginWindow aufrufen
                {
                    // With neither ID nor name given, the dialog decides, and closing it without a
                    // user maps to Cancel. On this path Password is neither checked nor filled.
                    LoginWindow LoginWindow = new LoginWindow(false, true);
                    LoginWindow.ShowDialog();

                    usr = LoginWindow.User;
                    LoginWindow = null;
                    
                    if (usr == null)
                    {
                        return LoginXResult.Cancel;
                    }
                    else
                    {
                        UserID = usr.UserID;
                        UserName = usr.UserName;
                        DbPath = usr.DbPath;
                        BralaLia.SettingsFile = usr.IniFile;
                        BralaLia.Rechte.ParseRights(usr.Rechte);

                        Log.Add("LoginUser: " + UserID.ToString() + " " + UserName);
                        return LoginXResult.Success;
                    }
                }
            }
            else
            {
                // An empty user list returns NoUsers at once, without the first-user wizard that
                // Login would show.
                Log.Add(" No Users Return false");
                return LoginXResult.NoUsers;
            }

        }
        /// <summary>
        /// Benutzer anmelden beim Backup
        /// </summary>
        public bool LoginBackup(ref int UserID, ref string UserName, ref string DbPath)
        {
            // Never shows a dialog: it only reports the user who is already active, and returns
            // false if nobody has logged in.
            if (UserList.ActiveUser != null)
            {
                UserID = UserList.ActiveUser.UserID;
                UserName = UserList.ActiveUser.UserName;
                DbPath = UserList.ActiveUser.DbPath;
                return true;
            }
            else
            {
                Log.Add("  Return false");
                return false;
            }
        }
        /// <summary>
        /// Verbindung zum Login herstellen
        /// </summary>
        /// <remarks>Ist veraltet</remarks>
        public bool Connect(int hWnd, int Program)
        {
                    string str = BralaLia.GetSetting(BralaLia.mibelixSettings.BenutzerVerzeichnis);
            // Kept for callers of the older interface; after the message it reports success
            // without connecting anything.
            System.Windows.MessageBox.Show("MibelixNetLogin: Connect wird nicht mehr verwendet");
            return true;
        }
        /// <summary>
        /// Verbindung zum Login trennen
        /// </summary>
        public bool Disconnect()
        {
            try
            {
                Log.Add("Disconnect");
                // Any exception from clearing the list is swallowed and reported only as false.
                UserList.Clear();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Pfad zur Datenbank ändern
        /// </summary>
        public bool ChangePath(int UserId, string newPath)
        {
            try
            {
                Log.Add("ChangePath: " + UserId.ToString() + " " + newPath);
                // The user database is the file Userdat10.udb in the configured user directory,
                // and the row for UserId in UserDaten is updated in place.
                string s = BralaLia.GetSetting(BralaLia.mibelixSettings.BenutzerVerzeichnis) + "Userdat10.udb";
                Connection Userdat = Mibelix.Banco.Secure.clsSecure.OpenUserDb(s);
                RecordSet Users = new RecordSet("SELECT * FROM UserDaten WHERE UserID = " + UserId.ToString(), Userdat);
                Users.MoveFirst();
                // When no row matches, the new path is only remembered in UserList.DbFileBackup
                // and the method returns false.
                if (Users.EOF == true)
                {
                    UserList.DbFileBackup = newPath;
                    return false;
                }
                Users.SetValue("Pfad", newPath);
                Users.Update();
                Users.Close();
                Userdat.Close();
                Log.Add("ChangePath erfolgreich");
                return true;
            }
            catch (Exception ex)
            {
                Log.Add("Fehler: " + ex.ToString());
                System.Windows.MessageBox.Show(ex.Message, "MibelixLogin.ChangePath");
                return false;
            }

        }
        public bool RenewLogin()
        {
            // With nobody active there is nothing to unlock, so it returns true without a dialog;
            // otherwise the re-authentication window's Result is returned.
            UserData usr = Mibelix.Banco.Login.UserList.ActiveUser;
            if (usr != null)
            {
                UserNewLogin frmLog = new UserNewLogin(usr);
                frmLog.ShowDialog();

                return frmLog.Result;
            }
            else return true;
        }
        /// <summary>
        /// A mode-driven helper. changeUId clears the active user, get returns all names in Name,
        /// chkExist tests a name, add creates a user and delete removes one. The list is loaded
        /// only when it is empty.
        /// </summary>
        public bool UserLocal(UserMode Modus, ref string Name, string Pfad)
        {
            string Str = "";
            bool Exist = false;
            int id = 0;
            UserData Usr = null;

            // changeUId returns before the list is touched, so it works even when no users are
            // loaded.
            if (Modus == UserMode.changeUId)
            {
                Mibelix.Banco.Login.UserList.ActiveUser = null;
                return true;
            }

            if (UserList.Items.Count < 1)
            {
                UserList.Fill();
            }

            // For add and delete, only restricted users (Eingeschr) count as a match; for
            // chkExist, any user with that name matches. The first match ends the loop.
            foreach (UserData u in Mibelix.Banco.Login.UserList.Items)
            {
                if (Modus == UserMode.get)
                {
                    // Each name is preceded by a tab, and one more tab is added after the loop.
                    // Users A and B give tab, A, tab, B, tab, and an empty list gives a single
                    // tab.
                    Str = Str + "\t" + u.UserName;
                }
                else
                {
                    if (Name == u.UserName)
                    {
                        if (u.Eingeschr)
                        {
                            Exist = true;
                            Usr = u;
                            break;
                        }
                        else
                        {
                            if (Modus == UserMode.chkExist)
                            {
                                Exist = true;
                                Usr = u;
                                break;
                            }
                        }
                    }
                }
            }

            Str = Str + "\t";
            if (Modus == UserMode.add)
            {

                if (Exist)
                {
                    System.Windows.MessageBox.Show("Ein Benutzer mit diesem Namen existiert bereits!");
                    return false;
                }
                else
                {
                    // A new ID is one more than the highest existing ID, and the file name pads it
                    // to three digits. With MaxID 6, the ID is 7 and the file is
                    // BanCoUser007.aop10 in the user directory.
                    id = UserList.MaxID + 1;
                    string DbPath = BralaLia.GetSetting(Option.BralaLia.mibelixSettings.BenutzerVerzeichnis) + "BanCoUser" + id.ToString().PadLeft(3, '0') + ".aop10";
                    Procs.AddUser(id, Name, Pfad, DbPath, true);
                    return true;
                }
            }
            else if (Modus == UserMode.delete)
            {
                // A name that matched no restricted user falls through to the final return false.
                if (Exist)
                {
                    UserList.Delete(Usr.UserID);
                    return true;
                }
            }
            else if (Modus == UserMode.get)
            {
                Name = Str;
                return true;
            }
            else if (Modus == UserMode.chkExist)
            {
                return Exist;
            }
            else
            {
                // No named mode reaches this branch, because changeUId has already returned; only
                // values outside the enum end up here.
                return false;
            }
            return false;
        }

        /// <summary>
        /// LastID lesen
        /// </summary>
        public int UserLocalID
        {
            get
            {
                // With an active user, that user's restricted-user ID is returned; otherwise the
                // stored LastEingeschrUserID, which is what the setter writes.
                if (UserList.ActiveUser != null)
                {
                    return UserList.ActiveUser.EingeschrBenutzerId;
                }
                else return UserList.LastEingeschrUserID;
            }

            set
            {
                UserList.LastEingeschrUserID = value;
            }
        }
        public string UserName
        {
            // Reads and writes the active user's name directly, so it needs UserList.ActiveUser to
            // be set.
            get
            {
                return UserList.ActiveUser.UserName;
            }

            set
            {
                UserList.ActiveUser.UserName = value;
            }
        }
        /// <summary>
        /// Anzahl der Nutzer
        /// </summary>
        public int UserCount
        {
            get
            {
                return UserList.Items.Count;
            }
        }
        #region private - alles neu
        /// <summary>
        /// Decides who is logged in and stores that user in UserList.ActiveUser. It returns true
        /// for an already active user, for a user found by nonzero ID, for a user chosen in
        /// LoginWindow, or after a completed first-user wizard; fromBackup is passed on to the
        /// dialog.
        /// </summary>
        private bool DoLogin(ref bool DemoDaten, int UserId, bool fromBackup = false)
        {
            try
            {
                // An active user short-circuits everything, so repeated Login calls reuse the
                // session without reloading or prompting.
                if (UserList.ActiveUser != null)
                {
                    return true;
                }
                
                UserList.Fill();

                if (UserList.Items.Count > 0)
                {
                    // A known nonzero ID skips the dialog entirely, with rights read before the
                    // user is activated. An unknown ID falls through to the dialog rather than
                    // failing.
                    if (UserId != 0)//anhand der UserID den User holen
                    {
                        UserData usr = UserList.UserById(UserId);
                        if (usr != null)
                        {
                            Procs.ReadBenutzerRights(usr);
                            UserList.ActiveUser = usr;
                            return true;
                        }
                    }

                    LoginWindow frmLog = new LoginWindow(fromBackup, false);
                    frmLog.ShowDialog();

                    UserData usr2 = frmLog.User;
                    frmLog = null;

                    // When the dialog returns no user, the list is reloaded. If it is now empty,
                    // DoLogin recurses with ID 0 to reach the first-user wizard, but that result
                    // is discarded and false is returned with nobody active.
                    if (usr2 == null)
                    {
                        Log.Add("  user == null");
                        UserList.Fill();
                        if (UserList.Items.Count == 0)
                        {
                            DoLogin(ref DemoDaten, 0);
                        }
                        UserList.ActiveUser = null;
                        return false;
                    }
                    Log.Add("  user.UserName = " + usr2.UserName);

                    UserList.ActiveUser = usr2;

                    return true;
                }
                else
                {
                    // erster User wird angelegt
                    Log.Add("  Erster Benutzer");
                    // With no users at all, the first-user wizard runs and ActiveUser is reset
                    // afterwards. If the wizard created a real user, the method recurses with ID
                    // 0, which reloads the list and shows LoginWindow; with demo data it returns
                    // true at once and DemoDaten set.
                    Wizard wiz = new Wizard(true);
                    wiz.ShowDialog();
                    UserList.ActiveUser = null;
                    Log.Add("  wiz.Result = " + wiz.Result.ToString());
                    if (wiz.Result == true)
                    {
                        DemoDaten = wiz.DemoDaten;
                        if (DemoDaten == false)
                        {
                            return DoLogin(ref DemoDaten, 0);
                        }
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Add("DoLogin: " + ex.ToString());
                System.Windows.MessageBox.Show(ex.Message, "Login.DoLogin");
                return false;
            }
        }

        /// <summary>
        /// Benutzerdaten ändern
        /// </summary>
        private bool DoChangeUser(ref int UserID, ref string UserName, ref string DbPath, ref string SettingsFile, bool FromDemo)
        {
            try
            {
                bool NewWizard = false;

                // Coming from demo data with no users, or from a normal session with only one
                // user, there is nothing to switch to, so the wizard offers to create a user
                // instead, who then becomes the active user.
                if (FromDemo == true)
                {
                    if (UserList.Items.Count == 0)
                    {
                        //Wizard aufrufen
                        NewWizard = true;
                    }
                }
                else
                {
                    if (UserList.Items.Count == 1)
                    {
                        //Wizard aufrufen
                        NewWizard = true;
                    }
                }

                if (NewWizard == true)
                {
                    UserList.NewUser = null;
                    Wizard wiz = new Wizard();
                    wiz.ShowDialog();

                    // Cancelling the wizard, or finishing it without a new user, returns false and
                    // leaves the ref parameters as they were.
                    if (!wiz.Result || UserList.NewUser == null) return false;
                    UserList.SetAktiv(UserList.NewUser);
                    UserID = UserList.ActiveUser.UserID;
                    UserName = UserList.ActiveUser.UserName;
                    DbPath = UserList.ActiveUser.DbPath;
                    SettingsFile = UserList.ActiveUser.IniFile;
                    BralaLia.Rechte.ParseRights(UserList.ActiveUser.Rechte);
                    return true;
                }
                else
                {
                    // Otherwise the chooser dialog picks the user. FromDemo is passed through, and
                    // the second argument is false here, whereas DoDeleteUser passes true.
                    UserChange frmUser = new UserChange(FromDemo, false);
                    frmUser.ShowDialog();

                    UserData usr = frmUser.User;
                    frmUser = null;

                    if (usr == null)
                    {
                        return false;
                    }

                    // The chosen user is activated first, because the outputs below are read from
                    // UserList.ActiveUser and not from usr.
                    UserList.SetAktiv(usr);

                    UserID = UserList.ActiveUser.UserID;
                    UserName = UserList.ActiveUser.UserName;
                    DbPath = UserList.ActiveUser.DbPath;
                    SettingsFile = UserList.ActiveUser.IniFile;
                    BralaLia.Rechte.ParseRights(UserList.ActiveUser.Rechte);

                    return true;
                }
            }
            catch (Exception ex)
            {
                Log.Add("MibelixLogin.DoChangeUser: " + ex.ToString());
                System.Windows.MessageBox.Show(ex.Message, "DoChangeUser");
                return false;
            }
        }
        /// <summary>
        /// Benutzer löschen
        /// </summary>
        private bool DoDeleteUser()
        {
            // With fewer than two users the method stops here, so a single remaining user only
            // gets the message and false.
            if (UserList.Items.Count < 2)
            {
                System.Windows.MessageBox.Show("Es gibt keine Benutzer, die gelöscht werden können.", "Benutzer löschen", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                return false;
            }
            else
            {
                // The result is true exactly when the dialog hands back a user, and false when it
                // closes without one.
                UserChange frmUser = new UserChange(false, true);
                frmUser.ShowDialog();

                UserData usr = frmUser.User;
                frmUser = null;

                if (usr == null)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        private void FireOnConnect()
        {
        }
        #endregion		//private
    }
}
