namespace ModPlusAPI.Models.Excel
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Данные листа Excel: строки ячеек
    /// </summary>
    public class ExcelSheetData : IEnumerable<List<ExcelCellData>>
    {
        private readonly List<List<ExcelCellData>> _rows = new List<List<ExcelCellData>>();

        /// <summary>
        /// Данные листа Excel
        /// </summary>
        /// <param name="sheetName">Имя листа</param>
        public ExcelSheetData(string sheetName) => SheetName = sheetName;

        /// <summary>
        /// Имя листа
        /// </summary>
        public string SheetName { get; }

        /// <summary>
        /// Количество строк
        /// </summary>
        public int RowCount => _rows.Count;

        /// <summary>
        /// Строка по индексу
        /// </summary>
        /// <param name="rowIndex">Индекс строки, от 0</param>
        public List<ExcelCellData> this[int rowIndex] => _rows[rowIndex];

        /// <summary>
        /// Добавляет строку
        /// </summary>
        /// <param name="row">Ячейки строки</param>
        public void Add(List<ExcelCellData> row) => _rows.Add(row);

        /// <summary>
        /// Добавляет строку из значений
        /// </summary>
        /// <param name="values">Значения ячеек строки</param>
        public void Add(List<string> values) => _rows.Add(values.Select(v => new ExcelCellData(v)).ToList());

        /// <inheritdoc />
        public IEnumerator<List<ExcelCellData>> GetEnumerator() => _rows.GetEnumerator();

        /// <inheritdoc />
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
