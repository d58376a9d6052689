// Stand-in for the outside library gong-wpf-dragdrop (GongSolutions.Wpf.DragDrop): the drop handler contract.
using System;
using System.Collections;
using System.Windows;

namespace GongSolutions.Wpf.DragDrop
{
    public interface IDropTarget
    {
        void DragOver(IDropInfo dropInfo);
        void Drop(IDropInfo dropInfo);
    }

    public interface IDropInfo
    {
        /// <summary>The dragged item (or the raw data when it did not come from an IsDragSource control).</summary>
        object Data { get; }
        /// <summary>The item under the mouse, or null when not over an item.</summary>
        object TargetItem { get; }
        /// <summary>Where the dragged item would be inserted in the target's items: TargetItem's index, plus one over
        /// the lower half of TargetItem; the item count when not over an item.</summary>
        int InsertIndex { get; }
        /// <summary>The target's ItemsSource (its Items when no ItemsSource is set).</summary>
        IEnumerable TargetCollection { get; }
        /// <summary>Set by DragOver; None refuses the drop.</summary>
        DragDropEffects Effects { get; set; }
        /// <summary>Set by DragOver to a DropTargetAdorners type to mark the insertion point.</summary>
        Type DropTargetAdorner { get; set; }
    }

    public static class DropTargetAdorners
    {
        public static Type Insert
        {
            get { return typeof(DropTargetInsertAdorner); }
        }
    }

    internal class DropInfo : IDropInfo
    {
        public object Data { get; set; }
        public object TargetItem { get; set; }
        public int InsertIndex { get; set; }
        public IEnumerable TargetCollection { get; set; }
        public DragDropEffects Effects { get; set; }
        public Type DropTargetAdorner { get; set; }
        internal bool InsertAfterTarget { get; set; }
    }
}
