/*
 * Supplies the ExactLength split setting, read from and saved to user configuration with 1000 as
 * the default when unset. Processing is always allowed and view activation changes nothing.
 */
using Autodesk.Revit.UI.Events;
using ModPlusAPI;
using ModPlusAPI.Mvvm;
using ixriDor.DataContexts.SplitMethodContexts.Contracts;
using ixriDor.Enums;

namespace ixriDor.DataContexts.SplitMethodContexts;

public class ExactLenghtContext : ObservableObject, ISplitMethodContext
{
    private readonly UserConfigFileUtils _userConfigFileUtils;

    public ExactLenghtContext(UserConfigFileUtils userConfigFileUtils)
    {
        _userConfigFileUtils = userConfigFileUtils;
    }

    public SplitMethod SplitMethod => SplitMethod.ExactLenght;

    public string SplitMethodName => Language.GetItem("t9");

    public int ExactLength
    {
        get => _userConfigFileUtils.GetValue(1000, nameof(ExactLength));
        set
        {
            // Saving before notifying means bindings re-reading ExactLength through the getter get
            // the new value.
            _userConfigFileUtils.SetValue(value, nameof(ExactLength));
            OnPropertyChanged(nameof(ExactLength));
        }
    }

    public bool CanProcess => true;

    public void UiApplicationOnViewActivated(ViewActivatedEventArgs e)
    {
    }
}
