namespace mpTableSort.Utils
{
    /// <summary>
    /// Useful constants
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Indicates the maximum percentage of the number of columns
        /// or rows (for using the default content box) of the current table
        /// </summary>
        public const double MaxBlockPercent = 0.5;
    }
}
