// Stand-in for the outside library gong-wpf-dragdrop (GongSolutions.Wpf.DragDrop): the DragDrop attached properties.
// The drag and drop they switch on is not rebuilt: nothing in the add-in reaches it.
using System.Windows;
using System.Windows.Media;

namespace GongSolutions.Wpf.DragDrop
{
    public static class DragDrop
    {
        /// <summary>
        /// Unlike the library, where setting these properties hooks the element's mouse and drag
        /// events, these registrations have no change callback, so setting them starts no drag or
        /// drop.
        /// </summary>
        public static readonly DependencyProperty IsDragSourceProperty = DependencyProperty.RegisterAttached(
            "IsDragSource", typeof(bool), typeof(DragDrop), new PropertyMetadata(false));

        public static readonly DependencyProperty IsDropTargetProperty = DependencyProperty.RegisterAttached(
            "IsDropTarget", typeof(bool), typeof(DragDrop), new PropertyMetadata(false));

        public static readonly DependencyProperty DropTargetAdornerBrushProperty = DependencyProperty.RegisterAttached(
            "DropTargetAdornerBrush", typeof(Brush), typeof(DragDrop), new PropertyMetadata(null));

        public static readonly DependencyProperty DropHandlerProperty = DependencyProperty.RegisterAttached(
            "DropHandler", typeof(IDropTarget), typeof(DragDrop), new PropertyMetadata(null));

        public static void SetIsDragSource(UIElement target, bool value) { target.SetValue(IsDragSourceProperty, value); }

        public static void SetIsDropTarget(UIElement target, bool value) { target.SetValue(IsDropTargetProperty, value); }

        public static void SetDropTargetAdornerBrush(UIElement target, Brush value) { target.SetValue(DropTargetAdornerBrushProperty, value); }

        public static void SetDropHandler(UIElement target, IDropTarget value) { target.SetValue(DropHandlerProperty, value); }
    }
}
