/*
 * A WPF page that lists the bank statements stored for the active account, shows one as a PDF or
 * as a printed MT940 preview, and queues retrieval orders for the bank. The record set mrsDaten
 * holds the current account's statements and is shared by every method. sucheAuszug moves its
 * cursor to one record, and callers then read or change that current record. zeigeDaten reloads
 * the record set and fills the grid, and most actions call it again once they have changed data.
 * Files can also be imported from a folder, with year and number taken from the file name, and
 * stored statements can be moved between the database and the file system.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Db;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Print.Objects;
using Mibelix.Banco.Hbci;
using Mibelix.Banco.Print;

namespace Mibelix.Banco.Exe.Pages
{
    /// <summary>
    /// Interaction logic for pageKontoauszuege.xaml
    /// </summary>
	public partial class pageKontoauszuege
	{
		/// <summary>
		/// Open cursor over the active account's rows in the Auszüge table; its position is changed
		/// by sucheAuszug and by the display loop in zeigeDaten.
		/// </summary>
		RecordSet mrsDaten;
		/// <summary>
		/// The user's choice to fetch statements as PDF instead of MT940; it is only set true when
		/// mbEKPErl is true.
		/// </summary>
		bool mbEKPAbruf;
		/// <summary>
		/// True when the HKEKP business transaction is allowed, which decides whether the PDF
		/// toggle appears in the menu.
		/// </summary>
		bool mbEKPErl;
		/// <summary>
		/// Set true by zeigeDaten when at least one statement row exists; KontoChanged uses it to
		/// enable the display button when retrieval is not supported.
		/// </summary>
		bool mbDatenVorhanden;

		/// <summary>
		/// Grid column indices used with SetText and GetText; column 0 is never filled by this
		/// page.
		/// </summary>
		const int COL_JAHR = 1;
		const int COL_AZNR = 2;
		const int COL_EART = 3;
		const int COL_QUIT = 4;
		const int COL_ABHO = 5;
		const int COL_PFAD = 6;

		public pageKontoauszuege()
		{
			this.InitializeComponent();

			// The toolbar's second argument is the key that tbUnten_Click receives and that
			// tbUnten.Button looks up later, such as "holen" or "liste".
			dock.Init(spDock, spHeader);
			dock.Items[0].Title = "Kontoauszüge";
			tbUnten.Add("An_zeigen", "anzeigen", "anzeigen", "Diesen Kontoauszug anzeigen");
			tbUnten.Add("A_bruf", "holen", "abruf", "Diesen Kontoauszug abrufen");
			tbUnten.Add("Liste _holen", "liste", "liste holen", "Die Liste der Kontoauszüge aktualisieren");
			tbUnten.Add("_Löschen", "delete", "delete", "Markierte Auszüge löschen");
			tbUnten.AddPopup("_Mehr ...", "zusatz", "Klicken Sie hier für weitere Funktionen ...");
		}

		/// <summary>
		/// Runs KontoChanged once on load so that the buttons, the grid and the title fit the
		/// account that is active.
		/// </summary>
		void MibelixPage_Loaded(object sender, RoutedEventArgs e)
		{
			KontoChanged();
		}

		public override void Aktualisiere()
		{
			zeigeDaten();
		}

		/// <summary>
		/// Saves the grid's column layout and always returns true, so closing the page is never
		/// blocked.
		/// </summary>
		public override bool PageClosing()
		{
			grdDaten.SaveColumns();

			return true;
		}

		public override void Drucken()
		{
		}

		public override void RefreshLayout()
		{
		}

		/// <summary>
		/// Reloads the grid, then enables the toolbar buttons and builds the title suffix from the
		/// account type, the security mode and the transactions the bank allows.
		/// </summary>
		public override void KontoChanged() 
		{
			KontoDaten kto;
			int iHBCIVersion;
			string strKosten = "";
			string s;

			if (User.Konten.Count > 0) {
				kto = User.AktivKonto;
				if (kto != null) {
					// Cleared before zeigeDaten so that the flag only reports rows found for the
					// new account.
					mbDatenVorhanden = false;
					zeigeDaten();
					// A savings account gets no list or retrieval, and strKosten stays empty.
					if (kto.KontoTyp == mibelixKontoTyp.Sparkonto) {
						tbUnten.Button("liste").IsEnabled = false;
						tbUnten.Button("holen").IsEnabled = false;
					} else {
						iHBCIVersion = kto.HBCIVersion;
						// The PDF option depends on the bank allowing HKEKP; the stored user flag
						// only counts when it does.
						if (clsGVs.HbGVErlaubt("HKEKP", false, 0)) {
							mbEKPErl = true;
							mbEKPAbruf = BralaLia.Flag.AuszgAbrufEKP;
						} else {
							mbEKPErl = false;
							mbEKPAbruf = false;
						}
						if (clsGVs.HbGVErlaubt("HKEKA", false, 0)) {
							// With EBICS-T no bank parameters are read. Only a single retrieval is
							// offered and the list button stays off.
							if (kto.SecModus == HbSecModus.Ebics_T) {
								strKosten = "Abruf über EBICS";
								tbUnten.Button("liste").IsEnabled = false;
								tbUnten.Button("holen").IsEnabled = true;
							} else {
								// Loads the bank parameter data for this bank code and HBCI
								// version and reads the accepted receive formats from the HIEKAS
								// segment.
								MibelixBPD bpd = new MibelixBPD();
								bpd.Load(kto.BLZ_Bank, iHBCIVersion, Global.PathAppData, false, false);
								strKosten = bpd.GetValue("HIEKAS", Elements.Parameters, SubElements.HEKAS_EmpfangsFormate);
								// "3" is tested first, so a value containing both 1 and 3 gives
								// the PDF text. A value with only 1 gives MT940 unless the user
								// chose PDF retrieval.
								if (strKosten.Contains("3"))
									strKosten = "Abruf im pdf-Format";
								else if (strKosten.Contains("1")) {
									strKosten = "Abruf im MT940-Format";
									if (mbEKPAbruf)
										strKosten = "Abruf im pdf-Format";
								} else if (strKosten.Contains("2"))
									strKosten = "Format ISO nicht untertützt!";
								else
									strKosten = "Bankparameter fehlen oder falsche HBCI-Version";
								tbUnten.Button("anzeigen").IsEnabled = true;
								tbUnten.Button("holen").IsEnabled = true;
								// The list button depends on HKKAU, not on HKEKA.
								if (clsGVs.HbGVErlaubt("HKKAU", false, 0))
									tbUnten.Button("liste").IsEnabled = true;
								else
									tbUnten.Button("liste").IsEnabled = false;
								bpd = null;
							}
						} else if (mbEKPErl) {
							// nur EKP ist erlaubt
							strKosten = "Abruf im pdf-Format";
							tbUnten.Button("anzeigen").IsEnabled = true;
							tbUnten.Button("holen").IsEnabled = true;
							tbUnten.Button("liste").IsEnabled = false;
						} else {
							strKosten = "Abruf von diesem Konto nicht unterstützt - Sie finden Ihre Konto-Bewegungen bei 'Umsätze' links in der Navigationsleiste";
							tbUnten.Button("anzeigen").IsEnabled = mbDatenVorhanden;
							tbUnten.Button("holen").IsEnabled = false;
							tbUnten.Button("liste").IsEnabled = false;
						}
					}
				} else {
					strKosten = "Abruf nicht möglich";
				}
			} else {
				tbUnten.Button("anzeigen").IsEnabled = false;
				tbUnten.Button("delete").IsEnabled = false;
				tbUnten.Button("holen").IsEnabled = false;
				tbUnten.Button("liste").IsEnabled = false;
			}

			// zeigeDaten has already written a text such as "5 Auszüge verfügbar" into the title,
			// and strKosten is appended to it.
			s = tbTitel.Text;


			// Both parts must be longer than two characters to be joined. Otherwise the title
			// becomes strKosten alone, which is empty for a savings account or when no account
			// exists.
			if (s.Length > 2 && strKosten.Length > 2)
			{
				s = s + " - " + strKosten;
			}
			else
			{
				s = strKosten;
			}
			tbTitel.Text = s;

			dock.Items[0].Title = "Kontoauszüge";
		}

		/// <summary>
		/// Toolbar keys go to the same actions as the matching PopupClick keys.
		/// </summary>
		void tbUnten_Click(string key) 
		{
			switch (key) {
				case "anzeigen":
					zeigeAuszug();
					break;
				case "holen":
					Abruf();
					break;
				case "liste":
					ListeAbruf();
					break;
				case "delete":
					Loesche();
					break;
			}
		}

		/// <summary>
		/// The toolbar's "Mehr" popup builds its menu with bMehr true, which leaves out the items
		/// shown only in the grid menu.
		/// </summary>
		void tbUnten_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent)
		{
			MibelixContextMenu menue = new MibelixContextMenu(clickEvent);

			zeigePopup(true, menue);
			tbUnten.SetContextMenu(menue.GetContextMenu);
		}

		void tbUnten_PopupClick(string key) 
		{
			PopupClick(key);
		}

		void grdDaten_GridClicked(int Row, int ID) 
		{
		}

		void grdDaten_GridDblClicked(int Row, int ID) 
		{
			zeigeAuszug();
		}

		void grdDaten_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent) 
		{
			MibelixContextMenu menue = new MibelixContextMenu(clickEvent);

			zeigePopup(false, menue);
			grdDaten.CtxMenu = menue.GetContextMenu;
		}

		void grdDaten_PopupClick(string key) 
		{
			PopupClick(key);
		}

		#region Normale Prozeduren

		/// <summary>
		/// Positions the shared cursor on the selected record first, so the dialog receives
		/// mrsDaten already on that record. The grid is reloaded only when the dialog reports a
		/// result.
		/// </summary>
		public void Edit()
		{

			long lRow;

			if (grdDaten.SelectedRows.Count > 0) 
			{
				// SelectedRows entries are passed to sucheAuszug as record IDs, the same values
				// stored with SetRowData.
				lRow = grdDaten.SelectedRows[0];
				if (sucheAuszug((int)lRow)) 
				{
					Forms.frmKontoauszugNeu dlg = new Forms.frmKontoauszugNeu();	 
					dlg.rsDaten = mrsDaten;
					dlg.Edit = true;
					dlg.ShowDialog();
					if (dlg.Result) zeigeDaten();
				}
			}

		}

		/// <summary>
		/// Passes the shared record set with the cursor wherever it stands; the dialog gets Edit
		/// false and so handles a new record.
		/// </summary>
		public void NeuManuell()
		{

			Forms.frmKontoauszugNeu dlg = new Forms.frmKontoauszugNeu();	
			dlg.rsDaten = mrsDaten;
			dlg.Edit = false;
			dlg.ShowDialog();
			if (dlg.Result) zeigeDaten();

		}

		void grdDaten_AfterSelChange(long OldRowSel, long OldColSel, long NewRowSel, long NewColSel)
		{
			zeigeButtons();
		}

		void grddaten_DblClick() 
		{
			zeigeAuszug();
		}

		#endregion

		#region zeigeDaten

		/// <summary>
		/// Reopens the statement query for the active account, ordered by year and number, and
		/// writes one grid row per record. The record ID is kept as row data so later lookups can
		/// find the record again.
		/// </summary>
		void zeigeDaten()
		{

			int zeile = 0;
			string strQuittung;
			string strHol;
			string strInfo = "";
			string strTmp = "";
			
			if (mrsDaten == null)
				mrsDaten = new RecordSet();
			else {
				// State 1 means open; an open set is closed before Open runs on it again.
				if (mrsDaten.State() == 1) mrsDaten.Close();
			}
			mrsDaten.Open("SELECT * FROM Auszüge WHERE KontoID = " + User.AktivKontoId + " ORDER BY Jahr, AuszugsNummer", User.Db);


			grdDaten.Init(MibelixHierarchieGrid.eModus.Kontoauszug);	
			grdDaten.Clear();
			grdDaten.Rows = 0;
			

			if (mrsDaten.State() == 1) {
				if (!mrsDaten.EOF) mrsDaten.MoveFirst();
				if (mrsDaten.EOF) {
					tbUnten.Button("delete").IsEnabled = false;
					tbUnten.Button("anzeigen").IsEnabled = false;
				} else {
					tbUnten.Button("delete").IsEnabled = true;
					// RecordCount becomes the title text, which KontoChanged may extend later.
					strInfo = mrsDaten.RecordCount + " Auszüge verfügbar";
					mbDatenVorhanden = true;
					while (!mrsDaten.EOF) {
						grdDaten.Rows = zeile + 1;
						grdDaten.SetRowData(zeile, mrsDaten.GetLong("ID"));
						grdDaten.SetText(zeile, COL_JAHR, mrsDaten.GetValue("Jahr"));
						grdDaten.SetText(zeile, COL_AZNR, mrsDaten.GetLong("AuszugsNummer").ToString());
						grdDaten.SetText(zeile, COL_EART, mrsDaten.GetValue("Erstellart"));
						// Quittung 0 shows "unnötig", 1 shows "ok" and any other value shows
						// "offen".
						if (mrsDaten.GetLong("Quittung") == 0) strQuittung = "unnötig"; else if (mrsDaten.GetLong("Quittung") == 1) strQuittung = "ok"; else strQuittung = "offen";
						grdDaten.SetText(zeile, COL_QUIT, strQuittung);
						if (mrsDaten.GetLong("Abholung") == 0) strHol = "nein"; else strHol = "ja";
						grdDaten.SetText(zeile, COL_ABHO, strHol);

						string pf = "";
						// The path column holds a notice when no file name is stored, the stored
						// name for a statement inside the database, and otherwise the full path
						// built from the statement root folder and the stored relative or absolute
						// path.
						if (mrsDaten.GetValue("Auszugname") == "") {
							pf = "Dieser Auszug wurde noch nicht abgerufen";
						} else if (mrsDaten.GetLong("InDb") == 1) {
							pf = mrsDaten.GetValue("Auszugname");
						} else {
							pf = BralaLia.GetFullPath(User.AuszugRootPath, mrsDaten.GetValue("Auszug"));
						}
						
						grdDaten.SetOutlineLevel(zeile, 0);
						grdDaten.SetText(zeile, COL_PFAD, pf);

						// Only the exact value 128 makes a row bold; any other flag value counts
						// as read.
						if (mrsDaten.GetLong("Flags") == 128) {
							// Auszug ist noch nicht gelesen
							grdDaten.SetBold(zeile, true);
						}
						zeile++;
						mrsDaten.MoveNext();
					}
				}
			}
			if (strTmp.Length > 0)
				strInfo = strInfo + " - " + strTmp;
			tbTitel.Text = strInfo;
			dock.Items[0].Title = "Kontoauszüge";

			grdDaten.SetItemSource();
		}

		#endregion

		#region Abrufe

		void ListeAbruf()
		{

			// Queues one HKKAU order for the active account and sends it at once when
			// CheckNeueAuftraege reports new orders.
			if (clsGVs.HbGVErlaubt("HKKAU", false, 0)) {
				clsGVs.AddGV_HKKAU(User.AktivKontoId);
				if (clsGVs.CheckNeueAuftraege(false)) clsGVs.HbAuftragNeu(true);
			} else {
				BralaLia.MsgBox("Ihr Institut unterstützt keinen Abruf der verfügbaren Kontoauszüge." + Environment.NewLine + "Bitte klicken Sie auf 'Abruf', um den aktuellsten Kontoauszug abzurufen.", "Kontoauszüge");
			}

		}

		/// <summary>
		/// For EBICS-T, one order is queued without number or year and without the PDF choice.
		/// Otherwise a dialog picks between the selected rows and a given number and year.
		/// </summary>
		void Abruf() 
		{
			KontoDaten kto;

			kto = User.AktivKonto;
			if (kto != null && kto.SecModus == HbSecModus.Ebics_T) 
			{
				AddAbruf(0, "", false);
				if (clsGVs.CheckNeueAuftraege(false)) {
					// direkt absenden
					clsGVs.HbAuftragNeu(true);
				}
			} else 
			{
				bool markiert = false;
				if (grdDaten.SelectedRows.Count > 0) 
				{
					markiert = true;
				}
				var dlg = new Forms.frmKontoauszugAbruf( markiert );
				dlg.ShowDialog();
				if (dlg.Result) 
				{
					if (dlg.Modus == Forms.frmKontoauszugAbruf.eMode.Markiert) {
						AbrufMarkiert();
					} else {
						AddAbruf(dlg.Auszug, dlg.Jahr, mbEKPAbruf);
						if (clsGVs.CheckNeueAuftraege(false))
							clsGVs.HbAuftragNeu(true);
					}
				}
			}
		}

		/// <summary>
		/// Appends one retrieval order per selected row to a single record set. The query on ID 0
		/// opens it empty for new rows, and the whole batch is written by one Update at the end.
		/// </summary>
		void AbrufMarkiert()
		{

			RecordSet rs = new RecordSet("SELECT * FROM Aufträge WHERE ID = 0", User.Db);

			// The first free order ID. It is passed by reference so the callee can update it for
			// the next order in the loop.
			int nr = clsDb.FindLastID("Aufträge") + 1;

			for (int i = 0; i < grdDaten.SelectedRows.Count; i++) {

				var zeile = grdDaten.SelectedRows[i];
				var row = grdDaten.SelectedRowNumbers[i];

				// Number and year come from the grid text of each selected row number, while the
				// row's record ID is passed along as zeile.
				var nrAz = grdDaten.GetText(row, 2).StringToInt();
				var jahr = grdDaten.GetText(row, 1);
				clsGVs.AddGV_AuszugAbruf(rs, User.AktivKontoId, ref nr, nrAz, jahr, zeile, mbEKPAbruf);
			}


			rs.Update();
			rs.Close();
			rs = null;

			if (clsGVs.CheckNeueAuftraege(false)) clsGVs.HbAuftragNeu(true);

		}

		#endregion

		#region Buttons und Mini-vars

		/// <summary>
		/// Several selected rows disable display but allow delete. One row enables both. With none,
		/// display stays enabled and delete is disabled.
		/// </summary>
		void zeigeButtons()
		{

			if (grdDaten.SelectedRows.Count > 1) {
				tbUnten.Button("anzeigen").IsEnabled = false;
				tbUnten.Button("delete").IsEnabled = true;
			} else {
				tbUnten.Button("anzeigen").IsEnabled = true;
				if (grdDaten.SelectedRows.Count == 1) tbUnten.Button("delete").IsEnabled = true; else tbUnten.Button("delete").IsEnabled = false;
			}

			if (grdDaten.SelectedRows.Count == 1) tbUnten.Button("holen").ToolTip = "Diesen Kontoauszug abrufen"; else tbUnten.Button("holen").ToolTip = "Neuesten Kontoauszug abrufen";

		}

		#endregion

		#region PopUp 
		/// <summary>
		/// bMehr is false for the grid's right-click menu, which adds the display and per-selection
		/// retrieval items; the "Mehr" popup leaves them out.
		/// </summary>
		void zeigePopup(bool bMehr, MibelixContextMenu menu)
		{

			bool irgendwasMarkiert = grdDaten.SelectedRows.Count > 0;
			bool genauEinsMarkiert = grdDaten.SelectedRows.Count == 1;

			if (genauEinsMarkiert && !bMehr)
			{
				menu.AddMenu("Auszug anzeigen", "anzeigen");
				menu.AddSeparator();
			}

			// Retrieval items are offered only when an active account exists and it is a current
			// account.
			if (User.AktivKonto != null && User.AktivKonto.KontoTyp == mibelixKontoTyp.Girokonto) {
				// All retrieval items need HKEKA. The "neu" item appears in both menus and leads
				// to the same Abruf as "holen".
				if (clsGVs.HbGVErlaubt("HKEKA", false, 0)) {
					if (!bMehr) 
					{
						if (genauEinsMarkiert)
							menu.AddMenu("Diesen Kontoauszug abrufen", "holen", tbUnten.Button("holen").IsEnabled);
						else if (irgendwasMarkiert)
							menu.AddMenu("Markierte Kontoauszüge abrufen", "holen", tbUnten.Button("holen").IsEnabled);

						menu.AddMenu("Liste der Kontoauszüge aktualisieren", "liste", tbUnten.Button("liste").IsVisible);
						menu.AddSeparator();
					}
					menu.AddMenu("Neuesten Kontoauszug abrufen", "neu");
					menu.AddSeparator();
				}
			}

			if (irgendwasMarkiert) {
				menu.AddMenu("Kontoauszug löschen", "delete");
				menu.AddSeparator();
			}

			if (genauEinsMarkiert) {
				menu.AddMenu("Kontoauszug ändern", "edit");
				menu.AddSeparator();
			}

			if (irgendwasMarkiert) {
				menu.AddMenu("Auszug als gelesen markieren", "read");
				menu.AddSeparator();
			}

			menu.AddMenu("Kontoauszug manuell hinzufügen", "manuell");
			menu.AddMenu("Kontoauszüge automatisch aus Verzeichnis lesen", "dir");
			menu.AddSeparator();
			menu.AddMenu("Speicher-Optionen für Kontoauszüge einstellen", "opt");
			menu.AddMenu("Automatische Kontoauszug-Abfrage einstellen", "auto");
			menu.AddCheckBox("Bei MT940-Auszügen Kundenbedingungen anzeigen/drucken", "kundinfo", BralaLia.Flag.AuszgKundenInfos);
			// The PDF checkbox only appears when the bank allows HKEKP.
			if (mbEKPErl)
				menu.AddCheckBox("Sofern möglich statt Abruf im MT940-Format Auszug im pdf-Format abrufen", "ekp", mbEKPAbruf);
		}


		/// <summary>
		/// Dispatches menu keys from both popups; "holen" and "neu" both run Abruf.
		/// </summary>
		public void PopupClick(string Key) 
		{
			switch (Key) {
				case "anzeigen":
					zeigeAuszug();
					break;
				case "holen":
					Abruf();
					break;
				case "liste":
					ListeAbruf();
					break;
				case "delete":
					Loesche();
					break;
				case "edit":
					Edit();
					break;
				case "ekb":
					break;
				case "manuell":
					NeuManuell();
					break;
				case "dir":
					LesePfad();
					break;
				case "pfad":
					Forms.frmAuszugPfad dlg = new Forms.frmAuszugPfad();
					dlg.ShowDialog();
					break;
				case "opt":
					Optionen();
					break;
				case "neu":
					Abruf();
					break;
				case "auto":
					AutoAbfrage();
					break;
				case "kundinfo":
					ToggleKundenInfo();
					break;
				case "ekp":
					ToggleEKP();
					break;
				case "read":
					AuszugGelesen();
					break;
			}
		}

		#endregion

		#region Auszug

		/// <summary>
		/// Works on the grid's current row, not on the selection. It finds the record by the ID
		/// kept in the row data, shows it according to where it is stored, and then clears the
		/// unread flag.
		/// </summary>
		void zeigeAuszug()
		{

			string sPfad, pfadDir, strInfoRech, strInfoKund;
			long row;
			int ID;

			row = grdDaten.Row;
			ID = (int)grdDaten.GetRowData((int)row);
			if (sucheAuszug(ID))
			{

				strInfoRech = mrsDaten.GetValue("InfoRechnung");
				strInfoKund = mrsDaten.GetValue("InfoKunde");

				// For statements in the database, Format 3 is read as PDF and Format 1 as MT940
				// text held in the Auszug column.
				if (mrsDaten.GetLong("InDb") == 1)
				{
					sPfad = mrsDaten.GetValue("Auszugname");
					if (mrsDaten.GetLong("Format") == 3)
					{
						clsAuszug.ReadPdfFromFileAndShow(mrsDaten, sPfad);
					}
					else if (mrsDaten.GetLong("Format") == 1)
					{
						zeigeAuszugMT940(mrsDaten.GetValue("Auszug"), grdDaten.GetText((int)row, COL_AZNR), grdDaten.GetText((int)row, COL_JAHR), strInfoRech, strInfoKund);
					}
					else
					{
						BralaLia.MsgBox("Auszug hat kein gültiges Format: " + mrsDaten.GetLong("Format"));
					}
					// Clearing flag 128 saves the record, refreshes the unread count and the
					// account list, and switches the grid row from bold to normal.
					if (mrsDaten.GetLong("Flags") == 128)
					{
						mrsDaten.SetLong("Flags", 0);
						mrsDaten.Update();
						clsAnzeige.ZeigeAnzahlKtoAuszug();
						Global.MainWin.RefreshKonten(true);

						grdDaten.ToggleRead();


					}


				}
				else
				{
					// The full path is taken from the grid column that zeigeDaten filled, not
					// rebuilt from the record.
					sPfad = grdDaten.GetText((int)row, COL_PFAD);

					// A file name shorter than three characters is rejected before the disk is
					// checked.
					string fName = Path.GetFileName(sPfad);
					if (string.IsNullOrEmpty(fName) || fName.Length < 3)
					{
						MessageBox.Show("Kein gültiger Dateiname.", "Auszug");
						return;
					}
					if (!File.Exists(sPfad))
					{
						MessageBox.Show("Datei nicht gefunden.", "Auszug");
						return;
					}

					// A PDF opens in the external program; ".sta" files are parsed and previewed.
					// The extension test is case-insensitive in both cases.
					if (IsPdf(sPfad))
					{
						pfadDir = Path.GetDirectoryName(sPfad);
						Global.StartProgram(sPfad, "");
					}
					else if (sPfad.ToUpper().EndsWith(".STA"))
					{
						zeigeAuszugMT940Datei(sPfad, grdDaten.GetText((int)row, COL_AZNR), grdDaten.GetText((int)row, COL_JAHR), strInfoRech, strInfoKund);
					}
					else
					{
						BralaLia.MsgBox("Datei hat keine gültige Endung (.pdf / .sta)");
					}

					if (mrsDaten.GetLong("Flags") == 128)
					{
						mrsDaten.SetLong("Flags", 0);
						mrsDaten.Update();
						clsAnzeige.ZeigeAnzahlKtoAuszug();
						Global.MainWin.RefreshKonten(true);
						grdDaten.ToggleRead();
					}

				}
			}
		}

		/// <summary>
		/// Demo data cannot be deleted. Otherwise, after one confirmation, every selected record is
		/// deleted and saved. Files on disk are deleted only after a second prompt, whose default
		/// is No.
		/// </summary>
		void Loesche()
		{

			bool bDeleteFiles = false;

			if (User.IsDemoDaten) {
				BralaLia.MsgBox("Die Kontoauszüge der Demo-Daten können nicht gelöscht werden.");
				return;
			}

			if (grdDaten.SelectedRows.Count > 0) 
			{

				if (BralaLia.MsgBox("Möchten Sie die Einträge der markierten Kontoauszüge in der Datenbank löschen?", "Löschen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes) 
				{
					
					for (int i = 0; i < grdDaten.SelectedRows.Count; i++) {
						long ID = grdDaten.SelectedRows[i];
						if (sucheAuszug((int)ID)) {
							// The second prompt is needed once any selected record is stored as a
							// file, that is with InDb 0.
							if (bDeleteFiles == false)
							{
								if (mrsDaten.GetLong("InDb") == 0)
								{
									bDeleteFiles = true;
								}
							}
							mrsDaten.Delete();
						}
					}
					mrsDaten.Update();

					if (bDeleteFiles)
					{
						if (MessageBox.Show("Möchten Sie die zugehörige(n) Datei(en) ebenfalls löschen?", "Löschen", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
						{
							try
							{
								// The grid still holds the old rows here, because zeigeDaten runs
								// only afterwards, so the path column can still be read for each
								// selected row number.
								for (int i = 0; i < grdDaten.SelectedRows.Count; i++)
								{
									int row = grdDaten.SelectedRowNumbers[i];
									string sPfad = grdDaten.GetText(row, 6);
									// Only text containing a backslash is treated as a path. This
									// skips the "not yet retrieved" notice and bare file names of
									// statements stored in the database.
									if (sPfad.Contains("\\"))
									{
										if (File.Exists(sPfad))
										{
											File.Delete(sPfad);
										}
									}
								}
							}
							catch (Exception e)
							{
								BralaLia.MsgBox("Beim Löschen der Kontoauszüge ist folgender Fehler aufgetreten:" + Environment.NewLine + e.Message);
							}
						}
					}
					clsAnzeige.ZeigeAnzahlKtoAuszug();
					zeigeDaten();
				}

			}

		}

		/// <summary>
		/// Linear search from the first record. On success the cursor stays on the match for the
		/// caller; on failure it ends at EOF and false is returned.
		/// </summary>
		bool sucheAuszug(int ID)
		{
			if (mrsDaten != null && mrsDaten.State() == 1) 
			{
				mrsDaten.MoveFirst();
				while (!mrsDaten.EOF) 
				{
					if (mrsDaten.GetLong("ID") == ID) 
					{
						return true;
					}
					mrsDaten.MoveNext();
				}
			}
			return false;
		}

		void AutoAbfrage()
		{
			clsForms.ShowKontoAbfrage(User.AktivKontoId);
		}

		void zeigeAuszugMT940Datei(string Datei, string Nr, string Jahr, string InfoRech, string InfoKunde)
		{

			string strMT;
			string str = File.ReadAllText(Datei);
			// The data after the first line is read by skipping a fixed number of characters: the
			// length of the header marker plus two for the CR LF that ends it. Without the header
			// only the leading CR LF is skipped.
			if (str.StartsWith("MIBELIXBanCo_EKA-1") || str.StartsWith("\r\n:20:STARTUMS")) {
				strMT = str.StartsWith("MIBELIXBanCo_EKA-1") ? str.Substring("MIBELIXBanCo_EKA-1".Length + 2) : str.Substring(2);
				zeigeAuszugMT940(strMT, Nr, Jahr, InfoRech, InfoKunde);
			} else {
				BralaLia.MsgBox("Kein gültiges MT940-Datei-Format!");
			}

		}

		/// <summary>
		/// Parses the MT940 text and fills in missing balances with pCheckSalden before printing; a
		/// text with no entries only shows a message.
		/// </summary>
		void zeigeAuszugMT940(string MT940, string Nr, string Jahr, string InfoRech, string InfoKunde)
		{
			Parser.MibelixMT940 parser = new Parser.MibelixMT940(MT940);

			if (parser.Count > 0) {
				pCheckSalden(parser);
				DruckeAuszug(parser, Nr, Jahr, InfoRech, InfoKunde);
			} else {
				BralaLia.MsgBox("Keine Umsätze und keine Salden in der Datei enthalten!");
			}
		}

		/// <summary>
		/// Builds a print preview with the account header, a five-column table of bookings and the
		/// closing information blocks.
		/// </summary>
		void DruckeAuszug(Parser.MibelixMT940 parser, string Nr, string Jahr, string InfoRech, string InfoKunde)
		{
			Parser.MibelixUmsatz row;
			string strVwz;
			Print.Print prn;
			PrintDirector pd;

			clsDruck.PrintInit(out prn, out pd);
			clsDruck.PrintHeaderKonto(pd, "", User.AktivKontoId);
			clsDruck.PrintFooter(pd, "", "");

			Print.Drawing.TableRow tr;
			Print.Drawing.Table tbl = clsDruck.PrintCreateTable(pd);
			tbl.AutoRowHeight = true;

			tbl.Columns.Add("Buchung", "Buchung", 250, Print.eHorizontalAlignment.Left, Print.eVerticalAlignment.Top);
			tbl.Columns.Add("Wert", "Wertstellung", 250, Print.eHorizontalAlignment.Left, Print.eVerticalAlignment.Top);
			tbl.Columns.Add("Vorgang", "Vorgang", 700, Print.eHorizontalAlignment.Left, Print.eVerticalAlignment.Top);
			tbl.Columns.Add("Betrag", "Betrag in " + User.AktivKonto.KontoWährung, 300, Print.eHorizontalAlignment.Left, Print.eVerticalAlignment.Top);
			tbl.Columns.Add("Saldo", "Saldo in " + User.AktivKonto.KontoWährung, 300, Print.eHorizontalAlignment.Left, Print.eVerticalAlignment.Top);


			// Branch for a parse with no entries, printing only the opening and closing balance
			// rows.
			if (parser.Count == 0) 
			{
				// Salden
				tr = tbl.Rows.Add();
				tr.Cells["Buchung"].Text = parser.AnfangsSaldo.Datum.ConvHbci2DateString();
				tr.Cells["Vorgang"].Text = "Ausgangssaldo";
				tr.Cells["Saldo"].Text = parser.AnfangsSaldo.Wert;

				tr = tbl.Rows.Add();
				tr.Cells["Buchung"].Text = parser.SchlussSaldo.Datum.ConvHbci2DateString();
				tr.Cells["Vorgang"].Text = "Endsaldo";
				tr.Cells["Saldo"].Text = parser.SchlussSaldo.Wert;
			} 
			else 
			{
				for (int i = 0; i < parser.Umsaetze.Count; i++) 
				{
					row = parser.Umsaetze[i];

					tr = tbl.Rows.Add();

					tr.Cells["Buchung"].Text = row.Buchungsdatum.ConvHbci2DateString();
					tr.Cells["Wert"].Text = row.Wertstellungsdatum.ConvHbci2DateString();
					// The Vorgang cell joins the booking text, the names with tabs turned to
					// spaces, the counter account and the purpose lines with tabs turned to line
					// breaks.
					strVwz = "";
					if (row.Buchungstext != "")
						strVwz = strVwz + row.Buchungstext + Environment.NewLine;
					if (row.Name.GetAll('\t') != "")
						strVwz = strVwz + row.Name.GetAll('\t').Replace('\t', ' ') + Environment.NewLine;
					if (row.GegenKonto.Nummer != "")
						strVwz = strVwz + "Konto-Nr.: " + row.GegenKonto.Nummer + " / BLZ: " + row.GegenKonto.BLZ + Environment.NewLine;
					strVwz = strVwz + row.VWZ.GetAll('\t').Replace('\t'.ToString(), Environment.NewLine);
					tr.Cells["Vorgang"].Text = strVwz;
					tr.Cells["Betrag"].Text = row.Betrag.Wert;
					tr.Cells["Saldo"].Text = row.SchlussSaldo.Wert;
					row = null;
				}
			}

			Print.Objects.Block block = pd.NewBlock("Tabelle", "1");
				block.AddHeader(1, "Kontoauszug " + Nr + " / " + Jahr, "");
				block.AddTable(tbl);

				// The Rechnungsabschluss block is always printed; Kundenbedingungen is printed
				// only when its option flag is set.
				DruckeInfo(pd, "Rechnungsabschluss", InfoRech);

			if (BralaLia.Flag.AuszgKundenInfos)
				DruckeInfo(pd, "Kundenbedingungen", InfoKunde);

			prn.ShowPreview(pd);

		}

		/// <summary>
		/// Prints a titled info block. Long text is cut into chunks of six lines, each chunk in its
		/// own block named by title plus character position so the names stay distinct.
		/// </summary>
		void DruckeInfo(PrintDirector pd, string titel, string Info)
		{

			int lZeile = 0;
			string strBuf = Info;
			int pos1;
			string strZeile;

			Print.Drawing.Table tbl = clsDruck.PrintCreateTable(pd);

			//Neuer Block nach dem Tabellenblock
			Print.Objects.Block block = pd.NewBlock(titel, titel);
				block.AddSpacer(1);
				block.AddHeader(1, titel, "");

			//Info-Text sehr lang? - Dann wird er geblöckt
			pos1 = 0;
			// Each CR counts one line. On the sixth CR the text since pos1 becomes a chunk, and
			// pos1 jumps two characters to skip the CR LF. Example: 14 lines are cut at the 6th
			// and 12th CR, and the last two lines go into the final block.
			for (int i = 0; i < strBuf.Length; i++) 
			{
				if (strBuf.Substring(i, 1) == "\r") 
				{
					lZeile++;
					if (lZeile > 5) 
					{
						block = pd.NewBlock(titel + i.ToString(), titel + i.ToString());
						strZeile = strBuf.Substring(pos1, i - pos1);
						DruckeInfoZeile(block, strZeile);
						pos1 = i + 2;
						lZeile = 0;
					}
				}
			}
			// The remainder goes into the block created last. When the text was cut, the titled
			// first block keeps only its spacer and header. An empty Info prints only the header.
			if (pos1 < strBuf.Length) 
			{
				strZeile = strBuf.Substring(pos1);
				DruckeInfoZeile(block, strZeile);
			}
		}

		void DruckeInfoZeile(Print.Objects.Block Block, string s)
		{
			if (s != "")
				Block.AddText(3, s);
		}

		//== Optionen

		void ToggleKundenInfo()
		{
			BralaLia.Flag.AuszgKundenInfos = !BralaLia.Flag.AuszgKundenInfos;
		}

		void ToggleEKP()
		{
			mbEKPAbruf = !mbEKPAbruf;
			BralaLia.Flag.AuszgAbrufEKP = mbEKPAbruf;
		}

		void AuszugGelesen()
		{
			if (grdDaten.SelectedRows.Count > 0)
			{
				for (int i = 0; i < grdDaten.SelectedRows.Count; i++)
				{
					long row = grdDaten.SelectedRows[i];
					if (row != 0)
					{
						if (sucheAuszug((int)row))
						{
							if (mrsDaten.GetLong("Flags") == 128)
							{
								mrsDaten.SetLong("Flags", 0);
								mrsDaten.Update();
							}
						}
					}
				}
				grdDaten.ToggleRead();
				clsAnzeige.ZeigeAnzahlKtoAuszug();
				Global.MainWin.RefreshKonten(true);
			}
		}
		/// <summary>
		/// Fills in the balances for each MT940 entry. An entry with an empty opening balance takes
		/// the previous entry's closing balance, and an empty closing balance is computed as
		/// opening plus amount.
		/// </summary>
		void pCheckSalden(Parser.MibelixMT940 mt)
		{

			Parser.MibelixUmsatz row;
			string anf = "";
			string sch = "";
			string schu = "";

			for (int i = 0; i < mt.Count; i++) {
				row = mt.Umsaetze[i];
				// Example: the first entry opens at 100 with amount -30 and no closing balance, so
				// it closes at 70; the next entry with no opening balance then opens at 70.
				// Entries without an amount receive the values carried from before.
				if (row.Betrag.Wert != "") {
					anf = row.AnfangsSaldo.Wert;
					schu = row.SchlussSaldo.Wert;
					if (sch != "") {
						if (anf == "")
							anf = sch;
					}
					if (anf != "" & schu == "")
						schu = MibelixProcs.Betrag2String(MibelixProcs.BetragWert(anf) + MibelixProcs.BetragWert(row.Betrag.Wert));
				}
				sch = schu;
				row.AnfangsSaldo.Wert = anf;
				row.SchlussSaldo.Wert = sch;
			}
		}

		#endregion

		#region Dateieinlesen

		/// <summary>
		/// Queues a single retrieval order through an empty record set. Number 0 and an empty year
		/// are passed for the EBICS retrieval of the newest statement.
		/// </summary>
		void AddAbruf(int Auszug, string Jahr, bool bEKPAbruf)
		{

			int nr;
			nr = clsDb.FindLastID("Aufträge") + 1;
			RecordSet rs = new RecordSet("SELECT * FROM Aufträge WHERE ID = 0", User.Db);
			clsGVs.AddGV_AuszugAbruf(rs, User.AktivKontoId, ref nr, Auszug, Jahr, 0, bEKPAbruf);
			rs.Update();
			rs.Close();
			rs = null;
			
		}

		void Optionen()
		{
			var frm = new Forms.frmAuszugOptionen();
			frm.ShowDialog();
			if (frm.Result)
				zeigeDaten();
		}

		/// <summary>
		/// The file filter is the chosen prefix plus format. The user confirms the file count
		/// before import, and the number of files actually added is reported.
		/// </summary>
		void LesePfad()
		{
			var frm = new Forms.frmAuszugLesen();
			frm.ShowDialog();
			if (frm.Result)
			{
				int count = CountFiles(frm.sAuszDir, frm.sAnfang + frm.sFormat);
				if (count > 0)
				{
					if (BralaLia.MsgBox("In diesem Verzeichnis befinden sich " + count + " Dateien im gewählten Format." + Environment.NewLine + "Möchten Sie diese als Auszüge für das aktuelle Konto übernehmen?", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
					{
						count = AddFiles(frm.sAuszDir, frm.sAnfang + frm.sFormat, frm.bSaveInDb, count, frm.bOverwrite);
						BralaLia.MsgBox(Convert.ToString(count) + " Auszüge wurden übernommen");
						zeigeDaten();
					}
				}
			}
		}

		/// <summary>
		/// Reports a missing folder itself and returns 0, so LesePfad then does nothing.
		/// </summary>
		public static int CountFiles(string path, string FileFilter)
		{
			if (Directory.Exists(path))
			{
				string[] liste = Directory.GetFiles(path, FileFilter);
				return liste.Length;
			}
			else
			{
				MessageBox.Show("Das Verzeichnis existiert nicht:" + Environment.NewLine + path, "Verzeichnis", MessageBoxButton.OK, MessageBoxImage.Exclamation);
				return 0;
			}
		}

		int AddFiles(string Pfad, string FileFilter, bool bInDB, int Anz, bool bOverwrite)
		{

			Option.MibelixProgress frmProz = null;
			int ret = 0;

			string[] liste = Directory.GetFiles(Pfad, FileFilter);
			if (liste.Length > 0)
			{
				// A progress window is shown only for more than ten files stored into the
				// database, the slow case.
				if (Anz > 10 & bInDB)
				{
					frmProz = new Option.MibelixProgress();
					frmProz.Show("Auszüge einlesen", Anz + "Auszüge einlesen", false);
				}
				for (int i = 0; i < liste.Length; i++)
				{
					if (AddFileAsAuszug(liste[i], bInDB, bOverwrite))
					{
						ret += 1;
					}

					if (Anz > 10 & bInDB)
					{
						// The loop index starts at 0, so the bar reports the files finished before
						// the current one.
						frmProz.Progress = (double)i / (double)Anz * 100;
					}
				}
				if (Anz > 10 & bInDB)
				{
					frmProz.Close();
					frmProz = null;
				}
			}

			return ret;

		}

		/// <summary>
		/// Creates one statement record from a file. Year and number are read from the parts of the
		/// file name, an existing record with the same account, number and year may be replaced or
		/// kept, and the result is true only when a record was written.
		/// </summary>
		bool AddFileAsAuszug(string sFile, bool bInDB, bool bOverwrite)
		{

			try
			{

				int pos;
				string[] ss = null;
				int AzNr = 0;
				string Jahr = "", von = "", bis = "", sAltFileName;
				var bIsIn = false;
				string[] tt;

				int KontoID = User.AktivKontoId;

				string FileName = Path.GetFileNameWithoutExtension(sFile);
				// Parts are split on underscores when the name contains one after the first
				// character, and otherwise on hyphens.
				pos = FileName.IndexOf("_");
				if (pos > 0)
				{
					ss = FileName.Split('_');
				}
				else
				{
					pos = FileName.IndexOf("-");
					if (pos > 0)
						ss = FileName.Split('-');
				}

				if (ss == null || ss.Length == 1)
				{
					// do nothing
				}
				else if (ss.Length == 2)
				{
					// Two parts with a date as the second part, for example "Auszug_2023-05-01":
					// the year is 2023, the number 5 and von becomes 20230501.
					if (ss[1].Length == 10 && ss[1].Contains("-")) 
					{
						tt = ss[1].Split('-');
						if (tt.Length > 2)
						{
							Jahr = tt[0];
							AzNr = tt[1].StringToInt();
							von = tt[0] + tt[1] + tt[2];
							if (von.Length != 8)
								von = "";
						}
					}
				}
				else if (ss.Length > 2)
				{
					// For example "2023_05_x" gives year 2023 and number 5; a second part of four
					// characters is read as the year with the number following it.
					if (ss[0].Length == 4 && ss[1].Length == 2)
					{
						Jahr = ss[0];
						AzNr = ss[1].StringToInt();
					}
					else if (ss[1].Length == 4)
					{
						Jahr = ss[1];
						AzNr = ss[2].StringToInt();
					}
					else if (ss[1].Length == 8) {
						// Two eight-digit dates as parts two and three, for example
						// "x_20230301_20230331": von and bis become these dates, the year is 2023
						// and the month 3 becomes the number. A year outside 1980 to 2200 or a
						// month outside 1 to 12 is dropped.
						von = ss[1];
						if (ss[2].Contains("."))
							ss[2] = ss[2].Left(ss[2].IndexOf("."));
						if (ss[2].Length == 8)
							bis = ss[2];
						Jahr = von.Left(4);
						if (Jahr.StringToInt() < 1980 | Jahr.StringToInt() > 2200)
							Jahr = "";
						AzNr = von.Substring(4, 2).StringToInt();
						if (AzNr < 1 | AzNr > 12)
							AzNr = 0;
					}
					else if (ss.Length == 4 && ss[0].Length == 16 && ss[1].Length == 10)
					{

						// ss[1] is a date like "2023-11-10". A day below 15 moves the number to
						// the next month, so November gives 12. For "2023-12-10" the number
						// becomes 1 and the year 2024.
						Jahr = ss[1].Left(4);
						AzNr = ss[1].Substring(5, 2).StringToInt();
						int fw = ss[1].Substring(8, 2).StringToInt();
						if (fw < 15)
						{
							AzNr += 1;
							if (AzNr == 13)
							{
								AzNr = 1;
								Jahr = (Jahr.StringToInt() + 1).ToString();
							}
						}
						if (AzNr < 1 || AzNr > 12)
						{
							AzNr = 0;
						}
					}
					else if (ss.Length == 7 && ss[1] == "BKA" && ss[2].Length == 22)
					{
						// Seven parts with "BKA" second: the 22-character third part is compared
						// with each account's IBAN, and a match stores the statement under that
						// account instead of the active one.
						Log.Add("Suche Konto mit IBAN " + ss[2]);
						foreach (KontoDaten kto in User.Konten.Items) {
							if (kto.IBAN == ss[2]) {
								Log.Add("IBAN gefunden: " + kto.KontoID + " / " + kto.KontoName);
								KontoID = kto.KontoID;
							}
						}

						// The fifth part is used as the number only when it has 2 to 6 characters
						// and reads as a positive number; the sixth part gives the year only when
						// it starts with "20".
						if (ss[4].Length > 1 && ss[4].Length < 7)
						{
							int nu = ss[4].StringToInt();
							if (nu > 0)
							{
								Log.Add("Nummer übernehmen: " + nu);
								AzNr = nu;
							}
						}

						if (ss[5].Length > 4 && ss[5].StartsWith("20"))
						{
							Jahr = ss[5].Substring(0, 4);
							Log.Add("Jahr übernehmen: " + Jahr);
						}
					}
				}

				// The duplicate check runs only for a four-character year and a number from 1 to
				// 9998; other files are always inserted.
				if (Jahr.Length == 4 && AzNr > 0 && AzNr < 9999)
				{
					RecordSet rs = new RecordSet("SELECT * FROM Auszüge WHERE KontoID = " + KontoID + " AND AuszugsNummer = " + AzNr + " AND Jahr = '" + Jahr.Replace("'", "''") + "'", User.Db);
					if (rs.State() == 1) {
						if (!rs.EOF) {
							// An existing record with an empty Auszug column is always removed, a
							// filled one only when overwriting is on. Otherwise bIsIn makes the
							// file be skipped.
							if (string.IsNullOrEmpty(rs.GetValue("Auszug")))
								rs.Delete();
							else if (bOverwrite)
								rs.Delete();
							else
								bIsIn = true;
						}
						rs.Close();
					}
					rs = null;
				}

				if (bOverwrite || !bIsIn)
				{

					// The query on ID 0 opens an empty set for AddNew; the new ID is one above the
					// highest ID in the table.
					RecordSet rs = new RecordSet("SELECT * FROM Auszüge WHERE ID = 0", User.Db);
					rs.AddNew();
					rs.SetLong("ID", clsDb.FindLastID("Auszüge") + 1);
					rs.SetLong("KontoID", KontoID);
					rs.SetLong("Flags", 0);
					rs.SetLong("AuszugsNummer", AzNr);
					rs.SetValue("Jahr", Jahr);
					rs.SetLong("Abholung", 0);
					rs.SetLong("Quittung", 0);
					rs.SetValue("DatumVon", von);
					rs.SetValue("DatumBis", bis);
					rs.SetValue("Erstellart", "manuell hinzugefügt");
					// The format code follows the extension: 3 for PDF, 1 for anything else.
					if (IsPdf(sFile))
						rs.SetLong("Format", 3);
					else
						rs.SetLong("Format", 1);
					rs.SetValue("InfoRechnung", "");
					rs.SetValue("InfoKunde", "");

					sAltFileName = Path.GetFileName(sFile);
					// Stored in the database, the content goes into Auszug. Stored as a file,
					// Auszug holds the path, relative to the statement root when that option is
					// set.
					if (bInDB)
					{
						if (IsPdf(sFile))
							clsAuszug.WritePdfFileToDB(rs, "Auszug", sFile);
						else
							clsAuszug.WriteTextFileToDB(rs, "Auszug", sFile);

						rs.SetLong("InDb", 1);
						rs.SetValue("Auszugname", sAltFileName);
					}
					else
					{
						rs.SetLong("InDb", 0);
						if (User.AuszugRelativ)
							rs.SetValue("Auszug", BralaLia.GetRelativePath(sFile, User.AuszugRootPath));
						else
							rs.SetValue("Auszug", sFile);
						rs.SetValue("Auszugname", sAltFileName);
					}
					rs.Update();
					rs.Close();
					rs = null;
					return true;
				}
			}
			catch (Exception e)
			{
				MessageBox.Show("Fehler beim Anlegen eines Kontoauszugs:" + Environment.NewLine + e.Message, "AddFileAsAuszug");
			}
			// Reached for a skipped duplicate and after an exception, which has already been shown
			// to the user.
			return false;
		}

		/// <summary>
		/// Moves all statements of the active account in one direction after a confirmation. The
		/// count covers only records with a filled Auszug column, and a progress window appears for
		/// more than three.
		/// </summary>
		public static void MoveAllToFromDB(bool bMoveToDB)
		{

			int Anz = 0;
			string sFrom, sQuestion;
			Option.MibelixProgress prg = null;
			int PrgCnt = 0;

			try
			{
				if (bMoveToDB)
				{
					sFrom = "0";
					sQuestion = "die nicht in der Datenbank gespeichert sind, in der Datenbank speichern?";
				}
				else
				{
					sFrom = "1";
					sQuestion = "die in der Datenbank gespeichert sind, als Dateien speichern?";
				}

				// sFrom selects the records stored the opposite way from the target, 0 when moving
				// into the database and 1 when moving out.
				RecordSet rs = new RecordSet("SELECT * FROM Auszüge WHERE  InDB = " + sFrom + " AND KontoID = " + User.AktivKontoId, User.Db);
				if (!rs.EOF)
				{
					while (!rs.EOF)
					{
						if (!string.IsNullOrEmpty(rs.GetValue("Auszug")))
						{
							Anz += 1;
						}
						rs.MoveNext();
					}
					// Rewinds after counting so the second pass starts at the first record again.
					rs.MoveFirst();
					if (Anz > 0)
					{
						if (BralaLia.MsgBox("Möchten Sie die " + Anz + " Auszüge des aktuellen Kontos, " + sQuestion, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
						{
							if (Anz > 3)
							{
								prg = new Option.MibelixProgress();
								prg.Show("Auszüge verschieben", Anz + " Auszüge verschieben", true);
							}
							while (!rs.EOF)
							{
								if (!string.IsNullOrEmpty(rs.GetValue("Auszug")))
								{
									MoveToFromDB(rs, bMoveToDB);
								}
								if (Anz > 3)
								{
									PrgCnt += 1;
									prg.Progress = (double)PrgCnt / (double)Anz * 100;
								}
								rs.MoveNext();
							}
							if (Anz > 3)
							{
								prg.Close();
								prg = null;
							}
						}
					}
					rs.Close();
				}

			}
			catch (Exception e)
			{
				MessageBox.Show("Fehler:" + Environment.NewLine + e.Message, "MoveAllToFromDb");
			}
		}

		/// <summary>
		/// Converts the current record in place and saves it with Update. An unknown extension
		/// shows a message and returns before Update, leaving the record unchanged.
		/// </summary>
		static void MoveToFromDB(RecordSet rs, bool bMoveToDB)
		{
			try
			{
				string sFile;

				if (bMoveToDB)
				{
					// The stored path is resolved against the statement root before the file is
					// read into the record.
					sFile = BralaLia.GetFullPath(User.AuszugRootPath, rs.GetValue("Auszug"));
					if (IsPdf(sFile))
					{
						rs.SetLong("Format", 3);
						clsAuszug.WritePdfFileToDB(rs, "Auszug", sFile);
					}
					else if (sFile.ToUpper().EndsWith(".STA"))
					{
						rs.SetLong("Format", 1);
						clsAuszug.WriteTextFileToDB(rs, "Auszug", sFile);
					}
					else
					{
						BralaLia.MsgBox("Datei hat keine gültige Endung (.pdf / .sta): " + Environment.NewLine + sFile);
						return;
					}
					rs.SetLong("InDb", 1);
					rs.SetValue("Auszugname", Path.GetFileName(sFile));
				}
				else
				{
					// When moving out, the file is written to the configured PDF folder under its
					// stored name, and that concatenated full path replaces the content in Auszug.
					sFile = rs.GetValue("Auszugname");
					string svd = BralaLia.Setting.PdfPath;
					if (IsPdf(sFile))
					{
						clsAuszug.ReadPdfFileFromDB(rs.GetValue("Auszug"), svd + sFile);
					}
					else
					{
						clsAuszug.ReadTextFileFromDB(rs.GetValue("Auszug"), svd + sFile);
					}
					rs.SetValue("Auszug", svd + sFile);
					rs.SetLong("InDb", 0);
				}
				rs.Update();
			}
			catch (Exception e)
			{
				MessageBox.Show("Fehler beim Schreiben/Lesen des Kontoauszugs in die/aus der Datenbank:" + Environment.NewLine + e.Message, "MoveToFromDB");
			}
		}

		/// <summary>
		/// Fills a combo box with current accounts and accounts allowing HKEKA and preselects the
		/// active one. With none, it shows a disabled placeholder entry.
		/// </summary>
		void pKontoAnzeige(ComboBox cboKonto)
		{

			int iStart = 0;

			cboKonto.Items.Clear();
			if (User.Konten.Count > 0) {
				KontoDaten kto;
				for (int j = 0; j < User.Konten.Count; j++) {
					kto = User.Konten.Items[j];
					if (kto.KontoTyp == mibelixKontoTyp.Girokonto || kto.GVErlaubt("HKEKA")) {
						cboKonto.Items.Add(kto);
						if (User.AktivKontoId == kto.KontoID)
							iStart = cboKonto.Items.Count - 1;
					}
				}
			}
			if (cboKonto.Items.Count == 0) {
				cboKonto.Items.Add("Keine Konten vorhanden");
				cboKonto.SelectedIndex = 0;
				cboKonto.IsEnabled = false;
			} else {
				cboKonto.SelectedIndex = iStart;
			}
		}
		#endregion

		/// <summary>
		/// Dock menu keys for the grid: column options, search and CSV export.
		/// </summary>
		void dock_MenuClick(string ItemKey, string MenuKey)
		{
			if (MenuKey == "tabanpassen")
			{
				grdDaten.ZeigeOptions(true, 0);
			}
			else if (MenuKey == "tabsuche")
			{
				grdDaten.Search();
			}
			else if (MenuKey == "tabexport")
			{
				grdDaten.ExportCSV(false);
			}
		}

		static bool IsPdf(string file)
		{
			// Case-insensitive test for the ".pdf" extension, shared by the import, display and
			// move paths.
			return file.ToUpper().EndsWith(".PDF");
		}
	}
	
}
