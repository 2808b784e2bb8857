/*
 * Lets the user pick which grid columns go into a printout and what share of the page width each
 * gets, with a one-row preview in grd. A constructor stores the orientation, the caller's
 * GridColumn list and the window width, and the caller sets the mode flags and one data source
 * (Umsatz, Konto or Data) before showing it. When grd loads, FillForm builds one check box per
 * eligible column, AddDruckColumns builds the preview columns and a matching DataTable, and
 * ShowUmsatz, ShowKonto or ShowVorschau fills its single row. Check box clicks and orientation
 * changes rebuild the columns and the row. OK calls Save, which writes preview widths back into
 * the shared GridColumn objects as DruckWidth percentages: a negative value defers to Flag bit 1,
 * a positive one is a percentage, and zero means not printed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Data;
using System.Windows.Input;
using System.ComponentModel;


using Mibelix.Banco.Serialize;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Controls;
using Mibelix.Banco.Option;
using Mibelix.Banco.Grids;

namespace Mibelix.Banco.Grids
{
    /// <summary>
    /// Interaktionslogik für frmDruck.xaml
    /// </summary>
    public partial class frmDruck : Window
    {
        /// <summary>
        /// True means portrait, which is combo index 0; the Hochformat property lets the caller
        /// read the final choice after the dialog closes.
        /// </summary>
        private bool _Hochformat = false;
        /// <summary>
        /// Mode flags set by the caller before the window loads; they pick the data source used for
        /// the preview and which column names are skipped.
        /// </summary>
        private bool _IsUms = false;
        private bool _IsKonto = false;
        private bool _IsPayPal = false;
        private bool _IsKontoVisible = false;

        /// <summary>
        /// Same list object the caller passed in, so every DruckWidth change made here is seen by
        /// the caller through Spalten.
        /// </summary>
        private List<GridColumn> mSpalte;
        /// <summary>
        /// Used as the window width when grd loads.
        /// </summary>
        private double _GridWidth = 0;

        /// <summary>
        /// Running sum of the width values AddColumn adds; AddDruckColumns resets it and compares
        /// it with grd.Width to decide whether to nudge widths.
        /// </summary>
        private double mGesWidth = 0;

        /// <summary>
        /// Minimum pixel widths for date columns and amount columns in the preview.
        /// </summary>
        private const double DATE_MINWIDTH = 80;
        private const double BETRAG_MINWIDTH = 80;

        /// <summary>
        /// Display index for the next preview column; AddDruckColumns resets it to 0 before any
        /// column is added.
        /// </summary>
        private int mDruckPos = 500;
        /// <summary>
        /// Stays false until grd_Loaded finishes, so the SelectionChanged raised when grd_Loaded
        /// sets cboLandscape is ignored.
        /// </summary>
        private bool mLoaded = false;
        /// <summary>
        /// Portrait width is the landscape width divided by this factor, e.g. 900 px landscape
        /// gives 600 px portrait.
        /// </summary>
        private double LandscapeFactor = 1.5;

        /// <summary>
        /// Save rewrites DruckWidth values only while this is true; check box clicks and column
        /// ActualWidth changes set it, and a mouse press in grd clears it.
        /// </summary>
        private bool bDruckWidthChanged = false;

        /// <summary>
        /// Backs the preview: one string column per preview column, named after its header, and a
        /// single row.
        /// </summary>
        private System.Data.DataTable mDT = new System.Data.DataTable();

        private MibelixUmsatz _ums = null;
        private clsKonto _Konto = null;
        private DataRow _dr = null;

        /// <summary>
        /// Set only when the constructor's sParams equals one fixed string.
        /// </summary>
        private bool bIsLastschrift = false;

        /// <summary>
        /// Leaves mSpalte null, so FillForm's loop on load needs one of the constructors that take
        /// a column list.
        /// </summary>
        public frmDruck()
        {
            InitializeComponent();
            Init();
        }

        public frmDruck(bool Hochformat, List<GridColumn> lColumns, double GridWidth)
        {
            InitializeComponent();
            _Hochformat = Hochformat;
            mSpalte = lColumns;
            _GridWidth = GridWidth;
            Init();
        }

        /// <summary>
        /// Same as the three-argument constructor; sParams only sets bIsLastschrift.
        /// </summary>
        public frmDruck(bool Hochformat, List<GridColumn> lColumns, double GridWidth, String sParams)
        {
            InitializeComponent();
            _Hochformat = Hochformat;
            mSpalte = lColumns;
            _GridWidth = GridWidth;
            bIsLastschrift = sParams == "Lastscrhrift";

            Init();
        }

        /// <summary>
        /// Runs when the preview grid has loaded, so grd.ActualWidth is known before any column is
        /// built.
        /// </summary>
        private void grd_Loaded(object sender, RoutedEventArgs e)
        {
            this.Width = _GridWidth;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            // Raises SelectionChanged, which does nothing here because mLoaded is still false.
            cboLandscape.SelectedIndex = _Hochformat ? 0 : 1;

            if (cboLandscape.SelectedIndex == 0)
            {
                // Portrait shrinks the grid before FillForm runs, so AddColumn bases its pixel
                // widths on the reduced grd.Width.
                grd.Width = grd.ActualWidth / LandscapeFactor;
            }

            FillForm();

            if (_IsUms && _ums != null)
            {
                // The Konto column has no check box in transaction mode, and this note on the
                // group header says the settings apply only to single-line printing.
                gbSpalten.Header = gbSpalten.Header?.ToString() + ". Bitte beachten Sie, dass diese Einstellungen nur für den einzeiligen Druck gelten.";
                ShowUmsatz();
            }
            else if (_IsKonto && _Konto != null)
                ShowKonto();
            else
            {
                if (_dr != null)
                    ShowVorschau();
            }

            // Only the first panel is counted because it holds at most 10 boxes: 7 boxes give 300
            // + 154 = 454, and 10 or more give 520.
            double iHeight = 300 + (spDruckCol1.Children.Count * 22);
            this.Height = iHeight;
            mLoaded = true;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            
        }

        private void ItemContainerChange(object sender, EventArgs e)
        {
        }

        public bool Hochformat
        {
            get { return _Hochformat; }
        }

        public bool IsUms
        {
            set { _IsUms = value; }
        }
        public bool IsPayPal
        {
            set { _IsPayPal = value; }
        }

        public bool IsKontoVisible
        {
            set { _IsKontoVisible = value; }
        }

        public bool IsKonto
        {
            set { _IsKonto = value; }
        }

        public MibelixUmsatz Umsatz
        {
            set { _ums = value; }
        }

        public clsKonto Konto
        {
            set { _Konto = value; }
        }

        public DataRow Data
        {
            set { _dr = value; }
        }

        public List<GridColumn> Spalten
        {
            get { return mSpalte; }
        }

        /// <summary>
        /// Shared setup for every constructor; it must run after InitializeComponent because it
        /// uses grd.
        /// </summary>
        private void Init()
        {
            Owner = Global.Owner;

            this.Background = BralaLia.Serializer.Colors.Farben.GetColor(Mibelix.Banco.Serialize.BanCoColors.eColors.MAIN);

            mDT = new DataTable();

            // Subscribes to the generator's StatusChanged with a handler that has an empty body.
            grd.ItemContainerGenerator.StatusChanged += new EventHandler(ItemContainerChange);
        }

        /// <summary>
        /// Builds one check box per printable column. Internal columns, nameless ones, Gebühr
        /// without PayPal, Aktualisieren and Aktionen in account mode, and Konto in transaction
        /// mode get no box. The filter matches AddDruckColumns except that Konto never gets a box
        /// here.
        /// </summary>
        private void FillForm()
        {
            MibelixCheckBox chk;
            Thickness th = new Thickness(0, 2, 0, 0);

            int i = 0;
            foreach (GridColumn gc in mSpalte)
            {
                if (gc.Name == "+") continue;
                if (gc.Name == "SortKey") continue;
                if (gc.Name == "Autozeit") continue;
                if (gc.Name == "RowNumber") continue; 
                if (gc.Name == "RowData") continue;
                if (gc.Name == "Legende") continue;
                if (gc.Name == "Status") continue;
                if (gc.Name == "Gebühr")
                    if (!_IsPayPal)
                        continue;
                if(gc.Name == "") continue;

                if (_IsKonto)
                {
                    if (gc.Name == "Aktualisieren") continue;
                    if (gc.Name == "Aktionen") continue;
                }

                if (_IsUms)
                {
                    if (gc.Name == "Konto") continue;
                }

                chk = new MibelixCheckBox();
                chk.Content = gc.Name;
                // The element name cannot hold spaces, dots, hyphens or percent signs, so
                // SetChkName escapes them; Save uses GetChkName to map the name back to its
                // GridColumn.
                chk.Name = SetChkName(gc.Name);
                chk.Margin = th;

                // Initial state follows the DruckWidth rule: negative means checked only if Flag
                // bit 1 is set, positive means checked, and zero means unchecked.
                if (gc.DruckWidth < 0)
                {
                    if ((gc.Flag & 1) == 1)
                    {
                        chk.IsChecked = true;
                    }
                }
                else if (gc.DruckWidth > 0)
                {
                    chk.IsChecked = true;
                }

                chk.Click += new RoutedEventHandler(chkDruckOnClick);

                // The first 10 eligible columns go into the first panel and the rest into the
                // second, e.g. 14 columns give 10 and 4.
                if (i < 10)
                    spDruckCol1.Children.Add(chk);
                else
                    spDruckCol2.Children.Add(chk);

                i++;
            }

            AddDruckColumns();
        }

        /// <summary>
        /// Turns an escaped check box name back into a column name. The two names holding a slash
        /// or parentheses are mapped whole, and the others have their marker sequences replaced in
        /// the order shown, e.g. "DifferenzXXXinXXXVVV" becomes "Differenz in %".
        /// </summary>
        private string GetChkName(string sName)
        {
            if (sName == "SummeJahrEUR") return "Summe/Jahr (EUR)";
            else if (sName == "BetragBrutto") return "Betrag (Brutto)";
            else
            {
                sName = sName.Replace("XXX", " ");
                sName = sName.Replace("YYY", ".");
                sName = sName.Replace("ZZZ", "-");
                sName = sName.Replace("VVV", "%");
                sName = sName.Replace("QQQVVV", "(%)");
                return sName;
            }
        }
        /// <summary>
        /// Escapes a column name for use as an element name. "(%)" is replaced before "%" so a
        /// bracketed percent gets its own marker, e.g. "Differenz in %" becomes
        /// "DifferenzXXXinXXXVVV".
        /// </summary>
        private string SetChkName(string sName)
        {
            if (sName == "Summe/Jahr (EUR)") return "SummeJahrEUR";
            else if (sName == "Betrag (Brutto)") return "BetragBrutto";
            else
            {
                sName = sName.Replace(" ", "XXX");
                sName = sName.Replace(".", "YYY");
                sName = sName.Replace("-", "ZZZ");
                sName = sName.Replace("(%)", "QQQVVV");
                sName = sName.Replace("%", "VVV");
                return sName;
            }
        }

        /// <summary>
        /// Applies one check box change. It toggles the matching preview column if one exists,
        /// updates that GridColumn's DruckWidth, then rebuilds all columns and refills the preview
        /// row.
        /// </summary>
        private void chkDruckOnClick(object sender, EventArgs e)
        {
            CheckBox chk = sender as CheckBox;

            bDruckWidthChanged = true;

            String sHeader = "";
            bool bLast = true;

            // Only the PayPal Gebühr column exists here while unchecked (added collapsed); other
            // unchecked columns were never added, so the loop finds nothing and the rebuild below
            // adds them.
            foreach (DataGridTextColumn dgc in grd.Columns)
            {
                if (chk.Content == dgc.Header)
                {
                    dgc.Visibility = chk.IsChecked.Value ? Visibility.Visible : Visibility.Collapsed;
                    sHeader = dgc.Header.ToString();
                    bLast = dgc.Visibility == Visibility.Collapsed;
                    break;
                }
            }

            int i = 0;
            foreach (GridColumn gc in mSpalte)
            {
                if (gc.Name == chk.Content.ToString())
                {
                    // Unchecking sets DruckWidth to 0, which drops the column in the next
                    // AddDruckColumns.
                    if (!chk.IsChecked.Value) gc.DruckWidth = 0;
                    else
                    {
                        if (gc.DruckWidth < 1)
                        {
                            // A newly checked column with no print width gets its screen share as
                            // a truncated percentage, e.g. Width 150 on a 600 px grid gives 25.
                            double tmp = ((gc.Width * 100.0) / grd.ActualWidth);
                            gc.DruckWidth = (int)tmp;
                        }
                    }
                    break;
                }
            }

            clsExpandableOptions.Clear(grd);
            // The DataTable columns must go too, because AddColumn adds one per preview column and
            // DataTable rejects a duplicate column name.
            mDT.Columns.Clear();

            AddDruckColumns();

            if (_IsUms && _ums != null)
                ShowUmsatz();
            else if (_IsKonto && _Konto != null)
                ShowKonto();
            else
            {
                if (_dr != null)
                    ShowVorschau();
            }
        }

        /// <summary>
        /// Rebuilds the preview columns from mSpalte, skipping the same names as FillForm. Each
        /// selected column is added in list order with a running display index.
        /// </summary>
        private void AddDruckColumns()
        {
            List<GridColumn> lCol = mSpalte;

            mDruckPos = 0;

            mGesWidth = 0;

            clsExpandableOptions.Clear(grd);
            bool bFound = false;

            Thickness th = new Thickness(0, 2, 0, 0);

            foreach (GridColumn gc in lCol)
            {
                if (gc.Name == "+") continue;
                if (gc.Name == "SortKey") continue;
                if (gc.Name == "Autozeit") continue;
                if (gc.Name == "RowNumber") continue; 
                if (gc.Name == "RowData") continue;
                if (gc.Name == "Legende") continue;
                if (gc.Name == "Status") continue;
                // In PayPal mode the Gebühr column is always added but starts collapsed, so its
                // check box only toggles visibility.
                if (gc.Name == "Gebühr")
                {
                    if (_IsPayPal)
                        AddColumn(grd, gc, false, mDruckPos++);
                    continue;
                }

                if (gc.Name == "") continue;

                if (_IsKonto)
                {
                    if (gc.Name == "Aktualisieren") continue;
                    if (gc.Name == "Aktionen") continue;
                }
              
                if (_IsUms)
                {
                    if (gc.Name == "Konto")
                    {
                        // Konto is offered in transaction mode only when IsKontoVisible is set,
                        // and even then it still needs a print width that selects it below.
                        if (!_IsKontoVisible) continue;
                    }
                }

                bFound = false;
                if (gc.DruckWidth < 0)
                {
                    bFound = (gc.Flag & 1) == 1;
                }
                else if (gc.DruckWidth > 0)
                {
                    bFound = true;
                }
                else
                    bFound = false;

                if (bFound)
                    AddColumn(grd, gc, bFound, mDruckPos++);
            }

            // When grd.Width is unset it is NaN, which never compares equal, so the pixel
            // adjustment also runs in that case and uses ActualWidth.
            if (mGesWidth != grd.Width)
            {
                ReadjustActualWidths();
            }

            // Watching each column's ActualWidth lets a user drag-resize mark the widths as
            // changed for Save.
            DependencyPropertyDescriptor dpd = DependencyPropertyDescriptor.FromProperty(DataGridColumn.ActualWidthProperty, typeof(DataGridColumn));
            foreach (DataGridColumn dgc in grd.Columns)
            {
                dpd.AddValueChanged(dgc, ColumnWidthPropertyChanged);
            }

            // Lets the last visible column absorb the space the others leave.
            clsExpandableOptions.ResizeLastColumn(grd);
        }

        /// <summary>
        /// Creates one preview column bound to the field named after the column, plus a matching
        /// string column in mDT. The basis width is grd.Width if set, otherwise ActualWidth, less
        /// 15 px: with grd.Width 615 and DruckWidth 20 the column is 20 % of 600, i.e. 120 px.
        /// </summary>
        public void AddColumn(MibelixDataGridBase grd, Mibelix.Banco.Serialize.GridColumn asp, bool chk, int pos)
        {
            DataGridTextColumn col = new DataGridTextColumn();
            Binding bind = null;

            double ActualWidth = grd.ActualWidth;
            if (!double.IsNaN(grd.Width))
                ActualWidth = grd.Width;

            ActualWidth -= 15;

            col.Header = asp.Name;

            col.DisplayIndex = pos;
            col.Visibility = chk ? Visibility.Visible : Visibility.Collapsed;

            // Without a positive print width the column keeps its stored screen width and unit.
            if (asp.DruckWidth <= 0)
            {
                col.Width = new DataGridLength(asp.Width, asp.WidthUnit);
            }
            else
            {
                col.Width = new DataGridLength((asp.DruckWidth * ActualWidth) / 100, DataGridLengthUnitType.Pixel);
            }

            // Amount headers get the amount minimum width and style variant 1 for header and
            // cells, date headers get the date minimum width, and all others get only the binding
            // and cell style 0.
            switch (col.Header)
            {
                case "Betrag":
                case "Betrag (Brutto)":
                case "Betrag EUR":
                case "Saldo":
                case "Haben":
                case "Soll":
                case "Summe":
                case "Summe/Jahr (EUR)":
                case "Kurspreis":
                case "Kaufkurs":
                case "Kaufwert":
                case "Performanz (%)":
                case "Differenz absolut":
                case "Differenz in %":
                case "Mwst":
                    col.MinWidth = BETRAG_MINWIDTH;
                    col.HeaderStyle = MibelixStyles.DataGridHeaderStyle(grd, 1, true);
                    col.ElementStyle = MibelixStyles.StandardDataGridCellStyle(grd, 1);

                    bind = new Binding(asp.Name);
                    col.Binding = bind;
                    break;
                case "Buchungsdatum":
                case "Wertstellungsdatum":
                case "Kaufdatum":
                case "Kursdatum":
                case "Ausführungs-Datum":
                case "Datum":
                case "Stand":
                case "Uhrzeit":
                case "Skontodatum":
                case "Fällig am":
                case "Nächste":
                case "Letztmals":
                case "Erstellt am":
                case "Erstmalig":
                case "Letztmalig":
                case "Buchung":
                case "Wert":
                    col.MinWidth = DATE_MINWIDTH;

                    bind = new Binding(asp.Name);
                    col.Binding = bind;

                    col.ElementStyle = MibelixStyles.StandardDataGridCellStyle(grd, 0);
                    break;
                default:
                    {
                        bind = new Binding(asp.Name);
                        col.Binding = bind;

                        col.ElementStyle = MibelixStyles.StandardDataGridCellStyle(grd, 0);
                        break;
                    }
            }
            
            // Adds the numeric width value whatever its unit.
            mGesWidth += col.Width.Value;
            mDT.Columns.Add(col.Header.ToString(), typeof(string));

            grd.Columns.Add(col);
        }

        /// <summary>
        /// With a name given, spreads that column's width evenly over the visible columns: a 120 px
        /// column and 4 visible columns give 30 px, taken from each visible pixel-width column when
        /// IsChecked and added otherwise. Star or auto columns are left alone, and in every case
        /// the last visible column becomes star-sized.
        /// </summary>
        public void ResizeColumns(MibelixDataGridBase grd, string name = "", bool IsChecked = false)
        {
            int iVisible = 0;
            double dBreite = 0.0;
            if (!string.IsNullOrEmpty(name))
            {
                foreach (DataGridTextColumn dg in grd.Columns)
                {
                    if (dg.Visibility == Visibility.Visible)
                    {
                        iVisible++;
                        if (dg.Header.ToString() == name)
                        {
                            dBreite = dg.Width.Value;
                        }
                    }
                    else
                    {
                        if (dg.Header.ToString() == name)
                        {
                            dBreite = dg.Width.Value;
                        }
                    }
                }

               double tmp = dBreite / iVisible;
               if (IsChecked) tmp = tmp * -1;

               foreach (DataGridTextColumn dg in grd.Columns)
               {
                   if (dg.Visibility == Visibility.Visible)
                   {
                       if (dg.Width.UnitType == DataGridLengthUnitType.Pixel)
                           dg.Width = new DataGridLength(dg.Width.Value + tmp);
                   }
               }
            }

            ResizeLastColumn(grd);
        }

        /// <summary>
        /// Scans from the right and turns the first visible column it meets into a star column,
        /// with its current value as the star weight.
        /// </summary>
        public void ResizeLastColumn(MibelixDataGridBase grd)
        {
            for (int i = grd.Columns.Count - 1; i > -1; i--)
            {
                if (grd.Columns[i].Visibility == Visibility.Visible)
                {
                    grd.Columns[i].Width = new DataGridLength(grd.Columns[i].Width.Value, DataGridLengthUnitType.Star);
                    return;
                }
            }
        }

        /// <summary>
        /// Makes the positive DruckWidth values add up to exactly 100. It moves every column not on
        /// the fixed list by one point per pass in the needed direction, e.g. 97 with free columns
        /// A and B goes A to 98, B to 99, then A to 100.
        /// </summary>
        private void ReadjustColumns()
        {
            double dTotal = 0;
            int direction = 1;

            foreach (GridColumn asp in mSpalte)
            {
                if (asp.DruckWidth <= 0) continue;
                dTotal += asp.DruckWidth;
            }

            if (dTotal == 100) return;
            if (dTotal > 100) direction = -1;

            // Totals below 10 come before the loop, so sets where nearly nothing has a print width
            // are left as they are.
            if (dTotal < 10) return;        // irgendwas ist hier falsch gelaufen, daher abbrechen

            int iWhile = 0;
            while (dTotal != 100)
            {
                foreach (GridColumn asp in mSpalte)
                {
                    if (asp.DruckWidth <= 0) continue;
                    if (dTotal == 100) break;
                    // iWhile counts visits to fixed amount and date columns across all passes;
                    // once it exceeds the number of columns the method returns with the total as
                    // it stands.
                    if (iWhile > mSpalte.Count) return;

                    switch (asp.Name)
                    {
                        case "Nr":
                        case "Betrag":
                        case "Betrag (Brutto)":
                        case "Betrag EUR":
                        case "Saldo":
                        case "Haben":
                        case "Soll":
                        case "Summe":
                        case "Summe/Jahr (EUR)":
                        case "Kurspreis":
                        case "Kaufkurs":
                        case "Kaufwert":
                        case "Performanz (%)":
                        case "Differenz absolut":
                        case "Differenz in %":
                        case "Mwst":
                        case "Buchungsdatum":
                        case "Wertstellungsdatum":
                        case "Kaufdatum":
                        case "Kursdatum":
                        case "Ausführungs-Datum":
                        case "Datum":
                        case "Stand":
                        case "Uhrzeit":
                        case "Skontodatum":
                        case "Fällig am":
                        case "Nächste":
                        case "Letztmals":
                        case "Erstellt am":
                        case "Erstmalig":
                        case "Letztmalig":
                        case "Buchung":
                        case "Wert":
                            iWhile++;
                            break;
                        default:
                            asp.DruckWidth += direction;
                            dTotal += direction;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Brings the pixel widths of the selected preview columns to the grid's whole-pixel width.
        /// It changes columns not on the fixed list by 1 px per pass and stops when no column can
        /// change.
        /// </summary>
        private void ReadjustActualWidths()
        {
            double Gesamt = 0;
            int direction = 1;
            bool bFound = false;

            // Selection here uses the same DruckWidth and Flag rule as AddDruckColumns, so only
            // columns that were added visibly are summed.
            foreach (GridColumn gc in mSpalte)
            {
                bFound = false;
                if (gc.DruckWidth < 0)
                {
                    if ((gc.Flag & 1) == 1)
                    {
                        bFound = true;
                    }
                }
                else if (gc.DruckWidth > 0)
                {
                    bFound = true;
                }

                if (bFound)
                {
                    foreach (DataGridColumn dgc in grd.Columns)
                    {
                        if (dgc.Header.ToString() == gc.Name)
                        {
                            Gesamt += dgc.Width.Value;
                            break;
                        }
                    }
                }
            }

            int iButtonBreite = (int)grd.ActualWidth;
            if (!double.IsNaN(grd.Width))
                iButtonBreite = (int)grd.Width;

            if (Gesamt == iButtonBreite) return;
            if (Gesamt > iButtonBreite) direction = -1;

            // Truncating lets the loop compare whole numbers: 603.7 against 600 becomes 603 and
            // takes three steps of -1.
            Gesamt = (int)Gesamt;

            while (Gesamt != iButtonBreite)
            {
                bool bChanged = false;
                foreach (GridColumn gc in mSpalte)
                {
                    if (Gesamt == iButtonBreite)
                    {
                        break;
                    }

                    // Negative print widths count only with Flag bit 1, and zero is skipped.
                    if (gc.DruckWidth < 0)
                    {
                        if ((gc.Flag & 1) == 1) { }
                        else
                            continue;
                    }
                    else if (gc.DruckWidth <= 0)
                    {
                        continue;
                    }

                    switch (gc.Name)
                    {
                        case "Nr":
                        case "Betrag":
                        case "Betrag (Brutto)":
                        case "Betrag EUR":
                        case "Saldo":
                        case "Haben":
                        case "Soll":
                        case "Summe":
                        case "Summe/Jahr (EUR)":
                        case "Kurspreis":
                        case "Kaufkurs":
                        case "Kaufwert":
                        case "Performanz (%)":
                        case "Differenz absolut":
                        case "Differenz in %":
                        case "Mwst":
                        case "Buchungsdatum":
                        case "Wertstellungsdatum":
                        case "Kaufdatum":
                        case "Kursdatum":
                        case "Ausführungs-Datum":
                        case "Datum":
                        case "Stand":
                        case "Uhrzeit":
                        case "Skontodatum":
                        case "Fällig am":
                        case "Nächste":
                        case "Letztmals":
                        case "Erstellt am":
                        case "Erstmalig":
                        case "Letztmalig":
                        case "Buchung":
                        case "Wert":
                        // Anzahl and STK are also kept at their width here, although
                        // ReadjustColumns does not exempt them.
                        case "Anzahl":
                        case "STK":
                            break;
                        default:
                            {
                                foreach (DataGridColumn dgc in grd.Columns)
                                {
                                    if (dgc.Header.ToString() == gc.Name)
                                    {
                                        // Builds a pixel-unit length from the current value, so a
                                        // star or auto column becomes a fixed pixel column once it
                                        // is nudged.
                                        dgc.Width = new DataGridLength(dgc.Width.Value + direction);
                                        break;
                                    }
                                }

                                Gesamt += direction;
                                bChanged = true;
                                break;
                            }
                    }
                }

                // With only fixed or unselected columns no pass can change anything, and this ends
                // the loop.
                if (!bChanged) break;
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

		/// <summary>
		/// Saves before setting DialogResult, which needs the window to have been opened with
		/// ShowDialog.
		/// </summary>
		private void btnOK_Click(object sender, RoutedEventArgs e)
		{
            Save();
            this.DialogResult = true;
			this.Close();
		}

        /// <summary>
        /// Esc closes and Enter saves on key release; with either Ctrl key held, S saves and A
        /// closes.
        /// </summary>
        private void Window_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                btnClose_Click(null, null);
            else if (e.Key == Key.Return)
                btnOK_Click(null, null);

            if (((e.KeyboardDevice.IsKeyDown(Key.LeftCtrl)) || (e.KeyboardDevice.IsKeyDown(Key.RightCtrl))))
            {
                if (e.Key == Key.S)
                    btnOK_Click(null, null);
                else if (e.Key == Key.A)
                    btnClose_Click(null, null);
            }
        }

        /// <summary>
        /// "ok" saves and sets DialogResult; any key, including "cancel", then closes the window.
        /// </summary>
        private void tbUnten_Click(string key)
        {
            switch (key)
            {
                case "ok":
                    Save();
                    DialogResult = true;
                    break;
                case "cancel":
                    break;
            }
            this.Close();
        }

        /// <summary>
        /// Runs only after a check box change or a column resize. It reads each check box in both
        /// panels, finds its column through GetChkName, and sets DruckWidth from the preview grid
        /// for checked boxes and to 0 for unchecked ones. If the widths then do not add up to 100,
        /// ReadjustColumns spreads the difference, e.g. 98 gives 2 points to free columns.
        /// </summary>
        private void Save()
        {
            int chks = 0;
            int dgWidth = 0;
            if (bDruckWidthChanged)
            {
                foreach (MibelixCheckBox chk in spDruckCol1.Children)
                {
                    foreach (GridColumn gc in mSpalte)
                    {
                        if (gc.Name == GetChkName(chk.Name))
                        {
                            if (chk.IsChecked.Value)
                            {
                                gc.DruckWidth = clsExpandableOptions.GetDruckWidth(gc.Name, grd);
                                chks++;
                                dgWidth += gc.DruckWidth;
                            }
                            else
                                gc.DruckWidth = 0;

                            break;
                        }
                    }
                }

                foreach (MibelixCheckBox chk in spDruckCol2.Children)
                {
                    foreach (GridColumn gc in mSpalte)
                    {
                        if (gc.Name == GetChkName(chk.Name))
                        {
                            if (chk.IsChecked.Value)
                            {
                                gc.DruckWidth = clsExpandableOptions.GetDruckWidth(gc.Name, grd);
                                chks++;
                                dgWidth += gc.DruckWidth;
                            }
                            else
                                gc.DruckWidth = 0;
                            
                            break;
                        }
                    }
                }

                // Konto has no check box in transaction mode, so its width is read here; the outer
                // loop stops after the first box because bFound is set, and it only runs if the
                // first panel has any box.
                if (_IsUms && _IsKontoVisible)
                {
                    bool bFound = false;
                    foreach (MibelixCheckBox achk in spDruckCol1.Children)
                    {
                        if (bFound) break;
                        foreach (GridColumn agc in mSpalte)
                        {
                            if (agc.Name == "Konto")
                            {
                                agc.DruckWidth = clsExpandableOptions.GetDruckWidth(agc.Name, grd);
                                chks++;
                                dgWidth += agc.DruckWidth;
                                bFound = true;
                                break;
                            }
                        }
                    }
                }

                if (chks > 0)
                {
                    if (dgWidth != 100)
                        ReadjustColumns();
                }
            }
        }

        /// <summary>
        /// Switching orientation scales the grid from its current ActualWidth by LandscapeFactor,
        /// e.g. 600 px becomes 900 px in landscape and back to 600 px in portrait, then rebuilds
        /// columns and the preview row.
        /// </summary>
        private void cboLandscape_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!mLoaded) return;

            if (cboLandscape.SelectedIndex == 0)
            {
                grd.Width = grd.ActualWidth / LandscapeFactor;
                _Hochformat = true;
            }
            else
            {
                grd.Width = grd.ActualWidth * LandscapeFactor;
                _Hochformat = false;
            }

            // Unlike chkDruckOnClick, this clears grd.Columns directly; mDT must be cleared as
            // well so AddColumn can add the names again.
            grd.Columns.Clear();
            mDT.Columns.Clear();

            AddDruckColumns();

            if (_IsUms && _ums != null)
                ShowUmsatz();
            else if (_IsKonto && _Konto != null)
                ShowKonto();
            else
            {
                if (_dr != null)
                    ShowVorschau();
            }

        }

        /// <summary>
        /// Attaches width watchers to the current columns, then clears the flag, so Save acts only
        /// on width changes made after this press.
        /// </summary>
        private void grd_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DependencyPropertyDescriptor dpd = DependencyPropertyDescriptor.FromProperty(DataGridColumn.ActualWidthProperty, typeof(DataGridColumn));
            foreach (DataGridColumn dgc in grd.Columns)
            {
                dpd.AddValueChanged(dgc, ColumnWidthPropertyChanged);
            }

            bDruckWidthChanged = false;
        }

        private void ColumnWidthPropertyChanged(object sender, EventArgs e)
        {
            bDruckWidthChanged = true;
        }


        /// <summary>
        /// Fills the single preview row from the transaction; each mDT column is matched by name,
        /// and a name with no case stays empty.
        /// </summary>
        private void ShowUmsatz()
        {
            mDT.Rows.Clear();
            mDT.Rows.Add(mDT.NewRow());
            foreach (DataColumn dc in mDT.Columns)
            {
                switch (dc.ColumnName)
                {
                    case "Konto":
                        // The preview shows a placeholder made of a fixed text and the account ID.
                        mDT.Rows[0][dc.Ordinal] = "Kontoname " + _ums.KontoID.ToString();
                        break;
                    case "Buchung":
                        mDT.Rows[0][dc.Ordinal] = MibelixProcs.ConvHbci2DateString(_ums.Buchungsdatum);
                        break;
                    case "Wert":
                        mDT.Rows[0][dc.Ordinal] = MibelixProcs.ConvHbci2DateString(_ums.Wertstellungsdatum);
                        break;
                    case "Kategorie":
                        mDT.Rows[0][dc.Ordinal] = _ums.KatName;
                        break;
                    case "Name":
                        mDT.Rows[0][dc.Ordinal] = _ums.Name;
                        break;
                    case "Verwendungszweck":
                        mDT.Rows[0][dc.Ordinal] = _ums.Verwendungszweck;
                        break;
                    case "Notiz":
                        mDT.Rows[0][dc.Ordinal] = _ums.Notiz;
                        break;
                    case "Saldo":
                        mDT.Rows[0][dc.Ordinal] = MibelixProcs.FormatBetragOut(_ums.Saldo);
                        break;
                    case "Betrag":
                        mDT.Rows[0][dc.Ordinal] = MibelixProcs.FormatBetragOut(_ums.Betrag);
                        break;
                    case "Soll":
                        // Soll is filled only for negative amounts and Haben only for positive
                        // ones, so an amount of zero leaves both empty.
                        if (_ums.Betrag < 0)
                            mDT.Rows[0][dc.Ordinal] = MibelixProcs.FormatBetragOut(_ums.Soll);
                        break;
                    case "Haben":
                        if (_ums.Betrag > 0)
                            mDT.Rows[0][dc.Ordinal] = MibelixProcs.FormatBetragOut(_ums.Haben);
                        break;
                    case "Währung":
                        mDT.Rows[0][dc.Ordinal] = _ums.Währung;
                        break;
                    case "Buchungstext":
                        mDT.Rows[0][dc.Ordinal] = _ums.Buchungstext;
                        break;
                    case "IBAN":
                        mDT.Rows[0][dc.Ordinal] = _ums.Kontonummer;
                        break;
                    case "BIC":
                        mDT.Rows[0][dc.Ordinal] = _ums.BLZ_Konto;
                        break;
                    case "Primanota":
                        mDT.Rows[0][dc.Ordinal] = _ums.Primanota;
                        break;
                    case "EndToEndID":
                        mDT.Rows[0][dc.Ordinal] = _ums.EndToEndID;
                        break;
                    case "Kostenstelle":
                        mDT.Rows[0][dc.Ordinal] = _ums.Kostenstelle;
                        break;
                    case "Steuer":
                        mDT.Rows[0][dc.Ordinal] = _ums.Steuer;
                        break;
                }
            }

            // Assigning the view and refreshing makes the grid re-read the rebuilt columns and the
            // new row.
            grd.ItemsSource = mDT.DefaultView;
            grd.Items.Refresh();
        }

        /// <summary>
        /// Fills the single preview row from the account; only Konto, Stand, Uhrzeit and Saldo get
        /// values.
        /// </summary>
        private void ShowKonto()
        {
            mDT.Rows.Clear();
            mDT.Rows.Add(mDT.NewRow());
            foreach (DataColumn dc in mDT.Columns)
            {
                switch (dc.ColumnName)
                {
                    case "Konto":
                        mDT.Rows[0][dc.Ordinal] = _Konto.Kontoname;
                        break;
                    case "Stand":
                        mDT.Rows[0][dc.Ordinal] = MibelixProcs.ConvHbci2DateString(_Konto.Stand);
                        break;
                    case "Uhrzeit":
                        mDT.Rows[0][dc.Ordinal] = MibelixProcs.ConvTime2String(_Konto.Uhrzeit);
                        break;
                    case "Saldo":
                        mDT.Rows[0][dc.Ordinal] = MibelixProcs.FormatBetragOut(_Konto.Saldo);
                        break;
                }
            }
         
            grd.ItemsSource = mDT.DefaultView;
            grd.Items.Refresh();
        }

        /// <summary>
        /// Copies the matching fields of the given DataRow into the preview row. Amount columns are
        /// formatted from the value's text, date columns are converted, and others are copied as
        /// they are. Source columns without a preview column of the same name are ignored.
        /// </summary>
        private void ShowVorschau()
        {
            mDT.Rows.Clear();
            mDT.Rows.Add(mDT.NewRow());
            foreach (DataColumn dcOut in _dr.Table.Columns)
            {
                foreach (DataColumn dcIn in mDT.Columns)
                {
                    if (dcIn.ColumnName == dcOut.ColumnName)
                    {
                        switch (dcIn.ColumnName)
                        {
                            case "Betrag":
                            case "Betrag (Brutto)":
                            case "Betrag EUR":
                            case "Saldo":
                            case "Haben":
                            case "Soll":
                            case "Summe":
                            case "Summe/Jahr (EUR)":
                            case "Kurspreis":
                            case "Kaufkurs":
                            case "Kaufwert":
                            case "Performanz (%)":
                            case "Differenz absolut":
                            case "Differenz in %":
                            case "Mwst":
                                mDT.Rows[0][dcIn.Ordinal] = MibelixProcs.FormatBetragOut(_dr[dcOut.Ordinal].ToString());
                                break;
                            case "Buchungsdatum":
                            case "Wertstellungsdatum":
                            case "Kaufdatum":
                            case "Kursdatum":
                            case "Ausführungs-Datum":
                            case "Datum":
                            case "Stand":
                            case "Uhrzeit":
                            case "Skontodatum":
                            case "Fällig am":
                            case "Nächste":
                            case "Letztmals":
                            case "Erstellt am":
                            case "Erstmalig":
                            case "Letztmalig":
                            case "Buchung":
                            case "Wert":
                                mDT.Rows[0][dcIn.Ordinal] = MibelixProcs.ConvHbci2DateString(_dr[dcOut.Ordinal].ToString());
                                break;
                            default:
                                mDT.Rows[0][dcIn.Ordinal] = _dr[dcOut.Ordinal];
                                break;
                        }
                        // Column names in a DataTable are unique, so the search stops at the first
                        // match.
                        break;
                    }
                }
            }

            grd.ItemsSource = mDT.DefaultView;
            grd.Items.Refresh();
        }

        /// <summary>
        /// Scales every visible column by one factor so their widths fill the grid minus 2 px: on a
        /// 602 px grid, columns of 200 and 250 become about 266.7 and 333.3. Always returns true.
        /// </summary>
        public bool ResizeColumns()
        {
            double AktGridWidth = grd.ActualWidth - 2;
            double AktWidth = 0;
            foreach (DataGridColumn dgc in grd.Columns)
            {
                if (dgc.Visibility == Visibility.Visible)
                {
                    AktWidth += dgc.ActualWidth;
                }
            }

            if (AktWidth != AktGridWidth)
            {
                if (AktGridWidth > 0)
                {
                    double multi = AktGridWidth / AktWidth;

                    for (int i = grd.Columns.Count - 1; i > -1; i--)
                    {
                        if (grd.Columns[i].Visibility == Visibility.Visible)
                        {
                            grd.Columns[i].Width = new DataGridLength(grd.Columns[i].ActualWidth * multi, DataGridLengthUnitType.Pixel);
                        }
                    }
                }
            }

            return true;
        }
    }
}
