/*
 * Immutable description of a transverse shape: its orientation, how many rods it covers, its image
 * name, and whether hooks can be set in the sketch. GetSaveDataObject copies these four values
 * into a fresh save data object, which can be stored and later mapped back.
 */
using Reinforcement.Common.Models.SaveDataObjects;

namespace Reinforcement.Common.Models.TransverseShapes
{
    public class TransverseShapeDefinition
    {
        public TransverseShapeDefinition(
            TransverseShapeOrientation shapeOrientation,
            TransverseShapeCoverage coverage,
            TransverseShapeImageName imageName,
            bool canSetHookInSketch)
        {
            ShapeOrientation = shapeOrientation;
            Coverage = coverage;
            ImageName = imageName;
            CanSetHookInSketch = canSetHookInSketch;
        }

        public TransverseShapeOrientation ShapeOrientation { get; }

        public TransverseShapeCoverage Coverage { get; }

        public TransverseShapeImageName ImageName { get; }

        public bool CanSetHookInSketch { get; }

        /// <summary>
        /// A new object is created on each call, so changing the returned object does not affect
        /// this definition.
        /// </summary>
        public TransverseShapeDefinitionSdo GetSaveDataObject() =>
            new TransverseShapeDefinitionSdo
            {
                ShapeOrientation = ShapeOrientation,
                Coverage = Coverage,
                ImageName = ImageName,
                CanSetHookInSketch = CanSetHookInSketch
            };
    }
}
