namespace Expression.Core.Functions;

using System;

/// <summary>
/// Represents a base class for all functions that relate to axis orientation.
/// </summary>
internal abstract class AxisOrientationFunctionBase : FunctionBase
{
    /// <summary>
    /// The default tolerance in degrees.
    /// </summary>
    private const double DefaultToleranceInDegrees = 0.1;

    /// <summary>
    /// Gets the reference value angle.
    /// </summary>
    protected abstract double ReferenceAngle { get; }

    /// <inheritdoc />
    /// <exception cref="Exception">Thrown when the tolerance argument is invalid.</exception>
    public override string Evaluate(string body, Func<string, bool, string> processor)
    {
        // The tolerance is resolved before the element angle is read, so a bad argument fails
        // without touching the element.
        var tolerance = GetTolerance(body, processor);

        /*
         * The angle of the target element axis in degrees.
         */
        var angleBetweenVectors = Readers.TargetElementAxisAngle();

        /*
         * Apply tolerance when comparing the reference axis to the calculated value.
         * The calculated value can have several digits after the decimal point even if
         * the element is placed exactly at the reference angle.
         */
        return Math.Abs(angleBetweenVectors - ReferenceAngle) <= tolerance
            ? "TRUE_VALUE"
            : "FALSE_VALUE";
    }

    /// <summary>
    /// Determines the tolerance to apply when comparing the reference axis to the calculated value.
    /// </summary>
    /// <param name="body">Function call body.</param>
    /// <param name="processor">The Func to process URI's.</param>
    /// <returns>The value of the tolerance to apply in degrees.</returns>
    private double GetTolerance(string body, Func<string, bool, string> processor)
    {
        // An empty call such as IsVertical() uses the 0.1 degree default.
        if (string.IsNullOrWhiteSpace(body))
            return DefaultToleranceInDegrees;

        var arguments = SplitArguments(body, ',');
        // Only one argument is allowed; no argument at all is handled above.
        if (arguments.Count != 1)
            throw new Exception(Options.LanguageProvider.GetItem("err109"));

        var tolerance = ExtractDouble(GetArgumentValue(arguments[0], processor));

        // The tolerance must lie between 0 and 90 degrees inclusive.
        if (tolerance < 0d || tolerance > 90d)
            throw new Exception(Options.LanguageProvider.GetItem("err109"));

        return tolerance;
    }
}
