using System.Windows;

namespace Mibelix.Banco.Exe
{
    /// <summary>
    /// Das Hauptfenster des Programms (StartupUri von App.xaml).
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
