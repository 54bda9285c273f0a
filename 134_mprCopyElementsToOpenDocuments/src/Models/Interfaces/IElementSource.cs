namespace mprCopyElementsToOpenDocuments.Models.Interfaces;

/// <summary>
/// An element source document interface
/// </summary>
public interface IElementSource
{
    /// <summary>
    /// Get document name
    /// </summary>
    string DisplayName { get; }
    
    /// <summary>
    /// Is the document a linked file
    /// </summary>
    bool IsLinked { get; }

    /// <summary>
    /// Indicates whether the object is valid for copying
    /// </summary>
    bool IsValid { get; }
}
