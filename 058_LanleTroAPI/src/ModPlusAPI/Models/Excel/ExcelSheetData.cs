namespace ModPlusAPI.Models.Excel
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Данные листа Excel: строки ячеек, начиная с первой строки листа
    /// </summary>
    public class ExcelSheetData : List<List<ExcelCellData>>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ExcelSheetData"/> class.
        /// </summary>
        /// <param name="sheetName">Имя листа</param>
        public ExcelSheetData(string sheetName)
        {
            SheetName = sheetName;
        }

        /// <summary>
        /// Имя листа
        /// </summary>
        public string SheetName { get; }

        /// <summary>
        /// Количество строк
        /// </summary>
        public int RowCount => Count;

        /// <summary>
        /// Добавляет строку из значений
        /// </summary>
        /// <param name="values">Значения ячеек строки</param>
        public void Add(List<string> values) => Add(values.Select(v => new ExcelCellData(v)).ToList());
    }
}
