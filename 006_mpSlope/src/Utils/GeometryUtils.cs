/*
 * Provides geometry helpers for the slope pattern: sampling a curve into 2D boundary points,
 * measuring its length, cutting it between two points, and deciding whether two curves run the
 * same way. For two closed, non-degenerate curves, direction comes from the sign of an area sum
 * over sampled points. Otherwise, it comes from comparing endpoints and end tangents. The sampling
 * step is taken from the current pattern settings, so boundary density follows PatternStep.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using mpSlope.Settings;
using ModPlus.Extensions;
using ModPlusAPI;
using System.Collections.Generic;
using Curve = Autodesk.AutoCAD.DatabaseServices.Curve;
using Line = Autodesk.AutoCAD.DatabaseServices.Line;
using Polyline = Autodesk.AutoCAD.DatabaseServices.Polyline;

namespace mpSlope.Utils
{
    /// <summary>
    /// Геометрия
    /// </summary>
    public static class GeometryUtils
    {
        /// <summary>
        /// Поиск ближайшей точки в списке, выход Origin, если список пуст
        /// </summary>
        public static Point3d GetClosestPoint(Point3d point, Point3dCollection points)
        {
            // An empty collection returns Origin, and because the comparison is strict, ties keep
            // the earlier point.
            var closestDistance = double.MaxValue;
            var closestPoint = Point3d.Origin;

            foreach (Point3d testPoint in points)
            {
                var distance = testPoint.DistanceTo(point);
                if (distance < closestDistance)
                {
                    closestDistance = distance;
                    closestPoint = testPoint;
                }
            }

            return closestPoint;
        }

        /// <summary>
        /// Получить список определяющих точек линии
        /// </summary>
        /// <param name="curve">Линия. Точки берутся с шагом PatternStep/2</param>
        /// <returns></returns>
        public static List<Point2d> GetDefiningPointsFromCurve(Curve curve)
        {
            var points = new List<Point2d>();

            // The step is half the pattern step; with step 10 on a curve 23 long, samples fall at
            // distances 5, 10, 15 and 20 between the two endpoints.
            var step = CurrentSettings.PatternSettings.PatternStep / 2;
            double curveLength = GetCurveLength(curve);

            points.Add(curve.StartPoint.ConvertTo2d());

            if (curve is Polyline pLine)
            {
                int lastVertexIndex = 0;
                for (double l = step; l < curveLength; l += step)
                {
                    var currentPoint = pLine.GetPointAtDist(l);
                    var currParameter = pLine.GetParameterAtDistance(l);
                    // Before each sample, this adds every vertex passed since the previous one, so
                    // corners stay in the boundary; for a polyline, a parameter of 2.3 reached
                    // after vertex 0 adds vertices 1 and 2.
                    while ((int)currParameter > lastVertexIndex)
                    {
                        lastVertexIndex++;
                        points.Add(pLine.GetPoint2dAt(lastVertexIndex));
                    }
                    points.Add(currentPoint.ConvertTo2d());
                }
                // A closed polyline gets vertex 0 again before the final end point.
                if (pLine.Closed)
                    points.Add(pLine.GetPoint2dAt(0));
            }
            else if (curve is Line line)
            {
                // A line needs only its two endpoints, so it returns early.
                points.Add(line.EndPoint.ConvertTo2d());
                return points;
            }
            else
            {
                for (double l = step; l < curveLength; l += step)
                {
                    var currentPoint = curve.GetPointAtDist(l);
                    points.Add(currentPoint.ConvertTo2d());
                }
            }

            points.Add(curve.EndPoint.ConvertTo2d());

            return points;
        }

        /// <summary>
        /// Длина кривой
        /// </summary>
        /// <param name="curve"></param>
        /// <returns></returns>
        public static double GetCurveLength(Curve curve)
        {
            // Length is the distance at the end parameter minus the distance at the start
            // parameter.
            return curve.GetDistanceAtParameter(curve.EndParam) - curve.GetDistanceAtParameter(curve.StartParam);
        }

        public static bool TrySplitCurveByPoints(Curve curve, Point3d firstPoint, Point3d secondPoint, out Curve splitCurve)
        {
            try
            {
                // Any exception from the calls below, for example a point that cannot be located
                // on the curve, makes this method return false.
                var param1 = curve.GetParameterAtPoint(firstPoint);
                var param2 = curve.GetParameterAtPoint(secondPoint);

                bool isReversedOrder = param1 > param2;

                var doubles = new DoubleCollection();
                doubles.Add(System.Math.Min(param1, param2));
                doubles.Add(System.Math.Max(param1, param2));

                var splitCurves = curve.GetSplitCurves(doubles);
                if (splitCurves.Count == 0)
                {
                    splitCurve = null;
                    return false;
                }
                
                // One piece is returned as it is; with two pieces, the choice depends on whether
                // the points were given in reverse order; with three or more, the second piece is
                // used.
                if (splitCurves.Count == 1)
                    splitCurve = (Curve) splitCurves[0];
                else if (splitCurves.Count == 2)
                    splitCurve = (Curve)splitCurves[isReversedOrder ? 1 : 0];
                else
                    splitCurve = (Curve)splitCurves[1];
                
                return true;
            }
            catch
            {
                splitCurve = null;
                return false;
            }
        }

        /// <summary>
        /// Определяет, совпадает ли направление обеих кривых с точки зрения выделения штриховки
        /// </summary>
        /// <param name="firstCurve"></param>
        /// <param name="secondCurve"></param>
        /// <returns></returns>
        public static bool IsBothCurvesHaveSameDirection(Curve firstCurve, Curve secondCurve)
        {
            // Определяем направление обеих кривых с учетом коллинеарности
            bool firstCurveClockwise = IsClockwise(firstCurve, out bool firstCurveCollinear);
            bool secondCurveClockwise = IsClockwise(secondCurve, out bool secondCurveCollinear);

            // Если хотя бы одна кривая вырождена в прямую или не замкнута, направление определяется по расположению концов
            var isAnyCurveCollinear = firstCurveCollinear || secondCurveCollinear;
            // Endpoint and tangent comparison is used whenever either curve is open or degenerates
            // to a line.
            var isAnyCurveNotClosed = !firstCurve.Closed || !secondCurve.Closed;

            if (isAnyCurveCollinear || isAnyCurveNotClosed)
            {
                return IsCurveDirectionRight(firstCurve, secondCurve);
            }

            // Both curves are closed and non-degenerate here, so they match when their
            // orientations agree.
            return firstCurveClockwise == secondCurveClockwise;
        }

        private static bool IsClockwise(Curve curve, out bool isCollinear)
        {
            const double eps = 1e-8;
            // Samples the start point, interior points at i/30 of the parameter range for i from 1
            // to 28, and the end point; open curves are then closed back to their start.
            int GEOMETRY_STEPS_COUNT = 30;
            List<Point3d> points = new List<Point3d>();
            points.Add(curve.StartPoint); // Первая точка
            double paramStart = curve.StartParam;
            double paramEnd = curve.EndParam;

            // Добавляем промежуточные точки
            for (int i = 1; i < GEOMETRY_STEPS_COUNT - 1; i++)
            {
                double param = paramStart + (paramEnd - paramStart) * i / GEOMETRY_STEPS_COUNT;
                points.Add(curve.GetPointAtParameter(param));
            }

            points.Add(curve.EndPoint); // Последняя точка

            // Закрываем кривую, если она не замкнута
            if (!curve.Closed)
            {
                points.Add(curve.StartPoint);
            }

            double signedArea = 0.0;

            // Рассчитываем взвешенную площадь
            for (int i = 0; i < points.Count; i++)
            {
                Point3d p1 = points[i];
                Point3d p2 = points[(i + 1) % points.Count];
                // This sum has the opposite sign to the usual shoelace area, so a positive value
                // means clockwise; the square (0,0),(0,1),(1,1),(1,0) sums to 2.
                signedArea += (p2.X - p1.X) * (p2.Y + p1.Y); // Формула для расчета знаковой площади
            }

            // Если сумма близка к нулю, возможно, линия вытянута (например, отрезок)
            if (System.Math.Abs(signedArea) <= eps || curve is Line)
            {
                // For a near-zero area or any Line, the result is whether the chord points toward
                // +X, so a vertical chord gives false.
                Vector3d dir = curve.StartPoint.GetVectorTo(curve.EndPoint);
                isCollinear = true;
                return dir.X > 0;
            }

            isCollinear = false;
            return signedArea > 0; // Возвращаем направление на основании знака
        }

        private static bool IsCurveDirectionRight(Curve firstCurve, Curve secondCurve)
        {
            var firstCurveStartPoint = firstCurve.StartPoint;
            var firstCurveEndPoint = firstCurve.EndPoint;
            var secondCurveStartPoint = secondCurve.StartPoint;
            var secondCurveEndPoint = secondCurve.EndPoint;
            double firstDist = firstCurveStartPoint.DistanceTo(secondCurveStartPoint);
            double firstDist2 = firstCurveStartPoint.DistanceTo(secondCurveEndPoint);
            // The curves match when the first curve's start is nearer the second's start and its
            // end is nearer the second's end.
            bool isFirst = firstDist < firstDist2;
            double lastDist = firstCurveEndPoint.DistanceTo(secondCurveStartPoint);
            double lastDist2 = firstCurveEndPoint.DistanceTo(secondCurveEndPoint);
            bool isLast = lastDist2 < lastDist;

            if (isFirst && isLast)
            {
                return true;
            }

            // Although named eps, this value is a 90 degree limit on the angle between tangents.
            double eps = 90d.DegreesToRadians();
            var firstDir = firstCurve.GetFirstDerivative(firstCurve.StartParam);
            var secondDir = secondCurve.GetFirstDerivative(secondCurve.StartParam);

            var angleToStart = System.Math.Abs(firstDir.GetAngleTo(secondDir));
            var firstDir2 = firstCurve.GetFirstDerivative(firstCurve.EndParam);
            var secondDir2 = secondCurve.GetFirstDerivative(secondCurve.EndParam);
            var angleToLast = System.Math.Abs(firstDir2.GetAngleTo(secondDir2));
            // Otherwise, the tangents at both starts and at both ends must each be less than 90
            // degrees apart.
            if (angleToStart < eps && angleToLast < eps)
            {
                return true;
            }

            return false;
        }
    }
}
