/*
 * Holds one grouping level's options as bindable properties: whether it is enabled, an end-to-end
 * flag and a sort direction. Each setter notifies only when the value really changes. Clone
 * returns a new instance with the same three values, so changes made to the copy do not reach the
 * original.
 */
using dorsaNix.Enums;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Mvvm;

namespace dorsaNix.Models
{
    public class NumerateGroupParameter : ObservableObject, ICloneable<NumerateGroupParameter>
    {
        private bool _isEnabled;
        private bool _isEndToEnd;
        private SortDirection _sortDirection;

        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                // Returning early on an equal value keeps bound views from receiving change events
                // that carry no new data.
                if (_isEnabled == value)
                    return;
                _isEnabled = value;
                OnPropertyChanged(nameof(IsEnabled));
            }
        }

        public bool IsEndToEnd
        {
            get => _isEndToEnd;
            set
            {
                if (_isEndToEnd == value)
                    return;
                _isEndToEnd = value;
                OnPropertyChanged(nameof(IsEndToEnd));
            }
        }

        public SortDirection SortDirection
        {
            get => _sortDirection;
            set
            {
                if (_sortDirection == value)
                    return;
                _sortDirection = value;
                OnPropertyChanged(nameof(SortDirection));
            }
        }

        public NumerateGroupParameter Clone()
        {
            return new NumerateGroupParameter
            {
                IsEnabled = IsEnabled,
                IsEndToEnd = IsEndToEnd,
                SortDirection = SortDirection
            };
        }
    }
}
