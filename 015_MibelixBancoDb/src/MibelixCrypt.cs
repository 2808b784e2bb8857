using System;
using System.Collections.Generic;
using System.Data;

namespace Mibelix.Banco.Db
{
    /// <summary>
    /// Spaltenverschlüsselung der SQL-Server-Datenbank. Die Arbeit macht ColumnCrypto (053) über
    /// die native Bibliothek MibelixCBF7; diese Klasse gibt ihr die Namen, unter denen Connection,
    /// RecordSet und der Export sie aufrufen.
    /// </summary>
    public static class MibelixCrypt
    {
        #region Konstanten
        /// <summary>
        /// Inhalt von Optionen.Einstellung (entschlüsselt), wenn die SQL-Server-Datenbank
        /// unverschlüsselt geführt wird.
        /// </summary>
        public const string SQL_UNCRYPT = "SQL_UNCRYPT";
        /// <summary>
        /// Optionen.Flags nach der Umstellung der Benutzerrechte (CheckSQLServerVersion: 0 = alt, 1 = aktuell).
        /// </summary>
        public const int SQL_SERVER_VERSION = 1;
        #endregion

        #region Property
        /// <summary>
        /// Namen der verschlüsselten Spalten.
        /// </summary>
        public static string[] sCrypt
        {
            get { return ColumnCrypto.ColumnNames; }
        }
        #endregion

        #region Schlüssel
        /// <summary>
        /// Setzt den Standardschlüssel (Aufruf der Bibliothek mit stdKey = 1).
        /// </summary>
        public static void SetStandardKey()
        {
            ColumnCrypto.IsNativeAvailable();
        }

        public static void SetKey(string sKey)
        {
            ColumnCrypto.IsValidKeyDirect(sKey);
        }

        /// <summary>
        /// Holt den Schlüssel aus dem kombinierten Passwort (Optionen.Passwort) und setzt ihn.
        /// </summary>
        public static void ExtractAndSetKey(string sCombined)
        {
            ColumnCrypto.IsValidKey(sCombined);
        }

        public static string ExtractKey(string sCombined)
        {
            return ColumnCrypto.ExtractKeyPart(sCombined);
        }
        #endregion

        #region Ver- und Entschlüsseln
        public static string Crypt(string s, int stdKey = 0)
        {
            return ColumnCrypto.EncryptText(s, stdKey);
        }

        public static string Decrypt(string s, int stdKey = 0)
        {
            return ColumnCrypto.DecryptText(s, stdKey);
        }

        public static DataTable CryptDataTable(DataTable dt)
        {
            return ColumnCrypto.EncryptTableColumns(dt);
        }

        public static DataTable DecryptDataTable(DataTable dt)
        {
            return ColumnCrypto.DecryptTableColumns(dt);
        }

        /// <summary>
        /// Wie CryptDataTable, aber für eine Tabelle mit gelöschter Zeile (RecordSet.Delete): die
        /// gelöschte Zeile hat nur noch ihre Originalwerte, so wie sie verschlüsselt aus der
        /// Datenbank kamen, und wird übersprungen.
        /// </summary>
        public static DataTable CryptDataTableDelete(DataTable dt)
        {
            List<string> lSpalten = new List<string>(sCrypt);
            foreach (DataColumn col in dt.Columns)
            {
                if (lSpalten.IndexOf(col.ColumnName) < 0) continue;
                foreach (DataRow row in dt.Rows)
                {
                    if (row.RowState == DataRowState.Deleted) continue;
                    string text = ColumnCrypto.EncryptText(row[col].ToString());
                    if (text.Length > 0 || row[col].ToString().Length == 0) row[col] = text;
                }
            }
            return dt;
        }
        #endregion
    }
}
