namespace Mibelix.Banco.Serialize
{
    #region Datensätze
    /// <summary>
    /// Spalte Typ der Tabelle Daten für gespeicherte Einstellungs-Datensätze.
    /// GlaeubigerId: Gläubiger-IDs, in Daten mit Tab getrennt (ID, Name, Konten).
    /// </summary>
    public enum mibelixRecordTypes
    {
        GlaeubigerId = 12
    }
    #endregion
}
