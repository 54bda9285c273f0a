namespace solnoriaSlope.Settings
{
    using ModPlusAPI;

    /// <summary>
    /// Settings
    /// </summary>
    public class NonConfigurationSettings
    {
        /// <summary>
        /// Gets or sets a value indicating whether dot preview edit mode is activated
        /// </summary>
        public bool IsDotPreviewEditMode
        {
            // Each get and set goes through the user config file, so values persist per user and
            // default to false when not stored.
            get => _userConfigFileUtils.GetValue(false, nameof(IsDotPreviewEditMode));
            set => _userConfigFileUtils.SetValue(value, nameof(IsDotPreviewEditMode));
        }

        /// <summary>
        /// Gets or sets a value indicating whether curve select part mode is activated
        /// </summary>
        public bool IsCurveSelectPartMode
        {
            get => _userConfigFileUtils.GetValue(false, nameof(IsCurveSelectPartMode));
            set => _userConfigFileUtils.SetValue(value, nameof(IsCurveSelectPartMode));
        }

        /// <summary>
        /// Gets or sets a value indicating whether undo on every draw cycle is activated
        /// </summary>
        public bool IsUndoOnEveryDrawCycle
        {
            get => _userConfigFileUtils.GetValue(false, nameof(IsUndoOnEveryDrawCycle));
            set => _userConfigFileUtils.SetValue(value, nameof(IsUndoOnEveryDrawCycle));
        }

        /// <summary>
        /// Field initializers run before the constructor body, so the property accessors can always
        /// use this instance.
        /// </summary>
        private UserConfigFileUtils _userConfigFileUtils = new UserConfigFileUtils(ModPlusConnector.Instance);
    }
}
