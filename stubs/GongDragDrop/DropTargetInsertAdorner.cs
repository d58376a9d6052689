// Stand-in for the outside library gong-wpf-dragdrop (GongSolutions.Wpf.DragDrop): marks the insertion point.
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace GongSolutions.Wpf.DragDrop
{
    /// <summary>Draws a line at the top (or bottom) edge of the target item's container, in DragDrop.DropTargetAdornerBrush.</summary>
    internal class DropTargetInsertAdorner : Adorner
    {
        private readonly FrameworkElement _container;
        private readonly bool _after;
        private readonly Brush _brush;

        public DropTargetInsertAdorner(UIElement adornedElement, FrameworkElement container, bool after, Brush brush)
            : base(adornedElement)
        {
            _container = container;
            _after = after;
            _brush = brush ?? Brushes.Gray;
            IsHitTestVisible = false;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (_container == null || !_container.IsVisible)
            {
                return;
            }
            Point start = _container.TranslatePoint(new Point(0, _after ? _container.ActualHeight : 0), AdornedElement);
            var end = new Point(start.X + _container.ActualWidth, start.Y);
            drawingContext.DrawLine(new Pen(_brush, 2), start, end);
        }
    }
}
