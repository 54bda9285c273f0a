namespace Expression.Core.Expression
{
    /// <summary>
    /// Provides access to the active document title
    /// </summary>
    public delegate string DocumentTitleReader();
}
