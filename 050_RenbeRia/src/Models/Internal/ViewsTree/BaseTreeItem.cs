using ModPlusAPI.Mvvm;

namespace RenbeRia.Models.Internal.ViewsTree
{
    /// <summary>
    /// Элемент дерева видов: группа или вид
    /// </summary>
    internal abstract class BaseTreeItem : ObservableObject
    {
        private bool _isSelected;
        private bool _isExpanded;
        private bool _isExpandedBySearch;
        private bool _isVisible = true;

        protected BaseTreeItem(string name) => Name = name;

        /// <summary>
        /// Отображаемое имя
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Отмечен
        /// </summary>
        public virtual bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected == value)
                    return;
                _isSelected = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Развернут
        /// </summary>
        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                if (_isExpanded == value)
                    return;
                _isExpanded = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Развернут, пока действует поиск или показ только отмеченных
        /// </summary>
        public bool IsExpandedBySearch
        {
            get => _isExpandedBySearch;
            set
            {
                if (_isExpandedBySearch == value)
                    return;
                _isExpandedBySearch = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Виден (подходит под поиск)
        /// </summary>
        public virtual bool IsVisible
        {
            get => _isVisible;
            set
            {
                if (_isVisible == value)
                    return;
                _isVisible = value;
                OnPropertyChanged();
            }
        }
    }
}
