namespace Mibelix.Banco.Comm
{
    /// <summary>
    /// Fehlernamen, unter denen andere Programmteile (clsFreischalt) die Fehler von MibelixComm
    /// (Error.Code) prüfen.
    /// </summary>
    public static class ApirErr
    {
        /// <summary>
        /// Schwerer Fehler des Servers (AIERR ohne eigene Fehlernummer).
        /// </summary>
        public const mibelixCommFehler ServerErrorFatal = mibelixCommFehler.Critical;
    }
}
