/*
 * Holds one shared database connection as static state. Login opens it once after a successful
 * user login, and Close or Logout release it. After opening, single orders in status NeuOnline are
 * reset to status 0. Before Close drops the connection, it deletes the purchase order rows tagged
 * with Global.HKCCS_Bestand_ID. Errors in these helpers are shown in a message box, not thrown.
 */
using System;
using Mibelix.Banco.Comm;
using Mibelix.Banco.Db;
using Mibelix.Banco.Login;
using Mibelix.Banco.Option;
using Mibelix.Banco.Parser;
using Mibelix.Banco.Secure;

namespace Mibelix.Banco.Comm
{
    internal static class Database
    {
        /// <summary>
        /// Null means no open database, and every member uses that as its open/closed test, so the
        /// field must go back to null after closing.
        /// </summary>
        private static Connection mDb;
        public static Connection Db { get { return mDb; } }

        public static void Close()
        {
            if (IsOpen)
            {
                // Runs while the connection is still set, because CheckFreischaltAuftrag works
                // through Database.Db and does nothing once IsOpen is false.
                CheckFreischaltAuftrag();
                mDb.Close();
                mDb = null;
            }
        }

        public static bool IsOpen { get { return mDb != null; } }

        public static bool Login()
        {
            // An already open connection returns true without showing the login again.
            if (mDb == null)
            {
                MibelixLogin login = new MibelixLogin();
                int ID = 0;
                string UserName = "", DbPath = "";

                if (login.Login(ref ID, ref UserName, ref DbPath) == true)
                {
                    if (System.IO.File.Exists(DbPath))
                    {
                        mDb = clsSecure.OpenConnection(DbPath);
                        // If the connection did not reach the Open state, the field is cleared so
                        // IsOpen stays false and Login ends with false.
                        if (mDb.State() == (long)mibelixDbConnState.Open)
                        {
                            NeueAuftraegeOK();
                            return true;
                        }
                        else
                            mDb = null;
                    }
                }
            }
            else
                return true;

            return false;
        }

        public static void Logout()
        {
            if (mDb != null)
            {
                mDb.Close();
                mDb = null;
            }

            // The login session is disconnected even when no database was open, and unlike Close
            // no purchase orders are removed first.
            MibelixLogin login = new MibelixLogin();
            login.Disconnect();
        }

        public static void NeueAuftraegeOK(bool atStart = false)
        {
            try
            {
                if (IsOpen)
                {
                    string where;
                    if (atStart)
                        where = "(Status = " + ((int)mibelixAufStat.NeuOnline).ToString() + " OR Status = " + ((int)mibelixAufStat.NeuAutopay).ToString() + ")";
                    else
                        where = "Status = " + ((int)mibelixAufStat.NeuOnline).ToString();

                    RecordSet rs = new RecordSet("SELECT * FROM Aufträge WHERE Typ = " + ((int)mibelixAuftragsTyp.Einzel).ToString() + " AND " + where,
                                                 Database.Db);
                    if (rs.State() == (long)mibelixDbConnState.Open)
                    {
                        if (rs.RecordCount > 0)
                        {
                            rs.MoveFirst();
                            while (!rs.EOF)
                            {
                                // Every matched row is set to status 0 in the recordset, and one
                                // Update after the loop writes the changes.
                                rs.SetLong("Status", 0);
                                rs.MoveNext();
                            }

                            rs.Update();
                        }

                        rs.Close();
                    }
                }
            }
            catch (Exception exc)
            {
                System.Windows.MessageBox.Show(exc.Message, "HbNeueAuftraegeOK");
            }
        }

        private static void CheckFreischaltAuftrag()
        {
            try
            {
                if (IsOpen)
                {
                    // Selects single orders in status NeuOnline tagged with
                    // Global.HKCCS_Bestand_ID, the marker clsOnline.ZahlungAuftragErstellen stores
                    // on the purchase order it creates.
                    RecordSet rs = new RecordSet("SELECT * FROM Aufträge WHERE BestandID = " + Global.HKCCS_Bestand_ID.ToString() +" AND Typ = " + ((int)mibelixAuftragsTyp.Einzel).ToString() + " AND Status = " + ((int)mibelixAufStat.NeuOnline).ToString(),
                                                 Database.Db);
                    if (rs.State() == (long)mibelixDbConnState.Open)
                    {
                        rs.MoveFirst();
                        while (!rs.EOF)
                        {
                            rs.Delete(true);
                        }

                        rs.Update();
                        rs.Close();
                    }
                }
            }
            catch (Exception exc)
            {
                System.Windows.MessageBox.Show(exc.Message, "CheckFreischaltAuftrag");
            }
        }
    }
}
