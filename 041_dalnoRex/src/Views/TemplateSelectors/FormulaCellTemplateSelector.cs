/*
 * Picks the template for a formula cell. A parameter wrapper with a non-null Value gets the
 * editable template when that value can take a formula, and the non-editable one otherwise;
 * anything else falls back to the default selection.
 */
namespace dalnoRex.Views.TemplateSelectors
{
    using Models.ParameterModels.Editor;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Формулы
    /// </summary>
    public class FormulaCellTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Шаблон редактирования формулы
        /// </summary>
        public DataTemplate EditableFormulaTemplate { get; set; }

        /// <summary>
        /// Шаблон которые не редактируется
        /// </summary>
        public DataTemplate NotEditableFormulaTemplate { get; set; }

        /// <inheritdoc />
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is FamilyParameterWrapper {Value: { } v})
            {
                return v.CanAssignFormula ? EditableFormulaTemplate : NotEditableFormulaTemplate;
            }

            // Null items, other object types and wrappers whose Value is null all reach this base
            // call.
            return base.SelectTemplate(item, container);
        }
    }
}
