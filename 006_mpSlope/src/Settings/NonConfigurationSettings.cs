/*
 * Exposes three boolean user options, each read from or written to the user configuration through
 * UserConfigFileUtils on every access, with no copy cached in the object.
 */
using ModPlusAPI;

namespace mpSlope.Settings
{
    using ModPlusAPI.Abstractions;

    public class NonConfigurationSettings
    {
        private UserConfigFileUtils _userConfigFileUtils = new UserConfigFileUtils(ModPlusConnector.Instance);

        /// <summary>получить настройки предварительной отрисовки</summary>
        public bool IsDotPreviewEditMode
        {
            // The key is the property name taken by nameof, so renaming a property loses values
            // stored under the old name; false is passed as the value to use when nothing is
            // stored.
            get => _userConfigFileUtils.GetValue(false, nameof(IsDotPreviewEditMode));
            set => _userConfigFileUtils.SetValue(value, nameof(IsDotPreviewEditMode));
        }

        /// <summary>получить настройки выделения части объекта</summary>
        public bool IsCurveSelectPartMode
        {
            get => _userConfigFileUtils.GetValue(false, nameof(IsCurveSelectPartMode));
            set => _userConfigFileUtils.SetValue(value, nameof(IsCurveSelectPartMode));
        }

        public bool IsUndoOnEveryDrawCycle
        {
            get => _userConfigFileUtils.GetValue(false, nameof(IsUndoOnEveryDrawCycle));
            set => _userConfigFileUtils.SetValue(value, nameof(IsUndoOnEveryDrawCycle));
        }
    }
}
