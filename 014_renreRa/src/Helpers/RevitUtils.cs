namespace renreRa.Helpers
{
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Architecture;
    using Models;

    /// <summary>
    /// Утилиты работы с элементами Revit
    /// </summary>
    public static class RevitUtils
    {
        /// <summary>
        /// Элемент по ссылке: для ссылки на элемент связи - элемент в документе связи
        /// </summary>
        /// <param name="doc">Документ</param>
        /// <param name="reference">Ссылка</param>
        public static Element GetElement(Document doc, Reference reference)
        {
            if (reference == null)
                return null;
            var element = doc.GetElement(reference.ElementId);
            if (reference.LinkedElementId != ElementId.InvalidElementId && element is RevitLinkInstance linkInstance)
                return linkInstance.GetLinkDocument()?.GetElement(reference.LinkedElementId);
            return element;
        }

        /// <summary>
        /// Помещение размещено и имеет площадь
        /// </summary>
        /// <param name="room">Помещение</param>
        public static bool IsValidRoom(Room room) => room.Location != null && room.Area > 0;

        /// <summary>
        /// Помещение в точке в любой из стадий документа
        /// </summary>
        /// <param name="doc">Документ</param>
        /// <param name="point">Точка</param>
        public static Room GetRoomAtPointAnyPhase(Document doc, XYZ point)
        {
            foreach (Phase phase in doc.Phases)
            {
                var room = doc.GetRoomAtPoint(point, phase);
                if (room != null)
                    return room;
            }

            return doc.GetRoomAtPoint(point);
        }

        /// <summary>
        /// Сегменты границы помещения, в которых соседние сегменты одного элемента объединены в один
        /// </summary>
        /// <param name="boundarySegments">Сегменты одного контура границы</param>
        public static List<BoundarySegmentWrapper> GetJoinSegments(List<BoundarySegment> boundarySegments)
        {
            var result = new List<BoundarySegmentWrapper>();
            foreach (var boundarySegment in boundarySegments)
            {
                var wrapper = new BoundarySegmentWrapper(boundarySegment);
                var previous = result.LastOrDefault();
                if (previous != null && CanMerge(previous, wrapper))
                    previous.MergeWith(wrapper);
                else
                    result.Add(wrapper);
            }

            // контур замкнут: последний сегмент может продолжать первый
            if (result.Count > 2 && CanMerge(result.Last(), result.First()))
            {
                result.Last().MergeWith(result.First());
                result.RemoveAt(0);
            }

            return result;
        }

        /// <summary>
        /// Подрезает (или продлевает) отделочные стены (плинтусы) соседних сегментов помещения до точки пересечения
        /// их линий, так как соединение стен отключено
        /// </summary>
        /// <param name="room">Помещение</param>
        /// <param name="isBaseboards">true - плинтусы, false - стены</param>
        /// <param name="doc">Документ</param>
        public static void TrimEndWalls(RoomWrapper room, bool isBaseboards, Document doc)
        {
            foreach (var segments in room.BoundarySegments)
            {
                var withWalls = segments.Where(s => !s.Skip).ToList();
                for (var i = 0; i < withWalls.Count && withWalls.Count > 1; i++)
                {
                    var current = isBaseboards ? withWalls[i].CreateBaseboards : withWalls[i].CreateWalls;
                    var next = isBaseboards
                        ? withWalls[(i + 1) % withWalls.Count].CreateBaseboards
                        : withWalls[(i + 1) % withWalls.Count].CreateWalls;
                    foreach (var wall in current.Where(w => w.WallWrapper.Wall.IsValidObject))
                    {
                        foreach (var nextWall in next.Where(w => w.WallWrapper.Wall.IsValidObject && w.WallWrapper.Id != wall.WallWrapper.Id))
                            TrimEnds(wall.WallWrapper.Wall, nextWall.WallWrapper.Wall);
                    }
                }
            }

            doc.Regenerate();
        }

        private static bool CanMerge(BoundarySegmentWrapper segment, BoundarySegmentWrapper next) =>
            segment.BoundaryElementId != ElementId.InvalidElementId &&
            segment.BoundaryElementId == next.BoundaryElementId &&
            segment.LinkElementId == next.LinkElementId &&
            segment.Curve.GetEndPoint(1).IsAlmostEqualTo(next.Curve.GetEndPoint(0)) &&
            ((segment.Curve is Line line && next.Curve is Line nextLine && line.Direction.IsAlmostEqualTo(nextLine.Direction)) ||
             (segment.Curve is Arc arc && next.Curve is Arc nextArc && arc.Center.IsAlmostEqualTo(nextArc.Center)));

        /// <summary>
        /// Конец первой стены и начало второй переносятся в точку пересечения их линий, если она рядом с ними
        /// </summary>
        private static void TrimEnds(Wall wall, Wall nextWall)
        {
            if (!(wall.Location is LocationCurve locationCurve && locationCurve.Curve is Line line) ||
                !(nextWall.Location is LocationCurve nextLocationCurve && nextLocationCurve.Curve is Line nextLine))
                return;
            var direction = line.Direction;
            var nextDirection = nextLine.Direction;
            var denominator = (direction.X * nextDirection.Y) - (direction.Y * nextDirection.X);
            if (System.Math.Abs(denominator) < 1e-9)
                return;

            // пересечение линий в плане
            var start = line.GetEndPoint(0);
            var nextStart = nextLine.GetEndPoint(0);
            var t = (((nextStart.X - start.X) * nextDirection.Y) - ((nextStart.Y - start.Y) * nextDirection.X)) / denominator;
            var point = start + (direction * t);
            var tolerance = wall.Width + nextWall.Width;
            var end = line.GetEndPoint(1);
            var nextEnd = nextLine.GetEndPoint(1);
            if (point.DistanceTo(new XYZ(end.X, end.Y, point.Z)) > tolerance ||
                point.DistanceTo(new XYZ(nextStart.X, nextStart.Y, point.Z)) > tolerance)
                return;

            var newEnd = new XYZ(point.X, point.Y, end.Z);
            var newNextStart = new XYZ(point.X, point.Y, nextStart.Z);
            if (start.DistanceTo(newEnd) > 0.001 && newNextStart.DistanceTo(nextEnd) > 0.001)
            {
                locationCurve.Curve = Line.CreateBound(start, newEnd);
                nextLocationCurve.Curve = Line.CreateBound(newNextStart, nextEnd);
            }
        }
    }
}
