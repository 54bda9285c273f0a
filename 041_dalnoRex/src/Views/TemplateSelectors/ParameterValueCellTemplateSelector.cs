namespace dalnoRex.Views.TemplateSelectors
{
    using Models.ParameterModels.Editor;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Селектор шаблонов для значений в ячейках
    /// </summary>
    public class ParameterValueCellTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Get or set a value indicating valid value
        /// </summary>
        public DataTemplate SupportedValueTemplate { get; set; }

        /// <summary>
        /// Get or set a value indicating invalid value
        /// </summary>
        public DataTemplate NotSupportedValueTemplate { get; set; }

        /// <inheritdoc />
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Only wrappers with a non-null Value are judged; other items get the base template.
            if (item is FamilyParameterWrapper {Value: { } v})
            {
                // Supported picks the display template; it is the same flag the edit selector
                // checks.
                return v.Supported ? SupportedValueTemplate : NotSupportedValueTemplate;
            }

            return base.SelectTemplate(item, container);
        }
    }
}
