/*
 * Provides the shared base for the application's WPF data grids. It wraps a DataGrid held in
 * mGrid, together with either a backing DataTable (mTable) or a GridDef row model, and keeps the
 * appearance settings, the column layout and the currently addressed row in public fields.
 * Appearance flows from the user options in the serializer through SetColors into the shared
 * Global.grdCustom object, which Refresh assigns as the grid's DataContext. IsRow, IsRowHierarchie
 * and IsRowSelChanged take an event's sender and source and fill mRow, mID and mKategorie, which
 * the row-data helpers and other code read afterwards. A data row keeps its record ID in the last
 * column when mbInit is set and in column 0 otherwise; where a RowNumber column exists, the column
 * before the last holds a 1-based row number.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Mibelix.Banco.Serialize;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using System.Windows.Documents;
using System.Windows.Media;
using Mibelix.Banco.Db;
using System.Runtime.InteropServices;
using System.Windows.Media.Effects;

namespace Mibelix.Banco.Grids
{
    public partial class MibelixGridBase : UserControl
    {
        #region Deklarationen

        /// <summary>
        /// Win32 import that returns the handle of the window that currently has the clipboard
        /// open.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern IntPtr GetOpenClipboardWindow();
        /// <summary>
        /// Win32 import that copies a window's title text into the StringBuilder, up to nMaxCount
        /// characters.
        /// </summary>
        [DllImport("User32.dll")]
        public static extern int GetWindowText(int hwnd, System.Text.StringBuilder s, int nMaxCount);

        #region public delegates
        public event ComboBoxSelectionChangedEventHandler CBBaseSelectionChanged;
        public event CheckBoxHeaderClickedEventHandler GridBaseHeaderClicked;
        public event CheckBoxCheckedEventHandler GridBaseChecked;
        public event ColumnsChangedEventHandler GridBaseColumnsChanged;
        public event DeleteClickedEventHandler HotKeyDelete;
        #endregion

        #region private
        /// <summary>
        /// Parallel to lstColumnIndex and paired by position, so "Datum" goes with 2, "Jahr" with 1
        /// and "Wert" with 3. Both lists hold 15 entries.
        /// </summary>
        private List<string> lstColumnName = new List<string>(new string[] { "Datum", "Kategorie", "Name", "Verwendungszweck", "Betrag", "Saldo", "Jahr", "Auszug", "Erstellart", "Quittung", "Verfügbar", "Datei", "Betreff", "Buchung", "Wert" });
        private List<int> lstColumnIndex = new List<int>(new int[] { 2, 3, 4, 5, 6, 7, 1, 2, 3, 4, 5, 6, 1, 2, 3 });
        /// <summary>
        /// Parallel to lstColumnIndexRueck and paired by position, so "Buchung" goes with 2 and
        /// "Saldo" with 9. Both lists hold 8 entries.
        /// </summary>
        private List<string> lstColumnNameRueck = new List<string>(new string[] { "Buchung", "Wert", "Kategorie", "Name", "Verwendungszweck", "Notiz", "Betrag", "Saldo" });
        private List<int> lstColumnIndexRueck = new List<int>(new int[] { 2, 3, 4, 5, 6, 7, 8, 9 });
        #endregion

        #region public (nicht - MibelixGrid spezifisch) 

        #region Table
        /// <summary>
        /// These start at the 12-point values. SetColors replaces both according to the configured
        /// grid font size.
        /// </summary>
        public double dMinWidthDatum = Global.MIN_WIDTH_DATUM_12;
        public double dMinWidthBetrag = Global.MIN_WIDTH_BETRAG_12;
        public double dMinWidthColumn = 80;
        public double dLastWidth = 0;
        public DataGridCell dgcExop_Sums;
        public Point pExop_Sums;
        public List<int> csvCols = new List<int>();
        public List<GridColumn> lColumnsUnsorted;
        /// <summary>
        /// ID/data pairs that are filled and searched by SetRowDataAsObject and the GetRowDataAs…
        /// helpers. Entries are only ever appended, so an ID can occur more than once, and lookups
        /// return the first match.
        /// </summary>
        public List<clsRowData> lstRowData = new List<clsRowData>();
        public List<int> lstOutlineLevel = new List<int>();
        public List<int> lstBoldRows = new List<int>();
        public List<int> lstMergedRows = new List<int>();
        public List<int> lstUnsortedRows = new List<int>();
        public List<string> lstMergedText = new List<string>();
        public List<int> SelectedRowIDs = new List<int>();
        /// <summary>
        /// The persisted column layout. SaveColumns updates the Width of these GridColumn objects
        /// in place and does nothing while this list is null.
        /// </summary>
        public List<GridColumn> lColumns;
        public List<int> lColumnsSearch = null;
        #endregion
        #region Columns
        #endregion

        #region Rows
        public int SumColumn = -1;
        public bool bExop_SumsMargin=true;
        public string mKontoWaehrung = @" EUR";
        public int mAnzDetailRows = 0;
        public bool bExop_DetailsMargin=true;
        public bool bMergedRow = false;
        public bool mbBold = false;
        #endregion

        #region Status
        public bool mDoCBSelectChanged = false;

        public Mibelix.Banco.Controls.MibelixComboBox mCBSort = null;
        public bool mColExpanded = false;
        public bool mAllowDrop = false;
        public bool mIsDragged = false;
        public bool mbAuswertung = false;
        public bool mSameModus = false;
        #endregion
        public bool mDoUmsSelChanged = true;
        public bool mDoMarkAsRead = false;

        #region Dock
        #endregion

        #region Config
        public string mConfigFile = "";
        public string mKey = "";
        public bool mbExtendLastCol = true;
        /// <summary>
        /// Exposed read-only through SortColumn, while mbColSortAsc is exposed through
        /// SortAscending.
        /// </summary>
        public string msColSort = "";
        public bool mbColSortAsc = true;



        #endregion
        #endregion

        #region private (Helper Variable)
        private string mColName = "";
        #endregion

        #region public (Helper Variable)
        #region Daten
        /// <summary>
        /// The wrapped grid. Most property getters below read it without a null check, so they need
        /// it to be assigned first.
        /// </summary>
        public DataGrid mGrid;
        public DataGridColumn mCol;
        public DataGridCell mDGC;
        public DataGridCell mDGCLast;
        /// <summary>
        /// The backing table. Row indexes passed to SetRowData and SetRowNumber address mTable.Rows
        /// in storage order, not the sorted view order.
        /// </summary>
        public DataTable mTable;

        public RecordSet mRS;
        public Connection mDB;
        /// <summary>
        /// Reassigned from BralaLia.Serializer on every call to SetRowHeight and SetColors.
        /// </summary>
        public MibelixSerializer Serialiser;
        public GridTable mGridTable;
        #endregion

        #region Status
        /// <summary>
        /// Index of the category column in the row's ItemArray. A value of -1 skips the category
        /// lookup in the IsRow helpers.
        /// </summary>
        public int mKatCol = -1;
        /// <summary>
        /// The row addressed last. The IsRow helpers set it; depending on the path it is a
        /// container index, a RowDef.RowNumber or a zero-based value taken from the RowNumber
        /// column.
        /// </summary>
        public int mRow = 0;
        public int mCBCol = -1;
        public int mCHKCol = -1;
        /// <summary>
        /// Record ID of the row addressed last. It is parsed with int.TryParse, so an unparsable
        /// value leaves 0 here.
        /// </summary>
        public int mID = 0;
        public int mTableInd = 0;
        #endregion

        #region Richtung + Pos
        public int mKategorie = 0;
        public double mTop = 0;
        public double mLeft = 0;
        public double mBottom = 0;
        public bool mbEdit = false;
        public bool mbHideKat = false;
        /// <summary>
        /// Chooses where a row's ID lives: in the last table column when true, in column 0 when
        /// false. The RowNumber column is then Columns.Count - 2.
        /// </summary>
        public bool mbInit = false;
        public bool mbFormatGrid = false;
        public bool mbExpandGrid = false;
        public bool mbItemContainerhandler = false;
        public bool mbBudget = false;
        #endregion

        #region Konto
        public eGridTyp mGridTyp;
        public eModus mModus;
        public eKategorieModus mKatModus = eKategorieModus.Unbekannt;
        public const string KONTEN = "Konto_Übersicht";
        public List<KontoDaten> mKontoliste;
        public MibelixKonten mKonten;
        #endregion

        #region Expandable
        public ExpandableOptions Exop;
        public ExpandableOptions_Konto Exop_Konto;
        public ExpandableOptions_Ums Exop_Ums;
        public ExpandableSum Exop_Sum;
        public ExpandableDetails_Ums Exop_Ums_Details;
        public SolidColorBrush SelectedBrush;
        #endregion
        #endregion

        #region private (Helper Functions)

        #region Shortcuts
        public const string FEHLER = "Ein Fehler ist aufgetreten!\r\n";
        #endregion
        #endregion

        #region private (Variable)

        #region Sort
        public const string SORT_NONE = "None";
        #endregion

        #region FarbDefinitionen
        #endregion

        #region Richtung + Pos
        public bool _Resized = false;
        public bool _IsResizingColumn = false;
        public string _ResizedColumnHeader = "";
        public int _ResizedColumnIndex = -1;
        public bool bNotizVisible = false;
        public bool bDoResize = false;
        public bool bUmsHScrollbar = false;
        public bool mIsColumnContextMenuOpen = false;
        #endregion

        #region Generic Controls
        #endregion

        #region GridDef
        /// <summary>
        /// Row model of the hierarchy grid. RefreshHGrid binds its Display collection as
        /// ItemsSource.
        /// </summary>
        public GridDef mGridDef = null;
        #endregion

        #region Edit
        public int mEditCol = 0;
        public int mEditRow = 0;
        public string mEditText = "";
        public string mEditTextOld = "";
        private bool _CanEditCell = true;
        #endregion

        #region Suche
        private int mSucheRow = 0;
        private int mSucheChild = 0;
        private int mSucheCol = 0;
        public bool bSucheOpen = false;
        public frmSuche _frmSuche = null;
        private bool _FromAuswertung = false;
        #endregion
        #region log
        /// <summary>
        /// Backing text for GridLog. It only grows, because the setter appends.
        /// </summary>
        private string sLog = "";
        public string sLogPath = "";
        public string sGridLog = "";
        #endregion
        #endregion

        #region public (Variable)
        #region Section
        #endregion

        #region temp Styles
        public Style sRight = new Style();
        public Style sLeft = new Style();
        public Style sCentre = new Style();
        public Style hsRight = new Style();
        public Style wrapStyle = new Style();
        #endregion

        #region Grid Sections
        #endregion
        #endregion
        #endregion
        /// <summary>
        /// Builds the alignment and wrapping styles once per instance. They are plain Style objects
        /// with no TargetType, so the TextBlock and Control properties they set apply to whatever
        /// element receives them.
        /// </summary>
        public MibelixGridBase()
        {
            sRight.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Right));
            sLeft.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Left));
            sCentre.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Center));
            hsRight.Setters.Add(new Setter(Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Right));
            wrapStyle.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));
            wrapStyle.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Center));
        }
        #region public Functions
        /// <summary>
        /// Depth-first search of the visual tree. Each child is tested before its own descendants,
        /// and later siblings only after that whole subtree, so the first match in pre-order wins.
        /// It returns null for a null root or when nothing matches.
        /// </summary>
        public static T FindVisualChild2<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T) return (T)child;
                    T childItem = FindVisualChild2<T>(child);
                    if (childItem != null) return childItem;
                }
            }
            return null;
        }
        /// <summary>
        /// The type parameter is named ScrollViewer but is generic, so any DependencyObject type
        /// can be searched. The search order is the same as in FindVisualChild2. Any exception
        /// during the walk is swallowed and yields null.
        /// </summary>
        public static ScrollViewer FindVisualChild<ScrollViewer>(DependencyObject depObj)
    where ScrollViewer : DependencyObject
        {
            try
            {
                if (depObj != null)
                {
                    for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                    {
                        DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                        if (child != null && child is ScrollViewer)
                        {
                            return (ScrollViewer)child;
                        }
                        else
                        {
                            ScrollViewer childOfChild = FindVisualChild<ScrollViewer>(child);
                            if (childOfChild != null)
                                return childOfChild;
                        }
                    }
                }
            }
            catch { }
            return null;
        }
        #endregion

        #region public (Helper Functions)

        #region public properties

        /// <summary>
        /// The value is stored in ModusProperty and is also copied to mModus and Global.gModus.
        /// Only assignments made through this property update those two copies; a SetValue call on
        /// ModusProperty does not.
        /// </summary>
        public eModus Modus
        {
            get
            {
                return (eModus)GetValue(ModusProperty);
            }
            set
            {
                SetValue(ModusProperty, value);
                mModus = value;
                Global.gModus = value;
            }
        }
        private static void OnModusChangedEvent(object obj, DependencyPropertyChangedEventArgs e) { }
        /// <summary>
        /// Reads and writes a single global value, so every grid instance sees the same account
        /// type.
        /// </summary>
        public Procs.mibelixKontoTyp AktivKontoTyp
        {
            get { return Global.gAktivKontoTyp; }
            set { Global.gAktivKontoTyp = value; }
        }

        /// <summary>
        /// The getter needs mGrid to be assigned. The setter silently ignores the value while mGrid
        /// is null.
        /// </summary>
        public DataGridSelectionUnit SelectionUnit
        {
            get { return mGrid.SelectionUnit; }
            set { if (mGrid != null) mGrid.SelectionUnit = value; }
        }
        public DataGridSelectionMode SelectionMode
        {
            get { return mGrid.SelectionMode; }
            set { if (mGrid != null) mGrid.SelectionMode = value; }
        }
        /// <summary>
        /// Writes into the shared Global.grdCustom. The next SetColors call replaces that object
        /// and resets ShowToolTip from the user flag UmsTooltip.
        /// </summary>
        public bool EnableToolTip
        {
            set { Global.grdCustom.ShowToolTip = value; }
        }
        public bool CanUserResizeColumns
        {
            get { return mGrid.CanUserResizeColumns; }
            set { if (mGrid != null) mGrid.CanUserResizeColumns = value; }
        }
        public bool CanUserReorderColumns
        {
            get { return mGrid.CanUserReorderColumns; }
            set { if (mGrid != null) mGrid.CanUserReorderColumns = value; }
        }
        /// <summary>
        /// Unlike the neighbouring setters, this one has no null check, so mGrid must be assigned
        /// before it is set.
        /// </summary>
        public bool CanUserSortColumns
        {
            get { return mGrid.CanUserSortColumns; }
            set { mGrid.CanUserSortColumns = value; }
        }

        public string SortColumn
        {
            get { return msColSort; }
        }

        public bool SortAscending
        {
            get { return mbColSortAsc; }
        }
        /// <summary>
        /// The getter reports only row virtualization, while the setter switches row and column
        /// virtualization together. When enabling, it also turns on CanContentScroll on the first
        /// ScrollViewer in the grid's template, because WPF only virtualizes with item-based
        /// scrolling.
        /// </summary>
        public bool RowVirtualization
        {
            get { return mGrid.EnableRowVirtualization; }
            set
            {
                if (mGrid != null)
                {
                    mGrid.EnableRowVirtualization = value;
                    mGrid.EnableColumnVirtualization = value;
                    if (value)
                    {
                        System.Windows.Controls.ScrollViewer scrollViewer = FindVisualChild<System.Windows.Controls.ScrollViewer>(mGrid);
                        if (scrollViewer != null) scrollViewer.CanContentScroll = true;
                    }
                }
            }
        }
        public string GridModus
        {
            get
            {
                return mModus.ToString();
            }
        }
        /// <summary>
        /// Sets both mGrid.AllowDrop and mAllowDrop, but the getter returns only the field.
        /// </summary>
        public bool AllowDragDrop
        {
            get { return mAllowDrop; }
            set { mGrid.AllowDrop = value; mAllowDrop = value; }
        }
        public eKategorieModus KategorieModus
        {
            set
            {
                mKatModus = value;
            }
        }

        // Größe der Zeilen

        public double SetRowHeight()
        {
            // Fallback chain: RowMinHeight, then RowMinHeightAuto if that is 0, then 25 if both
            // are 0. For example, RowMinHeight 0 and RowMinHeightAuto 22 give 22. An exception
            // returns whatever value was read so far, and a null serializer returns 25.
            double iRowHeight = 25;
            try
            {
                Serialiser = BralaLia.Serializer;

                if (Serialiser == null)
                    return iRowHeight;

                iRowHeight = Serialiser.CurUser.Option.Setting.RowMinHeight;

                if (iRowHeight == 0) iRowHeight = Serialiser.CurUser.Option.Setting.RowMinHeightAuto;

                if (iRowHeight == 0) iRowHeight = 25;
            }
            catch { }

            return iRowHeight;
        }
        public double RowHeight { get { return mGrid.MinRowHeight; } }
        #endregion


        public void RefreshData() { }
        /// <summary>
        /// SetColors already replaces Global.grdCustom. Assigning it as DataContext makes the
        /// grid's bindings pick up the new object.
        /// </summary>
        public void Refresh()
        {
            Global.grdCustom = SetColors();

            mGrid.DataContext = Global.grdCustom;
        }

        /// <summary>
        /// A new clsCustomGrid is created on every call, and this instance is the one the grids
        /// bind to. Grids whose DataContext still holds the previous object keep its values until
        /// their own Refresh. There is no try block, so the serializer must be available.
        /// </summary>
        public clsCustomGrid SetColors()
        {
            Global.grdCustom = new clsCustomGrid();

            Serialiser = BralaLia.Serializer;

            Global.grdCustom.Tabellenkopf = Serialiser.Colors.Tabellen.GetColor(GridColors.eGridColors.TabKopf);
            Global.grdCustom.Tabellenkopflinie = Serialiser.Colors.Tabellen.GetColor(GridColors.eGridColors.TabKopflinie);
            Global.grdCustom.TabellenkopfMarkiert = Serialiser.Colors.Tabellen.GetColor(GridColors.eGridColors.TabKopfMarkiert);
            Global.grdCustom.TextFarbe = Serialiser.Colors.Tabellen.GetColor(GridColors.eGridColors.TextColor);
            Global.grdCustom.TextFarbeMarkiert = Serialiser.Colors.Tabellen.GetColor(GridColors.eGridColors.TextColorMarkiert);

            Global.grdCustom.ZeileGerade = Serialiser.Colors.Tabellen.GetColor(GridColors.eGridColors.Gerade);
            // Details is given the same ZeileMarkiert colour as the selected row.
            Global.grdCustom.Details = Serialiser.Colors.Tabellen.GetColor(GridColors.eGridColors.ZeileMarkiert);
            Global.grdCustom.ZeileUngerade = Serialiser.Colors.Tabellen.GetColor(GridColors.eGridColors.Ungerade);
            Global.grdCustom.ZeileMarkiert = Serialiser.Colors.Tabellen.GetColor(GridColors.eGridColors.ZeileMarkiert);
            Global.grdCustom.Hintergrund = Serialiser.Colors.Farben.GetColor(BanCoColors.eColors.Grid);
            Global.grdCustom.ShowToolTip = Serialiser.CurUser.Option.Flag.UmsTooltip;
            Global.grdCustom.TabellenHorizontalLinie = Serialiser.Colors.Tabellen.GetColor(GridColors.eGridColors.Horizontal);
            Global.grdCustom.TabellenVertikalLinie = Serialiser.Colors.Tabellen.GetColor(GridColors.eGridColors.Vertikal);

            Global.grdCustom.ZeileUngelesen = Serialiser.Colors.Tabellen.GetColor(GridColors.eGridColors.Ungelesen);
            Global.grdCustom.NegativerBetrag = Serialiser.Colors.Tabellen.GetColor(GridColors.eGridColors.NegativerBetrag);
            Global.grdCustom.NegativerBetragMarkiert = Serialiser.Colors.Tabellen.GetColor(GridColors.eGridColors.NegativerBetragMarkiert);

            // The integer option is cast directly to the DataGridGridLinesVisibility enum value.
            Global.grdCustom.GridLines = (DataGridGridLinesVisibility)Serialiser.CurUser.Option.Setting.GridLines;
            int iPadding = Serialiser.CurUser.Option.Setting.GridPadding;
            // The padding is horizontal only, with top and bottom fixed at 0.
            Global.grdCustom.GridPadding = new Thickness(iPadding, 0, iPadding, 0);
            Global.grdCustom.FontSize = Serialiser.CurUser.Option.Setting.GridFontSize;
            Global.grdCustom.ZeilenHoehe = SetRowHeight();

            // Only 8 and 10 have their own minimum widths. Every other size, for example 11 or 14,
            // falls back to the 12-point values.
            switch (Global.grdCustom.FontSize)
            {
                case 8:
                    dMinWidthDatum = Global.MIN_WIDTH_DATUM_8;
                    dMinWidthBetrag = Global.MIN_WIDTH_BETRAG_8;
                    break;
                case 10:
                    dMinWidthDatum = Global.MIN_WIDTH_DATUM_10;
                    dMinWidthBetrag = Global.MIN_WIDTH_BETRAG_10;
                    break;
                default:
                    dMinWidthDatum = Global.MIN_WIDTH_DATUM_12;
                    dMinWidthBetrag = Global.MIN_WIDTH_BETRAG_12;
                    break;
            }

            Global.GetIsDarkMode();

            return Global.grdCustom;
        }

        /// <summary>
        /// A NaN RowHeight lets rows size to their content while never going below MinRowHeight.
        /// The header height is set to the same minimum.
        /// </summary>
        public void SetGridLookAndFeel()
        {
            mGrid.MinRowHeight = SetRowHeight();
            mGrid.RowHeight = double.NaN;
            mGrid.ColumnHeaderHeight = mGrid.MinRowHeight;
        }
        /// <summary>
        /// Unlike SetGridLookAndFeel, this fixes every row at exactly the minimum height instead of
        /// letting it grow.
        /// </summary>
        public void SetDepotLookAndFeel()
        {
            mGrid.MinRowHeight = SetRowHeight();
            mGrid.RowHeight = mGrid.MinRowHeight;
            mGrid.ColumnHeaderHeight = mGrid.MinRowHeight;
        }

        /// <summary>
        /// Needs mGridDef to be assigned. It rebinds the whole ItemsSource to the current Display
        /// collection.
        /// </summary>
        public void RefreshHGrid()
        {
            GridDef myGrid = mGridDef;
            mGrid.ItemsSource = myGrid.Display;
        }
        public void SaveColumns()
        {
            if (lColumns == null) return;
            try
            {
                // VopErgebnis grids are left out; they keep whatever layout they had.
                if (mModus == eModus.VopErgebnis) return;

                // Save measures the live widths itself and keeps the same GridColumn objects in the
                // user's profile, so the star percentages set below still reach what is stored;
                // run after them, Save would overwrite those percentages with pixel widths.
                Save();

                // c is the position in lColumns. It advances for every GridColumn, matched or not,
                // so the indexes collected in lindex always point at the right entry.
                int c = 0;
                List<double> lwidth = new List<double>();
                List<int> lindex = new List<int>();

                foreach (GridColumn col in lColumns)
                {
                    foreach (DataGridColumn dgc in mGrid.Columns)
                    {
                        if (mGridTyp == eGridTyp.UmsGrid_Detail)
                        {
                            // A detail grid's Flags column is recognised by a MinWidth of exactly
                            // 5, not by its header. Its actual width is stored as pixels.
                            if ((dgc.MinWidth == 5) && (col.Binding == "Flags"))
                            {
                                col.Width = Math.Round(dgc.ActualWidth, 0);
                                break;
                            }
                            else if (dgc.Header.ToString() == col.Name && col.Name != "")
                            {
                                if (col.WidthUnit == DataGridLengthUnitType.Pixel)
                                {
                                    col.Width = Math.Round(dgc.ActualWidth, 0);
                                }
                                else
                                {
                                    // A star column keeps its star weight (Width.Value) here. All
                                    // star weights are turned into percentages once every column
                                    // has been seen.
                                    lindex.Add(c);
                                    lwidth.Add(dgc.Width.Value);
                                }
                                break;
                            }
                        }
                        else if (mGridTyp == eGridTyp.HierarchieGrid)
                        {
                            if (dgc.Header.ToString() == col.Name && col.Name != "")
                            {
                                if (col.WidthUnit == DataGridLengthUnitType.Pixel)
                                {
                                    col.Width = Math.Round(dgc.ActualWidth, 0);
                                }
                                else
                                {
                                    lindex.Add(c);
                                    lwidth.Add(dgc.Width.Value);
                                }
                                break;
                            }
                        }
                        else
                        {
                            // In grids that are neither detail nor hierarchy grids, columns are
                            // matched through the SortMemberPath that equals the GridColumn
                            // binding, not through the header.
                            if (dgc.SortMemberPath == col.Binding)
                            {
                                if (col.WidthUnit == DataGridLengthUnitType.Pixel)
                                {
                                    col.Width = Math.Round(dgc.ActualWidth, 0);
                                }
                                else
                                {
                                    lindex.Add(c);
                                    lwidth.Add(dgc.Width.Value);
                                }
                                break;
                            }
                        }
                    }
                    c++;
                }

                // Star weights become rounded percentages of their total. For example, weights 1,
                // 2 and 1 (total 4) give 25, 50 and 25; three equal weights give 33 each, so the
                // total can miss 100.
                if (lindex.Count > 0)
                {
                    double dSum = 0;
                    c = 0;
                    foreach (double d in lwidth)
                    {
                        dSum += d;
                    }

                    foreach (int index in lindex)
                    {
                        lColumns[index].Width = Math.Round(lwidth[c++] * 100 / dSum, 0);
                    }
                }
            }
            catch { }

        }

        #region Grid Header Functions
        /// <summary>
        /// The cast of sender to DataGrid happens before the try block, so sender must be a
        /// DataGrid. The method returns false when the event source is not inside a row, such as a
        /// header.
        /// </summary>
        public bool IsRow(object sender, DependencyObject eSource)
        {
            DataGridRow row = ItemsControl.ContainerFromElement((DataGrid)sender, eSource) as DataGridRow;

            try
            {
                if (row == null) return false;

                DataRowView drv = (DataRowView)row.Item;
                string sID = "";
                // The ID comes from the last column when mbInit is set and from column 0
                // otherwise, matching SetRowData.
                if (mbInit)
                    sID = drv.Row.ItemArray[mTable.Columns.Count - 1].ToString();
                else
                    sID = drv.Row.ItemArray[0].ToString();

                int.TryParse(sID, out mID);

                if (mKatCol > -1)
                    int.TryParse(drv.Row.ItemArray[mKatCol].ToString(), out mKategorie);

                DataGrid dg = ItemsControl.ItemsControlFromItemContainer(row) as DataGrid;
                // mRow becomes the container index, which is the row's position in the grid's
                // current sorted or filtered order.
                int index = dg.ItemContainerGenerator.IndexFromContainer(row);

                mRow = index;
            }
            catch
            {
                // Reached when row.Item is not a DataRowView. The index still comes from the
                // container, and the ID is taken through GetRowData for that index.
                try
                {
                    DataGrid dg = ItemsControl.ItemsControlFromItemContainer(row) as DataGrid;
                    int index = dg.ItemContainerGenerator.IndexFromContainer(row);

                    mRow = index;

                    mID = GetRowData(mRow);
                }
                catch
                {
                    return false;
                }
            }



            return true;
        }
        public bool IsRowHierarchie(object sender, DependencyObject eSource)
        {
            DataGridRow row = ItemsControl.ContainerFromElement((DataGrid)sender, eSource) as DataGridRow;

            try
            {

                if (row == null) return false;

                // The row's position comes from RowDef.RowNumber, not from the container. An ID of
                // 0 is looked up again through GetRowData.
                RowDef item = (RowDef)row.Item as RowDef;

                mRow = item.RowNumber;

                mID = item.ID;

                if (mID == 0)
                    mID = GetRowData(item.RowNumber);

                bMergedRow = item.IsMerged;

                if (mKatCol > -1)
                {
                    // The category is read from mTable.Rows at RowNumber, which is the table's
                    // storage position.
                    int.TryParse(mTable.Rows[item.RowNumber].ItemArray[mKatCol].ToString(), out mKategorie);
                }
            }
            catch
            {
                // If the item is not a usable RowDef, only mRow and bMergedRow are reset and the
                // method still reports true. mID and mKategorie keep their earlier values.
                try
                {
                    DataGrid dg = ItemsControl.ItemsControlFromItemContainer(row) as DataGrid;
                    int index = dg.ItemContainerGenerator.IndexFromContainer(row);

                    mRow = index;

                    bMergedRow = false;
                }
                catch
                {
                    return false;
                }
            }

            return true;
        }
        public bool IsRowSelChanged(object sender, DependencyObject eSource)
        {
            try
            {
                // The sender cast sits inside the try block, so a sender of the wrong type just
                // returns false. The same happens when no cell is selected and SelectedCells[0] is
                // read.
                DataGridRow row = ItemsControl.ContainerFromElement((MibelixDataGridBase)sender, eSource) as DataGridRow;

                if (mGridTyp == eGridTyp.UmsGrid_Detail)
                {
                    MibelixUmsatz item = mGrid.SelectedCells[0].Item as MibelixUmsatz;
                    mRow = item.RowNumber;
                    mID = item.ID;
                }
                else if (mGridTyp == eGridTyp.HierarchieGrid)
                {
                    RowDef item = mGrid.SelectedCells[0].Item as RowDef;
                    mRow = item.RowNumber;
                    mID = item.ID;
                    // Hierarchy grids set mRow and mID but always answer false.
                    return false;
                }
                else
                {
                    DataRowView drv;

                    // With no row under the event source, the first selected cell's row is used
                    // instead.
                    if (row == null)
                        drv = (DataRowView)mGrid.SelectedCells[0].Item;
                    else
                        drv = (DataRowView)row.Item;

                    string sID = "";
                    if (mbInit)
                        sID = drv.Row.ItemArray[mTable.Columns.Count - 1].ToString();
                    else
                        sID = drv.Row.ItemArray[0].ToString();

                    int.TryParse(sID, out mID);

                    if (mKatCol > -1)
                        int.TryParse(drv.Row.ItemArray[mKatCol].ToString(), out mKategorie);

                    // In Depot2 with a RowNumber column, mRow is taken from that 1-based column
                    // and made zero-based; for example, a stored 5 gives 4. In every other case
                    // mRow is the grid's SelectedIndex.
                    if (mModus == eModus.Depot2 && mbInit && mTable.Columns.IndexOf("RowNumber") > 0)
                    {
                        string sRow = drv.Row.ItemArray[mTable.Columns.Count - 2].ToString();
                        int.TryParse(sRow, out mRow);
                        mRow--;
                    }
                    else
                        mRow = mGrid.SelectedIndex;
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        public bool IsGridHeaderClicked(System.Windows.Input.MouseButtonEventArgs e)
        {
            // The header is recognised by the runtime type name of the clicked element, which is
            // the themed header border type from the Microsoft.Windows.Themes assembly.
            if (e.OriginalSource.ToString() == "Microsoft.Windows.Themes.DataGridHeaderBorder")
            {
                return true;
            }
            else
            {
                // When the click lands on a header's TextBlock, up to three TryFindParent steps
                // are checked for that same border type. A border any further away answers false.
                if (e.OriginalSource.ToString() == "System.Windows.Controls.TextBlock")
                {
                    TextBlock dgc = e.OriginalSource as TextBlock;
                    if (dgc != null)
                    {
                        DependencyObject m = dgc.TryFindParent<DependencyObject>();
                        if (m != null)
                        {
                            if (m.ToString() == "Microsoft.Windows.Themes.DataGridHeaderBorder") return true;
                            m = m.TryFindParent<DependencyObject>();
                            if (m != null)
                            {
                                if (m.ToString() == "Microsoft.Windows.Themes.DataGridHeaderBorder") return true;
                                m = m.TryFindParent<DependencyObject>();
                                if (m != null)
                                {
                                    if (m.ToString() == "Microsoft.Windows.Themes.DataGridHeaderBorder") return true;
                                }
                            }
                        }
                    }
                }
                return false;
            }
        }

        #endregion
        #region GridData
        /// <summary>
        /// Each GridLog assignment appends a line, so one call adds up to three lines: the focus
        /// element, then its type, then the column header when it is a DataGridCell. dep is a
        /// caller-chosen label.
        /// </summary>
        public void ShowFocusElement(IInputElement focusedControl, string dep)
        {
            if (focusedControl == null)
            {
                GridLog = "Focus-Element " + dep + " = null";
            }
            else
            {
                GridLog = "Focus-Element " + dep + ": " + focusedControl.ToString();
                FrameworkElement fe;
                if ((fe = focusedControl as FrameworkElement) != null)
                {
                    GridLog = "FrameworkElement: " + fe.ToString() + " " + fe.GetType().Name;
                    if (fe is DataGridCell)
                    {
                        DataGridCell dgc = (DataGridCell)fe;
                        GridLog = "DataGridCell Column Header " + dgc.Column.Header?.ToString();
                    }
                }
            }
        }
        /// <summary>
        /// The setter appends instead of replacing. For example, assigning "a" and then "b" leaves
        /// "a\r\nb\r\n". Nothing here clears it.
        /// </summary>
        public string GridLog
        {
            get { return sLog; }
            set { sLog = sLog + value + "\r\n"; }
        }

        /// <summary>
        /// row is a position in mTable.Rows. With mbInit set and a RowNumber column present, the
        /// row's 1-based number (row + 1) is written next to the ID. Errors are swallowed.
        /// </summary>
        public virtual void SetRowData(int row, int data)
        {
            try
            {
                if (mbInit)
                {
                    mTable.Rows[row][mTable.Columns.Count - 1] = data;
                    if (mTable.Columns.IndexOf("RowNumber") > 0)
                    {
                        SetRowNumber(row, row + 1);
                    }
                }
                else mTable.Rows[row][0] = data;
            }
            catch { }
        }

        /// <summary>
        /// Returns the ID of a row, or 0 when it cannot be parsed or an error occurs. The source of
        /// the row depends on the grid type and mode.
        /// </summary>
        public virtual int GetRowData(int row)
        {
            try
            {
                int r = 0;

                if (mGridTyp == eGridTyp.UmsGrid_Detail)
                {
                    // Detail grids ignore row and return the first entry of SelectedRows.
                    r = SelectedRows[0];
                }
                else
                {
                    try
                    {
                        // Depot2 reads the grid item at the field mRow, not at the row parameter.
                        if (mModus == eModus.Depot2)
                        {
                            int i = mbInit ? mTable.Columns.Count - 1 : 0;
                            string s = ((DataRowView)mGrid.Items[mRow]).Row.ItemArray[i].ToString();
                            int.TryParse(s, out r);
                        }
                        else
                        {
                            if (mGridTyp == eGridTyp.HierarchieGrid)
                            {
                                // DefaultView.ToTable() builds a new table in view order on each
                                // call, so row is a position in the sorted or filtered view.
                                if (mbInit) int.TryParse(mTable.DefaultView.ToTable().Rows[row][mTable.Columns.Count - 1].ToString(), out r);
                                else int.TryParse(mTable.DefaultView.ToTable().Rows[row][0].ToString(), out r);
                            }
                            else
                            {
                                // Other grids index mGrid.Items, the displayed order. If that
                                // throws, the catch below reads the same position from the
                                // DefaultView copy.
                                DataRowView d = (DataRowView)mGrid.Items[row];

                                if (d != null)
                                {
                                    if (mbInit) int.TryParse(d.Row.ItemArray[mTable.Columns.Count - 1].ToString(), out r);
                                    else int.TryParse(d.Row.ItemArray[0].ToString(), out r);
                                }
                                else
                                {
                                    if (mbInit) int.TryParse(mTable.DefaultView.ToTable().Rows[row][mTable.Columns.Count - 1].ToString(), out r);
                                    else int.TryParse(mTable.DefaultView.ToTable().Rows[row][0].ToString(), out r);
                                }
                            }
                        }
                    }
                    catch
                    {
                        if (mbInit) int.TryParse(mTable.DefaultView.ToTable().Rows[row][mTable.Columns.Count - 1].ToString(), out r);
                        else int.TryParse(mTable.DefaultView.ToTable().Rows[row][0].ToString(), out r);
                    }
                }
                return r;
            }
            catch
            {
                return 0;
            }
        }
        /// <summary>
        /// The scan goes through mGrid.Items and needs every item to be a DataRowView, with no try
        /// block. mRow is reset to 0 as a side effect.
        /// </summary>
        public int GetRowNumberForRowData(int ID)
        {
            int r = 0;
            mRow = 0;
            int i = mbInit ? mTable.Columns.Count - 1 : 0;
            foreach (DataRowView drv in mGrid.Items)
            {
                if (int.TryParse(drv.Row.ItemArray[i].ToString(), out r))
                {
                    if (r == ID)
                    {
                        // For Depot2 the column just left of the ID column (the RowNumber column)
                        // is read and made zero-based; for example, a stored 3 returns 2. In other
                        // modes r still holds the matched ID when it is returned.
                        if (mModus == eModus.Depot2)
                        {
                            if (int.TryParse(drv.Row.ItemArray[i - 1].ToString(), out r)) r--;
                        }
                        break;
                    }
                }
            }
            return r;
        }

        public int GetRowDataForRowNumber(int row)
        {
            try
            {
                int r = 0;
                int i = mbInit ? mTable.Columns.Count - 1 : 0;
                int j = mTable.Columns.Count - 2;
                // row is zero-based and the RowNumber column is 1-based, so for example row 4
                // searches for a stored 5. The scan runs over mTable.Rows in storage order and
                // returns that row's ID, or 0 when none matches.
                row++;
                int id = 0;
                for (int k = 0; k < mTable.DefaultView.ToTable().Rows.Count; k++)
                {
                    if (int.TryParse(mTable.Rows[k][j].ToString(), out id))
                        if (id == row)
                        {
                            int.TryParse(mTable.Rows[k][i].ToString(), out r);
                            return r;
                        }
                }
            }
            catch { }
            return 0;
        }

        /// <summary>
        /// Always appends, even when the ID already exists. Later lookups will still return the
        /// earlier entry.
        /// </summary>
        public void SetRowDataAsObject(int id, object data)
        {
            try
            {
                lstRowData.Add(new clsRowData(id, data));
            }
            catch { }
        }
        /// <summary>
        /// Changes only the first entry with this ID. An ID that is not present is not added.
        /// </summary>
        public void UpdateRowDataAsObject(int id, object data)
        {
            try
            {
                for (int i = 0; i < lstRowData.Count; i++)
                {
                    if (lstRowData[i].ID == id)
                    {
                        lstRowData[i].Data = data;
                        break;
                    }
                }
            }
            catch { }
        }

        public object GetRowDataAsObject(int id)
        {
            try
            {
                for (int i = 0; i < lstRowData.Count; i++)
                {
                    if (lstRowData[i].ID == id)
                    {
                        return lstRowData[i].Data;
                    }
                }
            }
            catch { }
            return null;
        }
        /// <summary>
        /// Only string data is passed to MibelixProcs.BetragWert. The result is 0 when the ID is
        /// absent or an exception occurs.
        /// </summary>
        public double GetRowDataAsDouble(int id)
        {
            try
            {
                for (int i = 0; i < lstRowData.Count; i++)
                {
                    if (lstRowData[i].ID == id)
                    {
                        return MibelixProcs.BetragWert(lstRowData[i].Data as string);
                    }
                }
            }
            catch { }
            return 0;
        }
        /// <summary>
        /// Returns "" when the ID is absent, but null when the stored data is not a string.
        /// </summary>
        public string GetRowDataAsString(int id)
        {
            try
            {
                for (int i = 0; i < lstRowData.Count; i++)
                {
                    if (lstRowData[i].ID == id)
                    {
                        return lstRowData[i].Data as string;
                    }
                }
            }
            catch { }
            return "";
        }
        /// <summary>
        /// Writes into the column before the last (the RowNumber column) of mTable.Rows[row], in
        /// storage order.
        /// </summary>
        public virtual void SetRowNumber(int row, int data)
        {
            try
            {
                mTable.Rows[row][mTable.Columns.Count - 2] = data;
            }
            catch { }
        }

        /// <summary>
        /// Reads from a DefaultView copy, so row is a view position here, while SetRowNumber takes
        /// a storage position. The result is 0 on failure.
        /// </summary>
        public virtual int GetRowNumber(int row)
        {
            try
            {
                int r = 0;
                int.TryParse(mTable.DefaultView.ToTable().Rows[row][mTable.Columns.Count - 2].ToString(), out r);
                return r;
            }
            catch
            {
                return 0;
            }
        }
        #endregion

        #region Selected Cell
        #endregion


        #endregion
    }
}
