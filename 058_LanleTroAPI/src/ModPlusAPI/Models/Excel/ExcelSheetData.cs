namespace ModPlusAPI.Models.Excel
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
<<<<<<< HEAD
    /// Данные листа Excel: строки ячеек по порядку
=======
    /// Данные листа Excel: строки ячеек
>>>>>>> main
    /// </summary>
    public class ExcelSheetData : IEnumerable<List<ExcelCellData>>
    {
        private readonly List<List<ExcelCellData>> _rows = new List<List<ExcelCellData>>();

        /// <summary>
<<<<<<< HEAD
        /// Initializes a new instance of the <see cref="ExcelSheetData"/> class.
        /// </summary>
        /// <param name="name">Имя листа</param>
        public ExcelSheetData(string name)
        {
            Name = name;
        }
=======
        /// Данные листа Excel
        /// </summary>
        /// <param name="sheetName">Имя листа</param>
        public ExcelSheetData(string sheetName) => SheetName = sheetName;
>>>>>>> main

        /// <summary>
        /// Имя листа
        /// </summary>
<<<<<<< HEAD
        public string Name { get; }
=======
        public string SheetName { get; }
>>>>>>> main

        /// <summary>
        /// Количество строк
        /// </summary>
        public int RowCount => _rows.Count;

        /// <summary>
<<<<<<< HEAD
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
=======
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
>>>>>>> main
        /// </summary>
        /// <param name="values">Значения ячеек строки</param>
        public void Add(List<string> values) => _rows.Add(values.Select(v => new ExcelCellData(v)).ToList());

        /// <inheritdoc />
        public IEnumerator<List<ExcelCellData>> GetEnumerator() => _rows.GetEnumerator();

        /// <inheritdoc />
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
