namespace mprSplitRebar.Enums
{
    /// <summary>
    /// Rods offset
    /// </summary>
    public enum RodsOffset
    {
        /// <summary>
        /// By normal
        /// </summary>
        ByNormal,
        
        /// <summary>
        /// Perpendicular to normal
        /// </summary>
        PerpendicularToNormal
    }
}
