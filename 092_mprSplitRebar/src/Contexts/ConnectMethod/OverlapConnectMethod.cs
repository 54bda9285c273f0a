/*
 * Holds the overlap connection settings. Each value is read from and written to the user config
 * file on every access, with no caching, so every get returns the stored value and every set saves
 * it before raising the change notification.
 */
namespace mprSplitRebar.Contexts.ConnectMethod
{
    using ModPlusAPI;

    /// <summary>
    /// Overlap connect method
    /// </summary>
    public class OverlapConnectMethod : BaseConnectMethod
    {
        /// <inheritdoc />
        public override string DisplayName => Language.GetItem("cmn3");

        /// <summary>
        /// Gets or sets overlap length
        /// </summary>
        public int OverlapLength
        {
            get => Command.UserConfigFileUtils.GetValue(400, "MechanicalConnectOverlapLength");
            set
            {
                Command.UserConfigFileUtils.SetValue(value, "MechanicalConnectOverlapLength");
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets rods offset
        /// </summary>
        public Enums.RodsOffset RodsOffset
        {
            // Rods offset is stored as an enum value and defaults to ByNormal when nothing has
            // been saved yet.
            get => Command.UserConfigFileUtils.GetValue(Enums.RodsOffset.ByNormal, "MechanicalConnectRodsOffset");
            set
            {
                Command.UserConfigFileUtils.SetValue(value, "MechanicalConnectRodsOffset");
                OnPropertyChanged();
            }
        }
    }
}
