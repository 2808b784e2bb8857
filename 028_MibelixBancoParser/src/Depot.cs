/*
 * Holds the parsed holdings of one securities account and stores them in the Depot table; it also
 * writes securities orders and history rows. WriteToDatabase maps each holding, and each of its
 * sub-balances, onto existing Depot rows of the account by WKN or ISIN, updating matches and
 * inserting the rest. It then deletes rows whose WKN and ISIN did not occur in this run, and
 * finally stores Saldo, SaldoDatum and SaldoZeit on the account row. The lists of processed WKNs
 * and ISINs built during that pass are shared by the matching step and the delete step.
 * WriteOrderToDatabase stores the MT502 order held in Order, optionally parsing it anew from text
 * first.
 */
using Mibelix.Banco.Db;
using Mibelix.Banco.Procs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Mibelix.Banco.Parser
{
    public class MibelixDepot
    {
        /// <summary>
        /// Holdings in the order they were added. WriteToDatabase processes them in this order,
        /// which decides which existing row each repeated WKN is matched to.
        /// </summary>
        private List<MibelixDepotdaten> mDepotdatem = null;
        /// <summary>
        /// Order data for WriteOrderToDatabase; it is replaced whenever that method is given
        /// non-empty MT502 text.
        /// </summary>
        private MibelixMT502 cMT502 = null;
        public string Saldo { get; set; } // StatusBalance > 0
        public string Waehrung { get; set; }
        public string SaldoDatum { get; set; }
        public string SaldoZeit { get; set; }


        public MibelixDepot()
        {
            mDepotdatem = new List<MibelixDepotdaten>();
            cMT502 = new MibelixMT502();
        }

        public int Count { get { return mDepotdatem.Count; } }
        public void Add(MibelixDepotdaten Dep)
        {
            mDepotdatem.Add(Dep);
        }
        /// <summary>
        /// Only the holdings are reset; Order and the balance properties keep their values.
        /// </summary>
        public void Clear()
        {
            mDepotdatem = new List<MibelixDepotdaten>();
        }

        /// <summary>
        /// An index past the end gives null; a negative index is not checked here and throws from
        /// the list.
        /// </summary>
        public MibelixDepotdaten Item(int index)
        {
            if (index >= mDepotdatem.Count)
                return null;
            return mDepotdatem[index];
        }

        public MibelixMT502 Order
        {
            get { return cMT502; }
            set { cMT502 = value; }
        }
        /// <summary>
        /// Depotinhalte in die Datenbank
        /// </summary>
        /// <param name="KontoID"></param>
        /// <param name="Db"></param>
        /// <returns></returns>
        public int WriteToDatabase(int KontoID, Connection Db)
        {
            // Counts one per holding plus one per sub-balance handled before any exception. An
            // exception stops the whole pass, including the delete step and the balance save, and
            // is logged and shown in a message box.
            int iReturn = 0;

            // WKNs and ISINs handled so far; they decide both the match position of repeated
            // securities and which stored rows survive the delete step.
            List<string> cLstWKN = new List<string>();
            List<string> cLstISIN = new List<string>();
            int iPos = 0;
            int iRoot = 1;

            int iIsInList = 0;

            Logger.WriteLog("Depot: WriteToDatabase - Start", false);
            Logger.WriteLog("für Konto " + KontoID.ToString(), false);
            try
            {
                foreach (MibelixDepotdaten cDep in mDepotdatem)
                {

                    // Counts how many times this WKN was already handled, or this ISIN if the WKN
                    // is not yet listed. DepotExists uses that count as a zero-based index into
                    // the matching rows. For two holdings with the same WKN, the first gets 0 and
                    // updates the first matching row; the second gets 1 and updates the second
                    // row, or is inserted if only one row exists.
                    iIsInList = IsInList(cLstWKN, cDep.WKN, cLstISIN, cDep.ISIN);

                    iPos = DepotExists(iRoot, cDep.WKN, cDep.ISIN, KontoID, Db, iIsInList);

                    // Added only after the lookup, so the count above covers earlier holdings but
                    // not this one; empty values are left out.
                    if (!string.IsNullOrEmpty(cDep.WKN)) cLstWKN.Add(cDep.WKN);
                    if (!string.IsNullOrEmpty(cDep.ISIN)) cLstISIN.Add(cDep.ISIN);
                    // DepotExists returns 0 when no row exists at that position, which leads to an
                    // insert.
                    if (iPos > 0)
                    {
                        // Update
                        UpdateDepot(cDep, null, iPos, 0, Db);
                    }
                    else
                    {
                        //insert
                        InsertDepot(cDep, null, KontoID, cLstWKN.Count - 1, 0, Db);

                    }


                    // Untersaldos eintragen
                    foreach (MibelixUntersaldo aSaldo in cDep.Items)
                    {
                        // wenn im Untersaldo, dann wieder suchen ???
                        iPos = DepotExists(iRoot, cDep.WKN, cDep.ISIN, KontoID, Db, IsInList(cLstWKN, cDep.WKN, cLstISIN, cDep.ISIN));
                        // Here the values are added even when empty, so each sub-balance moves the
                        // position for the next entry with the same WKN one step on. A holding
                        // with a WKN and two sub-balances therefore takes the first, second and
                        // third matching rows in turn.
                        cLstWKN.Add(cDep.WKN);
                        cLstISIN.Add(cDep.ISIN);
                        if (iPos > 0)
                        {
                            // Update
                            UpdateDepot(cDep, aSaldo, iPos, 1, Db);
                        }
                        else
                        {
                            //insert
                            InsertDepot(cDep, aSaldo, KontoID, cLstWKN.Count - 1, 1, Db);

                        }

                        // Counts sub-balance rows; the outer increment counts the main row.
                        iReturn++;

                    }

                    iReturn++;
                }
                iRoot++;
                // Runs after all inserts and updates, so rows just written carry listed values and
                // are kept.
                using (RecordSet rs3 = new RecordSet("SELECT * FROM Depot where [KontoID] = " + KontoID.ToString(), Db))
                {
                    bool bFound = false;
                    rs3.MoveFirst();
                    string sWKN = "";
                    string sISIN = "";

                    while (!rs3.EOF)
                    {
                        bFound = false;
                        sWKN = rs3.GetValue("WKN");
                        sISIN = rs3.GetValue("ISIN");
                        // A row is kept if either its WKN or its ISIN was seen in this run.
                        if (cLstWKN.IndexOf(sWKN) > -1 || cLstISIN.IndexOf(sISIN) > -1)
                            bFound = true;

                        if (!bFound)
                        {
                            Logger.WriteLog("Depot: DeleteDepot, WKN: " + sWKN + ", ISIN: " + sISIN, false);
                            rs3.Delete(true);
                        }
                        else
                            Logger.WriteLog("Depot: Don't DeleteDepot, WKN: " + sWKN + ", ISIN: " + sISIN, false);
                        rs3.MoveNext();
                    }

                }

                // Saldo is passed as the new balance; an empty Saldo leaves the stored balance
                // unchanged.
                SaveKontoStand(KontoID, Db, Saldo);
                Logger.WriteLog("Depot: WriteToDatabase, End " + iReturn.ToString(), false);
            }
            catch (Exception ex)
            {
                Logger.WriteLog("Depot: WriteToDatabase " + ex.ToString(), false);
                MessageBox.Show("Ein Fehler ist aufgetreten:\r\n" + ex.ToString(), "Depot: WriteToDatabase ", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            return iReturn;
        }

        /// <summary>
        /// Counts exact matches of wkn in the WKN list, and only when there are none counts matches
        /// of isin in the ISIN list instead, so the two counts are never added. With the WKN list
        /// ["A","A"] and wkn "A" the result is 2, whatever the ISIN list holds.
        /// </summary>
        private int IsInList(List<string> sWKN, string wkn, List<string> sISIN, string isin)
        {
            int iFin = 0;
            foreach (string sS in sWKN)
            {
                if (sS == wkn)
                    iFin++;
            }

            if (iFin == 0)
            {
                foreach (string iS in sISIN)
                {
                    if (iS == isin)
                        iFin++;
                }
            }
            return iFin;
        }

        /// <summary>
        /// Updates the balance columns of the account row only for Depot and DepotOffline accounts;
        /// another account type or a missing account is only logged, and true is still returned.
        /// False is returned only after an exception, which is also shown in a message box.
        /// </summary>
        private bool SaveKontoStand(int KontoID, Connection Db, string sSaldo = "")
        {
            try
            {
                using (RecordSet rsX = new RecordSet("SELECT * FROM Konten WHERE ID = " + KontoID.ToString(), Db))
                {
                    rsX.MoveFirst();
                    if (!rsX.EOF)
                    {
                        mibelixKontoTyp Typ = (mibelixKontoTyp)rsX.GetLong("KontoTyp");
                        if (Typ == mibelixKontoTyp.Depot || Typ == mibelixKontoTyp.DepotOffline)
                        {
                            Logger.WriteLog("Parser: Depot - Saldo für Kontonummer " + rsX.GetValue("Kontonummer") + ", Saldo: " + sSaldo + ", Datum: " + MibelixProcs.TodayHbci(), false);
                            // SaldoAbruf and SaldoStand record when the balance was stored, while
                            // SaldoDatum and SaldoZeit come from this object's properties.
                            rsX.SetValue("SaldoAbruf", MibelixProcs.TodayHbci());
                            rsX.SetValue("SaldoDatum", SaldoDatum);
                            rsX.SetValue("SaldoStand", MibelixProcs.NowHbci());
                            rsX.SetValue("SaldoZeit", SaldoZeit);
                            if (!string.IsNullOrEmpty(sSaldo)) rsX.SetValue("Saldo", sSaldo);
                            rsX.Update();
                        }
                        else
                        {
                            Logger.WriteLog("Parser: Depot: Kontotyp falsch: " + Typ.ToString() + " : Kontonummer " + rsX.GetValue("Kontonummer") + ", Kontoname: " + rsX.GetValue("KontoName"), false);

                        }
                    }
                    else
                        Logger.WriteLog("Parser: Depot - Saldo für Kontonummer: Konto nicht gefunden ", false);
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLog("Parser: Depot -  SaveKontoStand " + ex.ToString(), false);
                MessageBox.Show("Ein Fehler ist aufgetreten:\r\n" + ex.ToString(), "Parser: Depot- SaveKontoStand ", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// gibt es wkn oder isin schon mal im Depot ? => ID
        /// </summary>
        /// <param name="wkn"></param>
        /// <param name="isin"></param>
        /// <returns></returns>
        // Positionierung pro WKN oder ISIN
        private int DepotExists(int Index, string wkn, string isin, int KontoID, Connection Db, int Pos = 0)
        {
            // Returns the ID of the Pos-th (zero-based) Depot row of the account whose trimmed WKN
            // equals wkn, or whose trimmed ISIN equals isin when wkn is empty, in record-set
            // order; 0 means no such row. If rows 12 and 30 both carry the WKN and Pos is 1, 30 is
            // returned; with Pos 2 the result is 0.
            MibelixDepotdaten cDep = null;

            int iReturn = 0;
            List<int> iPos = new List<int>();
            int[] iArr = new int[5];
            iArr[0] = 0;

            int Pos1 = 0;
            int Pos2 = 0;

            using (RecordSet rs = new RecordSet("SELECT * FROM Depot WHERE KontoID = " + KontoID.ToString(), Db))
            {
                // Ab der 2. Runde, muss rausgesucht werden, wer wieder der Index ist
                if (Index > 1)
                {
                    for (int ii = 0; ii < Index; ii++)
                    {
                        // berücksichtige evtl untersaldos

                        cDep = Item(ii);
                        if (cDep.WKN == wkn && cDep.ISIN == isin)
                            iReturn++;
                    }
                }


                // An account without Depot rows returns 0 at once, so each of its holdings is
                // inserted.
                if (rs.RecordCount < 1)
                {
                    // leer, also INSERT
                    Logger.WriteLog("Parser: DepotExists -  Konto Leer", false);
                    return 0;
                }
                rs.MoveFirst();
                Logger.WriteLog("Parser: DepotExists -  Einträge: " + rs.RecordCount.ToString(), false);
                while (!rs.EOF)
                {


                    // The ISIN is consulted only when the WKN is empty, so a non-empty WKN that
                    // matches no row gives 0 even if the ISIN would match.
                    if (!string.IsNullOrEmpty(wkn))
                    {
                        if (rs.GetValue("WKN").Trim() == wkn)
                        {
                            iPos.Add(rs.GetLong("ID"));
                            if (iReturn < 1)
                                Pos1 = rs.GetLong("ID");
                            else
                                Pos2 = rs.GetLong("ID");

                            iReturn++;
                        }
                    }
                    else if (!string.IsNullOrEmpty(isin))
                    {
                        if (rs.GetValue("ISIN").Trim() == isin)
                        {
                            iPos.Add(rs.GetLong("ID"));
                            if (iReturn < 1)
                                Pos1 = rs.GetLong("ID");
                            else
                                Pos2 = rs.GetLong("ID");

                            iReturn++;
                        }
                    }
                    rs.MoveNext();
                }
            }
            if (iPos.Count > Pos)
                return iPos[Pos];

            return 0;
        }


        /// <summary>
        /// Typ 0 writes the holding's own count, balance and currency; any other Typ writes those
        /// of uSaldo, which must then be non-null.
        /// </summary>
        private void UpdateDepot(MibelixDepotdaten cDep, MibelixUntersaldo uSaldo, int ID, int Typ, Connection Db)
        {
            Logger.WriteLog("Depot: UpdateDepot " + cDep.WPName, false);
            // The row is looked up by ID, and if it no longer exists nothing is written.
            using (RecordSet rs = new RecordSet("SELECT * FROM Depot WHERE ID = " + ID.ToString(), Db))
            {
                rs.MoveFirst();
                if (!rs.EOF)
                {
                    // Haupt - oder Unterdepot ?
                    if (Typ == 0)
                    {
                        // HauptDepot
                        rs.SetValue("Anzahl", cDep.strAnzahl);
                        rs.SetValue("Saldo", cDep.Saldo);

                        rs.SetValue("Waehrung", cDep.Waehrung);
                        if (cDep.Count > 0)
                        {
                            rs.SetValue("Qualifier", cDep.Item(1).Qualifier);
                            rs.SetLong("Saldo_Code", cDep.Item(1).Code);

                        }

                    }
                    else
                    {
                        // UnterDepot uSaldo
                        rs.SetValue("Anzahl", uSaldo.Anzahl);
                        rs.SetValue("Saldo", uSaldo.Betrag);

                        rs.SetValue("Waehrung", uSaldo.Waehrung);
                        rs.SetLong("Code", uSaldo.Code);
                        rs.SetValue("Qualifier", uSaldo.Qualifier);
                        rs.SetLong("Saldo_Code", uSaldo.Code);
                    }

                    // Each descriptive column is overwritten only when the new value is non-empty
                    // or the stored one is empty, so blank values from a statement do not wipe out
                    // stored data.
                    if (!string.IsNullOrEmpty(cDep.WKN) || string.IsNullOrEmpty(rs.GetValue("WKN")))
                        rs.SetValue("WKN", cDep.WKN);
                    if (!string.IsNullOrEmpty(cDep.ISIN) || string.IsNullOrEmpty(rs.GetValue("ISIN")))
                        rs.SetValue("ISIN", cDep.ISIN);

                    // Names are cut to their first 50 characters, so a 62-character name is stored
                    // as its first 50.
                    if (!string.IsNullOrEmpty(cDep.WPName) || string.IsNullOrEmpty(rs.GetValue("WPName")))
                    rs.SetValue("WPName", cDep.WPName.Length < 51 ? cDep.WPName : cDep.WPName.Substring(0, 50));
                    if (!string.IsNullOrEmpty(cDep.Kurs.Preis) || string.IsNullOrEmpty(rs.GetValue("KursPreis")))
                        rs.SetValue("KursPreis", cDep.Kurs.Preis);
                    if (!string.IsNullOrEmpty(cDep.Kurs.Waehrung) || string.IsNullOrEmpty(rs.GetValue("KursWaehrung")))
                        rs.SetValue("KursWaehrung", cDep.Kurs.Waehrung);
                    if (!string.IsNullOrEmpty(cDep.Kurs.Datum) || string.IsNullOrEmpty(rs.GetValue("KursDatum")))
                        rs.SetValue("KursDatum", cDep.Kurs.Datum);
                    if (!string.IsNullOrEmpty(cDep.Kurs.Zeit) || string.IsNullOrEmpty(rs.GetValue("KursZeit")))
                        rs.SetValue("KursZeit", cDep.Kurs.Zeit);
                    // The exchange column is always overwritten, even with an empty value.
                    rs.SetValue("KursBoerse", cDep.Kurs.Boerse);
                    if (!string.IsNullOrEmpty(cDep.Depotbestand.Wertpapierart) || string.IsNullOrEmpty(rs.GetValue("WPArt")))
                        rs.SetValue("WPArt", cDep.Depotbestand.Wertpapierart);
                    if (!string.IsNullOrEmpty(cDep.Depotbestand.Kaufdatum) || string.IsNullOrEmpty(rs.GetValue("Kaufdatum")))
                        rs.SetValue("Kaufdatum", cDep.Depotbestand.Kaufdatum);
                    // A purchase price whose amount evaluates to 0 is never written, so a stored
                    // price survives statements that report none.
                    if(MibelixProcs.BetragWert(cDep.Depotbestand.Kaufpreis) != 0)
                    {
                        //Nur dann updaten, wenn der Wert nicht 0.0 sonst Datenmüll
                        if (!string.IsNullOrEmpty(cDep.Depotbestand.Kaufpreis) || string.IsNullOrEmpty(rs.GetValue("Kaufpreis")))
                        {
                            rs.SetValue("Kaufpreis", cDep.Depotbestand.Kaufpreis);
                            Logger.WriteLog("Depot: UpdateDepot, Kaufpreis: Updated", false);
                        }
                    }
                    rs.SetValue("xchgWaehrung1", cDep.Exchange(0, "")); // Waehrung
                    rs.SetValue("xchgWaehrung2", cDep.Exchange(1, "")); // Waehrung
                    rs.SetValue("xchgKurs", cDep.Exchange(2, "")); //Kurs

                    rs.Update();
                }
            }
        }


        /// <summary>
        /// Appends one Depot row: Typ 0 stores the holding itself, Typ 1 one of its sub-balances,
        /// and Index goes into the nr column.
        /// </summary>
        private void InsertDepot(MibelixDepotdaten cDep, MibelixUntersaldo uSaldo, int KontoID, int Index, int Typ, Connection Db)
        {
            Logger.WriteLog("Depot: InsertDepot, Add " + cDep.WPName, false);
            // The new ID is the current maximum plus one, read before the row is added.
            int ID = Db.GetMax("ID", "Depot") + 1;
            // The selected rows are not read; the record set serves only for AddNew.
            using (RecordSet rs = new RecordSet("SELECT * FROM Depot WHERE ID = 0", Db))
            {
                rs.AddNew();
                rs.SetLong("id", ID);

                rs.SetLong("typ", Typ);
                rs.SetLong("nr", Index);
                rs.SetLong("KontoID", KontoID);
                if (Typ == 0)
                {
                    rs.SetValue("Anzahl", cDep.strAnzahl);
                    rs.SetValue("Saldo", cDep.Saldo);
                    rs.SetValue("Waehrung", cDep.Waehrung);
                    if (cDep.Count > 0)
                    {
                        rs.SetValue("Qualifier", cDep.Item(1).Qualifier);
                        rs.SetLong("Saldo_Code", cDep.Item(1).Code);
                    }
                }
                else
                {
                    rs.SetValue("Anzahl", uSaldo.Anzahl);
                    rs.SetValue("Saldo", uSaldo.Betrag);
                    rs.SetValue("Waehrung", uSaldo.Waehrung);
                    rs.SetLong("Code", uSaldo.Code);
                    rs.SetValue("Qualifier", uSaldo.Qualifier);
                    rs.SetLong("Saldo_Code", uSaldo.Code);
                }

                rs.SetValue("WKN", cDep.WKN);
                rs.SetValue("ISIN", cDep.ISIN);
                rs.SetValue("WPName", cDep.WPName.Length < 51 ? cDep.WPName : cDep.WPName.Substring(0, 50));
                rs.SetValue("KursPreis", cDep.Kurs.Preis);
                rs.SetValue("KursWaehrung", cDep.Kurs.Waehrung);
                rs.SetValue("KursDatum", cDep.Kurs.Datum);
                rs.SetValue("KursZeit", cDep.Kurs.Zeit);
                rs.SetValue("KursBoerse", cDep.Kurs.Boerse);
                rs.SetValue("WPArt", cDep.Depotbestand.Wertpapierart);
                rs.SetValue("Kaufdatum", cDep.Depotbestand.Kaufdatum);
                rs.SetValue("Kaufpreis", cDep.Depotbestand.Kaufpreis);
                rs.SetValue("xchgWaehrung1", cDep.Exchange(0, ""));
                rs.SetValue("xchgWaehrung2", cDep.Exchange(1, ""));
                rs.SetValue("xchgKurs", cDep.Exchange(2, ""));
                rs.Update();
            }
        }
        /// <summary>
        /// Writes one DepotOrder row from cMT502 and returns false after a parse failure or an
        /// exception, each shown in a message box. With non-empty mt502 the text is parsed into a
        /// new order object; with empty text the order already held in Order is written and the row
        /// gets flag 1.
        /// </summary>
        public bool WriteOrderToDatabase(int KontoID, string Waehrung, int id, bool edit, string mt502, Connection Db)
        {
            try
            {
                string sSelect = "";
                bool bInsert = false;

                int iFlag = 0; // aufgegeben, wenn passt dann auf 0

                if (!string.IsNullOrEmpty(mt502))
                {
                    cMT502 = new MibelixMT502();
                    if (!cMT502.Parse(mt502))
                    {
                        Logger.WriteLog("Depot: WriteOrderToDatabase, Konnte mt502 nicht parsen", false);
                        MessageBox.Show("Ein Fehler ist aufgetreten:\r\nKonnte die mt502 Daten nicht parsen", "Depot: WriteOrderToDatabase ", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                }
                else
                    iFlag = 1;


                // An existing row is updated only when editing with a non-zero id; otherwise a new
                // row is added with the current maximum ID plus one.
                if (edit && id != 0)
                    sSelect = "select * from DepotOrder where ID = " + id.ToString();
                else
                {
                    // neu                   
                    sSelect = "SELECT * FROM DepotOrder WHERE ID = 0";
                    bInsert = true;
                }

                using (RecordSet rs = new RecordSet(sSelect, Db))
                {
                    if (bInsert)
                    {
                        int iNewID = Db.GetMax("ID", "DepotOrder") + 1;
                        rs.AddNew();
                        rs.SetLong("ID", iNewID);
                        id = iNewID; // fürMaxhalGetRows
                    }

                    rs.SetLong("KontoID", KontoID);
                    rs.SetBool("Kauf", cMT502.Buy);
                    rs.SetValue("WKN", cMT502.WKN);
                    rs.SetValue("ISIN", cMT502.ISIN);
                    rs.SetValue("WPName", cMT502.WPName);
                    rs.SetValue("Boerse", cMT502.Boerse);
                    rs.SetValue("Menge", cMT502.Anzahl);
                    rs.SetValue("Kaufpreis", cMT502.Kaufpreis);

                    // FAMT without a price is stored with unit "%", while FAMT with a price and
                    // UNIT are stored as pieces, and any other type gets an empty unit. The
                    // currency is always the passed Waehrung.
                    if (cMT502.AnzahlTyp == "FAMT")
                    {
                        // Stpchwert
                        if (cMT502.Kaufpreis == "")
                        {
                            // in % 

                            rs.SetValue("Einheit", "%");
                            rs.SetValue("Waehrung", Waehrung);
                        }
                        else
                        {
                            // Stchpreis fiktiv, Stckzahl = gesamtbetrag/Stckpreis
                            // auspreisen kann ich auch als Stckpreis

                            rs.SetValue("Einheit", "Stk.");
                            rs.SetValue("Waehrung", Waehrung);
                        }

                    }
                    else if (cMT502.AnzahlTyp == "UNIT")
                    {
                        // Stpchwert
                        rs.SetValue("Einheit", "Stk.");
                        rs.SetValue("Waehrung", Waehrung);
                    }
                    else
                    {
                        rs.SetValue("Einheit", "");
                        rs.SetValue("Waehrung", Waehrung);
                    }

                    rs.SetValue("LimitArt", cMT502.LimitArt);
                    rs.SetValue("LimitMenge", cMT502.LimitPreis.Wert);
                    rs.SetValue("LimitStatus", cMT502.LimitPreis.Datum);

                    rs.SetValue("Gueltigkeit", cMT502.LimitGuelt);
                    rs.SetValue("GueltDatum", MibelixProcs.ConvDateString2Hbci(cMT502.LimitDatum));
                    rs.SetValue("sonder", cMT502.SonderBed);
                    rs.SetValue("Zusatz", cMT502.KursArt);
                    rs.SetValue("Fon", cMT502.Fon);

                    rs.SetLong("flag", iFlag);
                    // Flag 1 sets Status 6 and takes Datum from the order's limit date. An edit
                    // with parsed text sets Status -1 and today's date, and a new order from
                    // parsed text leaves Status and Datum unset.
                    if (iFlag == 1)
                    {
                        rs.SetLong("Status", 6);
                        rs.SetValue("Datum", MibelixProcs.ConvDateString2Hbci(cMT502.LimitDatum));
                    }
                    else if (edit)
                    {
                        rs.SetLong("Status", -1);
                        rs.SetValue("Datum", MibelixProcs.TodayHbci());
                    }
                    // Zeit is set on every write, whether insert or update.
                    rs.SetValue("Zeit", MibelixProcs.NowHbci());
                    rs.Update();


                }
            }
            catch (Exception ex)
            {
                Logger.WriteLog("Depot: WriteOrderToDatabase " + ex.ToString(), false);
                MessageBox.Show("Ein Fehler ist aufgetreten:\r\n" + ex.ToString(), "Depot: WriteOrderToDatabase ", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Appends a history row dated today for a holding (Typ 0) or one of its sub-balances (any
        /// other Typ), using the table's maximum ID plus one.
        /// </summary>
        public void WriteToDepotverlauf(MibelixDepotdaten cDep, MibelixUntersaldo cUSaldo, int KontoID, int DepotID, int Typ, Connection Db)
        {
            using (RecordSet rs4 = new RecordSet("SELECT * FROM DepotVerlauf WHERE ID = 0", Db))
            {
                Logger.WriteLog("Depot: WriteToDepotverlauf, Add " + cDep.WPName, false);
                rs4.AddNew();
                int ID = Db.GetMax("ID", "DepotVerlauf") + 1;
                rs4.AddNew();
                rs4.SetLong("ID", ID);

                rs4.SetLong("Typ", Typ);
                rs4.SetLong("KontoID", KontoID);
                rs4.SetLong("DepotID", DepotID);
                if (Typ == 0)
                {
                    rs4.SetValue("Anzahl", cDep.strAnzahl);
                    rs4.SetValue("Saldo", cDep.Saldo);

                }
                else
                {
                    rs4.SetValue("Anzahl", cUSaldo.Anzahl);
                    rs4.SetValue("Saldo", cUSaldo.Betrag);
                }
                rs4.SetValue("Datum", MibelixProcs.TodayHbci());


                rs4.Update();
            }
        }

        /// <summary>
        /// Returns the next free ID: the largest ID in Table plus one.
        /// </summary>
        private int FindLastID(string Table, Connection Db)
        {
            return Db.GetMax("ID", Table) + 1;
        }


    }

    /// <summary>
    /// Purchase data of one holding; UpdateDepot and InsertDepot copy its Wertpapierart, Kaufdatum
    /// and Kaufpreis into the Depot row.
    /// </summary>
    public class MibelixDepotbestand
    {
        public string Waehrung { get; set; }
        public string Wertpapierart { get; set; }
        public string Kaufdatum { get; set; }
        public string Kaufpreis { get; set; }
        public string KaufWaehrung { get; set; }
        public string Faelligdatum { get; set; }

        public MibelixDepotbestand()
        {
        }

    }




}
