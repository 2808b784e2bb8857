using System;
using System.IO;

namespace Mibelix.Banco.Chipcard
{
	/// <summary>
	/// Gemeinsamer Zustand der Chipkarten-Bibliothek: Protokoll der Kartenzugriffe und ob gerade
	/// eine PIN geprüft wird (MibelixError.CheckResponse liest 6400 dann als PIN-Timeout).
	/// </summary>
	public static class Global
	{
		public static bool gbVerifyPIN = false;
		/// <summary>Ordner des Protokolls, mit abschließendem Trennzeichen.</summary>
		public static string gsPathAppData = "";

		/// <summary>
		/// Hängt eine Zeile an Chipcard.log an (nur bei bLog); Fehler beim Schreiben werden
		/// übergangen, damit das Protokoll nie einen Kartenzugriff unterbricht.
		/// </summary>
		public static void WriteLog(string sSection, string sOperation, string sText, bool bLog)
		{
			if (!bLog) return;
			try
			{
				string sLog = DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss.fff  ") + "chip " + sSection + " : " + sOperation + " : " + sText;
				StreamWriter sw = new StreamWriter(gsPathAppData + "Chipcard.log", true);
				sw.WriteLine(sLog);
				sw.Close();
			}
			catch { }
		}
	}

	/// <summary>
	/// Fehlerwerte, die GetCardVersion im HbSecModus-Wert zurückgibt; sie liegen außerhalb der
	/// Werte der Sicherheitsverfahren.
	/// </summary>
	public enum eSecError
	{
		Read = -1,
		Formatversion = -2
	}
}
