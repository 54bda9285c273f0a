/*
 * Supplies the MaximumLength split setting, read from and saved to user configuration with 1000 as
 * the default when unset. Processing is always allowed and view activation changes nothing.
 */
using Autodesk.Revit.UI.Events;
using ModPlusAPI;
using ModPlusAPI.Mvvm;
using ixriDor.DataContexts.SplitMethodContexts.Contracts;
using ixriDor.Enums;

namespace ixriDor.DataContexts.SplitMethodContexts;

public class MaximumLenghtContext : ObservableObject, ISplitMethodContext
{
    private readonly UserConfigFileUtils _userConfigFileUtils;

    public MaximumLenghtContext(UserConfigFileUtils userConfigFileUtils)
    {
        _userConfigFileUtils = userConfigFileUtils;
    }

    public SplitMethod SplitMethod => SplitMethod.MaximumLenght;

    public string SplitMethodName => Language.GetItem("t5");

    public int MaximumLength
    {
        get => _userConfigFileUtils.GetValue(1000, nameof(MaximumLength));
        set
        {
            // Saving before notifying means bindings re-reading MaximumLength through the getter
            // get the new value.
            _userConfigFileUtils.SetValue(value, nameof(MaximumLength));
            OnPropertyChanged(nameof(MaximumLength));
        }
    }

    public bool CanProcess => true;

    public void UiApplicationOnViewActivated(ViewActivatedEventArgs e)
    {
    }
}
