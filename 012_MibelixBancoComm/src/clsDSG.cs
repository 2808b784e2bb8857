using System.Collections.Generic;

namespace Mibelix.Banco.Comm
{
    /// <summary>
    /// Display settings for one DSG entry, with its date on both this side and the order side.
    /// </summary>
    public class clsDSG
    {
        public mibelixCommDSG DSG_Modus;   // Modus der DSG-Anzeige
        public string EigeneDatum;     // DSG-Datum hier in der Checked List
        public string AuftragDatum;    // DSG-Datum im Auftrag
        public bool	  Eigene = false;  // DSG-Datum hier in der Checked List
        public bool   Auftrag = false; // DSG-Datum im Auftrag        
    }
}
