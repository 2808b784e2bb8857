/*
 * Replaces account-statement and balance segments in a log string with placeholder lines.
 * HasUmsSaldo scans for marker strings and sets the two static flags, and RemoveUmsSaldo reads
 * those flags, so it must run after HasUmsSaldo on the same log. Because the flags are static, all
 * callers share them. Each remover cuts from a start marker up to the next end marker and writes a
 * placeholder line where the cut was made.
 */
using System;
using System.Collections.Generic;

namespace Mibelix.Banco.Exe
{
    public static class clsDSGVO
    {
        /// <summary>
        /// Only HasUmsSaldo sets these flags; while both keep their initial false, RemoveUmsSaldo
        /// runs both removers.
        /// </summary>
        public static bool gHasUms = false;
        public static bool gHasSaldo = false;
        /// <summary>
        /// Placeholders written where a segment is cut, each followed by a newline.
        /// </summary>
        public static string UMS = " *** UMSÄTZE *** ";
        public static string SALDO = " *** SALDO *** ";

        /// <summary>
        /// gHasSaldo und gHasUms setzen; True, wenn Umsatzsegmente vorhanden
        /// </summary>
        /// <param name="sLog">
        /// LOG-String
        /// </param>
        /// <returns></returns>
        public static bool HasUmsSaldo(string sLog)
        {
            // Both flags are cleared first, so a result from an earlier log never carries over;
            // sLog must not be null, because nothing here catches the exception.
            gHasUms = false;
            gHasSaldo = false;
            int idx = 0;

            #region Umsätze - Kennungen suchen

            // The markers are tried in turn and the first hit ends the search; only whether a
            // marker exists matters here, not where it is.
            idx = sLog.IndexOf("HIKAZ:");
            if (idx < 0)
                idx = sLog.IndexOf("HICAZ:");

            if (idx < 0)
                idx = sLog.IndexOf("------BeginUms------");

            if (idx < 0)
                idx = sLog.IndexOf("__ MibelixNet-Log _");

            gHasUms = (idx > -1);
            #endregion

            // When a statement marker exists, the balance flag is forced true as well, so
            // RemoveUmsSaldo then removes nothing; HISAL is checked only when no statement marker
            // was found.
            if (!gHasUms)
            {
                #region Saldo - Kennung suchen

                idx = sLog.IndexOf("HISAL:");
                gHasSaldo = (idx > -1);
                #endregion
            }
            else
                gHasSaldo = gHasUms;

            return gHasUms;
        }

        /// <summary>
        /// Umsatz- und Saldozeilen entfernen
        /// </summary>
        /// <param name="sLog">
        /// Log-String
        /// </param>
        /// <returns></returns>
        public static string RemoveUmsSaldo(string sLog)
        {
            // Each remover runs only when its flag is false, that is, when the last HasUmsSaldo
            // call did not find its marker.
            if (!gHasUms)
                sLog = RemoveUms(sLog);
            if (!gHasSaldo)
                sLog = RemoveSaldo(sLog);

            return sLog;
        }

        private static string RemoveUms(string sLog)
        {
            try
            {
                // One slot per marker pair; index i of sStartQuery belongs with index i of
                // sEndQuery, and iAnz must match the lengths of these arrays.
                int[] iStartUmsSeg = { -1, -1, -1, -1 };
                List<int> iFoundStartUmsSeg = new List<int>();
                List<int> iFoundEndSeg = new List<int>();
                int iAnz = 4;
                
                string[] sStartQuery = { "HIKAZ:", "HICAZ:", "------BeginUms------", "__________ MibelixNet-Log ____________" };
                string[] sEndQuery = { "HNHBS:", "HNHBS:", "------EndUms------", "WriteLogToDB" };
                int hnhbs = 0;
                string sNewLog = "";


                for (int i = 0; i < iAnz; i++)
                {
                    iStartUmsSeg[i] = sLog.IndexOf(sStartQuery[i]);
                }
                if (iStartUmsSeg[0] < 0 && iStartUmsSeg[1] < 0 && iStartUmsSeg[2] < 0 && iStartUmsSeg[3] < 0)
                    return sLog; //keine Umsätze

                // Positions are gathered marker by marker rather than in text order; the cut
                // loop below sorts them and merges overlapping segments.
                for (int i = 0; i < iAnz; i++)
                {
                    while (iStartUmsSeg[i] > -1)
                    {
                        iFoundStartUmsSeg.Add(iStartUmsSeg[i]);

                        // If the end marker is missing, -1 is stored; the segment then runs to
                        // the end of the log.
                        hnhbs = sLog.IndexOf(sEndQuery[i], iStartUmsSeg[i]);
                        iFoundEndSeg.Add(hnhbs);

                        // The search starts again one character past the current start to find the
                        // next occurrence of the same marker; the loop ends when IndexOf returns
                        // -1.
                        iStartUmsSeg[i] = sLog.IndexOf(sStartQuery[i], iStartUmsSeg[i] + 1);
                    }
                }

                if (iFoundStartUmsSeg.Count > 0)
                {
                    int[] aStart = iFoundStartUmsSeg.ToArray();
                    int[] aEnd = iFoundEndSeg.ToArray();
                    // Sorts the starts and moves each end along with its start, so the cut loop
                    // below sees the segments in text order.
                    Array.Sort(aStart, aEnd);
                    int iPos = 0;
                    for (int i = 0; i < aStart.Length; i++)
                    {
                        // Example: for "abHIKAZ:xyHNHBS:end", start 2 and end 10 give "ab" plus
                        // the placeholder line, iPos becomes 10, and the final append keeps
                        // "HNHBS:end".
                        int iEnd = aEnd[i] < 0 ? sLog.Length : aEnd[i];
                        //String festhalten
                        if (aStart[i] >= iPos)
                            sNewLog = sNewLog + sLog.Substring(iPos, aStart[i] - iPos) + UMS + Environment.NewLine;
                        // A start that lies before iPos falls inside an earlier cut, so it adds no
                        // text and no placeholder; Math.Max keeps iPos from moving back when that
                        // segment ends earlier.
                        iPos = Math.Max(iPos, iEnd);
                    }
                    //Letztes Ende
                    // The text after the last segment keeps its end marker, because the
                    // cut ends right before that marker.
                    sNewLog = sNewLog + sLog.Substring(iPos);
                }
                else
                    sNewLog = sLog;
                return sNewLog;
            }
            catch
            {
                // Any exception, including the NullReferenceException from a null log, replaces
                // the whole log with the placeholder alone.
                return UMS + Environment.NewLine;
            }
        }

        /// <summary>
        /// Uses the same cut scheme as RemoveUms with the single HISAL/HNHBS pair; the starts come
        /// from successive forward searches, so they are already in order and need no sort.
        /// </summary>
        private static string RemoveSaldo(string sLog)
        {
            // As in RemoveUms, a failure anywhere returns only the placeholder line.
            try
            {
                int iStartSaldoSeg = -1;
                List<int> iFoundStartSaldoSeg = new List<int>();
                List<int> iFoundEndSeg = new List<int>();
                int hnhbs = 0;
                string sNewLog = "";

                iStartSaldoSeg = sLog.IndexOf("HISAL:");

                if (iStartSaldoSeg < 0)
                    return sLog;
                while (iStartSaldoSeg > -1)
                {
                    iFoundStartSaldoSeg.Add(iStartSaldoSeg);                    
                    // Every HISAL segment ends at the next HNHBS; if none follows, the segment
                    // runs to the end of the log.
                    hnhbs = sLog.IndexOf("HNHBS:", iStartSaldoSeg);                    
                    iFoundEndSeg.Add(hnhbs);
                    iStartSaldoSeg = sLog.IndexOf("HISAL:", iStartSaldoSeg + 1);
                }

                if (iFoundStartSaldoSeg.Count > 0)
                {
                    int iPos = 0;
                    for (int i = 0; i < iFoundStartSaldoSeg.Count; i++)
                    {
                        int iEnd = iFoundEndSeg[i] < 0 ? sLog.Length : iFoundEndSeg[i];
                        //String festhalten
                        if (iFoundStartSaldoSeg[i] >= iPos)
                            sNewLog = sNewLog + sLog.Substring(iPos, iFoundStartSaldoSeg[i] - iPos) + SALDO + Environment.NewLine;
                        iPos = Math.Max(iPos, iEnd);
                    }
                    //Letztes Ende
                    sNewLog = sNewLog + sLog.Substring(iPos);
                }
                else
                    sNewLog = sLog;
                return sNewLog;
            }
            catch { return SALDO + Environment.NewLine; }
        }
    }
}
