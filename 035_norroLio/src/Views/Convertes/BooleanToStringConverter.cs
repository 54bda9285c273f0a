namespace norroLio.Views.Convertes
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    /// <summary>
    /// Конвертор для <see cref="bool"/> -> <see cref="string"/>
    /// </summary>
    public class BooleanToStringConverter : IValueConverter
    {
        /// <summary>
        /// Gets or sets string for conversion TRUE
        /// </summary>
        public string TrueString { get; set; } = "True";

        /// <summary>
        /// Gets or sets string for conversion FALSE
        /// </summary>
        public string FalseString { get; set; } = "False";

        /// <inheritdoc/>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Non-boolean values, including null, give Binding.DoNothing so the target keeps its
            // current value.
            if (value is bool b)
                return b ? this.TrueString : this.FalseString;

            return Binding.DoNothing;
        }

        /// <inheritdoc/>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only; writing back is not supported.
            throw new NotSupportedException();
        }
    }
}
