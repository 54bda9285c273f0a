/*
 * Exposes three on/off switches that live outside the saved pattern configurations and are stored
 * per user through UserConfigFileUtils. No value is held in the class: each getter asks the
 * utility with a default of false, and each setter writes straight back, keyed by the property
 * name.
 */
using ModPlusAPI;
using ModPlusAPI.Abstractions;

namespace mpSlope.Settings
{
    public class NonConfigurationSettings
    {
        private UserConfigFileUtils _userConfigFileUtils = new UserConfigFileUtils(ModPlusConnector.Instance);

        public bool IsDotPreviewEditMode
        {
            get => _userConfigFileUtils.GetValue(false, nameof(IsDotPreviewEditMode));
            set => _userConfigFileUtils.SetValue(value, nameof(IsDotPreviewEditMode));
        }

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
