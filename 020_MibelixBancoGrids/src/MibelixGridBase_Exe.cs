using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Serialize;

namespace Mibelix.Banco.Grids
{
    /// <summary>
    /// Die Funktionen der Grids, die das Hauptprogramm (Seiten und Formulare) aufruft:
    /// CSV-Export, Spaltenoptionen, Hervorhebungen, Bearbeiten einer Zelle.
    /// </summary>
    public partial class MibelixGridBase : UserControl
    {
        #region Eigenschaften
        /// <summary>Schlüssel der Grid-Einstellungen (Name des Modus).</summary>
        public string GridKey
        {
            get { return mKey; }
        }

        /// <summary>Der Modus, mit dem das Grid initialisiert wurde.</summary>
        public eModus LocalModus
        {
            get { return mModus; }
        }

        /// <summary>Die Spalten in Anzeigereihenfolge, z.B. um ein Summen-Grid gleich auszurichten.</summary>
        public List<GridColumn> ColumnList
        {
            get { return lColumns; }
        }

        /// <summary>Index der Spalte, deren Beträge summiert werden (-1 = keine).</summary>
        public int SummeSpalte
        {
            get { return SumColumn; }
            set { SumColumn = value; }
        }
        #endregion

        #region Optionen
        /// <summary>
        /// Öffnet die Spaltenauswahl des Grids. Der Options-Button wird beim ersten Aufruf oben
        /// rechts in das Grid gelegt.
        /// </summary>
        public virtual void ZeigeOptions()
        {
            if (lColumns == null) return;
            if (Exop == null)
            {
                AddExpandableOption();
                Exop.GridKey = mKey;
                Panel p = this.Content as Panel;
                if (p != null) p.Children.Add(Exop);
            }
            Exop.ExpandOptions();
        }

        /// <summary>
        /// Spaltenauswahl über das Tabellenmenü. bMREF: Mandatsreferenz und Auftragsdatum stehen
        /// zur Auswahl (Lastschriften), bei Überweisungen (false) nicht.
        /// </summary>
        public void ZeigeOptions(bool bMREF)
        {
            ZeigeOptions(bMREF, 0);
        }

        /// <summary>
        /// Wie ZeigeOptions(bMREF); dHeight ist die Höhe des Bereichs (Dock), in die die
        /// Auswahl passen soll (0 = ohne Begrenzung).
        /// </summary>
        public void ZeigeOptions(bool bMREF, double dHeight)
        {
            if (lColumns == null) return;
            if (Exop == null)
            {
                AddExpandableOption();
                Exop.GridKey = mKey;
                Panel p = this.Content as Panel;
                if (p != null) p.Children.Add(Exop);
            }
            Exop.MREF = bMREF;
            if (dHeight > 0) Exop.GridHeight = dHeight;
            Exop.ExpandOptions();
        }

        public void CollapseOptions()
        {
            if (Exop != null)
                Exop.CollapseOptions();
        }

        /// <summary>
        /// Übernimmt Sichtbarkeit, Breite und Reihenfolge der Spalten aus der Spaltenliste eines
        /// anderen Grids (gleiche Spaltennamen).
        /// </summary>
        public void ShowColumns(List<GridColumn> lCs)
        {
            if (lCs == null || mGrid == null) return;
            foreach (GridColumn gc in lCs)
            {
                foreach (DataGridColumn dgc in mGrid.Columns)
                {
                    if (dgc.Header == null || dgc.Header.ToString() != gc.Name) continue;
                    dgc.Visibility = ((gc.Flag & (int)eColFlags.Visible) == (int)eColFlags.Visible) ? Visibility.Visible : Visibility.Collapsed;
                    dgc.Width = new DataGridLength(gc.Width, gc.WidthUnit);
                    break;
                }
            }
            ReorderColumns(lCs);
        }

        /// <summary>Blendet die Kontrollkästchen-Spalte ein oder aus.</summary>
        public void ShowCB(bool bShow)
        {
            if (mGrid == null) return;
            foreach (DataGridColumn dgc in mGrid.Columns)
            {
                if (dgc is DataGridCheckBoxColumn)
                    dgc.Visibility = bShow ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public void ScrollBarVisibility(bool bShow)
        {
            if (mGrid == null) return;
            mGrid.HorizontalScrollBarVisibility = bShow ? System.Windows.Controls.ScrollBarVisibility.Auto : System.Windows.Controls.ScrollBarVisibility.Hidden;
            mGrid.VerticalScrollBarVisibility = bShow ? System.Windows.Controls.ScrollBarVisibility.Auto : System.Windows.Controls.ScrollBarVisibility.Hidden;
        }

        /// <summary>
        /// Kategorien für die Anzeige der Kategorienamen; bEinAus: nur Einnahmen/Ausgaben-Kategorien.
        /// </summary>
        public void InitKategorieGrid(MibelixKategorien kats, bool bEinAus)
        {
            Global.gKat = kats;
            mKatModus = bEinAus ? eKategorieModus.Auswahl : eKategorieModus.Verwaltung;
        }

        /// <summary>
        /// Mit true meldet das Grid (GridLoaded), sobald alle Zeilen erzeugt sind.
        /// </summary>
        public void SetItemContainerEvent(bool bOn)
        {
            mbItemContainerhandler = bOn;
        }
        #endregion

        #region Hervorhebungen
        /// <summary>
        /// Zeile fett (und mit Linie oben) darstellen. Die Liste lstBoldRows gilt für den nächsten
        /// Aufbau der Zeilen, eine schon sichtbare Zeile wird sofort geändert.
        /// </summary>
        public void SetBold(int row, bool bBold, bool bLinie = false)
        {
            if (bBold && !lstBoldRows.Contains(row)) lstBoldRows.Add(row);
            if (!bBold) lstBoldRows.Remove(row);
            if (mGrid == null) return;
            DataGridRow dgr = mGrid.ItemContainerGenerator.ContainerFromIndex(row) as DataGridRow;
            if (dgr == null) return;
            dgr.FontWeight = bBold ? FontWeights.Bold : FontWeights.Normal;
            if (bLinie)
            {
                dgr.BorderBrush = Global.grdCustom.Tabellenkopflinie ?? Brushes.Black;
                dgr.BorderThickness = new Thickness(0, 1, 0, 0);
            }
        }

        /// <summary>
        /// Die Zeile als eine durchgehende Zelle mit dem Text zeigen (z.B. Kontoname als
        /// Gruppenkopf). Gilt für den nächsten Aufbau der Zeilen (SetItemSource).
        /// </summary>
        public void MergeRow(int row, string sText)
        {
            int i = lstMergedRows.IndexOf(row);
            if (i > -1)
                lstMergedText[i] = sText;
            else
            {
                lstMergedRows.Add(row);
                lstMergedText.Add(sText);
            }
        }

        /// <summary>
        /// Startseite: die Zeile mit der Zeilen-ID (z.B. ein als gelesen markierter Umsatz) fett
        /// oder normal zeigen, ohne das Grid neu aufzubauen.
        /// </summary>
        public void SetBoldStart(int ID, bool bBold)
        {
            if (mTable == null) return;
            int c = mbInit ? mTable.Columns.Count - 1 : 0;
            for (int row = 0; row < mTable.Rows.Count; row++)
            {
                if (mTable.Rows[row][c].ToString() != ID.ToString()) continue;
                if (mGridTyp == eGridTyp.HierarchieGrid && mGridDef != null)
                {
                    if (bBold && !lstBoldRows.Contains(row)) lstBoldRows.Add(row);
                    if (!bBold) lstBoldRows.Remove(row);
                    RowDef rd = FindRowDef(mGridDef.Source, row);
                    if (rd != null) rd.IsBold = bBold ? 1 : 0;
                }
                else SetBold(row, bBold);
                return;
            }
        }

        /// <summary>
        /// Hierarchie-Grid: Text einer Zelle in der Tabelle und in der angezeigten Zeile ändern
        /// (z.B. die Markierungsfarbe in Spalte 1), ohne das Grid neu aufzubauen. row ist die
        /// Tabellenzeile (SelectedRowNumbers).
        /// </summary>
        public void UpdateHGridText(int row, int col, string sText)
        {
            int c = GetColIndex(col);
            string sCol = mColName;
            SetText(row, col, sText);
            if (!String.IsNullOrEmpty(sCol)) c = mTable.Columns.IndexOf(sCol);
            if (mGridDef == null) return;
            RowDef rd = FindRowDef(mGridDef.Source, row);
            if (rd != null && rd.Cells != null && c > -1 && c < rd.Cells.Count)
            {
                rd.Cells[c].cell = sText;
                rd.CellChanged();
            }
        }

        /// <summary>Die RowDef einer Tabellenzeile (RowNumber), auch unter aufgeklappten Zeilen.</summary>
        protected static RowDef FindRowDef(IEnumerable<RowDef> rows, int row)
        {
            if (rows == null) return null;
            foreach (RowDef rd in rows)
            {
                if (rd.RowNumber == row) return rd;
                RowDef child = FindRowDef(rd.Children, row);
                if (child != null) return child;
            }
            return null;
        }

        /// <summary>Schriftfarbe einer Zelle (z.B. Gewinn grün, Verlust rot).</summary>
        public void SetForegroundColor(int row, int col, Brush brush)
        {
            if (mGrid == null) return;
            mGrid.UpdateLayout();
            DataGridCell cell = GetCell(mGrid, row, col);
            if (cell != null) cell.Foreground = brush;
        }
        #endregion

        #region Bearbeiten
        /// <summary>Startet das Bearbeiten der Zelle in Zeile row und Spalte col.</summary>
        public void BeginEdit(int row, int col)
        {
            if (mGrid == null || row < 0 || row >= mGrid.Items.Count) return;
            DataGridColumn dgc = Column(col);
            if (dgc == null) return;
            mbEdit = true;
            mEditRow = row;
            mEditCol = col;
            mGrid.IsReadOnly = false;
            dgc.IsReadOnly = false;
            mGrid.SelectedIndex = row;
            mGrid.ScrollIntoView(mGrid.Items[row]);
            mGrid.Focus();
            mGrid.CurrentCell = new DataGridCellInfo(mGrid.Items[row], dgc);
            mGrid.BeginEdit();
        }

        public void BeginEdit(int row, string colname)
        {
            BeginEdit(row, GetColumnFromGrid(colname));
        }
        #endregion

        #region CSV-Export
        /// <summary>
        /// Exportiert alle oder die markierten Zeilen (Abfrage frmCSVExport) mit den sichtbaren
        /// Spalten in eine CSV-Datei (Trennzeichen ';').
        /// </summary>
        public void ExportCSV()
        {
            try
            {
                if (mGrid == null || mTable == null) return;
                frmCSVExport frm = new frmCSVExport();
                if (frm.ShowDialog() != true) return;

                Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
                dlg.Filter = "CSV-Dateien (*.csv)|*.csv|Alle Dateien (*.*)|*.*";
                dlg.DefaultExt = ".csv";
                dlg.FileName = (mKey == "" ? "Export" : mKey) + ".csv";
                if (dlg.ShowDialog() != true) return;

                File.WriteAllText(dlg.FileName, GetCSV(frm.Option == 1), Encoding.Default);
            }
            catch (Exception ex)
            {
                MessageBox.Show(FEHLER + ex.Message, "ExportCSV", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// CSV-Export mit (true) oder ohne (false) Abfrage alle/markierte Zeilen; ohne Abfrage
        /// werden alle Zeilen exportiert.
        /// </summary>
        public void ExportCSV(bool bAbfrage)
        {
            if (bAbfrage)
            {
                ExportCSV();
                return;
            }
            try
            {
                if (mGrid == null || mTable == null) return;
                Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
                dlg.Filter = "CSV-Dateien (*.csv)|*.csv|Alle Dateien (*.*)|*.*";
                dlg.DefaultExt = ".csv";
                dlg.FileName = (mKey == "" ? "Export" : mKey) + ".csv";
                if (dlg.ShowDialog() != true) return;

                File.WriteAllText(dlg.FileName, GetCSV(false), Encoding.Default);
            }
            catch (Exception ex)
            {
                MessageBox.Show(FEHLER + ex.Message, "ExportCSV", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Der CSV-Text: Kopfzeile mit den Spaltennamen, dann je Zeile die Werte der sichtbaren
        /// Spalten in Anzeigereihenfolge.
        /// </summary>
        public string GetCSV(bool bNurMarkierte)
        {
            List<DataGridColumn> cols = new List<DataGridColumn>();
            foreach (DataGridColumn dgc in mGrid.Columns)
            {
                if (dgc.Visibility != Visibility.Visible || dgc.Header == null) continue;
                if (!mTable.Columns.Contains(dgc.Header.ToString())) continue;
                cols.Add(dgc);
            }
            cols.Sort((a, b) => a.DisplayIndex.CompareTo(b.DisplayIndex));

            StringBuilder sb = new StringBuilder();
            List<string> felder = new List<string>();
            foreach (DataGridColumn dgc in cols) felder.Add(CsvFeld(dgc.Header.ToString()));
            sb.AppendLine(string.Join(";", felder));

            List<int> rows = new List<int>();
            if (bNurMarkierte)
                rows = SelectedRowNumbers;
            else
                for (int i = 0; i < mGrid.Items.Count; i++) rows.Add(i);

            foreach (int r in rows)
            {
                DataRowView drv = (r >= 0 && r < mGrid.Items.Count) ? mGrid.Items[r] as DataRowView : null;
                if (drv == null) continue;
                felder.Clear();
                foreach (DataGridColumn dgc in cols)
                    felder.Add(CsvFeld(Convert.ToString(drv[dgc.Header.ToString()])));
                sb.AppendLine(string.Join(";", felder));
            }
            return sb.ToString();
        }

        private static string CsvFeld(string s)
        {
            if (s == null) return "";
            if (s.IndexOfAny(new char[] { ';', '"', '\r', '\n' }) >= 0)
                return "\"" + s.Replace("\"", "\"\"") + "\"";
            return s;
        }
        #endregion
    }
}
