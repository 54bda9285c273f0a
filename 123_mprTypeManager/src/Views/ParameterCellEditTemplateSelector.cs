/*
 * Chooses the editing template for a grid cell from the data type of the SummaryParameter it
 * shows. There is one template property per type, each assigned from markup.
 */
#nullable enable
using mprTypeManager.Enum;
using mprTypeManager.Models;
using System.Windows;
using System.Windows.Controls;

namespace mprTypeManager.Views
{
    public class ParameterCellEditTemplateSelector : DataTemplateSelector
    {
        public DataTemplate? IntegerTemplate { get; set; }
        public DataTemplate? StringTemplate { get; set; }
        public DataTemplate? DoubleTemplate { get; set; }
        public DataTemplate? BoolTemplate { get; set; }
        public DataTemplate? ReferenceTemplate { get; set; }
        public DataTemplate? WorkSetTemplate { get; set; }
        
        /// <summary>
        /// An item that is not a SummaryParameter, or a data type with no case, falls through to
        /// the base selector, which returns null. A template property left unset also gives null
        /// for its type.
        /// </summary>
        public override DataTemplate? SelectTemplate(object? item, DependencyObject? container)
        {
            if (item is SummaryParameter paramItem)
            {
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
                        return WorkSetTemplate;

                }
            }
            return base.SelectTemplate(item, container);
        }
    }
}
