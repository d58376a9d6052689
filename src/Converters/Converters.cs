using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using ZenveRo.Function;

namespace ZenveRo.Converters
{
    /// <summary>
    /// The image template of ResourceName, its big size when the bound value is true.
    /// </summary>
    internal class ImageContentConverterSize : IValueConverter
    {
        public string ResourceName { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return GlobalHelper.CurrentTheme.GetImageTemplate(ResourceName, value is bool bigSize && bigSize);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// The image ResourceName while the bound value is true, none otherwise.
    /// </summary>
    internal class BooleanToImageConverter : IValueConverter
    {
        public string ResourceName { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool show && show ? GlobalHelper.CurrentTheme.GetImageSource(ResourceName) : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// A colour such as "#FF8800" to its brush; transparent when it is not one.
    /// </summary>
    internal class HexToBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                return new SolidColorBrush((Color)ColorConverter.ConvertFromString(value as string));
            }
            catch
            {
            }
            return Brushes.Transparent;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value as SolidColorBrush)?.Color.ToString();
        }
    }
}
