namespace Mibelix.Banco.Serialize
{
    #region Datensätze
    /// <summary>
    /// Spalte Typ der Tabelle Daten für gespeicherte Einstellungs-Datensätze.
    /// GlaeubigerId: Gläubiger-IDs, in Daten mit Tab getrennt (ID, Name, Konten).
    /// </summary>
    public enum mibelixRecordTypes
    {
        GlaeubigerId = Mibelix.Banco.Option.BanCoKonstanten.DAT_TYP_GLAEUBIGERID
    }
    #endregion
}
