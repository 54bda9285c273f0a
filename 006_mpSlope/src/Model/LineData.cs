namespace mpSlope.Model;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using ModPlus.Extensions;

/// <summary>The line data.</summary>
public class LineData
{
    /// <summary>
    /// Initializes a new instance of the <see cref="LineData"/> class.
    /// </summary>
    /// <param name="topPoint">The top point data.</param>
    /// <param name="bottomPoint">The bottom point data.</param>
    public LineData(PointData topPoint, PointData bottomPoint)
    {
        TopPoint = topPoint;
        BottomPoint = bottomPoint;
    }

    /// <summary>
    /// Gets or sets the top point data.
    /// </summary>
    public PointData TopPoint;

    /// <summary>
    /// Gets or sets the bottom point data.
    /// </summary>
    public PointData BottomPoint;

    /// <summary>
    /// Gets direction vector (from TopPoint to BottomPoint).
    /// </summary>
    /// <returns>Direction vector.</returns>
    public Vector3d GetDirectionVector()
    {
        // This vector is not normalised, so its length is the line length. It is zero when both
        // points coincide.
        return TopPoint.Point.GetVectorTo(BottomPoint.Point);
    }

    /// <summary>
    /// Creates the line by the LineData
    /// </summary>
    /// <param name="reverse">Reverse direction</param>
    /// <returns>Line</returns>
    public Line CreateLine(bool reverse)
    {
        // The line runs from top to bottom by default. Reversing it swaps the ends.
        var line = new Line();
        Point3d pMax = reverse ? BottomPoint.Point : TopPoint.Point;
        Point3d pMin = reverse ? TopPoint.Point : BottomPoint.Point;
        line.StartPoint = pMax;
        line.EndPoint = pMin;
        return line;
    }

    /// <summary>
    /// Creates the polyline by the LineData
    /// </summary>
    /// <param name="reverse">Reverse direction</param>
    /// <returns>Polyline</returns>
    public Polyline CreatePolyline(bool reverse)
    {
        var polyline = new Polyline();
        Point2d pMax = reverse ? BottomPoint.Point.ConvertTo2d() : TopPoint.Point.ConvertTo2d();
        Point2d pMin = reverse ? TopPoint.Point.ConvertTo2d() : BottomPoint.Point.ConvertTo2d();
        // The vertices are 2D, so Z is dropped and the polyline lies at elevation zero.
        polyline.AddVertexAt(0, pMax, 0, 0, 0);
        polyline.AddVertexAt(1, pMin, 0, 0, 0);
        return polyline;
    }

    /// <summary>
    /// A deep copy of both points, so changes to the clone do not affect the original.
    /// </summary>
    public LineData Clone() => new(TopPoint.Clone(), BottomPoint.Clone());
}
