namespace obmeRio.Enums
{
    /// <summary>
    /// Link positioning type
    /// </summary>
    public enum LinkPositioningType
    {
        /// <summary>
        /// Shared coordinates
        /// </summary>
        SharedCoordinates, 
        
        /// <summary>
        /// Origin to origin
        /// </summary>
        OriginToOrigin, 
        
        /// <summary>
        /// Center to center
        /// </summary>
        CenterToCenter,
        
        /// <summary>
        /// Project base point
        /// </summary>
        ProjectBasePoint
    }
}
