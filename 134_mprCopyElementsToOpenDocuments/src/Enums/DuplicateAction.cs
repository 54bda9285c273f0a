namespace mprCopyElementsToOpenDocuments.Enums;

/// <summary>
/// Определяет поведение API в случае дублирования имен идентификации (типов)
/// </summary>
public enum DuplicateAction
{
    /// <summary>
    /// Default RevitAPI behavior
    /// </summary>
    DefaultBehavior,

    /// <summary>
    /// Replace when copying
    /// </summary>
    Replace,
    
    /// <summary>
    /// Abort when copying
    /// </summary>
    Abort,
    
    /// <summary>
    /// Ask user
    /// </summary>
    Ask
}
