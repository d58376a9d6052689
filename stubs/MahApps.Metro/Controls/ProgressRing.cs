// Stand-in for the outside library MahApps.Metro: ProgressRing, a spinning arc shown while IsActive.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace MahApps.Metro.Controls
{
    /// <summary>Draws a turning three-quarter circle in its Foreground while IsActive; collapsed otherwise.</summary>
    public class ProgressRing : Control
    {
        private const double DefaultSize = 60;

        private readonly RotateTransform _rotation = new RotateTransform();

        public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register(
            "IsActive", typeof(bool), typeof(ProgressRing),
            new PropertyMetadata(true, OnIsActiveChanged));

        public ProgressRing()
        {
            IsTabStop = false;
            Focusable = false;
            RenderTransformOrigin = new Point(0.5, 0.5);
            RenderTransform = _rotation;
            UpdateState();
        }

        public bool IsActive
        {
            get { return (bool)GetValue(IsActiveProperty); }
            set { SetValue(IsActiveProperty, value); }
        }

        private static void OnIsActiveChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ProgressRing)d).UpdateState();
        }

        private void UpdateState()
        {
            Visibility = IsActive ? Visibility.Visible : Visibility.Collapsed;
            var turn = new DoubleAnimation(0, 360, TimeSpan.FromSeconds(1.2)) { RepeatBehavior = RepeatBehavior.Forever };
            _rotation.BeginAnimation(RotateTransform.AngleProperty, IsActive ? turn : null);
        }

        protected override Size MeasureOverride(Size constraint)
        {
            return new Size(Math.Min(DefaultSize, constraint.Width), Math.Min(DefaultSize, constraint.Height));
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == ForegroundProperty)
            {
                InvalidateVisual();
            }
        }

        /// <summary>
        /// Unlike MahApps, whose ring is a template of animated dots, this control paints one
        /// rotating arc itself, at most 60 units across when Width or Height is not set.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            double size = Math.Min(ActualWidth, ActualHeight);
            if (double.IsNaN(Width) || double.IsNaN(Height))
            {
                size = Math.Min(size, DefaultSize);
            }
            double thickness = Math.Max(2, size / 10);
            double radius = (size - thickness) / 2;
            if (radius <= 0)
            {
                return;
            }
            var center = new Point(ActualWidth / 2, ActualHeight / 2);
            var arc = new StreamGeometry();
            using (StreamGeometryContext context = arc.Open())
            {
                context.BeginFigure(new Point(center.X, center.Y - radius), false, false);
                context.ArcTo(new Point(center.X - radius, center.Y), new Size(radius, radius), 0, true, SweepDirection.Clockwise, true, false);
            }
            arc.Freeze();
            var pen = new Pen(Foreground ?? Brushes.Gray, thickness) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round };
            drawingContext.DrawGeometry(null, pen, arc);
        }
    }
}
