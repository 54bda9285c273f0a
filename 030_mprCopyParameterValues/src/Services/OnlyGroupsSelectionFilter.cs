/*
 * Pick filter that accepts only groups and rejects every reference-level pick.
 */
namespace mprCopyParameterValues.Services;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

internal class OnlyGroupsSelectionFilter : ISelectionFilter
{
    public bool AllowElement(Element elem) => elem is Group;

    public bool AllowReference(Reference reference, XYZ position) => false;
}
