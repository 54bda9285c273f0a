namespace mpTotals.Models
{
    /// <summary>
    /// Адреса ячеек для получения данных
    /// </summary>
    public class SheetCells
    {
        /// <summary>
        /// Некий префикс, который может содержаться в ячейке с обозначением
        /// В качестве примера - префикс для типового штампа - ВУЗ-1.510206, в обозначении всегда содержится символ "."
        /// </summary>
        public string NumberPrefix { get; set; } = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="SheetCells"/> class.
        /// </summary>
        /// <param name="tableStyleName">Имя стиля таблицы</param>
        /// <param name="numberCell">Адрес ячейки обозначения</param>
        /// <param name="nameCell">Адрес ячейки наименования</param>
        public SheetCells(string tableStyleName, CellAddress numberCell, CellAddress nameCell)
        {
            // The style name picks the tables to read; the two addresses say which cells hold the
            // number and the name.
            TableStyleName = tableStyleName;
            NumberCell = numberCell;
            NameCell = nameCell;
        }

        /// <summary>
        /// Имя стиля таблицы
        /// </summary>
        public string TableStyleName { get; }

        /// <summary>
        /// Адрес ячейки обозначения
        /// </summary>
        public CellAddress NumberCell { get; }

        /// <summary>
        /// Адрес ячейки наименования
        /// </summary>
        public CellAddress NameCell { get; }
    }
}
