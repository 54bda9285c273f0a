namespace mpTableSort.Enums
{
    /// <summary>
    /// Enum value representing whether to sort along with styles
    /// </summary>
    public enum SortStyle
    {
        /// <summary>
        /// Sorting without cell styles
        /// </summary>
        None,
    
        /// <summary>
        /// Sorting with cell styles
        /// </summary>
        WithStyles
    }
}
