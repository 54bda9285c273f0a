/*
 * Code-behind for a floor selection control, together with the context object it binds to. The
 * context exposes a list of levels. Picking a level is itself the acceptance, and a cancel command
 * reports back through the cancel callback.
 */
namespace dorsaNix.View.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Controls;
    using System.Windows.Input;
    using ModPlusAPI;
    using ModPlusAPI.Mvvm;
    using ModPlusAPI.Windows.Helpers;
    using Models;

    /// <inheritdoc cref="UserControl" />
    public partial class FloorSelectionControl
    {
        /// <summary>
        /// The <see cref="FloorSelectionControl"/> constructor
        /// </summary>
        public FloorSelectionControl()
        {
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);

            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }
    }

    internal class FloorSelectionContext : ObservableObject
    {
        private readonly Action<FloorSelectionContext> _acceptAction;
        private LevelWrapper _selectedLevel;

        public FloorSelectionContext(
            List<LevelWrapper> levels,
            Action<FloorSelectionContext> acceptAction,
            Action<FloorSelectionContext> cancelAction)
        {
            _acceptAction = acceptAction;
            Levels = levels;
            // The cancel callback is captured without a check and runs with this context each time
            // the command executes.
            CancelCommand = new RelayCommand(() => cancelAction.Invoke(this));
        }

        public List<LevelWrapper> Levels { get; }

        public LevelWrapper SelectedLevel
        {
            get => _selectedLevel;
            set
            {
                if (_selectedLevel == value)
                    return;

                _selectedLevel = value;
                OnPropertyChanged();
                // Accept runs right after the change notification, and only when the level
                // actually changes; setting the same level again does nothing.
                _acceptAction.Invoke(this);
            }
        }

        public ICommand CancelCommand { get; }
    }
}
