/*
 * Supplies the base drawing class with the data it needs to draw one transverse shape. The shape's
 * definition, covered rod numbers and bar type come from the TransverseShape. The profile lengths,
 * working cover and working bar type are read through its ShapesPosition and
 * ColumnReinforcementData. Each override is expression-bodied, so every read sees the current
 * values rather than a copy taken at construction. No separate top diameter is offered:
 * AnotherTopDiameter is false and TopDiameter is null.
 */
namespace elmeVio.Models.TransverseShapes
{
    using System.Collections.Generic;
    using Reinforcement.Common.Models;
    using Reinforcement.Common.Models.TransverseShapes;
    using Reinforcement.Common.Models.WorkRebarsPosition;

    /// <inheritdoc />
    public class ShapeDrawingData : BaseDrawingData
    {
        /// <inheritdoc />
        public ShapeDrawingData(TransverseShape transverseShape)
        {
            // No null check is made here, so a null shape only fails later, when the base class
            // first reads one of the overrides that dereference it.
            TransverseShape = transverseShape;
        }

        /// <summary>
        /// Поперечный стержень
        /// </summary>
        public TransverseShape TransverseShape { get; }

        /// <inheritdoc />
        protected override TransverseShapeDefinition TransverseShapeDefinition => TransverseShape.Definition;

        /// <inheritdoc />
        protected override IList<WorkRebarNumber> CoveredRodsNumbers => TransverseShape.CoveredRodsNumbers;

        /// <inheritdoc />
        protected override double RectangularProfileFirstLength => TransverseShape.ShapesPosition.ColumnReinforcementData.ColumnGeometry.RectangularProfileFirstLength;

        /// <inheritdoc />
        protected override double RectangularProfileSecondLength => TransverseShape.ShapesPosition.ColumnReinforcementData.ColumnGeometry.RectangularProfileSecondLength;

        /// <inheritdoc />
        protected override double WorkingRebarCover => TransverseShape.ShapesPosition.ColumnReinforcementData.WorkingRebarCover;

        /// <inheritdoc />
        protected override RebarBarTypeWrapper RebarBarTypeWrapper => TransverseShape.RebarBarTypeWrapper;

        /// <inheritdoc />
        protected override RebarBarTypeWrapper WorkingRebarBarType => TransverseShape.ShapesPosition.ColumnReinforcementData.WorkingRebarBarType;

        /// <inheritdoc />
        protected override bool AnotherTopDiameter => false;

        /// <inheritdoc />
        protected override RebarBarTypeWrapper TopDiameter => null;
    }
}
