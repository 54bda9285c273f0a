/*
 * Declares two curve kinds, Line and Arc; Line is the default value 0.
 */
namespace Reinforcement.Common.Models.TransverseShapes
{
    public enum ShapeDrawingCurveType
    {
        Line,
        Arc
    }
}
