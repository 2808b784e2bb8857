/*
 * A StackPanel subclass that adds no behaviour of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace Mibelix.Banco.Controls
{
    public class MibelixStackPanel : System.Windows.Controls.StackPanel
    {
        
        public MibelixStackPanel()
        {
        }
    }
}
