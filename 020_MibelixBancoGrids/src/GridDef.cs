/*
 * Builds a tree of RowDef rows for a WPF grid from a flat DataTable, or from an AuswData result,
 * plus a parallel list of outline levels. Each row that is deeper than the row before it becomes a
 * child of that row. A constructor sets the flags, Init resets the collections and subscribes to
 * the static RowDef events, and a loader walks the table recursively, copying each value into a
 * clsCell. The view binds to Display, a flattened walk of the top-level rows and their visible
 * descendants; expanding, collapsing or selecting a row updates its children and announces Display
 * again. In budget mode each parent row also gets per-column sums of its subtree, which its cells
 * show while it is collapsed.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ComponentModel;
using Mibelix.Banco.Auswertung;
using Mibelix.Banco.Procs;
using System.Windows.Media;
using System.Data;
using System.Windows.Controls;
using System.Windows;


namespace Mibelix.Banco.Grids
{
    /// <summary>
    /// Holds the row tree, column titles and display flags for one grid. The flags are set only in
    /// the constructors and are read while rows are built and in the event handlers. This class
    /// raises PropertyChanged only for Display.
    /// </summary>
    public class GridDef : INotifyPropertyChanged
    {
        #region Attributes
        /// <summary>
        /// Set only by the AuswData constructor; LoadData and AddChildren read cell values from its
        /// cData rows, and the DataTable constructors leave it null.
        /// </summary>
        AuswData _ausw;
        /// <summary>
        /// In the DataTable constructors this is the row source; in the AuswData constructor it
        /// only supplies the column titles and the number of cells copied per row.
        /// </summary>
        DataTable _dt;
        /// <summary>
        /// Top-level rows only; nested rows hang off each RowDef's Children. SortUms replaces this
        /// collection with a new one.
        /// </summary>
        ObservableCollection<RowDef> _source;
        List<ColumnDef> _columns;
        /// <summary>
        /// Outline level per source row, indexed like the rows, so it needs at least as many
        /// entries as the table has rows. Only relative depth matters: a row nests under the
        /// nearest earlier row with a lower level.
        /// </summary>
        private List<int> _outline = new List<int>();
        /// <summary>
        /// RowNumbers of rows drawn as merged; the text for _mergedrows[n] is _mergedtext[n], so
        /// _mergedtext must cover every index used here.
        /// </summary>
        private List<int> _mergedrows = new List<int>();
        private List<string> _mergedtext = new List<string>();
        /// <summary>
        /// RowNumbers of rows that get IsBold = 1.
        /// </summary>
        private List<int> _boldrows = new List<int>();
        /// <summary>
        /// Counter handed out in load order. Every source row becomes exactly one RowDef in table
        /// order, so in every loader a row's RowNumber equals its source row index.
        /// </summary>
        int _rowNumber = 0;
        bool _bUmsGrid = false;
        bool _bExpanded = false;
        bool _bShowImage = false;
        /// <summary>
        /// Defaults to true; the constructors that take bShowImage set it to the opposite of that
        /// flag.
        /// </summary>
        bool _bShowMP = true;
        /// <summary>
        /// Set from the bKategorie argument; when true, the DataTable loaders also check column 4
        /// for "Inaktiv".
        /// </summary>
        bool _bShowEmpty = false;
        bool _bRechnungen = false;
        bool _bRuecklastschrift = false;
        bool _bBudget = false;
        /// <summary>
        /// Index of the check-box column found by Init, or -1 when neither mode is on or no column
        /// has the expected name; in that case no row's IsSelected is read from the data.
        /// </summary>
        int _mCheckColumn = -1;
        /// <summary>
        /// Next merge number for a top-level merged row; after loading it equals the count of
        /// top-level merged rows.
        /// </summary>
        int _MergeIndex = 0;
        #endregion
        #region Formatierungen
        public Brush TextFarbe { get; set; }
        public Brush ZeileGerade { get; set; }
        public Brush ZeileUngerade { get; set; }
        public Brush Hintergrund { get; set; }
        public Brush SumRowBackground { get; set; }
        public Brush TabellenHorizontalLinie { get; set; }
        public Brush TabellenVertikalLinie { get; set; }
        public DataGridGridLinesVisibility GridLines { get; set; }
        public int FontSize { get; set; }
        /// <summary>
        /// True once at least two top-level rows were merged. With top-level merged rows at
        /// RowNumbers 0 and 5, _MergeIndex ends at 2 and this returns true; a single such row
        /// leaves it at 1 and returns false.
        /// </summary>
        public bool isMerged { get { return _MergeIndex > 1; } }
        #endregion

        /// <summary>
        /// Builds a plain tree: all flags keep their defaults and the merged and bold lists stay
        /// empty.
        /// </summary>
        public GridDef(DataTable dt, List<int> outline)
        {
            _dt = dt;
            _outline = outline;
            // Init runs before loading because it creates the collections the loader fills and
            // attaches the handlers that react when the loader sets IsExpanded.
            Init();
            LoadDataFromDataTable();
        }

        /// <summary>
        /// Flags are assigned before Init because Init and the loader both read them.
        /// </summary>
        public GridDef(DataTable dt, List<int> outline, bool bUmsGrid, bool bShowImage = false, bool bExpanded = false, bool bKategorie = false) 
        {
            _bUmsGrid = bUmsGrid;
            _bExpanded = bExpanded;
            _bShowImage = bShowImage;
            _bShowMP = !bShowImage;
            _bShowEmpty = bKategorie;
            _dt = dt;
            _outline = outline;
            Init();
            LoadDataFromDataTable();
        }

        /// <summary>
        /// Adds the merged and bold row lists and the two check-box modes; the merged and bold
        /// lists are matched against RowNumber, which is the DataTable row index.
        /// </summary>
        public GridDef(DataTable dt, List<int> outline, bool bUmsGrid, List<int> MergedRows, List<string> MergedText, List<int> BoldRows, bool bShowImage = false, bool bExpanded = false, bool bKategorie = false, bool bRechnungen = false, bool bRuecklastschrift = false)
        {
            _bUmsGrid = bUmsGrid;
            _bExpanded = bExpanded;
            _bShowImage = bShowImage;
            _bShowMP = !bShowImage;
            _bShowEmpty = bKategorie;
            _bRechnungen = bRechnungen;
            _bRuecklastschrift = bRuecklastschrift;
            _dt = dt;
            _outline = outline;
            _mergedrows = MergedRows;
            _mergedtext = MergedText;
            _boldrows = BoldRows;
            Init();
            LoadDataFromDataTable();
        }

        /// <summary>
        /// Budget mode: _bBudget is set before Init and loading goes through
        /// LoadBudgetDataFromDataTable, which adds subtree sums; the image, check-box and ID flags
        /// keep their defaults.
        /// </summary>
        public GridDef(DataTable dt, List<int> outline, List<int> MergedRows, List<string> MergedText, List<int> BoldRows, bool bExpanded = false)
        {
            _bExpanded = bExpanded;
            _dt = dt;
            _outline = outline;
            _mergedrows = MergedRows;
            _mergedtext = MergedText;
            _boldrows = BoldRows;
            _bBudget = true;
            Init();
            LoadBudgetDataFromDataTable();
        }

        /// <summary>
        /// The cells come from the cData rows, so each cData row needs at least as many cells as
        /// the GetData(1) table has columns.
        /// </summary>
        public GridDef(AuswData ausw)
        {
            _ausw = ausw;
            // LoadData reads the level of cData row i from _outline[i].
            _outline = ausw.cData.Rows.Select(r => r.Outlinelevel).ToList();

            _dt = ausw.cData.GetData(1);

            Init();
            LoadData();
        }

        /// <summary>
        /// Resets the column list, row collection and row counter, attaches the event handlers and,
        /// in the two check-box modes, finds the column whose value sets IsSelected.
        /// </summary>
        void Init()
        {
            _columns = new List<ColumnDef>();
            _source = new ObservableCollection<RowDef>();

            _rowNumber = 0;

            // These events are static on RowDef. Each GridDef constructed adds its handlers, and
            // they stay until DetachRowEvents, which the grid calls when it replaces this GridDef;
            // until then the handlers of every instance run for rows of any grid.
            RowDef.RowExpanding += new System.Action<RowDef>(RowDef_RowExpanding);
            RowDef.RowCollapsing += new System.Action<RowDef>(RowDef_RowCollapsing);
            RowDef.RowSelected += new System.Action<RowDef>(RowDef_RowSelected);
            RowDef.RowChanged += new System.Action<RowDef>(RowDef_RowChanged);

            // Only the first column with the matching name is taken. The modes are exclusive, and
            // _bRechnungen wins when both flags are set.
            if (_bRechnungen)
            {
                for (int i = 0; i < _dt.Columns.Count; i++)
                    if (_dt.Columns[i].ColumnName == "+")
                    {
                        _mCheckColumn = i;
                        break;
                    }
            }
            else if (_bRuecklastschrift)
            {
                for (int i = 0; i < _dt.Columns.Count; i++)
                    if (_dt.Columns[i].ColumnName == "Erledigt")
                    {
                        _mCheckColumn = i;
                        break;
                    }
            }
        }

        /// <summary>
        /// Removes the handlers that Init added to the static RowDef events, so a GridDef that a
        /// grid no longer shows is released and no longer runs for other grids' rows.
        /// </summary>
        public void DetachRowEvents()
        {
            RowDef.RowExpanding -= RowDef_RowExpanding;
            RowDef.RowCollapsing -= RowDef_RowCollapsing;
            RowDef.RowSelected -= RowDef_RowSelected;
            RowDef.RowChanged -= RowDef_RowChanged;
        }

        /// <summary>
        /// Raised by the IsExpanded setter after the value became true. Shows only the direct
        /// children; in budget mode it also switches the row's cells from the subtree sums back to
        /// their own values.
        /// </summary>
        void RowDef_RowExpanding(RowDef row)
        {
            if (_bBudget)
            {
                foreach (clsCell cl in row.Cells)
                {
                    cl.isBudgetSum = false;
                }
            }
            foreach (RowDef rd in row.Children)
                rd.IsVisible = true;
            OnPropertyChanged("Display");
        }

        /// <summary>
        /// Hides the direct children and, in budget mode, makes each cell of the row return its
        /// budgetCell sum instead of its own value.
        /// </summary>
        void RowDef_RowCollapsing(RowDef row)
        {
            if (_bBudget)
            {
                foreach (clsCell cl in row.Cells)
                {
                    cl.isBudgetSum = true;
                }
            }
            foreach (RowDef rd in row.Children)
            {
                // Grandchildren keep their own IsVisible flag, but Display still omits them
                // because its walk stops at the first hidden row and skips everything beneath it.
                if (row.IsExpanded != null && (bool)row.IsExpanded)
                    RowDef_RowCollapsing(rd);
                rd.IsVisible = false;
            }
            OnPropertyChanged("Display");
        }

        /// <summary>
        /// Copies the row's selection to its direct children. Each child whose value changes raises
        /// RowSelected in turn, so the change cascades down through the subtree; children that
        /// already match raise nothing.
        /// </summary>
        void RowDef_RowSelected(RowDef row)
        {
            foreach (RowDef rd in row.Children)
                rd.IsSelected = row.IsSelected;
            OnPropertyChanged("Display");
        }

        /// <summary>
        /// Raised through RowDef.IsBold and RowDef.CellChanged; it only tells the view to re-read
        /// Display.
        /// </summary>
        public void RowDef_RowChanged(RowDef row)
        {
            OnPropertyChanged("Display");
        }

        /// <summary>
        /// AuswData path: one ColumnDef per column of _dt, then the tree built from the cData rows.
        /// Rows built here get no Parent, so the loop shows every top-level row and each row's
        /// Level stays 0.
        /// </summary>
        void LoadData()
        {
            for (int i = 0; i < _dt.Columns.Count; i++)
            {
                _columns.Add(new ColumnDef
                {
                    Title = _dt.Columns[i].ColumnName,
                });
            }

            LoadData(_source, null);
            foreach (RowDef rd in _source)
            {
                if (rd.Parent == null)
                    rd.IsVisible = true;
            }
        }

        /// <summary>
        /// Walks every cData row in order. AddChildren returns how many following rows it used as
        /// descendants, and adding that to i skips them, so each source row is placed once. Returns
        /// the cData row count, not the number of top-level rows.
        /// </summary>
        private int LoadData(IList<RowDef> srce, RowDef parent)
        {
            int rows = _ausw.cData.Rows.Count;
            int level = 0, j;
            AuswDataRow clsLastRecord;
            for (int i = 0; i < _ausw.cData.Rows.Count; i++)
            {
                clsLastRecord = _ausw.cData.Rows[i];
                level = _outline[i];

                RowDef row = new RowDef();
                row.RowNumber = _rowNumber++;
                row.IsVisible = false;
                for (int c = 0; c < _dt.Columns.Count; c++)
                {
                    row.Cells.Add(new clsCell(clsLastRecord.Cells[c].Data));
                }

                j = AddChildren(row.Children, i, level);
                if (j > 0)
                {
                    i += j;
                    // Set only when the row has children. The IsExpanded setter ignores the value
                    // when Global.gbExpandGrid is off; otherwise it raises RowExpanding or
                    // RowCollapsing, which sets the children's visibility to match.
                    row.IsExpanded = _bExpanded;
                }

                srce.Add(row);
            }

            return rows;
        }

        /// <summary>
        /// Collects the rows right after rowStart that are deeper than level and stops at the first
        /// row that is not. It recurses for each child and returns the total count of descendants,
        /// direct and nested, so callers can skip them. Any deeper level nests, so a jump from
        /// level 0 to level 2 still makes a direct child.
        /// </summary>
        private int AddChildren(IList<RowDef> srce, int rowStart, int level)
        {
            int nextLevel = 0, added = 0, j;
            AuswDataRow clsLastRecord;
            for (int i = rowStart + 1; i < _ausw.cData.Rows.Count; i++)
            {
                clsLastRecord = _ausw.cData.Rows[i];
                nextLevel = _outline[i];

                if (nextLevel > level)
                {
                    RowDef row = new RowDef();
                    row.RowNumber = _rowNumber++;
                    row.IsVisible = false;
                    for (int c = 0; c < _dt.Columns.Count; c++)
                    {
                        row.Cells.Add(new clsCell(clsLastRecord.Cells[c].Data));
                    }

                    added++;
                    j = AddChildren(row.Children, i, nextLevel);
                    if (j > 0)
                    {
                        i += j;
                        added += j;
                        row.IsExpanded = _bExpanded;
                    }
                    srce.Add(row);
                }
                else
                {
                    break;
                }
            }

            return added;
        }

        /// <summary>
        /// DataTable path: one ColumnDef per column, then the tree. Only rows without a Parent,
        /// which are the top-level rows, start visible here; nested rows got their visibility when
        /// their parents' IsExpanded was set.
        /// </summary>
        void LoadDataFromDataTable()
        {
            for (int i = 0; i < _dt.Columns.Count; i++)
            {
                _columns.Add(new ColumnDef
                {
                    Title = _dt.Columns[i].ColumnName,
                });
            }

            LoadDataFromDataTable(_source, null);
            foreach (RowDef rd in _source)
            {
                rd.IsVisible = rd.Parent == null;
            }
        }

        /// <summary>
        /// Builds the top-level rows in table order, reading each row's cells, flags and type code,
        /// then hands the following rows to AddChildrenFromDataTable. RowColor alternates per
        /// top-level row, starting with true, and every row of a group shares its top row's color.
        /// </summary>
        private int LoadDataFromDataTable(IList<RowDef> srce, RowDef parent)
        {
            int rows = _dt.Rows.Count;
            int level = 0, j, k;
            bool colorRow = true;

            for (int i = 0; i < rows; i++)
            {
                level = _outline[i];

                RowDef row = new RowDef();
                row.RowColor = colorRow;
                row.RowNumber = _rowNumber++;
                // Top-level merged rows get consecutive MergeIndex values 0, 1, 2 in load order.
                // The list is searched twice: once to test and once to fetch the text at the same
                // position.
                if (_mergedrows.IndexOf(row.RowNumber) > -1)
                {
                    row.IsMerged = true;
                    row.MergedText = _mergedtext[_mergedrows.IndexOf(row.RowNumber)];
                    row.MergeIndex = _MergeIndex++;
                }
                if (_boldrows.IndexOf(row.RowNumber) > -1)
                    row.IsBold = 1;
                row.Parent = parent;
                row.ShowImage = _bShowImage;
                row.ShowMP = _bShowMP;
                row.ShowEmpty = _bShowEmpty;

                // Global.gCellImages is indexed by RowNumber. Only top-level rows read it, and
                // rows beyond its end keep a null image.
                if (Global.gCellImages.Count > row.RowNumber)
                    row.CellImage = Global.gCellImages[row.RowNumber];

                ObservableCollection<clsCell> csll = new ObservableCollection<clsCell>();

                for (int c = 0; c < _dt.Columns.Count; c++)
                {
                    // In _bRechnungen mode every value is copied as text, and IsSelected comes
                    // from the check column when its text is "true" in any letter case. Children
                    // are attached later, so the RowSelected raised here finds no children to
                    // update.
                    if (_bRechnungen)
                    {
                        if (c != _mCheckColumn)
                            csll.Add(new clsCell(_dt.Rows[i][c].ToString()));
                        else
                        {
                            csll.Add(new clsCell(_dt.Rows[i][c].ToString()));
                            row.IsSelected = _dt.Rows[i][c].ToString().ToUpper() == "TRUE";
                        }
                    }
                    else if (_bRuecklastschrift)
                    {
                        // In _bRuecklastschrift mode every top-level row shows its check box and
                        // hides ShowMP; ShowMP is turned back on below for rows that have
                        // children.
                        csll.Add(new clsCell(_dt.Rows[i][c].ToString()));
                        row.ShowMP = false;
                        row.CHKVisibility = Visibility.Visible;
                        if (c == _mCheckColumn)
                            row.IsSelected = _dt.Rows[i][c].ToString().ToUpper() == "TRUE";
                    }
                    else
                        csll.Add(new clsCell(_dt.Rows[i][c].ToString()));
                }


                // Column 1 sets the type code: "Einnahme" gives 1, "Ausgabe" gives 2 and anything
                // else gives 0. The table therefore needs at least two columns.
                switch (_dt.Rows[i][1].ToString())
                {
                    case "Einnahme":
                        row.Einnahme = 1;
                        break;
                    case "Ausgabe":
                        row.Einnahme = 2;
                        break;
                    default:
                        row.Einnahme = 0;
                        break;
                }
                // With _bShowEmpty, a column 4 value of "Inaktiv" overrides the code with 3, so
                // such tables need at least five columns.
                if (_bShowEmpty)
                {
                    if (_dt.Rows[i][4].ToString() == "Inaktiv")
                        row.Einnahme = 3;
                }

                // bei Umsatzliste ist ID bei letzter spalte
                if (_bUmsGrid)
                {
                    // int.TryParse leaves k at 0 when the last column is not a whole number, so
                    // such rows get ID 0.
                    int.TryParse(_dt.Rows[i][_dt.Columns.Count - 1].ToString(), out k);
                    row.ID = k;
                }

                row.Cells = csll;

                // Returns the number of descendants taken. Skipping them with i += j keeps them
                // from being read again as top-level rows, and the color flag flips only once per
                // top-level row.
                j = AddChildrenFromDataTable(row.Children, i, level, row, colorRow);
                if (j > 0)
                {
                    i += j;
                    // Setting IsExpanded here fires the expand or collapse handler, which shows or
                    // hides the direct children; nested rows were already handled when
                    // AddChildrenFromDataTable set their own IsExpanded.
                    row.IsExpanded = _bExpanded;
                    if (_bRuecklastschrift)
                        row.ShowMP = true;
                }

                srce.Add(row);
                colorRow = !colorRow;
            }

            return rows;
        }

        /// <summary>
        /// Recursive worker for one parent: it takes each row after rowStart whose outline level is
        /// above level, recursing into that row's own subtree, and stops at the first row that is
        /// not deeper. For outline 0,1,2,1,0, the call for row 0 takes row 1, whose call takes row
        /// 2 and returns 1; it then takes row 3, stops at row 4 and returns 3, so the caller
        /// continues at row 4.
        /// </summary>
        private int AddChildrenFromDataTable(IList<RowDef> srce, int rowStart, int level, RowDef parent, bool bColor)
        {
            int nextLevel = 0, added = 0, k, j;

            for (int i = rowStart + 1; i < _dt.Rows.Count; i++)
            {
                nextLevel = _outline[i];

                if (nextLevel > level)
                {
                    // RowDef(parent) sets Parent and so Level = parent.Level + 1, which gives the
                    // depth from the nesting rather than from the outline numbers. The row is
                    // added to srce only after its own subtree is built.
                    RowDef row = new RowDef(parent) { IsVisible = false, Cells = new ObservableCollection<clsCell>() };

                    row.RowColor = bColor;
                    row.RowNumber = _rowNumber++;
                    row.IsVisible = false;
                    row.ShowImage = _bShowImage;
                    row.ShowMP = _bShowMP;
                    row.ShowEmpty = _bShowEmpty;

                    // Nested merged rows get IsMerged and their text but no new merge number.
                    // Every nested row, merged or not, carries its parent's MergeIndex, so a whole
                    // group shares one number.
                    if (_mergedrows.IndexOf(row.RowNumber) > -1)
                    {
                        row.IsMerged = true;
                        row.MergedText = _mergedtext[_mergedrows.IndexOf(row.RowNumber)];
                    }
                    row.MergeIndex = parent.MergeIndex;
                    if (_boldrows.IndexOf(row.RowNumber) > -1)
                        row.IsBold = 1;

                    added++;
                    ObservableCollection<clsCell> csll = new ObservableCollection<clsCell>();
                    for (int c = 0; c < _dt.Columns.Count; c++)
                    {
                        if (_bRechnungen)
                        {
                            if (c != _mCheckColumn)
                            {
                                csll.Add(new clsCell(_dt.Rows[i][c].ToString()));
                            }
                            else
                            {
                                csll.Add(new clsCell(_dt.Rows[i][c].ToString()));
                                row.IsSelected = _dt.Rows[i][c].ToString().ToUpper() == "TRUE";
                            }
                        }
                        else if (_bRuecklastschrift)
                        {
                            // In _bRuecklastschrift mode, child rows show an empty cell and no
                            // check box in the check column, and their IsSelected is not read from
                            // the data.
                            if (c != _mCheckColumn)
                                csll.Add(new clsCell(_dt.Rows[i][c].ToString()));
                            else
                            {
                                csll.Add(new clsCell(""));
                                row.CHKVisibility = Visibility.Collapsed;
                            }
                        }
                        else
                            csll.Add(new clsCell(_dt.Rows[i][c].ToString()));
                    }

                    switch (_dt.Rows[i][1].ToString())
                    {
                        case "Einnahme":
                            row.Einnahme = 1;
                            break;
                        case "Ausgabe":
                            row.Einnahme = 2;
                            break;
                        default:
                            row.Einnahme = 0;
                            break;
                    }
                    if (_bShowEmpty)
                    {
                        if (_dt.Rows[i][4].ToString() == "Inaktiv")
                            row.Einnahme = 3;
                    }
                    // bei Umsatzliste ist ID bei letzter spalte
                    if (_bUmsGrid)
                    {
                        int.TryParse(_dt.Rows[i][_dt.Columns.Count - 1].ToString(), out k);
                        row.ID = k;
                    }

                    row.Cells = csll;

                    j = AddChildrenFromDataTable(row.Children, i, nextLevel, row, bColor);
                    if (j > 0)
                    {
                        i += j;
                        added += j;
                        row.IsExpanded = _bExpanded;
                    }
                    srce.Add(row);
                }
                else
                {
                    break;
                }
            }

            return added;
        }

        /// <summary>
        /// Budget path: the same column and visibility setup as the DataTable path, but rows are
        /// built by the budget loaders.
        /// </summary>
        void LoadBudgetDataFromDataTable()
        {
            for (int i = 0; i < _dt.Columns.Count; i++)
            {
                _columns.Add(new ColumnDef
                {
                    Title = _dt.Columns[i].ColumnName,
                });
            }

            LoadBudgetDataFromDataTable(_source, null);
            foreach (RowDef rd in _source)
            {
                rd.IsVisible = rd.Parent == null;
            }
        }

        /// <summary>
        /// Like the DataTable loader, but with no check-box, ID or type-code handling at the top
        /// level. Each cell keeps a second value: column 0 gets its text twice, so it reads the
        /// same whether or not sums are shown, and the other columns start with an empty budgetCell
        /// that WriteBudgetSums fills for rows with children.
        /// </summary>
        private int LoadBudgetDataFromDataTable(IList<RowDef> srce, RowDef parent)
        {
            int rows = _dt.Rows.Count;
            int level = 0, j;
            bool colorRow = true;

            for (int i = 0; i < rows; i++)
            {
                level = _outline[i];

                RowDef row = new RowDef();
                row.RowColor = colorRow;
                row.RowNumber = _rowNumber++;
                if (_mergedrows.IndexOf(row.RowNumber) > -1)
                {
                    row.IsMerged = true;
                    row.MergedText = _mergedtext[_mergedrows.IndexOf(row.RowNumber)];
                    row.MergeIndex = _MergeIndex++;
                }
                if (_boldrows.IndexOf(row.RowNumber) > -1)
                    row.IsBold = 1;
                row.Parent = parent;
                row.ShowImage = _bShowImage;
                row.ShowMP = _bShowMP;
                row.ShowEmpty = _bShowEmpty;

                if (Global.gCellImages.Count > row.RowNumber)
                    row.CellImage = Global.gCellImages[row.RowNumber];

                ObservableCollection<clsCell> csll = new ObservableCollection<clsCell>();

                csll.Add(new clsCell(_dt.Rows[i][0].ToString(), _dt.Rows[i][0].ToString()));

                for (int c = 1; c < _dt.Columns.Count; c++)
                {
                    csll.Add(new clsCell(_dt.Rows[i][c].ToString(), ""));
                }

                row.Cells = csll;

                j = AddBudgetChildrenFromDataTable(row.Children, i, level, row, colorRow);
                if (j > 0)
                {
                    // Called before i += j, so i is still this row's own index when passed as
                    // rowStart.
                    WriteBudgetSums(row, i, j);
                    i += j;
                    row.IsExpanded = _bExpanded;
                }

                srce.Add(row);
                colorRow = !colorRow;
            }

            return rows;
        }

        /// <summary>
        /// Budget version of AddChildrenFromDataTable with the same nesting rules and return value;
        /// children get a type code from column 1 and, if they have children of their own, their
        /// own subtree sums.
        /// </summary>
        private int AddBudgetChildrenFromDataTable(IList<RowDef> srce, int rowStart, int level, RowDef parent, bool bColor)
        {
            int nextLevel = 0, added = 0, j;

            for (int i = rowStart + 1; i < _dt.Rows.Count; i++)
            {
                nextLevel = _outline[i];

                if (nextLevel > level)
                {
                    RowDef row = new RowDef(parent) { IsVisible = false, Cells = new ObservableCollection<clsCell>() };

                    row.RowColor = bColor;
                    row.RowNumber = _rowNumber++;
                    row.IsVisible = false;
                    row.ShowImage = _bShowImage;
                    row.ShowMP = _bShowMP;
                    row.ShowEmpty = _bShowEmpty;

                    if (_mergedrows.IndexOf(row.RowNumber) > -1)
                    {
                        row.IsMerged = true;
                        row.MergedText = _mergedtext[_mergedrows.IndexOf(row.RowNumber)];
                    }
                    row.MergeIndex = parent.MergeIndex;
                    if (_boldrows.IndexOf(row.RowNumber) > -1)
                        row.IsBold = 1;

                    added++;
                    ObservableCollection<clsCell> csll = new ObservableCollection<clsCell>();
                    csll.Add(new clsCell(_dt.Rows[i][0].ToString(), _dt.Rows[i][0].ToString()));
                    for (int c = 1; c < _dt.Columns.Count; c++)
                    {
                        csll.Add(new clsCell(_dt.Rows[i][c].ToString(), ""));
                    }

                    switch (_dt.Rows[i][1].ToString())
                    {
                        case "Einnahme":
                            row.Einnahme = 1;
                            break;
                        case "Ausgabe":
                            row.Einnahme = 2;
                            break;
                        default:
                            row.Einnahme = 0;
                            break;
                    }

                    row.Cells = csll;

                    j = AddBudgetChildrenFromDataTable(row.Children, i, nextLevel, row, bColor);
                    if (j > 0)
                    {
                        WriteBudgetSums(row, i, j);
                        i += j;
                        added += j;
                        row.IsExpanded = _bExpanded;
                    }
                    srce.Add(row);
                }
                else
                {
                    break;
                }
            }

            return added;
        }

        /// <summary>
        /// Sums each column over the table rows from the parent itself through its last descendant
        /// and stores the text in the parent's budgetCell, which clsCell.cell returns while
        /// isBudgetSum is set. For a parent at row 2 with 3 descendants, rowEnde is 2 + 3 + 1 = 6
        /// and rows 2 to 5 are added, so nested rows count with their own table values. dc[c]
        /// requires the row to have one cell per column.
        /// </summary>
        private void WriteBudgetSums(RowDef rd, int rowStart, int rows)
        {
            double dsum = 0.0;
            int rowEnde = rowStart + rows + 1;
            ObservableCollection<clsCell> dc = rd.Cells;
            int i = 1;

            // Column 0 is never summed; when column 1 is named "Turnus", summing starts at column
            // 9 instead of 1.
            if (_dt.Columns[1].ToString() == "Turnus")
                i = 9;

            for (int c = i; c < _dt.Columns.Count; c++)
            {
                dsum = 0.0;
                for (int r = rowStart; r < rowEnde; r++)
                {
                    dsum += MibelixProcs.BetragWert(_dt.Rows[r][c].ToString());
                }
                dc[c].budgetCell = MibelixProcs.Betrag2String(dsum);
            }
        }

        /// <summary>
        /// Top-level rows; setting this raises no PropertyChanged.
        /// </summary>
        public ObservableCollection<RowDef> Source
        {
            get
            {
                return _source;
            }
            set
            {
                _source = value;
            }
        }

        public List<ColumnDef> Columns
        {
            get
            {
                return _columns;
            }
            private set
            {
                _columns = value;
            }
        }

        /// <summary>
        /// Each read starts a fresh lazy walk over the current _source, so the view picks up
        /// expansions, collapses and sorts as soon as Display is announced.
        /// </summary>
        public IEnumerable<RowDef> Display
        {
            get
            {
                return IterateTree();
            }
        }

        /// <summary>
        /// Yields every top-level row whatever its IsVisible flag, then the visible descendants in
        /// pre-order.
        /// </summary>
        private IEnumerable<RowDef> IterateTree()
        {
            foreach (RowDef parent in _source)
            {
                yield return parent;
                foreach (RowDef child in parent.Children)
                    foreach (RowDef g in IterateTree(child))
                        yield return g;
            }
        }

        /// <summary>
        /// Depth-first: a hidden row hides its whole subtree, even when descendants are still
        /// flagged visible.
        /// </summary>
        private IEnumerable<RowDef> IterateTree(RowDef parent)
        {
            if (!parent.IsVisible)
                yield break;

            yield return parent;
            foreach (RowDef child in parent.Children)
            {
                foreach (RowDef rdef in IterateTree(child))
                {
                    yield return rdef;
                }
            }
        }

        protected virtual void OnPropertyChanged(string prop)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Sorts only the top-level rows, by the cell whose index is the position of sColName in
        /// the fixed list; children move with their parent. An unknown name gives index 0. Columns
        /// 8 to 11 sort numerically with double.Parse under the current culture, and if any value
        /// fails to parse, the whole sort falls back to text order. The result goes into a new
        /// collection, so a reference taken earlier from Source keeps the old order.
        /// </summary>
        public void SortUms(string sColName, bool bAsc)
        {
            string[] pos = { "", "", "Buchungsdatum", "Wertstellungsdatum", "Kategorie", "Name", "Verwendungszweck", "Notiz", "Betrag", "Soll", "Haben", "Saldo", "Währung", "Buchungstext", "IBAN", "BIC", "Primanota", "EndToEndID" };
            int cell = System.Array.IndexOf(pos, sColName);
            if (cell < 0)
                cell = 0;

            IEnumerable<RowDef> tmpRows;

            try
            {
                switch (cell)
                {
                    case 8:
                    case 9:
                    case 10:
                    case 11:
                        // ToList forces the ordering inside the try. LINQ ordering is deferred, so
                        // without it a parse error would only surface later, outside the catch.
                        if (bAsc)
                            tmpRows = _source.OrderBy(x => double.Parse(x.Cells[cell].cell)).ToList();
                        else
                            tmpRows = _source.OrderByDescending(x => double.Parse(x.Cells[cell].cell)).ToList();
                        break;
                    default:
                        if (bAsc)
                            tmpRows = _source.OrderBy(x => x.Cells[cell].cell).ToList();
                        else
                            tmpRows = _source.OrderByDescending(x => x.Cells[cell].cell).ToList();
                        break;
                }
            }
            catch
            {
                if (bAsc)
                    tmpRows = _source.OrderBy(x => x.Cells[cell].cell).ToList();
                else
                    tmpRows = _source.OrderByDescending(x => x.Cells[cell].cell).ToList();
            }

            _source = new ObservableCollection<RowDef>();
            foreach (var p in tmpRows)
            {
                _source.Add(p);
            }

            OnPropertyChanged("Display");
        }
    }

    /// <summary>
    /// One cell's text plus a second value for budget sums; the cell getter and ToString return
    /// budgetCell while isBudgetSum is true and the cell's own text otherwise.
    /// </summary>
    public class clsCell
    {
        private string _cell = "";
        public string cell
        {
            get
            {
                if (isBudgetSum)
                    return budgetCell;
                else
                    return _cell;
            }
            // Writing changes only the own text; while isBudgetSum is true the getter keeps
            // returning budgetCell, so the new value does not show until the row is expanded.
            set
            {
                _cell = value;
            }
        }
        public string budgetCell { get; set; }
        public bool isBudgetSum { get; set; }
        public clsCell(string c, string bc)
        {
            _cell = c;
            budgetCell = bc;
        }
        /// <summary>
        /// Sets both values to the same text, so toggling isBudgetSum does not change what such a
        /// cell shows; the non-budget loaders build all their cells this way.
        /// </summary>
        public clsCell(string c)
        {
            _cell = c;
            budgetCell = c;
        }
        public override string ToString()
        {
            if (isBudgetSum)
                return budgetCell;
            else
                return cell;
        }
    }

    /// <summary>
    /// One node of the row tree, holding its cells, children and display flags; it reports
    /// expansion, collapse, selection and changes through the static events below rather than to a
    /// particular GridDef.
    /// </summary>
    public class RowDef
    {
        #region Properties
        int _rowNumber;
        int _Einnahme;
        bool _RowColor;
        bool _IsSelected;
        int _ID;
        string _CellImage;
        bool _IsMerged;
        string _mergedtext;
        int _MergeIndex;
        bool _ShowImage;
        bool _ShowMP;
        bool _ShowEmpty;
        int _IsBold;
        Visibility _CHKVisible;
        ObservableCollection<clsCell> _cells;
        bool? _isExpanded;
        List<RowDef> _children;
        RowDef _parent;
        int _level;
        bool _isVisible;
        #endregion

        public RowDef()
        {
            _cells = new ObservableCollection<clsCell>();
            _children = new List<RowDef>();
        }

        /// <summary>
        /// Sets Parent, and through it Level, but does not add the row to parent.Children; the
        /// loaders do that.
        /// </summary>
        public RowDef(RowDef parent) : this()
        {
            Parent = parent;
        }

        /// <summary>
        /// Static and shared by all rows; the setters raise them after storing the new value, so
        /// handlers see the updated state.
        /// </summary>
        public static event System.Action<RowDef> RowExpanding;

        public static event System.Action<RowDef> RowCollapsing;

        public static event System.Action<RowDef> RowSelected;

        public static event System.Action<RowDef> RowChanged;

        /// <summary>
        /// Returns true while no handler is attached to RowExpanding; only that one event is
        /// checked.
        /// </summary>
        public static bool AddEvents()
        {
            return RowExpanding == null;
        }


        public int RowNumber
        {
            get
            {
                return _rowNumber;
            }
            set
            {
                _rowNumber = value;
            }
        }

        public int MergeIndex
        {
            get
            {
                return _MergeIndex;
            }
            set
            {
                _MergeIndex = value;
            }
        }

        public bool IsMerged
        {
            get
            {
                return _IsMerged;
            }
            set
            {
                _IsMerged = value;
            }
        }

        public string MergedText
        {
            get
            {
                return _mergedtext;
            }
            set
            {
                _mergedtext = value;
            }
        }

        /// <summary>
        /// Raises RowChanged on every assignment, even when the value stays the same.
        /// </summary>
        public int IsBold
        {
            get
            {
                return _IsBold;
            }
            set
            {
                _IsBold = value;
                if (RowChanged != null)
                    RowChanged(this);
            }
        }

        public int Einnahme
        {
            get
            {
                return _Einnahme;
            }
            set
            {
                _Einnahme = value;
            }
        }

        public bool RowColor
        {
            get
            {
                return _RowColor;
            }
            set
            {
                _RowColor = value;
            }
        }

        /// <summary>
        /// Raises RowSelected only when the value actually changes, so the cascade to children
        /// stops at rows that already match.
        /// </summary>
        public bool IsSelected
        {
            get { return _IsSelected; }
            set
            {
                if (_IsSelected != value)
                {
                    _IsSelected = value;
                    if (RowSelected != null)
                        RowSelected(this);
                }
            }
        }

        public Visibility CHKVisibility
        {
            get { return _CHKVisible; }
            set
            {
                _CHKVisible = value;
            }
        }


        public int ID
        {
            get
            {
                return _ID;
            }
            set
            {
                _ID = value;
            }
        }

        public string CellImage
        {
            get
            {
                return _CellImage;
            }
            set
            {
                _CellImage = value;
            }
        }

        public bool ShowImage
        {
            get
            {
                return _ShowImage;
            }
            set
            {
                _ShowImage = value;
            }
        }

        public bool ShowMP
        {
            get
            {
                return _ShowMP;
            }
            set
            {
                _ShowMP = value;
            }
        }

        public bool ShowEmpty
        {
            get
            {
                return _ShowEmpty;
            }
            set
            {
                _ShowEmpty = value;
            }
        }

        /// <summary>
        /// Raises RowSelected without changing IsSelected, so the handler re-applies this row's
        /// current selection to its children.
        /// </summary>
        public void AfterSelect()
        {
            if (RowSelected != null)
                RowSelected(this);
        }

        public ObservableCollection<clsCell> Cells
        {
            get
            {
                return _cells;
            }
            internal set
            {
                _cells = value;
            }
        }

        /// <summary>
        /// RowChanged makes each subscribed GridDef announce Display, so the view re-reads the rows
        /// after a cell edit.
        /// </summary>
        public void CellChanged()
        {
            if (RowChanged != null)
                RowChanged(this);
        }

        /// <summary>
        /// Null for rows without children and before the first effective assignment.
        /// </summary>
        public bool? IsExpanded
        {
            get
            {
                return _isExpanded;
            }
            set
            {
                // While Global.gbExpandGrid is false, every assignment is ignored: the value stays
                // null, no event fires, and loaded children stay hidden.
                if (!Global.gbExpandGrid)
                    return;
                // A row without children resets to null and raises nothing, so assigning before
                // its children are added has no effect; the loaders assign only after building
                // them.
                if (Children.Count == 0)
                {
                    _isExpanded = null;
                    return;
                }
                // Assigning the current value raises nothing.
                if (_isExpanded != value)
                {
                    _isExpanded = value;
                    if (_isExpanded.Value)
                    {
                        if (RowExpanding != null)
                            RowExpanding(this);
                    }
                    else
                    {
                        if (RowCollapsing != null)
                            RowCollapsing(this);
                    }
                }
            }
        }

        public List<RowDef> Children
        {
            get
            {
                return _children;
            }
            set
            {
                _children = value;
            }
        }

        public RowDef Parent
        {
            get { return _parent; }
            // Level is copied from the parent once, at assignment: top-level rows stay at 0 and
            // each nested level adds 1, and later changes to the parent's Level do not reach this
            // row. Setting null leaves Level unchanged.
            set
            {
                _parent = value;
                if (_parent != null)
                    _level = _parent.Level + 1;
            }
        }

        public int Level
        {
            get
            {
                return _level;
            }
            set
            {
                _level = value;
            }
        }

        /// <summary>
        /// A plain flag read by the Display walk; setting it raises nothing, so code that changes
        /// it must announce Display itself.
        /// </summary>
        public bool IsVisible
        {
            get
            {
                return _isVisible;
            }
            set
            {
                _isVisible = value;
            }
        }
    }
}
