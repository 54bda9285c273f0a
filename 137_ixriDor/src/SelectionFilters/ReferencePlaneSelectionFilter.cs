/*
 * A selection filter that accepts only reference planes, picked as whole elements.
 */
namespace ixriDor.SelectionFilters;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

/// <summary>
/// Allows reference planes.
/// </summary>
public class ReferencePlaneSelectionFilter : ISelectionFilter
{
    /// <inheritdoc />
    public bool AllowElement(Element elem)
    {
        return elem is ReferencePlane;
    }

    /// <inheritdoc />
    public bool AllowReference(Reference reference, XYZ position)
    {
        // Returning false refuses every sub-element reference, so picking by face or edge finds
        // nothing.
        return false;
    }
}
