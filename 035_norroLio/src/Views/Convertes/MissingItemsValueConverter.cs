namespace norroLio.Views.Convertes
{
    using System;
    using System.Globalization;
    using System.Windows.Data;
    using Models.Generic;

    /// <summary>
    /// Конвертер для получения значения Bool для строки различной модели
    /// <br>Для <see cref="MissingItemRow"/> and <see cref="MissingSubItemRow"/></br>
    /// </summary>
    public class MissingItemsValueConverter : IValueConverter
    {
        private readonly int _docId;

        /// <summary>
        /// Initializes a new instance of the <see cref="MissingItemsValueConverter"/> class.
        /// </summary>
        public MissingItemsValueConverter(int docId) => this._docId = docId;

        /// <inheritdoc/>
        public object Convert(object value, Type t, object p, CultureInfo c)
        {
            // Returns a bool for known documents and the string "-" when the row type or document
            // id is not matched, so triggers comparing with false do not fire for "-".
            switch (value)
            {
                case PivotRow pivotRow when pivotRow.Values.TryGetValue(this._docId, out var obj):
                    // Pivot rows store existence as text; only an exact match with bool.TrueString
                    // counts as present.
                    return obj == bool.TrueString;

                case MissingItemRow missingItemRow
                    when missingItemRow.Values.TryGetValue(this._docId, out var obj):
                    return obj;
            }

            return "-";
        }

        /// <inheritdoc/>
        public object ConvertBack(object v, Type t, object p, CultureInfo c) => throw new NotSupportedException();
    }
}
