namespace mprSplitRebar.Enums
{
    /// <summary>
    /// Bend direction
    /// </summary>
    public enum BendDirection
    {
        /// <summary>
        /// Up
        /// </summary>
        Up,
        
        /// <summary>
        /// Down
        /// </summary>
        Down
    }
}
