/*
 * Window code-behind whose buttons call Global.StartFernwartung or Global.SendCommDSGWiderruf and
 * close the window only when the called method returns true; Escape closes it, and F or T call
 * StartFernwartung.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Mibelix;
using Microsoft.Win32;

namespace TorreDor
{
    public partial class EigeneVorhanden : Window
    {
        public EigeneVorhanden()
        {
            InitializeComponent();
        }

        private void cmdStart_Click(object sender, RoutedEventArgs e)
        {
			// The window stays open when StartFernwartung returns false.
			if (Global.StartFernwartung())
			    Close();
        }

        private void cmdWiderrufen_Click(object sender, RoutedEventArgs e)
        {
            // SendCommDSGWiderruf runs only while chkDaten is unchecked; if it is checked, a
            // message asks for that first.
            if ((bool)chkDaten.IsChecked)
                MessageBox.Show("Bitte entfernen Sie den Haken und klicken Sie dann auf 'Widerrufen'");
            else
				if (Global.SendCommDSGWiderruf())
					Close();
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
