// Stand-in of ModPlusStyle: the data behind a TreeList, asked for the children of an item.
namespace ModPlusStyle.Controls.TreeList
{
    using System.Collections;

    /// <summary>
    /// Модель данных дерева
    /// </summary>
    public interface ITreeModel
    {
        /// <summary>
        /// Дочерние элементы; для null - элементы верхнего уровня
        /// </summary>
        IEnumerable GetChildren(object parent);

        /// <summary>
        /// Есть ли у элемента дочерние элементы
        /// </summary>
        bool HasChildren(object parent);
    }
}
