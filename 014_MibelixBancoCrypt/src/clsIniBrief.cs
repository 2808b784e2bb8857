/*
 * Builds a text letter that lists the user's public keys with a hash of each, writes it to a file
 * and tries to open it. Erzeuge takes header data from MibelixUser and, for each key present,
 * writes the exponent, the modulus and the hash as hex blocks. Ausgeben saves the text as UTF-8
 * and starts the file with its associated program.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Mibelix.Banco.Chipcard;
using Mibelix.Banco.Hbci;
using Mibelix.Banco.Misc;

namespace Mibelix.Banco.Crypt
{
	/// <summary>
	/// INI-Brief: die öffentlichen Schlüssel des Benutzers (Modulus, Exponent hexadezimal) mit
	/// ihrem Hashwert, zum Unterschreiben und Senden an das Institut.
	/// </summary>
	internal static class clsIniBrief
	{
		/// <summary>Text des INI-Briefs; null, wenn kein Benutzerschlüssel vorhanden ist.</summary>
		internal static string Erzeuge(MibelixUser user, SecMedium sec)
		{
			// The authentication key alone is not enough for a letter. Keys without a modulus are
			// skipped by Schluessel.
			if (sec.UserSign.PublicKey == null && sec.UserCrypt.PublicKey == null) return null;
			StringBuilder sb = new StringBuilder();
			sb.AppendLine("INI-Brief");
			sb.AppendLine();
			sb.AppendLine("Datum:            " + DateTime.Now.ToString("dd.MM.yyyy HH:mm"));
			sb.AppendLine("Benutzerkennung:  " + user.Benutzerkennung);
			sb.AppendLine("Kunden-ID:        " + user.KundenId);
			sb.AppendLine("Bankleitzahl:     " + user.BLZ);
			sb.AppendLine("Kreditinstitut:   " + user.BankName);
			sb.AppendLine();
			Schluessel(sb, "Signierschlüssel", sec.UserSign, user.SecVersion);
			Schluessel(sb, "Chiffrierschlüssel", sec.UserCrypt, user.SecVersion);
			Schluessel(sb, "Authentisierungsschlüssel", sec.UserKE, user.SecVersion);
			sb.AppendLine();
			sb.AppendLine("Ich bestätige hiermit, dass die obigen Schlüssel für meine elektronische Unterschrift gelten.");
			sb.AppendLine();
			sb.AppendLine();
			sb.AppendLine("______________________________          ______________________________");
			sb.AppendLine("Ort, Datum                              Unterschrift");
			return sb.ToString();
		}

		private static void Schluessel(StringBuilder sb, string name, tKey key, eVersion version)
		{
			if (key.PublicKey == null) return;
			sb.AppendLine(name + " (Nummer " + key.Nummer.ToString() + ", Version " + key.Version.ToString() + ", " + key.Laenge.ToString() + " Bit)");
			sb.AppendLine("Exponent:");
			Hex(sb, key.Exponent);
			sb.AppendLine("Modulus:");
			Hex(sb, key.PublicKey);
			sb.AppendLine("Hashwert:");
			Hex(sb, Hashwert(key, version));
			sb.AppendLine();
		}

		/// <summary>
		/// Hashwert über Exponent und Modulus, beide links mit Nullen auf die Modulus-Länge
		/// aufgefüllt: SHA-256 bei RDH-10 und RAH-10 (v32), sonst RIPEMD-160.
		/// </summary>
		internal static byte[] Hashwert(tKey key, eVersion version)
		{
			// The exponent is right-aligned in the first half of the buffer and the modulus fills
			// the second half. Example: a 256-byte modulus and a 3-byte exponent put the exponent
			// at 253..255 and the modulus at 256..511. The exponent must not be longer than the
			// modulus.
			int len = key.PublicKey.Length;
			byte[] daten = new byte[2 * len];
			byte[] exp = key.Exponent ?? new byte[] { 1, 0, 1 };
			Array.Copy(exp, 0, daten, len - exp.Length, exp.Length);
			Array.Copy(key.PublicKey, 0, daten, len, len);
			// Only v32 selects SHA-256, with a 32-byte result; every other version uses
			// RIPEMD-160, with 20 bytes.
			HashAlgorithm hash = version == eVersion.v32 ? (HashAlgorithm)SHA256.Create() : new RIPEMD160Managed();
			using (hash)
				return hash.ComputeHash(daten);
		}

		private static void Hex(StringBuilder sb, byte[] daten)
		{
			// Writes 16 bytes per line, each as two hex digits, indented by three spaces; a
			// 256-byte modulus takes 16 lines.
			for (int i = 0; i < daten.Length; i += 16)
			{
				StringBuilder zeile = new StringBuilder("   ");
				for (int j = i; j < i + 16 && j < daten.Length; j++)
					zeile.Append(daten[j].ToString("X2")).Append(' ');
				sb.AppendLine(zeile.ToString().TrimEnd());
			}
		}

		/// <summary>Schreibt den INI-Brief in die Datei und öffnet ihn zum Drucken.</summary>
		internal static bool Ausgeben(string text, string sDatei)
		{
			try
			{
				File.WriteAllText(sDatei, text, Encoding.UTF8);
				Global.WriteLog("IniBrief", "Datei", sDatei);
			}
			catch (Exception ex)
			{
				MibelixError.giErrorcode = MibelixError.KEY_UPDATEERROR;
				MibelixError.gsErrorText = "Konnte den INI-Brief nicht schreiben: " + ex.Message;
				return false;
			}
			// A write failure returns false, but a failure to open the file is only logged, so the
			// result is still true.
			try
			{
				Process.Start(sDatei);
			}
			catch (Exception ex)
			{
				Global.WriteLog("IniBrief", "Anzeigen", ex.Message);
			}
			return true;
		}
	}
}
