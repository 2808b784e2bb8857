/*
 * Plain data record with string amount, count, currency, qualifier, Depostelle and memo fields,
 * plus a numeric Code that the constructor sets to 0.
 */
namespace Mibelix.Banco.Parser
{
    public class MibelixUntersaldo
    {
        public string Betrag { get; set; }
        public string Anzahl { get; set; }
        public string Waehrung { get; set; }
        public int Code { get; set; }
        public string Qualifier { get; set; }
        public string Depostelle { get; set; }
        public string Memo { get; set; }

        public MibelixUntersaldo()
        {
            Code = 0;
        }
    }
}
