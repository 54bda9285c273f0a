/*
 * Splits a projected curve into parts used for intersection tests. The parts are the curve itself,
 * the straight segments of a NURBS spline's control polygon, or both, and each part maps back to a
 * normalized 0..1 parameter on the source curve. Create picks the parts by mode. GetParameter
 * turns an intersection point on any part into that shared parameter, so hits on control segments
 * and on the spline itself can be ordered along one scale.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using RenbeRia.Models;

namespace mprNumbering.Models
{
    internal sealed class CurvePathPart
    {
        /// <summary>
        /// True for the whole projected curve, which is parameterized through Curve.Project. False
        /// for a control-polygon segment, whose ends map to _startParameter and _endParameter.
        /// </summary>
        private readonly bool _isSourceCurve;
        private readonly double _startParameter;
        private readonly double _endParameter;

        private CurvePathPart(Curve curve, bool isSourceCurve, double startParameter, double endParameter)
        {
            Curve = curve;
            _isSourceCurve = isSourceCurve;
            _startParameter = startParameter;
            _endParameter = endParameter;
        }

        public Curve Curve { get; }

        public static List<CurvePathPart> Create(Curve projectedCurve, Enums.SplineIntersectionMode mode, double shortCurveTolerance)
        {
            // The source curve covers the whole normalized range 0..1.
            var sourceCurve = new CurvePathPart(projectedCurve, true, 0, 1);
            if (mode == Enums.SplineIntersectionMode.OnlySpline || projectedCurve is not NurbSpline spline)
                return new List<CurvePathPart> { sourceCurve };

            var controlPolygon = CreateControlPolygon(spline, shortCurveTolerance);
            // If the control points cannot be read, or every segment is shorter than the
            // tolerance, the spline alone is used even in control-point modes.
            if (controlPolygon.Count == 0)
                return new List<CurvePathPart> { sourceCurve };

            var parts = new List<CurvePathPart>(controlPolygon.Count + 1);
            // Only SplineAndControlPoints keeps the spline next to its segments; any other mode
            // that reaches here uses the segments alone.
            if (mode == Enums.SplineIntersectionMode.SplineAndControlPoints)
                parts.Add(sourceCurve);

            parts.AddRange(controlPolygon);
            return parts;
        }

        public double GetParameter(CurveIntersectionPoint intersectionPoint)
        {
            if (_isSourceCurve)
            {
                // Projects the point onto the curve. If no projection is found, the intersection's
                // own first parameter is normalized instead.
                var projection = Curve.Project(intersectionPoint.Point);
                return projection != null
                    ? Curve.ComputeNormalizedParameter(projection.Parameter)
                    : Curve.ComputeNormalizedParameter(intersectionPoint.FirstParameter);
            }

            // Projects the point orthogonally onto the segment, clamps the result to the segment
            // and interpolates into its mapped range. For example, on a segment mapped to
            // 0.2..0.6, a point a quarter of the way along gives 0.2 + 0.25 * 0.4 = 0.3.
            var start = Curve.GetEndPoint(0);
            var direction = Curve.GetEndPoint(1) - start;
            // A zero-length segment would divide by zero, so its start parameter is used.
            var sqrLength = direction.DotProduct(direction);
            var normalizedParameter = sqrLength > 0
                ? direction.DotProduct(intersectionPoint.Point - start) / sqrLength
                : 0;

            normalizedParameter = Math.Max(0, Math.Min(1, normalizedParameter));
            return _startParameter + normalizedParameter * (_endParameter - _startParameter);
        }

        private static List<CurvePathPart> CreateControlPolygon(NurbSpline spline, double shortCurveTolerance)
        {
            var result = new List<CurvePathPart>();
            IList<XYZ> controlPoints;

            try
            {
                controlPoints = spline.CtrlPoints;
            }
            catch
            {
                return result;
            }

            if (controlPoints == null || controlPoints.Count < 2)
                return result;

            var parameters = GetControlPointParameters(spline, controlPoints);

            for (var i = 1; i < controlPoints.Count; i++)
            {
                var start = controlPoints[i - 1];
                var end = controlPoints[i];
                // Short segments are skipped, but the parameters stay indexed by control point, so
                // a skipped segment leaves a gap in the mapped range rather than shifting later
                // ones.
                if (start.DistanceTo(end) <= shortCurveTolerance)
                    continue;

                try
                {
                    // If Line.CreateBound throws, that segment is dropped and the rest are kept.
                    result.Add(new CurvePathPart(Line.CreateBound(start, end), false, parameters[i - 1], parameters[i]));
                }
                catch
                {
                    // Intersection with a source spline remains possible.
                }
            }

            return result;
        }

        private static double[] GetControlPointParameters(NurbSpline spline, IList<XYZ> controlPoints)
        {
            var controlPointCount = controlPoints.Count;

            try
            {
                var degree = spline.Degree;
                var knots = spline.Knots?.Cast<double>().ToList();

                // For non-rational NURBS, the Greville abscissa gives the intrinsic parameter
                // interval of each control segment.
                if (degree >= 1 && knots != null && knots.Count == controlPointCount + degree + 1)
                {
                    // Requires a knot vector of count + degree + 1 values; the valid domain runs
                    // from knots[degree] to knots[count]. Example: degree 2 with four control
                    // points and knots 0,0,0,0.5,1,1,1 gives a domain of 0..1.
                    var startParameter = knots[degree];
                    var endParameter = knots[controlPointCount];
                    var domainLength = endParameter - startParameter;

                    if (domainLength > 0)
                    {
                        var parameters = new double[controlPointCount];
                        for (var i = 0; i < controlPointCount; i++)
                        {
                            double sum = 0;
                            for (var j = i + 1; j <= i + degree; j++)
                                sum += knots[j];

                            // Greville abscissa: the mean of knots i+1..i+degree, normalized to
                            // the domain and clamped. In the example above this gives 0, 0.25,
                            // 0.75 and 1.
                            var parameter = (sum / degree - startParameter) / domainLength;
                            parameters[i] = Math.Max(0, Math.Min(1, parameter));
                        }

                        return parameters;
                    }
                }
            }
            catch
            {
                // Fall back to geometric parameters if knot access is not available.
            }

            // Used when the knots are missing, do not fit the expected count, span a zero domain
            // or throw on access.
            return GetParametersByLength(controlPoints);
        }

        /// <summary>
        /// Normalized cumulative chord length. For points (0,0), (3,0), (3,4) the running lengths
        /// are 0, 3 and 7, which give 0, 3/7 and 1. If all points coincide, every value is 0.
        /// </summary>
        private static double[] GetParametersByLength(IList<XYZ> points)
        {
            var result = new double[points.Count];
            double length = 0;

            for (var i = 1; i < points.Count; i++)
            {
                length += points[i - 1].DistanceTo(points[i]);
                result[i] = length;
            }

            for (var i = 0; i < result.Length; i++)
                result[i] = length > 0 ? result[i] / length : 0;

            return result;
        }
    }
}
