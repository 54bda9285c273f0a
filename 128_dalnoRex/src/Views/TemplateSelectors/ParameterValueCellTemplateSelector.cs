#nullable enable
using System.Windows;
using System.Windows.Controls;
using dalnoRex.Models.ParameterModels.Editor;

namespace dalnoRex.Views.TemplateSelectors
{
    /// <summary>
    /// Шаблон выбора для ячейки со значениями для отображения
    /// </summary>
    public class ParameterValueCellTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Корректное значение
        /// </summary>
        public DataTemplate? SupportedValueTemplate { get; set; }

        /// <summary>
        /// Некорректное значение
        /// </summary>
        public DataTemplate? NotSupportedValueTemplate { get; set; }

        /// <inheritdoc />
        public override DataTemplate? SelectTemplate(object item, DependencyObject container)
        {
            // Wrappers without a Value use the default template instead of either the supported or
            // unsupported one.
            if (item is FamilyParameterWrapper { Value: { } value })
            {
                return value.Supported ? SupportedValueTemplate : NotSupportedValueTemplate;
            }

            return base.SelectTemplate(item, container);
        }
    }
}
