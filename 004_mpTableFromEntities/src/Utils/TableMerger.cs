// The AutoCAD add-in (mpTableFromEntities) and the nanoCAD one (solnoriaTableFromEntities) build this file,
// the host's namespaces chosen by the symbol NANOCAD.
#if NANOCAD
namespace solnoriaTableFromEntities.Utils
#else
namespace mpTableFromEntities.Utils
#endif
{
    using System.Collections.Generic;
    using System.Linq;
    using Model;
#if NANOCAD
    using Teigha.DatabaseServices;
#else
    using Autodesk.AutoCAD.DatabaseServices;
#endif

    /// <summary>
    /// Объединение ячеек таблицы, между которыми нет линий
    /// </summary>
    public static class TableMerger
    {
        /// <summary>
        /// Объединяет прямоугольники ячеек, не разделенные линиями. Начиная с левой верхней свободной ячейки, прямоугольник
        /// растет вправо, пока у ячейки нет правой границы, и затем вниз, пока под всеми его ячейками нет нижней границы
        /// и в новой строке нет границ внутри прямоугольника
        /// </summary>
        /// <param name="table">Таблица с заданными размерами строк и столбцов</param>
        /// <param name="rows">Границы строк (на одну больше, чем строк)</param>
        /// <param name="columns">Границы столбцов (на одну больше, чем столбцов)</param>
        public static void MergeTables(Table table, List<RestrictionRange> rows, List<RestrictionRange> columns)
        {
            var rowCount = table.Rows.Count;
            var columnCount = table.Columns.Count;
            var isTaken = new bool[rowCount, columnCount];
            for (var row = 0; row < rowCount; row++)
            {
                for (var column = 0; column < columnCount; column++)
                {
                    if (isTaken[row, column])
                        continue;

                    var right = column;
                    while (right + 1 < columnCount && !isTaken[row, right + 1] && !HasRightBorder(table, columns, row, right))
                        right++;

                    var bottom = row;
                    while (bottom + 1 < rowCount && CanGrowDown(table, rows, columns, isTaken, bottom, column, right))
                        bottom++;

                    for (var r = row; r <= bottom; r++)
                    {
                        for (var c = column; c <= right; c++)
                            isTaken[r, c] = true;
                    }

                    if (right > column || bottom > row)
                        table.MergeCells(CellRange.Create(table, row, column, bottom, right));
                }
            }
        }

        private static bool CanGrowDown(
            Table table, List<RestrictionRange> rows, List<RestrictionRange> columns, bool[,] isTaken, int bottom, int left, int right)
        {
            var range = Enumerable.Range(left, right - left + 1).ToList();
            return range.All(c => !isTaken[bottom + 1, c] && !HasBottomBorder(table, rows, bottom, c)) &&
                   range.Where(c => c < right).All(c => !HasRightBorder(table, columns, bottom + 1, c));
        }

        private static bool HasRightBorder(Table table, List<RestrictionRange> columns, int row, int column)
        {
            return columns[column + 1].IsInYRange(GeometryUtils.GetCellExtentsByMinMax(table, row, column), false);
        }

        private static bool HasBottomBorder(Table table, List<RestrictionRange> rows, int row, int column)
        {
            return rows[row + 1].IsInXRange(GeometryUtils.GetCellExtentsByMinMax(table, row, column), false);
        }
    }
}
