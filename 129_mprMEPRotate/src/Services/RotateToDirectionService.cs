/*
 * Rotates a fitting, together with the elements linked to it, about one connector's axis so that
 * its other connector points at a picked support curve. Starting from a selected or picked
 * element, it walks the connector graph until it reaches a fitting with an angled End connector or
 * exactly three connectors. It then builds a RotateFittingModel that holds every element visited.
 * GetAngle turns the fitting geometry and the support curve into a signed angle, and
 * RotateToDirection applies that angle in one transaction.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;
using ModPlusAPI;
using ModPlusAPI.Windows;
using mprMEPRotate.Models;
using mprMEPRotate.SelectionFilters;
using System;
using System.Collections.Generic;
using System.Linq;
using RenbeRia.Utils;
using Autodesk.Revit.Creation;

namespace mprMEPRotate.Services
{
    public class RotateToDirectionService : BaseMepRotateService
    {
        /// <summary>
        /// The current selection is used when it holds exactly one element that passes the filter.
        /// Otherwise the user picks one, and a cancelled pick throws out of this method.
        /// </summary>
        public RotateFittingModel GetRotateFittingAndConnectedElements()
        {
            ICollection<ElementId> elementIds = UiDocument.Selection.GetElementIds();
            var filter = new FittingOrMepCurveSelectionFilter();
            
            if (elementIds.Count == 1)
            {
                var element = Document.GetElement(elementIds.First());
                if (filter.AllowElement(element))
                {
                    return GetRotateFittingAndConnectedElements(element);
                }
            }

            var elementRef = UiDocument.Selection.PickObject(ObjectType.Element, filter, Language.GetItem("t7"));
            var element0 = Document.GetElement(elementRef);
            return GetRotateFittingAndConnectedElements(element0);
        }

        public Autodesk.Revit.UI.Result RotateToDirection(RotateFittingModel rotateFittingModel, Reference supportMepCurveRef)
        {
            // A null angle means the geometry gave no usable target, and nothing is modified.
            var angle = GetAngle(rotateFittingModel, supportMepCurveRef, out var axis);
            if (angle == null)
            {
                MessageBox.Show(Language.GetItem("msg2"));
                return Autodesk.Revit.UI.Result.Cancelled;
            }

            using (var t = new Transaction(Document, Language.GetItem("tr1")))
            {
                t.Start();
                // Every id gathered by the search rotates about the line through the axis
                // connector's origin along its normal.
                ElementTransformUtils.RotateElements(Document, rotateFittingModel.RotationElementIds, axis!, angle.Value);
                t.Commit();
            }
            return Autodesk.Revit.UI.Result.Succeeded;
        }

        private RotateFittingModel? GetRotateFittingAndConnectedElements(Element element)
        {
            // visitedElements keeps the walk from looping through closed networks.
            // rotateElementsIds keeps every element reached, including branches that found no
            // fitting.
            var visitedElements = new HashSet<ElementId>();
            var rotateElementsIds = new List<ElementId>();
            return ProcessConnector(visitedElements, rotateElementsIds, element);
        }

        private RotateFittingModel? ProcessConnector(HashSet<ElementId> visitedElements, List<ElementId> rotateElementsIds, Element el)
        {
            if (!visitedElements.Add(el.Id))
                return null;

            rotateElementsIds.Add(el.Id);

            switch (el)
            {
                case FamilyInstance { MEPModel: not null } fitting:
                {
                    var connectors = fitting.MEPModel.ConnectorManager.Connectors.OfType<Connector>().ToList();

                    foreach (var connector in connectors)
                    {
                        // A fitting ends the search on its first connector if that connector is
                        // angled, or at once if the fitting has exactly three connectors.
                        // connector.Owner is this fitting.
                        if (IsValidConnection(connector) || connectors.Count == 3)
                        {
                            return new RotateFittingModel(connector.Owner, rotateElementsIds);
                        }

                        // Reference-type connectors are skipped, and refs owned by this element
                        // itself are ignored.
                        foreach (var nextConnector in connector.AllRefs.OfType<Connector>().Where(c => c.ConnectorType != ConnectorType.Reference))
                        {
                            if (nextConnector.Owner.Id == el.Id)
                                continue;

                            var rotateFittingModel = ProcessConnector(visitedElements, rotateElementsIds, nextConnector.Owner);
                            if (rotateFittingModel != null)
                            {
                                return rotateFittingModel;
                            }
                        }
                    }
                    break;
                }
                // Curves only pass the walk on to their neighbours. Only a fitting further along
                // can produce a model.
                case MEPCurve mepCurve:
                {
                    foreach (var connector in mepCurve.ConnectorManager.Connectors.OfType<Connector>())
                    {
                        foreach (var nextConnector in connector.AllRefs.OfType<Connector>().Where(c => c.ConnectorType != ConnectorType.Reference))
                        {
                            if (nextConnector.Owner.Id == el.Id)
                                continue;
                        
                            var rotateFittingModel = ProcessConnector(visitedElements, rotateElementsIds, nextConnector.Owner);
                            if (rotateFittingModel != null)
                            {
                                return rotateFittingModel;
                            }
                        }
                    }

                    break;
                }
            }

            return null;

        }

        /// <summary>
        /// Is there no need for the element (connection) to be processed
        /// </summary>
        private bool IsValidConnection(Connector connector)
        {
            // The 0.001 tolerance treats near-zero connector angles as straight.
            return connector.ConnectorType == ConnectorType.End && connector.Angle > 0.001;
        }

        /// <summary>
        /// Get angle
        /// </summary>
        private double? GetAngle(
            RotateFittingModel rotateFittingModel,
            Reference supportMepCurveRef,
            out Line axis)
        {
            // Both branches below cast the support curve to Line, so it must be straight.
            var mepCurve = (MEPCurve)Document.GetElement(supportMepCurveRef);
            var curveProjection = ((LocationCurve)mepCurve.Location).Curve;

            // Connectors
            var connector1 = rotateFittingModel.AxisConnector;
            var connector2 = rotateFittingModel.DirectionConnector;

            var connector1Point = connector1.Origin; 
            var connector1Normal = connector1.CoordinateSystem.BasisZ;
            var connector2Normal = rotateFittingModel.DirectionConnector.CoordinateSystem.BasisZ;

            // XYZ.AngleTo gives 0 to π. A value of π/2 selects the plane case, and any other value
            // selects the cone case.
            var angleConnectorsParallelRange = connector1Normal.AngleTo(connector2Normal);

            // If the two connector lines do not meet, no angle is returned.
            var centralPointFitting = GetCentralPointFitting(connector1, connector2);
            if (centralPointFitting == null)
            {
                axis = null!;
                return null;
            }

            var line = Line.CreateBound(centralPointFitting, centralPointFitting + connector2Normal);
            
            // The plane through the centre, normal to the axis connector, is where the direction
            // connector turns. It keeps the unflipped normal, so the angle's sign matches the
            // rotation axis.
            var plane = Plane.CreateByNormalAndOrigin(connector1Normal, centralPointFitting);

            axis = Line.CreateBound(connector1Point, connector1Point + connector1Normal);

            // Perpendicular normals keep the direction connector in the plane, so the target is
            // where the support line crosses it. Example: centre at the origin, axis Z, direction
            // X, and a crossing at (0, 5, 0) give π/2.
            if (Math.Abs(angleConnectorsParallelRange - Math.PI / 2) < 0.001)
            {
                var curvePlaneIntersection = GeometryUtils.GetLinePlaneIntersection((Line)curveProjection, plane, out _);
                if (curvePlaneIntersection == null)
                    return null;

                if (centralPointFitting.DistanceTo(curvePlaneIntersection) < 0.001)
                    return null;

                var l = Line.CreateBound(centralPointFitting, curvePlaneIntersection);
                return line.Direction.AngleOnPlaneTo(l.Direction, plane.Normal);
            }

            // An acute angle flips the axis vector, so the cone below opens toward the side the
            // direction connector points to.
            if (angleConnectorsParallelRange < Math.PI / 2)
                connector1Normal = connector1Normal.Negate();
            
            // The cone is the surface the direction line sweeps as it turns about the axis.
            // Example: axis Z and direction (1,0,1)/√2 flip the axis to -Z. The base centre is
            // then (0, 0, 7071), radius and height are both 7071, and the apex is the fitting
            // centre.
            var point = centralPointFitting + connector2Normal.Multiply(10000);
            var cylinderTopPlane = Plane.CreateByNormalAndOrigin(connector1Normal.Negate(), point);
            var cylinderCenterPoint = GeometryUtils.ProjectOnto(cylinderTopPlane, centralPointFitting);
            var radius = cylinderCenterPoint.DistanceTo(point);
            var height = centralPointFitting.DistanceTo(cylinderCenterPoint);
            var solidCone = CreateCone(cylinderCenterPoint, connector1Normal, radius, height);
            
            var curveExt = GeometryUtils.GetExtended((Line)curveProjection, 100);

            if (curveExt.IsIntersectSolid(solidCone, out var intersectCurves))
            {
                // The end nearest the user's click on the support curve decides which side of the
                // cone is the target.
                var endPoint = GetNearestEndPoint(intersectCurves[0], supportMepCurveRef.GlobalPoint);
                if (centralPointFitting.DistanceTo(endPoint) < 0.001)
                    return null;

                var centralPointProjection1 = Line.CreateBound(centralPointFitting, endPoint);

                // Both directions are projected onto the rotation plane, so the signed angle about
                // its normal is the turn around the axis.
                var line1 = GeometryUtils.ProjectOnto(plane, line);
                var centralPointProjection2 = GeometryUtils.ProjectOnto(plane, centralPointProjection1);
                return line1.Direction.AngleOnPlaneTo(centralPointProjection2.Direction, plane.Normal);
            }

            return null;
        }

        private Solid CreateCone(XYZ center, XYZ axisVector, double radius, double height)
        {
            // A right triangle from the base centre to the rim and up to the apex, revolved a full
            // turn about the axis, gives a solid cone.
            var normalizedAxis = axisVector.Normalize();
            GetArbitraryAxes(normalizedAxis, out var x, out var y);

            var p2 = center + radius * x;
            var p3 = center + height * normalizedAxis;

            var curveLoopProfile = new List<Curve>
            {
                Line.CreateBound(center, p2),
                Line.CreateBound(p2, p3),
                Line.CreateBound(p3, center)
            };
            
            var cl = CurveLoop.Create(curveLoopProfile);
            var frame = new Frame(center, x, y, normalizedAxis);
            return GeometryCreationUtilities.CreateRevolvedGeometry(frame, new List<CurveLoop> { cl }, 0, 2 * Math.PI);
        }
        
        private XYZ? GetCentralPointFitting(Connector connector1, Connector connector2)
        {
            var line1 = Line.CreateUnbound(connector1.Origin, connector1.CoordinateSystem.BasisZ);
            var line2 = Line.CreateUnbound(connector2.Origin, connector2.CoordinateSystem.BasisZ);
            GeometryUtils.IsIntersectCurve(line1, line2, out var curvesIntersect);
            return curvesIntersect.FirstOrDefault()?.Point;
        }
        
        private XYZ? GetNearestEndPoint(Curve curve, XYZ point) 
            => curve.GetEndPoint(0).DistanceTo(point) < curve.GetEndPoint(1).DistanceTo(point) ? curve.GetEndPoint(0) : curve.GetEndPoint(1);

        private void GetArbitraryAxes(XYZ normal, out XYZ x, out XYZ y)
        {
            // A cross product with Z is zero for a vertical normal, so BasisY is used instead.
            // Example: normal Z gives x = Y × Z = X and y = Z × X = Y.
            var axis = IsZero(normal.X) && IsZero(normal.Y) ? XYZ.BasisY : XYZ.BasisZ;

            x = axis.CrossProduct(normal).Normalize();
            y = normal.CrossProduct(x).Normalize();
        }

        private static bool IsZero(double a) => Math.Abs(a) < 1e-9;
    }
}
