namespace Expression.Core.Functions;

using Enums;

/// <summary>
/// Represents an operator that allows to find the value that the orientation of the source
/// component takes for the given axis.
/// </summary>
internal class SourceUpOrientation : FamilyInstanceOrientationFunctionBase
{
    /// <inheritdoc />
    public override ExpressionFunction ExpressionFunction => ExpressionFunction.SourceUpOrientation;

    /// <inheritdoc />
    protected override FamilyInstanceOrientation Orientation => FamilyInstanceOrientation.Up;

    /// <inheritdoc />
    protected override Expression.FamilyInstanceOrientationReader Reader => Readers.SourceFamilyInstanceOrientation;
}
