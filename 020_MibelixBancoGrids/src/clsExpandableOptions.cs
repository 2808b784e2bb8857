/*
 * AddColumn sizes each new column either from the shared GridWidth field or from a percentage
 * print width. ResizeColumns spreads a named column's width over the visible pixel-width columns
 * and then makes the last visible column star-sized. GetDruckWidth reads a column's on-screen
 * share back as a percentage. DruckWidthsAnpassen moves the stored percentages one point at a time
 * until they total 100.
 */
using System.Collections.Generic;
using Mibelix.Banco.Serialize;
using System.Windows.Controls;
using System.Windows;

namespace Mibelix.Banco.Grids
{
    /// <summary>
    /// Static helpers that build, clear and resize the text columns of an MibelixDataGridBase and
    /// convert column widths into print-width percentages.
    /// </summary>
    public static class clsExpandableOptions
    {
        /// <summary>
        /// Reference width for AddColumn: non-star columns without a print width are scaled by 480
        /// / GridWidth.
        /// </summary>
        public static double GridWidth = 0;

        public static void Clear(MibelixDataGridBase grd)
        {
            try
            {
                grd.Columns.Clear();
            }
            catch
            {
                // If clearing in one call throws, columns are removed one by one from the end, so
                // the indices still to be removed do not shift.
                for (int n = grd.Columns.Count - 1; n > -1; n--)
                {
                    grd.Columns.RemoveAt(n);
                }
            }
        }

        public static int GetDruckWidth(string name, MibelixDataGridBase grd)
        {
            // This local hides the static field, so the result is relative to the grid's laid-out
            // width.
            double GridWidth = grd.ActualWidth;
            foreach (DataGridTextColumn gridCol in grd.Columns)
            {
                if (gridCol.Header.ToString() == name)
                {
                    // The result is truncated, so a 130-unit column in a 480-unit grid gives 27.
                    return (int)(gridCol.ActualWidth * 100 / GridWidth);
                }
            }
            // Returns 0 when no header matches the name.
            return 0;
        }

        public static void DruckWidthsAnpassen(int druckWidth, int Cols, List<GridColumn> mSpalte)
        {
            // wi is the gap to 100: a total of 97 gives 3, and one point is added to each of the
            // first three columns that have a positive print width.
            int wi = 100 - druckWidth;
            if (wi == 0) return;
            bool plus = wi > 0;
            while (wi != 0)
            {
                foreach (GridColumn col in mSpalte)
                {
                    // Columns without a positive print width are skipped. The outer loop repeats
                    // over the list, so a gap larger than the number of sized columns gives some
                    // columns several points.
                    if (col.DruckWidth > 0)
                    {
                        if (plus)
                        {
                            col.DruckWidth++;
                            wi--;
                        }
                        else
                        {
                            col.DruckWidth--;
                            wi++;
                        }
                        if (wi == 0) return;
                    }
                }
            }
        }

        public static void AddColumn(MibelixDataGridBase grd, GridColumn asp, bool chk, int pos)
        {
            DataGridTextColumn dgc1 = new DataGridTextColumn();
            dgc1.Header = asp.Name;
            dgc1.DisplayIndex = pos;
            dgc1.Visibility = chk ? Visibility.Visible : Visibility.Collapsed;
            // Scale factor from the 480-unit reference to the current grid width.
            double di = 480 / GridWidth;
            if (asp.DruckWidth <= 0)
            {
                if (asp.WidthUnit == DataGridLengthUnitType.Star)
                {
                    // Star widths are proportional, so they are used unscaled.
                    dgc1.Width = new DataGridLength(asp.Width, asp.WidthUnit);
                }
                else
                {
                    dgc1.Width = new DataGridLength(asp.Width * di, asp.WidthUnit);
                }
            }
            else
            {
                // A positive print width is a percentage of the grid width; before the grid is laid
                // out, of the 480-unit reference.
                dgc1.Width = asp.DruckWidth * (double.IsNaN(grd.Width) ? (grd.ActualWidth > 0 ? grd.ActualWidth : 480) : grd.Width) / 100;
            }
            grd.Columns.Add(dgc1);            
        }

        public static void ResizeColumns(MibelixDataGridBase grd, string name = "", bool IsChecked = false)
        {
            int Cols = 0;
            double colWidth = 0;
            if (!string.IsNullOrEmpty(name))
            {
                foreach (DataGridTextColumn gridCol in grd.Columns)
                {
                    if (gridCol.Visibility == Visibility.Visible)
                    {
                        Cols++;
                        if (gridCol.Header.ToString() == name)
                        {
                            colWidth = gridCol.Width.Value;
                        }
                    }
                    else
                        if (gridCol.Header.ToString() == name)
                        {
                            colWidth = gridCol.Width.Value;
                        }
                }
                // Example: a 60-unit column with 3 visible columns gives 20. The count includes
                // the named column when it is visible.
                double mm = colWidth / Cols;
                // When checked, each visible pixel column shrinks by this share instead of growing
                // by it.
                if (IsChecked) mm = -mm;
                foreach (DataGridTextColumn dg in grd.Columns)
                {
                    if (dg.Visibility == Visibility.Visible)
                    {
                        if (dg.Width.UnitType == DataGridLengthUnitType.Pixel)
                            dg.Width = new DataGridLength(dg.Width.Value + mm);
                    }
                }
            }
            ResizeLastColumn(grd);
        }

        public static void ResizeLastColumn(MibelixDataGridBase grd)
        {
            for (int n = grd.Columns.Count - 1; n > -1; n--)
            {
                if (grd.Columns[n].Visibility == Visibility.Visible)
                {
                    // The width value is kept, but the unit becomes Star, so this column takes a
                    // proportional share of the width left over by the pixel columns.
                    grd.Columns[n].Width = new DataGridLength(grd.Columns[n].Width.Value, DataGridLengthUnitType.Star);
                    return;
                }
            }
        }
    }
}
