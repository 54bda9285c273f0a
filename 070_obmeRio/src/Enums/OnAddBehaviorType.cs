namespace obmeRio.Enums
{
    /// <summary>
    /// Behaviour type when add link
    /// </summary>
    public enum OnAddBehaviorType
    {
        /// <summary>
        /// Load immediately
        /// </summary>
        LoadImmediately, 
        
        /// <summary>
        /// Add as unloaded
        /// </summary>
        AddUnloaded
    }
}
