using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Mibelix.Banco.Db;
using Mibelix.Banco.Exe.Forms;
using Mibelix.Banco.Exe.Pages;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Hbci;
using Mibelix.Banco.Option;
using Mibelix.Banco.Parser;
using Mibelix.Banco.Print;
using Mibelix.Banco.Print.Drawing;
using Mibelix.Banco.Print.Objects;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Sepa;

namespace Mibelix.Banco.Exe
{
    using Print = Mibelix.Banco.Print.Print;

    /// <summary>
    /// Sammelaufträge des Programms: Tabelle Sammelaufträge (Kopf) mit ihren Einzelaufträgen in
    /// SammelEinzel; zum Senden steht ein Auftrag mit SammelID in Aufträge (das Senden selbst
    /// macht Mibelix.Banco.Send.clsSammel). Dazu die Turnus-Hilfen für Sammelaufträge und
    /// wiederkehrende Zahlungen (Tabelle Zahlungen).
    /// SQL enthält nur Zahlen; Texte (Namen, BuchungsID) werden im Programm verglichen.
    /// </summary>
    public static class clsSammel
    {
        #region Konstanten und Zustand
        /// <summary>
        /// Message prefix for error boxes; callers append ex.ToString(), so the user sees the
        /// exception type, message and stack trace after this line.
        /// </summary>
        public const string MB_FEHLER = "Es ist ein Fehler aufgetreten:\r\n\r\n";

        /// <summary>Kennungen der Sammelüberweisungen (wie pagesammelauftraege.IsGutschrift).</summary>
        private static readonly string[] KENNUNG_GUT = { "HKSUB", "HKTSE", "HKCME", "HKCCM", "HKIPM" };

        /// <summary>Status der Tabelle Sammelaufträge.</summary>
        public enum eStatus
        {
            /// <summary>
            /// Headers with status Offen are the ones that CheckSammelName compares names against,
            /// that FillSammelCbo lists, and that DeleteSammelWithoutName and
            /// DeleteLeerSammelauftraege may delete; NeuerKopf and CopyKopf create headers with
            /// this status.
            /// </summary>
            Offen = 0,
            Gesendet = 1,
            Fehler = 3
        }

        /// <summary>Woher Einzelaufträge in einen Sammelauftrag kommen (Seite Sammelaufträge).</summary>
        public enum eSammelSentModus
        {
            /// <summary>
            /// The members after Nothing take the values 1 to 6 in declaration order (MultiPay is
            /// 4, Sent is 6), so inserting a member in the middle shifts every later value.
            /// </summary>
            Nothing = 0,
            Einzel,
            Termin,
            Datei,
            MultiPay,
            Open,
            Sent
        }

        /// <summary>Massenänderungen für Sammel-Einzelaufträge oder wiederkehrende Zahlungen.</summary>
        public enum eSammelChangeModus
        {
            /// <summary>
            /// MultiPay gets the implicit value 1.
            /// </summary>
            Sammel = 0,
            MultiPay
        }

        /// <summary>
        /// ID of the header the page is working on. SaveNewSammel, Einzel2Sammel and Ums2Sammel set
        /// it after a successful create; UpdateNewSammel names and recounts this header, and
        /// DruckEinzel takes its title from it, so it has to be set before those are called.
        /// </summary>
        public static int gAktSammelID = 0;
        /// <summary>
        /// In this class it is only read by FillSammelCbo as a switch: when it is greater than 0,
        /// the filter there uses User.AktivKontoId, not the value stored here.
        /// </summary>
        public static int gAktKontoID = 0;
        /// <summary>Massenänderung für alle statt nur die markierten Einträge.</summary>
        public static bool gbChangeAll = false;
        /// <summary>UpdateSammelDetails hat den leer gewordenen Sammelauftrag gelöscht.</summary>
        public static bool mSammelDeleted = false;
        /// <summary>Art des Sammelauftrags für DruckEinzel.</summary>
        public static bool bGutschrift = true;
        /// <summary>Ergebnis von GetNextTermin: das Startdatum war gültig.</summary>
        public static bool bDateOK = false;

        /// <summary>Vergleichsliste der angezeigten Einzelaufträge in Anzeigereihenfolge.</summary>
        public static List<SammelVergleich> lstSammel = new List<SammelVergleich>();
        /// <summary>IDs der angezeigten Einzelaufträge (zum Blättern im Änderungsdialog).</summary>
        public static List<int> EinzelIDs = new List<int>();
        public static string SortColName = "";
        public static int SortColIndex = 0;
        public static bool SortAscending = true;
        /// <summary>Gruppen der wiederkehrenden Zahlungen für die Gruppen-Spalte (Index = Nr).</summary>
        public static CBItem[] mcbItems = new CBItem[] { new CBItem(0, "") };
        #endregion

        #region Kennung, Name, ID
        /// <summary>
        /// Exact, case-sensitive match against KENNUNG_GUT. A null, empty or lower-case code gives
        /// false, and callers then treat the order as a direct debit.
        /// </summary>
        public static bool IsGutschriftKennung(string Kennung)
        {
            return KENNUNG_GUT.Contains(Kennung);
        }

        /// <summary>
        /// Kennung für Überweisung/Lastschrift: bEinzel die des Einzelauftrags (HKCCS, HKDSE),
        /// sonst die des Sammelauftrags (HKCCM, HKDME).
        /// </summary>
        public static string GetSammelKennung(bool bGut, bool bEinzel)
        {
            // Example: GetSammelKennung(true, true) gives "HKCCS", GetSammelKennung(false, false)
            // gives "HKDME".
            if (bEinzel) return bGut ? "HKCCS" : "HKDSE";
            return bGut ? "HKCCM" : "HKDME";
        }

        /// <summary>Kennung des gespeicherten Sammelauftrags.</summary>
        public static string GetSammelKennung(int SammelID)
        {
            // The numeric ID makes GetFieldValue put the key straight into the query; when no
            // header has this ID the result is "".
            return GetFieldValue("Sammelaufträge", "Kennung", "ID", SammelID.ToString());
        }

        /// <summary>
        /// Kennung aus dem Formular Sammelauftrag: Echtzeit HKIPM, terminiert bei der Bank HKCME,
        /// sofort oder vom Programm zum Termin HKCCM; Lastschriften nach dem Typ der Auswahl.
        /// </summary>
        public static string CheckSammelKennung(bool bGut, string Typ, string KennungAlt, bool bBanCo, bool bSofort, bool bEchtzeit)
        {
            // For transfers the flags are tested in order: bEchtzeit wins over bSofort and bBanCo,
            // and only when none of the three is set does the header get the bank-scheduled code.
            // Example: bEchtzeit false, bSofort false, bBanCo true gives "HKCCM".
            if (bGut)
            {
                if (bEchtzeit) return "HKIPM";
                if (bSofort || bBanCo) return "HKCCM";
                return "HKCME";
            }
            // Typ is compared with the exact display texts TYP_FIRMEN, TYP_COR1 and TYP_BASIS that
            // FillSammelTypCombo puts into the combo box, so those texts and this mapping have to
            // stay in step.
            if (Typ == TYP_FIRMEN) return "HKBME";
            if (Typ == TYP_COR1) return "HKDMC";
            if (Typ == TYP_BASIS) return "HKDME";
            // When Typ matches none of the texts, the old code is kept only if it is one of the
            // three debit codes; otherwise "" comes back and the caller has to cope with an empty
            // code.
            if (KennungAlt == "HKDME" || KennungAlt == "HKBME" || KennungAlt == "HKDMC") return KennungAlt;
            return "";
        }

        /// <summary>
        /// Kennung des Auftrags in der Auftragsliste nach dem Ausführungsdatum: eine Überweisung
        /// mit künftigem Datum geht terminiert (HKCME), sonst sofort (HKCCM).
        /// </summary>
        public static string GetSammelKennungWithDate(int SammelID, RecordSet rsAuftrag)
        {
            // Only the two transfer codes HKCCM and HKCME are re-decided from the date; any other
            // stored code is passed through unchanged.
            string kennung = GetSammelKennung(SammelID);
            if (kennung == "HKCCM" || kennung == "HKCME")
            {
                // GetSammelDate gives 0 for a header without an eight-character date, and 0 is
                // never greater than today's number, so such a header is sent as HKCCM.
                int dat = GetSammelDate(SammelID);
                int heute = MibelixProcs.StringToInt(MibelixProcs.TodayHbci());
                // Both values are JJJJMMTT numbers, which order like the dates they stand for, so
                // a later execution day is a larger number. A future date only yields HKCME when
                // HbGVErlaubt confirms that the account supports it; otherwise the order falls
                // back to immediate HKCCM.
                if (dat > heute && clsGVs.HbGVErlaubt("HKCME", false, rsAuftrag.GetLong("KontoID"))) kennung = "HKCME";
                else kennung = "HKCCM";
            }
            // The code is written into the current row of rsAuftrag without calling Update, so the
            // caller has to save the row; an empty code leaves the row's Kennung as it was.
            if (kennung != "") rsAuftrag.SetValue("Kennung", kennung);
            return kennung;
        }

        /// <summary>Ausführungsdatum als Zahl JJJJMMTT, 0 ohne Datum.</summary>
        public static int GetSammelDate(int SammelID)
        {
            string s = GetFieldValue("Sammelaufträge", "AusfDatum", "ID", SammelID.ToString());
            // Any stored value that is not exactly eight characters long, including the empty
            // string, counts as having no date and gives 0.
            if (s.Length != 8) return 0;
            return MibelixProcs.StringToInt(s);
        }

        public static string GetSignatur(int SammelID)
        {
            return GetFieldValue("Sammelaufträge", "Signatur", "ID", SammelID.ToString());
        }

        /// <summary>4-Augen-Prinzip: darf der Benutzer den Sammelauftrag ändern?</summary>
        public static bool CanUserEdit(int SammelID)
        {
            // The stored Signatur of the header is the input for the four-eyes decision in
            // User.UserCanEdit.
            return User.UserCanEdit(GetSignatur(SammelID), true);
        }

        public static int GetNewSammelID()
        {
            try
            {
                // The new ID is one above the highest ID that FindLastID reports for the table.
                return clsDb.FindLastID("Sammelaufträge") + 1;
            }
            catch (Exception ex)
            {
                // A failure is only logged; the 0 result is what NeuerKopf and CopyKopf check (ID
                // < 1) to abort without writing a header.
                Log.Add("GetNewSammelID: " + ex.Message);
                return 0;
            }
        }

        /// <summary>Gibt es einen offenen Sammelauftrag (außer SammelID) mit diesem Namen?</summary>
        public static bool CheckSammelName(string Name, int SammelID)
        {
            // Only the numeric status goes into the SQL; the name comparison happens in code after
            // both sides are trimmed and compared ignoring case, so "Miete " and "miete" count as
            // the same name.
            using (RecordSet rs = new RecordSet("SELECT ID, Name FROM Sammelaufträge WHERE Status = " + ((int)eStatus.Offen).ToString(), User.Db))
            {
                rs.MoveFirst();
                while (!rs.EOF)
                {
                    // The row with ID SammelID is skipped, so a header keeps its own name without
                    // a clash; passing 0 compares against every open header.
                    if (rs.GetLong("ID") != SammelID && string.Equals(rs.GetValue("Name").Trim(), Name.Trim(), StringComparison.OrdinalIgnoreCase))
                        return true;
                    rs.MoveNext();
                }
            }
            return false;
        }

        /// <summary>Erster freier Name "Sammelüberweisung n" bzw. "Sammellastschrift n".</summary>
        public static string GetNewSammelName(bool bGut)
        {
            // The loop tests "… 1", "… 2" and so on with one query each until no open header has
            // the name. Sent or failed headers are not compared, so their names can be reused.
            string basis = bGut ? "Sammelüberweisung " : "Sammellastschrift ";
            int n = 1;
            while (CheckSammelName(basis + n.ToString(), 0)) n++;
            return basis + n.ToString();
        }

        /// <summary>
        /// Wert eines Felds der Zeile, deren Schlüsselfeld den Wert hat; Tabelle und Felder sind
        /// Namen aus dem Programm. Ein Zahlenwert geht in die Abfrage, sonst wird verglichen.
        /// </summary>
        public static string GetFieldValue(string Table, string Field, string KeyField, string KeyValue)
        {
            int key;
            // int.TryParse also accepts leading and trailing spaces, so " 7" takes the query path
            // with key 7; anything non-numeric takes the scan path below.
            if (int.TryParse(KeyValue, out key))
            {
                using (RecordSet rs = new RecordSet("SELECT * FROM " + Table + " WHERE " + KeyField + " = " + key.ToString(), User.Db))
                {
                    rs.MoveFirst();
                    // A missing row gives "", the same result as an empty field, so callers cannot
                    // tell the two apart.
                    return rs.EOF ? "" : rs.GetValue(Field);
                }
            }
            // Non-numeric keys are compared in code: the whole table is read and the first row in
            // reader order whose key field equals KeyValue exactly (case and spaces included)
            // wins.
            using (RecordSet rs = new RecordSet("SELECT * FROM " + Table, User.Db))
            {
                rs.MoveFirst();
                while (!rs.EOF)
                {
                    if (rs.GetValue(KeyField) == KeyValue) return rs.GetValue(Field);
                    rs.MoveNext();
                }
            }
            return "";
        }
        #endregion

        #region Sammelauftrag anlegen, kopieren, löschen
        /// <summary>
        /// Legt für das aktive Konto einen Sammelauftrag ohne Namen an (wird erst mit
        /// UpdateNewSammel benannt) und setzt gAktSammelID.
        /// </summary>
        public static bool SaveNewSammel(bool bGut)
        {
            try
            {
                // The header is created for the account that is currently active, not for an
                // account passed in by the caller.
                int KontoID = User.AktivKontoId;
                KontoDaten kd = User.Konten.ItemByID(KontoID);
                // Without a known account the user is warned and no header is written.
                if (kd == null)
                {
                    MessageBox.Show("Bitte wählen Sie ein Konto aus.", "Sammelauftrag anlegen", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }
                // The header is written with an empty name on purpose. It stays nameless until
                // UpdateNewSammel runs, and DeleteSammelWithoutName deletes open nameless headers,
                // so the page has to call UpdateNewSammel before that cleanup runs or the new
                // header and its rows are lost.
                int ID = NeuerKopf(KontoID, GetSammelKennung(bGut, false), "");
                if (ID < 1) return false;
                // gAktSammelID is changed only when a header was actually written.
                gAktSammelID = ID;
                return true;
            }
            catch (Exception ex)
            {
                // Any exception, including one from the database write, ends up in this box and in
                // a false result.
                MessageBox.Show(MB_FEHLER + ex.ToString(), "Sammelauftrag anlegen", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }

        /// <summary>Gibt dem neuen Sammelauftrag gAktSammelID seinen Namen und seine Summen.</summary>
        public static void UpdateNewSammel(bool bGut)
        {
            using (RecordSet rs = new RecordSet("SELECT * FROM Sammelaufträge WHERE ID = " + gAktSammelID.ToString(), User.Db))
            {
                rs.MoveFirst();
                // The name is set only while it is still blank, so a second call keeps the name
                // given by the first one.
                if (!rs.EOF && rs.GetValue("Name").Trim() == "")
                {
                    rs.SetValue("Name", GetNewSammelName(bGut));
                    rs.Update();
                }
            }
            // A new header still has the stored Anzahl 0, so UpdateSammelDetails does not delete
            // it when it has no single rows yet; it just writes 0 as count and amount.
            UpdateSammelDetails(gAktSammelID);
        }

        /// <summary>
        /// Writes a fresh open header and returns its ID, or 0 when no ID could be determined;
        /// callers test for ID &lt; 1.
        /// </summary>
        private static int NeuerKopf(int KontoID, string Kennung, string Name)
        {
            KontoDaten kd = User.Konten.ItemByID(KontoID);
            int ID = GetNewSammelID();
            if (ID < 1) return 0;
            // This recordset is used only as the target for AddNew.
            using (RecordSet rs = new RecordSet("SELECT * FROM Sammelaufträge WHERE ID = 0", User.Db))
            {
                rs.AddNew();
                rs.SetLong("ID", ID);
                rs.SetLong("KontoID", KontoID);
                rs.SetLong("Status", (int)eStatus.Offen);
                rs.SetLong("Typ", BanCoKonstanten.SAMMEL_TYP_SEPA);
                rs.SetValue("Kennung", Kennung);
                rs.SetValue("Name", Name);
                rs.SetLong("Anzahl", 0);
                rs.SetValue("Betrag", "0");
                // The currency comes from the account when it has one, else "EUR".
                rs.SetValue("Währung", (kd != null && kd.KontoWährung != "") ? kd.KontoWährung : "EUR");
                rs.SetValue("AusfDatum", "");
                rs.SetLong("Turnus", 0);
                rs.SetLong("Flags", 0);
                rs.SetValue("RefNr", "");
                // For direct debits the header gets the creditor ID stored for the account and the
                // sequence RCUR, which matches the default index 1 of FillSequenzCombo; transfers
                // leave both fields unset.
                if (!IsGutschriftKennung(Kennung))
                {
                    rs.SetValue("GläubigerID", User.GID.GetIDByKonto(KontoID));
                    rs.SetValue("Sequenz", "RCUR");
                }
                // Einzelposten becomes 1 only when the account's SammelEinzelPosten is 2.
                // GeneriereXml later turns Einzelposten 0 into batch booking, so 1 asks for single
                // postings.
                rs.SetLong("Einzelposten", (kd != null && kd.SammelEinzelPosten == 2) ? 1 : 0);
                rs.SetValue("Datum", MibelixProcs.TodayHbci());
                rs.SetValue("Zeit", MibelixProcs.NowHbci());
                // The signature is stored only when both the four-eyes principle and SaveBuch are
                // on; otherwise the field stays unset.
                if (User.Is4AugenPrinzip && User.SaveBuch)
                    rs.SetValue("Signatur", clsUserSave.AuftrSetSavedUser(User.UserName, "", User.SaveBuch, User.SaveSend));
                rs.Update();
            }
            return ID;
        }

        /// <summary>
        /// Kopiert einen Sammelauftrag mit seinen Einzelaufträgen als offenen Sammelauftrag.
        /// Leerer Name: ein neuer Name; ein vergangenes Ausführungsdatum wird nicht übernommen.
        /// Rückgabe: neue ID, 0 bei Fehler.
        /// </summary>
        public static int CopySammel(int SammelID, string Name, string RefNr)
        {
            // Stays 0 until the header copy has been written, so an early return or exception
            // yields 0.
            int newID = 0;
            try
            {
                using (RecordSet rsQ = new RecordSet("SELECT * FROM Sammelaufträge WHERE ID = " + SammelID.ToString(), User.Db))
                {
                    rsQ.MoveFirst();
                    if (rsQ.EOF)
                    {
                        MessageBox.Show("Der Sammelauftrag wurde nicht gefunden.", "Sammelauftrag kopieren", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return 0;
                    }
                    // An empty Name picks the next free default name for the source's kind, judged
                    // from the source header's Kennung.
                    newID = CopyKopf(rsQ, Name != "" ? Name : GetNewSammelName(IsGutschriftKennung(rsQ.GetValue("Kennung"))), RefNr);
                }
                // The source recordset is closed before the single rows are copied.
                if (newID < 1) return 0;

                // The highest ID is read once and then incremented for every copied row, so the
                // copies get consecutive IDs.
                int nextID = clsDb.FindLastID("SammelEinzel");
                // rsE reads the source rows sorted by ID so the copy keeps their order; rsZ is the
                // target for the new rows.
                using (RecordSet rsE = new RecordSet("SELECT * FROM SammelEinzel WHERE SammelID = " + SammelID.ToString() + " ORDER BY ID", User.Db))
                using (RecordSet rsZ = new RecordSet("SELECT * FROM SammelEinzel WHERE ID = 0", User.Db))
                {
                    rsE.MoveFirst();
                    while (!rsE.EOF)
                    {
                        rsZ.AddNew();
                        rsZ.SetLong("ID", ++nextID);
                        rsZ.SetLong("SammelID", newID);
                        CopyEinzel(rsE, rsZ);
                        rsZ.Update();
                        rsE.MoveNext();
                    }
                }
                // Count and amount are recomputed from the copied rows instead of relying on the
                // values CopyKopf took over from the source header.
                UpdateSammelDetails(newID);
            }
            catch (Exception ex)
            {
                MessageBox.Show(MB_FEHLER + ex.ToString(), "Sammelauftrag kopieren", MessageBoxButton.OK, MessageBoxImage.Error);
                // Rows written before the exception stay in the tables; the caller only gets 0.
                return 0;
            }
            return newID;
        }

        /// <summary>
        /// Writes an open header that copies the source's fields; the caller decides the Name and
        /// RefNr, and the returned ID is 0 when no new ID could be found.
        /// </summary>
        private static int CopyKopf(RecordSet rsQ, string Name, string RefNr)
        {
            int ID = GetNewSammelID();
            if (ID < 1) return 0;
            string aus = rsQ.GetValue("AusfDatum");
            // An execution date of today or earlier is dropped, so the copy is not created with a
            // due or past date; a future date is kept, and a value that is not eight characters
            // long is copied as it is.
            if (aus.Length == 8 && MibelixProcs.StringToInt(aus) <= MibelixProcs.StringToInt(MibelixProcs.TodayHbci())) aus = "";
            using (RecordSet rs = new RecordSet("SELECT * FROM Sammelaufträge WHERE ID = 0", User.Db))
            {
                rs.AddNew();
                rs.SetLong("ID", ID);
                rs.SetLong("KontoID", rsQ.GetLong("KontoID"));
                // The copy is open whatever status the source had, so a sent header can be copied
                // and sent again.
                rs.SetLong("Status", (int)eStatus.Offen);
                rs.SetLong("Typ", rsQ.GetLong("Typ"));
                rs.SetValue("Kennung", rsQ.GetValue("Kennung"));
                rs.SetValue("Name", Name);
                // Anzahl and Betrag are copied as they stand; CopySammel and DoSammelAufteilen
                // recount them through UpdateSammelDetails after moving or copying the single
                // rows.
                rs.SetLong("Anzahl", rsQ.GetLong("Anzahl"));
                rs.SetValue("Betrag", rsQ.GetValue("Betrag"));
                rs.SetValue("Währung", rsQ.GetValue("Währung"));
                rs.SetValue("AusfDatum", aus);
                rs.SetLong("Turnus", rsQ.GetLong("Turnus"));
                // The split bits (FLAG_GESPLITTET = 9, bits 1 and 8) are cleared and the other
                // bits kept. Example: source Flags 13 gives 13 & ~9 = 4.
                rs.SetLong("Flags", rsQ.GetLong("Flags") & ~FLAG_GESPLITTET);
                // RefNr comes from the parameter, not from the source; DoSammelAufteilen passes
                // the source's value, CopySammel the caller's.
                rs.SetValue("RefNr", RefNr);
                rs.SetValue("GläubigerID", rsQ.GetValue("GläubigerID"));
                rs.SetValue("Sequenz", rsQ.GetValue("Sequenz"));
                rs.SetLong("Einzelposten", rsQ.GetLong("Einzelposten"));
                // Creation date and time are the current ones, not those of the source.
                rs.SetValue("Datum", MibelixProcs.TodayHbci());
                rs.SetValue("Zeit", MibelixProcs.NowHbci());
                if (User.Is4AugenPrinzip && User.SaveBuch)
                    rs.SetValue("Signatur", clsUserSave.AuftrSetSavedUser(User.UserName, "", User.SaveBuch, User.SaveSend));
                rs.Update();
            }
            return ID;
        }

        /// <summary>
        /// Copies the content fields of one single row into the current new row; ID and SammelID
        /// are set by the caller, and Flags is not copied, so split marks of the source rows do not
        /// carry over.
        /// </summary>
        private static void CopyEinzel(RecordSet rsQ, RecordSet rsZ)
        {
            rsZ.SetValue("Kennung", rsQ.GetValue("Kennung"));
            rsZ.SetValue("Konto_Empf", rsQ.GetValue("Konto_Empf"));
            rsZ.SetValue("BLZ_Empf", rsQ.GetValue("BLZ_Empf"));
            rsZ.SetValue("Name", rsQ.GetValue("Name"));
            rsZ.SetValue("Betrag", rsQ.GetValue("Betrag"));
            rsZ.SetValue("Währung", rsQ.GetValue("Währung"));
            rsZ.SetValue("TextSchl", rsQ.GetValue("TextSchl"));
            rsZ.SetValue("Vwz", rsQ.GetValue("Vwz"));
            rsZ.SetValue("Mandatsref", rsQ.GetValue("Mandatsref"));
            rsZ.SetValue("EndToEndId", rsQ.GetValue("EndToEndId"));
            rsZ.SetValue("Notiz", rsQ.GetValue("Notiz"));
            rsZ.SetLong("Kategorie", rsQ.GetLong("Kategorie"));
        }

        /// <summary>Löscht Sammelauftrag, Einzelaufträge und Auftrag in der Auftragsliste.</summary>
        private static void DeleteSammel(int SammelID)
        {
            // The single rows and the order-list entry go first and the header last; all three
            // statements match by the numeric ID.
            User.Db.Execute("DELETE FROM SammelEinzel WHERE SammelID = " + SammelID.ToString());
            User.Db.Execute("DELETE FROM Aufträge WHERE SammelID = " + SammelID.ToString());
            User.Db.Execute("DELETE FROM Sammelaufträge WHERE ID = " + SammelID.ToString());
        }

        /// <summary>Löscht die offenen Sammelaufträge ohne Namen (von SaveNewSammel, nie benannt).</summary>
        public static void DeleteSammelWithoutName()
        {
            // IDs are collected first and the deletes run only after the recordset is closed, so
            // the rows are not deleted while the table is still being read.
            List<int> ids = new List<int>();
            using (RecordSet rs = new RecordSet("SELECT ID, Name FROM Sammelaufträge WHERE Status = " + ((int)eStatus.Offen).ToString(), User.Db))
            {
                rs.MoveFirst();
                while (!rs.EOF)
                {
                    // A name made only of spaces also counts as empty.
                    if (rs.GetValue("Name").Trim() == "") ids.Add(rs.GetLong("ID"));
                    rs.MoveNext();
                }
            }
            foreach (int id in ids) DeleteSammel(id);
        }

        /// <summary>Beim Anmelden: offene Sammelaufträge ohne Einzelaufträge löschen (nicht Typ 10).</summary>
        public static void DeleteLeerSammelauftraege()
        {
            try
            {
                List<int> ids = new List<int>();
                // Open headers of type SAMMEL_TYP_BESTAND are excluded from this cleanup.
                using (RecordSet rs = new RecordSet("SELECT ID FROM Sammelaufträge WHERE Status = " + ((int)eStatus.Offen).ToString() + " AND Typ <> " + BanCoKonstanten.SAMMEL_TYP_BESTAND, User.Db))
                {
                    rs.MoveFirst();
                    while (!rs.EOF)
                    {
                        ids.Add(rs.GetLong("ID"));
                        rs.MoveNext();
                    }
                }
                foreach (int id in ids)
                {
                    // One count query per open header; only headers with no single rows at all are
                    // deleted, together with their order-list entry.
                    if (new RecordSet().SelectCount("SELECT COUNT(*) FROM SammelEinzel WHERE SammelID = " + id.ToString(), User.Db) == 0)
                        DeleteSammel(id);
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged; headers deleted before the exception stay deleted.
                Log.Add("DeleteLeerSammelauftraege: " + ex.Message);
            }
        }
        #endregion

        #region Summen und Auftragsliste
        /// <summary>
        /// Anzahl und Betrag aus den Einzelaufträgen. Wird ein Sammelauftrag mit Einzelaufträgen
        /// dabei leer, wird er gelöscht (mSammelDeleted).
        /// </summary>
        public static void UpdateSammelDetails(int ID)
        {
            // Totals start at zero, so a header without rows ends up with count 0 and amount 0.
            int anzahl = 0;
            double betrag = 0;
            using (RecordSet rsE = new RecordSet("SELECT * FROM SammelEinzel WHERE SammelID = " + ID.ToString(), User.Db))
            {
                rsE.MoveFirst();
                while (!rsE.EOF)
                {
                    // Each stored amount string is parsed to a number by BetragWert before
                    // summing.
                    betrag += MibelixProcs.BetragWert(rsE.GetValue("Betrag"));
                    anzahl++;
                    rsE.MoveNext();
                }
            }
            bool leer = false;
            using (RecordSet rs = new RecordSet("SELECT * FROM Sammelaufträge WHERE ID = " + ID.ToString(), User.Db))
            {
                rs.MoveFirst();
                // A header that no longer exists is left alone; nothing is written or deleted.
                if (rs.EOF) return;
                // A header counts as emptied when it now has no rows but its stored Anzahl was
                // greater than 0. Example: stored Anzahl 3 and 0 rows found means it is deleted;
                // stored Anzahl 0 and 0 rows (a new header) is kept and updated to zero.
                if (anzahl == 0 && rs.GetLong("Anzahl") > 0) leer = true;
                else
                {
                    rs.SetLong("Anzahl", anzahl);
                    // The sum is turned into a string with Betrag2String and then formatted with
                    // FormatBetrag before it is stored.
                    rs.SetValue("Betrag", MibelixProcs.FormatBetrag(MibelixProcs.Betrag2String(betrag)));
                    rs.Update();
                }
            }
            // The delete runs after the header recordset is closed.
            if (leer)
            {
                DeleteSammel(ID);
                // This class only sets the flag to true; nothing here resets it, so a reader has
                // to clear it before the call whose result it wants to check.
                mSammelDeleted = true;
            }
        }

        public static bool DoesAuftragExist(int SammelID)
        {
            // True when at least one order-list row points to this header.
            return new RecordSet().SelectCount("SELECT COUNT(*) FROM Aufträge WHERE SammelID = " + SammelID.ToString(), User.Db) > 0;
        }

        /// <summary>Schreibt den Sammelauftrag (aktuelle Zeile von rsSammel) in die Auftragsliste.</summary>
        public static void AuftragEinfügen(RecordSet rsSammel, int Status)
        {
            // Adds one row to Aufträge for the current row of rsSammel, so the caller has to
            // position rsSammel on the header first.
            using (RecordSet rsZ = new RecordSet("SELECT * FROM Aufträge WHERE ID = 0", User.Db))
            {
                rsZ.AddNew();
                // The new order ID is one above the highest existing one.
                rsZ.SetLong("ID", clsDb.FindLastID("Aufträge") + 1);
                rsZ.SetLong("Typ", (int)mibelixAuftragTyp.atNeu);
                rsZ.SetLong("Status", Status);
                rsZ.SetLong("KontoID", rsSammel.GetLong("KontoID"));
                rsZ.SetValue("Betrag", rsSammel.GetValue("Betrag"));
                rsZ.SetValue("Währung", rsSammel.GetValue("Währung"));
                rsZ.SetValue("Kennung", rsSammel.GetValue("Kennung"));
                rsZ.SetValue("Name", rsSammel.GetValue("Name"));
                rsZ.SetValue("AusfDatum", rsSammel.GetValue("AusfDatum"));
                // The Turnus column of the order row takes the number of single orders (Anzahl),
                // not a recurrence; AuftragAktualisieren keeps it filled the same way.
                rsZ.SetLong("Turnus", rsSammel.GetLong("Anzahl"));
                rsZ.SetLong("SammelID", rsSammel.GetLong("ID"));
                // The header's signature is handed on to the order row unchanged.
                rsZ.SetValue("Signatur", rsSammel.GetValue("Signatur"));
                rsZ.SetValue("Datum", MibelixProcs.TodayHbci());
                rsZ.SetValue("Zeit", MibelixProcs.NowHbci());
                rsZ.Update();
            }
        }

        /// <summary>Betrag und Anzahl des Auftrags in der Auftragsliste an den Sammelauftrag anpassen.</summary>
        public static void AuftragAktualisieren(int SammelID)
        {
            using (RecordSet rsS = new RecordSet("SELECT * FROM Sammelaufträge WHERE ID = " + SammelID.ToString(), User.Db))
            {
                rsS.MoveFirst();
                // Without the header nothing is updated.
                if (rsS.EOF) return;
                // Every order-list row with this SammelID is updated, not just the first one.
                using (RecordSet rsA = new RecordSet("SELECT * FROM Aufträge WHERE SammelID = " + SammelID.ToString(), User.Db))
                {
                    rsA.MoveFirst();
                    while (!rsA.EOF)
                    {
                        rsA.SetValue("Betrag", rsS.GetValue("Betrag"));
                        rsA.SetLong("Turnus", rsS.GetLong("Anzahl"));
                        // The account is copied too, so changing the header's account moves its
                        // order-list entry with it.
                        rsA.SetLong("KontoID", rsS.GetLong("KontoID"));
                        rsA.Update();
                        rsA.MoveNext();
                    }
                }
            }
        }

        /// <summary>
        /// Teilt einen Sammelauftrag in Sammelaufträge mit höchstens maxAnzahl Einzelaufträgen
        /// (Name mit "_2", "_3" ...).
        /// </summary>
        public static bool DoSammelAufteilen(int maxAnzahl, int SammelID)
        {
            try
            {
                // A limit below 1 is refused before anything is read.
                if (maxAnzahl < 1) return false;
                List<int> ids = new List<int>();
                using (RecordSet rs = new RecordSet("SELECT ID FROM SammelEinzel WHERE SammelID = " + SammelID.ToString() + " ORDER BY ID", User.Db))
                {
                    rs.MoveFirst();
                    while (!rs.EOF)
                    {
                        ids.Add(rs.GetLong("ID"));
                        rs.MoveNext();
                    }
                }
                // When the rows already fit, nothing changes and the result is still true.
                if (ids.Count <= maxAnzahl) return true;

                using (RecordSet rsQ = new RecordSet("SELECT * FROM Sammelaufträge WHERE ID = " + SammelID.ToString(), User.Db))
                {
                    rsQ.MoveFirst();
                    if (rsQ.EOF) return false;
                    string name = rsQ.GetValue("Name");
                    // Part n (starting with 1) takes the rows from index n * maxAnzahl on while
                    // that index is below the count. Example: 25 rows, maxAnzahl 10: part 1 moves
                    // rows 11 to 20 into "<name>_2", part 2 moves rows 21 to 25 into "<name>_3",
                    // part 3 stops because 30 is not below 25; the original keeps the first 10.
                    for (int teil = 1; teil * maxAnzahl < ids.Count; teil++)
                    {
                        // The new header is a CopyKopf copy of the source, so a past execution
                        // date and the split flags are dropped, and its copied count and amount
                        // are corrected right after.
                        int newID = CopyKopf(rsQ, name + "_" + (teil + 1).ToString(), rsQ.GetValue("RefNr"));
                        // On failure the parts already created stay in place and the result is
                        // false.
                        if (newID < 1) return false;
                        foreach (int id in ids.Skip(teil * maxAnzahl).Take(maxAnzahl))
                            User.Db.Execute("UPDATE SammelEinzel SET SammelID = " + newID.ToString() + " WHERE ID = " + id.ToString());
                        // Recounting the new part sets its own Anzahl and Betrag from the moved
                        // rows.
                        UpdateSammelDetails(newID);
                    }
                }
                // The original header is recounted after all parts are done; it still has rows, so
                // it is not deleted here.
                UpdateSammelDetails(SammelID);
                // Only the original header's order-list entry is adjusted; the new parts get no
                // order-list entry from this method.
                AuftragAktualisieren(SammelID);
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(MB_FEHLER + ex.ToString(), "Sammelauftrag aufteilen", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }
        #endregion

        #region Einzelaufträge
        /// <summary>
        /// Macht aus einem Einzelauftrag (Zeile von rsEinzel) einen Auftrag der Auftragsliste auf
        /// KontoID: Überweisung sofort (HKCCS), terminiert (HKCSE) oder Echtzeit (HKIPZ),
        /// Lastschrift nach der Art des Sammelauftrags.
        /// </summary>
        public static bool Einzel2Auftrag(RecordSet rsEinzel, int KontoID, string AusfDatum, bool Echtzeit = false)
        {
            try
            {
                // An unknown account gives false without a message.
                if (User.Konten.ItemByID(KontoID) == null) return false;
                string kennungSammel = "", glaeubigerID = "", sequenz = "";
                // The single row's own SammelID leads to its header, which supplies the header
                // code, creditor ID and sequence; when the header is missing these stay "".
                using (RecordSet rsS = new RecordSet("SELECT * FROM Sammelaufträge WHERE ID = " + rsEinzel.GetLong("SammelID").ToString(), User.Db))
                {
                    rsS.MoveFirst();
                    if (!rsS.EOF)
                    {
                        kennungSammel = rsS.GetValue("Kennung");
                        glaeubigerID = rsS.GetValue("GläubigerID");
                        sequenz = rsS.GetValue("Sequenz");
                    }
                }
                // Without a header code the kind is judged from the single row's code: anything
                // not starting with "HKD" or "HKB" counts as a transfer. Example: "HKDSE" is a
                // debit, "HKCCS" a transfer.
                bool bGut = kennungSammel == "" ? !rsEinzel.GetValue("Kennung").StartsWith("HKD") && !rsEinzel.GetValue("Kennung").StartsWith("HKB")
                                                : IsGutschriftKennung(kennungSammel);
                int heute = MibelixProcs.StringToInt(MibelixProcs.TodayHbci());
                // Only an eight-character date later than today counts as a scheduled date; null,
                // empty or past dates make the order immediate.
                bool bTermin = AusfDatum != null && AusfDatum.Length == 8 && MibelixProcs.StringToInt(AusfDatum) > heute;
                string kennung;
                // For transfers, Echtzeit takes precedence over the date: a real-time order gets
                // HKIPZ even with a future date; otherwise a future date gives HKCSE and no date
                // HKCCS.
                if (bGut) kennung = Echtzeit ? "HKIPZ" : (bTermin ? "HKCSE" : "HKCCS");
                else
                {
                    // The debit code follows the header code; HKDME, an empty code or anything
                    // else gives HKDSE.
                    if (kennungSammel == "HKBME") kennung = "HKBSE";
                    else if (kennungSammel == "HKDMC") kennung = "HKDSC";
                    else kennung = "HKDSE";
                    // A debit without a future date gets the date that clsSepa.SEPAVorlaufDatum
                    // computes from today, replacing the value passed in.
                    if (!bTermin) AusfDatum = MibelixProcs.ConvDate2Hbci(clsSepa.SEPAVorlaufDatum(DateTime.Today, true));
                }

                using (RecordSet rs = new RecordSet("SELECT * FROM Aufträge WHERE ID = 0", User.Db))
                {
                    rs.AddNew();
                    rs.SetLong("ID", clsDb.FindLastID("Aufträge") + 1);
                    // SetAuftrBaseData fills the base fields of the new row for this code and
                    // account before the payee fields are copied over.
                    clsGVs.SetAuftrBaseData(rs, kennung, KontoID);
                    rs.SetValue("EmpfKonto", rsEinzel.GetValue("Konto_Empf"));
                    rs.SetValue("EmpfBLZ", rsEinzel.GetValue("BLZ_Empf"));
                    rs.SetValue("Name", rsEinzel.GetValue("Name"));
                    rs.SetValue("Betrag", rsEinzel.GetValue("Betrag"));
                    rs.SetValue("Währung", rsEinzel.GetValue("Währung"));
                    rs.SetValue("Vwz", rsEinzel.GetValue("Vwz"));
                    rs.SetValue("TextSchl", rsEinzel.GetValue("TextSchl"));
                    rs.SetValue("EndToEndId", rsEinzel.GetValue("EndToEndId"));
                    rs.SetValue("Notiz", rsEinzel.GetValue("Notiz"));
                    rs.SetLong("KategorieID", rsEinzel.GetLong("Kategorie"));
                    // The date is written for scheduled transfers and for every debit; an
                    // immediate transfer gets none.
                    if (bTermin || !bGut) rs.SetValue("AusfDatum", AusfDatum);
                    if (!bGut)
                    {
                        string mandat = rsEinzel.GetValue("Mandatsref");
                        // Mandatsref holds tab-separated parts: reference, signature date and
                        // sequence.
                        string[] teile = mandat.Split('\t');
                        // When the sequence part is missing and the header has one, it is added as
                        // the third part. Example: "M1" with header sequence RCUR becomes
                        // "M1\t\tRCUR"; a value that already has three parts stays as it is.
                        if (teile.Length < 3 && sequenz != "")
                            mandat = teile[0] + "\t" + (teile.Length > 1 ? teile[1] : "") + "\t" + sequenz;
                        rs.SetValue("MandatsRef", mandat);
                        rs.SetValue("GläubigerID", glaeubigerID);
                    }
                    // Here the signature depends only on SaveBuch, whereas NeuerKopf and CopyKopf
                    // also require the four-eyes principle.
                    if (User.SaveBuch)
                        rs.SetValue("Signatur", clsUserSave.AuftrSetSavedUser(User.UserName, "", User.SaveBuch, User.SaveSend));
                    rs.Update();
                }
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(MB_FEHLER + ex.ToString(), "Einzelauftrag erstellen", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }

        /// <summary>
        /// Fasst Einzelaufträge der Auftragsliste (IDs mit Komma) zu einem neuen Sammelauftrag
        /// zusammen: nur gleiche Art (Überweisung oder Lastschrift) und gleiches Konto.
        /// </summary>
        public static bool Einzel2Sammel(string IDs)
        {
            // Title for every message box of this method.
            const string TITEL = "Einzelaufträge zu Sammelauftrag";
            try
            {
                List<int> ids = new List<int>();
                // The ID list is split at commas and non-numeric parts are skipped. Example: "4,
                // x,7" gives the IDs 4 and 7.
                foreach (string s in IDs.Split(','))
                {
                    int id;
                    if (int.TryParse(s.Trim(), out id)) ids.Add(id);
                }
                if (ids.Count == 0) return false;

                string kennungSammel = "";
                int KontoID = 0;
                // First pass: every order is checked before anything is written, so a rejected
                // selection leaves the tables unchanged.
                foreach (int id in ids)
                {
                    using (RecordSet rs = new RecordSet("SELECT * FROM Aufträge WHERE ID = " + id.ToString(), User.Db))
                    {
                        rs.MoveFirst();
                        // IDs without a row are skipped in both passes.
                        if (rs.EOF) continue;
                        string k = SammelKennungZuEinzel(rs.GetValue("Kennung"));
                        // Orders whose code maps to no header code, and orders that already belong
                        // to a collective (SammelID not 0), stop the whole action.
                        if (k == "" || rs.GetLong("SammelID") != 0)
                        {
                            MessageBox.Show("Nur Überweisungen und Lastschriften können zu einem Sammelauftrag zusammengefasst werden.", TITEL, MessageBoxButton.OK, MessageBoxImage.Warning);
                            return false;
                        }
                        // All orders must map to the same header code and the same account. HKCCS
                        // and HKCSE both map to HKCCM, so immediate and scheduled transfers can be
                        // combined.
                        if ((kennungSammel != "" && k != kennungSammel) || (KontoID != 0 && rs.GetLong("KontoID") != KontoID))
                        {
                            MessageBox.Show("Die markierten Aufträge müssen dieselbe Auftragsart und dasselbe Konto haben.", TITEL, MessageBoxButton.OK, MessageBoxImage.Warning);
                            return false;
                        }
                        kennungSammel = k;
                        KontoID = rs.GetLong("KontoID");
                    }
                }
                // Reached with an empty code only when none of the IDs had a row.
                if (kennungSammel == "") return false;

                bool bGut = IsGutschriftKennung(kennungSammel);
                // The header gets the next free default name of its kind straight away, so
                // DeleteSammelWithoutName does not remove it.
                int newID = NeuerKopf(KontoID, kennungSammel, GetNewSammelName(bGut));
                if (newID < 1) return false;
                // IDs for the new rows continue from the highest existing ID.
                int nextID = clsDb.FindLastID("SammelEinzel");
                string ausf = "", gid = "";
                using (RecordSet rsZ = new RecordSet("SELECT * FROM SammelEinzel WHERE ID = 0", User.Db))
                {
                    foreach (int id in ids)
                    {
                        using (RecordSet rs = new RecordSet("SELECT * FROM Aufträge WHERE ID = " + id.ToString(), User.Db))
                        {
                            rs.MoveFirst();
                            if (rs.EOF) continue;
                            rsZ.AddNew();
                            rsZ.SetLong("ID", ++nextID);
                            rsZ.SetLong("SammelID", newID);
                            rsZ.SetValue("Kennung", rs.GetValue("Kennung"));
                            rsZ.SetValue("Konto_Empf", rs.GetValue("EmpfKonto"));
                            rsZ.SetValue("BLZ_Empf", rs.GetValue("EmpfBLZ"));
                            rsZ.SetValue("Name", rs.GetValue("Name"));
                            rsZ.SetValue("Betrag", rs.GetValue("Betrag"));
                            rsZ.SetValue("Währung", rs.GetValue("Währung"));
                            rsZ.SetValue("TextSchl", rs.GetValue("TextSchl"));
                            rsZ.SetValue("Vwz", rs.GetValue("Vwz"));
                            rsZ.SetValue("Mandatsref", rs.GetValue("MandatsRef"));
                            rsZ.SetValue("EndToEndId", rs.GetValue("EndToEndId"));
                            rsZ.SetValue("Notiz", rs.GetValue("Notiz"));
                            rsZ.SetLong("Kategorie", rs.GetLong("KategorieID"));
                            rsZ.Update();
                            // The first non-empty execution date and creditor ID among the orders
                            // are remembered for the header.
                            if (ausf == "") ausf = rs.GetValue("AusfDatum");
                            if (gid == "") gid = rs.GetValue("GläubigerID");
                        }
                        // The original order row is deleted after its copy is saved; a missing row
                        // skips this through the continue above.
                        User.Db.Execute("DELETE FROM Aufträge WHERE ID = " + id.ToString());
                    }
                }
                // Only direct debits carry the remembered date and creditor ID into the header; a
                // transfer header keeps the empty AusfDatum written by NeuerKopf.
                if (!bGut)
                {
                    using (RecordSet rs = new RecordSet("SELECT * FROM Sammelaufträge WHERE ID = " + newID.ToString(), User.Db))
                    {
                        rs.MoveFirst();
                        if (!rs.EOF)
                        {
                            rs.SetValue("AusfDatum", ausf);
                            if (gid != "") rs.SetValue("GläubigerID", gid);
                            rs.Update();
                        }
                    }
                }
                // Count and amount come from the copied rows.
                UpdateSammelDetails(newID);
                gAktSammelID = newID;
                // The status display is refreshed because orders were removed from the list and a
                // header was added.
                clsAnzeige.ZeigeAnzahlAufträge();
                clsAnzeige.ZeigeAnzahlSammelAuftr();
                // The name is read back from the database to show the default name that was
                // assigned.
                MessageBox.Show("Es wurde der Sammelauftrag '" + GetFieldValue("Sammelaufträge", "Name", "ID", newID.ToString()) + "' angelegt.", TITEL, MessageBoxButton.OK, MessageBoxImage.Information);
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(MB_FEHLER + ex.ToString(), TITEL, MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }

        /// <summary>Kennung des Sammelauftrags zu einer Einzel-Kennung, "" wenn keine passt.</summary>
        private static string SammelKennungZuEinzel(string Kennung)
        {
            // Maps each single-order code to its header code; HKCCS and HKCSE share HKCCM.
            switch (Kennung)
            {
                case "HKCCS":
                case "HKCSE": return "HKCCM";
                case "HKIPZ": return "HKIPM";
                case "HKDSE": return "HKDME";
                case "HKBSE": return "HKBME";
                case "HKDSC": return "HKDMC";
            }
            // Any other code gives "", which Einzel2Sammel treats as not combinable.
            return "";
        }

        /// <summary>
        /// Neue Sammelüberweisung an die Gegenkonten der markierten Umsätze (Betrag ohne
        /// Vorzeichen); danach wird sie auf der Seite Sammelaufträge gezeigt.
        /// </summary>
        public static void Ums2Sammel(List<int> UmsIDs)
        {
            // Title for every message box of this method.
            const string TITEL = "Sammelüberweisung aus Umsätzen";
            try
            {
                // A null or empty list returns at once without a message.
                if (UmsIDs == null || UmsIDs.Count == 0) return;
                int KontoID = User.AktivKontoId;
                int newID = 0, nextID = 0, anz = 0;
                foreach (int id in UmsIDs)
                {
                    using (RecordSet rsU = new RecordSet("SELECT * FROM Umsätze WHERE ID = " + id.ToString(), User.Db))
                    {
                        rsU.MoveFirst();
                        // Transactions that are missing or have no counter-account number are
                        // skipped.
                        if (rsU.EOF || rsU.GetValue("KontoNummer") == "") continue;
                        // The header is created on the first usable transaction, so no empty
                        // header is left when none qualifies.
                        if (newID == 0)
                        {
                            // The account is the active one, unless all accounts are shown or none
                            // is active; then it is the account of the first usable transaction,
                            // and later transactions from other accounts are added to the same
                            // header.
                            if (User.AlleKonten || KontoID < 1) KontoID = rsU.GetLong("KontoID");
                            // Always a transfer header; transactions are turned into transfers
                            // regardless of their direction.
                            newID = NeuerKopf(KontoID, "HKCCM", GetNewSammelName(true));
                            if (newID < 1) return;
                            // Row IDs continue from the highest existing ID and are incremented
                            // for each added row.
                            nextID = clsDb.FindLastID("SammelEinzel");
                        }
                        using (RecordSet rsZ = new RecordSet("SELECT * FROM SammelEinzel WHERE ID = 0", User.Db))
                        {
                            rsZ.AddNew();
                            rsZ.SetLong("ID", ++nextID);
                            rsZ.SetLong("SammelID", newID);
                            rsZ.SetValue("Kennung", "HKCCS");
                            rsZ.SetValue("Konto_Empf", rsU.GetValue("KontoNummer"));
                            rsZ.SetValue("BLZ_Empf", rsU.GetValue("BLZ_Konto"));
                            // Tabs in the name are turned into spaces and the result is trimmed.
                            rsZ.SetValue("Name", rsU.GetValue("Name").Replace('\t', ' ').Trim());
                            // The amount is stored without sign, so an incoming -12.50 and an
                            // outgoing 12.50 both give a transfer of 12.50.
                            rsZ.SetValue("Betrag", MibelixProcs.Betrag2String(Math.Abs(MibelixProcs.BetragWert(rsU.GetValue("Betrag")))));
                            // An empty currency becomes "EUR".
                            rsZ.SetValue("Währung", rsU.GetValue("Währung") != "" ? rsU.GetValue("Währung") : "EUR");
                            rsZ.SetValue("Vwz", rsU.GetValue("Vwz"));
                            rsZ.SetLong("Kategorie", rsU.GetLong("Kategorie"));
                            rsZ.Update();
                            anz++;
                        }
                    }
                }
                // newID is still 0 when no transaction had a counter-account, so the user is told
                // and nothing is created.
                if (newID == 0)
                {
                    MessageBox.Show("Die markierten Umsätze haben kein Gegenkonto.", TITEL, MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                UpdateSammelDetails(newID);
                gAktSammelID = newID;
                clsAnzeige.ZeigeAnzahlSammelAuftr();
                // The new header is opened for editing on the collective orders page.
                pageSammelauftraege.SammelEdit(KontoID, newID, 1);
            }
            catch (Exception ex)
            {
                MessageBox.Show(MB_FEHLER + ex.ToString(), TITEL, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Teilt eine Sammelbuchung des Kontoauszugs in die Einzelaufträge eines gesendeten
        /// Sammelauftrags auf (Splitbuchungen in UmsZusatz); die Einzelaufträge und der
        /// Sammelauftrag werden als gesplittet markiert (Flags 1 und 8).
        /// </summary>
        public static bool SammelUmsSplitten(int KontoID, string BuchungsID, DateTime Buchungsdatum, double Betrag)
        {
            try
            {
                // The dialog lets the user choose the sent header and its rows that make up this
                // booking; Betrag and date are handed to it.
                frmSammelSplitten frm = new frmSammelSplitten(Betrag, Buchungsdatum);
                frm.ShowDialog();
                // Cancel or no chosen header ends here without changes.
                if (frm.DialogResult != true || frm.SammelID < 1) return false;

                List<int> ids = new List<int>();
                // The chosen row IDs arrive as a comma list that may be wrapped in parentheses.
                // Example: "(3,5,8)" gives 3, 5 and 8.
                foreach (string s in frm.EinzelIDs.Trim('(', ')').Split(','))
                {
                    int id;
                    if (int.TryParse(s.Trim(), out id)) ids.Add(id);
                }
                // Without any valid ID nothing is deleted or written.
                if (ids.Count == 0) return false;

                // All split rows written below use this type, and the cleanup below looks only at
                // rows of this type.
                int typ = (int)MibelixProcs.mibelixUmsTyp.Split;
                // alte Splitbuchungen dieser Buchung entfernen
                using (RecordSet rs = new RecordSet("SELECT * FROM UmsZusatz WHERE Typ = " + typ.ToString() + " AND KontoID = " + KontoID.ToString(), User.Db))
                {
                    rs.MoveFirst();
                    while (!rs.EOF)
                    {
                        // BuchungsID is compared in code. After a match the loop does not call
                        // MoveNext, so it goes on only if Delete(true) moves the cursor past the
                        // deleted row.
                        if (rs.GetValue("BuchungsID") == BuchungsID) rs.Delete(true);
                        else rs.MoveNext();
                    }
                }

                string datum = MibelixProcs.ConvDate2Hbci(Buchungsdatum);
                // The sign of the whole booking is applied to every split. Example: Betrag -300
                // and a row amount of 120 gives "-" plus the Betrag2String form of 120.
                string vorzeichen = Betrag < 0 ? "-" : "";
                using (RecordSet rsZ = new RecordSet("SELECT * FROM UmsZusatz WHERE ID = 0", User.Db))
                {
                    // New split IDs continue from the highest existing ID.
                    int nextID = clsDb.FindLastID("UmsZusatz");
                    foreach (int id in ids)
                    {
                        using (RecordSet rsE = new RecordSet("SELECT * FROM SammelEinzel WHERE ID = " + id.ToString(), User.Db))
                        {
                            rsE.MoveFirst();
                            // Row IDs that no longer exist are skipped, and no split row is
                            // written for them.
                            if (rsE.EOF) continue;
                            rsZ.AddNew();
                            rsZ.SetLong("ID", ++nextID);
                            rsZ.SetValue("BuchungsID", BuchungsID);
                            rsZ.SetLong("KontoID", KontoID);
                            rsZ.SetLong("Typ", typ);
                            // The row amount is made positive first, so a stored sign in the row
                            // does not double the sign.
                            rsZ.SetValue("Betrag", vorzeichen + MibelixProcs.Betrag2String(Math.Abs(MibelixProcs.BetragWert(rsE.GetValue("Betrag")))));
                            rsZ.SetValue("Name", rsE.GetValue("Name"));
                            rsZ.SetValue("Vwz", rsE.GetValue("Vwz"));
                            rsZ.SetValue("Notiz", rsE.GetValue("Notiz"));
                            rsZ.SetLong("Kategorie", rsE.GetLong("Kategorie"));
                            // Booking, value and evaluation date of each split are all set to the
                            // booking date of the collective booking.
                            rsZ.SetValue("Buchungsdatum", datum);
                            rsZ.SetValue("Wertstellungsdatum", datum);
                            rsZ.SetValue("AuswDatum", datum);
                            rsZ.Update();
                            // The row is marked as split by OR-ing in bits 1 and 8; other flag
                            // bits are kept.
                            rsE.SetLong("Flags", rsE.GetLong("Flags") | FLAG_GESPLITTET);
                            rsE.Update();
                        }
                    }
                }
                // The header chosen in the dialog gets the same split bits.
                using (RecordSet rs = new RecordSet("SELECT * FROM Sammelaufträge WHERE ID = " + frm.SammelID.ToString(), User.Db))
                {
                    rs.MoveFirst();
                    if (!rs.EOF)
                    {
                        rs.SetLong("Flags", rs.GetLong("Flags") | FLAG_GESPLITTET);
                        rs.Update();
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(MB_FEHLER + ex.ToString(), "Sammelbuchung splitten", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }

        /// <summary>Flags 1 und 8: Sammelauftrag/Einzelauftrag ist in eine Buchung gesplittet (frmSammelSplitten).</summary>
        private const int FLAG_GESPLITTET = 9;
        #endregion

        #region Prüfungen vor dem Senden
        /// <summary>
        /// Prüft die Mandate der Einzelaufträge einer Lastschrift: Referenz vorhanden und
        /// Unterschriftsdatum (zweiter Teil, TT.MM.JJJJ oder JJJJMMTT) nicht in der Zukunft.
        /// Rückgabe: Anzahl der Fehler (mit Meldung).
        /// </summary>
        public static int CheckMandatDate(MibelixDataGrid grd, int SammelID)
        {
            // Collects one message per faulty row; only the date part of the mandate is checked
            // here.
            List<string> fehler = new List<string>();
            using (RecordSet rs = new RecordSet("SELECT * FROM SammelEinzel WHERE SammelID = " + SammelID.ToString() + " ORDER BY ID", User.Db))
            {
                rs.MoveFirst();
                while (!rs.EOF)
                {
                    string datum;
                    string seq;
                    // GetMandatsRef splits the stored mandate into reference, signature date and
                    // sequence.
                    string mandat = clsSepa.GetMandatsRef(rs.GetValue("Mandatsref"), out datum, out seq);
                    DateTime dt;
                    // An empty date raises no error; a readable date after today is reported as
                    // future, and an unreadable date as invalid.
                    if (datum != "" && TryDatum(datum, out dt) && dt.Date > DateTime.Today)
                        fehler.Add(rs.GetValue("Name") + ": Mandat " + mandat + " vom " + dt.ToShortDateString() + " liegt in der Zukunft");
                    else if (datum != "" && !TryDatum(datum, out dt))
                        fehler.Add(rs.GetValue("Name") + ": ungültiges Mandatsdatum '" + datum + "'");
                    rs.MoveNext();
                }
            }
            // The box lists at most the first 20 errors, while the return value counts all of
            // them.
            if (fehler.Count > 0)
                MessageBox.Show("Mandatsdaten fehlerhaft:\r\n" + string.Join("\r\n", fehler.Take(20)), "Sammellastschrift senden", MessageBoxButton.OK, MessageBoxImage.Warning);
            return fehler.Count;
        }

        /// <summary>
        /// Accepts eight digits as JJJJMMTT and any other text as a German-culture date such as
        /// TT.MM.JJJJ; dt is DateTime.MinValue when parsing fails.
        /// </summary>
        private static bool TryDatum(string s, out DateTime dt)
        {
            dt = DateTime.MinValue;
            // s.All(char.IsDigit) keeps eight-character texts with dots or letters out of the
            // exact parse; they go to the culture parse instead.
            if (s.Length == 8 && s.All(char.IsDigit))
                return DateTime.TryParseExact(s, "yyyyMMdd", null, System.Globalization.DateTimeStyles.None, out dt);
            return DateTime.TryParse(s, System.Globalization.CultureInfo.GetCultureInfo("de-DE"), System.Globalization.DateTimeStyles.None, out dt);
        }

        public static bool CheckGlaeubigerID(int SammelID)
        {
            // The creditor ID of the header is read as stored; an empty value or one that
            // clsSepa.CheckGlaeubigerID rejects leads to the warning.
            string gid = GetFieldValue("Sammelaufträge", "GläubigerID", "ID", SammelID.ToString());
            if (gid != "" && clsSepa.CheckGlaeubigerID(gid)) return true;
            MessageBox.Show("Die Gläubiger-ID des Sammelauftrags fehlt oder ist ungültig. Klicken Sie auf 'Ändern' und geben Sie Ihre Gläubiger-ID ein.",
                            "Sammellastschrift senden", MessageBoxButton.OK, MessageBoxImage.Warning);
            return false;
        }

        /// <summary>Haben alle Einzelaufträge eine Mandatsreferenz?</summary>
        public static bool CheckMandatsRef(int SammelID, bool bMeldung)
        {
            int ohne = 0;
            using (RecordSet rs = new RecordSet("SELECT * FROM SammelEinzel WHERE SammelID = " + SammelID.ToString(), User.Db))
            {
                rs.MoveFirst();
                while (!rs.EOF)
                {
                    // Only the first tab-separated part, the reference itself, is checked; spaces
                    // alone count as missing.
                    if (rs.GetValue("Mandatsref").Split('\t')[0].Trim() == "") ohne++;
                    rs.MoveNext();
                }
            }
            if (ohne > 0 && bMeldung)
                MessageBox.Show(ohne.ToString() + " Einzelaufträge haben keine Mandatsreferenz.", "Sammellastschrift senden", MessageBoxButton.OK, MessageBoxImage.Warning);
            // True only when no row lacks a reference; a header without rows passes.
            return ohne == 0;
        }

        /// <summary>Sequenz der Lastschrift muss FRST, RCUR, OOFF oder FNAL sein; leer wird RCUR.</summary>
        public static bool CheckSequenz(int SammelID, bool bMeldung)
        {
            using (RecordSet rs = new RecordSet("SELECT * FROM Sammelaufträge WHERE ID = " + SammelID.ToString(), User.Db))
            {
                rs.MoveFirst();
                if (rs.EOF) return false;
                string seq = rs.GetValue("Sequenz");
                // An empty sequence is repaired in the database to RCUR and accepted.
                if (seq == "")
                {
                    rs.SetValue("Sequenz", "RCUR");
                    rs.Update();
                    return true;
                }
                // The comparison is exact, so lower-case values such as "rcur" fail.
                if (seq == "FRST" || seq == "RCUR" || seq == "OOFF" || seq == "FNAL") return true;
                if (bMeldung)
                    MessageBox.Show("Die Sequenz '" + seq + "' des Sammelauftrags ist ungültig.", "Sammellastschrift senden", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
        }

        /// <summary>
        /// Prüft vor dem Senden: Konto vorhanden, Auftragsart vom Institut erlaubt (KontoID 0 und
        /// Kennung "": die des Sammelauftrags) und alle Einzelaufträge fehlerfrei.
        /// </summary>
        public static bool CheckSammel(int SammelID, int KontoID, string Kennung)
        {
            string name = "";
            bool bGut = true;
            using (RecordSet rs = new RecordSet("SELECT * FROM Sammelaufträge WHERE ID = " + SammelID.ToString(), User.Db))
            {
                rs.MoveFirst();
                if (rs.EOF) return false;
                // 0 for the account and "" for the code mean "take the value from the header".
                if (KontoID == 0) KontoID = rs.GetLong("KontoID");
                if (Kennung == "") Kennung = rs.GetValue("Kennung");
                name = rs.GetValue("Name");
                // The kind is judged from the effective code, so a code passed in overrides the
                // header's for this check.
                bGut = IsGutschriftKennung(Kennung);
            }
            KontoDaten kd = User.Konten.ItemByID(KontoID);
            if (kd == null)
            {
                MessageBox.Show("Das Konto des Sammelauftrags '" + name + "' ist nicht vorhanden.", "Sammelauftrag senden", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
            // Accounts of type KIV skip the bank permission check; other accounts stop here when
            // HbGVErlaubt refuses the code.
            if (kd.KontoTyp != mibelixKontoTyp.KIV && !clsGVs.HbGVErlaubt(Kennung, true, KontoID)) return false;

            int fehler = 0;
            using (RecordSet rs = new RecordSet("SELECT * FROM SammelEinzel WHERE SammelID = " + SammelID.ToString(), User.Db))
            {
                rs.MoveFirst();
                while (!rs.EOF)
                {
                    // The row is checked through the same SammelVergleich fields the grid uses,
                    // with only the reference part of the mandate.
                    SammelVergleich sv = new SammelVergleich(rs.GetLong("ID"), 0, rs.GetValue("Konto_Empf"), rs.GetValue("BLZ_Empf"), rs.GetValue("Betrag"),
                        rs.GetLong("Kategorie"), rs.GetValue("Vwz"), rs.GetValue("Name"), "", rs.GetValue("Mandatsref").Split('\t')[0]);
                    // Mandate references are required only when the header is not a transfer.
                    if (FehlerEinzel(sv, !bGut) != "") fehler++;
                    rs.MoveNext();
                }
            }
            if (fehler > 0)
            {
                // One faulty row is enough to block the whole header.
                MessageBox.Show("Der Sammelauftrag '" + name + "' enthält " + fehler.ToString() + " fehlerhafte Einzelaufträge und wird nicht gesendet.",
                                "Sammelauftrag senden", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
            return true;
        }

        /// <summary>Fehlertext eines Einzelauftrags, "" wenn in Ordnung.</summary>
        private static string FehlerEinzel(SammelVergleich sv, bool bLastschrift)
        {
            // The checks run in this order and the first failing one decides the text. Markiere
            // picks the column to color from the start of the text ("IBAN", "BIC", "Betrag",
            // "Mandat", otherwise name), so changing these texts changes which cell turns red.
            if (string.IsNullOrWhiteSpace(sv.Name)) return "Name fehlt";
            if (!SepaCheck.IsIBAN(sv.IBAN, true)) return "IBAN ungültig";
            // An empty BIC is accepted; only a filled one must pass IsBIC.
            if (!string.IsNullOrEmpty(sv.BIC) && !SepaCheck.IsBIC(sv.BIC)) return "BIC ungültig";
            // A zero or negative amount counts as missing.
            if (sv.Betrag <= 0) return "Betrag fehlt";
            if (bLastschrift && string.IsNullOrWhiteSpace(sv.Mandatsreferenz)) return "Mandatsreferenz fehlt";
            return "";
        }

        /// <summary>Anzahl der Zeilen, die in IBAN, BIC, Betrag und Verwendungszweck einer anderen gleichen.</summary>
        public static int GetDoubleAuftraege(MibelixDataGrid grd, string colKto, string colBlz, string colBet, string colVwz)
        {
            // Counts how often each normalized key appears in the grid.
            Dictionary<string, int> anz = new Dictionary<string, int>();
            for (int i = 0; i < grd.Rows; i++)
            {
                string key = Schluessel(grd, i, colKto, colBlz, colBet, colVwz);
                anz[key] = anz.ContainsKey(key) ? anz[key] + 1 : 1;
            }
            // Adds up the sizes of groups with more than one row. Example: three equal rows and
            // two other equal rows give 5; unique rows add nothing.
            return anz.Values.Where(n => n > 1).Sum();
        }

        private static string Schluessel(MibelixDataGrid grd, int row, string colKto, string colBlz, string colBet, string colVwz)
        {
            // Key parts are joined with tabs: IBAN without spaces in upper case, BIC trimmed and
            // upper-cased, amount parsed and rewritten with two decimals so "10" and "10,00"
            // match, and the purpose trimmed but case-sensitive.
            return grd.GetText(row, colKto).Replace(" ", "").ToUpper() + "\t" + grd.GetText(row, colBlz).Trim().ToUpper() + "\t"
                 + MibelixProcs.BetragWert(grd.GetText(row, colBet)).ToString("0.00") + "\t" + grd.GetText(row, colVwz).Trim();
        }
        #endregion

        #region Anzeige
        /// <summary>
        /// Zeigt die Einzelaufträge eines Sammelauftrags und baut lstSammel und EinzelIDs neu;
        /// bPruefen markiert fehlerhafte Einzelaufträge.
        /// </summary>
        public static void ZeigeEinzelDaten(MibelixDataGrid grd, int SammelID, bool bGut, bool bInit = false, bool bPruefen = true)
        {
            // Init resets the grid layout only when asked; otherwise the columns stay as they are.
            if (bInit) grd.Init(MibelixGridBase.eModus.SammelEinzel);
            // A single header is passed as a one-item list.
            FillEinzel(grd, new List<int> { SammelID }, bGut, bPruefen);
        }

        /// <summary>Bei mehreren markierten Sammelaufträgen: alle ihre Einzelaufträge untereinander.</summary>
        public static void ZeigeSammelDetails(MibelixDataGrid grdDaten, MibelixDataGrid grdDetails, bool bInit)
        {
            if (bInit) grdDetails.Init(MibelixGridBase.eModus.SammelEinzel);
            // The selected rows of the header grid are used as header IDs; the list is drawn as
            // transfers and not checked, so mandate columns stay empty in this view.
            FillEinzel(grdDetails, grdDaten.SelectedRows, true, false);
        }

        private static void FillEinzel(MibelixDataGrid grd, List<int> SammelIDs, bool bGut, bool bPruefen)
        {
            // New list objects replace the old ones, so code that kept a reference to the old
            // lists still sees the old content.
            lstSammel = new List<SammelVergleich>();
            EinzelIDs = new List<int>();
            // The number runs on across all headers, so Nr matches the row position in the
            // combined display.
            int nr = 0;
            foreach (int sid in SammelIDs)
            {
                using (RecordSet rs = new RecordSet("SELECT * FROM SammelEinzel WHERE SammelID = " + sid.ToString() + " ORDER BY ID", User.Db))
                {
                    rs.MoveFirst();
                    while (!rs.EOF)
                    {
                        lstSammel.Add(NeuVergleich(rs, nr++));
                        EinzelIDs.Add(rs.GetLong("ID"));
                        rs.MoveNext();
                    }
                }
            }
            // The column names are fixed here; SetCol skips any of them that the grid layout does
            // not have.
            Zeichne(grd, "Name", "IBAN", "BIC", "Mandatsreferenz", "Betrag", "Verwendungszweck", bGut);
            // Marking works without row data objects and without the duplicate check.
            if (bPruefen) Markiere(grd, "Name", "IBAN", "BIC", "Mandatsreferenz", "Betrag", "Verwendungszweck", !bGut, false, false);
        }

        private static SammelVergleich NeuVergleich(RecordSet rs, int nr)
        {
            // Newlines and tabs in the purpose become spaces, and only the reference part of the
            // mandate is kept, for display and comparison.
            return new SammelVergleich(rs.GetLong("ID"), nr, rs.GetValue("Konto_Empf"), rs.GetValue("BLZ_Empf"), rs.GetValue("Betrag"),
                rs.GetLong("Kategorie"), rs.GetValue("Vwz").Replace("\n", " ").Replace("\t", " "), rs.GetValue("Name"), rs.GetValue("Notiz"),
                rs.GetValue("Mandatsref").Split('\t')[0]);
        }

        /// <summary>Einzelauftrag in lstSammel nach einer Änderung auffrischen.</summary>
        public static void UpdateSammelVergleich(RecordSet rs)
        {
            int id = rs.GetLong("ID");
            // Finds the entry by row ID; a row that is not in the list is ignored.
            int i = lstSammel.FindIndex(sv => sv.ID == id);
            // The old Nr is kept so the entry stays in its display position.
            if (i >= 0) lstSammel[i] = NeuVergleich(rs, lstSammel[i].Nr);
        }

        private static void Zeichne(MibelixDataGrid grd, string colNam, string colKto, string colBlz, string colMnd, string colBet, string colVwz, bool bGut)
        {
            // Grid row i is drawn from lstSammel[i]; Markiere relies on this one-to-one order.
            grd.Clear();
            grd.Rows = lstSammel.Count;
            for (int i = 0; i < lstSammel.Count; i++)
            {
                SammelVergleich sv = lstSammel[i];
                SetCol(grd, i, colNam, sv.Name);
                SetCol(grd, i, colKto, sv.IBAN);
                SetCol(grd, i, colBlz, sv.BIC);
                SetCol(grd, i, "Kategorie", User.Kategorien.NameByID(sv.Kategorie));
                SetCol(grd, i, colBet, MibelixProcs.FormatBetragOut(sv.Betrag));
                SetCol(grd, i, "Notiz", sv.Notiz);
                SetCol(grd, i, colVwz, sv.Verwendungszweck);
                // The mandate column is filled only for direct debits.
                if (!bGut) SetCol(grd, i, colMnd, sv.Mandatsreferenz);
                // Each grid row carries the ID of its single row.
                grd.SetRowData(i, sv.ID);
            }
            // The grid is bound to its data only after all rows are filled.
            grd.SetItemSource();
        }

        /// <summary>Spalten fehlen je nach gespeichertem Tabellenlayout; dann wird nichts geschrieben.</summary>
        private static void SetCol(MibelixDataGrid grd, int row, string col, string text)
        {
            if (grd.GetColIndexByName(col) >= 0) grd.SetText(row, col, text);
        }

        /// <summary>
        /// Prüft die Einträge von lstSammel (in Anzeigereihenfolge): fehlerhafte Felder rot,
        /// bei bDoppelt doppelte Zeilen hinterlegt; bNeuZeichnen baut die Zeilen aus lstSammel
        /// neu auf. Zeilendaten vom Typ grdMultiPayDaten bekommen Error. Rückgabe: Fehlerzahl.
        /// </summary>
        public static int PruefeEinzelAuftraege(MibelixDataGrid grd, string colNam, string colKto, string colBlz, string colMnd, string colBet, string colVwz,
                                                bool bLastschrift, bool bMeldung, bool bDoppelt, bool bNeuZeichnen)
        {
            // With bNeuZeichnen the rows are rebuilt from lstSammel first; the draw needs the
            // transfer flag, hence the negation.
            if (bNeuZeichnen) Zeichne(grd, colNam, colKto, colBlz, colMnd, colBet, colVwz, !bLastschrift);
            // Row data objects are only examined when the rows were not just rebuilt; rebuilt rows
            // carry the single-row ID set in Zeichne.
            int fehler = Markiere(grd, colNam, colKto, colBlz, colMnd, colBet, colVwz, bLastschrift, bDoppelt, !bNeuZeichnen);
            if (bMeldung && fehler > 0)
                MessageBox.Show(fehler.ToString() + " Einträge sind fehlerhaft (rot markiert).", "Einzelaufträge prüfen", MessageBoxButton.OK, MessageBoxImage.Warning);
            return fehler;
        }

        private static int Markiere(MibelixDataGrid grd, string colNam, string colKto, string colBlz, string colMnd, string colBet, string colVwz,
                                    bool bLastschrift, bool bDoppelt, bool bZeilenDaten)
        {
            int fehler = 0;
            HashSet<int> doppelt = new HashSet<int>();
            if (bDoppelt)
            {
                // Every pair of entries is compared with SammelVergleich.Compare and both rows of
                // a matching pair are marked. Example: with four entries where 0 and 3 match, rows
                // 0 and 3 get the background.
                for (int i = 0; i < lstSammel.Count; i++)
                    for (int j = i + 1; j < lstSammel.Count; j++)
                        if (lstSammel[i].Compare(lstSammel[j])) { doppelt.Add(i); doppelt.Add(j); }
            }
            // Stops at the shorter of list and grid, so a grid with fewer rows is checked only
            // that far.
            for (int i = 0; i < lstSammel.Count && i < grd.Rows; i++)
            {
                SammelVergleich sv = lstSammel[i];
                string f = FehlerEinzel(sv, bLastschrift);
                if (f != "")
                {
                    fehler++;
                    // The column is chosen from the start of the error text and defaults to the
                    // name column.
                    string col = colNam;
                    if (f.StartsWith("IBAN")) col = colKto;
                    else if (f.StartsWith("BIC")) col = colBlz;
                    else if (f.StartsWith("Betrag")) col = colBet;
                    else if (f.StartsWith("Mandat")) col = colMnd;
                    // The cell turns red only when that column exists in the layout; the error is
                    // counted either way.
                    if (grd.GetColIndexByName(col) >= 0) grd.SetForegroundColor(i, grd.GetColIndexByName(col), Brushes.Red);
                }
                if (doppelt.Contains(i)) grd.SetRowBackgroundColor(i, Brushes.LightSalmon);
                // Only row data of type grdMultiPayDaten is updated; other row data is left alone.
                grdMultiPayDaten d = bZeilenDaten ? grd.GetRowDataAsObject(i) as grdMultiPayDaten : null;
                // Error is set to false as well when the row is fine, so an old mark is cleared by
                // a new check.
                if (d != null) d.Error = f != "";
            }
            return fehler;
        }
        #endregion

        #region Comboboxen
        /// <summary>
        /// These texts are both the combo items of FillSammelTypCombo and the values compared in
        /// CheckSammelKennung, so a changed text changes the mapping.
        /// </summary>
        public const string TYP_BASIS = "SEPA-Basis Sammellastschrift";
        public const string TYP_FIRMEN = "SEPA-Firmen Sammellastschrift";
        public const string TYP_COR1 = "SEPA-COR1 Sammellastschrift";

        /// <summary>
        /// Offene Sammelaufträge der Art (ohne ExcludeID) für die Auswahl; Tag = ID.
        /// </summary>
        public static void FillSammelCbo(ComboBox cbo, bool bGut, int ExcludeID = 0)
        {
            cbo.Items.Clear();
            // Status and type are filtered in SQL; kind and name are filtered in code below.
            string sql = "SELECT * FROM Sammelaufträge WHERE Status = " + ((int)eStatus.Offen).ToString() + " AND Typ <> " + BanCoKonstanten.SAMMEL_TYP_BESTAND;
            // The account filter applies only when gAktKontoID is greater than 0 and not all
            // accounts are shown, and it uses the active account's ID.
            if (gAktKontoID > 0 && !User.AlleKonten) sql += " AND KontoID = " + User.AktivKontoId.ToString();
            using (RecordSet rs = new RecordSet(sql + " ORDER BY Name", User.Db))
            {
                rs.MoveFirst();
                while (!rs.EOF)
                {
                    int id = rs.GetLong("ID");
                    // The header of ExcludeID, headers of the other kind and nameless headers are
                    // left out.
                    if (id != ExcludeID && IsGutschriftKennung(rs.GetValue("Kennung")) == bGut && rs.GetValue("Name").Trim() != "")
                    {
                        ComboBoxItem cbi = new ComboBoxItem();
                        cbi.Content = rs.GetValue("Name");
                        // Tag holds the header ID, which callers read back from the chosen item.
                        cbi.Tag = id;
                        cbo.Items.Add(cbi);
                    }
                    rs.MoveNext();
                }
            }
        }

        /// <summary>Arten der Sammellastschrift (Index 0 Basis, 1 Firmen, 2 COR1); gewählt wird die erste, die das Institut anbietet.</summary>
        public static void FillSammelTypCombo(ComboBox cbo, KontoDaten kd)
        {
            // texte and kennungen are parallel arrays: index i of the combo stands for
            // kennungen[i].
            string[] texte = { TYP_BASIS, TYP_FIRMEN, TYP_COR1 };
            string[] kennungen = { "HKDME", "HKBME", "HKDMC" };
            cbo.Items.Clear();
            foreach (string t in texte) cbo.Items.Add(t);
            // Index 0 (Basis) is the default, and it stays selected when the account is null or
            // offers none of the codes.
            cbo.SelectedIndex = 0;
            if (kd == null) return;
            // The first code the account allows wins. Example: when only HKDMC is allowed, index 2
            // (COR1) is selected.
            for (int i = 0; i < kennungen.Length; i++)
                if (clsGVs.HbGVErlaubt(kennungen[i], false, kd.KontoID))
                {
                    cbo.SelectedIndex = i;
                    break;
                }
        }

        public static void FillSequenzCombo(ComboBox cbo)
        {
            cbo.Items.Clear();
            cbo.Items.Add("Erstlastschrift (FRST)");
            cbo.Items.Add("Folgelastschrift (RCUR)");
            cbo.Items.Add("Einmalige Lastschrift (OOFF)");
            cbo.Items.Add("Letzte Lastschrift (FNAL)");
            // Index 1 (RCUR) is preselected, matching the sequence NeuerKopf writes for new debit
            // headers.
            cbo.SelectedIndex = 1;
        }

        /// <summary>Turnus-Auswahl: einmalig, jeden Monat, jedes Quartal, jedes Halbjahr, jedes Jahr.</summary>
        public static void FillTurnusCombo(ComboBox cbo)
        {
            // The item order 0 to 4 is the index that GetTurnusAsLong and SelectTurnusCombo
            // translate.
            cbo.Items.Clear();
            cbo.Items.Add("einmalig");
            cbo.Items.Add("jeden Monat");
            cbo.Items.Add("jedes Quartal");
            cbo.Items.Add("jedes Halbjahr");
            cbo.Items.Add("jedes Jahr");
            cbo.SelectedIndex = 0;
        }

        /// <summary>
        /// Gespeicherter Turnus (Monate) zum Index der Turnus-Auswahl; "einmalig" ist beim
        /// Sammelauftrag -1 (zum Termin einmal ausführen), beim Budget 0; Index 5 (Budget
        /// "Individuell") 999.
        /// </summary>
        public static int GetTurnusAsLong(int Index, bool bSammel)
        {
            // Example: index 2 ("jedes Quartal") gives 3 months, index 4 gives 12.
            switch (Index)
            {
                // For a collective order "einmalig" is stored as -1, for a budget entry as 0.
                case 0: return bSammel ? -1 : 0;
                case 1: return 1;
                case 2: return 3;
                case 3: return 6;
                case 4: return 12;
                case 5: return 999;
            }
            // Indexes outside 0 to 5 give 0.
            return 0;
        }

        /// <summary>Index der Turnus-Auswahl zum gespeicherten Turnus eines Sammelauftrags.</summary>
        public static int SelectTurnusCombo(int Turnus)
        {
            // Inverse of GetTurnusAsLong for the month values. Example: 6 gives index 3. -1, 0 and
            // any other value such as 2 all give index 0 ("einmalig").
            switch (Turnus)
            {
                case 1: return 1;
                case 3: return 2;
                case 6: return 3;
                case 12: return 4;
            }
            return 0;
        }

        /// <summary>Index der Budget-Turnus-Auswahl zum gespeicherten Turnus (999 = individuell).</summary>
        public static int GetTurnusAsLong_Budget(int Turnus)
        {
            // 999 is the budget's individual turnus and maps to index 5; anything else maps like a
            // collective order's turnus.
            if (Turnus == 999) return 5;
            return SelectTurnusCombo(Turnus);
        }

        /// <summary>
        /// Gruppen der wiederkehrenden Zahlungen (Gruppen, Typ GRP_TYP_ZAH) in die Auswahl
        /// (bAlle: erster Eintrag "alle Gruppen") und nach mcbItems (Index = Nr, 0 = keine Gruppe).
        /// </summary>
        public static void FillGruppenCombo(ComboBox cbo, bool bAlle)
        {
            cbo.Items.Clear();
            // Position 0 of mcbItems is "no group", so the first group from the table gets Nr 1.
            List<CBItem> items = new List<CBItem> { new CBItem(0, "") };
            // With bAlle the combo's index 0 is "alle Gruppen", so combo index and Nr match (first
            // group at index 1, Nr 1); without it the first group sits at index 0 with Nr 1.
            if (bAlle) cbo.Items.Add(new cboMultiPayGruppe { Gruppe = "alle Gruppen", ID = 0, Nr = 0 });
            using (RecordSet rs = new RecordSet("SELECT * FROM Gruppen WHERE Typ = " + BanCoKonstanten.GRP_TYP_ZAH.ToString() + " ORDER BY Name", User.Db))
            {
                rs.MoveFirst();
                while (!rs.EOF)
                {
                    // Nr is the position the group will have in mcbItems.
                    int nr = items.Count;
                    items.Add(new CBItem(rs.GetLong("ID"), rs.GetValue("Name")));
                    cbo.Items.Add(new cboMultiPayGruppe { Gruppe = rs.GetValue("Name"), ID = rs.GetLong("ID"), Nr = nr });
                    rs.MoveNext();
                }
            }
            // The array is replaced as a whole, so grids that read mcbItems see the new groups
            // from the next lookup on.
            mcbItems = items.ToArray();
            // The first item is preselected when the combo is not empty.
            if (cbo.Items.Count > 0) cbo.SelectedIndex = 0;
        }
        #endregion

        #region Termine
        /// <summary>
        /// Erster Termin ab Von (einschließlich) nach Erstmals und Turnus: Turnus 0 einmalig
        /// (Erstmals), positiv Monate, negativ Wochen, 13/26/52 Mal im Jahr (28/14/7 Tage) wie
        /// beim Weiterschalten nach dem Senden. Setzt bDateOK.
        /// </summary>
        public static DateTime GetNextTermin(DateTime Erstmals, int Turnus, DateTime Von, bool bMeldung = true)
        {
            // A date counts as valid when it is later than DateTime.MinValue and its year is above
            // 1900; the result stays in bDateOK for GetNextTermin2 and other callers.
            bDateOK = Erstmals > DateTime.MinValue && Erstmals.Year > 1900;
            if (!bDateOK)
            {
                if (bMeldung) MessageBox.Show("Das Datum der ersten Ausführung ist ungültig.", "Termin berechnen", MessageBoxButton.OK, MessageBoxImage.Warning);
                return DateTime.MinValue;
            }
            // Turnus 0 returns Erstmals even when it lies before Von.
            if (Turnus == 0) return Erstmals;
            DateTime d = Erstmals;
            // Each candidate is computed from Erstmals and the step count n, not from the previous
            // result, so month ends do not drift. When Erstmals is already on or after Von it is
            // returned as is; the loop stops after 99999 steps.
            for (int n = 1; d.Date < Von.Date && n < 100000; n++) d = Mibelix.Banco.Sammellauf.Berechnung.Weiter(Erstmals, Turnus, n);
            return d;
        }

        /// <summary>Erster Termin ab Von, der nicht nach Letztmals liegt; sonst DateTime.MinValue.</summary>
        public static DateTime GetNextTermin2(DateTime Erstmals, DateTime Von, DateTime Letztmals, int Turnus)
        {
            // No message here; validity is read from bDateOK right after the call.
            DateTime d = GetNextTermin(Erstmals, Turnus, Von, false);
            // DateTime.MinValue comes back for an invalid start, a date still before Von (a past
            // one-time date or the step limit) and a date after Letztmals. A Letztmals of
            // DateTime.MinValue therefore rejects every date, so open-ended payments need a later
            // Letztmals.
            if (!bDateOK || d.Date < Von.Date || d.Date > Letztmals.Date) return DateTime.MinValue;
            return d;
        }

        /// <summary>
        /// Beim Start: Hinweis, wenn wiederkehrende Zahlungen (aktiv, in keinem Sammelauftrag)
        /// fällig sind.
        /// </summary>
        public static void CheckMultipayFaelligkeit()
        {
            try
            {
                // Today as a JJJJMMTT number, compared with the stored dates as numbers.
                int heute = MibelixProcs.StringToInt(MibelixProcs.TodayHbci());
                int anz = 0;
                // Only payments with Flags 0 and no SammelID are counted.
                using (RecordSet rs = new RecordSet("SELECT * FROM Zahlungen WHERE Flags = 0 AND SammelID = 0", User.Db))
                {
                    rs.MoveFirst();
                    while (!rs.EOF)
                    {
                        int next = MibelixProcs.StringToInt(rs.GetValue("NextTermin"));
                        int letzt = MibelixProcs.StringToInt(rs.GetValue("Letztmals"));
                        // A payment is due when its next date is set and not after today, and it
                        // does not lie after the last date; a last date of 0 counts as no end.
                        if (next > 0 && next <= heute && (letzt == 0 || next <= letzt)) anz++;
                        rs.MoveNext();
                    }
                }
                // The hint appears only when at least one payment is due.
                if (anz > 0)
                    BralaLia.MsgBox("Es sind " + anz.ToString() + " wiederkehrende Zahlungen fällig. Sie können sie mit dem Sammellauf ausführen.",
                                    "Wiederkehrende Zahlungen", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                // Errors are only logged, so a failed check does not stop the caller.
                Log.Add("CheckMultipayFaelligkeit: " + ex.Message);
            }
        }
        #endregion

        #region SEPA-Datei
        /// <summary>
        /// SEPA-Datei (pain.001.001.09 bzw. pain.008.001.08) eines Sammelauftrags in die Datei
        /// oder die Zwischenablage schreiben.
        /// </summary>
        public static bool WriteXML(int SammelID, bool bGut, string FileName, bool bClipboard, bool bOverwrite)
        {
            try
            {
                // An empty result stands for a missing header, missing account or no rows; all
                // three show the same message.
                string xml = GeneriereXml(SammelID, bGut);
                if (string.IsNullOrEmpty(xml))
                {
                    MessageBox.Show("Der Sammelauftrag enthält keine Einzelaufträge.", "SEPA-Datei erstellen", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }
                // The clipboard takes precedence, and FileName is then not used.
                if (bClipboard)
                {
                    Clipboard.SetText(xml);
                    return true;
                }
                if (string.IsNullOrEmpty(FileName)) return false;
                // An existing file is overwritten without asking only when bOverwrite is set;
                // otherwise the user has to confirm.
                if (File.Exists(FileName) && !bOverwrite)
                {
                    if (MessageBox.Show("Die Datei " + FileName + " existiert bereits!" + Environment.NewLine + "Soll sie überschrieben werden?", "SEPA-Datei erstellen",
                                        MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) return false;
                }
                // UTF8Encoding(false) writes the file without a byte order mark.
                File.WriteAllText(FileName, xml, new UTF8Encoding(false));
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(MB_FEHLER + ex.ToString(), "SEPA-Datei erstellen", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }

        private static string GeneriereXml(int SammelID, bool bGut)
        {
            using (RecordSet rsS = new RecordSet("SELECT * FROM Sammelaufträge WHERE ID = " + SammelID.ToString(), User.Db))
            {
                rsS.MoveFirst();
                // A missing header or an account that is no longer known gives "".
                if (rsS.EOF) return "";
                KontoDaten konto = User.Konten.ItemByID(rsS.GetLong("KontoID"));
                if (konto == null) return "";
                string kennung = rsS.GetValue("Kennung");
                // The parser kind follows the bGut argument, not the header's code.
                MibelixSepa sepa = new MibelixSepa(bGut ? mibelixGutLastKennung.mibelixParserGutschrift : mibelixGutLastKennung.mibelixParserLastschrift);
                using (RecordSet rsE = new RecordSet("SELECT * FROM SammelEinzel WHERE SammelID = " + SammelID.ToString() + " ORDER BY ID", User.Db))
                {
                    rsE.MoveFirst();
                    while (!rsE.EOF)
                    {
                        MibelixAuftrag a = new MibelixAuftrag();
                        // Header-level values (RefNr, account, owner, code, creditor ID, date,
                        // sequence) are repeated in every order object.
                        a.RefNr = rsS.GetValue("RefNr");
                        Mibelix.Banco.Send.clsFillAuftrag.FillAuftragsKonto(a.Konto, konto);
                        a.AuftragGeber = konto.Inhaber;
                        a.Kennung = kennung;
                        a.GegenKonto.IBAN = rsE.GetValue("Konto_Empf");
                        a.GegenKonto.BIC = rsE.GetValue("BLZ_Empf");
                        a.GläubigerID = rsS.GetValue("GläubigerID");
                        a.AusfDatum = rsS.GetValue("AusfDatum");
                        a.SequenceTyp = rsS.GetValue("Sequenz");
                        // The second tab-separated part of the mandate, when present, becomes the
                        // signature date.
                        string[] md = rsE.GetValue("Mandatsref").Split('\t');
                        a.Mandatsref = md[0];
                        if (md.Length > 1) a.DtOfSgntr = md[1];
                        a.Betrag.Wert = rsE.GetValue("Betrag");
                        a.Betrag.Waehrung = rsE.GetValue("Währung");
                        a.Empfaenger = rsE.GetValue("Name");
                        // Tabs in the purpose become spaces before AutoText.Get processes the
                        // text.
                        a.Verwendungszweck = AutoText.Get(rsE.GetValue("Vwz").Replace('\t', ' '));
                        a.TextSchl = rsE.GetValue("TextSchl");
                        // The stored key goes into both TextSchl and PurposeCode.
                        a.PurposeCode = rsE.GetValue("TextSchl");
                        a.EndToEndID = rsE.GetValue("EndToEndId");
                        // Batch booking is requested when Einzelposten is 0, the value NeuerKopf
                        // writes unless the account's SammelEinzelPosten is 2.
                        a.BtchBookg = rsS.GetLong("Einzelposten") == 0;
                        sepa.Add(a);
                        rsE.MoveNext();
                    }
                }
                // A header without rows gives "", which WriteXML reports.
                if (sepa.Count == 0) return "";
                // The pain namespace depends only on bGut: pain.001.001.09 for transfers,
                // pain.008.001.08 for debits.
                string pain = bGut ? "urn:iso:std:iso:20022:tech:xsd:pain.001.001.09" : "urn:iso:std:iso:20022:tech:xsd:pain.008.001.08";
                // The second argument is true only for the real-time header code HKIPM.
                return sepa.GenerateXMLSammel(pain, kennung == "HKIPM");
            }
        }

        /// <summary>SEPA-Dateien der gewählten Sammelaufträge über den Export-Dialog; bDruck druckt danach die gewählten Begleitzettel/Belege.</summary>
        public static void ExportXML(List<int> SammelIDs, bool bDruck)
        {
            frmSammelExport f = new frmSammelExport(SammelIDs);
            f.ShowDialog();
            // Printing follows only when the dialog ends with OK and the caller asked for it.
            if (f.DialogResult == true && bDruck)
            {
                if (f.DruckBegleitzettel) DruckBegleitzettel(SammelIDs);
                // The receipts use the active account for their page header, not the accounts of
                // the headers.
                if (f.DruckZBeleg) SammelZahlungsbelegDruck(null, SammelIDs, User.AktivKontoId);
            }
        }
        #endregion

        #region Drucken
        /// <summary>Begleitzettel (Auftraggeber, Art, Anzahl, Summe, Unterschrift) je Sammelauftrag.</summary>
        public static void DruckBegleitzettel(List<int> SammelIDs)
        {
            Print p;
            PrintDirector pd;
            clsDruck.PrintInit(out p, out pd);
            // Without a print director nothing is printed.
            if (pd == null) return;
            pd.Landscape = false;
            clsDruck.PrintHeader(pd, "Begleitzettel", "", "", "", "");
            clsDruck.PrintFooter(pd, Global.ProgrammName);
            int index = 0;
            foreach (int id in SammelIDs)
            {
                using (RecordSet rs = new RecordSet("SELECT * FROM Sammelaufträge WHERE ID = " + id.ToString(), User.Db))
                {
                    rs.MoveFirst();
                    // Missing headers are skipped without increasing index, so page breaks and
                    // block names stay consecutive.
                    if (rs.EOF) continue;
                    KontoDaten kd = User.Konten.ItemByID(rs.GetLong("KontoID"));
                    Table table = clsDruck.PrintCreateTable(pd);
                    table.Header = false;
                    clsDruck.TableAdd2Columns(table, false);
                    // The kind line is decided from the header code via IsGutschriftKennung.
                    clsDruck.TableAddRow(table, "Begleitzettel", IsGutschriftKennung(rs.GetValue("Kennung")) ? "SEPA-Sammelüberweisung" : "SEPA-Sammellastschrift");
                    clsDruck.TableAddRow(table, "Sammelauftrag", rs.GetValue("Name"));
                    if (kd != null)
                    {
                        clsDruck.TableAddRow(table, "Auftraggeber", kd.Inhaber);
                        clsDruck.TableAddRow(table, "Konto", clsSepa.FormatIBAN(kd.IBAN) + " / " + kd.BIC);
                        clsDruck.TableAddRow(table, "Institut", kd.BankName);
                    }
                    if (!IsGutschriftKennung(rs.GetValue("Kennung")))
                        clsDruck.TableAddRow(table, "Gläubiger-ID", rs.GetValue("GläubigerID"));
                    clsDruck.TableAddRow(table, "Anzahl der Aufträge", rs.GetLong("Anzahl").ToString());
                    clsDruck.TableAddRow(table, "Summe", MibelixProcs.FormatBetragOut(rs.GetValue("Betrag")) + " " + rs.GetValue("Währung"));
                    // An empty execution date is shown as "sofort".
                    clsDruck.TableAddRow(table, "Ausführungsdatum", rs.GetValue("AusfDatum") != "" ? MibelixProcs.ConvHbci2DateString(rs.GetValue("AusfDatum")) : "sofort");
                    clsDruck.TableAddRow(table, "Erstellt am", DateTime.Today.ToShortDateString());
                    // A spacer row of height 300 leaves room for the handwritten signature before
                    // the signature line.
                    TableRow tr = table.Rows.Add();
                    tr.IsSpacer = true;
                    tr.Height = 300;
                    clsDruck.TableAddRow(table, "Datum, Unterschrift", "______________________________");
                    // Every slip after the first starts on a new page; index also makes the block
                    // names unique.
                    AddBlock(pd, table, "Begleit" + index.ToString(), index > 0);
                    index++;
                }
            }
            // The preview opens only when at least one slip was added.
            if (index > 0) p.ShowPreview(pd);
        }

        /// <summary>Zahlungsbelege der Sammelaufträge, je Sammelauftrag eine Seite.</summary>
        public static void SammelZahlungsbelegDruck(MibelixDataGrid grd, List<int> SammelIDs, int KontoID)
        {
            // A null or empty list returns before the print setup.
            if (SammelIDs == null || SammelIDs.Count == 0) return;
            Print p;
            PrintDirector pd;
            clsDruck.PrintInit(out p, out pd);
            if (pd == null) return;
            pd.Landscape = false;
            KontoDaten kd = User.Konten.ItemByID(KontoID);
            // The page header shows the name of the account passed in, not that of each header.
            clsDruck.PrintHeader(pd, "Zahlungsbeleg", kd != null ? kd.KontoName : "", "", "", "");
            clsDruck.PrintFooter(pd, Global.ProgrammName);
            int index = 0;
            foreach (int id in SammelIDs)
            {
                // Every receipt after the first starts a new page.
                SammelZahlungsbelegPageDruckModMain(pd, id, index, null, index > 0);
                index++;
            }
            // The preview opens even when none of the headers existed.
            p.ShowPreview(pd);
        }

        /// <summary>Beleg eines Sammelauftrags als eigener Block (NewBlock: neue Seite davor).</summary>
        public static void SammelZahlungsbelegPageDruckModMain(PrintDirector pd, int SammelID, int Index, Block Block, bool NewBlock)
        {
            Table table = clsDruck.PrintCreateTable(pd);
            // AutoRowHeight lets the multi-line single-order cells grow.
            table.AutoRowHeight = true;
            SammelZahlungsbelegPageDruck(null, table, SammelID, Block);
            AddBlock(pd, table, "Sammel" + Index.ToString(), NewBlock);
        }

        /// <summary>Füllt die Tabelle mit dem Beleg: Kopfdaten und die Einzelaufträge.</summary>
        public static void SammelZahlungsbelegPageDruck(MibelixDataGrid grd, Table table, int SammelID, Block block)
        {
            // The table gets two columns without a header row before it is filled.
            table.Header = false;
            clsDruck.TableAdd2Columns(table, false);
            using (RecordSet rs = new RecordSet("SELECT * FROM Sammelaufträge WHERE ID = " + SammelID.ToString(), User.Db))
            {
                rs.MoveFirst();
                // A missing header leaves the table with its columns but without rows, and the
                // single orders are not added.
                if (rs.EOF) return;
                KontoDaten kd = User.Konten.ItemByID(rs.GetLong("KontoID"));
                // The order kind is shown as the segment text for the header's code.
                clsDruck.TableAddRow(table, "Auftrag", HbciSegmente.GetSegmentText(rs.GetValue("Kennung")));
                clsDruck.TableAddRow(table, "Sammelauftrag", rs.GetValue("Name"));
                if (kd != null)
                    clsDruck.TableAddRow(table, "Konto", clsSepa.FormatIBAN(kd.IBAN) + " bei " + kd.BankName);
                clsDruck.TableAddRow(table, "Erstellt am", MibelixProcs.ConvHbci2DateString(rs.GetValue("Datum")));
                if (rs.GetValue("AusfDatum") != "")
                    clsDruck.TableAddRow(table, "Ausführungsdatum", MibelixProcs.ConvHbci2DateString(rs.GetValue("AusfDatum")));
                // The creditor ID line appears only when one is stored, in practice for debits.
                if (rs.GetValue("GläubigerID") != "")
                    clsDruck.TableAddRow(table, "Gläubiger-ID", rs.GetValue("GläubigerID"));
                clsDruck.TableAddRow(table, "Anzahl / Summe", rs.GetLong("Anzahl").ToString() + " Aufträge, " + rs.GetValue("Währung") + " " + MibelixProcs.FormatBetragOut(rs.GetValue("Betrag")));
            }
            using (RecordSet rsE = new RecordSet("SELECT * FROM SammelEinzel WHERE SammelID = " + SammelID.ToString() + " ORDER BY ID", User.Db))
            {
                rsE.MoveFirst();
                int nr = 1;
                while (!rsE.EOF)
                {
                    // Each single order becomes one cell with lines for name, IBAN/BIC, amount and
                    // purpose; tabs are replaced by spaces.
                    string text = rsE.GetValue("Name").Replace('\t', ' ') + "\n" + clsSepa.FormatIBAN(rsE.GetValue("Konto_Empf")) + " / " + rsE.GetValue("BLZ_Empf")
                                + "\n" + rsE.GetValue("Währung") + " " + MibelixProcs.FormatBetragOut(rsE.GetValue("Betrag"))
                                + "\n" + rsE.GetValue("Vwz").Replace('\t', ' ');
                    string mandat = rsE.GetValue("Mandatsref").Split('\t')[0];
                    // The mandate line is added only when a reference is stored.
                    if (mandat != "") text += "\nMandat: " + mandat;
                    clsDruck.TableAddRow(table, nr.ToString() + ".", text, true);
                    nr++;
                    rsE.MoveNext();
                }
            }
        }

        /// <summary>
        /// Wraps a table in its own named block; with bNeueSeite a page break comes before the
        /// table.
        /// </summary>
        private static void AddBlock(PrintDirector pd, Table table, string name, bool bNeueSeite)
        {
            Block block = pd.NewBlock(name, name);
            block.StartRegion();
            if (bNeueSeite) block.AddPageBreak();
            block.AddTable(table);
            // A spacer and a short text line follow the table to separate it from the next block.
            block.AddSpacer(1);
            block.AddText(1, "  ");
            block.EndRegion();
        }

        /// <summary>Sammelaufträge (Reihen = IDs) mit ihren Einzelaufträgen als Tabellen.</summary>
        public static void DruckSammel(MibelixDataGrid grdDetails, DruckOptionen opt, RecordSet rsSammel, List<int> Reihen)
        {
            Print p;
            PrintDirector pd;
            clsDruck.PrintInit(out p, out pd);
            if (pd == null) return;
            // Orientation comes from the print options and decides the column widths below.
            pd.Landscape = opt.Querformat;
            clsDruck.PrintHeader(pd, "Sammelaufträge", "", "", "", "");
            clsDruck.PrintFooter(pd, Global.ProgrammName);
            int index = 0;
            foreach (int id in Reihen)
            {
                // rsSammel is searched from its first row for each ID; IDs not found are skipped.
                rsSammel.MoveFirst();
                rsSammel.Find("ID", id.ToString());
                if (rsSammel.EOF) continue;
                bool bGut = IsGutschriftKennung(rsSammel.GetValue("Kennung"));
                Table table = clsDruck.PrintCreateTable(pd);
                table.AutoRowHeight = true;
                // Base width 2700 in landscape or 1800 in portrait is shared 25/25/12/38 percent.
                // Example for portrait: 450, 450, 216 and 684.
                int w = opt.Querformat ? 2700 : 1800;
                table.Columns.Add("Name", "Name", w * 25 / 100, eHorizontalAlignment.Left, eVerticalAlignment.VCenter);
                table.Columns.Add("IBAN", "IBAN / BIC", w * 25 / 100, eHorizontalAlignment.Left, eVerticalAlignment.VCenter);
                table.Columns.Add("Betrag", "Betrag", w * 12 / 100, eHorizontalAlignment.Right, eVerticalAlignment.VCenter);
                table.Columns.Add("Vwz", bGut ? "Verwendungszweck" : "Verwendungszweck / Mandat", w * 38 / 100, eHorizontalAlignment.Left, eVerticalAlignment.VCenter);
                using (RecordSet rsE = new RecordSet("SELECT * FROM SammelEinzel WHERE SammelID = " + id.ToString() + " ORDER BY ID", User.Db))
                {
                    rsE.MoveFirst();
                    while (!rsE.EOF)
                    {
                        TableRow tr = table.Rows.Add();
                        tr.AutoRowHeight = true;
                        tr.Cells["Name"].Text = rsE.GetValue("Name").Replace('\t', ' ');
                        tr.Cells["IBAN"].Text = rsE.GetValue("Konto_Empf") + "\n" + rsE.GetValue("BLZ_Empf");
                        tr.Cells["Betrag"].Text = MibelixProcs.FormatBetragOut(rsE.GetValue("Betrag"));
                        string vwz = rsE.GetValue("Vwz").Replace('\t', ' ');
                        // For debits the mandate reference is added as a second line of the
                        // purpose cell.
                        if (!bGut) vwz += "\n" + rsE.GetValue("Mandatsref").Split('\t')[0];
                        tr.Cells["Vwz"].Text = vwz;
                        rsE.MoveNext();
                    }
                }
                Block block = pd.NewBlock("Sammel" + index.ToString(), "Sammel" + index.ToString());
                block.StartRegion();
                // Every header after the first starts a new page.
                if (index > 0) block.AddPageBreak();
                block.AddText(1, (bGut ? "Sammelüberweisung '" : "Sammellastschrift '") + rsSammel.GetValue("Name") + "': " + rsSammel.GetLong("Anzahl").ToString()
                                 + " Aufträge, " + MibelixProcs.FormatBetragOut(rsSammel.GetValue("Betrag")) + " " + rsSammel.GetValue("Währung"));
                block.AddSpacer(1);
                block.AddTable(table);
                block.EndRegion();
                index++;
            }
            // The preview opens only when at least one header was found.
            if (index > 0) p.ShowPreview(pd);
        }

        /// <summary>Liste der Sammelaufträge (Tabelle der Seite) mit Summe der Beträge.</summary>
        public static void DruckSammelListe(MibelixDataGrid grdDaten, DruckOptionen opt, RecordSet rsSammel, List<int> Reihen)
        {
            // Prints the grid as shown, with the column Betrag summed.
            grdDaten.Druck(opt, clsDruck.GetHeader(), new string[] { "Sammelaufträge" }, clsDruck.GetFooter(), new string[] { "Betrag" });
        }

        /// <summary>Einzelaufträge des Sammelauftrags gAktSammelID (Tabelle der Seite).</summary>
        public static void DruckEinzel(MibelixDataGrid grdDetails, DruckOptionen opt, List<int> Reihen)
        {
            // The title depends on bGutschrift and gAktSammelID, so both have to describe the
            // header shown before printing.
            string titel = (bGutschrift ? "Sammelüberweisung: " : "Sammellastschrift: ")
                         + GetFieldValue("Sammelaufträge", "Name", "ID", gAktSammelID.ToString());
            // Prints the details grid as shown, with the column Betrag summed.
            grdDetails.Druck(opt, clsDruck.GetHeader(), new string[] { titel }, clsDruck.GetFooter(), new string[] { "Betrag" });
        }
        #endregion
    }
}
