/*
 * Wraps a straight line, a straight edge or a planar face of an element, possibly from a linked
 * model, together with the view plane. The constructor projects the object onto that plane to get
 * CheckLineOnPlane. IsParallel uses that line to compare other geometry, and GetImprovedWorkLine
 * uses it to reshape a work line. FixReference passes the object's reference, element and link
 * instance to ReferenceHelper and returns null for other geometry kinds.
 */
using System;
using System.Linq;
using Autodesk.Revit.DB;
using mprDimByLine.Services;
using RenbeRia.Utils;

namespace mprDimByLine.Models
{
    public class GeometryItem
    {
        private readonly RevitLinkInstance _linkInstance;
        private readonly Plane _viewPlane;
        private readonly Element _elementFrom;

        /// <summary>
        /// Throws ArgumentOutOfRangeException for anything other than a line, an edge whose curve
        /// is a line, or a planar face, because GetHelpLineOnPlane has no case for it.
        /// </summary>
        public GeometryItem(GeometryObject geometryObject, Plane viewPlane, Element element, RevitLinkInstance revitLinkInstance)
        {
            GeometryObject = geometryObject;
            CheckLineOnPlane = GetHelpLineOnPlane(
                geometryObject,
                viewPlane,
                out var distanceToPlane);
            DistanceToPlane = distanceToPlane;
            _viewPlane = viewPlane;
            _elementFrom = element;
            if (revitLinkInstance != null)
                _linkInstance = revitLinkInstance;
        }

        public Line CheckLineOnPlane { get; }

        public double DistanceToPlane { get; }

        public GeometryObject GeometryObject { get; }

        public Reference FixReference(Document doc)
        {
            return GeometryObject switch
            {
                PlanarFace face => ReferenceHelper.FixReference(face.Reference, doc, _elementFrom, _linkInstance),
                Line line => ReferenceHelper.FixReference(line.Reference, doc, _elementFrom, _linkInstance),
                Edge edge => ReferenceHelper.FixReference(edge.Reference, doc, _elementFrom, _linkInstance),
                _ => null
            };
        }

        public bool IsParallel(GeometryObject geometryObject)
        {
            // The other object is projected the same way; if no help line results, it counts as
            // not parallel.
            var line = GetHelpLineOnPlane(geometryObject, _viewPlane, out _);
            return line != null && CheckLineOnPlane.IsParallelTo(line);
        }

        public Line GetImprovedWorkLine(Line workLine)
        {
            // The plane's normal is the check line's direction, and the plane passes through the
            // work line's start. Projecting onto it strips each endpoint's offset along the check
            // line. For example, with the check line along X, a work line (0,0,0)-(10,5,0) becomes
            // (0,0,0)-(0,5,0). A work line parallel to the check line collapses to one point,
            // which Line.CreateBound rejects.
            var plane = Plane.CreateByNormalAndOrigin(
                CheckLineOnPlane.Direction,
                workLine.GetEndPoint(0));
            var start = plane.ProjectOnto(workLine.GetEndPoint(0));
            var end = plane.ProjectOnto(workLine.GetEndPoint(1));
            return Line.CreateBound(start, end);
        }

        private static Line GetHelpLineOnPlane(GeometryObject geometryObject, Plane plane, out double distanceToPlane)
        {
            switch (geometryObject)
            {
                case Line line:
                {
                    var startProjected = plane.ProjectOnto(line.GetEndPoint(0));
                    // Only the start point's distance from the plane is measured.
                    distanceToPlane = startProjected.DistanceTo(line.GetEndPoint(0));
                    return GeometryUtils.TryCreateLine(startProjected, plane.ProjectOnto(line.GetEndPoint(1)));
                }
                case Edge edge when edge.AsCurve() is Line edgeCurveLine:
                {
                    var startProjected = plane.ProjectOnto(edgeCurveLine.GetEndPoint(0));
                    distanceToPlane = startProjected.DistanceTo(edgeCurveLine.GetEndPoint(0));
                    return GeometryUtils.TryCreateLine(startProjected, plane.ProjectOnto(edgeCurveLine.GetEndPoint(1)));
                }
                case PlanarFace face:
                {
                    // Faces report zero distance. Their help line joins the two tessellated
                    // boundary points picked by GetFurthestPoints, projected onto the plane.
                    distanceToPlane = 0;
                    var furthestPoints = GeometryUtils.GetFurthestPoints(
                        face.GetEdgesAsCurveLoops()
                            .SelectMany(l => l.SelectMany(c => c.Tessellate()))
                            .ToList());
                    return GeometryUtils.TryCreateLine(
                        plane.ProjectOnto(furthestPoints.Item1),
                        plane.ProjectOnto(furthestPoints.Item2));
                }
                default:
                    throw new ArgumentOutOfRangeException(nameof(GeometryObject));
            }
        }
    }
}
