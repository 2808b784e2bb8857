// Stand-in for the Excel COM interop types (Microsoft.Office.Interop.Excel): Excel itself is a
// Windows-only host and no package serves its interop assembly here. Only the members that
// 019_MibelixBancoExport calls. Instead of driving Excel, the workbook is kept in memory and
// SaveAs writes it as an XML spreadsheet (SpreadsheetML 2003, which Excel opens as .xls);
// Workbooks.Open reads such a file back.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlHAlign
    {
        xlHAlignGeneral = 1,
        xlHAlignLeft = -4131,
        xlHAlignCenter = -4108,
        xlHAlignRight = -4152,
    }

    public class Application
    {
        /// <summary>
        /// DisplayAlerts and Visible have no effect in this stub: nothing is shown and nothing
        /// asks, whereas Excel shows its window and, with alerts on, prompts before overwriting or
        /// discarding changes.
        /// </summary>
        public bool DisplayAlerts { get; set; } = true;
        public bool Visible { get; set; }
        public Workbooks Workbooks { get; } = new Workbooks();

        public void Quit()
        {
            // Quit here only forgets the open workbooks and saves nothing; Excel itself closes the
            // application.
            Workbooks.Clear();
        }
    }

    public class Workbooks
    {
        private readonly List<Workbook> mBooks = new List<Workbook>();

        public Workbook Add()
        {
            Workbook wb = new Workbook();
            wb.Worksheets.Add();
            mBooks.Add(wb);
            return wb;
        }

        public Workbook Open(string Filename)
        {
            Workbook wb = Workbook.Load(Filename);
            mBooks.Add(wb);
            return wb;
        }

        internal void Clear()
        {
            mBooks.Clear();
        }
    }

    public class Workbook
    {
        internal static readonly XNamespace ss = "urn:schemas-microsoft-com:office:spreadsheet";
        public Sheets Worksheets { get; } = new Sheets();
        public string FullName { get; private set; } = "";

        public void SaveAs(object Filename)
        {
            FullName = Filename.ToString();
            Save();
        }

        public void Save()
        {
            List<XElement> styles = new List<XElement>();
            Dictionary<string, string> styleIds = new Dictionary<string, string>();
            XElement book = new XElement(ss + "Workbook", new XAttribute(XNamespace.Xmlns + "ss", ss));
            XElement stylesElem = new XElement(ss + "Styles");
            book.Add(stylesElem);
            foreach (Worksheet ws in Worksheets.All)
            {
                XElement table = new XElement(ss + "Table");
                foreach (KeyValuePair<int, double> w in ws.ColumnWidths.OrderBy(k => k.Key))
                    table.Add(new XElement(ss + "Column", new XAttribute(ss + "Index", w.Key), new XAttribute(ss + "Width", w.Value.ToString(CultureInfo.InvariantCulture))));
                foreach (var row in ws.CellValues.GroupBy(c => c.Key.Item1).OrderBy(g => g.Key))
                {
                    XElement r = new XElement(ss + "Row", new XAttribute(ss + "Index", row.Key));
                    foreach (var cell in row.OrderBy(c => c.Key.Item2))
                    {
                        XElement c = new XElement(ss + "Cell", new XAttribute(ss + "Index", cell.Key.Item2));
                        string key = ws.GetStyleKey(cell.Key.Item1, cell.Key.Item2);
                        if (key != null)
                        {
                            if (!styleIds.ContainsKey(key))
                            {
                                string id = "s" + (styleIds.Count + 1).ToString();
                                styleIds[key] = id;
                                string[] a = key.Split('|');
                                XElement st = new XElement(ss + "Style", new XAttribute(ss + "ID", id));
                                if (a[0] != "") st.Add(new XElement(ss + "NumberFormat", new XAttribute(ss + "Format", a[0])));
                                if (a[1] != "") st.Add(new XElement(ss + "Alignment", new XAttribute(ss + "Horizontal", a[1])));
                                stylesElem.Add(st);
                            }
                            c.Add(new XAttribute(ss + "StyleID", styleIds[key]));
                        }
                        double d;
                        object v = cell.Value;
                        bool bZahl = (v is int || v is long || v is double || v is decimal);
                        string text = Convert.ToString(v, CultureInfo.InvariantCulture);
                        if (!bZahl && key != null && key.Split('|')[0] != "" && double.TryParse(text, NumberStyles.Any, CultureInfo.GetCultureInfo("de-DE"), out d))
                        {
                            text = d.ToString(CultureInfo.InvariantCulture);
                            bZahl = true;
                        }
                        c.Add(new XElement(ss + "Data", new XAttribute(ss + "Type", bZahl ? "Number" : "String"), text));
                        r.Add(c);
                    }
                    table.Add(r);
                }
                book.Add(new XElement(ss + "Worksheet", new XAttribute(ss + "Name", ws.Name), table));
            }
            new XDocument(new XDeclaration("1.0", "utf-8", null),
                new XProcessingInstruction("mso-application", "progid=\"Excel.Sheet\""), book).Save(FullName);
        }

        public void Close(object SaveChanges = null)
        {
            // An omitted SaveChanges closes without saving here, whereas Excel asks the user
            // whether to save a changed workbook; a workbook without a file name is not saved here
            // even with true, where Excel would ask for a name.
            if (SaveChanges is bool && (bool)SaveChanges && FullName != "") Save();
        }

        internal static Workbook Load(string file)
        {
            Workbook wb = new Workbook();
            wb.FullName = file;
            XDocument doc = XDocument.Load(file);
            foreach (XElement wsElem in doc.Root.Elements(ss + "Worksheet"))
            {
                Worksheet ws = (Worksheet)wb.Worksheets.Add(After: wb.Worksheets.Count > 0 ? wb.Worksheets[wb.Worksheets.Count] : null);
                ws.Name = (string)wsElem.Attribute(ss + "Name") ?? ws.Name;
                int r = 0;
                foreach (XElement row in wsElem.Descendants(ss + "Row"))
                {
                    r = (int?)row.Attribute(ss + "Index") ?? r + 1;
                    int c = 0;
                    foreach (XElement cell in row.Elements(ss + "Cell"))
                    {
                        c = (int?)cell.Attribute(ss + "Index") ?? c + 1;
                        XElement data = cell.Element(ss + "Data");
                        if (data == null) continue;
                        if ((string)data.Attribute(ss + "Type") == "Number")
                            ws.CellValues[Tuple.Create(r, c)] = double.Parse(data.Value, CultureInfo.InvariantCulture);
                        else
                            ws.CellValues[Tuple.Create(r, c)] = data.Value;
                    }
                }
            }
            if (wb.Worksheets.Count == 0) wb.Worksheets.Add();
            return wb;
        }
    }

    public class Sheets
    {
        private readonly List<Worksheet> mSheets = new List<Worksheet>();

        internal IEnumerable<Worksheet> All { get { return mSheets; } }

        public int Count { get { return mSheets.Count; } }

        /// <summary>1-based like Excel</summary>
        public object this[object Index]
        {
            get
            {
                // An unknown sheet name or an index out of range throws InvalidOperationException
                // or ArgumentOutOfRangeException here, where Excel raises a COMException.
                if (Index is string) return mSheets.First(s => s.Name == (string)Index);
                return mSheets[Convert.ToInt32(Index) - 1];
            }
        }

        /// <summary>
        /// Count and Type are ignored, so exactly one sheet is added; with neither Before nor After
        /// it goes to the end, whereas Excel inserts it before the active sheet, and names always
        /// follow the pattern Tabelle1, Tabelle2 regardless of language.
        /// </summary>
        public object Add(object Before = null, object After = null, object Count = null, object Type = null)
        {
            Worksheet ws = new Worksheet();
            int n = 1;
            while (mSheets.Any(s => s.Name == "Tabelle" + n.ToString())) n++;
            ws.Name = "Tabelle" + n.ToString();
            if (Before is Worksheet) mSheets.Insert(mSheets.IndexOf((Worksheet)Before), ws);
            else if (After is Worksheet) mSheets.Insert(mSheets.IndexOf((Worksheet)After) + 1, ws);
            else mSheets.Add(ws);
            return ws;
        }
    }

    public class Worksheet
    {
        internal readonly Dictionary<Tuple<int, int>, object> CellValues = new Dictionary<Tuple<int, int>, object>();
        internal readonly Dictionary<int, double> ColumnWidths = new Dictionary<int, double>();
        internal readonly List<Microsoft.Office.Interop.Excel.Range> Formatted = new List<Microsoft.Office.Interop.Excel.Range>();

        public string Name { get; set; } = "";

        public Microsoft.Office.Interop.Excel.Range Cells
        {
            get { return new Microsoft.Office.Interop.Excel.Range(this, 1, 1, Microsoft.Office.Interop.Excel.Range.MAXROW, Microsoft.Office.Interop.Excel.Range.MAXCOL); }
        }

        public Microsoft.Office.Interop.Excel.Range Columns
        {
            get { return new Microsoft.Office.Interop.Excel.Range(this, 1, 1, Microsoft.Office.Interop.Excel.Range.MAXROW, Microsoft.Office.Interop.Excel.Range.MAXCOL, true); }
        }

        public RangeIndexer Range
        {
            get { return new RangeIndexer(this); }
        }

        /// <summary>Format|Ausrichtung der zuletzt formatierten Range, die die Zelle enthält.</summary>
        internal string GetStyleKey(int row, int col)
        {
            string fmt = null, align = null;
            foreach (Microsoft.Office.Interop.Excel.Range r in Formatted)
            {
                if (!r.Contains(row, col)) continue;
                if (r.FormatSet) fmt = r.NumberFormat.ToString();
                if (r.AlignSet) align = ((XlHAlign)r.HorizontalAlignment).ToString().Replace("xlHAlign", "");
            }
            if (fmt == null && align == null) return null;
            return (fmt ?? "") + "|" + (align ?? "");
        }
    }

    /// <summary>Worksheet.Range["A1", "B5"]</summary>
    public class RangeIndexer
    {
        private readonly Worksheet mSheet;
        internal RangeIndexer(Worksheet ws) { mSheet = ws; }

        public Range this[object Cell1, object Cell2 = null]
        {
            get
            {
                int r1, c1, r2, c2;
                // Cell1 and Cell2 must each be a single A1 reference here; Excel also accepts an
                // area such as "A1:B5" or Range objects, which this stub cannot parse.
                Range.Parse(Cell1.ToString(), out r1, out c1);
                if (Cell2 == null) { r2 = r1; c2 = c1; }
                else Range.Parse(Cell2.ToString(), out r2, out c2);
                return new Range(mSheet, Math.Min(r1, r2), Math.Min(c1, c2), Math.Max(r1, r2), Math.Max(c1, c2));
            }
        }
    }

    public class Range
    {
        internal const int MAXROW = 1048576;
        internal const int MAXCOL = 16384;
        private readonly Worksheet mSheet;
        private readonly int mRow1, mCol1, mRow2, mCol2;
        private readonly bool mColumns;
        private object mNumberFormat;
        private object mHAlign;
        internal bool FormatSet, AlignSet;

        internal Range(Worksheet ws, int row1, int col1, int row2, int col2, bool columns = false)
        {
            mSheet = ws; mRow1 = row1; mCol1 = col1; mRow2 = row2; mCol2 = col2; mColumns = columns;
        }

        internal bool Contains(int row, int col)
        {
            return row >= mRow1 && row <= mRow2 && col >= mCol1 && col <= mCol2;
        }

        private readonly object mWert;

        /// <summary>Ein zugewiesener Wert (Cells[z, s] = "Text"), noch ohne Zelle.</summary>
        private Range(object wert)
        {
            mWert = wert;
        }

        public static implicit operator Range(string v) { return new Range(v); }
        public static implicit operator Range(int v) { return new Range(v); }
        public static implicit operator Range(long v) { return new Range(v); }
        public static implicit operator Range(double v) { return new Range(v); }
        public static implicit operator Range(decimal v) { return new Range(v); }

        /// <summary>Cells[Zeile, Spalte] (relativ zur Range, 1-basiert); Columns[Spalte]</summary>
        public Range this[object RowIndex, object ColumnIndex = null]
        {
            get
            {
                if (mColumns && ColumnIndex == null)
                {
                    int c = mCol1 + Convert.ToInt32(RowIndex) - 1;
                    return new Range(mSheet, 1, c, MAXROW, c);
                }
                int r = mRow1 + Convert.ToInt32(RowIndex) - 1;
                int col = mCol1 + Convert.ToInt32(ColumnIndex ?? 1) - 1;
                return new Range(mSheet, r, col, r, col);
            }
            set
            {
                int r = mRow1 + Convert.ToInt32(RowIndex) - 1;
                int col = mCol1 + Convert.ToInt32(ColumnIndex ?? 1) - 1;
                mSheet.CellValues[Tuple.Create(r, col)] = (value != null && value.mSheet == null) ? value.mWert : (value != null ? value.Value : null);
            }
        }

        /// <summary>
        /// Reading gives only the top-left cell and writing sets only that cell, whereas Excel
        /// returns a two-dimensional array for a multi-cell range and fills every cell on
        /// assignment.
        /// </summary>
        public object Value
        {
            get
            {
                object v;
                if (mSheet == null) return mWert;
                return mSheet.CellValues.TryGetValue(Tuple.Create(mRow1, mCol1), out v) ? v : null;
            }
            set { mSheet.CellValues[Tuple.Create(mRow1, mCol1)] = value; }
        }

        public object NumberFormat
        {
            // A range that was never formatted gives null here, where Excel reports "General".
            get { return mNumberFormat; }
            set { mNumberFormat = value; FormatSet = true; if (!mSheet.Formatted.Contains(this)) mSheet.Formatted.Add(this); }
        }

        public object HorizontalAlignment
        {
            get { return mHAlign; }
            set { mHAlign = value; AlignSet = true; if (!mSheet.Formatted.Contains(this)) mSheet.Formatted.Add(this); }
        }

        /// <summary>Spaltenbreite nach dem längsten Text der Spalte (etwa 7 Punkte je Zeichen).</summary>
        public object AutoFit()
        {
            // Excel autofits only whole rows or columns and raises an error otherwise, while this
            // stub sizes the columns of any range from its own cells; a range reaching the last
            // column that did not come from Columns, such as Cells, sizes only its first column.
            for (int c = mCol1; c <= Math.Min(mCol2, MAXCOL); c++)
            {
                int len = mSheet.CellValues.Where(k => k.Key.Item2 == c && Contains(k.Key.Item1, c))
                    .Select(k => Convert.ToString(k.Value, CultureInfo.CurrentCulture).Length).DefaultIfEmpty(0).Max();
                if (len > 0) mSheet.ColumnWidths[c] = Math.Min(255, len + 2) * 7.0;
                if (!mColumns && mCol2 == MAXCOL) break;
            }
            return true;
        }

        /// <summary>"B12" -> Zeile 12, Spalte 2</summary>
        internal static void Parse(string a1, out int row, out int col)
        {
            a1 = a1.Replace("$", "").ToUpperInvariant();
            int i = 0;
            col = 0;
            while (i < a1.Length && char.IsLetter(a1[i])) col = col * 26 + (a1[i++] - 'A' + 1);
            row = int.Parse(a1.Substring(i), CultureInfo.InvariantCulture);
        }
    }
}
