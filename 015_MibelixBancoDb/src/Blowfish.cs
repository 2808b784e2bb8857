namespace Mibelix.Banco.Db
{
    /// <summary>
    /// Einstellungen der Blowfish-Verschlüsselung für den SQL-Server-Betrieb, gesetzt von
    /// Connection.OpenSQLServer und RecordSet.OpenSQLServer. Im Programm liest sie niemand aus.
    /// </summary>
    public static class Blowfish
    {
        /// <summary>Logdatei des aktuellen Benutzers.</summary>
        public static string sCurUserPath = "";
        /// <summary>Server-Datei der geöffneten Datenbank.</summary>
        public static string sDBPath = "";
        /// <summary>false beim Lesen der Tabelle Benutzer, sonst true.</summary>
        public static bool bCheckString = true;
    }
}
