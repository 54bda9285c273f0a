using Autodesk.AutoCAD.DatabaseServices;
using ModPlusAPI;
using ModPlusAPI.Windows;

namespace mpTableSort.Services;

/// <summary>
/// The checks work on zero-based, inclusive cell indices of AutoCAD tables.
/// </summary>
public static class SelectionValidator
{
    /// <summary>
    /// Проверяет, есть ли объединенные ячейки в предоставленном диапазоне
    /// </summary>
    /// <param name="range">Диапазон ячеек для проверки</param>
    /// <returns>True если найдены объединенные ячейки, иначе false</returns>
    public static bool HasMergedCells(CellRange range)
    {
        // Если строка или столбец один (то есть вытянутый диапазон), проверяем все ячейки диапазона
        if (range.TopRow == range.BottomRow || range.LeftColumn == range.RightColumn)
        {
            // For a range one row tall or one column wide, every cell is on the border, so a plain
            // full scan is used.
            return HasMergedCells(range, range.LeftColumn, range.RightColumn, range.TopRow, range.BottomRow);
        }

        // The top and bottom rows are scanned in full first; a merge that crosses the edge of the
        // range must touch a border cell.
        for (var columnNumber = range.LeftColumn; columnNumber <= range.RightColumn; columnNumber++)
        {
            if (range[range.TopRow, columnNumber].GetMergeRange() != null ||
                range[range.BottomRow, columnNumber].GetMergeRange() != null)
            {
                return true;
            }
        }

        // Проверяем левый и правый столбцы
        for (var rowNumber = range.TopRow; rowNumber < range.BottomRow; rowNumber++)
        {
            if (range[rowNumber, range.LeftColumn].GetMergeRange() != null ||
                range[rowNumber, range.RightColumn].GetMergeRange() != null)
            {
                return true;
            }
        }

        // Здесь проверяем наличие объединенных ячеек внутри диапазона
        for (var rowNumber = range.TopRow; rowNumber < range.BottomRow; rowNumber++)
        {
            // Interior cells are checked in a checkerboard pattern, every other column with the
            // phase shifting each row; a merge of two or more cells always covers one checked
            // cell. For example, with LeftColumn 0, row 0 starts at column 2 and row 1 starts at
            // column 1.
            int startColumn =
                                (rowNumber + range.LeftColumn + 1) % 2 == 0 ? range.LeftColumn + 1 : range.LeftColumn + 2;

            for (var columnNumber = startColumn; columnNumber < range.RightColumn; columnNumber += 2)
            {
                if (range[rowNumber, columnNumber].GetMergeRange() != null)
                {
                    return true;
                }
            }
        }

        // Если мы прошли все ячейки и ни одна не оказалась объединенной, возвращаем false
        return false;
    }

    /// <summary>
    /// Проверка запрета по выделению по установкам пользователя
    /// </summary>
    /// <param name="table">Таблица</param>
    /// <param name="range">Диапазон выделения</param>
    /// <returns>
    /// True - выделение запрещено;
    /// False - выделение разрешено;
    /// </returns>
    public static bool ValidateSelectionPercent(Table table, CellRange range)
    {
        return ValidateSelectionPercent(
            table,
            range.TopRow, range.BottomRow, range.LeftColumn, range.RightColumn);
    }

    public static bool ValidateSelectionPercent(
        Table table, int topRow, int bottomRow, int leftColumn, int rightColumn)
    {
        // These are index differences, not counts, so a single-cell selection has 0 rows and 0
        // columns. With a 10-row table, rows 0..6 give 6/10 = 0.6, which is over 0.5 and not
        // allowed.
        int rowCount = bottomRow - topRow;
        int columnCount = rightColumn - leftColumn;

        switch (App.Settings.Dimension)
        {
            case Enums.TableDimension.Area:
                double currentArea = rowCount * columnCount;
                double tableArea = table.Rows.Count * table.Columns.Count;

                // True means the selection is too large. Exactly half of the table is still
                // allowed because the check is strictly greater than 0.5.
                return currentArea / tableArea > 0.5;
            case Enums.TableDimension.Row:
                return (double)rowCount / (double)table.Rows.Count > 0.5;
            case Enums.TableDimension.Column:
                return (double)columnCount / (double)table.Columns.Count > 0.5;
            default:
                // An unknown setting returns true, so the selection is refused rather than
                // allowed.
                MessageBox.Show(Language.GetItem("e9"));
                return true;
        }
    }

    #region PrivateSupportMethods

    private static bool HasMergedCells(CellRange range, int left, int right, int top, int bottom)
    {
        for (var rowNumber = top; rowNumber <= bottom; rowNumber++)
        {
            for (var columnNumber = left; columnNumber <= right; columnNumber++)
            {
                if (range[rowNumber, columnNumber].GetMergeRange() != null)
                {
                    return true;
                }
            }
        }

        return false;
    }

    #endregion
}
