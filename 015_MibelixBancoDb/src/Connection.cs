/*
 * Wraps one database session whose backend is an SQLite file, an Access file reached through
 * OleDb, or a SQL Server database described by an XML file. Each query, transaction and schema
 * call goes to the connection that dbType selects. A connection must be set up first, by Open or a
 * constructor: Open picks the backend from the path, may fall back between SQLite and OleDb, and
 * stores the instance in a static slot that UseConnection copies into other instances. GetMax
 * remembers the last table and ID, so repeated calls return rising numbers. The SQL Server paths
 * build connection strings from the XML, which they may rewrite with encrypted credentials.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Data.SQLite;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using System.Xml;
using System.Data;

using Mibelix.Banco.Option;
using System.IO;
using System.Data.Common;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Login;

namespace Mibelix.Banco.Db
{
    [ComVisible(true)]
    [ProgId("MibelixNet")]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("13CB6DE0-D832-4CBB-BC68-44E29AC94581")]
    public partial class Connection : Mibelix.Banco.Db.IConHelper, IDisposable
    {
        #region Property

        /// <summary>
        /// Leaves every connection open and only forces a full garbage collection, then waits for
        /// pending finalizers. Closing and disposing the connections is done by Close, which ends
        /// with the same two calls.
        /// </summary>
        public void Dispose()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// The branching methods below use only the connection that matches dbType, so a caller who
        /// opens or swaps one of these public fields directly must keep dbType in step.
        /// </summary>
        public System.Data.SQLite.SQLiteConnection consql;
        public System.Data.OleDb.OleDbConnection conado;
        public System.Data.SqlClient.SqlConnection conserver;
        
        /// <summary>
        /// Open transaction per backend, set by BeginTrans or BeginADOTrans and set back to null by
        /// CommitTrans and RollbackTrans, which both do nothing when the field is already null.
        /// </summary>
        private System.Data.SQLite.SQLiteTransaction mTrans;
        private System.Data.OleDb.OleDbTransaction mTransADO;
        private System.Data.SqlClient.SqlTransaction mTransServer;

        /// <summary>
        /// Adapters and commands registered through the Adaptor and Command setters, so that Close
        /// can dispose them before closing consql. Open creates these lists only on its SQLite
        /// path, and while they are null, registering and removing do nothing.
        /// </summary>
        private List<SQLiteDataAdapter> mAdaptor;
        private List<SQLiteCommand> mCommand;

        /// <summary>
        /// sDBPath is the opened file, or the XML settings file for SQL Server, and DBPath returns
        /// it. sSQLDBName is the database name read from that XML, and it is what Vacuum shrinks.
        /// </summary>
        private string sDBPath, sSQLDBName;
        /// <summary>
        /// Starts as Sqlite. Constructors and Open may switch it, and every branching method reads
        /// it to pick a connection.
        /// </summary>
        private eDBType dbType = eDBType.Sqlite;
        /// <summary>
        /// Each XML reader below writes this as a side effect: Servertype text 1 gives
        /// MsSqlSrv2000, 2 gives MsSqlSrv2005, and any other text gives MsSqlSrv2008.
        /// </summary>
        private eDbServerType serverType;
        /// <summary>
        /// Write-only: each assignment appends, and List allows duplicates. An adapter assigned
        /// twice is listed twice and needs two RemoveAdaptor calls, since Remove drops only the
        /// first match.
        /// </summary>
        public SQLiteDataAdapter Adaptor
        {
            set
            {
                if (mAdaptor != null)
                    mAdaptor.Add(value);
            }
        }
        /// <summary>
        /// Taking an adapter off the list when the caller disposes it itself keeps Close from
        /// disposing it again later.
        /// </summary>
        public void RemoveAdaptor(SQLiteDataAdapter da)
        {
            if (mAdaptor != null)
                mAdaptor.Remove(da);
        }

        /// <summary>
        /// Works like Adaptor, but for commands: each assignment appends to the list that Close
        /// disposes.
        /// </summary>
        public SQLiteCommand Command
        {
            set
            {
                if (mCommand != null)
                    mCommand.Add(value);
            }
        }
        /// <summary>
        /// Removes the first matching entry, and returns silently when the command is not listed or
        /// the list was never created.
        /// </summary>
        public void RemoveCommand(SQLiteCommand da)
        {
            if (mCommand != null)
                mCommand.Remove(da);
        }

        /// <summary>
        /// OpenSQLite sets mbPassword when its test read reports an encrypted file, meaning the key
        /// was wrong or missing; State then returns 2. mbPassEmpty records that the last successful
        /// SQLite open used an empty password.
        /// </summary>
        private bool mbPassword = false;
        private bool mbPassEmpty = false;
        /// <summary>
        /// Set by the four-argument constructor and carried along by UseConnection.
        /// </summary>
        private bool mbVerbose = true;
        /// <summary>
        /// Memory shared by GetMax and its two helpers: the table and value of the last maximum
        /// handed out, used to keep returned IDs rising while new rows are not yet written.
        /// </summary>
        private string mLastTable = "";
        private int mLastID = 0;

        /// <summary>
        /// True by default. OpenSQLServer clears it for .alfsqladmin files, or when the Einstellung
        /// option decrypts to SQL_UNCRYPT, and it runs CheckSQLServerKey only while this stays
        /// true.
        /// </summary>
        private bool bSQLCrypt = true;

        /// <summary>
        /// Die zuletzt geöffnete Benutzerdatenbank (.alfdb/.alfsql), gesetzt von Open, gelesen von UseConnection.
        /// </summary>
        private static class Global
        {
            /// <summary>
            /// One slot per process. Every Open of a path containing .alfdb or .alfsql overwrites
            /// it, even when the SQLite key check failed, and UseConnection called before any such
            /// Open throws a NullReferenceException on it.
            /// </summary>
            public static Connection gConn;
        }
        #endregion
        #region Constructor

        /// <summary>
        /// Opens nothing; the instance stays unusable until Open, UseConnection or a direct
        /// assignment of a connection field.
        /// </summary>
        public Connection()
        {
            dbType = eDBType.Sqlite;
        }
        /// <summary>
        /// Wraps a connection opened elsewhere without opening or testing it. dbType stays Sqlite
        /// and the adapter and command lists stay null, so registering them does nothing and Close
        /// only closes the connection.
        /// </summary>
        public Connection(SQLiteConnection Sqlite)
        {
            try
            {
                consql = Sqlite;
                // Only connection strings that contain ".alfdb7" set sDBPath. If the cut text
                // still contains "Password", the path stays empty so no key ends up stored in it.
                int p = consql.ConnectionString.IndexOf(".alfdb7");
                if (p > -1)
                {
                    // Example: in "Data Source=C:\d.alfdb7;Version=3" the match is at 16, so the
                    // first 23 characters are kept and sDBPath becomes "Data Source=C:\d.alfdb7",
                    // prefix included.
                    sDBPath = consql.ConnectionString.Substring(0, p + 7);
                    if (sDBPath.IndexOf("Password") > -1)
                        sDBPath = "";
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as a null argument, leaves consql null and is rethrown with
                // the constructor's name in the message and the original as the inner exception.
                consql = null;
                throw new Exception("Connection: SQLiteConnection" + Environment.NewLine + ex.Message, ex);
            }
        }
        public Connection(string db)
        {
            dbType = eDBType.Sqlite;
            // Opens as SQLite with no key; Open still switches to SQL Server when the path
            // contains alfsql.
            Open(db, "");
        }
        public Connection(string db, string password)
        {
            dbType = eDBType.Sqlite;
            // The password serves as the SQLite key, or as the Access password if Open falls back
            // to OleDb.
            Open(db, password);
        }
        public Connection(string db, string password, bool isSQLite)
        {
            // Fallback für 3.X
            dbType = isSQLite ==false ? eDBType.Access : eDBType.Sqlite;
            // dbType only picks the first attempt: Open forces SQL Server for a path containing
            // alfsql and may fall back between SQLite and OleDb.
            Open(db, password);
        }
        public Connection(string db, string password, bool isSQLite, bool bVerbose)
        {
            // Fallback für 3.X
            dbType = isSQLite == false ? eDBType.Access : eDBType.Sqlite;
            // Set before Open so that it is already in place while the database opens.
            mbVerbose = bVerbose;
            Open(db, password);
        }
        #endregion
        #region Method

        #region Datenbankfunktionen
        /// <summary>
        /// Copies every field of the global connection into this instance, so both share the same
        /// connection, transaction and list objects, and closing either closes the shared
        /// connection. The copy is taken once, so a transaction begun later on the global instance
        /// is not seen here. The method returns the global instance, not this one.
        /// </summary>
        public Mibelix.Banco.Db.Connection UseConnection()
        {
            conado = Global.gConn.conado;
            conserver = Global.gConn.conserver;
            consql = Global.gConn.consql;
            mTrans = Global.gConn.mTrans;
            mTransADO = Global.gConn.mTransADO;
            mTransServer = Global.gConn.mTransServer;
            mAdaptor = Global.gConn.mAdaptor;
            mCommand = Global.gConn.mCommand;
            sDBPath = Global.gConn.sDBPath;
            sSQLDBName = Global.gConn.sSQLDBName;
            mbPassword = Global.gConn.mbPassword;
            mbPassEmpty = Global.gConn.mbPassEmpty;
            mbVerbose = Global.gConn.mbVerbose;
            mLastTable = Global.gConn.mLastTable;
            mLastID = Global.gConn.mLastID;
            dbType = Global.gConn.dbType;
            serverType = Global.gConn.serverType;
            bSQLCrypt = Global.gConn.bSQLCrypt;
            return Global.gConn;
        }
        /// <summary>
        /// Only SQL Server switches databases; for SQLite and Access it returns true without doing
        /// anything. Any exception, such as an unknown database name or a closed connection, gives
        /// false.
        /// </summary>
        public bool ChangeDatabase(string db)
        {
            try
            {
                if (dbType == eDBType.SQL_Server)
                    conserver.ChangeDatabase(db);
            }
            catch
            { return false; }
            return true;
        }
        public bool ChangePassword(string sPassword)
        {
            try
            {
                if (dbType == eDBType.Sqlite)
                {
                    SQLiteCommand sqlite_cmd = consql.CreateCommand();
                    sqlite_cmd.CommandText = "SELECT quote($newPassword);";
                    sqlite_cmd.Parameters.AddWithValue("$newPassword", sPassword);
                    var hexPasswd = (string)sqlite_cmd.ExecuteScalar();

                    sqlite_cmd.CommandText = "PRAGMA rekey = " + hexPasswd;
                    sqlite_cmd.Parameters.Clear();
                    sqlite_cmd.ExecuteNonQuery();
                }
            }
            catch
            { return false; }
            return true;
        }
        /// <summary>
        /// Restores the Optionen password from the Daten row with Typ 200, the row
        /// SetCurrentPassword writes. With an empty Key column, the Daten value is taken. When Key
        /// and Daten extract to the same key, the Key value is taken. When they differ, the Daten
        /// value is restored, a warning is shown and false is returned. A missing row gives a
        /// warning and false, and any exception gives false.
        /// </summary>
        public bool ResetSQLPassword()
        {
            try
            {
                RecordSet Options = new RecordSet("Select * from Optionen",this);
                RecordSet PW = new RecordSet("Select * from Daten where Typ = 200",this);
                if (PW.RecordCount < 1)
                {
                    System.Windows.MessageBox.Show("Das Passwort konnte nicht gefunden werden!", "Reset Passwort", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }
                // Both stored texts go through ExtractKey, so the comparison is made on extracted
                // keys rather than on the stored text.
                string sOldPW = MibelixCrypt.ExtractKey(PW.GetValue("Daten"));
                string sOldPWKey = PW.GetValue("[Key]").Trim();
                if (sOldPWKey !="")
                {
                    sOldPWKey = MibelixCrypt.ExtractKey(sOldPWKey);
                    if (sOldPW != sOldPWKey)//das Passwort des alten Schlüssels ist nicht mehr vorhanden
                    {
                        // This branch returns early, so it saves and closes both record sets
                        // itself.
                        Options.SetValue("Passwort", PW.GetValue("Daten"));
                        Options.Update();
                        Options.Close();
                        PW.Close();
                        System.Windows.MessageBox.Show("Der aktuelle Password konnte nicht zurückgesetzt werden!\r\nEs wurde die Ursprüngliche Passwort beim erstmalige Umzug auf der SQL-Server zurückgesetzt.\r\nBitte versuchen Sie MIBELIX-BanCo zu starten und verwenden Sie die damalige Passwort", "SQL PAsswort zurücksetzen", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return false;
                    }
                    Options.SetValue("Passwort", PW.GetValue("[Key]"));
                }
                else
                {
                    Options.SetValue("Passwort", PW.GetValue("Daten"));
                }
                Options.Update();
                Options.Close();
                PW.Close();
            }
            catch
            { return false; }
            return true;
        }
        /// <summary>
        /// Stores the current Optionen password, encrypted with the standard key, in the Key column
        /// of the Typ 200 row of Daten. When that row is missing, it is created with the next ID
        /// and the same value in Daten, so right after creation Key and Daten match, which
        /// ResetSQLPassword later checks. Any failure returns false.
        /// </summary>
        public bool SetCurrentPassword()
        {
            try
            {
                RecordSet Options = new RecordSet("Select * from Optionen", this);
                RecordSet PW = new RecordSet("Select * from Daten where Typ = 200", this);
                string sCurPW = Options.GetValue("Passwort");
                // The standard key is set first because OpenSQLServer leaves a key taken from
                // PasswortKey active.
                MibelixCrypt.SetStandardKey();
                sCurPW = MibelixCrypt.Crypt(sCurPW);
                if (PW.RecordCount < 1)
                {
                    PW.AddNew();
                    // GetMax returns 0 for an empty table, so the first row gets ID 1. GetMax also
                    // raises its remembered ID, so a second insert made before this row is written
                    // still gets a new number.
                    int nr = GetMax("ID", "Daten") + 1;
                    PW.SetLong("ID", nr);
                    PW.SetLong("Typ", 200);
                    PW.SetLong("BankID", 0);
                    PW.SetLong("Flag", 0);
                    PW.SetValue("Datum", MibelixProcs.ConvDate2Hbci(DateTime.Now));
                    PW.SetValue("Zeit", MibelixProcs.ConvTime2Hbci(DateTime.Now));
                    PW.SetValue("Titel", "");
                    PW.SetValue("Daten", sCurPW);
                    PW.SetValue("SQL", "");
                }
                PW.SetValue("Key", sCurPW);
                PW.Update();
                PW.Close();
                Options.Close();
            }
            catch
            { return false; }
            return true;
        }
        /// <summary>
        /// Disposes the registered SQLite adapters and commands before closing and disposing
        /// consql. It then clears every SQLite pool, whatever the backend, and forces a collection
        /// so that released handles are finalized. All exceptions are swallowed, so Close never
        /// reports failure, and the lists and transaction fields are left as they are.
        /// </summary>
        public void Close()
        {
            try
            {
                if (dbType == eDBType.Sqlite)
                {
                    if (consql != null)
                    {
                        if (mAdaptor != null)
                        {
                            for(int i = 0; i<mAdaptor.Count; i++)
                            {
                                mAdaptor[i].Dispose();
                            }
                        }
                        if (mCommand != null)
                        {
                            for (int i = 0; i < mCommand.Count; i++)
                            {
                                mCommand[i].Dispose();
                            }
                        }
                        consql.Close();
                        consql.Dispose();
                    }
                }
                else if (dbType == eDBType.Access)
                {
                    if (conado != null)
                    {
                        conado.Close();
                        conado.Dispose();
                    }
                }
                else if (dbType == eDBType.SQL_Server)
                {
                    if (conserver != null)
                    {
                        conserver.Close();
                        conserver.Dispose();
                    }
                }
                // Clearing the pools makes pooled SQLite connections really close, so the database
                // file is no longer held open after Close.
                SQLiteConnection.ClearAllPools();
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            catch 
            {
            }
        }
        public bool ConvertToADO(string sADODB, string sPassword)
        {
            return true;
        }
        /// <summary>
        /// Returns null before any open. For SQLite it is the path as opened, including the extra
        /// leading backslash OpenSQLite adds to UNC paths. For SQL Server it is the XML settings
        /// file, and after the SQLiteConnection constructor it is the cut connection-string prefix
        /// or empty.
        /// </summary>
        public string DBPath()
        {
            return sDBPath;
        }
        public string SQLDBName()
        {
            return sSQLDBName;
        }
        /// <summary>
        /// Whether SQL Server data is treated as encrypted. OpenSQLServer sets it, and a caller may
        /// override it after opening.
        /// </summary>
        public bool SQLCrypt
        {
            get { return bSQLCrypt; }
            set { bSQLCrypt = value; }
        }
        #endregion
        #region Transaction
        /// <summary>
        /// Starts a transaction on SQLite or Access and returns false if that fails, in which case
        /// the field keeps its previous value. For SQL Server nothing is started and true is
        /// returned.
        /// </summary>
        public bool BeginTrans()
        {
            try
            {
                if (dbType == eDBType.Sqlite)
                    mTrans = consql.BeginTransaction();
                else if (dbType == eDBType.Access)
                    mTransADO = conado.BeginTransaction();
            }
            catch { return false; }
            return true;
        }
        /// <summary>
        /// Unlike BeginTrans, this has no catch, so a null or closed conado throws to the caller.
        /// The returned transaction is the one stored in mTransADO, which lets ExecuteADO attach it
        /// to its command.
        /// </summary>
        public OleDbTransaction BeginADOTrans()
        {
            mTransADO = conado.BeginTransaction();
            return mTransADO;
        }
        public void CommitTrans()
        {
            // Commit errors are passed on to the caller, so a failed commit does not go
            // unnoticed. A committed or rolled back transaction is let go, so a further
            // CommitTrans or RollbackTrans without a new BeginTrans does nothing.
            try
            {
                if (dbType == eDBType.Sqlite)
                {
                    if (mTrans != null)
                        mTrans.Commit();
                    mTrans = null;
                }
                else if (dbType == eDBType.Access)
                {
                    if (mTransADO != null)
                        mTransADO.Commit();
                    mTransADO = null;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Connection: CommitTrans" + Environment.NewLine + ex.Message, ex);
            }
        }
        /// <summary>
        /// Rollback errors propagate unwrapped, and the field is then not cleared because the null
        /// assignment is skipped. For SQL Server nothing is rolled back.
        /// </summary>
        public void RollbackTrans()
        {
            if (dbType == eDBType.Sqlite)
            {
                if (mTrans != null)
                    mTrans.Rollback();
                mTrans = null;
            }
            else if (dbType == eDBType.Access)
            {
                if (mTransADO != null)
                    mTransADO.Rollback();
                mTransADO = null;
            }
            else if (dbType == eDBType.SQL_Server)
            {
            }
        }
        #endregion
        #region Query

        /// <summary>
        /// Runs one statement as given on the connection that matches dbType. Errors are rethrown
        /// with the SQL text in the message, so the method either returns true or throws. Only SQL
        /// Server commands get a 120-second timeout; the others keep their provider's default.
        /// </summary>
        public bool Execute(string SQL)
        {
            try
            {
                if (dbType == eDBType.Sqlite)
                {
                    using (var cmd = consql.CreateCommand())
                    {
                        cmd.CommandText = SQL;
                        cmd.ExecuteNonQuery();
                    }
                }
                else if (dbType == eDBType.Access)
                {
                    using (var cmd = conado.CreateCommand())
                    {
                        cmd.CommandText = SQL;
                        cmd.ExecuteNonQuery();
                    }
                }
                else if (dbType == eDBType.SQL_Server)
                {
                    using (SqlCommand cmd = conserver.CreateCommand())
                    {
                        cmd.CommandText = SQL;
                        cmd.CommandTimeout = 120;
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Connection: Execute\r\n" + SQL + "\r\n\r\n" + ex.Message, ex);
            }
            return true;
        }

        /// <summary>
        /// As Execute(SQL), with the values passed as parameters @p0, @p1, ... (Access binds them in
        /// this order).
        /// </summary>
        public bool Execute(string SQL, params object[] Werte)
        {
            try
            {
                // Anything other than Sqlite or Access uses conserver. Example: Execute("update
                // Daten set Titel=@p0 where ID=@p1", "x", 5) binds @p0 to "x" and @p1 to 5. With
                // no values the statement runs without parameters, and a null array throws and is
                // wrapped like other errors.
                IDbConnection con = dbType == eDBType.Sqlite ? consql : dbType == eDBType.Access ? (IDbConnection)conado : conserver;
                using (IDbCommand cmd = con.CreateCommand())
                {
                    cmd.CommandText = SQL;
                    for (int i = 0; i < Werte.Length; i++)
                    {
                        IDbDataParameter par = cmd.CreateParameter();
                        par.ParameterName = "@p" + i.ToString();
                        par.Value = Werte[i];
                        cmd.Parameters.Add(par);
                    }
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Connection: Execute\r\n" + SQL + "\r\n\r\n" + ex.Message, ex);
            }
            return true;
        }

        /// <summary>
        /// Access only: each call runs its statement in its own transaction and commits it. On
        /// failure the transaction is disposed without a commit, which rolls it back, and the error
        /// is rethrown with the method's name. The local variable shares the field's name, and
        /// BeginADOTrans stores the same transaction in the field too.
        /// </summary>
        public bool ExecuteADO(string SQL)
        {
            OleDbTransaction mTransADO = BeginADOTrans();
            try
            {
                using (OleDbCommand cmd = conado.CreateCommand())
                {
                    cmd.Transaction = mTransADO;
                    cmd.CommandText = SQL;
                    cmd.ExecuteNonQuery();
                    mTransADO.Commit();
                    mTransADO.Dispose();
                    cmd.Dispose();
                }
            }
            catch (Exception ex)
            {
                mTransADO.Dispose();
                throw new Exception("Connection: Execute" + Environment.NewLine + ex.Message, ex);
            }
            return true;
        }
        #endregion
        #region Tools

        /// <summary>
        /// Returns the current maximum of Key in sTable, routed by dbType to one of three identical
        /// query-and-adjust routines. For Key ID on the same table as the last call, a maximum not
        /// above the remembered value is raised to that value plus one. Example: for table Daten
        /// with 10 remembered and a database maximum still at 10 because the new row is unsaved,
        /// the call returns 11 and remembers 11. An empty table returns 0 and leaves the memory
        /// unchanged.
        /// </summary>
        public int GetMax(string Key, string sTable)
        {
            bool bAdd = true;
            // The pseudo name UmsWithoutAdd queries Umsätze but skips the raise, returning the raw
            // maximum while still updating the memory.
            if (sTable == "UmsWithoutAdd")
            {
                bAdd = false;
                sTable = "Umsätze";
            }
            if (dbType == eDBType.SQL_Server)
                return GetMaxServer(Key, sTable, bAdd);
            else if (dbType == eDBType.Access)
                return GetMaxADO(Key, sTable, bAdd);
            else
            {
                try
                {
                    SQLiteCommand cmd;
                    SQLiteDataAdapter da;
                    DataTable dt;

                    // Key and table are pasted into the SQL text, so they must be valid column and
                    // table names.
                    cmd = new SQLiteCommand("Select Max(" + Key + ") from " + sTable, consql);
                    da = new SQLiteDataAdapter(cmd);
                    dt = new DataTable();
                    da.SelectCommand = cmd;
                    da.Fill(dt);
                    if (dt.Rows.Count > 0)
                    {
                        // MAX over no rows yields NULL, which ToString turns into an empty string,
                        // so this check is what makes an empty table return 0.
                        if (dt.Rows[0][0].ToString() != "")
                        {
                            // A non-integer maximum makes Convert.ToInt32 throw, and the error is
                            // rethrown below with the method name.
                            int i = Convert.ToInt32(dt.Rows[0][0].ToString());
                            if (sTable == LastTable && Key == "ID" && i <= LastID && bAdd)
                                i = LastID + 1;
                            LastID = i;
                            LastTable = sTable;
                            return i;
                        }
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception("MibelixConnection: GetMaxID" + Environment.NewLine + ex.Message, ex);
                }
                return 0;
            }
        }
        /// <summary>
        /// SqlClient version of the SQLite branch in GetMax, with the same NULL check and the same
        /// raise of the remembered ID.
        /// </summary>
        private int GetMaxServer(string Key, string sTable, bool bAdd)
        {
            try
            {
                SqlCommand cmd;
                SqlDataAdapter da;
                DataTable dt;
                cmd = new SqlCommand("Select Max(" + Key + ") from " + sTable, conserver);
                da = new SqlDataAdapter(cmd);
                dt = new DataTable();
                da.SelectCommand = cmd;
                da.Fill(dt);
                if (dt.Rows.Count > 0)
                {
                    if (dt.Rows[0][0].ToString() != "")
                    {
                        int i = Convert.ToInt32(dt.Rows[0][0].ToString());
                        if (sTable == LastTable && Key == "ID" && i <= LastID && bAdd)
                            i = LastID + 1;
                        LastID = i;
                        LastTable = sTable;
                        return i;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("MibelixConnection: GetMaxServer" + Environment.NewLine + ex.Message, ex);
            }
            return 0;
        }
        /// <summary>
        /// OleDb version of the same logic, used for Access.
        /// </summary>
        private int GetMaxADO(string Key, string sTable, bool bAdd)
        {
            try
            {
                OleDbCommand cmd;
                OleDbDataAdapter da;
                DataTable dt;
                cmd = new OleDbCommand("Select Max(" + Key + ") from " + sTable, conado);
                da = new OleDbDataAdapter(cmd);
                dt = new DataTable();
                da.SelectCommand = cmd;
                da.Fill(dt);
                if (dt.Rows.Count > 0)
                {
                    if (dt.Rows[0][0].ToString() != "")
                    {
                        int i = Convert.ToInt32(dt.Rows[0][0].ToString());
                        if (sTable == LastTable && Key == "ID" && i <= LastID && bAdd)
                            i = LastID + 1;
                        LastID = i;
                        LastTable = sTable;
                        return i;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("MibelixConnection: GetMaxADO" + Environment.NewLine + ex.Message, ex);
            }
            return 0;
        }
        /// <summary>
        /// Creates a table holding only an auto-incrementing integer primary key ID when Tables
        /// does not list it, and returns true when it is already listed. The lookup is
        /// case-sensitive, so Kunden does not match kunden; a create is then tried, and SQLite
        /// rejects it. Tables returns an empty list for Access, so there the create is always
        /// tried. Errors give false.
        /// </summary>
        public bool CreateTable(string Table)
        {
            try
            {
                List<string> spalten = Tables();
                if (spalten.IndexOf(Table) < 0)
                {
                    string sql = "";
                    if (dbType == eDBType.SQL_Server)
                        sql = "create table " + Table + " (ID INT IDENTITY(1,1)  PRIMARY KEY)";
                    else
                        sql = "create table " + Table + " (ID integer primary key autoincrement)";
                    return Execute(sql);
                }
            }
            catch
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Adds sColumn to sTable unless a column of that name exists, compared case-insensitively
        /// by upper-casing both sides. New columns are NOT NULL with a default of empty text or 0,
        /// so existing rows get a value. Returns true when the column exists or was added, and
        /// false on any error. Columns reads through conserver for every non-SQLite type, so for
        /// Access it fails and gives false.
        /// </summary>
        public bool InsertColumn(string sTable, string sColumn, bool bString = true)
        {
            try
            {
                List<string> sSpalten = Columns(sTable);
                string sql, sqlBefore;
                for (int i = 0; i < sSpalten.Count; i++)
                {
                    sSpalten[i] = sSpalten[i].ToUpper();
                }
                sql = "";
                sqlBefore = "";
                if (sSpalten.IndexOf(sColumn.ToUpper()) < 0)
                {
                    if (dbType == eDBType.SQL_Server)
                    {
                        sql = "ALTER TABLE " + sTable + " ADD " + sColumn + " ";
                        if (bString) sql += "NVARCHAR(MAX) NOT NULL DEFAULT  ''";
                        else sql += "INT NOT NULL DEFAULT 0";
                        // On SQL Server, before Signatur is added to Sammelaufträge, the Signatur
                        // column of Aufträge is widened to nvarchar(max). If that statement
                        // throws, the catch returns false and the column is not added.
                        if (sTable == "Sammelaufträge" && sColumn == "Signatur")
                            sqlBefore = "ALTER TABLE[dbo].[Aufträge] ALTER COLUMN[Signatur] [nvarchar](max)";
                    }
                    else
                    {
                        sql = "ALTER TABLE " + sTable + " ADD COLUMN '" + sColumn + "' ";
                        if (bString) sql += "TEXT NOT NULL DEFAULT \"\"";
                        else sql += "INT NOT NULL DEFAULT 0";
                    }
                    if (!string.IsNullOrEmpty(sqlBefore))
                        Execute(sqlBefore);
                    return Execute(sql);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
        public bool IsSQLite()
        {
            return DBType == eDBType.Sqlite;
        }
        public eDBType DBType
        {
            get { return dbType; }
        }
        /// <summary>
        /// SQLite only: VACUUM rebuilds the file to reclaim free pages and cannot run inside an
        /// open transaction. With no SQLite connection, consql is null and the call throws. Unlike
        /// Vacuum, errors are not wrapped.
        /// </summary>
        public void Komprimieren()
        {
            using (SQLiteCommand ssq = consql.CreateCommand())
            {
                ssq.CommandText = "vacuum;";
                ssq.ExecuteNonQuery();
            }
        }

        #region Property

        /// <summary>
        /// Public access to GetMax's memory; setting LastTable to another name makes the next
        /// GetMax return the raw maximum.
        /// </summary>
        public int LastID
        {
            get { return mLastID; }
            set { mLastID = value; }
        }
        public string LastTable
        {
            get { return mLastTable; }
            set { mLastTable = value; }
        }
        #endregion
        #endregion
        #region open-close

        /// <summary>
        /// Opens db and chooses the backend. A path containing alfsql goes to SQL Server; otherwise
        /// the current dbType decides between SQLite and Access, with a fallback to the other file
        /// backend. A missing file shows a warning and returns with nothing opened, so on a new
        /// instance State then returns -1. Errors from the file backends propagate. For SQL Server,
        /// a missing database propagates as FileNotFoundException, while other errors are only
        /// shown by OpenSQLServer.
        /// </summary>
        public void Open(string db, string password)
        {
            if (!File.Exists(db))
            {
                global::System.Windows.MessageBox.Show("Datenbankdatei " + db + " konnte nicht gefunden werden!", "Datenbank öffnen", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // This is a plain substring test, so .alfsql and .alfsqladmin both select SQL Server,
            // and OpenSQLServer then tells them apart by extension.
            if (db.IndexOf("alfsql") > -1)
                dbType = eDBType.SQL_Server;
            if (dbType == eDBType.Sqlite)
            {
                // Fresh lists are made for each SQLite open, and mbPassword is reset so that the
                // check below sees only this attempt's result.
                mAdaptor = new List<SQLiteDataAdapter>();
                mCommand = new List<SQLiteCommand>();
                mbPassword = false;
                OpenSQLite(db, password);
                // mbPassword separates a wrong key, where the file is SQLite, from a file SQLite
                // could not use at all; only the latter is retried with OleDb.
                if (consql == null && !mbPassword)
                {//Wenn beim Lesen in SQLite schon das Passwort gefehlt hat, Datenbank schliessen und neu als ADO starten!
                    OpenADO(db, password);
                    // dbType follows whichever connection actually opened.
                    dbType = conado == null ? eDBType.Sqlite : eDBType.Access;
                }
            }
            else if (dbType == eDBType.Access)
            {
                OpenADO(db, password);
                if (conado == null)
                {
                    OpenSQLite(db, password);
                    // conado is still null after the SQLite attempt, so dbType becomes Sqlite
                    // here.
                    dbType = conado == null ? eDBType.Sqlite : eDBType.Access;
                }
            }
            else if (dbType == eDBType.SQL_Server)
            {
                OpenSQLServer(db);
            }
            // Registers this instance for UseConnection. .alfdb also matches .alfdb7 names, and
            // the registration happens even when the SQLite key check failed.
            if (db.Contains(".alfdb") || db.Contains(".alfsql"))
                Global.gConn = this;
        }

        public void OpenSQLite(string db, string password)
        {
            try
            {
                // An unencrypted template (FixData\*.new, *.ai10: plain SQLite header) opened with a
                // key is opened without one and encrypted with the key (rekey) on this first open.
                byte[] head = new byte[16];
                // The header is read only when a key is given; with an empty password, bPlain
                // stays false and the file opens without a key.
                if (password != "" && File.Exists(db))
                    using (FileStream fs = File.OpenRead(db)) fs.Read(head, 0, 16);
                // Every unencrypted SQLite database starts with these 16 bytes and an encrypted
                // one does not, so a match means the file has no key yet.
                bool bPlain = System.Text.Encoding.ASCII.GetString(head) == "SQLite format 3\0";
                // UNC paths get one more leading backslash, so \\srv\share\a.alfdb becomes
                // \\\srv\share\a.alfdb. A path shorter than two characters makes Substring throw,
                // and that error is wrapped below.
                if (db.Substring(0, 2) == "\\\\")
                    db = "\\" + db;
                SQLiteConnectionStringBuilder sb = new SQLiteConnectionStringBuilder();
                sb.DataSource = db;
                sb.Version = 3;
                // A plain file is opened without a key and encrypted right after by
                // ChangePassword. If that returns false, the file stays plain and the open still
                // succeeds.
                sb.Password = bPlain ? "" : password;
                // In WAL journal mode, writes go first to a -wal file next to the database, so
                // readers are not blocked by a writer.
                sb.JournalMode = SQLiteJournalModeEnum.Wal;
                consql = new SQLiteConnection(sb.ConnectionString);
                consql.Open();
                if (bPlain) ChangePassword(password);
                try
                {
                    // Opening does not read any data page, so a wrong key shows up only on the
                    // first real read, which this query forces. Any other error, such as a missing
                    // Kostenstellen table, is ignored and the open counts as successful.
                    using (SQLiteCommand test = new SQLiteCommand("SELECT * from Kostenstellen", consql))
                    {
                        using (SQLiteDataReader dr = test.ExecuteReader())
                        {
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (ex.Message.IndexOf("file is encrypted or is not a database") > -1)
                    {
                        // Returns with consql still open and sDBPath unchanged; mbPassword makes
                        // Open skip the OleDb fallback and State return 2.
                        mbPassword = true;
                        return;
                    }
                }
                mbPassEmpty = password == "";
                mbPassword = false;
                sDBPath = db;
            }
            catch (Exception ex)
            {
                consql = null;
                throw new Exception("Connection: OpenSQLite" + Environment.NewLine + ex.Message, ex);
            }
        }
        /// <summary>
        /// Builds an OleDb connection string from the extension: .accdb uses the ACE 12.0 provider
        /// with the password in quotes, and anything else uses the Jet 4.0 provider with it
        /// unquoted. The comparison is case-sensitive, so a.ACCDB goes to Jet. Failures are
        /// rethrown with the method name.
        /// </summary>
        public void OpenADO(string db, string password)
        {
            try
            {
                string connectionString = "";
                if (Path.GetExtension(db) == ".accdb")
                {
                    connectionString = @"Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + db + ";Jet OLEDB:Database Password='" + password + "'";
                }
                else
                    connectionString = @"Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + db + ";Jet OLEDB:Database Password=" + password;

                conado = new OleDbConnection(connectionString);
                conado.Open();
                sDBPath = db;
            }
            catch (Exception ex)
            {
                throw new Exception("Connection: OpenADO" + Environment.NewLine + ex.Message, ex);
            }
        }
        /// <summary>
        /// Returns whether the database named in the XML settings exists on the server. It queries
        /// sys.databases, with the name as a parameter, through a connection string that has no
        /// Database part. Reading the settings can rewrite the XML file with encrypted credentials.
        /// Any error is shown in a message box and gives false.
        /// </summary>
        public bool CheckSQLServerDBExists(string sXMLServer)
        {
            string connectionString = "";
            string sql = "";
            bool bsuccess = false;
            string sDBName = "";
            try
            {
                connectionString = GetSQLServerConnectionStringForDBCheck(sXMLServer, ref sDBName);

                SqlConnection con = new SqlConnection(connectionString);
                sql = "SELECT database_id FROM sys.databases WHERE Name = @name";
                using (con)
                {
                    using (SqlCommand cmd = new SqlCommand(sql, con))
                    {
                        cmd.Parameters.AddWithValue("@name", sDBName);
                        con.Open();
                        object result = cmd.ExecuteScalar();
                        int databaseID = 0;
                        if (result != null)
                        {
                            // TryParse leaves 0 when the result is not a number, and a missing row
                            // gives null, so both count as not found.
                            int.TryParse(result.ToString(), out databaseID);
                        }
                        con.Close();

                        bsuccess = databaseID > 0;
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Ein Fehler ist aufgetreten:\r\n" + ex.Message, "Datenbank suchen", MessageBoxButton.OK, MessageBoxImage.Warning);
                bsuccess = false;
            }
            return bsuccess;
        }
        /// <summary>
        /// Opens a SQL Server database described by an XML settings file. An .alfsqladmin file
        /// connects straight to the named database with encryption off. Any other file is first
        /// checked against the server's master database and then reopened on the named database.
        /// After that, the Optionen row decides whether data is encrypted and sets the crypt key
        /// from PasswortKey. A missing database is rethrown as FileNotFoundException; other errors
        /// are only shown in a message box, so the caller gets no exception.
        /// </summary>
        public void OpenSQLServer(string sXMLServer)
        {
            try
            {
                string connectionString;
                if (Path.GetExtension(sXMLServer) == ".alfsqladmin")
                {
                    sSQLDBName = "";
                    connectionString = GetSQLServerConnectionString(sXMLServer, true, ref sSQLDBName);
                    conserver = new SqlConnection(connectionString);
                    conserver.Open();
                    sDBPath = sXMLServer;
                    bSQLCrypt = false; // Bei CommunityEdition ist keine Verschlüsselung verfügbar
                    return;
                }
                // Sets the Blowfish log file path inside the user directory taken from the
                // settings.
                Blowfish.sCurUserPath = BralaLia.GetSetting(BralaLia.mibelixSettings.UserDirectory) + "BanCo.log";

                sSQLDBName = "";
                connectionString = GetSQLServerConnectionString(sXMLServer, false, ref sSQLDBName);//Erstverbindung ohne Datenbank um zu sehen ob diese vorhanden ist
                conserver = new SqlConnection(connectionString);
                // The using block disposes this probe connection at its end, and the field gets a
                // new connection right after.
                using (conserver)
                {
                    conserver.Open();
                    conserver.ChangeDatabase("master");
                    string sql;
                    sql = "SELECT database_id FROM sys.databases WHERE Name = @name";
                    using (SqlCommand cmd = new SqlCommand(sql, conserver))
                    {
                        cmd.Parameters.AddWithValue("@name", sSQLDBName);
                        object result = cmd.ExecuteScalar();
                        int databaseID = 0;
                        if (result != null)
                        {
                            int.TryParse(result.ToString(), out databaseID);
                        }
                        if (databaseID <= 0)
                        {
                            // The database name travels as the exception message, so callers can
                            // tell a missing database from other failures.
                            throw new FileNotFoundException(sSQLDBName);
                        }
                    }
                }
                connectionString = GetSQLServerConnectionString(sXMLServer, true, ref sSQLDBName);
                conserver = new SqlConnection(connectionString);

                conserver.Open();
                sDBPath = sXMLServer;
                // The XML path is also handed to Blowfish.
                Blowfish.sDBPath = sDBPath;

                RecordSet Set = new RecordSet("Select * from Optionen",this);
                MibelixCrypt.SetStandardKey();
                List<string> sSpalten = Columns("Optionen");
                // Einstellung is read only when the column exists; otherwise bSQLCrypt keeps its
                // current value, which is true for a new instance. The value is decrypted with the
                // standard key set just above.
                if (sSpalten.IndexOf("Einstellung") > -1)
                {
                    string sSave = MibelixCrypt.Decrypt(Set.GetValue("Einstellung"));
                    if (sSave == MibelixCrypt.SQL_UNCRYPT)
                        bSQLCrypt = false;
                }
                // The key from PasswortKey replaces the standard key and is the one
                // CheckSQLServerKey tests.
                MibelixCrypt.SetKey(MibelixCrypt.ExtractKey(Set.GetValue("PasswortKey")));
                if (bSQLCrypt)
                    CheckSQLServerKey();
                Set.Close();
            }
            catch (FileNotFoundException ex)
            {
                throw new FileNotFoundException(ex.Message);
            }
            catch (Exception ex)
            {
                // An exception text containing this error code is reported as an unreachable
                // server. Anything else shows the connection string without credentials, with the
                // full exception in the title. If reading the XML for that message throws, the
                // exception leaves this catch.
                if (ex.ToString().IndexOf("0x80004005") > 0)
                    MessageBox.Show("Der SQL-Server ist nicht erreichbar!\nBitte prüfen Sie, ob Ihr Server korrekt funktioniert und von diesem PC erreichbar ist und versuchen Sie es dann erneut.", "Connection: OpenSQLServer", MessageBoxButton.OK, MessageBoxImage.Warning);
                else
                {
                    MessageBox.Show(GetSQLServerConnectionStringForMB(sXMLServer), "Connection: OpenSQLServer\r\n" + ex.ToString(), MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }
        /// <summary>
        /// Performs the same existence check and connection as the normal path of OpenSQLServer,
        /// but without the encryption setup, the Blowfish paths or the .alfsqladmin case. Errors
        /// are rethrown: a missing database as FileNotFoundException, and everything else wrapped.
        /// </summary>
        public void OpenSQLServerTempDB(string sXMLServer)
        {
            try
            {
                string connectionString = "";
                sSQLDBName = "";
                connectionString = GetSQLServerConnectionString(sXMLServer, false, ref sSQLDBName);//Erstverbindung ohne Datenbank um zu sehen ob diese vorhanden ist

                conserver = new SqlConnection(connectionString);
                using (conserver)
                {
                    conserver.Open();
                    conserver.ChangeDatabase("master");
                    string sql;
                    sql = "SELECT database_id FROM sys.databases WHERE Name = @name";
                    using (SqlCommand cmd = new SqlCommand(sql, conserver))
                    {
                        cmd.Parameters.AddWithValue("@name", sSQLDBName);
                        object result = cmd.ExecuteScalar();
                        int databaseID = 0;
                        if (result != null)
                        {
                            int.TryParse(result.ToString(), out databaseID);
                        }
                        if (databaseID <= 0)
                        {
                            throw new FileNotFoundException(sSQLDBName);
                        }
                    }
                }
                connectionString = GetSQLServerConnectionString(sXMLServer, true, ref sSQLDBName);

                conserver = new SqlConnection(connectionString);
                conserver.Open();
                sDBPath = sXMLServer;
            }
            catch (FileNotFoundException ex)
            {
                throw new FileNotFoundException(ex.Message);
            }
            catch (Exception ex)
            {
                throw new Exception("Connection: OpenSQLServer" + Environment.NewLine + ex.Message, ex);
            }

        }

        /// <summary>
        /// Builds a SqlClient connection string from the XML file. The root must be
        /// dbserverproperties in any letter case, and the settings are the children of the first
        /// child of its first child. They are matched by local name, unknown names are ignored and
        /// a repeated name overrides. With bDBName set, the Database part is added, and DBName
        /// receives the name whenever a Database node is read. Example: Server srv,1433, TCPIP 1,
        /// Database DB1, IntegratedSecurity 1 and bDBName true give Server=srv,1433;Network
        /// Library=DBMSSOCN;Database=DB1;Trusted_Connection=True; followed by the fixed Pooling and
        /// Application Name parts.
        /// </summary>
        private string GetSQLServerConnectionString(string sXMLServer, bool bDBName, ref string DBName)
        {
            string sServerTypeName = "";
            string sServerTCPIP = "";
            string sServerName = "";
            string sDatabaseName = "";
            string sUserID = "";
            string sPass = "";
            bool bEncoding = false;
            bool mbWindowsLogin = false;
            bool mbTCPIP = false;
            XmlDocument hXMLDoc = new XmlDocument();

            hXMLDoc.Load(sXMLServer);
            XmlNode hRoot = hXMLDoc.DocumentElement;
            if (hRoot.Name.ToLower() != "dbserverproperties")
            {
                throw new Exception("Die Datei " + sXMLServer + " ist keine gültige MIBELIX-BanCo-Datei");
            }

            XmlNode hRootChild = hRoot.ChildNodes[0];
            hRootChild = hRootChild.ChildNodes[0];
            // The settings node must carry at least one attribute; without one, Item(0) is null
            // and reading Value throws.
            string sMainAttrName = hRootChild.Attributes.Item(0).Value;
            foreach (XmlNode hNode in hRootChild.ChildNodes)
            {
                switch (hNode.LocalName)
                {
                    case "Servertype":
                        if (hNode.InnerText.Trim() == "1")
                            serverType = eDbServerType.MsSqlSrv2000;
                        else if (hNode.InnerText.Trim() == "2")
                            serverType = eDbServerType.MsSqlSrv2005;
                        else
                            serverType = eDbServerType.MsSqlSrv2008;
                        break;
                    case "Servertypename":
                        sServerTypeName = hNode.InnerText.Trim();
                        break;
                    case "Server":
                        sServerName = hNode.InnerText.Trim();
                        // sServerTCPIP keeps the host before a port, such as srv from srv,1433,
                        // while the connection string uses the full text.
                        sServerTCPIP = sServerName;
                        if (sServerName.IndexOf(",") != -1)
                            sServerTCPIP = sServerName.Substring(0, sServerName.IndexOf(","));
                        break;
                    case "Database":
                        sDatabaseName = hNode.InnerText.Trim();
                        DBName = sDatabaseName;
                        break;
                    case "UserID":
                        sUserID = hNode.InnerText.Trim();
                        break;
                    case "Password":
                        sPass = hNode.InnerText.Trim();
                        break;
                    case "Encoding":
                        // Any text other than 0 counts as true, an empty node included.
                        bEncoding = hNode.InnerText.Trim() == "0" ? false : true;
                        break;
                    case "IntegratedSecurity":
                        mbWindowsLogin = hNode.InnerText.Trim() == "0" ? false : true;
                        break;
                    case "TCPIP":
                        mbTCPIP = hNode.InnerText.Trim() == "0" ? false : true;
                        break;
                }
            }
            string ConOleDB = "Server=" + sServerName;
            // DBMSSOCN is the SqlClient network library name for TCP/IP.
            if (mbTCPIP)
                ConOleDB += ";Network Library=DBMSSOCN";
            if (bDBName)
                ConOleDB += ";Database=" + sDatabaseName;

            if (mbWindowsLogin)
                ConOleDB += ";Trusted_Connection=True;";
            else
            {
                // When Encoding is set, the stored credentials are already encrypted and are
                // decrypted with clsSecure. Otherwise they are taken as Base64 text and
                // re-encrypted with clsSubCrypt, Encoding is set to 1 and the file is saved, so
                // the next read takes the first branch. Invalid Base64 throws FormatException, and
                // a read-only file makes Save throw.
                if (bEncoding)
                    ConOleDB += ";User ID=" + Mibelix.Banco.Secure.clsSecure.SubDecrypt(sUserID) + ";Password=" + Mibelix.Banco.Secure.clsSecure.SubDecrypt(sPass);
                else
                {
                    //Zugangsdaten verschlüsseln!
                    foreach (XmlNode hNode in hRootChild.ChildNodes)
                    {
                        switch (hNode.LocalName)
                        {
                            case "UserID":
                                hNode.InnerText = clsSubCrypt.Encrypt(DecryptBase64(sUserID));
                                sUserID = hNode.InnerText.Trim();
                                break;
                            case "Password":
                                hNode.InnerText = clsSubCrypt.Encrypt(DecryptBase64(sPass));
                                sPass = hNode.InnerText.Trim();
                                break;
                            case "Encoding":
                                hNode.InnerText = "1";
                                bEncoding = true;
                                break;
                        }
                    }
                    // bEncoding is true after the loop only if an Encoding node was found and
                    // updated; otherwise one is appended.
                    if (!bEncoding)
                    {
                        XmlElement hNode = hXMLDoc.CreateElement("Encoding");
                        hNode.InnerText = "1";
                        hRootChild.AppendChild(hNode);
                    }
                    hXMLDoc.Save(sXMLServer);
                    ConOleDB += ";User ID=" + clsSubCrypt.Decrypt(sUserID) + ";Password=" + clsSubCrypt.Decrypt(sPass);
                }
            }
            // With pooling off, every SqlConnection opens and closes its own physical connection,
            // so Close really ends the session. Application Name labels the session on the server.
            ConOleDB += ";Pooling=False";
            ConOleDB += ";Application Name=BANCO";
            return ConOleDB;
        }
        /// <summary>
        /// Parses the file the same way as GetSQLServerConnectionString, to build a string for an
        /// error message. It always names the database, leaves User ID and Password empty, never
        /// writes the file, and still updates serverType.
        /// </summary>
        private string GetSQLServerConnectionStringForMB(string sXMLServer)
        {
            string sServerTypeName = "";
            string sServerTCPIP = "";
            string sServerName = "";
            string sDatabaseName = "";
            bool mbWindowsLogin = false;
            bool mbTCPIP = false;
            XmlDocument hXMLDoc = new XmlDocument();

            hXMLDoc.Load(sXMLServer);
            XmlNode hRoot = hXMLDoc.DocumentElement;
            if (hRoot.Name.ToLower() != "dbserverproperties")
            {
                throw new Exception("Die Datei " + sXMLServer + " ist keine gültige MIBELIX-BanCo-Datei");
            }

            XmlNode hRootChild = hRoot.ChildNodes[0];
            hRootChild = hRootChild.ChildNodes[0];
            string sMainAttrName = hRootChild.Attributes.Item(0).Value;
            foreach (XmlNode hNode in hRootChild.ChildNodes)
            {
                switch (hNode.LocalName)
                {
                    case "Servertype":
                        if (hNode.InnerText.Trim() == "1")
                            serverType = eDbServerType.MsSqlSrv2000;
                        else if (hNode.InnerText.Trim() == "2")
                            serverType = eDbServerType.MsSqlSrv2005;
                        else
                            serverType = eDbServerType.MsSqlSrv2008;
                        break;
                    case "Servertypename":
                        sServerTypeName = hNode.InnerText.Trim();
                        break;
                    case "Server":
                        sServerName = hNode.InnerText.Trim();
                        sServerTCPIP = sServerName;
                        if (sServerName.IndexOf(",") != -1)
                            sServerTCPIP = sServerName.Substring(0, sServerName.IndexOf(","));
                        break;
                    case "Database":
                        sDatabaseName = hNode.InnerText.Trim();
                        break;
                    case "IntegratedSecurity":
                        mbWindowsLogin = hNode.InnerText.Trim() == "0" ? false : true;
                        break;
                    case "TCPIP":
                        mbTCPIP = hNode.InnerText.Trim() == "0" ? false : true;
                        break;
                }
            }
            string ConOleDB = "Server=" + sServerName;
            if (mbTCPIP)
                ConOleDB += ";Network Library=DBMSSOCN";
            ConOleDB += ";Database=" + sDatabaseName;

            if (mbWindowsLogin)
                ConOleDB += ";Trusted_Connection=True;";
            else
            {
                ConOleDB += ";User ID=;Password=";
            }
            ConOleDB += ";Pooling=False";
            ConOleDB += ";Application Name=BANCO";
            return ConOleDB;
        }
        /// <summary>
        /// Variant for existence checks that leaves out the Database part, so the login's default
        /// database is used. Credential handling is otherwise the same, including rewriting and
        /// saving the XML file when Encoding is not set. At the end DBName gets the Database text,
        /// or an empty string when the file has none.
        /// </summary>
        private string GetSQLServerConnectionStringForDBCheck(string sXMLServer, ref string DBName)
        {
            string sServerTypeName = "";
            string sServerTCPIP = "";
            string sServerName = "";
            string sDatabaseName = "";
            string sUserID = "";
            string sPass = "";
            bool bEncoding = false;
            bool mbWindowsLogin = false;
            bool mbTCPIP = false;
            XmlDocument hXMLDoc = new XmlDocument();

            hXMLDoc.Load(sXMLServer);
            XmlNode hRoot = hXMLDoc.DocumentElement;
            if (hRoot.Name.ToLower() != "dbserverproperties")
            {
                throw new Exception("Die Datei " + sXMLServer + " ist keine gültige MIBELIX-BanCo-Datei");
            }

            XmlNode hRootChild = hRoot.ChildNodes[0];
            hRootChild = hRootChild.ChildNodes[0];
            string sMainAttrName = hRootChild.Attributes.Item(0).Value;
            foreach (XmlNode hNode in hRootChild.ChildNodes)
            {
                switch (hNode.LocalName)
                {
                    case "Servertype":
                        if (hNode.InnerText.Trim() == "1")
                            serverType = eDbServerType.MsSqlSrv2000;
                        else if (hNode.InnerText.Trim() == "2")
                            serverType = eDbServerType.MsSqlSrv2005;
                        else
                            serverType = eDbServerType.MsSqlSrv2008;
                        break;
                    case "Servertypename":
                        sServerTypeName = hNode.InnerText.Trim();
                        break;
                    case "Server":
                        sServerName = hNode.InnerText.Trim();
                        sServerTCPIP = sServerName;
                        if (sServerName.IndexOf(",") != -1)
                            sServerTCPIP = sServerName.Substring(0, sServerName.IndexOf(","));
                        break;
                    case "Database":
                        sDatabaseName = hNode.InnerText.Trim();
                        DBName = sDatabaseName;
                        break;
                    case "UserID":
                        sUserID = hNode.InnerText.Trim();
                        break;
                    case "Password":
                        sPass = hNode.InnerText.Trim();
                        break;
                    case "Encoding":
                        bEncoding = hNode.InnerText.Trim() == "0" ? false : true;
                        break;
                    case "IntegratedSecurity":
                        mbWindowsLogin = hNode.InnerText.Trim() == "0" ? false : true;
                        break;
                    case "TCPIP":
                        mbTCPIP = hNode.InnerText.Trim() == "0" ? false : true;
                        break;
                }
            }
            string ConOleDB = "Server=" + sServerName;
            if (mbTCPIP)
                ConOleDB += ";Network Library=DBMSSOCN";

            if (mbWindowsLogin)
                ConOleDB += ";Trusted_Connection=True;";
            else
            {
                if (bEncoding)
                    ConOleDB += ";User ID=" + Mibelix.Banco.Secure.clsSecure.SubDecrypt(sUserID) + ";Password=" + Mibelix.Banco.Secure.clsSecure.SubDecrypt(sPass);
                else
                {
                    foreach (XmlNode hNode in hRootChild.ChildNodes)
                    {
                        switch (hNode.LocalName)
                        {
                            case "UserID":
                                hNode.InnerText = clsSubCrypt.Encrypt(DecryptBase64(sUserID));
                                sUserID = hNode.InnerText.Trim();
                                break;
                            case "Password":
                                hNode.InnerText = clsSubCrypt.Encrypt(DecryptBase64(sPass));
                                sPass = hNode.InnerText.Trim();
                                break;
                            case "Encoding":
                                hNode.InnerText = "1";
                                bEncoding = true;
                                break;
                        }
                    }
                    if (!bEncoding)
                    {
                        XmlElement hNode = hXMLDoc.CreateElement("Encoding");
                        hNode.InnerText = "1";
                        hRootChild.AppendChild(hNode);
                    }
                    hXMLDoc.Save(sXMLServer);
                    ConOleDB += ";User ID=" + clsSubCrypt.Decrypt(sUserID) + ";Password=" + clsSubCrypt.Decrypt(sPass);
                }
            }
            ConOleDB += ";Pooling=False";
            ConOleDB += ";Application Name=BANCO";
            DBName = sDatabaseName;
            return ConOleDB;
        }
        /// <summary>
        /// Returns the raw XML texts for server, database and credentials without building a
        /// connection string. Credentials come back as stored, whether encrypted or Base64, and the
        /// file is never written. Returns true or throws, and serverType is updated as in the other
        /// readers.
        /// </summary>
        private bool GetSQlServerNameAndDB(string sXMLServer, ref string SQLServer, ref string DBName, ref string UserID, ref string Pass, ref bool Encoding)
        {
            string sServerTypeName = "";
            string sServerTCPIP = "";
            string sServerName = "";
            string sDatabaseName = "";
            string sUserID = "";
            string sPass = "";
            bool bEncoding = false;
            bool mbWindowsLogin = false;
            bool mbTCPIP = false;
            XmlDocument hXMLDoc = new XmlDocument();

            hXMLDoc.Load(sXMLServer);
            XmlNode hRoot = hXMLDoc.DocumentElement;
            if (hRoot.Name.ToLower() != "dbserverproperties")
            {
                throw new Exception("Die Datei " + sXMLServer + " ist keine gültige MIBELIX-BanCo-Datei");
            }

            XmlNode hRootChild = hRoot.ChildNodes[0];
            hRootChild = hRootChild.ChildNodes[0];
            string sMainAttrName = hRootChild.Attributes.Item(0).Value;
            foreach (XmlNode hNode in hRootChild.ChildNodes)
            {
                switch (hNode.LocalName)
                {
                    case "Servertype":
                        if (hNode.InnerText.Trim() == "1")
                            serverType = eDbServerType.MsSqlSrv2000;
                        else if (hNode.InnerText.Trim() == "2")
                            serverType = eDbServerType.MsSqlSrv2005;
                        else
                            serverType = eDbServerType.MsSqlSrv2008;
                        break;
                    case "Servertypename":
                        sServerTypeName = hNode.InnerText.Trim();
                        break;
                    case "Server":
                        sServerName = hNode.InnerText.Trim();
                        sServerTCPIP = sServerName;
                        if (sServerName.IndexOf(",") != -1)
                            sServerTCPIP = sServerName.Substring(0, sServerName.IndexOf(","));
                        break;
                    case "Database":
                        sDatabaseName = hNode.InnerText.Trim();
                        DBName = sDatabaseName;
                        break;
                    case "UserID":
                        sUserID = hNode.InnerText.Trim();
                        break;
                    case "Password":
                        sPass = hNode.InnerText.Trim();
                        break;
                    case "Encoding":
                        bEncoding = hNode.InnerText.Trim() == "0" ? false : true;
                        break;
                    case "IntegratedSecurity":
                        mbWindowsLogin = hNode.InnerText.Trim() == "0" ? false : true;
                        break;
                    case "TCPIP":
                        mbTCPIP = hNode.InnerText.Trim() == "0" ? false : true;
                        break;
                }
            }
            SQLServer = sServerName;
            DBName = sDatabaseName;
            UserID = sUserID;
            Pass = sPass;
            Encoding = bEncoding;
            return true;
        }

        /// <summary>
        /// Verifies the crypt key: the Daten row of type eSpecial.crypt must decrypt to the check
        /// text with the key that OpenSQLServer set. A mismatch shows a warning and returns false,
        /// and having no such row returns true. The record set is disposed in every case, including
        /// when a call throws.
        /// </summary>
        [method: SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId = "Mibelix.Banco.Option.BralaLia.GetSetting(Mibelix.Banco.Option.BralaLia.mibelixSettings)", Justification = "Useraufgabe"), SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId = "System.Windows.MessageBox.Show(System.String,System.String)", Justification = "Useraufgabe"), SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId = "System.Windows.MessageBox.Show(System.String,System.String,System.Windows.MessageBoxButton,System.Windows.MessageBoxImage)", Justification = "Useraufgabe"), SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId = "System.Windows.MessageBox.Show(System.String)", Justification = "Useraufgabe"), SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId = "Mibelix.Banco.Log.Logger.Log(System.Int32,System.String,System.String)", Justification = "Useraufgabe"), SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId = "System.IO.Path.Combine(System.String,System.String)", Justification = "Useraufgabe"), SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId = "System.IO.File.Open(System.String,System.IO.FileMode)", Justification = "Useraufgabe"), SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Useraufgabe"), SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Useraufgabe")]
        public bool CheckSQLServerKey()
        {
            Mibelix.Banco.Db.RecordSet rs = new Mibelix.Banco.Db.RecordSet("Select * from Daten where Typ = " + ((int)(eSpecial.crypt)).ToString(),this);
            try
            {
                rs.MoveFirst();
                if (!rs.EOF)
                {
                    string sCrypt = rs.GetValue("Daten");
                    sCrypt = MibelixCrypt.Decrypt(sCrypt);
                    if (sCrypt != "Check Crypt")
                    {
                        System.Windows.MessageBox.Show("Bitte beachten Sie, dass der Schlüssel nicht gesetzt werden konnte.\r\nBitte beenden Sie MIBELIX-BanCo und starten Sie es erneut.", "SQL-Server Verschlüsselung setzen", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return false;
                    }
                }
            }
            finally
            {
                if (rs != null)
                    rs.Dispose();
            }
            return true;
        }
        /// <summary>
        /// Reads the server's default backup directory from the instance registry through
        /// xp_instance_regread. It uses sDBPath as the XML settings file, so it works only after a
        /// SQL Server open. The procedure returns a row of value name and data, and column 1 holds
        /// the directory. Any error, including no row, gives an empty string.
        /// </summary>
        public string GetBackupDirectory()
        {
            string sql = "";
            string sSaveDir = "";
            string DBName = "";
            try
            {
                string connectionString = GetSQLServerConnectionStringForDBCheck(sDBPath, ref DBName);
                SqlConnection con = new SqlConnection(connectionString);
                sql = string.Format("SELECT database_id FROM sys.databases WHERE Name = '{0}'", DBName);
                using (con)
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.CommandText = @"EXEC  master.dbo.xp_instance_regread  N'HKEY_LOCAL_MACHINE', N'Software\Microsoft\MSSQLServer\MSSQLServer',N'BackupDirectory'";
                        cmd.CommandType = CommandType.Text;
                        cmd.Connection = con;
                        con.Open();
                        SqlDataReader drResult = cmd.ExecuteReader();
                        drResult.Read();
                        sSaveDir = drResult.GetString(1);
                        drResult.Close();
                        con.Close();
                    }
                }
            }
            catch
            {
                sSaveDir = "";
            }
            return sSaveDir;
        }
        /// <summary>
        /// Empty input returns an empty string without decoding. Otherwise the Base64 bytes are
        /// read with Encoding.Default, the system ANSI code page on .NET Framework, so YWJj gives
        /// abc. Invalid Base64 throws FormatException.
        /// </summary>
        private string DecryptBase64(string base64String)
        {
            if (base64String.Length == 0) return "";
            byte[] temp = Convert.FromBase64String(base64String);
            return (System.Text.Encoding.Default.GetString(temp));
        }

        #endregion
        #region older

        /// <summary>
        /// Joins the table names with |, leaving out names that begin with sqlite, the internal
        /// tables such as sqlite_sequence. Example: Daten, Optionen and sqlite_sequence give
        /// Daten|Optionen. No tables give an empty string.
        /// </summary>
        public string GetTables()
        {
            List<string> x = Tables();
            string y = "";
            for (int i = 0; i < x.Count; i++)
            {
                string xi = x[i].ToString();
                if (xi.StartsWith("sqlite"))
                { }
                else
                    y += xi + "|";
            }
            if (y.Length < 1)
                return "";
            return y.Substring(0, y.Length - 1);
        }
        /// <summary>
        /// Status code: 2 after a failed SQLite key check, which is tested before anything else.
        /// Otherwise 1 when the connection for dbType is open, 0 when it exists but is not open,
        /// and -1 when it is null, as after an Open of a missing file on a new instance.
        /// </summary>
        public int State()
        {
            if (mbPassword)
                return 2;
            if (dbType == eDBType.Sqlite && consql != null)
                return (consql.State == ConnectionState.Open ? 1 : 0);
            else if (dbType == eDBType.Access && conado != null)
                return (conado.State == ConnectionState.Open ? 1 : 0);
            else if (dbType == eDBType.SQL_Server && conserver != null)
                return (conserver.State == ConnectionState.Open ? 1 : 0);
            return -1;
        }
        /// <summary>
        /// SQLite runs VACUUM. SQL Server shrinks the database named in the settings, with single
        /// quotes doubled, so O'Brien becomes N'O''Brien'. Access does nothing and returns true.
        /// Errors are rethrown with the method name.
        /// </summary>
        public bool Vacuum()
        {
            try
            {
                if (dbType == eDBType.Sqlite)
                {
                    using (var cmd = consql.CreateCommand())
                    {
                        cmd.CommandText = "VACUUM";
                        cmd.ExecuteNonQuery();
                    }
                }
                else if (dbType == eDBType.SQL_Server)
                {
                    string sSQL = "DBCC SHRINKDATABASE(N'" + (sSQLDBName ?? "").Replace("'", "''") + "')";
                    using (SqlCommand cmd = new SqlCommand(sSQL, conserver))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                throw new Exception("Connection: Vacuum" + Environment.NewLine + ex.Message, ex);
            }
        }

        /// <summary>
        /// SQLite names come from sqlite_master sorted by name, sqlite_sequence included. SQL
        /// Server names come from the Tables schema, whose column 2 is TABLE_NAME and which lists
        /// views too. For Access no branch runs, so the list is empty.
        /// </summary>
        public List<string> Tables()
        {
            List<string> sTables = new List<string>();
            int x = 0;
            try
            {
                DataTable dt = new DataTable();
                if (dbType == eDBType.Sqlite)
                {
                    using (SQLiteCommand cmd = new SQLiteCommand("SELECT NAME from sqlite_master where type='table' order by NAME", consql))
                    {
                        using (SQLiteDataReader dr = cmd.ExecuteReader())
                        {
                            dt.Load(dr);
                        }
                    }
                }
                else if (dbType == eDBType.SQL_Server)
                {
                    dt = conserver.GetSchema("Tables");
                    x = 2;
                }

                foreach (DataRow dr in dt.Rows)
                {
                    sTables.Add(dr.ItemArray[x].ToString());
                }

            } 
            catch (Exception ex)
            {
                throw new Exception("Connection: Tables" + Environment.NewLine + ex.Message, ex);
            }
            return sTables;
        }
        public List<string> Columns(string sTable)
        {
            List<string> sColumns = new List<string>();
            try
            {
                DataTable dt = new DataTable();
                if (dbType == eDBType.Sqlite)
                {
                    using (SQLiteCommand cmd = new SQLiteCommand("PRAGMA table_info(" + sTable + ")", consql))
                    {
                        using (SQLiteDataReader dr = cmd.ExecuteReader())
                        {
                            dt.Load(dr);
                        }
                    }
                    foreach (DataRow dr in dt.Rows)
                    {
                        sColumns.Add(dr.ItemArray[1].ToString());
                    }
                }
                else //SQLServer
                {
                    using (SqlCommand cmd = conserver.CreateCommand())
                    {
                        String[] restrictions = new String[4] { null, null, sTable, null };
                        sColumns = conserver.GetSchema("Columns", restrictions).AsEnumerable().Select(s => s.Field<String>("Column_Name")).ToList();
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Connection: Columns" + Environment.NewLine + ex.Message, ex);
            }
            return sColumns;
        }
        #endregion
        #endregion
    }
}
