using System.Collections.Generic;

namespace drasaTro.Models
{
    /// <summary>
    /// Элемент дерева видов: группа (папка) или вид
    /// </summary>
    public interface IBrowserItem
    {
        /// <summary>Имя</summary>
        string Name { get; }

        /// <summary>Виден ли элемент (по строке поиска)</summary>
        bool IsVisible { get; set; }

        /// <summary>Развернут ли элемент в дереве</summary>
        bool IsExpanded { get; set; }

        /// <summary>Вложенные элементы</summary>
        IList<IBrowserItem> SubItems { get; }
    }
}
