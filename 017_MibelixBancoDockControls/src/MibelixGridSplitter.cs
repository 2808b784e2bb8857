using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Mibelix.Banco.DockControls
{
    /// <summary>
    /// GridSplitter that refuses to be dragged within MinimumDistanceFromEdge of the far edge of
    /// its parent.
    /// </summary>
    public class MibelixGridSplitter : GridSplitter
    {
        public enum SplitterDirectionEnum { Horizontal, Vertical };

        /// <summary>
        /// Direction of the GridSplitter. 
        /// </summary>
        public SplitterDirectionEnum SplitterDirection;

        /// <summary>
        /// Prevents the GridSplitter from moving too close to the side.
        /// </summary>
        public int MinimumDistanceFromEdge;

        /// <summary>
        /// Used internally to create a lock when initiated over an element
        /// which is moving away from the pointer.
        /// </summary>
        private Point _originPoint;

        public MibelixGridSplitter()
        {
            this.MouseDown += new MouseButtonEventHandler(
            MibelixGridSplitter_MouseDown);
            this.PreviewMouseMove += new MouseEventHandler(
            MibelixGridSplitter_PreviewMouseMove);

        }

        /// <summary>
        /// Initial reference point in case we are over a moving element.
        /// </summary>
        private void MibelixGridSplitter_MouseDown(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement parent = this.Parent as FrameworkElement;
            _originPoint = e.GetPosition(parent);
        }
        /// <summary>
        /// Locks movement within our allowable zone.
        /// </summary>
        private void MibelixGridSplitter_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Cancelling the preview move stops the drag step; the origin is updated on every move
            // so direction is judged from the last position.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                FrameworkElement parent = this.Parent as FrameworkElement;
                Point realTimePoint = e.GetPosition(parent);
                if (SplitterDirection == SplitterDirectionEnum.Horizontal)
                {
                    if (realTimePoint.Y >= _originPoint.Y)
                    {
                        // Moving down is checked against the actual size, as are moving up and
                        // both horizontal cases.
                        if (realTimePoint.Y >= parent.ActualHeight - MinimumDistanceFromEdge)
                            e.Handled = true;
                    }
                    else
                    {
                        if (realTimePoint.Y > parent.ActualHeight - (MinimumDistanceFromEdge + 2))
                            e.Handled = true;
                    }
                }
                else
                {
                    if (realTimePoint.X >= _originPoint.X)
                    {
                        if (realTimePoint.X >= parent.ActualWidth - MinimumDistanceFromEdge)
                            e.Handled = true;
                    }
                    else
                    {
                        if (realTimePoint.X > parent.ActualWidth - (MinimumDistanceFromEdge + 2))
                            e.Handled = true;
                    }
                }
                _originPoint = realTimePoint;
            }
        }

    }
}
