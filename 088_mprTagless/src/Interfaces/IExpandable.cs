using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace mprTagless.Interfaces
{
    /// <summary>
    /// Подразумевает иерархию
    /// </summary>
    public interface IExpandable : ITreeViewItem
    {
        /// <summary>
        /// Все дочерние объекты
        /// </summary>
        IList<ITreeViewItem> AllItems { get; }

        /// <summary>
        /// Отображаемые дочерние объекты
        /// </summary>
        ObservableCollection<ITreeViewItem> DisplayItems { get; }

        /// <summary>
        /// Развернутый узел
        /// </summary>
        bool IsExpanded { get; set; }

        /// <summary>
        /// Сделать все элементы DisplayItems = AllItems
        /// </summary>
        void UnHideAllItems();
    }
}
