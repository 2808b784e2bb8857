/*
 * Exports the bookings in rs for one account to Excel, one worksheet row per booking. Bank and
 * account details come from BankDaten and Konten, and split lines come from UmsZusatz. Progress
 * goes to Global.SetProgress, and the loop checks Global.gbCancel after each booking. The shared
 * row counter mZeile carries over between calls, and success is reported through gbOK, gAnzExports
 * and gAnzExportFiles.
 */
using System;
using System.IO;
using Mibelix.Banco.Db;
using Excel = Microsoft.Office.Interop.Excel;

namespace Mibelix.Banco.Export
{
    public static partial class Export
    {
        /// <summary>
        /// Excel export over COM. iRun 0 or multi-file mode starts a new workbook with a header row;
        /// otherwise the workbook in gDateiname is opened again and the bookings go below the rows
        /// written so far (mZeile), or onto a new worksheet with its own header when gbMultiWorksheet
        /// is set. Rows use the same field order as the CSV line.
        /// </summary>
        static void ExportUmsExcel(RecordSet rs, int iRun, int iKontoID)
        {
            int j = 0;
            int iAnz = 0;

            RecordSet rsBank = new RecordSet("Select * from BankDaten", Global.gDB);
            RecordSet rsKonto = new RecordSet("Select * from Konten", Global.gDB);
            Excel.Application xlApp = null;
            Excel.Workbook xlWorkBook = null;
            Excel.Worksheet xlWorkSheet = null;
            string sHeader = "";

            try
            {
                rs.MoveFirst();
                // An empty set returns before Excel is started; the finally block then finds xlApp
                // null.
                if ((iAnz = rs.RecordCount) == 0) return;

                FillKostenstellen();
                sHeader = Global.gfrmExport.fe.GetHeader();

                xlApp = new Excel.Application();
                // Stops Excel from asking before SaveAs overwrites an existing file.
                xlApp.DisplayAlerts = false;

                // A new workbook is also created when the file to append to does not exist yet.
                if (iRun == 0 || Global.gbMultiDatei || !File.Exists(Global.gDateiname))
                {
                    xlWorkBook = xlApp.Workbooks.Add();
                    xlWorkSheet = (Excel.Worksheet)xlWorkBook.Worksheets[1];
                    // The header takes row 1. Because each write pre-increments mZeile, the first
                    // booking lands in row 2.
                    mZeile = 1;
                    WriteExcelHeader(xlWorkSheet, sHeader);
                }
                else
                {
                    xlWorkBook = xlApp.Workbooks.Open(Global.gDateiname);
                    if (Global.gbMultiWorksheet)
                    {
                        // The new worksheet is placed after the current last one.
                        xlWorkSheet = (Excel.Worksheet)xlWorkBook.Worksheets.Add(After: xlWorkBook.Worksheets[xlWorkBook.Worksheets.Count]);
                        mZeile = 1;
                        WriteExcelHeader(xlWorkSheet, sHeader);
                    }
                    else
                        xlWorkSheet = (Excel.Worksheet)xlWorkBook.Worksheets[xlWorkBook.Worksheets.Count];
                }

                while (!rs.EOF)
                {
                    // Split bookings are replaced by their split lines, as in the CSV export.
                    if (Global.gbUmsSplit && (rs.GetLong("EditStatus") & 2) == 2)
                    {
                        RecordSet rsZus = new RecordSet("SELECT * FROM UmsZusatz WHERE [BuchungsID] = '" + SqlText(rs.GetValue("BuchungsID")) + "' and [KontoId] = " + iKontoID.ToString()
                            + " order by typ, id", Global.gDB);
                        rsZus.MoveFirst();
                        while (!rsZus.EOF)
                        {
                            if (rsZus.GetLong("Typ") == 1)
                            {
                                WriteExcelLineZusatz(xlWorkSheet, rs, rsZus, iKontoID, ++mZeile);
                                Global.gAnzExports++;
                            }
                            rsZus.MoveNext();
                        }
                    }
                    else
                    {
                        WriteExcelLine(xlWorkSheet, rs, iKontoID, rsBank, rsKonto, ++mZeile);
                        Global.gAnzExports++;
                    }
                    // Integer percentage of handled bookings, for example 3 of 12 gives 25.
                    Global.SetProgress((j = j + 1) * 100 / iAnz, Global.gDateiname);

                    // After a cancel, the rows written so far are still formatted and saved.
                    if (Global.gbCancel)
                    {
                        break;
                    }
                    rs.MoveNext();
                }

                // mZeile is the last row written, so with a header and 5 bookings it is 6 and 5 is
                // passed.
                FormatExcelExport(xlWorkSheet, sHeader, mZeile - 1, "EUR");

                rsBank.Close();
                rsKonto.Close();

                xlWorkBook.SaveAs(Global.gDateiname);
                xlWorkBook.Close();
                // Setting this to null keeps the catch block from closing the workbook a second
                // time.
                xlWorkBook = null;

                Global.gbOK = true;
                // Files are counted only in multi-file mode, where each call writes its own
                // workbook.
                if (Global.gbMultiDatei) Global.gAnzExportFiles++;
            }
            catch (Exception e)
            {
                // Closes without saving, so a failed run leaves the file on disk as it was.
                if (xlWorkBook != null) xlWorkBook.Close(false);
                CheckFileOpen(e, Global.gDateiname, "Umsätze exportieren");
            }
            finally
            {
                // Quitting here ends the Excel instance after success, error or cancel.
                if (xlApp != null) xlApp.Quit();
            }
        }
    }
}
