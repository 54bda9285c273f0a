namespace Expression.Core.Expression
{
    /// <summary>
    /// Tells whether the family instance is mirrored
    /// </summary>
    /// <returns>"TRUE_VALUE" or "FALSE_VALUE"</returns>
    public delegate string FamilyInstanceMirrored();
}
