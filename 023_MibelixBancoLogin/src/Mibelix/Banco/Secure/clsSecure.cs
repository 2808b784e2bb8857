/*
 * Static facade over ElveRen for opening databases, substitution encryption and password handling.
 * Each method creates a fresh ElveRen, forwards its own arguments and appends the key string that
 * gid() builds from the current date. No state is kept between calls apart from the LastError
 * value read from ElveRen itself.
 */
using System;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using System.Security;

namespace Mibelix.Banco.Secure
{
    /// <summary>
    /// Thin wrapper that creates a new ElveRen for every call and passes the date-based key
    /// from gid().
    /// </summary>
    class clsSecure
    {
        private bool InitDll()
        {
            System.Security.SecureString s = new SecureString();
            return false;
        }

        internal static string LastError
        {
            get
            {
                // Read from the static ElveRen member, not from any of the short-lived instances
                // created below.
                return ElveRen.LastError;
            }
        }

        /// <summary>
        /// The three openers differ only in which ElveRen method they call: plain connection, user
        /// database or ADO connection.
        /// </summary>
        internal static Connection OpenConnection(string DbPath) {
            ElveRen elveRen = new ElveRen();
            return elveRen.OpenConn(DbPath, gid());
        }

		internal static Db.Connection OpenUserDb(string DbPath) {
            ElveRen elveRen = new ElveRen();
            return elveRen.OpenUserDb(DbPath, gid());
		}

        internal static Connection OpenADOConnection(string DbPath) {
            ElveRen elveRen = new ElveRen();
            return elveRen.OpenADOConn(DbPath, gid());
        }

        internal static string SubDecrypt(string ciphertext)
        {
            ElveRen elveRen = new ElveRen();
            return elveRen.SubDecrypt(ciphertext, gid());
        }

        /// <summary>
        /// Decrypted Substition
        /// </summary>
        internal static string SubDecrypt(string ciphertext, string key, int from, int til)
        {
            // The caller's key and from/til bounds pass through unchanged; the date key is added
            // as a separate last argument.
            ElveRen elveRen = new ElveRen();
            return elveRen.SubDecrypt(ciphertext, key, from, til, gid());
        }

        internal static string SubEncrypt(string plaintext)
        {
            ElveRen elveRen = new ElveRen();
            return elveRen.SubEncrypt(plaintext, gid());
        }

        /// <summary>
        /// Encrypted Substition
        /// </summary>
        internal static string SubEncrypt(string plaintext, string key, int from, int til)
        {
            ElveRen elveRen = new ElveRen();
            return elveRen.SubEncrypt(plaintext, key, from, til, gid());
        }

        /// <summary>
        /// prüft, ob pwd für den durch combined übergebenen Wert korrekt ist
        /// </summary>
        internal static bool acCheckPwd(string pwd, string combined)
        {
            // The combined value normally comes from acCombinePwdAndKey; both calls get gid() for
            // the day they run.
            ElveRen elveRen = new ElveRen();
            return elveRen.acCheckPwd(pwd, combined, gid());
        }

        /// <summary>
        /// kombiniert pwd und key für spätere Benutzung
        /// </summary>
        internal static string acCombinePwdAndKey(string pwd, string key)
        {
            ElveRen elveRen = new ElveRen();
            return elveRen.acCombinePwdAndKey(pwd, key, gid());
        }

        /// <summary>
        /// extrahiert den key aus dem übergebenen Kompositum
        /// </summary>
        internal static string acExtractKey(string combined)
        {
            ElveRen elveRen = new ElveRen();
            return elveRen.acExtractKey(combined, gid());
        }

        internal static string acGetUniqueKey()
        {
            ElveRen elveRen = new ElveRen();
            return elveRen.acGetUniqueKey(gid());
        }

        internal static bool acPwdExists(string combined)
        {
            ElveRen elveRen = new ElveRen();
            return elveRen.acPwdExists(combined, gid());
        }

        /// <summary>
        /// Builds the key as year, "a", month, "l", day, "f", with no zero padding, so month 3 and
        /// day 5 give "…a3l5f" after the year. It is recomputed on every call, so it changes at
        /// midnight.
        /// </summary>
        private static string gid() {
            DateTime today = DateTime.Today;
            return today.Year.ToString() + "a" + today.Month.ToString() + "l" + today.Day.ToString() + "f";
        }
    }
}
