namespace solnoriaMultiScale;

using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

/// <summary>
/// Конвертер, возвращающий Visibility на основании выбнанного значения базовой точки
/// </summary>
public class BasePointVisibilityConverter : IValueConverter
{
    /// <summary>
    /// Convert
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Visible only when both the bound value and the converter parameter are BasePoint and
        // equal; a missing or non-BasePoint parameter gives Collapsed, so one marker shows per
        // chosen point.
        return value is BasePoint basePoint && parameter is BasePoint && basePoint == (BasePoint)parameter
            ? Visibility.Visible
            : Visibility.Collapsed;
    }

    /// <summary>
    /// Convert back
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Convert back не используется
        throw new NotSupportedException();
    }
}
