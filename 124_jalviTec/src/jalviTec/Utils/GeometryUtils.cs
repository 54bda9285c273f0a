using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using RenbeRia.Utils;
using Reinforcement.Common.Models.Intersections;
using Reinforcement.Common.Utils;

namespace jalviTec.Utils
{
    /// <summary>
    /// Расширения для класса Line
    /// </summary>
    public static class GeometryUtils
    {
        /// <summary>
        /// Возвращает ближайшую точку к указанной
        /// </summary>
        /// <param name="line">Линия</param>
        /// <param name="pt"> Точка</param>
        /// <returns> Ближайшая к указанной точки, точка</returns>
        public static XYZ NearestEndTo(this Line line, XYZ pt)
        {
            var pt1 = line.GetEndPoint(0);
            var pt2 = line.GetEndPoint(1);
            return (pt1.DistanceTo(pt) <= pt2.DistanceTo(pt)) ? pt1 : pt2;
        }

        /// <summary>Проверка принадлежности точки к указанной грани</summary>
        /// <param name="planarFace">Плоская</param>
        /// <param name="point">Точка</param>
        /// <returns>True - если принадлежит</returns>
        public static bool IsPointBelongs(this PlanarFace planarFace, XYZ point)
        {
            var pl = Plane.CreateByNormalAndOrigin(planarFace.FaceNormal, planarFace.Origin);
            var ptP = RenbeRia.Utils.GeometryUtils.ProjectOnto(pl, point);
            return Math.Abs(ptP.DistanceTo(point)) < 0.01;
        }

        /// <summary>
        /// Проверяет на замкнутость набор кривых. Если есть точки, которым не хватает парной точки,
        /// добавляет линии недостающие линии
        /// </summary>
        /// <param name="contourCurves"></param>
        /// <returns></returns>
        public static List<Curve> CheckContourIsClosed(List<Curve> contourCurves)
        {
            var p = new List<XYZ>();
            foreach (var curve in contourCurves)
            {
                p.Add(curve.GetEndPoint(0));
                p.Add(curve.GetEndPoint(1));
            }

            var unPairPoints = new List<XYZ>();
            // The count includes the point itself, so a count of 1 means no partner was found.
            // This check is O(n²) in the number of endpoints.
            for (var i = 0; i < p.Count; i++)
            {
                var count = 0;
                foreach (var xyzInner in p)
                {
                    if(p[i].IsAlmostEqualTo(xyzInner))
                        count++;
                }

                if(count == 1)
                    unPairPoints.Add(p[i]);
            }

            // With fewer than two open ends there is nothing to pair, and the list is only
            // deduplicated.
            if (unPairPoints.Count > 1)
            {
                foreach (var pt1 in unPairPoints)
                {
                    var pt2 = pt1?.GetNearestPointTo(unPairPoints);
                    if (pt2 != null)
                    {
                        contourCurves.Add(Line.CreateBound(pt1, pt2));
                    }
                }
            }

            return RemoveSameLines(contourCurves);
        }

        /// <summary>
        /// Возвращает ближайшую точку из списка
        /// </summary>
        /// <param name="currentPoint"></param>
        /// <param name="points"></param>
        /// <returns></returns>
        public static XYZ GetNearestPointTo(this XYZ currentPoint, List<XYZ> points)
        {
            XYZ returnPoint = null;
            var distance = double.NaN;
            foreach (var pt in points)
            {
                if (pt == null)
                    continue;
                var d = currentPoint.DistanceTo(pt);
                if (Math.Abs(d) < 0.01)
                    continue;

                if (double.IsNaN(distance))
                {
                    distance = d;
                    returnPoint = pt;
                }
                else
                {
                    if (d < distance)
                    {
                        distance = d;
                        returnPoint = pt;
                    }
                }
            }

            return returnPoint;
        }

        private static List<Curve> RemoveSameLines(List<Curve> curves)
        {
            for (var i = curves.Count - 1; i >= 0; i--)
            {
                if (curves[i] == null)
                    continue;

                for (var j = curves.Count - 1; j >= 0; j--)
                {
                    if (i == j)
                        continue;

                    if (curves[j] == null)
                        continue;

                    if (curves[i] is Line l1 && curves[j] is Line l2)
                    {
                        if(l1.IsEqualTo(l2))
                            curves[j] = null;
                    }
                }
            }

            return curves.Where(c => c != null).ToList();
        }

        /// <summary>
        /// Возвращает линию в пределах плоской горизонтальной грани (игнорируя пересечение по высоте)
        /// </summary>
        /// <param name="horizontalPlanarFace">Плоская горизонтальная грань</param>
        /// <param name="line">Линия с пересечением</param>
        /// <param name="normal">Нормаль для создания вспомогательной плоскости. Плоскость при этом проходит через начало линии line</param>
        /// <returns></returns>
        public static Line GetIntersectionWithHorizontalPlanarFaceResult(this PlanarFace horizontalPlanarFace, Line line, XYZ normal)
        {
            var plane = Plane.CreateByNormalAndOrigin(normal, line.Origin);
            var points = new List<XYZ>();
            foreach (var edgeLoop in horizontalPlanarFace.EdgeLoops)
            {
                foreach (Edge edge in (EdgeArray)edgeLoop)
                {
                    var c = edge.AsCurve();
                    var p1 = RenbeRia.Utils.GeometryUtils.ProjectOnto(plane, c.GetEndPoint(0));
                    var p2 = RenbeRia.Utils.GeometryUtils.ProjectOnto(plane, c.GetEndPoint(1));
                    points.AddIfNotSimilar(p1);
                    points.AddIfNotSimilar(p2);
                }
            }

            if (points.Count == 0)
                return null;
            var ordered = points.OrderBy(p => (p - line.Origin).DotProduct(line.Direction)).ToList();
            return RenbeRia.Utils.GeometryUtils.TryCreateLine(ordered.First(), ordered.Last());
        }

        /// <summary>
        /// Проверяет наличие в коллекции точек схожих с указанной
        /// </summary>
        /// <param name="points">Коллекция точек</param>
        /// <param name="point">Точка</param>
        /// <returns></returns>
        public static bool HasSimilarPoint(this List<XYZ> points, XYZ point)
        {
            foreach (var existPoint in points)
            {
                if (Math.Abs(existPoint.DistanceTo(point)) < 0.01)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Проверяет, что стена прямолинейная
        /// </summary>
        /// <param name="wall"></param>
        /// <returns></returns>
        public static bool IsLinearWall(this Wall wall)
        {
            return ((LocationCurve)wall.Location).Curve is Line;
        }

        /// <summary>
        /// Возвращает результат пересечения с твердым телом
        /// </summary>
        /// <param name="solid">Тело</param>
        /// <param name="line">Линия для пересчения</param>
        /// <param name="curveIntersectionMode">Вариант пересечения (см. Autodesk.Revit.DB.SolidCurveIntersectionMode)</param>
        /// <returns></returns>
        public static List<Line> GetResultOfIntersectionWithSolid(Solid solid, Line line, SolidCurveIntersectionMode curveIntersectionMode = SolidCurveIntersectionMode.CurveSegmentsInside)
        {
            var options = new SolidCurveIntersectionOptions
            {
                ResultType = curveIntersectionMode
            };
            var result = new List<Line>();
            // A failure of IntersectWithCurve is swallowed and gives an empty list. Non-line
            // segments, such as arcs, are also left out.
            try
            {
                var curveInterSections = solid.IntersectWithCurve(line, options);
                foreach (Curve curve in curveInterSections)
                    if (curve is Line l)
                        result.Add(l);
            }
            catch
            {
                // ignored
            }

            return result;
        }

        /// <summary>
        /// Проверяет, полностью ли все линии лежат внутри тела
        /// </summary>
        /// <param name="curves">Линии</param>
        /// <param name="solid">Тело</param>
        /// <returns></returns>
        public static bool IsAllInsideSolid(this List<Curve> curves, Solid solid)
        {
            var options = new SolidCurveIntersectionOptions
            {
                ResultType = SolidCurveIntersectionMode.CurveSegmentsOutside
            };
            foreach (var curve in curves)
            {
                try
                {
                    var curveInterSections = solid.IntersectWithCurve(curve, options);
                    if (curveInterSections is { SegmentCount: > 0 })
                        return false;
                }
                catch
                {
                    // ignored
                }
            }

            return true;
        }
    }
}
