/*
 * Defines a detail row holding a name, a detail text and a text brush, and Details, an observable
 * collection of such rows.
 */
using System.Collections.ObjectModel;
using System.Windows.Media;

namespace Mibelix.Banco.Grids
{
    public class MibelixDetails
    {
        public string Name { get; set; }
        public string Detail { get; set; }
        public SolidColorBrush TextColor { get; set; }
    }

    public class Details : ObservableCollection<MibelixDetails>
    {

    }
}
