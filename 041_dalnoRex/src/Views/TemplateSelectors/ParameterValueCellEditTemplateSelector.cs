/*
 * Chooses the editing template for a parameter value cell from the wrapper's Value. Read-only and
 * unsupported states are checked before the storage type, which then selects one of five editors:
 * string, multiline, integer, double or Yes/No. Items that are not wrappers, wrappers with a null
 * Value, and storage types outside these five get the base selection.
 */
namespace dalnoRex.Views.TemplateSelectors
{
    using Models.ParameterModels.Editor;
    using System.Windows;
    using System.Windows.Controls;
    using Enums;

    /// <summary>
    /// Селектор шаблонов для редактирования
    /// </summary>
    public class ParameterValueCellEditTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Только для чтения
        /// </summary>
        public DataTemplate ReadOnlyTemplate { get; set; }

        /// <summary>
        /// Строка
        /// </summary>
        public DataTemplate StringTemplate { get; set; }

        /// <summary>
        /// Многострочный
        /// </summary>
        public DataTemplate MultilineTemplate { get; set; }

        /// <summary>
        /// Целочисленный
        /// </summary>
        public DataTemplate IntegerTemplate { get; set; }

        /// <summary>
        /// Вещественный
        /// </summary>
        public DataTemplate DoubleTemplate { get; set; }

        /// <summary>
        /// Да/Нет
        /// </summary>
        public DataTemplate BooleanTemplate { get; set; }

        /// <summary>
        /// Не поддерживается
        /// </summary>
        public DataTemplate NotSupportedValueTemplate { get; set; }

        /// <inheritdoc />
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is FamilyParameterWrapper {Value: { } v})
            {
                // Order matters here: a value that is both read-only and unsupported gets
                // ReadOnlyTemplate, because this test comes first.
                if (v != null && v.IsReadOnly)
                    return ReadOnlyTemplate;
                if (v != null && !v.Supported)
                    return NotSupportedValueTemplate;
                // Only one storage-type test can match, since StorageType holds a single value.
                // For example, a writable, supported Integer value passes the first two tests and
                // matches IntegerTemplate on the third.
                if (v.StorageType == ParameterStorageType.String)
                    return StringTemplate;
                if (v.StorageType == ParameterStorageType.Multiline)
                    return MultilineTemplate;
                if (v.StorageType == ParameterStorageType.Integer)
                    return IntegerTemplate;
                if (v.StorageType == ParameterStorageType.Double)
                    return DoubleTemplate;
                if (v.StorageType == ParameterStorageType.Boolean)
                    return BooleanTemplate;
            }

            return base.SelectTemplate(item, container);
        }
    }
}
