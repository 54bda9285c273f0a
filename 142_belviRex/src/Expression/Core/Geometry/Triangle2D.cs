/*
 * Builds an immutable triangle whose vertices are reordered to counter-clockwise when needed,
 * caching its area, a degenerate flag and axis-aligned bounds for PlanarOverlap, which depends on
 * the orientation for its inside-left clipping and on the bounds for quick pair rejection.
 */
using System;

namespace Expression.Core.Geometry
{
    /// <summary>
    /// A counter-clockwise two-dimensional triangle with cached AABB bounds.
    /// </summary>
    public sealed class Triangle2D
    {
        /// <summary>
        /// Limit on the doubled area, so triangles with an area below 5E-13 count as degenerate.
        /// </summary>
        private const double DegenerateDoubledArea = 1E-12;

        public Triangle2D(double x0, double y0, double x1, double y1, double x2, double y2)
        {
            // Signed doubled area, positive for counter-clockwise order: (0,0), (1,0), (0,1) gives
            // 1, while swapping the last two points gives -1, which the swap of vertices 1 and 2
            // below turns back into 1.
            var doubledArea = (x1 - x0) * (y2 - y0) - (x2 - x0) * (y1 - y0);
            if (doubledArea < 0.0)
            {
                var swapX = x2;
                x2 = x1;
                x1 = swapX;

                var swapY = y2;
                y2 = y1;
                y1 = swapY;

                doubledArea = -doubledArea;
            }

            X0 = x0;
            Y0 = y0;
            X1 = x1;
            Y1 = y1;
            X2 = x2;
            Y2 = y2;
            Area = doubledArea / 2.0;
            // Tested after the sign flip, so the same shape is judged alike in either winding;
            // collinear points give 0 and are degenerate.
            IsDegenerate = doubledArea < DegenerateDoubledArea;
            MinX = Math.Min(x0, Math.Min(x1, x2));
            MaxX = Math.Max(x0, Math.Max(x1, x2));
            MinY = Math.Min(y0, Math.Min(y1, y2));
            MaxY = Math.Max(y0, Math.Max(y1, y2));
        }

        public double X0 { get; }
        public double Y0 { get; }
        public double X1 { get; }
        public double Y1 { get; }
        public double X2 { get; }
        public double Y2 { get; }
        public double Area { get; }
        public bool IsDegenerate { get; }
        public double MinX { get; }
        public double MaxX { get; }
        public double MinY { get; }
        public double MaxY { get; }
    }
}
