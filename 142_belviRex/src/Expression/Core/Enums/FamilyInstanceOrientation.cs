namespace Expression.Core.Enums
{
    /// <summary>
    /// Family instance orientation vectors
    /// </summary>
    public enum FamilyInstanceOrientation
    {
        /// <summary>
        /// HandOrientation
        /// </summary>
        Hand,
        
        /// <summary>
        /// FacingOrientation
        /// </summary>
        Facing,
        
        /// <summary>
        /// Orientation of a family instance defined as the cross product of <see cref="Hand"/> and <see cref="Facing"/>
        /// </summary>
        Up
    }
}
