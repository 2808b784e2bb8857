/*
 * Provides a drop-down options panel for a transactions grid where the user picks visible columns,
 * print columns with their widths, and display settings. Expand rebuilds the panels each time from
 * the GridColumn list and the BralaLia flags, builds a print preview grid through
 * clsExpandableOptions, and slides the border in through a PopupAdorner. OK writes visibility bits
 * and print widths back into the same GridColumn objects, stores the option controls into
 * BralaLia.Flag and BralaLia.Setting, collapses the panel and raises BtnOkClicked. Reset swaps in
 * the default columns for GridKey and raises the same event with ResetKey set, so a subscriber
 * checks OK and ResetKey to tell the two apart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Input;

using Mibelix.Banco.Controls;
using Mibelix.Banco.Serialize;

using Mibelix.Banco.Option;
using System.ComponentModel;
using Mibelix.Banco.DockControls;


namespace Mibelix.Banco.Grids
{
    /// <summary>
    /// Interaction logic for ExpandableOptions_UMS.xaml
    /// </summary>
    public partial class ExpandableOptions_Ums : UserControl
    {
        /// <summary>
        /// Raised after OK has stored its changes and after a confirmed reset, each time following
        /// Collapse; subscribers read OK, ResetKey and Spalten to pick up the result.
        /// </summary>
        public event System.EventHandler BtnOkClicked;
        
        bool bSaldoDatum = false;
        bool bGruppe = false;
        /// <summary>
        /// When true, Expand opens the tab control on its second tab (index 1) instead of the
        /// first.
        /// </summary>
        bool mOptions = false;
        /// <summary>
        /// Gates the "Gebühr" column: without it that column gets no checkboxes, and the print
        /// preview receives it as a hidden column.
        /// </summary>
        bool mPayPal = false;
        /// <summary>
        /// Set through GridWidth; Expand replaces NaN or anything below 10 with 1000 before handing
        /// it to clsExpandableOptions.
        /// </summary>
        double mGrdWidth = 0.0;
        /// <summary>
        /// Index in spOptions of the line-count label; the combo box sits right after it at
        /// CBOIndex + 1, which both click handlers rely on to enable or disable the pair.
        /// </summary>
        int CBOIndex = 0;

        /// <summary>
        /// Running position handed to clsExpandableOptions.AddColumn; reset to 0 on each rebuild of
        /// the print preview.
        /// </summary>
        int mDruckPos = 0;
        /// <summary>
        /// Set when a print checkbox is clicked or a preview column width changes; only then does
        /// OK recompute DruckWidth, otherwise the stored print widths are kept. Cleared at each
        /// Expand.
        /// </summary>
        bool bDruckWidthChanged = false;
        /// <summary>
        /// True only after a confirmed reset; read through ResetKey and cleared again by the next
        /// Expand.
        /// </summary>
        bool mReset = false;
        
        /// <summary>
        /// Grid key for the reset; while it is empty, the reset does nothing even after the user
        /// confirms.
        /// </summary>
        string mKey = "";
        /// <summary>
        /// Text forms of the stored and default grid tables captured during a reset and returned by
        /// GetGridTablesAsString; both stay empty until a reset happens.
        /// </summary>
        string mgtOld = "";
        string mgt = "";


        /// <summary>
        /// Column definitions edited in place: OK changes Flag and DruckWidth on these same
        /// objects, and a reset replaces the whole list with the default columns.
        /// </summary>
        List<GridColumn> mSpalte;
        /// <summary>
        /// Cleared on every mouse press that toggles the panel, and set by OK or by a confirmed
        /// reset.
        /// </summary>
        bool mOK;

        CtlColSelector ctlColSelector = new CtlColSelector();

        // Constructors
        public ExpandableOptions_Ums()
        {
            // mSpalte stays null here, so Spalten must be set before Expand; otherwise the column
            // loop throws and Expand returns false.
            InitializeComponent();
        }



        public ExpandableOptions_Ums(List<GridColumn> lColumns, clsCustomGrid colors, double maxHeight)
        {
            InitializeComponent();
            // Applies the grid colours: Hintergrund as background and TextFarbe as text and border
            // colour for the drop border, tabs and buttons.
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
            // Clicks reach btnOK_Click through OnbtnOKClicked, which passes EventArgs.Empty on to
            // BtnOkClicked.
            btnOK.Click += new RoutedEventHandler(OnbtnOKClicked);
            // The list is kept by reference, so the caller's list sees the changes OK makes to its
            // columns.
            mSpalte = lColumns;
        }

        public ExpandableOptions_Ums(List<GridColumn> lColumns)
        {
            InitializeComponent();
            // Same wiring as the colour constructor, with the XAML colours left in place.
            btnOK.Click += new RoutedEventHandler(OnbtnOKClicked);
            mSpalte = lColumns;
        }

        public string GridKey
        {
            set
            {
                mKey = value;
            }
        }

        public bool ResetKey
        {
            get
            {
                return mReset;
            }
        }

       public void GetGridTablesAsString(ref string sOld, ref string sNew)
       {
            // Both strings are the ones captured during the last confirmed reset.
            sOld = mgtOld;
            sNew = mgt;
       }

        public void ExpandOptions()
        {
            // Expand returns false on any exception, so a failed first build is retried once; the
            // panel is collapsed only if both attempts fail.
            if (!Expand())
                if (!Expand())
                    Collapse();
        }

        /// <summary>
        /// Der übergebene EventHandler für BtnOK
        /// muss OnBtnOKClicked heißen
        ///  Daher hier noch ein privater Handler;
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnbtnOKClicked(System.Object sender, RoutedEventArgs e)
        {

            // Called with EventArgs.Empty, so BtnOkClicked subscribers receive no routed click
            // data on this path.
            this.btnOK_Click(System.EventArgs.Empty);
        }

        
        // public properties

        

        //Rückgabewert wird auf true gesetzt, wenn OK geklickt wird
        public bool OK
        {
            // Also true after a confirmed reset; set back to false by each mouse press that
            // toggles the panel.
            get { return mOK; }
        }

        public bool Options
        {
            set { mOptions = value; }
        }

        public bool PayPal
        {
            get { return mPayPal; }
            set { mPayPal = value; }
        }

        public double GridWidth
        {
            set { mGrdWidth = value; }
        }

        public double GridHeight
        {
            set
            {
                double max = 0.0;
                // Round-trips the value through its text form; a value that does not parse back,
                // or is NaN, leaves the border's MaxHeight unchanged.
                if (double.TryParse(value.ToString(), out max))
                {
                    if(double.IsNaN(max))
                        return;
                    bdDrop.MaxHeight = value;
                }
            }
        }

        // Returns the actual GridCols-Array with modified properties (visibility, ordering)
        public List<GridColumn> Spalten
        {
            get { return mSpalte; }
            // A new list takes effect at the next Expand; OK matches the existing checkboxes by
            // name against whatever list is current.
            set { mSpalte = value; }
        }

        public bool Gruppieren
        {
            get
            {
                return bGruppe;
            }
        }

        public bool SaldoDatum
        {
            get
            {
                return bSaldoDatum;
            }
        }


        // private members
        bool Expand()
        {
            try
            {
                // Clearing here means ResetKey reports a reset only until the panel is opened
                // again.
                mReset = false;

                Thickness marg = new Thickness(0, 2, 0, 0);
                bDruckWidthChanged = false;
                // All panels are cleared and rebuilt from scratch, so repeated calls, including
                // those caused by resizing, do not duplicate checkboxes.
                spOptions.Children.Clear();
                spColumns.Children.Clear();
                spDruck.Children.Clear();

                // höhe einer zeile um 1,5 erhöhen -> DataGridRow height ist 17
                double itemHeight = 18.5;
                
                //aufgeklappt wird auch aufgerufen, wenn die Formularbreite geändert wird
                //und immer, wenn das Grid angezeigt wird
                //Es gibt aber einige, bei denen mGrdWidth nicht gesetzt wird.
                //Die werden hiermit abgefangen
                if (double.IsNaN(mGrdWidth))
                    mGrdWidth = 1000;
                else if(mGrdWidth<10)
                    mGrdWidth = 1000;

                clsExpandableOptions.GridWidth = mGrdWidth;

                grd.RowHeight = 0;

                // Spaltenkompanente
                MibelixCheckBox Chk1;
                // Checkbox order follows the list as given; only the print preview is sorted by
                // Index.
                foreach (GridColumn gc in mSpalte)
                {
                    // "Gebühr" only gets checkboxes when PayPal is set, and columns with an empty
                    // name never get any.
                    if (gc.Name == "Gebühr")
                    {
                        if (!mPayPal)
                        { continue; }
                    }
                    if (gc.Name == "")
                    { continue; }

                    // "Konto" gets no visibility checkbox, so OK never changes its visibility bit,
                    // but it still appears among the print columns.
                    if (gc.Name != "Konto")
                    {
                        // eine Checkbox anhängen
                        Chk1 = new MibelixCheckBox();
                        Chk1.Content = gc.Name;
                        // Spaces, dots and hyphens are encoded because a WPF element Name accepts
                        // only identifier characters; GetChkName reverses this when OK matches
                        // boxes to columns.
                        Chk1.Name = SetChkName(gc.Name);
                        Chk1.Margin = marg;
                        // Bit 1 of Flag is visibility and bit 2 locks the box; for example, Flag 3
                        // gives a checked but disabled box and Flag 2 an unchecked, disabled one.
                        Chk1.IsChecked = (gc.Flag & 1) == 1;
                        Chk1.IsEnabled = !((gc.Flag & 2) == 2);
                        spColumns.Children.Add(Chk1);
                    }

                    Chk1 = new MibelixCheckBox();
                    Chk1.Content = gc.Name;
                    Chk1.Name = SetChkName(gc.Name);
                    Chk1.Margin = marg;
                    // A negative DruckWidth defers to the visibility bit, a positive width means
                    // the column is printed, and zero leaves the box unchecked.
                    if (gc.DruckWidth < 0)
                    {
                        if ((gc.Flag & 1) == 1)
                        { Chk1.IsChecked = true; }
                    }
                    else if (gc.DruckWidth > 0)
                    {
                        Chk1.IsChecked = true; 
                    }
                    // Only print checkboxes react at once; visibility boxes are read only when OK
                    // is pressed.
                    Chk1.Click += new RoutedEventHandler(chkDruckOnClick);

                    spDruck.Children.Add(Chk1);
                }

                AddDruckColumns();

                spOptions.Children.Clear();

                AddOption(BralaLia.Flag.UmsMehrzeilig, "Mehrzeilige Anzeige als Standard beim Öffnen der Umsätze", "mehrzeilig");
                AddOption(BralaLia.Flag.UmsRegelAssAuto, "Regel-Assistent automatisch anzeigen, wenn Kategorie zugewiesen wurde", "regel");
                AddOption(BralaLia.Flag.UmsTooltip, "Tooltips in Tabellen anzeigen", "tooltip");
                AddOption(BralaLia.Flag.UmsVwzKurz, "Verwendungszweck in Kurzform anzeigen", "vwzkurz");
                AddOption(BralaLia.Flag.UmsNameKurz, "Empfänger / Zahlungspflichtiger Name in Kurzform anzeigen", "namekurz");
                AddOption(BralaLia.Flag.UmsDruckChronologisch, "Bei Druck der Umsatz-Liste die Umsätze chronologisch drucken", "umschronologisch");
                AddOption(BralaLia.Flag.UmsShowDetailsPopup, "Umsatz-Details in separatem Popup-Fenster anzeigen", "umsdetailpopup");
                
                // The combined detail checkbox is checked when either detail mode is stored.
                bool bChkstatus = BralaLia.Flag.UmsShowDetailsInGrid || BralaLia.Flag.UmsShowDetailsExtended;
                AddOption(bChkstatus, "Umsatz-Details direkt in der Tabelle anzeigen", "umsdetailhaupt");

                
                // Selects the summary radio button when no detail mode is stored or InGrid is set;
                // for example, InGrid false and Extended true gives false, so only the extended
                // button is checked.
                bool bFirst = ((BralaLia.Flag.UmsShowDetailsInGrid || BralaLia.Flag.UmsShowDetailsExtended) == false ||
                    BralaLia.Flag.UmsShowDetailsInGrid);                

                
                // Both radio buttons start disabled unless a detail mode is stored;
                // Chk_OptionClick toggles them together with the combined checkbox.
                AddRBOption(bFirst, bChkstatus, "- unterhalb der Zeile als Zusammenfassung", "umsdetail");
                AddRBOption(BralaLia.Flag.UmsShowDetailsExtended, bChkstatus, "- mehrzeilige Anzeige", "umsdetailextended");

                // The label and line-count combo box are enabled only when the extended mode is
                // stored.
                AddVWZZeilen(BralaLia.Flag.UmsShowDetailsExtended);

               
                AddOption(BralaLia.Flag.UmsReadColor, "Ungelesene Umsätze farbig anzeigen", "umscolor");
                AddOption(BralaLia.Flag.UmsDoFilter, "Filtereinstellungen anwenden bis diese explizit gelöscht sind", "umsfilter");
                AddOption(BralaLia.Flag.UmsKatNurEinAusZeigen, "Nur passende Kategorien (Einnahmen bzw. Ausgaben) anzeigen", "umskat");
                AddOption(BralaLia.Flag.UmsKatAufklappen, "Alle Kategorien aufgeklappt anzeigen", "umskatopen");                
                AddOption(BralaLia.Flag.UmsSortKonto, "Umsätze erst nach Konto sortieren", "umssortkonto");
                AddOption(BralaLia.Flag.UmsNotizComplete, "Autovervollständigen bei Eingabe von Notizen", "umsnotizcomplete");

                AddOption(BralaLia.Flag.UmsAutoResize, "Spalten automatisch an die Breite anpassen", "umsautoresize");


                // höhe setzen
                double height = spColumns.Children.Count * itemHeight + 45;
                // Height is 18.5 per visibility checkbox plus 45, with a minimum of 150: 10 boxes
                // give 230, while 4 boxes give 119 and are raised to 150. All four panels share
                // this height.
                if (height < 150) height = 150;

                spColumns.Height = height;
                spDruck.Height = height;
                spOptions.Height = height;
                spReset.Height = height;

                
                grdLine.Background = Global.grdCustom.TextFarbe;

                RenderTransformOrigin = new Point(0.5, 0.5);

                // Measuring with unlimited space yields the border's natural height, which is the
                // target of the opening animation.
                bdDrop.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));

                // FillBehavior.Stop hands the height back to its base value after 0.25 seconds, so
                // the border is not pinned at the measured size.
                DoubleAnimation heightAnimation = new DoubleAnimation(
                    0, bdDrop.DesiredSize.Height,
                    new Duration(TimeSpan.FromSeconds(0.25)), FillBehavior.Stop);

                // Die Höhe des Fensters wird um 28 Px erhöht.
                // Die CustomGrid hat aber wohl ein Margin von 28 bzw.
                // die Option dieser Form muss um 28 nach unten verschoben werden
                grdMain.Children.Remove(bdDrop);
                PopupAdorner mAdOrner = new PopupAdorner(this, bdDrop, new Vector(0, 28.0));

                bdDrop.Visibility = Visibility.Visible;
                mAdOrner.Show();

                bdDrop.BeginAnimation(Border.HeightProperty, heightAnimation);

                if (mOptions)
                {
                    tcOptions.SelectedIndex = 1;
                }
            }
            catch
            {
                // Any exception during the build is swallowed; ExpandOptions uses the false result
                // to retry, while a mouse press ignores it.
                return false;
            }
            tcOptions.Focus();
            return true;
        }


        void AddDruckColumns()
        {


            // Preview columns follow Index order, unlike the checkbox lists, which follow list
            // order.
            List<GridColumn> Col1 = mSpalte.OrderBy(si => si.Index).ToList();
            
            // The position counter and preview grid are reset, so each rebuild starts from an
            // empty preview.
            mDruckPos = 0;
            clsExpandableOptions.Clear(grd);

            bool bFlag = false;

            Thickness marg = new Thickness(0, 2, 0, 0);
            foreach (GridColumn gc in Col1)
            {
                if (gc.Name == "Gebühr")
                {
                    // Without PayPal, "Gebühr" still takes a position in the preview, only hidden;
                    // empty-named columns take no position at all.
                    if (!mPayPal)
                    {
                        clsExpandableOptions.AddColumn(grd, gc, false, mDruckPos++);
                        continue;
                    }
                }
                if (gc.Name == "")
                { continue; }

                // Same rule as the print checkboxes in Expand, so each preview column starts
                // visible exactly when its checkbox is checked.
                if (gc.DruckWidth < 0)
                {
                    bFlag = (gc.Flag & 1) == 1;
                }
                else if (gc.DruckWidth > 0)
                {
                    bFlag = true;
                }
                else
                    bFlag = false;
                clsExpandableOptions.AddColumn(grd, gc, bFlag, mDruckPos++);

            }

            clsExpandableOptions.ResizeLastColumn(grd);            
        }

        /// <summary>
        /// Option checkboxes carry a fixed Name that btnOK_Click uses to map them back to a
        /// BralaLia flag; a name missing from that switch is shown but never stored.
        /// </summary>
        void AddOption(bool bChecked, string Text, string name)
        {
            MibelixCheckBox Chk = new MibelixCheckBox();

            Chk.Content = Text;
            Chk.Name = name;
            Chk.Margin = new Thickness(0, 2, 0, 0);
            Chk.IsChecked = bChecked;
            // und den Eventhandler
            Chk.Click += new RoutedEventHandler(Chk_OptionClick);

            // den Panel zuweisen
            spOptions.Children.Add(Chk);
        }

        /// <summary>
        /// Radio buttons are indented 30 pixels under the combined checkbox; since they share
        /// spOptions as parent, WPF treats them as one group.
        /// </summary>
        void AddRBOption(bool bChecked, bool bEnabled, string Text, string name)
        {
            MibelixRadioButton Chk = new MibelixRadioButton();

            Chk.Content = Text;
            Chk.Name = name;
            Chk.Margin = new Thickness(30, 2, 0, 0);
            Chk.IsChecked = bChecked;
            Chk.IsEnabled = bEnabled;
            // und den Eventhandler
            Chk.Click += new RoutedEventHandler(Rb_OptionClick);

            // den Panel zuweisen
            spOptions.Children.Add(Chk);
        }

        void AddVWZZeilen(bool bEnabled)
        {
            // Taken before the label is added, so it points at the label, and CBOIndex + 1 at the
            // combo box.
            CBOIndex = spOptions.Children.Count;

            MibelixLabel lbl = new MibelixLabel();
            lbl.Content = "Anzahl Zeilen bei mehrzeiliger Ansicht";
            lbl.Margin = new Thickness(52,2, 0,0);
            lbl.IsEnabled = bEnabled;

            spOptions.Children.Add(lbl);

            MibelixComboBox cbo = new MibelixComboBox();
            // The negative top margin pulls the combo box up onto the label's line, 215 pixels
            // from the left.
            cbo.Margin = new Thickness(215, -22, 0, 0);
            cbo.Width = 100;
            cbo.Height = 22;
            cbo.Items.Add(AddCBI("(dynamisch)"));
            cbo.Items.Add(AddCBI("2 Zeilen"));
            cbo.Items.Add(AddCBI("3 Zeilen"));
            cbo.Items.Add(AddCBI("4 Zeilen"));
            cbo.Items.Add(AddCBI("5 Zeilen"));
            cbo.IsEnabled = bEnabled;

            int ix = Procs.MibelixProcs.StringToInt(BralaLia.Setting.UmsZeilen); 

            // Maps the stored line count to a combo entry: "0" gives index 0 (dynamisch), and "2"
            // to "5" give 1 to 4; btnOK_Click applies the inverse.
            int sel = (ix == 0 ? 0 : ix -1); // Index

            cbo.SelectedIndex = sel;
            spOptions.Children.Add(cbo);
        }

        ComboBoxItem AddCBI(string Text)
        {
            ComboBoxItem ci = new ComboBoxItem();
            ci.Content = Text;
            return ci;
        }

        /// <summary>
        /// Shows or hides the matching preview column as soon as a print checkbox is clicked and
        /// lets clsExpandableOptions redistribute widths; marking the change makes OK recompute the
        /// print widths.
        /// </summary>
        void chkDruckOnClick(System.Object sender, System.EventArgs e)
        {
                CheckBox CurrCb = sender as CheckBox;                
                bDruckWidthChanged = true;
                foreach (DataGridTextColumn dgc in grd.Columns)
                {
                    if (CurrCb.Content == dgc.Header)
                    {
                        dgc.Visibility = CurrCb.IsChecked.Value ? Visibility.Visible : Visibility.Collapsed;
                        clsExpandableOptions.ResizeColumns(grd, CurrCb.Name, CurrCb.IsChecked.Value);
                        break;
                    }
                }
     }



        /// <summary>
        /// Only the combined detail checkbox needs an immediate reaction; the other option
        /// checkboxes are read when OK is pressed.
        /// </summary>
        void Chk_OptionClick(System.Object sender, RoutedEventArgs e)
        {
            MibelixCheckBox CurrCb = sender as MibelixCheckBox;
            bool chk = false;
            if (CurrCb != null)
            {
                // wird die Detailanzeige in der Liste gewählt
                if (CurrCb.Name == "umsdetailhaupt")
                {

                    chk = (bool)CurrCb.IsChecked;
                    for (int i = 0; i < spOptions.Children.Count; i++)
                    {

                        // The type is matched by its full name, so a subclass of
                        // MibelixRadioButton would not be found here.
                        if (spOptions.Children[i].GetType().FullName == "Mibelix.Banco.Controls.MibelixRadioButton")
                        {
                           // The summary button comes before the extended one in spOptions, so it
                           // takes the plain checkbox state, while the extended button also
                           // narrows chk for the line-count controls.
                           spOptions.Children[i].IsEnabled = chk;
                            // ist auch extended ein.
                            MibelixRadioButton Chk = spOptions.Children[i] as MibelixRadioButton;
                            
                         
                            if (Chk.Name == "umsdetailextended")
                            {
                                // With the combined box checked and extended selected, chk stays
                                // true and the label and combo are enabled; with summary selected,
                                // chk becomes false and they are disabled.
                                chk = chk && (bool)Chk.IsChecked;
                            }
                        }
                    }

                    spOptions.Children[CBOIndex].IsEnabled = chk;
                    spOptions.Children[CBOIndex + 1].IsEnabled = chk; 
                }
            }
        }

        void Rb_OptionClick(System.Object sender, RoutedEventArgs e)
        {
            MibelixRadioButton CurrCb = sender as MibelixRadioButton;
            if (CurrCb != null)
            {
                // Selecting the extended mode enables the label and combo box, and selecting the
                // summary disables them.
                bool chk = CurrCb.Name != "umsdetail";


                spOptions.Children[CBOIndex].IsEnabled = chk;
                spOptions.Children[CBOIndex + 1].IsEnabled = chk;
            }
        }

        /// <summary>
        /// Reverses SetChkName so a checkbox name can be compared with GridColumn.Name.
        /// </summary>
        string GetChkName(string sName)
        {
            sName = sName.Replace("XXX", " ");
            sName = sName.Replace("YYY", ".");
            sName = sName.Replace("ZZZ", "-");
            return sName;
        }

        string SetChkName(string sName)
        {
            sName = sName.Replace(" ", "XXX");
            sName = sName.Replace(".", "YYY");
            sName = sName.Replace("-", "ZZZ");
            return sName;
        }

        void Collapse()
        {
            sc.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
            DoubleAnimation heightAnimation = new DoubleAnimation(
                bdDrop.ActualHeight, 0,
                new Duration(TimeSpan.FromSeconds(0.25)), FillBehavior.Stop);

            // The border is hidden on completion because FillBehavior.Stop would otherwise restore
            // its height once the animation ends.
            heightAnimation.Completed += (s, ev) => { bdDrop.Visibility = Visibility.Hidden; };
            
            bdDrop.BeginAnimation(Border.HeightProperty, heightAnimation);
        }

        

        /// <summary>
        /// Writes everything back in order: visibility bits, then print widths if any changed, then
        /// options; only afterwards does it set OK, collapse and raise BtnOkClicked.
        /// </summary>
        void btnOK_Click(System.EventArgs e)
        {
            // Spaltenbreite der Druckversion setzen
            // die Druckspalten in der Datagrid-Entsprechung zeigen die Spaltenbreite an

            foreach (MibelixCheckBox Chk in spColumns.Children)
            {
                // Columns are matched by decoded checkbox name; columns without a visibility
                // checkbox keep their Flag unchanged.
                foreach (GridColumn gc in mSpalte)
                {
                    if (gc.Name == GetChkName(Chk.Name))
                    {
                        if ((bool)Chk.IsChecked)
                        {
                            // Only bit 1 is touched; for example, Flag 3 unchecked becomes 3 ^ 1 =
                            // 2, keeping the lock bit.
                            if ((gc.Flag & 1) != 1)
                                // Flag 1 ist Sichtbarkeit
                                gc.Flag |= 1;
                        }
                        else
                        {
                            if ((gc.Flag & 1) == 1)
                            {
                                gc.Flag = gc.Flag ^ 1;
                            }
                        }
                        break;
                    }
                }
            }

            // normales DataGrid ist ein DataGridBase
            int Cnt = 0;
            int wdt = 0;
            // Without a print checkbox click or a preview width change, the stored DruckWidth
            // values stay as they were.
            if (bDruckWidthChanged)
            {
                foreach (MibelixCheckBox Chk in spDruck.Children)
                {
                    foreach (GridColumn gc in mSpalte)
                    {
                        if (gc.Name == GetChkName(Chk.Name))
                        {
                            if ((bool)Chk.IsChecked)
                            {
                                // Checked columns take their width from the preview grid and add
                                // it to the total; unchecked columns get 0.
                                gc.DruckWidth = clsExpandableOptions.GetDruckWidth(gc.Name, grd);

                                Cnt += 1;
                                wdt += gc.DruckWidth;
                            }
                            else
                                gc.DruckWidth = 0;
                            break;
                        }
                    }
                }
                // Three printed columns of 30 sum to 90, so the widths go through
                // DruckWidthsAnpassen; when nothing is printed, no adjustment runs.
                if (Cnt > 0)
                {
                    if (wdt != 100)
                        //alle Spaltenbreiten auf 100% bringen
                        clsExpandableOptions.DruckWidthsAnpassen(wdt, Cnt, mSpalte);
                }
            }
            // Children are told apart by full type name; the label matches none of the branches
            // and is skipped.
            for (int i = 0; i < spOptions.Children.Count; i++)
            {

                if (spOptions.Children[i].GetType().FullName == "Mibelix.Banco.Controls.MibelixCheckBox")
                {
                    MibelixCheckBox chk = spOptions.Children[i] as MibelixCheckBox;
                    switch (chk.Name)
                    {
                        case "mehrzeilig":
                            BralaLia.Flag.UmsMehrzeilig = chk.IsChecked.Value;
                            break;
                        case "regel":
                            BralaLia.Flag.UmsRegelAssAuto = chk.IsChecked.Value;
                            break;
                        case "tooltip":
                            BralaLia.Flag.UmsTooltip = chk.IsChecked.Value;
                            break;
                        case "vwzkurz":
                            BralaLia.Flag.UmsVwzKurz = chk.IsChecked.Value;
                            break;
                        case "namekurz":
                            BralaLia.Flag.UmsNameKurz = chk.IsChecked.Value;
                            break;
                        case "umschronologisch":
                            BralaLia.Flag.UmsDruckChronologisch = chk.IsChecked.Value;
                            break;
                        case "umsdetailpopup":
                            BralaLia.Flag.UmsShowDetailsPopup = chk.IsChecked.Value;
                            break;
                        case "umscolor":
                            BralaLia.Flag.UmsReadColor = chk.IsChecked.Value;
                            break;
                        case "umsfilter":
                            BralaLia.Flag.UmsDoFilter = chk.IsChecked.Value;
                            break;
                        case "umskat":
                            BralaLia.Flag.UmsKatNurEinAusZeigen = chk.IsChecked.Value;
                            break;
                        case "umskatopen":
                            BralaLia.Flag.UmsKatAufklappen = chk.IsChecked.Value;
                            break;
                        case "umssortkonto":
                            BralaLia.Flag.UmsSortKonto = chk.IsChecked.Value;
                            break;
                        case "umsnotizcomplete":
                            BralaLia.Flag.UmsNotizComplete = chk.IsChecked.Value;
                            break;
                        

                        case "umsautoresize":
                            BralaLia.Flag.UmsAutoResize = chk.IsChecked.Value;
                            break;
                        case "umsdetailhaupt":
                            // The combined checkbox has no flag of its own; its state reaches the
                            // flags through the IsEnabled of the radio buttons below it.
                            break;
                    }
                }
                else if (spOptions.Children[i].GetType().FullName == "Mibelix.Banco.Controls.MibelixRadioButton")
                {

                    MibelixRadioButton rs = spOptions.Children[i] as MibelixRadioButton;

                    switch (rs.Name)
                    {
                        case "umsdetail":
                            // A mode is stored only when its button is both checked and enabled,
                            // so clearing the combined checkbox turns off both detail modes.
                            BralaLia.Flag.UmsShowDetailsInGrid = rs.IsChecked.Value ? rs.IsEnabled : false;
                            break;
                        case "umsdetailextended":
                            BralaLia.Flag.UmsShowDetailsExtended = rs.IsChecked.Value ? rs.IsEnabled : false;
                            break;
                    }

                }
                else if (spOptions.Children[i].GetType().FullName == "Mibelix.Banco.Controls.MibelixComboBox")
                {

                    MibelixComboBox cbo = spOptions.Children[i] as MibelixComboBox;

                    // Inverse of the mapping in AddVWZZeilen: index 0 stores "0", and indexes 1 to
                    // 4 store "2" to "5".
                    switch (cbo.SelectedIndex)
                    {
                        case 0:
                            BralaLia.Setting.UmsZeilen = "0";
                            break;
                        case 1:
                            BralaLia.Setting.UmsZeilen = "2";
                            break;
                        case 2:
                            BralaLia.Setting.UmsZeilen = "3";
                            break;
                        case 3:
                            BralaLia.Setting.UmsZeilen = "4";
                            break;
                        case 4:
                            BralaLia.Setting.UmsZeilen = "5";
                            break;                       
                    }
                }
            }
            mOK = true;

            // zuklappen
            Collapse();

            EventHandler handler = this.BtnOkClicked;
            if (handler != null)
            {                
                // On the OK button path this receives EventArgs.Empty.
                handler(this, e);
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Collapse();
        }

        /// <summary>
        /// A press on the control toggles the panel; the result of Expand is ignored here, unlike
        /// in ExpandOptions.
        /// </summary>
        private void UserControl_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // zurücksetzen, wird evtl. nach OK gesetzt
            mOK = false;
            if (bdDrop.Visibility == System.Windows.Visibility.Visible)
                Collapse();
            else
                Expand();
        }

        private void bdDrop_MouseLeave(object sender, MouseEventArgs e)
        {
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
           
        }

        private void ColumnWidthPropertyChanged(object sender, EventArgs e)
        {
            // check actual width change
            bDruckWidthChanged = true;
        }

        private void grd_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The ActualWidth descriptor lets preview columns report width changes, such as a user
            // dragging a column edge, which marks the print widths for recalculation.
            PropertyDescriptor pd = DependencyPropertyDescriptor.FromProperty(DataGridColumn.ActualWidthProperty, typeof(DataGridColumn));
            bool bChangedBefore = bDruckWidthChanged;
            foreach (DataGridColumn col in grd.Columns)
            {
                // Hook up to the Width Changes
                pd.AddValueChanged(col, this.ColumnWidthPropertyChanged);
            }
            // The width-change hooks are added again on every press, and the flag is restored
            // afterwards to its value before registration.
            bDruckWidthChanged = bChangedBefore;
        }

        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
            if(System.Windows.MessageBox.Show("Möchten Sie wirklich die Spaltendefinitionen für diese Tabelle zurücksetzen?",
                    "Spaltendefinitionen zurücksetzen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                // Without a grid key, confirming does nothing and the panel stays open.
                if(!(String.IsNullOrEmpty(mKey)))
                {
                    GridTable gt = Global.LoadGrid(mKey);
                    // it is important to overwrite with default.! -> HEADER
                    GridTable gtDef = Global.LoadColumnsFromDefault(mKey);

                    // The stored and default tables are kept as text so the subscriber can read
                    // both through GetGridTablesAsString.
                    mgtOld = Global.GetGridTableAsText(gt);

                    
                    mgt =  Global.GetGridTableAsText(gtDef);

                    // _gridCols mussen überschrieben werden, die geändert werden sollen
                    mSpalte = gtDef.Columns;

                    // es muss OK signalisiert werden und an den mainhandler überwiesen
                    mOK = true;
                    // ResetKey lets the BtnOkClicked subscriber tell a reset from a normal OK; the
                    // BralaLia options are left untouched.
                    mReset = true;

                    // zuklappen
                    Collapse();

                    EventHandler handler = this.BtnOkClicked;
                    if (handler != null)
                    {
                        // Unlike OK, this path passes the routed click arguments on.
                        handler(this, (EventArgs)e);
                    }
                }
            }
        }

        private void bdDrop_Loaded(object sender, RoutedEventArgs e)
        {
            sc.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
        }

        private void tcOptions_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Reset tab selected? => disable OK button
            if (tcOptions.SelectedItem == tiReset)
                btnOK.IsEnabled = false;
            else
                btnOK.IsEnabled = true;
        }

        private void UserControl_KeyUp(object sender, KeyEventArgs e)
        {
            // Escape on key-up goes through the close handler, which only collapses the panel and
            // leaves OK unchanged.
            if (e.Key == Key.Escape)
                btnClose_Click(null, null);
        }

        private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Escape is marked handled on key-down so it goes no further along the routed key
            // event, and the panel collapses here as well.
            if(e.Key == Key.Escape)
            {
                Collapse();
                e.Handled = true;
            }
        }
    }
}
