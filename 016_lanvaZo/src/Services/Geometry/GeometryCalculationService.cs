/*
 * Measures the vertical span of a set of points and finds the horizontal direction from a point
 * toward a line. When no such direction exists, it reports a fatal result.
 */
namespace lanvaZo.Services.Geometry;

using Autodesk.Revit.DB;
using RenbeRia.Utils;
using ModPlusAPI;
using ModPlusAPI.Enums;
using ModPlusAPI.Services;
using System;
using System.Collections.Generic;
using System.Linq;

public class GeometryCalculationService : IGeometryCalculationService
{
    private const int ToleranceSign = 5;

    public double GetHeightBetweenPoints(List<XYZ> points)
    {
        // Heights are rounded to 5 decimals before grouping, so near-equal heights merge. For
        // example, Z values of 1.000001 and 3.5 give a height of 2.5.
        List<IGrouping<double, XYZ>> pointRounded = points.GroupBy(p => Math.Round(p.Z, ToleranceSign)).ToList();
        // The lowest and highest levels are taken whatever the input order. An empty list gives 0.
        double? minZ = pointRounded.Min(g => (double?)g.Key);
        double? maxZ = pointRounded.Max(g => (double?)g.Key);

        return !maxZ.HasValue || !minZ.HasValue ? 0 : maxZ.Value - minZ.Value;
    }

    public XYZ GetViewDirection(Line line, XYZ locationPoint, ResultService resultService)
    {
        // The plane is vertical and holds the line. Projecting the point onto it and subtracting
        // gives the way from the point to the line, which is zero when the point lies on the
        // plane.
        XYZ normal = line.Direction.CrossProduct(XYZ.BasisZ);

        Plane plane = Plane.CreateByNormalAndOrigin(normal, line.GetEndPoint(0));
        XYZ projPoint = plane.ProjectOnto(locationPoint);

        XYZ direction = projPoint - locationPoint;
        if (direction.GetLength() < 0.0001)
        {
            resultService.Add(Language.GetItem("invalidViewDirection"), ResultItemType.Fatal);
            return XYZ.Zero;
        }

        return direction.Normalize();
    }
}
