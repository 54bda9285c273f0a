/*
 * Builds a downward L-shaped bar outline. With a standard bend it is a horizontal leg along
 * EndsVector plus a vertical leg from the elbow up to the top point. With a big bend it is a
 * straight leg, a quarter arc and a vertical leg, sized from the lower floor's thickness and the
 * column's anchoring settings. The constructor stores the inputs, builds the shape, and then adds
 * a long horizontal helper line through the top point, perpendicular to EndsVector.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using RenbeRia.Utils;
using Reinforcement.Common.Services;

namespace elmeVio.Models.ShapeHolders
{
    /// <inheritdoc />
    public class DownLShapedHolder : BaseLShapedHolder
    {
        private readonly bool _isBigBend;
        private readonly AdvancedColumn _advancedColumn;
        private readonly RebarBarType _rebarBarType;
        private readonly double _inColumnAnchoring;

        public DownLShapedHolder(XYZ topPoint, XYZ elbowPoint, XYZ endsVector, double horizontalLength, bool isBigBend, AdvancedColumn advancedColumn,
            RebarBarType rebarBarType,
            double inColumnAnchoring)
            : base(elbowPoint, endsVector, horizontalLength)
        {
            _isBigBend = isBigBend;
            _advancedColumn = advancedColumn;
            _rebarBarType = rebarBarType;
            _inColumnAnchoring = inColumnAnchoring;
            // CreateShape reads SamePoint for the vertical leg, so SamePoint has to be set first.
            SamePoint = topPoint;
            CreateShape();

            // EndsVector must not be parallel to Z. Otherwise the cross product is zero and both
            // ends of the helper line coincide.
            var projectedLineVector = EndsVector.CrossProduct(XYZ.BasisZ);
            HelpPerpendicularLine = Line.CreateBound(topPoint - projectedLineVector * 1000, topPoint + projectedLineVector * 1000);
        }

        /// <inheritdoc cref="BaseLShapedHolder" />
        public sealed override void CreateShape()
        {
            if (_isBigBend)
                CreateShapeWithBigBend();
            else
                CreateShapeWithStandardBend();
        }

        /// <summary>
        /// Создание формы с "обычным" загибом (90 градусов)
        /// </summary>
        private void CreateShapeWithStandardBend()
        {
            // Line.CreateBound throws if ElbowPoint and SamePoint coincide, that is, if the
            // vertical length is zero.
            Line vertical = Line.CreateBound(ElbowPoint, SamePoint);
            VerticalLength = vertical.Length;
            XYZ holderEndPoint = ElbowPoint + EndsVector * HorizontalLength;
            // The horizontal leg runs from its free end to the elbow, so the curves go end → elbow
            // → top point.
            Line horizontal = Line.CreateBound(holderEndPoint, ElbowPoint);
            Shape = new List<Curve> { horizontal, vertical };
        }

        /// <summary>
        /// Создание формы с длинным загибом
        /// </summary>
        private void CreateShapeWithBigBend()
        {
            double diameter = _rebarBarType.GetDiameter(RenbeRia.Enums.DiameterType.Nominal);
            double platesJointBottomOffsetDimension = _advancedColumn.ReinforcementData.PlateJointsFromPlateBottomOffset
                .MmToFt();
            double plateJointsInPlateAnchoringDimension = _advancedColumn.ReinforcementData.PlateJointsInPlateAnchoring
                .MmToFt();
            // RelativeFloor stores Thickness in millimetres, so it is converted back to internal
            // units here. If the parameter was missing, the NaN carries through and the check
            // below builds no shape.
            double floorThickness = _advancedColumn.Relations.GetLowerFloorOrPlate().Thickness.MmToFt();
            double x3Dimension = floorThickness - platesJointBottomOffsetDimension - diameter / 2;
            // Example in mm: thickness 200, offset 30 and d 12 give x3 = 164. With anchoring 400
            // the arc radius is 120·(400−164)/(400−120) ≈ 101.1.
            double lengthOfBigJointArc = 10 * diameter * (plateJointsInPlateAnchoringDimension - x3Dimension) /
                                         (plateJointsInPlateAnchoringDimension - 10 * diameter);
            // A non-positive or NaN radius builds nothing here, and Shape keeps whatever it had.
            if (lengthOfBigJointArc > 0)
            {
                double b27 = lengthOfBigJointArc - diameter / 2;
                double normativeBendRadiusInInternalUnits = RebarBendRuleService.Instance
                    .GetNormativeBendRadiusInMm(_rebarBarType)
                    .MmToFt();
                // A radius smaller than the normative bend radius for this bar type is rejected,
                // and Shape is left unassigned.
                if (b27 < normativeBendRadiusInInternalUnits)
                {
                    return;
                }

                double x = x3Dimension - lengthOfBigJointArc; // сколько вычитается от вертикального стержня
                // This is the anchoring left for the straight leg after x and the quarter-arc
                // length π·r/2. With the numbers above: 400 − 62.9 − 158.9 ≈ 178.3 mm.
                double l5Dimension = plateJointsInPlateAnchoringDimension - x - Math.PI * lengthOfBigJointArc / 2;
                if (l5Dimension <= 0)
                {
                    return;
                }

                XYZ end = ElbowPoint + EndsVector * (lengthOfBigJointArc + l5Dimension);
                XYZ point = ElbowPoint + EndsVector * lengthOfBigJointArc;
                XYZ arcMiddle = ElbowPoint + XYZ.BasisZ * lengthOfBigJointArc;
                // The top of the vertical leg is r + x + the in-column anchoring above the elbow.
                XYZ otherEnd = ElbowPoint + XYZ.BasisZ * (lengthOfBigJointArc + x + _inColumnAnchoring);
                // arcEnd serves as the circle's centre. Point and arcMiddle each lie r from it
                // when EndsVector is unit and horizontal, and arcStart lies r from it toward the
                // elbow, which makes it the arc's midpoint.
                XYZ arcEnd = point + XYZ.BasisZ * lengthOfBigJointArc;
                XYZ arcStart = arcEnd + (ElbowPoint - arcEnd).Normalize() * lengthOfBigJointArc;
                Line lineL5 = end.TryCreateLine(point);
                // Arc.Create takes the two ends first and then a point on the arc, giving the
                // quarter circle from point to arcMiddle.
                Arc arc = Arc.Create(point, arcMiddle, arcStart);
                Line vStart = arcMiddle.TryCreateLine(otherEnd);
                // TryCreateLine may return null. If either straight leg is missing, Shape is left
                // unassigned.
                if (lineL5 == null || vStart == null) return;
                // Order: straight leg from its end to the arc, the arc, then the vertical leg
                // upward.
                Shape = new List<Curve> { lineL5, arc, vStart };
            }
        }
    }
}
