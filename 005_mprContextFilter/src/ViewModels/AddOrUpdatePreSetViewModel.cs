/*
 * Backs a dialog for naming a new preset or editing an existing one. The caller first calls a
 * SetData overload. It supplies the existing presets used for the duplicate-name check and, when
 * editing, copies the preset's name, description and without-values flag into the bound
 * properties. Accept checks the name, then sets IsAccepted and raises OnClosed. Cancel raises
 * OnClosed without setting IsAccepted, so handlers read IsAccepted to tell the two apart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using ModPlusAPI;
using ModPlusAPI.Mvvm;
using mprContextFilter.Models;
using ModPlusAPI.Windows;

namespace mprContextFilter.ViewModels
{
    /// <summary>
    /// View moodel for AddOrUpdatePreSet window
    /// </summary>
    public class AddOrUpdatePreSetViewModel : ObservableObject
    {
        /// <summary>
        /// Stays null until SetData is called, and AcceptCommand reads it once the name is not
        /// blank, so SetData must come before acceptance.
        /// </summary>
        private IEnumerable<PreSet> _allPresets;
        private string _preSetName;
        private string _preSetDescription;
        private bool _saveAsNew;
        private bool _isEditPreSet;
        private bool _withoutParameterValues;
        /// <summary>
        /// The name the edited preset had when loaded, kept so the preset is not flagged as a
        /// duplicate of itself.
        /// </summary>
        private string _editPreSetName;

        /// <summary>
        /// Closed event
        /// </summary>
        public event EventHandler OnClosed;

        /// <summary>
        /// Is need to edit preset
        /// </summary>
        public bool IsEditPreSet
        {
            get => _isEditPreSet;
            private set
            {
                if (_isEditPreSet == value)
                    return;
                _isEditPreSet = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Header text
        /// </summary>
        public string HeaderText => IsEditPreSet ? Language.GetItem("h14") : Language.GetItem("h13");

        /// <summary>
        /// Preset name
        /// </summary>
        public string PreSetName
        {
            get => _preSetName;
            set
            {
                if (_preSetName == value)
                    return;
                _preSetName = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Preset description
        /// </summary>
        public string PreSetDescription
        {
            get => _preSetDescription;
            set
            {
                if (_preSetDescription == value)
                    return;
                _preSetDescription = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Save preset as new
        /// </summary>
        public bool SaveAsNew
        {
            get => _saveAsNew;
            set
            {
                if (_saveAsNew == value)
                    return;
                _saveAsNew = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Is without param values
        /// </summary>
        public bool WithoutParameterValues
        {
            get => _withoutParameterValues;
            set
            {
                if (_withoutParameterValues == value)
                    return;
                _withoutParameterValues = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// User is accepted data
        /// </summary>
        public bool IsAccepted { get; private set; }

        /// <summary>
        /// Accept command
        /// </summary>
        public ICommand AcceptCommand
        {
            get
            {
                // A new RelayCommand is built each time the getter is read.
                return new RelayCommand(() =>
                {
                    SafeExecute.Execute(() =>
                    {
                        // A null, empty or whitespace-only name shows an alert and leaves the
                        // dialog open.
                        if (string.IsNullOrWhiteSpace(PreSetName))
                            MessageBox.Show(Language.GetItem("h15"), MessageBoxIcon.Alert);
                        else
                        {
                            var presetNames = _allPresets.Select(p => p.Name).ToList();
                            // In edit mode without SaveAsNew, the preset's old name is removed
                            // from the names to check, so keeping it is allowed. For example,
                            // editing "A" and keeping "A" passes, but with SaveAsNew checked "A"
                            // matches the existing preset and is rejected.
                            if (IsEditPreSet && !SaveAsNew)
                                if (presetNames.Contains(_editPreSetName))
                                    presetNames.Remove(_editPreSetName);
                            // List Contains uses default string equality, so names that differ
                            // only in letter case count as different.
                            if (presetNames.Contains(PreSetName))
                                MessageBox.Show(Language.GetItem("h16"), MessageBoxIcon.Alert);
                            else
                            {
                                // IsAccepted is set before OnClosed is raised so that handlers of
                                // the event already see it as true.
                                IsAccepted = true;
                                OnClosed?.Invoke(this, EventArgs.Empty);
                            }
                        }
                    });
                });
            }
        }

        /// <summary>
        /// Cancel command
        /// </summary>
        public ICommand CancelCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // IsAccepted is left as it is, so a cancelled dialog reports false unless an
                    // earlier accept set it.
                    OnClosed?.Invoke(this, EventArgs.Empty);
                });
            }
        }

        public void SetData(IEnumerable<PreSet> allPresets)
        {
            _allPresets = allPresets;
            // Only the list and mode are set here; the name and description keep whatever Clear or
            // earlier use left in them.
            IsEditPreSet = false;
        }

        public void SetData(PreSet existPreset, IEnumerable<PreSet> allPresets)
        {
            _allPresets = allPresets;
            IsEditPreSet = true;
            _editPreSetName = existPreset.Name;
            PreSetName = existPreset.Name;
            PreSetDescription = existPreset.Description;
            WithoutParameterValues = existPreset.IsWithoutValues;
        }

        /// <summary>
        /// Resets only the text fields; SaveAsNew, WithoutParameterValues and the edit mode keep
        /// their values.
        /// </summary>
        public void Clear()
        {
            PreSetName = string.Empty;
            PreSetDescription = string.Empty;
        }
    }
}
