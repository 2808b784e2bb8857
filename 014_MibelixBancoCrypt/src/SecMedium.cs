using System;

namespace Mibelix.Banco.Crypt
{
	/// <summary>
	/// Ein RSA-Schlüssel des Sicherheitsmediums: Modulus (PublicKey, big-endian) und Exponent,
	/// beim eigenen Schlüssel der Datei auch der private Teil (RSA-XML), dazu Nummer und Version.
	/// PublicKey == null heißt: Schlüssel nicht vorhanden.
	/// </summary>
	public struct tKey
	{
		public byte[] PublicKey;
		public byte[] Exponent;
		public string PrivateKey;
		public int Nummer;
		public int Version;

		/// <summary>Schlüssellänge in Bit (Länge des Modulus ohne führende Nullen).</summary>
		public int Laenge
		{
			get
			{
				if (PublicKey == null) return 0;
				int i = 0;
				while (i < PublicKey.Length && PublicKey[i] == 0) i++;
				if (i == PublicKey.Length) return 0;
				int bits = (PublicKey.Length - i - 1) * 8;
				for (int b = PublicKey[i]; b != 0; b >>= 1) bits++;
				return bits;
			}
		}
	}

	/// <summary>
	/// Die Schlüssel eines Sicherheitsmediums: Signier-, Chiffrier- und Authentisierungsschlüssel
	/// des Benutzers und die öffentlichen Schlüssel der Bank.
	/// </summary>
	public class SecMedium
	{
		public tKey UserSign;
		public tKey UserCrypt;
		public tKey UserKE;
		public tKey BankSign;
		public tKey BankCrypt;
	}

	/// <summary>
	/// Formate einer Sicherheitsdatei, wie GetDiskFormat sie erkennt. Eigene Formate: OS2 (RDH-1),
	/// ALFOS2 (RDH-2), MIBELIX1716 (RDH-10), MIBELIX1720 (RAH-10), MibelixBancoPlain
	/// (unverschlüsselt), eMibelixBanco (verschlüsselte Kopie ohne Verfahrenskennung); die übrigen
	/// sind Dateien anderer Programme.
	/// </summary>
	public enum eDiskFormat
	{
		unknown = 0,
		OS2,
		ALFOS2,
		MIBELIX1716,
		MIBELIX1720,
		eMibelixBanco,
		MibelixBancoPlain,
		TNode,
		TNodeNoKan,
		PinTan,
		Jack,
		Aqbanking,
		Gemalto,
		DKB,
		KeyFile,
		LBBW,
		MidFile,
		XmlMid
	}
}
