namespace ModPlusAPI.Models.Excel
{
    /// <summary>
    /// Ячейка листа Excel
    /// </summary>
    public class ExcelCellData
    {
        /// <summary>
        /// Ячейка листа Excel
        /// </summary>
        /// <param name="value">Значение</param>
        public ExcelCellData(string value) => Value = value;

        /// <summary>
        /// Значение
        /// </summary>
        public string Value { get; }

        /// <summary>
        /// Подогнать ширину столбца под содержимое при сохранении
        /// </summary>
        public bool AdjustWidthToContents { get; set; }
    }
}
