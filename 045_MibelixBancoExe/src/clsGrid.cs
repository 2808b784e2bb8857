/*
 * Fills the application's grid controls from database record sets: order and standing-order
 * details, lists of stored orders, planning lists, transactions, recipients and pending bookings.
 * Each fill method runs the same way. It opens or receives a RecordSet, calls Init with a layout
 * mode, clears the grid, and grows Rows by one for each record before writing cells with SetText.
 * It then stores the record ID with SetRowData and usually finishes with SetItemSource(false). The
 * methods share state through the static User object (database, accounts, categories, active
 * account) and through the right checks in BralaLia.Rechte. The integer constants are the column
 * positions that these methods and the callers use to read the grids back.
 */
using System;
using System.Windows;

using Mibelix;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Exe
{
    /// <summary>
    /// Enthält statische Methoden für die Verwaltung und Datenanzeige im Datengitter (Grid).
    /// </summary>
    internal static class clsGrid
    {
        // UmsNeu
        public const int UMS_NEU_COL_MAR = 1;
        /// <summary>
        /// Column positions for the UmsNeu layout, starting at 1. GridFillUmsNeu writes these same
        /// positions 2 to 7 with numeric literals, so any change here has to be copied into those
        /// calls by hand.
        /// </summary>
        public const int UMS_NEU_COL_BDT = 2;
        public const int UMS_NEU_COL_KAT = 3;
        public const int UMS_NEU_COL_NAM = 4;
        public const int UMS_NEU_COL_VWZ = 5;
        public const int UMS_NEU_COL_BET = 6;
        public const int UMS_NEU_COL_SDO = 7;

        // Empfänger
        public const int EMP_COL_NAM = 0;
        /// <summary>
        /// Column positions for the full recipient list, running from 0 to EMP_COL_ANZ at 11. A
        /// caller that reads cells back by these indices depends on the order the grid layout
        /// defines.
        /// </summary>
        public const int EMP_COL_NOT = 1;
        public const int EMP_COL_KTO = 2;
        public const int EMP_COL_BLZ = 3;
        public const int EMP_COL_BNK = 4;
        public const int EMP_COL_BOR = 5;
        public const int EMP_COL_STR = 6;
        public const int EMP_COL_ORT = 7;
        public const int EMP_COL_MAN = 8;
        public const int EMP_COL_SKT = 9;
        public const int EMP_COL_DAT = 10;
        public const int EMP_COL_ANZ = 11;

        // Empfänger - Favoriten
        public const int FAV_COL_NAM = 0;
        /// <summary>
        /// Columns of the favourites grid that GridFillEmpfFav fills: six positions, 0 to 5.
        /// </summary>
        public const int FAV_COL_NOT = 1;
        public const int FAV_COL_KTO = 2;
        public const int FAV_COL_BLZ = 3;
        public const int FAV_COL_BNK = 4;
        public const int FAV_COL_DAT = 5;

        // Zahlung - Überweisung ausführen - Favoriten
        public const int EMP_Z_COL_NAM = 0;
        /// <summary>
        /// Columns of the recipient grid that GridFillEmpfZahl fills: seven positions, 0 to 6.
        /// Unlike the favourites layout, it adds EMP_Z_COL_SKT at 5 and moves the date to 6.
        /// </summary>
        public const int EMP_Z_COL_NOT = 1;
        public const int EMP_Z_COL_KTO = 2;
        public const int EMP_Z_COL_BLZ = 3;
        public const int EMP_Z_COL_BNK = 4;
        public const int EMP_Z_COL_SKT = 5;
        public const int EMP_Z_COL_DAT = 6;

        // Bestand
        public const int COL_BE_KAT = 0;
        /// <summary>
        /// Columns of the stored-orders grid that GridFillBestand and GridFillLast share.
        /// COL_BE_NXT is only filled for records of Typ 1, 6, 8 or 12, and COL_BE_STA stays blank
        /// for status values that have no mapping.
        /// </summary>
        public const int COL_BE_KTO = 1;
        public const int COL_BE_NAM = 2;
        public const int COL_BE_WHR = 3;
        public const int COL_BE_BET = 4;
        public const int COL_BE_AUS = 5;
        public const int COL_BE_NXT = 6;
        public const int COL_BE_TUR = 7;
        public const int COL_BE_STA = 8;

        // Planung
        public const int COL_PL_STA = 0;
        /// <summary>
        /// Columns of the planning grid that pGridFillPlanung fills. COL_PL_STA gets the recomputed
        /// numeric status as text, not a label.
        /// </summary>
        public const int COL_PL_KTO = 1;
        public const int COL_PL_NAM = 2;
        public const int COL_PL_VWZ = 3;
        public const int COL_PL_BET = 4;
        public const int COL_PL_NXT = 5;
        public const int COL_PL_TUR = 6;
        public const int COL_PL_KAT = 7;

        // Legitimierte Empfänger
        public const int COL_PL_EMP_KTO = 0;
        /// <summary>
        /// Columns of the approved-recipients grid. pGridFillLegitimierteEmpf writes the same
        /// positions 0 to 4 as literals, in the order account, name, category, amount, purpose.
        /// </summary>
        public const int COL_PL_EMP_NAM = 1;
        public const int COL_PL_EMP_KAT = 2;
        public const int COL_PL_EMP_BET = 3;
        public const int COL_PL_EMP_VWZ = 4;

        // Custom Grid indices
        public const string GRID_AUFT = "Aufträge";
        /// <summary>
        /// Names that identify the custom grids. GRID_AUFT is also used as the label of the turnus
        /// row in GridFillAuftrDetails, so changing its text changes that label as well.
        /// </summary>
        public const string GRID_LAST = "Lastschrift";
        public const string GRID_UMSN = "UmsNeu";
        public const string GRID_UMSV = "UmsVor";
        public const string GRID_UMSA = "Ums";
        public const string GRID_UMSM = "UmsMonate";
        public const string GRID_UMS24 = "Ums24";

        /// <summary>
        /// Text that GridFillUmsDetails shows in place of the detail rows when a transaction's
        /// booking date falls before the cutoff that clsHbSubs.UmsDoHide returns.
        /// </summary>
        public const string UMS_HIDE_TEXT = "Umsatz vorhanden, aber in der kostenlosen Basis-Version nicht sichtbar";

        /// <summary>
        /// Details eines Auftrags in einem Datengitter (Grid) darstellen.
        /// </summary>
        public static void GridFillAuftrDetails(MibelixDataGrid grdDetails, RecordSet rsDaten)
        {
            // s is reused as the value text of many successive rows. red becomes true for status
            // 4, 2 and 3, and then the error text is shown as an extra row.
            string s;
            bool red = false;

            try
            {
                ((MibelixGridBase)grdDetails).Clear();

                string sSignatur;

                string erstSigName, letztSigName;

                // ItemByID may return null when the account is not in the user's account list. The
                // account row at the end of the method handles that case.
                int kontoID = rsDaten.GetLong("KontoID");
                KontoDaten usKonto = User.Konten.ItemByID( kontoID );


                // Typ 1 gets the "sent on" wording, and every other Typ gets "created on". Both
                // versions combine Datum and Zeit into one row.
                if (rsDaten.GetLong("Typ") == 1)
                    s = "Auftrag gesendet am ";
                else
                    s = "Auftrag erstellt am ";

                AddGridRow(grdDetails, s,
                                MibelixProcs.ConvHbci2DateString(rsDaten.GetValue("Datum")) + " um " + MibelixProcs.ConvTime2String(rsDaten.GetValue("Zeit")));

                // Turns the numeric status into a label. Statuses 4, 2 and 3 also set red, so the
                // error or feedback text (ErrText) follows as an extra row.
                switch (rsDaten.GetLong("Status"))
                {
                    case 4:
                        s = "ausgeführt";
                        red = true;
                        break;
                    case 0:
                        s = "sendebereit";
                        break;
                    case 1:
                        s = "zurückgestellt";
                        break;
                    case 2:
                        s = "Warnung";
                        red = true;
                        break;
                    case 3:
                        s = "Fehler!";
                        red = true;
                        break;
                }

                AddGridRow(grdDetails, "Status", s);

                if (red)
                {
                    s = "";
                    // Tabs inside ErrText become line breaks, so each tab-separated message shows
                    // on its own line in the cell.
                    s = rsDaten.GetValue("ErrText").Replace('\t', '\n');

                    AddGridRow(grdDetails, "Rückmeldungen", s);
                }

                // The TAN row only appears when the record holds a non-empty TAN.
                if (rsDaten.GetValue("TAN") != "")
                    AddGridRow(grdDetails, "TAN", rsDaten.GetValue("TAN"));

                // Builds the account description from the user's account data. For example, number
                // 123 with name "Giro" gives "123 (Giro) bei: " followed by the bank name and
                // "(BLZ: ...)". The part in brackets is left out when KontoName is empty.
                if (usKonto == null)
                {
                    s = "(Konto inaktiv oder nicht vorhanden)";

                } else {
                    s = usKonto.KontoNummer + " ";
                    if (usKonto.KontoName != "")
                        s += "(" + usKonto.KontoName + ") ";

                    s += "bei: " + usKonto.BankName + "(BLZ: " + usKonto.BLZ_Konto + ")";
                }

                AddGridRow(grdDetails, "Konto: ", s);


                // Whether sBetrag is empty decides both the default order text in the switch below
                // and which block of payee rows appears later.
                string sBetrag = rsDaten.GetValue("Betrag");

                string sKenn = rsDaten.GetValue("Kennung");

                // Maps known Kennung values to fixed labels; for HKKDM the stored Memo follows on
                // a new line. Any other Kennung without an amount takes its text from
                // clsHbSubs.HbAuftragsText, and one with an amount takes its text from
                // clsGVs.SegmentText.
                switch (sKenn) {
                    case "HKUEB":
                        s = "Einzelüberweisung";
                        break;
                    case "HKTUE":
                        s = "Terminüberweisung einrichten";
                        break;
                    case "HKKDM":
                        s = "Meldung:\n" + rsDaten.GetValue("Memo");
                        break;
                    case "HKCCS":
                        s = "SEPA-Überweisung";
                        break;
                    default:
                        if (sBetrag == "") {
                            s = clsHbSubs.HbAuftragsText(rsDaten);

                        } else
                            s = clsGVs.SegmentText(sKenn);
                        break;
                }

                AddGridRow(grdDetails, "Auftrag", s);


                KategorieDaten cs;

                // Three cases. Records with a nonzero SammelID or SendDirekt get amount, turnus,
                // name and date. Otherwise, records with an amount get the payee, account and
                // purpose rows. Records without either get none of these rows.
                if (rsDaten.GetLong("SammelID") != 0 || rsDaten.GetLong("SendDirekt") != 0)
                {
                    AddGridRow(grdDetails, "Betrag", rsDaten.GetValue("Währung") + " " + sBetrag);


                    // The turnus is shown as a plain number under the GRID_AUFT label, without the
                    // unit text that other methods build with HbDATurnusText.
                    AddGridRow(grdDetails, GRID_AUFT, rsDaten.GetLong("Turnus").ToString());

                    AddGridRow(grdDetails, "Name", rsDaten.GetValue("Name"));

                    string datum = rsDaten.GetValue("AusfDatum");
                    // Only an AusfDatum with exactly 8 characters is converted and shown. Any
                    // other length leaves out the date row.
                    if (datum.Length == 8)
                        AddGridRow(grdDetails, "Datum", MibelixProcs.ConvHbci2DateString(datum));

                }
                else if (sBetrag != "")
                {
                    // Tabs inside the stored name become spaces, so a multi-part name fits on one
                    // line.
                    AddGridRow(grdDetails, "Empfänger", rsDaten.GetValue("Name").Replace('\t', ' '));

                    string sKonto = rsDaten.GetValue("EmpfKonto");

                    if (sKonto != "") {
                        // An IBAN-formatted account gets "IBAN" and "BIC" labels, and any other
                        // value gets "Konto" and "Bankleitzahl". In both cases the second row is
                        // only added when EmpfBLZ is non-empty.
                        if (clsSepa.IsIBAN(sKonto)) {
                            AddGridRow(grdDetails, "IBAN", clsSepa.FormatIBAN(sKonto));
                            if (rsDaten.GetValue("EmpfBLZ") != "")
                                AddGridRow(grdDetails, "BIC", rsDaten.GetValue("EmpfBLZ"));
                        } else {
                            AddGridRow(grdDetails, "Konto", sKonto);
                            if (rsDaten.GetValue("EmpfBLZ") != "")
                                AddGridRow(grdDetails, "Bankleitzahl", rsDaten.GetValue("EmpfBLZ"));
                        }
                    }

                    AddGridRow(grdDetails, "Betrag", rsDaten.GetValue("Währung") + " " + sBetrag);

                    string sVwZweck = rsDaten.GetValue("Vwz");

                    AddGridRow(grdDetails, "Verwendungszweck", sVwZweck.Replace('\t', ' '));

                }

                // A non-empty signature is passed to clsUserSave.AuftrGetSavedUser, which gives
                // the names of the creator and the sender. Each name gets its own row only when it
                // is non-empty.
                sSignatur = rsDaten.GetValue("Signatur");
                if (sSignatur != "") {
                    clsUserSave.AuftrGetSavedUser(sSignatur, out erstSigName, out letztSigName);
                    if (erstSigName != "")
                        AddGridRow(grdDetails, "Auftrag erstellt", erstSigName);
                    if (letztSigName != "")
                        AddGridRow(grdDetails, "Auftrag gesendet", letztSigName);
                }

                string sRef = rsDaten.GetValue("EndToEndId");
                if (sRef != "")
                    AddGridRow(grdDetails, "Referenz (EndToEndID)", sRef);

                if (rsDaten.GetValue("Notiz") != "")
                    AddGridRow(grdDetails, "Notiz", rsDaten.GetValue("Notiz"));

                // These three Kennung values get the collection-date rows. GetMandatsRef splits
                // the stored MandatsRef into the reference itself, an issue date and a sequence
                // value, and each part is shown on its own row.
                if (sKenn == "HKDSE" || sKenn == "HKBSE" || sKenn == "HKDSC")
                {
                    AddGridRow(grdDetails, "Einzugsdatum", MibelixProcs.ConvHbci2DateString(rsDaten.GetValue("AusfDatum")));
                    
                    AddGridRow(grdDetails, "Gläubiger-ID", rsDaten.GetValue("GläubigerID"));
                    string datStr, zaehl;
                    string mref = clsSepa.GetMandatsRef(rsDaten.GetValue("MandatsRef"), out datStr, out zaehl);
                    AddGridRow(grdDetails, "Mandatsref", mref);
                    AddGridRow(grdDetails, "Ausstellungsdatum", datStr);
                    AddGridRow(grdDetails, "Sequenz", zaehl);

                }

                if (rsDaten.GetValue("AuftragsID") != "") {
                    AddGridRow(grdDetails, "AuftragsID", rsDaten.GetValue("AuftragsID"));
                }


                // The category row is only added when the ID lookup finds an entry whose ID is not
                // 0.
                cs = User.Kategorien.ItemById(rsDaten.GetLong("KategorieID"));
                if( cs != null && cs.ID != 0 )
                {
                    AddGridRow(grdDetails, "Kategorie", cs.Name);
                }


                ((MibelixGridBase)grdDetails).SetItemSource(false);
            }
            catch (Exception ex)
            {
                // Any exception ends the fill early, and its message is shown with the method name
                // as the title. Rows added before the failure stay in the grid.
                MessageBox.Show(ex.Message, "GridFillAuftrDetails");
            }
        }

        public static void AddGridRow(MibelixDataGrid grid, string text1, string text2)
        {
            // The current row count is the index of the new row. For example, with 3 rows the
            // label and value go into row 3 after Rows grows to 4. Callers therefore get rows in
            // the order they call this method.
            int cnt = ((MibelixGridBase)grid).Rows;
            ((MibelixGridBase)grid).Rows = cnt + 1;

            ((MibelixGridBase)grid).SetText(cnt, 0, text1);
            ((MibelixGridBase)grid).SetText(cnt, 1, text2);
        }

        /// <summary>
        /// Bestand aller Daueraufträge, Terminüberweisungen, Lastschriften und Wertpapierumsätze
        /// in ein Datengitter (Grid) füllen.
        /// </summary>
        /// <param name="grd">Das Datengitter</param>
        /// <param name="GrundTyp">Auswahl der Bestandstypen; 0 für alle Bestände</param>
        /// <param name="KontoID">falls die Bestände nur eines Kontos gewünscht werden;
        /// -1 für das aktive Konto (User.AktivKontoId), 0 für alle Konten</param>

        /// <returns>Summe der Beträge</returns>
        public static double GridFillBestandStart(MibelixDataGrid grd, int GrundTyp = 0, int KontoID = -1)
        {
            // A fresh RecordSet takes the by-ref slot, and the method does not keep it. With Typ 0
            // and ID 0, the query is not narrowed to one Typ and no row is reselected. AddToGrid
            // stays false, so the grid is reinitialised.
            RecordSet rsTemp = new RecordSet();
            return GridFillBestand(grd, ref rsTemp, GrundTyp,0,0, KontoID);
        }

        /// <summary>
        /// Builds the Bestand query from GrundTyp, Typ and KontoID and opens it into the caller's
        /// rsTemp, which is left open. It then appends one row per record and returns the sum of
        /// the amounts. If anything throws, it shows a message box and returns 0.
        /// </summary>
        public static double GridFillBestand(MibelixDataGrid grd, ref RecordSet rsTemp, int GrundTyp = 0,
                                        int Typ = 0, int ID = 0, int KontoID = -1, bool AddToGrid = false)
        {
            int cnt;
            string tmp = "";
            double dblBetrag = 0;

            try
            {
                // -1 means the active account. 0 passes through unchanged and means all accounts.
                if (KontoID == -1)
                {
                    KontoID = User.AktivKontoId;
                }

                // Three query shapes. With no GrundTyp and no Typ, all records for the account (or
                // the whole table) are selected. With GrundTyp only, a group of Typ values is
                // selected. With a Typ, exactly that Typ is selected. Only the GrundTyp branch
                // adds "KontoID > 0" when all accounts are requested.
                if (GrundTyp == 0 && Typ == 0) {
                    if (KontoID == 0)
                        tmp = "select * FROM Bestand";
                    else
                        tmp = "select * FROM Bestand where KontoID = " + KontoID.ToString();
                }
                else if (Typ == 0) {

                    // Each GrundTyp selects a fixed set of Typ values, and some sets overlap (6
                    // includes 1, 8 and 12). For example, GrundTyp 2 with KontoID 7 gives "select
                    // * FROM Bestand where (KontoID = 7) AND (Typ = 2 OR Typ = 9)". A GrundTyp not
                    // listed here leaves tmp empty, so only the account condition applies.
                    if (GrundTyp == 1)
                        tmp = " AND (Typ = 1 OR Typ = 8 OR Typ = 12)";
                    else if (GrundTyp == 2)
                        tmp = " AND (Typ = 2 OR Typ = 9)";
                    else if (GrundTyp == 16)
                        tmp = " AND (Typ = 16 OR Typ = 17)";
                    else if (GrundTyp == 32)
                        tmp = " AND Typ >= 32";
                    else if (GrundTyp == 6)
                        tmp = " AND (Typ = 6 OR Typ = 12 OR Typ = 1 OR Typ = 8)";
                    else if (GrundTyp == 4)
                        tmp = " AND (Typ = 0 OR Typ = 4 OR Typ = 13 OR Typ = 2 OR Typ = 9)";
                    else if (GrundTyp == 5)
                        tmp = " AND (Typ = 5 OR Typ = 14 OR Typ = 7 OR Typ = 15 OR Typ = 16 OR Typ = 17)";

                    if( KontoID == 0 )
                        tmp = "select * FROM Bestand where (KontoID > 0)" + tmp;
                    else
                        tmp = "select * FROM Bestand where (KontoID = " + KontoID.ToString() + ")" + tmp;

                } else {
                    if( KontoID == 0 )
                        tmp = "select * FROM Bestand where Typ = " + Typ.ToString();
                    else
                        tmp = "select * FROM Bestand where (KontoID = " + KontoID.ToString() + ") AND Typ = " + Typ.ToString();
                }

                // State() == 1 is treated as open. An open recordset is closed first, so the same
                // by-ref object can be reused across calls.
                if (rsTemp.State() == 1)
                    rsTemp.Close();
                rsTemp.Open(tmp, User.Db);

                // zurücksetzen
                if (!AddToGrid)
                {
                    // Chooses the grid layout from GrundTyp: 2 and 4 use Bestand2, 1 and 6 use
                    // Bestand1, and all others use Bestand3. When AddToGrid is true this block is
                    // skipped, so rows that a caller such as GridFillLast has already written stay
                    // in place.
                    switch (GrundTyp)
                    {
                        case 2:
                        case 4:
                            grd.Init(MibelixGridBase.eModus.Bestand2);
                            break;
                        case 1:
                        case 6:
                            grd.Init(MibelixGridBase.eModus.Bestand1);
                            break;
                        default:
                            grd.Init(MibelixGridBase.eModus.Bestand3);
                            break;
                    }

                    ((MibelixGridBase)grd).Clear();
                    ((MibelixGridBase)grd).Rows = 0;
                }

                if (!rsTemp.EOF)
                {
                    rsTemp.MoveFirst();

                    // Counting starts at the existing row count, so appended records follow any
                    // rows already in the grid.
                    cnt = ((MibelixGridBase)grd).Rows;

                    while (!rsTemp.EOF)
                    {
                        ((MibelixGridBase)grd).Rows = cnt + 1;

                        ((MibelixGridBase)grd).SetText(cnt, COL_BE_KAT, User.Kategorien.NameByID(rsTemp.GetLong("Kategorie")));
                        ((MibelixGridBase)grd).SetText(cnt, COL_BE_KTO, rsTemp.GetValue("EmpfKonto"));
                        ((MibelixGridBase)grd).SetText(cnt, COL_BE_NAM, clsDb.DbSplitWert(rsTemp.GetValue("Name"), 1));
                        ((MibelixGridBase)grd).SetText(cnt, COL_BE_WHR, rsTemp.GetValue("Währung"));
                        ((MibelixGridBase)grd).SetText(cnt, COL_BE_BET, MibelixProcs.FormatBetragOut(rsTemp.GetValue("Betrag")));
                        // The running total adds the parsed value of the raw Betrag field, not the
                        // formatted cell text. For example, records of 10.00 and -2.50 add up to
                        // 7.5.
                        dblBetrag += MibelixProcs.BetragWert(rsTemp.GetValue("Betrag"));

                        ((MibelixGridBase)grd).SetRowData(cnt, rsTemp.GetLong("ID"));


                        // Typ 1, 6, 8 and 12 show the first date, the next due date from
                        // DAFirstTermin and the turnus text. Typ 2, 4, 9 and 13 show the execution
                        // date and "einmalig". Typ 48 leaves those columns empty. Every other Typ
                        // shows the execution date and, for a nonzero Turnus, the turnus text.
                        switch (rsTemp.GetLong("Typ"))
                        {
                            case 1:
                            case 6:
                            case 8:
                            case 12:
                                ((MibelixGridBase)grd).SetText(cnt, COL_BE_AUS, rsTemp.GetValue("Erstmals"));

                                ((MibelixGridBase)grd).SetText(cnt, COL_BE_NXT, MibelixProcs.ConvDate2Hbci(DAFirstTermin(rsTemp)));
                                ((MibelixGridBase)grd).SetText(cnt, COL_BE_TUR, clsHbSubs.HbDATurnusText(rsTemp.GetValue("ZeitEinheit"), rsTemp.GetLong("Turnus")));

                                break;
                            case 2:
                            case 4:
                            case 9:
                            case 13:
                                ((MibelixGridBase)grd).SetText(cnt, COL_BE_AUS, rsTemp.GetValue("AusfDatum"));
                                ((MibelixGridBase)grd).SetText(cnt, COL_BE_TUR, "einmalig");
                                break;
                            case 48:
                                break;

                            default:
                                tmp = "";
                                tmp = rsTemp.GetValue("AusfDatum");
                                ((MibelixGridBase)grd).SetText(cnt, COL_BE_AUS,  tmp);
                                if (rsTemp.GetLong("Turnus") == 0)
                                    ((MibelixGridBase)grd).SetText(cnt, COL_BE_TUR, "einmalig");
                                else
                                    ((MibelixGridBase)grd).SetText(cnt, COL_BE_TUR, clsHbSubs.HbDATurnusText(rsTemp.GetValue("ZeitEinheit"), rsTemp.GetLong("Turnus")));
                                break;
                        }

                        // Status labels for the list. Any status not listed here (for example 5)
                        // leaves the status cell empty.
                        switch (rsTemp.GetLong("Status"))
                        {
                            case 0:
                                ((MibelixGridBase)grd).SetText(cnt, COL_BE_STA, "aktuell");
                                break;
                            case 1:
                                ((MibelixGridBase)grd).SetText(cnt, COL_BE_STA, "neu");
                                break;
                            case 2:
                                ((MibelixGridBase)grd).SetText(cnt, COL_BE_STA, "geändert");
                                break;
                            case 3:
                                ((MibelixGridBase)grd).SetText(cnt, COL_BE_STA, "gelöscht");
                                break;
                            case 4:
                                ((MibelixGridBase)grd).SetText(cnt, COL_BE_STA, "erledigt");
                                break;
                            case 8:
                                ((MibelixGridBase)grd).SetText(cnt, COL_BE_STA, "manuell");
                                break;
                        }

                        rsTemp.MoveNext();
                        cnt++;
                    }
                }

                ((MibelixGridBase)grd).SetItemSource(false);

                // A positive ID reselects the row whose row data matches it, for example after a
                // refill following an edit.
                if (ID > 0)
                {
                    ((MibelixGridBase)grd).SelectRowWithID(ID);
                }

                // On success the total covers every record in the query, whether or not it was
                // appended to existing rows.
                return (dblBetrag);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "GridFillBestand");
            }
            // Reached only through the catch block, so a failed fill returns 0. Callers cannot
            // tell that apart from an empty result.
            return (0);
        }


        public static void GridFillBestandDetails(MibelixDataGrid grdDetails, RecordSet rsDetails)
        {
            string auftragsart = "";
            string satzZusatz = "";
            string ausfDat = "";

            // Init runs before the EOF check, so an empty recordset still leaves a reset vertical
            // grid.
            grdDetails.Init(MibelixGridBase.eModus.GridVertikal);

            if (rsDetails.EOF)
            {
                ((MibelixGridBase)grdDetails).SetItemSource(false);
                return;
            }
            string kennung = rsDetails.GetValue("Kennung");
            // Only HIDAB and HITUB set the order type, the word ending and the execution text. Any
            // other Kennung leaves all three empty, and the rows below show blank values.
            switch (kennung)
            {
                case "HIDAB":
                    auftragsart = "Dauerauftrag";
                    // satzZusatz completes the word "Diese" to match the noun. For example,
                    // "Diese" + "r " + "Dauerauftrag" gives "Dieser Dauerauftrag". For HITUB, a
                    // single space gives "Diese Terminüberweisung".
                    satzZusatz = "r ";
                    // The execution text combines the first date with the turnus description, for
                    // example "ab " followed by the converted Erstmals date and the text from
                    // HbDATurnusText.
                    ausfDat = "ab " + MibelixProcs.ConvHbci2DateString(rsDetails.GetValue("Erstmals")) + " " + clsHbSubs.HbDATurnusText(rsDetails.GetValue("ZeitEinheit"), rsDetails.GetLong("Turnus"));

                    break;
                case "HITUB":
                    satzZusatz = " ";
                    auftragsart = "Terminüberweisung";
                    ausfDat = MibelixProcs.ConvHbci2DateString(rsDetails.GetValue("AusfDatum"));

                    break;
            }

            ((MibelixGridBase)grdDetails).Clear();
            ((MibelixGridBase)grdDetails).Rows = 0;

            AddGridRow(grdDetails, "Kategorie", User.Kategorien.NameByID(rsDetails.GetLong("Kategorie")));

            AddGridRow(grdDetails, "Auftragsart", auftragsart);
            AddGridRow(grdDetails, "ausführen", ausfDat);

            // The end date and next execution rows are only added for HIDAB. An empty
            // LetztmalsAusführen field is shown as "unbegrenzt".
            if (kennung == "HIDAB")
            {
                if (rsDetails.GetValue("LetztmalsAusführen") == "")
                    AddGridRow(grdDetails, "Enddatum", "unbegrenzt");
                else
                    AddGridRow(grdDetails, "Enddatum", MibelixProcs.ConvHbci2DateString(rsDetails.GetValue("Letztmals")));

                AddGridRow(grdDetails, "nächste Ausführung", MibelixProcs.ConvHbci2DateString(rsDetails.GetValue("AusfDatum")));
            }

            // ausfDat is reused here to hold the tab-free name, and later the hint text.
            ausfDat = rsDetails.GetValue("Name").Replace('\t', ' ');

            AddGridRow(grdDetails, "Name", ausfDat);
            AddGridRow(grdDetails, "Kontonummer", rsDetails.GetValue("EmpfKonto"));
            AddGridRow(grdDetails, "Bankleitzahl", rsDetails.GetValue("EmpfBLZ"));
            // The row label includes the currency, for example "Betrag (EUR)", so the value cell
            // only holds the formatted amount.
            AddGridRow(grdDetails, "Betrag (" + rsDetails.GetValue("Währung") + ")",	 MibelixProcs.FormatBetragOut(rsDetails.GetValue("Betrag")));

            AddGridRow(grdDetails, "Auftrags-ID", rsDetails.GetValue("AuftragsID").Trim());

            string sVwz = rsDetails.GetValue("Vwz").Replace('\t', ' ');

            AddGridRow(grdDetails, "Verwendungszweck", sVwz );

            int stat = rsDetails.GetLong("Status");

            // Hints only appear for status values above 0. Each listed status builds a sentence
            // from the word ending and the order type, and status 8 gets a longer text about
            // manual execution.
            if (stat > 0)
            {
                switch (stat)
                {
                    case 1:
                        ausfDat = "Diese" + satzZusatz + auftragsart + " wurde neu angelegt.";
                        break;
                    case 2:
                        ausfDat = "Diese" + satzZusatz + auftragsart + " wurde geändert.";
                        break;
                    case 3:
                        ausfDat = "Diese" + satzZusatz + auftragsart + " wurde gelöscht.";
                        break;
                    case 4:
                        ausfDat = "Diese" + satzZusatz + auftragsart + " wurde ausgeführt.";
                        break;
                    case 8:
                        ausfDat = "Manuelle Ausführung durch BanCo. (Diese" + satzZusatz + auftragsart + " wird bei Fälligkeit automatisch der Auftragsliste als Überweisung hinzugefügt.)";
                        break;
                }

                AddGridRow(grdDetails, "Hinweis", ausfDat);

                // A second hint appears for statuses below 8 when AuftragsID is blank or
                // whitespace, that is, a record that has no bank-side order ID yet.
                if (stat < 8 && string.IsNullOrWhiteSpace(rsDetails.GetValue("AuftragsID")))
                    AddGridRow(grdDetails, "Hinweis", "Sie müssen den Bestand neu holen, bevor Sie diesen Auftrag ändern oder wieder löschen können.");
            }

            ((MibelixGridBase)grdDetails).SetItemSource(false);
        }

        /// <summary>
        /// Works out the next due date of a recurring order from its execution date, execution day,
        /// first date, turnus unit, turnus length and last booking date. If the start date is
        /// already in the past, it moves forward in whole turnus steps until it reaches the
        /// reference day.
        /// </summary>
        public static DateTime DAFirstTermin(RecordSet rs)
        {
            DateTime erstmalsDt;
            string ausfDatum;
            int ausfTag;
            int datumTag;
            string turnusEinheit;
            string bestandErstmals;
            int turnusDauer;
            // Buchungsdatum is only used later, when it has exactly 8 characters, to move the
            // reference day past the last booking.
            string buchDatum = rs.GetValue("Buchungsdatum");

            ausfTag = rs.GetLong("AusfTag");
            turnusEinheit = rs.GetValue("ZeitEinheit").Trim();
            bestandErstmals = rs.GetValue("Erstmals");
            turnusDauer = rs.GetLong("Turnus");

            ausfDatum = rs.GetValue("AusfDatum");
            // The stored date is taken as yyyyMMdd, so characters 6–7 give the day. For example,
            // "20240115" gives day 15. Without an 8-character date, the stored execution day
            // stands in.
            if (ausfDatum.Length == 8)
            {
                datumTag = MibelixProcs.StringToInt(ausfDatum.Substring(6, 2));
            }
            else
            {
                datumTag = ausfTag;
            }

            // An empty execution date, or one that sorts before the literal 19990101, falls back
            // to the first date. For monthly orders with a valid execution day from 1 to 31, a
            // date whose day differs from that execution day also falls back to the first date.
            if (ausfDatum == "" || ausfDatum.CompareTo("19990101") < 0)
            {
                ausfDatum = bestandErstmals;
            }
            else
            if (turnusEinheit == "M")
            {
                if (ausfTag > 0 && ausfTag < 32)
                {
                    if (ausfTag != datumTag)
                        ausfDatum = bestandErstmals;
                }
            }

            // The day is read again, because the fallback above may have replaced the date string.
            if (ausfDatum.Length == 8)
            {
                datumTag = MibelixProcs.StringToInt(ausfDatum.Substring(6, 2));
            }

            // For monthly orders, the day part of the date string is replaced by the stored
            // execution day. For example, "20240115" with execution day 3 becomes "20240103". This
            // only happens when both day values are from 1 to 31.
            if (turnusEinheit == "M")
            {
                if (datumTag > 0 && datumTag < 32)
                {
                    if (ausfTag > 0 && ausfTag < 32)
                    {
                        if (datumTag != ausfTag)
                            ausfDatum = MibelixProcs.Left(ausfDatum, 6) + ausfTag.ToString().PadLeft(2, '0');
                    }
                }
            }

            DateTime ausfDt = MibelixProcs.ConvHbci2Date(ausfDatum);
            DateTime today = DateTime.Today;

            // The reference day is the later of today and the day after the last booking. For
            // example, a booking dated tomorrow moves the reference to the day after tomorrow.
            if (buchDatum.Length == 8)
            {
                DateTime buchDt = MibelixProcs.ConvHbci2Date(buchDatum);
                DateTime buchDt1 = buchDt.AddDays(1.0);
                if( buchDt1 < today )
                {
                    buchDt1 = today;
                }

                today = buchDt1;
            }

            // Dates on or after the reference day are returned unchanged. Earlier dates move
            // forward: monthly orders by Turnus months at a time, and any other unit by 7 days at
            // a time, whatever the Turnus value. A monthly order with Turnus 0 or less is not
            // moved.
            if (ausfDt < today)
            {
                if (turnusEinheit == "M")
                {
                    if (turnusDauer > 0)
                    {
                        do
                        {
                            ausfDt = ausfDt.AddMonths(turnusDauer);

                            // AddMonths clips to the end of a shorter month, and this check
                            // restores the wanted day. For example, with execution day 31, a step
                            // from day 31 into a 30-day month gives 30. The next step into a
                            // 31-day month gives 30 again, and because 31 fits that month it is
                            // set back to 31.
                            if (ausfDt.Day >= 28 && ausfTag >= 28 && ausfTag < 32)
                            {
                                if (ausfTag > ausfDt.Day
                                    && ausfTag <= System.DateTime.DaysInMonth(ausfDt.Year, ausfDt.Month))
                                {
                                    ausfDt = new System.DateTime(ausfDt.Year, ausfDt.Month, ausfTag);
                                }
                            }

                        } while (ausfDt < today);
                    }
                }
                else
                {
                    // The weekly step repeats until the date is no longer before the reference
                    // day.
                    do
                    {
                        ausfDt = ausfDt.AddDays(7.0);

                    } while (ausfDt < today);
                }
            }
            erstmalsDt = ausfDt;

            return erstmalsDt;
        }

        #region Details Umsatz

        /// <summary>
        /// Details eines übergebenen Umsatzes/Wertpapierumsatzes in ein Datengitter (Grid) füllen (es werden alle Felder angezeigt)
        /// </summary>
        /// <param name="grdDetails">Das Datengitter für die Details des Umsatzes</param>
        /// <param name="rsUms">Der Umsatz-Recordset</param>
        /// <param name="Offene">Offene Umsätze anzeigen?</param>
        /// <param name="Alle">Alle Felder anzeigen?</param>
        public static void GridFillUmsDetails(MibelixDataGrid grdDetails, RecordSet rsUms, bool Offene, bool Alle = false)
        {
            // redHide is only set when UmsDoHide returns true and the booking date compares lower
            // as a string than the returned cutoff. The block of detail rows is then replaced with
            // UMS_HIDE_TEXT.
            bool redHide = false;
            bool bEigenesKonto;
            string sDoHide;
            int Id;
            mibelixKontoTyp kontoTyp = mibelixKontoTyp.unbekannt;

            try
            {
                // für KontoTyp zwei Möglichkeiten: Das Konto ist als aktiv gespeichert oder nicht
                // bei einem gelöschten Konto bleibt der KontoTyp unbekannt

                if (clsHbSubs.UmsDoHide(out sDoHide))
                {
                    // veraltete Umsätze unkenntlich machen
                    if (string.Compare(rsUms.GetValue("Buchungsdatum"), sDoHide) < 0)
                        redHide = true;
                    else
                        redHide = false;
                }

                Id = rsUms.GetLong("KontoID");
                // bEigenesKonto is the SaldoZeigenA right for this account. It controls whether
                // the balance-before and balance-after rows appear.
                bEigenesKonto = Mibelix.Banco.Option.BralaLia.Rechte.HasRight(Mibelix.Banco.Option.BralaLia.mibelixRights.SaldoZeigenA, Id);

                string sTemp, buchText;

                // A null lookup leaves kontoTyp as unbekannt, so the non-special branches below
                // are used. In the full view the account shows as "<inaktives Konto>".
                KontoDaten usKonto = User.Konten.ItemByID( Id );

                if( usKonto != null )
                    kontoTyp = usKonto.KontoTyp;

                grdDetails.Init(MibelixGridBase.eModus.GridVertikal);
                ((MibelixGridBase)grdDetails).Clear();

                // sKtoNr is the counterparty account stored on the transaction, not the user's own
                // account number.
                string sKtoNr = rsUms.GetValue("KontoNummer");

                // Datengitter füllen

                if (Alle)
                {
                    if (usKonto == null)
                    {
                        // Konto in User-Konten-Liste gelöscht
                        AddGridRow(grdDetails, "Konto", "<inaktives Konto>");
                    }
                    else
                    {
                        AddGridRow(grdDetails, "Konto", usKonto.KontoName);
                    }

                    AddGridRow(grdDetails, "Buchungsdatum", MibelixProcs.ConvHbci2DateString(rsUms.GetValue("Buchungsdatum")));

                    AddGridRow(grdDetails, "Wertstellungsdatum", MibelixProcs.ConvHbci2DateString(rsUms.GetValue("WertstellungsDatum")));

                    // With redHide, the notice framed by two empty rows replaces amount, name,
                    // counterparty account, purpose, note, category, cost centre, file and tax
                    // rows. Buchungstext and every row after it still appear.
                    if (redHide)
                    {
                        AddGridRow(grdDetails, "", "");
                        AddGridRow(grdDetails, "Basis-Version", UMS_HIDE_TEXT);
                        AddGridRow(grdDetails, "", "");

                    }
                    else
                    {
                        sTemp = rsUms.GetValue("Währung");

                        // A transaction without a stored currency is labelled as EUR.
                        if (sTemp == "") sTemp = "EUR";

                        AddGridRow(grdDetails, "Betrag in " + sTemp, MibelixProcs.FormatBetragOut(rsUms.GetValue("Betrag")));

                        AddGridRow(grdDetails, "Name", rsUms.GetValue("Name").Replace('\t', ' '));

                        // The special account type that the comparison excludes shows no
                        // counterparty account and no purpose rows. Its fee and net rows are added
                        // further down instead.
                        if (kontoTyp != mibelixKontoTyp.PayPal)
                        {
                            if (clsSepa.IsIBAN(sKtoNr)) {
                                AddGridRow(grdDetails, "IBAN", clsSepa.FormatIBAN(sKtoNr));
                                AddGridRow(grdDetails, "BIC", rsUms.GetValue("BLZ_Konto"));
                            } else {
                                AddGridRow(grdDetails, "Kontonummer", sKtoNr);
                                AddGridRow(grdDetails, "BLZ", rsUms.GetValue("BLZ_Konto"));
                            }

                            // The purpose text is split on tabs, and empty parts are skipped. Only
                            // the first non-empty part carries the "Verwendungszweck" label. For
                            // example, "A\t\tB" gives the rows "Verwendungszweck | A" and " | B".
                            bool cond = true;
                            string[] strings = rsUms.GetValue("Vwz").Split('\t');
                            for (int i = 0; i < strings.Length; i++)
                            {
                                buchText = "";
                                buchText = strings[i];

                                if (buchText != "")
                                {
                                    if (cond)
                                    {
                                        AddGridRow(grdDetails, "Verwendungszweck", buchText);
                                        cond = false;
                                    }
                                    else
                                    {
                                        AddGridRow(grdDetails, "", buchText);
                                    }
                                }
                            }
                        }

                        AddGridRow(grdDetails, "Notiz", rsUms.GetValue("Notiz"));

                        AddGridRow(grdDetails, "Kategorie", User.Kategorien.NameByID(rsUms.GetLong("Kategorie")));

                        AddGridRow(grdDetails, "Kostenstelle", User.Kostenstellen.NameById(rsUms.GetLong("Kostenstelle")));

                        if (!string.IsNullOrWhiteSpace(rsUms.GetValue("Datei")))
                        {
                            // A stored path that is not rooted is resolved against
                            // clsUms.UmsRootPath, so the displayed value is a full path.
                            string path = rsUms.GetValue("Datei");
                            // falls relativer Pfad gespeichert worden ist, Vollen Pfad daraus erzeugen
                            if (!System.IO.Path.IsPathRooted(path))
                                path = BralaLia.GetFullPath(clsUms.UmsRootPath, path);

                            AddGridRow(grdDetails, "Datei / Dokument", path);
                        }

                        // Only the value 1 counts as tax-relevant. Any other value, including 0,
                        // shows "nein".
                        if (rsUms.GetLong("Steuer") == 1)
                            AddGridRow(grdDetails, "Steuer-Relevant", "ja");
                        else
                            AddGridRow(grdDetails, "Steuer-Relevant", "nein");


                    }
                }




                // Buchungstext and everything after it appear whether Alle is set or not. Without
                // Alle, the grid only holds these rows and the booking ID.
                AddGridRow(grdDetails, "Buchungstext", rsUms.GetValue("Buchungstext"));

                if (bEigenesKonto)
                {
                    AddGridRow(grdDetails, "Saldo davor", MibelixProcs.FormatBetragOut(rsUms.GetValue("SaldoVor")));
                    AddGridRow(grdDetails, "Saldo danach", MibelixProcs.FormatBetragOut(rsUms.GetValue("SaldoNach")));
                }

                // For the special account type, the transaction code comes from Primanota, and the
                // timestamp is made by joining Referenz and BankReferenz with no separator and
                // trimming the result.
                if (kontoTyp == mibelixKontoTyp.PayPal)
                {
                    AddGridRow(grdDetails, "Gebühr", MibelixProcs.FormatBetragOut(rsUms.GetValue("Gebuehr")));
                    AddGridRow(grdDetails, "Netto-Betrag", MibelixProcs.FormatBetragOut(rsUms.GetValue("Netto")));
                    AddGridRow(grdDetails, "Transaktionscode", rsUms.GetValue("Primanota"));
                    AddGridRow(grdDetails, "TimeStamp", (rsUms.GetValue("Referenz") + rsUms.GetValue("BankReferenz")).Trim());

                }
                else
                {
                    AddGridRow(grdDetails, "Primanota", rsUms.GetValue("Primanota"));
                    // Customer and bank references are joined as "Referenz / BankReferenz". The
                    // slash appears even when both parts are empty.
                    AddGridRow(grdDetails, "Kunden-Referenz", rsUms.GetValue("Referenz") + " / " + rsUms.GetValue("BankReferenz"));

                    AddGridRow(grdDetails, "Referenz (EndToEndID)", rsUms.GetValue("EndToEndId"));

                    AddGridRow(grdDetails, "Buchungsschlüssel", rsUms.GetValue("BuchungsSchlüssel"));
                    // Produces text such as "Auszug 3  Seite 2", with two spaces before "Seite",
                    // from the statement and page numbers.
                    AddGridRow(grdDetails, "Auszug", "Auszug " + rsUms.GetLong("AuszugNummer").ToString() + "  Seite " + rsUms.GetLong("SeitenNummer").ToString());
                    AddGridRow(grdDetails, "GV-Code", rsUms.GetValue("GVCode"));

                    AddGridRow(grdDetails, "Mandatsreferenz", rsUms.GetValue("MandatsRef"));
                    AddGridRow(grdDetails, "Gläubiger-ID", rsUms.GetValue("GläubigerID"));
                }

                AddGridRow(grdDetails, "Interne Buchungs-ID", rsUms.GetValue("BuchungsID"));
                ((MibelixGridBase)grdDetails).SetItemSource(false);
            }
            catch (Exception ex)
            {
                // An exception aborts the fill, and its message is shown with the method name as
                // the title. Rows written before the failure stay in the grid.
                MessageBox.Show(ex.Message.ToString(), "GridFillUmsDetails");
            }

        }


        /// <summary>
        /// Offene Lastschriftaufträge des aktiven Kontos und den zugehörigen Bestand in ein Datengitter (Grid) füllen.
        /// </summary>
        /// <param name="grd">Das Datengitter</param>
        public static void GridFillLast(MibelixDataGrid grd )
        {
            string sQuery;
            int Rows = 0;

            // Selects Typ 0 orders of the active account that carry one of four Kennung values.
            // These open orders make up the first part of the list.
            sQuery = "SELECT * FROM Aufträge WHERE Typ = 0" +
                   " AND (Kennung = 'HKDSE' OR Kennung = 'HKBSE' OR Kennung = 'HKDSC' OR Kennung = 'HKDDE') AND KontoID = " + User.AktivKontoId.ToString();

            RecordSet rsTemp = new RecordSet(sQuery, User.Db);

            // Bestand3 is the layout GridFillBestand picks for GrundTyp 5, so the Bestand rows
            // appended below use the same columns.
            grd.Init(MibelixGridBase.eModus.Bestand3);

            if (!rsTemp.EOF)
            {
                rsTemp.MoveFirst();

                while (!rsTemp.EOF)
                {
                    ((MibelixGridBase)grd).Rows = Rows + 1;

                    ((MibelixGridBase)grd).SetText(Rows, COL_BE_KAT, User.Kategorien.NameByID(rsTemp.GetLong ("KategorieID")));
                    ((MibelixGridBase)grd).SetText(Rows, COL_BE_KTO, rsTemp.GetValue("EmpfKonto"));
                    ((MibelixGridBase)grd).SetText(Rows, COL_BE_NAM, clsDb.DbSplitWert(rsTemp.GetValue("Name"), 1));

                    ((MibelixGridBase)grd).SetText(Rows, COL_BE_BET, MibelixProcs.FormatBetragOut(rsTemp.GetValue("Betrag")));
                    ((MibelixGridBase)grd).SetText(Rows, COL_BE_AUS, "offener Auftrag");
                    ((MibelixGridBase)grd).SetText(Rows, COL_BE_WHR, rsTemp.GetValue("Währung"));

                    ((MibelixGridBase)grd).SetRowData(Rows, -rsTemp.GetLong("ID"));

                    // The row data holds the negated order ID, while the Bestand rows appended
                    // later hold positive IDs, so a handler can tell the two tables apart by the
                    // sign. Status 0, 1 and 3 get labels, and any other value leaves the cell
                    // blank.
                    switch( rsTemp.GetLong("Status") ) {
                    case 0:
                        ((MibelixGridBase)grd).SetText(Rows, COL_BE_STA, "offen");
                        break;
                    case 1:
                        ((MibelixGridBase)grd).SetText(Rows, COL_BE_STA, "zurückgestellt");
                        break;
                    case 3:
                        ((MibelixGridBase)grd).SetText(Rows, COL_BE_STA, "Fehler");
                        break;
                    }

                    Rows++;
                    rsTemp.MoveNext();
                }
            }

            // Bestand hinzufügen
            RecordSet rsDummy = new RecordSet();
            // Appends Bestand records of GrundTyp 5 for the active account. AddToGrid set to true
            // keeps the open-order rows. The returned sum is discarded, and the temporary
            // recordset is closed afterwards.
            GridFillBestand(grd, ref rsDummy, 5,0,0, -1, true);
            rsDummy.Close();
            rsDummy = null;

            ((MibelixGridBase)grd).SetItemSource(false);
        }

        /// <summary>
        /// Selects Bestand records of the given Typ, either for the active account or for all
        /// accounts. Typ 48 goes to the approved-recipients list and every other Typ to the
        /// planning list, which never marks records as shown. It returns true when at least one row
        /// was added.
        /// </summary>
        public static bool GridFillPlanung(MibelixDataGrid grdDaten, RecordSet rsTemp, int Typ,
                                             bool bOffene = false, bool bFaellige= false, bool bErledigte = false, bool bAlleKonten = false)
        {
            int cnt = 0;
            string tmp;
            string	vorlage = "Typ = " + Typ.ToString();

            if ( bAlleKonten  )
                tmp = "select * FROM Bestand where " + vorlage;
            else
                tmp = "select * FROM Bestand where (KontoID = " + User.AktivKontoId.ToString() + ") AND " + vorlage;

            // The caller's recordset is closed if open and then reopened with the new query, so it
            // is left open for the caller.
            if (rsTemp.State() == 1)
                rsTemp.Close();
            rsTemp.Open(tmp, User.Db);

            if (Typ == 48)
            {
                cnt = pGridFillLegitimierteEmpf(grdDaten, rsTemp);

            } else {
                cnt = pGridFillPlanung(grdDaten, rsTemp, Typ,
                                       bOffene, bFaellige, bErledigte, false);
            }

            return cnt > 0;
        }

        /// <summary>
        /// Liste aller Terminüberweisungen bzw. Daueraufträge in ein Datengitter (Grid) füllen.
        /// </summary>
        /// <param name="grdDaten">Das Datengitter</param>
        /// <param name="rsTemp">Der abzuarbeitende Bestand-Recordset</param>
        /// <param name="bOffene">Offene Daueraufträge und Termine anzeigen (Noch nicht ausgeführte und innerhalb des Turnus auszuführende)</param>
        /// <param name="bFaellige">Faellige Daueraufträge und Termine anzeigen (Noch nicht ausgeführte und überfällige)</param>
        /// <param name="bErledigte">Erledigte Daueraufträge und Termine anzeigen</param>
        /// <param name="bMarkFaelligAsShown">Einträge als vorgemerkt kennzeichnen?</param>
        /// <returns>Anzahl der angezeigten Einträge</returns>
        private static int pGridFillPlanung(MibelixDataGrid grdDaten, RecordSet rsTemp, int Typ,
                                             bool bOffene = false, bool bFaellige= false, bool bErledigte = false,
                                             bool bMarkFaelligAsShown = false)
        {
            string tmp;
            bool bAnzeigen;
            int cnt = 0;

            try
            {
                ((MibelixGridBase)grdDaten).Clear();

                // Typ 41 uses the Terminplaner2 layout, and Typ 32 and 40 use Terminplaner1. Any
                // other Typ keeps whatever layout the grid already has.
                switch (Typ)
                {
                    case 41:
                        grdDaten.Init(MibelixGridBase.eModus.Terminplaner2);
                        break;
                    case 32:
                    case 40:
                        grdDaten.Init(MibelixGridBase.eModus.Terminplaner1);
                        break;
                }
                ((MibelixGridBase)grdDaten).Images = Global.Images;

                int Rows = 0;

                if (rsTemp.State() == 1)
                {
                    // The recordset counts as non-empty when it is not at both BOF and EOF.
                    if (!rsTemp.BOF || !rsTemp.EOF)
                    {
                        rsTemp.MoveFirst();

                        Rows = ((MibelixGridBase)grdDaten).Rows;

                        while (!rsTemp.EOF)
                        {
                            tmp = "";

                            // Typ 48 records leave the date empty, so they pass through the
                            // empty-date branches of the filter.
                            if (rsTemp.GetLong("Typ") != 48)
                                tmp = rsTemp.GetValue("AusfDatum");

                            System.DateTime ausfDt = MibelixProcs.ConvHbci2Date(tmp);
                            bAnzeigen = false;

                            // Filter precedence is due, then done, then open, and with no flag
                            // every record is shown. Due: an empty date needs Status 16, and a
                            // past date needs a status other than 4. Done: status 4. Open: an
                            // empty date or Turnus 0 needs a status other than 4. Otherwise the
                            // date must be today or later.
                            if (bFaellige)
                            {
                                if (tmp == "")
                                {
                                    if (rsTemp.GetLong("Status") == 16)
                                        bAnzeigen = true;
                                } else
                                if (ausfDt < DateTime.Today)
                                {
                                    if (rsTemp.GetLong("Status") != 4)
                                        bAnzeigen = true;
                                }

                            } else if (bErledigte)
                            {
                                if (rsTemp.GetLong("Status") == 4)
                                    bAnzeigen = true;
                            } else if (bOffene)
                            {
                                // bOffene: Daueraufträge und Termine anzeigen
                                if (tmp == "" | rsTemp.GetLong("Turnus") == 0)
                                {
                                    if (rsTemp.GetLong("Status") != 4)
                                        bAnzeigen = true;
                                }
                                else if (ausfDt >= DateTime.Today)
                                    bAnzeigen = true;
                            } else
                                bAnzeigen = true;
                                

                            if( bAnzeigen)
                            {
                                cnt++;
                                ((MibelixGridBase)grdDaten).Rows = Rows + 1;

                                ((MibelixGridBase)grdDaten).SetText(Rows, COL_PL_KTO, rsTemp.GetValue("EmpfKonto"));
                                ((MibelixGridBase)grdDaten).SetText(Rows, COL_PL_NAM, clsDb.DbSplitWert(rsTemp.GetValue("Name"), 1));
                                ((MibelixGridBase)grdDaten).SetText(Rows, COL_PL_VWZ, rsTemp.GetValue("Vwz"));
                                ((MibelixGridBase)grdDaten).SetText(Rows, COL_PL_KAT, User.Kategorien.NameByID(rsTemp.GetLong("Kategorie")));

                                string sBetrag = MibelixProcs.FormatBetragOut(rsTemp.GetValue("Betrag"));

                                ((MibelixGridBase)grdDaten).SetText(Rows, COL_PL_BET, sBetrag);
                                ((MibelixGridBase)grdDaten).SetRowData(Rows, rsTemp.GetLong("ID"));

                                ((MibelixGridBase)grdDaten).SetText(Rows, COL_PL_NXT, tmp);
                                // One-off entries (Turnus 0) get an empty turnus cell instead of a
                                // unit text.
                                if (rsTemp.GetLong("Turnus") == 0)
                                    ((MibelixGridBase)grdDaten).SetText(Rows, COL_PL_TUR, "");
                                else
                                    ((MibelixGridBase)grdDaten).SetText(Rows, COL_PL_TUR, clsHbSubs.HbDATurnusText(rsTemp.GetValue("ZeitEinheit"), rsTemp.GetLong("Turnus")));

                                // The displayed status is recomputed, not copied. Future entries
                                // of Typ 32 or 40 keep 4 or 16 and otherwise become 0, while
                                // future entries of any other Typ show 4. Past entries keep 4.
                                // With an empty date and a status other than 16 they become 0, and
                                // otherwise 16. For example, Typ 40, status 2, dated in the
                                // future, shows "0".
                                int stat = rsTemp.GetLong("Status");

                                if (ausfDt >= DateTime.Today)
                                {
                                    // zukünftige Termine / DA
                                    if (Typ == 32 || Typ == 40)
                                    {
                                        // Terminüberweisung
                                        if (stat == 4)
                                        {
                                        } else if (stat == 16)
                                        {
                                        } else
                                        {
                                            stat = 0;
                                        }
                                    }  else
                                        stat = 4;

                                } else {
                                    // überfällige
                                    if (stat == 4)
                                    {
                                    } else {

                                        if (tmp == "" && stat != 16)
                                        {
                                            stat = 0;

                                        } else { // fällige DA
                                            stat = 16;
                                        }
                                    }
                                }

                                ((MibelixGridBase)grdDaten).SetText(Rows, COL_PL_STA, stat.ToString());

                                Rows++;
                            }

                            // When set, every record the loop visits gets Flags = 2 and an Update,
                            // whether or not it was shown. The calls in this document always pass
                            // false.
                            if( bMarkFaelligAsShown) {
                                rsTemp.SetLong("Flags", 2);
                                rsTemp.Update();
                            }

                            rsTemp.MoveNext();
                        }
                    }
                }

                ((MibelixGridBase)grdDaten).SetItemSource(false);

                // cnt only counts rows that passed the filter, so it can be lower than the number
                // of records read.
                return cnt;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "GridFillPlanung");
            }

            return 0;
        }

        /// <summary>
        /// Liste aller legitimierten Empfänger in ein Datengitter (Grid) füllen
        /// </summary>
        /// <param name="grdDaten">Das Datengitter</param>
        /// <param name="rsTemp">Der abzuarbeitende Bestand-Recordset</param>
        /// <returns>Anzahl der aufgelisteten Empfänger</returns>
        private static int pGridFillLegitimierteEmpf(MibelixDataGrid grdDaten, RecordSet rsTemp)
        {
            string tmp;
            int cnt = 0;

            try
            {
                ((MibelixGridBase)grdDaten).Clear();
                // Clear runs before Init here, and the Bestand4 layout provides the five columns
                // written below.
                grdDaten.Init(MibelixGridBase.eModus.Bestand4);

                int Rows = 0;

                if (rsTemp.State() == 1)
                {
                    if (!rsTemp.BOF || !rsTemp.EOF)
                    {
                        rsTemp.MoveFirst();

                        Rows = ((MibelixGridBase)grdDaten).Rows;

                        while (!rsTemp.EOF)
                        {
                            // Typ 48 records leave the date empty before conversion, the same rule
                            // as in pGridFillPlanung.
                            tmp = "";

                            if (rsTemp.GetLong("Typ") != 48)
                                tmp = rsTemp.GetValue("AusfDatum");

                            System.DateTime ausfDt = MibelixProcs.ConvHbci2Date(tmp);

                            ((MibelixGridBase)grdDaten).Rows = Rows + 1;

                            ((MibelixGridBase)grdDaten).SetText(Rows, 0, rsTemp.GetValue("EmpfKonto"));
                            ((MibelixGridBase)grdDaten).SetText(Rows, 1, clsDb.DbSplitWert(rsTemp.GetValue("Name"), 1));
                            ((MibelixGridBase)grdDaten).SetText(Rows, 4, rsTemp.GetValue("Vwz"));
                            ((MibelixGridBase)grdDaten).SetText(Rows, 2, User.Kategorien.NameByID(rsTemp.GetLong("Kategorie")));

                            // tmp is reused to hold the formatted amount for column 3.
                            tmp = MibelixProcs.FormatBetragOut(rsTemp.GetValue("Betrag"));

                            ((MibelixGridBase)grdDaten).SetText(Rows, 3, tmp);

                            ((MibelixGridBase)grdDaten).SetRowData(Rows, rsTemp.GetLong("ID"));
                            Rows++;
                            // Every record gets a row here, so the returned count equals the
                            // number of records read.
                            cnt++;
                            rsTemp.MoveNext();
                        }
                    }
                }

                ((MibelixGridBase)grdDaten).SetItemSource(false);
                return cnt;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "GridFillLegitimierteEmpf");
            }

            return 0;
        }

        /// <summary>
        /// Eingegangene Bestands-Einträge in ein Datengitter (Grid) füllen.
        /// </summary>
        /// <param name="grdDaten">Das Datengitter</param>
        /// <param name="rsTemp">Der abzuarbeitende Bestand-Recordset</param>
        /// <param name="bNeue">Nur neue Einträge anzeigen?</param>
        /// <param name="bNeueFaellige">Nur noch nicht vorgemerkte Einträge anzeigen?</param>
        /// <returns>Anzahl der angezeigten Einträge</returns>
        public static int GridFillPlanungEingang(MibelixDataGrid grdDaten, RecordSet rsTemp,
                                            bool bNeue = false, bool bNeueFaellige = false)
        {
            // Selects Typ 32 entries from all accounts. bNeue narrows the query to Flags = 1, and
            // otherwise bNeueFaellige excludes records already flagged 2. When both are set, bNeue
            // takes precedence.
            string sSQL = "select * FROM Bestand where Typ = 32";
            if( bNeue )
                sSQL += " AND Flags = 1";
            else if( bNeueFaellige )
              sSQL  += " AND Flags <> 2";

            if (rsTemp.State() == 1)
                rsTemp.Close();
            rsTemp.Open(sSQL, User.Db);

            // Passing !bNeue as the due filter means that without bNeue only overdue entries are
            // shown. With bNeue, no filter flag is set, so every selected record is listed.
            return pGridFillPlanung(grdDaten, rsTemp, 32, false, !bNeue, false, false);
        }

        #endregion

        #region Ums

        /// <summary>
        /// Umsätze eines Recordsets nach Konten gruppiert in ein hierarchisches Datengitter (Grid) füllen.
        /// </summary>
        /// <param name="rs">Recordset der Umsätze</param>
        /// <param name="grd">Das Datengitter</param>
        /// <param name="AnzNeu">Anzahl der angezeigten Umsätze</param>
        public static void GridFillUmsEingang(RecordSet rs, MibelixHierarchieGrid grd, out int AnzNeu)
        {
            // akt holds the account of the last shown transaction. A header row is added each time
            // it changes, so input sorted by account gives one header per account.
            int akt = 0;
            AnzNeu = 0;

            // MoveFirst runs before the EOF check, so the caller must pass an open recordset.
            rs.MoveFirst();

            grd.Init(MibelixGridBase.eModus.UmsEingang);

            if (!rs.EOF)
            {
                while (!rs.EOF)
                {
                    double dblBetrag;
                    int cnt;
                    int KtoId = rs.GetLong("KontoID");

                    // Records of accounts without the UmsZeigenA right are skipped completely and
                    // are not counted in AnzNeu.
                    if ( Mibelix.Banco.Option.BralaLia.Rechte.HasRight(Mibelix.Banco.Option.BralaLia.mibelixRights.UmsZeigenA, KtoId))
                    {
                        bool bShowIt = true;

                        // Records whose account is not in the user's list are hidden. For the
                        // special account type, records with a negative AuftID are also hidden
                        // unless UmsPayPalShowAll is set.
                        KontoDaten usKonto = User.Konten.ItemByID( KtoId );
                        if (usKonto == null) {
                            bShowIt = false;
                        } else
                        if (usKonto.KontoTyp == mibelixKontoTyp.PayPal && !Option.BralaLia.Flag.UmsPayPalShowAll)
                        {
                            // PayPal-Umsätze, bei dehen kein Payback-Buchungsdatensatz gefunden wird,
                            // nicht anzeigen
                            if (rs.GetLong("AuftID") < 0)
                            {
                                bShowIt = false;
                            }
                        }

                        if (bShowIt) {
                            AnzNeu = AnzNeu + 1;

                            // The header row is outline level 0. It carries the account name in
                            // column 6 and is merged across the row.
                            if (KtoId != akt)
                            {
                                akt = KtoId;
                                cnt = ((MibelixGridBase)grd).Rows;
                                ((MibelixGridBase)grd).Rows = cnt + 1;
                                ((MibelixGridBase)grd).SetText(cnt, 6, User.Konten.ItemByID(KtoId).KontoName);
                                ((MibelixGridBase)grd).MergeRow(cnt, User.Konten.ItemByID(KtoId).KontoName);
                                ((MibelixGridBase)grd).SetOutlineLevel(cnt, 0);
                            }

                            // Detail rows sit at outline level 1 and carry the record ID as row
                            // data, with the Flags value in column 1.
                            cnt = ((MibelixGridBase)grd).Rows;
                            ((MibelixGridBase)grd).Rows = cnt + 1;

                            ((MibelixGridBase)grd).SetText(cnt, 2, rs.GetValue("Buchungsdatum"));
                            ((MibelixGridBase)grd).SetText(cnt, 3, User.Kategorien.NameByID(rs.GetLong("Kategorie")));
                            ((MibelixGridBase)grd).SetText(cnt, 4, clsDb.DbSplitWert(rs.GetValue("Name"), 1));
                            ((MibelixGridBase)grd).SetText(cnt, 5, clsDb.DbSplitWert(rs.GetValue("Vwz"), 1));
                            ((MibelixGridBase)grd).SetText(cnt, 6, MibelixProcs.FormatBetragOut(rs.GetValue("Betrag")));

                            ((MibelixGridBase)grd).SetRowData(cnt, rs.GetLong("ID"));
                            ((MibelixGridBase)grd).SetOutlineLevel(cnt, 1);

                            dblBetrag = MibelixProcs.BetragWert(rs.GetValue("Betrag"));

                            ((MibelixGridBase)grd).SetText(cnt, 1, rs.GetLong("Flags").ToString());
                        }
                    }

                    rs.MoveNext();
                }
            }
            else
            {
            }

            // This method closes the caller's recordset, so the caller must not use it afterwards.
            rs.Close();
            // The hierarchy grid is expanded, so detail rows are visible without the user opening
            // each account.
            grd.Expanded = true;
            ((MibelixGridBase)grd).SetItemSource(false);
        }

        /// <summary>
        /// Alle Umsätze aller Konten in ein Datengitter (Grid) hinzufügen, nicht zusammengefasst
        /// </summary>
        /// <param name="grd"></param>
        /// <param name="KontoID"></param>
        public static void GridFillUmsAkt(MibelixHierarchieGrid grd, int KontoID = -1 )
        {
            // SQL Server uses TOP 60 and other databases use LIMIT 60. A single account is ordered
            // by BuchungsID only, and all accounts by booking date and then BuchungsID, both
            // newest first.
            RecordSet rs = new RecordSet();

            if (User.IsSqlServer)
            {
                if ( KontoID > 0 )
                    rs.Open("SELECT TOP 60 * FROM Umsätze WHERE KontoID = " + KontoID.ToString() + " ORDER BY BuchungsID DESC", User.Db);
                else
                    rs.Open("SELECT TOP 60 * FROM Umsätze ORDER BY Buchungsdatum DESC, BuchungsID DESC", User.Db); 
            } else {
                if (KontoID > 0)
                    rs.Open("SELECT * FROM Umsätze WHERE KontoID = " + KontoID.ToString() + " ORDER BY BuchungsID DESC LIMIT 60", User.Db);
                else
                    rs.Open("SELECT * FROM Umsätze ORDER BY Buchungsdatum DESC, BuchungsID DESC LIMIT 60", User.Db);
            }

            // The default -1 reads all accounts, but pGridFillUmsStart only groups rows under
            // account headers when KontoID is exactly 0.
            pGridFillUmsStart(grd, rs, KontoID, 60);

            rs.Close();
            rs = null;
        }

        /// <summary>
        /// Alle Umsätze aller Konten in ein Datengitter (Grid) hinzufügen, nicht zusammengefasst
        /// </summary>
        /// <param name="grd"></param>
        /// <param name="KontoID"></param>
        public static void GridFillUmsAktZahl(MibelixDataGrid grd, int KontoID)
        {
            // Runs the same 60-record queries as GridFillUmsAkt, but fills the flat payment grid
            // instead of the hierarchy grid.
            RecordSet rs = new RecordSet();

            if (User.IsSqlServer)
            {
                if (KontoID > 0)
                    rs.Open("SELECT TOP 60 * FROM Umsätze WHERE KontoID = " + KontoID.ToString() + " ORDER BY BuchungsID DESC", User.Db);
                else
                    rs.Open("SELECT TOP 60 * FROM Umsätze ORDER BY Buchungsdatum DESC, BuchungsID DESC", User.Db);
            }
            else
            {
                if (KontoID > 0)
                    rs.Open("SELECT * FROM Umsätze WHERE KontoID = " + KontoID.ToString() + " ORDER BY BuchungsID DESC LIMIT 60", User.Db);
                else
                    rs.Open("SELECT * FROM Umsätze ORDER BY Buchungsdatum DESC, BuchungsID DESC LIMIT 60", User.Db);
            }

            // pGridFillUmsZahl checks rights and looks up the account using this KontoID, not the
            // account stored on each record.
            pGridFillUmsZahl(grd, rs, KontoID);

            rs.Close();
            rs = null;
        }

        /// <summary>
        /// Alle Umsätze von einem Zeitraum aller Konten in ein Datengitter (Grid] hinzufügen, nicht zusammengefasst
        /// </summary>
        /// <param name="grd"></param>
        /// <param name="Monate"></param>
        /// <param name="KontoID"></param>
        public static void GridFillUmsMonate(MibelixHierarchieGrid grd, int Monate, int KontoID = -1)
        {
            RecordSet rs = new RecordSet();
            string ab;

            // The cutoff is today minus Monate, as an 8-character date string. For example, with
            // Monate 3 only bookings dated after the day exactly three months ago qualify. The
            // comparison is strict, so the cutoff day itself is left out.
            ab = MibelixProcs.ConvDate2Hbci(DateTime.Today.AddMonths(-Monate));

            if ( KontoID > 0 )
                rs.Open("SELECT * FROM Umsätze WHERE KontoID = " + KontoID.ToString() + " AND Buchungsdatum > '" + ab+ "' ORDER BY BuchungsID DESC", User.Db);
            else
                rs.Open("SELECT * FROM Umsätze WHERE Buchungsdatum > '" + ab + "' ORDER BY Buchungsdatum DESC, BuchungsID DESC", User.Db);

            // 999 is the row cap, so a long period is cut off after roughly a thousand rows,
            // header rows included.
            pGridFillUmsStart(grd, rs, KontoID, 999);

            rs.Close();
            rs = null;
        }

        /// <summary>
        /// Umsätze (alle oder vom selben Konto) in ein Datengitter (Grid) hinzufügen, nicht zusammengefasst
        /// </summary>
        /// <param name="grd"></param>
        /// <param name="rs"></param>
        /// <param name="KontoID">Konto-ID des aktuell angezeigten Kontos</param>
        private static void pGridFillUmsStart(MibelixHierarchieGrid grd, RecordSet rs, int KontoID, int maxAnzahl = 999)
        {
            // alt is the account of the current group, and ersteLeer is the index where the next
            // detail row is inserted. Each inserted row moves ersteLeer down by one.
            int alt = 0;
            int ersteLeer = 0;

            grd.Init(MibelixGridBase.eModus.UmsAkt);
            ((MibelixGridBase)grd).Images = Global.Images;

            if (!rs.EOF)
            {
                // The limit counts header rows as well. Because the loop runs while Rows is at
                // most maxAnzahl, a pass can add a header and a detail row, and the grid can end
                // one or two rows past the cap.
                while (!rs.EOF && ((MibelixGridBase)grd).Rows <= maxAnzahl)
                {
                    int cnt;

                    int KtoId = rs.GetLong("KontoID");
                    if (Mibelix.Banco.Option.BralaLia.Rechte.HasRight(Mibelix.Banco.Option.BralaLia.mibelixRights.UmsZeigenA, KtoId))
                    {
                        bool showIt = true;

                        // Records whose account is missing from the user's list are skipped
                        // without adding any row.
                        KontoDaten usKonto = User.Konten.ItemByID(KtoId);

                        if (usKonto != null)
                        {
                            if (usKonto.KontoTyp == mibelixKontoTyp.PayPal && !Option.BralaLia.Flag.UmsPayPalShowAll)
                            {
                                // PayPal-Umsätze, bei dehen kein Payback-Buchungsdatensatz gefunden wird,
                                // nicht anzeigen
                                if (rs.GetLong("AuftID") < 0)
                                    showIt = false;
                            }

                            if (showIt)
                            {
                                int i;

                                // Only in grouped mode (KontoID 0) and only when the account
                                // changes: level-0 rows are searched for a header whose row data
                                // equals the negated account ID. If one is found, ersteLeer
                                // becomes the first detail row after it.
                                if (KontoID == 0 && KtoId != alt)
                                {
                                    alt = KtoId;
                                    ersteLeer = 0;

                                    for (i = 0; i < ((MibelixGridBase)grd).Rows; i++)
                                    {
                                        if (((MibelixGridBase)grd).GetOutlineLevel(i, true) == 0)
                                        {
                                            if (alt == -((MibelixGridBase)grd).GetRowData(i))
                                            {
                                                ersteLeer = ((MibelixGridBase)grd).Rows;
                                                for (int j = i + 1; j < ((MibelixGridBase)grd).Rows; j++)
                                                {
                                                    if( ((MibelixGridBase)grd).GetOutlineLevel(j, true) > 0 )
                                                    {
                                                        ersteLeer = j;
                                                        break;
                                                    }
                                                }
                                                break;
                                            }

                                        }
                                    }

                                    // If the header was found with a detail row after it,
                                    // inserting continues at the top of that group. Otherwise a
                                    // new header is appended with the account name, the icon and
                                    // row data -alt, and inserting continues after it. For
                                    // example, records A1, A2, B1, A3 give A, A3, A1, A2, B, B1.
                                    if( ersteLeer > 0 && ersteLeer < ((MibelixGridBase)grd).Rows)
                                    {
                                        // Konto aus alt gefunden
                                    } else
                                    { 
                                        cnt = ((MibelixGridBase)grd).Rows;
                                        ((MibelixGridBase)grd).Rows = cnt + 1;

                                        ((MibelixGridBase)grd).SetText(cnt, 0, usKonto.KontoName);
                                        ((MibelixGridBase)grd).SetOutlineLevel(cnt, 0);
                                        ((MibelixGridBase)grd).SetRowData(cnt, -alt);
                                        ((MibelixGridBase)grd).SetImage(cnt, 0, usKonto.Icon);

                                        ((MibelixGridBase)grd).MergeRow(cnt, usKonto.KontoName);

                                        cnt = ((MibelixGridBase)grd).Rows;
                                        ersteLeer = cnt;
                                    }

                                }


                                ((MibelixGridBase)grd).InsertRow(ersteLeer);
                                // The new row gets the current insert position, which then moves
                                // down, so the next record of the same account appears directly
                                // below it.
                                cnt = ersteLeer;
                                ersteLeer++;

                                // Outline level 1 is only set in grouped mode. In single-account
                                // mode the rows form a flat list.
                                if (KontoID == 0)
                                {
                                    ((MibelixGridBase)grd).SetOutlineLevel(cnt, 1);
                                }

                                ((MibelixGridBase)grd).SetText(cnt, 2, rs.GetValue("Buchungsdatum"));
                                ((MibelixGridBase)grd).SetText(cnt, 3, User.Kategorien.NameByID(rs.GetLong("Kategorie")));
                                ((MibelixGridBase)grd).SetText(cnt, 4, clsDb.DbSplitWert(rs.GetValue("Name"), 1));
                                ((MibelixGridBase)grd).SetText(cnt, 5, clsDb.DbSplitWert(rs.GetValue("Vwz"), 1));
                                ((MibelixGridBase)grd).SetText(cnt, 6, rs.GetValue("Betrag"));
                                ((MibelixGridBase)grd).SetText(cnt, 7, rs.GetValue("SaldoNach"));

                                ((MibelixGridBase)grd).SetRowData(cnt, rs.GetLong("ID"));

                                // Flags goes into column 1 as text. Amount and balance are written
                                // as raw field values, not formatted.
                                int mFlags = rs.GetLong("Flags");
                                ((MibelixGridBase)grd).SetText(cnt, 1, mFlags.ToString());

                                // Unread transactions (LeseStatus 1) are shown in bold.
                                if( rs.GetLong("LeseStatus") == 1)
                                {
                                    ((MibelixGridBase)grd).SetBold(cnt, true, true);
                                }
                            }
                        } else {
                            // Konto aus User-Konten-Liste gelöscht
                        }

                    }

                    rs.MoveNext();
                }
            }

            ((MibelixGridBase)grd).SetItemSource(false);
        }

        /// <summary>
        /// Alle Umsätze von einem Konto in ein Datengitter (Grid) hinzufügen, nicht zusammengefasst
        /// </summary>
        /// <param name="grd">Das Datengitter</param>
        /// <param name="rs">Die angezigenden Daten</param>
        /// <param name="KontoID">Konto-ID des aktuell angezeigten Kontos</param>
        private static void pGridFillUmsZahl(MibelixDataGrid grd, RecordSet rs, int KontoID)
        {
            // Rows counts the written rows and doubles as the index of the next row.
            int Rows = 0;

            grd.Init(MibelixGridBase.eModus.UmsZahlung);

            // The right is checked once for the given account. Without it, no rows are written and
            // the grid stays empty.
            if ( Mibelix.Banco.Option.BralaLia.Rechte.HasRight(Mibelix.Banco.Option.BralaLia.mibelixRights.UmsZeigenA, KontoID))
            {
                if (!rs.EOF)
                {
                    // The loop runs while the grid has at most 54 rows, so at most 55 rows are
                    // written.
                    while (!rs.EOF && ((MibelixGridBase)grd).Rows <= 54)
                    {

                        bool showIt = true;

                        // The lookup uses the KontoID parameter for every record. The hiding rule
                        // for the special account type therefore follows that account, not the
                        // record's own KontoID.
                        KontoDaten usKonto = User.Konten.ItemByID( KontoID );

                        if (usKonto != null) {
                            if (usKonto.KontoTyp == mibelixKontoTyp.PayPal && !Option.BralaLia.Flag.UmsPayPalShowAll)
                            {
                                // PayPal-Umsätze, bei dehen kein Payback-Buchungsdatensatz gefunden wird,
                                // nicht anzeigen
                                if (rs.GetLong("AuftID") < 0) showIt = false;
                            }

                            if (showIt) {
                                ((MibelixGridBase)grd).Rows = Rows + 1;

                                ((MibelixGridBase)grd).SetText(Rows, 0, rs.GetValue("Buchungsdatum"));
                                ((MibelixGridBase)grd).SetText(Rows, 1, clsDb.DbSplitWert(rs.GetValue("Name"), 1));
                                ((MibelixGridBase)grd).SetText(Rows, 2, clsDb.DbSplitWert(rs.GetValue("Vwz"), 1));
                                ((MibelixGridBase)grd).SetText(Rows, 3, rs.GetValue("Notiz"));
                                ((MibelixGridBase)grd).SetText(Rows, 4, MibelixProcs.FormatBetragOut(rs.GetValue("Betrag")));
                                ((MibelixGridBase)grd).SetText(Rows, 5, MibelixProcs.FormatBetragOut(rs.GetValue("SaldoNach")));

                                ((MibelixGridBase)grd).SetRowData(Rows, rs.GetLong("ID"));

                                Rows++;
                            }
                        } else {
                            // Konto von User-Konten-Liste gelöscht
                        }

                        rs.MoveNext();
                    }
                }
            }

            ((MibelixGridBase)grd).SetItemSource(false);
        }

        /// <summary>
        /// Liste der häufigsten Empfänger in ein Datengitter (Grid) hinzufügen, sortiert nach Häufigkeit
        /// </summary>
        /// <param name="grdDaten">Das Datengitter</param>
        public static void GridFillEmpfFav(MibelixDataGrid grdDaten)
        {
            // Selects recipients used at least once, most used first.
            RecordSet rs = new RecordSet("SELECT * FROM Empfänger WHERE Anzahl > 0 ORDER BY Anzahl DESC", User.Db);

            // If the recordset did not open, the method returns before the grid is touched, so the
            // old contents remain.
            if (!(rs.State() == 1))
                return;

            grdDaten.Init(MibelixGridBase.eModus.EmpfaengerFav);

            ((MibelixGridBase)grdDaten).Clear();
            ((MibelixGridBase)grdDaten).Rows = 0;

            // cnt is both the row index and the limit counter. At most 50 recipients are listed.
            int cnt = 0;
            rs.MoveFirst();

            // Entered when the recordset is not at both EOF and BOF, that is, when it holds at
            // least one record.
            if (rs.EOF == false | rs.BOF == false)
            {
                while( !rs.EOF && cnt < 50)
                {
                    ((MibelixGridBase)grdDaten).Rows = cnt + 1;
                    
                    ((MibelixGridBase)grdDaten).SetText(cnt, FAV_COL_NAM, rs.GetValue("Name").Replace('\t', ' '));
                    ((MibelixGridBase)grdDaten).SetText(cnt, FAV_COL_NOT, rs.GetValue("Notiz"));
                    ((MibelixGridBase)grdDaten).SetText(cnt, FAV_COL_KTO, clsSepa.FormatIBAN(rs.GetValue("KontoNummer")));
                    ((MibelixGridBase)grdDaten).SetText(cnt, FAV_COL_BLZ, rs.GetValue("Bankleitzahl"));
                    ((MibelixGridBase)grdDaten).SetText(cnt, FAV_COL_BNK, rs.GetValue("BankName"));
                    ((MibelixGridBase)grdDaten).SetText(cnt, FAV_COL_DAT, rs.GetValue("Datum"));
                    ((MibelixGridBase)grdDaten).SetRowData(cnt, rs.GetLong("ID"));

                    rs.MoveNext();
                    cnt++;
                }
            }
            else
            {
            }
            ((MibelixGridBase)grdDaten).SetItemSource(false);
        }

        /// <summary>
        /// Liste der Empfänger in ein Datengitter (Grid) hinzufügen, in ihrer Datengitter-Sortierung behalten
        /// </summary>
        /// <param name="grdDaten">Das Datengitter</param>
        public static void GridFillEmpfZahl(MibelixDataGrid grdDaten)
        {
            // The grid is initialised and cleared before the query, so a recordset that fails to
            // open leaves an empty grid. SetItemSource is then not called.
            int cnt = 0;

            grdDaten.Init(MibelixGridBase.eModus.EmpfaengerZ);
            ((MibelixGridBase)grdDaten).Clear();

            // No ORDER BY is given, so rows come in the order the database returns them.
            RecordSet rs = new RecordSet("SELECT * FROM Empfänger", User.Db);

            if (rs.State() == 1)
            {
                rs.MoveFirst();

                // The same emptiness test as in GridFillEmpfFav, but without a row limit: every
                // recipient is listed.
                if (rs.EOF == false | rs.BOF == false)
                {
                    while (!rs.EOF)
                    {
                        ((MibelixGridBase)grdDaten).Rows = cnt + 1;
                        
                        ((MibelixGridBase)grdDaten).SetText(cnt, EMP_Z_COL_NAM, rs.GetValue("Name").Replace('\t', ' '));
                        ((MibelixGridBase)grdDaten).SetText(cnt, EMP_Z_COL_NOT, rs.GetValue("Notiz"));
                        ((MibelixGridBase)grdDaten).SetText(cnt, EMP_Z_COL_KTO, clsSepa.FormatIBAN(rs.GetValue("KontoNummer")));
                        ((MibelixGridBase)grdDaten).SetText(cnt, EMP_Z_COL_BLZ, rs.GetValue("Bankleitzahl"));
                        ((MibelixGridBase)grdDaten).SetText(cnt, EMP_Z_COL_BNK, rs.GetValue("BankName"));
                        ((MibelixGridBase)grdDaten).SetText(cnt, EMP_Z_COL_SKT, rs.GetValue("Skonto"));
                        ((MibelixGridBase)grdDaten).SetText(cnt, EMP_Z_COL_DAT, rs.GetValue("Datum"));
                        ((MibelixGridBase)grdDaten).SetRowData(cnt, rs.GetLong("ID"));

                        rs.MoveNext();
                        cnt++;
                    }
                }
                else
                {
                }
                ((MibelixGridBase)grdDaten).SetItemSource(false);
            }

        }

        #endregion

        #region ngeholte und ungebuchte Ums

        /// <summary>
        /// Neu geholte Umsätze und ungebuchte Umsätze (Vormerkbuchungen) in eine laufende Liste 
        /// im Datengitter (Grid) hinzufügen.
        /// </summary>
        /// <param name="grd">Das Datengitter</param>
        /// <param name="LeseStatus">Ungelesene statt neu geholte Umsätze anzeigen?</param>
        /// <param name="AnzNeu">Anzahl der angezeigten Umsätze</param>
        /// <param name="Anz942">Anzahl der angezeigten ungebuchten Umsätze</param>
        /// <param name="AnzLas">Anzahl der Lastschriften</param>
        /// <param name="KontoID">Konto-ID, falls nur die Umsätze eines Kontos gewünscht werden</param>
        public static void GridFillUmsNeu(MibelixHierarchieGrid grd, bool LeseStatus, out int AnzNeu, out int Anz942, out int AnzLas, int KontoID = -1 )
        {
            // rs_neu holds the new or unread transactions. rs_942 holds pending bookings and is
            // only opened when that setting is on and unread mode is off.
            RecordSet rs_neu = new RecordSet();
            RecordSet rs_942 = new RecordSet();

            int akt = 0;
            double dblBetrag;
            int Zeile = 0;
            string sQuery = "";
            bool redraw;

            // AnzLas is set to 0 and never changed in this method. Only AnzNeu and Anz942 report
            // counts.
            Anz942 = 0;
            AnzNeu = 0;
            AnzLas = 0;

            // A positive KontoID narrows both queries to one account. Any other value keeps all
            // accounts and adds account header rows.
            if (KontoID > 0) sQuery = " AND KontoID = " + KontoID.ToString();

            // Unread mode selects LeseStatus = 1 with the UmsNeuLes layout, and otherwise Status =
            // 1 with UmsNeuNeu. Both are sorted by KontoID and then BuchungsID, so each account's
            // rows form one block under a single header.
            if (LeseStatus)
            {
                rs_neu.Open("SELECT * FROM Umsätze WHERE LeseStatus = 1" + sQuery + " ORDER BY KontoID, BuchungsID", User.Db);
                grd.Init(MibelixGridBase.eModus.UmsNeuLes);
            }
            else
            {
                rs_neu.Open("SELECT * FROM Umsätze WHERE Status = 1" + sQuery +" ORDER BY KontoID, BuchungsID", User.Db);
                grd.Init(MibelixGridBase.eModus.UmsNeuNeu);
            }
     
            // Pending bookings are selected with Typ 1 and Status 0. GridFillUmsNeu942 later sets
            // their Status to 1, so they are not selected again.
            if (clsUmsVorschau.Settings.Ungebuchte && !LeseStatus)
            {
                rs_942.Open("SELECT * FROM OffeneUmsätze WHERE Typ = 1 AND Status = 0 ORDER BY KontoID", User.Db);
            }                

            rs_neu.MoveFirst();
            ((MibelixGridBase)grd).Clear();
            // The grid is cleared and expanded before filling, so an empty result still leaves an
            // emptied grid.
            grd.Expanded = true;

            if (!rs_neu.EOF || !rs_942.EOF)
            {
                int maxZeile = rs_neu.RecordCount;
                bool bShowIt;
                KontoDaten usKonto;
 
                while (!rs_neu.EOF)
                {
                    int KtoId = rs_neu.GetLong("KontoID");

                    // Records of accounts without the UmsZeigenA right are skipped and are not
                    // counted in AnzNeu.
                    if (Mibelix.Banco.Option.BralaLia.Rechte.HasRight(Mibelix.Banco.Option.BralaLia.mibelixRights.UmsZeigenA, KtoId))
                    {
                        bShowIt = true;

                        // Records whose account is not in the user's list are hidden. For the
                        // special account type, records with a negative AuftID are also hidden
                        // unless UmsPayPalShowAll is set.
                        usKonto = User.Konten.ItemByID(KtoId);
                        if (usKonto == null)
                        {
                            bShowIt = false;

                        } else if (usKonto.KontoTyp == mibelixKontoTyp.PayPal && !Option.BralaLia.Flag.UmsPayPalShowAll)
                        {
                            // PayPal-Umsätze, bei dehen kein Payback-Buchungsdatensatz gefunden wird,
                            // nicht anzeigen
                            if (rs_neu.GetLong("AuftID") < 0)
                            {
                                bShowIt = false;
                            }

                        }

                        if (bShowIt)
                        { 
                                AnzNeu = AnzNeu + 1;

                                // Only when no single account was requested, and only when the
                                // account changes: a header at outline level 0 is written with the
                                // account name and icon.
                                if (KontoID <= 0 && KtoId != akt)
                                {
                                    akt = KtoId;
                                    ((MibelixGridBase)grd).Rows = Zeile + 1;

                                    ((MibelixGridBase)grd).SetText(Zeile, 0, usKonto.KontoName);
                                    ((MibelixGridBase)grd).MergeRow(Zeile, usKonto.KontoName);
                                    ((MibelixGridBase)grd).SetImage(Zeile, 0, usKonto.Icon);

                                    ((MibelixGridBase)grd).SetOutlineLevel(Zeile, 0);

                                    Zeile++;
                                }

                                ((MibelixGridBase)grd).Rows = Zeile + 1;

                                ((MibelixGridBase)grd).SetText(Zeile, 2, rs_neu.GetValue("Buchungsdatum"));
                                ((MibelixGridBase)grd).SetText(Zeile, 3, User.Kategorien.NameByID(rs_neu.GetLong("Kategorie")));
                                ((MibelixGridBase)grd).SetText(Zeile, 4, clsDb.DbSplitWert(rs_neu.GetValue("Name"), 1));
                                ((MibelixGridBase)grd).SetText(Zeile, 5, clsDb.DbSplitWert(rs_neu.GetValue("Vwz"), 1));
                                ((MibelixGridBase)grd).SetText(Zeile, 6, rs_neu.GetValue("Betrag"));
                                ((MibelixGridBase)grd).SetText(Zeile, 7, rs_neu.GetValue("SaldoNach"));
                                ((MibelixGridBase)grd).SetRowData(Zeile, rs_neu.GetLong("ID"));

                                ((MibelixGridBase)grd).SetOutlineLevel(Zeile, 1);

                                dblBetrag = MibelixProcs.BetragWert(rs_neu.GetValue("Betrag"));

                                int mFlags = rs_neu.GetLong("Flags");
                                ((MibelixGridBase)grd).SetText(Zeile, 1, mFlags.ToString());

                                Zeile++;
                            }
                        }

                        rs_neu.MoveNext();
                }

                // Pending bookings are appended after all regular rows, under their own header.
                // rs_942 is only closed here, when it had records.
                if( clsUmsVorschau.Settings.Ungebuchte & !LeseStatus)
                {
                    // Vormerkbuchungen anzeigen
                    if( !rs_942.EOF)
                    {
                        GridFillUmsNeu942(grd, rs_942, out Anz942);
                        rs_942.Close();
                    }
                } else if (LeseStatus )
                {
                }

                redraw = ((MibelixGridBase)grd).RowVirtualization;
            }
            else
            {
            }

            ((MibelixGridBase)grd).SetItemSource(false);

            rs_neu.Close();
        }

        /// <summary>
        /// Appends a level-0 "Ungebuchte Umsätze" header, then a level-1 header for each account
        /// and level-2 detail rows. A recordset with no records adds nothing, not even the header.
        /// </summary>
        private static void GridFillUmsNeu942(MibelixHierarchieGrid grd, RecordSet rs, out int Anz942)
        {
            int alt = 0;
            bool bUpd = false;

            Anz942 = 0;

            if ( rs.RecordCount > 0 )
            {
                // Zeile starts at the header's index and is increased before each account header
                // and each detail row. The new rows therefore follow the header without gaps.
                int Zeile = ((MibelixGridBase)grd).Rows;
                ((MibelixGridBase)grd).Rows = Zeile + 1;
                ((MibelixGridBase)grd).SetText(Zeile, 0, "Ungebuchte Umsätze");
                ((MibelixGridBase)grd).SetOutlineLevel(Zeile, 0);
                ((MibelixGridBase)grd).MergeRow(Zeile, "Ungebuchte Umsätze");

                rs.MoveFirst();

                while (!rs.EOF ) {

                    int KtoId = rs.GetLong("KontoID");

                    if (Mibelix.Banco.Option.BralaLia.Rechte.HasRight(Mibelix.Banco.Option.BralaLia.mibelixRights.UmsZeigenA, KtoId))
                    {
                        // Anz942 only counts records of accounts with the UmsZeigenA right, so it
                        // can be lower than RecordCount.
                        Anz942 = Anz942 + 1;

                        if (KtoId != alt)
                        {
                            alt = KtoId;
                            Zeile++;
                            ((MibelixGridBase)grd).Rows = Zeile + 1;

                            // The account header row is added even when the account is not in the
                            // user's list. In that case it stays unnamed and only gets its outline
                            // level.
                            KontoDaten usKonto = User.Konten.ItemByID(alt);
                            if (usKonto != null)
                            {
                                ((MibelixGridBase)grd).SetText(Zeile, 0, usKonto.KontoName);
                                ((MibelixGridBase)grd).MergeRow(Zeile, usKonto.KontoName);
                                ((MibelixGridBase)grd).SetImage(Zeile, 0, usKonto.Icon);
                            }

                            ((MibelixGridBase)grd).SetOutlineLevel(Zeile, 1);
                        }

                        Zeile++;
                        ((MibelixGridBase)grd).Rows = Zeile + 1;

                        ((MibelixGridBase)grd).SetText(Zeile, 2, rs.GetValue("Buchungsdatum"));
                        ((MibelixGridBase)grd).SetText(Zeile, 4,  clsDb.DbSplitWert(rs.GetValue("Name"), 1));
                        ((MibelixGridBase)grd).SetText(Zeile, 5, clsDb.DbSplitWert(rs.GetValue("Vwz"), 1));
                        ((MibelixGridBase)grd).SetText(Zeile, 6, MibelixProcs.FormatBetragOut(rs.GetValue("Betrag")));

                        ((MibelixGridBase)grd).SetOutlineLevel(Zeile, 2);

                        // Records still at Status 0 are switched to 1 as they are shown. A single
                        // Update call follows the loop, and only when at least one record was
                        // changed.
                        if( rs.GetLong("Status") == 0 )
                        {
                            rs.SetLong("Status", 1);
                            bUpd = true;
                        }
                    }

                    rs.MoveNext();
                }

                if (bUpd)
                {
                    rs.Update();
                }

            }
        }

        /// <summary>
        /// Lastschriften in eine laufende Liste im Datengitter (Grid) hinzufügen.
        /// </summary>
        /// <param name="grd">Das Datengitter</param>
        /// <param name="NurNeue">Nur neu geholte Lastschriften anzeigen?</param>
        /// <param name="AnzLas">Anzahl der gefundenen Lastschriften</param>
        /// <param name="KontoID">Konto-ID, falls nur die Lastschriften eines Kontos gewünscht werden</param>
        /// <param name="startSeite">Anzeige auf der Startseite?</param>
        public static void GridFillLasWarn(MibelixHierarchieGrid grd, bool NurNeue, out int AnzLas, int KontoID = -1, bool startSeite = false) 
        {
            int alt = 0;
            AnzLas = 0;

            double dblBetrag;
            RecordSet rs_neu;

            int cnt;

            // With KontoID -1, NurNeue chooses between new records with Flags 1 and all records
            // with Flags 1. Any other KontoID selects Flags 1 for that account, and NurNeue has no
            // effect.
            if (KontoID == -1)
            {
                if (NurNeue)
                {
                    rs_neu = new RecordSet("SELECT * FROM Umsätze WHERE Status = 1" +
                                            " AND Flags = 1 ORDER BY KontoID, BuchungsID", User.Db);
                }
                else
                    rs_neu = new RecordSet("SELECT * FROM Umsätze WHERE Flags = 1 ORDER BY KontoID, BuchungsID", User.Db);
            }
            else
            {
                rs_neu = new RecordSet("SELECT * FROM Umsätze WHERE Flags = 1 AND KontoID = " + KontoID.ToString() 
                           + " ORDER BY KontoID, BuchungsID", User.Db);
            }

            // AnzLas is the raw record count, taken before the right check, so it can be higher
            // than the number of rows shown.
            AnzLas = rs_neu.RecordCount;
            if ( rs_neu.RecordCount > 0)
                rs_neu.MoveFirst();

            // The start page uses the UmsNeuStart layout, and the other views use UmsNeu2.
            if (startSeite)
            {
                grd.Init(MibelixGridBase.eModus.UmsNeuStart);
            } else  {
                grd.Init(MibelixGridBase.eModus.UmsNeu2);
            }



            if (AnzLas > 0)
            {
                while (!rs_neu.EOF)
                {
                    int KtoId = rs_neu.GetLong("KontoID");
                    // Records of accounts without the UmsZeigenA right are skipped and add no
                    // header.
                    if (Mibelix.Banco.Option.BralaLia.Rechte.HasRight(Mibelix.Banco.Option.BralaLia.mibelixRights.UmsZeigenA, rs_neu.GetLong("KontoID") ) )

                    {
                        // Account headers are only added when KontoID is 0 or less. The header row
                        // is added even if the account lookup fails, in which case it only gets
                        // its outline level.
                        if (KontoID <= 0 && KtoId != alt)
                        {
                            alt = KtoId;
                            cnt = ((MibelixGridBase)grd).Rows;
                            ((MibelixGridBase)grd).Rows = cnt + 1;

                            KontoDaten usKonto = User.Konten.ItemByID( KtoId );
                            if (usKonto != null)
                            {
                                ((MibelixGridBase)grd).SetText(cnt, 0, usKonto.KontoName);
                                ((MibelixGridBase)grd).MergeRow(cnt, usKonto.KontoName);
                            }

                            ((MibelixGridBase)grd).SetOutlineLevel(cnt, 0);
                        }

                        // Each direct debit becomes an outline level 1 row with date, name,
                        // purpose, formatted amount and the record ID as row data.
                        cnt = ((MibelixGridBase)grd).Rows;
                        ((MibelixGridBase)grd).Rows = cnt + 1;

                        ((MibelixGridBase)grd).SetOutlineLevel(cnt, 1);

                        ((MibelixGridBase)grd).SetText(cnt, 2, rs_neu.GetValue("Buchungsdatum"));
                        ((MibelixGridBase)grd).SetText(cnt, 4, clsDb.DbSplitWert(rs_neu.GetValue("Name"), 1));
                        ((MibelixGridBase)grd).SetText(cnt, 5, clsDb.DbSplitWert(rs_neu.GetValue("Vwz"), 1));


                        ((MibelixGridBase)grd).SetText(cnt, 6, MibelixProcs.FormatBetragOut(rs_neu.GetValue("Betrag")));

                        ((MibelixGridBase)grd).SetRowData(cnt, rs_neu.GetLong("ID"));

                        dblBetrag = MibelixProcs.BetragWert(rs_neu.GetValue("Betrag"));
                    }
                    rs_neu.MoveNext();
                }
            }
            else
            {
            }

            // The method opened this recordset itself and closes it here.
            rs_neu.Close();
            ((MibelixGridBase)grd).SetItemSource(false);
        } 
        #endregion
    }
}
