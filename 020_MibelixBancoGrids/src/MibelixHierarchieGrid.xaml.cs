/*
 * Shows hierarchical rows (parents with expandable children and outline levels) in a WPF DataGrid,
 * for transaction and statement lists, evaluation tables and category trees. Each Init overload
 * resets the shared state (mTable, lColumns, mKey, mModus, Global.gModus), gets column definitions
 * from LoadColumns or builds them from a DataTable, passes them to SetColumns, and fills mTable
 * through FillGrid, FillGridDetails or FillGridKats, which end in SetItemSource. When the row
 * containers exist, ItemContainerChange formats rows, expands the tree, raises GridLoaded,
 * reapplies the stored sort and unsubscribes itself. aGrid_Sorting replaces mGridDef.Source with a
 * re-sorted RowDef list and rebinds the DataContext. Mouse, keyboard and drag handlers turn user
 * input into GridClicked, GridChecked, GridHotKey and AfterDragDrop events.
 */
using Mibelix.Banco.Auswertung;
using Mibelix.Banco.Controls;
using Mibelix.Banco.Option;
using Mibelix.Banco.Parser;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Serialize;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Mibelix.Banco.Grids
{
	/// <summary>
	/// Interaktionslogik für MibelixHierarchieGrid.xaml
	/// </summary>
	public partial class MibelixHierarchieGrid : MibelixGridBase
	{
		private const double AUTO_SCROLL_PREVENTION_MILLISECONDS = 200;

		/// <summary>
		/// Table handed to the DataTable-based Init overloads; the fill methods read their values
		/// from mAuswData.
		/// </summary>
		private DataTable mDT;
		/// <summary>
		/// Brush used for highlighted rows in FormatGrid, ItemContainerChange and the evaluation
		/// cell styles; Init() sets it from Global.grdCustom.Tabellenkopf and BackgroundColor can
		/// replace it.
		/// </summary>
		private SolidColorBrush scb;
		/// <summary>
		/// Source of evaluation rows. In FillGrid, FillGridDetails and FormatGrid, cData row i goes
		/// to grid row i - 1, so cData row 0 never becomes a grid row.
		/// </summary>
		private AuswData mAuswData;

		/// <summary>
		/// Drag and drop handler: the dragged row and its ID come first, the drop target row and
		/// its ID second.
		/// </summary>
		public delegate void DataGridDragDropHandler(int RowDrag, int RowDrop, int IDDrag, int IDDrop);
		public delegate void GridCheckBoxEventHandler(int row, int col, int ID, bool isChecked);
		public delegate void GridClickEventHandler(int Row, int ID);
		public delegate void GridDoubleClickEventHandler(int Row, int ID);
		public delegate void GridHotKeyEventHandler(string Key);
		public delegate void GridLoadedEventHandler();
		public delegate void PopupClickEvent(string key);
		public delegate void PopupDel(string key, MibelixContextMenu.PopupClickEvent clickEvent);

		/// <summary>
		/// Click events pass the row and, in most modes, the row ID; in evaluation mode GridClicked
		/// passes the clicked column's DisplayIndex instead of an ID.
		/// </summary>
		public event GridClickEventHandler GridClicked;
		public event GridDoubleClickEventHandler GridDblClicked;
		public event GridLoadedEventHandler GridLoaded;
		public event GridCheckBoxEventHandler GridChecked;
		public event PopupDel Popup;
		public event PopupClickEvent PopupClick;
		public event GridHotKeyEventHandler GridHotKey;
		public event DataGridDragDropHandler AfterDragDrop;

		/// <summary>
		/// Row number and ID of the drag source. Both are -1 until a drag starts, and aGrid_Drop
		/// ignores drops while mDDRow is negative.
		/// </summary>
		int mDDRow = -1;
		int mDDID = -1;

		private bool bReadOnly = false;
		private bool mbDetails = false;
		/// <summary>
		/// mKatRow is the next mTable row that FillGridKats and AddChildren write; the mKatCol
		/// fields hold column indices looked up by header name.
		/// </summary>
		private int mKatRow = 0;
		private int mKatColName = 0;
		private int mKatColEin = 0;
		private int mKatColUrsprung = 0;
		private int mKatColZuletzt = 0;
		private int mKatColAktiv = 0;
		private bool mbKategorien = false;
		/// <summary>
		/// Counts the rows with an outline level above 0 during the last fill.
		/// </summary>
		private int _children = 0;
		/// <summary>
		/// When false, ItemContainerChange skips re-sorting. It is cleared while the selection is
		/// restored, so that the container regeneration this causes does not sort again.
		/// </summary>
		private bool _initContainerSort = true;
		/// <summary>
		/// Last selected RowDef, updated on selection change and on right click;
		/// ItemContainerChange restores Row only when this is set.
		/// </summary>
		private RowDef rdSortSel = null;
		/// <summary>
		/// mbKatEinAus turns on the income/expense filter in FillGridKats, and mbKatEin chooses
		/// which side it keeps. bOhneKat allows the two extra "ohne Kat." rows.
		/// </summary>
		private bool mbKatEinAus = false;
		private bool mbKatEin = false;
		private bool bOhneKat = true;
		/// <summary>
		/// Lets aGrid_LoadingRow color the last budget row once; every Init overload that resets it
		/// allows that to happen again.
		/// </summary>
		private bool IsBudgetRowColorChanged = false;
		/// <summary>
		/// Set in the Loaded handler; before that, size changes do not resize columns.
		/// </summary>
		private bool mbLoaded = false;
		/// <summary>
		/// The first sort does not carry the current selection over to the re-sorted list.
		/// </summary>
		private bool mbFirstSort = true;

		/// <summary>
		/// Parallel lists: the position of a header name in lstColumnName selects the Cells index
		/// in lstColumnIndex. For example "Betrag" is at position 4 and gives cell 6, "Jahr" at 6
		/// gives cell 1 and "Auszug" at 7 gives cell 2.
		/// </summary>
		private List<string> lstColumnName = new List<string>(new string[] { "Datum", "Kategorie", "Name", "Verwendungszweck", "Betrag", "Saldo", "Jahr", "Auszug", "Erstellart", "Quittung", "Verfügbar", "Datei", "Betreff" });
		private List<int> lstColumnIndex = new List<int>(new int[] { 2, 3, 4, 5, 6, 7, 1, 2, 3, 4, 5, 6, 1 });
		/// <summary>
		/// Invoice header-to-cell map for SortRowDef, e.g. "Betrag" at position 6 gives cell 8 and
		/// "Skonto %" at 9 gives cell 11.
		/// </summary>
		private List<string> lstColumnNameRech = new List<string>(new string[] { "Fällig am", "Empfänger", "BIC", "IBAN", "Verwendungszweck", "Notiz", "Betrag", "Währung", "Auftragsdatum", "Skonto %", "Skontodatum" });
		private List<int> lstColumnIndexRech = new List<int>(new int[] { 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12 });
		/// <summary>
		/// Map used in Rueck_SammelUms mode: "Betrag" at position 6 gives cell 8 and "Saldo" at 7
		/// gives cell 9.
		/// </summary>
		private List<string> lstColumnNameRueck = new List<string>(new string[] { "Buchung", "Wert", "Kategorie", "Name", "Verwendungszweck", "Notiz", "Betrag", "Saldo" });
		private List<int> lstColumnIndexRueck = new List<int>(new int[] { 2, 3, 4, 5, 6, 7, 8, 9 });

		/// <summary>
		/// InitializeComponent has to run first, because Init() reads aGrid and hooks its container
		/// generator.
		/// </summary>
		public MibelixHierarchieGrid()
		{
			InitializeComponent();

			Init();
		}

		/// <summary>
		/// Reading this property, not setting it, sets mbFormatGrid, so the next
		/// ItemContainerChange runs FormatGrid again.
		/// </summary>
		public AuswData AuswertungData
		{
			get {
				mbFormatGrid = true;
				return mAuswData;
			}
			set { mAuswData = value; }
		}
		/// <summary>
		/// Budget mode turns off user sorting, because budget rows keep their computed order.
		/// </summary>
		public Boolean Budget
		{
			get {
				return mbBudget;
			}
			set {
				mbBudget = value;
				CanUserSortColumns = !mbBudget;
			}
		}
		/// <summary>
		/// When true, ItemContainerChange expands the whole tree once the containers exist and then
		/// clears the flag.
		/// </summary>
		public Boolean Expanded
		{
			get { return mbExpandGrid; }
			set { mbExpandGrid = value; }
		}
		public SolidColorBrush BackgroundColor
		{
			get { return scb; }
			set { scb = value; }
		}

		/// <summary>
		/// Adding and removing use equal delegates, so false undoes one earlier subscription;
		/// calling with true twice subscribes twice.
		/// </summary>
		public void SetItemContainerEvent(Boolean bSet)
		{
			if (bSet)
				aGrid.ItemContainerGenerator.StatusChanged += new EventHandler(ItemContainerChange);
			else
				aGrid.ItemContainerGenerator.StatusChanged -= new EventHandler(ItemContainerChange);
		}

		/// <summary>
		/// Sets the budget flag before the mode Init, so SetColumns already sees it when it picks
		/// converters and styles.
		/// </summary>
		public void Init(MibelixGridBase.eModus mod, Boolean bBudget)
		{
			mbBudget = bBudget;
			CanUserSortColumns = false;

			Init(mod);
		}

		/// <summary>
		/// Sets up a list mode: the grid style, the container handler, and reloading of columns
		/// when the mode key changes. It then builds the typed mTable columns and sets the
		/// mode-specific visibility of column 0.
		/// </summary>
		public void Init(MibelixGridBase.eModus mod)
		{
			_initContainerSort = true;
			IsBudgetRowColorChanged = false;
			lstOutlineLevel = new List<int>();
			lstMergedRows = new List<int>();
			lstMergedText = new List<string>();

			// Each Init removes GridPopupClick from PopupClick before adding it, so the handler
			// stays subscribed only once.
			PopupClick -= new PopupClickEvent(GridPopupClick);
			PopupClick += new PopupClickEvent(GridPopupClick);

			if (mod == MibelixGridBase.eModus.Rechnungen) {
				Style s = TryFindResource("MibelixRechnungenGridStyle") as Style;
				aGrid.Style = s;
				aGrid.CanUserReorderColumns = true;
			}

			// Has to run before Global.gModus is overwritten below; true only when Start_Umsatz is
			// opened again while it is already the global mode.
			if (mod == MibelixGridBase.eModus.Start_Umsatz)
				mSameModus = (Global.gModus == mod);
			else
				mSameModus = false;

			mbInit = true;
			mModus = mod;
			Global.gModus = mod;
			mTable = new DataTable();
			lstBoldRows = new List<int>();
			lstOutlineLevel = new List<int>();

			if ((mod == MibelixGridBase.eModus.Budgetplanung) || (mod == MibelixGridBase.eModus.Kontoauszug) || (mod == MibelixGridBase.eModus.Start_Umsatz))
				aGrid.ItemContainerGenerator.StatusChanged += new EventHandler(ItemContainerChange);
			if (mod == MibelixGridBase.eModus.Kontoauszug)
				aGrid.SelectionMode = DataGridSelectionMode.Extended;

			// In Start_Umsatz every row container is created up front; the other modes keep row
			// virtualization.
			aGrid.EnableRowVirtualization = ((mod == MibelixGridBase.eModus.Start_Umsatz) ? false : true);
			mbItemContainerhandler = true;
			mGrid = aGrid;
			mGridTyp = MibelixGridBase.eGridTyp.HierarchieGrid;

			SetGridLookAndFeel();
			aGrid.DataContext = SetColors();

			// Columns are rebuilt only when the key changes. Kontoauszug stores its key as
			// "Kontoauszug2" and compares with IndexOf, so a previous key "Kontoauszug2" gives
			// IndexOf 0 and the existing columns are reused.
			Boolean bLoadColumns = (mKey != mod.ToString());
			if (mod == MibelixGridBase.eModus.Kontoauszug) {
				aGrid.ItemsSource = null;
				bLoadColumns = (mKey.IndexOf(mod.ToString()) == 0) ? false : true;
				mKey = MibelixGridBase.eModus.Kontoauszug.ToString() + "2";
			}
			else
				mKey = mod.ToString();
			mTop = 0;
			mLeft = 0;

			if (mRS != null)
				mRS.Close();
			// Without a stored column definition Init stops here, and mTable keeps no columns.
			if (bLoadColumns) {
				GridTable colgt = LoadColumns();
				if (colgt != null) {
					SetColumns(colgt);
				}
				else return;

				AddRowDataColumn(false);
			}

			// Numeric headers get decimal columns in mTable and the rest get string columns. When
			// columns were not reloaded, lColumns is still the list from the previous Init.
			foreach (GridColumn gc in lColumns) {
				switch (gc.Name) {
					case "Auszug":
					case "Jahr":
					case "Betrag":
					case "Saldo":
					case "Soll":
					case "haben":
					case "Skonto %":
						mTable.Columns.Add(gc.Name, typeof(decimal));
						break;
					default:
						mTable.Columns.Add(gc.Name, typeof(string));
						break;
				}
			}

			// Prevents a second RowData entry when the reused lColumns already ends with one; in
			// that case the loop above already added it to mTable.
			Boolean bAdd = true;
			foreach (GridColumn gc in lColumns) {
				if (gc.Name == "RowData") {
					bAdd = false;
					break;
				}
			}
			if (bAdd) {
				mTable.Columns.Add("RowData", typeof(string));

				GridColumn gc = new GridColumn();
				gc.Name = "RowData";
				lColumns.Add(gc);
			}

			// Headers are hidden only in Details mode.
			ShowHeader = !(mod == MibelixGridBase.eModus.Details);
			aGrid.SelectionUnit = DataGridSelectionUnit.FullRow;

			// Start_Umsatz hides the image column, asks ItemContainerChange to expand everything,
			// and starts with an empty Global.gCellImages.
			if (mod == MibelixGridBase.eModus.Start_Umsatz) {
				imgImageCol.Visibility = Visibility.Hidden;
				mbExpandGrid = true;
				Global.gCellImages = new List<String>();
			}

			// Statement view collapses column 0 to width 0, so the hierarchy column takes no
			// space.
			if (mod == MibelixGridBase.eModus.Kontoauszug) {
				imgImageCol.Visibility = Visibility.Hidden;
				aGrid.Columns[0].MinWidth = 0;
				aGrid.Columns[0].Width = 0;
				aGrid.Columns[0].Visibility = Visibility.Collapsed;
			}

			//ersetzt den Blauton (AliceBlue) der ausgewählten Zeile durch hellgrau 
			this.Resources[SystemColors.HighlightBrushKey] = Global.grdCustom.ZeileMarkiert;
			this.Resources[SystemColors.InactiveSelectionHighlightBrushKey] = Global.grdCustom.ZeileMarkiert;
		}

		/// <summary>
		/// Builds an evaluation grid whose columns come from dt's column names. The fill reads
		/// mAuswData, so AuswertungData must be assigned first; otherwise the fill throws inside
		/// its try block and the grid stays empty.
		/// </summary>
		public void Init(DataTable dt, Boolean bDetails = false)
		{
			PopupClick -= new PopupClickEvent(GridPopupClick);
			PopupClick += new PopupClickEvent(GridPopupClick);

			mbFormatGrid = true;
			mbInit = true;
			mTable = new DataTable();
			mDT = dt;
			mbDetails = bDetails;
			mbAuswertung = true;
			IsBudgetRowColorChanged = false;

			mGridTyp = MibelixGridBase.eGridTyp.HierarchieGrid;

			Global.NullAnzeigen = true;

			SetGridLookAndFeel();
			RowVirtualization = true;
			CanUserSortColumns = false;

			lColumns = new List<GridColumn>();

			// Detail layout: the last two columns are centered and 100 wide, date columns are
			// right-aligned and the rest left-aligned, column 0 is 100 wide and the others 80.
			// With 5 columns, columns 3 and 4 are centered at 100 and columns 1 and 2 are 80 wide.
			if (bDetails) {
				for (int l = 0; l < dt.Columns.Count; l++) {
					GridColumn gc = new GridColumn();

					switch (dt.Columns[l].ColumnName) {
						case "Buchung":
							gc.Type = (int)MibelixGridBase.eColTyp.DateTime;
							break;
						case "Betrag":
						case "Summe":
						case "Saldo":
							gc.Type = (int)MibelixGridBase.eColTyp.Decimal;
							break;
						default:
							gc.Type = (int)MibelixGridBase.eColTyp.String;
							break;
					}

					gc.Flag = (int)MibelixGridBase.eColFlags.Visible;
					if (l == dt.Columns.Count - 1) {
						gc.Align = (int)MibelixGridBase.eColAlign.Center;
						gc.Width = 100;
					}
					else if (l == dt.Columns.Count - 2) {
						gc.Align = (int)MibelixGridBase.eColAlign.Center;
						gc.Width = 100;
					}
					else {
						gc.Align = (gc.Type == (int)MibelixGridBase.eColTyp.DateTime) ? (int)MibelixGridBase.eColAlign.Right : (int)MibelixGridBase.eColAlign.Left;
						gc.Width = (l > 0) ? 80 : 100;
					}
					gc.Index = l;
					gc.Name = dt.Columns[l].ColumnName;
					gc.Binding = gc.Name;

					lColumns.Add(gc);
				}
			}
			else {
				// Summary layout: column 0 holds the left-aligned text label and the others are
				// centered decimals; the last and the first column are 100 wide, the rest 80.
				for (int l = 0; l < dt.Columns.Count; l++) {
					GridColumn gc = new GridColumn();

					gc.Flag = (int)MibelixGridBase.eColFlags.Visible;
					if (l > 0) {
						gc.Type = (int)MibelixGridBase.eColTyp.Decimal;
						gc.Align = (int)MibelixGridBase.eColAlign.Center;
					}
					else gc.Align = (int)MibelixGridBase.eColAlign.Left;

					gc.Index = l;
					gc.Name = dt.Columns[l].ColumnName;
					if (l == dt.Columns.Count - 1) {
						gc.Width = 100;
					}
					else {
						gc.Width = (l > 0) ? 80 : 100;
					}
					gc.Binding = gc.Name;

					lColumns.Add(gc);
				}
			}


			// SORT_NONE stops SetColumns from taking over a sort column for this generated
			// definition.
			GridTable gt = new GridTable();
			gt.SortCol = MibelixGridBase.SORT_NONE;
			gt.Columns = lColumns;

			SetColumns(gt);
			AddRowDataColumn(false);

			// In details mode only Betrag is a decimal in mTable; in summary mode both switch
			// branches add string columns.
			if (bDetails) {
				foreach (GridColumn gc in lColumns) {
					switch (gc.Name) {
						case "Betrag":
							mTable.Columns.Add(gc.Name, typeof(Decimal));
							break;
						default:
							mTable.Columns.Add(gc.Name, typeof(string));
							break;
					}
				}
			}
			else {
				foreach (GridColumn gc in lColumns) {
					switch (gc.Index) {
						case 0: mTable.Columns.Add(gc.Name, typeof(string));
							break;
						default:
							mTable.Columns.Add(gc.Name, typeof(string));
							break;
					}
				}
			}

			// RowData is appended after SetColumns, so it never becomes a visible DataGrid column
			// here.
			mTable.Columns.Add("RowData", typeof(string));
			GridColumn gc1 = new GridColumn();
			gc1.Name = "RowData";
			lColumns.Add(gc1);


			// Budget and detail grids select whole rows; summary evaluation grids select single
			// cells.
			if (mbBudget)
				aGrid.SelectionUnit = DataGridSelectionUnit.FullRow;
			else
				aGrid.SelectionUnit = (bDetails) ? DataGridSelectionUnit.FullRow : DataGridSelectionUnit.Cell;
			aGrid.GridLinesVisibility = DataGridGridLinesVisibility.None;

			//ersetzt den Blauton (AliceBlue) der ausgewählten Zeile durch hellgrau 
			this.Resources[SystemColors.HighlightBrushKey] = Global.grdCustom.ZeileMarkiert;
			this.Resources[SystemColors.InactiveSelectionHighlightBrushKey] = Global.grdCustom.ZeileMarkiert;

			if (bDetails)
				FillGridDetails();
			else
				FillGrid();
		}

		/// <summary>
		/// Like the detail evaluation Init, but the column definitions are loaded by mode key
		/// through LoadColumns, and the fill is always FillGridDetails.
		/// </summary>
		public void Init(System.Data.DataTable dt, MibelixGridBase.eModus mod)
		{
			PopupClick -= new PopupClickEvent(GridPopupClick);
			PopupClick += new PopupClickEvent(GridPopupClick);

			mbFormatGrid = true;
			mbInit = true;
			mTable = new DataTable();
			mDT = dt;
			mbDetails = true;
			mbAuswertung = true;
			IsBudgetRowColorChanged = false;

			mGridTyp = MibelixGridBase.eGridTyp.HierarchieGrid;

			Global.NullAnzeigen = true;

			SetGridLookAndFeel();

			mModus = mod;
			Global.gModus = mod;

			mKey = mod.ToString();
			RowVirtualization = true;
			CanUserSortColumns = false;
			// Only the category-transaction evaluation lets the user reorder columns.
			if (mod == MibelixGridBase.eModus.Auswertung_KatUms)
				CanUserReorderColumns = true;

			lColumns = new List<GridColumn>();
			// A missing stored definition ends the call before mTable gets any columns.
			GridTable gt = LoadColumns();
			if (gt != null) {
				SetColumns(gt);
			}
			else return;

			AddRowDataColumn(false);

			// Betrag and Saldo become decimal columns in mTable; all others are strings.
			foreach (GridColumn gc in lColumns) {
				switch (gc.Name) {
					case "Betrag":
					case "Saldo":
						mTable.Columns.Add(gc.Name, typeof(Decimal));
						break;
					default:
						mTable.Columns.Add(gc.Name, typeof(string));
						break;
				}
			}
			mTable.Columns.Add("RowData", typeof(string));
			GridColumn gc1 = new GridColumn();
			gc1.Name = "RowData";
			lColumns.Add(gc1);

			aGrid.SelectionUnit = DataGridSelectionUnit.FullRow;
			aGrid.GridLinesVisibility = DataGridGridLinesVisibility.None;

			//ersetzt den Blauton (AliceBlue) der ausgewählten Zeile durch hellgrau 
			this.Resources[SystemColors.HighlightBrushKey] = Global.grdCustom.ZeileMarkiert;
			this.Resources[SystemColors.InactiveSelectionHighlightBrushKey] = Global.grdCustom.ZeileMarkiert;

			FillGridDetails();
		}

		/// <summary>
		/// Builds the category tree limited to income or expense categories (bEin picks which).
		/// Calling Init() first hooks ItemContainerChange again and resets the brush and expand
		/// flags; "Aktive" and RowData are appended after the loaded columns, and bOhneKat is
		/// cleared so no "ohne Kat." rows are added.
		/// </summary>
		public void InitEinAus(MibelixKategorien kats, MibelixGridBase.eKategorieModus mod, Boolean bEinAus, Boolean bEin)
		{
			Init();
			PopupClick -= new PopupClickEvent(GridPopupClick);
			PopupClick += new PopupClickEvent(GridPopupClick);

			mbInit = true;
			mTable = new DataTable();

			// Columns are rebuilt only when the grid was previously showing something other than
			// categories. Without a stored column definition, the method returns early.
			Boolean bLoadColumns = (mKey != MibelixGridBase.eModus.Kategorien.ToString());
			mKey = MibelixGridBase.eModus.Kategorien.ToString();

			mKatModus = mod;
			mbKategorien = true;
			CanUserSortColumns = false;
			mbKatEinAus = bEinAus;
			mbKatEin = bEin;
			mbExpandGrid = false;

			GridTable gt = LoadColumns();
			if (gt == null)
				return;
			if (bLoadColumns) {
				if (gt != null) {
					SetColumns(gt);
				}
			}

			// mTable gets a string column for every loaded definition, even when SetColumns was
			// skipped.
			foreach (GridColumn gc in gt.Columns) {
				mTable.Columns.Add(gc.Name, typeof(string));
			}

			// "Aktive" goes into both mTable and lColumns, ahead of RowData.
			mTable.Columns.Add("Aktive", typeof(string));
			GridColumn gc1 = new GridColumn();
			gc1.Name = "Aktive";
			lColumns.Add(gc1);

			mTable.Columns.Add("RowData", typeof(string));
			gc1 = new GridColumn();
			gc1.Name = "RowData";
			lColumns.Add(gc1);

			aGrid.RowStyle = (Style)this.FindResource("KatRowStyle");
			if (mod == MibelixGridBase.eKategorieModus.Auswahl)
				aGrid.HeadersVisibility = DataGridHeadersVisibility.None;
			bOhneKat = false;

			FillGridKats(kats);

			aGrid.SelectionUnit = DataGridSelectionUnit.FullRow;
			RowVirtualization = true;
		}

		/// <summary>
		/// Builds the category tree. In Verwaltung mode the expand state of the current rows is
		/// saved first, so the rebuilt tree can restore it by ID. This has to happen before mTable
		/// is replaced and the new item source is set.
		/// </summary>
		public void Init(MibelixKategorien kats, MibelixGridBase.eKategorieModus mod, Boolean Expand = false, Boolean bEinAus = false)
		{
			Init();

			Global.KatIDs = new List<int>();
			Global.KatExpanded = new List<Boolean>();
			Global.gCheckKatExpand = false;
			// Rows that are not in aGrid.Items (children of collapsed parents) are not saved;
			// IsKatExpanded later treats unknown IDs as expanded.
			if (mod == MibelixGridBase.eKategorieModus.Verwaltung) {
				if (aGrid.Items.Count > 0) {
					LoadExpandedKategorien();
					Global.gCheckKatExpand = true;
				}
			}
			PopupClick -= new PopupClickEvent(GridPopupClick);
			PopupClick += new PopupClickEvent(GridPopupClick);

			mbInit = true;
			mTable = new DataTable();

			Boolean bLoadColumns = (mKey != MibelixGridBase.eModus.Kategorien.ToString());
			mKey = MibelixGridBase.eModus.Kategorien.ToString();

			mKatModus = mod;
			mbKategorien = true;
			CanUserSortColumns = false;
			mbKatEinAus = bEinAus;

			GridTable gt = LoadColumns();
			if (gt == null)
				return;
			// When the columns are reused, lColumns is still sorted by Index the same way
			// SetColumns does it, and lColumnsUnsorted keeps the stored order.
			if (bLoadColumns) {
				if (gt != null) {
					SetColumns(gt);
				}
			}
			else {
				lColumns = gt.Columns;
				lColumnsUnsorted = lColumns;
				List<GridColumn> lAkt = lColumns.OrderBy(si => si.Index).ToList<GridColumn>();
				lColumns = lAkt;
			}

			foreach (GridColumn gc in gt.Columns) {
				mTable.Columns.Add(gc.Name, typeof(string));
			}

			// RowData is added only when the loaded definition does not already contain it.
			Boolean bAdd = true;
			foreach (DataColumn dc in mTable.Columns) {
				if (dc.ColumnName == "RowData") {
					bAdd = false;
					break;
				}
			}
			if (bAdd) {
				GridColumn gc1 = new GridColumn();
				mTable.Columns.Add("RowData", typeof(string));
				gc1 = new GridColumn();
				gc1.Name = "RowData";
				lColumns.Add(gc1);
			}

			// After the fill, an expanded start shows the minus image in the column 0 header, so
			// the next click collapses the tree.
			mbExpandGrid = Expand;
			mColExpanded = Expand;

			aGrid.RowStyle = (Style)this.FindResource("KatRowStyle");
			if (mod == MibelixGridBase.eKategorieModus.Auswahl)
				aGrid.HeadersVisibility = DataGridHeadersVisibility.None;
			bOhneKat = true;

			FillGridKats(kats);

			if (mbExpandGrid) {
				BitmapImage bi = new BitmapImage();

				bi.BeginInit();
				bi.UriSource = Global.uriMinus;
				bi.EndInit();
				imgImageCol.Source = bi;
			}

			aGrid.SelectionUnit = DataGridSelectionUnit.FullRow;
			RowVirtualization = true;

		}

		/// <summary>
		/// Setup shared by the constructor and both category inits. Every call subscribes
		/// ItemContainerChange again and resets the expand flags and the selection highlight
		/// brushes.
		/// </summary>
		private void Init()
		{
			_initContainerSort = true;
			scb = (SolidColorBrush)Global.grdCustom.Tabellenkopf;
			lstOutlineLevel = new List<int>();

			mGridTyp = MibelixGridBase.eGridTyp.HierarchieGrid;

			mGrid = aGrid;

			SetGridLookAndFeel();

			aGrid.EnableRowVirtualization = true;
			aGrid.ItemContainerGenerator.StatusChanged += new EventHandler(ItemContainerChange);
			mbItemContainerhandler = true;

			mbExpandGrid = false;
			Global.gbExpandGrid = true;
			IsBudgetRowColorChanged = false;

			//ersetzt den Blauton (AliceBlue) der ausgewählten Zeile durch hellgrau 
			this.Resources[SystemColors.HighlightBrushKey] = Global.grdCustom.ZeileMarkiert;
			this.Resources[SystemColors.InactiveSelectionHighlightBrushKey] = Global.grdCustom.ZeileMarkiert;

			// The grid log goes to the temp path from the settings, with "Grid.log" appended.
			sLogPath = BralaLia.GetSetting(BralaLia.mibelixSettings.TempPath) + "Grid.log";
		}

		public void FilterKategorien(Boolean bEin)
		{
		}
		/// <summary>
		/// Fills Global.KatIDs and Global.KatExpanded as parallel lists; rows without children are
		/// stored as not expanded.
		/// </summary>
		private void LoadExpandedKategorien()
		{
			int c = aGrid.Items.Count;
			foreach (RowDef rd in aGrid.Items) {
				Global.KatIDs.Add(rd.ID);

				if (rd.Children.Count > 0) {
					Global.KatExpanded.Add((Boolean)rd.IsExpanded);
				}
				else {
					Global.KatExpanded.Add(false);
				}
			}
		}

		/// <summary>
		/// Passes the key to the Popup subscribers with MibelixGrid_PopupClick as the menu's
		/// callback, then opens the control's ContextMenu if one is set. Because this method is
		/// itself subscribed to PopupClick, a key raised through MibelixGrid_PopupClick also comes
		/// back here.
		/// </summary>
		private void GridPopupClick(string Key)
		{
			if (Popup != null) {
				Popup(Key,new MibelixContextMenu.PopupClickEvent(MibelixGrid_PopupClick));
				ContextMenu cm = this.ContextMenu;

				if (cm != null) {
					cm.IsOpen = true;
				}
			}
		}

		private void MibelixGrid_PopupClick(string key)
		{
			if (PopupClick != null)
				PopupClick(key);
		}

		static private void OnRequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
		{
			// Suppress scrolling.
			e.Handled = true;
		}

		/// <summary>
		/// Runs on every generator status change but acts only at ContainersGenerated. In each
		/// branch of that case it unsubscribes itself, so its work runs once per subscription;
		/// exceptions are swallowed.
		/// </summary>
		void ItemContainerChange(object sender, EventArgs e)
		{
			try {
				if (aGrid.ItemContainerGenerator.Status ==
					  GeneratorStatus.ContainersGenerated) {
					if (mbFormatGrid)
						FormatGrid();

					if (mbKategorien && (aGrid.SelectedItem != null))
						aGrid.ScrollIntoView(aGrid.SelectedItem);

					// Forces mColExpanded to false so that Expand toggles it to true and opens the
					// whole tree; Verwaltung mode skips this because FillGridKats already sets the
					// expand state.
					if (mbExpandGrid) {
						if (mKatModus != MibelixGridBase.eKategorieModus.Verwaltung) {
							StackPanel sp = (StackPanel)aGrid.Columns[0].Header;
							mColExpanded = false;
							if (sp != null) {
								Expand(sp);
								mbExpandGrid = false;
							}
							if (mKey == MibelixGridBase.eModus.Start_Umsatz.ToString()) {
								Global.gbExpandGrid = false;
							}
						}
					}

					if (mbItemContainerhandler) {
						if (GridLoaded != null) {
							GridLoaded();
						}
					}

					// The modes outside this list (evaluation, categories and others) color the
					// last three rows when in evaluation mode, e.g. rows 9, 8 and 7 for 10 items,
					// and then unsubscribe.
					if (!((mKey == MibelixGridBase.eModus.Start_Umsatz.ToString()) ||
						(mKey.IndexOf(MibelixGridBase.eModus.Kontoauszug.ToString()) >= 0) ||
						mModus == MibelixGridBase.eModus.NeueUmsätze ||
						mModus == MibelixGridBase.eModus.Planung_Umsatz ||
						mModus == MibelixGridBase.eModus.Rechnungen)) {
						if (mbAuswertung) {
							SetRowBackgroundColor(aGrid.Items.Count - 1, scb, true, false);
							SetRowBackgroundColor(aGrid.Items.Count - 2, scb, true, false);
							SetRowBackgroundColor(aGrid.Items.Count - 3, scb, true, false);
						}
						aGrid.ItemContainerGenerator.StatusChanged -= ItemContainerChange;
					}
					else {
						// The list modes reapply the remembered sort column mCol and then restore
						// the selection.
						if (mCol != null) {
							if (!_initContainerSort)
								return;

							// True for Start_Umsatz, NeueUmsätze, Planung_Umsatz and Rechnungen.
							// The direction is inverted before the call because aGrid_Sorting
							// inverts it again: an Ascending column is set to Descending, which
							// gives mbColSortAsc false, and the toggle there makes it true, so the
							// list is sorted ascending again.
							if (!(mModus != MibelixGridBase.eModus.Start_Umsatz &&
								mModus != MibelixGridBase.eModus.NeueUmsätze &&
								mModus != MibelixGridBase.eModus.Planung_Umsatz)
								||
								mModus == MibelixGridBase.eModus.Rechnungen) {
								DataGridTextColumn dgc = new DataGridTextColumn();
								dgc.SortDirection = mCol.SortDirection;
								DataGridSortingEventArgs ea = new DataGridSortingEventArgs(mCol);
								ea.Column.SortDirection = (dgc.SortDirection == ListSortDirection.Ascending) ? ListSortDirection.Descending : ListSortDirection.Ascending;
								aGrid_Sorting(null, ea);
							}
							// The handler is detached before scrolling, so the container
							// regeneration caused by scrolling and selecting does not run this
							// block again; a failed scroll on an empty list is ignored.
							if (mRow > -1) {

								// Unterdrückt erneute Sortierung nach Füllen der Grid-Tabelle
								_initContainerSort = false;

								aGrid.ItemContainerGenerator.StatusChanged -= ItemContainerChange;
								try {
									mGrid.ScrollIntoView(mGrid.Items[0]);
								}
								catch {
								}
								if (aGrid.Items.Count > 0) {
									if (rdSortSel != null) {
										Row = mRow;
									}
								}
								_initContainerSort = true;
							}
						}
						aGrid.ItemContainerGenerator.StatusChanged -= ItemContainerChange;
					}
				}
			}
			catch {
			}
		}

		/// <summary>
		/// Colors rows by the RowKey of cData: row i with -5 gets SetRowBackgroundColor(i - 1, …,
		/// false, false), and rows with -4 or -2 get (true, true). It runs once each time
		/// mbFormatGrid is set and does nothing without mAuswData.
		/// </summary>
		private void FormatGrid()
		{
			if (mAuswData == null)
				return;

			if (!mbFormatGrid)
				return;

			// Outside evaluation mode, row virtualization is turned off before the rows are
			// colored.
			if (!mbAuswertung)
				aGrid.EnableRowVirtualization = false;

			AuswDataTable cData = mAuswData.cData;
			int rows = cData.Rows.Count;
			AuswDataRow r;

			for (int i = 1; i < rows; i++) {
				r = cData.Rows[i];
				if (r.RowKey == -5) {
					SetRowBackgroundColor(i - 1, scb, false, false);
				}
				else if (r.RowKey == -4) {
					SetRowBackgroundColor(i - 1, scb, true, true);
				}
				else if (r.RowKey == -2) {
					SetRowBackgroundColor(i - 1, scb, true, true);
				}
			}

			mbFormatGrid = false;
		}

		/// <summary>
		/// Remembers the selected row for sorting, toggles the checkbox column, and raises
		/// GridClicked for invoices and for category administration.
		/// </summary>
		private void aGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (aGrid.SelectedItem != null)
				rdSortSel = aGrid.SelectedItem as RowDef;
			if (mCBCol > -1) {
				DoCheckBoxEvent();
				e.Handled = false;
			}

			// For invoices, GridClicked fires only when the selected row's ID is nonzero and
			// appears in the displayed rows, and it passes 0 as the ID.
			if (mModus == MibelixGridBase.eModus.Rechnungen) {
				RowDef rd = aGrid.SelectedItem as RowDef;
				if (rd != null) {
					foreach (RowDef rdc in mGridDef.Display) {
						if (rd.ID == rdc.ID) {
							if (rdc.ID != 0) {
								if (GridClicked != null) {
									GridClicked(mRow, 0);
								}
								break;
							}
						}
					}
				}
			}
			else if (mbKategorien && (mKatModus == MibelixGridBase.eKategorieModus.Verwaltung)) {
				RowDef rd = aGrid.SelectedItem as RowDef;
				if (rd == null)
					return;

				// During a drag the drag source stays fixed; otherwise every selection becomes the
				// new possible drag source.
				if (!mIsDragged) {
					mDDRow = rd.RowNumber;
					mDDID = rd.ID;
				}
				//Aufruf, wenn Zeile selektiert wird
				if (GridClicked != null) {
					GridClicked(rd.RowNumber, rd.ID);
				}
			}
		}

		private void chkImage_Click_1(object sender, RoutedEventArgs e)
		{
		}

		private void aGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			DataGridColumn dgc = aGrid.CurrentCell.Column;
		}

		/// <summary>
		/// Translates a left click into GridClicked by mode. Clicks that IsRowHierarchie does not
		/// accept are ignored, and any exception is swallowed, so nothing is raised.
		/// </summary>
		private void aGrid_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			try {
				if (!IsRowHierarchie(sender, e.OriginalSource as DependencyObject))
					return;

				// Merged group rows never toggle the checkbox.
				if (IsCheckBoxColumn() && !bMergedRow) {
					DoCheckBoxEvent();
					e.Handled = false;
				}

				DataGridColumn dgc = aGrid.CurrentCell.Column;

				// Evaluation mode reports the clicked column's DisplayIndex in place of an ID.
				// Category grids ignore clicks in column 0, which is the expander column, and
				// invoices skip merged rows.
				if (GridClicked != null) {
					//Aufruf, wenn Zeile mit einfachem Klick selektiert wird
					if (mbAuswertung) {
						if (dgc != null)
							GridClicked(mRow, dgc.DisplayIndex);
					}
					else if (mbKategorien && dgc.DisplayIndex != 0) {
						if (GridClicked != null) {
							GridClicked(mRow, mID);
							e.Handled = true;
						}
					}
					else if (mKey == MibelixGridBase.eModus.Rechnungen.ToString()) {
						if (!bMergedRow)
							GridClicked(mRow, mID);
					}
					else if (!mbKategorien) {
						GridClicked(mRow, mID);
					}
				}
			}
			catch {

			}
		}

		/// <summary>
		/// A right click on the header opens the column menu. On a row it selects that row only
		/// when fewer than two rows are selected, so a multi-selection survives for the context
		/// menu; the popup then gets an empty key.
		/// </summary>
		private void aGrid_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (IsGridHeaderClicked(e)) {
				ShowPopupColumns();
				return;
			}
			if (mIsColumnContextMenuOpen)
				mIsColumnContextMenuOpen = false;

			DataGridRow row = ItemsControl.ContainerFromElement((DataGrid)sender, e.OriginalSource as DependencyObject) as DataGridRow;
			if (row == null)
				return;

			if (aGrid.SelectedItems.Count < 2) {
				if (aGrid.SelectionUnit == DataGridSelectionUnit.FullRow) {
					aGrid.SelectedItem = row.Item;
					IsRowHierarchie(sender, e.OriginalSource as DependencyObject);
					aGrid.ScrollIntoView(aGrid.SelectedItem);
				}
			}
			rdSortSel = aGrid.SelectedItem as RowDef;

			if (Popup != null) {
				Popup("",new MibelixContextMenu.PopupClickEvent(MibelixGrid_PopupClick));
			}
		}

		/// <summary>
		/// Replaces the DataGrid's own sorting. It inverts the direction shown on the column (no
		/// direction gives ascending, ascending gives descending), sorts the RowDef list, rebinds
		/// the grid and marks the event handled.
		/// </summary>
		private void aGrid_Sorting(object sender, DataGridSortingEventArgs e)
		{

			// A row height below 5 stops sorting entirely.
			if (aGrid.RowHeight < 5)
				return;

			// Columns with an empty header are marked handled, so they do not sort.
			if (String.IsNullOrEmpty(e.Column.Header.ToString()))
				e.Handled = true;
			else {
				RowDef rd = mbFirstSort ? null : aGrid.SelectedItem as RowDef;
				mbFirstSort = false;

				msColSort = e.Column.Header.ToString();
				if (e.Column.SortDirection.HasValue)
					mbColSortAsc = (e.Column.SortDirection.Value == ListSortDirection.Ascending);
				else
					mbColSortAsc = true;

				mCol = e.Column;

				// Kontenverwaltung leaves the event unhandled, so the DataGrid's own sort applies.
				if (mKey == MibelixGridBase.eModus.Kontenverwaltung.ToString()) {
					e.Handled = false;
					return;
				}

				GridDef gridDef = mGridDef;
				// Merged grids keep their group order (MergeIndex) and sort only the children
				// inside each group.
				if (gridDef.isMerged || (lstMergedRows.Count > 0)) {
					if (e.Column.SortDirection.HasValue)
						mbColSortAsc = !mbColSortAsc;
					else mbColSortAsc = true;

					mCol = e.Column;

					ObservableCollection<RowDef> lFlat = new ObservableCollection<RowDef>();
					List<RowDef> lAkt = null;

					lAkt = gridDef.Source.OrderBy(si => si.MergeIndex).ToList<RowDef>();
					lAkt = SortRowDef(lAkt);
					if (lAkt != null) {
						foreach (RowDef rd1 in lAkt) {
							lFlat.Add(rd1);
						}
						mGridDef.Source = lFlat;
						// Setting DataContext to null first forces the bindings to pick up the new
						// Source, since the same GridDef object is assigned again.
						mGrid.DataContext = null;
						mGrid.DataContext = mGridDef;

						if (mModus == MibelixGridBase.eModus.Kontoauszug)
							RefreshHGrid();

						e.Column.SortDirection = (mbColSortAsc) ? ListSortDirection.Ascending : ListSortDirection.Descending;

						e.Handled = true;
					}
					else
						e.Handled = false;
				}
				else {
					ObservableCollection<RowDef> lFlat = new ObservableCollection<RowDef>();
					List<RowDef> lAkt = null;

					if (e.Column.SortDirection.HasValue)
						mbColSortAsc = !mbColSortAsc;
					else mbColSortAsc = true;

					lAkt = mGridDef.Source.ToList<RowDef>();

					// Start_Umsatz sorts by fixed cell indices, and Betrag and Saldo are parsed as
					// decimals. Any other header returns with the event unhandled, which leaves
					// the DataGrid's default sort in place.
					if (mModus == MibelixGridBase.eModus.Start_Umsatz) {
						switch (msColSort) {
							case "Datum":
								if (mbColSortAsc)
									lAkt = lAkt.OrderBy(si => si.Cells[2].cell).ToList<RowDef>();
								else
									lAkt = lAkt.OrderByDescending(si => si.Cells[2].cell).ToList<RowDef>();
								break;
							case "Kategorie":
								if (mbColSortAsc)
									lAkt = lAkt.OrderBy(si => si.Cells[3].cell).ToList<RowDef>();
								else
									lAkt = lAkt.OrderByDescending(si => si.Cells[3].cell).ToList<RowDef>();
								break;
							case "Name":
								if (mbColSortAsc)
									lAkt = lAkt.OrderBy(si => si.Cells[4].cell).ToList<RowDef>();
								else
									lAkt = lAkt.OrderByDescending(si => si.Cells[4].cell).ToList<RowDef>();
								break;
							case "Verwendungszweck":
								if (mbColSortAsc)
									lAkt = lAkt.OrderBy(si => si.Cells[5].cell).ToList<RowDef>();
								else
									lAkt = lAkt.OrderByDescending(si => si.Cells[5].cell).ToList<RowDef>();
								break;
							case "Betrag":
								if (mbColSortAsc)
									lAkt = lAkt.OrderBy(si => decimal.Parse(si.Cells[6].cell)).ToList<RowDef>();
								else
									lAkt = lAkt.OrderByDescending(si => decimal.Parse(si.Cells[6].cell)).ToList<RowDef>();
								break;
							case "Saldo":
								if (mbColSortAsc)
									lAkt = lAkt.OrderBy(si => decimal.Parse(si.Cells[7].cell)).ToList<RowDef>();
								else
									lAkt = lAkt.OrderByDescending(si => decimal.Parse(si.Cells[7].cell)).ToList<RowDef>();
								break;
							default:
								return;
						}
					}
					else {
						lAkt = SortRowDef(lAkt, false);
					}
					if (lAkt != null) {
						foreach (RowDef rd1 in lAkt) {
							lFlat.Add(rd1);
						}
						mGridDef.Source = lFlat;
						mGrid.DataContext = null;
						mGrid.DataContext = mGridDef;

						if (mModus == MibelixGridBase.eModus.Kontoauszug)
							RefreshHGrid();

						e.Column.SortDirection = (mbColSortAsc) ? ListSortDirection.Ascending : ListSortDirection.Descending;

						if (rd != null) {
							aGrid.SelectedItem = rd;
						}
						else if (aGrid.SelectedItem == null) {
							if (aGrid.Items.Count > 0)
								aGrid.SelectedItem = aGrid.Items[0];
						}
						else {
							aGrid.SelectedItem = aGrid.SelectedItems[0];
						}
						e.Handled = true;
					}
					else
						e.Handled = false;
				}
				// Only Buchung and Datum sorts are written back to mGridTable.
				if ((msColSort == "Buchung")
					|| (msColSort == "Datum")) {
					mGridTable.SortDirection = (mbColSortAsc) ? MibelixGridBase.SORT_ASC : MibelixGridBase.SORT_DSC;
					mGridTable.SortCol = msColSort;
				}
			}
		}

		/// <summary>
		/// Maps the sort header to a Cells index through the list pair for the current mode; an
		/// unknown header returns the input unchanged. With bChildren false the list itself is
		/// sorted. Otherwise the top-level order is kept and each parent's direct Children are
		/// sorted and assigned back.
		/// </summary>
		private List<RowDef> SortRowDef(List<RowDef> rdList, Boolean bChildren = true)
		{
			List<RowDef> rd = rdList;
			List<RowDef> rdChild = new List<RowDef>();
			int iIndex = 0;
			bool bNumber = true;

			// Invoice mode: out of range indices leave the list unsorted.
			if (mModus == MibelixGridBase.eModus.Rechnungen) {
				iIndex = lstColumnNameRech.IndexOf(msColSort);
				if (iIndex < 0)
					return rdList;

				iIndex = lstColumnIndexRech[iIndex];
				// Indices 8 and 11 are the numeric invoice columns and are sorted numerically. All
				// others are sorted as text.
				bNumber = ((iIndex == 8) || (iIndex == 11)); //Betrag || Skonto %
				if (iIndex < 0 || iIndex > 11)
					return rdList;
			}
			else if (mModus == MibelixGridBase.eModus.Rueck_SammelUms) {
				iIndex = lstColumnNameRueck.IndexOf(msColSort);
				if (iIndex < 0)
					return rdList;

				iIndex = lstColumnIndexRueck[iIndex];
				bNumber = ((iIndex == 8) || (iIndex == 9)); //Betrag || Saldo
				if (iIndex < 2 || iIndex > 9)
					return rdList;
			}
			else {
				iIndex = lstColumnName.IndexOf(msColSort);
				if (iIndex < 0)
					return rdList;

				iIndex = lstColumnIndex[iIndex];
				bNumber = ((msColSort == "Betrag") || (msColSort == "Saldo"));
				if (iIndex < 0 || iIndex > 7)
					return rdList;
			}

			// Flat sort: "Jahr" sorts by cells 1 then 2, and "Auszug" by cells 2 then 1, so equal
			// values fall back to the neighbouring column.
			if (!bChildren) {

				if (msColSort == "Jahr") {
					if (mbColSortAsc)
						rdChild = rd.OrderBy(si => decimal.Parse(si.Cells[iIndex].cell)).ThenBy(si => decimal.Parse(si.Cells[iIndex + 1].cell)).ToList<RowDef>();
					else
						rdChild = rd.OrderByDescending(si => decimal.Parse(si.Cells[iIndex].cell)).ThenByDescending(si => decimal.Parse(si.Cells[iIndex + 1].cell)).ToList<RowDef>();
				}
				else if (msColSort == "Auszug") {
					if (mbColSortAsc)
						rdChild = rd.OrderBy(si => decimal.Parse(si.Cells[iIndex].cell)).ThenBy(si => decimal.Parse(si.Cells[iIndex - 1].cell)).ToList<RowDef>();
					else
						rdChild = rd.OrderByDescending(si => decimal.Parse(si.Cells[iIndex].cell)).ThenByDescending(si => decimal.Parse(si.Cells[iIndex - 1].cell)).ToList<RowDef>();
				}
				else {
					// The numeric sort is tried with double.Parse. If any cell fails to parse, the
					// whole list is sorted as text using the default culture-aware string
					// comparison.
					if (bNumber) {
						try {
							if (mbColSortAsc)
								rdChild = rd.OrderBy(d => double.Parse(d.Cells[iIndex].cell)).ToList();
							else
								rdChild = rd.OrderByDescending(d => double.Parse(d.Cells[iIndex].cell)).ToList();
						}
						catch {
							if (mbColSortAsc)
								rdChild = rd.OrderBy(si => si.Cells[iIndex].cell).ToList<RowDef>();
							else
								rdChild = rd.OrderByDescending(si => si.Cells[iIndex].cell).ToList<RowDef>();
						}
					}
					else {
						if (mbColSortAsc)
							rdChild = rd.OrderBy(si => si.Cells[iIndex].cell).ToList<RowDef>();
						else
							rdChild = rd.OrderByDescending(si => si.Cells[iIndex].cell).ToList<RowDef>();
					}
				}
				return rdChild;
			}
			else {
				// Only one level is sorted: grandchildren keep their order, and parents without
				// children are skipped.
				foreach (RowDef rdSub in rd) {
					if (rdSub.Children.Count == 0)
						continue;

					rdChild = rdSub.Children.ToList<RowDef>();

					if (rdChild.Count != 0) {
						if (bNumber) {
							try {
								if (mbColSortAsc)
									rdChild = rdChild.OrderBy(d => double.Parse(d.Cells[iIndex].cell)).ToList();
								else
									rdChild = rdChild.OrderByDescending(d => double.Parse(d.Cells[iIndex].cell)).ToList();
							}
							catch {
								if (mbColSortAsc)
									rdChild = rdChild.OrderBy(si => si.Cells[iIndex].cell).ToList<RowDef>();
								else
									rdChild = rdChild.OrderByDescending(si => si.Cells[iIndex].cell).ToList<RowDef>();
							}
						}
						else {
							if (mbColSortAsc)
								rdChild = rdChild.OrderBy(si => si.Cells[iIndex].cell).ToList<RowDef>();
							else
								rdChild = rdChild.OrderByDescending(si => si.Cells[iIndex].cell).ToList<RowDef>();
						}
					}
					else
						rdChild = rdSub.Children;
					rdSub.Children = rdChild;
				}
				return rd;
			}
		}

		/// <summary>
		/// For category grids a click on the text raises GridClicked. Marking the event handled
		/// also marks the bubbling MouseLeftButtonUp that follows it.
		/// </summary>
		private void MibelixTextBlock_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (mbKategorien) {
				if (GridClicked != null) {
					//Aufruf, wenn Zeile mit einfachem Klick selektiert wird
					GridClicked(mRow, mID);
				}
			}
			e.Handled = true;
		}

		/// <summary>
		/// Double clicks outside a row that IsRowHierarchie accepts are ignored.
		/// </summary>
		private void aGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			if (!IsRowHierarchie(sender, e.OriginalSource as DependencyObject))
				return;

			if (GridDblClicked != null) {
				GridDblClicked(mRow, mID);
			}
		}

		/// <summary>
		/// A header click opens or closes the whole tree through the StackPanel header of column 0;
		/// Start_Umsatz ignores it.
		/// </summary>
		private void ColumnHeader_Click(object sender, RoutedEventArgs e)
		{
			if (mKey == MibelixGridBase.eModus.Start_Umsatz.ToString())
				return;

			try {
				DataGridColumnHeader dgch = sender as DataGridColumnHeader;
				if (dgch != null) {
					StackPanel sp = (StackPanel)dgch.Content;
					if (sp != null)
						Expand(sp);
				}
			}
			catch {
			}
		}

		/// <summary>
		/// Rebuilds the DataGrid columns from a GridTable. The first definition in Index order
		/// configures the existing column 0 and the others add checkbox, combo box or text columns.
		/// Text columns bind to Cells[i].cell, where i counts column 0 and the created text and
		/// checkbox columns; combo box columns do not advance i. Errors are shown in a message box.
		/// </summary>
		private void SetColumns(GridTable gt)
		{
			try {
				int i = 0;
				ColumnFlags cf = new ColumnFlags();
				ColumnTypes ct = new ColumnTypes();
				List<GridColumn> lAkt;

				try {
					// Removing at index 1 strips all columns but column 0, which holds the expand
					// header; once only that column is left, the exception from RemoveAt is
					// caught.
					for (i = aGrid.Columns.Count - 1; i > -1; i--) {
						aGrid.Columns.RemoveAt(1);
					}
				}
				catch {
				}

				// New transactions have no stored sort and no user sorting.
				mbExtendLastCol = gt.ExtendLastCol;
				if (mModus == MibelixGridBase.eModus.NeueUmsätze) {
					gt.SortCol = "";
					gt.SortDirection = SORT_NONE;
					aGrid.CanUserSortColumns = false;
				}
				if (gt.SortDirection != MibelixGridBase.SORT_NONE) {
					msColSort = gt.SortCol;
					mbColSortAsc = (gt.SortDirection == MibelixGridBase.SORT_ASC);
				}

				i = 0;

				lColumns = gt.Columns;

				AddExpandableOption();
				grd.Children.Add(Exop);

				//Sortiert die Liste lColumns nach der Spalte Columns.Index
				lColumnsUnsorted = lColumns;
				// lColumnsUnsorted keeps the stored order, while lColumns is reordered by Index
				// for building.
				lAkt = lColumns.OrderBy(si => si.Index).ToList<GridColumn>();
				lColumns = lAkt;

				mCol = null;

				aGrid.ColumnHeaderStyle = MibelixStyles.GridHeaderStyle(aGrid);

				// Building stops at RowData, so definitions that sort after it by Index are not
				// created.
				foreach (GridColumn gc in lColumns) {

					if (gc.Name == "RowData") {
						break;
					}
					// The first definition does not add a column; it sets the text of the header
					// TextBox of column 0 and the width or style of column 0 for the mode.
					if (i == 0) {
						StackPanel sp = (StackPanel)aGrid.Columns[0].Header;
						if (sp != null) {
							TextBox tb = (TextBox)sp.Children[1];
							tb.Text = gc.Name;
							if (mbAuswertung || mbBudget) {
								aGrid.Columns[0].CellStyle = MibelixStyles.DataGridAuswBackgroundStyle(aGrid, gc.Index, gc.Name, gc.Align, scb);
							}
							else if (mModus == MibelixGridBase.eModus.Rechnungen || mModus == MibelixGridBase.eModus.Start_Rechnungen) {
								aGrid.Columns[0].CanUserReorder = false;
								aGrid.Columns[0].CanUserResize = false;
								aGrid.Columns[0].CanUserSort = false;
								aGrid.Columns[0].Width = 25;
							}
							else if (mModus == MibelixGridBase.eModus.Rueck_SammelUms) {
								aGrid.Columns[0].CanUserReorder = false;
								aGrid.Columns[0].CanUserResize = false;
								aGrid.Columns[0].CanUserSort = false;
								aGrid.Columns[0].Width = gc.Width;
							}
							else if (mModus == MibelixGridBase.eModus.Start_Umsatz) {
								aGrid.Columns[0].Width = new DataGridLength(gc.Width, gc.WidthUnit);
							}
							else if (mModus == MibelixGridBase.eModus.Zugänge_Medien) {
								aGrid.Columns[0].Width = gc.Width;
							}
							//Budgetbuchung &GeplanteBuchungen
							else if (mbKategorien) {
								aGrid.Columns[0].Width = new DataGridLength(gc.Width, gc.WidthUnit);
							}
							else if (lColumns.Count == 1)
								aGrid.Columns[0].Width = new DataGridLength(1, DataGridLengthUnitType.Star);
						}
						i++;
					}
					else {
						bReadOnly = false;
						if (!ct.Markierung) {
							gc.Binding = (mbInit) ? gc.Name : gc.Binding;
						}

						// Flags and type are decoded from the stored integers for each column.
						cf = new ColumnFlags(gc.Flag);
						ct = new ColumnTypes(gc.Type);

						DataGridTextColumn dgtc;
						Binding b;
						PropertyPath ppc;

						if (ct.CHK) {
							if (mModus == MibelixGridBase.eModus.Rechnungen || mModus == MibelixGridBase.eModus.Rueck_SammelUms)
								gc.Binding = "IsSelected";

							AddCheckBoxColumn(gc, cf, false);
							i++;
						}
						else if (ct.ComboBox) {
							AddComboBoxColumn(gc, cf.Visible, false);
						}
						else {
							dgtc = new DataGridTextColumn();
							dgtc.Header = gc.Name;
							dgtc.HeaderStyle = MibelixStyles.DataGridHeaderStyle(aGrid, gc.Align, true);
							if (mbKategorien && (mKatModus == MibelixGridBase.eKategorieModus.Auswahl)) {
								if (gc.Name == "Einnahme")
									dgtc.Width = new DataGridLength(80, DataGridLengthUnitType.Pixel);
								else
									dgtc.Width = new DataGridLength(gc.Width, gc.WidthUnit);
							}
							else
								dgtc.Width = new DataGridLength(gc.Width, gc.WidthUnit);
							if (ct.Markierung) {
								dgtc.MinWidth = 5;
								dgtc.MaxWidth = 20;
							}
							dgtc.DisplayIndex = gc.Index;

							// Worked example: with column 0 done (i = 1) and one checkbox column
							// (i = 2), the next text column binds Cells[2].cell.
							b = new Binding(gc.Binding);

							if (ct.Betrag) {
								dgtc.MinWidth = dMinWidthBetrag;
								if (mbAuswertung && !mbBudget) {
									b.Converter = new AuswertungBetragFormatConverter();
									dgtc.Binding = b;
									dgtc.ElementStyle = MibelixStyles.GetDataGridAuswCellStyle(b, gc.Binding, gc.Align, (i == lColumns.Count - 1));
								}
								else if (mModus == MibelixGridBase.eModus.Rechnungen) {
									b.Converter = new RechnungBetragFormatConverter();
									dgtc.Binding = b;
									dgtc.ElementStyle = MibelixStyles.GetDataGridCellStyle(b, gc.Binding, gc.Align, (i == lColumns.Count - 1), true);
								}
								else if (mModus == MibelixGridBase.eModus.Rueck_SammelUms) {
									b.Converter = new UmsBetragFormatConverter();
									dgtc.Binding = b;
									dgtc.ElementStyle = MibelixStyles.GetDataGridCellStyle(b, gc.Binding, gc.Align, (i == lColumns.Count - 1), true);
								}
								else if (Budget) {
									b.Converter = new BudgetBetragFormatConverter();
									dgtc.Binding = b;
									dgtc.ElementStyle = MibelixStyles.GetDataGridCellStyle(b, gc.Binding, gc.Align, (i == lColumns.Count - 1), true);
								}
								else {
									b.Converter = new BetragFormatConverter();
									dgtc.Binding = b;
									dgtc.ElementStyle = MibelixStyles.GetDataGridCellStyle(b, gc.Binding, gc.Align, (i == lColumns.Count - 1), true);
								}
							}
							else if (ct.Date) {
								dgtc.MinWidth = dMinWidthDatum;
								b = new Binding(gc.Binding);
								if (mbBudget)
									b.Converter = new DateTimeFormatConverter();
								else if (mbAuswertung || mModus == MibelixGridBase.eModus.NeueUmsätze)
									b.Converter = new DateTimeFormatConverter();
								else
									b.Converter = new UmsatzDateTimeFormatConverter();
								dgtc.Binding = b;
								dgtc.ElementStyle = MibelixStyles.GetDataGridCellStyle(b, gc.Binding, gc.Align, false, false);
							}
							else if (ct.Markierung) {
								b = new Binding(gc.Binding);
								dgtc.Binding = b;
								dgtc.ElementStyle = MibelixStyles.GetHGDataGridCellColorStyle(aGrid, gc.Binding, "");
							}
							else if (gc.Name.IndexOf("IBAN") > -1) {
								b = new Binding(gc.Binding);
								b.Converter = new IBANFormatConverter();
								dgtc.Binding = b;
								dgtc.ElementStyle = MibelixStyles.StandardDataGridCellStyle(aGrid, gc.Align);
							}
							else if (gc.Name.IndexOf("Kategorie") > -1) {
								b = new Binding(gc.Binding);
								b.Converter = new KategorieConverter();
								dgtc.Binding = b;
								mKatCol = gc.Index;

								dgtc.ElementStyle = MibelixStyles.StandardDataGridCellStyle(aGrid, gc.Align);
							}
							else {
								dgtc.ElementStyle = MibelixStyles.StandardDataGridCellStyle(aGrid, gc.Align);
							}
							// The binding path is set last, after the converter, so every branch
							// above ends with the same Cells index path.
							ppc = new PropertyPath("Cells[" + i.ToString() + "].cell");
							b.Path = ppc;
							dgtc.Binding = b;
							if (!mbBudget && !mbAuswertung)
								dgtc.CellStyle = MibelixStyles.DataGridBackgroundStyle(aGrid, gc.Index, gc.Name, gc.Align, scb);
							dgtc.IsReadOnly = bReadOnly;
							if (mbKategorien && (mKatModus == MibelixGridBase.eKategorieModus.Auswahl)) {
								if (gc.Name == "Ursprung" || gc.Name == "Aktiv" || gc.Name == "Zuletzt")
									dgtc.Visibility = Visibility.Hidden;
							}
							else
								dgtc.Visibility = (cf.Visible) ? Visibility.Visible : Visibility.Hidden;
							dgtc.CanUserReorder = !cf.CannotReorder;
							dgtc.CanUserResize = !cf.CannotResize;
							// Amount columns sort by their header text; the others sort by their
							// cell path.
							if (ct.Betrag)
								dgtc.SortMemberPath = (String)dgtc.Header;
							else dgtc.SortMemberPath = "Cells[" + i.ToString() + "].cell";
							aGrid.Columns.Add(dgtc);

							// The column named by the stored SortCol becomes mCol, which
							// ItemContainerChange uses to reapply the sort.
							if ((String)dgtc.Header == gt.SortCol) {
								if (gt.SortCol != "") {
									mCol = dgtc;
									mbColSortAsc = gt.SortDirection == MibelixGridBase.SORT_ASC;
								}
							}
							if (mbAuswertung) {
								aGrid.Columns[aGrid.Columns.Count - 1].CellStyle = MibelixStyles.DataGridAuswBackgroundStyle(aGrid, gc.Index, gc.Name, gc.Align, scb);
							}
							i++;
						}
					}
				}

				// Budget grids show the header of the last created column, at position i - 1, in
				// bold.
				if (mbBudget) {
					Style s = aGrid.Columns[i - 1].HeaderStyle;
					s.Setters.Add(new Setter(TextBlock.FontWeightProperty, FontWeights.Bold));
					aGrid.Columns[i - 1].HeaderStyle = s;
				}
				// In the statement view the last visible column becomes star-sized with its pixel
				// width as factor, e.g. 120 becomes 120*, so it fills the rest of the width.
				if (mModus == MibelixGridBase.eModus.Kontoauszug) {
					for (int j = aGrid.Columns.Count - 1; j > -1; j--) {
						if (aGrid.Columns[j].Visibility == Visibility.Visible) {
							aGrid.Columns[j].Width = new DataGridLength(aGrid.Columns[j].Width.Value,DataGridLengthUnitType.Star);
							break;
						}
					}
				}
			}
			catch (Exception err) {
				MessageBox.Show(FEHLER + err.ToString(), "MibelixHierarchieGrid:SetColumns", MessageBoxButton.OK, MessageBoxImage.Hand);
			}
		}

		/// <summary>
		/// Copies evaluation data into mTable: columns 0 and 1 get the trimmed text, later columns
		/// get the amount formatted by FormatBetragOut, and empty values stay "". Outline level and
		/// RowData go into their own lists. An exception ends the fill without SetItemSource.
		/// </summary>
		private void FillGrid()
		{
			try {
				_children = 0;
				int sCol;
				int sOutline;
				int sRowData;

				// Rows counts the cData rows minus the first one; cData row i fills grid row i -
				// 1.
				sCol = mAuswData.cData.Columns;
				Rows = mAuswData.cData.Rows.Count - 1;

				for (int i = 1; i < Rows + 1; i++) {

					sCol = mAuswData.cData.Rows[i - 1].Count;
					for (int j = 0; j < sCol; j++) {
						if (j > 1) {
							if (String.IsNullOrEmpty(mAuswData.cData.Rows[i].Cells[j].Data))
								SetText(i - 1, j, "");
							else
								SetText(i - 1, j, MibelixProcs.FormatBetragOut(mAuswData.cData.Rows[i].Cells[j].Data));
						}
						else SetText(i - 1, j, mAuswData.cData.Rows[i].Cells[j].Data.Trim());
					}

					sOutline = mAuswData.cData.Rows[i].Outlinelevel;
					SetOutlineLevel(i - 1, sOutline);
					sRowData = mAuswData.cData.Rows[i].RowData;
					SetRowData(i - 1, sRowData);

					if (sOutline > 0)
						_children++;
				}
				// Binds the filled table to the grid; nothing is shown before this call.
				SetItemSource(false);
			}
			catch {

			}
		}

		/// <summary>
		/// Same walk as FillGrid, but the cell values are copied unformatted.
		/// </summary>
		private void FillGridDetails()
		{
			try {
				_children = 0;
				int sCol;
				int sOutline;
				int sRowData;
				List<int> lDecimals;

				sCol = mAuswData.cData.Columns;
				Rows = mAuswData.cData.Rows.Count - 1;

				lDecimals = new List<int>();

				for (int j = 0; j < sCol; j++) {
					if (mTable.Columns[j].DataType == typeof(Decimal)) {
						lDecimals.Add(j);
					}
				}

				for (int i = 1; i < Rows + 1; i++) {

					sCol = mAuswData.cData.Rows[i - 1].Count;
					for (int j = 0; j < sCol; j++) {

						SetText(i - 1, j, mAuswData.cData.Rows[i].Cells[j].Data);
					}

					sOutline = mAuswData.cData.Rows[i].Outlinelevel;
					SetOutlineLevel(i - 1, sOutline);
					sRowData = mAuswData.cData.Rows[i].RowData;
					SetRowData(i - 1, sRowData);

					if (sOutline > 0)
						_children++;
				}
				SetItemSource(false);
			}
			catch {

			}
		}

		/// <summary>
		/// Writes the category tree into mTable in tree order, one row per category, with its ID as
		/// RowData and its depth as outline level, then binds it and applies the expand state.
		/// </summary>
		private void FillGridKats(MibelixKategorien kats)
		{
			mKatRow = 0;

			int ic = 0;

			// Column positions are looked up by header name, so the column order does not matter.
			mKatColName = GetColIndexByName("Kategorie");
			mKatColEin = GetColIndexByName("Einnahme");
			mKatColUrsprung = GetColIndexByName("Ursprung");
			mKatColZuletzt = GetColIndexByName("Zuletzt");
			mKatColAktiv = GetColIndexByName("Aktiv");


			foreach (KategorieDaten kat in kats.Items) {
				// Administration hides categories with an ID below 1; the other modes hide
				// inactive categories.
				if (mKatModus == MibelixGridBase.eKategorieModus.Verwaltung) {
					if (kat.ID < 1) {
						continue;
					}
				}
				else {
					if (!kat.Aktiv) {
						continue;
					}
				}

				// The income/expense filter keeps "(Keine)" and "(Umbuchung)" on both sides; for
				// example with mbKatEin true, an expense category is skipped.
				if (mbKatEinAus) {
					if (kat.Name != "(Keine)" && kat.Name != "(Umbuchung)") {
						if (mbKatEin && !kat.Einnahme) {
							continue;
						}
						else if (!mbKatEin && kat.Einnahme) {
							continue;
						}
					}
				}
				mTable.Rows.Add(mTable.NewRow());
				lstOutlineLevel.Add(0);
				mTable.Rows[mKatRow][mKatColName] = kat.Name;
				// These pseudo categories get an empty income/expense cell.
				if (kat.Name == "(Keine)" || kat.Name == "(Umbuchung)" || kat.Name == "(alle)")
					mTable.Rows[mKatRow][mKatColEin] = "";
				else
					mTable.Rows[mKatRow][mKatColEin] = (kat.Einnahme) ? "Einnahme" : "Ausgabe";
				mTable.Rows[mKatRow][mKatColZuletzt] = kat.Zuletzt;
				mTable.Rows[mKatRow][mKatColAktiv] = (kat.Aktiv) ? "Aktiv" : "Inaktiv";
				// A Stand above 0 marks the category as "MIBELIX", otherwise as "eigene".
				mTable.Rows[mKatRow][mKatColUrsprung] = (kat.Stand > 0) ? "MIBELIX" : "eigene";
				SetRowData(mKatRow, kat.ID);
				SetOutlineLevel(mKatRow, 0);
				// AddChildren advances mKatRow itself: a parent written at row 3 with two
				// childless children puts them at rows 4 and 5 and leaves mKatRow at 6.
				if (kat.Childs.Count > 0)
					AddChildren(kat.Childs, mKatRow, ic);
				else
					mKatRow++;
			}

			// Selection grids for income/expense or budget get two extra rows, with RowData 0 for
			// income and -1 for expense.
			if (bOhneKat) {
				if ((mbKatEinAus || Budget) && (mKatModus == MibelixGridBase.eKategorieModus.Auswahl)) {
					mTable.Rows.Add(mTable.NewRow());
					lstOutlineLevel.Add(0);
					mTable.Rows[mKatRow][mKatColName] = "Einnahmen ohne Kat.";
					mTable.Rows[mKatRow][mKatColEin] = "Einnahme";
					mTable.Rows[mKatRow][mKatColUrsprung] = "MIBELIX";
					SetRowData(mKatRow, 0);
					SetOutlineLevel(mKatRow, 0);

					mKatRow++;
					mTable.Rows.Add(mTable.NewRow());
					lstOutlineLevel.Add(0);
					mTable.Rows[mKatRow][mKatColName] = "Ausgaben ohne Kat.";
					mTable.Rows[mKatRow][mKatColEin] = "Ausgabe";
					mTable.Rows[mKatRow][mKatColUrsprung] = "MIBELIX";
					SetRowData(mKatRow, (-1));
					SetOutlineLevel(mKatRow, 0);
				}
			}

			SetItemSource(false);

			// Expanding works on the RowDefs of the bound GridDef, so it has to follow
			// SetItemSource. Saved states are applied by ID when they exist; otherwise every
			// parent is expanded.
			if ((mKatModus == MibelixGridBase.eKategorieModus.Verwaltung && mbExpandGrid) ||
				(BralaLia.Serializer.CurUser.Option.Flag.UmsKatAufklappen)) {
				GridDef gd = (GridDef)aGrid.DataContext;

				if (!Global.gCheckKatExpand) {
					foreach (RowDef rd in gd.Display) {
						if (rd.Children.Count > 0) {
							rd.IsExpanded = true;
							ExpandChildren(rd, true);
						}
					}
				}
				else {
					foreach (RowDef rd in gd.Display) {
						rd.IsExpanded = IsKatExpanded(rd.ID);
					}
				}
			}
		}

		/// <summary>
		/// Looks up the saved expand state by ID in Global.KatIDs and Global.KatExpanded.
		/// </summary>
		private bool IsKatExpanded(int ID)
		{
			int iTemp = Global.KatIDs.IndexOf(ID);
			// An ID that was not saved, such as a new category, opens expanded.
			if (iTemp < 0)
				return true;

			return Global.KatExpanded[iTemp];
		}

		/// <summary>
		/// Applies the saved state recursively to all descendants.
		/// </summary>
		private void ExpandKatChildren(RowDef rd)
		{
			foreach (RowDef rdSub in rd.Children) {
				rdSub.IsExpanded = IsKatExpanded(rdSub.ID);
				if (rdSub.Children.Count > 0) {
					ExpandKatChildren(rdSub);
				}
			}
		}

		/// <summary>
		/// Sets every parent row at every depth to bExpand; leaf rows are left as they are.
		/// </summary>
		public void ExpandKats(Boolean bExpand)
		{
			GridDef gd = (GridDef)aGrid.DataContext;

			foreach (RowDef rd in gd.Display) {
				if (rd.Children.Count > 0) {
					rd.IsExpanded = bExpand;
					ExpandChildren(rd, bExpand);
				}
			}
		}

		/// <summary>
		/// Kopf der ersten Spalte: klappt alle Kategorien auf bzw. zu. Das Bild im Kopf (erstes
		/// Kind von sp) zeigt danach die Aktion des nächsten Klicks (Minus = zuklappen).
		/// </summary>
		private void Expand(StackPanel sp)
		{
			// The toggle comes first, so the header image and ExpandKats both use the new state.
			mColExpanded = !mColExpanded;

			Image img = sp.Children.Count > 0 ? sp.Children[0] as Image : null;
			if (img != null) {
				BitmapImage bi = new BitmapImage();
				bi.BeginInit();
				bi.UriSource = mColExpanded ? Global.uriMinus : Global.uriPlus;
				bi.EndInit();
				img.Source = bi;
			}

			ExpandKats(mColExpanded);
		}

		#region Kategorie auswählen
		/// <summary>
		/// Autovervollständigen: wählt die erste Kategorie (in Baum-Reihenfolge, auch in
		/// zugeklappten Ästen), deren Name in Großbuchstaben mit sSuche beginnt. sName erhält den
		/// Namen der Kategorie, KatID ihre ID.
		/// </summary>
		public bool SelectKategorie(string sSuche, ref string sName, ref int KatID)
		{
			// An empty search returns false and leaves sName and KatID unchanged. Only the cell
			// text is upper-cased, so "LEB" matches "Lebensmittel" but "leb" does not.
			if (string.IsNullOrEmpty(sSuche))
				return false;

			RowDef rd = FindKategorie(sSuche, 0);
			if (rd == null)
				return false;

			sName = rd.Cells[mKatColName].cell;
			KatID = rd.ID;
			SelectKategorieRow(rd);
			return true;
		}

		/// <summary>
		/// Wählt die Kategorie mit der ID KatID aus; übergeordnete Kategorien werden aufgeklappt.
		/// </summary>
		public bool SelectKategorie(int KatID)
		{
			RowDef rd = FindKategorie(null, KatID);
			if (rd == null)
				return false;

			SelectKategorieRow(rd);
			return true;
		}

		/// <summary>
		/// Sucht nach Namensanfang (sSuche ungleich null) oder sonst nach ID.
		/// </summary>
		private RowDef FindKategorie(string sSuche, int KatID)
		{
			// Searches the tree roots in Source depth-first, parents before children, so rows
			// inside collapsed branches are found too.
			GridDef gd = aGrid.DataContext as GridDef;
			if (gd == null)
				return null;

			foreach (RowDef rd in gd.Source) {
				RowDef rdFound = FindKategorie(rd, sSuche, KatID);
				if (rdFound != null)
					return rdFound;
			}
			return null;
		}

		private RowDef FindKategorie(RowDef rd, string sSuche, int KatID)
		{
			// A null search string switches to the ID search.
			if (sSuche == null) {
				if (rd.ID == KatID)
					return rd;
			}
			else if (rd.Cells.Count > mKatColName && rd.Cells[mKatColName].cell != null &&
					 rd.Cells[mKatColName].cell.ToUpper().StartsWith(sSuche)) {
				return rd;
			}

			foreach (RowDef rdSub in rd.Children) {
				RowDef rdFound = FindKategorie(rdSub, sSuche, KatID);
				if (rdFound != null)
					return rdFound;
			}
			return null;
		}

		private void SelectKategorieRow(RowDef rd)
		{
			// Zugeklappte Eltern zuerst aufklappen, damit die Zeile im Grid steht.
			for (RowDef rdParent = rd.Parent; rdParent != null; rdParent = rdParent.Parent) {
				if (rdParent.IsExpanded == false)
					rdParent.IsExpanded = true;
			}

			// If the row is not among the grid's items, SelectedItem stays null and mID and mRow
			// keep their old values.
			aGrid.SelectedItem = rd;
			if (aGrid.SelectedItem != null) {
				mID = rd.ID;
				mRow = aGrid.SelectedIndex;
				aGrid.ScrollIntoView(aGrid.SelectedItem);
			}
		}
		#endregion

		/// <summary>
		/// Recurses through all descendants, setting only rows that have children.
		/// </summary>
		private void ExpandChildren(RowDef rd, Boolean bExpand)
		{
			foreach (RowDef rdSub in rd.Children) {
				if (rdSub.Children.Count > 0) {
					rdSub.IsExpanded = bExpand;
					ExpandChildren(rdSub, bExpand);
				}
			}
		}

		/// <summary>
		/// Writes the children at the rows following the parent, with the outline level one deeper
		/// per recursion; every child is labeled income or expense.
		/// </summary>
		private int AddChildren(List<KategorieDaten> cKats, int row, int level)
		{
			mKatRow++;
			level++;

			foreach (KategorieDaten kat in cKats) {
				// Selection mode hides inactive child categories; administration keeps them.
				if (mKatModus == MibelixGridBase.eKategorieModus.Auswahl) {
					if (!kat.Aktiv) {
						continue;
					}
				}
				mTable.Rows.Add(mTable.NewRow());
				lstOutlineLevel.Add(0);
				mTable.Rows[mKatRow][mKatColName] = kat.Name;
				mTable.Rows[mKatRow][mKatColEin] = (kat.Einnahme) ? "Einnahme" : "Ausgabe";
				mTable.Rows[mKatRow][mKatColZuletzt] = kat.Zuletzt;
				mTable.Rows[mKatRow][mKatColAktiv] = (kat.Aktiv) ? "Aktiv" : "Inaktiv";
				mTable.Rows[mKatRow][mKatColUrsprung] = (kat.Stand > 0) ? "MIBELIX" : "eigene";
				SetRowData(mKatRow, kat.ID);
				SetOutlineLevel(mKatRow, level);
				if (kat.Childs.Count > 0)
					AddChildren(kat.Childs, mKatRow, level);
				else
					mKatRow++;
			}
			return mKatRow;
		}

		/// <summary>
		/// Before Loaded has run, size changes do not resize columns.
		/// </summary>
		private void aGrid_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			if (mbLoaded)
				ResizeColumns(false, false, false);
		}

		private void MibelixGridBase_Loaded(object sender, RoutedEventArgs e)
		{
			mbLoaded = true;
			ResizeColumns(false, false, false);
		}

		/// <summary>
		/// Saving on Unloaded keeps the user's column widths and order for the next LoadColumns.
		/// </summary>
		private void MibelixGridBase_Unloaded(object sender, RoutedEventArgs e)
		{
			SaveColumns();
		}

		private void MibelixGridBase_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
		}

		/// <summary>
		/// Works only with more than one item. It toggles IsSelected on the selected row, matched
		/// by reference in Display, and reports the new state with mRow, mCHKCol and mID.
		/// </summary>
		private void DoCheckBoxEvent()
		{
			if (aGrid.Items.Count > 1) {
				RowDef rdSel = aGrid.SelectedItem as RowDef;

				if (rdSel != null) {
					foreach (RowDef rdc in mGridDef.Display) {
						if (rdc == rdSel) {
							rdc.IsSelected = !rdc.IsSelected;
							break;
						}
					}
					if (GridChecked != null) {
						GridChecked(mRow, mCHKCol, mID, rdSel.IsSelected);
					}
				}
			}
		}

		/// <summary>
		/// Sets the header checkbox, found by the Uid "HeaderCheck", and every displayed row except
		/// merged group rows to bChecked.
		/// </summary>
		public void ToggleCheckbox(bool bChecked)
		{
			CheckBox cb = Global.FindUid(aGrid, "HeaderCheck") as CheckBox;
			cb.IsChecked = bChecked;
			foreach (RowDef rd in mGridDef.Display) {
				if (!rd.IsMerged)
					rd.IsSelected = bChecked;
			}
		}

		/// <summary>
		/// DoPreviewKeyDown gets the key first; if it handles it, nothing below runs.
		/// </summary>
		private void aGrid_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			if (DoPreviewKeyDown(sender, e)) {
				e.Handled = true;
				return;
			}

			// PageUp selects index 1, the second row, and PageDown the last row.
			if (e.Key == Key.PageUp) {
				mRow = 1;
				Row = mRow;
			}
			else if (e.Key == Key.PageDown) {
				mRow = aGrid.Items.Count - 1;
				Row = mRow;
			}

			// Ctrl+G in Start_Umsatz raises GridHotKey("G") before the selected rows are marked as
			// read.
			if ((e.KeyboardDevice.IsKeyDown(Key.LeftCtrl) || (e.KeyboardDevice.IsKeyDown(Key.RightCtrl)))) {
				switch (e.Key) {
					case Key.G:
						if (mModus == MibelixGridBase.eModus.Start_Umsatz) {
							if (GridHotKey != null)
								GridHotKey("G");
							ToggleRead();
						}
						break;
					default: break;
				}
			}
		}

		public void ToggleRead()
		{
			if (aGrid.SelectedItems.Count == 0) {
				foreach (RowDef rd in aGrid.Items) {
					rd.IsBold = rd.IsBold;
				}

			}
			else {
				// Clears the bold flag of the selected rows that have one, which marks them as
				// read.
				foreach (RowDef rd in aGrid.SelectedItems) {
					if (rd.IsBold > 0)
						rd.IsBold = 0;
				}
			}

			// The statement view needs a refresh to show the changed rows.
			if (mModus == MibelixGridBase.eModus.Kontoauszug)
				RefreshHGrid();

			aGrid.Focus();
		}

		/// <summary>
		/// Suche (Strg+F) in den sichtbaren Zeilen des Hierarchie-Grids.
		/// </summary>
		public void SearchHierarchie()
		{
			Search();
		}

		/// <summary>
		/// Den Text einer zusammengefassten Zeile (Gruppenkopf, z.B. mit den Summen der markierten
		/// Rechnungen) ändern, ohne das Grid neu aufzubauen. row ist die Tabellenzeile.
		/// </summary>
		public void UpdateMergeText(int row, string sText)
		{
			MergeRow(row, sText);
			if (mGridDef == null) return;
			RowDef rd = FindRowDef(mGridDef.Source, row);
			if (rd != null && rd.IsMerged) {
				rd.MergedText = sText;
				rd.CellChanged();
			}
		}

		private void aGrid_LoadingRow(object sender, DataGridRowEventArgs e)
		{
			// Rows get a DragOver handler as they load, while drag and drop is enabled.
			if (mAllowDrop) {
				e.Row.DragOver += new DragEventHandler(MyRow_DragOver);
			}
			// Budget grids give the last row the header color once; later loads return early while
			// IsBudgetRowColorChanged is true.
			if (mbBudget) {
				if (IsBudgetRowColorChanged)
					return;

				//Um die letzte Zeile farblich zu differenzieren.
				//Wird bei der Aktualisierung in den Eigenschaften
				//IsBudgetRowColorChanged erneut auf false gesetzt
				if (e.Row.GetIndex() == aGrid.Items.Count - 1) {
					RowDef rd = (e.Row.Item) as RowDef;
					if (rd != null) {
						DataGridRow dgr = aGrid.ItemContainerGenerator.ContainerFromIndex(aGrid.Items.Count - 1) as DataGridRow;
						if (dgr != null) {
							dgr.Background = Global.grdCustom.Tabellenkopf;
							IsBudgetRowColorChanged = true;
						}
					}
				}
			}
		}

		private void aGrid_DragEnter(object sender, DragEventArgs e)
		{
		}

		private void aGrid_DragLeave(object sender, DragEventArgs e)
		{
			// Leaving or moving over the grid during a drag sets mIsDragged, which aGrid_Drop
			// requires.
			mIsDragged = true;
		}

		private void aGrid_DragOver(object sender, DragEventArgs e)
		{
			mIsDragged = true;
		}

		/// <summary>
		/// The drop target is the currently selected row, not the row under the mouse. Nothing is
		/// raised when no drag source was recorded or when source and target are the same row.
		/// </summary>
		private void aGrid_Drop(object sender, DragEventArgs e)
		{
			if (mAllowDrop && mIsDragged) {
				mIsDragged = false;
				if (!IsRow(sender, e.OriginalSource as DependencyObject))
					return;

				RowDef rd = aGrid.SelectedItem as RowDef;
				if (rd == null)
					return;

				int iRow = rd.RowNumber;
				if (iRow == mDDRow)
					return;
				if (mDDRow < 0) return;

				int iID = rd.ID;

				if (AfterDragDrop != null) {
					AfterDragDrop(mDDRow, iRow, mDDID, iID);
				}
			}
		}

		/// <summary>
		/// Returns the mouse position relative to the given element, as DragEventArgs.GetPosition
		/// does.
		/// </summary>
		public delegate Point GetDDPosition(IInputElement element);

		/// <summary>
		/// Walks the realized row containers from the top and returns the first row that contains
		/// the point, or -1. A null result from GetMouseTargetRow stops the search, and rows
		/// without a container are skipped.
		/// </summary>
		private int GetCurrentRowIndex(GetDDPosition pos)
		{
			int iRow = -1;
			Boolean? pos1 = null;

			for (int i = 0; i < mTable.Rows.Count; i++) {
				DataGridRow dgr = GetRowItem(i);
				if (dgr != null) {
					pos1 = (Boolean?)GetMouseTargetRow(dgr, pos);
					if (pos1 == null) {
						break;
					}
					else if (pos1 == true) {
						iRow = i;
						break;
					}
				}
			}

			return iRow;
		}

		/// <summary>
		/// Returns null until the generator has created its containers, and for rows whose
		/// container is virtualized away.
		/// </summary>
		private DataGridRow GetRowItem(int index)
		{
			if (mGrid.ItemContainerGenerator.Status != System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
				return null;

			return mGrid.ItemContainerGenerator.ContainerFromIndex(index) as DataGridRow;
		}

		/// <summary>
		/// Three-way result in the row's own coordinates: true inside the bounds, null when the
		/// point is outside but above the bottom edge, false below it. With bounds from Y 0 to 20,
		/// Y 25 gives false and Y -5 gives null.
		/// </summary>
		private Boolean? GetMouseTargetRow(Visual theTarget, GetDDPosition position)
		{
			Rect rect = VisualTreeHelper.GetDescendantBounds(theTarget);
			Point point = position((IInputElement)theTarget);

			if (rect.Contains(point))
				return true;
			else if (rect.BottomRight.Y > point.Y)
				return null;
			else
				return false;
		}

		/// <summary>
		/// A left press on cell text starts a move drag of the selected row when dropping is
		/// allowed; exceptions are swallowed.
		/// </summary>
		private void aGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			try {
				if ((e.OriginalSource is MibelixGridTextBlock) || (e.OriginalSource is TextBlock)) {
					mIsDragged = false;

					RowDef rd = aGrid.SelectedItem as RowDef;
					if (rd == null)
						return;

					// The selected row becomes the drag source; a negative row number cancels the
					// drag.
					if (mAllowDrop) {
						mDDRow = rd.RowNumber;
						if (mDDRow < 0) return;
						DragDropEffects currentEffect = DragDropEffects.Move;

						if (mGrid.SelectedItem == null) {
							mRow = mDDRow;
							mGrid.SelectedItem = mGrid.Items[mRow];
						}
						if (mGrid.SelectedItem != null) {
							mDDID = rd.ID;
							// DoDragDrop blocks until the drag ends, so aGrid_Drop runs before
							// this call returns.
							DragDrop.DoDragDrop(mGrid, mGrid.SelectedItem, currentEffect);
						}
					}
				}
			}
			catch {

			}
		}
	}
}
