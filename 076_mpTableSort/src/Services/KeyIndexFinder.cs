namespace mpTableSort.Services
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Поиск ключевых индексов для сортировки
    /// </summary>
    public static class KeyIndexFinder
    {
        /// <summary>
        /// Поиск индекса ключевого столбца (первый столбец с числовым значением внутри области выбора)
        /// </summary>
        /// <param name="data">Данные области</param>
        /// <param name="textSelector">Селектор текста</param>
        /// <param name="leftColumn">Индекс столбца</param>
        /// <param name="rightColumn">Индекс столбца</param>
        public static int FindKeyColumnIndex<T>(
            List<List<T>> data,
            Func<T, string> textSelector,
            int leftColumn,
            int rightColumn)
        {
            // Data is row-major here: data[row][col]. An empty area yields index 0.
            if (data.Count == 0 || data[0].Count == 0)
            {
                return 0;
            }

            // The first column in the range where any row parses as a number wins, even if other
            // cells in it are text.
            for (int col = leftColumn; col <= rightColumn && col < data[0].Count; col++)
            {
                foreach (var row in data)
                {
                    if (col < row.Count)
                    {
                        string text = textSelector(row[col]);

                        // Parsing uses the current culture, so "1,5" is numeric under a
                        // comma-decimal culture and not under an invariant one.
                        if (double.TryParse(text, out _))
                        {
                            return col;
                        }
                    }
                }
            }

            // With no numeric cell the left edge is the key, or 0 when that edge lies beyond the
            // data.
            return leftColumn < data[0].Count ? leftColumn : 0;
        }

        /// <summary>
        /// Поиск индекса ключевой строки
        /// </summary>
        /// <param name="data">Данные области</param>
        /// <param name="textSelector">Селектор текста</param>
        /// <param name="topRow">Индекс строки</param>
        /// <param name="bottomRow">Индекс строки</param>
        public static int FindKeyRowIndex<T>(
            List<List<T>> data,
            Func<T, string> textSelector,
            int topRow,
            int bottomRow)
        {
            // Here data is column-major: data[col][row], so row count is read from the first
            // column.
            if (data.Count == 0)
            {
                return 0;
            }

            int rowCount = data.Count > 0 ? data[0].Count : 0;

            // Mirrors FindKeyColumnIndex: first row in range holding a number in any column.
            for (int row = topRow; row <= bottomRow && row < rowCount; row++)
            {
                foreach (var col in data)
                {
                    if (row < col.Count)
                    {
                        string text = textSelector(col[row]);

                        if (double.TryParse(text, out _))
                        {
                            return row;
                        }
                    }
                }
            }

            return topRow < rowCount ? topRow : 0;
        }
    }
}
