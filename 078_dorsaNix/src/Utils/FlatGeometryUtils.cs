namespace dorsaNix.Utils
{
    using System.Collections.Generic;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using RenbeRia;
    using RenbeRia.Utils;
    using Models;

    /// <summary>
    /// Методы для работы с геометрией квартиры
    /// </summary>
    public static class FlatGeometryUtils
    {
        /// <summary>
        /// Получить вспомогательные линии для линии квартиры
        /// </summary>
        /// <param name="roomSeparator"></param>
        public static IEnumerable<Line> GetHelpLines(RoomSeparatorWrapper roomSeparator)
        {
            var separatorCurve = roomSeparator.GetCurve();
            // Direction comes from the chord between the end points, so for an arc it is the chord
            // direction, not the tangent. Crossing it with the active view direction gives the
            // perpendicular within the view plane.
            var direction = Line.CreateBound(separatorCurve.GetEndPoint(0), separatorCurve.GetEndPoint(1))
                .Direction.CrossProduct(RevitInterop.ActiveGraphicalView.ViewDirection).Normalize();
            foreach (var parameter in new[] { 0.2, 0.5, 0.8 })
            {
                // Normalized parameters 0.2, 0.5 and 0.8 place the probes at 20%, 50% and 80%
                // along the separator, away from its ends.
                var point = separatorCurve.Evaluate(parameter, true);
                // Z is set to zero so the probes lie on the zero plane whatever the separator's
                // elevation.
                point = new XYZ(point.X, point.Y, 0);
                // Each probe is a 100 mm segment centred on the separator, reaching 50 mm to
                // either side along the perpendicular.
                yield return Line.CreateBound(point - 50.MmToFt() * direction, point + 50.MmToFt() * direction);
            }
        }

        /// <summary>
        /// Пересекается ли кривая с квартирой?
        /// </summary>
        /// <param name="room">Класс, оборачивающий квартиру</param>
        /// <param name="curve">Кривая</param>
        /// <param name="checkByClosedShell">Искать пересечение по закрытой оболочке</param>
        /// <returns></returns>
        public static bool IsIntersectCurve(RoomWrapper room, Curve curve, bool checkByClosedShell = false)
        {
            if (checkByClosedShell)
            {
                return GeometryUtils.IsIntersectSolid(curve, room.ClosedShellSolid);
            }

            // Fallback order is the zero-plane solid, then its boundary curves. A room with
            // neither counts as not intersected.
            if (room.HelpZeroPlaneSolid is { } zeroSolid)
            {
                return GeometryUtils.IsIntersectSolid(curve, zeroSolid);
            }

            if (room.HelpZeroPlaneBoundaryCurves is { } curves)
            {
                foreach (var c in curves)
                {
                    if (GeometryUtils.IsIntersectCurve(c, curve))
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Пересекается ли проем квартиры?
        /// </summary>
        /// <param name="room"></param>
        /// <param name="opening"></param>
        /// <returns></returns>
        public static bool IsIntersect(this RoomWrapper room, OpeningWrapper opening)
        {
            // One help line hitting the closed shell is enough. An opening without help lines
            // never intersects.
            foreach (var line in opening.HelpLines)
            {
                if (GeometryUtils.IsIntersectSolid(line, room.ClosedShellSolid))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Получить список пересекаемых линий
        /// </summary>
        /// <param name="room">Помещение</param>
        /// <param name="lines">Линии для проверки пересечения</param>
        /// <returns></returns>
        public static IEnumerable<Line> GetIntersectedLines(RoomWrapper room, List<Line> lines)
        {
            foreach (var line in lines)
            {
                // Uses the default zero-plane check, not the closed shell. Results are produced
                // lazily as the caller enumerates.
                if (IsIntersectCurve(room, line))
                    yield return line;
            }
        }

        /// <summary>
        /// Список линий содержит линию пересекающую помещение
        /// </summary>
        /// <param name="room">Помещение</param>
        /// <param name="lines">Линии для проверки пересечения</param>
        /// <returns></returns>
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
        /// Получить ID элементов, которые ограничивают габарит(ML,DL,OST_SWallRectOpening и т.п.)
        /// </summary>
        /// <param name="hostObject"></param>
        /// <param name="transform"></param>
        /// <returns></returns>
        public static IEnumerable<ElementId> GetGeometryGeneratingElementIds(HostObject hostObject, Transform transform)
        {
            // The set drops ids repeated across several faces.
            var result = new HashSet<ElementId>();
            var thisId = hostObject.Id;
            // Faces are read from the element's own geometry, not from a transformed copy: only
            // model faces give their generating elements, and the ids do not depend on the transform.
            var geometryElement = hostObject.get_Geometry(Constants.GetOptions(false, false));

            if (geometryElement != null)
            {
                foreach (var geometryObject in geometryElement)
                {
                    if (geometryObject is not Solid s)
                        continue;

                    foreach (Face face in s.Faces)
                    {
                        // A face whose generating ids cannot be read is skipped, and the remaining
                        // faces are still checked.
                        try
                        {
                            foreach (var elementId in hostObject.GetGeneratingElementIds(face))
                            {
                                // The host's own id is excluded, so only other elements are
                                // returned.
                                if (thisId == elementId)
                                    continue;
                                result.Add(elementId);
                            }
                        }
                        catch
                        {
                            // ignore
                        }
                    }
                }
            }

            return result;
        }
    }
}
