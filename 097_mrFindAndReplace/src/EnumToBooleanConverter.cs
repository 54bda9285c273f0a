namespace mrFindAndReplace
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    /// <summary>
    /// Отмечает переключатель, когда значение перечисления равно ConverterParameter, и записывает
    /// это значение, когда переключатель отмечен
    /// </summary>
    public class EnumToBooleanConverter : IValueConverter
    {
        /// <inheritdoc />
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => Equals(value, parameter);

        /// <inheritdoc />
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is true ? parameter : Binding.DoNothing;
    }
}
