/*
 * Finishes a batch order (Sammelauftrag) after it has been sent. SammelNachSend marks the order as
 * sent and, for periodic orders with certain codes, calls SammelCopyAuftrag to plan the next run.
 * The copy duplicates the header row with its due date moved forward by GetNextTermin, then
 * duplicates every SammelEinzel item under the new header ID. Dates are eight-digit year-month-day
 * strings, converted by ConvHbci2Date and MibelixProcs.ConvDate2Hbci.
 */
using Mibelix.Banco.Db;
using Mibelix.Banco.Procs;
using System;

namespace Mibelix.Banco.NetClient
{
    static class clsSammel
    {

        /// <summary>
        /// Returns false if the batch order does not exist or a database error occurs, and true
        /// once the original is marked.
        /// </summary>
        public static bool SammelNachSend(int SammelID)
        {
            try
            {
                Log.Add("SammelNachSend");

                Db.RecordSet rsSammel = new RecordSet("SELECT * FROM Sammelaufträge WHERE ID = " + SammelID.ToString(), Global.DbConn);
                if (rsSammel.RecordCount == 0 || rsSammel.EOF)
                {
                    Log.Add("  Sammelauftrag nicht gefunden: " + SammelID.ToString());
                    return false;
                }

                string Kennung = rsSammel.GetValue("Kennung");
                int iTurnus = rsSammel.GetLong("Turnus");
                //  periodische Sammel werden immer mit einem neuen auftrag geplant
                if (iTurnus > 0)
                {
                    // Only these codes are copied; a periodic order with another code is only
                    // marked as sent. The copy's return value is not checked, so the original is
                    // marked even if copying failed.
                    if (Kennung == "HKSUB" || Kennung == "HKSLA" || Kennung == "HKCCM" || 
                        Kennung == "HKCME" || Kennung == "HKDME" || Kennung == "HKBME" ||
                        Kennung == "HKDMC")
                    {
                        Log.Add("  SammelCopyAuftrag");
                        SammelCopyAuftrag(SammelID);
                    }
                }

                // Status 1 and today's date are set on every order that reaches this point,
                // periodic or not.
                rsSammel.SetLong("Status", 1);
                rsSammel.SetValue("Datum", MibelixProcs.TodayHbci());
                rsSammel.Update();
                return true;
            }
            catch (Exception Err)
            {
                Log.Add("SammelNachSend: Fehler: " + Err.ToString());
                return false;
            }
        }


        /// <summary>
        /// Kopie eines periodischen Sammelauftrag für die nächste Fälligkeit erstellen
        /// </summary>
        private static bool SammelCopyAuftrag(int SammelID)
        {
            // The copy is made in two separately guarded steps. If the header is written but the
            // items fail, the new header stays without items, and its ID is logged.
            int NewID = 0;
            try
            {
                Db.RecordSet rsSammel1 = new RecordSet("SELECT * FROM Sammelaufträge WHERE ID = " + SammelID.ToString(), Global.DbConn);
                NewID = clsDb.GetNextID("Sammelaufträge", Global.DbConn);
                // The ID = 0 query returns no rows and serves as a cursor for AddNew; the items
                // below use the same pattern.
                Db.RecordSet rsSammel = new RecordSet("SELECT * FROM Sammelaufträge WHERE ID = 0", Global.DbConn);
                rsSammel.AddNew();

                rsSammel.SetLong("ID", NewID);
                rsSammel.SetLong("KontoID", rsSammel1.GetLong("KontoID"));
                // The copy starts as a fresh order: Status, Typ and Flags are reset to 0 and Datum
                // and Zeit are set to now. Account, code, cycle, amounts and creditor ID carry
                // over.
                rsSammel.SetLong("Status", 0);
                rsSammel.SetLong("Typ", 0);
                rsSammel.SetLong("Flags", 0);
                rsSammel.SetValue("Kennung", rsSammel1.GetValue("Kennung"));
                rsSammel.SetLong("turnus", rsSammel1.GetLong("turnus"));
                rsSammel.SetValue("Name", rsSammel1.GetValue("Name"));
                rsSammel.SetLong("Anzahl", rsSammel1.GetLong("Anzahl"));
                rsSammel.SetValue("Währung", rsSammel1.GetValue("Währung"));
                rsSammel.SetValue("betrag", rsSammel1.GetValue("betrag"));
                rsSammel.SetValue("RefNr", rsSammel1.GetValue("RefNr"));
                rsSammel.SetValue("Datum", MibelixProcs.TodayHbci());
                rsSammel.SetValue("Zeit", MibelixProcs.NowHbci());
                // The next due date is the original AusfDatum moved on by the cycle. A malformed
                // date throws here, before Update, and ends in the catch below with false.
                rsSammel.SetValue("AusfDatum", GetNextTermin(rsSammel1.GetValue("AusfDatum"), rsSammel1.GetLong("turnus")));
                rsSammel.SetValue("GläubigerID", rsSammel1.GetValue("GläubigerID"));
                rsSammel.Update();

                //  Einzelaufträge kopieren
            }
            catch (Exception Err)
            {
                Log.Add("SammelCopyAuftrag: Fehler: " + Err.ToString());
                return false;
            }

            try
            {
                Db.RecordSet EinzelFrom = new RecordSet("SELECT * FROM SammelEinzel WHERE SammelID = " + SammelID.ToString(), Global.DbConn);
                Db.RecordSet EinzelTo   = new RecordSet("SELECT * FROM SammelEinzel WHERE SammelID = 0", Global.DbConn);

                // Item IDs are fetched once and then counted up locally, so the copies get
                // consecutive IDs starting at max(ID)+1.
                int NewEinzelID = clsDb.GetNextID("SammelEinzel", Global.DbConn);
                while (!EinzelFrom.EOF)
                {
                    EinzelTo.AddNew();

                    EinzelTo.SetLong("ID", NewEinzelID); NewEinzelID++;
                    EinzelTo.SetValue("Konto_Empf", EinzelFrom.GetValue("Konto_Empf"));
                    EinzelTo.SetLong("SammelID", NewID);
                    EinzelTo.SetValue("Kennung", EinzelFrom.GetValue("Kennung"));
                    EinzelTo.SetValue("BLZ_Empf", EinzelFrom.GetValue("BLZ_Empf"));
                    EinzelTo.SetValue("Name", EinzelFrom.GetValue("Name"));
                    EinzelTo.SetValue("Währung", EinzelFrom.GetValue("Währung"));
                    EinzelTo.SetValue("betrag", EinzelFrom.GetValue("betrag"));
                    EinzelTo.SetValue("TextSchl", EinzelFrom.GetValue("TextSchl"));
                    EinzelTo.SetValue("Vwz", EinzelFrom.GetValue("Vwz"));
                    // The payment link, cycle and category of each item are reset to 0 rather than
                    // copied.
                    EinzelTo.SetLong("ZahlID", 0);
                    EinzelTo.SetLong("Turnus", 0);
                    EinzelTo.SetLong("Kategorie", 0);
                    EinzelTo.SetValue("Mandatsref", EinzelFrom.GetValue("Mandatsref"));
                    EinzelFrom.MoveNext();
                }
                EinzelTo.Update();
            }
            catch (Exception Err)
            {
                Log.Add("SammelCopyAuftrag: Fehler bei Einzelaufträgen, neuer Sammelauftrag " + NewID.ToString() + ": " + Err.ToString());
                return false;
            }
            return true;
        }


        /// <summary>
        /// Nächstens Zahlungsdatum eines periodischen
        /// Sammelauftrags nach Turnus berechnen
        /// </summary>
        private static string GetNextTermin(string Datum, int Turnus)
        {
            DateTime dtAuftragsDatum = new DateTime();
            switch (Turnus)
            {
                // No cycle or a manual cycle gives an empty due date, and the month addition is
                // skipped.
                case (int)clsConst.eZahlTurnus.Keiner:
                case (int)clsConst.eZahlTurnus.Manuell:  return "";
                case (int)clsConst.eZahlTurnus.Monatlich:
                case (int)clsConst.eZahlTurnus.Monate2:   
                case (int)clsConst.eZahlTurnus.Monate3:   
                case (int)clsConst.eZahlTurnus.Monate6:   
                case (int)clsConst.eZahlTurnus.Monate12:
                default:
                    dtAuftragsDatum = ConvHbci2Date(Datum);
                    break;
            }
            // The cycle value itself is the number of months added. AddMonths clamps the day to
            // the length of the target month, e.g. day 31 moved into a 30-day month becomes day
            // 30.
            dtAuftragsDatum = dtAuftragsDatum.AddMonths(Turnus);
            return MibelixProcs.ConvDate2Hbci(dtAuftragsDatum);
        }

        /// <summary>
        /// Datum von HBCI nach DateTime
        /// </summary>
        private static DateTime ConvHbci2Date(string Datum)
        {
            // Expects at least eight characters in year-month-day order. Shorter strings throw
            // ArgumentOutOfRangeException, non-digits throw FormatException, and an impossible
            // month or day throws from the DateTime constructor.
            int Jahr  = int.Parse(Datum.Substring(0, 4));
            int Monat = int.Parse(Datum.Substring(4, 2));
            int Tag   = int.Parse(Datum.Substring(6, 2));
            DateTime dt = new DateTime(Jahr, Monat, Tag);
            return dt;
        }
    }
}
