/*
 * Builds the result table for one evaluation of booking data, chosen by the variant, account
 * selection, interval size and date range held in Global.gAusw. DoAuswertung shows an optional
 * progress window and creates a fresh AuswDataTable. It then dispatches to one DoAuswertung*
 * method. Most of these methods walk the date range interval by interval with GetIntervals and
 * GetNextInterval, reopen the shared recordsets Global.rsUms and Global.rsZus for each interval,
 * convert amounts with GetUmrechnungKurs, and add rows of cells that carry their SQL and filter
 * text before calling the table's summary methods. All state is static and shared: prg and
 * dLastProgress throttle progress output, bFirstInterval must be reset before the first
 * GetNextInterval of a run, and every loop polls Global.Cancel, which the progress window's Cancel
 * event sets.
 */
using System;
using System.Data;
using System.Collections.Generic;

using Mibelix.Banco.Procs;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;

namespace Mibelix.Banco.Auswertung
{
    /// <summary>
    /// Everything here is static, so one evaluation runs at a time. The per-run fields are reset
    /// only at the start of DoAuswertung, so the other methods depend on DoAuswertung having been
    /// entered first.
    /// </summary>
    public static class Berechnung
    {
        /// <summary>
        /// Threshold for SetProgress: a value is shown only when it is at or above this number, and
        /// each shown value raises the threshold by 10. It is set back to 0 whenever a new progress
        /// window is created.
        /// </summary>
        private static double dLastProgress = 0.0;
        /// <summary>
        /// Progress window for the current run. It is null in budget mode or when
        /// Global.ShowProgress is off, and SetProgress then does nothing.
        /// </summary>
        private static Mibelix.Banco.Option.MibelixProgress prg;
        /// <summary>
        /// True until the first GetNextInterval call of a run. Only the month branch of
        /// GetNextInterval reads it, to give the first interval its special start when the form's
        /// rbVon option is checked.
        /// </summary>
        private static bool bFirstInterval = true;
        /// <summary>
        /// Copy of DoAuswertung's reload argument. The "no data" branches use it to pick which of
        /// their two messages to show.
        /// </summary>
        private static bool mReload = false;
        /// <summary>
        /// Rates collected by DoAuswertungKatVergleich for accounts whose currency is set and not
        /// EUR, kept by index in parallel with iUmrechKIds.
        /// </summary>
        private static List<double> dUmrechListe = new List<double>();
        private static List<int> iUmrechKIds = new List<int>();

        /// <summary>
        /// Returns true only when the selected variant produced data; everything else is read from
        /// Global.gAusw. On an exception the wait cursor and the progress window are cleared and
        /// false is returned, with an error box unless the exception text matches one of two
        /// fragments.
        /// </summary>
        public static bool DoAuswertung(bool reload = false)
        {
            mReload = reload;
            // Stays false for any Variante that has no case in the switch, so such a run counts as
            // an empty result.
            bool bAusw = false;
            AuswDataTable clsData;

            try
            {
                // Reset before any DoAuswertung* method calls GetNextInterval. Otherwise the first
                // month interval of this run would not get its special start when the rbVon option
                // is checked.
                bFirstInterval = true;
                // Budget mode never shows a window. In that case prg is nulled so that no window
                // from an earlier run receives progress updates.
                if (Global.gbBudget == false && Global.ShowProgress == true)
                {
                    prg = new MibelixProgress();
                    dLastProgress = 0;
                    prg.MinWidth = 400;
                    try
                    {
                        // If Show throws, the window is closed and recreated once. A second
                        // failure is not caught here and falls through to the outer catch.
                        prg.Show("Auswertung", "Ergebnis berechnen", false);
                    }
                    catch (Exception)
                    {
                        prg.Close();
                        prg = null;
                        prg = new MibelixProgress();
                        prg.MinWidth = 400;
                        prg.Show("Auswertung", "Ergebnis berechnen", false);
                    }
                    // The handler only sets Global.Cancel. The computation loops poll that flag
                    // and leave through DoCancel.
                    prg.Cancel += new MibelixProgress.CancelEventHandler(CancelAuswertung);
                }
                else
                {
                    prg = null;
                }

                // Wait cursor for the whole computation. Both the normal exit and the catch block
                // set it back to null.
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

                clsData = new AuswDataTable();
                // The new, still empty table is published before the computation, so gAusw.cData
                // never refers to the previous result while the run is working.
                Global.gAusw.cData = clsData;
                // Set to true for every run. DoAuswertungKatUmsaetze and DoAuswertungEmpfUmsaetze
                // turn it off again.
                Global.SaveSQL = true;
                switch (Global.gAusw.Variante)
                {
                    case Global.eVariante.Ein:
                        // EinzelKto selects the per-account variant, which writes one row per
                        // account instead of one total row.
                        if (Global.gAusw.EinzelKto == false)
                            bAusw = DoAuswertungEin(Global.gAusw, clsData, Global.gAusw.Darstellung, Global.gAusw.dVon, Global.gAusw.dBis);
                        else
                            bAusw = DoAuswertungEinKonten(Global.gAusw, clsData, Global.gAusw.Darstellung, Global.gAusw.dVon, Global.gAusw.dBis);
                        break;
                    case Global.eVariante.Aus:
                        if (Global.gAusw.EinzelKto == false)
                            bAusw = DoAuswertungAus(Global.gAusw, clsData, Global.gAusw.Darstellung, Global.gAusw.dVon, Global.gAusw.dBis);
                        else
                            bAusw = DoAuswertungAusKonten(Global.gAusw, clsData, Global.gAusw.Darstellung, Global.gAusw.dVon, Global.gAusw.dBis);
                        break;
                    case Global.eVariante.EinAus:
                        if (Global.gAusw.EinzelKto == false)
                            bAusw = DoAuswertungEinAus(Global.gAusw, clsData, Global.gAusw.Darstellung, Global.gAusw.dVon, Global.gAusw.dBis);
                        else
                            bAusw = DoAuswertungEinAusKonten(Global.gAusw, clsData, Global.gAusw.Darstellung, Global.gAusw.dVon, Global.gAusw.dBis);
                        break;
                    case Global.eVariante.Kontostand:
                        bAusw = DoAuswertungKontostand(Global.gAusw, clsData, Global.gAusw.Darstellung, Global.gAusw.dVon, Global.gAusw.dBis);
                        break;
                    case Global.eVariante.KategorieVergleich:
                        bAusw = DoAuswertungKatVergleich(Global.gAusw, clsData, Global.gAusw.Darstellung, Global.gAusw.dVon, Global.gAusw.dBis);
                        break;
                    case Global.eVariante.KategorieUmsätze:
                        bAusw = DoAuswertungKatUmsaetze(Global.gAusw, clsData, Global.gAusw.Darstellung, Global.gAusw.dVon, Global.gAusw.dBis);
                        break;
                    case Global.eVariante.EmpfängerVergleich:
                        bAusw = DoAuswertungEmpfVergleich(Global.gAusw, clsData, Global.gAusw.Darstellung, Global.gAusw.dVon, Global.gAusw.dBis);
                        break;
                    case Global.eVariante.EmpfängerUmsätze:
                        bAusw = DoAuswertungEmpfUmsaetze(Global.gAusw, clsData, Global.gAusw.Darstellung, Global.gAusw.dVon, Global.gAusw.dBis);
                        break;
                }
                // The window is closed before the result is stored, whether or not the variant
                // returned data.
                if (prg != null)
                    prg.Close();
                if (bAusw)
                {
                    // The variant strings are copied from Global only on success. After a failed
                    // or cancelled run the earlier strings stay in gAusw.
                    Global.gAusw.cData = clsData;
                    Global.gAusw.VariantenString = Global.VariantenString;
                    Global.gAusw.VariantenInfoString = Global.VariantenInfoString;
                }
                // IsDirty follows the result, so a cancelled or empty run leaves it false.
                Global.gAusw.IsDirty = bAusw;
                // The shared recordsets are closed after every completed run. State() greater than
                // 0 is treated as open, and only then is Close called.
                if (Global.rsUms != null && Global.rsUms.State() > 0)
                    Global.rsUms.Close();
                if (Global.rsZus != null && Global.rsZus.State() > 0)
                    Global.rsZus.Close();
                System.Windows.Input.Mouse.OverrideCursor = null;
                return bAusw;
            }
            catch (Exception eErr)
            {
                System.Windows.Input.Mouse.OverrideCursor = null;
                if (prg != null)
                    prg.Close();
                // Exceptions whose text contains either fragment return false without an error
                // box. All others are shown with the full exception text and the variant name.
                if (eErr.ToString().IndexOf("Auf das verworfene Objekt") > -1)
                    return false;
                if (eErr.ToString().IndexOf("System.ObjectDisposeException") > -1)
                    return false;
                System.Windows.Forms.MessageBox.Show("Ein Fehler ist aufgetreten:" + Environment.NewLine + eErr.ToString(), "Auswertung: " + Global.gAusw.Variante.ToString(), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
            }
            // Reached only from the catch block after the error box has been shown, so bAusw still
            // holds its value from before the exception.
            return bAusw;
        }

        /// <summary>
        /// Totals income for each interval and writes two rows: a header of period labels and one
        /// "Einnahmen" row holding one income sum per interval. Each cell keeps its interval query
        /// and a filter that selects amounts whose text does not start with a minus sign.
        /// </summary>
        private static bool DoAuswertungEin(AuswData cls, AuswDataTable clsD, int iInterval, DateTime vonStart, DateTime bisEnde)
        {
            DateTime d1, d2, dTmp1, dTmp2;
            DateTime StartDate = vonStart;
            d1 = vonStart;
            d2 = DateTime.Now;
            dTmp1 = vonStart;
            int iInd = 0;
            // Number of columns. For example, a month display from 15 Nov 2023 to 10 Feb 2024
            // gives 4 (see GetIntervals).
            int iIntervals = GetIntervals(vonStart, bisEnde, iInterval);
            int iCounter = 0;
            bool bvon = true;
            string sSQL = "";
            double Ein = 0;
            double Aus = 0;
            int ij = 0;

            // Gesamte Einnahmen des Zeitraums
            Global.gAusw.Titel = "Gesamte Einnahmen";
            AuswDataRow aRowE = new AuswDataRow();
            AuswDataRow aRowA = new AuswDataRow();
            aRowE.Add(new AuswDataCell(ij, "Ein", 0, false, ""));
            // Column 0 holds the row label, so the interval cells start at index 1. The header row
            // adds each period label with the same index as the matching value cell.
            aRowA.Add(new AuswDataCell(ij++, "Einnahmen", 0, false, true));
            sSQL = SQL.MakeSelectString(Global.gAusw.KontoID, vonStart, bisEnde);
            if (!Global.gAusw.Umbuchung)
                sSQL = SQL.MakeSelectString_Umbuchung(sSQL);
            if (Global.rsUms != null && Global.rsUms.State() > 0)
                Global.rsUms.Close();
            Global.rsUms = new RecordSet(sSQL, Global.gDB);
            // The first call makes d1 to d2 the first interval and moves dTmp1 to the day after
            // it. Each later call in the loop moves on from dTmp1.
            GetNextInterval(ref d1, ref d2, ref dTmp1, bisEnde, iInterval);
            while (bvon)
            {
                // Cancel is checked before each interval. DoCancel returns false, so the partly
                // built rows are never added to clsD.
                if (Global.Cancel)
                    return DoCancel();
                // ij already counts the label column, so with 12 intervals the first call passes
                // 1*100/12 = 8 in integer arithmetic.
                SetProgress(((ij * 100) / iIntervals), "Ergebnis berechnen");
                aRowE.Add(new AuswDataCell(ij, Global.Zeitabschnitt(d1, iInterval), 0, false, true));
                sSQL = SQL.MakeSelectString(Global.gAusw.KontoID, d1, d2);
                // If transfers are not wanted, the interval query is passed through
                // MakeSelectString_Umbuchung before it is opened.
                if (!Global.gAusw.Umbuchung)
                    sSQL = SQL.MakeSelectString_Umbuchung(sSQL);
                if (Global.rsUms != null && Global.rsUms.State() > 0)
                    Global.rsUms.Close();
                Global.rsUms = new RecordSet(sSQL, Global.gDB);
                // BerechneSumme reads the whole rsUms just opened and returns separate income and
                // expense totals. This row uses only Ein.
                BerechneSumme(ref Ein, ref Aus);
                AuswDataCell sCel = new AuswDataCell(ij++, "", Ein, true, false, "");
                sCel.SQL = sSQL;
                sCel.Filter = "Betrag not like '-%'";
                aRowA.Add(sCel);
                iCounter++;
                // The loop ends after iIntervals cells even if GetNextInterval would go on, so
                // each row has exactly one cell per counted interval at most.
                if (iCounter >= iIntervals) break;
                bvon = GetNextInterval(ref d1, ref d2, ref dTmp1, bisEnde, iInterval);
            }
            clsD.Add(aRowE);
            clsD.Add(aRowA);
            // The header row and the value row are both added before SummeHorizontal runs on the
            // table.
            clsD.SummeHorizontal();
            return true;
        }

        /// <summary>
        /// Per-account form of the income total: one row per account, each with one income sum per
        /// interval, and a single header row inserted on top once all accounts are done.
        /// </summary>
        private static bool DoAuswertungEinKonten(AuswData cls, AuswDataTable clsD, int iInterval, DateTime vonStart, DateTime bisEnde)
        {
            DateTime d1, d2, dTmp1, dTmp2;
            DateTime StartDate = vonStart;
            d1 = vonStart;
            d2 = DateTime.Now;
            dTmp1 = vonStart;

            int iIntervals = GetIntervals(vonStart, bisEnde, iInterval);
            int iCounter = 0;
            bool bvon = true;
            int iInd = 0;
            int im = 0;
            int ikonten = 0;
            string sSQL = "";
            double Ein = 0;
            double Aus = 0;
            int ij = 0, ict = 0, ilast = 0;
            // A positive gAusw.KontoID limits the run to one pass, which uses KontoGet(0).
            // Otherwise every entry of gAusw.Konten gets a row.
            if (Global.gAusw.KontoID > 0)
                ilast = 1;
            else
                ilast = Global.gAusw.Konten.Count;


            Global.gAusw.Titel = "Gesamte Einnahmen";
            AuswDataRow aRowE = new AuswDataRow();
            AuswDataRow aRow = new AuswDataRow();
            aRowE.Add(new AuswDataCell(ij, "Ein", 0, false, true, ""));
            // Total number of steps for the progress bar. im counts one step per interval cell
            // across all accounts, so it ends near ict.
            ict = ilast * iIntervals;
            while (ikonten < ilast)
            {
                iCounter = 0;
                if (Global.Cancel)
                    return DoCancel();
                SetProgress(((im * 100) / ict), "Ergebnis berechnen");
                aRow = new AuswDataRow();
                // The interval cursor restarts at vonStart for every account, so every account row
                // covers the same periods in the same columns.
                d1 = vonStart;
                dTmp1 = vonStart;
                d2 = DateTime.Now;
                GetNextInterval(ref d1, ref d2, ref dTmp1, bisEnde, iInterval);
                ij = 0;
                iInd = Global.gAusw.KontoGet(ikonten).KontoID;
                // The label cell and the row carry the account ID in RowData, and every value cell
                // of the row carries it too.
                aRow.Add(new AuswDataCell(ij++, Global.gAusw.KontoGet(ikonten).Kontoname, 0, false, true, "", iInd));
                aRow.RowData = iInd;
                bvon = true;
                while (bvon)
                {
                    if (Global.Cancel)
                        return DoCancel();
                    SetProgress(((im++ * 100) / ict), "Ergebnis berechnen");
                    // Period labels are added only while the first account is being processed, so
                    // the header gets one label per interval and no duplicates.
                    if (ikonten < 1)
                        aRowE.Add(new AuswDataCell(ij, Global.Zeitabschnitt(d1, iInterval), 0, false, false));
                    // The query is built for this account's ID instead of gAusw.KontoID, so each
                    // cell holds only that account's bookings.
                    sSQL = SQL.MakeSelectString(iInd, d1, d2);
                    if (!Global.gAusw.Umbuchung)
                        sSQL = SQL.MakeSelectString_Umbuchung(sSQL);
                    if (Global.rsUms != null && Global.rsUms.State() > 0)
                        Global.rsUms.Close();
                    Global.rsUms = new RecordSet(sSQL, Global.gDB);
                    BerechneSumme(ref Ein, ref Aus);
                    AuswDataCell sCel = new AuswDataCell(ij++, "", Ein, true, false, sSQL, iInd);
                    sCel.Filter = "Betrag not like '-%'";
                    sCel.RowData = iInd;
                    aRow.Add(sCel);
                    iCounter++;
                    if (iCounter >= iIntervals) break;
                    bvon = GetNextInterval(ref d1, ref d2, ref dTmp1, bisEnde, iInterval);
                }
                iCounter = 0;
                ikonten++;
                clsD.Add(aRow);
            }
            // The header is inserted at index 0 after all account rows exist, which moves every
            // account row down by one.
            clsD.Insert(0, aRowE);
            clsD.SummeHorizontal();
            // An empty row is appended before SummeVertical is called with these arguments; the
            // order of these calls is kept as written.
            clsD.AddEmptyRow();
            clsD.SummeVertical(-1, false, 1, true, true, 0);
            return true;
        }

        /// <summary>
        /// Same layout as DoAuswertungEin, but each cell holds the interval's expense total, which
        /// is the sum of negative amounts and so is zero or negative. The cell filter selects
        /// amounts whose text starts with a minus sign.
        /// </summary>
        private static bool DoAuswertungAus(AuswData cls, AuswDataTable clsD, int iInterval, DateTime vonStart, DateTime bisEnde)
        {
            DateTime d1, d2, dTmp1, dTmp2;
            DateTime StartDate = vonStart;
            d1 = vonStart;
            d2 = DateTime.Now;
            dTmp1 = vonStart;
            int iInd = 0;
            int iIntervals = GetIntervals(vonStart, bisEnde, iInterval);
            int iCounter = 0;
            bool bvon = true;
            string sSQL = "";
            double Ein = 0;
            double Aus = 0;
            int ij = 0;

            // Gesamte Ausgaben des Zeitraums
            Global.gAusw.Titel = "Gesamte Ausgaben";
            AuswDataRow aRowE = new AuswDataRow();
            AuswDataRow aRowA = new AuswDataRow();
            aRowE.Add(new AuswDataCell(ij, "Aus", 0, false, ""));
            aRowA.Add(new AuswDataCell(ij++, "Ausgaben", 0, false, true));
            // Unlike the income variant, no query over the whole range is opened before the loop.
            // The first interval query is the first recordset used.
            GetNextInterval(ref d1, ref d2, ref dTmp1, bisEnde, iInterval);
            while (bvon)
            {
                if (Global.Cancel)
                    return DoCancel();
                SetProgress(((ij * 100) / iIntervals), "Ergebnis berechnen");
                aRowE.Add(new AuswDataCell(ij, Global.Zeitabschnitt(d1, iInterval), 0, false, true));
                sSQL = SQL.MakeSelectString(Global.gAusw.KontoID, d1, d2);
                if (!Global.gAusw.Umbuchung)
                    sSQL = SQL.MakeSelectString_Umbuchung(sSQL);
                if (Global.rsUms != null && Global.rsUms.State() > 0)
                    Global.rsUms.Close();
                Global.rsUms = new RecordSet(sSQL, Global.gDB);
                // Ein is computed too, but only Aus goes into the row.
                BerechneSumme(ref Ein, ref Aus);
                    AuswDataCell sCel = new AuswDataCell(ij++, "", Aus, true, false, "");
                    sCel.SQL = sSQL;
                    sCel.Filter = "Betrag like '-%'";
                    aRowA.Add(sCel);

                iCounter++;
                if (iCounter >= iIntervals) break;
                bvon = GetNextInterval(ref d1, ref d2, ref dTmp1, bisEnde, iInterval);
            }
            clsD.Add(aRowE);
            clsD.Add(aRowA);
            clsD.SummeHorizontal();
            return true;
        }
        /// <summary>
        /// Per-account expense rows. The flow matches DoAuswertungEinKonten: the cursor restarts
        /// per account, labels come from the first account, and the header is inserted at row 0 at
        /// the end.
        /// </summary>
        private static bool DoAuswertungAusKonten(AuswData cls, AuswDataTable clsD, int iInterval, DateTime vonStart, DateTime bisEnde)
        {
            DateTime d1, d2, dTmp1, dTmp2;
            DateTime StartDate = vonStart;
            d1 = vonStart;
            d2 = DateTime.Now;
            dTmp1 = vonStart;

            int iIntervals = GetIntervals(vonStart, bisEnde, iInterval);
            int iCounter = 0;
            bool bvon = true;
            int iInd = 0;
            int im = 0;
            int ikonten = 0;
            string sSQL = "";
            double Ein = 0;
            double Aus = 0;
            int ij = 0, ict = 0, ilast = 0;

            if (Global.gAusw.KontoID > 0)
                ilast = 1;
            else
                ilast = Global.gAusw.Konten.Count;

            Global.gAusw.Titel = "Gesamte Ausgaben";
            AuswDataRow aRowE = new AuswDataRow();
            AuswDataRow aRow = new AuswDataRow();
            aRowE.Add(new AuswDataCell(ij, "Aus", 0, false, ""));

            // Progress steps are accounts times intervals. For example, 3 accounts and 12 months
            // give 36, and the first interval of the second account shows 12*100/36 = 33.
            ict = ilast * iIntervals;
            while (ikonten < ilast)
            {
                iCounter = 0;
                if (Global.Cancel)
                    return DoCancel();
                SetProgress(((im * 100) / ict), "Ergebnis berechnen");
                aRow = new AuswDataRow();
                d1 = vonStart;
                dTmp1 = vonStart;
                d2 = DateTime.Now;
                GetNextInterval(ref d1, ref d2, ref dTmp1, bisEnde, iInterval);
                ij = 0;
                iInd = Global.gAusw.KontoGet(ikonten).KontoID;
                aRow.Add(new AuswDataCell(ij++, Global.gAusw.KontoGet(ikonten).Kontoname, 0, false, true, "", iInd));
                aRow.RowData = iInd;
                bvon = true;
                while (bvon)
                {
                    if (Global.Cancel)
                        return DoCancel();
                    SetProgress(((im++ * 100) / ict), "Ergebnis berechnen");
                    if (ikonten < 1)
                        aRowE.Add(new AuswDataCell(ij, Global.Zeitabschnitt(d1, iInterval), 0, false, true));
                    sSQL = SQL.MakeSelectString(iInd, d1, d2);
                    if (!Global.gAusw.Umbuchung)
                        sSQL = SQL.MakeSelectString_Umbuchung(sSQL);
                    if (Global.rsUms != null && Global.rsUms.State() > 0)
                        Global.rsUms.Close();
                    Global.rsUms = new RecordSet(sSQL, Global.gDB);
                    BerechneSumme(ref Ein, ref Aus);
                    // The account ID is passed to the cell's constructor, and the row's RowData is
                    // also set, so each drill-down cell is tied to its account.
                    AuswDataCell sCel = new AuswDataCell(ij++, "", Aus, true, false, "",iInd);
                    sCel.SQL = sSQL;
                   sCel.Filter = "Betrag like '-%'";
                    aRow.Add(sCel);

                    iCounter++;
                    if (iCounter >= iIntervals) break;
                    bvon = GetNextInterval(ref d1, ref d2, ref dTmp1, bisEnde, iInterval);
                }
                iCounter = 0;
                ikonten++;
                clsD.Add(aRow);
            }
            clsD.Insert(0, aRowE);
            clsD.SummeHorizontal();
            clsD.AddEmptyRow();
            clsD.SummeVertical(-1, false, 1, true, true, 0);
            return true;
        }

        /// <summary>
        /// Writes income and expenses side by side: a header, an "Einnahmen" row and an "Ausgaben"
        /// row, filled from one BerechneSumme call per interval.
        /// </summary>
        private static bool DoAuswertungEinAus(AuswData cls, AuswDataTable clsD, int iInterval, DateTime vonStart, DateTime bisEnde)
        {
            DateTime d1, d2, dTmp1, dTmp2;
            DateTime StartDate = vonStart;
            d1 = vonStart;
            d2 = DateTime.Now;
            dTmp1 = vonStart;

            int iIntervals = GetIntervals(vonStart, bisEnde, iInterval);
            int iCounter = 0;
            bool bvon = true;
            string sSQL = "";
            double Ein = 0;
            double Aus = 0;
            int ij = 0;

            Global.gAusw.Titel = "Gesamte Einnahmen und Ausgaben";
            AuswDataRow aRowE = new AuswDataRow();
            AuswDataRow aRow = new AuswDataRow();
            AuswDataRow aRowA = new AuswDataRow();
            aRowE.Add(new AuswDataCell(ij, "Ein - Aus", 0, false, ""));
            aRow.Add(new AuswDataCell(ij, "Einnahmen", 0, false, true));
            // Only the third label cell advances ij, so all three label cells sit in column 0 and
            // the first interval uses column 1 in all three rows.
            aRowA.Add(new AuswDataCell(ij++, "Ausgaben", 0, false, true));
            GetNextInterval(ref d1, ref d2, ref dTmp1, bisEnde, iInterval);
            while (bvon)
            {
                if (Global.Cancel)
                    return DoCancel();
                SetProgress(((ij * 100) / iIntervals), "Ergebnis berechnen");
                aRowE.Add(new AuswDataCell(ij, Global.Zeitabschnitt(d1, iInterval), 0, false, true));
                sSQL = SQL.MakeSelectString(Global.gAusw.KontoID, d1, d2);
                if (!Global.gAusw.Umbuchung)
                    sSQL = SQL.MakeSelectString_Umbuchung(sSQL);
                if (Global.rsUms != null && Global.rsUms.State() > 0)
                    Global.rsUms.Close();
                Global.rsUms = new RecordSet(sSQL, Global.gDB);
                BerechneSumme(ref Ein, ref Aus);
                // Both cells of an interval get the same index and the same query. They differ
                // only in value and in their sign filter, and ij is advanced only after the second
                // cell.
                AuswDataCell sCel = new AuswDataCell(ij, "", Ein, true, false, sSQL);
                 sCel.Filter = "Betrag not like '-%'";
                aRow.Add(sCel);
                sCel = new AuswDataCell(ij++, "", Aus, true, false, sSQL);
                sCel.Filter = "Betrag like '-%'";
                aRowA.Add(sCel);


                iCounter++;
                if (iCounter >= iIntervals) break;
                bvon = GetNextInterval(ref d1, ref d2, ref dTmp1, bisEnde, iInterval);
            }
            clsD.Add(aRowE);
            clsD.Add(aRow);
            clsD.Add(aRowA);
            clsD.SummeHorizontal();
            // SummeHorizontal runs first, then SummeVertical is called with these arguments;
            // unlike the per-account variants, no empty row is added first.
            clsD.SummeVertical(-1, false, 1, true, false, 0);
            return true;
        }
        /// <summary>
        /// Writes two rows per account, income and expenses, each labelled with the account name.
        /// After each pair, SummeVertical is called on the pair and an empty row follows; the
        /// header is inserted and the table-wide sums are computed at the end.
        /// </summary>
        private static bool DoAuswertungEinAusKonten(AuswData cls, AuswDataTable clsD, int iInterval, DateTime vonStart, DateTime bisEnde)
        {
            DateTime d1, d2, dTmp1, dTmp2;
            DateTime StartDate = vonStart;
            d1 = vonStart;
            d2 = DateTime.Now;
            dTmp1 = vonStart;

            int iIntervals = GetIntervals(vonStart, bisEnde, iInterval);
            int iCounter = 0;
            bool bvon = true;
            int iInd = 0;
            int im = 0;
            int ikonten = 0;
            string sSQL = "";
            double Ein = 0;
            double Aus = 0;
            int ij = 0, ict = 0, ilast = 0;
            if (Global.gAusw.KontoID > 0)
                ilast = 1;
            else
                ilast = Global.gAusw.Konten.Count;


            Global.gAusw.Titel = "Gesamte Einnahmen und Ausgaben";
            AuswDataRow aRowE = new AuswDataRow();
            AuswDataRow aRow = new AuswDataRow();
            AuswDataRow aRowA = new AuswDataRow();

            aRowE.Add(new AuswDataCell(ij, "Ein - Aus", 0, false, ""));

            // Progress here advances once per account and not per interval. With 4 accounts the
            // values are 0, 25, 50 and 75.
            while (ikonten < ilast)
            {
                iCounter = 0;
                if (Global.Cancel)
                    return DoCancel();
                SetProgress(((ikonten * 100) / ilast), "Ergebnis berechnen");
                // Both rows are new objects for each account; reusing them would make every pair
                // added to clsD refer to the same rows.
                aRow = new AuswDataRow();
                aRowA = new AuswDataRow();
                d1 = vonStart;
                dTmp1 = vonStart;
                d2 = DateTime.Now;
                GetNextInterval(ref d1, ref d2, ref dTmp1, bisEnde, iInterval);
                ij = 0;
                iInd = Global.gAusw.KontoGet(ikonten).KontoID;
                aRow.Add(new AuswDataCell(ij, "Einnahmen:" + Global.gAusw.KontoGet(ikonten).Kontoname, 0, false, true, "", iInd));
                aRowA.Add(new AuswDataCell(ij++, "Ausgaben:" + Global.gAusw.KontoGet(ikonten).Kontoname, 0, false, true, "", iInd));
                aRow.RowData = iInd;
                aRowA.RowData = iInd;
                bvon = true;
                while (bvon)
                {
                    if (Global.Cancel)
                        return DoCancel();
                    // Period labels come only from the first account, so the header has one label
                    // per interval.
                    if (ikonten < 1)
                        aRowE.Add(new AuswDataCell(ij, Global.Zeitabschnitt(d1, iInterval), 0, false, true));
                    sSQL = SQL.MakeSelectString(iInd, d1, d2);
                    if (!Global.gAusw.Umbuchung)
                        sSQL = SQL.MakeSelectString_Umbuchung(sSQL);
                    if (Global.rsUms != null && Global.rsUms.State() > 0)
                        Global.rsUms.Close();
                    Global.rsUms = new RecordSet(sSQL, Global.gDB);
                    BerechneSumme(ref Ein, ref Aus);
                    // The income and expense cells of an interval share the index ij, the interval
                    // query and the account ID, and differ only in value and sign filter.
                    AuswDataCell sCel = new AuswDataCell(ij, "", Ein, true, false, sSQL, iInd);
                    sCel.Filter = "Betrag not like '-%'";
                    aRow.Add(sCel);
                    sCel = new AuswDataCell(ij++, "", Aus, true, false, sSQL, iInd);
                    sCel.Filter = "Betrag like '-%'";
                    aRowA.Add(sCel);
                    iCounter++;
                    if (iCounter >= iIntervals) break;
                    bvon = GetNextInterval(ref d1, ref d2, ref dTmp1, bisEnde, iInterval);
                }
                ikonten++;
                clsD.Add(aRow);
                clsD.Add(aRowA);
                // clsD.Count - 2 is the index of this account's income row, because the pair was
                // just added at the end. It is computed before the empty row is appended.
                clsD.SummeVertical(-1, false, clsD.Count - 2, true, false, -5);
                clsD.AddEmptyRow();
            }
            // The header is inserted only now, so the per-pair row indices passed to SummeVertical
            // inside the loop refer to the table before the insert.
            clsD.Insert(0, aRowE);
            clsD.SummeHorizontal();
            clsD.SummeVertical(-1, true, 1, false, true, 0);

            return true;
        }

        /// <summary>
        /// Shows each account's balance at the end of every interval. The source depends on the
        /// account: bookings in the range give the SaldoNach of the last booking per interval,
        /// depot balance records give their Saldo field, and with neither the balance stays
        /// constant. Returns whether any account produced data; any exception returns false
        /// silently.
        /// </summary>
        private static bool DoAuswertungKontostand(AuswData cls, AuswDataTable clsD, int iInterval, DateTime vonStart, DateTime bisEnde)
        {
            DateTime d1, d2, dTmp1, d1Start, dTmp2, dFirst;
            DateTime StartDate = vonStart;
            bool bOhneUmsaetze = false;
            try
            {
                d1 = vonStart;
                d2 = DateTime.Now;
                dTmp1 = vonStart;
                d1Start = vonStart;
                dFirst = DateTime.Now;
                int iIntervals = GetIntervals(vonStart, bisEnde, iInterval);
                int iCounter = 0;
                bool bvon = true;
                int iInd = 0;
                int ikonten = 0, ilast = 0, imax = 0, ia = 0;
                // Base text of the cell queries. Each cell stores it joined with the filter used
                // for that cell.
                string sSQL = "Select * from Umsätze where ";
                string sFilter = "";

                // Opening balance for the range. It is used when an interval has no record and no
                // balance has been found yet for the account.
                double dSaldoOld;
                double dSaldoNew;
                double dUmrech;
                string sBuchID = "";
                int idf = 0;
                int iidf = 0;
                // Marks that the last record found left a balance of exactly zero, so later empty
                // intervals keep 0 instead of falling back to the opening balance.
                bool bNull = false;

                if (Global.gAusw.KontoID > 0)
                    ilast = 1;
                else
                    ilast = Global.gAusw.Konten.Count;

                Global.gAusw.Titel = "Entwicklung des Kontostands";
                AuswDataRow aRowH = new AuswDataRow();
                AuswDataRow aRow = new AuswDataRow();
                aRowH.Add(new AuswDataCell(idf, "Konto", 0, false, ""));
                imax = ilast * iIntervals;
                // These two calls fill Global.rsUms and Global.rsUmsAll, which the account loop
                // then only filters, so they must come before it.
                Global.OpenUmsatzRecordset(iInd, vonStart, bisEnde, false);
                Global.GetAllUms(iInd, DateTime.MinValue, bisEnde);

                while (ikonten < ilast)
                {
                    bNull = false;
                    iCounter = 0;
                    if (Global.Cancel)
                        return DoCancel();
                    SetProgress(((ia++ * 100) / imax), "Ergebnis berechnen");
                    aRow = new AuswDataRow();
                    d1 = vonStart;
                    dTmp1 = vonStart;
                    d2 = DateTime.Now;
                    dSaldoNew = 0;
                    GetNextInterval(ref d1, ref d2, ref dTmp1, bisEnde, iInterval);
                    idf = 0;
                    iInd = Global.gAusw.KontoGet(ikonten).KontoID;
                    aRow.Add(new AuswDataCell(idf++, Global.gAusw.KontoGet(ikonten).Kontoname, 0, false, true, "", iInd));
                    aRow.RowData = iInd;
                    // Dates are compared in the ConvDate2Hbci representation. This first filter
                    // only tests whether the account has bookings anywhere in the range.
                    sFilter = "KontoID = " + iInd.ToString() +
                              " AND Buchungsdatum >= " + MibelixProcs.ConvDate2Hbci(vonStart) +
                              " AND Buchungsdatum <= " + MibelixProcs.ConvDate2Hbci(bisEnde);
                    Global.rsUms.Filter(sFilter);
                    dSaldoOld = 0;
                    sFilter = "KontoID = " + iInd.ToString() +
                              " AND Datum >= " + MibelixProcs.ConvDate2Hbci(vonStart) +
                              " AND Datum <= " + MibelixProcs.ConvDate2Hbci(bisEnde);
                    // The depot balance table uses a Datum column instead of Buchungsdatum. Both
                    // counts are checked below to choose the branch.
                    Global.rsDepotSaldo.Filter(sFilter);

                    dUmrech = GetUmrechnungKurs(iInd);

                    // A rate of 0 is treated as 1, so the balances are never wiped out by the
                    // conversion.
                    if (dUmrech == 0.0)
                        dUmrech = 1;

                    if (Global.rsUms.RecordCount > 0 || Global.rsDepotSaldo.RecordCount > 0)
                    {
                        if (Global.rsUms.RecordCount > 0)
                        {
                            Global.rsUms.MoveFirst();
                            // An empty SaldoVor on the first booking in the range sends the code
                            // to the previous booking of the account: it filters by account only,
                            // finds the same booking by ID, and steps back one record.
                            if (Global.rsUms.GetValue("SaldoVor") == "")
                            {
                                //Es gibt kein Buchung, die am Beginn des Zeitraumes noch datiert ist, also das Saldo dieser Buchung vor der Buchung
                                sBuchID = Global.rsUms.GetValue("ID");
                                Global.rsUms.Filter("KontoID = " + iInd.ToString());
                                Global.rsUms.MoveFirst();
                                Global.rsUms.Find("ID", sBuchID);
                                Global.rsUms.MovePrevious();
                                if (Global.rsUms.GetValue("SaldoVor") == "")
                                    dSaldoOld = 0;
                                else  //Saldo nach der Buchung (die Buchung ist älter als vonStart)
                                    dSaldoOld = MibelixProcs.BetragWert(Global.rsUms.GetValue("SaldoNach")) * dUmrech;
                            }
                            else
                            {
                                // If the account's first booking lies after the range start, there
                                // was no balance yet and the opening balance is 0; otherwise it is
                                // that booking's SaldoVor times the rate.
                                dFirst = Global.GetFirstDateForKonto(iInd);
                                if (dFirst > vonStart)
                                    dSaldoOld = 0;
                                else  // Das Saldo vor der ersten Buchung laut Eingabe
                                    dSaldoOld = MibelixProcs.BetragWert(Global.rsUms.GetValue("SaldoVor")) * dUmrech;
                            }
                            bvon = true;
                            idf = 0;
                            while (bvon)
                            {
                                if (Global.Cancel)
                                    return DoCancel();
                                SetProgress(((ia * 100) / imax), "Ergebnis berechnen");
                                if (ikonten < 1)
                                    aRowH.Add(new AuswDataCell(idf++, Global.Zeitabschnitt(d1, iInterval), 0, false, true));
                                sFilter = "KontoID = " + iInd.ToString() +
                                          " AND Buchungsdatum >= " + MibelixProcs.ConvDate2Hbci(d1) +
                                          " AND Buchungsdatum <= " + MibelixProcs.ConvDate2Hbci(d2);
                                // The filter is narrowed to the current interval, and MoveLast
                                // takes its final record, whose SaldoNach becomes the balance
                                // shown for the interval.
                                Global.rsUms.Filter(sFilter);
                                Global.rsUms.MoveLast();
                                if (Global.rsUms.EOF)
                                {
                                    // An interval without bookings keeps dSaldoNew from the
                                    // previous interval. Only while no balance has been found (0)
                                    // and no zero balance was recorded does it take the opening
                                    // balance. Example: opening 100, month 1 empty gives 100;
                                    // month 2 ends at SaldoNach 0 so bNull is set; month 3 empty
                                    // stays 0.
                                    if (dSaldoOld == 0 && dSaldoNew == 0)   // We have no results yet
                                        dSaldoNew = 0;
                                    if (dSaldoOld != 0 && dSaldoNew == 0 && !bNull)   // We have no results yet
                                        dSaldoNew = dSaldoOld;
                                }
                                else // Saldo nach der Buchung
                                {
                                    dSaldoNew = MibelixProcs.BetragWert(Global.rsUms.GetValue("SaldoNach")) * dUmrech;
                                    if (dSaldoNew == 0)
                                        bNull = true;
                                    else
                                        bNull = false;
                                }
                                // Every balance is rounded to two decimals in the cell, while
                                // dSaldoNew itself keeps full precision for the next interval.
                                AuswDataCell aCel = new AuswDataCell(idf++, "", Math.Round(dSaldoNew, 2), true, false, "", iInd);
                                aCel.SQL = sSQL + sFilter;
                                aRow.Add(aCel);
                                aRow.IsDepotKonto = false;
                                iCounter++;
                                if (iCounter >= iIntervals)
                                    break;
                                bvon = GetNextInterval(ref d1, ref d2, ref dTmp1, bisEnde, iInterval);
                            }
                            iCounter = 0;
                            // Any account reaching this branch makes the whole result count as
                            // having data, whatever the balances are.
                            bOhneUmsaetze = true;
                        }
                        else
                        {
                            Global.rsDepotSaldo.MoveFirst();
                            // Depot branch. If the first interval already reaches today, the
                            // opening balance is the account's current saldo from GetSaldo.
                            if (d2.Date >= DateTime.Now.Date)
                                dSaldoOld = GetSaldo(iInd, dUmrech);
                            bvon = true;
                            bool bIsNow = false;
                            idf = 0;
                            while (bvon)
                            {
                                if (Global.Cancel)
                                    return DoCancel();
                                SetProgress(((ia * 100) / imax), "Ergebnis berechnen");
                                if (ikonten < 1)
                                    aRowH.Add(new AuswDataCell(idf++, Global.Zeitabschnitt(d1, iInterval), 0, false, true));
                                sFilter = "KontoID = " + iInd.ToString() +
                                          " AND Datum >= " + MibelixProcs.ConvDate2Hbci(d1) +
                                          " AND Datum <= " + MibelixProcs.ConvDate2Hbci(d2);
                                Global.rsDepotSaldo.Filter(sFilter);
                                Global.rsDepotSaldo.MoveLast();
                                // Any interval ending today or later shows the current saldo
                                // instead of the depot record. bIsNow stays true for the rest of
                                // this account, so later depot records do not replace that value.
                                if (d2.Date >= DateTime.Now.Date)
                                {
                                    bIsNow = true;
                                    dSaldoOld = GetSaldo(iInd, dUmrech);
                                    dSaldoNew = dSaldoOld;
                                }
                                if (Global.rsDepotSaldo.EOF)
                                {
                                    if (dSaldoOld == 0 && dSaldoNew == 0)   // We have no results yet
                                        dSaldoNew = 0;
                                    if (dSaldoOld != 0 && dSaldoNew == 0 && !bNull)   // We have no results yet
                                        dSaldoNew = dSaldoOld;
                                }
                                else // Saldo nach der Buchung
                                {
                                    // Only intervals before today read the depot record's Saldo;
                                    // after bIsNow the current saldo already set above is kept.
                                    if (!bIsNow)
                                        dSaldoNew = MibelixProcs.BetragWert(Global.rsDepotSaldo.GetValue("Saldo")) * dUmrech;
                                    if (dSaldoNew == 0)
                                        bNull = true;
                                    else
                                        bNull = false;
                                }
                                AuswDataCell aCel = new AuswDataCell(idf++, "", Math.Round(dSaldoNew, 2), true, false, "", iInd);
                                aCel.SQL = sSQL + sFilter;
                                aRow.Add(aCel);
                                aRow.IsDepotKonto = true;
                                iCounter++;
                                if (iCounter >= iIntervals)
                                    break;
                                bvon = GetNextInterval(ref d1, ref d2, ref dTmp1, bisEnde, iInterval);
                            }
                            iCounter = 0;
                            bOhneUmsaetze = true;
                        }
                    }
                    else
                    {
                        // Neither bookings nor depot balances exist in the range, so one balance
                        // is worked out and repeated in every interval.
                        Global.WriteProtokoll("Umsätze nicht vorhanden ");
                        sFilter = "KontoID = " + iInd.ToString();
                        Global.rsUmsAll.MoveFirst();
                        // rsUmsAll holds bookings from DateTime.MinValue up to bisEnde (see
                        // GetAllUms above) and is narrowed to this account.
                        Global.rsUmsAll.Filter(sFilter);
                        DateTime dFirstForKonto = DateTime.MinValue;
                        DateTime dLastForKonto = DateTime.MinValue;
                        if (Global.rsUmsAll.RecordCount > 0)
                        {
                            Global.rsUmsAll.MoveFirst();
                            // The first record gives dLastForKonto and the last gives
                            // dFirstForKonto, so the set is read as newest-first.
                            dLastForKonto = MibelixProcs.ConvHbci2Date(Global.rsUmsAll.GetValue("Buchungsdatum"));
                            Global.rsUmsAll.MoveLast();
                            dFirstForKonto = MibelixProcs.ConvHbci2Date(Global.rsUmsAll.GetValue("Buchungsdatum"));
                        }
                        if (dFirst == dLastForKonto && dFirst == DateTime.MinValue)  // Konto ohne Umsätze
                            dSaldoOld = 0;
                        else if (dLastForKonto <= d2)  // Umsätze vor Ende, der neuste im Konto -> laufendes Saldo
                            dSaldoOld = GetSaldo(iInd, dUmrech);
                        else if (dFirstForKonto >= d2)  // Erste Buchung gefunden, aber im Zeitraum noch nichts -> 0
                            dSaldoOld = 0;
                        else
                        {
                        }
                        bvon = true;
                        // Once set, bOhneUmsaetze stays true. A constant account adds to it only
                        // when its balance is not zero.
                        if (!bOhneUmsaetze)
                            bOhneUmsaetze = (!(dSaldoOld == 0));
                        // An account not found in Global.gKonten is treated as not being a depot.
                        bool bType = false;
                        if (Global.gKonten.ItemByID(iInd) != null)
                            bType = (Global.gKonten.ItemByID(iInd).KontoTyp == mibelixKontoTyp.ktDepot || Global.gKonten.ItemByID(iInd).KontoTyp == mibelixKontoTyp.ktDepotSammel);
                        while (bvon)
                        {
                            if (Global.Cancel)
                                return DoCancel();
                            SetProgress(((ia++ * 100) / imax), "Ergebnis berechnen");
                            if (ikonten < 1)
                                aRowH.Add(new AuswDataCell(idf++, Global.Zeitabschnitt(d1, iInterval), 0, false, true));
                            // The same rounded value goes into every interval cell of this
                            // account.
                            AuswDataCell aCel = new AuswDataCell(idf++, "", Math.Round(dSaldoOld, 2), true, false, "", iInd);
                            aCel.SQL = sSQL + sFilter;
                            aRow.Add(aCel);
                            aRow.IsDepotKonto = bType;
                            iCounter++;
                            if (iCounter >= iIntervals)
                                break;
                            bvon = GetNextInterval(ref d1, ref d2, ref dTmp1, bisEnde, iInterval);
                        }
                        iCounter = 0;
                    }
                    ikonten++;
                    clsD.Add(aRow);
                }
                // Period labels were added only while the first account was processed, so the
                // header gets one label per interval.
                clsD.Insert(0, aRowH);
                clsD.AddEmptyRow();
                clsD.SummeVertical(-1, false, 1, true, true, 0);
                clsD.AverageHorizontal();
            }
            catch
            {
                return false;
            }
            // The message appears only outside Start mode. It is skipped when the method returned
            // false from the catch block, because that return happens earlier.
            if (!bOhneUmsaetze && Global.gModus != Global.eModus.Start)
            {
                System.Windows.Forms.MessageBox.Show("In diesem Zeitraum (" + vonStart.ToShortDateString() + " bis " + bisEnde.ToShortDateString() + ") gibt es keine Umsätze!", Global.WizardTitle, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
            }
            return bOhneUmsaetze;
        }

        /// <summary>
        /// Writes one column per account holding the account's current stored saldo times its rate,
        /// under a header with an empty label cell and the label of the period containing vonStart.
        /// The cell query still covers the full range.
        /// </summary>
        private static bool DoAuswertungCurrentKontostand(AuswData cls, AuswDataTable clsD, int iInterval, DateTime vonStart, DateTime bisEnde)
        {
            int iIntervals = GetIntervals(vonStart, bisEnde, iInterval);
            int iCounter = 0;
            int iKontoID = 0;
            int ikonten = 0;
            int ilast = 0;
            double dSaldoNow = 0;
            double dUmrech = 0.0;
            try
            {
                if (Global.gAusw.KontoID > 0)
                    ilast = 1;
                else
                    ilast = Global.gAusw.Konten.Count;

                Global.gAusw.Titel = "Entwicklung des Kontostands";
                AuswDataRow aRowH = new AuswDataRow();
                AuswDataRow aRow = new AuswDataRow();

                aRowH.Add(new AuswDataCell(0, "", 0, false, ""));
                aRowH.Add(new AuswDataCell(1, Global.Zeitabschnitt(vonStart, iInterval), 0, false, true));

                while (ikonten < ilast)
                {
                    aRow = new AuswDataRow();
                    iKontoID = Global.gAusw.KontoGet(ikonten).KontoID;
                    aRow.Add(new AuswDataCell(0, Global.gAusw.KontoGet(ikonten).Kontoname, 0, false, true, "", iKontoID));
                    aRow.RowData = iKontoID;
                    dUmrech = GetUmrechnungKurs(iKontoID);
                    // As in the balance variant, a rate of 0 is replaced by 1.
                    if (dUmrech == 0.0)
                        dUmrech = 1;
                    dSaldoNow = MibelixProcs.BetragWert(Global.gAusw.KontoGet(ikonten).Saldo) * dUmrech;
                    AuswDataCell aCel = new AuswDataCell(1, "", dSaldoNow, true, false, "", iKontoID);
                    aCel.SQL = SQL.MakeSelectString(iKontoID, vonStart, bisEnde);
                    aRow.Add(aCel);
                    ikonten++;
                    clsD.Add(aRow);
                }
                clsD.Insert(0, aRowH);
                clsD.AddEmptyRow();
                clsD.SummeVertical(-1, false, 1, true, true, 0);
                clsD.AverageHorizontal();
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sums amounts per selected category and interval into a matrix. It then writes one row
        /// per category that has data, with hierarchy information for positive IDs, and calls the
        /// table's subtotal, percentage and average methods unless budget mode is active. Returns
        /// false with a message when no category received any amount.
        /// </summary>
        private static bool DoAuswertungKatVergleich(AuswData cls, AuswDataTable clsD, int iInterval, DateTime vonStart, DateTime bisEnde)
        {
            DateTime d1, d2, dTmp1;
            DateTime StartDate = vonStart;
            d1 = vonStart;
            d2 = DateTime.Now;
            dTmp1 = vonStart;
            int iIntervals = GetIntervals(vonStart, bisEnde, iInterval);
            int iCounter = 0;
            bool bvon = true;
            string sSQL = "";
            // One main query and one Zusatz query per interval are kept, so every cell in a column
            // can carry the queries of its interval.
            string[] sSQLs = new string[iIntervals];
            string[] sSQLZusatz = new string[iIntervals];
            int ij = 0;
            // Progress counts intervals, then categories, then up to five follow-up steps. For
            // example, 12 intervals and 20 categories give imax 37.
            int imax = iIntervals + Global.gAusw.AuswahlIDs.Count + 5;
            int imm = 0;

            Global.gAusw.Titel = "Auswertung nach Kategorien";

            AuswDataRow AuswRh = new AuswDataRow();
            AuswDataRow AuswR = new AuswDataRow();

            AuswRh.Add(new AuswDataCell(ij, "Kategorie", 0, false, ""));

            // KategorieWerte trägt die aufsummierten Umsätze pro Kategorie
            double[,] KatWerte = new double[Global.gAusw.AuswahlIDs.Count, (iIntervals)];
            // bKatUms gibt an ob für eine bestimmte Kategorie Umsätze vorliegen
            bool[,] bKatNullWert = new bool[Global.gAusw.AuswahlIDs.Count, (iIntervals)];
            // bKatUms marks a category row for output. bKatNullWert marks a single cell that
            // received at least one amount, even if the amounts add up to zero.
            bool[] bKatUms = new bool[Global.gAusw.AuswahlIDs.Count];
            int[] KatLevel = new int[Global.gAusw.AuswahlIDs.Count];

            GetNextInterval(ref d1, ref d2, ref dTmp1, bisEnde, iInterval);
            // Global.mKat must be fresh before SetKatValues and SetOutlineLevel, because both walk
            // the category parents through it.
            Global.mKat = new MibelixKategorien(Global.gDB);

            // Rates for non-EUR accounts are collected here. SetKatValues converts each amount
            // with the rate of its account.
            foreach (clsKonto konto in Global.gAusw.Konten)
            {
                if (!string.IsNullOrEmpty(konto.Waehrung) && konto.Waehrung != "EUR")
                {
                    // Konto nicht in Euro >> Kurs bestimmen
                    int iUmrechnungKontoID = konto.KontoID;
                    double dUmrechnungKurs = GetUmrechnungKurs(iUmrechnungKontoID);
                    iUmrechKIds.Add(iUmrechnungKontoID);
                    dUmrechListe.Add(dUmrechnungKurs);
                }
            }
            // Umsätze pro Zeitintervall und Kategorie aufsummieren
            while (bvon)
            {
                if (Global.Cancel)
                    return DoCancel();
                SetProgress(((imm++ * 100) / imax), "Ergebnis berechnen");
                AuswRh.Add(new AuswDataCell(ij, Global.Zeitabschnitt(d1, iInterval), 0, false, true));
                sSQL = SQL.MakeSelectString(Global.gAusw.KontoID, d1, d2);
                // The condition is spliced in before the first "ORDER BY". A query without that
                // exact text passes through unchanged.
                sSQLs[ij] = sSQL.Replace("ORDER BY", "and EDITSTATUS < 2  ORDER BY");   // nur regulaere Umsätze werden bei der Auswertung beruecksichtigt
                if (Global.rsUms != null && Global.rsUms.State() > 0)
                    Global.rsUms.Close();
                Global.rsUms = new RecordSet(sSQLs[ij], Global.gDB);
                // The test reads Editstatus at the recordset's position right after opening.
                // SetKatValues then skips every record with bit 2 set on its own.
                if ((Global.rsUms.GetLong("Editstatus") & 2) != 2) // Umsätze werden jetzt mit Status = 1 gesplittet - die Info ist aber nicht in den Zusätzen vorhanden
                    SetKatValues(Global.rsUms, ij, KatWerte, bKatUms, bKatNullWert);
                sSQLZusatz[ij] = SQL.MakeSelectStringZusatz(Global.gAusw.KontoID, d1, d2);
                if (Global.rsZus != null && Global.rsZus.State() > 0)
                    Global.rsZus.Close();
                Global.rsZus = new RecordSet(sSQLZusatz[ij], Global.gDB);
                // Zusatz records are added into the same matrix cells as the main bookings of the
                // interval.
                SetKatValues(Global.rsZus, ij, KatWerte, bKatUms, bKatNullWert);
                ij++;
                iCounter++;
                if (iCounter >= iIntervals)
                    break;
                bvon = GetNextInterval(ref d1, ref d2, ref dTmp1, bisEnde, iInterval);
            }
            int i, j;
            bool bOhneUmsaetze = false;
            // One category with data is enough for the evaluation to go on.
            foreach (bool puf in bKatUms)
            {
                if (puf)
                {
                    bOhneUmsaetze = true;
                    break;
                }
            }
            if (!bOhneUmsaetze)
            {
                // In Start mode no message is shown; false is returned either way.
                if (Global.gModus != Global.eModus.Start)
                {
                    if (mReload)
                        System.Windows.MessageBox.Show("Für diesen Zeitraum gibt es keine Umsätze.\r\nDie Auswertung ergibt deshalb keine Daten.\r\nDie vorherige Auswertung wird wieder geladen.", "Auswertung", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                    else
                        System.Windows.MessageBox.Show("Diese Auswertung ergab keine Daten!", "Auswertung", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                }
                return false;
            }
            string sKey = "";
            string sEbeneTitel = "";
            string filtexp = "";
            // Levels are worked out only for categories that will be shown.
            SetOutlineLevel(bKatUms, KatLevel);
            for (i = 0; i < Global.gAusw.AuswahlIDs.Count; i++)
            {
                if (Global.Cancel)
                    return DoCancel();
                SetProgress(((imm++ * 100) / imax), "Ergebnis berechnen");
                if (bKatUms[i])
                {
                    AuswR = new AuswDataRow();
                    AuswR.RowData = Global.gAusw.AuswahlIDs[i];
                    filtexp = "";
                    // Negative and zero IDs stand for fixed groups with their own labels and
                    // filters. Every other ID takes its name from Global.mKat, or an empty label
                    // if the category is unknown.
                    switch (Global.gAusw.AuswahlIDs[i])
                    {
                        case -2:
                            sKey = "Umbuchung";
                            filtexp = "Kategorie = " + Global.gAusw.AuswahlIDs[i].ToString();
                            break;
                        case -1:
                            sKey = "Ausgaben ohne Kategorie";
                            // Matches the rule in SetKatValues: uncategorised negative amounts
                            // were booked into slot -1, so the filter combines those with
                            // Kategorie = -1.
                            filtexp = "(Kategorie = 0  and Betrag like '-%') or Kategorie = -1";
                            break;
                        case 0:
                            sKey = "Einnahmen ohne Kategorie";
                            filtexp = "Kategorie = 0 and Betrag not like '%-%'";
                            break;
                        default:
                            if (Global.mKat.ItemById(Global.gAusw.AuswahlIDs[i]) != null)
                                sKey = Global.mKat.ItemById(Global.gAusw.AuswahlIDs[i]).Name;
                            else
                                sKey = "";
                            filtexp = "Kategorie = " + Global.gAusw.AuswahlIDs[i].ToString();
                            break;
                    }
                    AuswR.Add(new AuswDataCell(0, sKey, 0, false, true));
                    for (j = 0; j < iIntervals; j++)
                    {
                        AuswDataCell sCel;
                        // A cell that never received an amount is written as a non-numeric " ". A
                        // cell whose amounts cancelled out still shows 0.
                        if (bKatNullWert[i, j])
                            sCel = new AuswDataCell(j + 1, "", Math.Round(KatWerte[i, j], 2), true, false);
                        else
                            sCel = new AuswDataCell(j + 1, " ", 0, false, false);
                        sCel.Filter = filtexp;
                        sCel.SQL = sSQLs[j];
                        sCel.SQLZusatz = sSQLZusatz[j];
                        AuswR.Add(sCel);
                    }
                    AuswR.RowData = Global.gAusw.AuswahlIDs[i];
                    // Only real categories get ParentID and an outline level. The special rows
                    // stay at the default values.
                    if (Global.gAusw.AuswahlIDs[i] > 0)
                    {
                        if (Global.mKat.ItemById(Global.gAusw.AuswahlIDs[i]) != null)
                            AuswR.ParentID = Global.mKat.ItemById(Global.gAusw.AuswahlIDs[i]).ParentID;
                        else
                            AuswR.ParentID = 0;
                        AuswR.Outlinelevel = KatLevel[i];
                    }
                    clsD.Add(AuswR);
                    try
                    {
                        if (Global.mKat.ItemById(Global.gAusw.AuswahlIDs[i]) != null)
                        {
                            if (Global.mKat.ItemById(Global.gAusw.AuswahlIDs[i]).ParentID == 0)
                                sEbeneTitel = sKey;
                        }
                    }
                    catch
                    {
                    }

                }
            }
            // The header goes on top only after all category rows are added; the empty row and the
            // vertical total follow it.
            clsD.Insert(0, AuswRh);
            clsD.AddEmptyRow();
            clsD.SummeVertical(-1, true, 1, false, true, 0);
            if (!Global.gbBudget)
            {
                // HauptKatSumme switches between the two subtotal methods of the table.
                if (!Global.gAusw.HauptKatSumme)
                    clsD.Zwischensumme();
                else
                    clsD.ZwischensummeHauptKat();
                SetProgress(((imm++ * 100) / imax), "Ergebnis berechnen");
            }
            clsD.SummeHorizontal();
            if (!Global.gbBudget)
            {
                SetProgress(((imm++ * 100) / imax), "Ergebnis berechnen");
                // The parent percentage runs only when the Budget function is allowed and
                // main-category sums are chosen; the sum percentage runs in every non-budget run.
                if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.Budget) && Global.gAusw.HauptKatSumme)
                    clsD.BerechneProzentSatzParent();
                clsD.BerechneProzentSatzSumme();
                SetProgress(((imm++ * 100) / imax), "Ergebnis berechnen");
            }
            SetProgress(((imm++ * 100) / imax), "Ergebnis berechnen");
            // CheckRows is called in every run, budget mode included.
            clsD.CheckRows();
            if (!Global.gbBudget)
            {
                SetProgress(((imm++ * 100) / imax), "Ergebnis berechnen");
                clsD.AverageHorizontal();
            }

            return true;
        }

        /// <summary>
        /// Lists single bookings grouped by the selected categories. The main and Zusatz recordsets
        /// are opened once for the whole range and then filtered per category. Each group's
        /// bookings are merged in key order, followed by a group subtotal and an empty row, and a
        /// grand total comes last. Returns false with a message when no category has bookings.
        /// </summary>
        private static bool DoAuswertungKatUmsaetze(AuswData cls, AuswDataTable clsD, int iInterval, DateTime vonStart, DateTime bisEnde)
        {
            string sSQLs = "";
            string sSQLZus = "";
            bool bFound = false;
            bool bOhneUmsaetze = false;
            int ik = 0;
            int icur = 0;
            int imax = Global.gAusw.AuswahlIDs.Count + 5;
            int im = 0;

            // This variant turns off the SaveSQL flag that DoAuswertung just set.
            Global.SaveSQL = false;
            Global.mKat = new MibelixKategorien(Global.gDB);
            Global.gAusw.Titel = "Kategorien - Buchungen im Detail";
            AddGridHeader(clsD);
            // clsKat is created here, while the lookups in this flow go through Global.mKat.
            MibelixKategorien clsKat = new MibelixKategorien(Global.gDB);

            sSQLs = SQL.MakeSelectString(Global.gAusw.KontoID, vonStart, bisEnde);
            if (Global.rsUms != null && Global.rsUms.State() > 0)
                Global.rsUms.Close();
            Global.rsUms = new RecordSet(sSQLs, Global.gDB);
            sSQLZus = SQL.MakeSelectStringZusatz(Global.gAusw.KontoID, vonStart, bisEnde);
            if (Global.rsZus != null && Global.rsZus.State() > 0)
                Global.rsZus.Close();
            Global.rsZus = new RecordSet(sSQLZus, Global.gDB);
            foreach (int katID in Global.gAusw.AuswahlIDs)
            {
                if (Global.Cancel)
                    return DoCancel();
                SetProgress(((im++ * 100) / imax), "Ergebnis berechnen");
                bFound = false;
                // MoveFirst comes before Filter, so the filter for the new category does not start
                // from where the previous category ended.
                Global.rsUms.MoveFirst();
                // Alle Umsätze der gerade betrachteten Kategorie ansprechen
                Global.rsUms.Filter("Kategorie = " + katID.ToString());
                Global.rsZus.MoveFirst();
                Global.rsZus.Filter("Kategorie = " + katID.ToString());
                // Index of the last row before this group. It is passed to SummeVerticalDetail so
                // the subtotal starts after it.
                ik = clsD.Rows.Count - 1;
                if (Global.rsUms.RecordCount > 0)
                {
                    bFound = true;
                    bOhneUmsaetze = true;
                    // With main bookings present, the merge also brings in the Zusatz records of
                    // the same category.
                    UmsätzeToDataRowsMitZusatz(clsD, sSQLs, sSQLZus);
                }
                else if (Global.rsZus.RecordCount > 0)
                {
                    // bFound is still false at this point, so an empty row always comes before a
                    // group made only of Zusatz records.
                    if (!bFound)
                        clsD.AddEmptyRow();
                    UmsZusatzToDataRows(clsD, sSQLZus);
                    bFound = true;
                    bOhneUmsaetze = true;
                }
                if (bFound)
                {
                    clsD.SummeVerticalDetail(-1, false, ik, true, true, 0);
                    clsD.AddEmptyRow();
                }
            }
            // The grand total is computed even when no group was found, before the empty check.
            clsD.SummeVerticalDetail(-1, true, 1, false, true, 0);
            if (!bOhneUmsaetze)
            {
                if (mReload)
                    System.Windows.MessageBox.Show("Für diesen Zeitraum gibt es keine Umsätze.\r\nDie Auswertung ergibt deshalb keine Daten.\r\nDie vorherige Auswertung wird wieder geladen.", "Auswertung", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                else
                    System.Windows.MessageBox.Show("Diese Auswertung ergab keine Daten!", "Auswertung", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                return false;
            }
            else
                return true;
        }

        /// <summary>
        /// Adds the eight column titles of the detail lists. AddUmsatzRow appends its eight cells
        /// in the same order, so titles and values line up.
        /// </summary>
        private static void AddGridHeader(AuswDataTable clsD)
        {
            int ind = 0;
            //Überschriftenreihe für DataRows
            AuswDataRow AuswRh = new AuswDataRow();
            AuswRh.Add(new AuswDataCell(ind++, "Kategorie", 0, false, ""));
            AuswRh.Add(new AuswDataCell(ind++, "Konto", 0, false, ""));
            AuswRh.Add(new AuswDataCell(ind++, "Buchung", 0, false, ""));
            AuswRh.Add(new AuswDataCell(ind++, "Name", 0, false, ""));
            AuswRh.Add(new AuswDataCell(ind++, "Verwendungszweck", 0, false, ""));
            AuswRh.Add(new AuswDataCell(ind++, "Notiz", 0, false, ""));
            AuswRh.Add(new AuswDataCell(ind++, "Betrag", 0, false, ""));
            AuswRh.Add(new AuswDataCell(ind++, "Saldo", 0, false, ""));
            clsD.Add(AuswRh);
        }

        // OutlineLevel aus Level der Hierachie errechnen (für Hauptsummen etwa 0,1,..
        private static void SetOutlineLevel(bool[] bKatUms, int[] KatLevel)
        {
            int icur = 0;
            int iK = 0;
            // Sets KatLevel[i] to the number of positive ancestors of category i, and only for
            // categories with data. Example: category 7 with parent 3, whose parent is 0, gets
            // level 1; a top-level category gets 0. An unknown ID ends the walk at once.
            for (int i = 0; i < Global.gAusw.AuswahlIDs.Count; i++)
            {
                icur = 0;
                if (bKatUms[i])
                {
                    iK = Global.gAusw.AuswahlIDs[i];
                    while (iK > 0)
                    {
                        if (Global.mKat.ItemById(iK) != null)
                            iK = Global.mKat.ItemById(iK).ParentID;
                        else
                            iK = 0;
                        if (iK > 0)
                            icur++;
                    }
                    KatLevel[i] = icur;
                }
            }
        }

        /// <summary>
        /// Adds every record from the recordset's current position to EOF into column iCol. Records
        /// with bit 2 in EditStatus are skipped, and each amount is multiplied by its account's
        /// rate.
        /// </summary>
        private static void SetKatValues(RecordSet rs, int iCol, double[,] KatWerte, bool[] bKatUms, bool[,] bKatNullWerte)
        {
            int iCat = 0;
            int i = 0;
            int iParent = 0;
            double dBetrag = 0;
            double dUmrech = 1;
            int iKontoTmp = 0;
            int iEdit = 0;

            while (!rs.EOF)
            {
                // Bit 2 marks a booking whose amounts are held as Zusatz records (see the comments
                // in the callers). Counting both would count the split amount twice.
                iEdit = rs.GetLong("EditStatus");
                if ((iEdit & 2) == 2)
                {
                    rs.MoveNext();
                    continue;
                }
                dUmrech = GetUmrechnungKurs(rs.GetLong("KontoID"));
                dBetrag = MibelixProcs.BetragWert(rs.GetValue("Betrag")) * dUmrech;
                iCat = rs.GetLong("Kategorie");
                // An uncategorised expense goes to the -1 slot. Example: Kategorie 0 with -20 goes
                // to the index of -1, while Kategorie 0 with +15 goes to the index of 0. IDs not
                // in AuswahlIDs give -1 and are ignored.
                if (iCat == 0 && dBetrag < 0)
                    i = Global.gAusw.AuswahlIDs.IndexOf(-1);
                else
                    i = Global.gAusw.AuswahlIDs.IndexOf(iCat);
                // Wert wird bei der Kategorie gebucht

                if (i >= 0)
                {
                    bKatUms[i] = true;
                    KatWerte[i, iCol] += dBetrag;
                    // Werte der Hauptkategorien aufsummieren
                    bKatNullWerte[i, iCol] = true;
                    // Ancestors that are in AuswahlIDs are only marked for output so that their
                    // rows appear. Their KatWerte cells get nothing here.
                    while (iCat > 0)
                    {
                        if (Global.mKat.ItemById(iCat) != null)
                            iCat = Global.mKat.ItemById(iCat).ParentID;
                        else
                            iCat = 0;
                        if (iCat > 0)
                        {
                            iParent = Global.gAusw.AuswahlIDs.IndexOf(iCat);
                            if (iParent >= 0)
                                bKatUms[iParent] = true;
                        }
                    }
                }
                rs.MoveNext();
            }
        }
        /// <summary>
        /// Sums amounts per selected payee name and interval, then writes one row per payee with
        /// data. Split bookings (bit 2) are replaced by their Zusatz records with the same
        /// BuchungsID. Amounts are used as stored, with no rate conversion. Returns false with a
        /// message when no payee matched.
        /// </summary>
        private static bool DoAuswertungEmpfVergleich(AuswData cls, AuswDataTable clsD, int iInterval, DateTime vonStart, DateTime bisEnde)
        {
            DateTime d1, d2, dTmp1;
            DateTime StartDate = vonStart;
            d1 = vonStart;
            d2 = DateTime.Now;
            dTmp1 = vonStart;
            int iIntervals = GetIntervals(vonStart, bisEnde, iInterval);
            int iCounter = 0;
            bool bvon = true;
            string[] sSQLs = new string[iIntervals];
            string[] sSQLZusatz = new string[iIntervals];
            int ij = 0;

            Global.gAusw.Titel = "Auswertung nach Empfänger";

            AuswDataRow AuswRh = new AuswDataRow();
            AuswDataRow AuswR = new AuswDataRow();
            AuswRh.Add(new AuswDataCell(ij, "Empfänger", 0, false, ""));

            double[,] EmpfWerte = new double[Global.gAusw.AuswahlEmpf.Count, (iIntervals)];
            bool[] bEmpfUms = new bool[Global.gAusw.AuswahlEmpf.Count];
            // Per payee, the name filter built from the last matching record. Cells of that payee
            // use it for drill-down.
            string[] sEmpfFilter = new string[Global.gAusw.AuswahlEmpf.Count];

            GetNextInterval(ref d1, ref d2, ref dTmp1, bisEnde, iInterval);
            while (bvon)
            {
                if (Global.Cancel)
                    return DoCancel();
                AuswRh.Add(new AuswDataCell(ij, Global.Zeitabschnitt(d1, iInterval), 0, false, true));
                sSQLs[ij] = SQL.MakeSelectString(Global.gAusw.KontoID, d1, d2);
                sSQLZusatz[ij] = SQL.MakeSelectStringZusatz(Global.gAusw.KontoID, d1, d2);
                if (Global.rsUms != null && Global.rsUms.State() > 0)
                    Global.rsUms.Close();
                Global.rsUms = new RecordSet(sSQLs[ij], Global.gDB);
                // Each booking of the interval is handled one at a time, because a split booking
                // needs its own Zusatz lookup.
                Global.rsUms.MoveFirst();
                while (!Global.rsUms.EOF)
                {
                    if ((Global.rsUms.GetLong("Editstatus") & 2) != 2) // gesetzes Flag bedeutet: Original für Split-Buchung -> Werte in den Zusätzen; keine weitere Auswertung hier
                    {
                        SetEmpfValues(Global.rsUms, ij, EmpfWerte, bEmpfUms, sEmpfFilter);
                    }
                    else
                    {
                        // The interval's Zusatz query is reopened for each split booking and
                        // filtered to its BuchungsID, so only its parts are added.
                        if (Global.rsZus != null && Global.rsZus.State() > 0)
                            Global.rsZus.Close();
                        Global.rsZus = new RecordSet(sSQLZusatz[ij], Global.gDB);
                        String bid = Global.rsUms.GetValue("BuchungsID");
                        Global.rsZus.Filter("BuchungsID =" + bid);
                        SetEmpfZusatzValues(Global.rsZus, ij, EmpfWerte, bEmpfUms, sEmpfFilter);
                    }
                    Global.rsUms.MoveNext();
                }
                ij++;
                iCounter++;
                if (iCounter >= iIntervals)
                    break;
                bvon = GetNextInterval(ref d1, ref d2, ref dTmp1, bisEnde, iInterval);
            }
            bool bOhneUmsaetze = false;
            foreach (bool puf in bEmpfUms)
            {
                if (puf)
                {
                    bOhneUmsaetze = true;
                    break;
                }
            }
            if (!bOhneUmsaetze)
            {
                if (mReload)
                    System.Windows.MessageBox.Show("Für diesen Zeitraum gibt es keine Umsätze.\r\nDie Auswertung ergibt deshalb keine Daten.\r\nDie vorherige Auswertung wird wieder geladen.", "Auswertung", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                else
                    System.Windows.MessageBox.Show("Diese Auswertung ergab keine Daten!", "Auswertung", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                return false;
            }
            for (int i = 0; i < Global.gAusw.AuswahlEmpf.Count; i++)
            {
                if (Global.Cancel)
                    return DoCancel();
                if (bEmpfUms[i])
                {
                    AuswR = new AuswDataRow();
                    AuswR.Add(new AuswDataCell(0, Global.gAusw.AuswahlEmpf[i], 0, false, true));
                    for (int j = 0; j < iIntervals; j++)
                    {
                        // Every payee row has a cell for each interval, including intervals with
                        // no amount, which hold 0. The values are not rounded here.
                        AuswDataCell sCel = new AuswDataCell(j + 1, "", EmpfWerte[i, j], true, false);
                        sCel.Filter = sEmpfFilter[i];
                        sCel.SQL = sSQLs[j];
                        sCel.SQLZusatz = sSQLZusatz[j];
                        AuswR.Add(sCel);
                    }
                    clsD.Add(AuswR);
                }
            }
            // For this variant AverageHorizontal runs before SummeHorizontal, and the vertical
            // sums follow after an empty row.
            clsD.Insert(0, AuswRh);
            clsD.AverageHorizontal();
            clsD.SummeHorizontal();
            clsD.AddEmptyRow();
            clsD.SummeVertical(-1, true, 1, false, true, 0);
            return true;
        }

        /// <summary>
        /// Lists single bookings per selected payee. Each payee gets its own queries, and each
        /// group with main bookings gets a subtotal and an empty row, followed by a grand total.
        /// Payees that have only Zusatz records add no group.
        /// </summary>
        private static bool DoAuswertungEmpfUmsaetze(AuswData cls, AuswDataTable clsD, int iInterval, DateTime vonStart, DateTime bisEnde)
        {
            string sSQLs = "";
            string sSQLZus = "";
            bool bFound = false;
            bool bOhneUmsaetze = false;
            int ik = 0;
            int imax = Global.gAusw.AuswahlEmpf.Count;
            // im starts at 1, so with 4 payees the progress values are 25, 50, 75 and 100.
            int im = 1;

            Global.SaveSQL = false;
            Global.gAusw.Titel = "Empfänger - Buchungen im Detail";
            AddGridHeader(clsD);
            Global.mKat = new MibelixKategorien(Global.gDB);

            foreach (string sEmp in Global.gAusw.AuswahlEmpf)
            {
                if (Global.Cancel)
                    return DoCancel();
                SetProgress(((im++ * 100) / imax), "Ergebnis berechnen");
                bFound = false;
                // Quotes are doubled for the SQL text. A null entry becomes an empty name.
                string sEmpSql = (sEmp ?? "").Replace("'", "''");
                sSQLs = SQL.MakeSelectString(Global.gAusw.KontoID, vonStart, bisEnde);
                if (Global.rsUms != null && Global.rsUms.State() > 0)
                    Global.rsUms.Close();
                // For the Excel database the name is applied as a recordset filter. Otherwise it
                // becomes part of the SQL.
                if (Global.gDB.DBType == Mibelix.Banco.Db.eDBType.Excel)
                {
                    Global.rsUms = new RecordSet(sSQLs, Global.gDB);
                    Global.rsUms.Filter("Name = '" + sEmp + "'");
                }
                else
                {
                    // The base query must contain " ORDER BY " with both spaces. Otherwise IndexOf
                    // returns -1, Insert throws ArgumentOutOfRangeException, and DoAuswertung's
                    // catch handles it.
                    sSQLs = sSQLs.Insert(sSQLs.IndexOf(" ORDER BY "), " AND Name = '" + sEmpSql + "' ");
                    Global.rsUms = new RecordSet(sSQLs, Global.gDB);
                }
                sSQLZus = SQL.MakeSelectStringZusatz(Global.gAusw.KontoID, vonStart, bisEnde);
                if (Global.rsZus != null && Global.rsZus.State() > 0)
                    Global.rsZus.Close();
                if (Global.gDB.DBType == Mibelix.Banco.Db.eDBType.Excel)
                {
                    Global.rsZus = new RecordSet(sSQLZus, Global.gDB);
                    Global.rsZus.Filter("Name = '" + sEmp + "'");
                }
                else
                {
                    sSQLZus = sSQLZus.Insert(sSQLZus.IndexOf(" ORDER BY "), " AND Name = '" + sEmpSql + "' ");
                    Global.rsZus = new RecordSet(sSQLZus, Global.gDB);
                }
                // Last row index before this payee's group, used as the start for its subtotal.
                ik = clsD.Rows.Count - 1;
                if (Global.rsUms.RecordCount > 0)
                {
                    bFound = true;
                    bOhneUmsaetze = true;
                    // The merge is keyed on AuswDatum instead of BuchungsID for this variant.
                    UmsätzeToDataRowsMitZusatz(clsD, sSQLs, sSQLZus, "AuswDatum");
                }
                if (bFound)
                {
                    clsD.SummeVerticalDetail(-1, false, ik, true, true, 0);
                    clsD.AddEmptyRow();
                }
            }
            clsD.SummeVerticalDetail(-1, true, 1, false, true, 0);
            if (!bOhneUmsaetze)
            {
                if (mReload)
                    System.Windows.MessageBox.Show("Für diesen Zeitraum gibt es keine Umsätze.\r\nDie Auswertung ergibt deshalb keine Daten.\r\nDie vorherige Auswertung wird wieder geladen.",  "Auswertung", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                else
                    System.Windows.MessageBox.Show("Diese Auswertung ergab keine Daten!", "Auswertung", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                return false;
            }
            else
                return true;
        }

        /// <summary>
        /// Handles only the record at the recordset's current position. Tabs become spaces and the
        /// name is trimmed. An empty name or a zero amount is ignored.
        /// </summary>
        private static void SetEmpfValues(RecordSet rs, int iCol, double[,] EmpfWerte, bool[] bEmpfUms, string[] sEmpfFilter)
        {
            int ie = 0;
            double dBetrag = 0;
            string sName = "";
            string sNameU = "";

            dBetrag = MibelixProcs.BetragWert(rs.GetValue("Betrag"));
            sName = rs.GetValue("Name").Replace("\t", " ").Trim();
            sNameU = sName.ToUpper();
            if (!(sNameU == "") && !(dBetrag == 0))
            {
                // An exact match is tried first, then a match of the upper-case name in
                // AuswahlEmpfUpper, so "Meyer" and "MEYER" share a row.
                ie = Global.gAusw.AuswahlEmpf.IndexOf(sName);
                if (ie < 0)
                    ie = Global.gAusw.AuswahlEmpfUpper.IndexOf(sNameU);
                if (ie >= 0)
                {
                    bEmpfUms[ie] = true;
                    EmpfWerte[ie, iCol] += dBetrag;
                    // The filter uses the raw Name value, not the trimmed one, so it matches the
                    // stored text.
                    sEmpfFilter[ie] = "Name = '" + rs.GetValue("Name") + "'";
                }
            }
            ie = -1;
        }

        /// <summary>
        /// Same matching rules as SetEmpfValues, but it loops over every record from the current
        /// position to EOF.
        /// </summary>
        private static void SetEmpfZusatzValues(RecordSet rs, int iCol, double[,] EmpfWerte, bool[] bEmpfUms, string[] sEmpfFilter)
        {
            int ie = 0;
            double dsBetrag = 0;
            string sName = "";
            string sNameU = "";
            while (!rs.EOF)
            {
                dsBetrag = MibelixProcs.BetragWert(rs.GetValue("Betrag"));
                sName = rs.GetValue("Name").Replace("\t", " ").Trim();
                sNameU = sName.ToUpper();
                if (!(sNameU == "") && !(dsBetrag == 0))
                {
                    ie = Global.gAusw.AuswahlEmpf.IndexOf(sName);
                    if (ie < 0)
                        ie = Global.gAusw.AuswahlEmpfUpper.IndexOf(sNameU);
                    if (ie >= 0)
                    {
                        bEmpfUms[ie] = true;
                        EmpfWerte[ie, iCol] += dsBetrag;
                        sEmpfFilter[ie] = "Name = '" + rs.GetValue("Name") + "'";
                    }
                }
                rs.MoveNext();
                ie = -1;
            }
        }

        /// <summary>
        /// Merges the filtered main and Zusatz recordsets into one row list ordered by the first
        /// eight characters of sFeld, read as an integer. On equal keys the main booking comes
        /// first. rsUms must hold at least one record, and the key prefixes must be numeric,
        /// because Substring and Convert.ToInt32 throw otherwise.
        /// </summary>
        private static void UmsätzeToDataRowsMitZusatz(AuswDataTable clsD, string sSQL, string sSQLZus, string sFeld = "BuchungsID")
        {
            int iVal = 0;
            int iZusVal = 0;
            int i = 1;
            int j = 0;
            bool bM = true;
            Global.rsUms.MoveFirst();
            iVal = Convert.ToInt32(Global.rsUms.GetValue(sFeld).Substring(0, 8));
            if (Global.rsZus.RecordCount > 0)
            {
                Global.rsZus.MoveFirst();
                iZusVal = Convert.ToInt32(Global.rsZus.GetValue(sFeld).Substring(0, 8));
                j = 1;
            }
            else
            {
                j = -1;
                // 99999999 marks a side as used up. No eight-digit key can be larger, so the other
                // side always wins the comparison.
                iZusVal = 99999999;
            }
            while (bM)
            {
                // i > 0 and j > 0 mean each side still has records. Example: main keys 20240105
                // and 20240110 with one Zusatz key 20240107 give the order main, Zusatz, main.
                if (iVal <= iZusVal && i > 0)
                {
                    // bSplit is false, so main bookings with bit 2 add no row; their parts arrive
                    // as Zusatz rows.
                    UmsätzeToDataRow(clsD, sSQL, false);
                    Global.rsUms.MoveNext();
                    if (!Global.rsUms.EOF)
                    {
                        iVal = Convert.ToInt32(Global.rsUms.GetValue(sFeld).Substring(0, 8));
                        // Global.gLastBuchID takes the key of the main record that was just
                        // reached.
                        Global.gLastBuchID = Global.rsUms.GetValue(sFeld);
                    }
                    else
                    {
                        iVal = 99999999;
                        i = -1;
                    }
                }
                else if (j > 0)
                {
                    UmsZusatzToDataRow(clsD, sSQLZus, true);
                    Global.rsZus.MoveNext();
                    if (!Global.rsZus.EOF)
                    {
                        iZusVal = Convert.ToInt32(Global.rsZus.GetValue(sFeld).Substring(0, 8));
                    }
                    else
                    {
                        iZusVal = 99999999;
                        j = -1;
                    }
                }
                // The loop ends only when both sides are used up.
                bM = (i < 0 && j < 0) ? false : true;
            }
        }

        /// <summary>
        /// Adds every Zusatz record with a non-zero amount, in recordset order. It is used when a
        /// category has Zusatz records but no main bookings.
        /// </summary>
        private static void UmsZusatzToDataRows(AuswDataTable clsD, string sSQLZus)
        {
            double dsBetrag = 0;
            Global.rsZus.MoveFirst();
            while (!Global.rsZus.EOF)
            {
                dsBetrag = MibelixProcs.BetragWert(Global.rsZus.GetValue("Betrag"));
                if (dsBetrag != 0)
                {
                    AddUmsatzRow(clsD, Global.rsZus, dsBetrag, sSQLZus, true);
                }
                Global.rsZus.MoveNext();
            }
        }

        private static void UmsätzeToDataRow(AuswDataTable clsD, string sSQL = "", bool bSplit = false)
        {
            double dBetrag = 0;
            // The single | is the non-short-circuit OR on bools: a row is added when bit 2 is
            // clear or bSplit is set, and a zero amount adds none.
            if ((Global.rsUms.GetLong("Editstatus") & 2) == 0 | bSplit)
            {
                dBetrag = MibelixProcs.BetragWert(Global.rsUms.GetValue("Betrag"));
                if (dBetrag != 0)
                {
                    AddUmsatzRow(clsD, Global.rsUms, dBetrag, sSQL, false);
                }
            }
        }
        /// <summary>
        /// Adds the current Zusatz record unless its amount is zero. bSplit is not read here.
        /// </summary>
        private static void UmsZusatzToDataRow(AuswDataTable clsD, string sSQL = "", bool bSplit = false)
        {
            double dBetrag = 0;
            dBetrag = MibelixProcs.BetragWert(Global.rsZus.GetValue("Betrag"));
            if (dBetrag != 0)
            {
                AddUmsatzRow(clsD, Global.rsZus, dBetrag, sSQL, true);
            }
        }
        /// <summary>
        /// Builds one detail row of eight cells in the order set by AddGridHeader. The category
        /// cell is empty for IDs of 0 or below and for unknown IDs, and the account cell shows
        /// "(inaktiv)" for accounts not in Global.gKonten.
        /// </summary>
        private static void AddUmsatzRow(AuswDataTable clsD, RecordSet rs, double dBetrag, string sSQL, bool bZusatz = false)
        {
            AuswDataRow AuswR = new AuswDataRow();
            if (rs.GetLong("Kategorie") > 0)
            {
                if (Global.mKat.ItemById(rs.GetLong("Kategorie")) != null)
                    AuswR.Add(new AuswDataCell(0, Global.mKat.ItemById(rs.GetLong("Kategorie")).Name, 0, false, true, sSQL));
                else
                    AuswR.Add(new AuswDataCell(0, "", 0, false, true, sSQL));
            }
            else
                AuswR.Add(new AuswDataCell(0, "", 0, false, true, sSQL));
            if (Global.gKonten.ItemByID(rs.GetLong("KontoID")) != null)
                AuswR.Add(new AuswDataCell(0, Global.gKonten.ItemByID(rs.GetLong("KontoID")).KontoName, 0, false, false, sSQL));
            else
                AuswR.Add(new AuswDataCell(0, "(inaktiv)", 0, false, false, sSQL));
            AuswR.Add(new AuswDataCell(0, MibelixProcs.ConvHbci2DateString(rs.GetValue("AuswDatum")), 0, false, false, sSQL));
            AuswR.Add(new AuswDataCell(0, rs.GetValue("Name").Replace('\t', ' '), 0, false, false, sSQL));
            string sVWZ = rs.GetValue("VWZ").Replace('\t', ' ');
            // Without the flag, Verwendungszweck is cut to 60 characters.
            if (BralaLia.GetFlag(BralaLia.mibelixFlags.UmsatzListe_VWZ_All))
                AuswR.Add(new AuswDataCell(0, sVWZ, 0, false, false, sSQL));
            else
            {
                if (sVWZ.Length > 60)
                    sVWZ = sVWZ.Substring(0, 60);
                AuswR.Add(new AuswDataCell(0, sVWZ, 0, false, false, sSQL));
            }
            AuswR.Add(new AuswDataCell(0, rs.GetValue("Notiz").Replace('\t', ' '), 0, false, false, sSQL));
            AuswR.Add(new AuswDataCell(0, "", dBetrag, true, false, sSQL));
            // SaldoNach is passed as the text of the cell, which is marked numeric, and the amount
            // goes into the value.
            AuswR.Add(new AuswDataCell(0, rs.GetValue("SaldoNach"), 0, true, false, sSQL));
            if (bZusatz)
            {
                // A Zusatz row keeps its own ID as RowKey. RowData becomes the ID of the main
                // booking with the same account and BuchungsID, or the Zusatz ID if no such
                // booking exists.
                AuswR.RowKey = rs.GetLong("ID");
                int iKonto = rs.GetLong("KontoID");
                string bid = rs.GetValue("BuchungsID");
                // The BuchungsID is quote-escaped inside the SQL text, and the using block
                // disposes of the lookup recordset.
                using (RecordSet rst = new RecordSet("Select ID from Umsätze where KontoID = " + iKonto.ToString() + " and BuchungsID = '" + (bid ?? "").Replace("'", "''") + "'", Global.gDB))
                {
                    rst.MoveFirst();
                    if (!rst.EOF)
                        AuswR.RowData = rst.GetLong("ID");
                    else
                        AuswR.RowData = rs.GetLong("ID");
                }
            }
            else
            {
                AuswR.RowKey = rs.GetLong("ID");
                AuswR.RowData = rs.GetLong("ID");
            }
            clsD.Add(AuswR);
        }

        /// <summary>
        /// Counts the interval columns between two dates. Examples: month, 15 Nov 2023 to 10 Feb
        /// 2024 gives 2 - 11 + 12*1 + 1 = 4; year, 2022 to 2024 gives 3; quarter, Nov 2023 to Feb
        /// 2024 gives 2024*4+0 - (2023*4+3) + 1 = 2. A result of 0 becomes 1, and the absolute
        /// value is returned.
        /// </summary>
        public static int GetIntervals(DateTime vonStart, DateTime bisEnde, int iInterval)
        {
            int iIntervals = 0;
            switch (iInterval)
            {
                case (int)Global.eDarstellung.Monat:
                    iIntervals = bisEnde.Month - vonStart.Month + 12 * (bisEnde.Year - vonStart.Year) + 1;
                    break;
                case (int)Global.eDarstellung.Jahr:
                    iIntervals = bisEnde.Year - vonStart.Year + 1;
                    break;
                case (int)Global.eDarstellung.Tag:
                    // TotalDays is truncated toward zero, so a range ending later on the same day
                    // still gives 1.
                    iIntervals = (int)(bisEnde - vonStart).TotalDays + 1;
                    break;
                case (int)Global.eDarstellung.Woche:
                    {
                        System.Globalization.CultureInfo armDFI = new System.Globalization.CultureInfo("de-DE");
                        System.Globalization.Calendar kal = armDFI.Calendar;
                        System.Globalization.CalendarWeekRule calrule = armDFI.DateTimeFormat.CalendarWeekRule;
                        System.DayOfWeek dayofweek = armDFI.DateTimeFormat.FirstDayOfWeek;
                        int beginn = kal.GetWeekOfYear(vonStart,calrule,dayofweek);
                        int ende = kal.GetWeekOfYear(bisEnde,calrule,dayofweek);
                        // Within one year the de-DE week numbers are subtracted: weeks 10 to 14
                        // give 5. A start week of 52 or more belongs to the previous year, so the
                        // count is ende + 1, for example 52 and 3 give 4.
                        if (vonStart.Year == bisEnde.Year)  // Wochenauswertung innerhalb eines Jahres
                        {
                            if (beginn >= 52)  //Jahreswechsel -> ISO-Woche 1 ==> Ausnahmefall (Woche 52/53 des Vorjahres zählt noch)
                                iIntervals = ende + 1;
                            else
                                iIntervals = (ende - beginn) + 1;
                        }
                        else // Monatevergleich über Jahresende hinaus ==> Normalfall
                            iIntervals = (int)(((bisEnde - vonStart).TotalDays + ((int)kal.GetDayOfWeek(vonStart) - (int)dayofweek + 7) % 7) / 7) + 1;

                        break;
                    }
                default: // Quartal
                    int imon = vonStart.Year * 4 + (vonStart.Month - 1) / 3;
                    int imonend = bisEnde.Year * 4 + (bisEnde.Month - 1) / 3;
                    iIntervals = 1 + Math.Abs(imonend - imon);
                    break;
            }
            if (iIntervals == 0)
                iIntervals += 1;
            return Math.Abs(iIntervals);
        }

        /// <summary>
        /// Moves the cursor vonStart on by one interval. von and bis get the new interval, the
        /// cursor becomes the day after bis before bis is cut to bisEnde, and the method returns
        /// false once von lies after bisEnde.
        /// </summary>
        public static bool GetNextInterval(ref DateTime von, ref DateTime bis, ref DateTime vonStart, DateTime bisEnde, int iInterval)
        {
            DateTime ctmpdate;

            switch (iInterval)
            {
                case (int)Global.eDarstellung.Monat:  // Monat
                    if (!Global.gbBudget && Global.gfrmAusw != null)
                    {
                        // First month interval when rbVon is checked (budget mode or a missing
                        // form skip this branch). The callers pass d1 equal to the cursor, so von
                        // becomes the start date and bis becomes the month end, or bisEnde if that
                        // comes sooner.
                        if (Global.gfrmAusw.z.rbVon.IsChecked == true && bFirstInterval)  // Beginn des ersten Intervalles wenn ein anderer zeitlicher Beginn als ein Monatsanfang gewählt wird
                        {
                            if (von == vonStart)
                            {
                                if (new DateTime(vonStart.Year, vonStart.Month, 1) < vonStart)
                                    von = vonStart;
                                else
                                    von = new DateTime(vonStart.Year, vonStart.Month, 1);
                                ctmpdate = von.AddMonths(1);
                                if (ctmpdate.AddDays(-1) > bisEnde)
                                    bis = bisEnde;
                                else
                                    bis = new DateTime(vonStart.Year, vonStart.Month, 1).AddMonths(1).AddDays(-1);
                            }
                            else
                            {
                                if (von > bisEnde)
                                    return false;
                                von = new DateTime(vonStart.Year, vonStart.Month, 1);
                                bis = von.AddMonths(1).AddDays(-1);
                            }
                            break;
                        }
                    }
                    // Normal month step. For example, cursor 15 Jan 2024 gives 15 to 31 Jan with
                    // the cursor on 1 Feb, and the next call gives 1 to 29 Feb.
                    von = new DateTime(vonStart.Year, vonStart.Month, 1);
                    bis = von.AddMonths(1).AddDays(-1);
                    if (von < vonStart)
                        von = vonStart;
                    break;
                case (int)Global.eDarstellung.Tag:  // Tag
                    // Day intervals are a single day, and the cursor then moves to the next day.
                    von = vonStart;
                    bis = vonStart;
                    break;
                case (int)Global.eDarstellung.Jahr:  // Jahr
                    von = new DateTime(vonStart.Year, 1, 1);
                    bis = new DateTime(vonStart.Year, 12, 31);
                    if (von < vonStart)
                        von = vonStart;
                    if (bis > bisEnde)
                        bis = bisEnde;
                    break;
                // A week starts at the cursor. If that day is the culture's first day of the week
                // the interval lasts seven days; otherwise it ends the day before the next week
                // start. Example with a Monday start: a Wednesday cursor finds Monday at icounter
                // 6, so bis is Wednesday + 4, a Sunday.
                case (int)Global.eDarstellung.Woche:  // Woche
                    System.Globalization.CultureInfo armDFI = new System.Globalization.CultureInfo("de-DE");
                    System.Globalization.Calendar kal = armDFI.Calendar;
                    System.Globalization.CalendarWeekRule calrule = armDFI.DateTimeFormat.CalendarWeekRule;
                    System.DayOfWeek dayofweek = armDFI.DateTimeFormat.FirstDayOfWeek;
                    DateTime dtmp = new DateTime();
                    DayOfWeek doweek;
                    int icounter;

                    von = vonStart;
                    dtmp = von;
                    icounter = 1;
                    doweek = kal.GetDayOfWeek(dtmp);
                    if (doweek == dayofweek)  // danach = Montag; kein Datum verschieben (Montag kann z. B. auch Anfangsdatum sein)
                        bis = vonStart.AddDays(6);
                    else  // Wenn Beginn kein Montag so Datum maximal auf maximal nächsten Montag verschieben
                    {
                        while (!(doweek == dayofweek))
                        {
                            dtmp = von.AddDays(icounter++);
                            doweek = kal.GetDayOfWeek(dtmp);
                            // The scan stops after at most seven steps even if no week start was
                            // found.
                            if (icounter > 7) break; // Montag innerhalb von 7 Tagen
                        }
                        bis = vonStart.AddDays(icounter - 2);
                    }
                    break;
                default:  // Quartal
                    // Quarter start from the cursor's month, then the quarter end three months
                    // later minus one day, both cut to the cursor and bisEnde.
                    switch (vonStart.Month)
                    {
                        case 1:
                        case 2:
                        case 3:
                            von = new DateTime(vonStart.Year, 1, 1);
                            break;
                        case 4:
                        case 5:
                        case 6:
                            von = new DateTime(vonStart.Year, 4, 1);
                            break;
                        case 7:
                        case 8:
                        case 9:
                            von = new DateTime(vonStart.Year, 7, 1);
                            break;
                        default:
                            von = new DateTime(vonStart.Year, 10, 1);
                            break;
                    }
                    bis = von.AddMonths(3).AddDays(-1);
                    if (von < vonStart)
                        von = vonStart;
                    if (bis > bisEnde)
                        bis = bisEnde;
                    break;
            }
            // The cursor uses the uncut bis, so a cut last interval still moves the cursor past
            // bisEnde and the next call returns false.
            vonStart = bis.AddDays(1);
            if (bis > bisEnde)
                bis = bisEnde;
            // Cleared after every call, so the special first month interval applies only once per
            // run.
            bFirstInterval = false;
            return von > bisEnde ? false : true;
        }

        /// <summary>
        /// Sets von to the start of the period that contains bis: first of the month, first of the
        /// year, the same day, the quarter start, or a week start for weeks. It always returns
        /// true.
        /// </summary>
        public static bool GetLastInterval(ref DateTime von, DateTime bis, int iInterval)
        {
            switch (iInterval)
            {
                case (int)Global.eDarstellung.Monat:  // Monat
                    von = new DateTime(bis.Year, bis.Month, 1);
                    break;
                case (int)Global.eDarstellung.Jahr:  // Jahr
                    von = new DateTime(bis.Year, 1, 1);
                    break;
                case (int)Global.eDarstellung.Tag:  // Tag
                    von = bis;
                    break;
                case (int)Global.eDarstellung.Woche:  // Woche
                    {
                        DateTime dtmp = new DateTime();
                        dtmp = bis;
                        System.Globalization.CultureInfo armDFI = new System.Globalization.CultureInfo("de-DE");
                        System.Globalization.Calendar kal = armDFI.Calendar;
                        System.Globalization.CalendarWeekRule calrule = armDFI.DateTimeFormat.CalendarWeekRule;
                        System.DayOfWeek dayofweek = armDFI.DateTimeFormat.FirstDayOfWeek;
                        DayOfWeek doweek;
                        int icounter = -1;
                        doweek = kal.GetDayOfWeek(bis);
                        if (doweek == dayofweek)  //danach = Montag; kein Datum verschieben (Montag kann z. B. auch Anfangsdatum sein)
                        {
                            von = bis.AddDays(-6);
                        }
                        else  // Wenn Beginn kein Montag so Datum maximal auf maximal nächsten Montag verschieben
                        {
                            // The scan goes back from bis by up to seven days until it reaches the
                            // culture's first day of the week. Example with a Monday start: bis on
                            // a Wednesday gives dtmp on the Monday two days earlier.
                            while (!(doweek == dayofweek))
                            {
                                dtmp = bis.AddDays(icounter--);
                                doweek = kal.GetDayOfWeek(dtmp);
                                if (icounter < -7) break; // Montag innerhalb von 7 Tagen
                            }
                        }
                        von = dtmp;
                        break;
                    }
                default:  // Quartal
                    switch (bis.Month)
                    {
                        case 1:
                        case 2:
                        case 3:
                            von = new DateTime(bis.Year, 1, 1);
                            break;
                        case 4:
                        case 5:
                        case 6:
                            von = new DateTime(bis.Year, 4, 1);
                            break;
                        case 7:
                        case 8:
                        case 9:
                            von = new DateTime(bis.Year, 7, 1);
                            break;
                        default:
                            von = new DateTime(bis.Year, 10, 1);
                            break;
                    }
                    break;
            }
            return true;
        }

        /// <summary>
        /// Totals the current rsUms from its first record, with Ein and Aus reset first. Records
        /// without the Umsaetze right for their account are left out, as are records with bit 16 in
        /// Editstatus. Each amount is multiplied by the account rate and rounded to two decimals,
        /// then added by its sign. Example: 100.00 and -30.50 in EUR give Ein 100 and Aus -30.5.
        /// </summary>
        private static void BerechneSumme(ref double Ein, ref double Aus)
        {
            double dBetrag = 0;
            double dUmrech = 1;
            int iKontoID = 0;
            int iKontoTmp = 0;

            Global.rsUms.MoveFirst();
            Ein = 0;
            Aus = 0;
            while (!Global.rsUms.EOF)
            {
                iKontoID = Global.rsUms.GetLong("KontoID");
                if (BralaLia.Rechte.HasRight(BralaLia.mibelixRights.Umsaetze, iKontoID))
                {
                    if ((Global.rsUms.GetLong("Editstatus") & 16) == 0)  // kein Inputblocker
                    {
                        // The rate is fetched again only when the account changes from the
                        // previous record. For records sorted by account this means one fetch per
                        // account.
                        if (iKontoID != iKontoTmp)
                            dUmrech = GetUmrechnungKurs(iKontoID);
                        dBetrag = Math.Round(MibelixProcs.BetragWert(Global.rsUms.GetValue("Betrag")) * dUmrech, 2);
                        if (dBetrag < 0)
                            Aus += dBetrag;
                        else
                            Ein += dBetrag;
                    }
                }
                // iKontoTmp is updated for every record, including the ones that were left out.
                iKontoTmp = iKontoID;
                Global.rsUms.MoveNext();
            }
            Ein = Math.Round(Ein, 2);
            Aus = Math.Round(Aus, 2);
        }

        /// <summary>
        /// Throttles updates. Starting from 0, a value of 8 is shown and the threshold becomes 10,
        /// 9 is dropped, and 16 is shown with the threshold then at 20. Nothing happens when there
        /// is no window.
        /// </summary>
        private static void SetProgress(double dPcnt, string sText = "Fortschritt: ")
        {
            if (prg == null)
                return;
            if (dPcnt < dLastProgress)
                return;
            dLastProgress += 10;

            prg.Progress = dPcnt;
            prg.Text = sText;
        }

        private static void CancelAuswertung()
        {
            Global.Cancel = true;
        }

        /// <summary>
        /// Logs the cancellation and returns false, so the callers' return DoCancel() ends the
        /// evaluation as having no result. Global.Cancel is not reset here.
        /// </summary>
        private static bool DoCancel()
        {
            Global.WriteProtokoll("Cancel Auswertung");
            return false;
        }

        /// <summary>
        /// Current stored balance of an account times dUmrech. The cached account in Global.gKonten
        /// is used first, then the Konten table; an unknown ID gives 0.
        /// </summary>
        private static double GetSaldo(int KontoID, double dUmrech)
        {
            double retVal = 0;
            if (Global.gKonten.ItemByID(KontoID) != null)
                retVal = MibelixProcs.BetragWert(Global.gKonten.ItemByID(KontoID).Saldo) * dUmrech;
            else
            {
                using (RecordSet recSet = new RecordSet("Select * from Konten where ID = " + KontoID.ToString(), Global.gDB))
                {
                    recSet.MoveFirst();
                    if (!recSet.EOF)
                        retVal = MibelixProcs.BetragWert(recSet.GetValue("Saldo")) * dUmrech;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Rate for an account's currency, taken from gAusw.Konten. EUR, an empty currency or an
        /// account not in that list give 1. Otherwise the rate of the last matching entry in the
        /// stored rate list is used, since the loop does not stop at the first match. Any exception
        /// leaves the value at 1 unless a rate was already found.
        /// </summary>
        private static double GetUmrechnungKurs(int KontoID)
        {
            double dRetVal = 1.0;
            try
            {
                string sWaehrung = "";
                foreach (clsKonto cKonto in Global.gAusw.Konten)
                {
                    if (cKonto.KontoID == KontoID)
                    {
                        sWaehrung = cKonto.Waehrung.ToUpper();
                        break;
                    }
                }
                if (sWaehrung == "EUR" || sWaehrung == "")
                    return 1;
                foreach (Mibelix.Banco.Serialize.MibelixUmKurs umKurs in Mibelix.Banco.Option.BralaLia.Serializer.AllUsers.UmrechnungKurse.Kurs)
                {
                    if (umKurs.Währung == sWaehrung)
                    {
                        dRetVal = umKurs.Kurs;
                    }
                }
            }
            catch
            { }
            return dRetVal;

        }
    }
}
