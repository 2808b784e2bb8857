/*
 * Rebuilds, cleans and patches a Banco database file, showing a progress window and reporting
 * failures in message boxes. RepairDatabase loads every table of the old file into record sets,
 * copies the rows into a fresh copy of an empty template inside one transaction, then keeps the
 * old file as .old and copies the rebuilt file over the original. PreviewCleanDatabase must
 * succeed before CleanDatabase runs: it fills the static filter and id lists that CleanDatabase
 * deletes by, and sets the flag that lets it run. RepairKonten gives accounts with an ID below 1
 * fresh IDs and moves their related rows to them. The progress helpers share the static window and
 * cancel flag with the repair loop.
 */
using Mibelix.Banco.Option;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;

namespace Mibelix.Banco.Db
{
    /// <summary>
    /// All state is static, so settings such as the log flag and the preview results carry over
    /// from one call to the next.
    /// </summary>
    public static class DBRepair
    {
        /// <summary>
        /// The progress window shared by NewProgress, SetProgress and CloseProgress; it is null
        /// before NewProgress and after CloseProgress.
        /// </summary>
        public static MibelixProgress prg;
        /// <summary>
        /// Tables that PreviewCleanDatabase and CleanDatabase check for rows whose KontoID matches
        /// no account; lKontoID stores positions in this array, not the names.
        /// </summary>
        private static string[] KontoID = { "Aufträge", "Bestand", "Depot", "DepotOrder", "DepotVerlauf", "Planung", "Rechnungen", "Sammelaufträge", "Umsätze", "UmsZusatz", "OffeneUmsätze" };
        /// <summary>
        /// Copied from the progress window's Canceled property on every SetProgress call, and read
        /// by the repair loop after a table has been copied.
        /// </summary>
        public static bool mbCancel = false;
        /// <summary>
        /// The " where KontoID not in (...)" filter built by PreviewCleanDatabase and reused
        /// unchanged by CleanDatabase; it stays empty when Konten has no rows.
        /// </summary>
        static string mWhere = "";
        /// <summary>
        /// Set by a successful PreviewCleanDatabase and cleared by a successful CleanDatabase, so
        /// each clean needs its own preview.
        /// </summary>
        static bool mbCanClean = false;
        /// <summary>
        /// Whether Protokolle rows are copied during a repair. Only the two-argument overload
        /// changes it, so its last value also applies to later one-argument calls.
        /// </summary>
        static bool mbKeepLog = true;
        /// <summary>
        /// Last progress text, reported as the position in RepairDatabase's error message.
        /// </summary>
        static string mPos = "";
        /// <summary>
        /// Filled by PreviewCleanDatabase with indexes into KontoID whose tables hold unlinked
        /// rows.
        /// </summary>
        static List<int> lKontoID;
        /// <summary>
        /// EmpfID values of Zahlungen rows without a matching Empfänger, one entry per such row, so
        /// the same value can appear more than once; lSammelID holds SammelID values without a
        /// matching Sammelaufträge row.
        /// </summary>
        static List<int> lEmpfID;
        static List<int> lSammelID;

        /// <summary>
        /// Stores the log flag, then runs the normal repair with it.
        /// </summary>
        public static bool RepairDatabase(string sDB, bool bKeepLog)
        {
            mbKeepLog = bKeepLog;
            return RepairDatabase(sDB);
        }

        /// <summary>
        /// Returns true only after every table was copied and the rebuilt file was copied over the
        /// original. A SQL Server connection, a cancel or an error in the copy loop returns false
        /// before the final file copies, so in those cases the original file is left as it was.
        /// </summary>
        public static bool RepairDatabase(string sDB)
        {
            // Declared outside the try so the outer catch can name the table being processed.
            string sTable = "";
            try
            {
                Connection oOldDB = Mibelix.Banco.Secure.clsSecure.OpenConnection(sDB);
                // Only file databases are rebuilt; a SQL Server connection is closed and refused
                // before any file is touched.
                if (oOldDB.DBType == eDBType.SQL_Server)
                {
                    oOldDB.Close();
                    MessageBox.Show("DBRepair kann nicht bei der SQL-Server Version ausgeführt werden!", "RepairDatabase", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return false;
                }

                // The window opens here, so every later failure path closes it before returning.
                NewProgress("Datenbank reparieren", "Datenbank sichern");
                SetProgress(1, "Leere Datenbank erstellen");
                // Each repair starts from a fresh copy of the template HbLeer10.new from the
                // configured path, written next to the database as "<name>.rep" and replacing any
                // earlier one.
                string sDBnew = sDB + ".rep";
                string sLeerDB = BralaLia.GetSetting(BralaLia.mibelixSettings.MSDBPath) + "HbLeer10.new";
                File.Copy(sLeerDB, sDBnew, true);

                // Three parallel lists filled in table order: old record sets, new record sets,
                // and each table's column names.
                List<RecordSet> lRecOld = new List<RecordSet>();
                List<RecordSet> lRecNew = new List<RecordSet>();
                List<List<string>> lCol = new List<List<string>>();
                int nPos = 0;
                int nRec = 0;
                int nPcnt = 0;
                int nLog = 0;
                RecordSet rec = null;
                RecordSet recNew = null;

                // The old file's table list drives all three loops, so positions in lRecOld,
                // lRecNew and lCol line up as long as each loop skips the same tables.
                List<string> lTables = oOldDB.Tables();
                int nTables = lTables.Count;

                SetProgress(2, "Daten lesen");
                // First pass: all old tables are loaded and their columns saved, so the old
                // connection can be closed before the new file is opened. sqlite_sequence is
                // skipped here and in both later loops.
                foreach (string sNam in lTables)
                {
                    sTable = sNam;
                    if (sNam == "sqlite_sequence") continue;
                    SetProgress(3, "Daten lesen: " + sNam);
                    rec = new RecordSet("Select * from [" + sNam + "]", oOldDB);
                    nRec = rec.RecordCount;
                    lRecOld.Add(rec);
                    lCol.Add(oOldDB.Columns(sNam));
                }
                oOldDB.Close();

                SetProgress(4, "Datenbank öffnen");
                // Second pass opens a record set for each table of the rebuilt file in the same
                // order, so lRecNew[i] belongs to the same table as lRecOld[i].
                Connection conn = Mibelix.Banco.Secure.clsSecure.OpenConnection(sDBnew);
                foreach (string sNam in lTables)
                {
                    sTable = sNam;
                    if (sNam == "sqlite_sequence") continue;
                    recNew = new RecordSet("Select * from [" + sNam + "]", conn);
                    lRecNew.Add(recNew);
                }

                // All writes below run in one transaction that is committed after the last table
                // or when a cancel is noticed.
                conn.BeginTrans();

                // nPcnt counts only the tables actually copied, so it serves as the index into the
                // three lists; sqlite_sequence is skipped without raising it. With tables [A,
                // sqlite_sequence, B], B uses index 1.
                foreach (string sNam in lTables)
                {
                    sTable = sNam;
                    if (sNam == "sqlite_sequence") continue;
                    // For Optionen no AddNew is called, so each source row's values are written
                    // into the row recNew is currently on, and the Version field is not touched.
                    if (sNam == "Optionen")
                    {
                        try
                        {
                            // The percent uses nTables, which also counts sqlite_sequence, with
                            // integer division: 3 copied tables out of 20 give 3 * 100 / 20 = 15.
                            SetProgress((int)nPcnt * 100 / nTables, "Tabelle " + sNam + " kopieren");
                            rec = lRecOld[nPcnt];
                            rec.MoveFirst();
                            nRec = rec.RecordCount;
                            nPos = 0;
                            recNew = lRecNew[nPcnt];
                            while (!rec.EOF)
                            {
                                nPos++;
                                foreach (string sFld in lCol[nPcnt])
                                {
                                    if (sFld == "Version") continue;
                                    // Each field has its own try, so a field that fails to read or
                                    // write is left out and the rest of the row is still copied.
                                    try
                                    {
                                        // GetTyp picks the copy method: 1 goes through SetLong, 2
                                        // through SetBool, and any other type is copied as trimmed
                                        // text.
                                        int nTyp = rec.GetTyp(sFld);
                                        switch (nTyp)
                                        {
                                            case 1:
                                                recNew.SetLong(sFld, rec.GetLong(sFld));
                                                break;
                                            case 2:
                                                recNew.SetBool(sFld, rec.GetBool(sFld));
                                                break;
                                            default:
                                                recNew.SetValue(sFld, rec.GetValue(sFld).Trim());
                                                break;
                                        }
                                    }
                                    catch { }
                                }
                                rec.MoveNext();
                            }
                            nPcnt++;
                            // Update runs once per table, after all its rows have been set.
                            recNew.Update();
                            continue;
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Ein Fehler ist aufgetreten:\r\nTable: " + sNam + "\r\n" + ex.ToString(), "RepairDatabase: Optionen: Inner loop", MessageBoxButton.OK, MessageBoxImage.Error);
                            CloseProgress();
                            conn.Close();
                            return false;
                        }
                    }
                    else if (sNam == "Aufträge")
                    {
                        // Aufträge rows with an empty Kennung are dropped, and ID is renumbered
                        // from 1 in copy order, so three kept rows get IDs 1, 2 and 3 whatever
                        // their old IDs were.
                        try
                        {
                            SetProgress((int)nPcnt * 100 / nTables, "Tabelle " + sNam + " kopieren");
                            rec = lRecOld[nPcnt];
                            rec.MoveFirst();
                            nRec = rec.RecordCount;
                            nPos = 0;
                            recNew = lRecNew[nPcnt];
                            int nId = 1;
                            while (!rec.EOF)
                            {
                                if (string.IsNullOrEmpty(rec.GetValue("Kennung")))
                                {
                                    rec.MoveNext();
                                    continue;
                                }
                                // nPos counts only kept rows, so skipped rows do not show in it.
                                nPos++;
                                recNew.AddNew();
                                foreach (string sFld in lCol[nPcnt])
                                {
                                    if (sFld == "ID")
                                        recNew.SetLong(sFld, nId++);
                                    else
                                    {
                                        try
                                        {
                                            int nTyp = rec.GetTyp(sFld);
                                            switch (nTyp)
                                            {
                                                case 1:
                                                    recNew.SetLong(sFld, rec.GetLong(sFld));
                                                    break;
                                                case 2:
                                                    recNew.SetBool(sFld, rec.GetBool(sFld));
                                                    break;
                                                default:
                                                    recNew.SetValue(sFld, rec.GetValue(sFld).Trim());
                                                    break;
                                            }
                                        }
                                        catch { }
                                    }
                                }
                                rec.MoveNext();
                            }
                            nPcnt++;
                            recNew.Update();
                            continue;
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.ToString() + Environment.NewLine + "Table: " + sNam, "RepairDatabase: Aufträge: Inner loop");
                            CloseProgress();
                            conn.Close();
                            return false;
                        }
                    }
                    else if (sNam == "Protokolle")
                    {
                        // Protokolle rows are always walked, but rows are added only when
                        // mbKeepLog is true; otherwise no row is added to this table. Kept rows
                        // get new IDs from 1 upward.
                        try
                        {
                            rec = lRecOld[nPcnt];
                            rec.MoveFirst();
                            nRec = rec.RecordCount;
                            nPos = 0;
                            recNew = lRecNew[nPcnt];
                            int nId = 1;
                            SetProgress((int)nPcnt * 100 / nTables, "Tabelle " + sNam + " kopieren");
                            while (!rec.EOF)
                            {
                                nLog = rec.GetLong("Typ");
                                if (mbKeepLog)
                                {
                                    recNew.AddNew();
                                    // Row progress is refreshed every 100 rows, for example at
                                    // 100, 200 and 300 of 350; the percent still reflects the
                                    // table position, not the row.
                                    if (nRec > 0)
                                    {
                                        nPos++;
                                        if (nPos % 100 == 0)
                                            SetProgress((int)nPcnt * 100 / nTables, "Tabelle " + sNam + " kopieren:" + nPos.ToString() + " / " + nRec.ToString());
                                    }
                                    foreach (string sFld in lCol[nPcnt])
                                    {
                                        try
                                        {
                                            if (sFld == "ID")
                                            {
                                                recNew.SetLong(sFld, nId++);
                                                continue;
                                            }
                                            int nTyp = rec.GetTyp(sFld);
                                            switch (nTyp)
                                            {
                                                case 1:
                                                    recNew.SetLong(sFld, rec.GetLong(sFld));
                                                    break;
                                                case 2:
                                                    recNew.SetBool(sFld, rec.GetBool(sFld));
                                                    break;
                                                default:
                                                    recNew.SetValue(sFld, rec.GetValue(sFld).Trim());
                                                    break;
                                            }
                                        }
                                        catch { }
                                    }
                                }
                                rec.MoveNext();
                            }
                            nPcnt++;
                            // A cancel is checked only here and in the last branch, after a whole
                            // table is done. The rows copied so far are committed into the .rep
                            // file, but the method returns before the file copies, so the original
                            // stays in place.
                            if (mbCancel)
                            {
                                CloseProgress();
                                recNew.Close();

                                conn.CommitTrans();
                                conn.Close();
                                return false;
                            }
                            recNew.Update();
                            continue;
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Ein Fehler ist aufgetreten:\r\nTable: " + sNam + "\r\n" + ex.ToString(), "RepairDatabase: Protokolle: Inner loop", MessageBoxButton.OK, MessageBoxImage.Error);
                            CloseProgress();
                            conn.Close();
                            return false;
                        }
                    }
                    else
                    {
                        // All other tables are copied row by row with every column, ID included,
                        // so their keys keep their old values.
                        try
                        {
                            rec = lRecOld[nPcnt];
                            rec.MoveFirst();
                            nRec = rec.RecordCount;
                            nPos = 0;
                            recNew = lRecNew[nPcnt];
                            SetProgress((int)nPcnt * 100 / nTables, "Tabelle " + sNam + " kopieren");
                            while (!rec.EOF)
                            {
                                // Each source row gets its own new row before its fields are set.
                                recNew.AddNew();
                                if (nRec > 0)
                                {
                                    nPos++;
                                    if (nPos % 100 == 0)
                                        SetProgress((int)nPcnt * 100 / nTables, "Tabelle " + sNam + " kopieren:" + nPos.ToString() + " / " + nRec.ToString());
                                }
                                foreach (string sFld in lCol[nPcnt])
                                {
                                    try
                                    {
                                        int nTyp = rec.GetTyp(sFld);
                                        switch (nTyp)
                                        {
                                            case 1:
                                                recNew.SetLong(sFld, rec.GetLong(sFld));
                                                break;
                                            case 2:
                                                recNew.SetBool(sFld, rec.GetBool(sFld));
                                                break;
                                            default:
                                                recNew.SetValue(sFld, rec.GetValue(sFld).Trim());
                                                break;
                                        }
                                    }
                                    catch { }
                                }
                                rec.MoveNext();
                            }
                            nPcnt++;
                            // Same cancel handling as for Protokolle: commit into the .rep file,
                            // close the window, return false without touching the original.
                            if (mbCancel)
                            {
                                CloseProgress();
                                recNew.Close();

                                conn.CommitTrans();
                                conn.Close();
                                return false;
                            }
                            recNew.Update();
                            continue;
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Ein Fehler ist aufgetreten:\r\nTable: " + sNam + "\r\n" + ex.ToString(), "RepairDatabase: Inner loop", MessageBoxButton.OK, MessageBoxImage.Error);
                            CloseProgress();
                            conn.Close();
                            return false;
                        }
                    }
                }
                // At this point recNew refers to the last copied table; the commit then writes all
                // tables of the transaction.
                recNew.Close();

                conn.CommitTrans();
                conn.Close();

                // The old file is saved as .old before the rebuilt file is copied over it, so the
                // backup already exists if the second copy fails.
                string sOld = sDB + ".old";
                File.Copy(sDB, sOld, true);
                File.Copy(sDBnew, sDB, true);
            }
            catch (Exception ex)
            {
                // Errors outside the per-table handlers land here; the message names the last
                // table and the last progress text.
                CloseProgress();
                MessageBox.Show("Ein Fehler ist aufgetreten:\r\nTabelle: " + sTable + "\r\nPos: " + mPos + "\r\n" + ex.ToString(), "RepairDatabase", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }

            CloseProgress();
            return true;
        }

        /// <summary>
        /// Counts orphaned rows without changing anything, lists them in a message box and prepares
        /// the lists for CleanDatabase. Returns true, and enables CleanDatabase, whenever the scan
        /// finishes without an exception, even if nothing was found.
        /// </summary>
        public static bool PreviewCleanDatabase(string sDB)
        {
            Connection conn = new Connection();
            try
            {
                conn = Mibelix.Banco.Secure.clsSecure.OpenConnection(sDB);

                RecordSet rec = new RecordSet("Select * from Konten", conn);

                string sKonten = "";
                mWhere = "";
                string sCommand = "";
                int nCount = 0;
                string sText = "";

                // The lists are recreated on each preview, so results of an earlier preview don't
                // carry over.
                lKontoID = new List<int>();
                lEmpfID = new List<int>();
                lSammelID = new List<int>();

                // With accounts 1, 4 and 7 the loop builds "(1,4,7," and the last comma is cut,
                // giving " where KontoID not in (1,4,7)". If Konten is empty the filter stays
                // empty and each count covers the whole table.
                if (rec.RecordCount > 0)
                {
                    sKonten = "(";
                    rec.MoveFirst();
                    while (!rec.EOF)
                    {
                        sKonten = sKonten + rec.GetLong("ID").ToString() + ",";
                        rec.MoveNext();
                    }
                    sKonten = sKonten.Substring(0, sKonten.Length - 1) + ")";
                    mWhere = " where KontoID not in " + sKonten;
                }
                rec.Close();

                for (int i = 0; i < KontoID.Length; i++)
                {
                    // A table is remembered by its position i only when its count is above zero;
                    // the count is read from the column named "count(*)".
                    sCommand = "Select count(*) from " + KontoID[i] + mWhere;
                    rec = new RecordSet(sCommand, conn);
                    if ((nCount = rec.GetLong("count(*)")) > 0)
                    {
                        sText = sText + "Es sind " + nCount.ToString() + " unverknüpfte " + KontoID[i] + Environment.NewLine + Environment.NewLine;
                        lKontoID.Add(i);
                    }
                    rec.Close();
                }

                // Each Zahlungen row looks up its EmpfID in Empfänger; a lookup with no rows adds
                // that EmpfID to lEmpfID. The previous lookup is closed only when State() returns
                // 2.
                rec = new RecordSet("Select * from Zahlungen", conn);
                RecordSet recTest = new RecordSet();
                if (rec.RecordCount > 0)
                {
                    nCount = 0;
                    rec.MoveFirst();
                    while (!rec.EOF)
                    {
                        if (recTest.State() == 2) recTest.Close();
                        recTest = new RecordSet("Select * from Empfänger where ID = " + rec.GetLong("EmpfID").ToString(), conn);
                        if (recTest.RecordCount < 1)
                        {
                            lEmpfID.Add(rec.GetLong("EmpfID"));
                            nCount++;
                        }
                        rec.MoveNext();
                    }
                    // Plural text is used for more than one hit and singular for exactly one;
                    // nothing is added for zero.
                    if (nCount > 1)
                        sText = sText + "Es sind " + nCount.ToString() + " unverknüpfte Zahlungsvorlagen" + Environment.NewLine + Environment.NewLine;
                    else if (nCount > 0)
                        sText = sText + "Es ist " + nCount.ToString() + " unverknüpfte Zahlungsvorlage" + Environment.NewLine + Environment.NewLine;
                }
                if (rec.State() == 2) rec.Close();

                // distinct makes each SammelID checked once against Sammelaufträge, so nCount here
                // counts ids, not rows.
                rec = new RecordSet("Select distinct SammelID from Sammeleinzel", conn);
                if (rec.RecordCount > 0)
                {
                    nCount = 0;
                    rec.MoveFirst();
                    while (!rec.EOF)
                    {
                        if (recTest.State() == 2) recTest.Close();
                        recTest = new RecordSet("Select * from Sammelaufträge where ID = " + rec.GetLong("SammelID").ToString(), conn);
                        if (recTest.RecordCount < 1)
                        {
                            lSammelID.Add(rec.GetLong("SammelID"));
                            nCount++;
                        }
                        rec.MoveNext();
                    }
                    if (nCount > 1)
                        sText = sText + "Es sind " + nCount.ToString() + " unverknüpfte Sammel-Einzelaufträge" + Environment.NewLine + Environment.NewLine;
                    else if (nCount > 0)
                        sText = sText + "Es ist " + nCount.ToString() + " unverknüpfte Sammel-Einzalauftrag" + Environment.NewLine + Environment.NewLine;
                }
                if (rec.State() == 2) rec.Close();
                if (recTest.State() == 2) recTest.Close();

                // The connection is closed before the summary box is shown.
                conn.Close();

                if (sText != "")
                    MessageBox.Show(sText, "Datenbank bereinigen: Vorschau", MessageBoxButton.OK, MessageBoxImage.Information);
                else
                    MessageBox.Show("Es wurde keine unverknüpfte Einträge gefunden.", "Datenbank bereinigen: Vorschau", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                conn.Close();
                MessageBox.Show("Ein Fehler ist aufgetreten:\r\n" + ex.ToString(), "PreviewCleanDatabase", MessageBoxButton.OK, MessageBoxImage.Error);
                mbCanClean = false;
                return false;
            }

            // Reached only when the scan ran without an exception.
            mbCanClean = true;
            return true;
        }

        /// <summary>
        /// Deletes what the last preview found, after copying the file to "&lt;name&gt;.rep" as a
        /// backup; without a successful preview since the last clean it returns false and does
        /// nothing.
        /// </summary>
        public static bool CleanDatabase(string sDB)
        {
            if (!mbCanClean) return false;

            Connection conn = new Connection();
            try
            {
                // The backup is taken before the connection opens. Each delete is a separate
                // Execute with no transaction, so rows deleted before an error stay deleted and
                // the .rep copy holds the earlier state.
                File.Copy(sDB, sDB + ".rep", true);
                conn = Mibelix.Banco.Secure.clsSecure.OpenConnection(sDB);

                if (lKontoID.Count > 0)
                {
                    for (int i = 0; i < lKontoID.Count; i++)
                    {
                        // Uses the preview's mWhere, so rows are matched against the account list
                        // as it was at preview time; with an empty mWhere the whole table is
                        // emptied.
                        conn.Execute("delete from " + KontoID[lKontoID[i]] + mWhere);
                    }
                }

                if (lEmpfID.Count > 0)
                {
                    for (int i = 0; i < lEmpfID.Count; i++)
                    {
                        // A repeated EmpfID only repeats a delete that then finds nothing more.
                        conn.Execute("delete from Zahlungen where EmpfID = " + lEmpfID[i].ToString());
                    }
                }

                if (lSammelID.Count > 0)
                {
                    for (int i = 0; i < lSammelID.Count; i++)
                    {
                        conn.Execute("delete from Sammeleinzel where SammelID = " + lSammelID[i].ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                conn.Close();
                MessageBox.Show("Ein Fehler ist aufgetreten:\r\n" + ex.ToString(), "CleanDatabase", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }

            // The flag is cleared only on success, so after an error the same preview results can
            // be used again.
            mbCanClean = false;
            return true;
        }

        /// <summary>
        /// Gives each account whose ID is below 1 a new positive ID, fills in a Nr below 1, and
        /// moves that account's rows in thirteen related tables to the new ID. Returns false after
        /// showing any error.
        /// </summary>
        public static bool RepairKonten(string sDB)
        {
            Connection conn = new Connection();
            try
            {
                conn = Mibelix.Banco.Secure.clsSecure.OpenConnection(sDB);
                RecordSet rec = new RecordSet("Select * from Konten", conn);
                // New IDs start two above the current maximum and numbers one above: with a
                // maximum ID of 10 and a maximum Nr of 5, the first fixed account gets ID 12 and,
                // if its Nr is below 1, Nr 6.
                int nID = conn.GetMax("ID", "Konten") + 2;
                int nNr = conn.GetMax("Nr", "Konten") + 1;
                int nOldID = 0;
                string sKonto = "";
                string sBLZ = "";
                string sCmd = "";
                rec.MoveFirst();
                while (!rec.EOF)
                {
                    if (rec.GetLong("ID") < 1)
                    {
                        nOldID = rec.GetLong("ID");
                        sKonto = rec.GetValue("KontoNummer");
                        sBLZ = rec.GetValue("BLZ_Konto");

                        sCmd = "Update Konten set ID = " + nID.ToString();
                        // nNr only advances when a number is used, so fixed accounts get
                        // consecutive numbers.
                        if (rec.GetLong("Nr") < 1)
                        {
                            sCmd = sCmd + ", Nr = " + nNr.ToString();
                            nNr++;
                        }
                        // The account row is matched by KontoNummer and its old id. Quotes are
                        // doubled to keep the SQL literal intact.
                        sCmd = sCmd + " where KontoNummer = '" + (sKonto ?? "").Replace("'", "''") + "' and ID = " + nOldID.ToString();
                        conn.Execute(sCmd);

                        // The related tables are matched by the old ID, so these updates have to
                        // run before nID is raised for the next account.
                        conn.Execute("Update Aufträge set KontoID = " + nID.ToString() + " where KontoID = " + nOldID.ToString());
                        conn.Execute("Update Auszüge set KontoID = " + nID.ToString() + " where KontoID = " + nOldID.ToString());
                        conn.Execute("Update Depot set KontoID = " + nID.ToString() + " where KontoID = " + nOldID.ToString());
                        conn.Execute("Update DepotOrder set KontoID = " + nID.ToString() + " where KontoID = " + nOldID.ToString());
                        conn.Execute("Update DepotVerlauf set KontoID = " + nID.ToString() + " where KontoID = " + nOldID.ToString());
                        conn.Execute("Update OffeneUmsätze set KontoID = " + nID.ToString() + " where KontoID = " + nOldID.ToString());
                        conn.Execute("Update Planung set KontoID = " + nID.ToString() + " where KontoID = " + nOldID.ToString());
                        conn.Execute("Update Rechnungen set KontoID = " + nID.ToString() + " where KontoID = " + nOldID.ToString());
                        conn.Execute("Update Sammelaufträge set KontoID = " + nID.ToString() + " where KontoID = " + nOldID.ToString());
                        conn.Execute("Update Umsätze set KontoID = " + nID.ToString() + " where KontoID = " + nOldID.ToString());
                        conn.Execute("Update UmsZusatz set KontoID = " + nID.ToString() + " where KontoID = " + nOldID.ToString());
                        conn.Execute("Update Zahlungen set KontoID = " + nID.ToString() + " where KontoID = " + nOldID.ToString());
                        conn.Execute("Update Zahlungsverkehr set KontoID = " + nID.ToString() + " where KontoID = " + nOldID.ToString());
                        // Each fixed account takes the next ID: 12, 13, 14 and so on.
                        nID++;
                    }
                    rec.MoveNext();
                }
            }
            catch (Exception ex)
            {
                conn.Close();
                MessageBox.Show("Ein Fehler ist aufgetreten:\r\n" + ex.ToString(), "CheckKonten", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Creates and shows a new progress window and stores it in prg; it must run before
        /// SetProgress.
        /// </summary>
        public static void NewProgress(string sTitel, string sText)
        {
            prg = new MibelixProgress(sTitel, sText, false);
            prg.MinWidth = 400;
            prg.Show();
        }

        public static void CloseProgress()
        {
            // Does nothing when no window is open, so failure paths can call it without checking.
            if (prg == null) return;
            prg.Close();
            prg = null;
        }

        /// <summary>
        /// Stores the text for error messages, updates the window, and copies its cancel state into
        /// mbCancel. With prg null the property access throws, so NewProgress has to come first.
        /// </summary>
        public static void SetProgress(double dPcnt, string sText)
        {
            mPos = sText;
            prg.Text = sText;
            prg.Progress = dPcnt;
            mbCancel = prg.Canceled;
        }
    }
}
