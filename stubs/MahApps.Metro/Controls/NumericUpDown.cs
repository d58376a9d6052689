// Stand-in for the outside library MahApps.Metro: NumericUpDown, a number box with + / - buttons.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;

namespace MahApps.Metro.Controls
{
    /// <summary>A text box holding a nullable number (Value, two-way bindable), kept between Minimum and Maximum, with + / - buttons stepping by 1.</summary>
    public class NumericUpDown : Control
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(double?), typeof(NumericUpDown),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, null, CoerceValueToRange));

        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
            "Minimum", typeof(double), typeof(NumericUpDown), new PropertyMetadata(double.MinValue, OnRangeChanged));

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(
            "Maximum", typeof(double), typeof(NumericUpDown), new PropertyMetadata(double.MaxValue, OnRangeChanged));

        static NumericUpDown()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(NumericUpDown), new FrameworkPropertyMetadata(typeof(NumericUpDown)));
            TemplateProperty.OverrideMetadata(typeof(NumericUpDown), new FrameworkPropertyMetadata(CreateTemplate()));
            BorderBrushProperty.OverrideMetadata(typeof(NumericUpDown), new FrameworkPropertyMetadata(Brushes.Gray));
            BorderThicknessProperty.OverrideMetadata(typeof(NumericUpDown), new FrameworkPropertyMetadata(new Thickness(1)));
            IsTabStopProperty.OverrideMetadata(typeof(NumericUpDown), new FrameworkPropertyMetadata(false));
        }

        public double? Value
        {
            get { return (double?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        private static object CoerceValueToRange(DependencyObject d, object baseValue)
        {
            var control = (NumericUpDown)d;
            var value = (double?)baseValue;
            if (value == null)
            {
                return null;
            }
            return Math.Max(control.Minimum, Math.Min(control.Maximum, value.Value));
        }

        private static void OnRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            d.CoerceValue(ValueProperty);
        }

        private static void OnStepClick(object sender, RoutedEventArgs e)
        {
            var button = (FrameworkElement)sender;
            if (button.TemplatedParent is NumericUpDown control)
            {
                double step = (string)button.Tag == "+" ? 1 : -1;
                control.Value = (control.Value ?? 0) + step;
            }
        }

        private static ControlTemplate CreateTemplate()
        {
            var border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(BackgroundProperty));
            border.SetValue(Border.BorderBrushProperty, new TemplateBindingExtension(BorderBrushProperty));
            border.SetValue(Border.BorderThicknessProperty, new TemplateBindingExtension(BorderThicknessProperty));

            var dock = new FrameworkElementFactory(typeof(DockPanel));
            dock.AppendChild(CreateStepButton("+"));
            dock.AppendChild(CreateStepButton("-"));

            var text = new FrameworkElementFactory(typeof(TextBox));
            text.SetValue(Control.BorderThicknessProperty, new Thickness(0));
            text.SetValue(Control.VerticalContentAlignmentProperty, VerticalAlignment.Center);
            text.SetBinding(TextBox.TextProperty, new Binding("Value")
            {
                RelativeSource = RelativeSource.TemplatedParent,
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.LostFocus,
                TargetNullValue = string.Empty,
            });
            dock.AppendChild(text);

            border.AppendChild(dock);
            var template = new ControlTemplate(typeof(NumericUpDown)) { VisualTree = border };
            template.Seal();
            return template;
        }

        private static FrameworkElementFactory CreateStepButton(string sign)
        {
            var button = new FrameworkElementFactory(typeof(RepeatButton));
            button.SetValue(DockPanel.DockProperty, Dock.Right);
            button.SetValue(ContentControl.ContentProperty, sign);
            button.SetValue(FrameworkElement.TagProperty, sign);
            button.SetValue(FrameworkElement.MinWidthProperty, 22.0);
            button.SetValue(Control.IsTabStopProperty, false);
            button.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(OnStepClick));
            return button;
        }
    }
}
