/*
 * Pick filter that accepts only family instances and rejects every reference-level pick.
 */
namespace mprCopyParameterValues.Services;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

public class OnlyFamiliesSelectionFilter : ISelectionFilter
{
    public bool AllowElement(Element elem) => elem is FamilyInstance;

    public bool AllowReference(Reference reference, XYZ position) => false;
}
