/*
 * Adapts drawing images for WPF bindings. A one-way converter turns a System.Drawing image into an
 * ImageSource through the ToBitmapImage extension, and passes an existing BitmapImage through
 * unchanged.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Data;
using JaltaZo;

namespace System.Windows.Media
{
    [ValueConversion(typeof(System.Drawing.Image), typeof(ImageSource))]
    public class ImageConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null) return null;
            if (value is System.Windows.Media.Imaging.BitmapImage) return value;
            return ((System.Drawing.Image)value).ToBitmapImage();
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Conversion is one-way, so a value written back from the target always yields null.
            return null;
        }
    }
}
