/*
 * Maps an enum value to true when its name matches the converter parameter ignoring case, and
 * back: a true input parses the parameter into the target enum type.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace obmeRio.Converters
{
    /// <summary>
    /// Convert enum type to bool (for radio buttons, for example)
    /// </summary>
    public class EnumToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || parameter == null)
                return false;

            return value.ToString().Equals(
                parameter.ToString(),
                StringComparison.OrdinalIgnoreCase);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is true && parameter != null)
            {
                return Enum.Parse(targetType, parameter.ToString(), true);
            }

            // A false or null input leaves the source value unchanged rather than clearing it.
            return Binding.DoNothing;
        }
    }
}
