/*
 * Turns an int into a bool that is true only when it equals IntValueForTrue (0 unless set). For
 * example, with IntValueForTrue 2, a value of 2 gives true and 3 gives false.
 */
using System.Windows.Data;

namespace pelleLia.Views.Converters
{
    public class IntToBoolTrueConverter : IValueConverter
    {
        public int IntValueForTrue { get; set; } = 0;
        
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is int intValue)
                return IntValueForTrue == intValue;
            // A null or non-int value gives false.
            return default(bool);
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }
    }
}
