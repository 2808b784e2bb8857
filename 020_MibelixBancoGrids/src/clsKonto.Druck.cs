using System.Collections.Generic;

namespace Mibelix.Banco.Grids
{
    /// <summary>
    /// Eine Zeile der Kontenübersicht, wie sie MibelixDruck.DruckKonten/DruckKontenGruppiert und
    /// frmDruck drucken: ein Konto, eine Zwischensumme (isZWSumme) oder der "Gesamtsaldo".
    /// Stand ist ein HBCI-Datum (JJJJMMTT), Uhrzeit eine HBCI-Zeit (HHMMSS).
    /// </summary>
    public class clsKonto
    {
        public string Kontoname { get; set; } = "";
        public double Saldo { get; set; }
        /// <summary>Saldo als angezeigter Text.</summary>
        public string SaldoShow { get; set; } = "";
        public string Währung { get; set; } = "";
        public string Stand { get; set; } = "";
        public string Uhrzeit { get; set; } = "";
        /// <summary>Das Konto wird gelistet und zum Gesamtsaldo addiert.</summary>
        public bool isSumme { get; set; }
        public bool isZWSumme { get; set; }
    }

    /// <summary>
    /// Die Zeilen der Kontenübersicht in Anzeigereihenfolge.
    /// </summary>
    public class Konten : List<clsKonto>
    {
    }
}
