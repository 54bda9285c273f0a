/*
 * Holds one instance each of the bounding-box, solid, floor-search, calculation and curve
 * services, created with the facade and exposed as read-only properties.
 */
namespace lanvaZo.Services.Geometry;

using Autodesk.Revit.DB;
using Wrappers;

public class GeometryFacade : IGeometryFacade
{
    public IBoundingBoxService BoundingBox { get; } = new BoundingBoxService();
    public ISolidGeometryService SolidGeometry { get; } = new SolidGeometryService();
    public IFloorSearchService FloorSearch { get; } = new FloorSearchService();
    public IGeometryCalculationService Calculations { get; } = new GeometryCalculationService();
    public ICurveGeometryService CurveGeometry { get; } = new CurveGeometryService();
}
