namespace mpTotals.Models
{
    /// <summary>
    /// Адрес ячейки
    /// </summary>
    public class CellAddress
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CellAddress"/> class.
        /// </summary>
        /// <param name="row">Строка</param>
        /// <param name="column">Колонка</param>
        public CellAddress(int row, int column)
        {
            // Row and column are stored as given; nothing checks them against the table size, so
            // callers must keep them in range.
            Row = row;
            Column = column;
        }

        /// <summary>
        /// Строка
        /// </summary>
        public int Row { get; }

        /// <summary>
        /// Колонка
        /// </summary>
        public int Column { get; }
    }
}
