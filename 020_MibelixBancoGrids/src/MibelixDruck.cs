/*
 * Builds print previews from on-screen WPF grids: a general grid table, a transaction list, an
 * account list and a multi-page analysis matrix. Each is laid out either from the grid's on-screen
 * column widths or, when any column setting has a positive DruckWidth, from those percentage
 * widths. Every public entry point copies its arguments into shared static fields, replaces null
 * header, footer and block-header arrays with blanks, loads the page design through PrintInit,
 * writes the page header and footer, builds its tables inside one block and calls ShowPreview. The
 * column-setup step of each path fills mColFlags, lPrintColumns and the width fields that its row
 * step then reads, so setup must run first. Exceptions are caught at the entry point, which resets
 * the wait cursor, copies the director's log to the clipboard when it has entries and shows the
 * error text.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Auswertung;
using Mibelix.Banco.Print;
using Mibelix.Banco.Print.Drawing;
using Mibelix.Banco.Print.Objects;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Serialize;
using System.Linq;

namespace Mibelix.Banco.Grids
{
    /// <summary>
    /// Klasse für alle MibelixDatageids Druckfunktionen
    /// </summary>
    public static class MibelixDruck
    {
        /// <summary>
        /// Grid whose columns, cell contents and items are read while printing; every entry point
        /// overwrites it with its own grid.
        /// </summary>
        private static DataGrid mGrid;
        /// <summary>
        /// DataTable bound to the grid. GetDruckText falls back to it when a cell cannot be read
        /// from the grid, and PrintAllRows takes its row count from it outside Rueck_SammelUms
        /// mode.
        /// </summary>
        private static DataTable mTable;
        /// <summary>
        /// Transaction list indexed by row number in PrintUmsRow, PrintUmsRowKunde and
        /// PrintUmsAnfangssaldo.
        /// </summary>
        private static Umsaetze mUmsaetze;
        /// <summary>
        /// Options of the current print job; helpers called later read Einzeilig and Querformat
        /// from here rather than taking them as parameters.
        /// </summary>
        private static DruckOptionen _opt;
        /// <summary>
        /// Row indices printed when the print range is the marking; the transaction path ignores it
        /// and tests each item's IsSelected instead.
        /// </summary>
        private static List<int> mSelRows = new List<int>();
        /// <summary>
        /// One format flag per column, appended in column order by the init methods; GetDruckText
        /// treats flag 1 as a compact date that must be converted before printing. Druck and
        /// DruckAuswertung replace it with a new list before their init step.
        /// </summary>
        private static List<int> mColFlags = new List<int>(); // Spaltenformat-Flag
        /// <summary>
        /// Column settings (name, type, flag, alignment, index, print width). A positive DruckWidth
        /// on any entry switches the general, account and analysis paths to their percentage-based
        /// layouts.
        /// </summary>
        private static List<GridColumn> mlColumns = new List<GridColumn>();
        /// <summary>
        /// Number of transaction rows the transaction loops walk; DruckUms sets it from the
        /// transaction list when no table is given and from the grid item count otherwise.
        /// </summary>
        private static int UmsCount = 0;

        /// <summary>
        /// Lowest width a Buchung or Wert column may get in the transaction layouts; narrower
        /// screen or percentage widths are raised to it.
        /// </summary>
        private const int DATE_MINWIDTH = 180;
        /// <summary>
        /// Lowest width a Betrag, Saldo, Haben or Soll column may get in the transaction layouts.
        /// </summary>
        private const int BETRAG_MINWIDTH = 180;
        private const int KONTO_MINWIDTH = 250;
        /// <summary>
        /// Preformatted total strings read by PrintSums in depot mode: index 0 for Saldo, 1 for
        /// Differenz absolut, 2 for Differenz in %, 3 for Kaufwert.
        /// </summary>
        private static string[] DepotSumme;
        /// <summary>
        /// Total printable table width in landscape; column widths are scaled or computed as
        /// percentages of this value.
        /// </summary>
        private static int Q_WIDTH = 2700;
        /// <summary>
        /// Total printable table width in portrait, used the same way as Q_WIDTH.
        /// </summary>
        private static int H_WIDTH = 1800;
        private static string[] UmsSumme = new string[] { "Soll", "Haben", "Betrag" };
        /// <summary>
        /// Column headers whose cells are printed red when coloured amounts are on and the cell
        /// text contains a minus sign.
        /// </summary>
        private static string[] NegativeBetraege = new string[] { "Saldo", "Betrag", "Differenz absolut", "Differenz in %", "Performanz (%)" };
        /// <summary>
        /// True only while the overload that takes SummeWerte is running; it makes PrintSums print
        /// DepotSumme instead of the computed column sums.
        /// </summary>
        private static bool bDepotDruck = false;

        /// <summary>
        /// Depot variant of Druck: stores the preformatted totals, raises the depot flag, and
        /// delegates to the general overload. That overload catches its own exceptions, so the flag
        /// is cleared again once it returns.
        /// </summary>
        public static void Druck(DataGrid grid, DataTable Table, DruckOptionen opt,
           List<int> selRows, List<GridColumn> lColumns, string[] BlockHeader, string[] Header, string[] Footer, string[] Summe, string[] SummeWerte)
        {
            DepotSumme = SummeWerte;
            bDepotDruck = true;
            Druck(grid, Table, opt,selRows,lColumns, BlockHeader,Header,Footer,Summe);
            bDepotDruck = false;
        }
        
        /// <summary>
        /// General grid print. It stores grid, table, selection and column settings in the shared
        /// fields, builds the page frame, fixes the column order from the grid, lets GetPrintTable
        /// choose the layout and fill the rows, then adds the block header and table and opens the
        /// preview.
        /// </summary>
        public static void Druck(DataGrid grid, DataTable Table, DruckOptionen opt,
            List<int> selRows, List<GridColumn> lColumns,string[] BlockHeader,string[] Header,string[] Footer,string[] Summe)
        {
            // A director exists from the start so the catch block has an object to read LogEntries
            // from; PrintInit replaces it with a configured one.
            PrintDirector pd = new PrintDirector();
            try
            {
                // The wait cursor is cleared both after the preview and in the catch block.
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

                // These width caches belong to the analysis layout; clearing them makes its first
                // slice compute the first-column width afresh.
                mFirstColWidth = 0;
                mLastGridWidth = 0;
                mGrid = grid;
                mTable = Table;
                mSelRows = selRows;
                mlColumns = lColumns;
                // The init methods only append, so a fresh list keeps flags from an earlier print
                // from shifting this print's indices.
                mColFlags = new List<int>();

                // Drucken
                Print.Print pr = new Print.Print();
                Table tb = new Table();

                // AddHeader below reads two entries, so the block header is padded: for example
                // {"Konten"} becomes {"Konten", ""}, and null becomes two blanks.
                if (BlockHeader == null) BlockHeader = new string[] { "", "" };
                if (BlockHeader.Length < 2) BlockHeader = new string[] { BlockHeader[0], "" };
                if (Header == null) Header = new string[] { "" };
                if (Footer == null) Footer = new string[] { "" };
                // An empty sum list makes the row methods skip all summing and the totals row.
                if (Summe == null) Summe = new string[0];
                
                _opt = opt;
                // PrintInit returns new print and director objects, so every setting on pd has to
                // follow this call.
                PrintInit(out pr, out pd);
                pd.EnableLog = true;
                pd.Landscape = opt.Querformat;
                // The header and footer arrays are never empty after the padding above, so both
                // are always drawn, possibly with blank lines.
                if (Header.Length > 0) PrintHeader(pd, Header);
                if (Footer.Length > 0) PrintFooter(pd, Footer);
                // All content of this print goes into this one block; the table is added at the
                // end.
                Block bl = pd.NewBlock("Tabelle", "1");

                tb = pd.CreateTable(1);
                tb.AutoRowHeight = true;

                MibelixSerializer _ser = BralaLia.Serializer;
                // The user option decides whether negative amounts get red text in all row and
                // total methods.
                mFarbig = _ser.CurUser.Option.Flag.DruckBetrFarbig;

                // Mibelix-Spalten in der Reihenfolge dem DataGrid anpassen
                _mSorted = mGrid.Columns.OrderBy(si => si.DisplayIndex).ToList();

                // The column order used from here on is _mSorted, the grid columns sorted by
                // DisplayIndex, so a column the user dragged prints where it shows on screen. The
                // Markierung range prints only the rows in mSelRows.
                tb = GetPrintTable(pd, opt.Bereich == DruckBereich.Markierung, Summe);

                bl.AddHeader(1, BlockHeader[0], BlockHeader[1]);
                bl.AddTable(tb);

                // Opens the preview; printing or export happens from there.
                pr.ShowPreview(pd);

                System.Windows.Input.Mouse.OverrideCursor = null;
            }
            catch (Exception e)
            {
                System.Windows.Input.Mouse.OverrideCursor = null;
                // With log entries present they go to the clipboard and the message says so;
                // without them only the exception text is shown.
                if (string.IsNullOrEmpty(pd.LogEntries))
                {
                    MessageBox.Show("Ein Fehler ist aufgetreten!\r\n\r\n" + e.ToString(), "MibelixGrids:Druck", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                else
                {
                    MibelixProcs.SetClipboardText(pd.LogEntries);
                    MessageBox.Show("Ein Fehler ist aufgetreten!\r\nProtokoll:\r\nDas erweiterte Protokoll befindet sich in der Zwischenablage. Bitte dieses bei Bedarf dem Support zukommen lassen. \r\n\r\n" + e.ToString(), "MibelixGrids:Druck", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
        }

        public static bool IsAuswertung
        {
            get { return _IsAuswertung; }
            set { _IsAuswertung = value; }
        }

        /// <summary>
        /// Analysis variant that decides how analysis columns are aligned and how their cells are
        /// filled; DruckAuswertung sets it from the analysis data.
        /// </summary>
        public static Mibelix.Banco.Auswertung.Global.eVariante Variante
        {
            get { return _Variante; }
            set { _Variante = value; }
        }

        /// <summary>
        /// Write-only access to the column settings; each entry point overwrites them again with
        /// its own argument.
        /// </summary>
        public static List<GridColumn> Columns
        {
            set { mlColumns = value; }
        }

        private static Auswertung.Global.eVariante _Variante;
        private static AuswData _ausw;
        private static bool _IsAuswertung = false;
        /// <summary>
        /// Printed width of the analysis label column, computed on the first slice of a print and
        /// reused on later slices so the label column keeps one width across pages.
        /// </summary>
        private static double mFirstColWidth = 0;
        /// <summary>
        /// Sum of on-screen widths of the first analysis slice; later slices compare their own sum
        /// to it to scale their total width.
        /// </summary>
        private static double mLastGridWidth = 0;
        /// <summary>
        /// Index of the widest printed transaction column other than the last one; the
        /// opening-balance label and the income and expense labels are written there.
        /// </summary>
        private static int mMaxColumnWidth = 0;
        /// <summary>
        /// Copy of the user option for red amounts, set by each entry point.
        /// </summary>
        private static bool mFarbig = false;
        /// <summary>
        /// Colour used for all negative and debit amounts.
        /// </summary>
        private static System.Drawing.Color COLOR_SALDO_ROT = System.Drawing.Color.Red;
        // Mibelix-Spalten in der Reihenfolge dem DataGrid anpassen
        static List<DataGridColumn> _mSorted = null;
        /// <summary>
        /// True when the transaction list is sorted descending; it reverses the print loop and
        /// picks the opening balance from the other end of the list.
        /// </summary>
        private static bool UmsAbsteigend=false;
        /// <summary>
        /// Account list walked by the two account prints.
        /// </summary>
        private static Konten mKonten;
        /// <summary>
        /// Names of the columns with a positive DruckWidth, filled by the percentage-layout init
        /// methods; IsPrintColumn tests headers against it while rows are filled.
        /// </summary>
        static List<string> lPrintColumns = new List<string>(); // Spaltennamen der zu druckenden Spalten
        /// <summary>
        /// Printed column positions of Soll, Haben and Betrag, recorded by the transaction row
        /// methods so PrintUmsSums knows where to put each total; -1 means the column is not
        /// printed.
        /// </summary>
        static int SollColumn = -1;
        static int HabenColumn = -1;
        static int BetragColumn = -1;
        /// <summary>
        /// When false, the Konto column is left out of the percentage-based transaction layout even
        /// if it has a print width.
        /// </summary>
        private static bool mDruckKonto = false; // Konto in UmsTable wird nicht immer gedruckt

        #region Drucken
        /// <summary>
        /// Loads the print layout number from the settings and builds the design file path from it.
        /// A value outside 1 to 7 falls back to layout 1: a setting of 3 loads print3.xml, a
        /// setting of 9 loads print1.xml.
        /// </summary>
        private static void PrintInit(out Print.Print p, out PrintDirector pd)
        {
            p = null;
            pd = null;

            try
            {
                string sTemp;
                sTemp = BralaLia.GetSetting(BralaLia.mibelixSettings.PrintLayout);
                int iTemp = MibelixProcs.StringToInt(sTemp);
                // Only the range test uses the parsed number; a value in range is put into the
                // path as the stored text.
                if (iTemp < 1 || iTemp > 7) sTemp = "1";
                p = new Print.Print();
                pd = new PrintDirector();
                pd.DocumentName = "MIBELIX-BanCo";
                // The folder setting is concatenated as it is, so it must end with a path
                // separator for the file name to follow it.
                pd.DesignFilename = BralaLia.GetSetting(BralaLia.mibelixSettings.BankOFolder) + "Print\\print" + sTemp + ".xml";
                pd.IsPdfWithoutEncryption = true;
                pd.ShowTreeview = false;
            }
            catch (Exception e)
            {
                // The failure is rethrown with the full exception text as its message, which the
                // entry point's catch then shows.
                throw new Exception(e.ToString());
            }
        }

        private static Table PrintCreateTable(PrintDirector pd)
        {
            return pd.CreateTable(1);
        }

        /// <summary>
        /// Copies up to six header lines into the fixed six-slot array DrawHeader expects; missing
        /// lines become empty strings and lines past the sixth are dropped. For example {"A", "B"}
        /// becomes {"A", "B", "", "", "", ""}.
        /// </summary>
        private static void PrintHeader(PrintDirector pd, string[] sHeader, bool bUms = false)
        {
           
            Header h = pd.DefaultHeader;
            string[] Left = new string[6];

            Left[0] = sHeader.Length > 0 ? sHeader[0] : "";
            Left[1] = sHeader.Length > 1 ? sHeader[1] : "";
            Left[2] = sHeader.Length > 2 ? sHeader[2] : "";
            Left[3] = sHeader.Length > 3 ? sHeader[3] : "";
            Left[4] = sHeader.Length > 4 ? sHeader[4] : "";
            Left[5] = sHeader.Length > 5 ? sHeader[5] : "";

            h.DrawHeader(ref Left);
        }

        /// <summary>
        /// Builds the footer array the same way as the header, but copies only the first five
        /// lines; any further lines are ignored.
        /// </summary>
        private static void PrintFooter(PrintDirector pd,string[] sFooter)
        {
            Footer h = pd.DefaultFooter;
            string[] Left = new string[6];

            Left[0] = sFooter.Length > 0 ? sFooter[0] : "";
            Left[1] = sFooter.Length > 1 ? sFooter[1] : "";
            Left[2] = sFooter.Length > 2 ? sFooter[2] : "";
            Left[3] = sFooter.Length > 3 ? sFooter[3] : "";
            Left[4] = sFooter.Length > 4 ? sFooter[4] : "";

            h.DrawFooter(ref Left);
        }

        /// <summary>
        /// Chooses the layout: a single column with a positive DruckWidth switches to the
        /// percentage-based table, otherwise the columns follow the on-screen widths. Either way
        /// the print range then decides between the selected rows and all rows.
        /// </summary>
        private static Table GetPrintTable(PrintDirector pd, bool Selected, string[] sSumme)
        {
            foreach (GridColumn sc in mlColumns)
            {
                if (sc.DruckWidth > 0)
                {
                    return GetPrintTableKunde(pd, Selected, sSumme);
                }
            }
            
            Table tb = pd.CreateTable(1);
            tb.AutoRowHeight = true;
            InitColumns(ref tb, pd.Landscape);
            if (Selected) PrintSelectedRows(ref tb, sSumme);
            else PrintAllRows(ref tb, sSumme);

            return tb;
        }

        /// <summary>
        /// Makes two passes over _mSorted. The first sums the on-screen widths of the visible
        /// printable columns and derives a scale factor; the second adds a table column for each of
        /// them with its scaled width and appends one format flag per grid column.
        /// </summary>
        private static void InitColumns(ref Table tb,bool Landscape)
        {
            TableColumn TC;

            double dWidth = 0;
            double dFactor = 0;
            
            // FIX_WIDTH is the width the printable columns must add up to.
            int FIX_WIDTH = Landscape ? Q_WIDTH : H_WIDTH;

            // Gesamtbreite ermitteln
            foreach (DataGridColumn dgc in _mSorted)
            {
                // The Status and Legende columns and, outside Rueck_SammelUms mode, checkbox
                // columns never print; every pass in the general layout applies this same filter
                // so that column counts match.
                if (dgc.Header.ToString() == "Status") continue;
                if (dgc.Header.ToString() == "Legende") continue;
                if (Global.gModus != MibelixGridBase.eModus.Rueck_SammelUms)
                {
                    // Checkbox columns are found by their type name inside the column's ToString
                    // text, not by a type test.
                    if (dgc.ToString().IndexOf("CheckBoxColumn") > -1) continue;
                }
                if (dgc.Visibility == Visibility.Visible) dWidth += dgc.ActualWidth;
            }
            // Example in portrait: visible widths 100, 200 and 300 give 1800 / 600 = 3, so the
            // printed widths become 300, 600 and 900.
            dFactor = FIX_WIDTH / dWidth;

            // Tabelleneinstellungen
            foreach (DataGridColumn dgc in _mSorted)
            {
                // Columns that are left out still append a 0 flag here.
                if (dgc.Header.ToString() == "Status")
                {
                    mColFlags.Add(0);
                    continue;
                }
                if (dgc.Header.ToString() == "Legende")
                {
                    mColFlags.Add(0);
                    continue;
                }
                if (Global.gModus != MibelixGridBase.eModus.Rueck_SammelUms)
                {
                    if (dgc.ToString().IndexOf("CheckBoxColumn") > -1)
                    {
                        mColFlags.Add(0);
                        continue;
                    }
                }

                if (dgc.Visibility == Visibility.Visible)
                {
                    string sColumnHeader = dgc.Header.ToString();
                    // A header that is a StackPanel shows up in ToString as a type name containing
                    // StackPanel, so its text is taken from the embedded TextBox through
                    // GetColumnHeader; such columns are left-aligned.
                    if (sColumnHeader.IndexOf("StackPanel") > 0)
                    {
                        sColumnHeader = GetColumnHeader(dgc);
                        // The scaled width is cut to an int, so the sum of printed widths can fall
                        // a few units short of FIX_WIDTH.
                        TC = tb.Columns.Add(sColumnHeader, sColumnHeader, (int)(dgc.ActualWidth * dFactor), eHorizontalAlignment.haLeft, eVerticalAlignment.vaCenter);
                    }
                    else TC = tb.Columns.Add(sColumnHeader, sColumnHeader, (int)(dgc.ActualWidth * dFactor), GetAlignment(dgc.Header.ToString()), eVerticalAlignment.vaCenter);

                    // Spaltenformat
                    foreach (GridColumn sc in mlColumns)
                    {
                        // The format flag comes from the Type of the first setting whose name
                        // equals the header; a visible column with no matching setting appends no
                        // flag.
                        if (sc.Name == sColumnHeader)
                        {
                            mColFlags.Add(sc.Type);
                            break;
                        }
                    }
                }
                else mColFlags.Add(0);
            }
        }

        /// <summary>
        /// Maps the stored alignment code: 2 centres, 1 right-aligns, any other value left-aligns.
        /// </summary>
        private static eHorizontalAlignment GetAlignment(int align)
        {
            switch (align)
            {
                case 2:
                    return eHorizontalAlignment.haCenter;
                case 1:
                    return eHorizontalAlignment.haRight;
                default:
                    return eHorizontalAlignment.haLeft;
            }
        }

        /// <summary>
        /// Looks up the first column setting with this exact name and converts its alignment code;
        /// a header with no setting prints left-aligned.
        /// </summary>
        public static eHorizontalAlignment GetAlignment(string Header)
        {
            // Alignment aus Grid-spalten laden
            foreach (GridColumn sc in mlColumns)
            {
                if (sc.Name == Header)
                {
                    return GetAlignment(sc.Align);
                }
            }
            return eHorizontalAlignment.haLeft;
        }
        /// <summary>
        /// Fixed alignment for the account columns by name; any other name is left-aligned.
        /// </summary>
        public static eHorizontalAlignment GetAlignmentKonto(string Header)
        {
            switch (Header)
            {
                case "Konto":
                    return eHorizontalAlignment.haLeft;
                case "Stand":
                case "Uhrzeit":
                    return eHorizontalAlignment.haCenter;
                case "Saldo":
                    return eHorizontalAlignment.haRight;
                default:
                    return eHorizontalAlignment.haLeft;
            }
        }

        private static void PrintSelectedRows(ref Table tb,string[] sSumme)
        {
            double[] dSumme;
            // Without sum names nothing is summed and the totals row is left out.
            bool bSumme = sSumme.Length > 0;
            int I = 0;
            string sHeader = "";

            // Array für Summenwerte vorbereiten
            if (bSumme)
            {
                // Counting the printable columns sizes the sum array; without sums the array stays
                // empty and is never indexed.
                foreach(DataGridColumn dgc in _mSorted)
                {
                    if (dgc.Header.ToString() == "Status") continue;
                    if (dgc.Header.ToString() == "Legende") continue;
                    // As in PrintAllRows, checkbox columns are kept in Rueck_SammelUms mode.
                    if (Global.gModus != MibelixGridBase.eModus.Rueck_SammelUms && dgc.ToString().IndexOf("CheckBoxColumn") > -1) continue;
                    if (dgc.Visibility == Visibility.Visible)
                    {
                        I++;
                    }
                }
            }
            dSumme = new double[I];

            // Each entry is a row index into the grid items, used as given, so the printed order
            // is the order of the list.
            foreach (int iRow in mSelRows)
            {
                TableRow tbRow = tb.Rows.Add();
                int Acol = 0;
                I = 0;
                foreach (DataGridColumn dgc in _mSorted)
                {
                    if (dgc.Header.ToString() == "Status") continue;
                    if (dgc.Header.ToString() == "Legende") continue;
                    if (Global.gModus != MibelixGridBase.eModus.Rueck_SammelUms && dgc.ToString().IndexOf("CheckBoxColumn") > -1) continue;
                    if (dgc.Visibility == Visibility.Visible)
                    {
                        // Acol is passed as the column position for reading and is also the target
                        // cell, so cell n of a printed row holds the nth printable grid column.
                        String sText = GetDruckText(iRow, Acol, dgc);
                        tbRow[Acol].Text = sText;
                        
                        // Top und Flop in Farbe?
                        if (mFarbig)
                        {
                            sHeader = dgc.Header.ToString();
                            // Colouring looks at the text only: any minus sign anywhere turns the
                            // cell red.
                            if (NegativeBetraege.Contains(sHeader))
                            {
                                if (sText.IndexOf("-") > -1) tbRow[Acol].FontColor = COLOR_SALDO_ROT;
                            }
                        }
                      
                        if (bSumme)
                        {
                            foreach (String s in sSumme)
                            {
                                if (dgc.Header.ToString() == s)
                                {
                                    // The selected-row path parses the cell text directly, while
                                    // PrintAllRows first strips letters and symbols with
                                    // RemoveAlpha.
                                    dSumme[I] += MibelixProcs.BetragWert(sText);
                                    break;
                                }
                            }
                        }
                        // Both counters advance only for printed columns, keeping the sum slot
                        // equal to the cell index that PrintSums writes to.
                        Acol++;
                        I++;
                    }
                }
            }

            // Summentabelle
            if (bSumme) PrintSums(ref tb, sSumme, dSumme);
        }

        /// <summary>
        /// Prints every row through the general layout, with the same column filter, colouring and
        /// summing as PrintSelectedRows.
        /// </summary>
        private static void PrintAllRows(ref Table tb,string[] sSumme)
        {
            double[] dSumme;
            bool bSumme = sSumme.Length > 0;
            int I = 0;
            string sHeader = "";

            // Array für Summenwerte vorbereiten
            if (bSumme)
            {
                foreach (DataGridColumn dgc in _mSorted)
                {
                    if (dgc.Header.ToString() == "Status") continue;
                    if (dgc.Header.ToString() == "Legende") continue;
                    if (Global.gModus != MibelixGridBase.eModus.Rueck_SammelUms)
                    {
                        if (dgc.ToString().IndexOf("CheckBoxColumn") > -1) continue;
                    }
                    if (dgc.Visibility == Visibility.Visible)
                    {
                        I++;
                    }
                }
            }
            dSumme = new double[I];

            // The row count comes from the table, except in Rueck_SammelUms mode where the grid's
            // item count is used.
            int iRowCount = mTable.Rows.Count;
            if (Global.gModus == MibelixGridBase.eModus.Rueck_SammelUms) iRowCount = mGrid.Items.Count;
            for (int i = 0; i < iRowCount; i++)
            {
                TableRow tbRow = tb.Rows.Add();
                int Acol = 0;
                I = 0;
                sHeader = "";
                foreach (DataGridColumn dgc in _mSorted)
                {
                    if (dgc.Header.ToString() == "Status") continue;
                    if (dgc.Header.ToString() == "Legende") continue;
                    if (Global.gModus != MibelixGridBase.eModus.Rueck_SammelUms)
                    {
                        if (dgc.ToString().IndexOf("CheckBoxColumn") > -1) continue;
                    }

                    if (dgc.Visibility == Visibility.Visible)
                    {
                        // i is both the table row index and the grid item index, so the two must
                        // match row for row.
                        String sText = GetDruckText(i, Acol, dgc);
                        // A null cell text ends this row early; the remaining cells of the row
                        // stay empty and the next row starts.
                        if (sText == null) break;
                        tbRow[Acol].Text = sText;

                        // Top und Flop in Farbe?
                        if (mFarbig)
                        {
                            sHeader = dgc.Header.ToString();
                            if (NegativeBetraege.Contains(sHeader))
                            {
                                if (sText.IndexOf("-") > -1) tbRow[Acol].FontColor = COLOR_SALDO_ROT;
                            }
                        }

                        if (bSumme)
                        {
                            foreach (String s in sSumme)
                            {
                                if (dgc.Header.ToString() == s)
                                {
                                    // RemoveAlpha keeps only digits, signs, commas and periods, so
                                    // a cell like "1.234,56 EUR" is parsed as "1.234,56".
                                    dSumme[I] += MibelixProcs.BetragWert(RemoveAlpha(sText));
                                    break;
                                }
                            }
                        }
                        Acol++;
                        I++;
                    }
                }
            }

            // Summentabelle
            if (bSumme) PrintSums(ref tb, sSumme, dSumme);
        }
        
        /// <summary>
        /// Appends the totals row under the table: cell 0 holds the italic label Gesamtsumme and
        /// each later cell either its sum or a blank. In depot mode the text comes from the
        /// preformatted DepotSumme strings chosen by column name, and the computed value only
        /// decides whether the cell stays blank.
        /// </summary>
        private static void PrintSums(ref Table tb,string[] sSumme, double[] dSumme)
        {
            // The first Add leaves an empty row as a gap; the second row carries the totals.
            TableRow tbRow = tb.Rows.Add();
            tbRow = tb.Rows.Add();
            tbRow[0].Font = eFont.foItalic;
            tbRow[0].Text = "Gesamtsumme";
            // The label spans three columns in Rueck_SammelUms mode and two in Rechnungen mode.
            if (Global.gModus == MibelixGridBase.eModus.Rueck_SammelUms) tbRow[0].Colspan = 3;
            else if (Global.gModus == MibelixGridBase.eModus.Rechnungen) tbRow[0].Colspan = 2;
            int I = -1;
            if (bDepotDruck)
            {
                int index = 0;
                foreach (double d in dSumme)
                {
                    // Example: sums {0, 150.5, 0} leave cell 1 with 150.5 formatted and cell 2
                    // blank, since a zero sum prints as an empty cell.
                    if (++I == 0)
                        // Spalte 1 enthält 'Gesamt'
                        continue;
                    if (d == 0)
                        tbRow[I].Text = "";
                    else
                    {
                        double sum = 0;
                        tbRow[I].Font = eFont.foItalic;
                        // Only Saldo, Differenz absolut, Differenz in % and Kaufwert get text; any
                        // other summed column gets italic style but no text. index selects which
                        // DepotSumme string the colour test below reads.
                        switch (tb.Columns[I].Name)
                        {
                            case "Saldo":
                                sum = MibelixProcs.BetragWert(DepotSumme[0]);
                                tbRow[I].Text = MibelixProcs.FormatBetragOut(sum, 3);
                                index = 0;
                                break;
                            case "Differenz absolut":
                                sum = MibelixProcs.BetragWert(DepotSumme[1]);
                                tbRow[I].Text = MibelixProcs.FormatBetragOut(sum, 3);
                                index = 1;
                                break;
                            case "Differenz in %":
                                sum = MibelixProcs.BetragWert(DepotSumme[2]);
                                tbRow[I].Text = MibelixProcs.FormatBetragOut(sum, 3);
                                index = 2;
                                break;
                            case "Kaufwert":
                                sum = MibelixProcs.BetragWert(DepotSumme[3]);
                                tbRow[I].Text = MibelixProcs.FormatBetragOut(sum, 3);
                                index = 3;
                                break;
                        }
                        // Farbe?
                        if (mFarbig)
                        {
                            // In depot mode red is decided by a minus sign in the preformatted
                            // string, not by the computed sum.
                            if (DepotSumme[index].IndexOf("-") > -1) tbRow[I].FontColor = COLOR_SALDO_ROT;
                        }
                    }

                }
            }
            else
            {
                // Allgemeiner Gebrauch
                foreach (double d in dSumme)
                {
                    if (++I == 0) continue;
                    if (d == 0) tbRow[I].Text = "";
                    else
                    {
                        tbRow[I].Font = eFont.foItalic;
                        // The computed sum is formatted here, so in this mode the totals reflect
                        // exactly the rows that were printed.
                        tbRow[I].Text = MibelixProcs.FormatBetragOut(d);
                        // Farbe?
                        if (mFarbig)
                        {
                            // Example: a sum of -20 prints red when coloured amounts are on; a sum
                            // of 20 keeps the default colour.
                            if (d < 0) tbRow[I].FontColor = COLOR_SALDO_ROT;
                        }
                    }
                }
            }
        }
        #endregion

        #region Kundendruck

        /// <summary>
        /// Percentage-based general layout; lPrintColumns is cleared first because InitColumnsKunde
        /// refills it and the row methods decide from it which grid columns to print.
        /// </summary>
        private static Table GetPrintTableKunde(PrintDirector pd, bool Selected, string[] sSumme)
        {
            lPrintColumns = new List<string>();
            Table tb = pd.CreateTable(1);
            tb.AutoRowHeight = true;
            // Row filling below walks the grid columns in display order and uses lPrintColumns to
            // pick cells, so column setup must run first.
            InitColumnsKunde(ref tb, pd.Landscape);
            if (Selected) PrintSelectedRowsKunde(ref tb, sSumme);
            else PrintAllRowsKunde(ref tb, sSumme);

            return tb;
        }

        /// <summary>
        /// Adds one table column for every setting with a positive DruckWidth, in Index order, with
        /// a width of DruckWidth percent of FIX_WIDTH, and records each name as printable. Settings
        /// without a print width append a 0 flag and no column.
        /// </summary>
        private static void InitColumnsKunde(ref Table tb, bool Landscape)
        {
            TableColumn TC;

            double dWidth = 50;
            int FIX_WIDTH = Landscape ? Q_WIDTH : H_WIDTH;

            // Tabelleneinstellungen
            List<GridColumn> listSorted = mlColumns.OrderBy(si => si.Index).ToList();
           
            foreach (GridColumn sc in listSorted)
            {
                if (sc.DruckWidth > 0)
                {
                    lPrintColumns.Add(sc.Name);
                    // Example in landscape: a DruckWidth of 25 gives 25 * 2700 / 100 = 675.
                    dWidth = sc.DruckWidth * FIX_WIDTH / 100;
                    TC = tb.Columns.Add(sc.Name, sc.Name, (int)dWidth, GetAlignment(sc.Name), eVerticalAlignment.vaCenter);
                    // Spaltenformat
                    mColFlags.Add(sc.Type);
                }
                else mColFlags.Add(0);

            }
        }

        /// <summary>
        /// Like PrintSelectedRows, except that a column prints when its header is in lPrintColumns
        /// rather than when it is visible on screen.
        /// </summary>
        private static void PrintSelectedRowsKunde(ref Table tb, string[] sSumme)
        {
            double[] dSumme;
            bool bSumme = sSumme.Length > 0;
            int I = 0;
            string sHeader = "";

            // Array für Summenwerte vorbereiten
            if (bSumme)
            {
                foreach (DataGridColumn dgc in _mSorted)
                {
                    sHeader = dgc.Header.ToString();
                    if (sHeader == "Status") continue;
                    if (sHeader == "Legende") continue;
                    if (Global.gModus != MibelixGridBase.eModus.Rueck_SammelUms && dgc.ToString().IndexOf("CheckBoxColumn") > -1) continue;
                    // Only the names in lPrintColumns count here, so the sum array has one slot
                    // per printed column.
                    if (IsPrintColumn(sHeader))
                    {
                        I++;
                    }
                }
            }
            dSumme = new double[I];

            // Cells are placed in grid display order, one after another, for each header found in
            // lPrintColumns.
            foreach (int iRow in mSelRows)
            {
                TableRow tbRow = tb.Rows.Add();
                int Acol = 0;
                I = 0;
                foreach (DataGridColumn dgc in _mSorted)
                {
                    sHeader = dgc.Header.ToString();
                    if (sHeader == "Status") continue;
                    if (sHeader == "Legende") continue;
                    if (Global.gModus != MibelixGridBase.eModus.Rueck_SammelUms && dgc.ToString().IndexOf("CheckBoxColumn") > -1) continue;
                    if (IsPrintColumn(sHeader))
                    {
                        String sText = GetDruckText(iRow, Acol, dgc);
                        tbRow[Acol].Text = sText;
                        // Top und Flop in Farbe?
                        if (mFarbig)
                        {
                            if (NegativeBetraege.Contains(sHeader))
                            {
                                if (sText.IndexOf("-") > -1) tbRow[Acol].FontColor = COLOR_SALDO_ROT;
                            }
                        }

                        if (bSumme)
                        {
                            foreach (String s in sSumme)
                            {
                                if (sHeader == s)
                                {
                                    dSumme[I] += MibelixProcs.BetragWert(sText);
                                    break;
                                }
                            }
                        }
                        Acol++;
                        I++;
                    }
                }
            }

            // Summentabelle
            if (bSumme) PrintSums(ref tb, sSumme, dSumme);
        }

        /// <summary>
        /// Prints every row with the percentage-based selection of columns. In Budgetplanung mode a
        /// StackPanel header is treated as Kategorie and checkbox columns are not filtered; in
        /// other modes checkbox columns drop out outside Rueck_SammelUms mode.
        /// </summary>
        private static void PrintAllRowsKunde(ref Table tb, string[] sSumme)
        {
            double[] dSumme;
            bool bSumme = sSumme.Length > 0;
            int I = 0;
            string sHeader = "";

            // Array für Summenwerte vorbereiten
            if (bSumme)
            {
                foreach (DataGridColumn dgc in _mSorted)
                {
                    sHeader = dgc.Header.ToString();

                    if (sHeader == "Status") continue;
                    if (sHeader == "Legende") continue;
                    if (Global.gModus != MibelixGridBase.eModus.Rueck_SammelUms)
                    {
                        if (dgc.ToString().IndexOf("CheckBoxColumn") > -1) continue;
                    }
                    if (IsPrintColumn(sHeader))
                    {
                        I++;
                    }
                }
            }
            dSumme = new double[I];

            // The row count comes from the grid in Rueck_SammelUms mode and from the table
            // otherwise.
            int ActRow;
            if (Global.gModus == MibelixGridBase.eModus.Rueck_SammelUms)
            {
                ActRow = mGrid.Items.Count;
            }
            else
            {
                ActRow = mTable.Rows.Count;
            }
            for (int i = 0; i < ActRow; i++)
            {
                TableRow tbRow = tb.Rows.Add();
                int Acol = 0;
                I = 0;

                foreach (DataGridColumn gc in _mSorted)
                {
                    sHeader = gc.Header.ToString();

                    // This loop filters only Legende itself; Status and any other column drop out
                    // only when their name is missing from lPrintColumns.
                    if (sHeader == "Legende") continue;
                    if (Global.gModus == MibelixGridBase.eModus.Budgetplanung)
                    {
                        // The StackPanel header is renamed only for the printable-column test and
                        // the colour test.
                        if (sHeader.IndexOf("StackPanel") > -1) sHeader = "Kategorie";
                    }
                    else
                    {
                        if (Global.gModus != MibelixGridBase.eModus.Rueck_SammelUms)
                        {
                            if (gc.ToString().IndexOf("CheckBoxColumn") > -1) continue;
                        }

                        
                    }
                    // Acol still counts printed cells, so cell positions follow the grid's display
                    // order among printable columns.
                    if (IsPrintColumn(sHeader))
                    {
                        String sText = GetDruckText(i, Acol, gc);
                        tbRow[Acol].Text = sText;
                        
                        // Top und Flop in Farbe?
                        if (mFarbig)
                        {
                            if (NegativeBetraege.Contains(sHeader))
                            {
                                if (sText.IndexOf("-") > -1) tbRow[Acol].FontColor = COLOR_SALDO_ROT;
                            }
                        }

                        if (bSumme)
                        {
                            foreach (String s in sSumme)
                            {
                                // Matching against the sum names uses the original header text, so
                                // a column renamed to Kategorie above is compared by its
                                // StackPanel text.
                                if (gc.Header.ToString() == s)
                                {
                                    dSumme[I] += MibelixProcs.BetragWert(RemoveAlpha(sText));
                                    break;
                                }
                            }
                        }
                        Acol++;
                        I++;
                    }
                }
            }

            // Summentabelle
            if (bSumme) PrintSums(ref tb, sSumme, dSumme);
        }

        private static bool IsPrintColumn(string header)
        {
            // Exact, case-sensitive comparison with the stored names.
            return (lPrintColumns.IndexOf(header) > -1);
        }
        #endregion

        #region Kundendruck KontenListe
        /// <summary>
        /// Prints every account in the list, including subtotal entries and the Gesamtsaldo entry,
        /// which get italic cells. With percentage settings the cells follow the settings list;
        /// otherwise they follow the grid columns by SortMemberPath, skipping the action, refresh
        /// and group columns, and only visible ones print.
        /// </summary>
        public static void DruckKontenGruppiert(DataGrid grid, DruckOptionen opt, Konten konten,
           List<GridColumn> lColumns, string[] BlockHeader, string[] Header, string[] Footer, string[] Summe)
        {
            PrintDirector pd = new PrintDirector();
            // Becomes true once any setting has a positive DruckWidth; the same flag later chooses
            // how each row is filled, so the row layout matches the column setup.
            bool bDruckColumns = false;

            try
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

                mFirstColWidth = 0;
                mLastGridWidth = 0;                
                mGrid = grid;
                mKonten = konten;
                mlColumns = lColumns;

                // Drucken
                Print.Print pr = new Print.Print();
                Table tb = new Table();

                if (BlockHeader == null) BlockHeader = new string[] { "", "" };
                if (BlockHeader.Length < 2) BlockHeader = new string[] { BlockHeader[0], "" };
                if (Header == null) Header = new string[] { "" };
                if (Footer == null) Footer = new string[] { "" };
                if (Summe == null) Summe = new string[0];

                _opt = opt;
                PrintInit(out pr, out pd);
                pd.EnableLog = true;
                pd.Landscape = opt.Querformat;
                if (Header.Length > 0) PrintHeader(pd, Header);
                if (Footer.Length > 0) PrintFooter(pd, Footer);
                Block bl = pd.NewBlock("Tabelle", "1");

                tb = pd.CreateTable(1);
                tb.AutoRowHeight = true;

                double dSaldo = 0;

                MibelixSerializer _ser = BralaLia.Serializer;
                mFarbig = _ser.CurUser.Option.Flag.DruckBetrFarbig;

                // Für Kunden keine Attribute
                foreach (GridColumn sc in mlColumns)
                {
                    if (sc.DruckWidth > 0)
                    {
                        InitColumnsKontenKunden(ref tb, pd.Landscape);
                        bDruckColumns = true;
                        break;
                    }
                }
                // Without print widths the columns come from the grid's on-screen widths.
                if (!bDruckColumns)
                {
                    InitColumnsKonten(ref tb, pd.Landscape);
                }
                // Welche SaldoSpalte?
                int SaldoSpalte = 0;
                // iSpalte is the next cell to fill in the current row and is reset for each
                // account.
                int iSpalte = 0;

                foreach (clsKonto l in mKonten)
                {
                    iSpalte = 0;

                    TableRow tbRow = tb.Rows.Add();

                    // Only the names Konto, Stand, Uhrzeit and Saldo write cells in both row
                    // branches.
                    if (bDruckColumns)
                    {
                        foreach (GridColumn sc in mlColumns)
                        {
                            if (sc.DruckWidth > 0)
                            {
                                // Each handled case advances iSpalte once, so cells are filled
                                // left to right in the order of the settings.
                                switch (sc.Name)
                                {
                                    case "Konto":
                                        tbRow[iSpalte++].Text = l.Kontoname;
                                        break;
                                    case "Stand":
                                        // Subtotal and Gesamtsaldo rows leave the date cell empty,
                                        // but the cell is still counted so the Saldo cell keeps
                                        // its position.
                                        if (!l.isZWSumme && (l.Kontoname != "Gesamtsaldo")) tbRow[iSpalte].Text = MibelixProcs.ConvHbci2DateString(l.Stand);
                                        iSpalte++;
                                        break;
                                    case "Uhrzeit":
                                        if (!String.IsNullOrEmpty(l.Uhrzeit))
                                            tbRow[iSpalte++].Text = MibelixProcs.ConvHbci2Time(l.Uhrzeit).ToString("t");
                                        else tbRow[iSpalte++].Text = "";
                                        break;
                                    case "Saldo":
                                        SaldoSpalte = iSpalte;
                                        // This layout prints SaldoShow followed by a space and the
                                        // currency; the grid layout below prints Saldo instead.
                                        tbRow[iSpalte].Text = MibelixProcs.FormatBetragOut(l.SaldoShow) + " " + l.Währung;
                                        if (mFarbig)
                                        {
                                            // Red is decided by a minus sign in SaldoShow, in both
                                            // branches.
                                            if (l.SaldoShow.IndexOf("-") > -1) tbRow[iSpalte].FontColor = COLOR_SALDO_ROT;
                                        }
                                        iSpalte++;
                                        break;

                                }
                            }
                        }
                        // Zwischensumme?
                        if (l.isZWSumme || l.Kontoname == "Gesamtsaldo")
                        {
                            // Only the cells filled in this row become italic, cells 0 to iSpalte
                            // - 1.
                            for (int i = 0; i < iSpalte; i++)
                            {
                                tbRow[i].Font = eFont.foItalic;
                            }
                        }
                    }
                    else
                    {
                        // Spalten entsprechend dem Grid aufbauen
                        int I = 0;
                        // Walks the grid's columns in collection order, which is the same order
                        // InitColumnsKonten uses to add the table columns.
                        while (I < mGrid.Columns.Count)
                        {
                            // These columns hold user controls and have no printable text.
                            if (mGrid.Columns[I].SortMemberPath == "Aktionen" || mGrid.Columns[I].SortMemberPath == "Aktualisieren"
                                || mGrid.Columns[I].SortMemberPath == "Gruppe")
                            {
                                // Usercontrols
                                I++;
                                continue;
                            }
                            if (mGrid.Columns[I].Visibility == Visibility.Visible)
                            {
                                switch (mGrid.Columns[I].SortMemberPath)
                                {
                                    case "Konto":
                                        tbRow[iSpalte++].Text = l.Kontoname;
                                        break;
                                    case "Stand":
                                        // Unlike the percentage layout, this branch prints the
                                        // date on subtotal rows too.
                                        tbRow[iSpalte++].Text = MibelixProcs.ConvHbci2DateString(l.Stand);
                                        break;
                                    case "Uhrzeit":
                                        if (!String.IsNullOrEmpty(l.Uhrzeit))
                                            tbRow[iSpalte++].Text = MibelixProcs.ConvHbci2Time(l.Uhrzeit).ToString("t");
                                        else tbRow[iSpalte++].Text = "";
                                        break;
                                    case "Saldo":
                                        SaldoSpalte = iSpalte;
                                        tbRow[iSpalte].Text = MibelixProcs.FormatBetragOut(l.Saldo) + " " + l.Währung;
                                        if (mFarbig)
                                        {
                                            if (l.SaldoShow.IndexOf("-") > -1) tbRow[iSpalte].FontColor = COLOR_SALDO_ROT;
                                        }
                                        iSpalte++;
                                        break;
                                }
                            }
                            I++;
                        }
                        // Zwischensumme?
                        if (l.isZWSumme || l.Kontoname == "Gesamtsaldo")
                        {
                            for (int i = 0; i < iSpalte; i++)
                            {
                                tbRow[i].Font = eFont.foItalic;
                            }
                        }
                    }

                    // Every account's Saldo is added to dSaldo, subtotal rows included.
                    dSaldo += l.Saldo;

                }

                bl.AddTable(tb);

                pr.ShowPreview(pd);

                System.Windows.Input.Mouse.OverrideCursor = null;
            }
            catch (Exception e)
            {
                System.Windows.Input.Mouse.OverrideCursor = null;
                if (string.IsNullOrEmpty(pd.LogEntries))
                {
                    MessageBox.Show("Ein Fehler ist aufgetreten!\r\n\r\n" + e.ToString(), "MibelixGrids:DruckKonten", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                else
                {
                    MibelixProcs.SetClipboardText(pd.LogEntries);
                    MessageBox.Show("Ein Fehler ist aufgetreten!\r\nProtokoll:\r\nDas erweiterte Protokoll befindet sich in der Zwischenablage. Bitte dieses bei Bedarf dem Support zukommen lassen. \r\n\r\n" + e.ToString(), "MibelixGrids:DruckKonten", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
        }
        #endregion

        #region Kundendruck KontenListe
        /// <summary>
        /// Prints only accounts marked as sums, then appends an italic total row. The same two
        /// column layouts as in DruckKontenGruppiert are used, and the total row shows Gesamtsaldo:
        /// in cell 0 and the sum of the printed accounts' Saldo values, with EUR appended, in the
        /// last Saldo column.
        /// </summary>
        public static void DruckKonten(DataGrid grid, DruckOptionen opt, Konten konten,
            List<GridColumn> lColumns, string[] BlockHeader, string[] Header, string[] Footer, string[] Summe)
        {
            PrintDirector pd = new PrintDirector();
            try
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

                mFirstColWidth = 0;
                mLastGridWidth = 0;
                mGrid = grid;
                mKonten = konten;
                mlColumns = lColumns;

                // Drucken
                Print.Print pr = new Print.Print();
                Table tb = new Table();

                if (BlockHeader == null) BlockHeader = new string[] { "","" };
                if (BlockHeader.Length < 2) BlockHeader = new string[] { BlockHeader[0], "" };
                if (Header == null) Header = new string[] { "" };
                if (Footer == null) Footer = new string[] { "" };
                if (Summe == null) Summe = new string[0];

                _opt = opt;
                PrintInit(out pr, out pd);
                pd.EnableLog = true;
                pd.Landscape = opt.Querformat;
                if (Header.Length > 0) PrintHeader(pd, Header);
                if (Footer.Length > 0) PrintFooter(pd, Footer);
                Block bl = pd.NewBlock("Tabelle", "1");

                tb = pd.CreateTable(1);
                tb.AutoRowHeight = true;

                double dSaldo = 0;
                bool bDruckColumns = false;

                MibelixSerializer _ser = BralaLia.Serializer;
                mFarbig = _ser.CurUser.Option.Flag.DruckBetrFarbig;
                // Für Kunden keine Attribute
                foreach (GridColumn sc in mlColumns)
                {
                    if (sc.DruckWidth > 0)
                    {
                        InitColumnsKontenKunden(ref tb, pd.Landscape);
                        bDruckColumns = true;
                        break;
                    }
                }
                if (!bDruckColumns)
                {
                    InitColumnsKonten(ref tb, pd.Landscape);
                }

                // Welche SaldoSpalte?
                int SaldoSpalte = 0;
                int iSpalte = 0;

                foreach (clsKonto l in mKonten)
                {
                    iSpalte = 0;
                    // Accounts without isSumme are skipped before a row is added, so they neither
                    // print nor add to the total.
                    if (!l.isSumme) continue;

                    TableRow tbRow = tb.Rows.Add();

                    if (bDruckColumns)
                    {
                        foreach (GridColumn sc in mlColumns)
                        {
                            if (sc.DruckWidth > 0)
                            {
                                switch (sc.Name)
                                {
                                    case "Konto":
                                        tbRow[iSpalte++].Text = l.Kontoname;
                                        break;
                                    case "Stand":
                                        tbRow[iSpalte++].Text = MibelixProcs.ConvHbci2DateString(l.Stand);
                                        break;
                                    case "Uhrzeit":
                                        if (!String.IsNullOrEmpty(l.Uhrzeit))
                                            tbRow[iSpalte++].Text = MibelixProcs.ConvHbci2Time(l.Uhrzeit).ToString("t");
                                        else tbRow[iSpalte++].Text = "";
                                        break;
                                    case "Saldo":
                                        SaldoSpalte = iSpalte;
                                        tbRow[iSpalte].Text = MibelixProcs.FormatBetragOut(l.Saldo) + " " + l.Währung;

                                        if (mFarbig)
                                        {
                                            if (l.SaldoShow.IndexOf("-") > -1) tbRow[iSpalte].FontColor = COLOR_SALDO_ROT;
                                        }
                                        iSpalte++;
                                        break;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Spalten entsprechend dem Grid aufbauen
                        int I = 0;
                        while (I < mGrid.Columns.Count)
                        {
                            if (mGrid.Columns[I].SortMemberPath == "Aktionen" || mGrid.Columns[I].SortMemberPath == "Aktualisieren"
                                || mGrid.Columns[I].SortMemberPath == "Gruppe")
                            {
                                // Usercontrols
                                I++;
                                continue;
                            }
                            if (mGrid.Columns[I].Visibility == Visibility.Visible)
                            {
                                switch (mGrid.Columns[I].SortMemberPath)
                                {
                                    case "Konto":
                                        tbRow[iSpalte++].Text = l.Kontoname;
                                        break;
                                    case "Stand":
                                        tbRow[iSpalte++].Text = MibelixProcs.ConvHbci2DateString(l.Stand);
                                        break;
                                    case "Uhrzeit":
                                        if (!String.IsNullOrEmpty(l.Uhrzeit))
                                            tbRow[iSpalte++].Text = MibelixProcs.ConvHbci2Time(l.Uhrzeit).ToString("t");
                                        else tbRow[iSpalte++].Text = "";
                                        break;
                                    case "Saldo":
                                        SaldoSpalte = iSpalte;
                                        tbRow[iSpalte].Text = MibelixProcs.FormatBetragOut(l.Saldo) + " " + l.Währung;

                                        if (mFarbig)
                                        {
                                            if (l.SaldoShow.IndexOf("-") > -1) tbRow[iSpalte].FontColor = COLOR_SALDO_ROT;
                                        }
                                        iSpalte++;
                                        break;
                                }
                            }
                            I++;
                        }
                    }

                    dSaldo += l.Saldo;
                }

                // Gesamt
                TableRow tbGesamt = tb.Rows.Add();

                // The total row's own cell count decides how many cells become italic.
                iSpalte = tbGesamt.Cells.Count;
                for (int i = 0; i < iSpalte; i++)
                {
                    tbGesamt[i].Font = eFont.foItalic;
                }
                if (bDruckColumns)
                {
                    tbGesamt[0].Text = "Gesamtsaldo:";
                    // Example: two printed accounts with Saldo 100 and -30 give 70 formatted,
                    // followed by EUR, in the Saldo column.
                    tbGesamt[SaldoSpalte].Text = MibelixProcs.FormatBetragOut(dSaldo) + " EUR";
                }
                else
                {
                    tbGesamt[0].Text = "Gesamtsaldo:";
                    tbGesamt[SaldoSpalte].Text = MibelixProcs.FormatBetragOut(dSaldo) + " EUR";
                }
                
                bl.AddTable(tb);

                pr.ShowPreview(pd);

                System.Windows.Input.Mouse.OverrideCursor = null;
            }
            catch (Exception e)
            {
                System.Windows.Input.Mouse.OverrideCursor = null;
                if (string.IsNullOrEmpty(pd.LogEntries))
                {
                    MessageBox.Show("Ein Fehler ist aufgetreten!\r\n\r\n" + e.ToString(), "MibelixGrids:DruckKonten", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                else
                {
                    MibelixProcs.SetClipboardText(pd.LogEntries);
                    MessageBox.Show("Ein Fehler ist aufgetreten!\r\nProtokoll:\r\nDas erweiterte Protokoll befindet sich in der Zwischenablage. Bitte dieses bei Bedarf dem Support zukommen lassen. \r\n\r\n" + e.ToString(), "MibelixGrids:DruckKonten", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
        }

        /// <summary>
        /// Scales the visible grid columns, minus the action, refresh and group columns, to
        /// FIX_WIDTH by their on-screen widths and names each table column by SortMemberPath. It
        /// walks the grid's column collection in the same order as the account row loop, so cells
        /// and columns line up.
        /// </summary>
        private static void InitColumnsKonten(ref Table tb, bool Landscape)
        {
            TableColumn TC;

            double dWidth = 0;
            double dFactor = 0;

            int FIX_WIDTH = Landscape ? Q_WIDTH : H_WIDTH;
            // Gesamtbreite ermitteln
            foreach (DataGridColumn dgc in mGrid.Columns)
            {
                // The same three columns are skipped in both passes and in the row loop, so the
                // widths sum and the table columns cover the same set.
                if (dgc.SortMemberPath == "Aktionen" || dgc.SortMemberPath == "Aktualisieren" || dgc.SortMemberPath == "Gruppe") continue;
                if (dgc.Visibility == System.Windows.Visibility.Visible) dWidth += dgc.ActualWidth;
            }
            // Example in landscape: visible widths 200 and 400 give 2700 / 600 = 4.5, so the
            // columns print 900 and 1800 wide.
            dFactor = FIX_WIDTH / dWidth;

            // Tabelleneinstellungen
            foreach (DataGridColumn dgc in mGrid.Columns)
            {
                if (dgc.SortMemberPath == "Aktionen" || dgc.SortMemberPath == "Aktualisieren" || dgc.SortMemberPath == "Gruppe") continue;
                DataGridColumn gridColumn = dgc;
                if (gridColumn.Visibility == System.Windows.Visibility.Visible)
                {
                    // Alignment comes from the fixed account mapping, not from the column
                    // settings.
                    TC = tb.Columns.Add(gridColumn.SortMemberPath, gridColumn.SortMemberPath, (int)(gridColumn.ActualWidth * dFactor), GetAlignmentKonto(gridColumn.SortMemberPath), Mibelix.Banco.Print.eVerticalAlignment.vaCenter);
                }
            }
        }

        /// <summary>
        /// Adds one column for each setting with a positive DruckWidth, in list order, which is the
        /// order the account row loop fills the cells in; the width is DruckWidth percent of
        /// FIX_WIDTH.
        /// </summary>
        private static void InitColumnsKontenKunden(ref Table tb, bool Landscape)
        {
            TableColumn TC;

            double dWidth = 50;
            int FIX_WIDTH = Landscape ? Q_WIDTH : H_WIDTH;

            // Tabelleneinstellungen
            foreach (GridColumn sc in mlColumns)
            {
                if (sc.DruckWidth > 0)
                {
                    // Example in portrait: a DruckWidth of 40 gives 40 * 1800 / 100 = 720.
                    dWidth = sc.DruckWidth * FIX_WIDTH / 100;
                    TC = tb.Columns.Add(sc.Name, sc.Name, (int)dWidth, GetAlignmentKonto(sc.Name), Mibelix.Banco.Print.eVerticalAlignment.vaCenter);
                }
            }
        }
        #endregion


        #region Umsatztabelle
        /// <summary>
        /// Transaction print. It stores transactions, grid, table and column settings, resets the
        /// recorded Soll, Haben and Betrag positions, fixes the column order from the grid and lets
        /// GetUmsPrintTable build the table. The options add a running balance column and opening
        /// balance (Saldo) and one-line rows (Einzeilig).
        /// </summary>
        public static void DruckUms(DataGrid grid, Umsaetze _umsaetze, DataTable Table, DruckOptionen opt,
           List<int> selRows, List<GridColumn> lColumns, string[] BlockHeader, string[] Header, string[] Footer, string[] Summe, 
           bool bUmsAbsteigend,bool bDruckKonto)
        {
            PrintDirector pd = new PrintDirector();
            try
            {
                UmsAbsteigend = bUmsAbsteigend;
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

                mFirstColWidth = 0;
                mLastGridWidth = 0;
                // These positions are set only while rows are printed; -1 makes PrintUmsSums
                // ignore a column that is not printed.
                SollColumn = -1;
                HabenColumn = -1;
                BetragColumn = -1;
                mGrid = grid;
                mUmsaetze = _umsaetze;
                mSelRows = selRows;
                mlColumns = lColumns;
                mTable = Table;
                mDruckKonto = bDruckKonto;
                // Without a table the count comes from the transaction list, otherwise from the
                // grid items; both loops index the grid items or the transaction list with it.
                UmsCount = mTable == null ? _umsaetze.Count : mGrid.Items.Count;

                Print.Print pr = new Print.Print();
                Table tb = new Table();

                // Unlike Druck, empty arrays are treated like null here, so an empty block header
                // also becomes two blanks.
                if (BlockHeader == null || BlockHeader.Length == 0) BlockHeader = new string[] { "", "" };
                if (BlockHeader.Length < 2) BlockHeader = new string[] { BlockHeader[0], "" };
                if (Header == null || Header.Length == 0) Header = new string[] { "" };
                if (Footer == null || Footer.Length == 0) Footer = new string[] { "" };
                if (Summe == null || Summe.Length == 0) Summe = new string[0];

                _opt = opt;
                PrintInit(out pr, out pd);
                pd.EnableLog = true;
                pd.Landscape = opt.Querformat;

                if (Header.Length > 0) PrintHeader(pd, Header);
                if (Footer.Length > 0) PrintFooter(pd, Footer);
                MibelixSerializer _ser = BralaLia.Serializer;
                mFarbig = _ser.CurUser.Option.Flag.DruckBetrFarbig;
                Block bl = pd.NewBlock("Tabelle", "1");

                tb = pd.CreateTable(1);
                // Automatic row height is set only when rows may wrap; with Einzeilig each row
                // keeps its fixed height.
                if (!_opt.Einzeilig) tb.AutoRowHeight = true;

                // Mibelix-Spalten in der Reihenfolge dem DataGrid anpassen
                _mSorted = mGrid.Columns.OrderBy(si => si.DisplayIndex).ToList();

                // The Saldo option decides whether the balance column and the opening-balance row
                // are printed.
                tb = GetUmsPrintTable(pd, opt.Bereich == DruckBereich.Markierung, opt.Saldo);

                bl.AddHeader(1, BlockHeader[0], BlockHeader[1]);
                bl.AddTable(tb);

                pr.ShowPreview(pd);

                System.Windows.Input.Mouse.OverrideCursor = null;
            }
            catch (Exception e)
            {
                System.Windows.Input.Mouse.OverrideCursor = null;
                if (string.IsNullOrEmpty(pd.LogEntries))
                {
                    MessageBox.Show("Ein Fehler ist aufgetreten!\r\n\r\n" + e.ToString(), "MibelixGrids:DruckUms", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                else
                {
                    MibelixProcs.SetClipboardText(pd.LogEntries);
                    MessageBox.Show("Ein Fehler ist aufgetreten!\r\nProtokoll:\r\nDas erweiterte Protokoll befindet sich in der Zwischenablage. Bitte dieses bei Bedarf dem Support zukommen lassen. \r\n\r\n" + e.ToString(), "MibelixGrids:DruckUms", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
        }

        private static Table GetUmsPrintTable(PrintDirector pd, bool Selected, bool Saldo)
        {
            // The percentage layout is chosen from the global transaction grid settings, not from
            // the column settings passed in.
            if (Global.UmsGT != null)
            {
                foreach (GridColumn sc in Global.UmsGT.Columns)
                {
                    if (sc.DruckWidth > 0)
                    {
                        return GetUmsPrintTableKunde(pd, Selected, Saldo);
                    }
                }
            }
           
            Table tb = pd.CreateTable(1);
            // A missing table is reported and null is returned to DruckUms.
            if (tb == null)
            {
                MessageBox.Show("Konnte Drucktabelle nicht ermitteln!", "Druck Umsätze");
                return null;
            }
            if (!_opt.Einzeilig) tb.AutoRowHeight = true;
            
            // Column setup must come first: it fixes mMaxColumnWidth and mColFlags, which the row
            // and totals methods read.
            InitUmsColumns(ref tb, pd.Landscape,Saldo);
            if (Selected) PrintSelectedUmsRows(ref tb,Saldo);
            else PrintAllUmsRows(ref tb,Saldo);

            return tb;
        }

        /// <summary>
        /// Makes two passes over the grid columns in display order. The first collects the
        /// printable columns with their widths, raising narrow date and amount columns to their
        /// minimums, and derives one scale factor; the second adds the table columns with the
        /// scaled widths and finds the widest column for labels.
        /// </summary>
        private static void InitUmsColumns(ref Table tb, bool Landscape,bool Saldo)
        {
            TableColumn TC;

            double dWidth = 0;
            double dMinWidth = 0;
            double dBreite = 0;
            double dFactor = 0;
            string sHeader = "";

            double Zusatzbreite = 0;
            int FIX_WIDTH = Landscape ? Q_WIDTH : H_WIDTH;

            // Gesamtbreite ermitteln
            // MinWidth für bestimmte Spalten
            List<int> iListeIdx = new List<int>();
            // Holds the adjusted on-screen width of each printable column in print order, so the
            // second pass reads the same widths the factor was computed from.
            List<double> dListeWidth = new List<double>();
            
            foreach (DataGridColumn dgc in _mSorted)
            {
                sHeader = dgc.Header.ToString();

                // A hidden Saldo column is still printed when the balance is requested; every
                // other hidden column is skipped.
                if (dgc.Visibility != System.Windows.Visibility.Visible && !(Saldo && sHeader == "Saldo")) continue;
                if (!Saldo && sHeader == "Saldo") continue; 
                // Columns with a StackPanel or image header or with an empty header have no text
                // to print and are left out of the width sum.
                if (sHeader.IndexOf("StackPanel") > 0) continue;
                if (sHeader.IndexOf("Image") > 0) continue;
                if (sHeader == "") continue;
                
                
                dBreite = dgc.ActualWidth;
                // The minimum raises only the width used for printing; the extra amount is tracked
                // in Zusatzbreite.
                if (sHeader == "Buchung" || sHeader == "Wert")
                {
                    if (dBreite < DATE_MINWIDTH)
                    {
                        Zusatzbreite = Zusatzbreite + (DATE_MINWIDTH-dBreite);
                        dBreite = DATE_MINWIDTH;
                    }
                }
                else if (sHeader == "Betrag" || sHeader == "Saldo" || sHeader == "Haben" || sHeader == "Soll")
                {
                    if (dBreite < BETRAG_MINWIDTH)
                    {
                        Zusatzbreite = Zusatzbreite + (BETRAG_MINWIDTH - dBreite);
                        dBreite = BETRAG_MINWIDTH;
                    }
                }
                
                dWidth += dBreite;
                iListeIdx.Add(dgc.DisplayIndex);
                dListeWidth.Add(dBreite);
            }

            // Example in landscape: Buchung 120 (raised to 180), Name 300 and Betrag 150 (raised
            // to 180) sum to 660, so the factor is 2700 / 660, about 4.09.
            dFactor = FIX_WIDTH / dWidth;

            int I = 0;

            // Sonstige Einstellungen
            foreach (DataGridColumn dgc in _mSorted)
            {
                sHeader = dgc.Header.ToString();

                // This pass applies the same conditions as the first, so the I-th printed column
                // reads the I-th stored width; skipped columns inside this branch append a 0 flag.
                if (dgc.Visibility == System.Windows.Visibility.Visible || (Saldo && sHeader == "Saldo"))
                {
                    if (!Saldo && sHeader == "Saldo")
                    {
                        mColFlags.Add(0);
                        continue;
                    }

                    if (sHeader.IndexOf("StackPanel") > 0)
                    {
                        mColFlags.Add(0);
                        continue;
                    }
                    if (sHeader.IndexOf("Image") > 0)
                    {
                        mColFlags.Add(0);
                        continue;
                    }
                    if (sHeader == "")
                    {
                        mColFlags.Add(0);
                        continue;
                    }
                    dBreite = dListeWidth[I++];

                    // Continuing the example: Buchung gets 736, Name 1227 and Betrag 736, together
                    // 2699, because each width is cut to an int.
                    double d = (int)dBreite * dFactor;
                    // The test I < Count leaves the last printed column out, so in the example
                    // Name, at index 1, becomes mMaxColumnWidth, since 1227 is more than 736.
                    if (dMinWidth < d && I < dListeWidth.Count)
                    {
                        dMinWidth = d;
                        mMaxColumnWidth = I - 1;
                    }

                    TC = tb.Columns.Add(dgc.Header.ToString(), dgc.Header.ToString(), (int)d, GetAlignment(dgc.Header.ToString()), eVerticalAlignment.vaCenter);
                    
                    // Spaltenformat
                    foreach (GridColumn sc in mlColumns)
                    {
                        if (sc.Name == dgc.Header.ToString())
                        {
                            // This layout stores the setting's Flag, while the general layout
                            // stores its Type.
                            mColFlags.Add(sc.Flag);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Walks the first UmsCount grid items, skips those not marked selected and prints each
        /// selected one through its RowNumber, which indexes the transaction list. No
        /// opening-balance row is printed for a selection.
        /// </summary>
        private static void PrintSelectedUmsRows(ref Table tb, bool Saldo)
        {
            double[] dSumme = new double[2]; // [0]=Haben, [1]=Soll
            MibelixUmsatz U;

            // Alle ausgewählten Zeilen drucken
            for (int i = 0; i < UmsCount; i++)
            {
                // Every grid item in this range must be a transaction item, since the cast fails
                // for anything else.
                U = (MibelixUmsatz)mGrid.Items[i];
                if (!U.IsSelected) continue;
                TableRow tbRow = tb.Rows.Add();
                // RowNumber, not the grid position, selects the transaction, so grid sorting or
                // filtering does not change which transaction is printed.
                PrintUmsRow(ref tbRow, U.RowNumber, ref dSumme,Saldo);
            }
            // Income and expense totals cover only the selected rows.
            PrintUmsSums(ref tb, dSumme);
        }

        /// <summary>
        /// Prints every transaction by list index, optionally after an opening-balance row, and
        /// appends the income and expense totals. For a list sorted descending the loop runs from
        /// the last index down to 0, so the print order is the reverse of the list order.
        /// </summary>
        private static void PrintAllUmsRows(ref Table tb, bool Saldo)
        {
            double[] dSumme = new double[2]; // [0]=Haben, [1]=Soll

            // Anfangssaldo?
            if (Saldo) PrintUmsAnfangssaldo(tb);

            // Absteigend sortiert?
            if (UmsAbsteigend)
            {
                // Von Anfang an drucken
                for (int i = UmsCount - 1; i > -1; i--)
                {
                    // The transaction at index i is printed; grid sorting has no effect on this
                    // path.
                    TableRow tbRow = tb.Rows.Add();
                    PrintUmsRow(ref tbRow, i, ref dSumme, Saldo);
                }
            }
            else
            {
                // Von Ende an drucken
                for (int i = 0; i < UmsCount; i++)
                {
                    TableRow tbRow = tb.Rows.Add();
                    PrintUmsRow(ref tbRow, i, ref dSumme, Saldo);
                }
            }
            // The totals cover every printed transaction.
            PrintUmsSums(ref tb, dSumme);
        }

        /// <summary>
        /// Writes one row with the label Anfangssaldo in the widest column and the SaldoVor of the
        /// first printed transaction in the last column: the last list entry when the list is
        /// sorted descending, otherwise the first.
        /// </summary>
        private static void PrintUmsAnfangssaldo(Table tb)
        {
            // The same condition reverses the print loop, so this balance belongs to the
            // transaction printed right below it.
            int Idx = UmsAbsteigend ? UmsCount - 1 : 0;
            MibelixUmsatz U = mUmsaetze[Idx];
            TableRow tbRow = tb.Rows.Add();
            // mMaxColumnWidth must already be set by the column setup, or the label lands in a
            // column left from a previous print.
            tbRow[mMaxColumnWidth].Font = eFont.foItalic;
            tbRow[mMaxColumnWidth].Text = "Anfangssaldo";
            // The balance goes into the last table column, which is where the Saldo column prints
            // when it is the last printable grid column.
            tbRow[tb.Columns.Count - 1].Font = eFont.foItalic;
            tbRow[tb.Columns.Count - 1].Text = MibelixProcs.FormatBetragOut(U.SaldoVor);
        }
        
        /// <summary>
        /// Fills one transaction row by matching each printable header to a transaction property,
        /// walking the columns with the same filter as InitUmsColumns so that ActCol is the
        /// matching table column. Soll and Haben totals are each counted at most once per row.
        /// </summary>
        private static void PrintUmsRow(ref TableRow tbRow, int row, ref double[] dSumme,bool Saldo)
        {
            int ActCol = 0;
            MibelixUmsatz u;
            bool bHaben = false;
            bool bSoll = false;

            // row is an index into the transaction list, not into the grid.
            u = mUmsaetze[row];

            foreach (DataGridColumn dgc in _mSorted)
            {
                // The balance column passes here even when hidden, mirroring the column setup.
                if (dgc.Visibility == System.Windows.Visibility.Visible || (Saldo && dgc.Header.ToString() == "Saldo"))
                {
                    // Den Saldo nur hier drucken
                    if (!Saldo && dgc.Header.ToString() == "Saldo") continue;

                    // The same header conditions as in InitUmsColumns drop these columns without
                    // advancing ActCol.
                    if (dgc.Header.ToString().IndexOf("StackPanel") > 0) continue; 
                    if (dgc.Header.ToString().IndexOf("Image") > 0) continue; 
                    if (dgc.Header.ToString() == "") continue; 
                    try
                    {

                        // A header with no case here still advances ActCol and leaves its cell
                        // empty.
                        switch (dgc.Header.ToString())
                        {
                            case "Konto":
                                // The account name comes from the global account list by ID; an
                                // unknown ID prints the number itself.
                                if (Global.gKonten.ItemByID(u.KontoID) != null) tbRow[ActCol].Text = Global.gKonten.ItemByID(u.KontoID).KontoName;
                                else tbRow[ActCol].Text = u.KontoID.ToString();
                                break;
                            case "Buchung":
                                // A booking date longer than eight characters is cut to its first
                                // eight before conversion, so an 11-character value uses only
                                // characters 1 to 8.
                                if (u.Buchungsdatum.Length > 8) tbRow[ActCol].Text = MibelixProcs.ConvHbci2DateString(u.Buchungsdatum.Substring(0, 8));
                                else tbRow[ActCol].Text = MibelixProcs.ConvHbci2DateString(u.Buchungsdatum);
                                break;
                            case "Wert":
                                tbRow[ActCol].Text = MibelixProcs.ConvHbci2DateString(u.Wertstellungsdatum);
                                break;
                            case "Kategorie":
                                tbRow[ActCol].Text = u.KatName;
                                break;
                            case "Name":
                                tbRow[ActCol].Text = u.Name;
                                break;
                            case "Verwendungszweck":
                                tbRow[ActCol].Text = u.Verwendungszweck;
                                break;
                            case "Notiz":
                                tbRow[ActCol].Text = u.Notiz;
                                break;
                            case "Soll":
                                // Debit amounts print red whenever coloured amounts are on,
                                // whatever their sign.
                                if (mFarbig) tbRow[ActCol].FontColor = COLOR_SALDO_ROT;

                                tbRow[ActCol].Text = MibelixProcs.FormatBetragOut(u.Soll);
                                // The flag keeps a row from adding to the expense total twice.
                                // Example: if Soll comes before Betrag, Soll adds its amount and a
                                // later Betrag of -50 sees bSoll set and adds nothing; with Betrag
                                // first, Betrag adds -50 and Soll is skipped.
                                if (!bSoll)
                                {
                                    dSumme[1] += u.Soll;
                                }
                                bSoll = true;
                                SollColumn = ActCol;
                                break;
                            case "Haben":
                                tbRow[ActCol].Text = MibelixProcs.FormatBetragOut(u.Haben);
                                if (!bHaben)
                                {
                                    dSumme[0] += u.Haben;
                                }
                                bHaben = true;
                                HabenColumn = ActCol;
                                break;
                            case "Gebühr":
                                if (mFarbig) tbRow[ActCol].FontColor = COLOR_SALDO_ROT;
                                tbRow[ActCol].Text = MibelixProcs.FormatBetragOut(u.Gebuehr);
                                break;
                            case "Betrag":
                                tbRow[ActCol].Text = MibelixProcs.FormatBetragOut(u.Betrag);
                                // The sign of Betrag chooses the total: a negative amount counts
                                // as expense in slot 1 and a positive or zero amount as income in
                                // slot 0.
                                if (u.Betrag < 0)
                                {
                                    if (mFarbig) tbRow[ActCol].FontColor = COLOR_SALDO_ROT;
                                    if (!bSoll) dSumme[1] += u.Betrag;
                                    bSoll = true;
                                }
                                else
                                {
                                    if (!bHaben) dSumme[0] += u.Betrag;
                                    bHaben = true;
                                }
                                // The last printed row's Betrag position is what PrintUmsSums
                                // uses.
                                BetragColumn = ActCol;
                                break;
                            case "Saldo":
                                // The balance is red only when it is negative and coloured amounts
                                // are on.
                                if (mFarbig && u.Saldo < 0) tbRow[ActCol].FontColor = COLOR_SALDO_ROT;
                                tbRow[ActCol].Text = MibelixProcs.FormatBetragOut(u.Saldo);
                                break;
                            case "Währung":
                                tbRow[ActCol].Text = u.Währung;
                                break;
                            case "Buchungstext":
                                tbRow[ActCol].Text = u.Buchungstext;
                                break;
                            case "IBAN":
                                tbRow[ActCol].Text = u.Kontonummer;
                                break;
                            case "BIC":
                                tbRow[ActCol].Text = u.BLZ_Konto;
                                break;
                            case "Primanota":
                                tbRow[ActCol].Text = u.Primanota;
                                break;
                            case "EndToEndID":
                                tbRow[ActCol].Text = u.EndToEndID;
                                break;
                            case "Kostenstelle":
                                // The cost-centre ID is replaced by its name from the global list,
                                // or by an empty text if no entry matches.
                                tbRow[ActCol].Text = Kostenstelle(u.Kostenstelle);
                                break;
                        }
                        // An exception while filling a cell jumps to the catch below, which
                        // continues with the next column.
                        ActCol++;
                    }
                    catch { continue; }

                }
            }
        }

        /// <summary>
        /// Appends up to two total rows, Einnahmen from slot 0 and Ausgaben from slot 1, each with
        /// its label and the total in the Haben, Soll or Betrag column. Amounts are printed without
        /// sign through Math.Abs. Example: totals {1200, -450} give Einnahmen with 1200 under Haben
        /// and Betrag, and Ausgaben with 450 under Soll and Betrag.
        /// </summary>
        private static void PrintUmsSums(ref Table tb, double[] dSumme)
        {
            int Start = mMaxColumnWidth;
            // If the widest column is itself an amount column the label moves to column 0, so it
            // does not hide a total.
            if (HabenColumn == mMaxColumnWidth || SollColumn == mMaxColumnWidth || BetragColumn == mMaxColumnWidth) Start = 0;

            for (int i = 0; i < 2; i++)
            {
                // A zero total leaves out its whole row, so a print without expenses has no
                // Ausgaben row.
                if (dSumme[i] == 0) continue;
                TableRow tbRow = tb.Rows.Add();
                tbRow[Start].Font = eFont.foItalic;
                tbRow[Start].Text = i == 0 ? "Einnahmen" : "Ausgaben";

                // Every other cell of the row is set to an empty text.
                for (int I = 0; I < tb.Columns.Count; I++)
                {
                    if (I == Start) continue;
                    if (I == SollColumn && i == 1)
                    {
                        // The expense total under Soll is red regardless of the colour option.
                        tbRow[I].FontColor = COLOR_SALDO_ROT;
                        tbRow[I].Font = eFont.foItalic;
                        tbRow[I].Text = MibelixProcs.FormatBetragOut(Math.Abs(dSumme[i]));
                    }
                    else if (I == HabenColumn && i == 0)
                    {
                        tbRow[I].Font = eFont.foItalic;
                        tbRow[I].Text = MibelixProcs.FormatBetragOut(Math.Abs(dSumme[i]));
                    }
                    else if (I == BetragColumn)
                    {
                        // Under Betrag only the expense total turns red, and only when coloured
                        // amounts are on.
                        if (i == 1 && mFarbig) tbRow[I].FontColor = COLOR_SALDO_ROT;
                        tbRow[I].Font = eFont.foItalic;
                        tbRow[I].Text = MibelixProcs.FormatBetragOut(Math.Abs(dSumme[i]));
                    }
                    else tbRow[I].Text = "";
                }
            }
        }
        #endregion

        #region Kundendruck

        /// <summary>
        /// Percentage-based transaction layout: column setup first, then the selected or all rows,
        /// with the same null check as GetUmsPrintTable.
        /// </summary>
        private static Table GetUmsPrintTableKunde(PrintDirector pd, bool Selected, bool Saldo)
        {
            Table tb = pd.CreateTable(1);
            if (tb == null)
            {
                MessageBox.Show("Konnte Drucktabelle nicht ermitteln!", "Druck Umsätze_Kunde");
                return null;
            }
            if (!_opt.Einzeilig) tb.AutoRowHeight = true;
            InitUmsColumnsKunde(ref tb, pd.Landscape, Saldo);
            if (Selected) PrintSelectedUmsRowsKunde(ref tb, Saldo);
            else PrintAllUmsRowsKunde(ref tb, Saldo);

            return tb;
        }
        
        /// <summary>
        /// Same selection loop as PrintSelectedUmsRows, but cells are filled in the order of the
        /// global transaction grid settings.
        /// </summary>
        private static void PrintSelectedUmsRowsKunde(ref Table tb,bool Saldo)
        {
            double[] dSumme = new double[2]; // [0]=Haben, [1]=Soll
            MibelixUmsatz U;

            // Alle ausgewählten Zeilen drucken
            for (int i = 0; i < UmsCount; i++)
            {
                U = (MibelixUmsatz)mGrid.Items[i];
                if (!U.IsSelected) continue;
                TableRow tbRow = tb.Rows.Add();
                PrintUmsRowKunde(ref tbRow, U.RowNumber, ref dSumme,Saldo);
            }
            PrintUmsSums(ref tb, dSumme);
        }

        /// <summary>
        /// Same as PrintAllUmsRows except for the row method. PrintUmsAnfangssaldo uses
        /// mMaxColumnWidth, which InitUmsColumnsKunde does not set, so the label goes to whatever
        /// column that field already holds.
        /// </summary>
        private static void PrintAllUmsRowsKunde(ref Table tb,bool Saldo)
        {
            double[] dSumme = new double[2]; // [0]=Haben, [1]=Soll

            // The balance row is only written when the balance was requested.
            if (Saldo) PrintUmsAnfangssaldo(tb);

            // Absteigend sortiert?
            if (UmsAbsteigend)
            {
                // Von Anfang an drucken
                for (int i = UmsCount - 1; i > -1; i--)
                {
                    TableRow tbRow = tb.Rows.Add();
                    PrintUmsRowKunde(ref tbRow, i, ref dSumme,Saldo);
                }
            }
            else
            {
                // Von Ende an drucken
                for (int i = 0; i < UmsCount; i++)
                {
                    TableRow tbRow = tb.Rows.Add();
                    PrintUmsRowKunde(ref tbRow, i, ref dSumme,Saldo);
                }
            }

            PrintUmsSums(ref tb, dSumme);
        }
        
        /// <summary>
        /// Fills one transaction row from the global transaction grid settings in their list order,
        /// using the same inclusion test as the second loop of InitUmsColumnsKunde so that ActCol
        /// matches the table column. The whole row is in one try, so an exception stops the row and
        /// leaves the later cells empty.
        /// </summary>
        private static void PrintUmsRowKunde(ref TableRow tbRow, int row, ref double[] dSumme,bool Saldo)
        {
            int ActCol = 0;
            MibelixUmsatz u;
            bool bHaben = false;
            bool bSoll = false;

            try
            {
                u = mUmsaetze[row];
                foreach (GridColumn g in Global.UmsGT.Columns)
                {
                    // A column passes this test if it has a print width, or it is Saldo and the
                    // balance is requested, or it is Konto and the account is to be printed.
                    if (g.DruckWidth <= 0 && !(Saldo && g.Name == "Saldo") && !(g.Name == "Konto" && mDruckKonto)) continue;
                    // The next two tests then remove Saldo without a balance request and Konto
                    // when it is not to be printed, even if they have print widths.
                    if (!Saldo && g.Name == "Saldo") continue;
                    if (g.Name == "Konto" && !mDruckKonto) continue;

                    switch ( g.Name)
                    {
                        case "Konto":
                            if (Global.gKonten.ItemByID(u.KontoID) != null) tbRow[ActCol].Text = Global.gKonten.ItemByID(u.KontoID).KontoName;
                            else tbRow[ActCol].Text = u.KontoID.ToString();
                            break;
                        case "Buchung":
                            if (u.Buchungsdatum.Length > 8) tbRow[ActCol].Text = MibelixProcs.ConvHbci2DateString(u.Buchungsdatum.Substring(0, 8));
                            else tbRow[ActCol].Text = MibelixProcs.ConvHbci2DateString(u.Buchungsdatum);
                            break;
                        case "Wert":
                            tbRow[ActCol].Text = MibelixProcs.ConvHbci2DateString(u.Wertstellungsdatum);
                            break;
                        case "Kategorie":
                            tbRow[ActCol].Text = u.KatName;
                            break;
                        case "Name":
                            tbRow[ActCol].Text = u.Name;
                            break;
                        case "Verwendungszweck":
                            tbRow[ActCol].Text = u.Verwendungszweck;
                            break;
                        case "Notiz":
                            tbRow[ActCol].Text = u.Notiz;
                            break;
                        case "Soll":
                            if (mFarbig) tbRow[ActCol].FontColor = COLOR_SALDO_ROT;

                            tbRow[ActCol].Text = MibelixProcs.FormatBetragOut(u.Soll);
                            if (!bSoll)
                            {
                                dSumme[1] += u.Soll;
                            }
                            bSoll = true;
                            SollColumn = ActCol;
                            break;
                        case "Haben":
                            tbRow[ActCol].Text = MibelixProcs.FormatBetragOut(u.Haben);
                            if (!bHaben)
                            {
                                dSumme[0] += u.Haben;
                            }
                            bHaben = true;
                            HabenColumn = ActCol;
                            break;
                        case "Gebühr":
                            if (mFarbig) tbRow[ActCol].FontColor = COLOR_SALDO_ROT;
                            tbRow[ActCol].Text = MibelixProcs.FormatBetragOut(u.Gebuehr);
                            break;
                        case "Betrag":
                            tbRow[ActCol].Text = MibelixProcs.FormatBetragOut(u.Betrag);
                            if (u.Betrag < 0)
                            {
                                if (mFarbig) tbRow[ActCol].FontColor = COLOR_SALDO_ROT;
                                if (!bSoll) dSumme[1] += u.Betrag;
                                bSoll = true;
                            }
                            else
                            {
                                if (!bHaben) dSumme[0] += u.Betrag;
                                bHaben = true;
                            }
                            BetragColumn = ActCol;
                            break;
                        case "Saldo":

                            if (mFarbig && u.Saldo < 0) tbRow[ActCol].FontColor = COLOR_SALDO_ROT;

                            tbRow[ActCol].Text = MibelixProcs.FormatBetragOut(u.Saldo);
                            break;
                        case "Währung":
                            tbRow[ActCol].Text = u.Währung;
                            break;
                        case "Buchungstext":
                            tbRow[ActCol].Text = u.Buchungstext;
                            break;
                        case "IBAN":
                            tbRow[ActCol].Text = u.Kontonummer;
                            break;
                        case "BIC":
                            tbRow[ActCol].Text = u.BLZ_Konto;
                            break;
                        case "Primanota":
                            tbRow[ActCol].Text = u.Primanota;
                            break;
                        case "EndToEndID":
                            tbRow[ActCol].Text = u.EndToEndID;
                            break;
                        case "Kostenstelle":
                            tbRow[ActCol].Text = Kostenstelle(u.Kostenstelle);
                            break;
                    }
                    // Unknown names still take a column position, matching the column added for
                    // them in the setup.
                    ActCol++;
                }
            }
            catch { }
        }

        /// <summary>
        /// Linear search in the global cost-centre list; the first entry with this ID gives the
        /// name, and no match gives an empty string.
        /// </summary>
        private static string Kostenstelle(int ID)
        {
            foreach(MibelixKostenstelle ak in Global.gKostenstelle)
            {
                if (ak.ID == ID) return ak.Name;
            }
            return "";
        }
       
        /// <summary>
        /// Builds the percentage-based transaction columns. Every included column gets DruckWidth
        /// percent of FIX_WIDTH plus a common share dWidthDruck taken from the amount column's
        /// width, amount and date columns are raised to their minimums, and the sum is then
        /// corrected towards FIX_WIDTH. The inclusion test in the second loop matches
        /// PrintUmsRowKunde.
        /// </summary>
        private static void InitUmsColumnsKunde(ref Table tb, bool Landscape,bool Saldo)
        {
            TableColumn TC;

            // Share of the amount width that every included column gets on top of its own
            // percentage width; it is negative when the balance is printed.
            double dWidthDruck = 0; // Breite zu druckender Spalten
            double dWidth = 0;

            int FIX_WIDTH = Landscape ? Q_WIDTH : H_WIDTH;

            // Gesamtbreite ermitteln
            int PDruck=0; // Anzahl zu druckender Spalten
            // Number of printable columns that are neither amounts nor dates; the share and the
            // later reduction are divided by it.
            int PWidth=0;
            int PDate1 = 0;
            int PDate2 = 0;
            double WidthD2 = 0;
            // Stays true unless the balance is requested and an amount column has a print width.
            bool bBetrag = true;
            // Druckbreiten über Flags ermitteln
            foreach (GridColumn g in Global.UmsGT.Columns)
            {
                // Only columns with a print width count in this pass; the Konto column drops out
                // when it is not to be printed.
                if (g.DruckWidth > 0)
                {
                    if (g.Name == "Konto" && !mDruckKonto) continue;
                    if (g.Name == "Betrag" || g.Name == "Saldo" || g.Name == "Haben" || g.Name == "Soll")
                    {
                        // With a balance requested, amount columns do not set PDruck, which leaves
                        // the 8 percent default below to apply when no amount column has a width.
                        if (Saldo)
                        {
                            bBetrag = false;
                            continue;
                        }
                        // With several amount columns the last one's width stays in PDruck.
                        PDruck = (g.DruckWidth * FIX_WIDTH) / 100;
                        bBetrag = true;
                    }
                    else if (g.Name == "Buchung" || g.Name == "Wert")
                    {
                        PDate1 = (g.DruckWidth * FIX_WIDTH) / 100;
                    }
                    else PWidth++;
                }
            }

            // Unveränderliche Spalten wieder herausnehmen
            dWidthDruck = PDruck / PWidth;
            WidthD2 = PDate2 / PWidth;



            // dWidthDruck was computed as PDruck / PWidth in integer arithmetic. Example in
            // portrait with Buchung 10, Name 30, Verwendungszweck 40 and Betrag 10: PDruck is 180
            // and PWidth is 2, so the share is 90.
            if (PDruck > 0)
            {
                if (Saldo) dWidthDruck = -dWidthDruck;
            }
            else
            {
                // Example: balance requested, no amount column with a width, PWidth 2 in portrait:
                // PDruck becomes 8 * 1800 / 100 = 144 and the share becomes -144 / 2 = -72.
                if (Saldo && bBetrag)
                {
                    PDruck = (8 * FIX_WIDTH) / 100;
                    dWidthDruck = -PDruck / PWidth;
                }
            }

            if (PDate2 > 0)
            {
                WidthD2 = -WidthD2;
            }
            else
            {
                PDate2 = (8 * FIX_WIDTH) / 100;
                WidthD2 = -PDate2 / PWidth;
            }

            // Alle Spaltenbreiten zusammenrechnen
            double dBreiten = 0;

            // Sonstige Einstellungen
            foreach (GridColumn g in Global.UmsGT.Columns)
            {
                // Same inclusion as in PrintUmsRowKunde, so the table columns and the row cells
                // line up one to one.
                if (g.DruckWidth <= 0 && !(Saldo && g.Name == "Saldo") && !(g.Name == "Konto" && mDruckKonto)) continue;
                if (!Saldo && g.Name == "Saldo") continue;
                if (g.Name == "Konto" && !mDruckKonto) continue;

                // Continuing the first example: Buchung 180 + 90 = 270, Name 540 + 90 = 630,
                // Verwendungszweck 720 + 90 = 810, Betrag 180 + 90 = 270, which sum to 1980.
                dWidth = g.DruckWidth * FIX_WIDTH / 100 + dWidthDruck;
                // A balance column whose width turns negative, as in the second example where 0 -
                // 72 = -72, takes PDruck, 144, instead.
                if (dWidth < 0 && g.Name == "Saldo") dWidth = PDruck;
                else if (g.Name == "Betrag" || g.Name == "Saldo" || g.Name == "Haben" || g.Name == "Soll")
                {
                    // Amount columns are raised to BETRAG_MINWIDTH after the share is added.
                    if (dWidth < BETRAG_MINWIDTH) dWidth = BETRAG_MINWIDTH;
                }
                else if (g.Name == "Buchung" || g.Name == "Wert")
                {
                    if (dWidth < DATE_MINWIDTH) dWidth = DATE_MINWIDTH;
                }

                // The width is cut to an int when the column is added, but dBreiten sums the
                // unrounded value.
                TC = tb.Columns.Add(g.Name, g.Name, (int)dWidth, GetAlignment(g.Name), eVerticalAlignment.vaCenter);
                dBreiten += dWidth;
            }

            // Gesamtbreite anpassen
            if (dBreiten < FIX_WIDTH)
            {
                // When the columns fall short by more than one unit per column, every column gets
                // the same whole-number share of the gap; a smaller gap is left as it is.
                double dAdd = FIX_WIDTH - dBreiten;
                // Sollten weitere Spalten dazugefügt werden, so sind die Add-Faktorenod Col-Nr neu zu wichten 
                if (dAdd > tb.Columns.Count)
                {
                    PWidth = tb.Columns.Count;
                    // Example: a gap of 100 over 4 columns adds 25 to each.
                    int iAdd = (int)dAdd / PWidth;
                    for (int i = 0; i < tb.Columns.Count; i++)
                    {
                        TC = tb.Columns[i];
                        TC.Width += iAdd;
                    }
                }
            }
            else if (dBreiten > FIX_WIDTH)
            {
                // When the columns are too wide, only the columns that are neither amount, date
                // nor Konto shrink, each by the excess divided by PWidth.
                double dSub = dBreiten - FIX_WIDTH;
                if (dSub > tb.Columns.Count)
                {
                    // Continuing the first example: 1980 - 1800 = 180, divided by PWidth 2 is 90,
                    // so Name becomes 540 and Verwendungszweck 720 and the total is exactly 1800.
                    int iSub = (int)dSub / PWidth;
                    for (int i = 0; i < tb.Columns.Count; i++)
                    {
                        switch (tb.Columns[i].Name)
                        {
                            case "Saldo":
                            case "Betrag":
                            case "Haben":
                            case "Soll":
                            case "Buchung":
                            case "Wert":
                            case "Konto":
                                break;
                            default:
                            {
                                TC = tb.Columns[i];
                                TC.Width -= iSub;
                                break;
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region Auswertungsdruck

        /// <summary>
        /// Prints an analysis matrix. The percentage layout prints all rows in one table. The
        /// on-screen layout slices the matrix into groups of columns: each slice repeats the label
        /// column, and between slices either a page break or a repeated block header starts the
        /// next table.
        /// </summary>
        public static void DruckAuswertung(DataGrid grid, AuswData ausw, DruckOptionen opt,
            List<int> selRows, List<GridColumn> lColumns, string[] BlockHeader, string[] Header, string[] Footer, string[] Summe)
        {
            PrintDirector pd = new PrintDirector();
            try
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

                // Clearing the width caches makes the first slice compute the label column width,
                // which later slices reuse.
                mFirstColWidth = 0;
                mLastGridWidth = 0;
                mGrid = grid;
                _ausw = ausw;
                mSelRows = selRows;
                mlColumns = lColumns;
                mColFlags = new List<int>();

                // Drucken
                Print.Print pr = new Print.Print();
                Table tb = new Table();
                
                // Without a block header the analysis name is used as the title.
                if (BlockHeader == null) BlockHeader = new string[] { ausw.Name, "" };
                if (BlockHeader.Length < 2) BlockHeader = new string[] { BlockHeader[0], "" };
                if (Header == null) Header = new string[] { "" };
                // Without a footer the current date in short format is printed.
                if (Footer == null) Footer = new string[] { System.DateTime.Now.ToShortDateString() };
                if (Summe == null) Summe = new string[0];

                // Variante controls how the init and row methods treat the analysis columns.
                Variante = ausw.Variante;
                // The colour option is read from the global flag here, not from the current user's
                // options as in the other paths.
                mFarbig = BralaLia.Flag.DruckBetrFarbig;
                _opt = opt;
                PrintInit(out pr, out pd);
                pd.EnableLog = true;

                pd.Landscape = opt.Querformat;
                
                if (Header.Length > 0) PrintHeader(pd, Header);
                if (Footer.Length > 0) PrintFooter(pd, Footer);

                Block bl = pd.NewBlock("Tabelle", "1");
                // The block header shows the title and today's date.
                bl.AddHeader(1, BlockHeader[0], MibelixProcs.ConvHbci2DateString(MibelixProcs.TodayHbci()));


                // Tabelle initialisieren
                tb = pd.CreateTable(1);
                tb.AutoRowHeight = true;
                TableColumn Col;
                // Seiten in Zeilen/Spalten unterteilen
                int Rowspp = 0;
                // Colspp is the number of columns per slice including the label column; GetBreite
                // sets it and the rows per page through its ref parameters.
                int Colspp = 0;
                // Colcount is the number of data columns in the analysis matrix, which bounds the
                // slicing loop.
                int Colcount = _ausw.cData.Columns;
                // Despite its name ErsteZeile is the first data column of the current slice;
                // column 0 holds the row labels and is printed in every slice.
                int ErsteZeile = 1;// Die ersten beiden Zeilen sind Header und Datum/Seite
                int Breite = GetBreite(ref Rowspp, ref Colspp);
                bool bSpaltenKopf = true;
                bool bNichtFertig = false;
                int PageBreakCount = 0;
                // A slice never has more columns than the matrix has.
                if (Colspp > Colcount) Colspp = Colcount;

                bool bKunde = false;
                // Kundendruck?
                foreach (GridColumn g in mlColumns)
                {
                    if (g.DruckWidth > 0)
                    {
                        // In this layout every matrix column whose setting has a print width is
                        // printed, without slicing.
                        InitColumnsAuswertungKunde(ref tb, ErsteZeile, Colspp);
                        // Matrix row 0 holds the column headers, so data row j is read as row j +
                        // 1 and the loop runs Rows.Count - 1 times.
                        for (int j = 0; j < _ausw.cData.Rows.Count - 1; j++)
                        {
                            // With ErsteZeile still 1 in this branch, bSpaltenKopf is false for
                            // every j, so all rows go into the one table built above.
                            bSpaltenKopf = j == 0 && ErsteZeile > 1; // ErsteZeile>1 ist wichtig, damit Kopfzeile nicht ganz am Seitenanfang erscheint
                            if (bNichtFertig || bSpaltenKopf)
                            {
                                bl.AddTable(tb);
                                // A new slice starts on a new page once more than about half the
                                // page is used. Example in portrait with 45 rows per page: after
                                // 23 rows 45 - 23 - 1 = 21 is below 23 and a page break follows,
                                // while after 10 rows 34 is not below 10 and the header is
                                // repeated on the same page.
                                if (bNichtFertig || (!bNichtFertig && Rowspp - PageBreakCount - 1 < PageBreakCount))
                                {
                                    bl.AddPageBreak();
                                }
                                else
                                {
                                    // On the same page the block header is repeated, followed by
                                    // an empty bold one-column table, and the row count for the
                                    // page starts again.
                                    bl.AddHeader(1, BlockHeader[0], MibelixProcs.ConvHbci2DateString(MibelixProcs.TodayHbci()));
                                    tb = pd.CreateTable(1);
                                    tb.AutoRowHeight = true;
                                    ((TableCell)tb).Font = eFont.foBold;
                                    Col = tb.Columns.Add("", "", 0, eHorizontalAlignment.haLeft,
                                        eVerticalAlignment.vaCenter);
                                    bl.AddTable(tb);
                                    PageBreakCount = 0;
                                }
                                // The next slice gets a fresh table with normal font and its own
                                // columns.
                                tb = pd.CreateTable(1);
                                tb.AutoRowHeight = true;
                                ((TableCell)tb).Font = eFont.foNormal;
                                InitColumnsAuswertungKunde(ref tb, ErsteZeile, Colspp);
                            }
                            AddDruckTableRowAuswertungKunde(ref tb, j, ErsteZeile, Colspp);
                            PageBreakCount++;
                        }
                        // ErsteZeile is not read again after this step in this branch.
                        ErsteZeile += Colspp - 1;
                        bKunde = true;
                        break;
                    }
                }
                if (!bKunde)
                {
                    // A page needs column 0 and at least one data column, so ErsteZeile always
                    // advances. GetBreite and GetColsPerPage return at least 6 or at least 1 column.
                    if (Colspp < 2) Colspp = 2;
                    // The first slice's columns are set up before the loop; later slices get
                    // theirs when their first row is reached.
                    InitColumnsAuswertung(ref tb, ErsteZeile, Colspp);
                    // Example: 14 matrix columns with 6 per slice give slices starting at data
                    // columns 1, 6 and 11; after the third, ErsteZeile becomes 16 and the loop
                    // ends.
                    while (ErsteZeile < Colcount)
                    {
                        // Every slice prints all data rows, so each page group repeats the row
                        // labels for its own column range.
                        for (int j = 0; j < _ausw.cData.Rows.Count - 1; j++)
                        {
                            bSpaltenKopf = j == 0 && ErsteZeile > 1; // ErsteZeile>1 ist wichtig, damit Kopfzeile nicht ganz am Seitenanfang erscheint
                            if (bNichtFertig || bSpaltenKopf)
                            {
                                // The finished table of the previous slice is added before the
                                // break or repeated header.
                                bl.AddTable(tb);
                                if (bNichtFertig || (!bNichtFertig && Rowspp - PageBreakCount - 1 < PageBreakCount))
                                {
                                    bl.AddPageBreak();
                                }
                                else
                                {
                                    bl.AddHeader(1, BlockHeader[0], MibelixProcs.ConvHbci2DateString(MibelixProcs.TodayHbci()));
                                    tb = pd.CreateTable(1);
                                    tb.AutoRowHeight = true;
                                    ((TableCell)tb).Font = eFont.foBold;
                                    Col = tb.Columns.Add("", "", 0, eHorizontalAlignment.haLeft,
                                        eVerticalAlignment.vaCenter);
                                    bl.AddTable(tb);
                                    PageBreakCount = 0;
                                }
                                tb = pd.CreateTable(1);
                                tb.AutoRowHeight = true;
                                ((TableCell)tb).Font = eFont.foNormal;
                                InitColumnsAuswertung(ref tb, ErsteZeile, Colspp);
                            }
                            // Rows are written with the same ColStart and ColsPerPage as the
                            // columns of this slice so that cells and columns line up.
                            AddDruckTableRowAuswertung(ref tb, j, ErsteZeile, Colspp);
                            PageBreakCount++;
                        }
                        // Each slice moves on by its data columns only, Colspp - 1, since column 0
                        // is repeated.
                        ErsteZeile += Colspp - 1;
                    }
                }
                // Adds the table of the last slice, or the only table of the percentage layout.
                bl.AddTable(tb);
                pr.ShowPreview(pd);

                System.Windows.Input.Mouse.OverrideCursor = null;
            }
            catch (Exception e)
            {
                System.Windows.Input.Mouse.OverrideCursor = null;
                if (string.IsNullOrEmpty(pd.LogEntries))
                {
                    MessageBox.Show("Ein Fehler ist aufgetreten!\r\n\r\n" + e.ToString(), "MibelixGrids:DruckAuswertung", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                else
                {
                    MibelixProcs.SetClipboardText(pd.LogEntries);
                    MessageBox.Show("Ein Fehler ist aufgetreten!\r\nProtokoll:\r\nDas erweiterte Protokoll befindet sich in der Zwischenablage. Bitte dieses bei Bedarf dem Support zukommen lassen. \r\n\r\n" + e.ToString(), "MibelixGrids:DruckAuswertung", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
        }

        /// <summary>
        /// Writes one analysis data row for a slice: cell 0 holds the indented label, and the next
        /// cells hold the values of the visible data columns from ColStart on, at most ColsPerPage
        /// - 1 of them. Category variants print Betrag columns as formatted amounts and other
        /// columns as raw text; all other variants print every value as an amount.
        /// </summary>
        private static void AddDruckTableRowAuswertung(ref Table tb, int Row, int ColStart, int ColsPerPage)
        {
            TableRow tbRow = tb.Rows.Add();
            String str = "-------------------";
            // Row is a data index; the matrix is read at Row + 1 because its row 0 holds the
            // headers.
            int Einrueckung = _ausw.cData.Rows[Row + 1].Outlinelevel;
            int Zeile = 1;
            int Nulls = 0;
            int Zeros = 0;
            // Pos counts filled cells in the default variants and starts at 1 because cell 0 holds
            // the label.
            int Pos = 1; // Spaltenposition im DataGrid
            // Every level except the two special ones gets three spaces per level plus "-- ".
            // Level 2 gives six spaces and "-- ", while level 0 gives one space and "-- ", because
            // PadLeft never shortens the single-space string.
            if (Einrueckung != (int) AuswData.MibelixBase.MatrixLists.LevelPerSum &&
                Einrueckung != (int) AuswData.MibelixBase.MatrixLists.LevelEnden)
                str = " ".PadLeft(Einrueckung * 3, ' ') + "-- ";
            else
                str = "";

            // The label is the text of matrix column 0 for this row.
            tbRow[0].Text = str + _ausw.Data(Row + 1, 0);

            // Wir ermitteln die Spaltenposition anhand der Grid-Spaltenkoordinaten
            DataGridColumn dgc = mGrid.Columns[0];
            // Matrix columns are indexed by the same numbers as the grid columns here, so the two
            // must stay aligned.
            for (int i = ColStart; i < _ausw.cData.Columns; i++)
            {
                // The limit counts hidden columns too, the same way InitColumnsAuswertung counts
                // them, so both stop at the same matrix column.
                if (i - ColStart >= ColsPerPage - 1) break;
                // The category variants and all others differ in how values are formatted and
                // which cell index is used.
                switch (Variante)
                {
                    // PercentageSum, else NumberSum NumberDifference PercentageDifference
                    case Mibelix.Banco.Auswertung.Global.eVariante.Kategorie_Summierung_prozentual:
                    case Mibelix.Banco.Auswertung.Global.eVariante.Kategorie_Differenz_Zeitraum:
                    case Mibelix.Banco.Auswertung.Global.eVariante.Kategorie_Differenz_prozentual:
                        dgc = mGrid.Columns[i];
                        // This break leaves only the switch: a hidden column is skipped and the
                        // for loop goes on with the next one.
                        if (dgc.Visibility != Visibility.Visible) break;
                       
                        // Rows with a negative RowKey print in italics.
                        if (_ausw.cData.Rows[Row + 1].RowKey < 0)
                            tbRow[Zeile].Font = Mibelix.Banco.Print.eFont.foItalic;
                        // Whether a value is an amount is decided by the matrix's own header row,
                        // not by the grid header.
                        if (_ausw.Data(0, i) == "Betrag")
                        {	// Non empty numbers with levelsum should be suppressed, since the formula must not be corrected, categories of equal names are merged
                            // Betrag cells on LevelSum rows stay empty but still take their cell.
                            if (_ausw.cData.Rows[Row + 1].RowKey == (int)AuswData.MibelixBase.MatrixLists.LevelSum)
                                tbRow[Zeile++].Text = "";
                            else
                            {
                                tbRow[Zeile].Text = MibelixProcs.FormatBetragOut(_ausw.Data(Row + 1, i));
                                // Farbe?
                                if (mFarbig)
                                {
                                    if (MibelixProcs.BetragWert(_ausw.Data(Row + 1, i)) < 0) tbRow[Zeile].FontColor = COLOR_SALDO_ROT;
                                }
                                Zeile++;
                            }
                        }
                        else 
                        {
                            // Non-amount columns print the matrix text unchanged.
                            tbRow.Cells[Zeile].Text = _ausw.Data(Row + 1, i); 
                            Zeile++;
                        }
                        ++Zeros;
                        if (string.IsNullOrEmpty(tbRow.Cells[Zeile - 1].Text.Trim())) ++Nulls;
                        break;
                    default:	// Level and Number¦Difference
                        // Hidden columns take no cell, so Pos only advances for visible ones.
                        dgc = mGrid.Columns[i];
                        if (dgc.Visibility != Visibility.Visible) break;

                        if (_ausw.cData.Rows[Row + 1].RowKey < 0) tbRow[Pos].Font = Mibelix.Banco.Print.eFont.foItalic;
                        // Every visible value is formatted as an amount, and red is decided by its
                        // parsed value being below zero.
                        tbRow[Pos].Text = MibelixProcs.FormatBetragOut(_ausw.Data(Row + 1, i));
                        
                        // Farbe?
                        if (mFarbig)
                        {
                            if (MibelixProcs.BetragWert(_ausw.Data(Row + 1, i)) < 0) tbRow[Pos].FontColor = COLOR_SALDO_ROT;
                        }
                        Pos++;
                        break;
                }
            }
        }

        /// <summary>
        /// Builds the table columns of one analysis slice. Column 0 gets a width fixed on the first
        /// slice, and the visible data columns of the slice are scaled by one factor so that, on
        /// the first slice, label column and data columns together fill the page width.
        /// </summary>
        private static void InitColumnsAuswertung(ref Table tb, int ColStart, int ColsPerPage)
        {
            TableColumn TC;
            // Subtract counts the label column plus every visible data column of the slice.
            int Subtract = 1; // Daten-'Level' muss anders behandelt werden als normale Spaltendaten
            // Breite starts with the label column's on-screen width and then adds each visible
            // column of the slice.
            double Breite = mGrid.Columns[0].ActualWidth;
            double Fixwidth = _opt.Querformat ? Q_WIDTH : H_WIDTH;
            double Faktor = 1.0;

            // The same limit as in the row method: ColsPerPage - 1 matrix columns from ColStart,
            // hidden ones included.
            for (int i = ColStart; i < mGrid.Columns.Count; i++)
            {
                if (i - ColStart >= ColsPerPage - 1)
                {
                    break;
                }
                if (mGrid.Columns[i].Visibility != Visibility.Visible)
                {
                    continue;
                }

                Breite += mGrid.Columns[i].ActualWidth;
                Subtract++;
            }
            // On the first slice the label column's share of the on-screen width decides its
            // printed width, and the slice width is stored. Later slices with fewer visible
            // columns than a full slice get a proportionally narrower total, Breite /
            // mLastGridWidth of it, while full slices keep the full width, since Subtract /
            // ColsPerPage is integer division that gives 1.
            if (mFirstColWidth == 0)
            {
                // Example in portrait: label column 200 and five visible columns of 100 give
                // Breite 700, so the label column prints 200 * 1800 / 700, about 514, wide.
                mFirstColWidth = mGrid.Columns[0].ActualWidth * Fixwidth / Breite;
                mLastGridWidth = Breite;
            }
            else
            {
                // Subtract offset
                if (Subtract < ColsPerPage) Fixwidth *= Breite / mLastGridWidth;
                else Fixwidth *= Subtract / ColsPerPage;
            }

            // The label column's header text comes from GetColumnHeader, so a StackPanel header
            // prints its TextBox text.
            DataGridColumn dgc = mGrid.Columns[0];
            string sHeader = GetColumnHeader(dgc);

            TC = tb.Columns.Add(sHeader, sHeader,
                (int)mFirstColWidth, eHorizontalAlignment.haLeft, eVerticalAlignment.vaCenter);
            // Continuing the example: the factor is 1800 / 700, about 2.57, so each data column
            // prints (int)257 wide and the table totals about 1799.
            Faktor = Fixwidth / Breite;
            // Pos repräsentiert eigentliche Spaltenposition
            for (int i = ColStart; i < mGrid.Columns.Count; i++)
            {
                // Breaking at the same column as the row method keeps the number of table columns
                // equal to the number of cells written.
                if (i - ColStart >= ColsPerPage - 1) break; // Number of remaining DataColumns per page
                if (mGrid.Columns[i].Visibility != Visibility.Visible) continue;
                    dgc = mGrid.Columns[i];
                    // A column headed RowData gets no printed column.
                    if (dgc.Header.ToString() == "RowData") continue;
                switch (Variante)
                {
                    case Mibelix.Banco.Auswertung.Global.eVariante.Kategorie_Summierung_prozentual:
                    case Mibelix.Banco.Auswertung.Global.eVariante.Kategorie_Differenz_Zeitraum:
                    case Mibelix.Banco.Auswertung.Global.eVariante.Kategorie_Differenz_prozentual:
                            if (dgc.Visibility != Visibility.Visible) break;

                            // In the category variants only the grid's second-to-last column is
                            // right-aligned and the others are left-aligned; all other variants
                            // right-align every data column.
                            if (i == mGrid.Columns.Count - 2) TC = tb.Columns.Add(dgc.Header.ToString(), dgc.Header.ToString(), (int)(dgc.ActualWidth * Faktor), eHorizontalAlignment.haRight, eVerticalAlignment.vaCenter);
                            else TC = tb.Columns.Add(dgc.Header.ToString(), dgc.Header.ToString(), (int)(dgc.ActualWidth * Faktor), eHorizontalAlignment.haLeft, eVerticalAlignment.vaCenter);
                            break;
                        default:
                            TC = tb.Columns.Add(dgc.Header.ToString(), dgc.Header.ToString(),
                                (int)(dgc.ActualWidth * Faktor), eHorizontalAlignment.haRight, eVerticalAlignment.vaCenter);
                            break;
                }
            }
        }

        /// <summary>
        /// Writes one analysis data row for the percentage layout. In the category variants it
        /// walks every matrix column, prints those whose header is in lPrintColumns, and places
        /// them one after another from cell 0, Betrag columns as formatted amounts. Other variants
        /// place each value at cell i - ColStart + 1.
        /// </summary>
        private static void AddDruckTableRowAuswertungKunde(ref Table tb, int Row, int ColStart, int ColsPerPage)
        {
            TableRow tbRow = tb.Rows.Add();
            String str = "-------------------";
            int Einrueckung = _ausw.cData.Rows[Row + 1].Outlinelevel;
            int UnterNr = 0;
            // Pos starts at 0, so the first printable column writes into cell 0, over the indented
            // label set below.
            int Pos = 0;
            String sHeader = "";

            if (Einrueckung != (int)AuswData.MibelixBase.MatrixLists.LevelPerSum &&
                Einrueckung != (int)AuswData.MibelixBase.MatrixLists.LevelEnden)
                str = " ".PadLeft(Einrueckung * 3, ' ') + "-- ";
            else
                str = "";

            // The label uses the same indentation rule as AddDruckTableRowAuswertung.
            tbRow[0].Text = str + _ausw.Data(Row + 1, 0);
            // Wir ermitteln die Spaltenposition anhand der Grid-Spaltenkoordinaten
            DataGridColumn dgc = mGrid.Columns[0];

            // No slicing is applied here: every matrix column is considered, and the grid column
            // with the same index supplies the header.
            for (int i = 0; i < _ausw.cData.Columns; i++)
            {

                switch (Variante)
                {
                    // PercentageSum, else NumberSum NumberDifference PercentageDifference
                    case Mibelix.Banco.Auswertung.Global.eVariante.Kategorie_Summierung_prozentual:
                    case Mibelix.Banco.Auswertung.Global.eVariante.Kategorie_Differenz_Zeitraum:
                    case Mibelix.Banco.Auswertung.Global.eVariante.Kategorie_Differenz_prozentual:
                        dgc = mGrid.Columns[i];
                        sHeader = dgc.Header.ToString();
                        // A StackPanel header is treated as Kategorie, so the settings must use
                        // that name for it.
                        if (sHeader.Contains("StackPanel")) sHeader = "Kategorie";
                        // Only columns named in lPrintColumns take a cell, in matrix column order.
                        if (IsPrintColumn(sHeader))
                        {

                            if (_ausw.cData.Rows[Row + 1].RowKey < 0)
                                tbRow[Pos].Font = Mibelix.Banco.Print.eFont.foItalic;
                            // The value is read once and used for the empty test, the formatting
                            // and the colour test.
                            string sZelle = _ausw.Data(Row + 1, i);
                            if (string.IsNullOrEmpty(sZelle.Trim())) UnterNr++;

                            if (sHeader == "Betrag")
                            {
                                // An empty Betrag value leaves its cell without text; the cell is
                                // still counted.
                                if (!string.IsNullOrEmpty(sZelle.Trim()))
                                {
                                    tbRow[Pos].Text = MibelixProcs.FormatBetragOut(sZelle);
                                    if (mFarbig)
                                    {
                                        if (sZelle.IndexOf("-") > -1) tbRow[Pos].FontColor = COLOR_SALDO_ROT;
                                    }
                                }
                            }
                            else tbRow[Pos].Text = sZelle;
                            // Pos advances once for every printed column, whether its value was
                            // written or not.
                            Pos++;
                        }
                        break;
                    default:	// Noch kein Kunden-Druck!
                         // Here the cell index follows the matrix column index directly, so with
                         // ColStart 1 the matrix column i goes into cell i.
                         if (_ausw.cData.Rows[Row + 1].RowKey < 0) tbRow[i - ColStart + 1].Font = Mibelix.Banco.Print.eFont.foItalic;
                        tbRow[i - ColStart + 1].Text = MibelixProcs.FormatBetragOut(_ausw.Data(Row + 1, i));

                        // Farbe?
                        if (mFarbig)
                        {
                            if (MibelixProcs.BetragWert(_ausw.Data(Row + 1, i)) < 0) tbRow[i - ColStart + 1].FontColor = COLOR_SALDO_ROT;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Sets up the columns of the percentage-based analysis layout: it clears lPrintColumns,
        /// then adds one column for each setting with a positive DruckWidth, in Index order, with a
        /// width of DruckWidth percent of the page width, and records its name as printable.
        /// </summary>
        private static void InitColumnsAuswertungKunde(ref Table tb, int ColStart, int ColsPerPage)
        {
            lPrintColumns = new List<string>();
            TableColumn TC;
            double dWidth = 0;

            // The page width follows the stored options, since this method gets no landscape
            // parameter.
            int FIX_WIDTH = _opt.Querformat ? Q_WIDTH : H_WIDTH;

            // Tabelleneinstellungen
            List<GridColumn> listSorted = mlColumns.OrderBy(si => si.Index).ToList();

            foreach (GridColumn sc in listSorted)
            {
                if (sc.DruckWidth > 0)
                {
                    lPrintColumns.Add(sc.Name);

                    // Example in landscape: a DruckWidth of 20 gives 20 * 2700 / 100 = 540.
                    dWidth = sc.DruckWidth * FIX_WIDTH / 100;
                    TC = tb.Columns.Add(sc.Name, sc.Name, (int)dWidth, GetAlignment(sc.Name), eVerticalAlignment.vaCenter);
                    // Spaltenformat
                    mColFlags.Add(sc.Type);
                }
                else mColFlags.Add(0);
            }
        }


        /// <summary>
        /// Returns the text to print for a column header. For a StackPanel header it is the text of
        /// the TextBox that is the panel's second child, or an empty string if that child is not a
        /// TextBox; any other header returns its ToString text.
        /// </summary>
        private static string GetColumnHeader(DataGridColumn dgc)
        {
            // Spaltenbezeichnung kann auch aus einer TextBox
            // bestehen, wenn die spalte editierbar ist
            if (dgc.Header.ToString().IndexOf("StackPanel") > 0)
            {
                // The StackPanel test looks at the ToString text, which contains the type name, so
                // the cast below expects a real StackPanel.
                StackPanel sp = dgc.Header as StackPanel;

                // Kategorie-Itemsource ist StackPanel child 1
                TextBox tb = sp.Children[1] as TextBox;
                if (tb != null)
                    return tb.Text;
                else
                    return "";
            }
            else
                return dgc.Header.ToString();
        }

        #endregion

        #region Hilfsdienste

        /// <summary>
        /// Sets the rows per page and columns per slice for the analysis print and returns a width
        /// unit from integer division. Category variants use 7 columns when the page flag is set,
        /// otherwise 6; other variants take the count from GetColsPerPage. Landscape allows 30 rows
        /// and portrait 45.
        /// </summary>
        private static int GetBreite(ref int Rowspp, ref int Colspp)
        {
            int Breite = 0;

            if (Variante == Mibelix.Banco.Auswertung.Global.eVariante.Kategorie_Differenz_Zeitraum
                || Variante == Mibelix.Banco.Auswertung.Global.eVariante.Kategorie_Summierung_prozentual
                || Variante == Mibelix.Banco.Auswertung.Global.eVariante.Kategorie_Differenz_prozentual)
            {
                // Grid hat 'LevelCol' und CategoryCol
                Colspp = BralaLia.GetFlag(BralaLia.mibelixFlags.TrxPerPageA4) ? 7 : 6;
                if (_opt.Querformat)
                {
                    Rowspp = 30;
                    // Integer division: with 6 columns per slice this gives 23 / 5 = 4.
                    Breite = 23 / (Colspp - 1); // First Col has 1 extra unit
                }
                else
                {
                    Rowspp = 45;
                    // With 7 columns per slice this gives 14 / 6 = 2.
                    Breite = 14 / (Colspp - 1); // First Col has 1 extra unit
                }
            }
            else
            {
                // The count depends on the on-screen widths of the grid's columns.
                Colspp = GetColsPerPage();
                if (_opt.Querformat)
                {
                    Rowspp = 30;
                    // Example: 4 columns per slice give 23 / 4 = 5.
                    Breite = 23 / Colspp;
                }
                else
                {
                    Rowspp = 45;
                    Breite = 15 / Colspp;
                }
            }
            return Breite;
        }

        /// <summary>
        /// Counts grid columns in collection order until the visible widths passed so far exceed
        /// 700 in landscape or 470 in portrait; the column that crosses the limit is counted, and
        /// so are hidden columns before it. Example in portrait with widths 200, 200 and 100: the
        /// sum reaches 500 at the third column, so 3 is returned.
        /// </summary>
        private static int GetColsPerPage()
        {
            double dWidth = 0;
            int Max = _opt.Querformat ? 10 : 7;
            int Cols = 0;

            // If the limit is never crossed, every column of the grid is counted.
            foreach (DataGridColumn dgc in mGrid.Columns)
            {
                Cols++;
                if (dgc.Visibility == Visibility.Visible)
                {
                    dWidth += dgc.ActualWidth;
                    if (_opt.Querformat)
                    {
                        if (dWidth > 700) break;
                    }
                    else
                    {
                        if (dWidth > 470) break;
                    }
                }
            }
            // Cols is 0 only when the grid has no columns.
            if (Cols == 0) Cols = mGrid.Columns.Count;
            return Cols;
        }


        /// <summary>
        /// Reads the print text of one cell. It uses the realized cell element first (TextBlock
        /// text, CheckBox state, sort combo items), and when the cell is not realized it reads the
        /// row's data by column position. Compact dates with format flag 1 are converted, the label
        /// column of row definitions is indented by level, and any failure yields the text read so
        /// far, an empty string if nothing was read.
        /// </summary>
        private static string GetDruckText(int row, int col, DataGridColumn dgc)
        {
            string sTemp = "";
            string str = "-------------------";
            
            try
            {
                // GetCellContent returns null when the row's visual container has not been
                // generated, as happens to rows scrolled out of view under virtualization.
                FrameworkElement fe = dgc.GetCellContent(mGrid.Items[row]);
                Type t = dgc.GetType();

                // Without a cell element the data is read from the row itself.
                if (fe == null)
                {
                    // The printed position passed in is replaced by the column index found by
                    // header name, first among the table captions and then among the grid headers.
                    col = GetColumnFromItems(dgc.Header.ToString());
                    
                    if (Global.gModus == MibelixGridBase.eModus.Rechnungen)
                    {
                        // In Rechnungen mode the item is a row definition: the selection column
                        // prints "gew." for selected rows, and the error column prints the merged
                        // text for merged rows.
                        RowDef rd = (RowDef)mGrid.Items[row];
                        if (col == (int)GridCol_Rechnungen.Sel)
                        {
                            // Die erste Spalte ist das Ankreuz 'gew'
                            sTemp = rd.IsSelected ? "gew." : "";
                        }
                        else if (col == (int)GridCol_Rechnungen.Fehler)
                        {
                            // Hinweis durch Lastschrift-Hinweis ersetzen
                            if (rd.IsMerged) sTemp = rd.MergedText;
                            else sTemp = mTable.Rows[row][col].ToString();
                        }
                        else sTemp = mTable.Rows[row][col].ToString();
                    }
                    else
                    {
                        // Other modes read the row view by column index and fall back to the table
                        // row with the same index if that fails.
                        try
                        {
                            DataRowView dv;
                            dv = (DataRowView)mGrid.Items[row];
                            // Flag 1 marks a date stored in compact form, which is converted to a
                            // display date before printing.
                            if (mColFlags[col] == 1) // Datums-IContent ist nicht im RowData gespeichert!!
                                sTemp = MibelixProcs.ConvHbci2DateString(dv[col].ToString());
                            else sTemp = dv[col].ToString();
                        }
                        catch
                        {
                            if (mColFlags[col] == 1) // Datums-IContent ist nicht im RowData gespeichert!!
                                sTemp = MibelixProcs.ConvHbci2DateString(mTable.Rows[row][col].ToString());
                            else sTemp = mTable.Rows[row][col].ToString();
                        }
                    }
                }
                else if (fe.GetType() == typeof(TextBlock))
                {
                    // Es kann auch kein Header sein!
                    TextBlock tb = (TextBlock)fe;
                    // A realized TextBlock gives the displayed text, with the same date conversion
                    // for flag 1; here col is still the printed position passed in.
                    if (tb == null) return "";

                    if (Global.gModus == MibelixGridBase.eModus.Rechnungen)
                    {
                        if (mColFlags[col] == 1) // Datums-IContent ist nicht im RowData gespeichert!!
                            sTemp = MibelixProcs.ConvHbci2DateString(tb.Text);
                        else sTemp = tb.Text;
                    }
                    else if (Global.gModus == MibelixGridBase.eModus.Rueck_SammelUms)
                    {
                        if (mColFlags[col] == 1) // Datums-IContent ist nicht im RowData gespeichert!!
                            sTemp = MibelixProcs.ConvHbci2DateString(tb.Text);
                        else sTemp = tb.Text;
                    }
                    else
                    {
                        if (mColFlags[col] == 1) // Datums-IContent ist nicht im RowData gespeichert!!
                            sTemp = MibelixProcs.ConvHbci2DateString(tb.Text);
                        else sTemp = tb.Text;
                    }
                }
                else if (fe.GetType() == typeof(CheckBox))
                {
                    CheckBox cb = (CheckBox)fe;
                    // A checkbox prints "True" or "False", and an empty string when its state is
                    // undetermined, since a null nullable bool gives an empty string.
                    sTemp = cb.IsChecked.ToString();
                }
                else if (dgc.Header.ToString() == "Status")
                {
                    sTemp = "";
                }
                else if (dgc.Header.ToString() == "Sort")
                {
                    // The combo items belong to this row, from the global list indexed by row.
                    CBColumnItems itms = Global.CBItems[row];
                    
                    DataRowView dv = (DataRowView)mGrid.Items[row];
                    // A stored value like "x:2" keeps the part after the colon, 2; a value without
                    // a colon is used whole.
                    string[] sSplit = dv.Row.ItemArray[col].ToString().Split(new char[] { ':' });
                    if (sSplit.Length > 1) sTemp = sSplit[1];
                    else sTemp = dv.Row.ItemArray[col].ToString();

                    int iPos = 0;
                    // A numeric result is treated as an index into the row's combo items, so it is
                    // replaced by that item's text.
                    if (int.TryParse(sTemp, out iPos))
                    {
                        sTemp = itms.Items[iPos].ToString();
                    }
                }
                else
                {
                    // Any other cell element is read from the row definition's cells by the
                    // printed position.
                    try
                    {
                        // The item must be a row definition; otherwise the cast fails and the
                        // catch reads the table row instead.
                        RowDef rd = (RowDef)mGrid.Items[row];
                        if (Global.gModus == MibelixGridBase.eModus.Rechnungen)
                        {
                            if (col == (int)GridCol_Rechnungen.Sel)
                            {
                                // Die erste Spalte ist das Ankreuz 'gew'
                                sTemp = rd.IsSelected ? "gew." : "";
                            }
                            else
                            {
                                // Datumsfelder formatieren
                                if (mColFlags[col] == 1)
                                    sTemp = MibelixProcs.ConvHbci2DateString(rd.Cells[col].cell);
                                else sTemp = rd.Cells[col].cell;
                            }
                        }
                        else
                        {
                            // Outside Rechnungen mode the cell text is taken as it is, without
                            // date conversion.
                            sTemp = rd.Cells[col].cell;
                            // The label column of a row definition gets the same indentation by
                            // level as the analysis rows.
                            if (col == 0)
                            {
                                int Einrueckung = rd.Level;
                                if (Einrueckung != (int)AuswData.MibelixBase.MatrixLists.LevelPerSum &&
                                    Einrueckung != (int)AuswData.MibelixBase.MatrixLists.LevelEnden)
                                    str = " ".PadLeft(Einrueckung * 3, ' ') + "-- ";
                                else
                                    str = "";
                                sTemp = str + sTemp;
                            }
                        }
                    }
                    catch
                    {
                        // The table fallback uses the same row and column indices as the grid.
                        sTemp = mTable.Rows[row][col].ToString();
                    }
                }
            }
            catch { }
            // Exceptions caught by the outer block return whatever text had been read before the
            // failure.
            return sTemp;
        }

        /// <summary>
        /// Turns a status code stored in the row's data into a word. Codes 0, 1, 3 and 5 are
        /// replaced, and 2, 4, 8, 256 and any other value are returned as the stored text.
        /// </summary>
        private static string GetImageAsText(DataGridColumn dgc, int row, int col)
        {
            DataRowView dv = (DataRowView)mGrid.Items[row];
            string sCol = dv.Row.ItemArray[col].ToString();

            switch (sCol)
            {
                case "0":
                    sCol = "Freigegeben";
                    break;
                case "1":
                    sCol = "Gesperrt";
                    break;
                case "2":
                    break;
                case "3":
                    sCol = "SendFehler";
                    break;
                case "4":
                    break;
                case "5":
                    sCol = "SendOk";
                    break;
                case "8":
                    break;
                case "256":
                    break;
            }
            return sCol;
        }

        // Betrag extrahieren
        private static String RemoveAlpha(string sIn)
        {
            // Keeps only digits, plus and minus signs, commas and periods, so "-1.234,56 EUR"
            // becomes "-1.234,56" and text without any of them becomes an empty string. A null
            // input fails at ToCharArray.
            string strNew = "";
            // The result is built by string concatenation one character at a time.
            foreach (char c in sIn.ToCharArray())
            {
                switch (c)
                {
                    case '-':
                    case '+':
                    case ',':
                    case '.':
                    case '0':
                    case '1':
                    case '2':
                    case '3':
                    case '4':
                    case '5':
                    case '6':
                    case '7':
                    case '8':
                    case '9':
                        strNew += c;
                        break;
                    default:
                        break;
                }
            }
            return strNew;
        }

        /// <summary>
        /// Finds a column position by name: first the index of the first table column whose Caption
        /// matches, then, if none matches or the table is missing, the index of the first grid
        /// column whose header text matches. Otherwise it returns -1.
        /// </summary>
        private static int GetColumnFromItems(string sCol)
        {
            int i = 0;
            try
            {
                foreach (DataColumn dc in mTable.Columns)
                {
                    if (dc.Caption == sCol) return i;
                    i++;
                }
            }
            catch { }
            // The grid search counts columns in collection order, not display order, so a match at
            // the fourth grid column returns 3.
            i = 0;
            try
            {
                foreach (DataGridColumn dgc in mGrid.Columns)
                {
                    if (dgc.Header.ToString() == sCol) return i;
                    i++;
                }
            }
            catch { }
            // -1 means no match; callers use it as an index, so the read fails and their catch
            // handles it.
            return -1;
        }
        #endregion
    }
}
