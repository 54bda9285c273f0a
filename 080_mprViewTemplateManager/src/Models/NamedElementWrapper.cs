namespace mprViewTemplateManager.Models
{
    using Autodesk.Revit.DB;
    using ModPlusAPI;

    /// <summary>
    /// Элемент с именем
    /// </summary>
    public class NamedElementWrapper
    {
        /// <summary>
        /// Инициализация нового экземпляра класса <see cref="NamedElementWrapper"/>
        /// </summary>
        /// <param name="elementId">Идентификатор элемента</param>
        /// <param name="name">Имя элемента</param>
        public NamedElementWrapper(ElementId elementId, string name)
        {
            ElementId = elementId;
            Name = name;
        }

        /// <summary>
        /// Инициализация нового экземпляра класса <see cref="NamedElementWrapper"/>
        /// </summary>
        /// <param name="elementId">Идентификатор элемента</param>
        /// <param name="name">Имя элемента</param>
        /// <param name="categoryId">Идентификатор категории</param>
        public NamedElementWrapper(ElementId elementId, string name, ElementId categoryId)
            : this(elementId, name)
        {
            CategoryId = categoryId;
        }

        /// <summary>
        /// Инициализация нового экземпляра класса <see cref="NamedElementWrapper"/>
        /// </summary>
        /// <param name="element">Элемент</param>
        /// <param name="categoryId">Идентификатор категории</param>
        public NamedElementWrapper(Element element, ElementId categoryId)
            : this(element)
        {
            CategoryId = categoryId;
        }

        /// <summary>
        /// Инициализация нового экземпляра класса <see cref="NamedElementWrapper"/>
        /// Пустышка
        /// </summary>
        public NamedElementWrapper()
        {
            // The placeholder uses the invalid id, so by Equals it is equal to any wrapper that
            // also has the invalid id, such as the last level entry.
            IsEmpty = true;
            ElementId = ElementId.InvalidElementId;
            Name = Language.GetItem("t54");
        }

        private NamedElementWrapper(Element element)
        {
            ElementId = element.Id;
            Name = element.Name;
        }

        /// <summary>
        /// Идентификатор элемента
        /// </summary>
        public ElementId ElementId { get; }

        /// <summary>
        /// Название
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Класс-пустышка: значение устанавливается конструктором <see cref="NamedElementWrapper()"/>
        /// </summary>
        public bool IsEmpty { get; }

        /// <summary>
        /// Идентификатор категории
        /// </summary>
        public ElementId CategoryId { get; }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            // Equality uses only ElementId; name, category and IsEmpty are ignored, so WPF
            // selection matches by id.
            return obj is NamedElementWrapper other && other.ElementId == ElementId;
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            return ElementId.GetHashCode();
        }
    }
}
