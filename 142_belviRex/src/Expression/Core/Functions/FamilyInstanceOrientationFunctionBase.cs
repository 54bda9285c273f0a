namespace Expression.Core.Functions;

using Enums;
using System;

/// <summary>
/// Represents a base class for all functions that relate to the component hosting orientation.
/// </summary>
internal abstract class FamilyInstanceOrientationFunctionBase : FunctionBase
{
    /// <summary>
    /// The number of fractional digits to which to round the result.
    /// </summary>
    private const int Digits = 9;

    /// <summary>
    /// Gets the orientation to which the current function must be bound.
    /// </summary>
    protected abstract FamilyInstanceOrientation Orientation { get; }

    /// <summary>
    /// Gets the Func that allows reading the orientation of the component to which it belongs.
    /// </summary>
    protected abstract Expression.FamilyInstanceOrientationReader Reader { get; }

    /// <inheritdoc />
    public override string Evaluate(string body, Func<string, bool, string> processor)
    {
        // The axis is parsed before the reader runs, so an invalid argument fails without reading
        // the element.
        var axis = GetAxis(body, processor);
        // The reader returns the orientation vector as an (x, y, z) tuple.
        var (x, y, z) = Reader(Orientation);

        // GetAxis only returns X, Y or Z, so the default branch always means Z.
        var result = axis switch
        {
            Axis.X => x,
            Axis.Y => y,
            _ => z
        };

        // Rounding to 9 digits removes float noise, for example 6.1e-17 becomes 0. Adding 0d turns
        // -0 into +0, so the output never reads as negative zero.
        return FormatDouble(Math.Round(result, Digits) + 0d);
    }

    /// <summary>
    /// Gets the world axis identifier to which the function must be applied from the body of the function call.
    /// </summary>
    /// <param name="body">Function call body.</param>
    /// <param name="processor">The Func to process URI's.</param>
    /// <returns>Resolved world axis.</returns>
    /// <exception cref="Exception">Thrown when an invalid axis is passed as an argument.</exception>
    private Axis GetAxis(string body, Func<string, bool, string> processor)
    {
        // An axis argument is mandatory; an empty body is an error.
        if (string.IsNullOrWhiteSpace(body))
            throw new Exception(Options.LanguageProvider.GetItem("err134"));

        var arguments = SplitArguments(body, ',');
        if (arguments.Count != 1)
            throw new Exception(Options.LanguageProvider.GetItem("err134"));

        // The axis is matched without regard to case, so "X" and "x" are the same.
        var axis = GetArgumentValue(arguments[0], processor).Trim();
        if (axis.Equals("x", StringComparison.OrdinalIgnoreCase)) return Axis.X;
        if (axis.Equals("y", StringComparison.OrdinalIgnoreCase)) return Axis.Y;
        if (axis.Equals("z", StringComparison.OrdinalIgnoreCase)) return Axis.Z;

        throw new Exception(Options.LanguageProvider.GetItem("err134"));
    }

    /// <summary>
    /// Represents the world axes for which the function can calculate the orientation of the component.
    /// </summary>
    private enum Axis
    {
        /// <summary>
        /// The X-axis of the world.
        /// </summary>
        X,

        /// <summary>
        /// The Y-axis of the world.
        /// </summary>
        Y,

        /// <summary>
        /// The Z-axis of the world.
        /// </summary>
        Z
    }
}
