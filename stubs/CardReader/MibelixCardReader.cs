// Ersatz (Stand-in) für die Kartenleser-Anbindung (CT-API / PC/SC) von MIBELIX-BanCo: das Lesegerät
// ist ein Gerät und wird hier nicht nachgebaut. MibelixCardReader meldet immer "kein Kartenleser":
// Connect/IsInstalled liefern false mit dem Fehler CT_NOTINSTALLED bzw. DLL_NODLL in MibelixError,
// es steckt nie eine Karte. Nur die von den Aufrufern (014, 022, 026, 044, 045) benutzten Member.
using System;
using Mibelix.Banco.Hbci;
using Mibelix.Banco.Serialize;

namespace Mibelix.Banco.Chipcard
{
	public class MibelixCardReader : IDisposable
	{
		public const string KEIN_LESER = "Kein Kartenleser vorhanden (die Kartenleser-Anbindung ist in diesem Aufbau nicht enthalten)";

		private LormeZo mChipcard;
		private MibelixPCSCCard mCard = new MibelixPCSCCard();

		public MibelixCardReader()
		{
			mChipcard = new LormeZo(new MibelixUser());
		}

		public MibelixCardReader(LormeZo chipcard)
		{
			mChipcard = chipcard ?? new LormeZo(new MibelixUser());
		}

		public MibelixCardReader(MibelixUser user)
		{
			mChipcard = new LormeZo(user ?? new MibelixUser());
		}

		/// <summary>Die Chipkarte im Leser (Befehle an die Karte).</summary>
		public LormeZo Chipcard { get { return mChipcard; } }

		/// <summary>PC/SC-Schnittstelle des Lesers.</summary>
		public MibelixPCSCCard iCard { get { return mCard; } }

		public bool Connected { get { return false; } }

		/// <summary>Ist ein Kartenleser eingerichtet und sein Treiber vorhanden?</summary>
		public bool IsInstalled(MibelixSerializer ser, bool bShowError)
		{
			MibelixError.giErrorcode = MibelixError.CT_NOTINSTALLED;
			MibelixError.gsErrorText = KEIN_LESER;
			return false;
		}

		public bool Connect()
		{
			return Connect("");
		}

		public bool Connect(string pin)
		{
			MibelixError.giErrorcode = MibelixError.DLL_NODLL;
			MibelixError.gsErrorText = KEIN_LESER;
			return false;
		}

		public bool IsCardInserted() { return false; }
		public bool HasSPE() { return false; }
		public bool IsSecoder() { return false; }
		public bool IsChipTAN() { return false; }

		public void Disconnect() { }
		public void CloseConnection() { }
		public void Close() { }
		public void Dispose() { }
	}

	#region PC/SC
	public enum SHARE { Exclusive = 1, Shared = 2, Direct = 3 }
	public enum PROTOCOL { Undefined = 0, T0 = 1, T1 = 2, Raw = 4, anyProcol = 3 }
	public enum DISCONNECT { Leave = 0, Reset = 1, Unpower = 2, Eject = 3 }

	/// <summary>
	/// PC/SC-Zugang zum Leser (Stand-in): es gibt keine Leser, Connect verbindet nie.
	/// </summary>
	public class MibelixPCSCCard
	{
		public string[] ListReaders() { return new string[0]; }

		public void Connect(string reader, SHARE share, PROTOCOL protocol)
		{
			MibelixError.giErrorcode = MibelixError.CT_NOTINITIALISED;
			MibelixError.gsErrorText = MibelixCardReader.KEIN_LESER;
		}

		public void Disconnect(DISCONNECT disposition) { }
	}
	#endregion

	#region CT-API
	/// <summary>
	/// Laden eines CT-API-Treibers (ct*.dll). Stand-in: kein Treiber lässt sich laden.
	/// </summary>
	public static class Alfctapi
	{
		public static bool LoadCTAPITreiber(string sDatei)
		{
			MibelixError.giErrorcode = MibelixError.DLL_NODLL;
			MibelixError.gsErrorText = MibelixCardReader.KEIN_LESER;
			return false;
		}

		public static void FreeCTAPITreiber() { }
	}
	#endregion

	/// <summary>
	/// Antwort der Chipkarte auf ein Kommando (APDU): Daten und Statuswort SW1/SW2.
	/// </summary>
	public class MIBELIXResponse
	{
		public byte[] Data;
		public byte SW1;
		public byte SW2;
	}
}

namespace Mibelix.Banco.Chipcard
{
	/// <summary>
	/// Das zuletzt an die Karte gesendete Kommando und seine Antwort (Stand-in: ohne Kartenleser
	/// bleibt die Antwort 6200 "Keine Karte im Lesegerät").
	/// </summary>
	public static class MibelixCommand
	{
		public static MIBELIXResponse mibelixApdu = new MIBELIXResponse { SW1 = 0x62, SW2 = 0x00 };
	}
}
