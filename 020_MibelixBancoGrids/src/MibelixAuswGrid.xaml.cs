/*
 * Shows an evaluation DataTable in the WPF DataGrid aGrid. Init(dt, bDetails) builds one
 * GridColumn per source column, SetColumns turns these into text columns with styles and an amount
 * converter, and FillGrid hands the table to the base class. When the item container generator
 * reports its containers as generated, ItemContainerChange runs FormatGrid once to colour rows by
 * the RowKey values in AuswertungData, then raises GridLoaded. The mouse and arrow-key handlers
 * report the base row mRow and the column DisplayIndex through GridClicked and CellChanged.
 */
using Mibelix.Banco.Auswertung;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Serialize;
using Mibelix.Banco.Controls;

namespace Mibelix.Banco.Grids
{
    /// <summary>
    /// Interaktionslogik für MibelixAuswGrid.xaml
    /// </summary>
    public partial class MibelixAuswGrid : MibelixGridBase
    {
        /// <summary>
        /// Source table given to Init(DataTable, bool); FillGrid later makes it the grid's mTable.
        /// </summary>
        private DataTable mDT;

        /// <summary>
        /// Reset to false for each column in SetColumns before being copied to IsReadOnly.
        /// </summary>
        private bool bReadOnly = false;
        /// <summary>
        /// Background brush passed to every cell style and to SetRowBackgroundColor; it is null
        /// unless BackgroundColor is set before SetColumns runs.
        /// </summary>
        private SolidColorBrush scb;

        /// <summary>
        /// Holds the bDetails argument of the last Init call.
        /// </summary>
        private bool mbDetails = false;

        /// <summary>
        /// Evaluation whose cData rows decide the row colouring in FormatGrid; while null, no rows
        /// are coloured.
        /// </summary>
        private AuswData mAuswData;
        /// <summary>
        /// Set after the first generated-container pass; FormatGrid returns early once it is true,
        /// and both Init methods reset it so a new table is formatted again.
        /// </summary>
        private bool _Loaded = false;


        /// <summary>
        /// Selection brush handed to the cell styles built in SetColumns.
        /// </summary>
        private SolidColorBrush mSelectedBrush = new SolidColorBrush(Color.FromArgb(255, 255, 185, 0));
        /// <summary>
        /// Konstructor
        /// </summary>
        public MibelixAuswGrid()
        {
            // The parameterless constructor does all setup in the private Init.
            Init();
        }
        
        /// <summary>
        /// Farbe, die für den Hintergrund der Grid verwendet wird
        /// </summary>
        public SolidColorBrush BackgroundColor
        {
            get { return scb; }
            set { scb = value; }
        }

        /// <summary>
        /// Axzeigende Auswertung
        /// </summary>
        public AuswData AuswertungData
        {
            get { return mAuswData; }
            set { mAuswData = value; }
        }

        // für Färbung
        public void SetItemContainerEvent(bool bSet)
        {
            // The private Init already subscribes once, so each extra call with true adds another
            // subscription and FormatGrid/GridLoaded run once more per status change.
            if (bSet)
                aGrid.ItemContainerGenerator.StatusChanged += ItemContainerChange;
            else
                aGrid.ItemContainerGenerator.StatusChanged -= ItemContainerChange;
        }

        // Für Detailanzeige
        public void Init(System.Data.DataTable dt, bool bDetails = false)
        {
            // Each call adds one more subscription; the private Init has already added one.
            PopupClick += GridPopupClick;

            // With mbInit true, SetColumns binds every column to its Name instead of a stored
            // Binding path.
            mbInit = true;

            // This typed table receives the columns below, but FillGrid then replaces mTable with
            // dt.
            mTable = new System.Data.DataTable();
            mDT = dt;
            mbDetails = bDetails;

            _Loaded = false;
            mbFormatGrid = true;

            aGrid.DataContext = SetColors();
            aGrid.EnableRowVirtualization = false;

            
            // Focused and unfocused selections both use the same row-highlight brush.
            this.Resources[System.Windows.SystemColors.HighlightBrushKey] = Global.grdCustom.ZeileMarkiert;
            this.Resources[System.Windows.SystemColors.InactiveSelectionHighlightBrushKey] = Global.grdCustom.ZeileMarkiert;

            lColumns = new List<GridColumn>();
            for (int i = 0; i < dt.Columns.Count; i++)
            {
                GridColumn dgc = new GridColumn();
                // Type 0 for the first column and 2 for all others; SetColumns turns this into
                // ColumnTypes, whose Betrag flag picks the amount converter.
                dgc.Type = i > 0 ? 2 : 0;
                dgc.Flag = 1;
                // Details view right-aligns only the last column; otherwise every column but the
                // first is right-aligned. For 4 columns: details gives 0,0,0,1, normal gives
                // 0,1,1,1.
                if (bDetails)
                    dgc.Align = i == dt.Columns.Count -1 ? 1 : 0;
                else
                    dgc.Align = i > 0 ? 1 : 0;
                dgc.Index = i;
                dgc.Name = dt.Columns[i].ColumnName;

                // First and last columns are 100 wide, middle ones 70; for 4 columns the widths
                // are 100,70,70,100.
                if (i == dt.Columns.Count - 1)
                {
                    dgc.Width = 100;
                }
                else
                    dgc.Width = (i > 0 ? 70 : 100);

                dgc.Binding = dgc.Name;
                lColumns.Add(dgc);
            }

            GridTable gt = new GridTable();
            gt.SortCol = SORT_NONE;
            gt.Columns = lColumns;
            SetColumns(gt);

            // Left-aligned columns are typed as string, right-aligned ones as decimal, followed by
            // an extra string column RowData.
            foreach (GridColumn dgc in lColumns)
            {
                if (dgc.Align == 0)
                    mTable.Columns.Add(dgc.Name, typeof(string));
                else
                    mTable.Columns.Add(dgc.Name, typeof(decimal));
            }
            mTable.Columns.Add("RowData", typeof(string));

            // RowData is added to lColumns only after SetColumns, so it gets no visible grid
            // column.
            GridColumn rd = new GridColumn();
            rd.Name = "RowData";
            lColumns.Add(rd);

            // Only the details view switches selection to whole rows.
            if (bDetails)
                aGrid.SelectionUnit = DataGridSelectionUnit.FullRow;
            
            FillGrid();
        }

        public void SearchAusw()
        {
            // The grid type is switched to AuswGrid before the base Search runs.
            mGridTyp = eGridTyp.AuswGrid;
            Search();
        }

        /// <summary>
        /// Grid vorbereiten
        /// </summary>
        private void Init()
        {
            // Must run first, because aGrid is created by the XAML.
            InitializeComponent();
            lstRowData = new List<clsRowData>();
            mGridTyp = eGridTyp.DataGrid;
            mGrid = aGrid;
            PopupClick += GridPopupClick;
            aGrid.ItemContainerGenerator.StatusChanged += ItemContainerChange;
            Global.NullAnzeigen = true;
            SetGridLookAndFeel();
            mGrid.EnableRowVirtualization = false;
            _Loaded = false;
            mbFormatGrid = true;
            aGrid.DataContext = SetColors();
        }
        #region Aktionen

        #region Dock-Menü
        public delegate void PopupDel(string key, Mibelix.Banco.Procs.MibelixContextMenu.PopupClickEvent clickEvent);
        public event PopupDel Popup;
        #endregion
        #endregion
        #region Events
        public delegate void GridClickEventHandler(int Row, int ID);
        public event GridClickEventHandler GridClicked;

        public delegate void GridCellChangedEventHandler(int Row, int ID);
        public event GridCellChangedEventHandler CellChanged;

        public delegate void GridLoadedEventHandler();
        public event GridLoadedEventHandler GridLoaded;

        public delegate void PopupClickEvent(string key);
        public event PopupClickEvent PopupClick;


        #endregion
        private void GridPopupClick(string Key)
        {

        }

        /// <summary>
        /// FormatPopup
        /// </summary>
        private void MibelixGrid_PopupClick(string key)
        {
            if (PopupClick != null)
                PopupClick(key);
        }

        /// <summary>
        /// Context
        /// </summary>

        private void aGrid_PreviewMouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Copying the event to a local keeps a concurrent unsubscribe from nulling it between
            // the check and the call.
            var temp = Popup;
            if (temp != null)
            {
                // MibelixGrid_PopupClick is passed as the callback, so a chosen menu key is raised
                // again through PopupClick.
                temp("", MibelixGrid_PopupClick);
            }

        }

        /// <summary>
        /// Controls der Grid sind fertig geladen
        /// </summary>
        private void ItemContainerChange(object sender, EventArgs e)
        {
            // Status changes other than ContainersGenerated are ignored.
            if (!(aGrid.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated))
                return;
            // mbFormatGrid is true after each Init and cleared by FormatGrid, so colouring runs
            // once per loaded table.
            if (mbFormatGrid)
                FormatGrid();
            if (GridLoaded != null)
            {
                GridLoaded();
            }
            // Set after GridLoaded, so FormatGrid skips all later container passes.
            _Loaded = true;
        }

        /// <summary>
        /// Tabelle vorbereiten
        /// </summary>
        private void SetColumns(GridTable gt)
        {
            try
            {
                ColumnTypes cts = new ColumnTypes();
                ColumnFlags cfl = new ColumnFlags();

                aGrid.Columns.Clear();

                lColumns = gt.Columns;
                // Columns are sorted by Index so each DisplayIndex assigned below matches the list
                // order.
                List<GridColumn> c = lColumns.OrderBy(si => si.Index).ToList();
                lColumns = c;

                mCol = null;

                aGrid.ColumnHeaderStyle = MibelixStyles.GridHeaderStyle(aGrid);

                foreach (GridColumn dgc in lColumns)
                {
                    bReadOnly = false;

                    dgc.Binding = mbInit ? dgc.Name : dgc.Binding;
                    cts = new ColumnTypes(dgc.Type);
                    cfl = new ColumnFlags(dgc.Flag);
                    DataGridTextColumn col = new DataGridTextColumn();

                    col.Header = dgc.Name;
                    col.HeaderStyle = MibelixStyles.DataGridHeaderStyle(aGrid, dgc.Align, true);

                    // MinWidth equals the starting width, so the user can widen but not narrow a
                    // column.
                    col.Width = new DataGridLength(dgc.Width, dgc.WidthUnit);
                    col.MinWidth = dgc.Width;
                    col.DisplayIndex = dgc.Index;   // wichtig für formatieren NICHT ändern !!!!!


                    // Amount columns format through AuswertungBetragFormatConverter and also get
                    // an element style, told whether this is the last column.
                    if (cts.Betrag)
                    {
                        Binding binding = new Binding(dgc.Binding);
                        binding.Converter = new AuswertungBetragFormatConverter();
                        col.Binding = binding;

                        col.ElementStyle = MibelixStyles.GetDataGridAuswCellStyle(binding, dgc.Binding, dgc.Align, scb, mSelectedBrush, (lColumns.IndexOf(dgc) == lColumns.Count - 1));
                    }
                    else
                    {
                        col.Binding = new Binding(dgc.Binding);
                        col.CellStyle = MibelixStyles.DataGridBackgroundStyle(aGrid, dgc.Index, dgc.Name, dgc.Align, scb, mSelectedBrush);
                    }

                    col.IsReadOnly = bReadOnly;
                    col.CanUserReorder = !cfl.CannotReorder;
                    col.CanUserResize = !cfl.CannotResize;

                    aGrid.Columns.Add(col);

                    // This replaces the CellStyle set above, so every column ends with the
                    // DataGridAuswBackgroundStyle cell style.
                    aGrid.Columns[aGrid.Columns.Count - 1].CellStyle = MibelixStyles.DataGridAuswBackgroundStyle(aGrid, dgc.Index, dgc.Name, dgc.Align, scb);
                }
            }
            catch (Exception ex)
            {
                // Any exception is shown in a message box and the loop stops, leaving only the
                // columns added so far.
                MessageBox.Show(FEHLER + ex.ToString(), "MibelixAuswGrid:SetColumns", System.Windows.MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Daten in Grid eintragen
        /// </summary>
        private void FillGrid()
        {
            // The grid shows the caller's table itself; the typed mTable built in Init is
            // discarded.
            mTable = mDT;

            SetItemSource(false);
        }

        



        /// <summary>
        /// Evt. Grid formatieren
        /// </summary>
        private void FormatGrid()
        {
            if (mAuswData == null)
                return;
            if (_Loaded)
                return;


            AuswDataTable ct = mAuswData.cData;
            
            int rows = ct.Rows.Count;
            AuswDataRow cr;

            // Starts at 1 and colours grid row i-1, so cData row 0 has no grid row. Example: cData
            // row 3 with RowKey -4 colours grid row 2 with both flags true.
            for (int i = 1; i < rows; i++)
            {
                cr = ct.Rows[i];
                // RowKey -5 uses false/false, -4 and -2 use true/true, and -3 and all other keys
                // leave the row unchanged.
                if (cr.RowKey == -5)
                {
                    SetRowBackgroundColor(i - 1, scb, false, false);
                }
                else if (cr.RowKey == -4)
                {
                    SetRowBackgroundColor(i - 1, scb, true, true);
                }
                else if (cr.RowKey == -2)
                {
                    SetRowBackgroundColor(i - 1, scb, true, true);
                }
                else if (cr.RowKey == -3)
                {

                }
            }
            // Cleared only when mAuswData was set and the grid was not yet loaded.
            mbFormatGrid = false;
        }
        #region Event's
        private void aGrid_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Clicks outside a data row raise nothing.
            if (!IsRow(sender, e.OriginalSource as DependencyObject))
                return;

            if (GridClicked != null)
            {
                var col = aGrid.CurrentCell.Column;
                if (col != null)
                {

                    var dgc = GetCell(aGrid, mRow, col.DisplayIndex);
                    // Reports the base row mRow and the column's DisplayIndex, which SetColumns
                    // set from GridColumn.Index.
                    if (col != null)
                        GridClicked(mRow, col.DisplayIndex);
                }
            }

        }

        private void MibelixGridBase_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Delete calls OnHotKeyDelete before DoPreviewKeyDown; the event is marked handled
            // only when DoPreviewKeyDown returns true.
            if (e.Key == Key.Delete)
                OnHotKeyDelete();
            if (DoPreviewKeyDown(sender, e))
            {
                var Event = e;
                Event.Handled = true;
            }
        }

        #endregion

        private void MibelixGridBase_Unloaded(object sender, RoutedEventArgs e)
        {
            // The column layout is saved only in the Auswertung_KatUms mode.
            if (mModus == eModus.Auswertung_KatUms)
                SaveColumns();
        }

        private void aGrid_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Only the four arrow keys go on to report a cell change.
            switch (e.Key)
            {
                case Key.Left:
                case Key.Right:
                case Key.Up:
                case Key.Down:
                    break;
                default:
                    return;
            }

            if (!IsRow(sender, e.OriginalSource as DependencyObject))
                return;

            if (CellChanged != null)
            {
                var col = aGrid.CurrentCell.Column;
                if (col != null)
                {

                    var dgc = GetCell(aGrid, mRow, col.DisplayIndex);
                    if (col != null)
                        CellChanged(mRow, col.DisplayIndex);
                }
            }
        }
    }




    #region Templates
    /// <summary>
    /// Template für die Details von Anzeigen
    /// </summary>
    public class GradeTemplateSelector : DataTemplateSelector
    {
        public DataTemplate StandardTemplate { get; set; }
        public DataTemplate KategorieTemplate { get; set; }
        

        /// <summary>
        /// A null item gets StandardTemplate; KategorieTemplate is used only for a RowDef item
        /// whose ShowEmpty is true.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            RowDef rd = new RowDef();
            if (item!= null)
                rd = item as RowDef;
            if (rd.ShowEmpty && item != null)
                return KategorieTemplate;
            else
                return StandardTemplate;
        }
    }

    #endregion



}
