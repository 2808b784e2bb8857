/*
 * Turns left-button releases handled for imgLeft and imgRight into argument-free ClickLeft and
 * ClickRight events, and exposes the text of tbBack as BackText.
 */
using System.Windows;
using System.Windows.Controls;

namespace Mibelix.Banco.DockControls
{
    /// <summary>
    /// Interação lógica para MibelixTopMenu.xaml
    /// </summary>
    public partial class MibelixTopMenu : UserControl
    {
        public delegate void ClickLeftDel();
        public event ClickLeftDel ClickLeft;

        public delegate void ClickRightDel();
        public event ClickRightDel ClickRight;

        public MibelixTopMenu()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Holds no value of its own: it reads and writes tbBack.Text directly.
        /// </summary>
        public string BackText
        {
            get
            {
                return tbBack.Text;
            }
            set
            {
                tbBack.Text = value;
            }
        }

        private void imgLeft_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The null check skips the call when no handler is attached; invoking a null delegate
            // would throw.
            if (ClickLeft != null) ClickLeft();
        }

        private void imgRight_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (ClickRight != null) ClickRight();
        }
    }
}
