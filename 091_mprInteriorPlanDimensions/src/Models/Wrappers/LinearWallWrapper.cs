/*
 * Wraps a selected wall with a straight location line, deriving a plane through that line facing
 * the wall's orientation, its end and middle points, and the vertical range of its solid's faces.
 * IsMiddleFace tests a face by casting a segment out along the face normal and checking it against
 * the wall's own solid. IsOuterWall and OpeningFaces are set from outside.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using mprInteriorPlanDimensions.Utils;
using RenbeRia.Utils;

namespace mprInteriorPlanDimensions.Models.Wrappers
{
    public class LinearWallWrapper : BaseSolidElementWrapper
    {
        public LinearWallWrapper(SelectedElementWrapper selectedElement)
            : base(selectedElement)
        {
            Wall = (Wall)selectedElement.Element;
            Define();
        }

        public XYZ StartPoint { get; private set; }

        public XYZ EndPoint { get; private set; }

        public XYZ MidPoint { get; private set; }

        public Line LocationLine { get; private set; }

        public Plane LocationLinePlane { get; private set; }

        public double MinZ { get; private set; }

        public double MaxZ { get; private set; }

        public bool IsOuterWall { get; set; }

        public Wall Wall { get; }

        public List<PlanarFaceWrapper> OpeningFaces { get; set; }

        public bool IsMiddleFace(PlanarFaceWrapper planarFaceWrapper)
        {
            var solid = Solid;
            // The test point is the centre that GetCenterPoint derives from all tessellated points
            // on the face's edge loops.
            var point = planarFaceWrapper.PlanarFace
                .GetEdgesAsCurveLoops()
                .SelectMany(c => c.ToList())
                .SelectMany(c => c.Tessellate())
                .ToList()
                .GetCenterPoint();
            // The segment starts 1 unit off the face, so the face itself is skipped, and reaches
            // 1000 units out; the face counts as middle when GetInsideLine on the solid returns a
            // non-null result for it.
            var line = Line.CreateBound(
                point +
                (planarFaceWrapper.Normal * 1),
                point +
                (planarFaceWrapper.Normal * 1000));
            return solid.GetInsideLine(line) != null;
        }

        private void Define()
        {
            if (!IsDefined)
                return;

            if (Wall.Location is not LocationCurve lc)
            {
                IsDefined = false;
                return;
            }

            // The cast expects a straight location curve; an arc here throws InvalidCastException.
            LocationLine = (Line)lc.Curve;
            LocationLinePlane = Plane.CreateByNormalAndOrigin(Wall.Orientation, LocationLine.Origin);
            StartPoint = LocationLine.GetEndPoint(0);
            EndPoint = LocationLine.GetEndPoint(1);
            MidPoint = 0.5 * (StartPoint + EndPoint);
            // MinZ and MaxZ come from every tessellated edge point of all faces; Min and Max throw
            // on an empty list, so the solid needs at least one edge.
            var allZ = Faces
                .SelectMany(f => f.Edges)
                .SelectMany(e => e.Tessellate())
                .Select(p => p.Z)
                .ToList();
            MinZ = allZ.Min();
            MaxZ = allZ.Max();
        }

        public bool IsMatch(ElementId id)
        {
            return Wall.Id == id;
        }
    }
}
