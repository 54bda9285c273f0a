using Expression.Core.Enums;

namespace Expression.Core.Expression
{
    /// <summary>
    /// Provides access to the orientation of the family instance
    /// </summary>
    /// <param name="orientation">The orientation vector to read</param>
    /// <returns>The components of the vector</returns>
    public delegate (double X, double Y, double Z) FamilyInstanceOrientationReader(FamilyInstanceOrientation orientation);
}
