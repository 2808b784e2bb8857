/*
 * A WPF control that lets the user pick a date range from a context menu attached to the ComboBox
 * btn, which only ever holds the current range text as its single item. Clicking an ordinary
 * entry, assigning Bereich or BereichNumber, or changing CurrentMonth puts a text into btn.
 * SetNewBereich then passes btn.Text to GetBereich, which turns it into mFrom, mTo and an eBereich
 * value, and raises SelectionChanged unless _DoEvents is false. Modus decides which entries Init
 * puts in the menu and how GetBereich computes ranges: Umsatz lets rolling ranges end ten days
 * after today, Depot counts rolling months back from today, and other modes snap to whole calendar
 * months. In Umsatz mode the default branch of GetBereich also copies its result into mUmsFrom and
 * mUmsTo, which the UmsDatum properties expose through MibelixProcs conversions.
 */
using Mibelix.Banco.Procs;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Mibelix.Banco.Controls
{
    /// <summary>
    /// Interaction logic for MibelixBereich.xaml
    /// </summary>
    public partial class MibelixBereich : UserControl
    {
        public delegate void ButtonClickEventHandler(string Key, int ID, string Reserve);
        public event ButtonClickEventHandler ButtonClick;
        /// <summary>
        /// Carries no arguments, so the new range has to be read back from DatumVon, DatumBis,
        /// BereichAsEnum and the other properties after it fires. SetNewBereich raises it only
        /// while _DoEvents is true, while a click on a Tag-99 entry in MenuClickHandler raises it
        /// directly.
        /// </summary>
        public delegate void SelectionChangedEventHandler();
        public event SelectionChangedEventHandler SelectionChanged;

        /// <summary>
        /// Each member's name, with underscores turned into spaces, is a text GetBereich
        /// recognises: letzte_3_Monate gives "letzte 3 Monate" and Jahr_2 gives "Jahr 2".
        /// SetBereichFromIndex and GetBereich(eBereich) reach a range this way. The numeric values
        /// are not in menu order. SetBereichFromIndex maps each number to the member of equal
        /// value, so renumbering a member changes what a given BereichNumber selects. Bereich (-1)
        /// is what unknown numbers map to.
        /// </summary>
        public enum eBereich { alle = 13, aktuelles_Kalenderjahr = 1, letztes_Kalenderjahr = 2, Jahr_2 = 14, Jahr_3 = 15, Jahr_4 = 16, Jahr_5 = 17,
            Jahr_6 = 28, Jahr_7 = 29, Jahr_8 = 30,
            aktueller_Monat = 3, letzter_Monat = 4, vorletzter_Monat = 25, letzte_2_Monate = 23, letzte_3_Monate = 6, letzte_4_Monate = 24, letzte_6_Monate = 5, letzte_9_Monate = 26,
            letzte_12_Monate = 0, letzte_13_Monate = 27, letzte_18_Monate = 20, letzte_24_Monate = 21,
            aktuelles_Quartal = 7, letztes_Quartal = 8, heute = 9, gestern = 10, letzte_7_Tage = 22, letzte_14_Tage = 11, letzte_30_Tage = 12, letzte_60_Tage = 18, letzte_90_Tage = 19,
            aktuelles_und_letztes_Jahr = 31, Bereich = -1, Zeitraum = 99 };

        /// <summary>
        /// Umsatz and Umsatz_Druck add the Zeitraum entry and Export and Depot drop the alle entry.
        /// Umsatz, Auswertung, Export and Depot also each change which month or year entries appear
        /// or how GetBereich computes a range.
        /// </summary>
        public enum eModus { Umsatz = 1, Export = 2, Auswertung = 3, Depot = 4, Depot_Chart = 5, Umsatz_Druck = 6 };

        /// <summary>
        /// The default is (eModus)0, which matches no named member. A new control therefore takes
        /// the "other mode" branches everywhere (alle entry, seven year numbers, no Zeitraum). The
        /// first assignment of a named mode fires OnModusChangedEvent and rebuilds the menu.
        /// </summary>
        public static readonly DependencyProperty ModusProperty = DependencyProperty.Register("Modus", typeof(eModus), typeof(MibelixBereich), new PropertyMetadata(default(eModus), OnModusChangedEvent));

        /// <summary>
        /// Registered under the name Zeitraumwaehlen, matching its CLR wrapper; without metadata
        /// its default is false.
        /// </summary>
        public static readonly DependencyProperty ZeitraumWahlProperty =
        DependencyProperty.Register("Zeitraumwaehlen", typeof(bool), typeof(MibelixBereich));

        /// <summary>
        /// Changing Modus resets CurrentMonth to the mode's default and rebuilds the whole context
        /// menu, because which entries appear (alle, extra months, Zeitraum, year count) depends on
        /// the mode.
        /// </summary>
        private static void OnModusChangedEvent(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            // Init reports its own failures in a message box; anything else thrown here, such as a
            // null x when obj is not a MibelixBereich, is swallowed silently.
            try
            {
                MibelixBereich x = obj as MibelixBereich;
                // The field is written directly instead of through CurrentMonth, so no range is
                // recomputed and SelectionChanged is not raised here. Auswertung starts with
                // false, every other mode with true.
                x.bCurrentMonth = x.Modus != eModus.Auswertung;
                x.Init();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Each string is both a menu header and a case label in GetBereich. A header changed here
        /// without changing the matching case falls into GetBereich's default branch, and clicks on
        /// it leave mFrom and mTo unchanged.
        /// </summary>
        private string[] sYears = { "aktuelles Kalenderjahr", "letztes Kalenderjahr", "aktuelles und letztes Jahr" };
        private string[] sQuarters = { "aktuelles Quartal", "letztes Quartal" };
        private string[] sMonths = { "aktueller Monat", "letzter Monat", "vorletzter Monat", "letzte 3 Monate", "letzte 6 Monate", "letzte 9 Monate", "letzte 12 Monate" };
        private string[] sMonthsUms = { "letzte 18 Monate", "letzte 24 Monate" };
        private string[] sMonthsExport = { "letzte 13 Monate" };
        private string[] sDays = { "heute", "gestern", "letzte 7 Tage", "letzte 14 Tage", "letzte 30 Tage", "letzte 60 Tage", "letzte 90 Tage" };
        /// <summary>
        /// This header is 15 characters long, below the 17-character threshold MenuClickHandler
        /// uses to recognise a typed range. A click on it in Umsatz mode therefore changes only
        /// mBereich and raises SelectionChanged.
        /// </summary>
        private const string ZEITRAUM = "Zeitraum wählen";

        /// <summary>
        /// The range computed by GetBereich, read through DatumVon, DatumBis and their AsDate
        /// forms; "alle" sets it to DateTime.MinValue and DateTime.MaxValue.
        /// </summary>
        private DateTime mFrom;
        private DateTime mTo;
        /// <summary>
        /// A separate range for Umsatz mode. It is filled by typed entries in MenuClickHandler, by
        /// the UmsDatum setters and, in Umsatz mode, by the end of GetBereich's default branch. The
        /// text "Zeitraum" copies it back into mFrom and mTo.
        /// </summary>
        private DateTime mUmsFrom;
        private DateTime mUmsTo;
        /// <summary>
        /// True when month and year ranges in whole-month modes end today and include the current
        /// month; false when they stop at the end of the previous month (see _t1 and _t2 in
        /// GetBereich).
        /// </summary>
        private bool bCurrentMonth;
        /// <summary>
        /// Marks a range with an open end at today; UmsDatumBis then returns an empty string
        /// instead of a date.
        /// </summary>
        private bool bBisHeute;
        /// <summary>
        /// True only after a click on a typed range entry in Umsatz mode; every menu click resets
        /// it first.
        /// </summary>
        private bool bUserZeitraum;
        /// <summary>
        /// Cleared only while a NoEvents setter runs, so SetNewBereich skips SelectionChanged for
        /// that one assignment.
        /// </summary>
        private bool _DoEvents = true;

        /// <summary>
        /// The last recognised range kind; texts GetBereich does not match leave it as it was.
        /// </summary>
        private eBereich mBereich;

        public MibelixBereich()
        {
            try
            {
                InitializeComponent();
                // Modus still holds its default 0 here, so this is true. The setter also runs
                // SetNewBereich on whatever btn.Text holds after InitializeComponent, before any
                // SelectionChanged subscriber can exist.
                CurrentMonth = Modus != eModus.Auswertung;
                // Builds the menu for the default mode. A later Modus assignment sets CurrentMonth
                // again and rebuilds the menu through OnModusChangedEvent.
                Init();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Ein Fehler ist aufgetreten:\r\n" + ex.ToString(), "MibelixNetBereich()", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// This overload never calls Init, so the context menu exists only after Modus is set to a
        /// value different from its default. That assignment also replaces bCurrentMonth with the
        /// mode's default.
        /// </summary>
        public MibelixBereich(bool bCurrentMonth)
        {
            try
            {
                InitializeComponent();
                // Runs SetNewBereich, which reads btn.Text and computes a range, although no
                // context menu has been built yet.
                CurrentMonth = bCurrentMonth;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Ein Fehler ist aufgetreten:\r\n" + ex.ToString(), "MibelixNetBereich(bool)", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Shows the exception text and sets Handled, so WPF does not treat the exception as
        /// unhandled and the application keeps running.
        /// </summary>
        private void OnDispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            string errorMessage = "Ein Fehler ist aufgetreten:\n" + e.Exception.ToString();
            MessageBox.Show(errorMessage, "MibelixNetBereich", MessageBoxButton.OK, MessageBoxImage.Error);
            e.Handled = true;
        }

        /// <summary>
        /// Setting this recomputes the range for the current btn text at once and raises
        /// SelectionChanged, even when the value is unchanged.
        /// </summary>
        public bool CurrentMonth
        {
            get { return bCurrentMonth; }
            set { SetCurrentMonth(value); }
        }

        private void SetCurrentMonth(bool v)
        {
            bCurrentMonth = v;
            SetNewBereich();
        }

        public bool Zeitraumwaehlen
        {
            get { return (bool)GetValue(ZeitraumWahlProperty); }
            set { SetValue(ZeitraumWahlProperty, value); }
        }

        /// <summary>
        /// Assigning a different value rebuilds the context menu via OnModusChangedEvent; WPF calls
        /// the change callback only when the value really changes. The rebuild does not recompute
        /// mFrom and mTo for the current text. That happens at the next selection or CurrentMonth
        /// assignment.
        /// </summary>
        public eModus Modus
        {
            get { return (eModus)GetValue(ModusProperty); }
            set { SetValue(ModusProperty, value); }
        }

        /// <summary>
        /// Reflects mBereich, which changes only for texts GetBereich recognises, for
        /// SetBereichFromIndex and for Tag-99 clicks.
        /// </summary>
        public eBereich BereichAsEnum
        {
            get { return mBereich; }
        }

        /// <summary>
        /// The setter goes through SetBereichFromIndex, so it replaces the btn text, recomputes the
        /// range and raises SelectionChanged. For example, 23 selects letzte_2_Monate and shows
        /// "letzte 2 Monate", a text the menu itself does not offer.
        /// </summary>
        public int BereichNumber
        {
            get { return (int)mBereich; }
            set { SetBereichFromIndex(value); }
        }

        /// <summary>
        /// _DoEvents is restored afterwards; SetBereich catches its own exceptions, so nothing can
        /// skip the reset.
        /// </summary>
        public int BereichNumberNoEvents
        {
            get { return (int)mBereich; }
            set { _DoEvents = false; SetBereichFromIndex(value); _DoEvents = true; }
        }
        /// <summary>
        /// Reads the ComboBox text, i.e. the shown menu header or a year such as "2021". The setter
        /// accepts any text GetBereich understands, including ranges in the form
        /// AddBereich(DateTime, DateTime) produces.
        /// </summary>
        public string Bereich
        {
            get { return btn.Text; }
            set { SetBereich(value); }
        }

        /// <summary>
        /// Same as Bereich, but the assignment raises no SelectionChanged.
        /// </summary>
        public string BereichNoEvents
        {
            get { return btn.Text; }
            set { _DoEvents = false; SetBereich(value); _DoEvents = true; }
        }

        /// <summary>
        /// Adds a custom top-level entry unless an entry with the same header already exists on the
        /// first or second menu level. A duplicate returns before GetBereich runs, so its range is
        /// not recomputed.
        /// </summary>
        public void AddBereich(string sBereich)
        {
            try
            {
                //1st level
                foreach (MenuItem mn1 in btn.ContextMenu.Items)
                {
                    // Year headers are ints, so Header.ToString() compares them as texts such as
                    // "2022".
                    if (mn1.Header.ToString() == sBereich) return;
                    //2nd level
                    foreach (MenuItem mn2 in mn1.Items)
                    {
                        if (mn2.Header.ToString() == sBereich) return;
                    }
                }
                MenuItem M = new MenuItem();
                M.Header = sBereich;
                // Tag 99 routes clicks to the Zeitraum branch of MenuClickHandler, which in Umsatz
                // mode parses the header as a range when it is longer than 17 characters.
                M.Tag = 99;
                M.Click += MenuClickHandler;
                // Index 5 places the entry after alle, Jahre, Quartale, Monate and Tage and before
                // Zeitraum. Insert needs at least five existing items; Export and Depot menus have
                // four, so there Insert throws and the catch shows a message box.
                btn.ContextMenu.Items.Insert(5,M);

                // Computes mFrom and mTo for the new text with the current bCurrentMonth, but
                // leaves btn untouched and raises no event.
                GetBereich(sBereich, bCurrentMonth);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Ein Fehler ist aufgetreten::\r\n" + ex.ToString(), "MibelixNetBereich:Add Bereich", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// The text is two ToShortDateString results joined by " - ". With a dd.MM.yyyy culture
        /// that is 23 characters, e.g. "01.03.2024 - 31.03.2024". GetBereich parses such a text in
        /// its longer-than-22 branch from characters 0 to 9 and from index 13 on.
        /// </summary>
        public void AddBereich(DateTime dVon, DateTime dBis)
        {
            try
            {
                String s = dVon.ToShortDateString() + " - " + dBis.ToShortDateString();
                AddBereich(s);
                // AddBereich has already computed the range once; SetBereich shows the text,
                // computes it again and raises SelectionChanged.
                SetBereich(s);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Ein Fehler ist aufgetreten::\r\n" + ex.ToString(), "MibelixNetBereich:Add Bereich2", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// btn always holds exactly one item. It must be added and selected before SetNewBereich,
        /// because that method reads btn.Text.
        /// </summary>
        private void SetBereich(string sValue)
        {
            try
            {
                btn.Items.Clear();
                btn.Items.Add(sValue);
                btn.SelectedIndex = 0;
                SetNewBereich();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Ein Fehler ist aufgetreten::\r\n" + ex.ToString(), "MibelixNetBereich:SetBereich", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public bool IsUserZeitraum
        {
            get { return bUserZeitraum; }
        }

        public bool BisHeute
        {
            get { return bBisHeute; }
            set { bBisHeute = value; }
        }

        /// <summary>
        /// The getter formats with the current culture's short date, and the setter converts
        /// through MibelixProcs.ConvHbci2Date. Neither recomputes anything or raises events.
        /// </summary>
        public string DatumVon
        {
            get { return mFrom.ToShortDateString(); }
            set { mFrom = MibelixProcs.ConvHbci2Date(value); }
        }

        public string DatumBis
        {
            get { return mTo.ToShortDateString(); }
            set { mTo = MibelixProcs.ConvHbci2Date(value); }
        }

        public string UmsDatumVon
        {
            // Dates before 01.01.1990 come back as an empty string. That includes
            // DateTime.MinValue, the value of an unset field and what "alle" produces in Umsatz
            // mode.
            get { if (mUmsFrom < MibelixProcs.ConvHbci2Date("19900101")) return ""; else return MibelixProcs.ConvDate2Hbci(mUmsFrom); }
            // Null, empty or texts not exactly eight characters long are ignored and keep the
            // previous value; eight characters is the length of the "19900101" form used in the
            // getter.
            set { if (!string.IsNullOrEmpty(value) && value.Length == 8) mUmsFrom = MibelixProcs.ConvHbci2Date(value); }
        }

        public string UmsDatumBis
        {
            // An open end is reported as an empty string; the setter maps an empty or null value
            // back to today and sets bBisHeute.
            get { if (bBisHeute) return ""; else return MibelixProcs.ConvDate2Hbci(mUmsTo); }
            set
            {
                if (value == null || value.ToString() == "")
                {
                    // The stored end becomes today's date, so code that copies mUmsTo into mTo
                    // still gets a concrete end.
                    mUmsTo = MibelixProcs.ConvHbci2Date(MibelixProcs.TodayHbci());
                    bBisHeute = true;
                }
                else
                {
                    mUmsTo = MibelixProcs.ConvHbci2Date(value);
                    bBisHeute = false;
                }
            }
        }

        /// <summary>
        /// Direct assignment. Unlike Bereich it neither recomputes nor raises SelectionChanged, and
        /// the next GetBereich call for a recognised text overwrites it.
        /// </summary>
        public DateTime DatumVonAsDate
        {
            get { return mFrom; }
            set { mFrom = value; }
        }

        public DateTime DatumBisAsDate
        {
            get { return mTo; }
            set { mTo = value; }
        }


        /// <summary>
        /// Creates a new delegate on each access; Init wraps it once more in another
        /// CustomPopupPlacementCallback, which ends up calling the same GetSimplePlacement.
        /// </summary>
        private static CustomPopupPlacementCallback SimplePlacementCallback => new CustomPopupPlacementCallback(GetSimplePlacement);

        /// <summary>
        /// Returns a single candidate at (0,0), putting the menu's top-left corner on the
        /// ComboBox's top-left corner so the menu opens over the control. popupSize, targetSize and
        /// offset are ignored.
        /// </summary>
        private static CustomPopupPlacement[] GetSimplePlacement(Size popupSize, Size targetSize, Point offset)
        {
            try
            {
                return new CustomPopupPlacement[]
                {
                    new CustomPopupPlacement
                    {
                        Point = new Point(0,0),
                        PrimaryAxis = PopupPrimaryAxis.None
                    }
                };
            }
            catch (Exception ex)
            {
                MessageBox.Show("Ein Fehler ist aufgetreten::\r\n" + ex.ToString(), "MibelixNetBereich:Placement", MessageBoxButton.OK, MessageBoxImage.Error);
                return null;
            }
        }

        /// <summary>
        /// Replaces the ContextMenu on every call, so entries added with AddBereich disappear after
        /// a Modus change. The top-level order is alle (not in Export or Depot), Jahre, Quartale,
        /// Monate, Tage and, in Umsatz and Umsatz_Druck, Zeitraum; AddBereich's insert index relies
        /// on that order.
        /// </summary>
        private void Init()
        {
            try
            {
                //Context Menu initialisieren
                btn.ContextMenu = new ContextMenu();
                // Custom placement with btn as target lets GetSimplePlacement position the menu
                // relative to the ComboBox.
                btn.ContextMenu.Placement = PlacementMode.Custom;
                btn.ContextMenu.PlacementTarget = btn;
                btn.ContextMenu.CustomPopupPlacementCallback = new CustomPopupPlacementCallback(SimplePlacementCallback);
                btn.ContextMenu.Style = CMStyle();
                //Schalter alle
                if (Modus != eModus.Export && Modus != eModus.Depot)
                {
                    MenuItem mnu = new MenuItem();
                    mnu.Style = ITCStyle();
                    mnu.Header = "alle";
                    mnu.Tag = 0;
                    mnu.Click += MenuClickHandler;
                    btn.ContextMenu.Items.Add(mnu);
                }
                //Jahre
                btn.ContextMenu.Items.Add(Years());
                //Quartale
                btn.ContextMenu.Items.Add(Quarters());
                //Monate
                btn.ContextMenu.Items.Add(Months());
                //Tage
                btn.ContextMenu.Items.Add(Days());
                //evtl. Zeitraum
                if (Modus == eModus.Umsatz || Modus == eModus.Umsatz_Druck) btn.ContextMenu.Items.Add(Zeitraum());
            }
            catch (Exception ex)
            {
                MessageBox.Show("Ein Fehler ist aufgetreten::\r\n" + ex.ToString(), "MibelixNetBereich:Init", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Builds three fixed year entries followed by plain year numbers, starting two years
        /// before the current one.
        /// </summary>
        private MenuItem Years()
        {
            //TOP Level
            MenuItem mnutop = new MenuItem();
            mnutop.Style = ITCStyle();
            mnutop.Header = "Jahre";
            try
            {
                foreach (string s in sYears)
                {
                    MenuItem mnu = new MenuItem();
                    mnu.Style = ITCStyle();
                    mnu.Header = s;
                    mnu.Tag = 0;
                    mnu.Click += MenuClickHandler;
                    mnutop.Items.Add(mnu);
                }
                // Example for 2024: headers 2022 down to 2016, whose distances 2 to 8 from the
                // current year match Jahr_2 to Jahr_8 in GetBereich. The current and previous year
                // are covered by the fixed entries.
                int i = (DateTime.Today.AddYears(-2)).Year;
                for (int x = 0; x < 7; x++)
                {
                    MenuItem mnu = new MenuItem();
                    mnu.Style = ITCStyle();
                    // i-- stores the current year as an int header and then counts down;
                    // GetBereich later receives it as a four-character text.
                    mnu.Header = i--;
                    mnu.Tag = 0;
                    mnu.Click += MenuClickHandler;
                    mnutop.Items.Add(mnu);
                    // In Auswertung mode the loop stops after the second number, so for 2024 only
                    // 2022 and 2021 appear.
                    if (Modus == eModus.Auswertung && x > 0)
                    {
                        break;
                    }
                }
            }
            catch { }
            return mnutop;
        }

        private MenuItem Quarters()
        {
            MenuItem mnutop = new MenuItem();
            mnutop.Style = ITCStyle();
            mnutop.Header = "Quartale";
            try
            {
                foreach (string s in sQuarters)
                {
                    MenuItem mnu = new MenuItem();
                    mnu.Style = ITCStyle();
                    mnu.Header = s;
                    mnu.Tag = 0;
                    mnu.Click += MenuClickHandler;
                    mnutop.Items.Add(mnu);
                }
            }
            catch { }
            return mnutop;
        }

        /// <summary>
        /// The seven base entries always appear. Umsatz and Auswertung add 18 and 24 months, Export
        /// adds 13 months, and other modes add nothing.
        /// </summary>
        private MenuItem Months()
        {
            MenuItem mnutop = new MenuItem();
            mnutop.Style = ITCStyle();
            mnutop.Header = "Monate";
            try
            {
                foreach (string s in sMonths)
                {
                    MenuItem mnu = new MenuItem();
                    mnu.Style = ITCStyle();
                    mnu.Header = s;
                    mnu.Tag = 0;
                    mnu.Click += MenuClickHandler;
                    mnutop.Items.Add(mnu);
                }
                if (Modus == eModus.Umsatz || Modus == eModus.Auswertung)
                {
                    foreach (string s in sMonthsUms)
                    {
                        MenuItem mnu = new MenuItem();
                        mnu.Style = ITCStyle();
                        mnu.Header = s;
                        mnu.Tag = 0;
                        mnu.Click += MenuClickHandler;
                        mnutop.Items.Add(mnu);
                    }
                }
                else if (Modus == eModus.Export)
                {
                    foreach (string s in sMonthsExport)
                    {
                        MenuItem mnu = new MenuItem();
                        mnu.Style = ITCStyle();
                        mnu.Header = s;
                        mnu.Tag = 0;
                        mnu.Click += MenuClickHandler;
                        mnutop.Items.Add(mnu);
                    }
                }

            }
            catch { }
            return mnutop;
        }

        private MenuItem Days()
        {
            MenuItem mnutop = new MenuItem();
            mnutop.Style = ITCStyle();
            mnutop.Header = "Tage";
            try
            {
                foreach (string s in sDays)
                {
                    MenuItem mnu = new MenuItem();
                    mnu.Style = ITCStyle();
                    mnu.Header = s;
                    mnu.Tag = 0;
                    mnu.Click += MenuClickHandler;
                    mnutop.Items.Add(mnu);
                }
            }
            catch { }
            return mnutop;
        }

        /// <summary>
        /// A top-level entry without a submenu, so the click lands on it directly. Its Tag is the
        /// string "99"; MenuClickHandler compares Tags as text, so this is treated like the int 99
        /// that AddBereich uses.
        /// </summary>
        private MenuItem Zeitraum()
        {
            MenuItem mnutop = new MenuItem();
            mnutop.Style = ITCStyle();
            mnutop.Header = ZEITRAUM;
            mnutop.Tag = (99).ToString();
            mnutop.Click += MenuClickHandler;
            return mnutop;
        }

        /// <summary>
        /// Each call builds a new Style. The colours come from AldaTraSettings, and the mouse-over
        /// trigger swaps background and border to AldaTraSettings.Ungerade.
        /// MenuItem.IsMouseOverProperty is the IsMouseOver property inherited from UIElement, so
        /// the trigger also applies to the ContextMenu itself.
        /// </summary>
        private Style CMStyle()
        {
            Style st = new Style();
            st.TargetType = typeof(ContextMenu);
            st.Setters.Add(new Setter(Control.ForegroundProperty, AldaTraSettings.Foreground));
            st.Setters.Add(new Setter(Control.BackgroundProperty, AldaTraSettings.Background));
            st.Setters.Add(new Setter(Control.BorderBrushProperty, AldaTraSettings.Background));
            Trigger tr = new Trigger() { Property = MenuItem.IsMouseOverProperty, Value = true };
            tr.Setters.Add(new Setter(Control.ForegroundProperty, AldaTraSettings.Foreground));
            tr.Setters.Add(new Setter(Control.BackgroundProperty, AldaTraSettings.Ungerade));
            tr.Setters.Add(new Setter(Control.BorderBrushProperty, AldaTraSettings.Ungerade));
            st.Triggers.Add(tr);
            return st;
        }

        /// <summary>
        /// Same setters and trigger as CMStyle, targeted at MenuItem. It is applied to every entry
        /// built by Init and its helpers; entries from AddBereich keep the default MenuItem look.
        /// </summary>
        private Style ITCStyle()
        {
            Style st = new Style();
            st.TargetType = typeof(MenuItem);
            st.Setters.Add(new Setter(Control.ForegroundProperty, AldaTraSettings.Foreground));
            st.Setters.Add(new Setter(Control.BackgroundProperty, AldaTraSettings.Background));
            st.Setters.Add(new Setter(Control.BorderBrushProperty, AldaTraSettings.Background));
            Trigger tr = new Trigger() { Property = MenuItem.IsMouseOverProperty, Value = true };
            tr.Setters.Add(new Setter(Control.ForegroundProperty, AldaTraSettings.Foreground));
            tr.Setters.Add(new Setter(Control.BackgroundProperty, AldaTraSettings.Ungerade));
            tr.Setters.Add(new Setter(Control.BorderBrushProperty, AldaTraSettings.Ungerade));
            st.Triggers.Add(tr);
            return st;
        }

        /// <summary>
        /// Two paths: ordinary entries (Tag 0) put their header into btn and go through
        /// SetNewBereich, while Tag-99 entries set mBereich to Zeitraum and then depend on Modus.
        /// Any exception in the handler is swallowed silently.
        /// </summary>
        private void MenuClickHandler(object sender, RoutedEventArgs e)
        {
            try
            {
                // Reset first, so only a successful typed-range parse below leaves it true.
                bUserZeitraum = false;
                MenuItem item = sender as MenuItem;
                if (item == null) return;
                if (item.Tag.ToString() == 99.ToString())
                {
                    mBereich = eBereich.Zeitraum;
                    // Umsatz_Druck asks for the range in a modal frmUmsDruck dialog and takes Von,
                    // Bis and the display text straight from it, without GetBereich. If the dialog
                    // is not confirmed, only mBereich changes.
                    if (Modus == eModus.Umsatz_Druck)
                    {
                        frmUmsDruck frm = new frmUmsDruck();
                        frm.ShowDialog();
                        if (frm.DialogResult.Value)
                        {
                            mFrom = frm.Von;
                            mTo = frm.Bis;
                            btn.Items.Clear();
                            btn.Items.Add(frm.Bereich);
                            btn.SelectedIndex = 0;
                        }
                    }
                    else if (Modus == eModus.Umsatz)
                    {
                        // Typed ranges from AddBereich are longer than 17 characters, e.g.
                        // "01.03.2024 - 31.03.2024" (23) or "01.03.2024 - Heute" (18). The
                        // ZEITRAUM header (15) skips this block.
                        string sZeitraum = item.Header.ToString();
                        if (sZeitraum.Length > 17)
                        {
                            bUserZeitraum = true;
                            // The first ten characters give the start and the text from index 13
                            // gives the end. If the text contains Heute, mUmsTo keeps its value
                            // and bBisHeute marks an open end instead.
                            DateTime.TryParse(sZeitraum.Substring(0, 10), out mUmsFrom);
                            if (sZeitraum.IndexOf("Heute") < 0)
                            {
                                bBisHeute = false;
                                DateTime.TryParse(sZeitraum.Substring(13), out mUmsTo);
                            }
                            else
                                bBisHeute = true;

                            btn.Items.Clear();
                            btn.Items.Add(sZeitraum);
                            btn.SelectedIndex = 0;
                            // GetBereich then reparses the same text and, in Umsatz mode, copies
                            // the result back into mUmsFrom and mUmsTo; for "01.03.2024 - Heute"
                            // the end becomes DateTime.Now. The return keeps the event below from
                            // firing a second time.
                            SetNewBereich();
                            return;
                        }
                    }
                    // Reached for Umsatz_Druck, for the ZEITRAUM entry and for Tag-99 entries in
                    // other modes. It fires regardless of _DoEvents, and only the Umsatz_Druck
                    // path has changed the btn text before it.
                    SelectionChangedEventHandler h = SelectionChanged;
                    if (h != null)
                    {
                        h();
                    }
                }
                else
                {
                    btn.Items.Clear();
                    // Year headers are ints, so ToString turns them into texts like "2022" for
                    // GetBereich's four-character branch.
                    btn.Items.Add(((MenuItem)sender).Header.ToString());
                    btn.SelectedIndex = 0;
                    SetNewBereich();
                }
            }
            catch { }
        }

        /// <summary>
        /// Recomputes the range for whatever btn shows. GetBereich catches everything itself, so
        /// the event follows every call while _DoEvents is true.
        /// </summary>
        private void SetNewBereich()
        {
            try
            {
                GetBereich(btn.Text, this.bCurrentMonth);
                if (_DoEvents)
                {
                    SelectionChangedEventHandler h = SelectionChanged;
                    if (h != null)
                    {
                        h();
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Turns the enum name into menu text, e.g. letzte_6_Monate into "letzte 6 Monate", and
        /// computes the range without touching btn or raising SelectionChanged, except that a Jahr
        /// name also writes the year into btn.
        /// </summary>
        public void GetBereich(eBereich be, bool bAktuellerMonat = false)
        {
            GetBereich(be.ToString().Replace("_", " "), bAktuellerMonat);
        }

        /// <summary>
        /// Maps a menu text to mFrom, mTo and mBereich relative to today. Texts that match no case
        /// go to the default branch, which tells years, Jahr names and typed ranges apart by
        /// length. It raises no events, and any exception is swallowed with the fields left as far
        /// as they got.
        /// </summary>
        public void GetBereich(string sBereich, bool bAktuellerMonat = false)
        {
            try
            {
                int _t1;
                int _t2;

                // d is today at midnight. d1, ten days later, is the end Umsatz uses for rolling
                // ranges. de is the last day of the current month, built as the first of the month
                // plus one month minus one day, e.g. 31.03.2024 for 15.03.2024.
                DateTime d = DateTime.Today;
                DateTime d1 = d.AddDays(10);
                DateTime de = new DateTime(d.Year, d.Month, 1).AddMonths(1).AddDays(-1);
                DateTime dJahrende = new DateTime(d.Year, 12, 31);

                //bAktuellerMonat=true: aktueller Monat bei Zeitraum=letzte x Monate
                //bAktuellerMonat=false: letzter Monat bei Zeitraum=letzte x Monate


                if (Modus == eModus.Auswertung)
                {
                    // _t1 shifts month ranges: whole-month modes start n-1+_t1 months before the
                    // current month's first day, and Depot goes n+_t1 months back from today. _t2
                    // is 0 whenever bAktuellerMonat is false, so the end there is the last day of
                    // the previous month. Auswertung always has _t1 = 1, so with bAktuellerMonat
                    // true it reaches one month further back than other modes.
                    if (bAktuellerMonat) { _t1 = 1; _t2 = 1; }
                    else { _t1 = 1; _t2 = 0; }
                }
                else
                {
                    if (bAktuellerMonat) { _t1 = 0; _t2 = 1; }
                    else { _t1 = 1; _t2 = 0; }
                }

                switch (sBereich)
                {
                    case "alle":
                        mFrom = DateTime.MinValue;
                        mTo = DateTime.MaxValue;
                        mBereich = eBereich.alle;
                        break;
                    // Not among the menu texts; reachable by assigning Bereich or calling
                    // GetBereich.
                    case "letzte 4 Wochen":
                        mFrom = d.AddDays(-28);
                        if (Modus == eModus.Umsatz) mTo = d1; else mTo = d;
                        mBereich = eBereich.letzte_30_Tage;
                        break;
                    case "heute":
                        mFrom = d;
                        mTo = d;
                        mBereich = eBereich.heute;
                        break;
                    case "gestern":
                        mFrom = d.AddDays(-1);
                        mTo = d.AddDays(-1);
                        mBereich = eBereich.gestern;
                        break;
                    case "letzte 7 Tage":
                        // Example for 15.03.2024: 08.03.2024 to 25.03.2024 in Umsatz mode,
                        // otherwise 08.03.2024 to 15.03.2024.
                        mFrom = d.AddDays(-7);
                        if (Modus == eModus.Umsatz) mTo = d1; else mTo = d;
                        mBereich = eBereich.letzte_7_Tage;
                        break;
                    case "letzte 14 Tage":
                        mFrom = d.AddDays(-14);
                        if (Modus == eModus.Umsatz) mTo = d1; else mTo = d;
                        mBereich = eBereich.letzte_14_Tage;
                        break;
                    case "letzte 30 Tage":
                        mFrom = d.AddDays(-30);
                        if (Modus == eModus.Umsatz) mTo = d1; else mTo = d;
                        mBereich = eBereich.letzte_30_Tage;
                        break;
                    case "letzte 60 Tage":
                        mFrom = d.AddDays(-60);
                        if (Modus == eModus.Umsatz) mTo = d1; else mTo = d;
                        mBereich = eBereich.letzte_60_Tage;
                        break;
                    case "letzte 90 Tage":
                        mFrom = d.AddDays(-90);
                        if (Modus == eModus.Umsatz) mTo = d1; else mTo = d;
                        mBereich = eBereich.letzte_90_Tage;
                        break;
                    case "aktueller Monat":
                        mFrom = new DateTime(d.Year, d.Month, 1);
                        // Umsatz reaches to the end of the month, e.g. 01.03.2024 to 31.03.2024;
                        // other modes stop today.
                        if (Modus == eModus.Umsatz) mTo = de; else mTo = d;
                        mBereich = eBereich.aktueller_Monat;
                        break;
                    case "letzter Monat":
                        // Depot counts one month back from today (15.02.2024 to 15.03.2024 for
                        // 15.03.2024). Other modes take the whole previous month, 01.02.2024 to
                        // 29.02.2024, whose end is its first day plus one month minus one day.
                        if (Modus == eModus.Depot)
                        {
                            mFrom = d.AddMonths(-1);
                            mTo = d;
                        }
                        else
                        {
                            mFrom = d.AddMonths(-1);
                            mFrom = new DateTime(mFrom.Year, mFrom.Month, 1);
                            mTo = mFrom.AddMonths(1).AddDays(-1);
                        }
                        mBereich = eBereich.letzter_Monat;
                        break;
                    case "vorletzter Monat":
                        // Same scheme one month earlier: Depot gives 15.01.2024 to 15.02.2024,
                        // other modes give 01.01.2024 to 31.01.2024.
                        if (Modus == eModus.Depot)
                        {
                            mFrom = d.AddMonths(-2);
                            mTo = d.AddMonths(-1);
                        }
                        else
                        {
                            mFrom = d.AddMonths(-2);
                            mFrom = new DateTime(mFrom.Year, mFrom.Month, 1);
                            mTo = mFrom.AddMonths(1).AddDays(-1);
                        }
                        mBereich = eBereich.vorletzter_Monat;
                        break;
                    case "letzte 2 Monate":
                        if (Modus == eModus.Depot)
                        {
                            mFrom = d.AddMonths(-(2 + _t1));
                            mTo = d;
                        }
                        else if (Modus == eModus.Umsatz)
                        {
                            // Umsatz ranges run from n months back plus one day up to d1, e.g.
                            // 16.01.2024 to 25.03.2024 for 15.03.2024.
                            mFrom = d.AddMonths(-2).AddDays(1);
                            mTo = d1;
                        }
                        else
                        {
                            // Other modes snap to whole months. Example with today 15.03.2024 and
                            // bAktuellerMonat false (_t1=1, _t2=0): the start is 01.03.2024 minus
                            // two months = 01.01.2024 and the end is 15.03 minus 15 days =
                            // 29.02.2024, i.e. two full months before the current one.
                            mFrom = d.AddDays(-d.Day + 1).AddMonths(-(1 + _t1));
                            if (bAktuellerMonat) mTo = d; else mTo = d.AddMonths(_t2).AddDays(-d.Day);
                        }
                        mBereich = eBereich.letzte_2_Monate;
                        break;
                    case "letzte 3 Monate":
                        if (Modus == eModus.Depot)
                        {
                            // Depot example for 15.03.2024: with _t1 = 0 the start is 15.12.2023
                            // minus one day, 14.12.2023; with _t1 = 1 it is 14.11.2023. The end is
                            // always today.
                            mFrom = d.AddMonths(-(3 + _t1)).AddDays(-1);
                            mTo = d;
                        }
                        else if (Modus == eModus.Umsatz)
                        {
                            mFrom = d.AddMonths(-3).AddDays(1);
                            mTo = d1;
                        }
                        else
                        {
                            // Whole-month example for 15.03.2024: bAktuellerMonat true outside
                            // Auswertung gives 01.01.2024 to 15.03.2024, January through the
                            // current month. False gives 01.12.2023 to 29.02.2024.
                            mFrom = d.AddDays(-d.Day + 1).AddMonths(-(2 + _t1));
                            if (bAktuellerMonat) mTo = d; else mTo = d.AddMonths(_t2).AddDays(-d.Day);

                        }
                        mBereich = eBereich.letzte_3_Monate;
                        break;
                    case "letzte 4 Monate":
                        if (Modus == eModus.Depot)
                        {
                            mFrom = d.AddMonths(-(4 + _t1)).AddDays(-1);
                            mTo = d;
                        }
                        else if (Modus == eModus.Umsatz)
                        {
                            mFrom = d.AddMonths(-4).AddDays(1);
                            mTo = d1;
                        }
                        else
                        {
                            mFrom = d.AddDays(-d.Day + 1).AddMonths(-(3 + _t1));
                            if (bAktuellerMonat) mTo = d; else mTo = d.AddMonths(_t2).AddDays(-d.Day);
                        }
                        mBereich = eBereich.letzte_4_Monate;
                        break;
                    // The same three schemes (Depot, Umsatz, whole months) repeat for every month
                    // count below; only the numbers change.
                    case "letzte 6 Monate":
                        if (Modus == eModus.Depot)
                        {
                            mFrom = d.AddMonths(-(6 + _t1)).AddDays(-1);
                            mTo = d;
                        }
                        else if (Modus == eModus.Umsatz)
                        {
                            mFrom = d.AddMonths(-6).AddDays(1);
                            mTo = d1;
                        }
                        else
                        {
                            mFrom = d.AddDays(-d.Day + 1).AddMonths(-(5 + _t1));
                            if (bAktuellerMonat) mTo = d; else mTo = d.AddMonths(_t2).AddDays(-d.Day);
                        }
                        mBereich = eBereich.letzte_6_Monate;
                        break;
                    case "letzte 9 Monate":
                        if (Modus == eModus.Depot)
                        {
                            mFrom = d.AddMonths(-(9 + _t1)).AddDays(-1);
                            mTo = d;
                        }
                        else if (Modus == eModus.Umsatz )
                        {
                            mFrom = d.AddMonths(-9).AddDays(1);
                            mTo = d1;
                        }
                        else
                        {
                            mFrom = d.AddDays(-d.Day + 1).AddMonths(-(8 + _t1));
                            if (bAktuellerMonat) mTo = d; else mTo = d.AddMonths(_t2).AddDays(-d.Day);

                        }
                        mBereich = eBereich.letzte_9_Monate;
                        break;
                    case "letzte 12 Monate":
                        if (Modus == eModus.Depot)
                        {
                            mFrom = d.AddMonths(-(12 + _t1)).AddDays(-1);
                            mTo = d;
                        }
                        else if (Modus == eModus.Umsatz)
                        {
                            mFrom = d.AddMonths(-12).AddDays(1);
                            mTo = d1;
                        }
                        else
                        {
                            mFrom = d.AddDays(-d.Day + 1).AddMonths(-(11 + _t1));
                            if (bAktuellerMonat) mTo = d; else mTo = d.AddMonths(_t2).AddDays(-d.Day);
                        }
                        mBereich = eBereich.letzte_12_Monate;
                        break;
                    case "letzte 13 Monate":
                        if (Modus == eModus.Depot)
                        {
                            mFrom = d.AddMonths(-(13 + _t1)).AddDays(-1);
                            mTo = d;
                        }
                        else if (Modus == eModus.Umsatz)
                        {
                            mFrom = d.AddMonths(-13).AddDays(1);
                            mTo = d1;
                        }
                        else
                        {
                            mFrom = d.AddDays(-d.Day + 1).AddMonths(-(12 + _t1));
                            if (bAktuellerMonat) mTo = d; else mTo = d.AddMonths(_t2).AddDays(-d.Day);
                        }
                        mBereich = eBereich.letzte_13_Monate;
                        break;
                    case "letzte 18 Monate":
                        if (Modus == eModus.Depot)
                        {
                            mFrom = d.AddMonths(-(18 + _t1)).AddDays(-1);
                            mTo = d;
                        }
                        else if (Modus == eModus.Umsatz)
                        {
                            mFrom = d.AddMonths(-18).AddDays(1);
                            mTo = d1;
                        }
                        else
                        {
                            mFrom = d.AddDays(-d.Day + 1).AddMonths(-(17 + _t1));
                            if (bAktuellerMonat) mTo = d; else mTo = d.AddMonths(_t2).AddDays(-d.Day);
                        }
                        mBereich = eBereich.letzte_18_Monate;
                        break;
                    case "letzte 24 Monate":
                        if (Modus == eModus.Depot)
                        {
                            mFrom = d.AddMonths(-(24 + _t1)).AddDays(-1);
                            mTo = d;
                        }
                        else if (Modus == eModus.Umsatz)
                        {
                            mFrom = d.AddMonths(-24).AddDays(1);
                            mTo = d1;
                        }
                        else
                        {
                            mFrom = d.AddDays(-d.Day + 1).AddMonths(-(23 + _t1));
                            if (bAktuellerMonat) mTo = d; else mTo = d.AddMonths(_t2).AddDays(-d.Day);
                        }
                        mBereich = eBereich.letzte_24_Monate;
                        break;
                    // Not among the menu texts; reachable by assigning Bereich or calling
                    // GetBereich.
                    case "letzte 36 Monate":
                        if (Modus == eModus.Depot)
                        {
                            mFrom = d.AddMonths(-(36 + _t1)).AddDays(-1);
                            mTo = d;
                        }
                        else if (Modus == eModus.Umsatz)
                        {
                            mFrom = d.AddMonths(-36).AddDays(1);
                            mTo = d1;
                        }
                        else
                        {
                            mFrom = d.AddDays(-d.Day + 1).AddMonths(-(35 + _t1));
                            if (bAktuellerMonat) mTo = d; else mTo = d.AddMonths(_t2).AddDays(-d.Day);
                        }
                        break;
                    case "letzte 48 Monate":
                        if (Modus == eModus.Depot)
                        {
                            mFrom = d.AddMonths(-(48 + _t1)).AddDays(-1);
                            mTo = d;
                        }
                        else if (Modus == eModus.Umsatz)
                        {
                            mFrom = d.AddMonths(-48).AddDays(1);
                            mTo = d1;
                        }
                        else
                        {
                            mFrom = d.AddDays(-d.Day + 1).AddMonths(-(47 + _t1));
                            if (bAktuellerMonat) mTo = d; else mTo = d.AddMonths(_t2).AddDays(-d.Day);
                        }
                        break;
                    case "aktuelles Quartal":
                        // _t1 and _t2 are reused here as the quarter and its first month,
                        // (q-1)*3+1. The end is the last day of the quarter's third month. For
                        // March 2024 (q = 1) the range is 01.01.2024 to 31.03.2024 in every mode,
                        // including days still ahead.
                        _t1 = GetQuarter(DateTime.Now);
                        _t2 = (_t1 - 1) * 3 + 1;
                        mFrom = new DateTime(d.Year, _t2, 1);
                        mTo = new DateTime(d.Year, _t2 + 2, 1).AddMonths(1).AddDays(-1);
                        mBereich = eBereich.aktuelles_Quartal;
                        break;
                    case "letztes Quartal":
                        // Takes the quarter of the date three months ago. Only quarter 4 can lie
                        // in the previous year (today in January to March), so q > 3 moves to
                        // d.Year - 1. Example for 15.02.2024: 15.11.2023 is in quarter 4, giving
                        // 01.10.2023 to 31.12.2023.
                        _t1 = GetQuarter(DateTime.Today.AddMonths(-3));
                        _t2 = (_t1 - 1) * 3 + 1;
                        if (_t1 > 3)
                        {
                            mFrom = new DateTime(d.Year - 1, _t2, 1);
                            mTo = new DateTime(d.Year - 1, _t2 + 2, 1).AddMonths(1).AddDays(-1);
                        }
                        else
                        {
                            mFrom = new DateTime(d.Year, _t2, 1);
                            mTo = new DateTime(d.Year, _t2 + 2, 1).AddMonths(1).AddDays(-1);
                        }
                        mBereich = eBereich.letztes_Quartal;
                        break;
                    case "aktuelles Kalenderjahr":
                        mFrom = new DateTime(d.Year, 1, 1);
                        // Umsatz ends on 31 December. Other modes end today or, with
                        // bAktuellerMonat false, on the last day of the previous month.
                        if (Modus == eModus.Umsatz) mTo = dJahrende;
                        else
                        {
                            if(bAktuellerMonat) mTo = d; else mTo = d.AddDays(-d.Day);
                                
                        }
                        // In January that end is 31 December of the previous year, before the
                        // start, so the range falls back to 1 January through today, e.g.
                        // 01.01.2024 to 15.01.2024.
                        if (mTo < mFrom) mTo = d;
                        mBereich = eBereich.aktuelles_Kalenderjahr;
                        break;
                    case "letztes Kalenderjahr":
                        mFrom = new DateTime(d.Year - 1, 1, 1);
                        mTo = new DateTime(d.Year - 1, 12, 31);
                        mBereich = eBereich.letztes_Kalenderjahr;
                        break;
                    case "aktuelles und letztes Jahr":
                        // Starts on 1 January of the previous year. The end follows the same rules
                        // as for the current year, but with d1 instead of 31 December in Umsatz
                        // mode.
                        mFrom = new DateTime(d.Year - 1, 1, 1);
                        if (Modus == eModus.Umsatz) mTo = d1;
                        else
                        {
                            if(bAktuellerMonat) mTo = d; else mTo = d.AddDays(-d.Day);
                        }
                        if (mTo < mFrom) mTo = d;
                        mBereich = eBereich.aktuelles_und_letztes_Jahr;
                        break;
                    default:
                        // An empty text computes nothing, but the Umsatz copy at the end of this
                        // branch still runs.
                        if (string.IsNullOrEmpty(sBereich)) ;
                        else if (sBereich.Length < 4)
                        {
                            // Texts shorter than four characters give the current year up to today
                            // or up to the end of the previous month (_t2 is 0 then); mBereich is
                            // not changed.
                            mFrom = new DateTime(d.Year, 1, 1);
                            if (bAktuellerMonat) mTo = d; else mTo = d.AddMonths(_t2).AddDays(-d.Day);
                        }
                        else if (sBereich.Length == 4)
                        {
                            // Four characters are taken as a year, as the year entries from Years
                            // produce. A non-numeric text makes Convert.ToInt16 throw, and the
                            // outer catch swallows it before any field changes. Example for 2024:
                            // "2021" gives 01.01.2021 to 31.12.2021 and Jahr_3, while "2023" gives
                            // Bereich because a distance of 1 has no member.
                            int j1 = Convert.ToInt16(sBereich);
                            int j2 = d.Year;
                            mFrom = new DateTime(j1, 1, 1);
                            mTo = new DateTime(j1, 12, 31);
                            switch (j2 - j1)
                            {
                                case 2:
                                    mBereich = eBereich.Jahr_2;
                                    break;
                                case 3:
                                    mBereich = eBereich.Jahr_3;
                                    break;
                                case 4:
                                    mBereich = eBereich.Jahr_4;
                                    break;
                                case 5:
                                    mBereich = eBereich.Jahr_5;
                                    break;
                                case 6:
                                    mBereich = eBereich.Jahr_6;
                                    break;
                                case 7:
                                    mBereich = eBereich.Jahr_7;
                                    break;
                                case 8:
                                    mBereich = eBereich.Jahr_8;
                                    break;
                                default:
                                    mBereich = eBereich.Bereich;
                                    break;
                            }
                        }
                        else if (sBereich.Length == 6)
                        {
                            // Six characters are taken as an enum name such as "Jahr 3" from
                            // SetBereichFromIndex or GetBereich(eBereich). The digit at index 5
                            // counts years back, so in 2024 it selects 2021. The code also
                            // replaces btn's item and text with "2021", so Bereich afterwards
                            // reads the year.
                            int j1 = d.Year - Convert.ToInt16(sBereich.Substring(5));
                            int j2 = d.Year;
                            mFrom = new DateTime(j1, 1, 1);
                            mTo = new DateTime(j1, 12, 31);
                            btn.Items.Clear();
                            btn.Items.Add(j1.ToString());
                            btn.SelectedIndex = 0;
                            btn.Text = j1.ToString();
                            switch (j2 - j1)
                            {
                                case 2:
                                    mBereich = eBereich.Jahr_2;
                                    break;
                                case 3:
                                    mBereich = eBereich.Jahr_3;
                                    break;
                                case 4:
                                    mBereich = eBereich.Jahr_4;
                                    break;
                                case 5:
                                    mBereich = eBereich.Jahr_5;
                                    break;
                                case 6:
                                    mBereich = eBereich.Jahr_6;
                                    break;
                                case 7:
                                    mBereich = eBereich.Jahr_7;
                                    break;
                                case 8:
                                    mBereich = eBereich.Jahr_8;
                                    break;
                                default:
                                    mBereich = eBereich.Bereich;
                                    break;
                            }
                        }
                        else if (sBereich.Length > 22)
                        {
                            try
                            {
                                // Typed ranges of more than 22 characters: the start is the first
                                // ten characters and the end the text from index 13. Parse
                                // failures are swallowed, and mBereich still becomes Zeitraum.
                                mFrom = Convert.ToDateTime(sBereich.Substring(0, 10));
                                if (bBisHeute) mTo = DateTime.Now;
                                else
                                {
                                    if (sBereich.IndexOf("aktuel") > 0) mTo = DateTime.Now;
                                    else mTo = Convert.ToDateTime(sBereich.Substring(13));
                                }
                                mTo = Convert.ToDateTime(sBereich.Substring(13));
                            }
                            catch { }
                            mBereich = eBereich.Zeitraum;
                        }
                        else if (sBereich.IndexOf("Heute") > 0)
                        {
                            try
                            {
                                // A text containing Heute after its start, e.g. "01.03.2024 -
                                // Heute", runs from the parsed start to DateTime.Now, which unlike
                                // d carries the time of day.
                                DateTime.TryParse(sBereich.Substring(0, 10), out mFrom);
                                mTo = DateTime.Now;
                            }
                            catch { }
                            mBereich = eBereich.Zeitraum;
                        }
                        else if (sBereich == eBereich.Zeitraum.ToString())
                        {
                            // The literal "Zeitraum", e.g. from BereichNumber = 99, restores the
                            // Umsatz range; in other modes this text changes nothing.
                            if (Modus == eModus.Umsatz)
                            {
                                try
                                {
                                    mFrom = mUmsFrom;
                                    mTo = mUmsTo;
                                }
                                catch { }
                                mBereich = eBereich.Zeitraum;
                            }
                        }
                        // In Umsatz mode, mUmsFrom and mUmsTo take the result of every
                        // default-branch text, and the UmsDatum properties then return it. Fixed
                        // menu texts handled by the cases above do not update them.
                        if (Modus == eModus.Umsatz)
                        {
                            mUmsFrom = mFrom;
                            mUmsTo = mTo;
                        }
                        break;
                }
            }
            catch { }
        }

        /// <summary>
        /// Months 1 to 3 give 1, 4 to 6 give 2, 7 to 9 give 3 and 10 to 12 give 4.
        /// </summary>
        private int GetQuarter(DateTime date)
        {
            if (date.Month >= 4 && date.Month <= 6) return 2;
            else if (date.Month >= 7 && date.Month <= 9) return 3;
            else if (date.Month >= 10 && date.Month <= 12) return 4;
            else return 1;
        }
        /// <summary>
        /// Empties the menu and drops the reference to the ComboBox. Afterwards any member that
        /// uses btn throws; most of them catch that and either report it or swallow it.
        /// </summary>
        private void Close()
        {
            btn.ContextMenu.Items.Clear();
            btn = null;
        }
        /// <summary>
        /// Each defined number maps to the eBereich member of the same value and any other number
        /// to Bereich; the member name with spaces then goes through SetBereich. Example: 14 gives
        /// "Jahr 2", which GetBereich turns into the year two back and shows in btn. An unknown
        /// number shows "Bereich", which GetBereich does not match, so mFrom and mTo keep their
        /// values.
        /// </summary>
        private void SetBereichFromIndex(int ind)
        {
            switch (ind)
            {
                case 0: mBereich = eBereich.letzte_12_Monate; break;
                case 1: mBereich = eBereich.aktuelles_Kalenderjahr; break;
                case 2: mBereich = eBereich.letztes_Kalenderjahr; break;
                case 3: mBereich = eBereich.aktueller_Monat; break;
                case 4: mBereich = eBereich.letzter_Monat; break;
                case 5: mBereich = eBereich.letzte_6_Monate; break;
                case 6: mBereich = eBereich.letzte_3_Monate; break;
                case 7: mBereich = eBereich.aktuelles_Quartal; break;
                case 8: mBereich = eBereich.letztes_Quartal; break;
                case 9: mBereich = eBereich.heute; break;
                case 10: mBereich = eBereich.gestern; break;
                case 11: mBereich = eBereich.letzte_14_Tage; break;
                case 12: mBereich = eBereich.letzte_30_Tage; break;
                case 13: mBereich = eBereich.alle; break;
                case 14: mBereich = eBereich.Jahr_2; break;
                case 15: mBereich = eBereich.Jahr_3; break;
                case 16: mBereich = eBereich.Jahr_4; break;
                case 17: mBereich = eBereich.Jahr_5; break;
                case 18: mBereich = eBereich.letzte_60_Tage; break;
                case 19: mBereich = eBereich.letzte_90_Tage; break;
                case 20: mBereich = eBereich.letzte_18_Monate; break;
                case 21: mBereich = eBereich.letzte_24_Monate; break;
                case 22: mBereich = eBereich.letzte_7_Tage; break;
                case 23: mBereich = eBereich.letzte_2_Monate; break;
                case 24: mBereich = eBereich.letzte_4_Monate; break;
                case 25: mBereich = eBereich.vorletzter_Monat; break;
                case 26: mBereich = eBereich.letzte_9_Monate; break;
                case 27: mBereich = eBereich.letzte_13_Monate; break;
                case 28: mBereich = eBereich.Jahr_6; break;
                case 29: mBereich = eBereich.Jahr_7; break;
                case 30: mBereich = eBereich.Jahr_8; break;
                case 31: mBereich = eBereich.aktuelles_und_letztes_Jahr; break;
                case 99: mBereich = eBereich.Zeitraum; break;
                default: mBereich = eBereich.Bereich; break;
            }
            SetBereich(mBereich.ToString().Replace("_", " "));
        }

        /// <summary>
        /// Closes the ComboBox's own drop-down and opens the context menu instead, so a range is
        /// always picked from the menu. sender must be the ComboBox. Before Init has run,
        /// ContextMenu is null, and the resulting exception appears in a message box.
        /// </summary>
        private void btn_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                btn.IsDropDownOpen = false; ;
                ((ComboBox)sender).ContextMenu.IsOpen = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Ein Fehler ist aufgetreten::\r\n" + ex.ToString(), "MibelixNetBereich:Mouse Down", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

    }
}
