namespace Expression.Core.Functions;

using Enums;

/// <summary>
/// Represents an operator that allows to find the value that the orientation of
/// the target component takes for the given axis.
/// </summary>
internal class TargetUpOrientation : FamilyInstanceOrientationFunctionBase
{
    /// <inheritdoc />
    public override ExpressionFunction ExpressionFunction => ExpressionFunction.TargetUpOrientation;

    /// <inheritdoc />
    protected override FamilyInstanceOrientation Orientation => FamilyInstanceOrientation.Up;

    /// <inheritdoc />
    protected override Expression.FamilyInstanceOrientationReader Reader => Readers.TargetFamilyInstanceOrientation;
}
