/*
 * Holds an evaluation as a grid of cells and adds computed totals, subtotals, averages and
 * percentages to it before it is shown in a WPF DataGrid. Row 0 carries the column headers, and
 * cell 0 of every row carries that row's label. AuswDataTable owns the rows, AuswDataRow holds the
 * cells plus outline and parent metadata, and AuswDataCell keeps the display text and, for amount
 * cells only, a rounded amount. Summary rows are appended with negative RowKey values, so later
 * vertical sums, which read only rows with RowKey 0 or above, leave them out. The percentage steps
 * divide by the income and expense totals that an earlier SummeVertical or SummeVerticalDetail in
 * separate income/expense mode leaves behind, so one of those must run first.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Auswertung
{
    /// <summary>
    /// Table of evaluation rows in which row 0 is the header row. RowKey marks the kind of row: 0
    /// or above is a data row, -2 is a Saldo row, -3 is an empty spacer, -4 is a Summe, Einnahmen
    /// or Ausgaben row, and -5 is a Gesamt subtotal.
    /// </summary>
    public class AuswDataTable
    {
        /// <summary>
        /// mSumHoriz counts the derived columns appended at the right by SummeHorizontal,
        /// AverageHorizontal and the two percentage methods. AverageHorizontal uses this count to
        /// leave those columns out of its average.
        /// </summary>
        public int mSumvert,mSumHoriz,mSumTrenn;
        /// <summary>
        /// Totals across all summed columns of the positive and the negative amounts, set only in
        /// separate income/expense mode of the vertical sums. They are the denominators for the
        /// percentage columns.
        /// </summary>
        private double mSumEin, mSumAus;
        /// <summary>
        /// Row 0 is the header row; every later row is a data row or a summary row, told apart by
        /// RowKey.
        /// </summary>
        private ObservableCollection<AuswDataRow> mRows = new ObservableCollection<AuswDataRow>();
        
        public AuswDataTable()
        {
            mRows = new ObservableCollection<AuswDataRow>();
        }

        public void Add(AuswDataRow cRow)
        {
            mRows.Add(cRow);
        }
        /// <summary>
        /// ObservableCollection.Insert accepts an index up to Count, and an index equal to Count
        /// appends. Zwischensumme relies on this to place a subtotal after the last block.
        /// </summary>
        public void Insert(int ind, AuswDataRow sValue)
        {
            if (ind >= Count) AddRows(ind);

            mRows.Insert(ind, sValue); 
        }
        /// <summary>
        /// Returns null for an index at or past the end instead of throwing. A negative index still
        /// throws.
        /// </summary>
        public AuswDataRow Data(int ind)
        {
            if (ind < Count)
                return mRows[ind]; 
            else
                return null;
        }
        public int SumColumns
        {
            get { return mSumHoriz; }
        }
        /// <summary>
        /// The column count is read from the header row only. Data rows may be shorter or longer
        /// than it.
        /// </summary>
        public int Columns
        {
            get
            {
                if (mRows.Count > 0)
                    return mRows[0].Count;
                else
                    return 0; 
            }
        }
        public int Count
        {
            get { return mRows.Count; }
        }
        private void AddRows(int ind)
        {
            while (ind < Count)
            {
                Add(null);
            }
        }
        public ObservableCollection<AuswDataRow> Rows
        {
            get { return mRows; }
        }
        /// <summary>
        /// Rebuilds only the grid's column definitions, one right-aligned or plain text column per
        /// header cell. It needs at least two rows, because row 1 decides the alignment.
        /// </summary>
        public void Fill(DataGrid grd)
        {
            grd.Items.Clear();
            grd.Columns.Clear();

            DataGridTextColumn colAusw = new DataGridTextColumn();

            Style sleNumbCol = new Style();
            sleNumbCol.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Right));
            int iRows = mRows.Count;

            for (int i = mRows[0].Count, j = 0; j < i; j++)
            {
                colAusw = new DataGridTextColumn();

                // Header texts come from the header row of the global Global.gAusw.cData table,
                // not from this instance.
                colAusw.Header = Global.gAusw.cData.mRows[0].Data(j).Data;
                // A column is right-aligned when the first data row holds an amount in that
                // column.
                if (mRows[1].Data(j).isBetrag)
                    colAusw.CellStyle = sleNumbCol;
                grd.Columns.Add(colAusw);
            }
        }
        /// <summary>
        /// Converts every row after the header into a DataTable of strings whose columns are named
        /// from the global header row. Amount cells go through MibelixProcs.FormatBetragOut, and
        /// other cells keep their text.
        /// </summary>
        public DataTable GetData(int iFirstNumberColumn = 1)
        {
            DataTable tbl = new DataTable();
            int iRows = mRows.Count;
            int iCols = mRows[0].Count;

            for (int i = 0; i < iCols; i++)
            {
                DataColumnCollection dcc = tbl.Columns;
                DataColumn dc = new DataColumn();

                dc.ColumnName = Global.gAusw.cData.mRows[0].Data(i).Data;
                dc.DataType = typeof(string);

                dcc.Add(dc);

                // DataColumnCollection gives a column with an empty name a default such as
                // Column1. That column, normally the label column, is renamed Konto.
                if (tbl.Columns[i].Caption =="Column1")
                {
                    tbl.Columns[i].Caption = "Konto";
                    tbl.Columns[i].ColumnName = "Konto";
                }
            }

            // Starts at 1 because row 0 supplies only the column names.
            for (int i = 1; i < iRows; i++)
            {
                DataRow dr = tbl.NewRow();

                int j = 0;

                while (j < iCols)
                {
                    try
                    {
                        if (mRows[i].Data(j).isBetrag)
                            dr[j] = MibelixProcs.FormatBetragOut(mRows[i].Data(j).Data);
                        else
                            dr[j] = mRows[i].Data(j).Data;
                    }
                    catch
                    {
                        // Any failure while reading a cell, such as a row shorter than the header
                        // making Data(j) return null, shows X in that cell instead of stopping the
                        // export.
                        dr[j] = "X";
                    }
                    j++;
                }

                tbl.Rows.Add(dr);
            }
            return tbl;
        }
        public void FillGrid(DataGrid dg)
        {
            DataTable tbl = GetData();

            dg.ItemsSource = tbl.DefaultView;
        }
        /// <summary>
        /// Appends a spacer row with one blank non-amount cell per header column. Each blank text
        /// becomes a single space through the AuswDataCell constructor.
        /// </summary>
        public void AddEmptyRow()
        {
            int iCol = mRows[0].Count;
            AuswDataRow ar = new AuswDataRow();

            for (int i = 0; i < iCol; i++)
            {
                AuswDataCell ad = new AuswDataCell(i, "", 0, false, true);
                ar.Add(ad);
            }
            Add(ar);
            // RowKey -3 keeps the spacer out of vertical sums, because those only read rows with
            // RowKey 0 or above.
            mRows[Count - 1].RowKey = -3;
            mRows[Count - 1].RowKey = -3;
        }
        /// <summary>
        /// Appends a row-total column. Columns whose header names an already derived column are
        /// left out of the total, so a second call does not add earlier sums into the new one.
        /// </summary>
        public void SummeHorizontal()
        {
            List<int> lSkipColumns = new List<int>();
            
            for (int j = 1;j<mRows[0].Count;j++) // die Zeilennr. 0 enthält die Header.
            {
                // Listed header texts fall through to the skip list. Every other header reaches
                // default and continue, and so is summed.
                switch (mRows[0].Data(j).Data) 
                {
                    case "% OberKat.":
                        break;
                    case "Summe":
                        break;
                    case "% Summe":
                        break;
                    case "Saldo":
                        break;
                    case "Durchschnitt":
                        break;
                    default:
                        continue;
                }
                lSkipColumns.Add(j);
            }
            // Every row after the header gets a total, summary rows included.
            for (int i = 1; i < Count; i++)
            {
                mRows[i].SummeHorizontal(lSkipColumns);
            }

            // The header row gets the Summe label only after the data rows are totalled, so the
            // new column is not part of the skip scan.
            mRows[0].Add(new AuswDataCell(0, "Summe", 0, false, true));
            mSumHoriz++;
        }
        /// <summary>
        /// Appends vertical totals for one column (colNr zero or more) or for all columns after the
        /// label (colNr below zero). The rows read run from iStartRow up to the row count captured
        /// before anything is appended, and only rows with RowKey 0 or above are read. Positive and
        /// negative amounts are summed apart, for example 100, -30 and -20 give pos 100 and neg
        /// -50.
        /// </summary>
        public void SummeVertical(int colNr = -1,bool bEinAusSep=false,int iStartRow=1,bool bSumme=true,bool bSummeText=true,int iRowKey=0)
        {
            int iStartCol = colNr;
            int iEndCol = colNr + 1;
            int iRows = Count;
            bool bEinnahmen = false;
            bool bAusgaben = false;
            
            if (colNr < 0)
            {
                iStartCol = 1;
                iEndCol = mRows[0].Count;
            }
            // The arrays are indexed by absolute column number, so a single column colNr still
            // needs colNr + 1 slots.
            double[] pos = new double[iEndCol + 1];
            double[] neg = new double[iEndCol + 1];                   

            for (int j = iStartCol;j<iEndCol;j++)
            {
                // sum up 
                for (int k = iStartRow; k < iRows; k++)
                {
                    if (mRows[k].RowKey > -1)
                    { 
                        // Zero amounts go to neither side, so a column of zeros sets neither
                        // bEinnahmen nor bAusgaben.
                        if (mRows[k].Data(j).Betrag < 0)
                        {
                            bAusgaben = true;
                            if (bSumme)
                                neg[j] += mRows[k].Data(j).Betrag;
                            else
                            {
                                if ((mRows[k].RowKey != -2) && (mRows[k].RowKey != -4))
                                    neg[j] += mRows[k].Data(j).Betrag; // der Saldo muss übersprungen werden !!!
                            }
                        }
                        else if (mRows[k].Data(j).Betrag > 0)
                        {
                            bEinnahmen = true;
                            if (bSumme)
                                pos[j] += mRows[k].Data(j).Betrag;
                            else
                            {
                                if ((mRows[k].RowKey != -2) && (mRows[k].RowKey != -4))
                                    pos[j] += mRows[k].Data(j).Betrag;
                            }
                        }
                    }
                }
            }
            AuswDataRow ar = new AuswDataRow();

            // Separate mode writes an Einnahmen row and an Ausgaben row, both with RowKey -4. It
            // adds a Saldo row (RowKey -2) only when both signs occur. With the amounts 100, -30
            // and -20 the rows show 100, -50 and a Saldo of 50.
            if (bEinAusSep)
            {
                if (bEinnahmen)
                {
                    // mSumEin is reset and summed across all processed columns only when some
                    // positive amount exists. Otherwise it keeps its value from an earlier call,
                    // and mSumAus below behaves the same way.
                    mSumEin = 0;

                    AuswDataCell ac = new AuswDataCell(0, "Einnahmen", 0, false, true);
                    ar.Add(ac);

                    // Add Row with Einnahmen
                    for (int j = iStartCol; j < iEndCol; j++)
                    {
                        ac = new AuswDataCell(j, "", Math.Round(pos[j],2), true, true);
                        mSumEin += pos[j];
                        ar.Add(ac);
                    }
                    ar.RowKey = -4;
                    Add(ar);
                }
                if (bAusgaben)
                {
                    ar = new AuswDataRow();
                    mSumAus = 0;
                    AuswDataCell ac = new AuswDataCell(0, "Ausgaben", 0, false, true);
                    ar.Add(ac);

                    for (int j = iStartCol; j < iEndCol; j++)
                    {
                        ac = new AuswDataCell(j, "", Math.Round(neg[j],2), true, true);
                        mSumAus += neg[j];
                        ar.Add(ac);
                    }
                    ar.RowKey = -4;
                    Add(ar);
                }
                if (bEinnahmen & bAusgaben)
                {     
                    ar = new AuswDataRow();
                    AuswDataCell ac = new AuswDataCell(0, "Saldo", 0, false, true);
                    ar.Add(ac);

                    for (int j = iStartCol; j < iEndCol; j++)
                    {
                        ac = new AuswDataCell(j, "", Math.Round(pos[j] + neg[j],2), true, true);
                        ar.Add(ac);
                    }
                    ar.RowKey = -2;
                    Add(ar);
                }
                // When no column held a non-zero amount, a Summe row of zero-valued non-amount
                // cells is added, and those cells show as blanks.
                if (!bEinnahmen && !bAusgaben)
                {
                    ar = new AuswDataRow();
                    AuswDataCell ac = new AuswDataCell(0, "Summe", 0, false, true);
                    ar.Add(ac);
                    for (int j = iStartCol; j < iEndCol; j++)
                    {
                        ac = new AuswDataCell(j, "", 0, false, true);
                        ar.Add(ac);
                    }
                    ar.RowKey = -4;
                    Add(ar);
                }
            }
            else
            {
                // Combined mode writes a single row of pos + neg per column, labelled Summe or
                // Saldo. It leaves mSumEin and mSumAus untouched.
                if (bSummeText)
                    ar.Add(new AuswDataCell(0, "Summe", 0, false, true));
                else
                    ar.Add(new AuswDataCell(0, "Saldo", 0, false, true));

                for (int j = iStartCol; j < iEndCol; j++)
                { 
                    AuswDataCell ac = new AuswDataCell(j,"",Math.Round(pos[j]+neg[j],2), true, true);
                    ar.Add(ac);
                }

                // A non-zero iRowKey overrides the default key of -4 for Summe or -2 for Saldo.
                if (iRowKey == 0) 
                {
                    if (bSummeText)
                        ar.RowKey = -4;
                    else
                        ar.RowKey = -2;
                }
                else
                    ar.RowKey = iRowKey;

                Add(ar);
            }
        }
        /// <summary>
        /// Computes the same sums as SummeVertical but marks only one column of each result row as
        /// an amount. The other cells are built as non-amount cells, so the AuswDataCell
        /// constructor turns their empty text into a space and never stores their rounded value.
        /// </summary>
        public void SummeVerticalDetail(int colNr = -1, bool bEinAusSep = false, int iStartRow = 1, bool bSumme = true, bool bSummeText = true, int iRowKey = 0)
        {
            int iStartCol = colNr;
            int iEndCol = colNr + 1;
            int iRows = Count;
            bool bEinnahmen = false;
            bool bAusgaben = false;

            if (colNr < 0)
            {
                iStartCol = 1;
                iEndCol = mRows[0].Count;
            }
            double[] pos = new double[iEndCol + 1];
            double[] neg = new double[iEndCol + 1];

            for (int j = iStartCol; j < iEndCol; j++)
            {
                // sum up 
                for (int k = iStartRow; k < iRows; k++)
                {
                    if (mRows[k].RowKey > -1)
                    {
                        if (mRows[k].Data(j).Betrag < 0)
                        {
                            bAusgaben = true;
                            if (bSumme)
                                neg[j] += mRows[k].Data(j).Betrag;
                            else
                            {
                                if ((mRows[k].RowKey != -2) && (mRows[k].RowKey != -4))
                                    neg[j] += mRows[k].Data(j).Betrag; // der Saldo muss übersprungen werden !!!
                            }
                        }
                        else if (mRows[k].Data(j).Betrag > 0)
                        {
                            bEinnahmen = true;
                            if (bSumme)
                                pos[j] += mRows[k].Data(j).Betrag;
                            else
                            {
                                if ((mRows[k].RowKey != -2) && (mRows[k].RowKey != -4))
                                    pos[j] += mRows[k].Data(j).Betrag;
                            }
                        }
                    }
                }
            }
            AuswDataRow ar = new AuswDataRow();
            // The amount column is the last header column, or the one before it in separate mode.
            // For example, six header columns give index 5, or 4 in separate mode.
            int iBetrag = mRows[0].Count-1;

            if (bEinAusSep)
                iBetrag--;

            if (bEinAusSep)
            {
                if (bEinnahmen)
                {
                    mSumEin = 0;

                    AuswDataCell ac = new AuswDataCell(0, "Einnahmen", 0, false, true);
                    ar.Add(ac);

                    // Add Row with Einnahmen
                    for (int j = iStartCol; j < iEndCol; j++)
                    {
                        ac = new AuswDataCell(j, "", Math.Round(pos[j], 2), (j==iBetrag), true);
                        mSumEin += pos[j];
                        ar.Add(ac);
                    }
                    ar.RowKey = -4;
                    Add(ar);
                }
                if (bAusgaben)
                {
                    ar = new AuswDataRow();
                    mSumAus = 0;
                    AuswDataCell ac = new AuswDataCell(0, "Ausgaben", 0, false, true);
                    ar.Add(ac);

                    for (int j = iStartCol; j < iEndCol; j++)
                    {
                        ac = new AuswDataCell(j, "", Math.Round(neg[j], 2), (j==iBetrag), true);
                        mSumAus += neg[j];
                        ar.Add(ac);
                    }
                    ar.RowKey = -4;
                    Add(ar);
                }
                if (bEinnahmen & bAusgaben)
                {
                    ar = new AuswDataRow();
                    AuswDataCell ac = new AuswDataCell(0, "Saldo", 0, false, true);
                    ar.Add(ac);

                    for (int j = iStartCol; j < iEndCol; j++)
                    {
                        ac = new AuswDataCell(j, "", Math.Round(pos[j] + neg[j], 2), (j == iBetrag), true);
                        ar.Add(ac);
                    }
                    ar.RowKey = -2;
                    Add(ar);
                }
                if (!bEinnahmen && !bAusgaben)
                {
                    ar = new AuswDataRow();
                    AuswDataCell ac = new AuswDataCell(0, "Summe", 0, false, true);
                    ar.Add(ac);
                    for (int j = iStartCol; j < iEndCol; j++)
                    {
                        ac = new AuswDataCell(j, "", 0, false, true);
                        ar.Add(ac);
                    }
                    ar.RowKey = -4;
                    Add(ar);
                }
            }
            else
            {
                int iBetragsSpalte = iBetrag;
                // For the EmpfängerUmsätze and KategorieUmsätze variants, the amount column moves
                // one further left.
                iBetragsSpalte = (Global.gAusw.Variante == Global.eVariante.EmpfängerUmsätze || Global.gAusw.Variante == Global.eVariante.KategorieUmsätze ? iBetrag-1 : iBetrag);

                if (bSummeText)
                    ar.Add(new AuswDataCell(0, "Summe", 0, false, true));
                else
                    ar.Add(new AuswDataCell(0, "Saldo", 0, false, true));

                for (int j = iStartCol; j < iEndCol; j++)
                {
                    AuswDataCell ac = new AuswDataCell(j, "", Math.Round(pos[j] + neg[j], 2), (j == iBetragsSpalte), true);
                    ar.Add(ac);
                }

                if (iRowKey == 0)
                {
                    if (bSummeText)
                        ar.RowKey = -4;
                    else
                        ar.RowKey = -2;
                }
                else
                    ar.RowKey = iRowKey;

                Add(ar);
            }
        }
        /// <summary>
        /// For each top-level row followed by deeper rows, inserts a Gesamt row (RowKey -5) right
        /// after that block. The block runs from the parent row up to the next level-0 row, and the
        /// Gesamt row holds the column sums over that range.
        /// </summary>
        public void Zwischensumme()
        {
            double val = 0;
            int iParentRow = 0;
            bool bNull=true;

            for (int j = 1; j < mRows.Count - 1; j++)
            {
                // Stops at Count - 2 because the next row is read. The loop bound rereads Count,
                // so inserted Gesamt rows are visited too, but they have level 0 and are followed
                // by a level-0 row, so they never match.
                if (mRows[j].Outlinelevel == 0 && mRows[j + 1].Outlinelevel > 0)
                {
                    string sParent = mRows[j].Cells[0].Data;
                    // Ranges herausfinden
                    iParentRow = j+1;
                    // Scans forward to the next level-0 row, which marks the exclusive end of the
                    // block, or to the end of the table.
                    while (iParentRow < Count)
                    {
                        if (mRows[j].Outlinelevel == 0)
                        {
                            if (mRows[iParentRow].Outlinelevel == 0)
                            {
                                break;
                            }
                        }
                        else if (mRows[iParentRow].Outlinelevel <= mRows[j].Outlinelevel)
                        {
                            break;
                        }
                        iParentRow++;
                    }
                    AuswDataRow ar = new AuswDataRow();
                    ar.RowKey = -5;
                    // The row is inserted before its cells are added. Because ar is a reference,
                    // the cells added below still end up in the table.
                    Insert(iParentRow, ar);

                    ar.Add(new AuswDataCell(0, "Gesamt " + sParent, 0, false,false));

                    for (int k = 1; k < mRows[0].Count; k++)
                    {
                        bNull = true;
                        val = 0;

                        // The sum starts at the parent row itself, so the parent's own amounts
                        // count. For example, Auto -100 with children -60 and -40 gives Gesamt
                        // Auto -200.
                        for (int l = j; l < iParentRow; l++)
                        {
                            bNull &= (mRows[l].Data(k).Betrag == 0);
                            val += mRows[l].Data(k).Betrag;
                        }
                        val = Math.Round(val, 2);

                        // A column where every amount in the block is zero gets a blank non-amount
                        // cell. Otherwise the total is written as text in the current culture and
                        // as an amount.
                        if (bNull)
                            ar.Add(new AuswDataCell(k," ",val,false,true));
                        else
                            ar.Add(new AuswDataCell(k,val.ToString(),val,true,true));
                    }
                }
            }
        }
        /// <summary>
        /// Overwrites each parent row's cells with the sum of its own and its descendants' amounts.
        /// A level-0 parent's block ends at the next level-0 row, and a deeper parent's block ends
        /// at the next row at its own level or higher.
        /// </summary>
        public void ZwischensummeHauptKat()
        {
            double val = 0;
            int iParentRow = 0;

            for (int j = 1; j < mRows.Count - 1; j++)
            {
                if (mRows[j].Outlinelevel < mRows[j + 1].Outlinelevel)
                {
                    // Ranges herausfinden
                    iParentRow = j + 1;
                    while (iParentRow < Count)
                    {
                        if (mRows[j].Outlinelevel == 0)
                        {
                            if (mRows[iParentRow].Outlinelevel == 0)
                            {
                                break;
                            }
                        }
                        else if (mRows[iParentRow].Outlinelevel <= mRows[j].Outlinelevel)
                        {
                            break;
                        }
                        iParentRow++;
                    }
                    for (int k = 1; k < mRows[0].Count; k++)
                    {
                        val = 0;

                        // The sum includes row j's current value, so calling this twice adds the
                        // earlier totals in again.
                        for (int l = j; l < iParentRow; l++)
                        {
                            val += mRows[l].Data(k).Betrag;
                        }

                        val = Math.Round(val, 2);

                        // Rows are handled top down, so an outer parent is summed from the values
                        // its nested parents hold before they themselves are overwritten.
                        mRows[j].Data(k).Data = val.ToString();
                        mRows[j].Data(k).Betrag = val;
                    }
                }
            }
        }
        /// <summary>
        /// Adds the amounts in column iCol of every row whose ParentID equals KatID.
        /// </summary>
        double GetChildrenSum(int KatID,int iCol)
        {
            double iVal = 0;

            foreach (AuswDataRow ad in mRows) 
            {
                if (ad.ParentID == KatID)
                    iVal += ad.Data(iCol).Betrag;
            }
            return iVal; 
        }
        /// <summary>
        /// Pads every row shorter than the header with blank non-amount cells up to the header's
        /// width. Longer rows are left as they are.
        /// </summary>
        public void CheckRows()
        {
            int iCols = mRows[0].Count;

            foreach (AuswDataRow ad in mRows)
            {
                if (ad.Count != iCols)
                {
                    for (int i = ad.Count; i < iCols; i++)
                    { 
                        ad.Add(new AuswDataCell(i, "", 0, false,false));
                    }
                }
            }
        }
        /// <summary>
        /// Appends to each non-header row the mean of its value columns, which excludes cell 0 and
        /// the mSumHoriz derived columns at the right. For example, [label, 10, 20, 30, 60] with
        /// mSumHoriz 1 averages 10, 20 and 30 to 20. With no value columns the divisor is zero, and
        /// the double division gives NaN instead of throwing.
        /// </summary>
        public void AverageHorizontal()
        {
            for (int i = 1; i < Count; i++)
            {
                mRows[i].AverageHorizontal(mSumHoriz);
            }

            mRows[0].Add(new AuswDataCell(0, "Durchschnitt", 0, false, true));

            mSumHoriz++;
        }
        /// <summary>
        /// Appends a percentage column. Each data or Gesamt row measures its last value: a
        /// top-level row against the grand income or expense total, and a subcategory row against
        /// its parent's value. Rows with other negative keys get no cell in this column.
        /// </summary>
        public void BerechneProzentSatzParent()
        {
            double val = 0;
            double valParent = 0;
            int iSkipFirstRows = -1;

            mRows[0].Add(new AuswDataCell(mRows[0].Count - 1, "% OberKat.", 0, false,""));

            foreach (AuswDataRow ar in mRows)
            {
                iSkipFirstRows++;
                if (iSkipFirstRows < 1)
                    continue;

                if (ar.RowKey > -1 || ar.RowKey == -5) // -5 = Gesamt
                {
                    // The last cell of the row itself is the base value, because
                    // mRows[iSkipFirstRows] is the same row as ar.
                    val = ar.Data(mRows[iSkipFirstRows].Count - 1).Betrag;
                    // Hauptkategorie
                    if (ar.ParentID < 1)
                    {
                        // Ausgabe
                        if (val < 0 && mSumAus != 0)
                        {
                            // A negative top-level value is divided by mSumAus, for example -250 /
                            // -1000 * 100 = 25. Any other value, or a negative one while mSumAus
                            // is zero, is divided by mSumEin instead. If that total is zero too,
                            // the row gets no cell.
                            ar.Add(new AuswDataCell(mRows[iSkipFirstRows].Count - 1, "", Math.Round(val / mSumAus * 100, 2), true, ""));
                        }
                        // Einnahmen
                        else if (mSumEin != 0)
                        {
                            ar.Add(new AuswDataCell(mRows[iSkipFirstRows].Count - 1, "", Math.Round(val / mSumEin * 100, 2), true, ""));
                        }
                    }
                    // Unter Kategorie
                    else
                    {
                        // The parent is found by matching its RowData to this row's ParentID. If
                        // no row matches, the parent sum is 0.
                        valParent = GetParentSum(ar.ParentID);

                        if (valParent != 0)
                        {
                            // Ausgabe
                            if (val < 0)
                            {
                                // For example, a subcategory of -60 under a parent of -200 gives
                                // 30.
                                ar.Add(new AuswDataCell(mRows[iSkipFirstRows].Count - 1, "", Math.Round(val / valParent * 100, 2), true, ""));
                            }
                            // Einnahmen
                            else
                            {
                                ar.Add(new AuswDataCell(mRows[iSkipFirstRows].Count - 1, "", Math.Round(val / valParent * 100, 2), true,""));
                            }
                        }
                        else
                        {
                            // A parent sum of zero yields a 0 percent cell, so there is no
                            // division by zero.
                            ar.Add(new AuswDataCell(mRows[iSkipFirstRows].Count - 1, "", 0, true,""));
                        }
                    }
                }
            }
            mSumHoriz++;
        }
        /// <summary>
        /// Returns the second-to-last amount of the first row whose RowData equals IDParent, or 0
        /// when there is none.
        /// </summary>
        double GetParentSum(int IDParent)
        {
            double iVal = 0;
            int iRow = 0;
            foreach (AuswDataRow ad in mRows)
            {
                if (ad.RowData == IDParent)
                {
                    // When the parent comes earlier in the table, it already received its
                    // percentage cell in this pass. Count - 2 skips that cell to reach the value
                    // it was computed from.
                    iVal = ad.Data(mRows[iRow].Count - 2).Betrag;
                    break;
                }
                iRow++;
            }
            return iVal;
        }
        /// <summary>
        /// Appends a share-of-total percentage column. Negative values are divided by mSumAus and
        /// others by mSumEin, so -150 against -600 gives 25.
        /// </summary>
        public void BerechneProzentSatzSumme()
        {
            double val = 0;
            int iSkipFirstRows = -1;

            mRows[0].Add(new AuswDataCell(mRows[0].Count - 1, "% Summe", 0, false,""));

            foreach (AuswDataRow ar in mRows)
            {
                iSkipFirstRows++;
                if (iSkipFirstRows < 1)
                    continue;

                // Unlike the parent variant, every non-header row receives exactly one new cell.
                // Rows that are not data or Gesamt rows, or that have no usable total, get a 0
                // non-amount cell, which shows as blank.
                if (ar.RowKey > -1 || ar.RowKey == -5) // -5 = Gesamt
                {
                    val = ar.Data(mRows[iSkipFirstRows].Count - 1).Betrag;

                    // Ausgabe
                    if (val < 0)
                    {
                        // The expense share is computed only when mSumAus is negative, and the
                        // income share only when mSumEin is positive.
                        if (mSumAus < 0)
                            ar.Add(new AuswDataCell(mRows[iSkipFirstRows].Count, "", Math.Round(val / mSumAus * 100, 2), true,""));
                        else
                            ar.Add(new AuswDataCell(mRows[iSkipFirstRows].Count, "", 0, false,""));
                    }
                    // Einnahmen
                    else
                    {
                        if (mSumEin > 0)
                            ar.Add(new AuswDataCell(mRows[iSkipFirstRows].Count, "", Math.Round(val / mSumEin * 100, 2), true,""));
                        else
                            ar.Add(new AuswDataCell(mRows[iSkipFirstRows].Count, "", 0, false,""));
                    }
                }
                else
                    ar.Add(new AuswDataCell(mRows[iSkipFirstRows].Count, "", 0, false,""));
            }
            mSumHoriz++;
        }
        public int SumHoriz()
        {
            return mSumHoriz;
        }
        public int SumVert()
        {
            return mSumvert;
        }        
    }
    /// <summary>
    /// One table row: an ordered list of cells plus metadata used by the subtotal and percentage
    /// logic in AuswDataTable.
    /// </summary>
    public class AuswDataRow
    {
        ObservableCollection<AuswDataCell> mCells;

        /// <summary>
        /// Set only by the second constructor and Insert. AverageHorizontal stores it as the new
        /// cell's Col.
        /// </summary>
        private int Row
        { get; set; }

        public int RowKey
        { get; set; }
        /// <summary>
        /// Nesting depth, where 0 is top level. Zwischensumme and ZwischensummeHauptKat use it to
        /// find category blocks.
        /// </summary>
        public int Outlinelevel
        { get; set; }
        /// <summary>
        /// ParentID below 1 marks a top-level row. For a subcategory, it is matched against another
        /// row's RowData to locate its parent.
        /// </summary>
        public int ParentID
        { get; set; }
        public int RowData
        { get; set; }
        public bool ShowColor
        { get; set; }
        public string LastBuchID
        { get; set; }
        public int AuswahlID
        { get; set; }
        public bool IsDepotKonto
        { get; set; }
        public AuswDataRow()
        {
            mCells = new ObservableCollection<AuswDataCell>();
        }
        public AuswDataRow(int iRow, int iCol, string sData, double dBetrag, bool bBetrag, string SQL) : this()
        {
            Row = iRow;
            mCells.Add(new AuswDataCell(iCol, sData, dBetrag, bBetrag, SQL));
        }
        public void Add(AuswDataCell sValue)
        {
            mCells.Add(sValue);
        }
        public void Insert(int iRow, int iCol, string sData, double dBetrag, bool bBetrag, string SQL)
        {
            Row = iRow;
            mCells.Insert(iCol, new AuswDataCell(iCol, sData, dBetrag, bBetrag, SQL));
        }
        /// <summary>
        /// Returns null for an index at or past the end. Callers that read .Betrag on the result
        /// throw on rows that are too short.
        /// </summary>
        public AuswDataCell Data(int iCol)
        {
            if (iCol < Count)
                return mCells[iCol];
            else
                return null;
        }
        public ObservableCollection<AuswDataCell> Cells
        {
            get { return mCells; }
        }
        public int Count
        {
            get { return mCells.Count; }
        }
        private void AddRows(int ind)
        {
            while (ind < Count)
            {
                Add(null);
            }
        }
        /// <summary>
        /// Appends a cell with the rounded sum of the Betrag of cells 1 onward, leaving out the
        /// indexes in lNoSum. Non-amount cells hold Betrag 0, so they do not change the sum.
        /// </summary>
        public void SummeHorizontal(List<int> lNoSum = null)
        {
            double val = 0;
            // The new cell's Col is the index it will occupy, which is the count before it is
            // added.
            int iExtraCols = Count;

            for (int i = 1; i < Count; i++)
            {
                if (lNoSum != null)
                {
                    if (lNoSum.IndexOf(i) < 0) 
                        val += mCells[i].Betrag;
                }
                else
                    val += mCells[i].Betrag;
            }
            Add(new AuswDataCell(iExtraCols, "", Math.Round(val, 2), true, true));
        }
        /// <summary>
        /// Sums cells 1 up to, but not including, the last iSumHoriz cells, then divides by how
        /// many were summed.
        /// </summary>
        public void AverageHorizontal(int iSumHoriz)
        {
            double val = 0;
            int iDiv = Count - iSumHoriz - 1;

            for (int i = 1; i < Count-iSumHoriz; i++)
            {
                val += mCells[i].Betrag;
            }
            Add(new AuswDataCell(Row, "", Math.Round(val / iDiv, 2), true, true));
        }
        public void SummeVertical()
        { 
        
        }
    }
    /// <summary>
    /// One cell. Data holds the display text, and Betrag is set, rounded to two places, only when
    /// isBetrag is true. A non-amount cell keeps Betrag at its default of 0, which lets the summing
    /// code read Betrag from every cell.
    /// </summary>
    public class AuswDataCell
    {
        public string Data
        { get; set; }
        public double Betrag
        { get; set; }
        public string SQL
        { get; set; }
        public string SQLZusatz
        { get; set; }
        public string Filter
        { get; set; }
        public bool IsFixed
        { get; set; }

        public int Col
        { get; set; }

        public int RowKey
        { get; set; }
        public int RowLevel
        { get; set; }
        public int RowData
        { get; set; }

        public bool isBetrag
        { get; set; }
        public AuswDataCell()
        { }
        /// <summary>
        /// Every constructor replaces empty text on a non-amount cell with a single space. The only
        /// path to an empty text in AddNewDataCell is therefore an amount cell.
        /// </summary>
        public AuswDataCell(int iCol, string sData, double dBetrag, bool bBetrag, string sSQL)
        {
            if (String.IsNullOrEmpty(sData) && !bBetrag)
                sData = " ";

            // This overload always sets IsFixed to true.
            AddNewDataCell(iCol, sData, dBetrag, bBetrag,true, sSQL,0);
        }
        public AuswDataCell(int iCol, string sData, double dBetrag, bool bBetrag, bool bFixed, string sSQL)
        {
            if (String.IsNullOrEmpty(sData) && !bBetrag)
                sData = " ";

            AddNewDataCell(iCol, sData, dBetrag, bBetrag,bFixed, sSQL,0);
        }
        public AuswDataCell(int iCol, string sData, double dBetrag, bool bBetrag, bool bFixed,string sSQL,int rData)
        {
            if (String.IsNullOrEmpty(sData) && !bBetrag)
                sData = " ";

            AddNewDataCell(iCol, sData, dBetrag, bBetrag,bFixed, sSQL,rData);
        }
        public AuswDataCell(int iCol, string sData, double dBetrag, bool bBetrag, bool bFixed)
        {
            if (String.IsNullOrEmpty(sData) && !bBetrag)
                sData = " ";

            AddNewDataCell(iCol, sData, dBetrag, bBetrag,bFixed,"",0);
        }
        /// <summary>
        /// Shared initialization for all constructors. An amount cell given an empty text shows its
        /// amount, formatted by double.ToString in the current culture.
        /// </summary>
        private void AddNewDataCell(int iCol, string sData, double dBetrag, bool bBetrag, bool bFixed,string sSQL,int rData)
        {
            Col = iCol;

            if (sData.Length == 0)
            {
                Data = dBetrag.ToString();
                isBetrag = bBetrag;
            }
            else
            {
                this.Data = sData;
                this.isBetrag = bBetrag;
            }

            // Math.Round with two digits uses the default midpoint rule, which rounds a half to
            // the even digit.
            if (isBetrag)
                this.Betrag = Math.Round(dBetrag, 2);

            IsFixed = bFixed;

            // The SQL text is kept only when Global.SaveSQL is set; otherwise it is stored as an
            // empty string.
            this.SQL = Global.SaveSQL ? sSQL : "";

            this.RowData = rData;
        }
    }
    /// <summary>
    /// Wraps one AuswData reference in the public field gAusw. The constructor assigns nothing, so
    /// the field starts as null.
    /// </summary>
    public class CurrentAusw
    {
        public AuswData gAusw;
        public CurrentAusw()
        {
        }
    }
    /// <summary>
    /// Holds a chart type's text and numeric ID, with no behavior of its own.
    /// </summary>
    public class clsChartType
    {
        public string Type
        { get; set; }
        public int ID
        { get; set; }
        public clsChartType()
        { }
    }
    /// <summary>
    /// Holds a chart interval's text and its index, with no behavior of its own.
    /// </summary>
    public class clsChartIntervals
    {
        public string Interval
        { get; set; }
        public int Index
        { get; set; }
        public clsChartIntervals()
        { }
    }
}
