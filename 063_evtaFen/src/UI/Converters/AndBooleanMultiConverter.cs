/*
 * Combines several bound values into one logical AND for multi-bindings. A value that is false or
 * not a bool, including null or an unset binding value, yields false, while an empty values array
 * yields true. Converting back is not supported.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace evtaFen.UI.Converters
{
    public class AndBooleanMultiConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            foreach (var value in values)
            {
                if (value is bool b)
                {
                    if (!b)
                        return false;
                }
                else
                {
                    return false;
                }
            }

            return true;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
