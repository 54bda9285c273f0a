/*
 * Lets the user pick only family instances classified as a known junction kind. AllowReference
 * returns false, so references inside elements cannot be picked.
 */
namespace zenneTec.SelectionFilters;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;
using Enums;
using Utils;

public class JunctionSelectionFilter : ISelectionFilter
{
    public bool AllowElement(Element elem)
    {
        return elem is FamilyInstance instance &&
               FittingUtils.GetJunctionKind(instance) != JunctionKind.Unknown;
    }

    public bool AllowReference(Reference reference, XYZ position)
    {
        return false;
    }
}
