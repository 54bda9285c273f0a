/*
 * Synthetic horizontal cutting plane at a given height, not tied to any model element, which is
 * why its Id is invalid.
 */
using Autodesk.Revit.DB;

namespace galraRio.Wrappers
{
    public class CustomSplitByElement : ISplitByElement
    {
        public CustomSplitByElement(double z)
        {
            Id = ElementId.InvalidElementId;
            Z = z;
            Plane = Plane.CreateByNormalAndOrigin(XYZ.BasisZ, new XYZ(0, 0, Z));
        }

        public ElementId Id { get; }
        public Plane Plane { get; private set; }
        public double Z { get; private set; }

        /// <summary>
        /// Keeps Plane in step with Z; e.g. Z 10 after MoveDown(0.5) gives 9.5 with the plane
        /// rebuilt there.
        /// </summary>
        public void MoveDown(double offset)
        {
            Z -= offset;
            Plane = Plane.CreateByNormalAndOrigin(XYZ.BasisZ, new XYZ(0, 0, Z));
        }
    }
}
