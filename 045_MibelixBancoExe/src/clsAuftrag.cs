namespace Mibelix.Banco.Exe
{
    // Werte der Spalten Typ und Status der Tabelle Aufträge, dieselben wie in 012
    // (mibelixAuftragsTyp, mibelixAufStat), 027 (BralaLia.eAuftragTyp/eAuftragStatus) und 034.

    #region Aufträge
    /// <summary>
    /// Spalte Typ der Tabelle Aufträge: 0 = offener Auftrag, 1 = gesendeter (archivierter) Auftrag.
    /// </summary>
    public enum mibelixAuftragTyp
    {
        atNeu = 0,
        atArchiv = 1
    }

    /// <summary>
    /// Spalte Status der Tabelle Aufträge: 0 sendebereit, 1 zurückgestellt (Zwischenspeicher),
    /// 5 neu und noch nicht bestätigt, 6 dasselbe für erfolgreich zwischengespeicherte Aufträge.
    /// NeueAuftraegeOK setzt 5 (beim Start auch 6) wieder auf 0.
    /// </summary>
    public enum mibelixAuftragStatus
    {
        psAngekommen = 0,
        psZwischenspeicher = 1,
        psError = 5,
        psZwischenspeicherErfolg = 6
    }

    /// <summary>
    /// Aufzählungen eines Auftrags in der Tabelle Aufträge.
    /// </summary>
    public static class clsAuftrag
    {
        /// <summary>Spalte Typ: 0 = offener Auftrag.</summary>
        public enum mibelixGVTyp
        {
            typAuftrag = (int)mibelixAuftragTyp.atNeu
        }

        /// <summary>Spalte Status: neu angelegt, wird vor dem Senden bestätigt.</summary>
        public enum mibelixAuftrStatus
        {
            mibelixAuftrNeu = (int)mibelixAuftragStatus.psError
        }
    }
    #endregion
}
