using System.Xml.Serialization;
using mprDimByLine.Enum;
using ModPlusAPI.Abstractions;

namespace mprDimByLine.Models
{
    /// <summary>
    /// Настройка обработки одной категории в конфигурации: образмеривать ли ее, по центру и/или по сторонам
    /// </summary>
    public class CategoryHandler : ICloneable<CategoryHandler>
    {
        private CategoryHandlerName _name;
        private CategoryHandlerDefinition _definition;

        /// <summary>
        /// Категория
        /// </summary>
        public CategoryHandlerName Name
        {
            get => _name;
            set
            {
                _name = value;
                _definition = null;
            }
        }

        /// <summary>
        /// Образмеривать элементы категории
        /// </summary>
        public bool DimIt { get; set; }

        /// <summary>
        /// Образмеривать по центру
        /// </summary>
        public bool ByCenter { get; set; }

        /// <summary>
        /// Образмеривать по сторонам (граням)
        /// </summary>
        public bool BySideFaces { get; set; }

        /// <summary>
        /// Описание категории
        /// </summary>
        [XmlIgnore]
        public CategoryHandlerDefinition Definition => _definition ??= CategoryHandlerDefinition.GetDefinition(Name);

        /// <inheritdoc />
        public CategoryHandler Clone()
        {
            return new CategoryHandler
            {
                Name = Name,
                DimIt = DimIt,
                ByCenter = ByCenter,
                BySideFaces = BySideFaces
            };
        }
    }
}
