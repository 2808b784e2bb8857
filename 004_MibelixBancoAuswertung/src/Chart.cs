/*
 * Turns the rows and columns of the current evaluation table (gAusw.cData) into data series for a
 * MibelixChart. It draws either a history, with one series per row across the columns, or a
 * comparison, with a single series that has one point per row for one chosen column. ZeigeChart is
 * the entry point: it resets the scale bounds, fixes the row and column window in the static
 * fields mChartRow to mChartColEnd, and then hands off to ZeigeChartVergleich or
 * ZeigeChartVerlauf, which read that window, so ZeigeChart must set it before either runs. Every
 * builder feeds its plotted values through SetGrafikMinMaxValues and ends with
 * RecalibrateMinMaxValues to round the bounds to whole steps. The container that was built is kept
 * in the global gDC for GetChartData, and IsEinnahme sorts rows into income or expense by
 * category.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Mibelix.Banco.Controls.Charts;
using static Mibelix.Banco.Auswertung.Global;

namespace Mibelix.Banco.Auswertung
{
    public static class Chart
    {
        /// <summary>
        /// Window of the table that gets plotted. ZeigeChart sets it and the builders read it: rows
        /// from mChartRow up to but not including mChartRowEnd, columns from mChartCol up to but
        /// not including mChartColEnd. Row 0 holds the column headers used as point labels and
        /// column 0 holds the row names, so both start values are normally 1.
        /// </summary>
        private static int mChartRow, mChartRowEnd, mChartCol, mChartColEnd;
        /// <summary>
        /// Display names and the chart-type numbers stored with them are parallel arrays paired by
        /// index; both hold eight entries, and a name added without a number makes FillChartTypes
        /// read past the end of iChartTypes.
        /// </summary>
        private static string[] sChartTypes = { "Säule", "Säule-Zylinder", "Balken", "Balken-Zylinder", "Linie", "Linie-Welle", "Fläche", "Fläche-Welle" };
        private static int[] iChartTypes = { 0, 4, 8, 12, 16, 17, 22, 24 };
        /// <summary>
        /// Refills the combo box with one item per chart type, showing the name and keeping the
        /// matching number in Tag so the type can be read back from the selected item. Existing
        /// items are removed first, so repeated calls do not duplicate entries.
        /// </summary>
        public static void FillChartTypes(Controls.MibelixComboBox cbo)
        {
            int i = 0;
            cbo.Items.Clear();
            foreach (string s in sChartTypes)
            {
                ComboBoxItem mItem = new ComboBoxItem();
                mItem.Content = s;
                mItem.Tag = iChartTypes[i++];
                cbo.Items.Add(mItem);
            }
        }
        /// <summary>
        /// Returns the container last handed to a chart by one of the builders; after a failed
        /// build it still holds the previous one.
        /// </summary>
        public static Controls.Charts.DataContainerBanco GetChartData() => gDC;
        /// <summary>
        /// Makes ausw the global evaluation read by every method in this class, then builds the
        /// chart from it; the other overload uses whatever gAusw already holds.
        /// </summary>
        public static void ZeigeChart(AuswData ausw, bool bKomplett, bool bStart, int gridCol, int iChartTyp, bool bVergleich, clsChartIntervals c, Controls.MibelixChart mChart)
        {
            gAusw = ausw;
            ZeigeChart(bKomplett, bStart, gridCol, iChartTyp, bVergleich, c, mChart);
        }
        /// <summary>
        /// Chooses the row and column window for the current evaluation and dispatches to the
        /// comparison or the history builder. bVergleich selects the comparison view, and bStart
        /// marks a first display, on which the comparison uses the column after the window instead
        /// of c.
        /// </summary>
        public static void ZeigeChart(bool bKomplett, bool bStart, int gridCol, int iChartTyp, bool bVergleich, clsChartIntervals c, Controls.MibelixChart mChart)
        {

            // Both bounds are reset to 0 because SetGrafikMinMaxValues treats 0 as not yet set;
            // without the reset, values from the previous chart would widen the new scale.
            gAusw.GrafikMin = 0;
            gAusw.GrafikMax = 0;
            // At least one row must exist in cData, since the column end is taken from row 0. The
            // end column leaves out the mSumHoriz trailing sum columns: with 14 columns and
            // mSumHoriz 1, columns 1 to 12 are plotted.
            if (gModus == eModus.ChangeStart)
            {
                mChartCol = 1;
                mChartRow = 1;
                mChartRowEnd = gAusw.cData.Rows.Count;
                mChartColEnd = gAusw.cData.Rows[0].Count - gAusw.cData.mSumHoriz;
            }
            else
            {
                if (gAusw.NurSumme)
                {
                    mChartRow = 1;
                    mChartCol = 1;
                    mChartRowEnd = gAusw.cData.Rows.Count;
                    mChartColEnd = gAusw.cData.Rows[0].Count - gAusw.cData.mSumHoriz;
                    // Starting at mChartRowEnd - 1 leaves exactly one row in the window, the last
                    // one; 20 rows give mChartRow 19 and mChartRowEnd 20.
                    mChartRow = mChartRowEnd - 1;
                }
                else
                {
                    mChartRow = 1;
                    mChartCol = 1;
                    mChartRowEnd = gAusw.cData.Rows.Count;
                    mChartColEnd = gAusw.cData.Rows[0].Count - gAusw.cData.mSumHoriz;
                }
            }
            // The evaluation type then adjusts the window. Kontostand, Ein and Aus repeat the
            // single-last-row rule, which also takes effect in ChangeStart mode where the block
            // above did not apply it; the default branch resets the start to row 1 and so undoes
            // that rule for every other type.
            switch (gAusw.Variante)
            {
                case eVariante.Kontostand:
                    if (gAusw.NurSumme) mChartRow = mChartRowEnd - 1;
                    break;

                case eVariante.Ein:
                    if (gAusw.NurSumme) mChartRow = mChartRowEnd - 1;
                    break;

                case eVariante.Aus:
                    if (gAusw.NurSumme) mChartRow = mChartRowEnd - 1;
                    break;

                case eVariante.EinAus:
                    // With both NurSumme and NoSaldo the start stays as set above: the last row
                    // outside ChangeStart mode, row 1 in it.
                    if (gAusw.NurSumme && gAusw.NoSaldo)
                    {
                    }
                    else if (gAusw.NurSumme)
                    {
                        // A summary view without NoSaldo plots the last three rows; 20 rows give
                        // rows 17, 18 and 19.
                        mChartRow = mChartRowEnd - 3;
                    }
                    else
                    {
                        mChartRow = 1;
                    }
                    break;

                case eVariante.KategorieVergleich:
                    {
                        // Comparison types drop the final row from the window, so 20 rows leave
                        // rows up to 18.
                        mChartRowEnd = mChartRowEnd - 1;
                        if (bStart)
                        {
                            // On a first display the view switches to comparison when the chart
                            // kept in gChart already shows type 28, the value ZeigeChartVergleich
                            // assigns; in this class only ZeigeChartVerlauf stores gChart.
                            if (gChart.ChartTypeAsInt == 28)
                                bVergleich = true;
                        }
                        break;
                    }

                case eVariante.EmpfängerVergleich:
                    {
                        // Same window and switching rule as for KategorieVergleich.
                        mChartRowEnd = mChartRowEnd - 1;
                        if (bStart)
                        {
                            if (gChart.ChartTypeAsInt == 28)
                                bVergleich = true;
                        }
                        break;
                    }

                default:
                    {
                        mChartRow = 1;
                        break;
                    }
            }
            if (gAusw.Waehrung != "") gAusw.Waehrung = "EUR";

            // On a first display the comparison reads the column at mChartColEnd, the first column
            // after the plotted window; with 14 columns and mSumHoriz 1 that is column 13. Later
            // calls use the interval the caller passes in c.
            if (bVergleich)
            {
                if (bStart)
                    ZeigeChartVergleich(new clsChartIntervals() { Index = mChartColEnd, Interval = "Summe" }, mChart);
                else
                    ZeigeChartVergleich(c, mChart);
            }
            else
                ZeigeChartVerlauf(mChart);
            // The X axis is rescaled to the chart's current width only outside the start modes,
            // using the zoom state kept in gAusw.XZoomed.
            if (gModus != eModus.ChangeStart && gModus != eModus.Start)
                mChart.ScaleChartX(mChart.ActualWidth, gAusw.XZoomed);
            mChart.Currency = "EUR";
        }

        /// <summary>
        /// Builds one series whose points are rows. Each accepted row adds a point at x = row
        /// index, with the absolute value in column col, the row name as label and a color picked
        /// per row. A null c selects column 0, and rows whose value is 0 add no point.
        /// </summary>
        public static void ZeigeChartVergleich(clsChartIntervals c, Controls.MibelixChart mChart)
        {
            // Any exception ends the method without a message; because the chart, its type and gDC
            // are only set after the loop, a failure leaves the previous chart and gDC as they
            // were.
            try
            {
                Controls.Charts.DataContainerBanco mData = new Controls.Charts.DataContainerBanco();
                Controls.Charts.DataItemBancoSeria mSeria = new Controls.Charts.DataItemBancoSeria();

                int col = 0;
                if (c != null)
                    col = c.Index;

                System.Drawing.Color mColor = default(System.Drawing.Color);
                mColor = System.Drawing.Color.FromArgb(255, 0, 0);
                // The series is named after the header of column col; the red passed here is the
                // series color, while each point gets its own color below.
                mSeria = mData.createDataSeria(gAusw.Data(0, col), mColor.ToArgb());

                int nHauptKatID = 0;
                int rowData = 0;
                int hauptKatRowData = 0;
                int iColor = 0;
                double value = 0;
                // Scans from row 0 rather than mChartRow, up to mChartRowEnd; the check against
                // cData.Count keeps reads inside the table when the window is longer than it.
                for (int r = 0; r < mChartRowEnd; r++)
                {
                    if (r < gAusw.cData.Count)
                    {
                        rowData = gAusw.cData.Rows[r].RowData;
                        // Rows with key -5 take their income or expense test from the category of
                        // the row above them, so that row's RowData is kept here.
                        if (r > 0)
                            hauptKatRowData = gAusw.cData.Rows[r - 1].RowData;
                        nHauptKatID = gAusw.cData.Rows[r].RowKey;
                        // With NurHauptKat the income and expense filters run first; after them
                        // only rows with key -5 and top-level rows with a key of 0 or more can add
                        // points.
                        if (gAusw.NurHauptKat)
                        {
                            // IsEinnahme returns true, false or null, and != true also skips null,
                            // so rows whose category is 0 or unknown never pass the income filter;
                            // the expense filter below skips both true and null.
                            if (gAusw.NurEinKat)
                            {
                                if (nHauptKatID == -5)
                                {
                                    if (IsEinnahme(hauptKatRowData) != true)
                                        continue;
                                }
                                else
                                {
                                    if (IsEinnahme(rowData) != true)
                                        continue;
                                }
                            }

                            if (gAusw.NurAusKat)
                            {
                                if (nHauptKatID == -5)
                                {
                                    if (IsEinnahme(hauptKatRowData) != false)
                                        continue;
                                }
                                else
                                {
                                    if (IsEinnahme(rowData) != false)
                                        continue;
                                }
                            }

                            if (nHauptKatID == -5)
                            {
                                // Rows with key -5 are plotted with the "Gesamt " prefix removed
                                // from their label, so "Gesamt Wohnen" would appear as "Wohnen".
                                iColor = clsAuswColor.GetSeriaColor(r, 0);
                                value = Math.Abs(gAusw.Value(r, col));
                                if (value != 0)
                                    mSeria.addDataPointWithColor(r, value, gAusw.Data(r, 0).Replace("Gesamt ", ""), iColor);
                                // Bestimme Scale values
                                SetGrafikMinMaxValues(value);
                            }
                            else
                            {
                                // The single | evaluates both sides; either condition skips the
                                // row, leaving only top-level rows with a key of 0 or more.
                                if (gAusw.cData.Rows[r].Outlinelevel > 0  // Unterkategorie
                                    | nHauptKatID < 0) // Summenzeile etc.
                                    continue;
                                if (nHauptKatID > -1) // Sonderzeilen Zuordnung_Interval, Summe etc
                                {
                                    iColor = clsAuswColor.GetSeriaColor(r, 0);
                                    value = Math.Abs(gAusw.Value(r, col));
                                    if (value != 0)
                                    {
                                        // With HauptKatSumme every remaining top-level row is
                                        // plotted, including those that have subcategories.
                                        if (gAusw.HauptKatSumme)
                                        {
                                            if (gAusw.cData.Rows[r].Outlinelevel == 0)
                                            {
                                                iColor = clsAuswColor.GetSeriaColor(r, 0);
                                                value = Math.Abs(gAusw.Value(r, col));
                                                if (value != 0)
                                                {
                                                    mSeria.addDataPointWithColor(r, value, gAusw.Data(r, 0), iColor);
                                                    // Bestimme Scale values
                                                    SetGrafikMinMaxValues(value);
                                                }
                                            }
                                        }

                                        else
                                        {
                                            // nur Daten! Keine Summen
                                            if ((gAusw.cData.Rows[r + 1].Outlinelevel) > 0)
                                                continue;  // Unterkategorie oder Sonderzeile
                                            // Without HauptKatSumme a row is plotted only when the
                                            // next row is not indented, that is, a category with
                                            // no subcategories below it.
                                            mSeria.addDataPointWithColor(r, value, gAusw.Data(r, 0), iColor);
                                            // Bestimme Scale values
                                            SetGrafikMinMaxValues(value);
                                        }
                                    }
                                }
                            }
                        }
                        else if (gAusw.NurEinKat)
                        {
                            // Without NurHauptKat the income filter uses the row's own category,
                            // and any row with a key of 0 or more is plotted, subcategories
                            // included.
                            if (IsEinnahme(rowData) != true)
                                continue;
                            if (nHauptKatID > -1) // Sonderzeilen Zuordnung_Interval, Summe etc
                            {
                                iColor = clsAuswColor.GetSeriaColor(r, 0);
                                value = Math.Abs(gAusw.Value(r, col));
                                if (value != 0)
                                    mSeria.addDataPointWithColor(r, value, gAusw.Data(r, 0), iColor);
                                // Bestimme Scale values
                                SetGrafikMinMaxValues(value);
                            }
                        }
                        else if (gAusw.NurAusKat)
                        {
                            // Same as the income branch, but only rows whose category IsEinnahme
                            // reports as false pass.
                            if (IsEinnahme(rowData) != false)
                                continue;
                            if (nHauptKatID > -1) // Sonderzeilen Zuordnung_Interval, Summe etc
                            {
                                iColor = clsAuswColor.GetSeriaColor(r, 0);
                                value = Math.Abs(gAusw.Value(r, col));
                                if (value != 0)
                                    mSeria.addDataPointWithColor(r, value, gAusw.Data(r, 0), iColor);
                                // Bestimme Scale values
                                SetGrafikMinMaxValues(value);
                            }
                        }
                        else  // beide Kategorien
                        {
                            // With neither filter, every row with a key of 0 or more becomes a
                            // point.
                            if (nHauptKatID > -1) // Sonderzeilen Zuordnung_Interval, Summe etc
                            {
                                iColor = clsAuswColor.GetSeriaColor(r, 0);
                                value = Math.Abs(gAusw.Value(r, col));
                                if (value != 0)
                                    mSeria.addDataPointWithColor(r, value, gAusw.Data(r, 0), iColor);
                                // Bestimme Scale values
                                SetGrafikMinMaxValues(value);
                            }
                        }
                    }
                }

                mData.addDataSeria(mSeria);
                // IsStartAuswertung is true exactly in the Start and ChangeStart modes.
                mChart.IsStartAuswertung = gModus == eModus.ChangeStart || gModus == eModus.Start ? true : false;
                mChart.showData(mData);
                // The type is set after showData; ZeigeChart checks this value on a later first
                // display to stay in the comparison view.
                mChart.ChartTypeAsInt = 28;
                // Rounding runs after showData, so it changes gAusw.GrafikMin and GrafikMax, not
                // the data already handed to the chart.
                RecalibrateMinMaxValues();
                gDC = mData;
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Plots one series per row across the columns of the window. EinAus and KategorieVergleich
        /// go to their own builders, which have extra row filters; every other type is handled
        /// here.
        /// </summary>
        public static void ZeigeChartVerlauf(Controls.MibelixChart mChart)
        {
            if (gAusw.Variante == eVariante.EinAus)
            {
                ZeigeChartVerlaufEinAus(mChart);
            }
            else if (gAusw.Variante == eVariante.KategorieVergleich)
            {
                ZeigeChartVerlaufKat(mChart);
            }
            else
            {
                try
                {
                    Controls.Charts.DataContainerBanco mData = new Controls.Charts.DataContainerBanco();
                    Controls.Charts.DataItemBancoSeria mSeria = new Controls.Charts.DataItemBancoSeria();
                    String name;
                    int ArtID = 0, color, r, c;
                    double value;
                    // Rows start at mChartRow, so a summary window yields only its last row or
                    // rows.
                    for (r = mChartRow; r < mChartRowEnd; r++)
                    {
                        if (r > -1)
                        {
                            name = gAusw.Data(r, 0).Trim() ?? "";
                            ArtID = gAusw.cData.Rows[r].RowKey;
                            if (name != "")
                            {
                                // A row is plotted when its key is 0 or more, or when its key is
                                // -4 and its trimmed name is Summe, Saldo, Einnahmen or Ausgaben;
                                // other negative keys are left out.
                                if (ArtID > -1 | (ArtID == -4 && (name == "Summe" | name == "Saldo" | name == "Einnahmen" | name == "Ausgaben")))
                                {
                                    color = clsAuswColor.GetSeriaColor(r, 0);
                                    mSeria = mData.createDataSeria(name, color);
                                    // x is the column index and the label is that column's header
                                    // from row 0.
                                    for (c = mChartCol; c < mChartColEnd; c++)
                                    {
                                        // Values keep their sign for Kontostand and for a row
                                        // named Saldo; all others are plotted as absolute values
                                        // rounded to two places, so -1234.567 becomes 1234.57, and
                                        // the bounds receive the value as plotted.
                                        value = gAusw.Value(r, c);
                                        // Fix für Durchlauf von einem Kontostand bis zum nächsten.
                                        if (gAusw.Variante == eVariante.Kontostand || gAusw.Variante == eVariante.KategorieVergleich)
                                            mSeria.addDataPoint(c, value, gAusw.Data(0, c));
                                        else if (gAusw.Data(r, 0).Trim() == "Saldo")
                                            mSeria.addDataPoint(c, value, gAusw.Data(0, c));
                                        else
                                        {
                                            value = Math.Round(Math.Abs(value), 2);
                                            mSeria.addDataPoint(c, value, gAusw.Data(0, c));
                                        }
                                        SetGrafikMinMaxValues(value);
                                    }
                                    mData.addDataSeria(mSeria);
                                }
                            }
                        }
                    }

                    mChart.IsStartAuswertung = gModus == eModus.ChangeStart || gModus == eModus.Start ? true : false;
                    mChart.showData(mData);
                    gDC = mData;
                    // Label spacing comes from the number of plotted columns: below 30, every
                    // column with the custom label cleared; 30 to 50, every column; 51 to 100,
                    // every second; 101 to 200, c/20 truncated (150 gives 7); above 200, c/25
                    // truncated (260 gives 10).
                    c = mChartColEnd - mChartCol;
                    if (c < 30)
                    {
                        mChart.AxisXInterval = 1;
                        mChart.AxisXCustomLabel = "";
                    }
                    else if (c > 200)
                    {
                        mChart.AxisXInterval = (int)(c / 25d);
                    }
                    else if (c > 100)
                    {
                        mChart.AxisXInterval = (int)(c / 20d);
                    }
                    else if (c > 50)
                    {
                        mChart.AxisXInterval = 2;
                    }
                    else
                    {
                        mChart.AxisXInterval = 1;
                    }

                    // Only this builder stores the chart in gChart, which ZeigeChart reads on a
                    // later first display.
                    gChart = mChart;
                    RecalibrateMinMaxValues();
                }
                catch (Exception ex)
                {
                    // Unlike the comparison builder, errors here are shown to the user with the
                    // full exception text.
                    System.Windows.Forms.MessageBox.Show("Ein Fehler ist aufgetreten:" + Environment.NewLine + ex.ToString(), "ZeigeChartVerlauf", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// History chart for the EinAus type. Series are kept or skipped by their untrimmed name:
        /// NoSaldo removes Saldo and Summe, NurSumme keeps only those two, and HauptKatSumme
        /// removes subcategories and rows with negative keys. Unlike ZeigeChartVerlauf, values
        /// other than Saldo are made absolute without rounding, and rows are not otherwise filtered
        /// by key.
        /// </summary>
        public static void ZeigeChartVerlaufEinAus(Controls.MibelixChart mChart)
        {
            try
            {
                Controls.Charts.DataContainerBanco mData = new Controls.Charts.DataContainerBanco();
                Controls.Charts.DataItemBancoSeria mSeria = new Controls.Charts.DataItemBancoSeria();
                String name;
                int ArtID = 0, color, r, c;
                double value;
                for (r = mChartRow; r < mChartRowEnd; r++)
                {
                    if (r > -1)
                    {
                        name = gAusw.Data(r, 0);
                        ArtID = gAusw.cData.Rows[r].RowKey;
                        if (name != "")
                        {
                            if (gAusw.NoSaldo && (name == "Saldo" || name == "Summe"))
                                continue;
                            // With both NoSaldo and NurSumme every row is skipped, so the chart is
                            // shown with no series.
                            if (gAusw.NurSumme) { if (name == "Saldo" || name == "Summe") { } else continue; }
                            if (gAusw.HauptKatSumme && (gAusw.cData.Rows[r].Outlinelevel > 0 | ArtID < 0))
                                continue;
                            color = clsAuswColor.GetSeriaColor(r, 0);
                            mSeria = mData.createDataSeria(name, color);
                            for (c = mChartCol; c < mChartColEnd; c++)
                            {
                                value = gAusw.Value(r, c);
                                // Fix für Durchlauf von einem Kontostand bis zum nächsten.
                                if (gAusw.Variante == eVariante.Kontostand || gAusw.Variante == eVariante.KategorieVergleich)
                                    mSeria.addDataPoint(c, value, gAusw.Data(0, c));
                                else if (gAusw.Data(r, 0).Trim() == "Saldo")
                                    mSeria.addDataPoint(c, value, gAusw.Data(0, c));
                                else
                                {
                                    // The point and the min/max tracking both receive the absolute
                                    // value.
                                    mSeria.addDataPoint(c, Math.Abs(value), gAusw.Data(0, c));
                                    value = Math.Abs(value);
                                }

                                SetGrafikMinMaxValues(value);
                            }
                            mData.addDataSeria(mSeria);
                        }
                    }
                }

                mChart.IsStartAuswertung = gModus == eModus.ChangeStart || gModus == eModus.Start ? true : false;
                mChart.showData(mData);
                gDC = mData;
                // Same column-count spacing as in ZeigeChartVerlauf; gChart is not updated here.
                c = mChartColEnd - mChartCol;
                if (c < 30)
                {
                    mChart.AxisXInterval = 1;
                    mChart.AxisXCustomLabel = "";
                }
                else if (c > 200)
                {
                    mChart.AxisXInterval = (int)(c / 25d);
                }
                else if (c > 100)
                {
                    mChart.AxisXInterval = (int)(c / 20d);
                }
                else if (c > 50)
                {
                    mChart.AxisXInterval = 2;
                }
                else
                {
                    mChart.AxisXInterval = 1;
                }

                RecalibrateMinMaxValues();
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Ein Fehler ist aufgetreten:" + Environment.NewLine + ex.ToString(), "ZeigeChartVerlauf", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// History chart for KategorieVergleich: one series per row over the window's columns, with
        /// the same income, expense and main-category filters as the comparison view. Rows with key
        /// -5 take their income test from the row above. Under NurHauptKat a top-level category is
        /// left out when HasZwischensaldo finds a -5 row beneath it, and that row is plotted in its
        /// place.
        /// </summary>
        public static void ZeigeChartVerlaufKat(Controls.MibelixChart mChart)
        {
            try
            {
                Controls.Charts.DataContainerBanco mData = new Controls.Charts.DataContainerBanco();
                Controls.Charts.DataItemBancoSeria mSeria = new Controls.Charts.DataItemBancoSeria();
                String name;
                int AlleKategorien = 0, hauptKatRowData = 0, color, r, c;
                int ArtID;
                double value;
                for (r = mChartRow; r < mChartRowEnd; r++)
                {
                    if (r > -1)
                    {
                        name = gAusw.Data(r, 0);
                        // RowData is the category id passed to IsEinnahme.
                        AlleKategorien = gAusw.cData.Rows[r].RowData;
                        if (r > 0)
                            hauptKatRowData = gAusw.cData.Rows[r - 1].RowData;
                        ArtID = gAusw.cData.Rows[r].RowKey;
                        if (name != "")
                        {
                            // showOlnly Check
                            if (gAusw.NurHauptKat)
                            {
                                if (gAusw.NurEinKat)
                                {
                                    if (ArtID == -5) // Hauptkategorie berechnet
                                    {
                                        if (IsEinnahme(hauptKatRowData) != true)
                                            continue;
                                    }
                                    else
                                    {
                                        if (IsEinnahme(AlleKategorien) != true)
                                            continue;
                                    }
                                }

                                if (gAusw.NurAusKat)
                                {
                                    if (ArtID == -5) // Hauptkategorie berechnet
                                    {
                                        if (IsEinnahme(hauptKatRowData) != false)
                                            continue;
                                    }
                                    else
                                    {
                                        if (IsEinnahme(AlleKategorien) != false)
                                            continue;
                                    }
                                }

                                if (ArtID == -5) // Hauptkategorie berechnet
                                {
                                    color = clsAuswColor.GetSeriaColor(r, 0);
                                    mSeria = mData.createDataSeria(name, color);
                                    for (c = mChartCol; c < mChartColEnd; c++)
                                    {
                                        value = gAusw.Value(r, c);
                                        // Fix für Durchlauf von einem Kontostand bis zum nächsten.
                                        if (gAusw.Variante == eVariante.Kontostand || gAusw.Variante == eVariante.KategorieVergleich)
                                            mSeria.addDataPoint(c, value, gAusw.Data(0, c));
                                        else if (gAusw.Data(r, 0).Trim() == "Saldo")
                                            mSeria.addDataPoint(c, value, gAusw.Data(0, c));
                                        else
                                        {
                                            mSeria.addDataPoint(c, Math.Abs(value), gAusw.Data(0, c));
                                            value = Math.Abs(value);
                                        }

                                        SetGrafikMinMaxValues(value);
                                    }
                                    mData.addDataSeria(mSeria);
                                }
                                else
                                {
                                    if (gAusw.cData.Rows[r].Outlinelevel > 0  // Unterkategorie
                                        | ArtID < 0) // Summenzeile etc.
                                        continue;
                                    // The scan starts at the next row: if a -5 row follows before
                                    // the next top-level row, this category is skipped and that
                                    // row supplies the series.
                                    if (HasZwischensaldo(r + 1))
                                        continue;
                                    color = clsAuswColor.GetSeriaColor(r, 0);
                                    mSeria = mData.createDataSeria(name, color);
                                    for (c = mChartCol; c < mChartColEnd; c++)
                                    {
                                        value = gAusw.Value(r, c);
                                        // Fix für Durchlauf von einem Kontostand bis zum nächsten.
                                        if (gAusw.Variante == eVariante.Kontostand || gAusw.Variante == eVariante.KategorieVergleich)
                                            mSeria.addDataPoint(c, value, gAusw.Data(0, c));
                                        else if (gAusw.Data(r, 0).Trim() == "Saldo")
                                            mSeria.addDataPoint(c, value, gAusw.Data(0, c));
                                        else
                                        {
                                            mSeria.addDataPoint(c, Math.Abs(value), gAusw.Data(0, c));
                                            value = Math.Abs(value);
                                        }

                                        SetGrafikMinMaxValues(value);
                                    }
                                    mData.addDataSeria(mSeria);
                                }
                            }
                            else if (gAusw.NurEinKat)
                            {
                                // Without NurHauptKat the filter uses the row's own category even
                                // for -5 rows, and no key check follows, so subcategories and rows
                                // with negative keys are plotted when they pass.
                                if (IsEinnahme(AlleKategorien) != true)
                                    continue;
                                if (ArtID == -5) // Hauptkategorie berechnet
                                {
                                    color = clsAuswColor.GetSeriaColor(r, 0);
                                    mSeria = mData.createDataSeria(name, color);
                                    for (c = mChartCol; c < mChartColEnd; c++)
                                    {
                                        value = gAusw.Value(r, c);
                                        // Fix für Durchlauf von einem Kontostand bis zum nächsten.
                                        if (gAusw.Variante == eVariante.Kontostand || gAusw.Variante == eVariante.KategorieVergleich)
                                            mSeria.addDataPoint(c, value, gAusw.Data(0, c));
                                        else if (gAusw.Data(r, 0).Trim() == "Saldo")
                                            mSeria.addDataPoint(c, value, gAusw.Data(0, c));
                                        else
                                        {
                                            mSeria.addDataPoint(c, Math.Abs(value), gAusw.Data(0, c));
                                            value = Math.Abs(value);
                                        }

                                        SetGrafikMinMaxValues(value);
                                    }
                                    mData.addDataSeria(mSeria);
                                }
                                else
                                {
                                    color = clsAuswColor.GetSeriaColor(r, 0);
                                    mSeria = mData.createDataSeria(name, color);
                                    for (c = mChartCol; c < mChartColEnd; c++)
                                    {
                                        value = gAusw.Value(r, c);
                                        // Fix für Durchlauf von einem Kontostand bis zum nächsten.
                                        if (gAusw.Variante == eVariante.Kontostand || gAusw.Variante == eVariante.KategorieVergleich)
                                            mSeria.addDataPoint(c, value, gAusw.Data(0, c));
                                        else if (gAusw.Data(r, 0).Trim() == "Saldo")
                                            mSeria.addDataPoint(c, value, gAusw.Data(0, c));
                                        else
                                        {
                                            mSeria.addDataPoint(c, Math.Abs(value), gAusw.Data(0, c));
                                            value = Math.Abs(value);
                                        }

                                        SetGrafikMinMaxValues(value);
                                    }
                                    mData.addDataSeria(mSeria);
                                }
                            }
                            else if (gAusw.NurAusKat)
                            {
                                // Mirror of the income branch: only rows whose own category
                                // IsEinnahme reports as false are plotted, whatever their key.
                                if (IsEinnahme(AlleKategorien) != false)
                                    continue;
                                if (ArtID == -5) // Hauptkategorie berechnet
                                {
                                    color = clsAuswColor.GetSeriaColor(r, 0);
                                    mSeria = mData.createDataSeria(name, color);
                                    for (c = mChartCol; c < mChartColEnd; c++)
                                    {
                                        value = gAusw.Value(r, c);
                                        // Fix für Durchlauf von einem Kontostand bis zum nächsten.
                                        if (gAusw.Variante == eVariante.Kontostand || gAusw.Variante == eVariante.KategorieVergleich)
                                            mSeria.addDataPoint(c, value, gAusw.Data(0, c));
                                        else if (gAusw.Data(r, 0).Trim() == "Saldo")
                                            mSeria.addDataPoint(c, value, gAusw.Data(0, c));
                                        else
                                        {
                                            mSeria.addDataPoint(c, Math.Abs(value), gAusw.Data(0, c));
                                            value = Math.Abs(value);
                                        }

                                        SetGrafikMinMaxValues(value);
                                    }
                                    mData.addDataSeria(mSeria);
                                }
                                else
                                {
                                    color = clsAuswColor.GetSeriaColor(r, 0);
                                    mSeria = mData.createDataSeria(name, color);
                                    for (c = mChartCol; c < mChartColEnd; c++)
                                    {
                                        value = gAusw.Value(r, c);
                                        // Fix für Durchlauf von einem Kontostand bis zum nächsten.
                                        if (gAusw.Variante == eVariante.Kontostand || gAusw.Variante == eVariante.KategorieVergleich)
                                            mSeria.addDataPoint(c, value, gAusw.Data(0, c));
                                        else if (gAusw.Data(r, 0).Trim() == "Saldo")
                                            mSeria.addDataPoint(c, value, gAusw.Data(0, c));
                                        else
                                        {
                                            mSeria.addDataPoint(c, Math.Abs(value), gAusw.Data(0, c));
                                            value = Math.Abs(value);
                                        }

                                        SetGrafikMinMaxValues(value);
                                    }
                                    mData.addDataSeria(mSeria);
                                }
                            }
                            else if (ArtID > -1)
                            {
                                if (gAusw.NurHauptKat && (gAusw.cData.Rows[r].Outlinelevel > 0  // Unterkategorie
                                                                                | ArtID < 0))  // Summenzeile etc.
                                    continue;
                                // With no filter set, only rows with a key of 0 or more are
                                // plotted, one series each.
                                color = clsAuswColor.GetSeriaColor(r, 0);
                                mSeria = mData.createDataSeria(name, color);
                                for (c = mChartCol; c < mChartColEnd; c++)
                                {
                                    value = gAusw.Value(r, c);
                                    // Fix für Durchlauf von einem Kontostand bis zum nächsten.
                                    if (gAusw.Variante == eVariante.Kontostand || gAusw.Variante == eVariante.KategorieVergleich)
                                        mSeria.addDataPoint(c, value, gAusw.Data(0, c));
                                    else if (gAusw.Data(r, 0).Trim() == "Saldo")
                                        mSeria.addDataPoint(c, value, gAusw.Data(0, c));
                                    else
                                    {
                                        mSeria.addDataPoint(c, Math.Abs(value), gAusw.Data(0, c));
                                        value = Math.Abs(value);
                                    }

                                    SetGrafikMinMaxValues(value);
                                }
                                mData.addDataSeria(mSeria);
                            }
                        }
                    }
                }

                mChart.IsStartAuswertung = gModus == eModus.ChangeStart || gModus == eModus.Start ? true : false;
                mChart.showData(mData);
                gDC = mData;
                // Same column-count spacing as the other history builders.
                c = mChartColEnd - mChartCol;
                if (c < 30)
                {
                    mChart.AxisXInterval = 1;
                    mChart.AxisXCustomLabel = "";
                }
                else if (c > 200)
                {
                    mChart.AxisXInterval = (int)(c / 25d);
                }
                else if (c > 100)
                {
                    mChart.AxisXInterval = (int)(c / 20d);
                }
                else if (c > 50)
                {
                    mChart.AxisXInterval = 2;
                }
                else
                {
                    mChart.AxisXInterval = 1;
                }

                RecalibrateMinMaxValues();
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Ein Fehler ist aufgetreten:" + Environment.NewLine + ex.ToString(), "ZeigeChartVerlauf", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Widens gAusw.GrafikMin and GrafikMax to include value, with 0 meaning unset. Zero values
        /// are ignored and the first non-zero value sets both bounds. Example: 50, 0, 20, 80 give a
        /// minimum of 20 and a maximum of 80.
        /// </summary>
        private static void SetGrafikMinMaxValues(double value)
        {
            if (value == 0)
                return;
            if (gAusw.GrafikMin == 0)
                gAusw.GrafikMin = value;
            if (gAusw.GrafikMax == 0)
                gAusw.GrafikMax = value;
            if (value < gAusw.GrafikMin)
                gAusw.GrafikMin = value;
            else if (value > gAusw.GrafikMax)
                gAusw.GrafikMax = value;
        }

        // Passt Intervall und Start value an.
        private static void RecalibrateMinMaxValues()
        {
            // Get Range. 
            double range = gAusw.GrafikMax - gAusw.GrafikMin;
            // The step size grows with the range between the tracked bounds: below 10 it is 1,
            // below 100 it is 10, below 1000 it is 100, below 10000 it is 500, below 100000 it is
            // 5000, and otherwise 50000.
            int max = 0, min = 0, rangeScale = 0;
            // A range of 1000000 or more uses the largest step.
            if (range < 10)
            {
                rangeScale = 1;
            }
            else if (range < 100)
            {
                rangeScale = 10;
            }
            else if (range < 1000)
            {
                rangeScale = 100;
            }
            else if (range < 10000)
            {
                rangeScale = 500;
            }
            else if (range < 100000)
            {
                rangeScale = 5000;
            }
            else
            {
                rangeScale = 50000;
            }

            // Scale max
            max = (int)(gAusw.GrafikMax / (rangeScale) + 1) * (rangeScale);

            // Scale min
            min = (int)(Math.Abs(gAusw.GrafikMin) / (rangeScale) + 1) * (rangeScale);
            // The maximum moves to the next whole step above it, a full step higher when it is
            // already a multiple: 4380 with step 500 gives (int)(8.76 + 1) × 500 = 4500, and 4500
            // gives 5000. The minimum is computed the same way on its absolute value, and a
            // non-negative minimum is taken back down one step, so 120 gives 500 and then 0.
            if (min > Math.Abs(gAusw.GrafikMin) && gAusw.GrafikMin >= 0)   // Scale down when having less
            {
                min = min - 1 * (rangeScale);
            }

            // The sign is restored only after rounding on the absolute value, so a negative
            // minimum ends up at the next step above its magnitude, negated.
            if (gAusw.GrafikMin < 0)
                min = 0 - min;
            // For a negative minimum, -730 with step 500 gives (int)(1.46 + 1) × 500 = 1000, so
            // the lower bound becomes -1000. When every value was 0, both bounds stay 0, the step
            // is 1 and the result is 0 to 1.
            gAusw.GrafikMax = (int)max;
            gAusw.GrafikMin = (int)min;
        }

        /// <summary>
        /// Reports whether a row with key -5 appears from row onward before the next top-level row,
        /// stopping at mChartRowEnd. The key test comes first, so a -5 row at level 0 counts as
        /// found. Rows at levels 1, 1 and then a key of -5 give true, a level-0 row first gives
        /// false, and any exception gives false.
        /// </summary>
        private static bool HasZwischensaldo(int row)
        {
            int nHauptKatID = 0;
            try
            {
                for (int r = row; r < mChartRowEnd; r++)
                {
                    nHauptKatID = gAusw.cData.Rows[r].RowKey;
                    if (nHauptKatID == -5)  // Zwischensaldo
                        return true;
                    if (gAusw.cData.Rows[r].Outlinelevel == 0)  // Neue Hauptkategorie 
                        return false;
                }
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Classifies a category id as income (true), expense (false) or unknown (null). 0 is
        /// always unknown, a known category returns its Einnahme flag, an id below 0 that mKat does
        /// not know counts as expense, and any other unknown id is null. The cast to object makes
        /// the null test a reference comparison that no overloaded == on the category type can
        /// change.
        /// </summary>
        private static bool? IsEinnahme(int KatID)
        {
            if (KatID == 0)
                return null;
            var tmpKat = mKat.ItemById(KatID);
            if ((object)tmpKat != null)
                return tmpKat.Einnahme;
            if (KatID < 0)
                return false;
            return null;
        }

        /// <summary>
        /// Converts a GDI+ bitmap to a WPF Image control by encoding it as BMP into memory and
        /// decoding that with BitmapImage; a null bitmap throws ArgumentNullException.
        /// </summary>
        public static System.Windows.Controls.Image ConvertImageToWpfImage(Bitmap dImg)
        {
            if (dImg == null)
                throw new System.ArgumentNullException("dImg ", "Bitmap darf nicht null sein.");

            using (MemoryStream dImgMemStream = new MemoryStream())
            {
                dImg.Save(dImgMemStream, System.Drawing.Imaging.ImageFormat.Bmp);
                BitmapImage wImg = new BitmapImage();
                wImg.BeginInit();
                // The bytes are copied into a second stream that is never disposed, so the
                // BitmapImage can still read them after the using block closes the first stream.
                wImg.StreamSource = new MemoryStream(dImgMemStream.ToArray());
                wImg.EndInit();
                System.Windows.Controls.Image wImgControl = new System.Windows.Controls.Image();
                wImgControl.Source = wImg;
                return wImgControl;
            }
        }
    }
}
