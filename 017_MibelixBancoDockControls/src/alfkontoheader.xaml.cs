/*
 * Shows the current account's name, balance, as-of text and icon in a header, and lets the user
 * pick another account from a drop-down list. Callers fill the list with Add or empty it with
 * Clear, and may set WindowHeight before the list is opened. Clicking the header expands the panel
 * bdDrop, which is moved out of grdMain into a PopupAdorner and grown by a height animation.
 * Choosing an entry copies its data into the header, collapses the panel and raises KontoChanged
 * with the entry's id, while setting KontoId directly copies the data but raises no event.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;



namespace Mibelix.Banco.DockControls
{
    /// <summary>
    /// Interaction logic for MibelixKontoHeader.xaml
    /// </summary>
    public partial class MibelixKontoHeader : UserControl
    {
        public delegate void KontoChangedDel(int NewKontoId);
        public event KontoChangedDel KontoChanged;
        /// <summary>
        /// Height budget for the drop-down; it stays 0 until WindowHeight is set, and ExpandBorder
        /// raises it to at least 130.
        /// </summary>
        double mWinHeight = 0;
        // bdDrop can have only one visual parent, so its adorner is made once and kept.
        PopupAdorner mPopup = null;


      


        #region Constructors

        public MibelixKontoHeader()
        {
           
            InitializeComponent();

                        
           
        }

        
        #endregion


        #region Methoden

        /// <summary>
        /// Each call appends one entry without checking for a repeated KontoId, so the KontoId
        /// setter uses the first entry with a matching id.
        /// </summary>
        public void Add(string Konto, string Saldo, int KontoId, ImageSource Icon, string SaldoStand)
        {
            MibelixKontoInfo li = new MibelixKontoInfo();
            li.KontoName = Konto;
            li.Saldo = Saldo;
            li.KontoId = KontoId;
            li.Icon = Icon;
            li.Stand = SaldoStand;
            this.lstKonten.Items.Add(li);
            li = null;

        }
        public void Clear()
        {
            this.lstKonten.Items.Clear();
        }
        #endregion
        #region Properties


        public ImageSource Icon
        {
            get
            {
                return this.imgIcon.Source;
            }
            set
            {
                imgIcon.Source = value;
            }
        }

       
        int mKontoId=0;

        public int KontoId
        {
            get
            {
                return mKontoId;
            }
            set
            {
                // The id changes only if it differs and some listed entry carries it; setting an
                // id that is not in the list leaves the id and header text as they were.
                if (value != mKontoId)
                {
                    foreach (MibelixKontoInfo ai in this.lstKonten.Items)
                    {
                        if (ai.KontoId == value)
                        {
                            KontoName = ai.KontoName;
                            Icon = ai.Icon;
                            Saldo = ai.Saldo;
                            Stand = ai.Stand;
                            mKontoId = value;
                            break;
                        }
                    }
                }
            }
            
        }

        public string KontoName
        {
            get
            {
                return this.tbKonto.Text;
            }
            set
            {
                tbKonto.Text = value;
            }
        }

        public string Saldo
        {
            get
            {
                return tbSaldo.Text;
            }
            set
            {
                tbSaldo.Text = value;
            }
        }

        public string Stand
        {
            get
            {
                return this.tbStand.Text;
            }
            set
            {
                tbStand.Text = value;
            }
        }

        /// <summary>
        /// Write-only; the value is read at the next ExpandBorder.
        /// </summary>
        public double WindowHeight
        {
            set
            {
                mWinHeight = value;
            }
        }



        

     
        #endregion

        

        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // While a collapse is still animating, bdDrop is still Visible, so a click in that
            // time starts another collapse instead of expanding.
            if(bdDrop.Visibility == Visibility.Visible)
            {
                //Menü einklappen
                CollapseBorder(bdDrop);


            }
            else
                ExpandBorder();


        }


        #region Methoden



        private void bdDrop_MouseLeave(object sender, MouseEventArgs e)
        {
            Border bd = sender as Border;
            if (bd != null)
            {
                CollapseBorder(bd);
            }

        }

        private void ExpandBorder()
        {
            bdDrop.Width = bdMain.ActualWidth;
            // The list is 40 narrower than the header and at most 500 wide, so a 600-wide header
            // gives 560, which is capped to 500.
            double w = bdMain.ActualWidth - 40;
            if (w > 500) w = 500;
            spDrop.Width = w;
            lstKonten.Width = w;
            Point MousePosScreen = bdMain.PointToScreen(new Point(0, 0));

            // Floors the height at 130 so breite stays at least 80, and the list height is kept
            // from going negative; the value is never read back smaller.
            if (mWinHeight < 130) mWinHeight = 130;
            // With mWinHeight 400, breite is 350, so spDrop is 330 high, the list is 262, and the
            // panel animates from 0 to 350.
            double breite = mWinHeight - 50;

            spDrop.Height = breite - 20;
            lstKonten.Height = Math.Max(0, breite - (40 + 48));

            bdDrop.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            DoubleAnimation animation = new DoubleAnimation(0, breite, new Duration(TimeSpan.FromSeconds(0.5)), FillBehavior.Stop);
            grdMain.Children.Remove(bdDrop);


            // The adorner is created and shown only on the first expand; later expands only make
            // bdDrop visible again and restart the animation.
            if (mPopup == null)
            {
                mPopup = new PopupAdorner(this, bdDrop, new System.Windows.Vector(0, 29));
                mPopup.Show();
            }
            bdDrop.Visibility = Visibility.Visible;
            bdDrop.BeginAnimation(Border.HeightProperty, animation);
        }

        private void CollapseBorder(Border b)
        {
            // Starts from the current rendered height and sets Collapsed only when the 0.25 s
            // animation completes, so the panel stays visible while it shrinks.
            DoubleAnimation animation = new DoubleAnimation(b.ActualHeight, 0, new Duration(TimeSpan.FromSeconds(0.25)), FillBehavior.Stop);
            animation.Completed += (object s, EventArgs ev) =>
            {
                b.Visibility = Visibility.Collapsed;
            };
                       
            b.BeginAnimation(Border.HeightProperty, animation);
        }

        #endregion

        private void lstKonten_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            MibelixKontoInfo tproc = lstKonten.SelectedItem as MibelixKontoInfo;

            if (tproc != null)
            {
                this.CollapseBorder(this.bdDrop);
                this.KontoName = tproc.KontoName;
                // Uses the Stand already shown, not the entry's own. If the entry's id differs
                // from the current one, the KontoId setter on the next line then overwrites Saldo
                // and Stand with the entry's plain values.
                tbSaldo.Text = tproc.Saldo + " Euro vom "+this.Stand;
                this.KontoId = tproc.KontoId;
                this.Icon = tproc.Icon;

                // Raised for every non-null selection, even when the id has not changed.
                if(this.KontoChanged != null)
                {
                    KontoChanged(KontoId);
                }
            }
        }


        

        
    }
}
