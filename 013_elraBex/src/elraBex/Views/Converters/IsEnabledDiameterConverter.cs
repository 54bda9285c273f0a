namespace elraBex.Views.Converters
{
    using System;
    using System.Globalization;
    using System.Windows.Data;
    using ModPlusAPI;

    /// <summary>
    /// Конвертер для значения о включении полей диаметров стержней - нужно, чтобы сделать параметры неактивными, если ранее добавленных диаметров арматуры нет
    /// </summary>
    public class IsEnabledDiameterConverter : IValueConverter
    {
        /// <summary>
        /// Read once per process when the class is first used, so a later change of language is not
        /// picked up.
        /// </summary>
        private static readonly string Create;

        static IsEnabledDiameterConverter()
        {
            Create = Language.GetCommonItem("create");
        }

        /// <summary>
        /// Converts a value. 
        /// </summary>
        /// <param name="value">The value produced by the binding source.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value gives a null string, which never matches, so fields stay disabled.
            var s = value?.ToString();
            // True only when the bound text is exactly the localized "create" item, with ordinal,
            // case-sensitive comparison.
            return s == Create;
        }

        /// <summary>
        /// Converts a value. 
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Intended for one-way bindings only; a two-way binding throws here.
            throw new NotImplementedException();
        }
    }
}
