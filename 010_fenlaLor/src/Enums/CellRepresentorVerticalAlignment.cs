namespace fenlaLor.Enums
{
    /// <summary>
    /// Vertical cell alignment, kept in the same order as the spreadsheet alignment set.
    /// </summary>
    public enum CellRepresentorVerticalAlignment
    {
        /// <summary>
        /// Top
        /// </summary>
        Top = 0,

        /// <summary>
        /// Center
        /// </summary>
        Center = 1,

        /// <summary>
        /// Bottom
        /// </summary>
        Bottom = 2,

        /// <summary>
        /// Distributed
        /// </summary>
        Distributed = 3,

        /// <summary>
        /// Justify
        /// </summary>
        Justify = 4,
    }
}
