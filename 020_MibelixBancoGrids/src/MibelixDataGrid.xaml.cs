/*
 * Shows a configurable table grid whose columns come either from the user's saved grid settings
 * for a mode or from the columns of a given DataTable. Both Init overloads reset the shared row,
 * bold and outline state and create an empty string-typed mTable, with one column per GridColumn
 * plus a trailing RowData column. SetColumns builds the WPF columns, and the base class fills rows
 * into mTable. Mouse, key and container-generator events are turned into GridClicked,
 * GridDblClicked, Popup and GridLoaded, using the row index and the ID that GetRowData reads for
 * that row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Serialize;

namespace Mibelix.Banco.Grids
{
    /// <summary>
    /// Das allgemeine Tabellen-Grid (Aufträge, Depot, Planung, Empfänger, ...). Init(eModus)
    /// lädt die Spalten des Modus aus den Grid-Einstellungen des Benutzers (LoadColumns) und
    /// legt die DataTable an, die SetText/SetRowData/SetItemSource der Basisklasse füllen.
    /// </summary>
    public partial class MibelixDataGrid : MibelixGridBase
    {
        #region Events
        public delegate void GridClickEventHandler(int Row, int ID);
        public event GridClickEventHandler GridClicked;

        public delegate void GridDoubleClickEventHandler(int Row, int ID);
        public event GridDoubleClickEventHandler GridDblClicked;

        public delegate void GridLoadedEventHandler();
        public event GridLoadedEventHandler GridLoaded;

        public delegate void PopupDel(string key, MibelixContextMenu.PopupClickEvent clickEvent);
        public event PopupDel Popup;

        public delegate void PopupClickEvent(string key);
        public event PopupClickEvent PopupClick;
        #endregion

        #region Konstruktor
        public MibelixDataGrid()
        {
            InitializeComponent();
            mGridTyp = eGridTyp.DataGrid;
            // Pointing the base-class field at this grid lets the shared methods in
            // MibelixGridBase (GetCell, STRGC, Search, GetCSV) work on aGrid.
            mGrid = aGrid;
            lstRowData = new List<clsRowData>();
            aGrid.ItemContainerGenerator.StatusChanged += ItemContainerChange;
            InitEvents();
        }
        #endregion

        #region Init
        /// <summary>
        /// Grid für den Modus vorbereiten: Spalten laden, DataTable mit einer Spalte je
        /// GridColumn (und RowData) anlegen. Ohne gespeicherte Spalten bleibt das Grid leer.
        /// </summary>
        public void Init(eModus mod)
        {
            // Each call starts from fresh lists and a new DataTable, so calling Init again for
            // another mode drops all rows and highlights from the previous mode.
            mbInit = true;
            mModus = mod;
            Modus = mod;
            mKey = mod.ToString();
            mTable = new DataTable();
            lstRowData = new List<clsRowData>();
            lstBoldRows = new List<int>();
            lstOutlineLevel = new List<int>();
            mTop = 0;
            mLeft = 0;

            SetGridLookAndFeel();
            aGrid.DataContext = SetColors();

            if (mRS != null)
                mRS.Close();

            GridTable gt = LoadColumns();
            // With no saved columns the method returns here, so mTable has no columns and the
            // selection brushes below are not set.
            if (gt == null) return;
            SetColumns(gt);
            AddRowDataColumn(false);

            foreach (GridColumn gc in lColumns)
            {
                // DataTable.Columns.Add throws on a duplicate name, so two GridColumns with the
                // same Name share one table column.
                if (!mTable.Columns.Contains(gc.Name))
                    mTable.Columns.Add(gc.Name, typeof(string));
            }
            // RowData is added after all GridColumns, so unless a GridColumn already has that name
            // it is the last table column, which SetBoldStart reads when mbInit is set.
            if (!mTable.Columns.Contains("RowData"))
                mTable.Columns.Add("RowData", typeof(string));

            // Both the focused and the unfocused selection use the same brush, so a selected row
            // keeps its colour when the grid loses focus.
            this.Resources[SystemColors.HighlightBrushKey] = Global.grdCustom.ZeileMarkiert;
            this.Resources[SystemColors.InactiveSelectionHighlightBrushKey] = Global.grdCustom.ZeileMarkiert;
        }

        /// <summary>
        /// Grid ohne gespeicherte Spalten (z.B. Depotverlauf): eine Textspalte je Spalte der
        /// DataTable in deren Reihenfolge, gleich breit. Mit bDetails stehen Betrag, Saldo und
        /// Summe rechtsbündig.
        /// </summary>
        public void Init(DataTable dt, bool bDetails)
        {
            mbInit = true;
            // An empty key makes ExportCSV suggest "Export.csv" as the file name.
            mKey = "";
            mTable = new DataTable();
            lstRowData = new List<clsRowData>();
            lstBoldRows = new List<int>();
            lstOutlineLevel = new List<int>();
            mTop = 0;
            mLeft = 0;

            SetGridLookAndFeel();
            aGrid.DataContext = SetColors();

            // Only the column names of dt are read; its rows are not copied into mTable.
            GridTable gt = new GridTable();
            for (int l = 0; l < dt.Columns.Count; l++)
            {
                GridColumn gc = new GridColumn();
                gc.Name = dt.Columns[l].ColumnName;
                gc.Binding = gc.Name;
                gc.Index = l;
                // Each column gets a weight of one star, so they share the width equally; with
                // four columns each takes a quarter.
                gc.Width = 1;
                gc.WidthUnit = DataGridLengthUnitType.Star;
                gc.Flag = (int)eColFlags.Visible;
                gc.Type = (int)eColTyp.String;
                bool bBetrag = gc.Name == "Betrag" || gc.Name == "Saldo" || gc.Name == "Summe";
                // Right alignment needs both bDetails and one of the three names; for example,
                // "Saldo" with bDetails false stays left-aligned.
                gc.Align = (bDetails && bBetrag) ? (int)eColAlign.Right : (int)eColAlign.Left;
                gt.Columns.Add(gc);
            }
            SetColumns(gt);
            AddRowDataColumn(false);

            foreach (GridColumn gc in lColumns)
            {
                if (!mTable.Columns.Contains(gc.Name))
                    mTable.Columns.Add(gc.Name, typeof(string));
            }
            if (!mTable.Columns.Contains("RowData"))
                mTable.Columns.Add("RowData", typeof(string));

            this.Resources[SystemColors.HighlightBrushKey] = Global.grdCustom.ZeileMarkiert;
            this.Resources[SystemColors.InactiveSelectionHighlightBrushKey] = Global.grdCustom.ZeileMarkiert;
        }

        /// <summary>
        /// Legt die Spalten in Anzeigereihenfolge (GridColumn.Index) an: Kontrollkästchen, Bild,
        /// Auswahlliste und Link über die Basisklasse, sonst Textspalten; Beträge und Daten
        /// werden formatiert.
        /// </summary>
        private void SetColumns(GridTable gt)
        {
            aGrid.Columns.Clear();
            // mCol is cleared so that a sort column from an earlier layout is not kept when no
            // column matches msColSort.
            mCol = null;
            lColumnsUnsorted = gt.Columns;
            // OrderBy is stable, so columns with equal Index keep their stored order;
            // lColumnsUnsorted keeps the order as saved.
            lColumns = gt.Columns.OrderBy(si => si.Index).ToList();
            aGrid.ColumnHeaderStyle = MibelixStyles.GridHeaderStyle(aGrid);

            for (int i = 0; i < lColumns.Count; i++)
            {
                GridColumn gc = lColumns[i];
                ColumnTypes ct = new ColumnTypes(gc.Type);
                ColumnFlags cf = new ColumnFlags(gc.Flag);
                if (string.IsNullOrEmpty(gc.Binding)) gc.Binding = gc.Name;

                // The type bits are tested in the order checkbox, image, combo box, underline, and
                // the first match decides the column kind.
                if (ct.CHK) { AddCheckBoxColumn(gc, cf, !cf.CannotResort); continue; }
                if (ct.Img) { AddImageColumn(gc, cf, !cf.CannotResort); aGrid.Columns.Last().IsReadOnly = !cf.Edit; continue; }
                if (ct.ComboBox) { AddComboBoxColumn(gc, cf.Visible, !cf.CannotResort); continue; }
                if (ct.Underline) { AddHyperlinkColumn(gc, cf.Visible, !cf.CannotResort); continue; }

                DataGridTextColumn col = new DataGridTextColumn();
                col.Header = gc.Name;
                col.HeaderStyle = MibelixStyles.DataGridHeaderStyle(aGrid, gc.Align, true);
                col.Width = new DataGridLength(gc.Width, gc.WidthUnit);
                col.Visibility = cf.Visible ? Visibility.Visible : Visibility.Hidden;
                col.CanUserSort = !cf.CannotResort;
                col.CanUserReorder = !cf.CannotReorder;
                col.CanUserResize = !cf.CannotResize;
                col.IsReadOnly = !cf.Edit;

                // The bracket path binds through the row item's string indexer, for example
                // "[Betrag]" reads that field of a DataRowView.
                Binding b = new Binding("[" + gc.Binding + "]");
                if (ct.Betrag)
                {
                    col.MinWidth = dMinWidthBetrag;
                    b.Converter = new BetragFormatConverter();
                    // The last argument pair tells the cell style whether this amount column is
                    // the last one in display order.
                    col.ElementStyle = MibelixStyles.GetDataGridCellStyle(b, gc.Binding, gc.Align, (i == lColumns.Count - 1), true);
                }
                else if (ct.Date)
                {
                    col.MinWidth = dMinWidthDatum;
                    b.Converter = new UmsatzDateTimeFormatConverter();
                    col.ElementStyle = MibelixStyles.GetDataGridCellStyle(b, gc.Binding, gc.Align, false, false);
                }
                else
                    col.ElementStyle = MibelixStyles.StandardDataGridCellStyle(aGrid, gc.Align);
                col.Binding = b;

                aGrid.Columns.Add(col);
                // DisplayIndex must be smaller than the number of columns added so far, so it is
                // clamped; a column with Index 7 added as the third column gets DisplayIndex 2.
                col.DisplayIndex = Math.Min(gc.Index, aGrid.Columns.Count - 1);
                if (gc.Name == msColSort) mCol = col;
            }
        }
        #endregion

        #region Grid-Events
        private void aGrid_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // With no selected row no click event is raised; otherwise mRow and mID keep the
            // clicked row for later calls.
            if (aGrid.SelectedIndex < 0) return;
            mRow = aGrid.SelectedIndex;
            mID = GetRowData(mRow);
            GridClicked?.Invoke(mRow, mID);
        }

        private void aGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (aGrid.SelectedIndex < 0) return;
            mRow = aGrid.SelectedIndex;
            mID = GetRowData(mRow);
            GridDblClicked?.Invoke(mRow, mID);
        }

        private void aGrid_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The empty key and the private callback let the handler's menu choice come back
            // through PopupClick.
            Popup?.Invoke("", MibelixGrid_PopupClick);
        }

        private void MibelixGrid_PopupClick(string key)
        {
            PopupClick?.Invoke(key);
        }

        private void aGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Delete is passed to OnHotKeyDelete without marking the key handled, so
            // DoPreviewKeyDown still sees it.
            if (e.Key == Key.Delete)
                OnHotKeyDelete();
            if (DoPreviewKeyDown(sender, e))
                e.Handled = true;
        }

        /// <summary>
        /// Alle Zeilen sind erzeugt: GridLoaded melden.
        /// </summary>
        private void ItemContainerChange(object sender, EventArgs e)
        {
            // StatusChanged is raised for each generator state change, and GridLoaded fires only
            // once containers are generated, which can happen again after each refill.
            if (aGrid.ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated)
                return;
            GridLoaded?.Invoke();
        }
        #endregion
    }
}
