/*
 * Builds dimension lines, a facing direction and dimension references for reinforcement zones,
 * including path reinforcement, from the straight bars the base collected. The offset-line methods
 * find the outermost bar end along a direction and draw a short segment across it at a given
 * elevation. GetDirection and GetReferences choose which bars matter for a view direction. All of
 * them read Lines, so they need the base to have found lines and no arcs.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using RenbeRia.Utils;

namespace mprInteriorPlanDimensions.Models.Wrappers
{
    public class ReinforcementZonesWrapper : ReinforcementWrapper
    {
        public ReinforcementZonesWrapper(SelectedElementWrapper selectedElement)
            : base(selectedElement)
        {
        }

        public Line HorizontalOffsetLine(XYZ rightDirection, double offset, double elevation)
        {
            // Each bar parallel to rightDirection gives the end lying further along it; sorting by
            // X and taking the last when rightDirection points toward positive X picks the
            // outermost end on that side.
            var points = Lines.Where(l => l.IsParallelTo(rightDirection))
                .Select(l => GetPoint(l, rightDirection))
                .OrderBy(point => point.X).ToList();

            // First throws when no bar is parallel to the direction.
            var xyz = points.First();

            if (rightDirection.DotProduct(XYZ.BasisX) > 0)
                xyz = points.Last();

            // The segment crosses the offset point along the plan perpendicular of rightDirection:
            // for direction (1,0,0), offset 0.5, elevation 10 and point (3,4,z) it runs from
            // (3.5,3,10) to (3.5,5,10).
            return Line.CreateBound(
                new XYZ(rightDirection.Y, -rightDirection.X, 0) + new XYZ(xyz.X, xyz.Y, elevation) +
                (rightDirection * offset),
                new XYZ(-rightDirection.Y, rightDirection.X, 0) + new XYZ(xyz.X, xyz.Y, elevation) +
                (rightDirection * offset));
        }

        public Line VerticalOffsetLine(XYZ upDirection, double offset, double elevation)
        {
            // Mirrors HorizontalOffsetLine with Y in place of X, testing each bar's direction
            // vector for parallelism.
            var points = Lines.Where(l => l.Direction.IsParallelTo(upDirection))
                .Select(l => GetPoint(l, upDirection))
                .OrderBy(point => point.Y).ToList();

            var xyz = points.First();

            if (upDirection.DotProduct(XYZ.BasisY) > 0)
                xyz = points.Last();

            return Line.CreateBound(
                new XYZ(upDirection.Y, -upDirection.X, 0) + new XYZ(xyz.X, xyz.Y, elevation) +
                (upDirection * offset),
                new XYZ(-upDirection.Y, upDirection.X, 0) + new XYZ(xyz.X, xyz.Y, elevation) +
                (upDirection * offset));
        }

        private XYZ GetPoint(Line line, XYZ xyz)
        {
            // Returns the end further along xyz: end 1 when the line points with it, otherwise end
            // 0.
            if (line.Direction.DotProduct(xyz) > 0)
            {
                return line.GetEndPoint(1);
            }

            return line.GetEndPoint(0);
        }

        private void GetPointReference(ReferenceArray references, Line line, XYZ xyz)
        {
            // sg is xyz turned a quarter turn clockwise in plan; only lines running against it add
            // their two endpoint references, each mapped through the selected element.
            var sg = new XYZ(xyz.Y, -xyz.X, 0);
            if (line.Direction.DotProduct(sg) < 0d)
            {
                references.Append(SelectedElement.TransformReference(line.GetEndPointReference(0)));
                references.Append(SelectedElement.TransformReference(line.GetEndPointReference(1)));
            }
        }

        public XYZ GetDirection(XYZ viewDirection)
        {
            XYZ normalVector;
            // Other zones take the bar direction with the largest dot product with the view
            // direction, without flipping it.
            if (SelectedElement.Element is PathReinforcement)
            {
                // For path reinforcement, a view direction with any X part picks the bar most
                // aligned with X, otherwise the bar most aligned with Y; absolute components rank
                // both orientations of a bar alike.
                if (System.Math.Abs(viewDirection.DotProduct(XYZ.BasisX)) > 0.001)
                {
                    var vectors = new List<XYZ>();
                    foreach (var vector in Lines.Select(l => l.Direction))
                    {
                        var x = System.Math.Abs(vector.X);
                        var y = System.Math.Abs(vector.Y);
                        var z = System.Math.Abs(vector.Z);
                        vectors.Add(new XYZ(x, y, z));
                    }

                    // IndexOf finds the very vector instance that OrderBy returned, and vectors
                    // was filled in Lines order, so the index points back at the matching line.
                    normalVector = Lines[vectors.IndexOf(vectors.OrderBy(n => n.DotProduct(XYZ.BasisX)).Last())]
                        .Direction;
                    // The chosen direction is flipped when needed so it faces the view direction.
                    normalVector = viewDirection.DotProduct(normalVector) > 0 ? normalVector : normalVector.Negate();
                }
                else
                {
                    var vectors = new List<XYZ>();
                    foreach (var vector in Lines.Select(l => l.Direction))
                    {
                        var x = System.Math.Abs(vector.X);
                        var y = System.Math.Abs(vector.Y);
                        var z = System.Math.Abs(vector.Z);
                        vectors.Add(new XYZ(x, y, z));
                    }

                    normalVector = Lines[vectors.IndexOf(vectors.OrderBy(n => n.DotProduct(XYZ.BasisY)).Last())]
                        .Direction;
                    normalVector = viewDirection.DotProduct(normalVector) > 0 ? normalVector : normalVector.Negate();
                }
            }
            else
                normalVector = Lines.Select(l => l.Direction)
                    .OrderBy(n => n.DotProduct(viewDirection)).Last();

            return normalVector;
        }

        public ReferenceArray GetReferences(XYZ direction)
        {
            var references = new ReferenceArray();
            // A null direction yields an empty array.
            if (direction == null)
                return references;

            foreach (var line in Lines)
            {
                // Bars perpendicular to direction within 0.001 go through GetPointReference; for
                // path reinforcement every bar also adds both endpoint references regardless of
                // that test.
                if (System.Math.Abs(line.Direction.DotProduct(direction)) < 0.001)
                {
                    GetPointReference(references, line, direction);
                }

                if (SelectedElement.Element is PathReinforcement)
                {
                    references.Append(SelectedElement.TransformReference(line.GetEndPointReference(0)));
                    references.Append(SelectedElement.TransformReference(line.GetEndPointReference(1)));
                }
            }

            return references;
        }
    }
}
