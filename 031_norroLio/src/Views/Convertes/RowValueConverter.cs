/*
 * Produces the text for one document's column in a comparison row, with the document id fixed per
 * instance. Pivot rows give their stored string, and missing-item rows turn their bool into
 * localized item t95 for true or t96 for false.
 */
namespace norroLio.Views.Convertes
{
    using System;
    using System.Globalization;
    using System.Windows.Data;
    using ModPlusAPI;
    using Models.Generic;

    /// <summary>
    /// Конвертер значений
    /// </summary>
    public class RowValueConverter : IValueConverter
    {
        /// <summary>
        /// Document id used to look up the row's Values entry for this column.
        /// </summary>
        private readonly int _docId;

        /// <summary>
        /// Конструтор
        /// </summary>
        public RowValueConverter(int docId)
        {
            _docId = docId;
        }

        /// <summary>
        /// When set, a pivot value is read as a flag: exactly "True" becomes t95 and any other
        /// string t96, matching the texts used for missing-item rows.
        /// </summary>
        public bool CheckExistence { get; set; }

        /// <inheritdoc />
        public object Convert(object value, Type t, object p, CultureInfo c)
        {
            switch (value)
            {
                case PivotRow pivotRow:
                {
                    if (pivotRow.Values.TryGetValue(_docId, out var v))
                    {
                        if (CheckExistence)
                            v = v == bool.TrueString ? Language.GetItem("t95") : Language.GetItem("t96");
                        return v;
                    }

                    break;
                }
                
                case MissingItemRow missingItemRow:
                {
                    if (missingItemRow.Values.TryGetValue(_docId, out var v))
                        return v ? Language.GetItem("t95") : Language.GetItem("t96");
                    
                    break;
                }
            }

            // Fallback when the row has no entry for this document or is neither row type.
            return "-";
        }

        /// <inheritdoc />
        public object ConvertBack(object v, Type t, object p, CultureInfo c) =>
            throw new NotSupportedException();
    }
}
