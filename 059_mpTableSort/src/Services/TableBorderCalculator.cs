using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using mpTableSort.Models;

namespace mpTableSort.Services;

/// <summary>
/// Предоставляет функциональность по вычислению границ строк и столбцов таблицы
/// </summary>
public static class TableBorderCalculator
{
    /// <summary>
    /// Находит и возвращает все границы столбцов таблицы
    /// </summary>
    /// <param name="table">Таблица, для которой необходимо найти границы</param>
    public static List<double> CalculateColumnBorders(Table table)
    {
        // Borders are cumulative offsets from 0, one more than the number of columns: widths 10
        // and 20 give 0, 10, 30.
        return CalculateBorders(table.Columns.ToList(), 0, column => column.Width);
    }

    /// <summary>
    /// Находит и возвращает все границы строк таблицы
    /// </summary>
    /// <param name="table">Таблица, для которой необходимо найти границы</param>
    public static List<double> CalculateRowBorders(Table table)
    { 
        // Heights are taken as negative because rows go downward: heights 5 and 8 give 0, -5, -13.
        return CalculateBorders(table.Rows.ToList(), 0, row => -row.Height);
    }

    /// <summary>
    /// The inner borders of the source range are removed so that the range acts as one slot. For
    /// columns 2..4, the count is 2, starting at index 3, leaving the borders at 2 and 5. The first
    /// row border, the table top, is always removed.
    /// </summary>
    public static void ExcludeBorders(ref TableBorders borders, CellRange sourceRange)
    {
        if (sourceRange.RightColumn - sourceRange.LeftColumn + 1 < borders.ColumnBordersX.Count)
        {
            borders.ColumnBordersX.RemoveRange(sourceRange.LeftColumn + 1,
                sourceRange.RightColumn - sourceRange.LeftColumn);
        }

        if (sourceRange.BottomRow - sourceRange.TopRow + 1 < borders.RowBordersY.Count)
        {
            borders.RowBordersY.RemoveRange(sourceRange.TopRow + 1,
                sourceRange.BottomRow - sourceRange.TopRow);
        }

        borders.RowBordersY.RemoveAt(0);
    }

    #region PrivateSupportMethods

    /// <summary>
    /// Находит и возвращает все границы элементов массива
    /// </summary>
    /// <param name="elements">Массив, для которого необходимо рассчитать границы</param>
    /// <param name="startCoordinate">Координата, относительно которой необходимо найти первую границу</param>
    /// <param name="getDimension">Функция получения размера элемента</param>
    private static List<double> CalculateBorders<T>(List<T> elements, double startCoordinate, Func<T, double> getDimension)
    {
        // The first border is the start coordinate itself, so an empty list gives just that one
        // value.
        var borders = new List<double> { startCoordinate };

        for (var iteration = 1; iteration <= elements.Count; iteration++)
        {
            startCoordinate += getDimension(elements[iteration - 1]);

            borders.Add(startCoordinate);
        }

        return borders;
    }

    #endregion
}
