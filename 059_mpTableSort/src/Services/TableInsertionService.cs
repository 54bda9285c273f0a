using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using mpTableSort.Models;
using ModPlusAPI;
using ModPlusAPI.Windows;

namespace mpTableSort.Services;

/// <summary>
/// Предоставляет функциональность по добавлению строк и столбцов при перемещении
/// </summary>
public static class TableInsertionService
{
    /// <summary>
    /// Осуществляет вставку перенесенного блока в указанные место по строкам
    /// </summary>
    /// <param name="table">Таблица</param>
    /// <param name="rowIndex">Индекс строки вставки</param>
    /// <param name="blocks">Перемещаемый блок и блоки-ориентиры позиции для вставки</param>
    public static bool InsertRowsAt(Table table, int rowIndex,
        (CellRange ReferenceBlock, HashSet<CellRange>? InnerBlocks) blocks)
    {
        // The new rows go after rowIndex, so the index is shifted by one to the slot directly
        // below it.
        rowIndex++;

        // Проверка на возможность вставки
        if (!CanInsertRowAt(table, rowIndex))
        {
            return false;
        }

        // Из-за применения стратегии "оптимизация вставки" может возникнуть ситуация когда мы не можем добавить 2 строчки
        // в конце таблицы но нужно этого и не требуется т.к. выделенный блок будет вставлен на место из которого он был выделен
        CellRange sourceRange = blocks.ReferenceBlock;
        var numberOfRows = sourceRange.BottomRow - sourceRange.TopRow + 1;

        // Сохраняем содержимое существующих ячеек
        List<List<CellSnapshot>> rowsSnapshots = CreateRowSnapshots(table, sourceRange);

        // Rows inserted above the source push it down by one each time, so the template row index
        // moves by 2 per step; rows inserted below leave it in place, so it moves by 1. This keeps
        // each new row inheriting from its matching source row.
        int diff = rowIndex > sourceRange.TopRow ? 1 : 2;

        // Добавляем строки
        for (var i = rowIndex; i < rowIndex + numberOfRows; i++)
        {
            // Rows are inserted one at a time so that each can inherit the format of its own
            // source row.
            table.InsertRowsAndInherit(i, sourceRange.TopRow + (i - rowIndex) * diff, 1);
        }

        // применяем объединения
        if (blocks.InnerBlocks is not null)
        {
            // Merges are recreated before the content is restored, so that merged cells receive
            // content only in the anchor positions the snapshot describes.
            ApplyInnerBlocksMergesToRows(table, rowIndex, sourceRange, blocks.InnerBlocks);
        }

        // переприменяем содержимое ячеек
        ApplySnapshotsToRows(table, rowIndex, rowsSnapshots);

        // удаляем строки
        DeleteSourceRows(table, rowIndex, sourceRange);

        return true;
    }

    /// <summary>
    /// Осуществляет вставку перенесенного блока в указанные место по столбцу
    /// </summary>
    /// <param name="table">Таблица</param>
    /// <param name="columnIndex">Индекс столбца вставки</param>
    /// <param name="blocks">Перемещаемый блок и блоки-ориентиры позиции для вставки</param>
    public static bool InsertColumnsAt(Table table, int columnIndex,
        (CellRange ReferenceBlock, HashSet<CellRange>? InnerBlocks) blocks)
    {
        // Ожидаем, также, описанный блок
        CellRange sourceRange = blocks.ReferenceBlock;

        // Проверка на возможность вставки
        if (!CanInsertColumnAt(table, columnIndex))
        {
            return false;
        }

        var numberOfColumns = sourceRange.RightColumn - sourceRange.LeftColumn + 1;

        // Сохраняем содержимое существующих ячеек
        List<List<CellSnapshot>> columnsSnapshots = CreateColumnSnapshots(table, sourceRange);

        // The same rule as for rows: if the insert is left of the source, every inserted column
        // shifts the source right by one.
        int diff = columnIndex > sourceRange.LeftColumn ? 1 : 2;

        // сохраняем ячейку таблицы, которая после вставки может не сохранять параметры котрые она имеет,
        // если она находится внутри объединения (при определенных условиях) т.к. стартовая колонка будет сдвинута; (первая)
        CellSnapshot? firstCell = null;
        // Cell (0,0) can lose its properties when column 0 moves, because it may sit inside a
        // merge; it is saved here and restored at the end.
        if (blocks.ReferenceBlock.LeftColumn == 0 || columnIndex == 0)
        {
            firstCell = CellSnapshot.FromCell(table.Cells[0, 0]);
        }

        // Добавляем столбцы
        for (var i = columnIndex; i < columnIndex + numberOfColumns; i++)
        {
            table.InsertColumnsAndInherit(i, sourceRange.LeftColumn + (i - columnIndex) * diff, 1);
        }

        // применяем объединения
        if (blocks.InnerBlocks is not null)
        {
            ApplyInnerBlocksMergesToColumns(table, columnIndex, sourceRange, blocks.InnerBlocks);
        }

        // переприменяем содержимое ячеек
        ApplySnapshotsToColumns(table, columnIndex, columnsSnapshots);

        // удаляем столбцы
        DeleteSourceColumns(table, columnIndex, sourceRange);

        // ставим содержимое верхней первой ячейки
        firstCell?.ApplyToCell(table.Cells[0, 0]);

        return true;
    }

    #region PrivateSupportMethods

    private static bool CanInsertRowAt(Table table, int insertIndex)
    {
        // Inserting after the last row can never split a merge.
        if (insertIndex == table.Rows.Count)
        {
            return true;
        }

        for (var i = 0; i < table.Columns.Count; i++)
        {
            // The row above the insert point is checked. A merge reaching into or past the insert
            // row would be split, so the insert is refused.
            Cell cell = table.Cells[insertIndex - 1, i];
            CellRange mergeRange = cell.GetMergeRange();

            if (mergeRange is null)
            {
                continue;
            }

            if (mergeRange.BottomRow < insertIndex)
            {
                continue;
            }

            // Вообще, насколько я понял, после вставки идет поиск объединений с помощью логики AutoCAD
            // To, что мы просим вставить здесь внутрь объединения все же блокируется сам AutoCAD'ом
            // (это не основная проверка, что бы не ломать первый приоритет + даже при более сильном охвате еще нужна доп. проверка)
            MessageBox.Show(Language.GetItem("msg2"));

            return false;
        }

        return true;
    }

    private static bool CanInsertColumnAt(Table table, int insertIndex)
    {
        // Index 0 and the end of the table are table edges, where no merge can be split.
        if (insertIndex == 0 || insertIndex == table.Columns.Count)
        {
            return true;
        }

        // Row 0 is skipped, so a merge in the first row does not block a column insert.
        for (var i = 1; i < table.Rows.Count; i++)
        {
            Cell cell = table.Cells[i, insertIndex - 1];
            CellRange mergeRange = cell.GetMergeRange();

            if (mergeRange is null)
            {
                continue;
            }

            if (mergeRange.RightColumn < insertIndex)
            {
                continue;
            }

            // Вообще, насколько я понял, после вставки идет поиск объединений с помощью логики AutoCAD
            // To, что мы просим вставить здесь внутрь объединения все же блокируется сам AutoCAD'ом
            // (это не основная проверка, что бы не ломать первый приоритет + даже при более сильном охвате еще нужна доп. проверка)
            MessageBox.Show(Language.GetItem("msg2"));

            return false;
        }

        return true;
    }

    private static List<List<CellSnapshot>> CreateRowSnapshots(Table table, CellRange sourceRange)
    {
        var rowsSnapshots = new List<List<CellSnapshot>>();
        for (var rowNumber = sourceRange.TopRow; rowNumber <= sourceRange.BottomRow; rowNumber++)
        {
            var rowSnapshot = new List<CellSnapshot>();
            for (var columnNumber = 0; columnNumber < table.Columns.Count; columnNumber++)
            {
                var cellSnapshot = CellSnapshot.FromCell(table.Cells[rowNumber, columnNumber]);

                rowSnapshot.Add(cellSnapshot);
            }

            rowsSnapshots.Add(rowSnapshot);
        }

        return rowsSnapshots;
    }

    private static List<List<CellSnapshot>> CreateColumnSnapshots(Table table, CellRange sourceRange)
    {
        var columnsSnapshots = new List<List<CellSnapshot>>();
        for (var columnNumber = sourceRange.LeftColumn; columnNumber <= sourceRange.RightColumn; columnNumber++)
        {
            var rowSnapshot = new List<CellSnapshot>();
            for (var rowNumber = 0; rowNumber < table.Rows.Count; rowNumber++)
            {
                var cellSnapshot = CellSnapshot.FromCell(table.Cells[rowNumber, columnNumber]);

                rowSnapshot.Add(cellSnapshot);
            }

            columnsSnapshots.Add(rowSnapshot);
        }

        return columnsSnapshots;
    }

    /// <summary>
    /// Application stops at the shorter of the snapshot length and the current table width, so a
    /// table that has shrunk in the meantime does not throw.
    /// </summary>
    private static void ApplySnapshotsToRows(
        Table table, int rowIndex,
        List<List<CellSnapshot>> snapshots)
    {
        for (var snapshotRowIndex = 0; snapshotRowIndex < snapshots.Count; snapshotRowIndex++)
        {
            List<CellSnapshot> rowSnapshot = snapshots[snapshotRowIndex];
            var tableRowNumber = rowIndex + snapshotRowIndex;

            for (var columnNumber = 0; columnNumber < rowSnapshot.Count && columnNumber < table.Columns.Count; columnNumber++)
            {
                CellSnapshot cellSnapshot = rowSnapshot[columnNumber];
                Cell tableCell = table.Cells[tableRowNumber, columnNumber];

                cellSnapshot.ApplyToCell(tableCell);
            }
        }
    }

    private static void ApplySnapshotsToColumns(
        Table table, int columnIndex,
        List<List<CellSnapshot>> snapshots)
    {
        for (var snapshotColumnIndex = 0; snapshotColumnIndex < snapshots.Count; snapshotColumnIndex++)
        {
            List<CellSnapshot> columnSnapshot = snapshots[snapshotColumnIndex];
            var tableColumnNumber = columnIndex + snapshotColumnIndex;

            for (var rowNumber = 0; rowNumber < columnSnapshot.Count && rowNumber < table.Rows.Count; rowNumber++)
            {
                CellSnapshot cellSnapshot = columnSnapshot[rowNumber];
                Cell tableCell = table.Cells[rowNumber, tableColumnNumber];

                cellSnapshot.ApplyToCell(tableCell);
            }
        }
    }

    private static void ApplyInnerBlocksMergesToRows(
        Table table, int rowIndex, CellRange sourceRange, HashSet<CellRange> innerBlocks)
    {
        foreach (CellRange innerBlock in innerBlocks)
        {
            // Merge rows are moved by the same offset as the block, while their columns stay where
            // they are.
            var top = rowIndex + (innerBlock.TopRow - sourceRange.TopRow);
            var bottom = rowIndex + (innerBlock.BottomRow - sourceRange.TopRow);
            int left = innerBlock.LeftColumn;
            int right = innerBlock.RightColumn;

            table.MergeCells(CellRange.Create(table, top, left, bottom, right));
        }
    }

    private static void ApplyInnerBlocksMergesToColumns(
        Table table, int columnIndex, CellRange sourceRange, HashSet<CellRange> innerBlocks)
    {
        foreach (CellRange innerBlock in innerBlocks)
        {
            int top = innerBlock.TopRow;
            int bottom = innerBlock.BottomRow;
            var left = columnIndex + (innerBlock.LeftColumn - sourceRange.LeftColumn);
            var right = columnIndex + (innerBlock.RightColumn - sourceRange.LeftColumn);

            table.MergeCells(CellRange.Create(table, top, left, bottom, right));
        }
    }

    private static void DeleteSourceRows(Table table, int rowIndex, CellRange sourceRange)
    {
        var deleteNumberOfRows = sourceRange.BottomRow - sourceRange.TopRow + 1;

        var deleteFrom = sourceRange.TopRow;
        // If the rows were inserted at or above the source, the original rows now sit numberOfRows
        // lower. For a source at 5..6 inserted at 2, rows 7..8 are deleted.
        if (rowIndex <= sourceRange.TopRow)
        {
            deleteFrom += deleteNumberOfRows;
        }

        table.DeleteRows(deleteFrom, deleteNumberOfRows);
    }

    private static void DeleteSourceColumns(Table table, int columnIndex, CellRange sourceRange)
    {
        var deleteNumberOfColumns = sourceRange.RightColumn - sourceRange.LeftColumn + 1;

        var deleteFrom = sourceRange.LeftColumn;
        // This uses a strict less-than, unlike the rows check; an insert exactly at LeftColumn
        // deletes from LeftColumn without the shift.
        if (columnIndex < sourceRange.LeftColumn)
        {
            deleteFrom += deleteNumberOfColumns;
        }

        table.DeleteColumns(deleteFrom, deleteNumberOfColumns);
    }

    #endregion
}
