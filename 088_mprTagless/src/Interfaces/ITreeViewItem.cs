using mprTagless.Models;

namespace mprTagless.Interfaces
{
    /// <summary>
    /// Элемент дерева
    /// </summary>
    public interface ITreeViewItem
    {
        /// <summary>
        /// Выбранное состояние элемента
        /// </summary>
        bool? IsChecked { get; set; }

        /// <summary>
        /// Окрашивание доступно
        /// </summary>
        bool IsColorizeAvailable { get; }
        
        /// <summary>
        /// Элемент окрашен
        /// </summary>
        bool IsColorized { get; set; }
        
        /// <summary>
        /// Имя
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Родительский объект
        /// </summary>
        IExpandable ParentItem { get; set; }
        
        /// <summary>
        /// Скрыть элемент в списке отображаемых в случае его поиска
        /// </summary>
        void HideMe();
        
        /// <summary>
        /// Вернуть элемент в отобажаемый список в случае его поиска (в соотв. с родителем)
        /// </summary>
        void ShowMe();
        
        /// <summary>
        /// Окрасить элемент
        /// </summary>
        void ToggleColorize();
    }
}
