using System;
using System.Collections.ObjectModel;
using obnoTro.Model;
using ModPlusAPI.Mvvm;

namespace obnoTro.ViewModel
{
    /// <summary>
    /// SortSlotViewModel
    /// </summary>
    public class SortSlotViewModel : ObservableObject
    {
        /// <summary>
        /// Holds one sort key and its direction; several slots can feed one sort.
        /// </summary>
        private SelectableItem _selectedItem;
        private bool _isAscending = true;

        /// <summary>
        /// Элемент сортировки
        /// </summary>
        public SelectableItem SelectedItem
        {
            get => _selectedItem;
            set
            {
                // Reference check means an equal but distinct item still counts as a change and
                // raises SortingKeyChanged.
                if (ReferenceEquals(_selectedItem, value))
                    return;

                _selectedItem = value;
                // SortingKeyChanged fires before PropertyChanged, so handlers re-sort before
                // bindings see the new item.
                SortingKeyChanged?.Invoke(this, EventArgs.Empty);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Порядок сортировки
        /// </summary>
        public bool IsAscending
        {
            get => _isAscending;
            set
            {
                if (_isAscending == value)
                    return;

                // Unlike SelectedItem, PropertyChanged fires here before OrderChanged.
                _isAscending = value;
                OnPropertyChanged();
                OrderChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Доступные элементы для сортировки
        /// </summary>
        public ObservableCollection<SelectableItem> AvailableItems { get; set; } = new();

        /// <summary>
        /// Событие, вызываемое при изменении ключа/правила сортировки
        /// </summary>
        public event EventHandler SortingKeyChanged;

        /// <summary>
        /// Событие, вызываемое при изменении порядка сортировки
        /// </summary>
        public event EventHandler OrderChanged;
    }
}
