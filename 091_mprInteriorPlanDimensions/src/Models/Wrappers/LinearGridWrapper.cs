/*
 * Extends the grid wrapper for straight grids with a plan direction and the upright plane through
 * the grid, which serve parallel checks and point distances. Its own Define runs after the base
 * constructor, so StartPoint is already set when it runs.
 */
using Autodesk.Revit.DB;
using RenbeRia.Utils;

namespace mprInteriorPlanDimensions.Models.Wrappers
{
    public class LinearGridWrapper : GridWrapper
    {
        public LinearGridWrapper(SelectedElementWrapper selectedElement)
            : base(selectedElement)
        {
            Define();
        }

        public XYZ Direction { get; private set; }

        public Plane Plane { get; private set; }

        public bool IsParallelTo(XYZ vector)
        {
            return Curve is Line && Direction.IsParallelTo(vector);
        }

        public double GetNearestDistanceTo(XYZ pt)
        {
            return Plane.DistanceTo(pt);
        }

        private void Define()
        {
            if (!IsDefined)
                return;

            if (Curve is not Line line)
            {
                IsDefined = false;
                return;
            }

            // Mapping a point one unit along the line and subtracting the mapped start keeps
            // Direction in the same coordinates as StartPoint.
            Direction = (SelectedElement.TransformXyz(line.GetEndPoint(0) + line.Direction) - StartPoint).Normalize();
            // The normal is Direction crossed with Z, so the plane stands upright along the grid:
            // a grid along X from the origin gets normal (0,-1,0), and the distance from (5,3,7)
            // is 3 in size.
            Plane = Plane.CreateByNormalAndOrigin(
                Direction.CrossProduct(XYZ.BasisZ),
                StartPoint);
        }
    }
}
