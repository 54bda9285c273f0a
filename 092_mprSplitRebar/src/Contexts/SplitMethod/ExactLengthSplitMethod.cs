/*
 * Holds settings for splitting a bar into pieces of a fixed length: the length (default 11700) and
 * which end gets the leftover (default ToEnd). Both values are read from and written to the user
 * config file on each get and set.
 */
namespace mprSplitRebar.Contexts.SplitMethod
{
    using ModPlusAPI;

    /// <summary>
    /// Exact length split method
    /// </summary>
    public class ExactLengthSplitMethod : BaseSplitMethod
    {
        /// <inheritdoc />
        public override string DisplayName => Language.GetItem("smn1");

        /// <inheritdoc />
        public override string Description => Language.GetItem("smd1");

        /// <summary>
        /// Gets or sets exact length
        /// </summary>
        public int ExactLength
        {
            get => Command.UserConfigFileUtils.GetValue(11700, "ExactLengthSplitMethodExactLength");
            set
            {
                // The value is saved before the notification, so a view that reads it back on the
                // change event gets the new number.
                Command.UserConfigFileUtils.SetValue(value, "ExactLengthSplitMethodExactLength");
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets remainder bias
        /// </summary>
        public Enums.RemainderBias RemainderBias
        {
            get => Command.UserConfigFileUtils.GetValue(Enums.RemainderBias.ToEnd, "ExactLengthSplitMethodRemainderBias");
            set
            {
                Command.UserConfigFileUtils.SetValue(value, "ExactLengthSplitMethodRemainderBias");
                OnPropertyChanged();
            }
        }
    }
}
