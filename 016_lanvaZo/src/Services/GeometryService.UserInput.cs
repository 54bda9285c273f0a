namespace lanvaZo.Services;

using Autodesk.Revit.DB;
using Models;
using RenbeRia.Utils;
using ModPlusAPI;
using ModPlusAPI.Services;
using System.Collections.Generic;
using Wrappers;

public partial class GeometryService
{
    public XYZ? GetOffsetPoint(WallWrapper wallWrapper)
    {
        return _userInputService.GetOffsetPoint(wallWrapper);
    }

    /// <summary>
    ///     Gets offset point of sweep from room by direction for improved user experience
    /// </summary>
    /// <param name="line">Section line</param>
    /// <param name="roomWrapper">Selected room wrapper</param>
    public XYZ GetOffsetPoint(Line line, RoomWrapper roomWrapper)
    {
        return _userInputService.GetOffsetPoint(line, roomWrapper);
    }

    /// <summary>
    /// The curve is rebuilt from the bottom points of the wall solid and oriented by which side the
    /// location point lies on.
    /// </summary>
    public Curve GetWallCurveFromSolidPoints(WallWrapper wallWrapper, XYZ locationPoint)
    {
        return _geometryFacade.SolidGeometry.GetWallCurveFromSolidPoints(wallWrapper, locationPoint);
    }

    public List<Face> GetVerticalFaces(Solid solid)
    {
        return _geometryFacade.SolidGeometry.GetVerticalFaces(solid);
    }

    /// <summary>
    /// Only planar faces give a curve; any other face returns null.
    /// </summary>
    public Curve? GetCurveAtLevel(Face face, double z)
    {
        return _geometryFacade.SolidGeometry.GetCurveAtLevel(face, z);
    }
}
