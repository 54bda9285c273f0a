/*
 * Exposes the view-template behavior setting, which is stored in the user config file. Each read
 * queries the file and falls back to EnableTemporaryMode when no value is stored.
 */
namespace mprVisibility.Contexts
{
    using ModPlusAPI;
    using ModPlusAPI.Mvvm;
    using mprVisibility.Enums;

    internal class SettingsContext : ObservableObject
    {
        private readonly UserConfigFileUtils _userConfigFileUtils;

        public SettingsContext()
        {
            _userConfigFileUtils = new UserConfigFileUtils(ModPlusConnector.Instance);
        }

        public ViewWithTemplateBehavior ViewWithTemplateBehavior
        {
            get => _userConfigFileUtils.GetValue(ViewWithTemplateBehavior.EnableTemporaryMode, nameof(ViewWithTemplateBehavior));
            set
            {
                // The setter saves the value and raises the change every time, even when the value
                // is the same.
                _userConfigFileUtils.SetValue(value, nameof(ViewWithTemplateBehavior));
                OnPropertyChanged(nameof(ViewWithTemplateBehavior));
            }
        }
    }
}
