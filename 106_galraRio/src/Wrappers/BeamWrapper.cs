/*
 * Turns a beam into a horizontal cutting plane at the bottom of its model-space bounding box and
 * records the box height as Thickness.
 */
using Autodesk.Revit.DB;

namespace galraRio.Wrappers
{
    public class BeamWrapper : ElementBaseWrapper, ISplitByElement
    {
        public BeamWrapper(FamilyInstance beam) : base(beam)
        {
            Beam = beam;
            var bb = beam.get_BoundingBox(null);
            // E.g. box Min.Z 2.5 and Max.Z 3.2 give Thickness 0.7 and a plane at Z 2.5.
            Thickness = bb.Max.Z - bb.Min.Z;
            Z = bb.Min.Z;
            Plane = Plane.CreateByNormalAndOrigin(XYZ.BasisZ, new XYZ(0, 0, Z));
        }

        public FamilyInstance Beam { get; }
        public Plane Plane { get; }
        public double Z { get; }
        public double Thickness { get; }
    }
}
