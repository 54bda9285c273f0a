/*
 * Pairs a point on one curve with a point on another and turns the pair into a two-point Line or
 * straight Polyline, drawn top to bottom or, when reversed, bottom to top.
 */
using ModPlus_nanoCAD.Extensions;
using Teigha.DatabaseServices;
using Teigha.Geometry;

namespace solnoriaSlope.Model;

public class LineData
{
	public PointData TopPoint;
	public PointData BottomPoint;

	public LineData(PointData topPoint, PointData bottomPoint)
	{
		TopPoint = topPoint;
		BottomPoint = bottomPoint;
	}

	public Vector3d GetDirectionVector() => TopPoint.Point.GetVectorTo(BottomPoint.Point);

	public Line CreateLine(bool reverse)
	{
		var res = new Line();
		var start = reverse ? BottomPoint.Point : TopPoint.Point;
		var end = reverse ? TopPoint.Point : BottomPoint.Point;

		res.StartPoint = start;
		res.EndPoint = end;
		return res;
	}

	public Polyline CreatePolyline(bool reverse)
	{
		var pl = new Polyline();

		var start = reverse
			? BottomPoint.Point.ConvertTo2d()
			: TopPoint.Point.ConvertTo2d();

		var end = reverse
			? TopPoint.Point.ConvertTo2d()
			: BottomPoint.Point.ConvertTo2d();

		pl.AddVertexAt(0, start, 0, 0, 0);
		pl.AddVertexAt(1, end, 0, 0, 0);
		return pl;
	}

	public LineData Clone()
	{
		// Both points are cloned, so moving the copy's points leaves the original untouched.
		return new(TopPoint.Clone(), BottomPoint.Clone());
	}
}
