using System.Collections.Generic;

namespace RenbeRia.Models
{
    /// <summary>
    /// Элемент списка с уникальными значениями заполненных параметров по категориям для настроек параметров Revit
    /// </summary>
    public class CategoryParameterValuesItem
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CategoryParameterValuesItem"/> class.
        /// </summary>
        /// <param name="category">Категория объекта Revit</param>
        /// <param name="values">Список значений параметров</param>
        public CategoryParameterValuesItem(RevitBuiltInCategory category, List<string> values)
        {
            Category = category;
            Values = values;
        }


        /// <summary>
        /// Отображаемое имя категории
        /// </summary>
        public string DisplayName => Category?.DisplayName ?? ModPlusAPI.Language.GetItem("RevitDlls", "p3");

        /// <summary>
        /// Категория объекта Revit
        /// </summary>
        public RevitBuiltInCategory Category { get; }

        /// <summary>
        /// Список значений параметров
        /// </summary>
        public List<string> Values { get; }
    }
}
