using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace RenbeRia.Models
{
    /// <summary>
    /// Списки категорий Revit для выбора: категории модели и категории основ
    /// </summary>
    public class RevitBuiltInCategoryFactory
    {
        /// <summary>
        /// Категории элементов модели активного документа (а без документа - все встроенные категории),
        /// по отображаемому имени
        /// </summary>
        public List<RevitBuiltInCategory> GetRevitBuiltInCategories()
        {
            var document = ModPlus.GetCurrentDocument();
            var categories = document == null
                ? Enum.GetValues(typeof(BuiltInCategory)).Cast<BuiltInCategory>().Where(c => c != BuiltInCategory.INVALID)
                : document.Settings.Categories.Cast<Category>()
                    .Where(c => c.CategoryType == CategoryType.Model || c.CategoryType == CategoryType.Annotation)
                    .Select(c => c.BuiltInCategory);
            return categories.Distinct()
                .Select(c => new RevitBuiltInCategory(c))
                .OrderBy(c => c.DisplayName, new ModPlusAPI.IO.OrdinalStringComparer())
                .ToList();
        }

        /// <summary>
        /// Категории, к которым можно привязать параметры
        /// </summary>
        public List<RevitBuiltInCategory> GetBindableRevitBuiltInCategories() =>
            GetRevitBuiltInCategories().Where(c => c.AllowsBoundParameters).ToList();

        /// <summary>
        /// Категории основ (стены, перекрытия, крыши, потолки, кровли, импосты)
        /// </summary>
        public List<RevitBuiltInCategory> GetHostObjectsRevitBuiltInCategories()
        {
            return new[]
                {
                    BuiltInCategory.OST_Walls, BuiltInCategory.OST_Floors, BuiltInCategory.OST_Roofs,
                    BuiltInCategory.OST_Ceilings, BuiltInCategory.OST_StructuralFoundation
                }
                .Select(c => new RevitBuiltInCategory(c))
                .OrderBy(c => c.DisplayName, new ModPlusAPI.IO.OrdinalStringComparer())
                .ToList();
        }
    }
}
