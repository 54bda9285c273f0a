/*
 * Wraps a column whose faces are all planar, marking any column with a cylindrical face undefined.
 * It returns references for the faces whose normals are parallel to a given direction, and checks
 * whether any face normal lines up with a grid's direction.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using RenbeRia.Utils;

namespace mprInteriorPlanDimensions.Models.Wrappers
{
    public class RectangularColumnWrapper : BaseVerticalElementWrapper
    {
        public RectangularColumnWrapper(SelectedElementWrapper selectedElement)
            : base(selectedElement)
        {
            Define();
        }

        /// <summary>
        /// Runs lazily as an iterator, so faces are filtered only when the result is enumerated,
        /// and again on each enumeration.
        /// </summary>
        public IEnumerable<Reference> GetPlanarFaceReferences(XYZ normalDirection)
        {
            var planarFaces = new List<PlanarFaceWrapper>();
            foreach (var planarFace in Faces.OfType<PlanarFaceWrapper>())
            {
                if (planarFace.Normal.IsParallelTo(normalDirection))
                {
                    planarFaces.Add(planarFace);
                }
            }

            // With more than two parallel faces, only the two outermost along the direction are
            // returned.
            if (planarFaces.Count > 2)
            {
                // A point 1000 units behind the first face acts as an origin, so sorting by
                // distance orders faces along the direction: centres at 0, 0.5 and 2 give 1000,
                // 1000.5 and 1002, yielding the faces at 0 and 2.
                var pt = planarFaces.First().CenterPoint - (normalDirection * 1000);

                planarFaces = planarFaces
                    .OrderBy(f => f.CenterPoint.DistanceTo(pt))
                    .ToList();
                yield return planarFaces.First().PlanarFace.Reference;
                yield return planarFaces.Last().PlanarFace.Reference;
            }
            else
            {
                // Two or fewer matches are all returned, so the sequence can be empty.
                foreach (var planarFace in planarFaces)
                {
                    yield return planarFace.PlanarFace.Reference;
                }
            }
        }

        public bool IsParallelTo(LinearGridWrapper grid)
        {
            return Faces.OfType<PlanarFaceWrapper>().Any(planarFace => planarFace.Normal.IsParallelTo(grid.Direction));
        }

        private void Define()
        {
            if (!IsDefined)
                return;

            // without cylindrical form columns
            if (Faces.Any(f => f is CylindricalFaceWrapper))
                IsDefined = false;
        }
    }
}
