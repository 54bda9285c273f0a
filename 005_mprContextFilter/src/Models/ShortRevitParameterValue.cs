using System.Collections.Generic;
using Autodesk.Revit.DB;
using mprContextFilter.Enums;

namespace mprContextFilter.Models
{
    /// <summary>
    /// Отмеченное значение параметра в списке отмеченного
    /// </summary>
    public class ShortRevitParameterValue
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ShortRevitParameterValue"/> class.
        /// </summary>
        /// <param name="displayValue">Отображаемое значение</param>
        /// <param name="kind">Вид значения</param>
        /// <param name="elementIds">Элементы с этим значением</param>
        public ShortRevitParameterValue(string displayValue, ParameterValueKind kind, List<ElementId> elementIds)
        {
            DisplayValue = displayValue;
            Kind = kind;
            ElementIds = elementIds;
        }

        /// <summary>
        /// Отображаемое значение
        /// </summary>
        public string DisplayValue { get; }

        /// <summary>
        /// Вид значения
        /// </summary>
        public ParameterValueKind Kind { get; }

        /// <summary>
        /// Элементы с этим значением
        /// </summary>
        public List<ElementId> ElementIds { get; }
    }
}
