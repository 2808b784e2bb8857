namespace Mibelix.Banco.Exe.Tabs
{
    /// <summary>
    /// Werte der Spalte Abruf der Tabelle Konten, wie die Seiten für neue Konten sie schreiben.
    /// </summary>
    public static class Konten
    {
        /// <summary>
        /// Bitmaske wie in KontoEditAbfrage: 0x01 Umsätze, 0x20 Kontoauszüge.
        /// </summary>
        [System.Flags]
        public enum Abruf
        {
            Umsaetze = 0x0001,
            Kontoauszug = 0x0020,
        }
    }
}
