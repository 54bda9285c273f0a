namespace mpTableSort.Enums
{
    /// <summary>
    /// Enum value representing table sorting mode
    /// </summary>
    public enum SortMode
    {
        /// <summary>
        /// Sorting column cells in rows by direction
        /// </summary>
        SortColumnsCells,
        
        /// <summary>
        /// Sorting row cells in columns by direction
        /// </summary>
        SortRowsCells,
        
        /// <summary>
        /// Sorting row in the range by value in the specified column
        /// </summary>
        SortRows,
        
        /// <summary>
        /// Sorting column in the range by value in the specified string
        /// </summary>
        SortColumns
    }
}
