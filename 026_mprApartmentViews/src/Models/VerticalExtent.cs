/*
 * Z range of an element, built from a bounding box that may be placed by a transform, plus a
 * tolerance-based test of whether two ranges overlap. A missing range counts as overlapping
 * anything.
 */
using System;
using Autodesk.Revit.DB;

namespace mprApartmentViews.Models
{
    public readonly struct VerticalExtent
    {
        public VerticalExtent(double minZ, double maxZ)
        {
            MinZ = minZ;
            MaxZ = maxZ;
        }

        private double MinZ { get; }

        private double MaxZ { get; }

        public static VerticalExtent? FromBoundingBox(BoundingBoxXYZ boundingBox, Transform transform = null)
        {
            if (boundingBox == null)
                return null;

            var min = boundingBox.Min;
            var max = boundingBox.Max;

            // Without a transform, or with the identity, the box's own Z values are used directly.
            if (transform == null || transform.IsIdentity)
            {
                return new VerticalExtent(min.Z, max.Z);
            }

            // A rotation can move any corner to the top or bottom, so all eight corners are
            // transformed and their Z extremes taken.
            var corners = new[]
            {
                new XYZ(min.X, min.Y, min.Z),
                new XYZ(max.X, min.Y, min.Z),
                new XYZ(min.X, max.Y, min.Z),
                new XYZ(max.X, max.Y, min.Z),
                new XYZ(min.X, min.Y, max.Z),
                new XYZ(max.X, min.Y, max.Z),
                new XYZ(min.X, max.Y, max.Z),
                new XYZ(max.X, max.Y, max.Z)
            };

            var minZ = double.MaxValue;
            var maxZ = double.MinValue;

            foreach (var corner in corners)
            {
                var transformedZ = transform.OfPoint(corner).Z;
                minZ = Math.Min(minZ, transformedZ);
                maxZ = Math.Max(maxZ, transformedZ);
            }

            return new VerticalExtent(minZ, maxZ);
        }

        public static bool Overlap(VerticalExtent? first, VerticalExtent? second, double tolerance)
        {
            if (first is VerticalExtent firstExtent && second is VerticalExtent secondExtent)
            {
                // Example: ranges 0–3 and 2–5 give min(3,5) − max(0,2) = 1, which overlaps for
                // tolerance 0.5 but not for 1; ranges that only touch give 0.
                var overlap = Math.Min(firstExtent.MaxZ, secondExtent.MaxZ) - Math.Max(firstExtent.MinZ, secondExtent.MinZ);
                return overlap > tolerance;
            }

            return true;
        }
    }
}
