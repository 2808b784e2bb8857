using System.Windows;

namespace Mibelix.Banco.Update
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
	}
}
