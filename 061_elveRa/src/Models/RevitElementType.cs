using Autodesk.Revit.DB;
using elveRa.Enums;
using ModPlusAPI;

namespace elveRa.Models
{
    /// <summary>
    /// Тип элемента Revit для подстановки в параметры
    /// </summary>
    public class RevitElementType
    {
        /// <summary>
        /// Инициализация нового экземпляра класса
        /// </summary>
        public RevitElementType(ElementTypeType type, ElementType elementType)
        {
            Type = type;
            ElementType = elementType;
            // elementType is read only for a Revit type. For SetByMainConfiguration, the localized
            // "byMainConfig" text is shown in its place.
            DisplayName = type == ElementTypeType.SetByMainConfiguration
                ? Language.GetItem("byMainConfig")
                : elementType.Name;
        }

        public ElementTypeType Type { get; }
        public ElementType ElementType { get; }
        public string DisplayName { get; }
    }
}
