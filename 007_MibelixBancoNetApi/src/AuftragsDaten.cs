namespace Mibelix.Banco.NetApi
{
    /// <summary>
    /// Data of a payment (single order or item of a batch order); texts start empty, amounts are
    /// text with a decimal comma ("1,00"), dates HBCI text (yyyyMMdd).
    /// </summary>
    public class AuftragsDaten
    {
        public MibelixKonto GegenKonto = new MibelixKonto { BLZ = "", Land = "", Waehrung = "", Nummer = "", UnterKonto = "", IBAN = "", BIC = "" };
        public Adresse Empfaenger = new Adresse { Name = "", Strasse = "", Ort = "", Land = "" };
        public Adresse Auftraggeber = new Adresse { Name = "", Strasse = "", Ort = "", Land = "" };
        public Adresse Bankdaten = new Adresse { Name = "", Strasse = "", Ort = "", Land = "" };
        public Betrag Betrag = new Betrag { Wert = "", Waehrung = "EUR", Datum = "" };
        public string Verwendungszweck = "";
        public string TextSchl = "";
        public string Mandatsref = "";
        public string AusstellDatum = "";
        public string Sequenz = "";
        public string GläubigerID = "";
        public string EndToEndID = "";
        public string AusfDatum = "";
        public string Entgeltregel = "";
        public string Zahlungsart = "";
    }
}
