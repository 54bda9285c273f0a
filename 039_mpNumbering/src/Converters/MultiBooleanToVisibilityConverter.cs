namespace mpNumbering.Converters;

using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

/// <summary>
/// Множественный конвертер для IsChecked
/// </summary>
public class MultiBooleanToVisibilityConverter :
    IMultiValueConverter
{
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        // Values that are not bool, such as unset bindings, are ignored, so all-non-bool input
        // gives Visible.
        foreach (object value in values)
        {
            // Если отключен хотя бы один из элементов - то свойство Visibility будет отключено
            if (value is bool boolValue && !boolValue)
                return Visibility.Collapsed;
        }

        return Visibility.Visible;
    }

    /// <summary>
    /// Only one-way binding is supported.
    /// </summary>
    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
