#nullable enable
using System.Windows;
using System.Windows.Controls;
using dalnoRex.Enums;
using dalnoRex.Models.ParameterModels.Editor;

namespace dalnoRex.Views.TemplateSelectors
{
    /// <summary>
    /// Шаблон выбора для ячеек со значениями, находящимися в режиме редактирования
    /// </summary>
    public class ParameterValueCellEditTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Шаблон для параметра только для чтения
        /// </summary>
        public DataTemplate? ReadOnlyTemplate { get; set; }

        /// <summary>
        /// Шаблон для параметров с типом строки
        /// </summary>
        public DataTemplate? StringTemplate { get; set; }

        /// <summary>
        /// Шаблон для многострочных параметров
        /// </summary>
        public DataTemplate? MultilineTemplate { get; set; }

        /// <summary>
        /// Шаблон для целочисленных параметров
        /// </summary>
        public DataTemplate? IntegerTemplate { get; set; }

        /// <summary>
        /// Шаблон для параметров с типом числа
        /// </summary>
        public DataTemplate? DoubleTemplate { get; set; }

        /// <summary>
        /// Шаблон для логических параметров
        /// </summary>
        public DataTemplate? BooleanTemplate { get; set; }

        /// <summary>
        /// Шаблон для параметров с некорректной записью
        /// </summary>
        public DataTemplate? NotSupportedValueTemplate { get; set; }

        /// <inheritdoc />
        public override DataTemplate? SelectTemplate(object item, DependencyObject container)
        {
            // Order matters: read-only wins over unsupported, and both win over the storage type.
            if (item is FamilyParameterWrapper { Value: { } value })
            {
                if (value is { IsReadOnly: true })
                    return ReadOnlyTemplate;

                if (value is { Supported: false })
                    return NotSupportedValueTemplate;

                // A storage type not listed below falls through to the base selector.
                if (value.StorageType == ParameterStorageType.String)
                    return StringTemplate;

                if (value.StorageType == ParameterStorageType.Multiline)
                    return MultilineTemplate;

                if (value.StorageType == ParameterStorageType.Integer)
                    return IntegerTemplate;

                if (value.StorageType == ParameterStorageType.Double)
                    return DoubleTemplate;

                if (value.StorageType == ParameterStorageType.Boolean)
                    return BooleanTemplate;
            }

            return base.SelectTemplate(item, container);
        }
    }
}
