using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;
using System.Windows.Documents;

namespace Mibelix.Banco.DockControls
{
    /// <summary>
    /// Shows arbitrary content over the adorned element in its adorner layer, shifted by the offset
    /// given to the constructor.
    /// </summary>
    public class PopupAdorner : Adorner
    {

        private VisualCollection _visuals;
        private ContentPresenter _presenter;

        public PopupAdorner(UIElement adornedElement, UIElement content, Vector offset)
            : base(adornedElement)
        {
            _visuals = new VisualCollection(this);
            _presenter = new ContentPresenter();

            // The presenter has to be in this collection, since rendering and hit testing reach it
            // only through GetVisualChild and VisualChildrenCount.
            _visuals.Add(_presenter);

            _presenter.Content = content;

            // align slightly right and down 
            this.Margin = new Thickness(offset.X, offset.Y, 0, 0);
        }

        protected override Size MeasureOverride(Size constraint)
        {
            _presenter.Measure(constraint);
            return _presenter.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // Arrange the presenter according to the finalSize of the adorner
            _presenter.Arrange(new Rect(0, 0, finalSize.Width, finalSize.Height));

            // Return the final size that has actually be used by the ContentPresenter
            return _presenter.RenderSize;
        }

        protected override Visual GetVisualChild(int index)
        {
            return _visuals[index];
        }

        // The Adorner is responsable for maintaining a collection of the visual children objects.         
        protected override int VisualChildrenCount { get { return _visuals.Count; } }

        public void Show()
        {
            // Requires an adorner layer above the element; GetAdornerLayer returns null otherwise.
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(this.AdornedElement);
            layer.Add(this);
        }

        public void Hide()
        {
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(this.AdornedElement);
            layer.Remove(this);
        }
    }
}
