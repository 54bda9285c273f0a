/*
 * Holds the user's preferences as properties that read and write through one
 * ModPlusAPI.UserConfigFileUtils created for ModPlusConnector.Instance. Each getter calls GetValue
 * anew with a fallback argument and each setter calls SetValue, so the class itself keeps no
 * values. Instance creates a shared object on first use; Command reads ScaleFactor from it for its
 * zoom sizes.
 */
namespace jalviTec.Application
{
    public class Settings
    {
        private static Settings _instance;
        private readonly ModPlusAPI.UserConfigFileUtils _userConfigFileUtils;

        /// <summary>
        /// The constructor is public, so objects beyond Instance can be made; each gets its own
        /// UserConfigFileUtils.
        /// </summary>
        public Settings()
        {
            _userConfigFileUtils = new ModPlusAPI.UserConfigFileUtils(ModPlusConnector.Instance);
        }

        /// <summary>
        /// Creates the object on the first read and returns that same object afterwards.
        /// </summary>
        public static Settings Instance => _instance ?? (_instance = new Settings());

        /// <summary>
        /// Zoom factor, fallback 10: ShowWall adds ScaleFactor × 0.5 to half the wall length,
        /// ShowFloor widens by ScaleFactor percent of the diagonal, and ShowIntersections
        /// multiplies the largest wall width by it.
        /// </summary>
        public int ScaleFactor
        {
            get => _userConfigFileUtils.GetValue(10);
            set => _userConfigFileUtils.SetValue(value);
        }

        public bool NotCloseWindow
        {
            get => _userConfigFileUtils.GetValue(false);
            set => _userConfigFileUtils.SetValue(value);
        }

        public int WallsPickVariant
        {
            get => _userConfigFileUtils.GetValue(0);
            set => _userConfigFileUtils.SetValue(value);
        }

        /// <summary>
        /// This and the other Create flags read false until a value has been saved.
        /// </summary>
        public bool CreateBackgroundReinforcement
        {
            get => _userConfigFileUtils.GetValue(false);
            set => _userConfigFileUtils.SetValue(value);
        }

        public bool CreateOpeningsReinforcement
        {
            get => _userConfigFileUtils.GetValue(false);
            set => _userConfigFileUtils.SetValue(value);
        }

        public bool CreateIntersectionsReinforcement
        {
            get => _userConfigFileUtils.GetValue(false);
            set => _userConfigFileUtils.SetValue(value);
        }
        public bool CreatePlateJointBarsReinforcement
        {
            get => _userConfigFileUtils.GetValue(false);
            set => _userConfigFileUtils.SetValue(value);
        }

        /// <summary>
        /// Falls back to RemoveSameType when no value has been saved.
        /// </summary>
        public Reinforcement.Common.Enums.RemoveReinforcementOption RemoveReinforcementOption
        {
            get => _userConfigFileUtils.GetValue(Reinforcement.Common.Enums.RemoveReinforcementOption.RemoveSameType);
            set => _userConfigFileUtils.SetValue(value);
        }

        /// <summary>
        /// Grouping flags for background reinforcement; each reads false until set.
        /// </summary>
        public bool BackgroundReinforcementGroupByWallWidth
        {
            get => _userConfigFileUtils.GetValue(false);
            set => _userConfigFileUtils.SetValue(value);
        }
        public bool BackgroundReinforcementGroupByWallHeight
        {
            get => _userConfigFileUtils.GetValue(false);
            set => _userConfigFileUtils.SetValue(value);
        }
        public bool BackgroundReinforcementGroupByLevel
        {
            get => _userConfigFileUtils.GetValue(false);
            set => _userConfigFileUtils.SetValue(value);
        }
        public bool BackgroundReinforcementGroupByWallParameter
        {
            get => _userConfigFileUtils.GetValue(false);
            set => _userConfigFileUtils.SetValue(value);
        }
        /// <summary>
        /// Unlike the typed getters, the string getters pass the property's own name through nameof
        /// rather than a literal fallback.
        /// </summary>
        public string BackgroundReinforcementGroupParameter
        {
            get => _userConfigFileUtils.GetValue(nameof(BackgroundReinforcementGroupParameter));
            set => _userConfigFileUtils.SetValue(value);
        }
        /// <summary>
        /// Intersection grouping flags; each reads false until set.
        /// </summary>
        public bool IntersectionsGroupByIntersectionType
        {
            get => _userConfigFileUtils.GetValue(false);
            set => _userConfigFileUtils.SetValue(value);
        }

        public bool IntersectionsGroupByWallWidths
        {
            get => _userConfigFileUtils.GetValue(false);
            set => _userConfigFileUtils.SetValue(value);
        }

        public bool IntersectionsGroupByWallLevels
        {
            get => _userConfigFileUtils.GetValue(false);
            set => _userConfigFileUtils.SetValue(value);
        }

        public bool IntersectionsGroupByWallHeights
        {
            get => _userConfigFileUtils.GetValue(false);
            set => _userConfigFileUtils.SetValue(value);
        }

        public bool IntersectionsGroupByWallParameter
        {
            get => _userConfigFileUtils.GetValue(false);
            set => _userConfigFileUtils.SetValue(value);
        }

        public string IntersectionsGroupParameter
        {
            get => _userConfigFileUtils.GetValue(nameof(IntersectionsGroupParameter));
            set => _userConfigFileUtils.SetValue(value);
        }
        /// <summary>
        /// Opening grouping flags; each reads false until set.
        /// </summary>
        public bool OpeningsGroupByWallWidths
        {
            get => _userConfigFileUtils.GetValue(false);
            set => _userConfigFileUtils.SetValue(value);
        }

        public bool OpeningsGroupBySize
        {
            get => _userConfigFileUtils.GetValue(false);
            set => _userConfigFileUtils.SetValue(value);
        }

        public bool OpeningsGroupByFamilyCategory
        {
            get => _userConfigFileUtils.GetValue(false);
            set => _userConfigFileUtils.SetValue(value);
        }

        /// <summary>
        /// Fallback 299; the middle size below falls back to 599.
        /// </summary>
        public int OpeningsGroupMinSize
        {
            get => _userConfigFileUtils.GetValue(299);
            set => _userConfigFileUtils.SetValue(value);
        }

        public int OpeningsGroupMiddleSize
        {
            get => _userConfigFileUtils.GetValue(599);
            set => _userConfigFileUtils.SetValue(value);
        }

        public bool OpeningsGroupBySourceParameter
        {
            get => _userConfigFileUtils.GetValue(false);
            set => _userConfigFileUtils.SetValue(value);
        }
        public string OpeningsGroupParameter
        {
            get => _userConfigFileUtils.GetValue(nameof(OpeningsGroupParameter));
            set => _userConfigFileUtils.SetValue(value);
        }
    }
}
