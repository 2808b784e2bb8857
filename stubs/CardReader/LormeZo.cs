// Ersatz (Stand-in) für die Chipkarten-Befehle (HBCI-Chipkarte DDV/RDH/RAH im Kartenleser). Ohne
// Kartenleser gibt es keine Karte: jeder Befehl schlägt mit "Keine Karte im Lesegerät" (CT_EMPTY in
// MibelixError) fehl. Nur die von den Aufrufern (014, 022, 025, 026, 044) benutzten Member.
using System.Collections.Generic;
using Mibelix.Banco.Hbci;
using Mibelix.Banco.Misc;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Chipcard
{
	public class LormeZo
	{
		private MibelixUser mUser;

		public LormeZo(MibelixUser user)
		{
			mUser = user;
		}

		private void KeineKarte()
		{
			MibelixError.giErrorcode = MibelixError.CT_EMPTY;
			MibelixError.gsErrorText = "Keine Karte im Lesegerät";
		}

		/// <summary>Kartenversion als Text; ohne Karte "Unbekannt".</summary>
		public string GetCardVersionAsText(int cardType)
		{
			return "Unbekannt";
		}

		/// <summary>Sicherheitsverfahren der Karte; ohne Karte der Fehlerwert eSecError.Read.</summary>
		public HbSecModus GetCardVersion()
		{
			KeineKarte();
			return (HbSecModus)eSecError.Read;
		}

		public eVersion GetCardVersionIntern()
		{
			KeineKarte();
			return eVersion.None;
		}

		/// <summary>Die Benutzereinträge der Karte; null bei einem Lesefehler.</summary>
		public List<MibelixUser> GetAllUsers(string pin)
		{
			KeineKarte();
			return null;
		}

		/// <summary>PIN der Karte ändern (auch Transport-PIN); ohne Karte false.</summary>
		public bool ChangePIN(string altePin, string neuePin)
		{
			KeineKarte();
			return false;
		}

		/// <summary>Gesperrte PIN mit der PUK entsperren und neu setzen; ohne Karte false.</summary>
		public bool UnblockPIN(string puk, string neuePin)
		{
			KeineKarte();
			return false;
		}

		public byte[] GetCertificate(ref int len)
		{
			KeineKarte();
			len = 0;
			return new byte[0];
		}
	}
}
