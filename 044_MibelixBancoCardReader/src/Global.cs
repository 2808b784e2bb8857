using System;
using System.Collections.Generic;
using System.IO;
using Mibelix.Banco.Chipcard;
using Mibelix.Banco.Option;
using Mibelix.Banco.Serialize;

namespace Mibelix.Banco.CardReader
{
	/// <summary>
	/// Zustand der Kartenleser-Einrichtung: gewähltes Protokoll, gefundene Leser und Zeitlimits;
	/// schreibt den gewählten Leser in die Einstellungen (AllUsers.Readers).
	/// </summary>
	public static class Global
	{
		public enum eProtokoll
		{
			pcsc,
			ctapi
		}

		#region Variablen
		public static MibelixCTInstall gfrm;
		public static MibelixSerializer mSerializer;
		public static eProtokoll gProtokoll = eProtokoll.pcsc;
		public static MibelixCardReader gAktReader;
		public static List<MibelixCardReader> glReader = new List<MibelixCardReader>();
		public static string[] gReaders;
		public static string gReader = "";
		public static string gDriver = "";
		public static string gTime1 = "";
		public static string gTime2 = "";
		/// <summary>Index des Standardlesers in den Einstellungen, -1 solange keiner eingerichtet ist.</summary>
		public static int ReaderInd = -1;
		public static bool bAuto = false;
		public static bool bFromProtokoll = false;
		/// <summary>Ein Leser für HBCI bzw. für chipTAN-USB ist eingerichtet.</summary>
		public static bool bHBCI = false;
		public static bool bPINTAN = false;
		#endregion

		/// <summary>
		/// Übernimmt den Standardleser aus den Einstellungen (Protokoll, Treiber, Zeitlimits).
		/// </summary>
		public static void Init()
		{
			mSerializer = BralaLia.Serializer;
			glReader = new List<MibelixCardReader>();
			gTime1 = "30";
			gTime2 = "5";
			ReaderInd = -1;
			bHBCI = false;
			bPINTAN = false;
			if (mSerializer != null && mSerializer.AllUsers.Readers.Reader.Count > 0)
			{
				MibelixStandardReader r = mSerializer.AllUsers.Readers.Reader[0];
				ReaderInd = 0;
				gDriver = r.Driver ?? "";
				gReader = r.Reader ?? "";
				if (r.Timeout1 > 0) gTime1 = r.Timeout1.ToString();
				if (r.Timeout2 > 0) gTime2 = r.Timeout2.ToString();
			}
		}

		/// <summary>
		/// Prüft den gerade geladenen CT-API-Treiber: lässt sich über ihn ein Kartenleser
		/// ansprechen?
		/// </summary>
		public static bool TestCTAPIReader()
		{
			if (gAktReader == null) return false;
			bool ok = gAktReader.Connect("");
			WriteLog("TestCTAPIReader", "Connect", ok ? "OK" : MibelixError.GetErrortext());
			if (ok) gAktReader.Disconnect();
			return ok;
		}

		/// <summary>
		/// Schreibt den Leser in die Einstellungen: ein Eintrag gleichen Namens wird ersetzt, der
		/// neue Standardleser steht an erster Stelle.
		/// </summary>
		public static bool WriteSerializer(clsLeser l)
		{
			try
			{
				if (mSerializer == null) mSerializer = BralaLia.Serializer;
				List<MibelixStandardReader> liste = mSerializer.AllUsers.Readers.Reader;
				liste.RemoveAll(r => r.Reader == l.Reader);
				MibelixStandardReader neu = new MibelixStandardReader();
				neu.Reader = l.Reader;
				neu.Driver = l.Driver;
				neu.Manufacturer = l.Hersteller;
				int port;
				neu.Port = int.TryParse(l.Port, out port) ? port : 1;
				neu.UsePCSC = gProtokoll == eProtokoll.pcsc;
				neu.SPE = l.isSecurePIN;
				neu.PCSCSPE = neu.UsePCSC && l.isSecurePIN;
				neu.UseSPE = l.isSecurePIN;
				int t;
				neu.Timeout1 = int.TryParse(gTime1, out t) ? t : 30;
				neu.Timeout2 = int.TryParse(gTime2, out t) ? t : 5;
				neu.IsSecoder = l.IsSecoder;
				neu.IsHBCI = l.IsHBCI;
				neu.IschipTAN = l.IsChipTAN;
				liste.Insert(0, neu);
				mSerializer.Write();
				ReaderInd = 0;
				gDriver = l.Driver;
				bHBCI |= l.IsHBCI;
				bPINTAN |= l.IsChipTAN;
				WriteLog("WriteSerializer", l.Reader, l.Driver);
				return true;
			}
			catch (Exception ex)
			{
				WriteLog("WriteSerializer", "Catch", ex.Message);
				System.Windows.MessageBox.Show(ex.Message, "Kartenleser speichern");
				return false;
			}
		}

		/// <summary>
		/// Hängt eine Zeile an Chipcard.log im Datenordner an; Fehler werden übergangen.
		/// </summary>
		public static void WriteLog(string sSection, string sOperation, string sText)
		{
			try
			{
				string sLog = DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss.fff  ") + "reader " + sSection + " : " + sOperation + " : " + sText;
				StreamWriter sw = new StreamWriter(BralaLia.GetSetting(BralaLia.mibelixSettings.PathAppData) + "Chipcard.log", true);
				sw.WriteLine(sLog);
				sw.Close();
			}
			catch { }
		}
	}
}
