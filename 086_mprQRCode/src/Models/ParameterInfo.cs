using System.Collections.Generic;
using Autodesk.Revit.DB;
using ModPlusAPI;

namespace mprQRCode.Models
{
#pragma warning disable CA1819 // Свойства не должны возвращать массивы
    /// <summary>
    /// Информация о параметре
    /// </summary>
    public class ParameterInfo
    {
        /// <summary>
        /// Информация о параметре
        /// </summary>
        /// <param name="parameter">Объект интерфейса параметра</param>
        /// <param name="isInstanceParameter">Является ли параметр параметром экземпляра</param>
        public ParameterInfo(Parameter parameter, bool isInstanceParameter)
        {
            Parameter = parameter;
            // Name comes from the definition, so a parameter without a definition cannot be
            // wrapped.
            Name = parameter.Definition.Name;
            IsInstanceParameter = isInstanceParameter;
            CategoryIds = new HashSet<ElementId>();
        }

        /// <summary>
        /// Имя параметра
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Является ли выбранный параметр параметром экземпляра
        /// </summary>
        public bool IsInstanceParameter { get; }

        /// <summary>
        /// Параметр
        /// </summary>
        public Parameter Parameter { get; }

        /// <summary>
        /// Идентификаторы категорий, к которым относится параметр
        /// </summary>
        public HashSet<ElementId> CategoryIds { get; }

        /// <summary>
        /// Описание параметра
        /// </summary>
        public string Description =>
            IsInstanceParameter
                ? Language.GetItem("h6")
                : Language.GetItem("h7");

        /// <summary>
        /// Получить тот же параметр у указанного элемента (или его типа)
        /// </summary>
        /// <param name="element">Элемент</param>
        public Parameter GetSameParameter(Element element)
        {
            if (element is null)
                return null;

            // Type parameters are read from the element's type, not from the element itself.
            if (IsInstanceParameter)
                return GetSameParameter(element, Parameter);
            
            var elementType = element.Document.GetElement(element.GetTypeId());
            // Elements without a type, such as those with an invalid type id, give null rather
            // than throwing.
            return elementType is null
                ? null
                : GetSameParameter(elementType, Parameter);
        }

        private static Parameter GetSameParameter(Element element, Parameter parameter)
        {
            // Lookup order: shared parameters by GUID, then built-in by enum, then by name; a name
            // match may hit a different parameter with the same name.
            if (parameter.IsShared)
                return element.get_Parameter(parameter.GUID);
            if (parameter.Definition is InternalDefinition definition && definition.BuiltInParameter != BuiltInParameter.INVALID)
            {
                return element.get_Parameter(definition.BuiltInParameter);
            }

            return element.LookupParameter(parameter.Definition.Name);
        }
    }
#pragma warning restore CA1819 // Свойства не должны возвращать массивы
}
