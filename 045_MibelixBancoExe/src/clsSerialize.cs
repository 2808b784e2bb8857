using System;
using System.Collections.Generic;
using System.Windows;

using Mibelix.Banco.Option;

namespace Mibelix.Banco.Exe
{
	/// <summary>
	/// Brings the user's option file into line with the option file shipped in the install folder
	/// after an update.
	/// </summary>
	public static class clsSerialize
	{
		static Mibelix.Banco.Serialize.MibelixSerializer _serToCheck;
		static Mibelix.Banco.Serialize.MibelixSerializer _serStandard;
		static string PathFixData = "";

		/// <summary>
		/// Beim starten wird überprüft, ob die Versionsnummer in der Optionendatei mit der Versionsnummer in FixData übereinstimmt
		/// </summary>
		/// <returns></returns>
		public static bool CleanOptions()
		{
			// Die Laufende Optionen-Datei wird in die Variable _serToCheck kopiert.
			_serToCheck = BralaLia.Serializer.ShallowCopy();

			try
			{
				// Im FixData-Ordner liegt die aktuelle Optionendatei.
				PathFixData = BralaLia.GetSetting(BralaLia.mibelixSettings.InstallDir);
				// InstallDir must end with a path separator, because the file name is appended
				// directly.
				string sPath = PathFixData + "Options.aop10";

				// Die aktuelle Optionendatei wird in die Variable _serStandard geladen.
				_serStandard = new Mibelix.Banco.Serialize.MibelixSerializer(sPath);

				//Jetzt werden die Versionsnummern verglichen. Wenn die Versionsnummern übereinstimmen,
				// dann kann weitergemacht werden.
				if (_serStandard.CurUser.Version.Nummer == BralaLia.Serializer.CurUser.Version.Nummer) return true;

				Log.Add("InitUser: CleanOptions, FixData Version: " + _serStandard.CurUser.Version.Nummer.ToString() +
					", Optionendatei Version: " + BralaLia.Serializer.CurUser.Version.Nummer.ToString());

				// Any exception here, including a missing or unreadable shipped file, ends in a
				// false return with the user's options left partly compared.
				CompareOptions();

				// Jetzt wird die Versionsnummer in der Optionendatei mit der FixData-Versionsnummer gleichgesetzt.
				BralaLia.Serializer.CurUser.Version.Nummer = _serStandard.CurUser.Version.Nummer;
				return true;
			}
			catch
			{
				// In diesem Fall ist das jetzt nich so tragisch. Der User kann ja auch ohne überprüfung starten.
				return false;
			}
		}

		/// <summary>
		/// Hier werden die benutzerspezifischen Optionen mit FixData verglichen.
		/// Änderungen kommen immer von Fixdaten.
		/// </summary>
		static void CompareOptions()
		{
			// Grids missing from the shipped file are collected and removed after the loop,
			// because removing them inside it would change the list being walked.
			List<Mibelix.Banco.Serialize.GridTable> gtRemove = new List<Mibelix.Banco.Serialize.GridTable>();
			List<Mibelix.Banco.Serialize.GridColumn> gcRemove = new List<Mibelix.Banco.Serialize.GridColumn>();

			#region Grids ist die gesamte Grids-Gruppe

			#region Jetzt wird geprüft, welche Grids zu viel in der Optionen-Datei sind
			//Jetzt muss ich prüfen, welche Grids zu viel sind. Also welche in den Optionen geschrieben wurden,
			//die niemals existiert haben.
			for (int iTabIx = BralaLia.Serializer.CurUser.Grid.Tables.Count - 1; iTabIx > -1; iTabIx--)
			{
				// The list is renewed for each grid, so columns are never added to the wrong
				// table.
				gcRemove = new List<Mibelix.Banco.Serialize.GridColumn>();

				Mibelix.Banco.Serialize.GridTable gt = BralaLia.Serializer.CurUser.Grid.Tables[iTabIx];
				//Der Schlüssel ist der Name des Grids.
				string sKeyOption = gt.Key;
				// Das gleiche Grid wird aus FixData gesucht.
				Mibelix.Banco.Serialize.GridTable gtFixData = _serStandard.CurUser.Grid.Table(sKeyOption);

				// Kommt das Grid in der FixData-Datei nicht vor, dann muss ich es löschen.
				// Aber nicht jetzt, sonst läuft die for-Schleife aus dem Ruder. 
				// Die Liste wird ausserhalb der For-Schleife gelöscht.
				if (gtFixData == null)
				{
					gtRemove.Add(gt);
				}
				else
				{
					// Hier werden schon mal wichtige Einstellungen gleichgesetzt, 
					// bei denen der User nichts selbst machen kann.
					gt.ExtendLastCol = gtFixData.ExtendLastCol;

					//Die Columns werden verglichen. Es werden aber nur die wichtigen Werte, die man nicht ändern kann.
					foreach (Mibelix.Banco.Serialize.GridColumn gc in gt.Columns)
					{
						foreach (Mibelix.Banco.Serialize.GridColumn gcFixData in gtFixData.Columns)
						{
							// Only fixed properties are copied, so the user's width, order and
							// visibility are kept. Columns bound to "Expand" keep their own
							// values.
							if (gc.Name == gcFixData.Name && gcFixData.Binding != "Expand")
							{
								gc.Flag = gcFixData.Flag;
								gc.Type = gcFixData.Type;
								gc.Align = gcFixData.Align;
								break;
							}
						}
					}

					//Jetzt werden die Columns, die in den Optionen fehlen, aus FixData hinzugefügt
					foreach (Mibelix.Banco.Serialize.GridColumn gf in gtFixData.Columns)
					{
						if (ColumnExists(gf.Name, gt) == false)
						{
							// Despite the list name, these are shipped columns the user does not
							// have yet. They are added after the scan so gt.Columns is not changed
							// while ColumnExists walks it.
							gcRemove.Add(gf);
						}
					}
					foreach (Mibelix.Banco.Serialize.GridColumn gc in gcRemove)
					{
						// The shipped column objects are added themselves, not copies.
						gt.Columns.Add(gc);
					}
				}
			}
			#endregion

			#region Löschen der zuviel existierenden Grids
			//Die überflüssigen Grids werden jetzt gelöscht ...
			foreach (Mibelix.Banco.Serialize.GridTable gt in gtRemove)
			{
				if (BralaLia.Serializer.CurUser.Grid.Tables.IndexOf(gt) > -1)
					BralaLia.Serializer.CurUser.Grid.Tables.Remove(gt);
			}
			#endregion

			#region Fehlende Grids hinzufügen
			// Jetzt müssen noch die Grids übernommen werden, die noch nicht aufgenommen wurden,
			// weil sie erst in einem größeren Update dazukommen.
			// Die Liste wird hier ausserhalb der For-Schleife gefüllt.
			List<Mibelix.Banco.Serialize.GridTable> gtAdd = new List<Mibelix.Banco.Serialize.GridTable>();
			foreach (Mibelix.Banco.Serialize.GridTable gt in _serStandard.CurUser.Grid.Tables)
			{
				string sKeyOption = gt.Key;
				Mibelix.Banco.Serialize.GridTable gtFixData = BralaLia.Serializer.CurUser.Grid.Table(sKeyOption);

				if (gtFixData == null)
				{
					gtAdd.Add(gt);
				}
			}
			foreach (Mibelix.Banco.Serialize.GridTable gt in gtAdd)
			{
				// New grids are collected first and then added, so the user's table list is not
				// changed while the lookup runs.
				BralaLia.Serializer.CurUser.Grid.Tables.Add(gt);
			}
			#endregion

			#endregion

			#region DockBars
			// Dock pages and bars are only ever added; anything the user has that the shipped file
			// lacks stays.
			foreach (Mibelix.Banco.Serialize.DockPage dp in _serStandard.CurUser.DockBars)
			{
				Mibelix.Banco.Serialize.DockPage dpOpt = BralaLia.Serializer.CurUser.GetDockPage(dp.Key);
				if (dpOpt == null)
					BralaLia.Serializer.CurUser.DockBars.Add(dp);
				else
				{
					foreach (Mibelix.Banco.Serialize.DockBar db in dp.PageDockBars)
					{
						Mibelix.Banco.Serialize.DockBar dbOpt = dpOpt.GetDockBar(dp.Key, db.Key);
						if (dbOpt == null)
						{
							dpOpt.PageDockBars.Add(db);
						}
					}
				}
			}
			#endregion

		}

		static bool ColumnExists(string Name, Mibelix.Banco.Serialize.GridTable gt)
		{
			foreach (Mibelix.Banco.Serialize.GridColumn gc in gt.Columns)
			{
				if (gc.Name == Name)
				{
					return true;
				}
			}
			return false;
		}
	}
}
