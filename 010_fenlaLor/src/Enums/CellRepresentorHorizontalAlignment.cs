namespace fenlaLor.Enums
{
    /// <summary>
    /// Horizontal cell alignment; names and order follow the spreadsheet alignment set, so the
    /// numeric values must stay as they are.
    /// </summary>
    public enum CellRepresentorHorizontalAlignment
    {
        /// <summary>
        /// Center
        /// </summary>
        Center = 0,

        /// <summary>
        /// CenterAcrossSelection
        /// </summary>
        CenterAcrossSelection = 1,

        /// <summary>
        /// Distributed
        /// </summary>
        Distributed = 2,

        /// <summary>
        /// Fill
        /// </summary>
        Fill = 3,

        /// <summary>
        /// General
        /// </summary>
        General = 4,

        /// <summary>
        /// Justify
        /// </summary>
        Justify = 5,

        /// <summary>
        /// Left
        /// </summary>
        Left = 6,

        /// <summary>
        /// Right
        /// </summary>
        Right = 7,
    }
}
