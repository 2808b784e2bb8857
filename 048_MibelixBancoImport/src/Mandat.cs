/*
 * Plain data holder for one Mandat record: seven settable string properties, none of them
 * validated or parsed.
 */
using Mibelix;
using System.Windows;

namespace Mibelix.Banco.Import
{
    public class Mandat
    {
        public string Name1 { get; set; }
        public string Name2 { get; set; }
        public string IBAN { get; set; }
        public string BIC { get; set; }
        public string Mandatsref { get; set; }
        /// <summary>
        /// Stored as raw text, not converted to a date type.
        /// </summary>
        public string DtOfSgntr { get; set; }
        public string Sequenz { get; set; }
    }
}
