using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using mpTableSort.Models;
using ModPlusAPI;
using ModPlusAPI.Windows;
using Exception = Autodesk.AutoCAD.Runtime.Exception;

namespace mpTableSort.Services;

/// <summary>
/// Предоставляет функциональность для извлечения интересующих созданных выделений
/// </summary>
public static class SelectionExtractor
{
    #region GetRows

    /// <summary>
    /// Возвращает строки выделенного блока, представленные как коллекции снепшотов ячеек
    /// </summary>
    /// <param name="range">Выделенный блок</param>
    public static List<List<CellSnapshot>> GetRowsAsSnapshots(CellRange range)
    {
        return GetRows(range, CellSnapshot.FromCell);
    }

    /// <summary>
    /// Возвращает строки выделенного блока, представленные как коллекции строковых представлений содержимого ячеек
    /// </summary>
    /// <param name="range">Выделенный блок</param>
    public static List<List<string>> GetRowsAsStrings(CellRange range)
    {
        return GetRows(range, cell => cell.GetTextString(FormatOption.IgnoreMtextFormat));
    }

    #endregion

    #region GetColumns

    /// <summary>
    /// Возвращает столбцы выделенного блока, представленные как коллекции снепшотов ячеек
    /// </summary>
    /// <param name="range">Выделенный блок</param>
    public static List<List<CellSnapshot>> GetColumnsAsSnapshots(CellRange range)
    {
        return GetColumns(range, CellSnapshot.FromCell);
    }

    /// <summary>
    /// Возвращает столбцы выделенного блока, представленные как коллекции строковых представлений содержимого ячеек
    /// </summary>
    /// <param name="range">Выделенный блок</param>
    public static List<List<string>> GetColumnsAsStrings(CellRange range)
    {
        return GetColumns(range, cell => cell.GetTextString(FormatOption.IgnoreMtextFormat));
    }

    #endregion

    #region GetFullRows

    /// <summary>
    /// Возвращает строки выделенного блока, лежащие в пределах выделения, представленные как коллекции снепшотов ячеек
    /// </summary>
    /// <param name="table">Таблица, внутри неё расположен переданный диапазон</param>
    /// <param name="range">Выделенный диапазон</param>
    public static List<List<CellSnapshot>> GetFullRowsAsSnapshots(Table table, CellRange range)
    {
        return GetFullRows(table, range, CellSnapshot.FromCell);
    }

    /// <summary>
    /// Возвращает строки выделенного блока, лежащие в пределах выделения, представленные как коллекции строковых представлений содержимого ячеек
    /// </summary>
    /// <param name="table">Таблица, внутри неё расположен переданный диапазон</param>
    /// <param name="range">Выделенный диапазон</param>
    public static List<List<string>> GetFullRowsAsStrings(Table table, CellRange range)
    {
        return GetFullRows(table, range, cell => cell.GetTextString(FormatOption.IgnoreMtextFormat));
    }

    #endregion

    #region GetFullColumns

    /// <summary>
    /// Возвращает столбцы выделенного блока, лежащие в пределах выделения, представленные как коллекции снепшотов ячеек
    /// </summary>
    /// <param name="table">Таблица, внутри неё расположен переданный диапазон</param>
    /// <param name="range">Выделенный диапазон</param>
    public static List<List<CellSnapshot>> GetFullColumnsAsSnapshots(Table table, CellRange range)
    {
        return GetFullColumns(table, range, CellSnapshot.FromCell);
    }

    /// <summary>
    /// Возвращает столбцы выделенного блока, лежащие в пределах выделения, представленные как коллекции строковых представлений содержимого ячеек
    /// </summary>
    /// <param name="table">Таблица, внутри неё расположен переданный диапазон</param>
    /// <param name="range">Выделенный диапазон</param>
    public static List<List<string>> GetFullColumnsAsStrings(Table table, CellRange range)
    {
        return GetFullColumns(table, range, cell => cell.GetTextString(FormatOption.IgnoreMtextFormat));
    }

    #endregion

    #region GetHeaderRowsColumns

    /// <summary>
    /// Returns one height per row from TopRow to BottomRow inclusive, in top-down order; a
    /// single-row range gives one entry.
    /// </summary>
    public static List<double> GetRowHeights(Table table, CellRange range)
    {
        List<double> heights = new List<double>();
        for (int rowNumber = range.TopRow; rowNumber <= range.BottomRow; rowNumber++)
        {
            heights.Add(table.Rows[rowNumber].Height);
        }
        return heights;
    }

    /// <summary>
    /// Returns one width per column from LeftColumn to RightColumn inclusive, in left-to-right
    /// order.
    /// </summary>
    public static List<double> GetColumnWidths(Table table, CellRange range)
    {
        List<double> widths = new List<double>();
        for (int columnNumber = range.LeftColumn; columnNumber <= range.RightColumn; columnNumber++)
        {
            widths.Add(table.Columns[columnNumber].Width);
        }
        return widths;
    }

    #endregion

    #region FindReferenceBlock

    /// <summary>
    /// Поиск блока-ориентира
    /// </summary>
    /// <param name="table">Таблица</param>
    /// <param name="selectedRange">Предварительный выбор</param>
    public static (CellRange? ReferenceBlock, HashSet<CellRange>? InnerBlocks)
        FindReferenceBlock(Table table, CellRange selectedRange)
    {
        // Список получившихся зон
        HashSet<CellRange> innerBlocks = new HashSet<CellRange>();

        // Проверка на запрет для сильно выделенных блоков
        if (SelectionValidator.ValidateSelectionPercent(table, selectedRange))
        {
            MessageBox.Show(Language.GetItem("e6"));
            return (null, null);
        }

        // HashSet с ячейками, которые еще предстоит рассмотреть
        HashSet<Cell> cellsToProcess = GetAllCellsAsEnumerable(selectedRange).ToHashSet();

        // These four bounds only grow: each merge that sticks out of the current box widens it on
        // that side, so the result always contains the first selection.
        int topRowCurrentSelect = selectedRange.TopRow;
        int bottomRowCurrentSelect = selectedRange.BottomRow;
        int leftColumnCurrentSelect = selectedRange.LeftColumn;
        int rightColumnCurrentSelect = selectedRange.RightColumn;

        // Пока есть ячейки на рассмотрение
        while (cellsToProcess.Count > 0)
        {
            // Берем первую ячейку в выделении
            Cell cell = cellsToProcess.First();

            // Находим границу ее диапазона ячеек (если объединения нету, то null)
            CellRange? mergedBlockCurrentCell = cell.GetMergeRange();

            // A cell outside any merge needs nothing more; removing it first keeps the loop from
            // picking it again.
            if (mergedBlockCurrentCell == null)
            {
                // Если ячейка не входит в диапазон объединения, удаляем ее и продолжаем
                cellsToProcess.Remove(cell);
                continue;
            }

            // Each flag compares against the box as widened so far, not against the original
            // selection.
            bool mergedIsOnLeft = mergedBlockCurrentCell.LeftColumn < leftColumnCurrentSelect;
            bool mergedIsOnRight = mergedBlockCurrentCell.RightColumn > rightColumnCurrentSelect;
            bool mergedIsOnTop = mergedBlockCurrentCell.TopRow < topRowCurrentSelect;
            bool mergedIsOnBottom = mergedBlockCurrentCell.BottomRow > bottomRowCurrentSelect;

            // Top and bottom strips span the widened column range, so corner cells of a merge that
            // sticks out diagonally are also queued.
            int comparingLeftColumn = mergedIsOnLeft ? mergedBlockCurrentCell.LeftColumn : leftColumnCurrentSelect;
            int comparingRightColumn = mergedIsOnRight ? mergedBlockCurrentCell.RightColumn : rightColumnCurrentSelect;

            // Cells of the newly covered strip are queued because they may belong to further
            // merges that widen the box again; this repeats until no queued cell lies in a merge.
            if (mergedIsOnTop)
            {
                // The strip begins at the old top row, which is already inside the box; those
                // cells are queued again, and since cells outside merges are dropped at once this
                // only costs extra work.
                var blockTop = CellRange.Create(table,
                    mergedBlockCurrentCell.TopRow, comparingLeftColumn,
                    topRowCurrentSelect, comparingRightColumn);

                // Получаем hash
                HashSet<Cell> cellsTop = GetAllCellsAsEnumerable(blockTop).ToHashSet();

                // Добавляем ячейки
                cellsToProcess.UnionWith(cellsTop);
            }

            if (mergedIsOnBottom)
            {
                var blockBottom = CellRange.Create(table,
                    bottomRowCurrentSelect, comparingLeftColumn,
                    mergedBlockCurrentCell.BottomRow, comparingRightColumn);

                // Получаем hash
                HashSet<Cell> cellsBottom = GetAllCellsAsEnumerable(blockBottom).ToHashSet();

                // Добавляем ячейки
                cellsToProcess.UnionWith(cellsBottom);
            }

            // Left and right strips use the old top and bottom rows, and the bounds are updated
            // only after all four strips, so this pass never widens both directions at once.
            if (mergedIsOnRight)
            {
                var blockRight = CellRange.Create(table,
                    topRowCurrentSelect, rightColumnCurrentSelect,
                    bottomRowCurrentSelect, mergedBlockCurrentCell.RightColumn);

                // Получаем hash
                HashSet<Cell> cellsRight = GetAllCellsAsEnumerable(blockRight).ToHashSet();

                // Добавляем ячейки
                cellsToProcess.UnionWith(cellsRight);
            }

            if (mergedIsOnLeft)
            {
                var blockLeft = CellRange.Create(table,
                    topRowCurrentSelect, mergedBlockCurrentCell.LeftColumn,
                    bottomRowCurrentSelect, leftColumnCurrentSelect);

                // Получаем hash
                HashSet<Cell> cellsLeft = GetAllCellsAsEnumerable(blockLeft).ToHashSet();

                // Добавляем ячейки
                cellsToProcess.UnionWith(cellsLeft);
            }

            // The bounds are updated only after all strips are built, so every strip in this pass
            // is measured from the same old box.
            leftColumnCurrentSelect = mergedIsOnLeft ? mergedBlockCurrentCell.LeftColumn : leftColumnCurrentSelect;
            rightColumnCurrentSelect = mergedIsOnRight ? mergedBlockCurrentCell.RightColumn : rightColumnCurrentSelect;
            bottomRowCurrentSelect = mergedIsOnBottom ? mergedBlockCurrentCell.BottomRow : bottomRowCurrentSelect;
            topRowCurrentSelect = mergedIsOnTop ? mergedBlockCurrentCell.TopRow : topRowCurrentSelect;

            // Проверяем выделение на запрет
            if (SelectionValidator.ValidateSelectionPercent(
                    table,
                    topRowCurrentSelect, bottomRowCurrentSelect, leftColumnCurrentSelect,
                    rightColumnCurrentSelect))
            {
                // Если проверка не пройдена показываем сообщение об ошибке и выходим из метода
                MessageBox.Show(Language.GetItem("e6"));
                // After the box grows past the size limit, null is returned instead of a partial
                // box, so callers must check ReferenceBlock for null.
                return (null, null);
            }

            // Добавляем блок но все же проверяем на существование
            innerBlocks.Add(mergedBlockCurrentCell);

            // Убираем ячейки объединения которые мы добавили в набор выделения
            cellsToProcess.ExceptWith(GetAllCellsAsEnumerable(mergedBlockCurrentCell).ToHashSet());
        }

        // Возвращаем кортеж с блоком-источником и блоками ориентирами
        return (CellRange.Create(table,
                topRowCurrentSelect, leftColumnCurrentSelect,
                bottomRowCurrentSelect, rightColumnCurrentSelect),
            innerBlocks);
    }

    #endregion

    #region GetAllCellsEnumerable

    /// <summary>
    /// Cells are read lazily in row-major order; callers that change the set while reading it turn
    /// it into a HashSet first.
    /// </summary>
    private static IEnumerable<Cell> GetAllCellsAsEnumerable(CellRange range)
    {
        for (var rowNumber = range.TopRow; rowNumber <= range.BottomRow; rowNumber++)
        {
            for (var columnNumber = range.LeftColumn; columnNumber <= range.RightColumn; columnNumber++)
            {
                yield return range[rowNumber, columnNumber];
            }
        }
    }

    #endregion

    #region GetRowsColumnsBase

    /// <summary>
    /// The outer list holds one entry per row and the inner list follows the columns, so rows[r][c]
    /// maps to cell (TopRow + r, LeftColumn + c).
    /// </summary>
    private static List<List<T>> GetRows<T>(CellRange range, Func<Cell, T> selector)
    {
        var rows = new List<List<T>>();
        for (var rowNumber = range.TopRow; rowNumber <= range.BottomRow; rowNumber++)
        {
            rows.Add(new List<T>());
            for (var columnNumber = range.LeftColumn; columnNumber <= range.RightColumn; columnNumber++)
            {
                rows[^1].Add(selector(range[rowNumber, columnNumber]));
            }
        }

        return rows;
    }

    /// <summary>
    /// Each row is taken across every table column, whatever the range width, so the inner lists
    /// always have table.Columns.Count entries.
    /// </summary>
    private static List<List<T>> GetFullRows<T>(Table table, CellRange range, Func<Cell, T> selector)
    {
        var rows = new List<List<T>>();
        for (var rowNumber = range.TopRow; rowNumber <= range.BottomRow; rowNumber++)
        {
            rows.Add(new List<T>());
            for (var columnNumber = 0; columnNumber < table.Columns.Count; columnNumber++)
            {
                rows[^1].Add(selector(table.Cells[rowNumber, columnNumber]));
            }
        }

        return rows;
    }

    private static List<List<T>> GetColumns<T>(CellRange range, Func<Cell, T> selector)
    {
        var columns = new List<List<T>>();
        for (var columnNumber = range.LeftColumn; columnNumber <= range.RightColumn; columnNumber++)
        {
            columns.Add(new List<T>());
            for (var rowNumber = range.TopRow; rowNumber <= range.BottomRow; rowNumber++)
            {
                columns[^1].Add(selector(range[rowNumber, columnNumber]));
            }
        }

        return columns;
    }

    /// <summary>
    /// Rows are read from index 1 to the end, so row 0 is never included and each list has
    /// Rows.Count - 1 entries.
    /// </summary>
    private static List<List<T>> GetFullColumns<T>(Table table, CellRange range, Func<Cell, T> selector)
    {
        var columns = new List<List<T>>();
        for (var columnNumber = range.LeftColumn; columnNumber <= range.RightColumn; columnNumber++)
        {
            columns.Add(new List<T>());
            for (var rowNumber = 1; rowNumber < table.Rows.Count; rowNumber++)
            {
                columns[^1].Add(selector(table.Cells[rowNumber, columnNumber]));
            }
        }

        return columns;
    }

    #endregion
}
