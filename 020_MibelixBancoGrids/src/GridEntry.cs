/*
 * Holds one autocomplete entry. MainText and ToString return the note only in Notiz mode and an
 * empty string otherwise; SubText and MoreText always return an empty string.
 */
using Mibelix.Banco.Serialize;

namespace Mibelix.Banco.Grids
{
    public class GridEntry
    {
        public eAutoCompleteModus Modus { get; set; }
        public string Notiz { get; set; }

        /// <summary>
        /// Leaves Modus at its default enum value and Notiz null.
        /// </summary>
        public GridEntry()
        {

        }
        public GridEntry(eAutoCompleteModus mod, string sNotiz)
        {
            this.Modus = mod;
            this.Notiz = sNotiz;
        }

        public string MainText
        {
            get { if (Modus == eAutoCompleteModus.Notiz) return Notiz; else return ""; }

        }
        public string SubText
        {
            get { return ""; }
        }
        public string MoreText
        {
            get { return ""; }
        }
        public override string ToString()
        {
            if (Modus == eAutoCompleteModus.Notiz) return Notiz; else return "";
        }
    }
}
