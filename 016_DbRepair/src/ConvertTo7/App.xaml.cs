using System.Windows;

namespace ConvertTo7
{
    /// <summary>
    /// Interaktionslogik für App.xaml
    /// </summary>
    public partial class App : Application
    {
        // The conversion window has only a constructor with a parameter, so StartupUri cannot create it.
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            new ConvertTo.MainWindow(string.Join(" ", e.Args)).Show();
        }
    }
}
