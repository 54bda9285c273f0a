/*
 * Caches a Revit curve's tessellation and end points. It adds checks for parallelism, intersection
 * and a shared end point.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using RenbeRia.Utils;

namespace belviRex.Models.Wrappers
{
    internal class CurveWrapper
    {
        private readonly Curve _curve;

        public CurveWrapper(Curve curve)
        {
            _curve = curve;
            TessellatePoints = curve.Tessellate().ToList();
            // A line tessellates to just its two ends, so the normalized midpoint is appended
            // last, giving three points ordered start, end, middle.
            if (curve is Line)
                TessellatePoints.Add(curve.Evaluate(0.5, true));
            End0 = curve.GetEndPoint(0);
            End1 = curve.GetEndPoint(1);
        }

        public Curve Curve => _curve;

        public List<XYZ> TessellatePoints { get; }

        public XYZ End0 { get; }

        public XYZ End1 { get; }

        /// <summary>
        /// Only line-to-line, with tolerance 1e-09, and arc-to-arc pairs are compared; any mixed
        /// pair, or other curve kinds, returns false.
        /// </summary>
        public bool ParallelTo(CurveWrapper otherCurve)
        {
            if (_curve is Line curve1 && otherCurve._curve is Line curve2)
                return curve1.IsParallelTo(curve2, 1e-09);
            if (_curve is Arc arc1 && otherCurve._curve is Arc arc2)
                return arc1.IsParallelTo(arc2);
            return false;
        }

        public bool IsIntersectCurve(CurveWrapper curve, out XYZ intersectionPoint) =>
            IsIntersectCurve(curve._curve, out intersectionPoint);

        public bool IsIntersectCurve(Curve curve, out XYZ intersectionPoint)
        {
            // Only the first reported intersection point is returned; when there is none, the
            // point is null and the result is false.
            if (_curve.IsIntersectCurve(curve, out var points) && points.Any())
            {
                intersectionPoint = points.First().Point;
                return true;
            }

            intersectionPoint = null;
            return false;
        }

        /// <summary>
        /// A point counts as an end if it lies within 0.0001 of either end point, the limit
        /// included.
        /// </summary>
        public bool HasSameEnd(XYZ pt) =>
            End0.DistanceTo(pt) <= 0.0001 ||
            End1.DistanceTo(pt) <= 0.0001;
    }
}
