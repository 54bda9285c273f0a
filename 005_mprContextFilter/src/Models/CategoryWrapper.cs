using Autodesk.Revit.DB;
using ModPlusAPI;

namespace mprContextFilter.Models
{
    /// <summary>
    /// Обертка над элементом категории в Revit
    /// </summary>
    public class CategoryWrapper
    {
        /// <summary>
        /// Обертка над элементом категории в Revit
        /// </summary>
        /// <param name="category">Категория</param>
        public CategoryWrapper(Category category)
        {
            // Elements with no category get a null Id and a localized placeholder name. They can
            // still be listed and matched.
            if (category is null)
            {
                Id = null;
                Name = Language.GetItem("h43");
            }
            else
            {
                Id = category.Id;
                Name = category.Name;
            }
        }

        /// <summary>
        /// Идентификатор категории
        /// </summary>
        public ElementId Id { get; }

        /// <summary>
        /// Имя категории
        /// </summary>
        public string Name { get; }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            // All uncategorized wrappers share one name, so they hash alike. Categorized wrappers
            // hash by category Id.
            return Id is null
                ? Name.GetHashCode()
                : Id.GetHashCode();
        }
    }
}
