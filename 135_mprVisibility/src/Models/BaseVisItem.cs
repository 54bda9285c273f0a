/*
 * Base for every visibility-tree item: a fixed name plus four bindable flags, each of which raises
 * a property change only when its value actually changes. StateCacheItem snapshots the expanded
 * and selected flags, and RestoreState writes them back through the setters, so bound views
 * refresh.
 */
using System.Diagnostics;
using ModPlusAPI.Mvvm;

namespace mprVisibility.Models
{
    internal abstract class BaseVisItem : ObservableObject
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _isVisibleOnCurrentView;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _isSelected;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _isExpanded;
        /// <summary>
        /// This is the only flag that starts true; the others start false.
        /// </summary>
        private bool _isVisible = true;

        protected BaseVisItem(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public bool IsVisibleOnCurrentView
        {
            get => _isVisibleOnCurrentView;
            set
            {
                // The equality check stops repeated assignments of the same value from raising
                // PropertyChanged again.
                if (_isVisibleOnCurrentView == value)
                    return;
                _isVisibleOnCurrentView = value;
                OnPropertyChanged();
            }
        }

        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                if (value == _isVisible)
                    return;
                _isVisible = value;
                OnPropertyChanged();
            }
        }

        public bool IsSelected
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

        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                if (value == _isExpanded)
                    return;
                _isExpanded = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Goes through the property setters rather than the fields, so listeners are notified only
        /// for flags whose cached value differs from the current one.
        /// </summary>
        public void RestoreState(StateCacheItem state)
        {
            IsExpanded = state.IsExpanded;
            IsSelected = state.IsSelected;
        }
    }
}
