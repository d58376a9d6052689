/*
 * Describes the columns a CustomDataGrid builds: the kind of cell, its header, the binding paths
 * for the value, tooltip visibility, accent font, combo items and label text, and the column's
 * widths and margin.
 */
namespace ZenveRo.Models
{
    internal enum ColumnType
    {
        Text,
        CheckBox,
        ComboBox
    }

    /// <summary>
    /// One column of a CustomDataGrid. Width -1 fills the rest.
    /// </summary>
    internal class DataGridColumnInfo
    {
        public ColumnType Type { get; set; }
        public string Header { get; set; }
        public string BindingPath { get; set; }
        public double Width { get; set; } = -1;
        public bool Hide { get; set; }
        public string ToolTip { get; set; }
        public string ShowToolTipBindingPath { get; set; }
        public string AccentFontBindingPath { get; set; }
        public string ItemsSourceBindingPath { get; set; }
        public string LabelContentBindingPath { get; set; }
        public double LabelWidth { get; set; }
        public double MarginRight { get; set; }
    }
}
