/*
 * Geometry helpers for the slope pattern. They find the nearest point, sample a curve into a 2D
 * outline, measure a curve's length, cut out the part of a curve between two points, and decide
 * whether two curves run the same way. The direction test first uses a signed-area orientation
 * check on sampled points. It falls back to comparing endpoints and tangents when a curve is open
 * or looks straight.
 */
using System;
using System.Collections.Generic;
using HostMgd.ApplicationServices;
using solnoriaSlope.Settings;
using ModPlus_nanoCAD.Extensions;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using ModPlusAPI;

namespace solnoriaSlope.Utils;

public static class GeometryUtils
{
    /// <summary>
    /// An absolute value of the signed area sum at or below this is treated as a straight
    /// (collinear) curve.
    /// </summary>
    private const double ClockwiseAreaEpsilon = 1e-8;
    private const int DirectionSampleCount = 30;

    /// <summary>
    /// Returns the point with the smallest distance; if the collection is empty, Point3d.Origin is
    /// returned.
    /// </summary>
    public static Point3d GetClosestPoint(Point3d point, Point3dCollection points)
    {
        double min = double.MaxValue;
        Point3d res = Point3d.Origin;
        foreach (Point3d point3d in points)
        {
            double r = point3d.DistanceTo(point);
            if (r < min)
            {
                min = r;
                res = point3d;
            }
        }

        return res;
    }

    /// <summary>
    /// Samples the curve every half pattern step. For example, a step of 2 on a curve of length 3.5
    /// gives points at distances 1, 2 and 3, plus the start point and the end point. For a
    /// polyline, every vertex passed between samples is inserted so corners are kept. A closed
    /// polyline also gets vertex 0 again before the end point, and a Line yields only its two end
    /// points.
    /// </summary>
    public static List<Point2d> GetDefiningPointsFromCurve(Curve curve)
    {
        List<Point2d> pointsPath = new List<Point2d>();

        double delta = CurrentSettings.PatternSettings.PatternStep / 2;
        double length = GetCurveLength(curve);

        pointsPath.Add(curve.StartPoint.ConvertTo2d());
        if (curve is Polyline polyline)
        {
            int lastSegmentIndex = 0;

                for (double d = delta; d < length; d += delta)
                {
                    Point3d point = polyline.GetPointAtDist(d);
                    double paramAtDist = polyline.GetParameterAtDistance(d);

                    // The integer part of the parameter is the index of the segment; each step
                    // past lastSegmentIndex means a vertex was crossed, and that vertex is added
                    // before the sample.
                    while ((int)paramAtDist > lastSegmentIndex)
                    {
                        lastSegmentIndex++;
                        pointsPath.Add(polyline.GetPoint2dAt(lastSegmentIndex));
                    }

                    pointsPath.Add(point.ConvertTo2d());
                }

            if (polyline.Closed)
            {
                pointsPath.Add(polyline.GetPoint2dAt(0));
            }
        }
        else
        {
            if (curve is Line line)
            {
                pointsPath.Add(line.EndPoint.ConvertTo2d());
                return pointsPath;
            }

            for (double d = delta; d < length; d += delta)
            {
                Point3d point = curve.GetPointAtDist(d);
                pointsPath.Add(point.ConvertTo2d());
            }
        }

        pointsPath.Add(curve.EndPoint.ConvertTo2d());
        return pointsPath;
    }

    public static double GetCurveLength(Curve curve)
    {
        // Uses distances at the start and end parameters rather than a length property, so it
        // works for any curve type.
        return curve.GetDistanceAtParameter(curve.EndParam) - curve.GetDistanceAtParameter(curve.StartParam);
    }

    /// <summary>
    /// Sorts the two parameters before splitting. With one piece that piece is used. With two
    /// pieces, the first is used, or the second if the points were given in reverse order. With
    /// three or more, piece index 1 is used. Any exception gives false and null.
    /// </summary>
    public static bool TrySplitCurveByPoints(Curve curve, Point3d firstPoint, Point3d secondPoint, out Curve splitCurve)
    {
        try
        {
            double firstParam = curve.GetParameterAtPoint(firstPoint);
            double secondParam = curve.GetParameterAtPoint(secondPoint);

            bool isReversed = firstParam > secondParam;

            DBObjectCollection resultCollection = curve.GetSplitCurves(new DoubleCollection
            {
                Math.Min(firstParam, secondParam),
                Math.Max(firstParam, secondParam)
            });

            if (resultCollection.Count == 0)
            {
                splitCurve = null;
                return false;
            }

            if (resultCollection.Count == 1)
            {
                splitCurve = (Curve)resultCollection[0];
            }
            else if (resultCollection.Count == 2)
            {
                int index = isReversed ? 1 : 0;
                splitCurve = (Curve)resultCollection[index];
            }
            else
            {
                int index = 1; //берем вторую компоненту, так как она всегда будет между введенными точками
                splitCurve = (Curve)resultCollection[index];
            }

            return true;
        }
        catch
        {
            splitCurve = null;
            return false;
        }
    }

    public static bool IsBothCurvesHaveSameDirection(Curve firstCurve, Curve secondCurve)
    {
        bool isClockwiseFirst = IsClockwise(firstCurve, out bool isCollinearFirst);
        bool isClockwiseSecond = IsClockwise(secondCurve, out bool isCollinearSecond);

        // The signed-area test is used only when both curves are closed and neither looks
        // straight; in every other case the endpoint and tangent test decides.
        bool isCollinear = isCollinearFirst || isCollinearSecond;
        bool isNotClosed = !(firstCurve.Closed && secondCurve.Closed);

        if (isCollinear || isNotClosed)
            return IsCurveDirectionRight(firstCurve, secondCurve);

        return isClockwiseFirst == isClockwiseSecond;
    }

    /// <summary>
    /// Takes the start point, 28 interior points evenly spaced by parameter, and the end point; for
    /// an open curve the start point is added again to close the polygon. The sum of (x2−x1)(y2+y1)
    /// is negative for a counterclockwise square, so a positive sum means clockwise.
    /// </summary>
    private static bool IsClockwise(Curve curve, out bool isCollinear)
    {
        const double epsilon = ClockwiseAreaEpsilon;
        const int sampleCount = DirectionSampleCount;

        List<Point3d> points = new List<Point3d>();
        points.Add(curve.StartPoint);

        double startParam = curve.StartParam;
        double endParam = curve.EndParam;

        for (int i = 1; i < sampleCount - 1; i++)
        {
            double param = startParam + (endParam - startParam) * i / sampleCount;
            points.Add(curve.GetPointAtParameter(param));
        }

        points.Add(curve.EndPoint);
        if (!curve.Closed)
        {
            points.Add(curve.StartPoint);
        }

        double area = 0;

        for (int i = 0; i < points.Count; i++)
        {
            Point3d current = points[i];
            Point3d next = points[(i + 1) % points.Count];
            area += (next.X - current.X) * (next.Y + current.Y);
        }

        // For a Line or a near-zero area, orientation is not defined, so the direction is taken
        // from the sign of X from start to end and the curve is marked collinear.
        if (Math.Abs(area) <= epsilon || curve is Line)
        {
            Vector3d rightVector = curve.StartPoint.GetVectorTo(curve.EndPoint);
            isCollinear = true;
            return rightVector.X > 0;
        }


        isCollinear = false;
        return area > 0;
    }

    /// <summary>
    /// Returns true when the first curve's start is nearer the second's start and its end nearer
    /// the second's end. Otherwise it returns true only if the tangents at both starts and at both
    /// ends differ by less than 90 degrees. For example, two parallel lines drawn the same way pass
    /// the first check.
    /// </summary>
    private static bool IsCurveDirectionRight(Curve firstCurve, Curve secondCurve)
    {
        Point3d firstCurveStartPoint = firstCurve.StartPoint;
        Point3d firstCurveEndPoint = firstCurve.EndPoint;

        Point3d secondCurveStartPoint = secondCurve.StartPoint;
        Point3d secondCurveEndPoint = secondCurve.EndPoint;

        double startStartDistance = firstCurveStartPoint.DistanceTo(secondCurveStartPoint);
        double startEndDistance = firstCurveStartPoint.DistanceTo(secondCurveEndPoint);
        bool isStartDirectionRight = startStartDistance < startEndDistance;

        double endStartDistance = firstCurveEndPoint.DistanceTo(secondCurveStartPoint);
        double endEndDistance = firstCurveEndPoint.DistanceTo(secondCurveEndPoint);
        bool isEndDirectionRight = endEndDistance < endStartDistance;

        if (isStartDirectionRight && isEndDirectionRight)
            return true;

        double maxAngle =90d.DegreesToRadians();

        Vector3d firstCurveStartDerivative = firstCurve.GetFirstDerivative(firstCurve.StartParam);
        Vector3d secondCurveStartDerivative = secondCurve.GetFirstDerivative(secondCurve.StartParam);
        double startAngle = Math.Abs(firstCurveStartDerivative.GetAngleTo(secondCurveStartDerivative));

        Vector3d firstCurveEndDerivative = firstCurve.GetFirstDerivative(firstCurve.EndParam);
        Vector3d secondCurveEndDerivative = secondCurve.GetFirstDerivative(secondCurve.EndParam);
        double endAngle = Math.Abs(firstCurveEndDerivative.GetAngleTo(secondCurveEndDerivative));

        if (startAngle < maxAngle && endAngle < maxAngle)
            return true;

        return false;
    }
}
