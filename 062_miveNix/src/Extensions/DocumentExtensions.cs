using System;
using System.Linq;
using Autodesk.Revit.DB;

namespace miveNix.Extensions
{
    /// <summary>
    /// Типы по умолчанию документа
    /// </summary>
    public static class DocumentExtensions
    {
        /// <summary>
        /// Тип по умолчанию группы типов или null
        /// </summary>
        public static ElementType GetDefaultElementType(this Document document, ElementTypeGroup elementTypeGroup)
        {
            return document.GetElement(document.GetDefaultElementTypeId(elementTypeGroup)) as ElementType;
        }

        /// <summary>
        /// Тип по умолчанию загружаемых семейств категории или null
        /// </summary>
        public static ElementType GetDefaultElementType(this Document document, BuiltInCategory category)
        {
            return document.GetElement(document.GetDefaultFamilyTypeId(new ElementId(category))) as ElementType;
        }

        /// <summary>
        /// Идентификатор типа по умолчанию того же рода, что и тип <paramref name="elementId"/> (той же категории
        /// загружаемых семейств или той же группы типов). <see cref="ElementId.InvalidElementId"/>, если
        /// <paramref name="elementId"/> - не тип или тип по умолчанию его рода не задан
        /// </summary>
        public static ElementId GetDefaultElementId(this Document document, ElementId elementId)
        {
            if (!(document.GetElement(elementId) is ElementType elementType))
                return ElementId.InvalidElementId;

            if (elementType.Category != null)
            {
                var familyTypeId = document.GetDefaultFamilyTypeId(elementType.Category.Id);
                if (familyTypeId != ElementId.InvalidElementId)
                    return familyTypeId;
            }

            return Enum.GetValues(typeof(ElementTypeGroup)).Cast<ElementTypeGroup>()
                .Select(document.GetDefaultElementType)
                .FirstOrDefault(t => t != null && t.GetType() == elementType.GetType() && t.Category?.Id == elementType.Category?.Id)
                ?.Id ?? ElementId.InvalidElementId;
        }
    }
}
