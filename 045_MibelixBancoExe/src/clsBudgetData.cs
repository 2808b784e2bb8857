/*
 * Plain data holder for one budget entry with ID, KatID, Betrag, Turnus, Month, an Einnahme flag,
 * the DatErst and DatLetzt dates and a Notiz. It has no behavior of its own.
 */
using System;

namespace Mibelix.Banco.Exe
{
    public class clsBudgetData
    {

        public int ID { get; set; }
        public int KatID { get; set; }
        public string Individuell { get; set; }
        public string Anpassung { get; set; }
        public bool Unplaned { get; set; }
        public bool Edit { get; set; }

        public int Turnus { get; set; }
        public int Month { get; set; }
        public string Betrag { get; set; }
        public bool Einnahme { get; set; }
        public DateTime DatErst { get; set; }
        public DateTime DatLetzt { get; set; }
        public string Notiz { get; set; }
    }
}
