using System.Collections.Generic;
using Autodesk.Revit.DB;
using RenbeRia.Utils;
using dorsaNix.Models;
using RenbeRia;
using Line = Autodesk.Revit.DB.Line;

namespace dorsaNix.Utils
{
    /// <summary>
    /// Geometry utilities for current plugin
    /// </summary>
    public static class FlatGeometryUtils
    {
        /// <summary>
        /// Gets help lines for curve
        /// </summary>
        /// <param name="roomSeparator">Room separator</param>
        /// <returns>Line enumerable</returns>
        public static IEnumerable<Line> GetHelpLines(RoomSeparatorWrapper roomSeparator)
        {
            var curve = roomSeparator.GetCurve();
            // Crossing the separator direction with the view direction gives the in-view normal of
            // the separator, taken from its chord rather than its tangent.
            var zDirection = Line.CreateBound(curve.GetEndPoint(0), curve.GetEndPoint(1)).Direction
                .CrossProduct(RevitInterop.ActiveGraphicalView.ViewDirection).Normalize();
            // Help lines are sampled at 20%, 50% and 80% of the curve, never at its ends.
            var pointingRates = new[] { .2, .5, .8 };
            foreach (var pointingRate in pointingRates)
            {
                // With normalized parameters, 0 to 1 spans the whole curve whatever its raw
                // parameter range is.
                var pt = curve.Evaluate(pointingRate, true);
                // Each help line is flattened to Z = 0 and is 100 mm long, 50 mm to each side of
                // the separator.
                pt = new XYZ(pt.X, pt.Y, 0);
                yield return Line.CreateBound(
                    pt - 50.MmToFt() * zDirection,
                    pt + 50.MmToFt() * zDirection);
            }
        }
        
        /// <summary>
        /// Проверка пересечения помещения с отрезком
        /// </summary>
        /// <param name="room">Room</param>
        /// <param name="curve">Curve</param>
        /// <param name="checkByClosedShell">Need check by closed shell</param>
        /// <returns>True - Пересекает, False - нет</returns>
        public static bool IsIntersectCurve(RoomWrapper room, Curve curve, bool checkByClosedShell = false)
        {
            // Order of checks: the closed shell only when requested, otherwise the zero-plane
            // solid, then the zero-plane boundary curves.
            if (checkByClosedShell)
                return curve.IsIntersectSolid(room.ClosedShellSolid);

            if (room.HelpZeroPlaneSolid is not null)
                return curve.IsIntersectSolid(room.HelpZeroPlaneSolid);

            if (room.HelpZeroPlaneBoundaryCurves is not null)
            {
                foreach (var roomLine in room.HelpZeroPlaneBoundaryCurves)
                {
                    if (roomLine.IsIntersectCurve(curve))
                        return true;
                }
            }

            // A room with neither zero-plane solid nor boundary curves never counts as
            // intersecting.
            return false;
        }

        /// <summary>
        /// Проверка пересечения помещения с окном (по вспомогательному отрезку)
        /// </summary>
        /// <param name="room">Помещение</param>
        /// <param name="opening">Окно</param>
        /// <returns>True - пересекает, False - нет</returns>
        public static bool IsIntersect(RoomWrapper room, OpeningWrapper opening)
        {
            // One help line hitting the room's closed shell is enough.
            foreach (var line in opening.HelpLines)
            {
                if (line.IsIntersectSolid(room.ClosedShellSolid))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Gets intersected lines for room
        /// </summary>
        /// <param name="room">Room</param>
        /// <param name="lines">Lines collection</param>
        /// <returns>Enumerable of lines (can be empty)</returns>
        public static IEnumerable<Line> GetIntersectedLines(RoomWrapper room, List<Line> lines)
        {
            foreach (var line in lines)
            {
                if (IsIntersectCurve(room, line))
                    yield return line;
            }
        }

        /// <summary>
        /// Проверка на пересечение с любой линией из переданных
        /// </summary>
        /// <param name="room">Помещение</param>
        /// <param name="lines">Линии</param>
        /// <returns>True - пересекает одну из линий, False - нет</returns>
        public static bool IsIntersectAnyLine(RoomWrapper room, IEnumerable<Line> lines)
        {
            foreach (var line in lines)
            {
                if (IsIntersectCurve(room, line))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Gets geometry generating element ids for host
        /// </summary>
        /// <param name="hostObject">Host object</param>
        /// <param name="transform">Transform value</param>
        /// <returns>Enumerable of element ids</returns>
        public static IEnumerable<ElementId> GetGeometryGeneratingElementIds(HostObject hostObject, Transform transform)
        {
            // The HashSet removes ids shared by several faces. The host's own id is skipped below,
            // so only other elements are returned.
            var result = new HashSet<ElementId>();
            var hostId = hostObject.Id;
            // Faces are read from the element's own geometry, not from a transformed copy: only
            // model faces give their generating elements, and the ids do not depend on the transform.
            var geometry = hostObject.get_Geometry(Constants.GetOptions(false, false));
            if (geometry is not null)
            {
                foreach (var geometryObject in geometry)
                {
                    if (geometryObject is not Solid solid)
                        continue;
                    foreach (Face face in solid.Faces)
                    {
                        // One face failing is swallowed so the remaining faces are still examined.
                        try
                        {
                            foreach (var generatingElementId in hostObject.GetGeneratingElementIds(face))
                            {
                                if (hostId == generatingElementId)
                                    continue;
                                result.Add(generatingElementId);
                            }
                        }
                        catch
                        {
                            // не для всех граней может возвращать значение
                            // Для перекрытий ошибка "Element does not present in the model"
                        }
                    }
                }
            }

            return result;
        }
    }
}
