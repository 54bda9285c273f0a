/*
 * Wraps a group of Revit solids and answers containment and intersection questions about them
 * against another wrapper. The main containment test, IsInsideSolidByRays, takes a point inside
 * this group, casts four horizontal rays from it and counts how many of them meet the other
 * group's solids. If no such point can be found, it falls back to checking every edge point
 * instead. Volume, planar faces, edge points and the ray set are each computed on first use and
 * cached per instance, so later changes to the Solids list are not reflected. IsPointInsideSolid
 * tests points with a short vertical probe line, and every other test relies on it.
 */
namespace belviRex.Models.Wrappers
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Services;

    internal class SolidWrapper
    {
        /// <summary>
        /// Lazily filled caches. _horizontalRaysUnavailable remembers a failed ray build, so the
        /// costly construction is not attempted again.
        /// </summary>
        private List<PlanarFaceWrapper> _planarFaces;
        private RaysData _horizontalRaysFromCentroid;
        private bool _horizontalRaysUnavailable;
        private List<XYZ> _edgePoints;
        private double? _volume;

        public SolidWrapper(List<Solid> solids) => Solids = solids;

        public List<Solid> Solids { get; }

        /// <summary>
        /// Sum of the Volume of every solid, computed once and then cached in the nullable field.
        /// </summary>
        public double Volume
        {
            get
            {
                if (!_volume.HasValue)
                {
                    _volume = SumVolume();
                }

                return _volume.Value;
            }
        }

        /// <summary>
        /// Built on first access from the PlanarFace faces of all solids only; faces of any other
        /// type are skipped.
        /// </summary>
        public List<PlanarFaceWrapper> PlanarFaces => _planarFaces ?? (_planarFaces = Solids
                                                                                  .SelectMany(s => s.Faces.OfType<PlanarFace>())
                                                                                  .Select(f => new PlanarFaceWrapper(f))
                                                                                  .ToList());

        /// <summary>
        /// Проверка вхождения одного тела относительно другого методом горизонтальных лучей из средней точки тела
        /// </summary>
        /// <param name="otherSolidWrapper">Тело для проверки</param>
        /// <param name="true3Of4">3 из 4 горизонтальных лучей должны проходить сквозь тело для приема этого параметра</param>
        /// <returns></returns>
        public bool IsInsideSolidByRays(SolidWrapper otherSolidWrapper, bool true3Of4)
        {
            // A null result means no inside point could be found, so edge-point containment is
            // used instead of rays.
            RaysData rays = GetHorizontalRaysFromCentroid();
            if (rays == null)
            {
                return IsInsideByEdgePoints(otherSolidWrapper);
            }

            // The ray origin itself must lie in the other group; otherwise the result is false
            // whatever the rays hit.
            if (!otherSolidWrapper.IsPointInsideSolid(rays.Point))
            {
                return false;
            }

            // With four rays this accepts 3 or 4 hits. For example, hits on ±dir1 and +dir2 but
            // not on −dir2 gives 3, which passes, while the strict branch below would fail.
            if (true3Of4)
            {
                int intersectsCountTrue = 0;
                foreach (Line line in rays.Rays)
                {
                    if (AnyIntersects(line, otherSolidWrapper))
                    {
                        intersectsCountTrue++;
                    }
                }

                return intersectsCountTrue >= 3;
            }

            foreach (Line line in rays.Rays)
            {
                if (!AnyIntersects(line, otherSolidWrapper))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Кратко для диагностики: точка луча, внутри/снаружи, и сколько лучей дали пересечение
        /// </summary>
        public string DescribeInsideByRays(SolidWrapper otherSolidWrapper)
        {
            // Builds the same data as IsInsideSolidByRays, but evaluates every check without
            // short-circuiting so that all the counts can be reported.
            RaysData rays = GetHorizontalRaysFromCentroid();
            if (rays == null)
            {
                List<XYZ> pts = GetEdgePoints();
                int inCount = pts.Count(otherSolidWrapper.IsPointInsideSolid);
                // The fallback verdict needs every edge point to be inside. With zero points the
                // real test returns false, even though this reads "0 из 0".
                return $"лучи не построены, точек рёбер внутри {inCount} из {pts.Count}, нужны все";
            }

            var pt = rays.Point;
            bool ptIsInside = otherSolidWrapper.IsPointInsideSolid(pt);
            int rayHitCount = rays.Rays.Count(line => AnyIntersects(line, otherSolidWrapper));
            return $"точка лучей ({Mm(pt.X)}; {Mm(pt.Y)}; {Mm(pt.Z)}) мм " +
                  $"{(ptIsInside ? "внутри" : "снаружи")}, " +
                  $"лучей с пересечением {rayHitCount} из {rays.Rays.Count}";
        }

        /// <summary>
        /// True as soon as the line leaves at least one inside segment in any solid of the other
        /// group. An exception from one solid is swallowed and the next solid is tried.
        /// </summary>
        private static bool AnyIntersects(Line line, SolidWrapper otherSolidWrapper)
        {
            foreach (Solid solid in otherSolidWrapper.Solids)
            {
                try
                {
                    SolidCurveIntersection intersection = solid.IntersectWithCurve(line, GeometryUtils.CurveInsideIntersectionOptions);
                    if (intersection != null && intersection.SegmentCount > 0)
                    {
                        return true;
                    }
                }
                catch
                {
                    // ignore
                }
            }

            return false;
        }

        /// <summary>
        /// True if any pair of solids, one from each group, intersects according to the helper. An
        /// exception on any pair abandons the remaining pairs and yields false.
        /// </summary>
        public bool IsIntersectSolidByBooleanOperation(SolidWrapper otherSolidWrapper)
        {
            try
            {
                foreach (Solid solid in Solids)
                {
                    foreach (Solid otherSolid in otherSolidWrapper.Solids)
                    {
                        if (RenbeRia.Utils.GeometryUtils.Intersect(solid, otherSolid))
                        {
                            return true;
                        }
                    }
                }
            }
            catch
            {
                // ignore exception
            }

            return false;
        }

        public bool IsInside(XYZ pt) => IsPointInsideSolid(pt);

        /// <summary>
        /// The curve counts as inside only if every tessellation point passes IsPointInsideSolid. A
        /// tessellation with no points returns true, because All on an empty sequence is true.
        /// </summary>
        public bool IsInside(Curve curve) => curve.Tessellate().All(IsInside);

        /// <summary>
        /// 4 горизонтальных луча из средней точки тела (сумма центроидов) по осям X и Y
        /// </summary>
        private RaysData GetHorizontalRaysFromCentroid()
        {
            // Failure is sticky: once marked unavailable, the rays are never rebuilt for this
            // instance.
            if (_horizontalRaysUnavailable)
            {
                return null;
            }

            if (_horizontalRaysFromCentroid == null)
            {
                // The start point is the plain average of the solids' centroids. It is null if any
                // centroid computation throws, and in that case no rays are built. An empty Solids
                // list throws an ArgumentException here, and that exception is not caught.
                XYZ middle = GetMiddleCentroid();
                if (middle != null)
                {
                    // The axes are the defaults. They are replaced only when a large vertical face
                    // supplies better-aligned horizontal directions.
                    XYZ dir1 = XYZ.BasisX;
                    XYZ dir2 = XYZ.BasisY;
                    try
                    {
                        if (TryGetHorizontalDirectionsFromLargestVerticalFace(out XYZ d1, out XYZ d2))
                        {
                            dir1 = d1;
                            dir2 = d2;
                        }
                    }
                    catch
                    {
                        // fall back to axis-aligned directions
                    }

                    // Если средняя точка вне тела, берём середину самого длинного отрезка вспомогательной линии внутри тела
                    if (!IsPointInsideSolid(middle))
                    {
                        // Help lines run 1000 units each way from the average point. Four
                        // directions are tried in order: dir1, dir2, then the world X and world Y
                        // axes. The first one for which some solid gives a line is used.
                        Line helpLine = Line.CreateBound(middle - (dir1 * 1000), middle + (dir1 * 1000));
                        Line insideLine = GetLongestInsideLine(helpLine);
                        if (insideLine == null)
                        {
                            helpLine = Line.CreateBound(middle - (dir2 * 1000), middle + (dir2 * 1000));
                            insideLine = GetLongestInsideLine(helpLine);
                        }

                        if (insideLine == null)
                        {
                            helpLine = Line.CreateBound(middle - (XYZ.BasisX * 1000), middle + (XYZ.BasisX * 1000));
                            insideLine = GetLongestInsideLine(helpLine);
                            if (insideLine == null)
                            {
                                helpLine = Line.CreateBound(middle - (XYZ.BasisY * 1000), middle + (XYZ.BasisY * 1000));
                                insideLine = GetLongestInsideLine(helpLine);
                            }
                        }

                        if (insideLine == null)
                        {
                            _horizontalRaysUnavailable = true;
                            return null;
                        }

                        // The start point becomes the centre point of the longest line found,
                        // which moves an outside average (for example, one between two separate
                        // solids) onto a line that a solid returned.
                        middle = RenbeRia.Utils.GeometryUtils.GetCenterPoint(insideLine);
                    }

                    // Four rays of length 1000 start at the point and go along −dir1, +dir1, −dir2
                    // and +dir2.
                    _horizontalRaysFromCentroid = new RaysData(middle);
                    _horizontalRaysFromCentroid.Rays.AddRange(new[]
                    {
                        Line.CreateBound(middle, middle - (dir1 * 1000)),
                        Line.CreateBound(middle, middle + (dir1 * 1000)),
                        Line.CreateBound(middle, middle - (dir2 * 1000)),
                        Line.CreateBound(middle, middle + (dir2 * 1000))
                    });
                }
            }

            // This is reached with a null cache only when the centroid could not be computed.
            if (_horizontalRaysFromCentroid == null)
            {
                _horizontalRaysUnavailable = true;
            }

            return _horizontalRaysFromCentroid;
        }

        /// <summary>
        /// Запасной способ вхождения всех точек рёбер одного тела в другое
        /// </summary>
        private bool IsInsideByEdgePoints(SolidWrapper otherSolidWrapper)
        {
            List<XYZ> points = GetEdgePoints();
            // No tessellated edge points (for example, every edge's tessellation threw) is treated
            // as not inside.
            if (points.Count == 0)
            {
                return false;
            }

            foreach (XYZ point in points)
            {
                if (!otherSolidWrapper.IsPointInsideSolid(point))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Tessellation points from every edge of every solid, cached after the first call. An edge
        /// whose tessellation throws is skipped. A point is added only if it is not IsAlmostEqualTo
        /// any point already collected, so vertices shared by neighbouring edges appear once.
        /// </summary>
        private List<XYZ> GetEdgePoints()
        {
            if (_edgePoints != null)
            {
                return _edgePoints;
            }

            var result = new List<XYZ>();
            foreach (Solid solid in Solids)
            {
                foreach (Edge edge in solid.Edges)
                {
                    IList<XYZ> tess;
                    try
                    {
                        tess = edge.Tessellate();
                    }
                    catch
                    {
                        continue;
                    }

                    foreach (XYZ point in tess)
                    {
                        if (result.All(p => !p.IsAlmostEqualTo(point)))
                        {
                            result.Add(point);
                        }
                    }
                }
            }

            _edgePoints = result;
            return result;
        }

        /// <summary>
        /// Asks each solid for its line along helpLine and keeps the longest one. It returns null
        /// when no solid gives a line, or when all given lines have zero length, because the
        /// comparison is strict.
        /// </summary>
        private Line GetLongestInsideLine(Line helpLine)
        {
            Line result = null;
            double maxLength = 0;
            foreach (Solid solid in Solids)
            {
                Line line = RenbeRia.Utils.GeometryUtils.GetInsideLine(solid, helpLine);
                if (line == null)
                {
                    continue;
                }

                double length = line.Length;
                if (length > maxLength)
                {
                    maxLength = length;
                    result = line;
                }
            }

            return result;
        }

        /// <summary>
        /// Два ортогональных горизонтальных направления из крупнейшей грани, чья нормаль / ось цилиндра перпендикулярны Z
        /// </summary>
        private bool TryGetHorizontalDirectionsFromLargestVerticalFace(out XYZ dir1, out XYZ dir2)
        {
            dir1 = null;
            dir2 = null;

            try
            {
                // Keeps the single largest face whose normal is roughly horizontal. Ties keep the
                // face found first, because the comparison is strict.
                Face largestFace = null;
                double maxArea = 0;
                XYZ verticalNormal = null;
                XYZ cylinderAxis = null;

                foreach (Face face in Solids.SelectMany(s => s.Faces.OfType<Face>()))
                {
                    if (face == null)
                    {
                        continue;
                    }

                    if (face is PlanarFace pf)
                    {
                        XYZ normal = pf.FaceNormal;
                        if (normal == null)
                        {
                            continue;
                        }

                        // A planar face qualifies only when |normal.Z| ≤ 0.1, meaning
                        // near-vertical walls. Floors, roofs and steep slopes are skipped.
                        if (Math.Abs(normal.Z) > 0.1)
                        {
                            continue;
                        }

                        if (pf.Area > maxArea)
                        {
                            largestFace = pf;
                            maxArea = pf.Area;
                            verticalNormal = normal;
                            cylinderAxis = null;
                        }

                        continue;
                    }

                    if (face is CylindricalFace cyl)
                    {
                        XYZ axis = cyl.Axis;
                        if (axis == null)
                        {
                            continue;
                        }

                        double axisLength = axis.GetLength();
                        if (axisLength < 1e-9)
                        {
                            continue;
                        }

                        axis = axis / axisLength;
                        // Only cylinders with a near-vertical axis (|axis.Z| ≥ 0.9 after
                        // normalizing) are considered. Their normal is sampled at the centre of
                        // the UV bounding box.
                        if (Math.Abs(axis.Z) < 0.9)
                        {
                            continue;
                        }

                        BoundingBoxUV bb = cyl.GetBoundingBox();
                        if (bb == null)
                        {
                            continue;
                        }

                        var midUv = new UV((bb.Min.U + bb.Max.U) * 0.5, (bb.Min.V + bb.Max.V) * 0.5);
                        XYZ n = cyl.ComputeNormal(midUv);
                        if (n == null)
                        {
                            continue;
                        }

                        if (Math.Abs(n.Z) > 0.1)
                        {
                            continue;
                        }

                        if (cyl.Area > maxArea)
                        {
                            largestFace = cyl;
                            maxArea = cyl.Area;
                            verticalNormal = n;
                            cylinderAxis = axis;
                        }
                    }
                }

                if (largestFace == null || maxArea < 1e-9 || verticalNormal == null)
                {
                    return false;
                }

                double lenN = verticalNormal.GetLength();
                if (lenN < 1e-9)
                {
                    return false;
                }

                // d1 is the face normal and d2 is perpendicular to it in the horizontal plane. For
                // a planar normal (1,0,0), BasisZ × d1 gives (0,1,0). For a cylinder with axis
                // (0,0,−1), the sign of d2 flips, which does not matter because rays are cast both
                // ways.
                XYZ d1 = verticalNormal / lenN;
                XYZ d2;
                if (cylinderAxis != null)
                {
                    d2 = cylinderAxis.CrossProduct(d1);
                }
                else
                {
                    d2 = XYZ.BasisZ.CrossProduct(d1);
                }

                // A zero-length cross product means the normal was parallel to the crossing
                // vector, so no direction pair is produced.
                double len2 = d2.GetLength();
                if (len2 < 1e-9)
                {
                    return false;
                }

                d2 /= len2;
                dir1 = d1;
                dir2 = d2;
                return true;
            }
            catch
            {
                dir1 = null;
                dir2 = null;
                return false;
            }
        }

        private double SumVolume()
        {
            double volume = 0;
            foreach (Solid solid in Solids)
            {
                volume += solid.Volume;
            }

            return volume;
        }

        private XYZ GetMiddleCentroid()
        {
            XYZ result;
            if (Solids.Any())
            {
                try
                {
                    // This is an unweighted mean, so each solid counts equally whatever its
                    // volume.
                    result = GetCenterPoint(Solids.Select(s => s.ComputeCentroid()).ToList());
                }
                catch
                {
                    result = null;
                }
            }
            else
            {
                throw new ArgumentException("Failed to obtain solid centroid or solids middle centroid");
            }

            return result;
        }

        private static XYZ GetCenterPoint(List<XYZ> points)
        {
            // Takes the arithmetic mean of each coordinate. For example, centroids (0,0,0) and
            // (2,4,0) give (1,2,0).
            var arrXcor = points.Select(p => p.X).ToArray();
            var arrYcor = points.Select(p => p.Y).ToArray();
            var arrZcor = points.Select(p => p.Z).ToArray();
            return new XYZ(arrXcor.Sum() / arrXcor.Length, arrYcor.Sum() / arrYcor.Length, arrZcor.Sum() / arrZcor.Length);
        }

        private bool IsPointInsideSolid(XYZ pt)
        {
            try
            {
                // A vertical probe line running 1 unit below to 1 unit above the point. The point
                // counts as inside when the helper returns a non-null line for any solid. Any
                // exception gives false.
                Line helperLine = Line.CreateBound(pt - (XYZ.BasisZ * 1), pt + (XYZ.BasisZ * 1));
                foreach (Solid solid in Solids)
                {
                    if (RenbeRia.Utils.GeometryUtils.GetInsideLine(solid, helperLine) != null)
                    {
                        return true;
                    }
                }
            }
            catch
            {
                // ignore exception
            }

            return false;
        }

        /// <summary>
        /// Multiplies by 304.8, the number of millimetres in a foot, and rounds to a whole number
        /// with invariant formatting. For example, 1.5 gives 457.2, which is written as "457".
        /// </summary>
        internal static string Mm(double feet) => (feet * 304.8).ToString("F0", CultureInfo.InvariantCulture);

        /// <summary>
        /// Holds the ray start point together with its rays. The list starts empty and is filled by
        /// GetHorizontalRaysFromCentroid after construction.
        /// </summary>
        private class RaysData
        {
            public RaysData(XYZ point)
            {
                Point = point;
                Rays = new List<Line>();
            }

            public XYZ Point { get; }

            public List<Line> Rays { get; }
        }
    }
}
