/*
 * A plain holder of sixteen string properties for a securities record: name, WKN, ISIN, exchange,
 * quantity, prices, dates, currency, order number, kind and balance. No property parses or checks
 * its value, so numbers, dates and times stay text.
 */
namespace Mibelix.Banco.Import
{
    public class Depot
    {
        public string WPName { get; set; }
        public string WKN { get; set; }
        public string ISIN { get; set; }
        public string Boerse { get; set; }
        public string Anzahl { get; set; }
        public string Einheit { get; set; }
        public string KaufKurs { get; set; }
        public string Kurs { get; set; }
        public string KaufDatum { get; set; }
        public string Datum { get; set; }
        public string Uhrzeit { get; set; }
        public string DatumZeit { get; set; }
        public string Währung { get; set; }
        public string OrderNr { get; set; }
        public string Art { get; set; }
        public string Saldo { get; set; }
    }
}
