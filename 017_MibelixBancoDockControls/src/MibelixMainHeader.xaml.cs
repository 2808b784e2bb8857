/*
 * Shows a header bar whose background and title come from the assigned page. The Titel property
 * can replace the text, and whichever of the two is set last decides what is shown.
 */
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Option;
using System.Windows.Navigation;

namespace Mibelix.Banco.DockControls
{
    /// <summary>
    /// Interaktionslogik für MibelixMainHeader.xaml
    /// </summary>
    public partial class MibelixMainHeader : UserControl
    {
        /// <summary>
        /// Stays Invalid until Page is assigned.
        /// </summary>
        private BralaLia.mibelixPages mPage = BralaLia.mibelixPages.Invalid;
        public MibelixMainHeader()
        {
            InitializeComponent();
        }

        public BralaLia.mibelixPages Page
        {
            get
            {
                return mPage;
            }
            set
            {
                // Replaces both the colour and any text set earlier through Titel.
                mPage = value;
                bdMain.Background = BralaLia.GetPageColor(value);
                tbTitel.Text = BralaLia.GetPageTitle(value);
            }
        }
        
        /// <summary>
        /// Reads and writes the text block directly, and changes neither mPage nor the background.
        /// </summary>
        public string Titel
        {
            get
            {
                return tbTitel.Text;
            }
            set
            {
                tbTitel.Text = value;
            }
        }        

        private void lnkUebersicht_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {           
        }
    }
}
