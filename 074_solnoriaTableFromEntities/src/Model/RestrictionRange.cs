namespace solnoriaTableFromEntities.Model;

using System.Collections.Generic;
using System.Linq;
using Teigha.DatabaseServices;
using Utils;

/// <summary>
/// Ограничения по выбранному направлению
/// </summary>
public class RestrictionRange
{
    /// <summary>
    /// Список линий ограничения
    /// </summary>
    public List<Line> RestrictionLines = new();

    /// <summary>
    /// X координата
    /// </summary>
    public double X
    {
        get
        {
            if (RestrictionLines.Count == 0)
            {
                // An empty group reports 0, which cannot be told apart from a real coordinate of
                // 0.
                return 0;
            }

            // The average of all endpoints of the lines in the group; e.g. lines at X 10/10 and
            // 12/12 give 11.
            double sumX = RestrictionLines.Sum(line => line.StartPoint.X + line.EndPoint.X);
            sumX /= RestrictionLines.Count * 2;
            return sumX;
        }
    }

    /// <summary>
    /// Y координата
    /// </summary>
    public double Y
    {
        get
        {
            if (RestrictionLines.Count == 0)
            {
                return 0;
            }

            double sumY = RestrictionLines.Sum(line => line.StartPoint.Y + line.EndPoint.Y);
            sumY /= RestrictionLines.Count * 2;
            return sumY;
        }
    }

    /// <summary>
    /// Проверяет содержится ли в ограничениях точка, лежащая на переданной линии
    /// </summary>
    /// <param name="line">Линия</param>
    /// <param name="isByX">Это линия по X?</param>
    /// <returns>Проверяет содержится ли в ограничениях точка, лежащая на переданной линии</returns>
    public bool ContainEqual(Line line, bool isByX)
    {
        // An empty group never matches, so the first line always starts a new group.
        if (RestrictionLines.Count == 0)
        {
            return false;
        }

        double average = X;
        double averageByY = Y;

        // Совпадения между линией и существующих
        foreach (Line rLine in RestrictionLines)
        {
            // Compares endpoint to endpoint within the tolerance on the chosen axis only.
            bool isStartPointEqual = isByX
                ? (System.Math.Abs(line.StartPoint.X - rLine.StartPoint.X) < GeometryUtils.Tolerance.EqualPoint) ||
                  (System.Math.Abs(line.EndPoint.X - rLine.EndPoint.X) < GeometryUtils.Tolerance.EqualPoint)
                : (System.Math.Abs(line.StartPoint.Y - rLine.StartPoint.Y) < GeometryUtils.Tolerance.EqualPoint) ||
                  (System.Math.Abs(line.EndPoint.Y - rLine.EndPoint.Y) < GeometryUtils.Tolerance.EqualPoint);

            bool isEndPointEqual = isByX
                ? (System.Math.Abs(line.StartPoint.X - rLine.EndPoint.X) < GeometryUtils.Tolerance.EqualPoint) ||
                  (System.Math.Abs(line.EndPoint.X - rLine.StartPoint.X) < GeometryUtils.Tolerance.EqualPoint)
                : (System.Math.Abs(line.StartPoint.Y - rLine.EndPoint.Y) < GeometryUtils.Tolerance.EqualPoint) ||
                  (System.Math.Abs(line.EndPoint.Y - rLine.StartPoint.Y) < GeometryUtils.Tolerance.EqualPoint);

            // Also matches against the group's running average, so lines that drift slightly still
            // join the same group.
            bool isBetweenPointsEqual = isByX
                ? (System.Math.Abs(line.StartPoint.X - average) < GeometryUtils.Tolerance.EqualPoint) ||
                  (System.Math.Abs(line.EndPoint.X - average) < GeometryUtils.Tolerance.EqualPoint)
                : (System.Math.Abs(line.StartPoint.Y - averageByY) < GeometryUtils.Tolerance.EqualPoint) ||
                  (System.Math.Abs(line.EndPoint.Y - averageByY) < GeometryUtils.Tolerance.EqualPoint);

            if (isStartPointEqual || isEndPointEqual || isBetweenPointsEqual)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Проверить попадания границы по X
    /// </summary>
    /// <param name="extents">Область</param>
    /// <param name="onlyFullIntersection">Учитывать только полное попадание. По умолчанию - false</param>
    /// <returns>Попадает ли граница в область</returns>
    public bool IsInXRange(Extents3d extents, bool onlyFullIntersection)
    {
        return GetRestrictionLineX(extents, onlyFullIntersection) != null!;
    }

    /// <summary>
    /// Проверить попадания границы по Y
    /// </summary>
    /// <param name="extents">Область</param>
    /// <param name="onlyFullIntersection">Учитывать только полное попадание. По умолчанию - false</param>
    /// <returns>Попадает ли граница в область</returns>
    public bool IsInYRange(Extents3d extents, bool onlyFullIntersection)
    {
        return GetRestrictionLineY(extents, onlyFullIntersection) != null!;
    }

    /// <summary>
    /// Получить линию ограничения по границе пересечения по X
    /// </summary>
    /// <param name="extents">Область</param>
    /// <param name="onlyFullIntersection">Учитывать только полное попадание. По умолчанию - false</param>
    /// <returns>Линия ограничения, попадающая в область, или null</returns>
    public Line GetRestrictionLineX(Extents3d extents, bool onlyFullIntersection)
    {
        double borderMaxX = extents.MaxPoint.X;
        double borderMinX = extents.MinPoint.X;
        foreach (Line restrictionLine in RestrictionLines)
        {
            double lineRMaxX = System.Math.Max(restrictionLine.StartPoint.X, restrictionLine.EndPoint.X);
            double lineRMinX = System.Math.Min(restrictionLine.StartPoint.X, restrictionLine.EndPoint.X);
            // Used when partial overlap is enough to count as a hit.
            bool intersect = GeometryUtils.IsMinMaxIntersectsWithEnoughDistance(borderMinX, borderMaxX, lineRMinX, lineRMaxX, true);
            // Used when the line must cover the whole span of the area.
            bool isFullXRange = (borderMinX >= lineRMinX) && (borderMaxX <= lineRMaxX);
            if (onlyFullIntersection ? isFullXRange : intersect)
            {
                return restrictionLine;
            }
        }

        // No line in the group overlaps the area; the IsIn* helpers rely on this null.
        return null!;
    }

    /// <summary>
    /// Получить линию ограничения по границе пересечения по Y
    /// </summary>
    /// <param name="extents">Область</param>
    /// <param name="onlyFullIntersection">Учитывать только полное попадание. По умолчанию - false</param>
    /// <returns>Линия ограничения, попадающая в область, или null</returns>
    public Line GetRestrictionLineY(Extents3d extents, bool onlyFullIntersection)
    {
        double borderMaxY = extents.MaxPoint.Y;
        double borderMinY = extents.MinPoint.Y;
        foreach (Line restrictionLine in RestrictionLines)
        {
            double lineRMaxY = System.Math.Max(restrictionLine.StartPoint.Y, restrictionLine.EndPoint.Y);
            double lineRMinY = System.Math.Min(restrictionLine.StartPoint.Y, restrictionLine.EndPoint.Y);
            bool intersect = GeometryUtils.IsMinMaxIntersectsWithEnoughDistance(borderMinY, borderMaxY, lineRMinY, lineRMaxY, true);
            bool isFullYRange = (borderMinY >= lineRMinY) && (borderMaxY <= lineRMaxY);
            if (onlyFullIntersection ? isFullYRange : intersect)
            {
                return restrictionLine;
            }
        }

        return null!;
    }
}
