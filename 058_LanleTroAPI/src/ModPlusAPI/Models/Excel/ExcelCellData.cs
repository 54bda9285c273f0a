namespace ModPlusAPI.Models.Excel
{
    using Enums;

    /// <summary>
    /// Значение ячейки листа Excel и ее оформление
    /// </summary>
    public class ExcelCellData
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ExcelCellData"/> class.
        /// </summary>
        /// <param name="value">Значение ячейки</param>
        public ExcelCellData(string value)
        {
            Value = value;
        }

        /// <summary>
        /// Значение ячейки (как оно отображается в Excel)
        /// </summary>
        public string Value { get; }

        /// <summary>
        /// Выравнивание по горизонтали
        /// </summary>
        public CellHorizontalAlignment StyleHorizontalAlignment { get; set; }

        /// <summary>
        /// Полужирный шрифт
        /// </summary>
        public bool SetFontBold { get; set; }

        /// <summary>
        /// Подогнать ширину столбца по содержимому
        /// </summary>
        public bool AdjustWidthToContents { get; set; }
    }
}
