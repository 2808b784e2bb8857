using System.Windows;
using System.Windows.Controls;


namespace Mibelix.Banco.Wizard
{
}
