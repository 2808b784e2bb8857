/*
 * Plain data record of seven string properties, among them four numbered Weisungsschluessel
 * values; it has no behaviour.
 */
namespace Mibelix.Banco.Parser
{
    public class MibelixZahlungsart
    {
        public string Ordervermerk { get; set; }
        public string Weisungsschluessel1 { get; set; }
        public string Weisungsschluessel2 { get; set; }
        public string Weisungsschluessel3 { get; set; }
        public string Weisungsschluessel4 { get; set; }
        public string Zusatz { get; set; }
        public string Kennzeichnung { get; set; }
    }
}
