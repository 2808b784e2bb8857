/*
 * Translates events of the inner DataGrid aGrid into this grid's own events, which carry row
 * numbers, column numbers and row IDs. InitEvents wires every handler. Each handler finds the row
 * through the visual parent DataGridRow and the column through its position in aGrid.Columns,
 * fetches the ID with GetRowData, and raises the matching event. Several handlers also store state
 * in fields of the partial class, such as mEditRow, msColSort, mRow and _Resized, for other
 * members to read. Sorting and dragging each span two events: Sorting sets a flag that the next
 * LayoutUpdated consumes, and a mouse press records the start point and row that the mouse-move
 * handler uses.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Serialize;

namespace Mibelix.Banco.Grids
{
    /// <summary>
    /// Die Ereignisse des allgemeinen Grids, die die Seiten und Formulare des Hauptprogramms
    /// abonnieren: Bearbeiten, Sortieren, Spalten verschieben/verbreitern, Kontrollkästchen,
    /// Auswahllisten, Bild-Spalten und Zeilen ziehen (Drag &amp; Drop).
    /// </summary>
    public partial class MibelixDataGrid : MibelixGridBase
    {
        #region Events
        /// <summary>
        /// Text is the cell text before editing for GridBeforeEdit and the committed text for
        /// GridAfterEdit.
        /// </summary>
        public delegate void GridEditEventHandler(int row, int col, string Text);
        public event GridEditEventHandler GridAfterEdit;
        public event GridEditEventHandler GridBeforeEdit;

        /// <summary>
        /// A handler sets Cancel to true to swallow the mouse press (see
        /// aGrid_PreviewMouseLeftButtonDown).
        /// </summary>
        public delegate void PreviewGridClickEventHandler(int Row, int ID, ref bool Cancel);
        public event PreviewGridClickEventHandler PreviewGridClicked;

        public event CheckBoxCheckedEventHandler GridChecked;
        public event ComboBoxSelectionChangedEventHandler CBSelectionChanged;

        public delegate void KategorieChangedEventHandler(int Row, int KatID);
        public event KategorieChangedEventHandler KategorieChanged;

        public delegate void ImageClickedEventHandler(int row, int col, int ID, string action);
        public event ImageClickedEventHandler ImageClicked;

        public delegate void GridSortingEventHandler(int col, string colName, bool Ascending);
        public event GridSortingEventHandler GridSorting;

        public delegate void GridEventHandler();
        public event GridEventHandler GridSorted;
        public event GridEventHandler GridSizeChanged;

        public delegate void ColumnReorderedEventHandler(int col, List<GridColumn> lCs);
        public event ColumnReorderedEventHandler ColumnReordered;

        public delegate void ColumnWidthChangedEventHandler(int col);
        public event ColumnWidthChangedEventHandler ColumnWidthChanged;

        /// <summary>
        /// RowDrag and RowDrop are row numbers; IDDrag and IDDrop are their row IDs, or 0 when
        /// GetRowData fails.
        /// </summary>
        public delegate void AfterDragDropEventHandler(int RowDrag, int RowDrop, int IDDrag, int IDDrop);
        public event AfterDragDropEventHandler AfterDragDrop;
        #endregion

        #region private
        /// <summary>
        /// mDragStart and mDragRow are set on every left press. mDragRow = -1 means no drag may
        /// start. mbSorting is set by Sorting and cleared at the next layout pass.
        /// </summary>
        private Point mDragStart;
        private int mDragRow = -1;
        private bool mbSorting = false;
        /// <summary>
        /// One shared descriptor for ActualWidth lets the width of any column be watched without
        /// subclassing the columns.
        /// </summary>
        private static readonly DependencyPropertyDescriptor dpdWidth =
            DependencyPropertyDescriptor.FromProperty(DataGridColumn.ActualWidthProperty, typeof(DataGridColumn));
        #endregion

        #region Init
        /// <summary>
        /// Verbindet die Ereignisse des inneren DataGrids mit den Ereignissen dieses Grids
        /// (aus dem Konstruktor).
        /// </summary>
        private void InitEvents()
        {
            aGrid.BeginningEdit += aGrid_BeginningEdit;
            aGrid.CellEditEnding += aGrid_CellEditEnding;
            aGrid.Sorting += aGrid_Sorting;
            aGrid.ColumnReordered += aGrid_ColumnReordered;
            aGrid.PreviewMouseLeftButtonDown += aGrid_PreviewMouseLeftButtonDown;
            aGrid.PreviewMouseMove += aGrid_PreviewMouseMove;
            aGrid.Drop += aGrid_Drop;
            aGrid.DragOver += MyRow_DragOver;
            // The Click event bubbles from check boxes inside cells up to the grid, so one handler
            // covers every check box column.
            aGrid.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(aGrid_CheckBoxClick));
            // Passing true for handledEventsToo makes image clicks arrive even when an inner
            // control has already marked the mouse-up as handled.
            aGrid.AddHandler(UIElement.MouseLeftButtonUpEvent, new MouseButtonEventHandler(aGrid_ImageClick), true);
            aGrid.LayoutUpdated += aGrid_LayoutUpdated;
            this.SizeChanged += (s, e) => GridSizeChanged?.Invoke();
            CBBaseSelectionChanged += MibelixDataGrid_CBBaseSelectionChanged;
        }
        #endregion

        #region Hilfen
        /// <summary>Zeilennummer der Zeile unter dem Element (oder -1).</summary>
        private int RowFromElement(DependencyObject dep)
        {
            // IndexFromContainer returns -1 when the row is not a container of aGrid, and the same
            // value is used when no row lies above the element.
            DataGridRow dgr = dep == null ? null : dep.TryFindParent<DataGridRow>();
            if (dgr == null) return -1;
            return aGrid.ItemContainerGenerator.IndexFromContainer(dgr);
        }

        private int IDFromRow(int row)
        {
            // A negative row, or any exception from GetRowData, yields ID 0, so handlers get 0 for
            // rows without data.
            if (row < 0) return 0;
            try { return GetRowData(row); }
            catch { return 0; }
        }

        private int ColIndex(DataGridColumn col)
        {
            // This is the position in the Columns collection, which differs from DisplayIndex once
            // the user has reordered columns.
            return col == null ? -1 : aGrid.Columns.IndexOf(col);
        }
        #endregion

        #region Bearbeiten
        private void aGrid_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            // Row, column and old text are stored in shared fields before GridBeforeEdit fires.
            // When the row or column is negative, the old text is "".
            int row = e.Row.GetIndex();
            int col = ColIndex(e.Column);
            mEditRow = row;
            mEditCol = col;
            mEditTextOld = (row >= 0 && col >= 0) ? GetText(row, col) : "";
            GridBeforeEdit?.Invoke(row, col, mEditTextOld);
        }

        private void aGrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            // A cancelled edit only resets mbEdit. mEditText keeps its previous value and
            // GridAfterEdit is not raised.
            if (e.EditAction != DataGridEditAction.Commit) { mbEdit = false; return; }
            int row = e.Row.GetIndex();
            int col = ColIndex(e.Column);
            TextBox tb = e.EditingElement as TextBox;
            CheckBox cb = e.EditingElement as CheckBox;
            // A text box gives the typed text, a check box gives "True" or "False" through
            // Convert.ToString, and any other editor gives "".
            mEditText = tb != null ? tb.Text : (cb != null ? Convert.ToString(cb.IsChecked == true) : "");
            mbEdit = false;
            GridAfterEdit?.Invoke(row, col, mEditText);
        }
        #endregion

        #region Sortieren / Spalten
        private void aGrid_Sorting(object sender, DataGridSortingEventArgs e)
        {
            string name = e.Column.Header == null ? "" : e.Column.Header.ToString();
            // Die nächste Richtung: ohne bisherige Sortierung oder absteigend wird aufsteigend sortiert.
            bool bAsc = e.Column.SortDirection != System.ComponentModel.ListSortDirection.Ascending;
            msColSort = name;
            mbColSortAsc = bAsc;
            mCol = e.Column;
            // GridSorting fires before the DataGrid applies the sort. mbSorting then asks for
            // GridSorted after the next layout pass.
            GridSorting?.Invoke(ColIndex(e.Column), name, bAsc);
            mbSorting = true;
        }

        /// <summary>Nach dem Sortieren (nächstes Layout) GridSorted melden.</summary>
        private void aGrid_LayoutUpdated(object sender, EventArgs e)
        {
            // LayoutUpdated fires often, so the flag makes sure GridSorted is raised only once per
            // sort.
            if (!mbSorting) return;
            mbSorting = false;
            GridSorted?.Invoke();
        }

        private void aGrid_ColumnReordered(object sender, DataGridColumnEventArgs e)
        {
            // Each GridColumn is matched to a DataGrid column whose header equals its Name, and
            // takes that column's DisplayIndex. GridColumns that match no header keep their old
            // Index.
            if (lColumns != null)
            {
                foreach (GridColumn gc in lColumns)
                {
                    foreach (DataGridColumn dgc in aGrid.Columns)
                    {
                        if (dgc.Header != null && dgc.Header.ToString() == gc.Name) { gc.Index = dgc.DisplayIndex; break; }
                    }
                }
            }
            // The column number passed is the moved column's new display position, not its
            // position in Columns.
            ColumnReordered?.Invoke(e.Column.DisplayIndex, lColumns);
        }

        /// <summary>
        /// Meldet eine vom Benutzer gezogene Spaltenbreite; dazu wird jede Spalte beim Aufbau
        /// überwacht (siehe aGrid_PreviewMouseLeftButtonDown).
        /// </summary>
        private void Column_WidthChanged(object sender, EventArgs e)
        {
            // Width changes while the left button is up, such as those made by layout, are not
            // reported.
            if (Mouse.LeftButton != MouseButtonState.Pressed) return;
            DataGridColumn col = sender as DataGridColumn;
            _Resized = true;
            _ResizedColumnIndex = ColIndex(col);
            _ResizedColumnHeader = col != null && col.Header != null ? col.Header.ToString() : "";
            ColumnWidthChanged?.Invoke(_ResizedColumnIndex);
        }
        #endregion

        #region Klicks
        private void aGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // This runs on every press. Removing before adding keeps exactly one handler per
            // column, and columns added since the last press are watched as well.
            foreach (DataGridColumn col in aGrid.Columns)
            {
                dpdWidth.RemoveValueChanged(col, Column_WidthChanged);
                dpdWidth.AddValueChanged(col, Column_WidthChanged);
            }

            mDragStart = e.GetPosition(null);
            // A press outside any row leaves mDragRow at -1, which blocks dragging, and raises no
            // PreviewGridClicked.
            int row = RowFromElement(e.OriginalSource as DependencyObject);
            mDragRow = row;
            if (row < 0) return;
            bool bCancel = false;
            PreviewGridClicked?.Invoke(row, IDFromRow(row), ref bCancel);
            // Marking the event handled keeps the DataGrid from selecting or editing the row.
            if (bCancel) e.Handled = true;
        }

        private void aGrid_CheckBoxClick(object sender, RoutedEventArgs e)
        {
            CheckBox cb = e.OriginalSource as CheckBox;
            if (cb == null) return;
            DataGridCell cell = cb.TryFindParent<DataGridCell>();
            if (cell == null) return;
            int row = RowFromElement(cell);
            if (row < 0) return;
            int col = ColIndex(cell.Column);
            mRow = row;
            mCHKCol = col;
            bool bChecked = cb.IsChecked == true;
            // SetBool writes the new state into the cell data before GridChecked fires, so
            // handlers already read the updated value.
            SetBool(row, col, bChecked);
            GridChecked?.Invoke(row, col, IDFromRow(row), bChecked);
        }

        /// <summary>Klick auf eine Bild-Spalte: die Aktion ist die Überschrift der Spalte.</summary>
        private void aGrid_ImageClick(object sender, MouseButtonEventArgs e)
        {
            if (!(e.OriginalSource is Image)) return;
            DataGridCell cell = ((DependencyObject)e.OriginalSource).TryFindParent<DataGridCell>();
            if (cell == null || !(cell.Column is DataGridTemplateColumn)) return;
            int row = RowFromElement(cell);
            if (row < 0) return;
            // The header text serves as the action name. Only images inside template columns
            // count.
            string action = cell.Column.Header == null ? "" : cell.Column.Header.ToString();
            ImageClicked?.Invoke(row, ColIndex(cell.Column), IDFromRow(row), action);
        }

        private void MibelixDataGrid_CBBaseSelectionChanged(int row, int col, int ID)
        {
            // The column from the base event is replaced by mCBCol. When that column is named
            // "Kategorie", KategorieChanged is raised as well, with the selected ID as the
            // category ID.
            CBSelectionChanged?.Invoke(row, mCBCol, ID);
            if (GetColNameByIndex(mCBCol) == "Kategorie")
                KategorieChanged?.Invoke(row, ID);
        }
        #endregion

        #region Drag & Drop
        private void aGrid_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // A drag starts only when dragging is allowed, the press landed on a row and the left
            // button is still held.
            if (!AllowDragDrop || mDragRow < 0 || e.LeftButton != MouseButtonState.Pressed) return;
            Vector diff = mDragStart - e.GetPosition(null);
            // Movement below the system minimum in both directions counts as a click, not a drag.
            if (Math.Abs(diff.X) < SystemParameters.MinimumHorizontalDragDistance &&
                Math.Abs(diff.Y) < SystemParameters.MinimumVerticalDragDistance) return;
            mIsDragged = true;
            // DoDragDrop blocks until the drop ends. The payload is the row number as a string,
            // and mIsDragged is true only during the drag. Resetting mDragRow afterwards means the
            // next drag needs a new press.
            DragDrop.DoDragDrop(aGrid, mDragRow.ToString(), DragDropEffects.Move);
            mIsDragged = false;
            mDragRow = -1;
        }

        private void aGrid_Drop(object sender, DragEventArgs e)
        {
            if (!AllowDragDrop || !e.Data.GetDataPresent(DataFormats.StringFormat)) return;
            int rowDrag;
            // A payload that is not an integer string is ignored.
            if (!int.TryParse((string)e.Data.GetData(DataFormats.StringFormat), out rowDrag)) return;
            int rowDrop = RowFromElement(e.OriginalSource as DependencyObject);
            // A drop outside any row, or onto the dragged row itself, raises no event.
            if (rowDrop < 0 || rowDrop == rowDrag) return;
            AfterDragDrop?.Invoke(rowDrag, rowDrop, IDFromRow(rowDrag), IDFromRow(rowDrop));
        }
        #endregion
    }
}
