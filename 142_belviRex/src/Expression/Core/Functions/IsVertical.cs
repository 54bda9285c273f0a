namespace Expression.Core.Functions;

using Enums;

/// <summary>
/// Represents a function that indicates if a target element
/// is oriented in a vertical direction.
/// </summary>
internal class IsVertical : AxisOrientationFunctionBase
{
    /// <inheritdoc />
    public override ExpressionFunction ExpressionFunction => ExpressionFunction.IsVertical;

    /// <inheritdoc />
    protected override double ReferenceAngle => 90d;
}
