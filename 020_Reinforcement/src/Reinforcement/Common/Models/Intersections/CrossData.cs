/*
 * Splits the plan geometry of two crossing linear elements into middle points that lie along each
 * element, ordered outward from the crossing. The constructor takes the first element, takes the
 * first other element as the second, and then fills both point lists in one pass. That pass
 * flattens each element's straight edges that run parallel to its location line onto Z = 0 and
 * intersects them. It then takes midpoints between crossings that line up with an element, and
 * assigns each pair of midpoints to the element its connecting line runs along. Throughout, two
 * unit vectors count as parallel when the absolute value of their dot product lies within 0.01 of
 * 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using RenbeRia.Models;
using RenbeRia.Utils;
using Reinforcement.Common.Utils;

namespace Reinforcement.Common.Models.Intersections
{
    /// <summary>
    /// Cross intersection data
    /// </summary>
    public class CrossData
    {

        /// <summary>
        /// Its Elements, IntersectionPoint, widths, solids and location lines feed every
        /// computation in this class.
        /// </summary>
        private readonly BaseIntersection _intersection;

        /// <summary>
        /// Initializes a new instance of the <see cref="CrossData"/> class.
        /// </summary>
        /// <param name="intersection">Linear intersection</param>
        public CrossData(BaseIntersection intersection)
        {
            _intersection = intersection;
            FirstElement = _intersection.Elements.First();
            // This must run after FirstElement is set, because it looks for an element that is a
            // different reference from it.
            SecondElement = GetSecondElement();
            GetMiddlePointsOnIntersectionLines();
        }

        /// <summary>
        /// Первый элемент из пересечения
        /// </summary>
        public BaseLinearAdvancedElement FirstElement { get; }

        /// <summary>
        /// Второй элемент из пересечения
        /// </summary>
        public BaseLinearAdvancedElement SecondElement { get; }

        /// <summary>
        /// Unidirectional middle points for first element edges
        /// </summary>
        public List<XYZ> FirstElementUnidirectionalMiddlePoints { get; private set; }

        /// <summary>
        /// Unidirectional middle points for second element edges
        /// </summary>
        public List<XYZ> SecondElementUnidirectionalMiddlePoints { get; private set; }

        private BaseLinearAdvancedElement GetSecondElement()
        {
            // Requires the intersection to hold at least one element other than FirstElement; the
            // first such element is returned.
            return _intersection.Elements.First(aw => aw != FirstElement);
        }

        private void GetMiddlePointsOnIntersectionLines()
        {
            FirstElementUnidirectionalMiddlePoints = new List<XYZ>();
            SecondElementUnidirectionalMiddlePoints = new List<XYZ>();
            var commonPoints = new List<XYZ>();
            var subLines = new List<Line>();
            var plane = Plane.CreateByNormalAndOrigin(XYZ.BasisZ, XYZ.Zero);
            // The largest width among the elements, used to lengthen every edge at both ends.
            var maxWidth = _intersection.Elements.Select(aw => aw.Width).Max();
            var projectedIntersectionPt = GeometryUtils.ProjectOnto(plane, _intersection.IntersectionPoint);
            foreach (var wall in _intersection.Elements)
            {
                foreach (Edge edge in wall.Solid.Edges)
                {
                    if (edge.AsCurve() is Line line)
                    {
                        // Keeps only edges parallel to their own element's location line. For
                        // example, a dot product of -0.995 gives |0.995 - 1| = 0.005 < 0.01, so
                        // that edge passes.
                        if (Math.Abs(Math.Abs(line.Direction.DotProduct(wall.LocationLine.Direction)) - 1) < 0.01)
                        {
                            // Each edge is lengthened by maxWidth at both ends and projected to Z
                            // = 0, so that edges of one element reach across the other element and
                            // cross its edges in plan.
                            subLines.Add(
                                Line.CreateBound(
                                    GeometryUtils.ProjectOnto(plane, line.GetEndPoint(0) - line.Direction * maxWidth),
                                    GeometryUtils.ProjectOnto(plane, line.GetEndPoint(1) + line.Direction * maxWidth)));
                        }
                    }
                }
            }

            for (var i = 0; i < subLines.Count; i++)
            {
                for (var j = 0; j < subLines.Count; j++)
                {
                    if (i == j)
                        continue;

                    // Each ordered pair is tested, so every crossing is offered twice, and it is
                    // added through AddIfNotSimilar.
                    if (GeometryUtils.IsIntersectCurve(subLines[i], subLines[j], out var intersectionPoints))
                    {
                        commonPoints.AddIfNotSimilar(intersectionPoints.First().Point);
                    }
                }
            }

            var centralPoints = new List<XYZ>();
            for (var i = 0; i < commonPoints.Count; i++)
            {
                for (var j = 0; j < commonPoints.Count; j++)
                {
                    if (i == j)
                        continue;
                    // Two crossings joined along an element's direction bound one side of the
                    // overlap, and their midpoint becomes a candidate middle point.
                    if (HasSimilarVector((commonPoints[i] - commonPoints[j]).Normalize()))
                    {
                        var center = (commonPoints[i] + commonPoints[j]) / 2;
                        if (!centralPoints.HasSimilarPoint(center))
                        {
                            // A midpoint is kept only if the direction from the projected crossing
                            // point to it is parallel to some element.
                            if (HasSimilarVector((center - projectedIntersectionPt).Normalize()))
                                centralPoints.Add(center);
                        }
                    }
                }
            }

            // Pairs are formed starting from the end of the list. Matched points are set to null,
            // so each point joins at most one pair.
            for (var i = centralPoints.Count - 1; i >= 0; i--)
            {
                if (centralPoints[i] is null)
                    continue;
                for (var j = centralPoints.Count - 1; j >= 0; j--)
                {
                    if (centralPoints[j] is null)
                        continue;
                    // Points closer than 0.01 to each other are never paired, and this includes a
                    // point compared with itself.
                    if (Math.Abs(centralPoints[i].DistanceTo(centralPoints[j])) < 0.01)
                        continue;

                    // A pair aligned with the first element goes into the first list; otherwise, a
                    // pair aligned with the second element goes into the second list. The first
                    // match ends the search for point i.
                    if (HasSimilarVector((centralPoints[i] - centralPoints[j]).Normalize(), FirstElement))
                    {
                        FirstElementUnidirectionalMiddlePoints.AddIfNotSimilar(centralPoints[i]);
                        FirstElementUnidirectionalMiddlePoints.AddIfNotSimilar(centralPoints[j]);
                        centralPoints[i] = null;
                        centralPoints[j] = null;
                        break;
                    }

                    if (HasSimilarVector((centralPoints[i] - centralPoints[j]).Normalize(), SecondElement))
                    {
                        SecondElementUnidirectionalMiddlePoints.AddIfNotSimilar(centralPoints[i]);
                        SecondElementUnidirectionalMiddlePoints.AddIfNotSimilar(centralPoints[j]);
                        centralPoints[i] = null;
                        centralPoints[j] = null;
                        break;
                    }
                }
            }

            // Both lists are sorted by distance from the projected crossing point, nearest first.
            FirstElementUnidirectionalMiddlePoints.Sort((p1, p2) =>
                p1.DistanceTo(projectedIntersectionPt).CompareTo(p2.DistanceTo(projectedIntersectionPt)));
            SecondElementUnidirectionalMiddlePoints.Sort((p1, p2) =>
                p1.DistanceTo(projectedIntersectionPt).CompareTo(p2.DistanceTo(projectedIntersectionPt)));
        }

        /// <summary>
        /// Returns true when the vector is parallel to the location line of any element in the
        /// intersection.
        /// </summary>
        private bool HasSimilarVector(XYZ vector)
        {
            foreach (var wall in _intersection.Elements)
            {
                if (Math.Abs(Math.Abs(wall.LocationLine.Direction.DotProduct(vector)) - 1) < 0.01)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Applies the same parallel test, but only against the given element.
        /// </summary>
        private bool HasSimilarVector(XYZ vector, BaseLinearAdvancedElement advancedWall)
        {
            return Math.Abs(Math.Abs(advancedWall.LocationLine.Direction.DotProduct(vector)) - 1) < 0.01;
        }
    }
}
