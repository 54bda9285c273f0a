/*
 * Chooses the display template for a grid cell that shows a SummaryParameter. When IsDifferent is
 * set, Bool parameters keep BoolTemplate and every other type gets StringTemplate. Otherwise the
 * template follows the data type, as in the edit selector.
 */
using System.Windows;
using System.Windows.Controls;
using mprTypeManager.Enum;
using mprTypeManager.Models;

namespace mprTypeManager.Views
{
    public class ParameterCellTemplateSelector : DataTemplateSelector
    {
        public DataTemplate? IntegerTemplate { get; set; }
        public DataTemplate? DoubleTemplate { get; set; }
        public DataTemplate? StringTemplate { get; set; }
        public DataTemplate? BoolTemplate { get; set; }
        public DataTemplate? ReferenceTemplate { get; set; }
        public DataTemplate? WorkSeTemplate { get; set; }
        public override DataTemplate? SelectTemplate(object? item, DependencyObject? container)
        {
            if (item is SummaryParameter paramItem)
            {
                // For example, a Double or WorkSet parameter with IsDifferent set gets
                // StringTemplate instead of DoubleTemplate or WorkSeTemplate, while a Bool one
                // still gets BoolTemplate.
                if (paramItem.IsDifferent)
                {
                    if (paramItem.DataType == ParamDataType.Bool)
                        return BoolTemplate;
                    return StringTemplate;
                }
                switch (paramItem.DataType)
                {
                    case ParamDataType.Double:
                        return DoubleTemplate;
                    case ParamDataType.Integer:
                        return IntegerTemplate;
                    case ParamDataType.String:
                        return StringTemplate;
                    case ParamDataType.Bool:
                        return BoolTemplate;
                    case ParamDataType.Reference:
                        return ReferenceTemplate;
                    case ParamDataType.WorkSet:
                        return WorkSeTemplate;
                }
            }
            // An item that is not a SummaryParameter, or a type with no case, gets the base
            // result, which is null.
            return base.SelectTemplate(item, container);
        }
    }
}
