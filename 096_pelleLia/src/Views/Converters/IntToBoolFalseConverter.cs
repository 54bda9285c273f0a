/*
 * Turns an int into a bool for bindings: any value other than IntValueForFalse (0 by default)
 * gives true. ConvertBack is not supported.
 */
using System.Windows.Data;

namespace pelleLia.Views.Converters
{
    public class IntToBoolFalseConverter : IValueConverter
    {
        public int IntValueForFalse { get; set; } = 0;

        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is int intValue)
                return intValue != IntValueForFalse;
            // A null or non-int value also gives true, which is the opposite of the fallback in
            // IntToBoolTrueConverter.
            return true;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }
    }
}
