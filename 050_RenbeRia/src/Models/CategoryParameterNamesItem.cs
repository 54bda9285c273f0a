using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ModPlusAPI;
using ModPlusAPI.Abstractions;

namespace RenbeRia.Models
{
    /// <summary>
    /// Элемент списка имен параметров по категориям для настроек параметров Revit
    /// </summary>
    public class CategoryParameterNamesItem : ICloneable<CategoryParameterNamesItem>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CategoryParameterNamesItem"/> class.
        /// </summary>
        public CategoryParameterNamesItem()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CategoryParameterNamesItem"/> class.
        /// </summary>
        /// <param name="category">Категория объекта Revit</param>
        /// <param name="instanceParameters">Список названий параметров экземпляров</param>
        /// <param name="typeParameters">Список названий параметров типов</param>
        public CategoryParameterNamesItem(RevitBuiltInCategory category, List<string> instanceParameters, List<string> typeParameters)
            : this()
        {
            Category = category;

            // Ordinal order gives the same sorting under any culture. Each name is wrapped in a
            // new DisplayParameter, which also looks up its description.
            var comparer = new ModPlusAPI.IO.OrdinalStringComparer();
            // Throws if either list is null.
            InstanceParameters = instanceParameters.OrderBy(s => s, comparer).Select(s => new DisplayParameter(s)).ToList();
            TypeParameters = typeParameters.OrderBy(s => s, comparer).Select(s => new DisplayParameter(s)).ToList();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CategoryParameterNamesItem"/> class.
        /// </summary>
        /// <param name="category">Категория объекта Revit</param>
        /// <param name="instanceParameters">Список параметров экземпляров</param>
        /// <param name="typeParameters">Список параметров типов</param>
        public CategoryParameterNamesItem(RevitBuiltInCategory category, List<DisplayParameter> instanceParameters, List<DisplayParameter> typeParameters)
            : this()
        {
            Category = category;

            var comparer = new ModPlusAPI.IO.OrdinalStringComparer();
            // The input lists are not changed. New sorted lists are made from the same
            // DisplayParameter objects.
            InstanceParameters = instanceParameters.OrderBy(s => s.Name, comparer).ToList();
            TypeParameters = typeParameters.OrderBy(s => s.Name, comparer).ToList();
        }

        /// <summary>
        /// Отображаемое имя категории
        /// </summary>
        public string DisplayName => Category?.DisplayName ?? Language.GetItem("RevitDlls", "p3");

        /// <summary>
        /// Категория объекта Revit
        /// </summary>
        public RevitBuiltInCategory Category { get; set; }

        /// <summary>
        /// Имена параметров экземпляров
        /// </summary>
        public List<DisplayParameter> InstanceParameters { get; set; }

        /// <summary>
        /// Имена параметров типов
        /// </summary>
        public List<DisplayParameter> TypeParameters { get; set; }

        /// <summary>Clone this instance</summary>
        /// <returns>The <see cref="CategoryParameterNamesItem"/></returns>
        public CategoryParameterNamesItem Clone()
        {
            // Calls Clone on Category with no null check, so a null Category throws here. A null
            // list passes null on, and the constructor then throws on it.
            var builtInCategory = Category.Clone();
            var instanceParameters = InstanceParameters?.Select(p => p.Clone()).ToList();
            var typeParameters = TypeParameters?.Select(p => p.Clone()).ToList();
            return new CategoryParameterNamesItem(builtInCategory, instanceParameters, typeParameters);
        }
    }
}
