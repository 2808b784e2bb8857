using System.Windows;

namespace HbciAdmin
{
    /// <summary>
    /// Start of the HBCI/FinTS administrator: opens Mibelix.Banco.Hbci.Admin.MainWindow.
    /// </summary>
    public partial class App : Application
    {
    }
}
