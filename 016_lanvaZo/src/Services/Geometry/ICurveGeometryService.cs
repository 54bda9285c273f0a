/*
 * Contract splitting a curve into lines, using the given sector count.
 */
namespace lanvaZo.Services.Geometry;

using Autodesk.Revit.DB;

public interface ICurveGeometryService
{
    IEnumerable<Line> GetLines(Curve curve, int sectorCount);
}
