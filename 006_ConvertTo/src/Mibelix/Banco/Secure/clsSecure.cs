/*
 * Exposes static helpers that forward each call to a new ElveRen instance. Connection opening,
 * partial encryption and decryption, and password-and-key handling each delegate to the ElveRen
 * method of the same name. Every forwarded call adds a final argument built by gid from the
 * current local date. LastError reads ElveRen's static error value, so it is shared across all
 * these calls rather than tied to one instance.
 */
using System;
using System.Security;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;

namespace Mibelix.Banco.Secure
{
    class clsSecure
    {
        
        private bool InitDll()
        {
            var key = new SecureString();
            return false;
        }

        /// <summary>
        /// This comes from a static member of ElveRen, so read it right after the failing call,
        /// before another call can replace it.
        /// </summary>
        internal static string LastError
        {
            get { return ElveRen.LastError; }
        }

        /// <summary>
        /// No instance is kept between calls, so the helpers carry no state of their own.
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
        
        internal static string SubDecrypt(string ciphertext)
        {
            ElveRen sec = new ElveRen();
            return sec.SubDecrypt(ciphertext, gid());
        }
        /// <summary>
        /// The key and the from/til bounds pass through unchanged; only the date-derived value is
        /// added.
        /// </summary>
        internal static string SubDecrypt(string ciphertext, string key, int from, int til)
        {
            ElveRen sec = new ElveRen();
            return sec.SubDecrypt(ciphertext, key, from, til, gid());
        }

        internal static string SubEncrypt(string plaintext)
        {
            ElveRen sec = new ElveRen();
            return sec.SubEncrypt(plaintext, gid());
        }
        /// <summary>
        /// This mirrors the SubDecrypt overload above with the same parameters, so the matching
        /// pair can be used for encrypting and decrypting.
        /// </summary>
        internal static string SubEncrypt(string plaintext, string key, int from, int til)
        {
            ElveRen sec = new ElveRen();
            return sec.SubEncrypt(plaintext, key, from, til, gid());
        }




        internal static Boolean acCheckPwd(string pwd, string combined)
        {
            var sec = new ElveRen();
            return sec.acCheckPwd(pwd, combined, gid());

        }

        internal static string acCombinePwdAndKey(string pwd, string key)
        {
            var sec = new ElveRen();
            return sec.acCombinePwdAndKey(pwd, key, gid());

        }
        internal static string acExtractKey(string combined)
        {
            var sec = new ElveRen();
            return sec.acExtractKey(combined, gid());

        }

        /// <summary>
        /// Only the date-derived value is supplied, so any variation in the result comes from
        /// ElveRen.
        /// </summary>
        internal static string acGetUniqueKey()
        {
            var sec = new ElveRen();
            return sec.acGetUniqueKey(gid());

        }

        internal static Boolean acPwdExists(string combined)
        {
            var sec = new ElveRen();
            return sec.acPwdExists(combined, gid());

        }

        /// <summary>
        /// Month and day are written without zero-padding, so day 5 gives "5" and day 15 gives
        /// "15". The value uses the local date and changes at midnight, so calls on either side of
        /// midnight pass different values.
        /// </summary>
        private static string gid()
        {
            DateTime t = DateTime.Today;
            return (t.Year.ToString() + "a" + t.Month.ToString() + "l" + t.Day.ToString() + "f");
        }
    }
}
