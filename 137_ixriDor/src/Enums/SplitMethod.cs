/*
 * Names the five split methods each context and control reports.
 */
namespace ixriDor.Enums;

public enum SplitMethod
{
    ByLevels,
    ByReferencePlanes,
    MaximumLenght,
    ExactLenght,
    Count
}
