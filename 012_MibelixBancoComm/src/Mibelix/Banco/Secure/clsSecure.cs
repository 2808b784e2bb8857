/*
 * Gives the rest of the code static entry points to ElveRen for opening database connections,
 * encrypting and decrypting strings, and handling combined password-and-key values. No instance
 * state is kept, because each call creates its own ElveRen. The only shared input is the
 * date-based string from gid, so callers need no setup or call order. Error details are read back
 * through LastError.
 */
using Mibelix.Banco.Db;
using System.Security;
using System;

namespace Mibelix.Banco.Secure
{
	internal class clsSecure
	{
		private bool InitDll()
		{
			System.Security.SecureString secureString = new SecureString();

			return false;
		}

		/// <summary>
		/// ElveRen.LastError is read through the type, not through an instance, so it does not
		/// depend on which wrapper's instance ran last.
		/// </summary>
		internal static string LastError
		{
			get
			{
				return ElveRen.LastError;
			}
		}

		/// <summary>
		/// Every wrapper makes a new ElveRen and passes gid() as its last argument.
		/// </summary>
		internal static Connection OpenConnection( string DbPath )
		{
			ElveRen sec = new ElveRen();
			return sec.OpenConn( DbPath, gid() );
		}

		internal static Connection OpenUserDb( string DbPath )
		{
			ElveRen sec = new ElveRen();
			return sec.OpenUserDb( DbPath, gid() );
		}

		internal static Connection OpenADOConnection( string DbPath )
		{
			ElveRen sec = new ElveRen();
			return sec.OpenADOConn( DbPath, gid() );
		}

		internal static string SubDecrypt( string ciphertext )
		{
			ElveRen sec = new ElveRen();
			return sec.SubDecrypt( ciphertext, gid() );
		}

		internal static string SubDecrypt( string ciphertext, string key, int from, int til )
		{
			ElveRen sec = new ElveRen();
			return sec.SubDecrypt( ciphertext, key, from, til, gid() );
		}

		internal static string SubEncrypt( string plaintext )
		{
			ElveRen sec = new ElveRen();
			return sec.SubEncrypt( plaintext, gid() );
		}

		internal static string SubEncrypt( string plaintext, string key, int from, int til )
		{
			ElveRen sec = new ElveRen();
			return sec.SubEncrypt( plaintext, key, from, til, gid() );
		}

		internal static bool acCheckPwd( string pwd, string combined )
		{
			ElveRen sec = new ElveRen();
			return sec.acCheckPwd( pwd, combined, gid() );
		}

		internal static string acCombinePwdAndKey( string pwd, string key )
		{
			ElveRen sec = new ElveRen();
			return sec.acCombinePwdAndKey( pwd, key, gid() );
		}

		internal static string acExtractKey( string combined )
		{
			ElveRen sec = new ElveRen();
			return sec.acExtractKey( combined, gid() );
		}

		internal static string acGetUniqueKey()
		{
			ElveRen sec = new ElveRen();
			return sec.acGetUniqueKey( gid() );
		}

		internal static bool acPwdExists( string combined )
		{
			ElveRen sec = new ElveRen();
			return sec.acPwdExists( combined, gid() );
		}

		/// <summary>
		/// Built from DateTime.Today without zero padding: year, 'a', month, 'l', day, 'f'. Month 3
		/// and day 5 give a3l5f after the year. It changes at local midnight, and each wrapper
		/// calls it anew.
		/// </summary>
		private static string gid()
		{
			DateTime today = DateTime.Today;
			return today.Year.ToString() + "a" + today.Month.ToString() + "l" + today.Day.ToString() + "f";
		}
	}
}
