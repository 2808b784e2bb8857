/*
 * Shows bank transactions from a RecordSet as a grouped grid: each record becomes one main row and
 * several detail rows, all carrying the record's ID. Fill loads the column layout when the key
 * changes and maps recordset fields to columns through lDesignIndex. The selection handlers widen
 * any selection to whole record groups through SelectChildren, which keeps the current row in mRow
 * and a half-open row range in mSelFrom/mSelTo. A click on the first column toggles a group. A
 * click on a main row's category cell opens a category tree placed by GetPosition and
 * ShowKategorie, and picking a node writes the category ID into the grid and the Umsätze table.
 * Typing in that cell runs a prefix query on categories and fills an autocomplete list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Mibelix.Banco.Controls;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Serialize;
using Mibelix.Banco.WpfControls;

namespace Mibelix.Banco.Grids
{
    /// <summary>
    /// Interaktionslogik für MibelixUmsGrid.xaml
    /// </summary>
    public partial class MibelixUmsGrid : MibelixGridBase
    {
        private const int UMS_FLAG_LAS_WARN = 1;
        private const int UMS_FLAG_MARK_ROT = 4;
        private const int UMS_FLAG_MARK_GRU = 5;
        private const int UMS_FLAG_MARK_GEL = 6;
        private const int UMS_FLAG_USER_BIS = 99;

        /// <summary>
        /// Depth-first search of the visual tree for the first descendant of the type argument,
        /// which is named ScrollViewer but may be any DependencyObject type (it is also used for
        /// TextBox). Each child is tested and then searched in full before its next sibling.
        /// Returns null when depObj is null or no match exists.
        /// </summary>
        public static ScrollViewer mFindVisualChild<ScrollViewer>(DependencyObject depObj) where ScrollViewer : DependencyObject
        {
            var scrollViewer = new object();
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is ScrollViewer)
                    { 
                        return (ScrollViewer)child; 
                    }

                    // Holds the result of the subtree search; only a non-null result ends the
                    // loop, so an empty subtree moves the search on to the next sibling.
                    scrollViewer = mFindVisualChild<ScrollViewer>(child); 
                    if (scrollViewer != null) 
                        return (ScrollViewer)scrollViewer;  
                }
            }
            return null;
        }

        #region Properties
        /// <summary>
        /// Layout indices of the loaded columns, in the order the layout lists them. Fill reads
        /// entries 1 to 17 as target columns, so a layout with fewer than 18 columns makes Fill
        /// fail in its catch block.
        /// </summary>
        private List<int> lDesignIndex = new List<int>();
        /// <summary>
        /// Half-open row range [mSelFrom, mSelTo) computed by SelectChildren and then marked as
        /// selected by aGrid_SelectionChanged.
        /// </summary>
        private int mSelFrom = 0;
        private int mSelTo = 0;
        /// <summary>
        /// Re-entry guard: setting DataGridRow.IsSelected inside aGrid_SelectionChanged raises
        /// SelectionChanged again, and this flag makes those nested calls return at once.
        /// </summary>
        private bool mSelect = false;

        /// <summary>
        /// Raised with the current row (mRow) and the record ID (mID) after a double click inside a
        /// row.
        /// </summary>
        public delegate void GridDoubleClickEventHandler(int Row, int ID);
        public event GridDoubleClickEventHandler GridDblClicked = null;
        public delegate void GridClickEventHandler(int Row, int ID);
        public event GridClickEventHandler GridClicked = null;
        /// <summary>
        /// Raised by SelectEntry when an autocomplete entry is chosen; handlers may set
        /// FocusHandled, but ShowNewKat discards it.
        /// </summary>
        public delegate void EntrySelectedEventHandler(object sender, Entry e, ref bool FocusHandled);
        public event EntrySelectedEventHandler EntrySelected = null;

        #endregion

        #region public

        /// <summary>
        /// Konstruktor
        /// </summary>
        public MibelixUmsGrid()
        {
            Init();
        }

        /// <summary>
        /// Konstruktor lädt Designoberfläche aus Datenbank
        /// </summary>
        /// <param name="sKey">Schlüssel für Designoberfläche. TableName+Typ. Typ=LV, Detail...</param>
        public MibelixUmsGrid(string sKey)
        {
            // Builds only the column layout for sKey and adds no rows; Fill has to be called
            // afterwards to load data.
            Init();
            mTop = 0;
            mLeft = 0;
            mKey = sKey;
            aGrid.AutoGenerateColumns = true;
            GridTable gt = LoadColumns();
            if (gt != null)
            {
                SetColumns(gt);
            }
        }

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="sKey">Schlüssel für Designoberfläche. TableName+Typ. Typ=LV, Detail...</param>
        /// <param name="rs">Recordset kann Daten einer Tabelle ist Sortierte Abfrage bestehend aus Table, Key1,...</param>
        public MibelixUmsGrid(string sKey, RecordSet rs)
        {
            Init();
            // Because mKey is still unset, Fill treats sKey as a new key and loads its layout
            // before adding rows.
            Fill(sKey, rs);
        }

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="sKey">Schlüssel für Designoberfläche. TableName+Typ. Typ=LV, Detail...</param>
        /// <param name="rs">Recordset kann Daten einer Tabelle ist Sortierte Abfrage bestehend aus Table, Key1,...</param>
        /// <param name="ctxm">ContextMenu welches verwendet werden soll</param>
        public MibelixUmsGrid(string sKey, RecordSet rs, ContextMenu ctxm)
        {
            Init();
            // The menu is attached before Fill, so it is present even if Fill stops with an error.
            aGrid.ContextMenu = ctxm;
            Fill(sKey, rs);
        }

        /// <summary>
        /// Shows the full exception text in a message box and marks the exception handled, so the
        /// dispatcher continues running.
        /// </summary>
        void OnDispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            string sMessage = FEHLER + e.Exception.ToString();
            MessageBox.Show(sMessage, "MibelixUmsGrid", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            e.Handled = true;
        }

        private void Init()
        {
            InitializeComponent();
            mGridTyp = eGridTyp.UmsGrid;
            // The base class works on mGrid, so it has to point at this control's DataGrid before
            // any base method runs.
            mGrid = aGrid;
            BrushConverter bc = new BrushConverter();
            try
            {
            }
            catch { }
        }

        /// <summary>
        /// Loads rs into the grid under layout key sKey. This control takes ownership of rs and
        /// closes the previous recordset on the next Fill. Any exception ends the fill with a
        /// message box and can leave the grid partly filled.
        /// </summary>
        public void Fill(string sKey, RecordSet rs)
        {
            int iRow = 0;
            try
            {
                mbInit = true;
                lstOutlineLevel = new List<int>();
                mTop = 0;
                mLeft = 0;
                if (mRS != null)
                    mRS.Close();
                mRS = rs;
                BralaLia.Farben.LeseFarben(rs.Conn);
                // The layout and columns are rebuilt only when the key changes. With the same key
                // the existing DataTable is kept and only its rows are removed.
                bool bNewKey = mKey != sKey;
                mKey = sKey;
                if (bNewKey)
                {
                    GridTable gt = LoadColumns();
                    if (gt != null)
                    {
                        SetColumns(gt);
                    }
                    else
                        return;
                }
                else
                {
                    // Rows are deleted from last to first, so deleting one does not shift the
                    // index of the rows still to be deleted.
                    for (int i = mTable.Rows.Count - 1; i > -1; i--)
                    {
                        mTable.Rows[i].Delete();
                    }
                }
                // The category catalog is reloaded from the recordset's connection on every fill.
                // The category path below and the category tree both read it.
                Global.gKat = new MibelixKategorien(mRS.Conn, true, true);

                int iCat = 0;
                int iID = 0;
                string[] sName;
                string[] sVWZ;
                string sKat = "";
                List<string> lKat = new List<string>();
                rs.MoveFirst();
                while (!rs.EOF)
                {
                    iID = rs.GetLong("ID");
                    // Name and VWZ hold tab-separated parts. Part 0 goes to the main row, part 1
                    // to the second row, part 2 to the third row, and any further VWZ parts get
                    // one extra row each.
                    sName = rs.GetValue("Name").Split('\t');
                    sVWZ = rs.GetValue("VWZ").Split('\t');
                    mTable.Rows.Add(mTable.NewRow());
                    // Main row, outline level 0. Besides the text fields it holds the numeric
                    // category ID in column 4, while the detail row below shows the category path.
                    SetText(iRow, lDesignIndex[1], rs.GetValue("Flags"));
                    SetText(iRow, lDesignIndex[2], rs.GetValue("Buchungsdatum"));
                    SetText(iRow, lDesignIndex[3], rs.GetValue("Wertstellungsdatum"));
                    iCat = rs.GetLong("Kategorie");
                    SetText(iRow, lDesignIndex[4], iCat.ToString());
                    SetText(iRow, lDesignIndex[5], sName.Length > 0 ? sName[0] : "");
                    SetText(iRow, lDesignIndex[6], sVWZ.Length > 0 ? sVWZ[0] : "");
                    SetText(iRow, lDesignIndex[7], rs.GetValue("Notiz"));
                    // The same Betrag value is written to three layout columns (indices 8, 9 and
                    // 10).
                    SetText(iRow, lDesignIndex[8], rs.GetValue("Betrag"));
                    SetText(iRow, lDesignIndex[9], rs.GetValue("Betrag"));
                    SetText(iRow, lDesignIndex[10], rs.GetValue("Betrag"));
                    SetText(iRow, lDesignIndex[11], rs.GetValue("SaldoNach"));
                    SetText(iRow, lDesignIndex[12], rs.GetValue("Währung"));
                    SetText(iRow, lDesignIndex[13], rs.GetValue("BuchungsText"));
                    SetText(iRow, lDesignIndex[14], rs.GetValue("Kontonummer"));
                    SetText(iRow, lDesignIndex[15], rs.GetValue("BLZ_Konto"));
                    SetText(iRow, lDesignIndex[16], rs.GetValue("Primanota"));
                    SetText(iRow, lDesignIndex[17], rs.GetValue("EndToEndID"));
                    // Every row of a record gets the same record ID. This is how clicks and
                    // category changes find the record again from any of its rows.
                    SetRowData(iRow, iID);
                    lstOutlineLevel.Add(0);
                    iRow++;

                    mTable.Rows.Add(mTable.NewRow());
                    SetText(iRow, lDesignIndex[1], "");
                    SetText(iRow, lDesignIndex[2], "");
                    SetText(iRow, lDesignIndex[3], "");

                    sKat = "";
                    lKat = new List<string>();
                    // Walks up the parent chain from the record's category, collecting names of
                    // its ancestors only. The category itself is not added. Example: category 12
                    // whose parent is 5 "B" and whose grandparent is 2 "A" (parent 0) gives lKat =
                    // ["B","A"], which the reversed loop below joins to "A:B".
                    while (iCat > 0)
                    {
                        iCat = Global.gKat.ItemById(iCat).ParentID;
                        if(iCat > 0)
                        {
                            lKat.Add(Global.gKat.ItemById(iCat).Name); //Umgekehrt, die letzte Kategorie wird zuerst geholt
                        }
                    }
                    if(lKat.Count >0)
                    {
                        for(int i = lKat.Count -1;i >-1;i--)
                        {
                            sKat += lKat[i];
                            if(i >0)
                                sKat += ":";
                        }
                    }
                    SetText(iRow, lDesignIndex[4], sKat);
                    SetText(iRow, lDesignIndex[5], sName.Length > 1 ? sName[1] : "");
                    SetText(iRow, lDesignIndex[6], sVWZ.Length > 1 ? sVWZ[1] : "");
                    SetRowData(iRow, iID);
                    lstOutlineLevel.Add(1);
                    iRow++;

                    // Third row: booking text, the account and bank code joined as
                    // "Kontonummer/BLZ_Konto", and VWZ part 2.
                    mTable.Rows.Add(mTable.NewRow());
                    SetText(iRow, lDesignIndex[1], "");
                    SetText(iRow, lDesignIndex[2], "");
                    SetText(iRow, lDesignIndex[3], "");
                    SetText(iRow, lDesignIndex[4], rs.GetValue("Buchungstext"));
                    SetText(iRow, lDesignIndex[5], rs.GetValue("Kontonummer") + "/" + rs.GetValue("BLZ_Konto"));
                    SetText(iRow, lDesignIndex[6], sVWZ.Length > 2 ? sVWZ[2] : "");
                    SetRowData(iRow, iID);
                    // iRow is not advanced here: it still points at the third row, and each extra
                    // VWZ row advances it before being added. Example: five VWZ parts give 3 + 2 =
                    // 5 rows for the record.
                    lstOutlineLevel.Add(1);

                    if (sVWZ.Length > 3)
                    {
                        for (int i = 3; i < sVWZ.Length; i++)
                        {
                            iRow++;
                            mTable.Rows.Add(mTable.NewRow());
                            SetText(iRow, lDesignIndex[1], "");
                            SetText(iRow, lDesignIndex[2], "");
                            SetText(iRow, lDesignIndex[3], "");
                            SetText(iRow, lDesignIndex[4], "");
                            SetText(iRow, lDesignIndex[5], "");
                            SetText(iRow, lDesignIndex[6], sVWZ[i]);
                            SetRowData(iRow, iID);
                            lstOutlineLevel.Add(1);
                        }
                    }

                    // Moves iRow past the record's last row, so the next record starts on a new
                    // row index.
                    iRow++;
                    rs.MoveNext();
                }

                // Sorting and the category tree are only set up when at least one row was added;
                // an empty recordset leaves the previous tree and mKatCol unchanged, but still
                // rebuilds the grid source, which then shows the info row instead of the old rows.
                if (iRow > 0)
                {
                    SetItemSource(false);
                    SetSortColumn();
                    aGrid.Items.Refresh();

                    FillGridKat(tvKat);
                    tvKat.Width = 400;
                    // Searches for the first DataTable column captioned "Kategorie". The caption
                    // defaults to the column name, so the name from the layout is found; if no
                    // such column exists the index stays 0.
                    mKatCol = 0;
                    for (int i = 0; i < mTable.Columns.Count; i++)
                    {
                        if(mTable.Columns[i].Caption == "Kategorie")
                        {
                            mKatCol = i;
                            break;
                        }
                    }
                }
                else
                    SetItemSource(false);
            }
            catch(Exception ex)
            {
                MessageBox.Show(FEHLER + ex.ToString(), "MibelixUmsGrid:Fill", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }
        #endregion

        #region private

        /// <summary>
        /// Rebuilds mTable and configures the grid columns from layout gt: sort column and
        /// direction, width, visibility, and whether the user may reorder or resize. Errors are
        /// shown in a message box, leaving a partly built table.
        /// </summary>
        private void SetColumns(GridTable gt)
        {
            try
            {
                int iDisplayIndex = 0;
                ColumnFlags cf = new ColumnFlags();
                mTable = new DataTable();
                mbExtendLastCol = gt.ExtendLastCol;
                msColSort = gt.SortCol;
                mbColSortAsc = gt.SortDirection == SORT_ASC;
                lDesignIndex = new List<int>();

                foreach (GridColumn gc in gt.Columns)
                {
                    // Collected before sorting, so lDesignIndex keeps the layout's own order while
                    // lColumns below is sorted by Index.
                    lDesignIndex.Add(gc.Index);
                }
                lColumns = gt.Columns;

                List<GridColumn> gcl = lColumns.OrderBy(si => si.Index).ToList();
                lColumns = gcl;

                // Exop_Ums is added to the layout grid only when it is set and not placed yet: this
                // grid does not create it, and a later key must not add it a second time.
                if (Exop_Ums != null && Exop_Ums.Parent == null)
                    grd.Children.Add(Exop_Ums);
                // Reset so that mCol stays null when no grid column header equals the stored sort
                // column.
                mCol = null;

                foreach (GridColumn gc in lColumns)
                {
                    cf = new ColumnFlags(gc.Flag);
                    switch (gc.Name)
                    {
                        case "Auszug":
                        case "Betrag":
                        case "Saldo":
                        case "SaldoNach":
                        case "SaldoVor":
                            // Money columns are typed decimal; all other columns hold strings.
                            mTable.Columns.Add(gc.Name, typeof(decimal));
                            break;
                        default:
                            mTable.Columns.Add(gc.Name, typeof(string));
                            break;
                    }
                    // iDisplayIndex counts positions in aGrid.Columns, not in lColumns. The
                    // matched grid column gets the design index listed at that same position.
                    iDisplayIndex = 0;
                    foreach (DataGridColumn dgc in aGrid.Columns)
                    {
                        if (dgc.Header.ToString() == gc.Name)
                        {
                            dgc.DisplayIndex = lDesignIndex[iDisplayIndex];
                            dgc.Visibility = cf.Visible ? Visibility.Visible : Visibility.Hidden;
                            // With ExtendLastCol set, the grid column at position lColumns.Count-1
                            // takes a star width and so fills the remaining space.
                            if (mbExtendLastCol && iDisplayIndex == lColumns.Count() - 1)
                            {
                                dgc.Width = new DataGridLength(gc.Width, DataGridLengthUnitType.Star);
                            }
                            else
                            {
                                dgc.Width = new DataGridLength(gc.Width, gc.WidthUnit);
                            }
                            Binding bnd = new Binding(gc.Binding); ;
                            if (dgc.Header.ToString() == msColSort)
                                mCol = dgc;
                            dgc.CanUserReorder = !cf.CannotReorder;
                            dgc.CanUserResize = !cf.CannotResize;
                            break;
                        }
                        iDisplayIndex++;
                    }
                }
            }
            catch(Exception ex)
            {
                MessageBox.Show(FEHLER + ex.ToString(), "MibelixDataGrid:SetColumns", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Takes over sorting: the clicked header becomes the sort column and the direction flips
        /// on every click, also when another column is clicked. The sort itself is left to
        /// mGridDef.SortUms.
        /// </summary>
        private void aGrid_Sorting(object sender, DataGridSortingEventArgs e)
        {
            msColSort = e.Column.Header.ToString();
            mbColSortAsc = !mbColSortAsc;
            if (mGridDef != null)
                mGridDef.SortUms(msColSort, mbColSortAsc);
            // Marking the event handled keeps the DataGrid's built-in sort from running as well.
            e.Handled = true;
        }

        private void aGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            e.Handled = false;
        }
        /// <summary>
        /// Widens the user's selection to whole record groups: the range comes from SelectChildren
        /// and is marked on both the RowDef and its DataGridRow.
        /// </summary>
        private void aGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (((DataGrid)sender).SelectedItems.Count < 1) return;
            if (mSelect)
                return;
            mSelect = true;

            // mRow is the row the click and double-click events report.
            mRow = mGrid.SelectedIndex;

            foreach (RowDef rdef in aGrid.Items)
            {
                rdef.IsSelected = false;
            }
            if (((DataGrid)sender).SelectedItems.Count > 1)
            {

                // Min and Max are positions within SelectedItems of the items with the lowest and
                // highest RowNumber, not row numbers. Both start at 0, so the first item counts as
                // the lowest unless a lower one follows.
                int Min = 0;
                int Max = 0;
                int start = 0;
                int SelTo = 0;
                IList itms = ((DataGrid)sender).SelectedItems;
                RowDef rdef = (RowDef)itms[0];
                start = rdef.RowNumber;
                for (int i = 0; i < itms.Count; i++)
                {
                    rdef = (RowDef)itms[i];
                    if (rdef.RowNumber < start)
                    {
                        start = rdef.RowNumber;
                        Min = i;
                    }
                    if (rdef.RowNumber > SelTo)
                    {
                        SelTo = rdef.RowNumber;
                        Max = i;
                    }
                }
                rdef = (RowDef)itms[Min];
                SelectChildren(rdef);
                // The first SelectChildren call sets mSelFrom to the start of the topmost group.
                // The second call replaces mSelTo with the end of the bottommost group, so the
                // range covers every group between them.
                Min = mSelFrom;
                rdef = (RowDef)itms[Max];
                SelectChildren(rdef);
                Max = mSelTo;
                for (int j = Min; j < Max; j++)
                {
                    rdef = (RowDef)aGrid.Items[j];
                    {
                        rdef.IsSelected = true;
                        var item = aGrid.Items[j];
                        DataGridRow DataGridRowSelected = (DataGridRow)aGrid.ItemContainerGenerator.ContainerFromItem(item);
                        // The loop stops at the first row without a generated container, so rows
                        // after it in the range stay unselected.
                        if (DataGridRowSelected == null)
                        {
                            break;
                        }
                        DataGridRowSelected.IsSelected = true;
                    }
                }
            }
            else
            {
                RowDef rdef;
                if (((DataGrid)sender).SelectedItems.Count < 1)
                    rdef = (RowDef)aGrid.Items[mRow];
                else
                    rdef = (RowDef)((DataGrid)sender).SelectedItems[0];
                // A main row with IsExpanded null and no parent gets no group selection; it keeps
                // only the selection made by the DataGrid.
                if (rdef.IsExpanded != null || rdef.Parent != null)
                {
                    SelectChildren(rdef);
                    for (int j = mSelFrom; j < mSelTo; j++)
                    {
                        rdef = (RowDef)aGrid.Items[j];
                        {
                            rdef.IsSelected = true;
                            var item = aGrid.Items[j];
                            DataGridRow DataGridRowSelected = (DataGridRow)aGrid.ItemContainerGenerator.ContainerFromItem(item);
                            if (DataGridRowSelected == null)
                            {
                                break;
                            }
                            DataGridRowSelected.IsSelected = true;
                        }
                    }
                }
            }
            mSelect = false;
        }

        private void aGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!IsRowHierarchie(sender, e.OriginalSource as DependencyObject))
            {
            }
        }
        /// <summary>
        /// Only runs when IsRowHierarchie accepts the click target. It then chooses between
        /// toggling a group, editing the category, and raising GridClicked.
        /// </summary>
        private void aGrid_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!IsRowHierarchie(sender, e.OriginalSource as DependencyObject))
                return;
            DataGridCellInfo dgci = aGrid.CurrentCell;
            DataGridColumn dgc = dgci.Column;
            RowDef rdef = null;
            if (dgc != null)
            {
                // The row comes from mRow, which aGrid_SelectionChanged set earlier in the same
                // click.
                rdef = (RowDef)aGrid.Items[mRow];
                if (dgc.DisplayIndex == 0)
                {
                    ContentPresenter cp = (ContentPresenter)DataGridExtensions.GetCurrentDataGridCell(aGrid).Content;
                    rdef = (RowDef)cp.Content;
                    // The first column holds the tree toggle. A null IsExpanded stays null, so
                    // rows without children cannot be expanded.
                    rdef.IsExpanded = rdef.IsExpanded == null ? null : !rdef.IsExpanded; //Tree first Column
                    e.Handled = true;
                }
                else if (IsKatColumn() && rdef.Parent == null)
                {
                    mbEdit = true;
                    mbHideKat = false;
                    aGrid.IsReadOnly = false;
                    aGrid.BeginEdit(e);
                    ShowKategorie();
                }
                else
                {
                    tvKat.Visibility = Visibility.Hidden;
                    mbEdit = false;
                    aGrid.IsReadOnly = true;
                    GridClickEventHandler GridClick = GridClicked;
                    if (GridClick != null)
                    {
                        GridClick(mRow, mID);
                    }
                }
            }
        }

        /// <summary>
        /// Sets mRow, mSelFrom and mSelTo for the group of rdef. Any exception is swallowed and
        /// leaves the values set up to that point.
        /// </summary>
        private void SelectChildren(RowDef rdef)
        {
            try
            {
                RowDef rdefNext;
                bool bExpanded = false;
                // A null IsExpanded counts as collapsed, which selects just the row itself, so the
                // range is that one row.
                if (rdef.IsExpanded != null)
                    bExpanded = (bool)rdef.IsExpanded;
                if (rdef.Parent == null)
                {
                    // An expanded main row covers itself and all rows up to the next main row.
                    // Example: main rows at 0 and 4, click on row 0 gives the range [0, 4).
                    if (bExpanded)//Alle Kinder auswählen
                    {
                        mRow = rdef.RowNumber;
                        mSelFrom = mRow;
                        // If no later main row exists, the last group ends with the grid's last
                        // row.
                        mSelTo = aGrid.Items.Count;
                        for (int i = mRow + 1; i < Rows; i++)
                        {
                            rdefNext = (RowDef)aGrid.Items[i];
                            if (rdefNext.Parent == null)
                            {
                                mSelTo = i;
                                break;
                            }
                        }
                    }
                    else
                    {
                        // A collapsed main row selects itself directly and returns with the
                        // one-row range [mRow, mRow+1).
                        mRow = rdef.RowNumber;
                        mSelFrom = mRow;
                        mSelTo = mSelFrom + 1;
                        rdef.IsSelected = true;
                        var item = aGrid.Items[mRow];
                        DataGridRow DataGridRowSelected = (DataGridRow)aGrid.ItemContainerGenerator.ContainerFromItem(item);
                        if (DataGridRowSelected != null)
                            DataGridRowSelected.IsSelected = true;
                        return;
                    }

                }
                else //Select Kinder
                {
                    mRow = rdef.RowNumber;
                    // A child row searches forward for the next main row to set the end (the
                    // grid's end in the last group), then backward for its own main row to set
                    // the start.
                    mSelTo = aGrid.Items.Count;
                    // The search starts at the child itself, which has a parent, so the first row
                    // without a parent after it ends the range. Example: a child at 6 with main
                    // rows at 4 and 9 gives [4, 9).
                    for (int i = mRow; i < Rows; i++)
                    {
                        rdefNext = (RowDef)aGrid.Items[i];
                        if (rdefNext.Parent == null)
                        {
                            mSelTo = i;
                            break;
                        }
                    }
                    for (int i = mRow; i > -1; i--)
                    {
                        rdefNext = (RowDef)aGrid.Items[i];
                        if (rdefNext.Parent == null)
                        {
                            mSelFrom = i;
                            break;
                        }
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// The header content is expected to be a StackPanel holding the icon. Other content fails
        /// the cast, and the catch blocks ignore the exception.
        /// </summary>
        private void ColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                try
                {
                    DataGridColumnHeader dch = sender as DataGridColumnHeader;
                    if (dch != null)
                    {
                        StackPanel sp = (StackPanel)dch.Content;
                        if(sp != null)
                            Expand(sp);
                    }
                }
                catch { }
            }
            catch { }
        }

        /// <summary>
        /// Toggles all groups at once. The icon shows plus after collapsing and minus after
        /// expanding, and every row with children takes the new state.
        /// </summary>
        private void Expand(StackPanel sp)
        {
            Image img = (Image)sp.Children[0];
            BitmapImage bi = new BitmapImage();
            // BeginInit/EndInit bracket the UriSource assignment, as BitmapImage requires for
            // setting properties after construction.
            bi.BeginInit();
            if (mColExpanded)
                bi.UriSource = Global.uriPlus;
            else
                bi.UriSource = Global.uriMinus;
            bi.EndInit();
            img.Source = bi;
            mColExpanded = !mColExpanded;
            RowDef rdef;
            for (int i = 0; i < aGrid.Items.Count; i++)
            {
                rdef = (RowDef)aGrid.Items[i];
                if (rdef.Children.Count() > 0)
                    rdef.IsExpanded = mColExpanded;
            }
        }


        /// <summary>
        /// Lazily yields only rows that have a generated container; items without a container, such
        /// as virtualized rows, are skipped.
        /// </summary>
        public IEnumerable<DataGridRow> GetDataGridRows(DataGrid grid)
        {
            var itemsSource = grid.ItemsSource as IEnumerable;
            if (null == itemsSource) yield break;
            foreach (var item in itemsSource)
            {
                var row = grid.ItemContainerGenerator.ContainerFromItem(item) as DataGridRow;
                if (null != row) yield return row;
            }
        }

        // Helper to get hold of the actual DataGridRow from a DataGrid index
        private DataGridRow GetRowItem(int index)
        {
            // UpdateLayout forces container generation first. Null is returned while generation is
            // incomplete or when the index has no container.
            mGrid.UpdateLayout();
            if (mGrid.ItemContainerGenerator.Status !=
                GeneratorStatus.ContainersGenerated) return null;
            return mGrid.ItemContainerGenerator.ContainerFromIndex(index)
                as DataGridRow;
        }

        private void aGrid_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Finds the row under the right-clicked element and selects its item, which runs
            // aGrid_SelectionChanged before the context menu opens.
            DataGridRow dgr = ItemsControl.ContainerFromElement((DataGrid)sender,
                e.OriginalSource as DependencyObject) as DataGridRow;
            if (dgr == null) return;
            aGrid.SelectedItem = dgr.Item;
        }

        private void aGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (!IsRowHierarchie(sender, e.OriginalSource as DependencyObject))
                return;
            GridDoubleClickEventHandler GridDoubleClick = GridDblClicked;
            if (GridDoubleClick != null)
            {
                GridDoubleClick(mRow, mID);
            }

        }

        private void aGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            DoPreviewKeyDown(sender, e);
        }

        /// <summary>
        /// In category edit mode, Escape hides the tree; any other key takes the first TextBox
        /// inside the edited cell mDGC and runs autocomplete on it.
        /// </summary>
        private void aGrid_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (mbEdit)
            {
                if (e.Key == Key.Escape)
                {
                    tvKat.Visibility = Visibility.Hidden;
                }
                else
                {
                    TextBox tb = mFindVisualChild<TextBox>(mDGC);
                    DoAutoComplete(tb);
                }
            }
        }
        private void aGrid_Unloaded(object sender, RoutedEventArgs e)
        {
            // Save runs when the control is removed from the visual tree.
            Save();
        }

        private bool IsKatColumn()
        {
            // Decided by header text, so the check follows the column named "Kategorie" whatever
            // its display position.
            DataGridColumn dgc = aGrid.CurrentCell.Column;
            if (dgc != null)
                return dgc.Header.ToString() == "Kategorie";
            return false;
        }

        /// <summary>
        /// Opens the category tree at the current cell and preselects the stored category. Without
        /// a ScrollViewer the whole item range serves as the visible range.
        /// </summary>
        private void ShowKategorie()
        {
            GetPosition();
            mDGC = DataGridExtensions.GetCurrentDataGridCell(aGrid);
            Point p = mDGC.PointToScreen(new Point(0, 0));

            int iCount = aGrid.Items.Count;
            int iListT = 0;
            int iListL = iCount;
            int iRows = (int)(aGrid.ActualHeight / aGrid.MinRowHeight) / 2;
            int CurPos = aGrid.Items.IndexOf(aGrid.CurrentItem);
            popUp.PlacementTarget = mDGC;
            ScrollViewer sc = mFindVisualChild<ScrollViewer>(aGrid);
            if (sc != null)
            {
                iListT = (int)sc.VerticalOffset;
                // The visible range is [iListT, iListL). Example: offset 10 and viewport 20 give
                // 10 and 31; row 15 lies in the upper half (5 < 10) and opens the tree below the
                // cell, while row 25 (15 >= 10) opens it above.
                iListL = (int)sc.VerticalOffset + (int)sc.ViewportHeight + 1;
            }
            if (CurPos - iListT < (iListL - iListT) / 2)
            {
                // Margins are the cell's screen position relative to mLeft/mTop, which GetPosition
                // computed just before.
                tvKat.Margin = new Thickness(p.X - mLeft, p.Y - mTop, 0, 20);
                popUp.Placement = PlacementMode.Bottom;
            }
            else
            {
                tvKat.Margin = new Thickness(p.X - mLeft, 30, 0, mBottom - p.Y);
                popUp.Placement = PlacementMode.Top;
            }

            tvKat.Visibility = Visibility.Visible;
            if (mKategorie != 0)
            {
                // A known category is searched under the top-level nodes and selected there. An
                // unknown ID sets mbHideKat, so the next tree selection is written to the record
                // at once.
                KategorieDaten kd = Global.gKat.ItemById(mKategorie);
                if (kd != null)
                {
                    int iKat = kd.ID;
                    foreach (clsTreeView cls in tvKat.Items)
                    {
                        if (IsKatSelected(cls, kd.ID))
                        {
                            break;
                        }
                    }
                }
                else
                    mbHideKat = true;
            }
        }

        /// <summary>
        /// Füllt den Kategorienbaum tv mit allen Kategorien aus Global.gKat (Unterkategorien als
        /// Kinder), wie sie ShowKategorie und OnTreeViewItemSelected erwarten.
        /// </summary>
        private void FillGridKat(TreeView tv)
        {
            tv.Items.Clear();
            if (Global.gKat == null) return;
            foreach (KategorieDaten kd in Global.gKat.Items)
            {
                tv.Items.Add(NewKatNode(kd));
            }
        }

        private clsTreeView NewKatNode(KategorieDaten kd)
        {
            clsTreeView cls = new clsTreeView(kd);
            foreach (KategorieDaten kdSub in kd.Childs)
            {
                cls.Children.Add(NewKatNode(kdSub));
            }
            return cls;
        }

        /// <summary>
        /// Selects the node with ID IDSelect and stores it in mKategorie. Only a direct match
        /// returns true: a match further down stops the search among the children but still returns
        /// false, so the caller goes on to the next top-level node.
        /// </summary>
        bool IsKatSelected(clsTreeView cls, int IDSelect)
        {
            if (cls.dKat.ID == IDSelect)
            {
                cls.IsSelected = true;
                mKategorie = IDSelect;
                return true;
            }
            else
            {
                foreach (clsTreeView cls1 in cls.Children)
                {
                    if (IsKatSelected(cls1, IDSelect))
                    {
                        break;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Stores the control's screen bounds for placing the tree. Example: control at screen y
        /// 200, MinRowHeight 20, height 300 give mTop 180 and mBottom 500.
        /// </summary>
        private void GetPosition()
        {
            Point p = this.PointToScreen(new Point(0, 0));
            mTop = p.Y - aGrid.MinRowHeight;
            mLeft = p.X;
            mBottom = this.ActualHeight + mTop + aGrid.MinRowHeight;
        }

        private void tvKat_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Selected bubbles up through the parent TreeViewItems, so only the call where the
        /// handler's own item was selected continues.
        /// </summary>
        private void OnTreeViewItemSelected(object sender, RoutedEventArgs e)
        {
            if (sender != e.OriginalSource)
            {
                return;
            }
            TreeViewItem item = e.OriginalSource as TreeViewItem;
            if (item != null)
            {
                EventHandler handler = null;
                // A one-time LayoutUpdated handler removes itself and scrolls the item into view
                // once the tree has been laid out.
                handler = (sender1, e1) =>
                {
                    tvKat.LayoutUpdated -= handler;
                    item.BringIntoView();
                };
                tvKat.LayoutUpdated += handler;

                clsTreeView tv = (clsTreeView)tvKat.SelectedItem;
                tv.IsSelected = true;
                mKategorie = tv.dKat.ID;
                // While mbHideKat is false (set in the click handler before ShowKategorie
                // preselects a node), only mKategorie changes. Afterwards the flag is set, so the
                // next selection updates the grid cell and the database and hides the tree.
                if (mbHideKat)
                {
                    foreach (RowDef rdef in mGrid.Items)
                    {
                        // Reaches the first row carrying the record ID, which is the main row
                        // because Fill adds it before the detail rows.
                        if (rdef.ID == mID)
                        {
                            rdef.Cells[mKatCol].cell = mKategorie.ToString();
                            RecordSet rs = new RecordSet("select * from Umsätze where ID = " + mID.ToString(), mRS.Conn);
                            rs.SetLong("Kategorie", mKategorie);
                            rs.Update();
                            rs.Close();
                            break;
                        }
                    }
                    tvKat.Visibility = Visibility.Hidden;
                }
            }
            mbHideKat = true;
        }

        private void tvKat_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {

        }

        private void lstPopup_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                ShowNewKat();
            }
        }
        private void lstPopup_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void lstPopup_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ShowNewKat();
        }

        /// <summary>
        /// Applies the highlighted autocomplete entry and hides the list and the tree. The
        /// FocusHandled value set by event handlers is discarded.
        /// </summary>
        private void ShowNewKat()
        {
            bool b = false;
            SelectEntry(ref b);
            lstPopup.Visibility = Visibility.Hidden;
            tvKat.Visibility = Visibility.Hidden;
        }

        private void SelectEntry(ref bool FocusHandled)
        {
            Entry ety = (Entry)lstPopup.SelectedItem;
            string s = "";
            if (ety != null)
            {
                s = ety.Name;
                if (EntrySelected != null)
                    EntrySelected(this, ety, ref FocusHandled);
                popUp.IsOpen = false;
            }
            // Overwrites the edited cell's content with the entry name, or with an empty string
            // when nothing is selected.
            mDGC.Content = s;
        }

        /// <summary>
        /// Uses the typed prefix to find matching categories, shows them in lstPopup and completes
        /// the text inline with the first match. An empty prefix changes nothing. Errors are shown
        /// in a message box.
        /// </summary>
        private void DoAutoComplete(TextBox txtBox)
        {
            try
            {
                if (txtBox == null)
                    return;
                int index = txtBox.SelectionStart;
                int length = txtBox.SelectionLength;
                string item = "";
                // A selected tail is the part the previous call completed, so only the text before
                // SelectionStart counts as typed.
                if (length == 0)
                    item = txtBox.Text;
                else
                {
                    item = txtBox.Text.Substring(0, index);
                }
                if (item.Length > 0)
                {
                    txtSearch.Text = item;
                    // Single quotes in the prefix are doubled before it goes into the LIKE
                    // pattern, and "%" matches any ending.
                    RecordSet rsNames = new RecordSet("SELECT * FROM Kategorien WHERE Kategorie Like '" + item.Replace("'", "''") + "%'", mRS.Conn);
                    if (rsNames.RecordCount > 0)
                    {
                        List<Entry> names = new List<Entry>();
                        MibelixKategorien Kat = new MibelixKategorien(rsNames.Conn);
                        while (!rsNames.EOF)
                        {
                            names.Add(new Entry(WpfControls.eAutoCompleteModus.Kat, rsNames, Kat));
                            rsNames.MoveNext();
                        }
                        lstPopup.ItemsSource = names;
                        lstPopup.SelectedIndex = 0;
                        lstPopup.Visibility = Visibility.Visible;
                        // Appends the rest of the first match and selects it, so the next key
                        // replaces the completion. Example: typed "Le" with first match
                        // "Lebensmittel" shows "Lebensmittel" with everything after "Le" selected.
                        if (names[0].MainText.Length > item.Length)
                        {
                            txtBox.Text = item + names[0].MainText.Substring(item.Length);
                            txtBox.SelectionStart = item.Length;
                            txtBox.SelectionLength = 99;
                        }
                        popUp.IsOpen = true;
                    }
                    else
                    {
                        popUp.IsOpen = false;
                        lstPopup.ItemsSource = null;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(FEHLER + ex.ToString(), "DoAutoComplete", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }
        #endregion

    }
}
