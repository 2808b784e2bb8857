namespace Mibelix.Banco.Exe
{
    public static partial class clsDb
    {
        #region Bestand
        // Feiertage und Wochenenden als Einträge der Tabelle Bestand überspringt die Umsatzvorschau
        // (clsUmsVorschau.FillBestand). Die Werte liegen außerhalb der Status 0 bis 16
        // (BanCoKonstanten.BE_STATUS_*) und der Typen 1 bis 48 (BE_TYP_*), damit kein Auftrag
        // und keine Planung darunter fällt.

        /// <summary>Spalte Status der Tabelle Bestand: Kalendereinträge.</summary>
        public enum StatusEnum
        {
            Feiertag = 32,
            Wochenende = 64
        }

        /// <summary>Spalte Typ der Tabelle Bestand: Kalendereintrag.</summary>
        public enum BesTypEnum
        {
            Feiertag = 25
        }
        #endregion
    }
}
