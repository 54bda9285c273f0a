/*
 * Collects lines running in one direction. Lines along the plane normal, which project to a point,
 * are refused. The first other line sets the direction, and later lines are kept only if parallel
 * to that first one. GetLines returns the internal list itself, not a copy.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Autodesk.Revit.DB;
using RenbeRia.Utils;

namespace mprDimByLine.Models
{
    internal class ParallelLineStorage
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Plane _plane;
        private readonly List<Line> _lines;

        public ParallelLineStorage(Plane plane)
        {
            _plane = plane;
            _lines = new List<Line>();
        }

        public int Count => _lines.Count;

        public bool TryAdd(Line line)
        {
            if (line.Direction.IsParallelTo(_plane.Normal))
                return false;
            if (!_lines.Any())
            {
                _lines.Add(line);
                return true;
            }

            if (_lines.First().IsParallelTo(line))
            {
                _lines.Add(line);
                return true;
            }

            return false;
        }

        public List<Line> GetLines() => _lines;
    }
}
