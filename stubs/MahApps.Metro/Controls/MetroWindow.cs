// Stand-in for the outside library MahApps.Metro: MetroWindow, a Window with a bar of window commands.
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Media;

namespace MahApps.Metro.Controls
{
    /// <summary>
    /// A plain Window that shows LeftWindowCommands / RightWindowCommands in an accent-coloured bar above
    /// its content, takes its colours from the theme brushes, and can hide its minimise / maximise buttons
    /// and disable its close button.
    /// </summary>
    public class MetroWindow : Window
    {
        /// <summary>
        /// Unlike MahApps, which replaces the native title bar with its own drawn one, this
        /// template keeps the native frame and caption and puts the window commands in a bar at the
        /// top of the client area.
        /// </summary>
        private static readonly ControlTemplate WindowTemplate = CreateTemplate();

        public static readonly DependencyProperty ShowMinButtonProperty = DependencyProperty.Register(
            "ShowMinButton", typeof(bool), typeof(MetroWindow), new PropertyMetadata(true, OnCaptionButtonsChanged));

        public static readonly DependencyProperty ShowMaxRestoreButtonProperty = DependencyProperty.Register(
            "ShowMaxRestoreButton", typeof(bool), typeof(MetroWindow), new PropertyMetadata(true, OnCaptionButtonsChanged));

        public static readonly DependencyProperty IsCloseButtonEnabledProperty = DependencyProperty.Register(
            "IsCloseButtonEnabled", typeof(bool), typeof(MetroWindow), new PropertyMetadata(true, OnCaptionButtonsChanged));

        public static readonly DependencyProperty LeftWindowCommandsProperty = DependencyProperty.Register(
            "LeftWindowCommands", typeof(WindowCommands), typeof(MetroWindow), new PropertyMetadata(null));

        public static readonly DependencyProperty RightWindowCommandsProperty = DependencyProperty.Register(
            "RightWindowCommands", typeof(WindowCommands), typeof(MetroWindow), new PropertyMetadata(null));

        public MetroWindow()
        {
            // Light colours until a theme dictionary is merged in (a later merged dictionary wins).
            Resources.MergedDictionaries.Add(new ResourceDictionary
            {
                { "MahApps.Brushes.ThemeBackground", Brushes.White },
                { "MahApps.Brushes.ThemeForeground", Brushes.Black },
                { "MahApps.Brushes.Accent", new SolidColorBrush(Color.FromRgb(0x1E, 0x6F, 0xC8)) },
            });
            SetResourceReference(BackgroundProperty, "MahApps.Brushes.ThemeBackground");
            SetResourceReference(ForegroundProperty, "MahApps.Brushes.ThemeForeground");
            Template = WindowTemplate;
        }

        public bool ShowMinButton
        {
            get { return (bool)GetValue(ShowMinButtonProperty); }
            set { SetValue(ShowMinButtonProperty, value); }
        }

        public bool ShowMaxRestoreButton
        {
            get { return (bool)GetValue(ShowMaxRestoreButtonProperty); }
            set { SetValue(ShowMaxRestoreButtonProperty, value); }
        }

        public bool IsCloseButtonEnabled
        {
            get { return (bool)GetValue(IsCloseButtonEnabledProperty); }
            set { SetValue(IsCloseButtonEnabledProperty, value); }
        }

        public WindowCommands LeftWindowCommands
        {
            get { return (WindowCommands)GetValue(LeftWindowCommandsProperty); }
            set { SetValue(LeftWindowCommandsProperty, value); }
        }

        public WindowCommands RightWindowCommands
        {
            get { return (WindowCommands)GetValue(RightWindowCommandsProperty); }
            set { SetValue(RightWindowCommandsProperty, value); }
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // The minimise, maximise and close settings act on the native caption here rather than
            // on drawn buttons as in MahApps, so they need the window handle: before it exists
            // ApplyCaptionButtons does nothing, and this call applies any values set earlier.
            ApplyCaptionButtons();
        }

        private static void OnCaptionButtonsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MetroWindow)d).ApplyCaptionButtons();
        }

        /// <summary>Shows or hides the native minimise / maximise buttons and greys the close button (also blocks Alt+F4).</summary>
        private void ApplyCaptionButtons()
        {
            IntPtr hwnd = new WindowInteropHelper(this).Handle;
            if (hwnd == IntPtr.Zero)
            {
                return;
            }
            bool canMin = ShowMinButton && ResizeMode != ResizeMode.NoResize;
            bool canMax = ShowMaxRestoreButton && (ResizeMode == ResizeMode.CanResize || ResizeMode == ResizeMode.CanResizeWithGrip);
            int style = GetWindowLong(hwnd, GWL_STYLE);
            style = canMin ? style | WS_MINIMIZEBOX : style & ~WS_MINIMIZEBOX;
            style = canMax ? style | WS_MAXIMIZEBOX : style & ~WS_MAXIMIZEBOX;
            SetWindowLong(hwnd, GWL_STYLE, style);
            IntPtr menu = GetSystemMenu(hwnd, false);
            if (menu != IntPtr.Zero)
            {
                // A disabled close button is only greyed in the native system menu and caption
                // here; MahApps draws its own close button and disables that.
                EnableMenuItem(menu, SC_CLOSE, MF_BYCOMMAND | (IsCloseButtonEnabled ? MF_ENABLED : MF_GRAYED));
            }
        }

        private static ControlTemplate CreateTemplate()
        {
            var template = new ControlTemplate(typeof(MetroWindow));

            var border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(BackgroundProperty));
            border.SetValue(Border.BorderBrushProperty, new TemplateBindingExtension(BorderBrushProperty));
            border.SetValue(Border.BorderThicknessProperty, new TemplateBindingExtension(BorderThicknessProperty));

            var adorner = new FrameworkElementFactory(typeof(AdornerDecorator));
            var grid = new FrameworkElementFactory(typeof(Grid));
            var dock = new FrameworkElementFactory(typeof(DockPanel));

            var bar = new FrameworkElementFactory(typeof(DockPanel));
            bar.Name = "PART_CommandsBar";
            bar.SetValue(DockPanel.DockProperty, Dock.Top);
            bar.SetValue(DockPanel.LastChildFillProperty, false);
            bar.SetValue(FrameworkElement.MinHeightProperty, 30.0);
            bar.SetResourceReference(Panel.BackgroundProperty, "MahApps.Brushes.Accent");

            var left = new FrameworkElementFactory(typeof(ContentPresenter));
            left.SetValue(DockPanel.DockProperty, Dock.Left);
            left.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(LeftWindowCommandsProperty));
            var right = new FrameworkElementFactory(typeof(ContentPresenter));
            right.SetValue(DockPanel.DockProperty, Dock.Right);
            right.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(RightWindowCommandsProperty));
            bar.AppendChild(left);
            bar.AppendChild(right);

            var content = new FrameworkElementFactory(typeof(ContentPresenter));
            dock.AppendChild(bar);
            dock.AppendChild(content);

            var grip = new FrameworkElementFactory(typeof(ResizeGrip));
            grip.Name = "PART_ResizeGrip";
            grip.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Right);
            grip.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Bottom);
            grip.SetValue(UIElement.VisibilityProperty, Visibility.Collapsed);
            grip.SetValue(Control.IsTabStopProperty, false);

            grid.AppendChild(dock);
            grid.AppendChild(grip);
            adorner.AppendChild(grid);
            border.AppendChild(adorner);
            template.VisualTree = border;

            var gripTrigger = new Trigger { Property = ResizeModeProperty, Value = ResizeMode.CanResizeWithGrip };
            gripTrigger.Setters.Add(new Setter(UIElement.VisibilityProperty, Visibility.Visible, "PART_ResizeGrip"));
            template.Triggers.Add(gripTrigger);

            var noCommands = new MultiTrigger();
            noCommands.Conditions.Add(new Condition(LeftWindowCommandsProperty, null));
            noCommands.Conditions.Add(new Condition(RightWindowCommandsProperty, null));
            noCommands.Setters.Add(new Setter(UIElement.VisibilityProperty, Visibility.Collapsed, "PART_CommandsBar"));
            template.Triggers.Add(noCommands);

            template.Seal();
            return template;
        }

        private const int GWL_STYLE = -16;
        private const int WS_MAXIMIZEBOX = 0x10000;
        private const int WS_MINIMIZEBOX = 0x20000;
        private const uint SC_CLOSE = 0xF060;
        private const uint MF_BYCOMMAND = 0x0;
        private const uint MF_ENABLED = 0x0;
        private const uint MF_GRAYED = 0x1;

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        [DllImport("user32.dll")]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        [DllImport("user32.dll")]
        private static extern bool EnableMenuItem(IntPtr hMenu, uint uIDEnableItem, uint uEnable);
    }
}
