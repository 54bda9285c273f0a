/*
 * Holds the command options and stores each one in the user config file through
 * UserConfigFileUtils, keyed by its property name. Every getter reads the stored value, with
 * defaults Center, false and 2.0. Every setter writes straight back.
 */
namespace solnoriaMultiScale;

using ModPlusAPI;
using ModPlusAPI.Mvvm;

/// <summary>
/// Настройки текущего подмодуля плагина
/// </summary>
public class Settings : ObservableObject
{
    private readonly UserConfigFileUtils _userConfigFileUtils;

    public Settings()
    {
        _userConfigFileUtils = new UserConfigFileUtils(new ModPlusConnector());
    }

    /// <summary>
    /// Базовая точка
    /// </summary>
    public BasePoint BasePoint
    {
        get => _userConfigFileUtils.GetValue(BasePoint.Center, nameof(BasePoint));
        set
        {
            _userConfigFileUtils.SetValue(value, nameof(BasePoint));
            // BasePoint is the only property that raises PropertyChanged, so only bindings on it
            // refresh.
            OnPropertyChanged(nameof(BasePoint));
        }
    }

    /// <summary>
    /// Создавать копию объекта
    /// </summary>
    public bool Copy
    {
        get => _userConfigFileUtils.GetValue(false, nameof(Copy));
        set => _userConfigFileUtils.SetValue(value, nameof(Copy));
    }

    /// <summary>
    /// Масштаб
    /// </summary>
    public double Scale
    {
        get => _userConfigFileUtils.GetValue(2.0, nameof(Scale));
        set => _userConfigFileUtils.SetValue(value, nameof(Scale));
    }
}
