/*
 * Static entry points used by the database tool for opening connections (regular, user database,
 * ADO), for string encryption and decryption, and for password and key helpers. The class keeps no
 * state of its own. The only values the calls share are the local date read by gid and
 * ElveRen.LastError. Because gid reads the date on every call, two calls on either side of
 * midnight pass different values.
 */
using System;
using System.Linq;
using Mibelix.Banco.Db;

namespace Mibelix.Banco.Secure
{
    /// <summary>
    /// Thin wrappers: each call builds a new ElveRen and passes gid(), so all operations
    /// share the same day-based value.
    /// </summary>
    class clsSecure
    {

        /// <summary>
        /// Forwards the static ElveRen.LastError, which is shared and not tied to one call.
        /// </summary>
        static internal String LastError {
            get {
                return ElveRen.LastError;
            }
        }

        /// <summary>
        /// Returns OpenConn's result unchanged; MainWindow calls members on it without a null
        /// check.
        /// </summary>
        static internal Connection OpenConnection ( string DbPath ) {
            ElveRen xy = new ElveRen ( );
            return xy.OpenConn ( DbPath, gid ( ) );
        }

        static internal Connection OpenUserDb ( string DbPath ) {
            ElveRen xy = new ElveRen ( );
            return xy.OpenUserDb ( DbPath, gid ( ) );
        }

        static internal Connection OpenADOConnection ( string DbPath ) {
            ElveRen xy = new ElveRen ( );
            return xy.OpenADOConn ( DbPath, gid ( ) );
        }

        static internal String SubDecrypt ( string ciphertext ) {
            ElveRen ap = new ElveRen ( );
            return ap.SubDecrypt ( ciphertext, gid ( ) );
        }

        /// <summary>
        /// Forwards key, from and til unchanged, with gid appended as the last argument.
        /// </summary>
        static internal String SubDecrypt ( string ciphertext, string key, int from, int til ) {
            ElveRen ap = new ElveRen ( );
            return ap.SubDecrypt ( ciphertext, key, from, til, gid ( ) );
        }

        static internal String SubEncrypt ( string plaintext ) {
            ElveRen ap = new ElveRen ( );
            return ap.SubEncrypt ( plaintext, gid ( ) );
        }

        static internal String SubEncrypt ( string plaintext, string key, int from, int til ) {
            ElveRen ap = new ElveRen ( );
            return ap.SubEncrypt ( plaintext, key, from, til, gid ( ) );
        }

        static internal bool acCheckPwd ( string pwd, string combined ) {
            ElveRen ap = new ElveRen ( );
            return ap.acCheckPwd ( pwd, combined, gid ( ) );
        }

        static internal string acCombinePwdAndKey ( string pwd, string key ) {
            ElveRen ap = new ElveRen ( );
            return ap.acCombinePwdAndKey ( pwd, key, gid ( ) );
        }

        static internal string acExtractKey ( string combined ) {
            ElveRen ap = new ElveRen ( );
            return ap.acExtractKey ( combined, gid ( ) );
        }

        static internal string acGetUniqueKey ( ) {
            ElveRen ap = new ElveRen ( );
            return ap.acGetUniqueKey ( gid ( ) );
        }

        static internal bool acPwdExists ( string combined ) {
            ElveRen ap = new ElveRen ( );
            return ap.acPwdExists ( combined, gid ( ) );
        }

        /// <summary>
        /// Joins year, month and day without zero padding, each followed by a fixed letter, so a
        /// day in March contributes "3", not "03", and the length varies with the date.
        /// </summary>
        static String gid () {
            // Today is the local date, so the value depends on the machine's clock and time zone.
            DateTime now = DateTime.Today;
            return now.Year.ToString ( ) + "a" + now.Month.ToString ( ) + "l" + now.Day.ToString ( ) + "f";
        }
    }
}
