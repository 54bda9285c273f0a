/*
 * Bindable entry of a header filter list, holding a display name and two independent checked
 * flags, each raising property-changed only when its value actually changes.
 */
using ModPlusAPI.Mvvm;

namespace mprApartmentViews.Models
{
    /// <summary>
    /// Header filter existing data items
    /// </summary>
    public class HeaderFilterItem : ObservableObject
    {
        private bool _isChecked;
        private bool _isTempChecked;

        public HeaderFilterItem(string displayName, bool isChecked)
        {
            DisplayName = displayName;
            // Both flags start from the same value; after that, nothing in this class keeps them
            // in step.
            IsChecked = isChecked;
            IsTempChecked = isChecked;
        }

        public string DisplayName { get; }

        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                if (_isChecked == value)
                    return;
                _isChecked = value;
                OnPropertyChanged();
            }
        }

        public bool IsTempChecked
        {
            get => _isTempChecked;
            set
            {
                if (_isTempChecked == value)
                    return;
                _isTempChecked = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Returns DisplayName, so the item shows its name wherever it is converted to text.
        /// </summary>
        public override string ToString() => DisplayName;
    }
}
