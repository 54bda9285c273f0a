/*
 * Save data object that mirrors TransverseShapeDefinition. It has settable properties so the
 * values can be written out and read back.
 */
using Reinforcement.Common.Models.TransverseShapes;

namespace Reinforcement.Common.Models.SaveDataObjects
{
    public class TransverseShapeDefinitionSdo
    {
        public TransverseShapeOrientation ShapeOrientation { get; set; }

        public TransverseShapeCoverage Coverage { get; set; }

        public TransverseShapeImageName ImageName { get; set; }

        public bool CanSetHookInSketch { get; set; }
    }
}
