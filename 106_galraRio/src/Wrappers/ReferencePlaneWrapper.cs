/*
 * Wraps a reference plane as a cutting plane taken straight from the element.
 */
using Autodesk.Revit.DB;

namespace galraRio.Wrappers
{
    public class ReferencePlaneWrapper : ElementBaseWrapper, ISplitByElement
    {
        /// <inheritdoc />
        public ReferencePlaneWrapper(ReferencePlane referencePlane) : base(referencePlane)
        {
            Plane = referencePlane.GetPlane();
            // For a non-horizontal plane this is only the origin's height.
            Z = Plane.Origin.Z;
        }

        public Plane Plane { get; }
        public double Z { get; }
    }
}
