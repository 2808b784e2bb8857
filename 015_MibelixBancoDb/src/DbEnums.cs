namespace Mibelix.Banco.Db
{
    #region Enums
    /// <summary>
    /// Art der Datenbank einer Connection. SQLite und SqlServer sind die Namen, unter denen
    /// andere Teile (Backup, DbConvert) den SQL-Server ansprechen.
    /// </summary>
    public enum eDBType
    {
        Sqlite,
        Access,
        SQL_Server,
        Excel,
        SQLite = SQL_Server,    // Backup: Zählspalte "Column1", Rücksicherung ohne Vorschau
        SqlServer = SQL_Server
    }

    /// <summary>
    /// Version des SQL-Servers laut Eintrag "Servertype" der Server-Datei (1, 2, sonst neueste).
    /// </summary>
    public enum eDbServerType
    {
        MsSqlSrv2000,
        MsSqlSrv2005,
        MsSqlSrv2008
    }

    /// <summary>
    /// Rückgabewerte von Connection.State(): 1 = geöffnet.
    /// </summary>
    public enum mibelixDbConnState
    {
        Open = 1
    }

    /// <summary>
    /// Besondere Einträge der Tabelle Daten (Spalte Typ). crypt: Prüfeintrag "Check Crypt" der
    /// SQL-Server-Verschlüsselung, geschrieben vom Export (Typ 23).
    /// </summary>
    public enum eSpecial
    {
        crypt = 23
    }
    #endregion
}
