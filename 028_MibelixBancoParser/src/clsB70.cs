/*
 * Holds four rows of string fields, filled by MibelixMT535 from '+'-separated :70E: narrative
 * lines or from :19A: amounts. Each row starts as six empty strings, so indexes 0 to 5 can be set
 * directly.
 */
using System.Collections.Generic;

namespace Mibelix.Banco.Parser
{
    class clsB70
    {
        public List<string> Zeile1 { get; set; }
        public List<string> Zeile2 { get; set; }
        public List<string> Zeile3 { get; set; }
        public List<string> Zeile4 { get; set; }

        public clsB70()
        {
            Zeile1 = SetWithEmptyValues();
            Zeile2 = SetWithEmptyValues();
            Zeile3 = SetWithEmptyValues();
            Zeile4 = SetWithEmptyValues();
        }

        private List<string> SetWithEmptyValues()
        {
            List<string> t = new List<string>();

            for (int i = 0; i < 6; i++)
            {
                t.Add("");
            }
            return t;
        }
    }
}
