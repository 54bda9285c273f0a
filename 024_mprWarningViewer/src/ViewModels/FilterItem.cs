/*
 * Represents one checkbox in the filter panel, tied to a single warning description; only its
 * checked state can change after construction, and it notifies on change.
 */
using ModPlusAPI.Mvvm;

namespace mprWarningViewer.ViewModels
{
    /// <summary>
    /// Пункт фильтра
    /// </summary>
    public class FilterItem : ObservableObject
    {
        /// <summary>
        /// Checked by default, so a newly added filter shows its warnings.
        /// </summary>
        private bool _isChecked = true;

        public FilterItem()
        {
        }
        public FilterItem(string description)
        {
            Description = description;
        }

        /// <summary>
        /// Отмечен
        /// </summary>
        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                if (_isChecked == value)
                    return;

                _isChecked = value;
                OnPropertyChanged(nameof(IsChecked));
            }
        }

        /// <summary>
        /// Описание
        /// </summary>
        public string Description { get; }
    }
}
