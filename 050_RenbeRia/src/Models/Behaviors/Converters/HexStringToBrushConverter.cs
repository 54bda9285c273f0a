/*
 * A WPF converter that turns a colour string into a SolidColorBrush for binding. A value that is
 * already a Brush is returned unchanged. Null, empty, non-string or unparsable input gives a
 * transparent brush. ConvertBack returns the colour text of a SolidColorBrush and null for
 * anything else.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace RenbeRia.Models.Behaviors.Converters
{
    /// <summary>
    /// Строка цвета "#RRGGBB" в кисть; кисть пропускается как есть, прочее - прозрачная кисть
    /// </summary>
    [ValueConversion(typeof(string), typeof(Brush))]
    public class HexStringToBrushConverter : IValueConverter
    {
        /// <inheritdoc />
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Brushes are passed through, so the same binding accepts either a brush or a colour
            // string.
            if (value is Brush brush)
                return brush;
            try
            {
                // WPF's ColorConverter accepts "#RRGGBB", "#AARRGGBB" and named colours such as
                // "Red".
                return value is string s && !string.IsNullOrEmpty(s)
                    ? new SolidColorBrush((Color)ColorConverter.ConvertFromString(s))
                    : Brushes.Transparent;
            }
            catch (FormatException)
            {
                // Only FormatException is caught; a badly formed colour string falls back to
                // transparent.
                return Brushes.Transparent;
            }
        }

        /// <inheritdoc />
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is SolidColorBrush brush ? brush.Color.ToString() : null;
    }
}
