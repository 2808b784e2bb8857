/*
 * One order of a send run. SaldoAbruf, UmsatzAbruf and Zahlung each first check Global.IsAllowed
 * for their function, then have a Global helper write the order and keep its AuftragsID.
 * WriteSammel instead writes the batch, its items and the order row itself, after the items have
 * been collected with AddSammelEinzel. Status goes from Empty to Ready on success; SetResults
 * later reads the final state from Aufträge. SetResults does nothing while AuftragsID is 0.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.NetApi
{
    /// <summary>
    /// One order of a send run (clsOnline.Add): balance or booking fetch, payment or batch order.
    /// It is written to the table Aufträge (status NeuAbruf), which MibelixSend.SendX sends;
    /// SetResults then reads the status and the bank's messages.
    /// </summary>
    public class clsAuftrag
    {
        /// <summary>
        /// Filled by AddSammelEinzel and read by WriteSammel. It is never cleared, so a second
        /// WriteSammel writes the same items again.
        /// </summary>
        private List<AuftragsDaten> mSammelEinzel = new List<AuftragsDaten>();

        public int KontoID;
        public int AuftragsID;
        public bool IsUmsAbruf;
        public string MT940 = "";
        /// <summary>
        /// Stays Empty when a permission check or a write fails.
        /// </summary>
        public eStatus Status = eStatus.Empty;
        public string ReturnText = "";

        public AuftragsDaten Daten = new AuftragsDaten();
        public eZahlTyp ZahlungsTyp;

        /// <summary>
        /// SammelTyp, GlaeubigerID, Sequenz and Datum must be set before WriteSammel, which copies
        /// them into the batch rows.
        /// </summary>
        public eSammelTyp SammelTyp;
        public string GlaeubigerID = "";
        public string Sequenz = "";
        public string Datum = "";

        public int SammelEinzelCount => mSammelEinzel.Count;

        public bool SaldoAbruf()
        {
            if (!Global.IsAllowed(enFunctions.OnlineSaldo))
                return false;
            // The ID returned by AddHKSAL is kept without a check.
            AuftragsID = Global.AddHKSAL(KontoID);
            Status = eStatus.Ready;
            return true;
        }

        public bool UmsatzAbruf(string DatumVon, string DatumBis)
        {
            if (!Global.IsAllowed(enFunctions.OnlineUms))
                return false;
            AuftragsID = Global.AddHKKAZ(KontoID, DatumVon, DatumBis);
            IsUmsAbruf = true;
            Status = eStatus.Ready;
            return true;
        }

        public bool Zahlung(eZahlTyp Typ)
        {
            enFunctions f;
            // The three direct-debit types and Auslandsueberweisung each map to their own
            // function. Every other type is checked as Ueberweisung.
            switch (Typ)
            {
                case eZahlTyp.BasisLastschrift: f = enFunctions.BasisLas; break;
                case eZahlTyp.FirmenLastschrift: f = enFunctions.FirmenLas; break;
                case eZahlTyp.Cor1Lastschrift: f = enFunctions.Cor1Las; break;
                case eZahlTyp.Auslandsueberweisung: f = enFunctions.Ausland; break;
                default: f = enFunctions.Ueberweisung; break;
            }
            if (!Global.IsAllowed(f))
                return false;
            AuftragsID = Global.AddZahlung(Typ, KontoID, Daten);
            // An ID of 0 means no order was written. Status then stays unchanged.
            if (AuftragsID == 0)
                return false;
            Status = eStatus.Ready;
            return true;
        }

        public void AddSammelEinzel(AuftragsDaten Einzel)
        {
            mSammelEinzel.Add(Einzel);
        }

        /// <summary>
        /// Writes the batch order (Sammelaufträge, SammelEinzel) and its order to send.
        /// </summary>
        public bool WriteSammel(string Name)
        {
            // Ueberweisung needs SammelUeberweisung; every other SammelTyp needs
            // SammelLastschrift.
            if (!Global.IsAllowed(SammelTyp == eSammelTyp.Ueberweisung ? enFunctions.SammelUeberweisung : enFunctions.SammelLastschrift))
                return false;
            // With no items, or when the database cannot be opened, nothing is written.
            if (mSammelEinzel.Count == 0 || !Global.OpenDB())
                return false;

            string kennung, einzelKennung;
            // Each type has one code for the batch and one for its items. The default branch,
            // which covers Ueberweisung, uses HKCCM and HKCCS.
            switch (SammelTyp)
            {
                case eSammelTyp.BasisLast: kennung = "HKDME"; einzelKennung = "HKDSE"; break;
                case eSammelTyp.FirmenLast: kennung = "HKBME"; einzelKennung = "HKBSE"; break;
                case eSammelTyp.Cor1Last: kennung = "HKDMC"; einzelKennung = "HKDSC"; break;
                default: kennung = "HKCCM"; einzelKennung = "HKCCS"; break;
            }
            CultureInfo de = new CultureInfo("de-DE");
            decimal summe = 0;
            // New IDs follow the highest stored ID. Example: if the last SammelEinzel ID is 40,
            // three items get 41, 42 and 43, all carrying the same sammelID.
            int sammelID = Global.FindLastID("Sammelaufträge") + 1;
            int einzelID = Global.FindLastID("SammelEinzel");
            // The filter on ID 0 gives a recordset used only to add rows.
            RecordSet rsE = new RecordSet("SELECT * FROM SammelEinzel WHERE ID = 0", Global.Db);
            foreach (AuftragsDaten d in mSammelEinzel)
            {
                decimal betrag;
                // Amounts are parsed with German format, so "1.234,56" gives 1234.56. An
                // unparsable amount adds 0 to the sum, but its text is still stored in Betrag.
                decimal.TryParse(d.Betrag.Wert, NumberStyles.Number, de, out betrag);
                summe += betrag;
                rsE.AddNew();
                rsE.SetLong("ID", ++einzelID);
                rsE.SetLong("SammelID", sammelID);
                rsE.SetValue("Kennung", einzelKennung);
                rsE.SetValue("Name", d.Empfaenger.Name);
                // IBAN and BIC are preferred; account number and BLZ are used only when they are
                // empty.
                rsE.SetValue("Konto_Empf", d.GegenKonto.IBAN != "" ? d.GegenKonto.IBAN : d.GegenKonto.Nummer);
                rsE.SetValue("BLZ_Empf", d.GegenKonto.BIC != "" ? d.GegenKonto.BIC : d.GegenKonto.BLZ);
                rsE.SetValue("Betrag", d.Betrag.Wert);
                rsE.SetValue("Währung", d.Betrag.Waehrung);
                rsE.SetValue("Vwz", d.Verwendungszweck);
                rsE.SetValue("TextSchl", d.TextSchl);
                // as Global.AddZahlung: mandate reference + date of signature + sequence
                rsE.SetValue("Mandatsref", d.Mandatsref + "\t" + d.AusstellDatum + "\t" + Sequenz);
                // Sequenz in the Mandatsref line above comes from the batch, not from each item's
                // own Sequenz.
                rsE.SetValue("EndToEndId", d.EndToEndID);
                rsE.Update();
            }
            rsE.Close();

            RecordSet rsS = new RecordSet("SELECT * FROM Sammelaufträge WHERE ID = 0", Global.Db);
            rsS.AddNew();
            rsS.SetLong("ID", sammelID);
            rsS.SetLong("KontoID", KontoID);
            rsS.SetValue("Kennung", kennung);
            rsS.SetValue("Name", Name);
            rsS.SetValue("AusfDatum", Datum);
            rsS.SetValue("Sequenz", Sequenz);
            rsS.SetValue("GläubigerID", GlaeubigerID);
            rsS.SetLong("Anzahl", mSammelEinzel.Count);
            // Example: items "1,00" and "2,50" give the sum 3.50, stored as "3,50". The currency
            // is always EUR, whatever the items carry.
            rsS.SetValue("Betrag", summe.ToString("0.00", de));
            rsS.SetValue("Währung", "EUR");
            rsS.SetLong("Status", 0);
            rsS.SetLong("Turnus", 0);
            rsS.SetValue("Datum", MibelixProcs.TodayHbci());
            rsS.SetValue("Zeit", MibelixProcs.NowHbci());
            rsS.Update();
            rsS.Close();

            // order to send as 045 clsSammel.AuftragEinfügen
            AuftragsID = Global.FindLastID("Aufträge") + 1;
            RecordSet rsA = new RecordSet("SELECT * FROM Aufträge WHERE ID = 0", Global.Db);
            rsA.AddNew();
            rsA.SetLong("ID", AuftragsID);
            rsA.SetLong("Typ", (int)mibelixAuftrsTyp.Request);
            rsA.SetLong("Status", (int)eStatus.NeuAbruf);
            rsA.SetLong("KontoID", KontoID);
            rsA.SetValue("Betrag", summe.ToString("0.00", de));
            rsA.SetValue("Währung", "EUR");
            rsA.SetValue("Kennung", kennung);
            rsA.SetValue("Name", Name);
            rsA.SetValue("AusfDatum", Datum);
            // Here Turnus holds the item count, while in Sammelaufträge Turnus is 0 and the count
            // is in Anzahl.
            rsA.SetLong("Turnus", mSammelEinzel.Count);
            rsA.SetLong("SammelID", sammelID);
            rsA.SetValue("Datum", MibelixProcs.TodayHbci());
            rsA.SetValue("Zeit", MibelixProcs.NowHbci());
            rsA.Update();
            rsA.Close();
            Status = eStatus.Ready;
            return true;
        }

        /// <summary>
        /// Status and messages after sending, from the table Aufträge (status as 034 StatusArt:
        /// AUFT_STATUS_SUCCESS without errors, _WARN with warnings, _ERROR failed; anything else
        /// not sent).
        /// </summary>
        internal void SetResults()
        {
            // Orders that were never written keep their current Status.
            if (AuftragsID == 0)
                return;
            // All rows are loaded and searched with Find. If the ID is not found, Status and
            // ReturnText stay unchanged.
            RecordSet rs = new RecordSet("SELECT ID, Status, ErrText FROM Aufträge", Global.Db);
            if (rs.Find("ID", AuftragsID.ToString()))
            {
                switch (rs.GetLong("Status"))
                {
                    case BanCoKonstanten.AUFT_STATUS_SUCCESS: Status = eStatus.Success; break;
                    case BanCoKonstanten.AUFT_STATUS_WARN: Status = eStatus.Warning; break;
                    case BanCoKonstanten.AUFT_STATUS_ERROR: Status = eStatus.Error; break;
                    default: Status = eStatus.Unsent; break;
                }
                // Messages in ErrText are separated by tabs. Each one becomes its own line.
                ReturnText = rs.GetValue("ErrText").Replace("\t", Environment.NewLine);
            }
            rs.Close();
        }
    }
}
