/*
 * Converts between bool and int for bindings: true becomes 1 and false becomes 0, and going back,
 * any nonzero int becomes true.
 */
namespace dalnoRex.Views.Converters
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    /// <inheritdoc />
    public class IndexToBooleanConverter : IValueConverter
    {
        /// <inheritdoc />
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything that is not a bool, including null, yields 0.
            return value is bool b ? (b ? 1 : 0) : 0;
        }

        /// <inheritdoc />
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is int i ? i != 0 : false;
        }
    }
}
