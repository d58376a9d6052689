/*
 * A bindable choice. Set raises PropertyChanged only when the value changes, which keeps the check
 * box's two-way binding in step without loops.
 */
using GalaSoft.MvvmLight;

namespace ZenveRo.Controls.MultiSelectComboBox
{
    /// <summary>
    /// One choice of a MultiSelectComboBox.
    /// </summary>
    internal class MultiItem : ViewModelBase
    {
        private string _Content;
        public string Content
        {
            get => _Content;
            set => Set(ref _Content, value);
        }

        private bool _Selected;
        public bool Selected
        {
            get => _Selected;
            set => Set(ref _Selected, value);
        }
    }
}
