/*
 * Style constants shared across the add-in: a font list that WPF tries in order, and the string
 * keys naming the data grid's selection, header and cell style values.
 */
using System.Windows.Media;

namespace ZenveRo.Function
{
    internal static class AppStyle
    {
        public static readonly FontFamily DefaultFontFamily = new FontFamily("Segoe UI, Microsoft YaHei UI");

        public static readonly string DataGridSelectedIndex = "SelectedIndex";
        public static readonly string DataGridHeaderSelected = "HeaderSelected";
        public static readonly string DataGridHeaderVisibility = "HeaderVisibility";
        public static readonly string DataGridCellBaseStyle = "DataGridCellBaseStyle";
    }
}
