/*
 * Shows the user's categories in a tree grid and, for the selected category, the rules stored in
 * the Regeln table, and lets the user create, edit, move, deactivate and delete both. The current
 * category is kept in mSelKat, which grid clicks set. Most actions write straight to the database
 * through RecordSet or User.Db.Execute and then call RefreshKats, which reloads User.Kategorien,
 * rebuilds the grid and reselects a category by ID. A filter mode swaps the toolbar and turns the
 * grid into a flat, multi-select list of User.Kategorien.KatFilter, and mFilterAktiv sends
 * deletion down the multi-row path while it is active. Long deletions hide the grid behind a
 * progress text box that is repainted after each message.
 */
using Mibelix.Banco.Db;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Option;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Mibelix.Banco.Controls;

namespace Mibelix.Banco.Exe.Forms
{
	/// <summary>
	/// Interaktionslogik für frmKategorien.xaml
	/// </summary>
	public partial class frmKategorien : MibelixFormBase
	{
		/// <summary>
		/// When true, the next category clicked in the grid becomes the new parent of mSelKat
		/// instead of the new selection; RefreshKats, MoveTo and Escape clear it.
		/// </summary>
		private bool MoveModus = false;
		/// <summary>
		/// zeigeFilter sets this and ClearFilter clears it; while it is true, Loeschen deletes the
		/// grid's selected rows instead of mSelKat.
		/// </summary>
		private bool mFilterAktiv = false;
		/// <summary>
		/// The category that the rules pane and most actions work on; it stays null until a
		/// category is clicked or reselected by RefreshKats.
		/// </summary>
		private KategorieDaten? mSelKat = null;

		public frmKategorien()
		{
			InitializeComponent();

			// The import is offered only for an empty list and runs before the grid below is
			// initialised from User.Kategorien.
			if (User.Kategorien.Count == 0)
			{
				if (BralaLia.MsgBox("Es sind keine Kategorien vorhanden. Möchten Sie die Standard-Kategorien und Regeln verwenden?", System.Windows.MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
				{
					clsRegeln.ImportRegelnStd(false);
				}
			}
			this.imgFilter.Source = (ImageSource)Global.Images.IconByName("filter").Image;
			this.imgSuche.Source = (ImageSource)Global.Images.IconByName("suchen").Image;
			this.imgClear.Source = (ImageSource)Global.Images.IconByName("close").Image;

			this.dock.Init(spDock, spHeader);

			// This first fill passes the negated flag as the third argument, while RefreshKats
			// always passes true.
			grdKat.Init(User.Kategorien, MibelixGridBase.eKategorieModus.nurKategorien, !BralaLia.Flag.KategorienZugeklapptOeffnen);
			grdKat.AllowDragDrop = true;

			mFilterAktiv = false;
			// The form starts in normal mode: full toolbar, no selection and rule buttons
			// disabled.
			InitToolbar(false);
			KeineMarkierung();
		}

		#region Toolbar
		/// <summary>
		/// The keys come from InitToolbar; "filter" and "inaktiv" exist only on the filter-mode
		/// toolbar, and the popup buttons are handled by tbUnten_Popup.
		/// </summary>
		private void tbUnten_Click(string key)
		{
			switch (key)
			{
				case "delete":
					Loeschen();
					break;
				case "edit":
					DoEdit();
					break;
				case "filter":
					ClearFilter();
					break;
				case "inaktiv":
					SetzeInaktiv();
					break;
				case "close":
					this.Close();
					break;
			}
		}

		/// <summary>
		/// Rebuilds the bottom toolbar from scratch; filter=true gives the multi-selection actions
		/// for a filtered list, and false gives the normal set with the "_Neu" and "_Mehr ..."
		/// popups.
		/// </summary>
		private void InitToolbar(bool filter)
		{
			this.tbUnten.Clear();
			if (filter)
			{
				tbUnten.Add("_Inaktiv setzen", "inaktiv", "edit");
				tbUnten.Add("_Löschen", "delete");
				tbUnten.Add("_Filter entfernen", "filter", "suche");
				tbUnten.Add("Schließen", "close", "cancel");
			}
			else
			{
				tbUnten.AddPopup("_Neu", "kat_neu");
				tbUnten.Add("_Ändern", "edit");
				tbUnten.Add("_Löschen", "delete");
				tbUnten.AddPopup("_Mehr ...", "zusatz", "Klicken Sie hier für weitere Funktionen...");
				tbUnten.Add("Schließen", "close", "cancel");
			}
			this.tbUnten.Refresh();
		}
		#endregion

		/// <summary>
		/// Puts the titles and rule buttons back into the no-selection state; mSelKat itself is
		/// left unchanged.
		/// </summary>
		private void KeineMarkierung()
		{
			this.dock.ItemByKey("grid").Title = "Alle Kategorien (" + User.Kategorien.TotalCount.ToString() + ")";
			this.dock.ItemByKey("regeln").Title = "Markieren Sie eine Kategorie, um die zugehörigen Regeln anzuzeigen";
			this.btnRegelAnw.IsEnabled = false;
			this.btnRegelDel.IsEnabled = false;
			this.btnRegelEdit.IsEnabled = false;
		}

		/// <summary>
		/// Only a dialog that reports Result causes a reload, and that reload reselects the edited
		/// category by its ID.
		/// </summary>
		private void DoEdit()
		{
			if (mSelKat is object)
			{
				frmKatEdit oFrm = new frmKatEdit();
				oFrm.EditModus = true;
				oFrm.Kat = (KategorieDaten)mSelKat;
				oFrm.Owner = this;
				oFrm.ShowDialog();
				if (oFrm.Result)
				{
					RefreshKats(oFrm.Kat.ID);
				}
			}
		}

		/// <summary>
		/// Reloads the categories from User.Db and rebuilds the tree grid. If ID still exists, that
		/// category becomes mSelKat again and its rules are shown; for 0 or a deleted ID nothing is
		/// selected, and mSelKat keeps its previous value.
		/// </summary>
		private void RefreshKats(int ID)
		{
			MoveModus = false;
			User.Kategorien.Fill(User.Db);
			this.KeineMarkierung();
			this.grdKat.Init(User.Kategorien, MibelixGridBase.eKategorieModus.nurKategorien, true);
			KategorieDaten oKat = User.Kategorien.ItemById(ID);

			if (oKat is object)
			{
				this.grdKat.SelectKategorie(oKat.ID);
				mSelKat = oKat;
				this.zeigeRegeln();
			}
			else
			{
				this.dock.ItemByKey("regeln").Title = "Markieren Sie eine Kategorie, um die zugehörigen Regeln anzuzeigen";
			}
		}

		/// <summary>
		/// Fills the rules grid with the Regeln rows of mSelKat, ordered by Nr. Each row stores the
		/// rule ID as row data, which editing, deleting and applying read back. When the category
		/// has no rules, the grid is hidden and tbRegeln is shown instead.
		/// </summary>
		private void zeigeRegeln()
		{
			int i = 0;

			if (mSelKat is object)
			{
				this.grdRegeln.Clear();
				this.grdRegeln.Init(MibelixGridBase.eModus.nurRegeln);
				// Rows is then grown by one for each record read in the loop below.
				this.grdRegeln.Rows = 1;

				this.dock.ItemByKey("regeln").Title = "Regeln für Kategorie " + mSelKat.Name;

				RecordSet rs = new RecordSet("SELECT * FROM Regeln WHERE KatID = " + mSelKat.ID.ToString() + " ORDER BY Nr", User.Db);
				if (rs.State() == 1)
				{
					rs.MoveFirst();
					if (rs.EOF)
					{
						this.tbRegeln.Visibility = Visibility.Visible;
						this.grdRegeln.Visibility = Visibility.Hidden;
						this.btnRegelAnw.IsEnabled = false;
					}
					else
					{
						this.btnRegelAnw.IsEnabled = true;
						this.tbRegeln.Visibility = Visibility.Hidden;

						while (!rs.EOF)
						{
							this.grdRegeln.Rows = i + 1;
							string strTmp = Mibelix.Banco.Exe.clsRegeln.RegelText(rs.GetValue("Regel"));

							// KontoID 0 means the rule applies to every account; a non-zero ID
							// that User.Konten cannot resolve is shown as an inactive account.
							if (rs.GetLong("KontoID") == 0)
							{
								this.grdRegeln.SetText(i, 0, "(alle)");
							}
							else
							{
								KontoDaten? oKto = User.Konten.ItemByID(rs.GetLong("KontoID"));
								if (oKto is null)
								{
									this.grdRegeln.SetText(i, 0, "(Konto inaktiv)");
								}
								else
								{
									this.grdRegeln.SetText(i, 0, oKto.KontoName);
								}
							}
							this.grdRegeln.SetText(i, 1, strTmp);
							// The label depends on whether Stand is above zero; zeigeFilter splits
							// categories on Stand in a similar way.
							if (rs.GetLong("Stand") > 0)
								this.grdRegeln.SetText(i, 2, "MIBELIX");
							else
								this.grdRegeln.SetText(i, 2, "eigene");
							this.grdRegeln.SetRowData(i, rs.GetLong("ID"));
							i += 1;
							rs.MoveNext();
						}
						this.grdRegeln.Visibility = Visibility.Visible;
						this.grdRegeln.SetItemSource(false);
					}
				}
			}
			// The grid was just rebuilt, so edit and delete stay disabled until
			// grdRegeln_GridClicked sees a selection.
			this.btnRegelEdit.IsEnabled = false;
			this.btnRegelDel.IsEnabled = false;
		}

		/// <summary>
		/// In filter mode this deletes the marked rows; otherwise it deletes mSelKat with its whole
		/// subtree after a confirmation whose wording depends on whether children exist.
		/// </summary>
		private void Loeschen()
		{
			if (mFilterAktiv)
			{
				LoescheFilterKat();
			}
			else if (mSelKat is object)
			{
				string strTmp = "Möchten Sie die Kategorie \"" + mSelKat.Name + "\"";
				if (mSelKat.Childs.Count > 0)
					strTmp += " mit ALLEN Unterkategorien und zugeordneten Regeln wirklich löschen?";
				else
					strTmp += " und alle zugeordnete Regeln wirklich löschen?";

				if (BralaLia.MsgBox(strTmp, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
				{
					StartProgress();
					DeleteKatWithSub(mSelKat);

					int intTmp = 0;
					// The category to reselect is read from the old grid before RefreshKats
					// rebuilds it: the row above the current one, or row 1 when row 0 was current.
					// For example, deleting the category in row 3 reselects the one that was in
					// row 2.
					if (this.grdKat.Row > 0)
					{
						intTmp = this.grdKat.GetRowData(this.grdKat.Row - 1);
					}
					else if (this.grdKat.Rows > 1)
					{
						intTmp = this.grdKat.GetRowData(1);
					}
					ShowProgress("Kategorien aktualisieren");
					RefreshKats(intTmp);
					EndProgress();
				}
			}
		}

		private void LoescheFilterKat()
		{
			// SelectedRows supplies category IDs here, not row positions.
			if (this.grdKat.SelectedRows.Count > 0)
			{
				if (MessageBox.Show("Möchten Sie die markierten Kategorien löschen?" + Environment.NewLine + "Dies kann nicht rückgängig gemacht werden.", "Löschen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
				{
					for (int i = 0; i < this.grdKat.SelectedRows.Count; i++)
					{
						int intTmp = this.grdKat.SelectedRows[i];
						// Each selected category is removed together with its rules,
						// sub-categories and booking assignments.
						KategorieDaten? oKatDel = User.Kategorien.ItemById(intTmp);
						// An ID that User.Kategorien cannot resolve loses only its Kategorien row,
						// because no child list is available for it.
						if (oKatDel is object)
							DeleteKatWithSub(oKatDel);
						else
							User.Db.Execute("DELETE FROM Kategorien WHERE ID = " + intTmp.ToString());
						// The break right after Remove ends the enumeration before the changed
						// collection is read any further.
						foreach (KategorieDaten oKat2 in User.Kategorien.KatFilter) // Zur Sicherheit aus der Liste löschen
						{
							if (oKat2.ID == intTmp)
							{
								User.Kategorien.KatFilter.Remove(oKat2);
								break;
							}
						}
					}
					this.zeigeFilter();
				}
			}
		}

		/// <summary>
		/// Writes the Aktiv column of each marked row through one RecordSet over the whole table,
		/// positioned per ID with Find. The in-memory object is updated as well, so zeigeFilter
		/// shows the change without a reload.
		/// </summary>
		private void SetzeInaktiv()
		{
			if (this.grdKat.SelectedRows.Count > 0)
			{
				if (MessageBox.Show("Möchten Sie die markierten Kategorien inaktiv setzen?", "Inaktiv", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
				{
					RecordSet rs = new RecordSet("SELECT * FROM Kategorien", User.Db);

					for (int i = 0; i < this.grdKat.SelectedRows.Count; i++)
					{
						int intTmp = this.grdKat.SelectedRows[i];
						rs.Find("ID", intTmp.ToString());
						rs.SetLong("Aktiv", 1);
						KategorieDaten? oKat2 = User.Kategorien.ItemById(intTmp);
						if (oKat2 is object)
						{
							oKat2.Aktiv = false;
						}
					}
					// All the changes are written back with a single Update after the loop.
					rs.Update();
					rs.Close();
					this.zeigeFilter();
				}
			}
		}

		/// <summary>
		/// Recursive, parent first: the bookings are detached, then the category's rules and row
		/// are deleted, then each child goes through the same steps. The children come from the
		/// in-memory Childs list, so they are still found after the parent row is gone.
		/// </summary>
		private void DeleteKatWithSub(KategorieDaten kat)
		{
			this.ResetKatUms(kat);

			ShowProgress("Regeln für Kategorie löschen " + kat.Name);
			// Only rules of type KAT are removed; rules of other types that carry this KatID stay
			// in the table.
			User.Db.Execute("DELETE FROM Regeln WHERE Typ = " + (int)Mibelix.Banco.Exe.clsRegeln.enTyp.KAT + " AND KatID = " + kat.ID.ToString());
			User.Db.Execute("DELETE FROM Kategorien WHERE ID = " + kat.ID.ToString());
			foreach (KategorieDaten oKat2 in kat.Childs)
			{
				DeleteKatWithSub(oKat2);
			}
		}

		/// <summary>
		/// Differs from NeueSubKat only in passing null as Kat instead of the selected category.
		/// </summary>
		private void NeueKat()
		{
			frmKatEdit oFrm = new frmKatEdit();
			oFrm.Kat = null;
			oFrm.EditModus = false;
			oFrm.Owner = this;
			oFrm.ShowDialog();
			if (oFrm.Result)
			{
				RefreshKats(oFrm.Kat.ID);
			}
		}

		private void NeueSubKat()
		{
			if (mSelKat is null)
			{
				BralaLia.MsgBox("Bitte wählen Sie eine Kategorie aus.");
				return;
			}

			frmKatEdit oFrm = new frmKatEdit();
			oFrm.Kat = mSelKat;
			oFrm.EditModus = false;
			oFrm.Owner = this;
			oFrm.ShowDialog();

			if (oFrm.Result)
				RefreshKats(oFrm.Kat.ID);
		}

		/// <summary>
		/// Shared dispatcher for the toolbar popups and the grid context menu. The keys match those
		/// added by zeigePopup and tbUnten_Popup, and "regeln" redraws the rules pane after
		/// ShowRegelWindow returns.
		/// </summary>
		public void PopupClick(string Key)
		{
			switch (Key)
			{
				case "neu_kat":
					this.NeueKat();
					break;
				case "neu_sub":
					this.NeueSubKat();
					break;
				case "delete":
					Loeschen();
					break;
				case "delAll":
					DeleteAll();
					break;
				case "delUnused":
					break;
				case "edit":
					DoEdit();
					break;
				case "export":
					clsRegeln.ExportRegeln();
					break;
				case "regeln":
					Mibelix.Banco.Exe.clsForms.ShowRegelWindow();
					zeigeRegeln();
					break;
				case "ToMain":
					this.ToMain();
					break;
				case "up":
					this.MoveUp();
					break;
				case "move":
					this.MoveStart();
					break;
			}
		}

		/// <summary>
		/// Detaches every booking-related row from kat. In Umsätze, income rows (Einnahme = 1) get
		/// 0 and all others get -1, the same split DeleteAll uses. UmsZusatz and Bestand rows get
		/// 0. Each table is edited row by row and written back with one Update.
		/// </summary>
		private void ResetKatUms(KategorieDaten kat)
		{
			ShowProgress("Zuordnungen für Kategorie löschen " + kat.Name);
			RecordSet rs = new RecordSet("SELECT * FROM Umsätze WHERE Kategorie = " + kat.ID.ToString(), User.Db);
			// EOF and BOF both being set marks an empty result, which is skipped.
			if (!(rs.EOF & rs.BOF))
			{
				rs.MoveFirst();
				while (!rs.EOF)
				{
					if (rs.GetLong("Einnahme") == 1)
						rs.SetLong("Kategorie", 0);
					else
						rs.SetLong("Kategorie", -1);
					rs.MoveNext();
				}
				rs.Update();
			}
			rs.Close();
			rs = new RecordSet("SELECT * FROM UmsZusatz WHERE Kategorie = " + kat.ID.ToString(), User.Db);
			if (!(rs.EOF & rs.BOF))
			{
				rs.MoveFirst();
				while (!rs.EOF)
				{
					rs.SetLong("Kategorie", 0);
					rs.MoveNext();
				}
				rs.Update();
			}
			rs.Close();
			rs = new RecordSet("SELECT * FROM Bestand WHERE Kategorie = " + kat.ID.ToString(), User.Db);
			if (!(rs.EOF & rs.BOF))
			{
				rs.MoveFirst();
				while (!rs.EOF)
				{
					rs.SetLong("Kategorie", 0);
					rs.MoveNext();
				}
				rs.Update();
			}
			rs.Close();
		}

		/// <summary>
		/// Returns false only when no category is selected. Once the dialog has been shown it
		/// returns true whatever the user did there, so callers always redraw the rules.
		/// </summary>
		private bool RegelAssistent(bool NeueRegel, RecordSet? rsRegel)
		{
			if (mSelKat is null)
			{
				MessageBox.Show("Bitte wählen Sie eine Kategorie für die Sie eine Regel anlegen oder bearbeiten möchten.", "Regel", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				return false;
			}
			else
			{
				int katNr = 0;
				frmRegelEdit frm = new frmRegelEdit(katNr, rsRegel, !NeueRegel, mSelKat.ID);
				frm.ShowDialog();
				return true;
			}
		}

		/// <summary>
		/// With bMehr true (the toolbar's "Mehr" button) the new, edit and delete entries are left
		/// out, since the toolbar already has them. Converting a category to a top-level one or
		/// moving it up appears only for subcategories (ParentID != 0), and moving needs a
		/// selection.
		/// </summary>
		private void zeigePopup(bool bMehr, MibelixContextMenu menu)
		{
			if (bMehr == false)
			{
				menu.AddMenu("Neue Hauptkategorie", "neu_kat");
				menu.AddMenu("Neue Unterkategorie", "neu_sub");
				menu.AddSeparator();
				menu.AddMenu("Kategorie ändern", "edit");
				menu.AddSeparator();
				menu.AddMenu("Kategorie löschen", "delete");
			}
			menu.AddMenu("Alle Kategorien löschen", "delAll");
			if (mSelKat is object)
			{
				if (mSelKat.ParentID != 0)
				{
					menu.AddSeparator();
					menu.AddMenu("In Hauptkategorie umwandeln", "ToMain");
					menu.AddMenu("Eine Ebene höher verschieben", "up");
				}
				menu.AddSeparator();
				menu.AddMenu("Kategorie verschieben", "move");
			}
			menu.AddSeparator();
			menu.AddMenu("Regeln und Kategorien exportieren", "export");
			menu.AddSeparator();
			menu.AddMenu("Regeln verwalten", "regeln");
		}

		/// <summary>
		/// Both prompts default to No. After both are confirmed, every category and every KAT rule
		/// is deleted, and the category references in Umsätze, UmsZusatz, Bestand and Aufträge are
		/// reset before the grid is reloaded empty.
		/// </summary>
		private void DeleteAll()
		{
			if (BralaLia.MsgBox("Möchten Sie alle Kategorien und alle zugehörigen Regeln löschen?", "Alles löschen", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
			{
				if (BralaLia.MsgBox("ACHTUNG: Das Löschen von allen Kategorien kann nicht rückgängig gemacht werden! Möchten Sie wirklich alle Kategorien und Kategorie-Regeln löschen?", "Alles lösche", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
				{
					StartProgress();
					ShowProgress("Lösche Kategorien");
					User.Db.Execute("DELETE FROM Kategorien");
					ShowProgress("Lösche Regeln");
					User.Db.Execute("DELETE FROM Regeln WHERE Typ = " + (int)Mibelix.Banco.Exe.clsRegeln.enTyp.KAT);

					int intTmp = 0;
					RecordSet rs = new RecordSet("SELECT * FROM Umsätze", User.Db);
					if (rs.State() == 1)
					{
						ShowProgress("Kategorien in allen Umsätzen löschen");
						ShowProgress("Insgesamt " + rs.RecordCount.ToString() + " Umsätze");
						rs.MoveFirst();
						while (!rs.EOF)
						{
							if (rs.GetLong("Einnahme") == 1)
								rs.SetLong("Kategorie", 0);
							else
								rs.SetLong("Kategorie", -1);
							// The zrs rows receive the value just set on rs (0 or -1), so the
							// additional entries match their booking.
							if ((rs.GetLong("EditStatus") & (int)Mibelix.Banco.Procs.MibelixProcs.editStatus.kategorie) == (int)Mibelix.Banco.Procs.MibelixProcs.editStatus.kategorie)
							{
								// Es gibt mindestens einen Buchungszusatz, die Kategorie des Zusatzes muss ebenfalls entfernt werden
								RecordSet zrs = new RecordSet("SELECT * FROM UmsZusatz WHERE BuchungsID = '" + Convert.ToString(rs.GetValue("BuchungsID") ?? "").Replace("'", "''") + "'", User.Db);
								zrs.MoveFirst();
								while (!zrs.EOF)
								{
									zrs.SetLong("Kategorie", rs.GetLong("Kategorie"));
									zrs.Update();
									zrs.MoveNext();
								}
								zrs.Close();
							}
							rs.MoveNext();
							intTmp += 1;
							// Progress is reported every 100 rows, for example at 100 and 200 of
							// 350; the rows themselves are written in the single Update after the
							// loop, hence the wait message before it.
							if ((intTmp % 100) == 0)
							{
								ShowProgress(intTmp.ToString() + " von " + rs.RecordCount.ToString() + " Umsätzen");
							}
						}
						ShowProgress("Änderungen in Datenbank übernehmen - bitte warten...");
						rs.Update();
						rs.Close();
					}

					ShowProgress("Kategorien bei Umsatzvorschau und Terminaufträgen entfernen");
					RecordSet zrs2 = new RecordSet("SELECT * FROM Bestand", User.Db);
					if (!(zrs2.EOF & zrs2.BOF))
					{
						zrs2.MoveFirst();
						while (!zrs2.EOF)
						{
							zrs2.SetLong("Kategorie", 0);
							zrs2.MoveNext();
						}
						zrs2.Update();
					}
					zrs2.Close();
					ShowProgress("Kategorien bei offenen und gesendeten Aufträgen entfernen");
					zrs2 = new RecordSet("SELECT * FROM Aufträge", User.Db);
					if (!(zrs2.EOF & zrs2.BOF))
					{
						zrs2.MoveFirst();
						while (!zrs2.EOF)
						{
							zrs2.SetLong("KategorieID", 0);
							zrs2.MoveNext();
						}
						zrs2.Update();
					}
					zrs2.Close();
					EndProgress();
					RefreshKats(0);
				}
			}
		}

		/// <summary>
		/// Only positive rule IDs open the editor, and the record is loaded first, so a rule that
		/// no longer exists is ignored.
		/// </summary>
		private void EditRegel(int RegelID)
		{
			if (RegelID > 0)
			{
				RecordSet rsTmp = new RecordSet("SELECT * FROM Regeln WHERE ID = " + RegelID.ToString(), User.Db);
				rsTmp.MoveFirst();
				if (!rsTmp.EOF)
				{
					if (RegelAssistent(false, rsTmp))
						this.zeigeRegeln();
				}
			}
		}
		#region Event-Handler
		/// <summary>
		/// "kat_neu" offers only the two new-category entries; every other popup key gets the
		/// reduced menu from zeigePopup.
		/// </summary>
		private void tbUnten_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent)
		{
			MibelixContextMenu menu = new MibelixContextMenu(clickEvent);
			if (key == "kat_neu")
			{
				menu.AddMenu("Neue Hauptkategorie", "neu_kat");
				menu.AddMenu("Neue Unterkategorie", "neu_sub");
			}
			else
			{
				zeigePopup(true, menu);
			}
			tbUnten.SetContextMenu(menu.GetContextMenu);
		}

		private void tbUnten_PopupClick(string key)
		{
			PopupClick(key);
		}

		/// <summary>
		/// Turns the selected category into a top-level one by setting Parent to 0; a category that
		/// already has Parent 0 is left alone and not reloaded.
		/// </summary>
		private void ToMain()
		{
			if (mSelKat is object)
			{
				RecordSet rsTmp = OpenKatRs(mSelKat.ID);
				if (rsTmp.GetLong("Parent") != 0)
				{
					rsTmp.SetLong("Parent", 0);
					rsTmp.Update();
					rsTmp.Close();
					this.RefreshKats(mSelKat.ID);
				}
			}
		}

		/// <summary>
		/// The new parent is the grandparent. For example, with C under B under A, C moves under A;
		/// if B is top-level, C gets Parent 0 and becomes top-level. Nothing happens when the
		/// parent is not in User.Kategorien.
		/// </summary>
		private void MoveUp()
		{
			if (mSelKat is object)
			{
				int intParent = mSelKat.ParentID;
				if (intParent != 0)
				{
					KategorieDaten? oKat = User.Kategorien.ItemById(intParent);
					if (oKat is object)
					{
						intParent = oKat.ParentID;
						RecordSet rsTmp = OpenKatRs(mSelKat.ID);
						rsTmp.SetLong("Parent", intParent);
						rsTmp.Update();
						rsTmp.Close();
						this.RefreshKats(mSelKat.ID);
					}
				}
			}
		}

		/// <summary>
		/// Only arms move mode; the move itself happens on the next grid click, through
		/// grdKat_GridClicked and MoveTo.
		/// </summary>
		private void MoveStart()
		{
			if (mSelKat is object)
			{
				MessageBox.Show("Klicken Sie als nächstes die neue Über-Kagegorie für die Kategorie '" + mSelKat.Name + "' an." + Environment.NewLine + "Abbrechen mit ESC oder anklicken der gleichen Kategorie.", "Kategorie verschieben");
				MoveModus = true;
			}
		}

		/// <summary>
		/// Used by both the click-to-move mode and drag and drop. Choosing the same category ends
		/// move mode without a change. Moves where one category lies on the other's ancestor chain
		/// are refused, because such a move would create a cycle or change nothing.
		/// </summary>
		private void MoveTo(KategorieDaten fromKat, KategorieDaten toKat)
		{
			if (toKat is object && fromKat is object)
			{
				int intFrom = fromKat.ID;
				int intTo = toKat.ID;
				if (intFrom != intTo)
				{
					if (IsInPath(intFrom, toKat.ID))
					{
						MessageBox.Show("Sie können die Kategorie nicht innerhalb des gleichen Kategorie-Zweigs verschieben.", "Verschieben");
						return;
					}

					if (MessageBox.Show("Möchten Sie die Kategorie '" + fromKat.Name + "' in die Kategorie '" + toKat.Name + "' verschieben?", "Verschieben", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
					{
						RecordSet tmpRs = OpenKatRs(intFrom);
						tmpRs.SetLong("Parent", intTo);
						tmpRs.Update();
						tmpRs.Close();
						this.RefreshKats(intFrom);
					}
				}
			}
			this.MoveModus = false;
		}

		/// <summary>
		/// True when either ID lies on the ancestor chain of the other, with each chain including
		/// the category itself. For example, with A &gt; B &gt; C, IsInPath(A.ID, C.ID) walks C, B,
		/// A and finds A.
		/// </summary>
		private bool IsInPath(int ID1, int ID2)
		{
			KategorieDaten? oKat = User.Kategorien.ItemById(ID2);
			if (IsIDInKatPath(ID1, oKat))
			{
				return true;
			}
			oKat = User.Kategorien.ItemById(ID1);
			return IsIDInKatPath(ID2, oKat);
		}

		/// <summary>
		/// Walks up through ParentID until the ID is found, a root (ParentID 0) is reached, or a
		/// parent is missing from User.Kategorien, which ends the loop with null.
		/// </summary>
		private bool IsIDInKatPath(int ID, KategorieDaten oKat)
		{
			while (oKat is object)
			{
				if (ID == oKat.ID)
				{
					return true;
				}
				if (oKat.ParentID == 0)
				{
					return false;
				}
				oKat = User.Kategorien.ItemById(oKat.ParentID);
			}
			return false;
		}

		/// <summary>
		/// Callers change Parent on the returned single-row recordset, then call Update and Close
		/// themselves.
		/// </summary>
		private RecordSet OpenKatRs(int KatID)
		{
			return new RecordSet("SELECT * FROM Kategorien WHERE ID = " + KatID.ToString(), User.Db);
		}

		private void btnRegelNeu_Click(object sender, RoutedEventArgs e)
		{
			if (RegelAssistent(true, null))
				zeigeRegeln();
		}

		private void btnRegelEdit_Click(object sender, RoutedEventArgs e)
		{
			int intTmp = this.grdRegeln.GetRowData(this.grdRegeln.Row);
			if (intTmp > 0)
				EditRegel(intTmp);
		}

		/// <summary>
		/// SelectedRows supplies rule IDs; only positive ones are deleted, and the prompt names the
		/// count when more than one is marked.
		/// </summary>
		private void btnRegelDel_Click(object sender, RoutedEventArgs e)
		{

			string strTmp = "Möchten Sie die markierte Regel löschen?";
			if (this.grdRegeln.SelectedRows.Count > 1)
				strTmp = "Möchten Sie die markierten " + this.grdRegeln.SelectedRows.Count.ToString() + " Regeln löschen?";

			if (BralaLia.MsgBox(strTmp, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
			{
				for (int i = 0; i < this.grdRegeln.SelectedRows.Count; i++)
				{
					int intTmp = this.grdRegeln.SelectedRows[i];
					if (intTmp > 0)
					{
						User.Db.Execute("DELETE FROM Regeln WHERE ID = " + intTmp.ToString());
					}
				}
				this.zeigeRegeln();
			}
		}

		/// <summary>
		/// Passes the ID of every rule row, not just the marked ones, to frmRegeln.RegelnAnwenden
		/// and reports its return value as the number of bookings assigned.
		/// </summary>
		private void btnRegelAnw_Click(object sender, RoutedEventArgs e)
		{
			if (BralaLia.MsgBox("Möchten Sie alle Regeln dieser Kategorie auf alle Umsätze ohne Kategorie anwenden?", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
			{
				int[] aRegelIDs = new int[this.grdRegeln.Rows];
				int i = 0;
				while (i < this.grdRegeln.Rows)
				{
					aRegelIDs[i] = this.grdRegeln.GetRowData(i);
					i += 1;
				}

				i = frmRegeln.RegelnAnwenden(aRegelIDs);
				if (i > 0)
					BralaLia.MsgBox("Die Kategorie wurde " + i.ToString() + " Umsätzen zugewiesen");
				else
					BralaLia.MsgBox("Die Kategorie wurde keinen Umsätzen zugewiesen");
			}
		}

		/// <summary>
		/// Escape first cancels an armed move and marks the key handled; only when no move is
		/// pending does it close the form. Delete takes the same path as the toolbar, including the
		/// multi-row delete in filter mode.
		/// </summary>
		private void Window_KeyDown(object sender, KeyEventArgs e)
		{
			if (Keyboard.Modifiers == ModifierKeys.Control)
			{
				switch (e.Key)
				{
					case Key.A:
						this.DoEdit();
						break;
					case Key.L:
						this.Loeschen();
						break;
					case Key.N:
						this.NeueKat();
						break;
					case Key.S:
						this.Close();
						break;
					case Key.U:
						this.NeueSubKat();
						break;
				}
			}
			else if (e.Key == Key.Escape)
			{
				if (MoveModus)
				{
					MoveModus = false;
					e.Handled = true;
				}
				else
				{
					this.Close();
				}
			}
			else if (e.Key == Key.Delete)
			{
				this.Loeschen();
			}
		}

		private void grdRegeln_GridDblClicked(int Row, int ID)
		{
			int intTmp = this.grdRegeln.GetRowData(Row);
			if (intTmp > 0)
				EditRegel(intTmp);
		}

		/// <summary>
		/// ID is the clicked row's category ID; in move mode it picks the new parent for mSelKat
		/// instead of changing the selection.
		/// </summary>
		private void grdKat_GridClicked(int Row, int ID)
		{
			KategorieDaten? oKat = User.Kategorien.ItemById(ID);
			if (oKat is object)
			{
				if (MoveModus)
				{
					MoveTo(mSelKat, oKat);
				}
				else
				{
					mSelKat = oKat;
					this.zeigeRegeln();
				}
			}
		}

		/// <summary>
		/// Editing needs exactly one marked rule, while deleting works for one or more.
		/// </summary>
		private void grdRegeln_GridClicked(int Row, int ID)
		{
			if (this.grdRegeln.SelectedRows.Count == 1)
			{
				this.btnRegelEdit.IsEnabled = true;
				this.btnRegelDel.IsEnabled = true;
			}
			else if (this.grdRegeln.SelectedRows.Count > 1)
			{
				this.btnRegelEdit.IsEnabled = false;
				this.btnRegelDel.IsEnabled = true;
			}
			else
			{
				this.btnRegelEdit.IsEnabled = false;
				this.btnRegelDel.IsEnabled = false;
			}
		}

		private void GrdKat_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent)
		{
			// A right-click (key "") selects its row; outside move mode the menu then acts on that category.
			if (key == "" && !MoveModus) grdKat_GridClicked(grdKat.Row, grdKat.mID);
			MibelixContextMenu menu = new MibelixContextMenu(clickEvent);
			zeigePopup(false, menu);
			this.grdKat.CtxMenu = menu.GetContextMenu;
		}

		private void GrdKat_PopupClick(string key)
		{
			PopupClick(key);
		}

		/// <summary>
		/// While a progress run is active, the category grid is hidden and the text box shows the
		/// accumulated messages; EndProgress swaps them back.
		/// </summary>
		private void StartProgress()
		{
			this.txtProgress.Text = "";
			this.grdKat.Visibility = Visibility.Hidden;
			this.txtProgress.Visibility = Visibility.Visible;
		}

		private void EndProgress()
		{
			this.grdKat.Visibility = Visibility.Visible;
			this.txtProgress.Visibility = Visibility.Hidden;
		}

		/// <summary>
		/// Invoking an empty delegate synchronously at Render priority lets the dispatcher handle
		/// pending rendering first, so the text appears during long loops on the UI thread.
		/// </summary>
		private void ShowProgress(string text)
		{
			this.txtProgress.AppendText(text + Environment.NewLine);
			this.txtProgress.ScrollToEnd();
			this.txtProgress.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, EmptyDelegate);
		}

		private static Action EmptyDelegate = delegate
		{
		};

		/// <summary>
		/// The dragged category becomes a child of the drop target; MoveTo ignores the call if
		/// either lookup returns null.
		/// </summary>
		private void grdKat_AfterDragDrop(int RowDrag, int RowDrop, int IDDrag, int IDDrop)
		{
			KategorieDaten oKatDrag = User.Kategorien.ItemById(IDDrag);
			KategorieDaten oKatDrop = User.Kategorien.ItemById(IDDrop);
			this.MoveTo(oKatDrag, oKatDrop);
		}

		private void imgSucheClear_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
		}


		/// <summary>
		/// When the dialog is accepted, a filter is built from the dialog's static values, applied
		/// to User.Kategorien and shown. Otherwise, if the dialog asked for the usage search,
		/// SucheKatInUms runs with the chosen month count.
		/// </summary>
		private void imgFilter_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			frmKategorieFilter oFrm = new frmKategorieFilter();
			oFrm.ShowDialog();
			if (oFrm.Result)
			{
				MibelixKatFilter oFilter = new MibelixKatFilter();
				oFilter.EinAus = (MibelixKatFilter.eEinAus)frmKategorieFilter.EinAus;
				oFilter.NurAktive = frmKategorieFilter.Aktiv;
				oFilter.ZuletztMonate = frmKategorieFilter.Zuletzt;
				oFilter.SuchText = frmKategorieFilter.SuchText;
				User.Kategorien.Filter(oFilter);
				this.zeigeFilter();
			}
			else if (oFrm.SucheKatInUms == true)
			{
				SucheKatInUms(oFrm.SucheMonate);
			}
		}

		/// <summary>
		/// Switches to filter mode: filter toolbar, a flat grid of KatFilter with category IDs as
		/// row data, and extended selection so several rows can be deleted or set inactive at once.
		/// </summary>
		private void zeigeFilter()
		{
			InitToolbar(true);
			this.mFilterAktiv = true;
			this.grdKat.Clear();
			this.grdKat.Init(MibelixGridBase.eModus.FilterKat);
			this.grdKat.Rows = User.Kategorien.KatFilter.Count;
			for (int i = 0; i < User.Kategorien.KatFilter.Count; i++)
			{
				KategorieDaten oKat = User.Kategorien.KatFilter[i];
				this.grdKat.SetText(i, 0, oKat.Name);
				string strTmp;
				if (oKat.Einnahme)
					strTmp = "Einnahme";
				else
					strTmp = "Ausgabe";
				this.grdKat.SetText(i, 1, strTmp);
				if (oKat.Stand == 0)
					strTmp = "eigene";
				else
					strTmp = "MIBELIX";
				this.grdKat.SetText(i, 2, strTmp);
				this.grdKat.SetText(i, 3, oKat.Zuletzt);
				this.grdKat.SetText(i, 4, oKat.Aktiv);
				this.grdKat.SetRowData(i, oKat.ID);
			}
			this.grdKat.SetItemSource(false);
			this.grdKat.SelectionMode = System.Windows.Controls.DataGridSelectionMode.Extended;
			this.dock.ItemByKey("grid").Title = "Gefilterte Kategorien (" + User.Kategorien.KatFilter.Count.ToString() + ")";
		}

		private void Dock_MenuClick(string ItemKey, string MenuKey)
		{
			if (MenuKey == "tabanpassen")
			{
				this.grdKat.ZeigeOptions(true);
			}
			else if (MenuKey == "tabsuche")
			{
				this.grdKat.Search();
			}
			else if (MenuKey == "tabexport")
			{
				// The grid mode is set to FilterKat before the CSV export.
				this.grdKat.Modus = MibelixGridBase.eModus.FilterKat;
				this.grdKat.ExportCSV(false);
			}
		}

		private void imgSuche_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			this.grdKat.Search();
		}

		private void imgClear_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			this.ClearFilter();
		}

		/// <summary>
		/// Restores the normal toolbar and the full tree; passing 0 to RefreshKats leaves nothing
		/// selected.
		/// </summary>
		private void ClearFilter()
		{
			InitToolbar(false);
			RefreshKats(0);
			mFilterAktiv = false;
		}

		/// <summary>
		/// Flags as HasBeenUsed each category referenced by a booking dated after today minus
		/// monate (formatted by ConvDate2Hbci); with monate = 6, the cutoff is six months ago.
		/// FilterUsedKats then fills KatFilter, and the grid title reports its count as the unused
		/// categories. Progress is shown every 200 rows.
		/// </summary>
		private void SucheKatInUms(int monate)
		{
			int i = 0;
			string strTmp = MibelixProcs.ConvDate2Hbci(DateTime.Today.AddMonths(-monate));
			RecordSet rs = new RecordSet("SELECT Kategorie FROM Umsätze WHERE Kategorie > 0 AND Buchungsdatum > '" + strTmp + "'", User.Db);
			this.StartProgress();
			while (!rs.EOF)
			{
				i += 1;
				if (i % 200 == 0)
				{
					ShowProgress("Durchsuche " + i.ToString() + " von " + rs.RecordCount.ToString() + " Umsätzen");
				}
				KategorieDaten? oKat = User.Kategorien.ItemById(rs.GetLong("Kategorie"));
				if (oKat is object)
				{
					oKat.HasBeenUsed = true;
				}
				rs.MoveNext();
			}
			this.EndProgress();
			User.Kategorien.FilterUsedKats();
			this.zeigeFilter();
			this.dock.ItemByKey("grid").Title = User.Kategorien.KatFilter.Count.ToString() + " Kategorien wurden nicht verwendet";
		}
		#endregion
	}
}
