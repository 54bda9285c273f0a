namespace Expression.Core.Functions;

using Enums;

/// <summary>
/// Represents an operator that allows to find the value that the orientation of the hand
/// of the source component takes for the given axis.
/// </summary>
internal class SourceHandOrientation : FamilyInstanceOrientationFunctionBase
{
    /// <inheritdoc />
    public override ExpressionFunction ExpressionFunction => ExpressionFunction.SourceHandOrientation;

    /// <inheritdoc />
    protected override FamilyInstanceOrientation Orientation => FamilyInstanceOrientation.Hand;

    /// <inheritdoc />
    protected override Expression.FamilyInstanceOrientationReader Reader => Readers.SourceFamilyInstanceOrientation;
}
