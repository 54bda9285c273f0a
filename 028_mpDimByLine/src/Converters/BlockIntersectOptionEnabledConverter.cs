/*
 * Gives WPF a bool for enabling a checkbox from two bound flags. It returns false when there are
 * fewer than two values or any value is still unset. Otherwise the result is false only when the
 * first flag is true and the second is false.
 */
namespace mpDimByLine.Converters
{
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Windows;
    using System.Windows.Data;

    /// <inheritdoc />
    /// <summary>
    /// Converter for for enable/disable checkboxes for NextToBlockIntersect
    /// 1 - enable/disable block intersect
    /// 2 - round to intersection point
    /// </summary>
    public class BlockIntersectOptionEnabledConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Length < 2)
            {
                return false;
            }

            if (values.Any(v => v == DependencyProperty.UnsetValue))
            {
                return false;
            }

            bool enableBlockIntersect = values[0] is bool blockIntersect && blockIntersect;
            bool roundToIntersection = values[1] is bool intersection && intersection;
            // Non-bool values count as false. So (false, anything) gives true, (true, true) gives
            // true, and (true, false) gives false. A null first value therefore enables the
            // checkbox.
            return (!enableBlockIntersect | roundToIntersection);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
