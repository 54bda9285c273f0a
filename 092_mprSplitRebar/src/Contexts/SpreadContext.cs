namespace mprSplitRebar.Contexts
{
    using ModPlusAPI.Mvvm;

    /// <summary>
    /// Spread rebar context
    /// </summary>
    public class SpreadContext : ObservableObject
    {
        /// <summary>
        /// Gets or sets a value indicating spread rebar is on
        /// </summary>
        public bool SpreadIsOn
        {
            // There is no backing field. Each read goes to user configuration, and the default is
            // off when nothing is saved.
            get => Command.UserConfigFileUtils.GetValue(false, "SpreadIsOn");
            set
            {
                Command.UserConfigFileUtils.SetValue(value, "SpreadIsOn");
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating step
        /// </summary>
        public int Step
        {
            // The default step is 500 when nothing is saved. Each write is persisted immediately,
            // before listeners are notified.
            get => Command.UserConfigFileUtils.GetValue(500, "Step");
            set
            {
                Command.UserConfigFileUtils.SetValue(value, "Step");
                OnPropertyChanged();
            }
        }
    }
}
