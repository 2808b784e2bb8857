using System.Windows;

namespace Mibelix.Banco.Update
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        // 037's MainWindow (in MIBELIXBanCo10) takes the BLZ the program passes as first argument.
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            new MainWindow(e.Args.Length > 0 ? e.Args[0] : "").Show();
        }
	}
}
