/*
 * Tracks the current shared parameters file. It lets the UI switch, open or pick definitions from
 * that file and classify parameters against it. The file found at construction is kept as the
 * startup file. Choosing Select, or running SelectSpfCommand, swaps in a file picked through the
 * service, while choosing Current or calling RestoreSpf puts the startup file back into the
 * service. Each change of CurrentSpf raises CurrentSpfChanged, and both SetParameterStatus
 * overloads rely on GetStatusBySpf.
 */
namespace dalnoRex.ViewModels;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Enums;
using Models.ParameterModels;
using Models.ParameterModels.Editor;
using ModPlusAPI;
using ModPlusAPI.IO;
using ModPlusAPI.Mvvm;
using ModPlusStyle.Controls;
using ModPlusStyle.Controls.Dialogs;
using Services;
using Views.Controls;

public class SpfContext : ObservableObject
{
    private readonly SpfService _spfService;
    /// <summary>
    /// This is null when no file is found at construction. CurrentSpf then stays null too, and
    /// status lookups return SpfNotSpecified.
    /// </summary>
    private readonly SpfFile _startupSpf;
    private SpfFile _currentSpf;
    private SpfLoadOption _spfLoadOption;

    public SpfContext()
    {
        _spfService = new SpfService();
        var currentSpfFile = _spfService.GetCurrentSpfFile(null);
        if (currentSpfFile != null)
        {
            _startupSpf = currentSpfFile;
            CurrentSpf = currentSpfFile;
        }
    }

    public event EventHandler<SpfFile> CurrentSpfChanged;

    public SpfFile CurrentSpf
    {
        get => _currentSpf;
        private set
        {
            if (ReferenceEquals(_currentSpf, value))
                return;
            _currentSpf = value;
            OnPropertyChanged(nameof(CurrentSpf));
            OnPropertyChanged(nameof(IsCurrentSpfFileSet));
            // Listeners are told only on a change of reference, and a change to null is reported
            // as well.
            CurrentSpfChanged?.Invoke(this, value);
        }
    }

    public bool IsCurrentSpfFileSet => CurrentSpf != null;

    public SpfLoadOption SpfLoadOption
    {
        get => _spfLoadOption;
        set
        {
            if (_spfLoadOption == value)
                return;
            _spfLoadOption = value;
            // The field is set before the switch so that a cancelled picker can overwrite it with
            // Current while CurrentSpf keeps its previous file. The notification after the switch
            // then reports the value actually kept, so bound controls can return to it.
            switch (value)
            {
                case SpfLoadOption.Select:
                    var s = _spfService.SelectSpfFromFolder();
                    if (s != null)
                        CurrentSpf = s;
                    else
                        _spfLoadOption = SpfLoadOption.Current;
                    break;
                case SpfLoadOption.Current:
                    // Returning to Current resets the service to the startup file as well as the
                    // property.
                    _spfService.SetSpf(_startupSpf);
                    CurrentSpf = _startupSpf;
                    break;
            }

            OnPropertyChanged(nameof(SpfLoadOption));
        }
    }

    public ICommand GoToSpfFileCommand => new RelayCommand(() =>
    {
        SafeExecute.Execute(() =>
        {
            // The existence check skips opening Explorer when the file is no longer on disk.
            if (CurrentSpf != null && File.Exists(CurrentSpf.Filename))
                FileSystemHelper.OpenExplorerAndSelectFile(CurrentSpf.Filename);
        });
    });

    public ICommand SelectSpfCommand => new RelayCommand(() => SafeExecute.Execute(() =>
    {
        var s = _spfService.SelectSpfFromFolder();
        if (s != null)
            CurrentSpf = s;
    }));

    public void RestoreSpf() => _spfService.SetSpf(_startupSpf);

    /// <summary>
    /// CurrentSpf must be set, because its groups are read without a null check. Definitions are
    /// marked before the picker dialog opens, and acceptAction later receives the checked
    /// definitions.
    /// </summary>
    public void SelectSharedParametersFromSharedFile(Action<List<SpfDefinition>> acceptAction, IList<Guid> guidsOfExistParameters = null)
    {
        ModPlusWindow mainWindow = Interop.GetCurrentWindow();
        var customDialog = new CustomDialog
        {
            Title = Language.GetItem("t8"),
        };

        foreach (var spfGroup in CurrentSpf.Groups)
        {
            foreach (var spfDefinition in spfGroup.Definitions)
            {
                // Without a list of GUIDs the existence indicator is hidden, and Exists keeps
                // whatever value it already had.
                if (guidsOfExistParameters == null)
                {
                    spfDefinition.IsIndicationVisible = false;
                }
                else
                {
                    // A definition counts as existing when its GUID is in the given list,
                    // regardless of its name.
                    spfDefinition.Exists = guidsOfExistParameters.Contains(spfDefinition.ExternalDefinition.GUID);
                    spfDefinition.IsIndicationVisible = true;
                }
            }
        }

        var context = new SpfSelectDefinitionsContext(
            model =>
            {
                DialogManager.HideMetroDialogAsync(mainWindow, customDialog);
                SafeExecute.Execute(() =>
                {
                    // Checked definitions from all groups are deduplicated and sorted by name with
                    // OrdinalStringComparer before being handed over. The group checks are then
                    // cleared so the next opening starts unchecked.
                    acceptAction(model.SpfFile.Groups.SelectMany(g => g.Definitions.Where(d => d.IsChecked))
                        .Distinct()
                        .OrderBy(d => d.Name, new OrdinalStringComparer())
                        .ToList());
                    model.SpfFile.Groups.ForEach(g => g.IsChecked = false);
                });
            },
            model =>
            {
                DialogManager.HideMetroDialogAsync(mainWindow, customDialog);
                // Cancel also clears the group checks, so selections do not carry over between
                // openings.
                model.SpfFile.Groups.ForEach(g => g.IsChecked = false);
            },
            CurrentSpf);
        customDialog.Content = new SpfSelectDefinitionsControl { DataContext = context };
        DialogManager.ShowMetroDialogAsync(mainWindow, customDialog, new MetroDialogSettings { FullHeight = true });
    }

    /// <summary>
    /// Получение статуса параметра в контексте файла обмена параметрами <see cref="SpfFile"/>
    /// </summary>
    /// <param name="parameterName">Имя параметра</param>
    /// <param name="parameterGuid">Guid параметра</param>
    /// <param name="spfDefinition">Определение параметра, найденное в текущем файле обмена <see cref="SpfFile"/></param>
    /// <returns><see cref="StatusBySpf"/></returns>
    public StatusBySpf GetStatusBySpf(string parameterName, Guid parameterGuid, out SpfDefinition spfDefinition)
    {
        if (CurrentSpf == null)
        {
            spfDefinition = null;
            return StatusBySpf.SpfNotSpecified;
        }

        // The definition found here is then classified. A matching GUID with a different name
        // gives FoundByGuid, and a matching name with a different GUID gives FoundByName. Any
        // other pairing gives Found. Example: parameter "Width" with GUID g against a definition
        // "Width2" with GUID g gives FoundByGuid.
        var byNameAndGuid = CurrentSpf.GetDefinition(parameterName, parameterGuid);
        if (byNameAndGuid != null)
        {
            spfDefinition = byNameAndGuid;
            if (parameterGuid == spfDefinition.ExternalDefinition.GUID && parameterName != spfDefinition.Name)
                return StatusBySpf.FoundByGuid;

            if (parameterGuid != spfDefinition.ExternalDefinition.GUID && parameterName == spfDefinition.Name)
                return StatusBySpf.FoundByName;

            return StatusBySpf.Found;
        }

        spfDefinition = null;
        return StatusBySpf.NotFound;
    }

    /// <summary>
    /// Задаёт статус параметра из Shared Parameters File (spf)
    /// </summary>
    /// <param name="parameter">"Родной" параметр (исключая параметры семейств)</param>
    public void SetParameterStatus(BaseTableParameter parameter)
    {
        // Only the status is stored; the matched definition is discarded.
        parameter.StatusBySpf = GetStatusBySpf(
            parameter.Name,
            parameter.GetGuid(),
            out _);
    }

    /// <summary>
    /// Задаёт статус параметра из Shared Parameters File (spf)
    /// </summary>
    /// <param name="parameter">Параметр семейства</param>
    public void SetParameterStatus(FamilyParameterWrapper parameter)
    {
        parameter.StatusBySpf = GetStatusBySpf(
            parameter.Name,
            parameter.Guid,
            out _);
    }
}
