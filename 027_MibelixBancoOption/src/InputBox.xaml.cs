/*
 * Asks the user for one string, in either a masked or a plain box, and exposes it through Result
 * after the window closes.
 */
using System.Windows;

namespace Mibelix.Banco.Option
{
    /// <summary>
    /// Interaction logic for InputBox.xaml
    /// </summary>
    public partial class InputBox
    {
        public InputBox() {
            InitializeComponent();
        }

        public string Result { get; set; }

        /// <summary>
        /// Write-only: setting it swaps which of the two input boxes is visible, and that
        /// visibility is what OK later checks to choose the source.
        /// </summary>
        public bool Password {
            set {
                if(value) {
                    this.pwdInput.Visibility = Visibility.Visible;
                    this.txtInput.Visibility = Visibility.Hidden;
                } else {
                    this.pwdInput.Visibility = Visibility.Hidden;
                    this.txtInput.Visibility = Visibility.Visible;
                }
            }
        }

        private void cmdOk_Click(object sender, RoutedEventArgs e) {
            if (pwdInput.Visibility == Visibility.Visible) {
                Result = pwdInput.Password;
            } else {
                Result = txtInput.Text;
            }

            this.Close();
        }

        private void cmdCancel_Click(object sender, RoutedEventArgs e) {
            // Cancel yields an empty string, so it cannot be told apart from confirming an empty
            // entry.
            Result = "";
            this.Close();

        }
    }
}
