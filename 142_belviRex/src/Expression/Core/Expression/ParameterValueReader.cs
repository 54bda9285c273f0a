namespace Expression.Core.Expression
{
    /// <summary>
    /// Provides access to the value of a parameter of an element (or of the project, or a global one)
    /// </summary>
    /// <param name="parameterIdentifier">The identifier of parameter</param>
    /// <param name="asValueString">Read the value as the string shown to the user (with units)</param>
    public delegate string ParameterValueReader(string parameterIdentifier, bool asValueString);
}
