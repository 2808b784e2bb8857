using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Mibelix.Banco.Option;

namespace Mibelix.Banco.DockControls
{
    /// <summary>
    /// Kachel der Vorschau in frmStartAnpassen (MibelixStartVorschau): Titelzeile und darunter
    /// der Inhalt, der nur gezeigt wird (keine Eingaben, kein Menü).
    /// </summary>
    public class MibelixVorschauItem : MibelixDockItemBase
    {
        private const int HEADER_HEIGHT = 24;

        private StackPanel spItem = new StackPanel();
        private Border bdHeader = new Border();
        private TextBlock tbTitle = new TextBlock();
        private FrameworkElement mControl;

        public MibelixVorschauItem()
        {
            IsPreview = true;
            bdHeader.Height = HEADER_HEIGHT;
            bdHeader.BorderBrush = Brushes.Gray;
            bdHeader.BorderThickness = new Thickness(0, 0, 0, 1);
            tbTitle.Margin = new Thickness(4, 0, 0, 0);
            tbTitle.VerticalAlignment = VerticalAlignment.Center;
            tbTitle.FontWeight = FontWeights.Bold;
            bdHeader.Child = tbTitle;
            spItem.Children.Add(bdHeader);
            this.Content = spItem;
            this.BorderBrush = Brushes.Gray;
            this.BorderThickness = new Thickness(1);
            this.IsHitTestVisible = false;
            this.SizeChanged += MibelixVorschauItem_SizeChanged;
            this.Loaded += MibelixVorschauItem_Loaded;
        }

        /// <summary>
        /// Verdeckt das Feld der Basis, damit ein später gesetzter Titel (SetzeGrid) sofort
        /// angezeigt wird.
        /// </summary>
        public new string Title
        {
            get { return tbTitle.Text; }
            set { tbTitle.Text = value; base.Title = value; }
        }

        /// <summary>
        /// Legt den Inhalt unter die Titelzeile; ein früherer Inhalt wird ersetzt.
        /// </summary>
        public void AddControl(FrameworkElement ctrl)
        {
            if (mControl != null) spItem.Children.Remove(mControl);
            mControl = ctrl;
            ctrl.Margin = new Thickness(0);
            spItem.Children.Add(ctrl);
        }

        private void MibelixVorschauItem_Loaded(object sender, RoutedEventArgs e)
        {
            bdHeader.Background = BralaLia.GetPageColor(Page);
        }

        private void MibelixVorschauItem_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (mControl != null)
            {
                mControl.Width = e.NewSize.Width;
                if (e.NewSize.Height > HEADER_HEIGHT)
                    mControl.Height = e.NewSize.Height - HEADER_HEIGHT;
            }
        }
    }
}
