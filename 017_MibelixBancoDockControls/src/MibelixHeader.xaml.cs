/*
 * Title bar with a caption label and an icon image. The label's background is set either directly
 * through Background or from the color that BralaLia.GetPageColor gives for the chosen Page.
 * Clicking the image raises IconClick with the key set through Icon.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using Mibelix.Banco.Controls;
using Mibelix.Banco.Option;


namespace Mibelix.Banco.DockControls
{
    /// <summary>
    /// Interaction logic for MibelixHeader.xaml
    /// </summary>
    public partial class MibelixHeader : UserControl
    {
        BralaLia.mibelixPages mPage = BralaLia.mibelixPages.global;
        private string mIcon = "";

        public delegate void DelIconClick(string key);
        public event DelIconClick IconClick;

        public MibelixHeader()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Hides the inherited Background and forwards it to the label only.
        /// </summary>
        public Brush Background
        {
            get { return lblTitel.Background; }
            set { lblTitel.Background = value; }
        }
        public string Icon
        {
            get { return this.mIcon; }
            set
            {
                this.mIcon = value;
                try
                {
                    // If the lookup throws for an icon name, the empty catch keeps the previous
                    // image, while mIcon still takes the new name.
                    this.img.Source = Global.Images.IconByName(this.mIcon).Image;
                }
                catch
                {
                }
            }
        }
        public BralaLia.mibelixPages Page
        {
            get
            {
                return mPage;
            }
            set
            {
                // Page and Background write the same label brush, so whichever is set last wins.
                this.mPage = value;
                Brush pagecolor = BralaLia.GetPageColor(value);
                this.lblTitel.Background = pagecolor;
            }
        }
        public string Title 
        { 
            get
            {
                return this.lblTitel.Content.ToString();
            }
            set
            {
                this.lblTitel.Content = value;
            }
        }

        private void Image_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (IconClick != null)
                this.IconClick(this.mIcon);
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = (MenuItem)sender;
            string s = item.Tag.ToString();
        }
    }
}
