namespace mpTableSort.Enums
{
    /// <summary>
    /// Enum value representing table sorting direction
    /// </summary>
    public enum SortDirection
    {
        /// <summary>
        /// Ascending (From A-Z, Z-A)
        /// </summary>
        Ascending,
        
        /// <summary>
        /// Descending (From Z-A, A-Z)
        /// </summary>
        Descending
    }
}
