/*
 * Shows a summary panel with a title plus income, expense and difference amounts, and pops the
 * amounts border out as an adorner over the control with a short grow animation. Update stores the
 * currency and fills the labels through ShowSums, which opens the panel, unless the close icon has
 * set bCollapsed; CollapseOptions clears that flag again. The first expand moves bdDrop out of
 * grdMain into a PopupAdorner that is kept, so later expands only make it visible and rerun the
 * animation. The icons raise BtnMoveClicked, copy the sums to the clipboard as aligned text, or
 * shut the panel.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Mibelix.Banco.Option;
using System.Windows.Media.Imaging;
using Mibelix.Banco.DockControls;

namespace Mibelix.Banco.Grids
{
    public partial class ExpandableSum : UserControl
    {
        /// <summary>
        /// Colour of the header bar, which the Page setter recolours through
        /// BralaLia.GetPageColor.
        /// </summary>
        private BralaLia.mibelixPages page = BralaLia.mibelixPages.Active;
        /// <summary>
        /// Set true by an Expand that gets through without an exception and false by Collapse or a
        /// failed Expand; CollapseOptions reads it to decide whether to animate closed.
        /// </summary>
        private bool mExpanded = false;
        // bdDrop can have only one visual parent, so its adorner is made once and kept.
        private PopupAdorner mPopup = null;
        /// <summary>
        /// Appended directly after every amount, so it carries its own leading space; each Update
        /// replaces it with the Waehrung argument.
        /// </summary>
        private string KontoWaehrung = " EUR";

        public ExpandableSum()
        {
            this.InitializeComponent();
            lblTop.Background = BralaLia.GetPageColor(page);
            lblTop.Foreground = Brushes.White;

            bdDrop.Background = Global.grdCustom.Hintergrund;
            bdDrop.BorderBrush = Global.grdCustom.TextFarbe;
            lblE.Foreground = Global.grdCustom.TextFarbe;
            lblEin.Foreground = Global.grdCustom.TextFarbe;
            lblS.Foreground = Global.grdCustom.TextFarbe;
        }

        /// <summary>
        /// Set by the close icon; while true, Update returns at once and the labels keep their last
        /// values until CollapseOptions clears it.
        /// </summary>
        private bool bCollapsed = false;

        public void Update(string sTop, string sEin, string sAus, string sSum, Thickness mrgn, bool bMargin, string Waehrung)
        {
            if (bCollapsed)
                return;

            // Must be stored before ShowSums, because the labels concatenate it onto each amount.
            KontoWaehrung = Waehrung;
            if( bMargin ) 
                this.Margin = mrgn;
            ShowSums(sTop, sEin, sAus, sSum);
        }

        private void ShowSums(string sTop, string sEin, string sAus, string sSum)
        {
            lblTop.Content = "Summierung: " + sTop;
            lblEin.Content = sEin + KontoWaehrung;
            lblAus.Content = sAus + KontoWaehrung;
            lblSum.Content = sSum + KontoWaehrung;

            // Any hyphen in the sum turns it red, e.g. "-12,50" is red and "12,50" uses the text
            // colour.
            lblSum.Foreground = (sSum.IndexOf("-") > -1 ? Brushes.Red : Global.grdCustom.TextFarbe);
            Expand();
        }

        public void ExpandOptions()
        {
            Expand();
        }

        public BralaLia.mibelixPages Page
        {
            set
            {
                page = value;
                lblTop.Background = BralaLia.GetPageColor(page);
            }
        }

        public Uri uriObenRechts = new Uri("pack://application:,,,/MIBELIXBanCo10;component/Resources/oben_rechts.png");
        public Uri uriObenLinks = new Uri("pack://application:,,,/MIBELIXBanCo10;component/Resources/oben_links.png");
        public Uri uriUntenRechts = new Uri("pack://application:,,,/MIBELIXBanCo10;component/Resources/unten_rechts.png");
        public Uri uriUntenLinks = new Uri("pack://application:,,,/MIBELIXBanCo10;component/Resources/unten_links.png");

        /// <summary>
        /// Maps 0 to uriObenRechts, 1 to uriObenLinks, 2 to uriUntenLinks and 3 to uriUntenRechts,
        /// and loads that image into imgMove.
        /// </summary>
        public int MoveImage
        {
            set
            {
                BitmapImage bImage = new BitmapImage();
                bImage.BeginInit();
                switch (value)
                {
                    case 0:
                        bImage.UriSource = uriObenRechts;
                        break;
                    case 1:
                        bImage.UriSource = uriObenLinks;
                        break;
                    case 2:
                        bImage.UriSource = uriUntenLinks;
                        break;
                    case 3:
                        bImage.UriSource = uriUntenRechts;
                        break;
                }
                bImage.EndInit();
                imgMove.Source = bImage;
            }
        }

        public void CollapseOptions()
        {
            // Collapse clears mExpanded, so this always clears bCollapsed: ShowSums collapses the
            // panel below two selected rows and the next Update shows the sums again. The close
            // icon keeps the panel shut until the next call here.
            if (mExpanded)
                Collapse();
            bCollapsed = mExpanded;
        }
        
        #region Toggle Options
        private void Expand()
        {
            // An open panel is left as it is; the grow animation runs only when it opens.
            if (bdDrop.Visibility == Visibility.Visible)
                return;
            try
            {
                // Drehpunkt in die Mitte des Objekts legen
                this.RenderTransformOrigin = new Point(0.5, 0.5);
                // Die ideale Größe des Controls herausfinden
                bdDrop.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

                // Height runs from 0 to 100 in 0.25 s; FillBehavior.Stop drops the animated value
                // afterwards, so the border returns to its non-animated height.
                DoubleAnimation da = new DoubleAnimation(0, 100, new Duration(TimeSpan.FromSeconds(0.25)), FillBehavior.Stop);

                // The adorner must get bdDrop without a second parent; after the first expand this
                // Remove finds nothing to remove.
                this.grdMain.Children.Remove(this.bdDrop);
                if (mPopup == null)
                {
                    mPopup = new PopupAdorner(this, this.bdDrop, new Vector(0, 0));
                    mPopup.Show();
                }
                // This is the visibility that the guard at the top checks, so it stays Visible
                // until Collapse's animation hides it.
                bdDrop.Visibility = Visibility.Visible;
                bdDrop.BeginAnimation(Border.HeightProperty, da);

                mExpanded = true;
            }
            catch
            {
                // A failed expand leaves the flag false, so CollapseOptions will not try to
                // collapse it.
                mExpanded = false;
            }
        }

        private void Collapse()
        {
            // Cleared before the animation so the flag is false even if starting the animation
            // throws.
            mExpanded = false;
            try
            {
                #region Methode via Animation ein- und ausblenden
                // Shrinks from the current rendered height to 0 in 0.05 s; only when it completes
                // is the border hidden, which lets the next Expand pass its guard.
                DoubleAnimation da = new DoubleAnimation(bdDrop.ActualHeight, 0, new Duration(TimeSpan.FromSeconds(0.05)), FillBehavior.Stop);
                da.Completed += (s, ev) => { bdDrop.Visibility = Visibility.Hidden; };
                this.bdDrop.BeginAnimation(Border.HeightProperty, da);
                #endregion
            }
            catch
            {
            }
        }

        /// <summary>
        /// Leaving the popup closes it without setting bCollapsed, so the next Update opens it
        /// again.
        /// </summary>
        private void bdDrop_MouseLeave(object sender, MouseEventArgs e)
        {
            Collapse();
        }
        #endregion Toggle Options

        public event EventHandler BtnMoveClicked;

        private void imgMove_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Copying the delegate first means the null check and the call see the same handler
            // list.
            EventHandler eh = BtnMoveClicked;
            if (eh != null)
            {
                eh(this, e);
            }
        }

        private void imgClose_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Unlike leaving with the mouse, this keeps the panel shut through later Update calls.
            bCollapsed = true;
            Collapse();
        }

        private void imgMove_MouseEnter(object sender, MouseEventArgs e)
        {
            // OverrideCursor applies to the whole application, so the matching MouseLeave must
            // reset it.
            Mouse.OverrideCursor = Cursors.Hand;
        }

        private void imgMove_MouseLeave(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        private void imgCopy_MouseEnter(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Hand;
        }

        private void imgCopy_MouseLeave(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        private void imgCopy_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Reads the labels back, so the copied amounts include the currency; {0,20}
            // right-aligns each in 20 characters, e.g. "100,00 EUR" gets ten leading spaces.
            string text = lblTop.Content.ToString();
            text += "\r\nSumme der Einnahmen:\t" + string.Format("{0,20}", lblEin.Content);
            text += "\r\nSumme der Ausgaben:\t" + string.Format("{0,20}", lblAus.Content);
            text += "\r\nDifferenz der Summen:\t" + string.Format("{0,20}", lblSum.Content);

            Clipboard.Clear();
            Clipboard.SetText(text);

            MessageBox.Show("Die Summen wurde in die Zwischenablage kopiert.", "Summen kopieren");
        }
    }
}
