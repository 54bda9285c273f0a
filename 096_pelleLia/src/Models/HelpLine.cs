/*
 * Wraps a Revit Line together with flags about its role near a slab edge. It builds new HelpLine
 * objects by reversing, reducing, extending or transforming the wrapped line. End points, origin,
 * length and direction are read live from the current Line, so they follow an in-place Transform.
 * Derived copies carry over IsEdgeFillerRod only; their IsEdgeRod, DirectionToEdge and NearEdge
 * start unset.
 */
namespace pelleLia.Models
{
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using RenbeRia.Utils;
    using pelleLia.Application;

    public class HelpLine
    {
        public HelpLine(Line line)
        {
            Line = line;
        }

        public Line Line { get; private set; }

        public XYZ End0 => Line.GetEndPoint(0);

        public XYZ End1 => Line.GetEndPoint(1);

        public XYZ Origin => Line.Origin;

        public double Length => Line.Length;

        public XYZ Direction => Line.Direction;

        public bool IsEdgeFillerRod { get; set; }

        public bool IsEdgeRod { get; set; }

        public XYZ DirectionToEdge { get; set; }

        public Curve NearEdge { get; set; }

        public static HelpLine CreateBound(XYZ p1, XYZ p2)
        {
            return new HelpLine(Line.CreateBound(p1, p2));
        }

        public static HelpLine CreateReversed(HelpLine helpLine)
        {
            // Swapping the end points flips Direction but keeps the same segment.
            var newHl = CreateBound(helpLine.End1, helpLine.End0);
            newHl.IsEdgeFillerRod = helpLine.IsEdgeFillerRod;
            return newHl;
        }
        
        public void Transform(Transform transform)
        {
            // Replaces the wrapped line in place, so every later read of End0, Direction and the
            // rest sees the moved line; CreateTransformed leaves this instance unchanged instead.
            Line = (Line)Line.CreateTransformed(transform);
        }

        public bool IsEndPoint(XYZ xyz) => Line.IsEndPoint(xyz, 1e-09);

        public HelpLine GetReduced(double reduce) => new(Line.GetReduced(reduce))
        {
            IsEdgeFillerRod = this.IsEdgeFillerRod
        };

        public HelpLine GetExtended(double extend) => new(Line.GetExtended(extend))
        {
            IsEdgeFillerRod = this.IsEdgeFillerRod
        };

        public HelpLine CreateTransformed(Transform transform) => new ((Line) Line.CreateTransformed(transform))
        {
            IsEdgeFillerRod = IsEdgeFillerRod
        };
    }
}
