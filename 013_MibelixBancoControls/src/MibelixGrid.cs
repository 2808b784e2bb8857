using System.Windows.Controls;
using System.Windows.Media;

namespace Mibelix.Banco.Controls
{
    /// <summary>
    /// A transparent background makes the empty areas of the grid respond to mouse hits.
    /// </summary>
    public class MibelixGrid : Grid
    {
        public MibelixGrid()
        {
            this.Background = Brushes.Transparent;
        }
    }
}
