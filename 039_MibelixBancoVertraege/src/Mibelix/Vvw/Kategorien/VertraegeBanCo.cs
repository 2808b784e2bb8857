/*
 * Holds one record as plain settable properties, keeping date and amount as unparsed strings.
 */
namespace Mibelix.Vvw.Kategorien
{
    public class VertraegeBanCo
    {
        public string Buchungsdatum { get; set; }
        public string Verwendungszweck { get; set; }
        public string Name { get; set; }
        public string Betrag { get; set; }
        public bool Onlycategory { get; set; }
        /// <summary>
        /// Nothing here keeps this text consistent with Vertragsart; each is set separately.
        /// </summary>
        public string VertragsartText { get; set; }
        public int Vertragsart { get; set; }
        public int Turnus { get; set; }
        public string FoundedNumber { get; set; }
    }
}
