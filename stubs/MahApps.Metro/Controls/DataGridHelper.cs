// Stand-in for the outside library MahApps.Metro: DataGridHelper's attached property.
using System.Windows;

namespace MahApps.Metro.Controls
{
    public static class DataGridHelper
    {
        /// <summary>Set from XAML on DataGrids; this stand-in only keeps the value.</summary>
        public static readonly DependencyProperty EnableSelectionControlProperty = DependencyProperty.RegisterAttached(
            "EnableSelectionControl", typeof(bool), typeof(DataGridHelper), new PropertyMetadata(false));

        public static bool GetEnableSelectionControl(UIElement element)
        {
            return (bool)element.GetValue(EnableSelectionControlProperty);
        }

        public static void SetEnableSelectionControl(UIElement element, bool value)
        {
            element.SetValue(EnableSelectionControlProperty, value);
        }
    }
}
