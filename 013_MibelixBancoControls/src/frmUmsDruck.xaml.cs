/*
 * Dialog for choosing a date range in one of four ways: a single day, a month, a from/to pair or a
 * calendar year. The result is exposed through Von, Bis and the display text Bereich. Each
 * picker's handler recomputes the range. Clicking or changing a picker checks its radio button,
 * and each radio button's Checked handler reruns its picker's handler with null arguments, so
 * switching mode reapplies that mode's current selection. DialogResult becomes true only through
 * the "ok" path.
 */
namespace Mibelix.Banco.Controls
{
    using System;
    using System.Windows;
    using System.Windows.Input;

    /// <summary>
    /// Interaction logic for frmUmsDruck.xaml
    /// </summary>
    public partial class frmUmsDruck : Window
    {
        #region const

        #region public properties

        /// <summary>
        /// Init copies Owner during construction, before a caller can assign it, so this holds
        /// Owner's default value.
        /// </summary>
        public Window ThisOwner = null;
        
        #endregion
        
        #endregion
        
        #region private members

        /// <summary>
        /// These hold the chosen range and are overwritten by whichever handler ran last.
        /// </summary>
        private DateTime _von = DateTime.Today;
        private DateTime _bis = DateTime.Today;

        /// <summary>
        /// Stays false until Init finishes, so the date handlers ignore changes raised while the
        /// XAML loads. The year handler does not check it.
        /// </summary>
        private bool mbLoaded = false;
        private string mBereich = "";

        #endregion
        
        #region private Methodes

        public frmUmsDruck()
        {
            InitializeComponent();
           
            Init();
        }

        private void Init()
        {
            ThisOwner = this.Owner;

            // Combo positions equal years back. With current year Y, index 2 shows Y-2 and index
            // 11, the last one, shows Y-11. cboJahr_SelectionChanged relies on this to compute
            // jahr - SelectedIndex.
            int jahr = DateTime.Now.Year;
            this.cboJahr.Items.Add("aktuelles Kalenderjahr");
            this.cboJahr.Items.Add("letztes Kalenderjahr");
            for (int i = 2; i < 12; i++)
                this.cboJahr.Items.Add((jahr - i).ToString());
            this.cboJahr.SelectedIndex = 0;
            // The lower-case values match the cases in tbUnten_Click.
            this.tbUnten.Add("OK", "ok");
            this.tbUnten.Add("Abbrechen", "cancel");

            mbLoaded = true;
        }

        #endregion
        
        #region public property

        public DateTime Von
        {
            get
            {
                return _von;
            }
        }

        public DateTime Bis
        {
            get
            {
                return _bis;
            }
        }

        public string Bereich
        {
            get
            {
                return mBereich;
            }
        }
        
        #endregion

        #region events

        /// <summary>
        /// Only "ok" sets DialogResult to true. "cancel" or an unknown key just closes, so
        /// ShowDialog returns false.
        /// </summary>
        private void tbUnten_Click(string key)
        {
            switch (key)
            {
                case "ok":
                    this.DialogResult = true;
                    break;
                case "cancel":
                    break;
            }
            this.Close();
        }

        /// <summary>
        /// The preview event fires before the picker handles the click, so the mode switches even
        /// if the date then stays the same.
        /// </summary>
        private void dtMonth_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.rbMonth.IsChecked = true;
        }

        private void dtDay_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.rbDay.IsChecked = true;
        }

        private void dtVon_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.rbVon.IsChecked = true;
        }

        /// <summary>
        /// If rbMonth was unchecked, checking it runs rbMonth_Checked, which re-enters this method.
        /// The range is then computed twice with the same result.
        /// </summary>
        private void dtMonth_SelectedDateChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            this.rbMonth.IsChecked = true;
            if (mbLoaded && dtMonth.SelectedDate.HasValue)
            {
                DateTime dt = (DateTime)this.dtMonth.SelectedDate;
                // Picking day 17 gives AddDays(-16), which is the 1st. The end date uses
                // DaysInMonth, so February in a leap year ends on the 29th. Setting both pickers
                // also runs their handlers, which update _von, _bis and Bereich.
                this.dtVon.SelectedDate = dt.Date.AddDays(-dt.Day + 1);
                this.dtBis.SelectedDate = new DateTime(dt.Year, dt.Month, DateTime.DaysInMonth(dt.Year, dt.Month));
                _von = (DateTime)dtVon.SelectedDate;
                _bis = (DateTime)dtBis.SelectedDate;
                // This overwrites the "from - to" text the picker handlers just wrote with the
                // month name in the current culture, followed by the four-digit year.
                mBereich = _von.ToString("MMMM yyyy");
            }
        }

        /// <summary>
        /// A single-day range, with _bis equal to _von. The radio button is checked by the preview
        /// mouse handler, not here.
        /// </summary>
        private void dtDay_SelectedDateChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (mbLoaded && dtDay.SelectedDate.HasValue)
            {
                _von = (DateTime)this.dtDay.SelectedDate;
                _bis = _von;
                mBereich = _von.ToString("dd.MM.yyyy");
            }
        }

        /// <summary>
        /// Combines the new start with whatever _bis holds, which may come from another mode until
        /// dtBis changes.
        /// </summary>
        private void dtVon_SelectedDateChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (mbLoaded && dtVon.SelectedDate.HasValue)
            {
                _von = (DateTime)this.dtVon.SelectedDate;
                mBereich = _von.ToString("dd.MM.yyyy") + " - " + _bis.ToString("dd.MM.yyyy");
            }
        }

        private void dtBis_SelectedDateChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (mbLoaded && dtBis.SelectedDate.HasValue)
            {
                _bis = (DateTime)this.dtBis.SelectedDate;
                mBereich = _von.ToString("dd.MM.yyyy") + " - " + _bis.ToString("dd.MM.yyyy");
            }
        }

        #endregion

        #region Window

        /// <summary>
        /// Return goes through the same path as the OK button and is marked handled so the focused
        /// control does not also act on it. Escape closes without setting DialogResult.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                this.tbUnten_Click("ok");
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
                this.Close();
        }


        #endregion

        /// <summary>
        /// There is no mbLoaded guard here. For index 5, for example, the range runs from 1 January
        /// to 31 December of Y-5, and Bereich is that year as digits.
        /// </summary>
        private void cboJahr_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            this.rbJahr.IsChecked = true;
            int jahr = DateTime.Today.Year;
            switch (this.cboJahr.SelectedIndex)
            {
                case 0:
                    _von = new DateTime(jahr, 1, 1);
                    _bis = new DateTime(jahr, 12, 31);
                    mBereich = "aktuelles Kalenderjahr";
                    break;
                case 1:
                    _von = new DateTime(jahr - 1, 1, 1);
                    _bis = new DateTime(jahr - 1, 12, 31);
                    mBereich = "letztes Kalenderjahr";
                    break;
                default:
                    int i = this.cboJahr.SelectedIndex;
                    _von = new DateTime(jahr - i, 1, 1);
                    _bis = new DateTime(jahr - i, 12, 31);
                    mBereich = (jahr - i).ToString();
                    break;
            }
        }

        /// <summary>
        /// With null arguments the handler reads only the picker, so the day it already holds
        /// becomes the range.
        /// </summary>
        private void rbDay_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            dtDay_SelectedDateChanged(null, null);
        }

        private void rbMonth_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            dtMonth_SelectedDateChanged(null, null);
        }

        /// <summary>
        /// The last line rebuilds Bereich from the stored values in case either picker has no date
        /// and its handler skipped.
        /// </summary>
        private void rbVon_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            dtVon_SelectedDateChanged(null, null);
            dtBis_SelectedDateChanged(null, null);
            mBereich = _von.ToString("dd.MM.yyyy") + " - " + _bis.ToString("dd.MM.yyyy");
        }

        private void rbJahr_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            cboJahr_SelectionChanged(null, null);
        }
    
    }
}
