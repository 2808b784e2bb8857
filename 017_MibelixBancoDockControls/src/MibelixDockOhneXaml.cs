// Aufbau von MibelixDock, MibelixDockItem und MibelixStartSeite im Code statt aus ihren .xaml-Dateien
// (MibelixDock.xaml, MibelixDockItem.xaml, MibelixStartSeite.xaml; diese stehen im Hauptprogramm mit
// <Page Remove>). Grund: im Hauptprogramm liegen die Dock-Controls in derselben Assembly wie die Seiten;
// der WPF-Markup-Compiler verbietet dann Namen (x:Name) im Inhalt eines aus XAML erzeugten
// UserControls (MC3093). Die Elemente und Ereignisse sind genau die der .xaml-Dateien.
using System.Windows.Controls;

namespace Mibelix.Banco.DockControls
{
    public partial class MibelixDock
    {
        internal Grid mDock;

        public void InitializeComponent()
        {
            SizeChanged += UserControl_SizeChanged;
            mDock = new Grid();
            Content = mDock;
        }
    }

    public partial class MibelixDockItem
    {
        internal StackPanel spDockItem;
        internal MibelixDockHeader header;

        public void InitializeComponent()
        {
            SizeChanged += UserControl_SizeChanged;
            Loaded += MibelixDockBase_Loaded;
            spDockItem = new StackPanel();
            header = new MibelixDockHeader();
            header.MenuOpen += header_MenuOpen;
            spDockItem.Children.Add(header);
            Content = spDockItem;
        }
    }

    public partial class MibelixStartSeite
    {
        internal Grid grdDock;

        public void InitializeComponent()
        {
            grdDock = new Grid();
            Content = grdDock;
        }
    }
}
