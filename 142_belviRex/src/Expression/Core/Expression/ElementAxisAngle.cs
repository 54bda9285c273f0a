namespace Expression.Core.Expression
{
    /// <summary>
    /// Provides access to the orientation for the element
    /// </summary>
    /// <returns>Value is radians</returns>
    public delegate double ElementAxisAngle();
}
