/*
 * Shows a MibelixUmsatz in a drop-down panel, bdDrop. When it expands, the panel is lifted out of
 * grdMain into a PopupAdorner and its height is animated; when it collapses, the height shrinks
 * back. Update binds the record, optionally sets the margin, colours the amount and then expands.
 * Clicks on the control toggle the panel, and the close image collapses it and blocks all later
 * updates. The header takes its colour from the page value, and the move image raises
 * BtnMoveClicked for the host. The text boxes select all on a plain click and copy the selection
 * on Ctrl+C.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Mibelix.Banco.Option;
using Mibelix.Banco.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Mibelix.Banco.Procs;
using Mibelix.Banco.DockControls;

namespace Mibelix.Banco.Grids
{
    /// <summary>
    /// Interaction logic for ExpandableDetails_Ums.xaml
    /// </summary>
    public partial class ExpandableDetails_Ums : UserControl
    {
        /// <summary>
        /// Set once Expand has shown the panel and cleared by Collapse; only CollapseOptions reads
        /// it, while the click toggle checks bdDrop's visibility instead.
        /// </summary>
        private bool mExpanded = false;
        /// <summary>
        /// Set by the close image; from then on Update returns at once, so later records are
        /// neither bound nor shown.
        /// </summary>
        private bool bCollapsed = false;

        public Uri uriObenRechts = new Uri("pack://application:,,,/MIBELIXBanCo10;component/Resources/oben_rechts.png", UriKind.Absolute);
        public Uri uriObenLinks = new Uri("pack://application:,,,/MIBELIXBanCo10;component/Resources/oben_links.png", UriKind.Absolute);
        public Uri uriUntenRechts = new Uri("pack://application:,,,/MIBELIXBanCo10;component/Resources/unten_rechts.png", UriKind.Absolute);
        public Uri uriUntenLinks = new Uri("pack://application:,,,/MIBELIXBanCo10;component/Resources/unten_links.png", UriKind.Absolute);
        /// <summary>
        /// Default page for the header colour until the Page setter replaces it.
        /// </summary>
        Mibelix.Banco.Option.BralaLia.mibelixPages page = Mibelix.Banco.Option.BralaLia.mibelixPages.segment;
        public event EventHandler BtnMoveClicked;

        public ExpandableDetails_Ums()
        {
            // Required to initialize variables
            InitializeComponent();
            // Header strip and label share the page colour; the white foreground is set only here
            // and stays when Page changes.
            spTop.Background = BralaLia.GetPageColor(page);
            lblTop.Background = BralaLia.GetPageColor(page);
            lblTop.Foreground = System.Windows.Media.Brushes.White;

            // The panel takes its background and border from the shared grid settings once, at
            // construction.
            bdDrop.Background = Global.grdCustom.Hintergrund;
            bdDrop.BorderBrush = Global.grdCustom.TextFarbe;
        }

        /// <summary>
        /// Binds the record to spExop, applies mrgn only when bMargin is true, colours the amount
        /// and expands; if the panel is already visible, Expand leaves it as it is.
        /// </summary>
        public void Update(MibelixUmsatz ums, Thickness mrgn, bool bMargin)
        {
            if (bCollapsed) return;
            spExop.DataContext = ums;
            if (bMargin) this.Margin = mrgn;

            // A negative amount such as -12.50 gets the negative brush; zero and positive amounts
            // use the normal text colour.
            txtBetrag.Foreground = ums.Betrag < 0 ? Global.grdCustom.NegativerBetrag : Global.grdCustom.TextFarbe;
            Expand();
        }

        public BralaLia.mibelixPages Page
        {
            set
            {
                page = value;
                spTop.Background = BralaLia.GetPageColor(page);
                lblTop.Background = BralaLia.GetPageColor(page);
            }
        }
        public int MoveImage
        {
            set
            {
                // Only the values 0 to 3 set a source; any other value reaches EndInit with
                // UriSource unset.
                BitmapImage bi = new BitmapImage();
                bi.BeginInit();
                switch (value )
                {
                    case 0:
                        bi.UriSource = uriObenRechts;
                        break;
                    case 1:
                        bi.UriSource = uriObenLinks;
                        break;
                    case 2:
                        bi.UriSource = uriUntenLinks;
                        break;
                    case 3:
                        bi.UriSource = uriUntenRechts;
                        break;
                }
                bi.EndInit();
                imgMove.Source = bi;
            }
        }

        public Visibility SetVisibility 
        {
            set
            {
                this.bdDrop.Visibility = value;
            }
        }
        public void ExpandOptions()
        {
            Expand();
        }
        public void CollapseOptions()
        {
            // Skips the animation when no Expand has succeeded since the last collapse.
            if (!mExpanded) return;
            Collapse();
        }
        public void SetMaxHeight(double maxHeight)
        {
        }

        /// <summary>
        /// Returns early if the panel is already visible; any exception on the way leaves mExpanded
        /// false.
        /// </summary>
        void Expand()
        {
            if (bdDrop.Visibility == Visibility.Visible) return;
            try
            {
                this.RenderTransformOrigin = new Point(0.5, 0.5);

                bdDrop.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
                // FillBehavior.Stop drops the animated value when the quarter second ends, so the
                // height falls back to the panel's own value instead of staying at 100.
                DoubleAnimation animation = new DoubleAnimation(0, 100, new Duration(TimeSpan.FromSeconds(0.25)), FillBehavior.Stop);

                // A WPF element can have only one parent, so bdDrop must leave grdMain before the
                // adorner can host it.
                grdMain.Children.Remove(bdDrop);
                PopupAdorner window = new PopupAdorner(this, bdDrop, new Vector(0, 0));
                bdDrop.Visibility = Visibility.Visible;
                window.Show();
                bdDrop.BeginAnimation(FrameworkElement.HeightProperty, animation);
                mExpanded = true;
            }
            catch
            {
                mExpanded = false;
            }
        }

        /// <summary>
        /// Hides the panel only in Completed, but clears mExpanded at once; Visibility stays
        /// Visible during the quarter second, so a click in that time calls Collapse again.
        /// </summary>
        void Collapse()
        {
            DoubleAnimation animation = new DoubleAnimation(bdDrop.ActualHeight, 0, new Duration(TimeSpan.FromSeconds(0.25)), FillBehavior.Stop);
            animation.Completed += (s, ev) =>
            {
                bdDrop.Visibility = Visibility.Collapsed;
            };
            bdDrop.BeginAnimation(FrameworkElement.HeightProperty, animation);
            mExpanded = false;
        }
        #region events

        /// <summary>
        /// Click Expand / Collapse
        /// </summary>
        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Toggles on bdDrop's visibility, not on mExpanded.
            if (bdDrop.Visibility == Visibility.Visible) Collapse();
            else Expand();
        }

        private void bdDrop_MouseLeave(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Move Grid
        /// </summary>
        private void imgMove_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Passes the mouse event args through so the host can react to the move request.
            BtnMoveClicked?.Invoke(this, e);
        }

        private void imgClose_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The flag is set first, so an Update arriving during the collapse animation cannot
            // expand the panel again.
            bCollapsed = true;
            Collapse();
        }
        private void imgMove_MouseEnter(object sender, MouseEventArgs e)
        {
            // OverrideCursor applies to the whole application, so MouseLeave must reset it.
            Mouse.OverrideCursor = Cursors.Hand; ;
        }

        private void imgMove_MouseLeave(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Arrow;
        }
        #endregion

        private void TextBox_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            TextBox txtBox = sender as TextBox;
            // A plain click leaves a selection of 0 or 1 characters and selects all; a dragged
            // selection of 2 or more characters is kept.
            if (txtBox.SelectionLength < 2) txtBox.SelectAll();
        }

        /// <summary>
        /// Copy to clipboard
        /// </summary>
        private void txtBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var txtBox = sender as TextBox;
            if (txtBox != null)
            {
                // Either Ctrl key together with C copies the current selection through
                // MibelixProcs; other keys pass through untouched.
                if (e.KeyboardDevice.IsKeyDown(Key.LeftCtrl) || e.KeyboardDevice.IsKeyDown(Key.RightCtrl))
                {
                    switch (e.Key)
                    {
                        case Key.C:
                            MibelixProcs.SetClipboardText(txtBox.SelectedText);
                            break;
                    }
                }
            }
        }
    }
}
