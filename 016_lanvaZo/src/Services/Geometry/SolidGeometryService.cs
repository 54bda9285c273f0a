/*
 * Reads wall and face geometry from Revit solids. It returns a solid's straight edges, the nearer
 * of a wall's two largest side faces, a wall's base curve rebuilt from the solid's vertices, the
 * non-horizontal planar faces, and the horizontal edge of a face nearest a given height. Stacked
 * walls use their stacked solid and other walls use their element solid. A missing solid or face
 * raises an exception with a localized message.
 */
namespace lanvaZo.Services.Geometry;

using Autodesk.Revit.DB;
using RenbeRia.Utils;
using ModPlusAPI;
using lanvaZo.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using Wrappers;

public class SolidGeometryService : ISolidGeometryService
{
    public IList<Line> GetLinesFromSolid(Solid? solid)
    {
        // A null solid gives an empty list, and only edges whose curve is a Line are kept.
        List<Line> list = [];
        if (solid == null)
        {
            return list;
        }

        foreach (Edge edge in solid.Edges)
        {
            Curve curve = edge.AsCurve();
            if (curve is Line line)
            {
                list.Add(line);
            }
        }

        return list;
    }

    public Face GetClosedWallFaceByPoint(XYZ locationPoint, WallWrapper wall)
    {
        Solid? wallSolid = wall.RevitWall.IsStackedWall ? wall.StackedWallSolid : wall.ElementSolid;
        if (wallSolid == null)
        {
            throw new Exception(Language.GetItem("e5"));
        }

        // Faces whose normal at UV (0,0) is parallel to Z are dropped. The rest are grouped by
        // area rounded to 3 decimals, largest first, and only the first two faces are kept.
        IEnumerable<Face> faces = wallSolid.Faces.OfType<Face>().Where(f =>
                                                                           !f.ComputeNormal(new UV())
                                                                             .IsParallelTo(XYZ.BasisZ))
                                           .GroupBy(f => Math.Round(f.Area, 3))
                                           .OrderByDescending(i => i.Key)
                                           .SelectMany(i => i.ToList())
                                           .Take(2);
        XYZ resultPoint = locationPoint;
        // The test point keeps the given X and Y but takes the solid's centroid height. If the
        // centroid cannot be computed, the given point is used unchanged.
        try
        {
            resultPoint =
                new XYZ(locationPoint.X, locationPoint.Y, wallSolid.ComputeCentroid().Z);
        }
        catch
        {
        }

        Face? resultFace = null;
        double resultLength = double.MaxValue;
        foreach (Face face in faces)
        {
            double length;
            try
            {
                // Cylindrical faces measure the distance by projecting onto the face. Other faces
                // use a plane through their first point with the normal at UV (0,0). Faces that
                // throw ArgumentsInconsistentException are skipped.
                if (face is CylindricalFace)
                {
                    IntersectionResult? project = face.Project(resultPoint);
                    if (project == null)
                    {
                        continue;
                    }

                    length = project.Distance;
                }
                else
                {
                    XYZ faceNormal = face.ComputeNormal(new UV());
                    IEnumerable<XYZ> facePoints = face.GetAllPoint();
                    Plane facePlane = Plane.CreateByNormalAndOrigin(faceNormal, facePoints.First());
                    length = facePlane.ProjectOnto(resultPoint).DistanceTo(resultPoint);
                }
            }
            catch (Autodesk.Revit.Exceptions.ArgumentsInconsistentException)
            {
                continue;
            }

            // Only a strictly shorter distance replaces the current face, so on a tie the first
            // face seen stays.
            if (length >= resultLength)
            {
                continue;
            }

            resultLength = length;
            resultFace = face;
        }

        return resultFace ?? throw new Exception(Language.GetItem("e5"));
    }

    public Curve GetWallCurveFromSolidPoints(WallWrapper wallWrapper, XYZ locationPoint)
    {
        Solid? wallSolid = wallWrapper.RevitWall.IsStackedWall ? wallWrapper.StackedWallSolid : wallWrapper.ElementSolid;
        if (wallSolid == null)
        {
            throw new Exception(Language.GetItem("e5"));
        }

        // The solid's vertices at the lowest Z, within 0.0001, form the wall base, and the two
        // furthest of them become the curve ends.
        List<XYZ> points = wallSolid.GetPointsFromSolid();
        if (!points.Any())
        {
            throw new Exception("Unable to extract points from the wall solid");
        }

        // Find minimum Z
        double minZ = points.Min(p => p.Z);
        const double tolerance = 0.0001; // Small tolerance for Z-coordinate comparison
        // Find points with minimum Z (within tolerance)
        List<XYZ> minZPoints = points.Where(p => Math.Abs(p.Z - minZ) <= tolerance).ToList();
        if (minZPoints.Count < 2)
        {
            throw new Exception("Not enough points to determine the wall curve");
        }

        // Extract two most distant points
        var (pt1, pt2) = minZPoints.GetFurthestPoints();
        Line line = Line.CreateBound(pt1, pt2);

        XYZ lineProjPoint = line.Project(locationPoint).XYZPoint;
        XYZ dirPoint = (lineProjPoint - locationPoint).Normalize();
        // The ends are swapped when needed so that, seen from above, the location point lies on
        // the right of the direction from pt1 to pt2.
        if (line.Direction.CrossProduct(dirPoint).DotProduct(XYZ.BasisZ) < 0)
        {
            (pt1, pt2) = (pt2, pt1);
        }

        // A straight location curve gives a line between the ends. An arc uses as its middle point
        // the base vertex farthest from the chord, and falls back to a line if no other vertex
        // exists. Any other curve type throws.
        return wallWrapper.LocationCurve switch
        {
            Line _ => Line.CreateBound(pt1, pt2),
            Arc _ =>
                minZPoints.Where(p => p.DistanceTo(pt1) > 0.001 && p.DistanceTo(pt2) > 0.001)
                      .OrderByDescending(p => Math.Abs((p - pt1).CrossProduct(pt2 - pt1).GetLength())).FirstOrDefault() is
                { } midPoint
                    ? Arc.Create(pt1, pt2, midPoint)
                    : Line.CreateBound(pt1, pt2),
            _ => throw new ArgumentOutOfRangeException(
                nameof(wallWrapper.LocationCurve),
                $"Unsupported location curve type {wallWrapper.LocationCurve.GetType()}") };
    }

    /// <summary>
    /// Only planar faces whose normal is not parallel to Z are returned, so curved faces and
    /// horizontal tops and bottoms are left out. A null solid gives an empty list.
    /// </summary>
    public List<Face> GetVerticalFaces(Solid? solid)
    {
        if (solid == null)
        {
            return [];
        }

        List<Face> faces = [];
        foreach (Face origFace in solid.Faces)
        {
            // отфильтровываем вертикальные грани (стены с профилем + архитектура)
            if (origFace is not PlanarFace face)
            {
                continue;
            }

            var normal = face.FaceNormal;
            if (normal.IsParallelTo(XYZ.BasisZ))
            {
                continue;
            }

            faces.Add(face);
        }

        return faces;
    }

    /// <inheritdoc cref="ISolidGeometryService.GetCurveAtLevel"/>
    public Curve? GetCurveAtLevel(Face face, double z)
    {
        if (face is not PlanarFace planarFace)
        {
            return null;
        }

        EdgeArrayArray edgeLoops = planarFace.EdgeLoops;
        if (edgeLoops.Size == 0)
        {
            return null;
        }

        // Only the first edge loop is searched. Among edges whose ends differ in Z by less than
        // 0.001, the one whose start is nearest z wins, and on a tie the first stays. For example,
        // edges at Z 0 and 3 with z = 2 give the edge at 3. If no edge is horizontal, the result
        // is null.
        EdgeArray edgeLoop = edgeLoops[0];
        Edge? found = null;
        double minDist = double.MaxValue;

        foreach (Edge edge in edgeLoop)
        {
            Curve curve = edge.AsCurve();
            var start = curve.GetEndPoint(0);
            var end = curve.GetEndPoint(1);

            // Проверяем, что ребро горизонтально
            if (!(Math.Abs(start.Z - end.Z) < 0.001))
            {
                continue;
            }

            var dist = Math.Abs(start.Z - z);
            if (!(dist < minDist))
            {
                continue;
            }

            minDist = dist;
            found = edge;
        }

        return found?.AsCurve();
    }
}
