namespace mideDor.Enum
{
    /// <summary>
    /// Способ вывода листов в PDF
    /// </summary>
    public enum PdfOutputVia
    {
        /// <summary>
        /// Встроенный экспорт
        /// </summary>
        Export,

        /// <summary>
        /// Печать на виртуальный PDF принтер
        /// </summary>
        Printing
    }
}
