using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Mibelix.Banco.Serialize;

namespace Mibelix.Banco.Grids
{
    public partial class MibelixGridBase : UserControl
    {
        #region Spalten-Enums
        /// <summary>Ausrichtung einer GridColumn (GridColumn.Align): 0 links, 1 rechts, 2 zentriert.</summary>
        public enum eColAlign
        {
            Left = 0,
            Right = 1,
            Center = 2
        }

        /// <summary>Spaltentyp (GridColumn.Type), Bits wie in ColumnTypes.</summary>
        public enum eColTyp
        {
            String = 0,
            DateTime = 0x01,
            Decimal = 0x02
        }

        /// <summary>Spalten-Flags (GridColumn.Flag), Bits wie in ColumnFlags.</summary>
        public enum eColFlags
        {
            Visible = 0x01
        }
        #endregion

        #region Zellen und Zeilen
        /// <summary>
        /// Liefert die Zelle (row, column) des Grids; nicht erzeugte Zeilen werden dazu in den
        /// sichtbaren Bereich geholt. null, wenn Zeile oder Spalte nicht existiert.
        /// </summary>
        public DataGridCell GetCell(DataGrid grid, int row, int column)
        {
            if (grid == null || row < 0 || row >= grid.Items.Count || column < 0 || column >= grid.Columns.Count)
                return null;

            DataGridRow rowContainer = grid.ItemContainerGenerator.ContainerFromIndex(row) as DataGridRow;
            if (rowContainer == null)
            {
                grid.UpdateLayout();
                grid.ScrollIntoView(grid.Items[row]);
                rowContainer = grid.ItemContainerGenerator.ContainerFromIndex(row) as DataGridRow;
            }
            if (rowContainer == null) return null;

            DataGridCellsPresenter presenter = FindVisualChild2<DataGridCellsPresenter>(rowContainer);
            if (presenter == null)
            {
                rowContainer.ApplyTemplate();
                presenter = FindVisualChild2<DataGridCellsPresenter>(rowContainer);
            }
            if (presenter == null) return null;

            DataGridCell cell = presenter.ItemContainerGenerator.ContainerFromIndex(column) as DataGridCell;
            if (cell == null)
            {
                grid.ScrollIntoView(rowContainer.Item, grid.Columns[column]);
                cell = presenter.ItemContainerGenerator.ContainerFromIndex(column) as DataGridCell;
            }
            return cell;
        }

        /// <summary>
        /// Färbt eine Zeile (z.B. Summenzeilen der Auswertung) ein; bBold setzt sie fett,
        /// bLinie zieht eine Linie über der Zeile.
        /// </summary>
        public void SetRowBackgroundColor(int row, Brush brush, bool bBold = false, bool bLinie = false)
        {
            DataGridRow dgr = mGrid.ItemContainerGenerator.ContainerFromIndex(row) as DataGridRow;
            if (dgr == null) return;
            dgr.Background = brush;
            dgr.FontWeight = bBold ? FontWeights.Bold : FontWeights.Normal;
            if (bLinie)
            {
                dgr.BorderBrush = Global.grdCustom.Tabellenkopflinie ?? Brushes.Black;
                dgr.BorderThickness = new Thickness(0, 1, 0, 0);
            }
            else
                dgr.BorderThickness = new Thickness(0);
        }
        #endregion

        #region Spalten
        /// <summary>
        /// Übernimmt Sichtbarkeit (Flag Visible) und, mit bReorder, die Reihenfolge aus lColumns
        /// in die Spalten des Grids. Die Spalten werden über die Überschrift zugeordnet.
        /// </summary>
        public void ShowColumns(bool bReorder)
        {
            if (lColumns == null || mGrid == null) return;
            foreach (DataGridColumn dgc in mGrid.Columns)
            {
                if (dgc.Header == null) continue;
                foreach (GridColumn gc in lColumns)
                {
                    if (dgc.Header.ToString() != gc.Name) continue;
                    dgc.Visibility = ((gc.Flag & (int)eColFlags.Visible) == (int)eColFlags.Visible) ? Visibility.Visible : Visibility.Collapsed;
                    break;
                }
            }
            if (bReorder) ReorderColumns(lColumns);
        }

        /// <summary>
        /// Legt den Options-Button (Spaltenauswahl) oben rechts im Grid an; der Aufrufer fügt
        /// Exop in sein Grid ein. OK übernimmt die geänderten Spalten.
        /// </summary>
        public void AddExpandableOption()
        {
            Exop = new ExpandableOptions(lColumns, Global.grdCustom);
            Exop.Margin = new Thickness(0, 0, 0, 0);
            Exop.Height = 30;
            Exop.Width = 30;
            Exop.Cursor = Cursors.Hand;
            Exop.HorizontalAlignment = HorizontalAlignment.Right;
            Exop.VerticalAlignment = VerticalAlignment.Top;
            Exop.Background = Global.grdCustom.Hintergrund;
            Exop.BtnOkClicked += OnExopOKClick;
        }

        private void OnExopOKClick(object sender, EventArgs e)
        {
            ShowColumns(true);
            if (GridBaseColumnsChanged != null)
                GridBaseColumnsChanged();
        }
        #endregion

        #region Tastatur
        /// <summary>
        /// Gemeinsame Tasten aller Grids: Strg+C kopiert die markierten Zeilen, Strg+F bzw. F3
        /// öffnen die Suche bzw. suchen weiter, Strg+A markiert alles. true, wenn die Taste
        /// behandelt wurde.
        /// </summary>
        public bool DoPreviewKeyDown(object sender, KeyEventArgs e)
        {
            bool bCtrl = e.KeyboardDevice.IsKeyDown(Key.LeftCtrl) || e.KeyboardDevice.IsKeyDown(Key.RightCtrl);
            if (e.Key == Key.F3)
            {
                if (_frmSuche != null && bSucheOpen) _frmSuche.Weitersuchen();
                else Search();
                return true;
            }
            if (!bCtrl) return false;
            switch (e.Key)
            {
                case Key.C:
                    STRGC("");
                    return true;
                case Key.F:
                    Search();
                    return true;
                case Key.A:
                    if (mGrid != null && mGrid.SelectionMode == DataGridSelectionMode.Extended)
                    {
                        mGrid.SelectAll();
                        return true;
                    }
                    return false;
            }
            return false;
        }

        /// <summary>
        /// Kopiert sText in die Zwischenablage; ist sText leer, die markierten Zeilen (sichtbare
        /// Spalten, durch Tabulator getrennt, eine Zeile je Umsatz/Datensatz).
        /// </summary>
        public void STRGC(string sText)
        {
            try
            {
                if (string.IsNullOrEmpty(sText))
                {
                    StringBuilder sb = new StringBuilder();
                    foreach (object item in mGrid.SelectedItems)
                    {
                        int row = mGrid.Items.IndexOf(item);
                        List<string> cells = new List<string>();
                        foreach (DataGridColumn dgc in mGrid.Columns)
                        {
                            if (dgc.Visibility != Visibility.Visible || dgc.Header == null) continue;
                            cells.Add(GetItemText(item, row, dgc.Header.ToString()));
                        }
                        sb.AppendLine(string.Join("\t", cells));
                    }
                    sText = sb.ToString();
                }
                if (!string.IsNullOrEmpty(sText))
                    Clipboard.SetText(sText);
            }
            catch (Exception e)
            {
                MessageBox.Show(FEHLER + e.Message, "STRGC", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private string GetItemText(object item, int row, string colname)
        {
            DataRowView drv = item as DataRowView;
            if (drv != null)
                return drv.Row.Table.Columns.Contains(colname) ? drv.Row[colname].ToString() : "";
            MibelixUmsatz ums = item as MibelixUmsatz;
            if (ums != null)
                return GetUmsSearchText(row, GetColIndexByName(colname), ums);
            return GetText(row, colname);
        }
        #endregion

        #region Suche
        /// <summary>
        /// Öffnet die Suche (frmSuche) über den sichtbaren Spalten des Grids.
        /// </summary>
        public void Search()
        {
            if (_frmSuche != null && bSucheOpen)
            {
                _frmSuche.Activate();
                return;
            }
            lColumnsSearch = new List<int>();
            if (lColumns != null)
            {
                for (int i = 0; i < lColumns.Count; i++)
                    if ((lColumns[i].Flag & (int)eColFlags.Visible) == (int)eColFlags.Visible) lColumnsSearch.Add(i);
            }
            mSucheRow = 0;
            mSucheCol = 0;
            _frmSuche = new frmSuche(SucheCallback);
            bSucheOpen = true;
            _frmSuche.Show();
        }

        /// <summary>
        /// Rückruf von frmSuche: sucht ab der letzten Fundstelle (oder vom Anfang) zeilenweise
        /// in den Suchspalten, markiert den Treffer und merkt sich die Position.
        /// </summary>
        private bool SucheCallback(bool CaseSensitive, string Text, bool FromStart)
        {
            if (Text == Global.EXIT_SUCHE)
            {
                bSucheOpen = false;
                _frmSuche = null;
                return false;
            }
            if (FromStart)
            {
                mSucheRow = 0;
                mSucheCol = 0;
            }
            StringComparison cmp = CaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            for (int r = mSucheRow; r < mGrid.Items.Count; r++)
            {
                object item = mGrid.Items[r];
                foreach (int c in lColumnsSearch)
                {
                    if (r == mSucheRow && c < mSucheCol) continue;
                    string s;
                    if (item is DataRowView) s = GetSearchText((DataRowView)item, c);
                    else if (item is MibelixUmsatz) s = GetUmsSearchText(r, c, (MibelixUmsatz)item);
                    else if (item is RowDef) s = GetSearchText(((RowDef)item).RowNumber, c);
                    else s = GetSearchText(r, c);
                    if (s != null && s.IndexOf(Text, cmp) >= 0)
                    {
                        mGrid.SelectedItem = item;
                        mGrid.ScrollIntoView(item);
                        mSucheRow = r;
                        mSucheCol = c + 1;
                        return true;
                    }
                }
            }
            mSucheRow = 0;
            mSucheCol = 0;
            return false;
        }
        #endregion
    }

    /// <summary>
    /// Sucht im visuellen Baum den nächsten Vorfahren vom Typ T.
    /// </summary>
    public static class MibelixVisualTree
    {
        public static T TryFindParent<T>(this DependencyObject child) where T : DependencyObject
        {
            DependencyObject parent = child is Visual ? VisualTreeHelper.GetParent(child) : LogicalTreeHelper.GetParent(child);
            while (parent != null)
            {
                T found = parent as T;
                if (found != null) return found;
                parent = parent is Visual ? VisualTreeHelper.GetParent(parent) : LogicalTreeHelper.GetParent(parent);
            }
            return null;
        }
    }
}
