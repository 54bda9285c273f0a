namespace Expression.Core.Functions;

using Enums;

/// <summary>
/// Represents an operator that allows to find the value that the orientation of the facing
/// of the source component takes for the given axis.
/// </summary>
internal class SourceFacingOrientation : FamilyInstanceOrientationFunctionBase
{
    /// <inheritdoc />
    public override ExpressionFunction ExpressionFunction => ExpressionFunction.SourceFacingOrientation;

    /// <inheritdoc />
    protected override FamilyInstanceOrientation Orientation => FamilyInstanceOrientation.Facing;

    /// <inheritdoc />
    protected override Expression.FamilyInstanceOrientationReader Reader => Readers.SourceFamilyInstanceOrientation;
}
