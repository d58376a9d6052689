/*
 * Draws one child element in the adorner layer beside the adorned control. The child is the
 * adorner's only visual; it is measured against the given constraint and placed just past the
 * control's right edge, centred vertically.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace ZenveRo.Function
{
    /// <summary>
    /// Shows a small element, such as the tip icon, at the right of the control it adorns.
    /// </summary>
    internal class ToolTipAdorner : Adorner
    {
        private readonly VisualCollection Children;
        private readonly FrameworkElement Child;

        public ToolTipAdorner(UIElement aAdornedElement, FrameworkElement aChild) : base(aAdornedElement)
        {
            Child = aChild;
            Children = new VisualCollection(this) { aChild };
        }

        protected override int VisualChildrenCount => Children.Count;

        protected override Visual GetVisualChild(int index)
        {
            return Children[index];
        }

        protected override Size MeasureOverride(Size constraint)
        {
            Child.Measure(constraint);
            // Reports the adorned control's size, not the child's, so the adorner itself matches
            // the control.
            return AdornedElement.RenderSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            var size = Child.DesiredSize;
            // For example, with a 100x30 control and a 16x16 child, the child is placed at x 100,
            // y (30-16)/2 = 7.
            Child.Arrange(new Rect(new Point(AdornedElement.RenderSize.Width, (AdornedElement.RenderSize.Height - size.Height) / 2), size));
            return finalSize;
        }
    }
}
