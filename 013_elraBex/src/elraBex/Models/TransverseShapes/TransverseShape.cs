/*
 * Builds one transverse shape within a beam's shapes position, choosing its bar type, hook type
 * and parameters during construction. Defaults come from BeamReinforcementData. When the position
 * already holds a shape of the same named shape (image name plus hook type), that shape's bar type
 * and a clone of its parameters are taken instead. A diameter change on the bar type wrapper
 * regenerates the drawing curves through DrawingData, which is created last and reads back through
 * this shape.
 */
namespace elraBex.Models.TransverseShapes
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Reinforcement.Common.Models;
    using Reinforcement.Common.Models.TransverseShapes;
    using Reinforcement.Common.Models.WorkRebarsPosition;
    using Reinforcement.Common.Utils;

    /// <summary>
    /// Transverse shape for beam
    /// </summary>
    public class TransverseShape : BaseTransverseShape
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TransverseShape"/> class.
        /// </summary>
        /// <param name="definition">Transverse shape definition</param>
        /// <param name="shapesPosition">Parent transverse shape position</param>
        public TransverseShape(TransverseShapeDefinition definition, TransverseShapesPosition shapesPosition)
        {
            ShapesPosition = shapesPosition;
            Definition = definition;

            var def = shapesPosition.BeamReinforcementData.TransverseShapesDefaultRebarBarType;
            // A new wrapper is built from the default's name and diameter, so later SetFrom calls
            // change this shape's own wrapper and not the beam's default object.
            RebarBarTypeWrapper = new RebarBarTypeWrapper(def.RebarBarTypeName, def.NominalDiameterMm);
            HookType = shapesPosition.BeamReinforcementData.TransverseShapeDefaultHookType;

            // The comparison uses the default HookType set just above, and LastOrDefault makes the
            // most recently added match win.
            var shape = shapesPosition.Shapes.LastOrDefault(s =>
                TransverseShapeUtils.ToNamedShape(s.Definition.ImageName, s.HookType) ==
                TransverseShapeUtils.ToNamedShape(definition.ImageName, HookType));
            if (shape != null)
            {
                // The matched shape's bar type is copied before the DiameterChanged handler is
                // attached, so taking over the matched diameter does not trigger curve generation.
                RebarBarTypeWrapper.SetFrom(shape.RebarBarTypeWrapper);
                Parameters = shape.Parameters.Clone();
            }

            // Меняем профиль формы при изменении диаметра
            RebarBarTypeWrapper.DiameterChanged += (_, _) =>
            {
                DrawingData.GenerateCurves(null);
            };

            ChangeRebarBarTypeWrapperByDefinition();

            // Uses the default parameters when no matching shape was found above.
            if (shape == null)
                Parameters = shapesPosition.BeamReinforcementData.TransverseShapeDefaultParameters.Clone();

            // DrawingData is created after the bar type and Parameters are settled. Its overrides
            // read through this shape on every access.
            DrawingData = new ShapeDrawingData(this);
        }

        /// <summary>
        /// Gets transverse shapes position
        /// </summary>
        public TransverseShapesPosition ShapesPosition { get; }

        /// <inheritdoc />
        protected override IList<WorkRebarData> RebarsData => ShapesPosition.BeamReinforcementData.WorkRebarsPosition.RebarsData;

        /// <inheritdoc />
        protected override IList<BaseTransverseShape> Shapes => ShapesPosition.Shapes.Select(s => (BaseTransverseShape)s).ToList();

        /// <inheritdoc />
        public override bool TryInitialize()
        {
            // Any exception from the base initialization is shown in the ModPlus exception box and
            // reported as false instead of propagating.
            try
            {
                return base.TryInitialize();
            }
            catch (Exception exception)
            {
                ModPlusAPI.Windows.ExceptionBox.ShowInExceptionBox(exception);
                return false;
            }
        }
    }
}
