/*
 * Keeps a user's key file on disk and its keys in memory. NewDisk creates keys and writes the
 * file; ReadDisk, also reached lazily through SicherGeladen, parses the file into MibelixUser and
 * SecMedium; ChangePIN, ConvertDisk and WriteBankKeys rewrite it through Speichern. Reading and
 * writing share one name=value text: Zeile writes it and Lesen splits it back into a dictionary,
 * so both sides must use the same key names. The encrypted formats derive an AES key from the PIN
 * with PBKDF2 and a fresh random salt on every save. Errors go both to this object's fields and to
 * the shared MibelixError, and every log entry is kept in memory and also passed to
 * Global.WriteLog.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Mibelix.Banco.Chipcard;
using Mibelix.Banco.Hbci;
using Mibelix.Banco.Misc;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Crypt
{
	/// <summary>
	/// Sicherheitsdatei (RDH/RAH-Schlüsseldatei) eines Benutzers: anlegen, lesen, PIN ändern, die
	/// Bankschlüssel aus der Antwort der Bank übernehmen und den INI-Brief erzeugen.
	/// Aufbau der Datei: 1. Zeile Formatkennung (siehe eDiskFormat), bei den verschlüsselten
	/// Formaten 2. Zeile Salt:IV (Base64) und 3. Zeile der Inhalt AES-256-CBC-verschlüsselt mit
	/// einem aus der PIN abgeleiteten Schlüssel (PBKDF2); beim Format MIBELIXPLAIN folgt der Inhalt
	/// unverschlüsselt. Der Inhalt sind Zeilen "Name=Wert" nach der Kennzeile MIBELIXKEY.
	/// </summary>
	public class MibelixDiskBase
	{
		#region Variablen
		/// <summary>
		/// Lesen checks for this marker after decrypting, so a wrong PIN that decrypts to garbage
		/// without throwing is still rejected as a decryption error.
		/// </summary>
		private const string KENNUNG_INHALT = "MIBELIXKEY";
		private const string KENNUNG_PLAIN = "MIBELIXPLAIN";
		/// <summary>
		/// Schluessel uses this count for both reading and writing, so changing it makes every
		/// existing encrypted file unreadable.
		/// </summary>
		private const int PBKDF2_RUNDEN = 10000;

		private MibelixUser mUser;
		private MibelixCardReader mReader;
		private LormeZo mChipcard;
		private SecMedium mSec;
		private int mErrorcode = 0;
		private string mErrorText = "";
		private StringBuilder mLog = new StringBuilder();
		/// <summary>
		/// Set by NewDisk and ReadDisk. SicherGeladen reads the file only while this is false, so
		/// later calls reuse the keys already in mSec.
		/// </summary>
		private bool mGeladen = false;
		#endregion

		/// <summary>
		/// secMedium is passed by ref so that a null from the caller is replaced by a new
		/// SecMedium, which the caller also gets back. The caller and this object then share one
		/// instance, and every key read or changed here shows up there.
		/// </summary>
		public MibelixDiskBase(MibelixUser user, MibelixCardReader reader, LormeZo chipcard, ref SecMedium secMedium)
		{
			mUser = user;
			mReader = reader;
			mChipcard = chipcard;
			if (secMedium == null) secMedium = new SecMedium();
			mSec = secMedium;
		}

		#region Eigenschaften
		public int Errorcode { get { return mErrorcode; } }
		public string ErrorAsString { get { return mErrorText; } }
		public string Log { get { return mLog.ToString(); } }
		/// <summary>true, wenn die Datei gelesen bzw. angelegt ist und die Schlüssel im Speicher sind.</summary>
		public bool Geladen { get { return mGeladen; } }
		#endregion

		#region Fehler und Protokoll
		/// <summary>
		/// Stores the error both here and in the global MibelixError, so Errorcode and MibelixError
		/// report the same code. ResetError clears only the local pair.
		/// </summary>
		private void SetError(int code, string text)
		{
			mErrorcode = code;
			mErrorText = text;
			MibelixError.giErrorcode = code;
			MibelixError.gsErrorText = text;
			WriteLog("Fehler", code.ToString() + " " + text);
		}

		private void ResetError()
		{
			mErrorcode = 0;
			mErrorText = "";
		}

		/// <summary>
		/// Each entry goes to the in-memory Log with a millisecond timestamp and also to the global
		/// log.
		/// </summary>
		private void WriteLog(string sOperation, string sText)
		{
			mLog.AppendLine(DateTime.Now.ToString("HH:mm:ss.fff ") + "Disk " + sOperation + " : " + sText);
			Global.WriteLog("Disk", sOperation, sText);
		}
		#endregion

		#region Format
		/// <summary>
		/// Format der Datei nach ihrer ersten Zeile; unknown, wenn die Datei fehlt oder nicht
		/// erkannt wird.
		/// </summary>
		public eDiskFormat GetDiskFormat(string sDatei)
		{
			// Reads only the first line, as ISO-8859-1 and trimmed. A read error is recorded and
			// gives unknown, so callers cannot tell a missing, an unreadable and an unrecognised
			// file apart by the result.
			try
			{
				if (!File.Exists(sDatei)) return eDiskFormat.unknown;
				string zeile;
				using (StreamReader r = new StreamReader(sDatei, Encoding.GetEncoding("iso-8859-1")))
					zeile = (r.ReadLine() ?? "").Trim();
				switch (zeile)
				{
					case "OS2": return eDiskFormat.OS2;
					case "ALFOS2": return eDiskFormat.ALFOS2;
					case "MIBELIX1716": return eDiskFormat.MIBELIX1716;
					case "MIBELIX1720": return eDiskFormat.MIBELIX1720;
					case "MIBELIX": return eDiskFormat.eMibelixBanco;
					case KENNUNG_PLAIN: return eDiskFormat.MibelixBancoPlain;
				}
				// Any first line that starts with an XML declaration counts as XmlMid, which Lesen
				// rejects just as it rejects unknown.
				if (zeile.StartsWith("<?xml")) return eDiskFormat.XmlMid;
			}
			catch (Exception ex)
			{
				SetError(MibelixError.KEY_FILEREADERROR, ex.Message);
			}
			return eDiskFormat.unknown;
		}

		/// <summary>
		/// Formatkennung einer neuen Datei nach dem Sicherheitsmodus, wie clsDb.CheckDatei sie
		/// liest (OS2 RDH-1, ALFOS2 RDH-2, MIBELIX1716 RDH-10, MIBELIX1720 RAH-10), sonst nach der
		/// Version des Verfahrens.
		/// </summary>
		private static string Kennung(eVersion version, HbSecModus modus = HbSecModus.Undefined)
		{
			// A mode given explicitly wins over the version. With the default Undefined only the
			// version decides, and any version other than v6 or v3 gets MIBELIX1716. Example:
			// RAH_10 gives MIBELIX1720 whatever the version is.
			if (modus == HbSecModus.RDH) return "OS2";
			if (modus == HbSecModus.RAH_10) return "MIBELIX1720";
			switch (version)
			{
				case eVersion.v6: return "OS2";
				case eVersion.v3: return "ALFOS2";
				default: return "MIBELIX1716";
			}
		}
		#endregion

		#region Neue Datei
		/// <summary>
		/// Legt die Datei User.DiskFileName neu an: erzeugt Signier- und Chiffrierschlüssel mit
		/// User.KeyLen Bit (0: 2048) und verschlüsselt sie mit User.MediumPIN.
		/// bUeberschreiben = false: eine vorhandene Datei wird nicht ersetzt.
		/// </summary>
		public bool NewDisk(bool bUeberschreiben)
		{
			ResetError();
			if (string.IsNullOrEmpty(mUser.DiskFileName))
			{
				SetError(MibelixError.KEY_LOCATION, "Kein Dateiname für die Sicherheitsdatei angegeben");
				return false;
			}
			if (string.IsNullOrEmpty(mUser.MediumPIN))
			{
				SetError(MibelixError.PIN_MISSING, "Keine PIN für die Sicherheitsdatei angegeben");
				return false;
			}
			// The existing file blocks the call only when its format is recognised. A file with an
			// unknown first line is overwritten even when bUeberschreiben is false.
			if (File.Exists(mUser.DiskFileName) && !bUeberschreiben && GetDiskFormat(mUser.DiskFileName) != eDiskFormat.unknown)
			{
				SetError(MibelixError.KEY_UPDATEERROR, "Die Sicherheitsdatei " + mUser.DiskFileName + " ist bereits vorhanden");
				return false;
			}
			try
			{
				// A KeyLen of 0 or less falls back to 2048. The chosen length is written back to
				// User, so Speichern stores it and ReadDisk restores it.
				int len = mUser.KeyLen > 0 ? mUser.KeyLen : 2048;
				mUser.KeyLen = len;
				WriteLog("NewDisk", mUser.DiskFileName + ", " + len.ToString() + " Bit");
				mSec.UserSign = NeuerSchluessel(len);
				mSec.UserCrypt = NeuerSchluessel(len);
				// The authentication key and both bank keys start empty, with PublicKey null.
				// SchreibeSchluessel therefore leaves them out of the file until WriteBankKeys
				// supplies the bank keys.
				mSec.UserKE = new tKey();
				mSec.BankSign = new tKey();
				mSec.BankCrypt = new tKey();
				if (!Speichern(Kennung(mUser.SecVersion, mUser.Modus), mUser.DiskFileName)) return false;
				// Set only after the file was written. A failed save leaves the object unloaded,
				// although mSec already holds the new keys.
				mGeladen = true;
				return true;
			}
			catch (Exception ex)
			{
				SetError(MibelixError.KEY_UPDATEERROR, ex.Message);
				return false;
			}
		}

		private static tKey NeuerSchluessel(int len)
		{
			// PersistKeyInCsp = false keeps the generated pair out of the Windows key store.
			// Modulus and exponent are kept as bytes, and the complete private key is kept as RSA
			// XML text in PrivateKey.
			using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(len))
			{
				rsa.PersistKeyInCsp = false;
				RSAParameters p = rsa.ExportParameters(false);
				tKey key = new tKey();
				key.PublicKey = p.Modulus;
				key.Exponent = p.Exponent;
				key.PrivateKey = rsa.ToXmlString(true);
				key.Nummer = 1;
				key.Version = 1;
				return key;
			}
		}
		#endregion

		#region Lesen und Schreiben
		/// <summary>
		/// Liest die Datei User.DiskFileName mit User.MediumPIN: Bank- und Benutzerdaten gehen in
		/// User, die Schlüssel in SecMedium. false bei falscher PIN oder unbekanntem Format.
		/// </summary>
		public bool ReadDisk()
		{
			// Missing entries become empty strings. HbciVersion defaults to 300 and KeyLen to 0.
			// SecVersion changes only when the stored name parses; otherwise User keeps its
			// current value.
			ResetError();
			Dictionary<string, string> werte;
			if (!Lesen(mUser.DiskFileName, mUser.MediumPIN, out werte)) return false;

			mUser.BLZ = Wert(werte, "BLZ");
			mUser.BankName = Wert(werte, "BankName");
			mUser.IPAdresse = Wert(werte, "IPAdresse");
			mUser.Benutzerkennung = Wert(werte, "Benutzerkennung");
			mUser.KundenId = Wert(werte, "KundenId");
			mUser.HbciVersion = Zahl(werte, "HbciVersion", 300);
			mUser.KeyLen = Zahl(werte, "KeyLen", 0);
			eVersion ver;
			if (Enum.TryParse(Wert(werte, "SecVersion"), out ver)) mUser.SecVersion = ver;
			// A key that is absent from the file comes back as an empty tKey, so all five keys in
			// mSec are replaced, including the absent ones.
			mSec.UserSign = LeseSchluessel(werte, "UserSign");
			mSec.UserCrypt = LeseSchluessel(werte, "UserCrypt");
			mSec.UserKE = LeseSchluessel(werte, "UserKE");
			mSec.BankSign = LeseSchluessel(werte, "BankSign");
			mSec.BankCrypt = LeseSchluessel(werte, "BankCrypt");
			mGeladen = true;
			WriteLog("ReadDisk", "OK, Benutzer " + mUser.Benutzerkennung + ", BLZ " + mUser.BLZ);
			return true;
		}

		private bool Lesen(string sDatei, string pin, out Dictionary<string, string> werte)
		{
			werte = null;
			// The plain format takes every line after the first as content. The encrypted formats
			// expect salt:IV in line two and the Base64 cipher text in line three.
			eDiskFormat format = GetDiskFormat(sDatei);
			if (format == eDiskFormat.unknown || format == eDiskFormat.XmlMid)
			{
				SetError(MibelixError.KEY_FILEREADERROR, File.Exists(sDatei) ? "Die Datei hat kein bekanntes Format: " + sDatei : "Die Datei existiert nicht: " + sDatei);
				return false;
			}
			string inhalt;
			try
			{
				string[] zeilen = File.ReadAllLines(sDatei, Encoding.GetEncoding("iso-8859-1"));
				if (format == eDiskFormat.MibelixBancoPlain)
					inhalt = string.Join("\n", zeilen, 1, zeilen.Length - 1);
				else
				{
					if (string.IsNullOrEmpty(pin))
					{
						SetError(MibelixError.PIN_MISSING, "Keine PIN für die Sicherheitsdatei angegeben");
						return false;
					}
					// A missing line, a missing colon or bad Base64 throws a non-cryptographic
					// exception. That exception ends in the general catch as a read error, not as
					// a wrong-PIN error.
					string[] salzIv = zeilen[1].Split(':');
					inhalt = Entschluesseln(Convert.FromBase64String(zeilen[2]), pin, Convert.FromBase64String(salzIv[0]), Convert.FromBase64String(salzIv[1]));
				}
			}
			catch (CryptographicException)
			{
				// A CryptographicException, such as a padding mismatch under a wrong PIN, is not
				// reported here. It leads to the wrong-PIN error below.
				inhalt = null;
			}
			catch (Exception ex)
			{
				SetError(MibelixError.KEY_FILEREADERROR, "Konnte die Sicherheitsdatei nicht lesen: " + ex.Message);
				return false;
			}
			if (inhalt == null || !inhalt.StartsWith(KENNUNG_INHALT))
			{
				SetError(MibelixError.KEY_DECRYPTERROR, "Falsche PIN oder beschädigte Sicherheitsdatei");
				return false;
			}
			werte = new Dictionary<string, string>();
			// Lines without '=' or starting with '=' are skipped. Only the first '=' splits a
			// line, so values may contain further '=' such as Base64 padding. For a duplicate name
			// the last line wins, and TrimEnd removes a '\r' left by CRLF line ends.
			foreach (string zeile in inhalt.Split('\n'))
			{
				int i = zeile.IndexOf('=');
				if (i > 0) werte[zeile.Substring(0, i)] = zeile.Substring(i + 1).TrimEnd('\r');
			}
			return true;
		}

		/// <summary>Schreibt Benutzerdaten und Schlüssel mit User.MediumPIN in die Datei.</summary>
		private bool Speichern(string sKennung, string sDatei)
		{
			try
			{
				// The content always starts with the marker line and separates lines with '\n'
				// only. The names written here must match the ones ReadDisk and LeseSchluessel
				// look up.
				StringBuilder sb = new StringBuilder();
				sb.Append(KENNUNG_INHALT).Append('\n');
				Zeile(sb, "BLZ", mUser.BLZ);
				Zeile(sb, "BankName", mUser.BankName);
				Zeile(sb, "IPAdresse", mUser.IPAdresse);
				Zeile(sb, "Benutzerkennung", mUser.Benutzerkennung);
				Zeile(sb, "KundenId", mUser.KundenId);
				Zeile(sb, "HbciVersion", mUser.HbciVersion.ToString());
				Zeile(sb, "KeyLen", mUser.KeyLen.ToString());
				Zeile(sb, "SecVersion", mUser.SecVersion.ToString());
				SchreibeSchluessel(sb, "UserSign", mSec.UserSign);
				SchreibeSchluessel(sb, "UserCrypt", mSec.UserCrypt);
				SchreibeSchluessel(sb, "UserKE", mSec.UserKE);
				SchreibeSchluessel(sb, "BankSign", mSec.BankSign);
				SchreibeSchluessel(sb, "BankCrypt", mSec.BankCrypt);

				string text;
				if (sKennung == KENNUNG_PLAIN)
					text = sKennung + "\n" + sb.ToString();
				else
				{
					// A new random 16-byte salt and IV on every save mean that the same content
					// and PIN give a different file each time. Both values are stored in line two
					// so Lesen can derive the same key.
					byte[] salz = new byte[16];
					byte[] iv = new byte[16];
					using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
					{
						rng.GetBytes(salz);
						rng.GetBytes(iv);
					}
					byte[] daten = Verschluesseln(sb.ToString(), mUser.MediumPIN, salz, iv);
					text = sKennung + "\n" + Convert.ToBase64String(salz) + ":" + Convert.ToBase64String(iv) + "\n" + Convert.ToBase64String(daten) + "\n";
				}
				// Erst in eine temporäre Datei, damit eine abgebrochene Schreibaktion die alte Datei nicht zerstört.
				string tmp = sDatei + ".tmp";
				// The old file is deleted before the move because File.Move fails when the target
				// exists. Between the delete and the move, only the .tmp file holds the data.
				File.WriteAllText(tmp, text, Encoding.GetEncoding("iso-8859-1"));
				if (File.Exists(sDatei)) File.Delete(sDatei);
				File.Move(tmp, sDatei);
				WriteLog("Speichern", sDatei);
				return true;
			}
			catch (Exception ex)
			{
				SetError(MibelixError.KEY_UPDATEERROR, "Konnte die Sicherheitsdatei nicht schreiben: " + ex.Message);
				return false;
			}
		}

		/// <summary>
		/// Derives 32 bytes, an AES-256 key, from the UTF-8 bytes of the PIN and the salt. The same
		/// PIN and salt always give the same key.
		/// </summary>
		private static byte[] Schluessel(string pin, byte[] salz)
		{
			using (Rfc2898DeriveBytes kdf = new Rfc2898DeriveBytes(Encoding.UTF8.GetBytes(pin), salz, PBKDF2_RUNDEN))
				return kdf.GetBytes(32);
		}

		private static byte[] Verschluesseln(string text, string pin, byte[] salz, byte[] iv)
		{
			// Aes.Create defaults to CBC with PKCS7 padding, so the result is the UTF-8 text
			// padded to a multiple of 16 bytes.
			using (Aes aes = Aes.Create())
			using (ICryptoTransform t = aes.CreateEncryptor(Schluessel(pin, salz), iv))
			{
				byte[] daten = Encoding.UTF8.GetBytes(text);
				return t.TransformFinalBlock(daten, 0, daten.Length);
			}
		}

		private static string Entschluesseln(byte[] daten, string pin, byte[] salz, byte[] iv)
		{
			// With a wrong key, TransformFinalBlock can throw a CryptographicException for bad
			// padding, which Lesen catches.
			using (Aes aes = Aes.Create())
			using (ICryptoTransform t = aes.CreateDecryptor(Schluessel(pin, salz), iv))
				return Encoding.UTF8.GetString(t.TransformFinalBlock(daten, 0, daten.Length));
		}

		private static void Zeile(StringBuilder sb, string name, string wert)
		{
			// CR and LF are stripped so a value never spans lines and cannot break the line split
			// in Lesen. A null value is written as empty.
			sb.Append(name).Append('=').Append((wert ?? "").Replace("\r", "").Replace("\n", "")).Append('\n');
		}

		private static void SchreibeSchluessel(StringBuilder sb, string name, tKey key)
		{
			// A key without a modulus writes nothing, so LeseSchluessel later returns it as empty.
			// A missing exponent is stored as the default bytes, and the private part is written
			// only when present.
			if (key.PublicKey == null) return;
			Zeile(sb, name + ".Modulus", Convert.ToBase64String(key.PublicKey));
			Zeile(sb, name + ".Exponent", Convert.ToBase64String(key.Exponent ?? new byte[] { 1, 0, 1 }));
			Zeile(sb, name + ".Nummer", key.Nummer.ToString());
			Zeile(sb, name + ".Version", key.Version.ToString());
			if (!string.IsNullOrEmpty(key.PrivateKey)) Zeile(sb, name + ".Privat", key.PrivateKey);
		}

		private static tKey LeseSchluessel(Dictionary<string, string> werte, string name)
		{
			tKey key = new tKey();
			string mod = Wert(werte, name + ".Modulus");
			// Only the modulus decides whether the key exists. With a modulus but no exponent
			// entry, FromBase64String of the empty string gives an empty array. Number and version
			// default to 1.
			if (mod == "") return key;
			key.PublicKey = Convert.FromBase64String(mod);
			key.Exponent = Convert.FromBase64String(Wert(werte, name + ".Exponent"));
			key.Nummer = Zahl(werte, name + ".Nummer", 1);
			key.Version = Zahl(werte, name + ".Version", 1);
			string priv = Wert(werte, name + ".Privat");
			key.PrivateKey = priv == "" ? null : priv;
			return key;
		}

		private static string Wert(Dictionary<string, string> werte, string name)
		{
			string s;
			return werte.TryGetValue(name, out s) ? s : "";
		}

		private static int Zahl(Dictionary<string, string> werte, string name, int standard)
		{
			int i;
			// Missing or non-numeric values give the supplied default.
			return int.TryParse(Wert(werte, name), out i) ? i : standard;
		}

		/// <summary>Liest die Datei mit User.MediumPIN, falls das noch nicht geschehen ist.</summary>
		internal bool SicherGeladen()
		{
			// ReadDisk runs only while nothing is loaded, so keys changed in mSec since then are
			// not overwritten from the file.
			return mGeladen || ReadDisk();
		}
		#endregion

		#region PIN
		/// <summary>Verschlüsselt die gelesene Datei mit der neuen PIN neu.</summary>
		public bool ChangePIN(string newpin)
		{
			ResetError();
			if (string.IsNullOrEmpty(newpin))
			{
				SetError(MibelixError.PIN_MISSING, "Keine neue PIN angegeben");
				return false;
			}
			if (!SicherGeladen()) return false;
			eDiskFormat format = GetDiskFormat(mUser.DiskFileName);
			string altePin = mUser.MediumPIN;
			mUser.MediumPIN = newpin;
			// The file keeps its current marker. A plain file is written encrypted, with the
			// marker chosen by version; for example, a plain file with SecVersion v3 becomes
			// ALFOS2.
			string kennung = format == eDiskFormat.MibelixBancoPlain ? Kennung(mUser.SecVersion) : FormatKennung(format);
			if (!Speichern(kennung, mUser.DiskFileName))
			{
				// The old PIN is restored so that User again matches the PIN of the previous save.
				// The message wraps the error text that Speichern set.
				mUser.MediumPIN = altePin;
				SetError(MibelixError.PIN_NOCHANGE, "Bei der PIN-Änderung ist ein Fehler aufgetreten: " + mErrorText);
				return false;
			}
			WriteLog("ChangePIN", "OK");
			return true;
		}

		/// <summary>
		/// Maps a detected format back to its first-line marker. MibelixBancoPlain, unknown and
		/// other programs' formats fall back to the marker for the current version, which is never
		/// the plain marker, so any rewrite through here is encrypted.
		/// </summary>
		private string FormatKennung(eDiskFormat format)
		{
			switch (format)
			{
				case eDiskFormat.OS2: return "OS2";
				case eDiskFormat.ALFOS2: return "ALFOS2";
				case eDiskFormat.MIBELIX1716: return "MIBELIX1716";
				case eDiskFormat.MIBELIX1720: return "MIBELIX1720";
				case eDiskFormat.eMibelixBanco: return "MIBELIX";
				default: return Kennung(mUser.SecVersion);
			}
		}
		#endregion

		#region Konvertieren
		/// <summary>
		/// Schreibt die Datei User.DiskFileName im Format "format" als verschlüsselte eigene Datei
		/// neu nach sNeueDatei (PIN bleibt User.MediumPIN). Dateien anderer Programme lassen sich
		/// nicht lesen und werden abgelehnt.
		/// </summary>
		public bool ConvertDisk(eDiskFormat format, string sNeueDatei)
		{
			ResetError();
			Global.WriteConvertLog("ConvertDisk", format.ToString(), mUser.DiskFileName + " -> " + sNeueDatei);
			// Only the six own formats pass. Even the target MibelixBancoPlain produces an
			// encrypted file, because its marker comes from Kennung.
			switch (format)
			{
				case eDiskFormat.OS2:
				case eDiskFormat.ALFOS2:
				case eDiskFormat.MIBELIX1716:
				case eDiskFormat.MIBELIX1720:
				case eDiskFormat.eMibelixBanco:
				case eDiskFormat.MibelixBancoPlain:
					break;
				default:
					SetError(MibelixError.KEY_FILEREADERROR, "Dateien im Format " + format.ToString() + " können nicht konvertiert werden");
					return false;
			}
			if (string.IsNullOrEmpty(mUser.MediumPIN))
			{
				SetError(MibelixError.PIN_MISSING, "Keine PIN für die neue Sicherheitsdatei angegeben");
				return false;
			}
			// ReadDisk is called even when the file is already loaded, so the source is always
			// read fresh with the current PIN before it is written to sNeueDatei.
			if (!ReadDisk()) return false;
			string kennung = format == eDiskFormat.MibelixBancoPlain ? Kennung(mUser.SecVersion) : FormatKennung(format);
			if (!Speichern(kennung, sNeueDatei)) return false;
			Global.WriteConvertLog("ConvertDisk", "OK", sNeueDatei);
			return true;
		}
		#endregion

		#region Bankschlüssel
		/// <summary>
		/// Übernimmt die öffentlichen Schlüssel der Bank (HIISA) aus der Antwort in die Datei;
		/// liefert die Länge des Chiffrierschlüssels der Bank in Bit, 0 wenn keine Schlüssel
		/// enthalten sind oder sie nicht gespeichert werden konnten.
		/// </summary>
		public int WriteBankKeys(MibelixNachrichtBase msg, LormeZo chipcard)
		{
			ResetError();
			tKey sign, crypt;
			if (!HoleBankSchluessel(msg, out sign, out crypt)) return 0;
			// Without a file name, the card's version is queried, and whatever code and text
			// MibelixError then holds are copied into this object before 0 is returned.
			if (string.IsNullOrEmpty(mUser.DiskFileName))
			{
				// Ohne Sicherheitsdatei (Chipkarte) stehen die Bankschlüssel auf der Karte.
				if (chipcard != null) chipcard.GetCardVersion();
				SetError(MibelixError.giErrorcode, MibelixError.gsErrorText);
				return 0;
			}
			if (!SicherGeladen()) return 0;
			// Only keys actually found replace the stored ones, so an answer that contains only
			// the signing key keeps the old encryption key.
			if (sign.PublicKey != null) mSec.BankSign = sign;
			if (crypt.PublicKey != null) mSec.BankCrypt = crypt;
			if (!Speichern(FormatKennung(GetDiskFormat(mUser.DiskFileName)), mUser.DiskFileName)) return 0;
			// A 256-byte modulus whose first byte is 0xC3 gives (256-1)*8 = 2040 bits plus the 8
			// significant bits of 0xC3, so 2048.
			int len = crypt.PublicKey != null ? crypt.Laenge : sign.Laenge;
			WriteLog("WriteBankKeys", "Bankschlüssel gespeichert, " + len.ToString() + " Bit");
			return len;
		}

		/// <summary>Länge des Bankschlüssels (Chiffrier-, sonst Signierschlüssel) in Bit, 0 ohne HIISA.</summary>
		public int LengthBankKeys(MibelixNachrichtBase msg)
		{
			tKey sign, crypt;
			if (!HoleBankSchluessel(msg, out sign, out crypt)) return 0;
			return crypt.PublicKey != null ? crypt.Laenge : sign.Laenge;
		}

		/// <summary>
		/// Sucht in den HIISA-Segmenten die Schlüssel der Bank: Schlüsselart S oder V mit Nummer
		/// und Version aus der Schlüsselbezeichnung, Modulus und Exponent aus den binären Werten.
		/// </summary>
		internal static bool HoleBankSchluessel(MibelixNachrichtBase msg, out tKey sign, out tKey crypt)
		{
			sign = new tKey();
			crypt = new tKey();
			if (msg == null) return false;
			bool gefunden = false;
			foreach (List<List<HbciRoh.Wert>> seg in HbciRoh.Segmente(msg.ToString()))
			{
				// The segments come from parsing msg.ToString(). Only segments whose first element
				// has the text HIISA are examined.
				if (seg.Count == 0 || seg[0].Count == 0 || seg[0][0].Text != "HIISA") continue;
				tKey key = new tKey();
				string art = "";
				foreach (List<HbciRoh.Wert> deg in seg)
				{
					// The first S or V followed by two integers sets the kind, number and version.
					// Once art is set, no later group changes it.
					for (int i = 0; i + 2 < deg.Count && art == ""; i++)
					{
						string t = deg[i].Text;
						int nr, ver;
						if ((t == "S" || t == "V") && int.TryParse(deg[i + 1].Text, out nr) && int.TryParse(deg[i + 2].Text, out ver))
						{
							art = t;
							key.Nummer = nr;
							key.Version = ver;
						}
					}
					// The first binary value of at least 64 bytes becomes the modulus. The next
					// binary value of at most 8 bytes after it becomes the exponent.
					foreach (HbciRoh.Wert w in deg)
					{
						if (w.Binaer == null) continue;
						if (key.PublicKey == null && w.Binaer.Length >= 64) key.PublicKey = w.Binaer;
						else if (key.PublicKey != null && key.Exponent == null && w.Binaer.Length <= 8) key.Exponent = w.Binaer;
					}
				}
				if (key.PublicKey == null) continue;
				if (key.Exponent == null) key.Exponent = new byte[] { 1, 0, 1 };
				// Any kind other than S, including V and no kind at all, is stored as the
				// encryption key. If several segments have the same kind, the last one wins.
				if (art == "S") sign = key; else crypt = key;
				gefunden = true;
			}
			return gefunden;
		}
		#endregion

		#region INI-Brief
		/// <summary>Erzeugt den INI-Brief mit den öffentlichen Schlüsseln der gelesenen Datei.</summary>
		public bool IniBrief()
		{
			ResetError();
			// Loads the file first if needed. A null from Erzeuge means that neither the signing
			// key nor the encryption key has a modulus. The letter is written next to the key
			// file.
			if (!SicherGeladen()) return false;
			string text = clsIniBrief.Erzeuge(mUser, mSec);
			if (text == null)
			{
				SetError(MibelixError.KEY_COULDNOTREAD, "Keine Benutzerschlüssel in der Sicherheitsdatei");
				return false;
			}
			return clsIniBrief.Ausgeben(text, mUser.DiskFileName + ".ini-brief.txt");
		}
		#endregion
	}
}
