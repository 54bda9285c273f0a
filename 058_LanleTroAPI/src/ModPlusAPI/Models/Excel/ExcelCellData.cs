namespace ModPlusAPI.Models.Excel
{
    /// <summary>
    /// Ячейка листа Excel
    /// </summary>
    public class ExcelCellData
    {
        /// <summary>
<<<<<<< HEAD
        /// Initializes a new instance of the <see cref="ExcelCellData"/> class.
        /// </summary>
        /// <param name="value">Значение ячейки</param>
        public ExcelCellData(string value)
        {
            Value = value;
        }

        /// <summary>
        /// Значение ячейки
        /// </summary>
        public string Value { get; }

        /// <summary>
        /// Подогнать ширину столбца под содержимое при сохранении
        /// </summary>
        public bool AdjustWidthToContents { get; set; }
=======
        /// Ячейка листа Excel
        /// </summary>
        /// <param name="value">Значение</param>
        public ExcelCellData(string value) => Value = value;

        /// <summary>
        /// Значение
        /// </summary>
        public string Value { get; }
>>>>>>> main
    }
}
