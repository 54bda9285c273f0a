// The AutoCAD add-in (mpTableFromEntities) and the nanoCAD one (solnoriaTableFromEntities) build this file,
// the host's namespaces chosen by the symbol NANOCAD.
#if NANOCAD
namespace solnoriaTableFromEntities.Utils
#else
namespace mpTableFromEntities.Utils
#endif
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using ModPlusAPI;
#if NANOCAD
    using Teigha.DatabaseServices;
    using Teigha.Geometry;
#else
    using Autodesk.AutoCAD.DatabaseServices;
    using Autodesk.AutoCAD.Geometry;
#endif

    /// <summary>
    /// Геометрия таблицы: линии из выбранных объектов, строки и столбцы, диапазоны координат и углы
    /// </summary>
    public static class GeometryUtils
    {
        /// <summary>
        /// Допуск совпадения координат: линии и точки, отстоящие меньше чем на IntersectionTolerance из настроек,
        /// считаются лежащими на одной границе
        /// </summary>
        public static Tolerance Tolerance => new Tolerance(Tolerance.Global.EqualVector, UserSettings.Settings.IntersectionTolerance);

        /// <summary>
        /// Разбиение линий и полилиний на отрезки. Отрезки - новые линии (не из чертежа) со свойствами исходного объекта,
        /// поэтому их можно переносить, не меняя чертеж
        /// </summary>
        /// <param name="entities">Линии и полилинии</param>
        public static List<Line> BreakGeometryEntitiesIntoLines(List<Entity> entities)
        {
            var lines = new List<Line>();
            foreach (var entity in entities)
            {
                if (entity is Line line)
                {
                    lines.Add(CreateLine(entity, line.StartPoint, line.EndPoint));
                    continue;
                }

                // Вершины полилинии лежат на целых значениях параметра; замкнутая получает еще отрезок от последней к первой
                var curve = (Curve)entity;
                var isClosed = EntityUtils.GetGeometryEntityClosed(entity);
                var count = (int)Math.Round(curve.EndParam) + (isClosed ? 0 : 1);
                var points = Enumerable.Range(0, count).Select(i => curve.GetPointAtParameter(i)).ToList();
                for (var i = 0; i < points.Count - 1; i++)
                    lines.Add(CreateLine(entity, points[i], points[i + 1]));
                if (isClosed && points.Count > 2)
                    lines.Add(CreateLine(entity, points[points.Count - 1], points[0]));
            }

            return lines;
        }

        /// <summary>
        /// Удаление линий, не годных для границ: нулевой длины в плане и отклоненных от горизонтали и вертикали больше,
        /// чем на AngleTolerance из настроек
        /// </summary>
        /// <param name="lines">Линии (список меняется)</param>
        public static void FilterNonUsableLines(List<Line> lines)
        {
            lines.RemoveAll(l => GetLength(l) < Tolerance.Global.EqualPoint || (!IsRowLine(l) && !IsColumnLine(l)));
        }

        /// <summary>
        /// Деление линий на горизонтальные (границы строк) и вертикальные (границы столбцов). Исходный список не меняется
        /// </summary>
        /// <param name="lines">Линии</param>
        /// <param name="rowLines">Горизонтальные линии</param>
        /// <param name="columnLines">Вертикальные линии</param>
        public static void SeparateRowAndColumnLines(List<Line> lines, out List<Line> rowLines, out List<Line> columnLines)
        {
            rowLines = lines.Where(IsRowLine).ToList();
            columnLines = lines.Where(IsColumnLine).ToList();
        }

        /// <summary>
        /// Можно ли сделать строку заголовка из текстов над таблицей: текстов, лежащих выше верхней линии и центром
        /// между крайними столбцами. Верх заголовка отстоит от текстов на тот же зазор, что тексты от таблицы
        /// </summary>
        /// <param name="textEntities">Текстовые объекты</param>
        /// <param name="highestRowY">Y верхней линии таблицы</param>
        /// <param name="lowestColX">X левой линии таблицы</param>
        /// <param name="highestColX">X правой линии таблицы</param>
        /// <param name="titleY">Y верхней линии заголовка</param>
        public static bool IsAutoTitleCreatable(
            List<Entity> textEntities, double highestRowY, double lowestColX, double highestColX, out double titleY)
        {
            titleY = highestRowY;
            var titleExtents = textEntities
                .Select(EntityUtils.GetTextEntityExtents)
                .Where(e => e.MinPoint.Y >= highestRowY)
                .Where(e =>
                {
                    var centerX = (e.MinPoint.X + e.MaxPoint.X) / 2;
                    return centerX >= lowestColX && centerX <= highestColX;
                })
                .ToList();
            if (titleExtents.Count == 0)
                return false;

            var top = titleExtents.Max(e => e.MaxPoint.Y);
            var bottom = titleExtents.Min(e => e.MinPoint.Y);
            titleY = top + (bottom - highestRowY);
            return true;
        }

        /// <summary>
        /// Все ли отрезки объекта (кроме нулевых) есть среди линий: только такой объект целиком ушел в таблицу
        /// </summary>
        /// <param name="entity">Линия или полилиния</param>
        /// <param name="lines">Линии таблицы</param>
        public static bool IsGeometryEntityEqualToLines(Entity entity, List<Line> lines)
        {
            return BreakGeometryEntitiesIntoLines(new List<Entity> { entity })
                .Where(l => GetLength(l) >= Tolerance.Global.EqualPoint)
                .All(el => lines.Any(l =>
                    (el.StartPoint.IsEqualTo(l.StartPoint, Tolerance.Global) && el.EndPoint.IsEqualTo(l.EndPoint, Tolerance.Global)) ||
                    (el.StartPoint.IsEqualTo(l.EndPoint, Tolerance.Global) && el.EndPoint.IsEqualTo(l.StartPoint, Tolerance.Global))));
        }

        /// <summary>
        /// Пересекаются ли диапазоны [min1, max1] и [min2, max2] на длину больше допуска. С checkFullOverlap годится и
        /// меньшее пересечение, если один диапазон целиком лежит в другом (например, узкая ячейка на длинной линии)
        /// </summary>
        public static bool IsMinMaxIntersectsWithEnoughDistance(double min1, double max1, double min2, double max2, bool checkFullOverlap)
        {
            var overlap = Math.Min(max1, max2) - Math.Max(min1, min2);
            if (overlap > Tolerance.EqualPoint)
                return true;

            return checkFullOverlap && overlap >= 0 && ((min1 >= min2 && max1 <= max2) || (min2 >= min1 && max2 <= max1));
        }

        /// <summary>
        /// Лежит ли точка в границах (в плане, границы включаются)
        /// </summary>
        public static bool IsPointInsideExtents(Point3d point, Extents3d extents)
        {
            return point.X >= extents.MinPoint.X && point.X <= extents.MaxPoint.X &&
                   point.Y >= extents.MinPoint.Y && point.Y <= extents.MaxPoint.Y;
        }

        /// <summary>
        /// Перекрываются ли границы по X (касание не считается)
        /// </summary>
        public static bool IsExtentsIntersectingInX(Extents3d extents1, Extents3d extents2)
        {
            return extents1.MinPoint.X < extents2.MaxPoint.X && extents2.MinPoint.X < extents1.MaxPoint.X;
        }

        /// <summary>
        /// Перекрываются ли границы по Y (касание не считается)
        /// </summary>
        public static bool IsExtentsIntersectingInY(Extents3d extents1, Extents3d extents2)
        {
            return extents1.MinPoint.Y < extents2.MaxPoint.Y && extents2.MinPoint.Y < extents1.MaxPoint.Y;
        }

        /// <summary>
        /// Угол, приведенный к диапазону [0, 2π), например -π/2 дает 3π/2
        /// </summary>
        /// <param name="angle">Угол в радианах</param>
        public static double FormatAngle(double angle)
        {
            var result = angle % (2 * Math.PI);
            return result < 0 ? result + (2 * Math.PI) : result;
        }

        /// <summary>
        /// Лежит ли угол в интервале от min до max (в градусах, границы включаются). Интервал с min больше max
        /// проходит через 0: например, 359..1 содержит 0.5 и 359.5
        /// </summary>
        public static bool IsAngleInInterval(double angle, double min, double max)
        {
            return min <= max
                ? angle >= min && angle <= max
                : angle >= min || angle <= max;
        }

        /// <summary>
        /// Границы ячейки таблицы по ее углам
        /// </summary>
        public static Extents3d GetCellExtentsByMinMax(Table table, int row, int column)
        {
            var extents = new Extents3d();
            foreach (Point3d corner in table.GetCellExtents(row, column, false))
                extents.AddPoint(corner);
            return extents;
        }

        private static Line CreateLine(Entity source, Point3d start, Point3d end)
        {
            var line = new Line(start, end);
            line.SetPropertiesFrom(source);
            line.Thickness = EntityUtils.GetGeometryEntityThickness(source);
            return line;
        }

        private static double GetLength(Line line)
        {
            return Math.Sqrt(Math.Pow(line.EndPoint.X - line.StartPoint.X, 2) + Math.Pow(line.EndPoint.Y - line.StartPoint.Y, 2));
        }

        private static double GetAngleInDegrees(Line line)
        {
            return FormatAngle(Math.Atan2(line.EndPoint.Y - line.StartPoint.Y, line.EndPoint.X - line.StartPoint.X)).RadiansToDegrees();
        }

        private static bool IsRowLine(Line line)
        {
            var angle = GetAngleInDegrees(line);
            var tolerance = UserSettings.Settings.AngleTolerance;
            return IsAngleInInterval(angle, 360 - tolerance, tolerance) ||
                   IsAngleInInterval(angle, 180 - tolerance, 180 + tolerance);
        }

        private static bool IsColumnLine(Line line)
        {
            var angle = GetAngleInDegrees(line);
            var tolerance = UserSettings.Settings.AngleTolerance;
            return IsAngleInInterval(angle, 90 - tolerance, 90 + tolerance) ||
                   IsAngleInInterval(angle, 270 - tolerance, 270 + tolerance);
        }
    }
}
