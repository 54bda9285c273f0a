/*
 * Backs a dialog that lists family parameters to mark for removal. Accept is enabled only while at
 * least one parameter is checked. Check-all marks only parameters whose CanRemoved flag is set,
 * while uncheck-all clears every parameter regardless of that flag.
 */
namespace dalnoRex.ViewModels;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Models.ParameterModels.Editor;
using ModPlusAPI.Mvvm;

public class SelectUnusedFamilyParametersContext : ObservableObject
{
    public SelectUnusedFamilyParametersContext(
        Action<SelectUnusedFamilyParametersContext> acceptAction,
        Action cancelAction,
        List<FamilyParameterRemoveStatus> parameters)
    {
        Parameters = parameters;

        AcceptCommand = new RelayCommand(() => acceptAction(this), _ => Parameters.Any(p => p.IsChecked));
        CancelCommand = new RelayCommand(cancelAction);
    }

    public List<FamilyParameterRemoveStatus> Parameters { get; }

    public ICommand AcceptCommand { get; }

    public ICommand CancelCommand { get; }

    public ICommand CheckAllCommand => new RelayCommand(() =>
    {
        foreach (var parameter in Parameters.Where(p => p.CanRemoved))
        {
            parameter.IsChecked = true;
        }
    });

    public ICommand UncheckAllCommand => new RelayCommand(() =>
    {
        foreach (var parameter in Parameters)
        {
            parameter.IsChecked = false;
        }
    });
}
