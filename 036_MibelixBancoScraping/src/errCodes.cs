namespace Mibelix.Banco.Scraping
{
    /// <summary>
    /// Fehlerarten, die MibelixError beim Scraping festhält (NotSet = kein Fehler).
    /// </summary>
    public enum errCodes
    {
        NotSet = 0,
        Critical,
        ImportantMsg,
        NoConnection,
        UserAbort
    }
}
