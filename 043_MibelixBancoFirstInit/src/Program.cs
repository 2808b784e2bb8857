/*
 * Reads the BLZ value under the Setup section of an INI file in the fixed-data folder and, if it
 * passes the checks, deletes and recreates a data file from it. Main only calls ReadIni. ReadIni
 * stores an accepted value in the static field, then calls MakeVersion, which is the only code
 * that reads that field. Each step and exception is logged rather than thrown.
 */
using Mibelix.Banco.Comm;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using System;
using System.IO;

namespace Mibelix.Banco.FirstInit
{
	static class Program
	{
		static string mBLZ = "";


		[STAThread]
		static void Main()
		{
			ReadIni();
		}


		static void ReadIni()
		{
			try
			{
				string pRoot;
				string pFix;
				string pIni;
				string pBLZ;

				pRoot = Option.BralaLia.Paths.Root;
				pFix = Option.BralaLia.Paths.FixData;

				Log.DoLog("");
				Log.DoLog("START - Main");

				pIni = pFix + "BanCoInit.ini";

				Log.DoLog("INI-Datei: " + pIni);
				if (File.Exists(pIni))
				{
					Log.DoLog("INI-Datei gefunden");

					pBLZ = clsINIFile.ReadIniValue(pIni, "Setup", "BLZ");

					Log.DoLog("BLZ=" + pBLZ);

					// Three checks in turn: exactly eight characters, numeric, and strictly
					// between 0 and 99999999. A failed check only logs its reason, and no file is
					// touched.
					if (pBLZ.Length == 8)
					{
						if (MibelixProcs.IsNumeric(pBLZ))
						{
							if (MibelixProcs.StringToInt(pBLZ) > 0 && MibelixProcs.StringToInt(pBLZ) < 99999999)
							{
								mBLZ = pBLZ;

								MakeVersion();

							}
							else
							{
								Log.DoLog("keine Anpassung");
							}
						}
						else
						{
							Log.DoLog("nicht nummerisch");
						}
					}
					else
					{
						Log.DoLog("nicht 8-stellig");
					}
				}
				else
				{
					Log.DoLog("INI-Datei nicht vorhanden");
				}
			}
			catch (System.Exception ex)
			{
				Log.DoLog(ex.ToString());
			}
		}


		static void MakeVersion()
		{
			try
			{
				Log.DoLog("MakeVersion - Start");

				Log.DoLog("Lizenzdatei anpassen");

				MibelixComm myComm = new MibelixComm(true);

				string pDat;
				pDat = Option.BralaLia.Paths.FixData + "Banco10.dat";

				Log.DoLog("Lizenzdatei: " + pDat);

				// The old file is removed before NewFile is called with the same path.
				if (File.Exists(pDat))
				{
					Log.DoLog("Alte Lizenzdatei löschen");
					File.Delete(pDat);
				}

				Log.DoLog("Neue Lizenzdatei erzeugen");
				myComm.NewFile(pDat, mBLZ, "Beispiel GmbH, Musterstadt");

				myComm = null;
			}
			catch (System.Exception ex)
			{
				Log.DoLog(ex.ToString());
			}
		}

	}
}
