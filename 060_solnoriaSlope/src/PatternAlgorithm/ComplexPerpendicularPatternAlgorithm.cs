/*
 * Builds straight strokes linking a top curve to a bottom curve, each stroke normal to the top
 * curve where that fits. Build moves both curves in place so the centre of their joint XY extents
 * lies at the origin, and BuildClosed or BuildNotClosed produces the strokes. Build then moves the
 * curves and every stroke's end points back, but a bottom curve reversed by BuildClosed stays
 * reversed. Open curves get fans from ScanFan at ends that do not meet. Both paths fill the main
 * span with BuildHybridRange, which projects evenly spaced top nodes onto the bottom curve and
 * interpolates where projection fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using solnoriaSlope.Model;
using solnoriaSlope.Utils;

namespace solnoriaSlope.PatternAlgorithm;

/// <summary>
/// Алгоритм построения линий осесимметричными веерами
/// </summary>
public class ComplexPerpendicularPatternAlgorithm
{
	/// <summary>
	/// Every intersection below is taken on this XY plane.
	/// </summary>
	private static readonly Plane BasePlane = new(Point3d.Origin, Vector3d.ZAxis);
	/// <summary>
	/// Tolerance for comparing distances along curves.
	/// </summary>
	private const double Epsilon = 1E-06;

	/// <summary>
	/// Построение
	/// </summary>
	/// <param name="topCurve">Основная кривая</param>
	/// <param name="bottomCurve">Дополнительная кривая</param>
	/// <param name="step">Шаг построения</param>
	/// <param name="localToleranceMultiplier">Множитель для расчета локального допуска (3% по умолчанию)</param>
	public List<LineData> Build(Curve topCurve, Curve bottomCurve, double step, double localToleranceMultiplier = 3)
	{
		// Curves without bounds produce no strokes.
		if (!topCurve.Bounds.HasValue || !bottomCurve.Bounds.HasValue)
			return new();

		var bothBounds = topCurve.Bounds.Value;
		bothBounds.AddExtents(bottomCurve.Bounds.Value);

		// Midpoint of the joint extents with Z then dropped, so the shift stays in XY; extents
		// (10,20,5)-(30,60,9) give (20,40,0) and a displacement of (-20,-40,0).
		var middlePoint = bothBounds.MinPoint + (bothBounds.MaxPoint - bothBounds.MinPoint) / 2;
		middlePoint = new(middlePoint.X, middlePoint.Y, 0);
		var matrixCenter = Matrix3d.Displacement(middlePoint.GetVectorTo(Point3d.Origin));
		var matrixInvertCenter = matrixCenter.Inverse();

		topCurve.TransformBy(matrixCenter);
		bottomCurve.TransformBy(matrixCenter);

		List<LineData> lines;
		if (topCurve.Closed && bottomCurve.Closed)
			lines = BuildClosed(topCurve, bottomCurve, step, localToleranceMultiplier);
		else
			lines = BuildNotClosed(topCurve, bottomCurve, step, localToleranceMultiplier);

		topCurve.TransformBy(matrixInvertCenter);
		bottomCurve.TransformBy(matrixInvertCenter);

		// Only Point is moved back; distances along the curves and tangent directions do not
		// change under a translation.
		foreach (var lineData in lines)
		{
			lineData.TopPoint.Point = lineData.TopPoint.Point.TransformBy(matrixInvertCenter);
			lineData.BottomPoint.Point = lineData.BottomPoint.Point.TransformBy(matrixInvertCenter);
		}

		return lines;
	}

	private List<LineData> BuildClosed(Curve topCurve, Curve bottomCurve, double step, double localToleranceMultiplier = 3)
	{
		var res = new List<LineData>();

		// The bottom curve is reversed in place when needed so that distances on both curves grow
		// the same way round.
		var theyAreSameDirection = GeometryUtils.IsBothCurvesHaveSameDirection(topCurve, bottomCurve);

		if (!theyAreSameDirection)
			bottomCurve.ReverseCurve();

		var topStart = new PointData(0, topCurve.StartParam, topCurve.StartPoint, topCurve.GetFirstDerivative(topCurve.StartParam));
		var topEnd = new PointData(GeometryUtils.GetCurveLength(topCurve), topCurve.EndParam, topCurve.EndPoint, topCurve.GetFirstDerivative(topCurve.EndParam));

		var bottomStart = new PointData(0, bottomCurve.StartParam, bottomCurve.StartPoint, bottomCurve.GetFirstDerivative(bottomCurve.StartParam));
		var bottomEnd = new PointData(GeometryUtils.GetCurveLength(bottomCurve), bottomCurve.EndParam, bottomCurve.EndPoint, bottomCurve.GetFirstDerivative(bottomCurve.EndParam));

		// The first range runs from the top start, paired with its closest bottom point, to the
		// bottom end, paired with its closest top point.
		var topStartPoint = topStart;
		var bottomStartPoint = new PointData(topStartPoint.Point, bottomCurve);
		var bottomEndPoint = bottomEnd;
		var topEndPoint = new PointData(bottomEndPoint.Point, topCurve);

		// If either projected point lands on the other end of its curve, the range falls back to
		// the curves' own start and end points and no second range is built.
		var someCurveDoNotHaveFirst = topStartPoint.Point == topEndPoint.Point || bottomStartPoint.Point == bottomEndPoint.Point;

		if (someCurveDoNotHaveFirst)
		{
			topStartPoint = topStart;
			bottomStartPoint = bottomStart;
			bottomEndPoint = bottomEnd;
			topEndPoint = topEnd;
		}

		if (topStartPoint.DistOnCurve >= topEndPoint.DistOnCurve)
			return res;

		var localRange = BuildHybridRange(
			topCurve,
			bottomCurve,
			topStartPoint,
			topEndPoint,
			bottomStartPoint,
			bottomEndPoint,
			step,
			localToleranceMultiplier);

		// The second range covers the rest of the closed top curve, from topEndPoint round to its
		// end, against the bottom stretch from its start to bottomStartPoint.
		var localRange2 = new List<LineData>();
		if (!someCurveDoNotHaveFirst)
		{
			// The clone keeps the stroke already in localRange unchanged when its bottom point is
			// reset; that point moves to the start of the bottom curve so the second range's flow
			// begins there.
			var anchor = localRange.Last().Clone();
			anchor.BottomPoint.DistOnCurve = 0;
			anchor.BottomPoint.ParameterOnCurve = bottomCurve.StartParam;
			localRange2 = BuildHybridRange(
				topCurve,
				bottomCurve,
				topEndPoint,
				topEnd,
				bottomStart,
				bottomStartPoint,
				step,
				localToleranceMultiplier,
				anchor);
		}

		res.AddRange(localRange);
		res.AddRange(localRange2);
		// Sorting interleaves both ranges by distance along the top curve.
		res.Sort((a, b) => a.TopPoint.DistOnCurve.CompareTo(b.TopPoint.DistOnCurve));
		return res;
	}

	private List<LineData> BuildNotClosed(Curve topCurve, Curve bottomCurve, double step, double localToleranceMultiplier = 3)
	{
		var topStart = new PointData(0, topCurve.StartParam, topCurve.StartPoint, topCurve.GetFirstDerivative(topCurve.StartParam));
		var topEnd = new PointData(GeometryUtils.GetCurveLength(topCurve), topCurve.EndParam, topCurve.EndPoint, topCurve.GetFirstDerivative(topCurve.EndParam));
		var bottomStart = new PointData(0, bottomCurve.StartParam, bottomCurve.StartPoint, bottomCurve.GetFirstDerivative(bottomCurve.StartParam));
		var bottomEnd = new PointData(GeometryUtils.GetCurveLength(bottomCurve), bottomCurve.EndParam, bottomCurve.EndPoint, bottomCurve.GetFirstDerivative(bottomCurve.EndParam));

		var fullRes = new List<LineData>();

		// An end needs no fan when both curves share that end point.
		var isTopStart = topStart.Point == bottomStart.Point;
		var isBottomEnd = topEnd.Point == bottomEnd.Point;

		PointData topStartPoint;
		PointData bottomStartPoint;
		if (isTopStart)
		{
			topStartPoint = topStart;
			bottomStartPoint = bottomStart;
		}
		else
		{
			// When the starts differ, ScanFan walks forward from the top start and draws strokes
			// to the single bottom start until the fan is blocked; the top point it returns starts
			// the main range.
			var newLine = new LineData(topStart, bottomStart);
			topStartPoint = ScanFan(topCurve, bottomCurve, newLine, bottomStart, true, step, fullRes);
			bottomStartPoint = bottomStart;
		}

		PointData topEndPoint;
		PointData bottomEndPoint;
		if (isBottomEnd)
		{
			topEndPoint = topEnd;
			bottomEndPoint = bottomEnd;
		}
		else
		{
			// The far end works the same way, scanning backward from the top end with all strokes
			// meeting the bottom end.
			var newLine = new LineData(topEnd, bottomEnd);
			topEndPoint = ScanFan(topCurve, bottomCurve, newLine, bottomEnd, false, step, fullRes);
			bottomEndPoint = bottomEnd;
		}

		// When the two fans reach or pass each other, no span is left for BuildHybridRange, so
		// only fan strokes are returned.
		if (topStartPoint.DistOnCurve >= topEndPoint.DistOnCurve)
		{
			fullRes.Sort((a, b) => a.TopPoint.DistOnCurve.CompareTo(b.TopPoint.DistOnCurve));
			return fullRes;
		}

		var range = BuildHybridRange(topCurve, bottomCurve, topStartPoint, topEndPoint, bottomStartPoint, bottomEndPoint, step, localToleranceMultiplier);
		fullRes.AddRange(range);
		fullRes.Sort((a, b) => a.TopPoint.DistOnCurve.CompareTo(b.TopPoint.DistOnCurve));
		return fullRes;
	}

	/// <summary>
	/// Сканирование границы с построением осесимметричного веера до первого пересечения связки с кривыми
	/// </summary>
	private static PointData ScanFan(
		Curve sourceCurve, Curve targetCurve,
		LineData boundaryLine, PointData fixedBottomPoint,
		bool fromStart, double step,
		List<LineData> fanLines)
	{
		// Samples the source curve every step from the chosen end; length 10 and step 3 from the
		// start sample distances 0, 3, 6 and 9, leaving the end at 10 unsampled, and from the end
		// sample 10, 7, 4 and 1.
		var totalLength = GeometryUtils.GetCurveLength(sourceCurve);
		var dist = fromStart ? 0.0 : totalLength;
		var dir = fromStart ? 1.0 : -1.0;

		// Returned as it is when the very first forward sample is rejected.
		var lastFanTopPoint = new PointData(fromStart ? sourceCurve.StartParam : sourceCurve.EndParam, sourceCurve);

		while (fromStart ? dist <= totalLength : dist >= 0)
		{
			var param = sourceCurve.GetParameterAtDistance(Clamp(dist, 0, totalLength));
			var p = new PointData(param, sourceCurve);

			// From the start the last accepted point is returned; from the end the first rejected
			// point is returned instead.
			if (!TryGetFanPoint(p, targetCurve, boundaryLine))
				return fromStart ? lastFanTopPoint : p;

			lastFanTopPoint = p;
			// Each stroke gets its own clones, so the shared bottom point is not one instance in
			// several strokes that Build would then move once per stroke.
			fanLines.Add(new(p.Clone(), fixedBottomPoint.Clone()));
			dist += dir * step;
		}

		return lastFanTopPoint;
	}

	/// <summary>
	/// Accepts a source point when the line through it along the normal, extended both ways, meets
	/// the boundary segment and any hit on the target curve lies farther away; a tie counts as
	/// rejection.
	/// </summary>
	private static bool TryGetFanPoint(PointData source, Curve targetCurve, LineData boundaryLine)
	{
		var perp = GetPerpendicular(source.DirectionAtPoint);
		if (perp.IsZeroLength())
			return false;

		using var ray = new Line(source.Point - perp, source.Point + perp);

		var nearestPointDist = GetNearestIntersectionDist(ray, targetCurve, source.Point);

		var boundaryDir = boundaryLine.GetDirectionVector();
		if (boundaryDir.IsZeroLength())
			return false;

		using var boundaryLine2 = new Line(boundaryLine.TopPoint.Point, boundaryLine.BottomPoint.Point);
		var intersectionPointsVertical = new Point3dCollection();

		// Only the normal line is extended here; the boundary stays a finite segment from its top
		// point to its bottom point.
		ray.IntersectWith(boundaryLine2, Intersect.ExtendThis, BasePlane, intersectionPointsVertical, IntPtr.Zero, IntPtr.Zero);
		if (intersectionPointsVertical.Count == 0)
			return false;

		var nearDist = double.MaxValue;
		foreach (Point3d ip in intersectionPointsVertical)
		{
			var dist = source.Point.DistanceTo(ip);
			if (dist < nearDist)
				nearDist = dist;
		}

		if (nearestPointDist.HasValue && nearestPointDist.Value <= nearDist)
			return false;

		return true;
	}

	/// <summary>
	/// Построение пар точек со всеми ограничениями
	/// </summary>
	private static List<LineData> BuildHybridRange(
		Curve topCurve,
		Curve bottomCurve,
		PointData topFrom,
		PointData topTo,
		PointData bottomFrom,
		PointData bottomTo,
		double step,
		double localToleranceMultiplier,
		LineData anchor = null)
	{
		var result = new List<LineData>();
		var topLength = topTo.DistOnCurve - topFrom.DistOnCurve;
		if (topLength <= Epsilon)
			return result;

		// Places at least two nodes from topFrom to topTo at spacing topLength/(segmentsCount-1),
		// which is never shorter than step; topLength 10 and step 3 give three nodes at 0, 5 and
		// 10 past topFrom.
		var segmentsCount = Math.Max(2, (int)(topLength / step));
		var countNodes = topLength % step == 0 ? 0 : 1;
		var positiveDirection = bottomTo.DistOnCurve >= bottomFrom.DistOnCurve;
		var minBottomDist = Math.Min(bottomFrom.DistOnCurve, bottomTo.DistOnCurve);
		var maxBottomDist = Math.Max(bottomFrom.DistOnCurve, bottomTo.DistOnCurve);
		var topNodes = new PointData[segmentsCount + countNodes];
		for (var i = 0; i < segmentsCount; i++)
		{
			var localT = (double)i / (segmentsCount - 1);
			var topDist = topFrom.DistOnCurve + localT * topLength;
			topNodes[i] = new PointData(topCurve.GetParameterAtDistance(topDist), topCurve);
		}

		double lastTopDist;
		double lastBottomDist;
		// Without an anchor the flow starts at node 0 and bottomFrom; node 0 itself never gets a
		// stroke because the loop starts at index 1.
		if (anchor == null)
		{
			lastTopDist = topNodes[0].DistOnCurve;
			lastBottomDist = bottomFrom.DistOnCurve;
		}
		else
		{
			lastTopDist = anchor.TopPoint.DistOnCurve;
			lastBottomDist = anchor.BottomPoint.DistOnCurve;
		}

		var topIndex = 1;
		while (topIndex < segmentsCount)
		{
			var node = topNodes[topIndex];
			// Tolerance is a percentage of the bottom length still ahead; 50 left with multiplier
			// 3 gives 1.5, and 4.5 when measured against the nearest bottom point.
			var localBottomLength = Math.Abs(bottomTo.DistOnCurve - lastBottomDist);
			var localTol = localBottomLength * (localToleranceMultiplier / 100.0);
			var actual = GetPerpendicularOnCurve(node, bottomCurve);

			// expectedByFlow maps the remaining top span linearly onto the remaining bottom span;
			// last top 0, topTo 10, a node at 5, last bottom 0 and bottomTo 20 give 10.
			var topSegmentLength = topTo.DistOnCurve - lastTopDist;
			double expectedByFlow;
			if (topSegmentLength > Epsilon)
			{
				var tLocal = (node.DistOnCurve - lastTopDist) / topSegmentLength;
				expectedByFlow = lastBottomDist + tLocal * (bottomTo.DistOnCurve - lastBottomDist);
			}
			else
			{
				expectedByFlow = lastBottomDist;
			}

			var nearestDist = TryGetNearestDistAtPoint(bottomCurve, node.Point);
			var actualIntersections = new List<Point3d>();
			// The node lies on the top curve, so one hit is expected; more means the stroke
			// crosses the top curve again.
			if (actual != null)
				actualIntersections = GetIntersections(topCurve, new Line(node.Point, actual.Point));

			// A projection is accepted when it exists, crosses the top curve no more than once and
			// stays within the bottom range. It must also not step back against the flow, and must
			// lie near the flow estimate or near the closest bottom point.
			var actualIsAllowed =
				actual != null &&
				actualIntersections.Count <= 1 &&
				actual.DistOnCurve >= minBottomDist - Epsilon &&
				actual.DistOnCurve <= maxBottomDist + Epsilon &&
				(positiveDirection
					? actual.DistOnCurve >= lastBottomDist - Epsilon
					: actual.DistOnCurve <= lastBottomDist + Epsilon) &&
				(Math.Abs(actual.DistOnCurve - expectedByFlow) <= localTol ||
				 (nearestDist.HasValue && Math.Abs(actual.DistOnCurve - nearestDist.Value) <= localTol * 3));

			if (actualIsAllowed)
			{
				result.Add(new(node, actual));
				lastTopDist = node.DistOnCurve;
				lastBottomDist = actual.DistOnCurve;
				topIndex++;
				continue;
			}

			// On rejection, later nodes are searched for the first one whose projection passes the
			// same tests; that node becomes an anchor.
			var nextTopIndex = topIndex + 1;
			PointData anchorCandidate = null;
			var anchorCandidateIndex = -1;

			while (nextTopIndex < segmentsCount)
			{
				var nextTop = topNodes[nextTopIndex];
				var nextTopSegmentLength = topTo.DistOnCurve - lastTopDist;
				var nextT = (nextTop.DistOnCurve - lastTopDist) / nextTopSegmentLength;
				var nextExpectedByFlow = lastBottomDist + nextT * (bottomTo.DistOnCurve - lastBottomDist);

				var currentNearestDist = TryGetNearestDistAtPoint(bottomCurve, nextTop.Point);
				var nearestDistDelta = currentNearestDist.HasValue
					? Math.Abs(currentNearestDist.Value - nextExpectedByFlow)
					: 0;

				// A closest point that differs from the flow estimate by more than 70% of the
				// remaining bottom length is replaced by that estimate; with 40 left, a gap of 30
				// (0.75) triggers it.
				if (nearestDistDelta / localBottomLength > 0.7)
					currentNearestDist = nextExpectedByFlow;

				var nextTopNode = topNodes[nextTopIndex];
				var nextActual = GetPerpendicularOnCurve(nextTopNode, bottomCurve);
				var nextActualIntersections = new List<Point3d>();
				if (nextActual != null)
					nextActualIntersections = GetIntersections(topCurve, new Line(nextTop.Point, nextActual.Point));

				var allowedAnchor =
					nextActual != null &&
					nextActualIntersections.Count <= 1 &&
					nextActual.DistOnCurve >= minBottomDist - Epsilon &&
					nextActual.DistOnCurve <= maxBottomDist + Epsilon &&
					(positiveDirection
						? nextActual.DistOnCurve >= lastBottomDist - Epsilon
						: nextActual.DistOnCurve <= lastBottomDist + Epsilon) &&
					(Math.Abs(nextActual.DistOnCurve - nextExpectedByFlow) <= localTol ||
					 (currentNearestDist.HasValue && Math.Abs(nextActual.DistOnCurve - currentNearestDist.Value) <= localTol * 3));

				if (allowedAnchor)
				{
					anchorCandidate = nextActual;
					anchorCandidateIndex = nextTopIndex;
					break;
				}

				nextTopIndex++;
			}

			// Nodes from topIndex up to the anchor get bottom points evenly spaced from the last
			// bottom distance to the anchor's; for topIndex 4 and anchor 6 the fractions are 1/3,
			// 2/3 and 1, so the anchor node lands exactly on its projection.
			if (anchorCandidate != null)
			{
				var startDist = lastBottomDist;
				var endDist = anchorCandidate.DistOnCurve;
				var localCount = anchorCandidateIndex - topIndex + 1;
				for (var i = topIndex; i <= anchorCandidateIndex; i++)
				{
					var local = localCount == 0 ? 0.0 : (double)(i - topIndex + 1) / localCount;
					var targetDist = startDist + local * (endDist - startDist);
					var bp = new PointData(bottomCurve.GetParameterAtDistance(targetDist), bottomCurve);
					result.Add(new(topNodes[i], bp));
				}

				lastTopDist = topNodes[anchorCandidateIndex].DistOnCurve;
				lastBottomDist = endDist;
				topIndex = anchorCandidateIndex + 1;
			}
			else
			{
				// Without an anchor, the remaining nodes are spread evenly up to bottomTo and the
				// loop ends. The divisor equals the node count, so the last stroke ends at
				// bottomTo.
				var remaining = segmentsCount - topIndex;
				var startDist = lastBottomDist;
				var endDist = bottomTo.DistOnCurve;
				for (var i = topIndex; i < segmentsCount; i++)
				{
					var local = remaining == 0 ? 0.0 : (double)(i - topIndex + 1) / remaining;
					var targetDist = startDist + local * (endDist - startDist);
					var bp = new PointData(bottomCurve.GetParameterAtDistance(targetDist), bottomCurve);
					result.Add(new(topNodes[i], bp));
				}

				break;
			}
		}

		return result;
	}

	#region Utils

	/// <summary>
	/// Получение проекции точки на кривую по перпендикуляру
	/// </summary>
	/// <param name="source">Исходная точка</param>
	/// <param name="targetCurve">Кривая для проекции</param>
	private static PointData GetPerpendicularOnCurve(PointData source, Curve targetCurve)
	{
		// Casts the extended normal line through the source point onto the unextended target curve
		// and keeps the nearest hit on either side. That hit is snapped back onto the curve to get
		// its distance and parameter, and any exception yields null, which callers treat as no
		// projection.
		try
		{
			var perp = GetPerpendicular(source.DirectionAtPoint);
			if (perp.IsZeroLength())
				return null;

			using var ray = new Line(source.Point - perp, source.Point + perp);
			var intersectionPoints = new Point3dCollection();
			targetCurve.IntersectWith(ray, Intersect.ExtendArgument, BasePlane, intersectionPoints, IntPtr.Zero, IntPtr.Zero);
			if (intersectionPoints.Count == 0)
				return null;

			var nearPoint = new Point3d();
			var nearDist = double.MaxValue;
			foreach (Point3d ip in intersectionPoints)
			{
				var dist = source.Point.DistanceTo(ip);
				if (dist < nearDist)
				{
					nearDist = dist;
					nearPoint = ip;
				}
			}

			return new(nearPoint, targetCurve);
		}
		catch
		{
			return null;
		}
	}

	/// <summary>
	/// Distance from the point to the nearest hit of the extended line on the curve, on either
	/// side, or null when there is none.
	/// </summary>
	private static double? GetNearestIntersectionDist(Line ray, Curve curve, Point3d from)
	{
		var intersectionPoints = new Point3dCollection();
		curve.IntersectWith(ray, Intersect.ExtendArgument, BasePlane, intersectionPoints, IntPtr.Zero, IntPtr.Zero);
		if (intersectionPoints.Count == 0)
			return null;

		var nearDist = double.MaxValue;
		foreach (Point3d ip in intersectionPoints)
		{
			var dist = from.DistanceTo(ip);
			if (dist < nearDist)
				nearDist = dist;
		}

		return nearDist;
	}

	/// <summary>
	/// Keeps only points lying on both curves as they are, with neither extended.
	/// </summary>
	private static List<Point3d> GetIntersections(Curve curve, Curve secondCurve)
	{
		var intersectionPoints = new Point3dCollection();
		curve.IntersectWith(secondCurve, Intersect.OnBothOperands, BasePlane, intersectionPoints, IntPtr.Zero, IntPtr.Zero);
		if (intersectionPoints.Count == 0)
			return new();

		var res = new List<Point3d>();
		foreach (Point3d point3d in intersectionPoints)
			res.Add(point3d);

		return res;
	}

	/// <summary>
	/// Distance along the curve to its closest point, or null if any call throws.
	/// </summary>
	private static double? TryGetNearestDistAtPoint(Curve curve, Point3d pointToGetNearestPointDist)
	{
		try
		{
			return curve.GetDistAtPoint(curve.GetClosestPointTo(pointToGetNearestPointDist, false));
		}
		catch
		{
			return null;
		}
	}

	/// <summary>
	/// Получение плоского перпендикуляра
	/// </summary>
	/// <param name="tangent">Вектор, относительно которого нужно получить перпендикуляр</param>
	private static Vector3d GetPerpendicular(Vector3d tangent)
	{
		if (tangent.IsZeroLength())
			return Vector3d.ZAxis;

		// Rotates the tangent a quarter turn counter-clockwise in XY and normalises it, ignoring
		// Z; (3,4,5) gives (-0.8,0.6,0).
		return new Vector3d(-tangent.Y, tangent.X, 0).GetNormal();
	}

	private static double Clamp(double v, double lo, double hi)
		=> Math.Max(lo, Math.Min(hi, v));

	#endregion
}
