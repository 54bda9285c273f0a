#nullable enable
using System.Windows;
using System.Windows.Controls;
using dalnoRex.Models.ParameterModels.Editor;

namespace dalnoRex.Views.TemplateSelectors
{
    /// <summary>
    /// Шаблон выбора для ячеек с формулами (редактируемые или нет)
    /// </summary>
    public class FormulaCellTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Редактируемый шаблон
        /// </summary>
        public DataTemplate? EditableFormulaTemplate { get; set; }

        /// <summary>
        /// Нередактируемый шаблон
        /// </summary>
        public DataTemplate? NotEditableFormulaTemplate { get; set; }

        /// <inheritdoc />
        public override DataTemplate? SelectTemplate(object item, DependencyObject container)
        {
            // Only wrappers with a non-null Value are decided here; anything else falls back to
            // the default selection.
            if (item is FamilyParameterWrapper { Value: { } value })
            {
                // Whether the formula cell can be edited depends on the parameter's
                // CanAssignFormula value.
                return value.CanAssignFormula ? EditableFormulaTemplate : NotEditableFormulaTemplate;
            }

            return base.SelectTemplate(item, container);
        }
    }
}
