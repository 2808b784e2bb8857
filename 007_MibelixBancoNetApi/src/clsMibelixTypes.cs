/*
 * Plain data holders for an account, an amount with currency and date, and a postal address. They
 * have only public string fields and no logic.
 */
namespace Mibelix.Banco.NetApi
{
    public class MibelixKonto
    {
        public string BLZ;
        public string Land;
        public string Waehrung;
        public string Nummer;
        public string UnterKonto;
        public string IBAN;
        public string BIC;
    }

    public class Betrag
    {
        public string Waehrung;
        public string Wert;
        public string Datum;
    }

    public class Adresse
    {
        public string Name;
        public string Strasse;
        public string Ort;
        public string Land;
    }
}
