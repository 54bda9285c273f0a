/*
 * Adds a numeric offset, given as the converter parameter, to a double binding value and clamps
 * the sum at zero; other values pass through unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace solnoriaDimByLine.Converters;

public class MathConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        if (value is double doubleValue && parameter != null)
        {
            if (double.TryParse(parameter.ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out double offset))
            {
                // Example: value 120 with parameter "-20" gives 100, with "-150" gives 0.
                return Math.Max(0, doubleValue + offset); // не допускаем отрицательное значение
            }
        }

        return value;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
