/*
 * Holds the process-wide state that the API classes share: one database connection, the error,
 * account, online, turnover and user objects, and the database path. It also writes new pending
 * orders into the Aufträge table. Callers open the connection with OpenDB, work through Db and
 * release it with CloseDB. CloseDB resets Db to null, so the next OpenDB reconnects from DbPfad.
 * The Add methods take the current maximum ID plus one, append a row with Status NeuAbruf and
 * return that ID. AddZahlung instead returns 0 when it stops before writing. DeleteOffenAuftr
 * removes rows that are still in that status.
 */
using System;
using System.Windows.Forms;

namespace Mibelix.Banco.NetApi
{
    internal static class Global
    {
        /// <summary>
        /// The single shared connection. When it is null or its State is not Open, OpenDB must
        /// reconnect before anything else uses it.
        /// </summary>
        public static Mibelix.Banco.Db.Connection Db;

        public static clsError Error;
        public static clsKonten Konten;
        public static clsOnline Online;
        public static clsUmsatz Umsatz;
        public static clsUser User;

        /// <summary>
        /// The path handed to clsSecure.OpenConnection. It must be set before the first OpenDB call
        /// that has no open connection to reuse.
        /// </summary>
        public static string DbPfad;


        /// <summary>
        /// Reuses Db while its State reports Open and otherwise reopens it from DbPfad. If the
        /// connection still is not open, it records ErrCodes.OpenDatabase in Error and returns
        /// false, so Error must already be assigned.
        /// </summary>
        public static bool OpenDB()
        {
            if (Db == null || Db.State() != (int)Mibelix.Banco.Db.mibelixDbConnState.Open) {
                Db = Mibelix.Banco.Secure.clsSecure.OpenConnection(DbPfad);
            }
            if (Db.State() == (int)Mibelix.Banco.Db.mibelixDbConnState.Open)
                return true;

            Error.SetLastError(ErrCodes.OpenDatabase, "");
            return false;
        }

        /// <summary>
        /// After the first call Db is null, so a second call does nothing until OpenDB runs again.
        /// </summary>
        public static void CloseDB()
        {
            if (Db != null) {
                Db.Close();
                Db = null;
            }
        }

        /// <summary>
        /// Leaves the check itself to clsCheckSum and records ErrCodes.FunctionInvalid on refusal,
        /// so callers only need to test the return value.
        /// </summary>
        public static bool IsAllowed(enFunctions Funktion)
        {
            bool result = clsCheckSum.IsAllowed(Funktion);
            if (!result)
                Error.SetLastError(ErrCodes.FunctionInvalid, "");

            return result;
        }

        /// <summary>
        /// Creates a pending HKKAZ order for one account and returns its ID. The ID is the current
        /// maximum plus one: with IDs up to 41 present, the new row gets 42. An empty DatumVon or
        /// DatumBis is stored as an empty string.
        /// </summary>
        public static int AddHKKAZ(int KontoID, string DatumVon = "", string DatumBis = "")
        {
            int lNewID = FindLastID("Aufträge") + 1;
            // The ID = 0 query only supplies an updatable recordset over Aufträge for AddNew. Any
            // rows it returns are not used.
            Mibelix.Banco.Db.RecordSet rsAuftr = new Mibelix.Banco.Db.RecordSet("SELECT * FROM Aufträge WHERE ID = 0", Db);
            rsAuftr.AddNew();
            rsAuftr.SetLong("ID", lNewID);
            rsAuftr.SetLong("Typ", (int)mibelixAuftrsTyp.Request);
            rsAuftr.SetValue("Kennung", "HKKAZ");
            rsAuftr.SetLong("Status", (int)eStatus.NeuAbruf);
            rsAuftr.SetLong("KontoID", KontoID);
            rsAuftr.SetValue("DatumVon", DatumVon);
            rsAuftr.SetValue("DatumBis", DatumBis);
            // Date and time are written in the HBCI text format produced by the Procs helpers, the
            // same way as in the other Add methods.
            rsAuftr.SetValue("Datum", Mibelix.Banco.Procs.MibelixProcs.TodayHbci());
            rsAuftr.SetValue("Zeit", Mibelix.Banco.Procs.MibelixProcs.NowHbci());
            rsAuftr.Update();
            rsAuftr.Close();
            return lNewID;
        }

        /// <summary>
        /// Identical to AddHKKAZ except that Kennung is HKCAZ.
        /// </summary>
        public static int AddHKCAZ(int KontoID, string DatumVon = "", string DatumBis = "")
        {
            int lNewID = FindLastID("Aufträge") + 1;
            Mibelix.Banco.Db.RecordSet rsAuftr = new Mibelix.Banco.Db.RecordSet("SELECT * FROM Aufträge WHERE ID = 0", Db);
            rsAuftr.AddNew();
            rsAuftr.SetLong("ID", lNewID);
            rsAuftr.SetLong("Typ", (int)mibelixAuftrsTyp.Request);
            rsAuftr.SetValue("Kennung", "HKCAZ");
            rsAuftr.SetLong("Status", (int)eStatus.NeuAbruf);
            rsAuftr.SetLong("KontoID", KontoID);
            rsAuftr.SetValue("DatumVon", DatumVon);
            rsAuftr.SetValue("DatumBis", DatumBis);
            rsAuftr.SetValue("Datum", Mibelix.Banco.Procs.MibelixProcs.TodayHbci());
            rsAuftr.SetValue("Zeit", Mibelix.Banco.Procs.MibelixProcs.NowHbci());
            rsAuftr.Update();
            rsAuftr.Close();
            return lNewID;
        }

        /// <summary>
        /// Balance order. It is built like AddHKKAZ but carries no date range, so DatumVon and
        /// DatumBis are not set.
        /// </summary>
        public static int AddHKSAL(int KontoID)
        {
            int lNewID = FindLastID("Aufträge") + 1;
            Mibelix.Banco.Db.RecordSet rsAuftr = new Mibelix.Banco.Db.RecordSet("SELECT * FROM Aufträge WHERE ID = 0", Db);
            rsAuftr.AddNew();
            rsAuftr.SetLong("ID", lNewID);
            rsAuftr.SetLong("KontoID", KontoID);
            rsAuftr.SetLong("Typ", (int)mibelixAuftrsTyp.Request);
            rsAuftr.SetValue("Kennung", "HKSAL");
            rsAuftr.SetLong("Status", (int)eStatus.NeuAbruf);
            rsAuftr.SetLong("KontoID", KontoID);
            rsAuftr.SetValue("Datum", Mibelix.Banco.Procs.MibelixProcs.TodayHbci());
            rsAuftr.SetValue("Zeit", Mibelix.Banco.Procs.MibelixProcs.NowHbci());
            rsAuftr.Update();
            rsAuftr.Close();
            return lNewID;
        }


        /// <summary>
        /// Builds a payment order from Daten, and Typ selects the code stored in Kennung. On
        /// success it returns the new ID. It returns 0 after a message box when Typ is unsupported
        /// or the DTAZV text cannot be built; in those cases Update is not reached.
        /// </summary>
        public static int AddZahlung(eZahlTyp Typ, int KontoID, AuftragsDaten Daten)
        {
            int lNewID = FindLastID("Aufträge") + 1;
            Mibelix.Banco.Db.RecordSet rsAuftr = new Mibelix.Banco.Db.RecordSet("SELECT * FROM Aufträge WHERE ID = 0", Db);

            string sKonto, sBLZ;

            rsAuftr.AddNew();
            rsAuftr.SetLong("ID", lNewID);
            rsAuftr.SetLong("Typ", (int)mibelixAuftrsTyp.Request);
            rsAuftr.SetLong("Status", (int)eStatus.NeuAbruf);
            rsAuftr.SetLong("KontoID", KontoID);
            rsAuftr.SetValue("Datum", Mibelix.Banco.Procs.MibelixProcs.TodayHbci());
            rsAuftr.SetValue("Zeit", Mibelix.Banco.Procs.MibelixProcs.NowHbci());

            // meistens wird die Empfängerdaten nicht gepflegt, da sie insbesondere bei
            // SEPA nicht keiner ernsthaft verwendet
            sKonto = Daten.GegenKonto.Nummer;
            sBLZ = Daten.GegenKonto.BLZ;

            // A non-empty IBAN overrides Nummer and a non-empty BIC overrides BLZ, each
            // independently. EmpfKonto and EmpfBLZ can therefore hold either the old or the SEPA
            // form of each identifier.
            if (Daten.GegenKonto.IBAN != "")
                sKonto = Daten.GegenKonto.IBAN;

            if (Daten.GegenKonto.BIC != "")
                sBLZ = Daten.GegenKonto.BIC;

            rsAuftr.SetValue("EmpfKonto", sKonto);
            rsAuftr.SetValue("EmpfBLZ", sBLZ);
            rsAuftr.SetValue("Name", Daten.Empfaenger.Name);

            rsAuftr.SetValue("Betrag", Daten.Betrag.Wert);
            rsAuftr.SetValue("Währung", Daten.Betrag.Waehrung);

            rsAuftr.SetValue("Vwz", Daten.Verwendungszweck);
            rsAuftr.SetLong("KategorieID", 0);
            rsAuftr.SetValue("TextSchl", Daten.TextSchl);
            // Mandatsref + Ausstelldatum + Sequenz werden zusammen gefasst
            rsAuftr.SetValue("Mandatsref", Daten.Mandatsref + "\t" + Daten.AusstellDatum + "\t" + Daten.Sequenz);
            rsAuftr.SetValue("GläubigerID", Daten.GläubigerID);
            rsAuftr.SetValue("EndToEndID", Daten.EndToEndID);

            // The four date-bound types store AusfDatum in its own column. HKCCS stores no
            // execution date, and the foreign transfer carries its date inside the DTAZV text in
            // Memo.
            switch (Typ) {
                case eZahlTyp.Ueberweisung:
                    rsAuftr.SetValue("Kennung", "HKCCS");
                    break;
                case eZahlTyp.BasisLastschrift:
                    rsAuftr.SetValue("Kennung", "HKDSE");
                    rsAuftr.SetValue("AusfDatum", Daten.AusfDatum);
                    break;
                case eZahlTyp.FirmenLastschrift:
                    rsAuftr.SetValue("Kennung", "HKBSE");
                    rsAuftr.SetValue("AusfDatum", Daten.AusfDatum);
                    break;
                case eZahlTyp.Cor1Lastschrift:
                    rsAuftr.SetValue("Kennung", "HKDSC");
                    rsAuftr.SetValue("AusfDatum", Daten.AusfDatum);
                    break;
                case eZahlTyp.TerminUeberweisung:
                    rsAuftr.SetValue("Kennung", "HKCSE");
                    rsAuftr.SetValue("AusfDatum", Daten.AusfDatum);
                    break;
                case eZahlTyp.Auslandsueberweisung:
                    rsAuftr.SetValue("Kennung", "HKAUB");
                    // An empty result means pGetAuslandsDaten has already rejected the data and
                    // shown its own message. A second message follows here before returning 0.
                    string dtazvdaten = pGetAuslandsDaten(Daten, KontoID);
                    if (dtazvdaten == "") {
                        MessageBox.Show("DTAZV konnte nicht generiert werden");
                        return 0;
                    }
                    rsAuftr.SetValue("Memo", dtazvdaten);
                    break;
                default:
                    MessageBox.Show("Diese Zahlungs-Art wird nicht unterstützt: " + Typ.ToString());
                    return 0;
            }
            rsAuftr.Update();
            rsAuftr.Close();
            return lNewID;
        }


        /// <summary>
        /// Converts the order into a DTAZV record via the Parser classes and returns its text. It
        /// returns an empty string when AusfDatum is not exactly eight characters, or the bank
        /// country code is not two or three characters long. The ordering account fields are filled
        /// only when Konten is loaded and holds KontoID.
        /// </summary>
        private static string pGetAuslandsDaten(AuftragsDaten AufDaten, int KontoID)
        {
            if (AufDaten.AusfDatum.Length != 8) {
                MessageBox.Show("Kein gültiges Ausführungsdatum");
                return "";
            }
            if (AufDaten.Bankdaten.Land.Length < 2 ||
                           AufDaten.Bankdaten.Land.Length > 3) {
                MessageBox.Show("Kein gültige Länderkennnung in Bankdaten.Land");
                return "";
            }

            Mibelix.Banco.Parser.MibelixDTAZVDaten DtazvDaten = new Mibelix.Banco.Parser.MibelixDTAZVDaten();

            DtazvDaten.Betrag.Wert = AufDaten.Betrag.Wert;
            DtazvDaten.Betrag.Waehrung = AufDaten.Betrag.Waehrung;
            DtazvDaten.GegenKonto.IBAN = AufDaten.GegenKonto.IBAN;
            DtazvDaten.GegenKonto.BIC = AufDaten.GegenKonto.BIC;
            DtazvDaten.VWZ.SetAll(AufDaten.Verwendungszweck, '\t');

            if (Konten != null) {
                MibelixKontoDaten konto = Konten.ItemByKontoID(KontoID);
                if (konto != null) {
                    DtazvDaten.Konto.IBAN = konto.IBAN;
                    DtazvDaten.Konto.BIC = konto.BIC;
                    DtazvDaten.Konto.BLZ = konto.BLZ_Konto;
                    DtazvDaten.Konto.Nummer = konto.KontoNummer;
                    DtazvDaten.Konto.Waehrung = konto.KontoWährung;
                    DtazvDaten.Auftraggeber.Name = konto.Inhaber.Replace("\t", "");
                }
            }
            // AusfDatum has passed the eight-character check above, so the HBCI date conversion
            // always receives a full-length string.
            DtazvDaten.AusfDatum = Mibelix.Banco.Procs.MibelixProcs.ConvHbci2Date(AufDaten.AusfDatum);

            DtazvDaten.Empfaenger.Name = AufDaten.Empfaenger.Name;
            DtazvDaten.Empfaenger.Strasse = AufDaten.Empfaenger.Strasse;
            DtazvDaten.Empfaenger.Ort = AufDaten.Empfaenger.Ort;
            DtazvDaten.Empfaenger.Land = AufDaten.Empfaenger.Land;

            DtazvDaten.GegenBank.Name = AufDaten.Bankdaten.Name;
            DtazvDaten.GegenBank.Strasse = AufDaten.Bankdaten.Strasse;
            DtazvDaten.GegenBank.Ort = AufDaten.Bankdaten.Ort;
            DtazvDaten.GegenBank.Land = AufDaten.Bankdaten.Land;

            DtazvDaten.Auftraggeber.Strasse = AufDaten.Auftraggeber.Strasse;
            DtazvDaten.Auftraggeber.Ort = AufDaten.Auftraggeber.Ort;
            // The ordering party's country is fixed to DE and does not come from the account or
            // order data.
            DtazvDaten.Auftraggeber.Land = "DE";

            // Only the first two characters are kept, and shorter values become empty. For
            // example, "ABC" gives "AB", while "A" gives "". Zahlungsart below follows the same
            // rule.
            if (AufDaten.Entgeltregel.Length > 1)
                DtazvDaten.Entgelt = AufDaten.Entgeltregel.Substring(0, 2);
            else
                DtazvDaten.Entgelt = "";

            if (AufDaten.Zahlungsart.Length > 1)
                DtazvDaten.Zahlungsart = AufDaten.Zahlungsart.Substring(0, 2);
            else
                DtazvDaten.Zahlungsart = "";

            Mibelix.Banco.Parser.MibelixDTAZV Dtazv = new Mibelix.Banco.Parser.MibelixDTAZV(DtazvDaten);
            return Dtazv.DTAZV;
        }

        /// <summary>
        /// Returns the largest ID in sTable as reported by GetMax on the shared connection, so Db
        /// must be open. The Add methods add one to get the next ID.
        /// </summary>
        public static int FindLastID(string sTable)
        {
            Mibelix.Banco.Db.RecordSet rs = new Mibelix.Banco.Db.RecordSet();
            int lMax = rs.GetMax("ID", sTable, Db);
            rs = null;
            return lMax;
        }

        /// <summary>
        /// Removes every order still in status NeuAbruf, meaning the rows written by the Add
        /// methods that no later step has moved to another status. It needs an open Db.
        /// </summary>
        public static void DeleteOffenAuftr()
        {
            Db.Execute("DELETE FROM Aufträge WHERE Status = " + (int)eStatus.NeuAbruf);
        }

    }
}
