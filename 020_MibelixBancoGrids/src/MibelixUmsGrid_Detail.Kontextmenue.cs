/*
 * Builds the right-click menu of the transaction detail grid and carries out what the user picks
 * from it. ShowPopup assembles the menu from the current selection, the user's rights,
 * archive/offline/PayPal state and the quick-search text of the current cell. Each entry returns a
 * string key to Popup_Clicked, which either acts here (category, colour marks, read state,
 * deletion, split removal, evaluation flag) or raises PopupClicked with the selected IDs. Category
 * and cost-centre edits write to UmsZusatz for supplementary rows and to Umsätze for the others,
 * then mirror the change into _umsaetzeKomplett. Deletion runs inside one database transaction and
 * afterwards removes the rows from both in-memory lists.
 */
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Serialize;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Mibelix.Banco.Grids
{
    public partial class MibelixUmsGrid_Detail : MibelixGridBase
    {
        /// <summary>
        /// Shows the first selected transaction's cost centre in cboKostenstelle.
        /// mKostenstelleFilled is cleared first, so that setting SelectedIndex/SelectedItem here
        /// does not let cboKostenstelle_SelectionChanged write the value back to the database. If
        /// no combo entry has a matching ID, the combo box and mKostenstelle keep their previous
        /// values.
        /// </summary>
        private void SelectKostenstelle()
        {
            mKostenstelleFilled = false;
            foreach (MibelixUmsatz ums in mGrid.SelectedItems)
            {
                // Cost centre 0 means none is assigned and maps to the first combo entry.
                if (ums.Kostenstelle == 0)
                {
                    cboKostenstelle.SelectedIndex = 0;
                    mKostenstelle = 0;
                }
                else
                {
                    foreach (MibelixKostenstelle kost in cboKostenstelle.Items)
                    {
                        if (kost.ID == ums.Kostenstelle)
                        {
                            cboKostenstelle.SelectedItem = kost;
                            mKostenstelle = ums.Kostenstelle;
                            break;
                        }
                    }
                }
                // Leaves the outer loop after one item, so only the first selected transaction is
                // used.
                break;
            }
            // From here on, user changes in the combo box are saved again.
            mKostenstelleFilled = true;
        }

        /// <summary>
        /// Makes the grid editable and opens the category chooser; bPopup is passed on unchanged to
        /// ShowKategorie.
        /// </summary>
        private void KatZuweisen(bool bPopup = false)
        {
            mbHideKat = false;
            aGrid.IsReadOnly = false;
            ShowKategorie(bPopup);
        }

        /// <summary>
        /// Converts this control's screen position into units divided by Global.dpi. Example:
        /// screen Y 300, dpi 1.5 and MinRowHeight 20 give mTop = 200 - 20 = 180; with ActualHeight
        /// 400, mBottom = 400 + 180 + 20 = 600.
        /// </summary>
        private void GetPosition()
        {
            Point pt = this.PointToScreen(new Point(0, 0));
            mTop = pt.Y / Global.dpi - aGrid.MinRowHeight;
            mLeft = pt.X / Global.dpi;
            mBottom = this.ActualHeight + mTop + aGrid.MinRowHeight;
        }

        /// <summary>
        /// Runs when a category is picked in the category grid. It applies the category to the
        /// whole selection, closes the chooser and returns focus to the grid. The rule assistant is
        /// then raised through PopupClicked only if all three hold: UpdateKategorie reports that
        /// the last selected row had no category before, the UmsRegelAssAuto flag is set, and a
        /// real category (ID other than 0) was picked. mbAutoRegel is true only while that event
        /// runs.
        /// </summary>
        private void grdKat_GridClicked(int Row, int ID)
        {
            mKategorie = ID;
            bool bnew = UpdateKategorie();
            ResetKategorie(false);
            mbHideKat = true;
            aGrid.Focus();
            if (bnew && BralaLia.Flag.UmsRegelAssAuto && ID != 0)
            {
                mbAutoRegel = true;
                PopupClicked?.Invoke("regel_ass", GetSelectedIDs());
            }
            mbAutoRegel = false;
        }

        /// <summary>
        /// Inserts a new row into Kategorien and returns its ID, which is the current maximum ID
        /// plus one (maximum 41 gives 42). If anything throws, the error is shown and the caller's
        /// iKatID is returned instead.
        /// </summary>
        private int SaveKategorie(string sKat, bool bEIn, int iKatID)
        {
            try
            {
                int iNewID;
                iNewID = mDB.GetMax("ID", "Kategorien") + 1;
                // The query filters on ID 0 only to open a recordset over the table's columns,
                // into which AddNew places the new row.
                using (RecordSet RsMibelixA = new RecordSet("Select * from Kategorien where ID = 0", mDB))
                {
                    RsMibelixA.AddNew();
                    RsMibelixA.SetLong("ID", iNewID);
                    RsMibelixA.SetValue("Kategorie", sKat);
                    RsMibelixA.SetBool("Einnahmen", bEIn);
                    RsMibelixA.Update();
                }
                return iNewID;
            }
            catch (Exception e)
            {
                MessageBox.Show(FEHLER + e.ToString(), "Kategorie speichern", MessageBoxButton.OK, MessageBoxImage.Error);
                return iKatID;
            }
        }

        /// <summary>
        /// Writes mKategorie to every selected transaction: to the database, to the display names
        /// and to the complete list. It returns whether the last processed row was uncategorised (0
        /// or -1) before the change.
        /// </summary>
        private bool UpdateKategorie()
        {
            bool bNew = false;
            int iCatID = mKategorie;
            foreach (MibelixUmsatz ums in mGrid.SelectedItems)
            {
                // Clearing the category (0) depends on the amount of each row: negative amounts
                // get -1, all others get 0. Example: Betrag -12.50 gives -1, 30.00 gives 0.
                if (mKategorie == 0)
                {
                    iCatID = ums.Betrag < 0 ? -1 : 0;
                }
                // bNew is overwritten on every pass, so only the last selected row decides the
                // return value.
                bNew = (ums.Kategorie == 0 || ums.Kategorie == -1);
                // Supplementary rows live in UmsZusatz and also appear in a parent's
                // SplitBuchungen. Ordinary rows live in Umsätze and are replaced in
                // _umsaetzeKomplett.
                if (ums.IsZusatz)
                {
                    ums.Kategorie = iCatID;
                    ums.KatName = Global.gKat.NameByID(ums.Kategorie);
                    ums.KatFullName = Global.gKat.FullName(ums.Kategorie);
                    mDB.Execute("Update UmsZusatz set Kategorie = " + iCatID.ToString() + " where ID = " + ums.ID.ToString());
                    UpdateKomplettZusatz(ums);
                }
                else
                {
                    ums.Kategorie = iCatID;
                    ums.KatName = Global.gKat.NameByID(ums.Kategorie);
                    ums.KatFullName = Global.gKat.FullName(ums.Kategorie);
                    mDB.Execute("Update Umsätze set Kategorie = " + iCatID.ToString() + " where ID = " + ums.ID.ToString());
                    UpdateKomplett(ums);
                }
                // Only positive IDs are marked as used; 0 and -1, the values written when
                // clearing, are skipped.
                if (ums.Kategorie > 0)
                    Global.gKat.ItemById(ums.Kategorie).WasUsed = true;
            }
            return bNew;
        }

        /// <summary>
        /// Puts the edited object into _umsaetzeKomplett in place of the entry with the same ID. It
        /// stops at the first match and does nothing if the ID is absent.
        /// </summary>
        private void UpdateKomplett(MibelixUmsatz ums)
        {
            for(int ind = 0; ind < _umsaetzeKomplett.Count; ind++)
            {
                MibelixUmsatz ac = _umsaetzeKomplett[ind];
                if(ac.ID == ums.ID)
                {
                    _umsaetzeKomplett[ind] = ums;
                    break;
                }
            }
        }

        /// <summary>
        /// For split parents only, copies Kategorie and KatName (not KatFullName) onto the split
        /// booking with the same ID. The inner break leaves only that parent's list, so every
        /// parent is still scanned.
        /// </summary>
        private void UpdateKomplettZusatz(MibelixUmsatz ums)
        {
            for(int ind = 0; ind < _umsaetzeKomplett.Count; ind++)
            {
                MibelixUmsatz ac = _umsaetzeKomplett[ind];
                if(ac.IsSplit)
                {
                    for(int s = 0; s < ac.SplitBuchungen.Count; s++)
                    {
                        MibelixSplitBuchung acs = ac.SplitBuchungen[s];
                        if(acs.ID == ums.ID)
                        {
                            acs.Kategorie = ums.Kategorie;
                            acs.KatName = ums.KatName;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Saves the chosen cost centre to every selected row, using UmsZusatz or Umsätze depending
        /// on IsZusatz. It returns at once while SelectKostenstelle is filling the combo box.
        /// </summary>
        private void cboKostenstelle_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!mKostenstelleFilled) return;
            foreach (MibelixUmsatz ums in mGrid.SelectedItems)
            {
                MibelixKostenstelle kost = cboKostenstelle.SelectedItem as MibelixKostenstelle;
                ums.Kostenstelle = kost.ID;
                mKostenstelle = kost.ID;
                if (ums.IsZusatz)
                    mDB.Execute("Update UmsZusatz set Kostenstelle = @p0 where ID = @p1", kost.ID, ums.ID);
                else
                    mDB.Execute("Update Umsätze set Kostenstelle = " + kost.ID.ToString() + " where ID = " + ums.ID.ToString());
            }
        }

        /// <summary>
        /// A click in the note suggestion list copies the note into the current cell when that cell
        /// holds a TextBox, which is the case while it is being edited.
        /// </summary>
        private void lstPopup_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            GridEntry ge = (GridEntry)lstPopup.SelectedItem;
            if (ge != null)
            {
                if (mDGC != null)
                {
                    TextBox tb = mDGC.Content as TextBox;
                    if (tb != null)
                        tb.Text = ge.Notiz;
                }
            }
        }

        /// <summary>
        /// Applies a note picked from the suggestion list, but only while mbDoNotizChange is set.
        /// The note is shown in the cell's TextBlock, and unless editing was cancelled it is saved
        /// for editUms; single quotes are doubled for the SQL literal. Any exception inside is
        /// caught and ignored.
        /// </summary>
        private void lstPopup_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (!mbDoNotizChange) return;
                if (lstPopup.SelectedItem != null)
                {
                    GridEntry ge = (GridEntry)lstPopup.SelectedItem;
                    if (ge != null)
                    {
                        if (mDGC != null)
                        {
                            TextBlock tb = mDGC.Content as TextBlock;
                            if (tb != null)
                                tb.Text = ge.Notiz;
                            if (!mbCancelEdit)
                            {
                                GridEntry umsNotiz = lstPopup.SelectedItem as GridEntry;
                                editUms.Notiz = umsNotiz.Notiz;
                                mDB.Execute("Update Umsätze set Notiz = '" + editUms.Notiz.Replace("'", "''") + "' where ID = " + editUms.ID.ToString());
                                // A new note is added to lNotizen, and the list is rebuilt sorted
                                // by length and then alphabetically. Example: "Miete", "Bus",
                                // "Abo" become "Abo", "Bus", "Miete".
                                if (!lNotizen.Contains(editUms.Notiz))
                                {
                                    lNotizen.Add(editUms.Notiz);
                                    var sorted = lNotizen.OrderBy(x => x.Length).ThenBy(x => x);
                                    lNotizen = new List<string>();
                                    foreach (string s in sorted)
                                    {
                                        lNotizen.Add(s);
                                        ge = new GridEntry(eAutoCompleteModus.Notiz, s);
                                    }
                                }

                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Builds and opens the context menu for the current selection. It does nothing while a
        /// cell is being edited, when nothing is selected, or when the row height is below 5. bMehr
        /// leaves out the delete entry. Items that concern one row appear only when bLockOne is
        /// true.
        /// </summary>
        private void ShowPopup(bool bMehr)
        {
            IInputElement feo = FocusManager.GetFocusedElement(this);
            ShowFocusElement(feo, "Window");
            feo = Keyboard.FocusedElement;
            // When keyboard focus sits on a cell of the first displayed column, focus is moved to
            // the grid itself.
            if (feo.ToString().IndexOf("System.Windows.Controls.DataGridCell") > -1)
            {
                DataGridCell dgc = (DataGridCell)feo;
                int iCol = dgc.Column.DisplayIndex;
                if (iCol == 0)
                {
                    Keyboard.Focus(aGrid);
                    feo = Keyboard.FocusedElement;
                }
            }

            if (mbEdit) return;
            if (aGrid.SelectedItems.Count < 1) return;

            MibelixContextMenu cxm = new MibelixContextMenu(Popup_Clicked);
            bool bLockOne = false;
            bool bLastschrift = false;
            bool bKorrektur = false;
            bool bUmb = false;
            bool bRegelAuth = BralaLia.IsAllowed(BralaLia.mibelixFunctions.rauUmsExp);
            MibelixUmsatz ums = (MibelixUmsatz)aGrid.SelectedItems[0];
            int iCnt = aGrid.SelectedItems.Count;
            if (aGrid.RowHeight < 5)
                return;
            // The quick-search text is taken from the current cell only while msSchnellSuche is
            // empty, so an existing value is kept.
            if (string.IsNullOrEmpty(msSchnellSuche))
            {
                DataGridCell dgc = DataGridExtensions.GetCurrentDataGridCell(mGrid);
                if(dgc != null)
                {
                    // Purpose and category columns use the row's fields; any other column uses the
                    // cell tooltip, or an empty text if there is none.
                    switch (dgc.Column.Header.ToString())
                    {
                        case "Verwendungszweck":
                            msSchnellSucheAlle = ums.Verwendungszweck;
                            break;
                        case "Kategorie":
                            msSchnellSucheAlle = ums.KatName;
                            break;
                        default:
                            if (dgc.ToolTip != null)
                                msSchnellSucheAlle = dgc.ToolTip.ToString();
                            else
                                msSchnellSucheAlle = "";
                            break;
                    }
                    // The menu label uses at most 25 characters, while msSchnellSucheAlle keeps
                    // the full text for the "strgc" copy action. Example: a 40-character purpose
                    // shows 25 characters in the menu, but all 40 are copied.
                    if (msSchnellSucheAlle.Length > 25)
                    {
                        msSchnellSuche = msSchnellSucheAlle.Substring(0, 25);
                    }
                    else
                        msSchnellSuche = msSchnellSucheAlle;
                }
                else
                {
                    msSchnellSucheAlle = "";
                    msSchnellSuche = "";
                }
            }

            // In archive mode bLockOne stays false, so the single-row items are hidden even when
            // only one row is selected.
            if (!mbArchiv)
                bLockOne = aGrid.SelectedItems.Count < 2;
            if (bLockOne)
            {
                bUmb = ums.UmbID > 0;
                // GV codes "005" and "105" switch on the Lastschrift block below.
                bLastschrift = ums.GVCode == "005" || ums.GVCode == "105";
                bKorrektur = ums.IsRead == BanCoKonstanten.UMS_LESESTATUS_KORREKTUR;
            }
            // When bit 1 of the first selected row's Flags is set, "lastmark" is offered;
            // Popup_Clicked handles it with Markieren(0), which sets Flags to 0 on all selected
            // rows.
            if ((ums.Flags & 1) == 1)
            {
                cxm.AddMenu("Markierung der Lastschrift entfernen", "lastmark");
                cxm.AddSeparator();
            }
            if(bKorrektur)
            {
                cxm.AddMenu("Korrekturbuchung als gelesen markieren", "korrektur");
                cxm.AddSeparator();
            }
            // The label is plural when several rows are selected. The submenu gets its colour
            // entries from AddColorItems.
            MenuItem mi = cxm.AddMenu(iCnt > 1 ? "Umsätze markieren" : "Umsatz markieren", "marktop");
            AddColorItems(cxm, mi, bRegelAuth);

            if (bLockOne)
            {
                cxm.AddMenu("Ändern / Details anzeigen", "Details", "Strg+Ä");
                cxm.AddSeparator();
                if (bLastschrift)
                {
                    // bRegelAuth is reused for several unrelated rights; each block sets it again
                    // before use. It is set for direct-debit actions here.
                    bRegelAuth = BralaLia.IsAllowed(BralaLia.mibelixFunctions.feHBCI);
                    // GV code 105 offers only HKDSW. Other codes prefer HKLSW and fall back to
                    // HKDSW. Each entry is added only if Global.BPD.GVs allows that transaction.
                    if (ums.GVCode == "105")
                    {
                        if (Global.BPD.GVs.IsAllowed("HKDSW")) cxm.AddMenu("Lastschrift online widersprechen", "hkdsw", bRegelAuth);
                    }
                    else
                    {
                        if (Global.BPD.GVs.IsAllowed("HKLSW")) cxm.AddMenu("Lastschrift online widersprechen", "hklsw", bRegelAuth);
                        else if (Global.BPD.GVs.IsAllowed("HKDSW")) cxm.AddMenu("Lastschrift online widersprechen", "hkdsw", bRegelAuth);
                    }
                    mi = cxm.AddMenu("als regelmäßige Lastschrift anlegen", "plan", bRegelAuth);
                    AddPlanItems(cxm, mi);
                    cxm.AddMenu("Empfänger legitimieren (nicht mehr markieren)", "legitim", bRegelAuth);
                    cxm.AddSeparator();
                }
                else
                {
                    mi = cxm.AddMenu("als regelmäßige Einnahme/Ausgabe anlegen", "plan", BralaLia.IsAllowed(BralaLia.mibelixFunctions.rauUmsEinPlan));
                    AddPlanItems(cxm, mi);
                    cxm.AddSeparator();
                }

                // From here on, bRegelAuth holds the split right for the split entries.
                bRegelAuth = BralaLia.IsAllowed(BralaLia.mibelixFunctions.rauUmsSplit);
                // EditStatus bit 2 marks a row that is already split, which gets edit, template
                // and delete entries; other rows get split offers instead.
                if ((ums.EditStatus & 2) == 2)
                {
                    cxm.AddMenu("Splitbuchung bearbeiten", "split", bRegelAuth);
                    cxm.AddMenu("Splitbuchung als Vorlage für Regel verwenden", "splitVorlage", bRegelAuth);
                    cxm.AddMenu("Splitbuchungen löschen", "splitdelete", bRegelAuth);
                }
                else
                {
                    cxm.AddMenu("Buchung splitten", "split", bRegelAuth);
                    // Splitting by a collective order needs both the split right and the payment
                    // right.
                    cxm.AddMenu("Buchung anhand Sammelauftrag splitten", "sammelsplit", bRegelAuth && BralaLia.IsAllowed(BralaLia.mibelixFunctions.rauUmsZahlung));
                }
                if(!string.IsNullOrEmpty(msSchnellSuche))
                {
                    cxm.AddSeparator();
                    cxm.AddMenu("Umsätze nach '" + msSchnellSuche + "' suchen", "schnellsuche");
                }
                cxm.AddSeparator();
                // Both labels use the key "dateizu"; only the text depends on whether a file is
                // already linked.
                if (string.IsNullOrEmpty(ums.Datei))
                    cxm.AddMenu("Datei/Dokument zuordnen", "dateizu");
                else
                    cxm.AddMenu("Datei/Dokument öffnen oder bearbeiten", "dateizu");
                cxm.AddSeparator();
                cxm.AddMenu("Inhalt des aktuellen Felds kopieren", "strgc", "Strg+C");
                cxm.AddSeparator();
            }

            if (!bMehr)
            {
                cxm.AddMenu("Löschen (markierte Umsätze)", "Löschen", "Strg+L");
                cxm.AddSeparator();
            }
            if (iCnt == 1)
            {
                // With exactly one row selected, category assignment is disabled for rows shown as
                // "(Splitbuchung)".
                cxm.AddMenu("Kategorie zuweisen", "kat", ums.KatName != "(Splitbuchung)");
            }
            else
            {
                // The split-delete entry is added at most once, as soon as any selected row is
                // split.
                foreach (MibelixUmsatz umsTest in aGrid.SelectedItems)
                {
                    if(umsTest.IsSplit)
                    {
                        cxm.AddMenu("Splitbuchungen löschen (markierte Umsätze)", "splitdelete", bRegelAuth);
                        break;
                    }
                }
                cxm.AddMenu("Kategorie zuweisen", "kat");
            }

            cxm.AddMenu("Regel-Assistent für Kategorie-Zuweisung starten", "regel_ass");
            if (bLockOne)
                cxm.AddMenu("Regel-Assistent für Notiz-Zuweisung starten", "regel_ass_notiz");
            cxm.AddSeparator();

            if (!mbArchiv)
            {
                cxm.AddMenu("Empfänger in Datenbank übernehmen", "Empf");
                cxm.AddSeparator();

                // "Zahlung" is enabled only for a single row. "Sammelzahlung" needs several rows,
                // the payment right and no archive.
                cxm.AddMenu("Zahlung erstellen", "zahlung", bLockOne, "Strg+Z");
                bRegelAuth = BralaLia.IsAllowed(BralaLia.mibelixFunctions.rauUmsZahlung) && !bLockOne && !Archiv;
                cxm.AddMenu("Sammelzahlung(en) erstellen", "sammelzahlung", bRegelAuth, "Strg+S");
                cxm.AddSeparator();

                if (bLockOne)
                {
                    if (bUmb)
                    {
                        cxm.AddMenu("Gegenbuchung anzeigen", "showumb");
                        cxm.AddMenu("Verknüpfung zu Gegenbuchung löschen", "delumbid");
                        cxm.AddMenu("Gegenbuchung löschen", "delumb");
                        cxm.AddSeparator();
                    }
                    else if (!ums.IsSplit)
                    {
                        mi = cxm.AddMenu("Gegenbuchung auf Offline-Konto", "umbtop", BralaLia.IsAllowed(BralaLia.mibelixFunctions.rauUmbuchungErstellen));
                        bool bUmbFound = false;
                        // Lists every offline account except the row's own, under the key
                        // "umb:<KontoID>". The placeholder "umb:0" is not forwarded, because
                        // Popup_Clicked raises the event only for IDs above 0.
                        foreach (KontoDaten kd in mKontoliste)
                        {
                            if (kd.KontoTyp == mibelixKontoTyp.tOfflineKonto && kd.KontoID != ums.KontoID)
                            {
                                bUmbFound = true;
                                cxm.AddMenu(mi, kd.KontoName, "umb:" + kd.KontoID.ToString());
                            }
                        }
                        if (!bUmbFound)
                            cxm.AddMenu(mi, "keine Offline-Konten vorhanden", "umb:0");
                        cxm.AddSeparator();
                    }
                }
            }
            cxm.AddMenu("Alle Umsätze als gelesen markieren", "readall");
            // The manual read/unread entries appear only when mbUmsReadManual is set.
            if (mbUmsReadManual)
            {
                cxm.AddMenu("markierte Umsätze als gelesen markieren", "read", "Strg+G");
                cxm.AddMenu("markierte Umsätze als nicht gelesen markieren", "unread", "Strg+G");
                cxm.AddSeparator();
            }

            bRegelAuth = BralaLia.IsAllowed(BralaLia.mibelixFunctions.rauUmsExp);
            cxm.AddMenu("markierte Umsätze in Zwischenablage kopieren", "clipboard", bRegelAuth, "Strg+W");
            cxm.AddMenu("markierte Umsätze exportieren", "export", bRegelAuth, "Strg+E");

            if (bLockOne)
            {
                cxm.AddSeparator();
                if (ums.IsAuswertung)
                    cxm.AddMenu("markierten Umsatz für die Auswertung deaktivieren", "ausw_d");
                else
                    cxm.AddMenu("markierten Umsatz für die Auswertung aktivieren", "ausw_a");
            }
            else
            {
                cxm.AddSeparator();
                cxm.AddMenu("markierte Umsätze für die Auswertung aktivieren", "ausw_a");
                cxm.AddMenu("markierte Umsätze für die Auswertung deaktivieren", "ausw_d");
            }

            if (mbOfflineKonto)
            {
                cxm.AddSeparator();
                cxm.AddMenu("Anfangssaldo ändern", "saldo");
            }

            cxm.AddSeparator();
            cxm.AddMenu("Drucken", "Drucken");

            // The menu is attached to the grid and opened directly. Before that, the grid is made
            // a focus scope if it is not focused, and then focused.
            aGrid.ContextMenu = cxm.GetContextMenu;
            if (!aGrid.IsFocused)
            {
                FocusManager.SetIsFocusScope(aGrid, true);
            }
            aGrid.Focus();
            bool bFoc = aGrid.IsFocused;
            aGrid.ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// Fills a mark submenu; every entry uses a key "mark_&lt;n&gt;", which Popup_Clicked
        /// passes to Markieren. "mark_0" removes the mark. With the admExpSetup right, the
        /// configured colours of type 1 are listed with shortcuts Strg+1 upwards; otherwise three
        /// fixed colours are listed with refs 4 to 6. Example: a second configured colour with Ref
        /// 7 becomes key "mark_7" with shortcut "Strg+2".
        /// </summary>
        private void AddColorItems(MibelixContextMenu cxm, MenuItem mi, bool bAllowed)
        {
            cxm.AddMenu(mi, "keine Markierung", "mark_0", "Strg+0");
            if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.admExpSetup))
            {
                int f = 0;
                for (f = 0; f < Global.gFarben.Typ(1).Count; f++)
                {
                    clsFarbe farbe = Global.gFarben.Typ(1).Farbe(f);
                    cxm.AddMenu(mi, farbe.Name, "mark_" + farbe.Ref.ToString(), farbe.Color, "Strg+" + (f + 1).ToString());
                }
                // The separator is added only if at least one configured colour was listed.
                if (f > 0)
                    cxm.AddSeparator();
                cxm.AddMenu(mi, "Farben anpassen", "farben");
            }
            else
            {
                cxm.AddMenu(mi, "rote Markierung", "mark_4", 0x3030FF, "Strg+1");
                cxm.AddMenu(mi, "grüne Markierung", "mark_5", 0x24D424, "Strg+2");
                cxm.AddMenu(mi, "gelbe Markierung", "mark_6", 0x40E5FE, "Strg+3");
            }
        }

        /// <summary>
        /// The plan keys carry a two-digit month interval, for example "plan_06" for every sixth
        /// month. Popup_Clicked forwards any "plan_" key unchanged, including "plan_edit", whose
        /// parse simply gives 0.
        /// </summary>
        private void AddPlanItems(MibelixContextMenu cxm, MenuItem mi)
        {
            cxm.AddMenu(mi, "monatlich", "plan_01");
            cxm.AddMenu(mi, "jeden 2. Monat", "plan_02");
            cxm.AddMenu(mi, "jeden 3. Monat", "plan_03");
            cxm.AddMenu(mi, "jeden 6. Monat", "plan_06");
            cxm.AddMenu(mi, "jährlich", "plan_12");
            cxm.AddSeparator(mi);
            cxm.AddMenu(mi, "bearbeiten", "plan_edit");
        }

        /// <summary>
        /// Routes a menu key. Some keys act here; the others set bFire, and the key is then sent
        /// with the selected IDs through PopupClicked. iExport is 2 only while a clipboard or
        /// export event runs and is reset to 0 before and after.
        /// </summary>
        private void Popup_Clicked(string key)
        {
            IInputElement feo = FocusManager.GetFocusedElement(this);
            ShowFocusElement(feo, "Window");
            bool bFire = false;
            iExport = 0;
            if (key == "")
                return;
            switch (key)
            {
                case "clipboard":
                    iExport = 2;
                    bFire = true;
                    break;
                case "Darstellung":
                    ChangeOutlineLevel();
                    break;
                case "delumb":
                    DelUmbuchung();
                    break;
                case "delumbid":
                    DelUmbuchungId();
                    break;
                case "Details":
                    bFire = true;
                    break;
                case "dateizu":
                    bFire = true;
                    break;
                case "Drucken":
                    bFire = true;
                    break;
                case "Empf":
                    bFire = true;
                    break;
                case "export":
                    iExport = 2;
                    bFire = true;
                    break;
                case "farben":
                    bFire = true;
                    break;
                case "Holen":
                    bFire = true;
                    break;
                case "hkdsw":
                    bFire = true;
                    break;
                case "hklsw":
                    bFire = true;
                    break;
                case "Kategorien":
                    bFire = true;
                    break;
                case "kat":
                    KatZuweisen(true);
                    break;
                case "Löschen":
                    // A deletion is forwarded only if Loesche confirmed and completed it.
                    bFire = Loesche();
                    break;
                case "lastmark":
                    Markieren(0);
                    break;
                case "layout":
                    ZeigeOptionsUms(true, mbPayPalKonto);
                    break;
                case "legitim":
                    bFire = true;
                    break;
                case "planedit":
                    bFire = true;
                    break;
                case "saldo":
                    bFire = true;
                    break;
                case "sammelsplit":
                    bFire = true;
                    break;
                case "split":
                    bFire = true;
                    break;
                case "splitVorlage":
                    bFire = true;
                    break;
                case "splitdelete":
                    DeleteSplitbuchungen();
                    break;
                case "showumb":
                    bFire = true;
                    break;
                case "standard":
                    break;
                case "zahlung":
                    bFire = true;
                    break;
                case "sammelzahlung":
                    bFire = true;
                    break;
                case "readall":
                    UmsReadKonto();
                    break;
                case "read":
                    MarkAsRead(true, false);
                    break;
                case "regel_ass":
                    bFire = true;
                    break;
                case "regel_ass_notiz":
                    bFire = true;
                    break;
                case "unread":
                    MarkAsRead(false, true);
                    break;
                case "korrektur":
                    MarkAsRead(true, true);
                    break;
                case "strgc":
                    STRGC(msSchnellSucheAlle);
                    break;
                case "ausw_a":
                    ActivateAuswertung(true);
                    break;
                case "ausw_d":
                    ActivateAuswertung(false);
                    break;
                default:
                    int mark = 0;
                    // "mark_<n>" sets Flags to n on all selected rows; a failed parse leaves n at
                    // 0 and so removes the mark.
                    if (key.IndexOf("mark_") == 0)
                    {
                        Int32.TryParse(key.Substring(5), out mark);
                        Markieren(mark);
                    }
                    else if(key.IndexOf("umb:") == 0)
                    {
                        // Only real account IDs are forwarded; the "umb:0" placeholder ends here.
                        Int32.TryParse(key.Substring(4), out mark);
                        bFire = mark > 0;
                    }
                    else if(key.IndexOf("plan_") == 0)
                    {
                        Int32.TryParse(key.Substring(5), out mark);
                        bFire = true;
                    }
                    else if (key == "schnellsuche")
                    {
                        // The forwarded key carries the truncated search text, for example
                        // "schnellsuche:Miete".
                        key = key + ":" + msSchnellSuche;
                        bFire = true;
                    }
                    break;
            }
            if (bFire)
            {
                PopupClicked?.Invoke(key, GetSelectedIDs());
                // After a deletion on an offline account, the grid is also reloaded.
                if(key == "Löschen" && IsOfflineKonto(mKontoID))
                {
                    Refresh();
                }
            }
            iExport = 0;
        }

        /// <summary>
        /// Opens the print dialog with the current columns and selected row. When the user
        /// confirms, the orientation goes back through Hochformat, and the column choice is stored
        /// in the user's serialized grid settings at mTableInd; the method then returns true.
        /// Cancelling or an exception returns false and leaves Hochformat unchanged.
        /// </summary>
        public override bool ZeigeDruckOptions(ref bool Hochformat)
        {
            try
            {
                frmDruck frmD = new frmDruck(Hochformat, lColumns, mGrid.ActualWidth);
                frmD.IsUms = true;
                frmD.IsPayPal = mbPayPalKonto;
                frmD.IsKontoVisible = visKontoColumnVisibility == Visibility.Visible;
                frmD.Umsatz = aGrid.SelectedItem as MibelixUmsatz;
                frmD.ShowDialog();
                if (frmD.DialogResult.Value)
                {
                    Hochformat = frmD.Hochformat;
                    lColumns = frmD.Spalten;
                    mGridTable.Columns = lColumns;
                    Serialiser.CurUser.Grid.Tables[mTableInd] = mGridTable;
                    return true;
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString(), "Umsätze: ZeigeDruckOptions: Catch", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            return false;
        }
        /// <summary>
        /// Collects the IDs of the selected rows in the order of SelectedItems; the result is empty
        /// when nothing is selected.
        /// </summary>
        private List<int> GetSelectedIDs()
        {
            List<int> lSel = new List<int>();
            foreach (MibelixUmsatz ums in aGrid.SelectedItems)
            {
                lSel.Add(ums.ID);
            }
            return lSel;
        }
        /// <summary>
        /// Without an active search, the row is looked up in the recordset mRS, which is left
        /// positioned on the match. With a search, _umsaetze is scanned linearly.
        /// </summary>
        private bool SucheUmsatz(int ID)
        {
            if (!mbSuche)
            {
                mRS.MoveFirst();
                mRS.Find("ID", ID.ToString());
                return !mRS.EOF;
            }
            else
            {
                foreach (MibelixUmsatz ums in _umsaetze)
                {
                    if (ums.ID == ID)
                        return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Overwrites the whole Flags value on each selected row, so earlier bits are lost. It also
        /// recomputes the tooltip and writes every update inside one transaction.
        /// </summary>
        private void Markieren(int key)
        {
            mDB.BeginTrans();
            foreach (MibelixUmsatz ums in aGrid.SelectedItems)
            {
                ums.Flags = key;
                ums.FlagToolTip = GetFlagToolTip(key, ums.Datei);
                mDB.Execute("Update Umsätze set Flags = " + key.ToString() + " where ID = " + ums.ID.ToString());
            }
            mDB.CommitTrans();
        }

        /// <summary>
        /// Asks for confirmation (the default is No) and then deletes all selected rows in one
        /// transaction. It returns true only when the deletion completed.
        /// </summary>
        public bool Loesche()
        {
            bool TransOffen = false;
            try
            {
                int iCnt = aGrid.SelectedItems.Count;
                Int32 iCntDel;
                if (iCnt < 1)
                    return false;
                MibelixProgress p = null;
                int iN = 0;
                int iPB = 1;

                string sWas = iCnt > 1 ? "die " + iCnt.ToString() + " markierten Umsätze" : "den markierten Umsatz";
                MessageBoxResult mbr = MessageBox.Show("Möchten Sie " + sWas + " löschen?", "Löschen", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                if (mbr == MessageBoxResult.Yes)
                {
                    // A progress window appears above 10 rows and is updated every iPB rows.
                    // Example: 250 rows give iPB 10, so updates come at 10, 20, and so on; 30 rows
                    // give iPB 2.
                    if (iCnt > 10)
                    {
                        if (iCnt > 1000)
                            iPB = 100;
                        else if (iCnt > 100)
                            iPB = 10;
                        else if (iCnt > 50)
                            iPB = 5;
                        else if (iCnt > 20)
                            iPB = 2;
                        p = new MibelixProgress();
                        p.Show("Löschen", "Löschen von " + iCnt.ToString() + " Umsätzen", false);
                    }
                    // TransOffen records whether BeginTrans opened a transaction, so the catch
                    // rolls back only in that case.
                    TransOffen = mDB.BeginTrans();

                    // The rows are only collected in the loop and removed from the lists after the
                    // commit, so the lists do not change while SelectedItems is being enumerated.
                    List<MibelixUmsatz> ld = new List<MibelixUmsatz>();
                    foreach (MibelixUmsatz ums in aGrid.SelectedItems)
                    {
                        LoescheUmsZeile(ums);
                        ld.Add(ums);
                        iN++;
                        if (iN % iPB == 0)
                        {
                            if (p != null)
                            {
                                p.Show("Löschen", "Löschen " + iN.ToString() + " von " + iCnt.ToString() + " Umsätzen", false);
                                // The percentage uses integer division before the conversion: 10
                                // of 250 gives 1000 / 250 = 4.
                                p.Progress = (Double)((iN * 100) / iCnt);
                            }
                        }
                    }

                    mDB.CommitTrans();
                    TransOffen = false;
                    if (p != null)
                        p.Close();
                    foreach(MibelixUmsatz ums in ld)
                    {
                        _umsaetzeKomplett.Remove(ums);
                        _umsaetze.Remove(ums);
                    }
                    iCntDel = ld.Count;
                    RefreshUnread?.Invoke();
                    Mouse.OverrideCursor = null;
                    aGrid.Focus();
                    mRow = aGrid.SelectedIndex;
                    return true;
                }
                return false;

            }
            catch (Exception e)
            {
                if (TransOffen)
                    mDB.RollbackTrans();
                MessageBox.Show(FEHLER + e.ToString(), "Umsatz löschen", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            return false;
        }


        /// <summary>
        /// Deletes one row and the data that belongs to it. Errors are shown here and not rethrown,
        /// so Loesche goes on with the next row.
        /// </summary>
        private void LoescheUmsZeile(MibelixUmsatz ums)
        {

            try
            {
                // A nonzero EditStatus means there are supplementary rows; they are matched by
                // KontoID and BuchungsID, with a null BuchungsID treated as empty and quotes
                // doubled.
                if (ums.EditStatus != 0)
                {
                    mDB.Execute("DELETE FROM UmsZusatz WHERE KontoID = " + ums.KontoID.ToString() + " AND BuchungsID = '" + (ums.BuchungsID ?? "").Replace("'", "''") + "'");
                }
                // Clears UmbID on the linked counter-booking, so it no longer points to the row
                // being deleted.
                if (ums.UmbID != 0)
                {
                    RecordSet umRs = new RecordSet("SELECT * FROM Umsätze WHERE ID = " + ums.UmbID.ToString(), mDB);
                    umRs.MoveFirst();
                    while (!umRs.EOF)
                    {
                        umRs.SetLong("UmbID", 0);
                        umRs.Update();
                        umRs.MoveNext();
                    }
                }
                mDB.Execute("DELETE FROM Umsätze WHERE ID = " + ums.ID.ToString());
                // For PayPal accounts with mPayPalShort set, it also deletes the rows of the same
                // account whose AuftID is the negative ID of this row; ID 512 matches AuftID -512.
                if (mbPayPalKonto && mPayPalShort)
                {
                    mDB.Execute("DELETE FROM Umsätze WHERE KontoID = " + ums.KontoID.ToString() + " AND AuftID = -" + ums.ID.ToString());
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(FEHLER + e.ToString(), "Umsatzzeile löschen", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Acts as a click on the first column's header.
        /// </summary>
        private void ChangeOutlineLevel()
        {
            ColumnHeader_Click(GetColumnHeaderFromColumn(aGrid, aGrid.Columns[0].Header), null);
        }

        private void Export(bool bClipboard)
        {
            List<MibelixUmsatz> lSelected = new List<MibelixUmsatz>();
            lSelected = GetSortedUms(false);
        }
    }
}
