/*
 * Exposes static helpers that open database connections, encrypt and decrypt strings, and handle
 * combined password and key values by delegating to ElveRen. Every helper builds a fresh ElveRen,
 * forwards its arguments unchanged and adds the result of gid as the last argument. That value
 * comes from today's local date, so every call made on the same day passes the same value. Only
 * LastError reads state, and it reads ElveRen's static LastError rather than anything held here.
 */
using System;
using System.Linq;
using System.Security;
using Mibelix.Banco.Db;

namespace Mibelix.Banco.Secure
{
    /// <summary>
    /// Wrappers around ElveRen. Each call makes a new instance and passes gid() as the last
    /// argument.
    /// </summary>
    class clsSecure
    {

        bool InitDll()
        {

            SecureString ss = new SecureString();

            return false;
        }

        /// <summary>
        /// Reads ElveRen's static LastError, so it shows whatever the most recent ElveRen call left
        /// there on any instance.
        /// </summary>
        internal static string LastError
        {
            get
            {
                return Mibelix.Banco.Secure.ElveRen.LastError;
            }
        }

        /// <summary>
        /// Three variants each return an ElveRen Connection: OpenConn, OpenUserDb and OpenADOConn,
        /// all for the given path.
        /// </summary>
        internal static Connection OpenConnection(string DbPath)
        {
            Mibelix.Banco.Secure.ElveRen secure = new Mibelix.Banco.Secure.ElveRen();
            return secure.OpenConn(DbPath, gid());
        }


        internal static Connection OpenUserDb(string DbPath)
        {
            Mibelix.Banco.Secure.ElveRen secure = new Mibelix.Banco.Secure.ElveRen();
            return secure.OpenUserDb(DbPath, gid());
        }

        internal static Connection OpenADOConnection(string DbPath)
        {
            Mibelix.Banco.Secure.ElveRen secure = new Mibelix.Banco.Secure.ElveRen();
            return secure.OpenADOConn(DbPath, gid());
        }

        internal static string SubDecrypt(string ciphertext)
        {
            Mibelix.Banco.Secure.ElveRen secure = new Mibelix.Banco.Secure.ElveRen();
            return secure.SubDecrypt(ciphertext, gid());
        }

        /// <summary>
        /// Overload that also passes a key and a from/til pair through to ElveRen unchanged.
        /// </summary>
        internal static string SubDecrypt(string ciphertext, string key, int from, int til)
        {
            Mibelix.Banco.Secure.ElveRen secure = new Mibelix.Banco.Secure.ElveRen();
            return secure.SubDecrypt(ciphertext, key, from, til, gid());
        }

        internal static string SubEncrypt(string plaintext)
        {
            Mibelix.Banco.Secure.ElveRen secure = new Mibelix.Banco.Secure.ElveRen();
            return secure.SubEncrypt(plaintext, gid());
        }

        internal static string SubEncrypt(string plaintext, string key, int from, int til)
        {
            Mibelix.Banco.Secure.ElveRen secure = new Mibelix.Banco.Secure.ElveRen();
            return secure.SubEncrypt(plaintext, key, from, til, gid());
        }

        internal static bool acCheckPwd(string pwd, string combined)
        {
            Mibelix.Banco.Secure.ElveRen secure = new Mibelix.Banco.Secure.ElveRen();
            return secure.acCheckPwd(pwd, combined, gid());
        }

        internal static string acCombinePwdAndKey(string pwd, string key)
        {
            Mibelix.Banco.Secure.ElveRen secure = new Mibelix.Banco.Secure.ElveRen();
            return secure.acCombinePwdAndKey(pwd, key, gid());
        }

        internal static string acExtractKey(string combined)
        {
            Mibelix.Banco.Secure.ElveRen secure = new Mibelix.Banco.Secure.ElveRen();
            return secure.acExtractKey(combined, gid());
        }

        internal static string acGetUniqueKey()
        {
            Mibelix.Banco.Secure.ElveRen secure = new Mibelix.Banco.Secure.ElveRen();
            return secure.acGetUniqueKey(gid());
        }

        internal static bool acPwdExists(string combined)
        {
            Mibelix.Banco.Secure.ElveRen secure = new Mibelix.Banco.Secure.ElveRen();
            return secure.acPwdExists(combined, gid());
        }

        /// <summary>
        /// Joins year, month and day from DateTime.Today with fixed letters between them. Month and
        /// day are not zero padded, so each adds one or two digits, and the value changes at local
        /// midnight.
        /// </summary>
        private static String gid()
        {
            DateTime d = new DateTime();
            d = DateTime.Today;
            return d.Year + "a" + d.Month + "l" + d.Day + "f";
        }
    }
}
