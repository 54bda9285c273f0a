namespace pelleLia.Models
{
    using System.Collections.Generic;
    using Autodesk.Revit.DB;
    using RenbeRia.Utils;
    using Reinforcement.Common.Utils;

    /// <summary>
    /// Данные о линии контура продвинутой плиты перекрытия
    /// </summary>
    public class CurveInBoundaryData
    {
        private readonly List<BoundaryRebarIntersection> _longitudinalIntersectionPoints;
        private readonly List<BoundaryRebarIntersection> _transverseIntersectionPoints;

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="CurveInBoundaryData"/>
        /// </summary>
        /// <param name="curve">Кривая</param>
        public CurveInBoundaryData(Curve curve)
        {
            Curve = curve;
            _longitudinalIntersectionPoints = new List<BoundaryRebarIntersection>();
            _transverseIntersectionPoints = new List<BoundaryRebarIntersection>();
        }

        /// <summary>
        /// Кривая
        /// </summary>
        public Curve Curve { get; }

        /// <summary>
        /// Пересекается с продольной арматурой
        /// </summary>
        public bool IsIntersectWithLongitudinalReinforcement { get; set; }

        /// <summary>
        /// Пересекается с поперечной арматурой
        /// </summary>
        public bool IsIntersectWithTransverseReinforcement { get; set; }

        /// <summary>
        /// Добавить точку пересечения продольной арматуры с кривой
        /// </summary>
        /// <param name="point">Точка</param>
        /// <param name="line">Линия пересечения</param>
        /// <param name="floorSolid">Солид плиты</param>
        public void AddLongitudinalIntersectionPoint(XYZ point, HelpLine line, Solid floorSolid)
        {
            // The direction is taken from the intersection point toward the far end of the bar.
            // For example, a point at one end of a 3 m bar gives a direction along the bar toward
            // its other end.
            var v = GeomUtils.GetFurthestPoint(point, line.Line);
            var direction = (v - point).Normalize();

            // проверить занаправление внутрь
            // для этого берем тестовую линию направленную внутрь
            // 1) если она внутри конструкции, то направление верно
            // 2) если снаружи конструкции, то направление необходимо инвертировать
            var testLine = Line.CreateBound(point, point + direction * 10.0.MmToFt());
            if (floorSolid.IntersectWithCurve(testLine, new SolidCurveIntersectionOptions
                {
                    ResultType = SolidCurveIntersectionMode.CurveSegmentsOutside
                })
                .SegmentCount
                > 0)
            {
                direction = direction.Negate();
            }

            // Duplicates are skipped, so the same point found from several bars or overlapping
            // curves is stored once per direction.
            if (!HasSimilar(_longitudinalIntersectionPoints, point, direction))
                _longitudinalIntersectionPoints.Add(new BoundaryRebarIntersection(point, direction));
        }

        /// <summary>
        /// Добавить точку пересечения поперечной арматуры с кривой
        /// </summary>
        /// <param name="point">Точка</param>
        /// <param name="line">Линия пересечения</param>
        /// <param name="floorSolid">Солид плиты</param>
        public void AddTransverseIntersectionPoint(XYZ point, HelpLine line, Solid floorSolid)
        {
            // This works the same as the longitudinal case: the direction from the point toward
            // the far end of the bar.
            var v = GeomUtils.GetFurthestPoint(point, line.Line);
            var direction = (v - point).Normalize();

            // проверить занаправление внутрь
            // для этого берем тестовую линию направленную внутрь
            // 1) если она внутри конструкции, то направление верно
            // 2) если снаружи конструкции, то направление необходимо инвертировать
            var testLine = Line.CreateBound(point, point + direction * 10.0.MmToFt());
            if (floorSolid.IntersectWithCurve(testLine, new SolidCurveIntersectionOptions
                {
                    ResultType = SolidCurveIntersectionMode.CurveSegmentsOutside
                })
                .SegmentCount
                > 0)
            {
                direction = direction.Negate();
            }

            // Only a point that is new for this direction is added to the transverse list.
            if (!HasSimilar(_transverseIntersectionPoints, point, direction))
                _transverseIntersectionPoints.Add(new BoundaryRebarIntersection(point, direction));
        }

        /// <summary>
        /// Получить точки пересечения продольной арматуры с кривой
        /// </summary>
        public List<BoundaryRebarIntersection> GetLongitudinalIntersectionPoints()
        {
            // This returns the live list, not a copy, so callers see later additions and clears.
            return _longitudinalIntersectionPoints;
        }

        /// <summary>
        /// Получить точки пересечения поперечной арматуры с кривой
        /// </summary>
        public List<BoundaryRebarIntersection> GetTransverseIntersectionPoints()
        {
            return _transverseIntersectionPoints;
        }

        /// <summary>
        /// Очистить информацию о пересечениях
        /// </summary>
        public void ClearIntersectionData()
        {
            // The flags and point lists are reset together so that each pass of intersection data
            // starts from nothing.
            IsIntersectWithLongitudinalReinforcement = false;
            IsIntersectWithTransverseReinforcement = false;
            _longitudinalIntersectionPoints.Clear();
            _transverseIntersectionPoints.Clear();
        }

        private static bool HasSimilar(
            IEnumerable<BoundaryRebarIntersection> boundaryRebarIntersections,
            XYZ point,
            XYZ direction)
        {
            foreach (var boundaryRebarIntersection in boundaryRebarIntersections)
            {
                // Two entries count as similar when their points are less than 0.01 feet apart and
                // their directions nearly coincide. Opposite directions at the same point are both
                // kept.
                if (System.Math.Abs(boundaryRebarIntersection.Point.DistanceTo(point)) < 0.01 &&
                    System.Math.Abs(boundaryRebarIntersection.InsideDirection.DotProduct(direction) - 1) < 0.01)
                    return true;
            }

            return false;
        }
    }
}
