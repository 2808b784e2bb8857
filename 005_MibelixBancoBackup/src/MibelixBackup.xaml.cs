/*
 * A WPF wizard window that runs backup, restore and move (Umzug) of the program's database, with
 * all shared state kept in the static Global fields. Each constructor sets Global.gModus and other
 * Global values, then Init connects the wizard buttons, styles the subpage grids and asks for a
 * login where the mode needs it. Automatic and decrypt backups run directly inside Init and close
 * the window. The other modes resolve setting paths and call SetBackup to build the page sequence.
 * Callers read the outcome back through Result, DB and Info once the window is gone.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Mibelix.Banco.Option;
using Mibelix.Banco.Wizard;
using Mibelix.Banco.Login;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Db;
using Mibelix.Banco.Secure;

namespace Mibelix.Banco.Backup
{
	public partial class MibelixBackup : Window
	{
		/// <summary>
		/// Kept as a field so ChangePath can reuse the instance DoLogin created, or create one
		/// lazily when no login happened.
		/// </summary>
		private Login.MibelixLogin login;
		/// <summary>
		/// Set by DoLogin, or forced to 1 when Init falls back to the default database file, and
		/// passed on to login.ChangePath.
		/// </summary>
		private int UserID;

		// die Subseiten
		public Benutzer b = new Benutzer();
		/// <summary>
		/// The subpages are created with the window and handed to the wizard by SetBackup;
		/// Window_Closed closes every one of them.
		/// </summary>
		public Datei d = new Datei();
		public Fortschritt f = new Fortschritt();
		public Paths p = new Paths();
		public Start s = new Start();
		public Vorschau v = new Vorschau();

		public MibelixBackup()
		{
			InitializeComponent();
			Global.gModus = eModus.Backup;
			Init();
		}
		public MibelixBackup(eModus Modus, bool bMultiBenutzer)
		{
			InitializeComponent();
			Global.gModus = Modus;
			Init();
			// Assigned after Init, so it overrides the multi-user value DoLogin derived from the
			// user count.
			Global.gMultiBenutzer = bMultiBenutzer;
		}
		public MibelixBackup(eModus Modus)
		{
			InitializeComponent();
			Global.gModus = Modus;
			Init();
		}
		public MibelixBackup(eModus Modus, ref Db.Connection DB)
		{
			InitializeComponent();
			Global.gModus = Modus;
			// Global.Db must be set before Init, because SetBackup reads Global.Db.DBType in
			// Restore mode.
			Global.Db = DB;
			Global.gDBName = DB.DBPath();
			Global.gbIsSQLite = DB.IsSQLite();
			Init();
		}
		public MibelixBackup(eModus Modus, string DBFile)
		{
			InitializeComponent();
			Global.gModus = Modus;
			// Only a plain Restore_Start restores everything; every other mode given with a file
			// restores a single database.
			Global.gRestoreOne = Modus != eModus.Restore_Start;
			Global.gDBName = DBFile;
			Init();
		}
		public MibelixBackup(string sBackupFile, string sDBName, int iWiderherstellen)
		{
			InitializeComponent();

			// This constructor never calls Init: it restores at once and closes. Info is "OK" only
			// when RestoreSingleSQLServer returns true, otherwise empty.
			Global.gRestoreOne = true;
			Global.gDateiname = sBackupFile;
			Global.gDBName = sDBName;
			Global.gsInfo = "";
			Global.gModus = eModus.Restore_Decrypt;
			if (Restore.RestoreSingleSQLServer()) Global.gsInfo = "OK";
			Close();
		}

		/// <summary>
		/// Read-only views on Global, so their values stay valid after the window has closed.
		/// </summary>
		public int Result{get{return Global.gResult;}}
		public Db.Connection DB{get{return Global.Db;}}
		public string Info{get{return Global.gsInfo;}}

		private void OnWizardCloseClick(object sender, EventArgs e)
		{
		    Close();
		}
		private void OnWizardFinishClick(object sender, EventArgs e)
		{
		    Close();
		}
		private void OnWizardBackClick(object sender, EventArgs e)
		{
			// In Backup and Manuell mode without the all-users/all-data option, a pending reopen
			// of the database is done when the user steps back. The flag is cleared only when the
			// file exists and the connection was reopened.
			if(Global.gModus == eModus.Backup || Global.gModus == eModus.Manuell)
			{
                if (!Global.gSaveAllUsers && !Global.gSaveAllData)
                {
                    if (Global.bOpenDB)
                    {
                        if (File.Exists(Global.gDBName))
                        {
                            Global.Db = clsSecure.OpenConnection(Global.gDBName);
                            Global.bOpenDB = false;
                        }
                    }
                }
            }
		}

        private void Window_Closed(object sender, EventArgs e)
        {
			b.Close();
			d.Close();
			f.Close();
			p.Close();
			s.Close();
			v.Close();
			// Any reopen still pending is done on close, but the flag is cleared in every case, so
			// a missing file drops the reopen.
			if (Global.bOpenDB)
			{
				if (File.Exists(Global.gDBName)) Global.Db = clsSecure.OpenConnection(Global.gDBName);
			}
            Global.bOpenDB = false;
			Global.gMultiBenutzer = false;
			// Clearing the global reference lets the next wizard instance register itself in Init.
			Global.gfrmBackup = null;
        }

        private void Init()
		{
			// Copies the window size limits from the wizard control so the window cannot grow
			// beyond it.
			Owner = wiz.Owner ;
			MaxWidth = wiz.MaxWidth;
			MaxHeight = wiz.MaxHeight;
		
			// mit den WizardButtons verbinden
			wiz.BtnCloseClicked += new EventHandler(OnWizardCloseClick);
			wiz.BtnFinishClicked += new EventHandler(OnWizardFinishClick);
			wiz.BtnBackClicked += new EventHandler(OnWizardBackClick);

			//Exception-Handling
			Dispatcher.UnhandledException += new DispatcherUnhandledExceptionEventHandler(OnDispatcherUnhandledException);

			SetGridLayout(d.grdSich);
			SetGridLayout(d.grdSichDB);
			SetGridLayout(b.grdBenutzer);

			// Registered before the login and before SetBackup, because code such as s.CheckInfo
			// reaches the pages through Global.gfrmBackup.
			Global.gfrmBackup = this;

            // Default Wird geändert, wenn Mehr benutzer oder Umzug
            Global.gSaveAllData = false;
            Global.gSaveAllUsers = false;

			// LOGIN-Dialog
			if (	Global.gModus == eModus.Backup || 
					Global.gModus == eModus.Manuell || 
					Global.gModus == eModus.Backup_Auto ||
                    Global.gModus == eModus.Restore ||
					Global.gModus == eModus.Backup_Decrypt)
			{
				// A failed or cancelled login closes the window before any page is added.
				if(!DoLogin())
				{
					Close();
					return ;
				}
			}

			if (Global.gModus == eModus.Backup)
			{
				Global.gfrmBackup.s.CheckInfo();
			}
			// Zu Beginn der Datensicherung ? -> Default setzen
			if (Global.gModus == eModus.Backup_Auto)
			{
				//Autobackup
				Global.gDateiname = "BANCO_BACKUP_AUTO_" + Global.gUserName.Replace(" ", "_") + "_";
				// Old automatic backups are deleted using the prefix only. Date and time are
				// appended afterwards, so a user "A B" gives "BANCO_BACKUP_AUTO_A_B_" followed by
				// the date, "_" and the time.
				Backup.DeleteOldSQLServerAutoBackups(Global.gDBName);
				
				// BankCo_BACKUP_AUTO_XXXXXX_
				Global.gDateiname = Global.gDateiname + MibelixProcs.TodayHbci() + "_" + MibelixProcs.NowHbci();
				Backup.BackupSQLServer(Global.gDBName, Global.gDateiname, true);

				Close();
				return ;
			}
			else if (Global.gModus == eModus.Backup_Decrypt)
			{
				Global.gsInfo = "";
				Global.gDateiname = "BANCO_BACKUP_DECRYPT_" + Global.gUserName.Replace(" ", "_") + "_";
				Global.gDateiname = Global.gDateiname + MibelixProcs.TodayHbci() + "_" + MibelixProcs.NowHbci();
				
				// Info carries the generated file name only when the backup succeeds, and stays
				// empty otherwise.
				if (Backup.BackupSQLServer(Global.gDBName, Global.gDateiname, true)) Global.gsInfo = Global.gDateiname;
				
				Close();
				return ;
			}

			// Without a database name from a constructor or the login, the default file in the
			// user database folder is used with user 1.
			if(Global.gDBName == "") 
			{
				Global.gDBName = BralaLia.GetSetting(BralaLia.mibelixSettings.UserDB) + @"HbDat001.alfdb9";	
				UserID = 1;
			}

			Global.gsPathAppData = BralaLia.GetSetting(BralaLia.mibelixSettings.PathAppdata);
			Global.gsPathCommonData = BralaLia.GetSetting(BralaLia.mibelixSettings.PathCommon);
			Global.gsRootPath = BralaLia.GetSetting(BralaLia.mibelixSettings.RootPath);

			// The Start page is left out for Manuell and for the restore modes, so in those modes
			// the first page is Datei.
			if (Global.gModus != eModus.Manuell && Global.gModus != eModus.Umzug_Restore && Global.gModus != eModus.Restore && 
				Global.gModus != eModus.Umzug_Restore && Global.gModus != eModus.Restore_Start)
			{
				wiz.AddPage("Start", s, "");
				s.SetTexts();
			}

			// alles fertig, zunächst die Pages hinzufügen ...
			SetBackup ();

		}
		private void SetGridLayout(DataGrid grd)
		{
			wiz.SetGridColors(grd);
			grd.DataContext = wiz.GridColors;

			// etwas höhere Zeilen
			grd.RowHeight = wiz.RowHeight();

			// bei Fokusverlust grau einfärben
			grd.Resources[SystemColors.HighlightBrushKey] = wiz.GridColors.ZeileMarkiert;
			// Active and inactive selection share the same brushes, so a selected row keeps its
			// color after the grid loses focus.
			grd.Resources[SystemColors.InactiveSelectionHighlightBrushKey] = wiz.GridColors.ZeileMarkiert;
			grd.Resources[SystemColors.HighlightTextBrushKey] = wiz.GridColors.TextFarbeMarkiert;
			grd.Resources[SystemColors.InactiveSelectionHighlightTextBrushKey] = wiz.GridColors.TextFarbeMarkiert;
			if (Global.gModus == eModus.Restore_Start)
			{
				// TryFindResource returns null when the style is missing, which puts the grid back
				// on its default style.
				Style style = TryFindResource("MibelixDataGridStartStyle") as Style;
				grd.Style = style;
			}
		}
		private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
		{
		}

		public bool DoLogin()
		{
			try
			{
				login = new Login.MibelixLogin() ;
				UserID = 0 ;
				string sUserName = "";
				string sDBName = "";
				if(!login.LoginBackup(ref UserID, ref sUserName, ref sDBName))
				{
					return false;
				}
				else
				{
					// Multi-User Backup setzen
					Global.gMultiBenutzer = login.UserCount > 1 && Global.gModus == eModus.Backup;

					Global.gDBName = sDBName;
					Global.gUserID = UserID;
					Global.gUserName = sUserName;
				}
			}
			catch
			{
				return false;
			}
			return true;
		}
		public void ChangePath(string dbName)
		{
			if(login == null) login = new Login.MibelixLogin();
			try
			{
				// A true result means the data came from an older version, and the user is told to
				// restart. Any exception from the login is swallowed.
				if(!login.ChangePath(UserID, dbName))
				{
				}
				else
				{
					MessageBox.Show(
						"Sie haben eine Datensicherung aus einer älteren Version wieder hergestellt.\r\n" + 
						"Bitte starten Sie MIBELIX-BanCo neu, damit die Daten konvertiert und korrekt angezeigt werden.", 
						"Daten wiederherstellen", 
						MessageBoxButton.OK, 
						MessageBoxImage.Information);
				}
				
			}
			catch
			{
			}
		}


		private void SetModus(string Modus)
		{
			switch(Modus)
			{
				case "backup":
					Global.gModus = eModus.Backup;
					break;
				case "backupmanuell":
					Global.gModus = eModus.Manuell;
					break;
				case "restore":
					Global.gModus = eModus.Restore;
					break;
                case "restore_start":
                    Global.gModus = eModus.Restore_Start;
                    break;
				case "umzug":
					Global.gModus  = eModus.Umzug_Backup;
					break;
				case "umzug_restore":
					Global.gModus = eModus.Umzug_Restore;
					break;
				// Any unknown string sets mode None and raises the flag to close the application.
				default:
					Global.gModus = eModus.None;
					Global.gbCloseBanCo = true;
					break;
			}
		}
		public void SetBackup()
		{
			// Paths are resolved first because they depend on the mode and on gSaveAllData. All
			// pages except the first are then removed so that this method can rebuild the sequence
			// when options change.
			SetPaths();
			wiz.RemoveAllButFirstPage();
			switch (Global.gModus)
			{
				case eModus.Backup:
					// In the all-data branch the Benutzer page appears only when all users are
					// saved too. The file page then carries the save button, because there is no
					// Vorschau page.
					if (Global.gSaveAllData)
					{
						if (Global.gSaveAllUsers && Global.gSaveAllData)
						{
							wiz.AddPage("Benutzer", b, "");
						}
						if (Global.gSaveAllData) b.FillBenutzerGrid();
						wiz.AddPage("Datei", d, "_Sichern");
						wiz.AddPage("Fortschritt", f, "_Fertig");
					}
					else
					{
                        wiz.AddPage("Datei", d, "");
						wiz.AddPage("Vorschau", v, "_Sichern");
						wiz.AddPage("Fortschritt", f, "_Fertig");
					}
                    break;
				case eModus.Manuell:
					wiz.AddPage("Datei", d, "");
					wiz.AddPage("Vorschau", v, "_Sichern");
					wiz.AddPage("Fortschritt", f, "_Fertig");
					d.OnLoad();
					break;
				case eModus.Restore:
					wiz.AddPage("Datei", d, "");
					// SQL Server restores (eDBType.SQLite) skip the preview page. Global.Db must
					// already be set here, or this line throws.
					if (Global.Db.DBType != eDBType.SQLite)
                        wiz.AddPage("Vorschau", v, "");
					wiz.AddPage("Fortschritt", f, "_Fertig");
					d.OnLoad();
					break;
                case eModus.Restore_Start:
                    wiz.AddPage("Datei", d, "");
                    wiz.AddPage("Pfade", p, "");
                    wiz.AddPage("Vorschau", v, "");
                    wiz.AddPage("Fortschritt", f, "_Fertig");
                    break;
				case eModus.Umzug_Backup:
					wiz.AddPage("Datei", d, "Sichern");
					wiz.AddPage("Fortschritt", f, "_Fertig");
					// benutzer							
					b.FillBenutzerGrid();
					//neu 11.04.2009
					Global.gSaveAllUsers = true;
					Global.gSaveAllData = true;
					break;
				case eModus.Umzug_Restore:
					wiz.AddPage("Datei", d, "");
					wiz.AddPage("Pfade", p, "");
					wiz.AddPage("Vorschau", v, "");
					wiz.AddPage("Fortschritt", f, "_Fertig");
					//neu 11.04.2009
					Global.gSaveAllUsers = true;
					Global.gSaveAllData = true;
					break;
			}
		}
		public void SetPaths()
		{
			// Pfade ermitteln
			if(Global.gModus == eModus.Umzug_Backup)
			{
				// A move backup and an all-data backup prefer the second backup path. An ordinary
				// backup prefers the first. Each falls back to the other when its setting is
				// empty.
				if((Global.gsBackupPfad = BralaLia.GetSetting(BralaLia.mibelixSettings.BackupPath2))=="")	Global.gsBackupPfad = BralaLia.GetSetting(BralaLia.mibelixSettings.BackupPath1);
			}
			else
			{
				if(!Global.gSaveAllData)
				{
					if((Global.gsBackupPfad = BralaLia.GetSetting(BralaLia.mibelixSettings.BackupPath1))=="")	Global.gsBackupPfad = BralaLia.GetSetting(BralaLia.mibelixSettings.BackupPath2);
				}
				else
				{
					if((Global.gsBackupPfad = BralaLia.GetSetting(BralaLia.mibelixSettings.BackupPath2))=="")	Global.gsBackupPfad = BralaLia.GetSetting(BralaLia.mibelixSettings.BackupPath1);
				}
			}

			// neu 21.09.2007, 9.9.4
			if(Global.gsBackupPfad == "" || Global.gsBackupPfad == null)
			{
				// Fall: gsBackuppfad bekomme die Stringwere ""...z.B später durch BralaLia (siehe oben...)
				Global.gsBackupPfad = Global.gsPathAppData + @"Backup\";
				// With no configured path, the Backup subfolder of AppData is used only if it
				// exists, otherwise AppData itself.
				if (!Directory.Exists(Global.gsBackupPfad)) Global.gsBackupPfad = Global.gsPathAppData;
			}
			else
			{
				// e.g. BralaLia.BackupPath1
				if(Path.GetDirectoryName(Global.gsBackupPfad) != null) Global.gsBackupPfad = Path.GetDirectoryName(Global.gsBackupPfad) + @"\";
			}

			// The local backup path and the data backup path both start from the same resolved
			// folder.
			Global.gsLocalBackup = Global.gsBackupPfad ;
			Global.gsDatSichPfad = Global.gsBackupPfad;
		}
    }
}
