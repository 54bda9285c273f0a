using System;
using System.Globalization;
using System.Windows.Data;

namespace dorsaNix.View
{
    /// <summary>
    /// Конвертер для представления строки в "нижнем" регистре
    /// </summary>
    internal class ToLowerConverter : IValueConverter
    {
        /// <summary>IValueConverter.Convert</summary>
        /// <returns>A converted value. If the method returns null, the valid null value is used.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null passes through unchanged, so the binding falls back to its own null handling.
            if (value == null)
                return null;
            // Lowering uses the current thread culture, not the culture argument, so the result
            // can vary with the UI language.
            return value.ToString().ToLower();
        }

        /// <summary>IValueConverter.ConvertBack</summary>
        /// <returns>A converted value</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // This is a one-way converter; a two-way binding that writes back through it will
            // throw.
            throw new NotImplementedException();
        }
    }
}
