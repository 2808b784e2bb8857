/*
 * Dialog for consenting to data protection for own accounts. The constructor pre-fills the e-mail
 * and shows the extra non-customer panels when Global.IsKunde is false. Sending requires the
 * checkbox and a plausible address, then calls Global.SendCommDSG. Starting requires the checkbox
 * and closes the window once the launch succeeds.
 */
#region Using-Direktiven

using System;
using System.Windows;
using System.Windows.Input;
using MessageBox = System.Windows.MessageBox;

#endregion Using-Direktiven

namespace TorreDor
{
    /// <summary>
    /// Interaktionslogik für Eigene.xaml
    /// </summary>
    public partial class Eigene : Window
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public Eigene()
        {
            InitializeComponent();
            txtMail.Text = Global.Mail;
            // Customers skip the non-customer text and panel, so the window is shorter.
            if(Global.IsKunde)
            {
                Height = 320;
                tbKeinKunde.Visibility = Visibility.Collapsed;
                spKeinKunde.Visibility = Visibility.Collapsed;
            }
            else
            {
                Height = 400;
                tbKeinKunde.Visibility = Visibility.Visible;
                spKeinKunde.Visibility = Visibility.Visible;

            }
        }

        /// <summary>
        /// Event-Methode: Senden
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmdSend_Click(object sender, RoutedEventArgs e)
        {
            // The consent box must be ticked before anything is sent.
            if(!(bool)chkDaten.IsChecked) 
            {
                MessageBox.Show(@"Bitte bestätigen Sie, dass Sie einverstanden sind, indem Sie den Haken setzen.", "Einverständnis");
            }
            else
            {
                // The address is checked only while the mail box is visible.
                if (txtMail.Visibility == Visibility.Visible)
                {
                    if (!MailIsValid(txtMail.Text))
                    {
                        MessageBox.Show(@"Bitte geben Sie eine gültige E-Mail-Adresse ein.", "E-Mail-Adresse");
                        return;
                    }

                }
                // The success and error messages come from SendCommDSG itself, so nothing more
                // happens here.
                if (Global.SendCommDSG(txtMail.Text))
                {

                }
            }
        }
        /// <summary>
        /// Event-Methode: Start Fernwartung
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmdStart_Click(object sender, RoutedEventArgs e)
        {
            // The checkbox is required before starting, but this handler does not check whether
            // consent was actually sent.
            if (!(bool)chkDaten.IsChecked)
            {
                MessageBox.Show(@"Bitte bestätigen Sie, dass Sie einverstanden sind, indem Sie den Haken setzen.
Danach bitte auf 'Senden' klicken, um Ihre Zustimmung zu übermitteln.", "Einverständnis");
            }
            else
            {
                // Closes only when StartFernwartung reports a launch; when the program is not
                // found, the window stays open.
                if (Global.StartFernwartung())
                {
                    Close();
                }
            }

        }

        /// <summary>
        /// E-Mail-Plausibilität
        /// </summary>
        /// <param name="mail">E-Mail-Adresse</param>
        /// <returns></returns>
        private bool MailIsValid(string mail)
        {
            if (mail.Length < 7) return false;
            if (mail.IndexOf('@') < 1) return false;
            return true;
        }

        /// <summary>
        /// Tastenbehandlung
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Escape closes the dialog without sending anything.
            if (e.Key == Key.Escape)
            {
                Close();
            }
            else if ((e.Key == Key.F || e.Key == Key.T) && !txtMail.IsKeyboardFocusWithin)
            {
                // Outside the mail box, F or T launches directly, without the checkbox test, and
                // the window stays open; typing those letters in the mail box does not launch.
                Global.StartFernwartung();
            }
        }
    }
}
