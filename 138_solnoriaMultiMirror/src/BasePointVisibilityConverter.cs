/*
 * Turns a bound BasePoint into Visible only when it equals the BasePoint given as the converter
 * parameter, and into Hidden otherwise.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace solnoriaMultiMirror
{
    public class BasePointVisibilityConverter:IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A value or parameter that is not a BasePoint also yields Hidden. Hidden keeps the
            // element's layout space, unlike Collapsed.
            return value is BasePoint v && parameter is BasePoint p && v == p ? Visibility.Visible : Visibility.Hidden;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
