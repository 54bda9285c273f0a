namespace mprSplitRebar.Contexts.ConnectMethod
{
    using ModPlusAPI.Mvvm;

    /// <summary>
    /// Base Connect method
    /// </summary>
    public abstract class BaseConnectMethod : ObservableObject
    {
        /// <summary>
        /// Gets display name
        /// </summary>
        public abstract string DisplayName { get; }
    }
}
