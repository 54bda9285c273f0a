/*
 * Turns a floor into a horizontal cutting plane at the bottom of its model-space bounding box and
 * records the box height as Thickness.
 */
using Autodesk.Revit.DB;

namespace galraRio.Wrappers
{
    public class FloorWrapper : ElementBaseWrapper, ISplitByElement
    {
        public FloorWrapper(Floor floor) : base(floor)
        {
            Floor = floor;
            var bb = floor.get_BoundingBox(null);
            // E.g. Min.Z 3.0 and Max.Z 3.25 give Thickness 0.25 and a plane at Z 3.0.
            Thickness = bb.Max.Z - bb.Min.Z;
            Z = bb.Min.Z;
            Plane = Plane.CreateByNormalAndOrigin(XYZ.BasisZ, new XYZ(0, 0, Z));
        }

        public Floor Floor { get; }
        public Plane Plane { get; }
        public double Z { get; }
        public double Thickness { get; }
    }
}
