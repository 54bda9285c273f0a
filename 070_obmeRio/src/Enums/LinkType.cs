namespace obmeRio.Enums
{
    /// <summary>
    /// Link type
    /// </summary>
    public enum LinkType
    {
        /// <summary>
        /// All
        /// </summary>
        All,
        
        /// <summary>
        /// Revit
        /// </summary>
        Revit,
        
        /// <summary>
        /// Cad
        /// </summary>
        Cad
    }
}
