/*
 * Exports the database's bookings, recipients, depot positions and categories to files or to the
 * clipboard in several formats, and opens an ADO export dialog for a .mdb target. DoExportUms goes
 * through the checked accounts. For each one it loads the bookings through GetUmsRecordSet,
 * settles the target name once per file with SetExportFilename, calls the writer chosen by
 * Global.gFormat, and then stores the last exported BuchungsID as the start for the next "since
 * last export" run. Almost all state is shared through Global: the file name, the export counters,
 * the flags gbOK, gbCancel and gbFileOpen, the clipboard text, and the column selection in gSort
 * and gbChecked that the line builders read. Writers decide whether to truncate or append from the
 * running export count, so the counters are reset once per run and must not be touched between
 * accounts.
 */
#pragma warning disable CS0105
using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Windows;

using Mibelix.Banco.Procs;
using Mibelix.Banco.Db;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Option;
using Mibelix.Banco.Parser;
using Excel = Microsoft.Office.Interop.Excel;

namespace Mibelix.Banco.Export
{
    public static partial class Export
    {
        /// <summary>
        /// Runs the booking export for the checked entries of Global.gfrmExport.k. For each entry
        /// that has bookings it loads the record set and, while no target is ready, asks
        /// SetExportFilename for one. It then dispatches on the format and, after a complete write
        /// that was not cancelled, stores the padded last BuchungsID as the marker. In single-file
        /// mode SetExportFilename succeeds once and later accounts append to that file. In
        /// multi-file mode iKonto is reset after each account, so each account gets its own name
        /// and overwrite check. The German summary goes to Global.gsInfo unless a writer reported a
        /// file held by another process.
        /// </summary>
        public static void DoExportUms()
        {
            // Replaced by GetUmsRecordSet for each checked entry before it is read.
            RecordSet rs = new RecordSet();
            int iLoops = 0;
            int j = 0;
            // Target state: below 1 means no file is ready yet, so SetExportFilename is asked
            // again; 1 means writing may go ahead; a negative value ends the whole run.
            int iKonto = 0;
            // Passed by ref to GetUmsRecordSet, which fills it only for the "since last export"
            // option. It is then overwritten with the last booking's padded ID before each write,
            // and that value is what SetLastExportDate stores.
            string sDatum = "";
            int iKontoID = 0;
            // Holds the overwrite choice from frmOverwrite across accounts through
            // SetExportFilename's ref parameter. After option 1 has been picked once, later
            // existing files are deleted without another question.
            int iOption = 0;
            MessageBoxResult msgRes = MessageBoxResult.Yes;

            // Starts false. Only a writer sets it to true, after it has written an account.
            Global.gbOK = false;
            // The MT940 and CAMT writers never refresh the cancel flag, so a cancel left from an
            // earlier run must not hold back their marker.
            Global.gbCancel = false;

            // The column order and column choice are prepared only for CSV and XLS, whose line
            // builders read gSort and gbChecked. The other writers use fixed layouts.
            if (Global.gFormat == Global.eFormat.CSV || Global.gFormat == Global.eFormat.XLS)
            {
                Global.gfrmExport.fe.SetExportSortierung();
                Global.gfrmExport.fe.SetExportFields();
            }

            // The counters restart for each run. gAnzExports is passed to the writers as iRun, so
            // it must be 0 before the first account; otherwise the first file would be appended to
            // instead of truncated. gAnzExportFiles2 feeds the first-file flag of the MT940 and
            // CAMT helpers.
            Global.gAnzExportFiles2 = 0;
            Global.gAnzExportFiles = 0;
            Global.gAnzExports = 0;
            Global.gAnzUngebuchteExports = 0;

            mZeile = 1;     // brauchen wir für Excel

            iLoops = Global.gfrmExport.k.Count();
            // CheckFileOpen sets this when a writer fails because another process holds the file.
            // Here it only decides whether the summary is written at the end.
            Global.gbFileOpen = false;

            for (int i = 0; i < iLoops; i++)
            {
                if (Global.gfrmExport.k.IsChecked(i) == true)
                {
                    j++;

                    iKontoID = Global.gfrmExport.k.GetKontoID(i);
                    // GetUmsRecordSet builds the query from the selection options and, for "since
                    // last export", also returns the stored marker through sDatum.
                    rs = GetUmsRecordSet(iKontoID, ref sDatum);

                    // Accounts without bookings are skipped entirely: no name is chosen, iKonto
                    // keeps its value and no marker is stored.
                    if (rs.RecordCount > 0)
                    {
                        // SetExportFilename returns 1 to write, 0 to skip this account and -1 to
                        // stop. gAnzExports tells it whether a single-file run has already written
                        // lines. Example: in single-file mode the first account with bookings gets
                        // 1, and iKonto stays 1, so the call is not repeated.
                        if (iKonto < 1)
                        {
                            iKonto = SetExportFilename(Global.gAnzExports, iLoops, ref iOption, iKontoID);
                        }

                        // -1 comes from a cancelled dialog, option 3, a locked file or a declined
                        // directory. The return skips the summary, so Global.gsInfo keeps whatever
                        // it held before.
                        if (iKonto < 0) return;

                        if (iKonto == 1)
                        {

                            // MoveLast lands on the highest BuchungsID because every selection
                            // option in GetUmsRecordSet sorts by [BuchungsId]. PadRight fills the
                            // ID to 12 characters with '0'; for example, "1234567890" becomes
                            // "123456789000". The marker is read before the writer runs because
                            // several writers close and reopen rs to add open bookings.
                            rs.MoveLast();
                            if (!rs.EOF) sDatum = rs.GetValue("BuchungsID").PadRight(12, '0');

                            // Each writer sets gbOK only when it has written this account.
                            Global.gbOK = false;

                            // The numbers are the integer values of Global.eFormat. Formats not
                            // listed here export nothing for this account and store no marker.
                            switch ((int)Global.gFormat)
                            {
                                // Every writer gets gAnzExports as iRun. It is 0 only before the
                                // first line of the run, which the file writers take as the start
                                // of a new file.
                                case 8:
                                    ExportUmsCAMT(rs, Global.gAnzExports, iKontoID);
                                    break;
                                case 1:
                                    ExportUmsCSV(rs, Global.gAnzExports, iKontoID);
                                    break;
                                case 3:
                                    ExportUmsQIF(rs, Global.gAnzExports, iKontoID);
                                    break;
                                case 4:
                                    ExportUmsMT940(rs, Global.gAnzExports, iKontoID);
                                    break;
                                case 5:
                                    ExportUmsOFX(rs, Global.gAnzExports, iKontoID);
                                    break;
                                case 6:
                                    ExportUmsDATEV(rs, Global.gAnzExports, iKontoID);
                                    break;
                                case 9:
                                    ExportUmsExcel(rs, Global.gAnzExports, iKontoID);
                                    break;
                            }

                            // The marker is stored only after the writer has written every
                            // booking, so a failed, locked or cancelled export keeps the "since
                            // last export" start before these bookings. Any error while storing
                            // is swallowed so it cannot stop the export.
                            if (Global.gbOK && !Global.gbCancel)
                            {
                                try
                                {
                                    SetLastExportDate(iKontoID, sDatum);
                                }
                                catch
                                {
                                }
                            }
                        }
                        else
                        {
                            if (iKonto < 0)
                            {
                                Global.gbOK = false;
                                return;
                            }
                            // Reached when SetExportFilename returned 0. This account is not
                            // exported and gets no marker, and the next account with bookings asks
                            // for a file again because iKonto is still below 1.
                            Global.gbOK = false;
                        }
                        // In multi-file mode each account needs its own name and overwrite check,
                        // so iKonto drops back to 0. In single-file mode it stays 1 and later
                        // accounts append to the same file.
                        if (Global.gbMultiDatei) iKonto = 0;
                    }
                }
            }

            // A writer that hit a file held by another process has already shown its own message
            // through CheckFileOpen, so no summary is composed.
            if (!Global.gbFileOpen)
            {
                if (Global.gAnzExports > 0)
                {
                    // gAnzExportFiles is raised by the writers in multi-file mode, and by the CAMT
                    // booking-day split. The single-file text therefore states one file directly.
                    if (Global.gbMultiDatei)
                        Global.gsInfo = "Es wurden " + Global.gAnzExports.ToString() + " Umsatzzeile(n) in " + Global.gAnzExportFiles.ToString() + " Datei(en) exportiert.";
                    else
                        Global.gsInfo = "Es wurden " + Global.gAnzExports.ToString() + " Umsatzzeile(n) in 1 Datei exportiert.";
                }
                else
                {
                    Global.gsInfo = "Es gibt zu den ausgewählten Konten keine Umsatzdaten.";
                }
            }
        }

        /// <summary>
        /// Exports the bookings of the single account Global.gKontoID, either to Global.gDateiname
        /// or, for writers that honour gbClipboard, into Global.gsClipboard. Unlike DoExportUms it
        /// asks no overwrite question, checks no directory and stores no marker. The clipboard text
        /// is cleared first because the CSV, QIF and DATEV writers append to it.
        /// </summary>
        public static void DoExportUmsMitID()
        {
            RecordSet rs = new RecordSet();
            string sDatum = "";

            Global.gbOK = false;

            // CAMT joins CSV and XLS here, so its target name also gets the date-time suffix, and
            // the column setup runs for all three.
            if (Global.gFormat == Global.eFormat.CSV || Global.gFormat == Global.eFormat.XLS || Global.gFormat == Global.eFormat.CAMT)
            {
                // Damit CSV, Excel u.ä. nicht jedesmal überschrieben wird
                AddDTToFilename();
                Global.gfrmExport.fe.SetExportSortierung();
                Global.gfrmExport.fe.SetExportFields();
            }

            // gAnzExports at 0 makes each writer see iRun 0 and start a new file. The summary
            // below is based on this count.
            Global.gAnzExports = 0;
            Global.gsClipboard = "";

            mZeile = 1;     // brauchen wir für Excel

            rs = GetUmsRecordSet(Global.gKontoID, ref sDatum);

            // With no bookings no writer runs, and the "no data" text is set below.
            if (rs.RecordCount > 0)
            {
                switch ((int)Global.gFormat)
                {
                    case 1:
                        ExportUmsCSV(rs, Global.gAnzExports, Global.gKontoID);
                        break;
                    case 3:
                        ExportUmsQIF(rs, Global.gAnzExports, Global.gKontoID);
                        break;
                    case 4:
                        // Setting gbMultiDatei makes the first-file flag that ExportUmsMT940
                        // passes to its helper true whatever gAnzExportFiles2 holds. The setting
                        // stays in place after this method returns.
                        Global.gbMultiDatei = true;
                        Global.gAnzExportFiles = 1;
                        ExportUmsMT940(rs, Global.gAnzExports, Global.gKontoID);
                        break;
                    case 5:
                        ExportUmsOFX(rs, Global.gAnzExports, Global.gKontoID);
                        break;
                    case 6:
                        ExportUmsDATEV(rs, Global.gAnzExports, Global.gKontoID);
                        break;
                    case 8:
                        ExportUmsCAMT(rs, Global.gAnzExports, Global.gKontoID);
                        break;
                    case 9:
                        ExportUmsExcel(rs, Global.gAnzExports, Global.gKontoID);
                        break;
                }

                // The success flag set by the writer is cleared here, so gbOK reads false after
                // this method whenever bookings were found.
                Global.gbOK = false;
            }
            // The count includes split rows and open bookings, so both messages report lines, not
            // bookings.
            if (Global.gAnzExports > 0)
            {
                if (Global.gbClipboard)
                {
                    // Writers that honour gbClipboard only build gsClipboard. The text is put on
                    // the system clipboard here, once, after all lines are built.
                    MibelixProcs.SetClipboardText(Global.gsClipboard);
                    Global.gsInfo = "Es wurden " + Global.gAnzExports.ToString() + " Umsatzzeile(n) in die Zwischenablage kopiert.";
                }
                else
                    Global.gsInfo = "Es wurden " + Global.gAnzExports.ToString() + " Umsatzzeile(n) exportiert.";
            }
            else
            {
                Global.gsInfo = "Es gibt zu dem ausgewählten Konto keine Umsatz-Daten.";
            }
        }

        /// <summary>
        /// Prepares Global.gDateiname for the next file and settles overwriting before any writer
        /// opens it. It returns 1 when writing may go ahead and 0 when the user chose to skip this
        /// file. It returns -1 when the run must stop: the dialog was cancelled, option 3 was
        /// chosen, the file is locked, a stored option other than 0, 1 or 2 is in effect, or the
        /// export directory was not created. Option is shared with the caller by ref and keeps the
        /// last dialog choice across accounts.
        /// </summary>
        private static int SetExportFilename(int iExport, int iLoops, ref int Option, int iKontoID)
        {
            string sBase = Path.GetDirectoryName(Global.gBaseDateiname) + "\\" + Path.GetFileNameWithoutExtension(Global.gBaseDateiname);
            string sExt = Path.GetExtension(Global.gBaseDateiname);

            string sMessageboxText = "";

            // The block runs in multi-file mode on every call. In single-file mode it runs only
            // while iExport is below 2, which covers the first target of a run.
            if (Global.gbMultiDatei || !Global.gbMultiDatei && iExport < 2)
            {
                if (iLoops < 2 || !Global.gbMultiDatei && iExport < 2)
                {
                }
                else
                {
                    if (Global.gKonten.ItemByID(iKontoID).KontoNummer != "")
                        Global.gDateiname = sBase + "_" + Global.gKonten.ItemByID(iKontoID).KontoNummer + sExt;
                    else if (Global.gKonten.ItemByID(iKontoID).IBAN != "")
                        Global.gDateiname = sBase + "_" + Global.gKonten.ItemByID(iKontoID).IBAN + sExt;
                    else Global.gDateiname = sBase + "_" + Global.gKonten.ItemByID(iKontoID).KontoName + sExt;
                }
                AddDTToFilename();

                // The overwrite check runs only when gbVerbose is set and gbSofortExport is not.
                // Otherwise an existing file is left for the writer, which truncates it or appends
                // to it.
                if (Global.gbVerbose & !Global.gbSofortExport)
                {
                    if (File.Exists(Global.gDateiname))
                    {
                        // Paths longer than 50 characters are shown by file name only in the
                        // dialog text.
                        if (Global.gDateiname.Length > 50)
                            sMessageboxText = Path.GetFileName(Global.gDateiname);
                        else
                            sMessageboxText = Global.gDateiname;

                        // Options 0 and 2 show the dialog again for each existing file, and option
                        // 1 deletes without asking. Any other stored value stops the run through
                        // the final else.
                        if (Option == 0 || Option == 2)
                        {
                            frmOverwrite frm = new frmOverwrite(sMessageboxText);   // Erweiterung "Alles überschreiben | Nichts überschreiben"
                            frm.Owner = Global.gfrmExport.wiz.Owner;

                            frm.ShowDialog();
                            // Closing the dialog without a positive result stops the whole run.
                            if (frm.DialogResult.Value)
                            {
                                // The choice is written back through the ref parameter before it
                                // is acted on, so it also governs later accounts of the same run.
                                Option = frm.Option;
                                switch (Option)
                                {
                                    case 0:
                                        // Options 0 and 1 both delete the existing file now, after
                                        // making sure no other process holds it. IsFileLocked
                                        // shows its own warning when it does, and -1 then stops
                                        // the run.
                                        FileInfo file = new FileInfo(Global.gDateiname);
                                        if (IsFileLocked(file)) return -1;
                                        File.Delete(Global.gDateiname);
                                        break;
                                    case 1:
                                        FileInfo fileAl = new FileInfo(Global.gDateiname);
                                        if (IsFileLocked(fileAl)) return -1;
                                        File.Delete(Global.gDateiname);
                                        break;
                                    case 2:
                                        // Returns 0 without deleting, so the caller skips this
                                        // account. Because Option is now 2, the dialog comes back
                                        // for the next existing file.
                                        return 0;
                                    case 3:
                                        // -1 makes DoExportUms return at once, and DoExportDepot
                                        // as well.
                                        return -1;
                                }
                            }
                            else return -1;
                        }
                        else if (Option == 1)
                            File.Delete(Global.gDateiname);
                        else return -1;
                    }
                }
            }

            // Every path that gets here still fails with -1 if the export folder is missing and
            // the user declines to create it.
            if (!DirectoryExists()) return -1;
            else return 1;
        }

        /// <summary>
        /// Appends "_" plus today and now, both as returned by MibelixProcs, before the extension.
        /// Calling it twice on the same name adds two suffixes.
        /// </summary>
        public static void AddDTToFilename()
        {
            if (Global.gbNameDT)
            {
                string sFile = Path.GetFileNameWithoutExtension(Global.gDateiname);
                string sDirectory = Path.GetDirectoryName(Global.gDateiname) + "\\";
                string sExtension = Path.GetExtension(Global.gDateiname);
                Global.gDateiname = sDirectory + sFile + "_" + MibelixProcs.TodayHbci() + "_" + MibelixProcs.NowHbci() + sExtension;
            }
            else
            { }
        }

        /// <summary>
        /// Reloads Global.gKostenstelle from the Kostenstellen table; Kostenstelle() searches this
        /// list when a cost-centre column is exported. The list is replaced by an empty one first,
        /// so it stays empty when the KostenstellenAnzeigen function is not allowed or when reading
        /// fails. Read errors are swallowed without a message.
        /// </summary>
        public static void FillKostenstellen()
        {
            Global.gKostenstelle = new List<MibelixKostenstelle>();
            // Without the permission the list stays empty, and every cost-centre field is written
            // empty.
            if (!BralaLia.IsAllowed(BralaLia.mibelixFunctions.KostenstellenAnzeigen)) return;

            try
            {
                using (RecordSet rs = new RecordSet("Select * from Kostenstellen", Global.gDB))
                {
                    MibelixKostenstelle Ks = new MibelixKostenstelle();
                    rs.MoveFirst();
                    while (!rs.EOF)
                    {
                        // A new object per row is needed because the list stores references;
                        // reusing one instance would make every entry equal to the last row read.
                        Ks = new MibelixKostenstelle();
                        Ks.ID = rs.GetLong("ID");
                        Ks.Nr = rs.GetLong("Nr");
                        Ks.Name = rs.GetValue("Name");
                        Ks.Parent = rs.GetLong("Parent");
                        Ks.Flag = rs.GetLong("Flags");
                        Ks.Einnahmen = rs.GetBool("Einnahmen");
                        Global.gKostenstelle.Add(Ks);
                        rs.MoveNext();
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Writes the bookings in rs as CSV lines to Global.gDateiname, or appends them to
        /// gsClipboard. Each booking becomes one line from GetExportLine_CSV, or, with split
        /// export, one line per split from GetExportLineZusatz_CSV. The header is written only when
        /// a new file or clipboard text is started. With gbUmsUngebucht the query of rs is then
        /// rerun against the open-bookings table and those lines follow. gbOK is set after both
        /// passes, also when a cancel stopped the loops early.
        /// </summary>
        static void ExportUmsCSV(RecordSet rs, int iRun, int iKontoID)
        {
            int j = 0;
            int iAnz = 0;

            // The bank and account tables are each loaded once per call so the bank-name column
            // can be found by filtering these sets, instead of with a query per row.
            RecordSet rsBank = new RecordSet("Select * from BankDaten", Global.gDB);
            RecordSet rsKonto = new RecordSet("Select * from Konten", Global.gDB);
            StreamWriter sw = null;

            try
            {
                rs.MoveFirst();
                // The assignment keeps the row count for the progress percentage. An empty set
                // returns before the file is touched and before gbOK is changed.
                if ((iAnz = rs.RecordCount) == 0) return;

                // Cost centres are reloaded so the Kostenstelle column reflects the table at
                // export time.
                FillKostenstellen();

                // In clipboard mode no file is opened, and gsClipboard is restarted with the
                // header, replacing any earlier text.
                if (!Global.gbClipboard)
                {
                    // iRun is the caller's running export count. At 0 nothing has been written in
                    // this run yet, so the file is truncated and gets the header. In single-file
                    // mode later accounts append to the same file without a second header.
                    if (iRun == 0 || Global.gbMultiDatei)
                    {
                        sw = GetStreamWriter(Global.gDateiname, false);
                        // GetStreamWriter returns null when another process holds the file; it has
                        // already warned the user, so the method just returns with gbOK unchanged.
                        if (sw == null) return;
                        sw.WriteLine(Global.gfrmExport.fe.GetHeader());
                    }
                    else
                        sw = GetStreamWriter(Global.gDateiname, true);

                    if (sw == null) return;
                }
                else
                    Global.gsClipboard = Global.gfrmExport.fe.GetHeader() + System.Environment.NewLine;

                while (!rs.EOF)
                {
                    // With gbUmsSplit set, a booking whose EditStatus has bit value 2 is written
                    // only as its split rows of Typ 1 from UmsZusatz, not as the booking itself.
                    // Example: EditStatus 3 has the bit set, EditStatus 1 does not.
                    if (Global.gbUmsSplit && (rs.GetLong("EditStatus") & 2) == 2)
                    {
                        // SqlText doubles single quotes so the BuchungsID stays inside its quoted
                        // literal. Rows come ordered by typ and then id, so split lines keep their
                        // stored order.
                        RecordSet rsZus = new RecordSet("SELECT * FROM UmsZusatz WHERE [BuchungsID] = '" + SqlText(rs.GetValue("BuchungsID")) + "' and [KontoId] = " + iKontoID.ToString()
                            + " order by typ, id", Global.gDB);
                        rsZus.MoveFirst();
                        while (!rsZus.EOF)
                        {
                            if (rsZus.GetLong("Typ") == 1)
                            {
                                if (Global.gbClipboard)
                                    Global.gsClipboard = Global.gsClipboard + GetExportLineZusatz_CSV(rs, rsZus, iKontoID) + System.Environment.NewLine;
                                else
                                    sw.WriteLine(GetExportLineZusatz_CSV(rs, rsZus, iKontoID));
                                // Each split line counts as one exported line in gAnzExports.
                                Global.gAnzExports++;
                            }
                            rsZus.MoveNext();
                        }
                    }
                    else
                    {
                        if (Global.gbClipboard)
                            Global.gsClipboard = Global.gsClipboard + GetExportLine_CSV(rs, iKontoID, rsBank, rsKonto) + System.Environment.NewLine;
                        else
                            sw.WriteLine(GetExportLine_CSV(rs, iKontoID, rsBank, rsKonto));
                        Global.gAnzExports++;
                    }
                    // Progress is an integer percentage: after row 3 of 8, 3 * 100 / 8 gives 37. j
                    // is advanced inside the call, so the last row reports exactly 100.
                    Global.SetProgress((j = j + 1) * 100 / iAnz, Global.gDateiname);

                    // Cancel stops after the current line. The file keeps what was written, and
                    // gbOK is still set below, which is why DoExportUms also tests gbCancel before
                    // storing the marker.
                    if (Global.gbCancel)
                    {
                        break;
                    }
                    rs.MoveNext();
                }

                // Open bookings are added after the booked ones, in the same file or clipboard
                // text and with the same columns, but through GetExportLine_CSV_Ungebucht.
                if (Global.gbUmsUngebucht)
                {
                    // The open-bookings query is made from the booked query by text replacement,
                    // so it keeps the same account and date filters. Example: "SELECT * FROM
                    // Umsätze WHERE [KontoId] = 3 ORDER BY [BuchungsId]" becomes "SELECT * FROM
                    // OffeneUmsätze WHERE [KontoId] = 3 ORDER BY [BuchungsDatum]". The replacement
                    // only matches the exact spelling GetUmsRecordSet produces.
                    string sUnges = rs.GetSQL();
                    sUnges = sUnges.Replace("SELECT * FROM Umsätze", "SELECT * FROM OffeneUmsätze");
                    sUnges = sUnges.Replace("[BuchungsId]", "[BuchungsDatum]");

                    // rs is the caller's object, so from here on it holds the open bookings rather
                    // than the booked ones.
                    rs.Close();
                    rs.Open(sUnges, Global.gDB);
                    rs.MoveFirst();

                    if ((iAnz = rs.RecordCount) > 0)
                    {
                        // j restarts so the progress for the open bookings runs again from 0 to
                        // 100.
                        j = 0;
                        while (!rs.EOF)
                        {
                            if (Global.gbClipboard)
                                Global.gsClipboard = Global.gsClipboard + GetExportLine_CSV_Ungebucht(rs, iKontoID, rsBank, rsKonto) + System.Environment.NewLine;
                            else
                                sw.WriteLine(GetExportLine_CSV_Ungebucht(rs, iKontoID, rsBank, rsKonto));
                            Global.gAnzExports++;

                            Global.SetProgress((j = j + 1) * 100 / iAnz, Global.gDateiname);

                            if (Global.gbCancel)
                            {
                                break;
                            }
                            rs.MoveNext();
                        }
                    }
                }

                rsBank.Close();
                rsKonto.Close();

                // Success is reported only after both passes. The exception path below leaves gbOK
                // as the caller set it.
                Global.gbOK = true;
                // The file count grows only in multi-file mode; a single-file run reports one file
                // directly.
                if (Global.gbMultiDatei) Global.gAnzExportFiles++;

                if (!Global.gbClipboard) sw.Close();

            }
            catch (Exception e)
            {
                // The writer is closed before the message so the file handle is released.
                // CheckFileOpen shows a message only for the "used by another process" error and
                // records that case in gbFileOpen.
                if (!Global.gbClipboard && sw != null) sw.Close();
                CheckFileOpen(e, Global.gDateiname, "Umsätze exportieren");
            }
        }

        /// <summary>
        /// Writes the bookings as a QIF bank list. The list starts with "!Type:Bank". Each booking
        /// gets a D date line, a T amount line, a P name line, an M purpose line and an L category
        /// line, then optional S/E/$ split lines from GetSplitUmsQIF, then the "^" record end. In
        /// clipboard mode the lines are appended to gsClipboard instead of written. Open bookings
        /// from gbUmsUngebucht follow as further records without a date line.
        /// </summary>
        static void ExportUmsQIF(RecordSet rs, int iRun, int iKontoID)
        {
            int j = 0;
            int iAnz = 0;
            StreamWriter sw = null;
            try
            {
                rs.MoveFirst();
                if ((iAnz = rs.RecordCount) == 0) return;

                if (!Global.gbClipboard)
                {
                    // A new file is started when nothing was exported before in this run (iRun <
                    // 1) or in multi-file mode. Otherwise the file is appended to.
                    if (iRun < 1 || Global.gbMultiDatei)
                        sw = GetStreamWriter(Global.gDateiname, false);
                    else
                        sw = GetStreamWriter(Global.gDateiname, true);

                    if (sw == null) return;
                }
                // The type line is written on every call, so in a single-file run each account's
                // block in the appended file starts with its own "!Type:Bank".
                if (Global.gbClipboard)
                    Global.gsClipboard = Global.gsClipboard + "!Type:Bank" + System.Environment.NewLine;
                else
                    sw.WriteLine("!Type:Bank");

                while (!rs.EOF)
                {
                    // With value-date mode on, the value date replaces the booking date in the D
                    // line; a booking without value date keeps its booking date. Both are expected
                    // as yyyyMMdd.
                    if (Global.gbUmsValuta && rs.GetValue("Wertstellungsdatum") != "")
                    {
                        if (Global.gbClipboard)
                            Global.gsClipboard = Global.gsClipboard + "D" + GetQIFDate(rs.GetValue("Wertstellungsdatum")) + System.Environment.NewLine;
                        else
                            sw.WriteLine("D" + GetQIFDate(rs.GetValue("Wertstellungsdatum")));
                    }
                    else
                    {
                        if (Global.gbClipboard)
                            Global.gsClipboard = Global.gsClipboard + "D" + GetQIFDate(rs.GetValue("Buchungsdatum")) + System.Environment.NewLine;
                        else
                            sw.WriteLine("D" + GetQIFDate(rs.GetValue("Buchungsdatum")));
                    }

                    // The amount is written as the stored text, without reformatting.
                    if (Global.gbClipboard)
                        Global.gsClipboard = Global.gsClipboard + "T" + rs.GetValue("Betrag") + System.Environment.NewLine;
                    else
                        sw.WriteLine("T" + rs.GetValue("Betrag"));

                    // Stored names use tabs between their parts; the tabs become spaces so the P
                    // entry stays on one line.
                    if (Global.gbClipboard)
                        Global.gsClipboard = Global.gsClipboard + "P" + rs.GetValue("Name").Replace('\t', ' ') + System.Environment.NewLine;
                    else
                        sw.WriteLine("P" + rs.GetValue("Name").Replace('\t', ' '));

                    if (Global.gbClipboard)
                        Global.gsClipboard = Global.gsClipboard + "M" + rs.GetValue("VWZ").Replace('\t', ' ') + System.Environment.NewLine;
                    else
                        sw.WriteLine("M" + rs.GetValue("VWZ").Replace('\t', ' '));

                    // The L line carries the category's full name as returned by
                    // Global.gKat.FullName.
                    if (Global.gbClipboard)
                        Global.gsClipboard = Global.gsClipboard + "L" + Global.gKat.FullName(rs.GetLong("Kategorie")) + System.Environment.NewLine;
                    else
                        sw.WriteLine("L" + Global.gKat.FullName(rs.GetLong("Kategorie")));

                    // Split lines are written inside the booking's record, before its "^". The
                    // KontoID for the lookup is read from the row, not taken from iKontoID.
                    if (Global.gbUmsSplit && (rs.GetLong("EditStatus") & 2) == 2) GetSplitUmsQIF(rs.GetValue("BuchungsID"), rs.GetLong("KontoID"), sw);

                    if (Global.gbClipboard)
                        Global.gsClipboard = Global.gsClipboard + "^" + System.Environment.NewLine;
                    else
                        sw.WriteLine("^");

                    Global.gAnzExports++;
                    // Integer percent: row 5 of 20 gives 25.
                    Global.SetProgress((j = j + 1) * 100 / iAnz, "Fortschritt: ");

                    if (Global.gbCancel)
                    {
                        break;
                    }

                    rs.MoveNext();
                }

                // The query is rewritten in the same way as in ExportUmsCSV: the table becomes
                // OffeneUmsätze and [BuchungsId] becomes [BuchungsDatum], while the account and
                // date filters are kept.
                if (Global.gbUmsUngebucht)
                {
                    string sUnges = rs.GetSQL();
                    sUnges = sUnges.Replace("SELECT * FROM Umsätze", "SELECT * FROM OffeneUmsätze");
                    sUnges = sUnges.Replace("[BuchungsId]", "[BuchungsDatum]");

                    rs.Close();
                    rs.Open(sUnges, Global.gDB);
                    rs.MoveFirst();

                    if ((iAnz = rs.RecordCount) > 0)
                    {
                        j = 0;
                        // Open bookings are written without a D line and without splits: just T,
                        // P, M, L and the "^" end.
                        while (!rs.EOF)
                        {
                            if (Global.gbClipboard)
                                Global.gsClipboard = Global.gsClipboard + "T" + rs.GetValue("Betrag") + System.Environment.NewLine;
                            else
                                sw.WriteLine("T" + rs.GetValue("Betrag"));

                            if (Global.gbClipboard)
                                Global.gsClipboard = Global.gsClipboard + "P" + rs.GetValue("Name").Replace('\t', ' ') + System.Environment.NewLine;
                            else
                                sw.WriteLine("P" + rs.GetValue("Name").Replace('\t', ' '));

                            if (Global.gbClipboard)
                                Global.gsClipboard = Global.gsClipboard + "M" + rs.GetValue("VWZ").Replace('\t', ' ') + System.Environment.NewLine;
                            else
                                sw.WriteLine("M" + rs.GetValue("VWZ").Replace('\t', ' '));

                            if (Global.gbClipboard)
                                Global.gsClipboard = Global.gsClipboard + "L" + Global.gKat.FullName(rs.GetLong("Kategorie")) + System.Environment.NewLine;
                            else
                                sw.WriteLine("L" + Global.gKat.FullName(rs.GetLong("Kategorie")));

                            if (Global.gbClipboard)
                                Global.gsClipboard = Global.gsClipboard + "^" + System.Environment.NewLine;
                            else
                                sw.WriteLine("^");

                            Global.gAnzExports++;
                            Global.SetProgress((j = j + 1) * 100 / iAnz, "Fortschritt: ");

                            if (Global.gbCancel)
                            {
                                break;
                            }
                            rs.MoveNext();
                        }
                    }
                }
                // Set after both passes, including after a cancel.
                Global.gbOK = true;
                if (!Global.gbClipboard) sw.Close();

                if (Global.gbMultiDatei) Global.gAnzExportFiles++;

            }
            catch (Exception e)
            {
                if (sw != null) sw.Close();
                CheckFileOpen(e, Global.gDateiname, "Umsätze exportieren");
            }
        }

        /// <summary>
        /// Chooses the OFX writer by Global.gOFXVersion: "102" uses the SGML layout, "200" and
        /// "202" the XML layout, and any other value writes no booked lines. When gbUmsUngebucht is
        /// set, the query of rs is then rewritten for the open bookings. The matching writer then
        /// appends a second, complete OFX document to the file, or replaces gsClipboard with it.
        /// </summary>
        static void ExportUmsOFX(RecordSet rs, int iRun, int iKontoID)
        {
            if (Global.gOFXVersion == "102")
                ExportUmsOFX_102(rs, iRun, iKontoID);
            else if (Global.gOFXVersion == "200" || Global.gOFXVersion == "202")
                ExportUmsOFX_200(rs, iRun, iKontoID);

            if (Global.gbUmsUngebucht)
            {
                // Same text rewrite as in ExportUmsCSV. It runs even when the booked pass wrote
                // nothing.
                string sUnges = rs.GetSQL();
                sUnges = sUnges.Replace("SELECT * FROM Umsätze", "SELECT * FROM OffeneUmsätze");
                sUnges = sUnges.Replace("[BuchungsId]", "[BuchungsDatum]");

                rs.Close();
                rs.Open(sUnges, Global.gDB);
                rs.MoveFirst();

                if (Global.gOFXVersion == "102")
                    ExportUngebuchteUmsOFX_102(rs, iRun, iKontoID);
                else if (Global.gOFXVersion == "200" || Global.gOFXVersion == "202")
                    ExportUngebuchteUmsOFX_200(rs, iRun, iKontoID);
            }
        }

        /// <summary>
        /// Builds a complete OFX 1.02 document for one account in memory and writes it with a
        /// single call. An exception while building therefore leaves the file untouched. Leaf
        /// elements carry no closing tags, as the SGML form of OFX allows. Each booking becomes one
        /// STMTTRN with a type from the amount's sign, posting and availability dates at 12:00, the
        /// amount, the BuchungsID as FITID, and a cleaned, shortened name and memo.
        /// </summary>
        static void ExportUmsOFX_102(RecordSet rs, int iRun, int iKontoID)
        {
            int j = 0, iAnz = 0;
            string sResult = "", sMemo = "", sName = "";
            try
            {
                rs.MoveFirst();
                if ((iAnz = rs.RecordCount) == 0) return;

                iAnz = rs.RecordCount;

                sResult = sResult + "OFXHEADER:100" + System.Environment.NewLine;
                sResult = sResult + "DATA:OFXSGML" + System.Environment.NewLine;
                sResult = sResult + "VERSION:102" + System.Environment.NewLine;
                sResult = sResult + "SECURITY:NONE" + System.Environment.NewLine;
                sResult = sResult + "ENCODING:USASCII" + System.Environment.NewLine;
                sResult = sResult + "CHARSET:1252" + System.Environment.NewLine;
                sResult = sResult + "COMPRESSION:NONE" + System.Environment.NewLine;
                sResult = sResult + "OLDFILEUID:NONE" + System.Environment.NewLine;
                sResult = sResult + "NEWFILEUID:NONE" + System.Environment.NewLine;
                sResult = sResult + System.Environment.NewLine;
                sResult = sResult + "<OFX>" + System.Environment.NewLine;
                sResult = sResult + "<SIGNONMSGSRSV1>" + System.Environment.NewLine;
                sResult = sResult + "<SONRS>" + System.Environment.NewLine;
                sResult = sResult + "<STATUS>" + System.Environment.NewLine;
                sResult = sResult + "<CODE>0" + System.Environment.NewLine;
                sResult = sResult + "<SEVERITY>INFO" + System.Environment.NewLine;
                sResult = sResult + "</STATUS>" + System.Environment.NewLine;
                // The server time is the export moment, in the date and time formats of
                // MibelixProcs.
                sResult = sResult + "<DTSERVER>" + MibelixProcs.ConvDate2Hbci(System.DateTime.Now) + MibelixProcs.ConvTime2Hbci(System.DateTime.Now) + System.Environment.NewLine;
                sResult = sResult + "<LANGUAGE>ENG" + System.Environment.NewLine;
                sResult = sResult + "</SONRS>" + System.Environment.NewLine;
                sResult = sResult + "</SIGNONMSGSRSV1>" + System.Environment.NewLine;
                sResult = sResult + "<BANKMSGSRSV1>" + System.Environment.NewLine;
                sResult = sResult + "<STMTTRNRS>" + System.Environment.NewLine;
                sResult = sResult + "<TRNUID>1" + System.Environment.NewLine;
                sResult = sResult + "<STATUS>" + System.Environment.NewLine;
                sResult = sResult + "<CODE>0" + System.Environment.NewLine;
                sResult = sResult + "<SEVERITY>INFO" + System.Environment.NewLine;
                sResult = sResult + "</STATUS>" + System.Environment.NewLine;
                sResult = sResult + "<STMTRS>" + System.Environment.NewLine;
                sResult = sResult + "<CURDEF>EUR" + System.Environment.NewLine;
                sResult = sResult + "<BANKACCTFROM>" + System.Environment.NewLine;
                // Bank code and account number are those of the exporting account, looked up by
                // iKontoID.
                sResult = sResult + "<BANKID>" + Global.gKonten.ItemByID(iKontoID).BLZ_Konto + System.Environment.NewLine;
                sResult = sResult + "<ACCTID>" + Global.gKonten.ItemByID(iKontoID).KontoNummer + System.Environment.NewLine;
                sResult = sResult + "<ACCTTYPE>CHECKING" + System.Environment.NewLine;
                sResult = sResult + "</BANKACCTFROM>" + System.Environment.NewLine;
                sResult = sResult + "<BANKTRANLIST>" + System.Environment.NewLine;

                // DTSTART and DTEND come from the first and last rows in the record set's order,
                // each with "120000" appended as the time. rs is moved back to the first row
                // before the loop.
                if (!rs.EOF) sResult = sResult + "<DTSTART>" + rs.GetValue("Buchungsdatum") + "120000" + System.Environment.NewLine;
                rs.MoveLast();
                if (!rs.EOF) sResult = sResult + "<DTEND>" + rs.GetValue("Buchungsdatum") + "120000" + System.Environment.NewLine;
                rs.MoveFirst();

                while (!rs.EOF)
                {
                    sResult = sResult + "<STMTTRN>" + System.Environment.NewLine;
                    // BetragWert gives the numeric amount. Below zero becomes PAYMENT; zero or
                    // more becomes DEP.
                    if (MibelixProcs.BetragWert(rs.GetValue("Betrag")) < 0)
                        sResult = sResult + "<TRNTYPE>PAYMENT" + System.Environment.NewLine; //DEBIT
                    else
                        sResult = sResult + "<TRNTYPE>DEP" + System.Environment.NewLine; //CREDIT
                    sResult = sResult + "<DTPOSTED>" + rs.GetValue("Buchungsdatum") + "120000" + System.Environment.NewLine;
                    // Without a value date, the booking date is used for DTAVAIL.
                    if (rs.GetValue("Wertstellungsdatum") != "")
                        sResult = sResult + "<DTAVAIL>" + rs.GetValue("Wertstellungsdatum") + "120000" + System.Environment.NewLine;
                    else
                        sResult = sResult + "<DTAVAIL>" + rs.GetValue("Buchungsdatum") + "120000" + System.Environment.NewLine;
                    // The numeric amount is printed with ToString, which follows the current
                    // culture's number format.
                    sResult = sResult + "<TRNAMT>" + MibelixProcs.BetragWert(rs.GetValue("Betrag")).ToString() + System.Environment.NewLine;
                    sResult = sResult + "<FITID>" + rs.GetValue("BuchungsID") + System.Environment.NewLine;
                    // An empty name produces no NAME element. Otherwise umlauts are replaced, tabs
                    // become spaces, and the text is cut to its first 32 characters.
                    sName = rs.GetValue("Name");
                    if (!string.IsNullOrEmpty(sName))
                    {
                        sName = clsGlobal.ReplaceUmlaute(sName);
                        sName = sName.Replace("\t", " ");
                        if (sName.Length > 32)
                            sResult = sResult + "<NAME>" + sName.Substring(0, 32) + System.Environment.NewLine;
                        else
                            sResult = sResult + "<NAME>" + sName + System.Environment.NewLine;
                    }
                    // The memo loses every '&', runs of spaces are collapsed by repeating the
                    // replace until no double space is left, umlauts are replaced and tabs become
                    // spaces; then it is cut to 255 characters. Example: "A & B    C" becomes "A
                    // B    C" after the first step and "A B C" after the loop.
                    sMemo = rs.GetValue("VWZ").Replace("&", "");
                    while (sMemo.Contains("  ")) sMemo = sMemo.Replace("  ", " ");
                    sMemo = clsGlobal.ReplaceUmlaute(sMemo);
                    sMemo = sMemo.Replace("\t", " ");
                    if (sMemo.Length > 255)
                        sResult = sResult + "<MEMO>" + sMemo.Substring(0, 255) + System.Environment.NewLine;
                    else
                        sResult = sResult + "<MEMO>" + sMemo + System.Environment.NewLine;
                    sResult = sResult + "</STMTTRN>" + System.Environment.NewLine;

                    // Each STMTTRN counts as one exported line, even though the document is
                    // written only after the loop.
                    Global.gAnzExports++;
                    Global.SetProgress((j = j + 1) * 100 / iAnz, "Fortschritt: ");

                    // Cancel ends the loop, but the closing tags are still added and the shortened
                    // document is written.
                    if (Global.gbCancel)
                    {
                        break;
                    }
                    rs.MoveNext();
                }

                sResult = sResult + "</BANKTRANLIST>" + System.Environment.NewLine;
                sResult = sResult + "<LEDGERBAL>" + System.Environment.NewLine;
                // Ledger balance and its date are fixed values; no real balance is exported.
                sResult = sResult + "<BALAMT>0.00" + System.Environment.NewLine;
                sResult = sResult + "<DTASOF>00000000" + System.Environment.NewLine;
                sResult = sResult + "</LEDGERBAL>" + System.Environment.NewLine;
                sResult = sResult + "</STMTRS>" + System.Environment.NewLine;
                sResult = sResult + "</STMTTRNRS>" + System.Environment.NewLine;
                sResult = sResult + "</BANKMSGSRSV1>" + System.Environment.NewLine;
                sResult = sResult + "</OFX>" + System.Environment.NewLine;

                StreamWriter sw = null;
                // In clipboard mode gsClipboard is replaced by this document, not appended to.
                if (!Global.gbClipboard)
                {
                    // A new file is started when nothing had been exported in this run before the
                    // call, or in multi-file mode. Otherwise this document is appended after the
                    // previous account's document.
                    if (iRun < 1 || Global.gbMultiDatei)
                        sw = GetStreamWriter(Global.gDateiname, false);
                    else
                        sw = GetStreamWriter(Global.gDateiname, true);

                    if (sw == null) return;

                    sw.Write(sResult);
                    sw.Close();
                }
                else
                    Global.gsClipboard = sResult;

                if (Global.gbMultiDatei) Global.gAnzExportFiles++;
                // gbOK is set only after the write. Returning early for an empty set or a locked
                // file leaves it unchanged.
                Global.gbOK = true;

            }
            catch (Exception e)
            {
                // Any exception, including one from building the text, ends here; only the
                // open-file case gets a message.
                CheckFileOpen(e, Global.gDateiname, "Umsätze exportieren");
            }
        }

        /// <summary>
        /// Writes the open bookings as a second OFX 1.02 document, appended to Global.gDateiname or
        /// replacing gsClipboard. Records carry no DTPOSTED, DTAVAIL or FITID, and the transaction
        /// list has no DTSTART or DTEND. Name and memo get the same cleaning and length limits as
        /// in ExportUmsOFX_102.
        /// </summary>
        static void ExportUngebuchteUmsOFX_102(RecordSet rs, int iRun, int iKontoID)
        {
            int j = 0, iAnz = 0;
            string sResult = "", sMemo = "", sName = "";
            try
            {
                rs.MoveFirst();
                if ((iAnz = rs.RecordCount) == 0) return;

                iAnz = rs.RecordCount;

                sResult = sResult + "OFXHEADER:100" + System.Environment.NewLine;
                sResult = sResult + "DATA:OFXSGML" + System.Environment.NewLine;
                sResult = sResult + "VERSION:102" + System.Environment.NewLine;
                sResult = sResult + "SECURITY:NONE" + System.Environment.NewLine;
                sResult = sResult + "ENCODING:USASCII" + System.Environment.NewLine;
                sResult = sResult + "CHARSET:1252" + System.Environment.NewLine;
                sResult = sResult + "COMPRESSION:NONE" + System.Environment.NewLine;
                sResult = sResult + "OLDFILEUID:NONE" + System.Environment.NewLine;
                sResult = sResult + "NEWFILEUID:NONE" + System.Environment.NewLine;
                sResult = sResult + System.Environment.NewLine;
                sResult = sResult + "<OFX>" + System.Environment.NewLine;
                sResult = sResult + "<SIGNONMSGSRSV1>" + System.Environment.NewLine;
                sResult = sResult + "<SONRS>" + System.Environment.NewLine;
                sResult = sResult + "<STATUS>" + System.Environment.NewLine;
                sResult = sResult + "<CODE>0" + System.Environment.NewLine;
                sResult = sResult + "<SEVERITY>INFO" + System.Environment.NewLine;
                sResult = sResult + "</STATUS>" + System.Environment.NewLine;
                sResult = sResult + "<DTSERVER>" + MibelixProcs.ConvDate2Hbci(System.DateTime.Now) + MibelixProcs.ConvTime2Hbci(System.DateTime.Now) + System.Environment.NewLine;
                sResult = sResult + "<LANGUAGE>ENG" + System.Environment.NewLine;
                sResult = sResult + "</SONRS>" + System.Environment.NewLine;
                sResult = sResult + "</SIGNONMSGSRSV1>" + System.Environment.NewLine;
                sResult = sResult + "<BANKMSGSRSV1>" + System.Environment.NewLine;
                sResult = sResult + "<STMTTRNRS>" + System.Environment.NewLine;
                sResult = sResult + "<TRNUID>1" + System.Environment.NewLine;
                sResult = sResult + "<STATUS>" + System.Environment.NewLine;
                sResult = sResult + "<CODE>0" + System.Environment.NewLine;
                sResult = sResult + "<SEVERITY>INFO" + System.Environment.NewLine;
                sResult = sResult + "</STATUS>" + System.Environment.NewLine;
                sResult = sResult + "<STMTRS>" + System.Environment.NewLine;
                sResult = sResult + "<CURDEF>EUR" + System.Environment.NewLine;
                sResult = sResult + "<BANKACCTFROM>" + System.Environment.NewLine;
                sResult = sResult + "<BANKID>" + Global.gKonten.ItemByID(iKontoID).BLZ_Konto + System.Environment.NewLine;
                sResult = sResult + "<ACCTID>" + Global.gKonten.ItemByID(iKontoID).KontoNummer + System.Environment.NewLine;
                sResult = sResult + "<ACCTTYPE>CHECKING" + System.Environment.NewLine;
                sResult = sResult + "</BANKACCTFROM>" + System.Environment.NewLine;
                sResult = sResult + "<BANKTRANLIST>" + System.Environment.NewLine;

                // Each open booking gives type, amount, name and memo only.
                rs.MoveFirst();
                while (!rs.EOF)
                {
                    sResult = sResult + "<STMTTRN>" + System.Environment.NewLine;
                    if (MibelixProcs.BetragWert(rs.GetValue("Betrag")) < 0)
                        sResult = sResult + "<TRNTYPE>PAYMENT" + System.Environment.NewLine; //DEBIT
                    else
                        sResult = sResult + "<TRNTYPE>DEP" + System.Environment.NewLine; //CREDIT

                    sResult = sResult + "<TRNAMT>" + MibelixProcs.BetragWert(rs.GetValue("Betrag")).ToString() + System.Environment.NewLine;
                    sName = rs.GetValue("Name");
                    if (!string.IsNullOrEmpty(sName))
                    {
                        sName = clsGlobal.ReplaceUmlaute(sName);
                        sName = sName.Replace("\t", " ");
                        if (sName.Length > 32)
                            sResult = sResult + "<NAME>" + sName.Substring(0, 32) + System.Environment.NewLine;
                        else
                            sResult = sResult + "<NAME>" + sName + System.Environment.NewLine;
                    }
                    sMemo = rs.GetValue("VWZ").Replace("&", "");
                    while (sMemo.Contains("  ")) sMemo = sMemo.Replace("  ", " ");
                    sMemo = clsGlobal.ReplaceUmlaute(sMemo);
                    sMemo = sMemo.Replace("\t", " ");
                    if (sMemo.Length > 255)
                        sResult = sResult + "<MEMO>" + sMemo.Substring(0, 255) + System.Environment.NewLine;
                    else
                        sResult = sResult + "<MEMO>" + sMemo + System.Environment.NewLine;
                    sResult = sResult + "</STMTTRN>" + System.Environment.NewLine;

                    Global.gAnzExports++;
                    Global.SetProgress((j = j + 1) * 100 / iAnz, "Fortschritt: ");

                    if (Global.gbCancel)
                    {
                        break;
                    }
                    rs.MoveNext();
                }

                sResult = sResult + "</BANKTRANLIST>" + System.Environment.NewLine;
                sResult = sResult + "<LEDGERBAL>" + System.Environment.NewLine;
                sResult = sResult + "<BALAMT>0.00" + System.Environment.NewLine;
                sResult = sResult + "<DTASOF>00000000" + System.Environment.NewLine;
                sResult = sResult + "</LEDGERBAL>" + System.Environment.NewLine;
                sResult = sResult + "</STMTRS>" + System.Environment.NewLine;
                sResult = sResult + "</STMTTRNRS>" + System.Environment.NewLine;
                sResult = sResult + "</BANKMSGSRSV1>" + System.Environment.NewLine;
                sResult = sResult + "</OFX>" + System.Environment.NewLine;

                StreamWriter sw = null;
                if (!Global.gbClipboard)
                {
                    // Append is fixed to true because this document follows the booked document
                    // that ExportUmsOFX has just had written.
                    sw = GetStreamWriter(Global.gDateiname, true);
                    if (sw == null) return;

                    sw.Write(sResult);
                    sw.Close();
                }
                else
                    Global.gsClipboard = sResult;

                if (Global.gbMultiDatei) Global.gAnzExportFiles++;
                Global.gbOK = true;

            }
            catch (Exception e)
            {
                CheckFileOpen(e, Global.gDateiname, "Ungebuchte OFX_102 Umsätze exportieren");
            }
        }

        /// <summary>
        /// Builds an OFX 2.00 XML document with closed elements; apart from that it is laid out
        /// like ExportUmsOFX_102. DTSTART is the first booking date without a time, DTEND and the
        /// ledger's DTASOF are the export moment, and TRNUID is 0. Versions "200" and "202" both
        /// use this writer and both declare VERSION="200".
        /// </summary>
        static void ExportUmsOFX_200(RecordSet rs, int iRun, int iKontoID)
        {
            int j = 0, iAnz = 0;
            string sResult = "", sMemo = "", sName = "";
            try
            {
                rs.MoveFirst();
                if ((iAnz = rs.RecordCount) == 0) return;

                iAnz = rs.RecordCount;

                // The XML processing instruction replaces the key:value header block of the 1.02
                // form.
                sResult = "<?OFX OFXHEADER=\"200\" VERSION=\"200\" SECURITY=\"NONE\" OLDFILEUID=\"NONE\" NEWFILEUID=\"NONE\"?>" + System.Environment.NewLine;
                sResult = sResult + "<OFX>" + System.Environment.NewLine;
                sResult = sResult + "<SIGNONMSGSRSV1>" + System.Environment.NewLine;
                sResult = sResult + "<SONRS>" + System.Environment.NewLine;
                sResult = sResult + "<STATUS>" + System.Environment.NewLine;
                sResult = sResult + "<CODE>0</CODE>" + System.Environment.NewLine;
                sResult = sResult + "<SEVERITY>INFO</SEVERITY>" + System.Environment.NewLine;
                sResult = sResult + "</STATUS>" + System.Environment.NewLine;
                sResult = sResult + "<DTSERVER>" + MibelixProcs.ConvDate2Hbci(System.DateTime.Now) + MibelixProcs.ConvTime2Hbci(System.DateTime.Now) + "</DTSERVER>" + System.Environment.NewLine;
                sResult = sResult + "<LANGUAGE>ENG</LANGUAGE>" + System.Environment.NewLine;
                sResult = sResult + "</SONRS>" + System.Environment.NewLine;
                sResult = sResult + "</SIGNONMSGSRSV1>" + System.Environment.NewLine;
                sResult = sResult + "<BANKMSGSRSV1>" + System.Environment.NewLine;
                sResult = sResult + "<STMTTRNRS>" + System.Environment.NewLine;
                sResult = sResult + "<TRNUID>0</TRNUID>" + System.Environment.NewLine;
                sResult = sResult + "<STATUS>" + System.Environment.NewLine;
                sResult = sResult + "<CODE>0</CODE>" + System.Environment.NewLine;
                sResult = sResult + "<SEVERITY>INFO</SEVERITY>" + System.Environment.NewLine;
                sResult = sResult + "</STATUS>" + System.Environment.NewLine;
                sResult = sResult + "<STMTRS>" + System.Environment.NewLine;
                sResult = sResult + "<CURDEF>EUR</CURDEF>" + System.Environment.NewLine;
                sResult = sResult + "<BANKACCTFROM>" + System.Environment.NewLine;
                sResult = sResult + "<BANKID>" + Global.gKonten.ItemByID(iKontoID).BLZ_Konto + "</BANKID>" + System.Environment.NewLine;
                sResult = sResult + "<ACCTID>" + Global.gKonten.ItemByID(iKontoID).KontoNummer + "</ACCTID>" + System.Environment.NewLine;
                sResult = sResult + "<ACCTTYPE>CHECKING</ACCTTYPE>" + System.Environment.NewLine;
                sResult = sResult + "</BANKACCTFROM>" + System.Environment.NewLine;
                sResult = sResult + "<BANKTRANLIST>" + System.Environment.NewLine;

                if (!rs.EOF) sResult = sResult + "<DTSTART>" + rs.GetValue("Buchungsdatum") + "</DTSTART>" + System.Environment.NewLine;
                // sEnd is today's date plus the current time in the MibelixProcs formats; it is
                // used here for DTEND and again for DTASOF.
                string sEnd = MibelixProcs.TodayHbci() + MibelixProcs.NowHbci();
                if (!rs.EOF) sResult = sResult + "<DTEND>" + sEnd + "</DTEND>" + System.Environment.NewLine;

                rs.MoveFirst();
                while (!rs.EOF)
                {
                    sResult = sResult + "<STMTTRN>" + System.Environment.NewLine;
                    if (MibelixProcs.BetragWert(rs.GetValue("Betrag")) < 0)
                        sResult = sResult + "<TRNTYPE>PAYMENT</TRNTYPE>" + System.Environment.NewLine; //DEBIT
                    else
                        sResult = sResult + "<TRNTYPE>DEP</TRNTYPE>" + System.Environment.NewLine; //CREDIT
                    sResult = sResult + "<DTPOSTED>" + rs.GetValue("Buchungsdatum") + "120000</DTPOSTED>" + System.Environment.NewLine;
                    if (rs.GetValue("Wertstellungsdatum") != "")
                        sResult = sResult + "<DTAVAIL>" + rs.GetValue("Wertstellungsdatum") + "120000</DTAVAIL>" + System.Environment.NewLine;
                    else
                        sResult = sResult + "<DTAVAIL>" + rs.GetValue("Buchungsdatum") + "120000</DTAVAIL>" + System.Environment.NewLine;
                    sResult = sResult + "<TRNAMT>" + MibelixProcs.BetragWert(rs.GetValue("Betrag")).ToString() + "</TRNAMT>" + System.Environment.NewLine;
                    sResult = sResult + "<FITID>" + rs.GetValue("BuchungsID") + "</FITID>" + System.Environment.NewLine;
                    sName = rs.GetValue("Name");
                    if (!string.IsNullOrEmpty(sName))
                    {
                        sName = clsGlobal.ReplaceUmlaute(sName);
                        sName = sName.Replace("\t", " ");
                        if (sName.Length > 32)
                            sResult = sResult + "<NAME>" + sName.Substring(0, 32) + "</NAME>" + System.Environment.NewLine;
                        else
                            sResult = sResult + "<NAME>" + sName + "</NAME>" + System.Environment.NewLine;
                    }
                    sMemo = rs.GetValue("VWZ").Replace("&", "");
                    while (sMemo.Contains("  ")) sMemo = sMemo.Replace("  ", " ");
                    sMemo = clsGlobal.ReplaceUmlaute(sMemo);
                    sMemo = sMemo.Replace("\t", " ");
                    if (sMemo.Length > 255)
                        sResult = sResult + "<MEMO>" + sMemo.Substring(0, 255) + "</MEMO>" + System.Environment.NewLine;
                    else
                        sResult = sResult + "<MEMO>" + sMemo + "</MEMO>" + System.Environment.NewLine;
                    sResult = sResult + "</STMTTRN>" + System.Environment.NewLine;

                    Global.gAnzExports++;
                    Global.SetProgress((j = j + 1) * 100 / iAnz, "Fortschritt: ");

                    if (Global.gbCancel)
                    {
                        break;
                    }
                    rs.MoveNext();
                }

                sResult = sResult + "</BANKTRANLIST>" + System.Environment.NewLine;
                sResult = sResult + "<LEDGERBAL>" + System.Environment.NewLine;
                sResult = sResult + "<BALAMT>0.00</BALAMT>" + System.Environment.NewLine;
                sResult = sResult + "<DTASOF>" + sEnd + "</DTASOF>" + System.Environment.NewLine;
                sResult = sResult + "</LEDGERBAL>" + System.Environment.NewLine;
                sResult = sResult + "</STMTRS>" + System.Environment.NewLine;
                sResult = sResult + "</STMTTRNRS>" + System.Environment.NewLine;
                sResult = sResult + "</BANKMSGSRSV1>" + System.Environment.NewLine;
                sResult = sResult + "</OFX>" + System.Environment.NewLine;

                StreamWriter sw = null;
                if (!Global.gbClipboard)
                {
                    if (iRun < 1 || Global.gbMultiDatei)
                        sw = GetStreamWriter(Global.gDateiname, false);
                    else
                        sw = GetStreamWriter(Global.gDateiname, true);

                    if (sw == null) return;

                    sw.Write(sResult);
                    sw.Close();
                }
                else
                    Global.gsClipboard = sResult;

                if (Global.gbMultiDatei) Global.gAnzExportFiles++;
                Global.gbOK = true;

            }
            catch (Exception e)
            {
                CheckFileOpen(e, Global.gDateiname, "Umsätze exportieren");
            }
        }

        /// <summary>
        /// Appends the open bookings as a second OFX 2.00 document, or replaces gsClipboard with
        /// it. Like the 1.02 variant it leaves out DTPOSTED, DTAVAIL and FITID, but it keeps
        /// DTSTART from the first row and sets DTEND and DTASOF to the export moment.
        /// </summary>
        static void ExportUngebuchteUmsOFX_200(RecordSet rs, int iRun, int iKontoID)
        {
            int j = 0, iAnz = 0;
            string sResult = "", sMemo = "", sName = "";
            try
            {
                rs.MoveFirst();
                if ((iAnz = rs.RecordCount) == 0) return;

                iAnz = rs.RecordCount;

                sResult = "<?OFX OFXHEADER=\"200\" VERSION=\"200\" SECURITY=\"NONE\" OLDFILEUID=\"NONE\" NEWFILEUID=\"NONE\"?>" + System.Environment.NewLine;
                sResult = sResult + "<OFX>" + System.Environment.NewLine;
                sResult = sResult + "<SIGNONMSGSRSV1>" + System.Environment.NewLine;
                sResult = sResult + "<SONRS>" + System.Environment.NewLine;
                sResult = sResult + "<STATUS>" + System.Environment.NewLine;
                sResult = sResult + "<CODE>0</CODE>" + System.Environment.NewLine;
                sResult = sResult + "<SEVERITY>INFO</SEVERITY>" + System.Environment.NewLine;
                sResult = sResult + "</STATUS>" + System.Environment.NewLine;
                sResult = sResult + "<DTSERVER>" + MibelixProcs.ConvDate2Hbci(System.DateTime.Now) + MibelixProcs.ConvTime2Hbci(System.DateTime.Now) + "</DTSERVER>" + System.Environment.NewLine;
                sResult = sResult + "<LANGUAGE>ENG</LANGUAGE>" + System.Environment.NewLine;
                sResult = sResult + "</SONRS>" + System.Environment.NewLine;
                sResult = sResult + "</SIGNONMSGSRSV1>" + System.Environment.NewLine;
                sResult = sResult + "<BANKMSGSRSV1>" + System.Environment.NewLine;
                sResult = sResult + "<STMTTRNRS>" + System.Environment.NewLine;
                sResult = sResult + "<TRNUID>0</TRNUID>" + System.Environment.NewLine;
                sResult = sResult + "<STATUS>" + System.Environment.NewLine;
                sResult = sResult + "<CODE>0</CODE>" + System.Environment.NewLine;
                sResult = sResult + "<SEVERITY>INFO</SEVERITY>" + System.Environment.NewLine;
                sResult = sResult + "</STATUS>" + System.Environment.NewLine;
                sResult = sResult + "<STMTRS>" + System.Environment.NewLine;
                sResult = sResult + "<CURDEF>EUR</CURDEF>" + System.Environment.NewLine;
                sResult = sResult + "<BANKACCTFROM>" + System.Environment.NewLine;
                sResult = sResult + "<BANKID>" + Global.gKonten.ItemByID(iKontoID).BLZ_Konto + "</BANKID>" + System.Environment.NewLine;
                sResult = sResult + "<ACCTID>" + Global.gKonten.ItemByID(iKontoID).KontoNummer + "</ACCTID>" + System.Environment.NewLine;
                sResult = sResult + "<ACCTTYPE>CHECKING</ACCTTYPE>" + System.Environment.NewLine;
                sResult = sResult + "</BANKACCTFROM>" + System.Environment.NewLine;
                sResult = sResult + "<BANKTRANLIST>" + System.Environment.NewLine;

                // DTSTART is the booking date of the first open booking in query order, now sorted
                // by BuchungsDatum.
                if (!rs.EOF) sResult = sResult + "<DTSTART>" + rs.GetValue("Buchungsdatum") + "</DTSTART>" + System.Environment.NewLine;
                string sEnd = MibelixProcs.TodayHbci() + MibelixProcs.NowHbci();
                if (!rs.EOF) sResult = sResult + "<DTEND>" + sEnd + "</DTEND>" + System.Environment.NewLine;

                rs.MoveFirst();
                while (!rs.EOF)
                {
                    sResult = sResult + "<STMTTRN>" + System.Environment.NewLine;
                    if (MibelixProcs.BetragWert(rs.GetValue("Betrag")) < 0)
                        sResult = sResult + "<TRNTYPE>PAYMENT</TRNTYPE>" + System.Environment.NewLine; //DEBIT
                    else
                        sResult = sResult + "<TRNTYPE>DEP</TRNTYPE>" + System.Environment.NewLine; //CREDIT
                    sResult = sResult + "<TRNAMT>" + MibelixProcs.BetragWert(rs.GetValue("Betrag")).ToString() + "</TRNAMT>" + System.Environment.NewLine;
                    sName = rs.GetValue("Name");
                    if (!string.IsNullOrEmpty(sName))
                    {
                        sName = clsGlobal.ReplaceUmlaute(sName);
                        sName = sName.Replace("\t", " ");
                        if (sName.Length > 32)
                            sResult = sResult + "<NAME>" + sName.Substring(0, 32) + "</NAME>" + System.Environment.NewLine;
                        else
                            sResult = sResult + "<NAME>" + sName + "</NAME>" + System.Environment.NewLine;
                    }
                    sMemo = rs.GetValue("VWZ").Replace("&", "");
                    while (sMemo.Contains("  ")) sMemo = sMemo.Replace("  ", " ");
                    sMemo = clsGlobal.ReplaceUmlaute(sMemo);
                    sMemo = sMemo.Replace("\t", " ");
                    if (sMemo.Length > 255)
                        sResult = sResult + "<MEMO>" + sMemo.Substring(0, 255) + "</MEMO>" + System.Environment.NewLine;
                    else
                        sResult = sResult + "<MEMO>" + sMemo + "</MEMO>" + System.Environment.NewLine;
                    sResult = sResult + "</STMTTRN>" + System.Environment.NewLine;

                    Global.gAnzExports++;
                    Global.SetProgress((j = j + 1) * 100 / iAnz, "Fortschritt: ");

                    if (Global.gbCancel)
                    {
                        break;
                    }
                    rs.MoveNext();
                }

                sResult = sResult + "</BANKTRANLIST>" + System.Environment.NewLine;
                sResult = sResult + "<LEDGERBAL>" + System.Environment.NewLine;
                sResult = sResult + "<BALAMT>0.00</BALAMT>" + System.Environment.NewLine;
                sResult = sResult + "<DTASOF>" + sEnd + "</DTASOF>" + System.Environment.NewLine;
                sResult = sResult + "</LEDGERBAL>" + System.Environment.NewLine;
                sResult = sResult + "</STMTRS>" + System.Environment.NewLine;
                sResult = sResult + "</STMTTRNRS>" + System.Environment.NewLine;
                sResult = sResult + "</BANKMSGSRSV1>" + System.Environment.NewLine;
                sResult = sResult + "</OFX>" + System.Environment.NewLine;

                StreamWriter sw = null;
                if (!Global.gbClipboard)
                {
                    // Always appends, so the document follows the booked document in the same
                    // file.
                    sw = GetStreamWriter(Global.gDateiname, true);
                    if (sw == null) return;

                    sw.Write(sResult);
                    sw.Close();
                }
                else
                    Global.gsClipboard = sResult;

                if (Global.gbMultiDatei) Global.gAnzExportFiles++;
                Global.gbOK = true;

            }
            catch (Exception e)
            {
                CheckFileOpen(e, Global.gDateiname, "Ungebuchte OFX_200 Umsätze exportieren");
            }
        }

        /// <summary>
        /// MT940 writing is done by MibelixMT940. A count of 0 is treated as failure, and the
        /// export counters only grow when something was written.
        /// </summary>
        static void ExportUmsMT940(RecordSet rs, int iRun, int iKontoID)
        {
            rs.MoveFirst();
            // An empty set returns before the helper runs and leaves gbOK as the caller set it.
            if (rs.RecordCount == 0) return;

            MibelixMT940 mt940 = new MibelixMT940();
            // The fifth argument is true when gbMultiDatei is set or when no MT940 or CAMT export
            // has been written yet in this run, and false otherwise. The conditional operator
            // binds last, so the expression reads (gbMultiDatei || gAnzExportFiles2 < 1) ? true :
            // (false || gbMultiDatei). Example: single-file run, second account, gAnzExportFiles2
            // = 1 gives false.
            int cnt = mt940.ExportMT940(Global.gDateiname, rs,
                                        Global.gKonten.ItemByID(iKontoID).KontoNummer,
                                        Global.gKonten.ItemByID(iKontoID).BLZ_Konto,
                                        (Global.gbMultiDatei || Global.gAnzExportFiles2 < 1 ? true : false || Global.gbMultiDatei),
                                        Global.gKonten.ItemByID(iKontoID).KontoName);

            if (cnt == 0)
            {
                Global.gbOK = false;
            }
            else
            {
                Global.gbOK = true;
                // gAnzExportFiles2 counts MT940 and CAMT writes in this run and feeds the flag
                // above. gAnzExportFiles counts files only in multi-file mode.
                Global.gAnzExports += cnt;
                Global.gAnzExportFiles2++;
                if (Global.gbMultiDatei) Global.gAnzExportFiles++;
            }
        }

        /// <summary>
        /// CAMT writing is done by MibelixCAMT with the configured version and purpose options.
        /// With the booking-day option, the export is split by booking day.
        /// </summary>
        static void ExportUmsCAMT(RecordSet rs, int iRun, int iKontoID)
        {
            rs.MoveFirst();
            if (rs.RecordCount == 0) return;

            MibelixCAMT camt = new MibelixCAMT();
            camt.Version = Global.gCAMTVersion;
            camt.SetOptions(Global.gbNotizVWZ, Global.gbVWZKurz);
            int cnt = 0;
            // Both calls get the same first-file flag as ExportUmsMT940, and the database
            // connection as well.
            if (Global.gbBuchungstag)
            {
                cnt = camt.ExportBuchungstag(Global.gDateiname, rs,
                                            Global.gKonten.ItemByID(iKontoID).KontoNummer,
                                            Global.gKonten.ItemByID(iKontoID).BLZ_Konto,
                                            (Global.gbMultiDatei || Global.gAnzExportFiles2 < 1 ? true : false || Global.gbMultiDatei), Global.gDB);
            }
            else
                cnt = camt.Export(Global.gDateiname, rs,
                                            Global.gKonten.ItemByID(iKontoID).KontoNummer,
                                            Global.gKonten.ItemByID(iKontoID).BLZ_Konto,
                                            (Global.gbMultiDatei || Global.gAnzExportFiles2 < 1 ? true : false || Global.gbMultiDatei), Global.gDB);

            if (cnt == 0)
            {
                Global.gbOK = false;
            }
            else
            {
                Global.gbOK = true;
                Global.gAnzExports += cnt;
                Global.gAnzExportFiles2++;
                // With the booking-day split, the file count grows by the helper's
                // AnzahlBuchungstage, also in single-file mode; for example, AnzahlBuchungstage 3
                // adds 3. Otherwise it grows by one, and only in multi-file mode.
                if (Global.gbBuchungstag) Global.gAnzExportFiles += camt.AnzahlBuchungstage;
                else if (Global.gbMultiDatei) Global.gAnzExportFiles++;
            }
        }

        /// <summary>
        /// Writes one line per booking with 21 fields in a fixed order, independent of gSort and
        /// gbChecked, to the file or, in clipboard mode, to gsClipboard. Every field is in double
        /// quotes except the fourth, which is empty. Each field is followed by a semicolon, so the
        /// line ends with one. Open bookings are not exported by this writer.
        /// </summary>
        static void ExportUmsDATEV(RecordSet rs, int iRun, int iKontoID)
        {
            int j = 0;
            int iAnz = 0;
            // The field separator is fixed to ';', whatever Global.gTrennzeichen holds.
            string sDQ = ";";
            string sOut = "";
            StreamWriter sw = null;
            try
            {
                string[] sPNames = new string[2];
                long lGVCode = 0;

                rs.MoveFirst();
                if ((iAnz = rs.RecordCount) == 0) return;

                // Truncate or append is decided as in the other writers, from iRun and
                // gbMultiDatei.
                if (iRun < 1 || Global.gbMultiDatei)
                    sw = GetStreamWriter(Global.gDateiname, false);
                else
                    sw = GetStreamWriter(Global.gDateiname, true);

                if (sw == null) return;

                while (!rs.EOF)
                {
                    // The stored name has tab-separated parts; the first two go into their own
                    // fields, and a name without a tab leaves the second field empty.
                    sPNames = rs.GetValue("Name").Split('\t');

                    sOut = "\"" + Global.gKonten.ItemByID(iKontoID).BLZ_Konto + "\"" + sDQ;
                    sOut = sOut + "\"" + Global.gKonten.ItemByID(iKontoID).KontoNummer + "\"" + sDQ;
                    sOut = sOut + "\"\"" + sDQ;
                    sOut = sOut + sDQ;
                    // Dates are converted from the stored format and printed as short dates in the
                    // current culture. An empty value date stays empty.
                    sOut = sOut + "\"" + MibelixProcs.ConvHbci2Date(rs.GetValue("Buchungsdatum")).ToShortDateString() + "\"" + sDQ;
                    sOut = sOut + "\"" + (string.IsNullOrEmpty(rs.GetValue("Wertstellungsdatum")) ? "" : MibelixProcs.ConvHbci2Date(rs.GetValue("Wertstellungsdatum")).ToShortDateString()) + "\"" + sDQ;
                    sOut = sOut + "\"" + rs.GetValue("Betrag") + "\"" + sDQ;
                    sOut = sOut + "\"" + (sPNames.Count() > 0 ? sPNames[0] : "") + "\"" + sDQ;
                    sOut = sOut + "\"" + (sPNames.Count() > 1 ? sPNames[1] : "") + "\"" + sDQ;
                    sOut = sOut + "\"\"" + sDQ;
                    sOut = sOut + "\"\"" + sDQ;
                    sOut = sOut + "\"" + rs.GetValue("VWZ") + "\"" + sDQ;
                    lGVCode = rs.GetLong("GVCode");
                    sOut = sOut + "\"" + lGVCode.ToString() + "\"" + sDQ;
                    sOut = sOut + "\"" + rs.GetValue("Währung") + "\"" + sDQ;
                    sOut = sOut + "\"" + GetGVCodeAsText(lGVCode) + "\"" + sDQ;
                    // Only bookings with GVCode 805, which GetGVCodeAsText names "Abschluss",
                    // carry the balance after the booking; the field is empty for all other codes.
                    if (lGVCode == 805)
                        sOut = sOut + "\"" + rs.GetValue("SaldoNach") + "\"" + sDQ;
                    else
                        sOut = sOut + "\"\"" + sDQ;
                    sOut = sOut + "\"" + Global.gKat.FullName(rs.GetLong("Kategorie")) + "\"" + sDQ;
                    sOut = sOut + "\"\"" + sDQ;
                    sOut = sOut + "\"\"" + sDQ;
                    sOut = sOut + "\"\"" + sDQ;
                    sOut = sOut + "\"\"" + sDQ;

                    if (Global.gbClipboard)
                        Global.gsClipboard = Global.gsClipboard + sOut + System.Environment.NewLine;
                    else
                        sw.WriteLine(sOut);

                    // Integer percent, e.g. 1 * 100 / 3 gives 33 after the first of three rows.
                    Global.SetProgress((j = j + 1) * 100 / iAnz, "Fortschritt: ");

                    Global.gAnzExports++;

                    if (Global.gbCancel)
                    {
                        break;
                    }

                    rs.MoveNext();
                }

                // Set also after a cancel, covering the lines written so far.
                Global.gbOK = true;
                if (Global.gbMultiDatei) Global.gAnzExportFiles++;

                sw.Close();

            }
            catch (Exception e)
            {
                // The writer is open in clipboard mode too, so it is closed on either path.
                if (sw != null) sw.Close();
                CheckFileOpen(e, Global.gDateiname, "Umsätze exportieren");
            }
        }

        /// <summary>
        /// Builds one CSV line for a booked row. For each index i with gbChecked[i] set, gSort[i]
        /// picks the field, which is wrapped in double quotes and followed by Global.gTrennzeichen,
        /// and the trailing separator is cut at the end. The note suffix and split count come from
        /// a UmsZusatz query that is opened when EditStatus is non-zero. Bank names are found by
        /// filtering the preloaded rsKonto and rsBank sets.
        /// </summary>
        static string GetExportLine_CSV(RecordSet rs, int iKontoID, RecordSet rsBank, RecordSet rsKonto)
        {
            RecordSet rsZus = new RecordSet();
            string[] sPName = new string[2];
            string[] sVWZ = new string[14];

            string sRet = "";
            string sNotiz = "";

            // Any non-zero EditStatus opens the additional rows. The split-count column reads
            // rsZus only when the bit with value 2 is set, and that bit implies this query ran.
            if (rs.GetLong("EditStatus") != 0)
            {
                rsZus = new RecordSet("SELECT * FROM UmsZusatz WHERE [BuchungsID] = '" + SqlText(rs.GetValue("BuchungsID")) + "' and [KontoId] = " + iKontoID.ToString()
                    + " order by typ, id", Global.gDB);
                rsZus.MoveFirst();
            }

            sPName = rs.GetValue("Name").Split('\t');
            // Double quotes in the note become single quotes so they cannot end the quoted field
            // early. When State() of the additional rows reports 1, the first row's note is
            // appended after a space.
            sNotiz = rs.GetValue("Notiz").Replace("\"", "'");
            if (rsZus.State() == 1)
            {
                sNotiz = sNotiz + " " + rsZus.GetValue("Notiz");
            }
            // The purpose is stored as tab-separated lines. Codes 27 to 31 pick the first five
            // lines, and code 8 joins all of them with spaces.
            sVWZ = rs.GetValue("VWZ").Split('\t');

            // gSort and gbChecked run in parallel: gSort[i] is the field code at position i, and
            // gbChecked[i] says whether it is exported. Example: gSort {10, 6, 0} with gbChecked
            // {true, true, false} gives "<date>";"<amount>" with ';' as separator.
            for (int i = 0; i < Global.gSort.Count; i++)
            {
                if (Global.gbChecked[i])
                {
                    sRet = sRet + "\"";
                    switch (Global.gSort[i])
                    {
                        case 0: // Gegen Name 1
                            sRet = sRet + (sPName.Count() > 0 ? sPName[0].Trim() : "");
                            break;
                        case 1: // Gegen Name 2
                            sRet = sRet + (sPName.Count() > 1 ? sPName[1].Trim() : "");
                            break;
                        case 2: // Gegen Kontonummer
                            sRet = sRet + rs.GetValue("Kontonummer");
                            break;
                        case 3: // Gegen BLZ
                            sRet = sRet + rs.GetValue("BLZ_Konto");
                            break;
                        case 4: // Gegen Bank
                            // For the two account types tested here, the account's KundenID is
                            // written in place of a bank name. Otherwise the row's KontoID selects
                            // the Konten row, and its BankID selects the BankDaten row.
                            if (Global.gKonten.ItemByID(iKontoID).KontoTyp == mibelixKontoTyp.Datex || Global.gKonten.ItemByID(iKontoID).KontoTyp == mibelixKontoTyp.PayPal)
                                sRet = sRet + Global.gKonten.ItemByID(iKontoID).KundenID;
                            else
                            {
                                int iUmsKontoID = rs.GetLong("KontoID");
                                rsKonto.Filter("ID = " + iUmsKontoID.ToString());
                                rsKonto.MoveFirst();
                                int iBankID = rsKonto.GetLong("BankID");
                                rsBank.Filter("ID = " + iBankID.ToString());
                                rsBank.MoveFirst();
                                // No matching bank row leaves the field empty.
                                if (!rsBank.EOF) sRet = sRet + rsBank.GetValue("Bankname");
                                else
                                    sRet = sRet ?? "";
                            }
                            break;
                        case 5: // Eigene Kontonummer
                            // The account is taken from the row's KontoID. Its number is written,
                            // or its IBAN when the number is empty.
                            int iEigenKontoID = rs.GetLong("KontoID");
                            if (Global.gKonten.ItemByID(iEigenKontoID).KontoNummer != "") sRet = sRet + Global.gKonten.ItemByID(iEigenKontoID).KontoNummer;
                            else sRet = sRet + Global.gKonten.ItemByID(iEigenKontoID).IBAN;
                            break;
                        case 33: // Eigene IBAN
                            int iIbanKontoID = rs.GetLong("KontoID");
                            sRet = sRet + Global.gKonten.ItemByID(iIbanKontoID).IBAN;
                            break;

                        case 10: // Buchungsdatum
                            // Short date in the current culture.
                            sRet = sRet + (MibelixProcs.ConvHbci2Date(rs.GetValue("Buchungsdatum")).ToShortDateString());
                            break;
                        case 9: // Valuta
                            sRet = sRet + (string.IsNullOrEmpty(rs.GetValue("Wertstellungsdatum")) ? "" : MibelixProcs.ConvHbci2Date(rs.GetValue("Wertstellungsdatum")).ToShortDateString());
                            break;

                        case 6: // Betrag
                            // When categories are split into separate columns, every minus sign is
                            // removed from the amount; for example, "-12,50" becomes "12,50".
                            if (Global.gbKatAufsplitten)
                                sRet = sRet + rs.GetValue("Betrag").Replace("-", "");
                            else
                                sRet = sRet + rs.GetValue("Betrag");
                            break;
                        case 7: // Währung
                            sRet = sRet + rs.GetValue("Währung");
                            break;
                        case 11: // Saldo vor
                            // Balances are exported only when the user has the DBZeigtJahresSaldo
                            // right for this account; otherwise the field stays empty.
                            if (BralaLia.Rechte.HasRight(BralaLia.mibelixRights.DBZeigtJahresSaldo, iKontoID))
                                sRet = sRet + rs.GetValue("SaldoVor");
                            else
                                sRet = sRet ?? "";
                            break;
                        case 12: // Saldo nach
                            if (BralaLia.Rechte.HasRight(BralaLia.mibelixRights.DBZeigtJahresSaldo, iKontoID))
                                sRet = sRet + rs.GetValue("SaldoNach");
                            else
                                sRet = sRet ?? "";
                            break;
                        case 13: // Buchungstext
                            sRet = sRet + rs.GetValue("Buchungstext");
                            break;
                        case 14: // Geschäftsvorfallcode
                            sRet = sRet + rs.GetValue("GVCode");
                            break;
                        case 15: // Kategorie
                            sRet = sRet + rs.GetValue("Kategorie");
                            break;
                        case 16: // Vollständige Kategorie
                            try
                            {
                                // In CSV or XLS with gbKatAufsplitten, the full category is spread
                                // over three fields by putting separators into the value itself.
                                // The outer loop adds the opening quote of the first field and the
                                // closing quote of the last. Example with ';': "Haus:Strom" yields
                                // "Haus";"Strom";"" and "Haus" yields "Haus";"";"", so each row
                                // has three category fields.
                                if (Global.gbKatAufsplitten && (Global.gFormat == Global.eFormat.CSV || Global.gFormat == Global.eFormat.XLS))
                                {
                                    string sBetrag = rs.GetValue("Betrag");
                                    string sFullKat = Global.gKat.FullName(rs.GetLong("Kategorie"));
                                    string[] sFKat = sFullKat.Split(':');
                                    switch (sFKat.Length)
                                    {
                                        case 0:
                                            sRet = sRet ?? "";
                                            sRet = sRet + "\"" + Global.gTrennzeichen + "\"";
                                            sRet = sRet ?? "";
                                            sRet = sRet + "\"" + Global.gTrennzeichen + "\"";
                                            sRet = sRet ?? "";
                                            break;
                                        case 1:
                                            sRet = sRet + sFKat[0];
                                            sRet = sRet + "\"" + Global.gTrennzeichen + "\"";
                                            sRet = sRet ?? "";
                                            sRet = sRet + "\"" + Global.gTrennzeichen + "\"";
                                            sRet = sRet ?? "";
                                            break;
                                        case 2:
                                            sRet = sRet + sFKat[0];
                                            sRet = sRet + "\"" + Global.gTrennzeichen + "\"";
                                            sRet = sRet + sFKat[1];
                                            sRet = sRet + "\"" + Global.gTrennzeichen + "\"";
                                            sRet = sRet ?? "";
                                            break;
                                        default:
                                            sRet = sRet + sFKat[0];
                                            sRet = sRet + "\"" + Global.gTrennzeichen + "\"";
                                            sRet = sRet + sFKat[2];
                                            sRet = sRet + "\"" + Global.gTrennzeichen + "\"";
                                            sRet = sRet + sFKat[1];
                                            break;
                                    }
                                }
                                else
                                    sRet = sRet + (Global.gKat.FullName(rs.GetLong("Kategorie")));
                            }
                            catch
                            {
                                // If FullName throws, split mode still writes three empty fields
                                // so the columns stay aligned; otherwise one empty field is
                                // written.
                                if (Global.gbKatAufsplitten)
                                {
                                    sRet = sRet ?? "";
                                    sRet = sRet + "\"" + Global.gTrennzeichen + "\"";
                                    sRet = sRet ?? "";
                                    sRet = sRet + "\"" + Global.gTrennzeichen + "\"";
                                    sRet = sRet ?? "";
                                }
                                else
                                    sRet = sRet ?? "";
                            }
                            break;
                        case 17: // Notiz
                            sRet = sRet + sNotiz;
                            break;
                        case 18: // Enthaltene Splits
                            // The split count is the number of UmsZusatz rows for the booking, of
                            // every type, or 0 when the split bit is not set.
                            if ((rs.GetLong("EditStatus") & 2) == 2)
                                sRet = sRet + rsZus.RecordCount.ToString();
                            else
                                sRet = sRet + "0";
                            break;
                        case 8: // Verwendungszweck gesamt
                            sRet = sRet + string.Join(" ", sVWZ);
                            break;
                        case 27: // Verwendungszweck 1
                            sRet = sRet + (sVWZ.Length == 0 ? "" : sVWZ[0]);
                            break;
                        case 28: // Verwendungszweck 2
                            sRet = sRet + (sVWZ.Length > 1 ? sVWZ[1] : "");
                            break;
                        case 29: // Verwendungszweck 3
                            sRet = sRet + (sVWZ.Length > 2 ? sVWZ[2] : "");
                            break;
                        case 30: // Verwendungszweck 4
                            sRet = sRet + (sVWZ.Length > 3 ? sVWZ[3] : "");
                            break;
                        case 31: // Verwendungszweck 5
                            sRet = sRet + (sVWZ.Length > 4 ? sVWZ[4] : "");
                            break;
                        case 19: // Auszugsnummer
                            sRet = sRet + rs.GetValue("Auszugnummer");
                            break;
                        case 20: // Seitennummer
                            sRet = sRet + rs.GetValue("SeitenNummer");
                            break;
                        case 22: // Ursprungsdateiname
                            sRet = sRet + rs.GetValue("Datei");
                            break;
                        case 23: // EndToEndID
                            sRet = sRet + rs.GetValue("EndToEndId");
                            break;
                        case 24: // Mandatsreferenz
                            // The mandate reference is stored as tab-separated parts; only the
                            // first part is exported.
                            string[] s1 = rs.GetValue("Mandatsref").Split('\t');
                            sRet = sRet + (s1.Count() > 0 ? s1[0] : "");
                            break;
                        case 25: // Gläubiger ID
                            sRet = sRet + rs.GetValue("GläubigerID");
                            break;
                        case 26: // Primanota
                            sRet = sRet + rs.GetValue("Primanota");
                            break;
                        case 21: // Buchungsnummer  (vorher BuchungsID)
                            sRet = sRet + rs.GetValue("BuchungsID");
                            break;
                        case 32: // Flags
                            sRet = sRet + rs.GetValue("Flags");
                            break;
                        case 34: // Kostenstelle
                            // The cost centre's name is looked up in the list that
                            // FillKostenstellen loads. An unknown or non-positive ID gives an
                            // empty field.
                            sRet = sRet + Kostenstelle(rs.GetLong("Kostenstelle"));
                            break;

                        // A code without a case still produces an empty quoted field, so each
                        // checked code gives one field.
                        default:
                            break;
                    }
                    sRet = sRet + "\"" + Global.gTrennzeichen;
                }
            }

            // Removes exactly one character, the separator after the last field, so it removes the
            // whole separator only when Global.gTrennzeichen is one character long. With no
            // checked codes the result is "".
            if (sRet.Length > 1)
                return sRet.Substring(0, sRet.Length - 1);
            else
                return "";
        }

        /// <summary>
        /// Builds a line for an open booking with the same column codes as GetExportLine_CSV.
        /// Balances, booking text, transaction code, note, statement and page numbers, source file,
        /// EndToEndID and booking number are written empty. Codes without a case, such as mandate
        /// reference, creditor ID, Primanota and flags, are empty as well. The split count is a
        /// literal 0, and the amount and category are written without the split-column handling.
        /// </summary>
        static string GetExportLine_CSV_Ungebucht(RecordSet rs, int iKontoID, RecordSet rsBank, RecordSet rsKonto)
        {
            RecordSet rsZus = new RecordSet();
            string[] sPName = new string[2];
            string[] sVWZ = new string[14];

            string sRet = "";

            sPName = rs.GetValue("Name").Split('\t');
            sVWZ = rs.GetValue("VWZ").Split('\t');

            for (int i = 0; i < Global.gSort.Count; i++)
            {
                if (Global.gbChecked[i])
                {
                    sRet = sRet + "\"";
                    switch (Global.gSort[i])
                    {
                        case 0: // Gegen Name 1
                            sRet = sRet + (sPName.Count() > 0 ? sPName[0].Trim() : "");
                            break;
                        case 1: // Gegen Name 2
                            sRet = sRet + (sPName.Count() > 1 ? sPName[1].Trim() : "");
                            break;
                        case 2: // Gegen Kontonummer
                            sRet = sRet + rs.GetValue("Kontonummer");
                            break;
                        case 3: // Gegen BLZ
                            sRet = sRet + rs.GetValue("BLZ_Konto");
                            break;
                        case 4: // Gegen Bank
                            if (Global.gKonten.ItemByID(iKontoID).KontoTyp == mibelixKontoTyp.Datex)
                                sRet = sRet + rsKonto.GetValue("KundenID");
                            else
                            {
                                int iUmsKontoID = rs.GetLong("KontoID");
                                rsKonto.Filter("ID = " + iUmsKontoID.ToString());
                                rsKonto.MoveFirst();
                                int iBankID = rsKonto.GetLong("BankID");
                                rsBank.Filter("ID = " + iBankID.ToString());
                                rsBank.MoveFirst();
                                if (!rsBank.EOF) sRet = sRet + rsBank.GetValue("Bankname");
                                else
                                    sRet = sRet ?? "";
                            }
                            break;
                        case 5: // Eigene Kontonummer
                            // The own account number comes from iKontoID here, with the IBAN as
                            // the fallback when the number is empty.
                            if (Global.gKonten.ItemByID(iKontoID).KontoNummer != "") sRet = sRet + Global.gKonten.ItemByID(iKontoID).KontoNummer;
                            else sRet = sRet + Global.gKonten.ItemByID(iKontoID).IBAN;
                            break;
                        case 33: // Eigene IBAN
                            int iIbanKontoID = rs.GetLong("KontoID");
                            sRet = sRet + Global.gKonten.ItemByID(iIbanKontoID).IBAN;
                            break;

                        case 10: // Buchungsdatum
                            sRet = sRet + (MibelixProcs.ConvHbci2Date(rs.GetValue("Buchungsdatum")).ToShortDateString());
                            break;
                        case 9: // Valuta
                            sRet = sRet + (string.IsNullOrEmpty(rs.GetValue("Wertstellungsdatum")) ? "" : MibelixProcs.ConvHbci2Date(rs.GetValue("Wertstellungsdatum")).ToShortDateString());
                            break;

                        case 6: // Betrag
                            sRet = sRet + rs.GetValue("Betrag");
                            break;
                        case 7: // Währung
                            sRet = sRet + rs.GetValue("Währung");
                            break;
                        case 11: // Saldo vor
                            sRet = sRet ?? "";
                            break;
                        case 12: // Saldo nach
                            sRet = sRet ?? "";
                            break;
                        case 13: // Buchungstext
                            sRet = sRet ?? "";
                            break;
                        case 14: // Geschäftsvorfallcode
                            sRet = sRet ?? "";
                            break;
                        case 15: // Kategorie
                            sRet = sRet + rs.GetValue("Kategorie");
                            break;
                        case 16: // Vollständige Kategorie
                            try
                            {
                                sRet = sRet + (Global.gKat.FullName(rs.GetLong("Kategorie")));
                            }
                            catch
                            {
                                sRet = sRet ?? "";
                            }
                            break;
                        case 17: // Notiz
                            sRet = sRet ?? "";
                            break;
                        case 18: // Unterumsätze
                            // Open bookings are exported without splits, so the count is always 0.
                            sRet = sRet + "0";
                            break;
                        case 8: // Verwendungszweck gesamt
                            sRet = sRet + string.Join(" ", sVWZ);
                            break;
                        case 27: // Verwendungszweck 1
                            sRet = sRet + (sVWZ.Length == 0 ? "" : sVWZ[0]);
                            break;
                        case 28: // Verwendungszweck 2
                            sRet = sRet + (sVWZ.Length > 1 ? sVWZ[1] : "");
                            break;
                        case 29: // Verwendungszweck 3
                            sRet = sRet + (sVWZ.Length > 2 ? sVWZ[2] : "");
                            break;
                        case 30: // Verwendungszweck 4
                            sRet = sRet + (sVWZ.Length > 3 ? sVWZ[3] : "");
                            break;
                        case 31: // Verwendungszweck 5
                            sRet = sRet + (sVWZ.Length > 4 ? sVWZ[4] : "");
                            break;
                        case 19: // Auszugsnummer
                            sRet = sRet ?? "";
                            break;
                        case 20: // Seitennummer
                            sRet = sRet ?? "";
                            break;
                        case 22: // Ursprungsdateiname
                            sRet = sRet ?? "";
                            break;
                        case 23: // EndToEndID
                            sRet = sRet ?? "";
                            break;
                        case 21: // Buchungsnummer  (vorher BuchungsID)
                            sRet = sRet ?? "";
                            break;
                        case 34: // Kostenstelle
                            sRet = sRet + Kostenstelle(rs.GetLong("Kostenstelle"));
                            break;

                        default:
                            break;
                    }
                    sRet = sRet + "\"" + Global.gTrennzeichen;
                }
            }

            if (sRet.Length > 1)
                return sRet.Substring(0, sRet.Length - 1);
            else
                return "";
        }

        /// <summary>
        /// Builds the CSV line for one split row. Name, purpose, booking date, amount, category,
        /// note and booking number come from the UmsZusatz row rsZus. Counter-account, bank,
        /// currency, value date, booking text, transaction code and cost centre come from the
        /// parent booking rs. Balances and the split count are empty.
        /// </summary>
        static string GetExportLineZusatz_CSV(RecordSet rs, RecordSet rsZus, int iKontoID)
        {
            string[] sPName = new string[2];
            string[] sVWZ = new string[14];

            string sRet = "";

            RecordSet rsKonto = new RecordSet();

            sPName = rsZus.GetValue("Name").Split('\t');
            sVWZ = rsZus.GetValue("VWZ").Split('\t');

            for (int i = 0; i < Global.gSort.Count; i++)
            {
                if (Global.gbChecked[i])
                {
                    sRet = sRet + "\"";
                    switch (Global.gSort[i])
                    {
                        case 0: // Gegen Name 1
                            sRet = sRet + (sPName.Count() > 0 ? sPName[0].Trim() : "");
                            break;
                        case 1: // Gegen Name 2
                            sRet = sRet + (sPName.Count() > 1 ? sPName[1].Trim() : "");
                            break;
                        case 2: // Gegen Kontonummer
                            sRet = sRet + rs.GetValue("Kontonummer");
                            break;
                        case 3: // Gegen BLZ
                            sRet = sRet + rs.GetValue("BLZ_Konto");
                            break;
                        case 4: // Gegen Bank
                            // The bank name is found with a query on each call, through the Konten
                            // row of the booking's KontoID, instead of through preloaded sets.
                            rsKonto.Open("SELECT BankName FROM BankDaten WHERE [ID] in (SELECT BankID from Konten where ID = " + rs.GetLong("KontoID").ToString() + ")", Global.gDB);
                            rsKonto.MoveFirst();
                            if (!rsKonto.EOF) sRet = sRet + rsKonto.GetValue("Bankname");
                            else
                                sRet = sRet ?? "";
                            break;
                        case 5: // Eigene Kontonummer
                            if (Global.gKonten.ItemByID(iKontoID).KontoNummer != "")
                                sRet = sRet + Global.gKonten.ItemByID(iKontoID).KontoNummer;
                            else
                                sRet = sRet + Global.gKonten.ItemByID(iKontoID).IBAN;
                            break;
                        case 33: // Eigene IBAN
                            int iIbanKontoID = rs.GetLong("KontoID");
                            sRet = sRet + Global.gKonten.ItemByID(iIbanKontoID).IBAN;
                            break;

                        case 10: // Buchungsdatum
                            sRet = sRet + (MibelixProcs.ConvHbci2Date(rsZus.GetValue("Buchungsdatum")).ToShortDateString());
                            break;
                        case 9: // Valuta
                            sRet = sRet + (string.IsNullOrEmpty(rs.GetValue("Wertstellungsdatum")) ? "" : MibelixProcs.ConvHbci2Date(rs.GetValue("Wertstellungsdatum")).ToShortDateString());
                            break;

                        case 6: // Betrag
                            // Same sign removal as for booked rows when categories are split into
                            // columns.
                            if (Global.gbKatAufsplitten)
                                sRet = sRet + rsZus.GetValue("Betrag").Replace("-", "");
                            else
                                sRet = sRet + rsZus.GetValue("Betrag");
                            break;
                        case 7: // Währung
                            sRet = sRet + rs.GetValue("Währung");
                            break;
                        case 11: // Saldo vor
                            sRet = sRet ?? "";
                            break;
                        case 12: // Saldo nach
                            sRet = sRet ?? "";
                            break;
                        case 13: // Buchungstext
                            sRet = sRet + rs.GetValue("Buchungstext");
                            break;
                        case 14: // Geschäftsvorfallcode
                            sRet = sRet + rs.GetValue("GVCode");
                            break;
                        case 15: // Kategorie
                            sRet = sRet + rsZus.GetValue("Kategorie");
                            break;
                        case 16: // Vollständige Kategorie
                            try
                            {
                                // Same three-field category split as in GetExportLine_CSV, but
                                // based on the split's own category.
                                if (Global.gbKatAufsplitten && (Global.gFormat == Global.eFormat.CSV || Global.gFormat == Global.eFormat.XLS))
                                {
                                    string sFullKat = Global.gKat.FullName(rsZus.GetLong("Kategorie"));
                                    string[] sFKat = sFullKat.Split(':');
                                    switch (sFKat.Length)
                                    {
                                        case 0:
                                            sRet = sRet ?? "";
                                            sRet = sRet + "\"" + Global.gTrennzeichen + "\"";
                                            sRet = sRet ?? "";
                                            sRet = sRet + "\"" + Global.gTrennzeichen + "\"";
                                            sRet = sRet ?? "";
                                            break;
                                        case 1:
                                            sRet = sRet + sFKat[0];
                                            sRet = sRet + "\"" + Global.gTrennzeichen + "\"";
                                            sRet = sRet ?? "";
                                            sRet = sRet + "\"" + Global.gTrennzeichen + "\"";
                                            sRet = sRet ?? "";
                                            break;
                                        case 2:
                                            sRet = sRet + sFKat[0];
                                            sRet = sRet + "\"" + Global.gTrennzeichen + "\"";
                                            sRet = sRet + sFKat[1];
                                            sRet = sRet + "\"" + Global.gTrennzeichen + "\"";
                                            sRet = sRet ?? "";
                                            break;
                                        default:
                                            sRet = sRet + sFKat[0];
                                            sRet = sRet + "\"" + Global.gTrennzeichen + "\"";
                                            sRet = sRet + sFKat[2];
                                            sRet = sRet + "\"" + Global.gTrennzeichen + "\"";
                                            sRet = sRet + sFKat[1];
                                            break;
                                    }
                                }
                                else
                                    sRet = sRet + (Global.gKat.FullName(rsZus.GetLong("Kategorie")));
                            }
                            catch
                            {
                                if (Global.gbKatAufsplitten)
                                {
                                    sRet = sRet ?? "";
                                    sRet = sRet + "\"" + Global.gTrennzeichen + "\"";
                                    sRet = sRet ?? "";
                                    sRet = sRet + "\"" + Global.gTrennzeichen + "\"";
                                    sRet = sRet ?? "";
                                }
                                else
                                    sRet = sRet ?? "";
                            }
                            break;
                        case 17: // Notiz
                            sRet = sRet + rsZus.GetValue("Notiz");
                            break;
                        case 18: // Unterumsätze
                            sRet = sRet ?? "";
                            break;
                        case 8: // Verwendungszweck gesamt
                            // The purpose is written as stored, without joining its tab-separated
                            // parts.
                            sRet = sRet + rsZus.GetValue("VWZ");
                            break;
                        case 27: // Verwendungszweck 1
                            sRet = sRet + (sVWZ.Length == 0 ? "" : sVWZ[0]);
                            break;
                        case 28: // Verwendungszweck 2
                            sRet = sRet + (sVWZ.Length > 1 ? sVWZ[1] : "");
                            break;
                        case 29: // Verwendungszweck 3
                            sRet = sRet + (sVWZ.Length > 2 ? sVWZ[2] : "");
                            break;
                        case 30: // Verwendungszweck 4
                            sRet = sRet + (sVWZ.Length > 3 ? sVWZ[3] : "");
                            break;
                        case 31: // Verwendungszweck 5
                            sRet = sRet + (sVWZ.Length > 4 ? sVWZ[4] : "");
                            break;
                        case 21: // Buchungsnummer  (vorher BuchungsID)
                            sRet = sRet + rsZus.GetValue("BuchungsID");
                            break;
                        case 34: // Kostenstelle
                            sRet = sRet + Kostenstelle(rs.GetLong("Kostenstelle"));
                            break;

                        default:
                            break;
                    }
                    sRet = sRet + "\"" + Global.gTrennzeichen;
                }
            }

            // The result is cut without a length check, so at least one checked column is needed.
            return sRet.Substring(0, sRet.Length - 1);
        }

        /// <summary>
        /// Maps a cost-centre ID to its name by a linear search of Global.gKostenstelle. IDs below
        /// 1, IDs not in the list and an empty list all give an empty string.
        /// </summary>
        static string Kostenstelle(int ID)
        {
            if (ID < 1) return "";

            foreach (MibelixKostenstelle Ks in Global.gKostenstelle)
            {
                if (Ks.ID == ID)
                {
                    return Ks.Name;
                }
            }
            return "";
        }

        /// <summary>
        /// Prepares text for a single-quoted SQL literal by doubling each single quote, e.g. a'b
        /// becomes a''b. null becomes an empty string.
        /// </summary>
        static string SqlText(string sValue)
        {
            return sValue == null ? "" : sValue.Replace("'", "''");
        }

        /// <summary>
        /// Builds and opens the booking query for one account. With Global.gbUms set, it selects
        /// the explicit IDs in Global.gUmsID whatever the account. Otherwise it filters by account
        /// and by whichever of rbAlle, rbVon, rbLastExport and rbBereich is checked. Date filters
        /// compare yyyyMMdd text on the booking date or, with gbUmsValuta, on the value date.
        /// Unless gbChangeGespExport is set, the query and its row count go to the protocol.
        /// </summary>
        static RecordSet GetUmsRecordSet(int iKontoID, ref string sDatExport)
        {
            string sSql = "";
            RecordSet rs;

            if (Global.gbUms)
            {
                sSql = "SELECT * FROM Umsätze WHERE ID in (";
                // gUmsID is a ':'-separated list. Empty or non-numeric parts are skipped, and the
                // trailing comma is cut off. Example: "12:7::x" gives "WHERE ID in (12,7) ORDER BY
                // [BuchungsId]".
                string[] astr = Global.gUmsID.Split(':');

                foreach (string s in astr)
                {
                    long lID;
                    if (s != "" && long.TryParse(s, out lID))
                        sSql = sSql + lID.ToString() + ",";
                }
                sSql = sSql.Substring(0, sSql.Length - 1) + ")";
                sSql = sSql + " ORDER BY [BuchungsId]";
            }
            else
            {
                sSql = "SELECT * FROM Umsätze WHERE [KontoId] = " + iKontoID.ToString();
                // With rbAlle, the gVon to gBis range is still applied when IsAllowed for
                // eingeschr_Konto returns false; only otherwise is every booking of the account
                // selected.
                if (Global.gfrmExport.b.rbAlle.IsChecked.Value)     // 1. Alles exportieren
                {
                    if (!BralaLia.IsAllowed(BralaLia.mibelixFunctions.eingeschr_Konto, false))
                    {
                        // Dates stored as yyyyMMdd text sort like the dates they stand for, so
                        // string comparison gives the correct range, inclusive at both ends.
                        if (Global.gbUmsValuta)
                            sSql = sSql + " AND [Wertstellungsdatum] >= '" + Global.gVon.ToString("yyyyMMdd") + "' AND [Wertstellungsdatum] <= '" + Global.gBis.ToString("yyyyMMdd") + "' ORDER BY [BuchungsId]";
                        else
                            sSql = sSql + " AND [Buchungsdatum] >= '" + Global.gVon.ToString("yyyyMMdd") + "' AND [Buchungsdatum] <= '" + Global.gBis.ToString("yyyyMMdd") + "' ORDER BY [BuchungsId]";
                    }
                    else
                        sSql = sSql + " ORDER BY [BuchungsId]";
                }
                else if (Global.gfrmExport.b.rbVon.IsChecked.Value)     // 2. Ab "Von"
                {
                    // The range comes from the dtVon and dtBis pickers; SelectedDate.Value throws
                    // when either picker has no date.
                    if (Global.gbUmsValuta)
                        sSql = sSql + " AND [Wertstellungsdatum] >= '" + Global.gfrmExport.b.dtVon.SelectedDate.Value.ToString("yyyyMMdd")
                            + "' AND [Wertstellungsdatum] <= '" + Global.gfrmExport.b.dtBis.SelectedDate.Value.ToString("yyyyMMdd") + "' ORDER BY [BuchungsId]";
                    else
                        sSql = sSql + " AND [Buchungsdatum] >= '" + Global.gfrmExport.b.dtVon.SelectedDate.Value.ToString("yyyyMMdd")
                            + "' AND [Buchungsdatum] <= '" + Global.gfrmExport.b.dtBis.SelectedDate.Value.ToString("yyyyMMdd") + "' ORDER BY [BuchungsId]";
                }
                else if (Global.gfrmExport.b.rbLastExport.IsChecked.Value) //  3.  Seit letztem Export
                {
                    // The initial value is the same literal tested below, so when reading the
                    // marker fails, every booking of the account is selected. Otherwise only
                    // bookings whose BuchungsId sorts after the marker as text are selected, which
                    // matches the 12-character padded IDs that DoExportUms stores.
                    sDatExport = "000000000000";
                    try
                    {
                        sDatExport = GetLastExportDate(iKontoID);
                    }
                    catch (Exception)
                    {
                    }

                    // The marker also goes back to the caller through the ref parameter.
                    if (sDatExport == "000000000000") sSql = sSql + " ORDER BY [BuchungsId]";
                    else sSql = sSql + " AND [BuchungsId] > '" + SqlText(sDatExport) + "' ORDER BY [BuchungsId]";
                }
                else if (Global.gfrmExport.b.rbBereich.IsChecked.Value)
                {
                    if (Global.gbUmsValuta)
                        sSql = sSql + " AND [Wertstellungsdatum] >= '" + Global.gVon.ToString("yyyyMMdd") + "' AND [Wertstellungsdatum] <= '" + Global.gBis.ToString("yyyyMMdd") + "' ORDER BY [BuchungsId]";
                    else
                        sSql = sSql + " AND [Buchungsdatum] >= '" + Global.gVon.ToString("yyyyMMdd") + "' AND [Buchungsdatum] <= '" + Global.gBis.ToString("yyyyMMdd") + "' ORDER BY [BuchungsId]";
                }
            }
            // When none of the four options is checked, the query has only the account filter and
            // no ORDER BY.
            rs = new RecordSet(sSql, Global.gDB);
            // The query text and row count are written to the protocol unless gbChangeGespExport
            // is set.
            if (!Global.gbChangeGespExport) Global.WriteProtokoll(sSql + " RecordCount: " + rs.RecordCount.ToString());
            return rs;
        }

        /// <summary>
        /// Writes the QIF split lines for one booking. Each UmsZusatz row gets an S line with the
        /// full category, an E line with the purpose (tabs as spaces) and a $ line with the amount,
        /// in typ and id order. Rows of every Typ are taken. In clipboard mode the lines are
        /// appended to gsClipboard and sw is not touched.
        /// </summary>
        static void GetSplitUmsQIF(string sBuchID, long KontoID, StreamWriter sw)
        {
            RecordSet rs = new RecordSet("SELECT * FROM UmsZusatz WHERE [BuchungsID] = '" + SqlText(sBuchID) + "' and [KontoId] = " + KontoID.ToString()
                + " order by typ, id", Global.gDB);
            rs.MoveFirst();
            while (!rs.EOF)
            {
                if (Global.gbClipboard)
                    Global.gsClipboard = Global.gsClipboard + "S" + Global.gKat.FullName(rs.GetLong("Kategorie")) + System.Environment.NewLine;
                else
                    sw.WriteLine("S" + Global.gKat.FullName(rs.GetLong("Kategorie")));

                if (Global.gbClipboard)
                    Global.gsClipboard = Global.gsClipboard + "E" + rs.GetValue("VWZ").Replace('\t', ' ') + System.Environment.NewLine;
                else
                    sw.WriteLine("E" + rs.GetValue("VWZ").Replace('\t', ' '));

                if (Global.gbClipboard)
                    Global.gsClipboard = Global.gsClipboard + "$" + rs.GetValue("Betrag") + System.Environment.NewLine;
                else
                    sw.WriteLine("$" + rs.GetValue("Betrag"));

                rs.MoveNext();
            }
        }

        /// <summary>
        /// Writes the column titles into row 1 of the sheet, one title per cell from column 1 on.
        /// The header is the quoted, separator-joined CSV header: quotes are removed, and the text
        /// is split on the first character of Global.gTrennzeichen. Example: "\"Datum\";\"Betrag\""
        /// fills A1 with Datum and B1 with Betrag.
        /// </summary>
        static void WriteExcelHeader(Excel.Worksheet xlWorkSheet, string sHeader)
        {
            sHeader = sHeader.Replace("\"", "");
            string[] arrSpalte = sHeader.Split(Global.gTrennzeichen[0]);

            int i = 1;
            foreach (string s in arrSpalte)
            {
                xlWorkSheet.Cells[1, i++] = s;
            }
        }

        /// <summary>
        /// Formats the finished sheet. Each column whose title contains "Betrag" or "Saldo" gets
        /// the number format #,###0.00 and right alignment from row 1 to row iRows + 1, and each
        /// column is auto-fitted. Column letters come from sRange, so index i maps to its i-th
        /// letter; for example, i = 2 and iRows = 10 format c1:c11.
        /// </summary>
        static void FormatExcelExport(Excel.Worksheet xlWorkSheet, string sHeader, int iRows, string sEUR)
        {
            sHeader = sHeader.Replace("\"", "");
            string[] arrSpalte = sHeader.Split(Global.gTrennzeichen[0]);
            string sRange1 = "";
            string sRange2 = "";

            // NumberFormat: "#,###0.00"
            for (int i = 0; i < arrSpalte.Length; i++)
            {
                // IndexOf is case-sensitive and matches anywhere in the title, so "Saldo vor" and
                // "Saldo nach" both qualify.
                if (arrSpalte[i].IndexOf("Betrag") > -1 || arrSpalte[i].IndexOf("Saldo") > -1)
                {
                    sRange1 = sRange[i] + "1";
                    sRange2 = sRange[i] + (iRows + 1).ToString();
                    xlWorkSheet.Range[sRange1, sRange2].NumberFormat = "#,###0.00";
                    xlWorkSheet.Range[sRange1, sRange2].HorizontalAlignment = Excel.XlHAlign.xlHAlignRight;
                }

                // Worksheet columns are 1-based, hence i + 1.
                xlWorkSheet.Columns[i + 1].AutoFit();
            }
        }

        /// <summary>
        /// Writes one split row into sheet row iRow, filling cells from column 1 in the order of
        /// the checked codes in gSort. Like GetExportLineZusatz_CSV, it takes the split's own
        /// values from rsZus and the rest from the parent booking rs.
        /// </summary>
        static void WriteExcelLineZusatz(Excel.Worksheet xlWorkSheet, RecordSet rs, RecordSet rsZus, int iKontoID, int iRow)
        {
            string[] sPName = new string[2];
            string[] sVWZ = new string[14];
            RecordSet rsKonto = new RecordSet();
            // iSpalte advances once for each written cell. Codes without a case write no cell and
            // take no column.
            int iSpalte = 1;

            sPName = rsZus.GetValue("Name").Split('\t');
            sVWZ = rsZus.GetValue("VWZ").Split('\t');

            for (int i = 0; i < Global.gSort.Count; i++)
            {
                if (Global.gbChecked[i])
                {
                    switch (Global.gSort[i])
                    {
                        case 0: // Gegen Name 1
                            xlWorkSheet.Cells[iRow, iSpalte++] = (sPName.Count() > 0 ? sPName[0] : "");
                            break;
                        case 1: // Gegen Name 2
                            xlWorkSheet.Cells[iRow, iSpalte++] = (sPName.Count() > 1 ? sPName[1] : "");
                            break;
                        case 2: // Gegen Kontonummer
                            xlWorkSheet.Cells[iRow, iSpalte++] = rs.GetValue("Kontonummer");
                            break;
                        case 3: // Gegen BLZ
                            xlWorkSheet.Cells[iRow, iSpalte++] = rs.GetValue("BLZ_Konto");
                            break;
                        case 4: // Gegen Bank
                            rsKonto.Open("SELECT BankName FROM BankDaten WHERE [ID] in (SELECT BankID from Konten where ID = " + rs.GetLong("KontoID").ToString() + ")", Global.gDB);
                            rsKonto.MoveFirst();
                            if (!rsKonto.EOF)
                                xlWorkSheet.Cells[iRow, iSpalte++] = rsKonto.GetValue("Bankname");
                            else
                                xlWorkSheet.Cells[iRow, iSpalte++] = "";
                            break;
                        case 5: // Eigene Kontonummer
                            if (Global.gKonten.ItemByID(iKontoID).KontoNummer != "")
                                xlWorkSheet.Cells[iRow, iSpalte++] = Global.gKonten.ItemByID(iKontoID).KontoNummer;
                            else
                                xlWorkSheet.Cells[iRow, iSpalte++] = Global.gKonten.ItemByID(iKontoID).IBAN;
                            break;
                        case 33: // Eigene IBAN
                            xlWorkSheet.Cells[iRow, iSpalte++] = Global.gKonten.ItemByID(iKontoID).IBAN;
                            break;

                        case 10: // Buchungsdatum
                            xlWorkSheet.Cells[iRow, iSpalte++] = (MibelixProcs.ConvHbci2Date(rsZus.GetValue("Buchungsdatum")).ToShortDateString());
                            break;
                        case 9: // Valuta
                            xlWorkSheet.Cells[iRow, iSpalte++] = (string.IsNullOrEmpty(rs.GetValue("Wertstellungsdatum")) ? "" : MibelixProcs.ConvHbci2Date(rs.GetValue("Wertstellungsdatum")).ToShortDateString());
                            break;

                        case 6: // Betrag
                            // An empty split amount is written as the number 0.
                            if (!string.IsNullOrEmpty(rsZus.GetValue("Betrag")))
                                xlWorkSheet.Cells[iRow, iSpalte++] = rsZus.GetValue("Betrag");
                            else
                                xlWorkSheet.Cells[iRow, iSpalte++] = 0;
                            break;
                        case 7: // Währung
                            xlWorkSheet.Cells[iRow, iSpalte++] = rs.GetValue("Währung");
                            break;
                        case 11: // Saldo vor
                            xlWorkSheet.Cells[iRow, iSpalte++] = "";
                            break;
                        case 12: // Saldo nach
                            xlWorkSheet.Cells[iRow, iSpalte++] = "";
                            break;
                        case 13: // Buchungstext
                            xlWorkSheet.Cells[iRow, iSpalte++] = rs.GetValue("Buchungstext");
                            break;
                        case 14: // Geschäftsvorfallcode
                            xlWorkSheet.Cells[iRow, iSpalte++] = rs.GetValue("GVCode");
                            break;
                        case 15: // Kategorie
                            xlWorkSheet.Cells[iRow, iSpalte++] = rsZus.GetValue("Kategorie");
                            break;
                        case 16: // Vollständige Kategorie
                            xlWorkSheet.Cells[iRow, iSpalte++] = Global.gKat.FullName(rsZus.GetLong("Kategorie"));
                            break;
                        case 17: // Notiz
                            xlWorkSheet.Cells[iRow, iSpalte++] = rsZus.GetValue("Notiz");
                            break;
                        case 18: // Unterumsätze
                            xlWorkSheet.Cells[iRow, iSpalte++] = "";
                            break;
                        case 8: // Verwendungszweck gesamt
                            xlWorkSheet.Cells[iRow, iSpalte++] = rsZus.GetValue("VWZ");
                            break;
                        case 27: // Verwendungszweck 1
                            xlWorkSheet.Cells[iRow, iSpalte++] = (sVWZ.Length == 0 ? "" : sVWZ[0]);
                            break;
                        case 28: // Verwendungszweck 2
                            xlWorkSheet.Cells[iRow, iSpalte++] = (sVWZ.Length > 1 ? sVWZ[1] : "");
                            break;
                        case 29: // Verwendungszweck 3
                            xlWorkSheet.Cells[iRow, iSpalte++] = (sVWZ.Length > 2 ? sVWZ[2] : "");
                            break;
                        case 30: // Verwendungszweck 4
                            xlWorkSheet.Cells[iRow, iSpalte++] = (sVWZ.Length > 3 ? sVWZ[3] : "");
                            break;
                        case 31: // Verwendungszweck 5
                            xlWorkSheet.Cells[iRow, iSpalte++] = (sVWZ.Length > 4 ? sVWZ[4] : "");
                            break;
                        case 21: // Buchungsnummer  (vorher BuchungsID)
                            xlWorkSheet.Cells[iRow, iSpalte++] = rsZus.GetValue("BuchungsID");
                            break;
                        case 34: // Kostenstelle
                            xlWorkSheet.Cells[iRow, iSpalte++] = Kostenstelle(rs.GetLong("Kostenstelle"));
                            break;

                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Writes one booked row into sheet row iRow with the same column codes as
        /// GetExportLine_CSV. Note, purpose and booking text that start with '=' get a leading
        /// space, because the worksheet would otherwise read the string as a formula. Bank names
        /// are found through the preloaded rsKonto and rsBank sets. Empty amounts and balances are
        /// written as 0.
        /// </summary>
        static void WriteExcelLine(Excel.Worksheet xlWorkSheet, RecordSet rs, int iKontoID, RecordSet rsBank, RecordSet rsKonto, int iRow)
        {
            RecordSet rsZus = new RecordSet();
            string[] sPName = new string[2];
            string[] sVWZ = new string[14];
            string[] sMandRef = new string[3];
            int iSpalte = 1;

            string sNotiz = "";
            string sVWZTags = "";
            string sBuchungstext = "";

            if (rs.GetLong("EditStatus") != 0)
            {
                rsZus = new RecordSet("SELECT * FROM UmsZusatz WHERE [BuchungsID] = '" + SqlText(rs.GetValue("BuchungsID")) + "' and [KontoId] = " + iKontoID.ToString()
                    + " order by typ, id", Global.gDB);
                rsZus.MoveFirst();
            }

            // The EditStatus bit with value 1 takes the name from the first UmsZusatz row instead
            // of from the booking. That bit implies a non-zero EditStatus, so rsZus has been
            // opened above.
            if ((rs.GetLong("EditStatus") & 1) == 1)
            {
                sPName = rsZus.GetValue("Name").Split('\t');
            }
            else
            {
                sPName = rs.GetValue("Name").Split('\t');
            }
            sNotiz = rs.GetValue("Notiz");
            // IndexOf('=') == 0 means the text starts with '='. Example: "=SUMME" is written as "
            // =SUMME".
            if (sNotiz.IndexOf('=') == 0) sNotiz = " " + sNotiz;
            sVWZTags = rs.GetValue("VWZ");
            if (sVWZTags.IndexOf('=') == 0) sVWZTags = " " + sVWZTags;
            sVWZ = sVWZTags.Split('\t');
            sBuchungstext = rs.GetValue("Buchungstext");
            if (sBuchungstext.IndexOf('=') == 0) sBuchungstext = " " + sBuchungstext;

            for (int i = 0; i < Global.gSort.Count; i++)
            {
                if (Global.gbChecked[i])
                {
                    switch (Global.gSort[i])
                    {
                        case 0: // Gegen Name 1
                            xlWorkSheet.Cells[iRow, iSpalte++] = (sPName.Count() > 0 ? sPName[0] : "");
                            break;
                        case 1: // Gegen Name 2
                            xlWorkSheet.Cells[iRow, iSpalte++] = (sPName.Count() > 1 ? sPName[1] : "");
                            break;
                        case 2: // Gegen Kontonummer
                            xlWorkSheet.Cells[iRow, iSpalte++] = rs.GetValue("Kontonummer");
                            break;
                        case 3: // Gegen BLZ
                            xlWorkSheet.Cells[iRow, iSpalte++] = rs.GetValue("BLZ_Konto");
                            break;
                        case 4: // Gegen Bank
                            if (Global.gKonten.ItemByID(iKontoID).KontoTyp == mibelixKontoTyp.Datex || Global.gKonten.ItemByID(iKontoID).KontoTyp == mibelixKontoTyp.PayPal)
                            {
                                xlWorkSheet.Cells[iRow, iSpalte++] = Global.gKonten.ItemByID(iKontoID).KundenID;
                            }
                            else
                            {
                                int iUmsKontoID = rs.GetLong("KontoID");
                                rsKonto.Filter("ID = " + iUmsKontoID.ToString());
                                rsKonto.MoveFirst();
                                int iBankID = rsKonto.GetLong("BankID");
                                rsBank.Filter("ID = " + iBankID.ToString());
                                rsBank.MoveFirst();
                                if (!rsBank.EOF)
                                    xlWorkSheet.Cells[iRow, iSpalte++] = rsBank.GetValue("Bankname");
                                else
                                    xlWorkSheet.Cells[iRow, iSpalte++] = "";
                            }
                            break;
                        case 5: // Eigene Kontonummer
                            if (Global.gKonten.ItemByID(iKontoID).KontoNummer != "")
                                xlWorkSheet.Cells[iRow, iSpalte++] = Global.gKonten.ItemByID(iKontoID).KontoNummer;
                            else
                                xlWorkSheet.Cells[iRow, iSpalte++] = Global.gKonten.ItemByID(iKontoID).IBAN;
                            break;
                        case 33: // Eigene IBAN
                            xlWorkSheet.Cells[iRow, iSpalte++] = Global.gKonten.ItemByID(iKontoID).IBAN;
                            break;

                        case 10: // Buchungsdatum
                            xlWorkSheet.Cells[iRow, iSpalte++] = (MibelixProcs.ConvHbci2Date(rs.GetValue("Buchungsdatum")).ToShortDateString());
                            break;
                        case 9: // Valuta
                            xlWorkSheet.Cells[iRow, iSpalte++] = (string.IsNullOrEmpty(rs.GetValue("Wertstellungsdatum")) ? "" : MibelixProcs.ConvHbci2Date(rs.GetValue("Wertstellungsdatum")).ToShortDateString());
                            break;

                        case 6: // Betrag
                            if (!string.IsNullOrEmpty(rs.GetValue("Betrag")))
                                xlWorkSheet.Cells[iRow, iSpalte++] = rs.GetValue("Betrag");
                            else
                                xlWorkSheet.Cells[iRow, iSpalte++] = 0;
                            break;
                        case 7: // Währung
                            xlWorkSheet.Cells[iRow, iSpalte++] = rs.GetValue("Währung");
                            break;
                        case 11: // Saldo vor
                            // Balances need the DBZeigtJahresSaldo right and a non-empty value.
                            // Otherwise the cell gets the number 0, not an empty string as in the
                            // CSV line.
                            if (BralaLia.Rechte.HasRight(BralaLia.mibelixRights.DBZeigtJahresSaldo, iKontoID) && !string.IsNullOrEmpty(rs.GetValue("SaldoVor")))
                                xlWorkSheet.Cells[iRow, iSpalte++] = rs.GetValue("SaldoVor");
                            else
                                xlWorkSheet.Cells[iRow, iSpalte++] = 0;
                            break;
                        case 12: // Saldo nach
                            if (BralaLia.Rechte.HasRight(BralaLia.mibelixRights.DBZeigtJahresSaldo, iKontoID) && !string.IsNullOrEmpty(rs.GetValue("SaldoNach")))
                                xlWorkSheet.Cells[iRow, iSpalte++] = rs.GetValue("SaldoNach");
                            else
                                xlWorkSheet.Cells[iRow, iSpalte++] = 0;
                            break;
                        case 13: // Buchungstext
                            xlWorkSheet.Cells[iRow, iSpalte++] = sBuchungstext;
                            break;
                        case 14: // Geschäftsvorfallcode
                            xlWorkSheet.Cells[iRow, iSpalte++] = rs.GetValue("GVCode");
                            break;
                        case 15: // Kategorie
                            xlWorkSheet.Cells[iRow, iSpalte++] = rs.GetValue("Kategorie");
                            break;
                        case 16: // Vollständige Kategorie
                            try
                            {
                                xlWorkSheet.Cells[iRow, iSpalte++] = Global.gKat.FullName(rs.GetLong("Kategorie"));
                            }
                            catch
                            {
                                xlWorkSheet.Cells[iRow, iSpalte++] = "";
                            }
                            break;
                        case 17: // Notiz
                            xlWorkSheet.Cells[iRow, iSpalte++] = sNotiz;
                            break;
                        case 18: // Unterumsätze
                            // Split count as in GetExportLine_CSV: the number of additional rows
                            // when the split bit is set, otherwise "0".
                            if ((rs.GetLong("EditStatus") & 2) == 2)
                                xlWorkSheet.Cells[iRow, iSpalte++] = rsZus.RecordCount.ToString();
                            else
                                xlWorkSheet.Cells[iRow, iSpalte++] = "0";
                            break;
                        case 8: // Verwendungszweck gesamt
                            xlWorkSheet.Cells[iRow, iSpalte++] = sVWZTags;
                            break;
                        case 27: // Verwendungszweck 1
                            xlWorkSheet.Cells[iRow, iSpalte++] = (sVWZ.Length == 0 ? "" : sVWZ[0]);
                            break;
                        case 28: // Verwendungszweck 2
                            xlWorkSheet.Cells[iRow, iSpalte++] = (sVWZ.Length > 1 ? sVWZ[1] : "");
                            break;
                        case 29: // Verwendungszweck 3
                            xlWorkSheet.Cells[iRow, iSpalte++] = (sVWZ.Length > 2 ? sVWZ[2] : "");
                            break;
                        case 30: // Verwendungszweck 4
                            xlWorkSheet.Cells[iRow, iSpalte++] = (sVWZ.Length > 3 ? sVWZ[3] : "");
                            break;
                        case 31: // Verwendungszweck 5
                            xlWorkSheet.Cells[iRow, iSpalte++] = (sVWZ.Length > 4 ? sVWZ[4] : "");
                            break;
                        case 19: // Auszugsnummer
                            xlWorkSheet.Cells[iRow, iSpalte++] = rs.GetValue("Auszugnummer");
                            break;
                        case 20: // Seitennummer
                            xlWorkSheet.Cells[iRow, iSpalte++] = rs.GetValue("SeitenNummer");
                            break;
                        case 22: // Ursprungsdateiname
                            xlWorkSheet.Cells[iRow, iSpalte++] = rs.GetValue("Datei");
                            break;
                        case 23: // EndToEndID
                            xlWorkSheet.Cells[iRow, iSpalte++] = rs.GetValue("EndToEndId");
                            break;
                        case 21: // Buchungsnummer  (vorher BuchungsID)
                            xlWorkSheet.Cells[iRow, iSpalte++] = rs.GetValue("BuchungsID");
                            break;
                        case 25: // Gläubiger ID
                            xlWorkSheet.Cells[iRow, iSpalte++] = rs.GetValue("GläubigerID");
                            break;
                        case 26: // Primanota
                            xlWorkSheet.Cells[iRow, iSpalte++] = rs.GetValue("Primanota");
                            break;
                        case 32: // Flags
                            xlWorkSheet.Cells[iRow, iSpalte++] = rs.GetValue("Flags");
                            break;
                        case 24: // Mandatsreferenz
                            sMandRef = rs.GetValue("Mandatsref").Split('\t');
                            xlWorkSheet.Cells[iRow, iSpalte++] = (sMandRef.Count() > 0 ? sMandRef[0] : "");
                            break;
                        case 34: // Kostenstelle
                            xlWorkSheet.Cells[iRow, iSpalte++] = Kostenstelle(rs.GetLong("Kostenstelle"));
                            break;

                        default:
                            break;
                    }
                }
            }
        }

        // ---------------------------------------------------------------------------------

        public static void DoExportEmpf()
        {
            // Exports the Empfänger table to one CSV file with a header. With gbExpEmpfZahlungen
            // set, each recipient is written once for each of its rows in Zahlungen, with purpose,
            // amount, currency and EndToEndID from the payment. A recipient without payments is
            // written once with its own values. The user is asked before an existing file is
            // overwritten, and any error is shown in a message box.
            int j = 0;
            int iAnz = 0;
            try
            {
                StreamWriter sw;
                RecordSet rs = new RecordSet("Select * from Empfänger", Global.gDB);
                RecordSet rsZahlungen = new RecordSet();

                Global.gbOK = false;
                Global.gbFileOpen = false;

                Global.gfrmExport.fe.SetExportSortierung();
                Global.gfrmExport.fe.SetExportFields();

                rs.MoveFirst();
                // An empty table returns before gsInfo is set, so the previous message remains.
                if ((iAnz = rs.RecordCount) == 0) return;

                if (!rs.EOF)
                {
                    // The suffix is added before AskOverwriteFile checks whether the target
                    // exists.
                    AddDTToFilename();

                    if (!AskOverwriteFile()) return;

                    sw = GetStreamWriter(Global.gDateiname, false);
                    if (sw == null) return;

                    sw.WriteLine(Global.gfrmExport.fe.GetHeader());
                    Global.gAnzExports = 0;
                    while (!rs.EOF)
                    {
                        if (!Global.gbExpEmpfZahlungen)
                        {
                            sw.WriteLine(GetExportLine_Empf(rs, rs.GetValue("VWZ").Replace('\t', ' '), rs.GetValue("Betrag"), rs.GetValue("Währung"), ""));
                            Global.gAnzExports++;
                        }
                        else
                        {
                            // The payment set is reused for every recipient and closed before each
                            // new query.
                            if (rsZahlungen.State() == 1) rsZahlungen.Close();
                            rsZahlungen.Open("select * from Zahlungen where EmpfID = " + rs.GetLong("ID").ToString() + " order by ID", Global.gDB);
                            rsZahlungen.MoveFirst();
                            if (rsZahlungen.EOF)
                            {
                                sw.WriteLine(GetExportLine_Empf(rs, rs.GetValue("VWZ").Replace('\t', ' '), rs.GetValue("Betrag"), rs.GetValue("Währung"), ""));
                                Global.gAnzExports++;
                            }
                            else
                            {
                                while (!rsZahlungen.EOF)
                                {
                                    sw.WriteLine(GetExportLine_Empf(rs, rsZahlungen.GetValue("VWZ").Replace('\t', ' '), rsZahlungen.GetValue("Betrag"), rsZahlungen.GetValue("Währung"), rsZahlungen.GetValue("EndToEndID")));
                                    Global.gAnzExports++;
                                    rsZahlungen.MoveNext();
                                }
                            }
                        }

                        // Progress is refreshed only every 10 recipients; after the 10th of 45 it
                        // shows 10 * 100 / 45 = 22.
                        if ((j = j + 1) % 10 == 0) Global.SetProgress(j * 100 / iAnz, "Fortschritt: ");
                        rs.MoveNext();
                    }

                    // gbOK and the summary are set only when at least one line was written.
                    if (Global.gAnzExports > 0)
                    {
                        Global.gsInfo = "Es wurden " + Global.gAnzExports.ToString() + " Empfänger exportiert.";
                        Global.gbOK = true;
                    }
                    sw.Close();
                }
                else
                {
                    Global.gsInfo = "Es gibt keine Empfänger-Daten";
                }
            }
            catch (System.Exception e)
            {
                MessageBox.Show("Ein fehler ist aufgetreten:" + Environment.NewLine + e.Message, "Export Empfänger", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Builds one recipient line from the checked column codes. Codes 2 and 3 write two fields
        /// each by putting a separator into the value: code 2 gives account number and IBAN, and
        /// code 3 gives bank code and BIC. Sepa.SepaCheck derives the missing value when the stored
        /// data is not already in IBAN or BIC form.
        /// </summary>
        static string GetExportLine_Empf(RecordSet rs, string VWZ, string Betrag, string Waehrung, string EndToEndID)
        {
            string sRet = "";
            string[] sPName = new string[2];
            string[] sMandRef = new string[3];
            string sKontonummer = "";
            string sBLZ = "";
            string sBIC = "";
            string sIBAN = "";

            sPName = rs.GetValue("Name").Split('\t');
            sMandRef = rs.GetValue("Mandatsref").Split('\t');

            for (int i = 0; i < Global.gSort.Count; i++)
            {
                if (Global.gbChecked[i])
                {
                    sRet = sRet + "\"";
                    switch (Global.gSort[i])
                    {
                        case 0: // Gegen Name 1
                            sRet = sRet + (sPName.Count() > 0 ? sPName[0] : "");
                            break;
                        case 1: // Gegen Name 2
                            sRet = sRet + (sPName.Count() > 1 ? sPName[1] : "");
                            break;
                        case 2: // Gegen Kontonummer
                            sKontonummer = rs.GetValue("Kontonummer");
                            sBLZ = rs.GetValue("Bankleitzahl");
                            // If the stored number is an IBAN, everything from index 12 on is
                            // written as the account number, followed by the IBAN itself. For a
                            // 22-character IBAN that is the last 10 characters. Otherwise the
                            // stored number is written, followed by the return value of
                            // GetIBANandBICFromKonto.
                            if (Sepa.SepaCheck.IsIBAN(sKontonummer, true))
                            {
                                sRet = sRet + sKontonummer.Substring(12) + "\"" + Global.gTrennzeichen + "\"";
                                sRet = sRet + sKontonummer;
                            }
                            else
                            {
                                sRet = sRet + sKontonummer + "\"" + Global.gTrennzeichen + "\"";
                                sRet = sRet + Sepa.SepaCheck.GetIBANandBICFromKonto(sBLZ, sKontonummer, ref sIBAN, ref sBIC);
                            }
                            break;
                        case 3: // Gegen BLZ
                            sKontonummer = rs.GetValue("Kontonummer");
                            sBLZ = rs.GetValue("Bankleitzahl");
                            // A BIC in the bank-code field together with an account number longer
                            // than 11 characters means the number is an IBAN. Characters 5 to 12
                            // of it, Substring(4, 8), are then written as the bank code. Otherwise
                            // the BIC is derived from bank code and account number.
                            if (Sepa.SepaCheck.IsBIC(sBLZ) && sKontonummer.Length > 11)
                            {
                                sRet = sRet + sKontonummer.Substring(4, 8) + "\"" + Global.gTrennzeichen + "\"";
                                sRet = sRet + sBLZ;
                            }
                            else
                            { 
                                Sepa.SepaCheck.GetIBANandBICFromKonto(sBLZ, sKontonummer, ref sIBAN, ref sBIC);
                                sRet = sRet + sBLZ + "\"" + Global.gTrennzeichen + "\"";
                                sRet = sRet + sBIC;
                            }
                            break;
                        case 4: // Gegen Bank
                            sRet = sRet + rs.GetValue("Bankname");
                            break;
                        case 5: // Bankort
                            sRet = sRet + rs.GetValue("Bankort");
                            break;

                        case 6: // Betrag
                            sRet = sRet + Betrag;
                            break;
                        case 7: // Währung
                            sRet = sRet + Waehrung;
                            break;
                        case 9: // Straße
                            sRet = sRet + rs.GetValue("Strasse");
                            break;
                        case 10: // Ort
                            sRet = sRet + rs.GetValue("Ort");
                            break;
                        case 11: // Telefon
                            sRet = sRet + rs.GetValue("Telefon");
                            break;
                        case 12: // Mandatsreferenz
                            sRet = sRet + (sMandRef.Count() > 0 ? sMandRef[0] : "");
                            break;
                        case 13: // Datum der Mandatsreferenz
                            if (sMandRef.Count() > 1)
                            {
                                // Mandate dates containing 1899 or 1900 are written as an empty
                                // field.
                                if ((sMandRef[1].IndexOf("1899") >= 0) || (sMandRef[1].IndexOf("1900") >= 0))
                                    sRet = sRet ?? "";
                                else
                                    sRet = sRet + MibelixProcs.ConvHbci2DateString(sMandRef[1]);
                            }
                            else
                                sRet = sRet ?? "";
                            break;
                        case 14: // Unterschrift ist vor?
                            sRet = sRet + (sMandRef.Count() > 2 ? sMandRef[2] : "");
                            break;
                        case 15: // Notiz
                            sRet = sRet + rs.GetValue("Notiz");
                            break;
                        case 16: // EndToEnd-ID
                            sRet = sRet + EndToEndID;
                            break;

                        case 8:
                            sRet = sRet + VWZ;
                            break;
                        default:
                            break;
                    }
                    sRet = sRet + "\"" + Global.gTrennzeichen;
                }
            }

            return sRet.Substring(0, sRet.Length - 1);
        }

        public static void DoExportDepot()
        {
            // Exports the depot positions of each checked account to its own CSV file.
            // gbMultiDatei is forced on, SetExportFilename names the file and settles overwriting,
            // and each file gets the header followed by one GetExportLineDepot line per position.
            // Accounts without positions are skipped, 0 from SetExportFilename skips an account,
            // and -1 ends the run.
            int j = 0;
            int iAnz = 0;
            try
            {
                StreamWriter sw;
                RecordSet rs = new RecordSet();

                int iLoops = 0;
                int i2 = 0;
                int iKonto = 0;
                int iKontoID = 0;
                int iOption = 0;

                if (Global.gFormat == Global.eFormat.CSV)
                {
                    Global.gfrmExport.fe.SetExportSortierung();
                    Global.gfrmExport.fe.SetExportFields();
                }

                Global.gAnzExportFiles = 0;
                Global.gAnzExports = 0;
                Global.gbOK = false;
                Global.gbFileOpen = false;

                iLoops = Global.gfrmExport.k.Count();
                // The flag stays set after this method returns.
                Global.gbMultiDatei = true;       // Jedes Konto erhält eine eigene Datei

                for (int i = 0; i < iLoops; i++)
                {
                    if (Global.gfrmExport.k.IsChecked(i) == true)
                    {
                        iKonto++;
                        iKontoID = Global.gfrmExport.k.GetKontoID(i);

                        rs = new RecordSet("Select * from depot where kontoid = " + iKontoID.ToString(), Global.gDB);
                        rs.MoveFirst();
                        if ((iAnz = rs.RecordCount) == 0) continue;

                        // In multi-file mode SetExportFilename handles every call, whatever
                        // gAnzExports holds.
                        i2 = SetExportFilename(Global.gAnzExports, iLoops, ref iOption, iKontoID);
                        if (i2 > 0)
                        {
                            sw = GetStreamWriter(Global.gDateiname, false);
                            if (sw == null) return;

                            sw.WriteLine(Global.gfrmExport.fe.GetHeader());
                            while (!rs.EOF)
                            {
                                sw.WriteLine(GetExportLineDepot(rs));

                                Global.gAnzExports++;
                                Global.SetProgress((j = j + 1) * 100 / iAnz, "Fortschritt: ");

                                rs.MoveNext();
                            }
                            if (Global.gbMultiDatei) Global.gAnzExportFiles++;
                            Global.gbOK = true;
                            sw.Close();
                        }
                        else if (i2 < 0)
                        {
                            return;
                        }
                    }
                }
                if (Global.gAnzExports > 0)
                {
                    if (Global.gbMultiDatei)
                        Global.gsInfo = "Es wurden " + Global.gAnzExports.ToString() + " Depotzeile(n) in " + Global.gAnzExportFiles.ToString() + " Datei(en) exportiert.";
                    else
                        Global.gsInfo = "Es wurden " + Global.gAnzExports.ToString() + " Depotzeile(n) in 1 Datei exportiert.";
                }
                else
                {
                    Global.gsInfo = "Es gibt zu den ausgewählten Konten keine Umsatzdaten.";
                }
            }
            catch (Exception e)
            {
                CheckFileOpen(e, Global.gDateiname, "Depotdaten exportieren");
            }
        }

        /// <summary>
        /// Builds one depot line from the checked column codes 0 to 13. Code and Qualifier are
        /// translated into German texts, the price date is converted by MibelixProcs, and the price
        /// time is written as HH:mm.
        /// </summary>
        static string GetExportLineDepot(RecordSet rs)
        {
            string sRet = "";

            for (int i = 0; i < Global.gSort.Count; i++)
            {
                if (Global.gbChecked[i])
                {
                    sRet = sRet + "\"";
                    switch (Global.gSort[i])
                    {
                        case 0: // ISIN
                            sRet = sRet + rs.GetValue("ISIN");
                            break;
                        case 1: // WKN
                            sRet = sRet + rs.GetValue("WKN");
                            break;
                        case 2: // WPName
                            sRet = sRet + rs.GetValue("WPName");
                            break;
                        case 3: // WPArt
                            sRet = sRet + rs.GetValue("WPArt");
                            break;
                        case 4: // Anzahl
                            sRet = sRet + rs.GetValue("Anzahl");
                            break;
                        case 5: // KursPreis
                            sRet = sRet + rs.GetValue("KursPreis");
                            break;
                        case 6: // KursWaehrung
                            sRet = sRet + rs.GetValue("KursWaehrung");
                            break;
                        case 7: // Saldo
                            sRet = sRet + rs.GetValue("Saldo");
                            break;
                        case 8: // Waehrung
                            sRet = sRet + rs.GetValue("Waehrung");
                            break;
                        case 9: // Code
                            sRet = sRet + GetCodeAsString(rs.GetValue("Code"));
                            break;
                        case 10: // Qualifier
                            sRet = sRet + GetQualifierAsText(rs.GetValue("Qualifier"));
                            break;
                        case 11: // KursDatum
                            sRet = sRet + MibelixProcs.ConvHbci2DateString(rs.GetValue("KursDatum"));
                            break;
                        case 12: // KursZeit
                            sRet = sRet + (MibelixProcs.ConvHbci2Time(rs.GetValue("KursZeit")).ToString("HH:mm"));
                            break;
                        case 13: // Boerse
                            sRet = sRet + rs.GetValue("KursBoerse");
                            break;

                        default:
                            break;
                    }
                    sRet = sRet + "\"" + Global.gTrennzeichen;
                }
            }

            return sRet.Substring(0, sRet.Length - 1);
        }

        /// <summary>
        /// Only "1" counts as available; any other value, including an empty one, is reported as
        /// blocked.
        /// </summary>
        static string GetCodeAsString(string sCode)
        {
            if (sCode == "1")
                return "Verfügbar (nicht gesperrt)";

            return "Nicht verfügbar (gesperrt)";
        }

        /// <summary>
        /// Translates four-letter qualifier codes into German texts; unknown codes are returned
        /// unchanged.
        /// </summary>
        static string GetQualifierAsText(string sQual)
        {
            switch (sQual)
            {
                case "BLOK": return "Blockiert";
                case "BORR": return "Geliehen";
                case "COLI": return "Sicherheit in";
                case "COLO": return "Sicherheit aus";
                case "LOAN": return "Ausgeliehen";
                case "NOMI": return "In Namen eines Treuhändlers";
                case "PECA": return "Schwebende Corporate Action";
                case "PEND": return "Schwebende Lieferung";
                case "PENR": return "Schwebende Eingang";
                case "REGO": return "Herausgegeben zur Registrierung";
                case "RSTR": return "Eingeschränkt";
                case "SPOS": return "Außerbörsliche Position";
                case "TAVI": return "Insgesamt verfügbar";
                case "TRAN": return "In Übertragung";

                default:
                    return sQual;
            }
        }

        //----------------- KATEGORIE ----------
        public static void DoExportKat()
        {
            // Runs the category export: format value 1 writes CSV, 3 writes QIF, and other formats
            // write nothing. The date-time suffix is added once here, before the writer asks about
            // overwriting.
            Global.gAnzExports = 0;
            Global.gbOK = false;
            Global.gbFileOpen = false;

            AddDTToFilename();
            
            switch ((int)Global.gFormat)
            {
                case 1:
                    ExportKat_CSV();
                    break;
                case 3:
                    ExportKat_QIF();
                    break;
                default:
                    break;
            }

            // Without exported lines gsInfo is left as it was.
            if (Global.gAnzExports > 0)
            {
                Global.gsInfo = "Es wurden " + Global.gAnzExports.ToString() + " Kategorien exportiert.";
            }
        }

        /// <summary>
        /// Writes all categories as two-field CSV lines after a header: the E/A flag taken from
        /// Einnahmen and the category path. gSort[0] == 1 puts the path first. A sub-category is
        /// written as its parent's FullName, a ':' and its own name, e.g. "Auto" and "Benzin" give
        /// "Auto:Benzin". The user is asked before overwriting, and only the open-file error gets a
        /// message through CheckFileOpen.
        /// </summary>
        public static void ExportKat_CSV()
        {
            int j = 0;
            int iAnz = 0;
            try
            {
                RecordSet rs = new RecordSet("select * from kategorien order by Einnahmen, id, parent", Global.gDB);
                StreamWriter sw;
                string sZeile = "";
                string sTmp = "";
                string sBE = "";
                long lParent = 0;

                Global.gfrmExport.fe.SetExportSortierung();
                Global.gfrmExport.fe.SetExportFields();
                rs.MoveFirst();

                if ((iAnz = rs.RecordCount) == 0) return;

                if (!rs.EOF)
                {
                    if (!AskOverwriteFile()) return;

                    sw = GetStreamWriter(Global.gDateiname, false);
                    if (sw == null) return;

                    sw.WriteLine(Global.gfrmExport.fe.GetHeader());
                    Global.gAnzExports = 0;
                    while (!rs.EOF)
                    {
                        sZeile = "\"";
                        // E for income categories, A for all others.
                        sBE = rs.GetBool("Einnahmen") ? "E" : "A";
                        lParent = rs.GetLong("Parent");
                        if (lParent == 0)
                        {
                            if (Global.gSort[0] == 1)
                                sZeile = "\"" + rs.GetValue("Kategorie") + "\"" + Global.gTrennzeichen + "\"" + sBE + "\"";
                            else
                                sZeile = "\"" + sBE + "\"" + Global.gTrennzeichen + "\"" + rs.GetValue("Kategorie") + "\"";
                        }
                        else
                        {
                            sTmp = Global.gKat.FullName((int)lParent) + ":" + rs.GetValue("Kategorie");
                            if (Global.gSort[0] == 1)
                                sZeile = "\"" + sTmp + "\"" + Global.gTrennzeichen + "\"" + sBE + "\"";
                            else
                                sZeile = "\"" + sBE + "\"" + Global.gTrennzeichen + "\"" + sTmp + "\"";
                        }
                        sw.WriteLine(sZeile);

                        Global.gAnzExports++;
                        Global.SetProgress((j = j + 1) * 100 / iAnz, "Fortschritt: ");

                        rs.MoveNext();
                    }

                    Global.gbOK = true;
                    sw.Close();
                }
                else
                {
                    Global.gsInfo = "Es gibt keine Kategorie-Daten";
                }
            }
            catch (Exception e)
            {
                CheckFileOpen(e, Global.gDateiname, "Kategorien exportieren");
            }
        }

        public static void ExportKat_QIF()
        {
            int j = 0;
            int iAnz = 0;
            try
            {
                RecordSet rs = new RecordSet("select * from kategorien order by Einnahmen, id, parent", Global.gDB);
                StreamWriter sw;
                long lParent = 0;

                Global.gfrmExport.fe.SetExportSortierung();
                Global.gfrmExport.fe.SetExportFields();

                rs.MoveFirst();
                if ((iAnz = rs.RecordCount) == 0) return;

                if (!rs.EOF)
                {
                    if (!AskOverwriteFile()) return;

                    sw = GetStreamWriter(Global.gDateiname, false);
                    if (sw == null) return;

                    Global.gAnzExports = 0;
                    sw.WriteLine("!Type:Cat");
                    while (!rs.EOF)
                    {
                        lParent = rs.GetLong("Parent");
                        if (lParent == 0)
                            sw.WriteLine("N" + rs.GetValue("Kategorie"));
                        else
                            sw.WriteLine("N" + Global.gKat.FullName((int)lParent) + ":" + rs.GetValue("Kategorie"));
                        sw.WriteLine(rs.GetBool("Einnahmen") ? "I" : "E");
                        sw.WriteLine("^");

                        Global.gAnzExports++;
                        Global.SetProgress((j = j + 1) * 100 / iAnz, "Fortschritt: ");

                        rs.MoveNext();
                    }

                    Global.gbOK = true;
                    sw.Close();
                }
                else
                {
                    Global.gsInfo = "Es gibt keine Kategorie-Daten";
                }
            }
            catch (Exception e)
            {
                CheckFileOpen(e, Global.gDateiname, "Kategorien exportieren");
            }
        }

        /// <summary>
        /// Opens a writer on the path, appending or truncating, in UTF-8 when gbUTF8 is set and in
        /// the system default encoding otherwise. It returns null when IsFileLocked reports the
        /// file as held by another process; the warning has already been shown, so callers just
        /// return.
        /// </summary>
        static StreamWriter GetStreamWriter(string stream, bool Append)
        {
            FileInfo fi = new FileInfo(stream);
            if (IsFileLocked(fi)) return null;
            return new StreamWriter(stream, Append, (Global.gbUTF8 ? Encoding.UTF8 : Encoding.Default)); 
        }

        /// <summary>
        /// Tests whether another process holds the file by opening it for reading with
        /// FileShare.None. A missing file counts as not locked. An IOException means the file is in
        /// use, so a warning box is shown and true returned. Other exceptions, such as
        /// UnauthorizedAccessException, are not caught here.
        /// </summary>
        static bool IsFileLocked(FileInfo file)
        {
            try
            {
                if (!File.Exists(file.FullName)) return false;

                using (FileStream stream = file.Open(FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    stream.Close();
                }
            }
            catch (IOException)
            {
                MessageBox.Show("Die Datei\r\n'" + file.FullName + "'\r\nist bereits geöffnet!\r\n\r\nBitte schließen Sie die Datei und versuchen " +
                    "Sie danach, den Export erneut auszuführen.", "Datei öffnen", MessageBoxButton.OK, MessageBoxImage.Warning);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Opens the MibelixADOExport dialog for the target from GetADOExportFile, using the
        /// password from Global.gfrmExport.p.GetPassword(), or an empty one when gbAutoADO is set.
        /// gbOK becomes true when the dialog returns without an exception; an exception shows a
        /// message and sets it false.
        /// </summary>
        public static void DoExportACCESS()
        {
            try
            {
                string sPWD = Global.gbAutoADO ? "" : Global.gfrmExport.p.GetPassword();
                string sFile = GetADOExportFile();

                MibelixADOExport ado = new MibelixADOExport(sPWD, sFile);
                ado.ShowDialog();
            }
            catch (System.Exception e)
            {
                MessageBox.Show("Es ist ein Fehler aufgetreten: " + System.Environment.NewLine + e.Message,
                    "Datenbank in ACCESS Format exportieren", MessageBoxButton.OK, MessageBoxImage.Error);
                Global.gbOK = false;
                return;
            }
            Global.gbOK = true;
        }

        /// <summary>
        /// Works out the .mdb target. Outside automatic mode it takes Global.gfrmExport.d.Filename.
        /// In automatic mode it takes the gc2ADOPath setting, falling back to the DBUsername
        /// setting and then to Recentdbu. A missing folder is created, and the result also becomes
        /// Global.gDateiname, with the date-time suffix when gbNameDT is set.
        /// </summary>
        static string GetADOExportFile()
        {
            string sRet = "";
            string sUser = "";

            if (!Global.gbAutoADO)
                sRet = Global.gfrmExport.d.Filename;
            else
            {
                sRet = BralaLia.GetSetting(BralaLia.mibelixSettings.gc2ADOPath);
                if (sRet == "" || sRet == null)
                {
                    sUser = BralaLia.GetSetting(BralaLia.mibelixSettings.DBUsername);
                    if (sUser == "" || sUser == null)
                        sUser = BralaLia.GetSetting(BralaLia.mibelixSettings.Recentdbu);
                    sRet = sUser;
                }
            }

            // Text without ".mdb" anywhere is taken as a folder and "//ADOExport.mdb" is appended;
            // for example, "dir" becomes "dir//ADOExport.mdb".
            if (sRet.IndexOf(".mdb") < 0)
                sRet += "//ADOExport.mdb";
            else
            {
                if (sRet.Substring(sRet.Length - 1, 1) == "\\")
                    sRet = sRet.Substring(0, sRet.Length - 1);
            }
            if (sRet.Substring(sRet.Length - 1, 1) == "\\")
                sRet = sRet + "ADOExport.mdb";

            if (!Directory.Exists(Path.GetDirectoryName(sRet)))
                Directory.CreateDirectory(Path.GetDirectoryName(sRet));

            Global.gDateiname = sRet;
            AddDTToFilename();
            return Global.gDateiname;
        }

        /// <summary>
        /// Collects an account's access data as one line of ten semicolon-joined fields: account
        /// name, number, sub-account, user ID, bank code, communication address, HBCI version,
        /// customer ID, icon and a security part. The bank row comes from BankID or, when BankID is
        /// 0, from the account's own BankID. Sicherheitsmodus 2 takes TANVerfahren as the security
        /// part. Sicherheitsmedium 1 with Sicherheitsmodus 1 or 11 takes "RDH-1" or "RDH-10"
        /// followed by the output of GetSicherheitsDatei.
        /// </summary>
        static string GetBankdata(int KontoID, int BankID)
        {
            string sRet = "";
            string sKomAdr = "";
            string sSecurity = "";
            int lSicModus = 0;

            RecordSet rs = new RecordSet();

            if (BankID == 0)
                rs = new RecordSet("Select * from BankDaten where ID = " + Global.gKonten.ItemByID(KontoID).BankID.ToString(), Global.gDB);
            else
                rs = new RecordSet("Select * from BankDaten where ID = " + BankID.ToString(), Global.gDB);

            rs.MoveFirst();
            if (!rs.EOF)
            {
                sKomAdr = rs.GetValue("Kommunikationsadresse");
                lSicModus = rs.GetLong("Sicherheitsmodus");
                if (lSicModus == 2)
                {
                    sSecurity = rs.GetValue("TANVerfahren");        // TAN
                }
                else if (rs.GetLong("Sicherheitsmedium") == 1 && (lSicModus == 1 || lSicModus == 11))
                {
                    switch (lSicModus)
                    {
                        case 1:
                            sSecurity = "RDH-1" + GetSicherheitsDatei(rs.GetValue("SicherheitsDatei")); // RDH1
                            break;
                        case 11:
                            sSecurity = "RDH-10" + GetSicherheitsDatei(rs.GetValue("SicherheitsDatei")); // RDH10
                            break;
                        default:
                            break;
                    }
                }
            }

            // No security part means an empty result. That includes a missing bank row and every
            // other combination of mode and medium.
            if (sSecurity == "") return "";

            sRet = Global.gKonten.ItemByID(KontoID).KontoName;
            sRet = sRet + ";" + Global.gKonten.ItemByID(KontoID).KontoNummer;
            sRet = sRet + ";" + Global.gKonten.ItemByID(KontoID).UnterKonto;
            // User ID and customer ID come from the bank row when it exists, otherwise from the
            // account.
            if (!rs.EOF) sRet = sRet + ";" + rs.GetValue("Benutzerkennung"); else sRet = sRet + ";" + Global.gKonten.ItemByID(KontoID).Benutzer;
            sRet = sRet + ";" + Global.gKonten.ItemByID(KontoID).BLZ_Bank;
            sRet = sRet + ";" + sKomAdr;
            sRet = sRet + ";" + Global.gKonten.ItemByID(KontoID).HBCIVersion.ToString();
            if (!rs.EOF) sRet = sRet + ";" + rs.GetValue("KundenID"); else sRet = sRet + ";" + Global.gKonten.ItemByID(KontoID).KundenID;
            sRet = sRet + ";" + Global.gKonten.ItemByID(KontoID).Icon;
            sRet = sRet + ";" + sSecurity;

            rs.Close();

            return sRet;
        }

        /// <summary>
        /// Builds ten fields in the same semicolon layout as GetBankdata: account name with slashes
        /// replaced by spaces, number, sub-account and Medien, then five empty fields and a fixed
        /// last field. Errors show a message and return an empty string.
        /// </summary>
        static string GetPayPalBankdata(int KontoID)
        {
            try
            {
                string sRet = Global.gKonten.ItemByID(KontoID).KontoName.Replace("/", " ");
                sRet = sRet + ";" + Global.gKonten.ItemByID(KontoID).KontoNummer;
                sRet = sRet + ";" + Global.gKonten.ItemByID(KontoID).UnterKonto;
                sRet = sRet + ";" + Global.gKonten.ItemByID(KontoID).Medien;
                sRet = sRet + ";";
                sRet = sRet + ";";
                sRet = sRet + ";";
                sRet = sRet + ";";
                sRet = sRet + ";";
                sRet = sRet + ";PayPal";

                return sRet;
            }
            catch (Exception e)
            {
                MessageBox.Show("Ein Fehler ist aufgetreten" + System.Environment.NewLine + e.Message, "GetPayPalBankdata",
                    MessageBoxButton.OK, MessageBoxImage.Error);
                return "";
            }
        }

        static string GetSicherheitsDatei(string sFile)
        {
            sFile = BralaLia.GetFullPath(Global.gsPathRoot, sFile);

            if (!File.Exists(sFile))
            {
                if (IsRemovableDrive(sFile))
                {
                    bool bToLoop = true;
                    while (bToLoop)
                    {
                        if (MessageBox.Show("Bitte legen Sie den Datenträger mit Ihrer Sicherheitsdatei " + sFile + " ein.", "Export",
                            MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.OK)
                        {
                            // OK checks the path again; the prompt repeats until the file is
                            // found.
                            bToLoop = !File.Exists(sFile);
                        }
                        else
                            return "";
                    }
                }
                else
                {
                    MessageBox.Show("Die Sicherheitsdatei " + sFile + " konnte nicht gefunden werden.", "Export", MessageBoxButton.OK, MessageBoxImage.Error);
                    return "";
                }
            }

            FileInfo fi = new FileInfo(sFile);
            StreamReader sr = new StreamReader(sFile, Encoding.Default);
            string sData = "@" + fi.Length.ToString() + "@";
            sData = sData + sr.ReadToEnd();
            sr.Close();

            return sData;
        }

        /// <summary>
        /// Builds the CSV text of one account's bookings in mAppline, header first, with the same
        /// split handling as ExportUmsCSV, and returns the number of lines. Open bookings, progress
        /// and cancel are not handled. On an exception mAppline is replaced by a German error text
        /// with the exception details, and the count reached so far is returned.
        /// </summary>
        static int GetUmsForApp(int KontoID)
        {
            int iCnt = 0;
            RecordSet rsBank = new RecordSet("Select * from BankDaten", Global.gDB);
            RecordSet rsKonto = new RecordSet("Select * from Konten", Global.gDB);

            string sDatExport = "";

            try
            {
                RecordSet rs = GetUmsRecordSet(KontoID, ref sDatExport);

                // An empty result returns 0 and leaves mAppline as it was.
                if (rs.RecordCount == 0) return 0;

                mAppline = Global.gfrmExport.fe.GetHeader() + System.Environment.NewLine;

                rs.MoveFirst();
                while (!rs.EOF)
                {
                    if (Global.gbUmsSplit && (rs.GetLong("EditStatus") & 2) == 2)
                    {
                        RecordSet rsZus = new RecordSet("SELECT * FROM UmsZusatz WHERE [BuchungsID] = '" + SqlText(rs.GetValue("BuchungsID")) + "' and [KontoId] = " + KontoID.ToString()
                            + " order by typ, id", Global.gDB);
                        rsZus.MoveFirst();
                        while (!rsZus.EOF)
                        {
                            if (rsZus.GetLong("Typ") == 1)
                            {
                                mAppline = mAppline + GetExportLineZusatz_CSV(rs, rsZus, KontoID) + System.Environment.NewLine;
                                iCnt++;
                            }
                            rsZus.MoveNext();
                        }
                    }
                    else
                    {
                        mAppline = mAppline + GetExportLine_CSV(rs, KontoID, rsBank, rsKonto) + System.Environment.NewLine;
                        iCnt++;
                    }
                    rs.MoveNext();
                }
            }
            catch (Exception e)
            {
                mAppline = "Beim Exportieren ist folgender Fehler aufgetreten:" + Environment.NewLine + e.ToString();
            }
            return iCnt;
        }

        /// <summary>
        /// Reads the "since last export" marker. The value stored for the current user under the
        /// account number is the default, and a Daten row of type DDLetzterExport whose BankID
        /// equals the account ID overrides it. The record set is disposed in every case, and
        /// exceptions reach the caller.
        /// </summary>
        static string GetLastExportDate(int KontoID)
        {
            string sRet;
            sRet = Global.Serializer.CurUser.Exports.GetLastExport(Global.gKonten.ItemByID(KontoID).KontoNummer);
            RecordSet rs = new RecordSet("Select * from Daten where Typ = " + ((int)MibelixProcs.xDatum.DDLetzterExport).ToString()
                + " and BankID = " + KontoID.ToString(), Global.gDB);
            try
            {
                rs.MoveFirst();
                if (!rs.EOF)
                {
                    sRet = rs.GetValue("Daten");
                }
            }
            finally
            { if (rs != null) rs.Dispose(); }

            return sRet;
        }

        /// <summary>
        /// Stores the marker in the Daten row for this account, creating the row when it is missing
        /// with ID set to the current maximum plus 1; with a highest ID of 41, the new row gets 42.
        /// The value stored for the current user, read first by GetLastExportDate, is not changed
        /// here.
        /// </summary>
        static void SetLastExportDate(int KontoID, string sDatExport)
        {
            RecordSet rs = new RecordSet("Select * from Daten where Typ = " + ((int)MibelixProcs.xDatum.DDLetzterExport).ToString()
                                        + " and BankID = " + KontoID.ToString(), Global.gDB);
            try
            {
                rs.MoveFirst();
                if (rs.EOF)
                {
                    int iID = Global.gDB.GetMax("ID", "Daten") + 1;

                    rs.AddNew();
                    rs.SetLong("Typ", (int)MibelixProcs.xDatum.DDLetzterExport);
                    rs.SetLong("ID", iID);
                    rs.SetLong("BankID", KontoID);
                }
                rs.SetValue("Daten", sDatExport);
                rs.Update();
            }
            finally
            { if (rs != null) rs.Dispose(); }
        }

        /// <summary>
        /// Recognises the file-in-use error by a fragment of its German message text, shows a
        /// tailored message, sets Global.gbFileOpen and returns true. Any other exception clears
        /// gbFileOpen and returns false without a message. The test compares message text, so it
        /// depends on the language of the exception message.
        /// </summary>
        static bool CheckFileOpen(Exception exp, string sFile, string sCaption)
        {
            if (exp.Message.IndexOf("zugreifen, da sie von einem anderen Prozess verwendet wird") > 0)
            {
                MessageBox.Show("Auf die Datei '" + sFile + "' kann nicht zugegriffen werden, da sie von einem anderen Prozess verwendet wird." +
                    Environment.NewLine + Environment.NewLine +
                    "Bitte schließen Sie die Datei und versuchen Sie den Export erneut.", sCaption, MessageBoxButton.OK, MessageBoxImage.Error);
                Global.gbFileOpen = true;
                return true;
            }
            else
            {
                Global.gbFileOpen = false;
                return false;
            }
        }

        /// <summary>
        /// Makes sure the folder of Global.gDateiname exists, offering to create it. It returns
        /// false only when the user declines.
        /// </summary>
        static bool DirectoryExists()
        {
            try
            {
                string sPath = Path.GetDirectoryName(Global.gDateiname);
                if (!Directory.Exists(sPath))
                {
                    if (MessageBox.Show("Der Export-Pfad " + sPath + " existiert nicht! Soll dieses Verzeichnis angelegt werden?",
                        "Export", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        Directory.CreateDirectory(sPath);
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch (System.Exception e)
            {
                MessageBox.Show("Ein Fehler ist aufgetreten: " + System.Environment.NewLine + ">" + Global.gDateiname + "<" + System.Environment.NewLine + e.Message,
                    "Export", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            return true;
        }

        /// <summary>
        /// Compares the first two characters of the path, e.g. "E:", with each drive's name minus
        /// its trailing backslash, ignoring case, and returns true only for a removable drive.
        /// Paths shorter than two characters, and paths that match no drive name, give false.
        /// </summary>
        static bool IsRemovableDrive(string sDrive)
        {
            if (sDrive.Length < 2) return false;
            string d = sDrive.Substring(0, 2);

            DriveInfo[] drive = DriveInfo.GetDrives();
            foreach (DriveInfo dr in drive)
            {
                if (string.Equals(dr.Name.TrimEnd('\\'), d, StringComparison.OrdinalIgnoreCase) && dr.DriveType == DriveType.Removable)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true when the target does not exist, or when the user answers Yes, in which case
        /// the file is deleted first. No and Cancel both return false.
        /// </summary>
        static bool AskOverwriteFile()
        {
            if (File.Exists(Global.gDateiname))
            {
                string sMessageboxText = "";
                if (Global.gDateiname.Length > 50)
                    sMessageboxText = Path.GetFileName(Global.gDateiname);
                else
                    sMessageboxText = Global.gDateiname;

                if (MessageBox.Show("Die Datei " + sMessageboxText + " existiert bereits!" + Environment.NewLine +
                    "Soll Sie überschrieben werden?", "Export", MessageBoxButton.YesNoCancel, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    File.Delete(Global.gDateiname);
                else
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Reorders a yyyyMMdd date for QIF: day.month.year when gbQIFFormat is set, month.day.year
        /// otherwise; "YYYYMMDD" becomes "DD.MM.YYYY" or "MM.DD.YYYY". The day is everything from
        /// index 6 on, and input shorter than 6 characters throws.
        /// </summary>
        public static string GetQIFDate(string sDate)
        {
            string tag = sDate.Substring(6);
            string monat = sDate.Substring(4, 2);
            string jahr = sDate.Substring(0, 4);

            if (Global.gbQIFFormat)
                return tag + "." + monat + "." + jahr;
            else
                return monat + "." + tag + "." + jahr;
        }
        /// <summary>
        /// Maps a transaction code to a German category text. Specific codes are tested before the
        /// ranges they fall in, so the order of the checks matters. For example, 19 gives
        /// "Überweisungsauftrag" before the 1 to 99 range is reached, and 6 falls through to
        /// "Inlandszahlungsverkehr". 206 gives "Auslandsüberweisung" before the 200 to 225 range.
        /// Codes in no branch, such as 0, 250, 550, 750 or 900, give an empty string.
        /// </summary>
        public static string GetGVCodeAsText(long GVCode)
        {
            string sRet = "";
            if (GVCode == 4 || GVCode == 5) sRet = "Lastschrift"; 
            else if (GVCode == 8) sRet = "Dauerauftrag Belastung"; 
            else if (GVCode == 7) sRet = "Retouren"; 
            else if (GVCode > 17 && GVCode < 21) sRet = "Überweisungsauftrag"; 
            else if (GVCode == 51) sRet = "Überweisungsgutschrift";
            else if (GVCode == 52) sRet = "Dauerauftragsgutschrift";
            else if (GVCode == 53) sRet = "Lohn/Gehalt/Rente";
            else if (GVCode == 54) sRet = "Vermögenswirksame Leistungen";
            else if (GVCode == 70) sRet = "Scheckeinreichung";
            else if (GVCode == 71) sRet = "Lastschrifteinreichung"; 
            else if (GVCode == 76) sRet = "Telefonauftrag";
            else if (GVCode == 81) sRet = "Vergütung";
            else if (GVCode == 82) sRet = "Einzahlungen";
            else if (GVCode == 83) sRet = "Auszahlung";
            else if (GVCode > 0 && GVCode < 100) sRet = "Inlandszahlungsverkehr"; 
            else if (GVCode > 99 && GVCode < 200) sRet = "SEPA-Zahlungsverkehr";
            else if (GVCode == 206) sRet = "Auslandsüberweisung";
            else if (GVCode > 199 && GVCode < 226) sRet = "Auslandszahlungsverkehr"; 
            else if (GVCode > 299 && GVCode < 400) sRet = "Wertpapiergeschäft"; 
            else if (GVCode > 399 && GVCode < 500) sRet = "Devisengeschäft"; 
            else if (GVCode > 599 && GVCode < 700) sRet = "Kreditgeschäft"; 
            else if (GVCode == 805) sRet = "Abschluss";
            else if (GVCode == 809) sRet = "Provisionen";
            else if (GVCode == 813) sRet = "Disagio";
            else if (GVCode == 814) sRet = "Zinsen";
            else if (GVCode == 818) sRet = "Abbuchung";
            else if (GVCode == 820) sRet = "Übertrag";
            else if (GVCode > 799 && GVCode < 900) sRet = "Sonstige"; 

            return sRet;
        }

        /// <summary>
        /// Text built by GetUmsForApp; it holds either the CSV lines or an error text.
        /// </summary>
        private static string mAppline = "";
        /// <summary>
        /// Reset to 1 by DoExportUms and DoExportUmsMitID before any writer runs.
        /// </summary>
        static int mZeile = 1;
        /// <summary>
        /// Column letters a to z for the range addresses in FormatExcelExport. Index i stands for
        /// column i + 1, so only the first 26 columns have a letter.
        /// </summary>
        static string[] sRange = { "a", "b", "c", "d", "e", "f", "g", "h", "i", "j", "k", "l", "m", "n", "o", "p", "q", "r", "s", "t", "u", "v", "w", "x", "y", "z" };
    }
}
