/*
 * Loads query results from SQLite, OLE DB (Access) or SQL Server into a DataTable and exposes them
 * as a cursor-driven record set with typed getters, setters and navigation. Open reads the backend
 * from the Connection's DBType and hands off to a per-backend open method. That method builds a
 * command and adapter, fills dt, points mList at dt.Rows, sets mPos to 0 and marks bOpen. Setters
 * change only dt; Update, Delete with commit and DeleteCommit send the changes back through the
 * matching adapter and a command builder. On SQL Server, tables go through MibelixCrypt after
 * loading and around writes, unless Connection.SQLCrypt is off and the query does not mention
 * "Optionen". Most errors are swallowed or shown in a message box, so callers check State() or EOF
 * instead of catching exceptions.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Linq;
using System.Runtime.InteropServices;

namespace Mibelix.Banco.Db
{
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("BE790602-CD6C-47BF-BA07-3C61D1824245")]
    public class RecordSet : IRSHelper, IDisposable
    {
        /// <summary>
        /// Rows the cursor walks. Usually dt.Rows, but Filter points it at a filtered copy, so EOF,
        /// Find and the Move methods may count different rows than dt holds.
        /// </summary>
        private DataRowCollection mList;
        /// <summary>
        /// SQLite adapter and command from the last open; Close and the finalizer also unregister
        /// these from mConn.
        /// </summary>
        private SQLiteDataAdapter sdalite;
        private SQLiteCommand cmdlite;
        // ado
        private OleDbDataAdapter sdaado;
        private OleDbCommand cmdado;
        // sql server
        private SqlDataAdapter sdaserver;
        private SqlCommand cmdserver;


        /// <summary>
        /// Table filled by the last open; getters and setters address its DefaultView at index
        /// mPos.
        /// </summary>
        private DataTable dt;
        /// <summary>
        /// Assigned only when a backend open succeeds. SQL, Update and AddNew(key, table)
        /// dereference it, so they need an earlier successful open.
        /// </summary>
        private Connection mConn;
        /// <summary>
        /// Copied from conn.DBType by Open, OpenSearch and SelectCount; Close and the finalizer use
        /// it to choose which adapter set to release.
        /// </summary>
        private eDBType dbType;

        /// <summary>
        /// Zero-based cursor. -1 means before the first row (BOF), and mList.Count means past the
        /// last row (EOF).
        /// </summary>
        private int mPos = 0;
        /// <summary>
        /// Set true only as the last step of a backend open, so any exception before that point
        /// leaves it false; State() reports it.
        /// </summary>
        private bool bOpen = false;
        /// <summary>
        /// Column count of the last open; SearchRow scans exactly this many columns, and Close
        /// resets it to 0.
        /// </summary>
        private int mCols = 0;
        /// <summary>
        /// SQL text of the last open; Update methods put it into their exception messages.
        /// OpenSearch stores the SQL without its filter.
        /// </summary>
        private string mSql = "";
        /// <summary>
        /// Name given to each new DataTable. On SQL Server it is replaced by "Optionen" or "", and
        /// UpdateSQLServer uses that value to choose its crypt path.
        /// </summary>
        private string mTable = "";
        private bool mCrypt = false;

        /// <summary>Die Werte von State(): geschlossen 0, offen 1.</summary>
        public static class stateValue
        {
            /// <summary>
            /// State() returns these same literals: 1 while bOpen is set, otherwise 0.
            /// </summary>
            public const int rsClosed = 0, rsOpen = 1;
        }

        /// <summary>Andere Namen der Aufrufer für den Wert "offen" von State().</summary>
        public static class enuState { public const int RecordSetOpen = stateValue.rsOpen; }
        public static class mibelixDbState { public const int adStateOpen = stateValue.rsOpen; }
        public static class States { public const int Open = stateValue.rsOpen, adStateOpen = stateValue.rsOpen; }
        public static class RecordSetStates { public const int Open = stateValue.rsOpen; }

        /// <summary>
        /// Forces a full collection and waits for pending finalizers. It does not release this
        /// instance's adapters; call Close for that.
        /// </summary>
        public void Dispose()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        public RecordSet()
        {
        }

        /// <summary>
        /// Opens immediately. Open swallows errors, so check State() after construction.
        /// </summary>
        public RecordSet(string SQL, Connection conn)
        {
            Open(SQL, conn);
        }

        /// <summary>
        /// Like the two-argument constructor, but the loaded DataTable is named sTable, except on
        /// SQL Server where the open replaces the name.
        /// </summary>
        public RecordSet(string SQL, string sTable, Connection conn)
        {
            Open(SQL, sTable, conn);
        }

        /// <summary>
        /// Releases the adapter and command for the backend recorded in dbType. SQLite objects are
        /// also removed from the connection's registry, and the table is disposed last.
        /// </summary>
        ~RecordSet()
        {
            if (mList != null) mList.Clear();
            
            if (dbType == eDBType.Sqlite)
            {
                if (sdalite != null) sdalite.Dispose();
                if (cmdlite != null) cmdlite.Dispose();
                if ((sdalite != null) && (mConn != null)) mConn.RemoveAdaptor(sdalite);
                if ((cmdlite != null) && (mConn != null)) mConn.RemoveCommand(cmdlite);
            }
            else if (dbType == eDBType.Access)
            {
                if (sdaado != null) sdaado.Dispose();
                if (cmdado != null) cmdado.Dispose();
            }
            else if (dbType == eDBType.SQL_Server)
            {
                if (sdaserver != null) sdaserver.Dispose();
                if (cmdserver != null) cmdserver.Dispose();
            }
            
            if (dt != null) dt.Dispose();
        }

        /// <summary>
        /// Write-only switch; each SQL Server open also sets the same field to true.
        /// </summary>
        public bool doCrypt
        {
            set
            {
                mCrypt = value;
            }
        }
        /// <summary>
        /// Appends an empty row to dt and moves the cursor to it, so the following Set* calls fill
        /// that row; it reaches the database only on Update. This holds only while DefaultView has
        /// no filter or sort, because setters index DefaultView.
        /// </summary>
        public void AddNew()
        {
            dt.Rows.Add();
            mList = dt.Rows;
            mPos = mList.Count - 1;
        }

        /// <summary>
        /// Creates a row and assigns its key as the current maximum plus one. For example, if
        /// Connection.GetMax returns 41, the row gets 42 and 42 is returned.
        /// </summary>
        public int AddNew(string sKey, string sTable)
        {
            AddNew();
            int iMax = mConn.GetMax(sKey, sTable) + 1;
            SetLong(sKey, iMax); 
            return iMax;
        }

        /// <summary>
        /// True after MovePrevious has passed the first row (mPos -1) or when the set has no rows.
        /// It throws if no open has set mList.
        /// </summary>
        public bool BOF
        {
            get
            {
                if (mPos < 0 || mList.Count < 1) return true;
                else return false;
            }
        }

        public Connection Conn
        {
            get
            {
                return mConn;
            }
        }

        public int ColumnCount
        {
            get
            {
                return mCols;
            }
        }

        /// <summary>
        /// Unregisters SQLite objects from the connection before disposing them; Access and SQL
        /// Server objects are disposed but their fields keep the references. Clears and drops the
        /// table and rows, and resets the column count and open flag. mPos, mConn and mSql are
        /// kept, and any exception is swallowed.
        /// </summary>
        public void Close()
        {
            try
            {
                switch (dbType)
                {
                    case eDBType.Sqlite:
                        if (sdalite != null) { mConn.RemoveAdaptor(sdalite); sdalite.Dispose(); sdalite = null; }
                        if (cmdlite != null) { mConn.RemoveCommand(cmdlite); cmdlite.Dispose(); cmdlite = null; }
                        break;

                    case eDBType.Access:
                        if (sdaado != null) { sdaado.Dispose(); }
                        if (cmdado != null) { cmdado.Dispose(); }
                        break;

                    case eDBType.SQL_Server:
                        if (sdaserver != null) { sdaserver.Dispose(); }
                        if (cmdserver != null) { cmdserver.Dispose(); }
                        break;
                }

                if (dt != null) { dt.Clear(); dt.Dispose(); }
                dt = null;
                // mList is either dt.Rows, already cleared above, or a copy made by Filter, so it
                // is cleared separately.
                if (mList != null) mList.Clear();
                mList = null;

                mCols = 0;

                bOpen = false;

                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            catch
            {

            }
        }

        /// <summary>
        /// Returns the live table, so changes made through it are seen by the getters and sent by
        /// Update.
        /// </summary>
        public DataTable DataSource()
        {
            return dt;
        }

        /// <summary>
        /// Replaces only dt. mList, mCols and mPos keep describing the previous rows until the next
        /// open.
        /// </summary>
        public void SetDataSource(DataTable d)
        {
            dt = d;
        }

        /// <summary>
        /// Removes the current row from dt without touching the database. AcceptChanges discards
        /// the Deleted state that an adapter Update would otherwise turn into a DELETE.
        /// </summary>
        public void RemoveRow()
        {
            dt.Rows[mPos].Delete();
            dt.AcceptChanges();
            mList = dt.Rows;
        }

        /// <summary>
        /// Does nothing at EOF. When committing on SQLite or Access, pending edits are saved first,
        /// then the cursor row is marked deleted and the adapter sends the DELETE. Creating the
        /// command builder attaches it to the adapter, which is what lets Update generate that
        /// statement. Any failure is wrapped with the class name.
        /// </summary>
        public void Delete(bool bCommit = true)
        {
            if (!EOF)
            {
                try
                {
                    if (bCommit && dbType != eDBType.SQL_Server) Update();
                    dt.DefaultView[mPos].Row.Delete();
                    if (bCommit)
                    {
                        if (dbType == eDBType.Sqlite)
                        {
                            SQLiteCommandBuilder cb = new SQLiteCommandBuilder(sdalite);
                            sdalite.Update(dt);
                        }
                        else if (dbType == eDBType.Access)
                        {
                            OleDbCommandBuilder cb = new OleDbCommandBuilder(sdaado);
                            sdaado.Update(dt);
                        }
                        else if (dbType == eDBType.SQL_Server)
                        {
                            SqlCommandBuilder cb = new SqlCommandBuilder(sdaserver);
                            // With SQLCrypt set, the table goes through
                            // MibelixCrypt.CryptDataTableDelete before the adapter update and
                            // through DecryptDataTable afterwards, and dt is replaced by each
                            // result.
                            if (mConn.SQLCrypt)
                            {
                                dt = MibelixCrypt.CryptDataTableDelete(dt);
                                sdaserver.Update(dt);
                                dt = MibelixCrypt.DecryptDataTable(dt);
                            }
                            else
                            {
                                sdaserver.Update(dt);
                            }
                        }
                        if (bCommit && dbType != eDBType.SQL_Server) dt.AcceptChanges();
                        // Resets mList to dt.Rows, which undoes an earlier Filter. Once the
                        // deleted row is gone, the unchanged mPos points at the following row, or
                        // at EOF if it was the last.
                        mList = dt.Rows;
                    }

                }
                catch (Exception e)
                {
                    throw new System.Exception("MibelixRecordSet: Delete, " + System.Environment.NewLine + e.Message, e);
                }
            }
        }

        /// <summary>
        /// Moves the cursor to row (no range check) and deletes there. With bCommit false, the row
        /// is only marked, so the indexes of later rows do not shift during a batch.
        /// </summary>
        public void Delete(int row, bool bCommit = true)
        {
            mPos = row;
            Delete(bCommit);
        }

        /// <summary>
        /// Marks all pending edits as accepted, so the next DeleteCommit sends only the deletions
        /// made afterwards with Delete(row, false); those earlier edits are never written.
        /// </summary>
        public void DeleteBegin()
        {
            dt.AcceptChanges();
        }

        /// <summary>
        /// Sends every pending change in one adapter Update, without the MibelixCrypt pass used by
        /// Delete. It then accepts the changes and leaves the cursor on the last remaining row.
        /// </summary>
        public void DeleteCommit()
        {
            if (dbType == eDBType.Sqlite)
            {
                SQLiteCommandBuilder cb = new SQLiteCommandBuilder(sdalite);
                sdalite.Update(dt);
            }
            else if (dbType == eDBType.Access)
            {
                OleDbCommandBuilder cb = new OleDbCommandBuilder(sdaado);
                sdaado.Update(dt);
            }
            else if (dbType == eDBType.SQL_Server)
            {
                SqlCommandBuilder cb = new SqlCommandBuilder(sdaserver);
                sdaserver.Update(dt);
            }
            dt.AcceptChanges();
            mList = dt.Rows;
            mPos = mList.Count - 1;
        }

        public bool EOF
        {
            get
            {
                // A null mList, before any open or after Close, throws here and is reported as
                // EOF.
                try
                {
                    if (mPos >= mList.Count || mList.Count < 1) return true;
                    return false;
                }
                catch
                {
                    return true;
                }
            }
            set
            {
                // Setting any value moves the cursor past the last row.
                mPos = mList.Count;
            }
        }

        /// <summary>
        /// Applies a DataView RowFilter expression, for example "Name like 'A%'", to dt's
        /// DefaultView and copies the matching rows into a new table whose rows become mList.
        /// Getters and setters still go through dt.DefaultView, which now lists the same rows in
        /// the same order, so edits land in dt, not in the copy. An invalid expression is
        /// swallowed, and the cursor is not reset.
        /// </summary>
        public void Filter(string sFilter)
        {
            try
            {
                dt.DefaultView.RowFilter = sFilter;
                DataTable dtnew = dt.DefaultView.ToTable();
                mList = dtnew.Rows;
            }
            catch
            {
                
            }
        }

        /// <summary>
        /// Scans from row 0 for the first row whose Key column, converted to text, equals value
        /// exactly (ordinal), so the int 7 matches "7". If nothing matches, the cursor ends at
        /// Count (EOF); a missing column or null mList sets it to -1 (BOF).
        /// </summary>
        public bool Find(string Key, string value)
        {
            try
            {
                int i = 0;
                for (; i < mList.Count; i++)
                {
                    if (mList[i][Key].ToString() == value)
                    {
                        mPos = i;
                        return true;
                    }
                }
                mPos = i;
            }
            catch
            {
                mPos = -1;
            }
            return false;
        }

        /// <summary>
        /// Looks for sSearch as a substring in each column of the current row. The first match
        /// returns that column's caption and full text through the ref parameters; bCase true makes
        /// the match case-sensitive.
        /// </summary>
        public bool SearchRow(string sSearch, ref string sSpalte, ref string sInhalt, bool bCase = false) // compatibilitaet erst mal
        {
            StringComparison cmp = StringComparison.CurrentCulture; 
            cmp = (bCase) ? StringComparison.CurrentCulture : StringComparison.CurrentCultureIgnoreCase;
            for (int i = 0; i < mCols; i++)
            {
                if (mList[mPos][i].ToString().IndexOf(sSearch, cmp)<0)
                {
                    continue;
                }
                else
                {
                    sInhalt = mList[mPos][i].ToString();
                    sSpalte = dt.Columns[i].Caption;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// With bGanzesWort, the whole cell must equal sSearch. Case-insensitively the cell is
        /// compared untrimmed after ToUpper; case-sensitively the cell is trimmed first. So a cell
        /// "Meier " matches "Meier" only when bCase is true.
        /// </summary>
        public bool SearchRow(string sSearch, ref string sSpalte, ref string sInhalt, bool bCase = false, bool bGanzesWort = false)
        {
            StringComparison cmp = StringComparison.CurrentCulture;
            cmp = (bCase) ? StringComparison.CurrentCulture : StringComparison.CurrentCultureIgnoreCase;
            for (int i = 0; i < mCols; i++)
            {
                if (bGanzesWort)
                {
                    if (!bCase)
                    {
                        if (mList[mPos][i].ToString().ToUpper() != sSearch.ToUpper()) continue;
                    }
                    else
                    {
                        if (mList[mPos][i].ToString().Trim() != sSearch) continue;
                    }
                }
                else
                {
                    if (mList[mPos][i].ToString().IndexOf(sSearch, cmp) < 0) continue;
                }
                sInhalt = mList[mPos][i].ToString();
                sSpalte = dt.Columns[i].Caption;
                return true;

            }
            return false;

        }

        /// <summary>
        /// Builds a WHERE clause from space-separated words: "+w" must occur in at least one field,
        /// "-w" must occur in none, and plain words are OR-ed across all fields. For Fields "Name
        /// Ort" and Search "a +b", it produces where (Name like '%a%' or Ort like '%a%' ) and
        /// ((Name like '%b%' or Ort like '%b%' ) ).
        /// </summary>
        public bool Search(Connection db, string Table, string Fields, string Search, string sOption = "")
        {
            string SQL = "Select * from " + Table + " where (";
            string NewSearch = "";
            string[] c = Fields.Split(' ');
            if (c.Count() == 0)
            {
                return false;
            }
            List<string> AND = new List<string>();
            List<string> OR = new List<string>();
            List<string> NOT = new List<string>();

            string[] l = Search.Split(' ');
            DataTable dtLoad = new DataTable();


            foreach (var rohling in l)
            {
                if (rohling.Length == 0) continue;
                // Doubles single quotes so the word stays inside its literal, for example O'Neil
                // becomes O''Neil. A bare "+" or "-" leaves an empty word, which becomes like
                // '%%'.
                string wort = rohling.Replace("'", "''");
                if (wort[0] == '+')
                {
                    AND.Add(wort.Substring(1));
                }
                else if (wort[0] == '-')
                {
                    NOT.Add(wort.Substring(1));
                }
                else
                {
                    OR.Add(wort);
                }
            }

            // Oder-Teil
            foreach (var o in OR)
            {
                foreach (var f in c)
                {
                    NewSearch = NewSearch + f + " like '%" + o + "%' or ";
                }
            }
            // With no plain words, the OR group becomes "1=1", so only the AND and NOT groups
            // restrict the rows. The Substring calls here and below cut the trailing "or ", "and "
            // joiners.
            if (NewSearch.Length == 0) NewSearch = "1=1 or ";
            NewSearch = NewSearch.Substring(0, NewSearch.Length - 3) + ") ";

            // Und-Teil
            if (AND.Count > 0)
            {
                NewSearch += "and (";
                foreach (var a in AND)
                {
                    NewSearch += "(";
                    foreach (var f in c)
                    {
                        NewSearch = NewSearch + f + " like '%" + a + "%' or ";
                    }
                    NewSearch = NewSearch.Substring(0, NewSearch.Length - 3) + ") and ";
                }
                NewSearch = NewSearch.Substring(0, NewSearch.Length - 4) + ")";
            }

            // Nicht-Teil
            if (NOT.Count > 0)
            {
                NewSearch += "and (";
                foreach (var o in NOT)
                {
                    foreach (var f in c)
                    {
                        NewSearch = NewSearch + f + " not like '%" + o + "%' and ";
                    }
                }
                NewSearch = NewSearch.Substring(0, NewSearch.Length - 4) + ")";
            }

            // Cleared so the return value reflects only this open. sOption is appended unchanged
            // after the conditions, for example "order by Name".
            bOpen = false;
            SQL = SQL + NewSearch + " " + sOption;
            Open(SQL, db);
            if (!bOpen) return false;

            else return true;
        }

        /// <summary>
        /// Reads the cursor row through DefaultView. EOF, a missing column, DBNull or a value
        /// Convert cannot turn into a bool all give false.
        /// </summary>
        public bool GetBool(string Key)
        {
            try
            {
                return Convert.ToBoolean(dt.DefaultView[mPos][Key]);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Reads by column position; returns "" on any error, and DBNull also converts to "".
        /// </summary>
        public string GetField(int Index)
        {
            try
            {
                return dt.DefaultView[mPos][Index].ToString();
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Convert.ToInt32 parses strings such as "12" into 12. Values outside the int range,
        /// DBNull, or EOF give 0.
        /// </summary>
        public int GetFieldAsLong(int Index)
        {
            try
            {
                return Convert.ToInt32(dt.DefaultView[mPos][Index]);
            }
            catch
            {
                return 0;
            }
        }

        public bool GetFieldAsBool(int Index)
        {
            try
            {
                return Convert.ToBoolean(dt.DefaultView[mPos][Index]);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Same conversion as GetFieldAsLong, but by column name, so a misspelled name also gives
        /// 0.
        /// </summary>
        public int GetLong(string Key)
        {
            try
            {
                return Convert.ToInt32(dt.DefaultView[mPos][Key]);
            }
            catch
            {
                return 0;
            }
        }

        public int GetMax(string Key, string sTable, Connection conn)
        {
            return conn.GetMax(Key, sTable);
        }

        public string GetSQL()
        {
            return mSql;
        }

        /// <summary>
        /// Type codes: 0 string, 1 Int32 or Int64, 2 Boolean, 3 DateTime, -1 any other type or an
        /// error. A column that does not exist returns 0, the same as a string column.
        /// </summary>
        public int GetTyp(string Key)
        {
            try
            {
                if (dt.Columns[Key] != null)
                {
                    Type colType = dt.Columns[Key].DataType;

                    if (colType == Type.GetType("System.String"))
                        return 0;
                    if (colType == Type.GetType("System.Int32") || colType == Type.GetType("System.Int64"))
                        return 1;
                    if (colType == Type.GetType("System.Boolean"))
                        return 2;
                    if (colType == Type.GetType("System.DateTime"))
                        return 3;

                    return -1;
                }
                else
                {
                    return 0;
                }
            }
            catch   
            {
                return -1;
            }
        }

        /// <summary>
        /// Positional variant without the DateTime case, so DateTime columns and out-of-range
        /// indexes give -1.
        /// </summary>
        public int GetTypLong(int Index)
        {
            try
            {
                Type colType = dt.Columns[Index].DataType;

                if (colType == Type.GetType("System.String"))
                    return 0;
                if (colType == Type.GetType("System.Int32") || colType == Type.GetType("System.Int64"))
                    return 1;
                if (colType == Type.GetType("System.Boolean"))
                    return 2;

                return -1;
            }
            catch
            {
                return -1;
            }
        }

        public string GetValue(string Key)
        {
            try
            {
                // On SQL Server, the pseudo key "PasswortKey" returns MibelixCrypt.ExtractKey
                // applied to the current row's Passwort column. On other backends it is looked up
                // as an ordinary column.
                if (dbType == eDBType.SQL_Server)
                {
                    if (Key == "PasswortKey")
                    {
                        return MibelixCrypt.ExtractKey(dt.DefaultView[mPos]["Passwort"].ToString());
                    }
                    else
                    {
                        return dt.DefaultView[mPos][Key].ToString();
                    }
                }
                else
                {
                    return dt.DefaultView[mPos][Key].ToString();
                }
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// No row check; on an empty set this leaves EOF true.
        /// </summary>
        public void MoveFirst()
        {
            mPos = 0;
        }

        public void MoveLast()
        {
            // On an empty set this gives -1, so BOF is true.
            mPos = mList.Count - 1;
        }

        public void MoveNext()
        {
            // Stops at Count (EOF) and never moves further; MovePrevious likewise stops at -1.
            if (mPos < mList.Count) mPos++;
        }

        public void MovePrevious()
        {
            if (mPos > -1) mPos--;
        }

        public void MoveThis(int row)
        {
            // Any index that is not between 1 and Count-1 falls back to 0. With 3 rows,
            // MoveThis(5) and MoveThis(-2) both land on row 0.
            if (row < mList.Count && row > 0) mPos = row;
            else mPos = 0;
        }

        public void Open(string SQL, Connection conn)
        {
            try
            {
                // A null connection shows a message box and returns, leaving the previous state
                // untouched.
                if (conn == null) { System.Windows.MessageBox.Show("Die Datenbank Connection = nul!l" + Environment.NewLine + SQL, "MibelixRecordSet: Open", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation); return; }
                bOpen = false;
                dbType = conn.DBType;
                // An empty name makes the new DataTable unnamed and, on SQL Server, does not
                // select the Optionen update path.
                mTable = "";
                if (dbType == eDBType.Sqlite)
                {
                    OpenSQLite(SQL, conn);
                    
                }
                else if (dbType == eDBType.Access)
                {
                    OpenADO(SQL, conn);
                }
                else if (dbType == eDBType.SQL_Server)
                {
                    OpenSQLServer(SQL, conn);
                }
                // Reached only if the backend call returns normally. OpenSQLite has no catch of
                // its own, so its exceptions skip this line and are swallowed below, leaving mSql
                // at its old value.
                mSql = SQL;
            }
            catch
            {

            }
        }

        public void Open(string SQL, string sTable, Connection conn)
        {
            try
            {
                if (conn == null) { System.Windows.MessageBox.Show("Die Datenbank Connection = null!", "MibelixRecordSet: Open", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation); return; }
                bOpen = false;
                mTable = sTable;
                dbType = conn.DBType;
                if (dbType == eDBType.Sqlite)
                {
                    OpenSQLite(SQL, conn);
                }
                else if (dbType == eDBType.Access)
                {
                    OpenADO(SQL, conn);
                }
                else if (dbType == eDBType.SQL_Server)
                {
                    OpenSQLServer(SQL, conn);
                }
                mSql = SQL;
            }
            catch
            {

            }
        }

        /// <summary>
        /// SQLite and Access append " WHERE " + Filter and filter in the database. SQL Server gets
        /// the filter separately, so OpenSQLServerSearch can apply it after
        /// MibelixCrypt.DecryptDataTable.
        /// </summary>
        public void OpenSearch(string SQL, string Filter, Connection conn)
        {
            try
            {
                if (conn == null) { System.Windows.MessageBox.Show("Die Datenbank Connection = null!" + Environment.NewLine + SQL, "MibelixRecordSet: OpenSearch", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation); return; }
                bOpen = false;
                dbType = conn.DBType;
                mTable = "";
                if (dbType == eDBType.Sqlite)
                {
                    OpenSQLite(SQL + " WHERE " + Filter, conn);
                }
                else if (dbType == eDBType.Access)
                {
                    OpenADO(SQL + " WHERE " + Filter, conn);
                }
                else if (dbType == eDBType.SQL_Server)
                {
                    OpenSQLServerSearch(SQL, conn, Filter);
                }
                // Stores the unfiltered SQL, overriding what the SQL Server search path stored.
                mSql = SQL;
            }
            catch
            {

            }
        }

        public int Position
        {
            get
            {
                return mPos;
            }
            set
            {
                // Sets the cursor with no range check; EOF and BOF are evaluated later against
                // mList.
                mPos = value;
            }
        }

        public int RecordCount
        {
            get
            {
                // Counts dt.DefaultView, so it follows a RowFilter set by Filter. It returns 0
                // when no rows are loaded.
                if (mList==null) return 0; else return dt.DefaultView.Count;
            }   
        }

        /// <summary>
        /// Runs SQL on its own adapter and returns the first cell as an int, for example 17 from
        /// "select count(*) ...". It returns -1 for a null connection and 0 for an unknown backend.
        /// Overwrites dbType, which Close and the finalizer use to choose adapters.
        /// </summary>
        public int SelectCount(string SQL, Connection conn)
        {
            if (conn == null) return -1;
            dbType = conn.DBType;
            if (dbType == eDBType.Sqlite)
            {
                return SelectCountSQLite(SQL, conn);
            }
            else if (dbType == eDBType.Access)
            {
                return SelectCountADO(SQL, conn);
            }
            else if (dbType == eDBType.SQL_Server)
            {
                return SelectCountSQLServer(SQL, conn);
            }
            else
            {
                return 0;
            }
        }

        public void SetBool(string Key, bool value)
        {
            try
            {
                // Like every setter here, writes only to dt at the cursor and swallows failures,
                // so a write to a missing column or at EOF is dropped without notice.
                dt.DefaultView[mPos][Key] = value;
            }
            catch
            {

            }
        }

        public void SetLong(string Key, int value)
        {
            try
            {
                dt.DefaultView[mPos][Key] = value;
            }
            catch
            {

            }
        }

        public void SetLong(string Key, long value)
        {
            try
            {
                dt.DefaultView[mPos][Key] = value;
            }
            catch
            {

            }
        }

        public void SetValue(string Key, string value)
        {
            try
            {
                // null becomes an empty string before the write.
                if (value == null) value = string.Empty;
                else if (value.Length < 1) value = string.Empty;
                dt.DefaultView[mPos][Key] = value;
            }
            catch
            {
                // Retries with an empty string after a failed write, such as a type mismatch. This
                // retry has no guard, so at EOF or with a missing column its exception reaches the
                // caller.
                dt.DefaultView[mPos][Key] = string.Empty;
            }
        }

        public void SetField(int Key, string value)
        {
            try
            {
                dt.DefaultView[mPos][Key] = value;
            }
            catch
            {

            }
        }

        public int State()
        {
            return (bOpen) ? 1 : 0;
        }

        public void SQL(string SQL)
        {
            // Runs a non-query on the connection from the last successful open, so a record set
            // must have been opened first.
            dbType = mConn.DBType;
            if (dbType == eDBType.Sqlite)
            {
                SQLSQLite(SQL);
            }
            else if (dbType == eDBType.Access)
            {
                SQLADO(SQL);
            }
            else if (dbType == eDBType.SQL_Server)
            {
                SQLSQLServer(SQL);
            }
        }

        public void Update()
        {
            // The backend comes from mConn, not from the dbType field, so an earlier SelectCount
            // on another connection does not redirect the write.
            dbType = mConn.DBType;
            if (dbType == eDBType.Sqlite)
            {
                UpdateSQLite();

            }
            else if (dbType == eDBType.Access)
            {
                UpdateADO();
            }
            else if (dbType == eDBType.SQL_Server)
            {
                UpdateSQLServer();
            }
        }

        // sqlite
        private void OpenSQLite(string SQL, Connection conn)
        {
            // Unlike the other backends, this method registers its adapter and command on the
            // connection and lets exceptions reach Open.
            if (conn == null) return;
            cmdlite = new SQLiteCommand(SQL, conn.consql);
            sdalite = new SQLiteDataAdapter(cmdlite);
            // These registrations are what Close and the finalizer undo with RemoveAdaptor and
            // RemoveCommand.
            conn.Adaptor = sdalite;
            conn.Command = cmdlite;
            dt = new DataTable(mTable);
            sdalite.SelectCommand = cmdlite;
            // Fill loads all rows; each backend open then sets the cursor state from the filled
            // table.
            sdalite.Fill(dt);
            sdalite.Update(dt);
            mList = dt.Rows;
            mCols = dt.Columns.Count;
            mConn = conn;
            mPos = 0;
            bOpen = true;
        }

        private int SelectCountSQLite(string SQL, Connection conn)
        {
            try
            {
                // Uses its own command, adapter and table, so dt and the cursor are unaffected. An
                // empty first cell, no rows or a non-numeric value give 0.
                SQLiteCommand cmdcount = new SQLiteCommand(SQL, conn.consql);
                SQLiteDataAdapter sdacount = new SQLiteDataAdapter(cmdcount);
                DataTable dtcount = new DataTable();
                sdacount.SelectCommand = cmdcount;
                sdacount.Fill(dtcount);
                if (dtcount.Rows.Count > 0)
                {
                    if (dtcount.Rows[0][0].ToString() != "")
                        return Convert.ToInt32(dtcount.Rows[0][0].ToString());
                }
            }
            catch
            {

            }
            return 0;
        }

        private void SQLSQLite(string SQL)
        {
            try
            {
                // Executes on mConn's SQLite connection; the using block disposes the command even
                // on failure, and the error is rethrown with the SQL text.
                using (var cmd = mConn.consql.CreateCommand())
                {
                    cmd.CommandText = SQL;
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                throw new System.Exception("MibelixRecordSet: SQLSQLite" + Environment.NewLine + SQL + Environment.NewLine + e.Message, e);
            }
        }

        private void UpdateSQLite()
        {
            // No table is loaded, so there is nothing to send.
            if (dt == null) return;

            SQLiteCommandBuilder cb = new SQLiteCommandBuilder(sdalite);
            try
            {
                // Regenerates the builder's commands from the adapter's current SELECT before each
                // save. As usual for command builders, that SELECT must return a key column.
                cb.RefreshSchema();
                sdalite.UpdateCommand = cb.GetUpdateCommand();
                sdalite.Update(dt);
            }
            catch (Exception e)
            {
                // The builder is disposed on both the error and success paths.
                cb.Dispose();
                throw new System.Exception("MibelixRecordSet: UpdateSQLite" + Environment.NewLine + mSql + Environment.NewLine + e.Message, e);
            }
            cb.Dispose();
        }

        // .net
        private void OpenADO(string SQL, Connection conn)
        {
            try
            {
                // Same sequence as OpenSQLite without registration on the connection. Exceptions
                // are swallowed here, so a failed open just leaves bOpen false.
                if (conn == null) return;
                cmdado = new OleDbCommand(SQL, conn.conado);
                sdaado = new OleDbDataAdapter(cmdado);
                dt = new DataTable(mTable);
                sdaado.SelectCommand = cmdado;

                sdaado.Fill(dt);
                sdaado.Update(dt);
                mList = dt.Rows;
                mCols = dt.Columns.Count;
                mConn = conn;
                mPos = 0;
                bOpen = true;
            }
            catch
            {

            }
        }

        private void SQLADO(string SQL)
        {
            try
            {
                // Executes on mConn's OLE DB connection and rethrows failures with the SQL text.
                using (var cmd = mConn.conado.CreateCommand())
                {
                    cmd.CommandText = SQL;
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                throw new System.Exception("MibelixRecordSet: SQLADO" + Environment.NewLine + SQL + Environment.NewLine + e.Message, e);
            }

        }

        private void UpdateADO()
        {
            // The builder is only attached; the adapter asks it for INSERT, UPDATE and DELETE
            // commands during Update.
            OleDbCommandBuilder cb = new OleDbCommandBuilder(sdaado);
            try
            {
                sdaado.Update(dt);
            }
            catch (Exception e)
            {
                cb.Dispose();
                throw new System.Exception("MibelixRecordSet: UpdateADO" + Environment.NewLine + mSql + Environment.NewLine + e.Message, e);
            }
            cb.Dispose();
        }

        private int SelectCountADO(string SQL, Connection conn)
        {
            try
            {
                // Same rules as SelectCountSQLite, using the OLE DB connection.
                OleDbCommand cmdcount = new OleDbCommand(SQL, conn.conado);
                OleDbDataAdapter sdacount = new OleDbDataAdapter(cmdcount);
                DataTable dtcount = new DataTable();
                sdacount.SelectCommand = cmdcount;
                sdacount.Fill(dtcount);
                if (dtcount.Rows.Count > 0)
                {
                    if (dtcount.Rows[0][0].ToString() != "")
                        return Convert.ToInt32(dtcount.Rows[0][0].ToString());
                }

            }
            catch
            {

            }
            return 0;
        }

        // SQL_Server
        private void OpenSQLServer(string SQL, Connection conn)
        {
            try
            {
                if (conn == null) return;
                // Plain loading when encryption is off and "Optionen" does not appear in the SQL.
                // Querying Optionen always takes the crypt path, even without SQLCrypt.
                if (!conn.SQLCrypt && SQL.IndexOf("Optionen") < 0)
                {
                    OpenSQLServerNoCrypt(SQL, conn);
                    return;
                }
                cmdserver = new SqlCommand(SQL, conn.conserver);
                sdaserver = new SqlDataAdapter(cmdserver);
                dt = new DataTable(mTable);
                sdaserver.SelectCommand = cmdserver;

                sdaserver.Fill(dt);
                sdaserver.Update(dt);
                // For Optionen, the standard key is set before decryption, and afterwards the
                // first row's Passwort value goes to MibelixCrypt.ExtractAndSetKey. Naming the
                // table "Optionen" makes UpdateSQLServer repeat that key sequence.
                if (SQL.IndexOf("Optionen") > 0)
                {
                    mTable = "Optionen";
                    Mibelix.Banco.Db.MibelixCrypt.SetStandardKey();
                }
                else
                    mTable = "";
                // Static flag on Blowfish: false only for SQL whose uppercase form starts with
                // "SELECT * FROM BENUTZER", and it stays set for later calls.
                if (SQL.ToUpper().IndexOf("SELECT * FROM BENUTZER")==0)
                    Mibelix.Banco.Db.Blowfish.bCheckString = false;
                else
                    Mibelix.Banco.Db.Blowfish.bCheckString = true;
                dt = Mibelix.Banco.Db.MibelixCrypt.DecryptDataTable(dt);
                if (SQL.IndexOf("Optionen") > 0)
                {
                    // Needs at least one Optionen row; an empty table throws and ends in the
                    // message box with bOpen false.
                    Mibelix.Banco.Db.MibelixCrypt.ExtractAndSetKey(dt.DefaultView[0]["Passwort"].ToString());
                }

                mList = dt.Rows;
                mCols = dt.Columns.Count;
                mConn = conn;
                mPos = 0;
                mSql = SQL;
                // Runs after mConn, mPos and mTable are set, because the version check reads Flags
                // at the cursor and its conversion saves through UpdateSQLServer.
                if (SQL.IndexOf("Optionen") > 0) CheckSQLServerVersion(conn);
                // A failed conversion throws before this line, so the set stays closed after the
                // error dialog.
                bOpen = true;
                mCrypt = true;
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show("Ein Fehler ist aufgetreten\r\n" + SQL + "\r\n" + e.ToString(), "MibelixRecordSet: OpenSQLServer", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// With encryption off, the filter is appended to the SQL. Otherwise all rows are loaded
        /// and decrypted, and the part of LikeFilter before "ORDER BY" is applied as a RowFilter.
        /// </summary>
        private void OpenSQLServerSearch(string SQL, Connection conn, string LikeFilter)
        {
            try
            {
                if (conn == null) return;
                if (!conn.SQLCrypt && SQL.IndexOf("Optionen") < 0)
                {
                    OpenSQLServerNoCrypt(SQL + " WHERE " + LikeFilter, conn);
                    return;
                }
                cmdserver = new SqlCommand(SQL, conn.conserver);
                sdaserver = new SqlDataAdapter(cmdserver);
                dt = new DataTable(mTable);
                sdaserver.SelectCommand = cmdserver;

                sdaserver.Fill(dt);
                sdaserver.Update(dt);
                if (SQL.IndexOf("Optionen") > 0)
                {
                    mTable = "Optionen";
                    MibelixCrypt.SetStandardKey();
                }
                else
                    mTable = "";
                dt = MibelixCrypt.DecryptDataTable(dt);
                if (SQL.IndexOf("Optionen") > 0)
                {
                    MibelixCrypt.ExtractAndSetKey(dt.DefaultView[0]["Passwort"].ToString());
                }

                mList = dt.Rows;
                mCols = dt.Columns.Count;
                mConn = conn;
                mPos = 0;
                mSql = SQL;
                if (SQL.IndexOf("Optionen") > 0) CheckSQLServerVersion(conn);
                // For "Name like 'A%' ORDER BY Name", b is the position of ORDER BY, so Filter
                // receives only "Name like 'A%' ".
                int b = LikeFilter.ToUpper().IndexOf("ORDER BY");
                if (b < 0)
                    Filter(LikeFilter);
                else
                {
                    string stemp = LikeFilter.Substring(0, b);
                    Filter(stemp);
                }
                // For 1 to 255 matches, reloads only those rows so dt holds just the matches in
                // the requested order. With 0 or 256+ matches, dt keeps all rows and mList holds
                // the filtered copy.
                if (mList.Count < 256 && mList.Count > 0)
                {
                    string s = SQL + " WHERE ID in (";
                    foreach (DataRow m in mList)
                    {
                        // Takes each row's first column as its ID and writes it unquoted. With IDs
                        // 3 and 8, the query becomes SQL WHERE ID in (3,8) ORDER BY Name.
                        s = s + m.ItemArray[0].ToString() + ",";
                    }
                    s = s.Substring(0, s.Length - 1);
                    s = s + ")";
                    if (b > -1)
                    {
                        string sss = LikeFilter.Substring(b);
                        s = s + " " + sss;
                    }
                    // Builds a fresh table and adapter, which drops the RowFilter; its own errors
                    // end in its own message box.
                    OpenSQLServer(s, conn);
                }
                bOpen = true;
                mCrypt = true;
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show("Ein Fehler ist aufgetreten\r\n" + SQL + "\r\n" + e.ToString(), "MibelixRecordSet: OpenSQLServerSearch", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        private void OpenSQLServerNoCrypt(string SQL, Connection conn)
        {
            try
            {
                // No MibelixCrypt pass; rows are kept as the server returns them.
                if (conn == null) return;
                cmdserver = new SqlCommand(SQL, conn.conserver);
                sdaserver = new SqlDataAdapter(cmdserver);
                dt = new DataTable(mTable);
                sdaserver.SelectCommand = cmdserver;
                sdaserver.Fill(dt);
                sdaserver.Update(dt);
                mList = dt.Rows;
                mCols = dt.Columns.Count;
                mConn = conn;
                mPos = 0;
                mSql = SQL;
                if (SQL.IndexOf("Optionen") > 0) CheckSQLServerVersion(conn);
                bOpen = true;
                mCrypt = true;
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show("Ein Fehler ist aufgetreten\r\n" + SQL + "\r\n" + e.ToString(), "MibelixRecordSet: OpenSQLServerNoCrypt", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        private int SelectCountSQLServer(string SQL, Connection conn)
        {
            try
            {
                // Same rules as SelectCountSQLite; the value is read without decryption.
                SqlCommand cmdcount = new SqlCommand(SQL, conn.conserver);
                SqlDataAdapter sdacount = new SqlDataAdapter(cmdcount);
                DataTable dtcount = new DataTable();
                sdacount.SelectCommand = cmdcount;
                sdacount.Fill(dtcount);
                if (dtcount.Rows.Count > 0)
                {
                    if (dtcount.Rows[0][0].ToString() != "")
                        return Convert.ToInt32(dtcount.Rows[0][0].ToString());
                }
            }
            catch
            {

            }
            return 0;
        }

        private void SQLSQLServer(string SQL)
        {
            try
            {
                // Executes on mConn's SQL Server connection and rethrows failures with the SQL
                // text.
                using (var cmd = mConn.conserver.CreateCommand())
                {
                    cmd.CommandText = SQL;
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                throw new System.Exception("MibelixRecordSet: SQLSQLServer" + Environment.NewLine + SQL + Environment.NewLine + e.Message, e);

            }
        }

        private void UpdateSQLServer()
        {
            if (dt == null) return;
            // Mirrors the choice made when opening: the plain save unless encryption is on or the
            // loaded table is Optionen.
            if (!mConn.SQLCrypt && mTable != "Optionen")
            {
                UpdateSQLServerNoCrypt();

            }
            else
            {
                SqlCommandBuilder cb = new SqlCommandBuilder(sdaserver);
                try
                {
                    cb.RefreshSchema();
                    sdaserver.UpdateCommand = cb.GetUpdateCommand();
                    if (mTable == "Optionen")
                    {
                        MibelixCrypt.SetStandardKey();
                    }
                    // The table is encrypted, saved, then decrypted again, and dt is replaced by
                    // each result. For Optionen, the key is afterwards re-read from the Passwort
                    // value at the cursor.
                    dt = MibelixCrypt.CryptDataTable(dt);
                    sdaserver.Update(dt);
                    dt = MibelixCrypt.DecryptDataTable(dt);
                    if (mTable == "Optionen")
                    {
                        MibelixCrypt.ExtractAndSetKey(dt.DefaultView[mPos]["Passwort"].ToString());
                    }
                }
                catch (Exception e)
                {
                    cb.Dispose();
                    throw new System.Exception("MibelixRecordSet: UpdateSQLServer" + Environment.NewLine + mSql + Environment.NewLine + e.Message, e);
                }
                cb.Dispose();

            }
        }

        public void UpdateSQLServerNoCrypt()
        {
            // Regenerates the update command from the current SELECT and saves without
            // MibelixCrypt; errors are rethrown with mSql.
            if (dt == null) return;
            SqlCommandBuilder cb = new SqlCommandBuilder(sdaserver);
            try
            {
                cb.RefreshSchema();
                sdaserver.UpdateCommand = cb.GetUpdateCommand();
                sdaserver.Update(dt);
            }
            catch (Exception e)
            {
                cb.Dispose();
                throw new System.Exception("MibelixRecordSet: UpdateSQLServerNoCrypt" + Environment.NewLine + mSql + Environment.NewLine + e.Message, e);
            }
            cb.Dispose();
        }

        private void CheckSQLServerVersion(Connection conn)
        {
            // Reads Flags from the cursor row of the Optionen table. A missing or unreadable value
            // gives 0, which also starts the conversion when SQLCrypt is on; 1 and other values do
            // nothing.
            int v = GetLong("Flags");
            switch (v)
            {
                case 0:
                    if (conn.SQLCrypt) ConvertSQLServer0_1(conn);
                    break;
                case 1:
                    break;

            }
        }

        /// <summary>
        /// Loads every Benutzer row, replaces each Rechte value with MibelixCrypt.Crypt(value, 0)
        /// and saves the rows. Flags is written only after that save succeeds, so a failure leaves
        /// it at 0.
        /// </summary>
        private void ConvertSQLServer0_1(Connection conn)
        {
            try
            {

                SqlCommand cmdcomm;
                SqlDataAdapter sdacomm;
                DataTable dtcomm;
                DataRowCollection dr;
                string sCryptedPassword;
                string sKluartext;
                int iCount;
                int i;

                cmdcomm = new SqlCommand("Select * from Benutzer", conn.conserver);
                sdacomm = new SqlDataAdapter(cmdcomm);
                dtcomm = new DataTable();
                sdacomm.SelectCommand = cmdcomm;
                sdacomm.Fill(dtcomm);
                sdacomm.Update(dtcomm);

                dr = dtcomm.Rows;
                iCount = dtcomm.Rows.Count;

                for (i = 0; i < iCount; i++)
                {
                    // Reading through DefaultView and writing through Rows use the same index,
                    // because the new table has no filter or sort.
                    sCryptedPassword = dtcomm.DefaultView[i]["Rechte"].ToString();
                    sKluartext = MibelixCrypt.Crypt(sCryptedPassword, 0);
                    dr[i]["Rechte"] = sKluartext;
                }

                SqlCommandBuilder cb = new SqlCommandBuilder(sdacomm);
                try
                {
                    cb.RefreshSchema();
                    sdacomm.UpdateCommand = cb.GetUpdateCommand();
                    sdacomm.Update(dtcomm);
                }
                catch (Exception e)
                {
                    cb.Dispose();
                    throw new System.Exception("MibelixRecordSet: ConvertSQLServer0_1_Inner" + Environment.NewLine + mSql + Environment.NewLine + e.Message, e);
                }
                cb.Dispose();
                // Writes the new version into the loaded Optionen row. Since mTable is already
                // "Optionen", UpdateSQLServer saves it through the key-handling crypt path.
                SetLong("Flags", MibelixCrypt.SQL_SERVER_VERSION);
                UpdateSQLServer();
            }
            catch (Exception e)
            {
                throw new System.Exception("MibelixRecordSet: ConvertSQLServer0_1_Outer" + Environment.NewLine + mSql + Environment.NewLine + e.Message, e);
            }

        }
    }
}
