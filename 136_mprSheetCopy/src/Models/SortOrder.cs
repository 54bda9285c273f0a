namespace mprSheetCopy.Models
{
    /// <summary>
    /// Sort order
    /// </summary>
    public enum SortOrder
    {
        /// <summary>
        /// Smallest value first; Descending reverses.
        /// </summary>
        Ascending,
        Descending
    }
}
