/*
 * Derives plan-view corner points where two linear elements meet, and the base points where corner
 * details are placed. Only Elements[0] and Elements[1] of the intersection are used. The
 * constructor computes OutsidePoint first, because the inside point is searched relative to it,
 * and then stores each element's location vector. The outside point comes from intersecting two
 * planar faces. The inside point comes from crossing the elements' offset location lines after
 * flattening them to Z = 0. The two public methods shift lines through these points by the given
 * binding distances and return the point where the shifted lines meet.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using RenbeRia.Utils;
using Reinforcement.Common.Models.ReinforcementAdvancedData;
using Reinforcement.Common.Utils;
using GeometryUtils = RenbeRia.Utils.GeometryUtils;

namespace Reinforcement.Common.Models.Intersections
{
    /// <summary>
    /// Corner intersection data
    /// </summary>
    public class CornerData
    {
        /// <summary>
        /// Supplies the two elements, their location planes and their offset lines. It is kept so
        /// that the public methods can query the planes after construction.
        /// </summary>
        private readonly BaseIntersection _intersection;

        /// <summary>
        /// Initializes a new instance of the <see cref="CornerData"/> class.
        /// </summary>
        /// <param name="intersection">Linear intersection</param>
        public CornerData(BaseIntersection intersection)
        {
            _intersection = intersection;
            // The order matters: GetInsideCornerPoint reads OutsidePoint and returns null when
            // OutsidePoint is unset or could not be found.
            OutsidePoint = GetOutsideCornerPoint();
            InsidePoint = GetInsideCornerPoint();
            FirstElementLocationVector = intersection.GetLocationVector(intersection.Elements[0]);
            SecondElementLocationVector = intersection.GetLocationVector(intersection.Elements[1]);
        }

        /// <summary>
        /// Inside corner point
        /// </summary>
        public XYZ InsidePoint { get; }

        /// <summary>
        /// Outside corner point
        /// </summary>
        public XYZ OutsidePoint { get; }

        /// <summary>
        /// Location vector of the first element
        /// </summary>
        public XYZ FirstElementLocationVector { get; }

        /// <summary>
        /// Location vector of the second element
        /// </summary>
        public XYZ SecondElementLocationVector { get; }

        /// <summary>
        /// Get outside detail base point
        /// </summary>
        public XYZ GetOutsideDetailBasePoint(
            double inFirstElementDetailBinding,
            double inSecondElementDetailBinding)
        {
            // These lines run only forward from the outside point, over 100 times each location
            // vector, so the meeting point is sought on the side the vectors point to.
            var locationLineForFirstDetail = Line.CreateBound(OutsidePoint, OutsidePoint + FirstElementLocationVector * 100);
            var locationLineForSecondDetail = Line.CreateBound(OutsidePoint, OutsidePoint + SecondElementLocationVector * 100);
            // This is the unit vector from the outside point straight toward the element's
            // location plane. Moving along it by the binding places the detail line that far in
            // from the outer corner.
            var directionForFirstWall = (GeometryUtils.ProjectOnto(_intersection.Elements[0].LocationPlane, OutsidePoint) - OutsidePoint).Normalize();
            var directionForSecondWall = (GeometryUtils.ProjectOnto(_intersection.Elements[1].LocationPlane, OutsidePoint) - OutsidePoint).Normalize();

            // Example: with bindings 0.1 and 0.15, the first line moves 0.1 toward the first
            // element's plane and the second line moves 0.15 toward the second element's plane.
            // Their crossing is the returned base point.
            locationLineForFirstDetail = (Line)locationLineForFirstDetail.CreateTransformed(Transform.CreateTranslation(directionForFirstWall * inFirstElementDetailBinding));
            locationLineForSecondDetail = (Line)locationLineForSecondDetail.CreateTransformed(Transform.CreateTranslation(directionForSecondWall * inSecondElementDetailBinding));

            GeometryUtils.IsIntersectCurve(locationLineForFirstDetail, locationLineForSecondDetail, out var intersectionPoints);

            // The first reported intersection point is used, so the two shifted lines are expected
            // to cross.
            return intersectionPoints.First().Point;
        }

        /// <summary>
        /// Get inside detail base point
        /// </summary>
        public XYZ GetInsideDetailBasePoint(double inFirstWallDetailBinding, double inSecondWallDetailBinding)
        {
            // Unlike the outside variant, these lines extend 100 location vectors in both
            // directions, so the crossing can be found on either side of the inside point.
            var locationLineForFirstDetail = Line.CreateBound(InsidePoint - FirstElementLocationVector * 100, InsidePoint + FirstElementLocationVector * 100);
            var locationLineForSecondDetail = Line.CreateBound(InsidePoint - SecondElementLocationVector * 100, InsidePoint + SecondElementLocationVector * 100);
            // As in the outside variant, each direction points from the inside point toward that
            // element's location plane.
            var directionForFirstWall = (GeometryUtils.ProjectOnto(_intersection.Elements[0].LocationPlane, InsidePoint) - InsidePoint).Normalize();
            var directionForSecondWall = (GeometryUtils.ProjectOnto(_intersection.Elements[1].LocationPlane, InsidePoint) - InsidePoint).Normalize();

            locationLineForFirstDetail = (Line)locationLineForFirstDetail.CreateTransformed(Transform.CreateTranslation(directionForFirstWall * inFirstWallDetailBinding));
            locationLineForSecondDetail = (Line)locationLineForSecondDetail.CreateTransformed(Transform.CreateTranslation(directionForSecondWall * inSecondWallDetailBinding));

            GeometryUtils.IsIntersectCurve(locationLineForFirstDetail, locationLineForSecondDetail, out var intersectionPoints);

            return intersectionPoints.First().Point;
        }

        private XYZ GetInsideCornerPoint()
        {
            if (OutsidePoint == null)
                return null;

            var firstWall = _intersection.Elements[0];
            var secondWall = _intersection.Elements[1];
            // Each offset location line is flattened to Z = 0 and extended by 100, so lines of the
            // two walls can still meet beyond their original ends.
            var firstWallOffsetLines = new List<Line>();
            foreach (var offsetLocationLine in firstWall.OffsetLocationLines)
            {
                var ptStart = offsetLocationLine.GetEndPoint(0);
                var ptEnd = offsetLocationLine.GetEndPoint(1);
                firstWallOffsetLines.Add(
                    GeometryUtils.GetExtended(
                        Line.CreateBound(new XYZ(ptStart.X, ptStart.Y, 0), new XYZ(ptEnd.X, ptEnd.Y, 0)), 100));
            }

            var secondWallOffsetLines = new List<Line>();
            foreach (var offsetLocationLine in secondWall.OffsetLocationLines)
            {
                var ptStart = offsetLocationLine.GetEndPoint(0);
                var ptEnd = offsetLocationLine.GetEndPoint(1);
                secondWallOffsetLines.Add(
                    GeometryUtils.GetExtended(
                        Line.CreateBound(new XYZ(ptStart.X, ptStart.Y, 0), new XYZ(ptEnd.X, ptEnd.Y, 0)), 100));
            }

            // Every pairing of a first-wall line with a second-wall line is tried, and each
            // crossing contributes only its first point.
            var intersectionPoints = new List<XYZ>();
            foreach (var line in firstWallOffsetLines)
            {
                foreach (var offsetLocationLine2 in secondWallOffsetLines)
                {
                    if (GeometryUtils.IsIntersectCurve(line, offsetLocationLine2, out var points) &&
                        points.Any())
                    {
                        intersectionPoints.Add(points.First().Point);
                    }
                }
            }

            // Of all candidate crossings, the one furthest from the outside point is taken as the
            // inside corner.
            return GeomUtils.GetFurthestPoint(intersectionPoints, OutsidePoint);
        }
        private XYZ GetOutsideCornerPoint()
        {
            // A horizontal plane through the origin, used to bring the face intersection into
            // plan.
            var projectionPlane = Plane.CreateByNormalAndOrigin(XYZ.BasisZ, XYZ.Zero);
            var firstElement = _intersection.Elements[0];
            var secondElement = _intersection.Elements[1];
            var firstElementPlanarFac = _intersection.GetOppositePlanarFaceForLine(firstElement.LocationLine);
            var secondElementPlanarFac = _intersection.GetOppositePlanarFaceForLine(secondElement.LocationLine);
            // If either element has no planar face, no outside point exists, and InsidePoint is
            // then null as well.
            if (firstElementPlanarFac == null ||
                secondElementPlanarFac == null)
                return null;
            XYZ outsidePoint = null;
            // Only a result of Intersecting produces a point; any other result leaves null. The
            // start of the intersection curve is projected to Z = 0.
            if (firstElementPlanarFac.Intersect(secondElementPlanarFac, out var faceIntersectionCurve) ==
                FaceIntersectionFaceResult.Intersecting)
            {
                outsidePoint = GeometryUtils.ProjectOnto(projectionPlane, faceIntersectionCurve.GetEndPoint(0));
            }

            return outsidePoint;
        }
    }
}
