namespace Mibelix.Banco.Exe
{
    /// <summary>
    /// Werte der Spalte Typ in der Tabelle Daten, die die Seiten selbst schreiben und lesen.
    /// </summary>
    public static class clsDaten
    {
        public enum MibelixDatenTyp
        {
            /// <summary>
            /// Voreinstellungen der Order-Maske je Depotkonto (BankID = KontoID, Daten tabgetrennt).
            /// Kein anderer Daten-Typ des Programms benutzt 60.
            /// </summary>
            mibelixTypModulParams = 60
        }
    }
}
