/*
 * Contract for an offset point for a wall, or for a line in a room; may return null.
 */
namespace lanvaZo.Services;

using Autodesk.Revit.DB;
using lanvaZo.Wrappers;

public interface IUserInputService
{
    XYZ? GetOffsetPoint(WallWrapper wallWrapper);

    XYZ? GetOffsetPoint(Line line, RoomWrapper roomWrapper);
}
