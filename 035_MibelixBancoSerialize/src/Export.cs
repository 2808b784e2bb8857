using System;
using System.Collections.Generic;

namespace Mibelix.Banco.Serialize
{
    #region Export

    /// <summary>
    /// Export-Einstellungen des Benutzers: Feldauswahl und letzter Export je Konto.
    /// </summary>
    public class Export
    {
        public List<Felder> Fields = new List<Felder>();
        public List<LastExport> LastExports = new List<LastExport>();

        /// <summary>
        /// Datum des letzten Exports des Kontos Konto, "" wenn keins gespeichert ist.
        /// </summary>
        public string GetLastExport(string Konto)
        {
            foreach (LastExport le in LastExports)
            {
                if (le.Konto == Konto) return le.Datum;
            }
            return "";
        }
    }

    public class Felder
    {
        public string Name { get; set; }
        public bool Aktiv { get; set; }
    }

    public class LastExport
    {
        public string Konto { get; set; }
        public string Datum { get; set; }
    }

    #endregion
}
