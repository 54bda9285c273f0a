namespace mpSlope.PatternAlgorithm;

using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Model;
using Utils;

/// <summary>Complex perpendicular fill pattern algorithm.</summary>
public class ComplexPerpendicularPatternAlgorithm
{
    /// <summary>
    /// Tolerance on curve distances. Also guards divisions against a zero-length remaining range,
    /// and loosens the bottom range and monotonic checks.
    /// </summary>
    private const double Epsilon = 1e-6;

    // Base plane (World XY) used for all IntersectWith computations
    private static readonly Plane BasePlane = new(Point3d.Origin, Vector3d.ZAxis);


    /// <summary>
    /// Builds a list of perpendicular line segments filling the corridor between
    /// curves which may go in different directions
    /// </summary>
    /// <param name="topCurve">The source curve (curve A / "top").</param>
    /// <param name="bottomCurve">The target curve (curve B / "bottom").</param>
    /// <param name="step">The step between perpendicular lines.</param>
    /// <param name="localToleranceMultiplier">
    /// The percent of target intersection count change allowed when splitting segments.
    /// 0 = perfect perpendicularity, 3 = 3% imperfection, higher = more aggressive splitting.
    /// </param>
    /// <returns>The list of <see cref="LineData"/>.</returns>
    public List<LineData> Build(Curve topCurve, Curve bottomCurve, double step,
        double localToleranceMultiplier = 3.0)
    {
        // A curve without bounds cannot be centred, so nothing is built.
        if (topCurve.Bounds is null || bottomCurve.Bounds is null)
            return [];

        // Center curves at origin to avoid floating point precision issues
        Extents3d topBox = topCurve.Bounds.Value;
        Extents3d bottomBox = bottomCurve.Bounds.Value;
        // Center the combined box of both curves, so the shift keeps them aligned with each other.
        topBox.AddExtents(bottomBox);
        Point3d center = topBox.MinPoint + ((topBox.MaxPoint - topBox.MinPoint) / 2.0);
        // Z is dropped so the shift stays in the XY plane that all intersections use.
        center = new Point3d(center.X, center.Y, 0);
        Matrix3d centerMatrix = Matrix3d.Displacement(center.GetVectorTo(Point3d.Origin));
        Matrix3d backToStartMatrix = centerMatrix.Inverse();
        // The input curves are changed in place here and moved back below. An exception thrown
        // between these two points leaves them shifted.
        topCurve.TransformBy(centerMatrix);
        bottomCurve.TransformBy(centerMatrix);
        // Build
        List<LineData> result = topCurve.Closed && bottomCurve.Closed
            ? BuildClosed(topCurve, bottomCurve, step, localToleranceMultiplier)
            : BuildNotClosed(topCurve, bottomCurve, step, localToleranceMultiplier);
        // Back to source
        topCurve.TransformBy(backToStartMatrix);
        bottomCurve.TransformBy(backToStartMatrix);
        // Result points were computed in the shifted frame, so they are moved back with the same
        // inverse matrix.
        foreach (LineData lineData in result)
        {
            lineData.TopPoint.Point = lineData.TopPoint.Point.TransformBy(backToStartMatrix);
            lineData.BottomPoint.Point = lineData.BottomPoint.Point.TransformBy(backToStartMatrix);
        }

        return result;
    }

    private List<LineData> BuildClosed(Curve topCurve, Curve bottomCurve, double step,
        double localToleranceMultiplier = 3.0)
    {
        var result = new List<LineData>();

        // The closed-curve ranges walk both curves by increasing distance, so the bottom curve is
        // reversed in place when its direction differs. It is not reversed back.
        bool bothCurvesHaveSameDirection = GeometryUtils.IsBothCurvesHaveSameDirection(topCurve, bottomCurve);
        if (!bothCurvesHaveSameDirection)
            bottomCurve.ReverseCurve();

        var tpStart = new PointData(0, topCurve.StartParam, topCurve.StartPoint,
            topCurve.GetFirstDerivative(topCurve.StartParam));
        var tpEnd = new PointData(GeometryUtils.GetCurveLength(topCurve), topCurve.EndParam, topCurve.EndPoint,
            topCurve.GetFirstDerivative(topCurve.EndParam));
        var bpStart = new PointData(0, bottomCurve.StartParam, bottomCurve.StartPoint,
            bottomCurve.GetFirstDerivative(bottomCurve.StartParam));
        var bpEnd = new PointData(GeometryUtils.GetCurveLength(bottomCurve), bottomCurve.EndParam, bottomCurve.EndPoint,
            bottomCurve.GetFirstDerivative(bottomCurve.EndParam));

        // Default span: from the top start to the bottom end, with each end projected onto the
        // other curve. The closed curves are treated as one strip that wraps around.
        PointData fromTp = tpStart, fromBp = new PointData(tpStart.Point, bottomCurve), toBp = bpEnd, toTp = new PointData(bpEnd.Point, topCurve);
        // If a projection lands on the curve's own endpoint, the wrap split would be empty. Then
        // both curves are used whole, from start to end.
        bool endsAtSamePoint = fromTp.Point == toTp.Point || fromBp.Point == toBp.Point;
        if (endsAtSamePoint) // use the curves' own endpoints
        {
            fromTp = tpStart;
            fromBp = bpStart;
            toBp = bpEnd;
            toTp = tpEnd;
        }

        // A range of zero or negative length on the top curve yields no lines.
        if (fromTp.DistOnCurve >= toTp.DistOnCurve)
            return result;

        result.AddRange(BuildHybridRange(topCurve, bottomCurve,
            fromTp, toTp,
            fromBp, toBp,
            step, localToleranceMultiplier));

        // The second range covers the wrapped part, from the bottom end back to the top end.
        List<LineData> secondRange = [];
        if (!endsAtSamePoint)
        {
            // The last line of the first range seeds the interpolation. Its bottom is reset to the
            // bottom start, where the wrapped range begins.
            LineData anchor = result.Last().Clone();
            anchor.BottomPoint.DistOnCurve = 0;
            anchor.BottomPoint.ParameterOnCurve = bottomCurve.StartParam;
            secondRange = BuildHybridRange(topCurve, bottomCurve,
                toTp, tpEnd,
                bpStart, fromBp, step, localToleranceMultiplier, anchor);
        }

        result.AddRange(secondRange);
        // The two ranges are made independently, so they are sorted by top distance to give one
        // ordered sequence.
        result.Sort((a, b) => a.TopPoint.DistOnCurve.CompareTo(b.TopPoint.DistOnCurve));
        return result;
    }

    private List<LineData> BuildNotClosed(Curve topCurve, Curve bottomCurve, double step,
        double localToleranceMultiplier = 3.0)
    {
        var tpStart = new PointData(0, topCurve.StartParam, topCurve.StartPoint,
            topCurve.GetFirstDerivative(topCurve.StartParam));
        var tpEnd = new PointData(GeometryUtils.GetCurveLength(topCurve), topCurve.EndParam, topCurve.EndPoint,
            topCurve.GetFirstDerivative(topCurve.EndParam));
        var bpStart = new PointData(0, bottomCurve.StartParam, bottomCurve.StartPoint,
            bottomCurve.GetFirstDerivative(bottomCurve.StartParam));
        var bpEnd = new PointData(GeometryUtils.GetCurveLength(bottomCurve), bottomCurve.EndParam, bottomCurve.EndPoint,
            bottomCurve.GetFirstDerivative(bottomCurve.EndParam));

        // Collects the fan lines from both ends. All of them share the fixed bottom endpoint of
        // their end.
        var fans = new List<LineData>();

        // Scan fan from START endpoints
        bool tpStartAtEndpoint = tpStart.Point == bpStart.Point;
        bool tpEndAtEndpoint = tpEnd.Point == bpEnd.Point;

        PointData scanTpStart;
        PointData scanBpStart;
        if (tpStartAtEndpoint)
        {
            scanTpStart = tpStart; // already at start – nothing to scan
            scanBpStart = bpStart;
        }
        else
        {
            var tpToBp = new LineData(tpStart, bpStart);
            // Returns the top point where the fan stopped. The middle range starts from that
            // point.
            scanTpStart = ScanFan(topCurve, bottomCurve, tpToBp, bpStart,
                fromStart: true, step, fans);
            scanBpStart = bpStart;
        }

        PointData scanTpEnd;
        PointData scanBpEnd;
        if (tpEndAtEndpoint)
        {
            scanTpEnd = tpEnd;
            scanBpEnd = bpEnd;
        }
        else
        {
            var tpEndToBpEnd = new LineData(tpEnd, bpEnd);
            scanTpEnd = ScanFan(topCurve, bottomCurve, tpEndToBpEnd, bpEnd,
                fromStart: false, step, fans);
            scanBpEnd = bpEnd;
        }

        // Check if the middle gap is non-trivial
        if (scanTpStart.DistOnCurve >= scanTpEnd.DistOnCurve)
        {
            fans.Sort((a, b) => a.TopPoint.DistOnCurve.CompareTo(b.TopPoint.DistOnCurve));
            return fans;
        }

        var wholeRange = BuildHybridRange(topCurve, bottomCurve,
            scanTpStart, scanTpEnd,
            scanBpStart, scanBpEnd, step, localToleranceMultiplier);

        fans.AddRange(wholeRange);
        fans.Sort((a, b) => a.TopPoint.DistOnCurve.CompareTo(b.TopPoint.DistOnCurve));
        return fans;
    }


    /// <summary>
    /// Scans from one endpoint of the source curve, extending '<paramref name="fixedBottomPoint"/>' to the target curve.
    /// Stops when the horizontal parallelism property breaks for the first time.
    /// </summary>
    /// <param name="sourceCurve">The source curve.</param>
    /// <param name="targetCurve">The target curve.</param>
    /// <param name="boundaryLine">
    /// The boundary line whose '<see cref="LineData.TopPoint"/>' and '<see cref="LineData.BottomPoint"/>' define
    /// the stop segment (not the infinite line through them).
    /// </param>
    /// <param name="fixedBottomPoint">The boundary bottom point for the generated lines.</param>
    /// <param name="fromStart">True = scan from the source curve start, false = from source curve end.</param>
    /// <param name="step">The scan step.</param>
    /// <param name="fanLines">Output list to accumulate fan lines into.</param>
    /// <returns>The last successful source point (or the start/end point if nothing was added).</returns>
    private static PointData ScanFan(Curve sourceCurve, Curve targetCurve,
        LineData boundaryLine, PointData fixedBottomPoint,
        bool fromStart, double step, List<LineData> fanLines)
    {
        // Walks the source curve in fixed steps from one end. Each accepted point adds a line to
        // the fixed bottom point.
        double sourceLen = GeometryUtils.GetCurveLength(sourceCurve);
        double dist = fromStart ? 0 : sourceLen;
        double dir = fromStart ? 1 : -1;

        PointData lastGood = new(fromStart ? sourceCurve.StartParam : sourceCurve.EndParam, sourceCurve);

        // The walk can end by running past the curve end. In that case the last accepted point is
        // returned.
        while (fromStart ? dist <= sourceLen : dist >= 0)
        {
            // Clamping keeps the last step from leaving the curve when it overshoots the length.
            double paramAtDist = sourceCurve.GetParameterAtDistance(Clamp(dist, 0, sourceLen));
            var curPoint = new PointData(paramAtDist, sourceCurve);

            bool fanPointFound = TryGetFanPoint(curPoint, targetCurve, boundaryLine);
            if (!fanPointFound)
            {
                // Forward scans return the last accepted point. Backward scans return the first
                // rejected point, so the middle range begins just inside the rejection.
                return fromStart ? lastGood : curPoint;
            }

            lastGood = curPoint;
            fanLines.Add(new LineData(curPoint.Clone(), fixedBottomPoint.Clone()));

            dist += dir * step;
        }

        return lastGood;
    }


    /// <summary>
    /// Tries to find a valid fan point on <paramref name="targetCurve"/> for the given source point.
    /// </summary>
    private static bool TryGetFanPoint(PointData source, Curve targetCurve, LineData boundaryLine)
    {
        // The ray is the normal at the source point, with a length of 1 on each side. Only
        // IntersectWith extends it.
        Vector3d perp = GetPerpendicular(source.DirectionAtPoint);
        if (perp.IsZeroLength())
            return false;

        // The perpendicular is normalised, so this segment is 2 units long, centred on the source
        // point.
        using var ray = new Line(source.Point - perp, source.Point + perp);

        // Intersection with target curve
        double? targetDist = GetNearestIntersectionDist(ray, targetCurve, source.Point);

        // Horizontal parallelism: the ray must intersect the boundary segment (not the infinite line)
        Vector3d boundaryDir = boundaryLine.GetDirectionVector();
        if (boundaryDir.IsZeroLength())
            return false;

        using Line boundarySegment = new(boundaryLine.TopPoint.Point, boundaryLine.BottomPoint.Point);
        var hitPoints = new Point3dCollection();
        // ExtendThis extends the ray but limits hits to the actual boundary segment.
        ray.IntersectWith(boundarySegment, Intersect.ExtendThis, BasePlane, hitPoints, IntPtr.Zero, IntPtr.Zero);

        if (hitPoints.Count == 0)
            return false; // ray missed the boundary segment - stop here

        double boundaryDist = double.MaxValue;
        foreach (Point3d hit in hitPoints)
        {
            double d = source.Point.DistanceTo(hit);
            if (d < boundaryDist) boundaryDist = d;
        }

        // Check if found target's intersection is beyond the boundary point
        if (targetDist.HasValue && targetDist.Value <= boundaryDist)
            return false; // stop fan here

        return true;
    }


    /// <summary>
    /// Builds fans + interpolated segments for a portion of another segment.
    /// The <paramref name="anchor"/> line (if not null) defines the starting state
    /// of the interpolation instead of the range start.
    /// </summary>
    private static List<LineData> BuildHybridRange(
        Curve topCurve, Curve bottomCurve,
        PointData topFrom, PointData topTo,
        PointData bottomFrom, PointData bottomTo,
        double step, double localToleranceMultiplier,
        LineData? anchor = null)
    {
        var result = new List<LineData>();
        // Measured along the top curve. The range is split into evenly spaced points, and each one
        // gets a bottom point.
        double rangeLen = topTo.DistOnCurve - topFrom.DistOnCurve;

        if (rangeLen <= Epsilon) return result;

        // At least 2 points are used, so both ends of the range are always present. For example, a
        // length of 10 with a step of 3 gives 3 points, at 0, 5 and 10.
        int subSegmentsCount = Math.Max(2, (int)(rangeLen / step));
        int fanPoints = rangeLen % step == 0 ? 0 : 1;

        bool isForward = bottomTo.DistOnCurve >= bottomFrom.DistOnCurve;
        double bottomMin = Math.Min(bottomFrom.DistOnCurve, bottomTo.DistOnCurve);
        double bottomMax = Math.Max(bottomFrom.DistOnCurve, bottomTo.DistOnCurve);

        // Pre-generate uniform source points across the range
        PointData[] fanPoints2 = new PointData[subSegmentsCount + fanPoints];
        for (int i = 0; i < subSegmentsCount; i++)
        {
            double ratio = i / (double)(subSegmentsCount - 1);
            double srcDist = topFrom.DistOnCurve + (ratio * rangeLen);
            fanPoints2[i] = new PointData(topCurve.GetParameterAtDistance(srcDist), topCurve);
        }

        double lastAnchorDist, lastAnchorBottomDist;
        if (anchor is null)
        {
            lastAnchorDist = fanPoints2[0].DistOnCurve;
            lastAnchorBottomDist = bottomFrom.DistOnCurve;
        }
        else
        {
            lastAnchorDist = anchor.TopPoint.DistOnCurve;
            lastAnchorBottomDist = anchor.BottomPoint.DistOnCurve;
        }

        // Index 0 is the range start. It is only the first anchor and gets no line here.
        int i2 = 1;
        while (i2 < subSegmentsCount)
        {
            PointData p0 = fanPoints2[i2];
            // The tolerance is a percentage of the bottom distance still left to cover. With 40
            // left and a multiplier of 3, the tolerance is 1.2.
            double targetRange = Math.Abs(bottomTo.DistOnCurve - lastAnchorBottomDist);
            double tolerance = targetRange * (localToleranceMultiplier / 100);

            // Try fan line perpendicular
            PointData? fanPointForward = GetPerpendicularOnCurve(p0, bottomCurve);

            // The ideal bottom distance maps top progress linearly onto bottom progress, measured
            // from the last anchor. Halfway along the top gives halfway along the bottom.
            double idealBottomDist = topTo.DistOnCurve - lastAnchorDist > Epsilon
                ? lastAnchorBottomDist + ((p0.DistOnCurve - lastAnchorDist) / (topTo.DistOnCurve - lastAnchorDist) * (bottomTo.DistOnCurve - lastAnchorBottomDist))
                : lastAnchorBottomDist;

            double? actualNearestDist = TryGetNearestDistAtPoint(bottomCurve, p0.Point);

            List<Point3d> crossings = [];
            if (fanPointForward is not null)
                crossings = GetIntersections(topCurve, new Line(p0.Point, fanPointForward.Point));

            // The perpendicular is accepted when all of these hold: it crosses the top curve at
            // most once, lands inside the bottom range, does not move backwards past the last
            // anchor, and lies near either the ideal point or the closest point (the closest-point
            // check allows three times the tolerance).
            bool accepted = fanPointForward is not null
                            && crossings.Count <= 1
                            && fanPointForward.DistOnCurve >= bottomMin - Epsilon && fanPointForward.DistOnCurve <= bottomMax + Epsilon
                            && (isForward
                                ? fanPointForward.DistOnCurve >= lastAnchorBottomDist - Epsilon
                                : fanPointForward.DistOnCurve <= lastAnchorBottomDist + Epsilon)
                            && (Math.Abs(fanPointForward.DistOnCurve - idealBottomDist) <= tolerance
                                || (actualNearestDist is not null && Math.Abs(fanPointForward.DistOnCurve - actualNearestDist.Value) <= tolerance * 3));

            if (accepted)
            {
                result.Add(new LineData(p0, fanPointForward!));
                lastAnchorDist = p0.DistOnCurve;
                lastAnchorBottomDist = fanPointForward!.DistOnCurve;
                i2++;
                continue;
            }

            // Fan failed - find next fan point that fits
            int nextGoodIndex = i2 + 1;
            PointData? nextGoodFan = null;
            while (nextGoodIndex < subSegmentsCount)
            {
                PointData pk = fanPoints2[nextGoodIndex];
                double ratioK = (pk.DistOnCurve - lastAnchorDist) / (topTo.DistOnCurve - lastAnchorDist);
                double idealBottomK = lastAnchorBottomDist + (ratioK * (bottomTo.DistOnCurve - lastAnchorBottomDist));

                actualNearestDist = TryGetNearestDistAtPoint(bottomCurve, pk.Point);
                double nearestErrK = actualNearestDist is not null ? Math.Abs(actualNearestDist.Value - idealBottomK) : 0;
                // If the closest point is more than 70% of the remaining range away from the
                // ideal, it is replaced by the ideal. A zero targetRange gives NaN or infinity
                // here.
                if (nearestErrK / targetRange > 0.7)
                    actualNearestDist = idealBottomK;

                PointData pkBase = fanPoints2[nextGoodIndex];
                PointData? fanK = GetPerpendicularOnCurve(pkBase, bottomCurve);

                List<Point3d> crossingsK = [];
                if (fanK is not null)
                    crossingsK = GetIntersections(topCurve, new Line(pkBase.Point, fanK.Point));

                bool kAccepted = fanK is not null
                                 && crossingsK.Count <= 1
                                 && fanK.DistOnCurve >= bottomMin - Epsilon && fanK.DistOnCurve <= bottomMax + Epsilon
                                 && (isForward
                                     ? fanK.DistOnCurve >= lastAnchorBottomDist - Epsilon
                                     : fanK.DistOnCurve <= lastAnchorBottomDist + Epsilon)
                                 && (Math.Abs(fanK.DistOnCurve - idealBottomK) <= tolerance
                                     || (actualNearestDist is not null && Math.Abs(fanK.DistOnCurve - actualNearestDist.Value) <= tolerance * 3));

                if (kAccepted)
                {
                    nextGoodFan = fanK;
                    break;
                }

                nextGoodIndex++;
            }

            if (nextGoodFan is not null)
            {
                // Linear interpolation
                double bDist = lastAnchorBottomDist;
                double bDistTo = nextGoodFan.DistOnCurve;
                // The points from i2 through nextGoodIndex get evenly spaced bottom distances. The
                // last one lands exactly on the accepted fan point.
                int gapCount = nextGoodIndex - i2 + 1;

                for (int j = i2; j <= nextGoodIndex; j++)
                {
                    double t = gapCount == 0 ? 0 : (j - i2 + 1) / (double)gapCount;
                    double interpolatedDist = bDist + (t * (bDistTo - bDist));
                    PointData interpolatedPoint = new(bottomCurve.GetParameterAtDistance(interpolatedDist), bottomCurve);
                    result.Add(new LineData(fanPoints2[j], interpolatedPoint));
                }

                lastAnchorDist = fanPoints2[nextGoodIndex].DistOnCurve;
                lastAnchorBottomDist = bDistTo;
                i2 = nextGoodIndex + 1;
            }
            else
            {
                // Interpolate all remaining segments to the end point
                int gapCount = subSegmentsCount - i2;
                double bDist = lastAnchorBottomDist;
                double bDistTo = bottomTo.DistOnCurve;

                for (int j = i2; j < subSegmentsCount; j++)
                {
                    double t = gapCount == 0 ? 0 : (j - i2 + 1) / (double)gapCount;
                    double interpolatedDist = bDist + (t * (bDistTo - bDist));
                    PointData interpolatedPoint = new(bottomCurve.GetParameterAtDistance(interpolatedDist), bottomCurve);
                    result.Add(new LineData(fanPoints2[j], interpolatedPoint));
                }

                break;
            }
        }

        return result;
    }


    /// <summary>
    /// Returns the point where a perpendicular ray going out <paramref name="source"/> crosses <paramref name="targetCurve"/>.
    /// Returns null if there is no intersection.
    /// </summary>
    private static PointData? GetPerpendicularOnCurve(PointData source, Curve targetCurve)
    {
        try
        {
            Vector3d perp = GetPerpendicular(source.DirectionAtPoint);
            if (perp.IsZeroLength()) return null;

            using var ray = new Line(source.Point - perp, source.Point + perp);
            var pts = new Point3dCollection();
            // ExtendArgument extends the ray against the target curve
            targetCurve.IntersectWith(ray, Intersect.ExtendArgument, BasePlane, pts, IntPtr.Zero, IntPtr.Zero);

            if (pts.Count == 0)
                return null;

            // Pick the nearest intersection
            Point3d best = default;
            double bestDist = double.MaxValue;
            foreach (Point3d p in pts)
            {
                double d = source.Point.DistanceTo(p);
                if (d < bestDist) { bestDist = d; best = p; }
            }

            return new PointData(best, targetCurve);
        }
        catch
        {
            return null;
        }
    }


    /// <summary>
    /// Returns the distance from <paramref name="from"/> to the nearest intersection of <paramref name="curve"/>
    /// with the extended <paramref name="ray"/>.
    /// Returns null if no intersection found.
    /// </summary>
    private static double? GetNearestIntersectionDist(Line ray, Curve curve, Point3d from)
    {
        var pts = new Point3dCollection();
        curve.IntersectWith(ray, Intersect.ExtendArgument, BasePlane, pts, IntPtr.Zero, IntPtr.Zero);
        if (pts.Count == 0) return null;

        double best = double.MaxValue;
        foreach (Point3d p in pts)
        {
            double d = from.DistanceTo(p);
            if (d < best) best = d;
        }

        return best;
    }


    /// <summary>
    /// Returns all intersection points between <paramref name="curve"/> and <paramref name="secondCurve"/>.
    /// </summary>
    /// <param name="curve">The current curve.</param>
    /// <param name="secondCurve">The second curve.</param>
    /// <returns>List of intersection points.</returns>
    private static List<Point3d> GetIntersections(Curve curve, Curve secondCurve)
    {
        var pts = new Point3dCollection();
        curve.IntersectWith(secondCurve, Intersect.OnBothOperands, BasePlane, pts, IntPtr.Zero, IntPtr.Zero);
        if (pts.Count == 0) return new List<Point3d>();

        var list = new List<Point3d>();
        foreach (Point3d p in pts) list.Add(p);
        return list;
    }

    private static double? TryGetNearestDistAtPoint(Curve curve, Point3d pointToGetNearestPointDist)
    {
        // The closest point is taken without extension, so the result always lies on the curve.
        // Failures return null.
        try { return curve.GetDistAtPoint(curve.GetClosestPointTo(pointToGetNearestPointDist, extend: false)); }
        catch { return null; }
    }


    /// <summary>
    /// Returns a vector perpendicular to <paramref name="tangent"/>.
    /// </summary>
    /// <param name="tangent">The tangent.</param>
    /// <returns>Perpendicular vector.</returns>
    private static Vector3d GetPerpendicular(Vector3d tangent)
    {
        // A zero tangent returns Z. Callers check for a zero vector, so they still cast a ray
        // along Z.
        if (tangent.IsZeroLength()) return Vector3d.ZAxis;
        // Rotating 90° counterclockwise in XY gives the left normal for the curve's direction.
        return new Vector3d(-tangent.Y, tangent.X, 0).GetNormal();
    }

    private static double Clamp(double v, double lo, double hi) => Math.Max(lo, Math.Min(hi, v));
}
