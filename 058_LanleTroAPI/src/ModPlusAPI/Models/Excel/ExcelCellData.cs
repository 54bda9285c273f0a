namespace ModPlusAPI.Models.Excel
{
    /// <summary>
    /// Данные ячейки листа Excel
    /// </summary>
    public class ExcelCellData
    {
        /// <summary>
        /// Создает данные ячейки
        /// </summary>
        /// <param name="value">Значение ячейки текстом</param>
        public ExcelCellData(string value)
        {
            Value = value;
        }

        /// <summary>
        /// Значение ячейки текстом
        /// </summary>
        public string Value { get; set; }
    }
}
