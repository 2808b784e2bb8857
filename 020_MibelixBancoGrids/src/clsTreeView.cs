using System.Collections.ObjectModel;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Grids
{
    /// <summary>
    /// Ein Knoten im Kategorienbaum (tvKat) von MibelixUmsGrid: die Kategorie dKat und ihre
    /// Unterkategorien. IsSelected ist an TreeViewItem.IsSelected gebunden.
    /// </summary>
    public class clsTreeView : System.ComponentModel.INotifyPropertyChanged
    {
        private bool _IsSelected;

        public clsTreeView(KategorieDaten kat)
        {
            dKat = kat;
        }

        public KategorieDaten dKat { get; set; }
        public ObservableCollection<clsTreeView> Children { get; } = new ObservableCollection<clsTreeView>();

        public bool IsSelected
        {
            get { return _IsSelected; }
            set
            {
                if (_IsSelected == value) return;
                _IsSelected = value;
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("IsSelected"));
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }
}
