/*
 * Groups the five geometry service contracts behind one object, exposed as properties.
 */
namespace lanvaZo.Services.Geometry;

public interface IGeometryFacade
{
    IBoundingBoxService BoundingBox { get; }
    ISolidGeometryService SolidGeometry { get; }
    IFloorSearchService FloorSearch { get; }
    IGeometryCalculationService Calculations { get; }
    ICurveGeometryService CurveGeometry { get; }
}
