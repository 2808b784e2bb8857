/*
 * Reads booked or unbooked turnovers of one account from the database into a list. Each Read
 * method checks the function permission, the login and the per-account read right. It then opens
 * the shared connection, replaces the list and closes the connection again. Read returns rows in
 * BuchungsID order, optionally within a date range. ReadLast and ReadUngebucht walk backwards from
 * the last row and stop at a limit. AddUms maps one row and takes the account fields from
 * Global.Konten, which must already hold the account.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Parser;
using System.Windows.Forms;


namespace Mibelix.Banco.NetApi
{
    public class clsUmsatz
    {
        /// <summary>
        /// The public list behind Item and Count. Each Read method clears it before filling it.
        /// </summary>
        public List<MibelixUmsatz> mUmsatz = new List<MibelixUmsatz>();

        public int Count
        {
            get {
                return mUmsatz.Count;
            }
        }

        public MibelixUmsatz Item(int Index)
        {
            if (Index >= 0 && Index < Count) {
                return mUmsatz[Index];
            }
            return null;
        }


        /// <summary>
        /// Read umsäte hierarchically ordered
        /// </summary>
        /// <param name="KontoID">Konto to read</param>
        /// <returns>successfull?</returns>
        public bool Read(int KontoID, string VonDatum = "", string BisDatum = "")
        {
            if (!Global.IsAllowed(enFunctions.UmsDB)) // not allowed to request DB
                return false;

            if (!Global.User.IsLoggedIn)              // User not logged in
                return false;

            if (!BralaLia.Rechte.HasRight(BralaLia.mibelixRights.IsUmsLesen, KontoID)) {
                Global.Error.SetLastError(ErrCodes.NoRights, "");
                return false;
            }
            if (Global.OpenDB()) {
                mUmsatz.Clear();
                string Select = "";
                // An empty VonDatum ignores BisDatum and reads the whole account. With VonDatum
                // set, BisDatum is used only when it is exactly eight characters; otherwise the
                // read has no upper bound.
                if (VonDatum == "") {
                    Select = "SELECT * FROM Umsätze " +
                             "WHERE KontoID = " + KontoID + " " +
                             "ORDER BY BuchungsID";
                }
                else {
                    if (string.IsNullOrWhiteSpace(BisDatum) || BisDatum.Length != 8) {
                        Select = "SELECT * FROM Umsätze " +
                                "WHERE KontoID = " + KontoID + " " +
                                "AND Buchungsdatum >= '" + SqlText(VonDatum) + "' " +
                                "ORDER BY BuchungsID";
                    }
                    else {
                        Select = "SELECT * FROM Umsätze " +
                                "WHERE KontoID = " + KontoID + " " +
                                "AND Buchungsdatum >= '" + SqlText(VonDatum) + "' " +
                                "AND Buchungsdatum <= '" + SqlText(BisDatum) + "' " +
                                "ORDER BY BuchungsID";
                    }
                }
                RecordSet rsUmsatz = new RecordSet(Select, Global.Db);
                // When the recordset did not open, the method still returns true, with an empty
                // list.
                if (rsUmsatz.State() == (int)Mibelix.Banco.Db.mibelixDbConnState.Open) {
                    rsUmsatz.MoveFirst();
                    while (!rsUmsatz.EOF) {
                        AddUms(rsUmsatz, KontoID);
                        rsUmsatz.MoveNext();
                    }
                    rsUmsatz.Close();
                }
                Global.CloseDB();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Doubles single quotes so the value stays inside its SQL string literal. For example, a'b
        /// becomes a''b, and null becomes an empty string.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }

        /// <summary>
        /// Read the last Umsätze hierarchically ordered
        /// </summary>
        /// <param name="KontoID">Konto to read</param>
        /// <param name="Number">max Number of Umsätze</param>
        /// <returns>succesfull?</returns>
        public bool ReadLast(int KontoID, int Number, bool Ungelesen = false)
        {
            if (!Global.IsAllowed(enFunctions.UmsDB)) // not allowed to request DB
                return false;

            if (!Global.User.IsLoggedIn)              // User not logged in
                return false;

            if (!BralaLia.Rechte.HasRight(BralaLia.mibelixRights.IsUmsLesen, KontoID)) {
                Global.Error.SetLastError(ErrCodes.NoRights, "");
                return false;
            }

            if (Global.OpenDB()) {
                mUmsatz.Clear();
                RecordSet rsUmsatz = new RecordSet("SELECT * FROM Umsätze " +
                                                      "WHERE KontoID = " + KontoID + " " +
                                                      "ORDER BY BuchungsID", Global.Db);
                if (rsUmsatz.State() == (int)Mibelix.Banco.Db.mibelixDbConnState.Open) {
                    rsUmsatz.MoveLast();
                    while (!rsUmsatz.BOF) {
                        AddUms(rsUmsatz, KontoID);
                        if (mUmsatz.Count >= Number)
                            break;
                        rsUmsatz.MovePrevious();
                    }
                    rsUmsatz.Close();
                }
                Global.CloseDB();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Read all ungebuchten Umsätze (eq "Alle Umsätze abrufen")
        /// </summary>
        /// <param name="KontoID">Konto to read</param>
        /// <returns>successfull?</returns>
        public bool ReadUngebucht(int KontoID, int Number = -1)
        {
            if (Global.IsAllowed(enFunctions.UmsDB))
                if (Global.User.IsLoggedIn)
                    if (BralaLia.Rechte.HasRight(BralaLia.mibelixRights.IsUmsLesen, KontoID)) {
                        if (Global.OpenDB()) {
                            mUmsatz.Clear();
                            RecordSet rsUmsatz = new RecordSet("SELECT * FROM OffeneUmsätze " +
                                                      "WHERE KontoID = " + KontoID + " " +
                                                      "AND Typ = " + (int)mibelixOffeneUmsatzTyp.Ungebucht + " " +
                                                      "ORDER BY ID", Global.Db);
                            if (rsUmsatz.State() == (int)Mibelix.Banco.Db.mibelixDbConnState.Open) {
                                rsUmsatz.MoveLast();
                                while (!rsUmsatz.BOF) {
                                    AddUms(rsUmsatz, KontoID);
                                    // -1 disables the limit, so the walk runs until BOF.
                                    if (Number != -1 && mUmsatz.Count >= Number)
                                        break;
                                    rsUmsatz.MovePrevious();
                                }
                                rsUmsatz.Close();
                            }
                            Global.CloseDB();
                            return true;
                        }
                    }
                    else {
                        Global.Error.SetLastError(ErrCodes.NoRights, "");
                    }
            return false;
        }

        /// <summary>
        /// Account number, BLZ and currency come from the loaded account list, so KontoID must be
        /// present in Global.Konten. The lookup runs three times per row.
        /// </summary>
        private void AddUms(RecordSet rsUms, int KontoID)
        {
            MibelixUmsatz ums = new MibelixUmsatz();

            ums.Konto.Nummer = Global.Konten.ItemByKontoID(KontoID).KontoNummer;
            ums.Konto.BLZ = Global.Konten.ItemByKontoID(KontoID).BLZ_Konto;
            ums.Konto.Waehrung = Global.Konten.ItemByKontoID(KontoID).KontoWährung;
            // The Name and Vwz columns are passed to SetAll with a tab as separator.
            ums.Name.SetAll(rsUms.GetValue("Name"), '\t');
            ums.BuchungsID = rsUms.GetValue("BuchungsID");
            ums.Buchungsdatum = rsUms.GetValue("BuchungsDatum");
            ums.Wertstellungsdatum = rsUms.GetValue("WertstellungsDatum");
            ums.Buchungstext = rsUms.GetValue("Buchungstext");
            ums.Betrag.Wert = rsUms.GetValue("Betrag");
            ums.Betrag.Waehrung = rsUms.GetValue("Währung");
            ums.VWZ.SetAll(rsUms.GetValue("Vwz"), '\t');
            ums.Kategorie = rsUms.GetLong("Kategorie");

            ums.GegenKonto.Nummer = rsUms.GetValue("KontoNummer");
            ums.GegenKonto.BLZ = rsUms.GetValue("BLZ_Konto");

            ums.AnfangsSaldo.Wert = rsUms.GetValue("SaldoVor");
            ums.SchlussSaldo.Wert = rsUms.GetValue("SaldoNach");
            ums.AuszugNr = rsUms.GetLong("AuszugNummer").ToString();
            ums.Primanota = rsUms.GetValue("Primanota");
            ums.Ref = rsUms.GetValue("Referenz");
            ums.EndToEndID = rsUms.GetValue("EndToEndId");
            ums.GVCode = rsUms.GetValue("GVCode");
            mUmsatz.Add(ums);
            ums = null;
        }

        public string MT940
        {
            get {
                return "";
            }
            set {
            }
        }
    }
}
