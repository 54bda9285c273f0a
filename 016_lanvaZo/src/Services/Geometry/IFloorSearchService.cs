/*
 * Contract choosing a floor from a list along a line, searching upward or downward; may return
 * null.
 */
namespace lanvaZo.Services.Geometry;

using Autodesk.Revit.DB;
using lanvaZo.Wrappers;

public interface IFloorSearchService
{
    /// <summary>
    /// Поиск ближайшего перекрытия
    /// </summary>
    FloorWrapper? FindClosedFloor(List<FloorWrapper> floors, Line line, bool upDirection);
}
