/*
 * Yields Visible only when the bound value and the converter parameter are both AndOr and equal.
 * Any other value, a non-AndOr value or a missing parameter yields Collapsed, and converting back
 * always throws.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using ModPlus.Enums;

namespace ModPlus.Controls
{
    internal class AndOrVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is AndOr andOr && parameter is AndOr p && andOr == p
                ? Visibility.Visible
                : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
