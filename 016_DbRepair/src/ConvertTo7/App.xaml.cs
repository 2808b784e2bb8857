using System.Windows;

namespace ConvertTo7
{
    /// <summary>
    /// Interaktionslogik für App.xaml
    /// </summary>
    public partial class App : Application
    {
        // Das Fenster der Konvertierung hat nur einen Konstruktor mit Parameter: StartupUri kann es nicht erzeugen.
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            new ConvertTo.MainWindow(string.Join(" ", e.Args)).Show();
        }
    }
}
