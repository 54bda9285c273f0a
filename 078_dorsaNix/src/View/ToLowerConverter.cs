/*
 * A converter that shows a bound value as lowercase text and works one way only.
 */
namespace dorsaNix.View
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    internal class ToLowerConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null stays null instead of becoming an empty string.
            if (value is null)
                return null;

            // ToLower uses the current culture, not the culture argument.
            return value.ToString().ToLower();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
