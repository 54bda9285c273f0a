using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using mpTableSort.Enums;
using mpTableSort.Managers;
using mpTableSort.Models;
using mpTableSort.Services;
using ModPlusAPI;
using ModPlusAPI.Windows;

namespace mpTableSort.Handlers
{
    /// <summary>
    /// Command handler for insertion operations
    /// </summary>
    public static class InsertionCommandHandler
    {
        /// <summary>
        /// Moves the selected rows to a new position
        /// </summary>
        /// <param name="table">Selected table</param>
        public static void MoveRow(Table table)
        {
            // The dimension setting is global and read later by InsertionModeManager, so it must
            // be set before Move.
            App.Settings.Dimension = TableDimension.Row;
            Move(table);
        }

        /// <summary>
        /// Moves the selected columns to a new position
        /// </summary>
        /// <param name="table">Selected table</param>
        public static void MoveColumn(Table table)
        {
            App.Settings.Dimension = TableDimension.Column;
            Move(table);
        }

        /// <summary>
        /// Picks the moved block, widens it over merged cells, removes its own borders from the
        /// candidates and then runs the interactive placement.
        /// </summary>
        private static void Move(Table table)
        {
             (CellRange? bRange, HashSet<CellRange>? ranges) blockData = (null, null);
            switch (App.Settings.Dimension)
            {
                case TableDimension.Column:
                    blockData.bRange = TableSelector.GetSelectedColumns(table);
                    break;
                case TableDimension.Row:
                    blockData.bRange = TableSelector.GetSelectedRows(table);
                    break;
                default:
                    MessageBox.Show(Language.GetItem("e1"));
                    return;
            }

            // Проверяем содержимое на предмет ячеек с объединением
            if (SelectionValidator.HasMergedCells(blockData.bRange))
            {
                // Получаем исходные данные заново, но уже с учетом объединений,
                // чтобы выделялся весь диапазон объединённых ячеек
                blockData = SelectionExtractor.FindReferenceBlock(table, blockData.bRange);
            }
            
            // Covers both an empty selection and a merged-cell lookup that found no block.
            if (blockData.bRange == null)
            {
                MessageBox.Show(Language.GetItem("e2"));
                return;
            }
            
            // Создаем менеджер границ с обработкой ошибок
            var borders = TableBorders.TryCreate(table);
            // TryCreate returns null when the borders could not be built; the command then ends
            // quietly.
            if (borders is null)
                return;

            // Исключение блока границ (строк или столбцов)
            TableBorderCalculator.ExcludeBorders(ref borders, blockData.bRange);

            // Запускаем менеджер и сценарий динамического вывода
            var manager = new InsertionModeManager(table, blockData, borders);
            manager.Run();
        }
    }
}
