/*
 * Implements the GongSolutions drag-drop target so that rows of type T can be moved within their
 * own list: DragOver shows an insert marker with a move effect, and Drop removes the item and
 * inserts it again.
 */
using System.Collections;
using System.Windows;
using GongSolutions.Wpf.DragDrop;

namespace ZenveRo.Models
{
    /// <summary>
    /// Reorders the rows of a CustomDataGrid by drag and drop.
    /// </summary>
    internal class DataGridHandler<T> : IDropTarget where T : class
    {
        public void DragOver(IDropInfo dropInfo)
        {
            if (dropInfo.Data is T && dropInfo.TargetCollection is IList)
            {
                dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
                dropInfo.Effects = DragDropEffects.Move;
            }
        }

        public void Drop(IDropInfo dropInfo)
        {
            if (dropInfo.Data is T item && dropInfo.TargetCollection is IList list)
            {
                // An item not found in the target list, such as one dragged from another grid, is
                // ignored.
                int oldIndex = list.IndexOf(item);
                int newIndex = dropInfo.InsertIndex;
                if (oldIndex < 0)
                {
                    return;
                }
                // Removing the item first shifts later rows down by one. Moving from index 1 to
                // insert index 4 places it at 3 after the removal, just before the row that was at
                // 4.
                if (newIndex > oldIndex)
                {
                    newIndex--;
                }
                list.RemoveAt(oldIndex);
                // Min keeps an insert index past the end within the shortened list.
                list.Insert(System.Math.Min(newIndex, list.Count), item);
            }
        }
    }
}
