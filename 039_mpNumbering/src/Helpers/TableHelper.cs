namespace mpNumbering.Helpers;

using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Enum;

public static class TableHelper
{
    /// <summary>
    /// Получение максимального количества итераций для вписывания в таблицу
    /// </summary>
    public static int GetMaximumNumberOfIterationsForTable(Table table)
    {
        UserConfiguration configuration = SettingsWindowViewModel.Instance.CurrentConfiguration;
        // Range and pick methods yield 0 here; their count comes from the overload that takes the
        // selected rectangle.
        return configuration.TableNumerationMethod switch
        {
            TableNumerationMethod.Horizontal => table.Columns.Count,
            TableNumerationMethod.Vertical => table.Rows.Count,
            _ => 0
        };
    }

    /// <summary>
    /// Получение максимального количества итераций для вписывания в таблицу относительно прямоугольного выделения на ней
    /// </summary>      
    public static int GetMaximumNumberOfIterationsForTable(Table table, TableHitTestInfo startHitInfo, TableHitTestInfo endHitInfo)
    {
        int maxRow = Math.Max(startHitInfo.Row, endHitInfo.Row);
        int minRow = Math.Min(startHitInfo.Row, endHitInfo.Row);
        int maxColumn = Math.Max(startHitInfo.Column, endHitInfo.Column);
        int minColumn = Math.Min(startHitInfo.Column, endHitInfo.Column);

        // Both corners count as included, e.g. rows 2..4 and columns 1..2 give 3 * 2 = 6 cells.
        int rows = maxRow - minRow + 1;
        int columns = maxColumn - minColumn + 1;
        return rows * columns;
    }

    /// <summary>
    /// Вставка порядковых номеров в таблицу по: горизонтали, вертикали
    /// </summary>
    public static void ApplyNumberingToTable(List<string> iteratedStrings, Table table, TableHitTestInfo hitInfo)
    {
        UserConfiguration configuration = SettingsWindowViewModel.Instance.CurrentConfiguration;
        int index = 0;

        // Cells are filled from the hit cell to the end of its row or column, or until the strings
        // run out, whichever comes first.
        if (configuration.TableNumerationMethod == TableNumerationMethod.Horizontal)
        {
            // Горизонтальный метод нумерации
            int currentRow = hitInfo.Row;
            int numberOfColumns = table.Columns.Count;

            for (int currentColumn = hitInfo.Column;
                 currentColumn < numberOfColumns && index < iteratedStrings.Count;
                 currentColumn++, index++)
            {
                Cell cell = table.Cells[currentRow, currentColumn];

                // Проверяем, является ли текущая ячейка частью объединенной ячейки
                CellRange range = cell.GetMergeRange();
                // A merged cell takes one number and the loop jumps past its last column, so it is
                // not numbered again for each column it covers.
                if (range != null)
                {
                    // Если ячейка объединена, пропускаем текущие колонки в диапазоне
                    currentColumn = range.RightColumn;

                    // Устанавливаем ячейку на начало объединенной ячейки
                    cell = range.TopLeft;
                }

                // Нумеруем только если ячейка начало объединенной ячейки или не объединена 
                ApplyNumberingTextToCell(cell, iteratedStrings[index]);
            }
        }
        else if (configuration.TableNumerationMethod == TableNumerationMethod.Vertical)
        {
            // Вертикальный метод нумерации
            int currentColumn = hitInfo.Column;
            int numberOfRows = table.Rows.Count;

            for (int currentRow = hitInfo.Row;
                 currentRow < numberOfRows && index < iteratedStrings.Count;
                 currentRow++, index++)
            {
                Cell cell = table.Cells[currentRow, currentColumn];

                // Проверяем, является ли текущая ячейка частью объединенной ячейки
                CellRange range = cell.GetMergeRange();
                // As with columns, the loop jumps to the merge's bottom row so the merged block
                // takes only one number.
                if (range != null)
                {
                    // Если ячейка объединена, пропускаем текущие строки в диапазоне
                    currentRow = range.BottomRow;

                    // Устанавливаем ячейку на начало объединенной ячейки
                    cell = range.TopLeft;
                }

                // Нумеруем только если ячейка начало объединенной ячейки или не объединена 
                ApplyNumberingTextToCell(cell, iteratedStrings[index]);
            }
        }
    }

    /// <summary>
    /// Вставка номера в таблицу по координатам
    /// </summary>
    public static void ApplyNumberingToCell(string iteratedString, Table table, TableHitTestInfo hitInfo)
    {
        // Получаем необходимую строку и колонку
        int currentRow = hitInfo.Row;
        int currentColumn = hitInfo.Column;

        // Получаем ячейку по координатам
        Cell cell = table.Cells[currentRow, currentColumn];

        // Проверяем, является ли текущая ячейка частью объединенной ячейки
        CellRange range = cell.GetMergeRange();
        // Writing goes to the top-left cell of a merge, because that cell holds the merged text.
        if (range != null)
        {
            // Устанавливаем ячейку на начало объединенной ячейки
            cell = range.TopLeft;
        }

        // Применяем номер
        ApplyNumberingTextToCell(cell, iteratedString);
    }

    /// <summary>
    /// Вставка порядковых номеров в таблицу по диапазону ячеек
    /// </summary>
    public static void ApplyNumberingToRange(List<string> iteratedStrings, Table table, TableHitTestInfo startHitInfo, TableHitTestInfo endHitInfo)
    {
        UserConfiguration configuration = SettingsWindowViewModel.Instance.CurrentConfiguration;

        int startRow = startHitInfo.Row;
        int startColumn = startHitInfo.Column;
        int endrow = endHitInfo.Row;
        int endColumn = endHitInfo.Column;
        // The corners may be picked in any order; these flags set the walk direction, so a start
        // to the right of the end counts columns down.
        bool isAscending = startColumn <= endColumn ? true : false;
        bool isDescending = startRow <= endrow ? true : false;
        // The size matches GetMaximumNumberOfIterationsForTable for the same two hit cells.
        int rows = Math.Abs(endrow - startRow) + 1;
        int columns = Math.Abs(endColumn - startColumn) + 1;

        // Хранение диапазонов ячеек
        List<CellRange> processedRanges = new List<CellRange>();

        int index = 0;

        // The caller must supply at least as many strings as numbered cells; index rises only for
        // cells that are written, so cells covered by merges use no strings.
        if (configuration.TableNumerationMethod == TableNumerationMethod.RangeHorizontalFirst)
        {
            // Нумеруем построчно, начиная с заданной ячейки

            for (int i = 0; i < rows; ++i)
            {
                for (int j = 0; j < columns; ++j)
                {
                    int realRow = isDescending ? startRow + i : startRow - i;
                    int realColumn = isAscending ? startColumn + j : startColumn - j;

                    Cell cell2 = table.Cells[realRow, realColumn];

                    // Cells inside an already numbered merge are skipped, so a merge that spans
                    // the walk is numbered once, where the walk first enters it.
                    if (IsCellInsideRanges(processedRanges, cell2))
                    {
                        continue; // ячейка находится в одном из объединённых диапазонов, не обрабатываем
                    }

                    // Ячейка вне объединённых диапазонов
                    CellRange cellRange = cell2.GetMergeRange();
                    if (cellRange != null)
                    {
                        // Устаналвиваем ячейку на начало объединённого диапазона
                        cell2 = cellRange.TopLeft;
                    }
                    else
                    {
                        // Создаём диапазон для одиночной ячейки и добавляем его в обработанные диапазоны
                        cellRange = CellRange.Create(table, cell2.Row, cell2.Column, cell2.Row, cell2.Column);
                    }

                    // Заполнять ячейку
                    ApplyNumberingTextToCell(cell2, iteratedStrings[index]);
                    processedRanges.Add(cellRange);

                    index++;
                }
            }
        }
        else if (configuration.TableNumerationMethod == TableNumerationMethod.RangeVerticalFirst)
        {
            // Нумеруем по колонкам, начиная с заданной ячейки

            for (int j = 0; j < columns; ++j)
            {
                for (int i = 0; i < rows; ++i)
                {
                    int realRow = isDescending ? startRow + i : startRow - i;
                    int realColumn = isAscending ? startColumn + j : startColumn - j;

                    Cell cell2 = table.Cells[realRow, realColumn];

                    if (IsCellInsideRanges(processedRanges, cell2))
                    {
                        continue; // ячейка находится в одном из объединённых диапазонов, не обрабатываем
                    }

                    // Ячейка вне объединённых диапазонов
                    CellRange cellRange = cell2.GetMergeRange();
                    if (cellRange != null)
                    {
                        // Устаналвиваем ячейку на начало объединённого диапазона
                        cell2 = cellRange.TopLeft;
                    }
                    else
                    {
                        // Создаём диапазон для одиночной ячейки и добавляем его в обработанные диапазоны
                        cellRange = CellRange.Create(table, cell2.Row, cell2.Column, cell2.Row, cell2.Column);
                    }

                    // Заполнять ячейку
                    ApplyNumberingTextToCell(cell2, iteratedStrings[index]);
                    processedRanges.Add(cellRange);

                    index++;
                }
            }
        }
    }

    /// <summary>
    /// Linear scan over every processed range, so a large selection costs roughly cells squared.
    /// </summary>
    private static bool IsCellInsideRanges(List<CellRange> ranges, Cell cell)
    {
        foreach (CellRange range in ranges)
        {
            // Границы объединённого диапазона
            int leftColumn = range.LeftColumn;
            int rightColumn = range.RightColumn;
            int topRow = range.TopRow;
            int bottomRow = range.BottomRow;

            // Проверка: находится ли ячейка внутри текущего объединённого диапазона
            bool isInsideRange = cell.Column <= rightColumn && cell.Column >= leftColumn
                && cell.Row <= bottomRow && cell.Row >= topRow;

            if (isInsideRange)
            {
                return true; // ячейка находится внутри объединённого диапазона
            }
        }

        return false; // ячейка находится вне всех объединённых диапазонов
    }

    private static void ApplyNumberingTextToCell(Cell cell, string text)
    {
        // Значение ячейки
        UserConfiguration configuration = SettingsWindowViewModel.Instance.CurrentConfiguration;
        // Any other replacement value leaves the cell text unchanged.
        switch (configuration.ReplacementMethod)
        {
            // Заменять всё
            case ReplacementMethod.ReplaceAll:
                cell.TextString = text;
                break;

            // Добавлять в начало
            case ReplacementMethod.AppendToStart:
                // Prefix mode puts the number before the existing text, e.g. "3" plus "Door" gives
                // "3Door".
                cell.TextString = text + cell.TextString;
                break;

            // Добавлять в конец
            case ReplacementMethod.AppendToEnd:
                cell.TextString += text;
                break;
        }
    }
}
