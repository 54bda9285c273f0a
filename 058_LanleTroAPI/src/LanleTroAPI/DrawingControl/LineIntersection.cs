using System;
using System.Windows;
using ModPlusAPI.DrawingControl.Geometry;

namespace ModPlusAPI.DrawingControl
{
    /// <summary>
    /// Finds where two line segments cross. Returns null when they do not meet within the
    /// tolerance.
    /// </summary>
    internal class LineIntersection
    {
        /// <summary>
        /// The default tolerance of 1e-5 is wider than MathUtils.SDefPrecision and applies to every
        /// comparison below.
        /// </summary>
        public static Point? Find(Line lineA, Line lineB, double tolerance = 1e-5)
        {
            return FindIntersection(lineA, lineB, tolerance);
        }

        internal static Point? FindIntersection(Line lineA, Line lineB, double tolerance)
        {
            // Only the same instance is rejected. Two distinct lines with equal points go through
            // the normal checks.
            if (ReferenceEquals(lineA, lineB))
                throw new Exception("Both lines are the same.");

            //first turn lines, such that the left-most one is the first argument:
            if (lineA.FirstPoint.X.CompareTo(lineB.FirstPoint.X) > 0)
            {
                // The order matters because the collinear cases below always test lineB's first
                // point as the shared point.
                var temp = lineA;
                lineA = lineB;
                lineB = temp;
            }
            //if x values are the same, make sure the bottom one is in lineB
            else if (lineA.FirstPoint.X.CompareTo(lineB.FirstPoint.X) == 0)
            {
                if (lineA.FirstPoint.Y.CompareTo(lineB.FirstPoint.Y) > 0)
                {
                    var temp = lineA;
                    lineA = lineB;
                    lineB = temp;
                }
            }

            // Get A,B of first line - points : {x1,y1} - {x2,y2}
            var x1 = lineA.FirstPoint.X; var y1 = lineA.FirstPoint.Y;
            var x2 = lineA.SecondPoint.X; var y2 = lineA.SecondPoint.Y;

            // Get A,B of second line - points : {x3,y3} - {x4,y4}
            var x3 = lineB.FirstPoint.X; var y3 = lineB.FirstPoint.Y;
            var x4 = lineB.SecondPoint.X; var y4 = lineB.SecondPoint.Y;

            // Special Cases

            // Case 1
            // If 2 lines are vertical -> No interaction else using slope
            if (Math.Abs(x1 - x2) < tolerance && Math.Abs(x3 - x4) < tolerance && Math.Abs(x1 - x3) < tolerance)
            {
                // Both segments lie on one vertical line, but only lineB's first point is tried.
                // If it is not inside both segments, the parallel check below returns null.
                var resultPoint = new Point(x3, y3);
                if (IsInsideLine(lineA, resultPoint, tolerance) && IsInsideLine(lineB, resultPoint, tolerance))
                    return new Point(x3, y3);
            }

            // Case 2
            // If 2 lines are horizontal -> No interaction else using slope
            if (Math.Abs(y1 - y2) < tolerance && Math.Abs(y3 - y4) < tolerance &&
                Math.Abs(y1 - y3) < tolerance)
            {
                var resultPoint = new Point(x3, y3);
                if (IsInsideLine(lineA, resultPoint, tolerance) && IsInsideLine(lineB, resultPoint, tolerance))
                    return new Point(x3, y3);
            }

            // Reached when both lines are near-vertical on different x, or collinear without
            // lineB's first point inside lineA.
            if (Math.Abs(x1 - x2) < tolerance && Math.Abs(x3 - x4) < tolerance)
                return null; // OR PARRELEL LINE

            if (Math.Abs(y1 - y2) < tolerance && Math.Abs(y3 - y4) < tolerance)
                return null; // OR PARRELEL LINE

            // Case 3
            double x0;
            double y0;
            //if x1 == x2 (first line is vertical)
            if (Math.Abs(x1 - x2) < tolerance)
            {
                //find slope of second line
                var m2 = (y4 - y3) / (x4 - x3);
                //find c2
                var c2 = (-m2 * x3) + y3;

                // slope of first line cannot be calculated
                //so x = x1 or x2
                x0 = x1;
                //y = mx + c form
                y0 = c2 + (m2 * x1);
            }
            //if x3 == x4 (second line is vertical)
            else if (Math.Abs(x3 - x4) < tolerance)
            {
                //find slope of first line
                var m1 = (y2 - y1) / (x2 - x1);

                //find c1
                //then (-m*x) + c
                var c1 = (-m1 * x1) + y1;

                // slope cannot be calculated
                //so x = x3 or x4
                x0 = x3;
                //y = mx + c form
                y0 = c1 + (m1 * x0);
            }
            else
            {
                //find slope of first line
                var m1 = (y2 - y1) / (x2 - x1);
                //now use m in y = mx + c form

                //so, c = mx - y
                //find: c1
                var c1 = (-m1 * x1) + y1;

                //find slope of second line
                var m2 = (y4 - y3) / (x4 - x3);
                //find c2
                var c2 = (-m2 * x3) + y3;

                //solving for equal y
                x0 = (c1 - c2) / (m2 - m1);
                // Example: (0,0)-(2,2) and (0,2)-(2,0) give m1 = 1, c1 = 0, m2 = -1, c2 = 2, so x0
                // = (0 - 2) / (-1 - 1) = 1 and y0 = 1.
                y0 = c2 + (m2 * x0);

                // Checks that (x0, y0) satisfies both line equations. For parallel sloped lines m2
                // - m1 is 0, so x0 is infinite or NaN, the residual is NaN, and null is returned.
                if (!(Math.Abs(-m1 * x0 + y0 - c1) < tolerance) || !(Math.Abs(-m2 * x0 + y0 - c2) < tolerance))
                    return null;
            }

            var point = new Point(x0, y0);
            // The crossing of the infinite lines counts only when it falls within both segments'
            // ranges.
            if (IsInsideLine(lineA, point, tolerance) && IsInsideLine(lineB, point, tolerance))
                return point;

            //none of the above conditions were true, so there is no intersection
            return null;
        }

        /// <summary>
        /// This is a box test only: p must lie between the end X values and between the end Y
        /// values, each widened by the tolerance. It does not measure distance to the line, so p
        /// must already lie on it.
        /// </summary>
        private static bool IsInsideLine(Line line, Point p, double tolerance)
        {
            var x = p.X; var y = p.Y;
            var p1P = new Point(line.FirstPoint.X, line.FirstPoint.Y);
            var p2P = new Point(line.SecondPoint.X, line.SecondPoint.Y);

            return ((x.IsGreaterThanOrEqual(p1P.X, tolerance) && x.IsLessThanOrEqual(p2P.X, tolerance)) ||
                     (x.IsGreaterThanOrEqual(p2P.X, tolerance) && x.IsLessThanOrEqual(p1P.X, tolerance))) &&
                    ((y.IsGreaterThanOrEqual(p1P.Y, tolerance) && y.IsLessThanOrEqual(p2P.Y, tolerance)) ||
                     (y.IsGreaterThanOrEqual(p2P.Y, tolerance) && y.IsLessThanOrEqual(p1P.Y, tolerance)));
        }
    }
}
