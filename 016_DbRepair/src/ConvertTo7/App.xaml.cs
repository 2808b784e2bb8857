using System.Windows;

namespace ConvertTo7
{
    /// <summary>
    /// Interaktionslogik für App.xaml
    /// </summary>
    public partial class App : Application
    {
    }
}
