namespace Expression.Core.Expression
{
    /// <summary>
    /// Provides access to the bottom/top Z value for the element
    /// </summary>
    /// <param name="top">Need top value</param>
    public delegate double ElementZ(bool top);
}
