/*
 * Handles row and cell selection, column creation and sort setup for the inner DataGrid mGrid.
 * Column layouts arrive as GridTable objects. LoadColumns first asks the shared serializer for the
 * layout stored under mKey, and otherwise reads a default options file and registers that table
 * with the serializer, recording its position in mTableInd. The Add...Column methods turn each
 * GridColumn into a DataGrid column, and the one whose header text equals msColSort becomes mCol,
 * which SetSortColumn turns into SortDescriptions chosen by mKey and mModus. Column creation also
 * sets mCBCol and mCHKCol, which the selection code and the checkbox and combo box handlers later
 * read together with mRow.
 */
using Mibelix.Banco.Controls;
using Mibelix.Banco.Option;
using Mibelix.Banco.Serialize;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;

namespace Mibelix.Banco.Grids
{
    public partial class MibelixGridBase : UserControl
    {
        /// <summary>
        /// Selects the first item whose id equals ID. The element type enumerated depends on
        /// mGridTyp, so the items must be MibelixUmsatz for UmsGrid_Detail, RowDef for
        /// HierarchieGrid and DataRowView otherwise, or the cast throws and the empty catch leaves
        /// the selection unchanged. mID is only updated on a match.
        /// </summary>
        public virtual void SelectRowWithID(int ID)
        {
            // Any exception, including a failed cast inside a foreach, is swallowed, and mRow
            // keeps whatever value it had reached at that point.
            try
            {
                int istID = 0;
                // mRow is rebuilt by the search. In the typed branches it stays 0 when nothing
                // matches. In the DataRowView branch it counts the parsed rows that did not match.
                mRow = 0;

                // Once mbInit is set, the id is read from the last column of mTable, otherwise
                // from column 0. For example, with 8 columns ItemArray[7] is parsed.
                int ind = (mbInit ? mTable.Columns.Count - 1 : 0);
                if (mGridTyp == eGridTyp.UmsGrid_Detail)
                {
                    // Typed items compare their ID property directly. mRow takes SelectedIndex
                    // after the assignment, so it is the item's position in the grid's current
                    // view.
                    foreach (MibelixUmsatz cmp in mGrid.Items)
                    {
                        if (cmp.ID == ID)
                        {
                            mID = ID;
                            mGrid.SelectedItem = cmp;
                            mRow = mGrid.SelectedIndex;
                            break;
                        }
                    }
                }
                else if (mGridTyp == eGridTyp.HierarchieGrid)
                {
                    foreach (RowDef cmp in mGrid.Items)
                    {
                        if (cmp.ID == ID)
                        {
                            mID = ID;
                            mGrid.SelectedItem = cmp;
                            mRow = mGrid.SelectedIndex;
                            break;
                        }
                    }

                }
                else
                {
                    foreach (DataRowView cmp in mGrid.Items)
                    {
                        // Rows whose id cell does not parse as an int are passed over without
                        // advancing mRow.
                        if (int.TryParse(cmp.Row.ItemArray[ind].ToString(), out istID))
                        {
                            if (istID == ID)
                            {
                                mID = ID;
                                // mCBCol above -1 means a combo box column was added. In that case
                                // the sort combo mCBSort is collapsed after the row is selected.
                                if (mCBCol > -1)
                                {
                                    mGrid.SelectedItem = cmp;
                                    mRow = mGrid.SelectedIndex;
                                    // Scrolling the selected item into view makes sure the row is
                                    // realised and visible when the grid virtualises rows.
                                    mGrid.ScrollIntoView(mGrid.Items[mRow]);
                                    if (mCBSort != null)
                                        mCBSort.Visibility = Visibility.Collapsed;
                                }

                                else
                                {
                                    if (mModus == eModus.Depot2)
                                    {
                                        mGrid.SelectedItem = cmp;
                                        mRow = mGrid.SelectedIndex;
                                        mGrid.ScrollIntoView(mGrid.Items[mRow]);
                                    }
                                    else
                                    {
                                        mGrid.SelectedItem = cmp;
                                        mRow = mGrid.SelectedIndex;
                                        mGrid.ScrollIntoView(mGrid.Items[mRow]);
                                    }

                                }
                                break;
                            }
                            mRow++;
                        }
                    }
                }

                // Keeps mRow usable as an index. For example, with 5 items whose ids all parse and
                // none match, mRow ends at 5 and is reset to 0.
                if (mRow >= mGrid.Items.Count)
                    mRow = 0;

            }
            catch
            {
            }
        }
        /// <summary>
        /// Selects every item or every cell, depending on the DataGrid's SelectionUnit.
        /// </summary>
        public void SelectAll()
        {
            mGrid.SelectAll();
        }
        /// <summary>
        /// The two checks are independent. When the unit is not FullRow, cells are cleared first,
        /// and item selection is then cleared as well, either through the SelectedItems list or, in
        /// Single mode, by setting SelectedItem to null.
        /// </summary>
        public void UnSelectAll()
        {
            if (mGrid.SelectionUnit != DataGridSelectionUnit.FullRow)
                mGrid.SelectedCells.Clear();
            if (mGrid.SelectionMode != DataGridSelectionMode.Single)
                mGrid.SelectedItems.Clear();
            else
                mGrid.SelectedItem = null;
        }
        /// <summary>
        /// In Rechnungen mode, selection is expressed through each RowDef's IsSelected flag,
        /// matched by RowNumber. Otherwise the numbers are item indices into mGrid.Items and must
        /// lie between 0 and Items.Count-1. Rows not listed are never deselected.
        /// </summary>
        public void SelectRows(List<int> selRows)
        {
            if (mModus == eModus.Rechnungen)
            {
                foreach (RowDef row in mGridDef.Display)
                {
                    if (selRows.IndexOf(row.RowNumber) > -1)
                    {
                        row.IsSelected = true;
                    }
                }
            }
            else
            {
                foreach (int row in selRows)
                {
                    mGrid.SelectedItems.Add(mGrid.Items[row]);
                }
            }
        }
        /// <summary>
        /// Acts only in Rechnungen mode. It matches on RowDef.ID instead of RowNumber and, like
        /// SelectRows, only sets IsSelected to true.
        /// </summary>
        public void SelectRowsWithID(List<int> selRows)
        {
            if (mModus == eModus.Rechnungen)
            {
                foreach (RowDef row in mGridDef.Display)
                {
                    if (selRows.IndexOf(row.ID) > -1)
                    {
                        row.IsSelected = true;
                    }
                }
            }
        }
        /// <summary>
        /// Unlike UnSelectAll, the checks form one chain. A unit other than FullRow clears only
        /// SelectedCells, and item selection is cleared only when the unit is FullRow.
        /// </summary>
        public void ClearSelection()
        {
                if (mGrid.SelectionUnit != DataGridSelectionUnit.FullRow)
                    mGrid.SelectedCells.Clear();
                else
                if (mGrid.SelectionMode != DataGridSelectionMode.Single)
                    mGrid.SelectedItems.Clear();
                else
                    mGrid.SelectedItem = null;
        }
        /// <summary>
        /// Does nothing unless SelectionUnit is Cell and both indices are in range. For example,
        /// rowIndex 10 in a grid with 10 items returns at once with the old selection kept.
        /// </summary>
        public void SelectCell(int rowIndex, int columnIndex)
        {
            if (!mGrid.SelectionUnit.Equals(DataGridSelectionUnit.Cell))
                return;

            if (rowIndex < 0 || rowIndex > (mGrid.Items.Count - 1))
                return;
            if (columnIndex < 0 || columnIndex > (mGrid.Columns.Count - 1))
                return;

            // The old cell selection is cleared before the row container is looked up. If the row
            // still cannot be realised, the grid is left with no selected cell.
            mGrid.SelectedCells.Clear();

            object item = mGrid.Items[rowIndex];
            DataGridRow row = mGrid.ItemContainerGenerator.ContainerFromIndex(rowIndex) as DataGridRow;
            if (row == null)
            {
                // May be virtualized, bring into view and try again. 
                mGrid.ScrollIntoView(item);
                // This second lookup can still yield null, and the null check below then ends the
                // method without selecting anything.
                row = mGrid.ItemContainerGenerator.ContainerFromIndex(rowIndex) as DataGridRow;
            }
            if (row != null)
            {
                // A null result from GetCell also leaves the selection empty after the earlier
                // Clear.
                DataGridCell cell = GetCell(mGrid, rowIndex, columnIndex);

                if (cell != null)
                {
                    // The cell is wrapped in a DataGridCellInfo so it can join SelectedCells, and
                    // keyboard focus moves to the cell itself.
                    DataGridCellInfo dgci = new DataGridCellInfo(cell);
                    mGrid.SelectedCells.Add(dgci);
                    cell.Focus();
                }
            }

        }
        /// <summary>
        /// The getter reports true while mGrid is null, but the setter reads mGrid without such a
        /// check. True maps to All, showing both row and column headers, and false hides both.
        /// </summary>
        public bool ShowHeader
        {
            get
            {
                if (mGrid != null)
                    return mGrid.HeadersVisibility != DataGridHeadersVisibility.None;
                return true;
            }
            set
            {
                mGrid.HeadersVisibility = value ? DataGridHeadersVisibility.All : DataGridHeadersVisibility.None;
            }
        }
        /// <summary>
        /// The returned trigger carries only a vertical-centre setter and no Binding or Value, so
        /// whoever uses it has to supply the condition.
        /// </summary>
        public DataTrigger AddCentreAlignment()
        {
            DataTrigger trigger = new DataTrigger();
            trigger.Setters.Add(new Setter(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center));
            return trigger;
        }
        /// <summary>
        /// These style getters use FindResource, so a missing key throws instead of returning null.
        /// HRight returns the style keyed Underline.
        /// </summary>
        public Style Right()
        {
            return (Style)FindResource("Align_Right");
        }
        public Style Left()
        {
            return (Style)FindResource("Align_Left");
        }
        public Style Centre()
        {
            return (Style)FindResource("Align_Centre");
        }
        public Style HRight()
        {
            return (Style)FindResource("Underline");
        }
        /// <summary>
        /// Prefers the stored user layout and falls back to the default file. Errors are shown in a
        /// message box and give null, so callers must handle a missing table.
        /// </summary>
        public GridTable LoadColumns()
        {
            try
            {
                GridTable gt = LoadGrid();
                if (gt == null)
                    gt = LoadColumnsFromDefault();
                if (gt != null)
                {
                    return gt;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(FEHLER + ex.ToString(), "MibelixDataGrid:LoadColumns", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            return null;
        }
        /// <summary>
        /// Returns null when mKey is empty or no serializer exists. mTableInd is taken from the
        /// current user's TableIndex even when no layout for mKey is found.
        /// </summary>
        GridTable LoadGrid()
        {
            try
            {
                if (string.IsNullOrEmpty(mKey))
                    return null;
                // zuerst den Serializer holen und prüfen
                Serialiser = BralaLia.Serializer;
                if (Serialiser == null)
                    return null;

                // The Serialiser field set above is also used by LoadColumnsFromDefault for
                // AddGrid, so that fallback depends on this method having run first.
                GridTable gt = Serialiser.Grid(mKey);
                mTableInd = Serialiser.CurUser.Grid.TableIndex;
                if (gt != null)
                {
                    // Stored layouts lose any RowData entry here. The hidden RowData column is
                    // added separately by AddRowDataColumn.
                    gt = CheckColumns(gt);
                    mGridTable = gt;
                    return gt;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(FEHLER + ex.ToString(), "MibelixGridBase:LoadGrid: " + mKey, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            return null;
        }
        /// <summary>
        /// The default file is read with its own MibelixSerializer. A table found there is appended
        /// to the shared serializer, and mTableInd becomes its new last index; for example, 12
        /// existing grids give index 12.
        /// </summary>
        GridTable LoadColumnsFromDefault()
        {
            try
            {
                // The default file lives in FixData; the setting value is used as a prefix, so it
                // must end with a path separator.
                string flnm = BralaLia.GetSetting(BralaLia.mibelixSettings.BankOFolder) + @"Options.aop10";
                // A missing file and a missing table each show their own message box and end in
                // null.
                if (System.IO.File.Exists(flnm))
                {
                    MibelixSerializer grSer = new MibelixSerializer(flnm);
                    GridTable gt = grSer.Grid(mKey);
                    if (gt != null)
                    {
                        Serialiser.AddGrid(gt);
                        mTableInd = Serialiser.CurUser.Grid.Count - 1;
                        mGridTable = gt;
                        return gt;
                    }
                    else
                        MessageBox.Show("Konnte Tabellenbeschreibung für die Seite >" + mKey + "< nicht finden.\r\n" + flnm, "MibelixGridBase:LoadColumnsFromDefault", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else

                    MessageBox.Show("Die Datei >" + flnm + "< existiert nicht!", "MibelixGridBase:LoadColumnsFromDefault", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (Exception ex)
            {
                MessageBox.Show(FEHLER + ex.ToString(), "MibelixGridBase:LoadColumnsFromDefault", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            return null;
        }
        /// <summary>
        /// Walks backwards so RemoveAt does not shift entries still to be visited. For example, [A,
        /// RowData, RowData] removes index 2 and then index 1, leaving [A]. The same instance is
        /// returned.
        /// </summary>
        GridTable CheckColumns(GridTable gt)
        {
            for (int i = gt.Columns.Count - 1; i > -1; i--)
            {
                GridColumn gc = gt.Columns[i];
                if (gc.Name == "RowData")
                    gt.Columns.RemoveAt(i);
            }

            return gt;
        }
        public void AddCheckBoxColumn(GridColumn gc, ColumnFlags flags, bool bSortable)
        {

            DataGridCheckBoxColumn col = new DataGridCheckBoxColumn();

            // HeaderClicked and OnCBClicked use mCHKCol as the column to write to and to report.
            mCHKCol = gc.Index;
            // A column named "+" gets a checkbox in its header, and clicking it sets every row
            // through HeaderClicked. In Rechnungen mode that header checkbox also gets the Uid
            // HeaderCheck.
            if (gc.Name == "+")
            {
                MibelixCheckBox chk = new MibelixCheckBox();
                chk.Content = "+";
                chk.Width = 20;
                chk.VerticalAlignment = VerticalAlignment.Center;
                chk.Margin = new Thickness(3, 0, 0, 0);
                chk.Click += HeaderClicked;
                if (mModus == eModus.Rechnungen)
                {
                    chk.Uid = "HeaderCheck";
                }
                col.Header = chk;
            }
            else
            {
                col.Header = gc.Name;
            }

            col.HeaderStyle = MibelixStyles.DataGridHeaderStyle(mGrid, gc.Align, true);
            col.MinWidth = 28;
            col.Width = new DataGridLength(gc.Width, gc.WidthUnit);
            col.DisplayIndex = gc.Index;
            
            // Two-way binding lets ticking a cell write back to the property named by gc.Binding.
            Binding ds = new Binding(gc.Binding);
            ds.Mode = BindingMode.TwoWay;
            col.Binding = ds;

            // In Rueck_SammelUms mode, each row item's CHKVisibility property drives the
            // checkbox's Visibility. DataGridRow.VisibilityProperty is the shared UIElement
            // property, so it applies to the CheckBox.
            if (mModus == eModus.Rueck_SammelUms)
            {
                Style elementStyle = new Style();
                elementStyle.TargetType = typeof(CheckBox);
                Setter setter = new Setter();
                setter.Property = DataGridRow.VisibilityProperty;
                setter.Value = new Binding("CHKVisibility");
                elementStyle.Setters.Add(setter);
                elementStyle.Setters.Add(new Setter(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center));
                col.ElementStyle = elementStyle;
            }

            col.Visibility = (flags.Visible ? Visibility.Visible : Visibility.Hidden);
            col.CanUserReorder = !flags.CannotReorder;
            col.CanUserResize = !flags.CannotResize;
            // Sorting here follows flags.CannotResort.
            col.CanUserSort = !flags.CannotResort;

            mGrid.Columns.Add(col);

            // The column whose header text equals msColSort becomes mCol, the column that
            // SetSortColumn sorts by.
            if (col.Header.ToString() == msColSort)
                mCol = col;
        }
        /// <summary>
        /// Tests the column by comparing its ToString text with the full type name of
        /// DataGridCheckBoxColumn. On a match, mCHKCol becomes the current column's DisplayIndex.
        /// </summary>
        public bool IsCheckBoxColumn()
        {

            DataGridColumn col = mGrid.CurrentCell.Column;
            if (col != null)
            {
                if (col.ToString() == "System.Windows.Controls.DataGridCheckBoxColumn")
                {
                    mCHKCol = col.DisplayIndex;
                    return true;
                }
            }
            return false;
        }
        private void HeaderClicked(object sender, RoutedEventArgs e)
        {
            CheckBox cb = e.OriginalSource as CheckBox;
            // The header checkbox's IsChecked is cast directly to bool, so it has to be true or
            // false here.
            bool check = (bool)cb.IsChecked;
            // For HierarchieGrid, every RowDef in the DataContext's Display gets IsSelected.
            // Otherwise SetBool writes the state into column mCHKCol for rows 0 to Rows-1.
            if(mGridTyp == eGridTyp.HierarchieGrid)
            {
                GridDef gd = mGrid.DataContext as GridDef;
                if (gd == null) return;
                foreach(RowDef rowDef in gd.Display)
                {
                    rowDef.IsSelected = check;
                }

            }
            else
                for (int i = 0; i < Rows; i++)
                {
                    SetBool(i, mCHKCol, check);
                }

            // The delegate is copied to a local before the null check, so a subscriber removed
            // between the check and the call cannot cause a null invocation.
            CheckBoxHeaderClickedEventHandler tmp = GridBaseHeaderClicked;
            if (tmp != null)
            {
                tmp(check);

            }
        }
        /// <summary>
        /// Raises HotKeyDelete. Nothing happens when no handler is attached.
        /// </summary>
        public void OnHotKeyDelete()
        {
            DeleteClickedEventHandler tmp = HotKeyDelete;
            if (tmp != null)
            {
                tmp();

            }
        }
        private void OnCBClicked(object sender, RoutedEventArgs e)
        {
            CheckBox cb = e.OriginalSource as CheckBox;
            bool check = (bool)cb.IsChecked;
            CheckBoxCheckedEventHandler tmp = GridBaseChecked;
            if (tmp != null)
            {
                // The row passed on is mRow as last set elsewhere, not a row taken from the
                // clicked checkbox. The third argument is always 0.
                tmp(mRow, mCHKCol, 0, check);

            }
        }

        /// <summary>
        /// Builds a template column whose cells show a 14 by 14 image. The image source binds to
        /// the property named gc.Name through StatusToImageConverter, while sorting uses
        /// gc.Binding.
        /// </summary>
        public void AddImageColumn(GridColumn gc, ColumnFlags flags, bool bSortable)
        {
            DataGridTemplateColumn tmpldCol = new DataGridTemplateColumn();

            tmpldCol.Header = gc.Name; //Column Header
            tmpldCol.HeaderStyle = MibelixStyles.DataGridHeaderStyle(mGrid, gc.Align, true);
            tmpldCol.Width = new DataGridLength(gc.Width, gc.WidthUnit);
            tmpldCol.DisplayIndex = gc.Index;

            double imgHeight = 14;
            FrameworkElementFactory factory = new FrameworkElementFactory(typeof(Image));
            Binding bind = new Binding(gc.Name);
            bind.Converter = new StatusToImageConverter();
            factory.SetValue(Image.SourceProperty, bind);
            factory.SetValue(Image.WidthProperty, imgHeight);
            factory.SetValue(Image.HeightProperty, imgHeight);
            DataTemplate dataTemplate = new DataTemplate();
            dataTemplate.VisualTree = factory;
            tmpldCol.CellTemplate = dataTemplate;

            tmpldCol.Visibility = (flags.Visible ? Visibility.Visible : Visibility.Hidden);
            tmpldCol.CanUserReorder = !flags.CannotReorder;
            tmpldCol.CanUserResize = !flags.CannotResize;
            tmpldCol.SortMemberPath = gc.Binding;
            tmpldCol.CanUserSort = bSortable;

            // The mouse-over cell style applies only when the global mode is Ausw_Gespeichert.
            // TryFindResource gives null rather than throwing if the style is absent.
            if (Global.gModus == eModus.Ausw_Gespeichert)
            {
                Style st = TryFindResource("DataGridCellMouseOverStyle") as Style;
                tmpldCol.CellStyle = st;
            }
            mGrid.Columns.Add(tmpldCol);

            if (tmpldCol.Header.ToString() == msColSort)
                mCol = tmpldCol;
        }
        /// <summary>
        /// Both bindings read the same gc.Binding value: ItemsSourceConverter turns it into the
        /// item list, and SelectedItemConverter turns it into the selected index. This column never
        /// becomes mCol.
        /// </summary>
        public void AddComboBoxColumn(GridColumn gc, bool bVisible, bool bSortable)
        {
            DataGridTemplateColumn tmpldCol = new DataGridTemplateColumn();

            //Get the column value using gridColumn.Binding property
            tmpldCol.Header = gc.Name; //Column Header

            // The factory creates one ComboBox per realised cell, and each one reports its
            // selection changes to cboSelect_Changed.
            FrameworkElementFactory factory = new FrameworkElementFactory(typeof(ComboBox));

            Binding bind = new Binding(gc.Binding);
            bind.Mode = BindingMode.TwoWay;
            bind.Converter = new ItemsSourceConverter();

            Binding selected = new Binding(gc.Binding);
            selected.Converter = new SelectedItemConverter();
            selected.Mode = BindingMode.TwoWay;

            factory.SetValue(ItemsControl.ItemsSourceProperty, bind);
            factory.SetValue(Selector.SelectedIndexProperty, selected);
            factory.AddHandler(Selector.SelectionChangedEvent, new SelectionChangedEventHandler(cboSelect_Changed));

            DataTemplate dataTemplate = new DataTemplate();
            dataTemplate.VisualTree = factory;
            tmpldCol.CellTemplate = dataTemplate;
            tmpldCol.HeaderStyle = MibelixStyles.DataGridHeaderStyle(mGrid, gc.Align, true);
            tmpldCol.Width = new DataGridLength(gc.Width, gc.WidthUnit);

            tmpldCol.SortMemberPath = gc.Binding;
            tmpldCol.CanUserSort = bSortable;

            tmpldCol.DisplayIndex = gc.Index;
            tmpldCol.Visibility = (bVisible ? Visibility.Visible : Visibility.Hidden);

            mGrid.Columns.Add(tmpldCol);
            // mCBCol marks that a combo box column exists. SelectRowWithID checks it, and
            // cboSelect_Changed writes into that column.
            mCBCol = gc.Index;

        }
        private void cboSelect_Changed(object sender, SelectionChangedEventArgs e)
        {
            ComboBox mBox = sender as ComboBox;
            if (mBox == null) return;

            CBItem cbi = mBox.SelectedItem as CBItem;
            if (cbi == null) return;
            // Changes are only counted until the shared static counter Global.gAnzChecks exceeds
            // mTable's row count. For example, with 3 rows, events one to three only count, the
            // fourth is handled, and every later one is handled directly.
            if (!mDoCBSelectChanged)
            {
                Global.gAnzChecks++;
                mDoCBSelectChanged = (Global.gAnzChecks > mTable.Rows.Count);
            }
            if (mDoCBSelectChanged)
            {
                if (mRow < 0) return;
                // The text stored in column mCBCol is "row:index". For example, row 4 with the
                // third entry chosen gives "4:2". Subscribers receive mRow and the CBItem's ID
                // instead.
                int nID = mRow;
                string txt = nID.ToString() + ":" + mBox.SelectedIndex.ToString();
                SetText(mRow, mCBCol, txt);
                ComboBoxSelectionChangedEventHandler tmp = CBBaseSelectionChanged;
                if (tmp != null)
                {
                    tmp(mRow, 0, cbi.ID);
                }
            }
        }

        /// <summary>
        /// The text is green. gc.Align values 0, 1 and 2 map to left, right and centre, and any
        /// other value keeps the default alignment.
        /// </summary>
        public void AddHyperlinkColumn(GridColumn gc, bool bVisible, bool bSortable)
        {
            DataGridHyperlinkColumn col = new DataGridHyperlinkColumn();
            col.Header = gc.Name;
            col.Width = new DataGridLength(gc.Width, gc.WidthUnit);
            col.DisplayIndex = gc.Index;
            Style elementStyle = new Style();
            elementStyle.TargetType = typeof(TextBlock);
            elementStyle.Setters.Add(new Setter(TextBlock.ForegroundProperty, Brushes.Green));
            switch (gc.Align)
            {
                case 0:
                    elementStyle.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Left));
                    break;
                case 1:
                    elementStyle.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Right));
                    break;
                case 2:
                    elementStyle.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Center));
                    break;
            }
            col.ElementStyle = elementStyle;

            col.Binding = new Binding(gc.Binding);
            col.Visibility = (bVisible ? Visibility.Visible : Visibility.Hidden);
            col.CanUserSort = bSortable;

            mGrid.Columns.Add(col);

            if (col.Header.ToString() == msColSort)
                mCol = col;

        }
        /// <summary>
        /// With bRowNumber set, each call adds another hidden RowNumber column. A hidden RowData
        /// column is added only when no column already has that header text, so repeated calls add
        /// at most one.
        /// </summary>
        public void AddRowDataColumn(bool bRowNumber = false)
        {
            DataGridTextColumn col = new DataGridTextColumn();
            if (bRowNumber)
            {
                col.Header = "RowNumber";
                col.Visibility = Visibility.Hidden;

                mGrid.Columns.Add(col);
            }
            

            foreach (DataGridColumn ccol in mGrid.Columns)
            {
                if (ccol.Header.ToString() == "RowData")
                    return;        //Sie sind schon da!
            }
            col = new DataGridTextColumn();
            col.Header = "RowData";
            col.Visibility = Visibility.Hidden;

            mGrid.Columns.Add(col);
        }
        /// <summary>
        /// Returns mCol's header text, or an empty string when no column matched msColSort.
        /// </summary>
        public string GetSortColumn()
        {
            if (mCol != null)
                return mCol.Header.ToString();
            else
                return "";
        }
        /// <summary>
        /// Picks sort descriptions by mKey and mModus, with the first matching branch deciding. Any
        /// exception ends the method silently.
        /// </summary>
        public void SetSortColumn()
        {
            try
            {
                if (mModus == eModus.UmsVorschau)
                    return;     // schon geschehen
                // For the Kontenmedien and Sammel_Verschieben keys, sorting is removed and users
                // can no longer sort columns at all.
                if (mKey == eModus.Kontenmedien.ToString() ||
                    mKey == eModus.Sammel_Verschieben.ToString())
                {
                    mGrid.Items.SortDescriptions.Clear();
                    mGrid.CanUserSortColumns = false;

                    return;
                }

                // For keys starting with Ausw_Gespeichert, SortKey is added first, so rows are
                // grouped by SortKey ascending and ordered by mCol in the chosen direction within
                // each group.
                if (mKey.IndexOf(eModus.Ausw_Gespeichert.ToString()) == 0)
                {
                    mGrid.Items.SortDescriptions.Clear();
                    ListSortDirection lsd = (mbColSortAsc ? ListSortDirection.Ascending : ListSortDirection.Descending);
                    SortDescription colsortdescription = new SortDescription(mCol.SortMemberPath, lsd);
                    SortDescription sortdescription = new SortDescription("SortKey", ListSortDirection.Ascending);
                    mCol.SortDirection = lsd;
                    // Add the new sort description
                    mGrid.Items.SortDescriptions.Add(sortdescription);
                    mGrid.Items.SortDescriptions.Add(colsortdescription);
                    return;
                }
                
                if (mCol != null)
                {
                    mGrid.Items.SortDescriptions.Clear();
                    ListSortDirection lsd = (mbColSortAsc ? ListSortDirection.Ascending : ListSortDirection.Descending);
                    if (mKey == eModus.Kontenverwaltung.ToString())
                    {
                        // For Kontenverwaltung, a Sortierung or Sort. column is redirected to sort
                        // on SortKey.
                        if (mCol.Header.ToString() == "Sortierung" || mCol.Header.ToString() == "Sort.")
                            mCol.SortMemberPath = "SortKey";
                    }
                    else
                    if (mKey.IndexOf(eModus.Kontoauszug.ToString()) > -1)
                    {
                        SortDescription colsortdescription = new SortDescription(mCol.SortMemberPath, lsd);
                        mCol.SortDirection = lsd;
                        return;
                    }
                    else
                    if (mKey == eModus.Start_Umsatz.ToString() ||
                        mModus == eModus.NeueUmsätze || 
                        mModus == eModus.Planung_Umsatz ||
                        mModus == eModus.Start_NeuUmsätze)
                    {
                        // These keys and modes always sort by Datum, whatever mCol's own path is,
                        // and msColSort is set to Datum.
                        SortDescription colsortdescription = new SortDescription("Datum", lsd);
                        mGrid.Items.SortDescriptions.Add(colsortdescription);
                        msColSort = "Datum";
                        mCol.SortDirection = lsd;
                        return;
                    }
                    else
                        if(mKey == "Umsätze2")
                    {
                        // For Umsätze2, KontoID comes first when the flag is set, then mCol, then
                        // BuchungsID in the same direction as a tiebreaker. For example, with the
                        // flag on and mCol on Datum the order is KontoID, Datum, BuchungsID.
                        if (BralaLia.Flag.UmsSortKonto)
                            mGrid.Items.SortDescriptions.Add(new SortDescription("KontoID", lsd));
                        if (mCol.SortMemberPath != "BuchungsID")
                        {
                            mGrid.Items.SortDescriptions.Add(new SortDescription(mCol.SortMemberPath, lsd));
                            mGrid.Items.SortDescriptions.Add(new SortDescription("BuchungsID", lsd));
                        }
                        else
                            mGrid.Items.SortDescriptions.Add(new SortDescription(mCol.SortMemberPath, lsd));
                    }
                    else
                        if (mKey.IndexOf( eModus.Auf_Offen.ToString()) == 0)
                    {
                        // For keys starting with Auf_Offen, mCol sorts first and RowData ascending
                        // breaks ties.
                        mGrid.Items.SortDescriptions.Clear();
                        SortDescription colsortdescription = new SortDescription(mCol.SortMemberPath, lsd);
                        SortDescription sortdescription = new SortDescription("RowData", ListSortDirection.Ascending);
                        mCol.SortDirection = lsd;
                        mGrid.Items.SortDescriptions.Add(colsortdescription);
                        mGrid.Items.SortDescriptions.Add(sortdescription);
                    }
                    else
                    {
                        SortDescription colsortdescription = new SortDescription(mCol.SortMemberPath, lsd);
                        mGrid.Items.SortDescriptions.Add(colsortdescription);
                    }

                    // MARKUP erstmal alle löschen
                    foreach (DataGridColumn cmpCol in mGrid.Columns)
                    {
                        // Sort arrows are cleared only on columns that come before mCol in the
                        // collection. The loop stops at mCol, so later columns keep any
                        // SortDirection they already had.
                        if (cmpCol == mCol)
                        {
                            cmpCol.SortDirection = lsd;
                            mCol.SortDirection = lsd;
                            break;
                        }
                        else
                            cmpCol.SortDirection = null;
                        
                    }
                }
            }
            catch
            {
            }
        }  


    }

}
