// Stand-in for the outside library gong-wpf-dragdrop (GongSolutions.Wpf.DragDrop): the drop handler contract.
using System;
using System.Collections;
using System.Windows;
using System.Windows.Documents;

namespace GongSolutions.Wpf.DragDrop
{
    public interface IDropTarget
    {
        void DragOver(IDropInfo dropInfo);
        void Drop(IDropInfo dropInfo);
    }

    public interface IDropInfo
    {
        /// <summary>The dragged item.</summary>
        object Data { get; }
        /// <summary>Where the dragged item would be inserted in the target's items.</summary>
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
            get { return typeof(Adorner); }
        }
    }
}
