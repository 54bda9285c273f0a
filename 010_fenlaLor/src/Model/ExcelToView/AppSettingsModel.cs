/*
 * Holds persistent user settings for line weights and for what happens after an import, read and
 * written on each property access through UserConfigFileUtils under the property's own name as the
 * key, with no local caching. Each getter also passes its own value (1, 1, 3, 4 or Ask).
 */
using fenlaLor.Enums;
using ModPlusAPI;
using ModPlusAPI.Mvvm;

namespace fenlaLor.Model.ExcelToView
{
    public class AppSettingsModel : ObservableObject
    {
        private readonly UserConfigFileUtils _userConfigFileUtils;

        public AppSettingsModel()
        {
            _userConfigFileUtils = new UserConfigFileUtils(new ModPlusConnector());
        }

        public int Hairline
        {
            get => _userConfigFileUtils.GetValue(1, nameof(Hairline));
            set => _userConfigFileUtils.SetValue(value, nameof(Hairline));
        }

        public int Thin
        {
            get => _userConfigFileUtils.GetValue(1, nameof(Thin));
            set => _userConfigFileUtils.SetValue(value, nameof(Thin));
        }

        public int Medium
        {
            get => _userConfigFileUtils.GetValue(3, nameof(Medium));
            set => _userConfigFileUtils.SetValue(value, nameof(Medium));
        }

        public int Thick
        {
            get => _userConfigFileUtils.GetValue(4, nameof(Thick));
            set => _userConfigFileUtils.SetValue(value, nameof(Thick));
        }

        public AfterImportAction AfterImportAction
        {
            get => _userConfigFileUtils.GetValue(AfterImportAction.Ask, nameof(AfterImportAction));
            // Only this setter raises a change notification, so a bound view sees updates to
            // AfterImportAction but not to the four line-weight values.
            set
            {
                _userConfigFileUtils.SetValue(value, nameof(AfterImportAction));
                OnPropertyChanged(nameof(AfterImportAction));
            }
        }
    }
}
