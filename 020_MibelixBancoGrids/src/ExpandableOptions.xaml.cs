/*
 * A WPF user control that opens a drop-down panel where the user picks which grid columns are
 * displayed and which are printed, sets print widths, and can reset the column definitions. Expand
 * builds two checkbox lists from the column list, fills a print preview DataGrid through
 * clsExpandableOptions, and animates the panel open inside a PopupAdorner. Collapse animates the
 * panel's height back to zero. Confirming writes the checkbox states back into each GridColumn's
 * Flag and DruckWidth, sets OK and raises BtnOkClicked. Reset instead swaps in the default columns
 * and raises the same event with ResetKey true. Callers set GridKey, GridWidth, GridHeight and
 * MREF before ExpandOptions, because Expand reads them.
 */
using Mibelix.Banco.Serialize;
using Mibelix.Banco.Controls;
using System;
using System.Collections.Generic;

using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Mibelix.Banco.DockControls;

namespace Mibelix.Banco.Grids
{
    public partial class ExpandableOptions : UserControl
    {
        /// <summary>
        /// Bit values in GridColumn.Flag. Bit 1 marks a column as displayed. Bit 2 marks it as
        /// required, which disables its display checkbox.
        /// </summary>
        private const int Flag_Shown = 1;
        private const int Flag_Required = 2;

        /// <summary>
        /// Column list whose objects are edited in place on OK; reset replaces the whole list.
        /// </summary>
        private List<GridColumn> mSpalte;
        private bool mOK;
        private string mKey = "";
        private bool bSaldoDatum = false;
        private bool bGruppe = false;
        /// <summary>
        /// Next position handed to clsExpandableOptions.AddColumn; it restarts at 0 on each fill of
        /// the preview grid.
        /// </summary>
        private int mDruckPos = 0;
        /// <summary>
        /// These two flags decide whether btnOK_Click recomputes print widths. Expand clears both,
        /// so only edits made during the current opening count.
        /// </summary>
        private bool bDruckWidthChanged = false;
        private bool bDruckChkChanged = false;
        private double mGrdWidth = 0;
        private double mGrdHeight = 0;
        private bool mMREF = false;
        private bool mReset = false;
        private bool mOptions = false;
        /// <summary>
        /// Text forms of the stored and the default grid tables. Only btnReset_Click fills them,
        /// and GetGridTablesAsString hands them out.
        /// </summary>
        private string mgtOld = "";
        private string mgt = "";

        public event EventHandler BtnOkClicked;

        private Brush scb;

        public ExpandableOptions()
        {
            InitializeComponent();
        }

        public ExpandableOptions(List<GridColumn> lColumns)
        {
            InitializeComponent();
            btnOK.Click += OnbtnOKClicked;
            mSpalte = lColumns;
        }

        /// <summary>
        /// AldaTraSettings colors are set before InitializeComponent. The named parts are colored
        /// afterwards, because those element fields are only assigned while the XAML loads.
        /// </summary>
        public ExpandableOptions(List<GridColumn> lColumns, clsCustomGrid colors)
        {
            AldaTraSettings.Foreground = colors.TextFarbe;
            AldaTraSettings.Background = colors.Hintergrund;
            InitializeComponent();
            bdDrop.Background = colors.Hintergrund;
            bdDrop.BorderBrush = colors.TextFarbe;
            tcOptions.Background = colors.Hintergrund;
            tiColumns.Foreground = colors.TextFarbe;
            tiDruck.Foreground = colors.TextFarbe;
            tiOptions.Foreground = colors.TextFarbe;
            tiReset.Foreground = colors.TextFarbe;
            tiColumns.Background = colors.Hintergrund;
            tiOptions.Background = colors.Hintergrund;
            btnOK.Foreground = colors.TextFarbe;
            btnOK.Background = colors.Hintergrund;
            btnClose.Foreground = colors.TextFarbe;
            btnClose.Background = colors.Hintergrund;
            btnOK.Click += OnbtnOKClicked;
            mSpalte = lColumns;
        }

        public string GridKey
        {
            set { mKey = value; }
        }

        public bool ResetKey
        {
            get { return mReset; }
        }

        public void GetGridTablesAsString(ref string sOld, ref string sNew)
        {
            sOld = mgtOld;
            sNew = mgt;
        }

        public void ExpandOptions(bool bOptions = false)
        {
            mOptions = bOptions;
            // Expand returns false when it catches an exception. One more attempt is made, and if
            // that also fails, Collapse runs so the panel ends up closing.
            if (!Expand()) if (!Expand()) Collapse();

        }
        public void CollapseOptions()
        {
            // Passing nulls works because btnClose_Click checks e for null. Since btnClose_Click
            // already calls Collapse, the collapse animation is started twice.
            btnClose_Click(null, null);
            Collapse();
        }

        private void OnbtnOKClicked(object sender, RoutedEventArgs e)
        {
            // Adapts the routed Click to btnOK_Click. BtnOkClicked handlers therefore receive
            // EventArgs.Empty here rather than the routed args.
            btnOK_Click(EventArgs.Empty);
        }

        public bool OK { get { return mOK; } }
        public List<GridColumn> Spalten { get { return mSpalte; } }
        public bool Gruppieren { get { return bGruppe; } }
        public bool SaldoDatum { get { return bSaldoDatum; } }

        public double GridWidth
        {
            set { mGrdWidth = value; }
        }

        public double GridHeight
        {
            set
            {
                double dHeight = 0;
                // The value goes through a string round trip in the current culture. A NaN value
                // passes TryParse, so the explicit check keeps the previous height.
                if (double.TryParse(value.ToString(), out dHeight))
                {
                    if (Double.IsNaN(dHeight)) return;
                    mGrdHeight = dHeight;
                }
            }
        }

        public bool MREF
        {
            get { return mMREF; }
            set { mMREF = value; }
        }

        private bool Expand()
        {
            scb = new SolidColorBrush(Color.FromRgb(190, 230, 253));
            mReset = false;
            try
            {
                Thickness t = new Thickness(0, 2, 0, 0);

                // Both lists are rebuilt from scratch on every expand, so checkbox states always
                // start from the current Flag and DruckWidth values.
                bDruckWidthChanged = false;
                bDruckChkChanged = false;
                spColumns.Children.Clear();
                spDruck.Children.Clear();
                double iHeightSpalten = 18.5;

                // A NaN width or one below 10 becomes 1000 before it is passed to
                // clsExpandableOptions.GridWidth.
                if (double.IsNaN(mGrdWidth)) mGrdWidth = 1000;
                else if (mGrdWidth < 10) mGrdWidth = 1000;

                clsExpandableOptions.GridWidth = mGrdWidth;

                // Skips blank, "+" and internal columns. Mandatsreferenz and Auftragsdatum appear
                // only when MREF is true. AddDruckColumns applies the same filter, so the print
                // checkboxes and the preview columns cover the same set.
                foreach (GridColumn gCol in mSpalte)
                {
                    if (gCol.Name == "") continue;
                    if (gCol.Name == "+") continue;
                    if (gCol.Name == "SortKey") continue;
                    if (gCol.Name == "Sortierung") continue;
                    if (gCol.Name == "Autozeit") continue;
                    if (gCol.Name == "RowNumber") continue;
                    if (gCol.Name == "RowData") continue;
                    if (!mMREF && gCol.Name == "Mandatsreferenz") continue;
                    if (!mMREF && gCol.Name == "Auftragsdatum") continue;

                    try
                    {
                        // Each column gets two checkboxes: one in spColumns for display and one in
                        // spDruck for printing. Both carry the same encoded name, because a WPF
                        // element Name must be a valid identifier. The empty catch drops any
                        // column whose checkbox setup throws.
                        MibelixCheckBox chk = new MibelixCheckBox();
                        chk.Content = gCol.Name;
                        chk.Name = SetChkName(gCol.Name);
                        chk.Margin = t;
                        chk.IsChecked = ((gCol.Flag & Flag_Shown) == Flag_Shown);
                        chk.IsEnabled = !((gCol.Flag & Flag_Required) == Flag_Required);
                        spColumns.Children.Add(chk);

                        chk = new MibelixCheckBox();
                        chk.Content = gCol.Name;
                        chk.Name = SetChkName(gCol.Name);
                        chk.Margin = t;
                        // Print checkbox rule: a negative DruckWidth follows the display flag, a
                        // positive one means the column is printed, and zero leaves the box
                        // unchecked.
                        if (gCol.DruckWidth < 0)
                        {
                            if ((gCol.Flag & Flag_Shown) == Flag_Shown)
                            {
                                chk.IsChecked = true;
                            }
                        }
                        else if (gCol.DruckWidth > 0)
                        {
                            chk.IsChecked = true;
                        }
                        chk.Click += new RoutedEventHandler(chkDruckOnClick);
                        spDruck.Children.Add(chk);
                    }
                    catch { }
                }
                // The options tab is filled only after ExpandOptions(true); otherwise tiOptions
                // keeps its current visibility.
                if (mOptions)
                {
                    spOptions.Children.Clear();
                    tiOptions.Visibility = Visibility.Visible;
                    AddOption(Option.BralaLia.Flag.KategorienZugeklapptOeffnen, "Alle Kategorien beim Öffnen zugeklappt anzeigen", "zuklappen");
                }

                // Panel height is 18.5 per display checkbox plus 45, with a minimum of 150. For
                // example, 20 columns give 415, while 5 columns give 137.5, which is raised to
                // 150.
                double iHeight = spColumns.Children.Count * iHeightSpalten + 45;
                if (iHeight < 150) iHeight = 150;

                spColumns.Height = iHeight;
                spDruck.Height = iHeight;
                spOptions.Height = iHeight;
                spReset.Height = iHeight;

                grdLine.Background = Global.grdCustom.TextFarbe;

                AddDruckColumns();

                // When the known grid height is under panel height plus 100, the top margin
                // becomes grid height minus panel height minus 100. This is negative and lifts the
                // control; for example, a grid of 300 with a panel of 415 gives a margin of -215.
                if (mGrdHeight > 0 && mGrdHeight < iHeight + 100)
                {
                    iHeight = mGrdHeight - iHeight - 100;
                    this.Margin = new Thickness(0, iHeight, 0, 0);
                }
                this.RenderTransformOrigin = new Point(0.5, 0.5);

                // Measuring with unlimited space yields the desired height the open animation runs
                // to. FillBehavior.Stop hands Height back to its local value after 0.25 s.
                bdDrop.Measure(new Size(Double.PositiveInfinity,
                                          Double.PositiveInfinity));

                var sbAnimation = new DoubleAnimation(0, bdDrop.DesiredSize.Height, new Duration(TimeSpan.FromSeconds(0.25)), FillBehavior.Stop);

                // bdDrop is detached from grdMain before it is given to the PopupAdorner, since a
                // WPF element can have only one parent.
                this.grdMain.Children.Remove(bdDrop);

                var popup = new PopupAdorner(this, bdDrop, new Vector(25, 28));
                bdDrop.Visibility = Visibility.Visible;
                popup.Show();

                bdDrop.BeginAnimation(FrameworkElement.HeightProperty, sbAnimation);

            }
            catch { return false; }
            // Reached only when no exception occurred; it selects the first tab and focuses the
            // tab control.
            tcOptions.SelectedIndex = 0;
            tcOptions.Focus();
            return true;
        }

        private void AddOption(bool bChecked, string Text, string name)
        {
            MibelixCheckBox chk = new MibelixCheckBox();
            chk.Content = Text;
            chk.Name = name;
            chk.Margin = new Thickness(0, 2, 0, 0);
            chk.IsChecked = bChecked;
            spOptions.Children.Add(chk);
        }

        /// <summary>
        /// Reverses SetChkName so a checkbox name can be matched to GridColumn.Name. For example,
        /// "BetragXXXinXXXVVV" becomes "Betrag in %".
        /// </summary>
        private string GetChkName(string sName)
        {
            if (sName == "SummeJahrEUR")
                return "Summe/Jahr (EUR)";
            else
            {
                sName = sName.Replace("XXX", " ");
                sName = sName.Replace("YYY", ".");
                sName = sName.Replace("ZZZ", "-");
                sName = sName.Replace("VVV", "%");
                return sName;
            }
        }

        /// <summary>
        /// Encodes characters that are not allowed in an element name. "Summe/Jahr (EUR)" is mapped
        /// as a whole because the slash and parentheses are not covered by the replacements.
        /// </summary>
        private string SetChkName(string sName)
        {
            if (sName == "Summe/Jahr (EUR)")
                return "SummeJahrEUR";
            else
            {
                sName = sName.Replace(" ", "XXX");
                sName = sName.Replace(".", "YYY");
                sName = sName.Replace("-", "ZZZ");
                sName = sName.Replace("%", "VVV");
                return sName;
            }
        }

        /// <summary>
        /// Marks both change flags, then finds the preview column whose header matches the checkbox
        /// content. It shows or hides that column and lets clsExpandableOptions.ResizeColumns
        /// redistribute the widths.
        /// </summary>
        private void chkDruckOnClick(object sender, EventArgs e)
        {
            CheckBox chk = sender as CheckBox;
            bDruckChkChanged = true;
            bDruckWidthChanged = true;
            foreach (DataGridTextColumn c in grd.Columns)
            {
                if (chk.Content == c.Header)
                {
                    c.Visibility = chk.IsChecked.Value ? Visibility.Visible : Visibility.Collapsed;
                    clsExpandableOptions.ResizeColumns(grd, chk.Name, chk.IsChecked.Value);
                    break;
                }
            }
        }

        /// <summary>
        /// Rebuilds the print preview grid from the columns ordered by Index. It uses the same skip
        /// rules and DruckWidth visibility rule as Expand, adds columns at consecutive positions,
        /// and finally resizes the last column.
        /// </summary>
        private void AddDruckColumns()
        {
            List<GridColumn> lColumns = (from si in mSpalte orderby si.Index select si).ToList();

            mDruckPos = 0;
            clsExpandableOptions.Clear(grd);

            bool bAdded = false;

            Thickness t = new Thickness(0, 2, 0, 0);

            foreach (GridColumn gCol in lColumns)
            {
                if (gCol.Name == "") continue;
                if (gCol.Name == "+") continue;
                if (gCol.Name == "SortKey") continue;
                if (gCol.Name == "Sortierung") continue;
                if (gCol.Name == "Autozeit") continue;
                if (gCol.Name == "RowNumber") continue;
                if (gCol.Name == "RowData") continue;
                if (!mMREF && gCol.Name == "Mandatsreferenz") continue;
                if (!mMREF && gCol.Name == "Auftragsdatum") continue;

                if (gCol.DruckWidth < 0)
                {
                    bAdded = ((gCol.Flag & Flag_Shown) == Flag_Shown);
                }
                else if (gCol.DruckWidth > 0)
                {
                    bAdded = true;
                }
                else bAdded = false;

                if (gCol.Width == Double.NaN) continue;
                clsExpandableOptions.AddColumn(grd, gCol, bAdded, mDruckPos++);
            }
            clsExpandableOptions.ResizeLastColumn(grd);
        }

        private void ColumnWidthPropertyChanged(object sender, EventArgs e)
        {
            bDruckWidthChanged = true;
        }

        private void Collapse()
        {
            // Hides the scrollbar while the panel shrinks; bdDrop_Loaded sets it back to Auto.
            sc.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;

            var sbAnimation = new DoubleAnimation(bdDrop.ActualHeight, 0, new Duration(TimeSpan.FromSeconds(0.25)), FillBehavior.Stop);
            // Visibility is set to Collapsed only when the animation completes, because
            // FillBehavior.Stop would otherwise restore the full height.
            sbAnimation.Completed += (s, ev) => { bdDrop.Visibility = Visibility.Collapsed; };
            bdDrop.BeginAnimation(FrameworkElement.HeightProperty, sbAnimation);

        }

        private void btnOK_Click(EventArgs e)
        {
            // Copies the display checkboxes into Flag. Checking sets bit 1, and unchecking clears
            // it with XOR only when it is set, so the required bit and any other bits stay
            // untouched.
            foreach (MibelixCheckBox chk in spColumns.Children)
            {
                foreach (GridColumn s in mSpalte)
                {
                    if (s.Name == GetChkName(chk.Name))
                    {
                        if (chk.IsChecked.Value)
                        {
                            if (!((s.Flag & Flag_Shown) == Flag_Shown)) s.Flag = s.Flag | Flag_Shown;
                        }
                        else
                        {
                            if ((s.Flag & Flag_Shown) == Flag_Shown) s.Flag = s.Flag ^ Flag_Shown;
                        }
                        break;
                    }
                }
            }

            // Print widths are rewritten only after a print checkbox click or a preview width
            // change. Checked columns take their width from the preview grid and unchecked ones
            // get 0. If the checked widths don't total 100, DruckWidthsAnpassen gets the sum and
            // count; for example, 30+30+30 passes 90 and 3.
            if (bDruckWidthChanged || bDruckChkChanged)
            {
                int iCount = 0;
                int iSum = 0;
                foreach (MibelixCheckBox chk in spDruck.Children)
                {
                    foreach (GridColumn s in mSpalte)
                    {
                        if (s.Name == GetChkName(chk.Name))
                        {
                            if (chk.IsChecked.Value)
                            {
                                s.DruckWidth = clsExpandableOptions.GetDruckWidth(s.Name, grd);
                                iCount++;
                                iSum += s.DruckWidth;
                            }
                            else
                                s.DruckWidth = 0;
                            break;
                        }
                    }
                }
                if (iCount > 0)
                {
                    if (iSum != 100)
                        clsExpandableOptions.DruckWidthsAnpassen(iSum, iCount, mSpalte);
                }
            }

            mOK = true;
            // Options are written back only while the options tab is visible; the checkbox named
            // "zuklappen" maps to the category collapse flag.
            if (mOptions && tiOptions.Visibility == Visibility.Visible)
            {
                for (int i = 0; i < spOptions.Children.Count; i++)
                {
                    // The type is compared by its full name, so subclasses of MibelixCheckBox are
                    // not handled here.
                    if (spOptions.Children[i].GetType().FullName == "Mibelix.Banco.Controls.MibelixCheckBox")
                    {
                        MibelixCheckBox chk = spOptions.Children[i] as MibelixCheckBox;
                        switch (chk.Name)
                        {
                            case "zuklappen":
                                Option.BralaLia.Flag.KategorienZugeklapptOeffnen = chk.IsChecked.Value;
                                break;
                        }
                    }
                }
            }
            Collapse();
            // Raised after mOK and the column values are updated, so handlers can read OK and
            // Spalten.
            if (BtnOkClicked != null)
            {
                BtnOkClicked(this, e);
            }

        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Collapse();
            if (e != null) e.Handled = true;
        }

        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Any click on the control clears mOK, then toggles the panel closed or open.
            mOK = false;
            if (bdDrop.Visibility == Visibility.Visible)
            {
                Collapse();
                e.Handled = true;
            }
            else
                Expand();
        }

        private void bdDrop_MouseLeave(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// On each press in the preview grid, a handler is attached to every column's ActualWidth,
        /// and then the width flag is cleared. Only width changes after this press mark the print
        /// widths as changed.
        /// </summary>
        private void grd_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            //Berechnen um zu bemerken, ob vom User die Breite der Spalte verändert wurde
            System.ComponentModel.PropertyDescriptor descr = DependencyPropertyDescriptor.FromProperty(DataGridColumn.ActualWidthProperty, typeof(DataGridColumn));
            foreach (DataGridColumn col in grd.Columns)
            {
                descr.AddValueChanged(col, new EventHandler(ColumnWidthPropertyChanged));
            }
            bDruckWidthChanged = false;
        }

        private void bdDrop_Loaded(object sender, RoutedEventArgs e)
        {
            sc.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
        }

        private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Collapse();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Needs confirmation and a non-empty GridKey. It loads the stored and the default tables
        /// and keeps their text forms for GetGridTablesAsString. It then replaces the column list,
        /// sets OK and ResetKey, and raises BtnOkClicked with the routed args.
        /// </summary>
        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
            if (System.Windows.MessageBox.Show("Möchten Sie wirklich die Spaltendefinitionen für diese Tabelle zurücksetzen?", "Spaltendefinitionen zurücksetzen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                if (!String.IsNullOrEmpty(mKey))
                {
                    GridTable gtOld = Global.LoadGrid(mKey);
                    GridTable gtNew = Global.LoadColumnsFromDefault(mKey);
                    mgtOld = Global.GetGridTableAsText(gtOld);
                    mgt = Global.GetGridTableAsText(gtNew);
                    mSpalte = gtNew.Columns;
                    mOK = true;
                    mReset = true;
                    Collapse();
                    if (BtnOkClicked != null)
                    {
                        BtnOkClicked(this, e);
                    }

                }
            }
        }

        private void tcOptions_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // OK is disabled on the reset tab, since reset commits through its own button.
            if (tcOptions.SelectedItem == tiReset) btnOK.IsEnabled = false;
            else btnOK.IsEnabled = true;
        }
    }
}
