using System;
using System.Collections.Generic;
using System.Numerics;
using System.Security.Cryptography;
using System.Text;
using Mibelix.Banco.Chipcard;
using Mibelix.Banco.Hbci;

namespace Mibelix.Banco.Crypt
{
	/// <summary>
	/// Entschlüsselt die Antwort der Bank bei Sicherheitsdatei/Chipkarte: der Sitzungsschlüssel
	/// in HNVSK ist mit dem Chiffrierschlüssel des Benutzers (RSA) verschlüsselt, die Daten in
	/// HNVSD mit dem Sitzungsschlüssel (2-Key-Triple-DES bzw. AES-256, CBC, IV = 0).
	/// </summary>
	public class MibelixCrypt
	{
		private MibelixSecMed mSecMed;

		public MibelixCrypt(MibelixSecMed secMed)
		{
			mSecMed = secMed;
		}

		/// <summary>
		/// Die entschlüsselte Nachricht (Kopf, Inhalt von HNVSD, Abschluss); eine unverschlüsselte
		/// Nachricht wird unverändert gelesen. null bei einem Fehler (Text in MibelixError).
		/// </summary>
		public MibelixNachrichtBase Decrypt(byte[] message)
		{
			MibelixError.ResetLastError();
			if (message == null || message.Length == 0)
			{
				SetError(MibelixError.KEY_DECRYPTERROR, "Keine Antwort erhalten");
				return null;
			}
			string text = HbciRoh.Iso.GetString(message).Trim();
			if (!text.StartsWith("HNHBK"))
			{
				try { text = HbciRoh.Iso.GetString(Convert.FromBase64String(text)).Trim(); }
				catch (FormatException) { }
			}
			List<string> segmente = HbciRoh.SegmentTexte(text);
			string hnvsk = segmente.Find(s => s.StartsWith("HNVSK:"));
			string hnvsd = segmente.Find(s => s.StartsWith("HNVSD:"));
			if (hnvsk == null || hnvsd == null)
				return new MibelixNachrichtBase(text);

			byte[] schluesselChiffrat = ErsterBinaerwert(hnvsk);
			byte[] daten = ErsterBinaerwert(hnvsd);
			if (schluesselChiffrat == null || daten == null)
			{
				SetError(MibelixError.KEY_DECRYPTERROR, "Verschlüsselte Nachricht ohne Sitzungsschlüssel oder Daten");
				return null;
			}

			if (string.IsNullOrEmpty(mSecMed.User.DiskFileName))
			{
				// Der Chiffrierschlüssel liegt auf der Chipkarte.
				if (!mSecMed.Reader.Connect(mSecMed.User.MediumPIN ?? ""))
					return null;
				SetError(MibelixError.KEY_DECRYPTERROR, "Die Chipkarte konnte den Sitzungsschlüssel nicht entschlüsseln");
				return null;
			}
			if (!mSecMed.Disk.SicherGeladen())
				return null;
			tKey key = mSecMed.secMedium.UserCrypt;
			if (string.IsNullOrEmpty(key.PrivateKey))
			{
				SetError(MibelixError.KEY_COULDNOTREAD, "Kein privater Chiffrierschlüssel in der Sicherheitsdatei");
				return null;
			}
			try
			{
				byte[] sitzung = SitzungsSchluessel(schluesselChiffrat, key.PrivateKey);
				byte[] klar = Symmetrisch(sitzung, daten);
				StringBuilder sb = new StringBuilder();
				foreach (string seg in segmente)
				{
					if (seg.StartsWith("HNVSK:")) continue;
					if (seg.StartsWith("HNVSD:")) sb.Append(HbciRoh.Iso.GetString(klar));
					else sb.Append(seg);
				}
				Global.WriteLog("Crypt", "Decrypt", "OK");
				return new MibelixNachrichtBase(sb.ToString());
			}
			catch (Exception ex)
			{
				SetError(MibelixError.KEY_DECRYPTERROR, "Konnte die Nachricht nicht entschlüsseln: " + ex.Message);
				return null;
			}
		}

		private static void SetError(int code, string text)
		{
			MibelixError.giErrorcode = code;
			MibelixError.gsErrorText = text;
			Global.WriteLog("Crypt", "Fehler", text);
		}

		private static byte[] ErsterBinaerwert(string segment)
		{
			foreach (List<List<HbciRoh.Wert>> seg in HbciRoh.Segmente(segment))
				foreach (List<HbciRoh.Wert> deg in seg)
					foreach (HbciRoh.Wert w in deg)
						if (w.Binaer != null) return w.Binaer;
			return null;
		}

		/// <summary>
		/// RSA mit dem privaten Schlüssel. Der Sitzungsschlüssel ist PKCS#1-aufgefüllt oder links
		/// mit Nullen auf die Modulus-Länge gebracht (dann zählen die letzten 16 bzw. 32 Bytes).
		/// </summary>
		internal static byte[] SitzungsSchluessel(byte[] chiffrat, string privateKeyXml)
		{
			using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
			{
				rsa.PersistKeyInCsp = false;
				rsa.FromXmlString(privateKeyXml);
				try
				{
					return rsa.Decrypt(chiffrat, false);
				}
				catch (CryptographicException)
				{
					RSAParameters p = rsa.ExportParameters(true);
					BigInteger m = BigInteger.ModPow(Zahl(chiffrat), Zahl(p.D), Zahl(p.Modulus));
					byte[] le = m.ToByteArray();
					int len = 0;
					for (int i = le.Length - 1; i >= 0; i--)
						if (le[i] != 0) { len = i + 1; break; }
					int laenge = len > 16 ? 32 : 16;
					byte[] key = new byte[laenge];
					for (int i = 0; i < laenge && i < le.Length; i++) key[laenge - 1 - i] = le[i];
					return key;
				}
			}
		}

		/// <summary>
		/// Signatur RSASSA-PSS (PKCS#1 v2.1) über SHA-256 der Daten: MGF1 mit SHA-256, 32 Byte
		/// Salt. Die RSA-Klasse des .NET Framework kennt PSS nicht, daher die Kodierung hier und die
		/// RSA-Operation mit dem privaten Exponenten wie in SitzungsSchluessel.
		/// </summary>
		internal static byte[] SignierePss(byte[] daten, string privateKeyXml)
		{
			using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
			using (SHA256 sha = SHA256.Create())
			{
				rsa.PersistKeyInCsp = false;
				rsa.FromXmlString(privateKeyXml);
				RSAParameters p = rsa.ExportParameters(true);
				int emBits = new tKey { PublicKey = p.Modulus }.Laenge - 1;
				int emLen = (emBits + 7) / 8;
				byte[] salt = new byte[32];
				using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
					rng.GetBytes(salt);
				byte[] m = new byte[8 + 32 + 32];
				Array.Copy(sha.ComputeHash(daten), 0, m, 8, 32);
				Array.Copy(salt, 0, m, 40, 32);
				byte[] h = sha.ComputeHash(m);
				byte[] em = new byte[emLen];
				int dbLen = emLen - 33;
				em[dbLen - 33] = 1;
				Array.Copy(salt, 0, em, dbLen - 32, 32);
				byte[] maske = Mgf1(h, dbLen, sha);
				for (int i = 0; i < dbLen; i++) em[i] ^= maske[i];
				em[0] &= (byte)(0xFF >> (8 * emLen - emBits));
				Array.Copy(h, 0, em, dbLen, 32);
				em[emLen - 1] = 0xBC;
				byte[] le = BigInteger.ModPow(Zahl(em), Zahl(p.D), Zahl(p.Modulus)).ToByteArray();
				byte[] s = new byte[p.Modulus.Length];
				for (int i = 0; i < s.Length && i < le.Length; i++) s[s.Length - 1 - i] = le[i];
				return s;
			}
		}

		/// <summary>Maskenfunktion MGF1: Hash(seed || Zähler) aneinandergereiht.</summary>
		internal static byte[] Mgf1(byte[] seed, int laenge, HashAlgorithm hash)
		{
			byte[] maske = new byte[laenge];
			byte[] eingabe = new byte[seed.Length + 4];
			Array.Copy(seed, eingabe, seed.Length);
			for (int zaehler = 0, pos = 0; pos < laenge; zaehler++)
			{
				eingabe[seed.Length] = (byte)(zaehler >> 24);
				eingabe[seed.Length + 1] = (byte)(zaehler >> 16);
				eingabe[seed.Length + 2] = (byte)(zaehler >> 8);
				eingabe[seed.Length + 3] = (byte)zaehler;
				byte[] block = hash.ComputeHash(eingabe);
				for (int i = 0; i < block.Length && pos < laenge; i++) maske[pos++] = block[i];
			}
			return maske;
		}

		/// <summary>
		/// Gegenstück zu Symmetrisch: CBC mit IV = 0, aufgefüllt mit Nullen, letztes Byte = Anzahl
		/// der Füllbytes; 16-Byte-Schlüssel 2-Key-Triple-DES, 32 Byte AES-256.
		/// </summary>
		internal static byte[] Verschluessele(byte[] key, byte[] daten)
		{
			SymmetricAlgorithm alg = key.Length == 32 ? (SymmetricAlgorithm)Aes.Create() : TripleDES.Create();
			using (alg)
			{
				alg.Mode = CipherMode.CBC;
				alg.Padding = PaddingMode.ANSIX923;
				using (ICryptoTransform t = alg.CreateEncryptor(key, new byte[alg.BlockSize / 8]))
					return t.TransformFinalBlock(daten, 0, daten.Length);
			}
		}

		/// <summary>Big-endian ohne Vorzeichen -> BigInteger.</summary>
		private static BigInteger Zahl(byte[] be)
		{
			byte[] le = new byte[be.Length + 1];
			for (int i = 0; i < be.Length; i++) le[i] = be[be.Length - 1 - i];
			return new BigInteger(le);
		}

		/// <summary>
		/// CBC mit IV = 0; 16-Byte-Schlüssel: 2-Key-Triple-DES, 32 Byte: AES-256. Die Auffüllung
		/// (letztes Byte = Anzahl der Füllbytes) wird entfernt.
		/// </summary>
		internal static byte[] Symmetrisch(byte[] key, byte[] daten)
		{
			// 2-Key-Triple-DES: TripleDES nimmt den 16-Byte-Schlüssel (K1:K2, K3 = K1) direkt.
			SymmetricAlgorithm alg = key.Length == 32 ? (SymmetricAlgorithm)Aes.Create() : TripleDES.Create();
			using (alg)
			{
				alg.Mode = CipherMode.CBC;
				alg.Padding = PaddingMode.None;
				using (ICryptoTransform t = alg.CreateDecryptor(key, new byte[alg.BlockSize / 8]))
				{
					byte[] klar = t.TransformFinalBlock(daten, 0, daten.Length);
					int fuell = klar.Length > 0 ? klar[klar.Length - 1] : 0;
					if (fuell < 1 || fuell > alg.BlockSize / 8 || fuell > klar.Length) fuell = 0;
					byte[] ergebnis = new byte[klar.Length - fuell];
					Array.Copy(klar, ergebnis, ergebnis.Length);
					return ergebnis;
				}
			}
		}
	}
}
