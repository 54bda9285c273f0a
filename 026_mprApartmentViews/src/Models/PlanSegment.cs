/*
 * Immutable snapshot of a curve's end points and its bounding rectangle in X and Y, used by
 * IsBoundingBoxIntersect as a cheap test of whether two segments can meet.
 */
using System;
using Autodesk.Revit.DB;

namespace mprApartmentViews.Models
{
    public readonly struct PlanSegment
    {
        public PlanSegment(Curve curve)
        {
            Curve = curve;
            Start = curve.GetEndPoint(0);
            End = curve.GetEndPoint(1);
            IsLine = curve is Line;

            var minX = Math.Min(Start.X, End.X);
            var maxX = Math.Max(Start.X, End.X);
            var minY = Math.Min(Start.Y, End.Y);
            var maxY = Math.Max(Start.Y, End.Y);

            // For a line, the end points bound the segment. Arcs and other curves can bulge beyond
            // them, so their tessellated points widen the box, e.g. a half-circle from (0,0) to
            // (2,0) reaches Y of 1 or -1 only at its middle.
            if (!IsLine)
            {
                foreach (var point in curve.Tessellate())
                {
                    minX = Math.Min(minX, point.X);
                    maxX = Math.Max(maxX, point.X);
                    minY = Math.Min(minY, point.Y);
                    maxY = Math.Max(maxY, point.Y);
                }
            }

            MinX = minX;
            MaxX = maxX;
            MinY = minY;
            MaxY = maxY;
        }

        public Curve Curve { get; }

        public XYZ Start { get; }

        public XYZ End { get; }

        public bool IsLine { get; }

        private double MinX { get; }

        private double MaxX { get; }

        private double MinY { get; }

        private double MaxY { get; }

        public bool IsBoundingBoxIntersect(PlanSegment other, double tolerance)
        {
            // Rectangles that touch or lie apart by no more than tolerance still count as
            // intersecting; Z is ignored.
            return MaxX >= other.MinX - tolerance
                   && other.MaxX >= MinX - tolerance
                   && MaxY >= other.MinY - tolerance
                   && other.MaxY >= MinY - tolerance;
        }
    }
}
