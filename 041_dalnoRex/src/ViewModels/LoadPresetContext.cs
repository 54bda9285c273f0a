/*
 * Backs a dialog for picking a saved preset. The caller supplies the accept, cancel and remove
 * actions. The constructor copies the presets into an observable list and marks which of them can
 * be removed. Removal asks for confirmation, then calls the remove callback and drops the preset
 * from the list. Typing a search text hides presets that do not match and clears the selection if
 * it becomes hidden.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using dalnoRex.Models.Presets;
using ModPlusAPI;
using ModPlusAPI.Mvvm;
using ModPlusStyle.Controls.Dialogs;

namespace dalnoRex.ViewModels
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
            bool orgStorageHasAccess,
            System.Collections.Generic.IEnumerable<PresetInfo> presets)
        {
            _removePresetAction = removePresetAction;
            // Accept is enabled only while a preset is selected. The callback receives this
            // context so it can read SelectedPreset.
            AcceptCommand = new RelayCommand(() => acceptAction.Invoke(this), _ => SelectedPreset != null);
            CancelCommand = new RelayCommand(cancelAction);

            // Copying into an ObservableCollection lets removals update the bound list.
            var collection = new ObservableCollection<PresetInfo>();
            foreach (var item in presets)
                collection.Add(item);
            Presets = collection;

            foreach (var preset in Presets)
            {
                // User presets are always removable; other presets are removable only with
                // organization storage access.
                if (!preset.IsUserPreset && !orgStorageHasAccess)
                    preset.CanRemoved = false;
                else
                    preset.CanRemoved = true;
            }
        }

        public ICommand AcceptCommand { get; }

        public ICommand CancelCommand { get; }

        public ICommand RemovePresetCommand => new RelayCommand<PresetInfo>(
            preset => SafeExecute.ExecuteAsync(async () =>
            {
                // Confirmation text comes from resource "msg34", formatted with the preset name.
                var result = await DialogManager.ShowMessageAsync(
                    Interop.GetCurrentWindow(),
                    string.Format(Language.GetItem("msg34"), preset.Name),
                    null,
                    MessageDialogStyle.AffirmativeAndNegative,
                    new MetroDialogSettings
                    {
                        AffirmativeButtonText = Language.GetCommonItem("yes"),
                        // ReSharper disable once StringLiteralTypo
                        NegativeButtonText = Language.GetCommonItem("no")
                    });

                if (result == MessageDialogResult.Affirmative)
                {
                    // The callback runs before the preset leaves the list, and only on an
                    // affirmative answer.
                    _removePresetAction.Invoke(preset);
                    Presets.Remove(preset);
                }
            }));

        public ObservableCollection<PresetInfo> Presets { get; }

        public bool IsEmpty => !Presets.Any();

        public PresetInfo SelectedPreset
        {
            get => _selectedPreset;
            set
            {
                if (_selectedPreset == value)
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

                if (string.IsNullOrEmpty(value))
                {
                    foreach (var preset in Presets)
                    {
                        preset.IsVisible = true;
                    }
                }
                else
                {
                    foreach (var preset in Presets)
                    {
                        // A preset matches when its Name or its Description contains the text,
                        // ignoring case. A hidden preset loses the selection, so Accept cannot act
                        // on something the user no longer sees.
                        preset.IsVisible = preset.Name.IndexOf(value, StringComparison.OrdinalIgnoreCase) > -1
                                           || preset.Description.IndexOf(value, StringComparison.OrdinalIgnoreCase) > -1;

                        if (!preset.IsVisible && SelectedPreset == preset)
                            SelectedPreset = null;
                    }
                }
            }
        }
    }
}
