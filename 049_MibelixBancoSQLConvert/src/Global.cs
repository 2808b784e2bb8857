using System;

namespace Mibelix.Banco.SQLConvert
{
    /// <summary>
    /// Zustand der Konvertierung in eine SQL-Server-Datenbank; MibelixSQLConvert setzt ihn, die
    /// Seiten lesen ihn.
    /// </summary>
    public static class Global
    {
        /// <summary>Die zu konvertierende (lokale) Datenbank</summary>
        public static Mibelix.Banco.Db.Connection gDB;

        /// <summary>Kennwort der SQL-Server-Datenbank</summary>
        public static string pwdSql = "";

        /// <summary>1 = Konvertierung vollständig, 0 = nicht oder abgebrochen</summary>
        public static int gResult = 0;
    }
}
