/*
 * Decides whether two viewports show views close enough that one can be aligned to the other.
 * AreCompatible runs cheap checks first, rejecting on view-type group, orientation or scale
 * mismatch, then accepts if either the crop outlines overlap enough in model space or the extents
 * of the visible model lines agree. The outline path maps each viewport's sheet box back to model
 * coordinates around the crop centre; the geometry path flattens model edges into the crop plane,
 * clips them and compares extents.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace mprAlignViews.Services
{
    public static class ViewCompatibilityService
    {
        public static bool AreCompatible(Autodesk.Revit.DB.Viewport sourceViewport, Autodesk.Revit.DB.Viewport targetViewport)
        {
            // A null source makes doc null so the method returns false; both viewports are
            // resolved through the source's document.
            Document doc = sourceViewport?.Document;
            if (!(doc?.GetElement(targetViewport.ViewId) is View targetView))
                return false;
            if (!(doc.GetElement(sourceViewport.ViewId) is View sourceView))
                return false;
            if (!AreViewTypesCompatible(sourceView, targetView))
                return false;
            if (!AreViewDirectionsCompatible(sourceView, targetView))
                return false;
            if (!AreViewScalesCompatible(sourceView, targetView))
                return false;
            // The overlap test is tried first; the curve-based comparison, which walks every model
            // element in both views, runs only when overlap falls short.
            return AreViewMatching(sourceViewport, targetViewport) || AreViewGeometriesMatching(sourceView, targetView);
        }

        /// <summary>
        /// Any two plan kinds among floor, ceiling, structural and area plans count as compatible;
        /// every other type must match exactly. Example: FloorPlan with AreaPlan passes, Section
        /// with Elevation fails, FloorPlan with Section fails on the first clause.
        /// </summary>
        private static bool AreViewTypesCompatible(View sourceView, View targetView)
        {
            var isSourcePlanView =
                sourceView.ViewType == ViewType.FloorPlan ||
                sourceView.ViewType == ViewType.CeilingPlan ||
                sourceView.ViewType == ViewType.EngineeringPlan ||
                sourceView.ViewType == ViewType.AreaPlan;
            var isTargetPlanView =
                targetView.ViewType == ViewType.FloorPlan ||
                targetView.ViewType == ViewType.CeilingPlan ||
                targetView.ViewType == ViewType.EngineeringPlan ||
                targetView.ViewType == ViewType.AreaPlan;
            return isSourcePlanView == isTargetPlanView && (isSourcePlanView || sourceView.ViewType == targetView.ViewType);
        }

        /// <summary>
        /// All three axes must agree within vector tolerance, so a view rotated or flipped relative
        /// to the other is rejected even when its normal matches.
        /// </summary>
        private static bool AreViewDirectionsCompatible(View sourceView, View targetView)
        {
            var sourceViewNormal = sourceView.ViewDirection;
            var targetViewNormal = targetView.ViewDirection;
            var sourceViewUp = sourceView.UpDirection;
            var targetViewUp = targetView.UpDirection;
            var sourceViewRight = sourceView.RightDirection;
            var targetViewRight = targetView.RightDirection;
            
            return sourceViewNormal.IsAlmostEqualTo(targetViewNormal) &&
                   sourceViewUp.IsAlmostEqualTo(targetViewUp) &&
                   sourceViewRight.IsAlmostEqualTo(targetViewRight);
        }

        /// <summary>
        /// View.Scale is an integer, so the tolerance test reduces to exact equality: 1:50 against
        /// 1:50 passes, 1:50 against 1:100 does not.
        /// </summary>
        private static bool AreViewScalesCompatible(View sourceView, View targetView)
        {
            var intScaleA = sourceView.Scale;
            var intScaleB = targetView.Scale;
            return Math.Abs(intScaleA - intScaleB) <= 0.0001;
        }

        /// <summary>
        /// Projects both crop outlines onto a plane through the origin spanned by the target's
        /// right and up axes and measures the overlap rectangle against the larger outline.
        /// Example: source spans U 0..10 and target U 2..12 with equal V 0..10, so du is 8, dv is
        /// 10, and overlap 80 over area 100 gives 0.8, which meets the 0.75 threshold.
        /// </summary>
        private static bool AreViewMatching(Autodesk.Revit.DB.Viewport sourceViewport, Autodesk.Revit.DB.Viewport targetViewport)
        {
            var doc = sourceViewport.Document;
            var sourceView = doc.GetElement(sourceViewport.ViewId) as View;
            var targetView = doc.GetElement(targetViewport.ViewId) as View;

            if (sourceView == null || targetView == null)
                return false;

            var right = targetView.RightDirection.Normalize();
            var up = targetView.UpDirection.Normalize();
            var plane = Plane.CreateByOriginAndBasis(XYZ.Zero, right, up);

            if (!TryGetCropOutlineOnPlane(sourceViewport, sourceView, plane, out var sourceMin, out var sourceMax))
                return false;
            if (!TryGetCropOutlineOnPlane(targetViewport, targetView, plane, out var targetMin, out var targetMax))
                return false;

            var minU = Math.Min(sourceMax.U, targetMax.U);
            var maxU = Math.Max(sourceMin.U, targetMin.U);
            var du = minU - maxU;

            var minV = Math.Min(sourceMax.V, targetMax.V);
            var maxV = Math.Max(sourceMin.V, targetMin.V);
            var dv = minV - maxV;

            // A non-positive width or height means the outlines only touch or lie apart.
            if (du <= 0 || dv <= 0)
                return false;

            var sourceArea = (sourceMax.U - sourceMin.U) * (sourceMax.V - sourceMin.V);
            var targetArea = (targetMax.U - targetMin.U) * (targetMax.V - targetMin.V);
            var maxArea = Math.Max(sourceArea, targetArea);

            // Guards the division below against degenerate, zero-area outlines.
            if (maxArea < 1e-9)
                return false;

            var intersectionArea = du * dv;
            var matchRatio = intersectionArea / maxArea;

            return matchRatio >= 0.75;
        }

        /// <summary>
        /// Rebuilds a viewport's outline in model coordinates: each sheet-space corner is taken
        /// relative to the viewport box centre, scaled up by the view scale and laid out along the
        /// view's right and up axes from the crop box centre, then projected onto the given plane
        /// for its U and V range.
        /// </summary>
        private static bool TryGetCropOutlineOnPlane(
            Autodesk.Revit.DB.Viewport viewport,
            View view,
            Plane plane,
            out UV min,
            out UV max)
        {
            min = null;
            max = null;

            var boxOutline = viewport.GetBoxOutline();
            var boxCenter = viewport.GetBoxCenter();

            if (boxOutline == null || boxCenter == null)
                return false;

            var right = view.RightDirection.Normalize();
            var up = view.UpDirection.Normalize();
            var anchor = GetCropCenter(view);

            // Example: at scale 100 a corner 0.1 units right of the box centre lands 10 units
            // along the right axis from the crop centre.
            XYZ ToWorld(double x, double y)
            {
                var du = (x - boxCenter.X) * view.Scale;
                var dv = (y - boxCenter.Y) * view.Scale;
                return anchor + right * du + up * dv;
            }

            var p0View = boxOutline.MinimumPoint;
            var p3View = boxOutline.MaximumPoint;

            // All four corners are mapped because, once projected onto another view's plane, the
            // extremes need not come from the two diagonal corners.
            var corners = new[]
            {
                ToWorld(p0View.X, p0View.Y),
                ToWorld(p3View.X, p0View.Y),
                ToWorld(p3View.X, p3View.Y),
                ToWorld(p0View.X, p3View.Y)
            };

            double minU = double.MaxValue;
            double minV = double.MaxValue;
            double maxU = double.MinValue;
            double maxV = double.MinValue;

            foreach (var pt in corners)
            {
                plane.Project(pt, out var uv, out _);
                minU = Math.Min(minU, uv.U);
                maxU = Math.Max(maxU, uv.U);
                minV = Math.Min(minV, uv.V);
                maxV = Math.Max(maxV, uv.V);
            }

            min = new UV(minU, minV);
            max = new UV(maxU, maxV);

            return true;
        }

        /// <summary>
        /// CropBox Min and Max are in the box's own coordinates, so the midpoint is moved to model
        /// space through its transform.
        /// </summary>
        private static XYZ GetCropCenter(View view)
        {
            var cropBox = view.CropBox;
            var localCenter = (cropBox.Min + cropBox.Max) / 2.0;
            return cropBox.Transform.OfPoint(localCenter);
        }

        /// <summary>
        /// Compares the view-local extents of each view's visible model lines; both the min and max
        /// corners must lie within a quarter of the source extent on each axis. Example: a source
        /// extent 40 wide gives tolX 10, so a target min X offset by 8 passes and one offset by 12
        /// fails. Returns false when either view yields no lines.
        /// </summary>
        private static bool AreViewGeometriesMatching(View sourceView, View targetView)
        {
            var sourceCurves = GetProjectedCurves(sourceView);
            var targetCurves = GetProjectedCurves(targetView);

            var sourceBbox = GetCurvesBoundingBox(sourceCurves);
            var targetBbox = GetCurvesBoundingBox(targetCurves);
            if (sourceBbox == null || targetBbox == null)
                return false;

            var sMin = WorldToViewLocal(sourceBbox.Min, sourceView);
            var sMax = WorldToViewLocal(sourceBbox.Max, sourceView);
            var tMin = WorldToViewLocal(targetBbox.Min, targetView);
            var tMax = WorldToViewLocal(targetBbox.Max, targetView);

            var tolX = 0.25 * Math.Abs(sMax.X - sMin.X);
            var tolY = 0.25 * Math.Abs(sMax.Y - sMin.Y);

            var matchBottomLeft = Math.Abs(sMin.X - tMin.X) <= tolX && Math.Abs(sMin.Y - tMin.Y) <= tolY;
            var matchTopRight = Math.Abs(sMax.X - tMax.X) <= tolX && Math.Abs(sMax.Y - tMax.Y) <= tolY;
            return matchBottomLeft && matchTopRight;
        }

        /// <summary>
        /// Gathers model-category elements visible in the view, turns their curves and solid edges
        /// into lines flattened onto the crop box plane, and returns them in model coordinates.
        /// With an active crop each line is first clipped to the crop rectangle in crop-box local
        /// coordinates, where the box's Min and Max X and Y are expressed.
        /// </summary>
        private static List<Curve> GetProjectedCurves(View view)
        {
            var revitDoc = view.Document;
            var revitTolerance = revitDoc.Application.ShortCurveTolerance;

            var allCurves = new List<Curve>();
            var opt = new Options
            {
                View = view,
                ComputeReferences = true,
                IncludeNonVisibleObjects = false
            };

            var cropBox = view.CropBox;
            var clipMinX = cropBox.Min.X;
            var clipMaxX = cropBox.Max.X;
            var clipMinY = cropBox.Min.Y;
            var clipMaxY = cropBox.Max.Y;
            var clipActive = view.CropBoxActive;
            // Maps model points into crop-box local space; its inverse, used below, maps the
            // flattened lines back.
            var inverse = cropBox.Transform.Inverse;

            var viewElements = new FilteredElementCollector(revitDoc, view.Id)
                .WhereElementIsNotElementType()
                .Where(e => e.Category != null && e.Category.CategoryType == CategoryType.Model);

            foreach (var elem in viewElements)
            {
                var geom = elem.get_Geometry(opt)?.GetTransformed(Transform.Identity);
                if (geom == null)
                    continue;

                var curves = ExtractCurvesFromGeometry(geom);
                foreach (var curve in curves)
                {
                    var projectedLine = ProjectCurveToViewPlane(curve, inverse, revitTolerance);
                    if (projectedLine == null)
                        continue;

                    if (!clipActive)
                    {
                        allCurves.Add(projectedLine.CreateTransformed(inverse.Inverse));
                        continue;
                    }

                    var clippedCurves = ClipCurveToBox(projectedLine, clipMinX, clipMaxX, clipMinY, clipMaxY, revitTolerance);
                    allCurves.AddRange(clippedCurves.Select(clipped => clipped.CreateTransformed(inverse.Inverse)));
                }
            }

            return allCurves;
        }

        /// <summary>
        /// Takes top-level curves as they are and every non-null edge of each solid's faces; other
        /// geometry objects, such as nested instances, add nothing.
        /// </summary>
        private static List<Curve> ExtractCurvesFromGeometry(GeometryElement geometryElement)
        {
            var curves = new List<Curve>();
            foreach (var geomObj in geometryElement)
            {
                switch (geomObj)
                {
                    case Curve curve:
                        curves.Add(curve);
                        break;
                    case Solid solid:
                        curves.AddRange(from face in solid.Faces.OfType<Face>()
                            from edgeArray in face.EdgeLoops.OfType<EdgeArray>()
                            from edge in edgeArray.OfType<Edge>()
                            select edge.AsCurve()
                            into edgeCurve
                            where edgeCurve != null
                            select edgeCurve);
                        break;
                }
            }
            return curves;
        }

        /// <summary>
        /// Returns null for anything that is not a straight line in view space, and for lines whose
        /// flattened length falls below the short curve tolerance, such as edges running along the
        /// view direction.
        /// </summary>
        private static Line ProjectCurveToViewPlane(Curve curve, Transform transformToView, double revitTolerance)
        {
            var curveInView = curve.CreateTransformed(transformToView);
            if (!(curveInView is Line line))
                return null;

            var p0 = line.GetEndPoint(0);
            var p1 = line.GetEndPoint(1);

            // Dropping local Z flattens each point onto the crop box's XY plane.
            var projectedP0 = new XYZ(p0.X, p0.Y, 0);
            var projectedP1 = new XYZ(p1.X, p1.Y, 0);

            if (projectedP0.DistanceTo(projectedP1) < revitTolerance)
                return null;

            return Line.CreateBound(projectedP0, projectedP1);
        }

        /// <summary>
        /// Liang–Barsky style clipping: the four ClipTest calls shrink the segment's parameter
        /// range t0..t1 to the part inside the rectangle, and any failing test means the segment
        /// misses the box. Example: x from -5 to 5 against minX 0 and maxX 10 gives dx 10; the
        /// first test sets t0 to 0.5, the second leaves t1 at 1, so the kept piece runs from x 0 to
        /// 5.
        /// </summary>
        private static List<Curve> ClipCurveToBox(Curve curve, double minX, double maxX, double minY, double maxY, double revitTolerance)
        {
            var result = new List<Curve>();
            if (!(curve is Line line))
                return result;

            var p0 = line.GetEndPoint(0);
            var p1 = line.GetEndPoint(1);

            var t0 = 0.0;
            var t1 = 1.0;
            var dx = p1.X - p0.X;
            var dy = p1.Y - p0.Y;

            if (!ClipTest(-dx, p0.X - minX, ref t0, ref t1)) return result;
            if (!ClipTest(dx, maxX - p0.X, ref t0, ref t1)) return result;
            if (!ClipTest(-dy, p0.Y - minY, ref t0, ref t1)) return result;
            if (!ClipTest(dy, maxY - p0.Y, ref t0, ref t1)) return result;

            var clippedP0 = p0 + t0 * (p1 - p0);
            var clippedP1 = p0 + t1 * (p1 - p0);

            // Pieces no longer than the tolerance are dropped, so a segment merely touching a box
            // edge yields an empty list.
            if (clippedP0.DistanceTo(clippedP1) > revitTolerance)
                result.Add(Line.CreateBound(clippedP0, clippedP1));

            return result;
        }

        /// <summary>
        /// p is the signed change of the edge distance along the segment and q the start's distance
        /// inside that edge. Negative p marks an entering crossing that can raise u0, positive p a
        /// leaving crossing that can lower u1; the range is empty once they cross. With p zero the
        /// segment is parallel to the edge and survives only if its start lies on the inner side.
        /// </summary>
        private static bool ClipTest(double p, double q, ref double u0, ref double u1)
        {
            if (p < 0)
            {
                var r = q / p;
                if (r > u1) return false;
                if (r > u0) u0 = r;
            }
            else if (p > 0)
            {
                var r = q / p;
                if (r < u0) return false;
                if (r < u1) u1 = r;
            }
            else
            {
                return q >= 0;
            }
            return true;
        }

        /// <summary>
        /// Only endpoints are used, which covers the lines produced above; returns null for a null
        /// or empty list so the caller can reject the match.
        /// </summary>
        private static BoundingBoxXYZ GetCurvesBoundingBox(List<Curve> curves)
        {
            if (curves == null || curves.Count == 0)
                return null;

            var minX = double.MaxValue;
            var minY = double.MaxValue;
            var minZ = double.MaxValue;
            var maxX = double.MinValue;
            var maxY = double.MinValue;
            var maxZ = double.MinValue;

            foreach (var curve in curves)
            {
                var p0 = curve.GetEndPoint(0);
                var p1 = curve.GetEndPoint(1);

                minX = Math.Min(minX, Math.Min(p0.X, p1.X));
                minY = Math.Min(minY, Math.Min(p0.Y, p1.Y));
                minZ = Math.Min(minZ, Math.Min(p0.Z, p1.Z));

                maxX = Math.Max(maxX, Math.Max(p0.X, p1.X));
                maxY = Math.Max(maxY, Math.Max(p0.Y, p1.Y));
                maxZ = Math.Max(maxZ, Math.Max(p0.Z, p1.Z));
            }

            return new BoundingBoxXYZ
            {
                Min = new XYZ(minX, minY, minZ),
                Max = new XYZ(maxX, maxY, maxZ)
            };
        }

        /// <summary>
        /// Dot products against the view's right, up and direction vectors give coordinates along
        /// those axes measured from the model origin, not from the crop centre.
        /// </summary>
        private static XYZ WorldToViewLocal(XYZ worldPoint, View view)
        {
            var viewRight = view.RightDirection;
            var viewUp = view.UpDirection;
            var viewOut = view.ViewDirection;

            var localX = worldPoint.DotProduct(viewRight);
            var localY = worldPoint.DotProduct(viewUp);
            var localZ = worldPoint.DotProduct(viewOut);
            return new XYZ(localX, localY, localZ);
        }
    }
}
