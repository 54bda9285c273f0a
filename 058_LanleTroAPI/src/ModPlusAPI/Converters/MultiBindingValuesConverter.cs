namespace ModPlusAPI.Converters
{
    using System;
    using System.Globalization;
    using System.Windows.Data;
    using Mvvm;

    /// <summary>
    /// Конвертер значений MultiBinding в один параметр команды <see cref="MultiBindingValues"/>
    /// </summary>
    public class MultiBindingValuesConverter : IMultiValueConverter
    {
        /// <inheritdoc />
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) =>
            new MultiBindingValues(values);

        /// <inheritdoc />
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) =>
            throw new NotSupportedException();
    }
}
