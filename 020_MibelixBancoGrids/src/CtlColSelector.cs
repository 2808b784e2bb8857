using System.Windows.Controls;

namespace Mibelix.Banco.Grids
{
    /// <summary>
    /// Spaltenauswahl der Druckoptionen. ExpandableOptions_Ums legt sie nur an; die Spalten
    /// selbst wählt frmDruck aus.
    /// </summary>
    public class CtlColSelector : UserControl
    {
    }
}
