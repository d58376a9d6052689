/*
 * Shows each MultiItem as a check box bound two-way to Selected, under read-only text. The static
 * helpers convert between that text and item selections, using GlobalHelper.CurrentString's
 * StringConnect separator. UpdateItemSelections sets the static SkipPropertyChanged flag while it
 * rewrites selections from text. The flag is process-wide, so code that reads it sees true for
 * every combo box during that rewrite.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using ZenveRo.Function;

namespace ZenveRo.Controls.MultiSelectComboBox
{
    /// <summary>
    /// A combo box whose items are check boxes; its text lists the selected items.
    /// </summary>
    internal class MultiSelectComboBox : ComboBox
    {
        public static bool SkipPropertyChanged;

        public MultiSelectComboBox()
        {
            // Editable but read-only shows the joined text without letting the user type in it.
            IsEditable = true;
            IsReadOnly = true;
            var checkBoxFactory = new FrameworkElementFactory(typeof(CheckBox));
            checkBoxFactory.SetBinding(ToggleButton.IsCheckedProperty, new Binding(nameof(MultiItem.Selected)) { Mode = BindingMode.TwoWay });
            checkBoxFactory.SetBinding(ContentControl.ContentProperty, new Binding(nameof(MultiItem.Content)));
            ItemTemplate = new DataTemplate { VisualTree = checkBoxFactory };
        }

        public static List<string> GetSelectedItemList(string aText)
        {
            // Empty text, or the all-accounts text, gives an empty list, which unselects every
            // item.
            if (string.IsNullOrEmpty(aText) || aText == GlobalHelper.CurrentLang.AllAccount)
            {
                return new List<string>();
            }
            return GlobalHelper.CurrentString.Split(aText, GlobalHelper.CurrentString.StringConnect);
        }

        public static string GetSelectedItemText(ObservableCollection<MultiItem> aItemList)
        {
            // Selected items are joined in list order; when none are selected the text is empty.
            return GlobalHelper.CurrentString.Join(aItemList.Where(item => item.Selected).Select(item => item.Content), GlobalHelper.CurrentString.StringConnect);
        }

        public static void UpdateItemSelections(string aText, ObservableCollection<MultiItem> aItemList)
        {
            var selectedList = GetSelectedItemList(aText);
            SkipPropertyChanged = true;
            try
            {
                foreach (var item in aItemList)
                {
                    // Content is matched exactly against the split parts.
                    item.Selected = selectedList.Contains(item.Content);
                }
            }
            finally
            {
                // Reset in finally, so an exception while updating never leaves the flag set.
                SkipPropertyChanged = false;
            }
        }
    }
}
