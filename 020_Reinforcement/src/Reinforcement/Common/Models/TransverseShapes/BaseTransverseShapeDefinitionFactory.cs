/*
 * Supplies derived factories with a fixed table of transverse shape definitions, keyed by image
 * name. Each of the 13 entries stores its own key as the definition's ImageName, so a lookup by
 * key always returns a definition whose image name matches that key. Entries combine one of three
 * orientations (horizontal, vertical, circle) with a coverage. The shapes for two rods come as
 * straight, C-shaped and S-shaped variants, and there are entries for three rods, four-rod girths
 * and two circular forms.
 */
using System.Collections.Generic;
using System.Linq;

namespace Reinforcement.Common.Models.TransverseShapes
{
    /// <summary>
    /// Abstract and without members of its own beyond the table. Derived factories decide which
    /// definitions to hand out and in what order.
    /// </summary>
    public abstract class BaseTransverseShapeDefinitionFactory
    {
        /// <summary>
        /// Built by an instance property initializer, so each factory object gets its own
        /// dictionary. The property is get-only, but the dictionary is mutable, so derived types
        /// could still change it. Only the four C-shaped and S-shaped entries for two rods set
        /// canSetHookInSketch to true, and every straight, three-rod, girth and circle entry sets
        /// it to false. Both circle entries use TransverseShapeCoverage.All. All three girth
        /// entries cover four rods, with two horizontal and one vertical. Looking up a name that is
        /// not in the table throws KeyNotFoundException.
        /// </summary>
        protected Dictionary<TransverseShapeImageName, TransverseShapeDefinition> Definitions { get; } =
            new Dictionary<TransverseShapeImageName, TransverseShapeDefinition>
            {
                {
                    TransverseShapeImageName.Horizontal_Two_Straight,
                    new TransverseShapeDefinition(
                        TransverseShapeOrientation.Horizontal,
                        TransverseShapeCoverage.Two,
                        TransverseShapeImageName.Horizontal_Two_Straight,
                        canSetHookInSketch: false)
                },
                {
                    TransverseShapeImageName.Horizontal_Two_Cshaped,
                    new TransverseShapeDefinition(
                        TransverseShapeOrientation.Horizontal,
                        TransverseShapeCoverage.Two,
                        TransverseShapeImageName.Horizontal_Two_Cshaped,
                        canSetHookInSketch: true)
                },
                {
                    TransverseShapeImageName.Horizontal_Two_Sshaped,
                    new TransverseShapeDefinition(
                        TransverseShapeOrientation.Horizontal,
                        TransverseShapeCoverage.Two,
                        TransverseShapeImageName.Horizontal_Two_Sshaped,
                        canSetHookInSketch: true)
                },
                {
                    TransverseShapeImageName.Vertical_Two_Straight,
                    new TransverseShapeDefinition(
                        TransverseShapeOrientation.Vertical,
                        TransverseShapeCoverage.Two,
                        TransverseShapeImageName.Vertical_Two_Straight,
                        canSetHookInSketch: false)
                },
                {
                    TransverseShapeImageName.Vertical_Two_Cshaped,
                    new TransverseShapeDefinition(
                        TransverseShapeOrientation.Vertical,
                        TransverseShapeCoverage.Two,
                        TransverseShapeImageName.Vertical_Two_Cshaped,
                        canSetHookInSketch: true)
                },
                {
                    TransverseShapeImageName.Vertical_Two_Sshaped,
                    new TransverseShapeDefinition(
                        TransverseShapeOrientation.Vertical,
                        TransverseShapeCoverage.Two,
                        TransverseShapeImageName.Vertical_Two_Sshaped,
                        canSetHookInSketch: true)
                },
                {
                    TransverseShapeImageName.Horizontal_Three,
                    new TransverseShapeDefinition(
                        TransverseShapeOrientation.Horizontal,
                        TransverseShapeCoverage.Three,
                        TransverseShapeImageName.Horizontal_Three,
                        canSetHookInSketch: false)
                },
                {
                    TransverseShapeImageName.Vertical_Three,
                    new TransverseShapeDefinition(
                        TransverseShapeOrientation.Vertical,
                        TransverseShapeCoverage.Three,
                        TransverseShapeImageName.Vertical_Three,
                        canSetHookInSketch: false)
                },
                {
                    TransverseShapeImageName.Horizontal_Girth45,
                    new TransverseShapeDefinition(
                        TransverseShapeOrientation.Horizontal,
                        TransverseShapeCoverage.Four,
                        TransverseShapeImageName.Horizontal_Girth45,
                        canSetHookInSketch: false)
                },
                {
                    TransverseShapeImageName.Horizontal_Girth,
                    new TransverseShapeDefinition(
                        TransverseShapeOrientation.Horizontal,
                        TransverseShapeCoverage.Four,
                        TransverseShapeImageName.Horizontal_Girth,
                        canSetHookInSketch: false)
                },
                {
                    TransverseShapeImageName.Vertical_Girth,
                    new TransverseShapeDefinition(
                        TransverseShapeOrientation.Vertical,
                        TransverseShapeCoverage.Four,
                        TransverseShapeImageName.Vertical_Girth,
                        canSetHookInSketch: false)
                },
                {
                    TransverseShapeImageName.Circle_Girth,
                    new TransverseShapeDefinition(
                        TransverseShapeOrientation.Circle,
                        TransverseShapeCoverage.All,
                        TransverseShapeImageName.Circle_Girth,
                        canSetHookInSketch: false)
                },
                {
                    TransverseShapeImageName.Circle_Spiral,
                    new TransverseShapeDefinition(
                        TransverseShapeOrientation.Circle,
                        TransverseShapeCoverage.All,
                        TransverseShapeImageName.Circle_Spiral,
                        canSetHookInSketch: false)
                },
            };
    }
}
