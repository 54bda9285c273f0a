using Autodesk.Revit.DB;

namespace mprContextFilter.Models
{
    /// <summary>
    /// Элемент - пара категории и системного имени типа
    /// </summary>
    public class CategoryElementTypePair
    {
        /// <summary>
        /// Элемент - пара категории и системного имени типа
        /// </summary>
        /// <param name="category">Объект категории</param>
        /// <param name="systemTypeName">Системное имя типа элемента</param>
        public CategoryElementTypePair(CategoryWrapper category, string systemTypeName)
        {
            // Pairs are deduplicated through CategoryElementTypePairEqualityComparer. This class
            // keeps reference equality, so two instances holding the same values are not equal.
            Category = category;
            SystemTypeName = systemTypeName;
        }
        
        /// <summary>
        /// Категория
        /// </summary>
        public CategoryWrapper Category { get; }
        
        /// <summary>
        /// Системное имя типа элемента
        /// </summary>
        public string SystemTypeName { get; }
    }
}
