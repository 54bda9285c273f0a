/*
 * Passes section-geometry requests to a geometry facade and a user-input service, both built in
 * the constructor from the UI document. Each method hands its arguments on unchanged and returns
 * what one of these services gives back.
 */
namespace lanvaZo.Services;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Geometry;
using Models;
using RenbeRia.Utils;
using ModPlusAPI;
using ModPlusAPI.Services;
using System.Collections.Generic;
using Wrappers;

/// <summary>
///     Geometric section generation operations
/// </summary>
public partial class GeometryService
{
    private readonly IGeometryFacade _geometryFacade;
    private readonly IUserInputService _userInputService;

    public GeometryService(UIDocument uiDocument)
    {
        _geometryFacade = new GeometryFacade();
        _userInputService = new UserInputService(uiDocument);
    }

    public Outline GetOutLine(
        Wrapper element,
        double extraSize,
        RevitLinkInstance? revitLinkInstance = null)
    {
        // When a link instance is given, the outline is expressed in that link's coordinates.
        return _geometryFacade.BoundingBox.GetOutLine(element, extraSize, revitLinkInstance);
    }

    /// <summary>
    ///     Gets all edges of solid curve
    /// </summary>
    /// <param name="solid">Geometric solid</param>
    /// <returns>Lines of solid</returns>
    public IList<Line> GetLinesFromSolid(Solid solid)
    {
        return _geometryFacade.SolidGeometry.GetLinesFromSolid(solid);
    }

    public Face GetClosedWallFaceByPoint(XYZ locationPoint, WallWrapper wall)
    {
        return _geometryFacade.SolidGeometry.GetClosedWallFaceByPoint(locationPoint, wall);
    }

    public FloorWrapper? FindClosedFloor(
        List<FloorWrapper> floors,
        Line line,
        bool upDirection)
    {
        // When upDirection is true, the search starts at the line's highest point and goes up.
        // When false, it starts at the lowest point and goes down. The result is null when no
        // floor is hit.
        return _geometryFacade.FloorSearch.FindClosedFloor(floors, line, upDirection);
    }

    /// <summary>
    ///     Найти значение высоты, как разность между минимальным и максимальным Z
    /// </summary>
    public double GetHeightBetweenPoints(List<XYZ> points)
    {
        return _geometryFacade.Calculations.GetHeightBetweenPoints(points);
    }

    /// <summary>
    ///     Можно использовать только для секущих плоскостей
    /// </summary>
    public XYZ GetViewDirection(Line line, XYZ locationPoint, ResultService resultService)
    {
        // When the point lies on the line's vertical plane, a fatal item is added to resultService
        // and XYZ.Zero is returned.
        return _geometryFacade.Calculations.GetViewDirection(line, locationPoint, resultService);
    }

    public IEnumerable<Line> GetLines(Curve curve, int sectorCount)
    {
        return _geometryFacade.CurveGeometry.GetLines(curve, sectorCount);
    }
}
