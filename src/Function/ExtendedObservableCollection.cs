using System.Collections.ObjectModel;

namespace ZenveRo.Function
{
    /// <summary>
    /// The editable combo box lists, kept in the registry by WindowHelper.
    /// </summary>
    internal class ExtendedObservableCollection<T> : ObservableCollection<T>
    {
    }
}
