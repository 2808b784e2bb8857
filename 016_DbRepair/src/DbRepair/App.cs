using System;
using System.Windows;

namespace DbRepair
{
    /// <summary>
    /// Start of the repair program: opens the main window.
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
