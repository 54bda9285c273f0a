/*
 * Pairs a Revit built-in category with a specified state and builds a localized display name from
 * Revit's category label. The in-section state adds a localized suffix to that label.
 */
using System.Runtime.CompilerServices;
using elveRa.Enums;
using ModPlusAPI;

namespace elveRa.Models
{
    /// <summary>
    /// Категория Revit для подстановки в параметры
    /// </summary>
    public class RevitBuiltInCategory
    {
        /// <summary>
        /// Инициализация нового экземпляра класса
        /// </summary>
        public RevitBuiltInCategory()
        {
        }

        /// <summary>
        /// Инициализация нового экземпляра класса
        /// </summary>
        public RevitBuiltInCategory(
            Autodesk.Revit.DB.BuiltInCategory builtInCategory,
            CategorySpecifiedState categorySpecifiedState)
            : this()
        {
            BuiltInCategory = builtInCategory;
            BuiltInCategoryName = builtInCategory.ToString();
            CategorySpecifiedState = categorySpecifiedState;
            try
            {
                // A state the switch does not handle leaves DisplayName null.
                switch (categorySpecifiedState)
                {
                    case CategorySpecifiedState.Normal:
                        DisplayName = GetDisplayName(builtInCategory);
                        break;
                    case CategorySpecifiedState.InSection:
                        // This is the same label as Normal, followed by a space and the localized
                        // item with key h34.
                        DisplayName = GetDisplayName(builtInCategory) + " " + Language.GetItem("h34");
                        break;
                }
            }
            catch
            {
                // If the label lookup throws for this category, the name becomes empty and
                // construction does not fail.
                DisplayName = string.Empty;
            }
        }

        public Autodesk.Revit.DB.BuiltInCategory BuiltInCategory { get; set; }
        public string BuiltInCategoryName { get; set; }
        /// <summary>
        /// DisplayName is get-only, so only the two-argument constructor can fill it, and the
        /// parameterless one leaves it null.
        /// </summary>
        public string DisplayName { get; }
        public CategorySpecifiedState CategorySpecifiedState { get; set; }

        private string GetDisplayName(Autodesk.Revit.DB.BuiltInCategory builtInCategory)
        {
            return Autodesk.Revit.DB.LabelUtils.GetLabelFor(builtInCategory);
        }
    }
}
