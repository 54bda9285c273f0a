namespace Expression.Core.Expression
{
    /// <summary>
    /// Tells whether the parameter has a value
    /// </summary>
    /// <param name="parameterIdentifier">The identifier of parameter</param>
    /// <returns>"TRUE_VALUE" or "FALSE_VALUE"</returns>
    public delegate string ParameterHasValueReader(string parameterIdentifier);
}
