/*
 * Static database helpers built on RecordSet and User.Db. Most lookups close a RecordSet the
 * caller passes in, reopen it on one table filtered by ID or key, and report whether a row was
 * found; on success the set stays on that row so the caller can read or edit it. Other methods do
 * the following: derive next IDs and booking IDs from table maxima, prune old orders and scheduled
 * SEPA rows, and store the last retrieval time. ReadEmpfFavFromUms and ScanForEmpf turn Umsätze
 * into Empfänger rows and linked Zahlungen rows, numbering both by counting up from FindLastID.
 * CheckAndGetIbanBic validates an account's IBAN/BIC, falling back to an online request, then to
 * pEnterIbanBic and the account edit dialog.
 */
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Sepa;
using System;
using System.Windows;

namespace Mibelix.Banco.Exe
{
    public static partial class clsDb
    {
        /// <summary>
        /// Progress window used by ScanForEmpf only while it scans all rows; it is created at the
        /// start of that scan and reset to null at the end, so it is null outside a full scan.
        /// </summary>
        private static MibelixProgress progress;
        /// <summary>
        /// ScanForEmpf resets this to false before scanning and checks it after each Umsatz row,
        /// stopping the loop when it is true.
        /// </summary>
        private static bool mbCancel;


        /// <summary>
        /// Reopens rsBank on the BankDaten rows with this ID and returns true on the first row
        /// whose ID equals BankID, leaving rsBank on that row. It returns false when there is no
        /// match, or after showing the exception text when anything throws.
        /// </summary>
        public static bool SucheBankByID(int BankID, RecordSet rsBank)
        {
            try
            {
                // Closing an open set first lets callers pass the same RecordSet to repeated
                // lookups.
                if (rsBank.State() == RecordSet.enuState.RecordSetOpen) rsBank.Close();
                rsBank.Open("SELECT * FROM BankDaten WHERE ID = " + Convert.ToString(BankID), User.Db);
                rsBank.MoveFirst();
                while (!rsBank.EOF)
                {
                    // The query already filters on ID, so in practice the first row matches; the
                    // loop only confirms it.
                    if (rsBank.GetLong("ID") == BankID)
                    {
                        return true;
                    }
                    rsBank.MoveNext();
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "SucheBankByID");
            }
            return false;
        }

        /// <summary>
        /// prüft ob Empfängerbank bereits Empfänger hat
        /// </summary>
        /// <param name="rs"></param>
        /// <param name="BLZ"></param>
        /// <param name="Konto"></param>
        /// <param name="Währung"></param>
        /// <returns></returns>
        public static bool SucheKonto(RecordSet rs, string BLZ, string Konto, string Währung = "")
        {
            // Account numbers are compared after left-padding both sides with zeros to 10
            // characters, so "4711" and "0000004711" count as equal. A null Konto throws at the
            // padding step; the exception is caught, shown, and the method returns false.
            try
            {
                if (rs.State() == RecordSet.enuState.RecordSetOpen) rs.Close();
                // With an empty BLZ every account is scanned; otherwise only rows whose BLZ_Konto
                // equals it, with single quotes doubled for the SQL literal.
                if (BLZ != "") rs.Open("SELECT * FROM Konten WHERE BLZ_Konto = '" + (BLZ ?? "").Replace("'", "''") + "'", User.Db);
                else rs.Open("SELECT * FROM Konten", User.Db);

                string s2 = Konto.PadLeft(10, '0');
                if (!rs.EOF)
                {
                    rs.MoveFirst();
                    while (!rs.EOF)
                    {
                        string s1 = rs.GetValue("KontoNummer").PadLeft(10, '0');
                        if (s1 == s2)
                        {
                            // An empty Währung accepts any currency. Otherwise a row whose number
                            // matches but whose KontoWährung differs is skipped, and the scan goes
                            // on to later rows.
                            if (Währung == "")
                            {
                                return true;
                            }
                            if (rs.GetValue("KontoWährung") == Währung)
                            {
                                return true;
                            }
                        }
                        rs.MoveNext();
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "SucheKonto");
            }
            return false;
        }
        /// <summary>
        /// Reopens rs on the Konten row with this ID. On true, rs stays open on that row;
        /// CheckAndGetIbanBic and pEnterIbanBic rely on this to read IBAN/BIC or write them back
        /// before closing it themselves.
        /// </summary>
        public static bool SucheKontoByID(int ID, RecordSet rs)
        {
            try
            {
                if (rs.State() == RecordSet.enuState.RecordSetOpen) rs.Close();
                rs.Open("SELECT * FROM Konten WHERE ID = " + ID.ToString(), User.Db);
                rs.MoveFirst();
                if (!rs.EOF)
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "SucheKonto");
            }
            return false;
        }
        /// <summary>
        /// Existence check with its own RecordSet, which is closed after the check, so unlike
        /// SucheKontoByID nothing stays open for the caller. If an exception occurs, Close is
        /// skipped and false is returned.
        /// </summary>
        public static bool KontoExists(int ID)
        {
            bool b = false;
            try
            {
                RecordSet rs = new RecordSet("SELECT * FROM Konten WHERE ID = " + ID.ToString(), User.Db);
                rs.MoveFirst();
                if (!rs.EOF)
                    b = true;
                rs.Close();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "KontoExist");
            }
            return b;
        }

        /// <summary>
        /// Auftrag suchen, Ergebinis Ja/Nein und RecordSet ist mit Datensatz offen (wenn Ja)
        /// </summary>
        /// <param name="ID">ID des Auftrags</param>
        /// <param name="rs">RecordSet</param>
        /// <returns>Ja/Nein</returns>
        public static bool sucheAuftrag(int ID, RecordSet rs)
        {
            // Unlike SucheKontoByID, this checks EOF straight after Open without calling
            // MoveFirst; a true result leaves rs on the matching Aufträge row.
            try
            {
                if (rs.State() == RecordSet.enuState.RecordSetOpen) rs.Close();
                rs.Open("SELECT * FROM Aufträge WHERE ID = " + ID.ToString(), User.Db);
                return !rs.EOF;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "SucheAuftrag");
            }
            return false;
        }

        /// <summary>
        /// Zahlung suchen, Ergebinis Ja/Nein und RecordSet ist mit Datensatz offen (wenn Ja)
        /// </summary>
        /// <param name="ID">ID der Zahlung</param>
        /// <param name="rs">RecordSet</param>
        /// <returns>Ja/Nein</returns>
        public static bool sucheBestand(int ID, RecordSet rs)
        {
            // Same pattern as SucheKontoByID, but on the Bestand table; on true, rs is left on the
            // row for the caller.
            try
            {
                if (rs.State() == RecordSet.enuState.RecordSetOpen) rs.Close();
                rs.Open("SELECT * FROM Bestand WHERE ID = " + ID.ToString(), User.Db);
                rs.MoveFirst();
                if (!rs.EOF)
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "SucheBestand");
            }
            return false;
        }
        /// <summary>
        /// Uses RecordCount instead of EOF to decide whether the Empfänger row exists. rs stays
        /// open in both outcomes; only the exception path returns false without it.
        /// </summary>
        public static bool SucheEmpfById(long ID, RecordSet rs)
        {
            try
            {
                if (rs.State() == RecordSet.enuState.RecordSetOpen) rs.Close();
                rs.Open("SELECT * FROM Empfänger WHERE ID = " + ID.ToString(), User.Db);
                if (rs.RecordCount > 0) return true;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "SucheEmpfById");
            }
            return false;
        }
        /// <summary>
        /// Offenen Umsatz suchen, Ergebinis Ja/Nein und RecordSet ist mit Datensatz offen (wenn Ja)
        /// </summary>
        /// <param name="ID">ID der offenen Umsätze</param>
        /// <param name="rs">RecordSet</param>
        /// <returns>Ja/Nein</returns>
        public static bool SucheOffenenUms(int ID, RecordSet rs)
        {
            // On true, rs is left open on the OffeneUmsätze row; callers must close it.
            try
            {
                if (rs.State() == RecordSet.enuState.RecordSetOpen) rs.Close();
                rs.Open("SELECT * FROM OffeneUmsätze WHERE ID = " + ID.ToString(), User.Db);
                return !rs.EOF;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "SucheOffenenUmsatz");
            }
            return false;
        }
        /// <summary>
        /// Letzte ID in einer Tabelle ermitteln. 
        /// </summary>
        /// <param name="sTable">Tabellenname</param>
        /// <returns>Höchste ID-Nr in der Tabelle</returns>
        public static int FindLastID(string sTable)
        {
            // Returns the table's maximum ID as reported by GetMax, not a free ID.
            // DatenLetzterAbrufSave adds 1 to it, and the favourite and payee scans pre-increment
            // it before each insert.
            RecordSet rs = new RecordSet();
            return rs.GetMax("ID", sTable, User.Db);
        }
        /// <summary>
        /// Same as FindLastID, but against an explicitly given connection instead of User.Db.
        /// </summary>
        public static int FindLastIDByDB(Connection db, string sTable)
        {
            RecordSet rs = new RecordSet();
            return rs.GetMax("ID", sTable, db);
        }
        /// <summary>
        /// Nächste Buchungs-ID zu einem Konto und gewünschten Datum ermitteln
        /// </summary>
        /// <param name="KontoID">KontoID</param>
        /// <param name="BuDatum">Buchungsdatum (HBCI-Format)</param>
        /// <returns>Buchungs-Id</returns>
        public static string GetNextBuchungsID(int KontoID, string BuDatum)
        {
            // A booking ID is the booking date followed by a four-digit running number per account
            // and day. Sorting by BuchungsID puts that day's highest existing ID last.
            try
            {
                int i = 0;
                RecordSet rs = new RecordSet("SELECT * FROM Umsätze WHERE KontoId = " + KontoID.ToString() + " AND Buchungsdatum = '" + (BuDatum ?? "").Replace("'", "''") + "' ORDER BY BuchungsID", User.Db);
                if (rs.State() == RecordSet.enuState.RecordSetOpen)
                {
                    // MoveLast is only attempted when the set has rows, so an empty day leaves i
                    // at 0.
                    if (!rs.BOF && !rs.EOF) rs.MoveLast();
                    if (!rs.EOF)
                    {
                        string s = rs.GetValue("BuchungsID");
                        // Only IDs longer than 8 characters carry a counter; their last four
                        // characters are parsed and incremented. Example: if the day's last ID
                        // ends in "0007", the result is BuDatum + "0008". The first booking of a
                        // day gets BuDatum + "0000".
                        if (s.Length > 8)
                        {
                            s = s.Substring(s.Length - 4, 4);
                            i = Convert.ToInt32(s);
                            i++;
                        }
                    }
                }
                rs.Close();
                // PadLeft only pads and never cuts, so a counter of 10000 would make the ID one
                // character longer. A non-numeric suffix throws in Convert.ToInt32, and the catch
                // then returns the bare BuDatum.
                return BuDatum + i.ToString().PadLeft(4, '0');
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "GetNextBuchungsID");
                return BuDatum;
            }
        }
        /// <summary>
        /// Letzte Lfd-Nr (Ordnungsnummer) in eine Tabelle ermitteln
        /// </summary>
        /// <param name="sTable"></param>
        /// <returns></returns>
        public static int DbGetNextNr(string sTable)
        {
            // The next running number is the current maximum of Nr plus one, with no lock or
            // reservation, so two callers that read before either one inserts get the same number.
            RecordSet rs = new RecordSet();
            int i = rs.GetMax("Nr", sTable, User.Db);
            return i + 1;

        }
        /// <summary>
        /// Teilstrings mit durch TAB getrennten Elementen ermitteln.
        /// </summary>
        /// <param name="s">String mit durch TAB getrennten Elementen</param>
        /// <param name="pos">Nr des Wertes (in TAB-Liste), welcher ermittelt werden soll. (1..n)</param>
        /// <returns>Aufgesplitteter Wert an der gewünschten Stelle</returns>
        public static string DbSplitWert(string s, int pos = 1)
        {
            // pos is 1-based. Example: for "a\tb\tc", pos 2 gives "b" and pos 4 gives "". pos 0 or
            // below indexes before the array and throws, and this method does not catch that.
            string[] strTmp = s.Split('\t');
            if (pos > strTmp.Length) return ""; else return strTmp[pos - 1];
        }
        /// <summary>
        /// Deletes message-type orders older than seven days whose Kennung is in the fixed list
        /// below. Nothing is deleted when demo data is loaded.
        /// </summary>
        public static void DeleteOldAuftraege()
        {
            if (User.IsDemoDaten) return;
            DateTime D = DateTime.Today.AddDays(-7);
            // The cutoff is today minus seven days, converted to the HBCI date string the Datum
            // column is compared with.
            string s = " AND Datum < '" + MibelixProcs.ConvDate2Hbci(D) + "'";
            // Concatenating an enum value calls its ToString, so each Kennung is compared with the
            // enum member's name as text.
            string Sql = "DELETE FROM Aufträge WHERE Typ = " + (int)enuTate.Nachricht 
                + " AND (Kennung = '" + enuKennung.HKSAL + "'"
                + " OR Kennung = '" + enuKennung.HKKAZ + "'"
                + " OR Kennung = '" + enuKennung.HKCAZ + "'"
                + " OR Kennung = '" + enuKennung.HKDAB + "'"
                + " OR Kennung = '" + enuKennung.HKWPD + "'"
                + " OR Kennung = '" + enuKennung.HKTUB + "'"
                + " OR Kennung = '" + enuKennung.HKEKA + "'"
                + " OR Kennung = '" + enuKennung.HKKAU + "'"
                + " OR Kennung = '" + enuKennung.DKKKU + "'"
                + " OR Kennung = '" + enuKennung.DKKKS + "'"
                + " OR Kennung = '" + enuKennung.HKCSB + "'"
                + " OR Kennung = '" + enuKennung.HKCDB + "' "
                + " OR Kennung = '" + enuKennung.HKDBS + "')"
                + s;
            User.Db.Execute(Sql);
        }
        /// <summary>
        /// Looks at scheduled SEPA transfers and at new direct debits not yet marked
        /// STATKorrigiert. Rows whose 8-character AusfDatum is before today are handled by type:
        /// transfers are deleted and debits are switched to STATKorrigiert. Nothing runs for demo
        /// data.
        /// </summary>
        public static void DeleteOldSEPATermin()
        {
            bool bDel;
            bool bEdited = false;
            if (User.IsDemoDaten) return;
            RecordSet rs = new RecordSet("SELECT * FROM Bestand WHERE Typ = " + (int)enuPayType.SepaUeberwTermin +
                " OR (Typ = " + (int)enuPayType.SepaLastSchrNeu + " AND Status <> " + (int)enuPayState.STATKorrigiert + ")", User.Db);
            if (rs.State() == RecordSet.enuState.RecordSetOpen)
            {
                Log.Add("InitUser: DeleteSEPATermin Count = " + rs.RecordCount.ToString());
                rs.MoveFirst();
                while (!rs.EOF)
                {
                    // bDel controls whether the loop advances. After a Delete, MoveNext is skipped
                    // and the loop continues from wherever Delete leaves the cursor.
                    bDel = true;
                    string s = rs.GetValue("AusfDatum");
                    // Rows whose AusfDatum is not exactly 8 characters, including empty ones, are
                    // left untouched.
                    if (s.Length == 8)
                    {
                        DateTime D = MibelixProcs.ConvHbci2Date(s);
                        if (D < DateTime.Today)
                        {
                            if (rs.GetLong("Typ") == (int)enuPayType.SepaUeberwTermin)
                            {
                                rs.Delete(true);
                                bDel = false;
                            }
                            else if (rs.GetLong("Typ") == (int)enuPayType.SepaLastSchrNeu)
                            {
                                rs.SetLong("Status", (int)enuPayState.STATKorrigiert);
                                bEdited = true;
                            }
                        }
                    }
                    if (bDel) rs.MoveNext();
                }
                // Status edits are not saved row by row; a single Update after the loop runs only
                // when at least one debit was changed.
                if (bEdited)
                {
                    rs.Update();
                }

                rs.Close();
            }
        }
        /// <summary>
        /// Favoriten in Empfänger DB aus Umsätzen einlesen
        /// </summary>
        /// <param name="bAuto"></param>
        public static void ReadEmpfFavFromUms(bool bAuto)
        {
            // The method works in two modes. If Empfänger is empty (bFully), it counts distinct
            // counterpart account/BLZ pairs in the last two years of payment bookings and creates
            // up to 50 favourites seen at least twice, most frequent first. Otherwise it only
            // counts bookings for existing payees whose stored Anzahl is 0, then writes those
            // counts back. The scan skips bookings on accounts that are unknown or have type
            // Verrechnung.
            try
            {
                int i = 0;
                bool bFully = false;
                int iAdd = 0;
                int FavMax = 0;
                int iScan = 0;

                Log.Add("ReadEmpfFav: Start");
                clsEmpfDaten dat = null;
                System.Collections.Generic.List<clsEmpfDaten> colEmpf = new System.Collections.Generic.List<clsEmpfDaten>();
                MibelixProgress apL = new MibelixProgress();
                // The ID 0 filter gives an empty Zahlungen set used only for AddNew inserts.
                RecordSet RsZahlung = new RecordSet("SELECT * FROM Zahlungen WHERE ID = 0", User.Db);
                RecordSet rs = new RecordSet("SELECT * FROM Empfänger", User.Db);

                string sLastDate = MibelixProcs.ConvDate2Hbci(DateTime.Today.AddYears(-2));
                // Bookings are read newest first, so in full mode a new favourite takes its name,
                // amount and Vwz from its most recent booking.
                RecordSet UmsRS = new RecordSet("SELECT * FROM Umsätze WHERE Buchungsdatum > '" + sLastDate + "' ORDER BY BuchungsID DESC", User.Db);
                apL.Show("Empfänger-Favoriten ermitteln", "Vorhandene Empfänger lesen", false);

                Log.Add("ReadEmpfFav: Alle vorhandenen einlesen");
                rs.MoveFirst();
                while (!rs.EOF)
                {
                    i++;
                    // Existing payees go into the list with bNeu false, so only those with Anzahl
                    // 0 are marked Neu and can be counted later.
                    dat = AddEmpf(colEmpf, rs.GetLong("ID"), rs.GetValue("KontoNummer"), rs.GetValue("Bankleitzahl"), rs.GetLong("Anzahl"), false);
                    dat.Betrag = rs.GetValue("Betrag");
                    dat.Vwz = rs.GetValue("Vwz");
                    // A payee with neither amount nor Vwz gets both from its last Empfaenger-type
                    // Zahlungen row, and they are written back to the Empfänger row right away.
                    if (dat.Betrag == "" & dat.Vwz == "")
                    {
                        RecordSet rsZ = new RecordSet("SELECT * FROM Zahlungen WHERE Typ = " + (int)enuPayType.Empfaenger + " AND EmpfID = " + dat.ID.ToString(), User.Db);
                        if (rsZ.State() == RecordSet.enuState.RecordSetOpen)
                        {
                            rsZ.MoveLast();
                            if (!rsZ.EOF)
                            {
                                dat.Betrag = rsZ.GetValue("Betrag");
                                dat.Vwz = rsZ.GetValue("Vwz");
                                rs.SetValue("Betrag", dat.Betrag);
                                rs.SetValue("Vwz", dat.Vwz);
                                rs.Update();
                            }
                            rsZ.Close();
                        }
                    }
                    if (i % 10 == 0) apL.Text = "Vorhandene Empfänger lesen: " + i.ToString();
                    rs.MoveNext();
                }
                Log.Add("ReadEmpfFav: Empf.Count = " + colEmpf.Count.ToString());

                // Full mode is chosen only when no payee exists yet. Only in that mode are new
                // payees created, and the GV code filter applies.
                if (colEmpf.Count == 0) bFully = true;
                i = 0;
                // The scan stops at the end of the bookings, after 10000 rows, or once the list
                // holds 2000 payees, whichever comes first.
                while (!UmsRS.EOF && (i < 10000) && (colEmpf.Count < 2000))
                {
                    bool bFound = false;
                    mibelixKontoTyp ktyp = mibelixKontoTyp.Verrechnung;
                    iScan++;
                    string sKtoNr = UmsRS.GetValue("KontoNummer");
                    string sBLZ = UmsRS.GetValue("BLZ_Konto");
                    try
                    {
                        // Account number and BLZ are passed by ref, so the matching below uses
                        // whatever values this call leaves in them. If the call throws, ktyp stays
                        // Verrechnung and the booking is ignored.
                        clsSepa.GetIBANAndBIC(ref sKtoNr, ref sBLZ);
                        var ko = User.Konten.ItemByID(UmsRS.GetLong("KontoID"));
                        if (ko != null)
                        {
                            ktyp = ko.KontoTyp;
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Add("ReadEmpfFav: GetIBAN: " + e.ToString());
                    }

                    string s = UmsRS.GetValue("GVCode");
                    if ((ktyp != mibelixKontoTyp.Verrechnung) && (!bFully || IsZahlungGVCode(s)))
                    {
                        bool bAdd = false;
                        // Bookings with neither an account number nor a BLZ are never added or
                        // counted.
                        if (sKtoNr == "" && sBLZ == "")
                        {
                            bAdd = false;
                        }
                        else
                        {
                            bAdd = true;
                            // Linear search on both account and BLZ; a hit makes dat the existing
                            // entry so its count can be increased.
                            foreach (var d in colEmpf)
                            {
                                if (sKtoNr == d.Konto && sBLZ == d.BLZ)
                                {
                                    bAdd = false;
                                    bFound = true;
                                    dat = d;
                                    break;
                                }
                            }
                        }
                        // In full mode an unseen pair becomes a new entry with count 1. The amount
                        // is stored as an absolute value, so a debit of -12.50 is kept as 12.50.
                        if (bAdd && bFully)
                        {
                            dat = AddEmpf(colEmpf, 0, sKtoNr, sBLZ, 1, bAdd);
                            dat.Name = UmsRS.GetValue("Name");
                            dat.Betrag = MibelixProcs.Betrag2String(Math.Abs(MibelixProcs.BetragWert(UmsRS.GetValue("Betrag"))));
                            dat.Währung = UmsRS.GetValue("Währung");
                            dat.Vwz = UmsRS.GetValue("Vwz");
                        }
                        else if (bFound)
                        {
                            // Only entries marked Neu are counted. Existing payees with a nonzero
                            // stored Anzahl stay as they are, and FavMax records the highest count
                            // reached.
                            if (dat.Neu)
                            {
                                dat.Anzahl++;
                                dat.Changed = true;
                                if (dat.Anzahl > FavMax) FavMax = dat.Anzahl;
                            }
                        }
                    }
                    i++;

                    if (i % 100 == 0)
                    {
                        // Progress is shown against the 10000-row cap, not the actual number of
                        // bookings.
                        apL.Progress = i / 10000.0 * 100.0;
                        apL.Text = "Durchsuche Umsätze: " + i.ToString();
                    }
                    UmsRS.MoveNext();
                }
                Log.Add("ReadEmpfFav: Übernehmen: " + bFully.ToString());
                Log.Add("ReadEmpfFav: Empf.Count = " + colEmpf.Count.ToString());
                apL.Progress = 0;
                apL.Text = "Favoriten übernehmen";
                if (bFully)
                {
                    // New Empfänger and Zahlungen IDs count up from the current maxima, one per
                    // favourite, so each payee row and its Zahlungen row are linked through
                    // EmpfID.
                    int iLastEmp = FindLastID("Empfänger");
                    int iLastZHL = FindLastID("Zahlungen");
                    // Counts run from FavMax down to 2, so pairs seen only once never become
                    // favourites. Example: with FavMax 5, every entry with 5 hits is added first,
                    // then those with 4, and so on, until 50 have been added.
                    for (int j = FavMax; j >= 2; j--)
                    {
                        for (int j2 = 0; j2 < colEmpf.Count; j2++)
                        {
                            dat = colEmpf[j2];
                            if (dat.Anzahl == j)
                            {
                                rs.AddNew();
                                iLastEmp++;
                                rs.SetLong("ID", iLastEmp);
                                // Typ is set from the account text: a "DE" prefix first, then a
                                // general IBAN check. Other account texts leave Typ unset.
                                if (dat.Konto.StartsWith("DE")) rs.SetLong("Typ", 2); else if (clsSepa.IsIBAN(dat.Konto)) rs.SetLong("Typ", 10);
                                rs.SetValue("Name", dat.Name);
                                rs.SetValue("KontoNummer", dat.Konto);
                                rs.SetValue("Bankleitzahl", dat.BLZ);
                                rs.SetValue("Betrag", dat.Betrag);
                                rs.SetValue("Vwz", dat.Vwz);
                                rs.SetLong("Anzahl", dat.Anzahl);

                                RsZahlung.AddNew();
                                RsZahlung.SetLong("Typ", (long)enuPayType.Empfaenger);
                                iLastZHL++;
                                RsZahlung.SetLong("ID", iLastZHL);
                                RsZahlung.SetLong("EmpfID", iLastEmp);
                                RsZahlung.SetValue("Betrag", dat.Betrag);
                                RsZahlung.SetValue("Währung", dat.Währung);
                                RsZahlung.SetValue("Vwz", dat.Vwz);
                                iAdd++;
                                apL.Progress = iAdd / 50.0 * 100.0;
                                apL.Text = "Favoriten übernehmen: " + iAdd.ToString();
                                if (iAdd >= 50)
                                {
                                    break;
                                }
                            }
                        }
                        // The inner loop's break only leaves the pass for the current count, so
                        // this second check stops the outer loop at the 50-favourite cap.
                        if (iAdd >= 50)
                        {
                            break;
                        }
                    }
                    // A single Update on each set saves all rows added with AddNew above.
                    rs.Update();
                    RsZahlung.Update();
                }
                else
                {
                    // Update mode writes only the recounted Anzahl of changed entries, finding
                    // each payee row again by its ID.
                    foreach (var e in colEmpf)
                    {
                        if (e.Changed)
                        {
                            rs.MoveFirst();
                            rs.Find("ID", e.ID.ToString());
                            if (!rs.EOF)
                            {
                                iAdd++;
                                rs.SetLong("Anzahl", e.Anzahl);
                                rs.Update();
                            }
                        }
                    }
                }
                Log.Add("ReadEmpfFav: Close");

                rs.Close();
                apL.Close();
                apL = null;
                if (bFully)
                {
                    // An automatic run in full mode that added nothing shows no message; every
                    // other run reports how many bookings were scanned and how many favourites
                    // were added or found.
                    if (bAuto && iAdd == 0)
                    {
                    }
                    else BralaLia.MsgBox("Die aktuellsten " + iScan.ToString() + " Umsätze wurden durchsucht und daraus wurden " + Convert.ToString(iAdd) + " Empfänger als Favoriten übernommen.");
                }
                else
                    BralaLia.MsgBox("Die aktuellsten " + iScan.ToString() + " Umsätze wurden durchsucht und für die vorhandenen " + Convert.ToString(colEmpf.Count) +
                        " Empfänger wurden " + Convert.ToString(iAdd) + " Favoriten ermittelt.");
                Log.Add("ReadEmpfFav: Finished ");

            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "ReadEmpfFavFromUms");
                Log.Add("ReadEmpfFav: " + e.ToString());
            }
        }
        /// <summary>
        /// Creates and appends a list entry. Neu is set when the stored count is 0 or the entry is
        /// new, and it decides whether later matches may raise Anzahl.
        /// </summary>
        private static clsEmpfDaten AddEmpf(System.Collections.Generic.List<clsEmpfDaten> colEmpf, int ID, string Konto, string BLZ, int Anzahl, bool bNeu)
        {
            clsEmpfDaten dat = new clsEmpfDaten()
            {
                Konto = Konto,
                BLZ = BLZ,
                Anzahl = Anzahl,
                ID = ID
            };
            if (Anzahl == 0 | bNeu) dat.Neu = true;
            colEmpf.Add(dat);
            return dat;
        }
        /// <summary>
        /// Accepts only the fixed set of GV codes listed; ReadEmpfFavFromUms uses this filter only
        /// in full mode.
        /// </summary>
        private static bool IsZahlungGVCode(string GVCode)
        {
            switch (GVCode)
            {
                case "013":
                case "020":
                case "077":
                case "116":
                case "119":
                case "152":
                case "166":
                case "177":
                case "206":
                case "835":
                    return true;
                default:
                    return false;
            }
        }
        /// <summary>
        /// Keeps one Daten row of type LetzterAbruf. If it is missing it is created with ID max+1;
        /// then date, time and text are overwritten and the User display fields are reloaded.
        /// </summary>
        public static void DatenLetzterAbrufSave(string sText)
        {
            RecordSet rs = new RecordSet("SELECT * FROM Daten WHERE Typ = " + ((long)enuDatenTyp.LetzterAbruf).ToString(), User.Db);
            if (rs.EOF)
            {
                rs.AddNew();
                rs.SetLong("ID", clsDb.FindLastID("Daten") + 1);
                rs.SetLong("Typ", ((long)enuDatenTyp.LetzterAbruf));
            }
            rs.SetValue("Datum", MibelixProcs.TodayHbci());
            rs.SetValue("Zeit", MibelixProcs.NowHbci());
            rs.SetValue("Daten", sText);
            rs.Update();
            rs.Close();
            DatenLetzterAbrufLoad();
        }
        /// <summary>
        /// If the stored date is today, the display value is the time followed by " Uhr"; otherwise
        /// it is the date. Without a row the date shows "---", and LetzterAbrufText is left
        /// unchanged.
        /// </summary>
        public static void DatenLetzterAbrufLoad()
        {
            RecordSet rs = new RecordSet("SELECT * FROM Daten WHERE Typ = " + ((long)enuDatenTyp.LetzterAbruf).ToString(), User.Db);
            if (!rs.EOF)
            {
                if (rs.GetValue("Datum") == MibelixProcs.TodayHbci()) User.LetzterAbrufDatum = MibelixProcs.ConvTime2String(rs.GetValue("Zeit")) + " Uhr";
                else User.LetzterAbrufDatum = MibelixProcs.ConvHbci2DateString(rs.GetValue("Datum"));
                User.LetzterAbrufText = rs.GetValue("Daten");
            }
            else User.LetzterAbrufDatum = "---";
            rs.Close();
        }
        /// <summary>
        /// Medien Information im Konto ergänzen
        /// </summary>
        /// <param name="rsKonto">Konto RecordSet muss geöffnet sein</param>
        /// <param name="BankID">ID der zu ergänzenden Bank</param>
        public static bool AddMedium(RecordSet rsKonto, int BankID, int oldBankID)
        {
            // Medien is a tab-separated list of bank IDs. The result starts with the account's own
            // BankID, followed by the other existing banks, with BankID appended last unless it is
            // the account's own bank. BankID 0 or below changes nothing and returns false.
            string t;
            long i;
            string[] strTmp;
            bool bRueck = false;

            int iBankID = rsKonto.GetLong("BankID");
            if (BankID > 0)
            {
                t = rsKonto.GetValue("Medien");
                // Empty Medien: the own bank is listed first only if it still exists, so own 1 and
                // BankID 5 give "1\t5". This path always returns true.
                if (t == "")
                {
                    if (iBankID == BankID)
                    {
                        t = BankID.ToString();
                    }
                    else
                    {
                        if (BankExists(iBankID)) t = iBankID.ToString() + (char)9 + BankID.ToString(); else t = BankID.ToString();
                    }
                    bRueck = true;
                }
                else
                {
                    strTmp = t.Split((char)9);
                    t = "";
                    for (i = 0; i < strTmp.Length; i++)
                    {
                        int m = MibelixProcs.StringToInt(strTmp[i]);
                        // The bank being added and the account's own bank are left out here
                        // because they are placed at fixed positions afterwards; entries for banks
                        // that no longer exist are dropped.
                        if (m != BankID & m != iBankID)
                        {
                            if (BankExists(m))
                            {
                                // If oldBankID is given, that bank's entry is removed, and keeping
                                // any other entry makes the method return true. Example: own bank
                                // 1, Medien "1\t3\t4", BankID 5, oldBankID 3, with banks 3 and 4
                                // existing, gives "1\t4\t5" and true.
                                if (oldBankID == 0) t = t + (char)9 + strTmp[i];
                                else if (oldBankID != m)
                                {
                                    t = t + (char)9 + strTmp[i];
                                    bRueck = true;
                                }
                            }
                        }
                    }
                    // The kept entries are collected with a leading tab, so prefixing the own or
                    // new bank ID produces a clean list.
                    if (iBankID == BankID) t = BankID.ToString() + t;
                    else t = iBankID.ToString() + t + (char)9 + BankID.ToString();
                }
                // The account row is written immediately; the caller's rsKonto remains open.
                rsKonto.SetValue("Medien", t);
                rsKonto.Update();
            }
            return bRueck;
        }
        /// <summary>
        /// Returns false when the BankData set could not be opened, as well as when no row has that
        /// ID; the set is closed only if it was opened.
        /// </summary>
        public static bool BankExists(int BankID)
        {
            bool bBool = false;
            RecordSet BankRS = new RecordSet("SELECT * FROM BankDaten WHERE ID = " + BankID.ToString(), User.Db);
            if (BankRS.State() == RecordSet.enuState.RecordSetOpen)
            {
                if (!BankRS.EOF) bBool = true;
                BankRS.Close();
            }
            return bBool;
        }
        public static string DatenbankName(int x)
        {
            // x of 999 selects a fixed file under the application data path. Any other value
            // returns the archive path when User.Archiv is set, otherwise the current database
            // path.
            if (x == 999) return Global.PathAppData + "HbDatDemo.alfdb10";
            else
                if (User.Archiv) return User.ArchivPfad;
            else return User.DbPath;
        }
        /// <summary>
        /// Nach neuen Empfängern suchen und sie der Empfängerliste hinzufügen
        /// </summary>
        /// <param name="rsUms">Umsatz-RecordSet, muss geöffnet sein</param>
        /// <param name="rsEmpf">Empfänger-RecordSet, muss geöffnet sein</param>
        /// <param name="bAsk">Ob Rückmeldung</param>
        /// <param name="bAlle">1=alle Umsätze durchsuchen, 0=der aktuelle Umsatz</param>
        public static int ScanForEmpf(RecordSet rsUms, RecordSet rsEmpf, bool bAsk, bool bAlle)
        {
            // Collects every known payee account as an IBAN, converting plain account numbers with
            // their BLZ. It then checks Umsätze, either all rows or only the current one, and adds
            // an Empfänger row plus a linked Zahlungen row for each IBAN not yet known. Returns
            // the number of payees added.
            int iAdd = 0;
            int iBlock = 0;
            int iCount = 0;
            System.Collections.Generic.List<string> collEmpf = new System.Collections.Generic.List<string>();
            bool bNew;
            RecordSet rsZ;
            string sKtoNr, sBLZ, kto;
            string bic = "";

            mbCancel = false;
            // Only a full scan with feedback asks first; answering No returns 0 before anything is
            // opened or changed.
            if (bAsk & bAlle)
            {
                if (BralaLia.MsgBox("Sollen jetzt alle Umsätze nach neuen Empfängern durchsucht und diese automatisch der Empfängerliste hinzugefügt werden?" + Environment.NewLine +
                    "Dieser Vorgang kann einige Minuten dauern.", "Empfänger übernehmen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No) return 0;
            }
            rsZ = new RecordSet("SELECT * FROM Zahlungen WHERE ID = 0", User.Db);

            // rsA is the same object as rsEmpf, so MoveNext through rsA advances the loop below.
            RecordSet rsA = rsEmpf;
            if (bAlle)
            {
                rsUms.MoveFirst();
                // iBlock is one hundredth of the row count, with a minimum of 1, so iCount /
                // iBlock is roughly a percentage. Example: 2500 rows give iBlock 25, and after 500
                // rows the progress shows 20.
                iBlock = rsUms.RecordCount / 100;
                if (iBlock == 0) iBlock = 1;
                progress = new MibelixProgress();
                progress.Show("Empfänger übernehmen", "Durchsuchen ...", false);
            }
            rsEmpf.MoveFirst();
            while (!rsEmpf.EOF)
            {
                kto = rsEmpf.GetValue("KontoNummer");
                sBLZ = rsEmpf.GetValue("Bankleitzahl");
                // Existing payees are compared as IBANs; plain numbers are converted with their
                // stored Bankleitzahl.
                if (clsSepa.IsIBAN(kto)) collEmpf.Add(kto);
                else collEmpf.Add(GetIBANandBICFromKonto(sBLZ, kto, ref bic));
                rsA.MoveNext();
                if (bAlle)
                {
                    if (collEmpf.Count % 100 == 0)
                    {
                        progress.Text = "Empfänger einlesen: " + collEmpf.Count.ToString();
                    }
                }
            }
            int lastEmp = FindLastID("Empfänger");
            int lastZHL = FindLastID("Zahlungen");
            while (!rsUms.EOF)
            {
                sKtoNr = rsUms.GetValue("KontoNummer");
                sBLZ = rsUms.GetValue("BLZ_Konto");
                // A full scan skips bookings without BLZ or account number; a single-row check
                // processes the current booking regardless.
                if (!(string.IsNullOrWhiteSpace(sBLZ) || string.IsNullOrWhiteSpace(sKtoNr)) || !bAlle)
                {
                    bNew = true;
                    // For plain account numbers the BIC returned by the conversion replaces sBLZ,
                    // so the new payee stores the BIC as Bankleitzahl. IBAN bookings keep their
                    // original BLZ_Konto.
                    if (clsSepa.IsIBAN(sKtoNr)) kto = sKtoNr;
                    else
                    {
                        kto = GetIBANandBICFromKonto(sBLZ, sKtoNr, ref bic);
                        sBLZ = bic;
                    }
                    for (int j = 0; j < collEmpf.Count; j++)
                    {
                        if (collEmpf[j] == kto)
                        {
                            bNew = false;
                            break;
                        }
                    }
                    if (bNew)
                    {
                        rsEmpf.AddNew();
                        lastEmp++;
                        rsEmpf.SetLong("ID", lastEmp);
                        rsEmpf.SetValue("Name", rsUms.GetValue("Name"));
                        rsEmpf.SetValue("KontoNummer", kto);
                        rsEmpf.SetValue("Bankleitzahl", sBLZ);
                        if (kto.StartsWith("DE")) rsEmpf.SetLong("Typ", 2); else rsEmpf.SetLong("Typ", 3);

                        rsZ.AddNew();
                        lastZHL++;
                        rsZ.SetLong("ID", lastZHL);
                        rsZ.SetLong("Typ", (long)enuPayType.Empfaenger);
                        rsZ.SetLong("EmpfID", lastEmp);
                        rsZ.SetValue("Betrag", MibelixProcs.Betrag2String(Math.Abs(MibelixProcs.BetragWert(rsUms.GetValue("Betrag")))));
                        rsZ.SetValue("Währung", rsUms.GetValue("Währung"));
                        rsZ.SetValue("Vwz", rsUms.GetValue("Vwz"));
                        iAdd++;
                        // Adding the new IBAN to the list stops later bookings in the same scan
                        // from creating it again.
                        collEmpf.Add(kto);
                    }
                }
                iCount++;
                // Single-row mode leaves after the first booking, before the progress update,
                // because the progress window exists only in a full scan.
                if (!bAlle)
                {
                    break;
                }
                if (mbCancel)
                {
                    break;
                }

                if (iCount % 20 == 0)
                {
                    progress.Progress = iCount / iBlock;
                    progress.Text = "Durchsuchen: " + iCount.ToString() + " Neu: " + iAdd.ToString();
                }
                rsUms.MoveNext();
            }
            // One Update per set saves all rows added with AddNew. The Zahlungen set is closed
            // here, while rsUms and rsEmpf stay open for the caller.
            rsEmpf.Update();
            rsZ.Update();
            rsZ.Close();
            rsZ = null;
            if (bAlle)
            {
                progress.Close();
                progress = null;
            }
            if (bAsk)
            {
                if (bAlle)
                {
                    if (iAdd > 0) BralaLia.MsgBox("Es wurden " + iAdd.ToString() + " neue Empfänger gefunden und der Empfänger-Liste hinzugefügt.", "Empfänger");
                    else BralaLia.MsgBox("Es wurden keine neuen Empfänger gefunden.", "Empfänger");
                }
                else
                {
                    if (iAdd > 0) BralaLia.MsgBox("Der Empfänger wurde der Empfänger-Liste hinzugefügt.", "Empfänger");
                }
            }
            return iAdd;
        }
        public static void SetAuszugAbrufDatum(int KontoID)
        {
            // Writes today's HBCI date into AuszugDatum of the given account row.
            RecordSet rs = new RecordSet("SELECT * FROM Konten WHERE ID = " + KontoID.ToString(), User.Db);
            if (rs != null)
            {
                rs.SetValue("AuszugDatum", MibelixProcs.TodayHbci());
                rs.Update();
                rs.Close();
            }
        }
        // IBAN und BIC auf Gültigkeit prüfen
        public static bool CheckAndGetIbanBic(int KontoID, bool bShowKtoDetails = true)
        {
            // Returns true when no check is needed or when IBAN and BIC are present after the
            // checks, and false when the account is missing, they are still missing, or anything
            // throws. Checks are skipped entirely for accounts with the AutoCreate flag, which the
            // user can set at the end.
            try
            {
                string iban, bic;
                string s1 = "";
                bool bNeu = false;
                bool b2 = false;
                RecordSet rs = new RecordSet();
                if (SucheKontoByID(KontoID, rs))
                {
                    if ((rs.GetLong("Flags") & (long)enuKontoFlags.AutoCreate) == (long)enuKontoFlags.AutoCreate)
                    {
                        b2 = true;
                        rs.Close();
                        rs = null;
                        return true;
                    }
                    string sNr = rs.GetValue("Kontonummer");
                    iban = rs.GetValue("IBAN");
                    bic = rs.GetValue("BIC");
                    rs.Close();
                    // Account numbers shorter than 2 or longer than 10 characters are accepted
                    // without any IBAN check.
                    if (sNr.Length < 2 || sNr.Length > 10)
                    {
                        return true;
                    }
                    if (iban == "" || bic == "")
                    {
                        s1 = "Für SEPA-Zahlungen benötigen Sie IBAN und BIC Ihres Kontos.\n";
                        bNeu = true;
                    }
                    else if (!Mibelix.Banco.Sepa.SepaCheck.CheckIBANBIC(iban, ref bic))
                    {
                        s1 = "Ihre für Ihr Konto hinterlegte IBAN ist nicht korrekt.\n";
                        bNeu = true;
                    }
                    if (bNeu)
                    {
                        // Online retrieval is offered only when HKSPA is permitted for this
                        // account; otherwise the user goes straight to the computed or manual
                        // entry.
                        if (clsGVs.HbGVErlaubt("HKSPA", false, KontoID))
                        {
                            if (BralaLia.MsgBox(s1 + "Möchten Sie diese nun online abfragen?", Global.ProgrammName, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                            {

                                // After a successful parameter request the account is read again.
                                // If IBAN or BIC is still empty, pEnterIbanBic takes over;
                                // otherwise the in-memory account list is reloaded.
                                if (clsHbciAdmin.HbciAdmin("Param", User.Konten.ItemByID(KontoID).BankID, false))
                                {
                                    if (SucheKontoByID(KontoID, rs))
                                    {
                                        iban = rs.GetValue("IBAN");
                                        bic = rs.GetValue("BIC");
                                        rs.Close();
                                        if (iban == "" | bic == "")
                                        {
                                            pEnterIbanBic(KontoID, "IBAN und BIC konnten online nicht abgerufen werden.", bShowKtoDetails);
                                        }
                                        else
                                        {
                                            User.FillKonten();
                                        }
                                    }
                                }
                                else
                                {
                                    pEnterIbanBic(KontoID, "Abruf online ist fehlgeschlagen.", bShowKtoDetails);
                                }
                            }
                            else
                            {
                                pEnterIbanBic(KontoID, s1, bShowKtoDetails);
                            }
                        }
                        else
                        {
                            pEnterIbanBic(KontoID, s1, bShowKtoDetails);
                        }
                        // Final re-read: true requires both values to be present. If they are
                        // present but still fail the check, the user can switch off further checks
                        // by setting AutoCreate, and the method still returns true.
                        if (SucheKontoByID(KontoID, rs))
                        {

                            iban = rs.GetValue("IBAN");
                            bic = rs.GetValue("BIC");
                            if (iban != "" && bic != "")
                            {
                                if (!Mibelix.Banco.Sepa.SepaCheck.CheckIBANBIC(iban, ref bic))
                                {
                                    if (BralaLia.MsgBox("Möchten Sie IBAN und BIC für dieses Konto zukünftig weiter prüfen lassen?", "IBAN-Prüfung",
                                        MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                                    {
                                        rs.SetLong("Flags", rs.GetLong("Flags") | (long)enuKontoFlags.AutoCreate);
                                        rs.Update();
                                    }
                                }
                                b2 = true;
                            }
                            rs.Close();
                        }
                    }
                    else
                    {
                        b2 = true;
                    }
                }
                return b2;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "CheckAndGetIban");
                return false;
            }

        }
        /// <summary>
        /// Computes IBAN/BIC from the account's BLZ and number as held in User.Konten and adds a
        /// matching note to sMsg. OK writes computed values, if any, to the account row and
        /// optionally opens the account editor; Cancel changes nothing.
        /// </summary>
        private static void pEnterIbanBic(int KontoID, string sMsg = "", bool bShowKtoDetails = true)
        {
            try
            {
                string iban;
                string bic = "";
                string ktoNr, sBLZ;
                sBLZ = User.Konten.ItemByID(KontoID).BLZ_Konto;
                ktoNr = User.Konten.ItemByID(KontoID).KontoNummer;
                iban = GetIBANandBICFromKonto(sBLZ, ktoNr, ref bic);
                if (iban == "") sMsg += "IBAN und BIC konnten nicht berechnet werden. Bitte geben Sie diese selbst ein.";
                else sMsg += "IBAN und BIC für Ihr Konto wurden berechnet. Bitte prüfen Sie die Werte.";
                if (BralaLia.MsgBox(sMsg, MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    if (iban != "")
                    {
                        RecordSet rs = new RecordSet();
                        if (SucheKontoByID(KontoID, rs))
                        {
                            rs.SetValue("IBAN", iban);
                            rs.SetValue("BIC", bic);
                            rs.Update();
                            rs.Close();
                        }
                    }

                    if (bShowKtoDetails)
                    {
                        Forms.frmKontoEdit ko = new Forms.frmKontoEdit(User.Konten.ItemByID(KontoID), 0);
                        ko.ShowDialog();
                    }
                }

            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "pEnterIbanBic");
                // The exception is shown here and rethrown, so CheckAndGetIbanBic's catch shows a
                // second message and returns false.
                throw;
            }
        }
        public static string GetIBANandBICFromKonto(string BLZ, string Konto, ref string BIC, string sErrText = "")
        {
            // Returns only the IBAN; the BIC comes back through the ref parameter. sIBAN starts
            // empty and is returned as whatever SepaCheck leaves in it.
            string sIBAN = "";
            SepaCheck.GetIBANandBICFromKonto(BLZ, Konto, ref sIBAN, ref BIC);
            return sIBAN;
        }
    }
}
