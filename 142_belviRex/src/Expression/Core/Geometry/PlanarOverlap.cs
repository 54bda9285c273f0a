/*
 * Measures how much two sets of coplanar triangles overlap in the plane. GetOverlapArea pairs
 * every triangle of the first set with every triangle of the second, skips degenerate triangles
 * and pairs whose bounds do not overlap, and sums the areas of the rest. Each pair's overlap comes
 * from clipping the first triangle against the three edges of the second with Sutherland–Hodgman
 * clipping and measuring the resulting polygon with the shoelace formula. Clipping relies on
 * Triangle2D storing vertices counter-clockwise, so the inside of every edge is its left side.
 */
using System;
using System.Collections.Generic;

namespace Expression.Core.Geometry
{
    /// <summary>
    /// Triangle overlap measurement for coplanar mesh faces.
    /// </summary>
    public static class PlanarOverlap
    {
        /// <summary>
        /// Vertex capacity of the clipping buffers, which store x and y pairs, so each buffer holds
        /// 24 doubles.
        /// </summary>
        private const int MaxClippedVertices = 12;

        /// <summary>
        /// Sums the overlap areas, in source units squared, of all overlapping triangle pairs.
        /// </summary>
        public static double GetOverlapArea(
            IReadOnlyList<Triangle2D> first,
            IReadOnlyList<Triangle2D> second)
        {
            if (first == null) throw new ArgumentNullException(nameof(first));
            if (second == null) throw new ArgumentNullException(nameof(second));

            // Both buffers are allocated once and reused for every triangle pair, alternating as
            // input and output of each clipping pass.
            var clippingBuffer = new double[MaxClippedVertices * 2];
            var alternateBuffer = new double[MaxClippedVertices * 2];
            var totalOverlap = 0.0;

            foreach (var subject in first)
            {
                if (subject.IsDegenerate)
                    continue;

                foreach (var clip in second)
                {
                    if (clip.IsDegenerate)
                        continue;
                    // Pairs whose bounding boxes are apart or merely touch are skipped, since the
                    // tests use <=; a shared box edge leaves no overlap area.
                    if (subject.MaxX <= clip.MinX || clip.MaxX <= subject.MinX ||
                        subject.MaxY <= clip.MinY || clip.MaxY <= subject.MinY)
                        continue;

                    // Pairs are summed independently, so a region covered by several triangles of
                    // one set counts once per covering pair.
                    totalOverlap += GetTrianglesOverlapArea(
                        subject,
                        clip,
                        clippingBuffer,
                        alternateBuffer);
                }
            }

            return totalOverlap;
        }

        /// <summary>
        /// Loads the subject triangle into the first buffer, then clips it by the clip triangle's
        /// edges 0→1, 1→2 and 2→0 in turn; what remains is the intersection polygon.
        /// </summary>
        private static double GetTrianglesOverlapArea(
            Triangle2D subject,
            Triangle2D clip,
            double[] clippingBuffer,
            double[] alternateBuffer)
        {
            var currentBuffer = clippingBuffer;
            var otherBuffer = alternateBuffer;
            currentBuffer[0] = subject.X0;
            currentBuffer[1] = subject.Y0;
            currentBuffer[2] = subject.X1;
            currentBuffer[3] = subject.Y1;
            currentBuffer[4] = subject.X2;
            currentBuffer[5] = subject.Y2;
            var currentCount = 3;

            // Clip the subject triangle by the clip triangle's inside-left half-planes.
            currentCount = ClipByEdge(
                currentBuffer,
                currentCount,
                otherBuffer,
                clip.X0,
                clip.Y0,
                clip.X1,
                clip.Y1);
            // Swaps buffer roles so currentBuffer always holds the newest clipped polygon and the
            // next pass writes into the other buffer.
            var swapBuffer = otherBuffer;
            otherBuffer = currentBuffer;
            currentBuffer = swapBuffer;
            // Fewer than three vertices enclose no area, so the remaining passes are skipped.
            if (currentCount < 3)
                return 0.0;

            currentCount = ClipByEdge(
                currentBuffer,
                currentCount,
                otherBuffer,
                clip.X1,
                clip.Y1,
                clip.X2,
                clip.Y2);
            swapBuffer = otherBuffer;
            otherBuffer = currentBuffer;
            currentBuffer = swapBuffer;
            if (currentCount < 3)
                return 0.0;

            currentCount = ClipByEdge(
                currentBuffer,
                currentCount,
                otherBuffer,
                clip.X2,
                clip.Y2,
                clip.X0,
                clip.Y0);
            swapBuffer = otherBuffer;
            otherBuffer = currentBuffer;
            currentBuffer = swapBuffer;

            // After the third pass the polygon lies inside all three edges, and its area is the
            // pair's overlap.
            return currentCount < 3
                ? 0.0
                : GetPolygonArea(currentBuffer, currentCount);
        }

        /// <summary>
        /// Keeps the part of the polygon on the left of, or on, the directed line from a to b,
        /// writing it to output and returning its vertex count.
        /// </summary>
        private static int ClipByEdge(
            double[] input,
            int count,
            double[] output,
            double ax,
            double ay,
            double bx,
            double by)
        {
            var edgeX = bx - ax;
            var edgeY = by - ay;
            var outCount = 0;

            // Starts with the last vertex as the previous one so the closing edge back to vertex 0
            // is also handled.
            var previousX = input[(count - 1) * 2];
            var previousY = input[(count - 1) * 2 + 1];
            // The side value is the cross product of the edge and the vector to the point:
            // positive on the left, negative on the right, zero on the line. For the edge (0,0) to
            // (1,0), point (0.5,1) gives 1 and (0.5,-1) gives -1.
            var previousSide = edgeX * (previousY - ay) - edgeY * (previousX - ax);

            for (var i = 0; i < count; i++)
            {
                var currentX = input[i * 2];
                var currentY = input[i * 2 + 1];
                var currentSide = edgeX * (currentY - ay) - edgeY * (currentX - ax);
                if (currentSide >= 0.0)
                {
                    // Going from strictly outside to strictly inside adds the crossing point
                    // before the current vertex; a current vertex on the line is itself the
                    // crossing, so nothing extra is added.
                    if (previousSide < 0.0 && currentSide > 0.0)
                        outCount = AddIntersection(
                            output,
                            outCount,
                            previousX,
                            previousY,
                            previousSide,
                            currentX,
                            currentY,
                            currentSide);

                    outCount = AddPoint(output, outCount, currentX, currentY);
                }
                else if (previousSide > 0.0)
                {
                    // Going from strictly inside to outside adds only the crossing point; a
                    // previous vertex on the line was already kept, so no point is added then.
                    outCount = AddIntersection(
                        output,
                        outCount,
                        previousX,
                        previousY,
                        previousSide,
                        currentX,
                        currentY,
                        currentSide);
                }

                // The current vertex becomes the start of the next polygon edge.
                previousX = currentX;
                previousY = currentY;
                previousSide = currentSide;
            }

            return outCount;
        }

        private static int AddIntersection(
            double[] output,
            int outCount,
            double x1,
            double y1,
            double side1,
            double x2,
            double y2,
            double side2)
        {
            // Interpolates on the side values, which have opposite signs here, so the denominator
            // is non-zero and t lies strictly between 0 and 1; sides 2 and -1 give t = 2/3.
            var t = side1 / (side1 - side2);
            return AddPoint(output, outCount, x1 + (x2 - x1) * t, y1 + (y2 - y1) * t);
        }

        /// <summary>
        /// The inside-left clipping rule cannot legitimately produce more than six vertices for
        /// two triangles; the guard only protects the fixed buffer from malformed coordinate input.
        /// </summary>
        private static int AddPoint(double[] output, int outCount, double x, double y)
        {
            // Once twelve vertices are stored, further points are not written and the count stays
            // at twelve.
            if (outCount >= MaxClippedVertices)
                return outCount;

            output[outCount * 2] = x;
            output[outCount * 2 + 1] = y;
            return outCount + 1;
        }

        /// <summary>
        /// Shoelace formula over consecutive vertices, wrapping from the last to the first;
        /// Math.Abs makes the result independent of winding. The triangle (0,0), (1,0), (0,1) sums
        /// 0 + 1 + 0 = 1, giving area 0.5.
        /// </summary>
        private static double GetPolygonArea(double[] points, int count)
        {
            var doubledArea = 0.0;
            for (var i = 0; i < count; i++)
            {
                var next = (i + 1) % count;
                doubledArea += points[i * 2] * points[next * 2 + 1]
                    - points[next * 2] * points[i * 2 + 1];
            }

            return Math.Abs(doubledArea) / 2.0;
        }
    }
}
