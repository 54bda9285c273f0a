namespace mprSplitRebar.Contexts.SplitMethod
{
    using ModPlusAPI;

    /// <summary>
    /// Max length split method
    /// </summary>
    public class MaxLengthSplitMethod : BaseSplitMethod
    {
        /// <inheritdoc />
        public override string DisplayName => Language.GetItem("smn2");

        /// <inheritdoc />
        public override string Description => Language.GetItem("smd2");

        /// <summary>
        /// Gets or sets max length
        /// </summary>
        public int MaxLength
        {
            // The default is 11700 when nothing is saved. The value is stored under its own key,
            // separate from the exact-length setting.
            get => Command.UserConfigFileUtils.GetValue(11700, "MaxLengthSplitMethodMaxLength");
            set
            {
                Command.UserConfigFileUtils.SetValue(value, "MaxLengthSplitMethodMaxLength");
                OnPropertyChanged();
            }
        }
    }
}
