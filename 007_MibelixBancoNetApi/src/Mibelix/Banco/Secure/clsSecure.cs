/*
 * Passes database opening, string encryption and decryption, and password and key handling to
 * ElveRen, creating a new ElveRen for every call. Each call appends the day-based string from
 * gid() as its last argument, and that string is computed at the moment of the call. The class
 * keeps no state of its own, and errors are read back through LastError.
 */
using System;
using System.Security;
using Mibelix.Banco.Db;

namespace Mibelix.Banco.Secure
{
    internal class clsSecure
    {
        private bool InitDll()
        {
            SecureString ss = new SecureString();
            return false;
        }
        /// <summary>
        /// Reads the member through the ElveRen type rather than an instance, so the error stays
        /// reachable after the per-call instance has been dropped.
        /// </summary>
        internal static string LastError { get { return ElveRen.LastError; } }
        /// <summary>
        /// Every wrapper creates a new ElveRen and passes gid() as the final argument. This
        /// value changes with the calendar day.
        /// </summary>
        internal static Connection OpenConnection(string DbPath)
        {
            ElveRen sec = new ElveRen();
            return sec.OpenConn(DbPath, gid());
        }

        internal static Connection OpenUserDb(string DbPath)
        {
            ElveRen sec = new ElveRen();
            return sec.OpenUserDb(DbPath, gid());
        }

        internal static Connection OpenADOConnection(string DbPath)
        {
            ElveRen sec = new ElveRen();
            return sec.OpenADOConn(DbPath, gid());
        }

        /// <summary>
        /// The one-argument overloads pass no key and no range, which leaves those choices to
        /// ElveRen.
        /// </summary>
        internal static string SubDecrypt(string ciphertext)
        {
            ElveRen sec = new ElveRen();
            return sec.SubDecrypt(ciphertext, gid());
        }

        /// <summary>
        /// from and til are handed through unchanged, and their range rules are set by
        /// ElveRen.
        /// </summary>
        internal static string SubDecrypt(string ciphertext, string key, int from, int til)
        {
            ElveRen sec = new ElveRen();
            return sec.SubDecrypt(ciphertext, key, from, til, gid());
        }

        /// <summary>
        /// Because gid() is read again on every call, a value produced here just before midnight
        /// and passed to SubDecrypt just after it comes with a different final argument.
        /// </summary>
        internal static string SubEncrypt(string plaintext)
        {
            ElveRen sec = new ElveRen();
            return sec.SubEncrypt(plaintext, gid());
        }

        internal static string SubEncrypt(string plaintext, string key, int from, int til)
        {
            ElveRen sec = new ElveRen();
            return sec.SubEncrypt(plaintext, key, from, til, gid());
        }

        internal static bool acCheckPwd(string pwd, string combined)
        {
            ElveRen sec = new ElveRen();
            return sec.acCheckPwd(pwd, combined, gid());
        }

        internal static string acCombinePwdAndKey(string pwd, string key)
        {
            ElveRen sec = new ElveRen();
            return sec.acCombinePwdAndKey(pwd, key, gid());
        }

        internal static string acExtractKey(string combined)
        {
            ElveRen sec = new ElveRen();
            return sec.acExtractKey(combined, gid());
        }

        internal static string acGetUniqueKey()
        {
            ElveRen sec = new ElveRen();
            return sec.acGetUniqueKey(gid());
        }

        internal static bool acPwdExists(string combined)
        {
            ElveRen sec = new ElveRen();
            return sec.acPwdExists(combined, gid());
        }

        /// <summary>
        /// Uses the local DateTime.Today and ToString() with no zero padding, so month 3 adds "3"
        /// while month 11 adds "11", and the length of the result varies with the date.
        /// </summary>
        private static string gid()
        {
            DateTime dt = DateTime.Today;
            return dt.Year.ToString() + "a" + dt.Month.ToString() + "l" + dt.Day.ToString() + "f";
        }

    }
}
