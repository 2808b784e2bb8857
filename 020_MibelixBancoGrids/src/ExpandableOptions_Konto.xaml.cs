/*
 * A drop-down options panel for an account grid. It builds checkbox lists from a list of
 * GridColumn objects: one for visible columns, one for print columns, and one for two global
 * option flags. It shows them in a popup adorner with a height animation. On OK it writes the
 * choices back into the columns and BralaLia.Flag, then raises BtnOkClicked. Expand rebuilds every
 * list on each opening, and btnOK_Click reads them back by matching encoded checkbox names to
 * column names and by child index. The reset tab instead loads default columns for GridKey and
 * exposes old and new table text through GetGridTablesAsString.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

using Mibelix.Banco.Option;
using Mibelix.Banco.Serialize;
using Mibelix.Banco.Controls;
using Mibelix.Banco.DockControls;


namespace Mibelix.Banco.Grids
{
    public partial class ExpandableOptions_Konto : UserControl
    {        
        private bool bSaldoDatum = false;
        private bool bGruppe = false;
        /// <summary>
        /// Print position counter: reset to 0 in AddDruckColumns and incremented once per print
        /// column added to grd.
        /// </summary>
        private int mDruckPos = 0;
        /// <summary>
        /// Set by a print checkbox click or a grd column width change, and cleared by Expand;
        /// btnOK_Click recomputes DruckWidth values only while it is true.
        /// </summary>
        private bool bDruckWidthChanged = false;

        /// <summary>
        /// Caller's column list; btnOK_Click changes Flag and DruckWidth on these same GridColumn
        /// objects, and a reset replaces the list with default columns.
        /// </summary>
        private List<GridColumn> mSpalte;
        /// <summary>
        /// Expand replaces NaN or values below 10 with 1000 before passing it to
        /// clsExpandableOptions.
        /// </summary>
        private double mGrdWidth = 0;
        /// <summary>
        /// Zero or less disables the upward shift in Expand.
        /// </summary>
        private double mGrdHeight = 0;
        /// <summary>
        /// True after OK or a confirmed reset; cleared when the control itself is clicked, so a
        /// handler sees a fresh result per opening.
        /// </summary>
        private bool mOK;
        private bool mReset = false;
        /// <summary>
        /// Empty key makes a confirmed reset do nothing.
        /// </summary>
        private string mKey = "";
        /// <summary>
        /// Text of the saved and default grid tables; both stay empty unless a reset ran.
        /// </summary>
        private string mgtOld = "";
        private string mgt = "";
        /// <summary>
        /// Raised after OK and after a confirmed reset; handlers can tell them apart with ResetKey.
        /// </summary>
        public event EventHandler BtnOkClicked;

        #region Initialisation

        public ExpandableOptions_Konto()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Applies the background and text brushes from colors to the panel, tabs and buttons, then
        /// sets up the same state as the plain constructor.
        /// </summary>
        public ExpandableOptions_Konto(List<GridColumn> lColumns, clsCustomGrid colors)
        {
            InitializeComponent();
            bdDrop.Background = colors.Hintergrund;
            bdDrop.BorderBrush = colors.TextFarbe;
            AldaTraSettings.Foreground = colors.TextFarbe;  
            AldaTraSettings.Background = colors.Hintergrund;
            tcOptions.Background = colors.Hintergrund;
            tiColumns.Background = colors.Hintergrund;            
            tiOptions.Background = colors.Hintergrund;            
            tiColumns.Foreground = colors.TextFarbe;
            tiDruck.Foreground = colors.TextFarbe;
            tiOptions.Foreground = colors.TextFarbe;
            tiReset.Foreground = colors.TextFarbe;
            btnOK.Foreground = colors.TextFarbe;
            btnOK.Background = colors.Hintergrund;
            btnClose.Foreground = colors.TextFarbe;
            btnClose.Background = colors.Hintergrund;

            btnOK.Click += OnbtnOKClicked;
            mSpalte = lColumns;
            // The groups tab is hidden by both parameterized constructors.
            tiGroups.Visibility = Visibility.Collapsed;

        }

        public ExpandableOptions_Konto(List<GridColumn> lColumns)
        {
            InitializeComponent();
            btnOK.Click += OnbtnOKClicked;
            mSpalte = lColumns;
            tiGroups.Visibility = Visibility.Collapsed;

        }

        public string GridKey { set { mKey = value; } }

        public bool ResetKey { get { return mReset; } }

        /// <summary>
        /// Hands back both texts through ref; they are empty strings when no reset has happened.
        /// </summary>
        public void GetGridTablesAsString(ref string sOld, ref string sNew)
        {
            sOld = mgtOld;
            sNew = mgt;

        }

        public double GridWidth { set { mGrdWidth = value; } }

        public double GridHeight { set { mGrdHeight = value; } }


        /// <summary>
        /// Tries Expand a second time if the first attempt threw; if both fail, Collapse animates
        /// away whatever was partly shown.
        /// </summary>
        public void ExpandOptions()
        {
            if (!Expand())
                if (!Expand())
                    Collapse();
        }

        public void CollapseOptions()
        {
            Collapse();
        }

        /// <summary>
        /// Adapts the routed Click to btnOK_Click, so BtnOkClicked receives EventArgs.Empty on this
        /// path.
        /// </summary>
        private void OnbtnOKClicked(object sender, RoutedEventArgs e)
        {
            btnOK_Click(EventArgs.Empty);

        }

        #endregion

        #region Public Properties

        public bool OK { get { return mOK; } }

        public List<GridColumn> Spalten { get { return mSpalte; } } 


        public bool Gruppieren { get { return bGruppe; } }

        public bool SaldoDatum { get { return bSaldoDatum; } }

        #endregion

        #region Event procedures

        /// <summary>
        /// Returns false if any step throws; on success focuses the tab control and returns true.
        /// </summary>
        private bool Expand()
        {
            try
            {
                Thickness m = new Thickness(0, 2, 0, 0);
                bDruckWidthChanged = false;
                // All three panels are rebuilt from mSpalte on each opening, so earlier unsaved
                // checkbox changes are discarded.
                spOptions.Children.Clear();
                spDruck.Children.Clear();
                spColumns.Children.Clear();                                

                // Row height per checkbox, used to size every tab panel.
                double h = 18.5;
                if (double.IsNaN(mGrdWidth))
                    mGrdWidth = 1000;
                else if (mGrdWidth < 10)
                    mGrdWidth = 1000;

                clsExpandableOptions.GridWidth = mGrdWidth;

                MibelixCheckBox chk;
                foreach (GridColumn c in mSpalte)
                {
                    chk = new MibelixCheckBox();
                    chk.Content = c.Name;
                    chk.Name = SetChkName(c.Name);
                    chk.Margin = m;
                    // Flag bit 1 marks a visible column and bit 2 locks it; Flag 3 gives a
                    // checked, disabled box.
                    chk.IsChecked = (c.Flag & 1) == 1;
                    chk.IsEnabled = (c.Flag & 2) != 2;
                    spColumns.Children.Add(chk);


                    chk = new MibelixCheckBox();
                    chk.Content = c.Name;
                    chk.Name = SetChkName(c.Name);
                    chk.Margin = m;
                    // A negative DruckWidth follows the visible bit, a positive one means printed,
                    // and zero means not printed; DruckWidth -1 with Flag 1 yields a checked box.
                    if (c.DruckWidth < 0)
                    {
                        if ((c.Flag & 1) == 1)
                        {
                            chk.IsChecked = true;
                        }
                    }
                    else if (c.DruckWidth > 0)
                    {
                        chk.IsChecked = true;
                    }

                    chk.Click += chkDruckOnClick;
                    // These two columns get no print checkbox, so spDruck can hold fewer children
                    // than spColumns.
                    if (c.Name == "Aktualisieren")
                        continue;
                    else if (c.Name == "Aktionen")
                        continue;

                    spDruck.Children.Add(chk);
                }

                // Ten columns give 10 * 18.5 + 45 = 230.
                double _height = spColumns.Children.Count * h + 45;

                spColumns.Height = _height;
                spDruck.Height = _height;
                spOptions.Height = _height;
                spReset.Height = _height;

                grdLine.Background = Global.grdCustom.TextFarbe;


                AddDruckColumns();

                // With mGrdHeight 300 and _height 230, the top margin becomes 300 - 230 - 100 =
                // -30, lifting the panel by 30.
                if (mGrdHeight > 0 && mGrdHeight < _height + 100)
                {
                    _height = mGrdHeight - _height - 100;
                    this.Margin = new Thickness(0, _height, 0, 0);
                }



                //"Optionenabfragen"
                spOptions.Children.Clear();
                // Order matters: btnOK_Click reads the Saldo box at index 0 and the Gruppe box at
                // index 1.
                chk = new MibelixCheckBox();
                chk.Content = "Saldo-Datum des Abrufs statt Datum des Instituts anzeigen";
                chk.Name = "Saldo";
                chk.Margin = m;
                chk.IsChecked = BralaLia.Flag.SaldoAbrufDatum;
                spOptions.Children.Add(chk);


                chk = new MibelixCheckBox();
                chk.Content = "Konten gruppiert drucken";
                chk.Name = "Gruppe";
                chk.Margin = m;
                chk.IsChecked = BralaLia.Flag.KontenGruppiertDrucken;
                // The Gruppe box is added even when hidden, which keeps it at index 1.
                chk.Visibility = BralaLia.Flag.KontenGruppieren ? Visibility.Visible : Visibility.Collapsed;
                spOptions.Children.Add(chk);



                this.RenderTransformOrigin = new Point(0.5, 0.5);
                // Measuring with unlimited size yields the border's desired height, used as the
                // animation target.
                bdDrop.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                DoubleAnimation anim = new DoubleAnimation(0, bdDrop.DesiredSize.Height, new Duration(TimeSpan.FromSeconds(.25)), FillBehavior.Stop);
                // A WPF element can have only one visual parent, so the border leaves grdMain
                // before the adorner hosts it at offset (25, 28).
                grdMain.Children.Remove(bdDrop);

                PopupAdorner padorner = new PopupAdorner(this, bdDrop, new Vector(25, 28));

                bdDrop.Visibility = Visibility.Visible;

                padorner.Show();
                bdDrop.BeginAnimation(Border.HeightProperty, anim);

                double wditem = (bdDrop.ActualWidth - 200) / 4;

            }
            catch
            {
                return false;
            }
            tcOptions.Focus();
            return true;

        }

        private string GetChkName(string sName)
        {
            sName = sName.Replace("XXX", " ");
            sName = sName.Replace("YYY", ".");
            sName = sName.Replace("ZZZ", "-");

            return sName;
        }

        /// <summary>
        /// Turns a column name into a checkbox Name by replacing spaces, dots and hyphens with
        /// marker text; "Buch. Datum" becomes "BuchYYYXXXDatum", and GetChkName reverses it.
        /// </summary>
        private string SetChkName(string sName)
        {
            sName = sName.Replace(" ", "XXX");
            sName = sName.Replace(".", "YYY");
            sName = sName.Replace("-", "ZZZ");

            return sName;
        }

        /// <summary>
        /// Toggles the matching grd column's visibility and lets clsExpandableOptions.ResizeColumns
        /// adjust the remaining widths, passing the encoded name.
        /// </summary>
        private void chkDruckOnClick(object sender, EventArgs e)
        {
            CheckBox chk = sender as CheckBox;
            bDruckWidthChanged = true;

            foreach (DataGridTextColumn column in grd.Columns)
            {
                if (chk.Content == column.Header)
                {
                    column.Visibility = (bool)chk.IsChecked ? Visibility.Visible : Visibility.Collapsed;
                    clsExpandableOptions.ResizeColumns(grd, chk.Name, (bool)chk.IsChecked);
                    break;
                }
            }
        }

        /// <summary>
        /// Fills grd with print preview columns ordered by Index, using the same visibility rule as
        /// the print checkboxes, then lets the last column take the leftover width.
        /// </summary>
        private void AddDruckColumns()
        {
            List<GridColumn> mcolumns;
            mcolumns = mSpalte.OrderBy(si => si.Index).ToList();


            //Columns
            mDruckPos = 0;
            clsExpandableOptions.Clear(grd);
            bool bShowit = false;


            Thickness m = new Thickness(0, 2, 0, 0);

            foreach (GridColumn c in mcolumns)
            {
                // Unnamed columns and the two action columns are left out of the preview.
                if (c.Name == "")
                {
                    continue;
                }
                if (c.Name == "Aktualisieren")
                {
                    continue;
                }
                else if (c.Name == "Aktionen")

                {
                    continue;
                }

                if (c.DruckWidth < 0)
                    bShowit = (c.Flag & 1) == 1;
                else if (c.DruckWidth > 0)
                    bShowit = true;
                else
                    bShowit = false;

                // Post-increment gives the first added column position 0.
                clsExpandableOptions.AddColumn(grd, c, bShowit, mDruckPos++);
            }

            clsExpandableOptions.ResizeLastColumn(grd);

        }


        /// <summary>
        /// Hides the scrollbar during the animation; because FillBehavior.Stop restores the height
        /// afterwards, the completion handler collapses the border.
        /// </summary>
        private void Collapse()
        {
            sc.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
            DoubleAnimation anim = new DoubleAnimation(bdDrop.ActualHeight, 0, new Duration(System.TimeSpan.FromSeconds(.25)), FillBehavior.Stop);
            anim.Completed += (s, ev) => bdDrop.Visibility = Visibility.Collapsed;
            bdDrop.BeginAnimation(Border.HeightProperty, anim);
        }

        #endregion

        #region Button

        /// <summary>
        /// Sets or clears bit 1 of each column's Flag from its checkbox and leaves other bits
        /// alone; Flag 3 unchecked becomes 3 ^ 1 = 2.
        /// </summary>
        private void btnOK_Click(EventArgs e)
        {
            MibelixCheckBox chk;

            foreach (MibelixCheckBox c in spColumns.Children)
            {
                foreach (GridColumn g in mSpalte)
                {
                    if (g.Name == GetChkName(c.Name))
                    {
                        if ((bool)c.IsChecked)
                        {
                            if ((g.Flag & 1) != 1)
                                g.Flag = (g.Flag | 1);
                        }
                        else
                        {
                            if ((g.Flag & 1) == 1)
                                g.Flag = (g.Flag ^ 1);
                        }

                        break;
                    }

                }
            }

            // Checked print columns take their current width in grd; unchecked ones get 0.
            if (bDruckWidthChanged)
            {
                int n = 0;
                int iTotalWidth = 0;
                foreach (MibelixCheckBox c in spDruck.Children)
                {
                    foreach (GridColumn g in mSpalte)
                    {
                        if (g.Name == GetChkName(c.Name))
                        {
                            if ((bool)c.IsChecked)
                            {
                                g.DruckWidth = clsExpandableOptions.GetDruckWidth(g.Name, grd);
                                n++;
                                iTotalWidth += g.DruckWidth;
                            }
                            else
                                g.DruckWidth = 0;

                            break;
                        }

                    }
                }

                //Druckspalten undedingt anpassen
                if (n > 0)
                {
                    // The checked widths are expected to total 100; three columns of 30 give 90,
                    // so DruckWidthsAnpassen runs with 90 and 3.
                    if (iTotalWidth != 100)
                        clsExpandableOptions.DruckWidthsAnpassen(iTotalWidth, n, mSpalte);
                }
            }



            chk = spOptions.Children[0] as MibelixCheckBox;


            BralaLia.Flag.SaldoAbrufDatum = (bool)chk.IsChecked;

            // When grouping is off, the Gruppe box is hidden and the stored flag stays untouched.
            if (BralaLia.Flag.KontenGruppieren)
            {
                chk = spOptions.Children[1] as MibelixCheckBox;
                BralaLia.Flag.KontenGruppiertDrucken = (bool)chk.IsChecked;
            }

            //Properies für aufrufendes Programm
            mOK = true;
            // Collapse runs before the event, so handlers see the panel closing.
            Collapse();

            if (BtnOkClicked != null)
                BtnOkClicked(this, e);
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Collapse();
        }

        #endregion

        #region Mouse procedures

        /// <summary>
        /// Toggles the panel on a click anywhere on the control.
        /// </summary>
        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            mOK = false;
            if (bdDrop.Visibility == Visibility.Visible)
                Collapse();
            else
                Expand();
        }

        private void bdDrop_MouseLeave(object sender, MouseEventArgs e)
        {
        }

        #endregion

        private void ColumnWidthPropertyChanged(object sender, System.EventArgs e)
        {
            bDruckWidthChanged = true;
        }

        /// <summary>
        /// Listens for ActualWidth changes, so a user resizing a preview column marks print widths
        /// as changed.
        /// </summary>
        private void grd_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var dpd = System.ComponentModel.DependencyPropertyDescriptor.FromProperty(
               DataGridColumn.ActualWidthProperty,
               typeof(DataGridColumn));
            bool bChangedBefore = bDruckWidthChanged;

            foreach (var column in grd.Columns)
            {
                // Registers a width listener on every column each time this runs. The change
                // flag is restored afterwards to its value before registration.
                dpd.AddValueChanged(column, ColumnWidthPropertyChanged);
            }
            bDruckWidthChanged = bChangedBefore;
        }


        /// <summary>
        /// After confirmation, a non-empty key loads the saved and default tables, keeps their
        /// text, and switches mSpalte to the defaults. It then sets OK and ResetKey and raises
        /// BtnOkClicked with the routed args.
        /// </summary>
        private void btnReset_Click(object sender, RoutedEventArgs e)
        {



            if (MessageBox.Show("Möchten Sie wirklich die Spaltendefinitionen für diese Tabelle zurücksetzen?", "Spaltendefinitionen zurücksetzen", MessageBoxButton.YesNo, MessageBoxImage.Question)
                == MessageBoxResult.Yes)
            {
                if (!string.IsNullOrEmpty(mKey))
                {
                    GridTable gtOld = Global.LoadGrid(mKey);

                    GridTable gt = Global.LoadColumnsFromDefault(mKey);

                    mgtOld = Global.GetGridTableAsText(gtOld);
                    mgt = Global.GetGridTableAsText(gt);

                    mSpalte = gt.Columns;
                    mOK = true;
                    mReset = true;
                    Collapse();
                    if (BtnOkClicked != null)
                        this.BtnOkClicked(this, e);
                }

            }

        }

        /// <summary>
        /// Restores the scrollbar that Collapse hides.
        /// </summary>
        private void bdDrop_Loaded(object sender, RoutedEventArgs e)
        {
            sc.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
        }

        /// <summary>
        /// The reset tab has its own button, so OK is disabled while it is selected.
        /// </summary>
        private void tcOptions_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (tcOptions.SelectedItem == tiReset)
                btnOK.IsEnabled = false;
            else
                btnOK.IsEnabled = true;
        }

        /// <summary>
        /// Escape closes the panel and is marked handled so it is not processed further.
        /// </summary>
        private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Collapse();

                e.Handled = true;
            }

        }

    }

}
