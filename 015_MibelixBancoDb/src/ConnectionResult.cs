namespace Mibelix.Banco.Db
{
    public partial class Connection
    {
        /// <summary>
        /// Werte von State(): -1 keine Verbindung, 0 geschlossen, 1 offen, 2 falscher Schlüssel
        /// </summary>
        public static class dbResult
        {
            public const int noob = -1;
            public const int closed = 0;
            public const int ok = 1;
            public const int password = 2;
        }
    }
}
