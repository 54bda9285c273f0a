namespace obmeRio.Enums
{
    /// <summary>
    /// Link status type (filter)
    /// </summary>
    public enum LinkStatusType
    {
        /// <summary>
        /// All
        /// </summary>
        All ,
        
        /// <summary>
        /// Loaded
        /// </summary>
        Loaded ,
        
        /// <summary>
        /// Unloaded
        /// </summary>
        Unloaded ,
        
        /// <summary>
        /// Not found
        /// </summary>
        NotFound
    }
}
