namespace Expression.Core.Expression;

using Enums;

/// <summary>
/// Represents a structure for storing the data of the current expression assignment.
/// </summary>
public class AssignmentData
{
    /// <summary>
    /// Gets or sets the name of the target element parameter to which the assignment is made.
    /// </summary>
    public string TargetElementParameter { get; set; }

    /// <summary>
    /// Gets or sets the write back function to be used.
    /// Is <see langword="null"/> if a direct assignment is made.
    /// </summary>
    public WriteBackFunction? WriteBack { get; set; }

    /// <summary>
    /// Gets or sets the name of the source element parameter.
    /// Used with a direct assignment, otherwise is <see langword="null"/>.
    /// </summary>
    public string SourceElementParameter { get; set; }

    /// <summary>
    /// Gets or sets the <see cref="string"/> to be used as a value separator inside the list.
    /// </summary>
    public string Separator { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets a value indicating whether assignments should be distinct.
    /// </summary>
    public bool Distinct { get; set; }

    /// <summary>
    /// Gets or sets the text to be assigned to the target parameter.
    /// </summary>
    public string AssignmentText { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets a value indicating whether assignments should be sorted alphabetically.
    /// </summary>
    public bool Sort { get; set; }

    /// <summary>
    /// Gets a value indicating whether write back is used to assign the value.
    /// </summary>
    public bool IsWriteBack => WriteBack != null;

    /// <summary>
    /// Gets a value indicating whether a direct assignment is used to assign the value.
    /// </summary>
    public bool IsDirectSourceAssignment => !IsWriteBack && !string.IsNullOrEmpty(SourceElementParameter);

    /// <summary>
    /// Determines if the object is empty.
    /// </summary>
    /// <returns>Returns <see langword="true"/> if the object is empty; otherwise, <see langword="false"/>.</returns>
    public bool IsEmpty() => string.IsNullOrEmpty(TargetElementParameter) && string.IsNullOrEmpty(SourceElementParameter);

    /// <summary>
    /// Gets the final parameter identifier that the current instance will assign.
    /// </summary>
    /// <returns>The final parameter identifier of the current instance of the <see cref="AssignmentData"/> class.</returns>
    public string GetTargetParameterIdentifier()
    {
        // The target name takes priority, and the source name is the fallback.
        if (!string.IsNullOrEmpty(TargetElementParameter))
            return TargetElementParameter;

        // The result is never null: an empty string is returned when neither name is set.
        return !string.IsNullOrEmpty(SourceElementParameter)
            ? SourceElementParameter
            : string.Empty;
    }
}
