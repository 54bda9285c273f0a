/*
 * Adapts a TransverseShape to the BaseDrawingData contract by answering each value the base
 * drawing logic asks for. These values are the shape's definition, covered rod numbers and own bar
 * type, plus the beam's rectangular profile side lengths, end cover, working bar type and optional
 * separate top diameter. Each override is an expression body that walks
 * TransverseShape.ShapesPosition.BeamReinforcementData at the moment it is read, so later changes
 * to the beam data appear on the next read instead of being fixed at construction. Profile lengths
 * are handed over as the profile lines hold them, with no unit conversion here.
 */
namespace elraBex.Models.TransverseShapes
{
    using System.Collections.Generic;
    using Autodesk.Revit.DB;
    using Reinforcement.Common.Models;
    using Reinforcement.Common.Models.TransverseShapes;
    using Reinforcement.Common.Models.WorkRebarsPosition;

    /// <summary>
    /// Data for shape drawing
    /// </summary>
    public class ShapeDrawingData : BaseDrawingData
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ShapeDrawingData"/> class.
        /// </summary>
        /// <param name="transverseShape">Transverse shape</param>
        public ShapeDrawingData(TransverseShape transverseShape)
        {
            // The shape is the only state held. Every override dereferences it and its position
            // chain without checks, so the shape and its ShapesPosition should be set up before
            // any drawing value is read.
            TransverseShape = transverseShape;
        }

        /// <summary>
        /// Gets transverse shape
        /// </summary>
        public TransverseShape TransverseShape { get; }

        /// <inheritdoc />
        protected override TransverseShapeDefinition TransverseShapeDefinition => TransverseShape.Definition;

        /// <inheritdoc />
        protected override IList<WorkRebarNumber> CoveredRodsNumbers => TransverseShape.CoveredRodsNumbers;

        /// <inheritdoc />
        protected override double RectangularProfileFirstLength =>
            TransverseShape.ShapesPosition.BeamReinforcementData.BeamGeometry.RectangularProfile.HorizontalLine.Length;

        /// <inheritdoc />
        protected override double RectangularProfileSecondLength =>
            TransverseShape.ShapesPosition.BeamReinforcementData.BeamGeometry.RectangularProfile.VerticalLine.Length;

        /// <inheritdoc />
        protected override double WorkingRebarCover =>
            TransverseShape.ShapesPosition.BeamReinforcementData.EndsWorkingRebarCover;

        /// <inheritdoc />
        protected override RebarBarTypeWrapper RebarBarTypeWrapper => TransverseShape.RebarBarTypeWrapper;

        /// <inheritdoc />
        protected override RebarBarTypeWrapper WorkingRebarBarType =>
            TransverseShape.ShapesPosition.BeamReinforcementData.WorkingRebarBarType;

        /// <inheritdoc />
        protected override bool AnotherTopDiameter =>
            TransverseShape.ShapesPosition.BeamReinforcementData.WorkingRebarAnotherDiameterOnTop;

        /// <inheritdoc />
        protected override RebarBarTypeWrapper TopDiameter => TransverseShape.ShapesPosition.BeamReinforcementData.WorkingRebarTopDiameter;
    }
}
