namespace mprSplitRebar.Contexts.ConnectMethod
{
    using ModPlusAPI;

    /// <summary>
    /// Butt connect method
    /// </summary>
    public class ButtConnectMethod : BaseConnectMethod
    {
        /// <inheritdoc />
        public override string DisplayName => Language.GetItem("cmn1");

        /// <summary>
        /// Gets or sets gap length
        /// </summary>
        public int GapLength
        {
            // The default gap is 20 when nothing is saved. The value is written to configuration
            // before the change notification is raised.
            get => Command.UserConfigFileUtils.GetValue(20, "ButtConnectMethodGapLength");
            set
            {
                Command.UserConfigFileUtils.SetValue(value, "ButtConnectMethodGapLength");
                OnPropertyChanged();
            }
        }
    }
}
