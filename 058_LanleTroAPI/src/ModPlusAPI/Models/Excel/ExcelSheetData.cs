namespace ModPlusAPI.Models.Excel
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Данные листа Excel: строки ячеек по порядку
    /// </summary>
    public class ExcelSheetData : IEnumerable<List<ExcelCellData>>
    {
        private readonly List<List<ExcelCellData>> _rows = new List<List<ExcelCellData>>();

        /// <summary>
        /// Initializes a new instance of the <see cref="ExcelSheetData"/> class.
        /// </summary>
        /// <param name="name">Имя листа</param>
        public ExcelSheetData(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Имя листа
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Количество строк
        /// </summary>
        public int RowCount => _rows.Count;

        /// <summary>
        /// Строка по индексу (от нуля)
        /// </summary>
        /// <param name="rowIndex">Индекс строки</param>
        public List<ExcelCellData> this[int rowIndex] => _rows[rowIndex];

        /// <summary>
        /// Добавить строку
        /// </summary>
        /// <param name="cells">Ячейки строки</param>
        public void Add(List<ExcelCellData> cells) => _rows.Add(cells);

        /// <summary>
        /// Добавить строку из значений
        /// </summary>
        /// <param name="values">Значения ячеек строки</param>
        public void Add(List<string> values) => _rows.Add(values.Select(v => new ExcelCellData(v)).ToList());

        /// <inheritdoc />
        public IEnumerator<List<ExcelCellData>> GetEnumerator() => _rows.GetEnumerator();

        /// <inheritdoc />
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
