/*
 * Holds one record's fields, all strings except VWZ; the constructor creates an empty
 * MibelixHbciText for VWZ so it starts non-null.
 */
using Mibelix.Banco.Parser;

namespace Mibelix.Banco.Import
{
    public class OPOS
    {
        public string KndNr {get;set;}
        public string Name {get;set;}
        public string BelegNr {get;set;}
        public MibelixHbciText VWZ {get;set;}
        public string Faellig {get;set;}
        public string Betrag {get;set;}
        public string Währung {get;set;}
        public string Datum {get;set;}

        public OPOS()
        {
            VWZ = new MibelixHbciText();
        }
    }
}
