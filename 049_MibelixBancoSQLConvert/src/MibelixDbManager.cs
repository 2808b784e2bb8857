namespace Mibelix.Banco.SQLConvert
{
    /// <summary>
    /// Arten der Listen (Tabelle Daten) und Berichte (Tabelle Auswertungen), deren Texte beim
    /// Übertragen '§' statt Tabulator und '#' statt des Zeichens 0 tragen und nach der
    /// Konvertierung zurückgesetzt werden (Vorschau.Plausi).
    /// </summary>
    public static class MibelixDbManager
    {
        public enum ListenTyp : long
        {
            ltBeleg = 1,
            ltAuftrag = 2,
            ltBestellung = 3,
            ltKatalog = 4,
            ltRegler = 5,
        }

        public enum ReportType : long
        {
            ltDefault = 0,
            ltFibu = 1,
            ltNotizen = 2,
            ltStamm = 3,
            ltKatalog = 4,
            ltRegler = 5,
            ltBestellung = 6,
        }
    }
}
