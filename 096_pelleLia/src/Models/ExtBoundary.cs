/*
 * Keeps one outer outline of a slab: the original CurveLoop, its plane, and one
 * CurveInBoundaryData per curve. It answers shape queries on that loop (rectangle check and sizes,
 * length, centre, point-inside) and records where reinforcement help lines cross its curves. The
 * public SetIntersectionData picks lines by the edge-filler setting of the given mesh. The private
 * overload then lengthens each line and stores crossing points with inside directions on every
 * non-parallel curve it hits. ClearIntersectionData must be called between passes, because stored
 * points otherwise build up and only near-duplicates are skipped.
 */
namespace pelleLia.Models
{
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using RenbeRia.Models;
    using RenbeRia.Utils;
    using Reinforcement.Common.Utils;
    using Utils;

    /// <summary>
    /// Внешний контур плиты
    /// </summary>
    public class ExtBoundary
    {
        /// <summary>
        /// Shared by all shape queries; its plane is computed once and passed to the rectangle
        /// helpers, so those calls do not recompute it.
        /// </summary>
        private readonly CurveLoop _originCurveLoop;
        private readonly Plane _originCurveLoopPlane;

        /// <summary>
        /// Filled on first request and never reset. The Select is deferred, so a cast that fails (a
        /// curve that is not a Line or Arc) throws only when the result is enumerated.
        /// </summary>
        private IEnumerable<Line> _allCurvesCastToLines;
        private IEnumerable<Arc> _allCurvesCastToArc;

        /// <summary>
        /// Null until the first alignment check. After that the stored answer is returned, even if
        /// a different floor is passed later.
        /// </summary>
        private bool? _isAllLinesAlignedToReinforcementDirection;

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="ExtBoundary"/>
        /// </summary>
        /// <param name="loop">Контур</param>
        /// <param name="boundaryType">Тип контура грани</param>
        public ExtBoundary(Loop loop, Enums.BoundaryType boundaryType)
        {
            _originCurveLoop = loop.CurveLoop;
            BoundaryType = boundaryType;
            _originCurveLoopPlane = loop.CurveLoop.GetPlane();
            // Each curve gets its own intersection record, in the order the loop supplies the
            // curves.
            Curves = loop.Curves.Select(c => new CurveInBoundaryData(c)).ToList();
        }

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="ExtBoundary"/>
        /// </summary>
        /// <param name="curves">Список кривых</param>
        /// <param name="boundaryType">Тип контура грани</param>
        public ExtBoundary(List<Curve> curves, Enums.BoundaryType boundaryType)
        {
            BoundaryType = boundaryType;

            // Runs before CurveLoop.Create, which throws when the curves do not form a contiguous
            // chain. 0.001 is the tolerance passed to Orient.
            RenbeRia.Utils.GeometryUtils.Orient(curves, 0.001);
            _originCurveLoop = CurveLoop.Create(curves);
            _originCurveLoopPlane = _originCurveLoop.GetPlane();
            // Records wrap the curves as read back from the created loop, not the caller's list.
            Curves = _originCurveLoop.Select(c => new CurveInBoundaryData(c)).ToList();
        }

        /// <summary>
        /// Тип контура грани
        /// </summary>
        public Enums.BoundaryType BoundaryType { get; }

        /// <summary>
        /// Данные кривых данного контура
        /// </summary>
        public List<CurveInBoundaryData> Curves { get; }

        /// <summary>
        /// Has at least one line
        /// </summary>
        public bool HasLines => Curves.Any(c => c.Curve is Line);

        /// <summary>
        /// All curves are arcs
        /// </summary>
        public bool AllArcs => Curves.All(c => c.Curve is Arc);

        /// <summary>
        /// All curves are lines
        /// </summary>
        public bool AllLines => Curves.All(c => c.Curve is Line);

        /// <summary>
        /// Получить собственно загруженный контур
        /// </summary>
        public CurveLoop GetOriginCurveLoop()
        {
            return _originCurveLoop;
        }

        /// <summary>
        /// Получить центральную точку
        /// </summary>
        public XYZ GetCenterPoint()
        {
            return GeomUtils.GetCenterPoint(_originCurveLoop);
        }

        /// <summary>
        /// Является ли контур прямоугольным
        /// </summary>
        public bool IsRectangular()
        {
            return _originCurveLoop.IsRectangular(_originCurveLoopPlane);
        }

        /// <summary>
        /// Получить высоту прямоугольного контура
        /// </summary>
        public double GetRectangularHeight()
        {
            return _originCurveLoop.GetRectangularHeight(_originCurveLoopPlane);
        }

        /// <summary>
        /// Получить ширину прямоугольного контура
        /// </summary>
        public double GetRectangularWidth()
        {
            return _originCurveLoop.GetRectangularWidth(_originCurveLoopPlane);
        }

        /// <summary>
        /// Получить точную длину контура 
        /// </summary>
        public double GetExactLength()
        {
            return _originCurveLoop.GetExactLength();
        }

        /// <summary>
        /// Получить все кривые приведенные к типу Line
        /// </summary>
        public IEnumerable<Line> GetAllCurvesAsLines()
        {
            if (_allCurvesCastToLines != null)
                return _allCurvesCastToLines;

            // Callers should check AllLines first; the cast to Line is done per element on
            // enumeration.
            _allCurvesCastToLines = Curves.Select(c => (Line)c.Curve);
            return _allCurvesCastToLines;
        }

        /// <summary>
        /// Получить все кривые приведенные к типу Arc
        /// </summary>
        public IEnumerable<Arc> GetAllCurvesAsArcs()
        {
            if (_allCurvesCastToArc != null)
                return _allCurvesCastToArc;

            _allCurvesCastToArc = Curves.Select(c => (Arc)c.Curve);
            return _allCurvesCastToArc;
        }

        /// <summary>
        /// Получить точки всех кривых
        /// </summary>
        public IEnumerable<XYZ> GetTessellatedPoints()
        {
            foreach (CurveInBoundaryData curve in Curves)
            {
                // Tessellate yields points along the curve including its ends, so a shared corner
                // appears once for each of its two curves.
                foreach (XYZ p in curve.Curve.Tessellate())
                {
                    yield return p;
                }

                // For a bound arc the point at normalized parameter 0.5 is added as well. This
                // guarantees an interior point on every bound arc, whatever the tessellation
                // returns.
                if (curve.Curve is Arc arc && curve.Curve.IsBound)
                {
                    yield return arc.Evaluate(0.5, true);
                }
            }
        }

        /// <summary>
        /// Все линии приведены к одному из напраавлений арматуры
        /// </summary>
        public bool IsAllLinesAlignedToReinforcementDirection(AdvancedFloor advancedFloor)
        {
            if (_isAllLinesAlignedToReinforcementDirection.HasValue)
                return _isAllLinesAlignedToReinforcementDirection.Value;

            var masterDirection = advancedFloor.LongitudinalDirection;
            var slaveDirection = advancedFloor.TransverseDirection;
            var result = 0;
            foreach (var curve in Curves)
            {
                // Non-line curves are skipped but still counted in Curves.Count, so any arc makes
                // the answer false. For example, four aligned lines plus one arc gives 4 against a
                // count of 5, so the result is false.
                if (!(curve.Curve is Line line))
                    continue;

                // A line counts if it is parallel to either the longitudinal or the transverse
                // direction, within 1e-9.
                if (line.IsParallelTo(masterDirection, 1e-9) ||
                    line.IsParallelTo(slaveDirection, 1e-9))
                    result++;
            }

            _isAllLinesAlignedToReinforcementDirection = result == Curves.Count;
            return _isAllLinesAlignedToReinforcementDirection.Value;
        }

        /// <summary>
        /// Пересекается ли контур с линией
        /// </summary>
        public bool IsIntersectWith(HelpLine line)
        {
            // The loop keeps running after a hit, so the result is true if at least one
            // non-parallel curve crosses the line.
            var isIntersected = false;
            foreach (var curveInfo in Curves)
            {
                // Lines parallel to the help line fall into the empty branch and never count as
                // crossings, even when they overlap it.
                var curve = curveInfo.Curve;

                // first - check for parallel curves
                if (curve is Line curveLine && curveLine.IsParallelTo(line.Line, 1e-9))
                {
                }
                else if (RenbeRia.Utils.GeometryUtils.IsIntersectCurve(curve, line.Line))
                {
                    isIntersected = true;
                }
            }

            return isIntersected;
        }

        /// <summary>
        /// Точка внутри
        /// </summary>
        public bool IsPointInside(XYZ point)
        {
            return _originCurveLoop.ToList()
                .IsPointInside(point, false);
        }

        /// <summary>
        /// Обнулить данные о пересечениях
        /// </summary>
        public void ClearIntersectionData()
        {
            foreach (var curve in Curves)
            {
                curve.ClearIntersectionData();
            }
        }

        /// <summary>
        /// Установить данные о пересечениях линий
        /// </summary>
        public void SetIntersectionData(
            IEnumerable<HelpLine> lines,
            bool isLongitudinal,
            bool isTopMesh,
            AdvancedFloor advancedFloor)
        {
            // The slab solid lets CurveInBoundaryData test which side of the crossing lies inside
            // the slab.
            var floorSolid = advancedFloor.Geometry.Solid;

            // This flag is read separately for the top and bottom mesh; isTopMesh picks which one
            // applies.
            var allWithEdgeFiller = isTopMesh
                ? advancedFloor.ReinforcementData.BackgroundTopMeshEdgeFillerRod
                : advancedFloor.ReinforcementData.BackgroundBottomMeshEdgeFillerRod;

            // With the flag set, every line is used, edge filler rods included.
            if (allWithEdgeFiller)
            {
                foreach (var helpLine in lines)
                {
                    SetIntersectionData(helpLine, isLongitudinal, floorSolid);
                }

                return;
            }

            // Otherwise lines marked as edge filler rods are left out of the boundary crossings.
            var linesWithoutEdgeFillerRods =
                 lines.Where(l => !l.IsEdgeFillerRod);

            foreach (var helpLine in linesWithoutEdgeFillerRods)
            {
                SetIntersectionData(helpLine, isLongitudinal, floorSolid);
            }
        }

        /// <summary>
        /// Установить данные о пересечениях линий
        /// </summary>
        private void SetIntersectionData(HelpLine line, bool isLongitudinal, Solid floorSolid)
        {
            // The line is lengthened by 100 mm (converted to feet) so a bar ending on or just
            // short of the boundary still crosses it. The unextended line is still passed on below
            // to set the inside direction.
            var extendedLine = line.Line.GetExtended(100.0.MmToFt());

            foreach (var curveInfo in Curves)
            {
                var curve = curveInfo.Curve;

                // first - check for parallel curves
                if (curve is Line curveLine && curveLine.IsParallelTo(extendedLine, 1e-9))
                {
                }
                else if (RenbeRia.Utils.GeometryUtils.IsIntersectCurve(curve, extendedLine, out var intersections))
                {
                    // The curve is flagged as soon as the crossing test succeeds. Each crossing
                    // point is then stored unless one within 0.01 with the same inside direction
                    // is already present.
                    if (isLongitudinal)
                    {
                        curveInfo.IsIntersectWithLongitudinalReinforcement = true;

                        foreach (var intersection in intersections)
                        {
                            curveInfo.AddLongitudinalIntersectionPoint(intersection.Point, line, floorSolid);
                        }
                    }
                    else
                    {
                        curveInfo.IsIntersectWithTransverseReinforcement = true;

                        foreach (var intersection in intersections)
                        {
                            curveInfo.AddTransverseIntersectionPoint(intersection.Point, line, floorSolid);
                        }
                    }
                }
            }
        }
    }
}
