/*
 * Holds a display text paired with an integer Turnus value.
 */
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco;
using Microsoft.Win32;
using Mibelix.Banco;
namespace Mibelix.Banco.WpfControls
{
internal class clsTurnus
    {
        public string Text
        {
            get;
            set;
        }

        public int Turnus
        {
            get;
            set;
        }

        /// <summary>
        /// Returns only Text, so controls that show items through ToString display the label, never
        /// the number; null Text yields null.
        /// </summary>
        public override string ToString()
        {
            return Text;
        }
    }

}
