using System;
using Microsoft.Win32;
using Mibelix.Banco.Db;

namespace Mibelix.Banco.Secure
{
    /// <summary>
    /// The purposes of this class is to hide the DLL-calls for 
    /// anyone using it.
    /// </summary>
    internal class clsSecure {
        private bool InitDll() {
            System.Security.SecureString ss = new System.Security.SecureString();
            return false;
        }
        /// <summary>
        /// Each wrapper creates a new ElveRen and keeps no state. The access code is computed
        /// fresh on every call.
        /// </summary>
        internal static Mibelix.Banco.Db.Connection OpenConnection(string DbPath) {
            ElveRen mibelix = new ElveRen();
            return mibelix.OpenConn(DbPath, gid());
        }
        internal static Mibelix.Banco.Db.Connection OpenUserDb(string DbPath) {
            ElveRen mibelix = new ElveRen();
            return mibelix.OpenUserDb(DbPath, gid());
        }
        internal static Mibelix.Banco.Db.Connection OpenADOConnection(string DbPath) {
            ElveRen mibelix = new ElveRen();
            return mibelix.OpenADOConn(DbPath, gid());
        }
        internal static string SubDecrypt(string ciphertext) {
            ElveRen mibelix = new ElveRen();
            return mibelix.SubDecrypt(ciphertext, gid());
        }
        /// <summary>
        /// The key and the from/til range are passed through unchanged. No range or null checks
        /// happen here, so they are left to ElveRen.
        /// </summary>
        internal static string SubDecrypt(string ciphertext, string key,
                                          int from, int til) {
            ElveRen mibelix = new ElveRen();
            return mibelix.SubDecrypt(ciphertext, key, from, til, gid());
        }
        internal static string SubEncrypt(string plaintext) {
            ElveRen mibelix = new ElveRen();
            return mibelix.SubEncrypt(plaintext, gid());
        }
        internal static string SubEncrypt(string plaintext, string key,
                                          int from, int til) {
            ElveRen mibelix = new ElveRen();
            return mibelix.SubEncrypt(plaintext, key, from, til, gid());
        }
        /// <summary>
        /// Arguments are passed through unchecked, as in every wrapper in this class.
        /// </summary>
        internal static bool acCheckPwd(string pwd, string combined) {
            ElveRen mibelix = new ElveRen();
            return mibelix.acCheckPwd(pwd, combined, gid());
        }
        internal static string acCombinePwdAndKey(string pwd, string key) {
            ElveRen mibelix = new ElveRen();
            return mibelix.acCombinePwdAndKey(pwd, key, gid());
        }
        internal static string acExtractKey(string combined) {
            ElveRen mibelix = new ElveRen();
            return mibelix.acExtractKey(combined, gid());
        }
        internal static string acGetUniqueKey() {
            ElveRen mibelix = new ElveRen();
            return mibelix.acGetUniqueKey(gid());
        }
        internal static bool acPwdExists(string combined) {
            ElveRen mibelix = new ElveRen();
            return mibelix.acPwdExists(combined, gid());
        }
        /// <summary>
        /// Builds the access code from the local date of DateTime.Today, so it changes at local
        /// midnight. Month and day are not zero-padded, so the code's length varies with the date.
        /// </summary>
        private static string gid() {
            DateTime dt = System.DateTime.Today;
            return dt.Year.ToString() + "a" + dt.Month.ToString() + "l" + 
                   dt.Day.ToString() + "f";
        }
    }
}
