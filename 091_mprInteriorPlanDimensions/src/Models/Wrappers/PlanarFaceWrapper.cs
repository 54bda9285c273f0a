/*
 * Wraps a planar face with its plane, its vertical extent and its length measured in plan. Define
 * runs in the constructor and reads the tessellated edge points once.
 */
using System.Linq;
using Autodesk.Revit.DB;
using RenbeRia.Utils;

namespace mprInteriorPlanDimensions.Models.Wrappers
{
    public class PlanarFaceWrapper : BaseFaceWrapper
    {
        public PlanarFaceWrapper(PlanarFace planarFace)
            : base(planarFace)
        {
            PlanarFace = planarFace;
            Plane = Plane.CreateByNormalAndOrigin(planarFace.FaceNormal, planarFace.Origin);
            Define();
        }

        public double MinZ { get; private set; }

        public double MaxZ { get; private set; }

        public PlanarFace PlanarFace { get; }

        public Plane Plane { get; }

        public double Length { get; private set; }

        private void Define()
        {
            var allPoints = Edges.SelectMany(e => e.Tessellate()).ToList();
            var allZ = allPoints.Select(p => p.Z).ToList();
            // Min and Max throw when the face yields no edge points.
            MinZ = allZ.Min();
            MaxZ = allZ.Max();

            // Points are flattened onto the plane z = 0 before the two furthest are found, so
            // Length is the plan extent: a vertical face 4 wide and 3 tall gives 4, not the
            // diagonal 5.
            var projectionPointPlane = Plane.CreateByNormalAndOrigin(XYZ.BasisZ, XYZ.Zero);
            var points = allPoints
                .Select(p => projectionPointPlane.ProjectOnto(p))
                .ToList();
            var furthestPoints = points.GetFurthestPoints();

            Length = furthestPoints.Item1.DistanceTo(furthestPoints.Item2);
        }
    }
}
