/*
 * Backs a dialog for saving a preset under a name in user or organization storage. Changes to Name
 * or PresetStorageType each rerun Validate, which sets the error text and whether Accept is
 * enabled. The constructor runs Validate once, so a dialog with an empty name starts with an error
 * and Accept disabled. The storage selector is shown only when both storages exist. A no-access
 * message appears when organization storage is chosen without access.
 */
namespace dalnoRex.ViewModels;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Enums;
using ModPlusAPI;
using ModPlusAPI.Mvvm;

public class SavePresetContext : ObservableObject
{
    /// <summary>
    /// Returns the names of presets already stored in the given storage type. Validate calls it on
    /// every validation to detect a name clash.
    /// </summary>
    private readonly Func<PresetStorageType, IEnumerable<string>> _getExistPresetsFunction;
    private readonly bool _orgStorageHasAccess;
    private string _errorMessage;
    private string _name;
    private bool _isEnabledAccept;
    private PresetStorageType _presetStorageType = PresetStorageType.User;

    public SavePresetContext(
        Action<SavePresetContext> acceptAction,
        Action cancelAction,
        bool userStorageExist,
        bool orgStorageExist,
        bool orgStorageHasAccess,
        Func<PresetStorageType, IEnumerable<string>> getExistPresetsFunction)
    {
        _orgStorageHasAccess = orgStorageHasAccess;
        _getExistPresetsFunction = getExistPresetsFunction;
        AcceptCommand = new RelayCommand(() => acceptAction(this));
        CancelCommand = new RelayCommand(cancelAction);

        IsVisiblePresetStorageTypeSelector = userStorageExist && orgStorageExist;

        Validate();
    }

    /// <summary>
    /// Computed on each read, so the PresetStorageType setter raises its change notification.
    /// </summary>
    public bool IsVisibleMessageAboutNoAccess => PresetStorageType == PresetStorageType.Organization && !_orgStorageHasAccess;

    public string ErrorMessage
    {
        get => _errorMessage;
        set
        {
            if (_errorMessage == value)
                return;
            _errorMessage = value;
            OnPropertyChanged(nameof(ErrorMessage));
        }
    }

    public string Name
    {
        get => _name;
        set
        {
            if (value == _name)
                return;
            _name = value;
            OnPropertyChanged(nameof(Name));
            Validate();
        }
    }

    public bool IsEnabledAccept
    {
        get => _isEnabledAccept;
        set
        {
            if (value == _isEnabledAccept)
                return;
            _isEnabledAccept = value;
            OnPropertyChanged(nameof(IsEnabledAccept));
        }
    }

    public string Description { get; set; }

    public PresetStorageType PresetStorageType
    {
        get => _presetStorageType;
        set
        {
            if (_presetStorageType == value)
                return;
            _presetStorageType = value;
            OnPropertyChanged(nameof(PresetStorageType));
            OnPropertyChanged(nameof(IsVisibleMessageAboutNoAccess));
            Validate();
        }
    }

    public bool IsVisiblePresetStorageTypeSelector { get; }

    public ICommand AcceptCommand { get; }

    public ICommand CancelCommand { get; }

    /// <summary>
    /// Checks run in order and the first match wins: an empty name, a name already used in the
    /// chosen storage (ignoring case), a character invalid in file names, and otherwise no error.
    /// </summary>
    private void Validate()
    {
        if (string.IsNullOrEmpty(Name))
        {
            ErrorMessage = Language.GetItem("err23");
            IsEnabledAccept = false;
        }
        else if (_getExistPresetsFunction(PresetStorageType)
                 .Any(e => e.Equals(Name, StringComparison.OrdinalIgnoreCase)))
        {
            ErrorMessage = Language.GetItem("err24");
            // A name clash shows the err24 message but leaves Accept enabled, so saving under an
            // existing name stays possible.
            IsEnabledAccept = true;
        }
        else if (Path.GetInvalidFileNameChars().Any(c => Name.Contains(c)))
        {
            // Any character from Path.GetInvalidFileNameChars disables Accept.
            ErrorMessage = Language.GetItem("err25");
            IsEnabledAccept = false;
        }
        else
        {
            ErrorMessage = string.Empty;
            IsEnabledAccept = true;
        }
    }
}
