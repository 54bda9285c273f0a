using RenbeRia.Models;
using RenbeRia.Utils;
using mprApartmentViews.Enums;
using System;
using System.Collections.Generic;
using System.Linq;

namespace mprApartmentViews.Helpers
{
    /// <summary>
    /// Provides geometry utility methods.
    /// </summary>
    public static class GeometryHelper
    {
        /// <summary>
        /// Create extended copy of curve
        /// </summary>
        /// <param name="curve">Curve</param>
        /// <param name="end">Curve end: Start with 0. <see cref="CurveEnd"/></param>
        /// <param name="extensionValue">Curve extension value</param>
        public static Autodesk.Revit.DB.Curve GetExtendedCurve(
            Autodesk.Revit.DB.Curve curve,
            CurveEnd end,
            double extensionValue = 1)
        {
            // Only lines and arcs are extended; any other curve type comes back as the same
            // instance, unextended.
            return curve switch
            {
                Autodesk.Revit.DB.Line li => ExtendLine(li, end, extensionValue),
                Autodesk.Revit.DB.Arc a => ExtendArc(a, end, extensionValue),
                _ => curve
            };
        }

        /// <summary>
        /// Shortens or extends the specified arc so it reaches the specified target point.
        /// </summary>
        public static Autodesk.Revit.DB.Arc GetArcTrimmedOrExtended(
            Autodesk.Revit.DB.Arc arc, Autodesk.Revit.DB.XYZ targetPoint)
        {
            var center = arc.Center;
            var xDir = arc.XDirection;
            var yDir = arc.YDirection;
            var radius = arc.Radius;

            var p0 = arc.GetEndPoint(0);
            var p1 = arc.GetEndPoint(1);

            // Parameter angles of the arc endpoints
            var angle0 = Math.Atan2((p0 - center).DotProduct(yDir), (p0 - center).DotProduct(xDir));
            // Atan2 yields angles in (-π, π], so when the end angle falls below the start angle
            // the arc wraps past π and the end is moved up one turn to keep the range increasing.
            var angle1 = Math.Atan2((p1 - center).DotProduct(yDir), (p1 - center).DotProduct(xDir));
            if (angle0 > angle1)
                angle1 += 2 * Math.PI;

            // Parameter angle of the target point
            var delta = targetPoint - center;
            // The target angle is brought within ±π of the endpoint it replaces, and the wrap check
            // below still keeps the range increasing after the chosen endpoint is replaced.
            var targetAngle = Math.Atan2(delta.DotProduct(yDir), delta.DotProduct(xDir));

            // Replace whichever endpoint is closer to the target with the target angle
            if (p0.DistanceTo(targetPoint) < p1.DistanceTo(targetPoint))
                angle0 = targetAngle + (2 * Math.PI * Math.Round((angle0 - targetAngle) / (2 * Math.PI)));
            else
                angle1 = targetAngle + (2 * Math.PI * Math.Round((angle1 - targetAngle) / (2 * Math.PI)));

            // Ensure the (possibly new) range is valid
            if (angle0 > angle1)
                angle1 += 2 * Math.PI;

            // Both angles are measured against the arc's own XDirection and YDirection, so the new
            // arc keeps the same center, radius and orientation.
            return Autodesk.Revit.DB.Arc.Create(center, radius, angle0, angle1, xDir, yDir);
        }

        /// <summary>
        /// Checks if a point is inside a curve loop.
        /// </summary>
        public static bool IsPointInsideCurveLoop(Autodesk.Revit.DB.XYZ point, Autodesk.Revit.DB.CurveLoop loop)
        {
            var intersectionCount = 0;
            // The slightly tilted ray lowers the chance of it running exactly along an
            // axis-aligned edge or through a vertex, which would count one crossing twice or not
            // at all.
            var ray = new Autodesk.Revit.DB.XYZ(1, 0.123456789, 0).Normalize();
            // The ray is only 1000 ft long, so any loop edge that lies farther away along the ray
            // is never counted.
            var line = Autodesk.Revit.DB.Line.CreateBound(point, point + (ray * 1000));
            foreach (var curve in loop)
            {
                if (curve.IsIntersectCurve(line))
                    intersectionCount++;
            }

            // Even-odd rule: an odd number of crossings means the point is inside. A crossing
            // exactly at a shared vertex can be counted once for each curve that meets there.
            return intersectionCount % 2 == 1;
        }

        private static Autodesk.Revit.DB.Line ExtendLine(Autodesk.Revit.DB.Line line, CurveEnd end, double extension)
        {
            var p0 = line.GetEndPoint(0);
            var p1 = line.GetEndPoint(1);
            var dir = line.Direction;

            // The extension is applied along the line's own direction, so a Start extension pushes
            // p0 backwards and an End extension pushes p1 forwards. For example, a 10 ft line
            // extended by 1 at End becomes 11 ft long.
            return end == CurveEnd.Start
                ? Autodesk.Revit.DB.Line.CreateBound(p0 - (dir * extension), p1)
                : Autodesk.Revit.DB.Line.CreateBound(p0, p1 + (dir * extension));
        }

        private static Autodesk.Revit.DB.Arc ExtendArc(Autodesk.Revit.DB.Arc arc, CurveEnd end, double extension)
        {
            if (arc == null)
                throw new ArgumentNullException(nameof(arc));

            var center = arc.Center;
            var r = arc.Radius;

            var p0 = arc.GetEndPoint(0);
            // The local frame is rebuilt so that angle 0 is the start point. Because of this, the
            // new start angle is simply -deltaAngle or 0, and the end angle is the sweep of the
            // original arc.
            var xDir = (p0 - center).Normalize();
            var yDir = arc.Normal.CrossProduct(xDir).Normalize();

            var p1 = arc.GetEndPoint(1);

            // Angle of the end point in radians [0, 2π)
            var delta = p1 - center;
            var currentAngle = Math.Atan2(
                delta.DotProduct(yDir),
                delta.DotProduct(xDir));

            // The sweep is normalized to [0, 2π) so that the end angle lies after the start. A
            // full-circle arc would therefore read as 0.
            if (currentAngle < 0)
                currentAngle += 2 * Math.PI;

            // Dividing arc length by radius gives the angle to add. For example, an extension of 1
            // ft on a 5 ft radius adds 0.2 rad.
            var deltaAngle = extension / r;

            var newStart = end == CurveEnd.Start ? -deltaAngle : 0;
            var newEnd = end == CurveEnd.End ? currentAngle + deltaAngle : currentAngle;

            return Autodesk.Revit.DB.Arc.Create(center, r, newStart, newEnd, xDir, yDir);
        }

        /// <summary>
        /// Returns a unit vector pointing from the curve midpoint toward the midpoint of the
        /// curve offset by 1 ft in the XY plane. Returns <c>null</c> if the direction cannot
        /// be determined.
        /// </summary>
        public static Autodesk.Revit.DB.XYZ GetOutwardNormal(Autodesk.Revit.DB.Curve curve)
        {
            // The parameter 0.5 is normalized, so this is the middle of the parameter range. That
            // is the midpoint by length only for lines and arcs.
            var mid = curve.Evaluate(0.5, true);

            // Probe at 1 ft perpendicular to the curve
            var probe = curve.CreateOffset(1.0, Autodesk.Revit.DB.XYZ.BasisZ);
            var probePoint = probe.Evaluate(0.5, true);

            var diff = probePoint - mid;
            var length = diff.GetLength();
            // A zero-length difference cannot be normalized, so null is returned instead; callers
            // must check for it.
            if (length <= 0.0001)
                return null;

            return diff.Normalize();
        }

        public static bool AreCurvesParallel(Autodesk.Revit.DB.Curve curve1, Autodesk.Revit.DB.Curve curve2)
        {
            switch (curve1)
            {
                // Only the plan positions of the centers are compared, so arcs of different radius
                // or at different elevations still count as parallel.
                case Autodesk.Revit.DB.Arc arc when curve2 is Autodesk.Revit.DB.Arc arc2:
                    // Concentric arcs are treated as parallel
                    return GetPlanVector(arc2.Center, arc.Center).GetLength()
                        <= 0.0001;
                case Autodesk.Revit.DB.Line line when curve2 is Autodesk.Revit.DB.Line line2:
                    return GeometryUtils.IsParallelTo(line, line2, 1e-09);
                default:
                    // A mixed line/arc pair is never treated as parallel.
                    return false;
            }
        }

        /// <summary>
        /// Signed offset of another boundary segment's outer face from this segment's line, measured
        /// along the given outward normal: positive when that face lies outside this segment.
        /// </summary>
        public static double GetOutwardCenterOffset(
            Autodesk.Revit.DB.Curve segmentCurve,
            Autodesk.Revit.DB.XYZ basePoint,
            Autodesk.Revit.DB.XYZ outwardNormal,
            Autodesk.Revit.DB.Curve candidateCurve)
        {
            if (segmentCurve is Autodesk.Revit.DB.Arc arc && candidateCurve is Autodesk.Revit.DB.Arc candidateArc)
            {
                // For two arcs the radii are compared, signed by the side on which the
                // base point lies from the arc center relative to the outward normal.
                var centerSide = GetPlanVector(arc.Center, basePoint).Normalize();
                // Whether the outward normal points away from the center decides which sign means
                // farther out. For example, on a convex side, radii of 5 and 5.5 give +0.5.
                var scale = centerSide.DotProduct(outwardNormal) > 0 ? 1.0 : -1.0;
                return scale * (candidateArc.Radius - arc.Radius);
            }

            // For lines and mixed pairs this is the offset of the candidate's midpoint along the
            // normal, so any part of the run that is out of plane also feeds into the result.
            return (candidateCurve.Evaluate(0.5, true) - basePoint).DotProduct(outwardNormal);
        }

        /// <summary>
        /// Returns a copy of the curve translated along Z so it lies on the plane z = elevation,
        /// or <c>null</c> if the curve's endpoints don't share a Z value or is an arc with an axis
        /// other than exactly vertical (i.e. not a flat, floor-plan arc).
        /// </summary>
        public static Autodesk.Revit.DB.Curve FlattenToElevation(Autodesk.Revit.DB.Curve curve, double elevation)
        {
            var z = curve.GetEndPoint(0).Z;
            if (Math.Abs(curve.GetEndPoint(1).Z - z) > 0.0001)
                return null;

            // Either a normal of +Z or -Z is accepted, which means an arc lying flat in either
            // winding passes this check.
            if (curve is Autodesk.Revit.DB.Arc arc && Math.Abs(Math.Abs(arc.Normal.Z) - 1) > 0.0001)
                return null;

            var transform = Autodesk.Revit.DB.Transform.CreateTranslation(new Autodesk.Revit.DB.XYZ(0, 0, elevation - z));
            return curve.CreateTransformed(transform);
        }

        /// <summary>
        /// Trims the face line down to the part of its projection onto the segment line that lies
        /// within the segment line's extent, keeping the face line's offset from the segment line.
        /// Returns <c>false</c> if that overlap is not longer than the tolerance.
        /// </summary>
        public static bool TryTrimLineToRunOverlap(
            Autodesk.Revit.DB.Line faceLine,
            Autodesk.Revit.DB.Line segmentLine,
            double shortCurveTolerance,
            out Autodesk.Revit.DB.Curve trimmed)
        {
            trimmed = null;

            var lineDir = segmentLine.Direction;
            var origin = segmentLine.GetEndPoint(0);
            // Both projections are taken relative to the start of the segment line, so 0 is its
            // start point and lineLength is its end.
            var (faceMin, faceMax) = ProjectOntoDirection(faceLine, origin, lineDir);
            var lineLength = segmentLine.Length;

            // Clamped to [0, lineLength]
            var overlapMin = Math.Max(0, faceMin);
            var overlapMax = Math.Min(lineLength, faceMax);
            if (overlapMax - overlapMin <= shortCurveTolerance)
                return false;

            // Offset of the face line from the segment line
            var pt0 = faceLine.GetEndPoint(0);
            // Despite its name, this value is the distance along the segment line's direction.
            // Subtracting that projection leaves the perpendicular offset.
            var perpendicularOffset = (pt0 - origin).DotProduct(lineDir);
            var offset = pt0 - (origin + (lineDir * perpendicularOffset));
            trimmed = Autodesk.Revit.DB.Line.CreateBound(
                origin + (lineDir * overlapMin) + offset,
                origin + (lineDir * overlapMax) + offset);
            return true;
        }

        /// <summary>
        /// Builds an arc concentric with <paramref name="segmentArc"/> with the radius of
        /// <paramref name="wallArc"/> offset by <paramref name="halfWidth"/> toward the side
        /// given by <paramref name="outwardNormal"/>, limited to the angular span shared by
        /// both arcs. Returns <c>false</c> if the radius or the resulting arc is too small.
        /// </summary>
        public static bool TryBuildTrimmedConcentricFaceArc(
            Autodesk.Revit.DB.Arc segmentArc,
            Autodesk.Revit.DB.Arc wallArc,
            double halfWidth,
            Autodesk.Revit.DB.XYZ outwardNormal,
            double shortCurveTolerance,
            out Autodesk.Revit.DB.Curve trimmed)
        {
            trimmed = null;

            var center = segmentArc.Center;
            var segmentBasePoint = segmentArc.Evaluate(0.5, true);
            // The midpoint decides which side of the center the segment lies on. Comparing that
            // with the outward normal gives the sign for the half width.
            var centerDirection = GetPlanVector(center, segmentBasePoint).Normalize();
            var scale = centerDirection.DotProduct(outwardNormal) > 0 ? 1.0 : -1.0;

            // For example, a wall radius of 10 with a half width of 0.5 gives 10.5 when the
            // outward normal points away from the center, and 9.5 otherwise.
            var offsetRadius = wallArc.Radius + (scale * halfWidth);
            if (offsetRadius <= 0.0001)
                return false;

            var xDir = segmentArc.XDirection;
            var yDir = segmentArc.YDirection;

            double Angle(Autodesk.Revit.DB.XYZ point)
            {
                var v = GetPlanVector(center, point);
                return Math.Atan2(v.DotProduct(yDir), v.DotProduct(xDir));
            }

            // The end angle must be greater than the start angle
            var angleRaw1 = Angle(segmentArc.GetEndPoint(0));
            var angleRaw2 = Angle(segmentArc.GetEndPoint(1));
            // This is the same wrap fix used for the segment's own angles, with a small margin so
            // that nearly equal angles are also pushed a full turn up.
            if (angleRaw2 <= angleRaw1 + 0.0001)
                angleRaw2 += 2 * Math.PI;

            var anchor = (angleRaw1 + angleRaw2) / 2;

            double NormalizeNear(Autodesk.Revit.DB.XYZ point)
            {
                var a = Angle(point);
                while (a < anchor - Math.PI)
                    a += 2 * Math.PI;
                while (a >= anchor + Math.PI)
                    a -= 2 * Math.PI;

                return a;
            }

            // wallArc's endpoint angles are brought within ±π of segmentArc's middle angle
            // so the overlap below is computed in the same range.
            var wallAngle1 = NormalizeNear(wallArc.GetEndPoint(0));
            var wallAngle2 = NormalizeNear(wallArc.GetEndPoint(1));

            // Clamped to this arc's own span
            var newStartAngle = Math.Max(angleRaw1, Math.Min(wallAngle1, wallAngle2));
            var newEndAngle = Math.Min(angleRaw2, Math.Max(wallAngle1, wallAngle2));
            // The arc length is the angle span multiplied by the radius. An empty overlap gives a
            // span that is zero or negative, so it is rejected here as well.
            if ((newEndAngle - newStartAngle) * offsetRadius <= shortCurveTolerance)
                return false;

            trimmed = Autodesk.Revit.DB.Arc.Create(center, offsetRadius, newStartAngle, newEndAngle, xDir, yDir);
            return true;
        }

        /// <summary>
        /// Plain 2D component of the XY-axis-aligned line from <paramref name="startPoint"/>
        /// to <paramref name="endPoint"/>.
        /// </summary>
        public static Autodesk.Revit.DB.XYZ GetPlanVector(
            Autodesk.Revit.DB.XYZ startPoint, Autodesk.Revit.DB.XYZ endPoint)
        {
            return new Autodesk.Revit.DB.XYZ(
                endPoint.X - startPoint.X,
                endPoint.Y - startPoint.Y,
                0);
        }

        /// <summary>
        /// Twice the signed area (shoelace sum) of the polygon defined by
        /// <paramref name="points"/>. Positive for counter-clockwise (in XY), negative for
        /// clockwise.
        /// </summary>
        public static double GetDoubledSignedArea(IList<Autodesk.Revit.DB.XYZ> points)
        {
            var sum = 0.0;
            for (var i = 0; i < points.Count; i++)
            {
                var current = points[i];
                var next = points[(i + 1) % points.Count];
                // The last point wraps back to the first, so the list must not repeat its first
                // point at the end. An empty list returns 0.
                sum += (current.X * next.Y) - (next.X * current.Y);
            }

            return sum;
        }

        /// <summary>
        /// Whether two curves overlap along their run. Curves that are not both lines are
        /// always considered overlapping; for two lines, the overlap of their projections onto
        /// the first line's direction must be longer than 50 mm.
        /// </summary>
        public static bool RunsOverlap(Autodesk.Revit.DB.Curve a, Autodesk.Revit.DB.Curve b)
        {
            if (a is not Autodesk.Revit.DB.Line lineA || b is not Autodesk.Revit.DB.Line lineB)
                return true;

            var dir = lineA.Direction;
            var origin = lineA.GetEndPoint(0);

            var (minA, maxA) = ProjectOntoDirection(lineA, origin, dir);
            var (minB, maxB) = ProjectOntoDirection(lineB, origin, dir);

            var overlapLength = Math.Min(maxA, maxB) - Math.Max(minA, minB);

            // The overlap must be strictly longer than 50 mm. Lines that only touch end to end or
            // run disjoint give a length of zero or less.
            return overlapLength > 50.MmToFt();
        }

        /// <summary>
        /// Closes the corner between two curves by moving the end of the first one and the
        /// start of the second one to the intersection point of their extended copies.
        /// Returns <c>false</c> if the extended curves don't intersect.
        /// </summary>
        public static bool TryCloseCorner(
            Autodesk.Revit.DB.Curve first,
            Autodesk.Revit.DB.Curve second,
            out Autodesk.Revit.DB.Curve newFirst,
            out Autodesk.Revit.DB.Curve newSecond)
        {
            newFirst = first;
            newSecond = second;

            // A 100 ft extension lets corners whose meeting point lies well beyond either curve
            // still be found. Only the facing ends are extended.
            var extendedFirst = GetExtendedCurve(first, CurveEnd.End, 100).CreateTransformed(Autodesk.Revit.DB.Transform.Identity);
            var extendedSecond = GetExtendedCurve(second, CurveEnd.Start, 100).CreateTransformed(Autodesk.Revit.DB.Transform.Identity);

            List<CurveIntersectionPoint> intersections;
            try
            {
                // An exception from the intersection test is treated the same as no intersection.
                if (!extendedFirst.IsIntersectCurve(extendedSecond, out intersections))
                    return false;
            }
            catch (Exception)
            {
                return false;
            }

            if (!intersections.Any())
                return false;

            // Only the first intersection is used. When there are several, such as a line crossing
            // an arc twice, the order returned decides which corner is chosen.
            var point = intersections.First().Point;

            // If an end already lies within tolerance of the point, TrySetCurveEnd leaves that
            // curve unchanged, and the corner still counts as closed.
            if (TrySetCurveEnd(first, CurveEnd.End, point, out var f))
            {
                newFirst = f;
            }

            if (TrySetCurveEnd(second, CurveEnd.Start, point, out var s))
            {
                newSecond = s;
            }

            return true;
        }

        /// <summary>
        /// Joins two parallel curves. Overlapping parallel lines are trimmed first. If the end of
        /// the first curve and the start of the second one are farther apart than the short curve
        /// tolerance, a bridge line between them is built (squared off where possible); otherwise
        /// the start of the second curve is moved to the end of the first one.
        /// Returns <c>false</c> if the curves are not parallel or cannot be joined.
        /// </summary>
        public static bool TryBridgeParallelCorner(
            Autodesk.Revit.DB.Curve first,
            Autodesk.Revit.DB.Curve second,
            int contourOrientation,
            out Autodesk.Revit.DB.Curve newFirst,
            out Autodesk.Revit.DB.Curve newSecond,
            out Autodesk.Revit.DB.Line bridge)
        {
            newFirst = first;
            newSecond = second;
            bridge = null;

            if (!AreCurvesParallel(first, second))
                return false;

            // The application's short-curve tolerance is used so that no segment or bridge is
            // produced shorter than Revit will accept.
            var tolerance = RenbeRia.ModPlus.UiApplication.Application.ShortCurveTolerance;

            // Overlapping parallel lines are trimmed so they meet in the middle of the overlap
            if (first is Autodesk.Revit.DB.Line lineA && second is Autodesk.Revit.DB.Line lineB &&
                !TryTrimParallelRunOverlap(lineA, lineB, tolerance, out newFirst, out newSecond))
            {
                // Reset so a caller reading newFirst/newSecond on failure gets the
                // segments untouched.
                newFirst = first;
                newSecond = second;
                return false;
            }

            var end1 = newFirst.GetEndPoint(1);
            var start2 = newSecond.GetEndPoint(0);

            // Arcs and mixed pairs only ever get a straight bridge between their endpoints.
            if (end1.DistanceTo(start2) > tolerance)
            {
                // Two lines are joined with a squared-off bridge where possible,
                // otherwise with a straight bridge line.
                if (newFirst is Autodesk.Revit.DB.Line flatFirst && newSecond is Autodesk.Revit.DB.Line flatSecond &&
                    TrySquareParallelBridge(flatFirst, flatSecond, contourOrientation, tolerance,
                        out newFirst, out newSecond, out bridge))
                {
                    return true;
                }

                bridge = Autodesk.Revit.DB.Line.CreateBound(end1, start2);
                return true;
            }

            // Joined directly already - just close the remaining sub-tolerance gap.
            if (!TrySetCurveEnd(newSecond, CurveEnd.Start, end1, out var closedSecond))
            {
                newFirst = first;
                newSecond = second;
                return false;
            }

            newSecond = closedSecond;
            return true;
        }

        /// <summary>
        /// Sets a specified curve end.
        /// </summary>
        /// <param name="curve">Curve</param>
        /// <param name="end">Curve end</param>
        /// <param name="point">Curve end point</param>
        /// <param name="result">New curve</param>
        public static bool TrySetCurveEnd(
            Autodesk.Revit.DB.Curve curve, CurveEnd end, Autodesk.Revit.DB.XYZ point, out Autodesk.Revit.DB.Curve result)
        {
            // The end that is not being set is fixed; its opposite becomes the point. If the point
            // lands within tolerance of that fixed end, the new curve would be degenerate, so the
            // curve is returned unchanged with false.
            var oldPoint = end == CurveEnd.Start ? curve.GetEndPoint(1) : curve.GetEndPoint(0);
            var tol = RenbeRia.ModPlus.UiApplication.Application.ShortCurveTolerance;
            if (oldPoint.DistanceTo(point) <= tol)
            {
                result = curve;
                return false;
            }

            switch (curve)
            {
                case Autodesk.Revit.DB.Arc curveArc:
                    // Arcs ignore `end` and move whichever endpoint is nearer to the point.
                    result = GetArcTrimmedOrExtended(curveArc, point);
                    return true;
                default:
                    result = end == CurveEnd.Start
                        ? Autodesk.Revit.DB.Line.CreateBound(point, oldPoint)
                        : Autodesk.Revit.DB.Line.CreateBound(oldPoint, point);
                    return true;
            }
        }

        private static (double Min, double Max) ProjectOntoDirection(
            Autodesk.Revit.DB.Line line, Autodesk.Revit.DB.XYZ origin, Autodesk.Revit.DB.XYZ direction)
        {
            var min = (line.GetEndPoint(0) - origin).DotProduct(direction);
            var max = (line.GetEndPoint(1) - origin).DotProduct(direction);
            // The values are ordered so that the result does not depend on which way the line is
            // directed.
            return min <= max ? (min, max) : (max, min);
        }

        // Trims the end of the first line and the start of the second line to the middle of
        // the part where they overlap along the first line's direction.
        private static bool TryTrimParallelRunOverlap(
            Autodesk.Revit.DB.Line first,
            Autodesk.Revit.DB.Line second,
            double shortCurveTolerance,
            out Autodesk.Revit.DB.Curve trimmedFirst,
            out Autodesk.Revit.DB.Curve trimmedSecond)
        {
            trimmedFirst = first;
            trimmedSecond = second;

            var dir = first.Direction;
            var origin = first.GetEndPoint(0);
            var otherStart = second.GetEndPoint(0);
            var firstLength = first.Length;

            var perpendicularOffset = (otherStart - origin).DotProduct(dir);

            // The second line starts at or beyond the end of the first, so there is no overlap to
            // trim, and success is returned with the lines unchanged.
            if (perpendicularOffset >= firstLength - shortCurveTolerance)
                return true;

            // Middle of the overlap along the first line's direction
            var trimAmount = (firstLength + perpendicularOffset) / 2;

            return TrySetCurveEnd(first, CurveEnd.End, origin + (dir * trimAmount), out trimmedFirst)
                && TrySetCurveEnd(second, CurveEnd.Start, otherStart + (dir * (trimAmount - perpendicularOffset)), out trimmedSecond);
        }

        // Builds a bridge perpendicular to the running direction between two parallel lines.
        // Depending on the contour orientation either the end of the first line or the start
        // of the second line is moved.
        private static bool TrySquareParallelBridge(
            Autodesk.Revit.DB.Line first,
            Autodesk.Revit.DB.Line second,
            int contourOrientation,
            double shortCurveTolerance,
            out Autodesk.Revit.DB.Curve newFirst,
            out Autodesk.Revit.DB.Curve newSecond,
            out Autodesk.Revit.DB.Line bridge)
        {
            newFirst = first;
            newSecond = second;
            bridge = null;

            // An orientation of 0 means the contour's winding is unknown, so no squared bridge is
            // attempted and the caller falls back to a straight bridge.
            if (contourOrientation == 0)
                return false;

            var dir = first.Direction;
            var end1 = first.GetEndPoint(1);
            var start2 = second.GetEndPoint(0);
            var delta = start2 - end1;
            var t = delta.DotProduct(dir);
            var offset = delta - (dir * t);
            // If the ends are already aligned along the run or across it, a squared bridge would
            // produce a leg shorter than tolerance.
            if (Math.Abs(t) <= shortCurveTolerance || offset.GetLength() <= shortCurveTolerance)
                return false;

            // The sign of the cross product shows which side the second line lies on. Multiplying
            // by the winding chooses the branch that moves outward rather than cutting into the
            // contour.
            if (contourOrientation * dir.CrossProduct(offset).Z > 0)
            {
                // Forward branch: walk along `first`'s own direction to `second`'s own
                // perpendicular, then step across.
                var corner = end1 + (dir * t);
                if (!TrySetCurveEnd(first, CurveEnd.End, corner, out newFirst))
                    return false;

                bridge = Autodesk.Revit.DB.Line.CreateBound(corner, start2);
                return true;
            }

            // Reverse branch: `first` stays fixed, the start of `second` moves to the
            // projection of `first`'s end onto `second`'s line, with a bridge going
            // from `first`'s end to that new point.

            var secondDir = second.Direction;
            var t2 = (end1 - start2).DotProduct(secondDir);
            var newStart2 = start2 + (secondDir * t2);
            if (!TrySetCurveEnd(second, CurveEnd.Start, newStart2, out newSecond))
                return false;

            bridge = Autodesk.Revit.DB.Line.CreateBound(end1, newStart2);
            return true;
        }

        /// <summary>
        /// Re-creats the specified curve loops.
        /// </summary>
        /// <remarks>
        /// It is needed to prevent 'Number of curves provided does not form a closed loop'
        /// </remarks>
        public static List<Autodesk.Revit.DB.CurveLoop> ReCreate(IEnumerable<Autodesk.Revit.DB.CurveLoop> curveLoops)
        {
            return curveLoops.Select(ReCreate).ToList();
        }

        private static Autodesk.Revit.DB.CurveLoop ReCreate(Autodesk.Revit.DB.CurveLoop curveLoop)
        {
            // Copying the curves into a new loop makes Revit run its own closed-loop check again
            // on the current curves.
            return Autodesk.Revit.DB.CurveLoop.Create(curveLoop.ToList());
        }
    }
}
