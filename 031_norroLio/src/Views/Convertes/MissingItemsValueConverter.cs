/*
 * Reports whether a row's item exists in one document, whose id is fixed per converter instance.
 * The column binders feed this result into a data trigger that highlights a cell when it is false.
 */
namespace norroLio.Views.Convertes
{
    using System;
    using System.Globalization;
    using System.Windows.Data;
    using Models.Generic;

    /// <summary>
    /// Конвертер значений для отсутствующих элементов
    /// </summary>
    public class MissingItemsValueConverter : IValueConverter
    {
        /// <summary>
        /// Key into the row's Values dictionary that selects this column's document.
        /// </summary>
        private readonly int _docId;

        /// <summary>
        /// Конструктор для отображения отдельных типов
        /// </summary>
        public MissingItemsValueConverter(int docId)
        {
            _docId = docId;
        }

        /// <inheritdoc />
        public object Convert(object value, Type t, object p, CultureInfo c)
        {
            switch (value)
            {
                case PivotRow pivotRow:
                {
                    // Pivot rows store text, so only the exact string "True" counts as present;
                    // "true" or any other text yields false.
                    if (pivotRow.Values.TryGetValue(_docId, out var val))
                        return val == bool.TrueString;
                    
                    break;
                }
                
                case MissingItemRow missingItemRow:
                {
                    if (missingItemRow.Values.TryGetValue(_docId, out var missing))
                        return missing;
                    
                    break;
                }
            }

            // Rows without an entry for this document, and values of other types, give "-", which
            // never equals false, so such cells stay unhighlighted.
            return "-";
        }

        /// <inheritdoc />
        public object ConvertBack(object v, Type t, object p, CultureInfo c) =>
            throw new NotSupportedException();
    }
}
