/*
 * View model for a dialog that lists saved presets and lets the user pick, search or delete them.
 * Accept and cancel are handed to the caller through delegates. AcceptCommand is enabled only
 * while a preset is selected. Searching hides presets by clearing their IsVisible flag rather than
 * removing them. Deleting asks for confirmation, then calls the removal delegate and drops the
 * preset from the local list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using ModPlusAPI;
using ModPlusAPI.Mvvm;
using mprMaterialManager.Models.Presets;
using mprMaterialManager.Views;
using ModPlusStyle.Controls.Dialogs;

namespace mprMaterialManager.DataContexts
{
    public class LoadPresetContext : ObservableObject
    {
        private readonly Action<PresetInfo> _removePresetAction;
        private PresetInfo _selectedPreset;
        private string _searchValue;

        public LoadPresetContext(
            Action<LoadPresetContext> acceptAction,
            Action cancelAction,
            Action<PresetInfo> removePresetAction,
            IEnumerable<PresetInfo> presets)
        {
            _removePresetAction = removePresetAction;
            // The accept delegate receives this context, so the caller reads SelectedPreset from
            // it.
            AcceptCommand = new RelayCommand(() => acceptAction.Invoke(this), _ => SelectedPreset != null);
            CancelCommand = new RelayCommand(cancelAction);

            // The presets are copied into a new collection owned by this context, so removing one
            // here does not change the caller's sequence.
            var collection = new ObservableCollection<PresetInfo>();
            foreach (var presetInfo in presets)
                collection.Add(presetInfo);

            Presets = collection;
        }

        public ObservableCollection<PresetInfo> Presets { get; }
        /// <summary>
        /// Computed on read, so it is refreshed by hand after each removal.
        /// </summary>
        public bool IsEmpty => Presets.Count == 0;

        public PresetInfo SelectedPreset
        {
            get => _selectedPreset;
            set
            {
                // A reference comparison, so the notification is raised only when a different
                // instance is selected.
                if (ReferenceEquals(_selectedPreset, value))
                    return;
                _selectedPreset = value;
                OnPropertyChanged(nameof(SelectedPreset));
            }
        }

        public string SearchValue
        {
            get => _searchValue;
            set
            {
                if (_searchValue == value)
                    return;
                _searchValue = value;
                OnPropertyChanged(nameof(SearchValue));
                FilterPresets();
            }
        }

        public ICommand AcceptCommand { get; }
        public ICommand CancelCommand { get; }

        /// <summary>
        /// Does nothing when Command.Window does not match the pattern. Otherwise it asks for
        /// confirmation with a yes/no dialog. On yes, the caller's removal delegate runs first, and
        /// then the preset leaves the list.
        /// </summary>
        public ICommand RemovePresetCommand =>
            new RelayCommand<PresetInfo>(preset => SafeExecute.ExecuteAsync(async () =>
                                             {
                                                 if (Command.Window is not { } mainWindow)
                                                     return;

                                                 var result = await DialogManager.ShowMessageAsync(
                                                     mainWindow,
                                                     string.Format(Language.GetItem("msg7"), preset.Name),
                                                     null,
                                                     MessageDialogStyle.AffirmativeAndNegative,
                                                     settings: new MetroDialogSettings
                                                     {
                                                         AffirmativeButtonText = Language.GetCommonItem("yes"),
                                                         NegativeButtonText = Language.GetCommonItem("no")
                                                     });
                                                 if (result == MessageDialogResult.Affirmative)
                                                 {
                                                     _removePresetAction.Invoke(preset);
                                                     Presets.Remove(preset);
                                                     OnPropertyChanged(nameof(IsEmpty));
                                                 }
                                             }));

        /// <summary>
        /// A preset stays visible when the search text is empty or appears, ignoring case, in its
        /// name or description. For example, "brick" matches a preset named "Red Brick".
        /// </summary>
        private void FilterPresets()
        {
            foreach (var presetInfo in Presets)
            {
                presetInfo.IsVisible =
                    string.IsNullOrEmpty(_searchValue)
                    || presetInfo.Name.IndexOf(_searchValue, StringComparison.OrdinalIgnoreCase) >= 0
                    || presetInfo.Description.IndexOf(_searchValue, StringComparison.OrdinalIgnoreCase) >= 0;

                // A hidden preset is deselected, which also disables AcceptCommand.
                if (!presetInfo.IsVisible && SelectedPreset == presetInfo)
                    SelectedPreset = null;
            }
        }
    }
}
