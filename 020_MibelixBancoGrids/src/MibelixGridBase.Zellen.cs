/*
 * Reads and writes cell values of the grid's backing DataTable mTable, either directly, through
 * its default view, or through the DataRowView bound to a realized DataGridRow. It also maps
 * column names and logical indices to display indices, and turns the WPF DataGrid's selection into
 * row IDs or row numbers. Several row-ID lookups read the ID from the last table column once
 * mbInit is set and from column 0 before. GetColIndex clears mColName and may set it again, and
 * SetText(int,int,string) reads it right afterwards to choose between writing by index and writing
 * by column name. Hierarchy grids keep their rows as RowDef objects in mGridDef, with outline
 * levels in lstOutlineLevel. The column-chooser menu from ShowPopupColumns writes its checkbox
 * states back into the column flags when it closes, then stores the grid table in the current
 * user's settings and redraws the columns.
 */
using Mibelix.Banco.Db;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Serialize;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Mibelix.Banco.Grids
{
    public partial class MibelixGridBase : UserControl
    {
        #region Funktion GetRowFromText
        /// <summary>
        /// es wird die Zeile gesucht, in der sich das Wort Text in col befindet
        /// </summary>
        /// <param name="Text"></param>
        /// <param name="col"></param>
        /// <returns></returns>
        public int GetRowFromText( string Text, string col)
        {
            // ID stays 0 when no row in the view holds Text, so 0 is the not-found result.
            int ID = 0;
            // GetColIndexByName returns 0 for an unknown name, so an unknown column silently
            // searches column 0.
            int c = GetColIndexByName(col);

            for (int row = 0; row < mTable.DefaultView.Count; row++)
            {
                // ToTable() builds a new table from the current view on every pass, so rows are
                // compared in view order, and the loop bound counts only the rows in the view.
                if (mTable.DefaultView.ToTable().Rows[row][c].ToString() == Text)
                {
                    // The first match in view order wins, and the comparison is an exact,
                    // case-sensitive string match. The ID comes from the second-to-last column: a
                    // cell "17" returns 17, and a non-numeric cell leaves ID at 0.
                    int.TryParse(mTable.DefaultView.ToTable().Rows[row][mTable.Columns.Count - 2].ToString(), out ID);
                    break;
                }
            }
            return ID;
        }

        /// <summary>
        /// Searches the view like GetRowFromText, but returns whether column 0 of the first row
        /// whose col cell equals Text reads TRUE in any letter case. No match gives false.
        /// </summary>
        public bool GetBoolFromText( string Text, string col)
        {
            int c = GetColIndexByName(col);

            for (int row = 0; row < mTable.DefaultView.Count; row++)
            {
                if (mTable.DefaultView.ToTable().Rows[row][c].ToString() == Text)
                {
                    return mTable.DefaultView.ToTable().Rows[row][0].ToString().ToUpper() == "TRUE";
                }
            }
            return false;
        }

        #endregion

        #region Funktion GetRowFromView
        /// <summary>
        /// Reads the second-to-last column of mTable row row, in table order rather than view
        /// order, and returns that number minus one. For example, a cell holding 5 gives 4; a cell
        /// that is not an integer returns row unchanged.
        /// </summary>
        public int GetRowFromView(int row)
        {
            string s = mTable.Rows[row][mTable.Columns.Count - 2].ToString();
            DataGridRow dgr = (DataGridRow)mGrid.ItemContainerGenerator.ContainerFromIndex(row);
            DataRowView drv = dgr != null ? dgr.Item as DataRowView : null;

            int r = 0;

            if (Int32.TryParse(s, out r)) return r - 1;
            else return row;
        }
        #endregion

        #region Funktion SetOutlineLevel
        /// <summary>
        /// lstOutlineLevel is padded with level 0 entries until index row exists. Setting row 5 on
        /// an empty list first adds six zeros, then overwrites entry 5.
        /// </summary>
        public void SetOutlineLevel(int row, int outline)
        {
            if (lstOutlineLevel.Count < row + 1)
            {
                while (lstOutlineLevel.Count < row + 1)
                {
                    lstOutlineLevel.Add(0);
                }
            }
            lstOutlineLevel[row] = outline;
        }
        #endregion
        #region Funktion GetOutlineLevel
        /// <summary>
        /// With bRow true, row indexes lstOutlineLevel directly and must already exist there,
        /// because reads do not pad. With bRow false, the argument is treated as a RowDef ID and
        /// looked up in the displayed hierarchy.
        /// </summary>
        public int GetOutlineLevel(int row, bool bRow = true)
        {
            if (bRow) return lstOutlineLevel[row];
            else return GetOutlineLevelID(row);
        }

        /// <summary>
        /// Walks the top-level RowDefs displayed by the GridDef that is the grid's DataContext. It
        /// returns the Level of the first RowDef whose ID matches, searching each row's children
        /// depth-first before moving on to the next sibling.
        /// </summary>
        int GetOutlineLevelID( int ID)
        {
            int level = 0;
            GridDef gd = (GridDef)mGrid.DataContext;

            foreach (RowDef rd in gd.Display )
            {
                if (rd.ID == ID) return rd.Level;
                if (rd.Children.Count > 0)
                {
                    level = GetOutlineLevel(rd, ID);
                    if (level > -1) return level;
                }
            }
            // Without a match the result is 0 when no top-level row had children to search, and -1
            // when at least one subtree was searched and missed.
            return level;
        }

        /// <summary>
        /// Recursive helper: returns the Level of the matching descendant of rd at any depth, or -1
        /// when none carries ID.
        /// </summary>
        int GetOutlineLevel( RowDef rd, int ID)
        {
            
            int level = -1;
            foreach (RowDef child in rd.Children)
            {
                if (child.ID == ID) return child.Level;
                if (child.Children.Count > 0)
                {
                    level = GetOutlineLevel(child, ID);
                    if (level > -1) return level;
                }
            }
            return -1;
        }

        #endregion


        #region SetBool /GetBool /SetCBItem /SetCBItems
        /// <summary>
        /// setzt ein Wahrheitsflag
        /// bei allen Grids in der Spalte von der CheckBox
        /// </summary>
        public void SetBool( int row, string colname, bool bText)
        {
            // DisplayIndex über den Spaltennamen holen
            // -> die DataTable hat sich dann!!!! geändert
            int c = GetColIndexByName(colname);
            // The name is resolved to a display index here, and the int overload then passes that
            // index through GetColIndex again.
            SetBool(row, c, bText);
        }

        /// <summary>
        /// Maps the logical column through GetColIndex and compares the cell text with "true" in
        /// any letter case. row indexes mTable.Rows directly, not the sorted or filtered view.
        /// </summary>
        public bool GetBool(int row, int col)
        {
            col = GetColIndex(col);
            return mTable.Rows[row][col].ToString().ToLower() == "true";
        }

        public bool GetBool( int row, string colname)
        {
            int c = GetColIndexByName(colname);      // DisplayIndex
            DataGridRow dgr;
            // For hierarchy grids the column is ignored, and the result is the IsSelected flag of
            // the RowDef at position row in the grid's Items.
            if (mGridTyp == eGridTyp.HierarchieGrid)
            {
                RowDef rd = (RowDef)mGrid.Items[row];
                if (rd != null)
                {
                    return rd.IsSelected;
                }
                else
                    return false;
            }
            else
            {
                // A container exists only for realized rows. When it exists, the value comes from
                // the DataRowView bound to it, so row is a position in the grid's items; the
                // fallbacks index mTable.Rows by table position instead.
                dgr = (DataGridRow)mGrid.ItemContainerGenerator.ContainerFromIndex(row);
                if (dgr != null)
                {
                    DataRowView drv = dgr.Item as DataRowView;
                    if (drv != null)
                        return drv.Row[c].ToString().ToUpper() == "TRUE";
                    else
                    {
                        if (String.IsNullOrEmpty(mTable.Rows[row][c].ToString()))
                            return false;
                        else return mTable.Rows[row][c].ToString().ToUpper() == "TRUE";
                    }
                }
                else
                {
                    // Without a container, a non-empty cell is cast straight to bool, so the
                    // column must hold a Boolean there. Empty text, which includes DBNull, gives
                    // false.
                    if (String.IsNullOrEmpty(mTable.Rows[row][c].ToString()))
                        return false;
                    else return (bool)mTable.Rows[row][c];
                }

            }
        }

        /// <summary>
        /// setzt ein Wahrheitsflag
        /// bei allen Grids in der Spalte von der CheckBox
        /// </summary>
        public void SetBool( int row, int col, bool bText)
        {
            // col is a logical column index mapped to its display index. Hierarchy grids skip the
            // container path and are written in mTable.
            col = GetColIndex(col);      
            DataGridRow dgr = (DataGridRow)mGrid.ItemContainerGenerator.ContainerFromIndex(row);
            if (dgr != null && mGridTyp != eGridTyp.HierarchieGrid)
            {
                if (dgr != null)
                {
                    DataRowView drv = dgr.Item as DataRowView;
                    // Writing through the container's DataRowView updates the row the grid shows
                    // at position row. That row can differ from mTable.Rows[row] when the view is
                    // sorted.
                    drv.Row[col] = bText;
                }
                else
                    mTable.Rows[row][col] = bText; // wenn das Grid noch nicht initialisiert ist


            }
            else
            {
                // Hierarchy grids, and rows without a realized container, are written at
                // mTable.Rows[row] by table position.
                mTable.Rows[row][col] = bText;
            }
        }


        /// <summary>
        /// Resolves the name, maps the result through GetColIndex again, and writes straight into
        /// mTable without looking at any grid container.
        /// </summary>
        public void SetBoolDepot( int row, string colname, bool bText)
        {
            // DisplayIndex über den Spaltennamen holen
            // -> die DataTable hat sich dann!!!! geändert
            int c = GetColIndexByName(colname);
            c = GetColIndex(c);
            mTable.Rows[row][c] = bText;        // wenn das Grid noch nicht initialisiert ist
        }

        #endregion

        #region Funktion SetText mit und ohne Colname/GetText/GetTextFromRow
        /// <summary>
        /// Wert in Spalte eintragen
        /// Wenn diese eine Combobox ist -> int als Wert auslesen (CBItem.IDx)
        /// Diee Funktion muss aufgerufen werden, wenn sich die DisplayIndizes der Spalten geändert haben
        /// </summary>
        public void SetText(int row, int col, bool bText)
        {
            // Stores the bool in its ToString form, "True" or "False". GetBool's case-insensitive
            // comparison with "true" accepts either form.
            SetText(row, col, bText.ToString());
        }

        public void SetText(int row, int col, string sText)
        {
            // GetColIndex clears mColName and sets it only when the grid is initialised and a
            // header matches the logical column's name. A non-empty mColName selects the by-name
            // writer below.
            col = GetColIndex(col);
            if (String.IsNullOrEmpty(mColName)) SetTextIntern(row, col, sText);
            else SetTextInternColname(row, col, sText);
        }

        public void SetText( int row, string colname, string sText)
        {
            // Unlike the int overload, this always writes through SetTextIntern by index. mColName
            // keeps this name until the next GetColIndex call clears it.
            int c = GetColIndexByName(colname);     // DisplayIndex
            mColName = colname;
            SetTextIntern(row, c, sText);
        }

        #region SetDepotText/SetDepotBetrag
        /// <summary>
        /// For decimal columns the text is parsed with MibelixProcs.BetragWert. A magnitude under
        /// 0.001, or zero, stores 0; any other value stores the parsed double, so a parsed 0.0004
        /// stores 0 and 2.5 stores 2.5. Non-decimal columns take the text unchanged.
        /// </summary>
        public void SetDepotText(int row, string colname, string sText)
        {
            int c = GetColIndexByName(colname);     // DisplayIndex
            try
            {
                if (mTable.Columns[c].DataType == typeof(decimal))
                {
                    double v = MibelixProcs.BetragWert(sText);
                    if (v != 0)
                    {
                        if (Math.Abs(v) < 0.001) mTable.Rows[row][c] = 0;
                        else mTable.Rows[row][c] = v;
                    }
                    else mTable.Rows[row][c] = 0;

                }
                else mTable.Rows[row][c] = sText;
            }
            catch
            {
                // Any exception while parsing or assigning falls back to writing 0 into the same
                // cell.
                mTable.Rows[row][c] = 0;
            }
        }


        /// <summary>
        /// Removes every '.' from dText, so "1.234,56" becomes "1234,56". The resulting string is
        /// assigned to the cell only when the column is decimal; other columns are left as they
        /// are.
        /// </summary>
        public void SetDepotBetrag( int row, string colname, string dText)
        {
            int c = GetColIndexByName(colname);     // DisplayIndex
            try
            {
                dText = dText.Replace(".", "");
                if (mTable.Columns[c].DataType == typeof(decimal))
                {
                    mTable.Rows[row][c] = dText;
                }
            }
            catch
            {
                // A null dText or a failed assignment lands here and stores 0.
                mTable.Rows[row][c] = 0;
            }
        }

        #endregion
        /// <summary>
        /// Ordinary grids write through the realized row's DataRowView. Hierarchy grids, the keys
        /// "Freistellungsaufträge" and "DepotChart", and rows without a container write to
        /// mTable.Rows[row] instead.
        /// </summary>
        private void SetTextIntern( int row, int col, string sText)
        {
            DataGridRow dgr = (DataGridRow)mGrid.ItemContainerGenerator.ContainerFromIndex(row);
            if (dgr != null && mGridTyp != eGridTyp.HierarchieGrid && mKey != "Freistellungsaufträge" && mKey != "DepotChart")
            {
                DataRowView drv = dgr.Item as DataRowView;
                if (mTable.Columns[col].DataType == typeof(decimal))
                {
                    // On the container path, a non-zero parsed amount is stored as the original
                    // text for the column to convert. Text that parses to zero stores 0.
                    if (MibelixProcs.BetragWert(sText) != 0)
                        drv.Row[col] = sText;
                    else drv.Row[col] = 0;
                }
                else
                    drv.Row[col] = sText;
            }
            else
            {
                if (mTable.Columns[col].DataType == typeof(decimal))
                {
                    // In mode Rueck_SammelUms, the text Global.BETRAG_NO_SHOW empties the cell to
                    // DBNull instead of storing an amount.
                    if (mModus == eModus.Rueck_SammelUms )     // Rückübersicht
                    {
                        if (sText == Global.BETRAG_NO_SHOW) mTable.Rows[row][col] = DBNull.Value;
                        else
                        {
                            double v = 0;
                            if ((v = MibelixProcs.BetragWert(sText)) != 0)
                            {
                                // Parsed values below 0.001 in magnitude store 0, and others store
                                // the parsed double. For example, 0.0005 stores 0 and -3.2 stores
                                // -3.2.
                                if (Math.Abs(v) < 0.001) mTable.Rows[row][col] = 0;
                                else mTable.Rows[row][col] = v;
                            }
                            else mTable.Rows[row][col] = 0;
                        }
                    }
                    else
                    {
                        // Other modes apply the same handling of tiny amounts, without the
                        // BETRAG_NO_SHOW case.
                        double v = 0;
                        if ((v = MibelixProcs.BetragWert(sText)) != 0)
                        {
                            if (Math.Abs(v) < 0.001) mTable.Rows[row][col] = 0;
                            else mTable.Rows[row][col] = v;
                            
                        }
                        else mTable.Rows[row][col] = 0;
                    }
                }
                else
                    mTable.Rows[row][col] = sText;
            }
        }
        /// <summary>
        /// Branches the same way as SetTextIntern. The table fallback, however, addresses the cell
        /// by the name in mColName, so the write lands in that named column whatever its display
        /// position; the container path still uses the index col.
        /// </summary>
        private void SetTextInternColname( int row, int col, string sText)
        {
            DataGridRow dgr = (DataGridRow)mGrid.ItemContainerGenerator.ContainerFromIndex(row);
            if (dgr != null && mGridTyp != eGridTyp.HierarchieGrid && mKey != "Freistellungsaufträge" && mKey != "DepotChart")
            {
                DataRowView drv = dgr.Item as DataRowView;
                if (mTable.Columns[col].DataType == typeof(decimal))
                {
                    if (MibelixProcs.BetragWert(sText) != 0)
                        drv.Row[col] = sText;
                    else drv.Row[col] = 0;
                }
                else
                    drv.Row[col] = sText;
            }
            else
            {
                // mColName must name a column of mTable here, otherwise the lookup throws.
                if (mTable.Columns[mColName].DataType == typeof(decimal))
                {
                    if (mModus == eModus.Rueck_SammelUms)     // Rückübersicht
                    {
                        if (sText == Global.BETRAG_NO_SHOW) mTable.Rows[row][mColName] = DBNull.Value;
                        else
                        {
                            double v = 0;
                            if ((v = MibelixProcs.BetragWert(sText)) != 0)
                            {
                                if (Math.Abs(v) < 0.001) mTable.Rows[row][mColName] = 0;
                                else mTable.Rows[row][mColName] = v;
                            }
                            else mTable.Rows[row][mColName] = 0;
                        }
                    }
                    else
                    {
                        double v = 0;
                        if ((v = MibelixProcs.BetragWert(sText)) != 0)
                        {
                            if (Math.Abs(v) < 0.001) mTable.Rows[row][mColName] = 0;
                            else mTable.Rows[row][mColName] = v;
                        }
                        else mTable.Rows[row][mColName] = 0; ;
                    }
                }
                else
                    mTable.Rows[row][mColName] = sText;
            }
        }

        /// <summary>
        /// Returns text only for columns listed in lColumnsSearch. Any other column, or any
        /// exception, gives an empty string rather than null.
        /// </summary>
        public string GetSearchText(DataRowView drv, int col)
        {
            try
            {
                if (lColumnsSearch.IndexOf(col) < 0) return "";

                return drv.Row[col].ToString();
            }
            catch{ return ""; }
        }

        /// <summary>
        /// Applies the same searchable-column rule to a row position. On success the text is read
        /// from mTable.Rows[row], in table order.
        /// </summary>
        public string GetSearchText(int row, int col)
        {

            try
            {
                if (lColumnsSearch.IndexOf(col) < 0) return "";

                
                string s = mTable.Rows[row][col].ToString();
                s = mTable.DefaultView.Table.Rows[row][col].ToString();
                return mTable.Rows[row][col].ToString();
            }
            catch
            {
                return "";
            }
        }
        /// <summary>
        /// For searchable columns, the column's table name selects a MibelixUmsatz property. The
        /// "IBAN" column returns ums.Kontonummer, and a name not listed returns an empty string.
        /// </summary>
        public string GetUmsSearchText(int row, int col, MibelixUmsatz ums)
        {

            try
            {
                if (lColumnsSearch.IndexOf(col) < 0) return "";
                string col_name = GetColNameByIndex( col);
                switch (col_name)
                {
                    case "Name":
                        return ums.Name;
                    case "Verwendungszweck":
                        return ums.Verwendungszweck;
                    case "Notiz":
                        return ums.Notiz;
                    case "Betrag":
                        return ums.Betrag.ToString();
                    case "Soll":
                        return ums.Soll.ToString();
                    case "Haben":
                        return ums.Haben.ToString();
                    case "Buchungstext":
                        return ums.Buchungstext;
                    case "IBAN":
                        return ums.Kontonummer;
                    case "Primanota":
                        return ums.Primanota;
                        case "EndToEndID":
                        return ums.EndToEndID;
                }
            }
            catch
            {
                // A null ums reaching a property access, or any other exception, yields an empty
                // string.
                return "";
            }
            return "";
        }

        // Text für Spalte col in Zeile row holen
        public string GetText(int row, int col)
        {
            // In mode Depot2, row indexes mTable in table order. In every other mode it indexes a
            // copy of the current default view, so it follows the view's sort and filter. An index
            // out of range returns an empty string.
            try
            {
                if (mModus == eModus.Depot2) return mTable.Rows[row][col].ToString();
                else return mTable.DefaultView.ToTable().Rows[row][col].ToString();
               
            }
            catch
            {
                return "";
            }
        }

        public string GetText(int row, string colname)
        {

            try
            {
                // Once mbInit is set, the name is resolved against the grid headers to a display
                // index. That index is then used as a column index into the table or view copy.
                int c = GetColIndexByName(colname);
                if (mModus == eModus.Depot2) return mTable.Rows[row][c].ToString();
                else return mTable.DefaultView.ToTable().Rows[row][c].ToString();
     
            }
            catch
            {
                return "";
            }
        }

        public void SetTextDV(int row, int col, string sText)
        {
            col = GetColIndex(col);
            // The writes go through the view, so row is a position in the filtered, sorted
            // order.
            if ( mTable.DefaultView.ToTable().Columns[col].DataType == typeof( decimal))
            {
                // A non-zero parsed amount is stored as the original text for the column to
                // convert. Text that parses to zero stores 0.
                if (MibelixProcs.BetragWert(sText) != 0)
                    mTable.DefaultView[row][col] = sText;
                else mTable.DefaultView[row][col] = 0;
            }
            else
                mTable.DefaultView[row][col] = sText;
        }

        /// <summary>
        /// row indexes the image list held in Global.gCellImages. A row beyond its Count makes
        /// List.Insert throw ArgumentOutOfRangeException.
        /// </summary>
        public void SetImage(int row, int col, string img)
        {            
            // An existing entry at row is replaced; otherwise the image is inserted at row.
            if (row < Global.gCellImages.Count) Global.gCellImages[row] = img;
            else Global.gCellImages.Insert(row, img);
        }

        /// <summary>
        /// Resolves the column name to a display index and forwards to the int overload.
        /// </summary>
        public void SetCBItems(int row, string col, CBItem[] items, int SelectedItem = 0)
        {
            // DisplayIndex über den Spaltennamen holen
            // -> die DataTable hat sich dann!!!! geändert
            int c = GetColIndexByName(col);
            SetCBItems(row, c, items, SelectedItem);
        }

        /// <summary>
        /// Registers the row's items in Global.CBItems, then writes the cell text. Kontenverwaltung
        /// and MultiPay store the selected item's text. Other modes store "row:index", so row 3
        /// with item 2 selected gives "3:2". SelectedItem must be a valid index into items in the
        /// first two modes.
        /// </summary>
        public void SetCBItems(int row, int col, CBItem[] items, int SelectedItem = 0)
        {

            Global.CBItems.Add(new CBColumnItems(row, items));

            // In Kontenverwaltung the SortKey column mirrors the selected text, except that
            // "inaktiv" is stored as "999999".
            if (mModus == eModus.Kontenverwaltung)
            {
                SetText(row, col, items[SelectedItem].Text);
                if( items[SelectedItem].Text == "inaktiv") SetText(row, "SortKey", "999999");
                else SetText(row, "SortKey", items[SelectedItem].Text);
            }
            else if (mModus == eModus.MultiPay)
            {
                SetText(row, col, items[SelectedItem].Text);
            }
            else
                SetText(row, col, row.ToString() + ":" + SelectedItem.ToString());
        }


        #endregion

        #region Grid Tabellen-Spalten
        /// <summary>
        /// Returns the position of the first table column whose Caption equals sCol. If none
        /// matches, i is not reset, so grid header matches are counted after all table columns.
        /// With 5 table columns and a match on grid column 1, the result is 6.
        /// </summary>
        public int GetColumnFromItems(string sCol)
        {

            int i = 0;
            try
            {
                foreach (DataColumn c in mTable.Columns)
                {
                    if (c.Caption == sCol)
                    {
                        return i;
                    }
                    i++;
                }
            }
            catch { }
            try
            {
                foreach (DataGridColumn dgc in mGrid.Columns)
                {
                    if (dgc.Header.ToString() == sCol)
                    {
                        return i;
                    }
                    i++;
                }
            }
            catch { }
            // -1 when neither list matches, or when a null grid or table makes both loops throw.
            return -1;
        }
        /// <summary>
        /// Returns the zero-based position of the first grid column whose header text equals sCol,
        /// in Columns collection order rather than display order. Returns -1 when none matches or
        /// the grid is missing.
        /// </summary>
        public int GetColumnFromGrid(string sCol)
        {

            int i = 0;
            try
            {

                foreach (DataGridColumn dgc in mGrid.Columns)
                {
                    if (dgc.Header.ToString() == sCol)
                    {
                        return i;
                    }
                    i++;
                }
            }
            catch { }
            return -1;
        }

        /// <summary>
        /// liefert den aktuellen- DISPLAY-INDEX -  der Spalte col
        /// colum ist der logische Index der Spalte - 
        /// Grids mit  AutoGenerateColumns = True haben ggf nicht den selben Index - 
        /// wenn die Spalten verschöben wurden - 
        /// </summary>

        public int GetColIndex(int col)
        {
            try
            {
                // mColName is cleared on every call and set only when a grid header matches, and
                // SetText uses it to choose its writer.
                mColName = "";
                // lColumnsUnsorted maps the logical index to its column definition. An index
                // outside it throws, and the catch then returns col unchanged.
                GridColumn iCol = lColumnsUnsorted[col];

                // Before initialisation the grid headers are not consulted. Instead, the column's
                // Binding is matched against table captions by GetColumnFromItems, which can
                // return -1.
                if (mbInit)
                {
                    foreach (DataGridColumn dc in mGrid.Columns)
                    {
                        if (iCol.Name == dc.Header.ToString())
                        {
                            mColName = iCol.Name;
                            return dc.DisplayIndex;
                        }
                    }
                    // The grid is initialised but no header carries the column's name, so the
                    // Index stored in lColumns at the same position is returned.
                    return lColumns[col].Index;
                }

                return GetColumnFromItems(iCol.Binding);
            }
            catch
            {
                return col;

            }
        }

        /// <summary>
        /// liefert den aktuellen- DISPLAY-INDEX der Spalte col
        /// </summary>

        public int GetColIndexByName(string col)
        {
            // The name "+" maps to mCHKCol. After initialisation, names are matched against grid
            // headers and return DisplayIndex; before it, they are matched against DataColumn
            // names and return Ordinal. A name found nowhere returns 0, which cannot be told apart
            // from column 0.
            try
            {
                if (col == "+") return mCHKCol;
                if (mbInit)
                {
                    foreach (DataGridColumn dc in mGrid.Columns)
                    {
                        if (col == dc.Header.ToString())
                        {
                            return dc.DisplayIndex;
                        }
                    }
                }
                else
                {
                    foreach (DataColumn dc in mTable.Columns)
                    {
                        if (col == dc.ColumnName)
                        {
                            return dc.Ordinal;
                        }
                    }
                }

            }
            catch { }
            return 0;
        }

        /// <summary>
        /// Linear search of the table columns by Ordinal, returning ColumnName. An index outside
        /// the table, or a missing table, gives an empty string.
        /// </summary>
        public string GetColNameByIndex(int col)
        {
            try
            {
                foreach (DataColumn dc in mTable.Columns)
                {
                    if (col == dc.Ordinal)
                    {
                        return dc.ColumnName;
                    }
                }

            }
            catch { }
            return "";
        }
        #endregion

        #region IsFormatGrid und IsReadOnly
        public bool IsFormatGrid
        {
            get { return mbFormatGrid; }
            set { mbFormatGrid = value; }
        }

        public bool IsReadOnly
        {
            // Without a grid, the control reports read-only and the setter does nothing.
            get { return mGrid != null ? mGrid.IsReadOnly : true; }
            set { if (mGrid != null) mGrid.IsReadOnly = value; }
        }

        /// <summary>
        /// CanEditCell = True: die IsReadOnly - funktion funktioniert nicht richtig
        /// Es müssen die Spalte des Grids editierbar fest gelegt werden
        /// 
        /// Spalten im grid (DisplayIndex) sind Beträge?
        /// Spaltennamen aus Grids.xml (sind ja nicht unbedingt sichbar)
        /// Betreffende Spalten im Grid auf IsReadOnly auf true setzen (nur diese dann! nicht readonyl )
        /// </summary>
        public bool CanEditCell
        {
            get { return _CanEditCell; }
            set
            {
                // Sets the whole grid to the opposite of the value. Then each grid column whose
                // header matches a GridColumn name becomes editable only when its flags allow
                // editing and the value is true; columns without a matching definition keep their
                // previous IsReadOnly.
                _CanEditCell = value;
                mGrid.IsReadOnly = !_CanEditCell;

                foreach (DataGridColumn dc in mGrid.Columns)
                {
                    string colname = dc.Header.ToString();
                    foreach (GridColumn gc in lColumns)
                    {
                        if (gc.Name == colname)
                        {
                            ColumnFlags cf = new ColumnFlags(gc.Flag);
                            // For a column flagged editable, setting true gives IsReadOnly false.
                            // Setting false makes every matched column read-only whatever its
                            // flag.
                            dc.IsReadOnly = !(cf.Edit & _CanEditCell);
                            break;
                        }
                    }
                }
            }
        }
        #endregion

        #region GridRahmen

        public DataGrid Grid
        {
            get { return mGrid; }
        }
        #region Kontextmenu für das Grid

        public ContextMenu CtxMenu
        {
            get { if( mGrid != null )return mGrid.ContextMenu; return null; }
            set { mGrid.ContextMenu = value; }
        }
        /// <summary>
        /// Aktion and Key are parallel arrays. Each non-empty caption becomes a MenuItem named
        /// Key[index] and wired to Popup_Clicked. An empty caption adds a Separator but still
        /// advances index, keeping the two arrays aligned. WPF rejects a Key that is not a valid
        /// element name, and the new menu replaces the grid's existing context menu.
        /// </summary>
        public void SetContextMenu(string[] Aktion, string[] Key, RoutedEventHandler Popup_Clicked)
        {
            int index = 0;
            MenuItem menuItem;
            ContextMenu ctxm = new ContextMenu();
            foreach (string s in Aktion)
            {
                menuItem = new MenuItem();
                if (s == "") ctxm.Items.Add(new Separator());
                else
                {
                    menuItem.Header = s;
                    menuItem.Name = Key[index];
                    ctxm.Items.Add(menuItem);
                    menuItem.Click += new RoutedEventHandler(Popup_Clicked);

                }
                index++;
            }
            mGrid.ContextMenu = ctxm;
        }

        #endregion
        // Ausgeblendete Spalten einblenden
        public void ShowPopupColumns()
        {
            // Does nothing without a grid key. Otherwise it builds one checkable item per column
            // definition, checked when the lowest bit of its Flag is set. Internal columns are
            // skipped, and so are Konto and Gebühr in the UmsGrid_Detail grid.
            if (string.IsNullOrEmpty(mKey)) return;
            IInputElement ele = FocusManager.GetFocusedElement(this);
            ShowFocusElement(ele, "Window");

            // BaseContextMenuClosed reads the checkboxes back. mIsColumnContextMenuOpen tells it
            // that the grid's menu is this column chooser, not one built by SetContextMenu.
            ContextMenu ctxm = new ContextMenu();
            ctxm.Closed += new RoutedEventHandler( BaseContextMenuClosed);
            MenuItem mnu = new MenuItem();

            foreach (GridColumn cd in lColumns)
            {
                if (cd.Name == "" ) continue;
                if( cd.Name == "+") continue;
                if ( cd.Name == "SortKey" ) continue;
                if (cd.Name == "Autozeit") continue;
                if (cd.Name == "RowNumber") continue;
                if (cd.Name == "RowData") continue;
                if( cd.Name == "Konto" && mGridTyp == eGridTyp.UmsGrid_Detail) continue;
                if (cd.Name == "Gebühr" && mGridTyp == eGridTyp.UmsGrid_Detail) continue;
                mnu = new MenuItem();
                mnu.Header = cd.Name;
                mnu.IsCheckable = true;
                mnu.IsChecked = (cd.Flag & 1) == 1;
                ctxm.Items.Add(mnu);
            }
            mGrid.ContextMenu = ctxm;
            mGrid.ContextMenu.IsOpen = true;
            mIsColumnContextMenuOpen = true;
        }

        /// <summary>
        /// Each column definition whose name equals an item header gets the lowest Flag bit set
        /// when the item is checked, and cleared when unchecked. Columns without a matching item
        /// keep their flags.
        /// </summary>
        void BaseContextMenuClosed(object sender, RoutedEventArgs e)
        {

            IInputElement ele = FocusManager.GetFocusedElement(this);
            ShowFocusElement(ele, "Window");
            try
            {
                if (!mIsColumnContextMenuOpen) return;

                // grid ContextMenu
                if (mGrid.ContextMenu == null) return;

                foreach (GridColumn gc in lColumns)
                {
                    foreach (MenuItem mnu in mGrid.ContextMenu.Items)
                    {
                        if (gc.Name == mnu.Header.ToString())
                        {
                            if (mnu.IsChecked)
                            {
                                if ((gc.Flag & 1) != 1) gc.Flag |= 1;
                            }
                            else
                            {
                                if ((gc.Flag & 1) == 1) gc.Flag ^= 1;
                            }
                            break;
                        }
                    }
                }

                // columns in mGridTable übernehmen
                if (mGridTable != null && mGridTable.Columns != null) mGridTable.Columns = lColumns;

                // alle Grids diesen Users initialisieren
                Serialiser.CurUser.Grid.Tables[mTableInd] = mGridTable;

                // By this point the flags are updated and the table is stored in
                // Serialiser.CurUser. The columns are then shown and resized, and
                // GridBaseColumnsChanged notifies any subscriber.
                ShowColumns(false);
                ResizeColumns(false, false, false);
                 
                if (GridBaseColumnsChanged != null)
                {    // Auswertung 
                    GridBaseColumnsChanged();
                }
            }
            catch { }

            // Reset after the try, so a failure above still clears the flag before the next menu.
            mIsColumnContextMenuOpen = false;


        }



        /// <summary>
        /// editColumns is searched for ";header;", so the list needs ';' at both ends as well as
        /// between names, as in ";Name;Notiz;". Listed headers become editable and every other
        /// column becomes read-only.
        /// </summary>
        public void SetEditableColumns(string editColumns)
        {
            foreach (DataGridColumn dgc in mGrid.Columns)
            {
                if (editColumns.IndexOf(";" + dgc.Header.ToString() + ";") > -1) dgc.IsReadOnly = false;
                else dgc.IsReadOnly = true;
            }
        }

        #region Spaltenbreiten
        /// <summary>
        /// Finds the column at display position col and returns its rendered ActualWidth. Returns
        /// 100 when no column has that display position.
        /// </summary>
        public double ColumnWidth(int col)
        {

            foreach (DataGridColumn dgc in mGrid.Columns)
            {
                if ( dgc.DisplayIndex == col)
                {
                    return dgc.ActualWidth;
                }
            }

            return 100;
        }

        /// <summary>
        /// Sets Width on the column at display position col. If no column is there, nothing
        /// changes.
        /// </summary>
        public void SetColumnWidth(int col, double dWidth)
        {

            foreach (DataGridColumn dgc in mGrid.Columns)
            {
                if ( dgc.DisplayIndex == col)
                {
                    dgc.Width = dWidth;
                    return;
                }
            }
        }

        public void SetColumnVisibility(string col, Visibility vis)
        {
            int c = GetColIndexByName(col);
            SetColumnVisibility(c, vis);
        }
        /// <summary>
        /// A column whose definition has Index col and is not flagged visible is left untouched, so
        /// flagged-hidden columns cannot be shown this way. Without a matching definition, the
        /// visibility is applied anyway. col is compared with Index in the definitions but with
        /// DisplayIndex in the grid.
        /// </summary>
        public void SetColumnVisibility(int col, Visibility vis)
        {

            foreach (GridColumn GrCol in lColumns)
            {
                if (GrCol.Index == col)
                {
                    ColumnFlags cf = new ColumnFlags( GrCol.Flag );
                    if (!cf.Visible) return;
                    break;
                }
            }
            foreach (DataGridColumn dgc in mGrid.Columns)
            {
                if (dgc.DisplayIndex == col)
                {
                    dgc.Visibility = vis;
                    return;
                }
            }
        }
        #endregion


        /// <summary>
        /// Counts every grid column, including hidden ones.
        /// </summary>
        public int Columns { get { return mGrid.Columns.Count; } }

        /// <summary>
        /// Returns null when there is no grid or Index is at least the column count. A negative
        /// Index still throws.
        /// </summary>
        public DataGridColumn Column( int Index)
        {
            if (mGrid == null) return null;
            if (mGrid.Columns == null) return null;
            if (mGrid.Columns.Count <= Index) return null;
            return mGrid.Columns[Index];    
        }

        #endregion

        #region Object - Properties
        /// <summary>
        /// Reads and writes Global.gImages rather than a per-instance field.
        /// </summary>
        public MibelixImages Images
        {
            get { return Global.gImages; }
            set { Global.gImages = value; }
        }

        /// <summary>
        /// Setting also caches the account items in mKontoliste and publishes them as
        /// Global.gKontoliste. A null value throws on mKonten.Items.
        /// </summary>
        public MibelixKonten Konten
        {
            get { return mKonten; }
            set
            {
                mKonten = value;
                mKontoliste = mKonten.Items;
                Global.gKontoliste = mKontoliste;
            }
        }
        /// <summary>
        /// Unlike Konten, this property only reads and writes Global.gKonten.
        /// </summary>
        public MibelixKonten MibelixKonten
        {
            get { return Global.gKonten; }
            set
            {
                Global.gKonten = value;
            }
        }
        public Connection SQLConnection
        {
            get { return mDB; }
            set { mDB = value; }
        }

        // ein Row mit der ID in der DataTable löschen
        // z.B. bei einer Konto-Löschung aus der Kontenliste
        public void RemoveRowWithID(int ID)
        {
            // Table grids compare the ID with the last column once initialised, or column 0
            // before. Hierarchy grids remove the first RowDef in mGridDef.Source whose RowNumber
            // maps to ID through GetRowData. Each branch breaks right after its removal, so only
            // the first match goes and the changed collection is not enumerated further.
            int i = mbInit ? mTable.Columns.Count - 1 : 0;
            if (mGridTyp == eGridTyp.HierarchieGrid)
            {
                foreach (RowDef rd in mGridDef.Source)
                {
                    if ( GetRowData(rd.RowNumber) == ID)
                    {
                        mGridDef.Source.Remove(rd);
                        break;
                    }
                        
                }
            }
            else
            {
                foreach (DataRow row in mTable.Rows)
                {
                    if (row[i].ToString() == ID.ToString())
                    {
                        mTable.Rows.Remove(row);
                        break;
                    }
                }
            }
        }

        public int Rows
        {
            // While mGrid.RowHeight is 0, the count is reported as 0 even if mTable holds rows;
            // the setter assigns a height on its first call.
            get
            {

                if (mTable != null)
                {
                    if (mGrid.RowHeight == 0) return 0;
                    else return mTable.Rows.Count;
                }
                else return 0;
            }
            // value is a target count: the difference from the current count is appended as new
            // rows, and a smaller target adds one row. With 3 rows, Rows = 5 adds 2, Rows = 3 adds
            // none, and Rows = 1 adds 1.
            set
            {
                Int16 Rows = 0;
                int rows = 0;

                // The first call sets the row height from SetRowHeight and collapses row details,
                // so the getter used just below already returns the real count.
                if (mGrid.RowHeight == 0)
                {
                    mGrid.RowHeight = SetRowHeight();
                    mGrid.RowDetailsVisibilityMode = DataGridRowDetailsVisibilityMode.Collapsed;
                }
                if (Int16.TryParse(value.ToString(), out Rows))
                {
                    rows = Rows - this.Rows;
                    if (rows < 0) rows = 1;
                    for (int i = 0; i < rows; i++) mTable.Rows.Add(mTable.NewRow());
                }
                else
                {
                    // Values outside the Int16 range land here and add a single row.
                    mTable.Rows.Add(mTable.NewRow());
                }
                // Hierarchy grids grow lstOutlineLevel and Global.gCellImages by the same number
                // of entries, keeping their indices in step with the new table rows. For values
                // outside the Int16 range rows is still 0, so nothing is added here.
                if (mGridTyp == eGridTyp.HierarchieGrid)
                {
                    if (rows < 0) rows = 1;
                    for (int i = 0; i < rows; i++)
                    {
                        lstOutlineLevel.Add(0);
                        Global.gCellImages.Add("");
                    }
                }
            }
        }

        public int SelectedIndex
        {
            get { return mGrid.SelectedIndex; }
        }

        /// <summary>
        /// Copies the grid's current selection. Every selected item must be a DataRowView, so this
        /// suits table-bound grids only.
        /// </summary>
        public List<DataRowView> SelectedItems
        {
            get
            {
                List<DataRowView> Items = new List<DataRowView>();

                foreach (DataRowView drv in mGrid.SelectedItems)
                {
                    Items.Add(drv);
                }
                return Items;
            }
        }

        /// <summary>
        /// Returns row IDs, not positions. A non-empty SelectedRowIDs list is returned as it is.
        /// Otherwise IDs are read from each selected item's ID column, and non-numeric values are
        /// skipped.
        /// </summary>
        public virtual List<int> SelectedRows
        {
            get
            {
                List<int> Rows = new List<int>();

                if (mGrid == null) return Rows;

                if (SelectedRowIDs.Count > 0)
                {
                    return SelectedRowIDs;
                }

                IList Items = mGrid.SelectedItems;
                int ID = 0;
                int i = mbInit ? mTable.Columns.Count - 1 : 0;

                if (mGridTyp == eGridTyp.HierarchieGrid)
                {
                    // In Rechnungen mode the checked, unmerged RowDefs of the displayed hierarchy
                    // are used instead of the grid selection, and their own IDs are returned.
                    if (mModus == eModus.Rechnungen)
                    {
                        GridDef g = mGrid.DataContext as GridDef;

                        foreach (RowDef rd in g.Display)
                        {
                            if (rd.IsSelected && !rd.IsMerged) Rows.Add(rd.ID);
                        }
                    }
                    else
                    {
                        foreach (RowDef drv in Items)
                        {
                            // Other hierarchy grids look up each selected RowDef in mTable by its
                            // RowNumber and read that row's ID column.
                            if (int.TryParse(mTable.Rows[drv.RowNumber].ItemArray[i].ToString(), out ID)) Rows.Add(ID);
                        }
                    }
                }
                else
                {
                    foreach (DataRowView drv in Items)
                    {
                        if (int.TryParse(drv.Row.ItemArray[i].ToString(), out ID)) Rows.Add(ID);
                    }
                }
                return Rows;
            }
        }

        // die RowNumbers (in mTable) aller Rows - nur für UmsGridDetail
        private List<int> AllRowNumbers
        {
            get
            {
                // Gives a number for every grid item: RowDef.RowNumber for hierarchy grids,
                // MibelixUmsatz.RowNumber for the UmsGrid_Detail grid, and for table grids the
                // position in the current view of the row with the same ID.
                List<int> Rows = new List<int>();

                if (mGrid == null) return Rows;

                IList Items = mGrid.Items;

                if (mGridTyp == eGridTyp.HierarchieGrid)
                {

                    foreach (RowDef r in Items)
                    {

                        Rows.Add(r.RowNumber);
                    }
                }
                else if (mGridTyp == eGridTyp.UmsGrid_Detail)
                {
                    foreach (MibelixUmsatz ums in Items)
                    {
                        Rows.Add(ums.RowNumber);
                    }
                }
                else
                {

                    // j counts rows of a fresh view copy up to the row whose ID column matches; an
                    // ID found in the third view row adds 2. Items without a numeric ID, or whose
                    // ID is not found, add nothing.
                    int j = 0;
                    int i = mbInit ? mTable.Columns.Count - 1 : 0;
                    int ID = 0;
                    foreach (DataRowView drv in Items)
                    {
                        j = 0;
                        if (int.TryParse(drv.Row.ItemArray[i].ToString(), out ID))
                        {
                            foreach (DataRow dr in mTable.DefaultView.ToTable().Rows)
                            {
                                if (dr[i].ToString() == ID.ToString())
                                {
                                    Rows.Add(j);
                                    j++;
                                    break;
                                }
                                j++;
                            }
                        }
                    }
                }
                return Rows;
            }
        }

        /// <summary>
        /// Rückgabe die RowNumnmbers, die in mGrid selektiert sind
        /// </summary>
        public List<int> SelectedRowNumbers
        {
            get
            {
                // Maps the grid's selected items only, in the same way as AllRowNumbers.
                List<int> Rows = new List<int>();

                if (mGrid == null) return Rows;

                IList Items = mGrid.SelectedItems;

                if (mGridTyp == eGridTyp.HierarchieGrid)
                {

                    foreach (RowDef r in Items)
                    {

                        Rows.Add(r.RowNumber);
                    }
                }
                else if (mGridTyp == eGridTyp.UmsGrid_Detail)
                {
                    foreach (MibelixUmsatz ums in Items)
                    {
                        Rows.Add(ums.RowNumber);
                    }
                }
                else
                {

                    int j = 0;
                    int i = mbInit ? mTable.Columns.Count - 1 : 0;
                    int ID = 0;
                    foreach (DataRowView drv in Items)
                    {
                        j = 0;
                        if (int.TryParse(drv.Row.ItemArray[i].ToString(), out ID))
                        {
                            // Each selected item rescans a new copy of the view, so the cost grows
                            // with the number of selected items times the number of rows.
                            foreach (DataRow dr in mTable.DefaultView.ToTable().Rows)
                            {
                                if (dr[i].ToString() == ID.ToString())
                                {
                                    Rows.Add(j);
                                    j++;
                                    break;
                                }
                                j++;
                            }
                        }
                    }
                }
                return Rows;
            }
        }

        /// <summary>
        /// Rückgabe die RowNumnmbers, die in mGrid .IsSelected = true sind
        /// Das sind die Auftragszeilen, die dann in die Rechung übernommen werden
        /// </summary>
        public List<int> CheckedRowNumbers
        {
            get
            {
                // Walks mGridDef.Display. A checked, unmerged row adds its RowNumber once. For a
                // merged row, its checked children are added instead, without the duplicate check.
                // An exception, for example from a null mGridDef, ends the walk and returns what
                // was collected so far.
                List<int> Rows = new List<int>();
                try
                {
                    if (mGrid == null) return Rows;

                    if (mGridDef.Display == null) return Rows;


                    foreach (RowDef r in mGridDef.Display)
                    {
                        if (r.IsSelected && !r.IsMerged)
                        {
                            if( Rows.IndexOf( r.RowNumber) < 0) Rows.Add(r.RowNumber);
                        }
                        else if (r.IsMerged)
                        {
                            CheckRowNumbersChildren( r, ref Rows);
                        }
                    }
                }
                catch
                { }
                return Rows;
            }
        }
        /// <summary>
        /// Only the direct children of rd are inspected; deeper descendants are not.
        /// </summary>
        void CheckRowNumbersChildren(RowDef rd, ref List<int> ret)
        {
               foreach (RowDef r in rd.Children)
               {
                   if (r.IsSelected) ret.Add(r.RowNumber);
            }
        }

        /// <summary>
        /// row is compared with the IDs from SelectedRows, so it must be a row ID, not a position.
        /// </summary>
        public bool IsSelected(int row)
        {
            return SelectedRows.IndexOf(row) > -1;
        }
        /// <summary>
        /// Only hierarchy grids change: the RowDef at position row in mGridDef.Source receives the
        /// flag. Other grid types ignore the call.
        /// </summary>
        public void SelectRow(int row, bool bSelected)
        {
            if (mGridTyp == eGridTyp.HierarchieGrid)
            {
                RowDef rd = mGridDef.Source[row];
                rd.IsSelected = bSelected;
            }

        }
        /// <summary>
        /// Brings the grid's current SelectedItem into view.
        /// </summary>
        public void ScrollintoView()
        {
            mGrid.ScrollIntoView(mGrid.SelectedItem);

        }

        #region  mRow: Zeilennummer im Grid - ist für Auswertungen wichtig
        /// <summary>
        /// Umsatzzeilen-Scrolling
        /// </summary>
        /// 
        /// <param name="bUp"></param>
        public void ScrollUms(bool bUp)
        {

            // Only moves the stored mRow by one, and up increases it. Nothing is selected or
            // scrolled until Row is assigned.
            if (bUp) mRow++;
            else mRow--;
        }
        public int Row
        {
            set
            {
                try
                {
                    mRow = value;
                    // A negative value clears the grid selection and keeps the negative index in
                    // mRow.
                    if (mRow < 0)
                    {
                        mGrid.UnselectAll();
                        return;
                    }
                    if (mGridTyp == eGridTyp.UmsGrid_Detail)
                    {

                        if (mGrid.Items.Count < 1) return;

                        // The flags are set for the duration of the programmatic selection and
                        // restored afterwards, also when an exception is caught below.
                        mDoUmsSelChanged = false;
                        mDoMarkAsRead = true;

                        // Every item is unmarked first, so only the item at position mRow stays
                        // marked, and mID takes that item's ID.
                        foreach (MibelixUmsatz ums in mGrid.Items)
                        {
                            ums.IsSelected = false;
                        }
                        MibelixUmsatz ur = (MibelixUmsatz)mGrid.Items[mRow];
                        mID = ur.ID;
                        ur.IsSelected = true;
                        mGrid.SelectedItem = ur;
                        mGrid.ScrollIntoView(mGrid.Items[mRow]);

                        mDoMarkAsRead = false;
                        mDoUmsSelChanged = true;
                    }
                    else if (mGridTyp == eGridTyp.HierarchieGrid)
                    {

                        // Hierarchy rows are matched by RowNumber, not by position in Items. Other
                        // RowDefs keep their IsSelected state.
                        if (mGrid.Items.Count < 1) return;
                        foreach (RowDef rd in mGrid.Items)
                        {

                            if (rd.RowNumber == mRow)
                            {
                                rd.IsSelected = true;
                                mID = rd.ID;
                                mGrid.SelectedItem = rd;
                                mGrid.ScrollIntoView(rd);
                                break;
                            }
                        }
                    }
                    else
                    {
                        // Table grids read the ID of the item at position mRow, from the last
                        // column once initialised or column 0 before, and select by that ID
                        // through SelectRowWithID. A non-numeric ID leaves mID at 0.
                        if (mTable.Rows.Count < 1) return;
                        int i = mbInit ? mTable.Columns.Count - 1 : 0;
                        string s = ((DataRowView)mGrid.Items[mRow]).Row.ItemArray[i].ToString();
                        int.TryParse(s, out mID); // letzte Spalte
                        SelectRowWithID(mID);
                    }
                }
                catch
                {
                    // An index out of range or a failed cast lands here; mRow already holds the
                    // new value at that point.
                    if (mGridTyp == eGridTyp.UmsGrid_Detail)
                    {
                        mDoMarkAsRead = false;
                        mDoUmsSelChanged = true;
                    }
                }
            }
            get
            {
                return mRow;
            }
        }

        #endregion

        // id suchen und selektieren
        public int SelectDTRow(int ID)
        {
            // Finds the table position, not the view position, of the first row whose ID column
            // equals ID. It stores that position in mRow without selecting anything in the grid
            // and returns it. -1 means not found, and mRow is then left unchanged.
            int row = 0;
            int i = mbInit ? mTable.Columns.Count - 1 : 0;
            foreach (DataRow dr in mTable.Rows)
            {
                if (dr[i].ToString() == ID.ToString())
                {
                    mRow = row;
                    return row;
                }
                row++;
            }
            return -1;
        }
        #endregion
    }
}
