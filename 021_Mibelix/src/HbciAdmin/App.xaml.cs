using System.Windows;

namespace HbciAdmin
{
    /// <summary>
    /// Start des HBCI/FinTS-Administrators: öffnet Mibelix.Banco.Hbci.Admin.MainWindow.
    /// </summary>
    public partial class App : Application
    {
    }
}
