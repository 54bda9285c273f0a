using Autodesk.Revit.DB;

namespace miveNix.WipeOptions
{
    /// <summary>
    /// Ключ типа по умолчанию: группа типов системных семейств (<see cref="Autodesk.Revit.DB.ElementTypeGroup"/>)
    /// или, для типов без такой группы, категория, тип загружаемого семейства которой задан по умолчанию
    /// </summary>
    public sealed class ElementTypeKey
    {
        /// <summary>
        /// Ключ типа по умолчанию группы типов
        /// </summary>
        /// <param name="elementTypeGroup">Группа типов</param>
        public ElementTypeKey(ElementTypeGroup elementTypeGroup)
        {
            ElementTypeGroup = elementTypeGroup;
        }

        /// <summary>
        /// Ключ типа по умолчанию категории загружаемых семейств
        /// </summary>
        /// <param name="specialTypeGroup">Категория</param>
        public ElementTypeKey(BuiltInCategory specialTypeGroup)
        {
            SpecialTypeGroup = specialTypeGroup;
            IsSpecial = true;
        }

        /// <summary>
        /// Тип по умолчанию задается для категории (<see cref="SpecialTypeGroup"/>), а не группой типов
        /// </summary>
        public bool IsSpecial { get; }

        /// <summary>
        /// Группа типов
        /// </summary>
        public ElementTypeGroup ElementTypeGroup { get; }

        /// <summary>
        /// Категория загружаемых семейств
        /// </summary>
        public BuiltInCategory SpecialTypeGroup { get; }
    }
}
