using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Imaging;

using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Serialize;

namespace Mibelix.Banco.Grids
{
    public partial class MibelixUmsGrid_Detail : MibelixGridBase
    {
        #region Zeilen

        // Helper to get hold of the actual DataGridRow from a DataGrid index
        private DataGridRow GetRowItem(int index)
        {
            // Ohne erzeugte Container (virtualisierte Zeilen) gibt es keine Zeile.
            if (index < 0 || mGrid.ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated)
                return null;
            return mGrid.ItemContainerGenerator.ContainerFromIndex(index) as DataGridRow;
        }

        /// <summary>
        /// Breite der Detailzeilen: die Breite des Grids, ohne die senkrechte Bildlaufleiste, wenn
        /// iAnzahl Zeilen nicht in die sichtbare Höhe (ohne Kopfzeile) passen. 0 Zeilen: volle Breite.
        /// </summary>
        private double GetDetailsWidth(int iAnzahl)
        {
            double dWidth = aGrid.ActualWidth;
            if (double.IsNaN(dWidth) || dWidth < 1)
                dWidth = this.ActualWidth;

            if (iAnzahl * mGrid.MinRowHeight > aGrid.ActualHeight - 30)
                dWidth -= SystemParameters.VerticalScrollBarWidth;

            return dWidth > 0 ? dWidth : 0;
        }

        /// <summary>
        /// Setzt den Anker der Mehrfachauswahl (Umschalt+Klick) auf die ausgewählte Zeile; läuft
        /// einmal über den Timer aus ItemContainerChange.
        /// </summary>
        private void SetSelectionAnchor()
        {
            if (aTimer != null)
                aTimer.Stop();

            if (aGrid.SelectedItem == null || aGrid.Columns.Count == 0)
                return;

            aGrid.CurrentCell = new DataGridCellInfo(aGrid.SelectedItem, aGrid.Columns[0]);
        }

        #endregion

        #region Eventhandler Grid

        private void aGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Während die Auswahl im Code gesetzt wird (Fill, Sortieren) bleibt sie unbeachtet.
            if (!mDoUmsSelChanged)
                return;

            MibelixUmsatz ums = aGrid.SelectedItem as MibelixUmsatz;
            if (ums == null || ums.IsEmpty)
                return;

            foreach (MibelixUmsatz u in _umsaetze)
                u.IsSelected = false;
            foreach (MibelixUmsatz u in aGrid.SelectedItems)
                u.IsSelected = true;

            mRow = aGrid.SelectedIndex;
            mID = ums.ID;
            mKategorie = ums.Kategorie;
            mDetailsclicked = false;

            // Eine neue Zeile beendet eine offene Kategorie-Auswahl der vorherigen Zeile.
            if (spKat.Visibility == Visibility.Visible)
                ResetKategorie(false);

            // Eine im Code (Row) angesprungene neue Buchung gilt als gelesen.
            if (mDoMarkAsRead && ums.IsRead == (int)MibelixEStatic.LeseStatus.neu)
                MarkAsRead(true, false);

            SelectKostenstelle();
            ShowSums();

            if (bUmsShowDetailsPopup && aGrid.SelectedItems.Count == 1)
                ShowExpandableDetails(ums);

            GridClicked?.Invoke(mRow, mID);
        }

        private void aGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Nur ein Doppelklick in eine Zeile (auch in deren Details) öffnet den Umsatz.
            DataGridRow row = ItemsControl.ContainerFromElement(aGrid, e.OriginalSource as DependencyObject) as DataGridRow;
            if (row == null || mbEdit)
                return;

            MibelixUmsatz ums = row.Item as MibelixUmsatz;
            if (ums == null || ums.IsEmpty || ums.IsMerged)
                return;

            mRow = aGrid.Items.IndexOf(ums);
            mID = ums.ID;
            GridDblClicked?.Invoke(mRow, mID);
        }

        /// <summary>
        /// Beginn einer Bearbeitung (Notiz): Spalte, Umsatz und alter Text für aGrid_CellEditEnding.
        /// </summary>
        private void aGrid_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            editColumn = e.Column;
            editUms = (MibelixUmsatz)e.Row.Item;
            editCellInfo = new DataGridCellInfo(e.Row.Item, e.Column);
            mEditTextOld = editUms.Notiz;
            mEditRow = e.Row.GetIndex();
            mEditCol = e.Column.DisplayIndex;
            mbEdit = true;
        }

        /// <summary>
        /// Tasten des Grids: die Strg-Kürzel des Kontextmenüs (ShowPopup) unter denselben
        /// Bedingungen auf Popup_Clicked, Tippen in der Kategoriespalte öffnet die Kategorie-Auswahl.
        /// Hoch/Runter als letzte Taste lässt aGrid_CellEditEnding die Notiz in der neuen Zeile
        /// weiter bearbeiten; während einer Bearbeitung gehören die Tasten dem Textfeld.
        /// </summary>
        private void aGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            mKeyDown = e.Key == Key.Down;
            mKeyUp = e.Key == Key.Up;
            if (mbEdit || e.OriginalSource is TextBox)
                return;
            if (DoPreviewKeyDown(sender, e))
            {
                e.Handled = true;
                return;
            }
            MibelixUmsatz ums = aGrid.SelectedItem as MibelixUmsatz;
            if (ums == null || ums.IsEmpty)
                return;

            bool bEins = !mbArchiv && aGrid.SelectedItems.Count < 2;
            string key = "";
            if (e.KeyboardDevice.IsKeyDown(Key.LeftCtrl) || e.KeyboardDevice.IsKeyDown(Key.RightCtrl))
            {
                int iZiffer;
                switch (e.Key)
                {
                    case Key.Oem7:          // Ä der deutschen Tastatur
                        if (bEins) key = "Details";
                        break;
                    case Key.L:
                        key = "Löschen";
                        break;
                    case Key.Z:
                        if (bEins) key = "zahlung";
                        break;
                    case Key.S:
                        if (!mbArchiv && !bEins && BralaLia.IsAllowed(BralaLia.mibelixFunctions.rauUmsZahlung)) key = "sammelzahlung";
                        break;
                    case Key.G:
                        if (mbUmsReadManual) key = ums.IsRead == (int)MibelixEStatic.LeseStatus.gelesen ? "unread" : "read";
                        break;
                    case Key.W:
                    case Key.E:
                        if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.rauUmsExp)) key = e.Key == Key.W ? "clipboard" : "export";
                        break;
                    default:
                        // Strg+0 ohne Markierung, Strg+n die n-te Farbe wie in AddColorItems.
                        if (!int.TryParse(GetKey(e.Key), out iZiffer))
                            break;
                        if (iZiffer == 0)
                            key = "mark_0";
                        else if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.admExpSetup))
                        {
                            if (iZiffer <= Global.gFarben.Typ(1).Count)
                                key = "mark_" + Global.gFarben.Typ(1).Farbe(iZiffer - 1).Ref.ToString();
                        }
                        else if (iZiffer <= 3)
                            key = "mark_" + (iZiffer + 3).ToString();
                        break;
                }
            }
            else if (!Keyboard.Modifiers.HasFlag(ModifierKeys.Alt) && GetKey(e.Key).Length == 1
                     && aGrid.CurrentColumn != null && aGrid.CurrentColumn.Header != null && aGrid.CurrentColumn.Header.ToString() == "Kategorie"
                     && ums.KatName != "(Splitbuchung)" && aGrid.SelectedItems.Count == 1)
            {
                // Der Buchstabe kommt danach als Texteingabe im Feld der Kategorie-Auswahl an.
                KatZuweisen(false);
                return;
            }
            if (key == "")
                return;
            e.Handled = true;
            Popup_Clicked(key);
        }

        /// <summary>
        /// Klick auf den Kopf der ersten Spalte: klappt die Details aller Zeilen auf bzw. zu.
        /// e ist null, wenn der Aufruf aus dem Code kommt (mehrzeilige Darstellung).
        /// </summary>
        private void ColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            DataGridColumnHeader dch = sender as DataGridColumnHeader;
            if (dch == null || dch.Column != aGrid.Columns[0])
                return;
            if (e != null)
                e.Handled = true;
            if (!mbCanExpand)
                return;

            mColExpanded = !mColExpanded;

            BitmapImage bi = new BitmapImage();
            bi.BeginInit();
            bi.UriSource = mColExpanded ? Global.uriMinus : Global.uriPlus;
            bi.EndInit();
            imgImageCol.Source = bi;

            foreach (MibelixUmsatz ums in _umsaetze)
            {
                if (!ums.CanExpand || ums.IsEmpty)
                    continue;
                ums.IsExpanded = mColExpanded;
                ums.VisIsExpanded = mColExpanded ? Visibility.Visible : Visibility.Collapsed;
                if (mColExpanded)
                    ums.WasExpanded = true;
            }

            if (mColExpanded)
            {
                aGrid.UpdateLayout();
                foreach (MibelixUmsatz ums in _umsaetze)
                {
                    if (ums.IsExpanded && !ums.IsEmpty)
                        SetDetails(ums);
                }
            }
        }

        #endregion

        #region Summen und Optionen

        /// <summary>
        /// Bei mehreren markierten Umsätzen zeigt Exop_Sum deren Einnahmen, Ausgaben und Summe.
        /// </summary>
        private void ShowSums()
        {
            if (Exop_Sum == null)
                return;

            if (aGrid.SelectedItems.Count < 2)
            {
                Exop_Sum.CollapseOptions();
                return;
            }

            double dEin = 0.0, dAus = 0.0;
            foreach (MibelixUmsatz ums in aGrid.SelectedItems)
            {
                if (ums.Betrag < 0)
                    dAus += ums.Betrag;
                else
                    dEin += ums.Betrag;
            }
            Exop_Sum.Update(aGrid.SelectedItems.Count.ToString() + " Umsätze", MibelixProcs.FormatBetragOut(dEin), MibelixProcs.FormatBetragOut(dAus),
                            MibelixProcs.FormatBetragOut(dEin + dAus), new Thickness(0, 0, 30, 0), bExop_SumsMargin, mKontoWaehrung);
            RefreshSums?.Invoke();
        }

        /// <summary>
        /// Knopf der Summenanzeige, oben rechts im Grid (wie Exop_Ums_Details).
        /// </summary>
        private void AddExpandableSum()
        {
            Exop_Sum = new ExpandableSum();
            Exop_Sum.Margin = new Thickness(0, 0, 0, 0);
            Exop_Sum.Height = 30;
            Exop_Sum.Width = 30;
            Exop_Sum.Cursor = System.Windows.Input.Cursors.Hand;
            Exop_Sum.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
            Exop_Sum.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            Exop_Sum.Background = Global.grdCustom.Hintergrund;
        }

        /// <summary>
        /// Öffnet die Spalten- und Optionsauswahl des Umsatz-Grids; bOptions: mit den Optionen
        /// (Menü "layout"), bPayPal: die Spalte Gebühr wird angeboten.
        /// </summary>
        private void ZeigeOptionsUms(bool bOptions, bool bPayPal)
        {
            if (Exop_Ums == null)
                return;

            Exop_Ums.Options = bOptions;
            Exop_Ums.PayPal = bPayPal;
            Exop_Ums.Spalten = lColumns;
            Exop_Ums.GridKey = mKey;
            Exop_Ums.GridWidth = aGrid.ActualWidth;
            Exop_Ums.GridHeight = aGrid.ActualHeight - 30;
            Exop_Ums.ExpandOptions();
        }

        /// <summary>
        /// Überträgt Sichtbarkeit und Reihenfolge aus lColumns auf die Spalten des Grids; bei
        /// bReset auch die (zurückgesetzten) Breiten. Konto regelt danach SetKontoColumnVisibility.
        /// </summary>
        private void ShowUmsColumns(bool bReset)
        {
            if (lColumns == null)
                return;

            foreach (GridColumn gc in lColumns.OrderBy(si => si.Index))
            {
                ColumnFlags cf = new ColumnFlags(gc.Flag);
                DataGridColumn col = null;
                if (gc.Binding == "Flags")
                    col = aGrid.Columns[1];
                else if (gc.Binding == "Expand")
                    continue;
                else
                    col = aGrid.Columns.FirstOrDefault(c => c.Header != null && c.Header.ToString() == gc.Name);
                if (col == null)
                    continue;

                if (gc.Name == "Gebühr")
                    col.Visibility = (mbPayPalKonto && cf.Visible) ? Visibility.Visible : Visibility.Hidden;
                else
                    col.Visibility = cf.Visible ? Visibility.Visible : Visibility.Hidden;

                if (bReset && !double.IsNaN(gc.Width))
                    col.Width = new DataGridLength(gc.Width, gc.WidthUnit);

                if (gc.Index >= 0 && gc.Index < aGrid.Columns.Count)
                    col.DisplayIndex = gc.Index;
            }
            CheckUmsAutoResize();
        }

        #endregion

        #region Lesestatus

        /// <summary>
        /// Setzt den Lesestatus der markierten Umsätze: bRead gelesen, sonst ungelesen.
        /// bUnlesen: auch Umsätze mit LeseStatus "unlesen" (2) ändern, und beim Zurücksetzen
        /// "unlesen" statt "neu" schreiben (Menü "unread", "korrektur"); ohne bUnlesen bleiben
        /// solche Umsätze unverändert.
        /// </summary>
        private void MarkAsRead(bool bRead, bool bUnlesen)
        {
            int iStatus = (int)(bRead ? MibelixEStatic.LeseStatus.gelesen :
                                bUnlesen ? MibelixEStatic.LeseStatus.unlesen : MibelixEStatic.LeseStatus.neu);
            bool bChanged = false;

            mDB.BeginTrans();
            foreach (MibelixUmsatz ums in aGrid.SelectedItems)
            {
                if (ums.IsEmpty || ums.IsMerged || ums.IsRead == iStatus)
                    continue;
                if (ums.IsRead == (int)MibelixEStatic.LeseStatus.unlesen && !bUnlesen)
                    continue;

                // Der Lesestatus steht am Umsatz; Splitteile (UmsZusatz) ändern ihren Ursprungsumsatz.
                using (RecordSet rs = new RecordSet("SELECT * FROM Umsätze WHERE ID = " + (ums.IsZusatz ? ums.UmsID : ums.ID).ToString(), mDB))
                {
                    if (!rs.EOF)
                    {
                        rs.SetLong("LeseStatus", iStatus);
                        rs.Update();
                    }
                }
                ums.IsRead = iStatus;
                bChanged = true;
            }
            mDB.CommitTrans();

            if (bChanged)
                RefreshUnread?.Invoke();
        }

        /// <summary>
        /// Ohne manuelles Lesen gelten alle geladenen Umsätze als gelesen: die Datenbank wird
        /// gleich gesetzt, die Anzeige behält ihren Status, damit die neuen Umsätze dieses Mal
        /// noch hervorgehoben sind.
        /// </summary>
        private void MarkAllAsRead()
        {
            HashSet<int> ids = new HashSet<int>();
            foreach (MibelixUmsatz ums in _umsaetze)
            {
                if (!ums.IsEmpty && !ums.IsMerged && !ums.IsZusatz && ums.IsRead != (int)MibelixEStatic.LeseStatus.gelesen)
                    ids.Add(ums.ID);
            }
            if (ids.Count == 0)
                return;

            string sSQL = "SELECT * FROM Umsätze WHERE LeseStatus <> " + ((int)MibelixEStatic.LeseStatus.gelesen).ToString();
            if (mKontoID > 0)
                sSQL += " AND KontoID = " + mKontoID.ToString();

            bool TransOffen = mDB.BeginTrans();
            try
            {
                using (RecordSet rs = new RecordSet(sSQL, mDB))
                {
                    rs.MoveFirst();
                    while (!rs.EOF)
                    {
                        if (ids.Contains(rs.GetLong("ID")))
                            rs.SetLong("LeseStatus", (int)MibelixEStatic.LeseStatus.gelesen);
                        rs.MoveNext();
                    }
                    rs.Update();
                }
                mDB.CommitTrans();
            }
            catch
            {
                if (TransOffen)
                    mDB.RollbackTrans();
                throw;
            }

            RefreshUnread?.Invoke();
        }

        #endregion

        #region Auswertung und Steuer

        /// <summary>
        /// Nimmt die markierten Umsätze in die Auswertung auf (AuswDatum = Buchungsdatum) oder
        /// nimmt sie heraus (AuswDatum leer).
        /// </summary>
        private void ActivateAuswertung(bool bAktiv)
        {
            mDB.BeginTrans();
            foreach (MibelixUmsatz ums in aGrid.SelectedItems)
            {
                if (ums.IsEmpty || ums.IsMerged)
                    continue;
                using (RecordSet rs = new RecordSet("SELECT * FROM " + (ums.IsZusatz ? "UmsZusatz" : "Umsätze") + " WHERE ID = " + ums.ID.ToString(), mDB))
                {
                    if (!rs.EOF)
                    {
                        rs.SetValue("AuswDatum", bAktiv ? ums.Buchungsdatum : "");
                        rs.Update();
                    }
                }
                ums.IsAuswertung = bAktiv;
            }
            mDB.CommitTrans();
        }

        /// <summary>
        /// Schaltet die Steuer-Markierung (0/1) des ausgewählten Umsatzes um.
        /// </summary>
        private void ToggleSteuer()
        {
            MibelixUmsatz ums = aGrid.SelectedItem as MibelixUmsatz;
            if (ums == null || ums.IsEmpty || ums.IsMerged)
                return;

            int iSteuer = ums.Steuer == 0 ? 1 : 0;
            using (RecordSet rs = new RecordSet("SELECT * FROM Umsätze WHERE ID = " + (ums.IsZusatz ? ums.UmsID : ums.ID).ToString(), mDB))
            {
                if (!rs.EOF)
                {
                    rs.SetLong("Steuer", iSteuer);
                    rs.Update();
                }
            }
            ums.Steuer = iSteuer;
        }

        #endregion

        #region Kategorie-Auswahl

        /// <summary>
        /// Öffnet die Kategorie-Auswahl (spKat) an der Kategoriezelle des ausgewählten Umsatzes;
        /// bPopup: aus dem Kontextmenü, die Zelle wird über die Spalte Kategorie gesucht, sonst
        /// ist es die aktuelle Zelle.
        /// </summary>
        private void ShowKategorie(bool bPopup)
        {
            umsKat = aGrid.SelectedItem as MibelixUmsatz;
            if (umsKat == null || umsKat.IsEmpty)
                return;

            mbEdit = true;
            OldKategorie = umsKat.Kategorie;
            OldKatName = umsKat.KatName;
            OldKatFullName = umsKat.KatFullName;
            mKategorie = umsKat.Kategorie;

            DataGridCell cell = null;
            if (bPopup)
            {
                DataGridColumn colKat = aGrid.Columns.FirstOrDefault(c => c.Header != null && c.Header.ToString() == "Kategorie");
                if (colKat != null)
                    cell = GetCell(aGrid, aGrid.SelectedIndex, aGrid.Columns.IndexOf(colKat));
            }
            else
                cell = DataGridExtensions.GetCurrentDataGridCell(aGrid);
            mDGC = cell;

            // Obere Hälfte: Auswahl unter der Zelle, sonst darüber.
            double dHeight = 300;
            if (cell != null)
            {
                Point p = cell.TranslatePoint(new Point(0, 0), grd);
                if (p.Y < grd.ActualHeight / 2)
                {
                    spKat.VerticalAlignment = VerticalAlignment.Top;
                    spKat.Margin = new Thickness(p.X, p.Y + cell.ActualHeight, 0, 0);
                    dHeight = Math.Min(dHeight, grd.ActualHeight - p.Y - cell.ActualHeight);
                }
                else
                {
                    spKat.VerticalAlignment = VerticalAlignment.Bottom;
                    spKat.Margin = new Thickness(p.X, 0, 0, grd.ActualHeight - p.Y);
                    dHeight = Math.Min(dHeight, p.Y);
                }
            }
            spKat.Height = Math.Max(dHeight, 100);

            FillKostenstellen();
            mKostenstelle = umsKat.Kostenstelle;
            SelectKostenstelle();

            sKategorie = "";
            bFoundKat = true;
            txtKat.Text = umsKat.IsSplit ? "" : umsKat.KatName;
            if (umsKat.Kategorie != 0)
                grdKat.SelectKategorie(umsKat.Kategorie);

            spKat.Visibility = Visibility.Visible;
            txtKat.Focus();
            txtKat.SelectAll();
        }

        /// <summary>
        /// Schließt die Kategorie-Auswahl; bFocus: danach bekommt das Grid den Fokus (Abbruch mit
        /// Escape oder "nicht anlegen").
        /// </summary>
        private void ResetKategorie(bool bFocus)
        {
            spKat.Visibility = Visibility.Collapsed;
            txtKat.Text = "";
            sKategorie = "";
            bFoundKat = true;
            mbEdit = false;

            if (bFocus)
                aGrid.Focus();
        }

        #endregion
    }
}
