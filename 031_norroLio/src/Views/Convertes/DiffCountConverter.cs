/*
 * Counts the PivotRow items with IsDiff set in a bound collection, giving the number shown on a
 * tab. The conversion is one-way.
 */
namespace norroLio.Views.Convertes
{
    using System;
    using System.Collections;
    using System.Globalization;
    using System.Windows.Data;
    using Models.Generic;

    /// <summary>
    /// Подсчет отличий строк для отображения в табе
    /// </summary>
    public class DiffCountConverter : IValueConverter
    {
        /// <inheritdoc />
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null or non-collection input shows 0 rather than failing.
            if (value is not IEnumerable enumerable)
                return 0;
            
            var count = 0;
            foreach (var item in enumerable)
            {
                // For example, rows with IsDiff true, false, true count as 2; items that are not
                // PivotRow are ignored.
                if (item is PivotRow { IsDiff: true })
                    count++;
            }
            
            return count;
        }

        /// <inheritdoc />
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            throw new NotSupportedException();
    }
}
