/*
 * Accepts a picked element only when it is a family instance passing the structural-framing
 * category check and its location curve runs horizontally between its two end points.
 */
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;
using RenbeRia.Utils;

namespace galraRio.SelectionFilters
{
    public class BeamSelectionFilter : ISelectionFilter
    {
        /// <inheritdoc />
        public bool AllowElement(Element elem)
        {
            // Проверка на несущую конструкцию
            if (elem is FamilyInstance famInst && famInst.Is(BuiltInCategory.OST_StructuralFraming))
            {
                // Проверка на горизонтальность оси семейства
                if (famInst.Location is LocationCurve lc)
                {
                    // Only the chord from the start point to the end point is tested, so for a
                    // curved beam the shape between the ends is ignored.
                    var curve = lc.Curve;
                    var direction = (curve.GetEndPoint(1) - curve.GetEndPoint(0)).Normalize();
                    var dxyz = new XYZ(direction.X, direction.Y, 0);
                    // dxyz is the XY projection of the unit direction, so the dot product is 1 −
                    // z²; the test passes when |z| < 0.01, e.g. z = 0.005 gives 0.000025 and
                    // passes, z = 0.02 gives 0.0004 and fails.
                    if (Math.Abs(dxyz.DotProduct(direction) - 1) < 0.0001)
                        return true;
                }
            }

            // Instances placed by a point rather than a curve reach this line.
            return false;
        }

        /// <inheritdoc />
        public bool AllowReference(Reference reference, XYZ position)
        {
            // Picks by reference (face, edge, point) are always refused, so only AllowElement can
            // admit anything.
            return false;
        }
    }
}
