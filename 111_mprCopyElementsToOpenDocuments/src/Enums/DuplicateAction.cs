namespace mprCopyElementsToOpenDocuments.Enums;

/// <summary>
/// Types of action to be taken with duplicate object names.
/// </summary>
public enum DuplicateAction
{
    DefaultBehavior,
    Replace,
    Abort,
    Ask
}
