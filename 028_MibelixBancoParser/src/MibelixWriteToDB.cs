/*
 * Stores a batch of parsed bank transactions for one account in the Umsätze table, taking either a
 * ready list or raw CAMT/MT940 text. Each public writer resets the per-run fields and then drives
 * one chain over the shared list m_Umsaetze: order it by booking date, fill or rebuild running
 * balances, give every entry a BuchungsID, match it against stored data, apply rules, delete the
 * stored rows of the reloaded days and insert the batch in one transaction. Afterwards a balance
 * gap to older stored rows can produce a correction row, and the account's balance fields are
 * updated. Failures are logged, shown in a message box and turned into false.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Linq;
using Mibelix.Banco.Option;
using Mibelix.Banco.Db;
using Mibelix.Banco.Procs;
using System.Reflection;
using Mibelix.Banco.Sepa;

namespace Mibelix.Banco.Parser
{
    /// <summary>
    /// An instance keeps a run's state in fields that every public writer overwrites.
    /// mDoStandardSort is static, so its value is shared by all instances.
    /// </summary>
    public class MibelixWriteToDB
    {
        public event CallbackEventHandler CallbackEvent;

        /// <summary>
        /// Status is 1 in every call made by this class, pcnt is a percentage from 0 to 100, and
        /// Text is the label of the current step.
        /// </summary>
        public delegate void CallbackEventHandler(int Status, double pcnt, string Text);

        /// <summary>
        /// The delegate is copied to a local first, so a handler removed between the null check and
        /// the call cannot turn the call into a null invocation.
        /// </summary>
        private void DoCallbackEvent(int Status, double pcnt, string Text)
        {
            var handler = CallbackEvent;
            if (handler != null)
            {
                handler(Status, pcnt, Text);
            }
        }
        
        /// <summary>
        /// This is the working list of the run. CheckOrder and the sort methods replace the
        /// reference with a new list. CheckSaldo inserts correction entries into whatever list the
        /// field holds, so if no reordering happened those entries also appear in the caller's own
        /// list.
        /// </summary>
        private List<MibelixUmsatz> m_Umsaetze;
        /// <summary>
        /// The connection is set by each writer before any helper that queries runs.
        /// </summary>
        private Connection m_DB;
        /// <summary>
        /// Account of the current run, used by helpers that build queries without a KontoID
        /// parameter.
        /// </summary>
        private int mKontoID = 0;
        /// <summary>
        /// Counts the correction entries created in this run, both those built in memory by
        /// GetKorrekturBuchung and those inserted by CheckKorrekturBuchung. A value above 0 makes
        /// the writers call ShowMsgKorrekturbuchung.
        /// </summary>
        private int mKorrekturbuchungen = 0;
        /// <summary>
        /// Dates and formatted amounts of those corrections. Both lists are always appended
        /// together, so index i of one belongs to index i of the other.
        /// </summary>
        private List<string> lKorrekturDatum = new List<string>();
        private List<string> lKorrekturBetrag = new List<string>();
        /// <summary>
        /// When false, the four-argument WriteToDatabase skips SucheUms and SetRegeln. Only the
        /// six-argument overload sets it to false, and that overload puts it back to true
        /// afterwards.
        /// </summary>
        private bool mRegelAbgleich = true;
        /// <summary>
        /// When true, SucheUms keeps each entry's parsed Status, and the four-argument writer skips
        /// WriteSaldo1822. Only the six-argument overload assigns it, so it keeps that value until
        /// the next such call.
        /// </summary>
        private bool mIsImport = false;
        /// <summary>
        /// When true, DeleteOldUms deletes nothing, and SetBuchungIDs continues after the highest
        /// stored counter of each day. The batch is then added next to the stored rows instead of
        /// replacing those days.
        /// </summary>
        private bool mNoUmsDelTag = false;
        /// <summary>
        /// Only the string overload sets this to true, just before it calls the list overload. The
        /// four-argument writer reads it to choose the ordering and then clears it. The other
        /// writers clear it when they start.
        /// </summary>
        private static bool mDoStandardSort = false;
        /// <summary>
        /// Holds lines gathered before the run's log header exists, such as the parser log and the
        /// date filter counts. The list overload and WritePayPalToDatabase write them after their
        /// header and then replace the list so they are not written again.
        /// </summary>
        private List<string> lTempLog = new List<string>();

        /// <summary>
        /// SammelIDs, AnzEinzel and AnzFound are parallel lists. Position i holds a collective
        /// order's SammelID, the number of its single orders and how many new entries matched one
        /// of them. SucheUmsSammel fills them, and SucheUms evaluates them after its loop.
        /// </summary>
        private List<int> SammelIDs = new List<int>();
        private List<int> AnzEinzel = new List<int>();
        private List<int> AnzFound = new List<int>();

        /// <summary>
        /// Bank codes compared with the account's BLZ, or with characters 4 to 11 of a 22-character
        /// account IBAN. A hit enables WriteSaldo1822, and the two BLZ_1822 codes also select
        /// SucheUmsInUms1822.
        /// </summary>
        private string BLZ_1822 = "50050222";
        private string BLZ_1822_2 = "50050201";
        private const string BLZ_BAADER = "70033100";

        /// <summary>
        /// Doubles every single quote so the value can sit inside a quoted SQL literal, and turns
        /// null into an empty literal. For example a'b becomes a''b.
        /// </summary>
        private static string SqlText(string Value)
        {
            return Value == null ? "" : Value.Replace("'", "''");
        }

        /// <summary>
        /// Stores the three run flags and delegates to the four-argument overload without a
        /// balance. It then restores mRegelAbgleich and mNoUmsDelTag to their defaults, so later
        /// calls through other overloads are unaffected. mIsImport is left as set.
        /// </summary>
        public bool WriteToDatabase(int KontoID, List<MibelixUmsatz> m_UmsIn, Connection db, bool Regelabgleich,
            bool IsImport, bool NoUmsDelTag)
        {
            mRegelAbgleich = Regelabgleich;
            mIsImport = IsImport;
            mNoUmsDelTag = NoUmsDelTag;
            bool Ok = WriteToDatabase(KontoID, m_UmsIn, db, "");
            mRegelAbgleich = true;
            mNoUmsDelTag = false;
            return Ok;                
        }

        /// <summary>
        /// Siehe auch WriteToDatabase(int KontoID, List<MibelixUmsatz> m_UmsIn, Connection db)
        /// </summary>
        /// <param name="KontoID"></param>
        /// <param name="m_UmsIn"></param>
        /// <param name="db"></param>
        /// <returns></returns>
        public bool WriteEBICSToDatabase(int KontoID, List<MibelixUmsatz> m_UmsIn, Connection db, bool SaveSaldo)
        {
            // Runs the chain in this order: CheckOrder, CheckSaldo, SetBuchungIDs, SucheUms,
            // SetRegeln, DeleteOldUms, insertion and the gap check. SaveUmsStand is not called;
            // only when SaveSaldo is true does the last closing balance reach the account record.
            // Ok is overwritten by each step, so the result reflects the last step that ran.
            string FirstID = "";
            int Count = 0;
            bool Ok = false;
            string Nummer = "";
            string BLZ = "";
            string Unterkonto = "";

            // The per-run fields are reset because they survive between calls on the same
            // instance. mDoStandardSort is cleared because this path always uses CheckOrder.
            mKontoID = KontoID;
            mKorrekturbuchungen = 0;
            lKorrekturDatum = new List<string>();
            lKorrekturBetrag = new List<string>();
            mDoStandardSort = false;
            try
            {
                Logger.Clear();
                Logger.CheckIfLog(false);
                Version VAss = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                Logger.WriteLog("", false);
                Logger.WriteLog("###### EBICS Umsätze in DB schreiben ###################################", false);
                Logger.WriteLog(db.DBPath(), false);
                Logger.WriteLog(VAss.Major.ToString() + "." + VAss.Minor.ToString() + "." + VAss.MajorRevision.ToString() + "." + VAss.MinorRevision.ToString(), false);
                Logger.WriteLog("------- " + m_UmsIn.Count().ToString() + " neue Umsätze --------------------", false);
                Logger.WriteLog(" für KontoID " + KontoID.ToString(), false);
                // The account number (falling back to the IBAN), bank code and sub-account come
                // from the first entry. They feed the log line and the correction message. The
                // empty catch covers an empty list or a missing Konto, which leaves these values
                // empty.
                try
                {
                    m_Umsaetze = new List<MibelixUmsatz>();
                    if (!string.IsNullOrEmpty(m_UmsIn[0].Konto.Nummer)) Nummer = m_UmsIn[0].Konto.Nummer;
                    else if (!string.IsNullOrEmpty(m_UmsIn[0].Konto.IBAN)) Nummer = m_UmsIn[0].Konto.IBAN;
                    if (!string.IsNullOrEmpty(m_UmsIn[0].Konto.BLZ)) BLZ = m_UmsIn[0].Konto.BLZ;
                    if (!string.IsNullOrEmpty(m_UmsIn[0].Konto.Unterkonto)) Unterkonto = m_UmsIn[0].Konto.Unterkonto;
                }
                catch
                {
                }
                Logger.WriteLog(" " + Nummer + "/" + BLZ + "/" + Unterkonto, false);
                // An empty batch ends the run as a success with nothing written.
                if (m_UmsIn.Count == 0) return true;
                try
                {
                    // Only the first entry's Konto receives the ID. A failure here is logged and
                    // the run continues.
                    m_UmsIn[0].Konto.ID = KontoID;
                }
                catch
                {
                    Logger.WriteLog("Konto-ID = null",false);
                }
                // From here on every helper works on the field, not on the parameter.
                m_Umsaetze = m_UmsIn;
                m_DB = db;
                // The percentages passed to the callback are fixed milestones of the chain, not
                // measured progress.
                DoCallbackEvent(1, 0, "CheckOrder");
                Logger.WriteLog("CheckOrder",false);
                // The list must run oldest-first before balances are chained and counters are
                // assigned per day.
                Ok = CheckOrder();
                DoCallbackEvent(1, 0, "CheckSaldo");
                Logger.WriteLog("CheckSaldo", false);
                Ok = CheckSaldo();
                DoCallbackEvent(1, 30, "SetBuchungIDs");
                Logger.WriteLog("SetBuchungIDs", false);
                // IDs are assigned after CheckSaldo, so correction entries inserted by CheckSaldo
                // are numbered along with the real ones.
                Ok = SetBuchungIDs();
                Logger.WriteLog("passende Einträge in Bestand und OffeneUmsätze suchen", false);
                // Matching must come before DeleteOldUms, because it reads the stored rows of the
                // same booking days to carry their categories, notes and status over to the new
                // entries.
                Ok = SucheUms(false);
                DoCallbackEvent(1, 50, "Regeln auf neue Umsätze anwenden");
                Logger.WriteLog("SetRegeln", false);
                Ok = SetRegeln(KontoID);
                Logger.WriteLog("alte Umsätze des jeweiligen Buchungstags löschen", false);
                // This removes every stored row of the batch's booking days, so the insertion
                // below does not duplicate them.
                Ok = DeleteOldUms(KontoID);
                // Returns the highest stored BuchungsID dated before the first new entry, or empty
                // when the account has no older rows. It anchors the gap check after insertion.
                string LastUmsBuchID = GetLastUmsBuchID();
                DoCallbackEvent(1, 60, "Umsätze in Datenbank schreiben");
                Logger.WriteLog("Umsätze in Datenbank schreiben", false);
                Count = UmsWriteDb(KontoID, ref FirstID);
                // The gap check needs both an older stored row and the UmsCheckMissing option.
                if (!string.IsNullOrEmpty(LastUmsBuchID))
                {
                    if (BralaLia.GetFlag(BralaLia.mibelixFlags.UmsCheckMissing))
                    {
                        Ok = CheckKorrekturBuchung(LastUmsBuchID);
                    }
                }
                if (SaveSaldo)
                {
                    Logger.WriteLog("Saldo in Datenbank schreiben", false);
                    // Writes the last entry's closing balance and booking date as the account
                    // balance, without the date comparison that CheckUmsSaldo makes.
                    Ok = SaveEBICSSaldo(KontoID);
                }
                if (mKorrekturbuchungen > 0) ShowMsgKorrekturbuchung(Nummer);
                Logger.WriteLog("###### EBICS Umsätze in DB schreiben fertig ###################################", false);
            }
            catch (Exception ex)
            {
                // Any exception from the chain lands here: it is logged, shown, and the result is
                // false. Steps that already wrote to the database are not undone by this handler.
                Logger.WriteLog("Parser: WriteEBICSToDatabase " + ex.ToString(), false);
                MessageBox.Show("Ein Fehler ist aufgetreten:\r\n" + ex.ToString(),
                    "Parser: WriteEBICSToDatabase", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            return Ok;
        }

        /// <summary>
        /// Parses raw statement text with the CAMT or MT940 parser and optionally drops entries
        /// booked before DatumVon. The list then goes to the four-argument overload, or to
        /// WritePayPalToDatabase when sSaldo holds a closing balance.
        /// </summary>
        public bool WriteToDatabase(int KontoID, string Ums, bool bCAMT, Connection db, string sSaldo = "", string DatumVon = "")
        {
            Logger.Clear();
            Connection cDB = db;
            List<MibelixUmsatz> m_UmsIn = new List<MibelixUmsatz>();
            string sLog = "";
            if (bCAMT)
            {
                MibelixCAMT cMibelixCAMT = new MibelixCAMT(Ums);
                m_UmsIn = cMibelixCAMT.Umsaetze;
                // The CAMT parser's log is captured here because the four-argument overload calls
                // Logger.Clear again. It travels through lTempLog and is rewritten after the new
                // header.
                sLog = Logger.Log;
            }
            else
            {
                MibelixMT940 cMibelixMT940 = new MibelixMT940(Ums);
                m_UmsIn = cMibelixMT940.Umsaetze;
            }
            // Unlike the list overloads, which treat an empty list as success, finding nothing in
            // the text counts as a failure here.
            if ( m_UmsIn.Count < 1)
            {
                DoCallbackEvent(1, 0, "Parser:WriteToDatabase - Keine Umsätze gefunden.  Länge = " + Ums.Length.ToString());
                Logger.WriteLog("Parser: WriteToDatabase - Keine Umsätze gefunden. Länge = " + Ums.Length.ToString(), false);
                return false;
            }
            lTempLog = new List<string>();
            if (!string.IsNullOrEmpty(sLog)) lTempLog.Add(sLog);
            // Dates are compared as integers from MibelixProcs.StringToInt. An entry whose value
            // is below DatumVon's is dropped, and one equal to it is kept. The counts before and
            // after filtering go to lTempLog.
            if (!string.IsNullOrEmpty(DatumVon))
            {
                lTempLog.Add("Parser: WriteToDatabase - Prüfe Datum (" + DatumVon + "): Ums Count vorher = " + m_UmsIn.Count.ToString());

                // This local list shadows the field of the same name. The field itself is only
                // assigned later, by the called overload.
                List<MibelixUmsatz> m_Umsaetze = new List<MibelixUmsatz>();
                int IntDatum = MibelixProcs.StringToInt(DatumVon);
                foreach (MibelixUmsatz ums in m_UmsIn)
                {
                    int IntUmsDat = MibelixProcs.StringToInt(ums.Buchungsdatum);
                    if (IntUmsDat < IntDatum) continue; // ältere Umsätze nicht übernehmen
                    m_Umsaetze.Add(ums);
                }
                m_UmsIn = m_Umsaetze;
                lTempLog.Add("Parser: WriteToDatabase - Prüfe Datum: Ums Count nachher = " + m_UmsIn.Count.ToString());
            }
            // mDoStandardSort makes the list overload run CheckOrder before assigning IDs.
            // WritePayPalToDatabase clears the flag again when it starts, so it only affects the
            // standard path.
            mRegelAbgleich = true;
            mDoStandardSort = true;
            // An empty sSaldo means the parsed balances are used. Any other value is treated as
            // the closing balance after the last entry.
            if (sSaldo == "") return WriteToDatabase(KontoID, m_UmsIn, cDB, "");
            else return WritePayPalToDatabase(KontoID, m_UmsIn, cDB, sSaldo);
        }
        /// <summary>
        /// Variant for screen-scraped entries. It orders with SortSSCUms, rebuilds every balance
        /// backwards from sSaldo, then runs the usual matching, rules, deletion and insertion, and
        /// ends with SaveUmsStand.
        /// </summary>
        public bool WriteSSCToDatabase(int KontoID, List<MibelixUmsatz> m_UmsIn, Connection db, string sSaldo)
        {
            string FirstID = "";
            int Count = 0;
            bool Ok = false;
            string Nummer = "";
            string BLZ = "";
            string Unterkonto = "";

            mKontoID = KontoID;
            mKorrekturbuchungen = 0;
            lKorrekturDatum = new List<string>();
            lKorrekturBetrag = new List<string>();
            // This path always orders through SortSSCUms, so the static flag is cleared.
            mDoStandardSort = false;
            try
            {
                Logger.Clear();
                Logger.CheckIfLog(false);
                Version VAss = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                Logger.WriteLog("", false);
                Logger.WriteLog("###### Screenscraping Umsätze in DB schreiben ###################################", false);
                Logger.WriteLog(db.DBPath(), false);
                Logger.WriteLog(VAss.Major.ToString() + "." + VAss.Minor.ToString() + "." + VAss.MajorRevision.ToString() + "." + VAss.MinorRevision.ToString(), false);
                Logger.WriteLog("------- " + m_UmsIn.Count().ToString() + " neue Umsätze --------------------", false);
                Logger.WriteLog(" für KontoID " + KontoID.ToString(), false);
                try
                {
                    m_Umsaetze = new List<MibelixUmsatz>();
                    if (!string.IsNullOrEmpty(m_UmsIn[0].Konto.Nummer)) Nummer = m_UmsIn[0].Konto.Nummer;
                    else if (!string.IsNullOrEmpty(m_UmsIn[0].Konto.IBAN)) Nummer = m_UmsIn[0].Konto.IBAN;
                    if (!string.IsNullOrEmpty(m_UmsIn[0].Konto.BLZ)) BLZ = m_UmsIn[0].Konto.BLZ;
                    if (!string.IsNullOrEmpty(m_UmsIn[0].Konto.Unterkonto)) Unterkonto = m_UmsIn[0].Konto.Unterkonto;
                }
                catch
                {
                }
                Logger.WriteLog(" " + Nummer + "/" + BLZ + "/" + Unterkonto, false);
                // An empty batch ends the run as a success with nothing written.
                if (m_UmsIn.Count == 0) return true;
                try
                {
                    m_UmsIn[0].Konto.ID = KontoID;
                }
                catch
                {
                    Logger.WriteLog("Konto-ID = null", false);
                }
                m_Umsaetze = m_UmsIn;
                m_DB = db;
                DoCallbackEvent(1, 0, "SortCollection");
                Logger.WriteLog("SortCollection",false);
                // Sorting by date and then by purpose text fixes the order inside a day. The
                // counter each entry receives from SetBuchungIDs therefore depends on its text
                // rather than on the order in which it arrived.
                Ok = SortSSCUms();
                Logger.WriteLog("BEGIN UMS",false);
                // The sorted list is written to the log for tracing.
                foreach (MibelixUmsatz ums in m_Umsaetze)
                {
                    Logger.WriteLog("      " + ums.Buchungsdatum + " " + ums.VWZ.GetAll('\t'), false);
                }

                DoCallbackEvent(1, 0, "CheckSaldo");
                Logger.WriteLog("CheckSaldo", false);
                // Bauspar false only changes the log text. With an empty sSaldo the parsed
                // balances are kept.
                Ok = CheckSSCSaldo(sSaldo,false);

                DoCallbackEvent(1, 30, "Neue Umsätze einlesen");
                Logger.WriteLog("SetBuchungIDs", false);
                // IDs are assigned after sorting, so they follow the date and text order.
                Ok = SetBuchungIDs();
                Logger.WriteLog("passende Einträge in Bestand und OffeneUmsätze suchen", false);
                Ok = SucheUms(false);
                DoCallbackEvent(1, 50, "Regeln auf neue Umsätze anwenden");
                Logger.WriteLog("SetRegeln", false);
                Ok = SetRegeln(KontoID);
                Logger.WriteLog("alte Umsätze des jeweiligen Buchungstags löschen", false);
                Ok = DeleteOldUms(KontoID);
                // Returns the highest stored BuchungsID dated before the first new entry, or empty
                // when there is none.
                string LastUmsBuchID = GetLastUmsBuchID();
                DoCallbackEvent(1, 60, "Umsätze in Datenbank schreiben");
                Logger.WriteLog("Umsätze in Datenbank schreiben", false);
                Count = UmsWriteDb(KontoID, ref FirstID);
                // Here the gap check is gated only by the UmsCheckMissing option.
                if (BralaLia.GetFlag(BralaLia.mibelixFlags.UmsCheckMissing)) Ok = CheckKorrekturBuchung(LastUmsBuchID);
                // Stamps today's date as UmsStand and lets CheckUmsSaldo update the account
                // balance from the last entry.
                Ok = SaveUmsStand(KontoID);
                if (mKorrekturbuchungen > 0) ShowMsgKorrekturbuchung(Nummer); // 17.09.2020
                Logger.WriteLog("###### Screenscraping Umsätze in DB schreiben fertig ###################################", false);
            }
            catch (Exception ex)
            {
                Logger.WriteLog("Parser: WriteSSCToDatabase " + ex.ToString(), false);
                MessageBox.Show("Ein Fehler ist aufgetreten:\r\n" + ex.ToString(),
                    "Parser: WriteSSCToDatabase", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            return Ok;
        }


        /// <summary>
        /// Schreibt Umsätze in Datenbank
        /// - erkennt Buchungen, die auch in Offene Umsätze bzw. im Bestand sind
        /// - schreibt nur Umsätze, die noch nicht in DB sind
        /// - löscht eventuell erneut eingelesene Umsätze vom gleichen Tag
        /// </summary>
        /// <param name="KontoID"></param>
        /// <param name="m_UmsIn"></param>
        /// <param name="db"></param>
        /// <returns></returns>
        public bool WriteToDatabase(int KontoID, List<MibelixUmsatz> m_UmsIn, Connection db, string Saldo = "")
        {
            // When Saldo is given, it is taken as the closing balance after the last entry and all
            // balances are rebuilt backwards from it. Otherwise CheckSaldo chains the parsed
            // balances.
            string FirstID = "";
            int Count = 0;
            bool Ok = false;
            string Nummer = "";
            string BLZ = "";
            string Unterkonto = "";
            // Set when the account belongs to one of the bank codes in the fields. Either flag
            // enables WriteSaldo1822, and Is1822 also selects SucheUmsInUms1822.
            bool Is1822 = false;
            bool IsBAADER = false;

            // mDoStandardSort is deliberately not reset here, because it is read below to choose
            // the ordering.
            mKontoID = KontoID;
            mKorrekturbuchungen = 0;
            lKorrekturDatum = new List<string>();
            lKorrekturBetrag = new List<string>();
            try
            {
                Logger.CheckIfLog(false);
                Logger.Clear();
                Version VAss = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                Assembly assembly = Assembly.GetExecutingAssembly();
                FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(assembly.Location);
                Logger.WriteLog("", false);
                Logger.WriteLog("###### Umsätze in DB schreiben ###################################", false);
                Logger.WriteLog(db.DBPath(), false);
                Logger.WriteLog(VAss.Major.ToString() + "." + VAss.Minor.ToString() + "." + VAss.MajorRevision.ToString() + "." + VAss.MinorRevision.ToString(),false);
                Logger.WriteLog(fvi.FileVersion, false);
                Logger.WriteLog("------- " + m_UmsIn.Count().ToString() + " neue Umsätze --------------------", false);
                Logger.WriteLog(" für KontoID " + KontoID.ToString(), false);
                if (!string.IsNullOrEmpty(Saldo)) Logger.WriteLog(" Saldo = " + Saldo, false);


                // Replays the lines collected by the string overload, then replaces the list so a
                // later run on this instance does not repeat them.
                foreach (string s in lTempLog)
                {
                    Logger.WriteLog(s, false);
                }
                lTempLog = new List<string>();

                try
                {
                    m_Umsaetze = new List<MibelixUmsatz>();
                    if (!string.IsNullOrEmpty(m_UmsIn[0].Konto.Nummer)) Nummer = m_UmsIn[0].Konto.Nummer;
                    else if (!string.IsNullOrEmpty(m_UmsIn[0].Konto.IBAN)) Nummer = m_UmsIn[0].Konto.IBAN;
                    if (!string.IsNullOrEmpty(m_UmsIn[0].Konto.BLZ)) BLZ = m_UmsIn[0].Konto.BLZ;
                    if (!string.IsNullOrEmpty(m_UmsIn[0].Konto.Unterkonto)) Unterkonto = m_UmsIn[0].Konto.Unterkonto;
                    // The bank is taken from the BLZ first. Otherwise a 22-character Nummer is
                    // read as an IBAN whose characters 4 to 11 hold the bank code. That matches
                    // the German IBAN layout: country code, two check digits, an eight-digit bank
                    // code and a ten-digit account number.
                    if (BLZ == BLZ_1822 || BLZ == BLZ_1822_2) Is1822 = true;
                    else if (BLZ == BLZ_BAADER) IsBAADER = true;
                    else if (Nummer.Length == 22)
                    {
                        if (Nummer.Substring(4, 8) == BLZ_1822 || Nummer.Substring(4, 8) == BLZ_1822_2) Is1822 = true; // Frankfurter Sparkasse
                        else if (Nummer.Substring(4, 8) == BLZ_BAADER) IsBAADER = true; // BAADER
                    }
                }
                catch
                {
                }
                Logger.WriteLog(" " + Nummer + "/" + BLZ + "/" + Unterkonto, false);
                // This empty check comes after the header reads, which are guarded by their own
                // catch. An empty batch still returns true.
                if (m_UmsIn.Count == 0) return true;
                try
                {
                    m_UmsIn[0].Konto.ID = KontoID;
                }
                catch
                {
                    Logger.WriteLog("Konto-ID = null",false);
                }
                // From here on every helper works on the field, not on the parameter.
                m_Umsaetze = m_UmsIn;
                m_DB = db;
                // There are two orderings. The standard one reverses a newest-first list by date,
                // fixes balances and then numbers the entries. The other numbers the entries as
                // delivered and then sorts by BuchungsID. That string order equals date order,
                // keeping the delivered order within a day, as long as all IDs have the same
                // length.
                if (mDoStandardSort)
                {
                    Logger.WriteLog("Standard Sortierung",false);
                    DoCallbackEvent(1, 0, "CheckOrder");
                    Logger.WriteLog("CheckOrder",false);
                    Ok = CheckOrder();
                    DoCallbackEvent(1, 0, "CheckSaldo");
                    Logger.WriteLog("CheckSaldo",false);
                    // For the selected banks, balances are first rebuilt backwards from the last
                    // entry's closing balance; imports skip this step. A given Saldo then rebuilds
                    // them once more from that value.
                    if ((Is1822 || IsBAADER) && !mIsImport)
                        Ok = WriteSaldo1822(); // FRANKFURTER SPARKASSE
                    if (string.IsNullOrEmpty(Saldo)) Ok = CheckSaldo();
                    else Ok = CheckSSCSaldo(Saldo, true);

                    DoCallbackEvent(1, 30, "SetBuchungIDs");
                    Logger.WriteLog("SetBuchungIDs", false);
                    // In the standard order, correction entries inserted by CheckSaldo are
                    // numbered here together with the real ones.
                    Ok = SetBuchungIDs();
                }
                else
                {
                    Logger.WriteLog("Nicht Standard Sortierung",false);
                    DoCallbackEvent(1, 30, "SetBuchungIDs");
                    Logger.WriteLog("SetBuchungIDs", false);
                    Ok = SetBuchungIDs();
                    DoCallbackEvent(1, 0, "CheckOrder");
                    Logger.WriteLog("CheckOrder",false);
                    // Numbering happens before this sort, so a newest-first delivery gets its
                    // counters in delivered order within each day.
                    Ok = SortUmsNachBuchungsID();
                    DoCallbackEvent(1, 0, "CheckSaldo");
                    Logger.WriteLog("CheckSaldo",false);
                    if ((Is1822 || IsBAADER) && !mIsImport)
                        Ok = WriteSaldo1822(); // FRANKFURTER SPARKASSE
                    if (string.IsNullOrEmpty(Saldo)) Ok = CheckSaldo();
                    else Ok = CheckSSCSaldo(Saldo,true);
                }
                // Cleared so that a direct call of this overload uses the non-standard ordering,
                // unless the string overload sets the flag again.
                mDoStandardSort = false;
                // With mRegelAbgleich false, no stored data is matched and no rules run. Entries
                // then keep their parsed categories and status.
                if (mRegelAbgleich)
                {
                    Logger.WriteLog("passende Einträge in Bestand und OffeneUmsätze suchen", false);
                    Ok = SucheUms(Is1822);
                    
                }
                if (mRegelAbgleich)
                {
                    DoCallbackEvent(1, 50, "Regeln auf neue Umsätze anwenden");
                    Logger.WriteLog("SetRegeln", false);
                    Ok = SetRegeln(KontoID);
                }
                Logger.WriteLog("alte Umsätze des jeweiligen Buchungstags löschen", false);
                // Deletion comes after matching, which still needs the stored rows of these days.
                // It comes before insertion, so a reloaded day ends up with only the new rows.
                Ok = DeleteOldUms(KontoID);
                // Returns the highest stored BuchungsID dated before the first new entry, or empty
                // when none exists.
                string LastUmsBuchID = GetLastUmsBuchID();
                DoCallbackEvent(1, 60, "Umsätze in Datenbank schreiben");
                Logger.WriteLog("Umsätze in Datenbank schreiben", false);
                Count = UmsWriteDb(KontoID, ref FirstID);
                // The gap check runs only when an older stored row exists and the UmsCheckMissing
                // option is on.
                if (!string.IsNullOrEmpty(LastUmsBuchID))
                {
                    if (BralaLia.GetFlag(BralaLia.mibelixFlags.UmsCheckMissing))
                    {
                        Ok = CheckKorrekturBuchung(LastUmsBuchID);
                    }

                }
                
                // Without a balance argument, SaveUmsStand only stamps UmsStand and lets
                // CheckUmsSaldo decide on the balance fields.
                Ok = SaveUmsStand(KontoID);
                if (mKorrekturbuchungen > 0) ShowMsgKorrekturbuchung(Nummer);
                Logger.WriteLog("###### Umsätze in DB schreiben fertig ###################################", false);
            }
            catch (Exception ex)
            {
                Logger.WriteLog("Parser: WriteToDatabase " + ex.ToString(), false);
                MessageBox.Show("Ein Fehler ist aufgetreten:\r\n" + ex.ToString(),
                    "Parser: WriteToDatabase", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            return Ok;
        }
        /// <summary>
        /// Rebuilds every balance backwards from sSaldo through CheckPayPalSaldo and stores sSaldo
        /// as the account balance. Logger.Clear is not called, so lines the string overload logged
        /// earlier stay in the log. This path has no gap check.
        /// </summary>
        public bool WritePayPalToDatabase(int KontoID, List<MibelixUmsatz> m_UmsIn, Connection db, string sSaldo)
        {
            string FirstID = "";
            int Count = 0;
            bool Ok = false;
            bool HasVorgemerkt = sSaldo != "";
            string Nummer = "";
            string BLZ = "";
            string Unterkonto = "";

            mKontoID = KontoID;
            mKorrekturbuchungen = 0;
            lKorrekturDatum = new List<string>();
            lKorrekturBetrag = new List<string>();
            mDoStandardSort = false;
            try
            {
                // The header is appended to the log that the string overload already started.
                Logger.CheckIfLog(false);
                Version VAss = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                Logger.WriteLog("", false);
                Logger.WriteLog("###### PayPal Umsätze in DB schreiben ###################################", false);
                Logger.WriteLog(db.DBPath(), false);
                Logger.WriteLog(VAss.Major.ToString() + "." + VAss.Minor.ToString() + "." + VAss.MajorRevision.ToString() + "." + VAss.MinorRevision.ToString(), false);
                Logger.WriteLog("------- " + m_UmsIn.Count().ToString() + " neue Umsätze --------------------", false);
                Logger.WriteLog(" für KontoID " + KontoID.ToString(), false);
                foreach (string s in lTempLog)
                {
                    Logger.WriteLog(s, false);
                }
                lTempLog = new List<string>();
                try
                {
                    m_Umsaetze = new List<MibelixUmsatz>();
                    // Unlike the other writers, the number shown in the log and the correction
                    // message has no IBAN fallback here.
                    if (!string.IsNullOrEmpty(m_UmsIn[0].Konto.Nummer)) Nummer = m_UmsIn[0].Konto.Nummer;
                    if (!string.IsNullOrEmpty(m_UmsIn[0].Konto.BLZ)) BLZ = m_UmsIn[0].Konto.BLZ;
                    if (!string.IsNullOrEmpty(m_UmsIn[0].Konto.Unterkonto)) Unterkonto = m_UmsIn[0].Konto.Unterkonto;
                }
                catch
                {
                }
                Logger.WriteLog(" " + Nummer + "/" + BLZ + "/" + Unterkonto, false);
                // An empty batch ends the run as a success with nothing written.
                if (m_UmsIn.Count == 0) return true;
                try
                {
                    m_UmsIn[0].Konto.ID = KontoID;
                }
                catch
                {
                    Logger.WriteLog("Konto-ID = null",false);
                }
                m_Umsaetze = m_UmsIn;
                m_DB = db;
                DoCallbackEvent(1, 0, "CheckOrder");
                Logger.WriteLog("CheckOrder",false);
                // CheckOrder puts the list oldest-first, which the backward balance rebuild below
                // needs.
                Ok = CheckOrder();
                DoCallbackEvent(1, 0, "CheckPayPalSaldo");
                Logger.WriteLog("CheckPayPalSaldo", false);
                // Every entry's opening and closing balance is derived from sSaldo, so any
                // balances delivered with the entries are replaced.
                Ok = CheckPayPalSaldo(sSaldo);
                DoCallbackEvent(1, 30, "SetBuchungIDs");
                Logger.WriteLog("SetBuchungIDs", false);
                Ok = SetBuchungIDs();
                Logger.WriteLog("passende Einträge in Bestand und OffeneUmsätze suchen", false);
                // Matching must run before DeleteOldUms, which removes the stored rows it reads.
                Ok = SucheUms(false);
                DoCallbackEvent(1, 50, "Regeln auf neue Umsätze anwenden");
                Logger.WriteLog("SetRegeln", false);
                Ok = SetRegeln(KontoID);
                Logger.WriteLog("alte Umsätze des jeweiligen Buchungstags löschen", false);
                Ok = DeleteOldUms(KontoID);
                DoCallbackEvent(1, 60, "Umsätze in Datenbank schreiben");
                Logger.WriteLog("Umsätze in Datenbank schreiben", false);
                // Inserts the batch in one transaction after its booking days were cleared.
                Count = UmsWriteDb(KontoID, ref FirstID);

                // sSaldo is written as the account balance before CheckUmsSaldo runs on the same
                // record.
                Ok = SaveUmsStand(KontoID, sSaldo);
                if (mKorrekturbuchungen > 0) ShowMsgKorrekturbuchung(Nummer);
            }
            catch (Exception ex)
            {
                Logger.WriteLog("Parser: WriteToDatabase " + ex.ToString(), false);
                MessageBox.Show("Ein Fehler ist aufgetreten:\r\n" + ex.ToString(),
                    "Parser: WritePayPalToDatabase", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            return Ok;
        }
        /// <summary>
        /// Finds the first entry whose booking date differs from the first entry's. If that date is
        /// earlier, the list is newest-first and is reversed into a new list. If it is later, or
        /// all dates are equal, nothing changes. Example: dates 5, 5, 3 compare 5 with 5, then 3
        /// with 5, so the list becomes 3, 5, 5.
        /// </summary>
        private bool CheckOrder()
        {
            // Index 0 is read unguarded, so the list must not be empty; every caller returns
            // earlier for an empty batch.
            int UmsBuchDatumFirstInt = MibelixProcs.StringToInt(m_Umsaetze[0].Buchungsdatum);
            int UmsBuchDatumLastInt;

            bool ReverseList = false;

            foreach (MibelixUmsatz ums in m_Umsaetze)
            {
                UmsBuchDatumLastInt = MibelixProcs.StringToInt(ums.Buchungsdatum);
                if (UmsBuchDatumLastInt == UmsBuchDatumFirstInt) continue;
                if (UmsBuchDatumLastInt < UmsBuchDatumFirstInt)
                {
                    ReverseList = true;
                    break;
                }
                else if (UmsBuchDatumLastInt > UmsBuchDatumFirstInt)
                {
                    break;
                }
            }
            if (ReverseList)
            {
                // Building a new list leaves the caller's list in its original order.
                System.Collections.Generic.List<MibelixUmsatz> tmpm_Umsaetze = new System.Collections.Generic.List<MibelixUmsatz>();
                for (int i = m_Umsaetze.Count - 1; i > -1; i--)
                {
                    tmpm_Umsaetze.Add(m_Umsaetze[i]);
                }
                m_Umsaetze = tmpm_Umsaetze;
            }
            return true;
        }
        /// <summary>
        /// Performs a stable sort by the BuchungsID string. If sorting throws, the list stays as it
        /// was. The result only tells whether any entry is present.
        /// </summary>
        private bool SortUmsNachBuchungsID()
        {
            try
            {
                List<MibelixUmsatz> CSortUms = m_Umsaetze.OrderBy(si => si.BuchungsID).ToList();
                m_Umsaetze = CSortUms;
            }
            catch
            {
            }
            return m_Umsaetze.Count > 0 ? true : false;
        }
        /// <summary>
        /// Sorts by booking date as text and then by purpose text. CheckOrder runs first, so
        /// entries with equal date and equal text keep the reversed input order, because OrderBy
        /// and ThenBy are stable.
        /// </summary>
        private bool SortSSCUms()
        {
            try
            {
                CheckOrder();
                List<MibelixUmsatz> CSortUms = m_Umsaetze.OrderBy(si => si.Buchungsdatum).ThenBy(si => si.VWZ.AsString).ToList();
                m_Umsaetze = CSortUms;
            }
            catch
            {
            }
            return m_Umsaetze.Count > 0 ? true : false;
        }

        /// <summary>
        /// Uses the last entry to decide whether the account record's balance fields are replaced.
        /// It only sets values; SaveUmsStand calls Update afterwards.
        /// </summary>
        private void CheckUmsSaldo(RecordSet rsKonten)
        {
            try
            {
                Logger.WriteLog("Parser: CheckUmsSaldo: Start",false);

                // The list is oldest-first at this point, so the last entry carries the newest
                // closing balance.
                MibelixUmsatz ums = m_Umsaetze[m_Umsaetze.Count - 1];
                if (ums != null)
                {
                    // If the account already has a Saldo, it is replaced only when the entry has a
                    // closing balance and the stored SaldoDatum is empty or earlier than the
                    // entry's booking date. Example: a stored date one day earlier is replaced,
                    // while a stored date on the same day or later keeps the stored balance.
                    if (rsKonten.GetValue("Saldo").Length > 0)
                    {
                        bool SaldoDatumLeer = string.IsNullOrEmpty(rsKonten.GetValue("SaldoDatum"));
                        DateTime SaldoDatum = MibelixProcs.ConvHbci2Date(rsKonten.GetValue("SaldoDatum"));
                        DateTime UmsDatum = MibelixProcs.ConvHbci2Date(ums.Buchungsdatum);
                        if (ums.SchlussSaldo.Wert != "")
                        {
                            Logger.WriteLog("Parser: CheckUmsSaldo: SchlussSaldo nicht leer",false);
                            if (SaldoDatum < UmsDatum || SaldoDatumLeer)
                            {
                                Logger.WriteLog("Parser: CheckUmsSaldo: SaldoDatum <  Buchungsdatum: " + SaldoDatum.ToString() + ", " + UmsDatum.ToString() + ", SaldoDatum leer = " + SaldoDatumLeer.ToString() + "SchlussSaldo = " + ums.SchlussSaldo.Wert, false);
                                rsKonten.SetValue("Saldo", ums.SchlussSaldo.Wert);
                                rsKonten.SetValue("SaldoDatum", ums.Buchungsdatum);
                                rsKonten.SetValue("SaldoAbruf", MibelixProcs.TodayHbci());
                                rsKonten.SetValue("SaldoStand", MibelixProcs.NowHbci());
                            }
                            else
                            {
                                Logger.WriteLog("Parser: CheckUmsSaldo: SaldoDatum >  Buchungsdatum: " + SaldoDatum.ToString() + ", "  + UmsDatum.ToString() + ", SaldoDatum leer = " + SaldoDatumLeer.ToString(),false);
                            }
                            
                        }
                        else Logger.WriteLog("Parser: CheckUmsSaldo: SchlussSaldo leer",false);
                    }
                    else
                    {
                        Logger.WriteLog("Parser: CheckUmsSaldo: kein Konto Saldo",false);
                        // With no stored Saldo, the last entry's balance, date, today and now are
                        // written unconditionally, even when the closing balance is empty.
                        rsKonten.SetValue("Saldo", ums.SchlussSaldo.Wert);
                        rsKonten.SetValue("SaldoDatum", ums.Buchungsdatum);
                        rsKonten.SetValue("SaldoAbruf", MibelixProcs.TodayHbci());
                        rsKonten.SetValue("SaldoStand", MibelixProcs.NowHbci());
                    }
                    // SaldoUms always receives the last closing balance, independent of the
                    // decision above.
                    rsKonten.SetValue("SaldoUms", ums.SchlussSaldo.Wert);
                }
            }
            catch(Exception ex)
            {
                Logger.WriteLog("Parser: CheckUmsSaldo " + ex.ToString(), false);
                MessageBox.Show("Ein Fehler ist aufgetreten:\r\n" + ex.ToString(),
                    "Parser.CheckUmsSaldo", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Queries the stored rows of the account dated before the first new entry, newest
        /// BuchungsID first, and returns the first row's BuchungsID. Dates are compared as text.
        /// </summary>
        private string GetLastUmsBuchID()
        {
            string SQL = "";
            string LastID = "";
            string First = m_Umsaetze[0].Buchungsdatum;
            // The two branches differ only in how the row count is limited for SQLite and for the
            // other database. Only the first row is read.
            if (m_DB.IsSQLite())
                SQL = "SELECT * FROM Umsätze WHERE KontoID = " + mKontoID.ToString() + " and Buchungsdatum < '" + SqlText(First) + "'  ORDER BY BuchungsID DESC Limit 10";
            else
                SQL = "SELECT TOP 10 * FROM Umsätze WHERE KontoID = " + mKontoID.ToString() + " and Buchungsdatum < '" + SqlText(First) + "' ORDER BY BuchungsID DESC";
            using (RecordSet rsUms = new RecordSet(SQL, m_DB))
            {
                rsUms.MoveFirst();
                if (!rsUms.EOF)
                {
                    LastID = rsUms.GetValue("BuchungsID");
                    Logger.WriteLog("Parser: GetLastUmsBuchID : First = " + First + " , LastID = " + LastID + ", SaldoNach = " + rsUms.GetValue("SaldoNach"), false);
                }
                    
            }
            // An empty string means the account has no older rows, and callers then skip the gap
            // check.
            return LastID;
        }

        /// <summary>
        /// Chains the balances through the list: sLast carries the previous entry's closing balance
        /// into the next entry. A missing opening balance is taken from sLast, and a missing
        /// closing balance is computed as opening plus amount. Where the chain does not close and
        /// the user option SaldoCheck is on, a correction entry for the difference is inserted
        /// before the current entry.
        /// </summary>
        private bool CheckSaldo()
        {
            MibelixUmsatz ums = new MibelixUmsatz();
            int ii = m_Umsaetze.Count;
            double dVal = 0;
            bool Check = BralaLia.Serializer.CurUser.Option.Flag.SaldoCheck;
            try
            {
                string sBetrag = "";
                string sAnfang = "";
                string sLast = "";
                string sEnd = "";
                // The loop runs by index rather than foreach because the list grows while it is
                // walked.
                for (int i = 0; i < m_Umsaetze.Count; i++)
                {
                    ums = m_Umsaetze[i];
                        
                    if (!string.IsNullOrEmpty(ums.Betrag.Wert))
                    {
                        
                        sBetrag = ums.Betrag.Wert;
                        sAnfang = ums.AnfangsSaldo.Wert;
                        sEnd = ums.SchlussSaldo.Wert;

                        // The first entry has no predecessor, so it is never compared.
                        if (sLast != "")
                        {
                            if (sAnfang == "")
                            {
                                sAnfang = sLast;
                                if (sEnd != "")
                                {
                                    // Opening missing but closing given: the gap is closing minus
                                    // previous closing minus amount. Example: a previous closing
                                    // of 100.00, an amount of 40.00 and a closing of 150.00 give
                                    // 10.00, so a correction of +10.00 starting at 100.00 is
                                    // inserted. Rounding to cents removes double noise, since 0.1
                                    // + 0.2 is not exactly 0.3.
                                    dVal = Math.Round((MibelixProcs.BetragWert(sEnd) - MibelixProcs.BetragWert(sAnfang) - MibelixProcs.BetragWert(sBetrag)), 2);
                                    if (dVal != 0 && Check)
                                    { 
                                        Logger.WriteLog("Parser: CheckSaldo - Hinzufügen, NextSaldo =  " + sEnd + ", Saldo = " + sAnfang, true);
                                        // Inserting at i moves the current entry to i + 1. The
                                        // extra increment puts i back on it, so the loop's own
                                        // increment moves on to the next entry instead of visiting
                                        // the correction.
                                        m_Umsaetze.Insert(i, GetKorrekturBuchung(ums, MibelixProcs.BetragWert(sLast), dVal));
                                        i++;
                                    }
                                    
                                }
                            }
                            else
                            {
                                // Opening given: the gap is opening minus previous closing.
                                // Example: a previous closing of 100.00 and an opening of 90.00
                                // give −10.00, and the correction runs from 100.00 to 90.00.
                                dVal = Math.Round((MibelixProcs.BetragWert(sAnfang) - MibelixProcs.BetragWert(sLast)),2);
                                if (dVal != 0 && Check)
                                {
                                    Logger.WriteLog("Parser: CheckSaldo - Hinzufügen, LastSaldo =  " + sLast + ", Saldo = " + sAnfang, true);
                                    m_Umsaetze.Insert(i, GetKorrekturBuchung(ums, MibelixProcs.BetragWert(sLast), dVal));
                                    i++;
                                }
                                    
                            }
                        }
                        if (sAnfang != ""
                            && sEnd == "")
                        {
                            // Example: an opening of 100.00 and an amount of −25.00 yield a
                            // closing of 75.00 in Betrag2String form.
                            sEnd = MibelixProcs.Betrag2String(MibelixProcs.BetragWert(sAnfang) + MibelixProcs.BetragWert(sBetrag));
                        }
                    }
                    // An entry without an amount skips the block above and receives the previous
                    // entry's balances, because the variables keep their last values.
                    sLast = sEnd;
                    ums.AnfangsSaldo.Wert = sAnfang;
                    ums.SchlussSaldo.Wert = sLast;
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLog("Parser: CheckSaldo " + ex.ToString(), false);
                MessageBox.Show("Ein Fehler ist aufgetreten:\r\n" + ex.ToString(),
                    "Parser: CheckSaldo", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Treats the last entry's closing balance as correct and walks backwards. Each entry gets
        /// closing equal to the running balance and opening equal to the running balance minus its
        /// amount. Example: a last closing of 500.00, a last amount of −20.00 and a previous amount
        /// of 100.00 give 520.00 to 500.00 for the last entry and 420.00 to 520.00 for the one
        /// before.
        /// </summary>
        private bool WriteSaldo1822()
        {
            MibelixUmsatz ums = new MibelixUmsatz();
            double dDiff = 0;
            double dSaldo = MibelixProcs.BetragWert(m_Umsaetze[m_Umsaetze.Count - 1].SchlussSaldo.Wert);
            Logger.WriteLog("Frankfurter Sparkasse Salden berechnen : Schlusssaldo = " + dSaldo.ToString(), false);
            for (int i = m_Umsaetze.Count - 1; i > -1; i--)
            {
                ums = m_Umsaetze[i];
                // The balances delivered for earlier entries are overwritten, not compared.
                ums.SchlussSaldo.Wert = MibelixProcs.Betrag2String(dSaldo);
                dDiff = MibelixProcs.BetragWert(ums.Betrag.Wert);
                dSaldo -= dDiff;
                ums.AnfangsSaldo.Wert = MibelixProcs.Betrag2String(dSaldo);
            }
            Logger.WriteLog("Frankfurter Sparkasse Salden berechnen : Berechnete Anfangssaldo = " + dSaldo.ToString(), false);
            return true;
        }
        /// <summary>
        /// Performs the same backward rebuild as WriteSaldo1822, but starts from the passed sSaldo.
        /// The running value is converted to text and parsed again at every step, and every entry
        /// is overwritten.
        /// </summary>
        private bool CheckPayPalSaldo(string sSaldo)
        {
            MibelixUmsatz ums = new MibelixUmsatz();
            double dBetrag = 0;
            Logger.WriteLog("PayPal Konto-Endsaldo: " + sSaldo, false);
            for (int i = m_Umsaetze.Count - 1; i > -1; i--)
            {
                ums = m_Umsaetze[i];
                dBetrag = MibelixProcs.BetragWert(ums.Betrag.Wert);
                ums.SchlussSaldo.Wert = sSaldo;
                // Example: a closing balance of 80.00 and an amount of −20.00 give this entry an
                // opening of 100.00, which becomes the previous entry's closing.
                sSaldo = MibelixProcs.Betrag2String(MibelixProcs.BetragWert(sSaldo) - dBetrag);
                ums.AnfangsSaldo.Wert = sSaldo;
                Logger.WriteLog("PayPal Konto-SaldoVor/Nach: " + sSaldo, false);
            }
            return true;
        }

        // neu 26.01.2018

        private bool CheckSSCSaldo(string sSaldo, bool Bauspar = false)
        {
            // Rebuilds balances backwards from sSaldo like CheckPayPalSaldo. With an empty sSaldo
            // nothing is changed, and Bauspar only picks the log text.
            MibelixUmsatz ums = new MibelixUmsatz();
            double dBetrag = 0;
            if (Bauspar) Logger.WriteLog("Bauspar Salden berechnen",false);
            else Logger.WriteLog("Screenscraping Salden berechnen", false);
            Logger.WriteLog(" Schluss-Saldo: " + sSaldo, false);
            if (!string.IsNullOrEmpty(sSaldo))
            {
                for (int i = m_Umsaetze.Count - 1; i > -1; i--)
                {
                    ums = m_Umsaetze[i];
                    dBetrag = MibelixProcs.BetragWert(ums.Betrag.Wert);
                    ums.SchlussSaldo.Wert = sSaldo;
                    sSaldo = MibelixProcs.Betrag2String(MibelixProcs.BetragWert(sSaldo) - dBetrag);
                    ums.AnfangsSaldo.Wert = sSaldo;
                    Logger.WriteLog("Betrag /  AnfangsSaldo " + dBetrag.ToString() + " / " +  sSaldo, false);
                }
            }

            return true;
        }
        /// <summary>
        /// Builds an in-memory correction entry dated like ums, with opening dSaldo, amount
        /// dBetrag, closing dSaldo + dBetrag, and a purpose text asking the user to fetch again
        /// from that date. Its BuchungsID comes from SetBuchungIDs when that runs after CheckSaldo.
        /// </summary>
        private MibelixUmsatz GetKorrekturBuchung(MibelixUmsatz ums, double dSaldo, double dBetrag)
        {
            MibelixUmsatz Ums = new MibelixUmsatz();
            try
            {
                // The el-GR culture uses a comma as the decimal separator, so −10 becomes
                // "-10,00".
                Ums.AnfangsSaldo.Wert = dSaldo.ToString("0.00", System.Globalization.CultureInfo.CreateSpecificCulture("el-GR"));
                Ums.Betrag.Wert = dBetrag.ToString("0.00", System.Globalization.CultureInfo.CreateSpecificCulture("el-GR"));
                // D marks a negative amount; anything else, zero included, gets C.
                if (dBetrag < 0) Ums.Betrag.Kennung = "D";
                else Ums.Betrag.Kennung = "C";
                Ums.SchlussSaldo.Wert = string.Format("{0:N}", MibelixProcs.Betrag2String(dSaldo + dBetrag));
                Ums.VWZ.Add("Automat. Korrekturbuchung");
                Ums.VWZ.Add("durch Banco (Umsatz fehlt)");
                Ums.VWZ.Add("Bitte holen Sie ab dem ");
                Ums.VWZ.Add(clsGlobal.HBCI2Date(ums.Buchungsdatum) + " Ihre Umsätze erneut");
                Ums.Buchungsdatum = ums.Buchungsdatum;
                Ums.AuswDatum = ums.Buchungsdatum;
                Ums.Wertstellungsdatum = ums.Wertstellungsdatum;
                Ums.Betrag.Waehrung = ums.Betrag.Waehrung;
                // These values are recorded for ShowMsgKorrekturbuchung. The counter below is
                // raised after the try, so every call is counted.
                lKorrekturBetrag.Add(MibelixProcs.FormatBetragOut(dBetrag));
                lKorrekturDatum.Add(ums.Buchungsdatum);
            }
            catch (Exception ex)
            {
                Logger.WriteLog("GetKorrekturBuchung: " + ex.ToString(), false);
                MessageBox.Show("Ein Fehler ist aufgetreten:\r\n" + ex.ToString(),
                    "Parser: GetKorrekturBuchung", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            mKorrekturbuchungen++;
            return Ums;
        }

        /// <summary>
        /// Always sets Logger.HasError. The message box only appears when the user option
        /// ShowMsgKorrekturbuchung is on. The wording depends on mKorrekturbuchungen: exactly 1
        /// lists the single correction, more than 5 gives only the count, and 2 to 5 list every
        /// date and amount.
        /// </summary>
        private void ShowMsgKorrekturbuchung(string sKtoNummer)
        {
            // Info über Korrekturbuchung

            // 11.06.2020 : Kontonamen statt Nummer
            Logger.HasError = true;
            if (BralaLia.Serializer.CurUser.Option.Flag.ShowMsgKorrekturbuchung)
            {

                // The account name replaces the passed number only when the Konten row exists and
                // its name is not empty.
                using (RecordSet rsKonto = new RecordSet("Select * from Konten where ID = " + mKontoID.ToString(), m_DB))
                {
                    rsKonto.MoveFirst();
                    if (!rsKonto.EOF)
                    {
                        string KtoName = rsKonto.GetValue("Kontoname");
                        if (!string.IsNullOrEmpty(KtoName)) { sKtoNummer = KtoName; } 
                    }
                }
                string sAlert = "";
                if (mKorrekturbuchungen == 1)
                {
                    sAlert = "Für das Konto >" + sKtoNummer + "< wurde die Korrekturbuchung \r\n\r\n";
                    for (int i = 0; i < lKorrekturBetrag.Count; i++)
                    {
                        sAlert += "Datum: " + MibelixProcs.ConvHbci2DateString(lKorrekturDatum[i]) + ", Betrag: " + lKorrekturBetrag[i] + " EUR";
                    }
                    sAlert += "\r\n\r\nangelegt, da der Saldo der übermittelten Umsätze Differenzen aufweist.\r\n";
                }
                else if (mKorrekturbuchungen > 5)
                {
                    sAlert = "Für das Konto >" + sKtoNummer + "< wurden " + mKorrekturbuchungen.ToString() + " Korrekturbuchungen angelegt, ";
                    sAlert += "da der Saldo der übermittelten Umsätze Differenzen aufweist.\r\n";
                }
                else
                {
                    sAlert = "Für das Konto " + sKtoNummer + " wurden folgende Korrekturbuchungen angelegt, ";
                    sAlert += "da der Saldo der übermittelten Umsätze Differenzen aufweist.\r\n";
                    for (int i = 0; i < lKorrekturBetrag.Count; i++)
                    {
                        sAlert += "\r\nDatum: " + MibelixProcs.ConvHbci2DateString(lKorrekturDatum[i]) + ", Betrag: " + lKorrekturBetrag[i] + " EUR";
                    }
                    sAlert += "\r\n";
                }
                sAlert += "\r\nBitte prüfen Sie die Umsätze und rufen Sie die Umsätze ggf. ab der Korrekturbuchung nochmal neu ab.\r\nDiese Anzeige kann über Extras > Optionen > Umsätze deaktiviert werden.";
                MessageBox.Show(sAlert, "Korrekturbuchung", 
                    MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        

        /// <summary>
        /// Gives each entry a BuchungsID made of the booking date and a counter padded to four
        /// digits. Example: dates D, D, E yield D0000, D0001, E0000. Counters above 9999 produce
        /// five digits, because PadLeft does not truncate.
        /// </summary>
        private bool SetBuchungIDs()
        {
            long BuchungsID = 0;
            string Buchungsdatum = "";
            foreach(MibelixUmsatz ums in m_Umsaetze)
            {
                // The counter restarts whenever the date differs from the previous entry's.
                // Entries must therefore be grouped by date; a day that appears again later starts
                // over at the same values.
                if (Buchungsdatum != ums.Buchungsdatum)
                {
                    // With mNoUmsDelTag the day continues after the highest stored counter.
                    // Otherwise it starts at 0, which reproduces the IDs of earlier fetches so
                    // SucheUmsInUms can find them.
                    if (mNoUmsDelTag) BuchungsID = GetLastBuchungsIDKontoDay(ums.Buchungsdatum);
                    else BuchungsID = 0;
                    Buchungsdatum = ums.Buchungsdatum;
                } 
                ums.BuchungsID = ums.Buchungsdatum + BuchungsID.ToString().PadLeft(4, '0');
                BuchungsID++;
            }
            return true;
        }
        /// <summary>
        /// Reads MAX(BuchungsID) of the day as text and returns its last four characters as a
        /// number plus one. Example: a value ending in 0007 gives 8. No row, an empty result, or a
        /// value of 11 characters or fewer gives 0.
        /// </summary>
        private int GetLastBuchungsIDKontoDay(string sDate)
        {
            // MAX is a string maximum, which matches numeric order only while all IDs of the day
            // have the same length.
            using(RecordSet rsUms = new RecordSet("Select MAX(BuchungsID) from Umsätze  where KontoID = " + mKontoID.ToString() + " and BuchungsDatum = '" 
                + SqlText(sDate) + "'", m_DB))
            {
                rsUms.MoveFirst();
                if (!rsUms.EOF)
                {
                    string res = rsUms.GetField(0);
                    if (string.IsNullOrEmpty(res)) return 0;
                    if (res.Length > 11) res = res.Substring(res.Length - 4, 4);
                    else return 0;
                    int ires = MibelixProcs.StringToInt(res);
                    return ires + 1;
                }
                else return 0;
            }
        }

        /// <summary>
        /// Loads every rule, ordered by Stand and Nr, and runs MibelixRegeln.RegelnAnwenden for
        /// each entry that was not found in stored Umsätze. Entries without a counter account first
        /// try to take account number and bank code from their purpose lines.
        /// </summary>
        private bool SetRegeln(int KontoID)
        {
            string sVWZ = "";
            int p = 0;
            int iprog = 0;
            int imax = m_Umsaetze.Count;
            RecordSet rsRegeln = new RecordSet("SELECT * FROM Regeln ORDER BY Stand, Nr",m_DB);
            // With no rules there is nothing to apply, and the run continues as a success.
            if (rsRegeln.RecordCount == 0) return true;
            int laststep = 0;
            int lastval = 0;
            try
            {
                MibelixRegeln Reg = new MibelixRegeln(rsRegeln, false);
                foreach (MibelixUmsatz ums in m_Umsaetze)
                {
                    // IsInUms entries already carry the categories stored or matched earlier, so
                    // rules are not applied to them.
                    if (ums.IsInUms) continue;
                    if (imax > 0)
                    {
                        // laststep is the percentage before the increment. A callback fires when
                        // it reaches a new multiple of 10 and reports the percentage after the
                        // increment. With 20 entries, about every second entry reports.
                        laststep = iprog++ * 100 / imax;
                        if (laststep % 10 == 0 && laststep != lastval)
                        {
                            DoCallbackEvent(1, (iprog * 100 / imax), "Regeln anwenden");
                            lastval = laststep;
                        }
                    }
                    // Only entries with neither a counter account number nor a bank code are
                    // parsed, so delivered values are never overwritten.
                    if (ums.GegenKonto.Nummer == "" && ums.GegenKonto.BLZ == "")
                    {
                        // GetNext is called VWZ.Count times to step through the purpose lines. A
                        // later matching line overwrites what an earlier one set.
                        for (int i = 0; i < ums.VWZ.Count; i++)
                        {
                            sVWZ = ums.VWZ.GetNext();
                            if (sVWZ.Length > 7) // KTO/BLZ11111111/77777777
                            {
                                // Example: KTO/BLZ123/456 gives Nummer 123 and BLZ 456. Without a
                                // second slash nothing is set.
                                if (sVWZ.Substring(0, 7) == "KTO/BLZ")
                                {
                                    p = sVWZ.IndexOf("/", 7);
                                    if (p > -1)
                                    {
                                        ums.GegenKonto.Nummer = sVWZ.Substring(7, p - 7);
                                        ums.GegenKonto.BLZ = sVWZ.Substring(p + 1);
                                    }
                                }
                                else if (sVWZ.Substring(0, 7) == "SB-UEB.") // SB-UEB. 11111111 77777777
                                {
                                    // The search for the space starts at 8, after the blank that
                                    // follows the prefix. Example: "SB-UEB. 123 456" finds the
                                    // space at 11, so Nummer is " 123" trimmed to 123, and BLZ is
                                    // 456.
                                    p = sVWZ.IndexOf(" ", 8);
                                    if (p > -1)
                                    {
                                        ums.GegenKonto.Nummer = sVWZ.Substring(7, p - 7).Trim();
                                        ums.GegenKonto.BLZ = sVWZ.Substring(p + 1).Trim();
                                    }
                                }
                            }
                        }
                    }
                    // Every entry that was not skipped reaches the rules, whether or not a counter
                    // account was found.
                    Reg.RegelnAnwenden(KontoID, ums, m_DB);
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLog("SetRegeln: " + ex.ToString(), false);
                MessageBox.Show("Ein Fehler ist aufgetreten:\r\n" + ex.ToString(),
                    "Parser: SetRegeln", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Sucht Umsätze in den offenen Umsätzen bzw. im Bestand
        /// </summary>
        /// <param name="b1822"></param>
        /// <returns></returns>
        private bool SucheUms(bool b1822 = false)
        {
            // Matches each new entry in a fixed cascade that stops at the first hit: stored
            // Umsätze of the same account and date range, then single open items, then Bestand
            // entries, then collective open items. Hits copy categories, notes and status into the
            // entry or mark it IsInUms. Direct debits can be flagged only when none of the first
            // three stages matched.
            bool CheckLa = false;
            bool bChkLa = false;
            bool bAvail_Offen = false;
            bool bAvail_Best = false;
            bool bAvail_Ums = false;
            bool bAvail_Sammel = false;
            bool bDoCheck = false;
            int ind2 = 0;
            var nums = m_Umsaetze.Count;
            var iprog = 0;
            var laststep = 0;
            // The collective-order tracking lists start empty for every run.
            SammelIDs = new List<int>();
            AnzEinzel = new List<int>();
            AnzFound = new List<int>();
            try
            {
                int KtoID = mKontoID;
                RecordSet rsO = new RecordSet();
                RecordSet rsB = new RecordSet();
                RecordSet rsU = new RecordSet();
                RecordSet rsS = new RecordSet();
                Logger.WriteLog("---Suche in Umsätze/Offen/Bestand---",false);
                // CheckLa becomes true only when funcUmsTimer is allowed, the UmsCheckLas flag is
                // on and CheckKtoFlagLas returns true for the account.
                if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.funcUmsTimer, false))
                {
                    if (BralaLia.Flag.UmsCheckLas)
                    {
                        if (CheckKtoFlagLas()) // Flag das Konto ist eingestellt
                        {
                            Logger.WriteLog(" Lastschriften für dieses Konto markieren",false);
                            CheckLa = true;
                        }
                    }
                    else
                    {
                        Logger.WriteLog(" Lastschriften für dieses Konto NICHT markieren",false);
                    }
                }
                
                // The four record sets are loaded once and searched for every entry. OffeneUmsätze
                // rows with SammelID 0 are single items; rows with another SammelID belong to
                // collective orders.
                rsO.Open("SELECT * FROM OffeneUmsätze WHERE KontoID = " + KtoID.ToString() + " AND Typ = 0 AND SammelID = 0",m_DB);
                bAvail_Offen = rsO.RecordCount > 0 ? true : false;
                Logger.WriteLog(" OffeneUmsätze vorhanden: " + bAvail_Offen.ToString(),false);
                
                // Bestand rows of other accounts are included when their AbgleichKonto is -1.
                rsB.Open("SELECT * FROM Bestand WHERE KontoID = " + KtoID.ToString() + " or AbgleichKonto = -1",m_DB);
                bAvail_Best = rsB.RecordCount > 0 ? true : false;
                Logger.WriteLog(" Bestand vorhanden: " + bAvail_Best.ToString() + "(" + rsB.RecordCount.ToString() + ")", false);
                
                // Stored rows are limited to the span from the first to the last new booking date,
                // which relies on the list being ordered oldest-first.
                rsU.Open("SELECT * FROM Umsätze WHERE KontoID = " + KtoID.ToString() 
                        + " AND BuchungsDatum >= '" + SqlText(m_Umsaetze[0].Buchungsdatum) 
                        + "' AND BuchungsDatum <= '" + SqlText(m_Umsaetze[m_Umsaetze.Count - 1].Buchungsdatum) 
                        + "' ORDER BY BuchungsID", m_DB);
                rsU.MoveFirst();
                bAvail_Ums = rsU.RecordCount > 0 ? true : false;
                Logger.WriteLog(" Umsätze vorhanden: Recordcount = " + rsU.RecordCount.ToString(), false);
                
                rsS.Open("SELECT * FROM OffeneUmsätze WHERE KontoID = " + KtoID.ToString()
                    + " AND Typ = 0 AND SammelID <> 0", m_DB);
                bAvail_Sammel = rsS.RecordCount > 0 ? true : false;
                Logger.WriteLog(" Sammelaufträge vorhanden: Recordcount = " + rsS.RecordCount.ToString(), false);

                Logger.WriteLog("Suche Ums",false);
                foreach (MibelixUmsatz ums in m_Umsaetze)
                {
                    bDoCheck = false;
                    ind2++;
                    if (nums > 0)
                    {
                        laststep = iprog++ * 100 / nums;
                        // Progress is reported on every tenth entry.
                        if (iprog % 10 == 0)
                        {
                            DoCallbackEvent(1, laststep, "Umsätze abgleichen - " + iprog.ToString() + " von " + nums.ToString());
                        }
                    }
                    Logger.WriteLog(" " + ind2.ToString() + ":" + ums.Buchungsdatum + ", " + ums.Name.GetFirst() + " / " + ums.VWZ.GetFirst() + " / " + ums.Betrag.Wert.ToString() + " / " + ums.SchlussSaldo.Wert.ToString(), false);
                    // Except for imports, the status is set to 1 before matching, and stored rows
                    // found later override it with their own status. LeseStatus 2 is kept; any
                    // other value becomes 1.
                    if (!mIsImport) ums.Status = 1; // sonst kein Text in vorhandenen Umsätzen
                    if (ums.LeseStatus != 2) ums.LeseStatus = 1;
                    if (bAvail_Ums)
                    {
                        // The b1822 variant matches on date, amount and counter account instead of
                        // on BuchungsID.
                        if (b1822) bDoCheck =  SucheUmsInUms1822(rsU, ums);
                        else bDoCheck = SucheUmsInUms(rsU, ums);
                    }
                    if (!bDoCheck)
                    {
                        if (bAvail_Offen)
                        {
                            // Runs only for entries the stored data did not claim. A hit deletes
                            // the matched open item.
                            bDoCheck = SucheUmsOffen(KtoID, rsO, ums);
                            Logger.WriteLog("   Offen: Found=" + bDoCheck.ToString(), false);
                        }
                    }
                    if (!bDoCheck) 
                    {
                        if (bAvail_Best)
                        {
                            // A Bestand hit may also update or delete the matched Bestand row.
                            bDoCheck = SucheUmsBestand(KtoID, rsB, ums, ref bChkLa);
                            Logger.WriteLog("   Bestand: Found=" + bDoCheck.ToString(), false);
                        }
                    }
                    if (!bDoCheck)
                    {
                        if (bAvail_Sammel)
                        {
                            // SucheUmsSammel flags categories through clsGlobal.mKat, so that
                            // object is created on demand first.
                            if (clsGlobal.mKat == null) clsGlobal.mKat = new MibelixKategorien(m_DB);
                            bDoCheck = SucheUmsSammel(KtoID, rsS, ums, ref bChkLa);
                        }
                        else bChkLa = true;

                        Logger.WriteLog("Check Lastschrift : Last: " + CheckLa.ToString() + ", Check: " + bChkLa.ToString() + ", Status:" + ums.Status.ToString() + ", GVCode: " + ums.GVCode.ToString() + ", Flag: " + ums.Flags.ToString(), false);
                        // Marking applies only to entries that reached this point unmatched, have
                        // Status 1, Flags 0 and one of the three GV codes. It sets Flags to 1 and
                        // appends Las+ to the rule trace.
                        if (CheckLa & bChkLa)
                        {
                            if (ums.Status == 1)
                            {
                                if ((ums.GVCode == "004") || (ums.GVCode == "005") || ums.GVCode == "105")
                                {
                                    if (ums.Flags == 0)
                                    {
                                        ums.Flags = 1;
                                        Logger.WriteLog("  Lastschrift markiert", false);
                                        ums.Regeln += "Las+";
                                    }
                                }
                            }
                        }
                    }

                }
                // A collective order is deleted when the integer percentage of matched single
                // orders exceeds 49. For example, 2 of 4 gives 50 and deletes it, while 1 of 3
                // gives 33 and keeps it.
                if (bAvail_Sammel)
                {
                    
                    for (int i = 0; i < SammelIDs.Count; i++)
                    {
                        int SID = SammelIDs[i];
                        int AnzE = AnzEinzel[i];
                        int AnzF = AnzFound[i];
                        // A collective order without single orders cannot be evaluated and is only
                        // logged.
                        if (AnzE > 0)
                        {
                            if (AnzF * 100 / AnzE > 49)
                            {
                                m_DB.Execute("Delete from OffeneUmsätze where SammelID = " + SID.ToString());
                                Logger.WriteLog("  Delete from OffeneUmsaetze : ID = " + SID.ToString(), false);
                            }
                        }
                        else Logger.WriteLog("  Sammelauftrag mit ID = " + SID.ToString() + " : AnzEinzel = 0", false);
                    }
                }

                rsO.Close();
                rsB.Close();
                rsU.Close();
                rsS.Close();
            }
            catch (Exception ex)
            {
                Logger.WriteLog("Parser: SucheUms " + ex.ToString(), false);
                MessageBox.Show("Ein Fehler ist aufgetreten:\r\n" + ex.ToString(),
                    "Parser: SucheUms ", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Returns true when the account row exists and its Flags value has the Lastschrift bit
        /// clear. A set bit or a missing row gives false.
        /// </summary>
        private bool CheckKtoFlagLas()
        {
            using (RecordSet rs = new RecordSet("select * from Konten where ID = " + mKontoID.ToString(), m_DB)){
                rs.MoveFirst();
                if (!rs.EOF)
                {
                    int iFlags = (int)rs.GetLong("Flags");
                    if ((iFlags & (int)MibelixKonto.konto_Flags.Lastschrift) == 0) return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Looks up the stored row with the same BuchungsID. This works because SetBuchungIDs gives
        /// an entry delivered again at the same position of its day the same ID. With equal amounts
        /// the user-maintained fields are copied into the new entry. With different amounts the
        /// entry counts as not found, and the later stages try it.
        /// </summary>
        private bool SucheUmsInUms(RecordSet rs, MibelixUmsatz ums)
        {
            bool bFound = false;
            try
            {
                rs.MoveFirst();
                // The record set is reused for all entries, so every search starts again from the
                // first row.
                rs.Find("BuchungsID", ums.BuchungsID);
                if (!rs.EOF)
                {
                    Logger.WriteLog("  in Umsätze gefunden", false);
                    double Db = MibelixProcs.BetragWert(rs.GetValue("Betrag"));
                    double Da = MibelixProcs.BetragWert(ums.Betrag.Wert);
                    // Amounts are compared as parsed numbers, so different text formats of the
                    // same value still match.
                    if (Db == Da)
                    {
                        ums.Kategorie = rs.GetLong("Kategorie");
                        ums.Kostenstelle = rs.GetLong("Kostenstelle");
                        ums.Status = rs.GetLong("Status");
                        // A stored LeseStatus of 2 is not copied, so the entry keeps the value
                        // that SucheUms set.
                        if (rs.GetLong("LeseStatus") != 2) ums.LeseStatus = rs.GetLong("LeseStatus");
                        ums.EditStatus = rs.GetLong("EditStatus");
                        ums.Flags = rs.GetLong("Flags"); // 01.07.21
                        ums.Notiz = rs.GetValue("Notiz");
                        ums.Steuer = rs.GetLong("Steuer");
                        ums.Datei = rs.GetValue("Datei");
                        ums.UmbID = rs.GetLong("UmbID");
                        ums.Name = new MibelixHbciText(rs.GetValue("Name"));
                        ums.Name_Original= new MibelixHbciText(rs.GetValue("Name_Original"));
                        // The stored VWZ replaces the delivered one only when the stored
                        // Vwz_Original is not empty. The stored original is copied in every case.
                        if (!string.IsNullOrEmpty(rs.GetValue("Vwz_Original")))
                            ums.VWZ = new MibelixHbciText(rs.GetValue("Vwz"));
                        ums.Vwz_Original = new MibelixHbciText(rs.GetValue("Vwz_Original"));
                        // IsInUms makes SetRegeln skip this entry, so the copied category stays.
                        ums.IsInUms = true;
                        bFound = true;
                        Logger.WriteLog("  Flags: = " + ums.Flags.ToString() + " : Status =  " + ums.Status.ToString(),false); // geändert !
                    }
                    else 
                    {
                        
                        // Notiz : Korrigierte Umsätze
                        int EditStatus = (int)rs.GetLong("EditStatus");
                        // With a split edit, the split rows stored in UmsZusatz for this
                        // BuchungsID are deleted, since the amount no longer matches.
                        if ((EditStatus & 2) == 2) // Umsatz wurde editiert
                        {
                            string strSql = "Delete from UmsZusatz where KontoID = " + ums.Konto.ID.ToString() + " and BuchungsID = '" + SqlText(ums.BuchungsID) + "'";
                            m_DB.Execute(strSql);
                        }
                        Logger.WriteLog("  !Betrag nicht identisch! " + ums.BuchungsID + ", " + Db.ToString() + " : " + Da.ToString(), false);
                    }
                }
                else
                {
                    Logger.WriteLog("  in Umsätze nicht gefunden: " + ums.BuchungsID, false);
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLog("Parser: SucheUmsInUms " + ex.ToString(), false);
                MessageBox.Show("Ein Fehler ist aufgetreten:\r\n" + ex.ToString(),
                    "Parser: SucheUmsInUms ", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            return bFound;
        }

        // 21.02.2020
        private bool SucheUmsInUms1822(RecordSet rs, MibelixUmsatz ums)
        {
            // Scans all stored rows of the date range for one with the same booking date, the same
            // amount text and a KontoNummer equal to the counter IBAN, or the counter number when
            // there is no IBAN. The first such row wins. Amounts are compared as strings here, so
            // equal values written in different formats do not match.
            bool bFound = false;
            try
            {
                rs.MoveFirst();
                string Dat, Betrag, KtoNr, Gegen;
                while (!rs.EOF)
                {
                    Dat = rs.GetValue("Buchungsdatum");
                    Betrag = rs.GetValue("Betrag");
                    KtoNr = rs.GetValue("KontoNummer");
                    Gegen = !string.IsNullOrEmpty(ums.GegenKonto.IBAN) ? ums.GegenKonto.IBAN : ums.GegenKonto.Nummer;
                    if (Dat == ums.Buchungsdatum && Betrag == ums.Betrag.Wert && KtoNr == Gegen)
                    {
                        Logger.WriteLog("  in 1822 Umsätze gefunden", false);
                        
                        string BIDold = rs.GetValue("BuchungsID");
                        bool SplittEdit = (ums.EditStatus & 2) == 2;
                        // When the new entry carries split edits and the matched row has a
                        // different BuchungsID, the split rows in UmsZusatz are moved to the new
                        // ID so they stay attached.
                        if (ums.BuchungsID != BIDold && SplittEdit) // SplittEdit
                        {
                            m_DB.Execute("Update UmsZusatz set BuchungsID = '" + SqlText(ums.BuchungsID) + "' where BuchungsID = '" + SqlText(BIDold) + "' and KontoID = " + mKontoID.ToString());
                            Logger.WriteLog("   Umsätze gesplittet", false);
                        }
                        ums.Kategorie = rs.GetLong("Kategorie");
                        ums.Kostenstelle = rs.GetLong("Kostenstelle");
                        ums.Status = rs.GetLong("Status");
                        if (rs.GetLong("LeseStatus") != 2) ums.LeseStatus = rs.GetLong("LeseStatus");
                        ums.EditStatus = rs.GetLong("EditStatus");
                        ums.Flags = rs.GetLong("Flags"); // 01.07.21
                        ums.Notiz = rs.GetValue("Notiz");
                        ums.Steuer = rs.GetLong("Steuer");
                        ums.Datei = rs.GetValue("Datei");
                        ums.Name = new MibelixHbciText(rs.GetValue("Name"));
                        ums.Name_Original = new MibelixHbciText(rs.GetValue("Name_Original"));
                        // Unlike SucheUmsInUms, VWZ is always taken from the stored row, and UmbID
                        // is not copied.
                        ums.VWZ = new MibelixHbciText(rs.GetValue("Vwz"));
                        ums.Vwz_Original = new MibelixHbciText(rs.GetValue("Vwz_Original"));
                        ums.IsInUms = true;
                        bFound = true;
                        Logger.WriteLog("  Flags: = " + ums.Flags.ToString() + " : Status =  " + ums.Status.ToString(), false); // geändert !
                        Logger.WriteLog("  Datum: = " + Dat + " : Betrag =  " + Betrag + " :Konto = " + KtoNr, false);
                        // The search ends at the first match, so two identical payments on the
                        // same day both match the same stored row.
                        return bFound;
                    }
                    rs.MoveNext();
                }
                Logger.WriteLog("  in 1822 Umsätze nicht gefunden: " + ums.BuchungsID + ", " + ums.Betrag?.ToString() + ", " + ums.GegenKonto.IBAN, false);
            }
            catch (Exception ex)
            {
                Logger.WriteLog("Parser: SucheUmsInUms1822 " + ex.ToString(), false);
                MessageBox.Show(ex.Message, "Parser: SucheUmsInUms1822 ");
                return false;
            }
            return bFound;
        }

        /// <summary>
        /// Sucht übereinstimmung mit offenem Umsatz
        ///     Bedingungen : 
        ///     Betrag
        ///     Gegenkonto/BLZ oder Name UND VWZ
        /// -> übernimmt Kategorie, Notiz und löscht den entsprechende Eintrag
        /// </summary>
        /// <param name="rs"></param>
        /// <param name="ums"></param>
        /// <returns></returns>
        private bool SucheUmsOffen(int KontoID, RecordSet rs, MibelixUmsatz ums)
        {
            // Amounts are compared as absolute values, so an open item stored with the opposite
            // sign still matches.
            bool bFound = false;
            long l_Kat = 0;
            double dAk = 0;
            double dRs = Math.Abs(MibelixProcs.BetragWert(ums.Betrag.Wert));
            try
            {
                rs.MoveFirst();
                Logger.WriteLog("Parser: SucheUmsOffen ",false);
                
                while (!rs.EOF)
                {
                    dAk = Math.Abs(MibelixProcs.BetragWert(rs.GetValue("Betrag")));
                    Logger.WriteLog("Parser: SucheUmsOffen Vergleich  " + dAk.ToString() + " und " + dRs.ToString(), false);
                    if (dAk == dRs)
                    {
                        Logger.WriteLog("Parser: SucheUmsOffen Vergleich OK  ",false);
                        // The account test runs only when the entry has some counter-account data:
                        // IBAN, BIC, number, or a BLZ. With none of them, the open item is not
                        // used.
                        if (!((ums.GegenKonto.IBAN == "")
                            && (ums.GegenKonto.BIC == "")
                            && (ums.GegenKonto.Nummer == ""))
                            || (ums.GegenKonto.BLZ != ""))
                        {
                            //Gegenkonto wird bereits überprüft, da viele Gutschriften mit dem selben Betrag
                            //in den offenen Umsätzen sind. Außerdem sollte dann zumindest der Empfänger/Auftraggeber
                            //übereinstimmen.
                            if (CompareKontoBLZ(rs, ums, false))
                            {
                                Logger.WriteLog("Parser: SucheUmsOffen CompareKontoBLZ OK  ", false);
                                l_Kat = rs.GetLong("Kategorie");
                                // A category is copied only when the open item has one that is
                                // positive or -2 and the entry has none yet. The source is noted
                                // in Regeln as Off:id:Kat:category+.
                                if ((l_Kat > 0 || l_Kat == -2) && ums.Kategorie == 0)
                                {
                                    ums.Kategorie = (int)l_Kat;
                                    ums.Regeln += "Off:" + rs.GetLong("id").ToString() + ":Kat:" + l_Kat.ToString() + "+"; // 09.10.22
                                    Logger.WriteLog("Parser: SucheUmsOffen Regel = " + ums.Regeln, false);
                                }
                                else
                                {
                                    Logger.WriteLog("Parser: SucheUmsOffen Kategorie : Umsatz >" + ums.Key + "< , Offene Umsatz >" + l_Kat.ToString() + "<", false);
                                }
                                // A note already on the entry, for example one copied from stored
                                // Umsätze, is not replaced.
                                if (string.IsNullOrEmpty(ums.Notiz)) 
                                { 
                                    ums.Notiz = rs.GetValue("Notiz");
                                    Logger.WriteLog("Parser: SucheUmsOffen Notiz = >" + ums.Notiz + "<", false);
                                }
                                else Logger.WriteLog("Parser: SucheUmsOffen Notiz (alt) = >" + ums.Notiz + "<", false);
                                // Deleting the matched row keeps this open item from being matched
                                // again by a later entry in the run, since the same record set
                                // serves every entry.
                                rs.Delete(true);
                                bFound = true;
                                // The first matching open item ends the search.
                                break;
                            }
                            else
                            {
                                Logger.WriteLog("Parser: SucheUmsOffen CompareKontoBLZ Not OK  ", false);
                            }
                        }
                        else
                            Logger.WriteLog("Parser: SucheUmsOffen IBAN/BIC leer ",false);
                    }
                    rs.MoveNext();
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLog("Parser: SucheUmsOffen " + ex.ToString(), false);
                MessageBox.Show("Ein Fehler ist aufgetreten:\r\n" + ex.ToString(),
                    "Parser: SucheUmsOffen ", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            return bFound;
        }
        /// <summary>
        /// Sucht im Bestand
        /// ums.LeseStatus
        ///     1 = Neu
        ///     0 = Zwischengespeichert -> wird noch neu eingelesen
        ///     2 = verworfen (keine Kategorie gefunden) -> nicht mehr einlesen
        /// </summary>
        /// <param name="rs"></param>
        /// <param name="ums"></param>
        /// <returns></returns>
        private bool SucheUmsBestand(int KontoID, RecordSet rs, MibelixUmsatz ums, ref bool bDoChk)
        {
            // Tries every active Bestand row in turn, choosing the comparison by Typ. Planning
            // types below BT_LegEmpf use PlanAbgleich, BT_LegEmpf uses LegitimierteEmpfaenger, and
            // all others use BestandAbgleich. The first hit returns true at once and leaves bDoChk
            // unchanged.
            bool bFound = false;
            bool bKat = false; //08.011.22 
            bool bLegEmpf = false; //24.01.21 
            long l_Kat = 0;
            long l_Typ = 0;
            try
            {
                rs.MoveFirst();
                while (!rs.EOF)
                {
                    if (rs.GetLong("Status") != 8) // 24.06.2017 Status 8 = Inaktiv
                    {
                        l_Kat = rs.GetLong("Kategorie"); 
                        l_Typ = rs.GetLong("Typ");
                        bLegEmpf = false; // 17.12.21 Nur bei LeghEmpfänger auf true, da bei anderen evtl. für jeden Umsatz eine Notiz verwendet wird
                        // PlanAbgleich also updates or deletes the matched planning row, so a hit
                        // moves that plan on or closes it.
                        if (l_Typ >= (int)MibelixUmsatz.BestType.BT_Planung && l_Typ < (int)MibelixUmsatz.BestType.BT_LegEmpf)
                            bKat = PlanAbgleich(rs, ums);
                        else if (l_Typ == (int) MibelixUmsatz.BestType.BT_LegEmpf)
                        {
                            bKat = LegitimierteEmpfaenger(rs, ums);
                            bLegEmpf = true;
                            Logger.WriteLog("SucheUmsBestand: LegitimierteEmpfaenger - Kategorie = " + bKat.ToString() + " / LegEmpf = " + bLegEmpf.ToString(), false);
                        }
                        else bKat = BestandAbgleich(rs, ums);

                        // Ordinary hits pass their category, by the same rule as for open items,
                        // and their note to the entry. Legitimised-recipient hits return without
                        // changing either.
                        if (bKat && !bLegEmpf)
                        {
                            Logger.WriteLog("SucheUmsBestand : bKat && !bLegEmpf",false);
                            l_Kat = rs.GetLong("Kategorie");
                            if ((l_Kat > 0 || l_Kat == -2) && ums.Kategorie == 0)
                            {
                                ums.Kategorie = (int)l_Kat;
                                //25.10.22 Statistik benötigt "Bes:xxx:Kat:xxx"           
                                MibelixKategorien KatTmp = new MibelixKategorien(m_DB);
                                // A fresh MibelixKategorien is loaded for each such hit only to
                                // flag the category as used. The trace goes to Regeln.
                                if (KatTmp.ItemById((int)l_Kat) != null)
                                {
                                    Logger.WriteLog("  Kat zuweisen: " + ums.Kategorie.ToString() + " / " + KatTmp.ItemById((int)l_Kat).Name,false);
                                    KatTmp.ItemById((int)l_Kat).WasUsed= true;
                                }
                                else
                                    Logger.WriteLog("  Kat zuweisen: " + ums.Kategorie.ToString() + " / KatID = " + l_Kat.ToString(),false);
                                ums.Regeln += "Bes:" + rs.GetLong("id").ToString() + ":Kat:" + l_Kat.ToString() + "+";
                            }
                            if (string.IsNullOrEmpty(ums.Notiz))
                            {
                                ums.Notiz = rs.GetValue("Notiz");
                                Logger.WriteLog("Parser: SucheUmsBestand Notiz = >" + ums.Notiz + "<", false);
                            }
                            else Logger.WriteLog("Parser: SucheUmsBestand Notiz (alt) = >" + ums.Notiz + "<", false);
                            // A hit ends the search without reaching the bDoChk assignment below.
                            return true; // 27.10.2017 return true statt bFound = true;
                        }
                        Logger.WriteLog("SucheUmsBestand : NOT bKat && !bLegEmpf", false);
                        if (bKat & bLegEmpf)
                        {
                            Logger.WriteLog("SucheUmsBestand : return true", false);
                            return true; // 17.12.21 return true; bei LegEmpfänger
                        }
                        // wenn nur abgeglichen auf Empfängerkonto in Legitimierten Empfänger bFound ist ansonsten immer True
                        bFound = bKat;
                    }
                    else
                    {
                        Logger.WriteLog("SucheUmsBestand: Status = 8: " + rs.GetValue("Betrag") + " / " + rs.GetValue("VWZ"), false);
                    }
                    rs.MoveNext();
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLog("Parser: SucheUmsBestand " + ex.ToString(), false);
                MessageBox.Show("Ein Fehler ist aufgetreten:\r\n" + ex.ToString(),
                    "Parser: SucheUmsBestand ", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            // Every hit returns earlier, so reaching this point means no row matched. bFound is
            // false here and bDoChk becomes true.
            bDoChk = !bFound;
            return bFound;
        }
        /// <summary>
        /// Neue Betragsaufteilung
        /// </summary>
        /// <param name="rs"></param>
        /// <param name="ums"></param>
        /// <returns></returns>
        private bool SucheUmsSammel(int KontoID, RecordSet rsSammel, MibelixUmsatz ums, ref bool bDoChk)
        {
            // Looks only at the first row still in the collective record set. If its amount equals
            // the entry's absolute amount, the whole collective order is treated as booked at
            // once. Otherwise the entry is compared with that order's single orders, and the
            // counts go to the tracking lists that SucheUms evaluates afterwards.
            bool bFound = false;
            try
            {
                rsSammel.MoveFirst();
                if (!rsSammel.EOF)
                {
                    int SammelID = (int)rsSammel.GetLong("SammelID");
                    // The collective amount is not made absolute, so only a positive stored sum
                    // can equal the absolute entry amount.
                    double dBsam = MibelixProcs.BetragWert(rsSammel.GetValue("Betrag"));
                    double dU = Math.Abs(MibelixProcs.BetragWert(ums.Betrag.Wert));
                    Logger.WriteLog("Parser: SucheUmsSammel - Sammelbetrag Vergleich : " + dBsam.ToString() + " ,  " + dU.ToString(), true);
                    if (dU == dBsam)
                    {
                        // All open items of the collective order are deleted and the row leaves
                        // the record set, so the next call sees the next collective order. bDoChk
                        // stays unchanged on this path.
                        m_DB.Execute("Delete from OffeneUmsätze where SammelID = " + SammelID.ToString());
                        rsSammel.RemoveRow();
                        Logger.WriteLog("Parser: SucheUmsSammel - Delete from OffeneUmsaetze : ID = " + SammelID.ToString(), false);
                        return true;

                    }
                    // A collective order is registered only once, with zero counts, in all three
                    // parallel lists.
                    if (SammelIDs.IndexOf(SammelID) < 0)
                    {
                        SammelIDs.Add(SammelID);
                        AnzEinzel.Add(0);
                        AnzFound.Add(0);
                    }
                    double dB = 0;
                    string sNA = "";
                    string sGK = "";
                    using (RecordSet rsSammelE = new RecordSet("Select * from SammelEinzel where SammelID = " + SammelID.ToString(), m_DB))
                    {
                        rsSammelE.MoveFirst();
                        // The count and any hit are written to the last positions of AnzEinzel and
                        // AnzFound.
                        AnzEinzel[AnzEinzel.Count - 1] = rsSammelE.RecordCount;
                        while (!rsSammelE.EOF)
                        {
                            dB = MibelixProcs.BetragWert(rsSammelE.GetValue("Betrag"));
                            Logger.WriteLog("Parser: SucheUmsSammel - Einzelbetrag Vergleich : " + dB.ToString() + " ,  " + dU.ToString(), true);
                            if (dB == dU)
                            {
                                sNA = rsSammelE.GetValue("Name").Trim('\t').Trim();
                                sGK = rsSammelE.GetValue("Konto_Empf");
                                Logger.WriteLog("Parser: SucheUmsSammel - Vergleich : >" + sNA + "< , >" + ums.Name.AsString + "< : >" + sGK + "< , >" + ums.GegenKonto.Nummer + "<", true);
                                // A single order matches on equal amount, equal name (after
                                // trimming tabs and spaces from the stored one) and equal counter
                                // account number.
                                if (sNA == ums.Name.AsString && sGK == ums.GegenKonto.Nummer)
                                {
                                    Logger.WriteLog("Parser: SucheUmsSammel - Found", true);

                                    ums.Kategorie = (int)rsSammelE.GetLong("Kategorie");
                                    if (clsGlobal.mKat.ItemById(ums.Kategorie) != null) clsGlobal.mKat.ItemById(ums.Kategorie).WasUsed = true;
                                    // Clearing KategorieString makes UmsWriteDb store the numeric
                                    // category instead of resolving a name. IsInUms keeps
                                    // SetRegeln from changing it.
                                    ums.KategorieString = "";
                                    ums.IsInUms = true;
                                    bFound = true;
                                    Logger.WriteLog("  In Sammel-Einzelauftrag gefunden: " + ums.Kategorie.ToString(), false);
                                    AnzFound[AnzFound.Count - 1]++;
                                    break;
                                }
                            }
                            rsSammelE.MoveNext();
                        }
                    } // using
                    if (!bFound) Logger.WriteLog("  in Sammel-Einzelaufträge nicht gefunden: " + ums.BuchungsID, false);
                }
                else
                {
                    Logger.WriteLog("  in Sammelaufträge nicht gefunden: " + ums.BuchungsID, false);
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLog("Parser: SucheUmsSammel " + ex.ToString(), false);
                MessageBox.Show("Ein Fehler ist aufgetreten:\r\n" + ex.ToString(),
                    "Parser: SucheUmsSammel", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            // bDoChk becomes true only when no single order matched.
            bDoChk = !bFound;
            return bFound;
        }

        /// <summary>
        /// If the account has stored rows, this deletes all of them for each booking date in the
        /// batch, so a reloaded day is replaced entirely by the new entries.
        /// </summary>
        private bool DeleteOldUms(int KontoID)
        {
            // With mNoUmsDelTag the stored rows stay, and the new rows are added beside them with
            // continued counters.
            if (mNoUmsDelTag) return true;
            string LastDate = "";
            try
            {
                int p = 0;
                int imax = m_Umsaetze.Count;
                using(RecordSet rsUms = new RecordSet("Select count(*) from Umsätze where KontoID = " + KontoID.ToString(), m_DB))
                {
                    rsUms.MoveFirst();
                    int ind = MibelixProcs.StringToInt(rsUms.GetField(0));
                    // An account with no stored rows needs no deletion.
                    if (ind < 1) return true;
                    Logger.WriteLog("Parser: DeleteOldUms : " + ind.ToString() + " Umsätze vorhanden", false);
                }
                foreach (MibelixUmsatz ums in m_Umsaetze)
                {
                    // A date is deleted when it differs from the previous entry's, so grouping by
                    // date means one statement per day. Entries without an amount neither trigger
                    // a deletion nor change the current date.
                    if (LastDate != ums.Buchungsdatum && ums.Betrag.Wert != "")
                    {
                        LastDate = ums.Buchungsdatum;
                        m_DB.Execute("DELETE FROM [Umsätze] WHERE KontoID = " + KontoID.ToString()
                            + " AND BuchungsDatum = '" + SqlText(LastDate) + "'");
                        DoCallbackEvent(1, (p * 100 / imax), "Prüfe alte Umsätze : " + MibelixProcs.ConvHbci2DateString(LastDate));
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLog("Parser: DeleteOldUms " + ex.ToString(), false);
                MessageBox.Show("Ein Fehler ist aufgetreten:\r\n" + ex.ToString(),
                    "Parser: DeleteOldUms ", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Schreibt alle neuen Umsätze in Datenbank
        /// ums.LeseStatus : 0, 1, 2
        ///     0 : aus Bestand, bereits bei SucheUms überprüft
        ///     1 : Neu
        ///     2 : verworfen
        /// </summary>
        /// <param name="KontoID"></param>
        /// <param name="FirstID"></param>
        /// <returns></returns>
        private int UmsWriteDb(int KontoID, ref string FirstID)
        {
            // updated: 30.09.2018 EditStatus + Umbuchungstatus
            int Count = 0; // Anzahl der Umsätze
            // Counts entries handed to UmsWriteDBVorgemerkt instead of being inserted.
            int iExt = 0;
            // ID = 0 selects an empty set that only supplies the columns for AddNew.
            RecordSet rsUms = new RecordSet("Select * from Umsätze where ID = 0", m_DB);
            RecordSet rsEx = new RecordSet("Select * from UmsZusatz where ID = 0", m_DB);
            MibelixKategorie Kat = new MibelixKategorie();
            int ItemID = 0;
            int ExtraID = 0;


            int nums = m_Umsaetze.Count;
            var iprog = 0;
            var lastval = 0;

            bool TransOffen = false;
            try
            {
                long BtPos = 0;
                bool Pos = false;
                // Row IDs start at the current maxima plus one and are counted up in memory for
                // each new row.
                ItemID = GetMax("ID", "Umsätze", true);
                ExtraID = GetMax("ID", "UmsZusatz", true);
                RecordSet rsKat = new RecordSet("Select * from Kategorien", m_DB);
                // BeginTrans's result tells the catch whether there is a transaction to roll back.
                TransOffen = m_DB.BeginTrans();
                // Index 0 is read unguarded, so this needs a non-empty list; every writer returns
                // before this point for an empty batch.
                FirstID = m_Umsaetze[0].BuchungsID;
                foreach (MibelixUmsatz ums in m_Umsaetze)
                {
                    // Progress is reported when the processed percentage reaches a new multiple of
                    // 10. 0 % is never reported, because lastval starts at 0.
                    iprog = Count * 100 / nums;
                    if (iprog % 10 == 0 && iprog != lastval)
                    {
                        DoCallbackEvent(1, iprog, "Umsätze in Datenbank schreiben - " + Count.ToString() + " von " + nums.ToString());
                        lastval = iprog;
                    }
                    // Vorgemerkt entries are handed on and skipped, so they get no Umsätze row and
                    // are not counted.
                    if (ums.Vorgemerkt) // Paypal
                    {
                        UmsWriteDBVorgemerkt(ums, KontoID);
                        iExt++;
                        continue;
                    }
                    // Entries without amount text are skipped and not counted.
                    if (string.IsNullOrEmpty(ums.Betrag.Wert))
                    {
                        Logger.WriteLog("Parser:UmsWriteDb: Umsatz Betrag = 0 ", false);
                        continue;
                    }
                    rsUms.AddNew();
                    rsUms.SetLong("ID", ItemID++);
                    rsUms.SetLong("KontoID", KontoID);
                    // The IBAN is stored in preference to the account number, and the BIC in
                    // preference to the bank code.
                    if (ums.GegenKonto.IBAN != "" && ums.GegenKonto.IBAN != null) rsUms.SetValue("KontoNummer", ums.GegenKonto.IBAN);
                    else rsUms.SetValue("KontoNummer", ums.GegenKonto.Nummer);
                    if (ums.GegenKonto.BIC != "" && ums.GegenKonto.BIC != null) rsUms.SetValue("BLZ_Konto", ums.GegenKonto.BIC);
                    else  rsUms.SetValue("BLZ_Konto", ums.GegenKonto.BLZ);
                    rsUms.SetValue("Betrag", ums.Betrag.Wert);
                    rsUms.SetValue("Währung", ums.Betrag.Waehrung);
                    // Einnahme is 1 when the amount text contains no minus sign, so zero counts as
                    // income.
                    Pos = ums.Betrag.Wert.IndexOf("-") < 0;
                    rsUms.SetLong("Einnahme", Pos ? 1 : 0);
                    rsUms.SetValue("Name", ums.Name.GetAll('\t'));
                    rsUms.SetValue("Name_Original", ums.Name_Original.GetAll('\t'));
                    rsUms.SetValue("VWZ", ums.VWZ.GetAll('\t'));
                    rsUms.SetValue("Vwz_Original", ums.Vwz_Original.GetAll('\t'));
                    rsUms.SetValue("BuchungsID", ums.BuchungsID);
                    rsUms.SetValue("BuchungsDatum", ums.Buchungsdatum);
                    rsUms.SetValue("WertstellungsDatum", ums.Wertstellungsdatum);
                    // When no evaluation date was set, the booking date is used.
                    if (ums.AuswDatum == "" || ums.AuswDatum == null) rsUms.SetValue("AuswDatum", ums.Buchungsdatum);
                    else rsUms.SetValue("AuswDatum", ums.AuswDatum);
                    rsUms.SetValue("Buchungstext", ums.Buchungstext);
                    rsUms.SetValue("SaldoVor", ums.AnfangsSaldo.Wert);
                    rsUms.SetValue("SaldoNach", ums.SchlussSaldo.Wert);
                    rsUms.SetValue("Primanota", ums.Primanota);
                    rsUms.SetLong("AuszugNummer", ums.Auszug);
                    rsUms.SetLong("SeitenNummer", ums.Seite);
                    rsUms.SetValue("Referenz", ums.Ref);
                    rsUms.SetValue("BankReferenz", ums.BankRef);
                    rsUms.SetValue("BuchungsSchlüssel", ums.Buchungskey);
                    rsUms.SetValue("EndToEndId", ums.EndToEndID);
                    rsUms.SetValue("MandatsRef", ums.MandatsRef);
                    rsUms.SetValue("GläubigerID", ums.GlaubigerID);
                    rsUms.SetValue("SEPA", ums.SEPADaten);
                    rsUms.SetValue("gvCode", ums.GVCode);
                    rsUms.SetValue("Netto", ums.Netto.Wert);
                    rsUms.SetValue("Gebuehr", ums.Gebuehr.Wert);
                    rsUms.SetValue("Datei", ums.Datei); 
                    rsUms.SetLong("Status", ums.Status);
                    // A category name is resolved to an ID through GetKatID. Otherwise the numeric
                    // category is stored, where an uncategorised outgoing payment becomes -1 and
                    // an uncategorised income stays 0.
                    if (ums.KategorieString != "" && ums.KategorieString != null)
                    {
                        rsUms.SetLong("Kategorie", Kat.GetKatID(ums.KategorieString, Pos, rsKat, m_DB, true));
                    }
                    else
                    {
                        if (ums.Kategorie == 0) if (!Pos) ums.Kategorie = -1;
                        rsUms.SetLong("Kategorie", ums.Kategorie);
                    }
                    rsUms.SetLong("Kostenstelle", ums.Kostenstelle);
                    rsUms.SetValue("Notiz", ums.Notiz);
                    rsUms.SetValue("Regeln", ums.Regeln);
                    rsUms.SetLong("Status", ums.Status);
                    rsUms.SetLong("LeseStatus", ums.LeseStatus);
                    rsUms.SetLong("EditStatus", ums.EditStatus);
                    rsUms.SetLong("Steuer", ums.Steuer);
                    rsUms.SetLong("Flags", ums.Flags);
                    // A row with a negative AuftID gets the negated ID of the last row whose
                    // AuftID was not negative; BtPos holds that ID. Example: a row stored with ID
                    // 500 and AuftID 0, followed by a row with AuftID -1, gives the second row
                    // AuftID -500. A negative AuftID before any such row gets 0.
                    if (ums.AuftID < 0) ums.AuftID = -(int)BtPos;
                    else BtPos = rsUms.GetLong("ID");
                    rsUms.SetLong("AuftID", ums.AuftID);
                    rsUms.SetLong("UmbID", ums.UmbID);
                    // An entry with split parts is stored with EditStatus ED_Splitt, and each part
                    // becomes a UmsZusatz row of type ZT_Split under the same BuchungsID.
                    if (ums.Count() > 0) // EditStatus anpassen
                    {
                        rsUms.SetLong("EditStatus", (int)MibelixUmsatz.Cedit_Status.ED_Splitt);
                        // split in UmsZusatz
                        foreach (MibelixUmsatzSplit sps in ums.SplittBuchungen())
                        { 
                            rsEx.AddNew();
                            rsEx.SetLong("ID", ExtraID++);
                            rsEx.SetLong("KontoID", KontoID);
                            rsEx.SetValue("BuchungsID", ums.BuchungsID);
                            rsEx.SetLong("Typ", (long)MibelixUmsatz.Zusatz_Type.ZT_Split);
                            rsEx.SetValue("Betrag", sps.Betrag.Wert);
                            rsEx.SetValue("Name", sps.Name.GetAll('\t'));
                            rsEx.SetValue("VWZ", sps.VWZ.GetAll('\t'));
                            rsEx.SetLong("Kategorie", (int)sps.KatID);
                            rsEx.SetLong("Kostenstelle", sps.Kostenstelle);
                            rsEx.SetValue("BuchungsDatum", ums.Buchungsdatum);
                            rsEx.SetValue("AuswDatum", ums.Buchungsdatum);
                            ExtraID++;
                        }
                    }
                    // Count only includes entries that got an Umsätze row.
                    Count++;
                }
                // Rows are only sent to the database here, after the loop, and committed together.
                // An exception before the commit rolls the rows back, so Count is then reset to 0.
                rsUms.Update();
                rsEx.Update();
                m_DB.CommitTrans();
                TransOffen = false;
            }
            catch (Exception ex)
            {
                // After a rollback, Count becomes 0 so callers see that nothing was written. The
                // record sets are closed below either way.
                if (TransOffen)
                    m_DB.RollbackTrans();
                Count = 0;
                Logger.WriteLog("Parser: UmsWriteDb " + ex.ToString(), false);
                MessageBox.Show("Ein Fehler ist aufgetreten:\r\n" + ex.ToString(),
                        "Parser: UmsWriteDb ", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            rsUms.Close();
            rsEx.Close();
            return Count;
        }

        private int UmsWriteDBVorgemerkt(MibelixUmsatz ums, int KontoID)
        {
            return 1;
        }

        /// <summary>
        /// Updates the account record: UmsStand becomes today, a given sSaldo is written as Saldo,
        /// and CheckUmsSaldo then sets the balance fields from the last entry. Update stores all of
        /// it together.
        /// </summary>
        private bool SaveUmsStand(int KontoID, string sSaldo="")
        {
            try
            {
                using (RecordSet rsKonto = new RecordSet("SELECT * FROM Konten WHERE ID = " + KontoID.ToString(), m_DB))
                {
                    rsKonto.MoveFirst();
                    if (!rsKonto.EOF)
                    {
                        Logger.WriteLog("Parser: UmsStand für Kontonummer " + rsKonto.GetValue("Kontonummer") + ", Saldo: " + sSaldo + ", Datum: " + MibelixProcs.TodayHbci(),false);
                        rsKonto.SetValue("UmsStand", MibelixProcs.TodayHbci()); // 17.05.19 war falsch
                        if (sSaldo != "") rsKonto.SetValue("Saldo", sSaldo);
                        CheckUmsSaldo(rsKonto);
                        rsKonto.Update();
                    }
                    else Logger.WriteLog("Parser: UmsStand für Kontonummer: Konto nicht gefunden ", false);
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLog("Parser: SaveUmsStand " + ex.ToString(), false);
                MessageBox.Show("Ein Fehler ist aufgetreten:\r\n" + ex.ToString(),
                    "Parser: SaveUmsStand ", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes the last entry's closing balance and booking date, plus today's date as
        /// SaldoAbruf and UmsStand, without the date comparison of CheckUmsSaldo.
        /// </summary>
        private bool SaveEBICSSaldo(int KontoID)
        {
            try
            {
                using (RecordSet rsKonto = new RecordSet("SELECT * FROM Konten WHERE ID = " + KontoID.ToString(), m_DB))
                {
                    MibelixUmsatz ums = m_Umsaetze[m_Umsaetze.Count - 1];
                    if (ums != null)
                    {
                        rsKonto.MoveFirst();
                        Logger.WriteLog("Parser: EBICS Saldo für Kontonummer " + rsKonto.GetValue("Kontonummer") + ", Saldo: " + ums.SchlussSaldo.Wert +  ", Buchungsdatum: " + ums.Buchungsdatum, false);
                        rsKonto.SetValue("Saldo", ums.SchlussSaldo.Wert);
                        rsKonto.SetValue("SaldoDatum", ums.Buchungsdatum);
                        rsKonto.SetValue("SaldoAbruf", MibelixProcs.TodayHbci());
                        rsKonto.SetValue("UmsStand", MibelixProcs.TodayHbci());
                        rsKonto.Update();
                    }
                    else Logger.WriteLog("Parser: SaveEBICSSaldo : nicht gespeichert", false);
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLog("Parser: SaveEBICSSaldo " + ex.ToString(), false);
                MessageBox.Show("Ein Fehler ist aufgetreten:\r\n" + ex.ToString(),
                    "Parser: SaveEBICSSaldo ", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Runs after insertion. It compares the opening balance of the first new row with the
        /// closing balance of the stored row just before it in BuchungsID order, and adds a
        /// correction row directly to Umsätze for any difference. Zero balances count as unknown
        /// and skip the check. The method returns true in every case.
        /// </summary>
        private bool CheckKorrekturBuchung(string LastBuchID)
        {
            string sKtoId = mKontoID.ToString();
            string FirstID = m_Umsaetze[0].BuchungsID;
            Logger.WriteLog("Parser: CheckKorrekturBuchung : KontoID = " + sKtoId + " : Letzte vorhandene BuchID = " + LastBuchID + " : FirstID in Ums = " + FirstID,true);
            using (RecordSet rsUms = new RecordSet("SELECT * FROM Umsätze WHERE KontoID = " + sKtoId + " AND BuchungsID >= '" + SqlText(LastBuchID) + "' ORDER BY BuchungsID", m_DB))
            {
                try
                {
                    // With no row from LastBuchID on, there is nothing to compare.
                    if (rsUms.RecordCount < 1)
                    {
                        Logger.WriteLog("Parser: CheckKorrekturBuchung - Kein Eintrag gefunden",true);
                        return true;
                    }
                    rsUms.MoveFirst();
                    // The first row is the LastBuchID row itself, so the search for the first new
                    // ID starts after it.
                    rsUms.MoveNext(); // ein Eintrag ist im alten Bestand

                    rsUms.Find("BuchungsID", FirstID);
                    if (!rsUms.EOF) // BuchungsID auf gefunden prüfen
                    {
                        double dSaldo = 0;
                        // When SaldoVor is 0, the opening balance is derived as SaldoNach minus
                        // Betrag. Example: a SaldoNach of 950.00 and a Betrag of −50.00 give
                        // 1000.00.
                        double dSalLast = MibelixProcs.BetragWert(rsUms.GetValue("SaldoVor")); // 07.09.2018 (wegen SaldoVor = 0)
                        long CheckID = 0;
                        // The correction's BuchungsID is LastBuchID read as a number plus one.
                        // Example: an ID ending in 0005 becomes one ending in 0006, which sorts
                        // directly after it.
                        long.TryParse(LastBuchID, out CheckID);
                        CheckID++;
                        if (dSalLast == 0)
                        {
                            dSalLast = MibelixProcs.BetragWert(rsUms.GetValue("SaldoNach"));
                            if (dSalLast != 0) dSalLast -= MibelixProcs.BetragWert(rsUms.GetValue("Betrag"));
                        }
                        Logger.WriteLog("Parser: CheckKorrekturBuchung - SaldoVor = " + dSalLast.ToString(),true);
                        if (dSalLast != 0)
                        {
                            
                            // Steps back from the first new row to the row before it, whose
                            // SaldoNach is the balance the new rows should continue from.
                            rsUms.MovePrevious();
                            if (!rsUms.BOF)
                            {
                                dSaldo = MibelixProcs.BetragWert(rsUms.GetValue("SaldoNach"));
                                Logger.WriteLog("Parser: CheckKorrekturBuchung - SaldoNach = " + dSaldo.ToString(),true);
                                if (dSaldo != 0 && dSaldo != dSalLast)
                                {
                                    // Example: the previous row closes at 1000.00 and the first
                                    // new row opens at 950.00, so dDiff is −50.00. The correction
                                    // runs from 1000.00 to 950.00 and is dated like the previous
                                    // row.
                                    double dDiff = Math.Round((dSalLast - dSaldo), 2);
                                    if (dDiff != 0)
                                    {
                                        string sBuchungsdatum = rsUms.GetValue("BuchungsDatum");
                                        Logger.WriteLog("Parser: CheckKorrekturBuchung - Hinzufügen, Buchungsdatum = " + sBuchungsdatum + ", SaldoVor = " + dSaldo.ToString() + ", SaldoNach = " + dSalLast.ToString() + ", Differenz = " + dDiff.ToString(), true);
                                        rsUms.AddNew();
                                        // The row gets a fresh maximum ID and is saved on its own,
                                        // outside UmsWriteDb's transaction. It is counted for the
                                        // message.
                                        rsUms.SetLong("ID", GetMax("ID", "Umsätze", true));
                                        rsUms.SetValue("BuchungsID", CheckID.ToString());
                                        rsUms.SetValue("KontoID", sKtoId);
                                        rsUms.SetValue("BuchungsDatum", sBuchungsdatum);
                                        rsUms.SetValue("WertstellungsDatum", sBuchungsdatum);
                                        rsUms.SetValue("AuswDatum", sBuchungsdatum);
                                        rsUms.SetValue("Betrag", MibelixProcs.Betrag2String(dSalLast - dSaldo));
                                        rsUms.SetValue("SaldoVor", dSaldo.ToString());
                                        rsUms.SetValue("SaldoNach", dSalLast.ToString());
                                        rsUms.SetValue("VWZ", "Automat. Korrekturbuchung durch BanCo (Umsatz fehlt) Bitte holen Sie ab dem " + MibelixProcs.ConvHbci2DateString(sBuchungsdatum) + " erneut Umsätze");
                                        rsUms.SetLong("LeseStatus", 2); // damit nicht den Abschluss verfälscht
                                        rsUms.Update();
                                        mKorrekturbuchungen++;
                                        lKorrekturBetrag.Add(MibelixProcs.FormatBetragOut(dSalLast - dSaldo));
                                        lKorrekturDatum.Add(sBuchungsdatum);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        Logger.WriteLog("Parser: CheckKorrekturBuchung - BuchungsID nicht gefunden ",true);
                    }
                }
                catch (Exception Ex)
                {
                    Logger.WriteLog("Parser: CheckKorrekturBuchung - " + rsUms.GetValue("BuchungsID") + Environment.NewLine + Ex.ToString(), false);
                    MessageBox.Show("Ein Fehler ist aufgetreten:\r\n" + Ex.ToString(),
                        "Parser: CheckKorrekturBuchung ", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            return true;
        }

        // neu 10.08.2015
        private bool PlanAbgleich(RecordSet rs, MibelixUmsatz ums)
        {
            // Abgleich holds colon-separated tokens, and every token present is a test that must
            // pass. Tokens are found with IndexOf, so their order does not matter. After a match
            // the planning row is moved on: a one-off plan is deleted or marked done, and a
            // recurring plan gets its next date from NextTermin.
            try
            {
                bool bOnlyKontoNr = false;
                string Mods = rs.GetValue("Abgleich");
                Logger.WriteLog("  PlanAbgleich : Abgleich = >" + Mods + "< Typ = " + rs.GetLong("typ").ToString() + " / Bet = " + rs.GetValue("Betrag"), false);
                // A bare colon excludes the row from matching.
                if (Mods.Trim() == ":")
                {
                    Logger.WriteLog("    Abgleich = >" + Mods + "< diesen Eintrag nicht prüfen: ", false);
                    return false;
                }
                // Without tokens, AusfTag 0 means an exact amount and 1 means a maximum amount.
                // Account and bank code are always checked, and CompareKonto must then find a
                // non-empty account.
                if (Mods.Trim().Length == 0)
                {
                    if (rs.GetLong("AusfTag") == 0) Mods = ":BET_GEN";
                    if (rs.GetLong("AusfTag") == 1) Mods = ":BET_MAX";
                    Mods += ":KTO:BLZ";
                    bOnlyKontoNr = true;
                }
                if (Mods.IndexOf(":KTO") > -1)
                {
                    if (!CompareKonto(rs, ums, bOnlyKontoNr)) return false;
                    Logger.WriteLog("  PlanAbgleich: Konto: Found",false);
                }
                if (Mods.IndexOf(":BLZ") > -1)
                {
                    string bPBLZ = rs.GetValue("EmpfBLZ");
                    Logger.WriteLog("  PlanAbgleich: BLZ: " + ums.GegenKonto.BLZ +"/" + ums.GegenKonto.BIC + "/" + bPBLZ, false);
                    // The bank test accepts the stored EmpfBLZ as either the entry's BLZ or its
                    // BIC.
                    if (ums.GegenKonto.BLZ != bPBLZ && ums.GegenKonto.BIC != bPBLZ) return false;
                    Logger.WriteLog("  PlanAbgleich: BLZ: Found", false);
                }
                // Name and purpose are case-insensitive substring tests on the joined text lines.
                if (Mods.IndexOf(":NAM") > -1)
                {
                    string pTmp = rs.GetValue("Name").ToUpper();
                    string uTmp = ums.Name.GetAll("").ToUpper();
                    Logger.WriteLog("  PlanAbgleich: Name: " + uTmp + "/" + pTmp, false);
                    if (uTmp.IndexOf(pTmp) < 0) return false;
                    Logger.WriteLog("  PlanAbgleich: Name: Found",false);
                }
                if (Mods.IndexOf(":VWZ") > -1)
                {
                    string uTmp;
                    string pTmp;
                    uTmp = ums.VWZ.GetAll("").ToUpper();
                    pTmp = rs.GetValue("VWZ").ToUpper();
                    Logger.WriteLog("  PlanAbgleich: VWZ: " + uTmp + "/" + pTmp, false);
                    // The second try removes spaces from the transaction text only. Example: the
                    // pattern ABC123 matches the text "ABC 123" on that try.
                    if (uTmp.IndexOf(pTmp) < 0) 
                    {
                        uTmp = uTmp.Replace(" ", "");
                        if (uTmp.IndexOf(pTmp) < 0) return false; 
                    }
                    Logger.WriteLog("  PlanAbgleich: VWZ: Found",false);
                }
                double pBet = MibelixProcs.BetragWert(rs.GetValue("Betrag"));
                double uBet = MibelixProcs.BetragWert(ums.Betrag.Wert);
                // If either amount is negative, both become absolute, so a plan of −50.00 matches
                // a payment of 50.00 or −50.00.
                if (pBet < 0 || uBet < 0)
                {
                    pBet = Math.Abs(pBet); // 08.10.2018
                    uBet = Math.Abs(uBet);
                }
                if (Mods.IndexOf(":BET_GEN") > -1)
                {
                    Logger.WriteLog("  PlanAbgleich: Betrag-Genau",false);
                    if (pBet != uBet) return false;
                    Logger.WriteLog("  PlanAbgleich: Betrag: Found",false);
                }
                // BET_MAX means the transaction may not exceed the plan; BET_MIN means it may not
                // fall below it.
                if (Mods.IndexOf(":BET_MAX") > -1)
                {
                    Logger.WriteLog("  PlanAbgleich: Betrag-Max : " + pBet.ToString() + ", " +  uBet.ToString(),false);
                    if (pBet < uBet) return false;
                    Logger.WriteLog("  PlanAbgleich: Betrag: Found",false);
                }
                if (Mods.IndexOf(":BET_MIN") > -1)
                {
                    Logger.WriteLog("  PlanAbgleich: Betrag-Min : " + pBet.ToString() + ", " + uBet.ToString(), false);
                    if (pBet > uBet) return false;
                    Logger.WriteLog("  PlanAbgleich: Betrag: Found",false);
                }

                // 24.10.2015
                DateTime BDatum = Convert.ToDateTime(MibelixProcs.ConvHbci2Date(ums.Buchungsdatum));
                DateTime AbDatum = Convert.ToDateTime(MibelixProcs.ConvHbci2Date(rs.GetValue("AusfDatum")));
                long lTgs = rs.GetLong("AbgleichTage");
                // The date test only applies to plans dated after the fixed cutoff. AbgleichTage
                // above 0 allows that many days either side, −1 rejects bookings after the plan
                // date, and any other value skips the test. Example: a tolerance of 3 accepts a
                // booking 2 days late and rejects one 5 days late.
                if (AbDatum > Convert.ToDateTime("01.01.2000"))
                {
                    if (lTgs > 0)
                    {
                        if (Math.Abs(BDatum.Subtract(AbDatum).Days) > lTgs)
                        {
                            Logger.WriteLog("  Planung: außerhalb Zeitrahmen " + ums.Betrag.Wert.ToString() + "/ Ums-Datum : " +
                                BDatum.ToShortDateString() + "/ Planungdatum : " + AbDatum.ToShortDateString(),false);
                            return false;
                        }
                    }
                    else if (lTgs == -1)
                    {
                        if (BDatum > AbDatum)
                        {
                            Logger.WriteLog("  Planung: zu spät " + ums.Betrag.Wert.ToString() + "/ Ums-Datum : " +
                                BDatum.ToShortDateString() + "/ Planungdatum : " + AbDatum.ToShortDateString(), false);
                            return false;
                        }
                    }
                }
    
                    
                Logger.WriteLog("  Planung: Found " + ums.Betrag.Wert.ToString() + "/" + ums.GegenKonto.Nummer + "/" + ums.GegenKonto.BLZ,false);
                // Turnus 0 marks a one-off plan. Depending on the user option
                // PlanungEinmaligDelete, it is deleted, or kept with Status 4 and the matching
                // BuchungsID.
                if (rs.GetLong("Turnus") == 0L) // 09.10.2015 Turnus = 0 heißt einmalig
                {
                    if (BralaLia.Serializer.CurUser.Option.Flag.PlanungEinmaligDelete)
                    {
                        Logger.WriteLog("Turnus = 0: Eintrag aus Bestand entfernen: Delete from Bestand where ID = " + rs.GetLong("ID").ToString(), false);
                        m_DB.Execute("Delete from Bestand where ID = " + rs.GetLong("ID").ToString());
                    }
                    else // 02.01.2018
                    {
                        Logger.WriteLog("Planung als erledigt markieren", false);
                        rs.SetLong("Status", 4);
                        if (rs.GetLong("Typ") == 32) rs.SetLong("Flags", 1); // 17.05.19 Flags 1 für Dauerauftrag Umsatz noch abgleichen
                        rs.SetValue("BuchungsID", ums.BuchungsID);
                        rs.Update();
                    }
                }
                else
                {
                    bool bDel = false;
                    // When NextTermin has deleted the row because its last date has passed,
                    // nothing is written back.
                    AbDatum = NextTermin(rs, ref bDel);
                    if (!bDel)
                    {
                        Logger.WriteLog("  Datum auf nächsten Termin: " + AbDatum.ToShortDateString(),false);
                        rs.SetValue("AusfDatum", MibelixProcs.ConvDateString2Hbci(AbDatum.ToShortDateString()));
                        if (rs.GetLong("Typ") == 32) rs.SetLong("Flags", 1); // 17.05.19 Dauerauftrag nicht nochmal einlesen, nicht mehr benötigt, neue Einträge im Bestand entfernen
                        rs.SetValue("BuchungsID", ums.BuchungsID);
                        rs.Update();
                    }
                    else Logger.WriteLog("  Planung wurde gelöscht: " + AbDatum.ToShortDateString() + ", Letztmals : " + rs.GetValue("Letztmals"),false);
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLog("Parser: PlanAbgleich " + ex.ToString(), false);
                MessageBox.Show("Ein Fehler ist aufgetreten:\r\n" + ex.ToString(),
                    "Parser: PlanAbgleich ", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            return true;
        }
        // 26.01.2018
        private bool LegitimierteEmpfaenger(RecordSet rs, MibelixUmsatz ums)
        {
            // Applies the same token tests as PlanAbgleich but never changes the row. Amounts
            // become absolute only when both are negative, so −50.00 against 50.00 fails BET_GEN.
            try
            {
                string Mods = rs.GetValue("Abgleich").Trim();
                Logger.WriteLog("  LegitimierteEmpfaenger : Abgleich = " + Mods + "         Typ = " + rs.GetLong("typ").ToString() + " / Bet = " + rs.GetValue("Betrag"),false);
                
                if (Mods.Length == 0)
                {
                    if (rs.GetLong("AusfTag") == 0) Mods = ":BET_GEN";
                    if (rs.GetLong("AusfTag") == 1) Mods = ":BET_MAX";
                    Mods += ":KTO:BLZ";
                    Logger.WriteLog("  LegitimierteEmpfaenger : Abgleich = " + Mods, false);
                    // With no tokens and neither EmpfKonto nor EmpfBLZ set, the row cannot match.
                    if (string.IsNullOrEmpty(rs.GetValue("EmpfKonto")) && string.IsNullOrEmpty(rs.GetValue("EmpfBLZ")))
                    {
                        Logger.WriteLog("  LegitimierteEmpfaenger : :KTO:BLZ = leer ", false);
                        return false;
                    }
                }
                if (Mods.IndexOf(":KTO") > -1)
                {
                    // CompareKonto runs without bMustCheck here, but an empty account on either
                    // side still fails, because AbgleichLeer is false.
                    if (!CompareKonto(rs, ums)) return false;
                    Logger.WriteLog("  LegitimierteEmpfaenger: Konto: Found", false);
                }
                
                if (Mods.IndexOf(":BLZ") > -1)
                {
                    string bPBLZ = rs.GetValue("EmpfBLZ");
                    Logger.WriteLog("  LegitimierteEmpfaenger: BLZ: " + ums.GegenKonto.BLZ + "/" + ums.GegenKonto.BIC + "/" + bPBLZ, false);
                    if (ums.GegenKonto.BLZ != bPBLZ && ums.GegenKonto.BIC != bPBLZ) return false;
                    Logger.WriteLog("  LegitimierteEmpfaenger: BLZ: Found", false);
                }
                if (Mods.IndexOf(":NAM") > -1)
                {
                    string pTmp = rs.GetValue("Name").ToUpper();
                    string uTmp = ums.Name.GetAll("").ToUpper();
                    Logger.WriteLog("  LegitimierteEmpfaenger: Name: " + uTmp + "/" + pTmp, false);
                    if (uTmp.IndexOf(pTmp) < 0) return false;
                    Logger.WriteLog("  LegitimierteEmpfaenger: Name: Found", false);
                }
                if (Mods.IndexOf(":VWZ") > -1)
                {
                    string uTmp;
                    string pTmp;
                    uTmp = ums.VWZ.GetAll("").ToUpper();
                    pTmp = rs.GetValue("VWZ").ToUpper();
                    Logger.WriteLog("  LegitimierteEmpfaenger: VWZ: " + uTmp + "/" + pTmp, false);
                    if (uTmp.IndexOf(pTmp) < 0)
                    {
                        uTmp = uTmp.Replace(" ", "");
                        if (uTmp.IndexOf(pTmp) < 0) return false;
                    }
                    Logger.WriteLog("  LegitimierteEmpfaenger: VWZ: Found", false);
                }
                double pBet = MibelixProcs.BetragWert(rs.GetValue("Betrag"));
                double uBet = MibelixProcs.BetragWert(ums.Betrag.Wert);
                if (pBet < 0 && uBet < 0)
                {
                    pBet = Math.Abs(pBet); // 08.10.2018
                    uBet = Math.Abs(uBet);
                }
                if (Mods.IndexOf(":BET_GEN") > -1)
                {
                    Logger.WriteLog("  LegitimierteEmpfaenger: Betrag-Genau", false);
                    if (pBet != uBet) return false;
                    Logger.WriteLog("  LegitimierteEmpfaenger: Betrag: Found", false);
                }
                if (Mods.IndexOf(":BET_MAX") > -1)
                {
                    Logger.WriteLog("  LegitimierteEmpfaenger: Betrag-Max : " + pBet.ToString() + ", " + uBet.ToString(), false);
                    if (pBet < uBet) return false;
                    Logger.WriteLog("  LegitimierteEmpfaenger: Betrag: Found", false);
                }
                if (Mods.IndexOf(":BET_MIN") > -1)
                {
                    Logger.WriteLog("  LegitimierteEmpfaenger: Betrag-Min : " + pBet.ToString() + ", " + uBet.ToString(), false);
                    if (pBet > uBet) return false;
                    Logger.WriteLog("  LegitimierteEmpfaenger: Betrag: Found", false);
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLog("Parser: LegitimierteEmpfaenger " + ex.ToString(), false);
                MessageBox.Show("Ein Fehler ist aufgetreten:\r\n" + ex.ToString(),
                        "Parser: LegitimierteEmpfaenger ", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            return true;
        } 

        private bool BestandAbgleich(RecordSet rs, MibelixUmsatz ums)
        {
            // The stored amount is negated for types below BT_Abbuchung and must then equal the
            // transaction amount exactly; for example, a stored 30.00 matches −30.00. Depending on
            // the type, a matched row is set to Status 4 or receives the booking date.
            try
            {
                string UBet = rs.GetValue("Betrag");
                double dB = MibelixProcs.BetragWert(UBet);
                long lTyp = rs.GetLong("Typ");
                Logger.WriteLog("  BestandAbgleich:  Betrag: " + UBet + "/ Typ: " + lTyp.ToString(), false);
                if (lTyp < (int)MibelixUmsatz.BestType.BT_Abbuchung)
                {
                    dB = -dB;
                }
                double dU = MibelixProcs.BetragWert(ums.Betrag.Wert);
                if (dB == dU)
                {
                    // CompareKontoBLZ runs without bMustCheck, so missing account data on one side
                    // does not prevent a match.
                    if (CompareKontoBLZ(rs, ums))
                    {
                        Logger.WriteLog("  Bestand: Found! " + ums.Betrag.Wert + "/" + ums.GegenKonto.Nummer + "/" + ums.GegenKonto.BLZ, false);
                        if ((lTyp == 2) || (lTyp == 4)) // Bestellung od. Besteuerung löschen
                        {
                            rs.SetLong("Status", 4);
                            rs.Update();
                        }
                        else if ((lTyp == 1) || (lTyp == 6)) // Setze Buchungsdatum auf Datum Einzug bei Dauerauftrag od. Einmalzahlung
                        {
                            Logger.WriteLog("  Dauerauftrag: Set Buchungsdatum: " + ums.Buchungsdatum,false);
                            rs.SetValue("Buchungsdatum", ums.Buchungsdatum);
                            rs.Update();
                        }
                        
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLog("Parser: BestandAbgleich " + ex.ToString(), false);
                MessageBox.Show("Ein Fehler ist aufgetreten:\r\n" + ex.ToString(),
                    "Parser: BestandAbgleich ", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            return false;
        }
        private bool CompareKontoBLZ(RecordSet rs, MibelixUmsatz ums, bool bMustCheck = false)
        {
            // Normalises both sides before comparing: IBAN over number, and BIC over bank code.
            // Numeric numbers are left-padded to 10 digits, and DE IBANs are split into account
            // number and bank code by SepaCheck.GetKontoNrFromIBAN. Example: 1234567 and
            // 0001234567 both become 0001234567.
            bool bFound = false;
            try
            {
                string DbKto = !string.IsNullOrEmpty(ums.GegenKonto.IBAN) ? ums.GegenKonto.IBAN : ums.GegenKonto.Nummer;
                string DbBLZ = !string.IsNullOrEmpty(ums.GegenKonto.BIC) ? ums.GegenKonto.BIC : ums.GegenKonto.BLZ;
                string BuKto = rs.GetValue("Kontonummer");
                string BuBLZ = rs.GetValue("BLZ_Konto");
                if (DbKto == null) return false;
                Logger.WriteLog("CompareKontoBLZ: " + DbKto + "/" + DbBLZ + " und " + BuKto + "/" + BuBLZ, false);
                if (DbKto.Length > 1)
                {
                    if (Mibelix.Banco.Sepa.SepaCheck.IsNumeric(DbKto)) DbKto = DbKto.PadLeft(10, '0');
                    else if (DbKto.Substring(0, 2) == "DE")
                        Sepa.SepaCheck.GetKontoNrFromIBAN(DbKto, ref DbKto, ref DbBLZ);
                }
                if (BuKto == null) return false;
                if(BuKto.Length > 1){ 
                    if (Mibelix.Banco.Sepa.SepaCheck.IsNumeric(BuKto)) BuKto = BuKto.PadLeft(10, '0');
                    else if (BuKto.Substring(0, 2) == "DE")
                        Sepa.SepaCheck.GetKontoNrFromIBAN(BuKto, ref BuKto, ref BuBLZ);
                }
                // If either account is empty, both are treated as empty, and the same applies to
                // the bank codes, so missing data on one side compares as equal.
                if (DbKto == "" || BuKto == "") DbKto = BuKto = "";
                if (DbBLZ == "" || BuBLZ == "") DbBLZ = BuBLZ = "";

                // 12.08.2023 Korrigiert/erweitert, da wenn die Konten leer sind, true zurückgegeben wird 
                if (DbKto == BuKto && DbBLZ == BuBLZ)
                {
                    // bMustCheck rejects a match in which the account is empty on both sides after
                    // normalisation.
                    if (bMustCheck) bFound = DbKto != ""; // 23.02.2019, 08.01.2019
                    else bFound = true;

                }
            }
            catch (Exception ex)
            {
                Logger.WriteLog("Parser: CompareKontoBLZ " + ex.ToString(), false);
                MessageBox.Show("Ein Fehler ist aufgetreten:\r\n" + ex.ToString(),
                    "Parser: CompareKontoBLZ ", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            return bFound;
        }

        // 19.05.2022
        private bool CompareKonto(RecordSet rs, MibelixUmsatz ums, bool bMustCheck = false, bool AbgleichLeer = false)
        {
            // Compares only account numbers, normalised as in CompareKontoBLZ, against EmpfKonto.
            // UBLZ only receives bank codes from IBAN splitting and is never compared.
            bool bFound = false;
            string UKto = !string.IsNullOrEmpty(ums.GegenKonto.IBAN) ? ums.GegenKonto.IBAN : ums.GegenKonto.Nummer;
            string BKto = rs.GetValue("EmpfKonto");
            string UBLZ = "";
            Logger.WriteLog("  CompareKonten: " + UKto + ", " + BKto, false);
            try
            {
                if (UKto == null) return false;
                if (UKto.Length > 1)
                {
                    if (Mibelix.Banco.Sepa.SepaCheck.IsNumeric(UKto)) UKto = UKto.PadLeft(10, '0');
                    else if (UKto.Substring(0, 2) == "DE")
                        Sepa.SepaCheck.GetKontoNrFromIBAN(UKto, ref UKto, ref UBLZ);
                }
                if (BKto == null) return false;
                if (BKto.Length > 1)
                {
                    if (Mibelix.Banco.Sepa.SepaCheck.IsNumeric(BKto)) BKto = BKto.PadLeft(10, '0');
                    else if (BKto.Substring(0, 2) == "DE")
                        Sepa.SepaCheck.GetKontoNrFromIBAN(BKto, ref BKto, ref UBLZ);
                }
                // An empty side fails unless AbgleichLeer is true, which no caller in this class
                // passes.
                if (UKto == "" || BKto == "")
                {
                    UKto = BKto = "";
                    Logger.WriteLog("Parser: CompareKonto : Konten leer", false);
                    if (!AbgleichLeer) return false;
                }
                if (UKto == BKto)
                {
                    if (bMustCheck) bFound = UKto != ""; // 08.10.2018
                    else bFound = true;
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLog("Parser: CompareKonto " + ex.ToString(), false);
                MessageBox.Show("Ein Fehler ist aufgetreten:\r\n" + ex.ToString(),
                    "Parser: CompareKonto ", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            return bFound;
        }

        private DateTime NextTermin(RecordSet rs, ref bool bDeleted)
        {
            // Moves the planned date forward by Turnus months for unit M or Turnus weeks for W.
            // AddMonths keeps the day but clamps it to the end of a shorter month. Turnus 0 or an
            // unknown unit returns the old date.
            bDeleted = false;
            DateTime Ausdatum = Convert.ToDateTime(MibelixProcs.ConvHbci2Date(rs.GetValue("AusfDatum"))); 
            DateTime relDate = Ausdatum;
            try
            {
                string zEinh = rs.GetValue("ZeitEinheit");
                long lTurn = rs.GetLong("Turnus");
                if (lTurn == 0) return Ausdatum; // 09.10.2015
                if (zEinh == "M")
                {
                    relDate = Ausdatum.AddMonths((int)lTurn);
                }
                else if (zEinh == "W")
                {
                    relDate = Ausdatum.AddDays((int)(lTurn * 7)); // wird noch nicht verwendet von HBCI
                }
                else
                {
                    MessageBox.Show("Ungültige Zeiteinheit: " + zEinh, "Parser.NextTermin",
                        MessageBoxButton.OK, MessageBoxImage.Information);
                    Logger.WriteLog("Parser.NextTermin: Ungültige Zeiteinheit: " + zEinh, false);
                    return Ausdatum;
                }
                // If the new date lies past Letztmals, the row is deleted, and bDeleted tells the
                // caller not to write it back.
                if (rs.GetValue("Letztmals") != "") // Terminüberschreitung checken, Planung löschen
                {
                    DateTime Letztmals = Convert.ToDateTime(MibelixProcs.ConvHbci2Date(rs.GetValue("Letztmals")));
                    if (relDate > Letztmals)
                    {
                        rs.Delete(true);
                        bDeleted = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLog("Parser: NextTermin " + ex.ToString(), false);
                MessageBox.Show("Ein Fehler ist aufgetreten:\r\n" + ex.ToString(),
                    "Parser.NextTermin.Catch", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            return relDate;
        }

        /// <summary>
        /// With bPlus this yields the next free value of the column. UmsWriteDb and
        /// CheckKorrekturBuchung use it as the ID for new rows.
        /// </summary>
        public int GetMax(string sKey, string sTabelle, bool bPlus)
        {
            RecordSet rsTmp = new RecordSet();
            int iMax = rsTmp.GetMax(sKey, sTabelle, m_DB);
            if (bPlus) iMax += 1;
            return iMax;
        }
    }
}
