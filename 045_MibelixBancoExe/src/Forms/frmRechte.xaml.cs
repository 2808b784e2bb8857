/*
 * Manages restricted users of the open database and their per-account rights, kept in the Benutzer
 * table with the password and the rights string joined by a NUL in one Rechte column. Admins see a
 * user grid; picking a row loads that record through sucheBenutzer and SelectBenutzer into the
 * shared colRechte mRechte, which ZeigeRechte binds to the rights grid and check boxes. Non-admins
 * see only their own rights, read-only, and can change their password. Edits set mReEdit or the
 * grid's IsChanged, and CheckChanged must run before any step that leaves the current user, so
 * pending rights are either saved or dropped. mLogin provides msLocal, a tab-separated list of
 * locally registered names, which is reloaded after each local add, rename or removal.
 */
using Mibelix.Banco.Controls;
using Mibelix.Banco.DockControls;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Login;
using Mibelix.Banco.Option;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace Mibelix.Banco.Exe.Forms {

	/// <summary>
	/// Interaction logic for frmRechte.xaml
	/// </summary>
	public partial class frmRechte : MibelixFormBase {

		/// <summary>
		/// ID of the selected Benutzer record; 0 means none, and sucheBenutzer rejects any value
		/// that is not above 0.
		/// </summary>
		private int mAktID;
		/// <summary>
		/// Set when check boxes, bulk buttons or an import change rights; together with
		/// grdRechte.IsChanged it makes CheckChanged prompt, and SaveRights clears it.
		/// </summary>
		private bool mReEdit;
		/// <summary>
		/// Tab-delimited local user names as filled by mLogin's List mode; UserIsLocal searches it,
		/// so it is reloaded after every change to local registration.
		/// </summary>
		private string msLocal;
		private colRechte mRechte;
		/// <summary>
		/// Whether the logged-in user holds admin rights, fixed in the constructor; it decides the
		/// layout and which actions are offered.
		/// </summary>
		private bool mbAdmin;
		/// <summary>
		/// Name of the last record found by sucheBenutzer or created in cmdNeu_Click; used in
		/// prompts and as the user name for a rights test.
		/// </summary>
		private string mBenName;
		/// <summary>
		/// Created in Loaded and dropped in Unloaded, so every handler that uses it relies on the
		/// form being loaded.
		/// </summary>
		MibelixLogin mLogin = null;

		/// <summary>
		/// Read by DoRechteVerwaltung after the dialog closes to decide whether the main view is
		/// refreshed.
		/// </summary>
		public bool HasChanged = false;
		public frmRechte() {
			InitializeComponent();
			mbAdmin = BralaLia.Rechte.HasRightAdmin();
			// Admins get the export, import, test and options buttons; others get only password
			// change, and the user list rows are collapsed to zero height.
			if (mbAdmin) {
				tbUnten.Add("Rechte _exportieren", "export");
				tbUnten.Add("Rechte _importieren", "import");
				tbUnten.Add("_Benutzer verwenden", "rechte");
				tbUnten.Add("_Mehr ...", "zusatz");
			} else {
				tbUnten.Add("Passwort ändern", "edit");
				rowBenutzer.Height = new GridLength(0);
				rowBenutzerTitel.Height = new GridLength(0);
			}

			tbUnten.Add("Schließen", "cancel");
			headerTop.Title = "Diese Datenbank wird verwaltet von Benutzer " + User.UserName;
		}

		/// <summary>
		/// Routes toolbar keys to actions; on cancel the form closes only when CheckChanged does
		/// not report a cancelled prompt.
		/// </summary>
		private void tbUnten_Click(string key) {
			switch (key) {
				case "edit":
					Edit();
					break;
				case "export":
					Export();
					break;
				case "import":
					Import();
					break;
				case "rechte":
					RechteAnwenden();
					break;
				case "zusatz":
					Optionen();
					break;
				case "cancel":
					if (CheckChanged())
						Close();
					break;
			}
		}

		private void chkAdmin_Click(object sender, RoutedEventArgs e) {
			mReEdit = true;
		}

		private void chkKonten_Click(object sender, RoutedEventArgs e) {
			mReEdit = true;
		}

		/// <summary>
		/// After deleting, mAktID is reset to 0 before the list is rebuilt, so no row matches it
		/// and row 0 ends up selected.
		/// </summary>
		private void cmdDelete_Click(object sender, RoutedEventArgs e) {
            string name;
            Db.RecordSet rsBen = null;
			if (sucheBenutzer(mAktID, ref rsBen)) {
				name = rsBen.GetValue("Name");
				if(BralaLia.MsgBox("Möchten Sie den Benutzer " + name + " löschen?", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes) {
					rsBen.Delete(true);
					mAktID = 0;
					// A local user is unregistered through Unknown mode and msLocal is reloaded,
					// so the rebuilt grid shows the right local flag.
					if (UserIsLocal(name)) {
						mLogin.UserLocal(MibelixLogin.UserMode.Unknown,ref name, "");
						mLogin.UserLocal(MibelixLogin.UserMode.List, ref msLocal, "");
					}
					zeigeBenutzer();
					if (grdBenutzer.Rows > 0)
						SelectBenutzer(grdBenutzer.GetRowData(0));
				}
			}
		}

		private void cmdEdit_Click(object sender, RoutedEventArgs e) {
			string name,rights;
			bool local = false;
			string s = "";
            Db.RecordSet rsBen = null;
			if (sucheBenutzer(mAktID, ref rsBen)) {
				name = rsBen.GetValue("Name");
				if (UserIsLocal(name))
					local = true;

				// Editing one's own record opens the dialog in EditByUser mode instead of Edit.
				var modus = frmRechteNeu.formModus.Edit;
				if (name == User.UserName)
				{
					modus = frmRechteNeu.formModus.EditByUser;
				}
				// The dialog gets the stored password part; the rights part lands in s and is not
				// used, because the saved rights come from mRechte.
				frmRechteNeu frmNeu = new frmRechteNeu(modus, name, SplitPwdAndRechte(rsBen.GetValue("Rechte"),ref s), rsBen.GetValue("Notiz"), local);
				frmNeu.Title = "eingeschränkten Benutzer ändern";
				frmNeu.ShowDialog();

				// An empty BenName after the dialog means it was cancelled, so nothing is written.
				if (frmNeu.BenName != "") {
					rsBen.SetValue("Name", frmNeu.BenName);
					rsBen.SetValue("Notiz", frmNeu.Notiz);
					// The new password is stored with the rights currently in mRechte, so unsaved
					// rights edits for this user are written as well.
					rsBen.SetValue("Rechte", frmNeu.BenPwd + "\0" + mRechte.MakeRightString());
					rsBen.Update();
					// Keeps the local store in step: a renamed local user is moved to the new
					// name, a user no longer marked local is removed, and a newly local user is
					// registered with this database path.
					if (local) {
						if (frmNeu.IsLocal) {
							if(name != frmNeu.BenName) {
								mLogin.UserLocal(MibelixLogin.UserMode.Unknown, ref name, "");
								mLogin.UserLocal(MibelixLogin.UserMode.Current, ref frmNeu.BenName, User.DbPath);
							}
						}
					   else
						mLogin.UserLocal(MibelixLogin.UserMode.Unknown, ref name,"");
					} else if(frmNeu.IsLocal) {
						mLogin.UserLocal(MibelixLogin.UserMode.Current, ref frmNeu.BenName, User.DbPath);
					}
					mLogin.UserLocal(MibelixLogin.UserMode.List, ref msLocal,"");
					zeigeBenutzer();
				}
			}
		}

		/// <summary>
		/// Password change for a non-admin, who works on the mAktID taken from the login in Loaded;
		/// the rights part is rewritten from mRechte, which for non-admins is the session's own
		/// rights.
		/// </summary>
		private void Edit() {
            string s = "";

            Db.RecordSet rsBen = null;
			if (sucheBenutzer(mAktID, ref rsBen)) {
				frmRechteNeu frmNeu = new frmRechteNeu(frmRechteNeu.formModus.EditByUser, rsBen.GetValue("Name"), SplitPwdAndRechte(rsBen.GetValue("Rechte"),ref s), rsBen.GetValue("Notiz"), false);
				frmNeu.Title = "Passwort ändern";
				frmNeu.ShowDialog();

				if (frmNeu.BenName != "") {
					rsBen.SetValue("Rechte", frmNeu.BenPwd + "\0" + mRechte.MakeRightString());
					rsBen.Update();
				}
			}

		}

		/// <summary>
		/// Writes only the rights string of mRechte, without any password, to a file the user
		/// chooses, and asks before overwriting an existing one.
		/// </summary>
		private void Export() {
			try {
				SaveFileDialog dialog = new SaveFileDialog();
				dialog.DefaultExt = "*.rig";
				dialog.Filter = @"Alle Dateien (*.*)|*.*|Rechte-Datei (*.rig)|*.rig";
				dialog.InitialDirectory = Global.PathAppData;
				dialog.Title = @"Rechte exportieren";
				dialog.FileName = "MibelixBanCoRechte.rig";

				if (dialog.ShowDialog().GetValueOrDefault()) {
					if (System.IO.File.Exists(dialog.FileName)) {
						if(BralaLia.MsgBox("Datei existiert - überschreiben?", MessageBoxButton.YesNo) == MessageBoxResult.No ) {
							return;
						}
					}
					System.IO.File.WriteAllText(dialog.FileName, mRechte.MakeRightString());
					BralaLia.MsgBox("Rechte erfolgreich exportiert");
				}
			} catch (Exception ex) {
				MessageBox.Show(ex.Message, "Rechte exportieren");
			}
		}

		/// <summary>
		/// Parses a rights file into mRechte for the current user without saving it; mReEdit is set
		/// so CheckChanged later offers to store the result. When ParseRights returns false, no
		/// message is shown.
		/// </summary>
		private void Import() {
			try {
				OpenFileDialog dialog = new OpenFileDialog();
				dialog.DefaultExt = "*.rig";
				dialog.Filter = @"Alle Dateien (*.*)|*.*|Rechte-Datei (*.rig)|*.rig";
				dialog.InitialDirectory = Global.PathAppData;
				dialog.Title = @"Rechte importieren";
				dialog.FileName = "MibelixBanCoRechte.rig";

				if (dialog.ShowDialog().GetValueOrDefault()) {
					if (System.IO.File.Exists(dialog.FileName)) {
						string txt = System.IO.File.ReadAllText(dialog.FileName);
						if (mRechte.ParseRights(txt)) {
							ZeigeRechte();
							mReEdit = true;
							BralaLia.MsgBox("Rechte erfolgreich importiert");
						}
					} else {
						BralaLia.MsgBox("Die Datei existiert nicht!");
					}
				}
			} catch (Exception ex) {
				MessageBox.Show(ex.Message, "Rechte importieren");
			}
		}
		
		/// <summary>
		/// Pending rights of the current user are settled first, because the new user starts with
		/// whatever rights mRechte currently holds.
		/// </summary>
		private void cmdNeu_Click(object sender, RoutedEventArgs e) {
			if (CheckChanged()) {
				bool retry;
				Db.RecordSet rsData = new Db.RecordSet("SELECT * FROM Benutzer" , User.Db);
				frmRechteNeu frmNeu = new frmRechteNeu(frmRechteNeu.formModus.Neu, "", "", "",false);
				// The dialog is shown again until the name clashes neither case-insensitively with
				// a Benutzer row nor with a local name, or until it is cancelled; e.g. entering
				// KASSE while kasse exists reopens it.
				do { 
					frmNeu.ShowDialog();
					retry = false;
					if (frmNeu.BenName != "") {
						rsData.MoveFirst();
						while (!rsData.EOF) {
							if (frmNeu.BenName.ToUpper() == rsData.GetValue("Name").ToUpper()) {
								BralaLia.MsgBox("Ein Benutzer mit diesem Namen existiert bereits!");
								retry = true;
								break;
							}
							rsData.MoveNext();
						}
						// The local-name check matters only when no clash with a table row was
						// found.
						if (!retry&UserIsLocal(frmNeu.BenName)) {
							BralaLia.MsgBox("Ein Benutzer mit diesem Namen existiert bereits lokal!");
							retry = true;
						}
					}

				}
				while (retry);

				if (frmNeu.BenName != "") {
					string rechte = mRechte.MakeRightString();
					// The new ID is one above the value clsDb.FindLastID returns, and mAktID
					// points at it so zeigeBenutzer selects the new row.
					mAktID = clsDb.FindLastID("Benutzer") + 1;
					mBenName = frmNeu.BenName;
					rsData.AddNew();
					rsData.SetLong("ID", mAktID);
					rsData.SetValue("Name", frmNeu.BenName);
					rsData.SetValue("Notiz", frmNeu.Notiz);
					rsData.SetValue("Rechte", frmNeu.BenPwd + "\0" + rechte);
					rsData.Update();
					if(frmNeu.IsLocal) {
						mLogin.UserLocal(MibelixLogin.UserMode.Current, ref frmNeu.BenName, User.DbPath);
						mLogin.UserLocal(MibelixLogin.UserMode.List, ref msLocal, "");
					}

					zeigeBenutzer();
					// Parsing again attaches account IDs and names and fills missing accounts with
					// the defaults for new accounts before the rights are shown.
					ParseRights(rechte);
					ZeigeRechte();
					BralaLia.MsgBox("Der neue Benutzer wurde erfolgreich angelegt. Sie können nun die Rechte des Benutzers ändern.");
					HasChanged = true;
				}
			}
		}

		private void Optionen() {
			if (mbAdmin) {
				frmRechteOptionen frmOptionen = new frmRechteOptionen();
				frmOptionen.ShowDialog();
			}
		}

		/// <summary>
		/// Applies the selected user's rights to the running session for testing. Session rights
		/// are replaced, the accounts and display are refreshed, and the login is switched to Demo
		/// mode under that name. UserId is set to -1 and IsRechteTest is flagged before the dialog
		/// closes.
		/// </summary>
		private void RechteAnwenden() {
			if (CheckChanged()) {
				if (BralaLia.MsgBox(Global.ProgrammName + " wird nun mit den Rechten von Benutzer " + mBenName + " gestartet." + Environment.NewLine + "Damit können Sie die Rechte testen." + Environment.NewLine + "Um den Original - Benutzer wieder zu aktivieren, wählen Sie 'Benutzer' > 'Wechseln'.", "Rechte anwenden", MessageBoxButton.OKCancel) == MessageBoxResult.OK) {
					BralaLia.Rechte.ParseRights(mRechte.MakeRightString());
					User.FillKonten();
					clsAnzeige.AktualisiereAnzeige(false);
					mLogin.UserLocalID = mAktID;
					mLogin.UserLocal(MibelixLogin.UserMode.Demo, ref mBenName, "");
					User.UserId = -1;
					User.IsRechteTest = true;
					User.UserName = mBenName;
					Global.MainWin.Title = Global.ProgrammName + @" -  " + User.UserName + @"  -  Test der Rechte" ;
					HasChanged = true;
					Close();
				}
			}
		}

		/// <summary>
		/// Login and rights objects are created here rather than in the constructor; SetzeKontoIDs
		/// ties every account to mRechte before any user is shown.
		/// </summary>
		private void MibelixFormBase_Loaded(object sender, RoutedEventArgs e) {
			mLogin = new MibelixLogin();
			mLogin.UserLocal(MibelixLogin.UserMode.List, ref msLocal,"");

			mRechte = new colRechte();
			SetzeKontoIDs(mRechte);

			if (mbAdmin) {
				zeigeBenutzer();
				if (grdBenutzer.Rows > 0) {
					int ID = grdBenutzer.GetRowData(0);
					SelectBenutzer(ID);
				}
			}else {
				// Non-admins edit only themselves: mAktID comes from the login, mRechte is
				// replaced by the session rights, and the editing controls are disabled or hidden.
				mAktID = mLogin.UserLocalID;
				grdBenutzer.Visibility = Visibility.Hidden;
                cmdNeu.IsEnabled = false;
				cmdEdit.IsEnabled = false;
				cmdDelete.IsEnabled = false;
				mRechte = BralaLia.Rechte;
				grdRechte.IsEnabled = false;
                btnAlle.Visibility = Visibility.Hidden;
                btnKeine.Visibility = Visibility.Hidden;
                ZeigeRechte();
				tbTabelle.Text = "Rechte dieses Benutzers pro Konto:";

			}
			// Clears any flag set while the first selection was loaded, so opening the form alone
			// does not trigger the save prompt.
			mReEdit = false;
		}


		/// <summary>
		/// Shows mRechte. The header names the selected grid row or, for non-admins, the session
		/// user. Check boxes and bulk buttons are editable only for admins, and the rights grid is
		/// rebound to mRechte.
		/// </summary>
		private void ZeigeRechte() {
			bool hasallrights;
			bool[] hasRight = new bool[10];

			if (mbAdmin) {
				header.Title = "Rechte für den Benutzer " + grdBenutzer.GetText(grdBenutzer.Row, 1);
			}
			else
				header.Title = "Rechte für den Benutzer " + User.UserName;
			
			chkAdmin.IsChecked = mRechte.HasRightAdmin();
			chkAdmin.IsEnabled = mbAdmin;
			chkKonten.IsChecked = mRechte.HasRightKonten();
			chkKonten.IsEnabled = mbAdmin;

			hasallrights = true;
			grdRechte.cRechte = mRechte;
			foreach(clsRechte clsR in mRechte.ItemList) {
				hasallrights &= clsR.HasAll;
			}
			btnAlle.IsEnabled = mbAdmin;
			btnKeine.IsEnabled = mbAdmin;
		}

		/// <summary>
		/// Copies the two global check boxes into mRechte; SaveRights calls this before it builds
		/// the rights string.
		/// </summary>
		private void SetRights() {
			mRechte.SetRight(BralaLia.mibelixRights.Admin, chkAdmin.IsChecked.Value);
			mRechte.SetRight(BralaLia.mibelixRights.Konten, chkKonten.IsChecked.Value);
		}

		/// <summary>
		/// Rebuilds the user grid from Benutzer in ID order; controls are disabled first and
		/// enabled again only when rows exist.
		/// </summary>
		private void zeigeBenutzer() {
			int iLast = 0;
			int iRow = 0;
			string local;

			grdBenutzer.Init(MibelixGridBase.eModus.RechteUser);
			chkKonten.IsEnabled = false;
			chkAdmin.IsEnabled = false;
			btnAlle.IsEnabled = false;
			btnKeine.IsEnabled = false;

			Db.RecordSet rsBen = new Db.RecordSet("SELECT * FROM Benutzer ORDER BY ID", User.Db);
			// Any state other than 1 is treated as failure, and the form closes.
			if(rsBen.State() != 1) {
				BralaLia.MsgBox("Fehler beim Öffnen der Benutzer-Tabelle","Rechte");
				Close();
				return;
			}
			rsBen.MoveFirst();

			// With no users, the grid is hidden behind a hint, and import, export, test, edit and
			// delete are unavailable.
			if (rsBen.EOF) {
				tbBenutzerLeer.Text = "Es ist noch kein Benutzer mit eingeschränkten Rechten vorhanden." + Environment.NewLine + "Klicken Sie auf 'Neuer Benutzer', um einen Benutzer anzulegen." + Environment.NewLine + "Der Administrator oder Benutzer mit entsprechenden Rechten können weitere Benutzer mit eingeschränkten Rechten anlegen oder verwalten.";
				tbBenutzerLeer.Visibility = Visibility.Visible;
				grdBenutzer.Visibility = Visibility.Hidden;
				grdUnten.Visibility = Visibility.Hidden;
				mReEdit = false;
				tbUnten.Button("import").IsEnabled = false;
				tbUnten.Button("export").IsEnabled = false;
				tbUnten.Button("rechte").Visibility = Visibility.Collapsed;
				cmdEdit.IsEnabled = false;
				cmdDelete.IsEnabled = false;
			}
			else {
				tbBenutzerLeer.Visibility = Visibility.Hidden;
				grdBenutzer.Visibility = Visibility.Visible;
				grdUnten.Visibility = Visibility.Visible;
				while (!rsBen.EOF) {
					var name = rsBen.GetValue("Name");
					if (UserIsLocal(name))
						local = "ja";
					else
						local = "nein";
					// Columns are 0 running number, 1 name, 2 'ja' or 'nein' for local, and 3
					// note; the record ID is stored as row data for selection.
					grdBenutzer.Rows = iRow + 1;
					grdBenutzer.SetText(iRow, 0, (iRow + 1).ToString());
					grdBenutzer.SetText(iRow, 1, name);
					grdBenutzer.SetText(iRow, 2, local);
					grdBenutzer.SetText(iRow, 3, rsBen.GetValue("Notiz"));
					grdBenutzer.SetRowData(iRow, rsBen.GetLong("ID"));
					// Remembers the row of mAktID so the selection survives a rebuild; when
					// nothing matches, row 0 is selected.
					if (rsBen.GetLong("ID") == mAktID) {
						iLast = grdBenutzer.Rows - 1;
					}
					iRow++;
					rsBen.MoveNext();
				}
				grdBenutzer.SetItemSource(false);
				btnAlle.IsEnabled = true;
				btnKeine.IsEnabled = true;
				chkAdmin.IsEnabled = true;
				chkKonten.IsEnabled = true;
				tbUnten.Button("import").IsEnabled = true;
				tbUnten.Button("export").IsEnabled = true;
				tbUnten.Button("rechte").Visibility = Visibility.Visible;
				cmdEdit.IsEnabled = true ;
				cmdDelete.IsEnabled = true ;
				grdBenutzer.Row = iLast;
			}
		}


		/// <summary>
		/// Loads the Benutzer row with the given ID into rsBen and, as a side effect, stores its
		/// name in mBenName; returns false for IDs of 0 or below or when no row matches.
		/// </summary>
		private bool sucheBenutzer(int ID, ref Db.RecordSet rsBen) {
            if (ID > 0) {
				rsBen = new Db.RecordSet("SELECT * FROM Benutzer WHERE ID = " + ID.ToString(), User.Db);
				rsBen.MoveFirst();
				if (!rsBen.EOF) {
					mBenName = rsBen.GetValue("Name");
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// The Rechte column holds the password, a NUL char, then the rights string. For "pw\0R"
		/// this returns "pw" and sets Rechte to "R". With no NUL it returns ""
		/// and leaves Rechte untouched.
		/// </summary>
		private string SplitPwdAndRechte(string pwdandrechte, ref string Rechte) {
			int i;

			i = pwdandrechte.IndexOf('\0');
			if (i >= 0) {
				Rechte = pwdandrechte.Substring(i+1);
				return pwdandrechte.Substring(0, i);
			} else
				return "";
		}

		/// <summary>
		/// Keeps the stored password part and replaces the rights part with mRechte after pulling
		/// in the check boxes; e.g. a stored "pw\0old" becomes "pw\0" followed by the new rights
		/// string.
		/// </summary>
		private void SaveRights() {
			string s;
			Db.RecordSet rsBen = null;

			if (sucheBenutzer(mAktID, ref rsBen)) {
				SetRights();
			string rechte = "";
			s = SplitPwdAndRechte(rsBen.GetValue("Rechte"), ref rechte);


				rechte = mRechte.MakeRightString();

				rsBen.SetValue("Rechte", s + "\0" + rechte);
				rsBen.Update();
				mReEdit = false;
			}
		}

		/// <summary>
		/// Returns true when the caller may go on: nothing changed, Yes saves, or No drops the
		/// flag. Cancel returns false, and the caller stops.
		/// </summary>
		private bool CheckChanged() {
			MessageBoxResult r;

			if (mReEdit || grdRechte.IsChanged) {
				r = BralaLia.MsgBox("Die Rechte des Benutzers " + mBenName + " wurden geändert.\nMöchten Sie die Änderungen übernehmen?", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
				if (r == MessageBoxResult.Yes) {
					SaveRights();
					HasChanged = true;
					return true;
				}
				else if (r == MessageBoxResult.No) {
					mReEdit = false;
					return true;
				}
				else
					return false;
			}
			else
				return true;
		}


		/// <summary>
		/// Registers every account in Konten with the given rights collection by ID, BLZ, account
		/// number and sub-account; an account counts as running when its Nr is 0 or more.
		/// </summary>
		private void SetzeKontoIDs(colRechte Rechte) {
			string blz, kontonr, unterkonto;
			int id;
			bool isrunning;

			Db.RecordSet rsKonto = new Db.RecordSet("SELECT * FROM Konten ORDER BY Nr",User.Db);
			rsKonto.MoveFirst();
			while (!rsKonto.EOF) {
				blz = rsKonto.GetValue("BLZ_Konto");
				kontonr = rsKonto.GetValue("KontoNummer");
				unterkonto = rsKonto.GetValue("UnterKonto");
				id = rsKonto.GetLong("ID");
				isrunning = rsKonto.GetLong("Nr") >= 0;
				Rechte.SetKontoID(id, blz, kontonr, unterkonto, true, isrunning);
				rsKonto.MoveNext();
			}
			rsKonto.Close();
			rsKonto = null;
		}

		/// <summary>
		/// Parsing alone yields only the stored entries, so account IDs and names are attached
		/// afterwards.
		/// </summary>
		private void ParseRights(string s) {
			mRechte.ParseRights(s);
			SetzeKontoIDs(mRechte);
			AddKontoName();
		}

		/// <summary>
		/// For each account, an entry missing from mRechte is created with the rights HasRightNeue
		/// grants new accounts and then added; every entry then receives the current account name.
		/// </summary>
		private void AddKontoName() {
			int id;
			clsRechte currRights;

			Db.RecordSet rsKonto = new Db.RecordSet("SELECT * FROM Konten ORDER BY Nr", User.Db);
			while (!rsKonto.EOF) {
				id = rsKonto.GetLong("ID");
					currRights = mRechte.ItemByKontoID(id);
					if (currRights == null) {
						currRights = new clsRechte();
					currRights.Abrufen = mRechte.HasRightNeue(BralaLia.mibelixRights.Abrufen);
					currRights.Buchen = mRechte.HasRightNeue(BralaLia.mibelixRights.Buchen);
					currRights.Saldo = mRechte.HasRightNeue(BralaLia.mibelixRights.Saldo);
					currRights.Senden = mRechte.HasRightNeue(BralaLia.mibelixRights.Senden);
					currRights.Sichtbar = mRechte.HasRightNeue(BralaLia.mibelixRights.Sichtbar);
					currRights.Umsatz = mRechte.HasRightNeue(BralaLia.mibelixRights.Umsatz);
						currRights.Konto = rsKonto.GetValue("Kontonummer");
						currRights.BLZ = rsKonto.GetValue("BLZ_Konto");
						currRights.KontoID = id;
						currRights.Aktiv = rsKonto.GetLong("Nr") >= 0;
						mRechte.Add(currRights);
				}
				currRights.KontoName = rsKonto.GetValue("Kontoname");
				rsKonto.MoveNext();
			}
		}

		/// <summary>
		/// Names are matched with tabs on both sides so partial names do not match; e.g. with
		/// "\tkasse\tbuero\t", "kasse" is local but "kas" is not.
		/// </summary>
		private bool UserIsLocal(string sUser) {
			if (msLocal.Contains("\t" + sUser + "\t"))
				return true;
			else
				return false;
		}

		private void grdBenutzer_GridClicked(int Row, int ID) {
			SelectBenutzer(ID);
		}

		/// <summary>
		/// mAktID changes only when the record exists. Only a non-empty rights part is parsed and
		/// shown; otherwise mRechte and the display stay as they were.
		/// </summary>
		private void SelectBenutzer(int ID) {
            Db.RecordSet rsBen = null;

            if (sucheBenutzer(ID, ref rsBen)) {
				mAktID = ID;
                string s = "";
                SplitPwdAndRechte(rsBen.GetValue("Rechte"), ref s);
				if (s != "") {
					ParseRights(s);
					ZeigeRechte();
				}
			}
		}

		/// <summary>
		/// Menu entry point that needs the RechteMenu permission plus a database password or demo
		/// data. Without a password the user may set one, and the check then runs again. The loop
		/// ends once the dialog has been shown or the offer is declined.
		/// </summary>
		public static void DoRechteVerwaltung() {

			if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.RechteMenu, true)) {
				bool retry;
				do {
					retry = false;
					if (User.HasPassword || User.IsDemoDaten) {
						Procs.clsCounter.AddFuncCount("REC");
						frmRechte fr = new frmRechte();
						fr.ShowDialog();
						// The main page and the display are refreshed only when the dialog reports
						// changes.
						if(fr.HasChanged) { 	
							Global.CurrentPage.Aktualisiere();
							clsAnzeige.AktualisiereAnzeige(false);
						}
					} else {
						if (BralaLia.MsgBox("Sie können Rechte für diese Datenbank nur vergeben, wenn es ein Passwort für diese Datenbank gibt.\nMöchten Sie nun ein Passwort vergeben?",MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes) {
							User.Edit();
							retry = true;
						}
					}
				} while (retry);
			}
		}

		/// <summary>
		/// Blocks the row change when the user cancels the save prompt, so the rights on screen
		/// still belong to the selected row.
		/// </summary>
		private void grdBenutzer_PreviewGridClicked(int Row, int ID, ref bool Cancel) {
			if (!CheckChanged()) {
				Cancel = true;
			} else {
				Cancel = false;
			}

		}

		private void MibelixFormBase_Unloaded(object sender, RoutedEventArgs e) {
			mLogin = null;
		}

		/// <summary>
		/// Edits a user looked up by name, with single quotes doubled inside the SQL literal. The
		/// rights part is kept as stored; only password, name and note change. Returns true only
		/// when the name changed, after the local registration is moved and User.UserName is
		/// updated.
		/// </summary>
		public bool EditUser(string BenName) {
            string s = "";
            Db.RecordSet rsBen = new Db.RecordSet("SELECT * FROM Benutzer WHERE Name = '" + (BenName ?? "").Replace("'", "''") + "'", User.Db);

			if (rsBen.EOF) {
				MessageBox.Show("Benutzer mit Namen " + BenName + " nicht gefunden.", "Rechte.EditUser");
			}else { 
				frmRechteNeu frmNeu = new frmRechteNeu(frmRechteNeu.formModus.EditByUser, BenName, SplitPwdAndRechte(rsBen.GetValue("Rechte"),ref s), rsBen.GetValue("Notiz"), false);
				frmNeu.Title = "eingeschränkten Benutzer ändern";
				frmNeu.ShowDialog();

				if (frmNeu.BenName != "") {

					rsBen.SetValue("Name", frmNeu.BenName);
					rsBen.SetValue("Rechte", frmNeu.BenPwd + "\0" + s);
					rsBen.SetValue("Notiz", frmNeu.Notiz);
					rsBen.Update();
					if (frmNeu.BenName != BenName) {
						MibelixLogin login = new MibelixLogin();
						login.UserLocal(MibelixLogin.UserMode.Unknown, ref BenName, "");
						login.UserLocal(MibelixLogin.UserMode.Current, ref frmNeu.BenName, User.DbPath);
						User.UserName = frmNeu.BenName;
						login = null;
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Clears every per-account right in mRechte, for admins only, and marks the change for the
		/// save prompt; nothing is stored until SaveRights runs.
		/// </summary>
		private void BtnKeine_Click(object sender, RoutedEventArgs e) {
			if (mbAdmin) {
				mReEdit = true;
				foreach (clsRechte rights in mRechte.ItemList) {
					rights.SetAll(false);
				}

				ZeigeRechte();
			}
		}

		/// <summary>
		/// Works like BtnKeine_Click but grants every per-account right.
		/// </summary>
		private void BtnAlle_Click(object sender, RoutedEventArgs e) {
			if (mbAdmin) {
				mReEdit = true;
				foreach (clsRechte rights in mRechte.ItemList) {
					rights.SetAll(true);
				}

				ZeigeRechte();
			}
		}

		/// <summary>
		/// Stores the current rights at once without prompting, then shows them again.
		/// </summary>
		private void btnSave_Click(object sender, RoutedEventArgs e) {
			var changed = grdRechte.IsChanged;
			SaveRights();
			ZeigeRechte();
		}
	}
}
