using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace Bluetooth
{
    /// <summary>
    /// Turns a colour name or hex string into a SolidColorBrush; any input that is not a parsable,
    /// non-empty string falls back to blue rather than throwing.
    /// </summary>
    public class StringToBrushConverter : IValueConverter
    {
        public object Convert(object c, Type e, object i, CultureInfo m)
        {
            string n = c as string;
            if (n != null && !string.IsNullOrEmpty(n))
            {
                try
                {
                    return new SolidColorBrush((Color)ColorConverter.ConvertFromString(n));
                }
                catch
                {
                    return Brushes.Blue;
                }
            }
            return Brushes.Blue;
        }

        /// <summary>
        /// One-way only; binding back from a brush is not supported.
        /// </summary>
        public object ConvertBack(object c, Type e, object i, CultureInfo m)
        {
            throw new NotSupportedException();
        }
    }
}
