namespace Expression.Core.Functions;

using Enums;

/// <summary>
/// Represents an operator that allows to find the value that the orientation of the facing
/// of the target component takes for the given axis.
/// </summary>
internal class TargetFacingOrientation : FamilyInstanceOrientationFunctionBase
{
    /// <inheritdoc />
    public override ExpressionFunction ExpressionFunction => ExpressionFunction.TargetFacingOrientation;

    /// <inheritdoc />
    protected override FamilyInstanceOrientation Orientation => FamilyInstanceOrientation.Facing;

    /// <inheritdoc />
    protected override Expression.FamilyInstanceOrientationReader Reader => Readers.TargetFamilyInstanceOrientation;
}
