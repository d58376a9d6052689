/*
 * A DataGrid subclass that builds its columns in code from a list of DataGridColumnInfo
 * descriptions and wires selection and drag-and-drop. InitializationOptions binds SelectedIndex to
 * a property under a view-model path. InitializationColumns appends one checkbox column, combo-box
 * template column or read-only text column per description. OpenDrop enables GongSolutions
 * drag-and-drop with a DataGridHandler<T> as the drop handler and returns that handler. Each
 * description is built in its own try, so one that throws is skipped while the rest are still
 * added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using ZenveRo.Function;
using ZenveRo.Models;
using ZenveRo.ViewModels;

namespace ZenveRo.Controls
{
    internal class CustomDataGrid : DataGrid
    {
        static CustomDataGrid()
        {
            // Registers the type as its own default style key, so a theme style keyed on
            // CustomDataGrid applies instead of the DataGrid style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CustomDataGrid), new FrameworkPropertyMetadata(typeof(CustomDataGrid)));
        }


        public void InitializationOptions(string aDataContextPropertyPath)
        {
            try
            {
                // For example, a path of Mails binds SelectedIndex to Mails followed by
                // AppStyle.DataGridSelectedIndex on the DataContext.
                SetBinding(DataGrid.SelectedIndexProperty, new Binding(aDataContextPropertyPath + "." + AppStyle.DataGridSelectedIndex));
            }
            catch { }

        }

        /// <summary>
        /// aBindingSource names the member under DataContext that holds the header checkbox state
        /// and visibility. Columns are appended, so calling this twice repeats every column.
        /// </summary>
        public void InitializationColumns(List<DataGridColumnInfo> aColumnInfos, string aBindingSource = "")
        {
            var comboBoxCount = 0;
            foreach (var columnInfo in aColumnInfos)
            {
                try
                {
                    if (columnInfo.Type == ColumnType.CheckBox)
                    {
                        // TwoWay with PropertyChanged writes each check to the row item
                        // immediately rather than on cell commit.
                        var checkboxColumn = new DataGridCheckBoxColumn
                        {
                            Binding = new Binding(columnInfo.BindingPath)
                            {
                                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                                Mode = BindingMode.TwoWay,
                            },
                            Width = 50,
                            ElementStyle = GlobalHelper.CurrentTheme.GetGenericStyle("DataGridCheckBoxStyle"),
                            EditingElementStyle = GlobalHelper.CurrentTheme.GetGenericStyle("DataGridCheckBoxStyle"),
                            CanUserResize = false,
                        };

                        // The header holds a checkbox whose check state and visibility bind to
                        // DataContext plus aBindingSource plus the AppStyle header names. For
                        // example, aBindingSource Vm gives
                        // DataContext.Vm.<DataGridHeaderSelected>.
                        var factory = new FrameworkElementFactory(typeof(CheckBox));
                        factory.SetBinding(ToggleButton.IsCheckedProperty, GlobalHelper.CurrentWindow.CreateBinding("DataContext." + aBindingSource + "." + AppStyle.DataGridHeaderSelected, typeof(DataGrid), BindingMode.TwoWay));
                        factory.SetBinding(VisibilityProperty, GlobalHelper.CurrentWindow.CreateBinding("DataContext." + aBindingSource + "." + AppStyle.DataGridHeaderVisibility, typeof(DataGrid), BindingMode.Default));
                        factory.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Left);
                        factory.SetValue(MarginProperty, new Thickness(3, 0, 0, 0));
                        checkboxColumn.HeaderTemplate = new DataTemplate { VisualTree = factory };
                        Columns.Add(checkboxColumn);
                    }
                    else if (columnInfo.Type == ColumnType.ComboBox)
                    {
                        // Builds a new style based on the theme combo style, so the per-column
                        // right margin does not alter the shared style.
                        Style comboBoxStyle = new Style(typeof(ComboBox), GlobalHelper.CurrentTheme.GetGenericStyle("DataGridComboBoxStyle"));
                        comboBoxStyle.Setters.Add(new Setter(MarginProperty, new Thickness(0, 0, columnInfo.MarginRight, 0)));

                        FrameworkElementFactory gridFactory = new FrameworkElementFactory(typeof(Grid));

                        // The label column gets zero width when no label binding is given, so the
                        // combo box fills the cell.
                        FrameworkElementFactory column0 = new FrameworkElementFactory(typeof(ColumnDefinition));
                        if (!string.IsNullOrEmpty(columnInfo.LabelContentBindingPath))
                        {
                            column0.SetValue(ColumnDefinition.WidthProperty, new GridLength(columnInfo.LabelWidth));
                        }
                        else
                        {
                            column0.SetValue(ColumnDefinition.WidthProperty, new GridLength(0));
                        }
                        gridFactory.AppendChild(column0);

                        FrameworkElementFactory column1 = new FrameworkElementFactory(typeof(ColumnDefinition));
                        column1.SetValue(ColumnDefinition.WidthProperty, new GridLength(1, GridUnitType.Star));
                        gridFactory.AppendChild(column1);

                        if (!string.IsNullOrEmpty(columnInfo.LabelContentBindingPath))
                        {
                            FrameworkElementFactory labelFactory = new FrameworkElementFactory(typeof(Label));
                            labelFactory.SetBinding(ContentControl.ContentProperty, new Binding(columnInfo.LabelContentBindingPath));
                            labelFactory.SetValue(Grid.ColumnProperty, 0);
                            gridFactory.AppendChild(labelFactory);
                        }

                        FrameworkElementFactory comboBox = new FrameworkElementFactory(typeof(ComboBox));
                        // When the items path mentions DataContext, ElementName is set to this
                        // grid's Name, so the path is resolved from the grid rather than the row
                        // item. Otherwise the row item is the source.
                        comboBox.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(columnInfo.ItemsSourceBindingPath) { Mode = BindingMode.TwoWay, ElementName = columnInfo.ItemsSourceBindingPath.Contains("DataContext") ? Name : null });
                        // The row item stores the selected index at BindingPath, not the selected
                        // value.
                        comboBox.SetBinding(ComboBox.SelectedIndexProperty, new Binding(columnInfo.BindingPath) { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged, Mode = BindingMode.TwoWay });
                        comboBox.SetValue(StyleProperty, comboBoxStyle);
                        comboBox.SetValue(Grid.ColumnProperty, 1);
                        gridFactory.AppendChild(comboBox);

                        DataTemplate cellTemplate = new DataTemplate() { VisualTree = gridFactory };
                        DataGridTemplateColumn templateColumn = new DataGridTemplateColumn()
                        {
                            CellTemplate = cellTemplate,
                            Width = columnInfo.Width == -1 ? new DataGridLength(1, DataGridLengthUnitType.Star) : new DataGridLength(columnInfo.Width),
                            Header = GlobalHelper.CurrentLang.GetXMLText(columnInfo.Header),
                        };
                        comboBoxCount++;
                        Columns.Add(templateColumn);
                    }
                    else
                    {
                        var textColumn = new DataGridTextColumn
                        {
                            Binding = new Binding(columnInfo.BindingPath),
                            Width = columnInfo.Width == -1 ? new DataGridLength(1, DataGridLengthUnitType.Star) : new DataGridLength(columnInfo.Width),
                            Header = GlobalHelper.CurrentLang.GetXMLText(columnInfo.Header),
                            IsReadOnly = true,
                        };
                        // A hidden column keeps its binding and header but takes no space.
                        if (columnInfo.Hide == true)
                        {
                            textColumn.Visibility = Visibility.Collapsed;
                        }

                        if (!string.IsNullOrEmpty(columnInfo.AccentFontBindingPath))
                        {
                            Style style = new Style(typeof(DataGridCell));
                            style.BasedOn = GlobalHelper.CurrentTheme.GetGenericStyle(AppStyle.DataGridCellBaseStyle);
                            // Foreground comes from each row item's property at
                            // AccentFontBindingPath, so colour can differ per row.
                            Setter setter = new Setter(DataGridCell.ForegroundProperty, new Binding(columnInfo.AccentFontBindingPath));
                            style.Setters.Add(setter);

                            textColumn.CellStyle = style;
                        }

                        // Replaces the plain header with a horizontal panel holding the header
                        // text and an optional info button.
                        FrameworkElementFactory headerTemplateFactory = new FrameworkElementFactory(typeof(StackPanel));
                        headerTemplateFactory.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);


                        FrameworkElementFactory textBlockFactory = new FrameworkElementFactory(typeof(TextBlock));
                        // The header text is copied as a fixed value at build time, so it does not
                        // follow later changes to Header.
                        textBlockFactory.SetValue(TextBlock.TextProperty, textColumn.Header);
                        textBlockFactory.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
                        headerTemplateFactory.AppendChild(textBlockFactory);

                        if (!String.IsNullOrEmpty(columnInfo.ToolTip))
                        {
                            FrameworkElementFactory buttonFactory = new FrameworkElementFactory(typeof(Button));
                            buttonFactory.SetValue(FrameworkElement.StyleProperty, GlobalHelper.CurrentTheme.GetGenericStyle("IconButtonStyle"));
                            buttonFactory.SetValue(ContentPresenter.ContentTemplateProperty, GlobalHelper.CurrentTheme.GetImageTemplate("Information", false));
                            buttonFactory.SetValue(FrameworkElement.ToolTipProperty, GlobalHelper.CurrentLang.GetXMLText(columnInfo.ToolTip));
                            buttonFactory.SetValue(FrameworkElement.MarginProperty, new Thickness(0, 1, 0, 0));
                            if (!string.IsNullOrEmpty(columnInfo.ShowToolTipBindingPath))
                            {
                                // Visibility binds through CreateBinding to ShowToolTipBindingPath
                                // relative to typeof(DataGrid), so the info button can be hidden
                                // per grid.
                                buttonFactory.SetBinding(FrameworkElement.VisibilityProperty, GlobalHelper.CurrentWindow.CreateBinding(columnInfo.ShowToolTipBindingPath, typeof(DataGrid)));
                            }
                            // Clicking the info button shows a message with columnInfo.ToolTip,
                            // titled with the column header text.
                            buttonFactory.AddHandler(Button.ClickEvent, new RoutedEventHandler((sender, e) =>
                            {
                                GlobalHelper.CurrentDialog.ShowMessage(columnInfo.ToolTip, null, textColumn.Header.ToString());
                            }));
                            headerTemplateFactory.AppendChild(buttonFactory);
                        }

                        textColumn.HeaderTemplate = new DataTemplate { VisualTree = headerTemplateFactory };
                        comboBoxCount++;
                        Columns.Add(textColumn);
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Makes the grid both a drag source and a drop target with the theme accent as the drop
        /// adorner brush, and returns the handler so the caller holds the same instance the grid
        /// uses.
        /// </summary>
        public DataGridHandler<T> OpenDrop<T>() where T : class
        {
            DataGridHandler<T> dataGridHandler = new DataGridHandler<T>();      
            GongSolutions.Wpf.DragDrop.DragDrop.SetIsDragSource(this, true);
            GongSolutions.Wpf.DragDrop.DragDrop.SetIsDropTarget(this, true);
            GongSolutions.Wpf.DragDrop.DragDrop.SetDropTargetAdornerBrush(this, GlobalHelper.CurrentTheme.ThemeAccent);
            GongSolutions.Wpf.DragDrop.DragDrop.SetDropHandler(this, dataGridHandler);
            return dataGridHandler;
        }

        /// <summary>
        /// Scrolls the selected item into view, and does nothing when no item is selected.
        /// </summary>
        public void RefreshScrollingBySelect()
        {
            object lCurrentItem = SelectedItem;
            if (lCurrentItem != null)
            {
                ScrollIntoView(lCurrentItem);
            }
        }
    }
}
