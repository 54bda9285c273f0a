using Autodesk.Revit.DB;
using mprCopyElementsToOpenDocuments.Models.Interfaces;

namespace mprCopyElementsToOpenDocuments.Models;

/// <summary>
/// Источник элементов - документ связи, загруженный в открытые документы
/// </summary>
public class LinkDocumentSource : IElementSource
{
    /// <summary>
    /// Initializes a new instance of the <see cref="LinkDocumentSource"/> class.
    /// </summary>
    /// <param name="linkDocument">Документ связи</param>
    public LinkDocumentSource(Document linkDocument)
    {
        LinkDocument = linkDocument;
        DisplayName = linkDocument.Title;
    }

    /// <summary>
    /// Документ связи
    /// </summary>
    public Document LinkDocument { get; }

    /// <inheritdoc />
    public string DisplayName { get; }

    /// <inheritdoc />
    public bool IsLinked => true;

    /// <inheritdoc />
    public bool IsValid => LinkDocument.IsValidObject;
}
