/*
 * Hosts a sequence of pages in a tab control and moves between them with Back, Forward, Close and
 * Finish buttons, whose visibility and captions depend on the Modus dependency property. Pages are
 * kept in lstPages in step with tab.Items, so index i in the list and index i in the tabs refer to
 * the same page; adding, removing, showing and navigating all rely on that alignment. iPage holds
 * the current index and is moved by the button handlers, by ShowPage and by tab_SelectionChanged.
 * While a button handler changes the selection, bFromButton makes the selection handler leave
 * iPage alone. Colors are read from the user's serialized settings into a clsCustomGrid that also
 * serves as DataContext and can be applied to any DataGrid. Each button is turned into a plain
 * EventHandler event, so the hosting code decides what Back, Forward, Close and Finish finally do.
 */
using Mibelix.Banco.Controls;
using Mibelix.Banco.Option;
using Mibelix.Banco.Serialize;
using Mibelix.Banco.Grids;

using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Imaging;
using System.Net;
using System.IO;
using System.Drawing.Imaging;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;

namespace Mibelix.Banco.Wizard
{
    public partial class MibelixWizard : UserControl, INotifyPropertyChanged
    {
        
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Raises PropertyChanged with the given name when at least one listener is attached; the null
    /// check avoids invoking an empty delegate.
    /// </summary>
    protected void OnPropertyChanged(string propertyName)
    {
        if (this.PropertyChanged != null)
        {
            this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    #region properties und events

    /// <summary>
    /// Backed by ModusProperty, so setting it from code, XAML or a binding runs
    /// OnModusChangedEvent, which rearranges the buttons.
    /// </summary>
    public eModus Modus
    {
        get { return (eModus)GetValue(MibelixWizard.ModusProperty); }
        set
        { SetValue(MibelixWizard.ModusProperty, value); }
    }

    /// <summary>
    /// Storage for Rotate; the RotateProperty callback writes here. Setting Rotate directly does
    /// not change RotateProperty. When true, Forward on the last page wraps to the first page
    /// instead of finishing.
    /// </summary>
    public bool bRotate;
    public bool Rotate
    {
        get
        {
            return bRotate;
        }
        set { bRotate = value; }
    }

    /// <summary>
    /// Changes only the caption; the next Back or Forward step overwrites it from the tab's Uid or
    /// from the mode rules.
    /// </summary>
    public void SetNextText(string sNext)
    {
        this.btnForward.Content = sNext;
    }

    /// <summary>
    /// Lets handlers for the bubbling routed SelectedEvent be attached as an ordinary CLR event.
    /// </summary>
    public event RoutedEventHandler Selected
    {
        add { base.AddHandler(MibelixWizard.SelectedEvent, value); }
        remove { base.RemoveHandler(MibelixWizard.SelectedEvent, value); }
    }
    /// <summary>
    /// Back subscribers run after iPage has moved but before the tab selection and captions are
    /// updated.
    /// </summary>
    public event EventHandler BtnBackClicked;
    public event EventHandler BtnForwardClicked;
    public event EventHandler BtnCloseClicked;
    public event EventHandler BtnFinishClicked;

    #endregion properties und events

    
    /// <summary>
    /// Read from the static Global.Owner, so every wizard instance reports the same window.
    /// </summary>
    public Window Owner
    {
        get
        {
            return Mibelix.Banco.Wizard.Global.Owner;
        }
    }

    /// <summary>
    /// True while Back or Forward sets tab.SelectedIndex; tab_SelectionChanged then returns at
    /// once, so the iPage computed by the button handler is kept.
    /// </summary>
    private bool bFromButton = false;
    /// <summary>
    /// Current index into both lstPages and tab.Items.
    /// </summary>
    private int iPage = 0;
    /// <summary>
    /// Replaced by a fresh instance in SetColors during construction.
    /// </summary>
    private clsCustomGrid grdCustom = new clsCustomGrid();
    private List<MibelixWizardPage> lstPages;

    public MibelixWizard()
    {
        try
        {
            // Must run first, because the following steps touch tab, imgBack, gdBack and the
            // buttons defined in XAML.
            InitializeComponent();          //Fenster initialisieren

            SetColors();
            this.Background = grdCustom.Hintergrund;
            this.Foreground = grdCustom.TextFarbe;
            this.tab.Background = grdCustom.Hintergrund;
            this.tab.Foreground = grdCustom.TextFarbe;

            // The ModusProperty callback only fires when the value changes from its default
            // Wizard, so the initial button layout has to be applied here by hand.
            OnModusChanged();

            
            // Any exception from reading the setting or building the image is swallowed, so the
            // wizard still opens without a background picture; gdBack only gets its grey
            // background when the image loaded.
            try
            {
                BitmapImage src = new BitmapImage(new Uri(BralaLia.GetSetting(BralaLia.mibelixSettings.BeraterBackImage), UriKind.Absolute));
                this.imgBack.Source = src;
                this.gdBack.Background = new SolidColorBrush(Color.FromArgb(255,124,124,124));
            }
            catch
            {
            }
            
            // Created after the colors and buttons are set up; if an earlier step throws, the
            // catch below is reached with lstPages still unset.
            lstPages = new List<MibelixWizardPage>();
            
            this.btnBack.Click += new RoutedEventHandler(OnbtnBackClicked);
            this.btnForward.Click += new RoutedEventHandler(OnbtnForwardClicked);
            this.btnClose.Click += new RoutedEventHandler(this.OnBtnCloseClicked);
            this.btnFinish.Click += new RoutedEventHandler(this.OnBtnFinishClicked);

            // Dummypage entf.
            this.tab.Items.RemoveAt(0);
            // Lets XAML bindings read the colors and font settings from grdCustom.
            this.DataContext = this.grdCustom;

        }

        catch (Exception err)
        {
            // The exception is shown instead of thrown, so the control is still created with
            // whatever steps completed before the failure.
            MessageBox.Show("Ein Fehler ist aufgetreten: " + System.Environment.NewLine + err.Message, "Wizard initialise");
        }
    }



    /// <summary>
    /// Builds a new clsCustomGrid from the serializer: table colors from Colors.Tabellen,
    /// background from the Nichtzugeordnet entry of Colors.Farben, grid lines, tooltip flag and
    /// font size from the current user's options. It stores the result in grdCustom and also
    /// returns it.
    /// </summary>
    private clsCustomGrid SetColors()
    {
        grdCustom = new clsCustomGrid();
        MibelixSerializer s = BralaLia.Serializer;
        grdCustom.Tabellenkopf = s.Colors.Tabellen.GetColor(Mibelix.Banco.Serialize.GridColors.eGridColors.Tabellenkopf);
        grdCustom.Tabellenkopflinie = s.Colors.Tabellen.GetColor(Mibelix.Banco.Serialize.GridColors.eGridColors.Tabellenkopflinie);
        grdCustom.TabellenkopfMarkiert = s.Colors.Tabellen.GetColor(Mibelix.Banco.Serialize.GridColors.eGridColors.TabellenkopfMarkiert);
        grdCustom.TextFarbe = s.Colors.Tabellen.GetColor(Mibelix.Banco.Serialize.GridColors.eGridColors.TextFarbe);
        grdCustom.ZeileGerade = s.Colors.Tabellen.GetColor(Mibelix.Banco.Serialize.GridColors.eGridColors.ZeileGerade);
        grdCustom.Details = s.Colors.Tabellen.GetColor(Mibelix.Banco.Serialize.GridColors.eGridColors.Details);
        grdCustom.ZeileUngerade = s.Colors.Tabellen.GetColor(Mibelix.Banco.Serialize.GridColors.eGridColors.ZeileUngerade);
        grdCustom.ZeileMarkiert = s.Colors.Tabellen.GetColor(Mibelix.Banco.Serialize.GridColors.eGridColors.ZeileMarkiert);
        grdCustom.TextFarbeMarkiert = s.Colors.Tabellen.GetColor(Mibelix.Banco.Serialize.GridColors.eGridColors.TextFarbeMarkiert);
        grdCustom.Hintergrund = s.Colors.Farben.GetColor(BanCoColors.eColors.Nichtzugeordnet);
        grdCustom.TabellenHorizontalLinie = s.Colors.Tabellen.GetColor(Mibelix.Banco.Serialize.GridColors.eGridColors.TabellenHorizontalLinie);
        grdCustom.TabellenVertikalLinie = s.Colors.Tabellen.GetColor(Mibelix.Banco.Serialize.GridColors.eGridColors.TabellenVertikalLinie);
        // The stored number is cast directly, so it has to use the same numbering as
        // DataGridGridLinesVisibility.
        grdCustom.GridLines = (DataGridGridLinesVisibility)s.CurUser.Option.Setting.GridLines;
        grdCustom.ShowToolTip = s.CurUser.Option.Flag.UmsTooltip;
        grdCustom.FontSize = s.CurUser.Option.Setting.GridFontSize;
        return grdCustom;
    }

    /// <summary>
    /// Returns the same instance used as DataContext.
    /// </summary>
    public clsCustomGrid GridColors
    {
        get { return grdCustom; }
    }

    /// <summary>
    /// Copies colors, font size and grid-line settings onto the given DataGrid and gives its column
    /// headers a Style built by DataGridHeaderStyle; each call creates a new Style.
    /// </summary>
    public void SetGridColors(DataGrid grd)
    {
        grd.Background = grdCustom.Hintergrund;
        grd.AlternatingRowBackground = grdCustom.ZeileGerade;
        grd.RowBackground = grdCustom.ZeileUngerade;
        grd.Foreground = grdCustom.TextFarbe;
        grd.FontSize = grdCustom.FontSize;
        grd.GridLinesVisibility = grdCustom.GridLines;
        grd.HorizontalGridLinesBrush = grdCustom.TabellenHorizontalLinie;
        grd.VerticalGridLinesBrush = grdCustom.TabellenVertikalLinie;
        grd.ColumnHeaderStyle = DataGridHeaderStyle(grd);
    }

    /// <summary>
    /// Same as the one-argument overload, except that when AlternateRow is false the grid keeps its
    /// own Background, RowBackground and AlternatingRowBackground.
    /// </summary>
    public void SetGridColors(DataGrid grd, bool AlternateRow)
    {
        if (AlternateRow)
        {
            grd.Background = grdCustom.Hintergrund;
            grd.AlternatingRowBackground = grdCustom.ZeileGerade;
            grd.RowBackground = grdCustom.ZeileUngerade;
        }
        grd.Foreground = grdCustom.TextFarbe;
        grd.FontSize = grdCustom.FontSize;
        grd.GridLinesVisibility = grdCustom.GridLines;
        grd.HorizontalGridLinesBrush = grdCustom.TabellenHorizontalLinie;
        grd.VerticalGridLinesBrush = grdCustom.TabellenVertikalLinie;
        grd.ColumnHeaderStyle = DataGridHeaderStyle(grd);
    }

    /// <summary>
    /// Write-only. Reads the URI through WebClient, decodes it with System.Drawing, re-encodes it
    /// as BMP into memory and hands those bytes to a BitmapImage. Exceptions from reading or
    /// decoding reach the caller.
    /// </summary>
    public Uri BackImage
    {
        set
        {
            WebClient wc = new WebClient();
            Stream str = wc.OpenRead(value);
            System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(str);
            using (System.IO.MemoryStream memory = new MemoryStream())
            {
                bmp.Save(memory, System.Drawing.Imaging.ImageFormat.Bmp);
                var image = new BitmapImage();
                image.BeginInit();
                // ToArray copies the bytes into a second stream that is not disposed here, so the
                // BitmapImage can still read it after memory is disposed at the end of the using
                // block.
                image.StreamSource = new MemoryStream(memory.ToArray());
                image.EndInit();
                imgBack.Source = image;
            }
        }
    }

    /// <summary>
    /// Creates a DataGridColumnHeader style based on the "GridColumnHeaderStyle" resource when the
    /// grid can find it; TryFindResource yields null otherwise, and a null BasedOn means no base
    /// style. The Button.*Property fields are the shared Control properties, so the setters apply
    /// to column headers.
    /// </summary>
    private Style DataGridHeaderStyle(DataGrid grd)
    {
        Style style = new Style();
        style.TargetType = typeof(DataGridColumnHeader);
        style.BasedOn = grd.TryFindResource("GridColumnHeaderStyle") as Style;
        style.Setters.Add(new Setter(Button.BackgroundProperty, grdCustom.Tabellenkopf));
        style.Setters.Add(new Setter(Button.BorderBrushProperty, grdCustom.Tabellenkopflinie));
        style.Setters.Add(new Setter(Button.ForegroundProperty, grdCustom.TextFarbe));

        // While the mouse is over a header its background switches to TabellenkopfMarkiert and
        // returns to Tabellenkopf afterwards.
        Trigger trigger = new Trigger
        {
            Property = DataGridColumnHeader.IsMouseOverProperty,
            Value = true
        };
        trigger.Setters.Add(new Setter(Button.BackgroundProperty, grdCustom.TabellenkopfMarkiert));
        style.Triggers.Add(trigger);
        return style;
    }

    /// <summary>
    /// Falls back in order: RowMinHeight, then RowMinHeightAuto when that is 0, then 25. Example: 0
    /// and 22 give 22; 0 and 0 give 25. A null serializer returns 25, and an exception returns
    /// whatever value was held at that moment.
    /// </summary>
    public double RowHeight()
    {
        double Hoehe = 25;
        try
        {
            MibelixSerializer s = BralaLia.Serializer;
            if (s == null) return Hoehe;
            Hoehe = s.CurUser.Option.Setting.RowMinHeight;
            if (Hoehe == 0) Hoehe = s.CurUser.Option.Setting.RowMinHeightAuto;
            if (Hoehe == 0) Hoehe = 25;
        }
        catch
        { }
        return Hoehe;
    }

    #region EventHandler

    // ModusChangedEvent
    private static void OnModusChangedEvent(object obj, DependencyPropertyChangedEventArgs e)
    {
        // Static ModusProperty callback; forwards to the instance so the buttons follow the new
        // mode.
        MibelixWizard MibelixWiz = obj as MibelixWizard;
        MibelixWiz.OnModusChanged();
    }

    /// <summary>
    /// Default Wizard; the callback runs only on real changes.
    /// </summary>
    public static readonly DependencyProperty ModusProperty =
        DependencyProperty.Register("Modus", typeof(eModus), typeof(MibelixWizard),
        new PropertyMetadata(eModus.Wizard, OnModusChangedEvent));  //Event definieren

    /// <summary>
    /// Each branch sets only some buttons; anything a branch does not name keeps what XAML or an
    /// earlier mode gave it. Example: going from DatenPruefen to Wizard leaves btnClose visible
    /// with the caption "Weiter".
    /// </summary>
    private void OnModusChanged()
    {
        // In Option mode Forward does not navigate; OnBtnForwardClick validates all pages and
        // raises BtnForwardClicked when they all pass.
        if (Modus == eModus.Option)
        {
            btnBack.Visibility = System.Windows.Visibility.Hidden;
            btnForward.Visibility = System.Windows.Visibility.Visible;
            btnForward.Content = "OK";
        }
        else if (Modus == eModus.DatenPruefen)
        {
            btnBack.Visibility = System.Windows.Visibility.Hidden;
            btnForward.Visibility = System.Windows.Visibility.Hidden;
            btnClose.Visibility = System.Windows.Visibility.Visible;
            btnClose.Content = "Weiter";
        }
        else if (Modus == eModus.Budget)
        {
            btnBack.Visibility = System.Windows.Visibility.Hidden;
            btnForward.Visibility = System.Windows.Visibility.Visible;
            btnForward.Content = "Übernehmen";

        }
        else if (Modus == eModus.Reminder)
        {
            btnBack.Visibility = System.Windows.Visibility.Hidden;
            btnForward.Visibility = System.Windows.Visibility.Hidden;
           btnClose.Content = "Schließen";

        }
        else if (Modus == eModus.Freischaltung || Modus == eModus.Freigeschaltet || Modus == eModus.Basis)
        {
            // The right margin of 465 moves Back to the left within the button row in these three
            // modes.
            btnBack.Margin = new Thickness(0, 0, 465, 10);
            btnBack.Visibility = System.Windows.Visibility.Visible;
            btnForward.Visibility = System.Windows.Visibility.Visible;
            this.btnClose.Content = "Abbrechen";
        }
        else if (Modus == eModus.Chip)
        {
            btnBack.Visibility = System.Windows.Visibility.Visible;
            btnForward.Visibility = System.Windows.Visibility.Visible;
            this.btnClose.Content = "Schließen";
        }
        else
        {
            btnBack.Visibility = System.Windows.Visibility.Visible;
            this.btnForward.Visibility = System.Windows.Visibility.Visible;
            this.btnForward.Content = "Weiter >>";
        }
    }

    #endregion EventHandler



    // RotateChangedEvent
    private static void OnRotateChangedEvent(object obj, DependencyPropertyChangedEventArgs e)
    {
        // Copies the new value into the CLR property, which is what OnBtnForwardClick reads.
        MibelixWizard MibelixWiz = obj as MibelixWizard;
        MibelixWiz.Rotate = (bool)e.NewValue;
    }

    public static readonly DependencyProperty RotateProperty =
        DependencyProperty.Register("Rotate", typeof(bool), typeof(MibelixWizard),
        new PropertyMetadata(false, OnRotateChangedEvent));  //Event definieren

    private void OnRotateChanged()
    {
    }

    // SelectedEvent
    public static readonly RoutedEvent SelectedEvent =   // das  Event
        EventManager.RegisterRoutedEvent(
        "Selected",                         // name of the CLR event 
        RoutingStrategy.Bubble,             // add bubbling strategy 
        typeof(RoutedEventHandler),         // type of the CLR event-handler 
        typeof(MibelixWizard));                  // type of the control the event is declared

    private void OnbtnBackClicked(object sender, EventArgs e)
    {
        // Provisional value from the index before the move; OnBtnBackClick sets Back again after
        // it has found the new page.
        btnBack.IsEnabled = iPage > 0;
        OnBtnBackClick(EventArgs.Empty);
        // After a step back there is always a page ahead, so Forward is re-enabled.
        btnForward.IsEnabled = true;
    }

    /// <summary>
    /// Walks iPage downward until a tab that is both Visible and enabled is found. Example: iPage
    /// 3, tab 2 collapsed, tab 1 visible and enabled gives iPage 1. If index 0 is reached without
    /// such a tab, it stays at 0 and Back is disabled. It then raises BtnBackClicked, sets captions
    /// for the mode, selects the tab and disables every later tab.
    /// </summary>
    protected virtual void OnBtnBackClick(EventArgs e)
    {
        bFromButton = true;

        bool blnGefunden = true;
        var item1 = new TabItem();
        while (blnGefunden)
        {
            iPage--;
            item1 = (TabItem)this.tab.Items[iPage];
            if (item1.Visibility == Visibility.Visible && item1.IsEnabled)
            {
                blnGefunden = false;
                btnBack.IsEnabled = true;
                break;
            }
            else if (iPage == 0)
            {
                blnGefunden = false;
                iPage = 0;
                btnBack.IsEnabled = false;
            }
        }

        EventHandler handler = this.BtnBackClicked;

        // Event will be null if there are no subscribers
        if (handler != null)
        {
            // Use the () operator to raise the event.
            handler(this, e);
        }
        // page supplies the Title check, while captions come from item1, the tab found by the loop
        // above.
        MibelixWizardPage page = lstPages[iPage];

        if (Modus == eModus.Freischaltung)
        {
             // The page titled "Version" offers Finish as a second choice with its own caption and
             // focus; other pages hide Finish.
             if (page.Title == "Version")
            {
                btnForward.Content = "Freischalten";
                btnFinish.Content = "Kostenlos testen";
                btnFinish.Visibility = Visibility.Visible;
                btnFinish.Focus();
            }
             else
             {
                 // Uid holds the Forward caption given by AddPage's NextName or ChangeNextName; an
                 // empty Uid means "Weiter >>".
                 btnForward.Content = item1.Uid == "" ? "Weiter >>" : item1.Uid;
                 btnFinish.Visibility = System.Windows.Visibility.Hidden;
             }
        }
        else if (Modus == eModus.Freigeschaltet)
        {
             btnForward.Content = item1.Uid == "" ? "Weiter >>" : item1.Uid;
             btnFinish.Visibility = System.Windows.Visibility.Hidden;
       }
        else if (Modus == eModus.Basis)
        {
            if (page.Title == "Version")
            {
                btnForward.Content = "Freischalten";
                btnFinish.Content = "Nutzen";
                btnFinish.Visibility = Visibility.Visible;
                btnFinish.Focus();
            }
            else
            {
                btnForward.Content = item1.Uid == "" ? "Weiter >>" : item1.Uid;
                btnFinish.Visibility = System.Windows.Visibility.Hidden;
            }
        }
        else
        { 
            this.btnForward.Content = item1.Uid == "" ? "Weiter >>" : item1.Uid;
            // Stepping back restores "Abbrechen", which Forward sets to "Schließen" on the last
            // tab; Chip keeps its own caption.
            if (Modus != eModus.Chip) this.btnClose.Content = "Abbrechen";
       }
       
       // Changed while bFromButton is still true, so tab_SelectionChanged ignores this change.
       this.tab.SelectedIndex = iPage;
        
       // Later tabs become unreachable by clicking their headers; Forward re-enables each tab it
       // lands on.
       DisableAllTabsAfterCurrentPage();
       if (iPage < 1) btnBack.IsEnabled = false;
       bFromButton = false;
    }

    private void OnbtnForwardClicked(object sender, EventArgs e)
    {
        OnBtnForwardClick(EventArgs.Empty);
    }

    /// <summary>
    /// In Option mode only validates and raises the event. Otherwise it validates the current page
    /// and stays on failure. On the last page without Rotate it runs the Finish path instead.
    /// Otherwise it moves to the next visible tab, wrapping to 0 with Rotate, then calls OnLoad on
    /// that page, sets captions and raises BtnForwardClicked.
    /// </summary>
    protected virtual void OnBtnForwardClick(EventArgs e)
    {
        EventHandler handler = this.BtnForwardClicked;
        if (Modus == eModus.Option)
        {
            if (!CheckPlausi()) return;
            // Event will be null if there are no subscribers 
            if (handler != null)
            {
                // Use the () operator to raise the event.
               handler(this, e);
            } 
         }
        else
        {
            bFromButton = true;
            // iPage is -1 after the tab selection was cleared (tab_SelectionChanged stores
            // SelectedIndex before its check), so it is clamped to the first page.
            if (iPage < 0) iPage = 0;
            MibelixWizardPage page = lstPages[iPage];
            var selectedItem = new TabItem();

            if (!page.Plausi()) { bFromButton = false; return; }
            // Example with four pages: at iPage 3 and Rotate false, Finish runs and nothing moves;
            // with Rotate true, iPage becomes 0 and Back is disabled.
            if (Rotate == false && !(iPage < lstPages.Count() - 1))
            {
                bFromButton = false;
                OnBtnFinishClicked(this, e);
                return;
            }
            if (iPage == lstPages.Count() - 1)
            {
                iPage = 0;
                btnBack.IsEnabled = false;
            }
            else
            {
                // Unlike Back, only Visibility is checked, because the tab reached is enabled
                // below. If the last index is reached without finding a visible tab, the search
                // wraps to 0. The bound uses lstPages.Count while indexing tab.Items, which relies
                // on both having the same length.
                bool blnGefunden = true;
                while (blnGefunden)
                {
                    iPage++;
                    selectedItem = (TabItem)tab.Items[iPage];
                    if (selectedItem.Visibility == Visibility.Visible )
                    {
                        blnGefunden = false;
                        btnBack.IsEnabled = true;
                        break;
                    }
                    else if (iPage == lstPages.Count - 1)
                    {
                        blnGefunden = false;
                        iPage = 0;
                        btnBack.IsEnabled = false;
                    }
                }
            }
            tab.SelectedIndex =  iPage;
            selectedItem = (TabItem)tab.SelectedItem;
            // Needed because AddPage creates later tabs disabled in Wizard mode and Back disables
            // tabs after the current one.
            selectedItem.IsEnabled = true;      //Setze Seite aktiv
            this.bFromButton = false;

            page = lstPages[iPage];
            // Each page is loaded again every time Forward enters it; pages shown through tab
            // headers are not loaded here.
            page.OnLoad();
            page.ShowActivated = true;
            if (Modus == eModus.Freischaltung || Modus == eModus.Freigeschaltet || Modus == eModus.Basis)
            {
                if (Modus == eModus.Freischaltung)
                {
                    if (page.Title == "Version")
                    {
                        btnForward.Content = "Freischalten";
                        btnFinish.Content = "Kostenlos testen";
                        btnFinish.Visibility = Visibility.Visible;
                        btnFinish.Focus();
                    }
                    else if (iPage == lstPages.Count - 1)
                    {
                        // On the final page Forward reads "Fertig" and Back is disabled, so the
                        // next Forward (without Rotate) goes to the Finish path.
                        btnForward.Content = "Fertig";
                        btnFinish.Visibility = Visibility.Hidden;
                        btnBack.IsEnabled = false;
                    }
                    else
                    {
                        btnForward.Content = selectedItem.Uid == "" ? "Weiter >>" : selectedItem.Uid;
                        btnFinish.Visibility = System.Windows.Visibility.Hidden;
                    }
                }
                else if (Modus == eModus.Freigeschaltet)
                {
                    if (iPage == lstPages.Count - 1)
                    {
                        btnForward.Content = "Fertig";
                        btnFinish.Visibility = Visibility.Hidden;
                        btnBack.IsEnabled = false;
                    }
                    else
                    {
                        btnForward.Content = selectedItem.Uid == "" ? "Weiter >>" : selectedItem.Uid;
                        btnFinish.Visibility = System.Windows.Visibility.Hidden;
                    }

                }
                else if (Modus == eModus.Basis)
                {
                    if (page.Title == "Version")
                    {
                        btnForward.Content = "Freischalten";
                        btnFinish.Content = "Nutzen";
                        btnFinish.Visibility = Visibility.Visible;
                        btnFinish.Focus();
                    }
                    else if (iPage == lstPages.Count - 1)
                    {
                        btnForward.Content = "Fertig";
                        btnFinish.Visibility = Visibility.Hidden;
                        btnBack.IsEnabled = false;
                    }
                    else
                    {
                        btnForward.Content = selectedItem.Uid == "" ? "Weiter >>" : selectedItem.Uid;
                        btnFinish.Visibility = System.Windows.Visibility.Hidden;
                    }
                }
            }
            else
            {
                 btnForward.Content = selectedItem.Uid == "" ? "Weiter >>" : selectedItem.Uid;
                 // "Schließen" on the last tab, "Abbrechen" elsewhere; Chip keeps its Close
                 // caption.
                 if (Modus != eModus.Chip) btnClose.Content = iPage == tab.Items.Count - 1 ? "Schließen" : "Abbrechen";
            }


            // Event will be null if there are no subscribers
            if (handler != null)
            {
                // Use the () operator to raise the event.
                handler(this, e);
            }
        }
    }

    private void OnBtnCloseClicked(object sender, EventArgs e)
    {
        OnBtnCloseClick(EventArgs.Empty);
    }

    protected virtual void OnBtnCloseClick(EventArgs e)
    {
        // Close changes no page state; it only notifies subscribers.
        EventHandler handler = this.BtnCloseClicked;
        // Event will be null if there are no subscribers
        if (handler != null)
        {
            // Use the () operator to raise the event.
            handler(this, e);
        }
    }

    private void OnBtnFinishClicked(object sender, EventArgs e)
    {
        OnBtnFinishClick(EventArgs.Empty);
    }

    /// <summary>
    /// Reached by the Finish button, by Forward on the last page and by Return in
    /// UserControl_KeyDown. Only in Freischaltung with Finish visible must the current page pass
    /// Plausi first; otherwise the event is raised directly.
    /// </summary>
    protected virtual void OnBtnFinishClick(EventArgs e)
    {
        EventHandler handler;
        if (Modus == eModus.Freischaltung && btnFinish.Visibility == Visibility.Visible)
        {
            MibelixWizardPage page = lstPages[iPage];
            if (!page.Plausi()) return;
        }
        handler = this.BtnFinishClicked;
        // Event will be null if there are no subscribers
        if (handler != null)
        {
            // Use the () operator to raise the event.
            handler(this, e);
        }
    }

    #region Page Handler

    /// <summary>
    /// Checks pages in list order and shows the first one that fails, returning false; later pages
    /// are not checked. An empty list returns true.
    /// </summary>
    private bool  CheckPlausi()
    {
       int i = 0;
       foreach (MibelixWizardPage page in lstPages)    
       {
           if (!page.Plausi())
           {
               ShowPage(i);
               return false;
           }
           i++;
       }
        return true;
    }

    /// <summary>
    /// Appends the page to lstPages and a matching tab, keeping both at the same index. sErrPosi
    /// records the last step reached, so the message box names where a failure happened.
    /// </summary>
    public void AddPage(String sName, MibelixWizardPage page, String NextName = "")
    {
        string sErrPosi = "Start";
        try
        {
            lstPages.Add(page);
            var item = new TabItem();
            sErrPosi = "nextname";
            // Uid stores the Forward caption used when this tab becomes current.
            item.Uid = NextName;
            sErrPosi = "content";
            item.Content = page.GetGridChild();
            sErrPosi = "sname";
            item.Header = sName;

            // Modus is read at add time, so in Wizard mode every tab after the first starts
            // disabled, and a Modus set later does not re-enable them.
            if (Modus == eModus.Wizard && this.tab.Items.Count > 0)
            {
                sErrPosi = "modus";
                item.IsEnabled = false;
            }
            sErrPosi = "thickness";
            // Only the first tab gets a top margin of -2.
            if (this.tab.Items.Count < 1) item.Margin = new Thickness(0, -2, 0, 0);
            sErrPosi = "add ti";

            this.tab.Items.Add(item);

            // Forward loads only the pages it enters, so the first page added is loaded here.
            if (lstPages.Count == 1)
            {
                MibelixWizardPage p = lstPages[0];
                p.OnLoad();
                
            }
        }
        catch (Exception err)
        {
            MessageBox.Show("Ein Fehler ist aufgetreten: " + System.Environment.NewLine + 
                sErrPosi + Environment.NewLine + err.Message, "Add Page");
        }
       
    }

    /// <summary>
    /// Closes each page but keeps the list and tabs; Clear also removes them.
    /// </summary>
    public void CloseAllPages()
    {
        foreach (MibelixWizardPage page in lstPages)
        {
            page.Close();
        }
    }
    /// <summary>
    /// Selects the first tab whose Header text equals sName; if none matches, nothing changes.
    /// Because bFromButton is false, tab_SelectionChanged also runs and updates the buttons. Only
    /// Freischaltung and Freigeschaltet call OnLoad.
    /// </summary>
    public void ShowPage(String sName)
    {
        for (int i = 0; i < this.tab.Items.Count; i++)
        {
            var item = new TabItem();
            item = (TabItem)this.tab.Items[i];
            if (item.Header.ToString() == sName)
            {
                iPage = i;
                this.tab.SelectedIndex = iPage;

                if (Modus == eModus.Freischaltung || Modus == eModus.Freigeschaltet)
                {
                    MibelixWizardPage page = lstPages[iPage];
                    page.OnLoad();
              }

                return;
            }
        }
    }
    /// <summary>
    /// The caller must pass an index valid for tab.Items and, in Freischaltung or Freigeschaltet,
    /// for lstPages.
    /// </summary>
    public void  ShowPage(int i)
    {
        iPage = i;
        this.tab.SelectedIndex = iPage;
        if (Modus == eModus.Freischaltung || Modus == eModus.Freigeschaltet)
        {
            MibelixWizardPage page = lstPages[iPage];
            page.OnLoad();
        }
    }
    
    public int GetCurrentPage()
    {
        return iPage;
   }

    public MibelixWizardPage GetPage()
    {
        // Valid only while iPage is a list index; it is -1 after the tab selection was cleared.
        return lstPages[iPage];
    }

    public int Count()
    {
        return lstPages.Count();
    }
      
    /// <summary>
    /// Stores the caption in the tab's Uid for later steps and shows it on Forward at once, whether
    /// or not ind is the current page.
    /// </summary>
    public void ChangeNextName(int ind, String sNewName)
    {
        var item = (TabItem)this.tab.Items[ind];
        item.Uid = sNewName;
        this.btnForward.Content = sNewName;
    }

    /// <summary>
    /// Aktiviert oder deaktiviert einen Button des Wizards
    /// </summary>
    /// <param name="btn">Button</param>
    /// <param name="bEnable">Aktivieren/Deaktivieren</param>
    public void EnableButton(int btn, bool bEnable)
    {
        // 0 is Back, 1 Forward, 2 Finish and 3 Close; any other number is ignored.
        switch (btn)
        {
            case 0: btnBack.IsEnabled = bEnable;
                break;
            case 1: btnForward.IsEnabled = bEnable;
                break;
            case 2: btnFinish.IsEnabled = bEnable;
                break;
            case 3: btnClose.IsEnabled = bEnable;
                break;
        }
    }

    /// <summary>
    /// A tab enabled here after the current page is disabled again by
    /// DisableAllTabsAfterCurrentPage on the next Back or header click in Wizard, Freischaltung or
    /// Freigeschaltet mode.
    /// </summary>
    public void Enable(int ind, bool Enabled)
    {
        var item = new TabItem();
        item = (TabItem)this.tab.Items[ind];
        item.IsEnabled = Enabled;
    }

    /// <summary>
    /// Forward skips tabs that are not Visible; Back also skips disabled ones.
    /// </summary>
    public void Visible(int ind, Visibility bVis)
    {
        var item = new TabItem();
        item = (TabItem)this.tab.Items[ind];
        item.Visibility = bVis;
    }
    public void Visible(String sName, Visibility bVis)
    {
        // Only indices from 1 up to Count-2 are searched, so the first and last tabs cannot be
        // matched by name.
        for (int i = 1; i < this.tab.Items.Count - 1; i++)
        {
            var item = new TabItem();
            item = (TabItem)this.tab.Items[i];
            if (item.Header.ToString() == sName)
            {
                item.Visibility = bVis;
                return;
            }
        }
    }
    /// <summary>
    /// Detaches the page's content, closes it and removes list entry and tab at the same index, so
    /// the two stay aligned; Content is cleared after the tab is removed. iPage is not adjusted.
    /// </summary>
    public void RemovePage(int ind)
    {
        lstPages[ind].RemoveLogicalChild();
        lstPages[ind].Close();
        lstPages.RemoveAt(ind);
        var item = (TabItem)this.tab.Items[ind];
        this.tab.Items.RemoveAt(ind);
        item.Content = null;
    }

    public void RemovePage(String sName)
    {
        try
        {
            int i = 0;
            // Same search range as Visible(String); exceptions are swallowed.
            for (i = 1; i < this.tab.Items.Count - 1; i++)
            {
                var item = new TabItem();
                item = (TabItem)this.tab.Items[i];
                if (item.Header.ToString() == sName)
                {
                    lstPages[i].RemoveLogicalChild();
                    lstPages[i].Close();
                    lstPages.RemoveAt(i);
                    this.tab.Items.RemoveAt(i);
                    item.Content = null;

                }
            }
        }
        catch { }
    }

    /// <summary>
    /// Entfernt alle Pages nach der angegeben Page
    /// </summary>
    /// <param name="ind">Index</param>
    public void RemoveAllPagesAfter(int ind)
    {
        try
        {
            for (int i = ind+1; i < lstPages.Count; i++)
            {
                lstPages[i].RemoveLogicalChild();
                lstPages[i].Close();
            }
            lstPages.RemoveRange(ind +1, lstPages.Count - ind -1);
            RemoveTabs(ind +1);
        }
        catch { }
    }

    /// <summary>
    /// Entfernt alle Pages nach der angegeben Page
    /// </summary>
    /// <param name="sName">Sting Seitennane</param>
    public void RemoveAllPagesAfter(String sName)
    {
        try
        {
            int i = 0;
            bool bFound = false;
            // Searches indices 1 to Count-2 only; when no header matches, nothing is removed.
            for (i = 1; i < this.tab.Items.Count - 1; i++)
            {
                var item = new TabItem();
                item = (TabItem)this.tab.Items[i];
                if (item.Header.ToString() == sName)
                {
                    bFound = true;
                    break;
                }
            }
            if (bFound)
            {
                for (int j = i+1; j < lstPages.Count; j++)
                {
                    lstPages[j].RemoveLogicalChild();
                    lstPages[j].Close();
                }
                lstPages.RemoveRange(i+1, lstPages.Count - i -1);
                RemoveTabs(i +1);
            }
        }
        catch { }
    }

    /// <summary>
    /// Entfernt alle Pages ausser der ersten Page
    /// </summary>
    public void RemoveAllButFirstPage()
    {
        // With one page nothing is removed; with an empty list RemoveRange gets a count of -1 and
        // throws, which the catch swallows.
        try
        {
            for (int i = 1; i < lstPages.Count; i++)
            {
                lstPages[i].RemoveLogicalChild();
                lstPages[i].Close();
            }
            lstPages.RemoveRange(1, lstPages.Count - 1);
            RemoveTabs(1);
        }
        catch { }
    }

    /// <summary>
    /// Entfernt alle Pages
    /// </summary>
    public void Clear()
    {
        // Closes every page, then empties the list and removes every tab.
        try
        {
            foreach (MibelixWizardPage page in lstPages)
            {
                page.RemoveLogicalChild();
                page.Close();
            }
            lstPages.RemoveRange(0, lstPages.Count);
            RemoveTabs(0);
        }
        catch { }
    }


    /// <summary>
    /// Runs the full Forward logic from code; BtnForwardClicked subscribers receive null instead of
    /// EventArgs.
    /// </summary>
    public void WeiterClick()
    {
        this.OnBtnForwardClick(null);
    }

    /// <summary>
    /// Unlike the button wrapper, this does not re-enable Forward afterwards, and Back subscribers
    /// receive null.
    /// </summary>
    public void BackClick()
    {
        this.OnBtnBackClick(null);
    }

    #endregion Page Hadler

    #region Internals

    /// <summary>
    /// Removes tabs from the end down to ind inclusive so the remaining indices do not shift during
    /// the loop. Example: Count 5 and ind 2 remove 4, 3 and 2.
    /// </summary>
    private void RemoveTabs(int ind)
    {
        for (int i = this.tab.Items.Count - 1; i > ind - 1; i--)
        {
            var item = (TabItem)this.tab.Items[i];
            this.tab.Items.RemoveAt(i);
            item.Content = null;
        }
    }

    /// <summary>
    /// Leaves the current and earlier tabs as they are.
    /// </summary>
    private void DisableAllTabsAfterCurrentPage()
    {
        for (int i = iPage + 1; i < this.tab.Items.Count; i++)
        {
            var item = new TabItem();
            item = (TabItem)this.tab.Items[i];
            item.IsEnabled = false;
        }
    }
    #endregion Internals


    #region Event Handling

    /// <summary>
    /// Handles selection changes not made by Back or Forward, such as clicking a tab header. It
    /// takes the index as iPage, updates Back and, in three modes, the Forward caption and later
    /// tabs.
    /// </summary>
    private void tab_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (bFromButton) return;
        iPage = this.tab.SelectedIndex;
        if (iPage < 0) return;
        this.btnBack.IsEnabled = iPage > 0;
        var item1 = new TabItem();
        item1 = (TabItem)this.tab.Items[iPage]; //aktuelle Seite berechnen
        if (Modus == eModus.Wizard || Modus == eModus.Freischaltung || Modus == eModus.Freigeschaltet)
        {
            this.btnForward.Content = item1.Uid == "" ? "Weiter >>" : item1.Uid;
            DisableAllTabsAfterCurrentPage();
        }
        // On the first tab in Freischaltung mode, a page titled "Version" gets the same Forward
        // and Finish setup as in Back and Forward.
        if (Modus == eModus.Freischaltung && iPage == 0)
        {
            MibelixWizardPage page = lstPages[iPage];
            if (page.Title == "Version")
            {
                btnForward.Content = "Freischalten";
                btnFinish.Content = "Kostenlos testen";
                btnFinish.Visibility = Visibility.Visible;
                btnFinish.Focus();
            }
        }
    }

    private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
    {
    }

    private void btnForward_Click(object sender, RoutedEventArgs e)
    {
    }

    private void UserControl_KeyDown(object sender, KeyEventArgs e)
    {
           
        // Return works as Finish only in Freischaltung while Finish is visible, and still goes
        // through the page's Plausi check.
        if (Modus == eModus.Freischaltung && btnFinish.Visibility == Visibility.Visible)
        {
            if (e.Key == Key.Return) OnBtnFinishClick(EventArgs.Empty);
        }
    }

    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
    }

    private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        // Keeps the background grid as tall as the control.
        gdBack.Height = this.ActualHeight;   
    }

    #endregion Event Handling

    /// <summary>
    /// Upgrade, WithoutLast and CheckOnlineCheck share the values of Freigeschaltet, Basis and
    /// DatenPruefen, so every comparison here treats each pair as the same mode.
    /// </summary>
    public enum eModus
    {
        Wizard = 0,
        Option = 1,
        Reminder = 2,
        Freischaltung = 3,
        Basis = 4,
        Freigeschaltet = 5,
        Budget = 6,
        DatenPruefen = 7,
        Chip = 8,
        Upgrade = Freigeschaltet,
        WithoutLast = Basis,
        CheckOnlineCheck = DatenPruefen
    }
    }
}
