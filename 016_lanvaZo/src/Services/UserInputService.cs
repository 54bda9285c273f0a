/*
 * Gets section placement points, either from a point the user picks in the UI document given at
 * construction or by testing room geometry.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using lanvaZo.Models;
using RenbeRia.Utils;
using ModPlusAPI;
using lanvaZo.Wrappers;

namespace lanvaZo.Services;

public class UserInputService : IUserInputService
{
    private readonly UIDocument _uiDocument;

    public UserInputService(UIDocument uiDocument)
    {
        _uiDocument = uiDocument;
    }

    public XYZ GetOffsetPoint(WallWrapper wallWrapper)
    {
        XYZ locPoint = wallWrapper.LocationCurve.GetEndPoint(0);
        Plane p = Plane.CreateByNormalAndOrigin(XYZ.BasisZ, locPoint);
        // The picked point is projected onto a horizontal plane through the wall curve's start, so
        // it keeps its X and Y and takes that start's Z.
        XYZ pickPoint = _uiDocument.Selection.PickPoint(Language.GetItem("m2"));
        return p.ProjectOnto(pickPoint);
    }

    public XYZ GetOffsetPoint(Line line, RoomWrapper roomWrapper)
    {
        XYZ center = line.GetCenterPoint();
        XYZ offsetPtFlip = center - (line.Direction.CrossProduct(XYZ.BasisZ) * 10.MmToFt());
        XYZ offsetPt = center + (line.Direction.CrossProduct(XYZ.BasisZ) * 10.MmToFt());

        Line testLine = Line.CreateBound(
            offsetPtFlip - (XYZ.BasisZ * 1000),
            offsetPtFlip + (XYZ.BasisZ * 1000));

        Solid roomSolid = roomWrapper.ElementSolid;
        // Two points 10 mm to each side of the line's middle are candidates. The flipped one is
        // returned when GetInsideLine finds a result for a tall vertical line through it and the
        // room solid; otherwise the other point is returned.
        return roomSolid?.GetInsideLine(testLine) != null ? offsetPtFlip : offsetPt;
    }
}
