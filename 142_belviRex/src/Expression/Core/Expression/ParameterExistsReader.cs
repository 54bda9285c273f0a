namespace Expression.Core.Expression
{
    /// <summary>
    /// Tells whether the parameter exists
    /// </summary>
    /// <param name="parameterIdentifier">The identifier of parameter</param>
    /// <returns>"TRUE_VALUE" or "FALSE_VALUE"</returns>
    public delegate string ParameterExistsReader(string parameterIdentifier);
}
