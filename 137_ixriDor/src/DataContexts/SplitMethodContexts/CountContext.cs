/*
 * Supplies the Count split setting, read from and saved to user configuration with 2 as the
 * default when unset. Processing is always allowed and view activation changes nothing.
 */
using Autodesk.Revit.UI.Events;
using ModPlusAPI;
using ModPlusAPI.Mvvm;
using ixriDor.DataContexts.SplitMethodContexts.Contracts;
using ixriDor.Enums;

namespace ixriDor.DataContexts.SplitMethodContexts;

public class CountContext : ObservableObject, ISplitMethodContext
{
    private readonly UserConfigFileUtils _userConfigFileUtils;

    public CountContext(UserConfigFileUtils userConfigFileUtils)
    {
        _userConfigFileUtils = userConfigFileUtils;
    }

    public SplitMethod SplitMethod => SplitMethod.Count;

    public string SplitMethodName => Language.GetItem("t10");

    public int Count
    {
        get => _userConfigFileUtils.GetValue(2, nameof(Count));
        set
        {
            // Saving before notifying means bindings re-reading Count through the getter get the
            // new value.
            _userConfigFileUtils.SetValue(value, nameof(Count));
            OnPropertyChanged(nameof(Count));
        }
    }

    public bool CanProcess => true;

    public void UiApplicationOnViewActivated(ViewActivatedEventArgs e)
    {
    }
}
