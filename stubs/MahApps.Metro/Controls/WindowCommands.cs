// Stand-in for the outside library MahApps.Metro: WindowCommands, the buttons shown in a MetroWindow's command bar.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MahApps.Metro.Controls
{
    /// <summary>A horizontal row of items (buttons, labels) shown by MetroWindow; buttons in it are drawn flat.</summary>
    public class WindowCommands : ItemsControl
    {
        private static readonly ItemsPanelTemplate HorizontalPanel = CreatePanel();

        public static readonly DependencyProperty ShowLastSeparatorProperty = DependencyProperty.Register(
            "ShowLastSeparator", typeof(bool), typeof(WindowCommands), new PropertyMetadata(true));

        public WindowCommands()
        {
            ItemsPanel = HorizontalPanel;
            Focusable = false;
            var flatButton = new Style(typeof(Button));
            flatButton.Setters.Add(new Setter(Control.BackgroundProperty, Brushes.Transparent));
            flatButton.Setters.Add(new Setter(Control.BorderBrushProperty, Brushes.Transparent));
            flatButton.Setters.Add(new Setter(Control.PaddingProperty, new Thickness(8, 0, 8, 0)));
            Resources.Add(typeof(Button), flatButton);
        }

        /// <summary>Kept for the callers; this stand-in draws no separators between the commands.</summary>
        public bool ShowLastSeparator
        {
            get { return (bool)GetValue(ShowLastSeparatorProperty); }
            set { SetValue(ShowLastSeparatorProperty, value); }
        }

        private static ItemsPanelTemplate CreatePanel()
        {
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            var template = new ItemsPanelTemplate(panel);
            template.Seal();
            return template;
        }
    }
}
