/*
 * Sorts, binds and persists the rows and columns of a grid control built on a WPF DataGrid. Rows
 * live in the DataTable mTable plus parallel lists indexed by row (outline levels, merged rows and
 * their texts, bold rows). SetItemSource binds the grid either straight to the table's DefaultView
 * or, for hierarchy and turnover grids, to a GridDef built in SetHierarchieItemSource, which may
 * sort it through SortGridDef and SortRowDef using the current sort column msColSort and direction
 * mbColSortAsc. Column moves are mirrored into the DataTable and the GridColumn list, and Save
 * writes column widths, positions and sort state back into the current user's grid settings.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Mibelix.Banco.Serialize;

namespace Mibelix.Banco.Grids
{
    public partial class MibelixGridBase : UserControl
    {
        /// <summary>
        /// Rebuilds mGridDef.Source as a new ObservableCollection in the requested order and
        /// returns true, or returns false when no list comes back or, in Start_Umsatz mode, when
        /// the sort column is not one of the six known names. With merged rows the top-level order
        /// follows MergeIndex and only the children are sorted by the column.
        /// </summary>
        public bool SortGridDef()
        {
            bool bRet;

            // Merged rows are recognised either by the GridDef flag or by entries in
            // lstMergedRows, such as the info row added by SetHierarchieItemSource.
            if (mGridDef.isMerged || lstMergedRows.Count > 0)
            {
                ObservableCollection<RowDef> oSource = new ObservableCollection<RowDef>();
                 List<RowDef> lSource = null;
                // Top-level rows are ordered by MergeIndex. SortRowDef with its default
                // bChildren=true then sorts only each row's Children, so this order stays.
                lSource = mGridDef.Source.OrderBy(si => si.MergeIndex).ToList();
                
                // SortRowDef returns the same list instance when it sorts children, so a null
                // result comes only from a null input.
                lSource = SortRowDef(lSource);
                if (lSource != null)
                {
                    foreach (RowDef stt in lSource)
                    {
                        oSource.Add(stt);
                    }
                    mGridDef.Source = oSource;
                    bRet = true;
                }
                else
                    bRet = false;
            }
            else
            {
                ObservableCollection<RowDef> oSource = new ObservableCollection<RowDef>();
                List<RowDef> lSource = null;
                // The list is copied, so the reassignments below never touch mGridDef.Source until
                // the new collection is assigned.
                lSource = mGridDef.Source.ToList();

                // In Start_Umsatz mode the sort column is mapped to fixed cell positions 2 to 7
                // instead of the column index lists that SortRowDef uses.
                if (mModus == eModus.Start_Umsatz)
                {
                    // The trailing break ends the loop after the first pass, so the switch runs at
                    // most once. On an empty list it does not run, and an empty collection is
                    // assigned with a true result.
                    foreach (RowDef item in lSource)
                    {
                        // Datum, Kategorie, Name and Verwendungszweck compare the cell text as
                        // strings. Betrag and Saldo parse it as decimal with the current culture,
                        // so an empty or non-numeric amount cell throws a FormatException out of
                        // this method.
                        switch (msColSort)
                        {
                            case "Datum":
                                if (mbColSortAsc)
                                    lSource = lSource.OrderBy(si => si.Cells[2].cell).ToList();
                                else
                                    lSource = lSource.OrderByDescending(si => si.Cells[2].cell).ToList();
                                break;
                            case "Kategorie":
                                if (mbColSortAsc)
                                    lSource = lSource.OrderBy(si => si.Cells[3].cell).ToList();
                                else
                                    lSource = lSource.OrderByDescending(si => si.Cells[3].cell).ToList();
                                break;
                            case "Name":
                                if (mbColSortAsc)
                                    lSource = lSource.OrderBy(si => si.Cells[4].cell).ToList();
                                else
                                    lSource = lSource.OrderByDescending(si => si.Cells[4].cell).ToList();
                                break;
                            case "Verwendungszweck":
                                if (mbColSortAsc)
                                    lSource = lSource.OrderBy(si => si.Cells[5].cell).ToList();
                                else
                                    lSource = lSource.OrderByDescending(si => si.Cells[5].cell).ToList();
                                break;
                            // Numeric ordering puts "9,50" before "10,00", while string ordering
                            // would put "10,00" first.
                            case "Betrag":
                                if (mbColSortAsc)
                                    lSource = lSource.OrderBy(si => decimal.Parse(si.Cells[6].cell)).ToList();
                                else
                                    lSource = lSource.OrderByDescending(si => decimal.Parse(si.Cells[6].cell)).ToList();
                                break;
                            case "Saldo":
                                if (mbColSortAsc)
                                    lSource = lSource.OrderBy(si => decimal.Parse(si.Cells[7].cell)).ToList();
                                else
                                    lSource = lSource.OrderByDescending(si => decimal.Parse(si.Cells[7].cell)).ToList();
                                break;
                            // An unknown or empty msColSort leaves mGridDef.Source unchanged and
                            // reports false.
                            default:
                                bRet = false;
                                return bRet;
                        }
                        // This break leaves the foreach, so no second ordering pass follows.
                        break;
                    }
                }
                else
                {
                    // bChildren=false makes SortRowDef order the top-level rows themselves instead
                    // of their children.
                    lSource = SortRowDef(lSource, false);
                }
                if (lSource != null)
                {
                    foreach (RowDef stt in lSource)
                    {
                        oSource.Add(stt);
                    }
                    mGridDef.Source = oSource;
                    bRet = true;
                }
                else
                    bRet = false;
            }
            return bRet;
        }

        /// <summary>
        /// Returns rdList ordered by the column named in msColSort. It maps the name to a cell
        /// index through lstColumnName/lstColumnIndex, or through the Rueck lists in
        /// Rueck_SammelUms mode. With bChildren=false it returns a new, sorted list of the given
        /// rows. With bChildren=true it keeps the row order and replaces each row's Children with a
        /// sorted list, returning the same list instance. Any column that cannot be resolved
        /// returns rdList untouched.
        /// </summary>
        private List<RowDef> SortRowDef(List<RowDef> rdList, bool bChildren = true)
        {
            int i;
            List<RowDef> oSource, newList;
            bool IsCurrency;
            List<RowDef> lRet;

            // No sort column means no sorting; the input comes back as is.
            if (string.IsNullOrEmpty(msColSort))
                lRet = rdList;
            else
            {
                oSource = rdList;
                newList = new List<RowDef>();
                i = 0;

                // The name list gives the position of the column and the parallel index list gives
                // the cell index to read. For example, if "Betrag" is third in lstColumnNameRueck,
                // lstColumnIndexRueck[2] holds its cell index.
                if (mModus == eModus.Rueck_SammelUms)
                {
                    i = lstColumnNameRueck.IndexOf(msColSort);
                    if (i < 0)
                    {
                        lRet = rdList;
                        goto _ende;
                    }
                    i = lstColumnIndexRueck[i];
                    // Rueck mode accepts cell indexes 2 to 9 here. The general check below then
                    // narrows every mode to 0 to 7, so Rueck indexes 8 and 9 also return the list
                    // unsorted.
                    if (i < 2 || i > 9)
                    {
                        lRet = rdList;
                        goto _ende;
                    }
                }
                else
                {
                    // Outside Rueck mode only the name has to be found. The range is checked after
                    // the mapping.
                    i = lstColumnName.IndexOf(msColSort);
                    if (i < 0)
                    {
                        lRet = rdList;
                        goto _ende;
                    }
                    i = lstColumnIndex[i];
                }                
                // Only these two column names get numeric ordering, and only on the children path.
                IsCurrency = msColSort == "Betrag" || msColSort == "Saldo" ? true : false;


                // Cell indexes outside 0 to 7 are not sorted, whatever the mode.
                if (i < 0 || i > 7)
                    lRet=rdList;
                else if (!bChildren)
                {
                    // Jahr sorts by the year cell and then by the next cell (i + 1), both parsed
                    // as decimal, in the same direction. A non-numeric value throws, because this
                    // path has no fallback.
                    if (msColSort == "Jahr")
                    {
                        if (mbColSortAsc)
                            newList = oSource.OrderBy(si => decimal.Parse(si.Cells[i].cell)).ThenBy(si => decimal.Parse(si.Cells[i + 1].cell)).ToList();
                        else
                            newList = oSource.OrderByDescending(si => decimal.Parse(si.Cells[i].cell)).ThenByDescending(si => decimal.Parse(si.Cells[i + 1].cell)).ToList();
                    }
                    else if (msColSort == "Auszug")
                    {
                        // Auszug uses the previous cell (i - 1) as its tie-breaker. So with Auszug
                        // at cell 5, rows with equal cell 5 are ordered by cell 4.
                        if (mbColSortAsc)
                            newList = oSource.OrderBy(si => decimal.Parse(si.Cells[i].cell)).ThenBy(si => decimal.Parse(si.Cells[i - 1].cell)).ToList();
                        else
                            newList = oSource.OrderByDescending(si => decimal.Parse(si.Cells[i].cell)).ThenByDescending(si => decimal.Parse(si.Cells[i - 1].cell)).ToList();
                    }
                    else
                    {
                        // All other columns on the top-level path compare raw cell strings,
                        // including amounts.
                        if (mbColSortAsc)
                            newList = oSource.OrderBy(si => si.Cells[i].cell).ToList();
                        else
                            newList = oSource.OrderByDescending(si => si.Cells[i].cell).ToList();
                    }
                    lRet = newList;
                }
                else
                {
                    
                    // Each parent row is handled on its own. Children are never moved between
                    // parents, and the parents keep their incoming order.
                    foreach (RowDef rdt in oSource)
                    {                        
                        // Rows without children are skipped, so their empty Children collection is
                        // never replaced.
                        if (rdt.Children.Count == 0)
                            continue;
                        // Children with an empty cell in the sort column are left out of the
                        // sorting and appended after the sorted ones before Children is
                        // replaced below.
                        newList = rdt.Children.Where(r => !string.IsNullOrEmpty(r.Cells[i].cell)).ToList();
                        // An empty filtered list skips ordering and starts from a fresh list, so
                        // only the empty-cell children get appended.
                        if(newList.Count!=0)
                        {
                            // Currency children are compared as double values so that amounts
                            // order by size rather than by text.
                            if (IsCurrency)
                            {
                                // ToList forces the parsing inside the try, so a cell that does
                                // not parse raises the exception here and not later.
                                try
                                {
                                    if (mbColSortAsc)
                                        newList = newList.OrderBy(d => double.Parse(d.Cells[i].cell)).ToList();
                                    else
                                        newList = newList.OrderByDescending(d => double.Parse(d.Cells[i].cell)).ToList();
                                }
                                catch
                                {
                                    // If any child amount fails to parse, the whole group falls
                                    // back to string ordering in the requested direction.
                                    if (mbColSortAsc)
                                        newList = newList.OrderBy(si => si.Cells[i].cell).ToList();
                                    else
                                        newList = newList.OrderByDescending(si => si.Cells[i].cell).ToList();
                                }
                            }
                            else
                            {
                                if (mbColSortAsc)
                                    newList = newList.OrderBy(si => si.Cells[i].cell).ToList();
                                else
                                    newList = newList.OrderByDescending(si => si.Cells[i].cell).ToList();
                            }                            
                        }
                        else
                            newList = new List<RowDef>();
                        // Children with empty cells keep their original relative order and always
                        // end up last, in both directions.
                        newList.AddRange(rdt.Children.Where(r => string.IsNullOrEmpty(r.Cells[i].cell)));
                        
                        // The Children property is replaced by a new list rather than reordered in
                        // place.
                        rdt.Children = newList;
 
                    }
                    // The parent list itself is returned. Only the children inside it were
                    // reordered.
                    lRet = oSource;                    
                }
            }
            _ende:
            return lRet;
        }

        /// <summary>
        /// Sets each grid column's DisplayIndex from the GridColumn whose Name equals the column
        /// header text. Grid columns with no match keep their position.
        /// </summary>
        public void ReorderColumns(List<GridColumn> lCs)
        {
            // Any exception, for example from a DisplayIndex the grid rejects, is swallowed.
            // Columns moved before it stay moved.
            try
            {
                foreach (DataGridColumn dgc in mGrid.Columns)
                {
                    foreach (GridColumn gc in lCs)
                    {
                        // The comparison uses Header.ToString(), so a column whose header is not
                        // plain text matches only if its string form equals the name.
                        if (dgc.Header.ToString() == gc.Name)
                        {
                            dgc.DisplayIndex = gc.Index;
                            break;
                        }
                    }
                }
            }
            catch
            { }
        }

        /// <summary>
        /// reorder columns in DataTable
        /// </summary>
        public void ReorderDataTable(System.Windows.Controls.DataGridColumnEventArgs e)
        {
            // Moves the table column named like the dragged grid column to the grid position it
            // was dropped at. This keeps DataTable ordinals in step with display order.
            string sColHeader = e.Column.Header.ToString();
            int displayIdx = e.Column.DisplayIndex;

            foreach (DataColumn dc in mTable.Columns)
            {
                if (dc.ColumnName == sColHeader)
                {
                    // SetOrdinal shifts the columns in between by one. With columns A,B,C, moving
                    // C to 0 gives C,A,B.
                    dc.SetOrdinal(displayIdx);
                    break;
                }
            }
        }
        // CBCOL - Add to reorder the Checkboxes correctly
        public int ReorderTableColumns(System.Windows.Controls.DataGridColumnEventArgs e, int CBCol = -1)
        {
            // Does the same move as ReorderDataTable and then renumbers lColumns to follow the new
            // table order. It returns the column's ordinal from before the move when CBCol is at
            // least 0, otherwise -1.
            string sColHeader = e.Column.Header.ToString();
            int displayIdx = e.Column.DisplayIndex;
            int ordinal = -1;

            foreach (DataColumn dc in mTable.Columns)
            {
                if (dc.ColumnName == sColHeader)
                {
                    // The old ordinal is only recorded when the caller asks for it through CBCol.
                    if (CBCol > -1)
                    {
                        ordinal = dc.Ordinal;
                    }
                    dc.SetOrdinal(displayIdx);
                    break;
                }
            }
            // Index counts only table columns that have a GridColumn of the same name. For
            // example, table columns RowData, Name, Betrag with GridColumns only for Name and
            // Betrag give Name index 0 and Betrag index 1.
            int i = 0;
            foreach (DataColumn dc in mTable.Columns)
            {
                foreach (GridColumn gc in lColumns)
                {
                    if (dc.ColumnName == gc.Name)
                    {
                        gc.Index = i;
                        i++;
                        break;
                    }
                }
            }
            // When a checkbox column is tracked, its display position is refreshed after the move,
            // using the first column whose string form equals the checkbox column's type name.
            if (mCHKCol > -1)
            {
                foreach (DataGridColumn dc in mGrid.Columns)
                {
                    if (dc.ToString() == "System.Windows.Controls.DataGridCheckBoxColumn")
                    {
                        mCHKCol = dc.DisplayIndex;
                        break;
                    }
                }
            }
            return ordinal;
        }

        /// <summary>
        /// returns the DataContext
        /// </summary>
        /// <returns></returns>
        public object GetDataContext()
        {
            // After SetHierarchieItemSource this is the GridDef built there. In table mode it is
            // whatever DataContext the grid has.
            return mGrid.DataContext;
        }

        #region properties

        /// <summary>
        /// DataTable used as BaseDataSource
        /// </summary>
        public DataTable BaseDataTable
        {
            // Setting the table does not rebind the grid. SetItemSource has to run afterwards.
            get { return mTable; }
            set { mTable = value; }
        }

        /// <summary>
        /// DataGrid.ItemSource property 
        /// </summary>
        public System.Collections.IEnumerable ITSource
        {
            // Passes straight through to the inner DataGrid, bypassing mTable and mGridDef.
            get { return mGrid.ItemsSource; }
            set { mGrid.ItemsSource = value; }
        }

        #endregion

        #region methods
        /// <summary>
        /// Binds the grid to its data. A null table, bNull=true or an empty table is first turned
        /// into a table with a single blank info row. Hierarchy and turnover grids are then bound
        /// through a GridDef. All other grids are bound to mTable.DefaultView and get their sort
        /// column applied, except in the two preview modes.
        /// </summary>
        public void SetItemSource (bool bNull = false)
        {
            if (mGridTyp != eGridTyp.UmsGrid_Detail)
                mGrid.RowDetailsVisibilityMode = DataGridRowDetailsVisibilityMode.Collapsed;
            Debug.WriteLine("setitemsource");
            // Outside the Details key the checkbox selection handling is switched off and the
            // global check counter is reset to zero.
            if (mKey != eModus.Details.ToString())
            {
                mDoCBSelectChanged = false;
                Global.gAnzChecks = 0;
            }
            // With bNull the existing table is dropped for a new, column-less one, so the info row
            // then has no cells.
            if(mTable == null|bNull)
            {
                mTable = new DataTable();
                InsertInfoRow();
            }
            else if (mTable.Rows.Count < 1)
            {
                InsertInfoRow();
            }
            else
            {
                // Both branches set the same heights. NaN lets each row size to its content above
                // the minimum.
                if (mGridTyp == eGridTyp.DetailsGrid || mModus == eModus.Details)
                {
                    mGrid.MinRowHeight = SetRowHeight();
                    mGrid.RowHeight = double.NaN;
                }
                else
                {
                    mGrid.MinRowHeight = SetRowHeight();
                    mGrid.RowHeight = double.NaN;
                }
            }
            // These grid types skip the DefaultView binding and the SetSortColumn call below.
            // Sorting for them happens inside SetHierarchieItemSource.
            if (mGridTyp == eGridTyp.HierarchieGrid || mGridTyp == eGridTyp.UmsGrid)
            {
                SetHierarchieItemSource();
                ResizeColumns();
                goto Nixda;
            }
            // Binding errors are ignored, and the grid then keeps its previous items.
            try
            {
                mGrid.ItemsSource = mTable.DefaultView;
                mGrid.Items.Refresh();
            }
            catch { }

            // The preview modes return before SetSortColumn, so no sort column is applied.
            if (mModus == eModus.Start_UmsVorschau || mModus == eModus.UmsVorschau)
                return;
            SetSortColumn();

        Nixda:
            return;
        }
        
        /// <summary>
        /// Builds a new GridDef from mTable and the row lists, styles it from the user's colour and
        /// grid settings, and makes it the DataContext. The lists lstOutlineLevel, lstMergedRows,
        /// lstMergedText and lstBoldRows must already describe mTable's rows. The constructor
        /// overload depends on grid type and mode, and in some modes the result is sorted before
        /// binding.
        /// </summary>
        public void SetHierarchieItemSource()
        {
            // Every branch below builds a new GridDef, so the current one is detached first.
            if (mGridDef != null)
                mGridDef.DetachRowEvents();
            // Visible row details together with a single row is the state InsertInfoRow leaves
            // behind. Row 0 is then turned into a merged row that shows a message.
            if (mGrid.RowDetailsVisibilityMode == DataGridRowDetailsVisibilityMode.Visible && mTable.Rows.Count == 1)
            {
                lstMergedRows.Add(0);
                if (Global.gModus == eModus.Planung_Umsatz)
                    lstMergedText.Add("Keine aktuellen Zahlungs-Eingänge in den Umsätzen vorhanden");
                else
                    lstMergedText.Add("keine Daten vorhanden");
            }
            // Turnover grids and the Kategorien and Zugänge_Medien keys use the short constructor
            // without merged or bold rows. Only Kategorien passes the last flag as true.
            if (mGridTyp == eGridTyp.UmsGrid || mKey == eModus.Kategorien.ToString() || mKey == eModus.Zugänge_Medien.ToString())
            {
                // The style assignments below are the same in all three branches, so a new style
                // setting has to be added to each of them.
                bool bCat = mKey == eModus.Kategorien.ToString();
                mGridDef = new GridDef(mTable, lstOutlineLevel, true, false, false, bCat);
                mGridDef.Hintergrund = Serialiser.Colors.Farben.GetColor(BanCoColors.eColors.TabellenFont);
                mGridDef.ZeileGerade = Serialiser.Colors.Tabellen.GetColor(GridColors.eGridColors.GeradeZeile); 
                mGridDef.ZeileUngerade = Serialiser.Colors.Tabellen.GetColor(GridColors.eGridColors.UnGeradeZeile);
                mGridDef.TextFarbe = Serialiser.Colors.Tabellen.GetColor(GridColors.eGridColors.TabLine);
                mGridDef.FontSize = Serialiser.CurUser.Option.Setting.GridFontSize;
                mGridDef.TabellenHorizontalLinie = Serialiser.Colors.Tabellen.GetColor(GridColors.eGridColors.TabHLine);
                mGridDef.TabellenVertikalLinie = Serialiser.Colors.Tabellen.GetColor(GridColors.eGridColors.TabVLine);
                mGridDef.GridLines = (DataGridGridLinesVisibility)Serialiser.CurUser.Option.Setting.GridLines;
                mGrid.DataContext = mGridDef;
            }
            else if(mbBudget)
            {
                // Budget grids take the merged and bold row lists and the expand flag, and always
                // show column 0.
                mGridDef = new GridDef(mTable, lstOutlineLevel, lstMergedRows, lstMergedText, lstBoldRows, mbExpandGrid);
                mGridDef.Hintergrund = Serialiser.Colors.Farben.GetColor(BanCoColors.eColors.TabellenFont);
                mGridDef.ZeileGerade = Serialiser.Colors.Tabellen.GetColor(GridColors.eGridColors.GeradeZeile);
                mGridDef.ZeileUngerade = Serialiser.Colors.Tabellen.GetColor(GridColors.eGridColors.UnGeradeZeile);
                mGridDef.TextFarbe = Serialiser.Colors.Tabellen.GetColor(GridColors.eGridColors.TabLine);
                mGridDef.FontSize = Serialiser.CurUser.Option.Setting.GridFontSize;
                mGridDef.TabellenHorizontalLinie = Serialiser.Colors.Tabellen.GetColor(GridColors.eGridColors.TabHLine);
                mGridDef.TabellenVertikalLinie = Serialiser.Colors.Tabellen.GetColor(GridColors.eGridColors.TabVLine);
                mGridDef.GridLines = (DataGridGridLinesVisibility)Serialiser.CurUser.Option.Setting.GridLines;
                // Column 0 must already exist here, otherwise indexing Columns throws.
                mGrid.Columns[0].Visibility = Visibility.Visible;
                mGrid.DataContext = mGridDef;
            }
            else
            {
                // Column 0 is hidden in Start_Umsatz when the first two rows both have outline
                // level 0 or there is only one row.
                bool bHstrVis = true;
                if (mKey == eModus.Start_Umsatz.ToString())
                {
                    // For example, outline levels [0, 0, 1] hide the column, while [0, 1, 1] keep
                    // it visible.
                    if (lstOutlineLevel.Count > 1)
                    {
                        if (lstOutlineLevel[0] == 0 && lstOutlineLevel[1] == 0)
                            bHstrVis = false;
                    }
                    else if (lstOutlineLevel.Count == 1) bHstrVis = false;

                    // The expand flag is true only while the GridDef is built for Start_Umsatz and
                    // is reset to false right after.
                    Global.gbExpandGrid = true;
                    mbExpandGrid = true;
                }
                // Boolean flags are derived from mKey for Rechnungen, Start_Umsatz, Kategorien and
                // Rueck_SammelUms, so the same key switches several behaviours at once.
                mGridDef = new GridDef(mTable, lstOutlineLevel, mKey == eModus.Rechnungen.ToString() || mKey == eModus.Start_Umsatz.ToString(), lstMergedRows, lstMergedText, lstBoldRows, mKey == eModus.Start_Umsatz.ToString(), mbExpandGrid, mKey == eModus.Kategorien.ToString(), mKey == eModus.Rechnungen.ToString(), mKey == eModus.Rueck_SammelUms.ToString());
                mGridDef.Hintergrund = Serialiser.Colors.Farben.GetColor(BanCoColors.eColors.TabellenFont);
                mGridDef.ZeileGerade = Serialiser.Colors.Tabellen.GetColor(GridColors.eGridColors.GeradeZeile);
                mGridDef.ZeileUngerade = Serialiser.Colors.Tabellen.GetColor(GridColors.eGridColors.UnGeradeZeile);
                mGridDef.TextFarbe = Serialiser.Colors.Tabellen.GetColor(GridColors.eGridColors.TabLine);
                mGridDef.FontSize = Serialiser.CurUser.Option.Setting.GridFontSize;
                mGridDef.TabellenHorizontalLinie = Serialiser.Colors.Tabellen.GetColor(GridColors.eGridColors.TabHLine);
                mGridDef.TabellenVertikalLinie = Serialiser.Colors.Tabellen.GetColor(GridColors.eGridColors.TabVLine);
                mGridDef.GridLines = (DataGridGridLinesVisibility)Serialiser.CurUser.Option.Setting.GridLines;
                if (mKey == eModus.Start_Umsatz.ToString())
                    mbExpandGrid = false;
                // Hidden keeps the column's layout space, unlike Collapsed.
                mGrid.Columns[0].Visibility = bHstrVis ? Visibility.Visible : Visibility.Hidden;
                if (mModus != eModus.Budgetplanung)
                {
                    // With no sort column chosen yet, these modes default to the Datum column in
                    // descending order.
                    if (mKey == eModus.Start_Umsatz.ToString() || mModus == eModus.Planung_Umsatz)
                    {
                        if (mCol == null)
                        {
                            foreach (DataGridColumn dgc in mGrid.Columns)
                            {
                                if (dgc.Header.ToString() == "Datum")
                                {
                                    mCol = dgc;
                                    mbColSortAsc = false;
                                    break;
                                }
                            }
                        }
                    }
                    // Evaluation grids are bound without any sorting.
                    if (!mbAuswertung)
                    {
                        if (mCol != null)
                        {
                            SetSortColumn();
                            // Kontenverwaltung, Rechnungen, Start_Umsatz, NeueUmsätze and
                            // Planung_Umsatz skip SortGridDef. Start_Umsatz is the exception: it
                            // sorts when the global mode is also Start_Umsatz and mSameModus is
                            // set.
                            if (mKey != eModus.Kontenverwaltung.ToString() && mModus != eModus.Rechnungen && mModus != eModus.Start_Umsatz && mModus != eModus.NeueUmsätze && mModus != eModus.Planung_Umsatz)
                                SortGridDef();
                            else
                            {
                                if (Global.gModus == eModus.Start_Umsatz && mSameModus)
                                    SortGridDef();
                            }
                        }
                    }
                }
                mGrid.DataContext = mGridDef;
                // Only Kontoauszug refreshes the hierarchy grid after the new DataContext is set.
                if(mModus==eModus.Kontoauszug)
                    RefreshHGrid();
            }
        }

        /// <summary>
        /// Shows another table's view without replacing mTable, so later calls that use mTable
        /// still see the old data.
        /// </summary>
        public void SetDataTable(DataTable newDT)
        {
            mGrid.ItemsSource = newDT.DefaultView;

            mGrid.Items.Refresh();
        }
        /// <summary>
        /// removes rows and clears all row-based lists
        /// </summary>
        public void Clear()
        {
            // Empties the table rows and replaces every row-indexed list with a new empty one,
            // then reapplies the look and collapses both option panels. Any exception stops the
            // remaining steps silently.
            try
            {
                // Hierarchy grids keep their ItemsSource, because they are bound through the
                // DataContext.
                if (mGridTyp != eGridTyp.HierarchieGrid)
                    mGrid.ItemsSource = null;
                if (mTable != null)
                    mTable.Rows.Clear();
                // New list instances are assigned instead of clearing the old ones, so code still
                // holding the old lists keeps their contents.
                lstOutlineLevel = new List<int>();
                lstBoldRows = new List<int>();
                lstRowData = new List<clsRowData>();
                lstMergedRows = new List<int>();
                lstUnsortedRows = new List<int>();
                lstMergedText = new List<string>();
                SelectedRowIDs = new List<int>();
                SetGridLookAndFeel();
                if (Exop_Sum != null)
                    Exop_Sum.CollapseOptions();
                if (Exop != null)
                    Exop.CollapseOptions();
            }
            catch
            {}
        }

        /// <summary>
        /// Records a row index in lstUnsortedRows. Clear empties the list again.
        /// </summary>
        public void DoNotSort(int row)
        {
            lstUnsortedRows.Add(row);
        }

        /// <summary>
        /// opens a new row in the base-table
        /// </summary>
        /// <param name="row">row-index</param>
        public void InsertRow(int row)
        {
            // The row lists are indexed by row, so every insert has to shift them too. A new row
            // gets outline level 0 and an empty image entry at the same index.
            mTable.Rows.InsertAt(mTable.NewRow(), row);
            lstOutlineLevel.Insert(row, 0);
            // Global.gCellImages is shared and must have at least row entries, or Insert throws.
            Global.gCellImages.Insert(row, "");
            // Merged and bold row indexes at or after the insert point move down by one. For
            // example, bold rows [2, 5] with an insert at 3 become [2, 6].
            for (int i = 0; i < lstMergedRows.Count; i++)
            {
                if (lstMergedRows[i] >= row)
                    lstMergedRows[i]++;
            }
            for (int i = 0; i < lstBoldRows.Count; i++)
            {
                if (lstBoldRows[i] >= row)
                    lstBoldRows[i]++;
            }
        }

        /// <summary>
        /// adds empty row to start rendering
        /// </summary>
        public void InsertInfoRow()
        {
            // Adds the blank row that SetItemSource uses for an empty table, with zero height.
            mTable.Rows.Add(mTable.NewRow());
            mGrid.RowHeight = 0;
            mGrid.MinRowHeight = 0;
            // Visible row details are the marker that SetHierarchieItemSource checks to show its
            // no-data text.
            mGrid.RowDetailsVisibilityMode = DataGridRowDetailsVisibilityMode.Visible;
            // The outline list is replaced so it holds exactly one entry for the single info row.
            lstOutlineLevel = new List<int>();
            lstOutlineLevel.Add(0);
        }
        public void InsertEmptyRow()
        {
            // Adds a blank row at the end without touching the row lists, so they are one entry
            // short unless the caller extends them.
            mTable.Rows.Add(mTable.NewRow());
        }


        #endregion

        #region format
        /// <summary>
        /// Copies the live column layout into lColumnsUnsorted and stores it with the sort state in
        /// the user's grid table at mTableInd. Nothing is saved in VopErgebnis mode, when lColumns,
        /// lColumnsUnsorted or mGridTable is null, or when mTableInd is negative.
        /// </summary>
        public void Save()
        {
            // Guard clauses jump to the shared return at Ende.
            if (mModus == eModus.VopErgebnis)
                goto Ende;
            if (lColumns == null)
                goto Ende;
            if (mGridTable == null)
                goto Ende;
            if (mTableInd < 0)
                goto Ende;
            
            
            // The break right after Remove is required, because continuing a foreach over a
            // changed List throws. Only the first RowData entry is removed.
            foreach (GridColumn gc in lColumns)
            {
                if (gc.Name == "RowData")
                {
                    // The removal happens before the lColumnsUnsorted check, so lColumns is
                    // trimmed even when nothing is saved.
                    lColumns.Remove(gc);
                    break;
                }
            }
            // Same pattern for the first RowNumber entry.
            foreach (GridColumn gc in lColumns)
            {
                if (gc.Name == "RowNumber")
                {
                    lColumns.Remove(gc);
                    break;
                }

            }
            // The null check comes after the removals above, so lColumns is already trimmed even
            // if the save stops here.
            if (lColumnsUnsorted == null)
                goto Ende;
           // Each grid column is matched to at most one GridColumn, and the inner break stops at
           // the first match.
           foreach (DataGridColumn dc in mGrid.Columns)
            {
                
                foreach (GridColumn gc in lColumnsUnsorted)
                {
                    // In UmsGrid_Detail the Expand column always gets index 0 and keeps its stored
                    // width unit.
                    if (mGridTyp == eGridTyp.UmsGrid_Detail)
                    {
                        if (gc.Name == dc.Header.ToString())
                        {
                            if (gc.Binding == "Expand")
                            {
                                gc.Width = Math.Round(dc.ActualWidth, 0);
                                gc.Index = 0;
                            }
                            else
                            {
                                gc.Width = Math.Round(dc.ActualWidth, 0);
                                gc.Index = dc.DisplayIndex;
                                // Auto widths are saved as pixel widths of the current
                                // ActualWidth, rounded to whole pixels. A column 87.6 pixels wide
                                // is stored as 88 Pixel.
                                if(dc.Width.UnitType == System.Windows.Controls.DataGridLengthUnitType.Auto)
                                    gc.WidthUnit = System.Windows.Controls.DataGridLengthUnitType.Pixel;
                                else
                                   gc.WidthUnit = dc.Width.UnitType;
                            }
                            break;
                        }
                        
                    }
                    else
                    {
                        // Kontenverwaltung matches by header text, except that the GridColumn
                        // Sortierung belongs to the grid column headed "Sort.".
                        if (mModus == eModus.Kontenverwaltung)
                        {
                            if (gc.Name == dc.Header.ToString())
                            {
                                gc.Width = Math.Round(dc.ActualWidth, 0);
                                gc.Index = dc.DisplayIndex;
                                if (dc.Width.UnitType == System.Windows.Controls.DataGridLengthUnitType.Auto)
                                    gc.WidthUnit = System.Windows.Controls.DataGridLengthUnitType.Pixel;
                                else
                                    gc.WidthUnit = dc.Width.UnitType;
                                break;
                            }
                            else
                            {
                                // Any other GridColumn whose name differs from the header is
                                // passed over, and the search goes on.
                                if (gc.Name == "Sortierung")
                                {
                                    if (dc.Header.ToString() == "Sort.")
                                    {
                                        gc.Width = Math.Round(dc.ActualWidth, 0);
                                        gc.Index = dc.DisplayIndex;
                                        if (dc.Width.UnitType == System.Windows.Controls.DataGridLengthUnitType.Auto)
                                            gc.WidthUnit = System.Windows.Controls.DataGridLengthUnitType.Pixel;
                                        else
                                            gc.WidthUnit = dc.Width.UnitType;
                                        break;
                                    }
                                }
                            }
                        }
                        else if(mModus == eModus.Zugänge_Medien)
                        {
                           // A column whose header is a StackPanel has no comparable header text.
                           // In Zugänge_Medien it is saved as the Bezeichnung column.
                           StackPanel s = dc.Header as StackPanel;
                            if (s != null)
                            {
                                // This applies to every StackPanel-headed column, so with more
                                // than one, the last one visited sets Bezeichnung.
                                if (gc.Name == "Bezeichnung")
                                {
                                    gc.Width = Math.Round(dc.ActualWidth, 0);
                                    gc.Index = dc.DisplayIndex;
                                    if (dc.Width.UnitType == System.Windows.Controls.DataGridLengthUnitType.Auto)
                                        gc.WidthUnit = System.Windows.Controls.DataGridLengthUnitType.Pixel;
                                    else
                                        gc.WidthUnit = dc.Width.UnitType;
                                    break;
                                }

                            }
                            else
                            {
                                if (gc.Name == dc.Header.ToString())
                                {
                                    gc.Width = Math.Round(dc.ActualWidth, 0);
                                    gc.Index = dc.DisplayIndex;
                                    if (dc.Width.UnitType == System.Windows.Controls.DataGridLengthUnitType.Auto)
                                        gc.WidthUnit = System.Windows.Controls.DataGridLengthUnitType.Pixel;
                                    else
                                        gc.WidthUnit = dc.Width.UnitType;
                                    break;
                                }
                            }

                        }
                        else
                        {
                            // All other modes match only by exact header text, so columns with
                            // non-text headers are not saved.
                            if (gc.Name == dc.Header.ToString())
                            {
                                gc.Width = Math.Round(dc.ActualWidth, 0);
                                gc.Index = dc.DisplayIndex;
                                if (dc.Width.UnitType == System.Windows.Controls.DataGridLengthUnitType.Auto)
                                    gc.WidthUnit = System.Windows.Controls.DataGridLengthUnitType.Pixel;
                                else
                                    gc.WidthUnit = dc.Width.UnitType;
                                break;
                            }
                        }
                    }
                }
            }
           // The whole unsorted column list, with the values updated above, becomes the stored
           // column set.
           mGridTable.Columns = lColumnsUnsorted;
            // Outside UmsGrid_Detail, an empty sort column is saved as SORT_NONE and the previous
            // SortCol is kept. Otherwise column and direction are both saved.
            if (mGridTyp != eGridTyp.UmsGrid_Detail)
            {
                if (string.IsNullOrEmpty(msColSort))
                {
                    mGridTable.SortDirection = SORT_NONE;
                }
                else
                {
                    mGridTable.SortCol = msColSort;
                    mGridTable.SortDirection = mbColSortAsc ? SORT_ASC : SORT_DSC;
                }
            }
            else
            {
                // UmsGrid_Detail stores only the direction, and only while sorting by Buchung.
                // SortCol itself is not written.
                if (msColSort == "Buchung")
                    mGridTable.SortDirection = mbColSortAsc ? SORT_ASC : SORT_DSC;
            }
            // The index must lie within the user's table list, and the updated entry replaces
            // whatever was there.
            Serialiser.CurUser.Grid.Tables[mTableInd] = mGridTable;
            Ende:
            return;
        }
        #endregion format
    }
}
