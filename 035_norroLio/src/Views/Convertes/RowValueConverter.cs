namespace norroLio.Views.Convertes
{
    using System;
    using System.Globalization;
    using System.Windows.Data;
    using Models.Generic;
    using ModPlusAPI;

    /// <summary>
    /// Конвертер для получения значения ячейки <see cref="PivotRow"/>
    /// <br>Или для <see cref="MissingItemRow"/> and <see cref="MissingSubItemRow"/></br>
    /// </summary>
    public class RowValueConverter : IValueConverter
    {
        private readonly int _docId;

        /// <summary>
        /// Initializes a new instance of the <see cref="RowValueConverter"/> class.
        /// </summary>
        public RowValueConverter(int docId) => this._docId = docId;

        /// <summary>
        /// When true, pivot row values are treated as existence flags and shown as localized
        /// present or absent text.
        /// </summary>
        public bool CheckExistence { get; set; }

        /// <inheritdoc/>
        public object Convert(object value, Type t, object p, CultureInfo c)
        {
            // Any row without a value for this document id shows "-".
            switch (value)
            {
                case PivotRow pivotRow when pivotRow.Values.TryGetValue(this._docId, out var obj):
                    if (this.CheckExistence)
                        obj = obj == bool.TrueString ? Language.GetItem("t95") : Language.GetItem("t96");

                    return obj;

                case MissingItemRow missingItemRow
                    when missingItemRow.Values.TryGetValue(this._docId, out var obj):
                    return obj ? Language.GetItem("t95") : Language.GetItem("t96");
            }

            return "-";
        }

        /// <inheritdoc/>
        public object ConvertBack(object v, Type t, object p, CultureInfo c) => throw new NotSupportedException();
    }
}
