/*
 * Collects straight edges running in one direction. The first accepted edge fixes that direction,
 * and later edges are kept only if parallel to it. Curved edges are refused, and so are edges
 * along the plane normal, which would project to a point. TryAdd reports whether the edge was
 * accepted, and GetEdges returns the internal list itself.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Autodesk.Revit.DB;
using RenbeRia.Utils;

namespace mprDimByLine.Models
{
    internal class ParallelEdgeStorage 
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Plane _plane;
        private readonly List<Edge> _edges;

        public ParallelEdgeStorage(Plane plane)
        {
            _plane = plane;
            _edges = new List<Edge>();
        }

        public int Count => _edges.Count;

        public bool TryAdd(Edge edge)
        {
            if (!(edge.AsCurve() is Line line))
                return false;
            if (line.Direction.IsParallelTo(_plane.Normal))
                return false;
            if (!_edges.Any())
            {
                _edges.Add(edge);
                return true;
            }

            if (_edges.First().AsCurve() is Line stored && stored.IsParallelTo(line))
            {
                _edges.Add(edge);
                return true;
            }

            return false;
        }

        public List<Edge> GetEdges() => _edges;
    }
}
