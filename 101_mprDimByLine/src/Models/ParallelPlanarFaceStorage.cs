using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Autodesk.Revit.DB;
using RenbeRia.Utils;

namespace mprDimByLine.Models
{
    /// <summary>
    /// Planar face counterpart of ParallelLineStorage. It keeps faces parallel to the first face accepted; a face
    /// whose normal is the plane normal (seen flat in the view) is never stored.
    /// </summary>
    internal class ParallelPlanarFaceStorage
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Plane _plane;
        private readonly List<PlanarFace> _planarFaces;

        public ParallelPlanarFaceStorage(Plane plane)
        {
            _plane = plane;
            _planarFaces = new List<PlanarFace>();
        }

        public int Count => _planarFaces.Count;

        public bool TryAdd(PlanarFace planarFace)
        {
            if (planarFace.FaceNormal.IsParallelTo(_plane.Normal))
                return false;
            if (!_planarFaces.Any() || _planarFaces.First().FaceNormal.IsParallelTo(planarFace.FaceNormal))
            {
                _planarFaces.Add(planarFace);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the internal list itself, not a copy.
        /// </summary>
        public List<PlanarFace> GetPlanarFaces() => _planarFaces;
    }
}
