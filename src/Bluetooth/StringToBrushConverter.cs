/*
 * Turns a colour string such as "Red" or "#FF0000" into a new SolidColorBrush for WPF bindings.
 * Null, empty or non-string input falls back to the shared Brushes.Blue, and converting back
 * always throws NotSupportedException.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace Bluetooth
{
    public class StringToBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string text = value as string;
            if (!string.IsNullOrEmpty(text))
            {
                try
                {
                    // ConvertFromString throws on text it cannot parse, and the catch turns that
                    // into the same blue fallback.
                    return new SolidColorBrush((Color)ColorConverter.ConvertFromString(text));
                }
                catch
                {
                    return Brushes.Blue;
                }
            }
            return Brushes.Blue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
