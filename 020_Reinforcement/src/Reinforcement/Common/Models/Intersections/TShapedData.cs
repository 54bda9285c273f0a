/*
 * Computes geometry for reinforcing a T-shaped junction of linear elements taken from an
 * intersection. The constructor picks as web the first element with an end point in the
 * intersection polygon and as flange the first other element. It then stores the web's location
 * vector and the point where the web line, lifted to the opposite face's height, meets that face.
 * Public methods turn these into rebar base points, detail lengths and end planes for a bar type.
 * They use each element's binding, the intersection's two angles and anchoring values in
 * millimetres converted to feet. Several methods rebuild the nearest opposite flange plane on each
 * call.
 */
namespace Reinforcement.Common.Models.Intersections
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Structure;
    using RenbeRia.Utils;
    using Utils;

    /// <summary>
    /// The data for reinforcement T-shaped column
    /// </summary>
    public class TShapedData
    {
        private readonly BaseIntersection _intersection;

        /// <summary>
        /// Initializes a new instance of the <see cref="TShapedData"/> class. 
        /// </summary>
        /// <param name="intersection">Intersection</param>
        public TShapedData(BaseIntersection intersection)
        {
            _intersection = intersection;
            // Must run before GetFlangeElement and GetLocationVector, which both read WebElement.
            WebElement = GetWebElement();
            FlangeElement = GetFlangeElement();
            WebElementLocationVector = _intersection.GetLocationVector(WebElement);
            OutsideCenterPoint = GetOutsidePoint();
        }

        /// <summary>
        /// Gets reinforcement T-shaped web element
        /// </summary>
        public BaseLinearAdvancedElement WebElement { get; }

        /// <summary>
        /// Gets reinforcement T-shaped flange element
        /// </summary>
        public BaseLinearAdvancedElement FlangeElement { get; }

        /// <summary>
        /// Gets location vector for web element
        /// </summary>
        public XYZ WebElementLocationVector { get; }

        /// <summary>
        /// Gets outside center point
        /// </summary>
        public XYZ OutsideCenterPoint { get; }

        /// <summary>
        /// Get outside base point for bar
        /// </summary>
        /// <param name="rebarBarType">Rebar bar type</param>
        /// <returns></returns>
        public XYZ GetOutsideBasePoint(RebarBarType rebarBarType)
        {
            // The flange binding is divided by the cosine of the smaller of the two angles to give
            // a distance along the web direction. At 0 degrees the point moves exactly the
            // binding; at 30 degrees it moves binding / 0.866, about 1.155 times the binding.
            var radianAngles = new List<double>
            {
                _intersection.AngleInDegrees.DegreeToRadian(),
                _intersection.AdjacentAngleInDegrees.DegreeToRadian()
            };
            var bindingInFeet = FlangeElement.GetDetailBindingInFt(rebarBarType);
            var lengthInFt = bindingInFeet / Math.Cos(radianAngles.Min());
            return OutsideCenterPoint + WebElementLocationVector * lengthInFt;
        }

        /// <summary>
        /// Gets center length of detail in web wall
        /// </summary>
        /// <param name="rebarBarType">Rebar bar type</param>
        /// <returns></returns>
        public double GetCenterDetailLengthInWebWall(RebarBarType rebarBarType)
        {
            // Measures from the bar's outside base point to its projection on the nearest opposite
            // flange plane, then adds the first-bar anchoring converted from millimetres.
            var outsideBasePoint = GetOutsideBasePoint(rebarBarType);
            var nearestPlane = GetNearestOppositePlane();
            var flangeElementEndPointOnPlane =
                nearestPlane.ProjectOnto(outsideBasePoint);
            var length = flangeElementEndPointOnPlane.DistanceTo(outsideBasePoint);

            // For a non-zero angle, the perpendicular distance is divided by cos of the adjacent
            // angle, and half the web width times tan of that angle is added. With a length of 1
            // ft, an adjacent angle of 60° and a 0.5 ft web: 1 / 0.5 = 2, plus 0.25 × 1.732 =
            // 0.433, giving 2.433 ft plus anchoring.
            if (_intersection.AngleInDegrees != 0)
            {
                var additionalLength = length / Math.Cos(_intersection.AdjacentAngleInDegrees.DegreeToRadian());
                return additionalLength +
                       WebElement.Width / 2 * Math.Tan(_intersection.AdjacentAngleInDegrees.DegreeToRadian()) +
                       _intersection.ReinforcementData.TshapedFirstBarAnchoring.MmToFt();
            }

            return length + _intersection.ReinforcementData.TshapedFirstBarAnchoring.MmToFt();
        }

        /// <summary>
        /// Get width of detail in web element
        /// </summary>
        /// <param name="rebarBarType">Rebar bar type</param>
        /// <returns></returns>
        public double GetDetailWidthInWebElement(RebarBarType rebarBarType)
        {
            // Binding is taken off both faces; a 1 ft wide web with 0.1 ft binding gives 0.8 ft.
            return WebElement.Width - WebElement.GetDetailBindingInFt(rebarBarType) * 2;
        }

        /// <summary>
        /// Get plane for detail end of in web element
        /// </summary>
        /// <param name="rebarBarType">Rebar bar type</param>
        /// <returns></returns>
        public Plane GetInWebElementDetailEndPlane(RebarBarType rebarBarType)
        {
            var baseOutsidePoint = GetOutsideBasePoint(rebarBarType);
            var inWebElementLength = GetCenterDetailLengthInWebWall(rebarBarType);

            // The plane's normal is the web direction, so it cuts across the web where the in-web
            // detail ends.
            var center = baseOutsidePoint + WebElementLocationVector * inWebElementLength;
            return Plane.CreateByNormalAndOrigin(WebElementLocationVector, center);
        }

        /// <summary>
        /// Get plane for detail end of flange element in web element
        /// </summary>
        public Plane GetInFlangeElementDetailEndLeftPlane(double anchoringInMm)
        {
            var centerPoint = GetCenterPointOnWebElementStart();
            // Half the web width measured along the flange direction (width / cos of the adjacent
            // angle / 2) plus the anchoring places the plane on the negative side of the flange
            // direction from the web start centre.
            var baseLength = WebElement.Width / Math.Cos(_intersection.AdjacentAngleInDegrees.DegreeToRadian()) / 2
                             + anchoringInMm.MmToFt();

            var result = centerPoint - FlangeElement.LocationLine.Direction * baseLength;

            return Plane.CreateByNormalAndOrigin(FlangeElement.LocationLine.Direction, result);
        }
        
        /// <summary>
        /// Get plane for detail end of flange element in web element
        /// </summary>
        public Plane GetInFlangeElementDetailEndRightPlane(double anchoringInMm)
        {
            var centerPoint = GetCenterPointOnWebElementStart();
            // Same distance as the left plane, taken in the positive flange direction.
            var baseLength = WebElement.Width / Math.Cos(_intersection.AdjacentAngleInDegrees.DegreeToRadian()) / 2
                             + anchoringInMm.MmToFt();

            var result = centerPoint + FlangeElement.LocationLine.Direction * baseLength;

            return Plane.CreateByNormalAndOrigin(FlangeElement.LocationLine.Direction, result);
        }

        /// <summary>
        /// Get base point for detail near web element start
        /// </summary>
        /// <param name="rebarBarType">Rebar bar type</param>
        public XYZ GetDetailBasePointNearWebElementStart(RebarBarType rebarBarType)
        {
            var centerPoint = GetCenterPointOnWebElementStart();
            // The unit vector from the centre point toward its projection on the flange location
            // plane fixes which way to step across the flange.
            var normal = (FlangeElement.LocationPlane.ProjectOnto(centerPoint) - centerPoint).Normalize();
            return centerPoint + normal * FlangeElement.GetDetailBindingInFt(rebarBarType);
        }

        /// <summary>
        /// Get base point for detail near outside face of web
        /// </summary>
        /// <param name="rebarBarType">Rebar bar type</param>
        public XYZ GetDetailBasePointNearOutsideFace(RebarBarType rebarBarType)
        {
            var centerPoint = GetCenterPointOnWebElementStart();
            var normal = (FlangeElement.LocationPlane.ProjectOnto(centerPoint) - centerPoint).Normalize();
            var bindingLength = FlangeElement.GetDetailBindingInFt(rebarBarType);
            // Measured from the same centre point as the near-start base point, but stepping
            // flange width minus binding instead of just the binding.
            return centerPoint + normal * (FlangeElement.Width - bindingLength);
        }

        private XYZ GetCenterPointOnWebElementStart()
        {
            // The outside point is projected onto the nearest opposite flange plane. For a
            // non-zero angle, the perpendicular distance is divided by cos of the adjacent angle
            // to turn it into a distance along the web vector.
            var nearestPlane = GetNearestOppositePlane();
            var nearestPlanePoint = nearestPlane.ProjectOnto(OutsideCenterPoint);
            var nearestPlanePointLength = nearestPlanePoint.DistanceTo(OutsideCenterPoint);
            if (_intersection.AngleInDegrees != 0)
            {
                nearestPlanePointLength /= Math.Cos(_intersection.AdjacentAngleInDegrees.DegreeToRadian());
            }

            return OutsideCenterPoint + WebElementLocationVector * nearestPlanePointLength;
        }

        private BaseLinearAdvancedElement GetWebElement()
        {
            // Returns the first element with either end point (index 0 or 1) in the intersection
            // polygon; if none has one, the next line throws.
            foreach (var element in _intersection.Elements)
            {
                if (_intersection.IsElementEndBelongsToIntersectionPolygon(element, 0) ||
                    _intersection.IsElementEndBelongsToIntersectionPolygon(element, 1))
                    return element;
            }

            throw new Exception("Failed determinate TShaped web element");
        }

        private BaseLinearAdvancedElement GetFlangeElement()
        {
            // Picks the first element that is not the web; with more than two elements the rest
            // are not used.
            return _intersection.Elements.First(aw => aw != WebElement);
        }

        private XYZ GetOutsidePoint()
        {
            var webFace = _intersection.GetOppositePlanarFaceForLine(WebElement.LocationLine);
            var webFaceZCoord = webFace.GetCenterPoint().Z;

            // The web line is extended 100 ft past each end so it can reach the face at the face's
            // centre height.
            var p1 = WebElement.LocationLine.GetEndPoint(0) - WebElement.LocationLine.Direction * 100;
            var p2 = WebElement.LocationLine.GetEndPoint(1) + WebElement.LocationLine.Direction * 100;
            var lineOnWebFace = Line.CreateBound(new XYZ(p1.X, p1.Y, webFaceZCoord),
                new XYZ(p2.X, p2.Y, webFaceZCoord));

            webFace.Intersect(lineOnWebFace, out var resultArray);
            // Keeps the XY of the first intersection result and restores the Z of the web line's
            // start point.
            var point = resultArray[0].XYZPoint;
            return new XYZ(point.X, point.Y, p1.Z);
        }

        private Plane GetNearestOppositePlane()
        {
            var planes = new List<Plane>();

            foreach (var elem in _intersection.Elements)
            {
                if (elem == WebElement) continue;

                foreach (var face in elem.Solid.Faces)
                {
                    // Keeps side faces of non-web elements: a normal nearly perpendicular to the
                    // element's direction (dot below 0.01) and not vertical, which excludes top
                    // and bottom faces.
                    if (face is PlanarFace planarFace &&
                        Math.Abs(planarFace.FaceNormal.DotProduct(elem.LocationLine.Direction)) < 0.01 &&
                        Math.Abs(Math.Abs(planarFace.FaceNormal.DotProduct(XYZ.BasisZ)) - 1) > 0.01)
                    {
                        var plane = Plane.CreateByNormalAndOrigin(planarFace.FaceNormal, planarFace.Origin);
                        planes.Add(plane);
                    }
                }
            }

            var furthestPoint = _intersection.IntersectionPoint.GetFurthestPoint(WebElement.LocationLine);
            // Direction from the furthest point toward its projection on the first collected
            // plane; planes lying the same way from the intersection point are dropped below.
            var furthestNormal = (planes.First().ProjectOnto(furthestPoint) - furthestPoint).Normalize();
            
            // Iterates backwards so RemoveAt does not shift indices still to be checked.
            for (var i = planes.Count - 1; i >= 0; i--)
            {
                var planeNormal = (planes[i].ProjectOnto(_intersection.IntersectionPoint) - _intersection.IntersectionPoint).Normalize();
                if (Math.Abs(planeNormal.DotProduct(furthestNormal) - 1) < 0.01)
                    planes.RemoveAt(i);
            }

            // Remaining planes are ordered by distance from the furthest point, and the closest
            // one is returned.
            planes.Sort((p1, p2) => p1.ProjectOnto(furthestPoint).DistanceTo(furthestPoint)
                .CompareTo(p2.ProjectOnto(furthestPoint).DistanceTo(furthestPoint)));
            return planes.First();
        }
    }
}
