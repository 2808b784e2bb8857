/*
 * A clickable menu entry that shows Text and reports its assigned page through the Click event
 * when the left mouse button is pressed. IsSelected keeps the selection state and marks it on
 * bord.Tag as "1" or "0". Setting Page while the entry is selected paints bord with the selection
 * brush. SelBackground holds that brush, which is dark blue by default. MyBackground always
 * returns one colour from BralaLia's colour table, and its setter stores that same colour as the
 * selection brush whatever value is given.
 */
using Mibelix.Banco.Serialize;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;



using Mibelix.Banco.Option;

namespace Mibelix.Banco.DockControls
{
    /// <summary>
    /// Interaction logic for MibelixSubMenuItem.xaml
    /// </summary>
    public partial class MibelixSubMenuItem : UserControl
    {
        bool mIsSelected = false;
        Brush mBackground = Brushes.DarkBlue;

        BralaLia.mibelixPages mPage;

        
        #region Constructors

        public MibelixSubMenuItem()
        {
           
            InitializeComponent();

                     
        }

        #endregion


        #region Methoden

        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if(Click!= null)
            {
                // Until Page is set, mPage holds the enum's default value.
                this.Click(mPage);
            }
        }

       
        #endregion




        #region Properties

        public bool IsSelected
        {
            get
            {
                return mIsSelected;
            }
            set
            {
                mIsSelected = value;
                // Only the Tag changes here; the background is not repainted.
                if (value)
                {
                    bord.Tag = "1";

                }
                else
                {
                    bord.Tag = "0";
                }

            }
        }

        public string  Key
        {
            get; set;
        }
      

        public BralaLia.mibelixPages Page
        {
            get
            {
                return mPage;
            }
            set
            {
                mPage = value;
                // The selection brush is applied only when Page is set, so setting IsSelected
                // afterwards does not repaint bord.
                if(mIsSelected) bord.Background = mBackground;
            }
        }

        

        public Brush MyBackground
        {
            get
            {
                return BralaLia.Serializer.Colors.Farben.GetColor(BanCoColors.eColors.Almostblack);
            }
            set
            {
                mBackground = BralaLia.Serializer.Colors.Farben.GetColor(BanCoColors.eColors.Almostblack);
            }
        }

        public Brush SelBackground
        {
            get
            {
                return mBackground;
            }
            set
            {
                mBackground = value;
            }
        }

        public string Text
        {
            get
            {
                return tbName.Text;
            }
            set
            {
                tbName.Text = value;
            }
        }

        #endregion


        
        #region Events

        public delegate void ClickDel(BralaLia.mibelixPages page);
        public event ClickDel Click;

        

        #endregion


    }
}
