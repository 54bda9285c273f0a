using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using mpTableSort.Models;

namespace mpTableSort.Services;

/// <summary>
/// Записывает отсортированные линии обратно в таблицу, на место выбранного диапазона
/// </summary>
public static class TableModifier
{
    /// <summary>
    /// Записывает строки. Целые строки (<paramref name="fullLines"/>) пишутся с первого столбца
    /// таблицы, ячейки строк - с левого столбца выбранного диапазона
    /// </summary>
    /// <param name="table">Таблица</param>
    /// <param name="rows">Тексты ячеек строк</param>
    /// <param name="fullLines">Строки взяты целиком</param>
    /// <param name="heights">Высоты строк или null, если высоты не меняются</param>
    public static void ChangeRows(Table table, List<List<string>> rows, bool fullLines, List<double>? heights = null)
    {
        ChangeRows(table, rows, fullLines, heights, (cell, text) => cell.TextString = text);
    }

    /// <summary>
    /// Записывает строки вместе с оформлением ячеек
    /// </summary>
    /// <param name="table">Таблица</param>
    /// <param name="rows">Снепшоты ячеек строк</param>
    /// <param name="fullLines">Строки взяты целиком</param>
    /// <param name="heights">Высоты строк или null, если высоты не меняются</param>
    public static void ChangeRowsWithSnapshots(
        Table table, List<List<CellSnapshot>> rows, bool fullLines, List<double>? heights = null)
    {
        ChangeRows(table, rows, fullLines, heights, (cell, snapshot) => snapshot.ApplyToCell(cell));
    }

    /// <summary>
    /// Записывает столбцы. Целые столбцы (<paramref name="fullLines"/>) пишутся со второй строки
    /// таблицы (первая - заголовок - остаётся на месте), ячейки столбцов - с верхней строки
    /// выбранного диапазона
    /// </summary>
    /// <param name="table">Таблица</param>
    /// <param name="columns">Тексты ячеек столбцов</param>
    /// <param name="fullLines">Столбцы взяты целиком</param>
    /// <param name="widths">Ширины столбцов или null, если ширины не меняются</param>
    public static void ChangeColumns(Table table, List<List<string>> columns, bool fullLines, List<double>? widths = null)
    {
        ChangeColumns(table, columns, fullLines, widths, (cell, text) => cell.TextString = text);
    }

    /// <summary>
    /// Записывает столбцы вместе с оформлением ячеек
    /// </summary>
    /// <param name="table">Таблица</param>
    /// <param name="columns">Снепшоты ячеек столбцов</param>
    /// <param name="fullLines">Столбцы взяты целиком</param>
    /// <param name="widths">Ширины столбцов или null, если ширины не меняются</param>
    public static void ChangeColumnsWithSnapshots(
        Table table, List<List<CellSnapshot>> columns, bool fullLines, List<double>? widths = null)
    {
        ChangeColumns(table, columns, fullLines, widths, (cell, snapshot) => snapshot.ApplyToCell(cell));
    }

    private static void ChangeRows<T>(
        Table table, List<List<T>> rows, bool fullLines, List<double>? heights, Action<Cell, T> apply)
    {
        var range = TableSelector.GetSelectedRange(table);
        var firstColumn = fullLines ? 0 : range.LeftColumn;
        for (var i = 0; i < rows.Count; i++)
        {
            var rowNumber = range.TopRow + i;
            for (var j = 0; j < rows[i].Count; j++)
            {
                apply(table.Cells[rowNumber, firstColumn + j], rows[i][j]);
            }

            if (heights != null && i < heights.Count)
                table.Rows[rowNumber].Height = heights[i];
        }
    }

    private static void ChangeColumns<T>(
        Table table, List<List<T>> columns, bool fullLines, List<double>? widths, Action<Cell, T> apply)
    {
        var range = TableSelector.GetSelectedRange(table);

        // Whole columns are read without the first row (see SelectionExtractor.GetFullColumns).
        var firstRow = fullLines ? 1 : range.TopRow;
        for (var i = 0; i < columns.Count; i++)
        {
            var columnNumber = range.LeftColumn + i;
            for (var j = 0; j < columns[i].Count; j++)
            {
                apply(table.Cells[firstRow + j, columnNumber], columns[i][j]);
            }

            if (widths != null && i < widths.Count)
                table.Columns[columnNumber].Width = widths[i];
        }
    }
}
