using System.Windows.Controls;
using System.Windows.Media;

namespace Mibelix.Banco.Controls
{
    /// <summary>
    /// A transparent background makes the empty areas of the grid respond to mouse hits.
    /// </summary>
    public class MibelixGrid : Grid
    {
        /// <summary>Typ der Gruppen in der Tabelle Gruppen (1 = Kontengruppen).</summary>
        public enum eGruppen { Konto = 1 }

        public MibelixGrid()
        {
            this.Background = Brushes.Transparent;
        }
    }
}
