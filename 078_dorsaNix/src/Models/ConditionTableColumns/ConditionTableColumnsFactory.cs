/*
 * Resolves condition columns by reflection over this assembly. It looks at every non-abstract type
 * that implements IConditionTableColumn. One method builds a single column from a stored column
 * name and caption. The other creates one instance of every implementation.
 */
using dorsaNix.Models.SettingsParts;
using ModPlusAPI;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace dorsaNix.Models.ConditionTableColumns
{
    /// <summary>
    /// Фабрика для получения реализации <see cref="IConditionTableColumn"/>
    /// </summary>
    internal static class ConditionTableColumnsFactory
    {
        /// <summary>
        /// Получить реализацию <see cref="IConditionTableColumn"/> по имени столбца
        /// </summary>
        /// <param name="columnName">Имя столбца</param>
        /// <param name="caption">Заголовок</param>
        public static IConditionTableColumn Get(string columnName, string caption)
        {
            // Removes digits and hyphens so that numbered copies map back to their class name. For
            // example, "AreaMinCCol-2" becomes "AreaMinCCol".
            string name = Regex.Replace(columnName, "[\\d-]", string.Empty);
            // Picks the first matching type by exact class name. First throws when nothing
            // matches. Activator needs a parameterless constructor on the chosen type.
            var column = (IConditionTableColumn)System.Activator.CreateInstance(typeof(ConditionTableColumnsFactory).Assembly.GetTypes()
                .Where(t => !t.IsAbstract)
                .Where(t => t.GetInterfaces().Contains(typeof(IConditionTableColumn)))
                .First(t => t.Name == name));

            // The full name, digits included, is kept, so each copy stays distinct. Caption
            // overwrites any caption the class presets, even with null.
            column.ColumnName = columnName;
            column.Caption = caption;
            return column;
        }

        /// <summary>
        /// Получить все реализации <see cref="IConditionTableColumn"/>
        /// </summary>
        public static IEnumerable<IConditionTableColumn> GetAll()
        {
            // The query is deferred, so each enumeration creates new instances. ColumnName and
            // Caption stay at the defaults set by each class.
            return typeof(ConditionTableColumnsFactory).Assembly.GetTypes()
                .Where(t => !t.IsAbstract)
                .Where(t => t.GetInterfaces().Contains(typeof(IConditionTableColumn)))
                .Select(System.Activator.CreateInstance)
                .Select(o => (IConditionTableColumn)o);
        }
    }
}
