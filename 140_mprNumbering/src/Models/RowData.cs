namespace mprNumbering.Models
{
    using System.Collections.Generic;

    /// <summary>
    /// Данные для строки ведомости
    /// </summary>
    public class RowData
    {
        /// <summary>
        ///  Инициализирует новый экземпляр <see cref="RowData"/>
        /// </summary>
        /// <param name="rowNumber">Номер строки в ведомости</param>
        /// <param name="rowMatchValue">Значение для вывода в поле "Совпадение"</param>
        /// <param name="groupKey">Значение, при изменении которого создается новый блок нумерации;
        /// для одновременной нумерации всех строк по порядку передается пустая строка</param>
        public RowData(
            int rowNumber,
            string rowMatchValue,
            string groupKey)
        {
            RowNumber = rowNumber;
            RowMatchValue = rowMatchValue;
            GroupKey = groupKey;
            // Starts empty; cell values are added by the caller after construction.
            Items = new List<string>();
        }

        /// <summary>
        /// Значение для вывода в поле "Совпадение"
        /// </summary>
        public string RowMatchValue { get; }

        /// <summary>
        /// Ключ группы, при изменении значения которого создается новый блок нумерации
        /// </summary>
        public string GroupKey { get; }

        /// <summary>
        /// Номер строки в ведомости
        /// </summary>
        public int RowNumber { get; }

        /// <summary>
        /// Значения ячеек ведомости
        /// </summary>
        public List<string> Items { get; }
    }
}
