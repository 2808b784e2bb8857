/*
 * Routes database opening, string encryption and password checks through ElveRen, adding a key
 * that gid() builds from the current local date. Each static method constructs a new ElveRen and
 * forwards its own arguments plus gid(), then returns the result unchanged. No state is shared
 * apart from ElveRen.LastError, which the LastError property reads. After login the admin window
 * calls OpenConnection, and if that returns null it shows LastError.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using System.Security;
using System.Windows;


namespace Mibelix.Banco.Secure
{
    /// <summary>
    /// Static wrappers around ElveRen; every call creates a new instance and passes the key
    /// from gid().
    /// </summary>
    internal class clsSecure
    {
        bool InitDll()
        {
            SecureString x = new SecureString();

          
            return false;
        }


        /// <summary>
        /// Returns the error of the most recent failed ElveRen call, as shown after a failed
        /// OpenConnection.
        /// </summary>
        internal static string LastError
        {
            get
            {
                return ElveRen.LastError;
            }
        }

     
        /// <summary>
        /// Returns whatever ElveRen.OpenConn returns. MainWindow treats null as failure and then
        /// reads LastError for the message.
        /// </summary>
        internal static Mibelix.Banco.Db.Connection OpenConnection(string DbPath)
        {
            ElveRen a = new ElveRen();
            return a.OpenConn(DbPath, gid());
        }

        internal static Mibelix.Banco.Db.Connection OpenUserDb(string DbPath)
        {
            ElveRen a = new ElveRen();
            return a.OpenUserDb(DbPath, gid());
        }

        internal static Mibelix.Banco.Db.Connection OpenADOConnection(string DbPath)
        {
            ElveRen a = new ElveRen();
            return a.OpenADOConn(DbPath, gid());
        }


 internal static string SubDecrypt(string ciphertext)
        {
            ElveRen a = new ElveRen();
            return a.SubDecrypt(ciphertext, gid());
        }

        internal static string SubDecrypt(string ciphertext, string key, int from, int til)
        {
            ElveRen a = new ElveRen();
            return a.SubDecrypt(ciphertext, key, from, til, gid());
        }
        internal static string SubEncrypt(string plaintext)
        {
            ElveRen a = new ElveRen();
            return a.SubEncrypt(plaintext, gid());
        }

        internal static string SubEncrypt(string plaintext, string key, int from, int til)
        {
            ElveRen a = new ElveRen();
            return a.SubEncrypt(plaintext, key, from, til, gid());
        }

        internal static bool acCheckPwd(string pwd, string combined)
        {
            ElveRen a = new ElveRen();
            return a.acCheckPwd(pwd, combined, gid());
        }

        internal static string acCombinePwdAndKey(string pwd, string key)
        {
            ElveRen a = new ElveRen();
            return a.acCombinePwdAndKey(pwd, key, gid());
        }

        internal static string acExtractKey(string combined)
        {
            ElveRen a = new ElveRen();
            return a.acExtractKey(combined, gid());
        }

        internal static string acGetUniqueKey()
        {
            ElveRen a = new ElveRen();
            return a.acGetUniqueKey(gid());
        }

        internal static bool acPwdExists(string combined)
        {
            ElveRen a = new ElveRen();
            return a.acPwdExists(combined, gid());
        }

        /// <summary>
        /// Joins the year, month and day of DateTime.Today with the letters a, l and f. Month and
        /// day are not zero-padded, so the length of the string varies. The value changes at each
        /// local midnight, so calls made on different days pass different keys to ElveRen.
        /// </summary>
        static string  gid()
        {
            DateTime heute = DateTime.Today;
            return heute.Year.ToString() + "a" + heute.Month.ToString() + "l" + heute.Day.ToString() + "f";
        }
    }
}
