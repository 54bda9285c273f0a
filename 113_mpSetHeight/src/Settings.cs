/*
 * Holds the command options as properties backed by the ModPlus user config, each keyed by its
 * property name. Nothing is cached, so every getter reads the config and every setter writes it.
 * With nothing stored, the defaults are single mode, no flattening, bottom reference point,
 * elevation 0 and step 1.
 */
namespace mpSetHeight
{
    using Enum;
    using ModPlusAPI;
    using ModPlusAPI.Mvvm;

    public class Settings : ObservableObject
    {
        private readonly UserConfigFileUtils _userConfigFileUtils = new UserConfigFileUtils(ModPlusConnector.Instance);

        public Mode Mode
        {
            get => _userConfigFileUtils.GetValue(Mode.Single, nameof(Mode));
            set
            {
                _userConfigFileUtils.SetValue(value, nameof(Mode));
                // The change notice is raised only for the derived IsIncremental flag, so bindings
                // to it update when Mode changes.
                OnPropertyChanged(nameof(IsIncremental));
            }
        }

        /// <summary>
        /// This is derived from Mode, so it has no setter or stored key of its own.
        /// </summary>
        public bool IsIncremental => Mode == Mode.Incremental;

        public bool IsFlattenOn
        {
            get => _userConfigFileUtils.GetValue(false, nameof(IsFlattenOn));
            set => _userConfigFileUtils.SetValue(value, nameof(IsFlattenOn));
        }

        public ReferencePointType ReferencePointType
        {
            get => _userConfigFileUtils.GetValue(ReferencePointType.Bottom, nameof(ReferencePointType));
            set => _userConfigFileUtils.SetValue(value, nameof(ReferencePointType));
        }

        public double Elevation
        {
            get => _userConfigFileUtils.GetValue(0d, nameof(Elevation));
            set => _userConfigFileUtils.SetValue(value, nameof(Elevation));
        }

        public double Step
        {
            get => _userConfigFileUtils.GetValue(1d, nameof(Step));
            set => _userConfigFileUtils.SetValue(value, nameof(Step));
        }
    }
}
