/*
 * Computes one enabled flag for a multi-binding from two boolean inputs. It is true when the first
 * input is off or the second is on, and non-bool inputs count as off; ConvertBack is not
 * supported, so the binding is one-way.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace solnoriaDimByLine.Converters;

/// <summary>
/// Конвертер, для определения доступности параметра пересечения с блоками
/// </summary>
public class BlockIntersectOptionEnabledConverter : IMultiValueConverter
{
    public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        // Unset values occur while a binding source is unresolved, and the option is then
        // disabled.
        if (values.Length < 2 || System.Linq.Enumerable.Any(values, v => v == DependencyProperty.UnsetValue))
            return false;

        var baseEnabled = values[0] is bool b0 && b0;
        var secondEnabled = values[1] is bool b1 && b1;
        return !baseEnabled || secondEnabled;
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, 
        System.Globalization.CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
