namespace norroLio.Enums
{
    /// <summary>
    /// Phase status
    /// </summary>
    public enum PhaseStatus
    {
        /// <summary>
        /// New
        /// </summary>
        New = 0,

        /// <summary>
        /// Existing
        /// </summary>
        Existing = 1,

        /// <summary>
        /// Demolished
        /// </summary>
        Demolished = 2,

        /// <summary>
        /// Temporary
        /// </summary>
        Temporary = 3
    }
}
