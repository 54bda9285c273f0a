namespace mprInteriorPlanDimensions.Models
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Enums;
    using RenbeRia.Utils;
    using Utils;
    using Wrappers;

    /// <summary>
    /// Аналитический размер: линия вдоль стены (на отступе от ее грани), пересекающая поперечные стены плана
    /// </summary>
    public class AnalyticDimension
    {
        /// <summary>
        /// Длина стены (10 м), с которой сквозной размер ставится по граням примыкающих стен
        /// </summary>
        private const double MaxThroughWallLengthMm = 10000;

        private static int _lastId;

        /// <summary>
        /// Initializes a new instance of the <see cref="AnalyticDimension"/> class.
        /// </summary>
        /// <param name="basicWall">Стена, вдоль которой идет размер</param>
        /// <param name="originPoint">Точка линии размера (на отступе от грани стены, на уровне секущей плоскости)</param>
        /// <param name="allWalls">Все стены</param>
        /// <param name="wallsOnBounds">Наружные стены (границы плана)</param>
        /// <param name="wallsInBounds">Внутренние стены</param>
        /// <param name="passType">Тип прохода</param>
        /// <param name="openingsHolder">Проемы стен</param>
        public AnalyticDimension(
            LinearWallWrapper basicWall,
            XYZ originPoint,
            List<LinearWallWrapper> allWalls,
            List<LinearWallWrapper> wallsOnBounds,
            List<LinearWallWrapper> wallsInBounds,
            AnalyticDimPassType passType,
            OpeningsHolder openingsHolder)
        {
            Id = ++_lastId;
            BasicWall = basicWall;
            OriginPoint = originPoint;
            PassType = passType;
            WallDirection = basicWall.LocationLine.Direction;
            WallOrientation = basicWall.Wall.Orientation;
            Plane = Plane.CreateByNormalAndOrigin(WallOrientation, originPoint);
            References = new List<Reference>();
            Define(allWalls, wallsOnBounds, wallsInBounds, openingsHolder);
        }

        /// <summary>
        /// Номер размера (для сравнения)
        /// </summary>
        public int Id { get; }

        /// <summary>
        /// Размер построен
        /// </summary>
        public bool IsDefined { get; private set; }

        /// <summary>
        /// Стена, вдоль которой идет размер
        /// </summary>
        public LinearWallWrapper BasicWall { get; }

        /// <summary>
        /// Точка, через которую проходит линия размера
        /// </summary>
        public XYZ OriginPoint { get; }

        /// <summary>
        /// Тип прохода
        /// </summary>
        public AnalyticDimPassType PassType { get; }

        /// <summary>
        /// Направление стены (линии размера)
        /// </summary>
        public XYZ WallDirection { get; }

        /// <summary>
        /// Ориентация стены (нормаль к линии размера в плане)
        /// </summary>
        public XYZ WallOrientation { get; }

        /// <summary>
        /// Вертикальная плоскость линии размера
        /// </summary>
        public Plane Plane { get; }

        /// <summary>
        /// Линия размера: от первой до последней пересеченной поперечной стены
        /// </summary>
        public Line IntersectionLine { get; private set; }

        /// <summary>
        /// Точки пересечения линии размера с осями поперечных стен
        /// </summary>
        public List<XYZ> AllIntersectionPoints { get; } = new List<XYZ>();

        /// <summary>
        /// Параллельные стены с одной стороны линии размера (по удалению от нее)
        /// </summary>
        public List<LinearWallWrapper> LeftWalls { get; } = new List<LinearWallWrapper>();

        /// <summary>
        /// Параллельные стены с другой стороны линии размера (по удалению от нее)
        /// </summary>
        public List<LinearWallWrapper> RightWalls { get; } = new List<LinearWallWrapper>();

        /// <summary>
        /// Ближайшая параллельная стена с одной стороны
        /// </summary>
        public LinearWallWrapper NearestLeftWall => LeftWalls.FirstOrDefault();

        /// <summary>
        /// Ближайшая параллельная стена с другой стороны
        /// </summary>
        public LinearWallWrapper NearestRightWall => RightWalls.FirstOrDefault();

        /// <summary>
        /// Ссылки размера
        /// </summary>
        public List<Reference> References { get; }

        /// <summary>
        /// Стена лежит по ту сторону линии размера, куда смотрит ориентация стены
        /// </summary>
        /// <param name="wall">Стена</param>
        public bool IsLeft(LinearWallWrapper wall) =>
            (wall.MidPoint.GetWithZ(OriginPoint.Z) - OriginPoint).DotProduct(WallOrientation) > 0;

        /// <summary>
        /// Та же ближайшая стена с одной стороны
        /// </summary>
        /// <param name="other">Другой размер</param>
        public bool SameNearestLeftWall(AnalyticDimension other) => SameWall(NearestLeftWall, other.NearestLeftWall);

        /// <summary>
        /// Та же ближайшая стена с другой стороны
        /// </summary>
        /// <param name="other">Другой размер</param>
        public bool SameNearestRightWall(AnalyticDimension other) => SameWall(NearestRightWall, other.NearestRightWall);

        private static bool SameWall(LinearWallWrapper a, LinearWallWrapper b) =>
            a == null ? b == null : b != null && a.Wall.Id == b.Wall.Id;

        /// <summary>
        /// Walls across the dimension line are those whose orientation runs along it; the line crosses their location
        /// lines. Through the plan it spans the outer walls it crosses (a wall of 10 m or more is dimensioned by the
        /// walls adjoining it); along the wall it spans the basic wall with the walls at its ends. Walls in a door of
        /// the basic wall's side don't stop the line.
        /// </summary>
        private void Define(
            List<LinearWallWrapper> allWalls,
            List<LinearWallWrapper> wallsOnBounds,
            List<LinearWallWrapper> wallsInBounds,
            OpeningsHolder openingsHolder)
        {
            var crossings = new List<Tuple<double, XYZ, LinearWallWrapper>>();
            foreach (var wall in allWalls.Where(w => w.Wall.Orientation.IsParallelTo(WallDirection)))
            {
                var start = wall.StartPoint.GetWithZ(OriginPoint.Z);
                var end = wall.EndPoint.GetWithZ(OriginPoint.Z);
                var across = end - start;
                var denominator = across.DotProduct(WallOrientation);
                if (Math.Abs(denominator) < 1e-9)
                    continue;

                // the wall's location line meets the dimension line where its offset from the plane is zero
                var s = (OriginPoint - start).DotProduct(WallOrientation) / denominator;
                if (s < -1e-6 || s > 1 + 1e-6)
                    continue;

                var point = start + (across * s);
                crossings.Add(Tuple.Create((point - OriginPoint).DotProduct(WallDirection), point, wall));
            }

            var halfLength = BasicWall.LocationLine.Length / 2;
            var wallMiddle = (BasicWall.MidPoint.GetWithZ(OriginPoint.Z) - OriginPoint).DotProduct(WallDirection);
            double min, max;
            var isThrough = PassType == AnalyticDimPassType.ThroughPlan &&
                            BasicWall.LocationLine.Length < MaxThroughWallLengthMm.MmToFt();
            var bounds = crossings.Where(c => wallsOnBounds.Any(w => w.Wall.Id == c.Item3.Wall.Id)).ToList();
            if (isThrough && bounds.Count > 1)
            {
                min = bounds.Min(c => c.Item1);
                max = bounds.Max(c => c.Item1);
            }
            else
            {
                // the walls at the ends of the basic wall are joined to it at its location line ends, half their
                // width aside: they count in
                var tolerance = allWalls.Count == 0 ? 0 : allWalls.Max(w => w.Wall.Width);
                min = wallMiddle - halfLength - tolerance;
                max = wallMiddle + halfLength + tolerance;
            }

            var doors = openingsHolder?.DoorsInInnerWalls.Concat(openingsHolder.DoorsInOuterWalls).ToList() ?? new List<FamilyInstance>();
            foreach (var crossing in crossings.Where(c => c.Item1 >= min - 1e-6 && c.Item1 <= max + 1e-6).OrderBy(c => c.Item1))
            {
                if (crossing.Item3.Wall.Id != BasicWall.Wall.Id &&
                    doors.Any(d => d.Host?.Id == crossing.Item3.Wall.Id && IsInDoor(d, crossing.Item2)))
                    continue;
                AllIntersectionPoints.Add(crossing.Item2);
            }

            if (AllIntersectionPoints.Count < 2)
                return;

            IntersectionLine = Line.CreateBound(AllIntersectionPoints.First(), AllIntersectionPoints.Last());
            if (IntersectionLine.Length < 1e-6)
                return;

            foreach (var wall in (wallsInBounds ?? allWalls).Concat(wallsOnBounds ?? new List<LinearWallWrapper>())
                         .Where(w => w.Wall.Orientation.IsParallelTo(WallOrientation) && Overlaps(w))
                         .OrderBy(w => Plane.DistanceTo(w.MidPoint.GetWithZ(OriginPoint.Z))))
            {
                if (IsLeft(wall))
                    LeftWalls.Add(wall);
                else
                    RightWalls.Add(wall);
            }

            IsDefined = true;
        }

        /// <summary>
        /// The parallel wall runs beside the dimension line (their extents along it overlap).
        /// </summary>
        private bool Overlaps(LinearWallWrapper wall)
        {
            var a = (wall.StartPoint.GetWithZ(OriginPoint.Z) - IntersectionLine.GetEndPoint(0)).DotProduct(WallDirection);
            var b = (wall.EndPoint.GetWithZ(OriginPoint.Z) - IntersectionLine.GetEndPoint(0)).DotProduct(WallDirection);
            return Math.Max(a, b) > 0 && Math.Min(a, b) < IntersectionLine.Length;
        }

        /// <summary>
        /// The point lies in the door's width around its location.
        /// </summary>
        private bool IsInDoor(FamilyInstance door, XYZ point)
        {
            if (door.Location is not LocationPoint location)
                return false;
            var width = door.Symbol?.get_Parameter(BuiltInParameter.DOOR_WIDTH)?.AsDouble() ??
                        door.get_Parameter(BuiltInParameter.DOOR_WIDTH)?.AsDouble() ?? 0;
            return location.Point.GetWithZ(point.Z).DistanceTo(point) < width / 2;
        }
    }
}
