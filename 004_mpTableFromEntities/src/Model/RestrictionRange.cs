/*
 * Groups lines that together act as one row or column boundary and answers geometric questions
 * about them. X and Y give the mean coordinate of all endpoints, which serves as the boundary
 * position when rows and columns are sized. ContainEqual decides whether a line matches the group.
 * The GetRestrictionLine methods find the member line whose span meets a given extents along X or
 * Y, which TableUtils uses to style cell borders.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using mpTableFromEntities.Utils;

namespace mpTableFromEntities.Model
{
    public class RestrictionRange
    {
        /// <summary>
        /// Lines forming this boundary; callers add to the list directly.
        /// </summary>
        public List<Line> RestrictionLines = new List<Line>();

        public double X
        {
            get
            {
                if (RestrictionLines.Count == 0)
                    return 0;

                // Mean of all endpoint X values, with each line contributing two points; 0 when
                // the list is empty.
                double sum = RestrictionLines.Sum(line => line.StartPoint.X + line.EndPoint.X);
                sum /= RestrictionLines.Count * 2;
                return sum;
            }
        }

        public double Y
        {
            get
            {
                if (RestrictionLines.Count == 0)
                    return 0;

                // Example: lines (0,5)-(10,5) and (10,7)-(20,7) give (5+5+7+7)/4 = 6.
                double sum = RestrictionLines.Sum(line => line.StartPoint.Y + line.EndPoint.Y);
                sum /= RestrictionLines.Count * 2;
                return sum;
            }
        }

        /// <summary>
        /// True when, on the chosen axis (X if isByX, else Y), an endpoint of the line lies within
        /// EqualPoint tolerance of a member line's endpoint, in the same or swapped order, or of
        /// the range's mean coordinate; always false for an empty range.
        /// </summary>
        public bool ContainEqual(Line line, bool isByX)
        {
            if (RestrictionLines.Count == 0)
                return false;
            // The means are read once before the loop, since each property call sums the whole
            // list again.
            double x = X;
            double y = Y;
            foreach (Line restrictionLine in RestrictionLines)
            {
                bool startEqual = isByX ? System.Math.Abs(line.StartPoint.X - restrictionLine.StartPoint.X) < GeometryUtils.Tolerance.EqualPoint 
                                          || System.Math.Abs(line.EndPoint.X - restrictionLine.EndPoint.X) < GeometryUtils.Tolerance.EqualPoint 
                    : System.Math.Abs(line.StartPoint.Y - restrictionLine.StartPoint.Y) < GeometryUtils.Tolerance.EqualPoint 
                      || System.Math.Abs(line.EndPoint.Y - restrictionLine.EndPoint.Y) < GeometryUtils.Tolerance.EqualPoint;

                bool nonStartEqual = isByX ? System.Math.Abs(line.StartPoint.X - restrictionLine.EndPoint.X) < GeometryUtils.Tolerance.EqualPoint 
                                             || System.Math.Abs(line.EndPoint.X - restrictionLine.StartPoint.X) < GeometryUtils.Tolerance.EqualPoint 
                    : System.Math.Abs(line.StartPoint.Y - restrictionLine.EndPoint.Y) < GeometryUtils.Tolerance.EqualPoint 
                      || System.Math.Abs(line.EndPoint.Y - restrictionLine.StartPoint.Y) < GeometryUtils.Tolerance.EqualPoint;

                bool hasXYIntersect = isByX ? System.Math.Abs(line.StartPoint.X - x) < GeometryUtils.Tolerance.EqualPoint 
                                              || System.Math.Abs(line.EndPoint.X - x) < GeometryUtils.Tolerance.EqualPoint 
                    : System.Math.Abs(line.StartPoint.Y - y) < GeometryUtils.Tolerance.EqualPoint 
                      || System.Math.Abs(line.EndPoint.Y - y) < GeometryUtils.Tolerance.EqualPoint;

                if (startEqual || nonStartEqual || hasXYIntersect)
                {
                    return true;
                }
            }

            return false;
        }

        public bool IsInXRange(Extents3d extents, bool onlyFullIntersection)
        {
            return GetRestrictionLineX(extents, onlyFullIntersection) != null;
        }

        public bool IsInYRange(Extents3d extents, bool onlyFullIntersection)
        {
            return GetRestrictionLineY(extents, onlyFullIntersection) != null;
        }

        /// <summary>
        /// Returns the first member line whose X span intersects the extents' X span or, with
        /// onlyFullIntersection, fully contains it; null when none does, which IsInXRange turns
        /// into false. Example: extents X 2..8 and a line running from X 10 to X 0 (span 0..10)
        /// satisfy full containment.
        /// </summary>
        public Line GetRestrictionLineX(Extents3d extents, bool onlyFullIntersection)
        {
            double extentsMaxX = extents.MaxPoint.X;
            double extentsMinX = extents.MinPoint.X;
            foreach (Line line in RestrictionLines)
            {
                // Endpoints can run in either direction, so the span is normalised to a min and a
                // max first.
                double lineMaxX = System.Math.Max(line.StartPoint.X, line.EndPoint.X);
                double lineMinX = System.Math.Min(line.StartPoint.X, line.EndPoint.X);
                bool isIntersect = GeometryUtils.IsMinMaxIntersectsWithEnoughDistance(extentsMinX, extentsMaxX, lineMinX, lineMaxX, true);
                bool isFullyContains = extentsMinX >= lineMinX && extentsMaxX <= lineMaxX;
                if (onlyFullIntersection ? isFullyContains : isIntersect)
                {
                    return line;
                }
            }

            return null;
        }

        /// <summary>
        /// Same search along Y, used for the vertical lines that bound a cell on its left or right.
        /// </summary>
        public Line GetRestrictionLineY(Extents3d extents, bool onlyFullIntersection)
        {
            double extentsMaxY = extents.MaxPoint.Y;
            double extentsMinY = extents.MinPoint.Y;
            foreach (Line line in RestrictionLines)
            {
                double lineMaxY = System.Math.Max(line.StartPoint.Y, line.EndPoint.Y);
                double lineMinY = System.Math.Min(line.StartPoint.Y, line.EndPoint.Y);
                bool isIntersect = GeometryUtils.IsMinMaxIntersectsWithEnoughDistance(extentsMinY, extentsMaxY, lineMinY, lineMaxY, true);
                bool isFullyContains = extentsMinY >= lineMinY && extentsMaxY <= lineMaxY;
                if (onlyFullIntersection ? isFullyContains : isIntersect)
                {
                    return line;
                }
            }

            return null;
        }
    }
}
