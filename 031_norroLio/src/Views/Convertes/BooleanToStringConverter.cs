/*
 * One-way WPF converter that turns a bool into TrueString or FalseString, both settable from XAML
 * and defaulting to "True" and "False".
 */
namespace norroLio.Views.Convertes
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    /// <summary>
    /// Конвертер Boolean в строку
    /// </summary>
    public class BooleanToStringConverter : IValueConverter
    {
        /// <summary>Значение для True</summary>
        public string TrueString { get; set; } = "True";
        
        /// <summary>Значение для False</summary>
        public string FalseString { get; set; } = "False";

        /// <inheritdoc />
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool b)
            {
                return b ? TrueString : FalseString;
            }

            // Any non-bool input, null included, returns Binding.DoNothing, so the target keeps
            // its current value instead of showing a misleading string.
            return Binding.DoNothing;
        }

        /// <inheritdoc />
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            throw new NotSupportedException();
    }
}
