namespace mprNumbering;

using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

/// <inheritdoc />
public class ElementIdsSelectionFilter : ISelectionFilter
{
    /// <summary>
    /// A hash set gives constant-time lookups on every hover during picking.
    /// </summary>
    private readonly HashSet<ElementId> _allowedIds;
    
    /// <summary>
    /// Initializes a new instance of the <see cref="ElementIdsSelectionFilter"/> class.
    /// </summary>
    /// <param name="allowedIds">Collection of allowed element ids</param>
    public ElementIdsSelectionFilter(IEnumerable<ElementId> allowedIds)
    {
        // Duplicate ids collapse here; a null collection throws.
        _allowedIds = new HashSet<ElementId>(allowedIds);
    }

    /// <inheritdoc />
    public bool AllowElement(Element elem)
    {
        // Only elements whose id was passed in may be picked.
        return elem is not null && _allowedIds.Contains(elem.Id);
    }

    /// <inheritdoc />
    public bool AllowReference(Reference reference, XYZ position)
    {
        return false;
    }
}
