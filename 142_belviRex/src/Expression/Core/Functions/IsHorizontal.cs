namespace Expression.Core.Functions;

using Enums;

/// <summary>
/// Represents a function that indicates if a target element
/// is oriented in a horizontal direction.
/// </summary>
internal class IsHorizontal : AxisOrientationFunctionBase
{
    /// <inheritdoc />
    public override ExpressionFunction ExpressionFunction => ExpressionFunction.IsHorizontal;

    /// <inheritdoc />
    protected override double ReferenceAngle => 0d;
}
