using System;
using System.Globalization;
using System.Windows.Data;
using belviRex.Models;

namespace belviRex.View.Converters
{
    /// <summary>
    /// Gathers the values of a MultiBinding into one command parameter, <see cref="MultiBindingParameters"/>.
    /// </summary>
    internal class MultiBindingParametersConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return new MultiBindingParameters(values);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
