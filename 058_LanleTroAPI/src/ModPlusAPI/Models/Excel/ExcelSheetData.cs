namespace ModPlusAPI.Models.Excel
{
    using System.Collections.Generic;

    /// <summary>
    /// Данные листа Excel: строки ячеек по порядку
    /// </summary>
    public class ExcelSheetData : List<List<ExcelCellData>>
    {
        /// <summary>
        /// Создает данные листа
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
        /// Число строк
        /// </summary>
        public int RowCount => Count;
    }
}
