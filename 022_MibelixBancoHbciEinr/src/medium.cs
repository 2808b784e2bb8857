/*
 * Lets the user pick the security medium for an HBCI setup wizard: an existing key file, a new key
 * file, or a chip card. OnLoad shows the group that matches Global.Verfahren, or the
 * profile-change view when Global.Profil is set. For chip cards it reads the card straight away
 * and fills grdChipkarte. Plausi then checks the choice and writes the result into shared static
 * fields on Global (MediaFileName, Modus, BLZ, URL, Benutzer and others) for later pages. Existing
 * files in other formats are converted through frmConvert before they are read. For chip cards,
 * Plausi depends on a read that filled the grid and selected a row.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.IO;

using Microsoft.Win32;
using System.Windows.Media.Animation;

using Mibelix.Banco.Crypt;
using Mibelix.Banco.Send;
using Mibelix.Banco.Procs;

using Mibelix.Banco.Option;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Controls;
using Mibelix.Banco.Wizard;
using Mibelix.Banco.Chipcard;
using Mibelix.Banco.ChipcardVerwaltung;

namespace Mibelix.Banco.Hbci.Einr
{
	#region class Medium

	/// <summary>
	/// Interaction logic for Medium.xaml
	/// </summary>
	//----------------------------------------------------------------------------------------------
	public partial class Medium : MibelixWizardPage
	{
		#region Variablen

		/// <summary>
		/// Hosting wizard; used to enable button 1 after a chip read and to jump to named pages
		/// during a profile change.
		/// </summary>
		MibelixWizard mWiz = null;
		#endregion

		#region MibelixWizardPage

		//---------------------------------------------------------------------
		public System.Windows.Controls.Grid GetGrid()
		{
			return grd;
		}

		//---------------------------------------------------------------------
		/// <summary>
		/// Constructor
		/// </summary>
		public Medium(MibelixWizard wiz)
		{
			InitializeComponent();

			mWiz = wiz;
		}

		//--------------------------------------------------------------
		/// <summary>
		/// Raised when the page is loaded
		/// </summary>
		/// <returns>true = success</returns>
		//--------------------------------------------------------------
		public override bool OnLoad()
		{
			// A profile change takes precedence over Verfahren, and zeigeMediumProfil then decides
			// what is visible.
			if (Global.Profil == true)
			{
				zeigeMediumProfil();
			}
			else
			{
				if (Global.Verfahren == Global.einrTyp.AlteDatei)
				{
					grpAlteDatei.Visibility = Visibility.Visible;
					grpNeueDatei.Visibility = Visibility.Collapsed;
					grpChipkarte.Visibility = Visibility.Collapsed;
				}
				else if (Global.Verfahren == Global.einrTyp.NeueDatei)
				{
					grpAlteDatei.Visibility = Visibility.Collapsed;
					grpNeueDatei.Visibility = Visibility.Visible;
					grpChipkarte.Visibility = Visibility.Collapsed;
				}
				else if (Global.Verfahren == Global.einrTyp.Chipkarte)
				{
					grpAlteDatei.Visibility = Visibility.Collapsed;
					grpNeueDatei.Visibility = Visibility.Collapsed;
					grpChipkarte.Visibility = Visibility.Visible;
					// The grid is put into chip-card mode before reading, so
					// ReadChipcard/ReadChipUser can fill it.
					grdChipkarte.Init(MibelixGridBase.eModus.Chipkarte);

					bool ret = ReadChipcard();
					// Button 1 is enabled only when the card was read successfully, and the same
					// result is returned from OnLoad.
					mWiz.EnableButton(1, ret);
					return ret;
				}
			}
			// File modes and the profile view always load successfully; file checks happen later
			// in Plausi.
			return true;
		}

		//--------------------------------------------------------------
		public override bool Plausi()
		{
			// Dispatches on Global.Medium rather than Verfahren; any other medium passes without
			// checks.
			if (Global.Medium == HbMedium.Disk)
				return PruefeDatei();
			else if (Global.Medium == HbMedium.Chipkarte)
				return zeigeChipUser();
			else return true;
		}

		#endregion

		#region Events

		//--------------------------------------------------------------
		private void btnNeueDatei_Click(object sender, RoutedEventArgs e)
		{
			// The dialog starts from the current text, and the textbox changes only when the user
			// confirms.
			SaveFileDialog dlg = new SaveFileDialog();
			dlg.Title = "Bitte wählen Sie den Dateinamen für die neue Sicherheitsdatei";
			dlg.DefaultExt = ".key";
			dlg.Filter = "MIBELIX-BanCo Sicherheitsdatei (*.key)|*.key|Alle Dateien (*.*)|*.*";
			dlg.FileName = txtNeueDatei.Text;
			if (dlg.ShowDialog().Value == true)
			{
				txtNeueDatei.Text = dlg.FileName;
			}
		}

		//--------------------------------------------------------------
		private void btnAlteDatei_Click(object sender, RoutedEventArgs e)
		{
			OpenFileDialog dlg = new OpenFileDialog();
			dlg.Title = "Wählen Sie die vorhandene Sicherheitsdatei";
			dlg.DefaultExt = ".key";
			dlg.Filter = "MIBELIX-BanCo Sicherheitsdatei (*.key)|*.key|Alle Dateien (*.*)|*.*";
			dlg.FileName = txtAlteDatei.Text;
			if (dlg.ShowDialog().Value == true)
			{
				txtAlteDatei.Text = dlg.FileName;
			}
		}

		//--------------------------------------------------------------
		/// <summary>
		/// Prüft die Datei & Pfad
		/// </summary>
		//--------------------------------------------------------------
		private bool PruefeDatei()
		{
			// Stores the entered name in Global.MediaFileName for the old-file or new-file case.
			// Any other Verfahren leaves the previous value unchanged, and that value is handled
			// by the existing-file branch below.
			if (Global.Verfahren == Global.einrTyp.AlteDatei)
			{
				// A name of 0 to 2 characters is rejected and focus returns to the textbox.
				if (txtAlteDatei.Text.Length < 3)
				{
					BralaLia.MsgBox("Bitte geben Sie einen Datei-Namen ein.");
					txtAlteDatei.Focus();
					return false;
				}
				Global.MediaFileName = txtAlteDatei.Text;
			}
			else if (Global.Verfahren == Global.einrTyp.NeueDatei)
			{
				if (txtNeueDatei.Text.Length < 3)
				{
					BralaLia.MsgBox("Bitte geben Sie einen Datei-Namen ein.");
					txtNeueDatei.Focus();
					return false;
				}
				Global.MediaFileName = txtNeueDatei.Text;
			}

			// GetDirectoryName can return null for a root path; CheckCanWrite maps null to an
			// empty string, which makes the probe relative to the current directory.
			string pfad = Path.GetDirectoryName(Global.MediaFileName);
			if (Global.Verfahren == Global.einrTyp.NeueDatei)
			{	// neue Datei
				// Overwriting an existing file needs an explicit Yes (the default is No).
				// Declining refocuses the textbox and falls through to return false.
				if (File.Exists(Global.MediaFileName))
				{
					if (MessageBox.Show("Diese Datei existiert bereits!" + Environment.NewLine + Environment.NewLine +
						"ACHTUNG: Wenn Sie diese Datei bereits für ein anderes Institut verwenden dürften Sie diese Datei nicht überschreiben!" +
						Environment.NewLine + Environment.NewLine +
						"Soll die Datei überschrieben werden?",
						"Datei existiert", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
					{
						txtNeueDatei.Focus();
					}
					else
					{
						if (CheckCanWrite(pfad))
							return true;
					}
				}
				else
				{
					if (CheckCanWrite(pfad))
						return true;
				}
				// Reached when overwriting was declined or the directory is not writable.
				return false;
			}
			else
			{	// alte Datei
				if (File.Exists(Global.MediaFileName))
				{
					// For an existing file, the format is detected, foreign formats are converted
					// first, and Global.Modus is set per format. The file is then read through
					// ReadDiskHbci, and its user data is copied into Global.
					MibelixSecMed secMed = new MibelixSecMed();
					secMed.User.DiskFileName = Global.MediaFileName;
					eDiskFormat format = secMed.Disk.GetDiskFormat(Global.MediaFileName);
					Log.Add("PruefeDatei: Format = " + format.ToString());
					switch (format)
					{
						// TNode, Jack Java: HbciTool
						case eDiskFormat.TNode:
						case eDiskFormat.PinTan:
						case eDiskFormat.TNodeNoKan:
							// On success, ConvertDisk points secMed.User.DiskFileName and
							// Global.MediaFileName to the converted file, so the read below uses
							// the new file. A cancel or failure stops the setup.
							if (ConvertDisk(format, secMed) == false) return false;
							Global.Modus = HbSecModus.RDH;
							break;

						// aqbanking: HbciTool
						case eDiskFormat.Aqbanking:
							if (ConvertDisk(format, secMed) == false) return false;
							Global.Modus = HbSecModus.RAH10;
							break;

						// verschlüsselt: Kopie der MibelixBanco.key
						case eDiskFormat.eMibelixBanco:
							Global.Modus = HbSecModus.RDHNew;
							break;

						// unverschlüsselt: MibelixHbciTest
						case eDiskFormat.MibelixBancoPlain:
							Global.Modus = HbSecModus.RAH10;
							break;

						// unverschlüsselt:  HbciTool
						case eDiskFormat.Jack:
							Global.Modus = HbSecModus.RDH;
							break;

						case eDiskFormat.Gemalto:
							Global.Modus = HbSecModus.Gemalto;
							break;

						// eigene Formate: Modus wie clsDb.CheckDatei
						case eDiskFormat.OS2:
							Global.Modus = HbSecModus.RDH1;
							break;
						case eDiskFormat.ALFOS2:
							Global.Modus = HbSecModus.RDH2;
							break;
						case eDiskFormat.MIBELIX1716:
							Global.Modus = HbSecModus.RDH10;
							break;
						case eDiskFormat.MIBELIX1720:
							Global.Modus = HbSecModus.RAH10;
							break;

						// Unknown formats are rejected. A format not listed in this switch keeps
						// the current Global.Modus and goes on to the read.
						case eDiskFormat.unknown:
							BralaLia.MsgBox("Die Datei hat kein bekanntes Format!", "Datei", MessageBoxButton.OK, MessageBoxImage.Exclamation);
							return false;
					}

					MibelixSend send = new MibelixSend();
					Log.Add("PruefeDatei: ReadDisk");
					// A successful read copies the bank URL, BLZ, user id and key length into
					// Global for the following wizard pages.
					if (send.ReadDiskHbci(secMed) == true)
					{
						Global.URL = secMed.User.IPAdresse;
						Global.BLZ = secMed.User.BLZ;
						Global.Benutzer = secMed.User.Benutzerkennung;
						Global.KeyLen = secMed.User.KeyLen;
						Log.Add("PruefeDatei: User.BLZ = " + secMed.User.BLZ);
						return true;
					}
					else
					{
						Log.Add("PruefeDatei: ReadDisk = false");
						MessageBox.Show("Disk.ReadDisk = false", "PruefeDatei");
						return false;
					}
				}
				else
				{
					Log.Add("PruefeDatei: Datei existiert nicht");
					BralaLia.MsgBox("Die Datei existiert nicht!");
					return false;
				}
			}
		}

		//--------------------------------------------------------------
		bool CheckCanWrite(string Pfad)
		{
			// Tests write access by creating and then deleting a fixed-name file in the directory.
			// A file of that name already there is overwritten and then removed. Any exception
			// (missing directory, access denied) is shown with the path and yields false.
			try
			{
				string testDatei = Path.Combine(Pfad ?? "", "alfbancotest.txt");
				File.WriteAllText(testDatei, "Dies ist ein Test");

				if (File.Exists(testDatei))
				{
					File.Delete(testDatei);
					Log.Add("CheckCanWrite = true");
					return true;
				}
			}
			catch (Exception ex)
			{
				BralaLia.MsgBox("Beim Versuch, auf das Verzeichnis " + Pfad + " zu schreiben ist folgender Fehler aufgetreten:\n\n" + ex.Message, "Fehler");
			}
			Log.Add("CheckCanWrite = false");
			return false;
		}

		//--------------------------------------------------------------
		bool ConvertDisk(eDiskFormat format, MibelixSecMed secMed)
		{
			// frmConvert asks for the target file name. An existing target needs confirmation, and
			// the PIN then entered is used for the conversion. On success, the textbox,
			// Global.MediaFileName and secMed point to the converted file. Cancelling at any step
			// returns false.
			frmConvert dlg = new frmConvert(secMed.User.DiskFileName);

			dlg.ShowDialog();
			if (dlg.Result == true)
			{
				if (File.Exists(dlg.DateiName) == true)
				{
					if (BralaLia.MsgBox("Diese Datei existiert bereits. Soll sie überschrieben werden?",
							"Datei existiert", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
					{
						return false;
					}
				}

				MibelixSend send = new MibelixSend();
				string pin;
				// The PIN is placed on the medium's user before ConvertDisk runs; the success
				// message tells the user it was kept.
				if (send.GetPin(out pin, "Sicherheitsdatei") == true)
				{
					secMed.User.MediumPIN = pin;
					if (secMed.Disk.ConvertDisk(format, dlg.DateiName) == true)
					{
						txtAlteDatei.Text = dlg.DateiName;
						Global.MediaFileName = dlg.DateiName;
						secMed.User.DiskFileName = dlg.DateiName;
						BralaLia.MsgBox("Die Datei wurde erfolgreich konvertiert und wird jetzt zur Einrichtung verwendet. Die PIN wurde beibehalten.");
						return true;
					}
				}
			}

			return false;
		}

		#endregion

		#region HBCI Chipkarte

		//--------------------------------------------------------------
		private bool ReadChipcard()
		{
			#region Vorarbeiten ...
			// Steps in order: check the reader is installed, ask for the card, connect, detect the
			// card version, possibly check the transport PIN, get a keyboard PIN if there is no
			// PIN pad, read all entries and fill the grid. Failures show a message and return
			// false; exceptions are shown and also give false.
			try
			{
				// Stays empty when the reader has its own PIN pad; Connect and GetAllUsers then
				// receive the empty string.
				string pin = "";
				Log.Add("ReadChipcard: Start");
				MibelixCardReader reader = new MibelixCardReader();

				// Assumes a PIN pad until HasSPE below reports otherwise.
				Global.ReaderHasPinPad = true;
				Mibelix.Banco.Serialize.MibelixSerializer ser = BralaLia.Serializer;

				Log.Add("ReadChipcard: IsInstalled");
				if (reader.IsInstalled(ser,true) == false)
				{
					Log.Add("ReadChipcard: IsInstalled = false");
					ShowChipError(reader);
					return false;
				}

				Log.Add("ReadChipcard: InsertCard");
				if (BralaLia.MsgBox(
				"Stecken Sie Ihre HBCI-Chipkarte in den Kartenleser." + Environment.NewLine +
				"Stellen Sie sicher, dass der Kartenleser angeschlossen und der neueste Treiber für den Kartenleser installiert ist."
					, "HBCI-Chipkarte", MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
					return false;

				Log.Add("ReadChipcard: Connect");
				if (reader.Connect(pin) == false)
				{
					Log.Add("ReadChipcard: Connect = false");
					ShowChipError(reader);
					return false;
				}

				MibelixProgress prg = new MibelixProgress();
				prg.Show("Chipkarte lesen", "Bitte warten Sie. Die Chipkarte wird gelesen ...", true);
				prg.Progress = 10;

				Log.Add("ReadChipcard: GetCardVersion");
				HbSecModus cv = reader.Chipcard.GetCardVersion();
				Log.Add("ReadChipcard: CardVersion = " + cv.ToString());
				prg.Progress = 20;

				// GetCardVersion returns an HbSecModus, but error results are recognised by
				// comparing the numbers of eSecError.Read and eSecError.Formatversion. Any other
				// value is taken as the card's security mode.
				if ((int)cv == (int)eSecError.Read)
				{
					ShowChipError(reader);
					prg.Hide(); prg = null;
					reader.Disconnect();
					return false;
				}
				else if ((int)cv == (int)eSecError.Formatversion)
				{
					BralaLia.MsgBox("Dies ist keine bekannte HBCI-Chipkarte!");
					prg.Hide(); prg = null;
					reader.Disconnect();
					return false;
				}
				else
				{
					prg.Text = "HBCI-Chipkarte gefunden";
					prg.Progress = 30;

					// For DDV, DDV1 and RDHChip cards the user must confirm the transport PIN was
					// already changed. Answering No opens chip administration in mode T and ends
					// the read with false.
					if ((cv == HbSecModus.DDV) || (cv == HbSecModus.DDV1) || (cv == HbSecModus.RDHChip))
					{
						if (BralaLia.MsgBox(
							"Haben Sie die Transport-PIN Ihrer Chipkarte bereits geändert?" +
							Environment.NewLine +
							Environment.NewLine +
							"Ihre Chipkarte wird mit einer 5-stelligen Transport-PIN ausgeliefert, die Sie zuerst in eine 6- bis 8-stellige PIN ändern müssen."
							, "Transport-PIN",
							MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
						{	// Transport-PIN ändern
							prg.Hide(); prg = null;
							MibelixChipVerwaltung chip = new MibelixChipVerwaltung(ePrgModus.T);
							return false;
						}
					}

					// The detected card version becomes the security mode used for the setup.
					Global.Modus = cv;
					prg.Text = "HBCI-Chipkarte gefunden. Lese Anzahl Einträge";

					// Without secure PIN entry on the reader, the PIN is asked for on the PC
					// keyboard and the pin-pad flag is cleared.
					if (reader.HasSPE() == false)
					{
						Log.Add("ReadChipcard: PIN-Eingabe über PC-Tastatur");
						Global.ReaderHasPinPad = false;

						MibelixSend send = new MibelixSend();
						if (send.GetPin(out pin, "Chipkarte") == false)
						{
							Log.Add("ReadChipcard: PIN-Eingabe über PC-Tastatur abgebrochen");
							prg.Hide(); prg = null;
							reader.Disconnect();
							return false;
						}
					}
					
					List<MibelixUser> allUsers = reader.Chipcard.GetAllUsers(pin);
					// A null list means the card could not be read; a list with zero entries is
					// handled as an empty card below.
					if (allUsers == null)
					{
						Log.Add("ReadChipcard: allUsers = null");
						ShowChipError(reader);
						reader.Disconnect();
						prg.Hide(); prg = null;
						return false;
					}
					else
						Log.Add("ReadChipcard: UserCount = " + allUsers.Count.ToString());

					prg.Progress = 40;
					prg.Text = "HBCI-Chipkarte gefunden. Anzahl Einträge: " + allUsers.Count.ToString();

					// An empty card opens chip administration in mode E; the read then ends with
					// false at the disconnect below.
					if (allUsers.Count == 0)
					{	// leere Chipkarte
						reader.Disconnect();
						prg.Hide(); prg = null;
						MibelixChipVerwaltung chip = new MibelixChipVerwaltung(ePrgModus.E);
					}
					else if (allUsers.Count < 0)
					{	// Fehler
						prg.Hide(); prg = null;
						ShowChipError(reader);
						reader.Disconnect();
					}
					else
					{ // einen oder mehr User gefunden
						// The page reports the result of ReadChipUser, and the grid shows
						// whatever rows were filled.
						bool ok = ReadChipUser(reader, prg, allUsers);

						if (prg != null)
						{
							prg.Hide(); prg = null;
						}

						reader.Disconnect();
						return ok;
					}
					// Reached after the empty-card case; the wizard's button stays disabled.
					reader.Disconnect();
					return false;
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "ReadChipcard");
				return false;
			}
			#endregion Vorarbeiten ...
		}

		//--------------------------------------------------------------
		private void ShowChipError(MibelixCardReader reader)
		{
			string errMsg = MibelixError.GetErrortext();
			MessageBox.Show(errMsg, "Chipkarte einrichten");
		}

		//--------------------------------------------------------------
		private bool ReadChipUser(MibelixCardReader reader, MibelixProgress prg, List<MibelixUser> allUsers)
		{
			// Fills one grid row per entry. grdZeile counts the rows filled, and ben keeps the
			// last user id read. The caller only passes a non-empty list, so the division below
			// cannot be by zero.
			int grdZeile = 0;
			string ben = "";

			#region Daten von der Karte holen und im Grid darstellen
			try
			{
				Log.Add("ReadChipUser: Start");
				// Progress share per entry, by integer division: 3 entries give 16 each, so
				// progress goes 40, 56, 72 (the last row breaks before adding). More than 50
				// entries give 0.
				int anz = 50 / allUsers.Count;

				grdChipkarte.Init(MibelixGridBase.eModus.Chipkarte);
				grdChipkarte.Clear();
				grdChipkarte.Rows = allUsers.Count;
				Log.Add("ReadChipUser: Count = " + allUsers.Count.ToString());

				for (int i = 0; i < allUsers.Count; i++)
				{
					prg.Text = "HBCI-Chipkarte gefunden. Lese User-Daten " + i.ToString();

					MibelixUser user = allUsers[i];
					if (user != null)
					{
						ben = user.Benutzerkennung;
						string url = user.IPAdresse;
						if (url.StartsWith("http://"))
							url = url.Substring(7);

						Log.Add("ReadChipUser: " + user.Benutzerkennung);
						grdChipkarte.SetText(grdZeile, 0, user.Benutzerkennung);
						grdChipkarte.SetText(grdZeile, 1, user.BLZ);
						grdChipkarte.SetText(grdZeile, 2, user.BankName);
						grdChipkarte.SetText(grdZeile, 3, url);
						grdChipkarte.SetText(grdZeile, 4, user.CardNrAsString);
						grdChipkarte.SetText(grdZeile, 5, user.KundenId);

						++grdZeile;
						// Since the loop bound equals Count, this only skips the progress step
						// after the last row.
						if (grdZeile >= allUsers.Count)
							break;

						prg.Progress += anz;
					}
					else
					{	// user == null
						// A null entry ends the loop and keeps the rows filled so far. Setting prg
						// to null affects only this parameter, so the caller still hides the
						// window.
						prg.Hide(); prg = null;
						ShowChipError(reader);
						break;
					}
				}
				// Binds the filled rows to the grid once, after the loop.
				grdChipkarte.SetItemSource(false);

				// A single entry with an empty user id counts as an empty card. ben also stays
				// empty when that single entry was null.
				if ((allUsers.Count == 1) && (ben == ""))
				{	// Sonderfall: leere UserId
					Log.Add("ReadChipUser: Count = 1 & Ben leer");
					reader.Disconnect();
					MibelixChipVerwaltung chip = new MibelixChipVerwaltung(ePrgModus.E);
					return false;
				}

				// Uses the filled-row count, not the list size, so a loop ended early shows the
				// smaller number.
				if (grdZeile == 1)	// 0 oder 1 User gefunden
					tbChipTitel.Text = "Es ist ein Zugang auf der Chipkarte vorhanden. Klicken Sie 'Weiter', um diesen Zugang einzurichten";
				else	// mehrere User gefunden
					tbChipTitel.Text = "Es sind " + grdZeile.ToString() + " Zugänge auf der Chipkarte vorhanden. Wählen Sie einen Eintrag aus und klicken Sie 'Weiter', um diesen Zugang einzurichten";

				// Preselects the first row, so Plausi has a selection even if the user clicks
				// nothing.
				grdChipkarte.Row = 0;
				return true;
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "ReadChipUser");
				return false;
			}
			#endregion		// Daten von der Karte holen und im Grid darstellen
		}

		//--------------------------------------------------------------
		private bool zeigeChipUser()
		{
			try
			{
				// Copies the selected row into Global by grid column: 0 user id, 1 BLZ, 3 URL, 4
				// card number, 5 customer id. Any exception (for example on an empty grid) is
				// shown and blocks the page.
				int row = grdChipkarte.Row;
				Global.Benutzer = grdChipkarte.GetText(row, 0);
				Global.BLZ = grdChipkarte.GetText(row, 1);
				Global.URL = grdChipkarte.GetText(row, 3);
				Global.KundenId = grdChipkarte.GetText(row, 5);
				Global.CardNr = grdChipkarte.GetText(row, 4);
				return true;
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "zeigeChipUser");
				return false;
			}
		}

		#endregion HBCI Chipkarte

		#region Profilwechsel

		//--------------------------------------------------------------
		void zeigeMediumProfil()
		{
			// For a key file, only the profile-change group is shown, with instructions based on
			// ChangeKeys and Modus. When called from OnLoad, Global.Profil is true, so the second
			// branch applies whenever the RDHNew key-change case does not. Only that second branch
			// makes the key-length label follow the combo box's visibility.
			if (Global.OldMedium == HbMedium.Disk)
			{
				grpAlteDatei.Visibility = Visibility.Collapsed;
				grpNeueDatei.Visibility = Visibility.Collapsed;
				grpChipkarte.Visibility = Visibility.Collapsed;
				grpProfilwechsel.Visibility = Visibility.Visible;

				if (Global.ChangeKeys == true && Global.Modus == HbSecModus.RDHNew)
				{
					tbProfil.Text = "Bitte legen Sie nun ggf. Ihre Sicherheitsdatei ein und klicken Sie auf 'Weiter', um den Schlüssel zu ändern";
				}
				else if (Global.Profil == true ||
					(Global.ChangeKeys == true && (Global.Modus == HbSecModus.RAH10 || Global.Modus == HbSecModus.RDH || Global.Modus == HbSecModus.Gemalto)))
				{
					tbProfil.Text = "Bitte legen Sie nun ggf. Ihre Sicherheitsdatei ein, und klicken Sie auf 'Weiter', um den Schlüssel zu ändern";
					tbProfilKeyLen.Visibility = cboProfilKeyLen.Visibility;
				}
			}
			else
			{	// Chipkarte
				// After ProfilwechselChip succeeds, the user inserts the old card and the profile
				// change is sent; success jumps to Fertig and a failed send stays on this page. A
				// cancel or a failed check returns to Willkommen.
				if(ProfilwechselChip() == true)
				{
					if (BralaLia.MsgBox("Bitte stecken Sie nun Ihre alte Chipkarte in den Kartenleser", "Profilwechseln", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
					{
						if (Global.SendProfilwechsel() == true)
						{
							mWiz.ShowPage("Fertig");
						}
					}
					else
					{
						mWiz.ShowPage("Willkommen");
					}
				}
				else
				{
					mWiz.ShowPage("Willkommen");
				}
			}
		}

		//--------------------------------------------------------------
		bool ProfilwechselChip()
		{
			bool ok = false;

			return ok;
		}

		#endregion Profilwechsel

		#region Events

		//--------------------------------------------------------------
		private void btnReadChipcard_Click(object sender, RoutedEventArgs e)
		{
			// Lets the user retry the card read, for example after inserting the card, and enables
			// button 1 by the result.
			bool ok = ReadChipcard();
			mWiz.EnableButton(1, ok);
		}

		#endregion Events
	}
	#endregion class Medium
}
