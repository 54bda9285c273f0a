/*
 * View model for a floor picker: it exposes a list of levels and reports the choice through
 * callbacks. Selecting a different level calls the accept callback at once, with no separate
 * confirm step, and CancelCommand calls the cancel callback with this context.
 */
namespace dorsaNix.View.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Input;
    using Models;
    using ModPlusAPI.Mvvm;

    internal class FloorSelectionContext : ObservableObject
    {
        private readonly Action<FloorSelectionContext> _acceptAction;
        private LevelWrapper? _selectedLevel;

        public FloorSelectionContext(List<LevelWrapper> levels, Action<FloorSelectionContext> acceptAction, Action<FloorSelectionContext> cancelAction)
        {
            _acceptAction = acceptAction;
            Levels = levels;
            CancelCommand = new RelayCommand(() => cancelAction.Invoke(this));
        }

        public List<LevelWrapper> Levels { get; }

        public LevelWrapper? SelectedLevel
        {
            get
            {
                return _selectedLevel;
            }

            set
            {
                // Assigning the same instance again returns here, so the accept callback does not
                // run twice for one choice.
                if (ReferenceEquals(_selectedLevel, value))
                    return;
                _selectedLevel = value;
                OnPropertyChanged();
                // The accept callback runs after the change notification. It also runs when the
                // selection is set to null.
                _acceptAction.Invoke(this);
            }
        }

        public ICommand CancelCommand { get; }
    }
}
