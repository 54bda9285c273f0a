using Autodesk.Revit.DB;
using elveRa.Enums;

namespace elveRa.Models.States
{
    /// <summary>
    /// Конфигурация для определенной категории
    /// </summary>
    [System.Xml.Serialization.XmlInclude(typeof(DimensionCategoryConfigurationState))]
    [System.Xml.Serialization.XmlInclude(typeof(ElevationCategoryConfigurationState))]
    [System.Xml.Serialization.XmlInclude(typeof(TagCategoryConfigurationState))]
    public abstract class CategoryConfigurationState
    {
        /// <summary>
        /// INVALID marks a state not yet bound to a Revit category; the empty type name means no
        /// element type has been chosen.
        /// </summary>
        protected CategoryConfigurationState()
        {
            // Any code that builds Revit objects from this state must treat INVALID as unset.
            RevitBuiltInCategory = BuiltInCategory.INVALID;
            SelectedElementType = string.Empty;
        }

        /// <summary>
        /// Built-in категория <see cref="Category"/>
        /// </summary>
        public BuiltInCategory RevitBuiltInCategory { get; set; }

        /// <summary>
        /// Состояние категории
        /// </summary>
        public CategorySpecifiedState CategorySpecifiedState { get; set; }

        /// <summary>
        /// Отмечена ли категория для создания
        /// </summary>
        public bool IsSelected { get; set; }

        /// <summary>
        /// Выбранный тип <see cref="ElementType"/>
        /// </summary>
        public string SelectedElementType { get; set; }

        /// <summary>
        /// Смещение от
        /// </summary>
        public AnnotateOffsetFrom OffsetFrom { get; set; }
    }
}
