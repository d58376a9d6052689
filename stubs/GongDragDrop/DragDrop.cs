// Stand-in for the outside library gong-wpf-dragdrop (GongSolutions.Wpf.DragDrop): the DragDrop attached properties.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace GongSolutions.Wpf.DragDrop
{
    /// <summary>
    /// Lets the items of an ItemsControl (e.g. DataGrid rows) be dragged, and dropped onto its items,
    /// handing each drag-over and drop to an IDropTarget.
    /// </summary>
    public static class DragDrop
    {
        private const string DataFormat = "GongSolutions.Wpf.DragDrop";

        private static Point _dragStart;
        private static object _dragItem;
        private static ItemsControl _dragSource;
        private static Adorner _adorner;

        public static readonly DependencyProperty IsDragSourceProperty = DependencyProperty.RegisterAttached(
            "IsDragSource", typeof(bool), typeof(DragDrop), new PropertyMetadata(false, OnIsDragSourceChanged));

        public static readonly DependencyProperty IsDropTargetProperty = DependencyProperty.RegisterAttached(
            "IsDropTarget", typeof(bool), typeof(DragDrop), new PropertyMetadata(false, OnIsDropTargetChanged));

        public static readonly DependencyProperty DropTargetAdornerBrushProperty = DependencyProperty.RegisterAttached(
            "DropTargetAdornerBrush", typeof(Brush), typeof(DragDrop), new PropertyMetadata(null));

        public static readonly DependencyProperty DropHandlerProperty = DependencyProperty.RegisterAttached(
            "DropHandler", typeof(IDropTarget), typeof(DragDrop), new PropertyMetadata(null));

        public static bool GetIsDragSource(UIElement target) { return (bool)target.GetValue(IsDragSourceProperty); }
        public static void SetIsDragSource(UIElement target, bool value) { target.SetValue(IsDragSourceProperty, value); }

        public static bool GetIsDropTarget(UIElement target) { return (bool)target.GetValue(IsDropTargetProperty); }
        public static void SetIsDropTarget(UIElement target, bool value) { target.SetValue(IsDropTargetProperty, value); }

        public static Brush GetDropTargetAdornerBrush(UIElement target) { return (Brush)target.GetValue(DropTargetAdornerBrushProperty); }
        public static void SetDropTargetAdornerBrush(UIElement target, Brush value) { target.SetValue(DropTargetAdornerBrushProperty, value); }

        public static IDropTarget GetDropHandler(UIElement target) { return (IDropTarget)target.GetValue(DropHandlerProperty); }
        public static void SetDropHandler(UIElement target, IDropTarget value) { target.SetValue(DropHandlerProperty, value); }

        private static void OnIsDragSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is ItemsControl control))
            {
                return;
            }
            control.PreviewMouseLeftButtonDown -= Source_PreviewMouseLeftButtonDown;
            control.PreviewMouseMove -= Source_PreviewMouseMove;
            if ((bool)e.NewValue)
            {
                control.PreviewMouseLeftButtonDown += Source_PreviewMouseLeftButtonDown;
                control.PreviewMouseMove += Source_PreviewMouseMove;
            }
        }

        private static void OnIsDropTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is ItemsControl control))
            {
                return;
            }
            control.PreviewDragOver -= Target_PreviewDragOver;
            control.PreviewDragLeave -= Target_PreviewDragLeave;
            control.PreviewDrop -= Target_PreviewDrop;
            control.AllowDrop = (bool)e.NewValue;
            if ((bool)e.NewValue)
            {
                control.PreviewDragOver += Target_PreviewDragOver;
                control.PreviewDragLeave += Target_PreviewDragLeave;
                control.PreviewDrop += Target_PreviewDrop;
            }
        }

        private static void Source_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var control = (ItemsControl)sender;
            _dragItem = null;
            _dragSource = null;
            var source = e.OriginalSource as DependencyObject;
            // A press on a scroll bar or inside an edited text box is not the start of a drag.
            if (FindAncestor<ScrollBar>(source) != null || FindAncestor<TextBoxBase>(source) != null)
            {
                return;
            }
            var container = GetContainer(control, source);
            if (container != null)
            {
                _dragItem = control.ItemContainerGenerator.ItemFromContainer(container);
                _dragSource = control;
                _dragStart = e.GetPosition(control);
            }
        }

        private static void Source_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            var control = (ItemsControl)sender;
            if (_dragItem == null || _dragSource != control || e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }
            Vector moved = e.GetPosition(control) - _dragStart;
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance &&
                Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
            {
                return;
            }
            object item = _dragItem;
            _dragItem = null;
            _dragSource = null;
            var data = new DataObject(DataFormat, item);
            System.Windows.DragDrop.DoDragDrop(control, data, DragDropEffects.Move | DragDropEffects.Copy);
            RemoveAdorner();
        }

        private static void Target_PreviewDragOver(object sender, DragEventArgs e)
        {
            var control = (ItemsControl)sender;
            IDropTarget handler = GetDropHandler(control);
            e.Effects = DragDropEffects.None;
            RemoveAdorner();
            if (handler != null)
            {
                FrameworkElement container;
                DropInfo info = CreateDropInfo(control, e, out container);
                handler.DragOver(info);
                e.Effects = info.Effects;
                if (info.Effects != DragDropEffects.None && info.DropTargetAdorner != null && container != null)
                {
                    AdornerLayer layer = AdornerLayer.GetAdornerLayer(control);
                    if (layer != null)
                    {
                        _adorner = new DropTargetInsertAdorner(control, container, info.InsertAfterTarget, GetDropTargetAdornerBrush(control));
                        layer.Add(_adorner);
                    }
                }
            }
            e.Handled = true;
        }

        private static void Target_PreviewDragLeave(object sender, DragEventArgs e)
        {
            RemoveAdorner();
        }

        private static void Target_PreviewDrop(object sender, DragEventArgs e)
        {
            var control = (ItemsControl)sender;
            RemoveAdorner();
            IDropTarget handler = GetDropHandler(control);
            if (handler != null)
            {
                FrameworkElement container;
                DropInfo info = CreateDropInfo(control, e, out container);
                handler.Drop(info);
                e.Effects = info.Effects;
            }
            e.Handled = true;
        }

        private static DropInfo CreateDropInfo(ItemsControl control, DragEventArgs e, out FrameworkElement container)
        {
            container = GetContainer(control, e.OriginalSource as DependencyObject);
            object target = container == null ? null : control.ItemContainerGenerator.ItemFromContainer(container);
            if (target == DependencyProperty.UnsetValue || target == CollectionView.NewItemPlaceholder)
            {
                target = null;
                container = null;
            }
            // Over the lower half of an item the insertion point is after it.
            bool after = container != null && e.GetPosition(container).Y > container.ActualHeight / 2;
            object data = e.Data.GetDataPresent(DataFormat) ? e.Data.GetData(DataFormat) : GetFirstData(e.Data);
            return new DropInfo
            {
                Data = data,
                TargetItem = target,
                InsertIndex = target == null ? control.Items.Count : control.Items.IndexOf(target) + (after ? 1 : 0),
                InsertAfterTarget = after,
                TargetCollection = control.ItemsSource ?? control.Items,
                Effects = DragDropEffects.None,
            };
        }

        private static object GetFirstData(IDataObject data)
        {
            string[] formats = data.GetFormats();
            return formats.Length > 0 ? data.GetData(formats[0]) : null;
        }

        private static FrameworkElement GetContainer(ItemsControl control, DependencyObject source)
        {
            return source == null ? null : ItemsControl.ContainerFromElement(control, source) as FrameworkElement;
        }

        private static T FindAncestor<T>(DependencyObject element) where T : DependencyObject
        {
            while (element != null && !(element is T))
            {
                element = element is Visual || element is System.Windows.Media.Media3D.Visual3D
                    ? VisualTreeHelper.GetParent(element)
                    : LogicalTreeHelper.GetParent(element);
            }
            return element as T;
        }

        private static void RemoveAdorner()
        {
            if (_adorner != null)
            {
                AdornerLayer layer = AdornerLayer.GetAdornerLayer(_adorner.AdornedElement);
                if (layer != null)
                {
                    layer.Remove(_adorner);
                }
                _adorner = null;
            }
        }
    }
}
