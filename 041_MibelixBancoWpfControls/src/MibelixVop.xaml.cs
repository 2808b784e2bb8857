/*
 * Displays one payment's name-check result as a collapsible row. Daten takes a MibelixPSRAuftrag,
 * and SetDaten writes its result text, a payment summary and four detail fields into the XAML
 * controls, then colours the status label by the result code. If no name came back and the code is
 * RVNA, a free-text message replaces the detail fields. The expand image switches between a
 * 22-pixel header and a 90-pixel view, and Expand drives the same handler. The checkbox and
 * isSelected keep _isSelected in step from both directions.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Mibelix.Banco.Controls;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Parser;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.WpfControls
{
    /// <summary>
    /// Interaction logic for MibelixVop.xaml
    /// </summary>
    public partial class MibelixVop : UserControl
    {
        public delegate void EntrySelectedEventHandler(object sender, Entry e);

        /// <summary>
        /// Pack URIs into the application's resources. The minus image is shown while the row is
        /// expanded and the plus image while it is collapsed.
        /// </summary>
        Uri uriPlus = new Uri("pack://application:,,,/MIBELIXBanCo10;component/Images/plus.gif", UriKind.Absolute);
        Uri uriMinus = new Uri("pack://application:,,,/MIBELIXBanCo10;component/Images/minus.gif", UriKind.Absolute);

        private bool _isSelected = false;
        /// <summary>
        /// True means collapsed. The click handler picks the image and then flips this flag, so the
        /// value stored before a call decides the new state: true expands and false collapses.
        /// </summary>
        private bool bPlus = false;

        MibelixPSRAuftrag mDaten = null;

        public event TextChangedEventHandler TextChanged;

        public MibelixVop()
        {
            InitializeComponent();
            this.DataContext = Mibelix.Banco.Grids.Global.grdCustom;
        }

        /// <summary>
        /// The value must not be null, because the setter passes it straight to SetDaten, which
        /// reads its members at once.
        /// </summary>
        public MibelixPSRAuftrag Daten { get { return mDaten; } set { mDaten = value; SetDaten(mDaten); } }
        /// <summary>
        /// Stores the flag and runs the click handler, which flips it. So Expand(true) ends
        /// expanded and returns false, and Expand(false) ends collapsed and returns true. The
        /// handler never reads its null sender or args.
        /// </summary>
        public bool Expand(bool bExpand) {
            bPlus = bExpand;
            imgExpand_PreviewMouseLeftButtonUp(null, null);
            return bPlus;
        }

        /// <summary>
        /// Reports whether the checkbox is shown, and SetDaten hides it when no name came back.
        /// IsVisible is also false while the control is not loaded or an ancestor is hidden.
        /// </summary>
        public bool HasName { get { return chk.IsVisible; } }

        public bool isSelected {
            get {
                return _isSelected;
            }
            set {
                _isSelected = value;
                // Setting IsChecked from code does not raise Click, so this does not loop back
                // through chk_Click.
                chk.IsChecked = _isSelected;
            }
        }

        /// <summary>
        /// Turns a result code into its display text. Any other code, null included, is returned
        /// unchanged.
        /// </summary>
        private string Pruefergebnis(string code) {
            switch (code) {
                case "RCVC":
                    return "Match = Übereinstimmung";
                case "RVNM":
                    return "No Match = keine Übereinstimmung";
                case "RVMC":
                    return "Close Match = Teilweise Übereinstimmung";
                case "RVNA":
                    return "Sonstiger Grund: ";
                default:
                    return code;
            }
        }

        /// <summary>
        /// A code outside these four leaves the background as it was: either the XAML default or
        /// the colour from an earlier call.
        /// </summary>
        private void ZeigeStatus(string code) {
            switch (code) {
                case "RCVC":
                    lblInfo.Background = Brushes.Green;
                    break;
                case "RVNM":
                    lblInfo.Background = Brushes.Red;
                    break;
                case "RVMC":
                    lblInfo.Background = Brushes.Orange;
                    break;
                case "RVNA":
                    lblInfo.Background = Brushes.Orange;
                    break;
            }

        }

        private void SetDaten(MibelixPSRAuftrag daten) {
            lblInfo.Content = Pruefergebnis(daten.Reason);
            // The purpose text goes through MibelixProcs.Left with a length of 40 before it is
            // joined into the summary line.
            lblDaten.Content = "Auftrag für " + daten.Auftrag.Empfaenger + ", Betrag " + Mibelix.Banco.Procs.MibelixProcs.FormatBetragOut(daten.Auftrag.Betrag.Wert) + " " + daten.Auftrag.Betrag.Waehrung + " Betreff " + Mibelix.Banco.Procs.MibelixProcs.Left(daten.Auftrag.Verwendungszweck, 40);
            // With no returned name and RVNA, there is nothing to compare. The institute's reason
            // text is shown in tbText instead of the four fields, and the checkbox is hidden and
            // cleared so the row cannot be selected.
            if (string.IsNullOrEmpty(daten.Name) && daten.Reason == "RVNA") {
                grdText.Visibility = Visibility.Visible;
                tbText.Text = "Das Institut hat gemeldet:" + Environment.NewLine + daten.ReasonAsString;
                // Hidden, unlike Collapsed, keeps the checkbox's layout space.
                chk.Visibility = Visibility.Hidden;
                chk.IsChecked = false;
            }
            else {
                vop1.Data = daten.Auftrag.GegenKonto.IBAN;
                vop2.Data = daten.Auftrag.Empfaenger;
                // A missing name with any other code still fills the fields, using a placeholder
                // for the name. The checkbox is hidden, but IsChecked is left as it was.
                if (string.IsNullOrEmpty(daten.Name)) {
                    vop3.Data = "(wurde nicht übermittelt)";
                    chk.Visibility = Visibility.Hidden;
                }
                else {
                    vop3.Data = daten.Name;
                }
                vop4.Data = daten.ReasonAsString;
                // Setting Reason makes that field recolour its text by this code.
                vop4.Reason = daten.Reason;
            }
            ZeigeStatus(daten.Reason);
        }

        private void btnName_Click(object sender, RoutedEventArgs e) {
        }

        private void imgExpand_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            BitmapImage bi = new BitmapImage();
            bi.BeginInit();
            if(bPlus)
                bi.UriSource = uriMinus;
            else
                bi.UriSource = uriPlus;
            bi.EndInit();

            imgExpand.Source = bi;

            bPlus = !bPlus;
            if (bPlus) {
                // Collapsed: the detail row gets zero height and the control shrinks to the
                // 22-pixel header. Expanded: the row is given a star height again and the control
                // grows to 90 pixels.
                grdMain.RowDefinitions[1].Height = new GridLength(0);
                this.Height = 22;
            }
            else {
                grdMain.RowDefinitions[1].Height = new GridLength(1, GridUnitType.Star);
                this.Height = 90;
            }
            grdData.Visibility = (bPlus ? (Visibility.Collapsed) : (Visibility.Visible));
        }

        private void chk_Click(object sender, RoutedEventArgs e) {
            // Reading .Value assumes a two-state checkbox, so IsChecked is never null here.
            _isSelected = chk.IsChecked.Value;
        }

    }
}
