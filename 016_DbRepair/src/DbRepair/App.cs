using System;
using System.Windows;

namespace DbRepair
{
    /// <summary>
    /// Start of the repair program (the sources have no App.xaml): opens the main window.
    /// </summary>
    static class App
    {
        [STAThread]
        static void Main()
        {
            new Application().Run(new MainWindow());
        }
    }
}
