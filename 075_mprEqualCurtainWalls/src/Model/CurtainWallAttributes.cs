/*
 * Gathers features of one curtain wall for comparison: its wall type always, and its length,
 * height and end points only when the OverallSize criterion is requested. The size is measured
 * from the outlines of the wall's curtain cells projected onto the wall's location line, not from
 * wall parameters. Transform and CurtainGridLineRelations are settable from outside and are not
 * filled here.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using mprEqualCurtainWalls.Enum;

namespace mprEqualCurtainWalls.Model
{
    /// <summary>
    /// Atributes of curtain wall
    /// </summary>
    public class CurtainWallAttributes
    {
        private readonly Wall _wall;
        
        /// <summary>
        /// Create instance of <see cref="CurtainWallAttributes"/>
        /// </summary>
        /// <param name="wall"></param>
        /// <param name="criteria"></param>
        public CurtainWallAttributes(Wall wall, List<Criterion> criteria)
        {
            _wall = wall;
            Type = wall.WallType;
            // Without OverallSize, Height and Length stay 0 and StartPoint and EndPoint stay null.
            if (criteria.Contains(Criterion.OverallSize))
                CalculateOverallSize();
        }

        /// <summary>
        /// Type of curtain wall
        /// </summary>
        public WallType Type { get; }
        
        /// <summary>
        /// Height
        /// </summary>
        public double Height { get; private set; }
        
        /// <summary>
        /// Length
        /// </summary>
        public double Length { get; private set; }

        /// <summary>
        /// Start point
        /// </summary>
        public XYZ StartPoint { get; private set; }
        
        /// <summary>
        /// End point
        /// </summary>
        public XYZ EndPoint { get; private set; }
        
        /// <summary>
        /// Transform
        /// </summary>
        public Transform Transform { get; set; }
        
        /// <summary>
        /// Curtain grid line
        /// </summary>
        public Dictionary<ElementId, List<ElementId>> CurtainGridLineRelations { get; set; }

        private void CalculateOverallSize()
        {
            var curve = ((LocationCurve)_wall.Location).Curve;
            // An unbound curve makes Project return the foot point on the infinite wall line, so
            // cell points lying beyond the curve's ends are not clamped to its endpoints.
            curve.MakeUnbound();
            var curveArrArrays = new List<CurveArrArray>();
            foreach (CurtainCell curtainCell in _wall.CurtainGrid.GetCurtainCells())
            {
                // A cell whose CurveLoops cannot be read is skipped and contributes no points.
                try
                {
                    curveArrArrays.Add(curtainCell.CurveLoops);
                }
                catch
                {
                    
                }
            }
            // Every cell edge is tessellated into points, so curved edges add intermediate points
            // as well as their ends.
            var xyzPoints = curveArrArrays
                .SelectMany(i => i.OfType<CurveArray>())
                .SelectMany(j => j.OfType<Curve>())
                .SelectMany(k => k.Tessellate())
                .ToList();
            // Points are ordered by their parameter along the wall line; e.g. projections at
            // parameters 2, 5 and 9 give StartPoint at 2 and EndPoint at 9, and Length is the
            // straight distance between those two feet.
            var sortedIntersectionPoints = xyzPoints
                .Select(curve.Project)
                .OrderBy(point => point.Parameter)
                .ToList();
            var sortedByHeightPoints = xyzPoints
                .OrderBy(point => point.Z)
                .ToList();
            StartPoint = sortedIntersectionPoints.First().XYZPoint;
            EndPoint = sortedIntersectionPoints.Last().XYZPoint;
            Length = StartPoint.DistanceTo(EndPoint);
            // Height is the Z spread of all cell points, e.g. lowest Z 0 and highest 12 give 12,
            // in Revit internal units. If no cell yields any point, First throws
            // InvalidOperationException.
            Height = sortedByHeightPoints.Last().Z - sortedByHeightPoints.First().Z;
        }
    }
}
