/*
 * Binding converter that counts the PivotRows marked as differing in a bound collection;
 * converting back is not supported.
 */
namespace norroLio.Views.Convertes
{
    using System;
    using System.Collections;
    using System.Globalization;
    using System.Windows.Data;
    using Models.Generic;

    /// <summary>
    /// Конвертер - количество различий между документами
    /// </summary>
    public class DiffCountConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or non-enumerable value yields 0, so the bound text shows zero instead of
            // failing.
            if (value is not IEnumerable list)
                return 0;

            var cnt = 0;
            foreach (var obj in list)
            {
                // Items of any other type are skipped; for example, rows marked diff, same and
                // diff give 2.
                if (obj is PivotRow row && row.IsDiff)
                    cnt++;
            }

            return cnt;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            throw new System.NotSupportedException();
    }
}
