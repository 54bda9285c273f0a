/*
 * Gives Collapsed as soon as any bound value is a false bool. Values that are not bools, such as
 * null, are ignored, so an empty array gives Visible.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace mprSheetCopy
{
    internal class MultiBooleanToVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            foreach (var _b in values)
            {
                if (_b is bool b && !b)
                {
                    return Visibility.Collapsed;
                }
            }

            return Visibility.Visible;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // The converter works in one direction only.
            throw new NotSupportedException();
        }
    }
}
