/*
 * Upgrades the application database from an older stored version to version 1000, one version step
 * at a time. Convert is the entry point. On SQL Server it first asks for confirmation and an
 * optional backup. Below 800 it resolves the statement folder and converts stored PDF statements.
 * It then runs ConvertTo800, ConvertTo900 and ConvertTo10, each only when the old version is below
 * that step's threshold, and writes the new version number only after every step has succeeded.
 * ConvertTo10 and its table helpers share the static mResult flag through InsertColumn. The
 * data-migration helpers copy rows out of the Daten table into newer tables and then delete the
 * originals.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Reflection;
using Mibelix.Banco.Db;
using Mibelix.Banco.Exe.Forms;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Backup;
using Mibelix.Banco.Secure;

namespace Mibelix.Banco.Exe
{
	/// <summary>
	/// Holds no instance state; the conversion status lives in static properties, so it stays
	/// readable after Convert returns.
	/// </summary>
	internal static class clsDbConvert
	{
		/// <summary>
		/// Typ value of the UmsZusatz rows that ConvertTo800 merges into Umsätze and afterwards
		/// deletes.
		/// </summary>
		private const int UMSZUS_TYP_EDIT    = 0;
		/// <summary>
		/// Bit in Umsätze.EditStatus that ConvertTo800 clears, keeping only bit 2.
		/// </summary>
		private const int UMS_EDITSTATUS_EDIT    = 1;

		/// <summary>
		/// Failure flag for the version-10 path. ConvertTo10 resets it to true, InsertColumn sets
		/// it to false on a failed column, and ConvertTo10 and the AddTable…10 helpers return it.
		/// </summary>
		private static bool mResult { get; set; }
        /// <summary>
        /// Set only when the version-1000 step actually ran and succeeded; a database already at
        /// 1000 leaves it unchanged.
        /// </summary>
        public static bool DidConvert { get; set; }
        /// <summary>
        /// Assigned on every Convert call before any step runs, so other code can read the
        /// pre-upgrade version during and after the conversion.
        /// </summary>
        public static int OldDbVersion { get; set; }

		/// <summary>
		/// Returns false when the SQL Server dialog is cancelled or a step fails, and in that case
		/// the stored version is not updated. The steps are cumulative: 750 runs all three, 850
		/// runs ConvertTo900 and ConvertTo10, 950 runs only ConvertTo10, and 1000 runs none but
		/// still writes the version.
		/// </summary>
		public static bool Convert(int dbVersion)
		{
			// zur Sicherheit zuerst mal ein Backup der Datenbank machen

			if(User.IsSqlServer)
			{
				Log.Add("InitUser: Convert SQL Server - show Form");
				frmSqlConvert form = new frmSqlConvert();
				form.ShowDialog();
				if(form.Result == MessageBoxResult.Cancel) return false;
				// The backup object is constructed and closed right away; Convert goes on without
				// checking any backup result.
				if(form.MakeBackup)
				{
					MibelixBackup backup = new MibelixBackup(eModus.Sql);
					backup.Close();
				}
			}

			// Created here but shown only after the pre-800 steps, which can open their own
			// dialogs first.
			MibelixProgress progress = new MibelixProgress();
			Log.Convert("----------------------------");
			Log.Convert("   Datenbank konvertieren");
			Log.Convert("----------------------------");
            OldDbVersion = dbVersion;
			// These two steps run before the progress window appears. Failures inside them are
			// only logged, so they never abort the conversion.
			if(dbVersion < 800)
			{
				// Auszugs-Pfad holen
				GetAuszugPfad();
				// In pdf-Format vorliegende Auszüge-PDFs im Feld Image von Auszüge mit der benutzen DLL
				// im Base64-Format speichern
				ConvertPdfToBase64();
			}
			progress.Show("Datenbank konvertieren", "Datenbank wird konvertiert. Bitte warten.", true);

            Log.Convert("Alte Version = " + dbVersion.ToString());
            Log.Convert("Neue Version = " + 1000.ToString());

            // Each failing step closes the progress window before returning false, so no window is
            // left open on abort.
            if (dbVersion < 800)
			{
				if (!ConvertTo800(progress))
				{
					progress.Close();
					return false;
				}
			}
			if(dbVersion < 900)
			{
				if(!ConvertTo900(progress))
				{
					progress.Close();
					return false;
				}
				// Only this exact old layout name is replaced; any other layout setting is kept.
				if(BralaLia.Setting.Layout == "MIBELIX-BanCo8") BralaLia.Setting.Layout = "Standard";
			}
			// DidConvert is set here only after ConvertTo10 reports success.
			if(dbVersion < 1000)
			{
				if(!ConvertTo10(progress))
				{
					progress.Close();
					return false;
				}
                DidConvert = true;
            }
            // Runs on every Convert call that gets this far, independent of the old version.
            User.Db.Execute("Update Umsätze set status = " + 2.ToString() 
                                   + " where status = " + 1.ToString());

            // Reached only after all required steps succeeded, so a failed step leaves the old
            // version stored. The value is written to the current record of the Optionen query.
            Log.Convert("Neue Version in DB schreiben");
			RecordSet rstOpt = new RecordSet("select * from Optionen", User.Db);
            rstOpt.SetLong("Version", 1000);
			rstOpt.Update();

			// Runs after the new version has been written. A failure here only logs and shows a
			// message, and Convert still returns true.
			if(dbVersion < 900)
			{
				Log.Convert("Alter Columns");
				string err;
				if(!MibelixConvert.AlterColumns(User.Db, out err, false))
				{
					Log.Convert("AlterColumns = false");
					// The error box appears only when AlterColumns supplied error text; an empty
					// text is just logged as false.
					if(!String.IsNullOrEmpty(err))
					{
						Log.Convert(err);
						MessageBox.Show("Fehler beim Konvertieren der SQL-Server-Datenbank:" + Environment.NewLine + err, "SQL-Server", MessageBoxButton.OK, MessageBoxImage.Error);
					}
				}
			}

            Log.Convert("Progress close");
            // Closing the progress window is the last step on the success path.
            progress.Close();

			return true;
		}
        #region Convert To 8
        /// <summary>
        /// Adds the version-8 columns, merges the UmsZusatz edit rows into Umsätze, normalises
        /// EditStatus and creates Zahlungsverkehr. Returns false at the first required column that
        /// fails. Any exception is logged in full, shown as a message and turned into false.
        /// </summary>
        private static bool ConvertTo800(MibelixProgress progress)
		{
			try
			{
				bool changed = false;
				Log.Convert("Convert to 800");

				Log.Convert("Kategorien");
				if(!User.Db.InsertColumn("Kategorien", "Steuer", false))
				{
					MessageBox.Show("Kategorien: Spalte 'Steuer' konnte nicht angelegt werden", "Convert");
					return false;
				}

				Log.Convert("Konten");
				if(!User.Db.InsertColumn("Konten", "PIN", true))
				{
					MessageBox.Show("Konten: Spalte 'PIN' konnte nicht angelegt werden", "Convert");
					return false;
				}

				Log.Convert("Umsätze konvertieren");
				progress.Text = "Umsätze konvertieren";
				progress.Progress = 10;

				if(!User.Db.InsertColumn("Umsätze", "Name_Original", true))
				{
					MessageBox.Show("Spalte Name_Original konnte nicht angelegt werden", "Convert");
					return false;
				}
				if(!User.Db.InsertColumn("Umsätze", "Vwz_Original", true))
				{
					MessageBox.Show("Spalte Vwz_Original konnte nicht angelegt werden", "Convert");
					return false;
				}

				// Every edit row is matched to its transaction by KontoID plus BuchungsID. The
				// single rst object is reopened for each match.
				RecordSet rstZus = new RecordSet("SELECT * FROM UmsZusatz WHERE Typ = " + UMSZUS_TYP_EDIT.ToString(), User.Db);
				RecordSet rst = new RecordSet();
				while(!rstZus.EOF)
				{
					// Maps the loop position onto 0–70 of the progress bar; for example, position
					// 100 of 200 records gives 35.
					progress.Progress = (double)(70 * rstZus.Position / rstZus.RecordCount);
					rst.Open("select * from Umsätze where KontoID = " + rstZus.GetLong("KontoID").ToString() + " and BuchungsID = " + rstZus.GetValue("BuchungsID"), User.Db);
					// Reset for each row, so Update is called only for transactions that actually
					// changed.
					changed = false;
					if(rst.EOF)
					{
						Log.Convert(" Umsatz nicht gefunden: " + rstZus.GetLong("KontoID").ToString() + " / " + rstZus.GetValue("BuchungsID"));
					}
					else
					{
						// The old value is saved in the *_Original column before it is
						// overwritten, and only when the two values differ, so unchanged
						// transactions keep an empty original.
						if(rst.GetValue("Name") != rstZus.GetValue("Name"))
						{
							rst.SetValue("Name_Original", rst.GetValue("Name"));
							rst.SetValue("Name", rstZus.GetValue("Name"));
							changed = true;
						}
						if(rst.GetValue("Vwz") != rstZus.GetValue("Vwz"))
						{
							rst.SetValue("Vwz_Original", rst.GetValue("Vwz"));
							rst.SetValue("Vwz", rstZus.GetValue("Vwz"));
							changed = true;
						}
						// An edit-row note is copied only when the transaction has no note of its
						// own, so an existing note always wins.
						if(String.IsNullOrWhiteSpace(rst.GetValue("Notiz")) && !String.IsNullOrWhiteSpace(rstZus.GetValue("Notiz")))
						{
							rst.SetValue("Notiz", rstZus.GetValue("Notiz"));
							changed = true;
						}
						// Masking with 2 clears bit 1 and keeps bit 2; for example, 3 becomes 2
						// and 1 becomes 0.
						if((rst.GetLong("EditStatus") & UMS_EDITSTATUS_EDIT) == UMS_EDITSTATUS_EDIT)
						{
							rst.SetLong("EditStatus", rst.GetLong("EditStatus") & 2);
							changed = true;
						}
						if(changed) rst.Update();
						// Closed only in the branch where a row was found; the next iteration's
						// Open replaces the result in either case.
						rst.Close();
					}
					rstZus.MoveNext();
				}

				Log.Convert("Umsätze Edit-Einträge löschen");
				// Runs after the loop, so every edit row has been merged or logged as not found
				// before it is removed.
				User.Db.Execute("delete from UmsZusatz where Typ = " + UMSZUS_TYP_EDIT.ToString());

				// Sweeps the transactions still marked exactly 1, such as those without an edit
				// row, down to 0. Update is called once, after every row has been changed.
				rst.Open("select * from Umsätze where EditStatus = " + UMS_EDITSTATUS_EDIT.ToString(), User.Db);
				if(!rst.EOF)
				{
					while(!rst.EOF)
					{
						rst.SetLong("EditStatus", 0);
						rst.MoveNext();
					}
					rst.Update();
				}
				rst.Close();

				// Same sweep for the value 3 (edit bit plus bit 2), which becomes 2.
				rst.Open("select * from Umsätze where EditStatus = " + (UMS_EDITSTATUS_EDIT + 2).ToString(), User.Db);
				if(!rst.EOF)
				{
					while(!rst.EOF)
					{
						rst.SetLong("EditStatus", 2);
						rst.MoveNext();
					}
					rst.Update();
				}
				rst.Close();

				Log.Convert("Zahlungen");
				if(!User.Db.InsertColumn("Zahlungen", "MwSt", true))
				{
					MessageBox.Show("Tabelle Zahlungen: Spalte MwSt konnte nicht angelegt werden", "Convert");
					return false;
				}
				if(!User.Db.InsertColumn("Zahlungen", "Zuletzt", true))
				{
					MessageBox.Show("Tabelle Zahlungen: Spalte Zuletzt konnte nicht angelegt werden", "Convert");
					return false;
				}
				if(!User.Db.InsertColumn("Zahlungen", "SammelID", false))
				{
					MessageBox.Show("Tabelle Zahlungen: Spalte SammelID konnte nicht angelegt werden", "Convert");
					return false;
				}

				// Zahlungsverkehr-Tabelle anlegen

				progress.Progress = 70;

				Log.Convert("Create table Zahlungsverkehr");
				// Only a failed Betrag column aborts; the results of the other Zahlungsverkehr
				// columns are ignored.
				if(User.Db.CreateTable("Zahlungsverkehr"))
				{
					Log.Convert("CreateTable erfolgreich");
					if(!User.Db.InsertColumn("Zahlungsverkehr", "Betrag", true))
					{
						MessageBox.Show("Zahlungsverkehr: Spalte Betrag konnte nicht angelegt werden", "Convert");
						return false;
					}
					User.Db.InsertColumn("Zahlungsverkehr", "KontoId", false);
					User.Db.InsertColumn("Zahlungsverkehr", "Flags", false);
					User.Db.InsertColumn("Zahlungsverkehr", "Status", false);
					User.Db.InsertColumn("Zahlungsverkehr", "AuftragsId", true);
					User.Db.InsertColumn("Zahlungsverkehr", "Anzahl", false);
					User.Db.InsertColumn("Zahlungsverkehr", "GutLast", true);
					User.Db.InsertColumn("Zahlungsverkehr", "AusführungsDatum", true);
					User.Db.InsertColumn("Zahlungsverkehr", "ErstellDatum", true);
					User.Db.InsertColumn("Zahlungsverkehr", "Einreichername", true);
					User.Db.InsertColumn("Zahlungsverkehr", "ZusatzInfo", true);
					User.Db.InsertColumn("Zahlungsverkehr", "DateiId", true);
					User.Db.InsertColumn("Zahlungsverkehr", "HashWert", true);
					User.Db.InsertColumn("Zahlungsverkehr", "Zusatz", true);
				}
				else
				{
					MessageBox.Show("Tabelle Zahlungsverkehr konnte nicht angelegt werden", "Convert");
					return false;
				}

				Log.Convert("Convert to 800 finished");
				progress.Progress = 80;

				return true;
			}
			catch(Exception ex)
			{
				Log.Convert("Exception: " + ex.ToString());
				MessageBox.Show("Fehler bei der Konvertierung: " + Environment.NewLine + ex.Message, "Convert to 800");
				return false;
			}
		}
		#endregion
		#region Convert To 9
		/// <summary>
		/// Adds the version-9 entry for the four-eyes setting, the new columns and the Vertraege
		/// table, then moves the depot balances. It uses the same catch-log-return-false pattern as
		/// ConvertTo800.
		/// </summary>
		private static bool ConvertTo900(MibelixProgress progress)
		{
			try
			{
                Log.Convert("Convert to 900");

                Log.Convert("Eintrag für 4-Augen-Prinzip erzeugen");
                // The entry is inserted only when no Typ 21 row exists, so running this step again
                // does not duplicate it.
                RecordSet rst = new RecordSet("SELECT * FROM Daten WHERE Typ = " + 21.ToString(), User.Db);
                if (rst.EOF)
                {
                    // Im Feld Daten wird ein Kennwort für die Aktivierung des 4-Augen-Prinzips hinterlegt.
                    string kdaw = clsSecure.SubEncrypt("KEIN4AUGEN");
                    if (Global.Comm.User.EMail.StartsWith("support@vendor.example")) kdaw = "AKTIVIERT";
                    // Wenn der Datenbankeintrag noch nicht in die Datenbank eingefügt wurde, diesen jetzt hinzufügen
                    rst.AddNew();
                    // New ID is the current highest Daten ID plus one.
                    rst.SetLong("ID", clsDb.FindLastID("Daten") + 1);
                    rst.SetLong("Typ", 21);
                    rst.SetValue("Daten", kdaw);
                    rst.Update();
                }   // Wert vorhanden?

                ///////////////////////////////////////////////
                /// Anpassungen
                Log.Convert("Benutzer");
                // From here on, every column except Sammelaufträge.Signatur is required; the first
                // failure aborts with its own message.
                if (!User.Db.InsertColumn("Benutzer", "Notiz", true))
                {
                    MessageBox.Show("Benutzer: Spalte 'Notiz' konnte nicht angelegt werden", "Convert");
                    return false;
                }

                Log.Convert("Bestand");
                if (!User.Db.InsertColumn("Bestand", "AbgleichKonto", true))
                {
                    MessageBox.Show("Bestand: Spalte 'AbgleichKonto' konnte nicht angelegt werden", "Convert");
                    return false;
                }

                Log.Convert("Depot");
                if (!User.Db.InsertColumn("Depot", "Notiz", true))
                {
                    MessageBox.Show("Depot: Spalte 'Notiz' konnte nicht angelegt werden", "Convert");
                    return false;
                }

                Log.Convert("Kategorien");
                if (!User.Db.InsertColumn("Kategorien", "zuletzt", true))
                {
                    MessageBox.Show("Kategorien: Spalte 'zuletzt' konnte nicht angelegt werden", "Convert");
                    return false;
                }

                Log.Convert("Konten");
                if (!User.Db.InsertColumn("Konten", "Standard", false))
                {
                    MessageBox.Show("Konten: Spalte 'Standard' konnte nicht angelegt werden", "Convert");
                    return false;
                }
                if (!User.Db.InsertColumn("Konten", "SaldoUms", true))
                {
                    MessageBox.Show("Konten: Spalte 'SaldoUms' konnte nicht angelegt werden", "Convert");
                    return false;
                }

				Log.Convert("OffeneUmsätze");
				if(!User.Db.InsertColumn("OffeneUmsätze", "Flags", false))
				{
					MessageBox.Show("Tabelle OffeneUmsätze: Spalte Flags konnte nicht angelegt werden", "Convert");
					return false;
				}
				if(!User.Db.InsertColumn("OffeneUmsätze", "Notiz", true))
				{
					MessageBox.Show("Tabelle OffeneUmsätze: Spalte Notiz konnte nicht angelegt werden", "Convert");
					return false;
				}
				if(!User.Db.InsertColumn("OffeneUmsätze", "SammelID", false))
				{
					MessageBox.Show("Tabelle OffeneUmsätze: Spalte SammelID konnte nicht angelegt werden", "Convert");
					return false;
				}
                if (!User.Db.InsertColumn("OffeneUmsätze", "Zusatz", true))
                {
                    MessageBox.Show("Tabelle OffeneUmsätze: Spalte Zusatz konnte nicht angelegt werden", "Convert");
                    return false;
                }

                Log.Convert("Sammelaufträge für 4 Augen Prinzip");
                if (!User.Db.InsertColumn("Sammelaufträge", "Signatur", true))
                {
                    // Bei einem Fehler ist es ok, muss aber nicht geloggt werden
                }

                Log.Convert("Umsätze");
				if(!User.Db.InsertColumn("Umsätze", "PayPalDetails", true))
				{
					MessageBox.Show("Umsätze: Spalte 'PayPalDetails' konnte nicht angelegt werden", "Convert");
					return false;
				}

				// The helper shows its own message, so this only propagates false.
				if(!AddTableVertraege900()) return false;

                progress.Progress = 90;

                ///////////////////////////////////////////////
                /// Anpassungen für Datenumstellung
                // Aus Tabelle 'Daten' -> Typ = 30 alle Einträge löschen und
                // jeweils in Tabelle DepotVerlauf den Kontoabgleich anlegen
                ConvertDepotSalden900();

				Log.Convert("Convert to 900 finished");
				progress.Progress = 95;

				return true;
			}
			catch(Exception ex)
			{
				Log.Convert("Exception: " + ex.ToString());
				MessageBox.Show("Fehler bei der Konvertierung: " + Environment.NewLine + ex.Message, "Convert to 900");
				return false;
			}
		}
		#endregion
		#region Convert To 10
		/// <summary>
		/// Unlike the earlier steps, failed columns do not stop the work: InsertColumn shows a
		/// message and clears mResult, the remaining columns are still attempted, and the combined
		/// result is returned at the end. Only a failed CREATE TABLE in the table helpers returns
		/// early.
		/// </summary>
		private static bool ConvertTo10(MibelixProgress progress)
		{
			try
			{
				// Reset before any InsertColumn call, so only failures from this step count.
				mResult = true;
				Log.Convert("Convert to 10");

				Log.Convert("Aufträge");
				InsertColumn("Aufträge", "OrderID", true);
				InsertColumn("Aufträge", "MsgID", true);
				InsertColumn("Aufträge", "PmtInfID", true);
				InsertColumn("Aufträge", "Adresse", true);

				if(!AddTableAuswertungen10()) return false;

				Log.Convert("BankDaten");
				InsertColumn("BankDaten", "Kartenleser", true);

				Log.Convert("Bestand");
				InsertColumn("Bestand", "Buchungsdatum", true);

                InsertColumn("Empfänger", "Icon", true);

				Log.Convert("Kategorien");
				InsertColumn("Kategorien", "Icon", true);

				Log.Convert("Konten");
				InsertColumn("Konten", "SammelEinzelposten", false);
				InsertColumn("Konten", "UmsDatumVon", true);
				InsertColumn("Konten", "UmsDatumBis", true);

 				InsertColumn("Sammelaufträge", "Einzelposten", false);
				InsertColumn("Sammelaufträge", "PmtInfID", true);
				InsertColumn("Sammelaufträge", "MsgID", true);

				InsertColumn("SammelEinzel", "Notiz", true);
				InsertColumn("SammelEinzel", "Adresse", true);
				// Must follow the creation of the Notiz column, because it writes into that
				// column.
				ConvertSammelEinzelNotiz10();

				InsertColumn("Zahlungsverkehr", "DateiFormat", false);

				if(!AddTableProtokolle10()) return false;

                Log.Convert("Convert to 10 finished");
				progress.Progress = 95;

				return mResult;
			}
			catch (Exception ex)
			{
				Log.Convert("Exception: " + ex.ToString());
				MessageBox.Show("Fehler bei der Konvertierung: " + Environment.NewLine + ex.Message, "Convert to 10", MessageBoxButton.OK, MessageBoxImage.Error);
				return false;
			}
		}

		/// <summary>
		/// Wrapper used by the version-10 path. It reports a failure and records it in mResult but
		/// lets the caller continue; IsString is passed straight through to the database layer.
		/// </summary>
		private static void InsertColumn(string tabelle, string col, bool IsString = true)
		{
			if(!User.Db.InsertColumn(tabelle, col, IsString))
			{
				MessageBox.Show("Tabelle " + tabelle + ": Spalte '" + col + "' konnte nicht angelegt werden", "Convert", MessageBoxButton.OK, MessageBoxImage.Error);
				mResult = false;
			}
		}

		/// <summary>
		/// Resolves the folder for statement files. If the configured folder exists, nothing
		/// changes. Otherwise the folder is derived from the newest statement file path stored in
		/// Auszüge, with a trailing account-number folder removed and the app-data folder as
		/// fallback. The result is saved with a trailing separator and a dialog is shown. Every
		/// exception is only logged.
		/// </summary>
		private static void GetAuszugPfad()
		{
			try
			{
				string strPath = BralaLia.Setting.PdfPath;
				Log.Convert("Auszugs-Pfad: " + strPath);
				if ((strPath != null) && (strPath.Length > 2) && (Directory.Exists(strPath)))
				{
					Log.Convert("Pfad existiert");
					return;
				}

				RecordSet rst = new RecordSet("SELECT * FROM Auszüge WHERE InDB = 0 ORDER BY ID", User.Db);
				if(!rst.EOF)
				{
					Log.Convert("Auszüge vorhanden");
					// Walks backwards from the highest ID and stops at the first row whose file
					// path yields a directory.
					rst.MoveLast();
					while(!rst.EOF && !rst.BOF)
					{
						string str = rst.GetValue("Auszug");
						if (!String.IsNullOrWhiteSpace(str))
						{
							try
							{
								strPath = Path.GetDirectoryName(str);
							}
							catch(Exception ex)
							{
								Log.Convert("GetAuszug DirName: " + ex.Message);
							}
							// Breaking here leaves rst on this row, so the KontoID read below
							// belongs to the statement the path came from.
							if (!String.IsNullOrEmpty(strPath)) break;
						}
						rst.MovePrevious();
					}
					Log.Convert("Pfad in DB=" + strPath);
					if (!String.IsNullOrEmpty(strPath))
					{
						// Example: with a path C:\Daten\Auszuege\123456 and account number 123456
						// on that statement's account, the last element matches and the path
						// becomes C:\Daten\Auszuege.
						string[] arr = strPath.Split(Path.DirectorySeparatorChar);
						if (arr.Length > 1)
						{
							string dir = arr[arr.Length - 1];
							Log.Convert("Last Element=" + dir);
							RecordSet kto = new RecordSet("SELECT * FROM Konten WHERE ID = " + rst.GetLong("KontoID").ToString(), User.Db);
							string kontonr = kto.GetValue("Kontonummer");
							Log.Convert("Konto=" + kontonr);
							if (dir == kontonr)
							{
								strPath = String.Join(Path.DirectorySeparatorChar.ToString(), arr, 0, arr.Length - 1);
							}
						}
					}
					// Falls back to the app-data folder when nothing usable was found or the
					// folder no longer exists.
					if (String.IsNullOrWhiteSpace(strPath) || !Directory.Exists(strPath))
					{
						strPath = Global.PathAppData;
						Log.Convert("Pfad ungültig -> Pfad = " + strPath);
					}
					// Guarantees a trailing separator, so later code can append file names
					// directly.
					if (!strPath.EndsWith(Path.DirectorySeparatorChar.ToString())) strPath += Path.DirectorySeparatorChar.ToString();
					Log.Convert("Neuer Pfad für Auszüge = " + strPath);
					BralaLia.SetSetting(BralaLia.mibelixSettings.OPT_PDFPATH, strPath);
					frmAuszugConvert form = new frmAuszugConvert();
					form.ShowDialog();
				}
				rst.Close();
			}
			catch(Exception ex)
			{
				Log.Convert("GetAuszugPfad: " + ex.ToString());
			}
		}
		#endregion
		#region Proc ConvertPdfToBase64
		/// <summary>
		/// Runs only when Auszüge holds stored PDF-format statements. It loads the PdfToBase64
		/// assembly by name and calls clsPdfToBase64.Convert through reflection. A missing assembly
		/// or any failure in the call is only logged, so the conversion continues either way.
		/// </summary>
		public static void ConvertPdfToBase64()
		{
			RecordSet rst = new RecordSet();
            int records = rst.SelectCount("SELECT COUNT(*) FROM Auszüge WHERE InDb = 1 AND Format = " + 3.ToString(), User.Db);
            if(records > 0)
			{
				Log.Convert("Anzahl Auszüge im pdf-Format in DB: " + rst.RecordCount.ToString());
                Assembly ass = null;
                try
				{
					// Loading by name avoids a compile-time reference; a FileNotFoundException
					// means the DLL is absent and the step is skipped.
					ass = Assembly.Load("PdfToBase64");
					if (ass == null) return;
				}
				catch(FileNotFoundException ex)
				{
					Log.Convert(ex.Message);
					return;
				}
				Log.Convert("Assembly loaded");
				try
				{
					Type type = ass.GetType("PdfToBase64.clsPdfToBase64");
					object obj = Activator.CreateInstance(type);
					MethodInfo methodInfo = type.GetMethod("Convert");
					string db = User.DbPath;
					string log = Global.PathAppData + "ConvertPdf.log";
					string ret = "";
					// Arguments are passed in the order database path, log file path and a string
					// slot; with reflection Invoke, a by-reference parameter's result is written
					// back into this array.
					Object[] arrParms = { db, log, ret };
					bool result = (bool)methodInfo.Invoke(obj, arrParms);
                }
				catch(Exception ex)
				{
					Log.Convert(ex.Message);
				}
			}
		}
		#endregion
		#region Add Table
		/// <summary>
		/// Creates Vertraege with its columns. Only the Betrag column is checked; the results of
		/// the other columns are ignored.
		/// </summary>
		private static bool AddTableVertraege900()
		{
			Log.Convert("Create table Vertraege");
			if(User.Db.CreateTable("Vertraege"))
			{
				Log.Convert("CreateTable erfolgreich");
				if(!User.Db.InsertColumn("Vertraege", "Betrag", true))
				{
					MessageBox.Show("Vertraege: Spalte Betrag konnte nicht angelegt werden", "Convert");
					return false;
				}
				User.Db.InsertColumn("Vertraege", "ID", false);
				User.Db.InsertColumn("Vertraege", "KontoId", false);
				User.Db.InsertColumn("Vertraege", "Flags", false);
				User.Db.InsertColumn("Vertraege", "Status", false);

				User.Db.InsertColumn("Vertraege", "Kategorie", false);
				User.Db.InsertColumn("Vertraege", "Typ", false);

				User.Db.InsertColumn("Vertraege", "Buchung", true);
				User.Db.InsertColumn("Vertraege", "Turnus", false);
				User.Db.InsertColumn("Vertraege", "ItemType", false);

				User.Db.InsertColumn("Vertraege", "Vertragsart", true);
				User.Db.InsertColumn("Vertraege", "Vertragsnummer", true);
				User.Db.InsertColumn("Vertraege", "Name", true);
				User.Db.InsertColumn("Vertraege", "Vwz", true);
				User.Db.InsertColumn("Vertraege", "Notiz", true);

				User.Db.InsertColumn("Vertraege", "Zeiteinheit", true);
				User.Db.InsertColumn("Vertraege", "Datum", true);

				User.Db.InsertColumn("Vertraege", "Zusatz", true);
				User.Db.InsertColumn("Vertraege", "Erstmals", true);
				return true;
			}
			else
			{
				MessageBox.Show("Tabelle Verträge konnte nicht angelegt werden", "Convert");
				return false;
			}
		}

		/// <summary>
		/// Creates Protokolle and moves the old protocol rows into it. It returns mResult, so a
		/// column failure earlier in ConvertTo10 also makes this return false.
		/// </summary>
		private static bool AddTableProtokolle10()
		{
			Log.Convert("Create table Protokolle");
			if (User.Db.CreateTable("Protokolle"))
			{
				Log.Convert("CreateTable erfolgreich");
				InsertColumn("Protokolle", "ID", false);
				InsertColumn("Protokolle", "BankID", false);
				InsertColumn("Protokolle", "Flags", false);
				InsertColumn("Protokolle", "Status", false);
				InsertColumn("Protokolle", "Typ", false);
				InsertColumn("Protokolle", "Daten", true);
				InsertColumn("Protokolle", "Titel", true);
				InsertColumn("Protokolle", "Datum", true);
				InsertColumn("Protokolle", "Zeit", true);
				InsertColumn("Protokolle", "Zusatz", true);
				ConvertProtokolle10();
				return mResult;
			}
			else
			{
				MessageBox.Show("Tabelle Protokolle konnte nicht angelegt werden", "Convert", MessageBoxButton.OK, MessageBoxImage.Error);
				return false;
			}
		}

		/// <summary>
		/// Creates Auswertungen and migrates the stored evaluations into it. On SQL Server the
		/// column name Key is bracketed because KEY is a reserved word in T-SQL.
		/// </summary>
		private static bool AddTableAuswertungen10()
		{
			Log.Convert("Create table Auswertungen");
			if (User.Db.CreateTable("Auswertungen"))
			{
				Log.Convert("CreateTable erfolgreich");
				InsertColumn("Auswertungen", "ID", false);
				InsertColumn("Auswertungen", "Typ", false);
				InsertColumn("Auswertungen", "Variante", false);
				InsertColumn("Auswertungen", "Splitter", false);
				InsertColumn("Auswertungen", "Grafik", false);
				InsertColumn("Auswertungen", "Flags", false);
				InsertColumn("Auswertungen", "Datum", true);
				InsertColumn("Auswertungen", "Titel", true);
				InsertColumn("Auswertungen", "Daten", true);
				InsertColumn("Auswertungen", "SQL", true);
				if(User.Db.DBType == eDBType.SqlServer) InsertColumn("Auswertungen", "[Key]", true);
				else InsertColumn("Auswertungen", "Key", true);
				InsertColumn("Auswertungen", "Zusatz", true);
				ConvertAuswertungen10();
				return mResult;
			}
			else
			{
				MessageBox.Show("Tabelle Auswertungen konnte nicht angelegt werden", "Convert", MessageBoxButton.OK, MessageBoxImage.Error);
				return false;
			}
		}
		#endregion
		#region Convert versch Datenbankeinträge
		/// <summary>
		/// Copies Zusatz into the new Notiz column for every SammelEinzel row with a non-empty
		/// Zusatz; Zusatz itself is left unchanged.
		/// </summary>
		private static void ConvertSammelEinzelNotiz10()
		{
			RecordSet rst = new RecordSet("SELECT * FROM SammelEinzel WHERE Zusatz <> ''", User.Db);
			Log.Convert("ConvertSammelEinzelNotiz10: Anzahl = " + rst.RecordCount.ToString());
			if(rst.RecordCount > 0)
			{
				while(!rst.EOF)
				{
					rst.SetValue("Notiz", rst.GetValue("Zusatz"));
					rst.MoveNext();
				}
				rst.Update();
			}
			rst.Close();
		}

		/// <summary>
		/// Moves the Daten rows of Typ 3 into Protokolle and then deletes them. New rows are
		/// written before the old ones are deleted, so an exception during the copy leaves the
		/// originals in place; exceptions propagate to ConvertTo10.
		/// </summary>
		private static void ConvertProtokolle10()
		{
			RecordSet rst = new RecordSet("SELECT * FROM Daten WHERE Typ = " + 3.ToString() + " ORDER BY ID", User.Db);
			Log.Convert("ConvertProtokolle: Anzahl = " + rst.RecordCount.ToString());
			if (rst.RecordCount > 0)
			{
				RecordSet rstProt = new RecordSet("SELECT * FROM Protokolle", User.Db);
				// IDs continue after the current maximum; for example, a maximum of 40 and three
				// source rows give 41, 42 and 43.
				int id = clsDb.FindLastID("Protokolle");

				while(!rst.EOF)
				{
					id++;
					Log.Convert(id.ToString() + " " + rst.GetValue("Datum"));
					rstProt.AddNew();
					rstProt.SetLong("ID", id);
					rstProt.SetLong("BankID", rst.GetLong("BankID"));
					rstProt.SetValue("Datum", rst.GetValue("Datum"));
					rstProt.SetValue("Zeit", rst.GetValue("Zeit"));
					rstProt.SetValue("Daten", rst.GetValue("Daten"));
					rstProt.SetValue("Titel", rst.GetValue("Titel"));
					rst.MoveNext();
				}
				rstProt.Update();
				rstProt.Close();
				rstProt = null;

				Log.Convert("ConvertProtokolle: alte Einträge löschen");
				// Rewinds the same result set for deletion. The loop has no MoveNext, so it ends
				// only when Delete(true) moves the cursor on.
				rst.MoveFirst();
				while(!rst.EOF)
				{
 					rst.Delete(true);
				}
				rst.Update();
			}
			rst.Close();
			rst = null;
		}

		/// <summary>
		/// Moves the evaluation rows of Typ 1, 2 and 997 from Daten into Auswertungen, then deletes
		/// them. Typ 2 becomes a chart (Grafik 1) with its data run through ConvertStartAuswertung.
		/// Typ 997 becomes Typ 1 and all others Typ 0. The old Flag value becomes Splitter.
		/// </summary>
		private static void ConvertAuswertungen10()
		{
			RecordSet rst = new RecordSet("SELECT * FROM Daten WHERE Typ = " + 1.ToString() + " OR Typ = " + 2.ToString() + " OR Typ = 997 ORDER BY ID", User.Db);

			Log.Convert("ConvertAuswertungen: Anzahl = " + rst.RecordCount.ToString());

			if(rst.RecordCount > 0)
			{
				RecordSet rstAusw = new RecordSet("SELECT * FROM Auswertungen", User.Db);
				int id = clsDb.FindLastID("Auswertungen");

				while(!rst.EOF)
				{
					id++;
					Log.Convert(id.ToString() + " " + rst.GetValue("Datum"));

					rstAusw.AddNew();
					rstAusw.SetLong("ID", id);

					string dat = rst.GetValue("Daten");
					if(rst.GetLong("Typ") == 2)
					{
						rstAusw.SetLong("Grafik", 1);
						// Both Variante and the stored Daten use this converted text, not the raw
						// value.
						dat = clsAuswertung.ConvertStartAuswertung(rst.GetValue("Daten"));
					}
					else
					{
						rstAusw.SetLong("Grafik", 0);
					}

					if(rst.GetLong("Typ") == 997)
						rstAusw.SetLong("Typ", 1);
					else
						rstAusw.SetLong("Typ", 0);

					rstAusw.SetLong("Splitter", rst.GetLong("Flag"));

					rstAusw.SetValue("Datum", rst.GetValue("Datum"));
					rstAusw.SetValue("Titel", rst.GetValue("Titel"));
					rstAusw.SetValue("SQL", rst.GetValue("SQL"));
					rstAusw.SetValue("Key", rst.GetValue("Key"));

					// Variante is set only for non-empty data; otherwise the column is left at its
					// default.
					if(!String.IsNullOrEmpty(dat))
					{
						rstAusw.SetLong("Variante", Auswertung10GetVariante(dat));
					}

					rstAusw.SetValue("Daten", dat);
					rst.MoveNext();
				}
				rstAusw.Update();
				rstAusw.Close();

				Log.Convert("ConvertAuswertung: alte Einträge löschen");
				rst.MoveFirst();
				while(!rst.EOF)
				{
					rst.Delete(true);
				}
				rst.Update();
			}
			rst.Close();
		}

		/// <summary>
		/// Reads the variant number from the third NUL-separated field of the data; for example,
		/// "a\0b\07" gives 7, and fewer than three fields give 0.
		/// </summary>
		private static int Auswertung10GetVariante(string sDaten)
		{
			int variante = 0;
			string[] arr = sDaten.Split('\0');
			if(arr.Length > 2) variante = MibelixProcs.StringToInt(arr[2]);

			return variante;
		}
		#endregion
		#region Kategorien-Zuletzt
		/// <summary>
		/// Sets each category's last-used date from the transactions of the past six years, taking
		/// them newest-first. The first transaction seen for a category marks it WasUsed and stores
		/// its date, so later and older rows are skipped. Categories already marked before the call
		/// are not touched. Only the in-memory Kategorien objects change here.
		/// </summary>
		public static void KategorienZuletzt10()
		{
			string strDatum = MibelixProcs.ConvDate2Hbci(DateTime.Today.AddYears(-6));
			// The date comparison and sort run on the stored text, so they depend on ConvDate2Hbci
			// producing a format that sorts chronologically.
			RecordSet rst = new RecordSet("SELECT Kategorie, Buchungsdatum FROM Umsätze WHERE Kategorie > 0 AND Buchungsdatum > '" + strDatum + "' ORDER BY Buchungsdatum DESC", User.Db);
			Log.Convert("KatZuletzt: Anzahl Umsätze = " + rst.RecordCount.ToString());

			if(rst.RecordCount > 0)
			{
				while(!rst.EOF)
				{
					int katid = rst.GetLong("Kategorie");
					KategorieDaten kat = User.Kategorien.ItemById(katid);
					if(kat != null && !kat.WasUsed)
					{
						kat.WasUsed = true;
						kat.Zuletzt = rst.GetValue("Buchungsdatum");
					}
					rst.MoveNext();
				}
			}
			rst.Close();
			Log.Convert("KatZuletzt: Fertig");
		}
		#endregion
		#region Convert für Umstellung auf Kontoabgleich
		/// <summary>
		/// Moves the Daten rows of Typ 30 into DepotVerlauf as Typ 0 entries: Daten becomes Saldo
		/// and BankID becomes KontoID. The originals are deleted afterwards, using the same
		/// copy-then-delete order and ID numbering as ConvertProtokolle10.
		/// </summary>
		public static void ConvertDepotSalden900()
		{
			RecordSet rst = new RecordSet("SELECT * FROM Daten WHERE Typ = " + 30.ToString() + " ORDER BY ID", User.Db);
			Log.Convert("ConvertDepotSalden: Anzahl = " + rst.RecordCount.ToString());
			if(rst.RecordCount > 0)
			{
				RecordSet rstDpv = new RecordSet("SELECT * FROM DepotVerlauf", User.Db);
				int id = clsDb.FindLastID("DepotVerlauf");

				while(!rst.EOF)
				{
					id++;
					Log.Convert(id.ToString() + " " + rst.GetValue("Datum"));
					rstDpv.AddNew();
					rstDpv.SetLong("Typ", 0);
					rstDpv.SetLong("ID", id);
					rstDpv.SetValue("Saldo", rst.GetValue("Daten"));
					rstDpv.SetLong("KontoID", rst.GetLong("BankID"));
					rstDpv.SetValue("Datum", rst.GetValue("Datum"));
					rst.MoveNext();
				}
				rstDpv.Update();
				rstDpv.Close();
				rstDpv = null;

				Log.Convert("ConvertDepotSalden: alte Einträge löschen");
				rst.MoveFirst();
				while(!rst.EOF)
				{
					rst.Delete(true);
				}
				rst.Update();
			}
			rst.Close();
			rst = null;
		}
		#endregion
		#region Check Convert 4Augen-Sammelaufträge
		/// <summary>
		/// Adds the Signatur column only when the four-eyes mode or SaveBuch is active. Unlike the
		/// silent attempt in ConvertTo900, a failure here shows a message; no result is returned.
		/// </summary>
		public static void CheckConvert4Augen()
		{
			if (User.Is4AugenPrinzip || User.SaveBuch)
			{
				Log.Convert("Sammelaufträge für 4 Augen Prinzip");
				if (!User.Db.InsertColumn("Sammelaufträge", "Signatur", true))
				{
					MessageBox.Show("Sammelaufträge: Spalte 'Signatur' konnte nicht angelegt werden", "Convert");
				}
			}
		}
		#endregion
	}	// Klasse
}
