namespace Expression.Core.Functions;

using Enums;

/// <summary>
/// Represents an operator that allows to find the value that the orientation of the hand
/// of the target component takes for the given axis.
/// </summary>
internal class TargetHandOrientation : FamilyInstanceOrientationFunctionBase
{
    /// <inheritdoc />
    public override ExpressionFunction ExpressionFunction => ExpressionFunction.TargetHandOrientation;

    /// <inheritdoc />
    protected override FamilyInstanceOrientation Orientation => FamilyInstanceOrientation.Hand;

    /// <inheritdoc />
    protected override Expression.FamilyInstanceOrientationReader Reader => Readers.TargetFamilyInstanceOrientation;
}
