/*
 * Contract for the height spanned by points, and a view direction from a line and point.
 */
namespace lanvaZo.Services.Geometry;

using Autodesk.Revit.DB;
using ModPlusAPI.Services;
using lanvaZo.Wrappers;

public interface IGeometryCalculationService
{
    double GetHeightBetweenPoints(List<XYZ> points);
    XYZ GetViewDirection(Line line, XYZ locationPoint, ResultService resultService);
}
