namespace mprSplitRebar.Contexts.SplitMethod
{
    using ModPlusAPI.Mvvm;

    /// <summary>
    /// Base split method
    /// </summary>
    public abstract class BaseSplitMethod : ObservableObject
    {
        /// <summary>
        /// Gets display name
        /// </summary>
        public abstract string DisplayName { get; }

        /// <summary>
        /// Gets description
        /// </summary>
        public abstract string Description { get; }
    }
}
