/*
 * Modal dialog shown by PaypalWrapper when a search from the base date has gathered more than 500
 * new items. The label shows the count and the date passed in. The two radio handlers set Option
 * to 0 or 1, and OK closes the window so the caller can read Option.
 */
using System.Windows;

namespace Mibelix.Banco.Paypal
{
    /// <summary>
    /// Interaktionslogik für frmMaxUmsWPF.xaml
    /// </summary>
    public partial class frmMaxUmsWPF : Window
    {
        /// <summary>
        /// Stays 0 if the user closes without clicking a radio button, which makes the wrapper stop
        /// paging.
        /// </summary>
        private int iOption = 0;
        public frmMaxUmsWPF()
        {
            InitializeComponent();
        }

        public frmMaxUmsWPF(int Ums, string DateOldestUms)
        {
            InitializeComponent();

            // For example, Ums 600 and date "04.11.2016" put that count and date into the label
            // text.
            string s = "Es wurde bereits " + Ums.ToString() + "Umsätze von " + DateOldestUms + " bis Heute geholt";
            lblInfo.Content = s;

        }
        public int Option
        {
            get
            {
                return iOption;
            }
        }
        private void RadioButton_Click(object sender, RoutedEventArgs e)
        {
            iOption = 0;
        }

        private void RadioButton_Click_1(object sender, RoutedEventArgs e)
        {
            iOption = 1;
        }

        private void bntOK_Click(object sender, RoutedEventArgs e)
        {
            // Closing returns control to ShowDialog in ZeigeMaxUms, which then reads Option.
            Close();
        }
    }
}
