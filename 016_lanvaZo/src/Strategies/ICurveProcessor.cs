/*
 * Strategy contract: CanProcess tells whether ProcessCurve, which splits curves into lines,
 * accepts a curve.
 */
namespace lanvaZo.Strategies;

using Autodesk.Revit.DB;

public interface ICurveProcessor
{
    bool CanProcess(Curve curve);
    IEnumerable<Line> ProcessCurve(Curve curve, int sectorCount);
}
