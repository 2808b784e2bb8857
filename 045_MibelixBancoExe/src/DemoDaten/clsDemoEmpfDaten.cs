/*
 * Holds one demo payee as filled by clsDemoEmpf. NextMonat and NextJahr are never set by that
 * parser.
 */
namespace Mibelix.Banco.Exe.DemoDaten
{
    class clsDemoEmpfDaten
    {
        public string IBAN;
        public string BIC;
        public string Name;
        public string Währung;
        public string Betrag;
        public string Vwz;
        public int Kategorie;
        public string GVCode;
        public int Monat;
        public int Turnus;
        public int NextMonat;
        public int NextJahr;
        public int Var;

    }
}
