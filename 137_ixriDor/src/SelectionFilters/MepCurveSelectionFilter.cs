namespace ixriDor.SelectionFilters;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI.Selection;

/// <summary>
/// Allows straight MEP runs: pipes, ducts, cable trays, conduits; not flexible runs, insulation or lining.
/// </summary>
public class MepCurveSelectionFilter : ISelectionFilter
{
    /// <inheritdoc />
    public bool AllowElement(Element elem)
    {
        return elem is MEPCurve and not (FlexDuct or FlexPipe or InsulationLiningBase);
    }

    /// <inheritdoc />
    public bool AllowReference(Reference reference, XYZ position)
    {
        return false;
    }
}
