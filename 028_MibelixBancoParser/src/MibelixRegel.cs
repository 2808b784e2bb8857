/*
 * Plain data record holding a rule's ids, account and category ids, type, rule text and data.
 */
namespace Mibelix.Banco.Parser
{
    public class MibelixRegel
    {
        public long Nr { get; set; }
        public long RegelID { get; set; }
        public long KontoID { get; set; }
        public int KatID { get; set; }
        public long Typ { get; set; }
        public string Regel { get; set; }
        public string Daten { get; set; }
    }
}
