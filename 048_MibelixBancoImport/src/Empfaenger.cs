/*
 * Holds one payee record: names, bank and address details, purpose text, amount, mandate data and
 * check flags. Every value is a string except VWZ, Typ and the flags. The constructor creates an
 * empty VWZ text, so a new record never has a null VWZ, while the other strings start as null and
 * bAdd starts false.
 */
using Mibelix.Banco.Parser;

namespace Mibelix.Banco.Import
{
    public class Empfaenger
    {
        public bool bAdd { get; set; } = false;
        public string Name1 { get; set; }
        public string Name2 { get; set; }
        public string IBAN { get; set; }
        public string BIC { get; set; }
        public string Bankname { get; set; }
        public string Bankort { get; set; }
        public MibelixHbciText VWZ { get; set; }
        public string Strasse { get; set; }
        public string Ort { get; set; }
        public string Telefon { get; set; }
        public string Betrag { get; set; }
        public string Währung { get; set; }
        public string Mandatsref { get; set; }
        public string DtOfSgntr { get; set; }
        public string Sequenz { get; set; }
        public int Typ { get; set; }
        public bool IBANOK { get; set; }
        public bool BICOK { get; set; }
        public bool MandatOK { get; set; }
        public string Notiz { get; set; }

        public Empfaenger()
        {
            this.VWZ = new MibelixHbciText();
        }
    }
}
