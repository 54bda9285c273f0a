/*
 * Finds which of a table's sorted border coordinates lies nearest a cursor position, and turns a
 * border index into a marker point. FindNearestBorder accepts borders in ascending or descending
 * order and compares the first and last values to choose the search. The index it returns is the
 * kind that CalculateRowMarkerPosition and CalculateColumnMarkerPosition take.
 */
namespace mpTableSort.Services
{
    using System.Collections.Generic;
    using Autodesk.AutoCAD.Geometry;
    using mpTableSort.Models;

    /// <summary>
    /// Бинарный поиск ближайшей границы
    /// </summary>
    public static class InsertionPositionFinder
    {
        /// <summary>
        /// Бинарный поиск ближайшей границы
        /// </summary>
        /// <param name="borders">Границы</param>
        /// <param name="cursorCoordinate">Координата курсора</param>
        public static int FindNearestBorder(List<double> borders, double cursorCoordinate)
        {
            // Returns -1 for a null or empty list, so callers must check the result before
            // indexing with it.
            if (borders == null || borders.Count == 0)
            {
                return -1;
            }

            if (borders.Count == 1)
            {
                return 0;
            }

            // The order is judged only from the two ends, so the list must be monotonic; equal
            // ends take the ascending branch.
            bool isAscending = borders[0] <= borders[borders.Count - 1];
            if (isAscending)
            {
                return FindNearestBorderAscending(borders, cursorCoordinate);
            }
            else
            {
                return FindNearestBorderDescending(borders, cursorCoordinate);
            }
        }

        /// <summary>
        /// Возрастание
        /// </summary>
        private static int FindNearestBorderAscending(List<double> borders, double cursorCoordinate)
        {
            int last = borders.Count - 1;
            // A cursor outside the range is clamped to the first or last border before any search.
            if (cursorCoordinate <= borders[0])
            {
                return 0;
            }

            if (cursorCoordinate >= borders[last])
            {
                return last;
            }

            int left = 0;
            // Keeps borders[left] <= cursor < borders[last] until the indices are adjacent; for
            // [0, 10, 20, 30] and 14 the pair narrows from (0,3) to (1,3) to (1,2).
            while (last - left > 1)
            {
                int center = left + ((last - left) >> 1);

                if (borders[center] <= cursorCoordinate)
                    left = center;
                else
                    last = center;
            }

            // Picks the nearer of the two adjacent borders, and a cursor exactly on the midpoint
            // goes to the lower index: 14 against midpoint 15 returns 1.
            double midPoint = (borders[left] + borders[last]) / 2.0;
            return cursorCoordinate <= midPoint ? left : last;
        }

        /// <summary>
        /// Убывание
        /// </summary>
        private static int FindNearestBorderDescending(List<double> borders, double cursorCoordinate)
        {
            int last = borders.Count - 1;
            
            // Mirror of the ascending search, for values that fall as the index grows, such as row
            // Y values down a table; for [30, 20, 10, 0] and 14 the pair ends at (1,2), the
            // midpoint is 15, and index 2 (border 10) is returned.
            if (cursorCoordinate >= borders[0])
            {
                return 0;
            }

            if (cursorCoordinate <= borders[last])
            {
                return last;
            }

            int left = 0;
            while (last - left > 1)
            {
                int center = left + ((last - left) >> 1);

                if (borders[center] >= cursorCoordinate)
                    left = center;
                else
                    last = center;
            }

            double midPoint = (borders[left] + borders[last]) / 2.0;
            return cursorCoordinate >= midPoint ? left : last;
        }

        /// <summary>
        /// Определение координат маркера для чертежа строк
        /// </summary>
        /// <param name="borderIndex">Индекс ближайшей границы строки по вертикали</param>
        /// <param name="borders">Границы</param>
        /// <returns>Координаты точки</returns>
        public static Point3d CalculateRowMarkerPosition(int borderIndex, TableBorders borders)
        {
            // The index must be valid for RowBordersY; the marker sits on the table's left edge at
            // that border's height, with Z fixed at 0.
            return new Point3d(
                borders.TableLeftX,
                borders.RowBordersY[borderIndex],
                0);
        }

        /// <summary>
        /// Определение координат маркера для чертежа столбцов
        /// </summary>
        /// <param name="borderIndex">Индекс ближайшей границы столбца по горизонтали</param>
        /// <param name="borders">Границы</param>
        /// <returns>Координаты точки</returns>
        public static Point3d CalculateColumnMarkerPosition(int borderIndex, TableBorders borders)
        {
            // Same rule for ColumnBordersX, with the marker placed on the table's top edge.
            return new Point3d(
                borders.ColumnBordersX[borderIndex],
                borders.TableTopY,
                0);
        }
    }
}
