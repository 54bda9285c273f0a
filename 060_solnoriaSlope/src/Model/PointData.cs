#if NANOCAD
using Teigha.DatabaseServices;
using Teigha.Geometry;
#else
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
#endif

#if NANOCAD
namespace solnoriaSlope.Model;
#else
namespace mpSlope.Model;
#endif

/// <summary>
/// A point on a curve together with its distance, parameter and first derivative there; the four
/// values must describe the same curve location.
/// </summary>
public class PointData
{
	public Point3d Point;
	public Vector3d DirectionAtPoint;
	public double DistOnCurve;
	public double ParameterOnCurve;

	/// <summary>
	/// Stores the values as given without checking them against any curve.
	/// </summary>
	public PointData(double distOnCurve, double parameterOnCurve, Point3d point, Vector3d directionAtPoint)
	{
		DistOnCurve = distOnCurve;
		ParameterOnCurve = parameterOnCurve;
		Point = point;
		DirectionAtPoint = directionAtPoint;
	}

	public PointData(double parameterOnCurve, Curve curve)
	{
		ParameterOnCurve = parameterOnCurve;
		DistOnCurve = curve.GetDistanceAtParameter(parameterOnCurve);
		DirectionAtPoint = curve.GetFirstDerivative(parameterOnCurve);
		Point = curve.GetPointAtParameter(parameterOnCurve);
	}

	/// <summary>
	/// The point is snapped to the curve without extension, so a far-off point maps to the nearest
	/// end.
	/// </summary>
	public PointData(Point3d pointToFindClosestTo, Curve curve)
	{
		var closestPoint = curve.GetClosestPointTo(pointToFindClosestTo, false);
		ParameterOnCurve = curve.GetParameterAtPoint(closestPoint);
		DistOnCurve = curve.GetDistanceAtParameter(ParameterOnCurve);
		DirectionAtPoint = curve.GetFirstDerivative(ParameterOnCurve);
		Point = curve.GetPointAtParameter(ParameterOnCurve);
	}

	public PointData Clone()
	{
		return new(DistOnCurve, ParameterOnCurve, Point, DirectionAtPoint);
	}
}
