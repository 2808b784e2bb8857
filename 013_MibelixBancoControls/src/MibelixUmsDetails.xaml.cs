using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Mibelix.Banco.Controls
{
    /// <summary>
    /// Detailzeilen eines Umsatzes im RowDetailsTemplate des Umsatz-Grids (MibelixUmsGrid_Detail).
    /// DataContext ist der Umsatz der Zeile; gezeigt werden seine Details (Kategorie, Name,
    /// Verwendungszweck-Teile) bzw. seine Splitbuchungen, jeweils unter den Spalten Kategorie,
    /// Name, Verwendungszweck (und Betrag) des Grids, in dem das Control steht.
    /// </summary>
    public partial class MibelixUmsDetails : UserControl, INotifyPropertyChanged
    {
        #region Deklarationen
        private Visibility mKontoColumnVisibility = Visibility.Visible;
        #endregion

        public MibelixUmsDetails()
        {
            InitializeComponent();
            this.Loaded += (s, e) => SetColumns();
        }

        #region Spaltenlage (gebunden im XAML)
        public double LinksKategorie { get; private set; }
        public double BreiteKategorie { get; private set; }
        public double LinksName { get; private set; }
        public double BreiteName { get; private set; }
        public double LinksVWZ { get; private set; }
        public double BreiteVWZ { get; private set; }
        public double LinksBetrag { get; private set; }
        public double BreiteBetrag { get; private set; }
        /// <summary>Breite aller sichtbaren Spalten; bis zum ersten SetColumns automatisch.</summary>
        public double Gesamtbreite { get; private set; } = double.NaN;

        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region public
        /// <summary>
        /// Sichtbarkeit der Spalte "Konto" im Grid; die Lage der Detailspalten wird danach neu
        /// berechnet, weil die Spalte Konto vor Kategorie, Name und Verwendungszweck steht.
        /// </summary>
        public Visibility KontoColumnVisibility
        {
            get { return mKontoColumnVisibility; }
            set
            {
                mKontoColumnVisibility = value;
                SetColumns();
            }
        }

        /// <summary>
        /// Übernimmt Lage und Breite der Spalten Kategorie, Name, Verwendungszweck und Betrag aus
        /// dem DataGrid, in dessen Zeile das Control steht (Reihenfolge nach DisplayIndex, nur
        /// sichtbare Spalten; "Konto" zählt nur, wenn KontoColumnVisibility sichtbar ist).
        /// </summary>
        public void SetColumns()
        {
            DataGrid grid = FindParentGrid(this);
            if (grid == null) return;

            double dLinks = 0;
            foreach (DataGridColumn col in grid.Columns.OrderBy(c => c.DisplayIndex))
            {
                string sHeader = col.Header == null ? "" : col.Header.ToString();
                if (col.Visibility != Visibility.Visible) continue;
                if (sHeader == "Konto" && mKontoColumnVisibility != Visibility.Visible) continue;

                double dBreite = col.ActualWidth;
                switch (sHeader)
                {
                    case "Kategorie":
                        LinksKategorie = dLinks; BreiteKategorie = dBreite;
                        break;
                    case "Name":
                        LinksName = dLinks; BreiteName = dBreite;
                        break;
                    case "Verwendungszweck":
                        LinksVWZ = dLinks; BreiteVWZ = dBreite;
                        break;
                    case "Betrag":
                        LinksBetrag = dLinks; BreiteBetrag = dBreite;
                        break;
                }
                dLinks += dBreite;
            }
            Gesamtbreite = dLinks;

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(""));
        }

        /// <summary>
        /// bShowDetails / bShowDetailsExtended: Detailzeilen zeigen; bIsSplit: statt der
        /// Detailzeilen die Splitbuchungen zeigen.
        /// </summary>
        public void SetDetails(bool bShowDetails, bool bShowDetailsExtended, bool bIsSplit)
        {
            icDetails.Visibility = ((bShowDetails || bShowDetailsExtended) && !bIsSplit) ? Visibility.Visible : Visibility.Collapsed;
            icSplit.Visibility = bIsSplit ? Visibility.Visible : Visibility.Collapsed;
            SetColumns();
        }

        /// <summary>
        /// Folgt dem waagerechten Bildlauf des Grids, damit die Detailspalten unter ihren
        /// Spalten bleiben.
        /// </summary>
        public void SetScrollBar(double hOffset)
        {
            svDetails.ScrollToHorizontalOffset(hOffset);
        }
        #endregion

        private static DataGrid FindParentGrid(DependencyObject child)
        {
            DependencyObject parent = VisualTreeHelper.GetParent(child);
            while (parent != null && !(parent is DataGrid))
                parent = VisualTreeHelper.GetParent(parent);
            return parent as DataGrid;
        }
    }
}
