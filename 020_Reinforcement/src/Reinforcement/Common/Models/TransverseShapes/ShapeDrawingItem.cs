/*
 * One drawing step for a shape preview: a curve type and the WPF points it uses. The params array
 * allows any number of points, including none.
 */
using System.Windows;

namespace Reinforcement.Common.Models.TransverseShapes
{
    public class ShapeDrawingItem
    {
        public ShapeDrawingItem(ShapeDrawingCurveType type, params Point[] points)
        {
            Type = type;
            Points = points;
        }

        public ShapeDrawingCurveType Type { get; }

        public Point[] Points { get; }
    }
}
