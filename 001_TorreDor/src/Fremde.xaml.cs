/*
 * Window code-behind that opens the file at Global.Pdf, starts a mail client through a mailto
 * link, and calls Global.StartFernwartung from the button only once chkLiegtVor is checked; Escape
 * closes the window, and F or T call StartFernwartung directly.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Diagnostics;
using System.IO;
using TorreDor.Properties;
using Mibelix;

namespace TorreDor
{
    public partial class Fremde : Window
    {
        public Fremde()
        {
            InitializeComponent();
        }

        private void lnkVereinbarung_Click(object sender, RoutedEventArgs e)
        {
			// Process.Start passes the path to the shell, which opens it in the associated
			// program; a missing file only produces a message.
			if (File.Exists(Global.Pdf))
				Process.Start(Global.Pdf);
			else
				MessageBox.Show("Datei " + Global.Pdf + " nicht gefunden.", "Fernwartung");
        }

		private void lnkMail_Click(object sender, RoutedEventArgs e)
		{
			Process.Start("mailto: support@helpdesk.example");
		}

		private void cmdStart_Click(object sender, RoutedEventArgs e)
        {
			if (chkLiegtVor.IsChecked.Value)
			{
				Global.StartFernwartung();
				// The window closes whatever StartFernwartung returns, because its result is not
				// checked.
				Close();
			}
			else
				MessageBox.Show("Bitte bestätigen Sie, dass die Vereinbarung der MIBELIX AG vorliegt. Nur dann ist eine " +
                    "Fernwartung möglich.", "Fernwartung");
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
