/*
 * Builds an upward L-shaped outline: a vertical leg from the bottom point up to the elbow, then a
 * horizontal leg of HorizontalLength along EndsVector. The elbow can be recomputed later from the
 * column's top plane and floor offsets. Each of those setters rebuilds the shape, so
 * VerticalLength and GroupingKey follow the new elbow.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using RenbeRia.Utils;

namespace elmeVio.Models.ShapeHolders
{
    /// <inheritdoc />
    public class UpLShapedHolder : BaseLShapedHolder
    {
        public UpLShapedHolder(XYZ bottomPoint, XYZ elbowPoint, XYZ endsVector, double horizontalLength)
            : base(elbowPoint, endsVector, horizontalLength)
        {
            // CreateShape reads SamePoint, so it must be set first.
            SamePoint = bottomPoint;
            CreateShape();

            var projectedLineVector = EndsVector.CrossProduct(XYZ.BasisZ);
            HelpPerpendicularLine = Line.CreateBound(bottomPoint - projectedLineVector * 1000, bottomPoint + projectedLineVector * 1000);
        }

        public void SetElbowByFloorBottom(Plane columnTopPlane, double floorBottomOffset)
        {
            // The bottom point is dropped onto the column's top plane, and the elbow is placed
            // floorBottomOffset above it along world Z.
            var projectPoint = GeometryUtils.ProjectOnto(columnTopPlane, SamePoint);
            ElbowPoint = projectPoint + XYZ.BasisZ * floorBottomOffset;

            CreateShape();
        }

        public void SetElbowByFloorTop(Plane columnTopPlane, double topFloorThickness, double topBeamThickness,
            double floorTopOffset)
        {
            XYZ projectPoint = GeometryUtils.ProjectOnto(columnTopPlane, SamePoint);
            // Example: thickness 0.7, beam 0.3 and offset 0.1 put the elbow 0.9 above the
            // projected point.
            ElbowPoint = projectPoint + XYZ.BasisZ * (topFloorThickness + topBeamThickness - floorTopOffset);

            CreateShape();
        }

        public sealed override void CreateShape()
        {
            var vertical = Line.CreateBound(SamePoint, ElbowPoint);
            VerticalLength = vertical.Length;

            XYZ holderEndPoint = ElbowPoint + EndsVector * HorizontalLength;
            var horizontal = Line.CreateBound(ElbowPoint, holderEndPoint);

            // Unlike the downward holder, the curves run bottom → elbow → free end.
            Shape = new List<Curve>(2) { vertical, horizontal };
        }
    }
}
