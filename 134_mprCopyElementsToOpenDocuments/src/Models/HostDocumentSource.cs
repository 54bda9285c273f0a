using Autodesk.Revit.DB;
using mprCopyElementsToOpenDocuments.Models.Interfaces;

namespace mprCopyElementsToOpenDocuments.Models;

/// <summary>
/// Источник элементов - открытый документ (не связь)
/// </summary>
public class HostDocumentSource : IElementSource
{
    /// <summary>
    /// Initializes a new instance of the <see cref="HostDocumentSource"/> class.
    /// </summary>
    /// <param name="document">Документ</param>
    public HostDocumentSource(Document document)
    {
        Document = document;
        DisplayName = document.Title;
    }

    /// <summary>
    /// Документ
    /// </summary>
    public Document Document { get; }

    /// <inheritdoc />
    public string DisplayName { get; }

    /// <inheritdoc />
    public bool IsLinked => false;

    /// <inheritdoc />
    public bool IsValid => Document.IsValidObject;
}
