using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using mpTableSort.Services;
using ModPlusAPI.Windows;

namespace mpTableSort.Models;

/// <summary>
/// Границы строк и столбцов таблицы в её собственной системе координат: начало - левый верхний угол,
/// столбцы идут вправо (X растёт), строки - вниз (Y убывает)
/// </summary>
public class TableBorders
{
    private TableBorders(List<double> columnBordersX, List<double> rowBordersY)
    {
        ColumnBordersX = columnBordersX;
        RowBordersY = rowBordersY;
        
        // The edges are kept apart from the lists, since borders are removed from the lists before
        // the markers are placed.
        TableLeftX = columnBordersX[0];
        TableTopY = rowBordersY[0];
    }

    /// <summary>
    /// Границы столбцов по X, слева направо
    /// </summary>
    public List<double> ColumnBordersX { get; }

    /// <summary>
    /// Границы строк по Y, сверху вниз
    /// </summary>
    public List<double> RowBordersY { get; }

    /// <summary>
    /// Левый край таблицы
    /// </summary>
    public double TableLeftX { get; }

    /// <summary>
    /// Верхний край таблицы
    /// </summary>
    public double TableTopY { get; }

    /// <summary>
    /// Вычисляет границы таблицы. При ошибке показывает её и возвращает null
    /// </summary>
    /// <param name="table">Таблица</param>
    public static TableBorders? TryCreate(Table table)
    {
        try
        {
            return new TableBorders(
                TableBorderCalculator.CalculateColumnBorders(table),
                TableBorderCalculator.CalculateRowBorders(table));
        }
        catch (System.Exception exception)
        {
            ExceptionBox.ShowInExceptionBox(exception);
            return null;
        }
    }
}
