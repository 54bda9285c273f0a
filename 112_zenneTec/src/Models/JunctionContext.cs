/*
 * State read from a junction before its fitting is deleted, which the replacement service later
 * uses to place the new fitting, restore curve ends and reconnect neighbours.
 */
namespace zenneTec.Models;

using Autodesk.Revit.DB;

public abstract class JunctionContext
{
    public ElementId FittingId { get; set; }

    public MepCurveWrapper BranchCurve { get; set; }

    public CurveEndSnapshot BranchFarEnd { get; set; }

    public XYZ TapPoint { get; set; }

    public XYZ BranchJunctionPoint { get; set; }

    public double BranchAngle { get; set; }

    public ElementId MainCurveTypeId { get; set; }

    public string SystemName { get; set; }

    public CurveEndSnapshot MainFarStart { get; set; }

    public CurveEndSnapshot MainFarEnd { get; set; }
}
