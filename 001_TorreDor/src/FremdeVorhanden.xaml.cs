/*
 * Window code-behind that opens a mail client through a mailto link and calls
 * Global.StartFernwartung from the button only once chkDaten is checked; Escape closes the window,
 * and F or T call StartFernwartung directly.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Diagnostics;
using Mibelix;

namespace TorreDor
{
    public partial class FremdeVorhanden : Window
    {
        public FremdeVorhanden()
        {
            InitializeComponent();
        }

        private void lnkMail_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("mailto: support@helpdesk.example");
        }

        private void cmdStart_Click(object sender, RoutedEventArgs e)
        {
            // When chkDaten is checked, the window closes regardless of what StartFernwartung
            // returns; otherwise only a message is shown.
            if (chkDaten.IsChecked.Value)
            {
                Global.StartFernwartung();
                Close();
            }
            else
                MessageBox.Show("Bitte bestätigen Sie, dass die Datenschutzvereinbarung der MIBELIX AG bereits vorliegt.", "Fernwartung");
        }

		private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
		{
            if (e.Key == Key.Escape)
                Close();
            else if (e.Key == Key.F || e.Key == Key.T)
                Global.StartFernwartung();
		}
	}
}
