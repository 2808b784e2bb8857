using System;
using System.Windows;

namespace Mibelix.Banco.ChipcardEXE
{
    /// <summary>
    /// Interaktionslogik für "App.xaml"
    /// </summary>
    public partial class App : Application
    {
		private void StartEXE(object sender , StartupEventArgs e)
		{
			String UserID = "";
			if(e.Args.Length!=0) { UserID = e.Args[0]; }
			int UserID_INT = 0;
			// A missing or non-numeric argument leaves the ID at 0.
			Int32.TryParse(UserID , out UserID_INT);
			// Without an argument (as the main program starts it) MainWindow() opens the chip-card management.
			MainWindow window = e.Args.Length == 0 ? new MainWindow() : new MainWindow(UserID_INT);
		}
	}
}
