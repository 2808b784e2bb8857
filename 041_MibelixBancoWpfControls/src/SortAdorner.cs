using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.ComponentModel;//ListSortDirection

namespace Mibelix.Banco.WpfControls
{
    ///SortAdorner Class
    ///Draws a graphical adorner in the listview header to indicate sorting order
    public class SortAdorner : Adorner
    {
        /// <summary>
        /// The triangle is 7 units wide and 4 high; it points up for ascending order.
        /// </summary>
        static private Geometry ascGeometry = Geometry.Parse("M 0 4 L 3.5 0 L 7 4 Z");

        /// <summary>
        /// Same box as the ascending shape, mirrored so the tip points down.
        /// </summary>
        static private Geometry descGeometry = Geometry.Parse("M 0 0 L 3.5 4 L 7 0 Z");
        public ListSortDirection Direction
        {
            get;
            private set;
        }//Direction


        public SortAdorner(UIElement element, ListSortDirection dir)
            : base(element)
        {
            this.Direction = dir;
        }//SortAdorner


        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            // Headers narrower than 20 leave no room for the 7-wide arrow plus its margin, so
            // nothing is drawn.
            if (AdornedElement.RenderSize.Width < 20) return;//do not render arrow when space is too short
            // Places the arrow 15 from the right edge and centres its 4-high box, e.g. width 100
            // and height 25 give an offset of (85, 10).
            TranslateTransform transform = new TranslateTransform
                (
                    AdornedElement.RenderSize.Width - 15,
                    (AdornedElement.RenderSize.Height - 5) / 2
                );
            drawingContext.PushTransform(transform);

            Geometry geometry = ascGeometry;
            if (this.Direction == ListSortDirection.Descending)
                geometry = descGeometry;
            drawingContext.DrawGeometry(Brushes.Black, null, geometry);

            // Pops the transform pushed above so later drawing on this context is not shifted.
            drawingContext.Pop();
        }//OnRender

    }//class
}//namespace
