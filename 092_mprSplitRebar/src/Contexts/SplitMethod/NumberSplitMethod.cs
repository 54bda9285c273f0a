/*
 * Holds the piece count for splitting a bar into equal parts, read from and written to the user
 * config file on every access.
 */
namespace mprSplitRebar.Contexts.SplitMethod
{
    using ModPlusAPI;

    /// <summary>
    /// Number split method
    /// </summary>
    public class NumberSplitMethod : BaseSplitMethod
    {
        /// <inheritdoc />
        public override string DisplayName => Language.GetItem("smn3");

        /// <inheritdoc />
        public override string Description => Language.GetItem("smd3");

        /// <summary>
        /// Gets or sets parts number
        /// </summary>
        public int Number
        {
            // Two pieces are used when no count has been saved.
            get => Command.UserConfigFileUtils.GetValue(2, "NumberSplitMethodNumber");
            set
            {
                Command.UserConfigFileUtils.SetValue(value, "NumberSplitMethodNumber");
                OnPropertyChanged();
            }
        }
    }
}
