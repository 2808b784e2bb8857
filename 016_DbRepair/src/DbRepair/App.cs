using System;
using System.Windows;

namespace DbRepair
{
    /// <summary>
    /// Start des Reparatur-Programms (die Quellen haben keine App.xaml): öffnet das Hauptfenster.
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
