/*
 * Models one transverse rebar shape placed among the working rods of a column. The constructor
 * gives the shape its own copy of the default bar type and the default hook type. If the position
 * already holds a shape of the same named kind, it reuses that shape's bar type and a clone of its
 * parameters; otherwise it clones the default parameters. It then wires events so that a diameter
 * change redraws the curves and a spiral shape change refreshes the spiral parameter names.
 * TryInitialize handles shapes that cover every rod itself and passes all other coverages to the
 * base class. Exceptions there are shown in a message box, and the method then returns false.
 */
namespace elmeVio.Models.TransverseShapes
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Reinforcement.Common.Models.TransverseShapes;
    using Reinforcement.Common.Models.WorkRebarsPosition;
    using Autodesk.Revit.DB;
    using ModPlusAPI.Windows;
    using Reinforcement.Common.Models;

    /// <inheritdoc />
    public class TransverseShape : BaseTransverseShape
    {
        /// <inheritdoc />
        public TransverseShape(
            TransverseShapeDefinition definition,
            TransverseShapesPosition shapesPosition)
        {
            ShapesPosition = shapesPosition;
            Definition = definition;

            // A new wrapper is built from the default's name and diameter, so later edits to this
            // shape's bar type do not touch the shared default.
            var rebarBarTypeWrapper = shapesPosition.ColumnReinforcementData.TransverseShapesDefaultRebarBarType;
            RebarBarTypeWrapper = new RebarBarTypeWrapper(
                rebarBarTypeWrapper.RebarBarTypeName, rebarBarTypeWrapper.NominalDiameterMm);
            HookType = shapesPosition.ColumnReinforcementData.TransverseShapeDefaultHookType;

            // HookType must already hold the default (set just above) before this comparison runs.
            // If several shapes match, LastOrDefault picks the most recently added one.
            var sameShape = shapesPosition.Shapes.LastOrDefault(s =>
                Reinforcement.Common.Utils.TransverseShapeUtils.ToNamedShape(s.Definition.ImageName, s.HookType)
                == Reinforcement.Common.Utils.TransverseShapeUtils.ToNamedShape(definition.ImageName, HookType));
            if (sameShape != null)
            {
                // This copy runs before the DiameterChanged handler is attached, so it does not
                // trigger a curve regeneration.
                RebarBarTypeWrapper.SetFrom(sameShape.RebarBarTypeWrapper);
                Parameters = sameShape.Parameters.Clone();
            }

            // The handler uses DrawingData, which is only assigned further down. It is meant for
            // diameter changes that happen after construction.
            RebarBarTypeWrapper.DiameterChanged += (_, _) =>
            {
                DrawingData.GenerateCurves(GetRebarNumbersForCircleHooks());
            };

            ChangeRebarBarTypeWrapperByDefinition();

            // При изменении формы спирали - берем все параметры и если есть с именем как параметр ограничения радиуса - выбираем его
            RebarBarTypeWrapper.SpiralShapeAndHook.ShapeChanged += (_, _) =>
            {
                // The handler is attached for every shape, but it only acts for spiral
                // definitions.
                if (definition.ImageName == TransverseShapeImageName.Circle_Spiral)
                {
                    FillSpiralShapeParameters();
                }
            };

            // Uses the default parameters when no matching shape was found above.
            if (sameShape == null)
                Parameters = shapesPosition.ColumnReinforcementData.TransverseShapeDefaultParameters.Clone();

            // DrawingData is created only after Parameters has been set on both branches, so it is
            // built from the final parameters.
            DrawingData = new ShapeDrawingData(this);

            if (definition.ImageName == TransverseShapeImageName.Circle_Spiral)
                FillSpiralShapeParameters();
        }

        /// <summary>
        /// Содержит данные для армирования колонны и предоставляет значения для параметров данных фигуры
        /// </summary>
        public TransverseShapesPosition ShapesPosition { get; }

        /// <inheritdoc />
        protected override IList<WorkRebarData> RebarsData => ShapesPosition.ColumnReinforcementData.WorkRebarsPosition.RebarsData;

        /// <inheritdoc />
        protected override IList<BaseTransverseShape> Shapes => ShapesPosition.Shapes
            .Select(s => (BaseTransverseShape)s).ToList();

        /// <inheritdoc />
        public override bool TryInitialize()
        {
            try
            {
                // A shape that covers all rods takes every working rod number instead of going
                // through the base class's selection logic.
                if (Definition.Coverage == TransverseShapeCoverage.All)
                {
                    // An all-covering shape is only accepted while the position holds no shapes
                    // yet. If any shape already exists, it is rejected.
                    if (ShapesPosition.Shapes.Any())
                        return false;

                    foreach (var rebar in ShapesPosition.ColumnReinforcementData.WorkRebarsPosition.RebarsData)
                    {
                        CoveredRodsNumbers.Add(rebar.Number);
                    }

                    // The curves are generated only after CoveredRodsNumbers has been filled.
                    DrawingData.GenerateCurves(GetRebarNumbersForCircleHooks());
                    return true;
                }

                return base.TryInitialize();
            }
            catch (Exception exception)
            {
                exception.ShowInExceptionBox();
                return false;
            }
        }

        /// <summary>
        /// Rebuilds the list of shared-parameter names on the current spiral rebar shape. If the
        /// shape has none, the list is left empty.
        /// </summary>
        private void FillSpiralShapeParameters()
        {
            SpiralRebarShapeParameters.Clear();
            if (RebarBarTypeWrapper.SpiralShapeAndHook?.Shape?.RebarShape == null)
                return;

            foreach (var parameterId in RebarBarTypeWrapper.SpiralShapeAndHook.Shape.RebarShape.GetRebarShapeDefinition().GetParameters())
            {
                // Each parameter id is resolved in the shape's own document. Ids that do not
                // resolve to a SharedParameterElement are skipped.
                if (((RebarBarTypeWrapper.SpiralShapeAndHook.Shape.RebarShape as Element)!.Document)
                    .GetElement(parameterId) is SharedParameterElement parameter)
                {
                    SpiralRebarShapeParameters.Add(parameter.Name);
                }
            }

            // A previously chosen radius-constraint name is kept if it still exists. Otherwise the
            // first name is chosen, or an empty string when the list is empty.
            if (!SpiralRebarShapeParameters.Contains(SpiralRebarRadiusConstraintParameterName))
                SpiralRebarRadiusConstraintParameterName = SpiralRebarShapeParameters.FirstOrDefault() ?? string.Empty;
        }
    }
}
