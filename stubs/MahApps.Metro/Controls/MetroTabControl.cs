// Stand-in for the outside library MahApps.Metro: MetroTabControl and MetroTabItem.
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.Controls
{
    public class MetroTabControl : TabControl
    {
    }

    public class MetroTabItem : TabItem
    {
        public static readonly DependencyProperty CloseButtonEnabledProperty = DependencyProperty.Register(
            "CloseButtonEnabled", typeof(bool), typeof(MetroTabItem), new PropertyMetadata(false));

        /// <summary>Whether the user may close (hide) this tab; the add-in saves such tabs' visibility.</summary>
        public bool CloseButtonEnabled
        {
            get { return (bool)GetValue(CloseButtonEnabledProperty); }
            set { SetValue(CloseButtonEnabledProperty, value); }
        }
    }
}
